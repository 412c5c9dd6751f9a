/*
 * Manages per-level device licenses read from a licences.xml file under the configured base
 * directory, and reads license keys through the device cryptographic service. LoadLicensesAsync
 * turns the file's command6 field into level/count entries and stores them in the shared state
 * manager, together with the file's write time. CheckLicenseLimitsAsync first reloads when that
 * write time differs from the stored one, then compares the sessions at a level with the licensed
 * count. Cloud license requests go through files: a request file is written to a jobs directory
 * and a matching answer file is polled for. The key-based methods extract data from the key and
 * read a date from its Name field.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using QuaviZo.sources;
using NorraRia.Datas.Common.Services.Interfaces;
using Microsoft.Extensions.Logging;

namespace NorraRia.Datas.Common.Services.Implementations
{
    /// <summary>
    /// Service to manage licenses and provide access to license-related operations
    /// </summary>
    public class LicenseService : ILicenseService
    {
        private readonly ILogger<LicenseService> _logger;
        /// <summary>
        /// Shared store for the loaded licenses, the license file's write time and the active
        /// client sessions; this service reads and writes all three.
        /// </summary>
        private readonly ITVTStateManager _stateManager;
        private readonly Configuration.Interfaces.IBraraLinConfiguration _configuration;
        private readonly IDeviceCryptographicService _cryptoService;
        private readonly IFileService _fileService;

        public LicenseService(
            ILogger<LicenseService> logger,
            ITVTStateManager stateManager,
            Configuration.Interfaces.IBraraLinConfiguration configuration,
            IDeviceCryptographicService cryptoService,
            IFileService fileService)
        {
            // Every dependency is required, so a null one fails construction at once instead of at
            // first use.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _stateManager = stateManager ?? throw new ArgumentNullException(nameof(stateManager));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _cryptoService = cryptoService ?? throw new ArgumentNullException(nameof(cryptoService));
            _fileService = fileService ?? throw new ArgumentNullException(nameof(fileService));
        }

        /// <summary>
        /// Check if the license limits will be exceeded for a specific level
        /// </summary>
        /// <param name="level">License level to check</param>
        /// <returns>Error message if limits exceeded, empty string otherwise</returns>
        public async Task<string> CheckLicenseLimitsAsync(int level)
        {
            // An empty string means the limit check passed; any text returned is an error
            // description.
            string errorMessage = string.Empty;

            try
            {
                // Try to load licenses if needed
                await CheckAndReloadLicensesIfNeededAsync();

                // Get all licenses
                List<TVTServiceLicence> licenses = _stateManager.GetLicenses();
                // With no licenses loaded, whether the file is missing, unparsed or empty, no
                // limit is enforced and the check passes.
                if (licenses == null || licenses.Count == 0)
                {
                    _logger.LogWarning("No licenses found when checking level {Level}", level);
                    return errorMessage;
                }

                // Count devices by level
                foreach (TVTServiceLicence licence in licenses)
                {
                    // Only the first entry for the requested level is checked, because of the
                    // break below; later entries with the same level are ignored. A level with no
                    // entry at all passes unchecked.
                    if (licence.level == level)
                    {
                        int nbMaxDevice = licence.nbre;
                        int nbDevice = 0;

                        // Count active devices for this level
                        var sessions = _stateManager.GetAllSessions();
                        foreach (ClientState device in sessions.Values)
                        {
                            if (device.level == level)
                            {
                                nbDevice++;
                            }
                        }

                        _logger.LogInformation("License check for level {Level}: max={Max}, active={Active}",
                            level, nbMaxDevice, nbDevice);

                        // Five devices are allowed beyond the licensed count. For example, with
                        // nbre = 10, 15 active sessions pass and 16 produce the error message.
                        if (nbDevice > nbMaxDevice + 5)
                        {
                            errorMessage = $"Licence problem: findDevice error inserting Device: too many devices for level {level} max={nbMaxDevice} active device number={nbDevice}";
                            _logger.LogWarning(errorMessage);
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error checking license limits for level {Level}", level);
                // An exception is turned into a non-empty message, so callers treat a failed check
                // as a limit error rather than a pass.
                errorMessage = "License check error: " + ex.Message;
            }

            return errorMessage;
        }

        /// <summary>
        /// Load licenses from the configured source
        /// </summary>
        /// <returns>List of loaded licenses</returns>
        public async Task<List<TVTServiceLicence>> LoadLicensesAsync()
        {
            _logger.LogInformation("Loading licenses");

            List<TVTServiceLicence> licenses = new List<TVTServiceLicence>();

            try
            {
                // This path must match the one in CheckAndReloadLicensesIfNeededAsync. Otherwise
                // reload detection watches a different file than the one loaded here.
                string configFile = Path.Combine(_configuration.BraraLinDir, "prive", "dotnet", "TVTSchedulerScanner", "licences.xml");

                if (!File.Exists(configFile))
                {
                    _logger.LogWarning("License file {ConfigFile} not found", configFile);
                    // Returning here leaves the previously stored licenses and file date in the
                    // state manager unchanged.
                    return licenses;
                }

                // Set licenses file last modified time
                FileInfo fi = new FileInfo(configFile);
                // The date is recorded before parsing. If parsing then fails, the stored date
                // already matches the file, so CheckAndReloadLicensesIfNeededAsync will not retry
                // until the file is written again.
                _stateManager.SetLicensesDate(fi.LastWriteTime);

                // Read file content
                string content = await File.ReadAllTextAsync(configFile);

                // Parse license file
                GeneralParams pLicenses = new GeneralParams();
                // load returns a new instance that replaces the empty one; null is treated as a
                // parse failure below.
                pLicenses = pLicenses.load(configFile);

                if (pLicenses == null)
                {
                    _logger.LogWarning("Failed to parse licenses file");
                    return licenses;
                }

                // Get licenses data
                if (string.IsNullOrEmpty(pLicenses.command6))
                {
                    _logger.LogWarning("No license information found in configuration file");
                    return licenses;
                }

                // Parse licenses
                string[] licSplit = pLicenses.command6.Split('¤');

                int counter = 0;
                foreach (string lic in licSplit)
                {
                    // Empty segments, such as one left by a trailing separator, are skipped.
                    if (!string.IsNullOrEmpty(lic))
                    {
                        string[] detail = lic.Split(',');
                        // Entries with fewer than two fields are dropped without a log; fields
                        // after the second are ignored.
                        if (detail.Length >= 2)
                        {
                            // A non-numeric field drops only that entry; the remaining entries
                            // still load.
                            try
                            {
                                TVTServiceLicence licence = new TVTServiceLicence
                                {
                                    level = int.Parse(detail[0]),
                                    nbre = int.Parse(detail[1])
                                };

                                // The running total is used only for the summary log line.
                                counter += licence.nbre;
                                licenses.Add(licence);

                                _logger.LogDebug("Loaded license: level={Level}, count={Count}", licence.level, licence.nbre);
                            }
                            catch (Exception ex)
                            {
                                _logger.LogError(ex, "Error parsing license entry: {Entry}", lic);
                            }
                        }
                    }
                }

                // Only this success path replaces the stored licenses; each early return above
                // keeps the previous set in the state manager.
                _logger.LogInformation("Loaded {Count} license types with {TotalCount} total licenses",
                    licenses.Count, counter);

                // Update licenses in state manager
                _stateManager.SetLicenses(licenses);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error loading licenses");
            }

            // If an exception occurs before the list is stored, the entries parsed so far are
            // returned but the state manager keeps its old licenses.
            return licenses;
        }

        /// <summary>
        /// Check if licenses should be reloaded based on file modification time
        /// </summary>
        private async Task CheckAndReloadLicensesIfNeededAsync()
        {
            try
            {
                string configFile = Path.Combine(_configuration.BraraLinDir, "prive", "dotnet", "TVTSchedulerScanner", "licences.xml");

                if (!File.Exists(configFile))
                {
                    // A missing file triggers no reload, so licenses loaded earlier remain in
                    // effect.
                    return;
                }

                FileInfo fi = new FileInfo(configFile);
                DateTime lastWrite = fi.LastWriteTime;
                DateTime currentDate = _stateManager.GetLicensesDate();

                // Any difference triggers a reload, including a write time older than the stored
                // one.
                if (lastWrite != currentDate)
                {
                    _logger.LogInformation("License file has been modified, reloading");
                    await LoadLicensesAsync();
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so the limit check goes on with whatever licenses are
                // currently stored.
                _logger.LogError(ex, "Error checking license file modification time");
            }
        }

        /// <summary>
        /// Parse a license key
        /// </summary>
        public async Task<MatruDataResult> ParseLicenseKeyAsync(string key)
        {
            try
            {
                MatruDataResult result = new MatruDataResult();

                // The crypto service fills the result object in place and reports success through
                // its return value.
                bool extractSuccess = await _cryptoService.ExtractMatruDataAsync(key, result);

                if (!extractSuccess)
                {
                    _logger.LogWarning("Failed to extract license key data: {Error}", result.ErrorMessage);
                    // Null is the failure signal for both extraction failure and exceptions;
                    // callers cannot tell the two apart.
                    return null;
                }

                _logger.LogInformation("License key parsed successfully: name={Name}", result.Name);
                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error parsing license key");
                return null;
            }
        }

        /// <summary>
        /// Request cloud license info
        /// </summary>
        public async Task<string> RequestCloudLicenseInfoAsync(string licenseData)
        {
            try
            {
                _logger.LogInformation("Requesting cloud license info");

                // Generate unique identifier for this request
                var guidSuffix = Guid.NewGuid().ToString().Split('-').Last();
                // The last group of a GUID (12 hex characters) pairs this request file,
                // licence_X.xml, with the answer file answer_X.xml polled for below. Both live in
                // the jobs directory, whose path uses "dotNET" rather than the "dotnet" of the
                // license file path.
                string configFile = Path.Combine(_configuration.BraraLinDir, "prive", "dotNET", "TVTSchedulerScanner", "jobs", "licence_" + guidSuffix + ".xml");

                // Create license request configuration
                GeneralParams licenseParams = new GeneralParams
                {
                    command1 = licenseData
                };

                // Create directory if needed
                await _fileService.EnsureDirectoryExistsAsync(Path.GetDirectoryName(configFile));

                // Save request configuration
                licenseParams.write(configFile);

                _logger.LogInformation("License request configuration saved to {ConfigFile}", configFile);

                // Wait for and parse response
                string responseFile = Path.Combine(_configuration.BraraLinDir, "prive", "dotNET", "TVTSchedulerScanner", "jobs", "answer_" + guidSuffix + ".xml");

                _logger.LogInformation("Waiting for response file: {ResponseFile}", responseFile);

                // Wait for response file to appear (with timeout)
                int attempts = 0;
                // Polling runs 100 times with a 100 ms delay each, so the wait is roughly 10
                // seconds plus the time spent on the checks.
                const int maxAttempts = 100; // 10 seconds total
                while (attempts < maxAttempts)
                {
                    // Breaking out here keeps attempts below the maximum, which the check after
                    // the loop relies on to detect a received answer.
                    if (File.Exists(responseFile))
                    {
                        break;
                    }

                    await Task.Delay(100); // 100ms between attempts
                    attempts++;
                }

                // If file exists, process it
                if (attempts < maxAttempts && File.Exists(responseFile))
                {
                    // The answer file is read as soon as it exists; a file that is still being
                    // written may fail to load and return null.
                    GeneralParams responseParams = new GeneralParams();
                    responseParams = responseParams.load(responseFile);

                    if (responseParams != null)
                    {
                        _logger.LogInformation("Cloud license response received");
                        // The request carries its data in command1, and the answer is expected in
                        // command2.
                        return responseParams.command2;
                    }
                }

                _logger.LogWarning("No response received from cloud license service");
                // An empty string covers a timeout, an unreadable answer and, in the catch below,
                // any exception.
                return string.Empty;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error requesting cloud license info");
                return string.Empty;
            }
        }

        /// <summary>
        /// Get expiration date from a license key
        /// </summary>
        public async Task<DateTime?> GetLicenseExpirationDateAsync(string key)
        {
            try
            {
                MatruDataResult licenseData = new MatruDataResult();

                bool extractSuccess = await _cryptoService.ExtractMatruDataAsync(key, licenseData);

                // The key's Name field holds the expiration date; an empty Name is rejected before
                // parsing.
                if (!extractSuccess || string.IsNullOrEmpty(licenseData.Name))
                {
                    return null;
                }

                // Try to parse date from license name
                if (DateTime.TryParse(licenseData.Name, out DateTime expirationDate))
                {
                    // The date is parsed with the current culture's formats, so the same Name may
                    // parse differently on machines with other regional settings.
                    return expirationDate;
                }

                return null;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting license expiration date");
                return null;
            }
        }

        /// <summary>
        /// Validate if the license is still active (not expired)
        /// </summary>
        public async Task<bool> IsLicenseValidAsync(string key)
        {
            try
            {
                MatruDataResult licenseData = new MatruDataResult();

                bool extractSuccess = await _cryptoService.ExtractMatruDataAsync(key, licenseData);

                // Name is read as the expiration date, and the key stays valid through that entire
                // day. For expiration day D, the limit becomes midnight of D+1, and the check
                // passes while today is before D+1: it is true on D and false from D+1.
                if (!extractSuccess)
                {
                    return false;
                }

                // Try to parse date from license name
                if (DateTime.TryParse(licenseData.Name, out DateTime expirationDate))
                {
                    // Add one day to expiration date
                    expirationDate = expirationDate.AddDays(1).Date;

                    // Check if license is still valid
                    return expirationDate > DateTime.Now.Date;
                }

                // Reached when Name is null, empty or not a date, in which case the key counts as
                // invalid.
                return false;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error validating license");
                return false;
            }
        }
    }
}
