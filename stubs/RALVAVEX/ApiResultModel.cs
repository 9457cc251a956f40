// Stand-in for the maker's shared library RALVAVEX (ApiResultModel), which can't be had here.
namespace RALVAVEX
{
    /// <summary>
    /// The result of a call: Code 0 is success, any other code a failure described by Msg.
    /// </summary>
    public class ApiResultModel<T>
    {
        public int Code { get; set; }

        public string Msg { get; set; }

        public T Data { get; set; }

        public bool Success => Code == 0;

        public ApiResultModel<T> ToFailResult(string msg, int code = 1)
        {
            Msg = msg;
            Code = code;
            return this;
        }

        public ApiResultModel<T> ToSucceedResult(T data, string msg)
        {
            Data = data;
            Msg = msg;
            Code = 0;
            return this;
        }
    }
}
