/*
 * Saves and reads data in SQL Server through ADO.NET. It applies a batch of schedule, element and
 * item saves and deletions. It resets the database only when Companies holds at least two rows,
 * and it runs multi-query id searches that are combined with AND or OR and carry per-query sort
 * values. It also manages rows of the jobs and JournalModif tables. Apart from
 * DoSearchCompleterSQL, which reuses its caller's connection, each method opens, closes and
 * disposes its own SqlConnection; most catch and log failures through AjouteDebugSQL, returning
 * null, 0 or false. signaleChangementPourMediaItemSQL returns the counter that
 * finChangementPourMediaItemSQL later closes.
 */
using System.Collections.Generic;
using System;
using System.Data;
using System.Data.SqlClient;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Effectue toutes modifications en base SQL
        /// </summary>
        public void effectueModifsSQL(valiseAModif vAM, int idUser)
        {
            // The closing "fin" entry is logged after the finally block even when an error was
            // caught, so seeing both entries does not mean the batch succeeded.
            AjouteDebugSQL("effectueModifs");
            SqlConnection myConnection = null;
            int i, j, k;
            try
            {
                // One connection serves every step of the batch and is passed by ref to each
                // helper. An exception in any step skips every later step, and steps already run
                // are not undone here.
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    List<Schedule> l;
                    List<SElement> l2;
                    List<SEItem> l3;

                    // Schedules come first: each is saved, then its elements, then each element's
                    // items, so a parent is written before the children that receive its id.
                    l = vAM.sl;
                    if ((l != null) && (l.Count > 0))
                    {
                        for (i = 0; i < l.Count; i++)
                        {
                            Schedule schedule = l[i];
                            if (schedule != null)
                            {
                                // schedule is passed by ref and its CompteurS is read only after
                                // this call, so whatever value the call leaves there is the parent
                                // id its elements are saved under.
                                updateScheduleOuCreeSQL(ref myConnection, ref schedule, idUser);
                                if ((schedule.sel != null) && (schedule.sel.Count > 0))
                                {
                                    for (j = 0; j < schedule.sel.Count; j++)
                                    {
                                        SElement se = schedule.sel[j];
                                        // As with schedules, se is passed by ref and CompteurSE is
                                        // read only after the save, so the items get the id the
                                        // call leaves on the element.
                                        updateSElementOuCreeSQL(ref myConnection, ref se, schedule.CompteurS, idUser);
                                        if ((se._seil != null) && (se._seil.Count > 0))
                                        {
                                            for (k = 0; k < se._seil.Count; k++)
                                            {
                                                SEItem sei = se._seil[k];
                                                // Items whose lie flag is true are not written in
                                                // any of the three item passes.
                                                if (sei.lie == false)
                                                {
                                                    updateSEItemOuCreeSQL(ref myConnection, ref sei, se.CompteurSE, idUser);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Second pass: elements given on their own, saved under their existing
                    // ScheduleID rather than under a schedule from the first pass.
                    l2 = vAM.se;
                    if ((l2 != null) && (l2.Count > 0))
                    {
                        for (i = 0; i < l2.Count; i++)
                        {
                            SElement se = l2[i];

                            updateSElementOuCreeSQL(ref myConnection, ref se, se.ScheduleID, idUser);
                            if ((se._seil != null) && (se._seil.Count > 0))
                            {
                                for (k = 0; k < se._seil.Count; k++)
                                {
                                    SEItem sei = se._seil[k];
                                    if (sei.lie == false)
                                    {
                                        updateSEItemOuCreeSQL(ref myConnection, ref sei, se.CompteurSE, idUser);
                                    }
                                }
                            }
                            // The owning schedule's last-modified time is set to now once per
                            // element in this pass, so a schedule with three changed elements is
                            // stamped three times.
                            updateScheduleLastModifiedSQL(ref myConnection, se.ScheduleID, DateTime.Now);
                        }
                    }
                    // Third pass: items given on their own, each saved under its own SEID.
                    l3 = vAM.sei;
                    if ((l3 != null) && (l3.Count > 0))
                    {
                        for (i = 0; i < l3.Count; i++)
                        {
                            SEItem sei = l3[i];
                            if (sei.lie == false)
                            {

                                updateSEItemOuCreeSQL(ref myConnection, ref sei, sei.SEID, idUser);
                            }
                        }
                    }
                    // Deletions run only after all saves, in the order elements, items, schedules.
                    if ((vAM.SElementAVirer != null) && (vAM.SElementAVirer.Count > 0))
                    {
                        for (i = 0; i < vAM.SElementAVirer.Count; i++)
                        {
                            detruitSElementSQL(ref myConnection, vAM.SElementAVirer[i], idUser);
                        }
                    }
                    if ((vAM.SEItemAVirer != null) && (vAM.SEItemAVirer.Count > 0))
                    {
                        for (i = 0; i < vAM.SEItemAVirer.Count; i++)
                        {
                            detruitSEItemSQL(ref myConnection, vAM.SEItemAVirer[i], idUser);
                        }
                    }
                    if ((vAM.ScheduleAVirer != null) && (vAM.ScheduleAVirer.Count > 0))
                    {
                        for (i = 0; i < vAM.ScheduleAVirer.Count; i++)
                        {
                            // The fourth argument is 0 here, as in the single-schedule overload
                            // below.
                            detruitScheduleSQL(ref myConnection, vAM.ScheduleAVirer[i], idUser, 0);
                        }
                    }
                }
            }
            catch (System.Exception e0)
            {
                // The message is kept in the error field and logged; the caller gets no exception
                // and no success flag.
                error = e0.Message;
                AjouteDebugSQL("effectueModifsCE: error:" + error);
            }
            finally
            {
                // Closing is guarded by State because Open or a later step may have thrown,
                // leaving a connection object that is not open.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            AjouteDebugSQL("effectueModifs fin");
        }
        /// <summary>
        /// Détruit le schedule en parametre
        /// </summary>
        public void detruitScheduleSQL(int scheduleID, int idUser)
        {
            SqlConnection myConnection = null;
            try
            {
                // Opens a dedicated connection and delegates to the ref overload with 0 as its
                // last argument, so callers without a connection can delete one schedule; errors
                // are stored in error and logged.
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    detruitScheduleSQL(ref myConnection, scheduleID, idUser, 0);
                }
            }
            catch (System.Exception e0)
            {
                error = e0.Message;
                AjouteDebugSQL("detruitScheduleSQL: error:" + error);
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
            AjouteDebugSQL("detruitScheduleSQL fin");
        }
        /// <summary>
        /// delete database sql
        /// </summary>
        /// <param name="myCompanyID">numID du user a ajouter/garder dans base</param>
        public bool deleteDatabaseSQL(int myCompanyID)
        {
            SqlConnection myConnection = null;
            // cpt counts the rows of Companies; it stays 0 when the connection or the query fails,
            // which makes the method return false.
            int cpt = 0;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    SqlCommand myCommand = new SqlCommand("SELECT * FROM Companies;");
                    myCommand.Connection = myConnection;
                    // CommandBehavior.CloseConnection ties the connection to the reader, so
                    // closing the reader also closes the connection and the finally block only has
                    // to dispose it.
                    SqlDataReader myReader = myCommand.ExecuteReader(CommandBehavior.CloseConnection);
                    while (myReader.Read())
                    {
                        cpt++;
                    }
                    myReader.Close();
                    myReader.Dispose();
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
            // With 0 or 1 company nothing is reset and false is returned; with 2 or more,
            // resetDatabaseSQL runs with myCompanyID and true is returned. The reset runs outside
            // the try, so an exception from it reaches the caller.
            if (cpt < 2)
            {
                return (false);
            }
            resetDatabaseSQL(myCompanyID);
            return (true);
        }
        /// <summary>
        /// Fills column colonne of one search result with the value of field numeroChamp for the
        /// result's id, read from RensNum, RensString, RensMemo or RensDate depending on
        /// search.type. It has no try block, so errors reach the caller. Types outside these four
        /// return the result unchanged.
        /// </summary>
        public RechercheElementRes DoSearchCompleterSQL(ref SqlConnection myConnection, RechercheElementRes source, RechercheElementInfoT search, int colonne)
        {
            RechercheElementRes res = source;
            string myQuery = "";
            switch (search.type)
            {
                case RechercheElementTypes.Recherche_Numerique:
                    myQuery = "SELECT RensNum.[val] FROM RensNum";
                    myQuery = myQuery + " WHERE (((RensNum.[numeroChamp])=" + search.numeroChamp.ToString();
                    // The ids are concatenated into the text; for numeroChamp 5 and id 42 the
                    // query ends WHERE (((RensNum.[numeroChamp])=5) AND ((RensNum.[numId])=42)).
                    myQuery = myQuery + ") AND ((RensNum.[numId])=" + source.id.ToString() + "))";
                    break;
                case RechercheElementTypes.Recherche_Chaine:
                    myQuery = "SELECT RensString.[datas] FROM RensString";
                    myQuery = myQuery + " WHERE (((RensString.[numeroChamp])=" + search.numeroChamp.ToString();
                    myQuery = myQuery + ") AND ((RensString.[numId])=" + source.id.ToString() + "))";
                    break;
                case RechercheElementTypes.Recherche_Memo:
                    myQuery = "SELECT RensMemo.[val] FROM RensMemo";
                    myQuery = myQuery + " WHERE (((RensMemo.[numeroChamp])=" + search.numeroChamp.ToString();
                    myQuery = myQuery + ") AND ((RensMemo.[numId])=" + source.id.ToString() + "))";
                    break;
                case RechercheElementTypes.Recherche_Date:
                    myQuery = "SELECT RensDate.[val] FROM RensDate";
                    myQuery = myQuery + " WHERE (((RensDate.[numeroChamp])=" + search.numeroChamp.ToString();
                    myQuery = myQuery + ") AND ((RensDate.[numId])=" + source.id.ToString() + "))";
                    break;
                default:
                    return (res);
            }
            SqlCommand myCommand = new SqlCommand(myQuery);
            myCommand.Connection = myConnection;
            // Only the first row is read. With no row the column is left as it was; with a NULL
            // value it receives an entry holding only the id.
            SqlDataReader myReader = myCommand.ExecuteReader();
            if (myReader.Read())
            {
                RechercheElementResColumn aj = new RechercheElementResColumn();
                aj.id = res.id;
                switch (search.type)
                {
                    case RechercheElementTypes.Recherche_Numerique:
                        if (myReader.IsDBNull(0) == false)
                        {
                            aj.valNum = myReader.GetInt32(0);
                        }
                        break;
                    case RechercheElementTypes.Recherche_Chaine:
                    // Memo values share valString with plain strings.
                    case RechercheElementTypes.Recherche_Memo:
                        if (myReader.IsDBNull(0) == false)
                        {
                            aj.valString = myReader.GetString(0);
                        }
                        break;
                    case RechercheElementTypes.Recherche_Date:
                        if (myReader.IsDBNull(0) == false)
                        {
                            aj.valDate = myReader.GetDateTime(0);
                        }
                        break;
                    default:
                        break;
                }
                // columns must already be long enough for colonne; DoSearchSQL sizes every
                // result's array to the query count and passes the query index, so the index
                // always fits there.
                res.columns[colonne] = aj;
            }
            // The reader is closed before returning because the caller goes on to run further
            // commands on the same connection.
            myReader.Close();
            myReader.Dispose();
            return (res);
        }
        /// <summary>
        /// do search sql
        /// </summary>
        public List<RechercheElementRes> DoSearchSQL(List<RechercheElementInfoT> myQueryL)
        {
            // res holds the running id set while queries are combined; null means nothing has been
            // collected yet, or an AND query found nothing.
            List<int> res = null;
            RechercheElementRes tres;
            // columnValLoc maps each id to its result object, which collects, by query position,
            // the sort value each query with nonzero sort returned for that id.
            Dictionary<int, RechercheElementRes> columnValLoc = new Dictionary<int, RechercheElementRes>();
            List<RechercheElementRes> resTot = null;
            SqlConnection myConnection = null;
            try
            {
                // Searches read through myConnectionStringRead, not the connection string used for
                // writes.
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    {
                        SqlCommand myCommand;
                        List<int> resLoc;
                        SqlDataReader myReader;
                        for (int i = 0; i < myQueryL.Count; i++)
                        {
                            // Queries with empty text are skipped here and take no part in the
                            // AND/OR combination; if their sort and type are nonzero they are
                            // filled per result later by DoSearchCompleterSQL.
                            if (myQueryL[i].myQuery != "")
                            {
                                myCommand = new SqlCommand(myQueryL[i].myQuery);
                                myCommand.Connection = myConnection;
                                // Each query must return the id in column 0 and, when its sort is
                                // nonzero, the value to sort on in column 1, with a type matching
                                // the query's type.
                                myReader = myCommand.ExecuteReader();
                                // resLoc collects this query's ids in the order the rows arrive.
                                resLoc = new List<int>();
                                while (myReader.Read())
                                {
                                    bool ok = false;
                                    int thisId = 0;
                                    // Rows with a NULL id are ignored entirely, including any sort
                                    // value they carry.
                                    if (myReader.IsDBNull(0) == false)
                                    {
                                        thisId = myReader.GetInt32(0);
                                        resLoc.Add(thisId);
                                        ok = true;
                                    }
                                    if ((ok == true) && (myQueryL[i].sort != 0))
                                    {
                                        // The type is compared as an int against the enum values;
                                        // an unknown type still creates a column entry holding
                                        // only the id.
                                        int Checker = (int)myQueryL[i].type;
                                        tres = new RechercheElementRes();
                                        tres.id = thisId;
                                        RechercheElementResColumn aj = new RechercheElementResColumn();
                                        aj.id = tres.id;
                                        switch (Checker)
                                        {
                                            case (int)RechercheElementTypes.Recherche_Numerique:
                                                if (myReader.IsDBNull(1) == false)
                                                {
                                                    aj.valNum = myReader.GetInt32(1);
                                                }
                                                break;
                                            case (int)RechercheElementTypes.Recherche_Chaine:
                                            case (int)RechercheElementTypes.Recherche_Memo:
                                                if (myReader.IsDBNull(1) == false)
                                                {
                                                    aj.valString = myReader.GetString(1);
                                                }
                                                break;
                                            case (int)RechercheElementTypes.Recherche_Date:
                                                if (myReader.IsDBNull(1) == false)
                                                {
                                                    aj.valDate = myReader.GetDateTime(1);
                                                }
                                                break;
                                            default:
                                                break;
                                        }
                                        // An id met again, in this query or a later one, reuses
                                        // its entry and sets column i. A new id gets an array
                                        // sized to the query count, so every query index fits.
                                        if (columnValLoc.ContainsKey(thisId) == true)
                                        {
                                            columnValLoc[thisId].columns[i] = aj;
                                        }
                                        else
                                        {
                                            tres.columns = new RechercheElementResColumn[myQueryL.Count];
                                            tres.id = thisId;
                                            tres.columns[i] = aj;
                                            columnValLoc.Add(thisId, tres);
                                        }
                                    }
                                }
                                myReader.Close();
                                myReader.Dispose();
                                // andOr 0 means AND. An empty result ends the search with no
                                // matches. Otherwise the first set collected seeds res, and later
                                // ones keep only ids present in both: {1,2,3} AND {2,3,4} leaves
                                // {2,3}.
                                if (myQueryL[i].andOr == 0)
                                {
                                    if (resLoc.Count == 0)
                                    {
                                        res = null;
                                        // This break leaves the loop over queries, so the
                                        // remaining queries are not run and the method returns
                                        // null.
                                        break;
                                    }
                                    if (res == null)
                                    {
                                        res = new List<int>();
                                        res.AddRange(resLoc);
                                    }
                                    else
                                    {
                                        res.RemoveAll(elem => resLoc.Contains(elem) == false);
                                    }
                                }
                                else
                                {
                                    // Any nonzero andOr means OR: ids not already present are
                                    // appended, so {2,3} OR {3,5} gives {2,3,5}. Queries combine
                                    // strictly left to right with no precedence, so A AND B OR C
                                    // means (A AND B) OR C.
                                    if (resLoc.Count > 0)
                                    {
                                        if (res == null)
                                        {
                                            res = new List<int>();
                                            res.AddRange(resLoc);
                                        }
                                        else
                                        {
                                            List<int> aAjouter = resLoc.FindAll(elem => res.Contains(elem) == false);
                                            for (int j = 0; j < aAjouter.Count; j++)
                                            {
                                                res.Add(aAjouter[j]);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Results keep the order of res: ids from the query that seeded it first, then
                    // ids appended by later OR queries.
                    if ((res != null) && (res.Count > 0))
                    {
                        resTot = new List<RechercheElementRes>();
                        for (int j = 0; j < res.Count; j++)
                        {
                            if (columnValLoc.ContainsKey(res[j]))
                            {
                                resTot.Add(columnValLoc[res[j]]);
                            }
                            else
                            {
                                // Ids that came only from queries without sort get a result with
                                // an empty columns array.
                                tres = new RechercheElementRes();
                                tres.id = res[j];
                                tres.columns = new RechercheElementResColumn[myQueryL.Count];
                                resTot.Add(tres);
                            }
                        }
                        // This pass handles sort-only entries: empty query text with nonzero sort
                        // and type, filled for every result by a direct lookup. resTot already
                        // exists here, so an exception in this pass returns the partly filled
                        // list.
                        for (int i = 0; i < myQueryL.Count; i++)
                        {
                            if ((myQueryL[i].myQuery == "") && (myQueryL[i].sort != 0) && ((int)myQueryL[i].type != 0))
                            {
                                for (int j = 0; j < resTot.Count; j++)
                                {
                                    // Passing i puts the looked-up value in the same column
                                    // position its query occupies.
                                    resTot[j] = DoSearchCompleterSQL(ref myConnection, resTot[j], myQueryL[i], i);
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception e0)
            {
                error = e0.Message;
                AjouteDebugSQL("DoSearchCE: error:" + error);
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

            // null when no query had text, when an AND query matched nothing, when the combined
            // set is empty, or when an error came before resTot was created.
            return (resTot);
        }
        /// <summary>
        /// Runs one caller-supplied query and returns the non-NULL integers of its first column.
        /// The list is created on the first id, so the result is never empty: it is null for a null
        /// or empty query, for no such values, or for an error before the first id.
        /// </summary>
        public List<int> DoSearchQuerySQL(string myQuery)
        {
            List<int> resLoc = null;
            if ((myQuery == null) || (myQuery == ""))
            {
                return (null);
            }
            SqlConnection myConnection = null;
            try
            {

                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        int thisId = 0;
                        if (myReader.IsDBNull(0) == false)
                        {
                            thisId = myReader.GetInt32(0);
                            if (resLoc == null)
                            {
                                resLoc = new List<int>();
                            }
                            resLoc.Add(thisId);
                        }
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (System.Exception e0)
            {
                error = e0.Message;
                // Only the message is logged here, without a method prefix.
                AjouteDebugSQL(error);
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
            return (resLoc);
        }
        /// <summary>
        /// Deletes every Jobs row with this numID, whatever its type or state; failures are only
        /// logged.
        /// </summary>
        public void deleteJobSQL(int numID)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string myQuery = "";
                    myQuery = "DELETE FROM Jobs WHERE numID=" + numID.ToString() + ";";
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (System.Exception e0)
            {
                AjouteDebugSQL("deleteJobSQL error:" + e0.Message);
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
        }
        /// <summary>
        /// Queues a job for numID unless an undone one is already there. typeJob 0 is stored as 1.
        /// mustVLC goes into column v2, dirPictures into v3, filename into s1 and serverFileName
        /// into s2. doneJob starts at 0 and creationDate is now.
        /// </summary>
        public void createNewJobSQL(int numID, string filename, int mustVLC, string serverFileName, int dirPictures, int typeJob = 0)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string myQuery = "";
                    bool doInsert = true;

                    // The duplicate check looks only for rows with typeJob 1 and doneJob 0,
                    // whatever typeJob is passed, so a job of another type is inserted even if an
                    // undone one exists for this numID.
                    myQuery = "SELECT jobs.[numID] FROM jobs";
                    myQuery = myQuery + " WHERE ( ((jobs.[typeJob])=1) AND ((jobs.[doneJob])=0) AND ((jobs.[numID])=" + numID.ToString() + ") );";
                    AjouteDebugSQL("createNewJob myQuery: " + myQuery);
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    System.Data.Common.DbDataReader myReader = myCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        AjouteDebugSQL("createNewJob: Job is allready there for this ID!");
                        doInsert = false;
                    }
                    // The reader is closed before the insert because the same connection runs the
                    // next command.
                    myReader.Close();
                    myReader.Dispose();
                    AjouteDebugSQL("createNewJob doit: " + doInsert.ToString());
                    if (doInsert == true)
                    {
                        myQuery = "INSERT INTO jobs([typeJob],[doneJob],[numID],[v2],[v3],[creationDate],[s1],[s2]) VALUES (";
                        if (typeJob != 0)
                        {
                            // Integer values are written as quoted literals such as '1', which SQL
                            // Server converts to the column type.
                            myQuery = myQuery + "'" + typeJob.ToString() + "',";
                        }
                        else
                        {
                            myQuery = myQuery + "'" + ((int)1).ToString() + "',";
                        }
                        myQuery = myQuery + "'" + ((int)0).ToString() + "',";
                        myQuery = myQuery + "'" + numID.ToString() + "',";
                        myQuery = myQuery + "'" + mustVLC.ToString() + "',";
                        myQuery = myQuery + "'" + dirPictures.ToString() + "',";
                        myQuery = myQuery + "@maDate,";
                        myQuery = myQuery + "@s1,";
                        myQuery = myQuery + "@s2);";
                        AjouteDebugSQL(myQuery);
                        myCommand = new SqlCommand(myQuery);
                        // The date and both file names go through typed parameters, and the
                        // strings are declared NVarChar of length 255.
                        myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;
                        myCommand.Parameters.Add("@s1", SqlDbType.NVarChar, 255).Value = filename;
                        // A null or empty serverFileName is stored as an empty string, not NULL.
                        if ((serverFileName == null) || (serverFileName == ""))
                        {
                            myCommand.Parameters.Add("@s2", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            myCommand.Parameters.Add("@s2", SqlDbType.NVarChar, 255).Value = serverFileName;
                        }
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                    }
                }
            }
            catch (System.Exception e0)
            {
                AjouteDebugSQL("createNewJob error:" + e0.Message);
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
        }
        /// <summary>
        /// Reads every row of jobs into encodeJob objects by column position 0 to 23, so it depends
        /// on the table's columns being in this order; a NULL column leaves its field at its
        /// default. Returns null when the table is empty or the query fails before the first row.
        /// </summary>
        public List<encodeJob> chercheEncodeJobsSQL()
        {
            List<encodeJob> res = null;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string myQuery = "SELECT * FROM jobs;";
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        if (res == null)
                        {
                            res = new List<encodeJob>();
                        }
                        encodeJob ne = new encodeJob();
                        if (myReader.IsDBNull(0) == false)
                        {
                            ne._compteur = myReader.GetInt32(0);
                        }
                        if (myReader.IsDBNull(1) == false)
                        {
                            ne._typeJob = myReader.GetInt32(1);
                        }
                        if (myReader.IsDBNull(2) == false)
                        {
                            ne._doneJob = myReader.GetInt32(2);
                        }
                        if (myReader.IsDBNull(3) == false)
                        {
                            ne._errorJob = myReader.GetString(3);
                        }
                        if (myReader.IsDBNull(4) == false)
                        {
                            ne._numID = myReader.GetInt32(4);
                        }
                        if (myReader.IsDBNull(5) == false)
                        {
                            ne.creationDate = myReader.GetDateTime(5);
                        }
                        if (myReader.IsDBNull(6) == false)
                        {
                            ne.effectiveDate = myReader.GetDateTime(6);
                        }
                        if (myReader.IsDBNull(7) == false)
                        {
                            ne.s1 = myReader.GetString(7);
                        }
                        if (myReader.IsDBNull(8) == false)
                        {
                            ne.s2 = myReader.GetString(8);
                        }
                        if (myReader.IsDBNull(9) == false)
                        {
                            ne.s3 = myReader.GetString(9);
                        }
                        if (myReader.IsDBNull(10) == false)
                        {
                            ne.s4 = myReader.GetString(10);
                        }
                        if (myReader.IsDBNull(11) == false)
                        {
                            ne.s5 = myReader.GetString(11);
                        }
                        if (myReader.IsDBNull(12) == false)
                        {
                            ne.s6 = myReader.GetString(12);
                        }
                        if (myReader.IsDBNull(13) == false)
                        {
                            ne.s7 = myReader.GetString(13);
                        }
                        if (myReader.IsDBNull(14) == false)
                        {
                            ne.s8 = myReader.GetString(14);
                        }
                        if (myReader.IsDBNull(15) == false)
                        {
                            ne.v1 = myReader.GetInt32(15);
                        }
                        if (myReader.IsDBNull(16) == false)
                        {
                            ne.v2 = myReader.GetInt32(16);
                        }
                        if (myReader.IsDBNull(17) == false)
                        {
                            ne.v3 = myReader.GetInt32(17);
                        }
                        if (myReader.IsDBNull(18) == false)
                        {
                            ne.v4 = myReader.GetInt32(18);
                        }
                        if (myReader.IsDBNull(19) == false)
                        {
                            ne.v5 = myReader.GetInt32(19);
                        }
                        if (myReader.IsDBNull(20) == false)
                        {
                            ne.v6 = myReader.GetInt32(20);
                        }
                        if (myReader.IsDBNull(21) == false)
                        {
                            ne.v7 = myReader.GetInt32(21);
                        }
                        if (myReader.IsDBNull(22) == false)
                        {
                            ne.v8 = myReader.GetInt32(22);
                        }
                        if (myReader.IsDBNull(23) == false)
                        {
                            ne._user = myReader.GetString(23);
                        }
                        res.Add(ne);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (System.Exception e0)
            {
                // An error after some rows leaves res holding the rows read so far, and that
                // partial list is returned.
                AjouteDebugSQL("chercheEncodeJobs error: " + e0.Message);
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
            return (res);
        }
        /// <summary>
        /// Opens a JournalModif entry for numID with done 0 and lockDate now, and returns its
        /// identity value so finChangementPourMediaItemSQL can close the same row. Returns 0 when
        /// anything fails.
        /// </summary>
        public int signaleChangementPourMediaItemSQL(int IDMachine, int numID, int type, string user)
        {
            int compteurJournalModif = 0;
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string myQuery = "";
                    myQuery = "INSERT INTO JournalModif([IDMachine],[type],[numID],[lockDate],[done],[user]) VALUES (";
                    myQuery = myQuery + "'" + IDMachine.ToString() + "',";
                    myQuery = myQuery + "'" + type.ToString() + "',";
                    myQuery = myQuery + "'" + numID.ToString() + "',";
                    myQuery = myQuery + "@maDate,";
                    myQuery = myQuery + "'0',";
                    myQuery = myQuery + "@user);";

                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;
                    // A null user is stored as an empty string.
                    if (user == null)
                    {
                        myCommand.Parameters.Add("@user", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        myCommand.Parameters.Add("@user", SqlDbType.NVarChar, 255).Value = user;
                    }
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    // @@Identity is read on the same connection right after the insert; it gives
                    // the last identity value made on that connection in any scope.
                    myQuery = "Select @@Identity";
                    myCommand.CommandText = myQuery;
                    // Convert.ToInt32 turns the numeric value that @@Identity returns into the int
                    // counter.
                    compteurJournalModif = Convert.ToInt32(myCommand.ExecuteScalar());
                    myCommand.Dispose();
                }
            }
            catch (System.Exception e0)
            {
                AjouteDebugSQL(fromWho + " signaleChangementPourMediaItem error: " + e0.Message);
                // The parameter detail line is logged only when user is not null.
                if (user != null)
                {
                    AjouteDebugSQL("IDMachine=" + IDMachine.ToString() + " numID=" + numID.ToString() + " type=" + type.ToString() + " user=" + user);
                }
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
            return (compteurJournalModif);
        }
        /// <summary>
        /// Deletes every JournalModif row for this numID and type, whether open or closed.
        /// </summary>
        public void cleanJournalModifSQL(int numID, int type)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string myQuery = "";
                    myQuery = "DELETE FROM JournalModif WHERE (((JournalModif.numID)=" + numID.ToString() + ") AND ((JournalModif.type)=" + type.ToString() + "));";

                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (System.Exception e0)
            {
                AjouteDebugSQL("cleanJournalModif error: " + e0.Message);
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
        }
        /// <summary>
        /// Closes a change entry. A counter of 0, as returned when
        /// signaleChangementPourMediaItemSQL failed, inserts a complete row with lockDate and
        /// unlockDate both now and the given done, without user. A nonzero counter updates only
        /// unlockDate and done of that compteur row, leaving IDMachine, numID, type and user
        /// unused.
        /// </summary>
        public void finChangementPourMediaItemSQL(int compteurJournalModif, int done, int IDMachine, int numID, int type, string user)
        {
            SqlConnection myConnection = null;
            string myQuery = "";

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    SqlCommand myCommand;
                    if (compteurJournalModif == 0)
                    {
                        myQuery = "INSERT INTO JournalModif([IDMachine],[type],[numID],[lockDate],[unlockDate],[done]) VALUES (";
                        myQuery = myQuery + "'" + IDMachine.ToString() + "',";
                        myQuery = myQuery + "'" + type.ToString() + "',";
                        myQuery = myQuery + "'" + numID.ToString() + "',";
                        myQuery = myQuery + "@maDate,";
                        myQuery = myQuery + "@maDate1,";
                        myQuery = myQuery + "'" + done.ToString() + "');";

                        myCommand = new SqlCommand(myQuery);
                        // The two timestamps come from separate DateTime.Now calls, so they can
                        // differ slightly.
                        myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;
                        myCommand.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = DateTime.Now;
                    }
                    else
                    {
                        myQuery = "UPDATE JournalModif SET";
                        myQuery = myQuery + " JournalModif.[unlockDate]=@maDate1,JournalModif.[done]='" + done.ToString() + "'";
                        myQuery = myQuery + " WHERE ((JournalModif.compteur)=" + compteurJournalModif.ToString() + ");";

                        myCommand = new SqlCommand(myQuery);
                        myCommand.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = DateTime.Now;
                    }
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (System.Exception e0)
            {
                // myQuery is declared outside the try, so the exact text that failed can be logged
                // alongside the message.
                AjouteDebugSQL("finChangementPourMediaItem myQuery: " + myQuery);
                AjouteDebugSQL("finChangementPourMediaItem error: " + e0.Message);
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
        }
    }
}
