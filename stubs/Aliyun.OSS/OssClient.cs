// Stand-in for Alibaba Cloud's OSS SDK (Aliyun.OSS) and its service, which can't be had here.
// It keeps objects as files: Endpoint names a local folder, each bucket is a sub-folder of it and
// each key the path below that. Image processing (x-oss-process) belongs to the service's renderer
// and is not rebuilt: an object comes back as it was stored.
using System.Security.Cryptography;

namespace Aliyun.OSS
{
    public enum SignHttpMethod
    {
        Get
    }

    public class OssObject
    {
        public Stream Content { get; set; }
    }

    public class ObjectMetadata
    {
        public string ETag { get; set; }
    }

    public class GetObjectRequest
    {
        public GetObjectRequest(string bucketName, string key, string process)
        {
            BucketName = bucketName;
            Key = key;
        }

        public string BucketName { get; }

        public string Key { get; }
    }

    public class GeneratePresignedUriRequest
    {
        public GeneratePresignedUriRequest(string bucketName, string key, SignHttpMethod method)
        {
            BucketName = bucketName;
            Key = key;
        }

        public string BucketName { get; }

        public string Key { get; }

        public DateTime Expiration { get; set; }
    }

    public class OssClient
    {
        private readonly string _root;

        public OssClient(string endpoint, string accessKeyId, string accessKeySecret)
        {
            _root = Path.GetFullPath(endpoint);
        }

        public void PutObject(string bucketName, string key, Stream content)
        {
            var path = GetPath(bucketName, key);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using var file = File.Create(path);
            content.CopyTo(file);
        }

        public bool DoesObjectExist(string bucketName, string key)
        {
            return File.Exists(GetPath(bucketName, key));
        }

        public OssObject GetObject(GetObjectRequest request)
        {
            return new OssObject { Content = File.OpenRead(GetPath(request.BucketName, request.Key)) };
        }

        /// <exception cref="FileNotFoundException">The object does not exist.</exception>
        public ObjectMetadata GetObjectMetadata(string bucketName, string key)
        {
            var hash = MD5.HashData(File.ReadAllBytes(GetPath(bucketName, key)));
            return new ObjectMetadata { ETag = Convert.ToHexString(hash) };
        }

        public Uri GeneratePresignedUri(GeneratePresignedUriRequest request)
        {
            var expires = new DateTimeOffset(request.Expiration).ToUnixTimeSeconds();
            return new UriBuilder(new Uri(GetPath(request.BucketName, request.Key))) { Query = "Expires=" + expires }.Uri;
        }

        private string GetPath(string bucketName, string key)
        {
            return Path.Combine(_root, bucketName, key);
        }
    }
}
