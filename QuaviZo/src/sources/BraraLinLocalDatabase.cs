/*
 * Reads and writes the category, field, list and record tables through OleDb, but each public
 * entry point first hands the call to a CE or SQL Server counterpart when TELREVEX.typeDB selects
 * one. Each OleDb loader or saver opens its own connection: queries use myConnectionStringRead and
 * writes use myConnectionString. Any exception message is stored in error instead of being thrown,
 * and the connection is disposed in finally. Record edits go through effectueModifsID, which opens
 * one connection and routes each line by field type to the String, Num, Memo or Date helper.
 * Inserts read the new counter back through @@Identity on that same connection and report it with
 * the line's place in the caller's list. When TELREVEX.traceDuration is set, the loaders and
 * effectueModifsID log their elapsed milliseconds.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.OleDb;
using System.Data.SqlServerCe;
using System.Data;
using System.Runtime.InteropServices;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        public string info;
        masterTVTClass TVT;

        /// <summary>
        /// Bound with CharSet.Auto, which on Windows resolves to the wide-character
        /// GetShortPathNameW. It returns the short path length, or the buffer size needed when
        /// shortPathLength is too small, or 0 on failure.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, EntryPoint = "GetShortPathName")]
        private static extern int GetShortPathNameW32(
        [MarshalAs(UnmanagedType.LPTStr)] string path,
        [MarshalAs(UnmanagedType.LPTStr)] StringBuilder shortPath,
        int shortPathLength);

        // Windows only: elsewhere a path has no short form, so the path is given back as it is.
        public static int GetShortPathName(string path, StringBuilder shortPath, int shortPathLength)
        {
            // On Windows the native result is passed through unchanged, so callers must test for 0
            // or for a value larger than the buffer themselves.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return GetShortPathNameW32(path, shortPath, shortPathLength);
            shortPath.Clear();
            shortPath.Append(path);
            // Returns the copied length so the result looks like a successful native call;
            // shortPathLength is not checked on this path.
            return path.Length;
        }


        /// <summary>
        /// Builds the category list: a placeholder entry comes first, then up to maxC rows of
        /// RensCategory arranged by the stored position in _bufVX[0].
        /// </summary>
        public List<rensCategory> chercheCategory(int maxC)
        {
            // Returns straight from the back-end method; only other values of typeDB reach the
            // OleDb code below.
            switch (TELREVEX.typeDB)
            {
            case TVTACCESS.CE:
                    return chercheCategoryCE(maxC);
            case TVTACCESS.SQLSERVER:
                    return chercheCategorySQL(maxC);
            }

            // catégorie vide = pour toutes les catégories
            List<rensCategory> lrc = new List<rensCategory>();

            System.Data.OleDb.OleDbConnection myConnection = null;
            // Masking with Int32.MaxValue drops the sign bit, so the start tick is never negative;
            // the end tick gets the same mask.
            int durationStart = System.Environment.TickCount & Int32.MaxValue;

            // 0 and anything from 46 up mean the full cap of 46 rows. A negative maxC is left as
            // it is, so the n >= maxC test below stops after the first row. Example: maxC 10 keeps
            // at most 10 rows, while maxC 0 or 80 keeps at most 46.
            if ( maxC == 0 || maxC >= 46 )
            {
                maxC = 46;
            }

            try
            {
                // The placeholder (counter -1, number 0) is added before the connection opens, so
                // it heads the list even when the query fails. Its caption comes from
                // TELREVEX.getMessage(88).
                rensCategory rc = new rensCategory();

                rc._compteur = -1;
                rc._catNum = 0;
                rc._catName = TELREVEX.getMessage(88);
                lrc.Add(rc);

                // Rows are gathered here first and moved into lrc by position below, because the
                // query orders them by catNum and not by the stored position.
                List<rensCategory> lrcTemp = new List<rensCategory>();

                myConnection = new System.Data.OleDb.OleDbConnection(this.myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string sql = "SELECT RensCategory.* FROM RensCategory ORDER BY RensCategory.catNum;";
                    OleDbCommand myCommand2 = new OleDbCommand(sql);
                    myCommand2.Connection = myConnection;

                    OleDbDataReader myReader2 = myCommand2.ExecuteReader();
                    int n = 0;
                    while (myReader2.Read())
                    {
                        rc = new rensCategory();

                        // Columns are read by position: counter, number, name, order, color, then
                        // ten bufVX values. A NULL column leaves the default of the new
                        // rensCategory.
                        if (!myReader2.IsDBNull(0)) rc._compteur = myReader2.GetInt32(0);
                        if (!myReader2.IsDBNull(1)) rc._catNum = myReader2.GetInt32(1);
                        if (!myReader2.IsDBNull(2)) rc._catName = myReader2.GetString(2);
                        if (!myReader2.IsDBNull(3)) rc._catOrder = myReader2.GetInt32(3);
                        if (!myReader2.IsDBNull(4)) rc._catColor = myReader2.GetInt32(4);
                        if (!myReader2.IsDBNull(5)) rc._bufVX[0] = myReader2.GetInt32(5);
                        if (!myReader2.IsDBNull(6)) rc._bufVX[1] = myReader2.GetInt32(6);
                        if (!myReader2.IsDBNull(7)) rc._bufVX[2] = myReader2.GetInt32(7);
                        if (!myReader2.IsDBNull(8)) rc._bufVX[3] = myReader2.GetInt32(8);
                        if (!myReader2.IsDBNull(9)) rc._bufVX[4] = myReader2.GetInt32(9);
                        if (!myReader2.IsDBNull(10)) rc._bufVX[5] = myReader2.GetInt32(10);
                        if (!myReader2.IsDBNull(11)) rc._bufVX[6] = myReader2.GetInt32(11);
                        if (!myReader2.IsDBNull(12)) rc._bufVX[7] = myReader2.GetInt32(12);
                        if (!myReader2.IsDBNull(13)) rc._bufVX[8] = myReader2.GetInt32(13);
                        if (!myReader2.IsDBNull(14)) rc._bufVX[9] = myReader2.GetInt32(14);

                        // n counts the rows read so far and doubles as a fallback position. A row
                        // with no stored position (0) takes its read index, and a stored position
                        // above 46 is clamped to 46. Example: the third row with 0 gets 3, and a
                        // row with 60 gets 46.
                        n++;

                        // put in a correct order if not recorded
                        if ( rc._bufVX[0] == 0 )
                            rc._bufVX[0] = n;
                        else
                        {
                            if (rc._bufVX[0] > 46) rc._bufVX[0] = 46;
                        }

                        lrcTemp.Add(rc);
                        // The cap is tested after the add, so exactly maxC rows are kept when the
                        // table has that many.
                        if( n >= maxC )
                            break;
                    }

                    myReader2.Close();
                    myReader2.Dispose();
                }

                // to sort
                for (int i = 0; i <= 46; i++)
                {
                    // For each position from 0 to 46, only the first remaining row with that value
                    // moves to lrc. RemoveAt followed by break keeps the index loop valid.
                    // Example: rows read with positions 3, 0 and 3 become 3, 2 and 3; row two is
                    // placed first, then row one, and the second 3 stays behind.
                    for( int j = 0; j<lrcTemp.Count; j++ )
                    {
                        if (lrcTemp[j]._bufVX[0] == i )
                        {
                            lrc.Add(lrcTemp[j]);
                            lrcTemp.RemoveAt(j);
                            break;
                        }
                    }
                }

                // Rows the scan did not place (duplicate or negative positions) are appended in
                // read order, so every row that was read ends up in the result.
                for (int j = 0; j < lrcTemp.Count; j++)
                {
                    lrc.Add(lrcTemp[j]);
                }
            }
            catch (System.Exception excep)
            {
                // The sort sits inside the try, so after a read failure the result holds only the
                // placeholder when it was already added.
                error = excep.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TELREVEX.traceDuration)
            {
                int durationEnd = System.Environment.TickCount & Int32.MaxValue;
                TELREVEX.AjouteDebug("chercheCategory: duration of SQL: " + (durationEnd - durationStart).ToString() + "ms");
            }

            // liste en provenance de la base de donnée
            return lrc;
        }

        public void saveModifRensCategory1(ref OleDbConnection myConnection, rensCategory rc)
        {

            string strSql = "UPDATE RensCategory SET ";

            strSql = strSql + "[catName]=?,";
            strSql = strSql + "[catOrder]='" + rc._catOrder.ToString() + "',";            
            strSql = strSql + "[catColor]='" + rc._catColor.ToString() + "'";               

            // Writes the columns bufVX0 through bufVX9, so rc._bufVX must hold at least ten
            // entries.
            for( int i=0; i<10; i++)
            {
                strSql = strSql + ",[bufVX"+i.ToString()+"]='" + rc._bufVX[i].ToString() + "'";
            }

            strSql = strSql + " WHERE (([compteur])=" + rc._compteur.ToString() + ");";

            TELREVEX.AjouteDebug("update effectueModifsIDString:" + strSql);
            OleDbCommand myCommand = new OleDbCommand(strSql);

            // PROTEGE CONTRE LES '
            if (rc._catName == null || rc._catName == "")
            {
                // An empty or null name is sent as an empty string with size 255, so the column
                // gets empty text rather than NULL.
                myCommand.Parameters.Add("@catName", System.Data.OleDb.OleDbType.Char, 255).Value = "";
            }
            else
            {
                // The parameter size is (length + 1) * 2; for a 5-character name that gives 12.
                int nb = rc._catName.Length;
                nb = nb + 1;
                myCommand.Parameters.Add("@catName", System.Data.OleDb.OleDbType.Char, nb * 2).Value = rc._catName;
            }

            myCommand.Connection = myConnection;

            // Exceptions are not caught here; they propagate to saveModifRensCategory, which then
            // stops its loop.
            myCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Saves the categories in list order. Before each item's row is updated, its stored
        /// position is rewritten to its index plus one, which is the value chercheCategory sorts
        /// on.
        /// </summary>
        public void saveModifRensCategory(List<rensCategory> rcl)
        {
            switch (TELREVEX.typeDB)
            {
            case TVTACCESS.CE:
                saveModifRensCategoryCE(rcl);
                break;
            case TVTACCESS.SQLSERVER:
                saveModifRensCategorySQL(rcl);
                break;
            default:
                System.Data.OleDb.OleDbConnection myConnection = null;

                // A null or empty list returns before any connection is made.
                if (rcl == null || rcl.Count == 0) return;

                try
                {
                    // All rows are written through this one open connection, created from the
                    // write connection string.
                    myConnection = new System.Data.OleDb.OleDbConnection(this.myConnectionString);
                    if (myConnection != null)
                    {
                        myConnection.Open();

                        for (var i = 0; i < rcl.Count; i++)
                        {
                            // The caller's objects are changed in place; for example, a list of
                            // three gets positions 1, 2 and 3. No transaction is used, so rows
                            // written before a failure stay written.
                            rcl[i]._bufVX[0] = i + 1;
                            saveModifRensCategory1(ref myConnection, rcl[i]);
                        }
                    }
                }
                catch (System.Exception excep)
                {
                    // After a failure the remaining rows are not saved, and the message is kept in
                    // error.
                    error = excep.Message;
                }
                finally
                {
                    if (myConnection != null)
                    {
                        if (myConnection.State == ConnectionState.Open) myConnection.Close();
                        myConnection.Dispose();
                    }
                }
                break;
            }
        }

        /// <summary>
        /// Loads the field definitions from RensFields in ordreChamp order and maps the ten columns
        /// by position into Champs; a NULL column keeps the Champs default.
        /// </summary>
        public List<Champs> chercheChamps()
        {
            switch (TELREVEX.typeDB)
            {
                case TVTACCESS.CE:
                    return chercheChampsCE();
                case TVTACCESS.SQLSERVER:
                    return chercheChampsSQL();
            }

            List<Champs> lc = new List<Champs>();

            System.Data.OleDb.OleDbConnection myConnection = null;
            int durationStart = System.Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new System.Data.OleDb.OleDbConnection(this.myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string sql = "SELECT RensFields.* FROM RensFields ORDER BY RensFields.ordreChamp;";
                    OleDbCommand myCommand2 = new OleDbCommand(sql);
                    myCommand2.Connection = myConnection;

                    OleDbDataReader myReader2 = myCommand2.ExecuteReader();
                    while (myReader2.Read())
                    {
                        Champs c = new Champs();

                        if (!myReader2.IsDBNull(0)) c._CompteurNomsChamps = myReader2.GetInt32(0);
                        if (!myReader2.IsDBNull(1)) c._typeChamp = myReader2.GetInt32(1);
                        if (!myReader2.IsDBNull(2)) c._ordreChamp = myReader2.GetInt32(2);

                        if (!myReader2.IsDBNull(3)) c._descriptionChamp = myReader2.GetString(3);
                        if (!myReader2.IsDBNull(4)) c._nomChamp = myReader2.GetString(4);

                        if (!myReader2.IsDBNull(5)) c._recherche = myReader2.GetInt32(5);
                        if (!myReader2.IsDBNull(6)) c._dupliquer = myReader2.GetInt32(6);
                        if (!myReader2.IsDBNull(7)) c._typeCategorieID = myReader2.GetInt32(7);
                        if (!myReader2.IsDBNull(8)) c._format = myReader2.GetInt32(8);

                        // Column 9 is read as text into paramSEI, unlike the integer columns
                        // before it.
                        if (!myReader2.IsDBNull(9)) c.paramSEI = myReader2.GetString(9);
                        lc.Add(c);
                    }

                    myReader2.Close();
                    myReader2.Dispose();
                }

            }
            catch (System.Exception excep)
            {
                // On failure the fields read so far are returned, and the message is kept in
                // error.
                error = excep.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TELREVEX.traceDuration)
            {
                int durationEnd = System.Environment.TickCount & Int32.MaxValue;
                TELREVEX.AjouteDebug("chercheChamps: duration of SQL: " + (durationEnd - durationStart).ToString() + "ms");
            }

            return lc;
        }

        /// <summary>
        /// Loads every list definition, then for each definition its entries, all on a single
        /// connection. Entries are appended to each definition's _m_RensListe, so definitions and
        /// values come back together.
        /// </summary>
        public List<RensListeDef> chercheListes()
        {
            switch (TELREVEX.typeDB)
            {
                case TVTACCESS.CE:
                    return chercheListesCE();
                case TVTACCESS.SQLSERVER:
                    return chercheListesSQL();
            }

            List<RensListeDef> lc = new List<RensListeDef>();

            System.Data.OleDb.OleDbConnection myConnection = null;
            int durationStart = System.Environment.TickCount & Int32.MaxValue;

            try
            {
                // recupère la description de la liste des noms de listes
                myConnection = new System.Data.OleDb.OleDbConnection(this.myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string sql = "SELECT RensListeDef.* FROM RensListeDef;";
                    OleDbCommand myCommand2 = new OleDbCommand(sql);
                    myCommand2.Connection = myConnection;

                    OleDbDataReader myReader2 = myCommand2.ExecuteReader();
                    while (myReader2.Read())
                    {
                        RensListeDef c = new RensListeDef();

                        if (!myReader2.IsDBNull(0)) c._compteurLRD = myReader2.GetInt32(0);
                        if (!myReader2.IsDBNull(1)) c._categorie = myReader2.GetInt32(1);
                        if (!myReader2.IsDBNull(2)) c._type = myReader2.GetInt32(2);
                        if (!myReader2.IsDBNull(3)) c._classement = myReader2.GetInt32(3);

                        if (!myReader2.IsDBNull(4)) c._designation = myReader2.GetString(4);
                        if (!myReader2.IsDBNull(5)) c._defaultValue = myReader2.GetInt32(5);

                        lc.Add(c);
                    }

                    // The definitions reader is closed first because the per-list queries below
                    // reuse the same connection.
                    myReader2.Close();
                    myReader2.Dispose();
                }

                // puis lit la liste des valeurs, trié par noms ou par ordre
                for ( int i=0; i<lc.Count; i++)
                {
                    RensListeDef rld = lc[i];
                    int compteurLRD = rld._compteurLRD;

                    string sql;

                    //Classe par ordre alphabetique ou par ordre de classement (personnalisé)
                    switch ( rld._type )
                    {
                        // Only type 2 with a non-zero classement sorts by the custom ordre column;
                        // type 2 with classement 0 and every other type sort by Nom. Example: type
                        // 2 with classement 1 orders by ordre, and type 1 with classement 1 orders
                        // by Nom.
                        case 2:
                            if (rld._classement != 0)
                            {
                                // champ annexes
                                sql = "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + compteurLRD.ToString() + ")) ORDER BY RensListeTable.ordre;";
                            }
                            else
                            {
                                sql = "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + compteurLRD.ToString() + ")) ORDER BY RensListeTable.Nom;";
                            }
                            break;
                        default:
                            sql = "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + compteurLRD.ToString() + ")) ORDER BY RensListeTable.Nom;";
                            break;
                    }

                    OleDbCommand myCommand2 = new OleDbCommand(sql);
                    myCommand2.Connection = myConnection;

                    OleDbDataReader myReader2 = myCommand2.ExecuteReader();
                    while (myReader2.Read())
                    {
                        RensListe rl = new RensListe();

                        // Entry columns are read by position: counter, list number, order, name.
                        if (!myReader2.IsDBNull(0)) rl._compteur = myReader2.GetInt32(0);
                        if (!myReader2.IsDBNull(1)) rl._numeroListe = myReader2.GetInt32(1);
                        if (!myReader2.IsDBNull(2)) rl._ordre = myReader2.GetInt32(2);
                        if (!myReader2.IsDBNull(3)) rl._Nom = myReader2.GetString(3);

                        rld._m_RensListe.Add(rl);
                    }

                    myReader2.Close();
                    myReader2.Dispose();
                }
            }
            catch (System.Exception excep)
            {
                // If one list's query fails, the lists already loaded keep their entries and the
                // later ones get none from this call.
                error = excep.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TELREVEX.traceDuration)
            {
                int durationEnd = System.Environment.TickCount & Int32.MaxValue;
                TELREVEX.AjouteDebug("chercheListes: duration of SQL: " + (durationEnd - durationStart).ToString() + "ms");
            }

            return lc;
        }

        /// <summary>
        /// Reloads the entries of one list with the same sort rule as chercheListes, using the type
        /// and classement passed in.
        /// </summary>
        public List<RensListe> reloadListe(int compteurLRD, int type, int classement)
        {
            switch (TELREVEX.typeDB)
            {
            case TVTACCESS.CE:
                    return reloadListeCE(compteurLRD, type, classement);
            case TVTACCESS.SQLSERVER:
                    return reloadListeSQL(compteurLRD, type, classement);
            }

            // lc stays null until the first row is read, so an empty list or a failure returns
            // null rather than an empty list, and callers must test for null.
            List<RensListe> lc = null;

            System.Data.OleDb.OleDbConnection myConnection = null;
            int durationStart = System.Environment.TickCount & Int32.MaxValue;

            string sql;
            OleDbCommand myCommand2;

            try
            {
                myConnection = new System.Data.OleDb.OleDbConnection(this.myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    int num_rld = compteurLRD;

                    //Classe par ordre alphabetique ou par ordre de classement (personnalisé)
                    switch (type)
                    {
                        case 2:
                            if (classement != 0)
                            {
                                // champ annexes
                                sql = "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + num_rld.ToString() + ")) ORDER BY RensListeTable.ordre;";
                            }
                            else
                            {
                                sql = "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + num_rld.ToString() + ")) ORDER BY RensListeTable.Nom;";
                            }
                            break;
                        default:
                            sql = "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + num_rld.ToString() + ")) ORDER BY RensListeTable.Nom;";
                            break;
                    }

                    myCommand2 = new OleDbCommand(sql);
                    myCommand2.Connection = myConnection;

                    OleDbDataReader myReader2 = myCommand2.ExecuteReader();
                    while (myReader2.Read())
                    {
                        RensListe rl = new RensListe();

                        if (!myReader2.IsDBNull(0)) rl._compteur = myReader2.GetInt32(0);
                        if (!myReader2.IsDBNull(1)) rl._numeroListe = myReader2.GetInt32(1);
                        if (!myReader2.IsDBNull(2)) rl._ordre = myReader2.GetInt32(2);
                        if (!myReader2.IsDBNull(3)) rl._Nom = myReader2.GetString(3);

                        if (lc == null) lc = new List<RensListe>();
                        lc.Add(rl);
                    }

                    myReader2.Close();
                    myReader2.Dispose();
                }
            }
            catch (System.Exception excep)
            {
                error = excep.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TELREVEX.traceDuration)
            {
                int durationEnd = System.Environment.TickCount & Int32.MaxValue;
                TELREVEX.AjouteDebug("chercheListes: duration of SQL: " + (durationEnd - durationStart).ToString() + "ms");
            }

            return lc;
        }

        /// <summary>
        /// Loads one record: it sets the id and name, then reads its values from RensString,
        /// RensMemo, RensNum and RensDate, in that order, into idr._lid with one IDRensItem per
        /// row.
        /// </summary>
        public IDRens chargeID(int numIDRens, string realName)
        {
            switch (TELREVEX.typeDB)
            {
            case TVTACCESS.CE:
                    return chargeIDCE(numIDRens, realName);
            case TVTACCESS.SQLSERVER:
                    return chargeIDSQL(numIDRens, realName);
            }

            IDRens idr = new IDRens();

            idr._numIDRens = numIDRens;
            idr._realName = realName;

            System.Data.OleDb.OleDbConnection myConnection = null;
            int durationStart = System.Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new System.Data.OleDb.OleDbConnection(this.myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string sql = "SELECT RensString.* FROM RensString WHERE (RensString.numID=" + numIDRens.ToString() + ");";
                    OleDbCommand myCommand2 = new OleDbCommand(sql);
                    myCommand2.Connection = myConnection;

                    OleDbDataReader myReader2 = myCommand2.ExecuteReader();
                    while (myReader2.Read())
                    {
                        IDRensItem idri = new IDRensItem();

                        if (!myReader2.IsDBNull(0)) idri._numIDRensItem = myReader2.GetInt32(0);
                        if (!myReader2.IsDBNull(1)) idri._numIDRens = myReader2.GetInt32(1);
                        if (!myReader2.IsDBNull(2)) idri._numeroChamp = myReader2.GetInt32(2);
                        if (!myReader2.IsDBNull(3)) idri._rensString = myReader2.GetString(3);
                        idri._mode = 1;
                        idr._lid.Add(idri);
                    }

                    // Each reader is closed before the next command runs on the same connection.
                    myReader2.Close();

                    sql = "SELECT RensMemo.* FROM RensMemo WHERE (RensMemo.numID=" + numIDRens.ToString() + ");";
                    myCommand2 = new OleDbCommand(sql);
                    myCommand2.Connection = myConnection;
                    myReader2 = myCommand2.ExecuteReader();
                    while (myReader2.Read())
                    {
                        IDRensItem idri = new IDRensItem();

                        if (!myReader2.IsDBNull(0)) idri._numIDRensItem = myReader2.GetInt32(0);
                        if (!myReader2.IsDBNull(1)) idri._numIDRens = myReader2.GetInt32(1);
                        if (!myReader2.IsDBNull(2)) idri._numeroChamp = myReader2.GetInt32(2);
                        // Memo values fill _rensString, the same member the string rows use.
                        if (!myReader2.IsDBNull(3)) idri._rensString = myReader2.GetString(3);
                        idri._mode = 1;
                        idr._lid.Add(idri);
                    }

                    myReader2.Close();

                    sql = "SELECT RensNum.* FROM RensNum WHERE (RensNum.numID=" + numIDRens.ToString() + ");";
                    myCommand2 = new OleDbCommand(sql);
                    myCommand2.Connection = myConnection;
                    myReader2 = myCommand2.ExecuteReader();
                    while (myReader2.Read())
                    {
                        IDRensItem idri = new IDRensItem();

                        if (!myReader2.IsDBNull(0)) idri._numIDRensItem = myReader2.GetInt32(0);
                        if (!myReader2.IsDBNull(1)) idri._numIDRens = myReader2.GetInt32(1);
                        if (!myReader2.IsDBNull(2)) idri._numeroChamp = myReader2.GetInt32(2);
                        // Number rows fill _rensNum, read as a 32-bit integer.
                        if (!myReader2.IsDBNull(3)) idri._rensNum = myReader2.GetInt32(3);
                        idri._mode = 1;
                        idr._lid.Add(idri);
                    }

                    myReader2.Close();
                    myReader2.Dispose();


                    sql = "SELECT RensDate.* FROM RensDate WHERE (RensDate.numID=" + numIDRens.ToString() + ");";
                    myCommand2 = new OleDbCommand(sql);
                    myCommand2.Connection = myConnection;
                    myReader2 = myCommand2.ExecuteReader();
                    while (myReader2.Read())
                    {
                        IDRensItem idri = new IDRensItem();

                        if (!myReader2.IsDBNull(0)) idri._numIDRensItem = myReader2.GetInt32(0);
                        if (!myReader2.IsDBNull(1)) idri._numIDRens = myReader2.GetInt32(1);
                        if (!myReader2.IsDBNull(2)) idri._numeroChamp = myReader2.GetInt32(2);
                        // Date rows fill _rensDate.
                        if (!myReader2.IsDBNull(3)) idri._rensDate = myReader2.GetDateTime(3);
                        idri._mode = 1;
                        idr._lid.Add(idri);
                    }

                    myReader2.Close();
                    myReader2.Dispose();

                    // Reached only after all four tables have been read without error, and
                    // receives the same idr and realName.
                    chargeIDInfosFile(idr, realName);
                }
            }
            catch (System.Exception excep)
            {
                // On failure idr is still returned, holding the id, the name and whatever items
                // were read before the error.
                error = excep.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TELREVEX.traceDuration)
            {
                int durationEnd = System.Environment.TickCount & Int32.MaxValue;
                TELREVEX.AjouteDebug("chargeID: duration of SQL: " + (durationEnd - durationStart).ToString() + "ms");
            }

            return idr;
        }

        /// <summary>
        /// Applies one string change on the caller's open connection, chosen by vl.commande.
        /// Command 1 deletes the row whose counter is numIDRensItem, 2 replaces that row's datas
        /// text, and 3 inserts a new row for numID and numeroChamp. Any other command does nothing,
        /// and exceptions propagate to effectueModifsID.
        /// </summary>
        public void effectueModifsIDString(ref OleDbConnection myConnection, valiseAModifIDLigne vl, ref valiseAModifRes res)
        {
            string strSql;
            OleDbCommand myCommand;
            int newCompteurID;
            valiseAModifResLigne res_vl;

            switch( vl.commande )
            {
            case 1:
                strSql = "DELETE * FROM RensString WHERE ((CompteurRens)=" + vl.numIDRensItem.ToString() + ");";
                myCommand = new OleDbCommand(strSql);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                break;
            case 2:
                strSql = "UPDATE RensString SET [datas]=? WHERE (([CompteurRens])=" + vl.numIDRensItem.ToString() + ");";
                TELREVEX.AjouteDebug("update effectueModifsIDString:" + strSql);
                myCommand = new OleDbCommand(strSql);

                // PROTEGE CONTRE LES '
                if( vl.str == null || vl.str == "" )
                {
                    // Empty or null text is stored as an empty string.
                    myCommand.Parameters.Add("@datas", System.Data.OleDb.OleDbType.Char, 255).Value = "";
                }
                else
                {
                    int nb = vl.str.Length;
                    nb = nb + 1;
                    // Example: a 10-character value gets a parameter size of 22.
                    myCommand.Parameters.Add("@datas", System.Data.OleDb.OleDbType.Char, nb*2).Value = vl.str;
                }

                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                break;
            case 3:
                // The text goes through the ? parameter, while the record id and field number are
                // embedded as quoted text.
                strSql = "INSERT INTO RensString([datas],[numId],[numeroChamp]) VALUES (?,";
                strSql = strSql + "'" + vl.numID.ToString() + "',";
                strSql = strSql + "'" + vl.numeroChamp.ToString() + "');";

                TELREVEX.AjouteDebug("ajoute effectueModifsIDString:" + strSql);

                myCommand = new OleDbCommand(strSql);

                // PROTEGE CONTRE LES '
                if (vl.str == null || vl.str == "")
                {
                    myCommand.Parameters.Add("@datas", System.Data.OleDb.OleDbType.Char, 255).Value = "";
                }
                else
                {
                    int nb = vl.str.Length;
                    nb = nb + 1;
                    myCommand.Parameters.Add("@datas", System.Data.OleDb.OleDbType.Char, nb * 2).Value = vl.str;
                }

                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();

                // @@Identity gives the last counter generated on this connection, so it has to run
                // on the same connection right after the insert.
                strSql = "Select @@Identity";
                myCommand.CommandText = strSql;
                newCompteurID = (int)(myCommand.ExecuteScalar());

                // The new counter is returned with the item's placeDansLID so the caller can match
                // it to the item it came from.
                res_vl = new valiseAModifResLigne();

                res_vl.placeDansLID = vl.placeDansLID;
                res_vl.compteur = newCompteurID;
                res.ligne.Add(res_vl);
                break;
            }
        }
        /// <summary>
        /// The same three commands as the string helper, applied to RensMemo with its val column
        /// and compteur key.
        /// </summary>
        public void effectueModifsIDMemo(ref OleDbConnection myConnection, valiseAModifIDLigne vl, ref valiseAModifRes res)
        {
            string strSql;
            OleDbCommand myCommand;
            int newCompteurID;
            valiseAModifResLigne res_vl;

            switch (vl.commande)
            {
            case 1:
                strSql = "DELETE * FROM RensMemo WHERE ((compteur)=" + vl.numIDRensItem.ToString() + ");";
                myCommand = new OleDbCommand(strSql);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                break;
            case 2:
                strSql = "UPDATE RensMemo SET [val]=? WHERE (([compteur])=" + vl.numIDRensItem.ToString() + ");";
                TELREVEX.AjouteDebug("update effectueModifsIDString:" + strSql);
                myCommand = new OleDbCommand(strSql);

                // PROTEGE CONTRE LES '
                if (vl.str == null || vl.str == "")
                {
                    myCommand.Parameters.Add("@val", System.Data.OleDb.OleDbType.Char, 255).Value = "";
                }
                else
                {
                    int nb = vl.str.Length;
                    nb = nb + 1;
                    myCommand.Parameters.Add("@val", System.Data.OleDb.OleDbType.Char, nb * 2).Value = vl.str;
                }

                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                break;
            case 3:
                strSql = "INSERT INTO RensMemo([val],[numId],[numeroChamp]) VALUES (?,";
                strSql = strSql + "'" + vl.numID.ToString() + "',";
                strSql = strSql + "'" + vl.numeroChamp.ToString() + "');";

                TELREVEX.AjouteDebug("ajoute effectueModifsIDString:" + strSql);
                myCommand = new OleDbCommand(strSql);

                // PROTEGE CONTRE LES '
                if (vl.str == null || vl.str == "")
                {
                    myCommand.Parameters.Add("@val", System.Data.OleDb.OleDbType.Char, 255).Value = "";
                }
                else
                {
                    int nb = vl.str.Length;
                    nb = nb + 1;
                    myCommand.Parameters.Add("@val", System.Data.OleDb.OleDbType.Char, nb * 2).Value = vl.str;
                }

                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();

                strSql = "Select @@Identity";
                myCommand.CommandText = strSql;
                newCompteurID = (int)(myCommand.ExecuteScalar());

                res_vl = new valiseAModifResLigne();

                res_vl.placeDansLID = vl.placeDansLID;
                res_vl.compteur = newCompteurID;
                res.ligne.Add(res_vl);
                break;
            }
        }
        /// <summary>
        /// The same commands for RensNum. The number is embedded as quoted text in both the update
        /// and the insert, so no parameter is added.
        /// </summary>
        public void effectueModifsIDNum(ref OleDbConnection myConnection, valiseAModifIDLigne vl, ref valiseAModifRes res)
        {
            string strSql;
            OleDbCommand myCommand;

            switch (vl.commande)
            {
            case 1:
                strSql = "DELETE * FROM RensNum WHERE ((CompteurRensNum)=" + vl.numIDRensItem.ToString() + ");";
                myCommand = new OleDbCommand(strSql);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                break;
            case 2:
                strSql = "UPDATE RensNum SET [val]='" + vl.num.ToString() + "' WHERE (([CompteurRensNum])=" + vl.numIDRensItem.ToString() + ");";
                TELREVEX.AjouteDebug("update effectueModifsIDNum:" + strSql);
                myCommand = new OleDbCommand(strSql);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                break;
            case 3:
                strSql = "INSERT INTO RensNum([val],[numId],[numeroChamp]) VALUES (";
                strSql = strSql + "'" + vl.num.ToString() + "',";
                strSql = strSql + "'" + vl.numID.ToString() + "',";
                strSql = strSql + "'" + vl.numeroChamp.ToString() + "');";

                TELREVEX.AjouteDebug("ajoute effectueModifsIDNum:" + strSql);
                myCommand = new OleDbCommand(strSql);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();

                strSql = "Select @@Identity";
                myCommand.CommandText = strSql;
                // The new counter is read back the same way as for strings, on the same
                // connection.
                int newCompteurID = (int)(myCommand.ExecuteScalar());

                valiseAModifResLigne res_vl = new valiseAModifResLigne();

                res_vl.placeDansLID = vl.placeDansLID;
                res_vl.compteur = newCompteurID;
                res.ligne.Add(res_vl);
                break;
            }
        }
        /// <summary>
        /// The same commands for RensDate; the date is written as a literal between # signs.
        /// </summary>
        public void effectueModifsIDDate(ref OleDbConnection myConnection, valiseAModifIDLigne vl, ref valiseAModifRes res)
        {
            string strSql;
            OleDbCommand myCommand;
            int newCompteurID;
            valiseAModifResLigne res_vl;
            string strDate;

            switch (vl.commande)
            {
            case 1:
                strSql = "DELETE * FROM RensDate WHERE ((CompteurRensDate)=" + vl.numIDRensItem.ToString() + ");";
                myCommand = new OleDbCommand(strSql);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                break;
            case 2:

                // The explicit pattern and the invariant culture keep the date text independent
                // of the regional settings.
                strDate = vl.date.ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);

                strSql = "UPDATE RensDate SET [val]=#" + strDate + "# WHERE (([CompteurRensDate])=" + vl.numIDRensItem.ToString() + ");";
                TELREVEX.AjouteDebug("update effectueModifsIDDate:" + strSql);
                myCommand = new OleDbCommand(strSql);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                break;
            case 3:
                // Formatted the same way as in the update; seconds and fractions are dropped, so
                // 14:05:37 is stored as 14:05.
                strDate = vl.date.ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);

                strSql = "INSERT INTO RensDate([val],[numId],[numeroChamp]) VALUES (";
                strSql = strSql + "#" + strDate + "#,";
                strSql = strSql + "'" + vl.numID.ToString() + "',";
                strSql = strSql + "'" + vl.numeroChamp.ToString() + "');";

                TELREVEX.AjouteDebug("ajoute effectueModifsIDDate:" + strSql);
                myCommand = new OleDbCommand(strSql);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();

                strSql = "Select @@Identity";
                myCommand.CommandText = strSql;
                newCompteurID = (int)(myCommand.ExecuteScalar());

                res_vl = new valiseAModifResLigne();

                res_vl.placeDansLID = vl.placeDansLID;
                res_vl.compteur = newCompteurID;
                res.ligne.Add(res_vl);
                break;
            }
        }

        /// <summary>
        /// Applies a batch of record edits on one write connection, routing each line by typeChamp:
        /// 1 string, 2 number, 3 memo, 5 date. Lines of any other type are skipped. Returns the new
        /// counters of the inserted rows.
        /// </summary>
        public valiseAModifRes effectueModifsID(valiseAModifID vAM)
        {
            switch (TELREVEX.typeDB)
            {
            case TVTACCESS.CE:
                    return effectueModifsIDCE(vAM);
            case TVTACCESS.SQLSERVER:
                    return effectueModifsIDSQL(vAM);
            }

            valiseAModifRes res = new valiseAModifRes();
            TELREVEX.AjouteDebug("effectueModifsID");
            // A null batch, a null list or an empty list returns null rather than an empty result,
            // before any connection opens.
            if ( vAM == null || vAM.val == null || vAM.val.Count == 0 ) return null;

            System.Data.OleDb.OleDbConnection myConnection = null;
            int durationStart = System.Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new System.Data.OleDb.OleDbConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Lines run in list order, so a delete and a later insert in the same batch
                    // happen in that order. A failure stops the batch, and lines already applied
                    // stay applied.
                    for (var i = 0; i < vAM.val.Count; i++)
                    {
                        // vl contient une idri
                        valiseAModifIDLigne vl = vAM.val[i];

                        switch (vl.typeChamp)
                        {
                        case 1:
                                effectueModifsIDString(ref myConnection, vl, ref res);
                                break;
                        case 2:
                                effectueModifsIDNum(ref myConnection, vl, ref res);
                                break;
                        case 3:
                                effectueModifsIDMemo(ref myConnection, vl, ref res);
                                break;
                        case 5:
                                effectueModifsIDDate(ref myConnection, vl, ref res);
                                break;
                        }
                    }
                }
            }
            catch (System.Exception excep)
            {
                // The message also goes to the debug log, and res still holds the counters of
                // inserts made before the failure.
                error = excep.Message;
                TELREVEX.AjouteDebug(error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TELREVEX.traceDuration)
            {
                int durationEnd = System.Environment.TickCount & Int32.MaxValue;
                TELREVEX.AjouteDebug("effectueModifsID: duration of SQL: " + (durationEnd - durationStart).ToString() + "ms");
            }

            TELREVEX.AjouteDebug("effectueModifsID fin");
            return res;
        }

        /// <summary>
        /// Builds a display item that no database row backs: record and field numbers are 0, and a
        /// new Champs carries the title and type. The info parameter hides the field of the same
        /// name, which is left unchanged.
        /// </summary>
        public IDRensItem IDInfosFileElt( string title, string info, int type )
        {
            IDRensItem idri = new IDRensItem();
            Champs champFake = new Champs();

            champFake._nomChamp = title;
            champFake._typeChamp = type;

            idri._numeroChamp = 0;
            idri._numIDRens = 0;
            idri._champs = champFake;
            // The item's type is copied from its Champs so the two agree.
            idri._typeChamp = idri._champs._typeChamp;
            idri._rensString = info;

            return idri;
        }
    }
}
