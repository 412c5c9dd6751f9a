/*
 * Runs the OLE DB (Jet/Access) versions of several database operations of a partial class. Each
 * public data method reads TVT.typeDB and hands off to its CE variant for 1 or its SQL variant for
 * 2. Any other value opens a new connection from myConnectionString, runs the commands and closes
 * the connection. Failures are caught and their message is stored in the shared error field,
 * sometimes also logged through TVT.AjouteDebug, instead of being thrown. The schema helpers work
 * on a connection the caller has already opened, and they leave it open.
 */
using System;
using System.Data;
using System.Data.OleDb;

namespace QuaviZo.sources
{
  public partial class TVToolsLocalDatabase
	{
    /// <summary>
    /// Scans every Serveurs row, comparing Company to serveurName with an exact, case-sensitive
    /// string match. If a row matches, that row's key1 is overwritten and its compteur is returned.
    /// If none matches, a new row is inserted. If an exception is caught, the value returned is
    /// whatever myCompanyID held at that moment.
    /// </summary>
    public int findServeur2(String serveurName, String key)
    {
      // Only 1 and 2 delegate. A value of 0, or any value not listed, falls through to the OLE DB
      // code below.
      switch (TVT.typeDB)
      { // 0=normal *1=CE *2=SQL
        case 0 : // do nothing
        break;
        case 1 : // Compact Edition
          return findServeur2CE(serveurName, key);
        case 2 : // SQL Server
          return findServeur2SQL(serveurName, key);
      }

      int myCompanyID = 0;
      OleDbConnection myConnection = null;

      try
      {
        myConnection = new OleDbConnection(myConnectionString);
        if (myConnection != null)
        {
          myConnection.Open();

          OleDbCommand myCommand = new OleDbCommand("SELECT * FROM Serveurs;");
          myCommand.Connection = myConnection;

          String newServeurName = "";
          bool found = false;
          OleDbDataReader myReader = myCommand.ExecuteReader();
          while (myReader.Read())
          {
            newServeurName = myReader["Company"].ToString();
            String serveurCompteur = myReader["compteur"].ToString();
            // Reset for each row, and the parse failure is swallowed, so a compteur that cannot be
            // parsed gives 0 rather than the previous row's id.
            myCompanyID = 0;
            try
            {
              myCompanyID = myIntParse(serveurCompteur);
            }
            catch
            {
            }
            // The id is parsed before this comparison, so after the break myCompanyID holds the
            // matched row's compteur.
            if (serveurName == newServeurName)
            {
              found = true;
              break;
            }
          }
          // The reader is closed before the UPDATE or INSERT below reuses the same connection.
          myReader.Close();
          myReader.Dispose();
          if (found == true)
          {
            // The key is passed as a positional ? parameter, while the id is concatenated into the
            // text. The same statement also sets Problem to '0' on the matched row.
            myCommand = new OleDbCommand("UPDATE Serveurs SET Serveurs.[key1]=?,Serveurs.[Problem]='0' WHERE ((Serveurs.compteur)=" + myCompanyID.ToString() + ");");
            // A null or empty key is sent as an empty string with size 255.
            if ((key == null) || (key == ""))
              myCommand.Parameters.Add("@key1", OleDbType.Char, 255).Value = "";
            else
            {
              // The parameter size is (length + 1) * 2. For example, key "abc" gives 3 + 1 = 4, so
              // the size is 8.
              int l = key.Length; l++;
              myCommand.Parameters.Add("@key1", OleDbType.Char, l * 2).Value = key;
            }
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
          }
          else
          {
            // On the insert path, compteur is not read back, so the value returned for the new row
            // is 0, not its id.
            myCompanyID = 0;
            // OLE DB binds ? placeholders by position, so the parameters must be added in this
            // order: Company first, then key1.
            myCommand = new OleDbCommand("INSERT INTO Serveurs([Company],[key1]) VALUES (" +
                                         "?," + // @Company
                                         "?" + // @key1
                                         ");");

            // The Company value is sized the same way as the key. A null name is stored as an
            // empty string.
            if ((serveurName == null) || (serveurName == ""))
              myCommand.Parameters.Add("@Company", OleDbType.Char, 255).Value = "";
            else
            {
              int l = serveurName.Length; l++;
              myCommand.Parameters.Add("@Company", OleDbType.Char, l * 2).Value = serveurName;
            }
            if ((key == null) || (key == ""))
              myCommand.Parameters.Add("@key1", OleDbType.Char, 255).Value = "";
            else
            {
              int l = key.Length; l++;
              myCommand.Parameters.Add("@key1", OleDbType.Char, l * 2).Value = key;
            }
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
          }
        }
      }
      catch (System.Exception e)
      {
        // The method name is put in front of the message so it can be told apart from other
        // failures that also write to error.
        error = "findServeur2 " + e.Message;
      }
      finally
      {
        // The connection is closed here but not disposed, unlike in resetDatabase.
        if ((myConnection != null) && (myConnection.State == ConnectionState.Open))
          myConnection.Close();
      }

      return myCompanyID;
    }

