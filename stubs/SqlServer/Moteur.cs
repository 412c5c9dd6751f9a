// Stand-in for SQL Server (not SQL Server): runs one client's statements on the SQLite file, keeping
// its variables, transaction and procedures, and writes the results as TDS tokens.
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

sealed class ErreurSql : Exception { public ErreurSql(string m) : base(m) { } }

sealed class Contexte
{
    public Dictionary<string, object> Vars = new(StringComparer.OrdinalIgnoreCase);
    public HashSet<string> Tables = new(StringComparer.OrdinalIgnoreCase);
    public TdsWriter W;
    public bool Proc, Retour, Sortie;
    public object ValeurRetour;
}

sealed class Moteur : IDisposable
{
    static readonly bool Trace = Environment.GetEnvironmentVariable("TDS_TRACE") == "1";
    /// <summary>The data file given on the command line: catalog master (and logins naming no database).</summary>
    public static string Donnees = "standin.db";
    SqliteConnection db;
    public string Catalogue { get; private set; }
    int tranCount;
    long tranId;

    public Moteur(string catalogue) => Ouvrir(catalogue);

    /// <summary>Each catalog (Initial Catalog, USE) is a SQLite file of its own beside the data file,
    /// named after it: standin.db holds master, standin.TVTools.db the catalog TVTools.</summary>
    public static string Fichier(string catalogue)
    {
        if (string.IsNullOrEmpty(catalogue) || catalogue.Equals("master", StringComparison.OrdinalIgnoreCase)) return Donnees;
        string nom = System.Text.RegularExpressions.Regex.Replace(catalogue.ToLowerInvariant(), @"[^a-z0-9_\-]", "_");
        string plein = Path.GetFullPath(Donnees);
        return Path.Combine(Path.GetDirectoryName(plein), Path.GetFileNameWithoutExtension(plein) + "." + nom + Path.GetExtension(plein));
    }

