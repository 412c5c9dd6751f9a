/*
 * Provides file system operations behind IFileService: saving base64 payloads, reading and writing
 * text, cached MD5 hashes, file sizes, directory listings handed to xmlDir, moving uploaded log
 * archives, wiping the trans area and mapping virtual path prefixes to physical paths. Nearly
 * every path is first passed through SanitizeFilenameAsync, which hands it to
 * FileUtils.SanitizeFilename, and writers call EnsureDirectoryExistsAsync on the parent folder
 * before writing. Each public method catches its own exceptions, logs them and returns a sentinel
 * (false, -1, an empty string or the input) instead of throwing. Physical roots come from the
 * injected configuration: UploadPath, MediasDir, TVToolsDir and EhpadURL.
 */
using Microsoft.Extensions.Logging;
using System.IO;
using System.Text;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.Common.Utilities;
using QuaviZo.sources;

namespace NorraRia.Datas.Common.Services.Implementations
{
    /// <summary>
    /// Keeps no state apart from the two injected dependencies; each call works only from its
    /// arguments and the configured roots.
    /// </summary>
    public class FileService : IFileService
    {
        private readonly ILogger<FileService> _logger;
        private readonly ITVToolsConfiguration _configuration;

        /// <summary>
        /// Null dependencies are rejected here, so the other members use _logger and _configuration
        /// without null checks.
        /// </summary>
        public FileService(ILogger<FileService> logger, ITVToolsConfiguration configuration)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        /// <summary>
        /// Decodes base64Data into filename and, when filenameBis is given, into that second path
        /// as well, all through FileUtils.Base64ToImage. Returns false for an empty payload or
        /// name, when Base64ToImage reports false, or when anything throws.
        /// </summary>
        public async Task<bool> SaveImageAsync(string base64Data, string filename, string? filenameBis = null)
        {
            try
            {
                if (string.IsNullOrEmpty(base64Data) || string.IsNullOrEmpty(filename))
                {
                    _logger.LogWarning("Cannot save image: base64Data or filename is empty");
                    return false;
                }

                // Sanitize filename to prevent directory traversal
                filename = await SanitizeFilenameAsync(filename);
                // Only null skips the second target; an empty filenameBis is still sanitized and
                // passed on.
                if (filenameBis != null)
                {
                    filenameBis = await SanitizeFilenameAsync(filenameBis);
                }

                // Ensure directories exist
                await EnsureDirectoryExistsAsync(Path.GetDirectoryName(filename)!);
                // Parent folders are created before decoding so Base64ToImage writes into
                // directories that already exist.
                if (filenameBis != null)
                {
                    await EnsureDirectoryExistsAsync(Path.GetDirectoryName(filenameBis)!);
                }

                bool result = FileUtils.Base64ToImage(base64Data, filename, filenameBis);
                if (result)
                {
                    _logger.LogInformation("Image saved successfully to {Filename}", filename);
                }
                else
                {
                    _logger.LogWarning("Failed to save image to {Filename}", filename);
                }
                return result;
            }
            catch (Exception ex)
            {
                // If sanitization already ran, the logged name is the sanitized one rather than
                // the caller's.
                _logger.LogError(ex, "Error saving image to {Filename}", filename);
                return false;
            }
        }

