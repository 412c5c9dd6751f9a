/*
 * Answers a GET request with the week's schedules for one device. GetScheduleOfTheWeek checks the
 * id and loads the device. It then builds the device's folder under the media root and passes it
 * to LoadScheduleConfiguration. That method either reads schedule.xml alone or reads each weekday
 * file. In the second case, FindMostCommonSchedule groups identical days by the fingerprint from
 * GetScheduleHash. The largest shared group becomes the default schedule and the other days stay
 * day-specific. ConvertScheduleToDto then flattens each schedule into anonymous JSON objects.
 */
using Microsoft.AspNetCore.Mvc;
using System.Security.Cryptography;
using System.Text;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Common.Utilities;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.DatabasesDevices.Interfaces;
using QuaviZo.sources;

namespace NorraRia.Controllers;

/// <summary>
/// API Controller for managing schedule of the week for a specific device
/// </summary>
[ApiController]
[Route("api/schedule")]
[Produces("application/json")]
public class ScheduleController : ControllerBase
{
    private readonly ILogger<ScheduleController> _logger;
    private readonly IDeviceRepository _deviceRepository;
    private readonly ITVToolsConfiguration _tvtoolsConfiguration;
    private readonly IFileService _fileService;

    /// <summary>
    /// Each dependency is required and a null one throws ArgumentNullException here, so the handler
    /// never null-checks the fields.
    /// </summary>
    public ScheduleController(
     ILogger<ScheduleController> logger,
        IDeviceRepository deviceRepository,
         ITVToolsConfiguration tvtoolsConfiguration,
         IFileService fileService)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _deviceRepository = deviceRepository ?? throw new ArgumentNullException(nameof(deviceRepository));
        _tvtoolsConfiguration = tvtoolsConfiguration ?? throw new ArgumentNullException(nameof(tvtoolsConfiguration));
        _fileService = fileService ?? throw new ArgumentNullException(nameof(fileService));
    }

    /// <summary>
    /// Get schedule configuration for a specific device using deviceId query parameter
    /// </summary>
    /// <param name="deviceId">The device ID</param>
    /// <returns>The schedule configuration</returns>
    [HttpGet("getScheduleOfTheWeek")]
    [ProducesResponseType(400)]
    [ProducesResponseType(500)]
    public async Task<IActionResult> GetScheduleOfTheWeek([FromQuery] int deviceId)
    {
        // Any exception thrown in the handler, including from the repository, is logged with its
        // message and answered with 500 and a generic message.
        try
        {
            _logger.LogInformation("GetScheduleOfTheWeek deviceId=" + deviceId);

            // Zero and negative ids are rejected before the repository is queried.
            if (deviceId <= 0)
            {
                return BadRequest(new { message = "valid deviceId is required" });
            }

            var device = await _deviceRepository.GetByIdAsync(deviceId);
            if (device == null)
            {
                // The numbered suffixes (1), (2) and (3) keep the same text while showing which
                // check failed: unknown device, missing folder or no default schedule.
                return BadRequest(new { message = "valid deviceId is required (1)" });
            }
            _logger.LogInformation("GetScheduleOfTheWeek device found. " + SerializationUtils.SerializeObject(device));

            // For example, MediasDir "/media" with ScheduleLevel "Level1" gives
            // "/media/Schedules/Level1".
            var scheduleLevelName = Path.Combine(_tvtoolsConfiguration.MediasDir, "Schedules", device.ScheduleLevel);
            _logger.LogInformation("GetScheduleOfTheWeek scheduleLevelName=" + scheduleLevelName);

            if (!Directory.Exists(scheduleLevelName))
            {
                _logger.LogWarning("GetScheduleOfTheWeek scheduleLevelName does not exist: " + scheduleLevelName);
                return BadRequest(new { message = "valid deviceId is required (2)" });
            }

            var schedules = LoadScheduleConfiguration(scheduleLevelName);
            // A null default means that neither a shared day group nor schedule.xml produced a
            // schedule, so the request fails even if some day files loaded.
            if (schedules == null || schedules.DefaultSchedule == null)
            {
                _logger.LogWarning("GetScheduleOfTheWeek LoadScheduleConfiguration returned null for: " + scheduleLevelName);
                return BadRequest(new { message = "valid deviceId is required (3)" });
            }

            var defaultSchedule = ConvertScheduleToDto(schedules.DefaultSchedule);
            var daySpecificSchedules = new Dictionary<string, object>();

            // Only the days kept as day-specific appear here; lastModified is null for any day
            // with no recorded write time.
            foreach (var kvp in schedules.DaySpecificSchedules)
            {
                daySpecificSchedules[kvp.Key] = new
                {
                    schedule = ConvertScheduleToDto(kvp.Value),
                    lastModified = schedules.DaySpecificSchedulesLastModified.ContainsKey(kvp.Key) ? (DateTime?)schedules.DaySpecificSchedulesLastModified[kvp.Key] : null
                };
            }

            return Ok(new
            {
                validated = true,
                deviceName = device.Name,
                scheduleLevel = device.ScheduleLevel,
                defaultSchedule = new
                {
                    name = schedules.DefaultScheduleName,
                    lastModified = schedules.DefaultScheduleLastModified,
                    data = defaultSchedule
                },
                daySpecificSchedules = daySpecificSchedules
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in GetScheduleOfTheWeek: {Message}", ex.Message);
            return StatusCode(500, new { message = "An error occurred while processing your request" });
        }
    }

    /// <summary>
    /// Convert TVToolsSchedule to a DTO suitable for JSON serialization
    /// </summary>
    private object? ConvertScheduleToDto(TVToolsSchedule? schedule)
    {
        // A null input gives null, so a missing schedule serializes as a JSON null.
        if (schedule == null)
            return null;

        // When myparam is null the parameters object is still emitted with every field null, while
        // null Items gives a null items array rather than an empty one.
        return new
        {
            parameters = new
            {
                cycleMode = schedule.myparam?.cycleMode,
                signal = schedule.myparam?.signal,
                heureDebutJournee = schedule.myparam?.heureDebutJournee,
                startingGroup = schedule.myparam?.startingGroup,
                endGroup = schedule.myparam?.endGroup,
                encrypted = schedule.myparam?.encrypted
            },
            items = schedule.Items?.Select(item => new
            {
                type = item.type,
                duration = item.duration,
                start = item.start,
                end = item.end,
                next = item.next,
                cycle = item.cycle,
                name = item.name,
                lwt = item.lwt,
                inPoint = item.inPoint,
                outPoint = item.outPoint,
                totalDuration = item.totalDuration,
                cond = item.cond,
                par1 = item.par1,
                par2 = item.par2,
                Id = item.Id,
                title = item.title,
                comment = item.comment,
                Next = item.Next,
                Flag = item.Flag
            }).ToArray(),
            error = schedule.error
        };
    }

    #region Private Methods

    /// <summary>
    /// Load schedule configuration from a directory
    /// </summary>
    /// <param name="scheduleLevelName">The schedule level directory name</param>
    /// <returns>Schedule configuration</returns>
    private ScheduleConfiguration LoadScheduleConfiguration(string scheduleLevelName)
    {
        // Returned even when loading fails, with DefaultSchedule left null so the controller
        // answers 400.
        var configuration = new ScheduleConfiguration();
        // This order fixes insertion order into loadedSchedules, which in turn orders the day
        // names in the common schedule's label.
        var daysOfWeek = new[] { "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday" };

        // Check if we have a Monday.xml file - that's our pattern for day-specific schedules
        var mondayFile = Path.Combine(scheduleLevelName, "Monday.xml");
        // The presence of Monday.xml is the only switch; a folder with Tuesday.xml but no
        // Monday.xml reads schedule.xml and ignores the day files.
        if (!System.IO.File.Exists(mondayFile))
        {
            // No day-specific schedules, load default schedule from schedule.xml
            var scheduleFile = Path.Combine(scheduleLevelName, "schedule.xml");
            _logger.LogInformation("Monday.xml not found, loading default schedule from: " + scheduleFile);

            try
            {
                var schedule = new TVToolsSchedule();
                // load hands back the parsed schedule or null, replacing the empty instance
                // created above.
                schedule = schedule.load(scheduleFile);
                if (schedule == null)
                {
                    _logger.LogWarning("Default schedule could not be loaded from schedule.xml");
                    return configuration;
                }

                configuration.DefaultScheduleName = "schedule.xml";
                configuration.DefaultSchedule = schedule;

                var fileInfo = new FileInfo(scheduleFile);
                // LastWriteTime is reported in local time; the date stays null if the file is
                // gone.
                if (fileInfo.Exists)
                {
                    configuration.DefaultScheduleLastModified = fileInfo.LastWriteTime;
                }
            }
            catch (Exception ex)
            {
                // The exception is not rethrown, so the caller sees a configuration without a
                // default schedule.
                _logger.LogError(ex, "Error loading default schedule: " + ex.Message);
            }
        }
        else
        {
            // Load all day-specific schedules using the C# schedule parser
            var loadedSchedules = new Dictionary<string, TVToolsSchedule?>();
            // Dates are stored only for days that parsed, so both dictionaries always share the
            // same keys.
            var loadedSchedulesDates = new Dictionary<string, DateTime>();

            foreach (var day in daysOfWeek)
            {
                var scheduleFile = Path.Combine(scheduleLevelName, day + ".xml");
                _logger.LogInformation("Looking for schedule file: " + scheduleFile);
                // Absent day files are skipped; only the lookup itself is logged.
                if (System.IO.File.Exists(scheduleFile))
                {
                    try
                    {
                        var schedule = new TVToolsSchedule();
                        schedule = schedule.load(scheduleFile);
                        if (schedule != null)
                        {
                            loadedSchedules[day] = schedule;
                            var fileInfo = new FileInfo(scheduleFile);
                            loadedSchedulesDates[day] = fileInfo.LastWriteTime;
                            _logger.LogInformation($"Successfully loaded schedule for {day}");
                        }
                        else
                        {
                            _logger.LogWarning($"Failed to parse schedule XML for {day}");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, $"Error loading schedule file for {day}: " + ex.Message);
                    }
                }
            }

            // Find the most common schedule to use as default
            var (mostCommonSchedule, commonDays) = FindMostCommonSchedule(loadedSchedules);

            // Example: Monday to Friday are identical and Saturday and Sunday differ. The default
            // is then named "Common schedule (Monday, Tuesday, Wednesday, Thursday, Friday)", and
            // Saturday and Sunday become day-specific.
            if (mostCommonSchedule != null && commonDays.Count > 1)
            {
                // Use the most common schedule as default (for multiple days)
                configuration.DefaultScheduleName = "Common schedule (" + string.Join(", ", commonDays) + ")";
                configuration.DefaultSchedule = mostCommonSchedule;
                // The default's date is the latest write time among the days sharing it; the group
                // has at least two days, each with a date, so Max never sees an empty sequence.
                configuration.DefaultScheduleLastModified = commonDays
                    .Where(day => loadedSchedulesDates.ContainsKey(day))
                    .Max(day => loadedSchedulesDates[day]);

                // Add day-specific schedules that differ from that common schedule
                foreach (var day in loadedSchedules.Keys)
                {
                    // Days in the common group are left out, because the default already
                    // represents them.
                    if (!commonDays.Contains(day))
                    {
                        configuration.DaySpecificSchedules[day] = loadedSchedules[day];
                        if (loadedSchedulesDates.ContainsKey(day))
                        {
                            configuration.DaySpecificSchedulesLastModified[day] = loadedSchedulesDates[day];
                        }
                    }
                }
            }
            else
            {
                // Try to load the default seed file as a fallback instead of using day-specific schedules as default
                var defaultSeedFile = Path.Combine(scheduleLevelName, "schedule.xml");

                // Without schedule.xml here, DefaultSchedule stays null and the controller answers
                // 400 even though day files loaded.
                if (System.IO.File.Exists(defaultSeedFile))
                {
                    try
                    {
                        var schedule = new TVToolsSchedule();
                        schedule = schedule.load(defaultSeedFile);
                        // The result of load is not checked for null on this path, so the name can
                        // be set while DefaultSchedule is null.
                        configuration.DefaultScheduleName = "schedule.xml";
                        configuration.DefaultSchedule = schedule;
                        var fileInfo = new FileInfo(defaultSeedFile);
                        configuration.DefaultScheduleLastModified = fileInfo.LastWriteTime;
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Error loading default schedule: " + ex.Message);
                    }
                }

                // Add all day-specific schedules as day-specific
                configuration.DaySpecificSchedules = loadedSchedules;
                // Both dictionaries are replaced by the loaded ones, so every parsed day appears
                // as day-specific.
                configuration.DaySpecificSchedulesLastModified = loadedSchedulesDates;
            }
        }

        return configuration;
    }

    /// <summary>
    /// Find the most common schedule among day-specific schedules
    /// </summary>
    /// <param name="schedules">All loaded day-specific schedules</param>
    /// <returns>Most common schedule and list of days that use it</returns>
    private (TVToolsSchedule? MostCommonSchedule, List<string> MostCommonDays) FindMostCommonSchedule(Dictionary<string, TVToolsSchedule?> schedules)
    {
        // No schedules means no group, which sends LoadScheduleConfiguration to its schedule.xml
        // fallback.
        if (schedules == null || schedules.Count == 0)
        {
            return (null, new List<string>());
        }

        // Maps each fingerprint to the days whose schedules produced it.
        var scheduleHashes = new Dictionary<string, List<string>>();

        foreach (var kvp in schedules)
        {
            var scheduleHash = GetScheduleHash(kvp.Value);
            if (!scheduleHashes.ContainsKey(scheduleHash))
            {
                scheduleHashes[scheduleHash] = new List<string>();
            }
            scheduleHashes[scheduleHash].Add(kvp.Key);
        }

        // OrderByDescending is a stable sort, so among groups of equal size the one enumerated
        // first from the dictionary wins.
        var mostCommonEntry = scheduleHashes.OrderByDescending(g => g.Value.Count).FirstOrDefault();

        // A fingerprint used by a single day does not count as common, so two days must match for
        // a default to exist.
        if (mostCommonEntry.Value != null && mostCommonEntry.Value.Count > 1)
        {
            // Every day in the group has the same fingerprint, so the first day's instance stands
            // for all of them.
            var firstDay = mostCommonEntry.Value.First();
            return (schedules[firstDay], mostCommonEntry.Value);
        }

        return (null, new List<string>());
    }

    /// <summary>
    /// Generate a hash for comparing schedules
    /// </summary>
    private string GetScheduleHash(TVToolsSchedule? schedule)
    {
        // All null schedules share the literal "null" key and so group together.
        if (schedule == null)
        {
            return "null";
        }

        // Builds pipe-delimited text from every parameter and item field. Equal text yields an
        // equal SHA-256 digest, so two days count as the same schedule exactly when all these
        // fields match.
        var sb = new StringBuilder();

        // Hash parameters
        if (schedule.myparam != null)
        {
            // A null myparam adds nothing, so only the items distinguish such schedules.
            sb.Append($"{schedule.myparam.cycleMode}|");
            sb.Append($"{schedule.myparam.signal}|");
            sb.Append($"{schedule.myparam.heureDebutJournee}|");
            sb.Append($"{schedule.myparam.startingGroup ?? ""}|");
            sb.Append($"{schedule.myparam.endGroup ?? ""}|");
            sb.Append($"{schedule.myparam.encrypted ?? ""}|");
        }

        // Hash items
        if (schedule.Items != null)
        {
            // Sorting by Id then name makes the fingerprint ignore item order in the file, while
            // ConvertScheduleToDto still reports items in their stored order.
            foreach (var item in schedule.Items.OrderBy(i => i.Id).ThenBy(i => i.name))
            {
                // The ITEM: marker separates items so that fields of adjacent items cannot merge
                // into the same text.
                sb.Append($"ITEM:");
                sb.Append($"{item.type}|{item.duration}|{item.start}|{item.end}|");
                sb.Append($"{item.next}|{item.cycle}|{item.name ?? ""}|");
                sb.Append($"{item.lwt}|{item.inPoint}|{item.outPoint}|");
                sb.Append($"{item.totalDuration}|{item.Id}|{item.Flag}|");
                sb.Append($"{item.cond ?? ""}|{item.par1 ?? ""}|{item.par2 ?? ""}|");
                sb.Append($"{item.title ?? ""}|{item.comment ?? ""}|{item.Next ?? ""}|");
            }
        }

        // The digest keeps dictionary keys short: 32 bytes become a 44-character Base64 string
        // whatever the schedule size.
        using var sha256 = System.Security.Cryptography.SHA256.Create();
        var bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString()));
        return Convert.ToBase64String(bytes);
    }

    /// <summary>
    /// Configuration container for schedule configuration
    /// </summary>
    public class ScheduleConfiguration
    {
        public string? DefaultScheduleName { get; set; }
        public TVToolsSchedule? DefaultSchedule { get; set; }
        public DateTime? DefaultScheduleLastModified { get; set; }
        /// <summary>
        /// Both day dictionaries start empty rather than null, so the controller can enumerate them
        /// and call ContainsKey without checks.
        /// </summary>
        public Dictionary<string, TVToolsSchedule?> DaySpecificSchedules { get; set; } = new();
        public Dictionary<string, DateTime> DaySpecificSchedulesLastModified { get; set; } = new();
    }

    #endregion
}

