/*
 * Reads and writes the Companies and users tables of a SQL Server Compact database. Each method
 * except CompaniesLevelsDelete1CE opens its own connection from myConnectionString, or
 * myConnectionStringRead for the user list. It runs its statements, then closes and disposes the
 * connection in a finally block; failures inside those try blocks are stored in this.error rather
 * than thrown. Company deletion and clearing share one recursive worker, CompaniesLevelsDelete1CE,
 * which walks sub-companies through master_companyID and removes schedule, group, media and user
 * rows according to a mode number. When TVT.traceDuration is set, most methods log their elapsed
 * milliseconds through TVT.AjouteDebug.
 */
using System;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using System.Data;
using System.Data.SqlServerCe;
using System.Collections.Generic;
using System.Data.OleDb;
namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        // ================================== Compacte EDITION                          
        // companies
        public void matruCE(int id, string name)
        {
            // Writes name into the key column of the company row whose companyID equals id and
            // resets key1 to the text '0'.
            SqlCeConnection myConnection = null;
            try
            {
                // Each call builds its own connection, so nothing is shared between calls except
                // the this.error field.
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The id is placed into the SQL text directly, while the name goes through the
                    // single ? placeholder, so only the name travels as a parameter value.
                    SqlCeCommand j = new SqlCeCommand("UPDATE Companies SET Companies.[key]=?,Companies.[key1]='0'"
                        + " WHERE ((Companies.companyID)=" + id + ");");
                    // Null and empty names both store an empty string, with a fixed parameter size
                    // of 50.
                    if ((name == null) || (name == ""))
                    {
                        j.Parameters.Add("@key", System.Data.SqlDbType.NVarChar, 50).Value = "";
                    }
                    else
                    {
                        // The declared parameter size is (length + 1) * 2; for a 4-character name
                        // that is (4 + 1) * 2 = 10.
                        int size = name.Length;
                        size++;
                        j.Parameters.Add("@key", System.Data.SqlDbType.NVarChar, size * 2).Value = name;
                    }
                    j.Connection = myConnection;
                    j.ExecuteNonQuery();
                    j.Dispose();
                }
            }
            catch (Exception exc)
            {
                // Errors are not rethrown: the message is kept in this.error and written to the
                // debug log, and the method returns normally.
                this.error = exc.Message;
                TVT.AjouteDebug("matruCE: error = " + this.error);
            }
            finally
            {
                if (myConnection != null)
                {
                    // Only an open connection is closed, but the connection is disposed in every
                    // case, including when Open failed.
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            return;
        }
        public void CompaniesRenameCE(CompaniesLevels cl)
        {
            // The & Int32.MaxValue mask clears the sign bit, so the start stamp lies in
            // 0..Int32.MaxValue; the elapsed time is later taken as end minus start, e.g. 1250 -
            // 1000 = 250 ms.
            int t1 = Environment.TickCount & Int32.MaxValue;
            SqlCeConnection myConnection = null;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string com = "UPDATE Companies SET Companies.[Name]=?,Companies.[password]=?";
                    com += " WHERE ((Companies.companyID)=" + cl.compteur + ");";
                    // The SQL text is logged under the CompaniesLevelsRename label, the same label
                    // that CompaniesLevelsRenameCE uses.
                    TVT.AjouteDebug("CompaniesLevelsRename:" + com);
                    SqlCeCommand j = new SqlCeCommand(com);
                    j.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 50).Value = cl.name;
                    j.Parameters.Add("@password", System.Data.SqlDbType.NVarChar, 50).Value = cl.password;
                    j.Connection = myConnection;
                    j.ExecuteNonQuery();
                    j.Dispose();
                }
            }
            catch (Exception exc)
            {
                // Unlike matruCE, a failure here is only stored in this.error and not logged; the
                // duration trace below still runs.
                this.error = exc.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int difft = ((Environment.TickCount & Int32.MaxValue) - t1);
                TVT.AjouteDebug("CompaniesRename: duration of SQL: " + difft + "ms");
            }
            return;
        }
        /// <summary>
        /// Changes only the Name column of the company with companyID equal to id and leaves
        /// password untouched, which is what separates it from CompaniesRenameCE.
        /// </summary>
        public void CompaniesLevelsRenameCE(int id, string name)
        {
            int t1 = Environment.TickCount & Int32.MaxValue;
            SqlCeConnection myConnection = null;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string com = "UPDATE Companies SET Companies.[Name]=?";
                    com += " WHERE ((Companies.companyID)=" + id + ");";
                    TVT.AjouteDebug("CompaniesLevelsRename:" + com);
                    SqlCeCommand j = new SqlCeCommand(com);
                    // The name is passed as given here, whereas CompaniesLevelsAddSubLevelCE first
                    // replaces a null name by an empty string.
                    j.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 50).Value = name;
                    j.Connection = myConnection;
                    j.ExecuteNonQuery();
                    j.Dispose();
                }
            }
            catch (Exception exc)
            {
                this.error = exc.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int difft = ((Environment.TickCount & Int32.MaxValue) - t1);
                TVT.AjouteDebug("CompaniesLevelsRename: duration of SQL: " + difft + "ms");
            }
            return;
        }
        /// <summary>
        /// Recursive worker that removes a company subtree on the caller's already open connection.
        /// It opens, closes and catches nothing itself, so any SQL error propagates to the caller's
        /// try block. The mode sets how far the cleanup goes: schedule levels and groups are always
        /// removed, media and the Rens tables only when mode is below 2, and users, options and the
        /// company row itself only when mode is 0.
        /// </summary>
        public void CompaniesLevelsDelete1CE(ref SqlCeConnection myConnection, int id, int mode)
        {
            // Column 0 of each selected row is taken as the child company id; null and zero ids
            // are skipped.
            List<int> liste = new List<int>();
            // sous-levels
            string com = "SELECT * FROM Companies WHERE ((Companies.master_companyID)=" + id + ");";
            SqlCeCommand cmd = new SqlCeCommand(com, myConnection);
            SqlCeDataReader r = cmd.ExecuteReader();
            while (r.Read())
            {
                int val = 0;
                if (r.IsDBNull(0) == false) val = r.GetInt32(0);
                if (val != 0) liste.Add(val);
            }
            // The reader is closed and the ids kept in a list before recursing, so the nested
            // calls can run their own commands on the same connection.
            r.Close();
            cmd.Dispose();
            // Children are handled depth first with the same mode, so with mode 0 every descendant
            // is deleted before its parent; e.g. company 1 with child 2 and grandchild 3 deletes
            // 3, then 2, then 1.
            for (int i = 0; i < liste.Count; i++)
            {
                CompaniesLevelsDelete1CE(ref myConnection, liste[i], mode);
            }
            // schedule decodes
            liste = new List<int>();
            // Schedule level ids are gathered first, and each is then handed to
            // ScheduleLevelsDelete1CE on the same connection.
            com = "SELECT * FROM ScheduleLevels WHERE ((ScheduleLevels.company_ID)=" + id + ");";
            cmd = new SqlCeCommand(com, myConnection);
            r = cmd.ExecuteReader();
            while (r.Read())
            {
                int val = 0;
                if (r.IsDBNull(0) == false) val = r.GetInt32(0);
                if (val != 0) liste.Add(val);
            }
            r.Close();
            cmd.Dispose();
            for (int i = 0; i < liste.Count; i++)
            {
                ScheduleLevelsDelete1CE(ref myConnection, liste[i]);
            }
            // groupe decodes
            liste = new List<int>();
            // Group ids are gathered so that their items can be removed before the ScheduleGroups
            // rows themselves.
            com = "SELECT * FROM ScheduleGroups WHERE ((ScheduleGroups.company_ID)=" + id + ");";
            cmd = new SqlCeCommand(com, myConnection);
            r = cmd.ExecuteReader();
            while (r.Read())
            {
                int val = 0;
                if (r.IsDBNull(0) == false) val = r.GetInt32(0);
                if (val != 0) liste.Add(val);
            }
            r.Close();
            cmd.Dispose();
            for (int i = 0; i < liste.Count; i++)
            {
                // Items of a group are stored under the negated group id in SEID, so group 7
                // removes the ScheduleElementItems rows with SEID = -7.
                SqlCeCommand cmdg = new SqlCeCommand("DELETE FROM ScheduleElementItems WHERE ((SEID)=" + (-liste[i]) + ");", myConnection);
                cmdg.ExecuteNonQuery();
                cmdg.Dispose();
            }
            // With the items gone, all ScheduleGroups rows of this company are deleted in one
            // statement, whatever the mode.
            SqlCeCommand cmd1 = new SqlCeCommand("DELETE FROM ScheduleGroups WHERE (((company_ID)=" + id + "));", myConnection);
            cmd1.ExecuteNonQuery();
            cmd1.Dispose();
            // With mode 0 or 1, the company's media rows are deleted before the Rens cleanups,
            // because those cleanups test membership in MediaItems.
            if (mode < 2)
            {
                SqlCeCommand cmd2 = new SqlCeCommand("DELETE FROM MediaItems WHERE (((MediaItems.company_ID)=" + id + "));", myConnection);
                cmd2.ExecuteNonQuery();
                cmd2.Dispose();
                // Each Rens table drops rows whose numId matches no MediaItems.compteur; these
                // statements scan the whole table, not only this company, so they also remove rows
                // left without media by earlier deletions.
                SqlCeCommand cmd3 = new SqlCeCommand("DELETE FROM RensDate WHERE numId NOT IN (SELECT compteur FROM MediaItems);", myConnection);
                cmd3.ExecuteNonQuery();
                cmd3.Dispose();
                SqlCeCommand cmd4 = new SqlCeCommand("DELETE FROM RensNum WHERE numId NOT IN (SELECT compteur FROM MediaItems);", myConnection);
                cmd4.ExecuteNonQuery();
                cmd4.Dispose();
                SqlCeCommand cmd5 = new SqlCeCommand("DELETE FROM RensString WHERE numId NOT IN (SELECT compteur FROM MediaItems);", myConnection);
                cmd5.ExecuteNonQuery();
                cmd5.Dispose();
                SqlCeCommand cmd6 = new SqlCeCommand("DELETE FROM RensMemo WHERE numId NOT IN (SELECT compteur FROM MediaItems);", myConnection);
                cmd6.ExecuteNonQuery();
                cmd6.Dispose();
            }
            // Only mode 0 removes the company's users, its mainOptions rows and finally the
            // Companies row, so clearing with mode 1 or 2 keeps the company and its descendants in
            // place.
            if (mode < 1)
            {
                SqlCeCommand cmd7 = new SqlCeCommand("DELETE FROM users WHERE (((users.company_ID)=" + id + "));", myConnection);
                cmd7.ExecuteNonQuery();
                cmd7.Dispose();
                SqlCeCommand cmd8 = new SqlCeCommand("DELETE FROM mainOptions WHERE (((mainOptions.company_ID)=" + id + "));", myConnection);
                cmd8.ExecuteNonQuery();
                cmd8.Dispose();
                SqlCeCommand cmd9 = new SqlCeCommand("DELETE FROM Companies WHERE (((Companies.companyID)=" + id + "));", myConnection);
                cmd9.ExecuteNonQuery();
                cmd9.Dispose();
            }
        }
        /// <summary>
        /// Deletes a company and everything below it. It returns false without deleting when the
        /// Companies table holds fewer than two rows, so the last remaining company cannot be
        /// removed this way.
        /// </summary>
        public bool CompaniesLevelsDeleteCE(int id)
        {
            int t1 = Environment.TickCount & Int32.MaxValue;
            SqlCeConnection myConnection = null;
            // count stays 0 if the counting query fails, because the catch below is empty; the
            // method then returns false without deleting anything.
            int count = 0;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string com = "SELECT * FROM Companies;";
                    SqlCeCommand cmd = new SqlCeCommand(com, myConnection);
                    // CommandBehavior.CloseConnection makes closing the reader close the
                    // connection too, so the finally block finds it no longer open and only
                    // disposes it.
                    SqlCeDataReader r = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                    // Every row is read just to be counted; e.g. three companies give count = 3,
                    // which passes the check below.
                    while (r.Read())
                    {
                        count++;
                    }
                    r.Close();
                    cmd.Dispose();
                }
            }
            catch
            {
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int difft = ((Environment.TickCount & Int32.MaxValue) - t1);
                TVT.AjouteDebug("CompaniesLevelsDelete: duration of SQL: " + difft + "ms");
            }
            // The check runs only after the counting connection has been released, so no
            // connection is left open when returning false.
            if (count < 2) return false;
            try
            {
                // A fresh connection is created for the deletion, reusing the same variable after
                // the first connection was disposed.
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Mode 0 removes the full subtree, including users, options and the company
                    // rows.
                    CompaniesLevelsDelete1CE(ref myConnection, id, 0);
                }
            }
            catch (Exception exc)
            {
                // A failure during deletion is stored in this.error, but the method still returns
                // true, so true means the count check passed, not that every row was removed.
                this.error = exc.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                // t1 is not reset, so this second trace reports the count and the deletion
                // together.
                int difft = ((Environment.TickCount & Int32.MaxValue) - t1);
                TVT.AjouteDebug("CompaniesLevelsDelete suite: duration of SQL: " + difft + "ms");
            }
            return true;
        }
        /// <summary>
        /// Runs the same recursive cleanup as CompaniesLevelsDeleteCE, but with a caller-chosen
        /// mode and without the two-company check; with mode 1 or 2 the company rows stay and only
        /// their content is removed.
        /// </summary>
        public void CompaniesLevelsClearCE(int id, int mode)
        {
            int t1 = Environment.TickCount & Int32.MaxValue;
            SqlCeConnection myConnection = null;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    CompaniesLevelsDelete1CE(ref myConnection, id, mode);
                }
            }
            catch (Exception exc)
            {
                this.error = exc.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int difft = ((Environment.TickCount & Int32.MaxValue) - t1);
                TVT.AjouteDebug("CompaniesLevelsClear: duration of SQL: " + difft + "ms");
            }
        }
        /// <summary>
        /// Inserts a Companies row named name whose master_companyID is master, which makes it a
        /// child that CompaniesLevelsDelete1CE will find when walking master's subtree.
        /// </summary>
        public void CompaniesLevelsAddSubLevelCE(int master, string name)
        {
            int t1 = Environment.TickCount & Int32.MaxValue;
            SqlCeConnection myConnection = null;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // master is written into the SQL as a quoted literal, e.g. master 5 gives
                    // VALUES (?,'5'); only the name is bound as a parameter.
                    string com = "INSERT INTO Companies([Name],[master_companyID]) VALUES ("
                        + "?,"
                        + "'" + master + "');";
                    // This is logged before the null check below, and a null name is then stored
                    // as an empty string.
                    TVT.AjouteDebug("CompaniesLevelsAddSubLevel:" + master + " name:" + name);
                    if (name == null) name = "";
                    SqlCeCommand j = new SqlCeCommand(com);
                    j.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 50).Value = name;
                    j.Connection = myConnection;
                    j.ExecuteNonQuery();
                    j.Dispose();
                }
            }
            catch (Exception exc)
            {
                this.error = exc.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int difft = ((Environment.TickCount & Int32.MaxValue) - t1);
                TVT.AjouteDebug("CompaniesLevelsAddSubLevel: duration of SQL: " + difft + "ms");
            }
        }
        /// <summary>
        /// Inserts a company with no master_companyID given, storing a null name or password as
        /// empty strings.
        /// </summary>
        public void CompaniesAddNewCompanyCE(string name, string password)
        {
            // The connection is constructed outside the try block, so an exception from the
            // constructor reaches the caller instead of this.error.
            SqlCeConnection myConnection = new SqlCeConnection(myConnectionString);
            try
            {
                if (myConnection != null)
                {
                    myConnection.Open();
                    string com = "INSERT INTO Companies([Name],[password]) VALUES ("
                        + "?,"
                        + "?);";
                    if (name == null) name = "";
                    if (password == null) password = "";
                    SqlCeCommand j = new SqlCeCommand(com);
                    // These parameters are added without a size, unlike the other methods here,
                    // which declare 50.
                    j.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar).Value = name;
                    j.Parameters.Add("@password", System.Data.SqlDbType.NVarChar).Value = password;
                    j.Connection = myConnection;
                    j.ExecuteNonQuery();
                    j.Dispose();
                }
            }
            catch (Exception exc)
            {
                this.error = exc.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            return;
        }
        /// <summary>
        /// Returns the users of one company sorted by name. The list is empty when none match; if
        /// reading fails partway, the users read so far are still returned and the message is kept
        /// in this.error.
        /// </summary>
        public List<TVTUser> getTVTUserListCE(int company_ID)
        {
            List<TVTUser> liste = new List<TVTUser>();
            SqlCeConnection myConnection = null;
            int t1 = Environment.TickCount & Int32.MaxValue;
            try
            {
                // the read access is shared so no need to lock that the other thread is writing (avoiding concurrent access errors)
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // SELECT * with reads by position ties the code to the column order of users:
                    // column 0 goes to Compteur, 1 to Name, 2 to Password and so on up to 35,
                    // startingLevelMD.
                    string com = "SELECT * FROM users WHERE ((users.company_ID)=" + company_ID + ") ORDER BY users.name;";
                    SqlCeCommand cmd = new SqlCeCommand(com, myConnection);
                    SqlCeDataReader r = cmd.ExecuteReader();
                    while (r.Read())
                    {
                        TVTUser user = new TVTUser();
                        // Each column is read only when it is not null, so a null column leaves
                        // that TVTUser field at whatever value a new TVTUser starts with.
                        if (r.IsDBNull(0) == false) user.Compteur = r.GetInt32(0);
                        if (r.IsDBNull(1) == false) user.Name = r.GetString(1);
                        if (r.IsDBNull(2) == false) user.Password = r.GetString(2);
                        if (r.IsDBNull(3) == false) user.Groupe = r.GetInt32(3);
                        if (r.IsDBNull(4) == false) user.email = r.GetString(4);
                        if (r.IsDBNull(5) == false) user.info = r.GetString(5);
                        if (r.IsDBNull(6) == false) user.company_ID = r.GetInt32(6);
                        if (r.IsDBNull(7) == false) user.startingLevel = r.GetInt32(7);
                        if (r.IsDBNull(8) == false) user.rightString = r.GetString(8);
                        if (r.IsDBNull(9) == false) user.startingLevelDesigns = r.GetInt32(9);
                        if (r.IsDBNull(10) == false) user.startingLevelVideos = r.GetInt32(10);
                        if (r.IsDBNull(11) == false) user.startingLevelGroups = r.GetInt32(11);
                        if (r.IsDBNull(12) == false) user.startingLevelTemplates = r.GetInt32(12);
                        if (r.IsDBNull(13) == false) user.flag = r.GetInt32(13);
                        if (r.IsDBNull(14) == false) user.startingLevelTemplates1 = r.GetString(14);
                        if (r.IsDBNull(15) == false) user.Admin = r.GetInt32(15);
                        if (r.IsDBNull(16) == false) user.referencedUser = r.GetInt32(16);
                        if (r.IsDBNull(17) == false) user.startingLevelDatabase = r.GetInt32(17);
                        if (r.IsDBNull(18) == false) user.startingLevelTemplates1b = r.GetInt32(18);
                        if (r.IsDBNull(19) == false) user.dashboardNum = r.GetInt32(19);
                        if (r.IsDBNull(20) == false) user.startingLevelDashboard = r.GetInt32(20);
                        if (r.IsDBNull(21) == false) user.startingLevelMessage = r.GetInt32(21);
                        if (r.IsDBNull(22) == false) user.param1 = r.GetString(22);
                        if (r.IsDBNull(23) == false) user.param2 = r.GetString(23);
                        if (r.IsDBNull(24) == false) user.param3 = r.GetString(24);
                        if (r.IsDBNull(25) == false) user.param4 = r.GetString(25);
                        if (r.IsDBNull(26) == false) user.param5 = r.GetString(26);
                        if (r.IsDBNull(27) == false) user.headLevelDesigns = r.GetInt32(27);
                        if (r.IsDBNull(28) == false) user.headLevelVideos = r.GetInt32(28);
                        if (r.IsDBNull(29) == false) user.headLevelTemplates = r.GetInt32(29);
                        if (r.IsDBNull(30) == false) user.headLevelDatabase = r.GetInt32(30);
                        if (r.IsDBNull(31) == false) user.headLevelTemplates1b = r.GetInt32(31);
                        if (r.IsDBNull(32) == false) user.headLevel = r.GetInt32(32);
                        if (r.IsDBNull(33) == false) user.bookingConfigurationNum = r.GetInt32(33);
                        if (r.IsDBNull(34) == false) user.startingLevelCommands = r.GetInt32(34);
                        if (r.IsDBNull(35) == false) user.startingLevelMD = r.GetInt32(35);
                        // user.R.chargeRights receives rightString only after all columns have
                        // been copied, so it sees the value from column 8.
                        user.R.chargeRights(user.rightString);
                        liste.Add(user);
                    }
                    r.Close();
                    cmd.Dispose();
                }
            }
            catch (Exception exc)
            {
                this.error = exc.Message;
                // Here the raw message is logged with no method label.
                TVT.AjouteDebug(this.error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int difft = ((Environment.TickCount & Int32.MaxValue) - t1);
                TVT.AjouteDebug("getTVTUserList: duration of SQL: " + difft + "ms");
            }
            return (liste);
        }
        /// <summary>
        /// Overwrites the stored columns of the users row whose Compteur equals user.Compteur with
        /// the values from user; Compteur and company_ID are not changed.
        /// </summary>
        public void TVTUserUpdateCE(TVTUser user)
        {
            int t1 = Environment.TickCount & Int32.MaxValue;
            SqlCeConnection myConnection = null;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Integer fields are written into the SQL text as quoted literals, e.g. Groupe
                    // 3 becomes users.[Groupe]='3', while string fields use ? placeholders.
                    SqlCeCommand j = new SqlCeCommand("UPDATE users SET "
                        + "users.[Name]=?,"
                        + "users.[Password]=?,"
                        + "users.[param1]=?,"
                        + "users.[param2]=?,"
                        + "users.[param3]=?,"
                        + "users.[param4]=?,"
                        + "users.[param5]=?,"

                        + "users.[Groupe]='" + user.Groupe + "',"
                        + "users.[email]=?,"
                        + "users.[info]=?,"
                        + "users.[flag]='" + user.flag + "',"
                        + "users.[startingLevel]='" + user.startingLevel + "',"
                        + "users.[rightString]=?,"
                        + "users.[startingLevelDesigns]='" + user.startingLevelDesigns + "',"
                        + "users.[startingLevelCommands]='" + user.startingLevelCommands + "',"
                        + "users.[startingLevelVideos]='" + user.startingLevelVideos + "',"
                        + "users.[startingLevelGroups]='" + user.startingLevelGroups + "',"
                        + "users.[startingLevelDashboard]='" + user.startingLevelDashboard + "',"
                        + "users.[startingLevelMessage]='" + user.startingLevelMessage + "',"
                        + "users.[startingLevelTemplates]='" + user.startingLevelTemplates + "',"
                        + "users.[startingLevelDatabase]='" + user.startingLevelDatabase + "',"
                        + "users.[startingLevelMD]='" + user.startingLevelMD + "',"
                        + "users.[startingLevelTemplates1]=?,"
                        + "users.[startingLevelTemplates1b]='" + user.startingLevelTemplates1b + "',"
                        + "users.[Admin]='" + user.Admin + "',"
                        + "users.[dashboardNum]='" + user.dashboardNum + "',"
                        + "users.[referencedUser]='" + user.referencedUser + "',"
                        + "users.[bookingConfigurationNum]='" + user.bookingConfigurationNum + "',"
                        + "users.[headLevelDesigns]='" + user.headLevelDesigns + "',"
                        + "users.[headLevelVideos]='" + user.headLevelVideos + "',"
                        + "users.[headLevelTemplates]='" + user.headLevelTemplates + "',"
                        + "users.[headLevelDatabase]='" + user.headLevelDatabase + "',"
                        + "users.[headLevelTemplates1b]='" + user.headLevelTemplates1b + "',"
                        + "users.[headLevel]='" + user.headLevel + "'"
                        + " WHERE ((users.Compteur)=" + user.Compteur + ");");
                    // Parameters are added in the same order as the ? marks appear in the SET
                    // list: Name, Password, param1 to param5, email, info, rightString,
                    // startingLevelTemplates1. A new ? column needs its parameter added at the
                    // matching position.
                    j.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 50).Value = user.Name;
                    j.Parameters.Add("@Password", System.Data.SqlDbType.NVarChar, 50).Value = user.Password;
                    j.Parameters.Add("@param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.param1;
                    j.Parameters.Add("@param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.param2;
                    j.Parameters.Add("@param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.param3;
                    j.Parameters.Add("@param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.param4;
                    j.Parameters.Add("@param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.param5;
                    j.Parameters.Add("@email", System.Data.SqlDbType.NVarChar, 50).Value = user.email;
                    j.Parameters.Add("@info", System.Data.SqlDbType.NVarChar, 512).Value = user.info;
                    // rightString uses the same sizing as matruCE: a fixed 50 for null or empty,
                    // otherwise (length + 1) * 2, e.g. a 20-character string gives 42.
                    if ((user.rightString == null) || (user.rightString == ""))
                    {
                        j.Parameters.Add("@rightString", System.Data.SqlDbType.NVarChar, 50).Value = "";
                    }
                    else
                    {
                        int size = user.rightString.Length;
                        size++;
                        j.Parameters.Add("@rightString", System.Data.SqlDbType.NVarChar, size * 2).Value = user.rightString;
                    }
                    j.Parameters.Add("@startingLevelTemplates1", System.Data.SqlDbType.NVarChar, 255).Value = user.startingLevelTemplates1;
                    j.Connection = myConnection;
                    j.ExecuteNonQuery();
                    j.Dispose();
                }
            }
            catch (Exception exc)
            {
                this.error = exc.Message;
                // Errors are logged with the method label and kept in this.error; the duration
                // trace below still runs.
                TVT.AjouteDebug("TVTUserUpdate: error=" + this.error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int difft = ((Environment.TickCount & Int32.MaxValue) - t1);
                TVT.AjouteDebug("TVTUserUpdate: duration of SQL: " + difft + "ms");
            }
            return;
        }
    }
}
