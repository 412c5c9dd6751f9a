/*
 * Reads, writes and deletes schedule groups, their element items and companies through OleDb.
 * Every public method except the two recursive helpers first checks TVT.typeDB: values 1 and 2
 * hand the call to a same-named CE or SQL variant, and any other value runs the OleDb code here.
 * Each OleDb path opens its own connection, mostly stores a caught exception's message in the
 * shared error field, and closes and disposes the connection in finally. The helpers
 * ScheduleGroupsDelete1 and CompaniesLevelsDelete1 work on an open connection handed in by their
 * callers and delete children before parents. Element items point to their group through SEID,
 * which holds the group counter negated.
 */
namespace QuaviZo.sources
{
	using System;
	using System.Xml.Serialization;
	using System.Text;
	using System.Data.OleDb;
	using System.Data;
	using System.Collections.Generic;


	public partial class TVToolsLocalDatabase
	{
		/// <summary>
		/// Writes the editable fields of the given group back to its ScheduleGroups row, matched on
		/// compteur. Name, title and description are passed through valideLongueur with limits 50,
		/// 255 and 255, the same sizes their parameters declare, and the returned values are stored
		/// back into the object. Duration goes straight into the SQL text, while the other five
		/// fields are bound as parameters. On failure error is set and a debug line is written.
		/// </summary>
		public void updateModifsScheduleGroups(ScheduleGroups mi, int idUser)
		{
			OleDbConnection myConnection = null;
			// Start time for the duration trace; masking with Int32.MaxValue clears the sign bit,
			// so the tick count read here is never negative.
			int debug = (Environment.TickCount & Int32.MaxValue);

			// Values 1 and 2 delegate and return at once; any other value falls through to the
			// OleDb code below.
			switch(TVT.typeDB)
			{
				case 1 : 
					updateModifsScheduleGroupsCE(mi);
					return;
				case 2 : 
					updateModifsScheduleGroupsSQL(mi, idUser);
					return;
			}

			try
			{
				myConnection = new OleDbConnection(myConnectionString);
				if(myConnection != null)
				{
					mi.name = valideLongueur(mi.name, 50);
					mi.title = valideLongueur(mi.title, 255);
					mi.description = valideLongueur(mi.description, 255);
					myConnection.Open();
					// OleDb binds ? markers by position, so the parameters below must be added in
					// exactly this order: name, title, description, paramSEI, condSEI.
					String sql = "UPDATE ScheduleGroups SET name=?,title=?,description=?,paramSEI=?,condSEI=?,[Duration]='"+ mi.duration + "'";
					sql = sql + " WHERE ((ScheduleGroups.[compteur])=" + mi.compteur.ToString() + ");";
					OleDbCommand cmd = new OleDbCommand(sql);
					cmd.Connection = myConnection;
					// Null and empty both bind as an empty string, so a null field is stored as
					// empty text rather than left out.
					if(mi.name == null || mi.name == "")
					{
						cmd.Parameters.Add("@name", OleDbType.Char, 50).Value = "";
					}
					else
					{
						cmd.Parameters.Add("@name", OleDbType.Char, 50).Value = mi.name;
					}
					if(mi.title == null || mi.title == "")
					{
						cmd.Parameters.Add("@title", OleDbType.Char, 255).Value = "";
					}
					else
					{
						cmd.Parameters.Add("@title", OleDbType.Char, 255).Value = mi.title;
					}
					if(mi.description == null || mi.description == "")
					{
						cmd.Parameters.Add("@description", OleDbType.Char, 255).Value = "";
					}
					else
					{
						cmd.Parameters.Add("@description", OleDbType.Char, 255).Value = mi.description;
					}
					if(mi.paramSEI == null || mi.paramSEI == "")
					{
						cmd.Parameters.Add("@paramSEI", OleDbType.Char, 255).Value = "";
					}
					else
					{
						// The declared size follows the text instead of a fixed 255: one more than
						// the length, doubled, so a 10-character value gets size 22.
						int l = mi.paramSEI.Length;
						l++;
						cmd.Parameters.Add("@paramSEI", OleDbType.Char, l*2).Value = mi.paramSEI;
					}
					if(mi.condSEI == null || mi.condSEI == "")
					{
						cmd.Parameters.Add("@condSEI", OleDbType.Char, 255).Value = "";
					}
					else
					{
						// Same sizing as paramSEI: a 40-character condition declares size 82.
						int l = mi.condSEI.Length;
						l++;
						cmd.Parameters.Add("@condSEI", OleDbType.Char, l*2).Value = mi.condSEI;
					}

					// The logged text still shows the ? markers, not the bound values.
					TVT.AjouteDebug("updateModifsScheduleGroups:" + sql);
					cmd.ExecuteNonQuery();
					cmd.Dispose();
				}
			}
			catch(Exception e)
			{
				error = e.Message;
				TVT.AjouteDebug("updateModifsScheduleGroups error:" + error);
			}
			finally
			{
				if(myConnection != null)
				{
					// Close runs only when the connection really opened; Dispose runs even when
					// Open threw.
					if (myConnection.State == ConnectionState.Open) myConnection.Close(); 
					myConnection.Dispose();
				}
			}
			if(TVT.traceDuration)
			{
				// Elapsed milliseconds since the start, including the time spent opening and
				// closing the connection.
				int d = ((Environment.TickCount & Int32.MaxValue) - debug);
				TVT.AjouteDebug("updateModifsScheduleGroups: duration of SQL: " + d.ToString() + "ms");
			}
		}

