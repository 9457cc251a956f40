/*
 * Validates and stores uploads and serves downloads on top of IFileClient. Every upload first
 * loads the rule named by RuleCode through IFileRuleProxy and checks file presence, extension and
 * size against it, then builds a storage key with CreateFilePath and hands the stream to
 * IFileClient.UploadFile; the returned view URL or key is copied into the response. Downloads pick
 * the public or private bucket from the path, and the zip download merges several single downloads
 * into one archive built in memory. Errors mostly come back as failed ApiResultModel values, while
 * the zip download logs and rethrows.
 */
using System.IO.Compression;
using Microsoft.AspNetCore.Http;
using RALVAVEX.Cache;
using RALVAVEX.FileService.HttpClient;
using RALVAVEX.FileService.Models.Request;
using RALVAVEX.FileService.Models.Response;
using RALVAVEX.FileService.Proxy;
using RALVAVEX.Utility;
using RALVAVEX.Utility.Extenisons;
using Serilog;

namespace RALVAVEX.FileService.Services
{
    internal class FileManager : IFileManager
    {
        private readonly IFileClient _fileClient;

        private readonly ICacheManager _cacheManager;
        private readonly IFileRuleProxy _fileRuleProxy;

        public FileManager(IFileClient fileClient, ICacheManager cacheManager, IFileRuleProxy fileRuleProxy)
        {
            _fileClient = fileClient;
            _cacheManager = cacheManager;
            _fileRuleProxy = fileRuleProxy;
        }

        public async Task<ApiResultModel<UploadFileResponse>> UploadFileAsync(UploadFileRequest request)
        {
            var result=new ApiResultModel<UploadFileResponse>();
            // The rule check runs before any stream is opened, so a rejected request touches
            // neither the file nor storage.
            var ruleResult = await CheckRuleAsync(request);
            if (!ruleResult.Success)
            {
                return result.ToFailResult(ruleResult.Msg);
            }
            return await UploadSingleFileAsync(request, request.File);
        }

        public async Task<ApiResultModel<UploadFileResponse>> UploadFileAsync(UploadLocalFileRequest request)
        {
            var result=new ApiResultModel<UploadFileResponse>();
            var ruleResult = await CheckRuleAsync(request);
            if (!ruleResult.Success)
            {
                return result.ToFailResult(ruleResult.Msg);
            }
            return await UploadLocalFileAsync(request, request.FilePath);
        }

        public async Task<ApiResultModel<UploadFileResponse>> UploadBase64FileAsync(UploadBase64FileRequest request)
        {
            var result=new ApiResultModel<UploadFileResponse>();
            var ruleResult = await CheckRuleAsync(request);
            if (!ruleResult.Success)
            {
                return result.ToFailResult(ruleResult.Msg);
            }
            try
            {
                // FileSize comes from the byte count and the extension from FileName, which the
                // rule check also used.
                var uploadFilePath = CreateFilePath(request, request.FileName, request.Bytes.Length);
                using var stream = new MemoryStream(request.Bytes);
                var uploadResult = _fileClient.UploadFile(stream, uploadFilePath.ShortPath,request.IsPrivate);
                if (!uploadResult.Success)
                {
                    return result.ToFailResult(uploadResult.Msg);
                }
                // Path and LongPath both get what UploadFile returns: a full view URL for public
                // files, only the key for private ones; ShortPath keeps the key.
                uploadFilePath.Path = uploadResult.Data;
                uploadFilePath.LongPath = uploadResult.Data;
                result.Data = uploadFilePath;
                await SendMqAsync(uploadFilePath, null);
            }
            catch (Exception e)
            {
                // Exceptions from building the key or uploading become a failed result carrying
                // the exception message.
                return result.ToFailResult(e.Message);
            }
            
            return result;
        }

