using RALVAVEX.FileService.Models.Request;
using System.Text;

namespace RALVAVEX.FileService.Tests
{
    [Collection("FileService")]
    public class UploadTests
    {
        private static readonly byte[] Photo = Encoding.UTF8.GetBytes("photo");
        private readonly FileServiceFixture _fixture;

        public UploadTests(FileServiceFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public async Task UploadFileAsync_FormFile_PublicAndPrivate()
        {
            // The same form file is uploaded twice, once public and once private, so the two Path
            // forms can be compared.
            var file = await _fixture.FileManager.UploadFileAsync(new UploadFileRequest
            {
                RuleCode = "image",
                File = FileServiceFixture.FormFile("photo.png", Photo),
                SavePath = "image"
            });
            var privateFile = await _fixture.FileManager.UploadFileAsync(new UploadFileRequest
            {
                RuleCode = "image",
                File = FileServiceFixture.FormFile("photo.png", Photo),
                IsPrivate = true,
                SavePath = "private_oss_file"
            });

            Assert.True(file.Success, file.Msg);
            Assert.Equal(FileServiceFixture.ViewDomain + "/" + file.Data.ShortPath, file.Data.Path);
            Assert.True(privateFile.Success, privateFile.Msg);
            Assert.Equal(privateFile.Data.ShortPath, privateFile.Data.Path);
            Assert.Equal("photo", await _fixture.DownloadTextAsync(privateFile.Data.Path));
        }

        [Fact]
        public async Task UploadFileAsync_LocalFile()
        {
            // Each run writes its note into a new temporary folder, so the local path differs
            // every time.
            var filePath = Path.Combine(Directory.CreateTempSubdirectory().FullName, "note.txt");
            File.WriteAllText(filePath, "note");

            var result = await _fixture.FileManager.UploadFileAsync(new UploadLocalFileRequest
            {
                RuleCode = "any",
                FilePath = filePath,
                SavePath = "file"
            });

            Assert.True(result.Success, result.Msg);
            // "note" is 4 bytes in UTF-8, and the extension is expected with its leading dot.
            Assert.Equal(4, result.Data.FileSize);
            Assert.Equal(".txt", result.Data.FileExtension);
            Assert.Equal("note", await _fixture.DownloadTextAsync(result.Data.Path));
        }

        [Fact]
        public async Task UploadBase64FileAsync_UploadsTheBytesThatTheRuleAllows()
        {
            // The request carries raw bytes. The rule is judged by the extension of FileName, so
            // the same bytes are accepted as .jpg and refused as .gif.
            var result = await _fixture.FileManager.UploadBase64FileAsync(new UploadBase64FileRequest
            {
                RuleCode = "image",
                Bytes = Photo,
                FileName = "photo.jpg",
                SavePath = "image"
            });
            var refused = await _fixture.FileManager.UploadBase64FileAsync(new UploadBase64FileRequest
            {
                RuleCode = "image",
                Bytes = Photo,
                FileName = "photo.gif",
                SavePath = "image"
            });

            Assert.True(result.Success, result.Msg);
            Assert.Equal("photo", await _fixture.DownloadTextAsync(result.Data.Path));
            Assert.False(refused.Success);
            Assert.Equal("规则不支持该文件类型", refused.Msg);
        }

        [Fact]
        public async Task UploadMultipleFileAsync_NamesFilesFromTheList()
        {
            // Two files are given but only one save name. The first file takes "first" with its
            // own extension. The second gets a name of 32 lowercase hex characters. Both sit under
            // SavePath followed by the first entry of Directories.
            var result = await _fixture.FileManager.UploadMultipleFileAsync(new UploadMultipleFileRequest
            {
                RuleCode = "image",
                Files = new[] { FileServiceFixture.FormFile("a.png", Photo), FileServiceFixture.FormFile("b.png", Photo) },
                SaveFileNameList = new List<string> { "first" },
                Directories = new[] { "album" },
                SavePath = "image"
            });

            Assert.True(result.Success, result.Msg);
            Assert.Equal(2, result.Data.Count);
            Assert.Equal("image/album/first.png", result.Data[0].ShortPath);
            Assert.Matches("^image/album/[0-9a-f]{32}\\.png$", result.Data[1].ShortPath);
        }

        /// <summary>
        /// There are four ways to fail: a null rule code, a rule the service does not know, an
        /// extension the image rule refuses, and 10241 zero bytes, which is over the image rule's
        /// size limit. Each case must give exactly its expected message.
        /// </summary>
        [Theory]
        [InlineData(null, "photo.png", 5, "ruleCode 不能为空")]
        [InlineData("unknown", "photo.png", 5, "规则不存在")]
        [InlineData("image", "photo.gif", 5, "规则不支持该文件类型")]
        [InlineData("image", "photo.png", 10241, "文件大小超过限制")]
        public async Task UploadFileAsync_FailsOnTheRule(string ruleCode, string fileName, int length, string msg)
        {
            var result = await _fixture.FileManager.UploadFileAsync(new UploadFileRequest
            {
                RuleCode = ruleCode,
                File = FileServiceFixture.FormFile(fileName, new byte[length]),
                SavePath = "image"
            });

            Assert.False(result.Success);
            Assert.Equal(msg, result.Msg);
        }

        [Fact]
        public async Task UploadFileAsync_FailsForAMissingLocalFile()
        {
            // The path points to no existing file, and the upload must fail with the not-found
            // message instead of throwing.
            var result = await _fixture.FileManager.UploadFileAsync(new UploadLocalFileRequest
            {
                RuleCode = "any",
                FilePath = "/nonexistent/note.txt",
                SavePath = "file"
            });

            Assert.False(result.Success);
            Assert.Equal("文件不存在", result.Msg);
        }
    }
}
