// Stand-in for System.Data.Sql.SqlDataSourceEnumerator (.NET Framework): asks the SQL Server Browser
// service of the local network (UDP 1434, CLNT_BCAST_EX) for its instances.
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace System.Data.Sql
{
    public sealed class SqlDataSourceEnumerator
    {
        public static SqlDataSourceEnumerator Instance { get; } = new SqlDataSourceEnumerator();

        // Address asked and wait: this machine by default (runs send nothing to other hosts); a setting can change it.
        public static string BrowserAddress = "127.0.0.1";
        public static int WaitMilliseconds = 1000;

        private SqlDataSourceEnumerator() { }

        // One row per instance that answered: ServerName, InstanceName, IsClustered, Version.
        public DataTable GetDataSources()
        {
            var table = new DataTable("SqlDataSources");
            table.Columns.Add("ServerName"); table.Columns.Add("InstanceName"); table.Columns.Add("IsClustered"); table.Columns.Add("Version");
            using (var udp = new UdpClient())
            {
                udp.EnableBroadcast = true;
                udp.Client.ReceiveTimeout = WaitMilliseconds;
                udp.Send(new byte[] { 0x02 }, 1, new IPEndPoint(IPAddress.Parse(BrowserAddress), 1434));
                var end = DateTime.UtcNow.AddMilliseconds(WaitMilliseconds);
                while (DateTime.UtcNow < end)
                {
                    byte[] data;
                    try
                    {
                        IPEndPoint from = null;
                        data = udp.Receive(ref from);
                    }
                    catch (SocketException) { break; }
                    if (data.Length < 3 || data[0] != 0x05) continue;
                    // SVR_RESP: "ServerName;X;InstanceName;Y;IsClustered;No;Version;Z;...;;" per instance
                    foreach (string inst in Encoding.ASCII.GetString(data, 3, data.Length - 3).Split(new[] { ";;" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        var parts = inst.Split(';');
                        var values = new Dictionary<string, string>();
                        for (int i = 0; i + 1 < parts.Length; i += 2) values[parts[i]] = parts[i + 1];
                        values.TryGetValue("ServerName", out string server);
                        values.TryGetValue("InstanceName", out string instance);
                        values.TryGetValue("IsClustered", out string clustered);
                        values.TryGetValue("Version", out string version);
                        table.Rows.Add(server, instance == "MSSQLSERVER" ? "" : instance, clustered, version);
                    }
                }
            }
            return table;
        }
    }
}