        public async Task<ApiResultModel<List<UploadFileResponse>>> UploadZipFileAsync(UploadFileRequest request)
        {
            var result=new ApiResultModel<List<UploadFileResponse>>();
            // Only the common rule lookup runs here; extension and size are checked for every
            // archive entry below before anything is uploaded.
            var ruleResult = await CheckCommonRuleAsync(request);
            if (!ruleResult.Success)
            {
                return result.ToFailResult(ruleResult.Msg);
            }
            var responseList=new List<UploadFileResponse>();
            using Stream zipStream = request.File.OpenReadStream();
            ZipArchive archive = new ZipArchive(zipStream, ZipArchiveMode.Read);
            // Entries with an empty Name are folder entries; they skip the extension check and are
            // never uploaded. Length is the uncompressed size.
            if (archive.Entries.Any(c => !string.IsNullOrWhiteSpace(c.Name) && !CheckExtension(ruleResult.Data, c.Name)))
            {
                return result.ToFailResult("规则不支持该文件类型");
            }
            if (archive.Entries.Any(c => c.Length > ruleResult.Data.MaxLength))
            {
                return result.ToFailResult("文件大小超过限制");
            }
            
            // Uploading stops at the first failed entry and returns its message; entries stored
            // before it stay in storage but are not listed in the result.
            foreach (var entry in archive.Entries)
            {
                if (!string.IsNullOrWhiteSpace(entry.Name))
                {
                    // With an empty SaveFileName every entry gets its own GUID name.
                    var filePath = CreateFilePath(request, entry.Name, entry.Length);
                    // Each entry is buffered in memory because the entry stream cannot seek and
                    // UploadFile rewinds its input; that rewind also moves this stream back from
                    // the end where CopyTo left it.
                    using var entryStream = new MemoryStream();
                    using (var sourceStream = entry.Open())
                    {
                        sourceStream.CopyTo(entryStream);
                    }
                    var uploadResult =  _fileClient.UploadFile(entryStream, filePath.ShortPath,request.IsPrivate);
                    if (!uploadResult.Success)
                    {
                        return result.ToFailResult(uploadResult.Msg);
                    }
                    filePath.Path = uploadResult.Data;
                    filePath.LongPath = uploadResult.Data;
                    responseList.Add(filePath);
                    await SendMqAsync(filePath, null);
                }
            }
            result.Data=responseList;
            return result;

        }

        public async Task<ApiResultModel<List<UploadFileResponse>>> UploadMultipleFileAsync(
            UploadMultipleFileRequest request)
        {
            var result = new ApiResultModel<List<UploadFileResponse>>();
            var ruleResult = await CheckRuleAsync(request);
            if (!ruleResult.Success)
            {
                return result.ToFailResult(ruleResult.Msg);
            }
            var responseList = new List<UploadFileResponse>();
            var index = 0;
            foreach (var file in request.Files)
            {
                // SaveFileName is overwritten for each file from SaveFileNameList by position,
                // e.g. three files with list [a, b] become a plus extension, b plus extension and
                // a GUID plus extension.
                request.SaveFileName = index < request.SaveFileNameList.Count? request.SaveFileNameList[index]:"";
                var uploadResult = await UploadSingleFileAsync(request, file);
                // Files whose upload fails are left out of responseList without changing the
                // result code, so callers compare counts to notice them.
                if (uploadResult.Success)
                {
                    responseList.Add(uploadResult.Data);
                }
                index++;
            }
            result.Data=responseList;
            return result;
        }

        public async Task<ApiResultModel<FileStreamResponse>> DownloadFileStreamAsync(DownloadFileRequest request)
        {
            var result=new ApiResultModel<FileStreamResponse>();
            if (string.IsNullOrWhiteSpace(request.FilePath))
            {
                return result.ToFailResult("文件地址不能为空");
            }

            // Private downloads are recognised only by the substring private_oss_file/ in the
            // path; a private key without it is looked up in the public bucket.
            var isPrivate = request.FilePath.Contains("private_oss_file/");
            var ossResult = _fileClient.DownLoadFileStream(request.FilePath, isPrivate);
            if (!ossResult.Success)
            {
               result.Code=ossResult.Code;
               result.Msg=ossResult.Msg;
               return result;
            }

            result.Data=new FileStreamResponse()
            {
                FileBytes = ossResult.Data
            };
            // Nothing above awaits, so the method runs synchronously and only wraps its result.
            return await Task.FromResult(result);
        }

