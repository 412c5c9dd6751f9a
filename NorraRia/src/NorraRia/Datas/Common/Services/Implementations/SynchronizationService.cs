/*
 * Tracks groups of client sessions that play media in step, along with the pull-mode signal sent
 * to them. The class keeps no mutable state of its own: groups, the master record and the
 * pull-mode name and date all live in the injected state manager. Sessions join named
 * ClientSynchro groups through RegisterSyncGroupAsync, while a separate master record of
 * synchroInfo groups is built by InitializeSyncConfigurationAsync or
 * AddDeviceToMasterSyncGroupAsync. Device reports passed to UpdateSyncStatusAsync or
 * ProcessSynchronizationTracking stamp the reporting device's file and time, then run a
 * consistency check that can log an alarm after repeated mismatches. Pull mode is set by name
 * through RegisterPullModeAsync and read by ShouldNotifySessionAsync, which decides per session
 * whether to hand back a command, and the remaining methods read or update device records through
 * the repository.
 */
using QuaviZo.sources;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.DatabasesDevices.Interfaces;
using NorraRia.Models.Devices;

namespace NorraRia.Datas.Common.Services.Implementations
{
    public class SynchronizationService : ISynchronizationService
    {
        /// <summary>
        /// Holds the sync groups, the master record and the pull-mode name and date, and every
        /// method here reads and writes them through this object rather than through fields of its
        /// own.
        /// </summary>
        private readonly ITVTStateManager _stateManager;
        private readonly ILogger<SynchronizationService> _logger;
        /// <summary>
        /// Used only by ShouldNotifySessionAsync, to read a session's level and warning state and
        /// to move a warned session to the asked state.
        /// </summary>
        private readonly ISessionService _sessionService;
        /// <summary>
        /// Source of the Device records used by the level, info and license methods at the end of
        /// the class.
        /// </summary>
        private readonly IDeviceRepository _deviceRepository;
        /// <summary>
        /// Prefix of the command returned by ShouldNotifySessionAsync, which appends the current
        /// pull-mode name straight after it with no separator added.
        /// </summary>
        private const string PullModeCommand = "1!98000000!200¤";

        public SynchronizationService(
            ITVTStateManager stateManager,
            ILogger<SynchronizationService> logger,
            ISessionService sessionService,
            IDeviceRepository deviceRepository)
        {
            // Every dependency is required, so a missing registration fails at construction rather
            // than at first use.
            _stateManager = stateManager ?? throw new ArgumentNullException(nameof(stateManager));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _sessionService = sessionService ?? throw new ArgumentNullException(nameof(sessionService));
            _deviceRepository = deviceRepository ?? throw new ArgumentNullException(nameof(deviceRepository));
        }

