/*
 * Registers the file service: binds the FileService configuration section to FileServiceOptions
 * and adds the OSS client, rule proxy and file manager.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using RALVAVEX.FileService.HttpClient;
using RALVAVEX.FileService.Models;
using RALVAVEX.FileService.Proxy;
using RALVAVEX.FileService.Services;

namespace RALVAVEX.FileService
{
    public static class FileServiceBuilderExtensions
    {
        public static IServiceCollection AddRALVAVEXFileService(this IServiceCollection services,IConfiguration configuration)
        {
            services.Configure<FileServiceOptions>(configuration.GetSection("FileService"));
            return AddServices(services);
        }

        private static IServiceCollection AddServices(IServiceCollection services)
        {
            // All three are singletons, so one OssClient and one FileManager instance serve the
            // whole application.
            services.AddSingleton<IFileClient, OHLOSSClient>();
            services.AddSingleton<IFileRuleProxy, FileRuleProxy>();
            services.AddSingleton<IFileManager, FileManager>();
            return services;
        }
    }
}