        /// <summary>
        /// Caches the hash in a "temp" folder beside the file, named after the file without its
        /// extension plus "_md5.txt". For media/a.jpg the cache file is media/temp/a_md5.txt. The
        /// cache is used only when its last-write time equals the source file's. Returns an empty
        /// string for an empty name, a missing file or an error.
        /// </summary>
        public async Task<string> ComputeMD5Async(string filename)
        {
            try
            {
                if (string.IsNullOrEmpty(filename))
                {
                    _logger.LogWarning("Cannot compute MD5: filename is empty");
                    return string.Empty;
                }

                // Sanitize filename
                filename = await SanitizeFilenameAsync(filename);
                if (!File.Exists(filename))
                {
                    _logger.LogWarning("Cannot compute MD5: file {Filename} does not exist", filename);
                    return string.Empty;
                }

                string md5FilePath = Path.Combine(
                    Path.GetDirectoryName(filename)!,
                    "temp",
                    Path.GetFileNameWithoutExtension(filename) + "_md5.txt");

                // Check for cached MD5
                if (File.Exists(md5FilePath))
                {
                    FileInfo fileInfo = new FileInfo(filename);
                    FileInfo md5FileInfo = new FileInfo(md5FilePath);

                    // The comparison is exact, so any rewrite of the source changes its
                    // LastWriteTime and forces the hash to be recomputed.
                    if (md5FileInfo.LastWriteTime == fileInfo.LastWriteTime)
                    {
                        string cachedMD5 = await File.ReadAllTextAsync(md5FilePath);
                        _logger.LogDebug("Using cached MD5 for {Filename}", filename);
                        return cachedMD5;
                    }
                }

                // Compute MD5 if not cached or file has changed
                string md5Hash = FileUtils.ComputeMD5(filename);
                // An empty hash from FileUtils.ComputeMD5 is returned to the caller but never
                // written to the cache.
                if (!string.IsNullOrEmpty(md5Hash))
                {
                    await EnsureDirectoryExistsAsync(Path.GetDirectoryName(md5FilePath)!);
                    await File.WriteAllTextAsync(md5FilePath, md5Hash);
                    FileInfo fileInfo = new FileInfo(filename);
                    FileInfo md5FileInfo = new FileInfo(md5FilePath);
                    // Copying the source timestamp onto the cache file is what makes the equality
                    // test above succeed on later calls; without it the cache file keeps its own
                    // write time and is never reused.
                    md5FileInfo.LastWriteTime = fileInfo.LastWriteTime;
                    _logger.LogInformation("MD5 computed for {Filename}", filename);
                }
                return md5Hash;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error computing MD5 for {Filename}", filename);
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the length in bytes, or -1 for an empty name, a file that cannot be found, or an
        /// error. A missing path gets one retry with the trans segment removed, e.g.
        /// D:\medias\trans\clip.mp4 falls back to D:\medias\clip.mp4.
        /// </summary>
        public async Task<long> GetFileSizeAsync(string filename)
        {
            try
            {
                if (string.IsNullOrEmpty(filename))
                {
                    _logger.LogWarning("Cannot get file size: filename is empty");
                    return -1;
                }

                // Sanitize filename
                filename = await SanitizeFilenameAsync(filename);
                if (!File.Exists(filename))
                {

                    //remove trans part
                    var f = filename.Replace("\\trans\\", "\\");
                    // String.Replace removes every "\trans\" occurrence, and it matches only the
                    // backslash form of the segment.
                    if (File.Exists(f))
                    {
                        filename = f;
                    }
                    else
                    {
                        // The warning names the path as it was before the trans fallback was
                        // tried.
                        _logger.LogWarning("Cannot get file size: file {Filename} does not exist", filename);
                        return -1;
                    }
                }

                var fileInfo = new FileInfo(filename);
                _logger.LogDebug("Size of {Filename}: {Size} bytes", filename, fileInfo.Length);
                return fileInfo.Length;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting file size for {Filename}", filename);
                return -1;
            }
        }

        /// <summary>
        /// Returns true when the directory already exists; otherwise it calls
        /// customIO.creeTousDirectory and then checks again, so the result reflects whether the
        /// folder is actually present afterwards, not merely that the call returned.
        /// </summary>
        public async Task<bool> EnsureDirectoryExistsAsync(string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    _logger.LogWarning("Cannot ensure directory exists: path is empty");
                    return false;
                }

                // Sanitize path
                path = await SanitizeFilenameAsync(path);
                if (Directory.Exists(path))
                {
                    return true;
                }

                customIO.creeTousDirectory(path);
                return Directory.Exists(path);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error ensuring directory exists for {Path}", path);
                return false;
            }
        }

        /// <summary>
        /// Null or empty input returns an empty string without calling FileUtils. If FileUtils
        /// throws, the original input is returned unchanged, so callers still get a string instead
        /// of an exception.
        /// </summary>
        public async Task<string> SanitizeFilenameAsync(string filename)
        {
            try
            {
                if (string.IsNullOrEmpty(filename))
                {
                    return string.Empty;
                }

                // Make this method async by adding an await Task.CompletedTask
                await Task.CompletedTask;

                // Use the utility method
                return FileUtils.SanitizeFilename(filename);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error sanitizing filename {Filename}", filename);
                return filename;
            }
        }

