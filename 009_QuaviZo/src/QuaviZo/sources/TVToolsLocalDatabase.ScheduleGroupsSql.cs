/*
 * Reads, creates, renames, updates and deletes rows of the ScheduleGroups table in a SQL Server
 * database, where each row's level column holds the compteur of its parent group. Each method
 * opens and disposes its own SqlConnection, using myConnectionStringRead for queries and
 * myConnectionString for writes, except ScheduleGroupsDelete1SQL, which runs on a connection its
 * caller has already opened. Exceptions are caught and their message stored in the shared error
 * field, usually also logged through TVT.AjouteDebug, and the method then returns its default
 * value (null, an empty or partly filled list, 0 or false). When TVT.traceDuration is set, the
 * elapsed Environment.TickCount milliseconds are logged. The items of a group live in
 * ScheduleElementItems rows whose SEID is the negated group compteur, which ties the delete, read
 * and lookup methods together.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Data;
using System.Data.SqlServerCe;
using System.Data.SqlClient;
using System.Drawing.Drawing2D;
using System.Web;
using System.Text;
using System.Data.SqlTypes;
using System.IO.Compression;
using ICSharpCode.SharpZipLib.Zip;

namespace QuaviZo.sources
{
	//
	//class is equivalent of local database
	//
	public partial class TVToolsLocalDatabase
	{
		/*
		 * SQL related function
		 */

		//
		//read a element from tvtSchedulerDB
		//
		public ScheduleGroups getScheduleGroupsFromIdSQL(int company_ID,int id)
		{
			// Masking with Int32.MaxValue clears the sign bit, so the start tick is never
			// negative; the same pattern is used for every duration trace below.
			int t1 = Environment.TickCount & Int32.MaxValue;

			ScheduleGroups sg = null;
			SqlConnection myConnection = null;

			try
			{
				myConnection = new SqlConnection(myConnectionStringRead);
				if (myConnection != null)
				{
					myConnection.Open();
					String query;
					// Both company_ID and compteur must match, so a compteur belonging to another
					// company yields no row and the method returns null.
					query = "SELECT * FROM ScheduleGroups WHERE (((ScheduleGroups.company_ID)=" + company_ID.ToString() + ") AND ((ScheduleGroups.compteur)=" + id.ToString() + ") );";
					SqlCommand myCommand = new SqlCommand(query);
					myCommand.Connection = myConnection;
					SqlDataReader myReader = myCommand.ExecuteReader();
					while (myReader.Read())
					{
						sg = new ScheduleGroups();
						// Columns are read by position in the order compteur, level, name,
						// company_ID, dirType, Duration, title, description, paramSEI, condSEI,
						// lastModified, so this mapping relies on the column order that SELECT *
						// returns; a NULL column leaves the field at its ScheduleGroups default.
						if (myReader.IsDBNull(0) == false) sg.compteur = myReader.GetInt32(0);
						if (myReader.IsDBNull(1) == false) sg.level = myReader.GetInt32(1);
						if (myReader.IsDBNull(2) == false) sg.name = myReader.GetString(2);
						if (myReader.IsDBNull(3) == false) sg.company_ID = myReader.GetInt32(3);
						if (myReader.IsDBNull(4) == false) sg.dirType = myReader.GetInt32(4);
						if (myReader.IsDBNull(5) == false) sg._duration = myReader.GetInt32(5);
						if (myReader.IsDBNull(6) == false) sg.title = myReader.GetString(6);
						if (myReader.IsDBNull(7) == false) sg.description = myReader.GetString(7);
						if (myReader.IsDBNull(8) == false) sg.paramSEI = myReader.GetString(8);
						if (myReader.IsDBNull(9) == false) sg.condSEI = myReader.GetString(9);
						if (myReader.IsDBNull(10) == false) sg.lastModified=myReader.GetDateTime(10);
						// Only the first matching row is kept; the break stops reading after it.
						break;
					}
					// The reader is closed before the finally block closes the connection; on an
					// exception it is left for the connection close to end.
					myReader.Close();
					myReader.Dispose();
				}
			}
			catch (Exception e)
			{
				error = e.Message;
				TVT.AjouteDebug("getScheduleGroupsFromIdSQL error=" + error);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close();
					myConnection.Dispose();
				}
			}

			if (TVT.traceDuration == true)
			{
				int t2 = Environment.TickCount & Int32.MaxValue;
				int t = t2 - t1;
				TVT.AjouteDebug("getScheduleGroupsFromIdSQL: duration of SQL: "+t.ToString()+"ms");
			}
			return sg;
		}

		//
		//read a element from tvtSchedulerDB
		//
		public List<ScheduleGroups> getScheduleGroupsFromLevelSQL(int company_ID,int id)
		{
			int t1 = Environment.TickCount & Int32.MaxValue;
			List<ScheduleGroups> allsg=new List<ScheduleGroups>();

			SqlConnection myConnection = null;

			try
			{
				myConnection = new SqlConnection(myConnectionStringRead);
				if (myConnection != null)
				{
					myConnection.Open();
					String query;
					// The id argument is compared with the level column, so this returns the
					// direct children of group id, sorted by name; the list is empty when there
					// are none or when the query fails.
					query = "SELECT * FROM ScheduleGroups WHERE (((ScheduleGroups.company_ID)=" + company_ID.ToString() + ") AND ((ScheduleGroups.level)=" + id.ToString() + ") ) ORDER BY ScheduleGroups.name;";
					SqlCommand myCommand = new SqlCommand(query);
					myCommand.Connection = myConnection;
					SqlDataReader myReader = myCommand.ExecuteReader();
					while (myReader.Read())
					{
						ScheduleGroups sg=new ScheduleGroups();
						if (myReader.IsDBNull(0) == false) sg.compteur = myReader.GetInt32(0);
						if (myReader.IsDBNull(1) == false) sg.level = myReader.GetInt32(1);
						if (myReader.IsDBNull(2) == false) sg.name = myReader.GetString(2);
						if (myReader.IsDBNull(3) == false) sg.company_ID = myReader.GetInt32(3);
						if (myReader.IsDBNull(4) == false) sg.dirType = myReader.GetInt32(4);
						if (myReader.IsDBNull(5) == false) sg._duration = myReader.GetInt32(5);
						if (myReader.IsDBNull(6) == false) sg.title = myReader.GetString(6);
						if (myReader.IsDBNull(7) == false) sg.description = myReader.GetString(7);
						if (myReader.IsDBNull(8) == false) sg.paramSEI = myReader.GetString(8);
						if (myReader.IsDBNull(9) == false) sg.condSEI = myReader.GetString(9);
						if (myReader.IsDBNull(10) == false) sg.lastModified=myReader.GetDateTime(10);
						allsg.Add(sg);
					}
					myReader.Close();
					myReader.Dispose();
				}
			}
			catch (Exception e)
			{
				error = e.Message;
				TVT.AjouteDebug("getScheduleGroupsFromLevelSQL error=" + error);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close();
					myConnection.Dispose();
				}
			}

			if (TVT.traceDuration == true)
			{
				int t2 = Environment.TickCount & Int32.MaxValue;
				int t = t2 - t1;
				TVT.AjouteDebug("getScheduleGroupsFromLevelSQL: duration of SQL: "+t.ToString()+"ms");
			}
			return allsg;
		}

		//
		//read all elements from tvtSchedulerDB
		//
		public List<ScheduleGroups> getScheduleGroupsListSQL(int company_ID)
		{
			int t1 = Environment.TickCount & Int32.MaxValue;
			List<ScheduleGroups> allsg=new List<ScheduleGroups>();

			SqlConnection myConnection = null;

			try
			{
				myConnection = new SqlConnection(myConnectionStringRead);
				if (myConnection != null)
				{
					myConnection.Open();
					String query;
					// Every group of the company, at all levels, sorted by name.
					query = "SELECT * FROM ScheduleGroups WHERE (((ScheduleGroups.company_ID)=" + company_ID.ToString() + ")) ORDER BY ScheduleGroups.name;";
					SqlCommand myCommand = new SqlCommand(query);
					myCommand.Connection = myConnection;
					SqlDataReader myReader = myCommand.ExecuteReader();
					while (myReader.Read())
					{
						ScheduleGroups sg=new ScheduleGroups();
						if (myReader.IsDBNull(0) == false) sg.compteur = myReader.GetInt32(0);
						if (myReader.IsDBNull(1) == false) sg.level = myReader.GetInt32(1);
						if (myReader.IsDBNull(2) == false) sg.name = myReader.GetString(2);
						if (myReader.IsDBNull(3) == false) sg.company_ID = myReader.GetInt32(3);
						if (myReader.IsDBNull(4) == false) sg.dirType = myReader.GetInt32(4);
						if (myReader.IsDBNull(5) == false) sg._duration = myReader.GetInt32(5);
						if (myReader.IsDBNull(6) == false) sg.title = myReader.GetString(6);
						if (myReader.IsDBNull(7) == false) sg.description = myReader.GetString(7);
						if (myReader.IsDBNull(8) == false) sg.paramSEI = myReader.GetString(8);
						if (myReader.IsDBNull(9) == false) sg.condSEI = myReader.GetString(9);
						if (myReader.IsDBNull(10) == false) sg.lastModified=myReader.GetDateTime(10);
						allsg.Add(sg);
					}
					myReader.Close();
					myReader.Dispose();
					// A company with no groups gets a default group named Groups at level 0 with
					// dirType 1 and Duration 0, created and added to the returned list, so callers
					// always receive at least that one entry unless the insert itself fails.
					if (allsg.Count == 0)
					{
						TVT.AjouteDebug("!!!!!! plus aucun group TVTools !!!!!!!");
						// The read connection is closed and replaced by a write connection in the
						// same variable, so the finally block disposes whichever connection is
						// current.
						if (myConnection.State == ConnectionState.Open) myConnection.Close();
						myConnection.Dispose();

						myConnection = new SqlConnection(myConnectionString);
						if (myConnection != null)
						{
							myConnection.Open();
							query  = "INSERT INTO ScheduleGroups([name],[level],[company_ID],[dirType],[Duration]) VALUES (";
							query += "@name,";
							query += "'0',";
							query += "'"+company_ID.ToString()+"',";
							query += "'1',";
							query += "'0');";
							myCommand = new SqlCommand(query);
							myCommand.Parameters.Add("@name",SqlDbType.NVarChar,50).Value="Groups";
							myCommand.Connection = myConnection;
							myCommand.ExecuteNonQuery();
							// Select @@Identity runs on the same connection as the insert, which
							// is what lets it return the identity value that insert generated; a
							// separate connection would not see it.
							query = "Select @@Identity";
							myCommand.CommandText = query;
							// Only the fields written by the insert are set; title, description,
							// paramSEI, condSEI and lastModified stay at their defaults in the
							// returned object.
							ScheduleGroups sg=new ScheduleGroups();
							sg.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
							sg.level=0;
							sg.name="Groups";
							sg.company_ID=company_ID;
							sg.dirType=1;
							sg._duration=0;
							allsg.Add(sg);
							myCommand.Dispose();
						}
					}
				}
			}
			catch (Exception e)
			{
				error = e.Message;
				TVT.AjouteDebug("getScheduleGroupsList error=" + error);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close();
					myConnection.Dispose();
				}
			}

			if (TVT.traceDuration == true)
			{
				int t2 = Environment.TickCount & Int32.MaxValue;
				int t = t2 - t1;
				TVT.AjouteDebug("getScheduleGroupsList: duration of SQL: "+t.ToString()+"ms");
			}
			return allsg;
		}

		//
		//desc: rename a group
		//
		public void ScheduleGroupsRenameSQL(int id, String name)
		{
			int t1 = Environment.TickCount & Int32.MaxValue;

			SqlConnection myConnection = null;
			try
			{
				myConnection = new SqlConnection(myConnectionString);
				if (myConnection!=null)
				{
					myConnection.Open();
					String query;
					// Only the new name goes through a parameter (NVarChar of size 50); the row is
					// selected by compteur alone, without a company check, and lastModified is not
					// changed.
					query  = "UPDATE ScheduleGroups SET ScheduleGroups.[name]=@name";
					query += " WHERE ((ScheduleGroups.compteur)="+id.ToString()+");";
					// The logged text shows the @name placeholder, not the new name.
					TVT.AjouteDebug("ScheduleGroupsRename:"+query);
					SqlCommand myCommand = new SqlCommand(query);
					myCommand.Parameters.Add("@name",SqlDbType.NVarChar,50).Value=name;
					myCommand.Connection = myConnection;
					myCommand.ExecuteNonQuery();
					myCommand.Dispose();
				}
			}
			catch (Exception e)
			{
				error = e.Message;
				TVT.AjouteDebug("ScheduleGroupsRename error=" + error);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close();
					myConnection.Dispose();
				}
			}
			if (TVT.traceDuration == true)
			{
				int t2 = Environment.TickCount & Int32.MaxValue;
				int t = t2 - t1;

				TVT.AjouteDebug("ScheduleGroupsRename: duration of SQL: "+t.ToString()+"ms");
			}

		}

		/// <summary>
		/// Overwrites the editable columns of row mi.compteur, stamps lastModified with the current
		/// local time and, for a non-zero idUser, appends a logs row on the same connection.
		/// </summary>
		public void updateModifsScheduleGroupsSQL(ScheduleGroups mi,int idUser)
		{
			int t1 = Environment.TickCount & Int32.MaxValue;

			SqlConnection myConnection = null;
			try
			{
				myConnection = new SqlConnection(myConnectionString);
				if (myConnection != null)
				{
					// valideLongueur is given 50 for name and 255 for title and description, the
					// same sizes declared for their parameters below; the results are written back
					// into mi, so the caller's object changes too.
					mi.name=valideLongueur(mi.name,50);
					mi.title=valideLongueur(mi.title,255);
					mi.description=valideLongueur(mi.description,255);

					myConnection.Open();
					String query;
					// Duration is placed in the SQL text from mi.duration, while every other
					// column goes through a parameter.
					query  = "UPDATE ScheduleGroups SET name=@name,title=@title,description=@description,paramSEI=@paramSEI,condSEI=@condSEI,lastModified=@lastModified,[Duration]='" + mi.duration.ToString() + "'";
					query += " WHERE ((ScheduleGroups.[compteur])=" + mi.compteur.ToString() + ");";
					SqlCommand myCommand = new SqlCommand(query);
					myCommand.Connection = myConnection;
					// A null or empty value is sent as an empty string, so these columns receive
					// '' rather than NULL; the same holds for the four checks that follow.
					if (mi.name == null || mi.name == "")
					{
						myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 50).Value = "";
					}
					else
					{
						myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 50).Value = mi.name;
					}
					if (mi.title == null || mi.title == "")
					{
						myCommand.Parameters.Add("@title", SqlDbType.NVarChar, 255).Value ="";
					}
					else
					{
						myCommand.Parameters.Add("@title", SqlDbType.NVarChar, 255).Value = mi.title;
					}
					if (mi.description == null || mi.description == "")
					{
						myCommand.Parameters.Add("@description", SqlDbType.NVarChar, 255).Value ="";
					}
					else
					{
						myCommand.Parameters.Add("@description", SqlDbType.NVarChar, 255).Value = mi.description;
					}
					if (mi.paramSEI == null || mi.paramSEI == "")
					{
						myCommand.Parameters.Add("@paramSEI", SqlDbType.NVarChar, 255).Value ="";
					}
					else
					{
						// The parameter size grows with the text: for a 10-character paramSEI, n
						// becomes 11 and the declared size 22.
						int n=mi.paramSEI.Length;
						n++;
						myCommand.Parameters.Add("@paramSEI", SqlDbType.NVarChar, (n*2)).Value = mi.paramSEI;
					}
					if (mi.condSEI == null || mi.condSEI == "")
					{
						myCommand.Parameters.Add("@condSEI", SqlDbType.NVarChar, 255).Value ="";
					}
					else
					{
						int n=mi.condSEI.Length;
						n++;
						myCommand.Parameters.Add("@condSEI", SqlDbType.NVarChar, (n*2)).Value = mi.condSEI;
					}
					// DateTime.Now is local time, as in every lastModified written by this class.
					myCommand.Parameters.Add("@lastModified", SqlDbType.DateTime).Value=DateTime.Now;
					TVT.AjouteDebug("updateModifsScheduleGroups:"+query);
					myCommand.ExecuteNonQuery();
					myCommand.Dispose();

					// The log is written only for a non-zero idUser, after the update has run and
					// its command is disposed, on the still-open connection passed to
					// logsInsertSQL.
					if (idUser != 0)
					{
						logs mlog=new logs();
						mlog.dt=DateTime.Now;
						mlog.idElt=mi.compteur;
						mlog.idUser=idUser;
						mlog.type=8;
						mlog.Param1="update SG:"+mi.name;
						logsInsertSQL(myConnection,mlog);
					}
				}
			}
			catch (Exception e)
			{
				error = e.Message;
				TVT.AjouteDebug("updateModifsScheduleGroups error:" + error);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close();
					myConnection.Dispose();
				}
			}
			if (TVT.traceDuration == true)
			{
				int t2 = Environment.TickCount & Int32.MaxValue;
				int t = t2 - t1;
				TVT.AjouteDebug("updateModifsScheduleGroups: duration of SQL: "+t.ToString()+"ms");
			}
		}

		/// <summary>
		/// Touches only lastModified for row id and, for a non-zero idUser, writes a logs row whose
		/// Param1 is left unset.
		/// </summary>
		public void updateLastModifScheduleGroupsSQL(int id,int idUser)
		{
			SqlConnection myConnection = null;
			try
			{
				myConnection = new SqlConnection(myConnectionString);
				if (myConnection!=null)
				{
					myConnection.Open();
					String query;
					query  = "UPDATE ScheduleGroups SET lastModified=@lastModified";
					query += " WHERE ((ScheduleGroups.[compteur])="+id.ToString()+");";
					SqlCommand myCommand = new SqlCommand(query);
					myCommand.Connection = myConnection;
					myCommand.Parameters.Add("@lastModified",SqlDbType.DateTime).Value = DateTime.Now;
					TVT.AjouteDebug("updateLastModifScheduleGroupsSQL:"+query);
					myCommand.ExecuteNonQuery();
					myCommand.Dispose();

					if (idUser != 0)
					{
						logs mlog=new logs();
						mlog.dt=DateTime.Now;
						mlog.idElt=id;
						mlog.idUser=idUser;
						mlog.type=8;
						logsInsertSQL(myConnection,mlog);
					}
				}
			}
			catch (Exception e)
			{
				error = e.Message;
				TVT.AjouteDebug("updateLastModifScheduleGroupsSQL error:" + error);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close();
					myConnection.Dispose();
				}
			}
		}


		/// <summary>
		/// Deletes group id and its items on the caller's open connection, without opening, closing
		/// or catching anything, so any exception reaches ScheduleGroupsDeleteSQL.
		/// </summary>
		public void ScheduleGroupsDelete1SQL(ref SqlConnection myConnection,int id,int dirType)
		{
			//deletion of a group entry halt current deletion with no deletion effect
			if (id == 0) return;

			// Only with dirType 1 are child groups (rows whose level equals id, in any company)
			// removed; otherwise their rows stay in place after the parent is gone.
			if (dirType == 1)
			{
				List<int> ids=new List<int>();
				// read all folders having id as parent, to delete them first
				String query2 = "SELECT * FROM ScheduleGroups WHERE ((ScheduleGroups.level)=" + id.ToString() + ");";
				SqlCommand myCommand2 = new SqlCommand(query2);
				myCommand2.Connection = myConnection;
				SqlDataReader myReader2 = myCommand2.ExecuteReader();
				while (myReader2.Read())
				{
					int myval,dir;
					myval=0;
					dir=0;

					// A row whose compteur reads NULL or 0 is not added to the list, so it is
					// never visited.
					if (myReader2.IsDBNull(0) == false) myval = myReader2.GetInt32(0);
					if (myval!=0) ids.Add(myval);
					// Column 1 is the level column, the same one the reading methods map to level.
					if (myReader2.IsDBNull(1) == false) dir = myReader2.GetInt32(1);

					//abort the process if the root level would be deleted
					if (dir == 0)
					{
						// Level 0 is treated as the root; only this call returns, without deleting
						// its group or its children, and a caller higher in the recursion carries
						// on with its own deletes.
						TVT.AjouteDebug("!!!!!! ScheduleGroupsDelete: somebody wants to delete root level!!!");
						myReader2.Close();
						myReader2.Dispose();
						return;
					}
				}
				myReader2.Close();
				myReader2.Dispose();
				// Depth-first: every child subtree is deleted before this group, and each child is
				// handled with the same dirType given at the top, not its own stored dirType.
				for (int i=0;i<ids.Count;i++) ScheduleGroupsDelete1SQL(ref myConnection,ids[i],dirType);
			}
			// delete SEItem linked
			int myVal=-id;
			String query1 = "DELETE  FROM ScheduleElementItems WHERE ((SEID)=" + myVal.ToString() + ");";
			SqlCommand myCommand1 = new SqlCommand(query1);
			myCommand1.Connection = myConnection;
			myCommand1.ExecuteNonQuery();
			myCommand1.Dispose();
			// delete scheduleGroup
			String query = "DELETE  FROM ScheduleGroups WHERE (((ScheduleGroups.compteur)=" + id.ToString() + "));";
			SqlCommand myCommand = new SqlCommand(query);
			myCommand.Connection = myConnection;
			myCommand.ExecuteNonQuery();
			myCommand.Dispose();
		}

		//
		//desc: delete a scheduleGroup and al its subordinates
		//
		public void ScheduleGroupsDeleteSQL(int id,int dirType)
		{
			int t1 = Environment.TickCount & Int32.MaxValue;

			SqlConnection myConnection = null;
			try
			{
				myConnection = new SqlConnection(myConnectionString);
				if (myConnection!=null)
				{
					myConnection.Open();
					// The statements run without a transaction, so an exception partway leaves
					// every row deleted before it gone; the error is logged and nothing is
					// returned to the caller.
					ScheduleGroupsDelete1SQL(ref myConnection,id,dirType);
				}
			}
			catch (Exception e)
			{
				error = e.Message;
				TVT.AjouteDebug("ScheduleGroupsDelete: error=" + error);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close();
					myConnection.Dispose();
				}
			}
			if (TVT.traceDuration == true)
			{
				int t2 = Environment.TickCount & Int32.MaxValue;
				int t = t2 - t1;
				TVT.AjouteDebug("ScheduleGroupsDelete: duration of SQL: "+t.ToString()+"ms");
			}

		}

		//
		//desc: add a new empty group db side for later fill by client
		//
		public ScheduleGroups ScheduleGroupsAddSubLevelSQL(int company_ID, int master, int type, String name)
		{
			ScheduleGroups sg=null;
			SqlConnection myConnection = null;
			int t1 = Environment.TickCount & Int32.MaxValue;

			try
			{
				myConnection = new SqlConnection(myConnectionString);
				if (myConnection != null)
				{
					myConnection.Open();
					String query;
					// The new row gets level master, the given dirType and Duration 0;
					// lastModified is not written, unlike creeScheduleGroupSQL.
					query  = "INSERT INTO ScheduleGroups([name],[level],[company_ID],[dirType],[duration]) VALUES (";
					query += "@name,";
					query += "'"+master.ToString()+"',";
					query += "'"+company_ID.ToString()+"',";
					query += "'"+type.ToString()+"',";
					query += "'0');";
					// The debug line is written before a null name is replaced by an empty string,
					// so it can show an empty name.
					TVT.AjouteDebug("ScheduleGroupsAddSubLevel:"+master.ToString()+" name:"+name);
					if (name == null) name="";
					SqlCommand myCommand = new SqlCommand(query);
					myCommand.Parameters.Add("@name",SqlDbType.NVarChar,50).Value=name;
					myCommand.Connection = myConnection;
					myCommand.ExecuteNonQuery();
					query = "Select @@Identity";
					myCommand.CommandText = query;
					sg=new ScheduleGroups();
					sg.company_ID=company_ID;
					sg.dirType=type;
					// The name is stored in _name, while the reading methods assign name.
					sg._name=name;
					sg.level=master;
					// The returned group is null if the connection, insert or identity query
					// fails.
					sg.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
					myCommand.Dispose();
				}
			}
			catch (Exception e)
			{
				error = e.Message;
				TVT.AjouteDebug("ScheduleGroupsAddSubLevel: error=" + error);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close();
					myConnection.Dispose();
				}
			}
			if (TVT.traceDuration == true)
			{
				int t2 = Environment.TickCount & Int32.MaxValue;
				int t = t2 - t1;
				TVT.AjouteDebug("ScheduleGroupsAddSubLevel: duration of SQL: "+t.ToString()+"ms");
			}
			return sg;
		}

		//
		// CreeScheduleGroup: create a new group,read the returned id of this group created ,and return the new group coresponding scheduleGroup
		//
		public ScheduleGroups creeScheduleGroupSQL(string name,int level,int type,int company_ID)
		{
			 // Same insert as ScheduleGroupsAddSubLevelSQL plus a lastModified stamp; on failure
			 // the error is stored but not logged, and null is returned.
			 ScheduleGroups sg=null;
			 int t1 = Environment.TickCount & Int32.MaxValue;

			//
			//add it in DB
			//
			SqlConnection myConnection = null;

			try
			{
				myConnection = new SqlConnection(myConnectionString);
				if (myConnection != null)
				{
					myConnection.Open();
					String query;
					query  = "INSERT INTO ScheduleGroups([name],[level],[company_ID],[dirType],[lastModified],[duration]) VALUES (";
					query += "@name,";
					query += "'"+level.ToString()+"',";
					query += "'"+company_ID.ToString()+"',";
					query += "'"+type.ToString()+"',";
					query += "@lastModified,";
					query += "'0');";
					// The debug text carries the ScheduleGroupsAddSubLevel label although it comes
					// from this method.
					TVT.AjouteDebug("ScheduleGroupsAddSubLevel:"+level.ToString()+" name:"+name);
					if (name == null) name="";
					SqlCommand myCommand = new SqlCommand(query);
					myCommand.Parameters.Add("@name",SqlDbType.NVarChar,50).Value=name;
					myCommand.Parameters.Add("@lastModified",SqlDbType.DateTime).Value=DateTime.Now;
					myCommand.Connection = myConnection;
					myCommand.ExecuteNonQuery();
					query = "Select @@Identity";
					myCommand.CommandText = query;
					sg=new ScheduleGroups();
					sg.company_ID=company_ID;
					sg.dirType=type;
					sg._name=name;
					sg.level=level;
					sg.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
					myCommand.Dispose();
				}
			}
			catch (Exception e)
			{
				error = e.Message;
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close();
					myConnection.Dispose();
				}
			}

			if (TVT.traceDuration == true)
			{
				int t2 = Environment.TickCount & Int32.MaxValue;
				int t = t2 - t1;
				TVT.AjouteDebug("creeScheduleGroup: duration of SQL: "+t.ToString()+"ms");
			}
			return sg;
		}

		//
		//desc: add a new empty group db side for later fill by client (return compteur)
		//
		public int ScheduleGroupsCreateGroupSQL(ScheduleGroups sg)
		{
			// Returns the new compteur, or 0 when anything fails; the sg argument itself is not
			// given the new id.
			int id = 0;
			SqlConnection myConnection = null;
			int t1 = Environment.TickCount & Int32.MaxValue;

			try
			{
				// The fields are read inside the try, so a null sg ends in the catch and the
				// method returns 0.
				int company_ID=sg.company_ID;
				int level=sg.level;
				string name=sg.name;

				myConnection = new SqlConnection(myConnectionString);
				if (myConnection != null)
				{
					myConnection.Open();
					String query;
					//whe have to keep the element as a TRUE folder , so we set the parameter:type and dirType at 0
					query  = "INSERT INTO ScheduleGroups([name],[level],[company_ID],[dirType],[lastModified],[duration]) VALUES (";
					query += "@name,";
					query += "'"+level.ToString()+"',";
					query += "'"+company_ID.ToString()+"',";
					// dirType is always written as 0 here, whatever sg.dirType holds, and
					// sg.dirType, title and description are ignored.
					query += "'0',";
					query += "@lastModified,";
					query += "'0');";
					TVT.AjouteDebug("ScheduleGroupsAddSubLevel:"+level.ToString()+" name:"+name);
					if (name == null) name="";
					SqlCommand myCommand = new SqlCommand(query);
					myCommand.Parameters.Add("@name",SqlDbType.NVarChar,50).Value=name;
					myCommand.Parameters.Add("@lastModified",SqlDbType.DateTime).Value=DateTime.Now;
					myCommand.Connection = myConnection;
					myCommand.ExecuteNonQuery();
					query = "Select @@Identity";
					myCommand.CommandText = query;
					id = Convert.ToInt32(myCommand.ExecuteScalar());
					myCommand.Dispose();
				}
			}
			catch (Exception e)
			{
				error = e.Message;
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close();
					myConnection.Dispose();
				}
			}
			if (TVT.traceDuration == true)
			{
				int t2 = Environment.TickCount & Int32.MaxValue;
				int t = t2 - t1;
				TVT.AjouteDebug("ScheduleGroupsCreateGroup: duration of SQL: "+t.ToString()+"ms");
			}
			return id;
		}

		//
		//desc: list all ScheduleGroups used by Playlist set as parameter
		//
		public List<int> findScheduleLevelsUsedByPlaylists(String param)
		{
			// Stays null unless the third query returns at least one level, so callers get null,
			// never an empty list, when nothing is found or the queries fail.
			List<int> levels=null;
			SqlConnection myConnection = null;
			int t1 = Environment.TickCount & Int32.MaxValue;
			TVT.AjouteDebug("findScheduleLevelsUsedByPlaylists: param="+param);

			try
			{
				String s="";
				String ids="";
				if (param != null)
				{
					// Pieces that do not parse as integers are dropped: "3, x,7" gives the IN list
					// "3,7"; with no numeric piece the list is empty, the server rejects IN (),
					// and the catch leaves levels null.
					foreach (String p in param.Split(','))
					{
						int v;
						if (int.TryParse(p.Trim(), out v))
						{
							if (ids!="") ids+=",";
							ids+=v.ToString();
						}
					}
				}
				myConnection = new SqlConnection(myConnectionStringRead);
				if (myConnection != null)
				{
					myConnection.Open();
					String query,query2;
					// First step: the item ids give the distinct SEID values of the
					// ScheduleElementItems rows that reference them.
					query="SELECT DISTINCT ScheduleElementItems.SEID FROM ScheduleElementItems WHERE (ScheduleElementItems.MediaItemID IN ("+ids+"));";
					TVT.AjouteDebug("findScheduleLevelsUsedByPlaylists: myQuery1="+query);
					SqlCommand myCommand = new SqlCommand(query);
					myCommand.Connection = myConnection;
					SqlDataReader myReader = myCommand.ExecuteReader();
					while (myReader.Read())
					{
						// Read without a NULL check; a NULL SEID throws and ends the whole lookup
						// through the catch.
						int se = myReader.GetInt32(0);
						if (s!="")s+=",";
						s+=se.ToString();
					}
					TVT.AjouteDebug("findScheduleLevelsUsedByPlaylists: s="+s);
					myReader.Close();
					myReader.Dispose();
					if (s != "")
					{
						// Second step: those SEIDs are matched against ScheduleElements.CompteurSE
						// to collect their ScheduleID values.
						query="SELECT DISTINCT ScheduleElements.ScheduleID FROM ScheduleElements WHERE (ScheduleElements.CompteurSE IN ("+s+"));";
						TVT.AjouteDebug("findScheduleLevelsUsedByPlaylists: myQuery2="+query);
						myCommand = new SqlCommand(query);
						myCommand.Connection = myConnection;
						myReader = myCommand.ExecuteReader();
						s="";
						while (myReader.Read())
						{
							int se = myReader.GetInt32(0);
							if (s!="")s+=",";
							s+=se.ToString();
						}
						TVT.AjouteDebug("findScheduleLevelsUsedByPlaylists: s2="+s);
						myReader.Close();
						myReader.Dispose();
						if (s != "")
						{
							// Third step: the schedules found give their distinct SLevel values in
							// ascending order, which make up the result; s is rebuilt only for the
							// debug trace.
							query="SELECT DISTINCT Schedules.SLevel FROM Schedules WHERE (Schedules.CompteurS IN ("+s+")) ORDER BY Schedules.SLevel;";
							TVT.AjouteDebug("findScheduleLevelsUsedByPlaylists: myQuery3="+query);
							myCommand = new SqlCommand(query);
							myCommand.Connection = myConnection;
							myReader = myCommand.ExecuteReader();
							s="";
							while (myReader.Read())
							{
								int se = myReader.GetInt32(0);
								if (s!="")s+=",";
								s+=se.ToString();
								if (levels == null) levels = new List<int>();
								levels.Add(se);
							}
							myReader.Close();
							myReader.Dispose();
							TVT.AjouteDebug("findScheduleLevelsUsedByPlaylists: s3="+s);
						}
					}
				}
			}
			catch (Exception e)
			{
				error = e.Message;
				TVT.AjouteDebug("findScheduleLevelsUsedByPlaylists: error=" + error);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close();
					myConnection.Dispose();
				}
			}
			return levels;
		}

		//
		//desc: read all SEItem linked to a ScheduleGroup
		//	(a playlist in the editor)
		public List<SEItem> readAllSEItemOfScheduleGroupSQL(int compteur)
		{
			// Zero returns null at once, while a failed query returns an empty or partly filled
			// list.
			if (compteur == 0) return null;
			List <SEItem> list = new List<SEItem>();

			SqlConnection myConnection = null;
			int t1 = Environment.TickCount & Int32.MaxValue;

			try
			{
				myConnection = new SqlConnection(myConnectionStringRead);
				if (myConnection != null)
				{
					myConnection.Open();
					String query;
					// The negated compteur is the SEID under which a group's items are stored;
					// group 7 reads SEID -7, ordered by order1.
					int myd=-compteur;
					query = "SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE (((ScheduleElementItems.SEID)=" + myd.ToString() + ")) ORDER BY ScheduleElementItems.order1;";
					SqlCommand myCommand = new SqlCommand(query);
					myCommand.Connection = myConnection;
					SqlDataReader myReader = myCommand.ExecuteReader();
					while (myReader.Read())
					{
						// Each row is mapped by readSEItemSQL from the reader's current position.
						SEItem si = readSEItemSQL(myReader);
						list.Add(si);
					}
					myReader.Close();
					myReader.Dispose();
				}
			}
			catch (Exception e)
			{
				error = e.Message;
				TVT.AjouteDebug("readAllSEItemOfScheduleGroup: error=" + error);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close();
					myConnection.Dispose();
				}
			}
			if (TVT.traceDuration == true)
			{
				int t2 = Environment.TickCount & Int32.MaxValue;
				int t = t2 - t1;
				TVT.AjouteDebug("readAllSEItemOfScheduleGroup: duration of SQL: "+t.ToString()+"ms");
			}
			return list;
		}

		//
		//desc: test if a MediaItem is used, simple version : only test existence
		//
		public bool testeSiMediaItemUtiliseSQL(int compteur)
		{
			//empty id is never used
			if (compteur == 0) return false;
			List <SEItem> list = new List<SEItem>();

			SqlConnection myConnection = null;
			int t1 = Environment.TickCount & Int32.MaxValue;
			bool exit = false;

			try
			{
				myConnection = new SqlConnection(myConnectionStringRead);
				if (myConnection != null)
				{
					myConnection.Open();
					String query;
					int myd=compteur; 
					// Any ScheduleElementItems row referencing the MediaItem counts, whatever
					// group or element owns it.
					query = "SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE ((ScheduleElementItems.MediaItemID)=" + myd.ToString() + ");";
					SqlCommand myCommand = new SqlCommand(query);
					myCommand.Connection = myConnection;
					SqlDataReader myReader = myCommand.ExecuteReader();
					// One successful Read is enough to answer true; the remaining rows are not
					// read.
					if (myReader.Read())
					{
						exit = true;
					}
					myReader.Close();
					myReader.Dispose();
				}
			}
			catch (Exception e)
			{
				// If the query fails, this returns true, so the item is treated as used.
				exit = true;
				error = e.Message;
				TVT.AjouteDebug("readAllSEItemOfScheduleGroup: error=" + error);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close();
					myConnection.Dispose();
				}
			}
			if (TVT.traceDuration == true)
			{
				int t2 = Environment.TickCount & Int32.MaxValue;
				int t = t2 - t1;
				TVT.AjouteDebug("readAllSEItemOfScheduleGroup: duration of SQL: "+t.ToString()+"ms");
			}
			return exit;
		}

		public void saveScheduleGroupSQL(ScheduleGroups sg)
		{
			if (sg == null) return;

			SqlConnection myConnection = null;
			int t1 = Environment.TickCount & Int32.MaxValue;

			try
			{
				myConnection = new SqlConnection(myConnectionString);
				if (myConnection != null)
				{
					myConnection.Open();
				}
			}
			catch (Exception e)
			{
				error = e.Message;
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close();
					myConnection.Dispose();
				}
			}
			if (TVT.traceDuration == true)
			{
				int t2 = Environment.TickCount & Int32.MaxValue;
				int t = t2 - t1;
				TVT.AjouteDebug("saveScheduleGroup: duration of SQL: "+t.ToString()+"ms");
			}
		}
	} // classes end
} // name space end
