/*
 * Exposes HTTP POST and DELETE endpoints that pass notification work to an injected notification
 * service, change synchronisation state through a state manager, and append statistics lines to
 * text files through a file service. Every action has the same shape: build a TVToolsResponse,
 * reject bad input with 400, delegate the work, then return 200 with a res message or 500 with an
 * error message that includes the exception text. Statistics requests go from SaveStatistics to
 * SaveStatsDataAsync, which splits the payload and, for each valid entry, writes one line to a
 * per-media file and then one to a per-device file. The controller keeps no state between requests
 * beyond its injected dependencies.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Common.Services.Interfaces;
using System;
using System.IO;
using System.Threading.Tasks;
using QuaviZo.sources;
using NorraRia.Datas.Common.Utilities;

namespace TVTools.WebApi.Controllers
{
    /// <summary>
    /// The route template resolves to api/Notification, and each action adds its own lowercase
    /// segment, such as api/Notification/savepoll.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class NotificationController : ControllerBase
    {
        private readonly INotificationService _notificationService;
        private readonly IFileService _fileService;
        /// <summary>
        /// Used only by SetSynchroPullMode; the file service serves SaveUserStats and the two
        /// per-file statistics writers.
        /// </summary>
        private readonly ITVTStateManager _stateManager;
        private readonly ILogger<NotificationController> _logger;

        /// <summary>
        /// Each dependency is checked here, so a missing registration fails when the controller is
        /// built rather than as a NullReferenceException inside an action.
        /// </summary>
        public NotificationController(
            INotificationService notificationService,
            IFileService fileService,
            ITVTStateManager stateManager,
            ILogger<NotificationController> logger)
        {
            _notificationService = notificationService ?? throw new ArgumentNullException(nameof(notificationService));
            _fileService = fileService ?? throw new ArgumentNullException(nameof(fileService));
            _stateManager = stateManager ?? throw new ArgumentNullException(nameof(stateManager));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// A null or empty command is rejected with 400. Any exception from the service is logged
        /// with the command and becomes a 500 whose error carries the exception message.
        /// </summary>
        [HttpPost("sendgeneralcommand")]
        public async Task<ActionResult<TVToolsResponse>> SendGeneralCommand([FromQuery] string command)
        {
            TVToolsResponse response = new TVToolsResponse();

            try
            {
                if (string.IsNullOrEmpty(command))
                {
                    response.error = "Command cannot be empty";
                    return BadRequest(response);
                }

                _logger.LogInformation("Sending general command: {Command}", command);
                
                // Send general command
                await _notificationService.SendGeneralCommandAsync(command);

                response.res = "Command sent successfully";
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error sending general command: {Command}", command);
                response.error = $"Error sending command: {ex.Message}";
                return StatusCode(500, response);
            }
        }

        /// <summary>
        /// The room list is passed to the service as the raw query string, with no splitting or ID
        /// validation here, so its format rules belong to SendBookingNotificationsAsync.
        /// </summary>
        [HttpPost("bookingnotifications")]
        public async Task<ActionResult<TVToolsResponse>> SendBookingNotifications([FromQuery] string roomIds)
        {
            TVToolsResponse response = new TVToolsResponse();

            try
            {
                if (string.IsNullOrEmpty(roomIds))
                {
                    response.error = "Room IDs cannot be empty";
                    return BadRequest(response);
                }

                _logger.LogInformation("Sending booking notifications to rooms: {RoomIds}", roomIds);
                
                // Send booking notifications to specified rooms
                await _notificationService.SendBookingNotificationsAsync(roomIds);

                response.res = "Booking notifications sent successfully";
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error sending booking notifications to rooms: {RoomIds}", roomIds);
                response.error = $"Error sending booking notifications: {ex.Message}";
                return StatusCode(500, response);
            }
        }

        /// <summary>
        /// A missing deviceId or messageId binds to 0 and is rejected by the check below. A
        /// non-numeric value is rejected with 400 by ApiController model validation before this
        /// body runs. answer is not range-checked, so any int, including 0 or negatives, is
        /// forwarded.
        /// </summary>
        [HttpPost("acknowledgemessage")]
        public async Task<ActionResult<TVToolsResponse>> AcknowledgeMessage([FromQuery] int deviceId, [FromQuery] int messageId, [FromQuery] int answer)
        {
            TVToolsResponse response = new TVToolsResponse();

            try
            {
                if (deviceId <= 0 || messageId <= 0)
                {
                    response.error = "Invalid device ID or message ID";
                    return BadRequest(response);
                }

                _logger.LogInformation("Acknowledging message {MessageId} for device {DeviceId} with answer {Answer}", 
                    messageId, deviceId, answer);
                
                // Save message acknowledgement
                await _notificationService.SaveMessageAcknowledgementAsync(deviceId, messageId, answer, false);

                response.res = "Message acknowledged successfully";
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error acknowledging message {MessageId} for device {DeviceId}", messageId, deviceId);
                response.error = $"Error acknowledging message: {ex.Message}";
                return StatusCode(500, response);
            }
        }

        /// <summary>
        /// Deletion goes through the same acknowledgement call as AcknowledgeMessage, with answer
        /// fixed at 0 and the final flag set to true, where AcknowledgeMessage passes false.
        /// </summary>
        [HttpDelete("deletemessage")]
        public async Task<ActionResult<TVToolsResponse>> DeleteMessage([FromQuery] int deviceId, [FromQuery] int messageId)
        {
            TVToolsResponse response = new TVToolsResponse();

            try
            {
                if (deviceId <= 0 || messageId <= 0)
                {
                    response.error = "Invalid device ID or message ID";
                    return BadRequest(response);
                }

                _logger.LogInformation("Deleting message {MessageId} for device {DeviceId}", messageId, deviceId);
                
                // Save message acknowledgement with delete flag
                await _notificationService.SaveMessageAcknowledgementAsync(deviceId, messageId, 0, true);

                response.res = "Message deleted successfully";
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error deleting message {MessageId} for device {DeviceId}", messageId, deviceId);
                response.error = $"Error deleting message: {ex.Message}";
                return StatusCode(500, response);
            }
        }

        /// <summary>
        /// Unlike the send endpoints, success depends on the service's boolean result. False yields
        /// 500 with a fixed error, while an exception yields 500 with the exception message.
        /// </summary>
        [HttpPost("savepoll")]
        public async Task<ActionResult<TVToolsResponse>> SavePoll([FromQuery] string pollData)
        {
            TVToolsResponse response = new TVToolsResponse();

            try
            {
                if (string.IsNullOrEmpty(pollData))
                {
                    response.error = "Poll data cannot be empty";
                    return BadRequest(response);
                }

                _logger.LogInformation("Saving poll data");
                
                // Save poll data
                if (await _notificationService.SavePollDataAsync(pollData))
                {
                    // This literal is returned unchanged as res on success, so changing it changes
                    // what every caller of savepoll receives.
                    response.res = "yes30";
                    return Ok(response);
                }
                else
                {
                    response.error = "Failed to save poll data";
                    return StatusCode(500, response);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error saving poll data");
                response.error = $"Error saving poll data: {ex.Message}";
                return StatusCode(500, response);
            }
        }

        /// <summary>
        /// The request is read from the JSON body rather than the query string, and IsHtml is false
        /// when the body omits it.
        /// </summary>
        [HttpPost("sendemail")]
        public async Task<ActionResult<TVToolsResponse>> SendEmail([FromBody] EmailNotificationRequest emailRequest)
        {
            TVToolsResponse response = new TVToolsResponse();

            try
            {
                // Recipients and Subject are required. Body is optional, and a null Body is sent
                // as an empty string below.
                if (emailRequest == null || string.IsNullOrEmpty(emailRequest.Recipients) || string.IsNullOrEmpty(emailRequest.Subject))
                {
                    response.error = "Invalid email request";
                    return BadRequest(response);
                }

                _logger.LogInformation("Sending email notification to: {Recipients}", emailRequest.Recipients);
                
                // Send email notification
                if (await _notificationService.SendEmailNotificationAsync(
                    emailRequest.Recipients,
                    emailRequest.Subject,
                    emailRequest.Body ?? string.Empty,
                    emailRequest.IsHtml))
                {
                    response.res = "Email notification queued successfully";
                    return Ok(response);
                }
                else
                {
                    response.error = "Failed to queue email notification";
                    return StatusCode(500, response);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error sending email notification");
                response.error = $"Error sending email: {ex.Message}";
                return StatusCode(500, response);
            }
        }

        /// <summary>
        /// The pull mode is set before any schedule level is handled. If level handling then
        /// throws, the new mode stays in place while the caller still gets a 500.
        /// </summary>
        [HttpPost("syncpullmode")]
        public async Task<ActionResult<TVToolsResponse>> SetSynchroPullMode([FromQuery] string pullModeName, [FromQuery] string scheduleLevels)
        {
            TVToolsResponse response = new TVToolsResponse();

            try
            {
                if (string.IsNullOrEmpty(pullModeName))
                {
                    response.error = "Pull mode name cannot be empty";
                    return BadRequest(response);
                }

                _logger.LogInformation("Setting synchro pull mode: {Name}, Levels: {Levels}", pullModeName, scheduleLevels);
                
                // Set synchro pull mode
                _stateManager.SetSynchroPullMode(pullModeName);

                // Notify about schedule levels if provided
                if (!string.IsNullOrEmpty(scheduleLevels))
                {
                    _logger.LogInformation("Processing schedule levels: {Levels}", scheduleLevels);
                    
                    // Split by comma and process each level
                    string[] levels = scheduleLevels.Split(',');
                    // Entries that fail to parse or are not positive are skipped without notice.
                    // Example: "3,x,0, 5" notifies levels 3 and 5, because int.TryParse accepts
                    // surrounding whitespace, while "x" fails to parse and 0 is not positive.
                    foreach (string level in levels)
                    {
                        if (int.TryParse(level, out int levelValue) && levelValue > 0)
                        {
                            _stateManager.NotifyScheduleLevel(levelValue);
                        }
                    }
                }

                response.res = "Synchro pull mode set successfully";
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error setting synchro pull mode");
                response.error = $"Error setting synchro pull mode: {ex.Message}";
                return StatusCode(500, response);
            }
        }

        /// <summary>
        /// Returns 400 for a non-positive deviceId or empty statsData. Any failure in the helper is
        /// logged there and then logged again here before the 500.
        /// </summary>
        [HttpPost("statistics")]
        public async Task<ActionResult<TVToolsResponse>> SaveStatistics(
            [FromQuery] int deviceId, 
            [FromQuery] string statsData)
        {
            TVToolsResponse response = new TVToolsResponse();

            try
            {
                if (deviceId <= 0 || string.IsNullOrEmpty(statsData))
                {
                    response.error = "Invalid device ID or statistics data";
                    return BadRequest(response);
                }

                _logger.LogInformation("Saving statistics for device {DeviceId}", deviceId);
                
                // Save statistics to local files
                await SaveStatsDataAsync(deviceId, statsData);

                // Returned unchanged as res. Entries skipped as malformed still produce this
                // success value, so a payload with no valid entries also gets it.
                response.res = "yes21";
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error saving statistics for device {DeviceId}", deviceId);
                response.error = $"Error saving statistics: {ex.Message}";
                return StatusCode(500, response);
            }
        }

        /// <summary>
        /// Each call appends data plus a newline, so repeated calls with the same fileName grow one
        /// file line by line.
        /// </summary>
        [HttpPost("userstats")]
        public async Task<ActionResult<TVToolsResponse>> SaveUserStats(
            [FromQuery] string fileName, 
            [FromQuery] string data)
        {
            TVToolsResponse response = new TVToolsResponse();

            try
            {
                if (string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(data))
                {
                    response.error = "Invalid file name or data";
                    return BadRequest(response);
                }

                // Sanitize filename for security
                fileName = FileUtils.SanitizeFilename(fileName);
                
                // The log records the name after FileUtils.SanitizeFilename has run, not the name
                // the caller sent.
                _logger.LogInformation("Saving user statistics to file: {FileName}", fileName);
                
                // Save user statistics
                string filePath = Path.Combine("misc", "usersStats", fileName);
                // The relative path misc/usersStats/<name> is handed to the file service
                // unchanged.
                await _fileService.AppendToFileAsync(filePath, data + Environment.NewLine);

                response.res = "User statistics saved successfully";
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error saving user statistics");
                response.error = $"Error saving user statistics: {ex.Message}";
                return StatusCode(500, response);
            }
        }

        // Helper method to process statistics data
        private async Task SaveStatsDataAsync(int deviceId, string statsData)
        {
            // Repeats the caller's checks, so the helper returns without writing when it gets
            // empty data or a non-positive device ID.
            if (string.IsNullOrEmpty(statsData) || deviceId <= 0)
                return;

            try
            {
                // Entries are separated by '¤', each entry is mediaID,date
                string[] entries = statsData.Split('¤');
                
                // Entries are processed in order and each valid one is written at once. If a later
                // entry throws, the lines already appended stay on disk.
                foreach (string entry in entries)
                {
                    if (string.IsNullOrEmpty(entry))
                        continue;

                    string[] parts = entry.Split(',');
                    // Only the first two comma-separated fields are read, and any extra fields are
                    // ignored. Entries with fewer than two fields, a non-numeric media ID, or a
                    // media ID of 0 or less are skipped.
                    if (parts.Length >= 2 && int.TryParse(parts[0], out int mediaId) && mediaId > 0)
                    {
                        string date = parts[1];
                        // dt starts as the current local time and is replaced only if parsing
                        // succeeds. An unparseable date therefore files the entry under today's
                        // file names, while the raw date text is still written unchanged.
                        DateTime dt = DateTime.Now;

                        try
                        {
                            // DateTime.Parse uses the current culture, so the same date text can
                            // parse to a different day, or fail, depending on the server's culture
                            // settings.
                            dt = DateTime.Parse(date);
                        }
                        catch
                        {
                            // Use current date if parsing fails
                        }

                        // Save to media-specific directory
                        await SaveMediaStatsAsync(mediaId, deviceId, dt, date);

                        // Save to device-specific directory
                        await SaveDeviceStatsAsync(deviceId, dt, mediaId, date);
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged with the device ID and rethrown, so SaveStatistics still
                // returns 500.
                _logger.LogError(ex, "Error processing statistics data for device {DeviceId}", deviceId);
                throw;
            }
        }

        /// <summary>
        /// Example: mediaId 12, deviceId 7 and a date on day 5 of March give
        /// StatsPlayout/Medias/ID12/log_7_YYYY_03_05.txt, with the year padded to four digits. The
        /// line written is the raw date text.
        /// </summary>
        private async Task SaveMediaStatsAsync(int mediaId, int deviceId, DateTime date, string dateStr)
        {
            string filePath = Path.Combine(
                "StatsPlayout", 
                "Medias", 
                $"ID{mediaId}", 
                $"log_{deviceId}_{date.Year:0000}_{date.Month:00}_{date.Day:00}.txt");

            // The directory is ensured before appending, because the per-media folder may not
            // exist yet for a new media ID.
            await _fileService.EnsureDirectoryExistsAsync(Path.GetDirectoryName(filePath));
            await _fileService.AppendToFileAsync(filePath, dateStr + Environment.NewLine);
        }

        private async Task SaveDeviceStatsAsync(int deviceId, DateTime date, int mediaId, string dateStr)
        {
            // Groups by device instead of media. deviceId 7 on day 5 of March gives
            // StatsPlayout/Diffs/ID7/log_YYYY_03_05.txt, and each line records the date text and
            // the media ID separated by a comma, so entries from different media share one file.
            string filePath = Path.Combine(
                "StatsPlayout", 
                "Diffs", 
                $"ID{deviceId}", 
                $"log_{date.Year:0000}_{date.Month:00}_{date.Day:00}.txt");

            await _fileService.EnsureDirectoryExistsAsync(Path.GetDirectoryName(filePath));
            await _fileService.AppendToFileAsync(filePath, $"{dateStr},{mediaId}" + Environment.NewLine);
        }
    }

    // Request model for email notifications
    public class EmailNotificationRequest
    {
        /// <summary>
        /// Recipients is a single string passed to the service as is, so how several addresses are
        /// separated is up to SendEmailNotificationAsync.
        /// </summary>
        public string Recipients { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public bool IsHtml { get; set; }
        public string Attachments { get; set; }
    }
}