		/// <summary>
		/// Deletes one schedule group and its element items on the caller's open connection. When
		/// dirType is 1 it first finds every group whose level column equals id and recurses into
		/// each, so a whole subtree goes, deepest groups first; for any other dirType only this
		/// group is touched. Exceptions are not caught here and reach the caller, and deletes
		/// already executed stay done because no transaction is opened.
		/// </summary>
		public void ScheduleGroupsDelete1(ref OleDbConnection myConnection, int id, int dirType)
		{
			if(dirType == 1)
			{
				// Enfants de niveau ScheduleLevel
				List<int> ids = new List<int>();
				// Column 0 is read as the child group's id; null or zero ids are skipped.
				OleDbDataReader dr = new OleDbCommand("SELECT * FROM ScheduleGroups WHERE ((ScheduleGroups.level)=" + id.ToString() + ");", myConnection).ExecuteReader();
				while(dr.Read())
				{
					int o5 = 0;
					if(!dr.IsDBNull(0)) o5 = dr.GetInt32(0);
					if(o5 != 0)
					{
						ids.Add(o5);
					}
				} 
				// All child ids are gathered and the reader closed before recursing, so no reader
				// is still open on the shared connection while the nested queries and deletes run.
				dr.Close();
				dr.Dispose();
		
				// Suppr. des groupes ci-dessus. La fonction s'appelle de façon récursive pour supprimer aussi les tables rattachés à eux-mêmes
				for(int i=0;i<ids.Count;i++)
				{
					ScheduleGroupsDelete1(ref myConnection, ids[i], dirType);
				}
			}
			{
				// Element items of group id are stored with SEID equal to minus id, so deleting
				// group 42 clears the rows with SEID -42.
				int n = -id;
				OleDbCommand cmd = new OleDbCommand("DELETE * FROM ScheduleElementItems WHERE ((SEID)=" + n.ToString() + ");", myConnection);
				cmd.ExecuteNonQuery();
				cmd.Dispose();
			}
			
			// Puis enfin le groupe lui même...
			OleDbCommand cmd1 = new OleDbCommand("DELETE * FROM ScheduleGroups WHERE (((ScheduleGroups.compteur)=" + id.ToString() + "));", myConnection);
			cmd1.ExecuteNonQuery();
			cmd1.Dispose();
		} // void ScheduleGroupsDelete1

		/// <summary>
		/// Opens a connection and runs ScheduleGroupsDelete1 on it for group id, with dirType
		/// deciding whether child groups go too. An exception stops the cascade part way and sets
		/// error, without a debug line; nothing is returned to tell the caller.
		/// </summary>
		public void ScheduleGroupsDelete(int id, int dirType)
		{
			OleDbConnection myConnection = null;
			int debug = (Environment.TickCount & Int32.MaxValue);

			switch(TVT.typeDB)
			{
				case 1 : 
					ScheduleGroupsDeleteCE(id, dirType);
					return;
				case 2 : 
					ScheduleGroupsDeleteSQL(id, dirType);
					return;
			}

			try
			{
				myConnection = new OleDbConnection(myConnectionString);
				if(myConnection != null)
				{
					myConnection.Open();
					ScheduleGroupsDelete1(ref myConnection, id, dirType);
				}
			}
			catch(Exception e)
			{
				error = e.Message;
			}
			finally
			{
				if(myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close(); 
					myConnection.Dispose();
				}
			}
			if(TVT.traceDuration)
			{
				int d = ((Environment.TickCount & Int32.MaxValue) - debug);
				TVT.AjouteDebug("ScheduleGroupsDelete: duration of SQL: " + d.ToString() + "ms");
			}
		}

