/*
 * Routes storage calls for messages, message items, scheduled jobs, languages, user groups,
 * searches, encode jobs, the change journal and server lookups through TVT.typeDB, and holds the
 * SQL Server code for login, options and file backups. In the routing methods, typeDB values 1 and
 * 2 both reach the matching SQL method for reads, while for writes value 1 returns at once and
 * only 2 reaches SQL. Any other value gets a fixed fallback such as an empty list, null, false, 0
 * or an empty string. The methods that open a connection from myConnectionString or
 * myConnectionStringRead close it in finally. They report failure by logging through
 * TVT.AjouteDebug and storing the exception message in the shared error field rather than
 * throwing. backupDatabase calls cleanBackupDatabase first, then copies the database file into a
 * dated file under a backups folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Data.SqlClient;


namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        //TVTMESSAGES items

        public List <TVTMessageItem> getTVTMessageItemList(int dashboard)
        {
            // For reads, typeDB 1 and 2 share the SQL path, and any other value falls back to an
            // empty list rather than null, so the fallback can be iterated directly.
            switch (TVT.typeDB)
            {
                case 1:
                case 2: return getTVTMessageItemListSQL( dashboard);
                default: return new List <TVTMessageItem> ();
            }
            
        }

        public void TVTMessageItemsUpdate(TVTMessageItem user)
        {
            // For writes, typeDB 1 returns without touching storage and only 2 calls the SQL
            // method; the same split repeats in the other void methods below.
            switch (TVT.typeDB)
            {
                case 1: return;
                case 2: TVTMessageItemsUpdateSQL(user); return;
                default: return;
            }
        }

        public bool TVTMessageItemsUpdateAll(TVTMessage dashboard)
        {
            // An unknown typeDB reports false here, the same value a caller would see from an
            // unsuccessful update.
            switch (TVT.typeDB)
            {
                case 1:
                case 2: return TVTMessageItemsUpdateAllSQL(dashboard);
                default: return false;
            }
        }

        public void TVTMessageItemDelete(int id)
        {
            // The log line comes before the switch, so it is written for every typeDB, including
            // the values that delete nothing.
            TVT.AjouteDebug("TVTMessageDelete id=" + id.ToString());
            switch (TVT.typeDB)
            {
                case 1: return;
                case 2: TVTMessageItemDeleteSQL(id); return;
                default: return;
            }
        }

        public void TVTMessageItemClear()
        {
            TVT.AjouteDebug("TVTMessageClear");
            switch (TVT.typeDB)
            {
                case 1: return;
                case 2: TVTMessageItemClearSQL(); return;
                default: return;
            }
        }

        public void TVTMessageItemDeleteAll(TVTMessage dashboard)
        {
            switch (TVT.typeDB)
            {
                case 1: return;
                case 2: TVTMessageItemDeleteAllSQL(dashboard); return;
                default: return;
            }
        }

        public void TVTMessageItemAdd(TVTMessageItem user)
        {
            switch (TVT.typeDB)
            {
                case 1: return;
                case 2: TVTMessageItemAddSQL(user); return;
                default: return;
            }
        }

        public void TVTMessageItemAddAll(TVTMessage dashboard)
        {
            switch (TVT.typeDB)
            {
                case 1: return;
                case 2: TVTMessageItemAddAllSQL(dashboard); return;
                default: return;
            }
        }


        //TVT Messages

        public List<TVTMessage> getTVTMessageList(int company_ID)
        {
            switch (TVT.typeDB)
            {
                case 1:
                case 2: return getTVTMessageListSQL( company_ID );
                default: return new List<TVTMessage>();
            }

        }

        public void TVTMessageUpdate(TVTMessage user)
        {
            switch (TVT.typeDB)
            {
                case 1: return;
                case 2: TVTMessageUpdateSQL (user); return;
                default: return;
            }
        }

        public void TVTMessageDelete(int id, int dirType)
        {
            TVT.AjouteDebug("TVTMessageDelete id=" + id.ToString());
            switch (TVT.typeDB)
            {
                case 1: return;
                case 2: TVTMessageDeleteSQL(id, dirType); return;
                default: return;
            }
        }

        public void TVTMessageAdd(TVTMessage user, int company_ID)
        {
            switch (TVT.typeDB)
            {
                case 1: return;
                case 2: TVTMessageAddSQL(user, company_ID); return;
                default: return;
            }
        }

        //scheduled jobs

        public List<ScheduledJobs> getScheduledJobsList(int company_ID)
        {
            switch (TVT.typeDB)
            {
                case 1:
                case 2: return getScheduledJobsListSQL(  company_ID);
                default: return new List<ScheduledJobs>();
            }

        }

        public void ScheduledJobsUpdate(ScheduledJobs user)
        {
            switch (TVT.typeDB)
            {
                case 1: return;
                case 2: ScheduledJobsUpdateSQL (user); return;
                default: return;
            }
        }

        public void ScheduledJobsDelete(int id)
        {
            TVT.AjouteDebug("ScheduledJobsDelete id=" + id.ToString());
            switch (TVT.typeDB)
            {
                case 1: return;
                case 2: ScheduledJobsDeleteSQL(id); return;
                default: return;
            }
        }

        public void ScheduledJobsdAdd(ScheduledJobs user, int company_ID)
            {
                switch (TVT.typeDB)
                {
                    case 1: return;
                    case 2: ScheduledJobsAddSQL(user, company_ID); return;
                    default: return;
                }
            }


        //TVT LANGUE
        public List<TVTLangue> getTVTLangue()
        {
            switch (TVT.typeDB)
            {
                case 1:
                case 2: return getTVTLangueSQL();
                default: return new List<TVTLangue>();
            }

        }

        public bool TVTLangueUpdateAll(HeadTVTLangue dashboard)
        {
            switch (TVT.typeDB)
            {
                case 1:
                case 2: return TVTLangueUpdateAllSQL(dashboard);
                default: return false;
            }
        }

        

        //TVT USERGROUP
        public List<TVTUserGroup > getTVTUserGroupList()
        {
            switch (TVT.typeDB)
            {
                case 1:
                case 2: return getTVTUserGroupListSQL();
                default: return new List<TVTUserGroup>();
            }

        }

        public List<SEItem> readAllSEItemOfSElement(int compteur)
        {
            switch (TVT.typeDB)
            {
                case 1:
                case 2: return readAllSEItemOfSElementSQL(compteur);
                // The fallback depends on compteur. A compteur of 0 gives null, while 5 gives an
                // empty list. A caller must therefore check for null before iterating when typeDB
                // is neither 1 nor 2.
                default: if (compteur == 0) return null; else return new List<SEItem>();
            }
        }

       

        public void effectueModifs(valiseAModif vAM, int idUser)
        {
            switch (TVT.typeDB)
            {
                    case 1: return;
                    case 2: effectueModifsSQL(vAM, idUser); return;
                    default: break;
            }
            // Reached only when typeDB is neither 1 nor 2, because both of those cases return
            // inside the switch.
            TVT.AjouteDebug("effectueModifs fin" );
        }
        
        
        //DATABASE

        public bool deleteDatabase(int myCompanyID)
        {
            switch (TVT.typeDB)
            {
                case 1:
                case 2: return deleteDatabaseSQL(myCompanyID);
                // An unknown typeDB reports true, as if the deletion had succeeded, unlike the
                // update-all methods, whose fallback is false.
                default: return true;
            }
        }

        
        //RECHERCHES

        public List<RechercheElementRes> DoSearch(List<RechercheElementInfoT> myQueryL)
        {
            switch (TVT.typeDB)
            {
                case 1:
                case 2: return DoSearchSQL(myQueryL);
                default: return null;
            }
        }
        
        public List<int> DoSearchQuery(string myQuery)
        {
            switch (TVT.typeDB)
            {
                case 1:
                case 2: return DoSearchQuerySQL(myQuery);
                // Both branches of this fallback return null, whether or not myQuery is empty.
                default: List<int> res = null;
                    if (myQuery == null || myQuery == "" ) return null;
                    return res;
            }
            
        }

        //JOBS

        public void createNewJob(int numID, string filename, int mustVLC, string serverFileName, int dirPictures, int typeJob = 0)
        {
            // There is no default case: other typeDB values leave the switch and the method ends
            // without creating a job. typeJob is 0 when the caller omits it.
            switch (TVT.typeDB)
            {
                case 1: return;
                case 2: createNewJobSQL(numID, filename, mustVLC, serverFileName, dirPictures, typeJob); return;
            }
            
        }

        public List<encodeJob> chercheEncodeJobs()
        {
            switch (TVT.typeDB)
            {
                case 1:
                case 2: return chercheEncodeJobsSQL();
            }
            // Reached only for typeDB values other than 1 and 2, which both return from inside the
            // switch.
            return null;

        }

        // Changements

        public int signaleChangementPourMediaItem(int IDMachine, int numID, int type,string user)
        {
            switch (TVT.typeDB)
            {
                case 1:
                case 2: return signaleChangementPourMediaItemSQL( IDMachine, numID, type,  user) ;
            }
            // Unknown typeDB values report 0 instead of the SQL method's int.
            return 0;

        }

        public void cleanJournalModif(int numID, int type)
        {
            switch (TVT.typeDB)
            {
                case 1: return ;
                case 2: cleanJournalModifSQL(numID, type);return;
            }
            
        }

        public void finChangementPourMediaItem(int compteurJournalModif,int done,int IDMachine, int numID, int type, string user)
        {
            switch (TVT.typeDB)
            {
                case 1: return;
                case 2: finChangementPourMediaItemSQL(compteurJournalModif, done, IDMachine,  numID, type, user); return;
            }

        }

        public string verifieChangementPourMediaItem(int IDMachine, int numID, int type, DateTime dt)
        {
            switch (TVT.typeDB)
            {
                case 1:
                case 2: return verifieChangementPourMediaItemSQL( IDMachine, numID, type,  dt);
                // The fallback is an empty string, not null.
                default: return "";
            }
        }

        public bool chercheChangementsBool(int IDMachine,  DateTime dt)
        {
            switch (TVT.typeDB)
            {
                case 1:
                case 2: return chercheChangementsBoolSQL( IDMachine,  dt);
                default: return false;
            }
        }

        public List<changementsBase> chercheChangements(int IDMachine, DateTime dt)
        {
            switch (TVT.typeDB)
            {
                case 1:
                case 2: return chercheChangementsSQL( IDMachine, dt);
            }
            return null;
        }

        public void resetJournalModif()
        {
            switch (TVT.typeDB)
            {
                case 1: return;
                case 2: resetJournalModifSQL (); return;
            }
        }

        //clear jobs

        public void clearJobs()
        {
            switch (TVT.typeDB)
            {
                case 1: return;
                case 2: clearJobsSQL(); return;
            }
        }

        public void clearInfosID(int id)
        {
            switch (TVT.typeDB)
            {
                case 1: return;
                case 2: clearInfosIDSQL(id); return;
            }
        }

        
        
       public int findServeur(string key, string company, string myDatas,  string url, ref string dts, ref int problem, ref string message)
        {
            switch (TVT.typeDB)
            {
                case 1:
                case 2: return findServeurSQL(key,  company,  myDatas,  url,  ref dts,  ref problem, ref message);
                // The fallback sets dts to "" and returns 0, but leaves problem and message
                // exactly as the caller passed them, so callers should initialise those before the
                // call.
                default: int ID = 0; dts = "" ; return ID;
            }
        }

        public bool findServeur1(int ID, string dts, ref string dtsBase,  ref string name)
        {
            switch (TVT.typeDB)
            {
                case 1:
                case 2: return findServeur1SQL(ID, dts, ref dtsBase, ref name );
                // The fallback clears dtsBase and returns false, but leaves name unchanged.
                default: bool res=false;dtsBase=""; return res;
            }
        }

        public int findServeur2(string serveurName, string key)
        {
            switch (TVT.typeDB)
            {
                case 1:
                case 2: return findServeur2SQL(serveurName, key);
            }
            return 0;
        }

        //reset, clean database


        public void resetDatabase(int myCompanyID)
        {
            switch (TVT.typeDB)
            {
                case 1: return;
                case 2: resetDatabaseSQL(myCompanyID); return;
            }
        }
        public void updateMILElt(int compteur, int level)
        {
            switch (TVT.typeDB)
            {
                case 1: return;
                // Forwards compteur and level unchanged; typeDB 1 does nothing.
                case 2: updateMILEltSQL(compteur, level); return;
            }
        }

        public void updateSLLElt(int compteur, int level)
        {
            switch (TVT.typeDB)
            {
                case 1: return;
                case 2: updateSLLEltSQL(compteur, level); return;
            }
        }
        

        /// <summary>
        /// Scans the backups folder for daily copies dated 3 to 30 days ago and deletes every one
        /// found except the oldest, so at most one copy from that window survives. Copies from
        /// today and the two previous days are never examined. Example: with copies dated 5, 10 and
        /// 20 days ago, the list holds them in that order, the first two are deleted and the 20-day
        /// copy stays.
        /// </summary>
        public void cleanBackupDatabase(string databasePath, string databaseName)
        {
            try
            {
                List<string> myDB = new List<string>();
                DateTime dt = DateTime.Now;
                // The name is split at its last dot. A name without a dot gives -1 here,
                // Substring(0, -1) throws, and the catch below only logs it.
                int mmm =databaseName.LastIndexOf(".");
                string ext = databaseName.Substring(mmm + 1);
                string debut = databaseName.Substring(0,mmm);
                TimeSpan ts = new TimeSpan(2, 0, 0, 0);//day,hour,minute
                // The scan starts two days back. The loop subtracts one more day before each
                // check, so the first date tested is three days ago and the 28th is thirty days
                // ago.
                dt = dt.Subtract(ts);
                for (int i = 0; i < 28; i++)
                {
                    ts = new TimeSpan(1, 0, 0, 0);//day,hour,minute
                    dt = dt.Subtract(ts);
                    // File names must follow the same pattern backupDatabase writes, base name
                    // plus "-" plus the yyyy-MM-dd date plus TVT.extDB, or existing copies are not
                    // found.
                    string fName = debut + "-" + dt.ToString("yyyy-MM-dd") + "."+TVT.extDB;
                    string fNameFull = databasePath + "\\backups\\" + fName;
                    if (TVT.isFileExist(fNameFull))
                    {
                        myDB.Add(fNameFull);
                    }
                }
                // The list runs from newest to oldest, so the loop deletes every entry but the
                // last, which is the oldest. With zero or one match nothing is removed.
                if (myDB.Count > 1)
                {
                    for (int i = 0; i < myDB.Count - 1; i++)
                    {
                        File.Delete(myDB[i]);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, such as a file held open by another process, stops the remaining
                // deletes and is only logged.
                TVT.AjouteDebug("backupDatabase error:" + e.Message);
            }
        }
        

        /// <summary>
        /// Pruning runs first, then at most one copy is taken per day. If a file with today's date
        /// already exists, nothing is copied, so a later call on the same day keeps the earlier
        /// snapshot.
        /// </summary>
        public void backupDatabase(string databasePath,string databaseName)
        {
            cleanBackupDatabase(databasePath, databaseName);
            try
            {
                DateTime dt = DateTime.Now;

                int mmm = databaseName.LastIndexOf("."); 
                string ext = databaseName.Substring(mmm + 1);
                string debut = databaseName.Substring(0, mmm);

                string fName = debut + "-" + dt.ToString("yyyy-MM-dd") + "."+TVT.extDB;
                string fNameFull = databasePath + "\\backups\\"+fName ;
                string sourceFPath = databasePath + "\\"+ databaseName;
                if (!TVT.isFileExist(fNameFull))
                {
                    // File.Copy throws DirectoryNotFoundException when the target folder is
                    // missing, so the backups folder has to exist by the time of the copy.
                    TVT.creeTousDirectory(fNameFull);
                    // Any failure during the copy, such as a missing source file, is logged in the
                    // catch below, and the method returns normally.
                    File.Copy(sourceFPath, fNameFull, true);
                }
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("backupDatabase error:" + e.Message);
            }
        }



        /// <summary>
        /// Returns whether SQL Server knows a database by this name. db_id yields NULL for an
        /// unknown name, which ExecuteScalar returns as DBNull, giving false. error collects the
        /// markers P1 to P4 as each step passes, so after a false result its last marker shows how
        /// far the call got. Ending at P1 points to a connection string the constructor rejected,
        /// P3 to a failed Open, and P4 to a failed query or a missing database. Every exception is
        /// swallowed and also gives false.
        /// </summary>
        public static bool CheckDatabaseExists(string connectionString, string databaseName, ref string error)
        {
            try
            {
                 error="P1\r\n";
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    error += "P2\r\n";
                    using (SqlCommand cmd = new SqlCommand("SELECT db_id(@databaseName)", connection))
                    {
                        // A null name is sent as an empty string, so the parameter always carries
                        // a value.
                        cmd.Parameters.AddWithValue("@databaseName", databaseName ?? "");
                        error += "P3\r\n";
                        connection.Open();
                        error += "P4\r\n";
                        object databaseID = cmd.ExecuteScalar();
                        return !(databaseID == DBNull.Value);
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Gives the SQL methods a single logging point that forwards to TVT.AjouteDebug.
        /// </summary>
        public void AjouteDebugSQL(string mess)
        {
            TVT.AjouteDebug(mess);
        }

        /// <summary>
        /// Returns the same fixed message whatever mode is, without touching any database.
        /// </summary>
        public string repairDatabaseSQL(bool mode)
        {
            return "repairDatabaseSQL: Database is OK";
        }

        /// <summary>
        /// Checks a company name and password against the Companies table and, on a match, records
        /// the login in Journal. The result is companyID as a string, or "0" when nothing matched
        /// or the query failed. prot gets key1 parsed as an int, codeServer gets the key column,
        /// and BDDID gets the identity of the new Journal row.
        /// </summary>
        public string ConnectSQL(string myPassword, string myCompany, ref int BDDID, string user,ref string codeServer,ref int prot, bool force)
        {
            // Outputs are reset first, so an unmatched login returns "0" with BDDID and prot at 0.
            // codeServer keeps whatever the caller passed when no row matches.
            error = null; prot = 0;
            string result = "0"; BDDID = 0;
            SqlConnection connexion = null;
            try
            {
                connexion = new SqlConnection(myConnectionString);
                if (connexion != null)
                {
                    connexion.Open();
                    string myQuery = "SELECT * FROM Companies WHERE ((Name=@name) AND (password=@password));";

                    SqlCommand requeteSQL = new SqlCommand(myQuery);
                    requeteSQL.Parameters.AddWithValue("@name", myCompany ?? "");
                    requeteSQL.Parameters.AddWithValue("@password", myPassword ?? "");
                    requeteSQL.Connection = connexion;
                    SqlDataReader reader = requeteSQL.ExecuteReader();
                    // Only the first matching row is read; if several companies share the same
                    // name and password, the others are ignored.
                    if (reader.Read())
                    {
                         result = reader["key1"].ToString();
                         try
                        {
                            // If parsing key1 throws, the exception is swallowed and prot stays 0.
                            prot = myIntParse(result);
                        }
                        catch
                        { }
                         // result is reused: it held key1 only for parsing and now takes
                         // companyID, the value the method returns.
                         result = reader["companyID"].ToString();
                         
                         codeServer = reader["key"].ToString();
                         if (codeServer == null) codeServer = "";
                    }
                    reader.Close();
                    reader.Dispose();
                    // The journal entry is written only for a match. A row whose companyID is
                    // literally 0 is treated like no match. Example: a row with companyID 12
                    // returns "12" and adds one Journal row.
                    if (result != "0")
                    { 
                        //inscription dans le journal des connexions
                        myQuery = "INSERT INTO Journal([user],[connexionDate]) VALUES (" +
                        "@user," +
                        "@maDate);" ;
                    
                        requeteSQL = new SqlCommand(myQuery);
                        if (user == null) requeteSQL.Parameters.Add("@user", SqlDbType.NVarChar, 255).Value = "";
                        else requeteSQL.Parameters.Add("@user", SqlDbType.NVarChar, 255).Value = user;
                        requeteSQL.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;
                        requeteSQL.Connection = connexion;
                        requeteSQL.ExecuteNonQuery();
                        // @@Identity runs on this same connection right after the INSERT and
                        // returns the last identity created in this session, which becomes BDDID.
                        // If the insert throws, result already holds the companyID while BDDID
                        // stays 0.
                        myQuery = "Select @@Identity";
                        requeteSQL.CommandText = myQuery;
                        BDDID = Convert.ToInt32(requeteSQL.ExecuteScalar());

                        requeteSQL.Dispose();

                    }
                    
                }
            }
            catch (Exception e)
            {
                if (e.Message != null) AjouteDebugSQL("Connect SQL error:" + e.Message);
                error = e.Message;
            }
            finally
            {
                // Closing here covers every exit path, including exceptions thrown while the
                // reader was still open.
                if (connexion != null)
                {
                    if (connexion.State == System.Data.ConnectionState.Open) connexion.Close();
                    connexion.Dispose();
                }
                
            }
            return result;
        }

        /// <summary>
        /// Opens a connection and hands it to the two-argument overload with special set to false.
        /// It returns null on success, or the exception message, which is also kept in error.
        /// </summary>
        public string updateDatabaseDefinitionSQL()
        {
            error = null;
            bool special = false;
            SqlConnection connexion = null;
            try
            {
                connexion = new SqlConnection(myConnectionString);
                if (connexion != null)
                {
                    connexion.Open();
                    updateDatabaseDefinitionSQL(ref connexion, special);
                
                }
            }
            catch (Exception e)
            {
                if (e.Message != null) AjouteDebugSQL("Connect SQL error:" + e.Message);
                error = e.Message;
            }
            finally
            {
                if (connexion != null)
                {
                    if (connexion.State == System.Data.ConnectionState.Open) connexion.Close();
                    connexion.Dispose();
                }

            }
            return error;
        }

      

        /// <summary>
        /// Inserts a new mainOptions row for company_ID, then fills it. When masterCompany_ID is
        /// not 0, the values come from that company's loaded options; otherwise they come from a
        /// new default TVTOptionsEVW. Finally the method reloads and returns what is stored for
        /// company_ID. The load and save steps run even if the insert failed, because that
        /// exception is only logged.
        /// </summary>
        public TVTOptionsEVW CreateOptionsSQL(int company_ID, int masterCompany_ID)
        {
            
            SqlConnection connexion = null;
            TVTOptionsEVW tvto = null;
            try
            {
                connexion = new SqlConnection(myConnectionString);
                if (connexion != null)
                {
                    connexion.Open();
                    // Cree un param 
                    string myQuery = "INSERT INTO mainOptions([company_ID]) VALUES (" +
                        "'" + company_ID.ToString() + "');";


                    SqlCommand requeteSQL = new SqlCommand(myQuery);
                    requeteSQL.Connection = connexion;

                    requeteSQL.ExecuteNonQuery();
                    requeteSQL.Dispose();
                    
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("CreateOptionsCE error=" + error.ToString());
            }
            finally
            {
                if (connexion != null)
                {
                    if (connexion.State == System.Data.ConnectionState.Open) connexion.Close();
                    connexion.Dispose();
                }
              
            }

            // sauveOptionsSQL below never writes bufSX1 or bufSX2, so when saving goes through it,
            // the master's admin login and password are not copied to the new company.
            if (masterCompany_ID != 0)
            {
                tvto = chargeOptions(masterCompany_ID, false);
                sauveOptions(tvto, company_ID);
            }
            else
            {
                tvto = new TVTOptionsEVW();
                sauveOptions(tvto, company_ID);
            }
            // Reloading returns the row as stored, so columns the save did not write show the
            // database's values, not those of the object just saved.
            tvto = chargeOptions(company_ID, false);

            return tvto;
        }

        /// <summary>
        /// Reads company_ID's mainOptions row into a new TVTOptionsEVW, returning null when no row
        /// exists or the read fails. error stays null when the row is simply missing. With special
        /// set to true, the table definition is updated on the same connection before the SELECT.
        /// </summary>
        public TVTOptionsEVW chargeOptionsSQL(int company_ID, bool special)
        {
            TVTOptionsEVW tvto = null;

            
            error = null;
            
            SqlConnection connexion = null;
            try
            {
                // Uses the read connection string, unlike the save methods, which use
                // myConnectionString.
                connexion = new SqlConnection(myConnectionStringRead);
                if (connexion != null)
                {
                    connexion.Open();
                    if (special)
                    { 
                        updateDatabaseDefinitionSQL(ref connexion, true);
                    }
                    string myQuery = "SELECT * FROM mainOptions WHERE ((mainOptions.company_ID)=" + company_ID.ToString() + ");";

                    SqlCommand requeteSQL = new SqlCommand(myQuery);
                    requeteSQL.Connection = connexion;
                    // CloseConnection makes closing the reader also close the connection, so the
                    // finally block usually finds it already closed.
                    SqlDataReader reader = requeteSQL.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                    if (reader.Read())
                    {
                        tvto = new TVTOptionsEVW();
                        // The indexer returns DBNull, not null, for a NULL column, and DBNull's
                        // ToString is empty, so NULL columns arrive as empty strings. A missing
                        // column throws IndexOutOfRangeException into the outer catch.
                        if (reader["tvtoolsLocalDir"] != null)
                            tvto.tvtoolsLocalDir = reader["tvtoolsLocalDir"].ToString();
                        else tvto.tvtoolsLocalDir = null;
                        int i = 0;
                        // Array index i maps to column number i + 1, so bufSX[0] is bufSX1 and
                        // bufVX[3] is bufVX4, for optionsNumber columns of each kind.
                        for (i = 0; i < tvto.optionsNumber; i++)
                        {
                            string titre = "bufSX" + (i + 1).ToString();
                            if (reader[titre] != null)
                            {
                                tvto.bufSX[i] = reader[titre].ToString();
                            }
                            else
                                tvto.bufSX[i] = null;

                            titre = "bufVX" + (i + 1).ToString();
                            if (reader[titre] != null)
                            {
                                string x = reader[titre].ToString();
                                tvto.bufVX[i] = myIntParse(x);
                            }
                            else
                                tvto.bufVX[i] = 0;
                        }

                        // Derived default: when bufSX12 is empty and bufSX11 is set, bufSX12
                        // becomes bufSX11 plus "/videos". Example: bufSX11 "D:/media" with an
                        // empty bufSX12 gives "D:/media/videos". Only the returned object changes,
                        // not the stored row.
                        if (tvto.bufSX[11] == null || tvto.bufSX[11]=="") 
                        {
                            if (tvto.bufSX[10] != null && tvto.bufSX[10] != "")
                            {
                                tvto.bufSX[11] = tvto.bufSX[10] + "/videos";
                            }
                        }

                        // Unlike in the bufSX and bufVX loop, a missing memo column is tolerated
                        // here: the exception is swallowed and the later memo assignments are
                        // skipped.
                        try
                        {
                            string titre = "bufMemo1";
                            if (reader[titre] != null)
                                tvto.bufMemo1 = reader[titre].ToString();
                            else
                                tvto.bufMemo1 = null;

                            titre = "bufMemo2";
                            if (reader[titre] != null)
                                tvto.bufMemo2 = reader[titre].ToString();
                            else
                                tvto.bufMemo2 = null;
                        }
                        catch
                        { }
                        // ok is set to 1 only after a row was read.
                        ok = 1;
                    }
                    reader.Close();
                    reader.Dispose();
                    

                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("chargeOptionsCE error=" + error.ToString());
            }
            finally
            {
                if (connexion != null)
                {
                    if (connexion.State == System.Data.ConnectionState.Open) connexion.Close();
                    connexion.Dispose();
                }
                
            }
            return tvto;
                
        }


        /// <summary>
        /// Writes the admin credentials kept in bufSX1 (user) and bufSX2 (password) of company_ID's
        /// mainOptions row, the two columns that sauveOptionsSQL never writes. An empty password
        /// updates only the user and keeps the stored password; a non-empty one replaces both.
        /// Nothing is inserted, so if the row is missing, the UPDATE changes no rows. The outcome
        /// is reported only through error and the log.
        /// </summary>
        public void sauveAdminCredentialsSQL(string user, string password, int company_ID)
        {

            string myQuery;
            SqlCommand requeteSQL;

            error = null;
            
            SqlConnection connexion = null;
            AjouteDebugSQL("sauveAdminCredentialsSQL user=" + user);
            try
            {
                connexion = new SqlConnection(myConnectionString);
                if (connexion != null)
                {
                    connexion.Open();

                    if (password != "")
                    { 
                        myQuery = "UPDATE mainOptions SET mainOptions.[bufSX1]=@bufSX1,mainOptions.[bufSX2]=@bufSX2 WHERE ((mainOptions.company_ID)=" + company_ID.ToString() + ");";
                        // The logged query shows the company ID but not the user or password,
                        // which travel as parameters.
                        AjouteDebugSQL("sauveAdminCredentialsSQL myQuery=" + myQuery);
                        requeteSQL = new SqlCommand(myQuery); requeteSQL.Connection = connexion;

                        if (user == "") requeteSQL.Parameters.Add("@bufSX1", SqlDbType.NVarChar, 255).Value = "";
                        else requeteSQL.Parameters.Add("@bufSX1", SqlDbType.NVarChar, 255).Value = user;

                        if (password == "") requeteSQL.Parameters.Add("@bufSX2", SqlDbType.NVarChar, 255).Value = "";
                        else requeteSQL.Parameters.Add("@bufSX2", SqlDbType.NVarChar, 255).Value = password;
                    }
                    else
                    {
                        myQuery = "UPDATE mainOptions SET mainOptions.[bufSX1]=@bufSX1 WHERE ((mainOptions.company_ID)=" + company_ID.ToString() + ");";
                        AjouteDebugSQL("sauveAdminCredentialsSQL1 myQuery=" + myQuery);

                        requeteSQL = new SqlCommand(myQuery); requeteSQL.Connection = connexion;

                        if (user == "") requeteSQL.Parameters.Add("@bufSX1", SqlDbType.NVarChar, 255).Value = "";
                        else requeteSQL.Parameters.Add("@bufSX1", SqlDbType.NVarChar, 255).Value = user;
                    }

                    requeteSQL.Connection = connexion;
                    requeteSQL.ExecuteNonQuery();
                    requeteSQL.Dispose();

                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("sauveAdminCredentialsSQL error=" + error.ToString());
            }
            finally
            {
                if (connexion != null)
                {
                    if (connexion.State == System.Data.ConnectionState.Open) connexion.Close();
                    connexion.Dispose();
                }
            }
        }

        /// <summary>
        /// Saves all options for company_ID except bufSX1 and bufSX2, first inserting the
        /// mainOptions row if none exists so that the UPDATE has a row to change.
        /// </summary>
        public void sauveOptionsSQL(TVTOptionsEVW tvto, int company_ID)
        {
            string myQuery;
            int i;

            error = null;
            
            SqlConnection connexion = null;
            try
            {
                connexion = new SqlConnection(myConnectionString);
                if (connexion != null)
                {
                    connexion.Open();
                    //Verifie qu'il y a le bon ID
                    myQuery = "SELECT * FROM mainOptions WHERE ((mainOptions.company_ID)=" + company_ID.ToString() + ");";

                    SqlCommand requeteSQL = new SqlCommand(myQuery);
                    requeteSQL.Connection = connexion;
                    bool problem = false;
                    SqlDataReader reader = requeteSQL.ExecuteReader();
                    // No row means the row must be created. The reader is closed before the INSERT
                    // because the connection cannot run another command while a reader is open on
                    // it.
                    if (!reader.Read())
                    {
                        problem = true;
                    }
                    reader.Close();
                    reader.Dispose();
                    if (problem)
                    {
                        AjouteDebugSQL("cannot find Options in mainOptions Table. ReCreate Options for this company");
                        myQuery = "INSERT INTO mainOptions([company_ID]) VALUES (";
                        myQuery = myQuery + "'"+ company_ID.ToString()+ "');" ;
                        requeteSQL = new SqlCommand(myQuery);
                        requeteSQL.Connection = connexion;
                        requeteSQL.ExecuteNonQuery();
                        requeteSQL.Dispose();
                    }

                     // For optionsNumber 3 and company 7, the finished text is: UPDATE mainOptions
                     // SET tvtoolsLocalDir=@tvtoolsLocalDir, mainOptions.[bufVX1]='0',
                     // mainOptions.[bufVX2]='0', mainOptions.[bufVX3]='0',
                     // mainOptions.[bufSX3]=@bufSX3, mainOptions.[bufMemo1]=@bufMemo1,
                     // mainOptions.[bufMemo2]=@bufMemo2 WHERE ((mainOptions.company_ID)=7);
                     myQuery = "UPDATE mainOptions SET ";
                    
                    myQuery += "tvtoolsLocalDir=@tvtoolsLocalDir,";

                    for (i = 0; i < tvto.optionsNumber; i++)
                    {
                        // Every bufVX column from 1 to optionsNumber is written, with its integer
                        // placed straight into the SQL text as a quoted literal followed by a
                        // comma.
                        myQuery = myQuery + " mainOptions.[" + "bufVX" + (i + 1).ToString() + "]='" + tvto.bufVX[i].ToString() + "',";
                    }
                    //les deux premiers sont le login et le password admin d'où pas modif ici
                    for (i = 2; i < tvto.optionsNumber; i++)
                    {
                        // Starting at index 2 gives placeholders only to bufSX3 and up. This start
                        // must match the parameter loop below, since each @bufSXn in the text
                        // needs exactly one parameter.
                        myQuery = myQuery + " mainOptions.[" + "bufSX" + (i + 1).ToString() + "]=@" + "bufSX" + (i + 1).ToString() + ",";
                    }

                    myQuery = myQuery + " mainOptions.[bufMemo1]=@bufMemo1,";
                    // bufMemo2 comes last with no trailing comma, so the commas after the earlier
                    // items stay valid before WHERE.
                    myQuery = myQuery + " mainOptions.[bufMemo2]=@bufMemo2 ";

                    myQuery = myQuery + "WHERE ((mainOptions.company_ID)=" + company_ID.ToString() + ");";

                    requeteSQL = new SqlCommand(myQuery);
                    requeteSQL.Parameters.Add("@tvtoolsLocalDir", SqlDbType.NVarChar, 50).Value = tvto.tvtoolsLocalDir;

                  
                    for (i = 2; i < tvto.optionsNumber; i++)
                    {
                        string tit = "@" + "bufSX" + (i + 1).ToString();
                        // Null strings are stored as empty strings.
                        if (tvto.bufSX[i] == null)
                            requeteSQL.Parameters.Add(tit, SqlDbType.NVarChar, 255).Value = "";
                        else
                        {
                            requeteSQL.Parameters.Add(tit, SqlDbType.NVarChar, 255).Value = tvto.bufSX[i];
                        }
                    }

                    if (tvto.bufMemo1 == null || tvto.bufMemo1 == "")
                        requeteSQL.Parameters.Add("@bufMemo1", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        // The declared size is twice (length + 1), so a 100-character memo is
                        // declared as 202. Empty or null memos are sent as "" with size 255.
                        int size = tvto.bufMemo1.Length;
                        size = size + 1;
                        requeteSQL.Parameters.Add("@bufMemo1", SqlDbType.NVarChar, size * 2).Value = tvto.bufMemo1;
                    }
                    if (tvto.bufMemo2 == null || tvto.bufMemo2 == "")
                        requeteSQL.Parameters.Add("@bufMemo2", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int size = tvto.bufMemo2.Length;
                        size = size + 1;
                        requeteSQL.Parameters.Add("@bufMemo2", SqlDbType.NVarChar, size *2).Value = tvto.bufMemo2;
                    }

                    requeteSQL.Connection = connexion;
                    requeteSQL.ExecuteNonQuery();
                    requeteSQL.Dispose();

                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("sauveOptionsCE error=" + error.ToString());
            }
            finally
            {
                if (connexion != null)
                {
                    if (connexion.State== System.Data.ConnectionState.Open)  connexion.Close();
                    connexion.Dispose();
                }
               
            }
        }

    }
}
