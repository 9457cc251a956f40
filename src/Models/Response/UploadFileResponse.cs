namespace RALVAVEX.FileService.Models.Response;

/// <summary>
/// After an upload, Path and LongPath both hold the client's result: the full URL for public files,
/// the key for private ones. ShortPath is always the key.
/// </summary>
public class UploadFileResponse
{
    /// <summary>
    /// 文件相对地址
    /// </summary>
    public string Path { get; set; }
    /// <summary>
    /// 文件长地址（指包含完整域名）
    /// </summary>
    public string LongPath { get; set; }
    /// <summary>
    /// 文件短路径
    /// </summary>
    public string ShortPath { get; set; }
    /// <summary>
    /// 文件后缀名称(包含点)
    /// </summary>
    public string FileExtension { get; set; }
    /// <summary>
    /// 文件大小
    /// </summary>
    public long FileSize { get; set; }
    /// <summary>
    /// 文件名称
    /// </summary>
    public string FileName { get; set; }
}