		/// <summary>
		/// Inserts a new group named name under the parent given by master, stored in the level
		/// column, with dirType from type and duration 0, then returns an object describing it with
		/// the generated counter. Returns null when opening the connection or the insert fails.
		/// </summary>
		public ScheduleGroups ScheduleGroupsAddSubLevel(int company_ID, int master, int type, string name)
		{
			ScheduleGroups retour = null;
			OleDbConnection myConnection = null;
			int debug = (Environment.TickCount & Int32.MaxValue);
			

			switch(TVT.typeDB)
			{
				case 1 : 
					return ScheduleGroupsAddSubLevelCE(company_ID, master, type, name);
				case 2 : 
					return ScheduleGroupsAddSubLevelSQL(company_ID, master, type, name);
			}

			try
			{
				myConnection = new OleDbConnection(myConnectionString);
				if(myConnection != null)
				{
					myConnection.Open();

					// Only name is a bound parameter; the three integers and the duration are
					// written into the text as quoted literals.
					string sql =  "INSERT INTO ScheduleGroups([name],[level],[company_ID],[dirType],[duration]) VALUES (";
						sql+= "?,";
						sql+="'"+master.ToString()+"',";
						sql+="'"+company_ID.ToString()+"',";
						sql+="'"+type.ToString()+"',";
						sql+="'"+"0"+"');";
						// Logged before the null check, so a null name shows as empty text here.
						TVT.AjouteDebug("ScheduleGroupsAddSubLevel:" + master.ToString()+ " name:"+name);
					if(name == null) name = "";
					OleDbCommand cmd = new OleDbCommand(sql);
					cmd.Parameters.Add("@name", OleDbType.Char, 50).Value = name;
					cmd.Connection=myConnection;
					cmd.ExecuteNonQuery();

					// @@Identity gives the counter generated by the last insert on this
					// connection, so it runs on the same open connection right after
					// ExecuteNonQuery, reusing the command.
					sql = "Select @@Identity";
					cmd.CommandText = sql;
					retour = new ScheduleGroups();
					retour.company_ID = company_ID;
					retour.dirType = type;
					retour._name = name;
					retour.level = master;
					// ExecuteScalar returns the identity as an object, unboxed here to int.
					retour.compteur = (int)cmd.ExecuteScalar();
					cmd.Dispose();
				}
			}
			catch(Exception e)
			{
				error = e.Message;
			}
			finally
			{
				if(myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close(); 
					myConnection.Dispose();
				}
			}

			if(TVT.traceDuration)
			{
				
				int d = ((Environment.TickCount & Int32.MaxValue) - debug);
				TVT.AjouteDebug("ScheduleGroupsAddSubLevel: duration of SQL: " + d.ToString() + "ms");
			}
			return retour;
		} // ScheduleGroupsAddSubLevel

		/// <summary>
		/// Same insert as ScheduleGroupsAddSubLevel, with the parent passed as level: name, level,
		/// type and company_ID land in name, level, dirType and company_ID, and duration starts at
		/// 0. Returns the new group with its generated compteur, or null if opening the connection
		/// or the insert fails.
		/// </summary>
		public ScheduleGroups creeScheduleGroup(string name, int level, int type, int company_ID)
		{
			ScheduleGroups retour = null;
			OleDbConnection myConnection = null;
			int debug = (Environment.TickCount & Int32.MaxValue);

			switch(TVT.typeDB)
			{
				case 1 : 
					return creeScheduleGroupCE (name, level, type, company_ID);
				case 2 : 
					return creeScheduleGroupSQL (name, level, type, company_ID);
			}
			
			try
			{
				myConnection = new OleDbConnection(myConnectionString);
				if(myConnection != null)
				{
					myConnection.Open();

					string sql =  "INSERT INTO ScheduleGroups([name],[level],[company_ID],[dirType],[duration]) VALUES (";
					sql+= "?,";
					sql+="'"+level.ToString()+"',";
					sql+="'"+company_ID.ToString()+"',";
					sql+="'"+type.ToString()+"',";
					sql+="'"+"0"+"');";
					TVT.AjouteDebug("ScheduleGroupsAddSubLevel:" + level.ToString()+ " name:"+name);
					if(name == null) name = "";
					OleDbCommand cmd = new OleDbCommand(sql);
					cmd.Parameters.Add("@name", OleDbType.Char, 50).Value = name;
					cmd.Connection=myConnection;
					cmd.ExecuteNonQuery();

					sql = "Select @@Identity";
					cmd.CommandText = sql;
					retour = new ScheduleGroups();
					retour.company_ID = company_ID;
					retour.dirType = type;
					retour._name = name;
					retour.level = level;
					retour.compteur = (int)cmd.ExecuteScalar();
					cmd.Dispose();
				}
			}
			catch(Exception e)
			{
				error = e.Message;
			}
			finally
			{
				if(myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close(); 
					myConnection.Dispose();
				}
			}

			if(TVT.traceDuration)
			{
				
				int d = ((Environment.TickCount & Int32.MaxValue) - debug);
				TVT.AjouteDebug("creeScheduleGroup: duration of SQL: " + d.ToString() + "ms");
			}
			return retour;
		} //creeScheduleGroup

