using Aliyun.OSS;

namespace RALVAVEX.FileService.HttpClient
{
    /// <summary>
    /// Unlike the manager, these members are synchronous, so an async caller blocks on them.
    /// isPrivate is required on upload but defaults to false on download, so the same visibility
    /// flag must be passed both times, or a private object is fetched as public. A null timeSpan on
    /// GetPresignedUrl leaves the link lifetime to the implementation.
    /// </summary>
    interface IFileClient
    {
        /// <summary>
        /// 单文件上传
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        ApiResultModel<string> UploadFile(Stream stream, string path, bool isPrivate);

        /// <summary>
        /// 文件下载
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        ApiResultModel<byte[]> DownLoadFileStream(string path, bool isPrivate = false);

        /// <summary>
        /// 获取临时url方法(管道符 ? 分割)
        /// 图片压缩
        /// process=image/resize,s_100
        /// 指定图片的大小为 100 px
        /// process=image/resize,m_fixed,w_200,h_100
        /// 将图片缩放到固定大小:宽度 200px,高度 100px
        /// 格式转换
        /// process=image/format,png
        /// 将图片地址转化为png格式
        /// process=image/format,jpg/interlace,0
        /// 将图片地址转化为 jpg 格式并指定不使用顺序加载格式
        /// 自定义样式
        /// process=image/watermark,image_eXQucG5n,t_90
        /// 图片水印：将文件系统中的水印图片（文件名为 y.png  图片经过了 {"file-name":"x-oss-process/y.png"}  Unicode 编码 URL 安全的 Base64 编码）插入到原图的左上角，且透明度位 90%
        /// 多样式组合
        /// process=image/resize,l_500/format,jpg/interlace,1
        /// 将图片等比填充到固定大小 500 px 的封面，然后把图片保存成 jpg 格式且使用顺序加载
        /// 图片组合
        /// 将图片按指定位置和大小拼接在一起，形成一张新的拼图。您可以一次性拼图多张图片，拼图时可以添加文字水印。
        /// </summary>
        /// <param name="objectName"></param>
        /// <returns></returns>
        string GetPresignedUrl(string objectName, TimeSpan? timeSpan);

        /// <summary>
        /// 获取访问域名
        /// </summary>
        /// <returns></returns>
        string GetViewDomainHost();
    }
}
