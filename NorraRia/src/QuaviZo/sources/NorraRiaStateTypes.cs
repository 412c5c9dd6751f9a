using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    /// <summary>
    /// State of one player session as the back end holds it between two sendState calls.
    /// </summary>
    public class ClientState
    {
        public int id;
        public int type;
        public int level;
        public int averti;
        public int companyID;
        public int roomID;
        public string name;
        public string state;
        public string command;
        public DateTime started;
        public DateTime lastSaved;
        public System.Threading.EventWaitHandle GetActiveClientsCompleted;
    }

    /// <summary>
    /// One device of a synchronization group.
    /// </summary>
    public class ClientSynchro
    {
        public int Id { get; set; }
        public bool IsMaster { get; set; }
        public DateTime LastRequestTime { get; set; }
        public string ip { get; set; }
    }

    /// <summary>
    /// A synchronization group: its devices and the list answered to them ("ip;ip;...").
    /// </summary>
    public class ClientSynchroHead
    {
        public string GroupName { get; set; }
        public List<ClientSynchro> diffs = new List<ClientSynchro>();
        public string listSynchro = "";

        public bool isIDInList(int id)
        {
            foreach (ClientSynchro c in diffs)
            {
                if (c.Id == id) return true;
            }
            return false;
        }

        public void refaitListSynchro()
        {
            // the master first, then the others in their order of arrival
            List<string> l = new List<string>();
            foreach (ClientSynchro c in diffs) if (c.IsMaster) l.Add(c.ip);
            foreach (ClientSynchro c in diffs) if (!c.IsMaster) l.Add(c.ip);
            listSynchro = string.Join(";", l);
        }
    }

    public class synchroInfoOne
    {
        public int ids;
        public string file;
        public DateTime dts;
    }

    public class synchroInfo
    {
        public string name;
        public int fois;
        public List<synchroInfoOne> sol = new List<synchroInfoOne>();
    }

    public class synchroInfoMaster
    {
        public List<synchroInfo> syncl = new List<synchroInfo>();
    }

    /// <summary>
    /// One line of licences.xml: number of devices allowed at a level.
    /// </summary>
    public class TVTServiceLicence
    {
        public int level;
        public int nbre;
    }

    public class busLuxFile
    {
        public string name;
        public DateTime dt;
        public byte[] res;
    }

    /// <summary>
    /// What a player sends compressed in sendState3's res: the files it holds.
    /// </summary>
    public class fourreTout
    {
        public List<busLuxFile> blf;
    }

    /// <summary>
    /// Content of a folder as sent to the players (xml).
    /// </summary>
    public class xmlDir
    {
        public string physicalDir;
        public string mainHttpURL;
        public List<string> dirs = new List<string>();
        public List<string> files = new List<string>();

        public string save()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(xmlDir));
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, this);
                return writer.ToString();
            }
        }
    }

    public class IPTVMLItem
    {
        public int num;
        public bool received;
        public int answer;
    }

    /// <summary>
    /// Messages of one player (xml file).
    /// </summary>
    public class IPTVML
    {
        public List<IPTVMLItem> Items = new List<IPTVMLItem>();

        public IPTVML load(string fileName)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(IPTVML));
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                return (IPTVML)serializer.Deserialize(fs);
            }
        }

        public void write(string fileName)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(IPTVML));
            using (FileStream fs = new FileStream(fileName, FileMode.Create))
            {
                serializer.Serialize(fs, this);
            }
        }
    }

    /// <summary>
    /// Answer of the command and synchronization calls: a result or an error.
    /// </summary>
    public class TVToolsResponse
    {
        public string res;
        public string error;
    }

    /// <summary>
    /// Request and answer of /sendState3.
    /// </summary>
    public class BraraLinResponseByte1
    {
        public byte[] res;
        public string error;
        public string s1;
        public string s2;
        public string s3;
        public string s4;
        public string s5;
        public string s6;
        public string s7;
        public string s8;
        public int v1;
        public int v2;
        public int v3;
        public int v4;
        public int v5;
        public int v6;
        public int v7;
        public int v8;
        public DateTime d1;
        public DateTime d2;
    }
}