/// <summary>
/// Response model for schedule of the week
/// </summary>
public class ScheduleOfTheWeekResponse
{
    /// <summary>
    /// Mirrors the fields of the success object built in GetScheduleOfTheWeek, using PascalCase
    /// names.
    /// </summary>
    public bool Validated { get; set; }
    public string? DeviceName { get; set; }
    public string? ScheduleLevel { get; set; }
    public DefaultScheduleDto? DefaultSchedule { get; set; }
    public Dictionary<string, DayScheduleDto>? DaySpecificSchedules { get; set; }
}

public class DefaultScheduleDto
{
    public string? Name { get; set; }
    public DateTime? LastModified { get; set; }
    public ScheduleDataDto? Data { get; set; }
}

public class DayScheduleDto
{
    public ScheduleDataDto? Schedule { get; set; }
    /// <summary>
    /// Not nullable here, whereas DefaultScheduleDto.LastModified allows null.
    /// </summary>
    public DateTime LastModified { get; set; }
}

public class ScheduleDataDto
{
    public ScheduleParametersDto? Parameters { get; set; }
    /// <summary>
    /// Corresponds to the items array that ConvertScheduleToDto produces; it is null when the
    /// schedule has no item list.
    /// </summary>
    public ScheduleItemDto[]? Items { get; set; }
    public string? Error { get; set; }
}
