/*
 * Stores and queries device playback statistics. SaveStatisticsAsync sends a raw statistics string
 * to the statistics repository and also writes it into text files under the configured media
 * directory, and it reports success only if both steps succeed. The query, diff-insert and cleanup
 * methods hand their work to the repositories and turn any exception into a logged empty list or
 * false, so callers never get an exception from them. A statistics string holds records separated
 * by '¤', and each record holds comma-separated fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.DatabasesDevices.Interfaces;
using NorraRia.Models.Devices;

namespace NorraRia.Datas.Common.Services.Implementations;

/// <summary>
/// Service for managing player statistics
/// </summary>
public class StatisticsService : IStatisticsService
{
    private readonly ILogger<StatisticsService> _logger;
    private readonly IStatisticsRepository _statisticsRepository;
    private readonly IStatsMdbRepository _statsMdbRepository;
    private readonly ITVToolsConfiguration _configuration;
    private readonly IFileService _fileService;

    /// <summary>
    /// Constructor for StatisticsService
    /// </summary>
    public StatisticsService(
        ILogger<StatisticsService> logger,
        IStatisticsRepository statisticsRepository,
        IStatsMdbRepository statsMdbRepository,
        ITVToolsConfiguration configuration,
        IFileService fileService)
    {
        // Each dependency is checked for null here, so a missing registration fails when the
        // service is built rather than on first use.
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _statisticsRepository = statisticsRepository ?? throw new ArgumentNullException(nameof(statisticsRepository));
        _statsMdbRepository = statsMdbRepository ?? throw new ArgumentNullException(nameof(statsMdbRepository));
        _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        _fileService = fileService ?? throw new ArgumentNullException(nameof(fileService));
    }

    /// <summary>
    /// Save statistics received from a device
    /// </summary>
    public async Task<bool> SaveStatisticsAsync(string statistics, int deviceId)
    {
        // An empty string or a device id of zero or less returns false before any repository or
        // file work starts.
        if (string.IsNullOrEmpty(statistics) || deviceId <= 0)
        {
            _logger.LogWarning("Cannot save statistics: Invalid parameters");
            return false;
        }

        _logger.LogInformation("Saving statistics for device {DeviceId}", deviceId);

        try
        {
            // Save statistics to database
            bool dbResult = await _statisticsRepository.SaveStatisticsAsync(statistics, deviceId);

            // Also update local statistics files
            bool fileResult = await ProcessStatisticsToFilesAsync(statistics, deviceId);

            // Both steps always run, because the repository's false result does not stop the file
            // write. A repository false with a successful file write still gives false overall.
            return dbResult && fileResult;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error saving statistics for device {DeviceId}", deviceId);
            return false;
        }
    }

    /// <summary>
    /// Get statistics for a specific device
    /// </summary>
    public async Task<List<StatisticsEntry>> GetDeviceStatisticsAsync(int deviceId, DateTime? startDate = null, DateTime? endDate = null)
    {
        try
        {
            return await _statisticsRepository.GetDeviceStatisticsAsync(deviceId, startDate, endDate);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting statistics for device {DeviceId}", deviceId);
            // Any exception gives an empty list, the same result as a device with no entries, so
            // only the log shows that the query failed.
            return new List<StatisticsEntry>();
        }
    }

    /// <summary>
    /// Get statistics for a specific media file
    /// </summary>
    public async Task<List<StatisticsEntry>> GetMediaStatisticsAsync(int mediaId, DateTime? startDate = null, DateTime? endDate = null)
    {
        try
        {
            return await _statisticsRepository.GetMediaStatisticsAsync(mediaId, startDate, endDate);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting statistics for media {MediaId}", mediaId);
            return new List<StatisticsEntry>();
        }
    }

    /// <summary>
    /// Insert a statistics difference record
    /// </summary>
    public async Task<bool> InsertStatsDiffsAsync(int deviceId, int mediaId, int type, DateTime date)
    {
        try
        {
            return await _statisticsRepository.InsertStatsDiffsAsync(deviceId, mediaId, type, date);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error inserting stats diffs for device {DeviceId}, media {MediaId}", deviceId, mediaId);
            return false;
        }
    }

    /// <summary>
    /// Process a statistics string from a device
    /// </summary>
    public async Task<bool> ProcessStatisticsStringAsync(string statistics, int deviceId)
    {
        // Unlike SaveStatisticsAsync, invalid input here returns false without logging anything.
        if (string.IsNullOrEmpty(statistics) || deviceId <= 0)
        {
            return false;
        }

        _logger.LogInformation("Processing statistics string for device {DeviceId}", deviceId);

        try
        {
            // Split the statistics string into individual records
            var records = statistics.Split('¤');

            foreach (var record in records)
            {
                // Empty records come from leading, trailing or doubled separators. For example,
                // "a¤¤b¤" splits into "a", "", "b" and "", and both empty entries are skipped.
                if (string.IsNullOrEmpty(record)) continue;

                // Split each record into its components
                var components = record.Split(',');
                // Records with fewer than two fields are skipped without a log entry, and fields
                // after the second are ignored. For example, "42,d,extra" reads media id 42 and
                // parses "d" as the date.
                if (components.Length >= 2)
                {
                    // This inner try keeps one bad record, such as a non-numeric media id, from
                    // stopping the rest. The failure is only logged.
                    try
                    {
                        // Parse the components
                        int mediaId = int.Parse(components[0]);
                        var date = ParseDate(components[1]);

                        // Insert statistics record
                        await InsertStatsDiffsAsync(deviceId, mediaId, 0, date);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Error parsing statistics entry: {Entry}", record);
                    }
                }
            }

            // True means the whole string was walked, not that any record was stored.
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error processing statistics string for device {DeviceId}", deviceId);
            return false;
        }
    }

    /// <summary>
    /// Clean up old statistics
    /// </summary>
    public async Task<bool> CleanupOldStatisticsAsync(int daysToKeep = 94)
    {
        try
        {
            // daysToKeep is passed through unchanged, and its default is 94.
            return await _statsMdbRepository.CleanupOldStatsDiffsAsync(daysToKeep);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error cleaning up old statistics");
            return false;
        }
    }

    /// <summary>
    /// Process statistics data into files
    /// </summary>
    private async Task<bool> ProcessStatisticsToFilesAsync(string statistics, int deviceId)
    {
        try
        {
            // Add to daily log file
            var dailyLogPath = Path.Combine(_configuration.MediasDir, "Stats",
                $"stats_{DateTime.Now:yyyy_MM_dd}.txt");

            // The Stats folder is created first, because opening a file in a folder that does not
            // exist throws. The file name uses local time, so there is one file per local day,
            // named in the form stats_yyyy_MM_dd.txt.
            await _fileService.EnsureDirectoryExistsAsync(Path.GetDirectoryName(dailyLogPath));

            using (var writer = File.Exists(dailyLogPath)
                ? File.AppendText(dailyLogPath)
                : File.CreateText(dailyLogPath))
            {
                // The whole raw string, separators included, goes on one line prefixed by the
                // device id.
                await writer.WriteLineAsync($"{deviceId},{statistics}");
            }

            // Process individual media statistics
            var records = statistics.Split('¤');

            foreach (var record in records)
            {
                if (string.IsNullOrEmpty(record)) continue;

                var components = record.Split(',');
                // In this method a record needs at least three fields, read as date, media id and
                // extra info, and shorter records are skipped.
                if (components.Length >= 3)
                {
                    var date = components[0];
                    var mediaId = components[1];
                    var additionalInfo = components[2];

                    // Each media has its own statistics file
                    var statsDir = Path.Combine(_configuration.MediasDir, "Stats");
                    var mediaLogPath = Path.Combine(statsDir, $"{mediaId}.txt");
                    // The media id comes straight from device input, so the path is sanitized and
                    // then checked. An id that still resolves outside the Stats folder, such as
                    // one that climbs with "..", is logged and skipped.
                    mediaLogPath = await _fileService.SanitizeFilenameAsync(mediaLogPath);

                    if (!IsInsideDirectory(mediaLogPath, statsDir))
                    {
                        _logger.LogWarning("Ignoring statistics entry with invalid media id: {MediaId}", mediaId);
                        continue;
                    }

                    await _fileService.EnsureDirectoryExistsAsync(Path.GetDirectoryName(mediaLogPath));

                    using (var writer = File.Exists(mediaLogPath)
                        ? File.AppendText(mediaLogPath)
                        : File.CreateText(mediaLogPath))
                    {
                        // Each per-media line is "deviceId,date,additionalInfo", and any fields
                        // after the third are dropped.
                        await writer.WriteLineAsync($"{deviceId},{date},{additionalInfo}");
                    }
                }
            }

            // Skipped records do not change this result. Only an exception, such as an I/O
            // failure, gives false.
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error processing statistics to files for device {DeviceId}", deviceId);
            return false;
        }
    }

    /// <summary>
    /// Check that a path resolves to a location inside the given directory
    /// </summary>
    private static bool IsInsideDirectory(string path, string baseDir)
    {
        // A trailing separator is added so that a sibling folder does not pass the prefix test.
        // For example, a base of C:\m\Stats becomes C:\m\Stats\, so C:\m\Stats2\a.txt is rejected.
        var fullBase = Path.TrimEndingDirectorySeparator(Path.GetFullPath(baseDir)) + Path.DirectorySeparatorChar;
        var fullPath = Path.GetFullPath(path);
        // Ordinal comparison is case-sensitive, so a path that differs from the base only in
        // letter case is treated as outside it.
        return fullPath.StartsWith(fullBase, StringComparison.Ordinal);
    }

    /// <summary>
    /// Parse a date string into a DateTime object
    /// </summary>
    private DateTime ParseDate(string dateString)
    {
        try
        {
            // DateTime.Parse uses the current culture. A date it cannot parse falls back to the
            // current local time, so the record is stored under the processing time instead of
            // being rejected.
            return DateTime.Parse(dateString);
        }
        catch
        {
            return DateTime.Now;
        }
    }
}
