using QuaviZo.sources;

namespace NorraRia.Datas.Common.Services.Interfaces
{
    /// <summary>
    /// What the back end keeps in memory between requests: sessions, synchronization groups,
    /// pull mode, licences, PPC states.
    /// </summary>
    public interface ITVTStateManager
    {
        Dictionary<int, ClientState> GetAllSessions();
        void UpdateSessionCommand(int sessionID, string command);
        void NotifyScheduleLevel(int level);
        List<TVTServiceLicence> GetLicenses();
        void SetLicenses(List<TVTServiceLicence> licenses);
        DateTime GetLicensesDate();
        void SetLicensesDate(DateTime date);
        bool SyncGroupExists(string name);
        ClientSynchroHead GetSyncGroup(string name);
        void AddOrUpdateSyncGroup(string name, ClientSynchroHead group);
        synchroInfoMaster GetSyncMaster();
        void SetSyncMaster(synchroInfoMaster master);
        string GetSynchroPullModeName();
        DateTime GetSynchroPullModeDate();
        void SetSynchroPullMode(string name);
        bool PPCStateExists(int sessionID);
        void RemovePPCState(int sessionID);
        MasterDBVersion GetMasterDBVersion(int versionId);
        bool ShouldUpdateMasterId(int sessionID);
    }

    /// <summary>
    /// A row of MasterDBVersions: how many times a master database changed and its current value.
    /// </summary>
    public class MasterDBVersion
    {
        public int count;
        public int cur;
    }

    public enum CryptoMode
    {
        Legacy,
        LegacyOutputModern,
        ModernFallbackLegacy,
        Modern
    }

    public enum WarningState
    {
        none = 0,
        warned = 1,
        asked = 2
    }
}