        /// <summary>
        /// Builds a listing of the immediate subfolders and files of root combined with path, fills
        /// an xmlDir with it and returns whatever xmlDir.save() returns. Returns an empty string
        /// for empty arguments, a missing folder or an error.
        /// </summary>
        public async Task<string> GetXmlDirectoryAsync(string path, string root)
        {
            try
            {
                if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(root))
                {
                    _logger.LogWarning("Cannot get XML directory: path or root is empty");
                    return string.Empty;
                }

                // Sanitize paths
                path = await SanitizeFilenameAsync(path);
                root = await SanitizeFilenameAsync(root);

                // Path.Combine discards root when path is itself rooted, so an absolute path is
                // listed as given.
                string fullPath = Path.Combine(root, path);
                if (!Directory.Exists(fullPath))
                {
                    _logger.LogWarning("Directory {FullPath} does not exist", fullPath);
                    return string.Empty;
                }

                // A null EhpadURL becomes an empty string.
                var dir = new xmlDir
                {
                    physicalDir = fullPath,
                    mainHttpURL = _configuration.EhpadURL ?? string.Empty
                };

                // Add directories
                foreach (var subDir in Directory.GetDirectories(fullPath))
                {
                    // Only the last path segment is compared, case-insensitively, so a folder
                    // named "Temp" or "ids" is left out as well.
                    string dirName = Path.GetFileName(subDir);
                    bool includeDir = true;

                    // Skip specific directories
                    if (dirName.Equals("temp", StringComparison.OrdinalIgnoreCase) ||
                        dirName.Equals("IDs", StringComparison.OrdinalIgnoreCase) ||
                        dirName.Equals("RECYCLER", StringComparison.OrdinalIgnoreCase))
                    {
                        includeDir = false;
                    }

                    if (includeDir)
                    {
                        // Only folder names go into the listing, not full paths.
                        dir.dirs.Add(dirName);
                    }
                }

                // Add files
                foreach (var file in Directory.GetFiles(fullPath))
                {
                    // Hidden system files, names starting with "~" and subtitle/index files are
                    // left out; for example "Thumbs.db" and "movie.SRT" are both excluded because
                    // the comparisons ignore case.
                    string fileName = Path.GetFileName(file);
                    bool includeFile = true;

                    // Skip specific files
                    if (fileName.Equals("thumbs.db", StringComparison.OrdinalIgnoreCase) ||
                        fileName.Equals(".DS_Store", StringComparison.OrdinalIgnoreCase) ||
                        fileName.Equals(".index", StringComparison.OrdinalIgnoreCase) ||
                        fileName.StartsWith("~") ||
                        Path.GetExtension(file).Equals(".srt", StringComparison.OrdinalIgnoreCase) ||
                        Path.GetExtension(file).Equals(".idx", StringComparison.OrdinalIgnoreCase))
                    {
                        includeFile = false;
                    }

                    if (includeFile)
                    {
                        dir.files.Add(fileName);
                    }
                }

                // Save XML file
                return dir.save();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting XML directory for {Path} with root {Root}", path, root);
                return string.Empty;
            }
        }

        /// <summary>
        /// Reads the whole file as UTF-8. An empty path, a missing file and an error all return an
        /// empty string, which callers cannot tell apart from an empty file.
        /// </summary>
        public async Task<string> LoadFileAsync(string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    _logger.LogWarning("Cannot load file: path is empty");
                    return string.Empty;
                }

                // Sanitize filename
                path = await SanitizeFilenameAsync(path);
                if (!File.Exists(path))
                {
                    _logger.LogWarning("File {Path} does not exist", path);
                    return string.Empty;
                }

