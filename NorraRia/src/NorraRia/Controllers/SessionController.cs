/*
 * Exposes HTTP endpoints through which client devices start and stop sessions and report their
 * state, getting back either one command string or, for the structured endpoint, a filled response
 * object. Each state report stores the client's message through the session service and then picks
 * a reply in priority order. First comes a sync command built from the state manager's pull mode
 * name when timing or warning rules call for it. Next comes a queued command for that session,
 * which is cleared once read, and otherwise a default reply. SendState3 also saves error and IPX
 * payloads to files, registers sync groups, returns newer XML media files, stores statistics and
 * answers MasterDB version queries, exchanging length-prefixed BZip2 XML in its res field. Each
 * endpoint catches exceptions, logs them and returns a failure value instead of throwing.
 */
using Microsoft.AspNetCore.Mvc;
using QuaviZo.sources;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Common.Utilities;
using NorraRia.Datas.Configuration.Interfaces;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace NorraRia.Controllers
{
    /// <summary>
    /// Every action below declares a route starting with '/', which ASP.NET Core treats as
    /// absolute, so the api/[controller] prefix is not part of their URLs; for example, the start
    /// endpoint is reached at /StartSession.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class SessionController : ControllerBase
    {
        private readonly ILogger<SessionController> _logger;
        private readonly ISessionService _sessionService;
        private readonly ISynchronizationService _synchronizationService;
        private readonly INotificationService _notificationService;
        private readonly IStatisticsService _statisticsService;
        private readonly IFileService _fileService;
        /// <summary>
        /// Shared state read by the state endpoints: the current pull mode name and the time it was
        /// set, PPC state per session, the sync group lookup and MasterDB version data.
        /// </summary>
        private readonly ITVTStateManager _tvtStateManager;
        /// <summary>
        /// Supplies the root directories used to build file paths: BraraLinDir for saved error logs
        /// and IPX files, MediasDir for the BLF files clients ask about.
        /// </summary>
        private readonly IBraraLinConfiguration _braralinConfiguration;

        public SessionController(
            ILogger<SessionController> logger,
            ISessionService sessionService,
            ISynchronizationService synchronizationService,
            INotificationService notificationService,
            IStatisticsService statisticsService,
            IFileService fileService,
            ITVTStateManager tvtStateManager,
            IBraraLinConfiguration braralinConfiguration)
        {
            // A null logger or service throws ArgumentNullException at construction; the
            // configuration is assigned as given.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _sessionService = sessionService ?? throw new ArgumentNullException(nameof(sessionService));
            _synchronizationService = synchronizationService ?? throw new ArgumentNullException(nameof(synchronizationService));
            _notificationService = notificationService ?? throw new ArgumentNullException(nameof(notificationService));
            _statisticsService = statisticsService ?? throw new ArgumentNullException(nameof(statisticsService));
            _fileService = fileService ?? throw new ArgumentNullException(nameof(fileService));
            _tvtStateManager = tvtStateManager ?? throw new ArgumentNullException(nameof(tvtStateManager));
            _braralinConfiguration = braralinConfiguration;
        }

        /// <summary>
        /// Starts a new session
        /// </summary>
        /// <param name="sessionID">Session ID</param>
        /// <param name="deviceType">Type of device</param>
        /// <param name="companyID">Company ID</param>
        /// <returns>Result code (7 for success)</returns>
        [HttpPost]
        [Route("/StartSession")]
        public async Task<int> StartSessionAsync([FromQuery] int sessionID, [FromQuery] int deviceType, [FromQuery] int companyID)
        {
            // Maps the service's boolean onto the integer protocol the client expects: 7 when the
            // session service reports success, 0 when it reports failure or throws.
            _logger.LogInformation("StartSession sessionID={SessionID}, deviceType={DeviceType}, companyID={CompanyID}",sessionID, deviceType, companyID);

            try
            {
                bool success = await _sessionService.StartSessionAsync(sessionID, deviceType, companyID);

                if (success)
                {
                    _logger.LogInformation("Session {SessionID} started successfully", sessionID);
                    return 7; // Success code
                }
                else
                {
                    _logger.LogWarning("Failed to start session {SessionID}", sessionID);
                    return 0; // Failure
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error starting session {SessionID}", sessionID);
                return 0; // Error
            }
        }

        /// <summary>
        /// Stops an existing session
        /// </summary>
        /// <param name="sessionID">Session ID</param>
        [HttpPost]
        [Route("/StopSession")]
        public async Task<IActionResult> StopSessionAsync([FromQuery] int sessionID)
        {
            _logger.LogInformation("StopSession sessionID={SessionID}", sessionID);

            try
            {
                // Ok is returned whenever the service call and the cleanup finish without
                // throwing, whatever boolean the service reports.
                bool success = await _sessionService.StopSessionAsync(sessionID);

                // Clean up PPC state
                if (_tvtStateManager.PPCStateExists(sessionID))
                {
                    // The existence check comes first so RemovePPCState is only called for
                    // sessions that have PPC state stored.
                    _logger.LogDebug("Removing PPC state for session {SessionID}", sessionID);
                    _tvtStateManager.RemovePPCState(sessionID);
                }
                return Ok();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error stopping session {SessionID}", sessionID);
                // The exception message goes into the 500 response body sent to the client.
                return StatusCode(500, $"Error stopping session: {ex.Message}");
            }
        }


        /// <summary>
        /// Sends State
        /// </summary>
        /// <param name="sessionId">Session ID</param>
        /// <param name="mes">State message</param>
        [HttpPost]
        [Route("/sendState1")]
        public async Task<string> SendState1(int sessionId, string mes)
        {
            // These parameters carry no binding attribute; under ApiController, simple types like
            // these are bound from the query string.
            _logger.LogDebug("SendState1 called for sessionId: {SessionId} with message: {Message}", sessionId, mes);

            try
            {
                // Check if session exists
                bool sessionExists = await _sessionService.SessionExistsAsync(sessionId);
                // An unknown session is not created here, unlike SendState2 and SendState3; the
                // reply names the missing session and the message is not stored.
                if (!sessionExists)
                {
                    _logger.LogWarning("Session {SessionId} not found in SendState1", sessionId);
                    return $"no entry for session {sessionId}";
                }

                // Update session state
                await _sessionService.UpdateSessionStateAsync(sessionId, mes);

                // Check synchronization state for the session
                string SynchroPullModeName = _tvtStateManager.GetSynchroPullModeName();
                // An empty pull mode name means no synchronisation is pending, so all sync checks
                // are skipped and only a queued command or "ok" can be returned.
                if (!string.IsNullOrEmpty(SynchroPullModeName))
                {
                    var clientState = await _sessionService.GetSessionStateAsync(sessionId);

                    bool needsSync = false;

                    // Level-0 clients get the sync command only inside a time window after the
                    // pull mode was set; other levels get it based on their warning status alone.
                    if (clientState.level == 0)
                    {
                        // Check if pull mode is recent
                        var now = DateTime.Now;
                        var synchroPullModeDate = _tvtStateManager.GetSynchroPullModeDate();
                        // Whole seconds since the pull mode was set, truncated by the long cast,
                        // so 2.9 s becomes 2.
                        var timeDiff = (long)(now - synchroPullModeDate).TotalSeconds;

                        // The window is 3 to 299 whole seconds: a pull mode set 10 s ago gives 10
                        // and triggers sync, while one set 2 s or 300 s ago does not.
                        if (timeDiff > 2 && timeDiff < 300)
                        {
                            needsSync = true;
                        }
                    }
                    else
                    {
                        // Handle warning state
                        if (clientState.averti == (int)WarningState.none || clientState.averti == (int)WarningState.warned)
                        {
                            // The status is moved to asked before the sync command is returned, so
                            // a client at none or warned has its new status stored in the same
                            // call that sends the command.
                            await _sessionService.UpdateSessionNotificationStatusAsync(sessionId, (int)WarningState.asked);
                            needsSync = true;
                        }
                    }

                    if (needsSync)
                    {
                        _logger.LogInformation("Sending sync command to session {SessionId}", sessionId);
                        // The sync reply is a fixed prefix followed by the pull mode name after
                        // the ¤ separator; returning here skips the queued-command check, so a
                        // queued command waits for a later report.
                        return $"1!98000000!200¤{SynchroPullModeName}";
                    }
                }

                // Check if there's a pending command for the client
                string pendingCommand = await _sessionService.GetSessionCommandAsync(sessionId);
                // A queued command is delivered once: it is cleared right after being read, and
                // only when no sync command took precedence.
                if (!string.IsNullOrEmpty(pendingCommand))
                {
                    _logger.LogInformation("Sending pending command to session {SessionId}: {Command}",sessionId, pendingCommand);

                    // Clear the command after sending
                    await _sessionService.ClearSessionCommandAsync(sessionId);

                    return pendingCommand;
                }

                // Plain acknowledgement when neither a sync command nor a queued command is due.
                return "ok";
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in SendState1 for session {SessionId}", sessionId);
                return "error";
            }
        }

        /// <summary>
        /// Sends State
        /// </summary>
        /// <param name="sessionId">Session ID</param>
        /// <param name="mes">State message</param>
        /// <param name="mtype">Type of device</param>
        /// <param name="companyId">Company ID</param>
        [HttpPost]
        [Route("/sendState2")]
        public async Task<string> SendState2(int sessionId, string mes, int mtype, int companyId)
        {
            _logger.LogDebug("SendState2 called for sessionId: {SessionId}, type: {Type}, companyId: {CompanyId}",sessionId, mtype, companyId);

            // startTime and dateUpdateNeeded are declared outside the try so the finally block can
            // report the elapsed time and whether the activity date was written.
            var startTime = DateTime.Now;
            bool dateUpdateNeeded = false;
            string response = "";

            try
            {
                // Check if session exists
                bool sessionExists = await _sessionService.SessionExistsAsync(sessionId);
                // A report for an unknown session creates it, naming it from the device record the
                // sync service returns for the same ID; a missing record gives an empty name and
                // level 0.
                if (!sessionExists)
                {
                    // Create new session if it doesn't exist
                    _logger.LogInformation("Session {SessionId} not found in SendState2, creating new session", sessionId);
                    var deviceInfo = await _synchronizationService.GetDeviceInfoAsync(sessionId);
                    string deviceName = deviceInfo?.Name ?? "";
                    int deviceLevel = deviceInfo?.Level ?? 0;

                    await _sessionService.StartSessionAsync(sessionId, mtype, companyId, deviceName);

                    // A level of 0 is not written, so only a positive device level is copied onto
                    // the new session.
                    if (deviceLevel > 0)
                    {
                        // Set the session level based on device level
                        await _sessionService.UpdateSessionLevelAsync(sessionId, deviceLevel);
                    }
                }

                // Update session state
                await _sessionService.UpdateSessionStateAsync(sessionId, mes);

                // Get the current session state
                var session = await _sessionService.GetSessionStateAsync(sessionId);

                // Process synchronization requests
                string SynchroPullModeName = _tvtStateManager.GetSynchroPullModeName();
                // Sync is considered only for sessions whose type is 0 and only while a pull mode
                // name is set.
                if (!string.IsNullOrEmpty(SynchroPullModeName) && session.type == 0)
                {
                    bool needsSync = false;

                    // For level-nonzero sessions, a warned status triggers sync; otherwise the
                    // time window applies only when the wildcard group "*" exists, since the test
                    // is true exactly when SyncGroupExists("*") is. Unlike SendState1, a none
                    // status does not trigger sync here.
                    if (session.level != 0)
                    {
                        // Handle warning state
                        if (session.averti == (int)WarningState.warned)
                        {
                            await _sessionService.UpdateSessionNotificationStatusAsync(sessionId, (int)WarningState.asked);
                            needsSync = true;
                        }
                        else if (!string.IsNullOrEmpty(_tvtStateManager.SyncGroupExists("*") ? "*" : ""))
                        {
                            // Check if pull mode is recent
                            var now = DateTime.Now;
                            var synchroPullModeDate = _tvtStateManager.GetSynchroPullModeDate();
                            var timeDiff = (long)(now - synchroPullModeDate).TotalSeconds;

                            if (timeDiff > 2 && timeDiff < 300)
                            {
                                needsSync = true;
                            }
                        }
                    }
                    else
                    {
                        // Check if pull mode is recent
                        var now = DateTime.Now;
                        var synchroPullModeDate = _tvtStateManager.GetSynchroPullModeDate();
                        var timeDiff = (long)(now - synchroPullModeDate).TotalSeconds;

                        if (timeDiff > 2 && timeDiff < 300)
                        {
                            needsSync = true;
                        }
                    }

                    if (needsSync)
                    {
                        _logger.LogInformation("Sending sync command to session {SessionId}", sessionId);
                        // Stored in response instead of returned so the activity-date check below
                        // still runs.
                        response = $"1!98000000!200¤{SynchroPullModeName}";
                    }
                }

                // Check for pending commands if no sync command was sent
                if (string.IsNullOrEmpty(response))
                {
                    // Reached only when no sync command was chosen; a queued command is cleared as
                    // soon as it is taken, and with none queued the reply is the current UTC time
                    // formatted dd/MM/yyyy HH:mm:ss after the ¤ separator.
                    string pendingCommand = await _sessionService.GetSessionCommandAsync(sessionId);
                    if (!string.IsNullOrEmpty(pendingCommand))
                    {
                        _logger.LogInformation("Sending pending command to session {SessionId}: {Command}", sessionId, pendingCommand);
                        await _sessionService.ClearSessionCommandAsync(sessionId);
                        response = pendingCommand;
                    }
                    else
                    {
                        // Default response with time
                        response = $"2!98000000!201¤{DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy HH:mm:ss")}";
                    }
                }

                // Update last activity date if needed (every 2 minutes)
                var lastSaved = session.lastSaved;
                // lastSaved comes from the state read before the reply was chosen; the date is
                // written only past 120 whole seconds, so 121 s since the last save writes it and
                // 120 s does not.
                var secsDiff = (long)(DateTime.Now - lastSaved).TotalSeconds;
                if (secsDiff > 120)
                {
                    dateUpdateNeeded = true;
                    await _sessionService.UpdateLastActivityDateAsync(sessionId);
                }

                return response;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in SendState2 for session {SessionId}", sessionId);
                // On error the reply is "error", and the finally block still measures the elapsed
                // time.
                return "error";
            }
            finally
            {
                // Log slow processing for performance monitoring
                var processingTime = (DateTime.Now - startTime).TotalMilliseconds;
                // Only slow calls are logged; dateUpdateNeeded shows whether the activity-date
                // write was part of that call.
                if (processingTime > 1000) // Log if processing takes more than 1 second
                {
                    _logger.LogWarning("SendState2 took too long: {ProcessingTime}ms, dateUpdateNeeded={DateUpdateNeeded}",processingTime, dateUpdateNeeded);
                }
            }
        }

        /// <summary>
        /// Sends State
        /// </summary>
        /// <param name="source">Request data</param>
        /// <returns>Response data</returns>
        [HttpPost]
        [Route("/sendState3")]
        [Consumes("application/json", "application/xml", "text/xml", "application/soap+xml")]
        [Produces("application/json", "application/xml")]
        public async Task<BraraLinResponseByte1> SendState3([FromBody] BraraLinResponseByte1 source)
        {
            _logger.LogInformation("SendState3 called");

            // Input fields are positional: v1 is the session ID, s1 the state message, v2 the
            // device type, v3 the company ID, v4 a licence flag and v5 the room ID, while s2, s4,
            // s5, s6 and s7 carry optional payloads and res a compressed XML document.
            var startTime = DateTime.Now;
            // dest is then reset by InitBraraLinResponseByte1, so every reply field not set below
            // goes back to null, zero or the default date.
            BraraLinResponseByte1 dest = new();
            // Declared outside the try so it can be compressed into the reply after the session
            // work is done.
            fourreTout? resultData = null;

            try
            {
                // Initialize response
                this.InitBraraLinResponseByte1(ref dest);

                // Extract parameters from source
                int sessionId = source.v1;
                // A missing message is treated as empty so the tracking and state updates receive
                // a string.
                string mes = source.s1 ?? "";
                int mtype = source.v2;
                int companyId = source.v3;
                int licencePb = source.v4;
                int roomId = source.v5;

                _logger.LogInformation("SendState3 params: sessionId={SessionId}, mtype={Type}, companyId={CompanyId}, roomId={RoomId}",
                    sessionId, mtype, companyId, roomId);

                // Handle fatal error logs
                if (!string.IsNullOrEmpty(source.s7))
                {
                    // The file helpers log their own failures and return normally, so a failed
                    // save never aborts the request.
                    await HandleFatalErrorLog(source);
                }

                // Handle IPX log data
                if (!string.IsNullOrEmpty(source.s4))
                {
                    await HandleIPXData(source, sessionId);
                }

                // Check if session exists
                bool sessionExists = await _sessionService.SessionExistsAsync(sessionId);
                // Unknown sessions are created as in SendState2; in addition, when the client
                // reports a licence problem (v4 nonzero) and a device record exists, the device's
                // licence status is updated.
                if (!sessionExists)
                {
                    // Create new session if it doesn't exist
                    _logger.LogInformation("Session {SessionId} not found in SendState3, creating new session", sessionId);
                    var deviceInfo = await _synchronizationService.GetDeviceInfoAsync(sessionId);
                    string deviceName = deviceInfo?.Name ?? "";
                    int deviceLevel = deviceInfo?.Level ?? 0;

                    await _sessionService.StartSessionAsync(sessionId, mtype, companyId, deviceName);

                    if (deviceLevel > 0)
                    {
                        // Set the session level based on device level
                        await _sessionService.UpdateSessionLevelAsync(sessionId, deviceLevel);
                    }

                    // Update license status if needed
                    if (licencePb != 0 && deviceInfo != null)
                    {
                        await _synchronizationService.UpdateDeviceLicenseStatusAsync(deviceInfo.Id, true);
                    }
                }

                // Update room ID if needed
                if (roomId != 0)
                {
                    // A room ID of 0 means none was sent and leaves the stored room unchanged.
                    await _sessionService.UpdateSessionRoomIdAsync(sessionId, roomId);
                }

                // Process synchronization info
                if (!string.IsNullOrEmpty(source.s6))
                {
                    // s6 in the reply is whatever the sync service returns for the group
                    // registration, or empty when parsing or registration fails.
                    dest.s6 = await HandleSynchronizationInfo(source.s6, sessionId);
                }

                // Process BLF files if needed
                if (source.res != null)
                {
                    // The decompressed XML is read as fourreTout; if it lists BLF files, that list
                    // is replaced by only those the server holds newer copies of, and the whole
                    // object goes back compressed in dest.res.
                    string decompressedData = DecompressData(source.res);
                    if (!string.IsNullOrEmpty(decompressedData))
                    {
                        resultData = DeserializeData<fourreTout>(decompressedData);
                        if (resultData != null && resultData.blf != null && resultData.blf.Count > 0)
                        {
                            // ProcessBlfData returns null when no file qualifies, so the reply
                            // then carries the object without a BLF list.
                            resultData.blf = await ProcessBlfData(resultData.blf);
                        }
                    }
                }

                // Process statistics if included
                if (!string.IsNullOrEmpty(source.s2))
                {
                    // Statistics errors are caught here so a bad statistics payload is only logged
                    // and does not turn the whole reply into an error.
                    try
                    {
                        _logger.LogInformation("Processing statistics data for session {SessionId}", sessionId);
                        var result = await _statisticsService.SaveStatisticsAsync(source.s2, sessionId);

                        if (!result)
                        {
                            _logger.LogWarning("Failed to save statistics for session {SessionId}", sessionId);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Error processing statistics for session {SessionId}", sessionId);
                    }
                }

                // Process synchronization tracking
                await _synchronizationService.ProcessSynchronizationTracking(sessionId, mes);

                // Update session state
                await _sessionService.UpdateSessionStateAsync(sessionId, mes);

                // Generate response message
                var response = await GenerateSessionResponse(sessionId);

                // Update last activity date if needed
                var sessionInfo = await _sessionService.GetSessionStateAsync(sessionId);
                // Read again after GenerateSessionResponse; the same 120-second rule as in
                // SendState2 decides whether the activity date is written.
                if (sessionInfo != null)
                {
                    var secsSinceLastSave = (long)(DateTime.Now - sessionInfo.lastSaved).TotalSeconds;
                    if (secsSinceLastSave > 120) // Update every 2 minutes
                    {
                        await _sessionService.UpdateLastActivityDateAsync(sessionId);
                    }
                }

                // Add response data if needed
                if (resultData != null)
                {
                    // If serialisation fails it returns null, and CompressData then returns null,
                    // leaving res empty.
                    dest.res = CompressData(SerializeObjectToString(resultData));
                }

                // Set response message
                dest.s1 = response;

                // Update MasterDB version info if newer
                if (!string.IsNullOrEmpty(source.s5))
                {
                    // MasterDB versions are answered last and only when the client listed any.
                    var masterDbInfo = await ProcessMasterDBVersions(source.s5, sessionId);
                    dest.s5 = masterDbInfo;
                }

                return dest;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in SendState3");
                // The error reply is a new object, so anything already filled into dest is dropped
                // and only error is set.
                return new BraraLinResponseByte1
                {
                    error = $"Error processing request: {ex.Message}"
                };
            }
            finally
            {
                // Log slow processing for performance monitoring
                var processingTime = (DateTime.Now - startTime).TotalMilliseconds;
                if (processingTime > 1000) // Log if processing takes more than 1 second
                {
                    _logger.LogWarning("SendState3 took too long: {ProcessingTime}ms",processingTime);
                }
            }
        }

        #region Private Helper Methods



        /// <summary>
        /// Initializes a BraraLinResponseByte1 object
        /// </summary>
        /// <param name="tvtr">Response object to initialize</param>
        private void InitBraraLinResponseByte1(ref BraraLinResponseByte1 tvtr)
        {
            // Resets every reply field to null, zero or the fixed default date used for an unset
            // d1 and d2.
            tvtr.res = null;
            tvtr.error = null;
            tvtr.s1 = null;
            tvtr.s2 = null;
            tvtr.s3 = null;
            tvtr.s4 = null;
            tvtr.s5 = null;
            tvtr.s6 = null;
            tvtr.s7 = null;
            tvtr.s8 = null;
            tvtr.v1 = 0;
            tvtr.v2 = 0;
            tvtr.v3 = 0;
            tvtr.v4 = 0;
            tvtr.v5 = 0;
            tvtr.v6 = 0;
            tvtr.v7 = 0;
            tvtr.v8 = 0;
            tvtr.d1 = new DateTime(1900, 1, 1);
            tvtr.d2 = new DateTime(1900, 1, 1);
        }

        /// <summary>
        /// Handles fatal error logs
        /// </summary>
        /// <param name="source">Source data</param>
        private async Task HandleFatalErrorLog(BraraLinResponseByte1 source)
        {
            try
            {
                // A new GUID per call gives each saved log its own file name under the fatalErrors
                // directory.
                string guid = Guid.NewGuid().ToString();
                string logPath = Path.Combine(_braralinConfiguration.BraraLinDir, "prive",
                    "dotnet", "TVTSchedulerScanner", "fatalErrors", $"{guid}.xml");

                // The receipt time is written into the request's d1 before serialising, so the
                // saved XML records when the log arrived; this changes the source object the
                // caller also holds.
                source.d1 = DateTime.Now;
                string xmlData = SerializeObjectToString(source);

                await _fileService.SaveFileAsync(logPath, xmlData);
                _logger.LogWarning("Fatal error log saved to {LogPath}", logPath);
            }
            catch (Exception ex)
            {
                // Failures are only logged so the state report carries on.
                _logger.LogError(ex, "Error saving fatal error log");
            }
        }

        /// <summary>
        /// Handles IPX data
        /// </summary>
        /// <param name="source">Source data</param>
        /// <param name="sessionId">Session ID</param>
        private async Task HandleIPXData(BraraLinResponseByte1 source, int sessionId)
        {
            try
            {
                // Time of day to the second: at 14:05:09 this gives 14_05_09, so session 12 writes
                // F_ID_12_14_05_09.xml, and two reports from one session in the same second
                // produce the same name.
                string dateTime = DateTime.Now.ToString("HH_mm_ss", CultureInfo.GetCultureInfo("fr-FR"));

                // Save to both files directory and backup directory
                string filePath = Path.Combine(_braralinConfiguration.BraraLinDir, "prive",
                    "dotnet", "TVTBooking", "IPX800", "files", $"F_ID_{sessionId}_{dateTime}.xml");
                // The same s4 text is written to files and then to filesBackup; if the first save
                // throws, the backup is not attempted.
                await _fileService.SaveFileAsync(filePath, source.s4);

                string backupPath = Path.Combine(_braralinConfiguration.BraraLinDir, "prive",
                    "dotnet", "TVTBooking", "IPX800", "filesBackup", $"F_ID_{sessionId}_{dateTime}.xml");
                await _fileService.SaveFileAsync(backupPath, source.s4);

                _logger.LogInformation("IPX data saved for session {SessionId}", sessionId);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error saving IPX data for session {SessionId}", sessionId);
            }
        }

        /// <summary>
        /// Handles synchronization info
        /// </summary>
        /// <param name="syncInfo">Synchronization info</param>
        /// <param name="sessionId">Session ID</param>
        /// <returns>Synchronization type</returns>
        private async Task<string> HandleSynchronizationInfo(string syncInfo, int sessionId)
        {
            try
            {
                // Expects "group,master" and splits at the first comma only, so "g1,m1,x" gives
                // group "g1" and master "m1,x"; without a comma nothing is registered and the
                // reply is empty.
                int commaIndex = syncInfo.IndexOf(',');
                if (commaIndex == -1)
                {
                    return "";
                }

                string sgname = syncInfo.Substring(0, commaIndex);
                string sgMaster = syncInfo.Substring(commaIndex + 1);

                // Store synchronization group
                return await _synchronizationService.RegisterSyncGroupAsync(sgname, sgMaster, sessionId);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error handling synchronization info for session {SessionId}", sessionId);
                return "";
            }
        }

        /// <summary>
        /// Decompresses data
        /// </summary>
        /// <param name="compressedData">Compressed data</param>
        /// <returns>Decompressed data</returns>
        private string DecompressData(byte[] compressedData)
        {
            try
            {
                // Null or empty input yields null, which SendState3 treats as no data.
                if (compressedData == null || compressedData.Length == 0)
                    return null;

               
                string error = "";
                // The error text filled in by unzipString stays local; a failure reaches the
                // caller only as a null result and a log entry.
                return unzipString(compressedData, ref error);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error decompressing data");
                return null;
            }
        }

        /// <summary>
        /// Compresses data and returns it as a byte array
        /// </summary>
        /// <param name="data">Data to compress</param>
        /// <returns>Compressed data as byte array</returns>
        private byte[] CompressData(string data)
        {
            try
            {
                // Empty input gives null instead of a zero-length payload.
                if (string.IsNullOrEmpty(data))
                    return null;

                // Use the BZip2 compression algorithm
                return zipString(data);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error compressing data");
                return null;
            }
        }

        /// <summary>
        /// Deserializes data from XML
        /// </summary>
        /// <typeparam name="T">Type to deserialize to</typeparam>
        /// <param name="xmlData">XML data</param>
        /// <returns>Deserialized object</returns>
        private T DeserializeData<T>(string xmlData) where T : class, new()
        {
            try
            {
                // Empty XML, or XML that does not parse as T, returns null after logging, so
                // callers only need a null check.
                if (string.IsNullOrEmpty(xmlData))
                    return null;

                // The string is encoded back to UTF-8 bytes because XmlSerializer reads from a
                // stream.
                var serializer = new XmlSerializer(typeof(T));
                using (var reader = new MemoryStream(Encoding.UTF8.GetBytes(xmlData)))
                {
                    return (T)serializer.Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error deserializing data");
                return null;
            }
        }

        /// <summary>
        /// Serializes an object to string format (XML format)
        /// </summary>
        /// <param name="obj">Object to serialize</param>
        /// <returns>Serialized object as string</returns>
        private string SerializeObjectToString(object obj)
        {
            try
            {
                if (obj == null)
                    return null;

                // Uses the runtime type, so a derived object is serialised with its own members.
                var serializer = new XmlSerializer(obj.GetType());
                using (var stream = new MemoryStream())
                {
                    // Writes indented UTF-8 XML into the memory stream, whose bytes are then
                    // decoded back into a string.
                    var xmlWriter = new XmlTextWriter(stream, Encoding.UTF8)
                    {
                        Formatting = Formatting.Indented
                    };
                    serializer.Serialize(xmlWriter, obj);
                    return Encoding.UTF8.GetString(stream.ToArray());
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error serializing object");
                return null;
            }
        }

        /// <summary>
        /// Processes BLF file data
        /// </summary>
        /// <param name="blf">BLF files to process</param>
        /// <returns>Processed BLF files</returns>
        private async Task<List<busLuxFile>> ProcessBlfData(List<busLuxFile> blf)
        {
            // Stays null until the first qualifying file, so callers get null when nothing on the
            // server is newer.
            List<busLuxFile> result = null;

            try
            {
                for (int i = 0; i < blf.Count; i++)
                {
                    // Each requested name is resolved under MediasDir and passed through
                    // FileUtils.SanitizeFilename before any file access.
                    string filePath = Path.Combine(_braralinConfiguration.MediasDir, blf[i].name);
                    filePath = FileUtils.SanitizeFilename(filePath);

                    if (System.IO.File.Exists(filePath))
                    {
                        var fileInfo = new FileInfo(filePath);
                        // A file is included only when the server copy is newer than the client's
                        // date: client 10:00 and server write 10:05 qualifies, while equal times
                        // do not.
                        if (fileInfo.LastWriteTime > blf[i].dt)
                        {
                            string extension = Path.GetExtension(filePath);

                            // Only send XML files
                            if (extension.Equals(".xml", StringComparison.OrdinalIgnoreCase))
                            {
                                if (result == null)
                                    result = new List<busLuxFile>();

                                // The reply entry carries the server's write time, which the
                                // client can send back as its date next time.
                                var newFile = new busLuxFile
                                {
                                    name = blf[i].name,
                                    dt = fileInfo.LastWriteTime
                                };

                                // Read file content
                                string content = await System.IO.File.ReadAllTextAsync(filePath, Encoding.UTF8);
                                // Each file's text is compressed on its own into res, using the
                                // same length-prefixed BZip2 format as the outer payload.
                                newFile.res = CompressData(content);

                                result.Add(newFile);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop, and files gathered before it are still returned.
                _logger.LogError(ex, "Error processing BLF data");
            }

            return result;
        }

        /// <summary>
        /// Generates response message for session
        /// </summary>
        /// <param name="sessionId">Session ID</param>
        /// <returns>Response message</returns>
        private async Task<string> GenerateSessionResponse(int sessionId)
        {
            try
            {
                // Check synchronization requests
                string SynchroPullModeName = _tvtStateManager.GetSynchroPullModeName();
                // Same decision rules as SendState2, except that the session type is not checked
                // and a missing session state skips sync.
                if (!string.IsNullOrEmpty(SynchroPullModeName))
                {
                    var clientState = await _sessionService.GetSessionStateAsync(sessionId);

                    bool needsSync = false;

                    if (clientState != null)
                    {
                        if (clientState.level != 0)
                        {
                            // Handle warning state
                            if (clientState.averti == (int)WarningState.warned)
                            {
                                await _sessionService.UpdateSessionNotificationStatusAsync(sessionId, (int)WarningState.asked);
                                needsSync = true;
                            }
                            else if (!string.IsNullOrEmpty(_tvtStateManager.SyncGroupExists("*") ? "*" : ""))
                            {
                                // Check if pull mode is recent
                                var now = DateTime.Now;
                                var synchroPullModeDate = _tvtStateManager.GetSynchroPullModeDate();
                                var timeDiff = (long)(now - synchroPullModeDate).TotalSeconds;

                                if (timeDiff > 2 && timeDiff < 300)
                                {
                                    needsSync = true;
                                }
                            }
                        }
                        else
                        {
                            // Check if pull mode is recent
                            var now = DateTime.Now;
                            var synchroPullModeDate = _tvtStateManager.GetSynchroPullModeDate();
                            var timeDiff = (long)(now - synchroPullModeDate).TotalSeconds;

                            if (timeDiff > 2 && timeDiff < 300)
                            {
                                needsSync = true;
                            }
                        }

                        if (needsSync)
                        {
                            _logger.LogInformation("Sending sync command to session {SessionId}", sessionId);
                            return $"1!98000000!200¤{SynchroPullModeName}";
                        }
                    }
                }

                // Check for pending commands
                string pendingCommand = await _sessionService.GetSessionCommandAsync(sessionId);
                // Priority is the sync command, then a queued command (cleared once taken), then
                // the default UTC time message formatted dd/MM/yyyy HH:mm:ss.
                if (!string.IsNullOrEmpty(pendingCommand))
                {
                    _logger.LogInformation("Sending pending command to session {SessionId}: {Command}", sessionId, pendingCommand);
                    await _sessionService.ClearSessionCommandAsync(sessionId);
                    return pendingCommand;
                }

                // Default response with time
                return $"2!98000000!201¤{DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy HH:mm:ss")}";
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error generating session response for {SessionId}", sessionId);
                // On error, SendState3 puts the string "error" in s1 instead of failing the
                // request.
                return "error";
            }
        }

        /// <summary>
        /// Processes MasterDB version information
        /// </summary>
        /// <param name="versionInfo">Version information</param>
        /// <param name="sessionId">Session ID</param>
        /// <returns>MasterDB information</returns>
        private async Task<string> ProcessMasterDBVersions(string versionInfo, int sessionId)
        {
            try
            {
                if (string.IsNullOrEmpty(versionInfo))
                    return "";

                StringBuilder sb = new StringBuilder();
                // Input is a ';'-separated list of IDs: "3;;5;3;x" handles 3 and 5 once each,
                // skipping the empty entry, the repeat and the non-number.
                string[] versionIds = versionInfo.Split(';');
                List<int> processedVersions = new();

                foreach (string idStr in versionIds)
                {
                    if (string.IsNullOrEmpty(idStr))
                        continue;

                    if (int.TryParse(idStr, out int versionId) && !processedVersions.Contains(versionId))
                    {
                        processedVersions.Add(versionId);
                        // The per-session check does not depend on the version, so when it
                        // refuses, every listed ID is skipped and logged and the reply is empty.
                        if (!_tvtStateManager.ShouldUpdateMasterId(sessionId))
                        {
                            _logger.LogInformation("Skipping MasterDB update for session {SessionId}, version {VersionId}",sessionId, versionId);
                        }
                        else
                        {
                            // IDs with no stored version are left out; each kept one adds
                            // "id,count,cur", joined with ';', giving for example "3,10,4;5,2,1".
                            var masterDBVersion = _tvtStateManager.GetMasterDBVersion(versionId);
                            if (masterDBVersion != null)
                            {
                                if (sb.Length > 0)
                                    sb.Append(';');

                                sb.Append($"{versionId},{masterDBVersion.count},{masterDBVersion.cur}");
                            }
                        }
                    }
                }

                return sb.ToString();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error processing MasterDB versions for session {SessionId}", sessionId);
                return "";
            }
        }


        /// <summary>
        /// Produces the format unzipString reads: the UTF-8 byte count as a 4-byte little-endian
        /// integer from BinaryWriter, followed by the BZip2-compressed bytes, all in one
        /// MemoryStream; a 5-byte string therefore starts with 05 00 00 00.
        /// </summary>
        private byte[] zipString(string sBuffer)
        {
            try
            {
                if (string.IsNullOrEmpty(sBuffer))
                    return null;

                using (MemoryStream memory = new MemoryStream())
                {
                    byte[] bStr = Encoding.UTF8.GetBytes(sBuffer);
                    int len = bStr.Length;

                    // Write original size at the beginning
                    using (BinaryWriter writer = new BinaryWriter(memory, Encoding.UTF8))
                    {
                        // The length is written before the compressor is opened, so it sits
                        // uncompressed at the start.
                        writer.Write(len);

                        // Compress data
                        using (var compressStream = new ICSharpCode.SharpZipLib.BZip2.BZip2OutputStream(memory))
                        {
                            compressStream.Write(bStr, 0, len);
                            compressStream.Flush();
                        }
                    }

                    // Taken after the writer and compressor are disposed, so the compressor has
                    // finished its output; MemoryStream.ToArray still works on a closed stream.
                    return memory.ToArray();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error compressing data");
                return null;
            }
        }

        /// <summary>
        /// Reverses zipString: reads the 4-byte length, then decompresses from the same stream
        /// until that many bytes are produced or the data ends.
        /// </summary>
        private string unzipString(byte[] compbytes,ref string error)
        {
            try
            {
                if (compbytes == null || compbytes.Length == 0)
                    return null;

                using (MemoryStream memory = new MemoryStream(compbytes))
                {
                    // Read original size
                    using (BinaryReader reader = new BinaryReader(memory, Encoding.UTF8))
                    {
                        // BinaryReader consumes exactly these 4 bytes, so the BZip2 stream opened
                        // next on the same MemoryStream starts at the compressed data.
                        int origLen = reader.ReadInt32();
                        // The exception for a negative length is caught below, copied into error,
                        // and the method returns null.
                        if (origLen < 0)
                            throw new InvalidDataException("Invalid original length");

                        // Decompress data
                        using (var uncompressStream = new ICSharpCode.SharpZipLib.BZip2.BZip2InputStream(memory))
                        {
                            using (MemoryStream output = new MemoryStream())
                            {
                                byte[] chunk = new byte[81920];
                                int total = 0;
                                int read;
                                // Each read asks for at most the remaining count, so output never
                                // exceeds origLen; with origLen 0 the loop never runs and an empty
                                // string comes back, and with 100000 it reads 81920 and then at
                                // most 18080.
                                while (total < origLen && (read = uncompressStream.Read(chunk, 0, Math.Min(chunk.Length, origLen - total))) > 0)
                                {
                                    output.Write(chunk, 0, read);
                                    total += read;
                                }

                                // GetBuffer can be longer than the data written, so only
                                // output.Length bytes are decoded.
                                return Encoding.UTF8.GetString(output.GetBuffer(), 0, (int)output.Length);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // error hands the exception message to the caller alongside the null result.
                error = ex.Message;
                _logger.LogError(ex, "Error decompressing data");
                return null;
            }
        }

        #endregion
    }
}
