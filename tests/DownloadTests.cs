/*
 * Tests ZIP uploads, single-file downloads by short path, full URL or private path, and ZIP
 * downloads. The "FileService" collection shares one FileServiceFixture with UploadTests. That
 * means one storage folder and one rule service process for both classes, and files uploaded by
 * one test stay visible to the others.
 */
using RALVAVEX.FileService.Models.Request;
using System.IO.Compression;

namespace RALVAVEX.FileService.Tests
{
    [Collection("FileService")]
    public class DownloadTests
    {
        private readonly FileServiceFixture _fixture;

        public DownloadTests(FileServiceFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public async Task UploadZipFileAsync_UploadsEachEntry()
        {
            // UploadZipAsync fills each entry with "content of " plus its name, which is where the
            // expected texts below come from. The results are expected in the same order as the
            // entries.
            var files = await _fixture.UploadZipAsync(false, "a.txt", "b.txt");

            Assert.Equal(2, files.Count);
            Assert.Equal("content of a.txt", await _fixture.DownloadTextAsync(files[0].ShortPath));
            Assert.Equal("content of b.txt", await _fixture.DownloadTextAsync(files[1].ShortPath));
        }

        /// <summary>
        /// The first entry, a.png with 5 bytes, passes the image rule. The whole upload must still
        /// fail with the message from the second entry's check, once for a refused extension and
        /// once for a size over the rule's limit.
        /// </summary>
        [Theory]
        [InlineData("photo.gif", 5, "规则不支持该文件类型")]
        [InlineData("photo.png", 10241, "文件大小超过限制")]
        public async Task UploadZipFileAsync_FailsOnTheRuleOfAnyEntry(string fileName, int length, string msg)
        {
            var result = await _fixture.FileManager.UploadZipFileAsync(new UploadFileRequest
            {
                RuleCode = "image",
                File = FileServiceFixture.ZipFile(("a.png", new byte[5]), (fileName, new byte[length])),
                SavePath = "image"
            });

            Assert.False(result.Success);
            Assert.Equal(msg, result.Msg);
        }

        [Fact]
        public async Task DownloadFileStreamAsync_TakesShortPathFullUrlAndPrivatePath()
        {
            var file = (await _fixture.UploadZipAsync(false, "public.txt"))[0];
            var privateFile = (await _fixture.UploadZipAsync(true, "private.txt"))[0];

            // A public file's Path is ViewDomain, a slash and ShortPath, while a private file's
            // Path is just its ShortPath. Both forms, and the full URL, must download.
            Assert.Equal(FileServiceFixture.ViewDomain + "/" + file.ShortPath, file.Path);
            Assert.Equal("content of public.txt", await _fixture.DownloadTextAsync(file.ShortPath));
            Assert.Equal("content of public.txt", await _fixture.DownloadTextAsync(file.Path));
            Assert.Equal(privateFile.ShortPath, privateFile.Path);
            Assert.Equal("content of private.txt", await _fixture.DownloadTextAsync(privateFile.Path));
        }

        /// <summary>
        /// The three inputs are an empty path, a URL on a domain other than ViewDomain, and a short
        /// path with no stored object. Each must fail with a message and no Data.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("http://elsewhere.test/upload/a.txt")]
        [InlineData("upload/missing.txt")]
        public async Task DownloadFileStreamAsync_FailsWithoutAFile(string filePath)
        {
            var result = await _fixture.FileManager.DownloadFileStreamAsync(new DownloadFileRequest { FilePath = filePath });

            Assert.False(result.Success);
            Assert.NotEmpty(result.Msg);
            Assert.Null(result.Data);
        }

        [Fact]
        public async Task DownloadZipFileStreamAsync_BundlesFilesUnderTheirNames()
        {
            var files = await _fixture.UploadZipAsync(false, "a.txt", "b.txt");

            // The first file is requested by full URL with no custom name, so its entry should
            // keep its stored FileName. The second is requested by short path and renamed through
            // CustomFileName.
            var result = await _fixture.FileManager.DownloadZipFileStreamAsync(new List<DownloadFileRequest>
            {
                new DownloadFileRequest { FilePath = files[0].Path },
                new DownloadFileRequest { FilePath = files[1].ShortPath, CustomFileName = "renamed.txt" }
            });

            Assert.True(result.Success, result.Msg);
            using var archive = new ZipArchive(new MemoryStream(result.Data.FileBytes));
            // Entry names are sorted on both sides, so the test does not depend on the order of
            // entries in the archive.
            var names = archive.Entries.Select(e => e.FullName).OrderBy(n => n).ToList();
            Assert.Equal(new[] { files[0].FileName, "renamed.txt" }.OrderBy(n => n), names);
            using var reader = new StreamReader(archive.GetEntry("renamed.txt").Open());
            Assert.Equal("content of b.txt", reader.ReadToEnd());
        }
    }
}