        public async Task<ApiResultModel<FileStreamResponse>> DownloadZipFileStreamAsync(List<DownloadFileRequest> request)
        {
            var result = new ApiResultModel<FileStreamResponse>();
            try
            {
                var fileDic = new Dictionary<string, byte[]>();
                foreach (var item in request)
                {
                    // Failed items are logged as warnings and skipped, so the archive may hold
                    // fewer files than requested, or none.
                    var reqResult = await DownloadFileStreamAsync(item);
                    if (!reqResult.Success)
                    {
                        Log.Warning("下载zip文件文件为空," + reqResult.Msg);
                        continue;
                    }

                    // Without a custom name the entry is named after the last path segment, e.g.
                    // docs/a.png gives a.png; the request item is changed in place.
                    if (item.CustomFileName.HasValue() == false)
                    {
                        item.CustomFileName = Path.GetFileName(item.FilePath);
                    }

                    // On a repeated name the first file wins and later ones are dropped.
                    if (fileDic.ContainsKey(item.CustomFileName) == false)
                    {
                        fileDic.Add(item.CustomFileName, reqResult.Data.FileBytes);
                    }
                }

                byte[] retFileBytes;
                using (var ms = new MemoryStream())
                {
                    // leaveOpen is true so ms survives disposing the archive; ToArray runs only
                    // after that dispose, which writes the zip's central directory, so reading
                    // earlier would give an incomplete archive.
                    using (var zipArchive = new ZipArchive(ms,
                               ZipArchiveMode.Create, true))
                    {
                        foreach (var d in fileDic)
                        {
                            using (var entryStream = zipArchive
                                       .CreateEntry(d.Key, CompressionLevel.Fastest)
                                       .Open())
                            {
                                entryStream.Write(d.Value, 0, d.Value.Length);
                            }
                        }
                    }

                    retFileBytes = ms.ToArray();
                }

                return result.ToSucceedResult(new FileStreamResponse()
                {
                    FileBytes = retFileBytes
                }, "success");
            }
            catch (Exception e)
            {
                // The whole request list is attached to the log entry before the exception is
                // rethrown wrapped.
                Log.ForContext<FileManager>().ForContext("request", request, true)
                    .ForContext("action", "DownloadZipFileStreamAsync", false).Error(e, e.Message);
                throw e.ToRALVAVEXException("下载文件流失败，"+e.Message);
            }
        }

        /// <summary>
        /// Called after each successful upload with a null rule; exceptions inside are logged and
        /// never reach the caller.
        /// </summary>
        private async Task SendMqAsync(UploadFileResponse response,FileRulesResponse rule)
        {
            try
            {
                await Task.CompletedTask;
            }
            catch (Exception e)
            {
                Log.Error(e, "消息发送失败" + e.Message);
            }
        }

        /// <summary>
        /// Builds the file name and storage key without touching storage. A blank SaveFileName
        /// gives a 32-character GUID name; otherwise SaveFileName is kept, with the source
        /// extension appended unless it already ends with it ignoring case: report with x.PDF gives
        /// report.PDF, while r.pdf stays r.pdf.
        /// </summary>
        private UploadFileResponse CreateFilePath(UploadFileBaseRequest request, string fileName,
            long fileLength)
        {
            var customFileName = request.SaveFileName;
            if (string.IsNullOrWhiteSpace(customFileName))
            {
                customFileName = Guid.NewGuid().ToString("N") + Path.GetExtension(fileName);
            }
            else if (!customFileName.EndsWith(Path.GetExtension(fileName), StringComparison.OrdinalIgnoreCase))
            {
                customFileName = customFileName + Path.GetExtension(fileName);
            }
            var response = new UploadFileResponse
            {
                FileExtension = Path.GetExtension(fileName),
                FileSize=fileLength,
                FileName = customFileName
            };
            // Key segments are SavePath, then Directories when given, else today's local date as
            // yyyyMMdd, then the file name, e.g. docs/<yyyyMMdd>/<guid>.png.
            var paths = new List<string>
            {
                request.SavePath
            };
            if (request.Directories?.Length>0)
            {
                paths.AddRange(request.Directories);
            }
            else
            {
                var date = DateTime.Now.ToString("yyyyMMdd");
                paths.Add(date);
            }

            paths.Add(response.FileName);
            // Path.Combine restarts at any rooted segment, so a segment beginning with '/'
            // discards the segments before it.
            var fileSavePath = Path.Combine(paths.ToArray());
            // Backslashes that Path.Combine uses on Windows become '/' so keys look the same on
            // any host.
            fileSavePath = fileSavePath.Replace("\\", "/");
            response.ShortPath = fileSavePath;
            return response;
        }

