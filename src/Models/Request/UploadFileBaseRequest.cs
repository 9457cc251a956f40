using Microsoft.AspNetCore.Http;

namespace RALVAVEX.FileService.Models.Request;

/// <summary>
/// Shared upload fields. RuleCode must name an existing rule, or the upload is refused before any
/// file is read.
/// </summary>
public class UploadFileBaseRequest
{
    /// <summary>
    /// 文件上传规则（需提前添加文件上传规则）
    /// </summary>
    public string RuleCode { get; set; }
    /// <summary>
    /// 保留自定义文件名称
    /// </summary>
    public string SaveFileName { get; set; }
    /// <summary>
    /// 是否是私有文件
    /// true 是私有文件：文件路径为{SavePath}/{Directories}/{guid+文件后缀名称}
    /// false 公有文件：文件路径为{ViewDomain}/{SavePath}/{Directories}/{guid+文件后缀名称}
    /// </summary>
    public bool IsPrivate { get; set; } = false;
    /// <summary>
    /// 子路径，每个sub文件夹会包含以子目录(该目录为list，可从前往后传前缀目录名称)
    /// </summary>
    public string[] Directories { get; set; }
    /// <summary>
    /// 保持的目录
    /// </summary>
    public string SavePath { get; set; }
}

/// <summary>
/// Bytes is the raw content. FileName only supplies the extension, which is checked against the
/// rule and kept on the stored name.
/// </summary>
public class UploadBase64FileRequest:UploadFileBaseRequest
{
    public byte[] Bytes { get; set; }
    public string FileName { get; set; }
}

public class UploadFileRequest : UploadFileBaseRequest
{
    /// <summary>
    /// 文件
    /// </summary>
    public IFormFile File { get; set; }
    
}
public class UploadLocalFileRequest : UploadFileBaseRequest
{
    /// <summary>
    /// 文件
    /// </summary>
    public string FilePath { get; set; }
    
}
/// <summary>
/// SaveFileNameList is matched to Files by position; files past its end get a generated name.
/// </summary>
public class UploadMultipleFileRequest : UploadFileBaseRequest
{
    /// <summary>
    /// 文件
    /// </summary>
    public IFormFile[] Files { get; set; }

    /// <summary>
    /// 自定义文件名称
    /// </summary>
    public List<string> SaveFileNameList { get; set; }=new List<string>();
}
