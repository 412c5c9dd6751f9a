/*
 * Wraps one database behind company and device operations and routes each call by typeDB. Types 1
 * and 2 hand off to the matching ...CE and ...SQL methods, and any other value runs the OleDb code
 * here against a Jet file. The constructor builds the connection string once, runs the schema
 * check and then chargeOptions. Each OleDb operation opens its own connection from that string,
 * runs its SQL and closes the connection in finally. Connect also upgrades the Jet schema to the
 * current version before it looks up a company. Device registration reads its limits out of the
 * company key through searchKey and extraitMatru.
 */
using System;
using System.Data;
using System.Data.OleDb;

namespace everyWhereDatabase
{
    public partial class TVToolsEveryWhereDatabase
    {
        /// <summary>
        /// File path or server name that the constructor puts into the connection string.
        /// </summary>
        string dataSource = "";
        /// <summary>
        /// Provider and user are set only in the constructor's default (Jet) branch and stay null
        /// for types 1 and 2.
        /// </summary>
        string provider = null;
        string databaseUser = null;
        string databasePassword = null;
        /// <summary>
        /// Built once in the constructor; every OleDb method opens a new connection from it, so
        /// changing dataSource later has no effect.
        /// </summary>
        string myConnectionString = null;
        /// <summary>
        /// Set to 30 in the constructor, matching the length of bufSX and bufVX.
        /// </summary>
        int optionsNumber = 0;

        /// <summary>
        /// Both buffers are null until the constructor allocates 30 entries each.
        /// </summary>
        public int[] bufVX = null;
        public string[] bufSX = null;

        /// <summary>
        /// Backend selector: 1 and 2 send each public call to the ...CE or ...SQL variant, and any
        /// other value takes the Jet/OleDb path in this file.
        /// </summary>
        public int typeDB = 0;
        /// <summary>
        /// Gate for every OleDb operation below, which returns its default at once unless ok is 1;
        /// the constructor sets it to 0.
        /// </summary>
        public int ok;
        /// <summary>
        /// Appends one timestamped line to a fixed log file, creating the file if it is absent. Any
        /// failure, such as a missing folder or a locked file, is swallowed, so logging never
        /// interrupts the caller.
        /// </summary>
        public void AjouteDebug(string mes)
        {
            try
            {
                System.IO.StreamWriter mFs;
                string fn = "c:\\braralin\\log.txt";
                if (System.IO.File.Exists(fn))
                {
                    mFs = System.IO.File.AppendText("" + fn);
                }
                else
                {
                    mFs = System.IO.File.CreateText("" + fn);
                }
                // DateTime.Now.ToString() uses the current culture, so the timestamp format
                // follows the machine's regional settings.
                mFs.WriteLine("" + DateTime.Now.ToString() + ":" + mes);
                mFs.Flush();
                // Closing the writer here releases the file handle, so the next call can open it
                // again.
                mFs.Close();
            }
            catch
            {
            }
        }

        public string debugS = "";
        /// <summary>
        /// Chooses the connection string by type, sizes the buffers, then runs the schema step and
        /// chargeOptions. errorT must come in as null for chargeOptions to run, because that call
        /// is skipped whenever errorT is non-null after the schema step.
        /// </summary>
        public TVToolsEveryWhereDatabase(string mdataSource, int type, string sqlOptions, ref string errorT)
        {
            // Incremented atomically, so instances created on different threads are counted
            // correctly; the finalizer decrements it.
            System.Threading.Interlocked.Increment(ref instanceCount);
            typeDB = type;
            dataSource = mdataSource;
            string myPassword = "<database-password>";
            switch (type)
            {
                // Type 1 connection string has only Data Source and password, with no provider or
                // user.
                case 1: myPassword = "<database-password>"; myConnectionString = "Data Source=" + dataSource + ";Persist Security Info=false;password=" + myPassword + ";"; break;
                // Type 2: with an empty sqlOptions the connection uses Trusted_Connection;
                // otherwise sqlOptions is spliced in unchanged. The catalog name is fixed in both
                // cases.
                case 2: myConnectionString = "Data Source = " + mdataSource; if (sqlOptions == "") myConnectionString += "; Trusted_Connection = true; Initial Catalog = braralinEVW"; else myConnectionString += ";" + sqlOptions + "; Initial Catalog = braralinEVW"; break;
                // Default branch: Jet OLE DB provider with user admin and an empty password;
                // Mode=3 requests read/write access.
                default: provider = "Microsoft.Jet.OLEDB.4.0"; databaseUser = "admin"; myPassword = ""; myConnectionString = "Provider=" + provider + ";Data Source=" + dataSource + ";Mode=3;user id=" + databaseUser + ";password=" + myPassword + ";"; break;
            }
            // Both buffers get 30 slots, the same count as optionsNumber.
            bufSX = new string[30];
            bufVX = new int[30];
            ok = 0;
            optionsNumber = 30;
            // For type 2 this runs the SQL schema update. For other types it returns null without
            // touching errorT; the Jet schema is upgraded later, inside Connect.
            updateDatabaseDefinition(ref errorT);
            if (errorT == null) chargeOptions(ref errorT);
        }

