/*
 * Reads and writes SQL Server tables through ADO.NET: the MediaItems tree, the userProfiles table
 * and the Serveurs table. In the media tree a row's level column holds its parent's compteur, and
 * createRootDirectorySQL gives a top item level 0. Deletion therefore walks children before
 * parents, and recursive archiving follows the same link with a recursive query. Each public
 * method opens its own connection, mostly from myConnectionString but from myConnectionStringRead
 * for the two list reads, and closes it in finally. Exceptions are logged through AjouteDebugSQL
 * and usually stored in error rather than thrown, so callers get 0, a partial list or a partly
 * filled item. Inserts read the new key back with Select @@Identity on the same connection, and
 * deletes and archive changes also write a logs row through logsInsertSQL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Security.Principal;
using System.Data.SqlClient;
using System.Data;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Works on a connection the caller has already opened and lets exceptions propagate;
        /// MediaItemsDeleteSQL is the one that catches them. No transaction wraps the statements,
        /// so if one throws, rows deleted by earlier statements and earlier recursive calls stay
        /// deleted. The ref connection is only passed on, never reassigned.
        /// </summary>
        public void MediaItemsDelete1SQL(ref SqlConnection myConnection, int id, int dirType, int idUser, string name)
        {
            string requete;
            SqlCommand cmd;

            if (dirType==1) //c'est un directory
            {
                List<int> listChild = new List<int>();
                // Children are the rows whose level equals this id, the same parent link the
                // recursive archive query follows.
                requete = "SELECT * FROM MediaItems WHERE ((MediaItems.level)=@id);";
                cmd = new SqlCommand(requete);
                cmd.Connection = myConnection;

                cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;

                // The reader has to be fully read and closed before another command runs on this
                // connection, which is why child ids are gathered into listChild first and
                // recursion starts only after Close.
                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    int id1 = 0;
                    // Column 0 of SELECT * is taken as the child's compteur; a NULL or 0 there is
                    // skipped, so no recursive call is made for id 0.
                    if (!reader.IsDBNull(0)) id1 = reader.GetInt32(0);
                    if (id1 != 0)
                        listChild.Add(id1);
                }
                reader.Close(); reader.Dispose();
                cmd.Dispose();

                if (listChild.Count > 0)
                {
                    for (int i = 0; i < listChild.Count; i++)
                    {
                        // Each child is recursed with dirType 1 whatever its own type, so every
                        // descendant is also queried for children and a leaf simply finds none.
                        // Example: deleting folder 10 whose child 11 holds 12 removes 12, then 11,
                        // then 10, and writes three log rows, two of them with idUser 0 and an
                        // empty name.
                        MediaItemsDelete1SQL(ref myConnection, listChild[i], dirType, 0, "");
                    }
                }
            }

            // Rows in other tables that point at this item are deleted by the same @id, although
            // the key column is named differently in each (databaseID, compteur, numId,
            // MediaItemID, databaseId).
            requete = "DELETE FROM EmergencyTimes WHERE (((EmergencyTimes.databaseID)=@id));";
            cmd = new SqlCommand(requete);
            cmd.Connection = myConnection;
            cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
            cmd.ExecuteNonQuery();
            cmd.Dispose();

            // The item's own MediaItems row goes here, before the Rens, schedule, validation,
            // keyword and MediasDatabases rows; if a later delete throws, those rows remain for an
            // id that no longer exists in MediaItems.
            requete = "DELETE FROM MediaItems WHERE (((MediaItems.compteur)=@id));";
            cmd = new SqlCommand(requete);
            cmd.Connection = myConnection;
            cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
            cmd.ExecuteNonQuery();
            cmd.Dispose();

            // RensDate, RensNum, RensString and RensMemo are all keyed by numId.
            requete = "DELETE FROM RensDate WHERE (((RensDate.numId)=@id));";
            cmd = new SqlCommand(requete);
            cmd.Connection = myConnection;
            cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
            cmd.ExecuteNonQuery();
            cmd.Dispose();

            requete = "DELETE FROM RensNum WHERE (((RensNum.numId)=@id));";
            cmd = new SqlCommand(requete);
            cmd.Connection = myConnection;
            cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
            cmd.ExecuteNonQuery();
            cmd.Dispose();

            requete = "DELETE FROM RensString WHERE (((RensString.numId)=@id));";
            cmd = new SqlCommand(requete);
            cmd.Connection = myConnection;
            cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
            cmd.ExecuteNonQuery();
            cmd.Dispose();

            requete = "DELETE FROM RensMemo WHERE (((RensMemo.numId)=@id));";
            cmd = new SqlCommand(requete);
            cmd.Connection = myConnection;
            cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
            cmd.ExecuteNonQuery();
            cmd.Dispose();

            // Removes this item from every schedule element that lists it.
            requete = "DELETE FROM ScheduleElementItems WHERE ((ScheduleElementItems.MediaItemID)=@id);";
            cmd = new SqlCommand(requete);
            cmd.Connection = myConnection;
            cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
            cmd.ExecuteNonQuery();
            cmd.Dispose();

            requete = "DELETE FROM databaseValidation WHERE ((databaseValidation.databaseId)=@id);";
            cmd = new SqlCommand(requete);
            cmd.Connection = myConnection;
            cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
            cmd.ExecuteNonQuery();
            cmd.Dispose();

            requete = "DELETE FROM masterDBKeywords WHERE ((masterDBKeywords.databaseID)=@id);";
            cmd = new SqlCommand(requete);
            cmd.Connection = myConnection;
            cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
            cmd.ExecuteNonQuery();
            cmd.Dispose();

            requete = "DELETE FROM MediasDatabases WHERE ((MediasDatabases.databaseId)=@id);";
            cmd = new SqlCommand(requete);
            cmd.Connection = myConnection;
            cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
            cmd.ExecuteNonQuery();
            cmd.Dispose();

            // One log row per deleted item: idElt stays 0, so Param1 holding the caller's name is
            // the only trace of what was removed.
            logs log = new logs();
            log.dt = DateTime.Now;
            log.idElt = 0;
            log.idUser = idUser;
            log.type = (int)typeLog.deleteMedia;
            log.Param1 = name;
            logsInsertSQL(myConnection, log);
        }

        /// <summary>
        /// Wraps the recursive delete with its own connection and turns any failure into error plus
        /// a debug line, so the caller learns of failure only by inspecting error.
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
            catch (Exception e)
            {
                // error holds only the latest failure's message; the methods here overwrite it on
                // failure and never clear it on success.
                error = e.Message;
                // The debug label reads MediaItemsDeleteCE, not the method name, which matters
                // when searching the debug output.
                AjouteDebugSQL("MediaItemsDeleteCE error=" + error.ToString());
            }
            finally
            {
                if (myConnection != null)
                {
                    // Runs on success and failure alike, so every path closes and disposes the
                    // connection.
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        // Archive ou désarchive un media
        public void MediaItemsArchiveSQL(int id, bool archived, int idUser, string userEmail = "", int archiveType = 0)
        {
            // Changes only the row whose compteur is id; descendants are untouched, which is what
            // MediaItemsArchiveRecursiveSQL is for. An id with no row updates nothing but a log
            // row is still written.
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string requete = @"UPDATE MediaItems
                        SET archived = @archived,
                            archivedDate = @archivedDate,
                            archiveType = @archiveType,
                            archivedBy = @archivedBy,
                            archivedByEmail = @archivedByEmail
                        WHERE compteur = @id";

                    SqlCommand cmd = new SqlCommand(requete);
                    cmd.Connection = myConnection;
                    cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    cmd.Parameters.Add("@archived", SqlDbType.Bit).Value = archived;
                    // Archiving stamps date, user id and email, while unarchiving writes NULL into
                    // all three; archiveType is written in both cases. Example: archived false
                    // with the default archiveType gives archived 0, archiveType 0 and NULL in
                    // archivedDate, archivedBy and archivedByEmail.
                    cmd.Parameters.Add("@archivedDate", SqlDbType.DateTime).Value = archived ? (object)DateTime.Now : (object)DBNull.Value;
                    cmd.Parameters.Add("@archiveType", SqlDbType.Int).Value = archiveType;
                    cmd.Parameters.Add("@archivedBy", SqlDbType.Int).Value = archived ? (object)idUser : (object)DBNull.Value;
                    // A null email is stored as an empty string when archiving.
                    cmd.Parameters.Add("@archivedByEmail", SqlDbType.NVarChar, 255).Value = archived ? (object)(userEmail ?? "") : (object)DBNull.Value;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();

                    logs log = new logs();
                    log.dt = DateTime.Now;
                    log.idElt = id;
                    log.idUser = idUser;
                    // The log type separates archive from unarchive, idElt is the item id, and
                    // Param1 records the archiveType used.
                    log.type = archived ? (int)typeLog.archiveMedia : (int)typeLog.unarchiveMedia;
                    log.Param1 = "archiveType=" + archiveType.ToString();
                    logsInsertSQL(myConnection, log);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("MediaItemsArchiveSQL error=" + error.ToString());
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        // Archive recursif (tout le sous-arbre)
        public int MediaItemsArchiveRecursiveSQL(int id, bool archived, int idUser, string userEmail = "", int archiveType = 0)
        {
            // count stays 0 unless the UPDATE completes, so a failed open or statement returns 0
            // to the caller.
            int count = 0;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // CTE recursive pour atteindre tous les descendants
                    string requete = @"
                        WITH MediaHierarchy AS (
                            SELECT compteur, level, dirType FROM MediaItems WHERE compteur = @id
                            UNION ALL
                            SELECT mi.compteur, mi.level, mi.dirType
                            FROM MediaItems mi
                            INNER JOIN MediaHierarchy mh ON mi.level = mh.compteur
                        )
                        UPDATE MediaItems
                        SET archived = @archived,
                            archivedDate = @archivedDate,
                            archiveType = @archiveType,
                            archivedBy = @archivedBy,
                            archivedByEmail = @archivedByEmail
                        WHERE compteur IN (SELECT compteur FROM MediaHierarchy)";

                    // The CTE begins at the row whose compteur is @id and keeps adding rows whose
                    // level matches a compteur already found, so it gathers the item and all its
                    // descendants; the UPDATE then changes that whole set in one statement.
                    // dirType is selected but never filters, so files and folders alike change.
                    // SQL Server stops a recursive CTE after 100 levels by default with an error,
                    // which lands in the catch below.
                    SqlCommand cmd = new SqlCommand(requete);
                    cmd.Connection = myConnection;
                    cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    cmd.Parameters.Add("@archived", SqlDbType.Bit).Value = archived;
                    cmd.Parameters.Add("@archivedDate", SqlDbType.DateTime).Value = archived ? (object)DateTime.Now : (object)DBNull.Value;
                    cmd.Parameters.Add("@archiveType", SqlDbType.Int).Value = archiveType;
                    cmd.Parameters.Add("@archivedBy", SqlDbType.Int).Value = archived ? (object)idUser : (object)DBNull.Value;
                    cmd.Parameters.Add("@archivedByEmail", SqlDbType.NVarChar, 255).Value = archived ? (object)(userEmail ?? "") : (object)DBNull.Value;

                    // ExecuteNonQuery returns the rows the UPDATE changed, that is the item plus
                    // its descendants. Example: folder 5 with children 6 and 7, where 7 holds 8
                    // and 9, gives count 5; an unknown id gives 0.
                    count = cmd.ExecuteNonQuery();
                    cmd.Dispose();

                    logs log = new logs();
                    log.dt = DateTime.Now;
                    log.idElt = id;
                    log.idUser = idUser;
                    log.type = archived ? (int)typeLog.archiveMedia : (int)typeLog.unarchiveMedia;
                    // A single log row covers the whole subtree, e.g. Param1 "recursive
                    // archiveType=2 count=5".
                    log.Param1 = "recursive archiveType=" + archiveType.ToString() + " count=" + count.ToString();
                    logsInsertSQL(myConnection, log);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("MediaItemsArchiveRecursiveSQL error=" + error.ToString());
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return count;
        }

        /// <summary>
        /// Inserts a top-level directory row and returns it with compteur read back from the new
        /// identity.
        /// </summary>
        public MediaItems createRootDirectorySQL(string dirName, string name, int company_ID)
        {
            MediaItems item = new MediaItems();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // level 0 means no parent; type 1 and dirType 2 are the same for every root
                    // made here.
                    item.level = 0;
                    item.type = 1;
                    item.dirType = 2;
                    item.company_ID = company_ID;
                    item.name = dirName;
                    item.title = name;
                    item.lastModified = DateTime.Now;
                    item.duration = 0;

                    // Unlike createMediaItemsSQL this insert writes no nameForSearch, createdBy or
                    // encoded, and the created column gets the lastModified time because @maDate1
                    // is bound to item.lastModified; item.created itself is never set on the
                    // returned object. sizex, sizey and subtype are whatever a new MediaItems
                    // holds.
                    string requete = "INSERT INTO MediaItems([type],[level],[name],[dirType],[title],[subtype],[sizex],[sizey],[lastModified],[created],[company_ID],[Duration]) VALUES (@type,@level,@name,@dirType,@title,@subtype,@sizex,@sizey,@maDate,@maDate1,@company_ID,@duration);";
                    SqlCommand cmd = new SqlCommand(requete);
                    cmd.Parameters.Add("@type", SqlDbType.Int).Value = item.type;
                    cmd.Parameters.Add("@level", SqlDbType.Int).Value = item.level;
                    cmd.Parameters.Add("@name", SqlDbType.NVarChar, -1).Value = item.name ?? "";
                    cmd.Parameters.Add("@dirType", SqlDbType.Int).Value = item.dirType;
                    cmd.Parameters.Add("@title", SqlDbType.NVarChar, -1).Value = item.title ?? "";
                    cmd.Parameters.Add("@subtype", SqlDbType.NVarChar, -1).Value = (object)(item.subtype ?? "");
                    cmd.Parameters.Add("@sizex", SqlDbType.Int).Value = item.sizex;
                    cmd.Parameters.Add("@sizey", SqlDbType.Int).Value = item.sizey;
                    cmd.Parameters.Add("@maDate", SqlDbType.DateTime).Value = item.lastModified;
                    cmd.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = item.lastModified;
                    cmd.Parameters.Add("@company_ID", SqlDbType.Int).Value = item.company_ID;
                    cmd.Parameters.Add("@duration", SqlDbType.Int).Value = item.duration;

                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();

                    // @@Identity returns the last identity value produced in this session, so it
                    // must run on the same open connection straight after the insert.
                    requete = "Select @@Identity";
                    cmd.CommandText = requete;
                    item.compteur = Convert.ToInt32(cmd.ExecuteScalar());
                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("createRootDirectoryC error=" + error.ToString());
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            // If anything above threw, the item is still returned with the fields set before the
            // failure but with compteur not read from the database.
            return item;
        }

        /// <summary>
        /// Produces the value stored in nameForSearch: underscores and dots become spaces and
        /// whitespace is trimmed from both ends. A name starting with "ID" is replaced by a
        /// non-empty title.
        /// </summary>
        public string getNameForSearch(string name, string title)
        {
            // A null or empty name is returned unchanged; a null or empty title just means the
            // name is used.
            if (name == null) return null;
            if (name == "") return "";

            string name1 = "";
            if (title != "" && title != null && name.StartsWith("ID"))
            {
                name1 = title.Replace('_', ' ');
            }
            else
            {
                name1 = name.Replace('_', ' ');
            }
            name1 = name1.Replace('.', ' ');
            // With an empty char array TrimStart and TrimEnd remove whitespace, including spaces
            // just produced from leading or trailing '_' or '.'. Example: name "_intro_.mov"
            // becomes " intro  mov" and then "intro  mov", inner double space kept; name "ID42"
            // with title "Evening_News.hd" gives "Evening News hd".
            name1 = name1.TrimStart(new char[0]);
            name1 = name1.TrimEnd(new char[0]);
            return name1;
        }

        /// <summary>
        /// Inserts one media item under the parent whose compteur is level and returns it with its
        /// new compteur. The arguments cross over: filename is stored in the name column and name
        /// in title.
        /// </summary>
        public MediaItems createMediaItemsSQL(int level, int type, int dirType, int company_ID, string name, string filename, int duration, int encoded, string user = "")
        {
            MediaItems item = new MediaItems();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    item.level = level;
                    item.type = type;
                    item.dirType = dirType;
                    item.company_ID = company_ID;
                    item.name = filename;
                    item.title = name;

                    // A directory of database type gets lastModified of 1 January 1900, every
                    // other item the current time; created is the current time in both cases.
                    if (item.type == (int)TypeMedia.directory && item.dirType == (int)typeDirectory.database)
                    {
                        item.lastModified = new DateTime(1900, 1, 1);
                    }
                    else
                    {
                        item.lastModified = DateTime.Now;
                    }
                    item.created = DateTime.Now;
                    item.createdBy = user;
                    item.duration = duration;
                    item.encoded = encoded;

                    string requete = "INSERT INTO MediaItems([type],[level],[name],[nameForSearch],[dirType],[title],[subtype],[sizex],[sizey],[lastModified],[created],[createdBy],[company_ID],[Duration],[encoded]) VALUES (@type,@level,@name,@nameForSearch,@dirType,@title,@subtype,@sizex,@sizey,@maDate,@maDate1,@createdBy,@company_ID,@duration,@encoded);";

                    // subtype is set to "" on the returned object as well as in the parameter.
                    if (item.subtype == null) item.subtype = "";

                    SqlCommand cmd = new SqlCommand(requete);
                    cmd.Parameters.Add("@type", SqlDbType.Int).Value = item.type;
                    cmd.Parameters.Add("@level", SqlDbType.Int).Value = item.level;
                    cmd.Parameters.Add("@name", SqlDbType.NVarChar, -1).Value = item.name ?? "";
                    // Built from the stored name and title, i.e. the filename and name arguments.
                    // Example: filename "ID77" with name "Gala_night" stores "Gala night";
                    // filename "clip_1.mp4" stores "clip 1 mp4".
                    cmd.Parameters.Add("@nameForSearch", SqlDbType.NVarChar, -1).Value = getNameForSearch(item.name, item.title) ?? "";
                    cmd.Parameters.Add("@dirType", SqlDbType.Int).Value = item.dirType;
                    cmd.Parameters.Add("@title", SqlDbType.NVarChar, -1).Value = item.title ?? "";
                    cmd.Parameters.Add("@subtype", SqlDbType.NVarChar, -1).Value = (object)(item.subtype ?? "");
                    cmd.Parameters.Add("@sizex", SqlDbType.Int).Value = item.sizex;
                    cmd.Parameters.Add("@sizey", SqlDbType.Int).Value = item.sizey;
                    cmd.Parameters.Add("@maDate", SqlDbType.DateTime).Value = item.lastModified;
                    cmd.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = item.created;
                    cmd.Parameters.Add("@createdBy", SqlDbType.NVarChar, -1).Value = item.createdBy ?? "";
                    cmd.Parameters.Add("@company_ID", SqlDbType.Int).Value = item.company_ID;
                    cmd.Parameters.Add("@duration", SqlDbType.Int).Value = item.duration;
                    cmd.Parameters.Add("@encoded", SqlDbType.Int).Value = item.encoded;

                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();

                    requete = "Select @@Identity";
                    cmd.CommandText = requete;
                    item.compteur = Convert.ToInt32(cmd.ExecuteScalar());
                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                // Debug label createMediaItemsCE identifies failures from this method.
                AjouteDebugSQL("createMediaItemsCE error=" + error.ToString());
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            // When an exception was swallowed above, compteur on the returned item was not read
            // from the database.
            return item;
        }

        /// <summary>
        /// Gives every listed item the same timestamp, one UPDATE per item over a single
        /// connection. Only compteur is read from each element; lastModified on the objects in cam
        /// is left unchanged.
        /// </summary>
        public void updateLastModifiedDate(List<MediaItems> cam)
        {
            // A null or empty list writes a debug line and returns before any connection is
            // opened.
            if (cam == null || cam.Count <= 0)
            {
                AjouteDebugSQL("updateLastModifiedDate return null");
                return;
            }

            SqlConnection myConnection = null;
            string requete = "";
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    DateTime dt = DateTime.Now;
                    // If one update throws, the loop ends there: earlier items keep the new date
                    // and later ones are not touched. error is not set here; only the debug line
                    // records the failure, and its query text is identical for every item.
                    for (int i = 0; i < cam.Count; i++)
                    {
                        requete = "UPDATE MediaItems SET [lastModified]=@maDate WHERE ((MediaItems.[compteur])=@compteur);";

                        SqlCommand cmd = new SqlCommand(requete);
                        cmd.Connection = myConnection;
                        cmd.Parameters.Add("@maDate", SqlDbType.DateTime).Value = dt;
                        cmd.Parameters.Add("@compteur", SqlDbType.Int).Value = cam[i].compteur;
                        cmd.ExecuteNonQuery();
                        cmd.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebugSQL("updateLastModifiedDate error for " + requete + " error:" + e.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Writes Duration for the row whose compteur is numID; an unknown numID changes nothing.
        /// As in updateLastModifiedDate, a failure reaches only AjouteDebugSQL and leaves error
        /// unchanged.
        /// </summary>
        public void setMediaItemsDurationSQL(int numID, int duration)
        {
            SqlConnection myConnection = null;
            string requete = "";
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    requete = "UPDATE MediaItems SET MediaItems.[Duration]=@duration WHERE ((MediaItems.[compteur])=@numID);";

                    SqlCommand cmd = new SqlCommand(requete);
                    cmd.Connection = myConnection;
                    cmd.Parameters.Add("@duration", SqlDbType.Int).Value = duration;
                    cmd.Parameters.Add("@numID", SqlDbType.Int).Value = numID;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                AjouteDebugSQL("error for " + requete + " error:" + e.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Reads all userProfiles rows ordered by profileName, using myConnectionStringRead rather
        /// than myConnectionString.
        /// </summary>
        public List<TELREVEXUserProfilePersonalise> getTELREVEXUserProfilePersonaliseListSQL()
        {
            List<TELREVEXUserProfilePersonalise> liste = new List<TELREVEXUserProfilePersonalise>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string requete = "SELECT * FROM userProfiles ORDER BY userProfiles.profileName;";
                    SqlCommand cmd = new SqlCommand(requete);
                    cmd.Connection = myConnection;
                    SqlDataReader reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        TELREVEXUserProfilePersonalise obj = new TELREVEXUserProfilePersonalise();
                        // SELECT * is mapped by position, so column 0 must be the integer
                        // compteur, 1 profile and 2 profileName; reordering the table's columns
                        // breaks this mapping. A NULL column leaves that property at its default.
                        if (!reader.IsDBNull(0)) obj.Compteur = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) obj.Profile = reader.GetString(1);
                        if (!reader.IsDBNull(2)) obj.ProfileName = reader.GetString(2);
                        // Rows added before a read error are still returned, so a failure can
                        // yield a partial list rather than an empty one.
                        liste.Add(obj);
                    }
                    reader.Close();
                    reader.Dispose();
                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("getTELREVEXUserProfilePersonaliseListCE error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return liste;
        }

        /// <summary>
        /// Overwrites profile and profileName on the row whose compteur is sl.Compteur; nulls
        /// become empty strings, and a compteur with no row silently changes nothing.
        /// </summary>
        public void TELREVEXUserProfilePersonaliseUpdateProfileSQL(TELREVEXUserProfilePersonalise sl)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string requete = "UPDATE userProfiles SET userProfiles.[profile]=@profile,userProfiles.[profileName]=@profileName WHERE ((userProfiles.compteur)=@compteur);";

                    SqlCommand cmd = new SqlCommand(requete);
                    cmd.Parameters.Add("@compteur", SqlDbType.Int).Value = sl.Compteur;
                    cmd.Parameters.Add("@profile", SqlDbType.NVarChar, -1).Value = sl.Profile ?? "";
                    cmd.Parameters.Add("@profileName", SqlDbType.NVarChar, -1).Value = sl.ProfileName ?? "";

                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("TELREVEXUserProfilePersonaliseUpdateProfileCE error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Inserts a profile and returns its new compteur, or 0 when opening or inserting throws.
        /// </summary>
        public int TELREVEXUserProfilePersonaliseAddProfileSQL(string profile, string profileName)
        {
            SqlConnection myConnection = null;
            int newID = 0;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // The statement text is fixed; the values go in only through the parameters
                    // below.
                    string requete = "INSERT INTO userProfiles([profile],[profileName]) VALUES (";
                    requete = requete + "@profile,";
                    requete = requete + "@profileName);";

                    SqlCommand cmd = new SqlCommand(requete);
                    cmd.Parameters.Add("@profile", SqlDbType.NVarChar, -1).Value = profile ?? "";
                    cmd.Parameters.Add("@profileName", SqlDbType.NVarChar, -1).Value = profileName ?? "";

                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();

                    requete = "Select @@Identity";
                    cmd.CommandText = requete;
                    // If the insert succeeded but this read throws, the row exists while the
                    // method still returns 0.
                    newID = Convert.ToInt32(cmd.ExecuteScalar());
                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("TELREVEXUserProfilePersonaliseAddProfileCE error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return newID;
        }

        /// <summary>
        /// Deletes one userProfiles row by compteur; an id with no row is not an error.
        /// </summary>
        public void TELREVEXUserProfilePersonaliseDeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string requete = "DELETE FROM userProfiles WHERE (((userProfiles.compteur)=@id));";
                    SqlCommand cmd = new SqlCommand(requete);
                    cmd.Connection = myConnection;
                    cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("TELREVEXUserProfilePersonaliseDeleteCE error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Same pattern as the profile list, for Serveurs ordered by Company.
        /// </summary>
        public List<SLicense> getSLicenseListSQL()
        {
            List<SLicense> liste = new List<SLicense>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string requete = "SELECT * FROM Serveurs ORDER BY Serveurs.Company;";
                    SqlCommand cmd = new SqlCommand(requete);
                    cmd.Connection = myConnection;
                    SqlDataReader reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        SLicense obj = new SLicense();
                        // Positions 0 to 6 must be compteur, Company, key1, key2, URL,
                        // LastConnexion and Problem; LastConnexion is read as a string and Problem
                        // as an int.
                        if (!reader.IsDBNull(0)) obj.compteur = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) obj.Company = reader.GetString(1);
                        if (!reader.IsDBNull(2)) obj.key1 = reader.GetString(2);
                        if (!reader.IsDBNull(3)) obj.key2 = reader.GetString(3);
                        if (!reader.IsDBNull(4)) obj.URL = reader.GetString(4);
                        if (!reader.IsDBNull(5)) obj.LastConnexion = reader.GetString(5);
                        if (!reader.IsDBNull(6)) obj.Problem = reader.GetInt32(6);
                        liste.Add(obj);
                    }
                    reader.Close();
                    reader.Dispose();
                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("getSLicenseListCE error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return liste;
        }

        /// <summary>
        /// Rewrites Company, key1, key2, URL and Problem for the row whose compteur is sl.Compteur;
        /// LastConnexion is not written here. Null strings are stored as empty strings.
        /// </summary>
        public void SLicenseUpdateProfileSQL(SLicense sl)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string requete = "UPDATE Serveurs SET Serveurs.[Company]=@Company,Serveurs.[key1]=@key1,Serveurs.[key2]=@key2,Serveurs.[URL]=@URL,Serveurs.[Problem]=@Problem WHERE ((Serveurs.compteur)=@compteur);";

                    SqlCommand cmd = new SqlCommand(requete);
                    cmd.Parameters.Add("@Problem", SqlDbType.Int).Value = sl.Problem;
                    cmd.Parameters.Add("@compteur", SqlDbType.Int).Value = sl.compteur;
                    cmd.Parameters.Add("@Company", SqlDbType.NVarChar, -1).Value = sl.Company ?? "";
                    cmd.Parameters.Add("@key1", SqlDbType.NVarChar, -1).Value = sl.key1 ?? "";
                    cmd.Parameters.Add("@key2", SqlDbType.NVarChar, -1).Value = sl.key2 ?? "";
                    cmd.Parameters.Add("@URL", SqlDbType.NVarChar, -1).Value = sl.URL ?? "";

                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("SLicenseUpdateProfileCE error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Creates a Serveurs row with only Company and key1 set; every other column gets whatever
        /// the table supplies. Returns the new compteur, or 0 when opening or inserting throws.
        /// </summary>
        public int SLicenseAddProfileSQL(string company, string key1)
        {
            SqlConnection myConnection = null;
            int newID = 0;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string requete = "INSERT INTO Serveurs([Company],[key1]) VALUES (";
                    requete = requete + "@company,";
                    requete = requete + "@key1);";

                    SqlCommand cmd = new SqlCommand(requete);
                    cmd.Parameters.Add("@company", SqlDbType.NVarChar, -1).Value = company ?? "";
                    cmd.Parameters.Add("@key1", SqlDbType.NVarChar, -1).Value = key1 ?? "";

                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();

                    requete = "Select @@Identity";
                    cmd.CommandText = requete;
                    newID = Convert.ToInt32(cmd.ExecuteScalar());
                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("SLicenseAddProfileCE error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return newID;
        }

        /// <summary>
        /// Deletes one Serveurs row by compteur; a missing id changes nothing and raises no error.
        /// </summary>
        public void SLicenseDeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string requete = "DELETE FROM Serveurs WHERE (((Serveurs.compteur)=@id));";
                    SqlCommand cmd = new SqlCommand(requete);
                    cmd.Connection = myConnection;
                    cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("SLicenseDeleteCE error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
    }
}
