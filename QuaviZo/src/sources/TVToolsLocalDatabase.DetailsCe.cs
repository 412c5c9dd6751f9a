/*
 * Reads and writes the local SQL Server Compact database. The loaders read field definitions, list
 * definitions with their entries, and the four kinds of values stored for one numID. The writers
 * update categories and apply a batch of delete, update and add commands. Each public method opens
 * its own SqlCeConnection, using myConnectionStringRead for loading and myConnectionString for
 * writing, stores the message of any exception in the shared error field instead of throwing, and
 * in finally closes the connection if it is open and then disposes it. The helpers that take a ref
 * SqlCeConnection never open or close it: they expect an already open connection from their caller
 * and let exceptions rise to it. The loaders and the batch writer time themselves with masked
 * TickCount values and log the duration only when TELREVEX.traceDuration is set.
 */
using System;

using System.Text;

using System.Data;
using System.Data.SqlServerCe;
using System.Collections.Generic;


namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Updates the RensCategory row whose compteur equals _compteur, on a connection the caller
        /// has already opened; it neither opens, closes nor catches. Only the name goes through the
        /// positional ? parameter; order, color and the ten bufVX values are turned into text with
        /// ToString and written straight into the SQL.
        /// </summary>
        public void saveModifRensCategory1CE(ref SqlCeConnection myConnection,rensCategory rc)
        {
            String sqlcom = "UPDATE RensCategory SET [catName]=?,[catOrder]='"+rc._catOrder.ToString()+"',[catColor]='"+rc._catColor.ToString()+"'";
            SqlCeCommand command;
            // Writes exactly ten columns, bufVX0 through bufVX9, so _bufVX must hold at least ten
            // entries or indexing throws before any SQL runs.
            for (int i = 0; i < 10; i++)
            {
                sqlcom = sqlcom + ",[bufVX" + i.ToString() + "]='" + rc._bufVX[i].ToString() + "'";
            }
            // If no row has this compteur, ExecuteNonQuery affects zero rows and nothing reports
            // it.
            sqlcom = sqlcom + " WHERE (([compteur])=" + rc._compteur.ToString() + ");";

            // The logged text still holds the ? placeholder, so the name value itself does not
            // appear in the log.
            TELREVEX.AjouteDebug("update effectueModifsIDString:" + sqlcom);
            command = new SqlCeCommand(sqlcom);
            // Null and empty names are both stored as an empty string, with a fixed parameter size
            // of 255.
            if (rc._catName == null || rc._catName == "")
                command.Parameters.Add("@catName", System.Data.SqlDbType.NVarChar, 255).Value = "";
            else
            {
                // Parameter size is (length + 1) * 2; for a five-character name this gives 6 * 2 =
                // 12.
                Int32 ii = rc._catName.Length;
                ii++;
                command.Parameters.Add("@catName", System.Data.SqlDbType.NVarChar, ii * 2).Value = rc._catName;
            }
            // The command runs at once on the caller's connection and is not disposed here.
            command.Connection = myConnection;
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Saves every category in list order over one write connection, renumbering each one as it
        /// goes. Null or empty input returns at once without touching the database.
        /// </summary>
        public void saveModifRensCategoryCE(List<rensCategory> rcl)
        {

            SqlCeConnection myConnection = null;
            {
                if (rcl == null || rcl.Count == 0)
                    return;

                // Any exception stops the loop and only its message is kept in error; categories
                // saved before the failure stay saved, because no transaction wraps the updates.
                try
                {
                    
                    myConnection = new SqlCeConnection(myConnectionString);
                    if (myConnection != null)
                    {
                        myConnection.Open();
                        
                        


                        for (int i = 0; i < rcl.Count; i++)
                        {
                            // Overwrites bufVX[0] on the caller's object with the 1-based list
                            // position before saving, so afterwards the first category holds 1,
                            // the second 2, and so on, both in memory and in the table.
                            rcl[i]._bufVX[0] = i + 1;
                            saveModifRensCategory1CE(ref myConnection, rcl[i]);
                        }


                        


                    }
                }
                catch (System.Exception r)
                {
                    error = r.Message;
                }
                finally
                {
                    // Runs on success and on failure: it closes the connection only if it is open,
                    // then disposes it.
                    if (myConnection != null)
                    {
                        if (myConnection.State == ConnectionState.Open)
                            myConnection.Close();
                        myConnection.Dispose();
                    }
                }

            }
        }




        
        /// <summary>
        /// Loads all RensFields rows, sorted by ordreChamp, into Champs objects. On failure it
        /// returns the items read before the exception, possibly none, and the message is left in
        /// error.
        /// </summary>
        public List<Champs> chercheChampsCE() 
        {
            List<Champs> lc = new List<Champs>();
            SqlCeConnection myConnection = null;
            {
                // Masking with Int32.MaxValue clears the sign bit, so the start tick is never
                // negative; the end tick below is masked the same way.
                int perfTick = System.Environment.TickCount & Int32.MaxValue;
                
                try
                {
                    myConnection = new SqlCeConnection(myConnectionStringRead);
                    if (myConnection != null)
                    {
                        myConnection.Open();

                        // SELECT * means the columns are read by position 0 to 9 below, so the
                        // mapping depends on the column order of RensFields.
                        String sqlcom = "SELECT RensFields.* FROM RensFields ORDER BY RensFields.ordreChamp;";
                        SqlCeCommand command = new SqlCeCommand(sqlcom);
                        command.Connection = myConnection;
                        SqlCeDataReader dr = command.ExecuteReader();
                        while (dr.Read())
                        {
                            Champs ch = new Champs();
                            
                            // Each column is read only when it is not DBNull, so a null column
                            // leaves that Champs member at whatever the constructor set. GetInt32
                            // and GetString throw when the stored type differs, which ends the
                            // loop through the catch.
                            if (!dr.IsDBNull(0)) ch._CompteurNomsChamps = dr.GetInt32(0);
                            if (!dr.IsDBNull(1)) ch._typeChamp = dr.GetInt32(1);
                            if (!dr.IsDBNull(2)) ch._ordreChamp = dr.GetInt32(2);
                            if (!dr.IsDBNull(3)) ch._descriptionChamp = dr.GetString(3);
                            if (!dr.IsDBNull(4)) ch._nomChamp = dr.GetString(4);
                            if (!dr.IsDBNull(5)) ch._recherche = dr.GetInt32(5);
                            if (!dr.IsDBNull(6)) ch._dupliquer = dr.GetInt32(6);
                            if (!dr.IsDBNull(7)) ch._typeCategorieID = dr.GetInt32(7);
                            if (!dr.IsDBNull(8)) ch._format = dr.GetInt32(8);
                            if (!dr.IsDBNull(9)) ch.paramSEI = dr.GetString(9);
                            lc.Add(ch);
                        }
                        // The reader is closed here, and the finally block below closes the
                        // connection itself.
                        dr.Close();
                        dr.Dispose();






                       

                    }
                }
                catch (System.Exception rr)
                {
                    error = rr.Message;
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

                // The elapsed time covers opening, querying and mapping. For example, a start tick
                // of 1000 and an end tick of 1250 log 250ms.
                if (TELREVEX.traceDuration)
                {
                    Int32 delta = (System.Environment.TickCount & Int32.MaxValue) - perfTick;
                    TELREVEX.AjouteDebug("chercheChamps: duration of SQL: " + delta.ToString() + "ms");
                }
            }
            return lc;
        }


        /// <summary>
        /// Loads every RensListeDef row and then, for each definition, its entries from
        /// RensListeTable, all on one read connection. If anything throws, it returns the
        /// definitions read so far.
        /// </summary>
        public List<RensListeDef> chercheListesCE() 
        {
            List<RensListeDef> lrc=new List<RensListeDef>();            
            SqlCeConnection myConnection = null;
            {
                int perfTick = System.Environment.TickCount & Int32.MaxValue;
                
                try
                {
                    myConnection = new SqlCeConnection(myConnectionStringRead);
                    if (myConnection != null)
                    {
                        myConnection.Open();
                        
                        String sqlcom = "SELECT RensListeDef.* FROM RensListeDef;";
                        SqlCeCommand command = new SqlCeCommand(sqlcom);
                        command.Connection = myConnection;
                        // The first pass reads all definitions; its reader is closed before the
                        // second pass runs one query per definition on the same connection.
                        SqlCeDataReader dr = command.ExecuteReader();
                        while (dr.Read())
                        {
                            RensListeDef rld = new RensListeDef();
                            if (!dr.IsDBNull(0)) rld._compteurLRD = dr.GetInt32(0);
                            if (!dr.IsDBNull(1)) rld._categorie = dr.GetInt32(1);
                            if (!dr.IsDBNull(2)) rld._type = dr.GetInt32(2);
                            if (!dr.IsDBNull(3)) rld._classement = dr.GetInt32(3);
                            if (!dr.IsDBNull(4)) rld._designation = dr.GetString(4);
                            if (!dr.IsDBNull(5)) rld._defaultValue = dr.GetInt32(5);
                            lrc.Add(rld);
                        }
                        dr.Close(); 
                        dr.Dispose();

                        for (int i = 0; i < lrc.Count; i++ )
                        {
                            RensListeDef rld = lrc[i];
                            Int32 num = rld._compteurLRD;

                            // Sets the order of the entries: type 2 with a nonzero _classement
                            // sorts by ordre, and every other case sorts by Nom. For example, type
                            // 2 with classement 1 uses ordre, while type 2 with classement 0 and
                            // type 5 both use Nom.
                            switch (rld._type)
                            {
                                case 2:
                                    {
                                        if (rld._classement != 0)
                                            sqlcom = "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + num.ToString() + ")) ORDER BY RensListeTable.ordre;";
                                        else
                                            sqlcom = "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + num.ToString() + ")) ORDER BY RensListeTable.Nom;";

                                        break; 
                                    }
                                default:
                                    {
                                            sqlcom = "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + num.ToString() + ")) ORDER BY RensListeTable.Nom;";
                                        break;
                                    }
                            }
                            // The command and reader variables from the first pass are reused for
                            // each list query.
                            command = new SqlCeCommand(sqlcom);
                            command.Connection = myConnection;
                            dr = command.ExecuteReader();
                            while (dr.Read())
                            {
                                RensListe rss = new RensListe();
                                if (!dr.IsDBNull(0)) rss._compteur = dr.GetInt32(0);
                                if (!dr.IsDBNull(1)) rss._numeroListe = dr.GetInt32(1); 
                                if (!dr.IsDBNull(2)) rss._ordre = dr.GetInt32(2);
                                if (!dr.IsDBNull(3)) rss._Nom = dr.GetString(3);

                                // Entries are appended to the definition object already held in
                                // lrc, so the returned list carries them without any further
                                // assignment.
                                rld._m_RensListe.Add(rss);
                            }
                            dr.Close(); 
                            dr.Dispose(); 


                        }




                    }
                }
                catch (System.Exception rr)
                {
                    error = rr.Message; 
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
                     Int32 delta = (System.Environment.TickCount & Int32.MaxValue) - perfTick;
                     TELREVEX.AjouteDebug("chercheListes: duration of SQL: " + delta.ToString() + "ms");
                 }
            }
            return lrc; 
        }

        /// <summary>
        /// Reads the entries of one list again, with the same ordering rule as chercheListesCE:
        /// ordre only for type 2 with a nonzero classement, Nom otherwise. Unlike the other loaders
        /// it returns null, not an empty list, when no row matches or when opening or querying
        /// fails before the first row.
        /// </summary>
        public List<RensListe> reloadListeCE(Int32 compteurLRD, Int32 type, Int32 classement)
        {
            List<RensListe> lrc=null;
            SqlCeConnection myConnection = null;
            {
                int perfTick = System.Environment.TickCount & Int32.MaxValue;
                String sqlcom;
                SqlCeCommand command;
                Int32 num = compteurLRD;   
                try
                {
                    myConnection = new SqlCeConnection(myConnectionStringRead);
                    if (myConnection != null)
                    {
                        myConnection.Open();
                        switch (type)
                        {
                            case 2:
                                {
                                    if (classement != 0)
                                        sqlcom = "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + num.ToString() + ")) ORDER BY RensListeTable.ordre;";
                                    else
                                        sqlcom = "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + num.ToString() + ")) ORDER BY RensListeTable.Nom;";
                                    break;
                                }
                            default:
                                {
                                    sqlcom = "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + num.ToString() + ")) ORDER BY RensListeTable.Nom;";
                                    break;
                                }
                        }
                        command = new SqlCeCommand(sqlcom);
                        command.Connection = myConnection;
                        SqlCeDataReader dr = command.ExecuteReader();
                        while (dr.Read())
                        {
                            RensListe rss = new RensListe();
                            if (!dr.IsDBNull(0)) rss._compteur = dr.GetInt32(0);
                            if (!dr.IsDBNull(1)) rss._numeroListe = dr.GetInt32(1);
                            if (!dr.IsDBNull(2)) rss._ordre = dr.GetInt32(2);
                            if (!dr.IsDBNull(3)) rss._Nom = dr.GetString(3);
                            // The list is created only on the first row, which is why a list with
                            // no entries yields null.
                            if (lrc == null)
                                lrc = new List<RensListe>();
                            lrc.Add(rss);
                        }
                        dr.Close();
                        dr.Dispose();
                    }
                }
                catch (System.Exception rr)
                {
                    error = rr.Message;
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
                    Int32 delta = (System.Environment.TickCount & Int32.MaxValue) - perfTick;
                    // The log label is the same as in chercheListesCE, so traced timings of both
                    // methods appear under one name.
                    TELREVEX.AjouteDebug("chercheListes: duration of SQL: " + delta.ToString() + "ms");
                }
            }
            return lrc;
        }
      


        /// <summary>
        /// Builds one IDRens for numIDRens and realName and fills _lid from RensString, RensMemo,
        /// RensNum and RensDate in that order, then calls chargeIDInfosFile with the same realName.
        /// The object is returned even after a failure, holding the items loaded up to that point.
        /// </summary>
        public IDRens chargeIDCE(Int32 numIDRens, String realName)
        {
            // Both values are set before any database work, so even a failed load returns an
            // object that carries them.
            IDRens idr = new IDRens();
            idr._numIDRens = numIDRens;
            idr._realName = realName;


            SqlCeConnection myConnection = null;
            {
                int perfTick = System.Environment.TickCount & Int32.MaxValue;
                try
                {
                    myConnection = new SqlCeConnection(myConnectionStringRead);
                    if (myConnection != null)
                    {
                        myConnection.Open();

                        String sqlcom = "SELECT RensString.* FROM RensString WHERE (RensString.numID=" + numIDRens.ToString() + ");";
                        SqlCeCommand command = new SqlCeCommand(sqlcom);
                        command.Connection = myConnection;
                        SqlCeDataReader dr = command.ExecuteReader();
                        while (dr.Read())
                        {
                            // Every item gets _mode 1, whichever table it came from.
                            IDRensItem id = new IDRensItem();
                            if (!dr.IsDBNull(0)) id._numIDRensItem = dr.GetInt32(0);
                            if (!dr.IsDBNull(1)) id._numIDRens = dr.GetInt32(1);
                            if (!dr.IsDBNull(2)) id._numeroChamp = dr.GetInt32(2);
                            // Column 3 goes to _rensString for RensString and RensMemo rows, to
                            // _rensNum for RensNum rows and to _rensDate for RensDate rows. The
                            // stored type must therefore match GetString, GetInt32 or GetDateTime.
                            if (!dr.IsDBNull(3)) id._rensString = dr.GetString(3);
                            id._mode = 1;
                            idr._lid.Add(id);
                        }
                        dr.Close();



                        // Memo rows are mapped exactly like string rows, into _rensString, and are
                        // appended after them in _lid.
                        sqlcom = "SELECT RensMemo.* FROM RensMemo WHERE (RensMemo.numID=" + numIDRens.ToString() + ");";
                        command = new SqlCeCommand(sqlcom);
                        command.Connection = myConnection;
                        dr = command.ExecuteReader();
                        while (dr.Read())
                        {
                            IDRensItem id = new IDRensItem();
                            if (!dr.IsDBNull(0)) id._numIDRensItem = dr.GetInt32(0);
                            if (!dr.IsDBNull(1)) id._numIDRens = dr.GetInt32(1);
                            if (!dr.IsDBNull(2)) id._numeroChamp = dr.GetInt32(2);
                            if (!dr.IsDBNull(3)) id._rensString = dr.GetString(3);
                            id._mode = 1;
                            idr._lid.Add(id);
                        }
                        dr.Close();

                        // Numeric rows follow the memo rows in _lid, and date rows come last.
                        sqlcom = "SELECT RensNum.* FROM RensNum WHERE (RensNum.numID=" + numIDRens.ToString() + ");";
                        command = new SqlCeCommand(sqlcom);
                        command.Connection = myConnection;
                        dr = command.ExecuteReader();
                        while (dr.Read())
                        {
                            IDRensItem id = new IDRensItem();
                            if (!dr.IsDBNull(0)) id._numIDRensItem = dr.GetInt32(0);
                            if (!dr.IsDBNull(1)) id._numIDRens = dr.GetInt32(1);
                            if (!dr.IsDBNull(2)) id._numeroChamp = dr.GetInt32(2);
                            if (!dr.IsDBNull(3)) id._rensNum = dr.GetInt32(3);
                            id._mode = 1;
                            idr._lid.Add(id);
                        }
                        dr.Close(); 
                        dr.Dispose();

                        sqlcom = "SELECT RensDate.* FROM RensDate WHERE (RensDate.numID=" + numIDRens.ToString() + ");";
                        command = new SqlCeCommand(sqlcom);
                        command.Connection = myConnection;
                        dr = command.ExecuteReader();
                        while (dr.Read())
                        {
                            IDRensItem id = new IDRensItem();
                            if (!dr.IsDBNull(0)) id._numIDRensItem = dr.GetInt32(0);
                            if (!dr.IsDBNull(1)) id._numIDRens = dr.GetInt32(1);
                            if (!dr.IsDBNull(2)) id._numeroChamp = dr.GetInt32(2);
                            if (!dr.IsDBNull(3)) id._rensDate = dr.GetDateTime(3);
                            id._mode = 1;
                            idr._lid.Add(id);
                        }
                        dr.Close(); 
                        dr.Dispose();

                        // Runs only after all four tables have been read. If it throws, the catch
                        // records the message and keeps the items already in _lid.
                        chargeIDInfosFile(idr, realName);
                    }
                }
                catch (System.Exception rr)
                {
                    error = rr.Message;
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
                    Int32 delta = (System.Environment.TickCount & Int32.MaxValue) - perfTick;
                    TELREVEX.AjouteDebug("chargeID: duration of SQL: " + delta.ToString() + "ms");
                }
            }
            return idr; 
        }



        /// <summary>
        /// Applies one change line to RensString on the caller's open connection. commande 1
        /// deletes by CompteurRens, 2 replaces datas and 3 inserts a row; any other value does
        /// nothing. Exceptions propagate to the caller.
        /// </summary>
        public void effectueModifsIDStringCE(ref SqlCeConnection myConnection, valiseAModifIDLigne vl, ref valiseAModifRes res)
        {
            String sqlcom;
            SqlCeCommand command;
            Int32 cptCRE;
            valiseAModifResLigne vrcl;
            switch (vl.commande)
            {
                case 1: // destroy
                    {
                        sqlcom = "DELETE FROM RensString WHERE ((CompteurRens)=" + vl.numIDRensItem.ToString() + ");";
                        command = new SqlCeCommand(sqlcom);
                        command.Connection = myConnection;
                        command.ExecuteNonQuery();
                        break;
                    }
                case 2: // update
                    {
                        // The text goes through the ? parameter; only the key is written into the
                        // SQL text.
                        sqlcom = "UPDATE RensString SET [datas]=? WHERE (([CompteurRens])=" + vl.numIDRensItem.ToString() + ");";
                        TELREVEX.AjouteDebug("update effectueModifsIDString:" + sqlcom);
                        command = new SqlCeCommand(sqlcom);
                        // Null and empty both become an empty string with size 255; otherwise the
                        // size is (length + 1) * 2, so 10 characters give 22.
                        if (vl.str == null || vl.str == "")
                            command.Parameters.Add("@datas", System.Data.SqlDbType.NVarChar, 255).Value = "";
                        else
                        {
                            Int32 ii = vl.str.Length;
                            ii++;
                            command.Parameters.Add("@datas", System.Data.SqlDbType.NVarChar, ii * 2).Value = vl.str;
                        }
                        command.Connection = myConnection;
                        command.ExecuteNonQuery();
                        break;
                    }
                case 3: // add
                    {
                        // datas is the positional parameter, while numId and numeroChamp are
                        // written as quoted literals.
                        sqlcom = "INSERT INTO RensString([datas],[numId],[numeroChamp]) VALUES (?,"; 
                        sqlcom = sqlcom + "'" + vl.numID.ToString() + "',";
                        sqlcom = sqlcom + "'" + vl.numeroChamp.ToString() + "');";
                        TELREVEX.AjouteDebug("ajoute effectueModifsIDString:" + sqlcom);
                        command = new SqlCeCommand(sqlcom);
                        if (vl.str == null || vl.str == "")
                            command.Parameters.Add("@datas", System.Data.SqlDbType.NVarChar, 255).Value = "";
                        else
                        {
                            Int32 ii = vl.str.Length;
                            ii++;
                            command.Parameters.Add("@datas", System.Data.SqlDbType.NVarChar, ii * 2).Value = vl.str;
                        }
                        command.Connection = myConnection;
                        command.ExecuteNonQuery();
                        // @@Identity is read on the same connection right after the insert, so it
                        // returns the key that insert generated; the command object is reused by
                        // changing only its text.
                        sqlcom = "Select @@Identity";
                        command.CommandText = sqlcom;
                        cptCRE = Convert.ToInt32(command.ExecuteScalar());




                        // Only inserts add a result line. It pairs the new key with placeDansLID
                        // so the caller can put the key back at that position.
                        vrcl = new valiseAModifResLigne();
                        vrcl.placeDansLID = vl.placeDansLID;
                        vrcl.compteur = cptCRE;
                        res.ligne.Add(vrcl);
                        break;
                    }
            }
        }
        /// <summary>
        /// Same three commands as the string variant, but on RensMemo, with key column compteur and
        /// value column val; the log prefix still says effectueModifsIDString.
        /// </summary>
        public void effectueModifsIDMemoCE(ref SqlCeConnection myConnection, valiseAModifIDLigne vl, ref valiseAModifRes res)
        {
            String sqlcom;
            SqlCeCommand command;
            Int32 cpt;
            valiseAModifResLigne vrcl;
            switch (vl.commande)
            {
                case 1: // destroy
                    {
                        sqlcom = "DELETE FROM RensMemo WHERE ((compteur)=" + vl.numIDRensItem.ToString() + ");";
                        command = new SqlCeCommand(sqlcom);
                        command.Connection = myConnection;
                        command.ExecuteNonQuery();
                        break;
                    }
                case 2: // update
                    {
                        sqlcom = "UPDATE RensMemo SET [val]=? WHERE (([compteur])=" + vl.numIDRensItem.ToString() + ");";
                        TELREVEX.AjouteDebug("update effectueModifsIDString:" + sqlcom);
                        command = new SqlCeCommand(sqlcom);
                        if (vl.str == null || vl.str == "")
                            command.Parameters.Add("@val", System.Data.SqlDbType.NVarChar, 255).Value = "";
                        else
                        {
                            Int32 ii = vl.str.Length;
                            ii++;
                            command.Parameters.Add("@val", System.Data.SqlDbType.NVarChar, ii * 2).Value = vl.str;
                        }
                        command.Connection = myConnection;
                        command.ExecuteNonQuery();
                        break;
                    }
                case 3: // add
                    {
                        sqlcom = "INSERT INTO RensMemo([val],[numId],[numeroChamp]) VALUES (?,";
                        sqlcom = sqlcom + "'" + vl.numID.ToString() + "',";
                        sqlcom = sqlcom + "'" + vl.numeroChamp.ToString() + "');";
                        TELREVEX.AjouteDebug("ajoute effectueModifsIDString:" + sqlcom);
                        command = new SqlCeCommand(sqlcom);
                        if (vl.str == null || vl.str == "")
                            command.Parameters.Add("@val", System.Data.SqlDbType.NVarChar, 255).Value = "";
                        else
                        {
                            Int32 ii = vl.str.Length;
                            ii++;
                            command.Parameters.Add("@val", System.Data.SqlDbType.NVarChar, ii * 2).Value = vl.str;
                        }
                        command.Connection = myConnection;
                        command.ExecuteNonQuery();
                        sqlcom = "Select @@Identity";
                        command.CommandText = sqlcom;
                        // As with strings, the generated key comes from @@Identity on the same
                        // connection immediately after the insert.
                        cpt = Convert.ToInt32(command.ExecuteScalar());

                        vrcl = new valiseAModifResLigne();
                        vrcl.placeDansLID = vl.placeDansLID;
                        vrcl.compteur = cpt;
                        res.ligne.Add(vrcl);

                        break;
                    }
            }
        }
        /// <summary>
        /// Numeric variant on RensNum, keyed by CompteurRensNum. Unlike the text variants, vl.num
        /// is written into the SQL as a quoted literal rather than passed as a parameter. Update
        /// and delete add no result line.
        /// </summary>
        public void effectueModifsIDNumCE(ref SqlCeConnection myConnection, valiseAModifIDLigne vl, ref valiseAModifRes res)
        {
            String sqlcom;
            SqlCeCommand command;
            switch (vl.commande)
            {
                case 1: // destroy
                    {
                        sqlcom = "DELETE FROM RensNum WHERE ((CompteurRensNum)=" + vl.numIDRensItem.ToString() + ");";
                        command = new SqlCeCommand(sqlcom);
                        command.Connection = myConnection;
                        command.ExecuteNonQuery();
                        break;
                    }
                case 2: // update
                    {
                        sqlcom = "UPDATE RensNum SET [val]='" + vl.num.ToString() + "' WHERE (([CompteurRensNum])=" + vl.numIDRensItem.ToString() + ");";
                        TELREVEX.AjouteDebug("update effectueModifsIDNum:" + sqlcom);
                        command = new SqlCeCommand(sqlcom);
                        command.Connection = myConnection;
                        command.ExecuteNonQuery();
                        break;
                    }
                case 3: // add
                    {
                        sqlcom = "INSERT INTO RensNum([val],[numId],[numeroChamp]) VALUES (";
                        sqlcom = sqlcom + "'" + vl.num.ToString() + "',";
                        sqlcom = sqlcom + "'" + vl.numID.ToString()+"',";
                        sqlcom = sqlcom + "'" + vl.numeroChamp.ToString()+"');";
                        TELREVEX.AjouteDebug("ajoute effectueModifsIDNum:" + sqlcom);
                        command = new SqlCeCommand(sqlcom);
                        command.Connection = myConnection;
                        command.ExecuteNonQuery();
                        sqlcom = "Select @@Identity";
                        command.CommandText = sqlcom;
                        // Returns the new key through a result line, exactly as the string and
                        // memo inserts do.
                        Int32 cpt = Convert.ToInt32(command.ExecuteScalar());
                        valiseAModifResLigne vrcl = new valiseAModifResLigne();
                        vrcl.placeDansLID = vl.placeDansLID;
                        vrcl.compteur = cpt;
                        res.ligne.Add(vrcl);
                        break;
                    }
            }
        }
        /// <summary>
        /// Date variant on RensDate, keyed by CompteurRensDate; dates are written as text literals,
        /// not as parameters.
        /// </summary>
        public void effectueModifsIDDateCE(ref SqlCeConnection myConnection, valiseAModifIDLigne vl, ref valiseAModifRes res)
        {
            String sqlcom;
            SqlCeCommand command;
            Int32 cpt;
            String str;
            switch (vl.commande)
            {
                case 1: // destroy
                    {
                        sqlcom = "DELETE FROM RensDate WHERE ((CompteurRensDate)=" + vl.numIDRensItem.ToString() + ");";
                        command = new SqlCeCommand(sqlcom);
                        command.Connection = myConnection;
                        command.ExecuteNonQuery();
                        break;
                    }
                case 2: // update
                    {
                        
                        // The invariant culture and fixed pattern make the literal independent of
                        // the machine's regional settings. The pattern keeps minutes and drops
                        // seconds and fractions, so a value read back has lost them.
                        str = vl.date.ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                        sqlcom = "UPDATE RensDate SET [val]='" + str + "' WHERE (([CompteurRensDate])=" + vl.numIDRensItem.ToString() + ");";
                        TELREVEX.AjouteDebug("update effectueModifsIDDate:" + sqlcom);
                        command = new SqlCeCommand(sqlcom);
                        command.Connection = myConnection;
                        command.ExecuteNonQuery();
                        break;
                    }
                case 3: // add
                    {
                        
                        // Uses the same formatting as the update, so added and updated dates have
                        // the same precision.
                        str = vl.date.ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                        sqlcom = "INSERT INTO RensDate([val],[numId],[numeroChamp]) VALUES (";
                        sqlcom = sqlcom + "'" + str + "',";
                        sqlcom = sqlcom + "'" + vl.numID.ToString() + "',";
                        sqlcom = sqlcom + "'" + vl.numeroChamp.ToString() + "');";
                        TELREVEX.AjouteDebug("ajoute effectueModifsIDDate:" + sqlcom);
                        command = new SqlCeCommand(sqlcom);
                        command.Connection = myConnection;
                        command.ExecuteNonQuery();
                        sqlcom = "Select @@Identity";
                        command.CommandText = sqlcom;
                        cpt = Convert.ToInt32(command.ExecuteScalar());
                        valiseAModifResLigne vrcl = new valiseAModifResLigne();
                        vrcl.placeDansLID = vl.placeDansLID;
                        vrcl.compteur = cpt;
                        res.ligne.Add(vrcl);
                        break;
                    }
                
            }
        }

        /// <summary>
        /// Applies a batch of change lines in list order on one write connection, sends each to the
        /// helper matching its typeChamp, and collects the keys created by inserts. Returns null,
        /// not an empty result, when the batch or its val list is null or empty.
        /// </summary>
        public valiseAModifRes effectueModifsIDCE(valiseAModifID vAM)
        {
            // Created before the input check, but discarded when that check returns null.
            valiseAModifRes res0 = new valiseAModifRes();
            TELREVEX.AjouteDebug("effectueModifsID");

            if (vAM == null || vAM.val == null || vAM.val.Count == 0)
                return null;


            SqlCeConnection myConnection = null;
            {
                int perfTick = System.Environment.TickCount & Int32.MaxValue;

                try
                {
                    myConnection = new SqlCeConnection(myConnectionString);
                    if (myConnection != null)
                    {
                        myConnection.Open();


                        // Each helper receives the same connection and the same res0 by ref, so
                        // result lines build up in the order the inserts ran.
                        for (Int32 i = 0; i < vAM.val.Count; i++)
                        {
                            valiseAModifIDLigne vl = vAM.val[i];
                            // A typeChamp outside the four RensTypeChamp cases is skipped without
                            // any message.
                            switch (vl.typeChamp)
                            {
                                case (Int32)(RensTypeChamp.RensString):
                                    {
                                        effectueModifsIDStringCE(ref myConnection, vl,ref res0);
                                        break;
                                    }
                                case (Int32)(RensTypeChamp.RensNum):
                                    {
                                        effectueModifsIDNumCE(ref myConnection, vl,ref  res0);
                                        break;
                                    }
                                case (Int32)(RensTypeChamp.RensMemo):
                                    {
                                        effectueModifsIDMemoCE(ref myConnection, vl,ref res0);
                                        break;
                                    }
                                case (Int32)(RensTypeChamp.RensDate):
                                    {
                                        effectueModifsIDDateCE(ref myConnection, vl,ref res0);
                                        break;
                                    }
                            }

                            
                        }


                    }
                }
                catch (System.Exception rr)
                {
                    // The first failure stops the batch. Lines before it stay applied because no
                    // transaction wraps them; the message goes to error and to the debug log, and
                    // res0 still holds the keys of the inserts done so far.
                    error = rr.Message;
                    TELREVEX.AjouteDebug(error); 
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
                    Int32 delta = (System.Environment.TickCount & Int32.MaxValue) - perfTick;
                    TELREVEX.AjouteDebug("effectueModifsID: duration of SQL: " + delta.ToString() + "ms");
                }

                TELREVEX.AjouteDebug("effectueModifsID fin");
                // Returned on success and on failure alike, so a non-null result does not mean
                // every line was applied.
                return res0; 
            }
        }

    }
}