        /// <summary>
        /// Runs only when the garbage collector finalizes the object, so instanceCount falls some
        /// time after the last reference is dropped.
        /// </summary>
        ~TVToolsEveryWhereDatabase()
        {
            System.Threading.Interlocked.Decrement(ref instanceCount);
        }

        /// <summary>
        /// Returns the companyID of the row whose Name and password both match, or "0" when nothing
        /// matches, ok is not 1 or any step throws. On a throw, errorT holds the message. The Jet
        /// schema upgrade runs first on the same open connection, so a failing upgrade also ends in
        /// "0" with errorT set.
        /// </summary>
        public string Connect(string myPassword, string myCompany, ref string errorT)
        {
            if (typeDB == 1) return ConnectCE(myPassword, myCompany, ref errorT);
            if (typeDB == 2) return ConnectSQL(myPassword, myCompany, ref errorT);
            string tempCompanyID = "0";
            OleDbConnection tmpConnection = null;
            if (ok != 1) return tempCompanyID;
            try
            {
                tmpConnection = new OleDbConnection(myConnectionString);
                if (tmpConnection != null)
                {
                    tmpConnection.Open();
                    // The upgrade needs an already open connection. It can also change errorT
                    // without throwing, and the lookup below still runs in that case.
                    updateDatabaseDefinition(ref tmpConnection, ref errorT);

                    // OleDb binds ? placeholders by position, so the two parameters below must
                    // stay in Name, password order; their names are ignored.
                    OleDbCommand myCommand = new OleDbCommand("SELECT * FROM Companies WHERE (((Companies.Name)=?) AND ((Companies.password)=?));");
                    myCommand.Parameters.AddWithValue("@Name", myCompany ?? "");
                    myCommand.Parameters.AddWithValue("@password", myPassword ?? "");
                    myCommand.Connection = tmpConnection;
                    // CloseConnection makes myReader.Close() also close the connection. The
                    // finally block only acts when an exception stopped the code before that
                    // point.
                    OleDbDataReader myReader = myCommand.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                    // Only the first matching row is read; duplicate name and password pairs
                    // resolve to whichever row Jet returns first.
                    if (myReader.Read()) tempCompanyID = myReader["companyID"].ToString();
                    myReader.Close();
                }
            }
            catch (Exception e)
            {
                errorT = e.Message;
            }
            finally
            {
                // Shared cleanup: closes the connection when an exception left it open, and does
                // nothing when the reader already closed it.
                if (tmpConnection != null && tmpConnection.State == System.Data.ConnectionState.Open)
                {
                    tmpConnection.Close();
                }
            }
            return tempCompanyID;
        }

        /// <summary>
        /// Only type 2 has work to do here; for other types it returns null and leaves errorT
        /// unchanged.
        /// </summary>
        public string updateDatabaseDefinition(ref string errorT)
        {
            if (typeDB == 2) return updateDatabaseDefinitionSQL(ref errorT);
            return null;
        }

        /// <summary>
        /// True when the Tables schema collection has at least one row for tblName. Throws if the
        /// connection is not open.
        /// </summary>
        public bool DoesTableExist(ref OleDbConnection myConnection, string tblName)
        {
            bool result = false;
            // OleDb table restrictions are catalog, schema, table name and table type. Only index
            // 2 (the name) is set, so the match ignores catalog and schema.
            string[] restrictions = new string[3];
            restrictions[2] = tblName;

            System.Data.DataTable usersTb = myConnection.GetSchema("Tables", restrictions);

            if (usersTb.Rows.Count == 0)
            {
                result = false;
            }
            else
            {
                result = true;
            }
            usersTb.Dispose();
            return result;
        }

        /// <summary>
        /// Decides whether a column exists by reading at most one row of the table and looking at
        /// the result's columns. Throws when the table itself is missing; createField catches that.
        /// </summary>
        public bool DoesFieldExist(ref OleDbConnection myConnection, string tblName, string fldName)
        {
            bool result = false;
            {
                DataTable schemaTable = new DataTable();
                // TOP 1 keeps the read small, and Fill still creates every column even when the
                // table is empty, so an empty table is checked correctly.
                OleDbDataAdapter myAdapter = new OleDbDataAdapter("Select TOP 1 * from " + tblName, myConnection);
                myAdapter.Fill(schemaTable);
                // IndexOf returns -1 when no column of that name is in the filled schema.
                if (schemaTable.Columns.IndexOf(fldName) == -1)
                {
                    result = false;
                }
                else
                {
                    result = true;
                }
                schemaTable.Dispose();
                return result;
            }
        }

