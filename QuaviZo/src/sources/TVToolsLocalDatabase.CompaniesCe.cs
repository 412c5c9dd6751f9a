/*
 * Reads and changes the Companies table of the SQL Server Compact database and the rows tied to
 * each company, and lists the users of one company. Companies form a tree through
 * master_companyID. The delete path walks that tree depth first through CompaniesLevelsDelete1CE,
 * which runs on a connection its caller has already opened. Each other public method opens its own
 * connection, from myConnectionStringRead for the two list reads or myConnectionString for writes,
 * and closes and disposes it in finally. Exceptions inside the try blocks are caught and their
 * message is stored in the shared error field, and most methods log the elapsed milliseconds when
 * TVT.traceDuration is set.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Text;

using System.Security.Cryptography;
using System.Data.SqlServerCe;
using System.Data;

namespace QuaviZo.sources
{
    //=================================================================================
    //this class is the interface to the Configuration local database of the TVT Machine
    //=================================================================================
    public partial class TVToolsLocalDatabase
    {
        //==========================================================
        //companies level access functions
        //==========================================================
        public List<CompaniesLevels> getCompaniesLevelsListCE(int company_ID)
        {
            // The list holds every row of Companies sorted by name, sub-levels included, because
            // the query has no WHERE clause. If the open or the read fails, the rows added so far
            // are still returned, and error holds the message, which is also traced.
            List<CompaniesLevels> CompaniesLevelsList = new List<CompaniesLevels>();
            // Declared null outside the try so that finally can tell whether a connection object
            // was ever made.
            SqlCeConnection myConnection = null;

            // Start read SQL duration timer
            int tickTotalCount; int tickCount = Environment.TickCount & Int32.MaxValue;

            try
            {
                // myConnectionStringRead is used here, as in the user list. The write methods use
                // myConnectionString.
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myInsert = "SELECT * FROM Companies ORDER BY Companies.Name;";
                    SqlCeCommand myReq = new SqlCeCommand(myInsert);
                    myReq.Connection = myConnection;
                    SqlCeDataReader myReader = myReq.ExecuteReader();
                    while (myReader.Read())
                    {
                        CompaniesLevels cl = new CompaniesLevels();
                        // Columns are read by position, so the first five columns of Companies
                        // must stay in this order: id, name, password, level and register
                        // password. A NULL column leaves the member at the default of
                        // CompaniesLevels.
                        if (!myReader.IsDBNull(0)) cl.compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1)) cl.name = myReader.GetString(1);
                        if (!myReader.IsDBNull(2)) cl.password = myReader.GetString(2);
                        if (!myReader.IsDBNull(3)) cl.level = myReader.GetInt32(3);
                        if (!myReader.IsDBNull(4)) cl.passwordforRegister = myReader.GetString(4);
                        CompaniesLevelsList.Add(cl);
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
                // State is checked before Close, so a connection that never opened is only
                // disposed.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            // End read SQL duration timer
            if (TVT.traceDuration)
            {
                // The start tick is taken before the connection opens and this one after finally,
                // so the logged time covers opening, reading and closing. It is logged whether or
                // not the read failed.
                tickTotalCount = (Environment.TickCount & Int32.MaxValue) - tickCount;
                TVT.AjouteDebug("getCompaniesLevelsList: duration of SQL: " + tickTotalCount.ToString() + "ms");
            }
            return CompaniesLevelsList;
        }

        public void matruCE(int id, string name)
        {
            // Sets the key column of one company to name and its key1 column to the text '0'.
            // Unlike most writers here, there is no duration trace, and a failure is both stored
            // in error and traced.
            SqlCeConnection myConnection = null;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myInsert = "UPDATE Companies SET Companies.[key]=?,Companies.[key1]='0'";
                    // The company id goes into the SQL text as a literal. Only the key value is
                    // passed as a parameter.
                    myInsert = myInsert + " WHERE ((Companies.companyID)=" + id.ToString() + ");";
                    SqlCeCommand myReq = new SqlCeCommand(myInsert);

                    // A null or empty name is stored as an empty string, never as NULL.
                    if (name == null || name == "")
                    {
                        myReq.Parameters.Add("@key", SqlDbType.NVarChar, 50).Value = "";
                    }
                    else
                    {
                        // The declared size is (length + 1) * 2. For example, a name of 4
                        // characters gives (4 + 1) * 2 = 10.
                        int i = name.Length;
                        i++;
                        myReq.Parameters.Add("@key", SqlDbType.NVarChar, i * 2).Value = name;
                    }
                    // The affected row count is not checked, so an id that matches no company
                    // changes nothing and reports no error.
                    myReq.Connection = myConnection;
                    myReq.ExecuteNonQuery();
                    myReq.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("matruCE: error = " + error);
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


        public void CompaniesRenameCE(CompaniesLevels cl)
        {
            // Writes both the name and the password of the company whose id is cl.compteur. On
            // failure only error is set, and nothing is traced.
            SqlCeConnection myConnection = null;

            // Start update SQL duration timer
            int tickTotalCount; int tickCount = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myInsert = "UPDATE Companies SET Companies.[Name]=?,Companies.[password]=?";
                    myInsert = myInsert + " WHERE ((Companies.companyID)=" + cl.compteur.ToString() + ");";
                    // The trace prefix is the same one CompaniesLevelsRenameCE uses, so these
                    // trace lines alone do not tell which of the two methods ran.
                    TVT.AjouteDebug("CompaniesLevelsRename:" + myInsert);

                    SqlCeCommand myReq = new SqlCeCommand(myInsert);

                    // The parameters are added in the same order as the ? placeholders, Name then
                    // password, so that order has to be kept. Both are declared with a size of 50.
                    myReq.Parameters.Add("@Name", SqlDbType.NVarChar, 50).Value = cl.name;
                    myReq.Parameters.Add("@password", SqlDbType.NVarChar, 50).Value = cl.password;

                    myReq.Connection = myConnection;
                    myReq.ExecuteNonQuery();
                    myReq.Dispose();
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
            // End Update SQL duration timer
            if (TVT.traceDuration)
            {
                tickTotalCount = (Environment.TickCount & Int32.MaxValue) - tickCount;
                TVT.AjouteDebug("CompaniesRename: duration of SQL: " + tickTotalCount.ToString() + "ms");
            }
        }
        //===============================================================
        public void CompaniesLevelsRenameCE(int id, string name)
        {
            // Changes only the Name of one company and leaves its password as it is.
            // CompaniesRenameCE writes both.
            SqlCeConnection myConnection = null;

            // Start update SQL duration timer
            int tickTotalCount; int tickCount = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myInsert = "UPDATE Companies SET Companies.[Name]=?";
                    myInsert = myInsert + " WHERE ((Companies.companyID)=" + id.ToString() + ");";
                    TVT.AjouteDebug("CompaniesLevelsRename:" + myInsert);

                    SqlCeCommand myReq = new SqlCeCommand(myInsert);

                    // name is passed as given. Unlike matruCE and the add methods, a null is not
                    // turned into an empty string here.
                    myReq.Parameters.Add("@Name", SqlDbType.NVarChar, 50).Value = name;

                    myReq.Connection = myConnection;
                    myReq.ExecuteNonQuery();
                    myReq.Dispose();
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
            // End Update SQL duration timer
            if (TVT.traceDuration)
            {
                tickTotalCount = (Environment.TickCount & Int32.MaxValue) - tickCount;
                TVT.AjouteDebug("CompaniesLevelsRename: duration of SQL: " + tickTotalCount.ToString() + "ms");
            }
        }

        //===============================================================
        public void CompaniesLevelsDelete1CE(ref SqlCeConnection myConnection, int id, int mode)
        {
            // mode = 0 //full delete
            // mode = 1 //Clear
            // mode = 2 //Clear unused
            string myInsert;
            // Runs on the caller's open connection and catches nothing, so any exception goes back
            // to the caller, which holds the try and finally. Every mode clears sub-levels,
            // ScheduleLevels and ScheduleGroups. Modes 0 and 1 also remove MediaItems and detail
            // rows. Only mode 0 removes users, mainOptions and the Companies row itself.
            SqlCeCommand myReq;

            //chercher sub-levels
            List<int> IDs = new List<int>();
            // Sub-levels are the rows whose master_companyID equals id. Their ids are collected
            // and the reader is closed before recursing, so no reader is open on the connection
            // while the recursive calls run.
            myInsert = "SELECT * FROM Companies WHERE ((Companies.master_companyID)=" + id.ToString() + ");";
            myReq = new SqlCeCommand(myInsert);
            myReq.Connection = myConnection;
            SqlCeDataReader myReader = myReq.ExecuteReader();
            while (myReader.Read())
            {
                int id1 = 0;
                if (!myReader.IsDBNull(0)) id1 = myReader.GetInt32(0);
                // A NULL or 0 first column is skipped, so no recursion is ever made for id 0.
                if (id1 != 0)
                    IDs.Add(id1);
            }
            myReader.Close();
            myReader.Dispose();
            for (int u = 0; u < IDs.Count; u++)
            {
                // The same mode is passed down, so each child is cleared to the same depth as its
                // parent, and it is handled before the parent's own rows. With mode 1 or 2, the
                // child Companies rows stay in place.
                CompaniesLevelsDelete1CE(ref myConnection, IDs[u], mode);
            }

            //effacer les ScheduleLevels
            IDs = new List<int>();
            // This company's schedule levels are removed one by one through
            // ScheduleLevelsDelete1CE, on the same connection.
            myInsert = "SELECT * FROM ScheduleLevels WHERE ((ScheduleLevels.company_ID)=" + id.ToString() + ");";
            myReq = new SqlCeCommand(myInsert);
            myReq.Connection = myConnection;
            myReader = myReq.ExecuteReader();
            while (myReader.Read())
            {
                int id1 = 0;
                if (!myReader.IsDBNull(0)) id1 = myReader.GetInt32(0);
                if (id1 != 0)
                    IDs.Add(id1);
            }
            myReader.Close();
            myReader.Dispose();
            for (int u = 0; u < IDs.Count; u++)
            {
                ScheduleLevelsDelete1CE(ref myConnection, IDs[u]);
            }

            // effacer les scheduleGroups et les SEID correspondant
            IDs = new List<int>();
            myInsert = "SELECT * FROM ScheduleGroups WHERE ((ScheduleGroups.company_ID)=" + id.ToString() + ");";
            myReq = new SqlCeCommand(myInsert);
            myReq.Connection = myConnection;
            myReader = myReq.ExecuteReader();
            while (myReader.Read())
            {
                int id1 = 0;
                if (!myReader.IsDBNull(0)) id1 = myReader.GetInt32(0);
                if (id1 != 0)
                    IDs.Add(id1);
            }
            myReader.Close();
            myReader.Dispose();
            for (int u = 0; u < IDs.Count; u++)
            {
                // A group's items are stored under the negated group id as SEID. For example,
                // group 12 owns the ScheduleElementItems rows with SEID = -12.
                int id1 = -IDs[u];
                myInsert = "DELETE FROM ScheduleElementItems WHERE ((SEID)=" + id1.ToString() + ");";
                myReq = new SqlCeCommand(myInsert);
                myReq.Connection = myConnection;
                myReq.ExecuteNonQuery();
                myReq.Dispose();
            }
            // The groups themselves are deleted in one statement, after their items.
            myInsert = "DELETE FROM ScheduleGroups WHERE (((company_ID)=" + id.ToString() + "));";
            myReq = new SqlCeCommand(myInsert);
            myReq.Connection = myConnection;
            myReq.ExecuteNonQuery();
            myReq.Dispose();

            //********* effacer Media Items
            if (mode < 2)
            {
                // Runs for modes 0 and 1 only.
                myInsert = "DELETE FROM MediaItems WHERE (((MediaItems.company_ID)=" + id.ToString() + "));";
                myReq = new SqlCeCommand(myInsert);
                myReq.Connection = myConnection;
                myReq.ExecuteNonQuery();
                myReq.Dispose();

                // These four deletes remove detail rows whose numId has no MediaItems row at all.
                // They act on the whole table, not only on this company's rows, and they must
                // follow the MediaItems delete above so that its rows count as gone.
                myInsert = "DELETE FROM RensDate WHERE numId NOT IN (SELECT compteur FROM MediaItems);";
                myReq = new SqlCeCommand(myInsert);
                myReq.Connection = myConnection;
                myReq.ExecuteNonQuery();
                myReq.Dispose();

                myInsert = "DELETE FROM RensNum WHERE numId NOT IN (SELECT compteur FROM MediaItems);";
                myReq = new SqlCeCommand(myInsert);
                myReq.Connection = myConnection;
                myReq.ExecuteNonQuery();
                myReq.Dispose();

                myInsert = "DELETE FROM RensString WHERE numId NOT IN (SELECT compteur FROM MediaItems);";
                myReq = new SqlCeCommand(myInsert);
                myReq.Connection = myConnection;
                myReq.ExecuteNonQuery();
                myReq.Dispose();

                myInsert = "DELETE FROM RensMemo WHERE numId NOT IN (SELECT compteur FROM MediaItems);";
                myReq = new SqlCeCommand(myInsert);
                myReq.Connection = myConnection;
                myReq.ExecuteNonQuery();
                myReq.Dispose();
            }

            //effacer users
            if (mode < 1)
            {
                // Runs for mode 0 only. Users and mainOptions are removed before the Companies
                // row.
                myInsert = "DELETE FROM users WHERE (((users.company_ID)=" + id.ToString() + "));";
                myReq = new SqlCeCommand(myInsert);
                myReq.Connection = myConnection;
                myReq.ExecuteNonQuery();
                myReq.Dispose();

                myInsert = "DELETE FROM mainOptions WHERE (((mainOptions.company_ID)=" + id.ToString() + "));";
                myReq = new SqlCeCommand(myInsert);
                myReq.Connection = myConnection;
                myReq.ExecuteNonQuery();
                myReq.Dispose();

                //effacer Entreprise
                myInsert = "DELETE FROM Companies WHERE (((Companies.companyID)=" + id.ToString() + "));";
                // The company row goes last, after everything that refers to it by company_ID.
                myReq = new SqlCeCommand(myInsert);
                myReq.Connection = myConnection;
                myReq.ExecuteNonQuery();
                myReq.Dispose();
            }

        }
        //===============================================================
        public bool CompaniesLevelsDeleteCE(int id)
        {
            // Refuses to delete when the Companies table holds fewer than two rows, sub-levels
            // included, and otherwise runs a full mode 0 delete. For example, with 1 row it
            // returns false and changes nothing, and with 3 rows it deletes id and its whole
            // subtree.
            SqlCeConnection myConnection = null;
            // Start read SQL duration timer
            int tickTotalCount; int tickCount = Environment.TickCount & Int32.MaxValue;
            // Stays at 0 if the count fails, because the empty catch hides the error. A count of 0
            // leads to a false return.
            int handleCompanies = 0;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myInsert = "SELECT * FROM Companies;";
                    SqlCeCommand myReq = new SqlCeCommand(myInsert);
                    myReq.Connection = myConnection;
                    // CloseConnection makes closing the reader also close the connection, so
                    // finally then finds it closed and only disposes it.
                    SqlCeDataReader myReader = myReq.ExecuteReader(CommandBehavior.CloseConnection);
                    while (myReader.Read())
                    {
                        handleCompanies++;
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch { }
            finally
            {
                // finally runs after both the count and the empty catch, so the connection is
                // disposed before the count is tested.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            // End read SQL duration timer
            if (TVT.traceDuration)
            {
                tickTotalCount = (Environment.TickCount & Int32.MaxValue) - tickCount;
                TVT.AjouteDebug("CompaniesLevelsDelete: duration of SQL: " + tickTotalCount.ToString() + "ms");
            }
            if (handleCompanies < 2) return false;  // don't delete if last company

            try
            {
                // A new connection object is made for the delete, because the first one was
                // disposed in finally.
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    CompaniesLevelsDelete1CE(ref myConnection, id, 0);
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
            // End delete SQL duration timer
            if (TVT.traceDuration)
            {
                // tickCount is not reset between the two phases, so this figure is the total time
                // of the count and the delete together.
                tickTotalCount = (Environment.TickCount & Int32.MaxValue) - tickCount;
                TVT.AjouteDebug("CompaniesLevelsDelete suite: duration of SQL: " + tickTotalCount.ToString() + "ms");
            }
            // true is returned whenever the count check passed, even if the delete then failed. In
            // that case error holds the message.
            return true;
        }
        //===============================================================
        public void CompaniesLevelsClearCE(int id, int mode)
        {
            // mode is passed straight to CompaniesLevelsDelete1CE without the last-company check.
            // So mode 0 here deletes the company row even when it is the only one.
            SqlCeConnection myConnection = null;
            // Start read SQL duration timer
            int tickTotalCount; int tickCount = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    CompaniesLevelsDelete1CE(ref myConnection, id, mode);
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
            // End delete SQL duration timer
            if (TVT.traceDuration)
            {
                tickTotalCount = (Environment.TickCount & Int32.MaxValue) - tickCount;
                TVT.AjouteDebug("CompaniesLevelsClear: duration of SQL: " + tickTotalCount.ToString() + "ms");
            }
        }
        //===============================================================
        public void CompaniesLevelsAddSubLevelCE(int master, string name)
        {
            // Inserts a company named name under master by setting master_companyID. The password
            // and the other columns are left to the table defaults.
            SqlCeConnection myConnection = null;

            // Start update SQL duration timer
            int tickTotalCount; int tickCount = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myInsert = "INSERT INTO Companies([Name],[master_companyID]) VALUES (";
                    myInsert += "?,";
                    // master is written as a quoted literal, and only the name is a parameter.
                    myInsert = myInsert + "'" + master.ToString() + "');";
                    // This trace is written before a null name becomes an empty string, so a null
                    // name shows as nothing after "name:".
                    TVT.AjouteDebug("CompaniesLevelsAddSubLevel:" + master.ToString() + " name:" + name);
                    if (name == null) name = "";
                    SqlCeCommand myReq = new SqlCeCommand(myInsert);
                    myReq.Parameters.Add("@Name", SqlDbType.NVarChar, 50).Value = name;
                    myReq.Connection = myConnection;
                    myReq.ExecuteNonQuery();
                    myReq.Dispose();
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
            // End Update SQL duration timer
            if (TVT.traceDuration)
            {
                tickTotalCount = (Environment.TickCount & Int32.MaxValue) - tickCount;
                TVT.AjouteDebug("CompaniesLevelsAddSubLevel: duration of SQL: " + tickTotalCount.ToString() + "ms");
            }
        }
        //===============================================================
        public void CompaniesAddNewCompanyCE(string name, string password)
        {
            // The connection is created before the try, unlike in the other methods here. The
            // insert does not set master_companyID, so the new row gets whatever default the table
            // gives that column.
            SqlCeConnection myConnection = new SqlCeConnection(myConnectionString);
            try
            {
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myInsert = "INSERT INTO Companies([Name],[password]) VALUES (";
                    myInsert += "?,";
                    myInsert += "?);";
                    if (name == null) name = "";
                    if (password == null) password = "";
                    SqlCeCommand myReq = new SqlCeCommand(myInsert);
                    // Both parameters are declared without a size, unlike the size-50 parameters
                    // of the rename methods. Null inputs have already been turned into empty
                    // strings above.
                    myReq.Parameters.Add("@Name", SqlDbType.NVarChar).Value = name;
                    myReq.Parameters.Add("@password", SqlDbType.NVarChar).Value = password;
                    myReq.Connection = myConnection;
                    myReq.ExecuteNonQuery();
                    myReq.Dispose();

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
        }
        //===============================================================
        public List<TVTUser> getTVTUserListCE(int company_ID)
        {
            // Lists the users of one company, sorted by name. On failure the users read so far are
            // still returned, and the message is stored and traced.
            List<TVTUser> TVTUserList = new List<TVTUser>();
            SqlCeConnection myConnection = null;

            // Start read SQL duration timer
            int tickTotalCount; int tickCount = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // company_ID is written into the text as a number, so only users with exactly
                    // that company_ID are returned, not the users of its sub-levels.
                    string myInsert = "SELECT * FROM users WHERE ((users.company_ID)=" + company_ID.ToString() + ") ORDER BY users.name;";
                    SqlCeCommand myReq = new SqlCeCommand(myInsert);
                    myReq.Connection = myConnection;
                    SqlCeDataReader myReader = myReq.ExecuteReader();
                    while (myReader.Read())
                    {
                        TVTUser TVTUser = new TVTUser();
                        // All 36 columns are read by position, 0 to 35, so inserting or moving a
                        // column in users shifts every later member. A NULL column leaves the
                        // member at the default of TVTUser.
                        if (!myReader.IsDBNull(0)) TVTUser.Compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1)) TVTUser.Name = myReader.GetString(1);
                        if (!myReader.IsDBNull(2)) TVTUser.Password = myReader.GetString(2);
                        if (!myReader.IsDBNull(3)) TVTUser.Groupe = myReader.GetInt32(3);
                        if (!myReader.IsDBNull(4)) TVTUser.email = myReader.GetString(4);
                        if (!myReader.IsDBNull(5)) TVTUser.info = myReader.GetString(5);
                        if (!myReader.IsDBNull(6)) TVTUser.company_ID = myReader.GetInt32(6);
                        if (!myReader.IsDBNull(7)) TVTUser.startingLevel = myReader.GetInt32(7);
                        if (!myReader.IsDBNull(8)) TVTUser.rightString = myReader.GetString(8);
                        if (!myReader.IsDBNull(9)) TVTUser.startingLevelDesigns = myReader.GetInt32(9);
                        if (!myReader.IsDBNull(10)) TVTUser.startingLevelVideos = myReader.GetInt32(10);
                        if (!myReader.IsDBNull(11)) TVTUser.startingLevelGroups = myReader.GetInt32(11);
                        if (!myReader.IsDBNull(12)) TVTUser.startingLevelTemplates = myReader.GetInt32(12);
                        if (!myReader.IsDBNull(13)) TVTUser.flag = myReader.GetInt32(13);
                        if (!myReader.IsDBNull(14)) TVTUser.startingLevelTemplates1 = myReader.GetString(14);
                        if (!myReader.IsDBNull(15)) TVTUser.Admin = myReader.GetInt32(15);
                        if (!myReader.IsDBNull(16)) TVTUser.referencedUser = myReader.GetInt32(16);
                        if (!myReader.IsDBNull(17)) TVTUser.startingLevelDatabase = myReader.GetInt32(17);
                        if (!myReader.IsDBNull(18)) TVTUser.startingLevelTemplates1b = myReader.GetInt32(18);
                        if (!myReader.IsDBNull(19)) TVTUser.dashboardNum = myReader.GetInt32(19);
                        if (!myReader.IsDBNull(20)) TVTUser.startingLevelDashboard = myReader.GetInt32(20);
                        if (!myReader.IsDBNull(21)) TVTUser.startingLevelMessage = myReader.GetInt32(21);
                        if (!myReader.IsDBNull(22)) TVTUser.param1 = myReader.GetString(22);
                        if (!myReader.IsDBNull(23)) TVTUser.param2 = myReader.GetString(23);
                        if (!myReader.IsDBNull(24)) TVTUser.param3 = myReader.GetString(24);
                        if (!myReader.IsDBNull(25)) TVTUser.param4 = myReader.GetString(25);
                        if (!myReader.IsDBNull(26)) TVTUser.param5 = myReader.GetString(26);
                        if (!myReader.IsDBNull(27)) TVTUser.headLevelDesigns = myReader.GetInt32(27);
                        if (!myReader.IsDBNull(28)) TVTUser.headLevelVideos = myReader.GetInt32(28);
                        if (!myReader.IsDBNull(29)) TVTUser.headLevelTemplates = myReader.GetInt32(29);
                        if (!myReader.IsDBNull(30)) TVTUser.headLevelDatabase = myReader.GetInt32(30);
                        if (!myReader.IsDBNull(31)) TVTUser.headLevelTemplates1b = myReader.GetInt32(31);
                        if (!myReader.IsDBNull(32)) TVTUser.headLevel = myReader.GetInt32(32);
                        if (!myReader.IsDBNull(33)) TVTUser.bookingConfigurationNum = myReader.GetInt32(33);
                        if (!myReader.IsDBNull(34)) TVTUser.startingLevelCommands = myReader.GetInt32(34);
                        if (!myReader.IsDBNull(35)) TVTUser.startingLevelMD = myReader.GetInt32(35);

                        // Rights are parsed from rightString only after all columns are read. If
                        // column 8 was NULL, chargeRights receives whatever rightString a new
                        // TVTUser starts with.
                        TVTUser.R.chargeRights(TVTUser.rightString);
                        TVTUserList.Add(TVTUser);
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
            // End read SQL duration timer
            if (TVT.traceDuration)
            {
                tickTotalCount = (Environment.TickCount & Int32.MaxValue) - tickCount;
                TVT.AjouteDebug("getTVTUserList: duration of SQL: " + tickTotalCount.ToString() + "ms");
            }
            return TVTUserList;
        }
    }
}
