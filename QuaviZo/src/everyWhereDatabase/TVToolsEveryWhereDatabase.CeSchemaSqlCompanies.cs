using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data;
using System.Data.SqlServerCe;


namespace everyWhereDatabase
{
    public partial class TVToolsEveryWhereDatabase
    {
        public bool DoesFieldExistCE(ref System.Data.SqlServerCe.SqlCeConnection myConnection, string tblName, string fldName)
        {
            bool result = false;
            DataTable tempTable = new DataTable();
            SqlCeDataAdapter myAdap = new SqlCeDataAdapter("Select TOP 1 * from " + tblName, myConnection);
            myAdap.Fill(tempTable);
            if (tempTable.Columns.IndexOf(fldName) == -1)
            {
                result = false;
            }
            else
            {
                result = true;
            }
            tempTable.Dispose();
            return result;
        }

        public void createTableCE(ref System.Data.SqlServerCe.SqlCeConnection myConnection, string tableName, string indexName)
        {
            if (DoesTableExistCE(ref myConnection, tableName) == false)
            {

                // SQL Command
                string mySql =
                    "CREATE TABLE "+ tableName + " ([" + indexName + "] INTEGER IDENTITY(1,1) PRIMARY KEY);";
                // Execute Query
                SqlCeCommand sqlC = new SqlCeCommand(mySql);
                sqlC.Connection = myConnection;
                sqlC.ExecuteNonQuery();
                sqlC.Dispose();
            }


        }

        private string createFieldCEError = "";

        public void createFieldCE(ref System.Data.SqlServerCe.SqlCeConnection myConnection, string tableName, string fieldName, string fieldType)
        {
           
            try
            {




                if (DoesFieldExistCE(ref myConnection, tableName, fieldName) == false)
                {
                    // SQL Command
                    string mySql =
                        "ALTER TABLE " + tableName + " ADD COLUMN [" + fieldName + "] " + fieldType + ";";
                    // Execute Query
                    SqlCeCommand sqlC = new SqlCeCommand(mySql);
                    sqlC.Connection = myConnection;
                    sqlC.ExecuteNonQuery();
                    sqlC.Dispose();
                }

            }
            catch (System.Exception ex)
            {
                AjouteDebug("createFieldCE error=" + ex.Message);
                createFieldCEError = ex.Message;
            }

        }

