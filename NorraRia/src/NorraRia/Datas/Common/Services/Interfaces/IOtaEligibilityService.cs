namespace NorraRia.Datas.Common.Services.Interfaces
{
    /// <summary>
    /// Refreshes the eligibility columns of Computers (IsOtaEligible, CanIncludeInReports, CanSendAlarms)
    /// before devices are offered to a deployment ring. Named by ComputerRepository only: nothing in the
    /// repository implements it.
    /// </summary>
    public interface IOtaEligibilityService
    {
        Task<OtaEligibilityUpdateResult> UpdateEligibilityColumnsAsync();
    }

    /// <summary>
    /// What an eligibility refresh reports (counts of devices, the mode used, parse errors, duration).
    /// </summary>
    public class OtaEligibilityUpdateResult
    {
        public int TotalDevices { get; set; }
        public int OtaEligibleDevices { get; set; }
        public int ReportsEligibleDevices { get; set; }
        public int AlarmsEligibleDevices { get; set; }
        public string Mode { get; set; }
        public int ParseErrors { get; set; }
        public long ElapsedMilliseconds { get; set; }
    }
}
