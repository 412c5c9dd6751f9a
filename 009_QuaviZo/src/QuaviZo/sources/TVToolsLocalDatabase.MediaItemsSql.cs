/// <summary>
/// TVToolsLocalDatabase is the class which is used to get and save data to the database on Local Computer
/// </summary>

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// modifies the element in the database and sets it as modified
        /// </summary>
        public void updateModifsMediaItemsSQL(MediaItems mi, int idUser, int newMode = 0)
        {
            // Writes the edited fields of one item back to its MediaItems row, which is found by
            // compteur. The connection is opened and closed inside this call. A log entry is
            // recorded when idUser is not 0. With newMode 0 only the base columns are updated; any
            // other value also writes canvaId, lastModifiedBy and Param6. Exceptions are caught,
            // so the caller learns of a failure only through the error field and the debug trace,
            // never by a throw.
            SqlConnection myConnection = null;
            // Masking with Int32.MaxValue clears the sign bit, so the start tick stays
            // non-negative even after Environment.TickCount has wrapped to negative values; the
            // same mask is applied when the elapsed time is computed at the end.
            int tick = Environment.TickCount & Int32.MaxValue;
            try
            {
                // If the constructor throws, for example on a malformed connection string,
                // myConnection stays null and the finally block has nothing to close.
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    mi.name = mi.name;
                    // The four text fields passed through valideLongueur with 255 are later bound
                    // as NVarChar parameters declared with size 255.
                    mi.subtype = valideLongueur(mi.subtype,255);
                    mi.title = valideLongueur(mi.title, 255);
                    mi.description = valideLongueur(mi.description, 255);
                    mi.realName = valideLongueur(mi.realName, 255);
                    // Duration, sizex, sizey and _typeIDRens go into the statement text as quoted
                    // literals, while every text field goes through a parameter; the flag column
                    // is reset to 'false' on every update in both modes.
                    string theQuery = "";
                    // The two statements differ only in the trailing canvaId, lastModifiedBy and
                    // Param6 assignments. The matching parameters are added further down under the
                    // same newMode test, so the query text and the parameter set must be changed
                    // together.
                    if (newMode == 0)
                    {
                        theQuery = @"UPDATE MediaItems SET [lastModified]=@maDate,name=@name,subtype=@subtype,title=@title,description=@description,paramSEI=@paramSEI,condSEI=@condSEI,descriptionRTF=@descriptionRTF,[flag]='false',[Duration]='" + mi.duration.ToString() + "',[sizex]='" + mi.sizex.ToString() + "',[sizey]='" + mi.sizey.ToString() + "',[typeIDRens]='" + mi._typeIDRens.ToString() + "',realName=@realName WHERE ((MediaItems.[compteur])=" + mi.compteur.ToString() + ");";
                    }
                    else
                    {
                        theQuery = @"UPDATE MediaItems SET [lastModified]=@maDate,name=@name,subtype=@subtype,title=@title,description=@description,paramSEI=@paramSEI,condSEI=@condSEI,descriptionRTF=@descriptionRTF,[flag]='false',[Duration]='" + mi.duration.ToString() + "',[sizex]='" + mi.sizex.ToString() + "',[sizey]='" + mi.sizey.ToString() + "',[typeIDRens]='" + mi._typeIDRens.ToString() + "',realName=@realName,canvaId=@canvaId,lastModifiedBy=@lastModifiedBy,Param6=@Param6 WHERE ((MediaItems.[compteur])=" + mi.compteur.ToString() + ");";
                    }
                    SqlCommand myCommand = new SqlCommand(theQuery);
                    myCommand.Connection = myConnection;
                    // Items with type 1 and dirType 1 keep the lastModified value they already
                    // carry, and createMediaItemsSQL starts such items at 1 January 1900. Every
                    // other item is stamped with the current time on each update.
                    if (mi.type == 1 && mi.dirType == 1)
                    {
                        myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = mi.lastModified;
                    }
                    else
                    {
                        myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;
                    }
                    // Every text field follows the same rule: null and empty both become an empty
                    // string, so this method never writes a database NULL into these columns.
                    if (mi.name == null || mi.name == "")
                        myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = "";
                    else
                        myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = mi.name;
                    if (mi.subtype == null || mi.subtype == "")
                        myCommand.Parameters.Add("@subtype", SqlDbType.NVarChar, 255).Value = "";
                    else
                        myCommand.Parameters.Add("@subtype", SqlDbType.NVarChar, 255).Value = mi.subtype;
                    if (mi.title == null || mi.title == "")
                        myCommand.Parameters.Add("@title", SqlDbType.NVarChar, 255).Value = "";
                    else
                        myCommand.Parameters.Add("@title", SqlDbType.NVarChar, 255).Value = mi.title;
                    if (mi.description == null || mi.description == "")
                        myCommand.Parameters.Add("@description", SqlDbType.NVarChar, 255).Value = "";
                    else
                        myCommand.Parameters.Add("@description", SqlDbType.NVarChar, 255).Value = mi.description;
                    // paramSEI, condSEI and descriptionRTF are sized from their own length instead
                    // of a fixed 255: the length plus one, doubled. For a 10-character value the
                    // parameter size is (10 + 1) * 2 = 22. An empty or null value falls back to an
                    // empty string with size 255.
                    if (mi.paramSEI == null || mi.paramSEI == "")
                        myCommand.Parameters.Add("@paramSEI", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int size = mi.paramSEI.Length;
                        ++size;
                        // The multiplication is done in int and then widened to long; the cast
                        // back to int is what this Parameters.Add overload takes.
                        long size2 = size * 2;
                        myCommand.Parameters.Add("@paramSEI", SqlDbType.NVarChar, (int)size2).Value = mi.paramSEI;
                    }
                    if (mi.condSEI == null || mi.condSEI == "")
                        myCommand.Parameters.Add("@condSEI", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int size = mi.condSEI.Length;
                        ++size;
                        long size2 = size * 2;
                        myCommand.Parameters.Add("@condSEI", SqlDbType.NVarChar, (int)size2).Value = mi.condSEI;
                    }
                    if (mi.descriptionRTF == null || mi.descriptionRTF == "")
                        myCommand.Parameters.Add("@descriptionRTF", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int size = mi.descriptionRTF.Length;
                        ++size;
                        long size2 = size * 2;
                        myCommand.Parameters.Add("@descriptionRTF", SqlDbType.NVarChar, (int)size2).Value = mi.descriptionRTF;
                    }
                    if (mi.realName == null || mi.realName == "")
                        myCommand.Parameters.Add("@realName", SqlDbType.NVarChar, 255).Value = "";
                    else
                        myCommand.Parameters.Add("@realName", SqlDbType.NVarChar, 255).Value = mi.realName;

                    // These three are bound as Text rather than NVarChar, and only when newMode is
                    // non-zero, because only the second statement refers to them.
                    if(newMode != 0)
                    {
                        if (mi.canvaId == null || mi.canvaId == "")
                            myCommand.Parameters.Add("@canvaId", SqlDbType.Text).Value = "";
                        else
                            myCommand.Parameters.Add("@canvaId", SqlDbType.Text).Value = mi.canvaId;
                        if (mi.lastModifiedBy == null || mi.lastModifiedBy == "")
                            myCommand.Parameters.Add("@lastModifiedBy", SqlDbType.Text).Value = "";
                        else
                            myCommand.Parameters.Add("@lastModifiedBy", SqlDbType.Text).Value = mi.lastModifiedBy;
                        if (mi.Param6 == null || mi.Param6 == "")
                            myCommand.Parameters.Add("@Param6", SqlDbType.Text).Value = "";
                        else
                            myCommand.Parameters.Add("@Param6", SqlDbType.Text).Value = mi.Param6;
                    }
                    // The affected row count is not checked, so a compteur that matches no row
                    // updates nothing and still produces a log entry when idUser is non-zero.
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    // An idUser of 0 skips logging, the same convention MediaItemsDelete1SQL uses.
                    // The entry goes through logsInsertSQL on the same still-open connection after
                    // the update has run, so a failure there leaves the update in place and is
                    // reported by the catch block.
                    if (idUser != 0)
                    {
                        logs l = new logs();
                        l.dt = DateTime.Now;
                        l.idElt = mi.compteur;
                        l.idUser = idUser;
                        l.type = (int)logType.UpdateElement;
                        l.Param1 = "update: " + mi.Name;
                        logsInsertSQL(myConnection, l);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // The message is kept in the shared error field, which any later failure in
                // another method of this class overwrites.
                error = ex.Message;
                TELREVEX.AjouteDebug("updateModifsMediaItems error: " + error);
            }
            finally
            {
                // Runs on success and failure alike; the state test closes only a connection that
                // actually reached the open state.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            // Timing is traced after the finally block, so it also covers calls that ended in a
            // caught exception; for example, start 1000 and end 1250 report 250 ms.
            if (TELREVEX.traceDuration)
            {
                int tickB = (Environment.TickCount & Int32.MaxValue) - tick;
                TELREVEX.AjouteDebug("updateModifsMediaItems: duration of SQL: " + tickB.ToString() + "ms");
            }
        }

        /// <summary>
        /// Used to backup a log line
        /// </summary>
        public void sauveLogsSQL(logs log, int idUser)
        {
            // Opens a dedicated connection only to hand it to logsInsertSQL, for callers that hold
            // no open connection; any exception is caught into the error field and traced.
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    logsInsertSQL(myConnection, log);
                }
            }
            catch (System.Exception ex)
            {
                error = ex.Message;
                TELREVEX.AjouteDebug("sauveLogsSQL error: " + error);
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
        /// Used to delete log lines from userID
        /// </summary>
        public void deleteLogsSQL(int userID)
        {
            // Deletes log rows and returns no count; errors end up in the error field and the
            // debug trace instead of being thrown.
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    string theQuery;
                    // userID 0 empties the whole logs table, while any other value, for example 7,
                    // removes only the rows whose idUser is 7.
                    if (userID == 0)
                        theQuery = @"DELETE FROM logs;";
                    else
                        theQuery = @"DELETE FROM logs WHERE (logs.idUser=" + userID.ToString() + ");";
                    SqlCommand myCommand = new SqlCommand(theQuery);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                error = ex.Message;
                TELREVEX.AjouteDebug("deleteLogsSQL error: " + error);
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
        /// Deletes one item and everything tied to it on a connection the caller has already
        /// opened; it never opens, closes or catches, so exceptions reach the caller. When dirType
        /// is 1 it first deletes, depth-first, every item whose level equals id, so children are
        /// gone before their parent. The statements run without a transaction: if one throws, rows
        /// deleted before it stay deleted.
        /// </summary>
        public void MediaItemsDelete1SQL(ref SqlConnection myConnection, int id, int dirType, int idUser,string name)
        {
            if (dirType == 1)
            {
                // Column 0 of the SELECT * result is read as the child's compteur, so this relies
                // on compteur being the first column of MediaItems.
                string theQuery = @"SELECT * FROM MediaItems WHERE ((MediaItems.level)=" + id.ToString() + @");";
                SqlCommand myCommand = new SqlCommand(theQuery);
                myCommand.Connection = myConnection;
                SqlDataReader myReader;
                myReader = myCommand.ExecuteReader();
                // Child ids are collected and the reader is closed before any recursive call,
                // because a SqlConnection cannot run another command while a data reader is open
                // on it unless multiple active result sets are enabled.
                List<int> ids = new List<int>();
                while (myReader.Read())
                {
                    int compteur = 0;
                    if (!myReader.IsDBNull(0))
                        compteur = myReader.GetInt32(0);
                    // A compteur of 0 is skipped: recursing with id 0 would select every item at
                    // level 0, which is where createRootDirectorySQL places root directories.
                    if (compteur != 0)
                        ids.Add(compteur);
                }
                myReader.Close();
                myReader.Dispose();
                for (int i = 0; i < ids.Count; i++)
                {
                    // Recursive calls pass dirType 1, so every child is also searched for its own
                    // children whatever its real dirType. They also pass idUser 0 and an empty
                    // name, so only the top-level deletion is logged. For example, deleting folder
                    // 5 that holds item 8, which holds item 9, removes 9, then 8, then 5, and
                    // writes one log entry.
                    MediaItemsDelete1SQL(ref myConnection, ids[i], dirType, 0,"");
                }
            }
            // From here each table linked to the id is cleared by key: emergency times, the
            // MediaItems row itself, the four Rens tables, schedule entries, validation rows and
            // both keyword link tables.
            string theQuery3 = @"DELETE FROM EmergencyTimes WHERE (((EmergencyTimes.databaseID)=" + id.ToString() + @"));";
            SqlCommand myCommand3 = new SqlCommand(theQuery3);
            myCommand3.Connection = myConnection;
            myCommand3.ExecuteNonQuery();
            myCommand3.Dispose();

            string theQuery1 = @"DELETE FROM MediaItems WHERE (((MediaItems.compteur)=" + id.ToString() + @"));";
            SqlCommand myCommand1 = new SqlCommand(theQuery1);
            myCommand1.Connection = myConnection;
            myCommand1.ExecuteNonQuery();
            myCommand1.Dispose();

            string theQuery2 = @"DELETE FROM RensDate WHERE (((RensDate.numId)=" + id.ToString() + @"));";
            SqlCommand myCommand2 = new SqlCommand(theQuery2);
            myCommand2.Connection = myConnection;
            myCommand2.ExecuteNonQuery();
            myCommand2.Dispose();

            string theQuery21 = @"DELETE FROM RensNum WHERE (((RensNum.numId)=" + id.ToString() + @"));";
            SqlCommand myCommand21 = new SqlCommand(theQuery21);
            myCommand21.Connection = myConnection;
            myCommand21.ExecuteNonQuery();
            myCommand21.Dispose();

            string theQuery22 = @"DELETE FROM RensString WHERE (((RensString.numId)=" + id.ToString() + @"));";
            SqlCommand myCommand22 = new SqlCommand(theQuery22);
            myCommand22.Connection = myConnection;
            myCommand22.ExecuteNonQuery();
            myCommand22.Dispose();

            string theQuery23 = @"DELETE FROM RensMemo WHERE (((RensMemo.numId)=" + id.ToString() + @"));";
            SqlCommand myCommand23 = new SqlCommand(theQuery23);
            myCommand23.Connection = myConnection;
            myCommand23.ExecuteNonQuery();
            myCommand23.Dispose();


            string theQuery4 = @"DELETE FROM ScheduleElementItems WHERE ((ScheduleElementItems.MediaItemID)=" + id.ToString() + @");";
            SqlCommand myCommand4 = new SqlCommand(theQuery4);
            myCommand4.Connection = myConnection;
            myCommand4.ExecuteNonQuery();
            myCommand4.Dispose();

            string theQuery5 = @"DELETE FROM databaseValidation WHERE ((databaseValidation.databaseId)=" + id.ToString() + @");";
            SqlCommand myCommand5 = new SqlCommand(theQuery5);
            myCommand5.Connection = myConnection;
            myCommand5.ExecuteNonQuery();
            myCommand5.Dispose();

            //current keywords
            string theQuery7 = @"DELETE FROM masterDBKeywords WHERE ((masterDBKeywords.databaseID)=" + id.ToString() + @");";
            SqlCommand myCommand7 = new SqlCommand(theQuery7);
            myCommand7.Connection = myConnection;
            myCommand7.ExecuteNonQuery();
            myCommand7.Dispose();

            //old keywords links
            string theQuery6 = @"DELETE FROM MediasDatabases WHERE ((MediasDatabases.databaseId)=" + id.ToString() + @");";
            SqlCommand myCommand6 = new SqlCommand(theQuery6);
            myCommand6.Connection = myConnection;
            myCommand6.ExecuteNonQuery();
            myCommand6.Dispose();
            // The log entry carries idElt 0, so the caller-supplied name is what identifies the
            // deleted element.
            if (idUser != 0)
            {
                logs l = new logs();
                l.dt = DateTime.Now;
                l.idElt = 0;
                l.idUser = idUser;
                l.type = (int)logType.DeleteElement;
                l.Param1 = name;
                logsInsertSQL(myConnection, l);
            }
        }


        /// <summary>
        /// deletes the Mediaitems which correspond to the ID and dirType given
        /// </summary>
        /// <param name="id">The id of the MediaItem that has to be deleted</param>
        /// <param name="dirType">the dirType of the MediaItem</param>

        public void MediaItemsDeleteSQL(int id, int dirType, int idUser, string name)
        {
            // Public entry point for deletion. It opens its own connection, runs the recursive
            // MediaItemsDelete1SQL on it, and turns any exception into the error field and a debug
            // line instead of a throw. Because the delete steps are not transactional, a caught
            // failure can leave an item and its children partly deleted.
            SqlConnection myConnection = null;
            int tick = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    // The same open connection is handed down by ref and reused by every nested
                    // call of MediaItemsDelete1SQL.
                    MediaItemsDelete1SQL(ref myConnection, id, dirType, idUser,name);
                }
            }
            catch (System.Exception ex)
            {
                error = ex.Message;
                TELREVEX.AjouteDebug("MediaItemsDeleteCE error=" + error.ToString());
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
                int tickB = (Environment.TickCount & Int32.MaxValue) - tick;
                TELREVEX.AjouteDebug("MediaItemsDelete: duration of SQL: " + tickB.ToString() + "ms");
            }
        }





        /// <summary>
        /// createRootDirectorySQL creates a root directory in the database and returns it (with compteur setted)
        /// </summary>
        public MediaItems createRootDirectorySQL(string dirName, string name, int company_ID)
        {
            // Creates a top-level directory row with level 0, type 1, dirType 2 and the given
            // company_ID. dirName becomes the name column and the name argument becomes the title.
            // If anything throws, the item is still returned, with compteur as a freshly
            // constructed MediaItems holds it.
            MediaItems mi = new MediaItems();
            SqlConnection myConnection = null;
            int tick = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlConnection(myConnectionString);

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

                    // sizex, sizey and subtype are not assigned here, so the insert takes whatever
                    // a newly constructed MediaItems holds for them.
                    string theQuery = @"INSERT INTO MediaItems([type],[level],[name],[dirType],[title],[subtype],[sizex],[sizey],[lastModified],[created],[company_ID],[Duration]) VALUES (";
                    theQuery += "'" + mi.type.ToString() + "',";
                    theQuery += "'" + mi.level.ToString() + "',";
                    theQuery += "@name,";
                    theQuery += "'" + mi.dirType.ToString() + "',";
                    theQuery += "@title,";
                    theQuery += "@subtype,";
                    theQuery += "'" + mi.sizex.ToString() + "',";
                    theQuery += "'" + mi.sizey.ToString() + "',";
                    theQuery += "@maDate,";
                    theQuery += "@maDate1,";
                    theQuery += "'" + mi.company_ID.ToString() + "',";
                    theQuery += "'" + mi.duration.ToString() + "');";
                    SqlCommand myCommand = new SqlCommand(theQuery);
                    //maDate
                    myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = mi.lastModified;
                    myCommand.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = mi.lastModified;
                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = mi.name;

                    myCommand.Parameters.Add("@title", SqlDbType.NVarChar, 255).Value = mi.title;
                    myCommand.Parameters.Add("@subtype", SqlDbType.NVarChar, 255).Value = mi.subtype;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    // SELECT @@IDENTITY on the same command and connection returns the last
                    // identity value generated in this session, taken as the new row's compteur.
                    // It has to run before the finally block closes the connection.
                    theQuery = "Select @@Identity";
                    myCommand.CommandText = theQuery;
                    // Convert.ToInt32 turns the decimal value that @@IDENTITY yields into the int
                    // stored in compteur.
                    mi.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                    myCommand.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                error = ex.Message;
                TELREVEX.AjouteDebug("createRootDirectoryC error=" + error.ToString());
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
                int tickB = (Environment.TickCount & Int32.MaxValue) - tick;
                TELREVEX.AjouteDebug("createMediaItems: duration of SQL: " + tickB.ToString() + "ms");
            }
            return mi;
        }


        /// <summary>
        /// createMediaItemsSQL creates an element  in the database and returns an element
        /// </summary>
        public MediaItems createMediaItemsSQL(int level, int type, int dirType, int company_ID, string name, string filename, int duration, int encoded, string user = "")
        {
            // Inserts a new item of any kind and returns it with compteur filled from the
            // generated identity; filename goes to the name column and name to the title. Errors
            // are caught and the item is returned anyway, so getting an item back does not by
            // itself show that the row was written.
            MediaItems mi = new MediaItems();
            SqlConnection myConnection = null;
            int tick = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    mi.level = level;
                    mi.type = type;
                    mi.dirType = dirType;
                    mi.company_ID = company_ID;
                    mi.name = filename;
                    mi.title = name;
                    // Type 1 with dirType 1 starts at 1 January 1900, and
                    // updateModifsMediaItemsSQL keeps that date for such items instead of stamping
                    // the current time. All other items start at the current time.
                    if (mi.type == 1 && mi.dirType == 1)
                        mi.lastModified = new DateTime(1900, 1, 1);
                    else
                        mi.lastModified = DateTime.Now;
                    // created is set on the returned object only; the created column receives
                    // @maDate1 below.
                    mi.created = DateTime.Now;
                    mi.createdBy = user;
                    mi.duration = duration;
                    mi.encoded = encoded;
                    string theQuery = @"INSERT INTO MediaItems([type],[level],[name],[dirType],[title],[subtype],[sizex],[sizey],[lastModified],[created],[createdBy],[company_ID],[Duration],[encoded]) VALUES (";
                    theQuery += "'" + mi.type.ToString() + "',";
                    theQuery += "'" + mi.level.ToString() + "',";
                    theQuery += "@name,";
                    theQuery += "'" + mi.dirType.ToString() + "',";
                    theQuery += "@title,";
                    theQuery += "@subtype,";
                    theQuery += "'" + mi.sizex.ToString() + "',";
                    theQuery += "'" + mi.sizey.ToString() + "',";
                    theQuery += "@maDate,";
                    theQuery += "@maDate1,";
                    theQuery += "@createdBy,";
                    theQuery += "'" + mi.company_ID.ToString() + "',";
                    theQuery += "'" + mi.duration.ToString() + "',";
                    theQuery += "'" + mi.encoded.ToString() + "');";
                    // subtype is set to an empty string after the query text is built but before
                    // the parameter is bound, which is the point where its value is read.
                    if (mi.subtype == null)
                        mi.subtype = "";
                    SqlCommand myCommand = new SqlCommand(theQuery);
                    //maDate
                    myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = mi.lastModified;
                    // Like @maDate, @maDate1 takes mi.lastModified.
                    myCommand.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = mi.lastModified;
                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = mi.name;

                    myCommand.Parameters.Add("@title", SqlDbType.NVarChar, 255).Value = mi.title;
                    myCommand.Parameters.Add("@subtype", SqlDbType.NVarChar, 255).Value = mi.subtype;

                    myCommand.Parameters.Add("@createdBy", SqlDbType.NVarChar, 255).Value = mi.createdBy;

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    theQuery = "Select @@Identity";
                    myCommand.CommandText = theQuery;
                    mi.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                    myCommand.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                error = ex.Message;
                TELREVEX.AjouteDebug("createMediaItemsCE error=" + error.ToString());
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
                int tickB = (Environment.TickCount & Int32.MaxValue) - tick;
                TELREVEX.AjouteDebug("createMediaItems: duration of SQL: " + tickB.ToString() + "ms");
            }
            return mi;
        }

        /// <summary>
        /// updateLastModifiedDate.
        /// </summary>
        public void updateLastModifiedDate(List<MediaItems> cam)
        {
            // A null or empty list is traced and ignored before any connection is opened.
            if (cam == null || cam.Count <= 0)
            {
                TELREVEX.AjouteDebug("updateLastModifiedDate return null");
                return;
            }
            SqlConnection myConnection = null;
            string theQuery = "";
            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    // The time is read once, so every item in the list receives exactly the same
                    // lastModified value.
                    DateTime dt = DateTime.Now;
                    // Runs one UPDATE per item on the shared connection. If one throws, the loop
                    // stops: earlier items keep the new date and later ones are untouched.
                    // theQuery then holds the failing statement, which the catch block includes in
                    // the trace.
                    for (int i = 0; i < cam.Count; i++)
                    {
                        theQuery = @"UPDATE MediaItems SET [lastModified]=@maDate WHERE ((MediaItems.[compteur])=" + cam[i].compteur.ToString() + ");";
                        SqlCommand myCommand = new SqlCommand(theQuery);
                        myCommand.Connection = myConnection;
                        myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = dt;
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                    }

                }
            }
            catch (System.Exception ex)
            {
                TELREVEX.AjouteDebug("updateLastModifiedDate error for " + theQuery + " error:" + ex.Message);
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
        /// sets the duration of an element.
        /// </summary>
        public void setMediaItemsDurationSQL(int numID, int duration)
        {
            // Writes only the Duration column of the row whose compteur is numID, with the value
            // placed in the statement text as a quoted literal. Unlike most methods here, a
            // failure is only traced together with the query, and the error field is left
            // unchanged.
            SqlConnection myConnection = null;
            // Declared outside the try so the catch block can trace the statement, or an empty
            // string if the failure came before it was built.
            string theQuery = "";
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                
                if (myConnection != null)
                {
                    myConnection.Open();
                    theQuery = @"UPDATE MediaItems SET MediaItems.[Duration]='" + duration.ToString() + "' WHERE ((MediaItems.[compteur])=" + numID.ToString() + ");";
                    SqlCommand myCommand = new SqlCommand(theQuery);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                TELREVEX.AjouteDebug("error for " + theQuery + " error:" + ex.Message);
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
	/// Returns the list of user profiles ordered by name
	/// </summary>
        public List<TELREVEXUserProfilePersonalise> getTELREVEXUserProfilePersonaliseListSQL()
        {

            // Reads all rows of userProfiles ordered by profileName, through
            // myConnectionStringRead instead of myConnectionString. The list is never null: on
            // failure it holds whatever rows were read before the exception, possibly none.
            List<TELREVEXUserProfilePersonalise> sl = new List<TELREVEXUserProfilePersonalise>();
            SqlConnection myConnection = null;
            int tick = Environment.TickCount & Int32.MaxValue;
            
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string theQuery = @"SELECT * FROM userProfiles ORDER BY userProfiles.profileName;";
                    SqlCommand myCommand = new SqlCommand(theQuery);
                    myCommand.Connection = myConnection;
                    SqlDataReader myReader;
                    myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        TELREVEXUserProfilePersonalise t = new TELREVEXUserProfilePersonalise();
                        // Columns are read by position 0, 1 and 2 of SELECT *, so the table must
                        // list compteur, profile and profileName in that order. A NULL column
                        // leaves the object's default value.
                        if (!myReader.IsDBNull(0))
                            t.Compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1))
                            t.Profile = myReader.GetString(1);
                        if (!myReader.IsDBNull(2))
                            t.ProfileName = myReader.GetString(2);
                        sl.Add(t);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }

            }
            catch (System.Exception ex)
            {
                error = ex.Message;
                TELREVEX.AjouteDebug("getTELREVEXUserProfilePersonaliseListCE error=" + error);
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
                int tickB = (Environment.TickCount & Int32.MaxValue) - tick;
                TELREVEX.AjouteDebug("getScheduleLevelsList: duration of SQL: " + tickB.ToString() + "ms");
            }

            return sl;
        }

        /// <summary>
        /// modifies the element in the database 
        /// </summary>
        public void TELREVEXUserProfilePersonaliseUpdateProfileSQL(TELREVEXUserProfilePersonalise sl)
        {
            // Rewrites profile and profileName of the userProfiles row whose compteur equals the
            // given Compteur; exceptions are caught into the error field.
            SqlConnection myConnection = null;
            int tick = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    string theQuery = @"UPDATE userProfiles SET userProfiles.[profile]=@profile,userProfiles.[profileName]=@profileName" +
                        " WHERE ((userProfiles.compteur)=" + sl.Compteur.ToString() + ");";
                    
                    SqlCommand myCommand = new SqlCommand(theQuery);
                    // Uses the same sizing as updateModifsMediaItemsSQL: empty or null gives an
                    // empty string of size 255, otherwise (length + 1) * 2, for example 40 for a
                    // 19-character value.
                    if (sl.Profile == null || sl.Profile == "")
                        myCommand.Parameters.Add("@profile", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int size = sl.Profile.Length;
                        ++size;
                        long size2 = size * 2;
                        myCommand.Parameters.Add("@profile", SqlDbType.NVarChar, (int)size2).Value = sl.Profile;
                    }

                    if (sl.ProfileName == null || sl.ProfileName == "")
                        myCommand.Parameters.Add("@profileName", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int size = sl.ProfileName.Length;
                        ++size;
                        long size2 = size * 2;
                        myCommand.Parameters.Add("@profileName", SqlDbType.NVarChar, (int)size2).Value = sl.ProfileName;
                    }

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                }

            }
            catch (System.Exception ex)
            {
                error = ex.Message;
                TELREVEX.AjouteDebug("TELREVEXUserProfilePersonaliseUpdateProfileCE error=" + error);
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
                int tickB = (Environment.TickCount & Int32.MaxValue) - tick;
                TELREVEX.AjouteDebug("ScheduleLevelsUpdate: duration of SQL: " + tickB.ToString() + "ms");
            }
        }

        /// <summary>
        /// creates a user profile in the database and returns its id
        /// </summary>
        public int TELREVEXUserProfilePersonaliseAddProfileSQL(string profile, string profileName)
        {
            // Inserts a userProfiles row and returns its generated compteur. The result stays 0
            // whenever an exception is caught, even one raised after the insert itself succeeded.
            // So 0 signals failure to the caller but does not prove that no row was written.
            SqlConnection myConnection = null;
            int compteur = 0;
            int tick = Environment.TickCount & Int32.MaxValue;
            
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string theQuery = @"INSERT INTO userProfiles([profile],[profileName]) VALUES (";
                    theQuery += "@profile,";
                    theQuery += "@profileName);";
                    SqlCommand myCommand = new SqlCommand(theQuery);
                    if (profile == null || profile == "")
                        myCommand.Parameters.Add("@profile", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int size = profile.Length;
                        ++size;
                        long size2 = size * 2;
                        myCommand.Parameters.Add("@profile", SqlDbType.NVarChar, (int)size2).Value = profile;
                    }

                    if (profileName == null || profileName == "")
                        myCommand.Parameters.Add("@profileName", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int size = profileName.Length;
                        ++size;
                        long size2 = size * 2;
                        myCommand.Parameters.Add("@profileName", SqlDbType.NVarChar, (int)size2).Value = profileName;
                    }

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    // The same command object is reused for SELECT @@IDENTITY on the same
                    // connection, so the identity read belongs to the insert just executed in this
                    // session.
                    theQuery = "Select @@Identity";
                    myCommand.CommandText = theQuery;
                    compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                    myCommand.Dispose();
                }

            }
            catch (System.Exception ex)
            {
                error = ex.Message;
                TELREVEX.AjouteDebug("TELREVEXUserProfilePersonaliseAddProfileCE error=" + error);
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
                int tickB = (Environment.TickCount & Int32.MaxValue) - tick;
                TELREVEX.AjouteDebug("ScheduleLevelsAddSubLevel: duration of SQL: " + tickB.ToString() + "ms");
            }
            return compteur;
        }

        /// <summary>
        /// deletes the user profile with the given id
        /// </summary>
        public void TELREVEXUserProfilePersonaliseDeleteSQL(int id)
        {
            // Deletes one userProfiles row by compteur; an id that matches nothing deletes nothing
            // and raises no error.
            SqlConnection myConnection = null;
            int tick = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string theQuery1 = @"DELETE FROM userProfiles WHERE (((userProfiles.compteur)=" + id.ToString() + @"));";
                    SqlCommand myCommand1 = new SqlCommand(theQuery1);
                    myCommand1.Connection = myConnection;
                    myCommand1.ExecuteNonQuery();
                    myCommand1.Dispose();
                }

            }
            catch (System.Exception ex)
            {
                error = ex.Message;
                TELREVEX.AjouteDebug("TELREVEXUserProfilePersonaliseDeleteCE error=" + error);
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
                int tickB = (Environment.TickCount & Int32.MaxValue) - tick;
                TELREVEX.AjouteDebug("TELREVEXUserProfilePersonaliseDelete: duration of SQL: " + tickB.ToString() + "ms");
            }
        }

        /// <summary>
        /// Lists all rows of Serveurs ordered by Company through the read connection string. Seven
        /// columns are read by position 0 to 6: compteur and Problem as int, and Company, key1,
        /// key2, URL and LastConnexion as strings. GetString throws if a column holds another type,
        /// which ends the loop and returns the rows read so far.
        /// </summary>
        public List<SLicense> getSLicenseListSQL()
        {

            List<SLicense> sl = new List<SLicense>();
            SqlConnection myConnection = null;
            int tick = Environment.TickCount & Int32.MaxValue;
            
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string theQuery = @"SELECT * FROM Serveurs ORDER BY Serveurs.Company;";
                    SqlCommand myCommand = new SqlCommand(theQuery);
                    myCommand.Connection = myConnection;
                    SqlDataReader myReader;
                    myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        SLicense t = new SLicense();
                        if (!myReader.IsDBNull(0))
                            t.compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1))
                            t.Company = myReader.GetString(1);
                        if (!myReader.IsDBNull(2))
                            t.key1 = myReader.GetString(2);
                        if (!myReader.IsDBNull(3))
                            t.key2 = myReader.GetString(3);
                        if (!myReader.IsDBNull(4))
                            t.URL = myReader.GetString(4);
                        if (!myReader.IsDBNull(5))
                            t.LastConnexion = myReader.GetString(5);
                        if (!myReader.IsDBNull(6))
                            t.Problem = myReader.GetInt32(6);
                        sl.Add(t);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }

            }
            catch (System.Exception ex)
            {
                error = ex.Message;
                TELREVEX.AjouteDebug("getSLicenseListCE error=" + error);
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
                int tickB = (Environment.TickCount & Int32.MaxValue) - tick;
                TELREVEX.AjouteDebug("getScheduleLevelsList: duration of SQL: " + tickB.ToString() + "ms");
            }

            return sl;
        }

    }
}
