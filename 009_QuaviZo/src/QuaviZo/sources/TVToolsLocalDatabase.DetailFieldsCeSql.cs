/*
 * Saves and loads the definitions behind user-defined detail fields, categories and pick lists.
 * The Compact methods write field, list-definition and list-item changes through SqlServerCe,
 * while the SqlClient methods read categories, fields and lists and update categories. The
 * top-level save and load methods open their own connection, run one command per item, store any
 * exception message in the shared error field and close the connection in finally. The per-item
 * helpers take the caller's open connection and dispatch on an action code: 0 updates, 1 inserts
 * and reads back the new identity, and 2 deletes. Deleting a field, or changing its type, also
 * clears the values stored for that field in the table chosen by its type.
 */
using System;
using System.Collections.Generic;

using System.Text;
using System.Data;
using System.Data.Common;

using System.Data.SqlClient;
using System.Data.SqlServerCe;

using Azure.Identity;
using System.Net.Http;
using System.Net.Http.Headers;


namespace QuaviZo.sources {
    public partial class TVToolsLocalDatabase {

        /// <summary>
        /// Applies one pending change to a pick-list item in RensListeTable on the caller's open
        /// Compact connection, which it neither opens nor closes. vl.Action picks the statement: 2
        /// deletes by CompteurLR, 0 updates name and order, and 1 inserts into list numeroListe and
        /// writes the new key back to vl.CompteurLR. Any other value does nothing.
        /// </summary>
        public void effectueModifsIDListesWindowCE(ref SqlCeConnection myConnection, valiseAModifIDListe1 vl) {
            SqlCeCommand myCommand;
            string sql;
            switch (vl.Action) {
                case 2:// delete
                    // The key is concatenated as a number, so only the row whose CompteurLR equals
                    // it is removed; zero rows affected raises no error here.
                    sql = "DELETE FROM RensListeTable WHERE ((CompteurLR)=" + vl.CompteurLR.ToString() + ");";
                    myCommand = new SqlCeCommand(sql);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;
                case 0:// update
                    // Only the name goes through a parameter (the single ? marker); ordre is
                    // written as a quoted literal of its integer text, e.g. ordre 3 gives
                    // [ordre]='3'.
                    sql = "UPDATE RensListeTable SET [Nom]=?,[ordre]='" + vl.ordre.ToString();
                    sql += "' WHERE (([CompteurLR])=" + vl.CompteurLR.ToString() + ");";
                    TVT.AjouteDebug("update effectueModifsIDString:" + sql);
                    myCommand = new SqlCeCommand(sql);
                    // A null or empty name is stored as an empty string with size 255, so the
                    // column never receives DBNull from this path.
                    if (vl.Nom == null || vl.Nom == "")
                        myCommand.Parameters.Add("@Nom", SqlDbType.NVarChar, 255).Value = "";
                    else {
                        // The parameter size is twice the length plus one, e.g. "Rouge" (5 chars)
                        // gives len 6 and size 12, which always covers the string length.
                        int len;
                        len = vl.Nom.Length;
                        len++;
                        myCommand.Parameters.Add("@Nom", SqlDbType.NVarChar, len * 2).Value = vl.Nom;
                    }
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;
                case 1:// ajoute
                    // Inserts the name through the ? marker and numeroListe and ordre as quoted
                    // literals; numeroListe ties the item to its RensListeDef row.
                    sql = "INSERT INTO RensListeTable([Nom],[numeroListe],[ordre]) VALUES (?,";
                    sql += "'" + vl.numeroListe.ToString() + "',";
                    sql += "'" + vl.ordre.ToString() + "');";
                    TVT.AjouteDebug("ajoute effectueModifsIDString:" + sql);
                    myCommand = new SqlCeCommand(sql);
                    if (vl.Nom == null || vl.Nom == "")
                        myCommand.Parameters.Add("@Nom", SqlDbType.NVarChar, 255).Value = "";
                    else {
                        int len;
                        len = vl.Nom.Length;
                        len++;
                        myCommand.Parameters.Add("@Nom", SqlDbType.NVarChar, len * 2).Value = vl.Nom;
                    }
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    // The same command and connection are reused for @@Identity, which returns the
                    // last identity generated on this connection, so it must run right after the
                    // insert and before any other insert on that connection.
                    sql = "Select @@Identity";
                    myCommand.CommandText = sql;
                    // Convert.ToInt32 turns the scalar into the new CompteurLR, so the caller can
                    // address the new row afterwards.
                    vl.CompteurLR = Convert.ToInt32(myCommand.ExecuteScalar());
                    break;

            }
        }

