/*
 * Declares an async lookup that returns file rules for a rule code.
 */
using RALVAVEX.FileService.Models.Response;

namespace RALVAVEX.FileService.Proxy
{
    interface IFileRuleProxy
    {
        Task<FileRulesResponse> GetFileRuleAsync(string ruleCode);
    }
}
