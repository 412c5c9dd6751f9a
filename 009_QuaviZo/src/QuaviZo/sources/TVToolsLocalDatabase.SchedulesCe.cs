/*
 * Reads and writes scheduled jobs, languages, user groups and schedules in a SQL Server Compact
 * database through SqlCe commands. Most public methods open their own connection: selects use
 * myConnectionStringRead and writes use myConnectionString. On failure they store the exception
 * message in the shared error field, close and dispose the connection in finally, and, when
 * TVT.traceDuration is set, pass the elapsed milliseconds to TVT.AjouteDebug. The delete helper
 * and the schedule helpers instead run on a connection the caller has already opened. After an
 * insert, the new identity is read with @@Identity on the same connection and written back into
 * the object.
 */
using Azure.Core;
using Newtonsoft.Json;
using Azure.Identity;
using System;
using System.Text;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.Sql;
using System.Data.SqlServerCe;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Returns the scheduled jobs of one company, sorted by name. If an error occurs, it
        /// returns the rows read so far, which may be none, and sets error instead of throwing.
        /// </summary>
        public List<ScheduledJobs> getScheduledJobsListCE(int company_ID)
        {
            List<ScheduledJobs> myUsers = new List<ScheduledJobs>();
            SqlCeConnection myConnection = null;
            // Masking with Int32.MaxValue clears the sign bit, so the start tick count is never
            // negative. The same mask is applied to the end value before subtracting.
            int tickCount = Environment.TickCount & Int32.MaxValue;
            try
            {
                // Reads go through the separate read connection string. Writes in this class use
                // myConnectionString.
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string my_command = "";
                    // company_ID is an int, so its ToString text holds only digits and an optional
                    // minus sign. For example, 12 gives the filter "company_ID)=12".
                    my_command = "SELECT * FROM scheduledJobs WHERE ((scheduledJobs.company_ID)=" + company_ID.ToString() + ") ORDER BY scheduledJobs.name;";

                    // make command and reader 
                    SqlCeCommand myUsersListCommand = new SqlCeCommand(my_command);
                    myUsersListCommand.Connection = myConnection;
                    // SELECT * is mapped by column position, not by name. The columns of
                    // scheduledJobs must therefore appear in the order compteur, company_ID,
                    // level, name, type, recurType, recurInterval, the four dates, then Param1 to
                    // Param5.
                    SqlCeDataReader myReader = myUsersListCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        ScheduledJobs myUser = new ScheduledJobs();
                        // A NULL column leaves the field at the value ScheduledJobs gives it on
                        // construction. No placeholder is stored in its place.
                        if (!myReader.IsDBNull(0))
                            myUser.compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1))
                            myUser.company_ID = myReader.GetInt32(1);
                        if (!myReader.IsDBNull(2))
                            myUser.level = myReader.GetInt32(2);
                        if (!myReader.IsDBNull(3))
                            myUser.name = myReader.GetString(3);
                        if (!myReader.IsDBNull(4))
                            myUser.type = myReader.GetInt32(4);
                        if (!myReader.IsDBNull(5))
                            myUser.recurType = myReader.GetInt32(5);
                        if (!myReader.IsDBNull(6))
                            myUser.recurInterval = myReader.GetInt32(6);
                        if (!myReader.IsDBNull(7))
                            myUser.beginDate = myReader.GetDateTime(7);
                        if (!myReader.IsDBNull(8))
                            myUser.endDate = myReader.GetDateTime(8);
                        if (!myReader.IsDBNull(9))
                            myUser.jobDate = myReader.GetDateTime(9);
                        if (!myReader.IsDBNull(10))
                            myUser.lastExecuted = myReader.GetDateTime(10);
                        if (!myReader.IsDBNull(11))
                            myUser.Param1 = myReader.GetString(11);
                        if (!myReader.IsDBNull(12))
                            myUser.Param2 = myReader.GetString(12);
                        if (!myReader.IsDBNull(13))
                            myUser.Param3 = myReader.GetString(13);
                        if (!myReader.IsDBNull(14))
                            myUser.Param4 = myReader.GetString(14);
                        if (!myReader.IsDBNull(15))
                            myUser.Param5 = myReader.GetString(15);
                        // Each row is added once it is fully read. If a later row throws, the rows
                        // before it stay in the list the method returns.
                        myUsers.Add(myUser);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception x)
            {
                // error holds only the most recent failure message. Nothing in these methods
                // clears it after a call succeeds, so callers cannot rely on it alone to detect
                // success.
                error = x.Message;
                TVT.AjouteDebug("getScheduledJobsListCE: error:" + error);
            }
            finally
            {
                // The connection may be null or closed here if the constructor or Open threw. That
                // is why both state checks come before Dispose.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            // Example: a start mask of 1000 and an end mask of 1250 give a duration of 250 ms.
            if (TVT.traceDuration)
            {
                int tickCountEnd = (Environment.TickCount & Int32.MaxValue) - tickCount;
                TVT.AjouteDebug("getScheduledJobsList: duration of SQL: " + tickCountEnd.ToString() + "ms");
            }
            return myUsers;
        }
        /// <summary>
        /// Writes every editable column of an existing job, identified by user.compteur. If no row
        /// has that compteur, nothing is updated and no error is raised.
        /// </summary>
        public void ScheduledJobsUpdateCE(ScheduledJobs user)
        {
            SqlCeConnection myConnection = null;
            int tickCount = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string commandUpdate11;

                    // A null date is replaced with a fixed fallback date, so the column never
                    // receives NULL from this method. The format keeps minutes and drops seconds;
                    // for example, 14:05:37 is written as "14:05".
                    string beginDate = (user.beginDate != null ? user.beginDate.Value : new DateTime(2000, 1, 1)).ToString("yyyy-MM-dd HH:mm");
                    string endDate = (user.endDate != null ? user.endDate.Value : new DateTime(2040, 1, 1)).ToString("yyyy-MM-dd HH:mm");
                    string jobDate = (user.jobDate != null ? user.jobDate.Value : new DateTime(2000, 1, 1)).ToString("yyyy-MM-dd HH:mm");
                    string lastExecuted = (user.lastExecuted != null ? user.lastExecuted.Value : new DateTime(2000, 1, 1)).ToString("yyyy-MM-dd HH:mm");


                    
                    // The ? markers are positional. The first is name and the next five are Param1
                    // to Param5, and the Parameters.Add calls below must follow that same order.
                    commandUpdate11 = "UPDATE scheduledJobs SET scheduledJobs.[name]=?" +
                        ",scheduledJobs.[level]='" + user.level.ToString() + "'" +
                        ",scheduledJobs.[type]='" + user.type.ToString() + "'" +
                        ",scheduledJobs.[recurType]='" + user.recurType.ToString() + "'" +
                        ",scheduledJobs.[recurInterval]='" + user.recurInterval.ToString() + "'" +
                        ",scheduledJobs.[beginDate]='" + beginDate + "'" +
                        ",scheduledJobs.[endDate]='" + endDate + "'" +
                        ",scheduledJobs.[jobDate]='" + jobDate + "'" +
                        ",scheduledJobs.[lastExecuted]='" + lastExecuted + "'" +
                        ",scheduledJobs.[Param1]=?" +
                        ",scheduledJobs.[Param2]=?" +
                        ",scheduledJobs.[Param3]=?" +
                        ",scheduledJobs.[Param4]=?" +
                        ",scheduledJobs.[Param5]=?" +
                        " WHERE ((scheduledJobs.compteur)=" + user.compteur.ToString() + ");";
                    

                    SqlCeCommand myCommandUpdate11 = new SqlCeCommand(commandUpdate11);
                    // The parameters are added in placeholder order. A null string is sent as
                    // DBNull.Value, so the column is stored as NULL rather than failing.
                    myCommandUpdate11.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = (object)user.name ?? DBNull.Value;
                    myCommandUpdate11.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = (object)user.Param1 ?? DBNull.Value;
                    myCommandUpdate11.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = (object)user.Param2 ?? DBNull.Value;
                    myCommandUpdate11.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = (object)user.Param3 ?? DBNull.Value;
                    myCommandUpdate11.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = (object)user.Param4 ?? DBNull.Value;
                    myCommandUpdate11.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = (object)user.Param5 ?? DBNull.Value;
                    myCommandUpdate11.Connection = myConnection;
                    // compteur itself is never in the SET list, so this update cannot change the
                    // job's identity.
                    myCommandUpdate11.ExecuteNonQuery();
                    myCommandUpdate11.Dispose();
                }
            }
            catch (Exception x)
            {
                error = x.Message;
                TVT.AjouteDebug("ScheduledJobsUpdate: error: " + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }

            }

            if (TVT.traceDuration)
            {
                int tickCountEnd = (Environment.TickCount & Int32.MaxValue) - tickCount;
                TVT.AjouteDebug("ScheduledJobsUpdate: duration of SQL: " + tickCountEnd.ToString() + "ms");
            }
        }
        /// <summary>
        /// Runs a delete on a connection the caller has already opened; this method neither opens
        /// nor closes it. Exceptions are not caught here and go straight to the caller.
        /// </summary>
        public void ScheduledJobsDelete1CE(ref SqlCeConnection myConnection, int id)
        {
            string sql;
            // An id of 0 removes every row in scheduledJobs. Any other value removes only the row
            // with that Compteur.
            if (id == 0)//delete all
                sql = "DELETE FROM scheduledJobs;";
            else
                sql = "DELETE FROM scheduledJobs WHERE (((scheduledJobs.Compteur)=" + id.ToString() + "));";
            SqlCeCommand myCommandDelete = new SqlCeCommand(sql);
            myCommandDelete.Connection = myConnection;
            myCommandDelete.ExecuteNonQuery();
            myCommandDelete.Dispose();
        }
        /// <summary>
        /// Opens a write connection, deletes one job (or every job when id is 0) through
        /// ScheduledJobsDelete1CE, then closes it.
        /// </summary>
        public void ScheduledJobsDeleteCE(int id)
        {
            SqlCeConnection myConnection = null;
            int tickCount = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    ScheduledJobsDelete1CE(ref myConnection, id);
                }
            }
            catch (Exception x)
            {
                // Unlike the other methods, a failure here only sets error and does not report it
                // through TVT.AjouteDebug.
                error = x.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int tickCountEnd = (Environment.TickCount & Int32.MaxValue) - tickCount;
                TVT.AjouteDebug("ScheduledJobsDelete: duration of SQL: " + tickCountEnd.ToString() + "ms");
            }
        }
        /// <summary>
        /// Inserts a new job under the given company_ID, which is used in place of user.company_ID.
        /// On success, it writes the generated key into user.compteur.
        /// </summary>
        public void ScheduledJobsAddCE(ScheduledJobs user, int company_ID)
        {
            SqlCeConnection myConnection = null;
            int tickCount = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string commandInsert11 = "";

                    // The same fallback dates and minute-precision format are used here as in
                    // ScheduledJobsUpdateCE, so an added job and an updated job store null dates
                    // the same way.
                    string beginDate = (user.beginDate != null ? user.beginDate.Value : new DateTime(2000, 1, 1)).ToString("yyyy-MM-dd HH:mm");
                    string endDate = (user.endDate != null ? user.endDate.Value : new DateTime(2040, 1, 1)).ToString("yyyy-MM-dd HH:mm");
                    string jobDate = (user.jobDate != null ? user.jobDate.Value : new DateTime(2000, 1, 1)).ToString("yyyy-MM-dd HH:mm");
                    string lastExecuted = (user.lastExecuted != null ? user.lastExecuted.Value : new DateTime(2000, 1, 1)).ToString("yyyy-MM-dd HH:mm");


                    commandInsert11 = "INSERT INTO scheduledJobs([company_ID],[level],[name],[type],[recurType],[recurInterval],[beginDate],[endDate],[jobDate],[lastExecuted],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                    commandInsert11 = commandInsert11 + "'" + company_ID.ToString() + "',";
                    commandInsert11 = commandInsert11 + "'" + user.level.ToString() + "',";
                    // This ? is the third column, name. The five trailing ? markers are Param1 to
                    // Param5, in the same order as the Add calls below.
                    commandInsert11 += "?,";
                    commandInsert11 = commandInsert11 + "'" + user.type.ToString() + "',";
                    commandInsert11 = commandInsert11 + "'" + user.recurType.ToString() + "',";
                    commandInsert11 = commandInsert11 + "'" + user.recurInterval.ToString() + "',";
                    commandInsert11 = commandInsert11 + "'" + beginDate + "',";
                    commandInsert11 = commandInsert11 + "'" + endDate + "',";
                    commandInsert11 = commandInsert11 + "'" + jobDate + "',";
                    commandInsert11 = commandInsert11 + "'" + lastExecuted + "',";
                    commandInsert11 += "?,";
                    commandInsert11 += "?,";
                    commandInsert11 += "?,";
                    commandInsert11 += "?,";
                    commandInsert11 += "?);";

                    TVT.AjouteDebug("ScheduledJobsAdd:" + user.name);

                    SqlCeCommand myCommandInsert11 = new SqlCeCommand(commandInsert11);
                    // Parameter order must match the placeholder order: name first, then Param1 to
                    // Param5. A null value is sent as DBNull.Value.
                    myCommandInsert11.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = (object)user.name ?? DBNull.Value;
                    myCommandInsert11.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = (object)user.Param1 ?? DBNull.Value;
                    myCommandInsert11.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = (object)user.Param2 ?? DBNull.Value;
                    myCommandInsert11.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = (object)user.Param3 ?? DBNull.Value;
                    myCommandInsert11.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = (object)user.Param4 ?? DBNull.Value;
                    myCommandInsert11.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = (object)user.Param5 ?? DBNull.Value;
                    myCommandInsert11.Connection = myConnection;
                    myCommandInsert11.ExecuteNonQuery();

                    // @@Identity is read on the same open connection, straight after the insert.
                    // The value is the key of the row just added, before any other insert can
                    // replace it.
                    string command = "Select @@Identity";
                    myCommandInsert11.CommandText = command;
                    // If the insert throws, this line is skipped and user.compteur keeps its
                    // previous value.
                    user.compteur = Convert.ToInt32(myCommandInsert11.ExecuteScalar());

                    myCommandInsert11.Dispose();
                }
            }
            catch (Exception x)
            {
                error = x.Message;
                TVT.AjouteDebug("ScheduledJobsAdd: error: " + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }

            }

            if (TVT.traceDuration)
            {
                int tickCountEnd = (Environment.TickCount & Int32.MaxValue) - tickCount;
                TVT.AjouteDebug("ScheduledJobsAdd: duration of SQL: " + tickCountEnd.ToString() + "ms");
            }
        }

        /// <summary>
        /// Returns all languages sorted by order1. When the table is empty, it first inserts one
        /// default row and returns that row, so a successful call on an empty table still yields
        /// one entry.
        /// </summary>
        public List<TVTLangue> getTVTLangueCE()
        {
            List<TVTLangue> myUsers = new List<TVTLangue>();
            SqlCeConnection myConnection = null;
            int tickCount = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // The columns are read by position as compteur, name, extension, Default,
                    // filename and order1.
                    string my_command = "SELECT * FROM Languages ORDER BY Languages.order1;";

                    // make command and reader 
                    SqlCeCommand myUsersListCommand = new SqlCeCommand(my_command);
                    myUsersListCommand.Connection = myConnection;
                    SqlCeDataReader myReader = myUsersListCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        TVTLangue myUser = new TVTLangue();
                        if (!myReader.IsDBNull(0))
                            myUser.compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1))
                            myUser.name = myReader.GetString(1);
                        if (!myReader.IsDBNull(2))
                            myUser.extension = myReader.GetString(2);
                        if (!myReader.IsDBNull(3))
                            myUser.Default = myReader.GetInt32(3);
                        if (!myReader.IsDBNull(4))
                            myUser.filename = myReader.GetString(4);
                        if (!myReader.IsDBNull(5))
                            myUser.order = myReader.GetInt32(5);
                        myUsers.Add(myUser);
                    }
                    myReader.Close();
                    myReader.Dispose();

                    // The read connection is closed and disposed before being replaced. A second
                    // connection is then opened on the write connection string, because the seed
                    // row is an insert.
                    if (myUsers.Count == 0)
                    {
                        if (myConnection.State == System.Data.ConnectionState.Open)
                        {
                            myConnection.Close();
                        }
                        myConnection.Dispose();
                        myConnection = new SqlCeConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            string commandInsert11 = "";
                            commandInsert11 = "INSERT INTO Languages([name],[extension ],[filename]) VALUES (";

                            commandInsert11 += "?,";
                            commandInsert11 += "?,";
                            commandInsert11 += "?);";

                            //execution d'une commande simple
                            myUsersListCommand = new SqlCeCommand(commandInsert11);
                            // The three ? markers are bound in the order name, extension,
                            // filename.
                            myUsersListCommand.Parameters.Add("@name", SqlDbType.NVarChar, 50).Value = "Français";
                            myUsersListCommand.Parameters.Add("@extension", SqlDbType.NVarChar, 50).Value = "FR";
                            myUsersListCommand.Parameters.Add("@filename", SqlDbType.NVarChar, 50).Value = "France.png";
                            myUsersListCommand.Connection = myConnection;
                            myUsersListCommand.ExecuteNonQuery();
                            string command = "Select @@Identity";
                            myUsersListCommand.CommandText = command;
                            // The returned object is built in memory from the same literals that
                            // were inserted. Only compteur comes from the database; Default and
                            // order keep their constructor values.
                            TVTLangue myUser = new TVTLangue();
                            myUser.compteur = Convert.ToInt32(myUsersListCommand.ExecuteScalar());
                            myUser.name = "Français";
                            myUser.extension = "FR";
                            myUser.filename = "France.png";
                            myUsers.Add(myUser);
                            myUsersListCommand.Dispose();
                        }
                    }

                }
            }
            catch (Exception x)
            {
                error = x.Message;
                TVT.AjouteDebug("getTVTLangueCE: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int tickCountEnd = (Environment.TickCount & Int32.MaxValue) - tickCount;
                TVT.AjouteDebug("getTVTDashboardList: duration of SQL: " + tickCountEnd.ToString() + "ms");
            }
            return myUsers;
        }
        /// <summary>
        /// Applies a batch of language edits in one connection. Each entry in ldi with compteur 0
        /// is inserted, and any other entry updates the row with that key. Afterwards, each entry
        /// in ldiD is deleted by key.
        /// </summary>
        public bool TVTLangueUpdateAllCE(HeadTVTLangue dashboard)
        {
            SqlCeConnection myConnection = null;
            int tickCount = Environment.TickCount & Int32.MaxValue;
            // result becomes true only when at least one insert runs. A batch with only updates or
            // deletes returns false even when it succeeds.
            bool result = false;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    //parcourt les objets et applique
                    if (dashboard.ldi != null && dashboard.ldi.Count > 0)
                    {
                        // Each entry runs as its own command with no enclosing transaction. If one
                        // command throws, the commands before it stay applied and the rest of the
                        // batch is skipped.
                        for (int i = 0; i < dashboard.ldi.Count; i++)
                        {
                            TVTLangue user = dashboard.ldi[i];

                            string commandInsert11;
                            string commandUpdate11;


                            //l'id spécifie si l'objet est à mettre à jour ou à créer
                            if (user.compteur == 0)//alors on crée
                            {
                                // The ? markers map to name, extension and filename, in the order
                                // the parameters are added.
                                commandInsert11 = "INSERT INTO Languages([Default],[order1],[name],[extension],[filename]) VALUES (";
                                commandInsert11 = commandInsert11 + "'" + user.Default.ToString() + "',";
                                commandInsert11 = commandInsert11 + "'" + user.order.ToString() + "',";
                                commandInsert11 += "?,";
                                commandInsert11 += "?,";
                                commandInsert11 += "?);";

                                SqlCeCommand myCommandInsert11 = new SqlCeCommand(commandInsert11);
                                // These values are passed as they are, with no conversion to
                                // DBNull. A null name, extension or filename is therefore handed
                                // to the provider unchanged.
                                myCommandInsert11.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                                myCommandInsert11.Parameters.Add("@extension", SqlDbType.NVarChar, 255).Value = user.extension;
                                myCommandInsert11.Parameters.Add("@filename", SqlDbType.NVarChar, 255).Value = user.filename;
                                myCommandInsert11.Connection = myConnection;
                                myCommandInsert11.ExecuteNonQuery();

                                //on récupère l'id
                                string command = "Select @@Identity";
                                myCommandInsert11.CommandText = command;
                                // The generated key is written back into the list entry. A caller
                                // holding the same HeadTVTLangue sees new rows as existing ones
                                // afterwards.
                                user.compteur = Convert.ToInt32(myCommandInsert11.ExecuteScalar());
                                myCommandInsert11.Dispose();
                                result = true;
                            }
                            else//on met à jour
                            {
                                // The ? markers map, in order, to name, extension and filename.
                                commandUpdate11 = "UPDATE Languages SET Languages.[name]=?";
                                commandUpdate11 = commandUpdate11 + ",Languages.[Default]='" + user.Default.ToString() + "'";
                                commandUpdate11 = commandUpdate11 + ",Languages.[order1]='" + user.order.ToString() + "'";
                                commandUpdate11 += ",Languages.[extension]=?";
                                commandUpdate11 += ",Languages.[filename]=?";
                                commandUpdate11 = commandUpdate11 + " WHERE ((Languages.Compteur)=" + user.compteur.ToString() + ");";
                              
                                SqlCeCommand myCommandUpdate11 = new SqlCeCommand(commandUpdate11);
                                myCommandUpdate11.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                                myCommandUpdate11.Parameters.Add("@extension", SqlDbType.NVarChar, 4000).Value = user.extension;
                                myCommandUpdate11.Parameters.Add("@filename", SqlDbType.NVarChar, 4000).Value = user.filename;
                                myCommandUpdate11.Connection = myConnection;

                                //execution de la commande
                                myCommandUpdate11.ExecuteNonQuery();
                                myCommandUpdate11.Dispose();
                            }
                        }
                    }
                    // Deletes run only after all inserts and updates, using the same open
                    // connection.
                    if (dashboard.ldiD != null && dashboard.ldiD.Count > 0)
                    {
                        //on supprime les objets à supprimer
                        for (int i = 0; i < dashboard.ldiD.Count; i++)
                        {
                            TVTLangue user = dashboard.ldiD[i];
                            // Only compteur is used to pick the row. A compteur of 0 matches no
                            // row produced by the insert above, which always receives a generated
                            // key.
                            SqlCeCommand myCommandDelete = new SqlCeCommand("DELETE FROM Languages WHERE (((Languages.compteur)=" + user.compteur.ToString() + "));");
                            myCommandDelete.Connection = myConnection;
                            myCommandDelete.ExecuteNonQuery();
                            myCommandDelete.Dispose();
                        }
                    }

                }
            }
            catch (Exception x)
            {
                // A failure only sets error; it is not passed to TVT.AjouteDebug. result reflects
                // whether any insert ran before the exception.
                error = x.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int tickCountEnd = (Environment.TickCount & Int32.MaxValue) - tickCount;
                TVT.AjouteDebug("TVTDashboardUpdate: duration of SQL: " + tickCountEnd.ToString() + "ms");
            }

            return result;
        }

        /// <summary>
        /// Returns all user groups sorted by name, each with up to 39 boolean rights read from the
        /// columns that follow log.
        /// </summary>
        public List<TVTUserGroup> getTVTUserGroupListCE()
        {
            List<TVTUserGroup> myUsers = new List<TVTUserGroup>();
            SqlCeConnection myConnection = null;
            int tickCount = Environment.TickCount & Int32.MaxValue;
            try
            {
                // Columns are read by position as Compteur, Name, description and log, followed by
                // the rights columns starting at position 4.
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string my_command = "SELECT * FROM usersgroups ORDER BY usersgroups.name;";

                    // make command and reader 
                    SqlCeCommand myUsersListCommand = new SqlCeCommand(my_command);
                    myUsersListCommand.Connection = myConnection;
                    SqlCeDataReader myReader = myUsersListCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        TVTUserGroup myUser = new TVTUserGroup();
                        if (!myReader.IsDBNull(0))
                            myUser.Compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1))
                            myUser.Name = myReader.GetString(1);
                        if (!myReader.IsDBNull(2))
                            myUser.description = myReader.GetString(2);
                        if (!myReader.IsDBNull(3))
                            myUser.log = myReader.GetInt32(3);

                        int i = 0;
                        // Rights index i is read from column 3 + i, so Rights[1] comes from column
                        // 4 and Rights[39] from column 42. Rights[0] is never set here, and Rights
                        // must hold at least 40 entries.
                        for (i = 1; i < 40; i++)
                        {
                            //if the value is present in the database, fill the list
                            if (myReader.IsDBNull(3 + i))
                            {
                                // The first NULL ends the loop for that row. For example, if
                                // column 6 (i = 3) is NULL, only Rights[1] and Rights[2] are
                                // filled, and the remaining entries keep their prior values.
                                break;
                            }
                            else
                                myUser.Rights[i] = myReader.GetBoolean(3 + i);
                        }
                        myUsers.Add(myUser);
                    }
                    myReader.Close();
                    myReader.Dispose();

                }
            }
            catch (Exception x)
            {
                error = x.Message;
                TVT.AjouteDebug("getTVTUserGroupListCE: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int tickCountEnd = (Environment.TickCount & Int32.MaxValue) - tickCount;
                TVT.AjouteDebug("getTVTUserGroupList: duration of SQL: " + tickCountEnd.ToString() + "ms");
            }
            return myUsers;
        }


      

        /// <summary>
        /// Builds a Schedule from the reader's current row. The caller must already have called
        /// Read with a true result, and the row must hold the seven Schedule columns in this order.
        /// No column is checked for NULL, so a NULL value throws.
        /// </summary>
        public Schedule readScheduleCE(SqlCeDataReader myReader)
        {
            Schedule s = new Schedule();
            s.CompteurS = myReader.GetInt32(0);
            s.SName = myReader.GetString(1);
            s.SDay = myReader.GetDateTime(2);
            s.SDefaultSchedule = myReader.GetInt32(3);
            s.SType = myReader.GetInt32(4);
            s.SDValid = myReader.GetDateTime(5);
            s.SLevel = myReader.GetInt32(6);
            // The two matching fields are reset to 0, so every Schedule read here starts with
            // nothing matched.
            s.STypeTrouve = 0;
            s.TrouveCompteurS = 0;
            return s;
        }
        /// <summary>
        /// Inserts s on the caller's open connection and writes the new key into s.CompteurS.
        /// Exceptions are not caught here and reach the caller.
        /// </summary>
        public void creeScheduleCE(ref SqlCeConnection myConnection, ref Schedule s)
        {
            string commandInsert;
            // SDay and SDValid are stored at minute precision; seconds are dropped by the format.
            string SDayt = s.SDay.ToString("yyyy-MM-dd HH:mm");
            string SDValidt = s.SDValid.ToString("yyyy-MM-dd HH:mm");

            commandInsert = "INSERT INTO Schedules([SName],[SDay],[SDefaultSchedule],[SType],[SDValid],[SLevel]) VALUES (";
            commandInsert += "?,";
            commandInsert = commandInsert + "'" + SDayt + "',";
            commandInsert = commandInsert + "'" + s.SDefaultSchedule.ToString() + "',";
            commandInsert = commandInsert + "'" + s.SType.ToString() + "',";
            commandInsert = commandInsert + "'" + SDValidt + "',";
            commandInsert = commandInsert + "'" + s.SLevel.ToString() + "');";

            // The logged text shows ? in place of the name, because the name is bound as a
            // parameter.
            TVT.AjouteDebug("creeSchedule:" + commandInsert);
            // A null name is stored as an empty string instead of NULL. Because s is passed by
            // ref, the caller's object also ends up with SName set to "".
            if (s.SName == null)
                s.SName = "";

            SqlCeCommand myCommandInsert = new SqlCeCommand(commandInsert);
            myCommandInsert.Parameters.Add("@SName", SqlDbType.NVarChar, 50).Value = s.SName;
            myCommandInsert.Connection = myConnection;

            myCommandInsert.ExecuteNonQuery();

            string command = "Select @@Identity";
            myCommandInsert.CommandText = command;
            // The key comes from @@Identity on the same connection, so it is the key of this
            // insert.
            s.CompteurS = Convert.ToInt32(myCommandInsert.ExecuteScalar());
            myCommandInsert.Dispose();
        }
        /// <summary>
        /// Rewrites every stored field of the schedule whose CompteurS matches s. If no row
        /// matches, nothing is updated and no error is raised.
        /// </summary>
        public void updateScheduleCE(ref SqlCeConnection myConnection, ref Schedule s)
        {
            string commandUpdate;
            string SDayt = s.SDay.ToString("yyyy-MM-dd HH:mm");
            string SDValidt = s.SDValid.ToString("yyyy-MM-dd HH:mm");

            commandUpdate = "UPDATE Schedules SET Schedules.[SName]=?,";
            commandUpdate = commandUpdate + " Schedules.[SDay]='" + SDayt + "',";
            commandUpdate = commandUpdate + " Schedules.[SDefaultSchedule]='" + s.SDefaultSchedule.ToString() + "',";
            commandUpdate = commandUpdate + " Schedules.[SType]='" + s.SType.ToString() + "',";
            commandUpdate = commandUpdate + " Schedules.[SDValid]='" + SDValidt + "',";
            commandUpdate = commandUpdate + " Schedules.[SLevel]='" + s.SLevel.ToString() + "'";
            // CompteurS is an int, so its ToString text holds only digits and an optional minus
            // sign.
            commandUpdate = commandUpdate + " WHERE ((Schedules.CompteurS)=" + s.CompteurS.ToString() + ");";

            TVT.AjouteDebug("updateSchedule:" + commandUpdate);
            if (s.SName == null)
                s.SName = "";

            SqlCeCommand myCommandUpdate = new SqlCeCommand(commandUpdate);
            myCommandUpdate.Parameters.Add("@SName", SqlDbType.NVarChar, 50).Value = s.SName;
            myCommandUpdate.Connection = myConnection;

            //execution de la commande
            myCommandUpdate.ExecuteNonQuery();
            myCommandUpdate.Dispose();
        }
        /// <summary>
        /// A CompteurS of 0 marks a schedule not yet stored, so it is inserted. Any other value
        /// updates the existing row. After an insert, s.CompteurS holds the new key, so a second
        /// call with the same s updates that row.
        /// </summary>
        public void updateScheduleOuCreeCE(ref SqlCeConnection myConnection, ref Schedule s)
        {
            if (s.CompteurS == 0)
                creeScheduleCE(ref myConnection, ref s);
            else
                updateScheduleCE(ref myConnection, ref s);
        }


    }
}