        /// <summary>
        /// Same pattern for a list definition in RensListeDef, keyed by CompteurLRD: 2 deletes the
        /// definition row, 0 updates designation, type, defaultValue and classement, and 1 inserts
        /// and then applies the items attached to the new definition.
        /// </summary>
        public void effectueModifsIDDefWindowCE(ref SqlCeConnection myConnection, valiseAModifIDListe vl) {
            SqlCeCommand myCommand;
            string sql;
            switch (vl.Action) {
                case 2:// delete
                    // Only the definition row is deleted here; this branch does not touch its
                    // RensListeTable items.
                    sql = "DELETE FROM RensListeDef WHERE ((CompteurLRD)=" + vl.CompteurLRD.ToString() + ");";
                    myCommand = new SqlCeCommand(sql);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;
                case 0:// update
                    // designation goes through the ? marker; the three numbers are quoted
                    // literals, e.g. type 2, defaultValue 0, classement 1 give
                    // [type]='2',[defaultValue]='0',[classement]='1'.
                    sql = "UPDATE RensListeDef SET [designation]=?,[type]='" + vl.type.ToString();
                    sql += "',[defaultValue]='" + vl.defaultValue.ToString();
                    sql += "',[classement]='" + vl.classement.ToString();
                    sql += "' WHERE (([CompteurLRD])=" + vl.CompteurLRD.ToString() + ");";
                    TVT.AjouteDebug("update effectueModifsIDString:" + sql);
                    myCommand = new SqlCeCommand(sql);
                    if (vl.designation == null || vl.designation == "")
                        myCommand.Parameters.Add("@designation", SqlDbType.NVarChar, 255).Value = "";
                    else {
                        int len;
                        len = vl.designation.Length;
                        len++;
                        myCommand.Parameters.Add("@designation", SqlDbType.NVarChar, len * 2).Value = vl.designation;
                    }
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;
                case 1:// ajoute
                    // numeroListe is written with the definition, taken as given by the caller.
                    sql = "INSERT INTO RensListeDef([designation],[numeroListe],[type],[defaultValue],[classement]) VALUES (?,";
                    sql += "'" + vl.numeroListe.ToString() + "',";
                    sql += "'" + vl.type.ToString() + "',";
                    sql += "'" + vl.defaultValue.ToString() + "',";
                    sql += "'" + vl.classement.ToString() + "');";
                    TVT.AjouteDebug("ajoute effectueModifsIDString:" + sql);
                    myCommand = new SqlCeCommand(sql);
                    if (vl.designation == null || vl.designation == "")
                        myCommand.Parameters.Add("@designation", SqlDbType.NVarChar, 255).Value = "";
                    else {
                        int len;
                        len = vl.designation.Length;
                        len++;
                        myCommand.Parameters.Add("@designation", SqlDbType.NVarChar, len * 2).Value = vl.designation;
                    }
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    sql = "Select @@Identity";
                    myCommand.CommandText = sql;
                    vl.CompteurLRD = Convert.ToInt32(myCommand.ExecuteScalar());
                    // Items created with a new list cannot know its key beforehand, so each
                    // child's numeroListe is set to the identity just read before it is applied.
                    // The child's own Action still decides what is done. The loop is skipped when
                    // vAL_vAL1 is null or empty.
                    if (vl.vAL_vAL1 != null && vl.vAL_vAL1.Count > 0) {
                        for (int i = 0; i < vl.vAL_vAL1.Count; i++) {
                            valiseAModifIDListe1 vaal = vl.vAL_vAL1[i];
                            vaal.numeroListe = vl.CompteurLRD;
                            effectueModifsIDListesWindowCE(ref myConnection, vaal);
                        }
                    }
                    break;

            }
        }


