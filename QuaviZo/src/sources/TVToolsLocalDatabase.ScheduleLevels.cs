/*
 * Reads and writes rows of the Serveurs, userProfiles, ScheduleLevels and ScheduleGroups tables
 * for this partial class. Each public method except ScheduleLevelsDelete1 first switches on
 * TELREVEX.typeDB and hands the call to a matching CE or SQL method, running its own OleDb code
 * only when neither case matches. That OleDb code opens a fresh connection from
 * myConnectionString, runs its statements, stores any exception message in the shared error field
 * instead of throwing, and closes and disposes the connection in finally. When
 * TELREVEX.traceDuration is set, the elapsed milliseconds are written through
 * TELREVEX.AjouteDebug. The two list readers for levels and groups create a root row when a
 * company has none, and level deletion recurses through child levels and their schedules on one
 * shared connection.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;

namespace QuaviZo.sources
{
	public partial class TVToolsLocalDatabase {

	    /// <summary>
	    /// Deletes the userProfiles row whose compteur equals id. Failures are not reported to the
	    /// caller except through the error field, and an id that matches no row simply affects
	    /// nothing.
	    /// </summary>
	    public void TELREVEXUserProfilePersonaliseDelete(int id) {
		    switch (TELREVEX.typeDB) {
		    case TVTACCESS.CE: TELREVEXUserProfilePersonaliseDeleteCE(id);return;
		    case TVTACCESS.SQLSERVER: TELREVEXUserProfilePersonaliseDeleteSQL(id);return;
		    }
		    System.Data.OleDb.OleDbConnection myConnection=null;
            // Masking with Int32.MaxValue clears the sign bit, so the start tick is non-negative.
            // Later the same mask is applied to the end tick and the difference is the elapsed
            // time in milliseconds.
            int tc = Environment.TickCount & Int32.MaxValue;
            try {
			    myConnection = new System.Data.OleDb.OleDbConnection(this.myConnectionString);
			    if (myConnection!=null) {
				    myConnection.Open();
				    // id is an int, so the text spliced into the statement is only digits with an
				    // optional minus sign.
				    String sql="DELETE * FROM userProfiles WHERE (((userProfiles.compteur)="+id.ToString()+"));";
				    System.Data.OleDb.OleDbCommand myCommand=new System.Data.OleDb.OleDbCommand(sql);
				    myCommand.Connection=myConnection;
				    myCommand.ExecuteNonQuery();
				    myCommand.Dispose();
			    }
		    } catch (Exception exc) { error=exc.Message; }
		    finally {
			    // Runs whether or not the statement succeeded, so the connection is released even
			    // after an exception was stored in error.
			    if (myConnection != null)
			    {
				    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
				    myConnection.Dispose();
			    }
		    }
            if (TELREVEX.traceDuration)
            {
                int d = (Environment.TickCount & Int32.MaxValue) - tc;
                TELREVEX.AjouteDebug("TELREVEXUserProfilePersonaliseDelete: duration of SQL: " + d + "ms");
            }
        }


        /// <summary>
        /// Returns every Serveurs row as an SLicense, ordered by Company. On any failure the rows
        /// read so far are returned, the message goes to error and is also logged; a failure before
        /// the first row gives an empty list, never null.
        /// </summary>
        public List<SLicense> getSLicenseList()
        {
		    switch (TELREVEX.typeDB) {
		    case TVTACCESS.CE: return getSLicenseListCE();
		    case TVTACCESS.SQLSERVER: return getSLicenseListSQL();
		    }
		    List<SLicense> myList=new List<SLicense>();
		    System.Data.OleDb.OleDbConnection myConnection=null;
            int tc = Environment.TickCount & Int32.MaxValue;
            try {
			    myConnection = new System.Data.OleDb.OleDbConnection(this.myConnectionString);
			    if (myConnection!=null) {
				    myConnection.Open();
				    String sql="SELECT * FROM Serveurs ORDER BY Serveurs.Company;";

				    System.Data.OleDb.OleDbCommand myCommand=new System.Data.OleDb.OleDbCommand(sql);
				    myCommand.Connection=myConnection;
				    System.Data.OleDb.OleDbDataReader myReader=myCommand.ExecuteReader();
				    while (myReader.Read()) {
					    SLicense l = new SLicense();
					    // Columns are read by ordinal from SELECT *, so these indexes depend on
					    // the physical column order of Serveurs. A NULL column leaves the matching
					    // field at its default value.
					    if (!myReader.IsDBNull(0)) l.compteur = myReader.GetInt32(0);
					    if (!myReader.IsDBNull(1)) l.Company = myReader.GetString(1);
					    if (!myReader.IsDBNull(2)) l.key1 = myReader.GetString(2);
					    if (!myReader.IsDBNull(3)) l.key2 = myReader.GetString(3);
					    if (!myReader.IsDBNull(4)) l.URL = myReader.GetString(4);
					    if (!myReader.IsDBNull(5)) l.LastConnexion = myReader.GetString(5);
					    if (!myReader.IsDBNull(6)) l.Problem = myReader.GetInt32(6);
					    myList.Add(l);
				    }
				    // The reader is closed before the finally block closes the connection it
				    // depends on.
				    myReader.Close();
				    myReader.Dispose();
			    }
		    } catch (Exception exc) { error=exc.Message; TELREVEX.AjouteDebug(error); }
		    finally {
			    if (myConnection != null)
			    {
				    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
				    myConnection.Dispose();
			    }
		    }
            if (TELREVEX.traceDuration)
            {
                int d = (Environment.TickCount & Int32.MaxValue) - tc;
                TELREVEX.AjouteDebug("getScheduleLevelsList: duration of SQL: " + d + "ms");
            }
            return myList;
        }

        /// <summary>
        /// Writes Company, key1, key2, URL and Problem back to the Serveurs row identified by
        /// sl.compteur. The row key is taken from the object, so sl must come from a previous read
        /// or insert.
        /// </summary>
        public void SLicenseUpdateProfile(SLicense sl) {
		    switch (TELREVEX.typeDB) {
		    case TVTACCESS.CE: SLicenseUpdateProfileCE(sl);return;
		    case TVTACCESS.SQLSERVER: SLicenseUpdateProfileSQL(sl);return;
		    }
		    System.Data.OleDb.OleDbConnection myConnection=null;
            int tc = Environment.TickCount & Int32.MaxValue;
            try {
			    myConnection = new System.Data.OleDb.OleDbConnection(this.myConnectionString);
			    if (myConnection!=null) {
				    myConnection.Open();
				    // Problem is spliced in as a quoted literal, while the four ? markers are
				    // bound positionally in the order Company, key1, key2, URL. OleDb matches
				    // parameters by position, not by the @ names, so the Add calls below must keep
				    // this order.
				    String sql="UPDATE Serveurs SET Serveurs.[Company]=?,Serveurs.[key1]=?,Serveurs.[key2]=?,Serveurs.[URL]=?,Serveurs.[Problem]='"+sl.Problem+"'";
				    sql+=" WHERE ((Serveurs.compteur)="+sl.compteur.ToString()+");";
				    System.Data.OleDb.OleDbCommand myCommand=new System.Data.OleDb.OleDbCommand(sql);
				    // A null or empty value is stored as an empty string with size 255. Otherwise
				    // the size is (Length + 1) * 2, for example "Acme" has length 4, so i becomes
				    // 5 and the size is 10.
				    if (sl.Company==null || sl.Company=="") myCommand.Parameters.Add("@Company", System.Data.OleDb.OleDbType.Char, 255).Value=""; else {
					    int i=sl.Company.Length; i++;
					    myCommand.Parameters.Add("@Company", System.Data.OleDb.OleDbType.Char, i*2).Value=sl.Company;
				    }
				    if (sl.key1==null || sl.key1=="") myCommand.Parameters.Add("@key1", System.Data.OleDb.OleDbType.Char, 255).Value=""; else {
					    int i=sl.key1.Length; i++;
					    myCommand.Parameters.Add("@key1", System.Data.OleDb.OleDbType.Char, i*2).Value=sl.key1;
				    }
				    if (sl.key2==null || sl.key2=="") myCommand.Parameters.Add("@key2", System.Data.OleDb.OleDbType.Char, 255).Value=""; else {
					    int i=sl.key2.Length; i++;
					    myCommand.Parameters.Add("@key2", System.Data.OleDb.OleDbType.Char, i*2).Value=sl.key2;
				    }
				    if (sl.URL==null || sl.URL=="") myCommand.Parameters.Add("@URL", System.Data.OleDb.OleDbType.Char, 255).Value=""; else {
					    int i=sl.URL.Length; i++;
					    myCommand.Parameters.Add("@URL", System.Data.OleDb.OleDbType.Char, i*2).Value=sl.URL;
				    }

				    // The connection is attached only after all parameters are added; the command
				    // runs on the connection opened above.
				    myCommand.Connection=myConnection;
				    myCommand.ExecuteNonQuery();
				    myCommand.Dispose();
			    }
		    } catch (Exception exc) { error=exc.Message; }
		    finally {
			    if (myConnection != null)
			    {
				    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
				    myConnection.Dispose();
			    }
		    }
            if (TELREVEX.traceDuration)
            {
                int d = (Environment.TickCount & Int32.MaxValue) - tc;
                TELREVEX.AjouteDebug("ScheduleLevelsUpdate: duration of SQL: " + d + "ms");
            }
        }


        /// <summary>
        /// Inserts a Serveurs row with only Company and key1 set and returns its new compteur. The
        /// result is 0 when the insert or the identity lookup fails.
        /// </summary>
        public int SLicenseAddProfile(String company, String key1)
        {
		    switch (TELREVEX.typeDB) {
		    case TVTACCESS.CE: return SLicenseAddProfileCE(company, key1);
		    case TVTACCESS.SQLSERVER: return	SLicenseAddProfileSQL(company, key1);
		    }
		    int res = 0;
		    System.Data.OleDb.OleDbConnection myConnection=null;
            int tc = Environment.TickCount & Int32.MaxValue;
            try {
			    myConnection = new System.Data.OleDb.OleDbConnection(this.myConnectionString);
			    if (myConnection!=null) {
				    myConnection.Open();
				    String sql="INSERT INTO Serveurs([Company],[key1]) VALUES (";
				    sql+="?,";
				    sql+="?);";
				    System.Data.OleDb.OleDbCommand myCommand=new System.Data.OleDb.OleDbCommand(sql);
				    // Same sizing rule as in the update: empty or null gives "" with size 255,
				    // otherwise (Length + 1) * 2.
				    if (company==null || company=="") myCommand.Parameters.Add("@company", System.Data.OleDb.OleDbType.Char, 255).Value=""; else {
					    int i=company.Length; i++;
					    myCommand.Parameters.Add("@company", System.Data.OleDb.OleDbType.Char, i*2).Value=company;
				    }
				    if (key1==null || key1=="") myCommand.Parameters.Add("@key1", System.Data.OleDb.OleDbType.Char, 255).Value=""; else {
					    int i=key1.Length; i++;
					    myCommand.Parameters.Add("@key1", System.Data.OleDb.OleDbType.Char, i*2).Value=key1;
				    }
				    myCommand.Connection=myConnection;
				    myCommand.ExecuteNonQuery();
				    // @@Identity is scoped to the connection, so it must run on the same open
				    // connection right after the INSERT to return the autonumber of the row just
				    // added.
				    sql = "Select @@Identity";
				    myCommand.CommandText=sql;
				    // ExecuteScalar returns an object that is unboxed to int. If that cast throws,
				    // the catch stores the message and res stays 0.
				    res=(int)myCommand.ExecuteScalar();
				    myCommand.Dispose();
			    }
		    } catch (Exception exc) { error=exc.Message; }
		    finally {
			    if (myConnection != null)
			    {
				    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
				    myConnection.Dispose();
			    }
		    }
            if (TELREVEX.traceDuration)
            {
                int d = (Environment.TickCount & Int32.MaxValue) - tc;
                TELREVEX.AjouteDebug("ScheduleLevelsAddSubLevel: duration of SQL: " + d + "ms");
            }
            return res;
        }

        /// <summary>
        /// Deletes the Serveurs row whose compteur equals id, with the same error handling as the
        /// other delete.
        /// </summary>
        public void SLicenseDelete(int id) {
		    switch (TELREVEX.typeDB) {
		    case TVTACCESS.CE: SLicenseDeleteCE(id);return;
		    case TVTACCESS.SQLSERVER: SLicenseDeleteSQL(id);return;
		    }
		    System.Data.OleDb.OleDbConnection myConnection=null;
            int tc = Environment.TickCount & Int32.MaxValue;
            try {
			    myConnection = new System.Data.OleDb.OleDbConnection(this.myConnectionString);
			    if (myConnection!=null) {
				    myConnection.Open();
				    String sql="DELETE * FROM Serveurs WHERE (((Serveurs.compteur)="+id.ToString()+"));";
				    System.Data.OleDb.OleDbCommand myCommand=new System.Data.OleDb.OleDbCommand(sql);
				    myCommand.Connection=myConnection;
				    myCommand.ExecuteNonQuery();
				    myCommand.Dispose();
			    }
		    } catch (Exception exc) { error=exc.Message; }
		    finally {
			    if (myConnection != null)
			    {
				    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
				    myConnection.Dispose();
			    }
		    }
            if (TELREVEX.traceDuration)
            {
                int d = (Environment.TickCount & Int32.MaxValue) - tc;
                TELREVEX.AjouteDebug("SLicenseDelete: duration of SQL: " + d + "ms");
            }
        }



        /// <summary>
        /// Returns the ScheduleLevels rows of one company ordered by compteur. user is forwarded
        /// only to the CE and SQL variants, and the SQL variant also gets 0, 0 and an empty string
        /// as extra arguments. The OleDb path ignores user.
        /// </summary>
        public List<ScheduleLevels> getScheduleLevelsList(int company_ID, TELREVEXUser user)
        {
		    switch (TELREVEX.typeDB) {
		    case TVTACCESS.CE: return getScheduleLevelsListCE(company_ID, user);
		    case TVTACCESS.SQLSERVER: return getScheduleLevelsListSQL(company_ID, user, 0, 0, "");
		    }
		    List<ScheduleLevels> myList=new List<ScheduleLevels>();
		    System.Data.OleDb.OleDbConnection myConnection=null;
            int tc = Environment.TickCount & Int32.MaxValue;
            try {
			    myConnection = new System.Data.OleDb.OleDbConnection(this.myConnectionString);
			    if (myConnection!=null) {
				    myConnection.Open();
				    String sql="SELECT * FROM ScheduleLevels WHERE (((ScheduleLevels.company_ID)="+company_ID.ToString()+")) ORDER BY ScheduleLevels.compteur;";
				    System.Data.OleDb.OleDbCommand myCommand=new System.Data.OleDb.OleDbCommand(sql);
				    myCommand.Connection=myConnection;
				    System.Data.OleDb.OleDbDataReader myReader=myCommand.ExecuteReader();
				    while (myReader.Read()) {
					    ScheduleLevels l = new ScheduleLevels();
					    // Ordinals 0 to 7 follow the column order of SELECT * on ScheduleLevels.
					    // NULL columns leave field defaults.
					    if (!myReader.IsDBNull(0)) l.compteur = myReader.GetInt32(0);
					    if (!myReader.IsDBNull(1)) l.level = myReader.GetInt32(1);
					    if (!myReader.IsDBNull(2)) l.name = myReader.GetString(2);
					    if (!myReader.IsDBNull(3)) l.description = myReader.GetString(3);
					    if (!myReader.IsDBNull(4)) l.company_ID = myReader.GetInt32(4);
					    if (!myReader.IsDBNull(5)) l.paramSL = myReader.GetString(5);
					    if (!myReader.IsDBNull(6)) l.paramSL1 = myReader.GetString(6);
					    if (!myReader.IsDBNull(7)) l.masterLevel = myReader.GetInt32(7);
					    myList.Add(l);
				    }
				    myReader.Close();
				    myReader.Dispose();
				    // A company with no levels gets a root row created here, so a successful call
				    // never returns an empty list.
				    if (myList.Count==0) {
					    sql="INSERT INTO ScheduleLevels([name],[level],[company_ID]) VALUES (";
					    sql+="?,";
					    // The root gets level 0. Sub-levels store their parent's compteur in
					    // level, as ScheduleLevelsAddSubLevel and ScheduleLevelsDelete1 show, so 0
					    // marks a row with no parent.
					    sql+="'0',";
					    sql+="'"+company_ID.ToString()+"');";
					    myCommand=new System.Data.OleDb.OleDbCommand(sql);
					    myCommand.Parameters.Add("@name", System.Data.OleDb.OleDbType.Char, 50).Value="Master Level";
					    myCommand.Connection=myConnection;
					    myCommand.ExecuteNonQuery();
					    sql = "Select @@Identity";
					    myCommand.CommandText=sql;
					    // The returned object is built in memory from the inserted values plus the
					    // identity. paramSL, paramSL1 and masterLevel keep their defaults rather
					    // than being read back.
					    ScheduleLevels l = new ScheduleLevels();
					    l.compteur=(int)myCommand.ExecuteScalar();
					    l.level=0;
					    l.name="Master Level";
					    l.description="";
					    l.company_ID=company_ID;
					    myList.Add(l);
					    myCommand.Dispose();
				    }
			    }
		    } catch (Exception exc) { error=exc.Message; TELREVEX.AjouteDebug(error); }
		    finally {
			    if (myConnection != null)
			    {
				    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
				    myConnection.Dispose();
			    }
		    }
            if (TELREVEX.traceDuration)
            {
                int d = (Environment.TickCount & Int32.MaxValue) - tc;
                TELREVEX.AjouteDebug("getScheduleLevelsList: duration of SQL: " + d + "ms");
            }
            return myList;
        }

        /// <summary>
        /// Changes only the name column of the ScheduleLevels row whose compteur equals id.
        /// </summary>
        public void ScheduleLevelsRename(int id, String name)
        {
		    switch (TELREVEX.typeDB) {
		    case TVTACCESS.CE: ScheduleLevelsRenameCE(id, name);return;
		    case TVTACCESS.SQLSERVER: ScheduleLevelsRenameSQL(id, name);return;
		    }
		    System.Data.OleDb.OleDbConnection myConnection=null;
            int tc = Environment.TickCount & Int32.MaxValue;
            try {
			    myConnection = new System.Data.OleDb.OleDbConnection(this.myConnectionString);
			    if (myConnection!=null) {
				    myConnection.Open();
				    String sql="UPDATE ScheduleLevels SET ScheduleLevels.[name]=?";
				    sql+=" WHERE ((ScheduleLevels.compteur)="+id.ToString()+");";
				    // The logged text still contains the ? marker, because the name travels as a
				    // parameter.
				    TELREVEX.AjouteDebug("ScheduleLevelsRename:"+sql);
				    System.Data.OleDb.OleDbCommand myCommand=new System.Data.OleDb.OleDbCommand(sql);
				    // The name parameter is declared with size 50.
				    myCommand.Parameters.Add("@name", System.Data.OleDb.OleDbType.Char, 50).Value=name;

				    myCommand.Connection=myConnection;
				    myCommand.ExecuteNonQuery();
				    myCommand.Dispose();
			    }
		    } catch (Exception exc) { error=exc.Message; }
		    finally {
			    if (myConnection != null)
			    {
				    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
				    myConnection.Dispose();
			    }
		    }
            if (TELREVEX.traceDuration)
            {
                int d = (Environment.TickCount & Int32.MaxValue) - tc;
                TELREVEX.AjouteDebug("ScheduleLevelsRename: duration of SQL: " + d + "ms");
            }
        }

        /// <summary>
        /// idUser is passed only to the SQL variant; the CE variant and the OleDb path do not use
        /// it.
        /// </summary>
        public void ScheduleLevelsUpdate(ScheduleLevels sl, int idUser) {
		    switch (TELREVEX.typeDB) {
		    case TVTACCESS.CE: ScheduleLevelsUpdateCE(sl); return;
		    case TVTACCESS.SQLSERVER: ScheduleLevelsUpdateSQL(sl, idUser); return;
		    }
		    System.Data.OleDb.OleDbConnection myConnection=null;
            int tc = Environment.TickCount & Int32.MaxValue;
            try {
			    myConnection = new System.Data.OleDb.OleDbConnection(this.myConnectionString);
			    if (myConnection!=null) {
				    myConnection.Open();
				    // masterLevel is spliced in as a quoted literal. The four ? markers bind in
				    // the order name, description, paramSL, paramSL1, which the Add calls below
				    // must follow.
				    String sql="UPDATE ScheduleLevels SET ScheduleLevels.[name]=?,ScheduleLevels.[description]=?,ScheduleLevels.[paramSL]=?,ScheduleLevels.[paramSL1]=?,ScheduleLevels.[masterLevel] = '"+sl.masterLevel+"'";
				    sql+=" WHERE ((ScheduleLevels.compteur)="+sl.compteur.ToString()+");";
				    TELREVEX.AjouteDebug("ScheduleLevelsRename:"+sql);
				    System.Data.OleDb.OleDbCommand myCommand=new System.Data.OleDb.OleDbCommand(sql);
				    myCommand.Parameters.Add("@name", System.Data.OleDb.OleDbType.Char, 50).Value=sl.name;
				    if (sl.description==null || sl.description=="") myCommand.Parameters.Add("@description", System.Data.OleDb.OleDbType.Char, 255).Value=""; else {
					    // The description goes through valideLongueur with a limit of 255 and is
					    // written back to sl.description, so the caller's object also holds the
					    // value that was stored.
					    sl.description=valideLongueur(sl.description, 255);
					    myCommand.Parameters.Add("@description", System.Data.OleDb.OleDbType.Char, 255).Value=sl.description;
				    }
				    // paramSL and paramSL1 use the (Length + 1) * 2 sizing rule. For example, a
				    // 9-character value gives i = 10 and size 20, while empty or null stores ""
				    // with size 255.
				    if (sl.paramSL==null || sl.paramSL=="") myCommand.Parameters.Add("@paramSL", System.Data.OleDb.OleDbType.Char, 255).Value=""; else {
					    int i=sl.paramSL.Length; i++;
					    myCommand.Parameters.Add("@paramSL", System.Data.OleDb.OleDbType.Char, i*2).Value=sl.paramSL;
				    }
				    if (sl.paramSL1==null || sl.paramSL1=="") myCommand.Parameters.Add("@paramSL1", System.Data.OleDb.OleDbType.Char, 255).Value=""; else {
					    int i=sl.paramSL1.Length; i++;
					    myCommand.Parameters.Add("@paramSL1", System.Data.OleDb.OleDbType.Char, i*2).Value=sl.paramSL1;
				    }

				    myCommand.Connection=myConnection;
				    myCommand.ExecuteNonQuery();
				    myCommand.Dispose();
			    }
		    } catch (Exception exc) { error=exc.Message; }
		    finally {
			    if (myConnection != null)
			    {
				    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
				    myConnection.Dispose();
			    }
		    }
            if (TELREVEX.traceDuration)
            {
                int d = (Environment.TickCount & Int32.MaxValue) - tc;
                TELREVEX.AjouteDebug("ScheduleLevelsUpdate: duration of SQL: " + d + "ms");
            }
        }



        /// <summary>
        /// Deletes one level and everything under it on the caller's open connection. Child levels
        /// are removed first by recursion, then the schedules attached to this level, and the row
        /// itself last. No exception is caught here, so a failure propagates to the caller.
        /// </summary>
        public void ScheduleLevelsDelete1(ref System.Data.OleDb.OleDbConnection myConnection, int id) {
		    String sql;
		    System.Data.OleDb.OleDbCommand myCommand;
		    List<int> tab = new List<int>();
		    // Children are the rows whose level column holds this level's compteur. Only column 0
		    // (compteur) is read, and 0 or NULL ids are skipped.
		    sql="SELECT * FROM ScheduleLevels WHERE ((ScheduleLevels.level)="+id.ToString()+");";
		    myCommand=new System.Data.OleDb.OleDbCommand(sql);
		    myCommand.Connection=myConnection;
		    System.Data.OleDb.OleDbDataReader myReader=myCommand.ExecuteReader();
		    while (myReader.Read()) {
			    int compteur=0;
			    if (!myReader.IsDBNull(0)) compteur = myReader.GetInt32(0);
			    if (compteur!=0) tab.Add(compteur);
		    }
		    // All child ids are collected and the reader is closed before recursing, because each
		    // recursive call issues its own commands on the same connection.
		    myReader.Close(); myReader.Dispose();
		    for (int i=0;i<tab.Count;i++) {
			    ScheduleLevelsDelete1(ref myConnection, tab[i]);
		    }

		    tab = new List<int>();
		    // After the subtree is gone, the schedules whose SLevel equals id are collected the
		    // same way and each is removed through detruitSchedule on the shared connection.
		    sql="SELECT * FROM Schedules WHERE ((Schedules.SLevel)="+id.ToString()+");";
		    myCommand=new System.Data.OleDb.OleDbCommand(sql);
		    myCommand.Connection=myConnection;
		    myReader=myCommand.ExecuteReader();
		    while (myReader.Read()) {
			    int compteur=0;
			    if (!myReader.IsDBNull(0)) compteur = myReader.GetInt32(0);
			    if (compteur!=0) tab.Add(compteur);
		    }
		    myReader.Close(); myReader.Dispose();
		    for (int i=0;i<tab.Count;i++) {
			    detruitSchedule(ref myConnection, tab[i]);
		    }

		    // The level row is deleted only after its child levels and schedules have been
		    // processed.
		    sql="DELETE * FROM ScheduleLevels WHERE (((ScheduleLevels.compteur)="+id.ToString()+"));";
		    myCommand=new System.Data.OleDb.OleDbCommand(sql);
		    myCommand.Connection=myConnection;
		    myCommand.ExecuteNonQuery();
		    myCommand.Dispose();
	    }

        /// <summary>
        /// Opens one connection and runs the whole recursive delete on it. No transaction wraps the
        /// statements, so if an exception stops the walk partway, rows deleted before it stay
        /// deleted and only the message is kept in error.
        /// </summary>
        public void ScheduleLevelsDelete(int id) {
		    switch (TELREVEX.typeDB) {
		    case TVTACCESS.CE: ScheduleLevelsDeleteCE(id);return;
		    case TVTACCESS.SQLSERVER: ScheduleLevelsDeleteSQL(id);return;
		    }
		    System.Data.OleDb.OleDbConnection myConnection=null;
            int tc = Environment.TickCount & Int32.MaxValue;
            try {
			    myConnection = new System.Data.OleDb.OleDbConnection(this.myConnectionString);
			    if (myConnection!=null) {
				    myConnection.Open();

				    ScheduleLevelsDelete1(ref myConnection, id);
			    }
		    } catch (Exception exc) { error=exc.Message; }
		    finally {
			    if (myConnection != null)
			    {
				    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
				    myConnection.Dispose();
			    }
		    }
            if (TELREVEX.traceDuration)
            {
                int d = (Environment.TickCount & Int32.MaxValue) - tc;
                TELREVEX.AjouteDebug("ScheduleLevelsDelete: duration of SQL: " + d + "ms");
            }
        }

        /// <summary>
        /// Inserts a child level under master and returns its new compteur, or 0 on failure. The
        /// level column receives master, and masterLevel is stored in its own column.
        /// </summary>
        public int ScheduleLevelsAddSubLevel(int company_ID, int master, String name, String paramSL, int masterLevel)
        {
		    switch (TELREVEX.typeDB) {
		    case TVTACCESS.CE: return ScheduleLevelsAddSubLevelCE(company_ID, master, name, paramSL, masterLevel);
		    case TVTACCESS.SQLSERVER: return ScheduleLevelsAddSubLevelSQL(company_ID, master, name, paramSL, masterLevel);
		    }
		    int res = 0;
		    System.Data.OleDb.OleDbConnection myConnection=null;
            int tc = Environment.TickCount & Int32.MaxValue;
            try {
			    myConnection = new System.Data.OleDb.OleDbConnection(this.myConnectionString);
			    if (myConnection!=null) {
				    myConnection.Open();
				    String sql="INSERT INTO ScheduleLevels([name],[level],[masterLevel],[paramSL],[company_ID]) VALUES (";
				    sql+="?,";
				    // master and masterLevel are spliced in as quoted literals, while name and
				    // paramSL bind to the two ? markers in that order.
				    sql+="'"+master.ToString()+"',";
				    sql+="'"+masterLevel+"',";
				    sql+="?,";
				    sql+="'"+company_ID.ToString()+"');";
				    TELREVEX.AjouteDebug("ScheduleLevelsAddSubLevel:"+master.ToString()+" name:"+name);
				    // A null name is replaced after the debug line, so the log may show an empty
				    // name while the stored value is "".
				    if (name==null) name="";
				    System.Data.OleDb.OleDbCommand myCommand=new System.Data.OleDb.OleDbCommand(sql);
				    myCommand.Parameters.Add("@name", System.Data.OleDb.OleDbType.Char, 50).Value=name;
				    if (paramSL==null || paramSL=="") myCommand.Parameters.Add("@paramSL", System.Data.OleDb.OleDbType.Char, 255).Value=""; else {
					    int i=paramSL.Length; i++;
					    myCommand.Parameters.Add("@paramSL", System.Data.OleDb.OleDbType.Char, i*2).Value=paramSL;
				    }
				    myCommand.Connection=myConnection;
				    myCommand.ExecuteNonQuery();
				    // The identity is read on the same connection right after the insert, which
				    // yields the compteur of the new level.
				    sql = "Select @@Identity";
				    myCommand.CommandText=sql;
				    res=(int)myCommand.ExecuteScalar();
				    myCommand.Dispose();
			    }
		    } catch (Exception exc) { error=exc.Message; }
		    finally {
			    if (myConnection != null)
			    {
				    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
				    myConnection.Dispose();
			    }
		    }
            if (TELREVEX.traceDuration)
            {
                int d = (Environment.TickCount & Int32.MaxValue) - tc;
                TELREVEX.AjouteDebug("ScheduleLevelsAddSubLevel: duration of SQL: " + d + "ms");
            }
            return res;
        }






        /// <summary>
        /// Returns the single ScheduleGroups row whose compteur equals ID, or null when no row
        /// matches or an error occurs. Callers must check for null.
        /// </summary>
        public ScheduleGroups getScheduleGroups(int ID)
        {
		    switch (TELREVEX.typeDB) {
		    case TVTACCESS.CE: return getScheduleGroupsCE(ID);
		    case TVTACCESS.SQLSERVER: return getScheduleGroupsSQL(ID);
		    }
		    ScheduleGroups res = null;
		    System.Data.OleDb.OleDbConnection myConnection=null;
            int tc = Environment.TickCount & Int32.MaxValue;
            try {
			    myConnection = new System.Data.OleDb.OleDbConnection(this.myConnectionString);
			    if (myConnection!=null) {
				    myConnection.Open();
				    String sql="SELECT * FROM ScheduleGroups WHERE (((ScheduleGroups.compteur)="+ID.ToString()+")) ORDER BY ScheduleGroups.name;";
				    System.Data.OleDb.OleDbCommand myCommand=new System.Data.OleDb.OleDbCommand(sql);
				    myCommand.Connection=myConnection;
				    System.Data.OleDb.OleDbDataReader myReader=myCommand.ExecuteReader();
				    // Only the first row is read. Because compteur identifies a row, at most one
				    // is expected.
				    if (myReader.Read()) {
					    res=new ScheduleGroups();
					    if (!myReader.IsDBNull(0)) res.compteur = myReader.GetInt32(0);
					    if (!myReader.IsDBNull(1)) res.level = myReader.GetInt32(1);
					    if (!myReader.IsDBNull(2)) res.name = myReader.GetString(2);
					    if (!myReader.IsDBNull(3)) res.company_ID = myReader.GetInt32(3);
					    if (!myReader.IsDBNull(4)) res.dirType = myReader.GetInt32(4);
					    // Column 5 is read into _duration. The insert in getScheduleGroupsList
					    // names that column Duration.
					    if (!myReader.IsDBNull(5)) res._duration = myReader.GetInt32(5);
					    if (!myReader.IsDBNull(6)) res.title = myReader.GetString(6);
					    if (!myReader.IsDBNull(7)) res.description = myReader.GetString(7);
					    if (!myReader.IsDBNull(8)) res.paramSEI = myReader.GetString(8);
					    if (!myReader.IsDBNull(9)) res.condSEI = myReader.GetString(9);
				    }
				    myReader.Close();
				    myReader.Dispose();
			    }
		    } catch (Exception exc) { error=exc.Message; TELREVEX.AjouteDebug(error); }
		    finally {
			    if (myConnection != null)
			    {
				    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
				    myConnection.Dispose();
			    }
		    }
            if (TELREVEX.traceDuration)
            {
                int d = (Environment.TickCount & Int32.MaxValue) - tc;
                TELREVEX.AjouteDebug("getScheduleGroupsList: duration of SQL: " + d + "ms");
            }
            return res;
        }

        /// <summary>
        /// Returns a company's ScheduleGroups ordered by name, creating a root group when none
        /// exist. The column mapping matches getScheduleGroups.
        /// </summary>
        public List<ScheduleGroups> getScheduleGroupsList(int company_ID)
        {
		    switch (TELREVEX.typeDB) {
		    case TVTACCESS.CE: return getScheduleGroupsListCE(company_ID);
		    case TVTACCESS.SQLSERVER: return getScheduleGroupsListSQL(company_ID);
		    }
		    List<ScheduleGroups> myList=new List<ScheduleGroups>();
		    System.Data.OleDb.OleDbConnection myConnection=null;
            int tc = Environment.TickCount & Int32.MaxValue;
            try {
			    myConnection = new System.Data.OleDb.OleDbConnection(this.myConnectionString);
			    if (myConnection!=null) {
				    myConnection.Open();
				    String sql="SELECT * FROM ScheduleGroups WHERE (((ScheduleGroups.company_ID)="+company_ID.ToString()+")) ORDER BY ScheduleGroups.name;";
				    System.Data.OleDb.OleDbCommand myCommand=new System.Data.OleDb.OleDbCommand(sql);
				    myCommand.Connection=myConnection;
				    System.Data.OleDb.OleDbDataReader myReader=myCommand.ExecuteReader();
				    while (myReader.Read()) {
					    ScheduleGroups l = new ScheduleGroups();
					    if (!myReader.IsDBNull(0)) l.compteur = myReader.GetInt32(0);
					    if (!myReader.IsDBNull(1)) l.level = myReader.GetInt32(1);
					    if (!myReader.IsDBNull(2)) l.name = myReader.GetString(2);
					    if (!myReader.IsDBNull(3)) l.company_ID = myReader.GetInt32(3);
					    if (!myReader.IsDBNull(4)) l.dirType = myReader.GetInt32(4);
					    if (!myReader.IsDBNull(5)) l._duration = myReader.GetInt32(5);
					    if (!myReader.IsDBNull(6)) l.title = myReader.GetString(6);
					    if (!myReader.IsDBNull(7)) l.description = myReader.GetString(7);
					    if (!myReader.IsDBNull(8)) l.paramSEI = myReader.GetString(8);
					    if (!myReader.IsDBNull(9)) l.condSEI = myReader.GetString(9);
					    myList.Add(l);
				    }
				    myReader.Close();
				    myReader.Dispose();
				    // The root group is named "Groups", with level 0, dirType 1 and Duration 0.
				    // Its compteur comes from @@Identity on the same connection.
				    if (myList.Count==0) {
					    sql="INSERT INTO ScheduleGroups([name],[level],[company_ID],[dirType],[Duration]) VALUES (";
					    sql+="?,";
					    sql+="'0',";
					    sql+="'"+company_ID.ToString()+"',";
					    sql+="'1',";
					    sql+="'0');";
					    myCommand=new System.Data.OleDb.OleDbCommand(sql);
					    myCommand.Parameters.Add("@name", System.Data.OleDb.OleDbType.Char, 50).Value="Groups";
					    myCommand.Connection=myConnection;
					    myCommand.ExecuteNonQuery();
					    sql = "Select @@Identity";
					    myCommand.CommandText=sql;
					    // The in-memory copy mirrors the inserted values. title, description,
					    // paramSEI and condSEI keep their defaults.
					    ScheduleGroups l = new ScheduleGroups();
					    l.compteur=(int)myCommand.ExecuteScalar();
					    l.level=0;
					    l.name="Groups";
					    l.company_ID=company_ID;
					    l.dirType=1;
					    l._duration=0;
					    myList.Add(l);
					    myCommand.Dispose();
				    }
			    }
		    } catch (Exception exc) { error=exc.Message; TELREVEX.AjouteDebug(error); }
		    finally {
			    if (myConnection != null)
			    {
				    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
				    myConnection.Dispose();
			    }
		    }
            if (TELREVEX.traceDuration)
            {
                int d = (Environment.TickCount & Int32.MaxValue) - tc;
                TELREVEX.AjouteDebug("getScheduleGroupsList: duration of SQL: " + d + "ms");
            }
            return myList;
        }

        /// <summary>
        /// Changes only the name column of the ScheduleGroups row whose compteur equals id. As in
        /// the level rename, the SQL text is logged before it runs.
        /// </summary>
        public void ScheduleGroupsRename(int id, String name)
        {
		    switch (TELREVEX.typeDB) {
		    case TVTACCESS.CE: ScheduleGroupsRenameCE(id, name);return;
		    case TVTACCESS.SQLSERVER: ScheduleGroupsRenameSQL(id, name);return;
		    }
		    System.Data.OleDb.OleDbConnection myConnection=null;
            int tc = Environment.TickCount & Int32.MaxValue;
            try {
			    myConnection = new System.Data.OleDb.OleDbConnection(this.myConnectionString);
			    if (myConnection!=null) {
				    myConnection.Open();
				    String sql="UPDATE ScheduleGroups SET ScheduleGroups.[name]=?";
				    sql+=" WHERE ((ScheduleGroups.compteur)="+id.ToString()+");";
				    TELREVEX.AjouteDebug("ScheduleGroupsRename:"+sql);
				    System.Data.OleDb.OleDbCommand myCommand=new System.Data.OleDb.OleDbCommand(sql);
				    // The name parameter is declared with size 50, the same size used when the
				    // root group is created.
				    myCommand.Parameters.Add("@name", System.Data.OleDb.OleDbType.Char, 50).Value=name;

				    myCommand.Connection=myConnection;
				    myCommand.ExecuteNonQuery();
				    myCommand.Dispose();
			    }
		    } catch (Exception exc) { error=exc.Message; }
		    finally {
			    if (myConnection != null)
			    {
				    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
				    myConnection.Dispose();
			    }
		    }
            if (TELREVEX.traceDuration)
            {
                int d = (Environment.TickCount & Int32.MaxValue) - tc;
                TELREVEX.AjouteDebug("ScheduleGroupsRename: duration of SQL: " + d + "ms");
            }
        }

    }
}
