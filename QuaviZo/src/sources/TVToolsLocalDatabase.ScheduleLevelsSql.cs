/*
 * Reads and writes the ScheduleLevels tree and the ScheduleGroups table on SQL Server, each public
 * method opening its own SqlConnection and closing it in a finally block. Plain reads open
 * myConnectionStringRead, while writes and deletes open myConnectionString; the two company-wide
 * list readers switch to the write string only to seed a root row with level 0 when they find
 * nothing. A row points to its parent through its level column, which holds the parent's compteur,
 * so 0 marks a root; the delete path walks that link recursively on one shared connection. Except
 * for ScheduleLevelsDelete1SQL, which lets exceptions reach its caller, every method catches
 * errors, stores the message in the shared error field and logs it through AjouteDebugSQL. Callers
 * therefore get an empty or partial list, null or 0 instead of an exception. Rename and update
 * methods add a type 7 logs entry through logsInsertSQL on the still-open connection when a
 * nonzero user id is given.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data.SqlServerCe;
using Newtonsoft.Json;
using System.Text;
using System.Security.Cryptography;
using System.Data;
using System.Net.Http;
using System.Data.SqlClient;



namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        #region ScheduleLevels
        /// <summary>
        /// Builds ScheduleLevels objects for one company. id and mode choose the query, and the
        /// rows are then filtered by the user's headLevel. With id 0, every row of the company
        /// comes back sorted by compteur, whatever mode is. With a nonzero id, mode 1 and mode 2
        /// both return the rows whose level equals id, that is the direct children of level id. Any
        /// other mode returns the single row whose compteur equals id.
        /// </summary>
        public List<ScheduleLevels> getScheduleLevelsListSQL(int company_ID, TELREVEXUser user, int id = 0, int mode = 0, string textToSearch = "") //mode 0 compteur, 1 level, 2 sublevel
        {
            List<ScheduleLevels> l = new List<ScheduleLevels>();
            SqlConnection myConnection = null;
            try
            {
                // Reads use myConnectionStringRead; the write string is opened only further down,
                // for the seed insert.
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    SqlCommand myCommand;
                    // id 0 means the whole company, and mode is not looked at on this branch, so
                    // mode 1 or 2 with id 0 still returns every row.
                    if (id == 0)
                    {

                        String sqlString = "SELECT * FROM ScheduleLevels WHERE (((ScheduleLevels.company_ID)=@company_ID)) ORDER BY ScheduleLevels.compteur;";
                        myCommand = new SqlCommand(sqlString);
                        myCommand.Connection = myConnection;
                        myCommand.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                    }
                    else
                    {
                        // The case blocks all bind company_ID as well, so a child or a compteur
                        // belonging to another company is never returned.
                        switch (mode)
                        {
                            case 1:
                                {
                                    String sqlString = "SELECT * FROM ScheduleLevels WHERE (((ScheduleLevels.company_ID)=@company_ID) AND ((ScheduleLevels.level)=@id));";
                                    myCommand = new SqlCommand(sqlString);
                                    myCommand.Connection = myConnection;
                                    myCommand.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                                    myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                                }
                                break;
                            case 2:
                                {
                                    String sqlString = "SELECT * FROM ScheduleLevels WHERE (((ScheduleLevels.company_ID)=@company_ID) AND ((ScheduleLevels.level)=@level));";
                                    myCommand = new SqlCommand(sqlString);
                                    myCommand.Connection = myConnection;
                                    myCommand.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                                    myCommand.Parameters.Add("@level", SqlDbType.Int).Value = id;
                                }
                                break;
                            default:
                                {
                                    String sqlString = "SELECT * FROM ScheduleLevels WHERE (((ScheduleLevels.company_ID)=@company_ID) AND ((ScheduleLevels.compteur)=@compteur));";
                                    myCommand = new SqlCommand(sqlString);
                                    myCommand.Connection = myConnection;
                                    myCommand.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                                    myCommand.Parameters.Add("@compteur", SqlDbType.Int).Value = id;
                                }
                                break;
                        }
                    }
                    // Columns are read by position from SELECT *, so the mapping depends on the
                    // table order compteur, level, name, description, company_ID, paramSL,
                    // paramSL1, masterLevel, FlagsWA. An added or reordered column would shift
                    // every field, and a NULL column leaves the object's default in place.
                    SqlDataReader reader = myCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        ScheduleLevels p = new ScheduleLevels();
                        if (!reader.IsDBNull(0)) p.compteur = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) p.level = reader.GetInt32(1);
                        if (!reader.IsDBNull(2)) p.name = reader.GetString(2);
                        if (!reader.IsDBNull(3)) p.description = reader.GetString(3);
                        if (!reader.IsDBNull(4)) p.company_ID = reader.GetInt32(4);
                        if (!reader.IsDBNull(5)) p.paramSL = reader.GetString(5);
                        if (!reader.IsDBNull(6)) p.paramSL1 = reader.GetString(6);
                        if (!reader.IsDBNull(7)) p.masterLevel = reader.GetInt32(7);
                        if (!reader.IsDBNull(8)) p.FlagsWA = reader.GetInt32(8);
                        // A row with level 0 (a root) is always kept. Any other row is dropped
                        // when a user with a nonzero headLevel is given and the row's masterLevel
                        // differs from it. Example: with headLevel 4, a row with level 12 and
                        // masterLevel 4 is kept, and one with level 12 and masterLevel 7 is
                        // dropped. A null user or a headLevel of 0 keeps every row.
                        bool c = true;
                        if (p.level != 0)
                        {
                            if (user != null)
                            {
                                if (user.headLevel != 0)
                                {
                                    if (p.masterLevel != user.headLevel) c = false;
                                }
                            }
                        }
                        if (c)
                        {
                            l.Add(p);
                        }
                    }
                    reader.Close();
                    reader.Dispose();
                    myCommand.Dispose();



                    // Seeding happens only for the whole-company call (id 0, mode 0) when it comes
                    // back empty. A root named "Master Level" with level 0 is inserted and
                    // returned as the only element.
                    if (l.Count == 0 && id == 0 && mode == 0)
                    {
                        // The read connection is closed and replaced by one on myConnectionString
                        // because the insert is a write. The finally block then disposes whichever
                        // connection the variable holds at that point.
                        if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                        myConnection.Dispose();
                        myConnection = new SqlConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            //je dois pas remettre des mastrelevel ici . masterlevel n existe pas comme dans groups!'
                            String sqlString = "INSERT INTO ScheduleLevels([name],[level],[company_ID]) VALUES (@name,@level,@company_ID);";
                            // Only name, level and company_ID are written. The object built below
                            // likewise leaves paramSL, paramSL1, masterLevel and FlagsWA at their
                            // defaults.
                            myCommand = new SqlCommand(sqlString);
                            myCommand.Parameters.Add("@name", SqlDbType.NVarChar, -1).Value = "Master Level";                            
                            myCommand.Parameters.Add("@level", SqlDbType.Int).Value = 0;
                            myCommand.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            // Run on the same connection right after the insert, @@Identity
                            // returns the last identity value produced on that connection, which
                            // becomes the new row's compteur.
                            sqlString = "Select @@Identity";
                            myCommand.CommandText = sqlString;
                            ScheduleLevels p = new ScheduleLevels();
                            // ExecuteScalar yields the identity as a numeric value, which
                            // Convert.ToInt32 narrows to the int compteur.
                            p.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                            p.level = 0;
                            p.name = "Master Level";
                            p.description = "";
                            p.company_ID = company_ID;
                            l.Add(p);
                            myCommand.Dispose();
                        }
                    }

                }
            }
            catch (Exception e)
            {
                // Nothing is rethrown. The message stays in the shared error field, and the caller
                // receives whatever rows were added before the failure, possibly none.
                error = e.Message;
                AjouteDebugSQL("getScheduleLevelsListCE error=" + error);
            }
            finally
            {
                // Runs on success and on failure; the State check closes the connection only when
                // Open actually succeeded.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return l;
        }
        /// <summary>
        /// Sets the name of the ScheduleLevels row whose compteur equals id. There is no company
        /// filter and no log entry, and a null name is stored as an empty string.
        /// </summary>
        public void ScheduleLevelsRenameSQL(int id, string name)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String sqlString = "UPDATE ScheduleLevels SET ScheduleLevels.[name]=@name WHERE ((ScheduleLevels.compteur)=@compteur);";
                    SqlCommand myCommand = new SqlCommand(sqlString);
                    // The parameter is declared NVarChar(50), and SqlClient sends at most Size
                    // characters for an input parameter, so a longer name is stored as its first
                    // 50 characters.
                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 50).Value = name ?? "";
                    myCommand.Parameters.Add("@compteur", SqlDbType.Int).Value = id;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("ScheduleLevelsRenameCE error=" + error);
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
        /// Same update as the two-argument overload, matched on compteur only, but with a
        /// 255-character name parameter and a log entry afterwards.
        /// </summary>
        public void ScheduleLevelsRenameSQL(int company_ID, TELREVEXUser user, int id, string name)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String sqlString = "UPDATE ScheduleLevels SET ScheduleLevels.[name]=@name WHERE ((ScheduleLevels.compteur)=@compteur);";
                    SqlCommand myCommand = new SqlCommand(sqlString);
                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = name??"";
                    myCommand.Parameters.Add("@compteur", SqlDbType.Int).Value = id;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    //logs
                    if (user.Compteur != 0)
                    {
                        logs l = new logs();
                        l.dt = DateTime.Now;
                        l.idElt = id;
                        l.idUser = user.Compteur;
                        l.type = 7;
                        l.Param1 = "rename " + name;
                        // logsInsertSQL receives this connection while it is still open; the
                        // finally block closes it only after the log insert.
                        logsInsertSQL(myConnection, l);
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("ScheduleLevelsRenameSQL error=" + error);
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
        /// Rewrites name, description, paramSL, paramSL1, masterLevel and FlagsWA of the row whose
        /// compteur equals sl.compteur. level is left as stored; ScheduleLevelsUpdateLevelSQL is
        /// the method here that changes it.
        /// </summary>
        public void ScheduleLevelsUpdateSQL(ScheduleLevels sl, int idUser)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String sqlString = "UPDATE ScheduleLevels SET ScheduleLevels.[name]=@name,ScheduleLevels.[description]=@description,ScheduleLevels.[paramSL]=@paramSL,ScheduleLevels.[paramSL1]=@paramSL1,ScheduleLevels.[masterLevel]=@masterLevel,ScheduleLevels.[FlagsWA]=@FlagsWA WHERE ((ScheduleLevels.compteur)=@compteur);";
                    SqlCommand myCommand = new SqlCommand(sqlString);
                    myCommand.Parameters.Add("@compteur", SqlDbType.Int).Value = sl.compteur;
                    myCommand.Parameters.Add("@masterLevel", SqlDbType.Int).Value = sl.masterLevel;
                    myCommand.Parameters.Add("@FlagsWA", SqlDbType.Int).Value = sl.FlagsWA;
                    // Null strings are sent as empty strings rather than DBNull, so this update
                    // never writes NULL into these columns. A name longer than 50 characters is
                    // cut by the parameter size.
                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 50).Value = sl.name ?? "";
                    // Only a non-empty description is passed through valideLongueur with 255, the
                    // same size its parameter declares below.
                    if (!(sl.description == null || sl.description == ""))
                    {
                        sl.description = valideLongueur(sl.description, 255);
                    }
                    myCommand.Parameters.Add("@description", SqlDbType.NVarChar, 255).Value = sl.description ?? "";
                    // Size -1 declares NVarChar(max), so paramSL and paramSL1 are sent without a
                    // length cut.
                    myCommand.Parameters.Add("@paramSL", SqlDbType.NVarChar, -1).Value = sl.paramSL ?? "";
                    myCommand.Parameters.Add("@paramSL1", SqlDbType.NVarChar, -1).Value = sl.paramSL1 ?? "";
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    //logs
                    if (idUser != 0)
                    {
                        logs l = new logs();
                        l.dt = DateTime.Now;
                        l.idElt = sl.compteur;
                        l.idUser = idUser;
                        l.type = 7;
                        l.Param1 = "update " + sl.name;
                        logsInsertSQL(myConnection, l);
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("ScheduleLevelsUpdateCE error=" + error);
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
        /// Changes only level and masterLevel of row sl.compteur. level holds the parent's
        /// compteur, since children are found elsewhere in this file by level equal to the parent
        /// id. Pointing it at another id therefore reattaches this level and everything under it,
        /// and 0 makes it a root.
        /// </summary>
        public void ScheduleLevelsUpdateLevelSQL(ScheduleLevels sl, int idUser)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String sqlString = "UPDATE ScheduleLevels SET ScheduleLevels.[level]=@level,ScheduleLevels.[masterLevel]=@masterLevel WHERE ((ScheduleLevels.compteur)=@compteur);";
                    SqlCommand myCommand = new SqlCommand(sqlString);
                    myCommand.Parameters.Add("@level", SqlDbType.Int).Value = sl.level;
                    myCommand.Parameters.Add("@masterLevel", SqlDbType.Int).Value = sl.masterLevel;
                    myCommand.Parameters.Add("@compteur", SqlDbType.Int).Value = sl.compteur;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    //logs
                    if (idUser != 0)
                    {
                        logs l = new logs();
                        l.dt = DateTime.Now;
                        l.idElt = sl.compteur;
                        l.idUser = idUser;
                        l.type = 7;
                        l.Param1 = "updateLevel " + sl.name;
                        logsInsertSQL(myConnection, l);
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("ScheduleLevelsUpdateLevelSQL error=" + error);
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
        /// Deletes level id and everything under it on the caller's open connection, with no
        /// try/catch, so an exception reaches the caller and rows already removed stay removed. The
        /// order is: child levels depth-first, then the level's schedules, then the level row.
        /// Example: level 5 with children 8 and 9, and 12 under 8, is removed as 12, 8, 9, 5, each
        /// right after its own schedules.
        /// </summary>
        public void ScheduleLevelsDelete1SQL(ref SqlConnection myConnection, int id)
        {
            // Children are the rows whose level column equals id; column 0 gives their compteur.
            // This query has no company filter.
            String sqlString = "SELECT * FROM ScheduleLevels WHERE ((ScheduleLevels.level)=@id);";
            SqlCommand myCommand = new SqlCommand(sqlString);
            myCommand.Connection = myConnection;
            myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
            // The ids are buffered and the reader closed before recursing. The recursive calls run
            // new readers on the same connection, and without MARS SqlClient allows only one open
            // reader per connection.
            List<int> ilist = new List<int>();
            SqlDataReader reader = myCommand.ExecuteReader();
            while (reader.Read())
            {
                int ilevel = 0;
                if (!reader.IsDBNull(0)) ilevel = reader.GetInt32(0);
                // A NULL or 0 compteur is skipped, so the recursion never starts on id 0, which
                // would select every root level.
                if (ilevel != 0) ilist.Add(ilevel);
            }
            reader.Close();
            reader.Dispose();
            myCommand.Dispose();
            for (int i = 0; i < ilist.Count; i++)
            {
                ScheduleLevelsDelete1SQL(ref myConnection, ilist[i]);
            }
            ilist = new List<int>();

            //une liste des schedules sous le level
            sqlString = "SELECT * FROM Schedules WHERE ((Schedules.SLevel)=@id);";
            // Schedules hang off a level through their SLevel column. Column 0 of each row is
            // taken as the schedule id and passed to detruitScheduleSQL with 0 and 0 as its last
            // two arguments.
            myCommand = new SqlCommand(sqlString);
            myCommand.Connection = myConnection;
            myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
            ilist = new List<int>();
            reader = myCommand.ExecuteReader();
            while (reader.Read())
            {
                int ilevel = 0;
                if (!reader.IsDBNull(0)) ilevel = reader.GetInt32(0);
                if (ilevel != 0) ilist.Add(ilevel);
            }
            reader.Close();
            reader.Dispose();
            myCommand.Dispose();
            for (int i = 0; i < ilist.Count; i++)
            {
                detruitScheduleSQL(ref myConnection, ilist[i], 0, 0);
            }

            // The level row goes last, after its children and schedules have been handled by the
            // steps above.
            sqlString = "DELETE FROM ScheduleLevels WHERE (((ScheduleLevels.compteur)=@compteur));";
            myCommand = new SqlCommand(sqlString);
            myCommand.Parameters.Add("@compteur", SqlDbType.Int).Value = id;
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }

        /// <summary>
        /// Public entry for a recursive level delete. It opens a write connection, hands it to
        /// ScheduleLevelsDelete1SQL, and catches and logs any exception from the walk, which stops
        /// at the first failure.
        /// </summary>
        public void ScheduleLevelsDeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    ScheduleLevelsDelete1SQL(ref myConnection, id);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("ScheduleLevelsDeleteCE error=" + error);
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
        /// Deletes each schedule attached to level id through detruitScheduleSQL and keeps the
        /// level row. except is not used for filtering here; it is forwarded as
        /// detruitScheduleSQL's fourth argument.
        /// </summary>
        public void deleteAllSchedulesForLevelSQL(int id, int except)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String sqlString;
                    SqlCommand myCommand;

                    sqlString = "SELECT * FROM Schedules WHERE ((Schedules.SLevel)=@id);";
                    myCommand = new SqlCommand(sqlString);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    // The ids are collected and the reader closed first, because
                    // detruitScheduleSQL runs its own commands on the same connection.
                    List<int> ilist = new List<int>();
                    SqlDataReader reader = myCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        int ischedule = 0;
                        if (!reader.IsDBNull(0)) ischedule = reader.GetInt32(0);
                        if (ischedule != 0) ilist.Add(ischedule);
                    }
                    reader.Close();
                    reader.Dispose();
                    myCommand.Dispose();
                    for (int i = 0; i < ilist.Count; i++)
                    {
                        detruitScheduleSQL(ref myConnection, ilist[i], 0, except); //appel avec except
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("deleteAllSchedulesForLevelSQL error=" + error);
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
        /// Like deleteAllSchedulesForLevelSQL, but except is applied in this method: the schedule
        /// whose id equals except is kept out of the list and survives, and detruitScheduleSQL gets
        /// 0 as its fourth argument. Example: schedules 3, 7 and 9 on the level with except 9
        /// delete 3 and 7 and keep 9.
        /// </summary>
        public void deleteAllSchedulesForLevel2SQL(int id, int except)
        {//on remplace les schedules anciennes par la schedule qu on vient de creer , on sauf la derniere creee
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String sqlString;
                    SqlCommand myCommand;
                    
                    sqlString = "SELECT * FROM Schedules WHERE ((Schedules.SLevel)=@id);";
                    myCommand = new SqlCommand(sqlString);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    List<int> ilist = new List<int>();
                    SqlDataReader reader = myCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        int ischedule = 0;
                        // A NULL id reads as 0 and is skipped together with the excepted id, so
                        // except 0 keeps nothing extra.
                        if (!reader.IsDBNull(0)) ischedule = reader.GetInt32(0);
                        //on sauf la derniere
                        if (ischedule != 0 && ischedule != except) ilist.Add(ischedule);
                    }
                    reader.Close();
                    reader.Dispose();
                    myCommand.Dispose();
                    for (int i = 0; i < ilist.Count; i++)
                    {
                        detruitScheduleSQL(ref myConnection, ilist[i],0,0); //pas d appel avec except
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("deleteAllSchedulesForLevelSQL error=" + error);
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
        /// Inserts a child level under master, which is stored in the level column, with the given
        /// name, masterLevel and paramSL. It returns the new compteur, or 0 when any step fails.
        /// description, paramSL1 and FlagsWA are not part of the insert.
        /// </summary>
        public int ScheduleLevelsAddSubLevelSQL(int company_ID, int master, string name, string paramSL, int masterLevel)
        {
            int i = 0;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String sqlString = "INSERT INTO ScheduleLevels([name],[level],[masterLevel],[paramSL],[company_ID]) VALUES (@name,@master,@masterLevel,@paramSL,@company_ID);";
                    if (name== null) name = "";
                    SqlCommand myCommand = new SqlCommand(sqlString);
                    // Size -1 sends NVarChar(max), so the name is not cut here, unlike the
                    // 50-character parameter used by ScheduleLevelsUpdateSQL.
                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, -1).Value = name ?? "";
                    myCommand.Parameters.Add("@master", SqlDbType.Int).Value = master;
                    myCommand.Parameters.Add("@masterLevel", SqlDbType.Int).Value = masterLevel;
                    myCommand.Parameters.Add("@paramSL", SqlDbType.NVarChar, -1).Value = paramSL??"";
                    myCommand.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    // @@Identity is read on the same connection right after the insert, so it
                    // yields the compteur just generated. Convert.ToInt32 narrows the numeric
                    // result.
                    sqlString = "Select @@Identity";
                    myCommand.CommandText = sqlString;
                    i = Convert.ToInt32(myCommand.ExecuteScalar());
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("ScheduleLevelsAddSubLevelCE error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return i;
        }
        #endregion

        #region ScheduleGroups

        /// <summary>
        /// Returns the group whose compteur equals ID, or null when nothing matches or the read
        /// fails. There is no company filter, and only the first row is mapped.
        /// </summary>
        public ScheduleGroups getScheduleGroupsSQL(int ID)
        {
            ScheduleGroups l = null;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String sqlString = "SELECT * FROM ScheduleGroups WHERE (((ScheduleGroups.compteur)=@ID)) ORDER BY ScheduleGroups.name;";
                    SqlCommand myCommand = new SqlCommand(sqlString);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@id", SqlDbType.Int).Value = ID;
                    SqlDataReader reader = myCommand.ExecuteReader();
                    if (reader.Read())
                    {
                        l = new ScheduleGroups();
                        // Group columns are read by position: compteur, level, name, company_ID,
                        // dirType, duration, title, description, paramSEI, condSEI, lastModified.
                        // The same mapping is repeated in the three other group readers below, so
                        // a schema change has to be made in all four.
                        if (!reader.IsDBNull(0)) l.compteur = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) l.level = reader.GetInt32(1);
                        if (!reader.IsDBNull(2)) l.name = reader.GetString(2);
                        if (!reader.IsDBNull(3)) l.company_ID = reader.GetInt32(3);
                        if (!reader.IsDBNull(4)) l.dirType = reader.GetInt32(4);
                        if (!reader.IsDBNull(5)) l._duration = reader.GetInt32(5);
                        if (!reader.IsDBNull(6)) l.title = reader.GetString(6);
                        if (!reader.IsDBNull(7)) l.description = reader.GetString(7);
                        if (!reader.IsDBNull(8)) l.paramSEI = reader.GetString(8);
                        if (!reader.IsDBNull(9)) l.condSEI = reader.GetString(9);
                        if (!reader.IsDBNull(10)) l.lastModified = reader.GetDateTime(10);
                    }
                    reader.Close();
                    reader.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("getScheduleGroupsCE error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return l;
        }

        /// <summary>
        /// Returns the compteur of the company's group root, the first group with level 0, or 0
        /// when there is none or the read fails. This method never inserts a root; in this file
        /// only getScheduleGroupsListSQL does.
        /// </summary>
        public int getRootGroupIDSQL(int company_ID)
        {
            int rootID = 0;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String sqlString = "SELECT * FROM ScheduleGroups WHERE (((ScheduleGroups.company_ID)=@company_ID) AND ((ScheduleGroups.level)=0) );";
                    SqlCommand myCommand = new SqlCommand(sqlString);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;

                    SqlDataReader reader = myCommand.ExecuteReader();
                    // The loop body ends with break, so at most one row is read. With several
                    // roots, the one returned depends on the row order SQL Server produces, since
                    // the query has no ORDER BY.
                    while (reader.Read())
                    {
                        if (!reader.IsDBNull(0)) rootID = reader.GetInt32(0);
                        break;
                    }
                    reader.Close();
                    reader.Dispose();
                    myCommand.Dispose();

                }
            }
            catch (Exception e)
            {
                // Unlike the other handlers in this file, the method-name prefix is stored in
                // error itself, not only in the logged text.
                error = "getRootGroupIDSQL error=" + e.Message;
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
            return rootID;
        }

        /// <summary>
        /// Returns the group with compteur id only if it also belongs to company_ID, otherwise
        /// null. The loop breaks after the first row.
        /// </summary>
        public ScheduleGroups getScheduleGroupsFromIdSQL(int company_ID, int id)
        {
            SqlConnection myConnection = null;
            ScheduleGroups l = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String sqlString = "SELECT * FROM ScheduleGroups WHERE (((ScheduleGroups.company_ID)=@company_ID) AND ((ScheduleGroups.compteur)=@id) );";
                    SqlCommand myCommand = new SqlCommand(sqlString);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                    myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    SqlDataReader reader = myCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        l = new ScheduleGroups();
                        if (!reader.IsDBNull(0)) l.compteur = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) l.level = reader.GetInt32(1);
                        if (!reader.IsDBNull(2)) l.name = reader.GetString(2);
                        if (!reader.IsDBNull(3)) l.company_ID = reader.GetInt32(3);
                        if (!reader.IsDBNull(4)) l.dirType = reader.GetInt32(4);
                        if (!reader.IsDBNull(5)) l._duration = reader.GetInt32(5);
                        if (!reader.IsDBNull(6)) l.title = reader.GetString(6);
                        if (!reader.IsDBNull(7)) l.description = reader.GetString(7);
                        if (!reader.IsDBNull(8)) l.paramSEI = reader.GetString(8);
                        if (!reader.IsDBNull(9)) l.condSEI = reader.GetString(9);
                        if (!reader.IsDBNull(10)) l.lastModified = reader.GetDateTime(10);
                        break;
                    }
                    reader.Close();
                    reader.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("getScheduleGroupsFromIdSQL error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return l;
        }
        /// <summary>
        /// Returns the direct child groups of group id for the company, that is the rows whose
        /// level equals id, sorted by name. id 0 returns the root groups. The list is empty when
        /// nothing matches or the read fails.
        /// </summary>
        public List<ScheduleGroups> getScheduleGroupsFromLevelSQL(int company_ID, int id)
        {
            List<ScheduleGroups> l = new List<ScheduleGroups>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String sqlString = "SELECT * FROM ScheduleGroups WHERE (((ScheduleGroups.company_ID)=@company_ID) AND ((ScheduleGroups.level)=@id) ) ORDER BY ScheduleGroups.name;";
                    SqlCommand myCommand = new SqlCommand(sqlString);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                    myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    SqlDataReader reader = myCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        ScheduleGroups p = new ScheduleGroups();
                        if (!reader.IsDBNull(0)) p.compteur = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) p.level = reader.GetInt32(1);
                        if (!reader.IsDBNull(2)) p.name = reader.GetString(2);
                        if (!reader.IsDBNull(3)) p.company_ID = reader.GetInt32(3);
                        if (!reader.IsDBNull(4)) p.dirType = reader.GetInt32(4);
                        if (!reader.IsDBNull(5)) p._duration = reader.GetInt32(5);
                        if (!reader.IsDBNull(6)) p.title = reader.GetString(6);
                        if (!reader.IsDBNull(7)) p.description = reader.GetString(7);
                        if (!reader.IsDBNull(8)) p.paramSEI = reader.GetString(8);
                        if (!reader.IsDBNull(9)) p.condSEI = reader.GetString(9);
                        if (!reader.IsDBNull(10)) p.lastModified = reader.GetDateTime(10);
                        l.Add(p);
                    }
                    reader.Close();
                    reader.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("getScheduleGroupsFromLevelSQL error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return l;
        }

        /// <summary>
        /// Returns all groups of the company sorted by name. When there are none, it inserts a root
        /// named "Groups" (level 0, dirType 1, Duration 0) through the write connection and returns
        /// that row alone.
        /// </summary>
        public List<ScheduleGroups> getScheduleGroupsListSQL(int company_ID)
        {
            List<ScheduleGroups> l = new List<ScheduleGroups>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String sqlString = "SELECT * FROM ScheduleGroups WHERE (((ScheduleGroups.company_ID)=@company_ID)) ORDER BY ScheduleGroups.name;";
                    SqlCommand myCommand = new SqlCommand(sqlString);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                    SqlDataReader reader = myCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        ScheduleGroups p = new ScheduleGroups();
                        if (!reader.IsDBNull(0)) p.compteur = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) p.level = reader.GetInt32(1);
                        if (!reader.IsDBNull(2)) p.name = reader.GetString(2);
                        if (!reader.IsDBNull(3)) p.company_ID = reader.GetInt32(3);
                        if (!reader.IsDBNull(4)) p.dirType = reader.GetInt32(4);
                        if (!reader.IsDBNull(5)) p._duration = reader.GetInt32(5);
                        if (!reader.IsDBNull(6)) p.title = reader.GetString(6);
                        if (!reader.IsDBNull(7)) p.description = reader.GetString(7);
                        if (!reader.IsDBNull(8)) p.paramSEI = reader.GetString(8);
                        if (!reader.IsDBNull(9)) p.condSEI = reader.GetString(9);
                        if (!reader.IsDBNull(10)) p.lastModified = reader.GetDateTime(10);
                        l.Add(p);
                    }
                    reader.Close();
                    reader.Dispose();
                    myCommand.Dispose();

                    // The check runs on the unfiltered result, so any existing group, root or not,
                    // prevents the seed insert.
                    if (l.Count == 0)
                    {
                        //si la base sql est totalement vide le light ne cree pas le master level dans cette base car il croit ou pas la base.. il crée dans scheduleLevel seulement
                        AjouteDebugSQL("!!!!!! plus aucun group TVTools !!!!!!!");
                        // The read connection is swapped for one on myConnectionString for the
                        // write; the finally block disposes whichever connection is current.
                        if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                        myConnection.Dispose();
                        myConnection = new SqlConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            // The insert names the column Duration, which the readers above take
                            // by position 5 into _duration. The object returned below leaves
                            // title, description, paramSEI, condSEI and lastModified at their
                            // defaults.
                            sqlString = "INSERT INTO ScheduleGroups([name],[level],[company_ID],[dirType],[Duration]) VALUES (@name,@level,@company_ID,@dirType,@duration);";
                            myCommand = new SqlCommand(sqlString);
                            myCommand.Parameters.Add("@name", SqlDbType.NVarChar, -1).Value = "Groups";
                            myCommand.Parameters.Add("@level", SqlDbType.Int).Value = 0;
                            myCommand.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                            myCommand.Parameters.Add("@dirType", SqlDbType.Int).Value = 1;
                            myCommand.Parameters.Add("@duration", SqlDbType.Int).Value = 0;
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            // The new root's compteur comes from @@Identity on the same
                            // connection, right after its insert.
                            sqlString = "Select @@Identity";
                            myCommand.CommandText = sqlString;
                            ScheduleGroups p = new ScheduleGroups();
                            p.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                            p.level = 0;
                            p.name = "Groups";
                            p.company_ID = company_ID;
                            p.dirType = 1;
                            p._duration = 0;
                            l.Add(p);
                            myCommand.Dispose();
                        }
                    }


                }
            }
            catch (Exception e)
            {
                // On failure, the message goes to error and the log, and the caller gets the list
                // as built so far, possibly empty.
                error = e.Message;
                AjouteDebugSQL("getScheduleGroupsList error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return l;
        }




        #endregion











    }
}
