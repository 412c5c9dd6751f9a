/*
 * Reads and writes three SQL Server tables: Serveurs rows holding company and key data, the
 * ScheduleLevels tree, and ScheduleGroups lookups. Most public methods open their own
 * SqlConnection, using myConnectionStringRead for plain reads and myConnectionString for writes,
 * and close and dispose it in a finally block. Exceptions are caught, their message is stored in
 * the shared error field and sent to TVT.AjouteDebug, and the caller gets whatever result had been
 * built so far (0, a partial or empty list, or null). Deleting a level walks its child levels
 * depth-first on one shared connection, removing each level's Schedules rows through
 * detruitScheduleSQL before deleting the level row itself. Updates that receive a non-zero user id
 * then write a logs entry through logsInsertSQL on the same still-open connection.
 */
using System;
using System.Web;
using System.Web.Caching;
using System.Web.UI;
using System.Collections.Generic;
using Microsoft.Win32;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.GZip;
using System.Data;
using System.Data.SqlClient;
using System.Net.Mail;
using System.Linq.Expressions;
using System.Drawing.Printing;
using System.Security.Policy;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        //----------------------------------  license ---------------------------------------------
        public void SLicenseUpdateProfileSQL(SLicense sl)
        {
            SqlConnection myConnection = null;
            // Masking with Int32.MaxValue clears the sign bit, so the start tick stays
            // non-negative after TickCount wraps past Int32.MaxValue; a raw value of -5 becomes
            // 2147483643. The end tick is masked the same way before the subtraction.
            int t = Environment.TickCount & Int32.MaxValue;
            try
            {

                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Company, key1, key2 and URL go in as parameters, while Problem and compteur
                    // are written into the SQL text through ToString. The WHERE clause matches
                    // compteur only, so at most the row with that key changes; when no row
                    // matches, ExecuteNonQuery affects zero rows and nothing is raised.
                    SqlCommand myCommand = new SqlCommand("UPDATE Serveurs SET Serveurs.[Company]=@Company,Serveurs.[key1]=@key1,Serveurs.[key2]=@key2,Serveurs.[URL]=@URL,Serveurs.[Problem]='"+sl.Problem.ToString()+"'" +
                                                        " WHERE ((Serveurs.compteur)=" + sl.compteur.ToString() + ");");
                    // A null or empty field is stored as an empty string, not as SQL NULL, with a
                    // fixed size of 255. Any other value gets size (Length + 1) * 2 characters;
                    // "Acme" has length 4, so size is 10, which is larger than the value and sends
                    // it whole.
                    if ((sl.Company == null) || (sl.Company == ""))
                    {
                        myCommand.Parameters.Add("@Company", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = sl.Company.Length;
                        len = len + 1;
                        myCommand.Parameters.Add("@Company", SqlDbType.NVarChar, len * 2).Value = sl.Company;
                    }
                    if ((sl.key1 == null) || (sl.key1 == ""))
                    {
                        myCommand.Parameters.Add("@key1", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = sl.key1.Length;
                        len = len + 1;
                        myCommand.Parameters.Add("@key1", SqlDbType.NVarChar, len * 2).Value = sl.key1;
                    }
                    if ((sl.key2 == null) || (sl.key2 == ""))
                    {
                        myCommand.Parameters.Add("@key2", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = sl.key2.Length;
                        len = len + 1;
                        myCommand.Parameters.Add("@key2", SqlDbType.NVarChar, len * 2).Value = sl.key2;
                    }
                    if ((sl.URL == null) || (sl.URL == ""))
                    {
                        myCommand.Parameters.Add("@URL", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = sl.URL.Length;
                        len = len + 1;
                        myCommand.Parameters.Add("@URL", SqlDbType.NVarChar, len * 2).Value = sl.URL;
                    }
                    // The connection is attached only after every parameter has been added; it
                    // must be set before ExecuteNonQuery or the command cannot run.
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                // The method does not rethrow: error keeps only the latest message, so a caller
                // has to read it right after the call to learn that the update failed.
                error = e.Message;
                TVT.AjouteDebug("SLicenseUpdateProfileCE error=" + error);
            }
            finally
            {
                // This block runs on success and on failure. Close is called only when the
                // connection actually reached Open, for example not when Open itself threw, and
                // Dispose is called in both cases.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            // The measured time covers opening the connection and the command, and a failed
            // attempt is timed as well, since this block sits after the try/finally.
            if (TVT.traceDuration)
            {
                int d = (Environment.TickCount & Int32.MaxValue) - t;
                TVT.AjouteDebug("ScheduleLevelsUpdate: duration of SQL: " + d.ToString() + "ms");
            }
        }
        //----------------------------------  license ---------------------------------------------
        public int SLicenseAddProfileSQL(string company, string key1)
        {
            // Inserts one Serveurs row filled only in Company and key1 and returns its new
            // identity value, or 0 if any step throws. Null or empty arguments are stored as empty
            // strings.
            SqlConnection myConnection = null;

            int result = 0;
            int t = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string insertSQL = "INSERT INTO Serveurs([Company],[key1]) VALUES (";
                    insertSQL += "@company,";
                    insertSQL += "@key1);";
                    SqlCommand myCommand = new SqlCommand(insertSQL);
                    // Same sizing rule as the update above: empty gives size 255; otherwise
                    // (Length + 1) * 2, so a key of length 7 gets size 16.
                    if ((company == null) || (company == ""))
                    {
                        myCommand.Parameters.Add("@company", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = company.Length;
                        len = len + 1;
                        myCommand.Parameters.Add("@company", SqlDbType.NVarChar, len * 2).Value = company;
                    }
                    if ((key1 == null) || (key1 == ""))
                    {
                        myCommand.Parameters.Add("@key1", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = key1.Length;
                        len = len + 1;
                        myCommand.Parameters.Add("@key1", SqlDbType.NVarChar, len * 2).Value = key1;
                    }
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    // @@Identity gives the last identity value created on this session. It must
                    // therefore run on the same command and connection before the finally block
                    // closes it. The old parameters stay attached but are not used by the new
                    // text.
                    insertSQL = "Select @@Identity";
                    myCommand.CommandText = insertSQL;
                    // ExecuteScalar returns the identity as a numeric value, and Convert.ToInt32
                    // narrows it to the int key returned to the caller.
                    result = Convert.ToInt32(myCommand.ExecuteScalar()); 
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("SLicenseAddProfileCE error=" + error);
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
                int d = (Environment.TickCount & Int32.MaxValue) - t;
                TVT.AjouteDebug("ScheduleLevelsAddSubLevel: duration of SQL: " + d.ToString() + "ms");
            }
            return result;
        }
        /// <summary>
        /// Deletes the single Serveurs row whose compteur equals id. A missing id deletes nothing
        /// and raises no error.
        /// </summary>
        public void SLicenseDeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            int t = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The id is an int, so its ToString output is digits with an optional minus
                    // sign.
                    SqlCommand myCommand = new SqlCommand("DELETE FROM Serveurs WHERE (((Serveurs.compteur)=" + id.ToString() + "));");
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("SLicenseDeleteCE error=" + error);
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
                int d = (Environment.TickCount & Int32.MaxValue) - t;
                TVT.AjouteDebug("SLicenseDelete: duration of SQL: " + d.ToString() + "ms");
            }
        }
        //----------------------------------  schedule levels ---------------------------------------------
        public List<ScheduleLevels> getScheduleLevelsListSQL(int company_ID, TVTUser user, int id = 0, int mode = 0)
        {
            // Picks one of three queries, all limited to company_ID. With id 0 it reads every
            // level of the company ordered by compteur. With mode 1 it reads the children whose
            // level column equals id. With any other mode it reads the single row whose compteur
            // equals id. The read-only connection string is used unless a master level has to be
            // created.
            List<ScheduleLevels> sl = new List<ScheduleLevels>();
            SqlConnection myConnection = null;
            int t = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string sqlCmd;
                    if (id == 0)
                        sqlCmd = "SELECT * FROM ScheduleLevels WHERE (((ScheduleLevels.company_ID)=" + company_ID.ToString() + ")) ORDER BY ScheduleLevels.compteur;";
                    else
                    if(mode == 1)
                        sqlCmd = "SELECT * FROM ScheduleLevels WHERE (((ScheduleLevels.company_ID)=" + company_ID.ToString() + ") AND ((ScheduleLevels.level)=" + id.ToString() + "));";
                    else
                        sqlCmd = "SELECT * FROM ScheduleLevels WHERE (((ScheduleLevels.company_ID)=" + company_ID.ToString() + ") AND ((ScheduleLevels.compteur)=" + id.ToString() + "));";
                    SqlCommand myReadCommand = new SqlCommand(sqlCmd);
                    myReadCommand.Connection = myConnection;
                    SqlDataReader myReader = myReadCommand.ExecuteReader();
                    // Each row becomes a new ScheduleLevels object; rows rejected by the user
                    // filter below are simply not added.
                    while (myReader.Read())
                    {
                        ScheduleLevels tsl = new ScheduleLevels();
                        // Columns are read by ordinal position from SELECT *, so the mapping
                        // depends on the table's column order: 0 compteur, 1 level, 2 name, 3
                        // description, 4 company_ID, 5 paramSL, 6 paramSL1, 7 masterLevel, 8
                        // FlagsWA. A NULL column leaves the object's default value.
                        if (!myReader.IsDBNull(0)) tsl.compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1)) tsl.level = myReader.GetInt32(1);
                        if (!myReader.IsDBNull(2)) tsl.name = myReader.GetString(2);
                        if (!myReader.IsDBNull(3)) tsl.description = myReader.GetString(3);
                        if (!myReader.IsDBNull(4)) tsl.company_ID = myReader.GetInt32(4);
                        if (!myReader.IsDBNull(5)) tsl.paramSL = myReader.GetString(5);
                        if (!myReader.IsDBNull(6)) tsl.paramSL1 = myReader.GetString(6);
                        if (!myReader.IsDBNull(7)) tsl.masterLevel = myReader.GetInt32(7);
                        if (!myReader.IsDBNull(8)) tsl.FlagsWA = myReader.GetInt32(8);
                        // Filter on the user's headLevel. Rows with level 0 are always kept. Other
                        // rows are kept when user is null, when headLevel is 0, or when
                        // masterLevel equals headLevel. With headLevel 12, a row with level 5 and
                        // masterLevel 12 is kept, one with masterLevel 7 is dropped, and a level 0
                        // row is kept.
                        bool add = true;
                        if (tsl.level != 0)
                        {
                            if (user != null)
                            {
                                if (user.headLevel != 0)
                                {
                                    if (tsl.masterLevel != user.headLevel)
                                        add = false;
                                }
                            }

                        }
                        if (add) sl.Add(tsl);

                    }
                    // The reader is closed before any insert, so the connection has no open reader
                    // when the command below runs on it.
                    myReader.Close();
                    myReader.Dispose();
                    // The count is taken after filtering, and only the unfiltered id 0 query can
                    // trigger this. If a company has no rows at all, or only non-zero-level rows
                    // that the headLevel filter rejected, a new "Master Level" row is inserted and
                    // returned.
                    if ((sl.Count == 0) && (id == 0)) /* create master level */
                    {
                        // The read-only connection is closed and replaced by one on
                        // myConnectionString because this branch writes. The finally block then
                        // closes and disposes the replacement.
                        myConnection.Close();
                        myConnection.Dispose();
                        myConnection = new SqlConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            string insertSQL = "INSERT INTO ScheduleLevels([name],[level],[company_ID]) VALUES (";
                            insertSQL += "@name,";
                            // Level 0 marks the master row, which the user filter above always
                            // keeps. company_ID is inserted as a quoted literal that SQL Server
                            // converts to the int column.
                            insertSQL += "'0',";
                            insertSQL += "'" + company_ID.ToString() + "');";
                            SqlCommand myCommand = new SqlCommand(insertSQL);
                            myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 50).Value = "Master Level";
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            // get the id of new schedule level
                            insertSQL = "Select @@Identity";
                            myCommand.CommandText = insertSQL;
                            // The returned object is built in memory rather than re-read. paramSL,
                            // paramSL1, masterLevel and FlagsWA keep their ScheduleLevels
                            // defaults, which may differ from what the database stores for those
                            // columns.
                            ScheduleLevels csl = new ScheduleLevels();
                            csl.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                            csl.level = 0;
                            csl.name = "Master Level";
                            csl.description = "";
                            csl.company_ID = company_ID;
                            sl.Add(csl);
                            myCommand.Dispose();
                        }

                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("getScheduleLevelsListCE error=" + error);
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
                int d = (Environment.TickCount & Int32.MaxValue) - t;
                TVT.AjouteDebug("getScheduleLevelsList: duration of SQL: " + d.ToString() + "ms");
            }
            // On failure the list holds whatever rows were added before the exception, possibly
            // none.
            return sl;
        }

        /// <summary>
        /// Renames the level whose compteur equals id, with no company check and no log entry. The
        /// name parameter has size 50, so a longer name is cut to 50 characters when sent.
        /// </summary>
        public void ScheduleLevelsRenameSQL(int id, string name)
        {
            SqlConnection myConnection = null;
            int t = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string updateSQL = "UPDATE ScheduleLevels SET ScheduleLevels.[name]=@name";
                    updateSQL = updateSQL + " WHERE ((ScheduleLevels.compteur)=" + id.ToString() + ");";
                    // Logs the SQL text; only the @name placeholder appears there, not the new
                    // name.
                    TVT.AjouteDebug("ScheduleLevelsRename:" + updateSQL);
                    SqlCommand myCommand = new SqlCommand(updateSQL);
                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 50).Value = name;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("ScheduleLevelsRenameCE error=" + error);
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
                int d = (Environment.TickCount & Int32.MaxValue) - t;
                TVT.AjouteDebug("ScheduleLevelsRename: duration of SQL: " + d.ToString() + "ms");
            }
        }
        /// <summary>
        /// Same rename, but the name parameter has size 255. A log row is written when
        /// user.Compteur is non-zero. company_ID does not enter the query.
        /// </summary>
        public void ScheduleLevelsRenameSQL(int company_ID, TVTUser user, int id, string name)
        {
            SqlConnection myConnection = null;
            int t = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string updateSQL = "UPDATE ScheduleLevels SET ScheduleLevels.[name]=@name";
                    updateSQL = updateSQL + " WHERE ((ScheduleLevels.compteur)=" + id.ToString() + ");";
                    TVT.AjouteDebug("ScheduleLevelsRename:" + updateSQL);
                    SqlCommand myCommand = new SqlCommand(updateSQL);
                    // The update runs before user is dereferenced. A null user therefore keeps the
                    // rename, skips the log, and ends in the catch block with the exception
                    // message in error.
                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = name;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    /* insert log */
                    if (user.Compteur != 0)
                    {
                        logs nl = new logs();
                        nl.dt = DateTime.Now;
                        nl.idElt = id;
                        nl.idUser = user.Compteur;
                        nl.type = 7;// updated
                        nl.Param1 = "rename " + name;
                        logsInsertSQL(myConnection, nl);
                    }

                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("ScheduleLevelsRenameSQL error=" + error);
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
                int d = (Environment.TickCount & Int32.MaxValue) - t;
                TVT.AjouteDebug("ScheduleLevelsRenameSQL: duration of SQL: " + d.ToString() + "ms");
            }
        }
        /// <summary>
        /// Writes name, description, paramSL, paramSL1, masterLevel and FlagsWA of the row whose
        /// compteur equals sl.compteur. level is left unchanged; ScheduleLevelsUpdateLevelSQL
        /// changes it. A log row is added when idUser is non-zero.
        /// </summary>
        public void ScheduleLevelsUpdateSQL(ScheduleLevels sl,int idUser)
        {
            SqlConnection myConnection = null;
            int t = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // masterLevel and FlagsWA are ints embedded as quoted literals, which SQL
                    // Server converts back to numbers. The text columns go through parameters
                    // below.
                    string updateSQL = "UPDATE ScheduleLevels SET ScheduleLevels.[name]=@name,ScheduleLevels.[description]=@description,ScheduleLevels.[paramSL]=@paramSL,ScheduleLevels.[paramSL1]=@paramSL1," +
                                        "ScheduleLevels.[masterLevel] = '" + sl.masterLevel.ToString()+ "',ScheduleLevels.[FlagsWA] = '"+sl.FlagsWA.ToString()+"'";
                     updateSQL = updateSQL + " WHERE ((ScheduleLevels.compteur)=" + sl.compteur.ToString() + ");";
                    TVT.AjouteDebug("ScheduleLevelsRename:" + updateSQL);
                    SqlCommand myCommand = new SqlCommand(updateSQL);
                    // The name parameter has size 50, so names longer than 50 characters are cut
                    // when sent.
                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 50).Value = sl.name;
                    if ((sl.description == null) || (sl.description == ""))
                    {
                        myCommand.Parameters.Add("@description", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        // The result of valideLongueur replaces sl.description, so the caller's
                        // object is changed as well as the stored row.
                        sl.description = valideLongueur(sl.description, 255);
                        myCommand.Parameters.Add("@description", SqlDbType.NVarChar, 255).Value = sl.description;
                    }
                    // Empty or null becomes "". Otherwise the size is (Length + 1) * 2, so a
                    // 20-character paramSL gets size 42 and is sent whole.
                    if ((sl.paramSL == null) || (sl.paramSL == ""))
                    {
                        myCommand.Parameters.Add("@paramSL", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = sl.paramSL.Length;
                        len++;
                        myCommand.Parameters.Add("@paramSL", SqlDbType.NVarChar, len * 2).Value = sl.paramSL;
                    }
                    if ((sl.paramSL1 == null) || (sl.paramSL1 == ""))
                    {
                        myCommand.Parameters.Add("@paramSL1", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = sl.paramSL1.Length;
                        len++;
                        myCommand.Parameters.Add("@paramSL1", SqlDbType.NVarChar, len * 2).Value = sl.paramSL1;
                    }

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    /* insert log */
                    if (idUser != 0)
                    {
                        logs nl = new logs();
                        nl.dt = DateTime.Now;
                        nl.idElt = sl.compteur;
                        nl.idUser = idUser;
                        nl.type = 7;// updated
                        nl.Param1 = "update " + sl.name;
                        logsInsertSQL(myConnection, nl);
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("ScheduleLevelsUpdateCE error=" + error);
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
                int d = (Environment.TickCount & Int32.MaxValue) - t;
                TVT.AjouteDebug("ScheduleLevelsUpdate: duration of SQL: " + d.ToString() + "ms");
            }
        }
        /// <summary>
        /// Moves a level in the tree by rewriting only its level (parent) and masterLevel columns
        /// for the row keyed by sl.compteur. sl.name is used only in the log text.
        /// </summary>
        public void ScheduleLevelsUpdateLevelSQL(ScheduleLevels sl,int idUser)
        {
            SqlConnection myConnection = null;
            int t = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Both values are ints written as quoted literals; no parameters are needed.
                    string updateSQL = "UPDATE ScheduleLevels SET ScheduleLevels.[level]= '" + sl.level.ToString()+"',ScheduleLevels.[masterLevel] = '" + sl.masterLevel.ToString() + "'";
                    updateSQL = updateSQL + " WHERE ((ScheduleLevels.compteur)=" + sl.compteur.ToString() + ");";
                    TVT.AjouteDebug("ScheduleLevelsUpdateLevelSQL:" + updateSQL);
                    SqlCommand myCommand = new SqlCommand(updateSQL);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    /* insert log */
                    if (idUser != 0)
                    {
                        logs nl = new logs();
                        nl.dt = DateTime.Now;
                        nl.idElt = sl.compteur;
                        nl.idUser = idUser;
                        nl.type = 7;// updated
                        nl.Param1 = "updateLevel " + sl.name;
                        logsInsertSQL(myConnection, nl);
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("ScheduleLevelsUpdateLevelSQL error=" + error);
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
                int d = (Environment.TickCount & Int32.MaxValue) - t;
                TVT.AjouteDebug("ScheduleLevelsUpdateLevelSQL duration of SQL: " + d.ToString() + "ms");
            }
        }
        /// <summary>
        /// Deletes level id, its whole subtree and their schedules, all on the caller's open
        /// connection and with no transaction of its own. Exceptions propagate to the caller. Rows
        /// deleted before a failure stay deleted unless the caller wraps this in a transaction.
        /// </summary>
        public void ScheduleLevelsDelete1SQL(ref SqlConnection myConnection, int id)
        {
           /* delete levels associated */
            List<int> subLevels = new List<int>();
            // Children are the rows whose level column equals id. Column 0 is read as their key,
            // and a NULL or 0 key is skipped.
            string readSQL = "SELECT * FROM ScheduleLevels WHERE ((ScheduleLevels.level)=" + id.ToString() + ");";
            SqlCommand myReadCommand = new SqlCommand(readSQL);
            myReadCommand.Connection = myConnection;
            SqlDataReader myReader = myReadCommand.ExecuteReader();
            while (myReader.Read())
            {
                int autolevel = 0;
                if (!myReader.IsDBNull(0))
                    autolevel = myReader.GetInt32(0);
                if (autolevel != 0)
                    subLevels.Add(autolevel);
            }
            // All child ids are collected and the reader closed before recursing, because each
            // recursive call opens new readers on this same connection.
            myReader.Close();
            myReader.Dispose();
            // Depth-first order: for a chain 1 → 2 → 3, deleting 1 removes level 3 first, then 2,
            // then 1. Each level's schedules are removed before its own row.
            for (int i = 0; i < subLevels.Count; i++)
            {
                ScheduleLevelsDelete1SQL(ref myConnection, subLevels[i]);
            }
            /* delete schedules associated */
            List<int> schedules = new List<int>();
            // Schedules attached to this level are those whose SLevel equals id. They are
            // collected first for the same reason as the children above.
            readSQL = "SELECT * FROM Schedules WHERE ((Schedules.SLevel)=" + id.ToString() + ");";
            myReadCommand = new SqlCommand(readSQL);
            myReadCommand.Connection = myConnection;
            myReader = myReadCommand.ExecuteReader();
            while (myReader.Read())
            {
                int autolevel = 0;
                if (!myReader.IsDBNull(0))
                    autolevel = myReader.GetInt32(0);
                if (autolevel != 0)
                    schedules.Add(autolevel);
            }
            myReader.Close();
            myReader.Dispose();
            for (int i = 0; i < schedules.Count; i++)
            {
                // Each schedule is passed with 0 for both trailing arguments.
                detruitScheduleSQL(ref myConnection,schedules[i], 0, 0);
            }
            /* delete schedule level */
            string deleteSQL = "DELETE FROM ScheduleLevels WHERE (((ScheduleLevels.compteur)=" + id.ToString() + "));";
            SqlCommand myCommand = new SqlCommand(deleteSQL);
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }
        /// <summary>
        /// Entry point for deleting a level tree. It opens a write connection, and the catch and
        /// finally blocks here cover every nested call made by ScheduleLevelsDelete1SQL.
        /// </summary>
        public void ScheduleLevelsDeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            int t = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    ScheduleLevelsDelete1SQL(ref myConnection,id);

                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("ScheduleLevelsDeleteCE error=" + error);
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
                int d = (Environment.TickCount & Int32.MaxValue) - t;
                TVT.AjouteDebug("ScheduleLevelsDelete: duration of SQL: " + d.ToString() + "ms");
            }
        }
        /// <summary>
        /// Removes every schedule of level id but keeps the level row. except is passed unchanged
        /// as the fourth argument of each detruitScheduleSQL call. No duration is traced.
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
                    /* delete schedules associated */
                    List<int> schedules = new List<int>();
                    string readSQL = "SELECT * FROM Schedules WHERE ((Schedules.SLevel)=" + id.ToString() + ");";
                    SqlCommand myReadCommand = new SqlCommand(readSQL);
                    myReadCommand.Connection = myConnection;
                    SqlDataReader myReader = myReadCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        int autolevel = 0;
                        if (!myReader.IsDBNull(0))
                            autolevel = myReader.GetInt32(0);

                        if (autolevel != 0)
                            schedules.Add(autolevel);
                    }
                    // The reader is closed before the loop, so no reader is open on the connection
                    // that detruitScheduleSQL receives.
                    myReader.Close();
                    myReader.Dispose();
                    for (int i = 0; i < schedules.Count; i++)
                    {
                        detruitScheduleSQL(ref myConnection, schedules[i], 0,except);
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("deleteAllSchedulesForLevelSQL error=" + error);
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
        }
        /// <summary>
        /// Like the method above, except that except here names a schedule id to keep. With
        /// schedules 41, 42 and 43 and except 42, only 41 and 43 are deleted, each with 0 as the
        /// fourth argument.
        /// </summary>
        public void deleteAllSchedulesForLevel2SQL(int id, int except)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    /* delete schedules associated */
                    List<int> schedules = new List<int>();
                    string readSQL = "SELECT * FROM Schedules WHERE ((Schedules.SLevel)=" + id.ToString() + ");";
                    SqlCommand myReadCommand = new SqlCommand(readSQL);
                    myReadCommand.Connection = myConnection;
                    SqlDataReader myReader = myReadCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        int autolevel = 0;
                        if (!myReader.IsDBNull(0))
                            autolevel = myReader.GetInt32(0);
                        // A NULL or 0 key is dropped as before; the except test excludes exactly
                        // one id.
                        if ((autolevel != 0)&&(autolevel!= except))
                            schedules.Add(autolevel);
                    }
                    myReader.Close();
                    myReader.Dispose();
                    for (int i = 0; i < schedules.Count; i++)
                    {
                        detruitScheduleSQL(ref myConnection, schedules[i], 0,0);
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("deleteAllSchedulesForLevelSQL error=" + error);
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
        }
        /// <summary>
        /// Inserts a child level under master and returns its new compteur, or 0 on failure. master
        /// goes into the level column, which the children query of getScheduleLevelsListSQL in mode
        /// 1 and ScheduleLevelsDelete1SQL match against the parent's compteur.
        /// </summary>
        public int ScheduleLevelsAddSubLevelSQL(int company_ID, int master, string name, string paramSL,int masterLevel)
        {
            SqlConnection myConnection = null;
            int result = 0;
            int t = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string insertSQL = "INSERT INTO ScheduleLevels([name],[level],[masterLevel],[paramSL],[company_ID]) VALUES (";
                    insertSQL += "@name,";
                    insertSQL += "'" + master.ToString() + "',";
                    insertSQL += "'" + masterLevel.ToString() + "',";
                    insertSQL += "@paramSL,";
                    insertSQL += "'" + company_ID.ToString() + "');";
                    // A null name becomes "" before it is bound. The size of 50 cuts longer names.
                    if (name == null) name = "";
                    SqlCommand myCommand = new SqlCommand(insertSQL);
                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 50).Value = name;
                    // Same paramSL rule as in the update: "" with size 255, otherwise (Length + 1)
                    // * 2.
                    if ((paramSL == null) || (paramSL == ""))
                    {
                        myCommand.Parameters.Add("@paramSL", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = paramSL.Length;
                        len++;
                        myCommand.Parameters.Add("@paramSL", SqlDbType.NVarChar, len * 2).Value = paramSL;
                    }
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    // get the id of new schedule level
                    insertSQL = "Select @@Identity";
                    myCommand.CommandText = insertSQL;
                    result = Convert.ToInt32(myCommand.ExecuteScalar());
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("ScheduleLevelsAddSubLevelCE error=" + error);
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
                int d = (Environment.TickCount & Int32.MaxValue) - t;
                TVT.AjouteDebug("ScheduleLevelsAddSubLevel: duration of SQL: " + d.ToString() + "ms");
            }
            return result;
        }
        //----------------------------------  schedule groups ---------------------------------------------
        public ScheduleGroups getScheduleGroupsSQL(int ID)
        {
            // Stays null when no row has compteur equal to ID, or when an exception occurs.
            ScheduleGroups sg = null;
            SqlConnection myConnection = null;
            int t = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string sqlCmd;
                    // The filter is on compteur, and only the first row read is used, so the ORDER
                    // BY matters only if several rows share that key.
                    sqlCmd = "SELECT * FROM ScheduleGroups WHERE (((ScheduleGroups.compteur)=" + ID.ToString() + ")) ORDER BY ScheduleGroups.name;";
                    SqlCommand myReadCommand = new SqlCommand(sqlCmd);
                    myReadCommand.Connection = myConnection;
                    SqlDataReader myReader = myReadCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        sg = new ScheduleGroups();
                        // Ordinal mapping from SELECT *: 0 compteur, 1 level, 2 name, 3
                        // company_ID, 4 dirType, 5 _duration, 6 title, 7 description, 8 paramSEI,
                        // 9 condSEI, 10 lastModified. A NULL column keeps the default of
                        // ScheduleGroups.
                        if (!myReader.IsDBNull(0)) sg.compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1)) sg.level = myReader.GetInt32(1);
                        if (!myReader.IsDBNull(2)) sg.name = myReader.GetString(2);
                        if (!myReader.IsDBNull(3)) sg.company_ID = myReader.GetInt32(3);
                        if (!myReader.IsDBNull(4)) sg.dirType = myReader.GetInt32(4);
                        if (!myReader.IsDBNull(5)) sg._duration = myReader.GetInt32(5);
                        if (!myReader.IsDBNull(6)) sg.title = myReader.GetString(6);
                        if (!myReader.IsDBNull(7)) sg.description = myReader.GetString(7);
                        if (!myReader.IsDBNull(8)) sg.paramSEI = myReader.GetString(8);
                        if (!myReader.IsDBNull(9)) sg.condSEI = myReader.GetString(9);
                        if (!myReader.IsDBNull(10)) sg.lastModified = myReader.GetDateTime(10);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("getScheduleGroupsCE error=" + error);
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
                int d = (Environment.TickCount & Int32.MaxValue) - t;
                TVT.AjouteDebug("getScheduleGroupsList: duration of SQL: " + d.ToString() + "ms");
            }
            return sg;
        }
        /// <summary>
        /// Returns the compteur of the company's root group, the ScheduleGroups row with level 0,
        /// or 0 when there is none, its key is NULL, or the query fails.
        /// </summary>
        public int getRootGroupIDSQL(int company_ID)
        {
            int result = 0;
            SqlConnection myConnection = null;
            int t = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string sqlCmd;
                    sqlCmd = "SELECT * FROM ScheduleGroups WHERE (((ScheduleGroups.company_ID)=" + company_ID.ToString() + ") AND ((ScheduleGroups.level)=0) );";
                    SqlCommand myReadCommand = new SqlCommand(sqlCmd);
                    myReadCommand.Connection = myConnection;
                    SqlDataReader myReader = myReadCommand.ExecuteReader();
                    // The loop reads at most one row because every path breaks. With no ORDER BY,
                    // if several level 0 rows exist, the one returned is whichever the server
                    // delivers first.
                    while (myReader.Read())
                    {
                        if (myReader.IsDBNull(0)) { result = 0; break; }
                        else result = myReader.GetInt32(0);
                        break;
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception e)
            {
                // Unlike the other methods, the stored error text is prefixed with the method name
                // before it is logged.
                error = "getRootGroupIDSQL error=" + e.Message;
                TVT.AjouteDebug(error);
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
                int d = (Environment.TickCount & Int32.MaxValue) - t;
                TVT.AjouteDebug("getRootGroupIDSQL: duration of SQL: " + d.ToString() + "ms");
            }
            return result;
        }
    }
}
