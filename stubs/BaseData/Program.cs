// Stand-in for the maker's rule service "BaseData", which can't be had here: it answers the file
// rule look-up from the rules in rules.json beside it.
using System.Text.Json.Nodes;
using RALVAVEX;

var app = WebApplication.Create(args);
var rules = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "rules.json"))).AsArray();

app.MapGet("/BaseData/GetFileRuleByName", (string ruleCode) =>
{
    var rule = rules.FirstOrDefault(r => (string)r["RuleCode"] == ruleCode);
    var result = new ApiResultModel<JsonNode>();
    return rule == null ? result.ToFailResult($"文件规则{ruleCode}不存在") : result.ToSucceedResult(rule, "success");
});

app.Run();
