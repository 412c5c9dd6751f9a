/*
 * Keeps a local SQL Server Compact file and a SQL Server database usable by the program. It writes
 * a masterLevel value onto single rows, upgrades the Compact schema to a target revision, keeps
 * dated copies of the database file in a backups folder, probes for a server or a named database,
 * records a company login in a journal, and creates or loads a company's options row. Most methods
 * open their own connection from the shared myConnectionString field and always close and dispose
 * it in a finally block. Failures are passed to TVT.AjouteDebug and kept in the shared error field
 * rather than thrown. The parameterless upgrade opens a connection and hands it to the ref
 * overload, and backupDatabaseCE calls cleanBackupDatabase before it copies anything.
 */
using System;
using System.Collections.Generic;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Data;
using System.IO;
using Newtonsoft.Json;
using everyWhereDatabase;

namespace QuaviZo.sources 
{
	public partial class TVToolsLocalDatabase
	{

		/// <summary>
		/// Sets masterLevel on the ScheduleLevels row whose compteur matches, for example compteur
		/// 12 and level 3 give "UPDATE ScheduleLevels SET ScheduleLevels.[masterLevel]='3' WHERE
		/// ((ScheduleLevels.[compteur])=12);". Errors are logged and stored in error, never thrown.
		/// error is not cleared first, so a message from an earlier call survives a later success.
		/// The column is added by the upgrade step near the end of updateDatabaseDefinitionCE.
		/// </summary>
		public void updateSLLEltCE(int compteur, int level)
		{	
			SqlCeConnection myConnection=null;
		    try 
			{

				// The connection is built inside the try, so a bad connection string lands in the
				// catch and leaves myConnection null, which the finally block then skips.
				myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString);
				if (myConnection != null)
				{
					myConnection.Open();
					SqlCeCommand myCommand= new SqlCeCommand("UPDATE ScheduleLevels SET ScheduleLevels.[masterLevel]='"+level.ToString()+"' WHERE ((ScheduleLevels.[compteur])="+ compteur.ToString()+");");
					myCommand.Connection = myConnection;
					myCommand.ExecuteNonQuery();
					myCommand.Dispose();
				}
			}
			catch (System.Exception e)
			{
				if (e.Message != null) {TVT.AjouteDebug("updateSLLEltCE1 error:"+e.Message); } 
				this.error=e.Message;
			}
			finally
			{
				if (myConnection != null)
				{
					// Close runs only when Open succeeded, but Dispose runs in every case,
					// including when Open threw.
					if (myConnection.State == ConnectionState.Open) {	myConnection.Close();}
					myConnection.Dispose();
				}
			}

		}

