using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    /// <summary>
    /// One row of DeviceStates. StateData is the XML of Extra (root ExtraDeviceState, the paths
    /// the registry's queries read): setting it reads Extra back, UpdateExtraState writes it.
    /// </summary>
    public class DeviceState
    {
        public int DeviceId;
        public DateTime LastUpdateTime;
        public int CompanyId;
        public string CurrentState;
        public string ErrorState;
        public string DownloadState;
        public DateTime StartTime;
        public ExtraDeviceState Extra = new ExtraDeviceState();
        string stateData;

        public string StateData
        {
            get { return stateData; }
            set
            {
                stateData = value;
                Extra = new ExtraDeviceState();
                if (value == null || value == "") return;
                try
                {
                    XmlSerializer xs = new XmlSerializer(typeof(ExtraDeviceState));
                    using (StringReader sr = new StringReader(value))
                        Extra = (ExtraDeviceState)xs.Deserialize(sr);
                }
                catch
                {
                }
            }
        }

        public void UpdateExtraState()
        {
            if (Extra == null) Extra = new ExtraDeviceState();
            XmlSerializer xs = new XmlSerializer(typeof(ExtraDeviceState));
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add("", "");
            using (StringWriter sw = new StringWriter())
            {
                using (XmlWriter xw = XmlWriter.Create(sw, new XmlWriterSettings { OmitXmlDeclaration = true }))
                    xs.Serialize(xw, Extra, ns);
                stateData = sw.ToString();
            }
        }
    }

    /// <summary>
    /// The device's extra state kept as XML in DeviceStates.StateData; the queries read
    /// NotificationStatus, scheduleLevel, DeviceType and RoomId from it.
    /// </summary>
    public class ExtraDeviceState
    {
        public int NotificationStatus;
        public int scheduleLevel;
        public int DeviceType;
        public int RoomId;
        public string PendingCommand;
        public DateTime CommandTime;
    }

    /// <summary>
    /// A device's state as GetAllDeviceStatesSQL lists it: delay is the seconds since StartTime.
    /// </summary>
    public struct PlayerPCState
    {
        public int id;
        public int delay;
        public string state;
        public string stateE;
        public string stateD;
        public string mess;
    }
}