        public void updateDatabaseDefinitionCE(ref System.Data.SqlServerCe.SqlCeConnection myConnection, ref string errorT)
        {
            
            
            SqlCeCommand cmd = new SqlCeCommand("SELECT * FROM databaseVersion;");
            cmd.Connection = myConnection;
            int newVersion = 8;
            int curVersion = 0;
            int update = 0;
            SqlCeDataReader reader = cmd.ExecuteReader();
            if (reader.Read())
            {
                reader["version"].ToString();
                if (reader.IsDBNull(1) == false)
                {
                    curVersion = reader.GetInt32(1);
                }
                if (curVersion < newVersion)
                {

                    SqlCeCommand cmd2 = new SqlCeCommand("UPDATE databaseVersion SET databaseVersion.[version]=" + newVersion.ToString() + ";");
                    cmd2.Connection = myConnection;
                    cmd2.ExecuteNonQuery();
                    cmd2.Dispose();
                    update = 1;
                }
            }
            else
            {
                SqlCeCommand cmd2 = new SqlCeCommand("INSERT INTO databaseVersion([version]) VALUES (" + "'" + newVersion.ToString() + "');");
                cmd2.Connection = myConnection;
                cmd2.ExecuteNonQuery();
                cmd2.Dispose();
                update = 1;
            }

            if (update == 1)
            {
                createFieldCEError = "";

                createTableCE(ref myConnection, "Customers", "compteur");

                createFieldCE(ref myConnection, "Customers", "Title", "INT");
                createFieldCE(ref myConnection, "Customers", "FirstName", "NVARCHAR(255)");
                createFieldCE(ref myConnection, "Customers", "LastName", "NVARCHAR(255)");
                createFieldCE(ref myConnection, "Customers", "Address1", "NVARCHAR(255)");
                createFieldCE(ref myConnection, "Customers", "Address2", "NVARCHAR(255)");
                createFieldCE(ref myConnection, "Customers", "Town", "NVARCHAR(255)");
                createFieldCE(ref myConnection, "Customers", "ZIP", "NVARCHAR(255)");
                createFieldCE(ref myConnection, "Customers", "State", "NVARCHAR(255)");
                createFieldCE(ref myConnection, "Customers", "Country", "INT");
                createFieldCE(ref myConnection, "Customers", "Language", "INT");
                createFieldCE(ref myConnection, "Customers", "Location", "INT");
                createFieldCE(ref myConnection, "Customers", "Tariff", "INT");
                createFieldCE(ref myConnection, "Customers", "Status", "INT");
                createFieldCE(ref myConnection, "Customers", "PIN", "NVARCHAR(255)");
                createFieldCE(ref myConnection, "Customers", "RightStart", "DATETIME");
                createFieldCE(ref myConnection, "Customers", "RightEnd", "DATETIME");
                createFieldCE(ref myConnection, "Customers", "LocationName", "NVARCHAR(255)");
                createFieldCE(ref myConnection, "Customers", "TariffName", "NVARCHAR(255)");
                createFieldCE(ref myConnection, "Customers", "customerGroup", "INT");
                createFieldCE(ref myConnection, "Customers", "customerGroupName", "NVARCHAR(255)");
                createFieldCE(ref myConnection, "Customers", "company", "INT");
                createFieldCE(ref myConnection, "Customers", "companyName", "NVARCHAR(255)");

                createFieldCE(ref myConnection, "Customers", "kodiLanguage", "INT");

                
                createTableCE(ref myConnection, "MediasI", "compteur");

                createFieldCE(ref myConnection, "MediasI", "idTVT", "INT");
                createFieldCE(ref myConnection, "MediasI", "Title", "NVARCHAR(255)");
                createFieldCE(ref myConnection, "MediasI", "filename", "NVARCHAR(255)");
                createFieldCE(ref myConnection, "MediasI", "startD", "DATETIME");
                createFieldCE(ref myConnection, "MediasI", "endD", "DATETIME");
                createFieldCE(ref myConnection, "MediasI", "maxCount", "INT");

                createFieldCE(ref myConnection, "MediasI", "param1", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "MediasI", "param2", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "MediasI", "param3", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "MediasI", "param4", "NVARCHAR(4000)");

                createTableCE(ref myConnection, "subMediasI", "compteur");

                createFieldCE(ref myConnection, "subMediasI", "idMediasI", "INT");

                createFieldCE(ref myConnection, "subMediasI", "idComputer", "INT");
                createFieldCE(ref myConnection, "subMediasI", "startD", "DATETIME");
                createFieldCE(ref myConnection, "subMediasI", "endD", "DATETIME");
                createFieldCE(ref myConnection, "subMediasI", "maxCount", "INT");
                createFieldCE(ref myConnection, "subMediasI", "curCount", "INT");

                createFieldCE(ref myConnection, "subMediasI", "param1", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "subMediasI", "param2", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "subMediasI", "param3", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "subMediasI", "param4", "NVARCHAR(4000)");

                createTableCE(ref myConnection, "Besat", "compteur");
                createFieldCE(ref myConnection, "Besat", "idMEI", "INT");
                createFieldCE(ref myConnection, "Besat", "idSEI", "INT");
                createFieldCE(ref myConnection, "Besat", "nbreP", "INT");
                createFieldCE(ref myConnection, "Besat", "nbreR", "INT");

                createTableCE(ref myConnection, "BesatLogs", "compteur");
                createFieldCE(ref myConnection, "BesatLogs", "idMEI", "INT");
                createFieldCE(ref myConnection, "BesatLogs", "idSEI", "INT");
                createFieldCE(ref myConnection, "BesatLogs", "dateDiff", "DATETIME");
                createFieldCE(ref myConnection, "BesatLogs", "mode", "INT");

                if (createFieldCEError != "")
                {
                    errorT = createFieldCEError;
                    SqlCeCommand cmd3 = new SqlCeCommand("UPDATE databaseVersion SET databaseVersion.[version]=" + curVersion.ToString() + ";");
                    cmd3.Connection = myConnection;
                    cmd3.ExecuteNonQuery();
                    cmd3.Dispose();
                }


            }


        }