    /// <summary>
    /// Deletes every row from the listed tables. In Companies and mainOptions, rows whose company
    /// id equals myCompanyID are kept. The DELETEs run one at a time with no transaction, so if one
    /// fails, the later ones are skipped and the earlier deletions stay in place.
    /// </summary>
    public void resetDatabase(int myCompanyID)
    {
      switch (TVT.typeDB)
      { // 0=normal *1=CE *2=SQL
        case 0 : // do nothing
        break;
        case 1 : // Compact Edition
          resetDatabaseCE(myCompanyID);
          return;
        case 2 : // SQL Server
          resetDatabaseSQL(myCompanyID);
          return;
      }

      OleDbConnection myConnection = null;
      // DEBUG
      int traceBeginTime = Environment.TickCount & Int32.MaxValue;

      try
      {
        myConnection = new OleDbConnection(myConnectionString);
        if (myConnection != null)
        {
          myConnection.Open();

          // DELETE * is Jet/Access SQL syntax.
          OleDbCommand myCommand = new OleDbCommand("DELETE * FROM MediaItems;");
          myCommand.Connection = myConnection;
          myCommand.ExecuteNonQuery();
          myCommand.Dispose();

          myCommand = new OleDbCommand("DELETE * FROM RensDate;");
          myCommand.Connection = myConnection;
          myCommand.ExecuteNonQuery();
          myCommand.Dispose();

          myCommand = new OleDbCommand("DELETE * FROM RensNum;");
          myCommand.Connection = myConnection;
          myCommand.ExecuteNonQuery();
          myCommand.Dispose();

          myCommand = new OleDbCommand("DELETE * FROM RensString;");
          myCommand.Connection = myConnection;
          myCommand.ExecuteNonQuery();
          myCommand.Dispose();

          myCommand = new OleDbCommand("DELETE * FROM RensMemo;");
          myCommand.Connection = myConnection;
          myCommand.ExecuteNonQuery();
          myCommand.Dispose();

          myCommand = new OleDbCommand("DELETE * FROM Schedules;");
          myCommand.Connection = myConnection;
          myCommand.ExecuteNonQuery();
          myCommand.Dispose();

          myCommand = new OleDbCommand("DELETE * FROM ScheduleLevels;");
          myCommand.Connection = myConnection;
          myCommand.ExecuteNonQuery();
          myCommand.Dispose();

          myCommand = new OleDbCommand("DELETE * FROM ScheduleGroups;");
          myCommand.Connection = myConnection;
          myCommand.ExecuteNonQuery();
          myCommand.Dispose();

          myCommand = new OleDbCommand("DELETE * FROM ScheduleElements;");
          myCommand.Connection = myConnection;
          myCommand.ExecuteNonQuery();
          myCommand.Dispose();

          myCommand = new OleDbCommand("DELETE * FROM ScheduleElementItems;");
          myCommand.Connection = myConnection;
          myCommand.ExecuteNonQuery();
          myCommand.Dispose();

          // For example, with myCompanyID 3 only the Companies row whose companyID is 3 survives.
          myCommand = new OleDbCommand("DELETE * FROM Companies WHERE ((Companies.companyID)<>" + myCompanyID.ToString() + ");");
          myCommand.Connection = myConnection;
          myCommand.ExecuteNonQuery();
          myCommand.Dispose();

          myCommand = new OleDbCommand("DELETE * FROM users;");
          myCommand.Connection = myConnection;
          myCommand.ExecuteNonQuery();
          myCommand.Dispose();

          myCommand = new OleDbCommand("DELETE * FROM usersLog;");
          myCommand.Connection = myConnection;
          myCommand.ExecuteNonQuery();
          myCommand.Dispose();

          myCommand = new OleDbCommand("DELETE * FROM usersOptions;");
          myCommand.Connection = myConnection;
          myCommand.ExecuteNonQuery();
          myCommand.Dispose();

          // mainOptions keys on company_ID, not companyID, and keeps the same company's rows.
          myCommand = new OleDbCommand("DELETE * FROM mainOptions WHERE ((mainOptions.company_ID)<>" + myCompanyID.ToString() + ");");
          myCommand.Connection = myConnection;
          myCommand.ExecuteNonQuery();
          myCommand.Dispose();

          myCommand = new OleDbCommand("DELETE * FROM Journal;");
          myCommand.Connection = myConnection;
          myCommand.ExecuteNonQuery();
          myCommand.Dispose();

          myCommand = new OleDbCommand("DELETE * FROM JournalModif;");
          myCommand.Connection = myConnection;
          myCommand.ExecuteNonQuery();
          myCommand.Dispose();

          myCommand = new OleDbCommand("DELETE * FROM Jobs;");
          myCommand.Connection = myConnection;
          myCommand.ExecuteNonQuery();
          myCommand.Dispose();
        }
      }
      catch (System.Exception e)
      {
        error = e.Message;
        TVT.AjouteDebug(error);
      }
      finally
      {
        // This method disposes the connection as well as closing it.
        if (myConnection != null)
        {
          if (myConnection.State == ConnectionState.Open)
            myConnection.Close();

          myConnection.Dispose();
        }
      }

      // DEBUG
      if (TVT.traceDuration)
      {
        // Elapsed milliseconds. For example, a start of 1000 and an end of 1250 logs 250ms.
        int time2 = (Environment.TickCount & Int32.MaxValue) - traceBeginTime;
        TVT.AjouteDebug("resetDatabase: duration of SQL: "+time2.ToString()+"ms");
      }
    }

