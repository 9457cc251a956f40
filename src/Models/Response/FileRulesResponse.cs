namespace RALVAVEX.FileService.Models.Response;

/// <summary>
/// FileType is a comma-separated list of lowercase extensions with dots, such as ".jpg,.png"; empty
/// or "*" allows any type. MaxLength is compared with each file's byte length.
/// </summary>
public class FileRulesResponse
{
    /// <summary>
    /// 流水号
    /// </summary>
    public int Id { get; set; }
    /// <summary>
    /// 编码
    /// </summary>
    public string RuleCode { get; set; }
    /// <summary>
    /// 名称
    /// </summary>
    public string RuleTitle { get; set; }
    /// <summary>
    /// 文件类型
    /// </summary>
    public string FileType { get; set; }
    /// <summary>
    /// 大小
    /// </summary>
    public long MaxLength { get; set; }
    /// <summary>
    /// 上传路径
    /// </summary>
    public string TempPath { get; set; }
    /// <summary>
    /// 保存路径
    /// </summary>
    public string SavePath { get; set; }
    /// <summary>
    /// 是否保存
    /// </summary>
    public bool IsOpenSave { get; set; }
    /// <summary>
    /// 是否可读
    /// </summary>
    public bool IsOpenGet { get; set; }

    public bool IsOss { get; set; }
}
