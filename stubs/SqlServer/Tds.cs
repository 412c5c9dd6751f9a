// Stand-in for SQL Server (not SQL Server): the TDS side of the local stand-in. It reads the client's
// packets (PRELOGIN, LOGIN7, SQL batch, RPC, transaction manager, attention) and writes the tokens that
// the two SqlClient flavours read back (LOGINACK, ENVCHANGE, COLMETADATA, ROW, DONE*, ERROR).
using System.Buffers.Binary;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

/// <summary>Little-endian token writer, as the TDS token stream is.</summary>
sealed class TdsWriter
{
    public readonly MemoryStream Ms = new();
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // Latin1_General_CI_AS
    public void Byte(int b) => Ms.WriteByte((byte)b);
    public void UShort(int v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)v); Ms.Write(b); }
    public void Int(int v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, v); Ms.Write(b); }
    public void Long(long v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, v); Ms.Write(b); }
    public void Raw(byte[] b) => Ms.Write(b);
    public void BVarChar(string s) { Byte(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }
    public void UsVarChar(string s) { UShort(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }

    public void EnvChange(int type, string nouveau, string ancien)
    {
        Byte(0xE3); UShort(3 + 2 * (nouveau.Length + ancien.Length)); Byte(type); BVarChar(nouveau); BVarChar(ancien);
    }

    public void EnvChangeBytes(int type, byte[] nouveau, byte[] ancien)
    {
        Byte(0xE3); UShort(3 + nouveau.Length + ancien.Length); Byte(type);
        Byte(nouveau.Length); Raw(nouveau); Byte(ancien.Length); Raw(ancien);
    }

    public void Collation7() => EnvChangeBytes(7, Collation, Array.Empty<byte>());

    public void LoginAck()
    {
        const string nom = "SQLite stand-in";
        // The TDS version and server name are fixed here, whatever the client asked for, where SQL
        // Server answers with the version it negotiated and its own name.
        Byte(0xAD); UShort(1 + 4 + 1 + 2 * nom.Length + 4); Byte(1);
        Raw(new byte[] { 0x74, 0x00, 0x00, 0x04 }); // TDS 7.4, high byte first
        BVarChar(nom); Raw(new byte[] { 16, 0, 0x07, 0xD0 });
    }

    /// <summary>DONE (0xFD), DONEPROC (0xFE) or DONEINPROC (0xFF).</summary>
    public void Done(int token, int status, int curCmd, long count)
    {
        Byte(token); UShort(status); UShort(curCmd); Long(count);
    }

    public string Erreur;

    public void Error(int number, string message, int classe = 16)
    {
        Erreur ??= message;
        const string serveur = "localhost";
        Byte(0xAA);
        UShort(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 2 * serveur.Length + 1 + 4);
        // State and line number are always 1 and the procedure name is always empty, where SQL
        // Server reports the real ones.
        Int(number); Byte(1); Byte(classe); UsVarChar(message); BVarChar(serveur); BVarChar(""); Int(1);
    }

    public void ReturnStatus(int value) { Byte(0x79); Int(value); }

    public void ColMetadata(IList<Colonne> cols)
    {
        Byte(0x81); UShort(cols.Count);
        foreach (var c in cols)
        {
            Int(0); UShort(0x0009); // nullable, updatable unknown
            TypeInfo(c);
            BVarChar(c.Nom);
        }
    }

    void TypeInfo(Colonne c)
    {
        switch (c.Genre)
        {
            case Genre.Int: Byte(0x26); Byte(4); break;
            case Genre.BigInt: Byte(0x26); Byte(8); break;
            case Genre.SmallInt: Byte(0x26); Byte(2); break;
            case Genre.TinyInt: Byte(0x26); Byte(1); break;
            case Genre.Bit: Byte(0x68); Byte(1); break;
            case Genre.Float: Byte(0x6D); Byte(8); break;
            case Genre.Real: Byte(0x6D); Byte(4); break;
            // Every decimal column is declared with precision 38, not with the column's own
            // precision as SQL Server sends it.
            case Genre.Decimal: Byte(0x6A); Byte(17); Byte(38); Byte(c.Echelle); break;
            case Genre.Money: Byte(0x6E); Byte(8); break;
            case Genre.DateTime: Byte(0x6F); Byte(8); break;
            case Genre.DateTime2: Byte(0x2A); Byte(7); break;
            case Genre.Date: Byte(0x28); break;
            case Genre.Guid: Byte(0x24); Byte(16); break;
            case Genre.VarBinary: Byte(0xA5); UShort(0xFFFF); break;
            // Text columns always go out as nvarchar(max) in Latin1_General_CI_AS, where SQL
            // Server sends the declared length and the column's own collation.
            default: Byte(0xE7); UShort(0xFFFF); Raw(Collation); break;
        }
    }

    public void Row(IList<Colonne> cols, object[] valeurs)
    {
        Byte(0xD1);
        for (int i = 0; i < cols.Count; i++) Value(cols[i], valeurs[i]);
    }

    void Value(Colonne c, object v)
    {
        bool plp = c.Genre == Genre.NVarChar || c.Genre == Genre.VarBinary;
        if (v == null || v is DBNull) { if (plp) Long(-1); else Byte(0); return; }
        switch (c.Genre)
        {
            case Genre.Int: Byte(4); Int((int)v); break;
            case Genre.BigInt: Byte(8); Long((long)v); break;
            case Genre.SmallInt: Byte(2); UShort((short)v); break;
            case Genre.TinyInt: Byte(1); Byte((byte)v); break;
            case Genre.Bit: Byte(1); Byte((bool)v ? 1 : 0); break;
            case Genre.Float: Byte(8); Long(BitConverter.DoubleToInt64Bits((double)v)); break;
            case Genre.Real: Byte(4); Int(BitConverter.SingleToInt32Bits((float)v)); break;
            case Genre.Money:
                {
                    long m = (long)decimal.Round((decimal)v * 10000m);
                    Byte(8); Int((int)(m >> 32)); Int((int)m); break;
                }
            case Genre.Decimal:
                {
                    decimal d = (decimal)v;
                    var entier = BigInteger.Abs(new BigInteger(decimal.Round(d * Puissance(c.Echelle))));
                    var octets = new byte[16];
                    entier.TryWriteBytes(octets, out _, isUnsigned: true);
                    Byte(17); Byte(d < 0 ? 0 : 1); Raw(octets); break;
                }
            case Genre.DateTime:
                {
                    var d = (DateTime)v;
                    int jours = (d.Date - new DateTime(1900, 1, 1)).Days;
                    int ticks = (int)Math.Min(25919999, Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3));
                    Byte(8); Int(jours); Int(ticks); break;
                }
            case Genre.DateTime2:
                {
                    var d = (DateTime)v;
                    Byte(8); Raw(Octets(d.TimeOfDay.Ticks, 5)); Raw(Octets((d.Date - DateTime.MinValue).Days, 3)); break;
                }
            case Genre.Date: Byte(3); Raw(Octets((((DateTime)v).Date - DateTime.MinValue).Days, 3)); break;
            case Genre.Guid: Byte(16); Raw(((Guid)v).ToByteArray()); break;
            default:
                {
                    byte[] b = v as byte[] ?? Encoding.Unicode.GetBytes((string)v);
                    Long(b.Length);
                    if (b.Length > 0) { Int(b.Length); Raw(b); }
                    Int(0);
                    break;
                }
        }
    }

    static decimal Puissance(int echelle) { decimal p = 1; for (int i = 0; i < echelle; i++) p *= 10; return p; }
    static byte[] Octets(long v, int n) { var b = new byte[n]; for (int i = 0; i < n; i++) b[i] = (byte)(v >> (8 * i)); return b; }
}

