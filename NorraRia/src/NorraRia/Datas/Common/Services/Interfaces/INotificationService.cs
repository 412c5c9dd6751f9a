using NorraRia.Datas.Configuration.Interfaces;
using QuaviZo.sources;
using NorraRia.Datas.Common.Services.Implementations;

namespace NorraRia.Datas.Common.Services.Interfaces
{
    /// <summary>
    /// Taken from the public members of NotificationService.
    /// </summary>
    public interface INotificationService
    {
        Task SendGeneralCommandAsync(string command);
        Task SendBookingNotificationsAsync(string listIDs);
        Task<bool> SendEmailNotificationAsync(string emails, string subject, string body, bool isHtml);
        Task NotifyScheduleLevelAsync(int level);
        /// <summary>
        /// deleteMessage defaults to false when omitted.
        /// </summary>
        Task SaveMessageAcknowledgementAsync(int deviceId, int messageNumber, int answer, bool deleteMessage = false);
        Task<bool> SavePollDataAsync(string pollData);
        /// <summary>
        /// The only synchronous member: the path is returned directly, not as a Task.
        /// </summary>
        string GetIPTVMessagePath(int deviceId);
    }
}
