namespace NorraRia.Datas.Common.Services.Interfaces
{
    /// <summary>
    /// Commands a remote control (PPC) sends to the players' sessions.
    /// </summary>
    public interface IPPCCommandService
    {
        Task<bool> SendCommandAsync(int sessionIDPPC, string message, int sessionID);
        Task<int> StartCommandSessionAsync(int sessionPPC, int[] sessionIDs, string message);
    }
}