    /// <summary>
    /// DoesTableExist need overloaded to work with MS Jet (Access) tables
    /// </summary>
    /// <returns>boolean</returns>
    public bool DoesTableExist(ref OleDbConnection myConnection, String tblName)
    {
      bool bExists = false;
      // The restriction array is catalog, schema, table name. Any returned row means the table
      // exists.
      DataTable myTbl = myConnection.GetSchema("Tables", new string[] { null, null, tblName });
			if (myTbl.Rows.Count == 0) 
			{ 
				// Table does not exist
				bExists = false;
			} 
			else 
			{
				// Table exists
				bExists = true;
      }
			myTbl.Dispose();
			return bExists;
    }

    /// <summary>
    /// DoesFieldExist needs overloading to work with MS Jet (Access) tables
    /// </summary>
    /// <returns>boolean</returns>
    public bool DoesFieldExist(ref OleDbConnection myConnection, String tblName, String fldName)
    {
      bool bExists = false;

      DataTable myTBL = new DataTable();
      // Only the column list of the result is used. The table name is concatenated unquoted, and
      // exceptions are left to the caller.
      OleDbDataAdapter myADAP = new OleDbDataAdapter("Select TOP 1 * from " + tblName, myConnection);
      myADAP.Fill(myTBL);
      // IndexOf returns -1 when no column has that name.
      if (myTBL.Columns.IndexOf(fldName) == -1)
      {
        // Field does not exist
        bExists = false;
      }
      else
      {
        // Field exists
        bExists = true;
      }
      myTBL.Dispose();
      return bExists;
    }

    /// <summary>
    /// Creates the table with a single COUNTER (autonumber) primary-key column if it does not exist
    /// yet. An existing table is left unchanged. For example, ("Jobs", "compteur") runs CREATE
    /// TABLE Jobs ([compteur] COUNTER CONSTRAINT ndxcompteur PRIMARY KEY);. Errors are not caught
    /// here.
    /// </summary>
    public void createTable(ref OleDbConnection myConnection, String tableName, String indexName)
    {
			if (DoesTableExist(ref myConnection, tableName) == false)
			{
				OleDbCommand myCommand = new OleDbCommand("CREATE TABLE " + tableName + " ([" + indexName + "] COUNTER CONSTRAINT ndx" + indexName + " PRIMARY KEY);");
				myCommand.Connection = myConnection;
				myCommand.ExecuteNonQuery();
				myCommand.Dispose();
			}
    }

