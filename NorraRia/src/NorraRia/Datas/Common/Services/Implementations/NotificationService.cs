/*
 * Pushes notifications to connected device sessions and writes file-based jobs for other processes
 * to pick up. The booking and general command methods read the session table from the state
 * manager, queue a command string on matching client sessions through UpdateSessionCommand, and
 * signal each session's GetActiveClientsCompleted object. The email and poll methods send nothing
 * themselves: they write XML files into folders under TVToolsDir, creating each folder first
 * through the file service. Message acknowledgement loads a per-device IPTV message file found by
 * GetIPTVMessagePath, edits one entry and writes the file back. The booking, email,
 * acknowledgement and poll methods catch exceptions, log them, and return false or simply return.
 */
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Configuration.Interfaces;
using QuaviZo.sources;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace NorraRia.Datas.Common.Services.Implementations
{
    /// <summary>
    /// Service for handling device notifications and commands
    /// </summary>
    public class NotificationService : INotificationService
    {
        private readonly ILogger<NotificationService> _logger;
        /// <summary>
        /// Holds the session table that this class reads with GetAllSessions and changes through
        /// UpdateSessionCommand and NotifyScheduleLevel.
        /// </summary>
        private readonly ITVTStateManager _stateManager;
        private readonly ITVToolsConfiguration _configuration;
        private readonly IFileService _fileService;

        /// <summary>
        /// Initializes a new instance of the NotificationService class
        /// </summary>
        public NotificationService(
            ILogger<NotificationService> logger,
            ITVTStateManager stateManager,
            ITVToolsConfiguration configuration,
            IFileService fileService)
        {
            // Each dependency is checked once here, so the methods below use the fields without
            // null checks.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _stateManager = stateManager ?? throw new ArgumentNullException(nameof(stateManager));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _fileService = fileService ?? throw new ArgumentNullException(nameof(fileService));
        }

        /// <summary>
        /// Sends a general command to devices
        /// </summary>
        /// <param name="command">The command to send</param>
        public async Task SendGeneralCommandAsync(string command)
        {
            // A null or empty command returns without logging or touching any session.
            if (string.IsNullOrEmpty(command))
            {
                return;
            }

            _logger.LogInformation("Sending general command: {Command}", command);

            // Format command
            string formattedCommand = "1!99000!" + command;

            // Get all sessions
            var sessions = _stateManager.GetAllSessions();
            // Counts only the sessions that actually received the command, not every session that
            // was scanned.
            int notifiedCount = 0;

            // Each key is used to look up its session in the same dictionary.
            foreach (int sessionKey in sessions.Keys)
            {
                var session = sessions[sessionKey];

                // Skip server sessions, send to client sessions
                if (session.type != 1 && session.command == null)
                {
                    // Sessions of type 1 are skipped, and a session that already has a command is
                    // left alone, so a pending command is never overwritten. Each Task.Run is
                    // awaited before the loop moves on, so sessions are updated one at a time.
                    await Task.Run(() =>
                    {
                        _stateManager.UpdateSessionCommand(sessionKey, formattedCommand);
                        // Setting this object releases whatever is waiting on the session so it
                        // can pick up the new command; sessions without one are skipped by the
                        // null-conditional.
                        session.GetActiveClientsCompleted?.Set();
                    });
                    notifiedCount++;
                }
            }

            _logger.LogInformation("General command sent to {Count} devices", notifiedCount);
        }

        /// <summary>
        /// Sends booking notifications to specific rooms/devices
        /// </summary>
        /// <param name="listIDs">Comma-separated list of room IDs to notify</param>
        public async Task SendBookingNotificationsAsync(string listIDs)
        {
            // A null or empty list returns quietly without logging.
            if (string.IsNullOrEmpty(listIDs))
            {
                return;
            }

            _logger.LogInformation("Sending booking notifications to rooms: {ListIDs}", listIDs);

            // Every room in the list receives this same fixed command string.
            var command = "1!99000!109¤mustReloadBookingV2";

            // One try covers the whole loop, so an exception for one room is logged and the rooms
            // after it are not notified.
            try
            {
                // Split the comma-separated room IDs
                var roomIds = listIDs.Split(',');

                foreach (var roomIdStr in roomIds)
                {
                    // Entries that do not parse, or parse to zero or less, are dropped. For
                    // example, "3, 7,abc,0" notifies rooms 3 and 7, because the default integer
                    // parsing accepts surrounding spaces. A repeated ID is processed again.
                    if (int.TryParse(roomIdStr, out int roomId) && roomId > 0)
                    {
                        await SendBookingNotificationToRoom(roomId, command);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error sending booking notifications");
            }
        }

        /// <summary>
        /// Sends a booking notification to a specific room
        /// </summary>
        private async Task SendBookingNotificationToRoom(int roomId, string command)
        {
            // The session table is fetched anew for each room, so a repeated room ID finds the
            // command already queued unless it was consumed in the meantime.
            var sessions = _stateManager.GetAllSessions();
            int notifiedCount = 0;

            foreach (int sessionId in sessions.Keys)
            {
                var session = sessions[sessionId];

                // Skip server sessions, send to client sessions with matching room ID
                if (session.type != 1 && session.roomID == roomId)
                {
                    await Task.Run(() =>
                    {
                        // The pending-command check runs inside the task, and a session with a
                        // command already queued gets a warning instead of a replacement.
                        if (session.command == null)
                        {
                            _stateManager.UpdateSessionCommand(sessionId, command);
                            session.GetActiveClientsCompleted?.Set(); // Force immediate response
                            // The counter is incremented inside the lambda, but each task is
                            // awaited before the next session, so the total logged after the loop
                            // is complete.
                            notifiedCount++;
                            _logger.LogInformation("Booking notification sent to session {SessionId} for room {RoomId}",
                                sessionId, roomId);
                        }
                        else
                        {
                            _logger.LogWarning("Session {SessionId} already has a pending command",
                                sessionId);
                        }
                    });
                }
            }

            _logger.LogInformation("Booking notification for room {RoomId} sent to {Count} devices",
                roomId, notifiedCount);
        }

        /// <summary>
        /// Sends an email notification
        /// </summary>
        public async Task<bool> SendEmailNotificationAsync(string emails, string subject, string body, bool isHtml)
        {
            try
            {
                // An empty recipient list returns false without writing any job file.
                if (string.IsNullOrEmpty(emails))
                {
                    _logger.LogWarning("Email notification not sent: No recipients specified");
                    return false;
                }

                _logger.LogInformation("Sending email notification to {Emails}", emails);

                // Generate a unique ID for this email job
                var guid = Guid.NewGuid();
                // Uses only the last group of a new GUID, the 12 hex digits after the final dash.
                // For example, "…-1a2b3c4d5e6f" gives the file mail_1a2b3c4d5e6f.xml.
                var ID = guid.ToString().Split('-').Last();

                // Create a job file
                var configFile = Path.Combine(_configuration.TVToolsDir, "prive", "dotNET", "TVTSchedulerScanner", "jobs", $"mail_{ID}.xml");

                // Create GeneralParams object
                var mailParams = new GeneralParams
                {
                    command3 = emails,  // Recipients
                    command1 = subject, // Subject
                    command2 = body,    // Body
                    var7 = isHtml ? 1 : 0  // Is HTML?
                };

                // Ensure directory exists
                await _fileService.EnsureDirectoryExistsAsync(Path.GetDirectoryName(configFile));

                // Save to file
                mailParams.write(configFile);

                _logger.LogInformation("Email notification configuration saved to {ConfigFile}", configFile);

                // True means the job file was written, not that the mail was delivered. The
                // recipients, subject and body went into command3, command1 and command2, and the
                // HTML flag went into var7 as 1 or 0.
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including creating the folder or writing the file, is reported as
                // false to the caller.
                _logger.LogError(ex, "Error sending email notification");
                return false;
            }
        }

        /// <summary>
        /// Notifies devices at a specific schedule level
        /// </summary>
        public async Task NotifyScheduleLevelAsync(int level)
        {
            // A level of zero or below is ignored without logging.
            if (level <= 0)
            {
                return;
            }

            _logger.LogInformation("Notifying schedule level {Level}", level);

            // Notify all sessions at this level
            await Task.Run(() =>
            {
                // The state change is made by this call; the loop after it only logs sessions
                // whose level matches and whose averti equals WarningState.warned.
                _stateManager.NotifyScheduleLevel(level);

                // Find sessions at this level
                var sessions = _stateManager.GetAllSessions();

                foreach (int sessionId in sessions.Keys)
                {
                    var session = sessions[sessionId];

                    // Check if session is at the specified level
                    if (session.level == level && session.averti == (int)WarningState.warned)
                    {
                        _logger.LogInformation("Session {SessionId} marked for level {Level} notification",
                            sessionId, level);
                    }
                }
            });
        }

        /// <summary>
        /// Saves IPTV message acknowledgment
        /// </summary>
        public async Task SaveMessageAcknowledgementAsync(int deviceId, int messageNumber, int answer, bool deleteMessage = false)
        {
            try
            {
                // Load message data
                var messagePath = GetIPTVMessagePath(deviceId);

                // GetIPTVMessagePath throws when TVTSlidePath is null; that exception is logged by
                // the catch below.
                _logger.LogInformation("{Action} message {MessageNumber} for device {DeviceId}",
                    deleteMessage ? "Deleting" : "Acknowledging", messageNumber, deviceId);

                // A missing file is not created; the method logs a warning and returns.
                if (!File.Exists(messagePath))
                {
                    _logger.LogWarning("Message file {Path} does not exist", messagePath);
                    return;
                }

                // Load message list
                var messageList = new IPTVML();
                // The list returned by load replaces the empty instance, and a null result is
                // handled by the next check.
                messageList = messageList.load(messagePath);

                if (messageList == null || messageList.Items == null || messageList.Items.Count == 0)
                {
                    _logger.LogWarning("No messages found in {Path}", messagePath);
                    return;
                }

                // Find the message to acknowledge
                bool messageFound = false;
                for (int i = 0; i < messageList.Items.Count; i++)
                {
                    // Only the first item with a matching num is changed. The break right after
                    // RemoveAt means the index shift caused by the removal never affects the loop.
                    if (messageList.Items[i].num == messageNumber)
                    {
                        if (deleteMessage)
                        {
                            // Remove message from list
                            messageList.Items.RemoveAt(i);
                        }
                        else
                        {
                            // Mark message as received
                            messageList.Items[i].received = true;
                            // The answer is stored only when acknowledging; a delete ignores it.
                            messageList.Items[i].answer = answer;
                        }

                        messageFound = true;
                        break;
                    }
                }

                // The file is rewritten only when an entry was found and changed.
                if (messageFound)
                {
                    // Save message list
                    await Task.Run(() => messageList.write(messagePath));

                    _logger.LogInformation("Message {MessageNumber} {Action} for device {DeviceId}",
                        messageNumber, deleteMessage ? "deleted" : "acknowledged", deviceId);
                }
                else
                {
                    _logger.LogWarning("Message {MessageNumber} not found for device {DeviceId}",
                        messageNumber, deviceId);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error saving message acknowledgement");
            }
        }

        /// <summary>
        /// Saves poll data
        /// </summary>
        public async Task<bool> SavePollDataAsync(string pollData)
        {
            // Null or empty poll data returns false without creating a file.
            if (string.IsNullOrEmpty(pollData))
            {
                return false;
            }

            try
            {
                _logger.LogInformation("Saving poll data");

                // Create a unique file name for this poll
                var fileName = $"{Guid.NewGuid().ToString()}.xml";
                // A full GUID name gives each call its own file, so earlier polls are never
                // overwritten.
                var filePath = Path.Combine(
                    _configuration.TVToolsDir,
                    "prive", "dotnet", "TVTSchedulerScanner", "polls", fileName
                );

                // Ensure directory exists
                await _fileService.EnsureDirectoryExistsAsync(Path.GetDirectoryName(filePath));

                // Save poll data
                using (var writer = new StreamWriter(filePath, false, System.Text.Encoding.UTF8 ))
                {
                    // The writer is opened with append set to false and Encoding.UTF8, so the file
                    // starts with a UTF-8 byte order mark followed by the poll text.
                    await writer.WriteAsync(pollData);
                }

                _logger.LogInformation("Poll data saved to {FilePath}", filePath);
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error saving poll data");
                return false;
            }
        }

        /// <summary>
        /// Gets IPTV message path
        /// </summary>
        public string GetIPTVMessagePath(int deviceId)
        {
            // Get the base path
            var basePath = _configuration.TVTSlidePath;

            // Only a null path throws here; the callers above decide whether that exception is
            // caught.
            if (basePath == null)
            {
                throw new InvalidOperationException("TVTSlidePath is not configured");
            }

            // For device 42 this gives TVTSlidePath/IPTVMessages/IDs/File_42.xml.
            return Path.Combine(
                basePath,
                "IPTVMessages",
                "IDs",
                $"File_{deviceId}.xml"
            );
        }
    }
}
