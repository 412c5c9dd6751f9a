/*
 * Routes each database operation of TVToolsLocalDatabase to its SQL Server implementation
 * according to TVT.typeDB, which the constructor also uses to build the connection string. Reads
 * and most methods that return a value forward for typeDB 1 and 2. Every void wrapper forwards
 * only for 2. Other typeDB values fall back to a neutral result such as null, 0, false, an empty
 * string or an empty list. Field definition batches are saved directly with SqlClient: one
 * connection per batch, each queued change applied in order, and value rows cleared from the table
 * that matches the field type. Template XML names are read from disk, either as a flat list or as
 * a numbered tree of folders and files.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Web;
using System.Xml.Serialization;
using QuaviZo.sources;
using ChilkatNative = Chilkat;

// namespace and classes without GUI

namespace QuaviZo.sources
{
	public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Deletes every stored value of one field (numeroChamp = compteur) from the value table
        /// that matches the field type code tc. The caller supplies an already open connection and
        /// keeps ownership of it. Codes 41 to 79 are first folded to 1 and codes 101 to 139 to 0,
        /// so tc = 55 clears RensNum and tc = 120 clears RensString. Codes that end up outside 0 to
        /// 5, such as 80 or 140, delete nothing.
        /// </summary>
        public void vireIDRensFieldWindowSQL(ref System.Data.SqlClient.SqlConnection myConnection, int tc, int compteur)
        {
            // Both ranges exclude their ends: 40 and 80 stay unchanged and match no case below,
            // while 41 becomes 1.
            if (tc > 40 && tc < 80)
                tc = 1;

            if (tc > 100 && tc < 140)
                tc = 0;

            switch (tc)
            {
                // Type 0 values are kept in RensString.
                case 0:
                    var myCommand1 = new System.Data.SqlClient.SqlCommand("DELETE FROM RensString WHERE ((numeroChamp)=" + compteur.ToString() + ");");
                    myCommand1.Connection = myConnection;
                    myCommand1.ExecuteNonQuery();
                    break;

                // Types 1, 2 and 3 share RensNum. A type change among them, handled by the
                // modification branch of effectueModifsIDRensFieldWindowSQL, still clears the
                // field's RensNum rows.
                case 1:
                case 2:
                case 3:
                    var myCommand2 = new System.Data.SqlClient.SqlCommand("DELETE FROM RensNum WHERE ((numeroChamp)=" + compteur.ToString() + ");");
                    myCommand2.Connection = myConnection;
                    myCommand2.ExecuteNonQuery();
                    break;

                // Type 4 values are kept in RensMemo and type 5 values in RensDate.
                case 4:
                    var myCommand3 = new System.Data.SqlClient.SqlCommand("DELETE FROM RensMemo WHERE ((numeroChamp)=" + compteur.ToString() + ");");
                    myCommand3.Connection = myConnection;
                    myCommand3.ExecuteNonQuery();
                    break;

                case 5:
                    var myCommand4 = new System.Data.SqlClient.SqlCommand("DELETE FROM RensDate WHERE ((numeroChamp)=" + compteur.ToString() + ");");
                    myCommand4.Connection = myConnection;
                    myCommand4.ExecuteNonQuery();
                    break;
            }
        }

        /// <summary>
        /// Applies one queued change to a RensFields definition over the caller's open connection,
        /// chosen by vl.Action: 2 deletes, 0 updates and 1 inserts; any other action does nothing.
        /// A delete, or an update that changes the type, also clears the field's stored values
        /// through vireIDRensFieldWindowSQL. An insert stores the new key into vl. Exceptions are
        /// not caught here, so a failing statement ends the caller's loop.
        /// </summary>
        public void effectueModifsIDRensFieldWindowSQL(ref System.Data.SqlClient.SqlConnection myConnection, valiseAModifIDRens vl)
        {
            string sqlCmd;
            System.Data.SqlClient.SqlCommand myCommand;
            switch (vl.Action)
            {
                case 2: // effacement
                    // The definition row is removed first, then its values, using the field's
                    // current typeChamp. CompteurNomsChamps serves both as the definition key and
                    // as the numeroChamp of the value tables.
                    sqlCmd = "DELETE FROM RensFields WHERE ((CompteurNomsChamps)=" + vl.CompteurNomsChamps.ToString() + ");";
                    myCommand = new System.Data.SqlClient.SqlCommand(sqlCmd);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    vireIDRensFieldWindowSQL(ref myConnection, vl.typeChamp, vl.CompteurNomsChamps);
                    break;

                case 0: // modification
                    // Name and paramSEI go through parameters, while type, order and category ids
                    // are written into the text as quoted strings from their ToString values; for
                    // example, typeChamp 4 becomes '4'.
                    sqlCmd = "UPDATE RensFields SET [nomChamp]=@nomChamp,[paramSEI]=@paramSEI,[typeChamp]='" + vl.typeChamp.ToString() + "',[ordreChamp]='" + vl.ordreChamp.ToString() + "',[typeCategorieID]='" + vl.typeCategorieID.ToString() + "' WHERE (([CompteurNomsChamps])=" + vl.CompteurNomsChamps.ToString() + ");";

                    // The logged text shows the @nomChamp and @paramSEI placeholders, not their
                    // values.
                    TVT.AjouteDebug("update effectueModifsIDRensField:" + sqlCmd);

                    myCommand = new System.Data.SqlClient.SqlCommand(sqlCmd);

                    // A null or empty name is stored as an empty string rather than NULL, with a
                    // fixed declared size of 255.
                    if (vl.nomsChamp == null || vl.nomsChamp == "")
                        myCommand.Parameters.Add("@nomChamp", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        // The declared size is (Length + 1) * 2, which is never below the string
                        // length, so the value is not cut. For "Titre" (5 characters) the size is
                        // 12.
                        int l = vl.nomsChamp.Length;
                        l++;
                        myCommand.Parameters.Add("@nomChamp", System.Data.SqlDbType.NVarChar, l * 2).Value = vl.nomsChamp;
                    }

                    // paramSEI follows the same rule: an empty string for null or empty input,
                    // otherwise a size of twice its length plus one.
                    if (vl.paramSEI == null || vl.paramSEI == "")
                        myCommand.Parameters.Add("@paramSEI", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int l = vl.paramSEI.Length;
                        l++;
                        myCommand.Parameters.Add("@paramSEI", System.Data.SqlDbType.NVarChar, l * 2).Value = vl.paramSEI;

                    }
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    // After the definition is saved with its new type, the values kept under the
                    // old type's table are deleted, not moved. For example, oldTypeChamp 5 and
                    // typeChamp 0 clear the field's RensDate rows and leave RensString untouched.
                    if (vl.typeChamp != vl.oldTypeChamp)
                        vireIDRensFieldWindowSQL(ref myConnection, vl.oldTypeChamp, vl.CompteurNomsChamps);
                    break;

                case 1: // ajout

                    // The insert sets only name, type, order and category. paramSEI is not written
                    // for new fields, and the key comes from the database.
                    sqlCmd = "INSERT INTO RensFields([nomChamp],[typeChamp],[ordreChamp],[typeCategorieID]) VALUES (@nomChamp,";
                    sqlCmd = sqlCmd + "'" + vl.typeChamp.ToString() + "',";
                    sqlCmd = sqlCmd + "'" + vl.ordreChamp.ToString() + "',";
                    sqlCmd = sqlCmd + "'" + vl.typeCategorieID.ToString() + "');";

                    TVT.AjouteDebug("ajoute effectueModifsIDString:" + sqlCmd);
                    myCommand = new System.Data.SqlClient.SqlCommand(sqlCmd);

                    // Same parameter sizing as the update branch: 255 for empty input, (Length +
                    // 1) * 2 otherwise.
                    if (vl.nomsChamp == null || vl.nomsChamp == "")
                        myCommand.Parameters.Add("@nomChamp", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int l1 = vl.nomsChamp.Length;
                        l1++;
                        myCommand.Parameters.Add("@nomChamp", System.Data.SqlDbType.NVarChar, l1 * 2).Value = vl.nomsChamp;
                    }
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    // The same command object is reused, so its connection and its @nomChamp
                    // parameter stay attached; the SELECT does not refer to the parameter.
                    // @@Identity gives the last identity value produced on this connection, which
                    // is then stored into vl.CompteurNomsChamps.
                    sqlCmd = "Select @@Identity";
                    myCommand.CommandText = sqlCmd;
                    vl.CompteurNomsChamps = Convert.ToInt32(myCommand.ExecuteScalar());
                    break;
            }
        }

        /// <summary>
        /// Saves a batch of field definition changes. It returns at once when the batch or its list
        /// is null or empty. Otherwise it opens one connection on myConnectionString and applies
        /// each entry of va.vAL in list order. There is no transaction, so if entry 3 of 5 throws,
        /// entries 1 and 2 stay applied and entries 4 and 5 are skipped. The message goes to error
        /// and the debug log instead of reaching the caller.
        /// </summary>
        public void sauveIDRensFieldWindowSQL(valiseAModifIDRensDef va)
        {
            if (va == null || va.vAL == null || va.vAL.Count == 0)
                return;

            System.Data.SqlClient.SqlConnection myConnection = null;
            // The tick count is masked to non-negative; the duration at the end is the difference
            // of two masked readings, in milliseconds.
            int t1 = Environment.TickCount & Int32.MaxValue;
            // connection to database
            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    int i = 0;

                    for (i = 0; i < va.vAL.Count; i++)
                        effectueModifsIDRensFieldWindowSQL(ref myConnection, va.vAL[i]);
                }
            }
            catch (Exception E)
            {
                // Only the message is kept and the exception is not rethrown, so callers learn of
                // a failure through error. error is not cleared on success, so a value left by an
                // earlier call remains.
                error = E.Message;
                TVT.AjouteDebug(error);
            }
            finally
            {
                // The connection is closed and disposed on every path, including when Open itself
                // threw.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }

            // The duration is logged only when TVT.traceDuration is set.
            if (TVT.traceDuration)
            {
                var dur = (Environment.TickCount & Int32.MaxValue) - t1;
                TVT.AjouteDebug("sauveIDRensFieldWindow: duration of SQL: " + dur.ToString() + "ms");
            }

            // This end marker is logged on every path past the early return, whether the batch
            // succeeded or failed.
            TVT.AjouteDebug("effectueModifsID fin");
        }

        /// <summary>
        /// Saves list definitions and list entries over one connection. va.vAL and va.vAL1 must
        /// both be non-null, but either may be empty. Every entry of vAL goes through
        /// effectueModifsIDDefWindowSQL before any entry of vAL1 goes through
        /// effectueModifsIDListesWindowSQL. Errors, timing and cleanup follow the same pattern as
        /// sauveIDRensFieldWindowSQL: a failure stops the remaining entries, leaves earlier ones
        /// applied and is reported only through error and the log.
        /// </summary>
        public void sauveIDListesWindowSQL(valiseAModifIDListeDef va)
        {
            if (va == null || va.vAL == null || va.vAL1 == null)
                return;

            System.Data.SqlClient.SqlConnection myConnection = null;
            int t1 = Environment.TickCount & Int32.MaxValue;
            // connection to database
            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    int i;

                    for (i = 0; i < va.vAL.Count; i++)
                        effectueModifsIDDefWindowSQL(ref myConnection, va.vAL[i]);

                    for (i = 0; i < va.vAL1.Count; i++)
                        effectueModifsIDListesWindowSQL(ref myConnection, va.vAL1[i]);
                }
            }
            catch (Exception E)
            {
                error = E.Message;
                TVT.AjouteDebug(error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                var dur = (Environment.TickCount & Int32.MaxValue) - t1;
                TVT.AjouteDebug("sauveIDListesWindow: duration of SQL: " + dur.ToString() + "ms");
            }

            // The end marker text is the same as in sauveIDRensFieldWindowSQL, so the log alone
            // does not tell which save finished.
            TVT.AjouteDebug("effectueModifsID fin");
        }

        /// <summary>
        /// Parses an integer with int.Parse under the current culture and returns 0 instead of
        /// throwing. null or "" gives 0, "42" gives 42, "abc" gives 0, and "9999999999" gives 0
        /// because the overflow is caught. A real 0 and a failed parse therefore look the same to
        /// the caller.
        /// </summary>
        public int myIntParse(string source)
        {
            if (source == null || source == "")
                return 0;

            try
            {
                return int.Parse(source);
            }
            catch
            {
            }
            return 0;
        }

       /// <summary>
       /// Set from the constructor's fromWho1 argument.
       /// </summary>
       public string fromWho = "";
        /// <summary>
        /// Stores the shared TVT object, whose typeDB selects the backend for the methods below.
        /// The connection strings are built only when typeDB is 2; for 0 and 1 they are not
        /// assigned here. The string is "Data Source = " plus dataSource, then Trusted_Connection =
        /// true or, when TVT.sqlOptions is not empty, those options instead, then catalog TVTools
        /// or prefix_TVTools. For example, "srv" with prefix "demo" and no options gives "Data
        /// Source = srv; Trusted_Connection = true; Initial Catalog = demo_TVTools".
        /// </summary>
        public TVToolsLocalDatabase(masterTVTClass TVT1, string dataSource, string fromWho1)
        {
            TVT = TVT1;
            fromWho = fromWho1;
            switch (TVT.typeDB)
            {
                case 0:
                    break;

                case 1:
                    break;

                case 2:
                    myConnectionString = "Data Source = " + dataSource;

                    if (TVT.sqlOptions == "")
                    {
                        if (TVT.sqlPrefix != "")
                            myConnectionString = myConnectionString + "; Trusted_Connection = true; Initial Catalog = " + TVT.sqlPrefix + "_TVTools";
                        else
                            myConnectionString += "; Trusted_Connection = true; Initial Catalog = TVTools";
                    }
                    else
                    {
                        if (TVT.sqlPrefix != "")
                            myConnectionString = myConnectionString + ";" + TVT.sqlOptions + "; Initial Catalog = " + TVT.sqlPrefix + "_TVTools";
                        else
                            myConnectionString = myConnectionString + ";" + TVT.sqlOptions + "; Initial Catalog = TVTools";
                    }
                    // Reads and writes use the same connection string after construction.
                    myConnectionStringRead = myConnectionString;
                    break;
            }
            // error starts cleared and ok starts at 0 for every backend type.
            error = null;
            ok = 0;
        }

        ~TVToolsLocalDatabase()
        {
        }

        /// <summary>
        /// Types 1 and 2 return repairDatabaseSQL's result. Any other type runs nothing and returns
        /// an empty string.
        /// </summary>
        public string repairDatabase(bool mode)
        {
            switch (TVT.typeDB)
            {
                case 0:
                    break;

                case 1:
                case 2:
                    return repairDatabaseSQL(mode);
            }
            return "";
        }

        /// <summary>
        /// Only typeDB 2 updates the schema; 0, 1 and unknown values return the empty string that
        /// cr starts with.
        /// </summary>
        public string updateDatabaseDefinition()
        {
            string cr="";
            switch (TVT.typeDB)
            {
                case 0:
                case 1:
                    break;

                case 2:
                    cr = updateDatabaseDefinitionSQL();
                    break;
            }

            return cr;
        }


        /// <summary>
        /// Types 1 and 2 connect through ConnectSQL with its last flag false. Any other type gets a
        /// neutral result: prot and BDDID set to 0, error cleared and "0" returned, with codeServer
        /// left as passed.
        /// </summary>
        public string Connect(string myPassword, string myCompany, ref int BDDID, string user, ref string codeServer, ref int prot)
        {
            switch (TVT.typeDB)
            {
                case 0:
                
                    break;

                case 1:
                case 2:
                    return ConnectSQL(myPassword, myCompany, ref BDDID, user, ref codeServer, ref prot, false);
            }
            prot = 0;
            error = null;
            string s = "0";
            BDDID = 0;
            return s;
        }

        /// <summary>
        /// Null is returned for typeDB 0 or any unknown type, so callers must handle a missing
        /// options object.
        /// </summary>
        public TVTOptionsEVW CreateOptions(int company_ID, int masterCompany_ID)
        {

            switch (TVT.typeDB)
            {
                case 0:                  
                    break;

                case 1:
                case 2:
                    return CreateOptionsSQL(company_ID, masterCompany_ID);
            }
            return null;
        }

        public TVTOptionsEVW chargeOptions(int company_ID, bool special)
        {           
            switch (TVT.typeDB)
            {
                case 0:                 
                    break;

                case 1:
                case 2:
                    return chargeOptionsSQL(company_ID, special);
            }
            return null;
        }
        /// <summary>
        /// As with the other void wrappers below, only typeDB 2 reaches the database; type 1 falls
        /// into an empty case and does nothing.
        /// </summary>
        public void sauveAdminCredentials(string user, string password, int company_ID)
        {
            switch (TVT.typeDB)
            {
                case 0:                
                    break;

                case 1:
                    break;

                case 2:
                    sauveAdminCredentialsSQL(user, password, company_ID);
                    break;
            }
        }
        /// <summary>
        /// For types 0 and 1 the options are dropped without any error being set.
        /// </summary>
        public void sauveOptions(TVTOptionsEVW tvto, int company_ID)
        {
            switch (TVT.typeDB)
            {
                case 0:
                    break;

                case 1:
                    break;

                case 2:
                    sauveOptionsSQL(tvto, company_ID);
                    break;
            }
           
        }

        /// <summary>
        /// Null for any type other than 1 and 2.
        /// </summary>
        public TVTUserOptions chargeUserOptions(int userNum)
        {
           
            switch (TVT.typeDB)
            {
                case 0:                 
                    break;

                case 1:
                case 2:
                    return chargeUserOptionsSQL(userNum);
            }
            return null;
        }

        public void sauveUserOptions(TVTUserOptions tvto, int userNum, int BDDID)
        {
            switch (TVT.typeDB)
            {
                case 0:
                    break;

                case 1:
                    break;

                case 2:
                    sauveUserOptionsSQL(tvto, userNum, BDDID);
                    break;
            }
        }


        /// <summary>
        /// Returns an empty list rather than null when no SQL backend is selected, so callers can
        /// iterate without a null check.
        /// </summary>
        public List<Schedule> chercheSemaine(DateTime debutJournee, int levelID, int dayNumber, int mode)
        {
            switch (TVT.typeDB)
            {
                case 0:                   
                    break;

                case 1:
                case 2:
                    return chercheSemaineSQL( debutJournee, levelID, dayNumber, mode);
            }
            return new List<Schedule>();
        }

        public void modifieScheduleDemo(int id)
        {
            switch (TVT.typeDB)
            {
                case 0:
                    break;

                case 1:
                    break;

                case 2:
                    modifieScheduleDemoSQL(id);
                    break;
            }
        }



        /// <summary>
        /// Checks whether a schedule exists for a marker date derived from type. Types 1 and 2
        /// forward the date, levelID and mustDelete to trouveSiScheduleExisteSQL; other backends
        /// report 0.
        /// </summary>
        public int trouveSiScheduleExiste(int type, string curDate, int levelID, bool mustDelete)
        {
            DateTime curd = new DateTime(1900, 1, 1);
            // Type 1 gives 1 January 1900, and types 10 to 16 give 1 to 7 February 1900, so type
            // 13 gives 4 February 1900. Any other type keeps the 1 January default, the same date
            // as type 1.
            switch (type)
            {
                case 1:
                    curd = new DateTime(1900, 1, 1);
                    break;

                case 10:
                    curd = new DateTime(1900, 2, 1);
                    break;

                case 11:
                    curd = new DateTime(1900, 2, 2);
                    break;

                case 12:
                    curd = new DateTime(1900, 2, 3);
                    break;

                case 13:
                    curd = new DateTime(1900, 2, 4);
                    break;

                case 14:
                    curd = new DateTime(1900, 2, 5);
                    break;

                case 15:
                    curd = new DateTime(1900, 2, 6);
                    break;

                case 16:
                    curd = new DateTime(1900, 2, 7);
                    break;
            }

            switch (TVT.typeDB)
            {
                case 0:                 
                    break;

                case 1:
                case 2:
                    return trouveSiScheduleExisteSQL(curd, levelID,mustDelete);
            }
            return 0;
        }

        /// <summary>
        /// Only typeDB 2 records the encoding state of a media item.
        /// </summary>
        public void updateMediaItemsEncoded(int compteur, int level)
        {
            switch (TVT.typeDB)
            {
                case 0:
                    break;

                case 1:
                    break;

                case 2:
                    updateMediaItemsEncodedSQL(compteur, level);
                    break;
            }
        }


        public void resetThumbnails(string TVToolsDir, string VideosDir)
        {
        }
        /// <summary>
        /// Passes fixed values 0 and "" for the last two parameters of getMediaItemsListSQL.
        /// </summary>
        public List<MediaItems> getMediaItemsList(int company_ID,TVTUser user)
        {
            switch (TVT.typeDB)
            {
                case 0:                  
                    break;

                case 1:
                case 2:
                    return getMediaItemsListSQL(company_ID,user, 0, "");
            }
            return new List<MediaItems>();
        }

        /// <summary>
        /// There is no case 0, so type 0 and unknown types fall through to null.
        /// </summary>
        public MediaItems getMediaItem(int numID)
        {
            switch (TVT.typeDB)
            {
                case 1:
                case 2:
                    return getMediaItemSQL(numID);
            }
            return null;
        }


        public void updateLevelMediaItems(int compteur, int level)
        {
            switch (TVT.typeDB)
            {
                case 0:                   
                    break;

                case 1:
                    break;

                case 2:
                    updateLevelMediaItemsSQL(compteur, level);
                    break;
            }
        }

        /// <summary>
        /// Shortens a name to fit len characters. It returns "" for a null or empty name or when
        /// len is 5 or less. A name longer than len - 5 keeps its first len - 5 characters plus
        /// "...", giving len - 2 characters. For example, "Bonjour le monde" (16 characters) with
        /// len 10 becomes "Bonjo...". Shorter names are returned unchanged.
        /// </summary>
        public string valideLongueur(string name,int len)
        {
            string name2 = "";
            if (name != null && name != "" && len > 5)
            {
                
                        if (name.Length > (len - 5))
                            name2 = name.Substring(0, len-5) +"...";
                        else
                            name2 = name;
                    
            }
            return name2;
        }

        public void sauveLogs(logs log, int idUser)
        {
            switch (TVT.typeDB)
            {
                case 0:                   
                    break;

                case 1:
                    break;

                case 2:
                    sauveLogsSQL(log,idUser);
                    break;
            }
        }

        /// <summary>
        /// The third argument to updateModifsMediaItemsSQL is fixed at 0.
        /// </summary>
        public void updateModifsMediaItems(MediaItems mi,  int idUser)
        {
           
            switch (TVT.typeDB)
            {
                case 0:                   
                    break;

                case 1:
                    break;

                case 2:
                    updateModifsMediaItemsSQL(mi, idUser, 0);
                    break;
            }
        }

        public void MediaItemsDelete(int id,int dirType,int idUser,string name)
        {
            switch (TVT.typeDB)
            {
                case 0:                   
                    break;

                case 1:
                    break;

                case 2:
                    MediaItemsDeleteSQL(id,dirType,idUser,name);
                    break;
            }
        }

        /// <summary>
        /// case 1 has no statements, so it falls through to case 2 and both forward to
        /// createRootDirectorySQL. Type 0 gets an empty MediaItems object rather than null.
        /// </summary>
        public MediaItems createRootDirectory(string dirName, string name, int company_ID)
        {
            switch (TVT.typeDB)
            {
                case 0:                   
                    break;

                case 1:

                case 2:
                    return createRootDirectorySQL(dirName, name, company_ID);
            }

            return new MediaItems();
        }

        /// <summary>
        /// Same fall-through as createRootDirectory. user defaults to an empty string and is
        /// forwarded unchanged.
        /// </summary>
        public MediaItems createMediaItems(int level, int type, int dirType, int company_ID, string name, string filename, int duration, int encoded, string user ="")
        {
            switch (TVT.typeDB)
            {
                case 0:                  
                    break;

                case 1:

                case 2:
                    return createMediaItemsSQL( level,  type,  dirType,  company_ID,  name,  filename,  duration,  encoded,  user);
            }

            return new MediaItems();
        }


        public void setMediaItemsDuration(int numID, int duration)
        {
            switch (TVT.typeDB)
            {
                case 0:                   
                    break;
                case 1:
                    break;

                case 2:
                    setMediaItemsDurationSQL(numID, duration);
                    break;
            }
        }


        /// <summary>
        /// Lists the *.xml files directly inside tvtoolsDir\TVTSTemplate and returns their names
        /// without folder or extension. Subfolders are not searched.
        /// </summary>
        public List<string> chercheTVTSTemplate(string tvtoolsDir)
        {
            List<string> arrayStr = null;
            string basep = tvtoolsDir +
                         "\\TVTSTemplate";
            try
            {
                string[] fileEntries = Directory.GetFiles(basep, "*.xml");
                foreach (string fileName in fileEntries)
                {
                    // Only backslash counts as a separator. The last dot starts the extension, so
                    // "menu.v2.xml" yields "menu.v2".
                    string s1 = fileName.Substring(fileName.LastIndexOf('\\') + 1);
                    int p1 = s1.LastIndexOf('.');
                    if (p1 != -1)
                        s1 = s1.Substring(0, p1);
                    // The list is created on the first file, so a folder with no XML files, or a
                    // folder error caught below, returns null instead of an empty list.
                    if (arrayStr == null)
                        arrayStr = new List<string>();
                    arrayStr.Add(s1);
                }
            }
            catch
            {
            }
            return arrayStr;
        }

        /// <summary>
        /// Builds a flat list describing a folder tree, depth first. Each element's level holds its
        /// parent's id (master), and ids come from the shared counter curID. For example, with
        /// curID = 1, a subfolder A holding x.xml and a file y.xml give A id 1, x id 2 with level
        /// 1, and y id 3 with level master.
        /// </summary>
        public void chercheTVTSTemplate2(string dir, ref List<TemplateListElement> res,int master, ref int curID)
        {
            
            // Errors are swallowed: a failure partway leaves the elements already added in res.
            // Each recursive call has its own catch, so a failing subfolder does not stop its
            // parent from listing the rest.
            try
            {
                string[] fileEntries0 = Directory.GetDirectories(dir);
                foreach (string fileName0 in fileEntries0)
                {
                    string s0 = fileName0.Substring(fileName0.LastIndexOf('\\') + 1);
                    // A subfolder named temp, in any letter case, is skipped together with
                    // everything below it.
                    if (s0.Equals("temp", StringComparison.InvariantCultureIgnoreCase))
                        continue;
                    TemplateListElement tle = new TemplateListElement();
                    tle.name = s0;
                    tle.level = master;
                    // Post-increment: this element takes the current counter value and the shared
                    // counter moves on, so ids stay unique across the whole recursion.
                    tle.id = curID++;
                    // type 1 marks folders; file elements leave type at its default.
                    tle.type = 1;
                    res.Add(tle);
                    // The recursion runs before the next sibling is listed, so a folder's contents
                    // get the ids right after the folder itself.
                    chercheTVTSTemplate2(fileName0, ref res, tle.id, ref curID);
                }

                // Files are listed only after all subfolders and their contents, so within each
                // folder the folder elements precede the file elements in res.
                string[] fileEntries = Directory.GetFiles(dir, "*.xml");
                foreach (string fileName in fileEntries)
                {
                    string s1 = fileName.Substring(fileName.LastIndexOf('\\') + 1);
                    int p1 = s1.LastIndexOf('.');
                    if (p1 != -1)
                        s1 = s1.Substring(0, p1);
                    TemplateListElement tle = new TemplateListElement();
                    tle.name = s1;
                    tle.level = master;
                    tle.id = curID++;
                    res.Add(tle);
                }
            }
            catch
            {
            }

        }
        #region TVTUserProfilePersonalise

        /// <summary>
        /// Type 1 falls through to type 2. Other types get an empty list.
        /// </summary>
        public List<TVTUserProfilePersonalise> getTVTUserProfilePersonaliseList()
        {
            switch (TVT.typeDB)
            {
                case 0:                   
                    break;

                case 1:

                case 2:
                    return getTVTUserProfilePersonaliseListSQL();
            }
            return new List<TVTUserProfilePersonalise>();
        }
        public void TVTUserProfilePersonaliseUpdateProfile(TVTUserProfilePersonalise sl)
        {
            switch (TVT.typeDB)
            {
                case 0:                 
                    break;

                case 1:
                    break;

                case 2:
                    TVTUserProfilePersonaliseUpdateProfileSQL(sl);
                    break;
            }
        }

        /// <summary>
        /// Returns the SQL add's result for types 1 and 2, and 0 otherwise.
        /// </summary>
        public int TVTUserProfilePersonaliseAddProfile(string profile,string profileName)
        {
          
            switch (TVT.typeDB)
            {
                case 0:
                    break;

                case 1:

                case 2:
                    return TVTUserProfilePersonaliseAddProfileSQL(profile,profileName);
            }
            return 0;
        }

        public void TVTUserProfilePersonaliseDelete(int id)
        {
            switch (TVT.typeDB)
            {
                case 0:                   
                    break;

                case 1:
                    break;

                case 2:
                    TVTUserProfilePersonaliseDeleteSQL(id);
                    break;
            }
        }
        #endregion

        #region SLICENSE
        /// <summary>
        /// There is no case 0: any type other than 1 and 2 returns an empty list.
        /// </summary>
        public List<SLicense> getSLicenseList()
        {
            switch (TVT.typeDB)
            {
                case 1:

                case 2:
                    return getSLicenseListSQL();
            }
            return new List<SLicense>();
        }
        public void SLicenseUpdateProfile(SLicense sl)
        {
            switch (TVT.typeDB)
            {
                case 0:                  
                    break;

                case 1:
                    break;

                case 2:
                    SLicenseUpdateProfileSQL(sl);
                    break;
            }
        }

        /// <summary>
        /// Types 1 and 2 return SLicenseAddProfileSQL's result; other types return 0.
        /// </summary>
        public int SLicenseAddProfile(string company,string key1)
        {
          
            switch (TVT.typeDB)
            {
                case 0:
               
                    break;

                case 1:

                case 2:
                    return SLicenseAddProfileSQL(company,key1);
            }
            return 0;
        }

        public void SLicenseDelete(int id)
        {
            switch (TVT.typeDB)
            {
                case 0:                  
                    break;

                case 1:
                    break;

                case 2:
                    SLicenseDeleteSQL(id);
                    break;
            }
        }
        #endregion


        /// <summary>
        /// Passes fixed values 0, 0 and "" for the last three parameters of
        /// getScheduleLevelsListSQL.
        /// </summary>
        public List<ScheduleLevels> getScheduleLevelsList(int company_ID, TVTUser user)
        {
            switch (TVT.typeDB)
            {
                case 1:

                case 2:
                    return getScheduleLevelsListSQL(company_ID,user, 0, 0, "");
            }
            return new List<ScheduleLevels>();
        }
        public void ScheduleLevelsRename(int id,string name)
        {
            switch (TVT.typeDB)
            {
                case 0:                 
                    break;

                case 1:
                    break;

                case 2:
                    ScheduleLevelsRenameSQL(id,name);
                    break;
            }
        }

        public void ScheduleLevelsUpdate(ScheduleLevels sl, int idUser)
        {
            switch (TVT.typeDB)
            {
                case 0:                    
                    break;

                case 1:
                    break;

                case 2:
                    ScheduleLevelsUpdateSQL(sl,idUser);
                    break;
            }
        }

        public void ScheduleLevelsDelete(int id)
        {
            switch (TVT.typeDB)
            {
                case 0:                    
                    break;

                case 1:
                    break;

                case 2:
                    ScheduleLevelsDeleteSQL(id);
                    break;
            }
        }

        /// <summary>
        /// Type 1 falls through to the SQL add along with type 2; the result is 0 for other types.
        /// </summary>
        public int ScheduleLevelsAddSubLevel(int company_ID,int master, string name, string paramSL,int masterLevel)
        {
            switch (TVT.typeDB)
            {
                case 0:                    
                    break;

                case 1:

                case 2:
                    return ScheduleLevelsAddSubLevelSQL(company_ID,master,name,paramSL, masterLevel);
            }
            return 0;
        }

        #region ScheduleGroups
        /// <summary>
        /// Null when the backend is neither 1 nor 2.
        /// </summary>
        public ScheduleGroups getScheduleGroups(int ID)
        {
            switch (TVT.typeDB)
            {
                case 1:

                case 2:
                    return getScheduleGroupsSQL(ID);
            }
            return null;
        }

        public List<ScheduleGroups> getScheduleGroupsList(int company_ID)
        {
            switch (TVT.typeDB)
            {
                case 1:

                case 2:
                    return getScheduleGroupsListSQL(company_ID);
            }
            return new List<ScheduleGroups>();
        }
        public void ScheduleGroupsRename(int id, string name)
        {
            switch (TVT.typeDB)
            {
                case 0:                 
                    break;

                case 1:
                    break;

                case 2:
                    ScheduleGroupsRenameSQL(id, name);
                    break;
            }
        }

        public void updateModifsScheduleGroups(ScheduleGroups mi, int idUser)
        {

            switch (TVT.typeDB)
            {
                case 0:                   
                    break;

                case 1:
                    break;

                case 2:
                    updateModifsScheduleGroupsSQL(mi,idUser);
                    break;
            }
        }

        public void ScheduleGroupsDelete(int id,int dirType)
        {
            switch (TVT.typeDB)
            {
                case 0:                    
                    break;

                case 1:
                    break;

                case 2:
                    ScheduleGroupsDeleteSQL(id,dirType);
                    break;
            }
        }

        /// <summary>
        /// Null for backends other than 1 and 2, so callers must check before using the new group.
        /// </summary>
        public ScheduleGroups ScheduleGroupsAddSubLevel(int company_ID, int master, int type, string name)
        {
            switch (TVT.typeDB)
            {
                case 0:                   
                    break;

                case 1:

                case 2:
                    return ScheduleGroupsAddSubLevelSQL(company_ID, master, type, name);
            }
            return null;
        }

        public ScheduleGroups creeScheduleGroup(string name, int level, int type, int company_ID)
        {
            switch (TVT.typeDB)
            {
                case 0:
                    break;

                case 1:

                case 2:
                    return creeScheduleGroupSQL(name, level, type, company_ID);
            }
            return null;
        }

        /// <summary>
        /// Returns the SQL result for types 1 and 2, and 0 otherwise.
        /// </summary>
        public int ScheduleGroupsCreateGroup(ScheduleGroups sg)
        {
            switch (TVT.typeDB)
            {
                case 0:                    
                    break;

                case 1:

                case 2:
                    return ScheduleGroupsCreateGroupSQL(sg);
            }
            return 0;
        }

        /// <summary>
        /// The fallback depends on compteur: 0 gives null and any other value an empty list.
        /// Callers testing for null therefore see it only for compteur 0 on a non-SQL backend.
        /// </summary>
        public List<SEItem> readAllSEItemOfScheduleGroup(int compteur)
        {
          
            switch (TVT.typeDB)
            {
                case 0:
                 
                    break;

                case 1:

                case 2:
                    return readAllSEItemOfScheduleGroupSQL(compteur);
            }
            if (compteur == 0)
                return null;
            else
                return new List<SEItem>();
        }

        /// <summary>
        /// Defaults to false, meaning the item is not reported as used, when no SQL backend is
        /// selected.
        /// </summary>
        public bool testeSiMediaItemUtilise(int compteur)
        {
            switch (TVT.typeDB)
            {
                case 0:
                    break;

                case 1:

                case 2:
                    return testeSiMediaItemUtiliseSQL(compteur);
            }
            return false;
        }

        public void saveScheduleGroup(ScheduleGroups sg)
        {
            switch (TVT.typeDB)
            {
                case 0:
                    break;

                case 1:
                    break;

                case 2:
                    saveScheduleGroupSQL(sg);
                    break;
            }
        }
        #endregion


        #region CompaniesLevels

        public List<CompaniesLevels> getCompaniesLevelsList(int company_ID)
        {
            switch (TVT.typeDB)
            {
                case 1:

                case 2:
                    return getCompaniesLevelsListSQL(company_ID);
            }
            return new List<CompaniesLevels>();
        }

        /// <summary>
        /// Forwards id and name to matruSQL for typeDB 2 only.
        /// </summary>
        public void matru(int id, string name)
        {
            switch (TVT.typeDB)
            {
                case 0:                   
                    break;

                case 1:
                    break;

                case 2:
                    matruSQL(id, name);
                    break;
            }
        }


        public void CompaniesRename(CompaniesLevels cl)
        {
            switch (TVT.typeDB)
            {
                case 0:                   
                    break;

                case 1:
                    break;

                case 2:
                    CompaniesRenameSQL(cl);
                    break;
            }
        }
        public void CompaniesLevelsRename(int id, string name)
        {
            switch (TVT.typeDB)
            {
                case 0:                   
                    break;

                case 1:
                    break;

                case 2:
                    CompaniesLevelsRenameSQL(id, name);
                    break;
            }
        }

        /// <summary>
        /// Defaults to true when no SQL backend is selected, unlike the false default of
        /// testeSiMediaItemUtilise.
        /// </summary>
        public bool CompaniesLevelsDelete(int id)
        {
            switch (TVT.typeDB)
            {
                case 0:                  
                    break;

                case 1:

                case 2:
                    return CompaniesLevelsDeleteSQL(id);
            }
            return true;
        }

        public void CompaniesLevelsClear(int id,int mode)
        {
            switch (TVT.typeDB)
            {
                case 0:                     
                    break;

                case 1:
                    break;

                case 2:
                    CompaniesLevelsClearSQL(id,mode);
                    break;
            }
        }
        public void CompaniesLevelsAddSubLevel(int master, string name)
        {
            switch (TVT.typeDB)
            {
                case 0:                    
                    break;

                case 1:
                    break;

                case 2:
                     CompaniesLevelsAddSubLevelSQL(master, name);
                    break;
            }
        }
        public void CompaniesAddNewCompany(string name, string password)
        {
            switch (TVT.typeDB)
            {
                case 0:
                    break;

                case 1:
                    break;

                case 2:
                    CompaniesAddNewCompanySQL(name, password);
                    break;
            }
        }
        #endregion


        #region TVTUser
        /// <summary>
        /// import is forwarded, with fixed values 0, 0 and "" for the remaining parameters.
        /// </summary>
        public List<TVTUser> getTVTUserList( int company_ID,bool import)
        {
            switch (TVT.typeDB)
            {
                case 1:

                case 2:
                    return getTVTUserListSQL( company_ID,import, 0, 0, "");
            }
            return new List<TVTUser>();
        }
        /// <summary>
        /// The cannotSaveRights check runs before the backend switch, so a flagged user is never
        /// written, whatever typeDB is.
        /// </summary>
        public void TVTUserUpdate(TVTUser user)
        {
            if (user.cannotSaveRights)
                return;
            switch (TVT.typeDB)
            {
                case 0:                  
                    break;

                case 1:
                    break;

                case 2:
                    TVTUserUpdateSQL(user);
                    break;
            }
        }

        public void TVTUserDelete(int id)
        {
            switch (TVT.typeDB)
            {
                case 0:                   
                    break;

                case 1:
                    break;

                case 2:
                    TVTUserDeleteSQL(id);
                    break;
            }
        }

        public void TVTUserAdd(TVTUser user,int company_ID)
        {
            switch (TVT.typeDB)
            {
                case 0:                    
                    break;

                case 1:
                    break;

                case 2:
                    TVTUserAddSQL(user, company_ID);
                    break;
            }
        }

        /// <summary>
        /// For typeDB 2 the room is read with getRoomSQL(id, 1) and the first element is returned.
        /// A null or empty result, or any other type, yields null.
        /// </summary>
        public Room findRoom(int company_ID, int id)
        {
            switch (TVT.typeDB)
            {
                case 0:
                    break;

                case 1:
                    break;

                case 2:
                    List<Room> ar = getRoomSQL(id,1);
                    if (ar != null && ar.Count > 0)
                        return ar[0];
                    break;
            }
            return null;
        }

        /// <summary>
        /// Same lookup pattern as findRoom, using getBatimentSQL(id, 1).
        /// </summary>
        public Batiment findBatiment(int id)
        {
            switch (TVT.typeDB)
            {
                case 0:
                    break;

                case 1:
                    break;

                case 2:
                    List<Batiment> ar = getBatimentSQL(id, 1);
                    if (ar != null && ar.Count > 0)
                        return ar[0];
                    break;
            }
            return null;
        }

        public void BatimentUpdateUbeeLastModified(int id,int com)
        {
            switch (TVT.typeDB)
            {
                case 0:
                    break;

                case 1:
                    break;

                case 2:
                    BatimentUpdateUbeeLastModifiedSQL(id, com);
                    break;
            }
        }

        public void IPX800UpdateLastModified(int id, int com)
        {
            switch (TVT.typeDB)
            {
                case 0:
                    break;

                case 1:
                    break;

                case 2:
                    IPX800UpdateLastModifiedSQL(id, com);
                    break;
            }
        }
        public void IPX800ValsLastModified(int id,  int i1, int i2, int o1, int o2)
        {
            switch (TVT.typeDB)
            {
                case 0:
                    break;

                case 1:
                    break;

                case 2:
                    IPX800ValsLastModifiedSQL(id, i1, i2, o1, o2);
                    break;
            }
        }

        /// <summary>
        /// Null, not an empty list, is the fallback here, unlike getTVTUserList.
        /// </summary>
        public List<TVTBookingElt> getTVTRoomBookingElts(int company_ID, int id)
        {
            switch (TVT.typeDB)
            {
                case 1:

                case 2:
                    return getTVTRoomBookingEltsSQL(company_ID, id);
            }
            return null;
        }

        public void TVTBookingUpdate(TVTBookingElt user, int company_ID)
        {
            switch (TVT.typeDB)
            {
                case 0:                    
                    break;

                case 1:
                    break;

                case 2:
                    TVTBookingUpdateSQL(user, company_ID);
                    break;
            }
        }

        /// <summary>
        /// mode defaults to 0, whereas findBatiment passes mode 1. Backends other than 1 and 2
        /// return null.
        /// </summary>
        public List<Batiment> getBatiments(int bookingElt, int mode = 0)
        {
            switch (TVT.typeDB)
            {
                case 1:

                case 2:
                    return getBatimentSQL(bookingElt, mode);
            }
            return null;
        }
        public void TVTBookingDelete(int bookingElt)
        {
            switch (TVT.typeDB)
            {
                case 0:                  
                    break;

                case 1:
                    break;

                case 2:
                    TVTBookingDeleteSQL(bookingElt);
                    break;
            }
        }

        #region TVTDashboard
        public List<TVTDashboardItem> getTVTDashboardItemList(int dashboard)
        {
            switch (TVT.typeDB)
            {
              
                case 1:

                case 2:
                    return getTVTDashboardItemListSQL(dashboard);
            }
            return new List<TVTDashboardItem>();
        }
        public void TVTDashboardItemsUpdate(TVTDashboardItem user)
        {
            switch (TVT.typeDB)
            {
                case 0:                   
                    break;

                case 1:
                    break;

                case 2:
                    TVTDashboardItemsUpdateSQL(user);
                    break;
            }
        }



        /// <summary>
        /// The dashboard row is saved first through TVTDashboardUpdate, which writes only for
        /// typeDB 2, and its items afterwards for types 1 and 2. With type 1 the items are saved
        /// but the dashboard row is not. Returns the SQL result, or false for other types.
        /// </summary>
        public bool TVTDashboardItemsUpdateAll(TVTDashboard dashboard)
        {
            TVTDashboardUpdate(dashboard);
            switch (TVT.typeDB)
            {

                case 1:
                case 2:
                    return TVTDashboardItemsUpdateAllSQL(dashboard);
            }
            return false;
        }

        /// <summary>
        /// The id is logged before the backend check, so the log line appears even when nothing is
        /// deleted.
        /// </summary>
        public void TVTDashboardItemDelete(int id)
        {
            TVT.AjouteDebug("TVTDashboardDelete id=" + id.ToString());
            switch (TVT.typeDB)
            {
                case 0:                   
                    break;

                case 1:
                    break;

                case 2:
                    TVTDashboardItemDeleteSQL(id);
                    break;
            }
        }


        public void TVTDashboardItemDeleteAll(TVTDashboard dashboard)
        {

            switch (TVT.typeDB)
            {
                case 0:                    
                    break;

                case 1:
                    break;

                case 2:
                    TVTDashboardItemDeleteAllSQL(dashboard);
                    break;
            }
        }

        public void TVTDashboardItemAdd(TVTDashboardItem user)
        {
            switch (TVT.typeDB)
            {
                case 0:                    
                    break;

                case 1:
                    break;

                case 2:
                    TVTDashboardItemAddSQL(user);
                    break;
            }
        }

        public void TVTDashboardItemAddAll(TVTDashboard dashboard)
        {
            switch (TVT.typeDB)
            {
                case 0:                    
                    break;

                case 1:
                    break;

                case 2:
                    TVTDashboardItemAddAllSQL(dashboard);
                    break;
            }
        }

        public List<TVTDashboard> getTVTDashboardList(int company_ID)
        {
            switch (TVT.typeDB)
            {
             
                case 1:

                case 2:
                    return getTVTDashboardListSQL( company_ID);
            }
            return new List<TVTDashboard>();
        }
        public void TVTDashboardUpdate(TVTDashboard user)
        {
            switch (TVT.typeDB)
            {
                case 0:                   
                    break;

                case 1:
                    break;

                case 2:
                    TVTDashboardUpdateSQL(user);
                    break;
            }
        }

        public void TVTDashboardDelete(int id, int dirType)
        {
            // Logged before the switch, so the line appears for every backend type.
            TVT.AjouteDebug("TVTDashboardDelete id=" + id.ToString());
            switch (TVT.typeDB)
            {
                case 0:                    
                    break;

                case 1:
                    break;

                case 2:
                    TVTDashboardDeleteSQL(id,dirType);
                    break;
            }
        }

        public void TVTDashboardAdd(TVTDashboard user, int company_ID)
        {
            switch (TVT.typeDB)
            {
                case 0:                    
                    break;

                case 1:
                    break;

                case 2:
                    TVTDashboardAddSQL(user, company_ID);
                    break;
            }
        }

        #endregion

        #region TVTLicence
        /// <summary>
        /// dashboard is forwarded with fixed values 0 and "" for the other two parameters.
        /// </summary>
        public List<TVTLicenceItem> getTVTLicenceItemList(int dashboard)
        {
            switch (TVT.typeDB)
            {

                case 1:

                case 2:
                    return getTVTLicenceItemListSQL(dashboard, 0 , "");
            }
            return new List<TVTLicenceItem>();
        }

        /// <summary>
        /// Returns false when no SQL backend is selected.
        /// </summary>
        public bool TVTLicenceItemsUpdateAll(TVTLicence dashboard)
        {
            switch (TVT.typeDB)
            {

                case 1:
                case 2:
                    return TVTLicenceItemsUpdateAllSQL(dashboard);
            }
            return false;
        }


    #endregion

    #endregion

}
}
