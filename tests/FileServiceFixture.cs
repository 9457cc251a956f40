using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using RALVAVEX.Cache;
using RALVAVEX.FileService.Models.Request;
using RALVAVEX.FileService.Models.Response;
using RALVAVEX.FileService.Services;
using System.Diagnostics;
using System.IO.Compression;
using System.Text;

namespace RALVAVEX.FileService.Tests
{
    [CollectionDefinition("FileService")]
    public class FileServiceCollection : ICollectionFixture<FileServiceFixture>
    {
    }

    /// <summary>
    /// Joins the library as a caller does, with its object storage in a fresh temporary folder and
    /// the rule service stand-in started on its own loopback port.
    /// </summary>
    public class FileServiceFixture : IDisposable
    {
        public const string ViewDomain = "http://files.test";
        /// <summary>
        /// This is a different port from the 5080 default that the stub BaseClient falls back to.
        /// </summary>
        private const string Gateway = "http://127.0.0.1:5081";

        private readonly string _root = Directory.CreateTempSubdirectory().FullName;
        private readonly Process _ruleService = StartRuleService();

        public FileServiceFixture()
        {
            // This is a process-wide environment variable. The stub BaseClient reads it each time
            // it builds a URL, so it must be set before any rule look-up.
            Environment.SetEnvironmentVariable("RALVAVEX_GATEWAY", Gateway);
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["FileService:Endpoint"] = _root,
                ["FileService:BucketName"] = "public",
                ["FileService:PrivateBucketName"] = "private",
                ["FileService:ViewDomain"] = ViewDomain
            }).Build();
            var services = new ServiceCollection();
            services.AddSingleton<ICacheManager, MemoryCacheManager>();
            services.AddRALVAVEXFileService(configuration);
            FileManager = services.BuildServiceProvider().GetRequiredService<IFileManager>();
        }

        public IFileManager FileManager { get; }

        public static IFormFile FormFile(string fileName, byte[] content)
        {
            // The form field name is always "file", and the whole byte array becomes the file's
            // content.
            return new FormFile(new MemoryStream(content), 0, content.Length, "file", fileName);
        }

        public static IFormFile ZipFile(params (string FileName, byte[] Content)[] entries)
        {
            // leaveOpen is true, and the archive is disposed before ToArray. Disposing writes the
            // archive's central directory, so without that order the bytes would not form a
            // complete ZIP.
            using var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                foreach (var (fileName, content) in entries)
                {
                    using var stream = archive.CreateEntry(fileName).Open();
                    stream.Write(content);
                }
            }
            return FormFile("files.zip", zip.ToArray());
        }

        /// <summary>
        /// Uploads under the "any" rule. Private uploads use the "private_oss_file" save path,
        /// matching what the tests use for private files.
        /// </summary>
        public async Task<List<UploadFileResponse>> UploadZipAsync(bool isPrivate, params string[] fileNames)
        {
            var result = await FileManager.UploadZipFileAsync(new UploadFileRequest
            {
                RuleCode = "any",
                File = ZipFile(fileNames.Select(c => (c, Encoding.UTF8.GetBytes("content of " + c))).ToArray()),
                IsPrivate = isPrivate,
                SavePath = isPrivate ? "private_oss_file" : "upload"
            });
            // Failing the assertion here, with the service's message, means callers can read Data
            // without checking Success.
            Assert.True(result.Success, result.Msg);
            return result.Data;
        }

        public async Task<string> DownloadTextAsync(string filePath)
        {
            var result = await FileManager.DownloadFileStreamAsync(new DownloadFileRequest { FilePath = filePath });
            Assert.True(result.Success, result.Msg);
            return Encoding.UTF8.GetString(result.Data.FileBytes);
        }

        /// <summary>
        /// Walks up from the build output folder to the first folder that contains "stubs", then
        /// runs the BaseData project found there.
        /// </summary>
        private static Process StartRuleService()
        {
            var root = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs")))
            {
                root = Path.GetDirectoryName(root);
            }
            var start = new ProcessStartInfo("dotnet")
            {
                ArgumentList = { "run", "--project", Path.Combine(root, "stubs", "BaseData"), "--urls", Gateway },
                Environment = { ["Logging__LogLevel__Default"] = "Warning" }
            };
            var process = Process.Start(start);
            using var client = new System.Net.Http.HttpClient();
            // Any HTTP response, even a 404, ends the wait, because GetAsync throws only when it
            // cannot connect. The loop retries every 500 ms up to 240 tries, about two minutes. It
            // stops early if the process has exited, and then the connection exception propagates.
            for (var tries = 1; ; tries++)
            {
                try
                {
                    client.GetAsync(Gateway).GetAwaiter().GetResult();
                    return process;
                }
                catch (HttpRequestException) when (tries < 240 && !process.HasExited)
                {
                    Thread.Sleep(500);
                }
            }
        }

        public void Dispose()
        {
            // Passing true kills the whole process tree, which includes the server that dotnet run
            // started as a child.
            _ruleService.Kill(true);
            Directory.Delete(_root, true);
        }
    }
}
