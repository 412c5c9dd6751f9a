using QuaviZo.sources;

namespace NorraRia.Datas.Common.Services.Interfaces
{
    /// <summary>
    /// Player sessions (StartSession, sendState1-3, StopSession).
    /// </summary>
    public interface ISessionService
    {
        /// <summary>
        /// deviceName is optional; it defaults to an empty string, not null.
        /// </summary>
        Task<bool> StartSessionAsync(int sessionID, int deviceType, int companyID, string deviceName = "");
        Task<bool> StopSessionAsync(int sessionID);
        Task<bool> SessionExistsAsync(int sessionID);
        Task<ClientState> GetSessionStateAsync(int sessionID);
        /// <summary>
        /// Takes the state as a string, while GetSessionStateAsync returns a ClientState.
        /// </summary>
        Task UpdateSessionStateAsync(int sessionID, string state);
        Task UpdateSessionLevelAsync(int sessionID, int level);
        Task UpdateSessionNotificationStatusAsync(int sessionID, int averti);
        Task UpdateSessionRoomIdAsync(int sessionID, int roomID);
        Task UpdateLastActivityDateAsync(int sessionID);
        Task<string> GetSessionCommandAsync(int sessionID);
        Task ClearSessionCommandAsync(int sessionID);
    }
}
