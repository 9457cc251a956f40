namespace RALVAVEX.FileService.Models
{
    /// <summary>
    /// Bound from the "FileService" section. BucketName holds public files, PrivateBucketName holds
    /// private ones, and ViewDomain prefixes public URLs.
    /// </summary>
    public class FileServiceOptions
    {
        /// <summary>
        ///  地域节点
        /// </summary>
        public string Endpoint { get; set; }
        /// <summary>
        /// 访问人ID
        /// </summary>
        public string AccessKeyId { get; set; }
        /// <summary>
        /// 访问人密钥
        /// </summary>
        public string AccessKeySecret { get; set; }

        /// <summary>
        /// bucket存储名称
        /// </summary>
        public string BucketName { get; set; }
        /// <summary>
        /// 私有bucket存储名称
        /// </summary>
        public string PrivateBucketName { get; set; }
        /// <summary>
        /// 浏览域名
        /// </summary>
        public string ViewDomain { get; set; }
    }
}
