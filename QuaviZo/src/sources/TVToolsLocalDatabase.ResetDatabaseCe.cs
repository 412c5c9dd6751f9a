/*
 * Runs maintenance and data-access statements against a SQL Server Compact database: deleting the
 * Rens rows of one id, reading, adding, updating and deleting IPTV channels, emptying most tables
 * in a reset, checking and creating tables and columns, and setting masterLevel values. Each
 * public method that takes no connection opens its own SqlCeConnection from myConnectionString,
 * except the channel list, which uses myConnectionStringRead. Each of them closes and disposes the
 * connection in a finally block. The helpers that take a ref SqlCeConnection expect the caller to
 * pass an already opened connection, and they neither open nor close it. Failures are not thrown
 * to callers of the self-opening methods; the message goes to TVT.AjouteDebug, to the shared error
 * field, or to both, depending on the method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlServerCe;
using System.Data.Common;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Deletes every row whose numId equals id from RensDate, RensNum, RensString and RensMemo,
        /// in that order, on one connection. The statements run one by one without a transaction,
        /// so an exception stops the deletes that follow while the earlier ones stay applied. An id
        /// with no rows deletes nothing and raises no error. Failures are only logged here and the
        /// error field is left unchanged.
        /// </summary>
        public void clearInfosIDCE(int id)
        {
            SqlCeConnection myConnection = null;
            // Masking with Int32.MaxValue clears the sign bit, so the start tick is never negative
            // even after TickCount has wrapped to negative values.
            int duration1 = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    string commandeSql = "";

                    commandeSql = "DELETE FROM RensDate WHERE (((RensDate.numId)=" + id.ToString() + "));";
                    SqlCeCommand myCommandDelete2 = new SqlCeCommand(commandeSql);
                    myCommandDelete2.Connection = myConnection;
                    myCommandDelete2.ExecuteNonQuery();
                    myCommandDelete2.Dispose();
                    commandeSql = "DELETE FROM RensNum WHERE (((RensNum.numId)=" + id.ToString() + "));";
                    myCommandDelete2 = new SqlCeCommand(commandeSql);
                    myCommandDelete2.Connection = myConnection;
                    myCommandDelete2.ExecuteNonQuery();
                    myCommandDelete2.Dispose();
                    commandeSql = "DELETE FROM RensString WHERE (((RensString.numId)=" + id.ToString() + "));";
                    myCommandDelete2 = new SqlCeCommand(commandeSql);
                    myCommandDelete2.Connection = myConnection;
                    myCommandDelete2.ExecuteNonQuery();
                    myCommandDelete2.Dispose();
                    commandeSql = "DELETE FROM RensMemo WHERE (((RensMemo.numId)=" + id.ToString() + "));";
                    myCommandDelete2 = new SqlCeCommand(commandeSql);
                    myCommandDelete2.Connection = myConnection;
                    myCommandDelete2.ExecuteNonQuery();
                    myCommandDelete2.Dispose();
                }
            }
            catch (Exception myException)
            {
                TVT.AjouteDebug("clearJobs error: " + myException.Message);
            }
            finally
            {
                // Open may have thrown before the connection was usable, so Close is called only
                // when the state is Open, while Dispose runs for any connection that was created.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            // The duration is logged after the finally block, so it is also reported when a delete
            // failed, and it then covers the time up to the failure.
            if (TVT.traceDuration)
            {
                int duration2 = Environment.TickCount & Int32.MaxValue;
                // Example: a start tick of 1000 and an end tick of 1250 give 250, logged as
                // "250ms".
                duration2 -= duration1;
                TVT.AjouteDebug("clearJobs: duration of SQL: " + duration2.ToString() + "ms");
            }
        }
        // IPTV channels
        public List<IPTVChannel> getIPTVChannelsListCE(int company_ID)
        {
            // The list is filled row by row and returned after the catch, so a failure part way
            // through returns the channels read so far, and a failure before reading returns an
            // empty list.
            List<IPTVChannel> myChannels = new List<IPTVChannel>();
            SqlCeConnection myConnection = null;
            try
            {
                // Uses the read connection string, unlike the other methods here, which use
                // myConnectionString.
                myConnection = new SqlCeConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();
                    // SELECT * is read by ordinal below, so the mapping depends on the table's
                    // column order: compteur, number, name, logo.
                    string commandeSql = "SELECT * FROM IPTVChannels ORDER BY IPTVChannels.name;";
                    SqlCeCommand myCommand = new SqlCeCommand(commandeSql);
                    myCommand.Connection = myConnection;
                    SqlCeDataReader reader = myCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        IPTVChannel myChannel = new IPTVChannel();
                        // A NULL column is skipped, leaving that field at whatever value a new
                        // IPTVChannel gives it.
                        if (!reader.IsDBNull(0)) myChannel.compteur = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) myChannel.number = reader.GetInt32(1);
                        if (!reader.IsDBNull(2)) myChannel.name = reader.GetString(2);
                        if (!reader.IsDBNull(3)) myChannel.logo = reader.GetString(3);
                        myChannels.Add(myChannel);
                    }
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception myException)
            {
                error = myException.Message;
                TVT.AjouteDebug("getIPTVChannelsListCE: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return myChannels;
        }

        /// <summary>
        /// Rewrites name, logo and number of the IPTVChannels row whose compteur equals
        /// user.compteur. If no row has that compteur, nothing changes and no error is raised.
        /// Failures are stored in error but not logged.
        /// </summary>
        public void TVTIPTVChannelUpdateCE(IPTVChannel user)
        {
            SqlCeConnection myConnection = null;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    // Name and logo are passed as parameters, added in the same order as the two ?
                    // markers, while number and compteur are written into the SQL text itself.
                    string commandeSql = "UPDATE IPTVChannels SET IPTVChannels.[name]=?,IPTVChannels.[logo]=?,";
                    commandeSql += "IPTVChannels.[number]='" + user.number.ToString() + "'";
                    commandeSql += " WHERE ((IPTVChannels.compteur)=" + user.compteur.ToString() + ");";
                    // The logged text shows the ? markers, not the name and logo values.
                    TVT.AjouteDebug("TVTIPTVChannelUpdate:" + commandeSql);
                    SqlCeCommand myCommandUpdate = new SqlCeCommand(commandeSql);
                    // A null name or logo is sent as an empty string. Both are declared as
                    // NVarChar of length 50.
                    myCommandUpdate.Parameters.Add("@name", SqlDbType.NVarChar, 50).Value = user.name ?? "";
                    myCommandUpdate.Parameters.Add("@logo", SqlDbType.NVarChar, 50).Value = user.logo ?? "";
                    myCommandUpdate.Connection = myConnection;
                    myCommandUpdate.ExecuteNonQuery();
                    myCommandUpdate.Dispose();
                }
            }
            catch (Exception myException)
            {
                error = myException.Message;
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
        /// Deletes the IPTVChannels row with the given compteur on a connection the caller has
        /// already opened. It has no catch, so exceptions reach the caller. The ref connection is
        /// not reassigned here.
        /// </summary>
        public void TVTIPTVChannelDelete1CE(ref SqlCeConnection myConnection, int id)
        {
            string commandeSql = "DELETE FROM IPTVChannels WHERE (((IPTVChannels.compteur)=" + id.ToString() + "));";
            SqlCeCommand myCommandDelete = new SqlCeCommand(commandeSql);
            myCommandDelete.Connection = myConnection;
            myCommandDelete.ExecuteNonQuery();
            myCommandDelete.Dispose();
        }

        /// <summary>
        /// Opens its own connection and delegates to TVTIPTVChannelDelete1CE, storing any failure
        /// in error. An id that matches no row deletes nothing.
        /// </summary>
        public void TVTIPTVChannelDeleteCE(int id)
        {
            SqlCeConnection myConnection = null;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    TVTIPTVChannelDelete1CE(ref myConnection, id);
                }
            }
            catch (Exception myException)
            {
                error = myException.Message;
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
        /// Inserts a channel and writes the new identity value back into user.compteur. The passed
        /// object is also changed in place: a null name or logo becomes an empty string. If
        /// anything fails, compteur keeps its previous value and the message is stored in error.
        /// </summary>
        public void TVTIPTVChannelAddCE(IPTVChannel user)
        {

            SqlCeConnection myConnection = null;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    string commandeSql = "INSERT INTO IPTVChannels([name],[logo],[number]) VALUES (";
                    commandeSql += "?,";
                    commandeSql += "?,";
                    // Number goes into the text as a quoted literal; name and logo take the two ?
                    // markers, filled by the parameters added below in that order.
                    commandeSql += "'" + user.number.ToString() + "');";
                    TVT.AjouteDebug("TVTIPTVChannelAdd:" + user.name);
                    if (user.name == null) user.name = "";
                    if (user.logo == null) user.logo = "";
                    SqlCeCommand myCommandInsert = new SqlCeCommand(commandeSql);
                    myCommandInsert.Parameters.Add("@name", SqlDbType.NVarChar, 50).Value = user.name;
                    myCommandInsert.Parameters.Add("@logo", SqlDbType.NVarChar, 50).Value = user.logo;
                    myCommandInsert.Connection = myConnection;
                    myCommandInsert.ExecuteNonQuery();
                    // @@Identity is read through the same command and connection right after the
                    // insert, because the value it returns belongs to the connection that did the
                    // insert.
                    commandeSql = "Select @@Identity";
                    myCommandInsert.CommandText = commandeSql;
                    // Convert.ToInt32 turns the scalar returned for @@Identity into the int stored
                    // in compteur.
                    user.compteur = Convert.ToInt32(myCommandInsert.ExecuteScalar());
                    myCommandInsert.Dispose();
                }
            }
            catch (Exception myException)
            {
                error = myException.Message;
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

        // Reset database functions
        public void resetDatabaseCE(int myCompanyID)
        {
            SqlCeConnection myConnection = null;
            int duration1 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    String myText;
                    myConnection.Open();
                    myText = "DELETE FROM MediaItems;";
                    SqlCeCommand myCommand = new SqlCeCommand(myText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    myText = "DELETE FROM RensDate;";
                    myCommand = new SqlCeCommand(myText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    myText = "DELETE FROM RensNum;";
                    myCommand = new SqlCeCommand(myText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    myText = "DELETE FROM RensString;";
                    myCommand = new SqlCeCommand(myText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    myText = "DELETE FROM RensMemo;";
                    myCommand = new SqlCeCommand(myText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    myText = "DELETE FROM Schedules;";
                    myCommand = new SqlCeCommand(myText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    myText = "DELETE FROM ScheduleLevels;";
                    myCommand = new SqlCeCommand(myText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    myText = "DELETE FROM ScheduleGroups;";
                    myCommand = new SqlCeCommand(myText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    myText = "DELETE FROM ScheduleElements;";
                    myCommand = new SqlCeCommand(myText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    myText = "DELETE FROM ScheduleElementItems;";
                    myCommand = new SqlCeCommand(myText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    // Companies
                    myText = "DELETE FROM Companies WHERE ((Companies.companyID)<>" + myCompanyID.ToString() + ");";
                    myCommand = new SqlCeCommand(myText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    // Users
                    myText = "DELETE FROM users;";
                    myCommand = new SqlCeCommand(myText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    myText = "DELETE  FROM usersLog;";
                    myCommand = new SqlCeCommand(myText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    myText = "DELETE FROM usersOptions;";
                    myCommand = new SqlCeCommand(myText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    // Keeps the options rows whose company_ID equals myCompanyID and deletes those
                    // of every other company.
                    myText = "DELETE FROM mainOptions WHERE ((mainOptions.company_ID)<>" + myCompanyID.ToString() + ");";
                    myCommand = new SqlCeCommand(myText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    myText = "DELETE FROM Journal;";
                    myCommand = new SqlCeCommand(myText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    myText = "DELETE FROM JournalModif;";
                    myCommand = new SqlCeCommand(myText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    myText = "DELETE FROM Jobs;";
                    myCommand = new SqlCeCommand(myText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception myException)
            {
                error = myException.Message;
                TVT.AjouteDebug("resetDatabaseCE: error:" + error);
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
                int duration2 = Environment.TickCount & Int32.MaxValue;
                duration2 -= duration1;
                TVT.AjouteDebug("resetDatabase: duration of SQL: " + duration2.ToString() + "ms");
            }
        }

        /// <summary>
        /// Looks up a table by name through the connection's "Tables" schema collection, with the
        /// name placed in the third restriction slot. The method returns true when at least one
        /// schema row matches. The connection must already be open.
        /// </summary>
        public bool DoesTableExistCE(ref SqlCeConnection myConnection, string tblName)
        {
            bool doesExist = false;
            string[] restrictions = new string[3];
            restrictions[2] = tblName;
            DataTable tables = myConnection.GetSchema("Tables", restrictions);
            if (tables.Rows.Count == 0)
            {
                doesExist = false;
            }
            else
            {
                doesExist = true;
            }
            tables.Dispose();
            return doesExist;
        }

        /// <summary>
        /// Reads at most one row of tblName into a DataTable only to learn its column names, then
        /// looks up fldName among them. This works on an empty table, because Fill still builds the
        /// columns from the result schema. A table that does not exist makes the query throw, and
        /// there is no catch here.
        /// </summary>
        public bool DoesFieldExistCE(ref SqlCeConnection myConnection, string tblName, string fldName)
        {
            bool doesExist = false;
            DataTable fields = new DataTable();
            string sql = "Select TOP 1 * from " + tblName;
            SqlCeDataAdapter myAdapter = new SqlCeDataAdapter(sql, myConnection);
            myAdapter.Fill(fields);
            int Index = fields.Columns.IndexOf(fldName);
            if (Index == -1)
            {
                doesExist = false;
            }
            else
            {
                doesExist = true;
            }
            fields.Dispose();
            return doesExist;
        }

        /// <summary>
        /// Creates tableName with a single integer identity primary key named indexName, starting
        /// at 1 and stepping by 1, but only when the table is not already there. Other columns are
        /// added afterwards, for example through createFieldCE. Exceptions reach the caller.
        /// </summary>
        public void createTableCE(ref SqlCeConnection myConnection, string tableName, string indexName)
        {
            if (DoesTableExistCE(ref myConnection, tableName) == false)
            {
                string sql = "CREATE TABLE " + tableName + " ([" + indexName + "] INTEGER IDENTITY(1,1) PRIMARY KEY);";
                SqlCeCommand myCommandAddTable = new SqlCeCommand(sql);
                myCommandAddTable.Connection = myConnection;
                myCommandAddTable.ExecuteNonQuery();
                myCommandAddTable.Dispose();
            }
        }
        /// <summary>
        /// Adds fieldName to tableName only when DoesFieldExistCE reports it missing. fieldType is
        /// inserted as raw SQL type text, so a value such as NVARCHAR(50) is written as it stands.
        /// Failures, including a missing table raised by the existence check, are stored in error
        /// and logged rather than thrown, so a caller running several calls in a row goes on to the
        /// next one.
        /// </summary>
        public void createFieldCE(ref SqlCeConnection myConnection, string tableName, string fieldName, string fieldType)
        {
            try
            {
                if (DoesFieldExistCE(ref myConnection, tableName, fieldName) == false)
                {
                    string sql = "ALTER TABLE " + tableName + " ADD COLUMN [" + fieldName + "] " + fieldType + ";";
                    SqlCeCommand myCommandAddTable = new SqlCeCommand(sql);
                    myCommandAddTable.Connection = myConnection;
                    myCommandAddTable.ExecuteNonQuery();
                    myCommandAddTable.Dispose();
                }
            }
            catch (Exception myException)
            {
                error = myException.Message;
                TVT.AjouteDebug(error);
            }
        }

        /// <summary>
        /// Sets masterLevel of the ScheduleLevels row whose compteur matches. The level is written
        /// as a quoted literal, so level 3 becomes '3'. A compteur that matches no row changes
        /// nothing.
        /// </summary>
        public void updateSLLEltCE(int compteur, int level)
        {
            SqlCeConnection myConnection = null;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    string commandeSql;
                    commandeSql = "UPDATE ScheduleLevels SET ScheduleLevels.[masterLevel]='" + level.ToString() + "' WHERE ((ScheduleLevels.[compteur])=" + compteur.ToString() + ");";
                    SqlCeCommand myCommandUpdate = new SqlCeCommand(commandeSql);
                    myCommandUpdate.Connection = myConnection;
                    myCommandUpdate.ExecuteNonQuery();
                    myCommandUpdate.Dispose();
                }
            }
            catch (Exception myException)
            {
                // The message is checked for null before it is logged, and then stored in error in
                // either case.
                if (myException.Message != null) TVT.AjouteDebug("updateSLLEltCE1 error:" + myException.Message);
                error = myException.Message;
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
        /// Same as updateSLLEltCE, but for the MediaItems row whose compteur matches, again writing
        /// level as a quoted literal.
        /// </summary>
        public void updateMILEltCE(int compteur, int level)
        {
            SqlCeConnection myConnection = null;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    string commandeSql;
                    commandeSql = "UPDATE MediaItems SET MediaItems.[masterLevel]='" + level.ToString() + "' WHERE ((MediaItems.[compteur])=" + compteur.ToString() + ");";
                    SqlCeCommand myCommandUpdate = new SqlCeCommand(commandeSql);
                    myCommandUpdate.Connection = myConnection;
                    myCommandUpdate.ExecuteNonQuery();
                    myCommandUpdate.Dispose();
                }
            }
            catch (Exception myException)
            {
                if (myException.Message != null) TVT.AjouteDebug("updateMILEltCE1 error:" + myException.Message);
                error = myException.Message;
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
        /// Opens a connection, passes it to the overload that takes a ref connection, and returns
        /// the error field afterwards. A null return means no message was recorded during this run.
        /// </summary>
        public string updateDatabaseDefinitionCE()
        {
            SqlCeConnection myConnection = null;
            // Clearing error first makes the returned value reflect this call only, not a message
            // left behind by an earlier failure.
            error = null;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    updateDatabaseDefinitionCE(ref myConnection);
                }
            }
            catch (Exception myException)
            {
                // Any exception from opening the connection or from the overload is logged here
                // and stored as the value this method returns.
                if (myException.Message != null) TVT.AjouteDebug("updateDatabaseDefinitionCE error:" + myException.Message);
                error = myException.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return error;
        }
    }
}