    void Ouvrir(string catalogue)
    {
        db?.Dispose();
        Catalogue = string.IsNullOrEmpty(catalogue) ? "master" : catalogue;
        db = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = Fichier(catalogue), DefaultTimeout = 30, Pooling = false }.ToString());
        db.Open();
        db.CreateFunction("OBJECT_ID", (string n) => n == null ? (long?)null : TSql.ObjectId(n));
        db.CreateFunction("OBJECT_ID", (string n, string t) => n == null ? (long?)null : TSql.ObjectId(n));
        db.CreateCollation("CI_AS", (a, b) => string.Compare(a, b, CultureInfo.InvariantCulture, CompareOptions.IgnoreCase));
        db.CreateFunction("xml_value", (string x, string chemin, string type) => Xml.Valeur(x, chemin, type));
        db.CreateFunction("xml_modify", (string x, string chemin, object valeur) => Xml.Modifier(x, chemin, valeur));
        foreach (var s in new[]
        {
            "PRAGMA journal_mode=WAL",
            "CREATE TABLE IF NOT EXISTS main.__procs(name TEXT PRIMARY KEY COLLATE NOCASE, texte TEXT)",
            "CREATE TEMP VIEW sys_objects AS SELECT name COLLATE NOCASE AS name, OBJECT_ID(name) AS object_id, CASE type WHEN 'table' THEN 'U' ELSE 'V' END AS type FROM main.sqlite_master WHERE type IN ('table','view') UNION ALL SELECT name, OBJECT_ID(name), 'P' FROM main.__procs",
            "CREATE TEMP VIEW sys_tables AS SELECT name COLLATE NOCASE AS name, OBJECT_ID(name) AS object_id FROM main.sqlite_master WHERE type='table'",
            "CREATE TEMP VIEW sys_procedures AS SELECT name, OBJECT_ID(name) AS object_id FROM main.__procs",
            "CREATE TABLE IF NOT EXISTS main.__modules(name TEXT PRIMARY KEY COLLATE NOCASE, definition TEXT)",
            "CREATE TEMP VIEW sys_sql_modules AS SELECT OBJECT_ID(p.name) AS object_id, IFNULL(m.definition, 'CREATE PROCEDURE ' || p.name || ' ' || p.texte) AS definition FROM main.__procs p LEFT JOIN main.__modules m ON m.name = p.name",
            "CREATE TEMP VIEW sys_indexes AS SELECT name COLLATE NOCASE AS name, OBJECT_ID(tbl_name) AS object_id FROM main.sqlite_master WHERE type='index'",
            "CREATE TEMP VIEW sys_columns AS SELECT p.name COLLATE NOCASE AS name, OBJECT_ID(m.name) AS object_id, p.cid + 1 AS column_id FROM main.sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type='table'",
            // default constraints: those added by ALTER TABLE .. ADD CONSTRAINT .. DEFAULT .. FOR (kept in __defaults),
            // and DEFAULTs written in CREATE TABLE / ADD column (SQLite keeps no name for them: DF_table_column)
            "CREATE TABLE IF NOT EXISTS main.__defaults(name TEXT PRIMARY KEY COLLATE NOCASE, tbl TEXT COLLATE NOCASE, col TEXT COLLATE NOCASE, definition TEXT)",
            "CREATE TEMP VIEW sys_default_constraints AS SELECT d.name AS name, OBJECT_ID(d.tbl) AS object_id, OBJECT_ID(d.tbl) AS parent_object_id, p.cid + 1 AS parent_column_id, d.definition AS definition, 'D' AS type FROM main.__defaults d JOIN pragma_table_info(d.tbl) p ON p.name = d.col COLLATE NOCASE"
                + " UNION ALL SELECT 'DF_' || m.name || '_' || p.name, OBJECT_ID('DF_' || m.name || '_' || p.name), OBJECT_ID(m.name), p.cid + 1, '(' || p.dflt_value || ')', 'D' FROM main.sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type='table' AND p.dflt_value IS NOT NULL",
            "CREATE TEMP VIEW information_schema_tables AS SELECT '" + Catalogue.Replace("'", "''") + "' AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, name COLLATE NOCASE AS TABLE_NAME, 'BASE TABLE' AS TABLE_TYPE FROM main.sqlite_master WHERE type='table'",
            "CREATE TEMP VIEW information_schema_columns AS SELECT '" + Catalogue.Replace("'", "''") + "' AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, m.name COLLATE NOCASE AS TABLE_NAME, p.name COLLATE NOCASE AS COLUMN_NAME, p.type AS DATA_TYPE FROM main.sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type='table'",
        })
            Brut(s);
    }

    public void Dispose() => db.Dispose();

    void Brut(string sql) { using var c = db.CreateCommand(); c.CommandText = sql; c.ExecuteNonQuery(); }

    // ---- requests ----

    string lot; // text of the batch being run (a CREATE PROCEDURE batch's text is its sys.sql_modules definition)

    /// <summary>A SQL batch (or sp_executesql when <paramref name="vars"/> holds the parameters).</summary>
    public void Lot(string sql, Dictionary<string, object> vars, TdsWriter w, bool rpc)
    {
        var ctx = new Contexte { W = w, Proc = rpc };
        lot = sql;
        if (vars != null) foreach (var kv in vars) ctx.Vars[kv.Key] = kv.Value;
        bool erreur = Executer(() => Liste(TSql.Analyser(sql), ctx), w);
        if (rpc) { w.ReturnStatus(0); w.Done(0xFE, erreur ? 2 : 0, 0, 0); }
        else w.Done(0xFD, erreur ? 2 : 0, 0, 0);
    }

    /// <summary>An RPC call of a procedure created earlier with CREATE PROCEDURE.</summary>
    public void Appel(string nom, List<(string Nom, object Valeur)> args, TdsWriter w)
    {
        var ctx = new Contexte { W = w, Proc = true };
        bool erreur = Executer(() => AppelProc(nom, args, ctx), w);
        w.ReturnStatus(ctx.ValeurRetour == null ? 0 : Convert.ToInt32(ctx.ValeurRetour, CultureInfo.InvariantCulture));
        w.Done(0xFE, erreur ? 2 : 0, 0, 0);
    }

    public void Transaction(int requete, TdsWriter w)
    {
        if (requete == 5) Debut(w);
        else if (requete == 7) Fin(w, true);
        else if (requete == 8) Fin(w, false);
        w.Done(0xFD, 0, 0, 0);
    }

    public void Reinitialiser() { if (tranCount > 0) Fin(null, false); }

    bool Executer(Action a, TdsWriter w)
    {
        try { a(); return false; }
        catch (Exception e)
        {
            if (e is not (SqliteException or ErreurSql)) Console.Error.WriteLine("stand-in: " + e);
            string m = e is SqliteException ? System.Text.RegularExpressions.Regex.Replace(e.Message, @"^SQLite Error \d+: '(.*)'\.$", "$1", System.Text.RegularExpressions.RegexOptions.Singleline) : e.Message;
            w.Error(e is SqliteException s2 && s2.SqliteErrorCode == 19 ? 2627 : 50000, m);
            return true;
        }
    }

    // ---- statements ----

    void Liste(List<Instr> l, Contexte ctx)
    {
        foreach (var i in l) { if (ctx.Retour || ctx.Sortie) return; Une(i, ctx); }
    }

    void Une(Instr i, Contexte ctx)
    {
        switch (i)
        {
            case Bloc b when b.Attrape != null:
                try { Liste(b.Corps, ctx); }
                catch (Exception e) when (e is SqliteException or ErreurSql) { Liste(b.Attrape.Corps, ctx); }
                break;
            case Bloc b: Liste(b.Corps, ctx); break;
            case Si s:
                if (!s.Boucle) { if (Vrai(s.Cond, ctx)) Une(s.Alors, ctx); else if (s.Sinon != null) Une(s.Sinon, ctx); }
                else for (int n = 0; !ctx.Retour && Vrai(s.Cond, ctx); n++)
                    {
                        if (n > 100000) throw new ErreurSql("WHILE loop does not end.");
                        Une(s.Alors, ctx);
                        if (ctx.Sortie) { ctx.Sortie = false; break; }
                    }
                break;
            case Simple s: Phrase(s.J, ctx); break;
        }
    }

    bool Vrai(List<Jeton> cond, Contexte ctx)
    {
        var v = Scalaire("SELECT CASE WHEN " + Reecrire(cond, ctx) + " THEN 1 ELSE 0 END", ctx);
        return Convert.ToInt64(v) != 0;
    }

    object Scalaire(string sql, Contexte ctx)
    {
        using var c = Commande(sql, ctx);
        var v = c.ExecuteScalar();
        return v is DBNull ? null : v;
    }

    string Reecrire(List<Jeton> j, Contexte ctx) => TSql.Reecrire(j,
        t => ctx.Tables.Contains(t.T) ? "\"tv_" + t.T.Substring(1) + "\"" : t.T,
        t => ctx.Vars.TryGetValue(t.T, out var v) && v is string);

    SqliteCommand Commande(string sql, Contexte ctx)
    {
        var c = db.CreateCommand();
        c.CommandText = sql;
        if (Trace) Console.Error.WriteLine("sqlite: " + sql);
        foreach (var t in TSql.Jetons(sql))
        {
            if (t.S != Sorte.Var || t.T.StartsWith("@@") || c.Parameters.Contains(t.T)) continue;
            if (!ctx.Vars.TryGetValue(t.T, out var v)) throw new ErreurSql("Must declare the scalar variable \"" + t.T + "\".");
            c.Parameters.AddWithValue(t.T, v ?? DBNull.Value);
        }
        return c;
    }

    void Phrase(List<Jeton> j, Contexte ctx)
    {
        var t0 = j[0];
        string m = t0.T.ToUpperInvariant();
        if (t0.S != Sorte.Mot) { Resultats(Reecrire(j, ctx), ctx, 0); return; }
        switch (m)
        {
            case "SET":
                if (j.Count > 2 && j[1].S == Sorte.Var)
                {
                    var expr = j.GetRange(3, j.Count - 3);
                    object v = Scalaire("SELECT " + Reecrire(expr, ctx), ctx);
                    if (j[2].Sym("+=")) v = ctx.Vars[j[1].T] is string a ? a + v : Convert.ToDouble(ctx.Vars[j[1].T]) + Convert.ToDouble(v);
                    ctx.Vars[j[1].T] = v;
                }
                return; // SET NOCOUNT, SET XACT_ABORT, ...: session options the stand-in does not need
            case "DECLARE": Declarer(j, ctx); return;
            case "PRINT": return;
            case "USE":
                {
                    if (tranCount > 0) throw new ErreurSql("USE is not allowed in a transaction by the stand-in.");
                    string avant = Catalogue;
                    Ouvrir(j[1].T);
                    ctx.W?.EnvChange(1, Catalogue, avant);
                    return;
                }
            case "RAISERROR":
                {
                    var a = TSql.ElementsAlter(j.GetRange(2, j.Count - 3), 0).Select(e => Scalaire("SELECT " + Reecrire(e, ctx), ctx)).ToList();
                    int n = 3;
                    string msg = System.Text.RegularExpressions.Regex.Replace(Convert.ToString(a[0]) ?? "", "%[sdiu]", _ => n < a.Count ? Convert.ToString(a[n++], CultureInfo.InvariantCulture) : "");
                    if (a.Count > 1 && Convert.ToInt32(a[1]) <= 10) return;
                    throw new ErreurSql(msg);
                }
            case "THROW":
                throw new ErreurSql(j.FirstOrDefault(x => x.S == Sorte.Chaine)?.T ?? "Error raised.");
            case "RETURN":
                if (j.Count > 1) ctx.ValeurRetour = Scalaire("SELECT " + Reecrire(j.GetRange(1, j.Count - 1), ctx), ctx);
                ctx.Retour = true; return;
            case "BREAK": ctx.Sortie = true; return;
            case "CONTINUE": return;
            case "BEGIN": Debut(ctx.W); return;
            case "COMMIT": Fin(ctx.W, true); return;
            case "ROLLBACK": Fin(ctx.W, false); return;
            case "EXEC": case "EXECUTE": Exec(j, ctx); return;
            case "CREATE": case "ALTER": case "DROP":
                if (Ddl(j, ctx)) return;
                break;
            case "SELECT":
                {
                    int k = 1;
                    if (k < j.Count && j[k].Est("TOP")) k += j[k + 1].Sym("(") ? j.FindIndex(k, x => x.Sym(")")) - k + 1 : 2;
                    if (k + 1 < j.Count && j[k].S == Sorte.Var && j[k + 1].Sym("=")) { Affecter(j, ctx); return; }
                }
                break;
            case "UPDATE":
                {
                    // UPDATE T SET T.[col] = ...: SQLite takes bare column names there
                    int set = j.FindIndex(t => t.Est("SET")), prof = 0;
                    for (int k = set + 1; set > 0 && k + 3 < j.Count && !(prof == 0 && (j[k].Est("WHERE") || j[k].Est("FROM"))); k++)
                    {
                        if (j[k].Sym("(")) prof++; else if (j[k].Sym(")")) prof--;
                        if (prof == 0 && (j[k - 1].Est("SET") || j[k - 1].Sym(",")) && j[k + 1].Sym(".") && j[k + 3].Sym("=")) j.RemoveRange(k, 2);
                    }
                }
                if (MiseAJourVariables(j, ctx)) return;
                break;
            case "MERGE": Fusion(j, ctx); return;
            case "TRUNCATE": Resultats("DELETE FROM " + Reecrire(j.GetRange(2, j.Count - 2), ctx), ctx, 0xC4); return;
        }
        int cmd = m switch { "SELECT" => 0xC1, "INSERT" => 0xC3, "DELETE" => 0xC4, "UPDATE" => 0xC5, _ => 0 };
        Resultats(Reecrire(j, ctx), ctx, cmd);
    }

    /// <summary>MERGE target USING source ON cond WHEN MATCHED THEN UPDATE SET .. WHEN NOT MATCHED THEN
    /// INSERT (..) VALUES (..): run as UPDATE .. FROM source WHERE cond, then INSERT .. SELECT .. FROM source
    /// WHERE NOT EXISTS (the target row for cond), which SQLite takes without a unique key.</summary>
    void Fusion(List<Jeton> j, Contexte ctx)
    {
        int k = 1, prof = 0;
        if (j[k].Est("INTO")) k++;
        var cible = new List<Jeton>();
        while (k < j.Count && !j[k].Est("WITH") && !j[k].Est("AS") && !j[k].Est("USING")) cible.Add(j[k++]);
        if (k < j.Count && j[k].Est("WITH")) k = Fermante(j, k + 1) + 1;
        if (k < j.Count && j[k].Est("AS")) k++;
        Jeton aliasCible = j[k].Est("USING") ? cible[^1] : j[k++];
        if (!j[k].Est("USING")) throw new ErreurSql("Incorrect syntax near '" + j[k].T + "' (MERGE).");
        k++;
        var source = new List<Jeton>();
        int o = k, f = j[k].Sym("(") ? Fermante(j, k) : k;
        if (f == k) while (k < j.Count && !j[k].Est("AS") && !j[k].Est("ON")) source.Add(j[k++]);
        else k = f + 1;
        if (k < j.Count && j[k].Est("AS")) k++;
        Jeton aliasSource = j[k].Est("ON") ? source[^1] : j[k++];
        var colonnes = new List<Jeton>();
        if (j[k].Sym("(")) { int g = Fermante(j, k); colonnes = j.GetRange(k + 1, g - k - 1).Where(t => !t.Sym(",")).ToList(); k = g + 1; }
        if (source.Count == 0)
        {
            source.Add(new(Sorte.Sym, "("));
            if (j[o + 1].Est("VALUES"))
            {
                // (VALUES (a, b), (c, d)) AS s (x, y) -> (SELECT a AS x, b AS y UNION ALL SELECT c, d)
                foreach (var ligne in TSql.ElementsAlter(j.GetRange(o + 2, f - o - 2), 0))
                {
                    if (source.Count > 1) { source.Add(new(Sorte.Mot, "UNION")); source.Add(new(Sorte.Mot, "ALL")); }
                    source.Add(new(Sorte.Mot, "SELECT"));
                    var vals = TSql.ElementsAlter(ligne.GetRange(1, ligne.Count - 2), 0);
                    for (int v = 0; v < vals.Count; v++)
                    {
                        if (v > 0) source.Add(new(Sorte.Sym, ","));
                        source.AddRange(vals[v]);
                        if (v < colonnes.Count) { source.Add(new(Sorte.Mot, "AS")); source.Add(colonnes[v]); }
                    }
                }
            }
            else source.AddRange(j.GetRange(o + 1, f - o - 1));
            source.Add(new(Sorte.Sym, ")"));
        }
        if (!j[k].Est("ON")) throw new ErreurSql("Incorrect syntax near '" + j[k].T + "' (MERGE).");
        var quand = new List<List<Jeton>>();
        var cond = new List<Jeton>();
        for (k++; k < j.Count; k++)
        {
            if (j[k].Sym("(")) prof++; else if (j[k].Sym(")")) prof--;
            if (prof == 0 && j[k].Est("WHEN")) quand.Add(new List<Jeton>());
            if (quand.Count == 0) cond.Add(j[k]); else quand[^1].Add(j[k]);
        }
        List<Jeton> De() => new List<Jeton> { new(Sorte.Mot, "FROM") }.Concat(source).Append(new(Sorte.Mot, "AS")).Append(aliasSource).ToList();
        List<Jeton> Ou(List<Jeton> et)
        {
            var w = new List<Jeton> { new(Sorte.Mot, "WHERE"), new(Sorte.Sym, "(") };
            w.AddRange(cond); w.Add(new(Sorte.Sym, ")"));
            if (et.Count > 0) { w.Add(new(Sorte.Mot, "AND")); w.Add(new(Sorte.Sym, "(")); w.AddRange(et); w.Add(new(Sorte.Sym, ")")); }
            return w;
        }
        // WHEN MATCHED first: the UPDATE must not see the rows the INSERT adds
        foreach (var q in quand.OrderBy(q => q[1].Est("NOT") ? 1 : 0))
        {
            int alors = q.FindIndex(t => t.Est("THEN"));
            bool non = q[1].Est("NOT");
            int a = q.FindIndex(t => t.Est("AND"));
            var et = a > 0 && a < alors ? q.GetRange(a + 1, alors - a - 1) : new List<Jeton>();
            var action = q.GetRange(alors + 1, q.Count - alors - 1);
            var phrase = new List<Jeton>();
            if (!non && action[0].Est("UPDATE"))
            {
                phrase.Add(action[0]); phrase.AddRange(cible); phrase.Add(new(Sorte.Mot, "AS")); phrase.Add(aliasCible);
                phrase.AddRange(action.Skip(1)); phrase.AddRange(De()); phrase.AddRange(Ou(et));
            }
            else if (non && action[0].Est("INSERT"))
            {
                int val = action.FindIndex(t => t.Est("VALUES"));
                phrase.Add(action[0]); phrase.Add(new(Sorte.Mot, "INTO")); phrase.AddRange(cible);
                phrase.AddRange(action.GetRange(1, val - 1));
                phrase.Add(new(Sorte.Mot, "SELECT"));
                phrase.AddRange(action.GetRange(val + 2, Fermante(action, val + 1) - val - 2));
                phrase.AddRange(De());
                phrase.Add(new(Sorte.Mot, "WHERE")); phrase.Add(new(Sorte.Mot, "NOT")); phrase.Add(new(Sorte.Mot, "EXISTS")); phrase.Add(new(Sorte.Sym, "("));
                phrase.Add(new(Sorte.Mot, "SELECT")); phrase.Add(new(Sorte.Nombre, "1")); phrase.Add(new(Sorte.Mot, "FROM"));
                phrase.AddRange(cible); phrase.Add(new(Sorte.Mot, "AS")); phrase.Add(aliasCible); phrase.AddRange(Ou(new List<Jeton>()));
                phrase.Add(new(Sorte.Sym, ")"));
                if (et.Count > 0) { phrase.Add(new(Sorte.Mot, "AND")); phrase.Add(new(Sorte.Sym, "(")); phrase.AddRange(et); phrase.Add(new(Sorte.Sym, ")")); }
            }
            else throw new ErreurSql("MERGE action '" + TSql.Texte(q) + "' is not handled by the stand-in.");
            Phrase(phrase, ctx);
        }
    }

    static int Fermante(List<Jeton> j, int i)
    {
        int prof = 0;
        for (int k = i; k < j.Count; k++) { if (j[k].Sym("(")) prof++; else if (j[k].Sym(")") && --prof == 0) return k; }
        return j.Count - 1;
    }

    void Declarer(List<Jeton> j, Contexte ctx)
    {
        foreach (var e in TSql.ElementsAlter(j, 1))
        {
            if (e.Count == 0 || e[0].S != Sorte.Var) continue;
            int k = 1; if (k < e.Count && e[k].Est("AS")) k++;
            if (k < e.Count && e[k].Est("TABLE"))
            {
                ctx.Tables.Add(e[0].T);
                var def = new List<Jeton> { new(Sorte.Mot, "CREATE"), new(Sorte.Mot, "TEMP"), new(Sorte.Mot, "TABLE"), new(Sorte.Ident, "tv_" + e[0].T.Substring(1)) };
                def.AddRange(e.GetRange(k + 1, e.Count - k - 1));
                Brut("DROP TABLE IF EXISTS temp.\"tv_" + e[0].T.Substring(1) + "\"");
                Brut(Reecrire(TSql.CreerTable(def), ctx));
                continue;
            }
            int eg = e.FindIndex(x => x.Sym("="));
            ctx.Vars[e[0].T] = eg < 0 ? null : Scalaire("SELECT " + Reecrire(e.GetRange(eg + 1, e.Count - eg - 1), ctx), ctx);
        }
    }

    /// <summary>SELECT @a = x, @b = y FROM ...: the last row read sets the variables.</summary>
    void Affecter(List<Jeton> j, Contexte ctx)
    {
        var noms = new List<string>();
        var r = new List<Jeton> { j[0] };
        int prof = 0;
        for (int k = 1; k < j.Count; k++)
        {
            var t = j[k];
            if (t.Sym("(")) prof++; else if (t.Sym(")")) prof--;
            if (prof == 0 && t.S == Sorte.Var && k + 1 < j.Count && j[k + 1].Sym("=") && (j[k - 1].Sym(",") || j[k - 1].Est("SELECT") || j[k - 1].Est("TOP") || j[k - 2].Est("TOP")))
            { noms.Add(t.T); k++; continue; }
            r.Add(t);
        }
        int from = r.FindIndex(t => t.Est("FROM"));
        if (from > 0 && r.Skip(1).Take(from - 1).Any(t => t.S == Sorte.Var && noms.Contains(t.T, StringComparer.OrdinalIgnoreCase)))
        {
            // SELECT @s = @s + x FROM ...: each row sees the value the row before left
            int k = 1;
            if (r[1].Est("TOP")) k = r[2].Sym("(") ? r.FindIndex(x => x.Sym(")")) + 1 : 3;
            var lignes = new List<Jeton>(r.Take(k)) { new(Sorte.Sym, "*") };
            lignes.AddRange(r.Skip(from));
            var exprs = new List<Jeton>(r.Skip(k).Take(from - k));
            using var c0 = Commande(Reecrire(lignes, ctx), ctx);
            using var rd0 = c0.ExecuteReader();
            var parLigne = new Contexte { W = ctx.W, Vars = ctx.Vars, Tables = ctx.Tables };
            var noms0 = Enumerable.Range(0, rd0.FieldCount).Select(rd0.GetName).ToList();
            string sql = "SELECT " + Reecrire(exprs, ctx) + " FROM (SELECT " + string.Join(", ", noms0.Select((n, i) => "@__c" + i + " AS \"" + n + "\"")) + ")";
            while (rd0.Read())
            {
                for (int i = 0; i < noms0.Count; i++) ctx.Vars["@__c" + i] = rd0.IsDBNull(i) ? null : rd0.GetValue(i);
                using var c1 = Commande(sql, ctx);
                using var rd1 = c1.ExecuteReader();
                if (rd1.Read()) for (int i = 0; i < noms.Count && i < rd1.FieldCount; i++) ctx.Vars[noms[i]] = rd1.IsDBNull(i) ? null : rd1.GetValue(i);
            }
            return;
        }
        using var c = Commande(Reecrire(r, ctx), ctx);
        using var rd = c.ExecuteReader();
        while (rd.Read())
            for (int i = 0; i < noms.Count && i < rd.FieldCount; i++) ctx.Vars[noms[i]] = rd.IsDBNull(i) ? null : rd.GetValue(i);
    }

    /// <summary>UPDATE t SET @v = col, col = col + 1 WHERE ...: the variables take the values from
    /// before the update (read first, in the same transaction), the columns are updated.</summary>
    bool MiseAJourVariables(List<Jeton> j, Contexte ctx)
    {
        int set = j.FindIndex(t => t.Est("SET"));
        if (set < 0) return false;
        int where = j.FindIndex(set, t => t.Est("WHERE"));
        if (where < 0) where = j.Count;
        var elems = TSql.ElementsAlter(j.GetRange(0, where), set + 1);
        var vars = elems.Where(e => e.Count > 2 && e[0].S == Sorte.Var && e[1].Sym("=")).ToList();
        if (vars.Count == 0) return false;
        var lecture = new List<Jeton> { new(Sorte.Mot, "SELECT") };
        foreach (var e in vars) { if (lecture.Count > 1) lecture.Add(new(Sorte.Sym, ",")); lecture.AddRange(e.Skip(2)); }
        lecture.Add(new(Sorte.Mot, "FROM"));
        lecture.AddRange(j.GetRange(1, set - 1));
        lecture.AddRange(j.Skip(where));
        using (var c = Commande(Reecrire(lecture, ctx), ctx))
        using (var rd = c.ExecuteReader())
            while (rd.Read()) for (int i = 0; i < vars.Count; i++) ctx.Vars[vars[i][0].T] = rd.IsDBNull(i) ? null : rd.GetValue(i);
        var reste = elems.Except(vars).ToList();
        if (reste.Count == 0) return true;
        var maj = j.GetRange(0, set + 1);
        for (int i = 0; i < reste.Count; i++) { if (i > 0) maj.Add(new(Sorte.Sym, ",")); maj.AddRange(reste[i]); }
        maj.AddRange(j.Skip(where));
        Resultats(Reecrire(maj, ctx), ctx, 0xC5);
        return true;
    }

    void Exec(List<Jeton> j, Contexte ctx)
    {
        if (j.Count > 1 && j[1].Sym("("))
        {
            var texte = Scalaire("SELECT " + Reecrire(j.GetRange(2, j.Count - 3), ctx), ctx) as string;
            var sous = new Contexte { W = ctx.W, Proc = ctx.Proc };
            Liste(TSql.Analyser(texte ?? ""), sous);
            return;
        }
        int k = 1;
        Jeton retour = null;
        if (j.Count > 3 && j[1].S == Sorte.Var && j[2].Sym("=")) { retour = j[1]; k = 3; }
        string nom = j[k].T;
        while (k + 2 < j.Count && j[k + 1].Sym(".")) { k += 2; nom = j[k].T; }
        var args = new List<(string, object)>();
        foreach (var e in TSql.ElementsAlter(j, k + 1))
        {
            if (e.Count == 0) continue;
            string n = null; int d = 0;
            if (e.Count > 2 && e[0].S == Sorte.Var && e[1].Sym("=")) { n = e[0].T; d = 2; }
            int f = e.Count; if (e[^1].Est("OUTPUT") || e[^1].Est("OUT")) f--;
            args.Add((n, Scalaire("SELECT " + Reecrire(e.GetRange(d, f - d), ctx), ctx)));
        }
        if (nom.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            var sous = new Contexte { W = ctx.W, Proc = true };
            foreach (var (n, v) in args.Skip(2)) if (n != null) sous.Vars[n] = v;
            Liste(TSql.Analyser(args[0].Item2 as string ?? ""), sous);
            return;
        }
        var c2 = new Contexte { W = ctx.W, Proc = true };
        AppelProc(nom, args, c2);
        if (retour != null) ctx.Vars[retour.T] = c2.ValeurRetour ?? 0L;
    }

    void AppelProc(string nom, List<(string Nom, object Valeur)> args, Contexte ctx)
    {
        var texte = Scalaire("SELECT texte FROM main.__procs WHERE name = '" + TSql.Nom(nom).Replace("'", "''") + "'", ctx) as string;
        if (texte == null) throw new ErreurSql("Could not find stored procedure '" + nom + "'.");
        var j = TSql.Jetons(texte);
        int k = 0;
        int prof = 0;
        var decl = new List<Jeton>();
        for (; k < j.Count; k++)
        {
            if (j[k].Sym("(")) prof++; else if (j[k].Sym(")")) prof--;
            if (prof == 0 && j[k].Est("AS")) break;
            decl.Add(j[k]);
        }
        int pos = 0;
        foreach (var e in TSql.ElementsAlter(decl, decl.Count > 0 && decl[0].Sym("(") ? 1 : 0))
        {
            var el = e.Where(x => !x.Sym(")") || e.IndexOf(x) != e.Count - 1).ToList();
            if (el.Count == 0 || el[0].S != Sorte.Var) continue;
            int eg = el.FindIndex(x => x.Sym("="));
            object defaut = null;
            if (eg >= 0) defaut = Scalaire("SELECT " + Reecrire(el.GetRange(eg + 1, el.Count - eg - 1).Where(x => !x.Est("OUTPUT") && !x.Est("OUT")).ToList(), ctx), ctx);
            var a = args.FirstOrDefault(x => x.Nom != null && string.Equals(x.Nom, el[0].T, StringComparison.OrdinalIgnoreCase));
            if (a.Nom != null) ctx.Vars[el[0].T] = a.Valeur;
            else if (pos < args.Count && args[pos].Nom == null) ctx.Vars[el[0].T] = args[pos].Valeur;
            else ctx.Vars[el[0].T] = defaut;
            pos++;
        }
        var corps = TSql.Texte(j.GetRange(k + 1, j.Count - k - 1));
        Liste(TSql.Analyser(corps), ctx);
    }

    /// <summary>DDL the stand-in rewrites itself; false when the statement just goes through the
    /// general rewriting.</summary>
    bool Ddl(List<Jeton> j, Contexte ctx)
    {
        int k = 1;
        if (j.Count > 3 && j[1].Est("OR") && j[2].Est("ALTER")) k = 3;
        if (k < j.Count && (j[k].Est("PROCEDURE") || j[k].Est("PROC")))
        {
            string nom = TSql.Nom(j[k + 1].T);
            int d = k + 2;
            while (d + 1 < j.Count && j[d].Sym(".")) { nom = TSql.Nom(j[d + 1].T); d += 2; }
            if (j[0].Est("DROP"))
            {
                using var c0 = db.CreateCommand(); c0.CommandText = "DELETE FROM main.__procs WHERE name = $n; DELETE FROM main.__modules WHERE name = $n"; c0.Parameters.AddWithValue("$n", nom); c0.ExecuteNonQuery();
                return true;
            }
            using var c = db.CreateCommand();
            c.CommandText = (j[0].Est("CREATE") && k == 1 ? "INSERT" : "INSERT OR REPLACE") + " INTO main.__procs(name, texte) VALUES ($n, $t)";
            c.Parameters.AddWithValue("$n", nom);
            c.Parameters.AddWithValue("$t", TSql.Texte(j.GetRange(d, j.Count - d)));
            try { c.ExecuteNonQuery(); }
            catch (SqliteException) { throw new ErreurSql("There is already an object named '" + nom + "' in the database."); }
            using (var c1 = db.CreateCommand())
            {
                // the source text with its comments when the batch is the CREATE itself, else the statement's tokens
                var premier = lot == null ? null : TSql.Jetons(lot).FirstOrDefault();
                c1.CommandText = "INSERT OR REPLACE INTO main.__modules(name, definition) VALUES ($n, $d)";
                c1.Parameters.AddWithValue("$n", nom);
                c1.Parameters.AddWithValue("$d", premier != null && premier.Est(j[0].T) ? lot.Trim() : TSql.Texte(j));
                c1.ExecuteNonQuery();
            }
            ctx.W?.Done(ctx.Proc ? 0xFF : 0xFD, 1, 0, 0);
            return true;
        }
        if (j[0].Est("CREATE") && j[1].Est("TABLE"))
        {
            if (j[2].S == Sorte.Mot && j[2].T.StartsWith("#")) j[2] = new Jeton(Sorte.Ident, "tmp_" + j[2].T.TrimStart('#'));
            Resultats(Reecrire(TSql.CreerTable(j), ctx), ctx, 0);
            return true;
        }
        if (j[0].Est("CREATE") && j.Any(t => t.Est("INDEX")))
        {
            int inc = j.FindIndex(t => t.Est("INCLUDE"));
            var l = inc < 0 ? j : j.Take(inc).Concat(j.Skip(inc + 1).SkipWhile(t => !t.Sym(")")).Skip(1)).ToList();
            Resultats(Reecrire(l, ctx), ctx, 0);
            return true;
        }
        if (j[0].Est("ALTER") && j[1].Est("TABLE"))
        {
            int a = 3; while (a + 1 < j.Count && j[a].Sym(".")) a += 2;
            var table = Reecrire(j.GetRange(2, a - 2), ctx);
            if (a < j.Count && j[a].Est("ADD"))
            {
                int df = a + 1 < j.Count && j[a + 1].Est("CONSTRAINT") ? a + 3 : a + 1, pour = j.FindIndex(df, t => t.Est("FOR"));
                if (df < j.Count && j[df].Est("DEFAULT") && pour > df + 1 && pour + 1 < j.Count)
                {
                    AjouterDefaut(j[a - 1].T, j[pour + 1].T, df == a + 3 ? j[a + 2].T : "DF_" + j[a - 1].T + "_" + j[pour + 1].T, j.GetRange(df + 1, pour - df - 1), ctx);
                    return true;
                }
                if (a + 1 < j.Count && (j[a + 1].Est("CONSTRAINT") || j[a + 1].Est("PRIMARY") || j[a + 1].Est("FOREIGN") || j[a + 1].Est("UNIQUE") || j[a + 1].Est("CHECK") || j[a + 1].Est("DEFAULT")))
                    return true; // other constraints added later are not kept by the stand-in
                foreach (var e in TSql.ElementsAlter(j, j[a + 1].Est("COLUMN") ? a + 2 : a + 1))
                    Resultats("ALTER TABLE " + table + " ADD COLUMN " + Reecrire(TSql.Colonne(e), ctx), ctx, 0);
                return true;
            }
            if (a + 1 < j.Count && j[a].Est("DROP") && j[a + 1].Est("COLUMN"))
            {
                foreach (var e in TSql.ElementsAlter(j, a + 2)) Resultats("ALTER TABLE " + table + " DROP COLUMN " + Reecrire(e, ctx), ctx, 0);
                return true;
            }
            if (a + 2 < j.Count && j[a].Est("DROP") && j[a + 1].Est("CONSTRAINT"))
            {
                string nom = j[j.Count - 1].T;
                Brut("DROP TRIGGER IF EXISTS main.\"" + nom.Replace("\"", "\"\"") + "\"");
                using var c = db.CreateCommand(); c.CommandText = "DELETE FROM main.__defaults WHERE name = $n"; c.Parameters.AddWithValue("$n", nom); c.ExecuteNonQuery();
                return true;
            }
            if (a + 2 < j.Count && j[a].Est("ALTER") && j[a + 1].Est("COLUMN"))
            {
                // SQLite cannot change a column's type: ALTER COLUMN is taken as a no-op only when the column exists and
                // its stored type has the same affinity as the new one (SQLite stores any value in any column anyway);
                // NULL / NOT NULL changes are not applied.
                var e = TSql.ElementsAlter(j, a + 2)[0];
                string ancien = null;
                using (var c = db.CreateCommand())
                {
                    c.CommandText = "SELECT type FROM pragma_table_info($t) WHERE name = $c COLLATE NOCASE";
                    c.Parameters.AddWithValue("$t", j[a - 1].T); c.Parameters.AddWithValue("$c", e[0].T);
                    ancien = c.ExecuteScalar() as string;
                }
                if (ancien == null) throw new ErreurSql("Invalid column name '" + e[0].T + "'.");
                string nouveau = e.Count > 1 ? e[1].T : "";
                if (Affinite(ancien) != Affinite(nouveau))
                    throw new ErreurSql("ALTER COLUMN " + e[0].T + " from " + ancien + " to " + nouveau + " is not supported by the SQL Server stand-in.");
                return true;
            }
            return true; // other ALTER TABLE forms: nothing to do
        }
        return false;
    }

    /// <summary>SQLite's type affinity of a declared type (its rules of section 3.1 of "Datatypes In SQLite").</summary>
    static string Affinite(string type)
    {
        type = type.ToUpperInvariant();
        if (type.Contains("INT")) return "INTEGER";
        if (type.Contains("CHAR") || type.Contains("CLOB") || type.Contains("TEXT")) return "TEXT";
        if (type.Length == 0 || type.Contains("BLOB")) return "BLOB";
        if (type.Contains("REAL") || type.Contains("FLOA") || type.Contains("DOUB")) return "REAL";
        return "NUMERIC";
    }

    /// <summary>ALTER TABLE t ADD [CONSTRAINT name] DEFAULT expr FOR col: SQLite cannot give an existing column a
    /// default, so the constraint is kept in __defaults (for sys.default_constraints) and applied by a trigger that
    /// fills the column after an insert left it NULL (an explicit NULL is filled too).</summary>
    void AjouterDefaut(string table, string colonne, string nom, List<Jeton> expr, Contexte ctx)
    {
        using (var c = db.CreateCommand())
        {
            c.CommandText = "SELECT COUNT(*) FROM pragma_table_info($t) WHERE name = $c COLLATE NOCASE";
            c.Parameters.AddWithValue("$t", table); c.Parameters.AddWithValue("$c", colonne);
            if (Convert.ToInt64(c.ExecuteScalar()) == 0) throw new ErreurSql("Column '" + colonne + "' in table '" + table + "' is invalid for creating a default constraint.");
        }
        using (var c = db.CreateCommand())
        {
            c.CommandText = "INSERT INTO main.__defaults(name, tbl, col, definition) VALUES ($n, $t, $c, $d)";
            c.Parameters.AddWithValue("$n", nom); c.Parameters.AddWithValue("$t", table); c.Parameters.AddWithValue("$c", colonne);
            c.Parameters.AddWithValue("$d", "(" + string.Join(" ", expr.Select(t => t.ToString())) + ")");
            try { c.ExecuteNonQuery(); }
            catch (SqliteException) { throw new ErreurSql("There is already an object named '" + nom + "' in the database."); }
        }
        string q(string n) => "\"" + n.Replace("\"", "\"\"") + "\"";
        Brut("CREATE TRIGGER main." + q(nom) + " AFTER INSERT ON " + q(table) + " FOR EACH ROW WHEN NEW." + q(colonne) + " IS NULL BEGIN UPDATE "
            + q(table) + " SET " + q(colonne) + " = (" + Reecrire(expr, ctx) + ") WHERE rowid = NEW.rowid; END");
    }

    // ---- results ----

    void Resultats(string sql, Contexte ctx, int cmd)
    {
        using var c = Commande(sql, ctx);
        using var rd = c.ExecuteReader();
        var w = ctx.W;
        int done = ctx.Proc ? 0xFF : 0xFD;
        bool lignes = false;
        do
        {
            if (rd.FieldCount == 0) continue;
            lignes = true;
            var types = new string[rd.FieldCount];
            for (int i = 0; i < types.Length; i++) types[i] = rd.GetDataTypeName(i).Split('(')[0].Trim().Trim('"', '[', ']', '`').ToUpperInvariant();
            var rows = new List<object[]>();
            while (rd.Read()) { var v = new object[rd.FieldCount]; rd.GetValues(v); rows.Add(v); }
            if (w == null) continue;
            var cols = new List<Colonne>();
            for (int i = 0; i < types.Length; i++) cols.Add(Type(rd.GetName(i).Contains('(') ? "" : rd.GetName(i), types[i], rows, i));
            w.ColMetadata(cols);
            foreach (var r in rows)
            {
                for (int i = 0; i < cols.Count; i++) r[i] = Convertir(cols[i], r[i]);
                w.Row(cols, r);
            }
            w.Done(done, 0x11, cmd == 0 ? 0xC1 : cmd, rows.Count);
        } while (rd.NextResult());
        if (!lignes && w != null)
            w.Done(done, cmd is 0xC3 or 0xC4 or 0xC5 ? 0x11 : 0x01, cmd, Math.Max(0, rd.RecordsAffected));
    }

    static Colonne Type(string nom, string decl, List<object[]> rows, int i)
    {
        var c = new Colonne { Nom = nom };
        var valeurs = rows.Select(r => r[i]).Where(v => v != null && v is not DBNull).ToList();
        c.Genre = decl switch
        {
            "INT" => Genre.Int,
            "BIGINT" => Genre.BigInt,
            "SMALLINT" => Genre.SmallInt,
            "TINYINT" => Genre.TinyInt,
            "BIT" => Genre.Bit,
            "FLOAT" or "DOUBLE" => Genre.Float,
            "DECIMAL" or "NUMERIC" => Genre.Decimal,
            "MONEY" or "SMALLMONEY" => Genre.Money,
            "DATETIME" or "SMALLDATETIME" => Genre.DateTime,
            "DATETIME2" or "DATETIMEOFFSET" => Genre.DateTime2,
            "DATE" => Genre.Date,
            "UNIQUEIDENTIFIER" => Genre.Guid,
            "VARBINARY" or "BINARY" or "IMAGE" or "BLOB" when decl != "BLOB" || valeurs.All(v => v is byte[]) => Genre.VarBinary,
            "INTEGER" or "REAL" or "TEXT" or "BLOB" or "" => Deduire(valeurs),
            _ => Genre.NVarChar,
        };
        if (c.Genre == Genre.Decimal)
            c.Echelle = (byte)Math.Min(10, valeurs.Select(v => (decimal.GetBits(Decimal(v))[3] >> 16) & 0xFF).DefaultIfEmpty(2).Max());
        return c;
    }

    static Genre Deduire(List<object> v)
    {
        if (v.Count == 0) return Genre.NVarChar;
        if (v.All(x => x is long)) return v.All(x => (long)x is >= int.MinValue and <= int.MaxValue) ? Genre.Int : Genre.BigInt;
        if (v.All(x => x is long or double)) return Genre.Float;
        if (v.All(x => x is byte[])) return Genre.VarBinary;
        if (v.All(x => x is string s && DateTexte.IsMatch(s))) return Genre.DateTime;
        return Genre.NVarChar;
    }

    static readonly System.Text.RegularExpressions.Regex DateTexte = new(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d(\.\d+)?$");

    static decimal Decimal(object v) => v is string s ? decimal.Parse(s, CultureInfo.InvariantCulture) : Convert.ToDecimal(v, CultureInfo.InvariantCulture);

    static object Convertir(Colonne c, object v)
    {
        if (v == null || v is DBNull) return null;
        var inv = CultureInfo.InvariantCulture;
        try
        {
            switch (c.Genre)
            {
                case Genre.Int: return Convert.ToInt32(v, inv);
                case Genre.BigInt: return Convert.ToInt64(v, inv);
                case Genre.SmallInt: return Convert.ToInt16(v, inv);
                case Genre.TinyInt: return Convert.ToByte(v, inv);
                case Genre.Bit: return v is string s ? s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) : Convert.ToInt64(v, inv) != 0;
                case Genre.Float: return Convert.ToDouble(v, inv);
                case Genre.Real: return Convert.ToSingle(v, inv);
                case Genre.Decimal: case Genre.Money: return Decimal(v);
                case Genre.DateTime: case Genre.DateTime2: case Genre.Date:
                    return v is string d ? DateTime.Parse(d, inv, DateTimeStyles.None) : null;
                case Genre.Guid: return v is byte[] b ? new Guid(b) : Guid.Parse(v.ToString());
                case Genre.VarBinary: return v as byte[] ?? System.Text.Encoding.UTF8.GetBytes(Convert.ToString(v, inv));
                default: return v is byte[] bb ? System.Text.Encoding.UTF8.GetString(bb) : Convert.ToString(v, inv);
            }
        }
        catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException) { return null; }
    }

    // ---- transactions ----

    void Debut(TdsWriter w)
    {
        if (tranCount++ > 0) return;
        Brut("BEGIN IMMEDIATE");
        tranId++;
        w?.EnvChangeBytes(8, BitConverter.GetBytes(tranId), Array.Empty<byte>());
    }

    void Fin(TdsWriter w, bool valider)
    {
        if (tranCount == 0) { if (w != null) throw new ErreurSql("The " + (valider ? "COMMIT" : "ROLLBACK") + " TRANSACTION request has no corresponding BEGIN TRANSACTION."); return; }
        if (valider && --tranCount > 0) return;
        tranCount = 0;
        Brut(valider ? "COMMIT" : "ROLLBACK");
        w?.EnvChangeBytes(valider ? 9 : 10, Array.Empty<byte>(), BitConverter.GetBytes(tranId));
    }
}
