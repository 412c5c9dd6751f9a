/*
 * Stores and loads message rows, scheduled jobs, languages, user groups and schedules through OLE
 * DB, using Jet/Access SQL syntax such as DELETE * and #date# literals. Each public entry point
 * switches on TELREVEX.typeDB and hands the CE and SQL Server cases to sibling methods. The
 * default branch opens its own OleDbConnection, runs its statements, catches any exception into
 * this.error, closes the connection in finally, and logs the elapsed milliseconds when
 * TELREVEX.traceDuration is set. The helpers that take a ref OleDbConnection expect the caller to
 * have opened it already, and they let exceptions escape. Inserts fetch the new key with Select
 * @@Identity on the same command and connection, then write it into the object's counter field.
 */
using System;
using System.Web;



using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;

using System.Net.Http;

using System.Security.Cryptography;

//office 365:


namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        //**********************
        // table des TELREVEXMessage
        //**********************

        public void TELREVEXMessageDelete1(ref OleDbConnection myConnection, int id, int dirType)
        {
            // Deletes the MMessages row whose compteur equals id, along with its MMessageItems
            // rows. It works on a connection the caller has already opened and does not catch
            // exceptions. When dirType is 1 it first deletes the children depth-first, and the
            // same dirType is passed down, so every descendant is also searched for children of
            // its own.
            OleDbCommand dirCommand;
            string TQuery;
            if (dirType == 1)
            {
                List<int> TELREVEXMessageIDs = new List<int>();
                //on cherche les dossiers contenus dedans
                TQuery = "SELECT * FROM MMessages WHERE ((MMessages.level)=" + id.ToString() + ");";
                // Children are the rows whose level column equals id. Column 0 of SELECT * is read
                // as each child's key, so this relies on the key being the first column of
                // MMessages.
                dirCommand = new OleDbCommand(TQuery);
                dirCommand.Connection = myConnection;
                OleDbDataReader myReaderD = dirCommand.ExecuteReader();
                while (myReaderD.Read())
                {
                    // A NULL key and a key of 0 are both skipped, so such a row is never deleted
                    // recursively from here.
                    int TELREVEXMessage_ID = 0;
                    if (!myReaderD.IsDBNull(0)) TELREVEXMessage_ID = myReaderD.GetInt32(0);
                    if (TELREVEXMessage_ID != 0) TELREVEXMessageIDs.Add(TELREVEXMessage_ID);
                }//while
                // All child IDs are collected and the reader is closed before any recursive call.
                // The nested commands therefore run on the shared connection only after this
                // reader has finished.
                myReaderD.Close();
                myReaderD.Dispose();
                //****************
                //on les supprime récurssivement
                for (int y = 0; y < TELREVEXMessageIDs.Count; y++)
                {
                    // Example: id 5 has child 8, and 8 has child 12. The call for 8 recurses into
                    // 12 first, so the deletes run in the order 12, then 8, then 5, and each step
                    // removes its items before its own row.
                    TELREVEXMessageDelete1(ref myConnection, TELREVEXMessageIDs[y], dirType);
                }//y
            }//is dir

            //first delete all TELREVEXMessageItems
            //**********************

            TQuery = "DELETE * FROM MMessageItems WHERE (((MMessageItems.dashboard)=" + id.ToString() + "));";
            // The items are removed before the message row, matched where their dashboard column
            // equals the message id. There is no transaction, so if a later step fails, rows
            // already deleted stay deleted.
            dirCommand = new OleDbCommand(TQuery);
            dirCommand.Connection = myConnection;
            dirCommand.ExecuteNonQuery();
            dirCommand.Dispose();

            //then delete TELREVEXMessage
            //**********************
            TQuery = "DELETE * FROM MMessages WHERE (((MMessages.compteur)=" + id.ToString() + "));";
            // The message row itself is removed by its compteur key. A child loop ends once no
            // rows point to this id.
            dirCommand = new OleDbCommand(TQuery);
            dirCommand.Connection = myConnection;
            dirCommand.ExecuteNonQuery();
            dirCommand.Dispose();
        }//TELREVEXMessageDelete1


        /// <summary>
        /// Public delete entry point. In the default branch it wraps TELREVEXMessageDelete1 with
        /// connection handling, error capture and timing. It reports failure only through
        /// this.error and the debug log, never by throwing.
        /// </summary>
        public void TELREVEXMessageDelete(int id,int dirType)
        {
            TELREVEX.AjouteDebug("TELREVEXMessageDelete id="+id.ToString());
            switch (TELREVEX.typeDB)
            {
                case TVTACCESS.CE:
                    TVTMessageDeleteCE(id, dirType);break;
                case TVTACCESS.SQLSERVER:
                    TELREVEXMessageDeleteSQL(id,dirType);break;
                default:
                    OleDbConnection myConnection = null;
                    // The mask clears the sign bit of Environment.TickCount. The logged duration
                    // is the masked end value minus this masked start value, in milliseconds.
                    int ticks = System.Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            // The whole recursive delete shares this one connection. The first
                            // exception stops the remaining deletes and lands in the catch below.
                            TELREVEXMessageDelete1(ref myConnection, id,dirType);
                        }
                    }
                    catch (Exception Ex)
                    {
                        // The exception is swallowed. Callers must inspect this.error to learn
                        // that the delete did not complete.
                        this.error = Ex.Message;
                        TELREVEX.AjouteDebug("TELREVEXMessageDelete error=" + error);
                    }
                    finally
                    {
                        // The connection is closed only if Open succeeded, and it is always
                        // disposed. This also runs when the catch above was taken.
                        if (myConnection != null)
                        {
                            if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                            myConnection.Dispose();
                        }
                    }
                    // Timing is logged after a failure as well, because this block sits outside
                    // the try.
                    if (TELREVEX.traceDuration)
                    {
                        int ticksE = (System.Environment.TickCount & Int32.MaxValue) - ticks;
                        TELREVEX.AjouteDebug("TELREVEXMessageDelete: duration of SQL: " + ticksE.ToString() + "ms");
                    }
                    break;
            }
        }//TELREVEXMessageDelete

        /// <summary>
        /// Inserts one MMessages row for company_ID. Numeric fields are written into the SQL text,
        /// and the name, Bdds and Param1 to Param5 go through positional parameters. After the
        /// insert, the new key is stored in user.compteur.
        /// </summary>
        public void TELREVEXMessageAdd(TELREVEXMessage user,int company_ID)
        {
            switch (TELREVEX.typeDB)
            {
                case TVTACCESS.CE:

                    TVTMessageAddCE(user, company_ID);break;
                case TVTACCESS.SQLSERVER:
                    TELREVEXMessageAddSQL(user, company_ID);break;
                default:

                    OleDbConnection myConnection = null;
                    int ticks = System.Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            //****************
                            //on sauve le couple
                            string TQuery = "INSERT INTO MMessages([company_ID],[name],[Bdds],[Level],[dirType],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                            // Numbers are embedded as quoted text. For example, company_ID 3
                            // becomes '3' and user.level 0 becomes '0'. The three concatenated
                            // values never pass through parameters.
                            TQuery = TQuery + "'" + company_ID.ToString() + "',";
                            TQuery = TQuery + "?,";
                            TQuery = TQuery + "?,";
                            TQuery = TQuery + "'" + user.level.ToString() + "',";
                            TQuery = TQuery + "'" + user.dirType.ToString() + "',";
                            TQuery = TQuery + "?,";
                            TQuery = TQuery + "?,";
                            TQuery = TQuery + "?,";
                            TQuery = TQuery + "?,";
                            TQuery = TQuery + "?);";
                            TELREVEX.AjouteDebug("TELREVEXMessageAdd:" + user.name);
                            OleDbCommand myCommand = new OleDbCommand(TQuery);
                            // OleDb matches ? placeholders by position, not by name. The Add calls
                            // must therefore follow the ? order in the VALUES list: name, Bdds,
                            // then Param1 to Param5. Their sizes are 255 for the first two and
                            // 4000 for each Param.
                            myCommand.Parameters.Add("@name", OleDbType.Char,255).Value=user.name;
                            myCommand.Parameters.Add("@Bdds", OleDbType.Char, 255).Value = user.Bdds;
                            myCommand.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = user.Param1;
                            myCommand.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = user.Param2;
                            myCommand.Parameters.Add("@Param3", OleDbType.Char, 4000).Value = user.Param3;
                            myCommand.Parameters.Add("@Param4", OleDbType.Char, 4000).Value = user.Param4;
                            myCommand.Parameters.Add("@Param5", OleDbType.Char, 4000).Value = user.Param5;

                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            // @@Identity returns the last autonumber generated on this connection.
                            // It must run on the same open connection right after the insert. The
                            // (int) cast expects the scalar to be boxed as Int32.
                            TQuery = "Select @@Identity";
                            myCommand.CommandText = TQuery;
                            // If the insert throws, this line is never reached and user.compteur
                            // keeps its previous value.
                            user.compteur = (int)myCommand.ExecuteScalar();
                            myCommand.Dispose();
                        }
                    }
                    catch (Exception Ex)
                    {
                        this.error = Ex.Message;
                        TELREVEX.AjouteDebug("TELREVEXMessageAdd: error: " + error);

                    }
                    finally
                    {
                        if (myConnection != null)
                        {
                            if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                            myConnection.Dispose();
                        }
                    }
                    if (TELREVEX.traceDuration)
                    {
                        int ticksE = (System.Environment.TickCount & Int32.MaxValue) - ticks;
                        TELREVEX.AjouteDebug("TELREVEXMessageAdd: duration of SQL: " + ticksE.ToString() + "ms");
                    }
                    break;
            }
        }//TELREVEXMessageAdd

        //**********************
        // table des ScheduledJobs
        //**********************

        public List<ScheduledJobs> getScheduledJobsList(int company_ID)
        {
            // Returns the scheduled jobs for one company, sorted by name. In the default branch,
            // an exception leaves whatever rows were read before the failure, and that list is
            // still returned.
            switch (TELREVEX.typeDB)
            {
                case TVTACCESS.CE:
                    return getScheduledJobsListCE(company_ID);
                case TVTACCESS.SQLSERVER:
                    return getScheduledJobsListSQL(company_ID);
                default:
                    List<ScheduledJobs> TELREVEXMessageList = new List<ScheduledJobs>();
                    OleDbConnection myConnection = null;
                    int ticks = System.Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        // Reads use myConnectionStringRead, while the update, add and delete
                        // methods here use myConnectionString.
                        myConnection = new OleDbConnection(myConnectionStringRead);
                        if (myConnection != null)
                        {
                            myConnection.Open();

                            // company_ID is concatenated unquoted into the WHERE clause, and rows
                            // are ordered by the name column.
                            string TQuery = "SELECT * FROM scheduledJobs WHERE ((scheduledJobs.company_ID)=" + company_ID.ToString() + ") ORDER BY scheduledJobs.name;";

                            OleDbCommand myCommand = new OleDbCommand(TQuery);
                            myCommand.Connection = myConnection;
                            OleDbDataReader myReader = myCommand.ExecuteReader();

                            // Fields are mapped by ordinal 0 to 15. The order is compteur,
                            // company_ID, level, name, type, recurType, recurInterval, then
                            // beginDate, endDate, jobDate and lastExecuted, then Param1 to Param5.
                            // The physical column order of scheduledJobs must match this.
                            while (myReader.Read())
                            {
                                ScheduledJobs TELREVEXMessage = new ScheduledJobs();
                                // A NULL column is skipped and leaves the field at the value a new
                                // ScheduledJobs gives it.
                                if (!myReader.IsDBNull(0)) TELREVEXMessage.compteur = myReader.GetInt32(0);
                                if (!myReader.IsDBNull(1)) TELREVEXMessage.company_ID = myReader.GetInt32(1);
                                if (!myReader.IsDBNull(2)) TELREVEXMessage.level = myReader.GetInt32(2);
                                if (!myReader.IsDBNull(3)) TELREVEXMessage.name = myReader.GetString(3);
                                if (!myReader.IsDBNull(4)) TELREVEXMessage.type = myReader.GetInt32(4);
                                if (!myReader.IsDBNull(5)) TELREVEXMessage.recurType = myReader.GetInt32(5);
                                if (!myReader.IsDBNull(6)) TELREVEXMessage.recurInterval = myReader.GetInt32(6);
                                // The four date fields are nullable, as the HasValue checks
                                // elsewhere show. A NULL date column therefore leaves them unset.
                                if (!myReader.IsDBNull(7)) TELREVEXMessage.beginDate = myReader.GetDateTime(7);
                                if (!myReader.IsDBNull(8)) TELREVEXMessage.endDate = myReader.GetDateTime(8);
                                if (!myReader.IsDBNull(9)) TELREVEXMessage.jobDate = myReader.GetDateTime(9);
                                if (!myReader.IsDBNull(10)) TELREVEXMessage.lastExecuted = myReader.GetDateTime(10);

                                if (!myReader.IsDBNull(11)) TELREVEXMessage.Param1 = myReader.GetString(11);
                                if (!myReader.IsDBNull(12)) TELREVEXMessage.Param2 = myReader.GetString(12);
                                if (!myReader.IsDBNull(13)) TELREVEXMessage.Param3 = myReader.GetString(13);
                                if (!myReader.IsDBNull(14)) TELREVEXMessage.Param4 = myReader.GetString(14);
                                if (!myReader.IsDBNull(15)) TELREVEXMessage.Param5 = myReader.GetString(15);
                                
                                TELREVEXMessageList.Add(TELREVEXMessage);
                            }//while
                            // The reader is closed only on success. After an exception, disposing
                            // the connection in finally is what releases it.
                            myReader.Close();
                            myReader.Dispose();

                        }//if myConnection != null
                    }
                    catch (Exception Ex)
                    {
                        this.error = Ex.Message;
                        TELREVEX.AjouteDebug(error);
                    }
                    finally
                    {
                        if (myConnection != null)
                        {
                            if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                            myConnection.Dispose();
                        }
                    }
                    if (TELREVEX.traceDuration)
                    {
                        int ticksE = (System.Environment.TickCount & Int32.MaxValue) - ticks;
                        TELREVEX.AjouteDebug("getTELREVEXMessageList: duration of SQL: " + ticksE.ToString() + "ms");
                    }
                    return TELREVEXMessageList;
            }
        }//getScheduledJobsList

        /// <summary>
        /// Overwrites every stored column of the scheduledJobs row matching user.compteur except
        /// company_ID. If no row has that key, the UPDATE changes nothing and raises no error.
        /// </summary>
        public void ScheduledJobsUpdate(ScheduledJobs user)
        {
            switch (TELREVEX.typeDB)
            {
                case TVTACCESS.CE:
                    ScheduledJobsUpdateCE(user); break;
                case TVTACCESS.SQLSERVER:
                    ScheduledJobsUpdateSQL(user); break;
                default:
                    OleDbConnection myConnection = null;
                    int ticks = System.Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            string TQuery;

                            string beginDateS;
                            string endDateS;
                            string jobDateS;
                            string lastExecutedS;


                            // Missing dates get defaults. beginDate, jobDate and lastExecuted
                            // become 2000-01-01 00:00, and endDate becomes 2040-01-01 00:00. After
                            // a save, a null date reads back as one of these values instead of
                            // NULL. The format also drops seconds, so 14:05:37 is stored as 14:05.
                            if (user.beginDate.HasValue) beginDateS = user.beginDate.Value.ToString("yyyy-MM-dd HH:mm"); else beginDateS = new DateTime(2000, 1, 1).ToString("yyyy-MM-dd HH:mm");
                            if (user.endDate.HasValue) endDateS = user.endDate.Value.ToString("yyyy-MM-dd HH:mm"); else endDateS = new DateTime(2040, 1, 1).ToString("yyyy-MM-dd HH:mm");
                            if (user.jobDate.HasValue) jobDateS = user.jobDate.Value.ToString("yyyy-MM-dd HH:mm"); else jobDateS = new DateTime(2000, 1, 1).ToString("yyyy-MM-dd HH:mm");
                            if (user.lastExecuted.HasValue) lastExecutedS = user.lastExecuted.Value.ToString("yyyy-MM-dd HH:mm"); else lastExecutedS = new DateTime(2000, 1, 1).ToString("yyyy-MM-dd HH:mm");


                            // The only placeholders are name, which is the first ?, and Param1 to
                            // Param5, which are the last five. The parameter Add calls below
                            // follow that same order.
                            TQuery = "UPDATE scheduledJobs SET scheduledJobs.[name]=?";
                            TQuery = TQuery + ",scheduledJobs.[level]='" + user.level.ToString() + "'";
                            TQuery = TQuery + ",scheduledJobs.[type]='" + user.type.ToString() + "'";
                            TQuery = TQuery + ",scheduledJobs.[recurType]='" + user.recurType.ToString() + "'";
                            TQuery = TQuery + ",scheduledJobs.[recurInterval]='" + user.recurInterval.ToString() + "'";
                            // Dates go into the SQL as #yyyy-MM-dd HH:mm# literals, not as
                            // parameters.
                            TQuery = TQuery + ",scheduledJobs.[beginDate]=#" + beginDateS + "#";
                            TQuery = TQuery + ",scheduledJobs.[endDate]=#" + endDateS + "#";
                            TQuery = TQuery + ",scheduledJobs.[jobDate]=#" + jobDateS + "#";
                            TQuery = TQuery + ",scheduledJobs.[lastExecuted]=#" + lastExecutedS + "#";

                            TQuery = TQuery + ",scheduledJobs.[Param1]=?";
                            TQuery = TQuery + ",scheduledJobs.[Param2]=?";
                            TQuery = TQuery + ",scheduledJobs.[Param3]=?";
                            TQuery = TQuery + ",scheduledJobs.[Param4]=?";
                            TQuery = TQuery + ",scheduledJobs.[Param5]=?";

                            // The row is chosen by its compteur key, concatenated unquoted into
                            // the WHERE clause.
                            TQuery = TQuery + " WHERE ((scheduledJobs.compteur)=" + user.compteur.ToString() + ");";

                            OleDbCommand myCommand = new OleDbCommand(TQuery);
                            // A null name or Param is sent as an empty string. Such a column
                            // becomes "" rather than NULL after an update.
                            myCommand.Parameters.Add("@name", OleDbType.Char, 255).Value = user.name ?? "";
                            myCommand.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = user.Param1 ?? "";
                            myCommand.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = user.Param2 ?? "";
                            myCommand.Parameters.Add("@Param3", OleDbType.Char, 4000).Value = user.Param3 ?? "";
                            myCommand.Parameters.Add("@Param4", OleDbType.Char, 4000).Value = user.Param4 ?? "";
                            myCommand.Parameters.Add("@Param5", OleDbType.Char, 4000).Value = user.Param5 ?? "";
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                        }//if myConnection != null
                    }
                    catch (Exception Ex)
                    {

                        // Failures are stored in this.error and logged. The method returns
                        // normally, so callers cannot tell a failed update from a successful one
                        // without checking error.
                        this.error = Ex.Message;
                        TELREVEX.AjouteDebug("ScheduledJobsUpdate: error: " + error);

                    }
                    finally
                    {
                        if (myConnection != null)
                        {
                            if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                            myConnection.Dispose();
                        }
                    }
                    if (TELREVEX.traceDuration)
                    {
                        int ticksE = (System.Environment.TickCount & Int32.MaxValue) - ticks;
                        TELREVEX.AjouteDebug("ScheduledJobsUpdate: duration of SQL: " + ticksE.ToString() + "ms");
                    }
                    break;
            }
        }//ScheduledJobsUpdate

        /// <summary>
        /// Deletes from scheduledJobs on a connection the caller has already opened, and lets
        /// exceptions escape. An id of 0 is a special case: it removes every row in the table,
        /// across all companies, instead of one job.
        /// </summary>
        public void ScheduledJobsDelete1(ref OleDbConnection myConnection, int id)
        {
            //delete ScheduledJobs
            //**********************

            string TQuery;
            // Example: id 0 produces DELETE * FROM scheduledJobs with no WHERE clause. Any other
            // id, such as 42, deletes only the row whose compteur is 42.
            if (id == 0)
                TQuery = "DELETE * FROM scheduledJobs;";
            else
                TQuery = "DELETE * FROM scheduledJobs WHERE (((scheduledJobs.compteur)=" + id.ToString() + "));";

            OleDbCommand TheCommand = new OleDbCommand(TQuery);
            TheCommand.Connection = myConnection;
            TheCommand.ExecuteNonQuery();
            TheCommand.Dispose();
        }//ScheduledJobsDelete1

        /// <summary>
        /// Public delete entry point for scheduled jobs. In the default branch, passing 0 empties
        /// the whole table through ScheduledJobsDelete1.
        /// </summary>
        public void ScheduledJobsDelete(int id)
        {
            TELREVEX.AjouteDebug("ScheduledJobsDelete id=" + id.ToString());
            switch (TELREVEX.typeDB)
            {
                case TVTACCESS.CE:
                    ScheduledJobsDeleteCE(id); break;
                case TVTACCESS.SQLSERVER:
                    ScheduledJobsDeleteSQL(id); break;
                default:
                    OleDbConnection myConnection = null;
                    int ticks = System.Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            // The helper runs a single statement, so there is nothing to roll back
                            // if it fails. Failure shows up only in this.error.
                            ScheduledJobsDelete1(ref myConnection, id);
                        }
                    }
                    catch (Exception Ex)
                    {
                        this.error = Ex.Message;
                        TELREVEX.AjouteDebug("ScheduledJobsDelete error=" + error);
                    }
                    finally
                    {
                        if (myConnection != null)
                        {
                            if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                            myConnection.Dispose();
                        }
                    }
                    if (TELREVEX.traceDuration)
                    {
                        int ticksE = (System.Environment.TickCount & Int32.MaxValue) - ticks;
                        TELREVEX.AjouteDebug("ScheduledJobsDelete: duration of SQL: " + ticksE.ToString() + "ms");
                    }
                    break;
            }
        }//ScheduledJobsDelete

        /// <summary>
        /// Same flow as TELREVEXMessageAdd: dates get the same defaults as in ScheduledJobsUpdate,
        /// and the new id is written back into user.compteur.
        /// </summary>
        public void ScheduledJobsdAdd(ScheduledJobs user,int company_ID)
        {
            switch (TELREVEX.typeDB)
            {
                case TVTACCESS.CE:
                    ScheduledJobsAddCE(user, company_ID);break;
                case TVTACCESS.SQLSERVER:
                    ScheduledJobsAddSQL(user, company_ID);break;
                default:
                    OleDbConnection myConnection = null;
                    int ticks = System.Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            //****************
                            //on sauve le couple

                            string beginDateS;
                            string endDateS;
                            string jobDateS;
                            string lastExecutedS;


                            if (user.beginDate.HasValue) beginDateS = user.beginDate.Value.ToString("yyyy-MM-dd HH:mm"); else beginDateS = new DateTime(2000, 1, 1).ToString("yyyy-MM-dd HH:mm");
                            if (user.endDate.HasValue) endDateS = user.endDate.Value.ToString("yyyy-MM-dd HH:mm"); else endDateS = new DateTime(2040, 1, 1).ToString("yyyy-MM-dd HH:mm");
                            if (user.jobDate.HasValue) jobDateS = user.jobDate.Value.ToString("yyyy-MM-dd HH:mm"); else jobDateS = new DateTime(2000, 1, 1).ToString("yyyy-MM-dd HH:mm");
                            if (user.lastExecuted.HasValue) lastExecutedS = user.lastExecuted.Value.ToString("yyyy-MM-dd HH:mm"); else lastExecutedS = new DateTime(2000, 1, 1).ToString("yyyy-MM-dd HH:mm");


                            // The column list puts company_ID and level first and name third. name
                            // is still the first ? in VALUES, so adding @name first keeps the
                            // positional parameters aligned. The last five ? belong to Param1 to
                            // Param5.
                            string TQuery = "INSERT INTO scheduledJobs([company_ID],[level],[name],[type],[recurType],[recurInterval],[beginDate],[endDate],[jobDate],[lastExecuted],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                            TQuery = TQuery + "'" + company_ID.ToString() + "',";
                            TQuery = TQuery + "'" + user.level.ToString() + "',";
                            TQuery = TQuery + "?,";
                            TQuery = TQuery + "'" + user.type.ToString() + "',";
                            TQuery = TQuery + "'" + user.recurType.ToString() + "',";
                            TQuery = TQuery + "'" + user.recurInterval.ToString() + "',";
                            TQuery = TQuery + "#" + beginDateS + "#,";
                            TQuery = TQuery + "#" + endDateS + "#,";
                            TQuery = TQuery + "#" + jobDateS + "#,";
                            TQuery = TQuery + "#" + lastExecutedS + "#,";
                            TQuery = TQuery + "?,";
                            TQuery = TQuery + "?,";
                            TQuery = TQuery + "?,";
                            TQuery = TQuery + "?,";
                            TQuery = TQuery + "?);";
                            // The job name is logged before the insert runs, so the log line
                            // appears even if the insert then fails.
                            TELREVEX.AjouteDebug("ScheduledJobsAdd:" + user.name);
                            OleDbCommand myCommand = new OleDbCommand(TQuery);
                            myCommand.Parameters.Add("@name", OleDbType.Char, 255).Value = user.name ?? "";
                            myCommand.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = user.Param1 ?? "";
                            myCommand.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = user.Param2 ?? "";
                            myCommand.Parameters.Add("@Param3", OleDbType.Char, 4000).Value = user.Param3 ?? "";
                            myCommand.Parameters.Add("@Param4", OleDbType.Char, 4000).Value = user.Param4 ?? "";
                            myCommand.Parameters.Add("@Param5", OleDbType.Char, 4000).Value = user.Param5 ?? "";
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            // The identity query must run on this same connection before the
                            // finally block closes it. Otherwise it would not return the key of
                            // this insert.
                            TQuery = "Select @@Identity";
                            myCommand.CommandText = TQuery;
                            user.compteur = (int)myCommand.ExecuteScalar();
                            myCommand.Dispose();
                        }
                    }
                    catch (Exception Ex)
                    {
                        this.error = Ex.Message;
                        TELREVEX.AjouteDebug("ScheduledJobsAdd: error: " + error);
                    }
                    finally
                    {
                        if (myConnection != null)
                        {
                            if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                            myConnection.Dispose();
                        }
                    }
                    if (TELREVEX.traceDuration)
                    {
                        int ticksE = (System.Environment.TickCount & Int32.MaxValue) - ticks;
                        TELREVEX.AjouteDebug("ScheduledJobsAdd: duration of SQL: " + ticksE.ToString() + "ms");
                    }
                    break;
            }
        }//ScheduledJobsAdd


        //**********************
        // table des langue
        //**********************

        public List<TELREVEXLangue> getTELREVEXLangue()
        {

            // Returns all languages sorted by their order column. In the default branch, if the
            // table is empty, it first inserts a single default French entry. A fresh database
            // therefore always comes back with at least one language unless an error occurs.
            switch (TELREVEX.typeDB)
            {
                case TVTACCESS.CE:
                    return getTVTLangueCE();
                case TVTACCESS.SQLSERVER:
                    return getTELREVEXLangueSQL();
                default:
                    List<TELREVEXLangue> TELREVEXMessageList = new List<TELREVEXLangue>();
                    OleDbConnection myConnection = null;
                    int ticks = System.Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionStringRead);
                        if (myConnection != null)
                        {
                            myConnection.Open();

                            // order is used as a column name here without brackets, unlike in the
                            // INSERT and UPDATE statements below, where it is written [order].
                            string TQuery = "SELECT * FROM Languages ORDER BY Languages.order;";

                            OleDbCommand myCommand = new OleDbCommand(TQuery);
                            myCommand.Connection = myConnection;
                            OleDbDataReader myReader = myCommand.ExecuteReader();

                            // Columns are read by ordinal: compteur, name, extension, Default,
                            // filename, order. A NULL column leaves the field unset on the new
                            // object.
                            while (myReader.Read())
                            {
                                TELREVEXLangue TELREVEXMessage = new TELREVEXLangue();
                                if (!myReader.IsDBNull(0)) TELREVEXMessage.compteur = myReader.GetInt32(0);
                                if (!myReader.IsDBNull(1)) TELREVEXMessage.name = myReader.GetString(1);
                                if (!myReader.IsDBNull(2)) TELREVEXMessage.extension = myReader.GetString(2);
                                if (!myReader.IsDBNull(3)) TELREVEXMessage.Default = myReader.GetInt32(3);
                                if (!myReader.IsDBNull(4)) TELREVEXMessage.filename = myReader.GetString(4);
                                if (!myReader.IsDBNull(5)) TELREVEXMessage.order = myReader.GetInt32(5);

                                TELREVEXMessageList.Add(TELREVEXMessage);
                            }//while
                            myReader.Close();
                            myReader.Dispose();
                            //s'il n'y a pas de langue on crée le français
                            if (TELREVEXMessageList.Count == 0)
                            {

                                // Runs only when the SELECT returned no rows. Only name, extension
                                // and filename are inserted, so Default and order receive whatever
                                // the table gives them.
                                TQuery = "INSERT INTO Languages([name],[extension],[filename]) VALUES (";
                                TQuery = TQuery + "?,";
                                TQuery = TQuery + "?,";
                                TQuery = TQuery + "?);";
                                myCommand = new OleDbCommand(TQuery);
                                myCommand.Parameters.Add("@name", OleDbType.Char,50).Value = "Français";
                                myCommand.Parameters.Add("@extension", OleDbType.Char, 50).Value = "FR";
                                myCommand.Parameters.Add("@filename", OleDbType.Char, 255).Value = "France.png";
                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();
                                TQuery = "Select @@Identity"; myCommand.CommandText = TQuery;
                                // Convert.ToInt32 accepts the identity scalar whatever numeric
                                // type the provider boxes it as. The returned object gets only
                                // compteur, name, extension and filename set here.
                                TELREVEXLangue warte = new TELREVEXLangue(); warte.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                                warte.name= "Français";
                                warte.extension = "FR";
                                warte.filename = "France.png";
                                TELREVEXMessageList.Add(warte);
                                myCommand.Dispose();
                            }

                        }//if myConnection != null
                    }
                    catch (Exception Ex)
                    {
                        // On error, the list holds the rows read before the failure, or nothing if
                        // the failure came first. If the seed insert itself failed, no French
                        // entry is added.
                        this.error = Ex.Message;
                        TELREVEX.AjouteDebug(error);
                    }
                    finally
                    {
                        if (myConnection != null)
                        {
                            if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                            myConnection.Dispose();
                        }
                    }
                    if (TELREVEX.traceDuration)
                    {
                        int ticksE = (System.Environment.TickCount & Int32.MaxValue) - ticks;
                        TELREVEX.AjouteDebug("getTELREVEXMessageList: duration of SQL: " + ticksE.ToString() + "ms");
                    }
                    return TELREVEXMessageList;
            }
        }//getTELREVEXLangue

        /// <summary>
        /// Saves a language edit set in one connection. Entries in ldi with compteur 0 are
        /// inserted, and the rest of ldi are updated by key. Entries in ldiD are then deleted by
        /// key. The result is true only if at least one insert ran; updates and deletes do not
        /// change it.
        /// </summary>
        public bool TELREVEXLangueUpdateAll(HeadTELREVEXLangue langues)
        {
            switch (TELREVEX.typeDB)
            {

                case TVTACCESS.CE:
                    return TVTLangueUpdateAllCE(langues);

                case TVTACCESS.SQLSERVER:
                    return TELREVEXLangueUpdateAllSQL(langues);
                default:

                    bool oneTELREVEXMessageIsUpdated = false;
                    OleDbConnection myConnection = null;
                    int ticks = System.Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();

                            // A null or empty ldi skips straight to the deletions.
                            if (langues.ldi != null && langues.ldi.Count > 0)
                            {
                                for (int i = 0; i < langues.ldi.Count; i++)
                                {
                                    TELREVEXLangue user = langues.ldi[i];
                                    // Example: ldi holds an entry with compteur 0 and one with
                                    // compteur 7. The first is inserted and receives its new key,
                                    // the second updates row 7, and the method returns true.
                                    if (user.compteur == 0)
                                    {
                                        string TQuery = "INSERT INTO Languages([Default],[order],[name],[extension],[filename]) VALUES (";
                                        // Default and order are embedded as quoted text. The three
                                        // text fields are the ?s, filled in the order name,
                                        // extension, filename.
                                        TQuery = TQuery + "'" + user.Default.ToString() + "',";
                                        TQuery = TQuery + "'" + user.order.ToString() + "',";
                                        TQuery = TQuery + "?,";
                                        TQuery = TQuery + "?,";
                                        TQuery = TQuery + "?);";
                                        OleDbCommand myCommand = new OleDbCommand(TQuery);
                                        myCommand.Parameters.Add("@name", OleDbType.Char, 255).Value = user.name;
                                        myCommand.Parameters.Add("@extension", OleDbType.Char, 255).Value = user.extension;
                                        myCommand.Parameters.Add("@filename", OleDbType.Char, 255).Value = user.filename;
                                        myCommand.Connection = myConnection;
                                        myCommand.ExecuteNonQuery();
                                        TQuery = "Select @@Identity"; myCommand.CommandText = TQuery;
                                        // The new key is written into user.compteur. The same cast
                                        // to int as in the other inserts applies.
                                        user.compteur = (int)myCommand.ExecuteScalar();
                                        myCommand.Dispose();
                                        oneTELREVEXMessageIsUpdated = true;
                                    }//is new TELREVEXMessage
                                    else
                                    {
                                        // Placeholders appear in the order name, extension,
                                        // filename, matching the three Add calls. Default and
                                        // order are concatenated between them.
                                        string TQuery = "UPDATE Languages SET Languages.[name]=?";
                                        TQuery = TQuery + ",Languages.[Default]='" + user.Default.ToString() + "'";
                                        TQuery = TQuery + ",Languages.[order]='" + user.order.ToString() + "'";
                                        TQuery = TQuery + ",Languages.[extension]=?";
                                        TQuery = TQuery + ",Languages.[filename]=?";
                                        TQuery = TQuery + " WHERE ((Languages.Compteur)=" + user.compteur.ToString() + ");";

                                        OleDbCommand myCommand = new OleDbCommand(TQuery);
                                        myCommand.Parameters.Add("@name", OleDbType.Char, 255).Value = user.name;
                                        myCommand.Parameters.Add("@extension", OleDbType.Char, 255).Value = user.extension;
                                        myCommand.Parameters.Add("@filename", OleDbType.Char, 255).Value = user.filename;
                                        myCommand.Connection = myConnection;
                                        myCommand.ExecuteNonQuery();
                                        myCommand.Dispose();
                                    }
                                }//i
                            }//if ldi...

                            // Deletions run after all inserts and updates. An entry listed in both
                            // ldi and ldiD is therefore saved first and then removed.
                            if (langues.ldiD != null && langues.ldiD.Count > 0)
                            {
                                for (int i = 0; i < langues.ldiD.Count; i++)
                                {
                                    TELREVEXLangue user = langues.ldiD[i];
                                    //on le délete
                                    OleDbCommand myCommand;
                                    // Each deletion matches only on the entry's compteur. An entry
                                    // whose compteur is still 0 deletes nothing unless a row has
                                    // key 0.
                                    string TQuery = "DELETE * FROM Languages WHERE (((Languages.compteur)=" + user.compteur.ToString() + "));";
                                    myCommand = new OleDbCommand(TQuery);
                                    myCommand.Connection = myConnection;
                                    myCommand.ExecuteNonQuery();
                                    myCommand.Dispose();

                                }//i
                            }//if ldiD...

                        }//if myConnection != null
                    }
                    catch (Exception Ex)
                    {

                        // Unlike the other methods here, this catch only records this.error and
                        // writes no debug line. The return value reflects whatever inserts had
                        // succeeded before the failure.
                        this.error = Ex.Message;

                    }
                    finally
                    {
                        if (myConnection != null)
                        {
                            if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                            myConnection.Dispose();
                        }
                    }
                    if (TELREVEX.traceDuration)
                    {
                        int ticksE = (System.Environment.TickCount & Int32.MaxValue) - ticks;
                        TELREVEX.AjouteDebug("TELREVEXMessageUpdate: duration of SQL: " + ticksE.ToString() + "ms");
                    }
                    return oneTELREVEXMessageIsUpdated;
            }
        }//TELREVEXLangueUpdateAll

        //**********************
        // table des TELREVEXUserGroup
        //**********************

        public List<TELREVEXUserGroup> getTELREVEXUserGroupList()
        {
            // Returns every user group sorted by name, with its rights flags. In the default
            // branch, an error returns the groups read before the failure.
            switch (TELREVEX.typeDB)
            {
                case TVTACCESS.CE:
                    return getTVTUserGroupListCE();
                case TVTACCESS.SQLSERVER:
                    return getTELREVEXUserGroupListSQL();
                default:
                    List<TELREVEXUserGroup> TELREVEXUserGroupList = new List<TELREVEXUserGroup>();
                    OleDbConnection myConnection = null;
                    int ticks = System.Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionStringRead);
                        if (myConnection != null)
                        {
                            myConnection.Open();

                            string TQuery = "SELECT * FROM usersgroups ORDER BY usersgroups.name;";

                            OleDbCommand myCommand = new OleDbCommand(TQuery);
                            myCommand.Connection = myConnection;
                            OleDbDataReader myReader = myCommand.ExecuteReader();

                            while (myReader.Read())
                            {
                                TELREVEXUserGroup TELREVEXUserGroup = new TELREVEXUserGroup();
                                // Columns 0 to 3 are Compteur, Name, description and log. Each is
                                // set only when it is not NULL.
                                if (!myReader.IsDBNull(0)) TELREVEXUserGroup.Compteur = myReader.GetInt32(0);
                                if (!myReader.IsDBNull(1)) TELREVEXUserGroup.Name = myReader.GetString(1);
                                if (!myReader.IsDBNull(2)) TELREVEXUserGroup.description = myReader.GetString(2);
                                if (!myReader.IsDBNull(3)) TELREVEXUserGroup.log = myReader.GetInt32(3);

                                // Rights[1] to Rights[39] are filled from ordinals 4 to 42,
                                // following the rule Rights[j] = column 3 + j. For example, j = 1
                                // reads column 4 and j = 39 reads column 42. Rights[0] is never
                                // set here. The Rights array must have at least 40 elements.
                                int j = 0;
                                j = 1;
                                while (j < 40)
                                {
                                    // There is no IsDBNull check. A NULL or non-boolean rights
                                    // column throws, which ends the whole read and sends control
                                    // to the catch.
                                    TELREVEXUserGroup.Rights[j] = myReader.GetBoolean(3 + j);
                                    j++;
                                }
                                TELREVEXUserGroupList.Add(TELREVEXUserGroup);
                            }//while
                            myReader.Close();
                            myReader.Dispose();

                        }//if myConnection != null
                    }
                    catch (Exception Ex)
                    {
                        this.error = Ex.Message;
                        TELREVEX.AjouteDebug(error);
                    }
                    finally
                    {
                        if (myConnection != null)
                        {
                            if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                            myConnection.Dispose();
                        }
                    }
                    if (TELREVEX.traceDuration)
                    {
                        int ticksE = (System.Environment.TickCount & Int32.MaxValue) - ticks;
                        TELREVEX.AjouteDebug("getTELREVEXUserGroupList: duration of SQL: " + ticksE.ToString() + "ms");
                    }
                    return TELREVEXUserGroupList;
            }
        }//getTELREVEXUserGroupList

        //schedules
        public Schedule readSchedule(OleDbDataReader myReader)
        {
            // Builds a Schedule from the current row of a reader, so the caller must already have
            // called Read and got true. The columns are read by ordinal 0 to 6 with no null
            // checks, so a NULL column throws to the caller.
            Schedule sch = new Schedule();
            sch.CompteurS = myReader.GetInt32(0);
            sch.SName= myReader.GetString(1);
            sch.SDay= myReader.GetDateTime(2);
            sch.SDefaultSchedule= myReader.GetInt32(3);
            sch.SType= myReader.GetInt32(4);
            sch.SDValid= myReader.GetDateTime(5);
            sch.SLevel= myReader.GetInt32(6);
            // These two fields are not stored in the table. They always start at 0 for every row
            // read.
            sch.STypeTrouve = 0;
            sch.TrouveCompteurS = 0;
            return sch;
        }//readSchedule

        public void creeSchedule(ref OleDbConnection myConnection, ref Schedule s)
        {
            // Inserts s into Schedules on a connection the caller has already opened, and stores
            // the new key in s.CompteurS. Exceptions escape to the caller.
            string TQuery;

            // Both dates are formatted to the minute and embedded as #...# literals, so seconds
            // are lost. For example, 09:30:59 is stored as 09:30.
            string SDayS = s.SDay.ToString("yyyy-MM-dd HH:mm");
            string SDValidS = s.SDValid.ToString("yyyy-MM-dd HH:mm");

            TQuery = "INSERT INTO Schedules([SName],[SDay],[SDefaultSchedule],[SType],[SDValid],[SLevel]) VALUES (";
            TQuery = TQuery + "?,";
            TQuery = TQuery + "#" + SDayS + "#,";
            TQuery = TQuery + "'" + s.SDefaultSchedule.ToString() + "',";
            TQuery = TQuery + "'" + s.SType.ToString() + "',";
            TQuery = TQuery + "#" + SDValidS + "#,";
            TQuery = TQuery + "'" + s.SLevel.ToString() + "');";
            // The logged SQL shows the literal ? for SName, because the name is sent only through
            // the parameter.
            TELREVEX.AjouteDebug("creeSchedule:" + TQuery);

            // A null SName is replaced with "" on the caller's Schedule itself, not only in the
            // value sent to the database.
            if (s.SName == null) s.SName = "";
            OleDbCommand myCommand = new OleDbCommand(TQuery);
            myCommand.Parameters.Add("@SName", OleDbType.Char, 50).Value = s.SName;

            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            TQuery = "Select @@Identity";
            myCommand.CommandText = TQuery;
            // The new key is written back through s. Passing s to updateSchedule afterwards would
            // then update this same row.
            s.CompteurS = (int)myCommand.ExecuteScalar();
            myCommand.Dispose();

        }//creeSchedule

        /// <summary>
        /// Rewrites every stored column of the Schedules row matching s.CompteurS, on a connection
        /// the caller has already opened. If no row matches, nothing changes and no error is
        /// raised.
        /// </summary>
        public void updateSchedule(ref OleDbConnection myConnection, ref Schedule s)
        {
            string TQuery;

            string SDayS = s.SDay.ToString("yyyy-MM-dd HH:mm");
            string SDValidS = s.SDValid.ToString("yyyy-MM-dd HH:mm");

            TQuery = "UPDATE Schedules SET Schedules.[SName]=?,";
            TQuery = TQuery + " Schedules.[SDay]=#" + SDayS + "#,";
            TQuery = TQuery + " Schedules.[SDefaultSchedule]='" + s.SDefaultSchedule.ToString() + "',";
            TQuery = TQuery + " Schedules.[SType]='" + s.SType.ToString() + "',";
            TQuery = TQuery + " Schedules.[SDValid]=#" + SDValidS + "#,";
            TQuery = TQuery + " Schedules.[SLevel]='" + s.SLevel.ToString() + "'";
            // The row is selected by CompteurS, concatenated unquoted. SName is the only
            // positional parameter.
            TQuery = TQuery + " WHERE ((Schedules.CompteurS)=" + s.CompteurS.ToString() + ");";
            TELREVEX.AjouteDebug("updateSchedule:" + TQuery);

            if (s.SName == null) s.SName = "";
            OleDbCommand myCommand = new OleDbCommand(TQuery);
            myCommand.Parameters.Add("@SName", OleDbType.Char, 50).Value = s.SName;
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }//updateSchedule

        public void updateScheduleOuCree(ref OleDbConnection myConnection, ref Schedule s)
        {

            // A CompteurS of 0 marks an unsaved schedule. Because creeSchedule fills CompteurS
            // with the new key, a second call with the same s performs an update instead of
            // inserting a duplicate.
            if (s.CompteurS == 0)
            {
                creeSchedule(ref myConnection, ref s);
            }//new item
            else
            {
                updateSchedule(ref myConnection, ref s);
            }//is a valid id
        }//updateScheduleOuCree


    }//class TVToolsLocalDatabase
}//namespace
