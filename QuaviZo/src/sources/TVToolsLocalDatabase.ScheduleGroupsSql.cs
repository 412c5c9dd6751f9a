/*
 * Reads and writes the ScheduleGroups and Companies tables and their dependent rows in SQL Server
 * through ADO.NET, as one part of the TVToolsLocalDatabase class. Each public method opens its own
 * SqlConnection, using myConnectionString for writes and myConnectionStringRead for reads. It runs
 * parameterized commands, then closes and disposes the connection in a finally block. Failures are
 * not thrown to callers: the message goes into the shared error field, usually also to
 * AjouteDebugSQL, and the method returns its default (null, 0, false or an empty list). Items of a
 * schedule group live in ScheduleElementItems with the negated group compteur as SEID, and the
 * read path and both delete paths rely on that rule. The recursive delete helpers take an already
 * open connection and rely on a public wrapper to open and close it.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data.SqlClient;
using System.Data.Sql;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Sets the name of the ScheduleGroups row whose compteur equals id, writing an empty
        /// string when name is null. The affected-row count is discarded, so an id that matches no
        /// row ends silently, exactly like a success.
        /// </summary>
        public void ScheduleGroupsRenameSQL(int id, string name)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string s = "UPDATE ScheduleGroups SET ScheduleGroups.[name]=@name WHERE ((ScheduleGroups.compteur)=@compteur);";
                    AjouteDebugSQL("ScheduleGroupsRename:" + s);
                    SqlCommand sql = new SqlCommand(s);
                    sql.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = name != null ? name : "";
                    sql.Parameters.Add("@compteur", System.Data.SqlDbType.Int).Value = id;
                    sql.Connection = myConnection;
                    sql.ExecuteNonQuery();
                    sql.Dispose();
                }
            }
            catch (Exception e1)
            {
                // Callers get no exception and must check error to learn that the update failed.
                // error is only assigned inside catch blocks here, so it can still hold a message
                // from an earlier failed call after a later success.
                error = e1.Message;
                AjouteDebugSQL("ScheduleGroupsRename error=" + error);
            }
            finally
            {
                // Close runs only when Open succeeded, while Dispose runs whenever the object was
                // constructed, so a failed Open still releases the connection object.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Writes the editable fields of mi back to the row keyed by mi.compteur and stamps
        /// lastModified with the current local time. When idUser is non-zero it then records a type
        /// 8 entry in the logs over the same connection. A null mi throws inside the try and ends
        /// in the catch like any database error.
        /// </summary>
        public void updateModifsScheduleGroupsSQL(ScheduleGroups mi, int idUser)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    // These assignments change the caller's object, not only the values sent. Each
                    // limit matches the NVarChar size given to the matching parameter below (50,
                    // 255, 255).
                    mi.name = valideLongueur(mi.name, 50);
                    mi.title = valideLongueur(mi.title, 255);
                    mi.description = valideLongueur(mi.description, 255);
                    myConnection.Open();

                    string s = "UPDATE ScheduleGroups SET name=@name,title=@title,description=@description,paramSEI=@paramSEI,condSEI=@condSEI,lastModified=@lastModified,[Duration]=@duration WHERE ((ScheduleGroups.[compteur])=@compteur);";
                    SqlCommand sql = new SqlCommand(s);
                    sql.Connection = myConnection;
                    // Parameters are bound by name, so their order here need not follow their
                    // order in the SQL text.
                    sql.Parameters.Add("@duration", System.Data.SqlDbType.Int).Value = mi.duration;
                    sql.Parameters.Add("@compteur", System.Data.SqlDbType.Int).Value = mi.compteur;
                    // Both branches send the same value: a null name and an empty name both become
                    // an empty string.
                    if (mi.name == null || mi.name == "")
                    {
                        sql.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = "";
                    }
                    else
                    {
                        sql.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = mi.name != null ? mi.name : "";
                    }
                    sql.Parameters.Add("@title", System.Data.SqlDbType.NVarChar, 255).Value = mi.title != null ? mi.title : "";
                    sql.Parameters.Add("@description", System.Data.SqlDbType.NVarChar, 255).Value = mi.description != null ? mi.description : "";
                    // Size -1 maps these parameters to nvarchar(max), so paramSEI and condSEI are
                    // sent without a length limit.
                    sql.Parameters.Add("@paramSEI", System.Data.SqlDbType.NVarChar, -1).Value = mi.paramSEI != null ? mi.paramSEI : "";
                    sql.Parameters.Add("@condSEI", System.Data.SqlDbType.NVarChar, -1).Value = mi.condSEI != null ? mi.condSEI : "";
                    // DateTime.Now is the application's local time, not UTC. The log entry below
                    // takes its own separate DateTime.Now reading, so the two times can differ
                    // slightly.
                    sql.Parameters.Add("@lastModified", System.Data.SqlDbType.DateTime).Value = DateTime.Now;

                    AjouteDebugSQL("updateModifsScheduleGroups:" + s);
                    sql.ExecuteNonQuery();
                    sql.Dispose();

                    // The log is written only after the update succeeded, because an exception
                    // from ExecuteNonQuery jumps straight to the catch. An idUser of 0 skips
                    // logging entirely.
                    if (idUser != 0)
                    {
                        logs log = new logs();
                        log.dt = DateTime.Now;
                        log.idElt = mi.compteur;
                        log.idUser = idUser;
                        log.type = 8; // SG modified
                        log.Param1 = "update SG:" + mi.name;
                        // logsInsertSQL receives the connection while it is still open; it has to
                        // run before the finally block closes it.
                        logsInsertSQL(myConnection, log);

                    }

                }
            }
            catch (Exception e1)
            {
                error = e1.Message;
                AjouteDebugSQL("updateModifsScheduleGroups error:" + error);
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
        /// Changes only lastModified on the row whose compteur equals id. It then logs a type 8
        /// entry the same way updateModifsScheduleGroupsSQL does, but without Param1 text. The
        /// logging is again skipped when idUser is 0 or the update throws.
        /// </summary>
        public void updateLastModifScheduleGroupsSQL(int id, int idUser)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string s = "UPDATE ScheduleGroups SET lastModified=@lastModified WHERE ((ScheduleGroups.[compteur])=@id);";
                    SqlCommand sql = new SqlCommand(s);
                    sql.Connection = myConnection;
                    sql.Parameters.Add("@lastModified", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                    sql.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;

                    AjouteDebugSQL("updateLastModifScheduleGroupsSQL:" + s);
                    sql.ExecuteNonQuery();
                    sql.Dispose();

                    if (idUser != 0)
                    {
                        logs log = new logs();
                        log.dt = DateTime.Now;
                        log.idElt = id;
                        log.idUser = idUser;
                        log.type = 8; // SG Modified
                        // Param1 is never assigned here, so it keeps whatever default a new logs
                        // object has.
                        logsInsertSQL(myConnection, log);

                    }
                }
            }
            catch (Exception e1)
            {
                error = e1.Message;
                AjouteDebugSQL("updateLastModifScheduleGroupsSQL error:" + error);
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
        /// Deletes one schedule group on a connection the caller has already opened, and every
        /// group below it when dirType is 1. Children found through the level column are deleted
        /// first by recursion, then this group's ScheduleElementItems (stored under SEID = -id),
        /// then the group row itself. Each statement commits on its own, so an exception part way
        /// leaves earlier deletes in place and propagates to the caller. Example: deleting 10,
        /// whose child is 11, removes items with SEID -11, row 11, items with SEID -10, then row
        /// 10.
        /// </summary>
        public void ScheduleGroupsDelete1SQL(ref SqlConnection myConnection, int id, int dirType)
        {
            // An id of 0 returns at once, so neither the child query nor any delete runs for it.
            if (id == 0) return;
            string s;
            SqlCommand sql;
            // Only dirType 1 walks the children. Any other value deletes just this group and its
            // items, and groups whose level points at it are left in place.
            if (dirType==1)
            {
                List<int> lsg = new List<int>();
                s = "SELECT * FROM ScheduleGroups WHERE ((ScheduleGroups.level)=@id);";
                sql = new SqlCommand(s);
                sql.Connection = myConnection;
                sql.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                // Columns are read by position from SELECT *: the first column is taken as the
                // child's id and the second as the value checked below. Changing the table's
                // column order changes what these reads mean.
                SqlDataReader rdr = sql.ExecuteReader();
                while (rdr.Read())
                {
                    int i1, i2;
                    i1 = 0; i2 = 0;
                    if (!rdr.IsDBNull(0)) i1 = rdr.GetInt32(0);
                    // Zero and null ids are not queued, so the recursion never receives 0.
                    if (i1 != 0) lsg.Add(i1);
                    if (!rdr.IsDBNull(1)) i2 = rdr.GetInt32(1);
                    // A null or zero second column stops this call. The reader is released and the
                    // method returns without deleting this group, its items or any child collected
                    // so far. A recursive caller does not see this early return and goes on to
                    // delete its own rows.
                    if (i2 == 0)
                    {
                        AjouteDebugSQL("!!!!!! ScheduleGroupsDelete: somebody wants to delete root level!!!");
                        rdr.Close();
                        rdr.Dispose();
                        sql.Dispose();
                        return;
                    }

                }
                // The reader is closed before any recursive call because each call runs new
                // commands on this same connection. A connection without MARS cannot start those
                // commands while a reader is still open.
                rdr.Close();
                rdr.Dispose();
                sql.Dispose();

                // Every child recurses with the same dirType, so the walk covers the whole subtree
                // depth-first, with leaves deleted before their parents.
                for (int i = 0; i < lsg.Count; i++)
                {
                    ScheduleGroupsDelete1SQL(ref myConnection, lsg[i], dirType);
                }
            }

            // Group items are stored with the negated group id as SEID, so for id 10 this delete
            // targets SEID -10.
            int id2 = -id;
            s = "DELETE  FROM ScheduleElementItems WHERE ((SEID)=@ID);";
            sql = new SqlCommand(s);
            sql.Connection = myConnection;
            sql.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id2;
            sql.ExecuteNonQuery();
            sql.Dispose();

            // The group row is removed last, after its items, so items are never left pointing at
            // a group row that is already gone.
            s = "DELETE  FROM ScheduleGroups WHERE (((ScheduleGroups.compteur)=@id));";
            sql = new SqlCommand(s);
            sql.Connection = myConnection;
            sql.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
            sql.ExecuteNonQuery();
            sql.Dispose();
        }

        /// <summary>
        /// Public entry point for deleting a schedule group: it opens a write connection, hands it
        /// to ScheduleGroupsDelete1SQL and closes it afterwards. Any exception from the recursive
        /// delete ends here and is stored in error, and whatever was already deleted stays deleted.
        /// </summary>
        public void ScheduleGroupsDeleteSQL(int id, int dirType)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    ScheduleGroupsDelete1SQL(ref myConnection, id, dirType);
                }
            }
            catch (Exception e1)
            {
                error = e1.Message;
                AjouteDebugSQL("ScheduleGroupsDelete: error=" + error);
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

        public ScheduleGroups ScheduleGroupsAddSubLevelSQL(int company_ID, int master, int type, string name)
        {
            ScheduleGroups retour = null;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string s = "INSERT INTO ScheduleGroups([name],[level],[company_ID],[dirType],[duration]) VALUES (@name,@master,@company_ID,@type,@duration);";
                    AjouteDebugSQL("ScheduleGroupsAddSubLevel:" + master.ToString() + " name:" + name);
                    // The null check runs after the debug line, so a null name is logged as empty
                    // text and stored as an empty string. The returned object receives the same
                    // empty string.
                    if (name == null) name = "";
                    SqlCommand sql = new SqlCommand(s);
                    sql.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, -1).Value = name != null ? name : "";
                    sql.Parameters.Add("@master", System.Data.SqlDbType.Int).Value = master;
                    sql.Parameters.Add("@company_ID", System.Data.SqlDbType.Int).Value = company_ID;
                    sql.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = type;
                    sql.Parameters.Add("@duration", System.Data.SqlDbType.Int).Value = 0;

                    sql.Connection = myConnection;
                    sql.ExecuteNonQuery();
                    // Reusing the command keeps the earlier parameters attached, and the identity
                    // query simply ignores them. @@Identity is read on the same connection right
                    // after the insert, so it gives this session's latest identity value.
                    s = "Select @@Identity";
                    sql.CommandText = s;

                    // retour is assigned before ExecuteScalar runs, so if reading the identity
                    // throws, the object is still returned, but without compteur set.
                    retour = new ScheduleGroups();
                    retour.company_ID = company_ID;
                    retour.dirType = type;
                    retour._name = name;
                    retour.level = master;
                    // @@Identity comes back as a decimal, and Convert.ToInt32 turns it into the
                    // int id. A DBNull result makes the conversion throw, which lands in the
                    // catch.
                    retour.compteur = Convert.ToInt32(sql.ExecuteScalar());

                    sql.Dispose();
                }
            }
            catch (Exception e1)
            {
                error = e1.Message;
                AjouteDebugSQL("ScheduleGroupsAddSubLevel: error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return retour;
        }


        /// <summary>
        /// Performs the same insert as ScheduleGroupsAddSubLevelSQL, with level as the parent
        /// column and lastModified set to the current local time. The argument order differs: name
        /// comes first and company_ID last. On a failure it sets error without a debug line and
        /// returns null, or the partly built object when only the identity read failed.
        /// </summary>
        public ScheduleGroups creeScheduleGroupSQL(string name, int level, int type, int company_ID)
        {
            ScheduleGroups retour = null;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string s = "INSERT INTO ScheduleGroups([name],[level],[company_ID],[dirType],[lastModified],[duration]) VALUES (@name,@level,@company_ID,@type,@lastModified,@duration);";
                    // The debug text reuses the ScheduleGroupsAddSubLevel label, so log lines from
                    // this method and that one look alike.
                    AjouteDebugSQL("ScheduleGroupsAddSubLevel:" + level.ToString()+" name:"+name);
                    if (name == null) name = "";
                    SqlCommand sql = new SqlCommand(s);
                    sql.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, -1).Value = name != null ? name : "";
                    sql.Parameters.Add("@level", System.Data.SqlDbType.Int).Value = level;
                    sql.Parameters.Add("@company_ID", System.Data.SqlDbType.Int).Value = company_ID;
                    sql.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = type;
                    sql.Parameters.Add("@lastModified", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                    sql.Parameters.Add("@duration", System.Data.SqlDbType.Int).Value = 0;

                    sql.Connection = myConnection;
                    sql.ExecuteNonQuery();
                    s = "Select @@Identity";
                    sql.CommandText = s;

                    retour = new ScheduleGroups();
                    retour.company_ID = company_ID;
                    retour.dirType = type;
                    retour._name = name;
                    retour.level = level;
                    retour.compteur = Convert.ToInt32(sql.ExecuteScalar());

                    sql.Dispose();
                }
            }
            catch (Exception e1)
            {
                error = e1.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return retour;
        }


        /// <summary>
        /// Inserts a group built from the fields of sg, with sg.level as the parent and dirType
        /// always 0. Returns the new compteur, or 0 on failure. sg itself is not given the new id,
        /// so callers must use the return value. A null sg throws at the first field read and also
        /// yields 0.
        /// </summary>
        public int ScheduleGroupsCreateGroupSQL(ScheduleGroups sg)
        {
            int id = 0;
            SqlConnection myConnection = null;
            try
            {
                int company_ID = sg.company_ID;
                int level = sg.level;
                string name = sg.name;
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string s = "INSERT INTO ScheduleGroups([name],[level],[company_ID],[dirType],[lastModified],[duration]) VALUES (@name,@master,@company_ID,@dirType,@lastModified,@duration);";
                    AjouteDebugSQL("ScheduleGroupsAddSubLevel:" + level.ToString() + " name:" + name);
                    if (name == null) name = "";
                    SqlCommand sql = new SqlCommand(s);
                    sql.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, -1).Value = name != null ? name : "";
                    sql.Parameters.Add("@master", System.Data.SqlDbType.Int).Value = level;
                    sql.Parameters.Add("@company_ID", System.Data.SqlDbType.Int).Value = company_ID;
                    sql.Parameters.Add("@dirType", System.Data.SqlDbType.Int).Value = 0;
                    sql.Parameters.Add("@lastModified", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                    sql.Parameters.Add("@duration", System.Data.SqlDbType.Int).Value = 0;

                    sql.Connection = myConnection;
                    sql.ExecuteNonQuery();
                    s = "Select @@Identity";
                    sql.CommandText = s;

                    id = Convert.ToInt32(sql.ExecuteScalar());

                    sql.Dispose();
                }
            }
            catch (Exception e1)
            {
                error = e1.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return id;
        }

        /// <summary>
        /// Maps a comma-separated list of MediaItems ids to the distinct SLevel values of the
        /// schedules that use them, using three queries on one read connection. Media ids lead to
        /// SEIDs in ScheduleElementItems, those match CompteurSE in ScheduleElements to give
        /// ScheduleID, and those match CompteurS in Schedules to give SLevel. Returns null when any
        /// stage finds nothing or an error occurs before the last stage. Example: param "5,9" could
        /// give SEIDs "3,7", schedule ids "2" and levels [1].
        /// </summary>
        public List<int> findScheduleLevelsUsedByPlaylists(string param)
        {
            List<int> retour = null;
            SqlConnection myConnection = null;
            AjouteDebugSQL("findScheduleLevelsUsedByPlaylists: param=" + param);
            try
            {
                string s, s2;
                s = "";
                // These queries go through myConnectionStringRead, which is a separate string from
                // the myConnectionString used by the updates.
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // The server must support STRING_SPLIT at the database's compatibility level.
                    // A piece that is not an integer makes the CAST fail, the command throws, and
                    // the method returns null.
                    string q = "SELECT DISTINCT ScheduleElementItems.SEID FROM ScheduleElementItems WHERE (ScheduleElementItems.MediaItemID IN (SELECT CAST(value AS INT) FROM STRING_SPLIT(@param, ',')));";
                    SqlCommand cmd = new SqlCommand(q);
                    cmd.Connection = myConnection;
                    // The whole id list travels as one nvarchar(max) value, so its length does not
                    // depend on a number of parameters.
                    cmd.Parameters.Add("@param", System.Data.SqlDbType.NVarChar, -1).Value = param != null ? param : "";
                    SqlDataReader rdr = cmd.ExecuteReader();
                    while (rdr.Read())
                    {
                        // GetInt32 needs a non-null int in the first column. The results are
                        // joined back into a comma-separated string so the next query can split
                        // them the same way.
                        int i1 = rdr.GetInt32(0);
                        if (s != "") s = s + ",";
                        s = s + i1.ToString();
                    }
                    AjouteDebugSQL("findScheduleLevelsUsedByPlaylists: s=" + s);

                    rdr.Close();
                    rdr.Dispose();
                    cmd.Dispose();

                    // Each stage runs only if the one before it produced ids; otherwise retour
                    // stays null.
                    if (s != "")
                    {
                        s2 = "";
                        q = "SELECT DISTINCT ScheduleElements.ScheduleID FROM ScheduleElements WHERE (ScheduleElements.CompteurSE IN (SELECT CAST(value AS INT) FROM STRING_SPLIT(@s, ',')));";
                        cmd = new SqlCommand(q);
                        cmd.Connection = myConnection;
                        // The SEID list built above is sent as a single string and split again on
                        // the server.
                        cmd.Parameters.Add("@s", System.Data.SqlDbType.NVarChar, -1).Value = s != null ? s : "";
                        rdr = cmd.ExecuteReader();
                        s2 = "";
                        while (rdr.Read())
                        {
                            int i1 = rdr.GetInt32(0);
                            if (s2 != "") s2 = s2 + ",";
                            s2 = s2 + i1.ToString();
                        }
                        AjouteDebugSQL("findScheduleLevelsUsedByPlaylists: s2=" + s2);

                        rdr.Close();
                        rdr.Dispose();
                        cmd.Dispose();

                        if (s2 != "")
                        {
                            // DISTINCT keeps each level once even when several schedules share it,
                            // and ORDER BY makes the returned list ascending.
                            q = "SELECT DISTINCT Schedules.SLevel FROM Schedules WHERE (Schedules.CompteurS IN (SELECT CAST(value AS INT) FROM STRING_SPLIT(@s, ','))) ORDER BY Schedules.SLevel;";
                            cmd = new SqlCommand(q);
                            cmd.Connection = myConnection;
                            cmd.Parameters.Add("@s", System.Data.SqlDbType.NVarChar, -1).Value = s2 != null ? s2 : "";
                            rdr = cmd.ExecuteReader();
                            // s is reused here only to build the debug line below; the values the
                            // method returns are collected in retour.
                            s = "";
                            while (rdr.Read())
                            {
                                int i1 = rdr.GetInt32(0);
                                if (s != "") s = s + ",";
                                s = s + i1.ToString();
                                // The list is created on the first row, which is why an empty
                                // result returns null rather than an empty list.
                                if (retour == null)
                                {
                                    retour = new List<int>();
                                }
                                retour.Add(i1);
                            }
                            rdr.Close();
                            rdr.Dispose();
                            cmd.Dispose();
                            AjouteDebugSQL("findScheduleLevelsUsedByPlaylists: s3=" + s);

                        }
                    }
                }
            }
            catch (Exception e1)
            {
                error = e1.Message;
                AjouteDebugSQL("findScheduleLevelsUsedByPlaylists: error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return retour;
        }


        /// <summary>
        /// Loads every item of one schedule group, ordered by order1, turning each row into an
        /// SEItem through readSEItemSQL. A compteur of 0 returns null before any connection opens.
        /// Otherwise the result is a list: empty when no rows match or when opening fails, and
        /// partial if an error comes during the read.
        /// </summary>
        public List<SEItem> readAllSEItemOfScheduleGroupSQL(int compteur)
        {
            AjouteDebugSQL("readAllSEItemOfScheduleGroup compteur="+compteur.ToString());
            if (compteur == 0) return null;
            List<SEItem> retour = new List<SEItem>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Group items are keyed by the negated group id, so compteur 42 reads the rows
                    // with SEID -42, the same rule the deletes above use.
                    int id = -compteur;

                    string s = "SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE (((ScheduleElementItems.SEID)=@ID)) ORDER BY ScheduleElementItems.order1;";
                    SqlCommand sql = new SqlCommand(s);
                    sql.Connection = myConnection;
                    sql.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    SqlDataReader rdr = sql.ExecuteReader();
                    while (rdr.Read())
                    {
                        SEItem seitem = readSEItemSQL(rdr);
                        retour.Add(seitem);
                    }
                    rdr.Close();
                    rdr.Dispose();
                    sql.Dispose();

                }
            }
            catch (Exception e1)
            {
                error = e1.Message;
                AjouteDebugSQL("readAllSEItemOfScheduleGroup: error=" + error);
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
            return retour;
        }

        /// <summary>
        /// Reports whether any ScheduleElementItems row references MediaItemID compteur, reading
        /// only the first row. A compteur of 0 returns false without querying. Any error returns
        /// true, so a failed check reads as in use.
        /// </summary>
        public bool testeSiMediaItemUtiliseSQL(int compteur)
        {
            if (compteur == 0) return false;
            List<SEItem> retour = new List<SEItem>();
            SqlConnection myConnection = null;
            bool retour2 = false;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    int id = compteur;

                    string s = "SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE ((ScheduleElementItems.MediaItemID)=@ID);";
                    SqlCommand sql = new SqlCommand(s);
                    sql.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = compteur;
                    sql.Connection = myConnection;
                    SqlDataReader rdr = sql.ExecuteReader();
                    if (rdr.Read())
                    {
                        retour2 = true;
                    }
                    rdr.Close();
                    rdr.Dispose();
                    sql.Dispose();

                }
            }
            catch (Exception e1)
            {
                retour2 = true;
                error = e1.Message;
                AjouteDebugSQL("readAllSEItemOfScheduleGroup: error=" + error);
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
            return retour2;
        }

        public void saveScheduleGroupSQL(ScheduleGroups sg)
        {
            if (sg == null) return;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                }
            }
            catch (Exception e1)
            {
                error = e1.Message;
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
        /// Reads every row of Companies into CompaniesLevels objects. The first five columns, by
        /// position, fill compteur, name, password, level and passwordforRegister, and a null
        /// column leaves that field at its default. Returns an empty list when the table is empty
        /// or when the query fails before any row is read.
        /// </summary>
        public List<CompaniesLevels> getCompaniesLevelsListSQL(int company_ID)
        {
            List<CompaniesLevels> retour = new List<CompaniesLevels>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string s = "SELECT * FROM Companies;";
                    SqlCommand cmd = new SqlCommand(s);
                    cmd.Connection = myConnection;
                    SqlDataReader rdr = cmd.ExecuteReader();
                    while (rdr.Read())
                    {
                        CompaniesLevels cl = new CompaniesLevels();
                        // These positions depend on the column order that SELECT * returns. A type
                        // mismatch throws and ends in the catch, returning the rows read so far.
                        if (!rdr.IsDBNull(0)) cl.compteur = rdr.GetInt32(0);
                        if (!rdr.IsDBNull(1)) cl.name = rdr.GetString(1);
                        if (!rdr.IsDBNull(2)) cl.password = rdr.GetString(2);
                        if (!rdr.IsDBNull(3)) cl.level = rdr.GetInt32(3);
                        if (!rdr.IsDBNull(4)) cl.passwordforRegister = rdr.GetString(4);
                        retour.Add(cl);
                    }

                    rdr.Close();
                    rdr.Dispose();
                    cmd.Dispose();

                }
            }
            catch (Exception e1)
            {
                error = e1.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return retour;
        }

        /// <summary>
        /// Updates the Companies row with companyID id: key receives name, or an empty string when
        /// name is null, and key1 is set to the literal '0'. An id that matches no row changes
        /// nothing and reports no error.
        /// </summary>
        public void matruSQL(int id, string name)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string s = "UPDATE Companies SET Companies.[key]=@key,Companies.[key1]='0' WHERE ((Companies.companyID)=@companyID);";
                    SqlCommand sql = new SqlCommand(s);
                    sql.Parameters.Add("@companyID", System.Data.SqlDbType.Int).Value = id;
                    sql.Parameters.Add("@key", System.Data.SqlDbType.NVarChar, -1).Value = name != null ? name : "";
                    sql.Connection = myConnection;
                    sql.ExecuteNonQuery();
                    sql.Dispose();

                }
            }
            catch (Exception e1)
            {
                error = e1.Message;
                AjouteDebugSQL("matruCE: error = " + error);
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
        /// Writes both Name and password of the Companies row whose companyID equals cl.compteur,
        /// sending nulls as empty strings. On failure it sets error but, unlike most methods here,
        /// writes no debug line. A null cl throws inside the try and is handled the same way.
        /// </summary>
        public void CompaniesRenameSQL(CompaniesLevels cl)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string s = "UPDATE Companies SET Companies.[Name]=@Name,Companies.[password]=@password WHERE ((Companies.companyID)=@compteur);";
                    AjouteDebugSQL("CompaniesLevelsRename:" + s);
                    SqlCommand sql = new SqlCommand(s);
                    sql.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 50).Value = cl.name != null ? cl.name : "";
                    sql.Parameters.Add("@password", System.Data.SqlDbType.NVarChar, 50).Value = cl.password != null ? cl.password : "";
                    sql.Parameters.Add("@compteur", System.Data.SqlDbType.Int).Value = cl.compteur;
                    sql.Connection = myConnection;
                    sql.ExecuteNonQuery();
                    sql.Dispose();
                }
            }
            catch (Exception e1)
            {
                error = e1.Message;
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
        /// Changes only the Name of the Companies row with companyID id and leaves password as it
        /// is. A null name is stored as an empty string.
        /// </summary>
        public void CompaniesLevelsRenameSQL(int id, string name)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();


                    string s = "UPDATE Companies SET Companies.[Name]=@Name WHERE ((Companies.companyID)=@companyID);";
                    AjouteDebugSQL("CompaniesLevelsRename:" + s);
                    SqlCommand sql = new SqlCommand(s);
                    sql.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 50).Value = name != null ? name : "";
                    sql.Parameters.Add("@companyID", System.Data.SqlDbType.Int).Value = id;
                    sql.Connection = myConnection;
                    sql.ExecuteNonQuery();
                    sql.Dispose();
                }
            }
            catch (Exception e1)
            {
                error = e1.Message;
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
        /// Deletes a company subtree on a connection the caller has opened. The order is: child
        /// companies (master_companyID = id) by recursion with the same mode, then the company's
        /// ScheduleLevels through ScheduleLevelsDelete1SQL, then its group items and ScheduleGroups
        /// rows, then, depending on mode, media and account data. mode 0 removes everything
        /// including the Companies row; mode 1 keeps users, mainOptions and the Companies row; mode
        /// 2 or higher removes only schedule levels and groups. Each statement commits separately,
        /// and exceptions propagate to the caller.
        /// </summary>
        public void CompaniesLevelsDelete1SQL(ref SqlConnection myConnection, int id, int mode)
        {

            string s;
            SqlCommand sql;

            List<int> lsg = new List<int>();
            // Each reader is closed before the recursive or helper calls that follow it, since
            // those calls issue their own commands on this connection.
            s = "SELECT * FROM Companies WHERE ((Companies.master_companyID)=@id);";
            sql = new SqlCommand(s);
            sql.Connection = myConnection;
            sql.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
            SqlDataReader rdr = sql.ExecuteReader();
            while (rdr.Read())
            {
                // Only the first column, by position, is taken as the id. Zero and null are
                // skipped, so no call is ever made with 0.
                int i1 = 0;
                if (!rdr.IsDBNull(0)) i1 = rdr.GetInt32(0);
                if (i1 != 0) lsg.Add(i1);
            }
            rdr.Close();
            rdr.Dispose();
            sql.Dispose();

            // The recursion relies on master_companyID links forming a tree. Children are fully
            // handled before this company's own rows are touched.
            for (int i = 0; i < lsg.Count; i++)
            {
                CompaniesLevelsDelete1SQL(ref myConnection, lsg[i], mode);
            }
            lsg = new List<int>();
            s = "SELECT * FROM ScheduleLevels WHERE ((ScheduleLevels.company_ID)=@id);";
            sql = new SqlCommand(s);
            sql.Connection = myConnection;
            sql.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
            rdr = sql.ExecuteReader();
            while (rdr.Read())
            {
                int i1 = 0;
                if (!rdr.IsDBNull(0)) i1 = rdr.GetInt32(0);
                if (i1 != 0) lsg.Add(i1);

            }
            rdr.Close();
            rdr.Dispose();
            sql.Dispose();

            // Each level is handed to ScheduleLevelsDelete1SQL, which decides what else is removed
            // along with it.
            for (int i = 0; i < lsg.Count; i++)
            {
                ScheduleLevelsDelete1SQL(ref myConnection, lsg[i]);
            }
            lsg = new List<int>();
            s = "SELECT * FROM ScheduleGroups WHERE ((ScheduleGroups.company_ID)=@id);";
            sql = new SqlCommand(s);
            sql.Connection = myConnection;
            sql.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
            rdr = sql.ExecuteReader();
            while (rdr.Read())
            {
                int i1 = 0;
                if (!rdr.IsDBNull(0)) i1 = rdr.GetInt32(0);
                if (i1 != 0) lsg.Add(i1);
            }
            rdr.Close();
            rdr.Dispose();
            sql.Dispose();

            // Group items are removed per group using the negated id as SEID, so group 7 clears
            // SEID -7. No walk through the level column is needed, because the query above already
            // listed every group of the company.
            for (int i = 0; i < lsg.Count; i++)
            {
                int id1 = -lsg[i];
                s = "DELETE FROM ScheduleElementItems WHERE ((SEID)=@SEID);";
                sql = new SqlCommand(s);
                sql.Connection = myConnection;
                sql.Parameters.Add("@SEID", System.Data.SqlDbType.Int).Value = id1;
                sql.ExecuteNonQuery();
                sql.Dispose();
            }

            // A single statement then removes all of the company's groups at once.
            s = "DELETE FROM ScheduleGroups WHERE (((company_ID)=@id));";
            sql = new SqlCommand(s);
            sql.Connection = myConnection;
            sql.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
            sql.ExecuteNonQuery();
            sql.Dispose();

            // A mode below 2 also removes the company's media items.
            if (mode < 2)
            {
                s = "DELETE FROM MediaItems WHERE (((MediaItems.company_ID)=@id));";
                sql = new SqlCommand(s);
                sql.Connection = myConnection;
                sql.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                sql.ExecuteNonQuery();
                sql.Dispose();

                // These cleanups are not limited to this company. They remove rows in each table
                // whose reference matches no remaining MediaItems compteur, whichever company
                // owned them. They must run after the MediaItems delete so that the ids just
                // removed count as missing.
                s = "DELETE FROM RensDate WHERE numId NOT IN (SELECT compteur FROM MediaItems);";
                sql = new SqlCommand(s);
                sql.Connection = myConnection;
                sql.ExecuteNonQuery();
                sql.Dispose();

                s = "DELETE FROM RensNum WHERE numId NOT IN (SELECT compteur FROM MediaItems);";
                sql = new SqlCommand(s);
                sql.Connection = myConnection;
                sql.ExecuteNonQuery();
                sql.Dispose();

                s = "DELETE FROM RensString WHERE numId NOT IN (SELECT compteur FROM MediaItems);";
                sql = new SqlCommand(s);
                sql.Connection = myConnection;
                sql.ExecuteNonQuery();
                sql.Dispose();

                s = "DELETE FROM RensMemo WHERE numId NOT IN (SELECT compteur FROM MediaItems);";
                sql = new SqlCommand(s);
                sql.Connection = myConnection;
                sql.ExecuteNonQuery();
                sql.Dispose();

                s = "DELETE FROM masterDBKeywords WHERE databaseID NOT IN (SELECT compteur FROM MediaItems);";
                sql = new SqlCommand(s);
                sql.Connection = myConnection;
                sql.ExecuteNonQuery();
                sql.Dispose();

                // A MediasDatabases row is removed if either of its two references no longer
                // exists in MediaItems.
                s = "DELETE FROM MediasDatabases WHERE dataBaseId NOT IN (SELECT compteur FROM MediaItems) OR mediaId NOT IN (SELECT compteur FROM MediaItems);";
                sql = new SqlCommand(s);
                sql.Connection = myConnection;
                sql.ExecuteNonQuery();
                sql.Dispose();

            }

            // Only mode 0 also drops the company's users and mainOptions rows and finally the
            // Companies row itself. That row goes last, after its dependent rows are gone.
            if (mode < 1)
            {
                s = "DELETE FROM users WHERE (((users.company_ID)=@id));";
                sql = new SqlCommand(s);
                sql.Connection = myConnection;
                sql.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                sql.ExecuteNonQuery();
                sql.Dispose();

                s = "DELETE FROM mainOptions WHERE (((mainOptions.company_ID)=@id));";
                sql = new SqlCommand(s);
                sql.Connection = myConnection;
                sql.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                sql.ExecuteNonQuery();
                sql.Dispose();

                s = "DELETE FROM Companies WHERE (((Companies.companyID)=@id));";
                sql = new SqlCommand(s);
                sql.Connection = myConnection;
                sql.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                sql.ExecuteNonQuery();
                sql.Dispose();

            }


        }


    }
}