    /// <summary>
    /// Adds the column only if it is missing. fieldType is Jet type text inserted verbatim. Errors,
    /// including those from DoesFieldExist, are stored and logged rather than thrown, so the caller
    /// can go on to its next field.
    /// </summary>
    public void createField(ref OleDbConnection myConnection, String tableName, String fieldName, String fieldType)
    {
      try
      {
        if (DoesFieldExist(ref myConnection, tableName, fieldName) == false)
        {
          OleDbCommand myCommand = new OleDbCommand("ALTER TABLE " + tableName + " ADD COLUMN [" + fieldName + "] " + fieldType + ";");
          myCommand.Connection = myConnection;
          myCommand.ExecuteNonQuery();
          myCommand.Dispose();
        }
      }
      catch (System.Exception e)
      {
        error = e.Message;
        TVT.AjouteDebug(error);
      }
    }

    /// <summary>
    /// Sets masterLevel on the single MediaItems row whose compteur matches. The level is written
    /// as a quoted string literal, e.g. level 2 becomes '2'. If no row matches, nothing changes and
    /// no error is raised.
    /// </summary>
    public void updateMILElt(int compteur, int level)
    {
      switch (TVT.typeDB)
      { // 0=normal *1=CE *2=SQL
        case 0 : // do nothing
        break;
        case 1 : // Compact Edition
          updateMILEltCE(compteur, level);
          return;
        case 2 : // SQL Server
          updateMILEltSQL(compteur, level);
          return;
      }

      OleDbConnection myConnection = null;
      try
      {
        myConnection = new OleDbConnection(myConnectionString);
        if (myConnection != null)
        {
          myConnection.Open();

          OleDbCommand myCommand = new OleDbCommand("UPDATE MediaItems SET MediaItems.[masterLevel]='" + level.ToString() + "' WHERE ((MediaItems.[compteur])=" + compteur.ToString() + ");");
          myCommand.Connection = myConnection;
          myCommand.ExecuteNonQuery();
          myCommand.Dispose();
        }
      }
      catch (System.Exception e)
      {
        // The message is logged only when it is not null, but error is assigned in either case.
        if (e.Message != null)
          TVT.AjouteDebug("updateMILEltCE1 error:" + e.Message);
        error = e.Message;
      }
      finally
      {
        if ((myConnection != null) && (myConnection.State == ConnectionState.Open))
          myConnection.Close();
      }
    }

    /// <summary>
    /// Does the same as updateMILElt, but on the ScheduleLevels table.
    /// </summary>
    public void updateSLLElt(int compteur, int level)
    {
      switch (TVT.typeDB)
      { // 0=normal *1=CE *2=SQL
        case 0 : // do nothing
        break;
        case 1 : // Compact Edition
          updateSLLEltCE(compteur, level);
          return;
        case 2 : // SQL Server
          updateSLLEltSQL(compteur, level);
          return;
      }

      OleDbConnection myConnection = null;
      try
      {
        myConnection = new OleDbConnection(myConnectionString);
        if (myConnection != null)
        {
          myConnection.Open();

          OleDbCommand myCommand = new OleDbCommand("UPDATE ScheduleLevels SET ScheduleLevels.[masterLevel]='" + level.ToString() + "' WHERE ((ScheduleLevels.[compteur])=" + compteur.ToString() + ");");
          myCommand.Connection = myConnection;
          myCommand.ExecuteNonQuery();
          myCommand.Dispose();
        }
      }
      catch (System.Exception e)
      {
        // The logged label is the same "updateMILEltCE1" used in updateMILElt, so log lines from
        // the two methods carry the same label.
        if (e.Message!=null)
          TVT.AjouteDebug("updateMILEltCE1 error:" + e.Message);
        error = e.Message;
      }
      finally
      {
        // The connection is closed only when it is open, and it is not disposed.
        if ((myConnection != null) && (myConnection.State == ConnectionState.Open))
          myConnection.Close();
      }
    }
  }
}
