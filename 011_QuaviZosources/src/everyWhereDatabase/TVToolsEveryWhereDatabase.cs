/*
 * Reads and writes rows of the MediasI, MediasInfo, Besat and BesatLogs tables in a SQL Server
 * database through ADO.NET, with one method per operation. Each method first requires the class
 * field ok to equal 1, then opens its own SqlConnection from myConnectionString, builds a SQL
 * text, runs it, and closes and disposes the connection in a finally block. Exceptions thrown
 * inside each method's try block are caught: the message goes into the caller's errorT reference
 * and the method returns its fallback, which is false, 0, a list holding whatever rows were read,
 * or nothing. Text and date values are bound as parameters, while integer values are concatenated
 * into the SQL text. No connection or command outlives a single call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using QuaviZo.sources;

namespace everyWhereDatabase
{
    public partial class TVToolsEveryWhereDatabase
    {
        //*******************************************
        public bool saveMediasISQL(TVToolsResponseMediasIEVW computer,ref String errorT)
		{
            // Updates the MediasI row whose compteur equals computer.compteur. It returns true
            // once the UPDATE runs without throwing, even if no row matched, because the affected
            // row count is not checked. When ok is not 1 it returns false without opening a
            // connection.
            if (ok != 1) return false;
			SqlConnection myConnection = null;
            bool ret = false;
			try 
			{
				myConnection = new SqlConnection(myConnectionString);
				if (myConnection != null)
				{
					myConnection.Open();
                    string s1;
                    // idTVT is written into the statement as a plain number. Title and filename
                    // are placeholders that are filled by the parameters added below.
                    s1 = "UPDATE MediasI SET [idTVT]="+ computer.idTVT.ToString()+",[Title]=@Title,[filename]=@filename";
                    // startD and endD are set only when they hold a value, so a null date leaves
                    // the stored column unchanged instead of writing NULL.
                    if (computer.startD.HasValue) s1 = s1 + ",[startD]=@maDate";
                    if (computer.endD.HasValue) s1 = s1 + ",[endD]=@maDate1";
                    // maxCount is written as a quoted literal, so the server must convert the text
                    // to the column's type.
                    s1 = s1 + ",[maxCount]='" + computer.maxCount.ToString() + "',[param1]=@param1,[param2]=@param2,[param3]=@param3,[param4]=@param4";
                    // The row is chosen only by its compteur number. For example, compteur 42
                    // produces WHERE (([compteur])=42);
                    s1 = s1 + " WHERE ((["+"compteur"+"])=" + computer.compteur.ToString()+");";

                    SqlCommand myCommand = new SqlCommand(s1);
                    // Each date parameter is added under the same condition that appended its
                    // placeholder. This keeps the text and the parameter list in step, because a
                    // placeholder with no matching parameter would make ExecuteNonQuery throw.
                    if (computer.startD.HasValue) myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value =  computer.startD.Value;
                    if (computer.endD.HasValue) myCommand.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = computer.endD.Value;
                    // A null or empty string is stored as an empty string, not as NULL, and is
                    // bound with a fixed size of 255.
                    if ((computer.Title == null) || (computer.Title == ""))
                        myCommand.Parameters.Add("@Title", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        // The parameter size is (length + 1) * 2 characters. For example, a Title
                        // of "News" gives (4 + 1) * 2 = 10, which is larger than the text, so it
                        // is not cut short.
                        int ii = computer.Title.Length + 1;
                        myCommand.Parameters.Add("@Title", SqlDbType.NVarChar, ii * 2).Value = computer.Title;
                    }
                    if ((computer.filename == null) || (computer.filename == ""))
                        myCommand.Parameters.Add("@filename", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int ii = computer.filename.Length + 1;
                        myCommand.Parameters.Add("@filename", SqlDbType.NVarChar, ii * 2).Value = computer.filename;
                    }
                    if ((computer.param1 == null) || (computer.param1 == ""))
                        myCommand.Parameters.Add("@param1", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int ii = computer.param1.Length + 1;
                        myCommand.Parameters.Add("@param1", SqlDbType.NVarChar, ii * 2).Value = computer.param1;
                    }
                    if ((computer.param2 == null) || (computer.param2 == ""))
                        myCommand.Parameters.Add("@param2", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int ii = computer.param2.Length + 1;
                        myCommand.Parameters.Add("@param2", SqlDbType.NVarChar, ii * 2).Value = computer.param2;
                    }
                    if ((computer.param3 == null) || (computer.param3 == ""))
                        myCommand.Parameters.Add("@param3", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int ii = computer.param3.Length + 1;
                        myCommand.Parameters.Add("@param3", SqlDbType.NVarChar, ii * 2).Value = computer.param3;
                    }
                    if ((computer.param4 == null) || (computer.param4 == ""))
                        myCommand.Parameters.Add("@param4", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int ii = computer.param4.Length + 1;
                        myCommand.Parameters.Add("@param4", SqlDbType.NVarChar, ii * 2).Value = computer.param4;
                    }
                    // The connection is attached only after every parameter is bound.
                    // ExecuteNonQuery then sends the text and parameters in one round trip.
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    // This line is reached only if ExecuteNonQuery did not throw, so true means
                    // the statement ran, not that a row changed.
                    ret = true;
				}
			}
			catch (Exception ex) 
			{
				// errorT is written only on failure. After a successful call it still holds
				// whatever value the caller passed in.
				errorT = ex.Message;
			}
			finally
			{
				// The close runs whether or not an exception occurred. The State check avoids
				// closing a connection that Open never opened.
				if (myConnection!=null)
				{	if (myConnection.State == ConnectionState.Open)	myConnection.Close();
					myConnection.Dispose();	}
			}
            return ret;
        }
        //*******************************************
        public void deleteMediasInfoSQL(ref String errorT, int mode)
        {
            // Deletes MediasInfo rows and reports failures only through the log call and errorT.
            // Mode 1 removes rows started more than 15 days ago, and any other mode value empties
            // the table.
            if (ok != 1) return;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string s1;
                    s1 = "DELETE FROM MediasInfo;";
                    // For mode 1 the unconditional DELETE is replaced by a filtered one. Rows
                    // whose startD is NULL do not satisfy the < comparison, so they are kept.
                    if (mode == 1) s1 = "DELETE FROM MediasInfo WHERE MediasInfo.startD<@maDate;";
                    SqlCommand myCommand = new SqlCommand(s1);
                    if (mode == 1)
                    {
                        DateTime dt;
                        // The cutoff is the local current time minus 15 days, including the time
                        // of day. For example, a row that started 15 days and 1 hour ago is
                        // deleted, while one that started 14 days ago is kept.
                        dt = DateTime.Now;
                        dt = dt.AddDays(-15);
                        myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value =dt;
                    }
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Unlike the update and insert methods, this failure is also passed to
                // AjouteDebugSQL with the method name prefixed.
                AjouteDebugSQL("deleteMediasInfoSQL error=" + ex.Message);
                errorT = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return ;
        }
        //*******************************************
        public List<TVToolsResponseMediasInfoEVW> getMediasInfoListSQL(int status, ref string errorT)
		{
            // The list is created before the ok check, so callers receive an empty list, never
            // null, when the database is disabled.
            List<TVToolsResponseMediasInfoEVW> mestVars = new List<TVToolsResponseMediasInfoEVW>();
			SqlConnection myConnection = null;
            if (ok != 1) return mestVars;
			try 
			{
				myConnection = new SqlConnection(myConnectionString);
				if (myConnection != null)
				{
					myConnection.Open();
                    // Rows come back in ascending startD order, and SQL Server sorts NULL startD
                    // values first. SELECT * is read by position below, so the MediasInfo column
                    // order must be compteur, idTVT, Title, filename, startD, endD, maxCount and
                    // param1 to param4.
                    string s1="SELECT * FROM MediasInfo ORDER BY MediasInfo.startD;";
                    SqlCommand myCommand = new SqlCommand(s1);
                    myCommand.Connection = myConnection;
                    SqlDataReader myReader = myCommand.ExecuteReader();
					//*************
					while (myReader.Read())
					{
						TVToolsResponseMediasInfoEVW dest = new TVToolsResponseMediasInfoEVW();
						// A NULL column skips its assignment, so the field keeps the default of a
						// new TVToolsResponseMediasInfoEVW. A column of a different type makes the
						// typed getter throw.
						if (!myReader.IsDBNull(0))	dest.compteur =  myReader.GetInt32(0);
						if (!myReader.IsDBNull(1))	dest.idTVT =  myReader.GetInt32(1);
						if (!myReader.IsDBNull(2))	dest.Title =myReader.GetString(2);
                        if (!myReader.IsDBNull(3)) dest.filename = myReader.GetString(3);
                        if (!myReader.IsDBNull(4)) dest.startD = myReader.GetDateTime(4);
                        if (!myReader.IsDBNull(5)) dest.endD = myReader.GetDateTime(5);
                        if (!myReader.IsDBNull(6)) dest.maxCount = myReader.GetInt32(6);
                        if (!myReader.IsDBNull(7)) dest.param1 = myReader.GetString(7);
                        if (!myReader.IsDBNull(8)) dest.param2 = myReader.GetString(8);
                        if (!myReader.IsDBNull(9)) dest.param3 = myReader.GetString(9);
                        if (!myReader.IsDBNull(10)) dest.param4 = myReader.GetString(10);
                        // If a read fails partway through, the rows already added are still
                        // returned, and errorT holds the message.
                        mestVars.Add(dest);
					}
					myReader.Close();
					myReader.Dispose();
				}			
			}
			catch (Exception ex) 
			{
                // Failures are logged through AjouteDebugSQL as well as returned in errorT.
                AjouteDebugSQL("getMediasInfoListSQL error=" + ex.Message );
                errorT = ex.Message;
			}
			finally
			{
				if (myConnection!=null)
				{	if (myConnection.State == ConnectionState.Open)	myConnection.Close();
					myConnection.Dispose();	}
			}
            return mestVars;
		}
        //*******************************************
        public int insertMediasInfoSQL(TVToolsResponseMediasInfoEVW computer, ref string errorT)
        {
            // Inserts one MediasInfo row and returns the identity value the server reports for it.
            // It returns 0 when ok is not 1 or when any step throws.
            if (ok != 1) return 0;
            int idRes = 0;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string s1;
                    // Optional date columns are appended last in both the column list and the
                    // VALUES list, so positions stay aligned. For example, with only endD set, the
                    // list ends with ,[endD] and the values end with ,@maDate1.
                    s1 = "INSERT INTO MediasInfo([idTVT],[Title],[filename],[maxCount],[param1],[param2],[param3],[param4]";
                    if (computer.startD.HasValue) s1 = s1 + ",[startD]";
                    if (computer.endD.HasValue) s1 = s1 + ",[endD]";
                    s1 = s1 + ") VALUES (";
                    // idTVT and maxCount are inserted as quoted literals, while the text fields
                    // use parameters.
                    s1 = s1 + "'" + computer.idTVT.ToString() + "',";
                    s1 = s1 + "@Title,";
                    s1 = s1 + "@filename,";
                    s1 = s1 + "'" + computer.maxCount.ToString() + "',";
                    s1 = s1 + "@param1,";
                    s1 = s1 + "@param2,";
                    s1 = s1 + "@param3,";
                    s1 = s1 + "@param4";
                    if (computer.startD.HasValue) s1 = s1 + ",@maDate";
                    if (computer.endD.HasValue) s1 = s1 + ",@maDate1";
                    s1 = s1 + ");";

                    SqlCommand myCommand = new SqlCommand(s1);
                    // As in the update methods, each date parameter is bound under the same
                    // condition that appended its placeholder.
                    if (computer.startD.HasValue) myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = computer.startD.Value;
                    if (computer.endD.HasValue) myCommand.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = computer.endD.Value;
                    // Empty or null text is inserted as an empty string with size 255. Otherwise
                    // the size is (length + 1) * 2, as in saveMediasISQL.
                    if ((computer.Title == null) || (computer.Title == ""))
                        myCommand.Parameters.Add("@Title", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int ii = computer.Title.Length + 1;
                        myCommand.Parameters.Add("@Title", SqlDbType.NVarChar, ii * 2).Value = computer.Title;
                    }
                    if ((computer.filename == null) || (computer.filename == ""))
                        myCommand.Parameters.Add("@filename", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int ii = computer.filename.Length + 1;
                        myCommand.Parameters.Add("@filename", SqlDbType.NVarChar, ii * 2).Value = computer.filename;
                    }
                    if ((computer.param1 == null) || (computer.param1 == ""))
                        myCommand.Parameters.Add("@param1", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int ii = computer.param1.Length + 1;
                        myCommand.Parameters.Add("@param1", SqlDbType.NVarChar, ii * 2).Value = computer.param1;
                    }
                    if ((computer.param2 == null) || (computer.param2 == ""))
                        myCommand.Parameters.Add("@param2", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int ii = computer.param2.Length + 1;
                        myCommand.Parameters.Add("@param2", SqlDbType.NVarChar, ii * 2).Value = computer.param2;
                    }
                    if ((computer.param3 == null) || (computer.param3 == ""))
                        myCommand.Parameters.Add("@param3", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int ii = computer.param3.Length + 1;
                        myCommand.Parameters.Add("@param3", SqlDbType.NVarChar, ii * 2).Value = computer.param3;
                    }
                    if ((computer.param4 == null) || (computer.param4 == ""))
                        myCommand.Parameters.Add("@param4", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int ii = computer.param4.Length + 1;
                        myCommand.Parameters.Add("@param4", SqlDbType.NVarChar, ii * 2).Value = computer.param4;
                    }
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    // The same command and open connection are reused, because @@Identity reports
                    // the last identity value generated in the current session. Running it on a
                    // new connection would not see this INSERT. The INSERT parameters stay
                    // attached but are not referenced by this text.
                    s1 = "Select @@Identity";
                    myCommand.CommandText = s1;
                    // ExecuteScalar returns the first column of the first row, and Convert.ToInt32
                    // turns that numeric value into an int.
                    idRes = Convert.ToInt32(myCommand.ExecuteScalar());
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                // On failure the method returns 0. If the failure came after the INSERT ran, the
                // row may already exist even though 0 is returned.
                errorT = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return idRes;
        }
        //*******************************************
        public bool saveMediasInfoSQL(TVToolsResponseMediasInfoEVW computer, ref String errorT)
        {
            // Same update logic as saveMediasISQL, but against MediasInfo. The row is matched on
            // compteur, null dates leave columns unchanged, and true means only that the statement
            // did not throw.
            if (ok != 1) return false;
            SqlConnection myConnection = null;
            bool ret = false;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string s1;
                    s1 = "UPDATE MediasInfo SET [idTVT]=" + computer.idTVT.ToString() + ",[Title]=@Title,[filename]=@filename";
                    if (computer.startD.HasValue) s1 = s1 + ",[startD]=@maDate";
                    if (computer.endD.HasValue) s1 = s1 + ",[endD]=@maDate1";
                    s1 = s1 + ",[maxCount]='" + computer.maxCount.ToString() + "',[param1]=@param1,[param2]=@param2,[param3]=@param3,[param4]=@param4";
                    // The WHERE clause uses the compteur value taken from the object, so callers
                    // must pass an object whose compteur was read from the database. A compteur of
                    // 0 matches no generated row.
                    s1 = s1 + " WHERE ((" + "[compteur]" + ")=" + computer.compteur.ToString() + ");";

                    SqlCommand myCommand = new SqlCommand(s1);
                    if (computer.startD.HasValue) myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = computer.startD.Value;
                    if (computer.endD.HasValue) myCommand.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = computer.endD.Value;
                    // Text fields follow the same rule as in the other writers: empty or null text
                    // becomes an empty string, and other text gets size (length + 1) * 2.
                    if ((computer.Title == null) || (computer.Title == ""))
                        myCommand.Parameters.Add("@Title", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int ii = computer.Title.Length + 1;
                        myCommand.Parameters.Add("@Title", SqlDbType.NVarChar, ii * 2).Value = computer.Title;
                    }
                    if ((computer.filename == null) || (computer.filename == ""))
                        myCommand.Parameters.Add("@filename", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int ii = computer.filename.Length + 1;
                        myCommand.Parameters.Add("@filename", SqlDbType.NVarChar, ii * 2).Value = computer.filename;
                    }
                    if ((computer.param1 == null) || (computer.param1 == ""))
                        myCommand.Parameters.Add("@param1", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int ii = computer.param1.Length + 1;
                        myCommand.Parameters.Add("@param1", SqlDbType.NVarChar, ii * 2).Value = computer.param1;
                    }
                    if ((computer.param2 == null) || (computer.param2 == ""))
                        myCommand.Parameters.Add("@param2", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int ii = computer.param2.Length + 1;
                        myCommand.Parameters.Add("@param2", SqlDbType.NVarChar, ii * 2).Value = computer.param2;
                    }
                    if ((computer.param3 == null) || (computer.param3 == ""))
                        myCommand.Parameters.Add("@param3", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int ii = computer.param3.Length + 1;
                        myCommand.Parameters.Add("@param3", SqlDbType.NVarChar, ii * 2).Value = computer.param3;
                    }
                    if ((computer.param4 == null) || (computer.param4 == ""))
                        myCommand.Parameters.Add("@param4", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int ii = computer.param4.Length + 1;
                        myCommand.Parameters.Add("@param4", SqlDbType.NVarChar, ii * 2).Value = computer.param4;
                    }
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    ret = true;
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
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return ret;
        }
        //*******************************************
        public List<TVToolsResponseSubMediasIEVW> chercheBesatLogsSQL(int idME,int idSEI, ref String errorT)
		{
			// Unlike getMediasInfoListSQL, this returns null rather than an empty list when ok is
			// not 1. Callers must check for both.
			SqlConnection myConnection = null;
            if (ok != 1) return null;
			List <TVToolsResponseSubMediasIEVW> mestVars = new List <TVToolsResponseSubMediasIEVW> ();
			try 
			{
				myConnection = new SqlConnection(myConnectionString);
				if (myConnection != null)
				{
					myConnection.Open();
					string s1;
                    // The filter depends on which ids are zero. Both zero reads every row. An
                    // idSEI of zero filters on idMEI alone. A nonzero idSEI filters on both
                    // values, so idME 0 with idSEI 5 matches only rows whose idMEI is 0 and whose
                    // idSEI is 5.
                    if ((idME == 0) && (idSEI == 0))
                        s1 = "SELECT * FROM BesatLogs;";
                    else if (idSEI == 0)
                        s1 = "SELECT * FROM BesatLogs WHERE (("+ "BesatLogs.idMEI" +")=" + idME.ToString() + ");";
                    else
                        s1 = "SELECT * FROM BesatLogs WHERE (((" + "BesatLogs.idMEI" + ")=" + idME.ToString() + ") AND ((" + "BesatLogs.idSEI" + ")=" + idSEI.ToString() + "));";
                    SqlCommand myCommand = new SqlCommand(s1);
                    myCommand.Connection = myConnection;
                    SqlDataReader myReader = myCommand.ExecuteReader();
					
					while (myReader.Read())
					{
						// The first five columns are read by position as compteur, idMediasI,
						// idComputer, startD and maxCount. This relies on BesatLogs having int,
						// int, int, datetime and int in that order, and GetInt32 or GetDateTime
						// throws on any other type.
						TVToolsResponseSubMediasIEVW dest = new TVToolsResponseSubMediasIEVW ();
						if (!myReader.IsDBNull(0))	dest.compteur =  myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1)) dest.idMediasI = myReader.GetInt32(1);
                        if (!myReader.IsDBNull(2)) dest.idComputer = myReader.GetInt32(2);
                        if (!myReader.IsDBNull(3)) dest.startD = myReader.GetDateTime(3);
                        if (!myReader.IsDBNull(4)) dest.maxCount = myReader.GetInt32(4);
                        // Rows already added before an exception are returned together with
                        // errorT.
                        mestVars.Add(dest);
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
				if (myConnection!=null)
				{	if (myConnection.State == ConnectionState.Open)	myConnection.Close();
					myConnection.Dispose();	}
			}
            return mestVars ;
		}	
		//*******************************************
        public void metBesatLogsSQL(int idME,int idSEI, DateTime dt,int mode, ref String errorT)
            {
                // Appends one BesatLogs row from the two ids, the date and the mode. It does not
                // check for an existing row, so each successful call adds another row.
                SqlConnection myConnection = null;
                if (ok != 1) return ;
                try
                {
                    myConnection = new SqlConnection(myConnectionString);
                    if (myConnection != null)
                    {
                        myConnection.Open();
                        // idMEI, idSEI and mode are quoted literals, and only the date goes
                        // through the @maDate parameter, bound as DateTime.
                        string s1 = "INSERT INTO BesatLogs([idMEI],[idSEI],[dateDiff],[mode]) VALUES (" + "'" + idME.ToString() + "'," + "'" + idSEI.ToString() + "'," + "@maDate," + "'" + mode.ToString() + "');";
                        SqlCommand myCommand = new SqlCommand(s1);
                        myCommand.Parameters.Add("@maDate",SqlDbType.DateTime).Value= dt;
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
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
                        if (myConnection.State == ConnectionState.Open) myConnection.Close();
                        myConnection.Dispose();
                    }
                }
                return;
            }
		//*******************************************
        public void metBesatInfosSQL(int mode, int idME, int nbreP, int idSEI, int nbreR, ref String errorT)
		{
			// Keeps a single Besat row for each idMEI and idSEI pair. When a row for the pair is
			// found it overwrites nbreP and nbreR, and otherwise it inserts a new row with those
			// counts.
			SqlConnection myConnection = null;
            if (ok != 1) return ;
			try 
			{
				myConnection = new SqlConnection(myConnectionString);
				if (myConnection != null)
				{
					myConnection.Open();
                    int i1 = 0;
                    string s1;

                    // Looks up the pair first to choose between UPDATE and INSERT.
                    s1 = "SELECT * FROM Besat WHERE ((("+ "Besat.idMEI" +")=" + idME.ToString() + ") AND ((" + "Besat.idSEI" + ")=" + idSEI.ToString() + "));";
                    SqlCommand myCommand = new SqlCommand(s1); myCommand.Connection = myConnection;
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    // Only the first returned row is examined, so if several rows share the pair,
                    // only that one is updated.
                    if (myReader.Read())
                    {
                        i1 = 0;
                        // Column 0 is taken as the row's compteur. A NULL or 0 value counts as not
                        // found, and then errorT is set and nothing is written.
                        if (!myReader.IsDBNull(0)) i1 = myReader.GetInt32(0);
                        if (i1 != 0)
                        {
                            // The update targets the row by compteur rather than by the id pair.
                            // The new counts are written as quoted literals.
                            s1 = "UPDATE Besat SET "+ "Besat.[nbreP]='" + nbreP.ToString() + "', Besat.[nbreR]='" + nbreR.ToString() +
                                "' WHERE "+"((Besat.compteur)=" + i1.ToString() + ");";
                            myCommand = new SqlCommand(s1);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();
                        }
                        else
                        {
                            errorT = "metBesatInfosCE: cannot find compteur!";
                        }
                    }
                    else
                    {
                        // No existing row for the pair, so a new one is inserted with both ids and
                        // both counts.
                        s1 = "INSERT INTO Besat([idMEI],[idSEI],[nbreP],[nbreR]) VALUES (" + "'" + idME.ToString() + "'," + "'" + idSEI.ToString() + "'," + "'" + nbreP.ToString() + "'," + "'" + nbreR.ToString() + "');";
                        myCommand = new SqlCommand(s1);
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                    }
                }			
			}
			catch (Exception ex) 
			{
                // Any failure, whether in the lookup, the update or the insert, ends up here with
                // its message in errorT.
                errorT = ex.Message;
			}
			finally
			{
				if (myConnection!=null)
				{	if (myConnection.State == ConnectionState.Open)	myConnection.Close();
					myConnection.Dispose();	}
			}
			return ;        }
	//*******************************************
        public bool chercheBesatInfosSQL(int mode, int idME, ref int nbreP, int idSEI, ref int nbreR, ref String errorT)
		{
            // Reads nbreP and nbreR of the Besat row for the idME and idSEI pair into the caller's
            // references. It returns true when such a row exists, even if the counts could not be
            // parsed.
            if (ok != 1) return false;
            bool ret = false; 
			SqlConnection myConnection = null;
			try 
			{
				myConnection = new SqlConnection(myConnectionString);
				if (myConnection != null)
				{
					myConnection.Open();
					string s1;
                        // This is the same pair lookup as in metBesatInfosSQL, and only the first
                        // matching row is read.
                        s1 = "SELECT * FROM Besat WHERE ((("+ "Besat.idMEI" +")=" + idME.ToString() + ") AND ((" + "Besat.idSEI" + ")=" + idSEI.ToString() + "));";
                    SqlCommand myCommand = new SqlCommand(s1);
                    myCommand.Connection = myConnection;
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        ret = true;
                        // Columns are read by name, turned into text and parsed. A NULL column
                        // yields an empty string, the parse fails silently, and the caller's value
                        // is kept. For example, if nbreP is NULL and the caller passed 7, it stays
                        // 7 and the method still returns true.
                        string s2 = myReader["nbreP"].ToString();
                        try { nbreP =Int32.Parse(s2); } catch { }
                        s2 = myReader["nbreR"].ToString();
                        try { nbreR = Int32.Parse(s2); } catch { }
                    }
                    // The reader is closed here only on the path without an exception. The
                    // connection itself is always closed in finally.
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
				if (myConnection!=null)
				{	if (myConnection.State == ConnectionState.Open)	myConnection.Close();
					myConnection.Dispose();	}
			}
			// ret is false when no row exists or when the query threw. errorT distinguishes the
			// two, because only a failure sets it.
			return ret;
		}

    }
}