        /// <summary>
        /// Deletes every stored value of field compteur from the value table matching field type
        /// tc. Codes 41 to 79 fold into 1, and 101 to 139 into 0, before the switch; e.g. tc 45
        /// clears RensNum and tc 120 clears RensString. Codes 1, 2 and 3 share RensNum. Any other
        /// code, such as 6 or 80, deletes nothing.
        /// </summary>
        public void vireIDRensFieldWindowCE(ref SqlCeConnection myConnection, int tc, int compteur) {
            SqlCeCommand myCommand;
            string sql;
            if (tc > 40 && tc < 80) tc = 1;
            if (tc > 100 && tc < 140) tc = 0;
            switch (tc) {
                case 0:  // chaine
                    sql = "DELETE FROM RensString WHERE ((numeroChamp)=" + compteur.ToString() + ");";
                    myCommand = new SqlCeCommand(sql);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;
                case 1: // int
                case 2: // bool
                case 3: // listeID
                    sql = "DELETE FROM RensNum WHERE ((numeroChamp)=" + compteur.ToString() + ");";
                    myCommand = new SqlCeCommand(sql);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;
                case 4: // grande(s) chaine(s) Memo
                    sql = "DELETE FROM RensMemo WHERE ((numeroChamp)=" + compteur.ToString() + ");";
                    myCommand = new SqlCeCommand(sql);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;
                case 5: // date
                    sql = "DELETE FROM RensDate WHERE ((numeroChamp)=" + compteur.ToString() + ");";
                    myCommand = new SqlCeCommand(sql);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;

            }
        }

        /// <summary>
        /// Applies one change to a field definition in RensFields, keyed by CompteurNomsChamps, on
        /// the caller's open Compact connection, and removes values that no longer fit the field.
        /// </summary>
        public void effectueModifsIDRensFieldWindowCE(ref SqlCeConnection myConnection, valiseAModifIDRens vl) {
            SqlCeCommand myCommand;
            string sql;
            switch (vl.Action) {
                case 2:// delete
                    sql = "DELETE FROM RensFields WHERE ((CompteurNomsChamps)=" + vl.CompteurNomsChamps.ToString() + ");";
                    myCommand = new SqlCeCommand(sql);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    // After the field row is gone, its stored values are removed from the table
                    // chosen by its current typeChamp, so no values remain without their field.
                    vireIDRensFieldWindowCE(ref myConnection,vl.typeChamp, vl.CompteurNomsChamps);
                    break;
                case 0:// update
                    // The name and paramSEI take the two ? markers, so the parameters below are
                    // added in that order: name first, then paramSEI. typeChamp, ordreChamp and
                    // typeCategorieID are quoted literals.
                    sql = "UPDATE RensFields SET [nomChamp]=?,[paramSEI]=?,[typeChamp]='" + vl.typeChamp.ToString() + "',";
                    sql += "[ordreChamp]='" + vl.ordreChamp.ToString() + "',";
                    sql += "[typeCategorieID]='" + vl.typeCategorieID.ToString();
                    sql += "' WHERE (([CompteurNomsChamps])=" + vl.CompteurNomsChamps.ToString() + ");";
                    TVT.AjouteDebug("update effectueModifsIDRensField:" + sql);
                    myCommand = new SqlCeCommand(sql);
                    if (vl.nomsChamp == null || vl.nomsChamp == "")
                        myCommand.Parameters.Add("@nomChamp", SqlDbType.NVarChar, 255).Value = "";
                    else {
                        int len;
                        len = vl.nomsChamp.Length;
                        len++;
                        myCommand.Parameters.Add("@nomChamp", SqlDbType.NVarChar, len * 2).Value = vl.nomsChamp;
                    }
                    // paramSEI is sized like the name: null or empty becomes "" with size 255,
                    // otherwise the size is (length+1)*2.
                    if (vl.paramSEI == null || vl.paramSEI == "")
                        myCommand.Parameters.Add("@paramSEI", SqlDbType.NVarChar, 255).Value = "";
                    else {
                        int len;
                        len = vl.paramSEI.Length;
                        len++;
                        myCommand.Parameters.Add("@paramSEI", SqlDbType.NVarChar, len * 2).Value = vl.paramSEI;
                    }
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    // When the type changes, values saved under the old type are deleted from the
                    // old type's table. Only the raw codes are compared, so a change from 1 to 2
                    // also clears RensNum even though both types use it.
                    if (vl.typeChamp != vl.oldTypeChamp) vireIDRensFieldWindowCE(ref myConnection,vl.oldTypeChamp, vl.CompteurNomsChamps);
                    break;
                case 1:// ajoute
                    // The insert sets name, type, order and category but not paramSEI, so a new
                    // field gets paramSEI only through a later update.
                    sql = "INSERT INTO RensFields([nomChamp],[typeChamp],[ordreChamp],[typeCategorieID]) VALUES (?,";
                    sql += "'" + vl.typeChamp.ToString() + "',";
                    sql += "'" + vl.ordreChamp.ToString() + "',";
                    sql += "'" + vl.typeCategorieID.ToString() + "');";
                    TVT.AjouteDebug("ajoute effectueModifsIDString:" + sql);
                    myCommand = new SqlCeCommand(sql);
                    if (vl.nomsChamp == null || vl.nomsChamp == "")
                        myCommand.Parameters.Add("@nomChamp", SqlDbType.NVarChar, 255).Value = "";
                    else {
                        int len;
                        len = vl.nomsChamp.Length;
                        len++;
                        myCommand.Parameters.Add("@nomChamp", SqlDbType.NVarChar, len * 2).Value = vl.nomsChamp;
                    }
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    // Reads back the new key as in the list-item insert; it must follow the insert
                    // on the same connection.
                    sql = "Select @@Identity";
                    myCommand.CommandText = sql;
                    vl.CompteurNomsChamps = Convert.ToInt32(myCommand.ExecuteScalar());
                    break;

            }
        }

