/*
 * Reads and writes rows of the MediaItems, logs and userProfiles tables through ADO.NET SqlClient.
 * Each method that opens its own connection creates a fresh SqlConnection and closes and disposes
 * it in finally. Those methods catch every exception and pass the message to AjouteDebugSQL, and
 * most also store it in the error field, so callers learn of failures only through that state or
 * through returned objects. Updating or deleting a media item appends a logs row through
 * logsInsertSQL on the same open connection. Deletion runs through MediaItemsDelete1SQL, which
 * needs an already open connection and works down through directory children. getNameForSearch
 * derives the nameForSearch column written by both the insert and update paths.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Data.Common;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Writes the editable fields of mi back to the row whose compteur equals mi.compteur and
        /// resets flag to false. newMode 0 updates the base column set; any other value also writes
        /// canvaId, lastModifiedBy and Param6. When idUser is non-zero a log row is added after the
        /// update on the same connection. Failures are caught, stored in error and sent to
        /// AjouteDebugSQL, not rethrown.
        /// </summary>
        public void updateModifsMediaItemsSQL(MediaItems mi, int idUser, int newMode = 0)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    // subtype, title, description and realName are passed through valideLongueur
                    // with 255 and reassigned into mi before any parameter is built from them.
                    mi.subtype = valideLongueur(mi.subtype, 255);
                    mi.title = valideLongueur(mi.title, 255);
                    mi.description = valideLongueur(mi.description, 255);
                    mi.realName = valideLongueur(mi.realName, 255);

                    string req = "";

                    // Both statements share the same SET list and the WHERE on compteur. The else
                    // branch adds three columns whose parameters are only added further down when
                    // newMode is non-zero, so the two checks on newMode must stay in step.
                    if (newMode == 0)
                    {
                        // duration, sizex, sizey and _typeIDRens are inlined as quoted ToString
                        // text rather than passed as parameters; only the text and date columns
                        // use parameters.
                        req = "UPDATE MediaItems SET [lastModified]=@maDate,name=@name,nameForSearch=@nameForSearch,subtype=@subtype,title=@title,description=@description,paramSEI=@paramSEI,condSEI=@condSEI,descriptionRTF=@descriptionRTF," +
                               "[flag]='false'," +
                               "[Duration]='" + mi.duration.ToString() + "'," +
                               "[sizex]='" + mi.sizex.ToString() + "'," +
                               "[sizey]='" + mi.sizey.ToString() + "'," +
                               "[typeIDRens]='" + mi._typeIDRens.ToString() + "'," +
                               "realName=@realName" +
                               " WHERE ((MediaItems.[compteur])=" + mi.compteur.ToString() + ");";
                    }
                    else
                    {
                        req = "UPDATE MediaItems SET [lastModified]=@maDate,name=@name,nameForSearch=@nameForSearch,subtype=@subtype,title=@title,description=@description,paramSEI=@paramSEI,condSEI=@condSEI,descriptionRTF=@descriptionRTF," +
                               "[flag]='false'," +
                               "[Duration]='" + mi.duration.ToString() + "'," +
                               "[sizex]='" + mi.sizex.ToString() + "'," +
                               "[sizey]='" + mi.sizey.ToString() + "'," +
                               "[typeIDRens]='" + mi._typeIDRens.ToString() + "'," +
                               "realName=@realName," +
                               "canvaId=@canvaId," +
                               "lastModifiedBy=@lastModifiedBy," +
                               "Param6=@Param6" +
                               " WHERE ((MediaItems.[compteur])=" + mi.compteur.ToString() + ");";
                    }

                    SqlCommand myCommand2 = new SqlCommand(req);
                    myCommand2.Connection = myConnection;

                    // For items with type 1 and dirType 1, the lastModified already held in mi is
                    // kept, matching the fixed early date createMediaItemsSQL gives such items.
                    // Every other item is stamped with the current time.
                    if (mi.type == 1 && mi.dirType == 1)
                    {
                        myCommand2.Parameters.Add("@maDate", SqlDbType.DateTime).Value = mi.lastModified;
                    }
                    else
                    {
                        myCommand2.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;
                    }

                    //nom
                    if (mi.name == null || mi.name == "")
                        myCommand2.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = "";
                    else
                        myCommand2.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = mi.name;

                    //nameForSearch
                    string nameForSearch = getNameForSearch(mi.name, mi.title);
                    // getNameForSearch returns null for a null name, so this check maps both null
                    // and empty to an empty string.
                    if (nameForSearch == null || nameForSearch == "")
                        myCommand2.Parameters.Add("@nameForSearch", SqlDbType.NVarChar, 255).Value = "";
                    else
                        myCommand2.Parameters.Add("@nameForSearch", SqlDbType.NVarChar, 255).Value = nameForSearch;

                    //subtype
                    if (mi.subtype == null || mi.subtype == "")
                        myCommand2.Parameters.Add("@subtype", SqlDbType.NVarChar, 255).Value = "";
                    else
                        myCommand2.Parameters.Add("@subtype", SqlDbType.NVarChar, 255).Value = mi.subtype;

                    //titre
                    if (mi.title == null || mi.title == "")
                        myCommand2.Parameters.Add("@title", SqlDbType.NVarChar, 255).Value = "";
                    else
                        myCommand2.Parameters.Add("@title", SqlDbType.NVarChar, 255).Value = mi.title;

                    //description
                    if (mi.description == null || mi.description == "")
                        myCommand2.Parameters.Add("@description", SqlDbType.NVarChar, 255).Value = "";
                    else
                        myCommand2.Parameters.Add("@description", SqlDbType.NVarChar, 255).Value = mi.description;

                    //parameters SEI
                    if (mi.paramSEI == null || mi.paramSEI == "")
                        myCommand2.Parameters.Add("@paramSEI", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        // The size is one more than the string length, doubled. A 100-character
                        // value gives ll 101 and size 202, so the declared size always exceeds the
                        // text and the whole value is sent. condSEI and descriptionRTF below are
                        // sized the same way.
                        int ll = mi.paramSEI.Length;
                        ll += 1;
                        myCommand2.Parameters.Add("@paramSEI", SqlDbType.NVarChar, ll * 2).Value = mi.paramSEI;
                    }

                    //conditions SEI
                    if (mi.condSEI == null || mi.condSEI == "")
                        myCommand2.Parameters.Add("@condSEI", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int ll = mi.condSEI.Length;
                        ll += 1;
                        myCommand2.Parameters.Add("@condSEI", SqlDbType.NVarChar, ll * 2).Value = mi.condSEI;
                    }

                    //descriptionRTF
                    if (mi.descriptionRTF == null || mi.descriptionRTF == "")
                        myCommand2.Parameters.Add("@descriptionRTF", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int ll = mi.descriptionRTF.Length;
                        ll += 1;
                        myCommand2.Parameters.Add("@descriptionRTF", SqlDbType.NVarChar, ll * 2).Value = mi.descriptionRTF;
                    }

                    // realName
                    if (mi.realName == null || mi.realName == "")
                        myCommand2.Parameters.Add("@realName", SqlDbType.NVarChar, 255).Value = "";
                    else
                        myCommand2.Parameters.Add("@realName", SqlDbType.NVarChar, 255).Value = mi.realName;

                    // canvaId
                    if (newMode != 0)
                    {
                        // These three use SqlDbType.Text and are added only when newMode is
                        // non-zero, matching the extra columns in the second UPDATE text. Null or
                        // empty values are stored as empty strings.
                        if (mi.canvaId == null || mi.canvaId == "")
                            myCommand2.Parameters.Add("@canvaId", SqlDbType.Text).Value = "";
                        else
                            myCommand2.Parameters.Add("@canvaId", SqlDbType.Text).Value = mi.canvaId;

                        // lastModifiedBy
                        if (mi.lastModifiedBy == null || mi.lastModifiedBy == "")
                            myCommand2.Parameters.Add("@lastModifiedBy", SqlDbType.Text).Value = "";
                        else
                            myCommand2.Parameters.Add("@lastModifiedBy", SqlDbType.Text).Value = mi.lastModifiedBy;

                        // Param6
                        if (mi.Param6 == null || mi.Param6 == "")
                            myCommand2.Parameters.Add("@Param6", SqlDbType.Text).Value = "";
                        else
                            myCommand2.Parameters.Add("@Param6", SqlDbType.Text).Value = mi.Param6;
                    }

                    // If no row has this compteur, nothing changes and no exception is raised, yet
                    // the log entry below is still written when idUser is non-zero.
                    myCommand2.ExecuteNonQuery();

                    myCommand2.Dispose();

                    //LOGS
                    if (idUser != 0)
                    {
                        // The log reuses the still-open connection, so it has to run before
                        // finally closes it. idElt carries the item's compteur and Param1 is built
                        // from mi.Name.
                        logs ll = new logs();

                        ll.dt = DateTime.Now;
                        ll.idElt = mi.compteur;
                        ll.idUser = idUser;
                        ll.type = 9; // update
                        ll.Param1 = "update: " + mi.Name;

                        logsInsertSQL(myConnection, ll);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure ends here, including a failed Open, a failed UPDATE or a failed log
                // insert. The message is kept in the error field for callers to inspect.
                error = ex.Message;
                AjouteDebugSQL("updateModifsMediaItems error: " + error);
            }
            finally
            {
                // The connection is closed only when open but is always disposed, so a connection
                // whose Open threw is still released.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();

                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Writes one prepared logs object through logsInsertSQL on a connection opened just for
        /// this call. Errors are swallowed into error and the debug log.
        /// </summary>
        public void sauveLogsSQL(logs log, int idUser)
        {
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
            catch (Exception ex)
            {
                this.error = ex.Message;
                AjouteDebugSQL("sauveLogsSQL error: " + this.error);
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
        }

        /// <summary>
        /// userID 0 clears the whole logs table; any other value removes only rows whose idUser
        /// matches. For example, deleteLogsSQL(5) runs DELETE FROM logs WHERE (logs.idUser=5);.
        /// </summary>
        public void deleteLogsSQL(int userID)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    string req = "";

                    if (userID == 0)
                        req = "DELETE FROM logs;";
                    else
                        req = "DELETE FROM logs WHERE (logs.idUser=" + userID.ToString() + ");";

                    SqlCommand myCommand2 = new SqlCommand(req);
                    myCommand2.Connection = myConnection;

                    myCommand2.ExecuteNonQuery();

                    myCommand2.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;

                AjouteDebugSQL("deleteLogsSQL error: " + error);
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
        }

        /// <summary>
        /// Deletes item id and its dependent rows on a connection the caller has already opened and
        /// will close. Nothing here catches exceptions, so any failure propagates to the caller.
        /// Each DELETE runs on its own, so rows removed by statements before a failing one stay
        /// removed.
        /// </summary>
        public void MediaItemsDelete1SQL(ref SqlConnection myConnection, int id, int dirType, int idUser, string name)
        {
            // When dirType is 1, every row whose level equals id is deleted first, depth first,
            // before the item's own rows.
            if (dirType == 1)
            {
                List<int> names_List = new List<int>();

                SqlCommand mySelectCommand = new SqlCommand("SELECT * FROM MediaItems WHERE ((MediaItems.level)=" + id.ToString() + ");");
                mySelectCommand.Connection = myConnection;

                // Column 0 of MediaItems is read as the child's id. Rows with a NULL or zero value
                // there are skipped.
                SqlDataReader reader = mySelectCommand.ExecuteReader();

                while (reader.Read())
                {
                    int numID = 0;
                    if (!reader.IsDBNull(0))
                        numID = reader.GetInt32(0);

                    if (numID != 0)
                        names_List.Add(numID);
                }

                // The reader must be closed before recursing, because the recursive calls run new
                // commands on this same connection. A connection cannot run another command while
                // a reader is open unless multiple active result sets are enabled.
                reader.Close();
                reader.Dispose();

                if (names_List.Count > 0)
                {
                    // Example: deleting directory 10 that holds items 11 and 12 runs the full
                    // deletion for 11, then 12, then 10, and writes three log rows.
                    for (int i = 0; i < names_List.Count; i++)
                    {
                        // Children are deleted with the same dirType, so their own children are
                        // followed too. They are passed idUser 0 and an empty name, so each child
                        // still adds a log row carrying those values.
                        MediaItemsDelete1SQL(ref myConnection, names_List[i], dirType, 0, "");
                    }
                }
            }

            // delete in EmergencyTimes
            SqlCommand myCommand = new SqlCommand("DELETE FROM EmergencyTimes WHERE (((EmergencyTimes.databaseID)=" + id.ToString() + "));");
            myCommand.Connection = myConnection;

            // The same id is matched against a different key column in each table: databaseID
            // here, compteur in MediaItems, numId in the Rens tables, MediaItemID in
            // ScheduleElementItems, and databaseId or databaseID in the rest.
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();

            // delete in MediaItems
            SqlCommand myCommand1 = new SqlCommand("DELETE FROM MediaItems WHERE (((MediaItems.compteur)=" + id.ToString() + "));");
            myCommand1.Connection = myConnection;

            myCommand1.ExecuteNonQuery();
            myCommand1.Dispose();

            // delete in RensDate
            SqlCommand myCommand2 = new SqlCommand("DELETE FROM RensDate WHERE (((RensDate.numId)=" + id.ToString() + "));");
            myCommand2.Connection = myConnection;

            myCommand2.ExecuteNonQuery();
            myCommand2.Dispose();

            // delete in RensNum
            SqlCommand myCommand3 = new SqlCommand("DELETE FROM RensNum WHERE (((RensNum.numId)=" + id.ToString() + "));");
            myCommand3.Connection = myConnection;

            myCommand3.ExecuteNonQuery();
            myCommand3.Dispose();

            // delete in RensString
            SqlCommand myCommand4 = new SqlCommand("DELETE FROM RensString WHERE (((RensString.numId)=" + id.ToString() + "));");
            myCommand4.Connection = myConnection;

            myCommand4.ExecuteNonQuery();
            myCommand4.Dispose();

            // delete in RensMemo
            SqlCommand myCommand5 = new SqlCommand("DELETE FROM RensMemo WHERE (((RensMemo.numId)=" + id.ToString() + "));");
            myCommand5.Connection = myConnection;

            myCommand5.ExecuteNonQuery();
            myCommand5.Dispose();

            // delete in ElementItems
            SqlCommand myCommand6 = new SqlCommand("DELETE FROM ScheduleElementItems WHERE ((ScheduleElementItems.MediaItemID)=" + id.ToString() + ");");
            myCommand6.Connection = myConnection;

            myCommand6.ExecuteNonQuery();
            myCommand6.Dispose();

            // delete in databaseValidation
            SqlCommand myCommand7 = new SqlCommand("DELETE FROM databaseValidation WHERE ((databaseValidation.databaseId)=" + id.ToString() + ");");
            myCommand7.Connection = myConnection;

            myCommand7.ExecuteNonQuery();
            myCommand7.Dispose();

            // delete in masterDBKeywords
            SqlCommand myCommand8 = new SqlCommand("DELETE FROM masterDBKeywords WHERE ((masterDBKeywords.databaseID)=" + id.ToString() + ");");
            myCommand8.Connection = myConnection;

            myCommand8.ExecuteNonQuery();
            myCommand8.Dispose();

            // delete in MediasDatabases
            SqlCommand myCommand9 = new SqlCommand("DELETE FROM MediasDatabases WHERE ((MediasDatabases.databaseId)=" + id.ToString() + ");");
            myCommand9.Connection = myConnection;

            myCommand9.ExecuteNonQuery();
            myCommand9.Dispose();

            // One log row is written per deleted item, with idElt 0 and the supplied name in
            // Param1.
            logs ll = new logs();

            ll.dt = DateTime.Now;
            ll.idElt = 0;
            ll.idUser = idUser;
            ll.type = 11; // delete
            ll.Param1 = name;

            logsInsertSQL(myConnection, ll);
        }

        /// <summary>
        /// Opens a connection for one deletion and hands it to MediaItemsDelete1SQL. Exceptions
        /// thrown anywhere in the recursive delete are caught here and recorded in error.
        /// </summary>
        public void MediaItemsDeleteSQL(int id, int dirType, int idUser, string name)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    MediaItemsDelete1SQL(ref myConnection, id, dirType, idUser, name);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;

                AjouteDebugSQL("MediaItemsDeleteCE error=" + error.ToString());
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
        }

        /// <summary>
        /// Inserts a new top-level directory row for company_ID, with dirName as name and name as
        /// title, then reads its identity back into compteur. The MediaItems object is returned
        /// even on failure; in that case error holds the message and compteur keeps the value a new
        /// MediaItems starts with.
        /// </summary>
        public MediaItems createRootDirectorySQL(string dirName, string name, int company_ID)
        {
            MediaItems mi = new MediaItems();

            SqlConnection myConnection = null;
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

                    // Numbers go in as quoted literals while text and dates go in as parameters.
                    // lastModified and created both receive the same timestamp through @maDate and
                    // @maDate1.
                    string req = "INSERT INTO MediaItems([type],[level],[name],[dirType],[title],[subtype],[sizex],[sizey],[lastModified],[created],[company_ID],[Duration]) VALUES (";

                    req += "'" + mi.type.ToString() + "',";
                    req += "'" + mi.level.ToString() + "',";

                    req += "@name,";

                    req += "'" + mi.dirType.ToString() + "',";

                    req += "@title,";
                    req += "@subtype,";

                    req += "'" + mi.sizex.ToString() + "',";
                    req += "'" + mi.sizey.ToString() + "',";
                    req += "@maDate,";
                    req += "@maDate1,";

                    req += "'" + mi.company_ID.ToString() + "',";

                    req += "'" + mi.duration.ToString() + "');";

                    SqlCommand myCommand3 = new SqlCommand(req);

                    myCommand3.Parameters.Add("@maDate", SqlDbType.DateTime).Value = mi.lastModified;
                    myCommand3.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = mi.lastModified;

                    myCommand3.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = mi.name;

                    myCommand3.Parameters.Add("@title", SqlDbType.NVarChar, 255).Value = mi.title;
                    myCommand3.Parameters.Add("@subtype", SqlDbType.NVarChar, 255).Value = mi.subtype;

                    myCommand3.Connection = myConnection;
                    myCommand3.ExecuteNonQuery();

                    // The same command object is reused with new text. Select @@Identity on this
                    // connection returns the last identity value produced in its session, which is
                    // read as the new row's compteur.
                    req = "Select @@Identity";

                    myCommand3.CommandText = req;

                    // ExecuteScalar yields @@Identity as a decimal, which Convert.ToInt32 turns
                    // into the int key.
                    mi.compteur = Convert.ToInt32(myCommand3.ExecuteScalar());

                    myCommand3.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;

                AjouteDebugSQL("createRootDirectoryC error=" + error.ToString());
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
            return mi;
        }

        /// <summary>
        /// Builds the searchable form of a name. Null stays null and empty stays empty. Otherwise
        /// the title is used instead of the name only when the title is non-empty and the name
        /// starts with "ID"; then underscores and dots become spaces. Example: name "ID42" with
        /// title "Evening_News.v2" gives "Evening News v2", and name "clip_01.mp4" gives "clip 01
        /// mp4".
        /// </summary>
        public string getNameForSearch(string name, string title)
        {
            if (name == null)
                return null;

            if (name == "")
                return "";

            string ret = "";

            if (title != "" && title != null && name.StartsWith("ID"))
                ret = title.Replace('_', ' ');
            else
                ret = name.Replace('_', ' ');

            ret = ret.Replace('.', ' ');

            // Trimming runs after the replacements, so the spaces they create at the ends are
            // removed too: "_intro." becomes " intro " and then "intro".
            ret = ret.TrimStart();
            ret = ret.TrimEnd();

            return ret;
        }

        /// <summary>
        /// Inserts a new item under parent level with the given type, dirType, company, duration
        /// and encoded value. filename is stored as name, name as title and user as createdBy. It
        /// returns the populated object, with compteur set from the new identity. Errors are
        /// recorded in error, and the object is still returned with whatever fields were set before
        /// the failure.
        /// </summary>
        public MediaItems createMediaItemsSQL(int level, int type, int dirType, int company_ID, string name, string filename, int duration, int encoded, string user = "")
        {
            MediaItems mi = new MediaItems();

            SqlConnection myConnection = null;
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

                    // Items with type 1 and dirType 1 start with a fixed early lastModified
                    // instead of the current time. updateModifsMediaItemsSQL keeps the stored
                    // value for the same combination rather than stamping a new time.
                    if (mi.type == 1 && mi.dirType == 1)
                        mi.lastModified = new DateTime(1900, 1, 1);
                    else
                        mi.lastModified = DateTime.Now;

                    mi.created = DateTime.Now;
                    mi.createdBy = user;

                    mi.duration = duration;

                    mi.encoded = encoded;

                    string req = "INSERT INTO MediaItems([type],[level],[name],[nameForSearch],[dirType],[title],[subtype],[sizex],[sizey],[lastModified],[created],[createdBy],[company_ID],[Duration],[encoded]) VALUES (";

                    req += "'" + mi.type.ToString() + "',";
                    req += "'" + mi.level.ToString() + "',";

                    req += "@name,";
                    req += "@nameForSearch,";

                    req += "'" + mi.dirType.ToString() + "',";

                    req += "@title,";
                    req += "@subtype,";

                    req += "'" + mi.sizex.ToString() + "',";
                    req += "'" + mi.sizey.ToString() + "',";
                    req += "@maDate,";
                    req += "@maDate1,";
                    req += "@createdBy,";

                    req += "'" + mi.company_ID.ToString() + "',";

                    req += "'" + mi.duration.ToString() + "',";
                    req += "'" + mi.encoded.ToString() + "');";

                    // A null subtype is replaced by an empty string before it becomes a parameter
                    // value, because SqlClient rejects a parameter whose Value is null rather than
                    // DBNull.Value.
                    if (mi.subtype == null)
                        mi.subtype = "";

                    SqlCommand myCommand3 = new SqlCommand(req);

                    myCommand3.Parameters.Add("@maDate", SqlDbType.DateTime).Value = mi.lastModified;
                    myCommand3.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = mi.created;

                    myCommand3.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = mi.name;
                    // nameForSearch is derived from filename and the display title, so an item
                    // whose filename starts with "ID" is searchable by its title.
                    myCommand3.Parameters.Add("@nameForSearch", SqlDbType.NVarChar, 255).Value = getNameForSearch(mi.name, mi.title);

                    myCommand3.Parameters.Add("@title", SqlDbType.NVarChar, 255).Value = mi.title;
                    myCommand3.Parameters.Add("@subtype", SqlDbType.NVarChar, 255).Value = mi.subtype;
                    myCommand3.Parameters.Add("@createdBy", SqlDbType.NVarChar, 255).Value = mi.createdBy;

                    myCommand3.Connection = myConnection;
                    myCommand3.ExecuteNonQuery();

                    req = "Select @@Identity";

                    myCommand3.CommandText = req;

                    mi.compteur = Convert.ToInt32(myCommand3.ExecuteScalar());

                    myCommand3.Dispose();
                }
            }
            catch (Exception ex)
            {
                this.error = ex.Message;

                AjouteDebugSQL("createMediaItemsCE error=" + error.ToString());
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
            // Returned whether or not the insert succeeded, so a caller can tell failure only from
            // the error field and compteur.
            return mi;
        }

        /// <summary>
        /// Stamps one shared current time on every listed item, running one UPDATE per item on a
        /// single connection. A null or empty list logs a message and returns without opening a
        /// connection. If an update throws, the loop stops there: earlier items keep the new time,
        /// later ones are untouched, and the debug message includes the failing statement. The
        /// error field is not set.
        /// </summary>
        public void updateLastModifiedDate(List<MediaItems> cam)
        {
            if (cam == null || cam.Count <= 0)
            {
                AjouteDebugSQL("updateLastModifiedDate return null");
                return;
            }

            SqlConnection myConnection = null;
            string req = "";

            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    // Captured once, so every item in the batch gets an identical timestamp.
                    DateTime now = DateTime.Now;

                    for (int i = 0; i < cam.Count; i++)
                    {
                        req = "UPDATE MediaItems SET [lastModified]=@maDate WHERE ((MediaItems.[compteur])=" + cam[i].compteur.ToString() + ");";

                        SqlCommand myCommand2 = new SqlCommand(req);
                        myCommand2.Connection = myConnection;

                        myCommand2.Parameters.Add("@maDate", SqlDbType.DateTime).Value = now;

                        myCommand2.ExecuteNonQuery();

                        myCommand2.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("updateLastModifiedDate error for " + req + " error:" + ex.Message);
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
        }

        /// <summary>
        /// Sets the Duration column of row numID to duration, inlined as a quoted literal. Failures
        /// go only to the debug log together with the statement text, not to the error field.
        /// </summary>
        public void setMediaItemsDurationSQL(int numID, int duration)
        {
            SqlConnection myConnection = null;
            string req = "";

            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    req = "UPDATE MediaItems SET MediaItems.[Duration]='" + duration.ToString() + "' WHERE ((MediaItems.[compteur])=" + numID.ToString() + ");";

                    SqlCommand myCommand2 = new SqlCommand(req);
                    myCommand2.Connection = myConnection;

                    myCommand2.ExecuteNonQuery();

                    myCommand2.Dispose();
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("error for " + req + " error:" + ex.Message);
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
        }

        /// <summary>
        /// Reads every userProfiles row, ordered by profileName, through myConnectionStringRead
        /// rather than the connection string used for writes. Columns are read by position after
        /// SELECT *: 0 as Compteur, 1 as Profile and 2 as ProfileName, so the table's column order
        /// must match. NULL columns leave the object's defaults. On an error, the rows already read
        /// are still returned.
        /// </summary>
        public List<TVTUserProfilePersonalise> getTVTUserProfilePersonaliseListSQL()
        {
            List<TVTUserProfilePersonalise> profilesList = new List<TVTUserProfilePersonalise>();

            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();

                    SqlCommand myCommand = new SqlCommand("SELECT * FROM userProfiles ORDER BY userProfiles.profileName;");
                    myCommand.Connection = myConnection;

                    SqlDataReader reader = myCommand.ExecuteReader();

                    while (reader.Read())
                    {
                        TVTUserProfilePersonalise sl = new TVTUserProfilePersonalise();

                        if (!reader.IsDBNull(0))
                            sl.Compteur = reader.GetInt32(0);

                        if (!reader.IsDBNull(1))
                            sl.Profile = reader.GetString(1);

                        if (!reader.IsDBNull(2))
                            sl.ProfileName = reader.GetString(2);

                        profilesList.Add(sl);
                    }

                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;

                AjouteDebugSQL("getTVTUserProfilePersonaliseListCE error=" + error);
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

            return profilesList;
        }

        /// <summary>
        /// Rewrites profile and profileName of the userProfiles row whose compteur equals
        /// sl.Compteur. Null or empty values are written as empty strings. Non-empty values use the
        /// same sizing of length plus one, doubled, as the media item text columns, so a
        /// 40-character profile name gets size 82.
        /// </summary>
        public void TVTUserProfilePersonaliseUpdateProfileSQL(TVTUserProfilePersonalise sl)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    string req = "UPDATE userProfiles SET userProfiles.[profile]=@profile,userProfiles.[profileName]=@profileName";

                    req += " WHERE ((userProfiles.compteur)=" + sl.Compteur.ToString() + ");";

                    SqlCommand myCommand2 = new SqlCommand(req);

                    if (sl.Profile == null || sl.Profile == "")
                        myCommand2.Parameters.Add("@profile", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int ll = sl.Profile.Length;
                        ll += 1;
                        myCommand2.Parameters.Add("@profile", SqlDbType.NVarChar, ll * 2).Value = sl.Profile;
                    }

                    //profileName
                    if (sl.ProfileName == null || sl.ProfileName == "")
                        myCommand2.Parameters.Add("@profileName", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int ll = sl.ProfileName.Length;
                        ll += 1;
                        myCommand2.Parameters.Add("@profileName", SqlDbType.NVarChar, ll * 2).Value = sl.ProfileName;
                    }

                    myCommand2.Connection = myConnection;

                    myCommand2.ExecuteNonQuery();

                    myCommand2.Dispose();
                }
            }
            catch (Exception ex)
            {
                this.error = ex.Message;

                AjouteDebugSQL("TVTUserProfilePersonaliseUpdateProfileCE error=" + error);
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
        }
    }
}
