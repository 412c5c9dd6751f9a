using System.Collections.Generic;
using System.Xml.Serialization;

namespace QuaviZo.sources
{[System.Serializable]
    public class PPCCommandExtra
    {
        /// <summary>
        /// parent general check-in list PPC device ids (device_id FK → PPCBoitiers.id). Empty when none.
        /// </summary>
        public List<int> DeviceIds { get; set; }

        /// <summary>
        /// PPC check-in status, parallel to DeviceIds: 0 = PPC1 registered (CONNECT), 1 = PPC2/PPC3 checked in (RFID).
        /// </summary>
        public List<int> DeviceStates { get; set; }

        /// <summary>
        /// PPC display text per device, parallel to DeviceIds, e.g. a person's name followed by "présent" or "RDV absent".
        /// </summary>
        public List<string> DeviceMessages { get; set; }
    }

}