		/// <summary>
		/// Inserts a row for sg using only its name, level and company_ID, with dirType and
		/// duration both stored as 0, and returns the generated counter. The sg object itself is
		/// not updated. The result stays 0 when an exception is caught before the identity is read.
		/// </summary>
		public int ScheduleGroupsCreateGroup (ScheduleGroups sg)
		{
			int retour = 0;
			OleDbConnection myConnection = null;
			int debug = (Environment.TickCount & Int32.MaxValue);

			switch(TVT.typeDB)
			{
				case 1 : 
					return ScheduleGroupsCreateGroupCE (sg);
				case 2 : 
					return ScheduleGroupsCreateGroupSQL (sg);
			}

			
			try
			{
				// These reads run inside try, so a null sg throws here, is caught into error and
				// leaves the result 0.
				int company_ID = sg.company_ID;
				int level = sg.level;
				string name = sg.name;
				myConnection = new OleDbConnection(myConnectionString);
				if(myConnection != null)
				{
					myConnection.Open();

					string sql =  "INSERT INTO ScheduleGroups([name],[level],[company_ID],[dirType],[duration]) VALUES (";
					sql+= "?,";
					sql+="'"+level.ToString()+"',";
					sql+="'"+company_ID.ToString()+"',";
					sql+="'"+"0"+"',";
					sql+="'"+"0"+"');";
					TVT.AjouteDebug("ScheduleGroupsAddSubLevel:" + level.ToString()+ " name:"+name);
					if(name == null) name = "";
					OleDbCommand cmd = new OleDbCommand(sql);
					cmd.Parameters.Add("@name", OleDbType.Char, 50).Value = name;
					cmd.Connection=myConnection;
					cmd.ExecuteNonQuery();

					sql = "Select @@Identity";
					cmd.CommandText = sql;
					retour = (int)cmd.ExecuteScalar();
					cmd.Dispose();
				}
			}
			catch(Exception e)
			{
				error = e.Message;
			}
			finally
			{
				if(myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close(); 
					myConnection.Dispose();
				}
			}

			if(TVT.traceDuration)
			{
				
				int d = ((Environment.TickCount & Int32.MaxValue) - debug);
				TVT.AjouteDebug("ScheduleGroupsCreateGroup: duration of SQL: " + d.ToString() + "ms");
			}
			return retour;
		} //ScheduleGroupsCreateGroup

		/// <summary>
		/// Returns the element items of group compteur, ordered by their order column, each row
		/// turned into an SEItem by readSEItem. A compteur of 0 returns null on this path, while a
		/// read failure returns whatever rows were gathered before it, possibly an empty list.
		/// </summary>
		public List<SEItem> readAllSEItemOfScheduleGroup(int compteur)
		{
			List<SEItem> retour;
			OleDbConnection myConnection = null;
			int debug = (Environment.TickCount & Int32.MaxValue);

			switch(TVT.typeDB)
			{
				case 1 : 
					return readAllSEItemOfScheduleGroupCE(compteur);
				case 2 : 
					return readAllSEItemOfScheduleGroupSQL(compteur);
			}

			// This check runs after the dispatch, so the CE and SQL variants receive 0 too.
			if(compteur == 0) return null;
			retour = new List<SEItem>();
			try
			{
				// Uses the read connection string, as the other query-only methods here do.
				myConnection = new OleDbConnection(myConnectionStringRead);
				if(myConnection != null)
				{
					myConnection.Open();
					// Items hang off their group through the negated counter, so group 7 is
					// queried with SEID -7.
					int c = -compteur;
					OleDbDataReader dr = new OleDbCommand("SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE (((ScheduleElementItems.SEID)=" + c.ToString() + ")) ORDER BY ScheduleElementItems.order;", myConnection).ExecuteReader();
					while(dr.Read())
					{
						SEItem s = readSEItem(dr);
						retour.Add(s);
					} 
					dr.Close();
					dr.Dispose();
				}
			}
			catch(Exception e)
			{
				error = e.Message;
			}
			finally
			{
				if(myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close(); 
					myConnection.Dispose();
				}
			}

			if(TVT.traceDuration)
			{
				
				int d = ((Environment.TickCount & Int32.MaxValue) - debug);
				TVT.AjouteDebug("readAllSEItemOfScheduleGroup: duration of SQL: " + d.ToString() + "ms");
			}
			return retour;
		} // List<SEItem> readAllSEItemOfScheduleGroup(int compteur)