        public bool chargeOptionsSQL( ref string errorT)
        {

            SqlConnection myConnection = null;
            bool myResult = false;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // SQL Command
                    string mySql = "SELECT * FROM mainOptions;";
                    SqlCommand sqlC = new SqlCommand(mySql);
                    sqlC.Connection = myConnection;

                    // Execute Query
                    SqlDataReader myReader = sqlC.ExecuteReader(CommandBehavior.CloseConnection);
                    int fieldCount = myReader.FieldCount;

                    if (myReader.Read())
                    {
                        for (int i = 0; i < optionsNumber; i++)
                        {
                            string nToCheck = "bufSX" + (i + 1).ToString();
                            if (myReader[nToCheck] != null) { bufSX[i] = myReader[nToCheck].ToString(); }
                            nToCheck = "bufVX" + (i + 1).ToString();
                            if (myReader[nToCheck] != null)
                            {
                                string b = myReader[nToCheck].ToString();
                                bufVX[i] = myIntParse(b);
                            }
                        }

                        ok = 1;
                        myResult = true;
                    }

                    myReader.Close();
                    myReader.Dispose();

                }

            }

            catch (Exception ex)
            {
                AjouteDebug("chargeOptionsSQL error=" + ex.Message);
                errorT = ex.Message;
             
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
               
            return myResult;
        }

        public string ConnectSQL(string myPassword, string myCompany, ref string errorT)
        {

            string myCompanyID = "0";

            SqlConnection myConnection = null;
            
            if (ok != 1) return myCompanyID;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // SQL Command
                    string mySql = "SELECT * FROM Companies WHERE (((Companies.Name)=@Name) AND ((Companies.password)=@password));";
                    SqlCommand sqlC = new SqlCommand(mySql);
                    sqlC.Parameters.AddWithValue("@Name", myCompany ?? "");
                    sqlC.Parameters.AddWithValue("@password", myPassword ?? "");
                    sqlC.Connection = myConnection;

                    // Execute Query
                    SqlDataReader myReader = sqlC.ExecuteReader(CommandBehavior.CloseConnection);
                 

                 
                    if (myReader.Read())
                    {
                        myCompanyID = myReader["companyID"].ToString();
                        
                    }
                    myReader.Close();
                    myReader.Dispose();
                   
                }

            }

            catch (Exception ex)
            {
                AjouteDebug("ConnectSQL error=" + ex.Message);
                errorT = ex.Message;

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

            return myCompanyID;

        }

#if EVW_OTHER_COPY // 013's TVToolsEveryWhereDatabase.SqlDeviceStates.cs holds the built updateDatabaseDefinitionSQL(ref string), searchKeySQL, changeCompanySQL
        public string updateDatabaseDefinitionSQL( ref string errorT)
        {

            string myCompanyID = "0";
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    updateDatabaseDefinitionSQL(ref myConnection, ref errorT);
                }

            }

            catch (Exception ex)
            {
                AjouteDebug("updateDatabaseDefinitionSQL error=" + ex.Message);
                errorT = ex.Message;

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

            return myCompanyID;

        }

        public string searchKeySQL(int id, ref string errorT)
        {

            string myKey="0";

            SqlConnection myConnection = null;

            if (ok != 1) return myKey;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // SQL Command
                    string mySql = "SELECT * FROM Companies WHERE ((Companies.companyID)=" + id.ToString() + ");";
                    SqlCommand sqlC = new SqlCommand(mySql);
                    sqlC.Connection = myConnection;

                    // Execute Query
                    SqlDataReader myReader = sqlC.ExecuteReader(CommandBehavior.CloseConnection);



                    if (myReader.Read())
                    {
                        myKey = myReader["key"].ToString();

                    }
                    myReader.Close();
                    myReader.Dispose();

                }

            }

            catch (Exception ex)
            {
                AjouteDebug("searchKeySQL error=" + ex.Message);
                errorT = ex.Message;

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

            return myKey;
        }

        public string changeCompanySQL(int id, string company, string password, ref string errorT)
        {


            SqlConnection myConnection = null;

            if (ok != 1) return "not ok";

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // SQL Command
                    string mySql = "UPDATE Companies SET Companies.[Name]=@Name, Companies.[password]=@password WHERE ((Companies.companyID)=" + id.ToString() + ");";
                    SqlCommand sqlC = new SqlCommand(mySql);
                    sqlC.Parameters.AddWithValue("@Name", company ?? "");
                    sqlC.Parameters.AddWithValue("@password", password ?? "");
                    sqlC.Connection = myConnection;

                    // Execute Query
                    sqlC.ExecuteNonQuery();
                    sqlC.Dispose();
                  
                  }

            }

            catch (Exception ex)
            {
                errorT = ex.Message;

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

            return "OK changeCompany";

        }
