// Stand-in for SQL Server (not SQL Server): splits T-SQL into statements (IF/ELSE, WHILE, BEGIN..END,
// TRY/CATCH) and rewrites the T-SQL forms the project's queries use into SQLite's dialect.
using System.Globalization;
using System.Text;

namespace SqlServerStandIn;

enum Sorte { Mot, Ident, Chaine, Nombre, Var, Sym }

sealed class Jeton
{
    public Sorte S;
    public string T;
    public Jeton(Sorte s, string t) { S = s; T = t; }
    public bool Est(string mot) => S == Sorte.Mot && string.Equals(T, mot, StringComparison.OrdinalIgnoreCase);
    public bool Sym(string s) => S == Sorte.Sym && T == s;
    public override string ToString() => S switch
    {
        Sorte.Chaine => "'" + T.Replace("'", "''") + "'",
        Sorte.Ident => "[" + T + "]",
        _ => T,
    };
}

abstract class Instr { }
sealed class Simple : Instr { public List<Jeton> J; }
sealed class Si : Instr { public List<Jeton> Cond; public Instr Alors, Sinon; public bool Boucle; }
sealed class Bloc : Instr { public List<Instr> Corps = new(); public Bloc Attrape; }

static class TSql
{
    public static List<Jeton> Jetons(string sql)
    {
        var l = new List<Jeton>();
        int i = 0, n = sql.Length;
        while (i < n)
        {
            char c = sql[i];
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && i + 1 < n && sql[i + 1] == '-') { while (i < n && sql[i] != '\n') i++; continue; }
            if (c == '/' && i + 1 < n && sql[i + 1] == '*') { int f = sql.IndexOf("*/", i + 2); i = f < 0 ? n : f + 2; continue; }
            if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\''))
            {
                if (c != '\'') i++;
                var sb = new StringBuilder();
                i++;
                while (i < n) { if (sql[i] == '\'') { if (i + 1 < n && sql[i + 1] == '\'') { sb.Append('\''); i += 2; continue; } i++; break; } sb.Append(sql[i++]); }
                l.Add(new Jeton(Sorte.Chaine, sb.ToString()));
                continue;
            }
            if (c == '[' || c == '"')
            {
                char fin = c == '[' ? ']' : '"';
                int f = sql.IndexOf(fin, i + 1); if (f < 0) f = n;
                l.Add(new Jeton(Sorte.Ident, sql.Substring(i + 1, f - i - 1)));
                i = f + 1; continue;
            }
            if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(sql[i + 1])))
            {
                int d = i;
                while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '.')) i++;
                l.Add(new Jeton(Sorte.Nombre, sql.Substring(d, i - d))); continue;
            }
            if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
            {
                int d = i; i++;
                while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#' || sql[i] == '$')) i++;
                string t = sql.Substring(d, i - d);
                l.Add(new Jeton(c == '@' ? Sorte.Var : Sorte.Mot, t)); continue;
            }
            string deux = i + 1 < n ? sql.Substring(i, 2) : "";
            if (deux is "<=" or ">=" or "<>" or "!=" or "||" or "+=" or "-=") { l.Add(new Jeton(Sorte.Sym, deux)); i += 2; continue; }
            l.Add(new Jeton(Sorte.Sym, c.ToString())); i++;
        }
        return l;
    }

    public static string Texte(IEnumerable<Jeton> j) => string.Join(" ", j);

    // ---- statements ----

    static readonly HashSet<string> Debuts = new(StringComparer.OrdinalIgnoreCase)
    {
        "SELECT", "INSERT", "UPDATE", "DELETE", "DECLARE", "SET", "IF", "WHILE", "BEGIN", "CREATE", "ALTER", "DROP",
        "EXEC", "EXECUTE", "PRINT", "RETURN", "COMMIT", "ROLLBACK", "TRUNCATE", "MERGE", "RAISERROR", "THROW", "BREAK", "CONTINUE", "USE"
    };

    public static List<Instr> Analyser(string sql)
    {
        var j = Jetons(sql);
        int p = 0;
        var l = new List<Instr>();
        while (p < j.Count)
        {
            if (j[p].Sym(";")) { p++; continue; }
            l.Add(Instruction(j, ref p));
        }
        return l;
    }

    static Instr Instruction(List<Jeton> j, ref int p)
    {
        var t = j[p];
        if (t.Est("IF") || t.Est("WHILE"))
        {
            p++;
            var si = new Si { Boucle = t.Est("WHILE"), Cond = Condition(j, ref p) };
            si.Alors = Instruction(j, ref p);
            int q = p; while (q < j.Count && j[q].Sym(";")) q++;
            if (!si.Boucle && q < j.Count && j[q].Est("ELSE")) { p = q + 1; si.Sinon = Instruction(j, ref p); }
            return si;
        }
        if (t.Est("BEGIN") && p + 1 < j.Count && j[p + 1].Est("TRY"))
        {
            p += 2;
            var essai = Corps(j, ref p, "TRY");
            if (p + 1 < j.Count && j[p].Est("BEGIN") && j[p + 1].Est("CATCH")) { p += 2; essai.Attrape = Corps(j, ref p, "CATCH"); }
            else essai.Attrape = new Bloc();
            return essai;
        }
        if (t.Est("BEGIN") && !(p + 1 < j.Count && (j[p + 1].Est("TRAN") || j[p + 1].Est("TRANSACTION") || j[p + 1].Est("DISTRIBUTED"))))
        {
            p++;
            return Corps(j, ref p, null);
        }
        if ((t.Est("CREATE") || t.Est("ALTER")) && Procedure(j, p))
        {
            var tout = j.GetRange(p, j.Count - p); p = j.Count;
            return new Simple { J = tout };
        }
        return new Simple { J = Phrase(j, ref p) };
    }

    static bool Procedure(List<Jeton> j, int p)
    {
        for (int k = p + 1; k < j.Count && k < p + 4; k++)
            if (j[k].Est("PROCEDURE") || j[k].Est("PROC")) return true;
        return false;
    }

    static Bloc Corps(List<Jeton> j, ref int p, string suite)
    {
        var b = new Bloc();
        while (p < j.Count)
        {
            if (j[p].Sym(";")) { p++; continue; }
            if (j[p].Est("END")) { p++; if (suite != null && p < j.Count && j[p].Est(suite)) p++; break; }
            b.Corps.Add(Instruction(j, ref p));
        }
        return b;
    }

    static List<Jeton> Condition(List<Jeton> j, ref int p)
    {
        var l = new List<Jeton>();
        int prof = 0;
        while (p < j.Count)
        {
            var t = j[p];
            if (prof == 0 && l.Count > 0 && t.S == Sorte.Mot && Debuts.Contains(t.T)) break;
            if (t.Sym("(")) prof++;
            if (t.Sym(")")) prof--;
            l.Add(t); p++;
        }
        return l;
    }

    static List<Jeton> Phrase(List<Jeton> j, ref int p)
    {
        var l = new List<Jeton> { j[p] };
        string premier = j[p].T.ToUpperInvariant();
        bool select = premier == "SELECT", setVu = false;
        p++;
        int prof = 0, cas = 0;
        while (p < j.Count)
        {
            var t = j[p];
            if (prof == 0)
            {
                if (t.Sym(";")) break;
                if (t.Est("ELSE") && cas == 0) break;
                if (t.Est("END") && cas == 0) break;
                if (t.S == Sorte.Mot && Debuts.Contains(t.T))
                {
                    var prec = l[^1];
                    string m = t.T.ToUpperInvariant();
                    bool suite = premier == "MERGE"; // WHEN .. THEN UPDATE SET / INSERT belong to the MERGE up to its ';'
                    if (suite) { }
                    else if (m == "SELECT") suite = prec.Est("UNION") || prec.Est("ALL") || prec.Est("EXCEPT") || prec.Est("INTERSECT") || prec.Est("AS") || ((premier == "INSERT" || premier == "WITH") && !select);
                    else if (m == "SET") suite = premier == "UPDATE" && !setVu || prec.Est("DELETE") || prec.Est("UPDATE");
                    else if (m is "DELETE" or "UPDATE") suite = prec.Est("ON") || prec.Est("FOR");
                    else if (m == "EXEC" || m == "EXECUTE") suite = premier == "INSERT" && !select;
                    else if (m is "DROP" or "ALTER") suite = premier == "ALTER" && p + 1 < j.Count && (j[p + 1].Est("COLUMN") || j[p + 1].Est("CONSTRAINT")); // ALTER TABLE t DROP/ALTER COLUMN ..
                    if (!suite) break;
                    if (m == "SELECT") select = true;
                    if (m == "SET") setVu = true;
                }
            }
            if (t.Sym("(")) prof++;
            else if (t.Sym(")")) prof--;
            else if (prof == 0 && t.Est("VALUES")) select = true; // INSERT .. VALUES (..) SELECT ..: a new statement
            else if (t.Est("CASE")) cas++;
            else if (t.Est("END") && cas > 0) cas--;
            l.Add(t); p++;
        }
        return l;
    }

    // ---- rewriting to SQLite ----

    public const string Maintenant = "strftime('%Y-%m-%d %H:%M:%f','now','localtime')";
    public const string MaintenantUtc = "strftime('%Y-%m-%d %H:%M:%f','now')";

    static readonly HashSet<string> TypesTexte = new(StringComparer.OrdinalIgnoreCase)
    { "NVARCHAR", "VARCHAR", "NCHAR", "CHAR", "NTEXT", "TEXT", "UNIQUEIDENTIFIER", "SYSNAME", "XML" };
    static readonly HashSet<string> FonctionsTexte = new(StringComparer.OrdinalIgnoreCase)
    { "LOWER", "UPPER", "SUBSTRING", "LEFT", "RIGHT", "REPLACE", "LTRIM", "RTRIM", "TRIM", "CONCAT", "FORMAT" };

    /// <summary>Rewrites a run of tokens; Var tokens go through <paramref name="variable"/>.</summary>
    public static string Reecrire(List<Jeton> j, Func<Jeton, string> variable, Func<Jeton, bool> varTexte)
    {
        var r = new Reecriture { J = j, Variable = variable, VarTexte = varTexte };
        return r.Sequence(0, j.Count);
    }

    sealed class Reecriture
    {
        public List<Jeton> J;
        public Func<Jeton, string> Variable;
        public Func<Jeton, bool> VarTexte;

        int Fermante(int i) { int prof = 0; for (int k = i; k < J.Count; k++) { if (J[k].Sym("(")) prof++; else if (J[k].Sym(")") && --prof == 0) return k; } return J.Count - 1; }

        List<(int, int)> Arguments(int ouvre, int ferme)
        {
            var l = new List<(int, int)>(); int d = ouvre + 1, prof = 0;
            for (int k = ouvre + 1; k < ferme; k++)
            {
                if (J[k].Sym("(")) prof++; else if (J[k].Sym(")")) prof--;
                else if (prof == 0 && J[k].Sym(",")) { l.Add((d, k)); d = k + 1; }
            }
            l.Add((d, ferme));
            return l;
        }

        bool Texte(int k, bool avant)
        {
            if (k < 0 || k >= J.Count) return false;
            var t = J[k];
            if (t.S == Sorte.Chaine) return true;
            if (t.S == Sorte.Var) return VarTexte(t);
            if (avant && t.Sym(")"))
            {
                int prof = 0, o = k;
                for (; o >= 0; o--) { if (J[o].Sym(")")) prof++; else if (J[o].Sym("(") && --prof == 0) break; }
                if (o > 0) return FonctionTexte(o - 1, o, k);
                return false;
            }
            if (!avant && t.S == Sorte.Mot && k + 1 < J.Count && J[k + 1].Sym("(")) return FonctionTexte(k, k + 1, Fermante(k + 1));
            return false;
        }

        bool FonctionTexte(int f, int o, int fe)
        {
            var n = J[f];
            if (n.S != Sorte.Mot) return false;
            if (FonctionsTexte.Contains(n.T)) return true;
            if (n.Est("CAST") || n.Est("CONVERT") || n.Est("ISNULL") || n.Est("COALESCE"))
                for (int k = o; k < fe; k++) if ((J[k].S == Sorte.Mot && TypesTexte.Contains(J[k].T)) || J[k].S == Sorte.Chaine) return true;
            return false;
        }

        public string Sequence(int debut, int fin)
        {
            var o = new List<string>();
            string limite = null, decalage = null, retour = null;
            for (int i = debut; i < fin; i++)
            {
                var t = J[i];
                bool suivParen = i + 1 < fin && J[i + 1].Sym("(");
                if ((t.Est("dbo") || (t.S == Sorte.Ident && t.T.Equals("dbo", StringComparison.OrdinalIgnoreCase))) && i + 1 < fin && J[i + 1].Sym(".")) { i++; continue; }
                if ((t.Est("sys") || t.Est("INFORMATION_SCHEMA")) && i + 2 < fin && J[i + 1].Sym("."))
                { o.Add((t.T + "_" + J[i + 2].T).ToLowerInvariant()); i += 2; continue; }
                if (t.Sym("("))
                {
                    int f = Fermante(i);
                    if (f > fin) f = fin;
                    if (i + 1 < f && J[i + 1].Est("MAX") && f == i + 2) { i = f; continue; }
                    o.Add("(" + Sequence(i + 1, f) + ")");
                    i = f; continue;
                }
                if (t.Est("TOP") && i > debut && (J[i - 1].Est("SELECT") || J[i - 1].Est("DISTINCT")))
                {
                    if (J[i + 1].Sym("(")) { int f = Fermante(i + 1); limite = Sequence(i + 2, f); i = f; }
                    else { limite = Un(J[i + 1]); i++; }
                    // PERCENT is dropped, so TOP 10 PERCENT gives at most 10 rows here; SQL Server
                    // gives that share of the rows.
                    if (i + 1 < fin && J[i + 1].Est("PERCENT")) i++;
                    continue;
                }
                // TOP on UPDATE or DELETE is removed, so every matching row is changed here; SQL
                // Server stops after that many rows.
                if (t.Est("TOP") && i > debut && (J[i - 1].Est("UPDATE") || J[i - 1].Est("DELETE")))
                {
                    if (J[i + 1].Sym("(")) i = Fermante(i + 1); else i++;
                    continue;
                }
                if (t.Est("OFFSET") && i + 2 < fin && (J[i + 2].Est("ROWS") || J[i + 2].Est("ROW")))
                {
                    decalage = Un(J[i + 1]); i += 2;
                    if (i + 4 < fin && J[i + 1].Est("FETCH")) { limite = Un(J[i + 3]); i += 5; }
                    continue;
                }
                if (t.Est("OUTPUT") && i + 1 < fin && (J[i + 1].Est("INSERTED") || J[i + 1].Est("DELETED")))
                {
                    var cols = new List<string>();
                    while (i + 1 < fin && (J[i + 1].Est("INSERTED") || J[i + 1].Est("DELETED")))
                    {
                        string c = Un(J[i + 3]); i += 3;
                        if (i + 2 < fin && J[i + 1].Est("AS")) { c += " AS " + Un(J[i + 2]); i += 2; }
                        cols.Add(c);
                        if (i + 1 < fin && J[i + 1].Sym(",")) i++; else break;
                    }
                    retour = string.Join(", ", cols);
                    continue;
                }
                if (t.Est("WITH") && suivParen) { i = Fermante(i + 1); continue; }
                if (t.Est("CLUSTERED") || t.Est("NONCLUSTERED")) continue;
                if (t.Est("COLLATE") && i + 1 < fin && !J[i + 1].Est("NOCASE") && !J[i + 1].Est("CI_AS")) { i++; continue; }
                if (t.Est("ON") && i + 1 < fin && J[i + 1].T.Equals("PRIMARY", StringComparison.OrdinalIgnoreCase)) { i++; continue; }
                if (t.Est("TEXTIMAGE_ON")) { i++; continue; }
                if (t.Sym("+") && (Texte(i - 1, true) || Texte(i + 1, false))) { o.Add("||"); continue; }
                if (t.S == Sorte.Var)
                {
                    // @@ERROR always gives 0 and @@SPID always gives 1 here; SQL Server gives the
                    // last statement's error number and the session's id.
                    string v = t.T.ToUpperInvariant();
                    if (v == "@@IDENTITY") o.Add("last_insert_rowid()");
                    else if (v == "@@ROWCOUNT") o.Add("changes()");
                    else if (v == "@@ERROR") o.Add("0");
                    else if (v == "@@SPID") o.Add("1");
                    else if (v == "@@VERSION") o.Add("'SQLite stand-in'");
                    else o.Add(Variable(t));
                    continue;
                }
                if ((t.S == Sorte.Mot || t.S == Sorte.Ident) && i + 3 < fin && J[i + 1].Sym(".") && J[i + 3].Sym("(") && (J[i + 2].Est("value") || J[i + 2].Est("modify")))
                {
                    // xml column methods: col.value('(/a/b)[1]', 'int') and SET col.modify('replace value of ... with ...')
                    int f = Fermante(i + 3);
                    var a = Arguments(i + 3, f);
                    string col = Un(t);
                    if (J[i + 2].Est("value")) o.Add("xml_value(" + col + ", " + Arg(a, 0) + ", " + Arg(a, 1) + ")");
                    else
                    {
                        var m = System.Text.RegularExpressions.Regex.Match(J[a[0].Item1].T, @"replace\s+value\s+of\s+(.*?)\s+with\s+(?:sql:variable\(""(@\w+)""\)|""(.*)""|(\S+))\s*$", System.Text.RegularExpressions.RegexOptions.Singleline);
                        string valeur = m.Groups[2].Success ? Variable(new Jeton(Sorte.Var, m.Groups[2].Value)) : "'" + (m.Groups[3].Success ? m.Groups[3].Value : m.Groups[4].Value).Replace("'", "''") + "'";
                        o.Add(col + " = xml_modify(" + col + ", '" + m.Groups[1].Value.Replace("'", "''") + "', " + valeur + ")");
                    }
                    i = f; continue;
                }
                if (t.S == Sorte.Mot && suivParen)
                {
                    int f = Fermante(i + 1);
                    string fn = Fonction(t.T.ToUpperInvariant(), i + 1, f);
                    if (fn != null) { o.Add(fn); i = f; continue; }
                }
                if (t.Est("CURRENT_TIMESTAMP")) { o.Add(Maintenant); continue; }
                o.Add(Un(t));
            }
            var s = string.Join(" ", o);
            if (limite != null) s += " LIMIT " + limite + (decalage != null ? " OFFSET " + decalage : "");
            else if (decalage != null) s += " LIMIT -1 OFFSET " + decalage;
            if (retour != null) s += " RETURNING " + retour;
            return s;
        }

        string Un(Jeton t) => t.S switch
        {
            Sorte.Chaine => "'" + t.T.Replace("'", "''") + "'",
            Sorte.Ident => "\"" + t.T + "\"",
            Sorte.Var => Variable(t),
            _ => t.T,
        };

        string Arg(List<(int, int)> a, int k) => Sequence(a[k].Item1, a[k].Item2);

        string Fonction(string nom, int o, int f)
        {
            var a = Arguments(o, f);
            switch (nom)
            {
                case "GETDATE": case "SYSDATETIME": return Maintenant;
                // DB_ID always gives 1 here, whatever name is passed; SQL Server gives the id of
                // the named or current database.
                case "DB_ID": return "1";
                case "COL_NAME": return "(SELECT name FROM sys_columns WHERE object_id = (" + Arg(a, 0) + ") AND column_id = (" + Arg(a, 1) + "))";
                case "GETUTCDATE": case "SYSUTCDATETIME": return MaintenantUtc;
                // IDENT_CURRENT ignores its table argument and gives the connection's last
                // inserted rowid; SQL Server gives the last identity made for that table in any
                // session.
                case "SCOPE_IDENTITY": case "IDENT_CURRENT": return "last_insert_rowid()";
                case "ISNULL": return "IFNULL(" + Arg(a, 0) + ", " + Arg(a, 1) + ")";
                // LEN here counts trailing spaces, because SQLite's LENGTH does; SQL Server's LEN
                // leaves trailing spaces out.
                case "LEN": return "LENGTH(" + Arg(a, 0) + ")";
                case "SUBSTRING": return "SUBSTR(" + string.Join(", ", a.Select((_, k) => Arg(a, k))) + ")";
                case "CHARINDEX": return a.Count == 2 ? "INSTR(" + Arg(a, 1) + ", " + Arg(a, 0) + ")"
                        : "(CASE WHEN INSTR(SUBSTR(" + Arg(a, 1) + ", " + Arg(a, 2) + "), " + Arg(a, 0) + ") = 0 THEN 0 ELSE INSTR(SUBSTR(" + Arg(a, 1) + ", " + Arg(a, 2) + "), " + Arg(a, 0) + ") + (" + Arg(a, 2) + ") - 1 END)";
                case "LEFT": return "SUBSTR(" + Arg(a, 0) + ", 1, " + Arg(a, 1) + ")";
                case "RIGHT": return "SUBSTR(" + Arg(a, 0) + ", -(" + Arg(a, 1) + "))";
                case "YEAR": return "CAST(strftime('%Y', " + Arg(a, 0) + ") AS INTEGER)";
                case "MONTH": return "CAST(strftime('%m', " + Arg(a, 0) + ") AS INTEGER)";
                case "DAY": return "CAST(strftime('%d', " + Arg(a, 0) + ") AS INTEGER)";
                case "STRING_AGG": return "group_concat(" + Arg(a, 0) + ", " + Arg(a, 1) + ")";
                case "STRING_SPLIT": return "json_each('[' || " + Arg(a, 0) + " || ']')";
                case "CONCAT": return "(" + string.Join(" || ", a.Select((_, k) => "IFNULL(" + Arg(a, k) + ", '')")) + ")";
                case "NEWID": return "lower(hex(randomblob(4)) || '-' || hex(randomblob(2)) || '-4' || substr(hex(randomblob(2)),2) || '-' || substr('89ab', 1 + (abs(random()) % 4), 1) || substr(hex(randomblob(2)),2) || '-' || hex(randomblob(6)))";
                // Months are added through SQLite date modifiers, which roll an overflowing day
                // forward (a month after January 31 lands in early March); SQL Server's DATEADD
                // moves to the last day of the month instead.
                case "DATEADD":
                    {
                        var (unite, facteur) = Unite(J[a[0].Item1].T);
                        return "strftime('%Y-%m-%d %H:%M:%f', " + Arg(a, 2) + ", ((" + Arg(a, 1) + ") * " + facteur + ") || ' " + unite + "')";
                    }
                // DATEDIFF here truncates the elapsed time, with months taken as 30.4375 days and
                // years as 365.25; SQL Server counts the unit boundaries crossed, so 23:59 to
                // 00:01 the next day is one day there and zero here.
                case "DATEDIFF":
                    {
                        var (unite, _) = Unite(J[a[0].Item1].T);
                        string jours = "(julianday(" + Arg(a, 2) + ") - julianday(" + Arg(a, 1) + "))";
                        // Milliseconds map to "seconds" in Unite, so a millisecond DATEDIFF here
                        // gives whole seconds; SQL Server gives milliseconds.
                        string mult = unite switch { "seconds" => "86400", "minutes" => "1440", "hours" => "24", "months" => "1.0/30.4375", "years" => "1.0/365.25", _ => "1" };
                        return "CAST(" + jours + " * " + mult + " AS INTEGER)";
                    }
                case "CONVERT": return Cast(a[1].Item1, a[1].Item2, a[0].Item1, a[0].Item2);
                case "CAST":
                    {
                        int k = o + 1, prof = 0;
                        for (; k < f; k++) { if (J[k].Sym("(")) prof++; else if (J[k].Sym(")")) prof--; else if (prof == 0 && J[k].Est("AS")) break; }
                        return Cast(o + 1, k, k + 1, f);
                    }
            }
            return null;
        }

        string Cast(int vd, int vf, int td, int tf)
        {
            string type = J[td].T.ToUpperInvariant(), v = Sequence(vd, vf);
            if (type == "DATE") return "date(" + v + ")";
            if (type.StartsWith("DATETIME") || type == "SMALLDATETIME") return "strftime('%Y-%m-%d %H:%M:%f', " + v + ")";
            if (TypesTexte.Contains(type)) return "CAST(" + v + " AS TEXT)";
            if (type is "INT" or "BIGINT" or "SMALLINT" or "TINYINT" or "BIT") return "CAST(" + v + " AS INTEGER)";
            if (type is "FLOAT" or "REAL" or "DECIMAL" or "NUMERIC" or "MONEY") return "CAST(" + v + " AS REAL)";
            return v;
        }

        static (string, string) Unite(string u) => u.ToUpperInvariant() switch
        {
            "YEAR" or "YY" or "YYYY" => ("years", "1"),
            "MONTH" or "MM" or "M" => ("months", "1"),
            "WEEK" or "WK" or "WW" => ("days", "7"),
            "HOUR" or "HH" => ("hours", "1"),
            "MINUTE" or "MI" or "N" => ("minutes", "1"),
            "SECOND" or "SS" or "S" => ("seconds", "1"),
            "MILLISECOND" or "MS" => ("seconds", "0.001"),
            _ => ("days", "1"),
        };
    }

    // ---- DDL ----

    /// <summary>CREATE TABLE: IDENTITY columns become INTEGER PRIMARY KEY AUTOINCREMENT, text columns
    /// compare without case (collation CI_AS, made by Moteur) as SQL Server's default collation does.</summary>
    public static List<Jeton> CreerTable(List<Jeton> j)
    {
        int o = j.FindIndex(t => t.Sym("("));
        if (o < 0) return j;
        int prof = 0, f = o;
        for (int k = o; k < j.Count; k++) { if (j[k].Sym("(")) prof++; else if (j[k].Sym(")") && --prof == 0) { f = k; break; } }
        var elems = Elements(j, o, f);
        string identite = null;
        foreach (var e in elems)
            if (e.Any(t => t.Est("IDENTITY"))) identite = e[0].T;
        var res = j.GetRange(0, o + 1);
        bool premier = true;
        foreach (var e in elems)
        {
            var el = e;
            if (identite != null && (el[0].Est("CONSTRAINT") || el[0].Est("PRIMARY")) && el.Any(t => t.Est("PRIMARY"))
                && el.Any(t => t.T.Equals(identite, StringComparison.OrdinalIgnoreCase))) continue;
            el = Colonne(el);
            if (!premier) res.Add(new Jeton(Sorte.Sym, ","));
            res.AddRange(el); premier = false;
        }
        res.AddRange(j.GetRange(f, j.Count - f));
        return res;
    }

    static List<List<Jeton>> Elements(List<Jeton> j, int o, int f)
    {
        var l = new List<List<Jeton>>(); var cur = new List<Jeton>(); int prof = 0;
        for (int k = o + 1; k < f; k++)
        {
            if (j[k].Sym("(")) prof++; else if (j[k].Sym(")")) prof--;
            if (prof == 0 && j[k].Sym(",")) { l.Add(cur); cur = new List<Jeton>(); continue; }
            cur.Add(j[k]);
        }
        if (cur.Count > 0) l.Add(cur);
        return l;
    }

    /// <summary>One column definition, for CREATE TABLE and ALTER TABLE ADD.</summary>
    public static List<Jeton> Colonne(List<Jeton> e)
    {
        if (e.Count < 2 || e[0].Est("CONSTRAINT") || e[0].Est("PRIMARY") || e[0].Est("FOREIGN") || e[0].Est("UNIQUE") || e[0].Est("CHECK") || e[0].Est("INDEX"))
            return e;
        var r = new List<Jeton> { e[0] };
        int k = 1;
        bool identite = e.Any(t => t.Est("IDENTITY"));
        string type = e[1].T;
        if (identite) r.Add(new Jeton(Sorte.Mot, "INTEGER"));
        else r.Add(e[1]);
        k = 2;
        if (k < e.Count && e[k].Sym("(")) { int p = k; while (p < e.Count && !e[p].Sym(")")) p++; if (!identite) r.AddRange(e.GetRange(k, p - k + 1)); k = p + 1; }
        if (!identite && TypesTexte.Contains(type)) { r.Add(new Jeton(Sorte.Mot, "COLLATE")); r.Add(new Jeton(Sorte.Mot, "CI_AS")); }
        for (; k < e.Count; k++)
        {
            var t = e[k];
            if (t.Est("COLLATE")) { k++; continue; }
            if (t.Est("IDENTITY"))
            {
                if (k + 1 < e.Count && e[k + 1].Sym("(")) while (!e[k].Sym(")")) k++;
                r.Add(new Jeton(Sorte.Mot, "PRIMARY")); r.Add(new Jeton(Sorte.Mot, "KEY")); r.Add(new Jeton(Sorte.Mot, "AUTOINCREMENT"));
                continue;
            }
            if (identite && t.Est("PRIMARY")) { k++; continue; }
            if (t.Est("DEFAULT") && k + 2 < e.Count && e[k + 1].S == Sorte.Mot && e[k + 2].Sym("(") && !e[k + 1].Est("NULL"))
            {
                int p = k + 2, prof = 0;
                for (; p < e.Count; p++) { if (e[p].Sym("(")) prof++; else if (e[p].Sym(")") && --prof == 0) break; }
                r.Add(t); r.Add(new Jeton(Sorte.Sym, "(")); r.AddRange(e.GetRange(k + 1, p - k)); r.Add(new Jeton(Sorte.Sym, ")"));
                k = p; continue;
            }
            r.Add(t);
        }
        return r;
    }

    public static List<List<Jeton>> ElementsAlter(List<Jeton> j, int depuis)
    {
        var l = new List<List<Jeton>>(); var cur = new List<Jeton>(); int prof = 0;
        for (int k = depuis; k < j.Count; k++)
        {
            if (j[k].Sym("(")) prof++; else if (j[k].Sym(")")) prof--;
            if (prof == 0 && j[k].Sym(",")) { l.Add(cur); cur = new List<Jeton>(); continue; }
            cur.Add(j[k]);
        }
        if (cur.Count > 0) l.Add(cur);
        return l;
    }

    public static string Nom(string n)
    {
        n = n.Replace("[", "").Replace("]", "").Trim();
        if (n.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase)) n = n.Substring(4);
        return n.ToLowerInvariant();
    }

    public static long ObjectId(string n)
    {
        uint h = 2166136261;
        foreach (char c in Nom(n)) { h ^= c; h *= 16777619; }
        return h & 0x7FFFFFFF;
    }

    public static object Culture(object v) => v is double d ? d.ToString(CultureInfo.InvariantCulture) : v;
}