        /// <summary>
        /// Opens one Compact connection with myConnectionString and applies each field change in
        /// list order. A null or empty batch returns before connecting. An exception stops the loop
        /// at the failing item, stores its message in error and logs it. Items already applied stay
        /// written, since no transaction wraps them. The connection is closed and disposed in
        /// finally.
        /// </summary>
        public void sauveIDRensFieldWindowCE(valiseAModifIDRensDef va) {
            SqlCeConnection myConnection = null;
            // Masking with Int32.MaxValue clears the sign bit, so the start tick is non-negative
            // even after TickCount turns negative.
            int tickStart = Environment.TickCount & Int32.MaxValue;
            if (va == null || va.vAL == null || va.vAL.Count == 0) return;
            try {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null) {
                    myConnection.Open();
                    for (int j = 0; j < va.vAL.Count; j++) {
                        effectueModifsIDRensFieldWindowCE(ref myConnection, va.vAL[j]);
                    }
                }
            } catch (Exception ex) {
                error = ex.Message;
                TVT.AjouteDebug(error);
            } finally {
                if (myConnection != null) {
                    if (myConnection.State == ConnectionState.Open) {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            // Elapsed time is logged only when TVT.traceDuration is set; it covers opening, all
            // statements and closing.
            if (TVT.traceDuration) {
                int elapsed = (Environment.TickCount & Int32.MaxValue) - tickStart;
                TVT.AjouteDebug("sauveIDRensFieldWindow: duration of SQL: " + (elapsed).ToString() + "ms");
            }
            TVT.AjouteDebug("effectueModifsID fin");
        }

        /// <summary>
        /// Applies list-definition changes first and standalone list-item changes second, on one
        /// Compact connection. Items inserted with a new definition are handled inside the first
        /// loop. Returns without connecting when va, vAL or vAL1 is null; empty lists still open
        /// and close a connection. Errors are handled as in sauveIDRensFieldWindowCE.
        /// </summary>
        public void sauveIDListesWindowCE(valiseAModifIDListeDef va) {
            SqlCeConnection myConnection = null;
            int tickStart = Environment.TickCount & Int32.MaxValue;
            if (va == null || va.vAL == null || va.vAL1 == null) return;
            try {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null) {
                    myConnection.Open();
                    for (int j = 0; j < va.vAL.Count; j++) {
                        effectueModifsIDDefWindowCE(ref myConnection, va.vAL[j]);
                    }
                    for (int j = 0; j < va.vAL1.Count; j++) {
                        effectueModifsIDListesWindowCE(ref myConnection, va.vAL1[j]);
                    }
                }
            } catch (Exception ex) {
                error = ex.Message;
                TVT.AjouteDebug(error);
            } finally {
                if (myConnection != null) {
                    if (myConnection.State == ConnectionState.Open) {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration) {
                int elapsed = (Environment.TickCount & Int32.MaxValue) - tickStart;
                TVT.AjouteDebug("sauveIDListesWindow: duration of SQL: " + (elapsed).ToString() + "ms");
            }
            TVT.AjouteDebug("effectueModifsID fin");
        }


        /// <summary>
        /// Reads up to maxC categories through SqlClient with myConnectionStringRead and returns
        /// them ordered by their stored position in _bufVX[0]. The first entry is a pseudo category
        /// with _compteur -1, _catNum 0 and message 88 as name, added before connecting. If the
        /// read fails, error holds the message and the list may hold only that pseudo entry.
        /// </summary>
        public List<rensCategory> chercheCategorySQL(int maxC) {
            List<rensCategory> arl = new List<rensCategory>();
            SqlConnection myConnection = null;
            int tickStart = Environment.TickCount & Int32.MaxValue;
            // 0, and any value from 46 up, mean the limit of 46; e.g. maxC 0 reads at most 46 rows
            // and maxC 10 at most 10. A negative maxC stops after the first row, since cnt >= maxC
            // is then true at once.
            if (maxC == 0 || maxC >= 46) maxC = 46;
            try {
                rensCategory rc = new rensCategory();
                rc._compteur = -1;
                rc._catNum = 0;
                rc._catName = TVT.getMessage(88);
                arl.Add(rc);
                List<rensCategory> arlw = new List<rensCategory>();
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null) {
                    myConnection.Open();
                    // Columns are read by position: 0 compteur, 1 catNum, 2 catName, 3 catOrder, 4
                    // catColor, and 5 to 14 bufVX0 to bufVX9, so the table's column order must
                    // match. DBNull leaves the field at its default.
                    SqlCommand myCommand = new SqlCommand("SELECT RensCategory.* FROM RensCategory ORDER BY RensCategory.catNum;");
                    myCommand.Connection = myConnection;
                    SqlDataReader myReader;
                    myReader = myCommand.ExecuteReader();
                    int cnt = 0;
                    while (myReader.Read()) {
                        rensCategory rcw = new rensCategory();

                        if (!myReader.IsDBNull(0))
                        {
                            rcw._compteur = myReader.GetInt32(0);
                        }
                        if (!myReader.IsDBNull(1))
                        {
                            rcw._catNum = myReader.GetInt32(1);
                        }
                        if (!myReader.IsDBNull(2))
                        {
                            rcw._catName = myReader.GetString(2);
                        }

                        if (!myReader.IsDBNull(3))
                        {
                            rcw._catOrder = myReader.GetInt32(3);
                        }
                        if (!myReader.IsDBNull(4))
                        {
                            rcw._catColor = myReader.GetInt32(4);
                        }

                        if (!myReader.IsDBNull(5))
                        {
                            rcw._bufVX[0] = myReader.GetInt32(5);
                        }
                        if (!myReader.IsDBNull(6))
                        {
                            rcw._bufVX[1] = myReader.GetInt32(6);
                        }
                        if (!myReader.IsDBNull(7))
                        {
                            rcw._bufVX[2] = myReader.GetInt32(7);
                        }
                        if (!myReader.IsDBNull(8))
                        {
                            rcw._bufVX[3] = myReader.GetInt32(8);
                        }
                        if (!myReader.IsDBNull(9))
                        {
                            rcw._bufVX[4] = myReader.GetInt32(9);
                        }
                        if (!myReader.IsDBNull(10))
                        {
                            rcw._bufVX[5] = myReader.GetInt32(10);
                        }
                        if (!myReader.IsDBNull(11))
                        {
                            rcw._bufVX[6] = myReader.GetInt32(11);
                        }
                        if (!myReader.IsDBNull(12))
                        {
                            rcw._bufVX[7] = myReader.GetInt32(12);
                        }
                        if (!myReader.IsDBNull(13))
                        {
                            rcw._bufVX[8] = myReader.GetInt32(13);
                        }
                        if (!myReader.IsDBNull(14))
                        {
                            rcw._bufVX[9] = myReader.GetInt32(14);
                        }

                        // cnt is the 1-based read position. A zero position is replaced by it, so
                        // the third row with bufVX0 0 gets position 3. Positions above 46 are
                        // clamped to 46, so such rows compete for slot 46 in the ordering below.
                        cnt++;
                        if (rcw._bufVX[0] == 0) rcw._bufVX[0] = cnt;
                        else if (rcw._bufVX[0] > 46) rcw._bufVX[0] = 46;

                        arlw.Add(rcw);


                        // The check follows the add, so exactly maxC rows are kept when that many
                        // exist.
                        if (cnt >= maxC) break;
                    }

                    myReader.Close();
                    myReader.Dispose(); // fermeture du reader faire des que possible pour liberer des ressources 
                }

                // Fills positions 0 to 46 in order, taking only the first category whose bufVX[0]
                // equals each position. Duplicates and negative positions are appended afterwards
                // in read order. Example: positions 3,1,1,25 read as A,B,C,D give
                // [pseudo, B, A, D, C].
                for (int i = 0; i <= 46; i++) {
                    // RemoveAt followed by break keeps the inner index valid, and a placed row
                    // cannot match a later position. Slot 0 never matches, because zero positions
                    // were replaced above.
                    for (int j = 0; j < arlw.Count; j++) {
                        if (arlw[j]._bufVX[0] == i) {
                            arl.Add(arlw[j]);
                            arlw.RemoveAt(j);
                            break;
                        }
                    }
                }
                // Rows not placed are appended in their read order, after all placed ones.
                for (int j = 0; j < arlw.Count; j++) {
                    arl.Add(arlw[j]);
                }

            } catch (Exception ex) {
                // Unlike the Compact save methods, the error is stored but not logged.
                error = ex.Message;
            } finally {
                if (myConnection != null) {
                    if (myConnection.State == ConnectionState.Open) {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration) {
                int elapsed = (Environment.TickCount & Int32.MaxValue) - tickStart;
                TVT.AjouteDebug("chercheCategory: duration of SQL: " + (elapsed).ToString() + "ms");
            }
            return arl;
        }

        public void saveModifRensCategory1SQL(ref SqlConnection myConnection, rensCategory rc) {
            string sql;
            sql = "UPDATE RensCategory SET [catName]=@catName,[catOrder]='" + rc._catOrder.ToString();
            sql += "',[catColor]='" + rc._catColor.ToString() + "'";
            // Appends ten assignments, e.g. _bufVX {2, 0, ...} gives ,[bufVX0]='2',[bufVX1]='0'
            // and so on up to bufVX9.
            for (int j = 0; j < 10; j++) {
                sql += ",[bufVX" + j.ToString() + "]='" + rc._bufVX[j].ToString() + "'";
            }
            sql += " WHERE (([compteur])=" + rc._compteur.ToString() + ");";
            TVT.AjouteDebug("update effectueModifsIDString:" + sql);
            SqlCommand cmd = new SqlCommand(sql);
            // Name sizing matches the Compact helpers: null or empty becomes "" with size 255,
            // otherwise the size is (length+1)*2.
            if (rc._catName == null || rc._catName == "")
                cmd.Parameters.Add("@catName", SqlDbType.NVarChar, 255).Value = "";
            else {
                int len;
                len = rc._catName.Length;
                len++;
                cmd.Parameters.Add("@catName", SqlDbType.NVarChar, len * 2).Value = rc._catName;
            }
            cmd.Connection = myConnection;
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Saves a whole category list on one SqlClient connection opened with myConnectionString.
        /// Before each update, _bufVX[0] of the caller's object is set to its 1-based index, so
        /// list order becomes the stored position that chercheCategorySQL sorts on; e.g. the third
        /// entry gets 3. A null or empty list returns without connecting. An exception stops the
        /// loop and is stored in error but not logged.
        /// </summary>
        public void saveModifRensCategorySQL(List<rensCategory> rcl) {
            SqlConnection myConnection = null;
            if (rcl == null || rcl.Count == 0) return;
            try {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null) {
                    myConnection.Open();
                    for (int i = 0; i < rcl.Count; i++) {
                        rcl[i]._bufVX[0] = (i + 1);
                        saveModifRensCategory1SQL(ref myConnection, rcl[i]);

                    }
                }
                    
            } catch (Exception ex) {
                error = ex.Message;
            } finally {
                if (myConnection != null) {
                    if (myConnection.State == ConnectionState.Open) {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Reads every RensFields row ordered by ordreChamp into Champs objects, taking columns by
        /// position as labelled beside each read. Returns an empty list when there are no rows. If
        /// the read fails, error holds the message and the list has only the rows read before the
        /// failure.
        /// </summary>
        public List<Champs> chercheChampsSQL() {
            List<Champs> arl = new List<Champs>();
            SqlConnection myConnection = null;
            int tickStart = Environment.TickCount & Int32.MaxValue;
            try{
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null) {
                    myConnection.Open();
                    SqlCommand myCommand = new SqlCommand("SELECT RensFields.* FROM RensFields ORDER BY RensFields.ordreChamp;");
                    myCommand.Connection = myConnection;
                    SqlDataReader myReader;
                    myReader = myCommand.ExecuteReader();

                    while (myReader.Read()) {
                        Champs prog = new Champs();
                        if (!myReader.IsDBNull(0))                          // id rensFields
                        {
                            prog._CompteurNomsChamps = myReader.GetInt32(0);
                        }
                        if (!myReader.IsDBNull(1)) {                        // typeChamp
                            prog._typeChamp = myReader.GetInt32(1);
                        }
                        if (!myReader.IsDBNull(2)) {                        // ordreChamp
                            prog._ordreChamp = myReader.GetInt32(2);
                        }
                        if (!myReader.IsDBNull(3))                          // nom du champ systeme
                        {
                            prog._descriptionChamp = myReader.GetString(3);
                        }
                        if (!myReader.IsDBNull(4))                          // nom du champ affiche dans le panel des rens courants
                        {
                            prog._nomChamp = myReader.GetString(4);
                        }
                        if (!myReader.IsDBNull(5)) {                        // recherche
                            prog._recherche = myReader.GetInt32(5);
                        }
                        if (!myReader.IsDBNull(6)) {                        // dupliquer
                            prog._dupliquer = myReader.GetInt32(6);
                        }
                        if (!myReader.IsDBNull(7)) {      // typeCategorieID
                            prog._typeCategorieID = myReader.GetInt32(7);
                        }
                        if (!myReader.IsDBNull(8)) {      // format
                            prog._format = myReader.GetInt32(8);
                        }
                        if (!myReader.IsDBNull(9))      // paramSEI
                        {
                            prog.paramSEI = myReader.GetString(9);
                        }

                        arl.Add(prog);



                    }

                    myReader.Close();
                    myReader.Dispose(); // fermeture du reader faire des que possible pour liberer des ressources
                }

            } catch (Exception ex) {
                error = ex.Message;
            } finally {
                if (myConnection != null) {
                    if (myConnection.State == ConnectionState.Open) {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration) {
                int elapsed = (Environment.TickCount & Int32.MaxValue) - tickStart;
                TVT.AjouteDebug("chercheChamps: duration of SQL: " + (elapsed).ToString() + "ms");
            }
            return arl;
        }

        /// <summary>
        /// Loads every list definition from RensListeDef, then for each definition loads its items
        /// from RensListeTable into _m_RensListe, with one item query per definition on the same
        /// read connection. If the read fails, the definitions and items read so far are returned
        /// and error holds the message.
        /// </summary>
        public List<RensListeDef> chercheListesSQL() {
            List<RensListeDef> arl = new List<RensListeDef>();
            SqlConnection myConnection = null;
            int tickStart = Environment.TickCount & Int32.MaxValue;
            try {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null) {
                    myConnection.Open();

                    string sql = "SELECT RensListeDef.* FROM RensListeDef;";
                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Connection = myConnection;
                    SqlDataReader myReader;
                    myReader = myCommand.ExecuteReader();

                    while (myReader.Read()) {
                        RensListeDef prog = new RensListeDef();
                        if (!myReader.IsDBNull(0)) {                        // id liste
                            prog._compteurLRD = myReader.GetInt32(0);
                        }
                        if (!myReader.IsDBNull(1)) {
                            prog._categorie = myReader.GetInt32(1);         // categorie de la liste (hors cat 0, elle est mondiale pour toutes les cat)
                        }
                        if (!myReader.IsDBNull(2)) {                        // type Liste
                            prog._type = myReader.GetInt32(2);
                        }
                        if (!myReader.IsDBNull(3)) {                        // type de tri
                            prog._classement = myReader.GetInt32(3);
                        }
                        if (!myReader.IsDBNull(4))                          // designation de la liste
                        {
                            prog._designation = myReader.GetString(4);
                        }
                        if (!myReader.IsDBNull(5))                          // valeur par defaut
                        {
                            prog._defaultValue = myReader.GetInt32(5);
                        }

                        arl.Add(prog);
                    }
                    // The first reader is closed before the per-list queries, because a
                    // SqlConnection serves only one open reader at a time unless multiple active
                    // result sets are enabled.
                    myReader.Close();
                    myReader.Dispose(); 

                    // structures des listes
                    for (int le = 0; le < arl.Count; le++) {
                        var prg = arl[le];
                        int c = prg._compteurLRD;
                        // Items are sorted by ordre only for type 2 with a nonzero classement, and
                        // by Nom in every other case. E.g. type 2 with classement 1 sorts by
                        // ordre; type 2 with classement 0, or type 1, sorts by Nom.
                        if (prg._type == 2) {
                            if (prg._classement != 0) {
                                sql = "SELECT RensListeTable.* FROM RensListeTable WHERE" +
                                " (((RensListeTable.numeroListe)=" + c.ToString() + ")) ORDER BY RensListeTable.ordre;";
                            } else {
                                sql = "SELECT RensListeTable.* FROM RensListeTable WHERE" +
                                " (((RensListeTable.numeroListe)=" + c.ToString() + ")) ORDER BY RensListeTable.Nom;";
                            }
                        } else {
                            sql = "SELECT RensListeTable.* FROM RensListeTable WHERE" +
                            " (((RensListeTable.numeroListe)=" + c.ToString() + ")) ORDER BY RensListeTable.Nom;";
                        }

                        myCommand = new SqlCommand(sql);
                        myCommand.Connection = myConnection;

                        myReader = myCommand.ExecuteReader();
                        // Item columns by position: 0 compteur, 1 numeroListe, 2 ordre, 3 Nom;
                        // DBNull leaves the default.
                        while (myReader.Read()) {
                            RensListe pr = new RensListe();
                            if (!myReader.IsDBNull(0))
                                pr._compteur = myReader.GetInt32(0);
                            if (!myReader.IsDBNull(1))
                                pr._numeroListe = myReader.GetInt32(1);
                            if (!myReader.IsDBNull(2)) {
                                pr._ordre = myReader.GetInt32(2);
                            }
                            if (!myReader.IsDBNull(3))
                                pr._Nom = myReader.GetString(3);

                            prg._m_RensListe.Add(pr);
                        }
                        myReader.Close();
                        myReader.Dispose(); // fermeture du reader faire des que possible pour liberer des ressources
                    }
                }
            } catch (Exception ex) {
                error = ex.Message;
            } finally {
                if (myConnection != null) {
                    if (myConnection.State == ConnectionState.Open) {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration) {
                int elapsed = (Environment.TickCount & Int32.MaxValue) - tickStart;
                TVT.AjouteDebug("chercheListes: duration of SQL: " + (elapsed).ToString() + "ms");
            }
            return arl;
        }

        /// <summary>
        /// Reads the items of one list, compteurLRD, with the same ordering rule as
        /// chercheListesSQL. Returns null, not an empty list, when the list has no items or the
        /// read fails, so callers must check for null.
        /// </summary>
        public List<RensListe> reloadListeSQL(int compteurLRD, int type, int classement) {
            List<RensListe> arl = null;
            SqlConnection myConnection = null;
            int tickStart = Environment.TickCount & Int32.MaxValue;
            string sql;
            int c = compteurLRD;
            try {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null) {
                    myConnection.Open();

                    if (type == 2) {
                        if (classement != 0) {
                            sql = "SELECT RensListeTable.* FROM RensListeTable WHERE" +
                            " (((RensListeTable.numeroListe)=" + c.ToString() + ")) ORDER BY RensListeTable.ordre;";
                        } else {
                            sql = "SELECT RensListeTable.* FROM RensListeTable WHERE" +
                            " (((RensListeTable.numeroListe)=" + c.ToString() + ")) ORDER BY RensListeTable.Nom;";
                        }
                    } else {
                        sql = "SELECT RensListeTable.* FROM RensListeTable WHERE" +
                        " (((RensListeTable.numeroListe)=" + c.ToString() + ")) ORDER BY RensListeTable.Nom;";
                    }

                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Connection = myConnection;

                    SqlDataReader myReader;
                    myReader = myCommand.ExecuteReader();
                    while (myReader.Read()) {
                        RensListe pr = new RensListe();
                        if (!myReader.IsDBNull(0))
                            pr._compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1))
                            pr._numeroListe = myReader.GetInt32(1);
                        if (!myReader.IsDBNull(2)) {
                            pr._ordre = myReader.GetInt32(2);
                        }
                        if (!myReader.IsDBNull(3))
                            pr._Nom = myReader.GetString(3);

                        // The list is created on the first row, which is why an empty result stays
                        // null.
                        if (arl == null) arl = new List<RensListe>();
                        arl.Add(pr);
                    }
                    myReader.Close();
                    myReader.Dispose(); // fermeture du reader faire des que possible pour liberer des ressources
                    
                }
            } catch (Exception ex) {
                error = ex.Message;
            } finally {
                if (myConnection != null) {
                    if (myConnection.State == ConnectionState.Open) {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration) {
                int elapsed = (Environment.TickCount & Int32.MaxValue) - tickStart;
                TVT.AjouteDebug("chercheListes: duration of SQL: " + (elapsed).ToString() + "ms");
            }
            return arl;
        }


    }
}
