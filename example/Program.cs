/*
 * Uploads the local file named on the command line under the given rule code, then downloads it
 * back by the path the upload returned and prints its size. The file service is set up from
 * appsettings.json and registered together with the in-memory cache manager.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using RALVAVEX.Cache;
using RALVAVEX.FileService;
using RALVAVEX.FileService.Models.Request;
using RALVAVEX.FileService.Services;

// Both the rule code and the file path are positional arguments; with fewer than two it prints the
// usage line and stops.
if (args.Length < 2)
{
    Console.WriteLine("usage: dotnet run --project example -- RULECODE FILE");
    return;
}

// appsettings.json is read from the build output folder, not from the current working directory.
var configuration = new ConfigurationBuilder()
    .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))
    .Build();
var services = new ServiceCollection();
services.AddSingleton<ICacheManager, MemoryCacheManager>();
services.AddRALVAVEXFileService(configuration);
var fileManager = services.BuildServiceProvider().GetRequiredService<IFileManager>();

var upload = await fileManager.UploadFileAsync(new UploadLocalFileRequest
{
    RuleCode = args[0],
    FilePath = args[1],
    SavePath = "example"
});
// On failure only Msg is printed, and Data is never read.
if (!upload.Success)
{
    Console.WriteLine(upload.Msg);
    return;
}
Console.WriteLine($"Path: {upload.Data.Path}");
Console.WriteLine($"FileSize: {upload.Data.FileSize}");

// The path passed here is the one the upload returned: per the tests, the full view URL for a
// public file or the short path for a private one.
var download = await fileManager.DownloadFileStreamAsync(new DownloadFileRequest { FilePath = upload.Data.Path });
Console.WriteLine(download.Success ? $"Downloaded: {download.Data.FileBytes.Length} bytes" : download.Msg);
