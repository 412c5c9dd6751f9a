/*
 * Reads and writes media items and user profiles in a SQL Server Compact database, plus a
 * recursive delete of a media-item tree and the rows linked to each item. Almost every public
 * method opens its own SqlCeConnection and closes and disposes it in a finally block; queries use
 * myConnectionStringRead and changes use myConnectionString. Errors are caught, written to the
 * shared error field and logged through TELREVEX.AjouteDebug, so callers get an empty list, a
 * null, a partly filled object or no effect rather than an exception. The level column holds the
 * compteur of the parent item, and the delete walk uses it to find children. When
 * TELREVEX.traceDuration is set, most methods log how many milliseconds their SQL took.
 */
using System;
using System.Data.OleDb;
using System.Data;
using System.Data.SqlServerCe;
using System.Text;
using System.Collections.Generic;
using System.Net.Mail;
using Newtonsoft.Json.Linq;
using Chilkat;
using ICSharpCode.SharpZipLib.Zip;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Builds a MediaItems from the current row of a reader positioned by a SELECT * on
        /// MediaItems, so it depends on the table's column order: ordinal 0 is compteur, 1 type, 2
        /// level, and so on. Every read is guarded by IsDBNull, so a NULL column leaves that field
        /// at whatever new MediaItems() gives it. The reader is only read, never advanced or
        /// closed, so the caller keeps control of Read and Close.
        /// </summary>
        public MediaItems getMediaItemCE(ref SqlCeDataReader myReader)
        {
            MediaItems mi = new MediaItems();

            if (!myReader.IsDBNull(0))
                mi.compteur = myReader.GetInt32(0);
            if (!myReader.IsDBNull(1))
                mi.type = myReader.GetInt32(1);
            if (!myReader.IsDBNull(2))
                mi.level = myReader.GetInt32(2);
            if (!myReader.IsDBNull(3))
                mi.name = myReader.GetString(3);
            if (!myReader.IsDBNull(4))
                mi.dirType = myReader.GetInt32(4);
            if (!myReader.IsDBNull(5))
                mi.title = myReader.GetString(5);
            if (!myReader.IsDBNull(6))
                mi.description = myReader.GetString(6);
            if (!myReader.IsDBNull(7))
                mi.subtype = myReader.GetString(7);
            if (!myReader.IsDBNull(8))
                mi.sizex = myReader.GetInt32(8);
            if (!myReader.IsDBNull(9))
                mi.sizey = myReader.GetInt32(9);
            if (!myReader.IsDBNull(10))
                mi.lastModified = myReader.GetDateTime(10);
            if (!myReader.IsDBNull(11))
                mi.company_ID = myReader.GetInt32(11);

            // Ordinal 12 is not read here, so whatever that column holds never reaches the object.
            if (!myReader.IsDBNull(13))
                mi.duration = myReader.GetInt32(13);
            if (!myReader.IsDBNull(14))
                mi.paramSEI = myReader.GetString(14);
            if (!myReader.IsDBNull(15))
              mi.condSEI = myReader.GetString(15);
            if (!myReader.IsDBNull(16))
                mi.descriptionRTF = myReader.GetString(16);
            if (!myReader.IsDBNull(17))
                mi._typeIDRens = myReader.GetInt32(17);
            if (!myReader.IsDBNull(18))
                mi.realName = myReader.GetString(18);
            if (!myReader.IsDBNull(19))
                mi.created = myReader.GetDateTime(19);
            if (!myReader.IsDBNull(20))
                mi.encoded = myReader.GetInt32(20);
            // A freshly loaded item starts with change set to false, so it begins with no pending
            // edits.
            mi.change = false;

            return (mi);
        }



        /// <summary>
        /// Returns every media item of one company, ordered by compteur, or every item in the table
        /// when company_ID is 0, in no stated order. On any error the rows collected before the
        /// failure are still returned, and the message is left in error.
        /// </summary>
        public List<MediaItems> getMediaItemsListCE(int company_ID, TELREVEXUser user)
        {
            List<MediaItems> mediItemList = new List<MediaItems>();
            // Declared outside the try so the finally block can close and dispose it even when
            // Open or the query throws.
            SqlCeConnection myConnection = null;

            // Masking with Int32.MaxValue clears the sign bit, so the start tick is never
            // negative. The elapsed time is end minus start, for example 1250 - 1000 = 250 ms.
            int startTimer = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    SqlCeDataReader myReader;
                    string sqlText;
                    // The company id is written straight into the SQL as an integer literal; for
                    // company 7 the text reads WHERE (((MediaItems.company_ID)=7))ORDER BY
                    // MediaItems.compteur.
                    if (company_ID != 0)
                        sqlText = "SELECT * FROM MediaItems WHERE (((MediaItems.company_ID)=" + company_ID.ToString() + "))ORDER BY MediaItems.compteur;";
                    else
                        sqlText = "SELECT * FROM MediaItems;";

                    SqlCeCommand myCommand = new SqlCeCommand(sqlText);
                    myCommand.Connection = myConnection;
                    myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        // Each row is mapped by the reader overload of getMediaItemCE, which
                        // relies on SELECT * keeping the table's column order.
                        MediaItems mi = this.getMediaItemCE(ref myReader);
                        mediItemList.Add(mi);
                    }
                    // The reader is closed before the finally block closes the connection.
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                // The message is kept in the shared error field, so the caller can inspect it
                // after getting back an empty or short list.
                error = "getMediaItemsListCE error=" + ex.Message;
                TELREVEX.AjouteDebug(error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if ((myConnection.State == ConnectionState.Open))
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }

            // The timing covers the connection, the query and the row mapping, and it is logged
            // whether or not an exception happened.
            if (TELREVEX.traceDuration)
            {
                int elapse = 0;
                elapse = (Environment.TickCount & Int32.MaxValue) - startTimer;
                TELREVEX.AjouteDebug("getMediaItemsList: duration of SQL: " + elapse.ToString() + "ms");
            }

            return (mediItemList);
        }



        /// <summary>
        /// Loads the single MediaItems whose compteur equals numID. The result is null when no row
        /// matches or when the query throws, so callers must check for null.
        /// </summary>
        public MediaItems getMediaItemCE(int numID)
        {
            MediaItems mi = null;
            SqlCeConnection myConnection = null;

            int startTimer = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    SqlCeDataReader myReader;
                    string sqlText;

                    sqlText = "SELECT * FROM MediaItems WHERE (((MediaItems.compteur)=" + numID.ToString() + "));";

                    SqlCeCommand myCommand = new SqlCeCommand(sqlText);
                    myCommand.Connection = myConnection;
                    myReader = myCommand.ExecuteReader();
                    // Only the first row is mapped; compteur is expected to identify one item.
                    if (myReader.Read())
                    {
                        mi = this.getMediaItemCE(ref myReader);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                // The prefix fromWho, a field of this class, goes into the error text so the log
                // shows which caller asked.
                error = this.fromWho + " getMediaItemCE:" + ex.Message;
                TELREVEX.AjouteDebug(error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if ((myConnection.State == ConnectionState.Open))
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }

            if (TELREVEX.traceDuration)
            {
                int elapse = 0;
                elapse = (Environment.TickCount & Int32.MaxValue) - startTimer;
                TELREVEX.AjouteDebug("getMediaItem: duration of SQL: " + elapse.ToString() + "ms");
            }

            return (mi);
        }


        /// <summary>
        /// Sets the level column, the parent compteur, of one item, which moves it under another
        /// parent. A compteur that matches nothing updates no rows and raises no error.
        /// </summary>
        public void updateLevelMediaItemsCE(int compteur, int level)
        {
            SqlCeConnection myConnection = null;

            int startTimer = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The level is sent as a quoted string, for example '12', and the database
                    // converts it to the column's type.
                    SqlCeCommand myCommand = new SqlCeCommand("UPDATE MediaItems SET MediaItems.[level]='" + level.ToString() + "' WHERE ((MediaItems.[compteur])=" + compteur.ToString() + ");");
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TELREVEX.AjouteDebug("updateLevelMediaItems error: " + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if ((myConnection.State == ConnectionState.Open))
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }

            if (TELREVEX.traceDuration)
            {
                int elapse = 0;
                elapse = (Environment.TickCount & Int32.MaxValue) - startTimer;
                TELREVEX.AjouteDebug("updateLevelMediaItems: duration of SQL: " + elapse.ToString() + "ms");
            }
        }


        /// <summary>
        /// Writes the edited fields of mi back to its row, found by mi.compteur, and resets flag to
        /// 'false'. Name, subtype, title, description and realName are first passed through
        /// valideLongueur with 255, and the object itself is changed, so the caller sees the
        /// adjusted values afterwards.
        /// </summary>
        public void updateModifsMediaItemsCE(MediaItems mi)
        {
            SqlCeConnection myConnection = null;

            int startTimer = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    TELREVEX.AjouteDebug("updateModifsMediaItemsCE for " + mi.name);
                    // These assignments change the caller's object before the update runs, so the
                    // values stay adjusted even if the update then fails.
                    mi.name = this.valideLongueur(mi.name, 255);
                    mi.subtype = this.valideLongueur(mi.subtype, 255);
                    mi.title = this.valideLongueur(mi.title, 255);
                    mi.description = this.valideLongueur(mi.description, 255);
                    mi.realName = this.valideLongueur(mi.realName, 255);
                    // The nine ? markers are bound by position, not by parameter name, so the
                    // Parameters.Add calls below must stay in this exact order: lastModified,
                    // name, subtype, title, description, paramSEI, condSEI, descriptionRTF,
                    // realName. Duration, sizex, sizey and typeIDRens are written into the text as
                    // quoted numbers instead.
                    SqlCeCommand myCommand = new SqlCeCommand("UPDATE MediaItems SET lastModified=?,name=?,subtype=?,title=?,description=?,paramSEI=?,condSEI=?,descriptionRTF=?,[flag]='false',[Duration]='" + mi.duration.ToString() + "',[sizex]='" + mi.sizex.ToString() + "',[sizey]='" + mi.sizey.ToString() + "',[typeIDRens]='" + mi._typeIDRens.ToString() + "',realName=? WHERE ((MediaItems.[compteur])=" + mi.compteur.ToString() + ");");
                    myCommand.Connection = myConnection;

                    // Items with type 1 and dirType 1 keep the lastModified they carry, which
                    // createMediaItemsCE sets to a fixed early date. Every other item has its
                    // timestamp set to the current time on each save.
                    if ((mi.type == 1) && (mi.dirType == 1))
                        myCommand.Parameters.Add("@lastModified", System.Data.SqlDbType.DateTime).Value = mi.lastModified;
                    else
                        myCommand.Parameters.Add("@lastModified", System.Data.SqlDbType.DateTime).Value = System.DateTime.Now;
                    // A null or empty string is always stored as an empty string, never as NULL,
                    // with a declared size of 255.
                    if (mi.name == null || mi.name == "")
                        myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    else
                        myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = mi.name;
                    if (mi.subtype == null || mi.subtype == "")
                        myCommand.Parameters.Add("@subtype", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    else
                        myCommand.Parameters.Add("@subtype", System.Data.SqlDbType.NVarChar, 255).Value = mi.subtype;
                    if (mi.title == null || mi.title == "")
                        myCommand.Parameters.Add("@title", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    else
                        myCommand.Parameters.Add("@title", System.Data.SqlDbType.NVarChar, 255).Value = mi.title;
                    if (mi.description == null || mi.description == "")
                        myCommand.Parameters.Add("@description", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    else
                        myCommand.Parameters.Add("@description", System.Data.SqlDbType.NVarChar, 255).Value = mi.description;
                    // The three long text fields get a size worked out from their length instead
                    // of the fixed 255 used for the short fields.
                    if (mi.paramSEI == null || mi.paramSEI == "")
                        myCommand.Parameters.Add("@paramSEI", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int l;
                        l = mi.paramSEI.Length;
                        l++;
                        // The declared size is twice the length plus one; a paramSEI of 100
                        // characters gives l = 101 and a size of 202.
                        myCommand.Parameters.Add("@paramSEI", System.Data.SqlDbType.NVarChar, l * 2).Value = mi.paramSEI;
                    }
                    if (mi.condSEI == null || mi.condSEI == "")
                        myCommand.Parameters.Add("@condSEI", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int l;
                        l = mi.condSEI.Length;
                        l++;
                        myCommand.Parameters.Add("@condSEI", System.Data.SqlDbType.NVarChar, l * 2).Value = mi.condSEI;
                    }
                    if (mi.descriptionRTF == null || mi.descriptionRTF == "")
                        myCommand.Parameters.Add("@descriptionRTF", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int l;
                        l = mi.descriptionRTF.Length;
                        l++;
                        myCommand.Parameters.Add("@descriptionRTF", System.Data.SqlDbType.NVarChar, l * 2).Value = mi.descriptionRTF;
                    }
                    if (mi.realName == null || mi.realName == "")
                        myCommand.Parameters.Add("@realName", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    else
                        myCommand.Parameters.Add("@realName", System.Data.SqlDbType.NVarChar, 255).Value = mi.realName;
                    // The item's compteur is not checked first; if no row matches, nothing is
                    // updated and no error is reported.
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TELREVEX.AjouteDebug("updateModifsMediaItems error: " + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if ((myConnection.State == ConnectionState.Open))
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }

            if (TELREVEX.traceDuration)
            {
                int elapse = 0;
                elapse = (Environment.TickCount & Int32.MaxValue) - startTimer;
                TELREVEX.AjouteDebug("updateModifsMediaItems: duration of SQL: " + elapse.ToString() + "ms");
            }
        }


        /// <summary>
        /// Deletes item id and, when dirType is 1, every item below it first, depth first. It uses
        /// the caller's open connection and has no try block, so any exception goes up to the
        /// caller and ends the walk where it is. For a folder 5 holding items 8 and 9, the subtrees
        /// of 8 and 9 are deleted before 5 itself.
        /// </summary>
        public void MediaItemsDelete1CE(ref SqlCeConnection myConnection, int id, int dirType)
        {
            // Only dirType 1 is treated as having children; any other value deletes just the row
            // and its linked entries.
            if (dirType == 1)
            {
                List<int> IDs = new List<int>();
                SqlCeCommand myCommand;
                SqlCeDataReader myReader;
                string sqlText;

                // Children are the rows whose level equals this item's compteur.
                sqlText = "SELECT * FROM MediaItems WHERE ((MediaItems.level)=" + id.ToString() + ");";
                myCommand = new SqlCeCommand(sqlText);
                myCommand.Connection = myConnection;
                myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    // A NULL or zero compteur is skipped, so a row with no id is never deleted
                    // recursively through this list.
                    int itId = 0;
                    if (!myReader.IsDBNull(0))
                        itId = myReader.GetInt32(0);
                    if (itId != 0)
                        IDs.Add(itId);
                }
                // All child ids are gathered and the reader is closed before any recursive call,
                // so no reader stays open on the shared connection while the deeper DELETE
                // statements run.
                myReader.Close();
                myReader.Dispose();
                // Every child is deleted with the parent's dirType, so below a dirType 1 folder
                // each child is also searched for children of its own.
                for (int i = 0; i < IDs.Count; i++)
                {
                    MediaItemsDelete1CE(ref myConnection, IDs[i], dirType);
                }
            }

            // Each DELETE runs as its own statement, with no transaction opened here, so rows
            // removed before a failure stay removed.
            SqlCeCommand myCommand2 = new SqlCeCommand("DELETE FROM MediaItems WHERE (((MediaItems.compteur)=" + id.ToString() + "));");
            myCommand2.Connection = myConnection;
            myCommand2.ExecuteNonQuery();
            myCommand2.Dispose();

            //on supprime les entrees de la table RensDate
            SqlCeCommand myCommand3 = new SqlCeCommand("DELETE FROM RensDate WHERE (((RensDate.numId)=" + id.ToString() + "));");
            // The Rens tables link to the item through numId, and each is cleared for this item.
            myCommand3.Connection = myConnection;
            myCommand3.ExecuteNonQuery();
            myCommand3.Dispose();

            //on supprime les entrees de la table RensNum
            SqlCeCommand myCommand4 = new SqlCeCommand("DELETE FROM RensNum WHERE (((RensNum.numId)=" + id.ToString() + "));");
            // Same cleanup for the RensNum entries of the item.
            myCommand4.Connection = myConnection;
            myCommand4.ExecuteNonQuery();
            myCommand4.Dispose();

            //on supprime les entrees de la table RensString
            SqlCeCommand myCommand5 = new SqlCeCommand("DELETE FROM RensString WHERE (((RensString.numId)=" + id.ToString() + "));");
            // Same cleanup for the RensString entries of the item.
            myCommand5.Connection = myConnection;
            myCommand5.ExecuteNonQuery();
            myCommand5.Dispose();

            //on supprime les entrees de la table RensMemo
            SqlCeCommand myCommand6 = new SqlCeCommand("DELETE FROM RensMemo WHERE (((RensMemo.numId)=" + id.ToString() + "));");
            // Same cleanup for the RensMemo entries of the item.
            myCommand6.Connection = myConnection;
            myCommand6.ExecuteNonQuery();
            myCommand6.Dispose();

            //on supprime les entrees de la table ScheduleElementItems
            SqlCeCommand myCommand7 = new SqlCeCommand("DELETE FROM ScheduleElementItems WHERE ((ScheduleElementItems.MediaItemID)=" + id.ToString() + ");");
            // Schedule entries point to the item through MediaItemID, so removing them keeps
            // schedules from referring to a deleted item.
            myCommand7.Connection = myConnection;
            myCommand7.ExecuteNonQuery();
            myCommand7.Dispose();
        }
        /// <summary>
        /// Public entry point for deleting an item and, for dirType 1, its whole subtree. It opens
        /// the connection that MediaItemsDelete1CE needs and catches whatever that recursive walk
        /// throws.
        /// </summary>
        public void MediaItemsDeleteCE(int id, int dirType)
        {
            SqlCeConnection myConnection = null;

            int startTimer = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The connection is passed by ref, and the same open connection is used for
                    // every level of the recursion.
                    MediaItemsDelete1CE(ref myConnection, id, dirType);
                }
            }
            catch (Exception ex)
            {
                // Any exception from any depth of the walk ends up here; deletes already executed
                // are not undone.
                error = ex.Message;
                TELREVEX.AjouteDebug("MediaItemsDeleteCE error=" + error.ToString());
            }
            finally
            {
                if (myConnection != null)
                {
                    if ((myConnection.State == ConnectionState.Open))
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }

            if (TELREVEX.traceDuration)
            {
                int elapse = 0;
                elapse = (Environment.TickCount & Int32.MaxValue) - startTimer;
                TELREVEX.AjouteDebug("MediaItemsDelete: duration of SQL: " + elapse.ToString() + "ms");
            }
        }


        /// <summary>
        /// Inserts a top-level item (level 0, type 1, dirType 2) for a company, stored with dirName
        /// as name and name as title, and returns it with compteur set to the new identity. If
        /// anything fails, the object is still returned but its compteur was not read from the
        /// database.
        /// </summary>
        public MediaItems createRootDirectoryCE(string dirName, string name, int company_ID)
        {
            MediaItems mi = new MediaItems();

            SqlCeConnection myConnection = null;
            int startTimer = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Level 0 means the item has no parent, since level holds the parent's
                    // compteur.
                    mi.level = 0;
                    mi.type = 1;
                    mi.dirType = 2;
                    mi.company_ID = company_ID;
                    mi.name = dirName;
                    mi.title = name;
                    mi.lastModified = System.DateTime.Now;
                    mi.duration = 0;

                    string sqlText;
                    sqlText = "";
                    sqlText = sqlText + "INSERT INTO MediaItems([type],[level],[name],[dirType],[title],[subtype],[sizex],[sizey],[lastModified],[created],[company_ID],[Duration]) VALUES (";

                    sqlText = sqlText + "'" + mi.type.ToString() + "',";
                    sqlText = sqlText + "'" + mi.level.ToString() + "',";
                    // The three ? markers stand for name, title and subtype and are bound by
                    // position, so the three Parameters.Add calls must stay in this order.
                    sqlText = sqlText + "?,";
                    sqlText = sqlText + "'" + mi.dirType.ToString() + "',";
                    sqlText = sqlText + "?,";//title
                    sqlText = sqlText + "?," ;//subtype
                    sqlText = sqlText + "'" + mi.sizex.ToString() + "',";
                    sqlText = sqlText + "'" + mi.sizey.ToString() + "',";

                    // The timestamp is formatted to the minute, so seconds are dropped in the
                    // database while mi.lastModified keeps them. The same text fills both
                    // lastModified and created.
                    string lastModified_str = mi.lastModified.ToString("yyyy-MM-dd HH:mm");
                    sqlText = sqlText + "'" + lastModified_str + "',";// MS sqlCE
                    sqlText = sqlText + "'" + lastModified_str + "',";

                    sqlText = sqlText + "'" + mi.company_ID.ToString() + "',";

                    sqlText = sqlText + "'" + mi.duration.ToString() + "');";

                    SqlCeCommand myCommand;
                    myCommand = new SqlCeCommand(sqlText);
                    myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = mi.name;
                    myCommand.Parameters.Add("@title", System.Data.SqlDbType.NVarChar, 255).Value = mi.title;
                    myCommand.Parameters.Add("@subtype", System.Data.SqlDbType.NVarChar, 255).Value = mi.subtype;
                    myCommand.Connection = myConnection;

                    myCommand.ExecuteNonQuery();

                    // @@Identity is read on the same open connection right after the INSERT, which
                    // gives the compteur value just generated for this row.
                    sqlText = "Select @@Identity";
                    myCommand.CommandText = sqlText;
                    // Convert.ToInt32 turns the scalar result into the new compteur, which callers
                    // can then use as the level of items placed under this one.
                    mi.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TELREVEX.AjouteDebug("createRootDirectoryC error=" + error.ToString());
            }
            finally
            {
                if (myConnection != null)
                {
                    if ((myConnection.State == ConnectionState.Open))
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }

            if (TELREVEX.traceDuration)
            {
                int elapse = 0;
                elapse = (Environment.TickCount & Int32.MaxValue) - startTimer;
                TELREVEX.AjouteDebug("createMediaItems: duration of SQL: " + elapse.ToString() + "ms");
            }

            return (mi);
        }


        /// <summary>
        /// Inserts a media item with the given parent level, type, dirType, company, title, file
        /// name, duration and encoded flag, and returns it with compteur set to the new identity.
        /// Callers should check compteur, because on error the object comes back without an id from
        /// the database.
        /// </summary>
        public MediaItems createMediaItemsCE(int level, int type, int dirType, int company_ID, string name, string filename, int duration, int encoded)
        {
            MediaItems mi = new MediaItems();

            SqlCeConnection myConnection = null;

            int startTimer = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    mi.level = level;
                    mi.type = type;
                    mi.dirType = dirType;
                    mi.company_ID = company_ID;
                    // The filename argument goes into name and the name argument into title, in
                    // the same way createRootDirectoryCE maps them.
                    mi.name = filename;
                    mi.title = name;
                    // A type 1 and dirType 1 item gets the fixed date from the code as
                    // lastModified. Since updateModifsMediaItemsCE keeps the existing date for
                    // this kind, it stays there until set on purpose; any other item gets the
                    // current time.
                    if ((mi.type == 1) && (mi.dirType == 1))
                    {
                        mi.lastModified = new DateTime(1900, 1, 1);
                    }
                    else
                    {
                        mi.lastModified = System.DateTime.Now;
                        
                    }
                    // mi.created holds the current time with seconds in memory, while the created
                    // column receives the minute-level text of lastModified built below.
                    mi.created = DateTime.Now;
                    mi.duration = duration;
                    mi.encoded = encoded;

                    string sqlText;
                    sqlText = "";
                    sqlText = sqlText + "INSERT INTO MediaItems([type],[level],[name],[dirType],[title],[subtype],[sizex],[sizey],[lastModified],[created],[company_ID],[Duration],[encoded]) VALUES (";

                    sqlText = sqlText + "'" + mi.type.ToString() + "',";
                    sqlText = sqlText + "'" + mi.level.ToString() + "',";
                    sqlText = sqlText + "?,";
                    sqlText = sqlText + "'" + mi.dirType.ToString() + "',";
                    sqlText = sqlText + "?,";//title
                    sqlText = sqlText + "?,";//subtype
                    sqlText = sqlText + "'" + mi.sizex.ToString() + "',";
                    sqlText = sqlText + "'" + mi.sizey.ToString() + "',";

                    // Formatted to the minute; for type 1 and dirType 1 items, both the
                    // lastModified and created columns get the fixed date.
                    string lastModified_str = mi.lastModified.ToString("yyyy-MM-dd HH:mm");
                    sqlText = sqlText + "'" + lastModified_str + "',";// MS sqlCE
                    sqlText = sqlText + "'" + lastModified_str + "',";

                    sqlText = sqlText + "'" + mi.company_ID.ToString() + "',";

                    sqlText = sqlText + "'" + mi.duration.ToString() + "',";

                    sqlText = sqlText + "'" + mi.encoded.ToString() + "');";

                    // A null subtype is replaced by an empty string before it is bound, so the
                    // column receives text and not a null parameter value.
                    if (mi.subtype == null)
                        mi.subtype = "";

                    SqlCeCommand myCommand;
                    myCommand = new SqlCeCommand(sqlText);
                    // Bound by position to the ? markers for name, title and subtype, so this
                    // order must match the VALUES list.
                    myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = mi.name;
                    myCommand.Parameters.Add("@title", System.Data.SqlDbType.NVarChar, 255).Value = mi.title;
                    myCommand.Parameters.Add("@subtype", System.Data.SqlDbType.NVarChar, 255).Value = mi.subtype;


                    myCommand.Connection = myConnection;

                    myCommand.ExecuteNonQuery();

                    // Reads the identity just generated on the same connection, as in
                    // createRootDirectoryCE.
                    sqlText = "Select @@Identity";
                    myCommand.CommandText = sqlText;
                    mi.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TELREVEX.AjouteDebug("createMediaItemsCE error=" + error.ToString());
            }
            finally
            {
                if (myConnection != null)
                {
                    if ((myConnection.State == ConnectionState.Open))
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }

            if (TELREVEX.traceDuration)
            {
                int elapse = 0;
                elapse = (Environment.TickCount & Int32.MaxValue) - startTimer;
                TELREVEX.AjouteDebug("createMediaItems: duration of SQL: " + elapse.ToString() + "ms");
            }

            return (mi);
        }


        /// on change la durée d'une média item
        public void setMediaItemsDurationCE(int numID, int duration)
        {
            SqlCeConnection myConnection = null;
            // sqlText is declared before the try so the catch can log the exact statement that
            // failed.
            string sqlText = "";
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Only the Duration column changes. This method logs no timing and does not
                    // set the shared error field on failure.
                    sqlText = "UPDATE MediaItems SET MediaItems.[Duration]='" + duration.ToString() + "' WHERE ((MediaItems.[compteur])=" + numID.ToString() + ");";
                    SqlCeCommand myCommand = new SqlCeCommand(sqlText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }

            }
            catch (Exception ex)
            {

                TELREVEX.AjouteDebug("error for " + sqlText+" error:"+ex.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if ((myConnection.State == ConnectionState.Open))
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }





        /// <summary>
        /// Loads every row of userProfiles, sorted by profileName, into
        /// TELREVEXUserProfilePersonalise objects. On error the profiles read so far are returned
        /// and the message is left in error.
        /// </summary>
        public List<TELREVEXUserProfilePersonalise> getTELREVEXUserProfilePersonaliseListCE()
        {
            List<TELREVEXUserProfilePersonalise> sll = new List<TELREVEXUserProfilePersonalise>();
            SqlCeConnection myConnection = null;
            int startTimer = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    SqlCeDataReader myReader;
                    string sqlText;

                    // Columns are read by position below: 0 is the compteur, 1 the profile, 2 the
                    // profile name.
                    sqlText = "SELECT * FROM userProfiles ORDER BY userProfiles.profileName;";



                    SqlCeCommand myCommand = new SqlCeCommand(sqlText);
                    myCommand.Connection = myConnection;
                    myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {

                        TELREVEXUserProfilePersonalise sl = new TELREVEXUserProfilePersonalise();
                        // NULL columns are skipped, so those properties keep the values a new
                        // object starts with.
                        if (!myReader.IsDBNull(0))
                            sl.Compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1))
                            sl.Profile = myReader.GetString(1);
                        if (!myReader.IsDBNull(2))
                            sl.ProfileName = myReader.GetString(2);
        
                 sll.Add(sl);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TELREVEX.AjouteDebug("getTELREVEXUserProfilePersonaliseListCE error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if ((myConnection.State == ConnectionState.Open))
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }

            if (TELREVEX.traceDuration)
            {
                int elapse = 0;
                elapse = (Environment.TickCount & Int32.MaxValue) - startTimer;
                TELREVEX.AjouteDebug("getScheduleLevelsList: duration of SQL: " + elapse.ToString() + "ms");
            }

            return (sll);
        }




        /// <summary>
        /// Writes the profile text and profile name of one userProfiles row, found by sl.Compteur.
        /// Null or empty values are stored as empty strings, and a compteur that matches no row
        /// updates nothing.
        /// </summary>
        public void TELREVEXUserProfilePersonaliseUpdateProfileCE(TELREVEXUserProfilePersonalise sl)
        {
            SqlCeConnection myConnection = null;

            int startTimer = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The two ? markers are bound by position, profile first and profileName
                    // second, so the Add calls below must keep that order.
                    SqlCeCommand myCommand = new SqlCeCommand("UPDATE userProfiles SET userProfiles.[profile]=?,userProfiles.[profileName]=?" + " WHERE ((userProfiles.compteur)=" + sl.Compteur.ToString() + ");");
                    if (sl.Profile == null || sl.Profile == "")
                        myCommand.Parameters.Add("@profile", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int l;
                        l = sl.Profile.Length;
                        l++;
                        // The size is twice the length plus one, as in updateModifsMediaItemsCE; a
                        // 40-character profile gives a size of 82.
                        myCommand.Parameters.Add("@profile", System.Data.SqlDbType.NVarChar, l * 2).Value = sl.Profile;
                    }
                    if (sl.ProfileName == null || sl.ProfileName == "")
                        myCommand.Parameters.Add("@profileName", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int l;
                        l = sl.ProfileName.Length;
                        l++;
                        myCommand.Parameters.Add("@profileName", System.Data.SqlDbType.NVarChar, l * 2).Value = sl.ProfileName;
                    }
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TELREVEX.AjouteDebug("TELREVEXUserProfilePersonaliseUpdateProfileCE error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if ((myConnection.State == ConnectionState.Open))
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }

            if (TELREVEX.traceDuration)
            {
                int elapse = 0;
                elapse = (Environment.TickCount & Int32.MaxValue) - startTimer;
                TELREVEX.AjouteDebug("ScheduleLevelsUpdate: duration of SQL: " + elapse.ToString() + "ms");
            }
        }







    }
}
