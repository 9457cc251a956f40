namespace RALVAVEX.FileService.Models.Request
{
    /// <summary>
    /// IsOss defaults to true, so a request that leaves it out counts as stored in OSS. FileSize is
    /// nullable, so an unknown size can stay empty.
    /// </summary>
    class FileInfoRequest
    {
        /// <summary>
        /// Id
        /// </summary>
        public long Id { get; set; }
        /// <summary>
        /// 文件名
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// 规则编码
        /// </summary>
        public string RuleCode { get; set; }
        /// <summary>
        /// 上传目录
        /// </summary>
        public string FilePath { get; set; }
        /// <summary>
        /// 文件扩展名
        /// </summary>
        public string FileExtension { get; set; }
        /// <summary>
        /// 文件大小
        /// </summary>
        public long? FileSize { get; set; }
        /// <summary>
        /// 请求系统元素
        /// </summary>
        public string RequestSource { get; set; }
        /// <summary>
        /// 请求系统
        /// </summary>
        public string RequestSystem { get; set; }
        /// <summary>
        /// 请求IP
        /// </summary>
        public string RequestIp { get; set; }
        /// <summary>
        /// 是否上传至oss
        /// </summary>
        public bool IsOss { get; set; } = true;
    }
}
