namespace RALVAVEX.FileService.Models.Request
{
    /// <summary>
    /// CustomFileName becomes the zip entry name; when it is empty, the file name taken from
    /// FilePath is used.
    /// </summary>
    public class DownloadFileRequest
    {
        /// <summary>
        /// 文件地址
        /// </summary>
        public string FilePath { get; set; }
        /// <summary>
        /// 保留自定义文件名称
        /// </summary>
        public string CustomFileName { get; set; }
    }
}
