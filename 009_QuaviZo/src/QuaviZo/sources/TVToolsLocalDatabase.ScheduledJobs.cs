/*
 * Reads and writes the message-tree, scheduled-job, language and user-group tables through OleDb,
 * with parameterised SQL statements. Each public method first checks TVT.typeDB: 1 hands the call
 * to the matching method with suffix CE, 2 to the one with suffix SQL, and any other value runs
 * the OleDb code shown here. Every OleDb path opens its own connection, traps any exception into
 * the shared error field instead of throwing, and closes the connection in finally. When
 * TVT.traceDuration is set, it also logs the elapsed milliseconds. Row readers map columns by
 * position, so the table layouts must keep their column order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlServerCe;
using System.Data.Sql;
using System.Data.OleDb;
using System.Net.Mail;
using ChilkatDotNet48;
using Azure.Core;
using Azure.Identity;
using Newtonsoft.Json.Linq;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
        {
        /// <summary>
        /// Rewrites the MMessages row whose Compteur equals user.compteur, setting name, Bdds,
        /// Level, dirType and Param1 to Param5; failures end up only in the error field.
        /// </summary>
        public void TVTMessageUpdate(TVTMessage user)
            {
            // отредактировать запись в таблице TVTMessage
            // ----------------------------------------
            switch (TVT.typeDB) 
                {
                case 1:
                    TVTMessageUpdateCE(user);
                    return;
                case 2:
                    TVTMessageUpdateSQL(user);
                    return;
                default:
                    break;
                }

            OleDbConnection myConnection = null;
            // Masking with Int32.MaxValue clears the sign bit, so the start stamp is never
            // negative even after Environment.TickCount wraps; if the masked counter wraps between
            // the two reads, the difference comes out negative.
            int timebegin = (System.Environment.TickCount & Int32.MaxValue);
            try
                {
                // Writes use myConnectionString, while the list readers use
                // myConnectionStringRead.
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // OleDb binds the ? markers by position, not by the names given to
                    // Parameters.Add, so the values added below must follow the order of the
                    // markers in this text: name, Bdds, Param1 to Param5. Level and dirType are
                    // written as quoted literals, so they take no parameter.
                    string sqlst = "UPDATE MMessages SET MMessages.[name]=?,MMessages.[Bdds]=?";
                    sqlst += ",MMessages.[Level]='" + user.level.ToString() + "'";
                    sqlst += ",MMessages.[dirType]='" + user.dirType.ToString() + "'";
                    sqlst += ",MMessages.[Param1]=?";
                    sqlst += ",MMessages.[Param2]=?";
                    sqlst += ",MMessages.[Param3]=?";
                    sqlst += ",MMessages.[Param4]=?";
                    sqlst += ",MMessages.[Param5]=?";
                    // The key goes into the text as a number; if it matches no row, the UPDATE
                    // changes nothing and no error is set.
                    sqlst += " WHERE ((MMessages.Compteur)=" + user.compteur.ToString() + ");";
                    // The logged text still holds the ? markers, not the values bound to them.
                    TVT.AjouteDebug("TVTMessage:" + sqlst);
                    OleDbCommand myCommand1 = new OleDbCommand(sqlst);
                    // Seven parameters for seven markers, in marker order; the sizes 255 and 4000
                    // are the lengths declared for the bound values.
                    myCommand1.Parameters.Add("@name", System.Data.OleDb.OleDbType.Char, 255).Value = user.name;
                    myCommand1.Parameters.Add("@Bdds", System.Data.OleDb.OleDbType.Char, 255).Value = user.Bdds;
                    myCommand1.Parameters.Add("@Param1", System.Data.OleDb.OleDbType.Char, 4000).Value = user.Param1;
                    myCommand1.Parameters.Add("@Param2", System.Data.OleDb.OleDbType.Char, 4000).Value = user.Param2;
                    myCommand1.Parameters.Add("@Param3", System.Data.OleDb.OleDbType.Char, 4000).Value = user.Param3;
                    myCommand1.Parameters.Add("@Param4", System.Data.OleDb.OleDbType.Char, 4000).Value = user.Param4;
                    myCommand1.Parameters.Add("@Param5", System.Data.OleDb.OleDbType.Char, 4000).Value = user.Param5;
                    myCommand1.Connection = myConnection;
                    myCommand1.ExecuteNonQuery();
                    myCommand1.Dispose();
                }
                }
            catch (Exception ex)
                {
                // The exception is not rethrown: the caller sees a normal return and must inspect
                // error to learn that the update failed.
                error = ex.Message;
                }
            finally
                {
                // Runs on success and on failure alike; the State check avoids closing a
                // connection whose Open call threw.
                if (myConnection != null)
                    {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                    }
                }
            if (TVT.traceDuration)
                {
                // Elapsed milliseconds since timebegin; the log line is written even when the SQL
                // failed.
                int timeend = (System.Environment.TickCount & Int32.MaxValue) - timebegin;
                TVT.AjouteDebug("TVTMessageUpdate: duration of SQL: " + timeend.ToString() + "ms");
                }
            }


        /// <summary>
        /// Deletes message id on a connection the caller has already opened, together with its
        /// MMessageItems rows whose dashboard equals id. With dirType 1 it first deletes, depth
        /// first, every MMessages row whose level points to id. No transaction wraps the
        /// statements, so an exception part-way leaves the deletions already done in place.
        /// </summary>
        public void TVTMessageDelete1(ref OleDbConnection myConnection, int id, int dirType)
            {
            // Only dirType 1 walks child rows. The same dirType is passed into each recursive
            // call, so the whole subtree below id is removed.
            if (dirType == 1)  // удалить вложенные записи
                {
                List<int> listeid1 = new List<int>();
                // Children are the rows whose level column holds the parent's id.
                string sqlst = "SELECT * FROM MMessages WHERE ((MMessages.level)="+id.ToString()+");";
                OleDbCommand myCommand = new OleDbCommand(sqlst);
                myCommand.Connection = myConnection;
                OleDbDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                    {
                    int ident = 0;
                    // Column 0 is taken as the row's key; a NULL or 0 key is skipped and is never
                    // deleted here.
                    if (!myReader.IsDBNull(0)) ident = myReader.GetInt32(0);
                    if (ident != 0)
                        {
                        listeid1.Add(ident);
                        }
                    }
                // The ids are collected and the reader is closed before recursing, because each
                // recursive call runs further commands on the same connection.
                myReader.Close();
                myReader.Dispose();
                // For example, if 5 has children 7 and 8 and 7 has child 9, the rows go in the
                // order 9, 7, 8, and 5 last, once its loop ends.
                for (int i=0;i<listeid1.Count;i++)
                    {
                    TVTMessageDelete1(ref myConnection, listeid1[i], dirType);
                    }
                }
            // Deletes the item rows attached to this message before the message row itself; the
            // DELETE * form is Access/Jet SQL.
            string sqlst1 = "DELETE * FROM MMessageItems WHERE (((MMessageItems.dashboard)="+id.ToString()+"));";
            OleDbCommand myCommand1 = new OleDbCommand(sqlst1);
            myCommand1.Connection = myConnection;
            myCommand1.ExecuteNonQuery();
            myCommand1.Dispose();

            // Deletes the message row last, after its children and items are gone.
            string sqlst2 = "DELETE * FROM MMessages WHERE (((MMessages.compteur)="+id.ToString()+"));";
            OleDbCommand myCommand2 = new OleDbCommand(sqlst2);
            myCommand2.Connection = myConnection;
            myCommand2.ExecuteNonQuery();
            myCommand2.Dispose();
            }


        /// <summary>
        /// Opens a write connection and hands it to TVTMessageDelete1, which does all the work. The
        /// id is logged before dispatch, so it appears for every database type.
        /// </summary>
        public void TVTMessageDelete(int id, int dirType)
            {
            // удалить запись из таблицы TVTMessage
            // ----------------------------------------
            TVT.AjouteDebug("TVTMessageDelete id=" + id.ToString());
            switch (TVT.typeDB)
                {
                case 1:
                    TVTMessageDeleteCE(id, dirType);
                    return;
                case 2:
                    TVTMessageDeleteSQL(id, dirType);
                    return;

                default:
                    break;
                }

            OleDbConnection myConnection = null;
            int timebegin = (System.Environment.TickCount & Int32.MaxValue);
            try
                {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                        // The connection is passed by ref but is not reassigned by
                        // TVTMessageDelete1, so the finally block below still closes the same
                        // object.
                        TVTMessageDelete1(ref myConnection, id, dirType);
                    }
                }
            catch (Exception ex)
                {
                // Unlike some of the other methods, this path both stores and logs the error; any
                // deletions that ran before the exception stay in place.
                error = ex.Message;
                TVT.AjouteDebug("TVTMessageDelete error=" + error);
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
                int timeend = (System.Environment.TickCount & Int32.MaxValue) - timebegin;
                TVT.AjouteDebug("TVTMessageDelete: duration of SQL: " + timeend.ToString() + "ms");
                }
            }


        /// <summary>
        /// Inserts a new MMessages row for company_ID and writes the key the database assigned back
        /// into user.compteur.
        /// </summary>
        public void TVTMessageAdd(TVTMessage user, int company_ID)
        {
            // добавить запись в таблицу TVTMessage
            // ----------------------------------------
            switch (TVT.typeDB)
            {
                case 1:
                    TVTMessageAddCE(user, company_ID);
                    return;
                case 2:
                    TVTMessageAddSQL(user, company_ID);
                    return;

                default:
                    break;
            }

            OleDbConnection myConnection = null;
            int timebegin = (System.Environment.TickCount & Int32.MaxValue);
            try
            {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // company_ID, Level and dirType are inlined as quoted literals; the five other
                    // ? markers are bound in the order name, Bdds, Param1 to Param5.
                    string sqlst = "INSERT INTO MMessages([company_ID],[name],[Bdds],[Level],[dirType],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                    sqlst += "'" + company_ID.ToString() + "',";
                    sqlst += "?,";
                    sqlst += "?,";
                    sqlst += "'" + user.level.ToString() + "',";
                    sqlst += "'" + user.dirType.ToString() + "',";
                    sqlst += "?,";
                    sqlst += "?,";
                    sqlst += "?,";
                    sqlst += "?,";
                    sqlst += "?);";
                    TVT.AjouteDebug("TVTMessageAdd:" + user.name);
                    OleDbCommand myCommand1 = new OleDbCommand(sqlst);
                    // The parameter order here must match the marker order in the INSERT text
                    // above, since OleDb ignores the names.
                    myCommand1.Parameters.Add("@name", System.Data.OleDb.OleDbType.Char, 255).Value = user.name;
                    myCommand1.Parameters.Add("@Bdds", System.Data.OleDb.OleDbType.Char, 255).Value = user.Bdds;
                    myCommand1.Parameters.Add("@Param1", System.Data.OleDb.OleDbType.Char, 4000).Value = user.Param1;
                    myCommand1.Parameters.Add("@Param2", System.Data.OleDb.OleDbType.Char, 4000).Value = user.Param2;
                    myCommand1.Parameters.Add("@Param3", System.Data.OleDb.OleDbType.Char, 4000).Value = user.Param3;
                    myCommand1.Parameters.Add("@Param4", System.Data.OleDb.OleDbType.Char, 4000).Value = user.Param4;
                    myCommand1.Parameters.Add("@Param5", System.Data.OleDb.OleDbType.Char, 4000).Value = user.Param5;
                    myCommand1.Connection = myConnection;
                    myCommand1.ExecuteNonQuery();

                    // @@Identity is asked on the same open connection right after the insert,
                    // because its value is the last autonumber created on that connection.
                    sqlst = "Select @@Identity";
                    myCommand1.CommandText = sqlst;
                    // The (int) cast unboxes the scalar; if it throws, the row is already inserted
                    // but user.compteur keeps its old value and error holds the message.
                    user.compteur = (int)myCommand1.ExecuteScalar();

                    myCommand1.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("TVTMessageAdd: error: " + error);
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
                int timeend = (System.Environment.TickCount & Int32.MaxValue) - timebegin;
                TVT.AjouteDebug("TVTMessageAdd: duration of SQL: " + timeend.ToString() + "ms");
            }
        }


        /// <summary>
        /// Returns every scheduledJobs row for company_ID, sorted by name. On failure it returns
        /// the rows read before the exception; with no matches it returns an empty list, never
        /// null.
        /// </summary>
        public List<ScheduledJobs> getScheduledJobsList(int company_ID)
        {
            // выбор таблице scheduledJobs
            // ----------------------------------------
            switch (TVT.typeDB)
            {
                case 1:
                    return getScheduledJobsListCE(company_ID);
                case 2:
                    return getScheduledJobsListSQL(company_ID);

                default:
                    break;
            }

            List<ScheduledJobs> liste = new List<ScheduledJobs>();
            OleDbConnection myConnection = null;
            int timebegin = (System.Environment.TickCount & Int32.MaxValue);
            try
            {
                // Reads go through myConnectionStringRead.
                myConnection = new OleDbConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // составить полный список по всем фильтрам
                    string sqlst = "SELECT * FROM scheduledJobs WHERE ((scheduledJobs.company_ID)=" + company_ID.ToString() + ") ORDER BY scheduledJobs.name;";

                    // company_ID is an int, so the inlined filter text is always a plain number.
                    OleDbCommand myCommand = new OleDbCommand(sqlst);
                    myCommand.Connection = myConnection;
                    OleDbDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        ScheduledJobs message1 = new ScheduledJobs();
                        // Columns are read by ordinal 0 to 15, so this mapping follows the table's
                        // column order. A NULL column leaves that property at the value new
                        // ScheduledJobs() gives it.
                        if (!myReader.IsDBNull(0)) message1.compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1)) message1.company_ID = myReader.GetInt32(1);
                        if (!myReader.IsDBNull(2)) message1.level = myReader.GetInt32(2);
                        if (!myReader.IsDBNull(3)) message1.name = myReader.GetString(3);
                        if (!myReader.IsDBNull(4)) message1.type = myReader.GetInt32(4);
                        if (!myReader.IsDBNull(5)) message1.recurType = myReader.GetInt32(5);
                        if (!myReader.IsDBNull(6)) message1.recurInterval = myReader.GetInt32(6);
                        if (!myReader.IsDBNull(7)) message1.beginDate = myReader.GetDateTime(7);
                        if (!myReader.IsDBNull(8)) message1.endDate = myReader.GetDateTime(8);
                        if (!myReader.IsDBNull(9)) message1.jobDate = myReader.GetDateTime(9);
                        if (!myReader.IsDBNull(10)) message1.lastExecuted = myReader.GetDateTime(10);
                        if (!myReader.IsDBNull(11)) message1.Param1 = myReader.GetString(11);
                        if (!myReader.IsDBNull(12)) message1.Param2 = myReader.GetString(12);
                        if (!myReader.IsDBNull(13)) message1.Param3 = myReader.GetString(13);
                        if (!myReader.IsDBNull(14)) message1.Param4 = myReader.GetString(14);
                        if (!myReader.IsDBNull(15)) message1.Param5 = myReader.GetString(15);

                        // Each row is added as soon as it has been read, which is why a mid-read
                        // failure still returns a partial list.
                        liste.Add(message1);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                // The message is stored and logged, and the method goes on to return whatever
                // liste holds.
                error = ex.Message;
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
                int timeend = (System.Environment.TickCount & Int32.MaxValue) - timebegin;
                TVT.AjouteDebug("getTVTMessageList: duration of SQL: " + timeend.ToString() + "ms");
            }
            // Always a non-null list, whatever happened above.
            return liste;
        }


        /// <summary>
        /// Rewrites the scheduledJobs row whose compteur equals user.compteur. Null dates are
        /// replaced with fixed values before the row is written.
        /// </summary>
        public void ScheduledJobsUpdate(ScheduledJobs user)
            {
            // отредактировать запись в таблице scheduledJobs
            // ----------------------------------------
            switch (TVT.typeDB) 
                {
                case 1:
                    ScheduledJobsUpdateCE(user);
                    return;
                case 2:
                    ScheduledJobsUpdateSQL(user);
                    return;

                default:
                    break;
                }

            OleDbConnection myConnection = null;
            int timebegin = (System.Environment.TickCount & Int32.MaxValue);
            try
                {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                    {
                    myConnection.Open();

                    // Missing beginDate, jobDate and lastExecuted become 2000-01-01 and a missing
                    // endDate becomes 2040-01-01, so the stored row never holds NULL in these four
                    // columns after an update.
                    DateTime dt = user.beginDate.HasValue ? user.beginDate.Value : new DateTime(2000, 1, 1);
                    // The format keeps only minutes, so seconds are dropped: the default start is
                    // written as #2000-01-01 00:00#. The ':' in a custom format string is replaced
                    // with the current culture's time separator.
                    string sdt = dt.ToString("yyyy-MM-dd HH:mm");
                    DateTime dt1 = user.endDate.HasValue ? user.endDate.Value : new DateTime(2040, 1, 1);
                    string sdt1 = dt1.ToString("yyyy-MM-dd HH:mm");
                    DateTime dt2 = user.jobDate.HasValue ? user.jobDate.Value : new DateTime(2000, 1, 1);
                    string sdt2 = dt2.ToString("yyyy-MM-dd HH:mm");
                    DateTime dt3 = user.lastExecuted.HasValue ? user.lastExecuted.Value : new DateTime(2000, 1, 1);
                    string sdt3 = dt3.ToString("yyyy-MM-dd HH:mm");
                    // Only name and Param1 to Param5 are ? markers. level, type, recurType and
                    // recurInterval go in as quoted literals, and the four dates as #...# date
                    // literals.
                    string sqlst = "UPDATE scheduledJobs SET scheduledJobs.[name]=?";
                    sqlst += ",scheduledJobs.[level]='" + user.level.ToString() + "'";
                    sqlst += ",scheduledJobs.[type]='" + user.type.ToString() + "'";
                    sqlst += ",scheduledJobs.[recurType]='" + user.recurType.ToString() + "'";
                    sqlst += ",scheduledJobs.[recurInterval]='" + user.recurInterval.ToString() + "'";
                    // Access/Jet SQL reads a value between # signs as a date literal.
                    sqlst += ",scheduledJobs.[beginDate]=#" + sdt + "#";
                    sqlst += ",scheduledJobs.[endDate]=#" + sdt1 + "#";
                    sqlst += ",scheduledJobs.[jobDate]=#" + sdt2 + "#";
                    sqlst += ",scheduledJobs.[lastExecuted]=#" + sdt3 + "#";
                    sqlst += ",scheduledJobs.[Param1]=?";
                    sqlst += ",scheduledJobs.[Param2]=?";
                    sqlst += ",scheduledJobs.[Param3]=?";
                    sqlst += ",scheduledJobs.[Param4]=?";
                    sqlst += ",scheduledJobs.[Param5]=?";
                    sqlst += " WHERE ((scheduledJobs.compteur)=" + user.compteur.ToString() + ");";
                    OleDbCommand myCommand1 = new OleDbCommand(sqlst);
                    // Six values for six markers, in order: name, then Param1 to Param5. Turning
                    // any inlined field into a marker means adding its parameter at the matching
                    // position.
                    myCommand1.Parameters.Add("@name", System.Data.OleDb.OleDbType.Char, 255).Value = user.name;
                    myCommand1.Parameters.Add("@Param1", System.Data.OleDb.OleDbType.Char, 4000).Value = user.Param1;
                    myCommand1.Parameters.Add("@Param2", System.Data.OleDb.OleDbType.Char, 4000).Value = user.Param2;
                    myCommand1.Parameters.Add("@Param3", System.Data.OleDb.OleDbType.Char, 4000).Value = user.Param3;
                    myCommand1.Parameters.Add("@Param4", System.Data.OleDb.OleDbType.Char, 4000).Value = user.Param4;
                    myCommand1.Parameters.Add("@Param5", System.Data.OleDb.OleDbType.Char, 4000).Value = user.Param5;
                    myCommand1.Connection = myConnection;
                    myCommand1.ExecuteNonQuery();
                    myCommand1.Dispose();
                    }
                }
            catch (Exception ex)
                {
                error = ex.Message;
                TVT.AjouteDebug("ScheduledJobsUpdate: error: " + error);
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
                int timeend = (System.Environment.TickCount & Int32.MaxValue) - timebegin;
                TVT.AjouteDebug("ScheduledJobsUpdate: duration of SQL: " + timeend.ToString() + "ms");
                }
            }


        /// <summary>
        /// Runs one DELETE on the connection the caller has opened. An id of 0 selects the form
        /// with no WHERE clause, which empties scheduledJobs for every company.
        /// </summary>
        public void ScheduledJobsDelete1(ref OleDbConnection myConnection, int id)
            {
            string sqlst2;
            // 0 is the whole-table case. Any other id deletes at most the one row with that
            // compteur, and nothing when no row has it.
            if (id == 0)
                sqlst2 = "DELETE * FROM scheduledJobs;";
            else
                sqlst2 = "DELETE * FROM scheduledJobs WHERE (((scheduledJobs.compteur)=" + id.ToString() + "));";

            OleDbCommand myCommand2 = new OleDbCommand(sqlst2);
            myCommand2.Connection = myConnection;
            myCommand2.ExecuteNonQuery();
            myCommand2.Dispose();
            }


        /// <summary>
        /// Opens a write connection and runs ScheduledJobsDelete1, so passing 0 clears the whole
        /// table on this path.
        /// </summary>
        public void ScheduledJobsDelete(int id)
            {
            // удалить запись из таблицы scheduledJobs
            // ----------------------------------------
            TVT.AjouteDebug("ScheduledJobsDelete id=" + id.ToString());
            switch (TVT.typeDB)
                {
                case 1:
                    ScheduledJobsDeleteCE(id);
                    return;
                case 2:
                    ScheduledJobsDeleteSQL(id);
                    return;

                default:
                    break;
                }

            OleDbConnection myConnection = null;
            int timebegin = (System.Environment.TickCount & Int32.MaxValue);
            try
                {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                    {
                    myConnection.Open();
                    // A failure here is caught below, stored in error and logged with the id
                    // prefix already traced above.
                    ScheduledJobsDelete1(ref myConnection, id);
                    }
                }
            catch (Exception ex)
                {
                error = ex.Message;
                TVT.AjouteDebug("ScheduledJobsDelete error=" + error);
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
                int timeend = (System.Environment.TickCount & Int32.MaxValue) - timebegin;
                TVT.AjouteDebug("ScheduledJobsDelete: duration of SQL: " + timeend.ToString() + "ms");
                }
            }


        /// <summary>
        /// Inserts a scheduledJobs row for company_ID with the same date defaults as
        /// ScheduledJobsUpdate, then writes the new key into user.compteur.
        /// </summary>
        public void ScheduledJobsdAdd(ScheduledJobs user, int company_ID)
            {
            switch (TVT.typeDB)
                {
                case 1:
                    ScheduledJobsAddCE(user, company_ID);
                    return;
                case 2:
                    ScheduledJobsAddSQL(user, company_ID);
                    return;

                default:
                    break;
                }

            OleDbConnection myConnection = null;
            int timebegin = (System.Environment.TickCount & Int32.MaxValue);
            try
                {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                    {
                    myConnection.Open();

                    string sqlst;
                    OleDbCommand myCommand1;

                    // Null dates get the same substitutes as in ScheduledJobsUpdate: 2000-01-01,
                    // or 2040-01-01 for endDate. The row therefore never stores NULL in these
                    // columns.
                    DateTime dt = user.beginDate.HasValue ? user.beginDate.Value : new DateTime(2000, 1, 1);
                    string sdt = dt.ToString("yyyy-MM-dd HH:mm");
                    DateTime dt1 = user.endDate.HasValue ? user.endDate.Value : new DateTime(2040, 1, 1);
                    string sdt1 = dt1.ToString("yyyy-MM-dd HH:mm");
                    DateTime dt2 = user.jobDate.HasValue ? user.jobDate.Value : new DateTime(2000, 1, 1);
                    string sdt2 = dt2.ToString("yyyy-MM-dd HH:mm");
                    DateTime dt3 = user.lastExecuted.HasValue ? user.lastExecuted.Value : new DateTime(2000, 1, 1);
                    string sdt3 = dt3.ToString("yyyy-MM-dd HH:mm");


                    // The column list fixes the order of the values: company_ID and level as
                    // literals, then name as the first ? marker, then the remaining literals and
                    // dates, and Param1 to Param5 as the last five markers.
                    sqlst = "INSERT INTO scheduledJobs([company_ID],[level],[name],[type],[recurType],[recurInterval],[beginDate],[endDate],[jobDate],[lastExecuted],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                    sqlst += "'" + company_ID.ToString() + "',";
                    sqlst += "'" + user.level.ToString() + "',";
                    sqlst += "?,";
                    sqlst += "'" + user.type.ToString() + "',";
                    sqlst += "'" + user.recurType.ToString() + "',";
                    sqlst += "'" + user.recurInterval.ToString() + "',";
                    sqlst += "#" + sdt + "#,";
                    sqlst += "#" + sdt1 + "#,";
                    sqlst += "#" + sdt2 + "#,";
                    sqlst += "#" + sdt3 + "#,";
                    sqlst += "?,";
                    sqlst += "?,";
                    sqlst += "?,";
                    sqlst += "?,";
                    sqlst += "?);";
                    TVT.AjouteDebug("ScheduledJobsAdd:" + user.name);
                    myCommand1 = new OleDbCommand(sqlst);
                    // The parameter order is name, then Param1 to Param5, matching the six ?
                    // markers in order of appearance.
                    myCommand1.Parameters.Add("@name", System.Data.OleDb.OleDbType.Char, 255).Value = user.name;
                    myCommand1.Parameters.Add("@Param1", System.Data.OleDb.OleDbType.Char, 4000).Value = user.Param1;
                    myCommand1.Parameters.Add("@Param2", System.Data.OleDb.OleDbType.Char, 4000).Value = user.Param2;
                    myCommand1.Parameters.Add("@Param3", System.Data.OleDb.OleDbType.Char, 4000).Value = user.Param3;
                    myCommand1.Parameters.Add("@Param4", System.Data.OleDb.OleDbType.Char, 4000).Value = user.Param4;
                    myCommand1.Parameters.Add("@Param5", System.Data.OleDb.OleDbType.Char, 4000).Value = user.Param5;

                    myCommand1.Connection = myConnection;
                    myCommand1.ExecuteNonQuery();

                    // The identity is read on the same connection right after the insert; a cast
                    // failure leaves the row inserted, user.compteur unchanged and error set.
                    sqlst = "Select @@Identity";
                    myCommand1.CommandText = sqlst;
                    user.compteur = (int)myCommand1.ExecuteScalar();

                    myCommand1.Dispose();
                    }
                }
            catch (Exception ex)
                {
                error = ex.Message;
                TVT.AjouteDebug("ScheduledJobsAdd: error: " + error);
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
                int timeend = (System.Environment.TickCount & Int32.MaxValue) - timebegin;
                TVT.AjouteDebug("ScheduledJobsAdd: duration of SQL: " + timeend.ToString() + "ms");
                }
            }


        /// <summary>
        /// Returns all Languages rows sorted by their order column. If the table is empty, it first
        /// inserts one default language and returns a list holding just that row.
        /// </summary>
        public List<TVTLangue> getTVTLangue()
            {
            // выбор таблице TVTLangue
            // ----------------------------------------
            switch (TVT.typeDB) 
                {
                case 1:
                    return getTVTLangueCE();
                case 2:
                    return getTVTLangueSQL();

                default:
                    break;
                }

            List<TVTLangue> liste = new List<TVTLangue>();
            OleDbConnection myConnection = null;
            int timebegin = (System.Environment.TickCount & Int32.MaxValue);
            try
                {
                // The seeding insert below also runs on this connection, opened with
                // myConnectionStringRead.
                myConnection = new OleDbConnection(myConnectionStringRead);
                if (myConnection != null)
                    {
                    myConnection.Open();

                    // составить полный список по всем фильтрам
                    string sqlst;
                    OleDbCommand myCommand;
                    OleDbDataReader myReader;
                    // order is placed after the table name as Languages.order in the ORDER BY.
                    sqlst = "SELECT * FROM Languages ORDER BY Languages.order;";

                    myCommand = new OleDbCommand(sqlst);
                    myCommand.Connection = myConnection;
                    myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                        {
                        TVTLangue TVTLangue1 = new TVTLangue();
                        // Columns are taken by ordinal 0 to 5: compteur, name, extension, Default,
                        // filename, order. NULLs leave the TVTLangue defaults.
                        if (!myReader.IsDBNull(0)) TVTLangue1.compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1)) TVTLangue1.name = myReader.GetString(1);
                        if (!myReader.IsDBNull(2)) TVTLangue1.extension = myReader.GetString(2);
                        if (!myReader.IsDBNull(3)) TVTLangue1.Default = myReader.GetInt32(3);
                        if (!myReader.IsDBNull(4)) TVTLangue1.filename = myReader.GetString(4);
                        if (!myReader.IsDBNull(5)) TVTLangue1.order = myReader.GetInt32(5);
                        liste.Add(TVTLangue1);
                        }
                    myReader.Close();
                    myReader.Dispose();

                    // Only an empty read triggers seeding. If the SELECT itself throws, control
                    // goes to catch and nothing is inserted.
                    if (liste.Count == 0)
                        {
                        // таблица пуста: добавить язык по умолчанию
                        sqlst = "INSERT INTO Languages([name],[extension],[filename]) VALUES (";
                        sqlst += "?,";
                        sqlst += "?,";
                        sqlst += "?);";
                        myCommand = new OleDbCommand(sqlst);
                        // The INSERT names only three columns, so Default and order get whatever
                        // the table supplies. The object built below leaves those two fields at
                        // their class defaults.
                        myCommand.Parameters.Add("@name", System.Data.OleDb.OleDbType.Char, 50).Value = "Français";
                        myCommand.Parameters.Add("@extension", System.Data.OleDb.OleDbType.Char, 50).Value = "FR";
                        myCommand.Parameters.Add("@filename", System.Data.OleDb.OleDbType.Char, 255).Value = "France.png";
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();

                        // The command object is reused with new text to fetch the autonumber of
                        // the row just inserted on this connection.
                        sqlst = "Select @@Identity";
                        myCommand.CommandText = sqlst;

                        TVTLangue TVTLangue1 = new TVTLangue();
                        // Convert.ToInt32 accepts any numeric boxed type that @@Identity may
                        // return.
                        TVTLangue1.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                        TVTLangue1.name = "Français";
                        TVTLangue1.extension = "FR";
                        TVTLangue1.filename = "France.png";
                        liste.Add(TVTLangue1);

                        myCommand.Dispose();
                        }
                    }
                }
            catch (Exception ex)
                {
                error = ex.Message;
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
                int timeend = (System.Environment.TickCount & Int32.MaxValue) - timebegin;
                TVT.AjouteDebug("getTVTMessageList: duration of SQL: " + timeend.ToString() + "ms");
                }
            return liste;
            }



        /// <summary>
        /// Applies a batch of language edits: each entry of dashboard.ldi is inserted when its
        /// compteur is 0 and updated otherwise, then each entry of dashboard.ldiD is deleted by
        /// compteur. The result is true only if at least one insert ran; updates and deletes alone
        /// return false.
        /// </summary>
        public bool TVTLangueUpdateAll(HeadTVTLangue dashboard)
            {
            // обновить TVTLangue
            // ----------------------------------------
            bool isModif = false;
            // The CE and SQL variants compute their own return value; isModif is used only on the
            // OleDb path.
            switch (TVT.typeDB) 
                {
                case 1:
                    return TVTLangueUpdateAllCE(dashboard);
                case 2:
                    return TVTLangueUpdateAllSQL(dashboard);
                default:
                    break;
                }
            OleDbConnection myConnection = null;
            int timebegin = (System.Environment.TickCount & Int32.MaxValue);
            try
                {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                    {
                    myConnection.Open();

                    // ajouter modif
                    if (dashboard.ldi != null && dashboard.ldi.Count > 0)
                        {
                        // Inserts and updates all run before any delete, each as its own statement
                        // with no transaction. An exception stops the batch, keeps the earlier
                        // changes, and the method returns the isModif reached so far.
                        for (int i = 0; i < dashboard.ldi.Count; i++)
                            {
                            TVTLangue ing = dashboard.ldi[i];
                            string sqlst;
                            OleDbCommand myCommand1;
                            // A compteur of 0 marks an entry not yet stored.
                            if (ing.compteur == 0)
                                {
                                // ------------- ajouter
                                sqlst = "INSERT INTO Languages([Default],[order],[name],[extension],[filename]) VALUES (";
                                sqlst += "'" + ing.Default.ToString() + "',";
                                sqlst += "'" + ing.order.ToString() + "',";
                                sqlst += "?,";
                                sqlst += "?,";
                                sqlst += "?);";
                                myCommand1 = new OleDbCommand(sqlst);
                                myCommand1.Parameters.Add("@name", System.Data.OleDb.OleDbType.Char, 255).Value = ing.name;
                                myCommand1.Parameters.Add("@extension", System.Data.OleDb.OleDbType.Char, 255).Value = ing.extension;
                                myCommand1.Parameters.Add("@filename", System.Data.OleDb.OleDbType.Char, 255).Value = ing.filename;

                                myCommand1.Connection = myConnection;
                                myCommand1.ExecuteNonQuery();

                                sqlst = "Select @@Identity";
                                myCommand1.CommandText = sqlst;
                                // The new key is written into ing.compteur, so resubmitting the
                                // same entry later leads to an update instead of a second insert.
                                ing.compteur = (int)myCommand1.ExecuteScalar();

                                myCommand1.Dispose();
                                // Only this branch sets isModif.
                                isModif = true;
                                }
                            else
                                {
                                // Default and order are inlined as quoted literals; the markers
                                // bind name, extension, filename in that order.
                                sqlst = "UPDATE Languages SET Languages.[name]=?";
                                sqlst += ",Languages.[Default]='" + ing.Default.ToString() + "'";
                                sqlst += ",Languages.[order]='" + ing.order.ToString() + "'";
                                sqlst += ",Languages.[extension]=?";
                                sqlst += ",Languages.[filename]=?";
                                sqlst += " WHERE ((Languages.Compteur)=" + ing.compteur.ToString() + ");";
                                myCommand1 = new OleDbCommand(sqlst);
                                myCommand1.Parameters.Add("@name", System.Data.OleDb.OleDbType.Char, 255).Value = ing.name;
                                myCommand1.Parameters.Add("@extension", System.Data.OleDb.OleDbType.Char, 255).Value = ing.extension;
                                myCommand1.Parameters.Add("@filename", System.Data.OleDb.OleDbType.Char, 255).Value = ing.filename;

                                myCommand1.Connection = myConnection;
                                myCommand1.ExecuteNonQuery();

                                myCommand1.Dispose();
                                }
                            }
                        }

                    // удалить TVTLangue
                    if (dashboard.ldiD != null && dashboard.ldiD.Count > 0)
                        {
                        // Deletes use only each entry's compteur; an entry with compteur 0 matches
                        // no row.
                        for (int i = 0; i < dashboard.ldiD.Count; i++)
                            {
                            TVTLangue ing = dashboard.ldiD[i];
                            string sqlst2 = "DELETE * FROM Languages WHERE (((Languages.compteur)=" + ing.compteur.ToString() + "));";
                            OleDbCommand myCommand2 = new OleDbCommand(sqlst2);
                            myCommand2.Connection = myConnection;
                            myCommand2.ExecuteNonQuery();
                            myCommand2.Dispose();
                            }
                        }
                    }
                }
            catch (Exception ex)
                {
                // The message is stored but not logged here, and the method still returns isModif.
                error = ex.Message;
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
                int timeend = (System.Environment.TickCount & Int32.MaxValue) - timebegin;
                TVT.AjouteDebug("TVTMessageUpdate: duration of SQL: " + timeend.ToString() + "ms");
                }
            // False also when ldi held only updates, or when the first insert failed.
            return isModif;
            }


        /// <summary>
        /// Returns every usersgroups row sorted by name, each with its rights flags. On failure it
        /// returns the groups read before the exception.
        /// </summary>
        public List<TVTUserGroup> getTVTUserGroupList()
            {
            // выбор таблице TVTUserGroup
            // ----------------------------------------
            switch (TVT.typeDB) 
                {
                case 1:
                    return getTVTUserGroupListCE();
                case 2:
                    return getTVTUserGroupListSQL();

                default:
                    break;
                }

            List<TVTUserGroup> liste = new List<TVTUserGroup>();
            OleDbConnection myConnection = null;
            int timebegin = (System.Environment.TickCount & Int32.MaxValue);
            try
                {
                myConnection = new OleDbConnection(myConnectionStringRead);
                if (myConnection != null)
                    {
                    myConnection.Open();

                    // составить полный список по всем фильтрам
                    string sqlst;
                    OleDbCommand myCommand;
                    OleDbDataReader myReader;
                    // No filter is applied: every group is returned.
                    sqlst = "SELECT * FROM usersgroups ORDER BY usersgroups.name;";
                    myCommand = new OleDbCommand(sqlst);
                    myCommand.Connection = myConnection;
                    myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                        {
                        TVTUserGroup TVTGroup1 = new TVTUserGroup();
                        // Columns 0 to 3 fill Compteur, Name, description and log, each guarded
                        // against NULL.
                        if (!myReader.IsDBNull(0)) TVTGroup1.Compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1)) TVTGroup1.Name = myReader.GetString(1);
                        if (!myReader.IsDBNull(2)) TVTGroup1.description = myReader.GetString(2);
                        if (!myReader.IsDBNull(3)) TVTGroup1.log = myReader.GetInt32(3);
                        int i;
                        // Rights[i] comes from column 3 + i: i = 1 reads column 4 and i = 39 reads
                        // column 42. Rights[0] is never set, and Rights needs at least 40 slots.
                        // GetBoolean has no NULL check, so a NULL flag throws; that group is lost
                        // and reading stops.
                        for (i = 1; i < 40; i++)
                            {
                            TVTGroup1.Rights[i] = myReader.GetBoolean(3 + i);
                            }
                        liste.Add(TVTGroup1);
                        }
                    myReader.Close();
                    myReader.Dispose();
                    }
                }
            catch (Exception ex)
                {
                // After this, liste holds only the groups completed before the failing row.
                error = ex.Message;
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
                int timeend = (System.Environment.TickCount & Int32.MaxValue) - timebegin;
                TVT.AjouteDebug("getTVTUserGroupList: duration of SQL: " + timeend.ToString() + "ms");
                }
            return liste;
            }

        /// <summary>
        /// Builds a Schedule from the current row of a reader the caller has already advanced with
        /// Read. It reads columns 0 to 6 by ordinal with no NULL checks, so a NULL in any of them
        /// throws to the caller.
        /// </summary>
        public Schedule readSchedule(OleDbDataReader myReader)
            {
            Schedule finger = new Schedule();
            // Ordinals 0 to 6 must match the column order of the caller's SELECT.
            finger.CompteurS = myReader.GetInt32(0); // ID
            finger.SName = myReader.GetString(1); // name Название Расписания
            finger.SDay = myReader.GetDateTime(2); // sDay 
            finger.SDefaultSchedule = myReader.GetInt32(3);
            finger.SType = myReader.GetInt32(4);
            finger.SDValid = myReader.GetDateTime(5);
            finger.SLevel = myReader.GetInt32(6);
            // The two search fields always start at 0, whatever the row holds.
            finger.STypeTrouve = 0; // не выбран
            finger.TrouveCompteurS = 0;
            return finger;
            }
        }
    }
