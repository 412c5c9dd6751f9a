/*
 * Reads and writes media items, user profiles and template names for TVToolsLocalDatabase. Most
 * public methods switch on TVT.typeDB: the CE and SQLSERVER cases hand the call to their own
 * methods, and the default case runs OleDb SQL directly. That default case opens a fresh
 * connection for each call, using myConnectionStringRead for the two media-item reads and
 * myConnectionString everywhere else, and closes it in finally. Failures there are caught and go
 * to the shared error field, the debug log, or both, so callers get null, a partial list, 0 or an
 * object without an id instead of an exception. getMediaItem(ref reader) turns MediaItems rows
 * into objects for the readers, MediaItemsDelete1 removes an item tree on a connection the caller
 * has already opened, and two helpers list .xml template names found on disk.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Maps the current row of a MediaItems reader to a new object by column ordinal, so it
        /// depends on SELECT * returning the table's columns in this exact order. A NULL column
        /// leaves the matching field at the MediaItems default. Ordinal 12 is not read. The caller
        /// must already have called Read() and got true; the reader is not advanced here.
        /// </summary>
        public MediaItems getMediaItem(ref OleDbDataReader myReader)
        {
            MediaItems mi = new MediaItems();
            if(!myReader.IsDBNull(0)) mi.compteur = myReader.GetInt32(0);
            if (!myReader.IsDBNull(1)) mi.type = myReader.GetInt32(1);
            if (!myReader.IsDBNull(2)) mi.level = myReader.GetInt32(2);
            if (!myReader.IsDBNull(3)) mi.name = myReader.GetString(3);
            if (!myReader.IsDBNull(4)) mi.dirType = myReader.GetInt32(4);
            if (!myReader.IsDBNull(5)) mi.title = myReader.GetString(5);
            if (!myReader.IsDBNull(6)) mi.description = myReader.GetString(6);
            if (!myReader.IsDBNull(7)) mi.subtype = myReader.GetString(7);
            if (!myReader.IsDBNull(8)) mi.sizex = myReader.GetInt32(8);
            if (!myReader.IsDBNull(9)) mi.sizey = myReader.GetInt32(9);
            if (!myReader.IsDBNull(10)) mi.lastModified = myReader.GetDateTime(10);
            if (!myReader.IsDBNull(11)) mi.company_ID = myReader.GetInt32(11);
            if (!myReader.IsDBNull(13)) mi.duration = myReader.GetInt32(13);
            if (!myReader.IsDBNull(14)) mi.paramSEI = myReader.GetString(14);
            if (!myReader.IsDBNull(15)) mi.condSEI = myReader.GetString(15);
            if (!myReader.IsDBNull(16)) mi.descriptionRTF = myReader.GetString(16);
            if (!myReader.IsDBNull(17)) mi._typeIDRens = myReader.GetInt32(17);
            if (!myReader.IsDBNull(18)) mi.realName = myReader.GetString(18);
            if (!myReader.IsDBNull(19)) mi.created = myReader.GetDateTime(19);
            if (!myReader.IsDBNull(20)) mi.encoded = myReader.GetInt32(20);
            // Set last so the object does not start out flagged as changed, even though the
            // assignments above went through its fields.
            mi.change = false; // à la lecture on accepetd que les changements sont similaire après modification
            return mi;
        }
        /// <summary>
        /// Returns every MediaItems row as an object. In the OleDb path, company_ID 0 means no
        /// filter and no ORDER BY. Any other value keeps only that company's rows, sorted by
        /// compteur.
        /// </summary>
        public List<MediaItems> getMediaItemsList(int company_ID, TVTUser user)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                    return getMediaItemsListCE(company_ID, user);
                case TVTACCESS.SQLSERVER:
                    return getMediaItemsListSQL(company_ID, user, 0, "");
                default:
                    List<MediaItems> mList = new List<MediaItems>();
                    OleDbConnection myConnection = null;
                    // Masking with Int32.MaxValue clears the sign bit, so the tick value stays
                    // non-negative after Environment.TickCount wraps to negative values. For
                    // example, a TickCount of -5 becomes 2147483643.
                    Int32 startTime = Environment.TickCount & Int32.MaxValue;

                    try
                    {
                        myConnection = new OleDbConnection(myConnectionStringRead);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            string sql;
                            // A nonzero company_ID is concatenated into the SQL as a number. For
                            // example, 7 produces WHERE (((MediaItems.company_ID)=7)) followed by
                            // ORDER BY compteur.
                            if (company_ID != 0)
                                sql = "SELECT * FROM MediaItems WHERE (((MediaItems.company_ID)=" + company_ID + "))ORDER BY MediaItems.compteur;";
                            else
                                sql = "SELECT * FROM MediaItems;";
                            OleDbCommand myOleDbCommand = new OleDbCommand(sql);
                            myOleDbCommand.Connection = myConnection;
                            OleDbDataReader myReader = myOleDbCommand.ExecuteReader();
                            while (myReader.Read())
                            {
                                // Each row goes through the shared column mapper, so every reading
                                // method sees the same field layout.
                                MediaItems mi = getMediaItem(ref myReader);
                                mList.Add(mi);
                            }
                            myReader.Close();
                            myReader.Dispose();
                        }

                    }
                    catch (Exception e)
                    {
                        // The exception is swallowed. Rows read before the failure stay in mList
                        // and are still returned, so an empty or short list does not by itself
                        // mean the table is empty.
                        error = e.Message;
                    }
                    finally
                    {
                        // Runs on success and on failure. The connection is closed only if Open
                        // succeeded, and it is always disposed once it has been created.
                        if (myConnection != null)
                        {
                            if (myConnection.State == ConnectionState.Open)
                                myConnection.Close();
                            myConnection.Dispose();
                        }
                    }
                    // Timing is logged only when TVT.traceDuration is on. The figure covers
                    // connection, query and row mapping together.
                    if (TVT.traceDuration)
                    {
                        int duration = (Environment.TickCount & Int32.MaxValue) - startTime;
                        TVT.AjouteDebug("getMediaItemsList: duration of SQL: " + duration + "ms");
                    }

                    return mList;
            }
        }
        /// <summary>
        /// Loads the single MediaItems row whose compteur equals numID. In the OleDb path it
        /// returns null when no row matches or when any error occurs; on error the message is left
        /// in error.
        /// </summary>
        public MediaItems getMediaItem(int numID)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                    return getMediaItemCE(numID);
                case TVTACCESS.SQLSERVER:
                    return getMediaItemSQL(numID);
                default:
                    OleDbConnection myConnection = null;
                    Int32 startTime = Environment.TickCount & Int32.MaxValue;
                    MediaItems mi = null;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionStringRead);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            string sql = "SELECT * FROM MediaItems WHERE (((MediaItems.compteur)=" + numID + "));";
                            OleDbCommand myOleDbCommand = new OleDbCommand(sql);
                            myOleDbCommand.Connection = myConnection;
                            OleDbDataReader myReader = myOleDbCommand.ExecuteReader();
                            // Only the first row is read. compteur is matched by equality, so at
                            // most one row is expected.
                            if (myReader.Read())
                            {
                                mi = getMediaItem(ref myReader);
                            }
                            myReader.Close();
                            myReader.Dispose();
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
                            if (myConnection.State == ConnectionState.Open)
                                myConnection.Close();
                            myConnection.Dispose();
                        }
                    }
                    if (TVT.traceDuration)
                    {
                        int duration = (Environment.TickCount & Int32.MaxValue) - startTime;
                        TVT.AjouteDebug("getMediaItem: duration of SQL: " + duration + "ms");
                    }
                    return mi;
            }
        }
        /// <summary>
        /// Writes a new level value for the row identified by compteur. Nothing is read back, and
        /// no count of affected rows is checked.
        /// </summary>
        public void updateLevelMediaItems(int compteur, int level)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                    updateLevelMediaItemsCE(compteur, level);
                    break;
                case TVTACCESS.SQLSERVER:
                    updateLevelMediaItemsSQL(compteur, level);
                    break;
                default:
                    OleDbConnection myConnection = null;
                    Int32 startTime = Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            // The level number is written as a quoted literal, such as '3', into a
                            // numeric column, so the database has to convert it. Both values are
                            // ints, so only digits and a minus sign can reach the SQL text.
                            string sql = "UPDATE MediaItems SET MediaItems.[level]='" + level + "' WHERE ((MediaItems.[compteur])=" + compteur + ");";
                            OleDbCommand myOleDbCommand = new OleDbCommand(sql);
                            myOleDbCommand.Connection = myConnection;
                            myOleDbCommand.ExecuteNonQuery();
                            myOleDbCommand.Dispose();
                        }
                    }
                    catch (Exception e)
                    {
                        // This path records the message in error and also writes it to the debug
                        // log.
                        error = e.Message;
                        TVT.AjouteDebug("updateLevelMediaItems error: " + error);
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

                    if (TVT.traceDuration)
                    {
                        int duration = (Environment.TickCount & Int32.MaxValue) - startTime;
                        TVT.AjouteDebug("updateLevelMediaItems: duration of SQL: " + duration + "ms");
                    }
                    break;
            }
        }
        /// <summary>
        /// Shortens text to fit a column of len characters. It keeps the first len-5 characters and
        /// adds "...", so the result is at most len-2 characters long. With len 255, a
        /// 300-character name becomes 250 characters plus "..." (253 in total), while a
        /// 250-character name is returned unchanged.
        /// </summary>
        public string valideLongueur(string name, int len)
        {
            string ret = "";
            // Null, empty input, or len of 5 or less all return "", never null. Callers that store
            // the result therefore replace null with "".
            if (name != null && name != "" && len > 5)
            {
                int n = name.Length;
                if (n > (len - 5))
                {
                    ret = name.Substring(0, len - 5) + "...";
                }
                else
                {
                    ret = name;
                }
            }
            return ret;
        }
        /// <summary>
        /// Only the SQLSERVER mode stores anything. In CE and the default OleDb mode the call
        /// returns without doing anything.
        /// </summary>
        public void sauveLogs(logs log, int idUser)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                    break;
                case TVTACCESS.SQLSERVER:
                    sauveLogsSQL(log, idUser);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Saves the editable fields of mi to its row, found by mi.compteur. The OleDb path also
        /// stamps lastModified with the current time and clears flag. idUser reaches only the
        /// SQLSERVER path.
        /// </summary>
        public void updateModifsMediaItems(MediaItems mi, int idUser)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                    updateModifsMediaItemsCE(mi);
                    break;
                case TVTACCESS.SQLSERVER:
                    updateModifsMediaItemsSQL(mi, idUser, 0);
                    break;
                default:
                    OleDbConnection myConnection = null;
                    Int32 startTime = Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            // Minute precision, placed between # delimiters in the SQL. The
                            // database row gets this time, but mi.lastModified in memory is left
                            // as it was.
                            string d1 = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                            // These assignments change the caller's object as well, so after the
                            // call mi holds the shortened values, or "" where a field was null.
                            // subtype is limited to 50 and the other four fields to 255.
                            mi.name = valideLongueur(mi.name, 255);
                            mi.subtype = valideLongueur(mi.subtype, 50);
                            mi.title = valideLongueur(mi.title, 255);
                            mi.description = valideLongueur(mi.description, 255);
                            mi.realName = valideLongueur(mi.realName, 255);
                            // The ? markers are positional: OleDb ignores the @names and binds
                            // parameters in the order they are added. The Add calls below must
                            // keep this order: name, subtype, title, description, paramSEI,
                            // condSEI, descriptionRTF, realName. Numeric fields are concatenated
                            // as quoted literals.
                            string sql = "UPDATE MediaItems SET [lastModified]=#" + d1 + "#,name=?,subtype=?,title=?,description=?,paramSEI=?,condSEI=?,descriptionRTF=?,[flag]=false,[Duration]='" + mi.duration + "',[sizex]='" + mi.sizex + "',[sizey]='" + mi.sizey + "',[typeIDRens]='" + mi._typeIDRens + "',realName=? WHERE ((MediaItems.[compteur])=" + mi.compteur + ");";
                            OleDbCommand myOleDbCommand = new OleDbCommand(sql);
                            myOleDbCommand.Connection = myConnection;
                            // Each text field gets one parameter in either branch, so the number
                            // of parameters always matches the eight markers. Empty or null values
                            // are sent as "" rather than DBNull.
                            if (mi.name == null || mi.name == "")
                            {
                                myOleDbCommand.Parameters.Add("@name", OleDbType.Char, 255).Value = "";
                            }
                            else
                            {
                                myOleDbCommand.Parameters.Add("@name", OleDbType.Char, 255).Value = mi.name;
                            }
                            if (mi.subtype == null || mi.subtype == "")
                            {
                                myOleDbCommand.Parameters.Add("@subtype", OleDbType.Char, 255).Value = "";
                            }
                            else
                            {
                                myOleDbCommand.Parameters.Add("@subtype", OleDbType.Char, 255).Value = mi.subtype;
                            }
                            if (mi.title == null || mi.title == "")
                            {
                                myOleDbCommand.Parameters.Add("@title", OleDbType.Char, 255).Value = "";
                            }
                            else
                            {
                                myOleDbCommand.Parameters.Add("@title", OleDbType.Char, 255).Value = mi.title;
                            }
                            if (mi.description == null || mi.description == "")
                            {
                                myOleDbCommand.Parameters.Add("@description", OleDbType.Char, 255).Value = "";
                            }
                            else
                            {
                                myOleDbCommand.Parameters.Add("@description", OleDbType.Char, 255).Value = mi.description;
                            }
                            if (mi.paramSEI == null || mi.paramSEI == "")
                            {
                                myOleDbCommand.Parameters.Add("@paramSEI", OleDbType.Char, 255).Value = "";
                            }
                            else
                            {
                                // The long text fields are not cut to 255. The parameter size is
                                // (length+1)*2, so a 100-character paramSEI is declared with size
                                // 202, which is always larger than the text.
                                int len = mi.paramSEI.Length;
                                len++;
                                myOleDbCommand.Parameters.Add("@paramSEI", OleDbType.Char, len * 2).Value = mi.paramSEI;
                            }
                            if (mi.condSEI == null || mi.condSEI == "")
                            {
                                myOleDbCommand.Parameters.Add("@condSEI", OleDbType.Char, 255).Value = "";
                            }
                            else
                            {
                                int len = mi.condSEI.Length;
                                len++;
                                myOleDbCommand.Parameters.Add("@condSEI", OleDbType.Char, len * 2).Value = mi.condSEI;
                            }
                            if (mi.descriptionRTF == null || mi.descriptionRTF == "")
                            {
                                myOleDbCommand.Parameters.Add("@descriptionRTF", OleDbType.Char, 255).Value = "";
                            }
                            else
                            {
                                int len = mi.descriptionRTF.Length;
                                len++;
                                myOleDbCommand.Parameters.Add("@descriptionRTF", OleDbType.Char, len * 2).Value = mi.descriptionRTF;
                            }
                            if (mi.realName == null || mi.realName == "")
                            {
                                myOleDbCommand.Parameters.Add("@realName", OleDbType.Char, 255).Value = "";
                            }
                            else
                            {
                                myOleDbCommand.Parameters.Add("@realName", OleDbType.Char, 255).Value = mi.realName;
                            }
                            myOleDbCommand.ExecuteNonQuery();
                            myOleDbCommand.Dispose();
                        }
                    }
                    catch (Exception e)
                    {
                        error = e.Message;
                        TVT.AjouteDebug("updateModifsMediaItems error: " + error);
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

                    if (TVT.traceDuration)
                    {
                        int duration = (Environment.TickCount & Int32.MaxValue) - startTime;
                        TVT.AjouteDebug("updateModifsMediaItems: duration of SQL: " + duration + "ms");
                    }
                    break;
            }
        }
        /// <summary>
        /// Deletes the item with compteur id, together with its rows in RensDate, RensNum,
        /// RensString, RensMemo and ScheduleElementItems. The connection must already be open and
        /// stays open; the caller owns it and must close it. Each DELETE runs on its own, with no
        /// transaction, so an exception partway through leaves earlier deletions in place and
        /// propagates to the caller.
        /// </summary>
        public void MediaItemsDelete1(ref OleDbConnection myConnection, int id, int dirType)
        {
            string sql;
            OleDbCommand myOleDbCommand;
            // When dirType is 1, rows whose level equals id are collected and deleted first,
            // recursively. The same dirType is passed down, so every row reached through level
            // links is removed, whatever its own dirType. For example, if 10 has children 11 and
            // 12, and 11 has child 13, the order is 13, 11, 12, then 10.
            if (dirType == 1)
            {
                List<int> items = new List<int>();
                sql = "SELECT * FROM MediaItems WHERE ((MediaItems.level)=" + id + ");";
                myOleDbCommand = new OleDbCommand(sql);
                myOleDbCommand.Connection = myConnection;
                // Only ordinal 0 (compteur) is used. Zero or NULL ids are skipped, so a zero value
                // never triggers a recursive delete.
                OleDbDataReader myReader = myOleDbCommand.ExecuteReader();
                while (myReader.Read())
                {
                    int vid = 0;
                    if (!myReader.IsDBNull(0)) vid = myReader.GetInt32(0);
                    if (vid != 0)
                        items.Add(vid);
                }
                // The reader is closed before recursing, because the recursive calls run their own
                // commands on this same connection.
                myReader.Close();
                myReader.Dispose();
                for (int i = 0; i < items.Count; i++)
                {
                    MediaItemsDelete1(ref myConnection, items[i], dirType);
                }

            }
            // This runs for every dirType, so for values other than 1 only this single item and
            // its dependent rows are removed.
            sql = "DELETE * FROM MediaItems WHERE (((MediaItems.compteur)=" + id + "));";
            myOleDbCommand = new OleDbCommand(sql);
            myOleDbCommand.Connection = myConnection;
            myOleDbCommand.ExecuteNonQuery();
            myOleDbCommand.Dispose();

            sql = "DELETE * FROM RensDate WHERE (((RensDate.numId)=" + id + "));";
            myOleDbCommand = new OleDbCommand(sql);
            myOleDbCommand.Connection = myConnection;
            myOleDbCommand.ExecuteNonQuery();
            myOleDbCommand.Dispose();

            sql = "DELETE * FROM RensNum WHERE (((RensNum.numId)=" + id + "));";
            myOleDbCommand = new OleDbCommand(sql);
            myOleDbCommand.Connection = myConnection;
            myOleDbCommand.ExecuteNonQuery();
            myOleDbCommand.Dispose();

            sql = "DELETE * FROM RensString WHERE (((RensString.numId)=" + id + "));";
            myOleDbCommand = new OleDbCommand(sql);
            myOleDbCommand.Connection = myConnection;
            myOleDbCommand.ExecuteNonQuery();
            myOleDbCommand.Dispose();

            sql = "DELETE * FROM RensMemo WHERE (((RensMemo.numId)=" + id + "));";
            myOleDbCommand = new OleDbCommand(sql);
            myOleDbCommand.Connection = myConnection;
            myOleDbCommand.ExecuteNonQuery();
            myOleDbCommand.Dispose();

            sql = "DELETE * FROM ScheduleElementItems WHERE ((ScheduleElementItems.MediaItemID)=" + id + ");";
            myOleDbCommand = new OleDbCommand(sql);
            myOleDbCommand.Connection = myConnection;
            myOleDbCommand.ExecuteNonQuery();
            myOleDbCommand.Dispose();
        }
        /// <summary>
        /// Entry point for deleting an item or an item tree. In the OleDb path it opens a write
        /// connection, lets MediaItemsDelete1 do the work, and stores any exception message in
        /// error. idUser and name reach only the SQLSERVER path.
        /// </summary>
        public void MediaItemsDelete(int id, int dirType, int idUser, string name)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                    MediaItemsDeleteCE(id, dirType);
                    break;
                case TVTACCESS.SQLSERVER:
                    MediaItemsDeleteSQL(id, dirType,idUser,name);
                    break;
                default:
                    OleDbConnection myConnection = null;
                    Int32 startTime = Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            MediaItemsDelete1(ref myConnection, id, dirType);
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
                            if (myConnection.State == ConnectionState.Open)
                                myConnection.Close();
                            myConnection.Dispose();
                        }
                    }
                    if (TVT.traceDuration)
                    {
                        int duration = (Environment.TickCount & Int32.MaxValue) - startTime;
                        TVT.AjouteDebug("MediaItemsDelete: duration of SQL: " + duration + "ms");
                    }
                    break;
            }
        }
        /// <summary>
        /// Creates a top-level directory entry (level 0, type 1, dirType 2) for a company and
        /// returns it. dirName goes to name and name goes to title. On failure the returned object
        /// still holds these values but no database id.
        /// </summary>
        public MediaItems createRootDirectory(string dirName, string name, int company_ID)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                   return createRootDirectoryCE(dirName, name, company_ID);
                case TVTACCESS.SQLSERVER:
                    return createRootDirectorySQL(dirName, name, company_ID);
                default:
                    MediaItems mi = new MediaItems();
                    OleDbConnection myConnection = null;
                    Int32 startTime = Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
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
                            string d1 = mi.lastModified.ToString("yyyy-MM-dd HH:mm");
                            // There are three ? markers, for name, title and subtype in that
                            // order. The three Parameters.Add calls below follow that order,
                            // because OleDb binds by position. lastModified and created get the
                            // same minute-precision timestamp.
                            string sql = "INSERT INTO MediaItems([type],[level],[name],[dirType],[title],[subtype],[sizex],[sizey],[lastModified],[created],[company_ID],[Duration]) VALUES (";
                            sql += "'" + mi.type + "',";
                            sql += "'" + mi.level + "',";
                            sql += "?,";
                            sql += "'" + mi.dirType + "',";
                            sql += "?,";
                            sql += "?,";
                            sql += "'" + mi.sizex + "',";
                            sql += "'" + mi.sizey + "',";
                            sql += "#" + d1 + "#,";
                            sql += "#" + d1 + "#,";
                            sql += "'" + mi.company_ID + "',";
                            sql += "'" + mi.duration + "');";
                            // subtype has not been set at this point. It is replaced with "" so
                            // the third parameter gets a string instead of null.
                            if (mi.subtype == null) mi.subtype = "";
                            OleDbCommand myOleDbCommand = new OleDbCommand(sql);
                            myOleDbCommand.Parameters.Add("@name",OleDbType.Char,255).Value = mi.name;
                            myOleDbCommand.Parameters.Add("@title", OleDbType.Char, 255).Value = mi.title;
                            myOleDbCommand.Parameters.Add("@subtype", OleDbType.Char, 255).Value = mi.subtype;
                            myOleDbCommand.Connection = myConnection;
                            myOleDbCommand.ExecuteNonQuery();
                            // @@Identity is read on the same open connection right after the
                            // INSERT, which is how the new row's generated compteur is obtained.
                            // It has to run before the connection is closed in finally. The
                            // earlier parameters stay attached but have no markers to bind to in
                            // this text.
                            sql = "Select @@Identity";
                            myOleDbCommand.CommandText = sql;
                            mi.compteur = (int)myOleDbCommand.ExecuteScalar();
                            myOleDbCommand.Dispose();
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
                            if (myConnection.State == ConnectionState.Open)
                                myConnection.Close();
                            myConnection.Dispose();
                        }
                    }

                    if (TVT.traceDuration)
                    {
                        int duration = (Environment.TickCount & Int32.MaxValue) - startTime;
                        TVT.AjouteDebug("createMediaItems: duration of SQL: " + duration + "ms");
                    }

                    return mi;
            }
        }
        /// <summary>
        /// Inserts a new media item and returns it with compteur filled in. As in
        /// createRootDirectory, the name argument is stored as title and filename as name. user
        /// reaches only the SQLSERVER path, and on failure the object comes back without an id.
        /// </summary>
        public MediaItems createMediaItems(int level, int type, int dirType, int company_ID, string name, string filename, int duration, int encoded, string user = "")
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                    return createMediaItemsCE(level, type, dirType, company_ID, name, filename, duration, encoded);
                case TVTACCESS.SQLSERVER:
                    return createMediaItemsSQL(level, type, dirType, company_ID, name, filename, duration, encoded, user);
                default:
                    MediaItems mi = new MediaItems();
                    OleDbConnection myConnection = null;
                    Int32 startTime = Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            mi.level = level;
                            mi.type = type;
                            mi.dirType = dirType;
                            mi.company_ID = company_ID;
                            mi.name = filename;
                            mi.title = name;
                            // An item with type 1 and dirType 1 gets a lastModified of 1 January
                            // 1900 instead of the current time. Every other combination gets now.
                            // created is always now.
                            if ((mi.type == 1) && (mi.dirType == 1))
                            {
                                mi.lastModified = new DateTime(1900, 01, 01);
                            }
                            else
                            {
                                mi.lastModified = DateTime.Now;
                            }
                            mi.created = DateTime.Now;
                            mi.duration = duration;
                            mi.encoded = encoded;
                            string d1 = mi.lastModified.ToString("yyyy-MM-dd HH:mm");
                            string sql = "INSERT INTO MediaItems([type],[level],[name],[dirType],[title],[subtype],[sizex],[sizey],[lastModified],[created],[company_ID],[Duration],[encoded]) VALUES (";
                            sql += "'" + mi.type + "',";
                            sql += "'" + mi.level + "',";
                            sql += "?,";
                            sql += "'" + mi.dirType + "',";
                            sql += "?,";
                            sql += "?,";
                            sql += "'" + mi.sizex + "',";
                            sql += "'" + mi.sizey + "',";
                            sql += "#" + d1 + "#,";
                            sql += "#" + mi.created.ToString("yyyy-MM-dd HH:mm") + "#,";
                            sql += "'" + mi.company_ID + "',";
                            sql += "'" + mi.duration + "',";
                            sql += "'" + mi.encoded + "');";
                            if (mi.subtype == null) mi.subtype = "";
                            // Parameter order name, title, subtype matches the three ? markers in
                            // the column list. Changing the columns requires changing both
                            // together.
                            OleDbCommand myOleDbCommand = new OleDbCommand(sql);
                            myOleDbCommand.Parameters.Add("@name", OleDbType.Char, 255).Value = mi.name;
                            myOleDbCommand.Parameters.Add("@title", OleDbType.Char, 255).Value = mi.title;
                            myOleDbCommand.Parameters.Add("@subtype", OleDbType.Char, 255).Value = mi.subtype;
                            myOleDbCommand.Connection = myConnection;
                            myOleDbCommand.ExecuteNonQuery();
                            sql = "Select @@Identity";
                            myOleDbCommand.CommandText = sql;
                            mi.compteur = (int)myOleDbCommand.ExecuteScalar();
                            myOleDbCommand.Dispose();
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
                            if (myConnection.State == ConnectionState.Open)
                                myConnection.Close();
                            myConnection.Dispose();
                        }
                    }

                    if (TVT.traceDuration)
                    {
                        // Named duration2 because duration is already taken by the method
                        // parameter.
                        int duration2 = (Environment.TickCount & Int32.MaxValue) - startTime;
                        TVT.AjouteDebug("createMediaItems: duration of SQL: " + duration2 + "ms");
                    }

                    return mi;
            }
        }
        /// <summary>
        /// Writes a new Duration for the row with compteur numID. The OleDb path does no timing and
        /// does not set the error field. Failures are logged together with the SQL text that was
        /// attempted.
        /// </summary>
        public void setMediaItemsDuration(int numID, int duration)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                    setMediaItemsDurationCE(numID, duration);
                    break;
                case TVTACCESS.SQLSERVER:
                    setMediaItemsDurationSQL(numID, duration);
                    break;
                default:
                    OleDbConnection myConnection = null;
                    // Declared outside try so the catch block can log it. If the failure happens
                    // before the SQL is built, an empty string is logged.
                    string sql = "";
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            sql = "UPDATE MediaItems SET MediaItems.[Duration]='" + duration + "' WHERE ((MediaItems.[compteur])=" + numID + ");";
                            OleDbCommand myOleDbCommand = new OleDbCommand(sql);
                            myOleDbCommand.Connection = myConnection;
                            myOleDbCommand.ExecuteNonQuery();
                            myOleDbCommand.Dispose();
                        }
                    }
                    catch (Exception e)
                    {
                        TVT.AjouteDebug("error for " + sql + " error:" + e.Message);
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
                    break;
            }
        }
        /// <summary>
        /// Lists the base names of the .xml files directly inside the TVTSTemplate subfolder of
        /// tvtoolsDir, without searching subfolders. Returns null, not an empty list, when there
        /// are no matches, when the folder is missing, or on any I/O error.
        /// </summary>
        public List<string> chercheTVTSTemplate(string tvtoolsDir)
        {
            List<string> ltvts = null;
            string path1 = tvtoolsDir + "\\TVTSTemplate";
            try
            {
                // This path is a directory
                string[] xfichsl = Directory.GetFiles(path1, "*.xml");
                foreach (string fichl in xfichsl)
                {
                    // Takes the text after the last backslash, then drops only the last extension.
                    // For example, a.b.xml becomes a.b.
                    string fich1 = fichl.Substring(fichl.LastIndexOf('\\') + 1);
                    int idd = fich1.LastIndexOf('.');
                    if (idd != -1)
                    {
                        fich1 = fich1.Substring(0, idd);
                    }
                    // The list is created only when the first file is found, which is why an empty
                    // folder produces null.
                    if (ltvts == null)
                    {
                        ltvts = new List<string>();
                    }
                    ltvts.Add(fich1);
                }
            }
            catch
            {
            }
            return ltvts;
        }
        /// <summary>
        /// Walks dir recursively and adds one entry per subfolder and per .xml file to res. level
        /// holds the parent's id (master), and curID is a counter shared by reference, so ids are
        /// unique across the whole walk. For example, with master 0 and curID 1, folder A gets id 1
        /// at level 0, A's file x gets id 2 at level 1, and a root file y gets id 3 at level 0.
        /// </summary>
        public void chercheTVTSTemplate2(string dir, ref List<TemplateListElement> res, int master, ref int curID)
        {
            // Recherche des dossiers
            try
            {
                // This path is a directory
                string[] xfichsl = Directory.GetDirectories(dir);
                foreach (string fichl in xfichsl)
                {
                    // est ce un direcotire, si c'est le cas on le traite comm eu htat
                    string fich1 = fichl.Substring(fichl.LastIndexOf('\\') + 1);
                    // Folders named temp, in any letter case, are skipped together with everything
                    // inside them.
                    if (fich1.Equals("temp", StringComparison.InvariantCultureIgnoreCase) == false)
                    {
                        TemplateListElement te = new TemplateListElement();
                        te.name = fich1;
                        te.level = master;
                        // The folder takes its id before recursing, so its children see it as
                        // their master and their ids all come after it.
                        te.id = curID++;
                        te.type = 1;
                        res.Add(te);
                        chercheTVTSTemplate2(fichl, ref res, te.id, ref curID);
                    }
                }

                // Recherche de fichiers
                // This path is a directory
                string[] xfichs = Directory.GetFiles(dir, "*.xml");
                foreach (string fich in xfichs)
                {
                    string fich1 = fich.Substring(fich.LastIndexOf('\\') + 1);
                    int idd = fich1.LastIndexOf('.');
                    if (idd != -1)
                    {
                        fich1 = fich1.Substring(0, idd);
                    }
                    // File entries keep the default type, while folders get type 1. This is how
                    // callers can tell the two apart.
                    TemplateListElement te = new TemplateListElement();
                    te.name = fich1;
                    te.level = master;
                    te.id = curID++;
                    res.Add(te);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Reads all user profiles, sorted by profileName, mapping columns 0 to 2 to Compteur,
        /// Profile and ProfileName. On error the message goes to error and to the debug log, and
        /// the rows read so far are returned. This read uses myConnectionString rather than
        /// myConnectionStringRead.
        /// </summary>
        public List<TVTUserProfilePersonalise> getTVTUserProfilePersonaliseList()
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                    return getTELREVEXUserProfilePersonaliseListCE();
                case TVTACCESS.SQLSERVER:
                    return getTELREVEXUserProfilePersonaliseListSQL();
                default:
                    List<TVTUserProfilePersonalise> slList = new List<TVTUserProfilePersonalise>();
                    OleDbConnection myConnection = null;
                    Int32 startTime = Environment.TickCount & Int32.MaxValue;

                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            string sql = "SELECT * FROM userProfiles ORDER BY userProfiles.profileName;";
                            OleDbCommand myOleDbCommand = new OleDbCommand(sql);
                            myOleDbCommand.Connection = myConnection;
                            OleDbDataReader myReader = myOleDbCommand.ExecuteReader();
                            while (myReader.Read())
                            {
                                TVTUserProfilePersonalise sl = new TVTUserProfilePersonalise();
                                if (!myReader.IsDBNull(0)) sl.Compteur = myReader.GetInt32(0);
                                if (!myReader.IsDBNull(1)) sl.Profile = myReader.GetString(1);
                                if (!myReader.IsDBNull(2)) sl.ProfileName = myReader.GetString(2);
                                slList.Add(sl);
                            }
                            myReader.Close();
                            myReader.Dispose();
                        }

                    }
                    catch (Exception e)
                    {
                        error = e.Message;
                        TVT.AjouteDebug(error);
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
                    if (TVT.traceDuration)
                    {
                        int duration = (Environment.TickCount & Int32.MaxValue) - startTime;
                        TVT.AjouteDebug("getScheduleLevelsList: duration of SQL: " + duration + "ms");
                    }

                    return slList;
            }
        }
        /// <summary>
        /// Overwrites profile and profileName of the userProfiles row whose compteur equals
        /// sl.Compteur. The two parameters are bound by position, so profile must be added before
        /// profileName to match the ? markers.
        /// </summary>
        public void TVTUserProfilePersonaliseUpdateProfile(TVTUserProfilePersonalise sl)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                    TELREVEXUserProfilePersonaliseUpdateProfileCE(sl);
                    break;
                case TVTACCESS.SQLSERVER:
                    TELREVEXUserProfilePersonaliseUpdateProfileSQL(sl);
                    break;
                default:
                    OleDbConnection myConnection = null;
                    Int32 startTime = Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            string sql = "UPDATE userProfiles SET userProfiles.[profile]=?,userProfiles.[profileName]=?";
                            sql += " WHERE ((userProfiles.compteur)=" + sl.Compteur + ");";
                            OleDbCommand myOleDbCommand = new OleDbCommand(sql);
                            if (sl.Profile == null || sl.Profile == "")
                            {
                                myOleDbCommand.Parameters.Add("@profile", OleDbType.Char, 255).Value = "";
                            }
                            else
                            {
                                // Size is (length+1)*2, so a 40-character profile is declared as
                                // 82. Empty or null values are sent as "" with size 255.
                                int len = sl.Profile.Length;
                                len++;
                                myOleDbCommand.Parameters.Add("@profile", OleDbType.Char, len * 2).Value = sl.Profile;
                            }
                            if (sl.ProfileName == null || sl.ProfileName == "")
                            {
                                myOleDbCommand.Parameters.Add("@profileName", OleDbType.Char, 255).Value = "";
                            }
                            else
                            {
                                int len = sl.ProfileName.Length;
                                len++;
                                myOleDbCommand.Parameters.Add("@profileName", OleDbType.Char, len * 2).Value = sl.ProfileName;
                            }
                            myOleDbCommand.Connection = myConnection;
                            myOleDbCommand.ExecuteNonQuery();
                            myOleDbCommand.Dispose();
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
                            if (myConnection.State == ConnectionState.Open)
                                myConnection.Close();
                            myConnection.Dispose();
                        }
                    }
                    if (TVT.traceDuration)
                    {
                        int duration = (Environment.TickCount & Int32.MaxValue) - startTime;
                        TVT.AjouteDebug("ScheduleLevelsUpdate: duration of SQL: " + duration + "ms");
                    }
                    break;
            }
        }
        public int TVTUserProfilePersonaliseAddProfile(string profile, string profileName)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                    return TELREVEXUserProfilePersonaliseAddProfileCE(profile, profileName);
                case TVTACCESS.SQLSERVER:
                    return TELREVEXUserProfilePersonaliseAddProfileSQL(profile, profileName);
                default:
                    int id = 0;
                    OleDbConnection myConnection = null;
                    Int32 startTime = Environment.TickCount & Int32.MaxValue;

                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            string sql = "INSERT INTO userProfiles([profile],[profileName]) VALUES (";
                            sql += "?,";
                            sql += "?);";
                            OleDbCommand myOleDbCommand = new OleDbCommand(sql);
                            // Parameters are added in the order of the two ? markers (profile,
                            // then profileName), since OleDb ignores the @names.
                            if (profile == null || profile == "")
                            {
                                myOleDbCommand.Parameters.Add("@profile", OleDbType.Char, 255).Value = "";
                            }
                            else
                            {
                                int len = profile.Length;
                                len++;
                                myOleDbCommand.Parameters.Add("@profile", OleDbType.Char, len * 2).Value = profile;
                            }
                            if (profileName == null || profileName == "")
                            {
                                myOleDbCommand.Parameters.Add("@profileName", OleDbType.Char, 255).Value = "";
                            }
                            else
                            {
                                int len = profileName.Length;
                                len++;
                                myOleDbCommand.Parameters.Add("@profileName", OleDbType.Char, len * 2).Value = profileName;
                            }
                            myOleDbCommand.Connection = myConnection;
                            myOleDbCommand.ExecuteNonQuery();
                            sql = "Select @@Identity";
                            myOleDbCommand.CommandText = sql;
                            // The value from @@Identity is unboxed as int. If this fails, or the
                            // INSERT fails, the catch block leaves id at 0.
                            id = (int)myOleDbCommand.ExecuteScalar();
                            myOleDbCommand.Dispose();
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
                            if (myConnection.State == ConnectionState.Open)
                                myConnection.Close();
                            myConnection.Dispose();
                        }
                    }
                    if (TVT.traceDuration)
                    {
                        int duration = (Environment.TickCount & Int32.MaxValue) - startTime;
                        TVT.AjouteDebug("ScheduleLevelsAddSubLevel: duration of SQL: " + duration + "ms");
                    }

                    return id;
            }
        }
    }
}
