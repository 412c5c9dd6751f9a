using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.Common.Utilities;
using QuaviZo.sources;
using NorraRia.Datas.Common.Services.Implementations;

namespace NorraRia.Datas.Common.Services.Interfaces
{
    /// <summary>
    /// Taken from the public members of FileService.
    /// </summary>
    public interface IFileService
    {
        Task<bool> SaveImageAsync(string base64Data, string filename, string? filenameBis = null);
        Task<string> ComputeMD5Async(string filename);
        Task<long> GetFileSizeAsync(string filename);
        Task<bool> EnsureDirectoryExistsAsync(string path);
        /// <summary>
        /// Strings are immutable, so the filename passed in is left unchanged; callers must use the
        /// returned value.
        /// </summary>
        Task<string> SanitizeFilenameAsync(string filename);
        Task<string> GetXmlDirectoryAsync(string path, string root);
        Task<string> LoadFileAsync(string path);
        Task<bool> SaveFileAsync(string path, string content);
        Task<bool> SaveLogFileAsync(int deviceId, int fileNumber);
        Task<bool> SaveBase64FileAsync(string data, string filename);
        Task<bool> ImportantMailAsync(string filename);
        Task<bool> ResetServerAsync();
        Task<bool> ResetAllServerAsync();
        /// <summary>
        /// As with SanitizeFilenameAsync, the result is the returned string; sessionId defaults to
        /// 0 and rootPath to null.
        /// </summary>
        Task<string> NormalizePathAsync(string path, int sessionId = 0, string? rootPath = null);
        Task<bool> AppendToFileAsync(string path, string content);
    }
}