		/// <summary>
		/// Reports whether any element item references media item compteur through its MediaItemID
		/// column; only the first row is read. Returns false for 0, when nothing matches, or when
		/// the query fails.
		/// </summary>
		public bool testeSiMediaItemUtilise(int compteur)
		{
			OleDbConnection myConnection = null;
			int debug = (Environment.TickCount & Int32.MaxValue);
			bool retour = false;

			switch(TVT.typeDB)
			{
				case 1 : 
					return testeSiMediaItemUtiliseCE(compteur);
				case 2 : 
					return testeSiMediaItemUtiliseSQL(compteur);
			}

			if(compteur == 0) return false;
			try
			{
				myConnection = new OleDbConnection(myConnectionStringRead);
				if(myConnection != null)
				{
					myConnection.Open();
					int c = compteur;
					OleDbDataReader dr = new OleDbCommand("SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE ((ScheduleElementItems.MediaItemID)=" + c.ToString() + ");", myConnection).ExecuteReader();
					if(dr.Read())
					{
						retour = true;
					} 
					dr.Close();
					dr.Dispose();
				}
			}
			catch(Exception e)
			{
				error = e.Message;
			}
			finally
			{
				if(myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close(); 
					myConnection.Dispose();
				}
			}
			if(TVT.traceDuration)
			{
				
				int d = ((Environment.TickCount & Int32.MaxValue) - debug);
				TVT.AjouteDebug("readAllSEItemOfScheduleGroup: duration of SQL: " + d.ToString() + "ms");
			}
			return retour;
		} // testeSiMediaItemUtilise(int compteur)

		public void saveScheduleGroup(ScheduleGroups sg)
		{
			OleDbConnection myConnection = null;
			int debug = (Environment.TickCount & Int32.MaxValue);

			switch(TVT.typeDB)
			{
				case 1 : 
					saveScheduleGroupCE(sg);
					return;
				case 2 : 
					saveScheduleGroupSQL(sg);
					return;
			}

			// A null group returns before any connection is made.
			if(sg == null) return;
			try
			{
				myConnection = new OleDbConnection(myConnectionString);
				if(myConnection != null)
				{
					myConnection.Open();
				}
			}
			catch(Exception e)
			{
				error = e.Message;
			}
			finally
			{
				if(myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close(); 
					myConnection.Dispose();
				}
			}
			if(TVT.traceDuration)
			{
				
				int d = ((Environment.TickCount & Int32.MaxValue) - debug);
				TVT.AjouteDebug("saveScheduleGroup: duration of SQL: " + d.ToString() + "ms");
			}
		} //saveScheduleGroup

		/// <summary>
		/// Loads every row of Companies sorted by name into CompaniesLevels objects, mapping
		/// columns 0 to 4 to compteur, name, password, level and passwordforRegister. A null column
		/// leaves that property at its default. On failure the error is also logged and the rows
		/// read so far are returned.
		/// </summary>
		public List<CompaniesLevels> getCompaniesLevelsList(int company_ID)
		{
			List<CompaniesLevels> retour;
			OleDbConnection myConnection = null;
			int debug = (Environment.TickCount & Int32.MaxValue);

			switch(TVT.typeDB)
			{
				case 1 : 
					return getCompaniesLevelsListCE(company_ID);
				case 2 : 
					return getCompaniesLevelsListSQL(company_ID);
			}

			retour = new List<CompaniesLevels>();
			try
			{
				myConnection = new OleDbConnection(myConnectionStringRead);
				if(myConnection != null)
				{
					myConnection.Open();
					OleDbDataReader dr = new OleDbCommand("SELECT * FROM Companies ORDER BY Companies.Name;", myConnection).ExecuteReader();
					while(dr.Read())
					{
						CompaniesLevels o = new CompaniesLevels();
												if(!dr.IsDBNull(0)) o.compteur = dr.GetInt32(0);
						if(!dr.IsDBNull(1)) o.name = dr.GetString(1);
						if(!dr.IsDBNull(2)) o.password = dr.GetString(2);
						if(!dr.IsDBNull(3)) o.level = dr.GetInt32(3);
						if(!dr.IsDBNull(4)) o.passwordforRegister = dr.GetString(4);
						retour.Add(o);
					}
					dr.Close();
					dr.Dispose();
				}
			}
			catch(Exception e)
			{
				error = e.Message;
				TVT.AjouteDebug(error);
			}
			finally
			{
				if(myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close(); 
					myConnection.Dispose();
				}
			}

			if(TVT.traceDuration)
			{
				
				int d = ((Environment.TickCount & Int32.MaxValue) - debug);
				TVT.AjouteDebug("getCompaniesLevelsList: duration of SQL: " + d.ToString() + "ms");
			}
			return retour;
		} //getCompaniesLevelsList