		/// <summary>
		/// Same pattern as updateSLLEltCE but on MediaItems, whose masterLevel column is also added
		/// by the upgrade block. A compteur that matches no row updates nothing and reports no
		/// error.
		/// </summary>
		public void updateMILEltCE(int compteur, int level)
		{	
			SqlCeConnection myConnection=null;
		    try 
			{

				myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString);
				if (myConnection != null)
				{
					myConnection.Open();
					SqlCeCommand myCommand= new SqlCeCommand("UPDATE MediaItems SET MediaItems.[masterLevel]='"+level.ToString()+"' WHERE ((MediaItems.[compteur])="+ compteur.ToString()+");");
					myCommand.Connection = myConnection;
					myCommand.ExecuteNonQuery();
					myCommand.Dispose();
				}
			}
			catch (System.Exception e)
			{
				if (e.Message != null) {TVT.AjouteDebug("updateMILEltCE1 error:"+e.Message); } 
				this.error=e.Message;
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) {	myConnection.Close();}
					myConnection.Dispose();
				}
			}

		}


		/// <summary>
		/// Clears error, opens a connection and runs the upgrade on it. It returns null on success
		/// or the message of any exception that reaches it. The ref overload has no catch of its
		/// own, so this method is where a failing upgrade step is logged.
		/// </summary>
		public string updateDatabaseDefinitionCE()
		{	
			error=null;
			SqlCeConnection myConnection =null;

		    try 
			{
			    myConnection = new SqlCeConnection(myConnectionString);
				if ( myConnection != null)
				{
			    	myConnection.Open();
					updateDatabaseDefinitionCE(ref myConnection);
				}
			}
			catch (System.Exception e)
			{
				if (e.Message != null) {TVT.AjouteDebug("updateDatabaseDefinitionCE error:"+e.Message); } 
				this.error=e.Message;
			}
			finally
			{
				if (myConnection != null) 
				{
				    if (myConnection.State == System.Data.ConnectionState.Open) {myConnection.Close();}
					myConnection.Dispose();
				}
			}
			return(error);
		}



		/// <summary>
		/// The caller must pass an open connection. The method reads the first databaseVersion row
		/// and runs every upgrade step when the stored number is below rev or when the table has no
		/// row. Example: stored 100 &lt; 110 runs the block, while stored 110 skips it entirely.
		/// </summary>
		public void updateDatabaseDefinitionCE(ref SqlCeConnection myConnection)
		{
			// Execute an SQL SELECT to get DatabaseVersion

			SqlCeCommand myCommand = new SqlCeCommand("SELECT * FROM databaseVersion;");
			myCommand.Connection = myConnection;
			// rev is the target revision stamped at the end. Raising it is what makes existing
			// databases at the old number run the block again.
			int rev=110;
			int version=0;
			int bufVX=0;

			SqlCeDataReader myReader = myCommand.ExecuteReader();
			if (myReader.Read())
			{
				string s= myReader["version"].ToString();
				// The number is read by ordinal 1, not by the "version" name used on the line
				// above. A NULL leaves version at 0, which counts as outdated.
				if (myReader.IsDBNull(1) == false) {version=myReader.GetInt32(1);}
				if (version < rev)
				{
					// bufVX here is only a local flag meaning "run the upgrade block", unrelated
					// to the options arrays of the same name.
					bufVX=1;	
				}
			}
			else
			{

				// The first row holds 0 until the steps below have run.
				SqlCeCommand myCommand1= new SqlCeCommand("INSERT INTO databaseVersion([version]) VALUES ("
				+"'0');");
				myCommand1.Connection = myConnection;
				myCommand1.ExecuteNonQuery();
				myCommand1.Dispose();
				// An empty version table gets a row first, so the UPDATE at the end of the block
				// has a row to write into.
				bufVX=1;	
			}

			// The version is only written after the last step, so a rerun after an interrupted
			// upgrade repeats every step from the top. Any step added here has to cope with a
			// table or column that already exists.
			if (bufVX == 1)
			{
			    // Clears bufMemo1 in every mainOptions row, since there is no WHERE clause. The ?
			    // placeholder is filled by position from the single parameter added next.
			    SqlCeCommand myCommand3= new SqlCeCommand("UPDATE mainOptions SET mainOptions.[bufMemo1]=?;");
				myCommand3.Parameters.Add("@bufMemo1", SqlDbType.NVarChar, 255).Value = ""; 
				myCommand3.Connection = myConnection;
				myCommand3.ExecuteNonQuery();
				myCommand3.Dispose();

				// Same reset for every row of usersOptions.
				SqlCeCommand myCommand31= new SqlCeCommand("UPDATE usersOptions SET usersOptions.[bufMemo1]=?;");
				myCommand31.Parameters.Add("@bufMemo1", SqlDbType.NVarChar, 255).Value = ""; 
				myCommand31.Connection = myConnection;
				myCommand31.ExecuteNonQuery();
				myCommand31.Dispose();

				// createFieldCE receives table, column and SQL type text, and createTableCE
				// receives table and "compteur". Each table is created before the fields added to
				// it.
				createFieldCE(ref myConnection,"users","flag","INT");
				// userProfiles must exist before its two fields are added on the next lines.
				createTableCE(ref myConnection,"userProfiles","compteur");
				createFieldCE(ref myConnection,"userProfiles","profile","NVARCHAR(255)");
				createFieldCE(ref myConnection,"userProfiles","profileName","NVARCHAR(255)");
				createTableCE(ref myConnection,"Serveurs","compteur");
				createFieldCE(ref myConnection,"Serveurs","Company","NVARCHAR(255)");
				createFieldCE(ref myConnection,"Serveurs","key1","NVARCHAR(255)");
				createFieldCE(ref myConnection,"Serveurs","key2","NVARCHAR(255)");
				createFieldCE(ref myConnection,"Serveurs","URL","NVARCHAR(255)");
				// This column name contains a space and is passed as it stands.
				createFieldCE(ref myConnection,"Serveurs","Last Connexion","NVARCHAR(255)");
				createFieldCE(ref myConnection,"Serveurs","Problem","INT");
				createFieldCE(ref myConnection,"Companies","key1","INT");
				createFieldCE(ref myConnection,"users","startingLevelTemplates1","NVARCHAR(255)");
				createFieldCE(ref myConnection,"users","Admin","INT");
				createFieldCE(ref myConnection,"users","referencedUser","INT");
				createFieldCE(ref myConnection,"users","startingLevelDatabase","INT");
				createFieldCE(ref myConnection,"users","startingLevelTemplates1b","INT");
				createTableCE(ref myConnection,"Applications","compteur");
				createFieldCE(ref myConnection,"Applications","company_ID","INT");
				createFieldCE(ref myConnection,"Applications","name","NVARCHAR(255)");
				createFieldCE(ref myConnection,"Applications","Bdds","NVARCHAR(255)");
				createFieldCE(ref myConnection,"Applications","Level","INT");
				createFieldCE(ref myConnection,"Applications","Param1","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"Applications","Param2","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"Applications","Param3","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"Applications","Param4","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"Applications","Param5","NVARCHAR(4000)");
			
				createFieldCE(ref myConnection,"Applications","dirType","INT");
				// ApplicationItems gets the same dashboard/type1/mid/order1 layout that
				// MMessageItems receives below, plus the five Param text columns.
				createTableCE(ref myConnection,"ApplicationItems","compteur");
				createFieldCE(ref myConnection,"ApplicationItems","dashboard","INT");
				createFieldCE(ref myConnection,"ApplicationItems","type1","INT");
				createFieldCE(ref myConnection,"ApplicationItems","mid","INT");
				createFieldCE(ref myConnection,"ApplicationItems","order1","INT");
				createFieldCE(ref myConnection,"ApplicationItems","name","NVARCHAR(255)");
				createFieldCE(ref myConnection,"ApplicationItems","Param1","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"ApplicationItems","Param2","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"ApplicationItems","Param3","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"ApplicationItems","Param4","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"ApplicationItems","Param5","NVARCHAR(4000)");

				createTableCE(ref myConnection,"MMessages","compteur");
				createFieldCE(ref myConnection,"MMessages","company_ID","INT");
				createFieldCE(ref myConnection,"MMessages","name","NVARCHAR(255)");
				createFieldCE(ref myConnection,"MMessages","Bdds","NVARCHAR(255)");
				createFieldCE(ref myConnection,"MMessages","Level","INT");
				createFieldCE(ref myConnection,"MMessages","Param1","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"MMessages","Param2","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"MMessages","Param3","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"MMessages","Param4","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"MMessages","Param5","NVARCHAR(4000)");
			
				createFieldCE(ref myConnection,"MMessages","dirType","INT");
				createTableCE(ref myConnection,"MMessageItems","compteur");
				createFieldCE(ref myConnection,"MMessageItems","dashboard","INT");
				createFieldCE(ref myConnection,"MMessageItems","type1","INT");
				createFieldCE(ref myConnection,"MMessageItems","mid","INT");
				createFieldCE(ref myConnection,"MMessageItems","order1","INT");
				createFieldCE(ref myConnection,"MMessageItems","name","NVARCHAR(255)");
				createFieldCE(ref myConnection,"MMessageItems","Param1","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"MMessageItems","Param2","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"MMessageItems","Param3","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"MMessageItems","Param4","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"MMessageItems","Param5","NVARCHAR(4000)");
				// dt is the only DATETIME column among the MMessageItems additions.
				createFieldCE(ref myConnection,"MMessageItems","dt","DATETIME");

				createFieldCE(ref myConnection,"users","dashboardNum","INT");
				createTableCE(ref myConnection,"Languages","compteur");
				createFieldCE(ref myConnection,"Languages","name","NVARCHAR(255)");
				createFieldCE(ref myConnection,"Languages","extension","NVARCHAR(255)");
				createFieldCE(ref myConnection,"Languages","Default","INT");
				createFieldCE(ref myConnection,"Languages","filename","NVARCHAR(255)");
				createFieldCE(ref myConnection,"Languages","order1","INT");

				createFieldCE(ref myConnection,"users","startingLevelDashboard","INT");
				createFieldCE(ref myConnection,"users","startingLevelCommands","INT");
				createFieldCE(ref myConnection,"users","startingLevelMD","INT");

				// scheduledJobs gets date columns for begin, end, job and last run, plus recurType
				// and recurInterval integers.
				createTableCE(ref myConnection,"scheduledJobs","compteur");
				createFieldCE(ref myConnection,"scheduledJobs","company_ID","INT");
				createFieldCE(ref myConnection,"scheduledJobs","level","INT");
				createFieldCE(ref myConnection,"scheduledJobs","name","NVARCHAR(255)");
				createFieldCE(ref myConnection,"scheduledJobs","type","INT");
				createFieldCE(ref myConnection,"scheduledJobs","recurType","INT");
				createFieldCE(ref myConnection,"scheduledJobs","recurInterval","INT");
				createFieldCE(ref myConnection,"scheduledJobs","beginDate","DATETIME");
				createFieldCE(ref myConnection,"scheduledJobs","endDate","DATETIME");
				createFieldCE(ref myConnection,"scheduledJobs","jobDate","DATETIME");
				createFieldCE(ref myConnection,"scheduledJobs","lastExecuted","DATETIME");
				createFieldCE(ref myConnection,"scheduledJobs","Param1","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"scheduledJobs","Param2","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"scheduledJobs","Param3","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"scheduledJobs","Param4","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"scheduledJobs","Param5","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"MediaItems","encoded","INT");
				createFieldCE(ref myConnection,"jobs","user","NVARCHAR(255)");
				createFieldCE(ref myConnection,"users","startingLevelMessage","INT");
				createFieldCE(ref myConnection,"users","param1","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"users","param2","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"users","param3","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"users","param4","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"users","param5","NVARCHAR(4000)");
				createTableCE(ref myConnection,"Licences","compteur");
				createFieldCE(ref myConnection,"Licences","Level","INT");
				createFieldCE(ref myConnection,"Licences","name","NVARCHAR(255)");
				createFieldCE(ref myConnection,"Licences","Param1","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"Licences","Param2","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"Licences","Param3","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"ScheduleLevels","ParamSL1","NVARCHAR(4000)");

				// bookingElt is created before Site, whose bookingElt INT column refers to it by
				// name, and Site comes before Room with its site column.
				createTableCE(ref myConnection,"bookingElt","compteur");
				createFieldCE(ref myConnection,"bookingElt","company_ID","INT");
				createFieldCE(ref myConnection,"bookingElt","filename","NVARCHAR(255)");
				createFieldCE(ref myConnection,"bookingElt","mode","INT");
				createFieldCE(ref myConnection,"bookingElt","mode1","INT");
				createFieldCE(ref myConnection,"bookingElt","Description","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"bookingElt","nbreJours","INT");
				createFieldCE(ref myConnection,"bookingElt","nbreJours1","INT");
				createFieldCE(ref myConnection,"bookingElt","url","NVARCHAR(255)");
				createFieldCE(ref myConnection,"bookingElt","user","NVARCHAR(255)");
				createFieldCE(ref myConnection,"bookingElt","password","NVARCHAR(255)");
				createFieldCE(ref myConnection,"bookingElt","logoID","INT");
				createFieldCE(ref myConnection,"bookingElt","logo","NVARCHAR(255)");
				createFieldCE(ref myConnection,"bookingElt","calendarNum","INT");
				createFieldCE(ref myConnection,"bookingElt","TVTKeyID","NVARCHAR(255)");
				createFieldCE(ref myConnection,"bookingElt","TVTKeyRoomListG","NVARCHAR(255)");
				createFieldCE(ref myConnection,"bookingElt","Flags1","INT");
				createFieldCE(ref myConnection,"bookingElt","Flags2","INT");
				createFieldCE(ref myConnection,"bookingElt","Param1","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"bookingElt","Param2","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"bookingElt","Param3","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"bookingElt","Param4","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"bookingElt","Param5","NVARCHAR(4000)");
			
				createTableCE(ref myConnection,"Site","compteur");
				createFieldCE(ref myConnection,"Site","bookingElt","INT");
				createFieldCE(ref myConnection,"Site","name","NVARCHAR(255)");
				createFieldCE(ref myConnection,"Site","Description","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"Site","Flags1","INT");
				createFieldCE(ref myConnection,"Site","Flags2","INT");
				createFieldCE(ref myConnection,"Site","Param1","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"Site","Param2","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"Site","Param3","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"Site","Param4","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"Site","Param5","NVARCHAR(4000)");

				createTableCE(ref myConnection,"Room","compteur");
				createFieldCE(ref myConnection,"Room","site","INT");
				createFieldCE(ref myConnection,"Room","name","NVARCHAR(255)");
				createFieldCE(ref myConnection,"Room","Description","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"Room","calendarName","NVARCHAR(255)");
				createFieldCE(ref myConnection,"Room","calendarID","NVARCHAR(255)");
				createFieldCE(ref myConnection,"Room","user","NVARCHAR(255)");
				createFieldCE(ref myConnection,"Room","password","NVARCHAR(255)");
				createFieldCE(ref myConnection,"Room","type","INT");
				createFieldCE(ref myConnection,"Room","capacity","INT");
				createFieldCE(ref myConnection,"Room","Flags1","INT");
				createFieldCE(ref myConnection,"Room","Flags2","INT");
				createFieldCE(ref myConnection,"Room","logoID","INT");
				createFieldCE(ref myConnection,"Room","logo","NVARCHAR(255)");
				createFieldCE(ref myConnection,"Room","mid","INT");
				createFieldCE(ref myConnection,"Room","order","INT");
				createFieldCE(ref myConnection,"Room","Param1","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"Room","Param2","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"Room","Param3","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"Room","Param4","NVARCHAR(4000)");
				createFieldCE(ref myConnection,"Room","Param5","NVARCHAR(4000)");

				// Needed by updateMILEltCE, which fails on a database where this column is
				// missing.
				createFieldCE(ref myConnection,"MediaItems","masterLevel","INT");
			
				createFieldCE(ref myConnection,"users","headLevelDesigns","INT");
				createFieldCE(ref myConnection,"users","headLevelVideos","INT");
				createFieldCE(ref myConnection,"users","headLevelTemplates","INT");
				createFieldCE(ref myConnection,"users","headLevelDatabase","INT");
				createFieldCE(ref myConnection,"users","headLevelTemplates1b","INT");
				createFieldCE(ref myConnection,"users","headLevel","INT");
				// Needed by updateSLLEltCE in the same way.
				createFieldCE(ref myConnection,"ScheduleLevels","masterLevel","INT");
				createFieldCE(ref myConnection,"users","bookingConfigurationNum","INT");
				// The version is written last, so a step that throws leaves it for the next call.
				SqlCeCommand myCommand1= new SqlCeCommand("UPDATE databaseVersion SET databaseVersion.[version]="+rev.ToString()+";");
				// The UPDATE has no WHERE clause, so every databaseVersion row receives rev.
				myCommand1.Connection = myConnection;
				myCommand1.ExecuteNonQuery();
				myCommand1.Dispose();

			}
		}

				/// <summary>
				/// Looks for dated backups from 3 to 30 days ago and, when more than one exists,
				/// deletes all but the oldest one found. Files are listed newest first. Example:
				/// copies from 3, 10 and 20 days ago give the list [3, 10, 20], so the 3- and
				/// 10-day copies are deleted and the 20-day copy stays. Copies from today,
				/// yesterday and two days ago are never looked at.
				/// </summary>
				public void cleanBackupDatabaseCE(string databasePath, string databaseName)
				{	
					try
					{
						List<string> fileNames = new List<string>();
						string count;
						string doubledFileName;

						DateTime currentTime=DateTime.Now;
			
						// A name without a "." gives -1 here, so the Substring below throws and
						// the catch only logs it. Backup names use TVT.extDB, not the database's
						// own extension.
						int BDExtensionPos = databaseName.LastIndexOf("."); // trouve position souhaitee du "." 
						string extension = databaseName.Substring(BDExtensionPos+1);
						string databaseName1 = databaseName.Substring(0,BDExtensionPos);

						// The scan starts from a 2-day offset, and each pass subtracts one more
						// day before building the name, so the first date checked is 3 days back.
						TimeSpan oneDay = new TimeSpan(2,0,0,0,0);
						currentTime = currentTime.Subtract(oneDay);
						for (int i = 0; i < 28; i++) 
						{
							oneDay = new TimeSpan(1,0,0,0,0);
							currentTime = currentTime.Subtract(oneDay);
							count = databaseName1 + "-"+ currentTime.ToString("yyyy-MM-dd") + "."+TVT.extDB;
							doubledFileName=databasePath + @"\backups\" + count;
							if (TVT.isFileExist(doubledFileName)) 
							{	
								fileNames.Add(doubledFileName);
							}
						}
						// A single found backup is kept, and nothing is deleted until at least two
						// exist. A File.Delete that throws stops the remaining deletions.
						if (fileNames.Count > 1)
						{
							for (int i = 0; i < fileNames.Count-1; i++)
							{
								File.Delete(fileNames[i]);
							}
						}
					}
					catch	(System.Exception e) { TVT.AjouteDebug("backupDatabase error:"+ e.Message); } 
				}
		
				/// <summary>
				/// Prunes old backups first, then copies databasePath\databaseName to
				/// databasePath\backups\&lt;base&gt;-yyyy-MM-dd.&lt;TVT.extDB&gt;, taking
				/// &lt;base&gt; from the name before its last ".". Example: "data.db" gives base
				/// "data". Only the first call on a given day copies, and later calls that day find
				/// the file and do nothing.
				/// </summary>
				public void backupDatabaseCE(string databasePath, string databaseName)
				{	
					// This call sits outside the try, so an exception from it leaves this method
					// before any copy is made.
					cleanBackupDatabase(databasePath, databaseName);
					try
					{
						string count;
						string doubledFilePath;
						string mySourcePath;

						DateTime currentTime=DateTime.Now;
						int BDExtensionPos = databaseName.LastIndexOf("."); // trouve position souhaitee du "." 
						string extension = databaseName.Substring(BDExtensionPos+1);
						string databaseName1 = databaseName.Substring(0,BDExtensionPos);

						count = databaseName1 + "-"+ currentTime.ToString("yyyy-MM-dd") + "."+TVT.extDB;
						doubledFilePath=databasePath + @"\backups\" + count;
						mySourcePath=databasePath + @"\" + databaseName;
						if (!TVT.isFileExist(doubledFilePath))
						{	
							// The backups directory is created before File.Copy, which fails when
							// the target folder is missing.
							TVT.creeTousDirectory(doubledFilePath);
							File.Copy(mySourcePath, doubledFilePath, true);
						}
					}
					catch	(System.Exception e) { TVT.AjouteDebug("backupDatabase error:"+ e.Message); } 
				}
		
				/// <summary>
				/// Asks the server for db_id(name). That returns NULL when no database has that
				/// name, which arrives as DBNull.Value and gives false. error collects the markers
				/// P1 to P4 to show how far the call got. Example: a failed Open leaves
				/// "P1\r\nP2\r\nP3\r\n" and returns false. A null name is sent as an empty string.
				/// </summary>
				public static bool CheckDatabaseExists(string connectionString, string databaseName, ref string error)
				{
					error =  "P1\r\n";
					try
					{
						using (SqlConnection sqlConnection = new SqlConnection(connectionString))
						{
							error = error + "P2\r\n";
							using (SqlCommand sqlCmd = new SqlCommand("SELECT db_id(@databaseName)", sqlConnection))
							{
								sqlCmd.Parameters.AddWithValue("@databaseName", databaseName ?? "");
								error = error + "P3\r\n";
								sqlConnection.Open();
								error = error + "P4\r\n";
								return (sqlCmd.ExecuteScalar() != DBNull.Value);
							}
						}
					}
					catch
					{ }
					return 	false;
				}
			
				/// <summary>
				/// Returns true when SqlDataSourceEnumerator lists at least one SQL Server instance
				/// visible from this machine. An exception during enumeration gives false.
				/// </summary>
				public static bool CheckServerExists(string connectionString)
				{
					bool mode = false;
					try
					{
						if (SqlDataSourceEnumerator.Instance.GetDataSources().Rows.Count > 0)
							mode = true;
					}
					catch(Exception)
					{ }
					return(mode);
				}
		public string repairDatabaseSQL (bool mode)
		{
		return("repairDatabaseSQL: Database is OK");
		}

			/// <summary>
			/// Looks up a company by name and password using parameters. On a match, prot comes
			/// from key1, codeServer from key, and the returned text from companyID. Any value
			/// other than "0" also writes a Journal row for user at the current time and puts that
			/// row's identity into BDDID. With no match or an early error it returns "0", and
			/// codeServer keeps the caller's value.
			/// </summary>
			public string ConnectSQL(string myPassword, string myCompany, ref int BDDID, string user, ref string codeServer, ref int prot, bool force)
				{
					error=null;
					prot=0;
					string ok="0";
					BDDID=0;
					SqlConnection myConnection=null;
					// Masking the sign bit keeps the tick count non-negative, so the difference
					// taken later is a plain elapsed time in milliseconds.
					int myTickCount = Environment.TickCount & Int32.MaxValue;
					try 
					{
						myConnection = new SqlConnection(myConnectionString);
						if (myConnection != null)
						{
							myConnection.Open();
							SqlCommand myCommand = new SqlCommand("SELECT * FROM Companies WHERE ((Name=@company) AND (password=@password));");
							myCommand.Parameters.AddWithValue("@company", myCompany ?? "");
							myCommand.Parameters.AddWithValue("@password", myPassword ?? "");
							myCommand.Connection = myConnection;
							SqlDataReader myReader = myCommand.ExecuteReader();
							if (myReader.Read())
							{
								ok=myReader["key1"].ToString();
								// If key1 cannot be parsed, prot stays at the 0 set above.
								try {prot=myIntParse(ok);} catch {}
								ok=myReader["companyID"].ToString();
								codeServer=myReader["key"].ToString();
								if (codeServer == null) {codeServer="";}
					 		}
							// The reader must be closed before the same SqlConnection runs the
							// INSERT below, because only one open reader per connection is allowed
							// here.
							myReader.Close();
							myReader.Dispose();
							if (ok != "0")
							{
								myCommand=new SqlCommand("INSERT INTO Journal([user],[connexionDate])"+
								" VALUES ("
								+"@user,"
								+"@maDate);");
								if (user == null) 
								{
									myCommand.Parameters.Add("@user", SqlDbType.NVarChar, 255).Value = "";
								}
								else
								{
									myCommand.Parameters.Add("@user", SqlDbType.NVarChar, 255).Value = user;
								}
								myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value =DateTime.Now; 
								myCommand.Connection = myConnection;
								myCommand.ExecuteNonQuery();
								// @@Identity returns the last identity value generated in this
								// session, which is the Journal row just inserted. Convert.ToInt32
								// turns the numeric result into BDDID.
								string sCommand = "Select @@Identity";
								myCommand.CommandText = sCommand;

								BDDID = Convert.ToInt32(myCommand.ExecuteScalar());
								myCommand.Dispose();
							}
						}
					}
					catch (System.Exception e)
					{
						if (e.Message != null) {TVT.AjouteDebug("Connect SQL error:"+e.Message); } 
						this.error=e.Message;
					}
					finally
					{
						if (myConnection != null)
						{
							if (myConnection.State == ConnectionState.Open) {myConnection.Close();}
							myConnection.Dispose();
						}
					}
					// The duration is logged even when the call failed, because it is measured
					// after the finally block.
					if (TVT.traceDuration)
					{
						int duration = (Environment.TickCount & Int32.MaxValue) - myTickCount;
						TVT.AjouteDebug("Connect: duration of SQL: " + duration.ToString() + "ms");
					}
					return(ok);
				}

				/// <summary>
				/// SQL Server counterpart of updateDatabaseDefinitionCE(). It opens a connection
				/// and runs the upgrade overload with mode false, then returns null on success or
				/// the exception message.
				/// </summary>
				public string updateDatabaseDefinitionSQL()
				{	
					error=null;
					bool mode=false;
					SqlConnection myConnection=null;
					int myTickCount = Environment.TickCount & Int32.MaxValue;
					try 
					{
						myConnection = new SqlConnection(myConnectionString);
						if (myConnection != null)
						{
							myConnection.Open();
							updateDatabaseDefinitionSQL(ref myConnection,mode);
						}
					}
					catch (System.Exception e)
					{
						if (e.Message != null) {TVT.AjouteDebug("Connect SQL error:"+e.Message); } 
						this.error=e.Message;
					}
					finally
					{
						if (myConnection != null)
						{
							if (myConnection.State == ConnectionState.Open) {myConnection.Close();}
							myConnection.Dispose();
						}
					}
					if (TVT.traceDuration)
					{
						int duration = (Environment.TickCount & Int32.MaxValue) - myTickCount;
						TVT.AjouteDebug("Connect: duration of SQL: " + duration.ToString() + "ms");
					}
					return(error);
				}

				/// <summary>
				/// Inserts a mainOptions row for company_ID, then fills it. With a nonzero
				/// masterCompany_ID the master's options are loaded and saved under company_ID;
				/// with 0, a new TVTOptionsEVW is saved instead. The row is then reloaded and
				/// returned. These later steps run even when the INSERT failed, whose message is
				/// left in error.
				/// </summary>
				public TVTOptionsEVW CreateOptionsSQL(int company_ID,int masterCompany_ID)
				{	
					SqlConnection myConnection=null;
					int myTickCount = Environment.TickCount & Int32.MaxValue;
					TVTOptionsEVW Options = null;

					try 
					{
						myConnection = new SqlConnection(myConnectionString);
						if (myConnection != null)
						{
							myConnection.Open();
							SqlCommand myCommand= new SqlCommand("INSERT INTO mainOptions([company_ID])"+ 
							" VALUES ("
							+"'"+company_ID.ToString()
							+"');");
							myCommand.Connection = myConnection;
							myCommand.ExecuteNonQuery();
							myCommand.Dispose();
						}
					}
					catch (System.Exception e)
					{
						error=e.Message;
						TVT.AjouteDebug("CreateOptionsCE error="+error.ToString());
					}
					finally
					{
						if (myConnection != null)
						{
							if (myConnection.State == ConnectionState.Open) {myConnection.Close();}
							myConnection.Dispose();
						}
					}
					if (TVT.traceDuration)
					{
						int duration = (Environment.TickCount & Int32.MaxValue) - myTickCount;
						TVT.AjouteDebug("CreateOptions: duration of SQL: " + duration.ToString() + "ms");
					}

					if (masterCompany_ID!=0)
					{Options=chargeOptions(masterCompany_ID,false);
						sauveOptions(Options,company_ID);}
					else
					{Options=new TVTOptionsEVW();
						sauveOptions(Options,company_ID);}
					Options=chargeOptions(company_ID,false);
					return(Options);

				}	

				/// <summary>
				/// Loads the mainOptions row for company_ID through myConnectionStringRead, first
				/// running the schema upgrade with mode true when special is set. It returns null
				/// when no row matches or when the query fails before a row is read.
				/// </summary>
				public TVTOptionsEVW chargeOptionsSQL(int company_ID, bool special)
				{

					TVTOptionsEVW Options = null;
					error=null;
					SqlConnection myConnection=null;
					int myTickCount = Environment.TickCount & Int32.MaxValue;
					try 
					{
						myConnection = new SqlConnection(myConnectionStringRead);
						if (myConnection != null)
						{
							myConnection.Open();
							if (special) {updateDatabaseDefinitionSQL(ref myConnection,true);}
							SqlCommand myCommand = new SqlCommand("SELECT * FROM mainOptions WHERE ((mainOptions.company_ID)="+company_ID.ToString()+");");
							myCommand.Connection = myConnection;
							// CloseConnection makes closing the reader close the connection too,
							// so the finally block usually finds it closed and only disposes it.
							SqlDataReader myReader = myCommand.ExecuteReader(CommandBehavior.CloseConnection);

							if (myReader.Read())
							{
								Options=new TVTOptionsEVW();
								// A SQL NULL comes back as DBNull.Value, which passes this test
								// and turns into an empty string.
								if (myReader["tvtoolsLocalDir"] != null) {Options.tvtoolsLocalDir=myReader["tvtoolsLocalDir"].ToString();} 
								else {Options.tvtoolsLocalDir=null;}
								int i=0;
								// Column names are built from the 1-based position, so i = 0 reads
								// bufSX1 and bufVX1. A missing column throws into the outer catch,
								// which leaves Options partly filled and still returns it with
								// error set.
								for (i=0; i < Options.optionsNumber; i++)
								{
									string s="bufSX"+ (i + 1).ToString();
									if (myReader[s] != null) {Options.bufSX[i]=myReader[s].ToString();} 
									else {Options.bufSX[i]=null;}

									s="bufVX"+(i + 1).ToString();
									if (myReader[s] != null)
									{
										string s1=myReader[s].ToString();
										Options.bufVX[i]= myIntParse(s1);
									}
									else
									{
										Options.bufVX[i]=0;
									}
						
								}
								// Index 11 is column bufSX12 and index 10 is bufSX11. When the
								// first is empty it is derived from the second, for example
								// "D:\media" becomes "D:\media/videos".
								if (Options.bufSX[11] == null || Options.bufSX[11] == "") {if (Options.bufSX[10] !=null && Options.bufSX[10] !="") {Options.bufSX[11] = Options.bufSX[10]+"/videos";}}
								// This inner catch lets the load succeed when the memo columns are
								// missing, leaving both memo values as the constructor set them.
								try
								{
									string s="bufMemo1";
									if (myReader[s] != null) {Options.bufMemo1=myReader[s].ToString();} 
									else {Options.bufMemo1=null;}
									s="bufMemo2";
									if (myReader[s] != null) {Options.bufMemo2=myReader[s].ToString();} 
									else {Options.bufMemo2=null;}
								}
								catch {}
								ok = 1;
						 	}
							myReader.Close();
							myReader.Dispose();
						}
					}
					catch (System.Exception e)
					{
						error=e.Message;
						TVT.AjouteDebug("chargeOptionsCE error="+error.ToString());
					}
					finally
					{
						if (myConnection != null)
						{
							if (myConnection.State == ConnectionState.Open) {myConnection.Close();}
							myConnection.Dispose();
						}
					}
					if (TVT.traceDuration)
					{
						int duration = (Environment.TickCount & Int32.MaxValue) - myTickCount;
						TVT.AjouteDebug("chargeOptions: duration of SQL: " + duration.ToString() + "ms");
					}
					return(Options);
				}
	}
}