        /// <summary>
        /// Registers a new synchronization group in the system
        /// </summary>
        public async Task<string> RegisterSyncGroupAsync(string name, string ips, int sessionId)
        {
            // A null or empty name is rejected before any lookup, and the empty string returned
            // here is the same value callers get on any failure, so an empty result cannot tell a
            // bad name from an error.
            if (string.IsNullOrEmpty(name))
            {
                _logger.LogWarning("Cannot register sync group with empty name for session {SessionId}", sessionId);
                return string.Empty;
            }

            _logger.LogInformation("Registering sync group '{Name}' for session {SessionId}", name, sessionId);

            try
            {
                // Check if group exists
                bool groupExists = _stateManager.SyncGroupExists(name);
                bool masterIsFirst = false;

                // The first session to register a name becomes its master, and every later session
                // joins the existing group as a non-master.
                if (!groupExists)
                {
                    // Create new group with this session as master
                    ClientSynchroHead newGroup = new ClientSynchroHead
                    {
                        GroupName = name
                    };

                    // LastRequestTime starts at the registration moment, and ip keeps whatever
                    // text the caller passed, unchecked.
                    ClientSynchro newClient = new ClientSynchro
                    {
                        Id = sessionId,
                        IsMaster = true,
                        LastRequestTime = DateTime.Now,
                        ip = ips
                    };

                    newGroup.diffs.Add(newClient);
                    // The list string is rebuilt after the member is added, so the returned value
                    // already includes this session.
                    newGroup.refaitListSynchro();

                    // Stored under its name so that later SyncGroupExists and GetSyncGroup calls
                    // for the same name find this group.
                    _stateManager.AddOrUpdateSyncGroup(name, newGroup);

                    await Task.CompletedTask;
                    return newGroup.listSynchro;
                }
                else
                {
                    // Group exists, add session if not already there
                    masterIsFirst = true;

                    if (masterIsFirst)
                    {
                        ClientSynchroHead group = _stateManager.GetSyncGroup(name);

                        // Registering the same session twice adds no duplicate entry: the call
                        // only refreshes the list string and returns it.
                        if (!group.isIDInList(sessionId))
                        {
                            ClientSynchro newClient = new ClientSynchro
                            {
                                Id = sessionId,
                                IsMaster = false,
                                LastRequestTime = DateTime.Now,
                                ip = ips
                            };

                            group.diffs.Add(newClient);
                            group.refaitListSynchro();
                            return group.listSynchro;
                        }
                        else
                        {
                            group.refaitListSynchro();
                            return group.listSynchro;
                        }
                    }

                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and turned into an empty string, so callers see the same
                // result as for a blank name.
                _logger.LogError(ex, "Error registering sync group '{Name}' for session {SessionId}", name, sessionId);
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets synchronization information for a group
        /// </summary>
        public async Task<string> GetSyncInfoAsync(string name)
        {
            // A blank name and an unknown group both produce a warning and an empty string instead
            // of an exception.
            if (string.IsNullOrEmpty(name))
            {
                _logger.LogWarning("Cannot get sync info for empty group name");
                return string.Empty;
            }

            try
            {
                if (!_stateManager.SyncGroupExists(name))
                {
                    _logger.LogWarning("Sync group '{Name}' not found", name);
                    return string.Empty;
                }

                ClientSynchroHead group = _stateManager.GetSyncGroup(name);
                // The list string is rebuilt on each read, so it reflects members added since the
                // last registration call.
                group.refaitListSynchro();

                await Task.CompletedTask;
                return group.listSynchro;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting sync info for group '{Name}'", name);
                return string.Empty;
            }
        }

        /// <summary>
        /// Updates the synchronization status for a session
        /// </summary>
        public async Task<bool> UpdateSyncStatusAsync(int sessionId, string message)
        {
            try
            {
                // Get the master synchronization configuration
                synchroInfoMaster master = _stateManager.GetSyncMaster();

                if (master == null)
                {
                    _logger.LogWarning("Cannot update sync status: sync master is null");
                    return false;
                }

                // Only messages holding at least one '¤' separator are parsed, and anything else
                // is ignored without touching the groups.
                if (string.IsNullOrEmpty(message) || !message.Contains("¤"))
                {
                    return false;
                }

                // Search through all synchronization groups
                foreach (synchroInfo synchro in master.syncl)
                {
                    // Find the device in this group
                    for (int i = 0; i < synchro.sol.Count; i++)
                    {
                        // Only the first group holding this session is examined, because the
                        // method returns from inside this block whatever the parse outcome, so a
                        // session listed in several groups updates just one of them.
                        if (synchro.sol[i].ids == sessionId)
                        {
                            // Extract file path from message
                            string[] parts = message.Split('¤'); // Fichier

                            // The message needs at least four '¤'-separated fields, and the fourth
                            // one carries the file path.
                            if (parts.Length > 3)
                            {
                                string filePart = parts[3];

                                // Process file path (remove directory part and extension)
                                int lastBackslash = filePart.LastIndexOf('\\');

                                // For a fourth field of C:\media\clip_01.mp4, the name after the
                                // last backslash is clip_01.mp4, and cutting at its last
                                // underscore leaves clip, which is the value stored; a path
                                // without a backslash, or a name without an underscore, is
                                // rejected.
                                if (lastBackslash != -1)
                                {
                                    filePart = filePart.Substring(lastBackslash + 1);

                                    int lastUnderscore = filePart.LastIndexOf('_');

                                    if (lastUnderscore != -1)
                                    {
                                        filePart = filePart.Substring(0, lastUnderscore);

                                        // Update the device record
                                        synchro.sol[i].file = filePart;
                                        // The timestamp records when this device last reported,
                                        // which the consistency check uses to judge how stale a
                                        // mismatch is.
                                        synchro.sol[i].dts = DateTime.Now;

                                        // Check for synchronization issues
                                        await CheckSyncConsistencyAsync(synchro);
                                        // The check runs before this return, so the group's
                                        // mismatch counter is updated with each accepted report.
                                        return true;
                                    }
                                }
                            }

                            // A matching session whose message cannot be parsed ends the search
                            // here with false, and no other group is tried.
                            return false;
                        }
                    }
                }

                await Task.CompletedTask;
                // Reached only when no group in the master lists the session.
                return false;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating sync status for session {SessionId}", sessionId);
                return false;
            }
        }

        /// <summary>
        /// Checks synchronization consistency in a group
        /// </summary>
        private async Task CheckSyncConsistencyAsync(synchroInfo si)
        {
            try
            {
                // A group of zero or one device has nothing to compare, and its counter is left
                // unchanged.
                if (si.sol.Count > 1)
                {
                    // Check if all devices are playing the same file
                    string base_file = si.sol[0].file;
                    // Device 0's file is the reference, and every other device is compared with it
                    // without regard to case.
                    bool hasSyncIssue = false;

                    for (int i = 1; i < si.sol.Count; i++)
                    {
                        // Only the first device whose file differs is looked at, since both paths
                        // inside this branch leave the loop.
                        if (string.Compare(base_file, si.sol[i].file, StringComparison.OrdinalIgnoreCase) != 0)
                        {
                            // Check if time difference exceeds threshold
                            TimeSpan diff = DateTime.Now.Subtract(si.sol[i].dts);

                            // A mismatch counts as an issue only when the differing device's own
                            // last report is more than 10 seconds old; for example, a device that
                            // reported a new file 4 seconds ago is treated as still catching up,
                            // and the counter resets.
                            if (diff.TotalSeconds > 10)
                            {
                                _logger.LogWarning("Synchronization inconsistency detected in group '{Name}': time difference > 10s",
                                    si.name);

                                _logger.LogWarning("File[{Index}]={File}, time={Time}, difference with file[0]={FirstFile}",
                                    i, si.sol[i].file, si.sol[i].dts.ToShortTimeString(), base_file);

                                hasSyncIssue = true;
                                break;
                            }

                            // A fresh mismatch leaves hasSyncIssue false, which resets the counter
                            // below just as full agreement does.
                            break;
                        }
                    }

                    if (hasSyncIssue)
                    {
                        // Count consecutive inconsistencies
                        si.fois = si.fois + 1;
                        // fois counts consecutive checks that found an issue, going 1, 2, then 3
                        // from 0. The third is the first value above 2 and raises the alarm, and
                        // later issues raise it again at 4, 5 and so on until a clean check resets
                        // the count.
                        _logger.LogWarning("Sync inconsistency count for group '{Name}': {Count}", si.name, si.fois);

                        // If too many consecutive issues, trigger alarm
                        if (si.fois > 2)
                        {
                            await TriggerSyncAlarmAsync(si);
                        }
                    }
                    else
                    {
                        // Reset counter if no issues found
                        si.fois = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged here, so a failed check never changes the result the
                // calling method returns.
                _logger.LogError(ex, "Error checking sync consistency for group '{Name}'", si.name);
            }
        }

        /// <summary>
        /// Triggers an alarm for synchronization issues
        /// </summary>
        private async Task TriggerSyncAlarmAsync(synchroInfo si)
        {
            // The alarm takes the form of warning log entries only: this announcement, then one
            // entry with the per-device listing built below.
            _logger.LogWarning("Triggering sync alarm for group '{Name}'", si.name);

            try
            {
                // Prepare detailed information about the sync issue
                string message = "Groupe de synchro: " + si.name + "\r\n";

                // Each line gives a device's index, last file and report time in the group's
                // order, so file[0] is the reference the check compared against.
                for (int i = 0; i < si.sol.Count; i++)
                {
                    message += $"file[{i}]={si.sol[i].file} date={si.sol[i].dts.ToShortTimeString()}\r\n";
                }

                _logger.LogWarning("Sync alarm: {Message}", message);

                await Task.CompletedTask;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error triggering sync alarm for group '{Name}'", si.name);
            }
        }

        /// <summary>
        /// Registers a new synchronization pull mode for sessions
        /// </summary>
        public async Task<bool> RegisterPullModeAsync(string name, string scheduleLevels)
        {
            try
            {
                // The name is stored even when null or empty, and both IsPullModeActiveAsync and
                // ShouldNotifySessionAsync treat an empty stored name as no pull mode.
                _logger.LogInformation("Registering pull mode '{Name}' for schedule levels '{Levels}'",
                    name, scheduleLevels);

                // Set the global pull mode name
                _stateManager.SetSynchroPullMode(name);

                // Parse and set schedule levels to be refreshed
                if (!string.IsNullOrEmpty(scheduleLevels))
                {
                    _logger.LogInformation("Schedule levels to notify: {Levels}", scheduleLevels);
                    // For a level list of 1,0,x,3, levels 1 and 3 are notified, while 0 and the
                    // non-numeric entry are skipped; negative numbers pass this test, unlike in
                    // NotifyScheduleLevelAsync.
                    string[] ifrInfotvts = scheduleLevels.Split(',');

                    if (ifrInfotvts.Length > 0)
                    {
                        foreach (string tempLevel in ifrInfotvts)
                        {
                            if (int.TryParse(tempLevel, out int level) && level != 0)
                            {
                                _stateManager.NotifyScheduleLevel(level);
                            }
                        }
                    }
                }

                await Task.CompletedTask;
                // True means the name was stored, not that any level was notified.
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error registering pull mode '{Name}'", name);
                return false;
            }
        }

        /// <summary>
        /// Checks if pull mode is currently active
        /// </summary>
        public async Task<bool> IsPullModeActiveAsync()
        {
            // Pull mode counts as active when a name is set and its date is under five minutes
            // old; with a date of 10:00, a call at 10:04:59 returns true and one at 10:05:00
            // returns false.
            string pullModeName = _stateManager.GetSynchroPullModeName();
            bool isActive = !string.IsNullOrEmpty(pullModeName);

            if (isActive)
            {
                // Check if the pull mode is still valid by comparing timestamp
                DateTime pullModeDate = _stateManager.GetSynchroPullModeDate();
                isActive = (DateTime.Now - pullModeDate).TotalMinutes < 5; // 5 minutes validity
            }

            await Task.CompletedTask;
            return isActive;
        }

        /// <summary>
        /// Determines if a session should be notified about pull mode
        /// </summary>
        public async Task<(bool ShouldNotify, string Command)> ShouldNotifySessionAsync(int sessionId)
        {
            try
            {
                // Get session state
                ClientState? state = await _sessionService.GetSessionStateAsync(sessionId);

                // Every false result comes with a null command, so callers should read Command
                // only when ShouldNotify is true.
                if (state == null)
                {
                    return (false, null);
                }

                string pullModeName = _stateManager.GetSynchroPullModeName();

                // Without a pull-mode name, no session is notified, whatever its level or warning
                // state.
                if (string.IsNullOrEmpty(pullModeName))
                {
                    return (false, null);
                }

                bool doitSynchro = false;

                // Check if level 0 or notification requested
                if (state.level != 0)
                {
                    // A session at a non-zero level in the warned state is moved to asked and
                    // notified at once, with no time-window check.
                    if (state.averti == (int)WarningState.warned)
                    {
                        await _sessionService.UpdateSessionNotificationStatusAsync(sessionId, (int)WarningState.asked);
                        doitSynchro = true;
                        _logger.LogInformation("Session {SessionId} will be notified for pull mode", sessionId);
                    }
                    else
                    {
                        // Get actual configuration for comparison
                        string ipat = await GetSynchroAllConfigAsync();

                        // Outside the warned state, a non-zero-level session also needs a
                        // non-empty configuration string before the time window is checked.
                        if (!string.IsNullOrEmpty(ipat))
                        {
                            // Check if pull mode is still valid
                            DateTime pullModeDate = _stateManager.GetSynchroPullModeDate();
                            TimeSpan timeDiff = DateTime.Now - pullModeDate;

                            // Both bounds are exclusive: with the date set at 10:00:00, calls at
                            // 10:00:01 or at exactly 10:05:00 give no notice, while one at
                            // 10:02:30 does.
                            if (timeDiff.TotalSeconds > 2 && timeDiff.TotalSeconds < 300)
                            {
                                doitSynchro = true;
                            }
                        }
                    }
                }
                else
                {
                    // Level 0 devices always get pull mode notifications if it's valid
                    DateTime pullModeDate = _stateManager.GetSynchroPullModeDate();
                    // Level 0 sessions skip both the warning state and the configuration check, so
                    // the time window alone decides for them.
                    TimeSpan timeDiff = DateTime.Now - pullModeDate;

                    if (timeDiff.TotalSeconds > 2 && timeDiff.TotalSeconds < 300)
                    {
                        doitSynchro = true;
                    }
                }

                if (doitSynchro)
                {
                    _logger.LogInformation("Pull mode notification will be sent to session {SessionId}", sessionId);
                    return (true, PullModeCommand + pullModeName);
                }

                return (false, null);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error checking if session {SessionId} should be notified", sessionId);
                return (false, null);
            }
        }

        /// <summary>
        /// Gets current synchronization configuration
        /// </summary>
        private async Task<string> GetSynchroAllConfigAsync()
        {
            await Task.CompletedTask;
            return "";
        }

        /// <summary>
        /// Adds a device to the master synchronization group
        /// </summary>
        public async Task<bool> AddDeviceToMasterSyncGroupAsync(string groupName, int sessionId, bool isMaster)
        {
            try
            {
                // Without a master record nothing can be added, and the call returns false rather
                // than creating one.
                synchroInfoMaster master = _stateManager.GetSyncMaster();

                if (master == null)
                {
                    _logger.LogWarning("Cannot add device: sync master is null");
                    return false;
                }

                // Find the group
                synchroInfo? targetGroup = null;

                // Group names match with ordinal, case-sensitive equality, so Lobby and lobby
                // become separate groups.
                foreach (synchroInfo synchro in master.syncl)
                {
                    if (synchro.name == groupName)
                    {
                        targetGroup = synchro;
                        break;
                    }
                }

                // An unknown name creates an empty group and appends it to the master list, so
                // this one call both creates and fills a group.
                if (targetGroup == null)
                {
                    // Create new group if it doesn't exist
                    targetGroup = new synchroInfo
                    {
                        name = groupName
                    };

                    master.syncl.Add(targetGroup);
                }

                // Check if device is already in the group
                bool deviceExists = false;

                // A session already in the group is left as it is, keeping its file and timestamp,
                // and no duplicate entry is added.
                foreach (synchroInfoOne device in targetGroup.sol)
                {
                    if (device.ids == sessionId)
                    {
                        deviceExists = true;
                        break;
                    }
                }

                // A new device gets only an id and the current time, and no file value is set here
                // before its first report.
                if (!deviceExists)
                {
                    // Add device to group
                    synchroInfoOne newDevice = new synchroInfoOne
                    {
                        ids = sessionId,
                        dts = DateTime.Now
                    };

                    targetGroup.sol.Add(newDevice);
                }

                // The master is written back after every successful lookup, including when the
                // device was already present.
                _stateManager.SetSyncMaster(master);

                await Task.CompletedTask;
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error adding device {SessionId} to master sync group '{Name}'", sessionId, groupName);
                return false;
            }
        }

        /// <summary>
        /// Initializes the synchronization configuration from database
        /// </summary>
        public async Task<bool> InitializeSyncConfigurationAsync(string syncSettings)
        {
            try
            {
                if (string.IsNullOrEmpty(syncSettings))
                {
                    _logger.LogWarning("Cannot initialize sync configuration: settings are empty");
                    return false;
                }

                _logger.LogInformation("Initializing sync configuration");

                // A fresh master replaces any earlier one entirely, so groups not named in the
                // settings are dropped.
                synchroInfoMaster master = new synchroInfoMaster();

                // Parse settings format: "groupName,id1,id2,id3¤groupName2,id4,id5"
                string[] syncGroups = syncSettings.Split('¤');

                // Empty segments, such as the one after a trailing '¤', are skipped.
                foreach (string syncGroup in syncGroups)
                {
                    if (string.IsNullOrEmpty(syncGroup))
                        continue;

                    string[] groupParts = syncGroup.Split(',');

                    // A segment needs a name and at least two more entries: lobby,4,7 gives group
                    // lobby with devices 4 and 7, while hall,9 has only two parts and is ignored.
                    if (groupParts.Length >= 3)
                    {
                        synchroInfo info = new synchroInfo
                        {
                            name = groupParts[0]
                        };

                        // Extract device IDs
                        for (int i = 1; i < groupParts.Length; i++)
                        {
                            // Zero and non-numeric ids are dropped, but duplicates are kept, so
                            // lobby,4,4 yields two entries for device 4.
                            if (int.TryParse(groupParts[i], out int id) && id != 0)
                            {
                                synchroInfoOne device = new synchroInfoOne
                                {
                                    ids = id,
                                    dts = DateTime.Now
                                };

                                info.sol.Add(device);
                            }
                        }

                        // A group whose entries all fail to parse, such as a,0,x, is left out of
                        // the master.
                        if (info.sol.Count > 0)
                        {
                            master.syncl.Add(info);
                        }
                    }
                }

                // The master is stored even if no group survived, which replaces any previous
                // configuration with an empty one.
                _stateManager.SetSyncMaster(master);

                await Task.CompletedTask;
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error initializing sync configuration");
                return false;
            }
        }

        /// <summary>
        /// Gets information about a specific synchronization group
        /// </summary>
        public async Task<SyncGroupInfo> GetSyncGroupInfoAsync(string groupName)
        {
            try
            {
                // Null, not an exception, signals a blank name, an unknown group or an error, so
                // callers must check the result.
                if (string.IsNullOrEmpty(groupName))
                {
                    _logger.LogWarning("Cannot get sync group info: group name is empty");
                    return null;
                }

                if (!_stateManager.SyncGroupExists(groupName))
                {
                    _logger.LogWarning("Sync group '{Name}' not found", groupName);
                    return null;
                }

                ClientSynchroHead group = _stateManager.GetSyncGroup(groupName);

                // IsMaster is false for every result, and Members lists each session id in the
                // group's stored order, including the master added when the group was created.
                SyncGroupInfo info = new SyncGroupInfo
                {
                    GroupName = groupName,
                    IsMaster = false,
                    Members = new List<int>()
                };

                foreach (ClientSynchro diff in group.diffs)
                {
                    info.Members.Add(diff.Id);
                }

                await Task.CompletedTask;
                return info;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting sync group info for '{Name}'", groupName);
                return null;
            }
        }

        /// <summary>
        /// Notifies that a schedule level needs recalculation
        /// </summary>
        public async Task<bool> NotifyScheduleLevelAsync(int scheduleLevel)
        {
            try
            {
                // Zero and negative levels are refused here, whereas the level list in
                // RegisterPullModeAsync lets negatives through.
                if (scheduleLevel <= 0)
                {
                    _logger.LogWarning("Cannot notify invalid schedule level: {Level}", scheduleLevel);
                    return false;
                }

                _logger.LogInformation("Notifying schedule level {Level}", scheduleLevel);

                _stateManager.NotifyScheduleLevel(scheduleLevel);

                await Task.CompletedTask;
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error notifying schedule level {Level}", scheduleLevel);
                return false;
            }
        }

        /// <summary>
        /// Processes synchronization tracking based on device reports
        /// </summary>
        public async Task<bool> ProcessSynchronizationTracking(int sessionId, string message)
        {
            try
            {
                // Get the master synchronization configuration
                synchroInfoMaster master = _stateManager.GetSyncMaster();

                // A missing master, a missing group list or an empty one all return false before
                // any search.
                if (master == null || master.syncl == null || master.syncl.Count == 0)
                {
                    return false;
                }

                // Search for the device in all synchronization groups
                bool deviceProcessed = false;

                // Unlike UpdateSyncStatusAsync, a null or separator-free message does not end the
                // call early: the session is still looked up, and the result is simply false.
                foreach (synchroInfo synchro in master.syncl)
                {
                    bool deviceFound = false;

                    for (int i = 0; i < synchro.sol.Count; i++)
                    {
                        if (synchro.sol[i].ids == sessionId)
                        {
                            // Once the session is found in a group, both loops stop, so only the
                            // first group listing it is updated.
                            deviceFound = true;

                            // Update the device's sync status if message contains file information
                            if (!string.IsNullOrEmpty(message) && message.Contains("¤"))
                            {
                                // As in UpdateSyncStatusAsync, the fourth '¤' field must hold a
                                // path with a backslash and an underscore in the file name, or the
                                // device record is left unchanged.
                                string[] parts = message.Split('¤');
                                if (parts.Length > 3)
                                {
                                    // Extract file from message
                                    string filePart = parts[3];
                                    int lastBackslash = filePart.LastIndexOf('\\');

                                    if (lastBackslash != -1)
                                    {
                                        filePart = filePart.Substring(lastBackslash + 1);
                                        int lastUnderscore = filePart.LastIndexOf('_');

                                        if (lastUnderscore != -1)
                                        {
                                            filePart = filePart.Substring(0, lastUnderscore);

                                            // Update device sync record
                                            synchro.sol[i].file = filePart;
                                            synchro.sol[i].dts = DateTime.Now;

                                            // Check for synchronization issues
                                            await CheckSyncConsistencyAsync(synchro);
                                            deviceProcessed = true;
                                        }
                                    }
                                }
                            }

                            break;
                        }
                    }

                    if (deviceFound)
                    {
                        break;
                    }
                }

                // True only when a record was updated and checked, while an unknown session and an
                // unparseable message both give false.
                return deviceProcessed;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error processing synchronization tracking for session {SessionId}", sessionId);
                return false;
            }
        }

        /// <summary>
        /// Gets device level from database
        /// </summary>
        public async Task<int> GetDeviceLevelAsync(int deviceId)
        {
            try
            {
                // En utilisant le repository pour obtenir l'appareil
                Device? device = await _deviceRepository.GetByIdAsync(deviceId);

                // A missing device and a lookup error both return 0, which callers cannot tell
                // apart from a device whose level really is 0.
                if (device == null)
                {
                    _logger.LogWarning("Device {DeviceId} not found", deviceId);
                    return 0;
                }

                return device.Level;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting device level for {DeviceId}", deviceId);
                return 0;
            }
        }

        /// <summary>
        /// Copies only Id, Name and Level from the stored device, and returns null when the device
        /// is missing or the lookup throws.
        /// </summary>
        public async Task<DeviceInfo> GetDeviceInfoAsync(int deviceId)
        {
            try
            {
                // Use IDeviceRepository to get device info
                Device? device = await _deviceRepository.GetByIdAsync(deviceId);

                if (device == null)
                {
                    _logger.LogWarning("Device {DeviceId} not found", deviceId);
                    return null;
                }

                // Create and return DeviceInfo
                return new DeviceInfo
                {
                    Id = device.Id,
                    Name = device.Name,
                    Level = device.Level
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting device info for {DeviceId}", deviceId);
                return null;
            }
        }

        /// <summary>
        /// Keeps a LicenseProblem token in the device's CustomField6 text, where tokens are joined
        /// by semicolons, then saves the device through the repository.
        /// </summary>
        public async Task<bool> UpdateDeviceLicenseStatusAsync(int deviceId, bool hasLicenseProblem)
        {
            try
            {
                // Get the device
                Device? device = await _deviceRepository.GetByIdAsync(deviceId);

                if (device == null)
                {
                    _logger.LogWarning("Device {DeviceId} not found", deviceId);
                    return false;
                }

                // Set license problem status in CustomField6
                string currentStatus = device.CustomField6 ?? "";

                // Add or remove the license problem flag in the custom field
                if (hasLicenseProblem)
                {
                    // Adding is skipped when the text already appears, so repeated calls do not
                    // stack tokens; an empty field becomes LicenseProblem, and A becomes
                    // A;LicenseProblem.
                    if (!currentStatus.Contains("LicenseProblem"))
                    {
                        currentStatus = string.IsNullOrEmpty(currentStatus) ? "LicenseProblem" : currentStatus + ";LicenseProblem";
                    }
                }
                else
                {
                    // Removal drops every occurrence, then collapses a doubled separator and trims
                    // edge ones: A;LicenseProblem;B gives A;;B and then A;B, and LicenseProblem;A
                    // gives ;A and then A.
                    currentStatus = currentStatus.Replace("LicenseProblem", "").Replace(";;", ";").Trim(';');
                }

                // Update the device
                device.CustomField6 = currentStatus;
                // The device is saved even when clearing a flag that was never set, and the method
                // returns the repository's own success value.
                bool result = await _deviceRepository.UpdateAsync(device);

                if (result)
                {
                    _logger.LogInformation("License status updated for device {DeviceId}: {HasProblem}",
                        deviceId, hasLicenseProblem);
                }
                else
                {
                    _logger.LogWarning("Failed to update license status for device {DeviceId}", deviceId);
                }

                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating device license status for {DeviceId}", deviceId);
                return false;
            }
        }
    }
}
