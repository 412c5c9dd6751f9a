/*
 * Plain property holders for device data with no logic: connection details (Id, Name,
 * ConnectionInfo), a per-device eligibility update keyed by DeviceId, and the three eligibility
 * flags alone without a device key.
 */
using System;

namespace NorraRia.Datas.Common.Services.Implementations
{
    // Container classes to avoid Tuple conversion issues
    internal class DeviceConnectionData
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string ConnectionInfo { get; set; }
    }

    internal class DeviceEligibilityUpdate
    {
        public int DeviceId { get; set; }
        public bool IsOtaEligible { get; set; }
        public bool CanIncludeInReports { get; set; }
        public bool CanSendAlarms { get; set; }
        /// <summary>
        /// DoNotSendAlarm is an int, while CanSendAlarms is a bool, and nothing in this class keeps
        /// the two values consistent.
        /// </summary>
        public int DoNotSendAlarm { get; set; }
    }

    internal class DeviceEligibilityFlags
    {
        public bool IsOtaEligible { get; set; }
        public bool CanIncludeInReports { get; set; }
        public bool CanSendAlarms { get; set; }
    }
}
