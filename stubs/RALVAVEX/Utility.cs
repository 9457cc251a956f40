// Stand-in for the maker's shared library RALVAVEX.Utility, which can't be had here.

namespace RALVAVEX.Utility
{
    public class RALVAVEXException : Exception
    {
        public RALVAVEXException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public static class ExceptionExtensions
    {
        public static RALVAVEXException ToRALVAVEXException(this Exception exception, string message)
        {
            return new RALVAVEXException(message, exception);
        }
    }
}

namespace RALVAVEX.Utility.Extenisons
{
    public static class StringExtensions
    {
        public static bool HasValue(this string value)
        {
            return !string.IsNullOrWhiteSpace(value);
        }
    }
}
