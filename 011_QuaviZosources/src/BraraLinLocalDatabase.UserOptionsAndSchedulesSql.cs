/*
 * Loads and saves per-user option rows, finds the schedule that applies to a level on given days,
 * and updates or reads media items, all against SQL Server. Each public method opens its own
 * SqlConnection, using myConnectionStringRead for lookups and myConnectionString for writes and
 * some lookups, and closes and disposes it in a finally block. Exceptions are caught, usually
 * stored in error and passed to AjouteDebugSQL, so callers get null, 0, an empty list or a partly
 * filled result instead of an exception. Schedule resolution runs through the ref-connection
 * overload of trouveScheduleSQL, which tries an exact-date row, then a weekday row, then a default
 * row. chercheSemaineSQL calls it once per day over one shared connection and loads elements only
 * for schedules not already in its list.
 */
using System.Data.SqlClient;
using System;
using TELREVEXClasses;
using System.Collections.Generic;
using System.Data.Common;

namespace QuaviZo.sources
{
    public partial class BraraLinLocalDatabase
    {   
        //  ============================================================================================
        // LOCALDATABASE

        public TELREVEXUserOptions chargeUserOptionsSQL(int userNum)
        {
            // Stays null when no usersOptions row matches userNum or when opening or querying
            // fails, so callers must treat null as "nothing loaded".
            TELREVEXUserOptions reponse = null;

            // Cleared first so that after the call, error only holds a message from this call.
            error = null;
            SqlConnection sqlCon = null;
            try
            {
                sqlCon = new SqlConnection(myConnectionStringRead);

                if (sqlCon != null)
                {
                    sqlCon.Open();

                    string sql = "SELECT * FROM usersOptions WHERE ((usersOptions.userNum)=" + userNum.ToString() + ");";
                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Connection = sqlCon;

                    // CloseConnection makes closing the reader also close sqlCon, so by the
                    // finally block State is usually Closed and only Dispose runs.
                    SqlDataReader myReader = myCommand.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                    // Read is called once, so if several rows share the same userNum only the
                    // first one returned is used.
                    if (myReader.Read())
                    {
                        // create the dataset from read fields

                        reponse = new TELREVEXUserOptions();
                        // Column names are 1-based while the arrays are 0-based: n = 0 reads
                        // bufSX1 and bufVX1, n = 2 reads bufSX3 and bufVX3; optionsNumber decides
                        // how many pairs the row must have.
                        for (int n = 0; n < reponse.optionsNumber; n++)
                        {
                            string elemName;

                            elemName = "bufSX" + (n + 1).ToString();
                            // A SQL NULL comes back as DBNull.Value, not null, so it takes the
                            // first branch and its ToString gives an empty string; the catch
                            // handles a missing column, which makes the reader's name indexer
                            // throw.
                            try
                            {
                                if (myReader[elemName] != null)
                                {
                                    reponse.bufSX[n] = myReader[elemName].ToString();
                                }
                                else
                                {
                                    reponse.bufSX[n] = "";
                                }
                            }
                            catch { reponse.bufSX[n] = ""; }


                            // This read has no try of its own, so a missing bufVX column jumps to
                            // the outer catch and returns the partly filled reponse with ok left
                            // unset.
                            elemName = "bufVX" + (n + 1).ToString();
                            if (myReader[elemName] != null)
                            {
                                string st1 = myReader[elemName].ToString();
                                // A NULL column reaches myIntParse as an empty string, because
                                // DBNull's ToString is empty.
                                reponse.bufVX[n] = myIntParse(st1);
                            }
                            else
                            {
                                reponse.bufVX[n] = 0;
                            }

                        }
                        // Memos sit in their own try, so a missing memo column stops only the memo
                        // reads: the memo not yet read keeps whatever TELREVEXUserOptions set, and
                        // ok is still set to 1.
                        try
                        {
                            // Specific memos
                            string elementName;

                            elementName = "bufMemo1";
                            if (myReader[elementName] != null)
                            {
                                reponse.bufMemo1 = myReader[elementName].ToString();
                            }
                            else
                            {
                                reponse.bufMemo1 = "";
                            }
                            elementName = "bufMemo2";
                            if (myReader[elementName] != null)
                            {
                                reponse.bufMemo2 = myReader[elementName].ToString();
                            }
                            else
                            {
                                reponse.bufMemo2 = "";
                            }

                        }
                        catch { }
                        // Reached only when a row was read and every bufVX column existed.
                        ok = 1;
                    }
                    // Because of CloseConnection, this also closes sqlCon.
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception e)
            {
                // reponse is returned as it stood when the exception happened: null if the failure
                // came before the row was read, partly filled otherwise.
                error = e.Message;
                AjouteDebugSQL("chargeUserOptionsCE error=" + error.ToString());
            }
            finally
            {
                if (sqlCon != null)
                {
                    if (sqlCon.State == System.Data.ConnectionState.Open) { sqlCon.Close(); }
                    sqlCon.Dispose();
                }
            }
            return (reponse);
        }

        /// <summary>
        /// Writes tvto to the usersOptions row of userNum, creating the row first if needed, then
        /// stamps the Journal row of machine BDDID. All of this runs on one write connection
        /// without a transaction, so a failure after the INSERT leaves a row holding only userNum.
        /// </summary>
        public void sauveUserOptionsSQL(TELREVEXUserOptions tvto, int userNum, int BDDID)
        {
            error = null;
            SqlConnection sqlCon = null;
            try
            {
                sqlCon = new SqlConnection(myConnectionString);
                if (sqlCon != null)
                {
                    int cc;
                    sqlCon.Open();

                    string sql = "SELECT * FROM usersOptions WHERE ((usersOptions.userNum)=" + userNum.ToString() + ");";

                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Connection = sqlCon;

                    // This query is used only to learn whether a row exists for userNum; no field
                    // is read.
                    DbDataReader myReader = myCommand.ExecuteReader();
                    int modeOj = 0; // (0 - creation : 1 - mise a jour)
                    if (myReader.Read()) { modeOj = 1; }
                    // The reader must be closed before the next command runs on sqlCon, because a
                    // connection without multiple active result sets allows one open reader at a
                    // time.
                    myReader.Close();
                    myReader.Dispose();

                    if (modeOj == 0)
                    {
                        // Creates a row holding only userNum, so the UPDATE below always finds a
                        // row to fill.
                        sql = "INSERT INTO usersOptions([userNum]) VALUES (";
                        sql = sql + "'" + userNum.ToString() + "');";
                        myCommand = new SqlCommand(sql);
                        myCommand.Connection = sqlCon;
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                    }
                    //
                    // configuration (mise a jour)
                    //
                    sql = "UPDATE usersOptions SET";
                    // Builds one SET list. With optionsNumber = 2 it becomes "UPDATE usersOptions
                    // SET usersOptions.[bufSX1]=@bufSX1, usersOptions.[bufVX1]='v1',
                    // usersOptions.[bufSX2]=@bufSX2, usersOptions.[bufVX2]='v2',
                    // usersOptions.[bufMemo1]=@bufMemo1,usersOptions.[bufMemo2]=@bufMemo2 WHERE
                    // ...". Each fragment ends in a comma that the memo assignments complete.
                    for (cc = 0; cc < tvto.optionsNumber; cc++)
                    {
                        sql = sql + " usersOptions.[bufSX" + (cc + 1).ToString() + "]=@bufSX" + (cc + 1).ToString() + ",";
                        // bufVX values are written into the text as quoted numbers, while bufSX
                        // values go through the @bufSX parameters added below.
                        sql = sql + " usersOptions.[bufVX" + (cc + 1).ToString() + "]='" + tvto.bufVX[cc].ToString() + "',";
                    }
                    sql = sql + " usersOptions.[bufMemo1]=@bufMemo1,usersOptions.[bufMemo2]=@bufMemo2 WHERE ((usersOptions.userNum)=" + userNum.ToString() + ");";
                    myCommand = new SqlCommand(sql);

                    // The parameter names must match the placeholders, so this loop uses the same
                    // 1-based numbering and the same optionsNumber; bufSX must hold at least
                    // optionsNumber entries, or the index error ends up in the catch.
                    for (cc = 0; cc < tvto.optionsNumber; cc++)
                    {
                        string myvar = "@bufSX" + (cc + 1).ToString();
                        if (tvto.bufSX[cc] == null)
                        {
                            // Null becomes an empty string because a parameter whose Value is null
                            // is treated as not supplied, and the command then fails.
                            myCommand.Parameters.Add(myvar, System.Data.SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            // With Size 255, text longer than 255 characters is cut to 255 when
                            // sent.
                            myCommand.Parameters.Add(myvar, System.Data.SqlDbType.NVarChar, 255).Value = tvto.bufSX[cc];
                        }
                    }
                    // Specific memos
                    if ((tvto.bufMemo1 == null) || (tvto.bufMemo1 == "")) { myCommand.Parameters.Add("@bufMemo1", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                    else
                    {
                        // Size is set from the length plus one, doubled: a 10-character memo gives
                        // 11 * 2 = 22, which is always above Length, so the whole memo is sent.
                        int tailleMemo = tvto.bufMemo1.Length; tailleMemo++;
                        myCommand.Parameters.Add("@bufMemo1", System.Data.SqlDbType.NVarChar, tailleMemo * 2).Value = tvto.bufMemo1;
                    }
                    if ((tvto.bufMemo2 == null) || (tvto.bufMemo2 == "")) { myCommand.Parameters.Add("@bufMemo2", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                    else
                    {
                        int tailleMemo = tvto.bufMemo2.Length; tailleMemo++;
                        myCommand.Parameters.Add("@bufMemo2", System.Data.SqlDbType.NVarChar, tailleMemo * 2).Value = tvto.bufMemo2;
                    }

                    // The connection is attached only after all parameters are added; it must be
                    // set before ExecuteNonQuery.
                    myCommand.Connection = sqlCon;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    // Modification date for the journal
                    sql = "UPDATE Journal SET";
                    // Sets exitDate to the local DateTime.Now on every Journal row whose IDMachine
                    // equals BDDID; if no row matches, nothing changes and no error is raised.
                    sql = sql + " Journal.[exitDate]=@maDate";
                    sql = sql + " WHERE ((Journal.IDMachine)=" + BDDID.ToString() + ");";
                    myCommand = new SqlCommand(sql);
                    myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                    myCommand.Connection = sqlCon;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                // Statements that ran before the failure stay applied, because nothing here rolls
                // them back.
                error = e.Message;
                AjouteDebugSQL("sauveUserOptionsCE error= " + error.ToString());
            }
            finally
            {
                if (sqlCon != null)
                {
                    if (sqlCon.State == System.Data.ConnectionState.Open) { sqlCon.Close(); }
                    sqlCon.Dispose();
                }
            }
            return;
        }


        /// <summary>
        /// Returns one entry per day, null where no schedule applies. An unknown mode returns an
        /// empty list, and mode 1 returns at least one entry even when dayNumber is 0. A schedule
        /// already in the list gets STypeTrouve 4 and TrouveCompteurS set to the list index of its
        /// first occurrence, and its elements are not loaded again.
        /// </summary>
        public List<Schedule> chercheSemaineSQL(DateTime debutJournee, int levelID, int dayNumber, int mode)
        {
            SqlConnection sqlCon = null;
            List<Schedule> l1 = new List<Schedule>();
            try
            {
                // One read connection is opened here and passed by ref to every per-day lookup,
                // instead of opening one per day.
                sqlCon = new SqlConnection(myConnectionStringRead);

                if (sqlCon != null)
                {
                    sqlCon.Open();
                    switch (mode)
                    {
                        default:
                            break;

                        // Walks dayNumber consecutive calendar days starting at debutJournee and
                        // runs the full three-step lookup for each.
                        case 0: // par date

                            for (int n = 0; n < dayNumber; n++)
                            {
                                long ticksCurDate = debutJournee.Ticks;
                                // One day is 24 * 60 * 60 * 10,000,000 = 864,000,000,000 ticks;
                                // the L suffix makes the product long. For n = 2, curDate is
                                // debutJournee plus two days at the same time of day.
                                ticksCurDate += n * 24 * 60 * 60 * 10000000L; //a 00:00
                                DateTime curDate = new DateTime(ticksCurDate);

                                // DayOfWeek counts Sunday as 0 through Saturday as 6; this shifts
                                // it to Monday 0 through Sunday 6. Wednesday (3) becomes 2, which
                                // trouveScheduleSQL turns into SType 4.
                                int numeroJour = (int)curDate.DayOfWeek;
                                if (numeroJour == 0) { numeroJour = 6; }
                                else numeroJour--; // l'index commence a zero maintenant

                                Schedule sls = trouveScheduleSQL(ref sqlCon, curDate, numeroJour, levelID);

                                if (sls != null)
                                {
                                    int trouve = 0;
                                    // Linear scan over the entries added so far, skipping nulls,
                                    // matching on CompteurS.
                                    if (l1.Count > 0)
                                    {
                                        for (int nn = 0; nn < l1.Count; nn++)
                                        {
                                            if (l1[nn] != null)
                                            {
                                                if (sls.CompteurS == l1[nn].CompteurS)
                                                {
                                                    // Any STypeTrouve set by the lookup (1, 2 or 3) is
                                                    // replaced by 4. Here TrouveCompteurS is an index
                                                    // into l1, whereas in trouveScheduleSQL it holds a
                                                    // CompteurS.
                                                    sls.STypeTrouve = 4; // deja trouve       
                                                    sls.TrouveCompteurS = nn; // ou trouve
                                                    trouve = 1;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    if (trouve == 0)
                                    {
                                        // Elements are loaded only for a schedule's first
                                        // occurrence; later days refer back to it through
                                        // TrouveCompteurS.
                                        readAllSElementOfScheduleSQL(ref sqlCon, sls);
                                    }
                                    l1.Add(sls);
                                }
                                else l1.Add(null);
                            }
                            break;
                        // With date 1900-01-01 and day number -2, the lookup skips the weekday
                        // step and tries only the exact-date row (with its SDefaultSchedule
                        // redirect), then the latest SType 1 row dated on or before that date.
                        case 1: // schedule par defaut

                            DateTime curDate2 = new DateTime(1900, 1, 1);
                            Schedule defaultSchedule = trouveScheduleSQL(ref sqlCon, curDate2, -2, levelID);

                            if (defaultSchedule != null)
                            {
                                readAllSElementOfScheduleSQL(ref sqlCon, defaultSchedule);

                                l1.Add(defaultSchedule);

                                // Later days get copies marked 4 that point at index 0, so only
                                // the first entry has its elements loaded. dayNumber 3 gives
                                // [default, copy, copy].
                                if (dayNumber > 1)
                                {

                                    for (int nn = 1; nn < dayNumber; nn++)
                                    {
                                        Schedule sls2 = defaultSchedule.copySchedule();
                                        sls2.STypeTrouve = 4; // deja trouve       
                                        sls2.TrouveCompteurS = 0; // ou trouve                         
                                        l1.Add(sls2);
                                    }
                                }

                            }
                            else
                            {
                                // With no schedule found, the list gets max(1, dayNumber) nulls:
                                // dayNumber 0 still yields one null.
                                l1.Add(null);
                                for (int nn = 1; nn < dayNumber; nn++) { l1.Add(null); }
                            }
                            break;
                        // Mode 2 reads debutJournee as one of the dates 1900-02-01 to 1900-02-07,
                        // which map to indexes 0 to 6; any other date leaves the index at 0.
                        case 2: // schedule par dates

                            int numeroJour3 = 0;

                            if (debutJournee == new DateTime(1900, 2, 1)) { numeroJour3 = 0; }
                            if (debutJournee == new DateTime(1900, 2, 2)) { numeroJour3 = 1; }
                            if (debutJournee == new DateTime(1900, 2, 3)) { numeroJour3 = 2; }
                            if (debutJournee == new DateTime(1900, 2, 4)) { numeroJour3 = 3; }
                            if (debutJournee == new DateTime(1900, 2, 5)) { numeroJour3 = 4; }
                            if (debutJournee == new DateTime(1900, 2, 6)) { numeroJour3 = 5; }
                            if (debutJournee == new DateTime(1900, 2, 7)) { numeroJour3 = 6; }

                            for (int n = 0; n < dayNumber; n++)
                            {
                                // Wraps around the seven dates. Starting index 5 with dayNumber 4
                                // gives jj 5, 6, 0, 1, that is dates 1900-02-06, 1900-02-07,
                                // 1900-02-01 and 1900-02-02.
                                int jj = (numeroJour3 + n) % 7;

                                DateTime curDate3;
                                curDate3 = new DateTime(1900, 2, jj + 1);

                                // -2 skips the weekday step, so each date can match an exact-date
                                // row or fall back to an SType 1 row.
                                Schedule sls3 = trouveScheduleSQL(ref sqlCon, curDate3, -2, levelID);

                                if (sls3 != null)
                                {
                                    int trouve = 0;
                                    if (l1.Count > 0)
                                    {
                                        for (int nn = 0; nn < l1.Count; nn++)
                                        {
                                            if (l1[nn] != null)
                                            {
                                                if (sls3.CompteurS == l1[nn].CompteurS)
                                                {
                                                    sls3.STypeTrouve = 4; // deja trouve       
                                                    sls3.TrouveCompteurS = nn; // ou trouve
                                                    trouve = 1;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    if (trouve == 0)
                                    {
                                        readAllSElementOfScheduleSQL(ref sqlCon, sls3);
                                    }
                                    l1.Add(sls3);
                                }
                                else l1.Add(null);
                            }
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // The list keeps the entries added before the failure, so it can be shorter than
                // dayNumber.
                error = e.Message;
                AjouteDebugSQL("dans ChercheSemaine Error:" + error);
            }
            finally
            {
                if (sqlCon != null)
                {
                    if (sqlCon.State == System.Data.ConnectionState.Open) { sqlCon.Close(); }
                    sqlCon.Dispose();
                }
            }
            return (l1);
        }
        /// <summary>
        /// Sets the SDay of schedule id to the 1900-02 date that stands for today's weekday in the
        /// scheme chercheSemaineSQL mode 2 reads.
        /// </summary>
        public void modifieScheduleDemoSQL(int id)
        {
            SqlConnection sqlCon = null;
            try
            {
                sqlCon = new SqlConnection(myConnectionString);

                if (sqlCon != null)
                {
                    sqlCon.Open();

                    DateTime curDate = System.DateTime.Now;
                    int numeroJour = (int)curDate.DayOfWeek;
                    // Monday through Saturday keep 1 to 6 and Sunday becomes 7, so the day of
                    // month runs Monday 1 to Sunday 7. Run on a Wednesday, this gives 1900-02-03,
                    // which mode 2 maps to index 2.
                    if (numeroJour == 0) { numeroJour = 7; }
                    curDate = new DateTime(1900, 2, numeroJour, 0, 0, 0);

                    SqlCommand myCommand = new SqlCommand();

                    string sql = "UPDATE Schedules SET";
                    sql += " Schedules.[SDay]=@maDate";
                    sql += " WHERE ((Schedules.CompteurS)=" + id.ToString() + ");";
                    myCommand.CommandText = sql;

                    // The date goes in as a DateTime parameter, so the time is 00:00:00 and
                    // matches exact SDay comparisons against that date.
                    myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = curDate;
                    myCommand.Connection = sqlCon;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("modifieScheduleDemo:" + error);
            }
            finally
            {
                if (sqlCon != null)
                {
                    if (sqlCon.State == System.Data.ConnectionState.Open) { sqlCon.Close(); }
                    sqlCon.Dispose();
                }
            }
            return;
        }


        /// <summary>
        /// Returns the CompteurS of a schedule whose SDay equals date1 exactly and whose SLevel is
        /// levelID, or 0 if none is found or the query fails. With mustDelete it then removes that
        /// schedule through detruitScheduleSQL on a write connection.
        /// </summary>
        public int trouveSiScheduleExisteSQL(DateTime date1, int levelID, bool mustDelete)
        {
            int result = 0;
            SqlConnection sqlCon = null;
            try
            {
                sqlCon = new SqlConnection(myConnectionStringRead);

                if (sqlCon != null)
                {
                    sqlCon.Open();
                    string sql;
                    // TOP 1 without ORDER BY, so when several rows match, which one is returned is
                    // not fixed.
                    sql = "SELECT TOP 1 Schedules.* FROM Schedules WHERE (((Schedules.SDay)=@maDate) AND ((Schedules.SLevel)=" + levelID.ToString() + ") );";
                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Connection = sqlCon;
                    myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = date1;

                    SqlDataReader myReader = myCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        // create the dataset from read fields
                        Schedule s1 = readScheduleSQL(myReader);
                        // 0 doubles as "not found", so a schedule whose CompteurS is 0 cannot be
                        // told apart from none.
                        if (s1 != null)
                        {
                            result = s1.CompteurS;
                        }
                    }
                    myReader.Close();
                    myReader.Dispose();
                    // The read connection is closed and sqlCon is reassigned to a write
                    // connection, so the finally block disposes the new one.
                    if ((mustDelete == true) && (result != 0))
                    {
                        if (sqlCon.State == System.Data.ConnectionState.Open) { sqlCon.Close(); }
                        sqlCon.Dispose();
                        sqlCon = new SqlConnection(myConnectionString);
                        if (sqlCon != null)
                        {
                            sqlCon.Open();
                            detruitScheduleSQL(ref sqlCon, result, 0, 0);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // If the delete fails, result still holds the found id; only error shows that the
                // deletion did not happen.
                error = e.Message;
                AjouteDebugSQL("trouveSiScheduleExisteCE error=" + error.ToString());
            }
            finally
            {
                if (sqlCon != null)
                {
                    if (sqlCon.State == System.Data.ConnectionState.Open) { sqlCon.Close(); }
                    sqlCon.Dispose();
                }
            }
            return (result);
        }


        /// <summary>
        /// With mode 1, scheduleID is matched against CompteurS; with any other mode it is matched
        /// against SLevel and the first row returned is used. Elements are not loaded, and null
        /// means no match or a failure.
        /// </summary>
        public Schedule getScheduleSQL(int scheduleID, int mode)
        {
            Schedule reponse = null;
            SqlConnection sqlCon = null;
            try
            {
                sqlCon = new SqlConnection(myConnectionStringRead);

                if (sqlCon != null)
                {
                    sqlCon.Open();
                    string sql;

                    // TOP 1 without ORDER BY, so which schedule of that level is returned is not
                    // fixed.
                    sql = "SELECT TOP 1 Schedules.* FROM Schedules WHERE ((Schedules.SLevel)=" + scheduleID.ToString() + ");";
                    // This query has no TOP, but only the first row is read.
                    if (mode == 1) { sql = "SELECT Schedules.* FROM Schedules WHERE ((Schedules.CompteurS)=" + scheduleID.ToString() + ");"; }

                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Connection = sqlCon;

                    SqlDataReader myReader = myCommand.ExecuteReader();
                    if (myReader.Read()) { reponse = readScheduleSQL(myReader); }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("trouveSiScheduleExisteCE error=" + error.ToString());
            }
            finally
            {
                if (sqlCon != null)
                {
                    if (sqlCon.State == System.Data.ConnectionState.Open) { sqlCon.Close(); }
                    sqlCon.Dispose();
                }
            }
            return (reponse);
        }


        /// <summary>
        /// Returns every schedule of the level in ascending SDay order without loading elements: an
        /// empty list when none exist, and only the rows read so far if a failure happens.
        /// </summary>
        public List<Schedule> getAllSchedulesSQL(int scheduleLevel)
        {
            List<Schedule> scheduleList = new List<Schedule>();
            Schedule curSchedule = null;

            SqlConnection sqlCon = null;
            try
            {
                sqlCon = new SqlConnection(myConnectionStringRead);
                if (sqlCon != null)
                {
                    sqlCon.Open();

                    string sql = "SELECT Schedules.* FROM Schedules WHERE ((Schedules.SLevel)=" + scheduleLevel.ToString() + ") ORDER BY Schedules.SDay;";
                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Connection = sqlCon;

                    SqlDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        curSchedule = readScheduleSQL(myReader);
                        // Whatever readScheduleSQL returns is added as is, with no null check.
                        scheduleList.Add(curSchedule);
                    }

                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("trouveSiScheduleExisteCE error=" + error.ToString());
            }
            finally
            {
                if (sqlCon != null)
                {
                    if (sqlCon.State == System.Data.ConnectionState.Open) { sqlCon.Close(); }
                    sqlCon.Dispose();
                }
            }
            return (scheduleList);
        }

        /// <summary>
        /// Opens its own write connection and delegates to the ref overload, which catches and
        /// records its own errors, so this catch mostly sees failures to open. Elements are not
        /// loaded.
        /// </summary>
        public Schedule trouveScheduleSQL(DateTime curDate, int numeroJour, int levelID)
        {
            Schedule reponse = null;
            SqlConnection sqlCon = null;
            try
            {
                sqlCon = new SqlConnection(myConnectionString);
                if (sqlCon != null)
                {
                    sqlCon.Open();
                    reponse = trouveScheduleSQL(ref sqlCon, curDate, numeroJour, levelID);
                }
            }
            catch (Exception e)
            {
                AjouteDebugSQL("trouveScheduleSQ error: " + e.Message);
            }
            finally
            {
                if (sqlCon != null)
                {
                    if (sqlCon.State == System.Data.ConnectionState.Open) { sqlCon.Close(); }
                    sqlCon.Dispose();
                }
            }
            return (reponse);
        }

        /// <summary>
        /// Accepts only a schedule dated exactly curDate. A row that redirects through
        /// SDefaultSchedule gives null here instead of being followed, and a plain match has its
        /// elements loaded on the same connection.
        /// </summary>
        public Schedule trouveExactScheduleSQL(DateTime curDate, int numeroJour, int levelID)
        {

            Schedule reponse = null;
            SqlConnection sqlCon = null;
            try
            {
                sqlCon = new SqlConnection(myConnectionString);
                if (sqlCon != null)
                {
                    sqlCon.Open();

                    // ------- Sch par date (avec jour de repetition valable)

                    string sql;
                    sql = "SELECT TOP 1 Schedules.* FROM Schedules WHERE (((Schedules.SDay)=@maDate) AND ((Schedules.SLevel)=" + levelID.ToString() + ") ) ORDER BY Schedules.SDay DESC;";
                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Connection = sqlCon;
                    // Exact equality includes the time, so a curDate carrying a time of day will
                    // not match a row stored at midnight.
                    myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = curDate;

                    SqlDataReader myReader = myCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        // create the dataset from read fields
                        reponse = readScheduleSQL(myReader);
                    }
                    myReader.Close();
                    myReader.Dispose();
                    if (reponse != null)
                    {
                        // A nonzero SDefaultSchedule marks a date row that points to another
                        // schedule; that row is rejected.
                        if (reponse.SDefaultSchedule != 0)
                        {
                            reponse = null;
                        }
                        else
                        {
                            readAllSElementOfScheduleSQL(ref sqlCon, reponse);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("trouveExactScheduleSQL error=" + error.ToString());
            }
            finally
            {
                if (sqlCon != null)
                {
                    if (sqlCon.State == System.Data.ConnectionState.Open) { sqlCon.Close(); }
                    sqlCon.Dispose();
                }
            }
            return (reponse);
        }

        /// <summary>
        /// Resolves the schedule for curDate in three steps on a connection the caller opened and
        /// still owns: exact-date row (following SDefaultSchedule), then the latest weekday row,
        /// then the latest default row. Each reader is closed before the next command, so the
        /// shared connection stays usable.
        /// </summary>
        public Schedule trouveScheduleSQL(ref SqlConnection myConnection, DateTime curDate, int numeroJour, int levelID)
        {
            Schedule reponse = null;
            try
            {
                // ------- Sch par date (avec jour de repetition valable)
                if (reponse == null)
                {
                    string sql;
                    // Matches SDay exactly, time included; of several rows with that same SDay,
                    // which one is returned is not fixed.
                    sql = "SELECT TOP 1 Schedules.* FROM Schedules WHERE (((Schedules.SDay)=@maDate) AND ((Schedules.SLevel)=" + levelID.ToString() + ") ) ORDER BY Schedules.SDay DESC;";
                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = curDate;

                    SqlDataReader myReader = myCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        // create the dataset from read fields
                        reponse = readScheduleSQL(myReader);
                    }
                    myReader.Close();
                    myReader.Dispose();

                    // Volet default 
                    if ((reponse != null) && (reponse.SDefaultSchedule != 0))
                    {
                        int ccS = reponse.CompteurS;

                        sql = "SELECT Schedules.* FROM Schedules WHERE (((Schedules.CompteurS)=" + reponse.SDefaultSchedule.ToString() + "));";
                        myCommand = new SqlCommand(sql);
                        myCommand.Connection = myConnection;
                        myReader = myCommand.ExecuteReader();
                        if (myReader.Read())
                        {
                            // create the dataset from read fields
                            reponse = readScheduleSQL(myReader);
                            // readScheduleSQL's result is used here without a null check.
                            reponse.STypeTrouve = 1; // 1 pour schedule defaut par date
                            reponse.TrouveCompteurS = ccS; // le chiffre initial
                        }
                        else
                        {
                            // If the target schedule is missing, the message goes into error,
                            // reponse becomes null, and the search goes on to the weekday and
                            // default steps.
                            error = "DB ERROR (trouveScheduleCourant): cannot find schedule id:" + reponse.SDefaultSchedule.ToString();
                            reponse = null;
                        }
                        myReader.Close();
                        myReader.Dispose();
                    }
                }

                // ------- Sch par jour de la semaine
                if ((reponse == null) && (numeroJour != -2))
                {
                    // Weekday index 0 (Monday) gives SType 2, and 6 (Sunday) gives SType 8.
                    int dayType = 2 + numeroJour;

                    string sql;
                    // Takes the most recent schedule of that type that starts on or before
                    // curDate.
                    sql = "SELECT TOP 1 Schedules.* FROM Schedules WHERE (((Schedules.SDay)<=@maDate) AND ((Schedules.SType)=" + dayType.ToString() + ")  AND ((Schedules.SLevel)=" + levelID.ToString() + "))ORDER BY Schedules.SDay DESC;";
                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = curDate;

                    SqlDataReader myReader = myCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        // create the dataset from read fields
                        reponse = readScheduleSQL(myReader);
                        if (reponse != null)
                        {
                            reponse.STypeTrouve = 2; // 2 pour schedule par jours de la semaine                         
                            DateTime dd2 = new DateTime(1901, 1, 1);
                            // An SDValid equal to 1901-01-01 skips the check. Otherwise a row
                            // whose SDValid is before curDate is dropped, and older rows of the
                            // same type are not tried; the search goes on to the default step.
                            if ((reponse.SDValid != dd2) && (reponse.SDValid < curDate))
                            {
                                reponse = null; // la periode de jours de semaine n'est pas valable
                            }
                        }
                    }
                    myReader.Close();
                    myReader.Dispose();
                }

                // ------- Sch par defaut
                if (reponse == null)
                {
                    string sql;
                    // SType 1 rows are the default schedules; the most recent one starting on or
                    // before curDate is taken.
                    sql = "SELECT TOP 1 Schedules.* FROM Schedules WHERE (((Schedules.SDay)<=@maDate) AND ((Schedules.SType)=1)  AND ((Schedules.SLevel)=" + levelID.ToString() + "))ORDER BY Schedules.SDay DESC;";
                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = curDate;

                    SqlDataReader myReader = myCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        // create the dataset from read fields
                        reponse = readScheduleSQL(myReader);
                        if (reponse != null)
                        {
                            reponse.STypeTrouve = 3; // 3 pour schedule defaut
                            DateTime dd2 = new DateTime(1901, 1, 1);
                            // Same validity rule as the weekday step; if it fails here the method
                            // returns null.
                            if ((reponse.SDValid != dd2) && (reponse.SDValid < curDate))
                            {
                                reponse = null; // la periode de defaut n'est pas valable
                            }
                        }
                    }
                    myReader.Close();
                    myReader.Dispose();
                }


            }
            catch (Exception e)
            {
                // An exception ends the search and returns whatever reponse held then: if the
                // redirect query throws, the unresolved date row itself is returned.
                error = e.Message;
                AjouteDebugSQL("trouveScheduleCE error=" + error.ToString());
            }
            return (reponse);
        }



        //    ============================================================================
        //  Modify media item (encoded)
        //
        public void updateMediaItemsEncodedSQL(int compteur, int level)
        {
            // Sets the encoded column of the MediaItems row whose compteur matches, writing level
            // as quoted text. No matching row changes nothing, and failures are only logged, with
            // error left untouched.
            SqlConnection sqlCon = null;
            try
            {
                sqlCon = new SqlConnection(myConnectionString);

                if (sqlCon != null)
                {
                    sqlCon.Open();

                    SqlCommand myCommand = new SqlCommand("UPDATE MediaItems SET MediaItems.[encoded]='" + level.ToString() + "' WHERE ((MediaItems.[compteur])=" + compteur.ToString() + ");");

                    myCommand.Connection = sqlCon;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                AjouteDebugSQL("updateMediaItemsEncodedCE error: " + e.Message);
            }
            finally
            {
                if (sqlCon != null)
                {
                    if (sqlCon.State == System.Data.ConnectionState.Open) { sqlCon.Close(); }
                    sqlCon.Dispose();
                }
            }
            return;
        }
        public MediaItems getMediaItemSQL(ref SqlDataReader myReader)
        {
            MediaItems reponse = new MediaItems();

            // Reads by column position, so the caller's query must return MediaItems columns in
            // exactly this order, and the reader must already be on a row. A NULL keeps the
            // default of the new MediaItems, and a column of another type makes the typed getter
            // throw to the caller.
            if (!myReader.IsDBNull(0)) { reponse.compteur = myReader.GetInt32(0); }
            if (!myReader.IsDBNull(1)) { reponse.type = myReader.GetInt32(1); }
            if (!myReader.IsDBNull(2)) { reponse.level = myReader.GetInt32(2); }
            if (!myReader.IsDBNull(3)) { reponse.name = myReader.GetString(3); }
            if (!myReader.IsDBNull(4)) { reponse.dirType = myReader.GetInt32(4); }
            if (!myReader.IsDBNull(5)) { reponse.title = myReader.GetString(5); }
            if (!myReader.IsDBNull(6)) { reponse.description = myReader.GetString(6); }
            if (!myReader.IsDBNull(7)) { reponse.subtype = myReader.GetString(7); }
            if (!myReader.IsDBNull(8)) { reponse.sizex = myReader.GetInt32(8); }
            if (!myReader.IsDBNull(9)) { reponse.sizey = myReader.GetInt32(9); }
            if (!myReader.IsDBNull(10)) { reponse.lastModified = myReader.GetDateTime(10); }
            if (!myReader.IsDBNull(11)) { reponse.company_ID = myReader.GetInt32(11); }
            // Position 12 is never read, so whatever that column holds is not copied into the
            // object.
            if (!myReader.IsDBNull(13)) { reponse.duration = myReader.GetInt32(13); }
            if (!myReader.IsDBNull(14)) { reponse.paramSEI = myReader.GetString(14); }
            if (!myReader.IsDBNull(15)) { reponse.condSEI = myReader.GetString(15); }
            if (!myReader.IsDBNull(16)) { reponse.descriptionRTF = myReader.GetString(16); }
            if (!myReader.IsDBNull(17)) { reponse._typeIDRens = myReader.GetInt32(17); }
            if (!myReader.IsDBNull(18)) { reponse.realName = myReader.GetString(18); }
            if (!myReader.IsDBNull(19)) { reponse.created = myReader.GetDateTime(19); }
            if (!myReader.IsDBNull(20)) { reponse.encoded = myReader.GetInt32(20); }
            if (!myReader.IsDBNull(21)) { reponse.masterLevel = myReader.GetInt32(21); }
            if (!myReader.IsDBNull(22)) { reponse.Param6 = myReader.GetString(22); }
            if (!myReader.IsDBNull(23)) { reponse.canvaId = myReader.GetString(23); }
            if (!myReader.IsDBNull(24)) { reponse.createdBy = myReader.GetString(24); }
            if (!myReader.IsDBNull(25)) { reponse.lastModifiedBy = myReader.GetString(25); }
            if (!myReader.IsDBNull(26)) { reponse.nameForSearch = myReader.GetString(26); }

            // Set after every assignment above, so the returned object has change false whatever
            // those assignments did.
            reponse.change = false;


            return (reponse);
        }

    }



}
