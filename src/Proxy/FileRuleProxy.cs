/*
 * Fetches a file rule by its code from a remote BaseData endpoint and caches each rule per code
 * through ICacheManager.
 */
using RALVAVEX.Cache;
using RALVAVEX.FileService.Models.Response;
using RALVAVEX.Root.Http.Base;
using Serilog;

namespace RALVAVEX.FileService.Proxy
{
    internal class FileRuleProxy : BaseClient,IFileRuleProxy
    {
        private readonly ICacheManager _cacheManager;
        public FileRuleProxy(ICacheManager cacheManager) : base(typeof(FileRuleProxy).Assembly)
        {
            _cacheManager = cacheManager;
        }

        public async Task<FileRulesResponse> GetFileRuleAsync(string ruleCode)
        {
            // One cache entry per rule code, formed by appending the code to this fixed prefix.
            var ruleKey = "CMS:FileRulesRepository:FileRule:" + ruleCode;

            // The last argument is a random value from 90 to 119, so rules cached at the same
            // moment get different lifetimes.
            return await _cacheManager.GetAsync(ruleKey, async () =>
            {
                var url = GetFullUrl("GetFileRuleByName", "BaseData");
                var dic=new Dictionary<string,object>();
                var response = await HttpGetAsync<ApiResultModel<FileRulesResponse>>($"{url}?ruleCode={ruleCode}", dic);
                // A non-zero code is logged with the whole response and turned into null, which
                // FileManager reports as a missing rule.
                if (response.Code != 0)
                {
                    Log.ForContext("resopnse", response, true).Error(ruleCode + "底层文件获取文件规则异常");
                    return null;
                }

                return response.Data;
            },new Random().Next(90,120));
        }
    }
}