enum Genre { Int, BigInt, SmallInt, TinyInt, Bit, Float, Real, Decimal, Money, NVarChar, DateTime, DateTime2, Date, Guid, VarBinary }

sealed class Colonne
{
    public string Nom;
    public Genre Genre;
    public byte Echelle;
}

/// <summary>Reads a request's payload (little-endian).</summary>
sealed class TdsReader
{
    readonly byte[] b;
    public int Pos;
    public TdsReader(byte[] data, int pos = 0) { b = data; Pos = pos; }
    public bool Fin => Pos >= b.Length;
    public byte Byte() => b[Pos++];
    public int UShort() { int v = BinaryPrimitives.ReadUInt16LittleEndian(b.AsSpan(Pos)); Pos += 2; return v; }
    public int Int() { int v = BinaryPrimitives.ReadInt32LittleEndian(b.AsSpan(Pos)); Pos += 4; return v; }
    public long Long() { long v = BinaryPrimitives.ReadInt64LittleEndian(b.AsSpan(Pos)); Pos += 8; return v; }
    public byte[] Bytes(int n) { var r = b.AsSpan(Pos, n).ToArray(); Pos += n; return r; }
    public string Unicode(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));
    public string BVarChar() => Unicode(Byte());

    /// <summary>Skips ALL_HEADERS (TDS 7.2+), which open batch, RPC and transaction requests.</summary>
    public void SkipAllHeaders() { int total = BinaryPrimitives.ReadInt32LittleEndian(b.AsSpan(Pos)); Pos += total; }

    /// <summary>Reads one RPC parameter's TYPE_INFO and value into a value SQLite can bind.</summary>
    public object Parametre()
    {
        byte t = Byte();
        switch (t)
        {
            case 0x1F: return null;
            case 0x30: return (long)Byte();
            case 0x32: return (long)Byte();
            case 0x34: return (long)(short)UShort();
            case 0x38: return (long)Int();
            case 0x7F: return Long();
            case 0x3B: return (double)BitConverter.Int32BitsToSingle(Int());
            case 0x3E: return BitConverter.Int64BitsToDouble(Long());
            case 0x3D: return DateTimeTds(Int(), Int());
            case 0x3A: { int j = UShort(), m = UShort(); return Texte(new DateTime(1900, 1, 1).AddDays(j).AddMinutes(m)); }
            case 0x3C: { long h = Int(); long l = (uint)Int(); return ((h << 32) | l) / 10000.0; }
            case 0x7A: return Int() / 10000.0;
            case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
                {
                    Byte();
                    int n = Byte();
                    if (n == 0) return null;
                    switch (t)
                    {
                        case 0x26: return n == 1 ? Byte() : n == 2 ? (short)UShort() : n == 4 ? Int() : Long();
                        case 0x68: return (long)Byte();
                        case 0x6D: return n == 4 ? BitConverter.Int32BitsToSingle(Int()) : BitConverter.Int64BitsToDouble(Long());
                        case 0x6E: if (n == 4) return Int() / 10000.0; { long h = Int(); long l = (uint)Int(); return ((h << 32) | l) / 10000.0; }
                        case 0x6F: if (n == 4) { int j = UShort(), m = UShort(); return Texte(new DateTime(1900, 1, 1).AddDays(j).AddMinutes(m)); } return DateTimeTds(Int(), Int());
                        default: return new Guid(Bytes(16)).ToString();
                    }
                }
            case 0x6A: case 0x6C: case 0x37: case 0x3F:
                {
                    Byte(); Byte(); int echelle = Byte();
                    int n = Byte();
                    if (n == 0) return null;
                    int signe = Byte();
                    var entier = new BigInteger(Bytes(n - 1), isUnsigned: true);
                    // Decimal parameters become doubles, so digits beyond double precision are
                    // lost, unlike SQL Server, which keeps the exact value.
                    double d = (double)entier / Math.Pow(10, echelle);
                    return signe == 0 ? -d : d;
                }
            case 0x28:
                {
                    int n = Byte();
                    if (n == 0) return null;
                    return DateTime.MinValue.AddDays(Entier(Bytes(3))).ToString("yyyy-MM-dd");
                }
            case 0x29: case 0x2A: case 0x2B:
                {
                    int echelle = Byte();
                    int n = Byte();
                    if (n == 0) return null;
                    int lt = t == 0x29 ? n : t == 0x2A ? n - 3 : n - 5;
                    long ticks = Entier(Bytes(lt));
                    for (int i = echelle; i < 7; i++) ticks *= 10;
                    if (t == 0x29) return new TimeSpan(ticks).ToString();
                    var d = DateTime.MinValue.AddDays(Entier(Bytes(3))).AddTicks(ticks);
                    if (t == 0x2B) d = d.AddMinutes((short)UShort());
                    return Texte(d);
                }
            case 0xA7: case 0xAF: case 0xE7: case 0xEF: case 0xA5: case 0xAD: case 0x27: case 0x2F: case 0x25: case 0x2D:
                {
                    bool court = t == 0x27 || t == 0x2F || t == 0x25 || t == 0x2D;
                    int max = court ? Byte() : UShort();
                    bool texte = t != 0xA5 && t != 0xAD && t != 0x25 && t != 0x2D;
                    if (texte && !court) Bytes(5);
                    byte[] v;
                    if (max == 0xFFFF) v = Plp();
                    else
                    {
                        int n = court ? Byte() : UShort();
                        if (court ? n == 0xFF : n == 0xFFFF) return null;
                        v = Bytes(n);
                    }
                    if (v == null) return null;
                    if (!texte) return v;
                    return t == 0xE7 || t == 0xEF ? Encoding.Unicode.GetString(v) : Encoding.Latin1.GetString(v);
                }
            case 0x23: case 0x63: case 0x22:
                {
                    Int();
                    if (t != 0x22) Bytes(5);
                    int n = Int();
                    if (n == -1) return null;
                    var v = Bytes(n);
                    return t == 0x22 ? v : t == 0x63 ? Encoding.Unicode.GetString(v) : Encoding.Latin1.GetString(v);
                }
            case 0xF1:
                {
                    if (Byte() == 1) { BVarChar(); BVarChar(); Unicode(UShort()); }
                    var v = Plp();
                    return v == null ? null : Encoding.Unicode.GetString(v);
                }
            // Types not listed here throw, while SQL Server accepts every RPC parameter type.
            default: throw new NotSupportedException("Parameter type 0x" + t.ToString("X2") + " is not handled by the stand-in.");
        }
    }

    byte[] Plp()
    {
        long total = Long();
        if (total == -1) return null;
        var ms = new MemoryStream();
        for (int n; (n = Int()) != 0;) ms.Write(Bytes(n));
        return ms.ToArray();
    }

    static long Entier(byte[] b) { long v = 0; for (int i = b.Length - 1; i >= 0; i--) v = (v << 8) | b[i]; return v; }
    static string DateTimeTds(int jours, int ticks) => Texte(new DateTime(1900, 1, 1).AddDays(jours).AddMilliseconds(Math.Round(ticks / 0.3)));
    public static string Texte(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
}
