/*
 * Exposes synchronization operations as HTTP endpoints: group registration and lookup, pull mode,
 * status and tracking messages, schedule levels, master groups and device license state. Each
 * action follows the same path: it creates a response object before its try block, rejects invalid
 * query or route values with 400, logs the request, awaits exactly one call on the synchronization
 * service, and turns the result into a status code. Any exception thrown inside an action is
 * logged and returned as 500, with the exception message appended to the error text. The
 * controller keeps no state between requests apart from its injected dependencies. The three small
 * response classes at the end carry results for the group, pull-mode and device endpoints.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Configuration.Interfaces;
using QuaviZo.sources;

namespace TVTools.WebApi.Controllers
{
    /// <summary>
    /// The [controller] token resolves to the class name without its "Controller" suffix, so every
    /// action below is reached under api/Synchronization, for example POST
    /// api/Synchronization/pullmode.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class SynchronizationController : ControllerBase
    {
        /// <summary>
        /// The service that every action delegates its work to; the controller itself only
        /// validates input and maps results.
        /// </summary>
        private readonly ISynchronizationService _synchronizationService;
        private readonly ITVTStateManager _stateManager;
        private readonly ILogger<SynchronizationController> _logger;
        private readonly ITVToolsConfiguration _configuration;

        /// <summary>
        /// Each injected dependency is checked for null and throws ArgumentNullException, so a
        /// missing registration fails when the controller is constructed rather than partway
        /// through a request.
        /// </summary>
        public SynchronizationController(
            ISynchronizationService synchronizationService,
            ITVTStateManager stateManager,
            ILogger<SynchronizationController> logger,
            ITVToolsConfiguration configuration)
        {
            _synchronizationService = synchronizationService ?? throw new ArgumentNullException(nameof(synchronizationService));
            _stateManager = stateManager ?? throw new ArgumentNullException(nameof(stateManager));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        /// <summary>
        /// Only pullModeName is validated; scheduleLevels may be null or empty and is passed to the
        /// service unchanged. A false result from the service becomes 500, not 400, because the
        /// input has already passed validation.
        /// </summary>
        [HttpPost("pullmode")]
        public async Task<ActionResult<TVToolsResponse>> SetPullMode(
            [FromQuery] string pullModeName,
            [FromQuery] string scheduleLevels)
        {
            // Created outside the try block so the catch clause can still fill in its error field
            // and return it.
            TVToolsResponse response = new TVToolsResponse();

            try
            {
                // IsNullOrEmpty rejects null and "" but lets a whitespace-only name such as "  "
                // through to the service.
                if (string.IsNullOrEmpty(pullModeName))
                {
                    response.error = "Pull mode name cannot be empty";
                    return BadRequest(response);
                }

                _logger.LogInformation("Setting pull mode: {Name}, Levels: {Levels}",
                    pullModeName, scheduleLevels);

                bool success = await _synchronizationService.RegisterPullModeAsync(pullModeName, scheduleLevels);

                if (success)
                {
                    response.res = "Pull mode activated successfully";
                    return Ok(response);
                }
                else
                {
                    response.error = "Failed to activate pull mode";
                    return StatusCode(500, response);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error setting pull mode");
                response.error = "Error setting pull mode: " + e.Message;
                return StatusCode(500, response);
            }
        }

        /// <summary>
        /// sessionId is not range-checked here, unlike the status, master-group and tracking
        /// endpoints, so 0 or a negative value reaches the service; ip is not validated at all.
        /// </summary>
        [HttpPost("group/register")]
        public async Task<ActionResult<SyncGroupResponse>> RegisterSyncGroup(
            [FromQuery] string groupName,
            [FromQuery] string ip,
            [FromQuery] int sessionId)
        {
            SyncGroupResponse response = new SyncGroupResponse();

            try
            {
                if (string.IsNullOrEmpty(groupName))
                {
                    response.Error = "Group name cannot be empty";
                    return BadRequest(response);
                }

                _logger.LogInformation("Registering sync group: {Name}, SessionId: {SessionId}, IP: {IP}",
                    groupName, sessionId, ip);

                // The service returns the group's sync information as a string, and a null or
                // empty string is treated as a failed registration.
                string syncInfo = await _synchronizationService.RegisterSyncGroupAsync(groupName, ip, sessionId);

                // Success requires a non-empty string, so a registration that returns "" is
                // reported as a 500 error even though no exception occurred.
                if (!string.IsNullOrEmpty(syncInfo))
                {
                    response.SyncInfo = syncInfo;
                    return Ok(response);
                }
                else
                {
                    response.Error = "Failed to register sync group";
                    return StatusCode(500, response);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error registering sync group");
                response.Error = "Error registering sync group: " + e.Message;
                return StatusCode(500, response);
            }
        }

        /// <summary>
        /// groupName comes from the route segment; an empty or null lookup result becomes 404
        /// rather than 500, which keeps "unknown group" separate from exceptions.
        /// </summary>
        [HttpGet("group/{groupName}")]
        public async Task<ActionResult<SyncGroupResponse>> GetSyncGroup(string groupName)
        {
            SyncGroupResponse response = new SyncGroupResponse();

            try
            {
                if (string.IsNullOrEmpty(groupName))
                {
                    response.Error = "Group name cannot be empty";
                    return BadRequest(response);
                }

                _logger.LogInformation("Getting sync group info: {Name}", groupName);

                string syncInfo = await _synchronizationService.GetSyncInfoAsync(groupName);

                if (!string.IsNullOrEmpty(syncInfo))
                {
                    response.SyncInfo = syncInfo;
                    return Ok(response);
                }
                else
                {
                    response.Error = "Sync group not found";
                    return NotFound(response);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error getting sync group");
                response.Error = "Error getting sync group: " + e.Message;
                return StatusCode(500, response);
            }
        }

        /// <summary>
        /// Both values are required: for example, sessionId=0 or an empty message returns 400
        /// before the service is called.
        /// </summary>
        [HttpPost("status/update")]
        public async Task<ActionResult<TVToolsResponse>> UpdateSyncStatus(
            [FromQuery] int sessionId,
            [FromQuery] string message)
        {
            TVToolsResponse response = new TVToolsResponse();

            try
            {
                if (sessionId <= 0 || string.IsNullOrEmpty(message))
                {
                    response.error = "Invalid session ID or message";
                    return BadRequest(response);
                }

                _logger.LogInformation("Updating sync status: SessionId: {SessionId}", sessionId);

                bool success = await _synchronizationService.UpdateSyncStatusAsync(sessionId, message);

                if (success)
                {
                    response.res = "Sync status updated successfully";
                    return Ok(response);
                }
                else
                {
                    response.error = "Failed to update sync status";
                    return StatusCode(500, response);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error updating sync status");
                response.error = "Error updating sync status: " + e.Message;
                return StatusCode(500, response);
            }
        }

        /// <summary>
        /// Returns 200 whenever no exception occurs, so a caller can poll this endpoint and read
        /// ShouldNotify instead of checking the status code; only a non-positive sessionId gives
        /// 400.
        /// </summary>
        [HttpGet("pullmode/check/{sessionId}")]
        public async Task<ActionResult<PullModeResponse>> CheckPullModeNotification(int sessionId)
        {
            PullModeResponse response = new PullModeResponse();

            try
            {
                if (sessionId <= 0)
                {
                    response.Error = "Invalid session ID";
                    return BadRequest(response);
                }

                _logger.LogInformation("Checking pull mode notification: SessionId: {SessionId}", sessionId);

                (bool shouldNotify, string command) = await _synchronizationService.ShouldNotifySessionAsync(sessionId);

                // Notification needs both parts: a (true, "") result from the service is reported
                // as ShouldNotify=false with no command.
                if (shouldNotify && !string.IsNullOrEmpty(command))
                {
                    response.Command = command;
                    response.ShouldNotify = true;
                    return Ok(response);
                }
                else
                {
                    response.ShouldNotify = false;
                    return Ok(response);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error checking pull mode notification");
                response.Error = "Error checking pull mode notification: " + e.Message;
                return StatusCode(500, response);
            }
        }

        /// <summary>
        /// syncSettings arrives as a single raw query-string value and is handed to the service
        /// without parsing here; only an empty or missing value is rejected.
        /// </summary>
        [HttpPost("config/initialize")]
        public async Task<ActionResult<TVToolsResponse>> InitializeSyncConfiguration(
            [FromQuery] string syncSettings)
        {
            TVToolsResponse response = new TVToolsResponse();

            try
            {
                if (string.IsNullOrEmpty(syncSettings))
                {
                    response.error = "Sync settings cannot be empty";
                    return BadRequest(response);
                }

                _logger.LogInformation("Initializing sync configuration");

                bool success = await _synchronizationService.InitializeSyncConfigurationAsync(syncSettings);

                if (success)
                {
                    response.res = "Sync configuration initialized successfully";
                    return Ok(response);
                }
                else
                {
                    response.error = "Failed to initialize sync configuration";
                    return StatusCode(500, response);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error initializing sync configuration");
                response.error = "Error initializing sync configuration: " + e.Message;
                return StatusCode(500, response);
            }
        }

        /// <summary>
        /// isMaster defaults to false when the query omits it, so a device is added as a non-master
        /// member unless the caller sets isMaster=true.
        /// </summary>
        [HttpPost("mastergroup/add")]
        public async Task<ActionResult<TVToolsResponse>> AddDeviceToMasterGroup(
            [FromQuery] string groupName,
            [FromQuery] int sessionId,
            [FromQuery] bool isMaster = false)
        {
            TVToolsResponse response = new TVToolsResponse();

            try
            {
                // Both the group name and a positive session ID are required; either one failing
                // gives the same combined 400 message.
                if (string.IsNullOrEmpty(groupName) || sessionId <= 0)
                {
                    response.error = "Invalid group name or session ID";
                    return BadRequest(response);
                }

                _logger.LogInformation("Adding device to master group: Group: {Name}, SessionId: {SessionId}, IsMaster: {IsMaster}",
                    groupName, sessionId, isMaster);

                bool success = await _synchronizationService.AddDeviceToMasterSyncGroupAsync(groupName, sessionId, isMaster);

                if (success)
                {
                    response.res = "Device added to master group successfully";
                    return Ok(response);
                }
                else
                {
                    response.error = "Failed to add device to master group";
                    return StatusCode(500, response);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error adding device to master group");
                response.error = "Error adding device to master group: " + e.Message;
                return StatusCode(500, response);
            }
        }

        /// <summary>
        /// Levels must be 1 or greater; level=0 or any negative value returns 400 without calling
        /// the service.
        /// </summary>
        [HttpPost("schedulelevel/notify")]
        public async Task<ActionResult<TVToolsResponse>> NotifyScheduleLevel(
            [FromQuery] int level)
        {
            TVToolsResponse response = new TVToolsResponse();

            try
            {
                if (level <= 0)
                {
                    response.error = "Invalid schedule level";
                    return BadRequest(response);
                }

                _logger.LogInformation("Notifying schedule level: {Level}", level);

                bool success = await _synchronizationService.NotifyScheduleLevelAsync(level);

                if (success)
                {
                    response.res = "Schedule level notified successfully";
                    return Ok(response);
                }
                else
                {
                    response.error = "Failed to notify schedule level";
                    return StatusCode(500, response);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error notifying schedule level");
                response.error = "Error notifying schedule level: " + e.Message;
                return StatusCode(500, response);
            }
        }

        /// <summary>
        /// Unlike the other POST actions, a false result here is not an error: it still returns 200
        /// with only the res text set and error left empty.
        /// </summary>
        [HttpPost("tracking/process")]
        public async Task<ActionResult<TVToolsResponse>> ProcessSyncTracking(
            [FromQuery] int sessionId,
            [FromQuery] string message)
        {
            TVToolsResponse response = new TVToolsResponse();

            try
            {
                if (sessionId <= 0 || string.IsNullOrEmpty(message))
                {
                    response.error = "Invalid session ID or message";
                    return BadRequest(response);
                }

                _logger.LogInformation("Processing sync tracking: SessionId: {SessionId}", sessionId);

                // The boolean reports whether the message was handled as sync tracking, not
                // whether the call succeeded, which is why both branches below return 200.
                bool handled = await _synchronizationService.ProcessSynchronizationTracking(sessionId, message);

                if (handled)
                {
                    response.res = "Sync tracking processed successfully";
                    return Ok(response);
                }
                else
                {
                    response.res = "No sync tracking processed";
                    return Ok(response);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error processing sync tracking");
                response.error = "Error processing sync tracking: " + e.Message;
                return StatusCode(500, response);
            }
        }

        /// <summary>
        /// Only deviceId is validated; hasLicenseProblem is passed to the service as received and
        /// is also written to the log.
        /// </summary>
        [HttpPost("device/license")]
        public async Task<ActionResult<TVToolsResponse>> UpdateDeviceLicense(
            [FromQuery] int deviceId,
            [FromQuery] bool hasLicenseProblem)
        {
            TVToolsResponse response = new TVToolsResponse();

            try
            {
                if (deviceId <= 0)
                {
                    response.error = "Invalid device ID";
                    return BadRequest(response);
                }

                _logger.LogInformation("Updating device license status: DeviceId: {DeviceId}, HasProblem: {HasProblem}",
                    deviceId, hasLicenseProblem);

                bool success = await _synchronizationService.UpdateDeviceLicenseStatusAsync(deviceId, hasLicenseProblem);

                if (success)
                {
                    response.res = "Device license status updated successfully";
                    return Ok(response);
                }
                else
                {
                    response.error = "Failed to update device license status";
                    return StatusCode(500, response);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error updating device license status");
                response.error = "Error updating device license status: " + e.Message;
                return StatusCode(500, response);
            }
        }

        /// <summary>
        /// A null DeviceInfo from the service is reported as 404, while a non-positive deviceId
        /// gives 400 before any lookup.
        /// </summary>
        [HttpGet("device/{deviceId}")]
        public async Task<ActionResult<DeviceInfoResponse>> GetDeviceInfo(int deviceId)
        {
            DeviceInfoResponse response = new DeviceInfoResponse();

            try
            {
                if (deviceId <= 0)
                {
                    response.Error = "Invalid device ID";
                    return BadRequest(response);
                }

                _logger.LogInformation("Getting device info: DeviceId: {DeviceId}", deviceId);

                DeviceInfo deviceInfo = await _synchronizationService.GetDeviceInfoAsync(deviceId);

                if (deviceInfo != null)
                {
                    response.DeviceInfo = deviceInfo;
                    return Ok(response);
                }
                else
                {
                    response.Error = "Device not found";
                    return NotFound(response);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error getting device info");
                response.Error = "Error getting device info: " + e.Message;
                return StatusCode(500, response);
            }
        }
    }

    /// <summary>
    /// Response body for the sync-group endpoints; each path through RegisterSyncGroup and
    /// GetSyncGroup sets exactly one of SyncInfo or Error.
    /// </summary>
    public class SyncGroupResponse
    {
        public string SyncInfo { get; set; }
        public string Error { get; set; }
    }

    /// <summary>
    /// ShouldNotify keeps its default of false on the 400 and 500 paths, so only a successful check
    /// that has a non-empty command reports true.
    /// </summary>
    public class PullModeResponse
    {
        public bool ShouldNotify { get; set; }
        public string Command { get; set; }
        public string Error { get; set; }
    }

    /// <summary>
    /// Wraps the DeviceInfo returned by the service; DeviceInfo stays null whenever Error is set.
    /// </summary>
    public class DeviceInfoResponse
    {
        public DeviceInfo DeviceInfo { get; set; }
        public string Error { get; set; }
    }
}
