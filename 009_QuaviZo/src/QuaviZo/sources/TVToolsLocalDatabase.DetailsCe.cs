/*
 * Reads and writes the SQL Server Compact tables behind categories, field definitions, picklists
 * and per-item values, as one part of the partial TVToolsLocalDatabase class. Each top-level
 * method opens its own SqlCeConnection, does its work, then closes and disposes it in finally. On
 * failure these methods store the exception message in the shared error field instead of throwing,
 * so callers must check that field and may receive partial results. The helpers that take a ref
 * connection (saveModifRensCategory1CE and the four effectueModifsID...CE methods) need a
 * connection their caller has already opened, and they let exceptions propagate to it. Item values
 * are loaded from RensString, RensMemo, RensNum and RensDate by chargeIDCE. Changes go back
 * through effectueModifsIDCE, which dispatches each line by field type and reports the keys of
 * newly inserted rows.
 */
using System;
using System.Collections.Generic;
using QuaviZo.sources;          // pour RensListe
using System.Data.SqlServerCe;
using System.Data;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Writes one category back to its row, on a connection the caller has already opened. Only
        /// the name is bound through the positional ? parameter. Order, colour and the ten bufVX
        /// values are inlined as quoted text, so _bufVX must hold at least ten entries or the loop
        /// throws. Exceptions are not caught here, so a failure ends the caller's loop.
        /// </summary>
        public void saveModifRensCategory1CE(ref SqlCeConnection myConnection, rensCategory rc)
        {
            int i;
            int l;
            SqlCeCommand myCommand;

            String q = "UPDATE RensCategory SET [catName]=?,[catOrder]='" + rc._catOrder.ToString() + "',[catColor]='" + rc._catColor.ToString() + "'";
            // Appends one assignment per slot, producing ,[bufVX0]='…' through ,[bufVX9]='…' in
            // index order.
            for(i = 0; i < 10; i++) 
                q += ",[bufVX" + i.ToString() + "]='" + rc._bufVX[i].ToString() + "'";
            // The WHERE clause matches the category's compteur, so only that one row is changed.
            q += " WHERE (([compteur])=" + rc._compteur.ToString() + ");";
            // The logged text shows the ? placeholder, not the name, because the name is bound as
            // a parameter.
            TVT.AjouteDebug("update effectueModifsIDString:" + q);
            myCommand = new SqlCeCommand(q);
            // A null or empty name is stored as an empty string, with a declared size of 255.
            if (rc._catName == null || rc._catName == "")
                myCommand.Parameters.Add("@catName", SqlDbType.NVarChar, 255).Value = "";
            else
            {
                // The declared parameter size is (length + 1) * 2: a five-character name gives 6,
                // then 12.
                l = rc._catName.Length;
                l++;
                myCommand.Parameters.Add("@catName", SqlDbType.NVarChar, l * 2).Value = rc._catName;
            }
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Saves a whole list of categories in list order, numbering them as it goes. A null or
        /// empty list returns at once without opening a connection.
        /// </summary>
        public void saveModifRensCategoryCE(List<rensCategory> rcl)
        {
            int i;
            SqlCeConnection myConnection = null;
            if (rcl == null || rcl.Count == 0)
                return;
            try
            {
                // Uses the write connection string; the read methods below use
                // myConnectionStringRead instead.
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    // Opened once and shared by every category update in the loop.
                    myConnection.Open();
                    for (i = 0; i < rcl.Count; i++)
                    {
                        // Stores the 1-based list position in slot 0 before saving. The first
                        // category is written with bufVX0 = 1, the second with 2, and so on. This
                        // also changes the caller's objects.
                        rcl[i]._bufVX[0] = i + 1;
                        saveModifRensCategory1CE(ref myConnection, rcl[i]);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure stops the loop at the failing category. Categories already updated
                // stay written, and only the message is kept in error.
                error = ex.Message;
            }
            finally
            {
                // Runs whether or not the loop failed, so the connection is released on every
                // path.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Loads every field definition from RensFields, sorted by ordreChamp. Columns are read by
        /// position 0 to 9, so the table's column order must match these assignments. A NULL column
        /// leaves that property at its default. On error the list holds only the rows read before
        /// the failure.
        /// </summary>
        public List<Champs> chercheChampsCE()
        {
            int t1, t2;
            List<Champs> lC = new List<Champs>();
            SqlCeConnection myConnection = null;
            // Masking with int.MaxValue clears the sign bit, which keeps the tick count
            // non-negative after TickCount passes int.MaxValue.
            t1 = System.Environment.TickCount & int.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    String s = "SELECT RensFields.* FROM RensFields ORDER BY RensFields.ordreChamp;";
                    SqlCeCommand myCommand = new SqlCeCommand(s);
                    myCommand.Connection = myConnection;
                    SqlCeDataReader myDataReader = myCommand.ExecuteReader();
                    while (myDataReader.Read())
                    {
                        Champs myChamps = new Champs();
                        if (!myDataReader.IsDBNull(0))
                            myChamps._CompteurNomsChamps = myDataReader.GetInt32(0);
                        if (!myDataReader.IsDBNull(1))
                            myChamps._typeChamp = myDataReader.GetInt32(1);
                        if (!myDataReader.IsDBNull(2))
                            myChamps._ordreChamp = myDataReader.GetInt32(2);
                        if (!myDataReader.IsDBNull(3))
                            myChamps._descriptionChamp = myDataReader.GetString(3);
                        if (!myDataReader.IsDBNull(4))
                            myChamps._nomChamp = myDataReader.GetString(4);
                        if (!myDataReader.IsDBNull(5))
                            myChamps._recherche = myDataReader.GetInt32(5);
                        if (!myDataReader.IsDBNull(6))
                            myChamps._dupliquer = myDataReader.GetInt32(6);
                        if (!myDataReader.IsDBNull(7))
                            myChamps._typeCategorieID = myDataReader.GetInt32(7);
                        if (!myDataReader.IsDBNull(8))
                            myChamps._format = myDataReader.GetInt32(8);
                        // Column 9 is read as text into paramSEI, unlike the integer columns
                        // before it.
                        if (!myDataReader.IsDBNull(9))
                            myChamps.paramSEI = myDataReader.GetString(9);
                        lC.Add(myChamps);
                    }
                    myDataReader.Close();
                    myDataReader.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            // Elapsed milliseconds are computed and logged only when TVT.traceDuration is set; the
            // returned list does not depend on it.
            if(TVT.traceDuration )
            {
                t2 = System.Environment.TickCount & int.MaxValue;
                t2 -= t1;
                TVT.AjouteDebug("chercheChamps: duration of SQL: " + t2.ToString() + "ms");
            }
            return lC;
        }       // Fin public void chercheChamps()

        /// <summary>
        /// Loads all picklist definitions from RensListeDef, then fills each definition's
        /// _m_RensListe with its entries from RensListeTable. This runs one extra query per
        /// definition on the same connection. The definitions come back in the table's own row
        /// order, because the first query has no ORDER BY.
        /// </summary>
        public List<RensListeDef> chercheListesCE()
        {
            int t1, t2;
            String s;
            List<RensListeDef> urld = new List<RensListeDef>();
            RensListeDef myRLD;
            SqlCeConnection myConnection = null;
            t1 = System.Environment.TickCount & int.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    s = "SELECT RensListeDef.* FROM RensListeDef;";
                    SqlCeCommand myCommand = new SqlCeCommand(s);
                    myCommand.Connection = myConnection;
                    SqlCeDataReader myDataReader = myCommand.ExecuteReader();
                    while (myDataReader.Read())
                    {
                        RensListeDef mRLD = new RensListeDef();
                        if (!myDataReader.IsDBNull(0))
                            mRLD._compteurLRD = myDataReader.GetInt32(0);
                        if (!myDataReader.IsDBNull(1))
                            mRLD._categorie = myDataReader.GetInt32(1);
                        if (!myDataReader.IsDBNull(2))
                            mRLD._type = myDataReader.GetInt32(2);
                        if (!myDataReader.IsDBNull(3))
                            mRLD._classement = myDataReader.GetInt32(3);
                        if (!myDataReader.IsDBNull(4))
                            mRLD._designation = myDataReader.GetString(4);
                        if (!myDataReader.IsDBNull(5))
                            mRLD._defaultValue = myDataReader.GetInt32(5);
                        urld.Add(mRLD);
                    }
                    // All definitions are read into memory first, so the loop below walks the list
                    // rather than an open reader.
                    myDataReader.Close();
                    myDataReader.Dispose();
                }
                // Sort rule for entries: only type 2 with a non-zero _classement sorts by ordre,
                // and every other case sorts by Nom. For example, type 2 with classement 1 uses
                // ordre, while type 2 with classement 0, or any type 1 list, uses Nom.
                for (int i = 0; i < urld.Count; i++)
                {
                    myRLD = (RensListeDef)urld[i];
                    // A definition's own key is the numeroListe value that its entries carry.
                    int maListe = myRLD._compteurLRD;
                    if (myRLD._type == 2)
                    {
                        if (myRLD._classement != 0)
                            s = "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + maListe.ToString() + ")) ORDER BY RensListeTable.ordre;";
                        else
                            s = "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + maListe.ToString() + ")) ORDER BY RensListeTable.Nom;";
                    }
                    else
                        s = "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + maListe.ToString() + ")) ORDER BY RensListeTable.Nom;";
                    SqlCeCommand myCommand2 = new SqlCeCommand(s);
                    myCommand2.Connection = myConnection;
                    SqlCeDataReader myDataReader2 = myCommand2.ExecuteReader();
                    while (myDataReader2.Read())
                    {
                        RensListe myRL = new RensListe();
                        if (!myDataReader2.IsDBNull(0))
                            myRL._compteur = myDataReader2.GetInt32(0);
                        if (!myDataReader2.IsDBNull(1))
                            myRL._numeroListe = myDataReader2.GetInt32(1);
                        if (!myDataReader2.IsDBNull(2))
                            myRL._ordre = myDataReader2.GetInt32(2);
                        if (!myDataReader2.IsDBNull(3))
                            myRL._Nom = myDataReader2.GetString(3);
                        // Entries are appended in the order the query returns them.
                        myRLD._m_RensListe.Add(myRL);
                    }
                    myDataReader2.Close();
                    myDataReader2.Dispose();
                }
            }
            catch (Exception e)
            {
                // If one per-list query fails, the definitions after it get no entries. The
                // definitions themselves are still returned.
                error = e.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if(TVT.traceDuration )
            {
                t2 = System.Environment.TickCount & int.MaxValue;
                t2 -= t1;
                TVT.AjouteDebug("chercheListes: duration of SQL: " + t2.ToString() + "ms");
            }
            return urld;
        }       // fin List<RensListeDef> chercheListes()

        /// <summary>
        /// Reloads the entries of a single picklist, using its key plus the type and classement
        /// that choose the sort. The sort rule is the same as in chercheListesCE. Returns null, not
        /// an empty list, when the list has no entries or the query fails.
        /// </summary>
        public List<RensListe> reloadListeCE(int compteurLRD, int type, int classement)
        {
            int t1, t2;
            String s;
            List<RensListe> lRD = null;
            SqlCeConnection myConnection = null;
            t1 = System.Environment.TickCount & int.MaxValue;
            int maListe = compteurLRD;
            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Type 2 with a non-zero classement sorts by ordre; anything else sorts by
                    // Nom.
                    if (type == 2)
                    {
                        if (classement != 0)
                            s = "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + maListe.ToString() + ")) ORDER BY RensListeTable.ordre;";
                        else
                            s = "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + maListe.ToString() + ")) ORDER BY RensListeTable.Nom;";
                    }
                    else
                        s = "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + maListe.ToString() + ")) ORDER BY RensListeTable.Nom;";
                    SqlCeCommand myCommand2 = new SqlCeCommand(s);
                    myCommand2.Connection = myConnection;
                    SqlCeDataReader myDataReader2 = myCommand2.ExecuteReader();
                    while (myDataReader2.Read())
                    {
                        RensListe myRL = new RensListe();
                        if (!myDataReader2.IsDBNull(0))
                            myRL._compteur = myDataReader2.GetInt32(0);
                        if (!myDataReader2.IsDBNull(1))
                            myRL._numeroListe = myDataReader2.GetInt32(1);
                        if (!myDataReader2.IsDBNull(2))
                            myRL._ordre = myDataReader2.GetInt32(2);
                        if (!myDataReader2.IsDBNull(3))
                            myRL._Nom = myDataReader2.GetString(3);
                        // The list is created only on the first row, which is why a query with no
                        // rows returns null.
                        if (lRD == null)
                            lRD = new List<RensListe>();
                        lRD.Add(myRL);
                    }
                    myDataReader2.Close();
                    myDataReader2.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if(TVT.traceDuration )
            {
                t2 = System.Environment.TickCount & int.MaxValue;
                t2 -= t1;
                // Logged under the same chercheListes label that chercheListesCE uses.
                TVT.AjouteDebug("chercheListes: duration of SQL: " + t2.ToString() + "ms");
            }
            return lRD;
        }      // Fin reloadListeCE

        /// <summary>
        /// Builds the full record for one item number from every value stored for that numID in
        /// RensString, RensMemo, RensNum and RensDate. The items go into one _lid list, grouped in
        /// that table order. The object is then passed to chargeIDInfosFile along with realName.
        /// The returned object always carries numIDRens and realName, even when loading stops part
        /// way and _lid is incomplete.
        /// </summary>
        public IDRens chargeIDCE(int numIDRens, string realName)
        {
            IDRens idRens = new IDRens();
            idRens._numIDRens = numIDRens;
            idRens._realName = realName;

            int t1, t2;
            String s;
            SqlCeConnection myConnection = null;
            t1 = System.Environment.TickCount & int.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The item number is formatted straight into the SQL text; the same filter is
                    // reused for all four tables.
                    s = "SELECT RensString.* FROM RensString WHERE (RensString.numID=" + numIDRens.ToString() + ");";
                    SqlCeCommand myCommand = new SqlCeCommand(s);
                    myCommand.Connection = myConnection;
                    SqlCeDataReader myDataReader = myCommand.ExecuteReader();
                    IDRensItem myIDRensItem;
                    while (myDataReader.Read())
                    {
                        myIDRensItem = new IDRensItem();
                        if (!myDataReader.IsDBNull(0))
                            myIDRensItem._numIDRensItem = myDataReader.GetInt32(0);
                        if (!myDataReader.IsDBNull(1))
                            myIDRensItem._numIDRens = myDataReader.GetInt32(1);
                        if (!myDataReader.IsDBNull(2))
                            myIDRensItem._numeroChamp = myDataReader.GetInt32(2);
                        if (!myDataReader.IsDBNull(3))
                            myIDRensItem._rensString = myDataReader.GetString(3);
                        myIDRensItem._mode = 1;		//lu par database
                        idRens._lid.Add(myIDRensItem);
                    }
                    myDataReader.Close();

                    // recherche des memos
                    s = "SELECT RensMemo.* FROM RensMemo WHERE (RensMemo.numID=" + numIDRens.ToString() + ");";
                    // Memo rows fill the same _rensString property as string rows, and nothing set
                    // here records which of the two tables an item came from.
                    myCommand = new SqlCeCommand(s);
                    myCommand.Connection = myConnection;
                    myDataReader = myCommand.ExecuteReader();
                    while (myDataReader.Read())
                    {
                        myIDRensItem = new IDRensItem();
                        if (!myDataReader.IsDBNull(0))
                            myIDRensItem._numIDRensItem = myDataReader.GetInt32(0);
                        if (!myDataReader.IsDBNull(1))
                            myIDRensItem._numIDRens = myDataReader.GetInt32(1);
                        if (!myDataReader.IsDBNull(2))
                            myIDRensItem._numeroChamp = myDataReader.GetInt32(2);
                        if (!myDataReader.IsDBNull(3))
                            myIDRensItem._rensString = myDataReader.GetString(3);
                        myIDRensItem._mode = 1;		//lu par database
                        idRens._lid.Add(myIDRensItem);
                    }
                    myDataReader.Close();


                    // recherche des nums
                    s = "SELECT RensNum.* FROM RensNum WHERE (RensNum.numID=" + numIDRens.ToString() + ");";
                    myCommand = new SqlCeCommand(s);
                    myCommand.Connection = myConnection;
                    myDataReader = myCommand.ExecuteReader();
                    while (myDataReader.Read())
                    {
                        myIDRensItem = new IDRensItem();
                        if (!myDataReader.IsDBNull(0))
                            myIDRensItem._numIDRensItem = myDataReader.GetInt32(0);
                        if (!myDataReader.IsDBNull(1))
                            myIDRensItem._numIDRens = myDataReader.GetInt32(1);
                        if (!myDataReader.IsDBNull(2))
                            myIDRensItem._numeroChamp = myDataReader.GetInt32(2);
                        // Numeric values go into _rensNum as Int32; _rensString is left unset for
                        // these items.
                        if (!myDataReader.IsDBNull(3))
                            myIDRensItem._rensNum = myDataReader.GetInt32(3);
                        myIDRensItem._mode = 1;		//lu par database
                        idRens._lid.Add(myIDRensItem);
                    }
                    myDataReader.Close();
                    myDataReader.Dispose();


                    // recherche des dates
                    s = "SELECT RensDate.* FROM RensDate WHERE (RensDate.numID=" + numIDRens.ToString() + ");";
                    myCommand = new SqlCeCommand(s);
                    myCommand.Connection = myConnection;
                    myDataReader = myCommand.ExecuteReader();
                    while (myDataReader.Read())
                    {
                        myIDRensItem = new IDRensItem();
                        if (!myDataReader.IsDBNull(0))
                            myIDRensItem._numIDRensItem = myDataReader.GetInt32(0);
                        if (!myDataReader.IsDBNull(1))
                            myIDRensItem._numIDRens = myDataReader.GetInt32(1);
                        if (!myDataReader.IsDBNull(2))
                            myIDRensItem._numeroChamp = myDataReader.GetInt32(2);
                        // Dates are read as DateTime into _rensDate.
                        if (!myDataReader.IsDBNull(3))
                            myIDRensItem._rensDate = myDataReader.GetDateTime(3);
                        myIDRensItem._mode = 1;		//lu par database
                        idRens._lid.Add(myIDRensItem);
                    }
                    myDataReader.Close();
                    myDataReader.Dispose();
                    
                    // Runs only after all four reads succeed. An exception thrown inside it is
                    // caught below, just like a database failure.
                    chargeIDInfosFile(idRens, realName);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if(TVT.traceDuration )
            {
                t2 = System.Environment.TickCount & int.MaxValue;
                t2 -= t1;
                TVT.AjouteDebug("chargeID: duration of SQL: " + t2.ToString() + "ms");
            }
            return idRens;
        }        // idRens chargeID

        /// <summary>
        /// Applies one change line to RensString on the caller's open connection, chosen by
        /// vl.commande. Command 1 deletes the row whose CompteurRens is vl.numIDRensItem, 2
        /// rewrites its datas text, and 3 inserts a new row for vl.numID and vl.numeroChamp. Any
        /// other command value does nothing.
        /// </summary>
        public void effectueModifsIDStringCE(ref SqlCeConnection myConnection, valiseAModifIDLigne vl, ref valiseAModifRes res)
        {
            String s;
            switch (vl.commande)
            {
                case 1:      // DELETE
                    s = "DELETE FROM RensString WHERE ((CompteurRens)=" + vl.numIDRensItem.ToString() + ");";
                    SqlCeCommand mCommandStr = new SqlCeCommand(s);
                    mCommandStr.Connection = myConnection;
                    mCommandStr.ExecuteNonQuery();
                    break;
                case 2:      // UPDATE
                    {
                        s = "UPDATE RensString SET [datas]=? WHERE (([CompteurRens])=" + vl.numIDRensItem.ToString() + ");";
                        TVT.AjouteDebug("update effectueModifsIDString:" + s);
                        mCommandStr = new SqlCeCommand(s);
                        // Null or empty text is written as an empty string. Otherwise the size is
                        // (length + 1) * 2, so "abc" declares 8.
                        if (vl.str == null || vl.str == "")
                            mCommandStr.Parameters.Add("@datas", SqlDbType.NVarChar, 255).Value = "";
                        else
                        {
                            int l = vl.str.Length;
                            l++;
                            mCommandStr.Parameters.Add("@datas", SqlDbType.NVarChar, l*2).Value = vl.str;
                        }
                        mCommandStr.Connection = myConnection;
                        mCommandStr.ExecuteNonQuery();
                    }
                    break;
                case 3:     // ajoute ro

                    // insere un enregistrement
                    s = "INSERT INTO RensString([datas],[numId],[numeroChamp]) VALUES (?,";
                    // numId and numeroChamp are inlined as quoted text; only datas is bound as a
                    // parameter.
                    s += "'" + vl.numID.ToString() + "',";
                    s += "'" + vl.numeroChamp.ToString() + "');";
                    TVT.AjouteDebug("ajoute effectueModifsIDString:" + s);
                    mCommandStr = new SqlCeCommand(s);
                    if (vl.str == null || vl.str == "")
                        mCommandStr.Parameters.Add("@datas", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int l = vl.str.Length;
                        l++;
                        mCommandStr.Parameters.Add("@datas", SqlDbType.NVarChar, l * 2).Value = vl.str;
                    }
                    mCommandStr.Connection = myConnection;
                    mCommandStr.ExecuteNonQuery();

                    // @@Identity returns the last identity value generated on this connection. It
                    // must therefore run on the same connection, right after the insert, to return
                    // the new row's key.
                    s = "Select @@Identity";
                    mCommandStr.CommandText = s;
                    int compteurIns = Convert.ToInt32(mCommandStr.ExecuteScalar());
                    // Pairs the new key with the line's placeDansLID in res. Only inserts add
                    // entries to res; deletes and updates add nothing.
                    valiseAModifResLigne vlr = new valiseAModifResLigne();
                    vlr.placeDansLID = vl.placeDansLID;
                    vlr.compteur = compteurIns;
                    res.ligne.Add(vlr);
                    break;
            }
        }

        /// <summary>
        /// Same three commands as the RensString handler, applied to RensMemo, whose key column is
        /// compteur and whose text column is val.
        /// </summary>
        public void effectueModifsIDMemoCE(ref SqlCeConnection myConnection, valiseAModifIDLigne vl, ref valiseAModifRes res)
        {
            String s;
            switch (vl.commande)
            {
                case 1:      // DELETE
                    s = "DELETE FROM RensMemo WHERE ((compteur)=" + vl.numIDRensItem.ToString() + ");";
                    SqlCeCommand mCommandStr = new SqlCeCommand(s);
                    mCommandStr.Connection = myConnection;
                    mCommandStr.ExecuteNonQuery();
                    break;
                case 2:      // UPDATE
                    {
                        s = "UPDATE RensMemo SET [val]=? WHERE (([compteur])=" + vl.numIDRensItem.ToString() + ");";
                        // The debug label names the string handler even though this method writes
                        // to RensMemo.
                        TVT.AjouteDebug("update effectueModifsIDString:" + s);
                        mCommandStr = new SqlCeCommand(s);
                        if (vl.str == null || vl.str == "")
                            mCommandStr.Parameters.Add("@val", SqlDbType.NVarChar, 255).Value = "";
                        else
                        {
                            int l = vl.str.Length;
                            l++;
                            mCommandStr.Parameters.Add("@val", SqlDbType.NVarChar, l * 2).Value = vl.str;
                        }
                        mCommandStr.Connection = myConnection;
                        mCommandStr.ExecuteNonQuery();
                    }
                    break;
                case 3:     // ajoute ro
                    // insere un enregistrement
                    s = "INSERT INTO RensMemo([val],[numId],[numeroChamp]) VALUES (?,";
                    s += "'" + vl.numID.ToString() + "',";
                    s += "'" + vl.numeroChamp.ToString() + "');";
                    TVT.AjouteDebug("ajoute effectueModifsIDString:" + s);
                    mCommandStr = new SqlCeCommand(s);
                    if (vl.str == null || vl.str == "")
                        mCommandStr.Parameters.Add("@val", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int l = vl.str.Length;
                        l++;
                        mCommandStr.Parameters.Add("@val", SqlDbType.NVarChar, l * 2).Value = vl.str;
                    }
                    mCommandStr.Connection = myConnection;
                    mCommandStr.ExecuteNonQuery();

                    s = "Select @@Identity";
                    mCommandStr.CommandText = s;
                    // Reads the new memo row's key on the same connection, right after the insert.
                    int compteurIns = Convert.ToInt32(mCommandStr.ExecuteScalar());
                    valiseAModifResLigne vlr = new valiseAModifResLigne();
                    vlr.placeDansLID = vl.placeDansLID;
                    vlr.compteur = compteurIns;
                    res.ligne.Add(vlr);
                    break;
            }
        }

        /// <summary>
        /// Applies one change line to RensNum, keyed by CompteurRensNum. Commands 1, 2 and 3
        /// delete, update and insert, and an insert reports its new key in res. Unlike the text
        /// handlers, the number is inlined as quoted text instead of being bound as a parameter.
        /// </summary>
        public void effectueModifsIDNumCE(ref SqlCeConnection myConnection, valiseAModifIDLigne vl, ref valiseAModifRes res)
        {
            String s;
            switch (vl.commande)
            {
                case 1:      // DELETE
                    s = "DELETE FROM RensNum WHERE ((CompteurRensNum)=" + vl.numIDRensItem.ToString() + ");";
                    SqlCeCommand mCommandNum = new SqlCeCommand(s);
                    mCommandNum.Connection = myConnection;
                    mCommandNum.ExecuteNonQuery();
                    break;
                case 2:      // UPDATE
                    s = "UPDATE RensNum SET [val]='" + vl.num.ToString() + "' WHERE (([CompteurRensNum])=" + vl.numIDRensItem.ToString() + ");";
                    TVT.AjouteDebug("update effectueModifsIDNum:" + s);
                    mCommandNum = new SqlCeCommand(s);
                    mCommandNum.Connection = myConnection;
                    mCommandNum.ExecuteNonQuery();
                    break;
                case 3:     // ajoute
                    s = "INSERT INTO RensNum([val],[numId],[numeroChamp]) VALUES (";
                    s += "'" + vl.num.ToString() + "',";
                    s += "'" + vl.numID.ToString() + "',";
                    s += "'" + vl.numeroChamp.ToString() + "');";
                    TVT.AjouteDebug("ajoute effectueModifsIDNum:" + s);
                    mCommandNum = new SqlCeCommand(s);
                    mCommandNum.Connection = myConnection;
                    mCommandNum.ExecuteNonQuery();

                    s = "Select @@Identity";
                    mCommandNum.CommandText = s;
                    int compteurIns = Convert.ToInt32(mCommandNum.ExecuteScalar());
                    valiseAModifResLigne vlr = new valiseAModifResLigne();
                    vlr.placeDansLID = vl.placeDansLID;
                    vlr.compteur = compteurIns;
                    res.ligne.Add(vlr);
                    break;
            }
        }


        /// <summary>
        /// Applies one change line to RensDate, keyed by CompteurRensDate, with the same delete,
        /// update and insert commands as the other handlers.
        /// </summary>
        public void effectueModifsIDDateCE(ref SqlCeConnection myConnection, valiseAModifIDLigne vl, ref valiseAModifRes res)
        {
            String s;
            switch (vl.commande)
            {
                case 1:      // DELETE
                    s = "DELETE FROM RensDate WHERE ((CompteurRensDate)=" + vl.numIDRensItem.ToString() + ");";
                    SqlCeCommand mCommandDate = new SqlCeCommand(s);
                    mCommandDate.Connection = myConnection;
                    mCommandDate.ExecuteNonQuery();
                    break;
                case 2:      // UPDATE
                    {
                        // Formats with the invariant culture, so the text does not depend on the
                        // machine's regional settings. Seconds are dropped, so a time of 14:07:33
                        // is stored as 14:07.
                        String myDate = vl.date.ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);

                        s = "UPDATE RensDate SET [val]='" + myDate + "' WHERE (([CompteurRensDate])=" + vl.numIDRensItem.ToString() + ");";
                        TVT.AjouteDebug("update effectueModifsIDDate:" + s);
                        mCommandDate = new SqlCeCommand(s);
                        mCommandDate.Connection = myConnection;
                        mCommandDate.ExecuteNonQuery();
                    }
                    break;
                case 3:     // ajoute
                    {
                        String myDate = vl.date.ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);

                        s = "INSERT INTO RensDate([val],[numId],[numeroChamp]) VALUES (";
                        s += "'" + myDate + "',";
                        s += "'" + vl.numID.ToString() + "',";
                        s += "'" + vl.numeroChamp.ToString() + "');";
                        TVT.AjouteDebug("ajoute effectueModifsIDDate:" + s);
                        mCommandDate = new SqlCeCommand(s);
                        mCommandDate.Connection = myConnection;
                        mCommandDate.ExecuteNonQuery();

                        s = "Select @@Identity";
                        mCommandDate.CommandText = s;
                        // Reads the new date row's key on the same connection, then records it
                        // against placeDansLID.
                        int compteurIns = Convert.ToInt32(mCommandDate.ExecuteScalar());
                        valiseAModifResLigne vlr = new valiseAModifResLigne();
                        vlr.placeDansLID = vl.placeDansLID;
                        vlr.compteur = compteurIns;
                        res.ligne.Add(vlr);
                    }
                    break;
            }
        }

        /// <summary>
        /// Applies a batch of change lines in order on one write connection and returns the keys of
        /// the rows it inserted. Returns null when the batch, its val list, or that list's contents
        /// are missing. Otherwise it returns a result even if an error stopped the batch part way.
        /// </summary>
        public valiseAModifRes effectueModifsIDCE(valiseAModifID vAM)
        {
            valiseAModifRes res = new valiseAModifRes();

            int t1, t2;
            TVT.AjouteDebug("effectueModifsID");
            if (vAM == null || vAM.val == null || vAM.val.Count == 0)
            {
                // The res created above is discarded on this path, so callers must handle a null
                // return.
                return null;
            }
            SqlCeConnection myConnection = null;
            t1 = System.Environment.TickCount & int.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // This method applies the lines one at a time with no transaction. On failure,
                    // earlier lines stay applied and later ones are skipped.
                    for (int inbLigne = 0; inbLigne < vAM.val.Count; inbLigne++)
                    {
                        valiseAModifIDLigne vl = (valiseAModifIDLigne)vAM.val[inbLigne];
                        // A code with no case here, such as 4, matches nothing, and that line is
                        // skipped without any error.
                        switch (vl.typeChamp)
                        {
                            case 1:		//maValise.typeChamp == RensString
                                effectueModifsIDStringCE(ref myConnection, vl, ref res);
                                break;
                            case 2:		// maValise.typeChamp == RensNum
                                effectueModifsIDNumCE(ref myConnection, vl, ref res);
                                break;
                            case 3:		//maValise.typeChamp == RensMemo
                                effectueModifsIDMemoCE(ref myConnection, vl, ref res);
                                break;
                            case 5:		//maValise.typeChamp == RensDate
                                effectueModifsIDDateCE(ref myConnection, vl, ref res);
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Unlike the other methods, this one also writes the message to the debug log.
                error = e.Message;
                TVT.AjouteDebug(error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if(TVT.traceDuration )
            {
                t2 = System.Environment.TickCount & int.MaxValue;
                t2 -= t1;
                TVT.AjouteDebug("effectueModifsID: duration of SQL: " + t2.ToString() + "ms");
            }
            TVT.AjouteDebug("effectueModifsID fin");
            return res;
        }     // public valiseAModifRes effectueModifsIDCE(valiseAModifID vAM)

    }      // public class TVToolsLocalDatabase
}       // namespace
