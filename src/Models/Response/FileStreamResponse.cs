/*
 * Carries a downloaded file or a generated zip archive as raw bytes.
 */
namespace RALVAVEX.FileService.Models.Response
{
    public class FileStreamResponse
    {
        public byte[] FileBytes { get; set; }
    }
}
