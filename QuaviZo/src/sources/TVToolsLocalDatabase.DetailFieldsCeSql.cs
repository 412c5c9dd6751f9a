/*
 * Saves and loads the detail fields' definitions, value lists and categories. Field and list
 * changes are written through SQL Server CE. A sauve… method opens one connection from
 * myConnectionString and walks its change packages in order. It hands each package to an
 * effectueModifs… method, which runs a DELETE, UPDATE or INSERT according to the package's Action
 * and reads back the new key after an insert; deleting or retyping a field also clears its stored
 * values through vireIDRensFieldWindowCE. Categories, fields and lists are read, and categories
 * saved, through SqlClient, with reads using myConnectionStringRead. Categories come back sorted
 * by _bufVX[0], which saveModifRensCategorySQL rewrites from list order, and every method that
 * opens its own connection catches its exceptions into this.error.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Text;

namespace QuaviZo.sources {
    public partial class TVToolsLocalDatabase {

        /// <summary>
        /// Applies one change to a list entry row in RensListeTable, choosing DELETE, UPDATE or
        /// INSERT from vl.Action; any other Action value runs nothing. It runs on the caller's open
        /// SQL Server CE connection and lets exceptions pass up. It is called by
        /// sauveIDListesWindowCE for standalone entries, and by effectueModifsIDDefWindowCE for
        /// entries nested in a definition.
        /// </summary>
        public void effectueModifsIDListesWindowCE(ref SqlCeConnection myConnection, valiseAModifIDListe1 vl)
        {
            string sql;
            SqlCeCommand myCommand;
            string sqlfin;

            switch (vl.Action)
            {
                case (int)TVTdefs.VAL_ID.SUPPR:
                    // The row is found only by CompteurLR; a key that matches no row deletes
                    // nothing and raises no error.
                    sql = "DELETE FROM RensListeTable WHERE ((CompteurLR)=" + vl.CompteurLR.ToString() + ");";

                    myCommand = new SqlCeCommand(sql);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;

                case (int)TVTdefs.VAL_ID.MODIF:
                    // Nom is bound to the single ? marker, while ordre and the key are written
                    // into the statement text from their ToString values.
                    sql = "UPDATE RensListeTable SET [Nom]=?,[ordre]='" + vl.ordre.ToString() + "'";
                    sql = sql + " WHERE (([CompteurLR])=" + vl.CompteurLR.ToString() + ");";

                    // The logged text shows the ? marker, not the name, because Nom travels as a
                    // parameter.
                    TELREVEX.AjouteDebug("update effectueModifsIDString:" + sql);
                    myCommand = new SqlCeCommand(sql);
                    // A null or empty Nom is stored as an empty string with declared size 255, so
                    // this path never writes NULL into the column.
                    if (vl.Nom == null || vl.Nom == "")
                    {
                        myCommand.Parameters.Add("@Nom", SqlDbType.NVarChar, 255).Value ="";
                    }
                    else
                    {
                        // The declared parameter size is (length + 1) * 2; for "abc" that gives (3
                        // + 1) * 2 = 8.
                        int l = vl.Nom.Length;
                        l++;
                        myCommand.Parameters.Add("@Nom", SqlDbType.NVarChar, l * 2).Value = vl.Nom;
                    }

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;

                case (int)TVTdefs.VAL_ID.AJOUT:
                    // The key column is left out of the insert, so the database assigns CompteurLR
                    // and it is read back below.
                    sql = "INSERT INTO RensListeTable([Nom],[numeroListe],[ordre]) VALUES (?,";

                    sql = sql + "'" + vl.numeroListe.ToString() + "',";
                    sql = sql + "'" + vl.ordre.ToString() + "');";
                    TELREVEX.AjouteDebug("ajoute effectueModifsIDString:" + sql);
                    myCommand = new SqlCeCommand(sql);
                    if (vl.Nom == null || vl.Nom == "")
                    {
                        myCommand.Parameters.Add("@Nom", SqlDbType.NVarChar, 255).Value ="";
                    }
                    else
                    {
                        int l = vl.Nom.Length;
                        l++;
                        myCommand.Parameters.Add("@Nom", SqlDbType.NVarChar, l * 2).Value = vl.Nom;
                    }

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    // The same command and connection are reused so @@Identity reports the key
                    // made by the insert just above. The command keeps its earlier parameter, but
                    // the new text has no marker for it.
                    sqlfin = "Select @@Identity";
                    myCommand.CommandText = sqlfin;
                    // The new key is written into vl.CompteurLR, giving the package the identity
                    // of the row it created.
                    vl.CompteurLR = Convert.ToInt32(myCommand.ExecuteScalar());
                    break;
            }

        }

        /// <summary>
        /// Applies one change to a list definition row in RensListeDef, chosen by vl.Action in the
        /// same way as effectueModifsIDListesWindowCE. On insert it also applies the entry packages
        /// held in vl.vAL_vAL1 under the new definition key. The delete here touches only the
        /// RensListeDef row.
        /// </summary>
        public void effectueModifsIDDefWindowCE(ref SqlCeConnection myConnection, valiseAModifIDListe vl)
        {
            string sql;
            SqlCeCommand myCommand;

            switch (vl.Action)
            {
                case (int)TVTdefs.VAL_ID.SUPPR:
                    sql = "DELETE FROM RensListeDef WHERE ((CompteurLRD)=" + vl.CompteurLRD.ToString() + ");";

                    myCommand = new SqlCeCommand(sql);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;

                case (int)TVTdefs.VAL_ID.MODIF:
                    // designation is bound to the ? marker; type, defaultValue and classement are
                    // written as quoted text, and the row is chosen by CompteurLRD.
                    sql = "UPDATE RensListeDef SET [designation]=?,[type]='" + vl.type.ToString() + "',[defaultValue]='" + vl.defaultValue.ToString() + "',[classement]='" + vl.classement.ToString() + "'";
                    sql = sql + " WHERE (([CompteurLRD])=" + vl.CompteurLRD.ToString() + ");";

                    TELREVEX.AjouteDebug("update effectueModifsIDString:" + sql);
                    myCommand = new SqlCeCommand(sql);
                    // Same rule as for Nom: a null or empty designation is saved as "" with size
                    // 255.
                    if (vl.designation == null || vl.designation == "")
                    {
                        myCommand.Parameters.Add("@designation", SqlDbType.NVarChar, 255).Value ="";
                    }
                    else
                    {
                        // The size is again (length + 1) * 2, so a 10-character designation gets
                        // 22.
                        int l = vl.designation.Length;
                        l++;
                        myCommand.Parameters.Add("@designation", SqlDbType.NVarChar, l * 2).Value = vl.designation;
                    }

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;

                case (int)TVTdefs.VAL_ID.AJOUT:
                    // Values follow the column list order: designation as the parameter, then
                    // numeroListe, type, defaultValue and classement.
                    sql = "INSERT INTO RensListeDef([designation],[numeroListe],[type],[defaultValue],[classement]) VALUES (?,";

                    sql = sql + "'" + vl.numeroListe.ToString() + "',";
                    sql = sql + "'" + vl.type.ToString() + "',";
                    sql = sql + "'" + vl.defaultValue.ToString() + "',";
                    sql = sql + "'" + vl.classement.ToString() + "');";
                    TELREVEX.AjouteDebug("ajoute effectueModifsIDString:" + sql);
                    myCommand = new SqlCeCommand(sql);
                    if (vl.designation == null || vl.designation == "")
                    {
                        myCommand.Parameters.Add("@designation", SqlDbType.NVarChar, 255).Value ="";
                    }
                    else
                    {
                        int l = vl.designation.Length;
                        l++;
                        myCommand.Parameters.Add("@designation", SqlDbType.NVarChar, l * 2).Value = vl.designation;
                    }

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    // Reads back the key that the insert just created on this connection.
                    sql = "Select @@Identity";
                    myCommand.CommandText = sql;
                    vl.CompteurLRD = Convert.ToInt32(myCommand.ExecuteScalar());
                    // Nested entries are handled only after the identity read, because each one
                    // needs the new CompteurLRD as its numeroListe.
                    if (vl.vAL_vAL1 != null && vl.vAL_vAL1.Count > 0)
                    {
                        for (int i = 0; i < vl.vAL_vAL1.Count; i++)
                        {
                            valiseAModifIDListe1 vai = vl.vAL_vAL1[i];
                            // This overwrites whatever numeroListe the entry held. Each entry then
                            // goes through its own Action switch, so an entry marked as a delete
                            // or update is treated as such and is not forced into an insert.
                            vai.numeroListe = vl.CompteurLRD;
                            effectueModifsIDListesWindowCE(ref myConnection, vai);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Deletes all stored values of one field from the value table that matches type tc, with
        /// compteur being the field key kept in numeroChamp. A tc that matches no case deletes
        /// nothing.
        /// </summary>
        public void vireIDRensFieldWindowCE(ref SqlCeConnection myConnection, int tc, int compteur)
        {
            // Types 41 to 79 are folded to 1 and types 101 to 139 to 0, so those ranges reach the
            // case with that value; for example, tc = 55 becomes 1. The bounds are exclusive, so
            // 40, 80, 100 and 140 keep their own value.
            if (tc > 40 && tc < 80)
                tc = 1;
            if (tc > 100 && tc < 140)
                tc = 0;

            string sql;
            SqlCeCommand myCommand;

            switch (tc)
            {
                case (int)TVTdefs.SELECT_RENS_TYPE.STRING:
                    sql = "DELETE FROM RensString WHERE ((numeroChamp)="+compteur.ToString()+");";

                    myCommand = new SqlCeCommand(sql);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;

                // These three types share RensNum. A field retyped from one to another of them
                // still has its RensNum rows deleted, because effectueModifsIDRensFieldWindowCE
                // calls this whenever the type value differs.
                case (int)TVTdefs.SELECT_RENS_TYPE.DEFNUM:
                case (int)TVTdefs.SELECT_RENS_TYPE.DEFPOS:
                case (int)TVTdefs.SELECT_RENS_TYPE.DEFNEG:
                    sql = "DELETE FROM RensNum WHERE ((numeroChamp)=" + compteur.ToString() + ");";

                    myCommand = new SqlCeCommand(sql);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;

                case (int)TVTdefs.SELECT_RENS_TYPE.MEMO:
                    sql = "DELETE FROM RensMemo WHERE ((numeroChamp)=" + compteur.ToString() + ");";

                    myCommand = new SqlCeCommand(sql);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;

                case (int)TVTdefs.SELECT_RENS_TYPE.DATE:
                    sql = "DELETE FROM RensDate WHERE ((numeroChamp)=" + compteur.ToString() + ");";

                    myCommand = new SqlCeCommand(sql);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;
            }

        }

        /// <summary>
        /// Applies one change to a field definition in RensFields, chosen by vl.Action. It keeps
        /// the per-type value tables in step through vireIDRensFieldWindowCE. It runs on the
        /// caller's open SQL Server CE connection and lets exceptions pass up.
        /// </summary>
        public void effectueModifsIDRensFieldWindowCE(ref SqlCeConnection myConnection, valiseAModifIDRens vl)
        {
            string sql;
            SqlCeCommand myCommand;

            switch (vl.Action)
            {
                case (int)TVTdefs.VAL_ID.SUPPR:
                    sql = "DELETE FROM RensFields WHERE ((CompteurNomsChamps)=" + vl.CompteurNomsChamps.ToString() + ");";

                    myCommand = new SqlCeCommand(sql);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    // Once the field row is gone, its values are removed from the table for
                    // vl.typeChamp. That type must be the one the values were saved under, or the
                    // wrong table is emptied.
                    vireIDRensFieldWindowCE(ref myConnection, vl.typeChamp,vl.CompteurNomsChamps);

                    break;

                case (int)TVTdefs.VAL_ID.MODIF:
                    // This statement has two ? markers. The parameters below are added nomChamp
                    // first and paramSEI second, matching the order of the markers.
                    sql = "UPDATE RensFields SET [nomChamp]=?,[paramSEI]=?,[typeChamp]='" + vl.typeChamp.ToString() + "',[ordreChamp]='" + vl.ordreChamp.ToString() + "',[typeCategorieID]='" + vl.typeCategorieID.ToString() + "'";
                    sql = sql + " WHERE (([CompteurNomsChamps])=" + vl.CompteurNomsChamps.ToString() + ");";

                    TELREVEX.AjouteDebug("update effectueModifsIDRensField:" + sql);
                    myCommand = new SqlCeCommand(sql);
                    // The name is read from vl.nomsChamp. Null or empty becomes "" with size 255;
                    // otherwise the size is (length + 1) * 2.
                    if (vl.nomsChamp == null || vl.nomsChamp == "")
                    {
                        myCommand.Parameters.Add("@nomChamp", SqlDbType.NVarChar, 255).Value ="";
                    }
                    else
                    {
                        int l = vl.nomsChamp.Length;
                        l++;
                        myCommand.Parameters.Add("@nomChamp", SqlDbType.NVarChar, l * 2).Value = vl.nomsChamp;
                    }

                    // paramSEI follows the same rule: null or empty becomes "", otherwise the size
                    // is (length + 1) * 2.
                    if (vl.paramSEI == null || vl.paramSEI == "")
                    {
                        myCommand.Parameters.Add("@paramSEI", SqlDbType.NVarChar, 255).Value ="";
                    }
                    else
                    {
                        int l = vl.paramSEI.Length;
                        l++;
                        myCommand.Parameters.Add("@paramSEI", SqlDbType.NVarChar, l * 2).Value = vl.paramSEI;
                    }

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    // Values saved under the previous type sit in that type's table and are
                    // cleared when the type changes. For example, if oldTypeChamp is the DATE type
                    // and the new type is STRING, this field's RensDate rows are deleted.
                    if (vl.typeChamp != vl.oldTypeChamp)
                    {
                        vireIDRensFieldWindowCE(ref myConnection, vl.oldTypeChamp, vl.CompteurNomsChamps);
                    }

                    break;

                case (int)TVTdefs.VAL_ID.AJOUT:
                    // No key column is given, so the database assigns CompteurNomsChamps, which is
                    // read back below.
                    sql = "INSERT INTO RensFields([nomChamp],[paramSEI],[typeChamp],[ordreChamp],[typeCategorieID]) VALUES (?,?,";

                    // typeChamp, ordreChamp and typeCategorieID are written as quoted text after
                    // the two parameter markers.
                    sql = sql + "'" + vl.typeChamp.ToString() + "',";
                    sql = sql + "'" + vl.ordreChamp.ToString() + "',";
                    sql = sql + "'" + vl.typeCategorieID.ToString() + "');";
                    TELREVEX.AjouteDebug("ajoute effectueModifsIDString:" + sql);
                    myCommand = new SqlCeCommand(sql);
                    if (vl.nomsChamp == null || vl.nomsChamp == "")
                    {
                        myCommand.Parameters.Add("@nomChamp", SqlDbType.NVarChar, 255).Value ="";
                    }
                    else
                    {
                        int l = vl.nomsChamp.Length;
                        l++;
                        myCommand.Parameters.Add("@nomChamp", SqlDbType.NVarChar, l * 2).Value = vl.nomsChamp;
                    }
                    if (vl.paramSEI == null || vl.paramSEI == "")
                    {
                        myCommand.Parameters.Add("@paramSEI", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int l = vl.paramSEI.Length;
                        l++;
                        myCommand.Parameters.Add("@paramSEI", SqlDbType.NVarChar, l * 2).Value = vl.paramSEI;
                    }

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    // The identity read must run on this connection right after the insert to
                    // report that insert's key.
                    sql = "Select @@Identity";
                    myCommand.CommandText = sql;
                    // An insert does no value-table work; only delete and retype clear values.
                    vl.CompteurNomsChamps = Convert.ToInt32(myCommand.ExecuteScalar());


                    break;
            }
        }

        /// <summary>
        /// Saves a batch of field definition changes. It opens one SQL Server CE connection with
        /// myConnectionString and passes each item of va.vAL, in list order, to
        /// effectueModifsIDRensFieldWindowCE. It returns at once when va or its list is null or
        /// empty.
        /// </summary>
        public void sauveIDRensFieldWindowCE(valiseAModifIDRensDef va)
        {
            if (va == null || va.vAL == null || va.vAL.Count == 0)
                return;
            SqlCeConnection myConnection = null;
            // Masking with Int32.MaxValue clears the sign bit, so the tick values used for the
            // duration trace stay non-negative.
            int tstart = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    int i;
                    // Each change runs as its own statement with no transaction. An exception at
                    // item k leaves items 0 to k-1 applied and skips the rest.
                    for (i = 0; i < va.vAL.Count; i++)
                    {
                        effectueModifsIDRensFieldWindowCE(ref myConnection, va.vAL[i]);
                    }
                }

            }
            catch (System.Exception ex)
            {
                // The message is kept in this.error and logged, and the method returns normally. A
                // caller learns of a failure only through this.error.
                this.error = ex.Message;
                TELREVEX.AjouteDebug(this.error);
            }
            finally
            {
                // The connection is closed and disposed on success and failure alike; one whose
                // Open failed is only disposed.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                // Gives elapsed milliseconds; for example, tstart 1000 and a later tick of 1250
                // give 250.
                int delai = (Environment.TickCount & Int32.MaxValue) - tstart;
                TELREVEX.AjouteDebug("sauveIDRensFieldWindow: duration of SQL: " + delai.ToString() + "ms");
            }

            TELREVEX.AjouteDebug("effectueModifsID fin");
        }

        /// <summary>
        /// Saves list changes in two passes on one SQL Server CE connection: first all definition
        /// changes in va.vAL, then all entry changes in va.vAL1. Both lists must be non-null,
        /// though either may be empty.
        /// </summary>
        public void sauveIDListesWindowCE(valiseAModifIDListeDef va)
        {
            if (va == null || va.vAL == null || va.vAL1 == null)
                return;
            SqlCeConnection myConnection = null;
            int tstart = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    int i;
                    // Definitions, together with their nested entries, are applied before any
                    // standalone entry in va.vAL1.
                    for (i = 0; i < va.vAL.Count; i++)
                    {
                        effectueModifsIDDefWindowCE(ref myConnection, va.vAL[i]);
                    }
                    for (i = 0; i < va.vAL1.Count; i++)
                    {
                       effectueModifsIDListesWindowCE(ref myConnection, va.vAL1[i]);
                    }

                }

            }
            catch (System.Exception ex)
            {
                // The first failure ends both passes, with no transaction, and its message is kept
                // in this.error and logged.
                this.error = ex.Message;
                TELREVEX.AjouteDebug(this.error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int delai = (Environment.TickCount & Int32.MaxValue) - tstart;
                TELREVEX.AjouteDebug("sauveIDListesWindow: duration of SQL: " + delai.ToString() + "ms");
            }

            TELREVEX.AjouteDebug("effectueModifsID fin");
        }

        /// <summary>
        /// Reads categories from RensCategory through myConnectionStringRead and returns them
        /// ordered by the position in _bufVX[0], behind a fixed leading entry. At most maxC rows
        /// are read. On failure the error is kept in this.error, and the leading entry is still
        /// returned.
        /// </summary>
        public List<rensCategory> chercheCategorySQL(int maxC)
        {
            List<rensCategory> r = new List<rensCategory>();
            SqlConnection myConnection = null;
            int tstart = Environment.TickCount & Int32.MaxValue;

            // Caps the count at 46, the highest position the sort below handles; maxC = 60 and
            // maxC = 0 both become 46, while 10 stays 10. A negative maxC is kept, and then only
            // the first row is read, because i >= maxC holds after it.
            if (maxC == 0 || maxC >= 46)
            {
                maxC = 46;
            }

            try
            {
                // The leading entry is not a database row: it has _compteur -1 and catNum 0, and
                // its name comes from message 88.
                rensCategory rc = new rensCategory();

                rc._compteur = -1;
                rc._catNum = 0;
                rc._catName = TELREVEX.getMessage(88);
                r.Add(rc);

                // Rows are gathered here first, then moved into r in position order.
                List<rensCategory> rc1 = new List<rensCategory>();

                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string sql = "SELECT RensCategory.* FROM RensCategory ORDER BY RensCategory.catNum;";

                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Connection = myConnection;
                    SqlDataReader myData = myCommand.ExecuteReader();
                    int i = 0;
                    while (myData.Read())
                    {
                        rensCategory rc2 = new rensCategory();

                        // Columns are read by index, so this mapping depends on the table's column
                        // order. A NULL column leaves the field at the rensCategory default.
                        // Indexes 5 to 14 fill _bufVX[0] to _bufVX[9], so _bufVX must hold at
                        // least ten items.
                        if (!myData.IsDBNull(0))
                            rc2._compteur = myData.GetInt32(0);
                        if (!myData.IsDBNull(1))
                            rc2._catNum = myData.GetInt32(1);
                        if (!myData.IsDBNull(2))
                            rc2._catName = myData.GetString(2);
                        if (!myData.IsDBNull(3))
                            rc2._catOrder = myData.GetInt32(3);
                        if (!myData.IsDBNull(4))
                            rc2._catColor = myData.GetInt32(4);
                        if (!myData.IsDBNull(5))
                            rc2._bufVX[0] = myData.GetInt32(5);
                        if (!myData.IsDBNull(6))
                            rc2._bufVX[1] = myData.GetInt32(6);
                        if (!myData.IsDBNull(7))
                            rc2._bufVX[2] = myData.GetInt32(7);
                        if (!myData.IsDBNull(8))
                            rc2._bufVX[3] = myData.GetInt32(8);
                        if (!myData.IsDBNull(9))
                            rc2._bufVX[4] = myData.GetInt32(9);
                        if (!myData.IsDBNull(10))
                            rc2._bufVX[5] = myData.GetInt32(10);
                        if (!myData.IsDBNull(11))
                            rc2._bufVX[6] = myData.GetInt32(11);
                        if (!myData.IsDBNull(12))
                            rc2._bufVX[7] = myData.GetInt32(12);
                        if (!myData.IsDBNull(13))
                            rc2._bufVX[8] = myData.GetInt32(13);
                        if (!myData.IsDBNull(14))
                            rc2._bufVX[9] = myData.GetInt32(14);

                        // i counts the rows read, starting at 1.
                        i++;
                        // A row with no position takes its 1-based read index; for example, the
                        // third row with _bufVX[0] = 0 gets 3. A position above 46 is cut to 46. A
                        // negative position is kept, never matches in the sort below, and so lands
                        // among the leftovers.
                        if (rc2._bufVX[0] == 0)
                            rc2._bufVX[0] = i;
                        else
                        {
                            if (rc2._bufVX[0] > 46)
                            {
                                rc2._bufVX[0] = 46;
                            }
                        }

                        rc1.Add(rc2);
                        // Reading stops after maxC rows; with maxC = 10, rows from the eleventh on
                        // are never read.
                        if (i >= maxC)
                            break;
                    }
                    myData.Close();
                    myData.Dispose();
 
                }
                // Moves at most one category per position value 0 to 46, taking the first match in
                // read order. Example: rows A (bufVX0 = 2), B (0, so it became 2 as the second row
                // read) and C (1) come out as C, A, B, after the leading entry.
                for (int k = 0; k <= 46; k++)
                {
                    // The match is removed and the loop breaks at once, so the shift caused by
                    // RemoveAt never makes this loop skip an item.
                    for (int l = 0; l < rc1.Count; l++)
                    {
                        if (rc1[l]._bufVX[0] == k)
                        {
                            r.Add(rc1[l]);
                            rc1.RemoveAt(l);
                            break;
                        }

                    }
                }
                // Categories left over (a repeated position value) keep their read order, which
                // is catNum order, and go after the sorted ones.
                for(int k=0;k< rc1.Count;k++)
                {
                    r.Add(rc1[k]);
                }
            }
            catch (System.Exception ex)
            {
                this.error = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int delai = (Environment.TickCount & Int32.MaxValue) - tstart;
                TELREVEX.AjouteDebug("chercheCategory: duration of SQL: " + delai.ToString() + "ms");
            }
       
            return r;
        }

        public void saveModifRensCategory1SQL(ref SqlConnection myConnection, rensCategory rc)
        {
            string sql;
            SqlCommand myCommand;

            sql = "UPDATE RensCategory SET [catName]=@catName,[catOrder]='" + rc._catOrder.ToString() + "',[catColor]='" + rc._catColor.ToString() + "'";

            // Appends bufVX0 to bufVX9 in turn, such as ",[bufVX0]='3'" for a category at position
            // 3, so _bufVX must hold ten items.
            for (int i = 0; i < 10; i++)
            {
                sql = sql + ",[bufVX" + i.ToString() + "]='" + rc._bufVX[i].ToString() + "'";
            }
            sql = sql + " WHERE (([compteur])=" + rc._compteur.ToString() + ");";

            TELREVEX.AjouteDebug("update effectueModifsIDString:" + sql);
            myCommand = new SqlCommand(sql);
            // A null or empty name is saved as "" with size 255; otherwise the size is (length +
            // 1) * 2.
            if (rc._catName == null || rc._catName == "")
            {
                myCommand.Parameters.Add("@catName", SqlDbType.NVarChar, 255).Value ="";
            }
            else
            {
                int l = rc._catName.Length;
                l++;
                myCommand.Parameters.Add("@catName", SqlDbType.NVarChar, l * 2).Value = rc._catName;
            }

            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Saves a whole ordered category list through one SqlConnection opened with
        /// myConnectionString. The list order becomes the stored position: each item's _bufVX[0] is
        /// set to its 1-based index before the item is written. That is the value
        /// chercheCategorySQL sorts by.
        /// </summary>
        public void saveModifRensCategorySQL(List<rensCategory> rcl)
        {

            SqlConnection myConnection = null;
            if (rcl == null || rcl.Count == 0)
                return;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    for (int j = 0; j < rcl.Count; j++)
                    {
                        // For example, the third item gets position 3 whatever it held before. The
                        // value is also changed on the item's own _bufVX array, not only in the
                        // database.
                        rcl[j]._bufVX[0] = (j + 1);
                        saveModifRensCategory1SQL(ref myConnection, rcl[j]);
                    }

                }
            }
            catch (System.Exception ex)
            {
                // Only this.error records a failure, and items before the failing one stay saved.
                this.error = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }

        }
        /// <summary>
        /// Reads every field definition from RensFields in ordreChamp order through
        /// myConnectionStringRead. Columns are mapped by index, so the mapping relies on the
        /// table's column order, and NULL columns keep the Champs defaults. On failure this.error
        /// is set and the rows read so far are returned.
        /// </summary>
        public List<Champs> chercheChampsSQL()
        {
            List<Champs> r = new List<Champs>();
            SqlConnection myConnection = null;
            int tstart = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string sql = "SELECT RensFields.* FROM RensFields ORDER BY RensFields.ordreChamp;";
                    
                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Connection = myConnection;
                    SqlDataReader myData = myCommand.ExecuteReader();
                    while (myData.Read())
                    {
                        Champs rc2 = new Champs();

                        if (!myData.IsDBNull(0)) rc2._CompteurNomsChamps = myData.GetInt32(0);
                        if (!myData.IsDBNull(1)) rc2._typeChamp = myData.GetInt32(1);
                        if (!myData.IsDBNull(2)) rc2._ordreChamp = myData.GetInt32(2);
                        if (!myData.IsDBNull(3)) rc2._descriptionChamp = myData.GetString(3);
                        if (!myData.IsDBNull(4)) rc2._nomChamp = myData.GetString(4);
                        if (!myData.IsDBNull(5)) rc2._recherche = myData.GetInt32(5);
                        if (!myData.IsDBNull(6)) rc2._dupliquer = myData.GetInt32(6);
                        if (!myData.IsDBNull(7)) rc2._typeCategorieID = myData.GetInt32(7);
                        if (!myData.IsDBNull(8)) rc2._format = myData.GetInt32(8);
                        if (!myData.IsDBNull(9)) rc2.paramSEI = myData.GetString(9);
                        r.Add(rc2);
                    }
                    myData.Close();
                    myData.Dispose();

                }
            }
            catch (System.Exception ex)
            {
                this.error = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int delai = (Environment.TickCount & Int32.MaxValue) - tstart;
                TELREVEX.AjouteDebug("chercheChamps: duration of SQL: " + delai.ToString() + "ms");
            }
            return r;
        }

        /// <summary>
        /// Reads every list definition from RensListeDef and fills each one's _m_RensListe with its
        /// entries from RensListeTable, all on one read connection. On failure this.error is set
        /// and the definitions read so far are returned, with later ones possibly lacking entries.
        /// </summary>
        public List<RensListeDef> chercheListesSQL()
        {
            List<RensListeDef> r = new List<RensListeDef>();
            SqlConnection myConnection = null;
            int tstart = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // There is no ORDER BY, so definitions come back in whatever order the
                    // database returns.
                    string sql = "SELECT RensListeDef.* FROM RensListeDef;";
                    
                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Connection = myConnection;
                    SqlDataReader myData = myCommand.ExecuteReader();
                    while (myData.Read())
                    {
                        RensListeDef rc2 = new RensListeDef();

                        if (!myData.IsDBNull(0)) rc2._compteurLRD = myData.GetInt32(0);
                        if (!myData.IsDBNull(1)) rc2._categorie = myData.GetInt32(1);
                        if (!myData.IsDBNull(2)) rc2._type = myData.GetInt32(2);
                        if (!myData.IsDBNull(3)) rc2._classement = myData.GetInt32(3);
                        if (!myData.IsDBNull(4)) rc2._designation = myData.GetString(4);
                        if (!myData.IsDBNull(5)) rc2._defaultValue = myData.GetInt32(5);

                        r.Add(rc2);
                    }
                    // The first reader is closed before the entry queries run on the same
                    // connection. A SqlConnection allows only one open reader at a time unless
                    // multiple active result sets are enabled.
                    myData.Close();
                    myData.Dispose();

                    for (int i = 0; i < r.Count; i++)
                    {
                        RensListeDef rc2 = r[i];
                        int compteurLRD = rc2._compteurLRD;

                        // A LIST definition with a nonzero classement orders its entries by ordre;
                        // every other case orders them by Nom. For example, type LIST with
                        // classement 0 gives alphabetical order.
                        switch (rc2._type)
                        {
                            case (int)TVTdefs.RENSLIST_TYPE.LIST:
                                if (rc2._classement != 0)
                                {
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


                        // One query runs per definition, so n definitions cost n + 1 queries.
                        myCommand = new SqlCommand(sql);
                        myCommand.Connection = myConnection;
                        SqlDataReader myData1 = myCommand.ExecuteReader();

                        while (myData1.Read())
                        {
                            RensListe rlc2 = new RensListe();
     
                            // Entry columns are read by index as key, numeroListe, ordre and Nom.
                            if (!myData1.IsDBNull(0)) rlc2._compteur = myData1.GetInt32(0);
                            if (!myData1.IsDBNull(1)) rlc2._numeroListe = myData1.GetInt32(1);
                            if (!myData1.IsDBNull(2)) rlc2._ordre = myData1.GetInt32(2);
                            if (!myData1.IsDBNull(3)) rlc2._Nom = myData1.GetString(3);

                            // Entries are appended to _m_RensListe as RensListeDef provides it.
                            rc2._m_RensListe.Add(rlc2);
                        }
                        myData1.Close();
                        myData1.Dispose();

 
                    }
                }
            }
            catch (System.Exception ex)
            {
                this.error = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int delai = (Environment.TickCount & Int32.MaxValue) - tstart;
                TELREVEX.AjouteDebug("chercheListes: duration of SQL: " + delai.ToString() + "ms");
            }
            return r;
        }

        /// <summary>
        /// Reloads the entries of one list, keyed by compteurLRD, using the same ordering rule as
        /// chercheListesSQL. It returns null rather than an empty list when the list has no entries
        /// or the query fails before the first row.
        /// </summary>
        public List<RensListe> reloadListeSQL(int compteurLRD,int type,int classement)
        {
            List<RensListe> r = null;
            SqlConnection myConnection = null;
            int tstart = Environment.TickCount & Int32.MaxValue;
            string sql;

            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Type LIST with a nonzero classement orders by ordre; any other combination
                    // orders by Nom.
                    switch (type)
                    {
                        case (int)TVTdefs.RENSLIST_TYPE.LIST:
                            if (classement != 0)
                            {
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
                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Connection = myConnection;
                    SqlDataReader myData1 = myCommand.ExecuteReader();

                    while (myData1.Read())
                    {
                        RensListe rlc2 = new RensListe();

                        if (!myData1.IsDBNull(0)) rlc2._compteur = myData1.GetInt32(0);
                        if (!myData1.IsDBNull(1)) rlc2._numeroListe = myData1.GetInt32(1);
                        if (!myData1.IsDBNull(2)) rlc2._ordre = myData1.GetInt32(2);
                        if (!myData1.IsDBNull(3)) rlc2._Nom = myData1.GetString(3);
                        // The list is created only on the first row, which is why a list with no
                        // entries yields null.
                        if(r==null)
                            r = new List<RensListe>();
                        r.Add(rlc2);
                    }
                    myData1.Close();
                    myData1.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                // Rows read before a failure are still returned, with the message kept in
                // this.error.
                this.error = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int delai = (Environment.TickCount & Int32.MaxValue) - tstart;
                TELREVEX.AjouteDebug("chercheListes: duration of SQL: " + delai.ToString() + "ms");
            }
            return r;
        }

    }
}
