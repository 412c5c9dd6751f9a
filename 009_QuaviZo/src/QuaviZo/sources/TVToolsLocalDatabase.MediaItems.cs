/*
 * Provides the OLE DB data access for media items, user profiles and template listings, with most
 * public methods first dispatching on TVT.typeDB to a CE variant for 1 or an SQL variant for 2,
 * and running their own OLE DB code for any other value. Each OLE DB path opens a fresh
 * connection, runs its commands, and closes and disposes the connection in finally, so no
 * connection outlives a call except the one MediaItemsDelete lends to MediaItemsDelete1.
 * Exceptions are caught and their message kept in this.error, so callers get an empty or partial
 * list, null, zero or a partly filled object instead of an exception. MediaItems rows are mapped
 * by column position through getMediaItem(reader), and items form a tree in which level holds the
 * compteur of the parent, with 0 at the top. When TVT.traceDuration is set, most methods log the
 * elapsed milliseconds through TVT.AjouteDebug.
 */
using Chilkat;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using ICSharpCode.SharpZipLib.Zip;
using System.Text;
using System.IO;
using Azure.Identity;
using Azure;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Data.Common;
using System.Drawing.Printing;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Maps the reader's current row to a new MediaItems by column ordinal, so it relies on
        /// SELECT * returning the MediaItems columns in this fixed order. The caller must already
        /// have called Read and owns the reader; the ref parameter is only read here. Any NULL
        /// column leaves the matching field at its default value.
        /// </summary>
        public MediaItems getMediaItem(ref OleDbDataReader myReader)
        {
            MediaItems mi1 = new MediaItems();

            // Each column is checked for DBNull first because the typed getters throw when the
            // column holds NULL, which would abort the whole read loop in the caller.
            if (!myReader.IsDBNull(0))
            {
                mi1.compteur = myReader.GetInt32(0);
            }
            if (!myReader.IsDBNull(1))
            {
                mi1.type = myReader.GetInt32(1);
            }
            if (!myReader.IsDBNull(2))
            {
                mi1.level = myReader.GetInt32(2);
            }
            if (!myReader.IsDBNull(3))
            {
                mi1.name = myReader.GetString(3);
            }
            if (!myReader.IsDBNull(4))
            {
                mi1.dirType = myReader.GetInt32(4);
            }
            if (!myReader.IsDBNull(5))
            {
                mi1.title = myReader.GetString(5);
            }
            if (!myReader.IsDBNull(6))
            {
                mi1.description = myReader.GetString(6);
            }
            if (!myReader.IsDBNull(7))
            {
                mi1.subtype = myReader.GetString(7);
            }
            if (!myReader.IsDBNull(8))
            {
                mi1.sizex = myReader.GetInt32(8);
            }
            if (!myReader.IsDBNull(9))
            {
                mi1.sizey = myReader.GetInt32(9);
            }
            if (!myReader.IsDBNull(10))
            {
                mi1.lastModified = myReader.GetDateTime(10);
            }
            if (!myReader.IsDBNull(11))
            {
                mi1.company_ID = myReader.GetInt32(11);
            }
            // Column 12 is not read; the mapping jumps from 11 to 13.
            if (!myReader.IsDBNull(13))
            {
                mi1.duration = myReader.GetInt32(13);
            }
            if (!myReader.IsDBNull(14))
            {
                mi1.paramSEI = myReader.GetString(14);
            }
            if (!myReader.IsDBNull(15))
            {
                mi1.condSEI = myReader.GetString(15);
            }
            if (!myReader.IsDBNull(16))
            {
                mi1.descriptionRTF = myReader.GetString(16);
            }
            if (!myReader.IsDBNull(17))
            {
                mi1._typeIDRens = myReader.GetInt32(17);
            }
            if (!myReader.IsDBNull(18))
            {
                mi1.realName = myReader.GetString(18);
            }
            if (!myReader.IsDBNull(19))
            {
                mi1.created = myReader.GetDateTime(19);
            }
            if (!myReader.IsDBNull(20))
            {
                mi1.encoded = myReader.GetInt32(20);
            }

            // change is cleared after every field has been assigned from the row.
            mi1.change = false;

            return mi1;
        }

        /// <summary>
        /// Chooses the backend first: 1 goes to the CE variant, 2 to the SQL variant with an extra
        /// 0 argument, and any other value falls through to the OLE DB query below, which uses the
        /// read connection string.
        /// </summary>
        public List<MediaItems> getMediaItemsList(int company_ID, TVTUser user)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    return getMediaItemsListCE(company_ID, user);

                case 2:
                    return getMediaItemsListSQL(company_ID, user, 0);
            }
            List<MediaItems> res = new List<MediaItems>();
            OleDbConnection? myConnection = null;
            // Masking with Int32.MaxValue clears the sign bit, so the tick count used for the
            // duration trace stays non-negative even after Environment.TickCount wraps into
            // negative values.
            int start = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new OleDbConnection(this.myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string q2;
                    // A company_ID of 0 means no filter: every row is returned in whatever order
                    // the database gives. Any other value, for example 7, gives WHERE company_ID=7
                    // ORDER BY compteur, so items come back in creation order of their autonumber.
                    if (company_ID != 0)
                    {
                        q2 = "SELECT * FROM MediaItems WHERE (((MediaItems.company_ID)=" + company_ID.ToString() + "))ORDER BY MediaItems.compteur;";
                    }
                    else q2 = "SELECT * FROM MediaItems;";
                    OleDbCommand myCommand = new OleDbCommand(q2);
                    myCommand.Connection = myConnection;
                    OleDbDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        // getMediaItem reads the current row only, so it must be called after Read
                        // returns true and before the next Read.
                        MediaItems mi1 = getMediaItem(ref myReader);
                        res.Add(mi1);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Rows read before the failure stay in res, so on error the caller can receive a
                // partial list; the only sign of the failure is this.error.
                this.error = ex.Message;

            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int mili = (Environment.TickCount & Int32.MaxValue) - start;
                TVT.AjouteDebug("getMediaItemsList: duration of SQL: " + mili.ToString() + "ms");
            }

            return res;
        }

        /// <summary>
        /// Looks up one item by its compteur key and returns null when no row matches or when the
        /// query fails; only the first row is mapped even if several were returned.
        /// </summary>
        public MediaItems? getMediaItem(int numID)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    return getMediaItemCE(numID);

                case 2:
                    return getMediaItemSQL(numID);
            }
            MediaItems? res = null;
            OleDbConnection? myConnection = null;
            int start = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new OleDbConnection(this.myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    OleDbCommand myCommand = new OleDbCommand("SELECT * FROM MediaItems WHERE (((MediaItems.compteur)=" +
                                    numID.ToString() + "));");

                    myCommand.Connection = myConnection;

                    OleDbDataReader myReader = myCommand.ExecuteReader();
                    // An if rather than a loop, since compteur identifies a single row.
                    if (myReader.Read())
                    {
                        res = getMediaItem(ref myReader);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                this.error = ex.Message;

            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int mili = (Environment.TickCount & Int32.MaxValue) - start;
                TVT.AjouteDebug("getMediaItem: duration of SQL: " + mili.ToString() + "ms");
            }

            return res;
        }

        /// <summary>
        /// Moves an item to another parent by rewriting its level, which holds the parent's
        /// compteur; MediaItemsDelete1 relies on the same column to find children, so the new level
        /// must be the compteur of an existing directory or 0 for the top.
        /// </summary>
        public void updateLevelMediaItems(int compteur, int level)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    updateLevelMediaItemsCE(compteur, level);
                    return;

                case 2:
                    updateLevelMediaItemsSQL(compteur, level);
                    return;
            }
            OleDbConnection? myConnection = null;
            int start = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new OleDbConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Uses the write connection string, unlike the two readers above, and writes
                    // the number inside quotes like the other OLE DB updates in this class.
                    OleDbCommand myCommand = new OleDbCommand("UPDATE MediaItems SET MediaItems.[level]='" + level.ToString() +
                        "' " +
                        "WHERE ((MediaItems.[compteur])=" + compteur.ToString() + ");");

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                // The error is both kept in this.error and logged, so a failed move is visible in
                // the debug log even if the caller ignores the field.
                this.error = ex.Message;
                TVT.AjouteDebug("updateLevelMediaItems error: " + this.error );
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int mili = (Environment.TickCount & Int32.MaxValue) - start;
                TVT.AjouteDebug("updateLevelMediaItems: duration of SQL: " + mili.ToString() + "ms");
            }
        }

        /// <summary>
        /// Returns "" for a null or empty name and also for any len of 5 or less, even when the
        /// name has text. Longer names are cut to len-5 characters and get "..." appended, so the
        /// result is at most len-2 characters; for len 10 and "abcdefghijk" it returns "abcde...".
        /// A name of len-5 characters or fewer is returned unchanged.
        /// </summary>
        public string valideLongueur(string? name, int len )
        {
            string res = "";

            if( name != null && name != "" && len > 5 )
            {
                if (name.Length > (len-5))
                {
                    res =  name.Substring(0, (len - 5)) + "...";
                }
                else res = name;

            }
            return res;
        }

        public void sauveLogs(logs log, int idUser)
        {
            // Only the SQL backend keeps logs; for every other typeDB value the call does nothing.
            if (TVT.typeDB == 2)
            {
                sauveLogsSQL(log, idUser);
            }

        }

        /// <summary>
        /// mis a jour des champs d'un nom DEJA existant...
        /// </summary>
        public void updateModifsMediaItems(MediaItems mi, int idUser)
        {
            // The CE variant does not receive idUser, and the SQL variant gets an extra 0; only
            // the OLE DB path below uses the write connection opened here.
            switch (TVT.typeDB)
            {
                case 1:
                    updateModifsMediaItemsCE(mi);
                    return;
                case 2:
                    updateModifsMediaItemsSQL(mi, idUser, 0);
                    return;
            }
            OleDbConnection? myConnection = null;
            int start = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new OleDbConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // The modification time has minute precision and is embedded between # signs,
                    // the date literal form the OLE DB query text uses here.
                    string str123 = DateTime.Now.ToString("yyyy-MM-dd HH:mm");

                    // The truncated values are assigned back into mi, so the caller's object is
                    // changed too; a 300-character realName becomes 250 characters plus "...".
                    // paramSEI, condSEI and descriptionRTF are not truncated.
                    mi.name = valideLongueur(mi.name, 255);
                    mi.subtype = valideLongueur(mi.subtype, 50);
                    mi.title = valideLongueur(mi.title, 255);
                    mi.description = valideLongueur(mi.description, 255);
                    mi.realName = valideLongueur(mi.realName, 255);

                    // Only the eight ? placeholders are bound, and OLE DB binds them by position,
                    // not by the @names used below, so the Add calls must stay in this order:
                    // name, subtype, title, description, paramSEI, condSEI, descriptionRTF,
                    // realName. The statement also resets flag to false on every save.
                    OleDbCommand myCommand = new OleDbCommand(
                        "UPDATE MediaItems SET " +
                                "[lastModified]=#" + str123 + "#," +
                                "name=?," +
                                "subtype=?," +
                                "title=?," +
                                "description=?," +
                                "paramSEI=?," +
                                "condSEI=?," +
                                "descriptionRTF=?," +
                                "[flag]=false," +
                                "[Duration]='" + mi.duration.ToString() + "'," +
                                "[sizex]='" + mi.sizex.ToString() + "'," +
                                "[sizey]='" + mi.sizey.ToString() + "'," +
                                "[typeIDRens]='" + mi._typeIDRens.ToString () + "'," +
                                "realName=? WHERE " +
                                "((MediaItems.[compteur])=" + mi.compteur.ToString() + ");");
                    myCommand.Connection = myConnection;


                    // Null and empty strings are both bound as "", so the column receives an empty
                    // string and never NULL.
                    if (mi.name == null || mi.name == "")
                    {
                        myCommand.Parameters.Add("@name", OleDbType.Char, 255).Value = "";
                    }
                    else
                    {
                        myCommand.Parameters.Add("@name", OleDbType.Char, 255).Value = mi.name;
                    }

                    if (mi.subtype == null || mi.subtype == "")
                    {
                        myCommand.Parameters.Add("@subtype", OleDbType.Char, 255).Value = "";
                    }
                    else
                    {
                        myCommand.Parameters.Add("@subtype", OleDbType.Char, 255).Value = mi.subtype;
                    }

                    if (mi.title == null || mi.title == "")
                    {
                        myCommand.Parameters.Add("@title", OleDbType.Char, 255).Value = "";
                    }
                    else
                    {
                        myCommand.Parameters.Add("@title", OleDbType.Char, 255).Value = mi.title;
                    }

                    if (mi.description == null || mi.description == "")
                    {
                        myCommand.Parameters.Add("@description", OleDbType.Char, 255).Value = "";
                    }
                    else
                    {
                        myCommand.Parameters.Add("@description", OleDbType.Char, 255).Value = mi.description;
                    }

                    if (mi.paramSEI == null || mi.paramSEI == "")
                    {
                        myCommand.Parameters.Add("@paramSEI", OleDbType.Char, 255).Value = "";
                    }
                    else
                    {
                        // The three long text fields get a size based on their content rather than
                        // the fixed 255: a paramSEI of 3 characters gives len 4 and a size of 8.
                        // Empty values fall back to 255.
                        int len = mi.paramSEI.Length + 1;
                        myCommand.Parameters.Add("@paramSEI", OleDbType.Char, len * 2).Value = mi.paramSEI;
                    }

                    if (mi.condSEI == null || mi.condSEI == "")
                    {
                        myCommand.Parameters.Add("@condSEI", OleDbType.Char, 255).Value = "";
                    }
                    else
                    {
                        int len = mi.condSEI.Length + 1;
                        myCommand.Parameters.Add("@condSEI", OleDbType.Char, len * 2).Value = mi.condSEI;
                    }

                    if (mi.descriptionRTF == null || mi.descriptionRTF == "")
                    {
                        myCommand.Parameters.Add("@descriptionRTF", OleDbType.Char, 255).Value = "";
                    }
                    else
                    {
                        int len = mi.descriptionRTF.Length + 1;
                        myCommand.Parameters.Add("@descriptionRTF", OleDbType.Char, len * 2).Value = mi.descriptionRTF;
                    }


                    if (mi.realName == null || mi.realName == "")
                    {
                        myCommand.Parameters.Add("@realName", OleDbType.Char, 255).Value = "";
                    }
                    else
                    {
                        myCommand.Parameters.Add("@realName", OleDbType.Char, 255).Value = mi.realName;
                    }

                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                this.error = ex.Message;
                // On failure nothing was written, but mi still holds the truncated strings from
                // above.
                TVT.AjouteDebug("updateModifsMediaItems error: " + this.error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int mili = (Environment.TickCount & Int32.MaxValue) - start;
                TVT.AjouteDebug("updateModifsMediaItems: duration of SQL: " + mili.ToString() + "ms");
            }
        }

        // pas de commit 
        public void MediaItemsDelete1(ref OleDbConnection myConnection, int id, int dirType)
        {
            // A dirType of 1 marks a directory: its children, whose level equals id, are collected
            // first and deleted depth-first before the directory itself. The same dirType is
            // passed down, so every child also looks for its own children. For folder 10 holding
            // folder 11 holding item 12, rows go in the order 12, 11, 10.
            if (dirType == 1)
            {
                List<int> lst= new List<int> ();

                OleDbCommand myCommand = new OleDbCommand("SELECT * FROM MediaItems WHERE ((MediaItems.level)=" +
                    id.ToString() + ");");
                myCommand.Connection = myConnection;

                OleDbDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    // Rows with a NULL or 0 compteur are skipped, since recursing on 0 would
                    // select every item at level 0, the level createRootDirectory gives to
                    // top-level directories.
                    int cc = 0;
                    if (!myReader.IsDBNull(0)) cc = myReader.GetInt32(0);
                    if( cc != 0 )
                    {
                        lst.Add(cc);
                    }
                }
                // The reader is closed before recursing because the recursive calls run new
                // commands on this same connection, which cannot carry a second open reader.
                myReader.Close();
                myReader.Dispose();

                for( int i = 0; i < lst.Count; i++)
                {
                    MediaItemsDelete1(ref myConnection, lst[i], dirType);
                }
            }

            // Each statement runs on its own with no transaction, so if one throws, the rows
            // already removed, including whole subtrees deleted earlier in the recursion, stay
            // deleted. The caller's catch then records the error.
            OleDbCommand myCommand1 = new OleDbCommand("DELETE * FROM MediaItems WHERE (((MediaItems.compteur)=" +
                id.ToString() + "));");
            myCommand1.Connection = myConnection;
            myCommand1.ExecuteNonQuery();
            myCommand1.Dispose();

            // Besides the MediaItems row, the item's rows in RensDate, RensNum, RensString and
            // RensMemo, keyed by numId, and its ScheduleElementItems entries, keyed by
            // MediaItemID, are removed.
            OleDbCommand myCommand2 = new OleDbCommand("DELETE * FROM RensDate WHERE (((RensDate.numId)=" +
                id.ToString() + "));");
            myCommand2.Connection = myConnection;
            myCommand2.ExecuteNonQuery();
            myCommand2.Dispose();

            OleDbCommand myCommand3 = new OleDbCommand("DELETE * FROM RensNum WHERE (((RensNum.numId)=" +
                id.ToString() + "));");
            myCommand3.Connection = myConnection;
            myCommand3.ExecuteNonQuery();
            myCommand3.Dispose();

            OleDbCommand myCommand4 = new OleDbCommand("DELETE * FROM RensString WHERE (((RensString.numId)=" +
                id.ToString() + "));");
            myCommand4.Connection = myConnection;
            myCommand4.ExecuteNonQuery();
            myCommand4.Dispose();

            OleDbCommand myCommand5 = new OleDbCommand("DELETE * FROM RensMemo WHERE (((RensMemo.numId)=" +
                id.ToString() + "));");
            myCommand5.Connection = myConnection;
            myCommand5.ExecuteNonQuery();
            myCommand5.Dispose();

            OleDbCommand myCommand7 = new OleDbCommand("DELETE * FROM ScheduleElementItems WHERE ((ScheduleElementItems.MediaItemID)=" +
                id.ToString() + ");");
            myCommand7.Connection = myConnection;
            myCommand7.ExecuteNonQuery();
            myCommand7.Dispose();

        }
        /// <summary>
        /// idUser and name reach only the SQL variant. On the OLE DB path the open write connection
        /// is lent to MediaItemsDelete1, and an exception from any depth of the recursion ends up
        /// in this.error.
        /// </summary>
        public void MediaItemsDelete(int id, int dirType, int idUser, string name)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    MediaItemsDeleteCE(id, dirType);
                    return;

                case 2:
                    MediaItemsDeleteSQL(id, dirType, idUser, name);
                    return;
            }
            OleDbConnection? myConnection = null;
            int start = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new OleDbConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    MediaItemsDelete1(ref myConnection, id, dirType);
                }
            }
            catch (Exception ex)
            {
                this.error = ex.Message;

            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int mili = (Environment.TickCount & Int32.MaxValue) - start;
                TVT.AjouteDebug("MediaItemsDelete: duration of SQL: " + mili.ToString() + "ms");
            }
        }
        /// <summary>
        /// Creates a top-level directory entry with fixed values: level 0 (no parent), type 1 and
        /// dirType 2. dirName is stored as name and name as title. It returns the new object with
        /// compteur filled from the generated key, or left at its default if the insert fails.
        /// </summary>
        public MediaItems createRootDirectory(string dirName, string name, int company_ID)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    return createRootDirectoryCE(dirName, name, company_ID);

                case 2:
                    return createRootDirectorySQL(dirName, name, company_ID);
            }
            MediaItems mi = new MediaItems();
            OleDbConnection? myConnection = null;
            int start = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new OleDbConnection( this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    mi.level = 0;
                    mi.type = 1;
                    mi.dirType = 2;
                    mi.company_ID = company_ID;
                    mi.name = dirName;
                    mi.title = name;
                    mi.lastModified = DateTime.Now;
                    mi.duration = 0;

                    // The same minute-precision timestamp string fills both the lastModified and
                    // created columns.
                    string str123 = mi.lastModified.ToString("yyyy-MM-dd HH:mm");

                    string? query;
                    // [name], [title] and [subtype] take the three ? placeholders in that order,
                    // so the parameters below are added name, title, subtype. sizex and sizey keep
                    // whatever a new MediaItems holds by default.
                    query = "INSERT INTO MediaItems([type],[level],[name],[dirType],[title],[subtype],[sizex],[sizey],[lastModified],[created],[company_ID],[Duration]) VALUES (";
                    query += "'" + mi.type.ToString() + "',";
                    query += "'" + mi.level.ToString() + "',";
                    query += "?,";
                    query += "'" + mi.dirType.ToString() + "',";
                    query += "?,";
                    query += "?,";
                    query += "'" + mi.sizex.ToString() + "',";
                    query += "'" + mi.sizey.ToString() + "',";
                    query += "#" + str123 + "#,";
                    query += "#" + str123 + "#,";
                    query += "'" + mi.company_ID.ToString() + "',";
                    query += "'" + mi.duration.ToString() + "');";


                    // subtype is never set above, so it is replaced with "" before binding.
                    if( mi.subtype == null ) mi.subtype ="";
                    OleDbCommand myCommand = new OleDbCommand(query);
                    myCommand.Parameters.Add("@name", OleDbType.Char, 255).Value = mi.name;
                    myCommand.Parameters.Add("@title", OleDbType.Char, 255).Value = mi.title;
                    myCommand.Parameters.Add("@subtype", OleDbType.Char, 255).Value = mi.subtype;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    // @@Identity is read on the same open connection, right after the insert, so
                    // it returns the autonumber that this insert generated; it has to run before
                    // the connection is closed in finally.
                    query = "Select @@Identity";
                    myCommand.CommandText = query;
                    mi.compteur = (int)myCommand.ExecuteScalar();

                    myCommand.Dispose();
                }

            }
            catch (Exception ex)
            {
                this.error = ex.Message;

            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int mili = (Environment.TickCount & Int32.MaxValue) - start;
                TVT.AjouteDebug("createMediaItems: duration of SQL: " + mili.ToString() + "ms");
            }

            return mi;
        }
        /// <summary>
        /// The parameter name is stored in title and filename in name, the reverse of what the
        /// names suggest. user is passed only to the SQL variant, and the CE variant takes all the
        /// other arguments.
        /// </summary>
        public MediaItems createMediaItems(int level, int type, int dirType, int company_ID, string name, string filename, int duration, int encoded, string user = "")
        {
            switch (TVT.typeDB)
            {
                case 1:
                    return createMediaItemsCE(level, type, dirType,  company_ID,  name, filename,  duration, encoded);

                case 2:
                    return createMediaItemsSQL(level, type, dirType, company_ID, name, filename, duration, encoded, user );
            }
            MediaItems mi = new MediaItems();
            OleDbConnection? myConnection = null;
            int start = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new OleDbConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    mi.level = level;
                    mi.type = type;
                    mi.dirType = dirType;
                    mi.company_ID = company_ID;
                    mi.name = filename;
                    mi.title = name;
                    // A new item with type 1 and dirType 1 gets a lastModified of 1900-01-01
                    // instead of the current time; every other combination uses DateTime.Now.
                    if (mi.type == 1 && mi.dirType == 1)
                    {
                        mi.lastModified = new DateTime(1900, 1, 1);
                    }
                    else
                    {
                        mi.lastModified = DateTime.Now;
                    }
                    mi.created = DateTime.Now;
                    mi.duration = duration;
                    mi.encoded = encoded;

                    // str123 comes from lastModified and fills both the lastModified and created
                    // columns below, so for the 1900-01-01 case both columns get that date.
                    string str123 = mi.lastModified.ToString("yyyy-MM-dd HH:mm");

                    string? query;
                    query = "INSERT INTO MediaItems([type],[level],[name],[dirType],[title],[subtype],[sizex],[sizey],[lastModified],[created],[company_ID],[Duration],[encoded]) VALUES (";
                    query += "'" + mi.type.ToString() + "',";
                    query += "'" + mi.level.ToString() + "',";
                    query += "?,";
                    query += "'" + mi.dirType.ToString() + "',";
                    query += "?,";
                    query += "?,";
                    query += "'" + mi.sizex.ToString() + "',";
                    query += "'" + mi.sizey.ToString() + "',";
                    query += "#" + str123 + "#,";
                    query += "#" + str123 + "#,";
                    query += "'" + mi.company_ID.ToString() + "',";
                    query += "'" + mi.duration.ToString() + "',";
                    query += "'" + mi.encoded.ToString() + "');";
                    // Placeholders are bound in the order name, title, subtype, matching the
                    // column list, and subtype is set to "" so the parameter is never null.
                    if( mi.subtype == null ) mi.subtype ="";
                    OleDbCommand myCommand = new OleDbCommand(query);
                    myCommand.Parameters.Add("@name", OleDbType.Char, 255).Value = mi.name;
                    myCommand.Parameters.Add("@title", OleDbType.Char, 255).Value = mi.title;
                    myCommand.Parameters.Add("@subtype", OleDbType.Char, 255).Value = mi.subtype;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    query = "Select @@Identity";

                    myCommand.CommandText = query;
                    // The new autonumber comes from @@Identity on the same connection. On any
                    // failure compteur keeps its default and only this.error tells the caller.
                    mi.compteur = (int)myCommand.ExecuteScalar();

                    myCommand.Dispose();
                }

            }
            catch (Exception ex)
            {
                this.error = ex.Message;

            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int mili = (Environment.TickCount & Int32.MaxValue) - start;
                TVT.AjouteDebug("createMediaItems: duration of SQL: " + mili.ToString() + "ms");
            }

            return mi;
        }

        /// <summary>
        /// The OLE DB path does not set this.error and writes no duration trace; a failure is only
        /// logged together with the query text.
        /// </summary>
        public void setMediaItemsDuration(int numID, int duration)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    setMediaItemsDurationCE( numID,  duration);
                    return;

                case 2:
                    setMediaItemsDurationSQL(numID, duration);
                    return;
            }
            OleDbConnection? myConnection = null;
            // query starts as "" so the catch can log it even when the failure happens before the
            // UPDATE text is built.
            string? query="";
            try
            {
                myConnection = new OleDbConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    query = "UPDATE MediaItems SET MediaItems.[Duration]='" + duration.ToString() +
                        "' WHERE ((MediaItems.[compteur])=" + numID.ToString() + ");";
                    OleDbCommand myCommand = new OleDbCommand(query);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                TVT.AjouteDebug("error for " + query + " error:" + ex.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

        }

        /// <summary>
        /// 1 seul niveau de sous dossier...
        /// </summary>
        public List<String>? chercheTVTSTemplate(string tvtoolsDir)
        {
            // Lists only the XML files directly inside TVTSTemplate under tvtoolsDir, with no
            // subfolders. The result is null rather than empty when no file is found or the
            // directory cannot be read, because exceptions are swallowed and the list is created
            // only on the first match.
            List<string>? liste = null;

            string? str = tvtoolsDir + "\\TVTSTemplate";
            try
            {
                foreach (string file in Directory.GetFiles(str, "*.xml"))
                {

                    // Keeps the text after the last backslash and cuts at the last dot, so a file
                    // named news.v2.xml is listed as news.v2.
                    string filename = file.Substring(file.LastIndexOf('\\') + 1);
                    int pos = filename.LastIndexOf('.');
                    if (pos != -1)
                    {
                        filename = filename.Substring(0, pos);
                    }
                    if (liste == null)
                    {
                        liste = new List<string>();
                    }
                    liste.Add(filename);

                }

            }
            catch { }
            return liste;
        }

        /// <summary>
        /// Flattens a folder tree into res. Subfolders come first, each with type 1, level set to
        /// master and the next id from curID, followed at once by its own contents. The XML files
        /// of dir come last, with the same level and their extension removed. With curID 1 and
        /// master 0, a folder A holding a.xml plus a root file b.xml give A (id 1, level 0), a (id
        /// 2, level 1) and b (id 3, level 0).
        /// </summary>
        public void chercheTVTSTemplate2(string dir, ref List<TemplateListElement> res, int master, ref int curID)
        {
            try
            {
                foreach (string dir1 in Directory.GetDirectories(dir))
                {
                    string filename = dir1.Substring(dir1.LastIndexOf('\\') + 1);
                    // Subfolders named temp, in any letter case, are skipped along with their
                    // contents.
                    if (!(filename.Equals("temp", StringComparison.InvariantCultureIgnoreCase)))
                    {
                        TemplateListElement tle = new TemplateListElement();
                        tle.name = filename;
                        tle.level = master;
                        // curID is passed by ref and bumped after each use, so ids stay unique
                        // across the whole recursion and each element's level points to its parent
                        // folder's id.
                        tle.id = curID++;
                        tle.type = 1;
                        res.Add(tle);
                        chercheTVTSTemplate2(dir1, ref res, tle.id, ref curID);
                    }
                }
                foreach (string fileName in Directory.GetFiles(dir, "*.xml"))
                {
                    string filename = fileName.Substring(fileName.LastIndexOf('\\') + 1);
                    int pos = filename.LastIndexOf('.');
                    if (pos != -1)
                    {
                        filename = filename.Substring(0, pos);
                    }

                    TemplateListElement tle = new TemplateListElement();
                    tle.name = filename;
                    tle.level = master;
                    // File entries do not set type, so they keep the default that
                    // TemplateListElement gives them.
                    tle.id = curID++;

                    res.Add(tle);

                }
            }
            catch { }

        }

        // =============== GESTION des PROFILS utilisateurs

        public List<TVTUserProfilePersonalise> getTVTUserProfilePersonaliseList()
        {
            // Returns all rows of userProfiles sorted by profileName, mapping columns 0 to 2 to
            // Compteur, Profile and ProfileName. This reader uses the write connection string, and
            // on failure it logs the error and returns the rows read so far.
            switch (TVT.typeDB)
            {
                case 1:
                    return getTVTUserProfilePersonaliseListCE();

                case 2:
                    return getTVTUserProfilePersonaliseListSQL();
            }

            List<TVTUserProfilePersonalise> res = new List<TVTUserProfilePersonalise>();
            OleDbConnection? myConnection = null;
            int start = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new OleDbConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    OleDbCommand myCommand = new OleDbCommand("SELECT * FROM userProfiles ORDER BY userProfiles.profileName;");
                    myCommand.Connection = myConnection;

                    OleDbDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        TVTUserProfilePersonalise sl1 = new TVTUserProfilePersonalise();
                        if (!myReader.IsDBNull(0))
                        {
                            sl1.Compteur = myReader.GetInt32(0);
                        }
                        if (!myReader.IsDBNull(1))
                        {
                            sl1.Profile = myReader.GetString(1);
                        }
                        if (!myReader.IsDBNull(2))
                        {
                            sl1.ProfileName = myReader.GetString(2);
                        }

                        res.Add(sl1);

                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                this.error = ex.Message;
                TVT.AjouteDebug(error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int mili = (Environment.TickCount & Int32.MaxValue) - start;
                TVT.AjouteDebug("getScheduleLevelsList: duration of SQL: " + mili.ToString() + "ms");
            }

            return res;
        }

        /// <summary>
        /// Rewrites profile and profileName of the row whose compteur is sl.Compteur; if no row has
        /// that key, the update changes nothing and raises no error.
        /// </summary>
        public void TVTUserProfilePersonaliseUpdateProfile(TVTUserProfilePersonalise sl)
        {
            switch (TVT.typeDB)
            {
                case 1:
                     TVTUserProfilePersonaliseUpdateProfileCE(sl);
                    return;

                case 2:
                    TVTUserProfilePersonaliseUpdateProfileSQL(sl);
                    return;
            }
            OleDbConnection? myConnection = null;
            int start = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new OleDbConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // The two ? placeholders are bound by position, so profile must be added
                    // before profileName.
                    OleDbCommand myCommand = new OleDbCommand(
                        "UPDATE userProfiles SET userProfiles.[profile]=?,userProfiles.[profileName]=?" +
                        " WHERE ((userProfiles.compteur)=" + sl.Compteur.ToString() + ");");
                    if (sl.Profile == null || sl.Profile == "")
                    {
                        myCommand.Parameters.Add("@profile", OleDbType.Char, 255).Value = "";
                    }
                    else
                    {
                        // Non-empty text gets a size of twice its length plus one, for example 10
                        // characters give 22; empty or null values are bound as "" with size 255.
                        int len = sl.Profile.Length + 1;
                        myCommand.Parameters.Add("@profile", OleDbType.Char, len * 2).Value = sl.Profile;
                    }
                    if (sl.ProfileName == null || sl.ProfileName == "")
                    {
                        myCommand.Parameters.Add("@profileName", OleDbType.Char, 255).Value = "";
                    }
                    else
                    {
                        int len = sl.ProfileName.Length + 1;
                        myCommand.Parameters.Add("@profileName", OleDbType.Char, len * 2).Value = sl.ProfileName;
                    }

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                this.error = ex.Message;

            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int mili = (Environment.TickCount & Int32.MaxValue) - start;
                TVT.AjouteDebug("ScheduleLevelsUpdate: duration of SQL: " + mili.ToString() + "ms");
            }
        }

        public int TVTUserProfilePersonaliseAddProfile(string profile, string profileName)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    return  TVTUserProfilePersonaliseAddProfileCE(profile, profileName);

                case 2:
                    return  TVTUserProfilePersonaliseAddProfileSQL(profile, profileName);
            }
            int res = 0;

            OleDbConnection? myConnection = null;
            int start = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new OleDbConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string? query;
                    query = "INSERT INTO userProfiles([profile],[profileName]) VALUES (";
                    query += "?,";
                    query += "?);";

                    OleDbCommand myCommand = new OleDbCommand(query);
                    if (profile == null || profile == "")
                    {
                        myCommand.Parameters.Add("@profile", OleDbType.Char, 255).Value = "";
                    }
                    else
                    {
                        int len = profile.Length + 1;
                        myCommand.Parameters.Add("@profile", OleDbType.Char, len * 2).Value = profile;
                    }
                    // As in the update, null and empty values become "" and longer text gets a
                    // size of twice its length plus one.
                    if (profileName == null || profileName == "")
                    {
                        myCommand.Parameters.Add("@profileName", OleDbType.Char, 255).Value = "";
                    }
                    else
                    {
                        int len = profileName.Length + 1;
                        myCommand.Parameters.Add("@profileName", OleDbType.Char, len * 2).Value = profileName;
                    }

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    query = "Select @@Identity";

                    myCommand.CommandText = query;
                    // The key is read before Dispose and before finally closes the connection,
                    // since @@Identity applies only to the connection that ran the insert.
                    res = (int)myCommand.ExecuteScalar();

                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                this.error = ex.Message;

            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int mili = (Environment.TickCount & Int32.MaxValue) - start;
                TVT.AjouteDebug("ScheduleLevelsAddSubLevel: duration of SQL: " + mili.ToString() + "ms");
            }

            return res;
        }



    }
}