		/// <summary>
		/// Stores name in the key column of the company whose companyID is id and sets key1 to '0'.
		/// A null or empty name is stored as empty text with declared size 50; otherwise the size
		/// is one more than the length, doubled, so 25 characters give 52. This method writes no
		/// duration trace.
		/// </summary>
		public void matru(int id, string name)
		{
			switch(TVT.typeDB)
			{
				case 1 : 
					matruCE(id, name);
					return;
				case 2 : 
					matruSQL(id, name);
					return;
			}

			OleDbConnection myConnection = null;
			try
			{
				myConnection = new OleDbConnection(myConnectionString);
				if(myConnection != null)
				{
					myConnection.Open();
					String sql = "UPDATE Companies SET Companies.[key]=?,Companies.[key1]='0'";
						sql = sql + " WHERE ((Companies.companyID)=" + id.ToString() + ");";
					OleDbCommand cmd = new OleDbCommand(sql);
					if(name == null || name == "")
					{
						cmd.Parameters.Add("@key", OleDbType.Char, 50).Value = "";
					}
					else
					{
						int l2 = name.Length;
						l2++;
						cmd.Parameters.Add("@key", OleDbType.Char, l2*2).Value = name;
					}
					cmd.Connection=myConnection;
					cmd.ExecuteNonQuery();
					cmd.Dispose();
				}
			}
			catch(Exception e)
			{
				error = e.Message;
			}
			finally
			{
				if(myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close(); 
					myConnection.Dispose();
				}
			}
		} //matru

		// avec AJOUTEDEBUG
		public void CompaniesRename(CompaniesLevels cl)
		{
			// Writes both the name and the password of cl to its Companies row, matched on
			// cl.compteur; the SQL, with only ? markers, goes to the debug log before it runs.
			OleDbConnection myConnection = null;
			int debug = (Environment.TickCount & Int32.MaxValue);

			switch(TVT.typeDB)
			{
				case 1 : 
					CompaniesRenameCE(cl);
					return;
				case 2 : 
					CompaniesRenameSQL(cl);
					return;
			}

			try
			{
				myConnection = new OleDbConnection(myConnectionString);
				if(myConnection != null)
				{
					myConnection.Open();
					String sql = "UPDATE Companies SET Companies.[Name]=?,Companies.[password]=?";
						sql = sql + " WHERE ((Companies.companyID)=" + cl.compteur.ToString() + ");";
					TVT.AjouteDebug("CompaniesLevelsRename:" + sql);
					OleDbCommand cmd = new OleDbCommand(sql);
					// Both values are bound with size 50 in the same order as the ? markers in the
					// text.
					cmd.Parameters.Add("@Name", OleDbType.Char, 50).Value = cl.name;
					cmd.Parameters.Add("@password", OleDbType.Char, 50).Value = cl.password;
					cmd.Connection=myConnection;
					cmd.ExecuteNonQuery();
					cmd.Dispose();
				}
			}
			catch(Exception e)
			{
				error = e.Message;
			}
			finally
			{
				if(myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close(); 
					myConnection.Dispose();
				}
			}

			if(TVT.traceDuration)
			{
				
				int d = ((Environment.TickCount & Int32.MaxValue) - debug);
				TVT.AjouteDebug("CompaniesRename: duration of SQL: " + d.ToString() + "ms");
			}
		} // CompaniesRename

		// avec AJOUTEDEBUG
		public void CompaniesLevelsRename(int id, string name)
		{
			// Changes only the Name column of company id, leaving its password as it is; the name
			// is bound with size 50.
			OleDbConnection myConnection = null;
			int debug = (Environment.TickCount & Int32.MaxValue);

			switch(TVT.typeDB)
			{
				case 1 : 
					CompaniesLevelsRenameCE(id, name);
					return;
				case 2 : 
					CompaniesLevelsRenameSQL(id, name);
					return;
			}

			try
			{
				myConnection = new OleDbConnection(myConnectionString);
				if(myConnection != null)
				{
					myConnection.Open();
					String sql = "UPDATE Companies SET Companies.[Name]=?";
						sql = sql + " WHERE ((Companies.companyID)=" + id.ToString() + ");";

						TVT.AjouteDebug("CompaniesLevelsRename:" + sql);
					OleDbCommand cmd = new OleDbCommand(sql);
					cmd.Parameters.Add("@Name", OleDbType.Char, 50).Value = name;
					cmd.Connection=myConnection;
					cmd.ExecuteNonQuery();
					cmd.Dispose();
				}
			}
			catch(Exception e)
			{
				error = e.Message;
			}
			finally
			{
				if(myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close(); 
					myConnection.Dispose();
				}
			}

			if(TVT.traceDuration)
			{
				
				int d = ((Environment.TickCount & Int32.MaxValue) - debug);
				TVT.AjouteDebug("CompaniesLevelsRename: duration of SQL: " + d.ToString() + "ms");
			}
		} // CompaniesLevelsRename

