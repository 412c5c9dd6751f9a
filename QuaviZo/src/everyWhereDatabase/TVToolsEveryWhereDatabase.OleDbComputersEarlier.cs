/*
 * Saves and loads computer, customer and option records. Each public method first checks typeDB: 1
 * sends the call to its CE variant, 2 to its SQL variant, and any other value runs the OleDb code
 * shown here against myConnectionString. The OleDb paths open a new connection, build one SQL
 * statement and execute it, then close the connection in a finally block. Some values are written
 * into the SQL text directly, while free-text strings go in as positional parameters.
 * chargeOptions sets the shared ok flag to 1 when it finds an options row, and most other OleDb
 * paths do nothing unless ok is 1. Failures do not throw to the caller: the exception message goes
 * into errorT and the method returns false, 0, a partial string or default options.
 */
using System;
using System.Data.OleDb;
using System.Web;

namespace everyWhereDatabase
{
    public partial class TVToolsEveryWhereDatabase
    {
        /// <summary>
        /// Updates one Computers row, chosen by computer.counterID, with the maintenance fields,
        /// the level and the six S slots. Returns true once the UPDATE has run, and false if ok is
        /// not 1 or any step throws.
        /// </summary>
        public   bool saveComputer(QuaviZo.sources.TVToolsResponseComputersEVW computer, ref string errorT)
        {
            // typeDB picks the backend, so the OleDb code below runs only when typeDB is neither 1
            // nor 2.
            if (typeDB == 1)
            {
                return saveComputerCE(computer, ref errorT);
            }
            else if (typeDB == 2)
            {
                return saveComputerSQL(computer, ref errorT);
            }     
            
            // ret stays false on every early return and on any exception, and becomes true only
            // after ExecuteNonQuery.
            bool ret = false;

            OleDbConnection myConnection = null;
            // ok is set by chargeOptions, so nothing is written until an options row has loaded
            // without error.
            if (ok != 1) return ret;
            try
            {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                {

                    // The statement below puts MaintenanceType and level into the SQL as quoted
                    // literals. The other nine columns use '?' placeholders, which OleDb fills by
                    // position and not by name, so the Parameters.Add calls must follow the same
                    // column order.
                    myConnection.Open();
                    // UPDATE  
                    string myCommand = "UPDATE Computers SET " +
                     "[MaintenanceType]='" + computer.MaintenanceType.ToString() + "'," +
                    "[Level]='" + computer.level.ToString() + "'," +
                    "[MaintenanceLogin]=?," +
                    "[MaintenancePassword]=?," +
                    "[MaintenanceName]=?," +
                    "[S1]=?," +
                    "[S2]=?," +
                    "[S3]=?," +
                    "[S4]=?," +
                    "[S5]=?," +
                    "[S6]=?";

                    // The key goes into the text as a number. If no row has that counterID, the
                    // UPDATE changes nothing and the method still returns true.
                    myCommand += " WHERE (([counterID])=" + computer.counterID.ToString() + ");";


                    OleDbCommand myOleDbCommand = new OleDbCommand(myCommand);


                    // Null and empty strings are both stored as an empty string, with a declared
                    // size of 255.
                    if (computer.MaintenanceLogin == null || computer.MaintenanceLogin == "") myOleDbCommand.Parameters.Add("@MaintenanceLogin", OleDbType.Char, 255).Value = "";
                    else
                    {
                        // The declared size is (length + 1) * 2. For example, a 3-character login
                        // gives t = 4 and a size of 8.
                        int t = computer.MaintenanceLogin.Length;
                        t++;
                        myOleDbCommand.Parameters.Add("@MaintenanceLogin", OleDbType.Char, t * 2).Value = computer.MaintenanceLogin;
                    }


                    if (computer.MaintenancePassword == null || computer.MaintenancePassword == "") myOleDbCommand.Parameters.Add("@MaintenancePassword", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int t = computer.MaintenancePassword.Length;
                        t++;
                        myOleDbCommand.Parameters.Add("@MaintenancePassword", OleDbType.Char, t * 2).Value = computer.MaintenancePassword;
                    }


                    if (computer.MaintenanceName == null || computer.MaintenanceName == "") myOleDbCommand.Parameters.Add("@MaintenanceName", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int t = computer.MaintenanceName.Length;
                        t++;
                        myOleDbCommand.Parameters.Add("@MaintenanceName", OleDbType.Char, t * 2).Value = computer.MaintenanceName;
                    }


                    // S1 to S6 follow the same null-or-empty rule and size formula, in placeholder
                    // order after MaintenanceName.
                    if (computer.S1 == null || computer.S1 == "") myOleDbCommand.Parameters.Add("@S1", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int t = computer.S1.Length;
                        t++;
                        myOleDbCommand.Parameters.Add("@S1", OleDbType.Char, t * 2).Value = computer.S1;
                    }

                    if (computer.S2 == null || computer.S2 == "") myOleDbCommand.Parameters.Add("@S2", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int t = computer.S2.Length;
                        t++;
                        myOleDbCommand.Parameters.Add("@S2", OleDbType.Char, t * 2).Value = computer.S2;
                    }

                    if (computer.S3 == null || computer.S3 == "") myOleDbCommand.Parameters.Add("@S3", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int t = computer.S3.Length;
                        t++;
                        myOleDbCommand.Parameters.Add("@S3", OleDbType.Char, t * 2).Value = computer.S3;
                    }

                    if (computer.S4 == null || computer.S4 == "") myOleDbCommand.Parameters.Add("@S4", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int t = computer.S4.Length;
                        t++;
                        myOleDbCommand.Parameters.Add("@S4", OleDbType.Char, t * 2).Value = computer.S4;
                    }

                    if (computer.S5 == null || computer.S5 == "") myOleDbCommand.Parameters.Add("@S5", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int t = computer.S5.Length;
                        t++;
                        myOleDbCommand.Parameters.Add("@S5", OleDbType.Char, t * 2).Value = computer.S5;
                    }

                    if (computer.S6 == null || computer.S6 == "") myOleDbCommand.Parameters.Add("@S6", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int t = computer.S6.Length;
                        t++;
                        myOleDbCommand.Parameters.Add("@S6", OleDbType.Char, t * 2).Value = computer.S6;
                    }

                    // The command was built without a connection, so it gets one here, after all
                    // parameters are in place and just before it runs.
                    myOleDbCommand.Connection = myConnection;
                    myOleDbCommand.ExecuteNonQuery();
                    myOleDbCommand.Dispose();


                    // Success means only that ExecuteNonQuery did not throw. The number of
                    // affected rows is not checked.
                    ret = true;
                }

            }
            catch (Exception theException)
            {
                // Only the message survives. ret is still false because the throw came before the
                // assignment.
                errorT = theException.Message;
            }
            finally
            {
                // The connection is closed only if it actually reached the Open state. A failure
                // in the constructor or in Open leaves nothing to close.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                }
            }
            return ret;
        }
        /// <summary>
        /// Writes a timestamp of the current local time into column S3 of the Computers row whose
        /// counterID equals idComputer. When stop is true, ", Stop" is appended. There is no return
        /// value, so the caller learns of a failure only through errorT, which is not cleared
        /// first.
        /// </summary>
        public void metAJourDateDerniereActivite(int idComputer, bool stop, ref string errorT)
        {
            if (typeDB == 1)
            {
                metAJourDateDerniereActiviteCE(idComputer, stop, ref errorT);
                return;
            }
            else if (typeDB == 2)
            {
                metAJourDateDerniereActiviteSQL(idComputer, stop, ref errorT);
                return;
            }
            OleDbConnection myConnection = null;
            // As in the other writers, nothing is written unless chargeOptions has set ok to 1.
            if (ok != 1) return;
            try
            {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // UPDATE  
                    string myCommand = "UPDATE Computers SET [S3]=?";
                    // The row key is put into the SQL as a number. The timestamp itself goes in as
                    // the single positional parameter.
                    myCommand += " WHERE (([counterID])=" + idComputer.ToString() + ");";
                    OleDbCommand myOleDbCommand = new OleDbCommand(myCommand);


                    // DateTime.Now is the machine's local time, not UTC, so the stored text
                    // depends on the server's time zone.
                    System.DateTime myDate = System.DateTime.Now;
                    // Fixing the culture makes the ':' time separator in the pattern come from
                    // fr-FR rather than from the server's current culture.
                    System.Globalization.CultureInfo myCI = new System.Globalization.CultureInfo("fr-FR");
                    String TimeString = myDate.ToString("dd-MM-yyyy HH:mm", myCI);
                    if (stop) TimeString += ", Stop";
                    // The pattern always yields 16 characters, or 22 with ", Stop". The size is
                    // then (22 + 1) * 2 = 46 in the stop case and 34 otherwise.
                    int t = TimeString.Length;
                    t++;
                    myOleDbCommand.Parameters.Add("@S3", OleDbType.Char, t * 2).Value = TimeString;
                    myOleDbCommand.Connection = myConnection;
                    myOleDbCommand.ExecuteNonQuery();
                    myOleDbCommand.Dispose();
                }

            }
            catch (Exception theException)
            {
                errorT = theException.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                }
            }
        }
        /// <summary>
        /// Sets Level from idLevel as a quoted literal and S1 to leveName for the Computers row
        /// whose counterID equals idComputer. Returns true after the UPDATE runs, and false if ok
        /// is not 1 or an exception occurs.
        /// </summary>
        public bool saveComputerScheduleLevel(int idComputer, int idLevel, string leveName, ref string errorT)
        {
            if (typeDB == 1)
            {
                return saveComputerScheduleLevelCE(idComputer, idLevel, leveName, ref errorT);
            }
            else if (typeDB == 2)
            {
                return saveComputerScheduleLevelSQL(idComputer, idLevel, leveName, ref errorT);
            }           
            bool ret = false;

            OleDbConnection myConnection = null;
            if (ok != 1) return ret;
            try
            {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                {

                    myConnection.Open();
                    // UPDATE  
                    string myCommand = "UPDATE Computers SET " +

                    "[Level]='" + idLevel.ToString() + "'," +
                    "[S1]=?";


                    // The single placeholder left in the statement is S1, so exactly one parameter
                    // is added below.
                    myCommand += " WHERE (([counterID])=" + idComputer.ToString() + ");";


                    OleDbCommand myOleDbCommand = new OleDbCommand(myCommand);


                    // An empty or null leveName clears S1 to an empty string instead of storing
                    // null.
                    if (leveName == null || leveName == "") myOleDbCommand.Parameters.Add("@S1", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int t = leveName.Length;
                        t++;
                        myOleDbCommand.Parameters.Add("@S1", OleDbType.Char, t * 2).Value = leveName;
                    }
                    myOleDbCommand.Connection = myConnection;
                    myOleDbCommand.ExecuteNonQuery();
                    myOleDbCommand.Dispose();


                    ret = true;
                }

            }
            catch (Exception theException)
            {
                errorT = theException.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                }
            }
            return ret;
        }
        /// <summary>
        /// Replaces PCName for the Computers row whose counterID equals idComputer. Returns true
        /// when the UPDATE runs without throwing.
        /// </summary>
        public bool saveComputerName(int idComputer, string PCName, ref string errorT)
        {
            if (typeDB == 1)
            {
                return saveComputerNameCE(idComputer, PCName, ref errorT);
            }
            else if (typeDB == 2)
            {
                return saveComputerNameSQL(idComputer, PCName, ref errorT);
            }     
            
            bool ret = false;
            if (ok != 1) return ret;
            OleDbConnection myConnection = null;

            try
            {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                {

                    myConnection.Open();
                    // UPDATE  
                    string myCommand = "UPDATE Computers SET " +
                      "[PCName]=?";
                    myCommand += " WHERE (([counterID])=" + idComputer.ToString() + ");";


                    OleDbCommand myOleDbCommand = new OleDbCommand(myCommand);


                    // This branch has no null test: a null PCName throws here, and the catch turns
                    // that into errorT and a false result. An empty name gives t = 1 and a size of
                    // 2.
                    int t = PCName.Length;
                    t++;
                    myOleDbCommand.Parameters.Add("@PCName", OleDbType.Char, t * 2).Value = PCName;

                    myOleDbCommand.Connection = myConnection;
                    myOleDbCommand.ExecuteNonQuery();
                    myOleDbCommand.Dispose();
                    ret = true;
                }

            }
            catch (Exception theException)
            {
                errorT = theException.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                }
            }
            return ret;
        }
        /// <summary>
        /// Builds one '!'-separated string of player computers for the given companies. The string
        /// starts with the interval value, followed by a "!PCName!counterID!companyID" triple for
        /// each qualifying row. For example, with bufVX[8] at 0 and one computer "A" with counterID
        /// 5 in company 2, the result is "60!A!5!2".
        /// </summary>
        public string getPlayerPCList(int[] companyIDs, ref string errorT)
        {

            if (typeDB == 1)
            {
                return getPlayerPCListCE(companyIDs,ref errorT);
            }
            else if (typeDB == 2)
            {
                return getPlayerPCListSQL(companyIDs, ref errorT);
            }     
                
            
            string ret="";
            string myCommand;
            OleDbConnection myConnection = null;
            if (ok != 1) return ret;


            // A zero in slot 8 of the class's bufVX array is replaced by 60 and written back, so
            // later calls also see 60.
            if (bufVX[8] == 0) bufVX[8] = 60;
            // The prefix is set before the connection opens. If ok is 1 but the database fails,
            // the caller still gets at least this number.
            ret = bufVX[8].ToString();

            try
            {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                {

                    myConnection.Open();
                    // SELECT
                    foreach (int idC in companyIDs)
                    {
                        myCommand = "SELECT * FROM Computers WHERE ";
                        myCommand += "(Computers.company_ID=" + idC.ToString() + ")";
                        myCommand += " ORDER BY Computers.PCName;";
                        OleDbCommand myOleDbCommand = new OleDbCommand(myCommand);

                        myOleDbCommand.Connection = myConnection;
                        OleDbDataReader myOleDbDataReader = myOleDbCommand.ExecuteReader();

                        while (myOleDbDataReader.Read())
                        {
                            // Rows whose type parses to 1 are left out of the list. Every other
                            // type value is included.
                            int intType = myIntParse(myOleDbDataReader["type"].ToString());
                            if (intType != 1 && myOleDbDataReader["PCName"] != null && myOleDbDataReader["counterID"] != null)
                            {
                                // Each triple carries the company ID from the loop and not a
                                // column value, which ties each computer to the company it was
                                // queried for.
                                ret += "!" + myOleDbDataReader["PCName"].ToString();
                                ret += "!" + myOleDbDataReader["counterID"].ToString();
                                ret += "!" + idC.ToString();
                            }
                        }
                        // The reader is closed before the next company's query, so the same
                        // connection can run that query.
                        myOleDbDataReader.Close();
                    }
                }
            }
            catch (Exception theException)
            {
                // Triples added before the failure remain in ret, so on error the caller can
                // receive a partial list together with errorT.
                errorT = theException.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                }
            }
            return ret;
        }
        /// <summary>
        /// Loads the mainOptions row for company_ID into a new TVTOptionsEVW: tvtoolsLocalDir, then
        /// columns bufSX1..bufSXn as strings and bufVX1..bufVXn as integers, where n is
        /// tvto.optionsNumber. It does not test ok, because this is where ok is set.
        /// </summary>
        public QuaviZo.sources.TVTOptionsEVW chargeOptions(int company_ID, ref string errorT)
        {
            if (typeDB == 1)
            {
                return chargeOptionsCE(company_ID, ref errorT);
            }
            else if (typeDB == 2)
            {
                return chargeOptionsSQL(company_ID, ref errorT);
            }

            // The object is created first so the caller always gets an instance back, with default
            // values when no row matches or the read fails.
            QuaviZo.sources.TVTOptionsEVW tvto = new QuaviZo.sources.TVTOptionsEVW();

            // errorT is cleared at the start here, so a non-null value after the call comes from
            // this call alone.
            errorT = null;
            OleDbConnection myConnection = null;
            try
            {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string myCommand = "SELECT * FROM mainOptions WHERE ((mainOptions.company_ID)=";
                    myCommand += company_ID.ToString() + ");";

                    OleDbCommand myOleDbCommand = new OleDbCommand(myCommand);


                    myOleDbCommand.Connection = myConnection;

                    // CloseConnection makes closing the reader also close the connection. The
                    // finally block then finds it already closed unless an exception came first.
                    OleDbDataReader myOleDbDataReader = myOleDbCommand.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                    int fields = myOleDbDataReader.FieldCount;
                    // Only the first matching row is read. Any further rows for the same company
                    // are ignored.
                    if (myOleDbDataReader.Read())
                    {
                        if (myOleDbDataReader["tvtoolsLocalDir"] != null)
                        {
                            tvto.tvtoolsLocalDir = myOleDbDataReader["tvtoolsLocalDir"].ToString();
                        }
                        else
                        {
                            tvto.tvtoolsLocalDir = null;
                        }
                        int ii = 0;
                        // Column names are built from the 1-based index, so array slot 0 reads
                        // bufSX1 and bufVX1, and slot n - 1 reads bufSXn and bufVXn.
                        for (ii = 0; ii < tvto.optionsNumber; ii++)
                        {
                            string sii = "bufSX" + (ii + 1).ToString();
                            if (myOleDbDataReader[sii] != null)
                            {
                                tvto.bufSX[ii] = myOleDbDataReader[sii].ToString();
                            }
                            else
                            {
                                tvto.bufSX[ii] = null;
                            }

                            sii = "bufVX" + (ii + 1).ToString();
                            if (myOleDbDataReader[sii] != null)
                            {
                                string st = myOleDbDataReader[sii].ToString();
                                // The stored text goes through myIntParse rather than being cast,
                                // so each bufVX column is read as text before it becomes an
                                // integer.
                                tvto.bufVX[ii] = myIntParse(st);
                            }
                            else
                            {
                                tvto.bufVX[ii] = 0;
                            }
                        }
                        // ok becomes 1 only when a row was found. The other OleDb methods need
                        // this value before they will do any work.
                        ok = 1;
                    }
                    myOleDbDataReader.Close();
                }
            }
            catch (Exception theException)
            {
                errorT = theException.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                }
            }
            // If no row matched, this returns the default object, errorT stays null and ok is left
            // as it was.
            return tvto;
        }
        /// <summary>
        /// Writes tvtoolsLocalDir and all bufSX and bufVX slots back to the mainOptions row for
        /// company_ID. It does not test ok, and it reports failures only through errorT, which it
        /// clears first.
        /// </summary>
        public void sauveOptions(QuaviZo.sources.TVTOptionsEVW tvto, int company_ID, ref string errorT)
        {
            if (typeDB == 1)
            {
                sauveOptionsCE(tvto, company_ID, ref errorT);
                return;
            }
            else if (typeDB == 2)
            {
                sauveOptionsSQL(tvto, company_ID, ref errorT);
                return;
            }
            errorT = null;
            OleDbConnection myConnection = null;
            try
            {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // For optionsNumber = 2 the statement becomes "UPDATE mainOptions SET
                    // tvtoolsLocalDir=?, mainOptions.[bufSX1]=?, mainOptions.[bufVX1]='v1',
                    // mainOptions.[bufSX2]=?, mainOptions.[bufVX2]='v2' WHERE
                    // ((mainOptions.company_ID)=id);".
                    string myCommand = "UPDATE mainOptions SET ";
                    myCommand += "tvtoolsLocalDir=?,";
                    int i;
                    for (i = 0; i < tvto.optionsNumber; i++)
                    {
                        myCommand += @" mainOptions.[bufSX" + (i + 1).ToString() + "]=?,";
                        // bufVX values are written into the SQL as quoted literals, so only bufSX
                        // slots add placeholders.
                        myCommand += @" mainOptions.[bufVX" + (i + 1).ToString() + "]='" + tvto.bufVX[i].ToString();
                        // A comma goes after each pair except the last, which gets the WHERE
                        // clause in its place.
                        if (i != tvto.optionsNumber - 1) myCommand += "',";
                        else myCommand += "' WHERE ((mainOptions.company_ID)=" + company_ID.ToString() + ");";
                    }


                    OleDbCommand myOleDbCommand = new OleDbCommand(myCommand);

                    // This parameter must come first because tvtoolsLocalDir=? is the first
                    // placeholder. It has a fixed size of 50.
                    myOleDbCommand.Parameters.Add("@tvtoolsLocalDir", OleDbType.Char, 50).Value = tvto.tvtoolsLocalDir;

                    // The bufSX parameters follow in index order, matching their placeholders.
                    // Null slots are sent as empty strings, and every slot gets a size of 255.
                    for (i = 0; i < tvto.optionsNumber; i++)
                    {
                        string bb = "@bufSX" + (i + 1).ToString();
                        if (tvto.bufSX[i] == null) myOleDbCommand.Parameters.Add(bb, OleDbType.Char, 255).Value = "";
                        else myOleDbCommand.Parameters.Add(bb, OleDbType.Char, 255).Value = tvto.bufSX[i];
                    }
                    myOleDbCommand.Connection = myConnection;
                    myOleDbCommand.ExecuteNonQuery();
                    myOleDbCommand.Dispose();
                }


            }
            catch (Exception theException)
            {
                errorT = theException.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                }
            }
        }
        /// <summary>
        /// Updates the Customers row whose compteur equals computer.counter from a customer object.
        /// Returns true after the UPDATE runs, and false if ok is not 1 or an exception occurs.
        /// Title and Location go in as quoted literals; Country, Language, Tariff, Status,
        /// customerGroup, company and kodiLanguage go in unquoted. Twelve text fields are bound as
        /// positional parameters.
        /// </summary>
        public bool saveCustomer(QuaviZo.sources.TVToolsResponseCustomerEVW computer, ref string errorT)
        {
            if (typeDB == 1)
            {
                return saveCustomerCE(computer, ref errorT);
            }
            else if (typeDB == 2)
            {
                return saveCustomerSQL(computer, ref errorT);
            }     
                
            
            
            bool ret = false;
            // A write is refused until chargeOptions has set ok to 1.
            if (ok != 1) return ret;
            OleDbConnection myConnection = null;
            try
            {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                {

                    myConnection.Open();
                    // UPDATE  
                    string myCommand = "UPDATE Customers SET " +
                     " [Title]='" + computer.Title.ToString() + "'," +
                     "[FirstName]=?," +
                     "[LastName]=?," +

                     "[Address1]=?," +
                     "[Address2]=?," +
                     "[Town]=?," +
                     "[Zip]=?," +
                     "[State]=?," +

                     "[Country]=" + computer.Country.ToString() + "," +
                     "[Language]=" + computer.Language.ToString() + "," +
                     "[Tariff]=" + computer.Tariff.ToString() + "," +
                     "[Status]=" + computer.Status.ToString() + "," +



                     "[PIN]=?";


                    // The date columns are added only when their value is set, so a null
                    // RightStart or RightEnd leaves the stored date unchanged. The #...# literals
                    // use invariant culture and include seconds.
                    if (computer.RightStart != null)
                    {
                        DateTime dat = (DateTime)computer.RightStart;
                        string sdat = dat.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                        myCommand += ",[RightStart]=#" + sdat + "#";
                    }
                    if (computer.RightEnd != null)
                    {
                        DateTime dat = (DateTime)computer.RightEnd;
                        string sdat = dat.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                        myCommand += ",[RightEnd]=#" + sdat + "#";
                    }

                    // Adding the date literals before this point does not change the parameter
                    // order, because they contain no '?'.
                    myCommand += ",[Location]='" + computer.Location.ToString() + "'," +
                      "[LocationName]=?," +
                      "[TariffName]=?," +
                      "[customerGroup]=" + computer.customerGroup.ToString() + "," +
                      "[customerGroupName]=?," +
                      "[company]=" + computer.company.ToString() + "," +
                      "[companyName]=?," +
                      "[kodiLanguage]=" + computer.kodiLanguage.ToString();

                    // The row is selected by the compteur column, which holds the customer's
                    // counter.
                    myCommand += " WHERE (([compteur])=" + computer.counter.ToString() + ");";


                    OleDbCommand myOleDbCommand = new OleDbCommand(myCommand);

                    // The parameters follow the placeholder order: FirstName, LastName, Address1,
                    // Address2, Town, Zip, State, PIN, LocationName, TariffName,
                    // customerGroupName, companyName. Inserting or moving a column in the SQL
                    // requires the same change here.
                    if (computer.FirstName == null || computer.FirstName == "") myOleDbCommand.Parameters.Add("@FirstName", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int t = computer.FirstName.Length;
                        t++;
                        myOleDbCommand.Parameters.Add("@FirstName", OleDbType.Char, t * 2).Value = computer.FirstName;
                    }


                    if (computer.LastName == null || computer.LastName == "") myOleDbCommand.Parameters.Add("@LastName", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int t = computer.LastName.Length;
                        t++;
                        myOleDbCommand.Parameters.Add("@LastName", OleDbType.Char, t * 2).Value = computer.LastName;
                    }


                    if (computer.Address1 == null || computer.Address1 == "") myOleDbCommand.Parameters.Add("@Address1", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int t = computer.Address1.Length;
                        t++;
                        myOleDbCommand.Parameters.Add("@Address1", OleDbType.Char, t * 2).Value = computer.Address1;
                    }


                    if (computer.Address2 == null || computer.Address2 == "") myOleDbCommand.Parameters.Add("@Address2", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int t = computer.Address2.Length;
                        t++;
                        myOleDbCommand.Parameters.Add("@Address2", OleDbType.Char, t * 2).Value = computer.Address2;
                    }

                    if (computer.Town == null || computer.Town == "") myOleDbCommand.Parameters.Add("@Town", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int t = computer.Town.Length;
                        t++;
                        myOleDbCommand.Parameters.Add("@Town", OleDbType.Char, t * 2).Value = computer.Town;
                    }

                    if (computer.Zip == null || computer.Zip == "") myOleDbCommand.Parameters.Add("@Zip", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int t = computer.Zip.Length;
                        t++;
                        myOleDbCommand.Parameters.Add("@Zip", OleDbType.Char, t * 2).Value = computer.Zip;
                    }


                    if (computer.State == null || computer.State == "") myOleDbCommand.Parameters.Add("@State", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int t = computer.State.Length;
                        t++;
                        myOleDbCommand.Parameters.Add("@State", OleDbType.Char, t * 2).Value = computer.State;
                    }



                    if (computer.PIN == null || computer.PIN == "") myOleDbCommand.Parameters.Add("@PIN", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int t = computer.PIN.Length;
                        t++;
                        myOleDbCommand.Parameters.Add("@PIN", OleDbType.Char, t * 2).Value = computer.PIN;
                    }

                    if (computer.LocationName == null || computer.LocationName == "") myOleDbCommand.Parameters.Add("@LocationName", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int t = computer.LocationName.Length;
                        t++;
                        myOleDbCommand.Parameters.Add("@LocationName", OleDbType.Char, t * 2).Value = computer.LocationName;
                    }


                    if (computer.TariffName == null || computer.TariffName == "") myOleDbCommand.Parameters.Add("@TariffName", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int t = computer.TariffName.Length;
                        t++;
                        myOleDbCommand.Parameters.Add("@TariffName", OleDbType.Char, t * 2).Value = computer.TariffName;
                    }


                    if (computer.customerGroupName == null || computer.customerGroupName == "") myOleDbCommand.Parameters.Add("@customerGroupName", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int t = computer.customerGroupName.Length;
                        t++;
                        myOleDbCommand.Parameters.Add("@customerGroupName", OleDbType.Char, t * 2).Value = computer.customerGroupName;
                    }

                    if (computer.companyName == null || computer.companyName == "") myOleDbCommand.Parameters.Add("@companyName", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int t = computer.companyName.Length;
                        t++;
                        myOleDbCommand.Parameters.Add("@companyName", OleDbType.Char, t * 2).Value = computer.companyName;
                    }





                    myOleDbCommand.Connection = myConnection;
                    myOleDbCommand.ExecuteNonQuery();
                    myOleDbCommand.Dispose();


                    ret = true;
                }

            }
            catch (Exception theException)
            {
                errorT = theException.Message;
            }
            finally
            {
                if (myConnection != null)
                {

                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    // Unlike the computer methods, the customer methods also dispose the
                    // connection after closing it.
                    myConnection.Dispose();
                }
            }
            return ret;
        }
        /// <summary>
        /// Inserts a new Customers row from the customer object and returns the new row's identity
        /// value. Returns 0 if ok is not 1 or any step before the identity read throws.
        /// </summary>
        public int insertCustomer(QuaviZo.sources.TVToolsResponseCustomerEVW computer, ref string errorT)
        {
            if (typeDB == 1)
            {
                return insertCustomerCE(computer, ref errorT);
            }
            else if (typeDB == 2)
            {
                return insertCustomerSQL(computer, ref errorT);
            }     
            int retCounter = 0;
            if (ok != 1) return 0;
            OleDbConnection myConnection = null;
            try
            {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                {

                    myConnection.Open();
                    // INSERT INTO
                    string myCommand = "INSERT INTO Customers(" +
                         "[Title]," +
                    
                     "[FirstName]," +
                     "[LastName]," +
                     "[Address1]," +
                     "[Address2]," +
                     "[Town]," +
                     "[Zip]," +
                     "[State]," +

                     "[Country]," +
                     "[Language]," +
                     "[Tariff]," +
                     "[Status]," +

                     "[PIN]," +

                     "[Location]," +

                      "[LocationName]," +

                      "[TariffName]," +
                      "[customerGroup]," +
                      "[customerGroupName]," +

                      "[company]," +

                      "[companyName]," +
                      "[kodiLanguage]";
                    // The optional date columns go at the end of the column list, in the same
                    // order as their values are appended below, so the two lists stay aligned.
                    if (computer.RightStart != null) myCommand += ",[RightStart]";
                    if(computer.RightEnd!=null)myCommand += ",[RightEnd]";
                    
                    
                    myCommand += ") VALUES (";

                    // Here every literal value, including the numeric ones, is wrapped in single
                    // quotes. The seven placeholders after Title are FirstName through State.
                    myCommand += "'" + computer.Title.ToString() + "'," +
                       
                       "?," +
                       "?," +
                       "?," +
                       "?," +
                       "?," +
                       "?," +
                       "?," +

                       "'" + computer.Country.ToString() + "'," +
                        "'" + computer.Language.ToString() + "'," +
                        "'" + computer.Tariff.ToString() + "'," +
                        "'" + computer.Status.ToString() + "'," +

                    "?," +

                    "'" + computer.Location.ToString() + "'," +

                      "?," +
                     "?," +


                     "'" + computer.customerGroup.ToString() + "'," +
                     "?," +
                     "'" + computer.company.ToString() + "'," +

                     "?," +
                     "'" + computer.kodiLanguage.ToString() + "'";
                    // Insert dates are formatted without seconds, while saveCustomer's update
                    // includes them. An inserted time is therefore stored to the minute.
                    if (computer.RightStart != null)
                    {
                        DateTime dat = (DateTime)computer.RightStart;
                        string sdat = dat.ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                        myCommand += ",#" + sdat + "#";
                    }
                    if (computer.RightEnd != null)
                    {
                        DateTime dat = (DateTime)computer.RightEnd;
                        string sdat = dat.ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                        myCommand += ",#" + sdat + "#";
                    }

                    myCommand += ");";

                    OleDbCommand myOleDbCommand = new OleDbCommand(myCommand);
                    // The parameters are added in the placeholder order of the VALUES list: the
                    // seven name and address fields, then PIN, LocationName, TariffName,
                    // customerGroupName and companyName.
                    if (computer.FirstName == null || computer.FirstName == "") myOleDbCommand.Parameters.Add("@FirstName", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int t = computer.FirstName.Length;
                        t++;
                        myOleDbCommand.Parameters.Add("@FirstName", OleDbType.Char, t * 2).Value = computer.FirstName;
                    }


                    if (computer.LastName == null || computer.LastName == "") myOleDbCommand.Parameters.Add("@LastName", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int t = computer.LastName.Length;
                        t++;
                        myOleDbCommand.Parameters.Add("@LastName", OleDbType.Char, t * 2).Value = computer.LastName;
                    }


                    if (computer.Address1 == null || computer.Address1 == "") myOleDbCommand.Parameters.Add("@Address1", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int t = computer.Address1.Length;
                        t++;
                        myOleDbCommand.Parameters.Add("@Address1", OleDbType.Char, t * 2).Value = computer.Address1;
                    }


                    if (computer.Address2 == null || computer.Address2 == "") myOleDbCommand.Parameters.Add("@Address2", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int t = computer.Address2.Length;
                        t++;
                        myOleDbCommand.Parameters.Add("@Address2", OleDbType.Char, t * 2).Value = computer.Address2;
                    }

                    if (computer.Town == null || computer.Town == "") myOleDbCommand.Parameters.Add("@Town", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int t = computer.Town.Length;
                        t++;
                        myOleDbCommand.Parameters.Add("@Town", OleDbType.Char, t * 2).Value = computer.Town;
                    }

                    if (computer.Zip == null || computer.Zip == "") myOleDbCommand.Parameters.Add("@Zip", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int t = computer.Zip.Length;
                        t++;
                        myOleDbCommand.Parameters.Add("@Zip", OleDbType.Char, t * 2).Value = computer.Zip;
                    }


                    if (computer.State == null || computer.State == "") myOleDbCommand.Parameters.Add("@State", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int t = computer.State.Length;
                        t++;
                        myOleDbCommand.Parameters.Add("@State", OleDbType.Char, t * 2).Value = computer.State;
                    }



                    if (computer.PIN == null || computer.PIN == "") myOleDbCommand.Parameters.Add("@PIN", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int t = computer.PIN.Length;
                        t++;
                        myOleDbCommand.Parameters.Add("@PIN", OleDbType.Char, t * 2).Value = computer.PIN;
                    }

                    if (computer.LocationName == null || computer.LocationName == "") myOleDbCommand.Parameters.Add("@LocationName", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int t = computer.LocationName.Length;
                        t++;
                        myOleDbCommand.Parameters.Add("@LocationName", OleDbType.Char, t * 2).Value = computer.LocationName;
                    }


                    if (computer.TariffName == null || computer.TariffName == "") myOleDbCommand.Parameters.Add("@TariffName", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int t = computer.TariffName.Length;
                        t++;
                        myOleDbCommand.Parameters.Add("@TariffName", OleDbType.Char, t * 2).Value = computer.TariffName;
                    }


                    if (computer.customerGroupName == null || computer.customerGroupName == "") myOleDbCommand.Parameters.Add("@customerGroupName", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int t = computer.customerGroupName.Length;
                        t++;
                        myOleDbCommand.Parameters.Add("@customerGroupName", OleDbType.Char, t * 2).Value = computer.customerGroupName;
                    }

                    if (computer.companyName == null || computer.companyName == "") myOleDbCommand.Parameters.Add("@companyName", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int t = computer.companyName.Length;
                        t++;

                        myOleDbCommand.Parameters.Add("@companyName", OleDbType.Char, t * 2).Value = computer.companyName;
                    }





                    // The INSERT and the identity query below run on the same open connection,
                    // because @@Identity reports the last identity generated on that connection.
                    myOleDbCommand.Connection = myConnection;
                    myOleDbCommand.ExecuteNonQuery();
                    // The command object is reused with new text, and the scalar is cast to int to
                    // become the returned key.
                    myCommand = "Select @@Identity";
                    myOleDbCommand.CommandText = myCommand;
                    retCounter = (int)myOleDbCommand.ExecuteScalar();

                    myOleDbCommand.Dispose();
                }
            }
            catch (Exception theException)
            {
                errorT = theException.Message;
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
            // retCounter stays 0 on an early exit or if an exception occurs before the identity
            // read. Callers can treat 0 as "no row id".
            return retCounter;
        }
    }
}
