// Stand-in for SQL Server (not SQL Server). No SQL Server runs on these machines, so this small program
// answers the TDS protocol on 127.0.0.1 for the two SqlClient flavours the project uses (Encrypt=False,
// no TLS) and keeps the data in SQLite files (Microsoft.Data.Sqlite), one a catalog (see Moteur.Fichier),
// rewriting the T-SQL forms that the project's queries use before SQLite runs them.
// Usage: SqlServerStandIn --port 14330 --data /tmp/db.sqlite [schema.sql ...]
// The schema files run once at start (batches split on GO lines), each in catalog master until a
// `USE name` line in it picks another; errors in them are printed.
// TDS_TRACE=1 in its environment prints each statement it hands to SQLite on stderr.
using System.Net;
using System.Net.Sockets;
using System.Text;
using SqlServerStandIn;

// Loads the schema files into the SQLite data, then serves each TCP connection on its own task
// with a Session that reads TDS messages, answers them through a Moteur opened on the login's
// database and writes the reply in packets of the negotiated size.
int port = 14330;
string fichier = "standin.db";
var schemas = new List<string>();
for (int i = 0; i < args.Length; i++)
{
    if (args[i] == "--port") port = int.Parse(args[++i]);
    else if (args[i] == "--data") fichier = args[++i];
    else schemas.Add(args[i]);
}