		/// <summary>
		/// Deletes a company subtree depth first on the caller's open connection. For each company
		/// it recurses into children whose master_companyID is id, then removes the company's
		/// schedule levels through ScheduleLevelsDelete1, the element items of each of its groups,
		/// and the groups. mode, passed unchanged to every child, sets how far it goes: below 2
		/// also media items and their orphaned detail rows, below 1 also users, mainOptions and the
		/// Companies row. So mode 1 empties a company but keeps the company and its users.
		/// </summary>
		public void CompaniesLevelsDelete1(ref OleDbConnection myConnection, int id, int mode)
		{
			// Suppression des sociétés enfants en commençant par les feuilles
			List<int> ids = new List<int>();
			// Child ids are collected and the reader closed before recursing, so nested calls
			// never meet this reader still open.
			OleDbDataReader dr = new OleDbCommand("SELECT * FROM Companies WHERE ((Companies.master_companyID)=" + id.ToString() + ");", myConnection).ExecuteReader();
			while(dr.Read())
			{
				int o5 = 0;
				if(!dr.IsDBNull(0)) o5 = dr.GetInt32(0);
				if(o5 != 0)
				{
					ids.Add(o5);
				}
			} 
			dr.Close();
			dr.Dispose();
	
			// Foncation récursive pour chaque enfant
			for(int i=0;i<ids.Count;i++)
			{
				CompaniesLevelsDelete1(ref myConnection, ids[i], mode);
			}

			// A fresh list is used so ids of child companies are not handed to the schedule-level
			// pass.
			ids = new List<int>();
			// Suppression des ScheduleLevels de cette Societe
			dr = new OleDbCommand("SELECT * FROM ScheduleLevels WHERE ((ScheduleLevels.company_ID)=" + id.ToString() + ");", myConnection).ExecuteReader();
			while(dr.Read())
			{
				int o57 = 0;
				if(!dr.IsDBNull(0)) o57 = dr.GetInt32(0);
				if(o57 != 0)
				{
					ids.Add(o57);
				}
			} 
			dr.Close();
			dr.Dispose();
	
			// foncation récursive pour les niveaux fils
			for(int i=0;i<ids.Count;i++)
			{
				// ScheduleLevelsDelete1 receives the same connection and each schedule level id
				// read from column 0.
				ScheduleLevelsDelete1(ref myConnection, ids[i]);
			}

			ids = new List<int>();
			// Suppression des ScheduleGroups de cette Societe
			dr = new OleDbCommand("SELECT * FROM ScheduleGroups WHERE ((ScheduleGroups.company_ID)=" + id.ToString() + ");", myConnection).ExecuteReader();
			while(dr.Read())
			{
				int o58 = 0;
				if(!dr.IsDBNull(0)) o58 = dr.GetInt32(0);
				if(o58 != 0)
				{
					ids.Add(o58);
				}
			} 
			dr.Close();
			dr.Dispose();
	
			// Each group's element items are found by the negated group id, so a group with id 15
			// clears SEID -15. Groups are selected by company_ID here, not followed through level
			// as in ScheduleGroupsDelete1.
			for(int i=0;i<ids.Count;i++)
			{
				{
					int n = -ids[i];
					OleDbCommand cmd = new OleDbCommand("DELETE * FROM ScheduleElementItems WHERE ((SEID)=" + n.ToString() + ");", myConnection);
					cmd.ExecuteNonQuery();
					cmd.Dispose();
				}
			
			}


			{
				// Removes all groups of the company in one statement, after their element items
				// are gone.
				OleDbCommand cmd = new OleDbCommand("DELETE * FROM ScheduleGroups WHERE (((company_ID)=" + id.ToString() + "));", myConnection);
				cmd.ExecuteNonQuery();
				cmd.Dispose();
			}
			if(mode < 2)
			{
				// Suppression des MediaItems de cette Societe
				OleDbCommand cmd = new OleDbCommand("DELETE * FROM MediaItems WHERE (((MediaItems.company_ID)=" + id.ToString() + "));", myConnection);
				// This delete must come before the four cleanup statements below, which find
				// orphaned rows by comparing against what is left in MediaItems.
				cmd.ExecuteNonQuery();
				cmd.Dispose();

				// These four statements remove the rows whose media item no longer exists, this
				// company's among them.
				cmd = new OleDbCommand("DELETE * FROM RensDate WHERE numId NOT IN (SELECT compteur FROM MediaItems);", myConnection);
				cmd.ExecuteNonQuery();
				cmd.Dispose();
				cmd = new OleDbCommand("DELETE * FROM RensNum WHERE numId NOT IN (SELECT compteur FROM MediaItems);", myConnection);
				cmd.ExecuteNonQuery();
				cmd.Dispose();
				cmd = new OleDbCommand("DELETE * FROM RensString WHERE numId NOT IN (SELECT compteur FROM MediaItems);", myConnection);
				cmd.ExecuteNonQuery();
				cmd.Dispose();
				cmd = new OleDbCommand("DELETE * FROM RensMemo WHERE numId NOT IN (SELECT compteur FROM MediaItems);", myConnection);
				cmd.ExecuteNonQuery();
				cmd.Dispose();
			}
			if(mode < 1)
			{
				// Suppression des Users, Companies, mainoption
				OleDbCommand cmd = new OleDbCommand("DELETE * FROM users WHERE (((users.company_ID)=" + id.ToString() + "));", myConnection);
				cmd.ExecuteNonQuery();
				cmd.Dispose();
				cmd = new OleDbCommand("DELETE * FROM mainOptions WHERE (((mainOptions.company_ID)=" + id.ToString() + "));", myConnection);
				cmd.ExecuteNonQuery();
				cmd.Dispose();
				// The Companies row goes last, after its users and mainOptions rows.
				cmd = new OleDbCommand("DELETE * FROM Companies WHERE (((Companies.companyID)=" + id.ToString() + "));", myConnection);
				cmd.ExecuteNonQuery();
				cmd.Dispose();
			}
		} // CompaniesLevelsDelete1