                string content = await File.ReadAllTextAsync(path, Encoding.UTF8);
                _logger.LogInformation("File {Path} loaded successfully", path);
                return content;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error loading file {Path}", path);
                return string.Empty;
            }
        }

        /// <summary>
        /// Overwrites any existing file. Encoding.UTF8 writes a byte-order mark at the start of the
        /// file.
        /// </summary>
        public async Task<bool> SaveFileAsync(string path, string content)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    _logger.LogWarning("Cannot save file: path is empty");
                    return false;
                }

                // Sanitize filename
                path = await SanitizeFilenameAsync(path);
                await EnsureDirectoryExistsAsync(Path.GetDirectoryName(path)!);

                await File.WriteAllTextAsync(path, content, Encoding.UTF8);
                _logger.LogInformation("File {Path} saved successfully", path);
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error saving file {Path}", path);
                return false;
            }
        }

        /// <summary>
        /// Moves an uploaded log archive into the per-device log folder under MediasDir. Both
        /// numbers must be positive, and the file number is zero-padded to six digits. For deviceId
        /// 12 and fileNumber 345, &lt;UploadPath&gt;\tvtools\prive\temp\log_12_000345.zip becomes
        /// &lt;MediasDir&gt;\logfiles\Player-PCs\12\log_000345.zip.
        /// </summary>
        public async Task<bool> SaveLogFileAsync(int deviceId, int fileNumber)
        {
            try
            {
                // Validate input parameters
                if (deviceId <= 0 || fileNumber <= 0)
                {
                    _logger.LogWarning("Cannot save log file: invalid deviceId or fileNumber");
                    return false;
                }

                // Format the file number for the filename
                string formattedFileNumber = fileNumber.ToString("D6");

                // Source path - TVT prive directory
                string sourcePath = Path.Combine(_configuration.UploadPath.TrimEnd('\\'), "tvtools", "prive", "temp", $"log_{deviceId}_{formattedFileNumber}.zip");
                // Path normalization
                sourcePath = await SanitizeFilenameAsync(sourcePath);

                // UploadPath has any trailing backslash trimmed before it is combined; a missing
                // source returns false without touching the destination.
                if (!File.Exists(sourcePath))
                {
                    _logger.LogWarning("Source log file {SourcePath} does not exist", sourcePath);
                    return false;
                }

                // Check if destination directory exists
                string destDir = Path.Combine(_configuration.MediasDir, "logfiles", "Player-PCs", $"{deviceId}");
                // The destination name drops the device id because the id is already the folder
                // name.
                string destPath = Path.Combine(destDir, "log_" + formattedFileNumber + ".zip");
                // Path normalization
                destPath = await SanitizeFilenameAsync(destPath);

                // Ensure the destination directory exists
                await EnsureDirectoryExistsAsync(destDir);

                // Now copy the file with overwrite enabled (true parameter)
                File.Copy(sourcePath, destPath, true);
                // Remove original file
                File.Delete(sourcePath);

                _logger.LogInformation("Log file for device {DeviceId} saved successfully", deviceId);
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error saving log file for device {DeviceId}", deviceId);
                return false;
            }
        }

        /// <summary>
        /// Decodes base64 data into a .xml file, then queues a task for the scheduler by writing a
        /// small XML file into its mustExecuteTasks folder, named after the current DateTime.Now
        /// tick count. The task file is written only when decoding reports success.
        /// </summary>
        public async Task<bool> SaveBase64FileAsync(string data, string filename)
        {
            try
            {
                if (string.IsNullOrEmpty(data) || string.IsNullOrEmpty(filename))
                {
                    _logger.LogWarning("Cannot save Base64 file: data or filename is empty");
                    return false;
                }

                // Sanitize filename
                filename = await SanitizeFilenameAsync(filename);
                // The parent folder is created before the extension check, so a rejected non-.xml
                // name can still leave a new empty folder.
                await EnsureDirectoryExistsAsync(Path.GetDirectoryName(filename)!);

                // Security: Restrict to .xml files for safety
                string extension = Path.GetExtension(filename).ToLowerInvariant();
                if (extension != ".xml")
                {
                    _logger.LogWarning("File {Filename} is not an XML file", filename);
                    return false;
                }

                bool result = FileUtils.Base64ToImage(data, filename, null); // Reusing Base64ToImage logic
                if (result)
                {
                    _logger.LogInformation("Base64 file saved successfully to {Filename}", filename);
                    // Trigger TVTScheduler
                    string taskFile = Path.Combine(_configuration.TVToolsDir, "prive", "dotnet", "TVTSchedulerScanner", "mustExecuteTasks", DateTime.Now.Ticks.ToString() + ".xml");
                    // SecurityElement.Escape turns XML special characters into entities, so a file
                    // named a&b.xml is written into command1 as a&amp;b.xml; only the file name is
                    // included, not its folder.
                    string taskContent = $"<GeneralParams><var1>5</var1><command1>{System.Security.SecurityElement.Escape(Path.GetFileName(filename))}</command1></GeneralParams>";
                    await EnsureDirectoryExistsAsync(Path.GetDirectoryName(taskFile)!);
                    await File.WriteAllTextAsync(taskFile, taskContent);

                }
                else
                {
                    _logger.LogWarning("Failed to save Base64 file to {Filename}", filename);
                }
                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error saving Base64 file to {Filename}", filename);
                return false;
            }
        }

        /// <summary>
        /// Accepts only names starting with "TVTCloud:Medias/" or "TVTCloud:/Medias/" and maps the
        /// rest under MediasDir. After mapping, the path must still resolve inside MediasDir and
        /// the file must exist. It is then copied into a sibling folder named MediasDir plus "bis".
        /// Example: with MediasDir D:\medias, "TVTCloud:Medias/news/my%20clip.mp4" resolves to
        /// D:\medias\news\my clip.mp4 and is copied to D:\mediasbis\my clip.mp4.
        /// </summary>
        public async Task<bool> ImportantMailAsync(string filename)
        {
            try
            {
                if (string.IsNullOrEmpty(filename))
                {
                    _logger.LogWarning("Cannot process important mail: filename is empty");
                    return false;
                }

                // Check if the filename is a TVTCloud path
                if (!filename.StartsWith("TVTCloud:", StringComparison.OrdinalIgnoreCase))
                {
                    _logger.LogWarning("File {Filename} is not a TVTCloud path", filename);
                    return false;
                }

                // Convert TVTCloud path to local path
                string normalizedPath = filename;
                string shortFilename;
                if (filename.StartsWith("TVTCloud:Medias/", StringComparison.OrdinalIgnoreCase))
                {
                    // 16 is the length of "TVTCloud:Medias/"; %20 is the only escape decoded, into
                    // a space.
                    normalizedPath = Path.Combine(_configuration.MediasDir, filename.Substring(16));
                    // Replace any "/" with "\" in the path
                    normalizedPath = normalizedPath.Replace("/", "\\").Replace("%20", " ");
                    shortFilename = Path.GetFileName(normalizedPath);
                }
                else if (filename.StartsWith("TVTCloud:/Medias/", StringComparison.OrdinalIgnoreCase))
                {
                    // 17 covers the extra leading slash of "TVTCloud:/Medias/".
                    normalizedPath = Path.Combine(_configuration.MediasDir, filename.Substring(17));
                    // Replace any "/" with "\" in the path
                    normalizedPath = normalizedPath.Replace("/", "\\").Replace("%20", " ");
                    shortFilename = Path.GetFileName(normalizedPath);
                }
                else
                {
                    _logger.LogWarning("File {Filename} has an unsupported TVTCloud path format", filename);
                    return false;
                }
                // Both separator styles become "/" and then the platform separator, so mixed input
                // ends up uniform.
                normalizedPath = normalizedPath.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar);
                shortFilename = Path.GetFileName(normalizedPath);

                // Normalize path using existing method
                normalizedPath = await SanitizeFilenameAsync(normalizedPath);

                // The containment test runs after sanitizing and resolves ".." segments, so a name
                // such as TVTCloud:Medias/../other.txt is refused.
                if (!IsInsideDirectory(_configuration.MediasDir, normalizedPath))
                {
                    _logger.LogWarning("File {Filename} resolves outside the medias directory", filename);
                    return false;
                }

                if (!File.Exists(normalizedPath))
                {
                    _logger.LogWarning("File {NormalizedPath} does not exist", normalizedPath);
                    return false;
                }

                // Copy to destination with normalized path
                string destPath = Path.Combine(_configuration.MediasDir + "bis", shortFilename);
                destPath = await SanitizeFilenameAsync(destPath);
                await EnsureDirectoryExistsAsync(Path.GetDirectoryName(destPath)!);
                // Only the file name is kept, so files with the same name from different
                // subfolders overwrite one another in the bis folder. Because "bis" is appended as
                // text, a MediasDir ending in a separator yields a "bis" subfolder inside
                // MediasDir rather than a sibling.
                File.Copy(normalizedPath, destPath, true);

                _logger.LogInformation("Important file copied to {DestPath}", destPath);
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error processing important mail for {Filename}", filename);
                return false;
            }
        }

        /// <summary>
        /// Works under MediasDir\trans; the local named TVToolsDir holds that path, not the
        /// configured TVToolsDir. Four folders are emptied and recreated, and two marker files are
        /// deleted. The helpers log their own failures and return false, which this method does not
        /// look at, so it returns true once all six calls finish.
        /// </summary>
        public async Task<bool> ResetServerAsync()
        {
            try
            {
                string TVToolsDir = Path.Combine(_configuration.MediasDir, "trans");
                _logger.LogInformation("Resetting server at {TVToolsDir}", TVToolsDir);

                // Reset directories
                await ResetDirectoryAsync(Path.Combine(TVToolsDir, "designs"));
                await ResetDirectoryAsync(Path.Combine(TVToolsDir, "groups"));
                await ResetDirectoryAsync(Path.Combine(TVToolsDir, "schedules"));
                await ResetDirectoryAsync(Path.Combine(TVToolsDir, "misc"));

                // Reset specific files
                await ResetFileAsync(Path.Combine(TVToolsDir, "startDatasCollector.txt"));
                await ResetFileAsync(Path.Combine(TVToolsDir, "startPullMode.txt"));

                _logger.LogInformation("Server reset completed successfully");
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error resetting server");
                return false;
            }
        }

        /// <summary>
        /// Deletes the entire trans folder recursively and recreates it empty, with the same result
        /// handling as ResetServerAsync.
        /// </summary>
        public async Task<bool> ResetAllServerAsync()
        {
            try
            {
                string TVToolsDir = Path.Combine(_configuration.MediasDir, "trans");
                _logger.LogInformation("Resetting all server at {TVToolsDir}", TVToolsDir);

                // Reset root directory
                await ResetDirectoryAsync(TVToolsDir);
                _logger.LogInformation("All server reset completed successfully");
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error resetting all server");
                return false;
            }
        }

        /// <summary>
        /// Maps virtual prefixes to physical paths, testing them in order. "C:\tvtools\prive\x.xml"
        /// maps to &lt;UploadPath&gt;\tvtools\prive\x.xml for session 0 and to
        /// &lt;UploadPath&gt;\temp\7\prive\x.xml for session 7. "matruTVT\trans\a" goes under
        /// MediasDir, "matruTVT\b" under TVToolsDir, and "matruTTT\a" to MediasDir\trans\a. Both
        /// "matruVTV\trans\a" and "matruVTV\a" map to MediasDir\a. Input matching no prefix only
        /// has its separators unified and is sanitized. On an error the original input is returned.
        /// </summary>
        public async Task<string> NormalizePathAsync(string path, int sessionId = 0, string? rootPath = null)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    return string.Empty;
                }

                // Normalize path
                string normalizedPath = path;
                string? cloudBaseDir = null;
                // Substring(11) skips the ten characters of "C:\tvtools" plus the separator after
                // them.
                if (path.StartsWith("C:\\tvtools", StringComparison.OrdinalIgnoreCase))
                {
                    if (sessionId == 0)
                    {
                        normalizedPath = Path.Combine(_configuration.UploadPath.TrimEnd('\\'), "tvtools", path.Substring(11));
                    }
                    else
                    {
                        normalizedPath = Path.Combine(_configuration.UploadPath.TrimEnd('\\'), "temp", sessionId.ToString(), path.Substring(11));
                    }
                }
                else if (path.StartsWith("matruTVT", StringComparison.OrdinalIgnoreCase))
                {
                    var s = path.Substring(8);
                    // Only the backslash form "\trans" is recognized, so "matruTVT/trans/a" takes
                    // the TVToolsDir branch.
                    if (s.StartsWith("\\trans", StringComparison.OrdinalIgnoreCase))
                    {
                        normalizedPath = Path.Combine(_configuration.MediasDir, s.TrimStart('\\', '/'));
                        s = s.Substring(6);
                    }
                    else
                    {
                        normalizedPath = Path.Combine(_configuration.TVToolsDir, s.TrimStart('\\', '/'));
                    }
                }
                else if (path.StartsWith("matruTTT", StringComparison.OrdinalIgnoreCase))
                {
                    normalizedPath = Path.Combine(_configuration.MediasDir, "trans", path.Substring(8).TrimStart('\\', '/'));
                }
                else if (path.StartsWith("matruVTV\\trans", StringComparison.OrdinalIgnoreCase))
                {
                    // The "matruVTV\trans" test must come before the plain "matruVTV" one, which
                    // would otherwise match first; 14 is the combined length of the two parts, so
                    // the trans segment is dropped.
                    normalizedPath = Path.Combine(_configuration.MediasDir, path.Substring(14).TrimStart('\\', '/'));
                }
                else if (path.StartsWith("matruVTV", StringComparison.OrdinalIgnoreCase))
                {
                    normalizedPath = Path.Combine(_configuration.MediasDir, path.Substring(8).TrimStart('\\', '/'));
                }
                else if (path.StartsWith("TVTCloud:", StringComparison.OrdinalIgnoreCase))
                {
                    // cloudBaseDir is set only for the two Medias forms; any other "TVTCloud:"
                    // path gets separator and %20 handling but no containment check.
                    if (path.StartsWith("TVTCloud:Medias/", StringComparison.OrdinalIgnoreCase))
                    {
                        normalizedPath = Path.Combine(_configuration.MediasDir, path.Substring(16));
                        cloudBaseDir = _configuration.MediasDir;
                    }
                    else if (path.StartsWith("TVTCloud:/Medias/", StringComparison.OrdinalIgnoreCase))
                    {
                        normalizedPath = Path.Combine(_configuration.MediasDir, path.Substring(17));
                        cloudBaseDir = _configuration.MediasDir;
                    }

                    // Replace any "/" with "\" in the path
                    normalizedPath = normalizedPath.Replace("/", "\\").Replace("%20", " ");
                }

                normalizedPath = normalizedPath.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar);
                string sanitized = await SanitizeFilenameAsync(normalizedPath);
                normalizedPath = sanitized;

                // The result is refused with an empty string when a Medias-based cloud path climbs
                // out of MediasDir.
                if (cloudBaseDir != null && !IsInsideDirectory(cloudBaseDir, normalizedPath))
                {
                    _logger.LogWarning("Path {Path} resolves outside the medias directory", path);
                    return string.Empty;
                }

                // remove trans directory under medias directory if file doesn't exists
                // Might be because of trans dir
                if (!string.IsNullOrEmpty(normalizedPath) && !File.Exists(normalizedPath) && normalizedPath.Contains("\\trans\\"))
                {
                    // Attempt to remove the "trans" part of the path
                    var f = normalizedPath.Replace("\\trans\\", "\\");
                    // The trans-less path is used only if that file exists; otherwise the
                    // unmodified path is returned even though no file is there.
                    if (File.Exists(f))
                    {
                        normalizedPath = f;
                    }
                }

                return normalizedPath;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error normalizing path {Path}", path);
                return path;
            }
        }

        /// <summary>
        /// Both paths are made absolute with Path.GetFullPath, which also resolves "." and "..". An
        /// empty baseDir means the current directory. The trailing separator added to root keeps
        /// D:\medias from accepting D:\mediasbis\x. Because of it, the root folder itself does not
        /// count as inside, and the comparison ignores case.
        /// </summary>
        private static bool IsInsideDirectory(string baseDir, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            if (!Path.EndsInDirectorySeparator(root))
            {
                root += Path.DirectorySeparatorChar;
            }
            string full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Deletes the folder and everything in it, then recreates it empty; the path is used as
        /// given, without sanitizing. Errors are logged and reported as false rather than thrown.
        /// </summary>
        private async Task<bool> ResetDirectoryAsync(string directory)
        {
            try
            {
                if (Directory.Exists(directory))
                {
                    Directory.Delete(directory, true);
                }
                Directory.CreateDirectory(directory);
                await Task.CompletedTask; // Make this method async by adding this line
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error resetting directory {Directory}", directory);
                return false;
            }
        }

        /// <summary>
        /// A file that does not exist counts as success.
        /// </summary>
        private async Task<bool> ResetFileAsync(string file)
        {
            try
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
                await Task.CompletedTask; // Make this method async by adding this line
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error resetting file {File}", file);
                return false;
            }
        }

        /// <summary>
        /// Relative paths are resolved under MediasDir after sanitizing, and a missing parent
        /// folder is created first. Content is written without an explicit encoding, so unlike
        /// SaveFileAsync no byte-order mark is added.
        /// </summary>
        public async Task<bool> AppendToFileAsync(string path, string content)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    _logger.LogWarning("Cannot append to file: path is empty");
                    return false;
                }

                // Sanitize filename
                path = await SanitizeFilenameAsync(path);

                // Convert to full path if it's not already absolute
                if (!Path.IsPathRooted(path))
                {
                    path = Path.Combine(_configuration.MediasDir, path);
                }

                await EnsureDirectoryExistsAsync(Path.GetDirectoryName(path)!);

                // Append to file if it exists, otherwise create it
                if (File.Exists(path))
                {
                    await File.AppendAllTextAsync(path, content);
                }
                else
                {
                    await File.WriteAllTextAsync(path, content);
                }

                _logger.LogDebug("Content appended to file {Path}", path);
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error appending to file {Path}", path);
                return false;
            }
        }
    }
}