        /// <summary>
        /// Shared by the single and multiple form-file uploads; it does no rule check of its own
        /// and relies on the caller's.
        /// </summary>
        private async Task<ApiResultModel<UploadFileResponse>> UploadSingleFileAsync(UploadFileBaseRequest request, IFormFile file)
        {
            var result=new ApiResultModel<UploadFileResponse>();
            using var stream = file.OpenReadStream();
            var uploadFilePath = CreateFilePath(request, file.FileName, file.Length);
            var uploadResult = _fileClient.UploadFile(stream, uploadFilePath.ShortPath, request.IsPrivate);
            if (!uploadResult.Success)
            {
                return result.ToFailResult(uploadResult.Msg);
            }

            uploadFilePath.Path = uploadResult.Data;
            uploadFilePath.LongPath = uploadResult.Data;
            result.Data = uploadFilePath;
            await SendMqAsync(uploadFilePath, null);
            return result;
        }
        
        private async Task<ApiResultModel<UploadFileResponse>> UploadLocalFileAsync(UploadFileBaseRequest request, string filePath)
        {
            var result=new ApiResultModel<UploadFileResponse>();
            // Checked again here because the file is opened only at this point, after
            // CheckRuleAsync has run.
            if (!File.Exists(filePath))
            {
                return result.ToFailResult($"文件{filePath}不存在");
            }
            var fileName = Path.GetFileName(filePath);
            var file=new FileInfo(filePath);
            using var stream =File.OpenRead(filePath);
            var uploadFilePath = CreateFilePath(request, fileName, file.Length);
            var uploadResult = _fileClient.UploadFile(stream, uploadFilePath.ShortPath, request.IsPrivate);
            if (!uploadResult.Success)
            {
                return result.ToFailResult(uploadResult.Msg);
            }
            
            uploadFilePath.Path = uploadResult.Data;
            uploadFilePath.LongPath = uploadResult.Data;
            result.Data = uploadFilePath;
            await SendMqAsync(uploadFilePath, null);
            return result;
        }
        /// <summary>
        /// A null rule from the proxy, which includes a failed remote lookup, is reported as a
        /// missing rule.
        /// </summary>
        private async Task<ApiResultModel<FileRulesResponse>> CheckCommonRuleAsync(UploadFileBaseRequest request)
        {
            var result=new ApiResultModel<FileRulesResponse>();
            if (string.IsNullOrWhiteSpace(request.RuleCode))
            {
                return result.ToFailResult("ruleCode 不能为空");
            }
            
            var rule = await  _fileRuleProxy.GetFileRuleAsync(request.RuleCode);
            if (rule==null)
            {
               return result.ToFailResult("规则不存在");
            }
            
            result.Data=rule;
            return result;
        }