		/// <summary>
		/// Deletes company id with everything beneath it and returns true, unless the database
		/// holds fewer than two companies, in which case nothing is deleted and false is returned.
		/// It uses two connections: the first calls updateDatabaseDefinition and counts the rows of
		/// Companies, the second runs CompaniesLevelsDelete1 with mode 0. An error in the second
		/// phase is stored in error, but the method still returns true.
		/// </summary>
		public bool CompaniesLevelsDelete(int id)
		{
			OleDbConnection myConnection = null;
			int debug = (Environment.TickCount & Int32.MaxValue);
			int nbCompanies = 0;

			switch(TVT.typeDB)
			{
				case 1 : 
					return CompaniesLevelsDeleteCE(id);
				case 2 : 
					return CompaniesLevelsDeleteSQL(id);
			}
			// premiere connection juste pour voir combien de Companies sont dans la Db
			// si une seule, surtout ne pas effacer, il faut laisser la Db utilisable.
			try
			{
				myConnection = new OleDbConnection(myConnectionString);
				if(myConnection != null)
				{
					myConnection.Open();
					updateDatabaseDefinition(ref myConnection);

					// CloseConnection ties the connection to the reader, so closing the reader
					// also closes the connection; the finally block then finds it closed and only
					// disposes it.
					OleDbDataReader dr = new OleDbCommand("SELECT * FROM Companies;", myConnection).ExecuteReader(CommandBehavior.CloseConnection);
					while(dr.Read())
					{
						nbCompanies++;
					}
					dr.Close();
					dr.Dispose();
				}
			}
			catch
			{
			}
			finally
			{
				if(myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close(); 
					myConnection.Dispose();
				}
			}

			if(TVT.traceDuration)
			{
				
				int d = ((Environment.TickCount & Int32.MaxValue) - debug);
				TVT.AjouteDebug("CompaniesLevelsDelete: duration of SQL: " + d.ToString() + "ms");
			}

			// A failed first phase is swallowed by the empty catch and leaves the count at 0,
			// which also stops here with false.
			if(nbCompanies < 2) return false;

			// 2eme connection pour vraiment faire le boulot
			try
			{
				myConnection = new OleDbConnection(myConnectionString);
				if(myConnection != null)
				{
					myConnection.Open();
					CompaniesLevelsDelete1(ref myConnection, id, 0);
				}
			}
			catch(Exception e)
			{
				error = e.Message;
			}
			finally
			{
				if(myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close(); 
					myConnection.Dispose();
				}
			}

			if(TVT.traceDuration)
			{
				
				// debug is not reset between phases, so this figure covers both connections.
				int d = ((Environment.TickCount & Int32.MaxValue) - debug);
				TVT.AjouteDebug("CompaniesLevelsDelete suite: duration of SQL: " + d.ToString() + "ms");
			}
			return true;
		} // CompaniesLevelsDelete

	} // class TVToolsLocalDatabase
} // namespace