        /// <summary>
        /// Creates tableName with a single autonumber primary-key column named indexName, unless
        /// DoesTableExist already finds the table. Unlike createField, it does not catch errors, so
        /// a failure here goes to the caller.
        /// </summary>
        public void createTable(ref OleDbConnection myConnection, string tableName, string indexName)
        {
            if (DoesTableExist(ref myConnection, tableName) == false)
            {
                // COUNTER is Jet's autonumber type. The constraint is named ndx plus the column
                // name, e.g. ndxcompteur.
                OleDbCommand myCommand = new OleDbCommand("CREATE TABLE " + tableName + " ([" + indexName + "] COUNTER CONSTRAINT ndx" + indexName + " PRIMARY KEY);");
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
        }

        /// <summary>
        /// Collects the most recent createField failure during a schema upgrade;
        /// updateDatabaseDefinition clears it before each batch of createField calls.
        /// </summary>
        private string createFieldError = "";

        /// <summary>
        /// A failure, including a type Jet rejects, is logged and kept in createFieldError. The
        /// upgrade keeps going, then reports it and puts the version back so that it runs again.
        /// </summary>
        public void createField(ref OleDbConnection myConnection, string tableName, string fieldName, string fieldType)
        {
            try
            {
                // Adding a column that already exists is avoided by this check, which lets the
                // upgrade be run again on a database that is already complete.
                if (DoesFieldExist(ref myConnection, tableName, fieldName) == false)
                {

                    OleDbCommand myCommand = new OleDbCommand("ALTER TABLE " + tableName + " ADD COLUMN [" + fieldName + "] " + fieldType + ";");
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("createField error=" + ex.Message);
                createFieldError = ex.Message;
            }
        }

        /// <summary>
        /// Upgrades the Jet schema. It reads the stored version from databaseVersion, and if it is
        /// below thisVersion (or no row exists yet) it writes thisVersion first and then creates
        /// any missing tables and columns. When a column could not be added, it writes the old
        /// version back so the whole batch runs again on the next Connect.
        /// </summary>
        public void updateDatabaseDefinition(ref OleDbConnection myConnection, ref string errorT)
        {
            // The version table and its column are ensured first, because the read below depends
            // on them; both calls do nothing if they already exist.
            createTable(ref myConnection, "databaseVersion", "compteur");
            createField(ref myConnection, "databaseVersion", "version", "Long");
            OleDbCommand myCommand = new OleDbCommand("SELECT * FROM databaseVersion;");
            myCommand.Connection = myConnection;
            // thisVersion is the schema level this code creates. Dochange becomes 1 only when the
            // stored version is lower or missing.
            int thisVersion = 8; int curVersion = 0; int Dochange = 0;
            try
            {

                OleDbDataReader myReader = myCommand.ExecuteReader();
                // A row means an existing database whose version is compared; no row means a fresh
                // database, which gets an INSERT instead.
                if (myReader.Read())

                {
                    string Ver = myReader["version"].ToString();
                    // Ordinal 1 is the version column, because createTable makes compteur first
                    // and version is added after it. A NULL version leaves curVersion at 0, which
                    // triggers the upgrade.
                    if (myReader.IsDBNull(1) == false)
                    {
                        curVersion = myReader.GetInt32(1);
                    }
                    // The reader is closed before the next command runs on this same connection.
                    myReader.Close();
                    if (curVersion < thisVersion)
                    {
                        // The UPDATE has no WHERE clause and so sets every row; the table holds a
                        // single row created by the INSERT below.
                        myCommand = new OleDbCommand("UPDATE databaseVersion SET databaseVersion.[version]=" + thisVersion.ToString() + ";");
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                        Dochange = 1;
                    }
                }
                else
                {
                    myReader.Close();
                    // The version goes in as a quoted literal; Jet converts it to the Long column.
                    myCommand = new OleDbCommand("INSERT INTO databaseVersion([version]) VALUES (" + "'" + thisVersion.ToString() + "');");
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    Dochange = 1;
                }
            }
            catch (Exception wex)
            {
                // A failure while reading or writing the version leaves Dochange at 0, so no
                // tables or columns are created on this call.
                errorT = wex.Message;
            }

            // The batch runs only after the version was raised. Each createField checks for the
            // column first, so tables that already have some columns only gain the missing ones.
            if (Dochange == 1)
            {
                // Cleared here so that only failures from this batch decide whether the version is
                // rolled back below.
                createFieldError = "";
                // createTable calls are outside any try, so if one throws the method exits at that
                // point and the caller's catch receives the error.
                createTable(ref myConnection, "Customers", "compteur");
                createField(ref myConnection, "Customers", "Title", "Long");
                createField(ref myConnection, "Customers", "FirstName", "Text(255)");
                createField(ref myConnection, "Customers", "LastName", "Text(255)");
                createField(ref myConnection, "Customers", "Address1", "Text(255)");
                createField(ref myConnection, "Customers", "Address2", "Text(255)");
                createField(ref myConnection, "Customers", "Town", "Text(255)");
                createField(ref myConnection, "Customers", "ZIP", "Text(255)");
                createField(ref myConnection, "Customers", "State", "Text(255)");
                createField(ref myConnection, "Customers", "Country", "Long");
                createField(ref myConnection, "Customers", "Language", "Long");
                createField(ref myConnection, "Customers", "Location", "Long");
                createField(ref myConnection, "Customers", "Tariff", "Long");
                createField(ref myConnection, "Customers", "Status", "Long");
                createField(ref myConnection, "Customers", "PIN", "Text(255)");
                createField(ref myConnection, "Customers", "RightStart", "datetime");
                createField(ref myConnection, "Customers", "RightEnd", "datetime");
                createField(ref myConnection, "Customers", "LocationName", "Text(255)");
                createField(ref myConnection, "Customers", "TariffName", "Text(255)");
                createField(ref myConnection, "Customers", "customerGroup", "Long");
                createField(ref myConnection, "Customers", "customerGroupName", "Text(255)");
                createField(ref myConnection, "Customers", "company", "Long");
                createField(ref myConnection, "Customers", "companyName", "Text(255)");
                createField(ref myConnection, "Customers", "kodiLanguage", "Long");

                createTable(ref myConnection, "MediasI", "compteur");
                createField(ref myConnection, "MediasI", "idTELREVEX", "Long");
                createField(ref myConnection, "MediasI", "Title", "Text(255)");
                createField(ref myConnection, "MediasI", "filename", "Text(255)");
                createField(ref myConnection, "MediasI", "startD", "datetime");
                createField(ref myConnection, "MediasI", "endD", "datetime");
                createField(ref myConnection, "MediasI", "maxCount", "Long");
                createField(ref myConnection, "MediasI", "param1", "Memo");
                createField(ref myConnection, "MediasI", "param2", "Memo");
                createField(ref myConnection, "MediasI", "param3", "Memo");
                createField(ref myConnection, "MediasI", "param4", "Memo");

                createTable(ref myConnection, "subMediasI", "compteur");
                createField(ref myConnection, "subMediasI", "idMediasI", "Long");
                createField(ref myConnection, "subMediasI", "idComputer", "Long");
                createField(ref myConnection, "subMediasI", "startD", "datetime");
                createField(ref myConnection, "subMediasI", "endD", "datetime");
                createField(ref myConnection, "subMediasI", "maxCount", "Long");
                createField(ref myConnection, "subMediasI", "curCount", "Long");
                createField(ref myConnection, "subMediasI", "param1", "Memo");
                createField(ref myConnection, "subMediasI", "param2", "Memo");
                createField(ref myConnection, "subMediasI", "param3", "Memo");
                createField(ref myConnection, "subMediasI", "param4", "Memo");

                createTable(ref myConnection, "Besat", "compteur");
                createField(ref myConnection, "Besat", "idMEI", "Long");
                createField(ref myConnection, "Besat", "idSEI", "Long");
                createField(ref myConnection, "Besat", "nbreP", "Long");
                createField(ref myConnection, "Besat", "nbreR", "Long");

                createTable(ref myConnection, "BesatLogs", "compteur");
                createField(ref myConnection, "BesatLogs", "idMEI", "Long");
                createField(ref myConnection, "BesatLogs", "idSEI", "Long");
                createField(ref myConnection, "BesatLogs", "dateDiff", "datetime");

                createField(ref myConnection, "BesatLogs", "mode", "Long");

                // Any column that failed to be added sends its message out through errorT. The
                // stored version is then lowered again.
                if (createFieldError != "")
                {
                    errorT = createFieldError;
                    // Writes back the version read at the start, e.g. 5 (or 0 on a fresh
                    // database). The next upgrade then sees 5 < 8 and retries the whole batch,
                    // while columns added this time are skipped.
                    myCommand = new OleDbCommand("UPDATE databaseVersion SET databaseVersion.[version]=" + curVersion.ToString() + ";");
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
        }
        /// <summary>
        /// Returns the key column of the company with this companyID, or "0" when there is no such
        /// row, ok is not 1, or an error occurs (message in errorT).
        /// </summary>
        public string searchKey(int id, ref string errorT)
        {
            if (typeDB == 1) return searchKeyCE(id, ref errorT);
            if (typeDB == 2) return searchKeySQL(id, ref errorT);
            string tempCompanyID = "0";
            OleDbConnection tmpConnection = null;
            if (ok != 1) return tempCompanyID;
            try
            {
                tmpConnection = new OleDbConnection(myConnectionString);
                if (tmpConnection != null)
                {
                    tmpConnection.Open();

                    // The id is an int, so building it into the SQL text can only produce a
                    // number.
                    OleDbCommand myCommand = new OleDbCommand("SELECT * FROM Companies WHERE ((Companies.companyID)=" + id.ToString() + ");");
                    myCommand.Connection = tmpConnection;
                    OleDbDataReader myReader = myCommand.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                    if (myReader.Read()) tempCompanyID = myReader["key"].ToString();
                    myReader.Close();
                }
            }
            catch (Exception e)
            {
                errorT = e.Message;
            }
            finally
            {
                if (tmpConnection != null && tmpConnection.State == System.Data.ConnectionState.Open)
                {
                    tmpConnection.Close();
                }
            }
            return tempCompanyID;
        }

        /// <summary>
        /// Sets Name and password on the one company row with this id. It returns "not ok" when ok
        /// is not 1, and otherwise "OK changeCompany" even when the update threw, so callers must
        /// check errorT to see whether it worked.
        /// </summary>
        public string changeCompany(int id, string company, string password, ref string errorT)
        {
            if (typeDB == 1) return changeCompanyCE(id, company, password, ref errorT);
            if (typeDB == 2) return changeCompanySQL(id, company, password, ref errorT);

            OleDbConnection tmpConnection = null;
            if (ok != 1) return "not ok";
            try
            {
                tmpConnection = new OleDbConnection(myConnectionString);
                if (tmpConnection != null)
                {
                    tmpConnection.Open();
                    // The ? placeholders are bound by position: Name first, then password,
                    // matching the order of the AddWithValue calls.
                    OleDbCommand myCommand = new OleDbCommand("UPDATE Companies SET Companies.[Name]=?, Companies.[password]=? WHERE ((Companies.companyID)=" + id.ToString() + ");");
                    myCommand.Parameters.AddWithValue("@Name", company ?? "");
                    myCommand.Parameters.AddWithValue("@password", password ?? "");
                    myCommand.Connection = tmpConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                errorT = e.Message;
            }
            finally
            {
                if (tmpConnection != null && tmpConnection.State == System.Data.ConnectionState.Open)
                {
                    tmpConnection.Close();
                }
            }
            return "OK changeCompany";
        }

        /// <summary>
        /// Writes the same Name, password and key into the Companies table. It returns true only
        /// when the UPDATE ran without an exception, and false when ok is not 1 or the command
        /// failed; error holds the message.
        /// </summary>
        public bool forceCompany(string company, string password, string key, ref string error)
        {
            if (typeDB == 1) return forceCompanyCE(company, password, key, ref error);
            if (typeDB == 2) return forceCompanySQL(company, password, key, ref error);

            OleDbConnection tmpConnection = null;
            bool done = false;
            // error is reset first, so an empty string afterwards means no failure on this call.
            error = "";
            if (ok != 1) return false;
            try
            {
                tmpConnection = new OleDbConnection(myConnectionString);
                if (tmpConnection != null)
                {
                    tmpConnection.Open();
                    // There is no WHERE clause, so every row in Companies receives these three
                    // values.
                    OleDbCommand myCommand = new OleDbCommand("UPDATE Companies SET Companies.[Name]=?, Companies.[password]=?,Companies.[key]=?;");
                    myCommand.Parameters.AddWithValue("@Name", company ?? "");
                    myCommand.Parameters.AddWithValue("@password", password ?? "");
                    // An empty or null key binds as an empty Char parameter of size 50; otherwise
                    // the size is computed from the key's length.
                    if (key == null || key == "") myCommand.Parameters.Add("@key", OleDbType.Char, 50).Value = "";
                    else
                    {
                        // The size is (length + 1) * 2; for example, a 4-character key gives l = 5
                        // and a parameter size of 10.
                        int l = key.Length;
                        l++;
                        myCommand.Parameters.Add("@key", OleDbType.Char, l * 2).Value = key;
                    }
                    myCommand.Connection = tmpConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    // Reached only when ExecuteNonQuery did not throw; it says nothing about how
                    // many rows changed.
                    done = true;
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            finally
            {
                if (tmpConnection != null && tmpConnection.State == System.Data.ConnectionState.Open)
                {
                    tmpConnection.Close();
                }
            }
            return done;
        }

        /// <summary>
        /// Sets only the key column of the company with this id. It uses the same parameter sizing
        /// as forceCompany and returns "OK changeCompany" even on failure, with errorT carrying any
        /// error.
        /// </summary>
        public string changeKey(int id, string name, ref string errorT)
        {

            if (typeDB == 1) return changeKeyCE(id, name, ref errorT);
            if (typeDB == 2) return changeKeySQL(id, name, ref errorT);


            OleDbConnection tmpConnection = null;
            if (ok != 1) return "not ok";
            try
            {
                tmpConnection = new OleDbConnection(myConnectionString);
                if (tmpConnection != null)
                {
                    tmpConnection.Open();
                    // The key is the single ? parameter; the id is an int placed directly in the
                    // SQL text.
                    OleDbCommand myCommand = new OleDbCommand("UPDATE Companies SET Companies.[key]=?" + " WHERE ((Companies.companyID)=" + id.ToString() + ");");
                    if (name == null || name == "") myCommand.Parameters.Add("@key", OleDbType.Char, 50).Value = "";
                    else
                    {
                        int l = name.Length;
                        l++;
                        myCommand.Parameters.Add("@key", OleDbType.Char, l * 2).Value = name;
                    }
                    myCommand.Connection = tmpConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                errorT = e.Message;
            }
            finally
            {
                if (tmpConnection != null && tmpConnection.State == System.Data.ConnectionState.Open)
                {
                    tmpConnection.Close();
                }
            }
            return "OK changeCompany";
        }

        /// <summary>
        /// Returns the passwordforRegister value of the company row, or "0" when the row is
        /// missing, ok is not 1, or an error is stored in errorT.
        /// </summary>
        public string findCompanyRegisterPassword(int myCompanyID, ref string errorT)
        {
            if (typeDB == 1) return findCompanyRegisterPasswordCE(myCompanyID, ref errorT);
            if (typeDB == 2) return findCompanyRegisterPasswordSQL(myCompanyID, ref errorT);
            string name = "0";
            OleDbConnection tmpConnection = null;
            if (ok != 1) return name;
            try
            {
                tmpConnection = new OleDbConnection(myConnectionString);
                if (tmpConnection != null)
                {
                    tmpConnection.Open();

                    OleDbCommand myCommand = new OleDbCommand("SELECT * FROM Companies WHERE (((Companies.companyID)=" + myCompanyID.ToString() + "));");
                    myCommand.Connection = tmpConnection;
                    OleDbDataReader myReader = myCommand.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                    if (myReader.Read()) name = myReader["passwordforRegister"].ToString();
                    myReader.Close();
                }
            }
            catch (Exception e)
            {
                errorT = e.Message;
            }
            finally
            {
                if (tmpConnection != null && tmpConnection.State == System.Data.ConnectionState.Open)
                {
                    tmpConnection.Close();
                }
            }
            return name;
        }

        /// <summary>
        /// Finds or registers a device of the given type and returns its counterID as a string, "0"
        /// when nothing was found or inserted. A new device is inserted only while the count of
        /// rows of that type is below the company's limit. Extra names after '¤' in nameComplet
        /// become additional rows, but only the first row's ID is returned.
        /// </summary>
        public string insertPlayerPC(string machineCode, string nameComplet, int type, int myCompanyID, ref string errorT)
        {
            if (typeDB == 1) return insertPlayerPCCE(machineCode, nameComplet, type, myCompanyID, ref errorT);
            if (typeDB == 2) return insertPlayerPCSQL(machineCode, nameComplet, type, myCompanyID, ref errorT);

            int i = 0;
            OleDbConnection tmpConnection = null;
            if (ok != 1) return i.ToString();
            try
            {
                string name;
                // Text before the first '¤' is the device name; e.g. "Main¤A¤B" gives name "Main".
                int pos = nameComplet.IndexOf('¤');
                if (pos != -1) name = nameComplet.Substring(0, pos);
                else name = nameComplet;

                // The default limit is 2 when the company key is missing or its value cannot be
                // parsed.
                int maxDevice = 2;

                // searchKey opens its own connection and may write errorT before this method's own
                // connection is opened.
                string match = searchKey(myCompanyID, ref errorT);

                if (match != "0")
                {
                    string var = "";
                    string maxDevicesS = "";
                    string maxPEV = "";
                    string maxS1V = "";
                    string maxS2V = "";
                    string loginText = "";
                    string passwordText = "";
                    // The limit for this method comes from maxPEV; findAndroid reads maxDeviceS
                    // instead.
                    if (extraitMatru(match, ref var, ref maxDevicesS, ref maxPEV, ref maxS1V, ref maxS2V, ref loginText, ref passwordText, ref errorT))
                    {
                        try
                        {
                            maxDevice = myIntParse(maxPEV);
                        }
                        catch { };
                    }
                }
                // The limit never drops below 2, even when the key gives a smaller value.
                if (maxDevice < 2) maxDevice = 2;
                tmpConnection = new OleDbConnection(myConnectionString);
                if (tmpConnection != null)
                {
                    tmpConnection.Open();

                    // An existing row must match name, machineCode and type. The same name with a
                    // different machineCode counts as a new device.
                    string query = "SELECT * FROM Computers WHERE (((Computers.PCName)=?) AND ((Computers.machineCode)=?) AND ((Computers.type)=" + type.ToString() + "));";
                    OleDbCommand myCommand = new OleDbCommand(query);
                    myCommand.Parameters.AddWithValue("@PCName", name ?? "");
                    myCommand.Parameters.AddWithValue("@machineCode", machineCode ?? "");
                    myCommand.Connection = tmpConnection;
                    OleDbDataReader myReader = myCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        // For an already registered device, its counterID is returned without
                        // checking the limit.
                        i = myIntParse(myReader["counterID"].ToString());
                        myReader.Close();
                    }
                    else
                    {
                        myReader.Close();

                        int Amount = 0;
                        // The count covers every row of this type, whatever company_ID it has.
                        query = "SELECT Count(Computers.counterID) as amount FROM Computers WHERE ((Computers.type)=" + type.ToString() + ");";
                        try
                        {
                            myCommand = new OleDbCommand(query);
                            myCommand.Connection = tmpConnection;
                            // Jet returns Count as an Int32, so the cast holds. If the count query
                            // fails, Amount stays 0 and the insert still goes ahead.
                            Amount = (int)myCommand.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            errorT = "insertPlayerPC error getting number of devices in Computers " + ex.Message;
                        }

                        // When the limit is reached, i stays 0 and the reason goes into errorT.
                        // For example, Amount 2 with maxDevice 2 is refused.
                        if (Amount >= maxDevice)
                        {
                            errorT = "insertPlayerPC error inserting Device: too many devices! (" + Amount + "/" + maxDevice + ")";
                        }
                        else
                        {
                            // type and myCompanyID are written as quoted literals, so Jet converts
                            // them into the columns' own types.
                            query = "INSERT INTO Computers([PCName], [machineCode],[type],[company_ID]) VALUES (?, ?,'" + type.ToString() + "','" + myCompanyID.ToString() + "');";
                            OleDbCommand myInsertCommand = new OleDbCommand(query);
                            myInsertCommand.Parameters.Add("@PCName", OleDbType.Char, 50).Value = name;
                            myInsertCommand.Parameters.Add("@machineCode", OleDbType.Char, 50).Value = machineCode;
                            myInsertCommand.Connection = tmpConnection;
                            myInsertCommand.ExecuteNonQuery();
                            // @@Identity is read on the same open connection right after the
                            // INSERT, which gives the autonumber that this insert generated.
                            string query2 = "Select @@Identity";
                            myInsertCommand.CommandText = query2;
                            i = (int)myInsertCommand.ExecuteScalar();
                            myInsertCommand.Dispose();
                            // Each further segment adds a row named name-segment with the same
                            // machineCode. "Main¤A¤B" therefore inserts Main, Main-A and Main-B.
                            // These extra rows are not checked against maxDevice.
                            pos = nameComplet.IndexOf('¤');
                            if (pos != -1)
                            {
                                nameComplet = nameComplet.Substring(pos + 1);
                                // nameComplet is set to null after its last segment, which ends
                                // the loop.
                                while (nameComplet != null)
                                {
                                    pos = nameComplet.IndexOf('¤');
                                    string namet;
                                    if (pos != -1)
                                    {
                                        namet = nameComplet.Substring(0, pos);
                                        nameComplet = nameComplet.Substring(pos + 1);
                                    }
                                    else
                                    {
                                        namet = nameComplet;
                                        nameComplet = null;
                                    }
                                    query = "INSERT INTO Computers([PCName], [machineCode],[type],[company_ID]) VALUES (?, ?,'" + type.ToString() + "','" + myCompanyID.ToString() + "');";
                                    myInsertCommand = new OleDbCommand(query);
                                    myInsertCommand.Parameters.Add("@PCName", OleDbType.Char, 50).Value = name + "-" + namet;
                                    myInsertCommand.Parameters.Add("@machineCode", OleDbType.Char, 50).Value = machineCode;
                                    myInsertCommand.Connection = tmpConnection;
                                    myInsertCommand.ExecuteNonQuery();
                                    myInsertCommand.Dispose();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                errorT = e.Message;
            }
            finally
            {
                if (tmpConnection != null && tmpConnection.State == System.Data.ConnectionState.Open)
                {
                    tmpConnection.Close();
                }
            }
            // This is the counterID of the found or first inserted row, or "0".
            return i.ToString();
        }

        /// <summary>
        /// Finds a type-2 device by name, or registers it under the company's limit, and returns
        /// its counterID as a string ("0" on failure). mustSetIP is only ever set to true here,
        /// never reset, so it keeps the caller's value unless an IP or MAC mismatch or a new insert
        /// sets it.
        /// </summary>
        public string findAndroid(string name, string machineCode, string mac, int myCompanyID, string ipC, ref bool mustSetIP, ref string errorT)
        {
            if (typeDB == 1) return findAndroidCE(name, machineCode, mac, myCompanyID, ipC, ref mustSetIP, ref errorT);
            if (typeDB == 2) return findAndroidSQL(name, machineCode, mac, myCompanyID, ipC, ref mustSetIP, ref errorT);

            int i = 0;
            OleDbConnection tmpConnection = null;
            // An empty machineCode is replaced by "Android", which the mismatch check below treats
            // as matching any stored code.
            if (machineCode == "") machineCode = "Android";
            int type = 2;
            if (ok != 1) return i.ToString();
            string var = "";
            string maxDeviceS = "";
            string maxPEV = "";
            string maxS1V = "";
            string maxS2V = "";
            string loginText = "";
            string passwordText = "";
            // The limit here comes from maxDeviceS, with the same fallback and floor of 2 as in
            // insertPlayerPC.
            int maxS3 = 2;
            string match = searchKey(myCompanyID, ref errorT);
            if (match != "0")
            {
                if (extraitMatru(match, ref var, ref maxDeviceS, ref maxPEV, ref maxS1V, ref maxS2V, ref loginText, ref passwordText, ref errorT))
                {
                    try
                    {
                        maxS3 = myIntParse(maxDeviceS);
                    }
                    catch { };
                }
            }
            if (maxS3 < 2) maxS3 = 2;
            try
            {
                tmpConnection = new OleDbConnection(myConnectionString);
                if (tmpConnection != null)
                {
                    tmpConnection.Open();

                    // The lookup uses name and type 2 only. machineCode is compared after the row
                    // is found, so an existing name is never registered twice.
                    string query = "SELECT * FROM Computers WHERE (((Computers.PCName)=?) AND ((Computers.type)=" + type.ToString() + "));";
                    OleDbCommand myCommand = new OleDbCommand(query);
                    myCommand.Parameters.AddWithValue("@PCName", name ?? "");
                    myCommand.Connection = tmpConnection;
                    string curMachineCode = "";
                    string curS8 = "";
                    string curS9 = "";
                    OleDbDataReader myReader = myCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        try
                        {
                            i = myIntParse(myReader["counterID"].ToString());
                            curMachineCode = myReader["machineCode"].ToString();
                            // Column S4 is later passed to getArgument for entry 4, and column S5
                            // for entry 1.
                            curS8 = myReader["S4"].ToString();
                            curS9 = myReader["S5"].ToString();
                            myReader.Close();
                        }
                        catch (Exception er)
                        {
                            // If reading the columns fails, i may already hold the counterID while
                            // the cur... values stay empty. The comparisons below then run on
                            // those empty values.
                            errorT = "findAndroid: error in Parse " + er.Message;
                        }

                        // When neither code is "Android" and they differ, errorT is set but i
                        // still holds the found counterID, so callers must check errorT as well as
                        // the returned ID.
                        if (machineCode != "Android" && machineCode != curMachineCode && curMachineCode != "Android")
                        {
                            errorT = "findAndroid error: same device name, but not the same uniqueID in database. Cannot connect.";
                        }
                        string curIPC = "";
                        // A stored entry 4 that differs from a non-empty ipC, or no stored S4 at
                        // all while ipC is given, requests an IP update.
                        if (curS8 != null && curS8 != "")
                        {
                            curIPC = getArgument(curS8, 4);
                            if (ipC != "" && curIPC != ipC)
                            {
                                mustSetIP = true;
                            }
                        }
                        else if (ipC != "")
                        {
                            mustSetIP = true;
                        }

                        // A MAC that differs from entry 1 of S5, including an empty stored value,
                        // also sets mustSetIP.
                        string curMAC = getArgument(curS9, 1);
                        if (mac != curMAC)
                        {
                            mustSetIP = true;
                        }


                    }
                    else
                    {
                        myReader.Close();

                        int Amount = 0;
                        // The count covers types 2, 4 and 5 together, so any of those types uses
                        // up the same allowance.
                        query = "SELECT Count(Computers.counterID) as amount FROM Computers WHERE ((Computers.type=2) OR (Computers.type=4) OR (Computers.type=5)) ;";
                        try
                        {
                            myCommand = new OleDbCommand(query);
                            myCommand.Connection = tmpConnection;
                            Amount = (int)myCommand.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            errorT = " findAndroid error getting number of device in Computers " + ex.Message;
                        }

                        // With the limit reached, nothing is inserted and i stays 0. For example,
                        // 2 counted rows against maxS3 = 2 is refused.
                        if (Amount >= maxS3)
                        {
                            errorT = " findAndroid error inserting Device: too many android devices! (" + Amount + "/" + maxS3 + ") var=" + maxDeviceS + " var2=" + maxPEV + " var3=" + maxS1V;
                        }
                        else
                        {
                            // Set before the insert is tried, so it stays true even when the
                            // insert below fails.
                            mustSetIP = true;
                            query = "INSERT INTO Computers([PCName], [machineCode],[type],[company_ID]) VALUES (?, ?,'" + type.ToString() + "','" + myCompanyID.ToString() + "');";
                            OleDbCommand myInsertCommand = new OleDbCommand(query);
                            myInsertCommand.Parameters.Add("@PCName", OleDbType.Char, 50).Value = name;
                            myInsertCommand.Parameters.Add("@machineCode", OleDbType.Char, 50).Value = machineCode;
                            try
                            {
                                myInsertCommand.Connection = tmpConnection;
                                myInsertCommand.ExecuteNonQuery();
                                string query2 = "Select @@Identity";
                                myInsertCommand.CommandText = query2;
                                i = (int)myInsertCommand.ExecuteScalar();
                                myInsertCommand.Dispose();
                            }
                            catch (Exception ex)
                            {
                                // An insert failure is caught here, so i stays 0 and the outer
                                // catch is not reached.
                                errorT = " findAndroid error inserting Device: must be already inserted with a different company or different machine code error=" + ex.Message;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                errorT = "findAndroid " + e.Message;
            }
            finally
            {
                if (tmpConnection != null && tmpConnection.State == System.Data.ConnectionState.Open)
                {
                    tmpConnection.Close();
                }
            }
            return i.ToString();
        }
        /// <summary>
        /// Returns the value for entry number num from text of the form "n,value¤n,value¤...", or
        /// "" when it is absent or the text cannot be parsed. Entry numbers are expected in
        /// ascending order. For example, with "1,aa¤4,bb¤7,cc", num 4 returns "bb" and num 5
        /// returns "" once it reaches 7.
        /// </summary>
        public string getArgument(string source, int num)
        {
            int pos = -1;
            int pos2 = -1;
            int num2 = -1;
            try
            {
                if (source == null || source == "") { return ""; }
                do
                {
                    // pos points at the '¤' before the current entry, or -1 at the start, so the
                    // entry number lies between pos + 1 and the next comma.
                    pos2 = source.IndexOf(',', pos + 1);
                    if (pos2 == -1) return "";
                    // A non-numeric entry number makes int.Parse throw, and the catch below turns
                    // that into "".
                    num2 = int.Parse(source.Substring(pos + 1, pos2 - pos - 1));
                    // Numbers above the requested one end the search early, because the entries
                    // are taken to be in ascending order.
                    if (num2 > num) return "";
                    if (num2 == num)
                    {
                        pos = source.IndexOf('¤', pos2 + 1);
                        // The last entry has no trailing '¤', so its value runs to the end of the
                        // string. In "1,aa¤4,bb", num 4 gives Substring(7) = "bb".
                        if (pos == -1) return source.Substring(pos2 + 1);
                        else return source.Substring(pos2 + 1, pos - pos2 - 1);
                    }
                    // Skips to the next separator; when there is none, the loop ends and "" is
                    // returned.
                    pos = source.IndexOf('¤', pos2 + 1);
                } while (pos != -1);
                return "";
            }
            catch { }
            return "";
        }
    }
}
