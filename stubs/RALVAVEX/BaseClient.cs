// Stand-in for the maker's shared library RALVAVEX.Root.Http.Base, which can't be had here.
using System.Net.Http.Json;
using System.Reflection;

namespace RALVAVEX.Root.Http.Base
{
    /// <summary>
    /// Calls the maker's services over HTTP. Their base address is the environment variable
    /// RALVAVEX_GATEWAY, by default http://127.0.0.1:5080.
    /// </summary>
    public abstract class BaseClient
    {
        private static readonly System.Net.Http.HttpClient Client = new System.Net.Http.HttpClient();
        private readonly string _userAgent;

        protected BaseClient(Assembly assembly)
        {
            _userAgent = assembly.GetName().Name;
        }

        protected string GetFullUrl(string action, string service)
        {
            var gateway = Environment.GetEnvironmentVariable("RALVAVEX_GATEWAY") ?? "http://127.0.0.1:5080";
            return $"{gateway.TrimEnd('/')}/{service}/{action}";
        }

        /// <summary>
        /// GETs url with dic as request headers and reads the JSON answer into T, whatever the case of its names.
        /// </summary>
        protected async Task<T> HttpGetAsync<T>(string url, Dictionary<string, object> dic)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.UserAgent.ParseAdd(_userAgent);
            foreach (var item in dic)
            {
                request.Headers.Add(item.Key, item.Value?.ToString());
            }
            using var response = await Client.SendAsync(request);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<T>();
        }
    }
}