        /// <summary>
        /// Overloads are picked by the request's static type; each runs the common lookup, then
        /// checks presence, extension and size in that order and returns the first failure.
        /// </summary>
        private async Task<ApiResultModel<FileRulesResponse>> CheckRuleAsync(UploadFileRequest request)
        {
            var ruleResult = await CheckCommonRuleAsync(request);
            if (!ruleResult.Success)
            {
                return ruleResult;
            }

            var rule = ruleResult.Data;
            if (request.File == null)
            {
                return ruleResult.ToFailResult("文件不能为空");
            }
            
            if (!CheckExtension(rule, request.File.FileName))
            {
                return ruleResult.ToFailResult("规则不支持该文件类型");
            }
            if (request.File.Length > rule.MaxLength)
            {
                return ruleResult.ToFailResult("文件大小超过限制");
            }
            return ruleResult;
        }
        private async Task<ApiResultModel<FileRulesResponse>> CheckRuleAsync(UploadLocalFileRequest request)
        {
            var ruleResult = await CheckCommonRuleAsync(request);
            if (!ruleResult.Success)
            {
                return ruleResult;
            }

            var rule = ruleResult.Data;
            var filePath = request.FilePath;
            if (!filePath.HasValue())
            {
                return ruleResult.ToFailResult("文件不能为空");
            }

            if (!File.Exists(filePath))
            {
                return ruleResult.ToFailResult("文件不存在");
            }
            var fileName = Path.GetFileName(filePath);
            if (!CheckExtension(rule, fileName))
            {
                return ruleResult.ToFailResult("规则不支持该文件类型");
            }
            var file=new FileInfo(filePath);
            if (file.Length > rule.MaxLength)
            {
                return ruleResult.ToFailResult("文件大小超过限制");
            }
            return ruleResult;
        }
        private async Task<ApiResultModel<FileRulesResponse>> CheckRuleAsync(UploadBase64FileRequest request)
        {
            var ruleResult = await CheckCommonRuleAsync(request);
            if (!ruleResult.Success)
            {
                return ruleResult;
            }
            var rule = ruleResult.Data;
            if (request.Bytes==null || request.Bytes.Length==0)
            {
                return ruleResult.ToFailResult("文件不能为空");
            }
            
            if (!CheckExtension(rule, request.FileName))
            {
                return ruleResult.ToFailResult("规则不支持该文件类型");
            }

            // Size is compared in bytes; a file exactly MaxLength long is accepted.
            if (request.Bytes.Length > rule.MaxLength)
            {
                return ruleResult.ToFailResult("文件大小超过限制");
            }
            return ruleResult;
        }
        private async Task<ApiResultModel<FileRulesResponse>> CheckRuleAsync(UploadMultipleFileRequest request)
        {
            var ruleResult = await CheckCommonRuleAsync(request);
            if (!ruleResult.Success)
            {
                return ruleResult;
            }

            var rule = ruleResult.Data;
            if (request.Files==null || request.Files.Length==0)
            {
                return ruleResult.ToFailResult("文件不能为空");
            }

            // All offending files are collected so one message names every rejected extension,
            // e.g. a.exe and b.bat give .exe,.bat; oversize files are then listed by name.
            var extensionList = request.Files.Where(c => !CheckExtension(rule, c.FileName)).Select(c => c.FileName).ToList();
            if (extensionList.Count > 0)
            {
                return ruleResult.ToFailResult("规则不支持该文件类型"+string.Join(',',extensionList.Select(c=>Path.GetExtension(c))));
            }
            var lengthList = request.Files.Where(c => c.Length > rule.MaxLength).Select(c => c.FileName).ToList();
            if (lengthList.Count > 0)
            {
                return ruleResult.ToFailResult( string.Join(',',lengthList)+"文件大小超过限制");
            }
            return ruleResult;
        }
        
        /// <summary>
        /// The extension is lower-cased with its dot; a blank FileType or one containing * accepts
        /// anything. Otherwise FileType is split on commas and matched exactly, so .jpg,.png
        /// accepts A.JPG, but .jpg, .png rejects a .png because that piece is ' .png'; a name
        /// without extension matches only an empty piece.
        /// </summary>
        private bool CheckExtension(FileRulesResponse rule,string fileName)
        {
            var extension=Path.GetExtension(fileName).ToLower();
            if (string.IsNullOrWhiteSpace(rule.FileType) || rule.FileType.Contains("*"))
            {
                return true;
            }

            if (rule.FileType.Split(',').Contains(extension))
            {
                return true;             
            }

            return false;
        }
    }
}