#endif

        public bool forceCompanySQL(string company, string password, string key, ref string error)
        {

            SqlConnection myConnection = null;
            bool ret = false;
            error = "";

            if (ok != 1) return false;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // SQL Command
                    string mySql = "UPDATE Companies SET Companies.[Name]=@Name, Companies.[password]=@password,Companies.[key]=@key;";
                    SqlCommand sqlC = new SqlCommand(mySql);
                    sqlC.Parameters.AddWithValue("@Name", company ?? "");
                    sqlC.Parameters.AddWithValue("@password", password ?? "");

                    if (key == "" || key == null)
                    {
                        sqlC.Parameters.Add("@key", SqlDbType.NVarChar, 50).Value = "";
                    }
                    else
                    {
                        int len = key.Length;
                        len++;
                        sqlC.Parameters.Add("@key", SqlDbType.NVarChar, len*2).Value = key;//Sometimes  Update failed

                    }


                    sqlC.Connection = myConnection;

                    // Execute Query
                    sqlC.ExecuteNonQuery();
                    sqlC.Dispose();
                    ret = true;

                }

            }

            catch (Exception ex)
            {
                error = ex.Message;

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

            return ret;

        }

        public string changeKeySQL(int id, string name, ref string errorT)
        {


            SqlConnection myConnection = null;

            if (ok != 1) return "not ok";

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // SQL Command
                    string mySql;

                    if (id == 0)
                    {
                        mySql = "UPDATE Companies SET Companies.[key]=@key;";
                    }
                    else
                    {
                        mySql = "UPDATE Companies SET Companies.[key]=@key";
                        mySql = mySql + " WHERE ((Companies.companyID)=" + id.ToString() + ");";
                    }

                    SqlCommand sqlC = new SqlCommand(mySql);


                    if (name == "" || name == null)
                    {
                        sqlC.Parameters.Add("@key", SqlDbType.NVarChar, 50).Value = "";
                    }
                    else
                    {
                        int len = name.Length;
                        len++;
                        sqlC.Parameters.Add("@key", SqlDbType.NVarChar, len*2).Value = name;//Sometimes  Update failed

                    }


                    sqlC.Connection = myConnection;

                    // Execute Query
                    sqlC.ExecuteNonQuery();
                    sqlC.Dispose();



                }

            }

            catch (Exception ex)
            {
                errorT = ex.Message;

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

            return "OK changeCompany";

        }

       



         
        public string findCompanyRegisterPasswordSQL(int myCompanyID, ref string errorT)
        {

            
            string myPassword = "0";

            SqlConnection myConnection = null;

            if (ok != 1) return myPassword;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // SQL Command
                    string mySql = "SELECT * FROM Companies WHERE (((Companies.companyID)=" + myCompanyID.ToString() + "));";
                    SqlCommand sqlC = new SqlCommand(mySql);
                    sqlC.Connection = myConnection;

                    // Execute Query
                    SqlDataReader myReader = sqlC.ExecuteReader(CommandBehavior.CloseConnection);



                    if (myReader.Read())
                    {
                        myPassword = myReader["passwordforRegister"].ToString();

                    }
                    myReader.Close();
                    myReader.Dispose();

                }

            }

            catch (Exception ex)
            {
                errorT = ex.Message;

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

            return myPassword;
        }

       

        public string insertPlayerPCSQL(string machineCode, string nameComplet, int type, int myCompanyID, ref string errorT)
        {

            int myCounterID = 0;
            SqlConnection myConnection = null;
            if (ok != 1) return myCounterID.ToString();

            try
            {

                string name;
                int pos = nameComplet.IndexOf('¤');
                if (pos != -1) { name = nameComplet.Substring(0, pos); }
                else { name = nameComplet; }

                //
                // Find Devices
                //
                int autStart = 2;

                string key = searchKey(myCompanyID, ref errorT);
                if (key != "0")
                {
                    string a0 = ""; string a1 = "";
                    string b = ""; string c = ""; string d = ""; string e = ""; string f = "";

                    if (extraitMatru(key, ref a0, ref a1, ref b, ref c, ref d, ref e, ref f, ref errorT))
                    {
                        try
                        {
                            autStart = myIntParse(b);
                        }
                        catch
                        {

                        }

                    }
                }

                if (autStart < 2) autStart = 2;
                 //
                // End Devices
                //

                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    // SQL Command
                    string mySql1;
                    string name1 = name.Replace("'", "''");

                    mySql1 = "SELECT * FROM Computers WHERE (((Computers.PCName)='" + name1 + "') AND ((Computers.machineCode)=@machineCode) AND ((Computers.type)=" + type.ToString() + "));";
                    SqlCommand sqlC = new SqlCommand(mySql1);
                    sqlC.Parameters.AddWithValue("@machineCode", machineCode ?? "");
                    sqlC.Connection = myConnection;

                    // Execute Query
                    SqlDataReader myReader = sqlC.ExecuteReader();



                    if (myReader.Read())
                    {

                        myCounterID = myIntParse(myReader["counterID"].ToString());



                        myReader.Close();
                        myReader.Dispose();

                    }
                    else
                    {

                        myReader.Close();
                        myReader.Dispose();

                        //too many devices ?

                        int nbD = 0;

                        mySql1 = "SELECT Count(Computers.counterID) as amount FROM Computers WHERE ((Computers.type)=" + type.ToString() + ");";

                        try
                        {

                            SqlCommand myCommand = new SqlCommand(mySql1);
                            myCommand.Connection = myConnection;
                            nbD = Convert.ToInt32(myCommand.ExecuteScalar());
                            myCommand.Dispose();
                        }

                        catch (Exception ex)
                        {
                            errorT = "insertPlayerPC error getting number of devices in Computers " + ex.Message;
                        }


                        if (nbD >= autStart)
                        {
                            errorT = "insertPlayerPC error inserting Device: too many devices! (" + nbD.ToString() + "/" + autStart.ToString()+")";
                        }
                        else
                        {


                            // SQL Command
                            mySql1 = "INSERT INTO Computers([PCName], [machineCode],[type],[company_ID]) VALUES (@PCName, @machineCode,'" + type.ToString() + "','" + myCompanyID.ToString() + "');";
                            SqlCommand sqlC2 = new SqlCommand(mySql1);
                            sqlC2.Parameters.Add("@PCName", SqlDbType.NVarChar, 255).Value = name;
                            sqlC2.Parameters.Add("@machineCode", SqlDbType.NVarChar, 255).Value = machineCode;
                            sqlC2.Connection = myConnection;

                            // Execute Query
                            sqlC2.ExecuteNonQuery();

                            string sql2 = "Select @@Identity";
                            sqlC2.CommandText = sql2;

                            myCounterID = Convert.ToInt32(sqlC2.ExecuteScalar());

                            sqlC2.Dispose();

                            //insert other device
                            pos = nameComplet.IndexOf('¤');

                            if (pos != -1)
                            {
                                nameComplet = nameComplet.Substring(pos + 1);

                                while (nameComplet != null)
                                {
                                    pos = nameComplet.IndexOf('¤');
                                    if (pos != -1)
                                    {
                                        name1 = (nameComplet.Substring(0, pos));

                                        nameComplet = nameComplet.Substring(pos + 1);

                                    }
                                    else
                                    {

                                        name1 = nameComplet;
                                        nameComplet = null;
                                    }


                                    string mySql = "INSERT INTO Computers([PCName], [machineCode],[type],[company_ID]) VALUES (@PCName, @machineCode,'" + type.ToString() + "','" + myCompanyID.ToString() + "');";
                                    SqlCommand sqlC3 = new SqlCommand(mySql);
                                    sqlC3.Parameters.Add("@PCName", SqlDbType.NVarChar, 255).Value = name + "-" + name1;
                                    sqlC3.Parameters.Add("@machineCode", SqlDbType.NVarChar, 255).Value = machineCode;
                                    sqlC3.Connection = myConnection;

                                    // Execute Query
                                    sqlC3.ExecuteNonQuery();
                                    sqlC3.Dispose();
                                }



                            }
                        }


                    }

                }

            }

            catch (Exception ex)
            {
                errorT = ex.Message;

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

            return myCounterID.ToString();
        }

        public string findAndroidSQL(string name, string machineCode, string mac, int myCompanyID, string ipC, ref bool mustSetIP, ref string errorT)
        {

            int myCounterID = 0;
            SqlConnection myConnection = null;
            if (machineCode == "") { machineCode = "Android"; }
           
            int xType = 2;
            if (ok != 1) return myCounterID.ToString();

            //
            // Find Devices
            //
            int autStart = 2;

            string key = searchKey(myCompanyID, ref errorT);
            if (key != "0")
            {
                string a0 = ""; string a1 = "";
                string b = ""; string c = ""; string d = ""; string e = ""; string f = "";

                if (extraitMatru(key, ref a0, ref a1, ref b, ref c, ref d, ref e, ref f, ref errorT))
                {
                    try
                    {
                        autStart = myIntParse(a1);
                    }
                    catch
                    {

                    }

                }
            }

            if (autStart < 2) autStart = 2;
            //
            // End Devices
            //

            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    // SQL Command
                    string name1 = name.Replace("'", "''");

                    string mySql = "SELECT * FROM Computers WHERE (((Computers.PCName)='" + name1 + "') AND ((Computers.type)=" + xType.ToString() + "));";
                    SqlCommand sqlC = new SqlCommand(mySql);
                    sqlC.Connection = myConnection;

                    string mcBase="";
                    string dnsBase = ""; string macBase = "";

                    // Execute Query
                    SqlDataReader myReader = sqlC.ExecuteReader();



                    if (myReader.Read())
                    {

                        try
                        {
                            myCounterID = myIntParse(myReader["counterID"].ToString());
                            mcBase = myReader["machineCode"].ToString();
                            dnsBase = myReader["S4"].ToString();//IP DNS
                            macBase = myReader["S5"].ToString();//MAC ADR

                            myReader.Close();//Not needed anymore
                            myReader.Dispose();

                        }
                        catch (Exception e)
                        {
                            errorT = "findAndroid: error in Parse " + e.Message;
                        }

                        if (machineCode != "Android" && machineCode != mcBase && mcBase != "Android")
                        {
                            errorT = "findAndroid error: same device name, but not the same uniqueID in database. Cannot connect.";
                            myCounterID = 0;
                            return myCounterID.ToString();
                        }

                        //gÃ¨re le changement d'adresse ip
                        string dns1 = "";

                        if (dnsBase != null && dnsBase != "")
                        {
                             dns1 = this.getArgument(dnsBase,4);
                            if (ipC != "" && dns1 != ipC)
                            {
                                mustSetIP = true; //network changed; must update ip/gateway/dns              
                            }
                        }
                        else
                        {
                            if (ipC != "")
                            {
                                mustSetIP = true;
                            }
                        }

                        //gÃ¨re le changement de la MAC


                        string mac1 = this.getArgument(macBase, 1);
                        if (mac != mac1)
                        {
                            mustSetIP = true; 
                        }


                    }
                    else
                    {

                        myReader.Close();
                        myReader.Dispose();

                        //too many ?

                        int nbD = 0;

                        mySql = "SELECT Count(Computers.counterID) as amount FROM Computers WHERE ((Computers.type)=" + xType.ToString() + ");";

                        try
                        {




                            sqlC = new SqlCommand(mySql);
                            sqlC.Connection = myConnection;
                            nbD = Convert.ToInt32(sqlC.ExecuteScalar());
                            sqlC.Dispose();

                        }

                        catch (Exception exA)
                        {
                            errorT = " findAndroid error getting number of device in Computers " + exA.Message;
                        }


                        if (nbD >= autStart)
                        {
                            errorT = " findAndroid error inserting Device: too many android devices! (" + nbD.ToString() + "/" + autStart.ToString() + ")";
                        }
                        else
                        {
                            mustSetIP = true; //New device: 
                                              // SQL Command
                            mySql = "INSERT INTO Computers([PCName], [machineCode],[type],[company_ID]) VALUES (@PCName, @machineCode,'" + xType.ToString() + "','" + myCompanyID.ToString() + "');";
                            sqlC = new SqlCommand(mySql);
                            sqlC.Parameters.Add("@PCName", SqlDbType.NVarChar, 255).Value = name;
                            sqlC.Parameters.Add("@machineCode", SqlDbType.NVarChar, 255).Value = machineCode;
                            try
                            {

                                sqlC.Connection = myConnection;

                                // Execute Query
                                sqlC.ExecuteNonQuery();

                                string sql2 = "Select @@Identity";
                                sqlC.CommandText = sql2;

                                myCounterID = Convert.ToInt32(sqlC.ExecuteScalar());

                                sqlC.Dispose();
                            }
                            catch (Exception exB)
                            {
                                errorT = " findAndroid error inserting Device: must be already inserted with a different company or different machine code error="+exB.Message;
                            }
                        }

                    }

                }

            }

            catch (Exception ex)
            {
                errorT = "findAndroid " + ex.Message;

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

            return myCounterID.ToString();
        }


    }
}
