using RALVAVEX.FileService.HttpClient;
using RALVAVEX.FileService.Models.Request;
using RALVAVEX.FileService.Models.Response;
using RALVAVEX.FileService.Proxy;
using System.IO.Compression;

namespace RALVAVEX.FileService.Services
{
    /// <summary>
    /// Every operation returns an ApiResultModel instead of throwing, so callers must check the
    /// result for failure before they read its payload. The folder upload takes the same request
    /// type as the single upload and returns a list of results. The multi-file download takes a
    /// list of requests and returns one stream that bundles every file into a single zip archive.
    /// </summary>
    public interface IFileManager
    {
        /// <summary>
        /// 单个文件上传
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        Task<ApiResultModel<UploadFileResponse>> UploadFileAsync(UploadFileRequest request);

        /// <summary>
        /// 本地文件上传
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        Task<ApiResultModel<UploadFileResponse>> UploadFileAsync(UploadLocalFileRequest request);

        /// <summary>
        /// Base64图片上传
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        Task<ApiResultModel<UploadFileResponse>> UploadBase64FileAsync(UploadBase64FileRequest request);

        /// <summary>
        /// 多文件上传
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        Task<ApiResultModel<List<UploadFileResponse>>> UploadMultipleFileAsync(UploadMultipleFileRequest request);

        /// <summary>
        /// 文件夹上传(压缩成zip上传)
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        Task<ApiResultModel<List<UploadFileResponse>>> UploadZipFileAsync(UploadFileRequest request);

        /// <summary>
        /// 根据文件地址下载文件
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        Task<ApiResultModel<FileStreamResponse>> DownloadFileStreamAsync(DownloadFileRequest request);

        /// <summary>
        /// 多文件下载(压缩包)
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        Task<ApiResultModel<FileStreamResponse>> DownloadZipFileStreamAsync(
            List<DownloadFileRequest> request
        );
    }
}