Moteur.Donnees = fichier;
foreach (var f in schemas)
    using (var m = new Moteur("master")) // a schema file fills master, or the catalogs its USE lines name
        foreach (var lot in System.Text.RegularExpressions.Regex.Split(File.ReadAllText(f), @"^\s*GO\s*;?\s*$", System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            {
                if (string.IsNullOrWhiteSpace(lot)) continue;
                var w = new TdsWriter();
                m.Lot(lot, null, w, false);
                if (w.Erreur != null) Console.Error.WriteLine(f + ": " + w.Erreur);
            }

var ecoute = new TcpListener(IPAddress.Loopback, port);
ecoute.Start();
Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port + ", data in " + Path.GetFullPath(fichier));
while (true)
{
    var client = await ecoute.AcceptTcpClientAsync();
    _ = Task.Run(() => new Session(client).Servir());
}

sealed class Session
{
    readonly TcpClient client;
    readonly NetworkStream flux;
    Moteur moteur;
    int taillePaquet = 4096;

    public Session(TcpClient c) { client = c; flux = c.GetStream(); client.NoDelay = true; }

    public void Servir()
    {
        try
        {
            while (true)
            {
                var (type, statut, data) = Lire();
                if (data == null) break;
                var w = new TdsWriter();
                if ((statut & 0x18) != 0) moteur?.Reinitialiser();
                switch (type)
                {
                    case 0x12: PreLogin(w); break;
                    case 0x10: Login(data, w); break;
                    case 0x01:
                        {
                            var r = new TdsReader(data); r.SkipAllHeaders();
                            moteur.Lot(Encoding.Unicode.GetString(data, r.Pos, data.Length - r.Pos), null, w, false);
                            break;
                        }
                    case 0x03:
                        try { Rpc(data, w); }
                        catch (Exception e) when (e is NotSupportedException or IndexOutOfRangeException or ArgumentException)
                        {
                            w.Error(50000, e.Message); w.Done(0xFE, 2, 0, 0);
                        }
                        break;
                    case 0x0E:
                        {
                            var r = new TdsReader(data); r.SkipAllHeaders();
                            moteur.Transaction(r.UShort(), w);
                            break;
                        }
                    case 0x06: w.Done(0xFD, 0x20, 0, 0); break;
                    default: w.Error(50000, "Request type " + type + " is not handled by the stand-in."); w.Done(0xFD, 2, 0, 0); break;
                }
                Envoyer(w.Ms.ToArray());
            }
        }
        catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException) { }
        catch (Exception e) { Console.Error.WriteLine("stand-in session: " + e); }
        finally { moteur?.Dispose(); client.Dispose(); }
    }

    (int, int, byte[]) Lire()
    {
        var ms = new MemoryStream();
        int type = 0, statut;
        var h = new byte[8];
        do
        {
            if (!Exact(h)) return (0, 0, null);
            type = h[0]; statut = h[1];
            var corps = new byte[((h[2] << 8) | h[3]) - 8];
            if (!Exact(corps)) return (0, 0, null);
            ms.Write(corps);
        } while ((statut & 1) == 0);
        return (type, statut, ms.ToArray());
    }

    bool Exact(byte[] b)
    {
        for (int n = 0; n < b.Length;) { int k = flux.Read(b, n, b.Length - n); if (k <= 0) return false; n += k; }
        return true;
    }

    void Envoyer(byte[] donnees)
    {
        int max = taillePaquet - 8, pos = 0, id = 1;
        do
        {
            int n = Math.Min(max, donnees.Length - pos);
            var p = new byte[n + 8];
            p[0] = 0x04; p[1] = (byte)(pos + n >= donnees.Length ? 1 : 0);
            p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8); p[6] = (byte)id++;
            Array.Copy(donnees, pos, p, 8, n);
            flux.Write(p);
            pos += n;
        } while (pos < donnees.Length);
    }

    static void PreLogin(TdsWriter w)
    {
        // VERSION, ENCRYPTION (not supported: no TLS at all), INSTOPT, THREADID, MARS
        byte[][] options = { new byte[] { 16, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0, 0, 0, 0 }, new byte[] { 0 } };
        int pos = options.Length * 5 + 1;
        for (int i = 0; i < options.Length; i++)
        {
            w.Byte(i); w.Byte(pos >> 8); w.Byte(pos); w.Byte(0); w.Byte(options[i].Length);
            pos += options[i].Length;
        }
        w.Byte(0xFF);
        foreach (var o in options) w.Raw(o);
    }

    /// <summary>
    /// Only the requested packet size and the database name are read from the login: no user name
    /// or password is checked, so any login succeeds, unlike SQL Server, which authenticates it.
    /// </summary>
    void Login(byte[] data, TdsWriter w)
    {
        var r = new TdsReader(data, 8);
        int demande = r.Int();
        if (demande >= 512 && demande <= 32767) taillePaquet = demande;
        r.Pos = 68;
        int ib = r.UShort(), cch = r.UShort();
        string base_ = cch > 0 ? Encoding.Unicode.GetString(data, ib, cch * 2) : "master";
        moteur = new Moteur(base_);
        w.EnvChange(1, moteur.Catalogue, "master");
        w.EnvChange(2, "us_english", "");
        w.Collation7();
        w.LoginAck();
        w.EnvChange(4, taillePaquet.ToString(), "4096");
        w.Done(0xFD, 0, 0, 0);
    }

    void Rpc(byte[] data, TdsWriter w)
    {
        var r = new TdsReader(data); r.SkipAllHeaders();
        while (!r.Fin)
        {
            int nl = r.UShort();
            // Of the procedures sent by number, only sp_executesql (ProcID 10) is recognised; any
            // other number becomes "?" and goes to Moteur.Appel, whereas SQL Server runs
            // sp_prepare, sp_execute and the others.
            string proc = nl == 0xFFFF ? (r.UShort() == 10 ? "sp_executesql" : "?") : r.Unicode(nl);
            r.UShort();
            var args = new List<(string Nom, object Valeur)>();
            while (!r.Fin && data[r.Pos] != 0x80 && data[r.Pos] != 0xFF && data[r.Pos] != 0xFE)
            {
                string nom = r.BVarChar();
                r.Byte();
                object v = r.Parametre();
                args.Add((nom.Length == 0 ? null : nom.StartsWith("@") ? nom : "@" + nom, v));
            }
            if (!r.Fin) r.Byte();
            if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                var vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                foreach (var a in args.Skip(2)) if (a.Nom != null) vars[a.Nom] = a.Valeur;
                moteur.Lot(args[0].Valeur as string ?? "", vars, w, true);
            }
            else moteur.Appel(proc, args, w);
        }
    }
}
