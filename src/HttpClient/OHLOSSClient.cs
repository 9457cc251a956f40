/*
 * Stores and reads objects in Aliyun OSS through one OssClient built from the configured endpoint
 * and access keys, choosing the public or private bucket by an isPrivate flag. UploadFile puts a
 * stream under a key and returns either a full view URL for public files or the bare key for
 * private ones. DownloadFileStream accepts a key or a view-domain URL, turns it back into a key
 * plus an optional x-oss-process style, and reads the whole object into a byte array.
 * GetPresignedUrl signs a time-limited GET link for a private object. Upload and download failures
 * are logged and returned as result codes, while presigning rethrows.
 */
using Aliyun.OSS;
using Microsoft.Extensions.Options;
using System.Net.Http;
using RALVAVEX.FileService.Models;
using RALVAVEX.Utility;
using Serilog;

namespace RALVAVEX.FileService.HttpClient
{
    internal class OHLOSSClient : IFileClient
    {
        private readonly FileServiceOptions _option;
        private readonly OssClient _ossClient;

        public OHLOSSClient(IOptions<FileServiceOptions> options)
        {
            _option = options.Value;
            // The client is created once per instance and options are read only here, so later
            // changes to the bound settings are not seen.
            _ossClient = new OssClient(_option.Endpoint,_option.AccessKeyId,_option.AccessKeySecret);
        }

        public ApiResultModel<string> UploadFile(Stream stream, string path,bool isPrivate=false)
        {
            // Code starts at 1 and becomes 0 only after PutObject returns, so any exception leaves
            // the result failed with a generic message.
            var returnValue = new ApiResultModel<string>() { Code = 1 };
            try
            {
                // Rewinds first because callers may pass a stream already read to its end, as
                // FileManager's zip path does after CopyTo; a non-seekable stream throws here and
                // lands in the catch.
                stream.Seek(0, SeekOrigin.Begin);
                _ossClient.PutObject(GetBucketName(isPrivate), path, stream);
                returnValue.Data = GetViewUrl(path,isPrivate);
                returnValue.Code = 0;
                return returnValue;
            }
            catch (Exception e)
            {
                Log.ForContext<OHLOSSClient>().Error(e, $"上传{path}文件,customFileName:{path}至AliyunOSS失败");
                returnValue.Msg = "上传文件异常";
                return returnValue;
            }
        }
        /// <summary>
        /// 如果不传isPrivate  默认为公有
        /// </summary>
        public ApiResultModel<byte[]> DownLoadFileStream(string url,bool isPrivate=false)
        {
            var returnValue = new ApiResultModel<byte[]>();
            try
            {
                var objectKey =  url;
                // Stays empty unless the URL carries an x-oss-process query value, which is
                // forwarded to GetObjectRequest as the processing style.
                var style = "";
                //转换成文件的objectKey
                if (objectKey.Contains("http:")|| objectKey.Contains("https:"))
                {
                    // A full URL must begin with the configured ViewDomain; otherwise the
                    // exception is caught below and reported with code 1.
                    if (!objectKey.StartsWith(GetViewDomainHost()))
                    {
                        throw new Exception("不是有效的OSS地址");
                    }
                    var uri =new Uri(objectKey);
                    if (!string.IsNullOrEmpty(uri.LocalPath))
                    {
                        // The key is the URL path without its leading slash, e.g. path /img/a.png
                        // gives key img/a.png; host and query are dropped.
                        objectKey = uri.LocalPath.Substring(1);  //去除开头的/
                    }

                    var queryParam = UriExtensions.ParseQueryString(uri);
                    if (queryParam.Count>0 && queryParam.AllKeys.Contains("x-oss-process"))
                    {
                        style = queryParam["x-oss-process"];
                    }
                }
                var bucketName=GetBucketName(isPrivate);
                // A missing object is reported with code 100, distinct from the code 1 used for
                // other errors in the catch.
                if (!_ossClient.DoesObjectExist(bucketName, objectKey))
                {
                    returnValue.ToFailResult( $"下载{url}文件, 从AliyunOSS下载文件失败 文件不存在bucketName:{bucketName},path:{objectKey} ",100);
                    return returnValue;
                }
                using (Stream stream = _ossClient.GetObject(new GetObjectRequest(
                           bucketName, objectKey,style)).Content)
                {
                    // Copies the object in 1024-byte chunks until Read returns 0, so the whole
                    // object ends up in memory as one array.
                    byte[] data = new byte[1024];
                    using (MemoryStream memStream = new MemoryStream())
                    {
                        int n = 0;
                        while ((n = stream.Read(data, 0, data.Length)) != 0)
                        {
                            memStream.Write(data, 0, n);
                        }
                        returnValue.Data = memStream.ToArray();
                        return returnValue;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Logger.Error(e, "下载"+url+"文件, 从AliyunOSS下载文件失败 customFileName:"+url);
                returnValue.ToFailResult( "下载"+url+"文件, 从AliyunOSS下载文件失败 customFileName:"+url,1);
                return returnValue;
            }
        }

        /// <summary>
        /// 获取私有文件的地址
        /// </summary>
        /// <exception cref="RALVAVEXException"></exception>
        public string GetPresignedUrl(string objectName, TimeSpan? timeSpan)
        {
            try
            {
                if (objectName.Contains("http:")|| objectName.Contains("https:"))
                {
                    // A URL is reduced to a key by removing ViewDomain and any leading slashes; a
                    // plain key passes through unchanged.
                    objectName = objectName.Replace(GetViewDomainHost(), string.Empty).TrimStart('/');
                }
                // The result is unused; any exception this call raises is wrapped by the catch
                // below and no link is signed.
                _ossClient.GetObjectMetadata(GetBucketName(true), objectName);
                var generateRequest = new GeneratePresignedUriRequest(_option.PrivateBucketName, objectName,
                    SignHttpMethod.Get);
                // A null timeSpan means 10 minutes, i.e. now plus 600000 ms; DateTime.Now gives
                // local time.
                generateRequest.Expiration = DateTime.Now.AddMilliseconds((timeSpan ?? TimeSpan.FromMinutes(10))
                    .TotalMilliseconds);
                return _ossClient.GeneratePresignedUri(generateRequest).ToString();
            }
            catch (Exception e)
            {
                // Unlike upload and download, failures here are thrown as a wrapped exception
                // instead of a result code.
                throw e.ToRALVAVEXException("获取私有文件异常 " + objectName);
            }
        }

        private string GetBucketName(bool isPrivate)
        {
            if (isPrivate==false)
            {
                return _option.BucketName;
            }
            return _option.PrivateBucketName;
        }
        /// <summary>
        /// Private files return only the key without outer slashes; public ones join ViewDomain and
        /// key with exactly one slash, e.g. a ViewDomain ending in '/' plus '/img/a.png' yields
        /// ViewDomain without its slash, then '/img/a.png'.
        /// </summary>
        private string GetViewUrl(string localFileFullName,bool isPrivate=false)
        {
            if (isPrivate)
            {
                return localFileFullName.Trim('/');
            }
            return _option.ViewDomain.TrimEnd('/') +"/" + localFileFullName.Trim('/');
        }

        public string GetViewDomainHost()
        {
            return _option.ViewDomain;
        }
    }
}
