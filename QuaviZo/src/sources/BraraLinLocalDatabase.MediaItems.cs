/*
 * Reads and writes MediaItems rows, and also logs rows and a ScheduleGroups lookup, on SQL Server
 * through System.Data.SqlClient. Every method opens its own connection, runs its commands with
 * bound parameters, and closes and disposes the connection in a finally block; the log writers
 * pass that open connection to logsInsertSQL. Queries use myConnectionStringRead, or a
 * caller-supplied alternative, while updates, inserts and deletes use myConnectionString. Each
 * MediaItems row is mapped by the getMediaItemSQL(ref reader) overload. Exceptions never
 * propagate: the message goes to the shared error field and AjouteDebugSQL, and lookups return
 * whatever they had built so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
namespace QuaviZo.sources
{
public partial class TVToolsLocalDatabase
    {
		/// <summary>
		/// Searches MediaItems of one type and picks the parent filter from subDir. A subDir of 1
		/// matches any level listed in subDirs or listSubDirs, 2 matches every directory row
		/// regardless of level, and any other value matches level exactly. A non-empty name adds a
		/// full-text prefix search over name, title and nameForSearch, and a createDateMode other
		/// than ModeNormal adds a creation-date window. Results are sorted by name and appended to
		/// res when the caller passes a list. Archived rows are dropped unless includeArchived is
		/// set. If nothing qualifies and res was null, the method returns null, and it also returns
		/// null on error.
		/// </summary>
		public List<MediaItems> chercheMediaItemFromTextSQL(string name, int type, int level, int subDir, 
                                                            string listSubDirs, List<int> subDirs,int createDateMode,List<MediaItems> res=null, bool includeArchived=false)
        {
			System.Data.SqlClient.SqlConnection conn = null;
			try
			{
				conn = new System.Data.SqlClient.SqlConnection(myConnectionStringRead);
				if (conn != null)
				{
					conn.Open();
                    string sqlQuery = "";
                    string sqlQueryDate = "";
                    string sqlQueryName = "";
                    if (createDateMode != (int)CreateDateModeEnumere.ModeNormal)
                    {
                        // The window is inclusive at both ends (>= and <=), so a row created
                        // exactly at the upper bound, the following midnight, also matches.
                        sqlQueryDate = " AND ((MediaItems.created)>=@maDate) AND ((MediaItems.created)<=@maDate1)";
                    }
                    if (!string.IsNullOrEmpty(name))
                    {
                        // CONTAINS needs a SQL Server full-text index covering these three
                        // columns; the term itself is bound below as a quoted prefix pattern.
                        sqlQueryName = " AND Contains((name, title,nameForSearch),@searchName)";
                    }
                    switch (subDir)
                    {
                        default:
                            // Only this default branch uses @level, which is why the parameter
                            // block below adds @level for every subDir except 1 and 2.
                            sqlQuery = "SELECT * FROM MediaItems WHERE (((MediaItems.level)=@level) AND ((MediaItems.type)=@type) " + sqlQueryName + sqlQueryDate + ") ORDER BY MediaItems.name;";
                            break;
                        case 1:
                            // STRING_SPLIT turns the comma-separated @listSubDirs string into
                            // rows, and each row is cast to INT. For example, "12,15,40" matches
                            // levels 12, 15 and 40. A non-numeric piece makes the cast fail, so
                            // the whole query throws into the catch.
                            sqlQuery = "SELECT * FROM MediaItems WHERE (((MediaItems.level) IN (SELECT CAST(value AS INT) FROM STRING_SPLIT(@listSubDirs, ','))) AND ((MediaItems.type)=@type) " + sqlQueryName + sqlQueryDate + ") ORDER BY MediaItems.name;";
                            break;
                        case 2:
                            // The Directory enum value is concatenated as an integer literal
                            // rather than bound. This branch sets no level condition, so
                            // directories at any depth match.
                            sqlQuery = "SELECT * FROM MediaItems WHERE ((MediaItems.dirType="+ (int)MediaItemsDirType.Directory + ") AND ((MediaItems.type)=@type) " + sqlQueryName + sqlQueryDate + ") ORDER BY MediaItems.name;";
                            break;
                    }
                    // The SQL text is built only from fixed fragments; the search term, the dates,
                    // the level and the level list all reach the server as parameters.
                    System.Data.SqlClient.SqlCommand comm = new System.Data.SqlClient.SqlCommand(sqlQuery);
					comm.Connection = conn;
                    comm.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = type;
                    if (subDir==1)
                    {
                        // Construction de la chaîne de substitution
                        string listSubDir;
                        // The typed subDirs list takes precedence. listSubDirs is used only when
                        // subDirs is null or empty, and its single quotes are stripped, so
                        // '12','15' becomes 12,15.
                        if (subDirs != null && subDirs.Count > 0)
                            listSubDir = string.Join(",", subDirs);  // Conserve les chiffres tels quels
                        else
                            listSubDir = listSubDirs?.Replace("'", "") ?? "";
                        // A size of -1 binds the list as NVARCHAR(MAX), so a long list is not cut
                        // at 4000 characters.
                        comm.Parameters.Add("@listSubDirs", System.Data.SqlDbType.NVarChar, -1).Value = listSubDir;
                    }
                    else if (subDir!=2)
                    {
                        comm.Parameters.Add("@level", System.Data.SqlDbType.Int).Value = level;
                    }
                    if (!string.IsNullOrEmpty(name))
                    {
                        // Wrapping the term as "name*" makes CONTAINS treat it as a prefix term:
                        // for name = vac the pattern "vac*" matches words beginning with vac, such
                        // as vacation.
                        comm.Parameters.Add("@searchName", System.Data.SqlDbType.NVarChar, 4000).Value =  "\"" + name + "*\"";
                    }
                    if (createDateMode != (int)CreateDateModeEnumere.ModeNormal)
                    {
                        // Both bounds start at 1900-01-01. A createDateMode value that the switch
                        // does not handle leaves them there, so only rows created at exactly that
                        // instant would match.
                        DateTime enC=new DateTime(1900,1,1);
                        DateTime enC1 = new DateTime(1900, 1, 1);
                        switch (createDateMode)
                        {
                            // Covers today from midnight to the next midnight: at 15:00 on the
                            // 10th, the window runs from the 10th 00:00 to the 11th 00:00.
                            case (int)CreateDateModeEnumere.JourJ:
                                enC1 = DateTime.Now;
                                enC = new DateTime(enC1.Year, enC1.Month, enC1.Day);
                                enC1 = enC.AddDays(1);
                                break;
                            // The start is cut to midnight three days back, and the end is four
                            // days after that, which is the coming midnight: on the 10th, the
                            // window runs from the 7th 00:00 to the 11th 00:00.
                            case (int)CreateDateModeEnumere.Depuis3Jours:
                                enC1 = DateTime.Now;
                                enC1 = enC1.AddDays(-3);
                                enC = new DateTime(enC1.Year, enC1.Month, enC1.Day);
                                enC1 = enC.AddDays(4);
                                break;
                            // Starts at Monday midnight of the current week and ends eight days
                            // later: on Wednesday the 10th, the window runs from Monday the 8th
                            // 00:00 to the 16th 00:00, the Tuesday of the following week.
                            case (int)CreateDateModeEnumere.CetteSemaine:
                                enC1 = DateTime.Now;
                                // DayOfWeek numbers Sunday as 0, so this remaps it to days elapsed
                                // since Monday: Monday gives 0, Sunday gives 6. On a Wednesday daysSinceMonday
                                // becomes 2 and the range starts two days back.
                                int daysSinceMonday = (int)enC1.DayOfWeek;
                                if (daysSinceMonday == 0)
                                    daysSinceMonday = 6;
                                else
                                    daysSinceMonday--;
                                if (daysSinceMonday!=0)
                                    enC1 = enC1.AddDays(-daysSinceMonday);
                                // Rebuilding from Year, Month and Day drops the time of day, so
                                // the clock time taken from DateTime.Now never reaches the lower
                                // bound.
                                enC = new DateTime(enC1.Year, enC1.Month, enC1.Day);
                                enC1 = enC.AddDays(8);
                                break;
                        }
                        comm.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = enC;
                        comm.Parameters.Add("@maDate1", System.Data.SqlDbType.DateTime).Value = enC1;
                    }
					System.Data.SqlClient.SqlDataReader dataReader = comm.ExecuteReader();
					while (dataReader.Read())
					{
						// Maps the reader's current row. A null result is ignored, and an archived
						// row is skipped unless includeArchived is set.
						MediaItems ser = getMediaItemSQL(ref dataReader);
                        if (ser!=null)
                        {
                            if (!includeArchived && ser.archived)
                            {
                                continue;
                            }
                            // The list is created only when the first match arrives, so a
                            // caller-supplied res keeps its earlier contents and new matches go
                            // after them.
                            if (res == null)
                                res = new List<MediaItems>();
                            res.Add(ser);
                        }
					}
					dataReader.Close();
					dataReader.Dispose();
					comm.Dispose();
                }
			}
			catch (Exception exc)
			{
				error = "chercheMediaItemFromTextSQL error=" + exc.Message;
				AjouteDebugSQL(error);
			}
			finally
			{
				// The finally block runs after success, error or early return, so the connection
				// is closed even when Open or ExecuteReader throws.
				if (conn != null)
				{
					if (conn.State == System.Data.ConnectionState.Open) conn.Close();
					conn.Dispose();
				}
			}
			return res;
		}
        /// <summary>
        /// Lists MediaItems, optionally limited to one company and one type, using the default read
        /// connection or alternativeConnexion when that is non-empty. The type argument is offset
        /// by one: 0 means every type, and any other value is decremented before binding, so type 3
        /// selects stored type 2. With a company filter the rows are ordered by compteur; without
        /// one no ORDER BY is given. Returns an empty list, never null, when nothing matches or on
        /// error.
        /// </summary>
        public List<MediaItems> getMediaItemsListSQL(int company_ID, TELREVEXUser user, int type, string alternativeConnexion="")
        {
			List<MediaItems> mil = new List<MediaItems>();
			System.Data.SqlClient.SqlConnection conn = null;
			try
			{
                if (alternativeConnexion!="")
                {
                    conn = new System.Data.SqlClient.SqlConnection(alternativeConnexion);
                }
                else
                {
                    conn = new System.Data.SqlClient.SqlConnection(myConnectionStringRead);
                }
                if (conn != null)
				{
					bool filtrePourHeadLevels = false;
                    if (user != null)
                    {
                        if (user.headLevelDesigns != 0) filtrePourHeadLevels = true;
						if (user.headLevelVideos != 0) filtrePourHeadLevels = true;
						if (user.headLevelTemplates != 0) filtrePourHeadLevels = true;
						if (user.headLevelDatabase != 0) filtrePourHeadLevels = true;
						if (user.headLevelTemplates1b != 0) filtrePourHeadLevels = true;
					}
                    filtrePourHeadLevels=false;
                    conn.Open();
					string sqlQuery;
					// filtreType is captured before type is decremented, so it still reflects the
					// caller's convention that 0 means all types when the parameters are bound
					// below.
					bool filtreType = (type != 0);
					if (type != 0)
					{
						type--;
						if (company_ID != 0)
							sqlQuery = "SELECT * FROM MediaItems WHERE (((MediaItems.company_ID)=@company_ID) AND ((MediaItems.type)=@type) ) ORDER BY MediaItems.compteur;";
						else
							sqlQuery = "SELECT * FROM MediaItems WHERE ((MediaItems.type)=@type);";
					}
					else
					{
						if (company_ID != 0)
							sqlQuery = "SELECT * FROM MediaItems WHERE (((MediaItems.company_ID)=@company_ID))" + "ORDER BY MediaItems.compteur;";
						else
							sqlQuery = "SELECT * FROM MediaItems;";
					}
					System.Data.SqlClient.SqlCommand comm = new System.Data.SqlClient.SqlCommand(sqlQuery);
					comm.Connection = conn;
					// Parameter binding mirrors the four query shapes above; the query with no
					// company and no type binds no parameters at all.
					if ((filtreType) && (company_ID != 0))
					{
						comm.Parameters.Add("@company_ID", System.Data.SqlDbType.Int).Value = company_ID;
						comm.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = type;
					}
					else if (filtreType)
						comm.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = type;
					else if (company_ID != 0)
						comm.Parameters.Add("@company_ID", System.Data.SqlDbType.Int).Value = company_ID;
					System.Data.SqlClient.SqlDataReader dataReader = comm.ExecuteReader();
					while (dataReader.Read())
					{
						MediaItems ser = getMediaItemSQL(ref dataReader);
						bool filtreCeMediaItem=true;
						// When the head-level flag is set, an item with a non-zero level and one
						// of the five listed types is kept only if its masterLevel equals the
						// user's head level for that type. A zero head level, a root item (level
						// 0) or any other type leaves the item in the list.
						if ((ser.level!=0)&&(filtrePourHeadLevels))
						{
							switch(ser.type)
							{
								case (int)MediaItemsType.Design:
									if (user.headLevelDesigns!=0)
									{
										if (ser.masterLevel!=user.headLevelDesigns)
											filtreCeMediaItem=false;
									}		
									break;
								case (int)MediaItemsType.Video:
									if (user.headLevelVideos!=0)
									{
										if (ser.masterLevel!=user.headLevelVideos)
											filtreCeMediaItem=false;
									}		
									break;
								case (int)MediaItemsType.TemplateNationBuilder:
									if (user.headLevelTemplates!=0)
									{
										if (ser.masterLevel!=user.headLevelTemplates)
											filtreCeMediaItem=false;
									}		
									break;
								case (int)MediaItemsType.DataBase:
									if (user.headLevelDatabase!=0)
									{
										if (ser.masterLevel!=user.headLevelDatabase)
											filtreCeMediaItem=false;
									}		
									break;
								case (int)MediaItemsType.TemplateNation1B:
									if (user.headLevelTemplates1b!=0)
									{
										if (ser.masterLevel!=user.headLevelTemplates1b)
											filtreCeMediaItem=false;
									}		
									break;
							}
						}	
						if (filtreCeMediaItem)
						{
							mil.Add(ser);								
						}
					}
					dataReader.Close();
					dataReader.Dispose();
					comm.Dispose();
				}
			}
			catch (Exception exc)
			{
				error = "getMediaItemsListSQL error=" + exc.Message;
				AjouteDebugSQL(error);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State == System.Data.ConnectionState.Open) conn.Close();
					conn.Dispose();
				}
			}
			return mil;
        }
        /// <summary>
        /// Looks for an item named file directly under directory dirID, for one company and one
        /// type. The name test is an exact, case-sensitive C# comparison made after the query, so
        /// rows in that directory are read one by one until the first match is returned. Archived
        /// items are passed over unless includeArchived is set. Returns null when nothing matches
        /// or the query fails.
        /// </summary>
        public MediaItems findIfMediasIsAllreadyHereSQL(int company_ID,int dirID, string file,int type,bool includeArchived=false)
        {
			MediaItems ser = null;

			System.Data.SqlClient.SqlConnection conn = null;
			try
			{
				conn = new System.Data.SqlClient.SqlConnection(myConnectionStringRead);
				if (conn != null)
				{
					conn.Open();
					string sqlQuery = "SELECT * FROM MediaItems WHERE (((MediaItems.company_ID)=@company_ID) AND((MediaItems.type)= @type) AND ((MediaItems.level)=@dirID) ) ;";
					System.Data.SqlClient.SqlCommand comm = new System.Data.SqlClient.SqlCommand(sqlQuery);
					comm.Connection = conn;
					comm.Parameters.Add("@company_ID", System.Data.SqlDbType.Int).Value = company_ID;
					comm.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = type;   
					comm.Parameters.Add("@dirID", System.Data.SqlDbType.Int).Value =dirID;
					System.Data.SqlClient.SqlDataReader dataReader = comm.ExecuteReader();
					while (dataReader.Read())
					{
						ser = getMediaItemSQL(ref dataReader);
                        if (!includeArchived && ser.archived)
                        {
                            continue;
                        }
						// Returning from inside the loop still runs the finally block, so the
						// connection is closed on this path too.
						if (ser.name == file)
							return ser;
					}
					dataReader.Close();
					dataReader.Dispose();
					comm.Dispose();
				}
			}
			catch (Exception exc)
			{
				error = "findIfMediasIsAllreadyHereSQL error=" + exc.Message;
				AjouteDebugSQL(error);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State == System.Data.ConnectionState.Open) conn.Close();
					conn.Dispose();
				}
			}
			return null;
        }

		/// <summary>
		/// Returns the compteur of the root item (level 0) for a company and type, or 0 when no
		/// such row exists or the query fails. No order is given, so if several roots exist the
		/// result is whichever row the server returns first.
		/// </summary>
		public int getRootMediaItemIDSQL(int company_ID, int type)
		{
			int res = 0;
			MediaItems ser = null;

			System.Data.SqlClient.SqlConnection conn = null;
			try
			{
				conn = new System.Data.SqlClient.SqlConnection(myConnectionStringRead);
				if (conn != null)
				{
					conn.Open();
					string sqlQuery = "SELECT * FROM MediaItems WHERE (((MediaItems.company_ID)=@company_ID) AND((MediaItems.type)= @type) AND ((MediaItems.level)=0) ) ;";
					System.Data.SqlClient.SqlCommand comm = new System.Data.SqlClient.SqlCommand(sqlQuery);
					comm.Connection = conn;
					comm.Parameters.Add("@company_ID", System.Data.SqlDbType.Int).Value = company_ID;
					comm.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = type;
					System.Data.SqlClient.SqlDataReader dataReader = comm.ExecuteReader();
					while (dataReader.Read())
					{
						ser = getMediaItemSQL(ref dataReader);
                        res = ser.compteur;
						// Only the first row is used.
						break;
					}
					dataReader.Close();
					dataReader.Dispose();
					comm.Dispose();
				}
			}
			catch (Exception exc)
			{
				error = "getMediaItemFromIdSQL error=" + exc.Message;
				AjouteDebugSQL(error);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State == System.Data.ConnectionState.Open) conn.Close();
					conn.Dispose();
				}
			}
			return res;
		}

		/// <summary>
		/// Fetches one item by its compteur, scoped to a company, so an id that belongs to another
		/// company gives null. If several rows matched, the loop keeps the last one read.
		/// </summary>
		public MediaItems getMediaItemFromIdSQL(int company_ID, int id)
        {
			MediaItems ser = null;

			System.Data.SqlClient.SqlConnection conn = null;
			try
			{
				conn = new System.Data.SqlClient.SqlConnection(myConnectionStringRead);
				if (conn != null)
				{
					conn.Open();
					string sqlQuery = "SELECT * FROM MediaItems WHERE (((MediaItems.company_ID)=@company_ID) AND ((MediaItems.compteur)=@id) ) ;";
					System.Data.SqlClient.SqlCommand comm = new System.Data.SqlClient.SqlCommand(sqlQuery);
					comm.Connection = conn;
					comm.Parameters.Add("@company_ID", System.Data.SqlDbType.Int).Value = company_ID;
					comm.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
					System.Data.SqlClient.SqlDataReader dataReader = comm.ExecuteReader();
					while (dataReader.Read())
					{
						ser = getMediaItemSQL(ref dataReader);
					}
					dataReader.Close();
					dataReader.Dispose();
					comm.Dispose();
				}
			}
			catch (Exception exc)
			{
				error = "getMediaItemFromIdSQL error=" + exc.Message;
				AjouteDebugSQL(error);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State == System.Data.ConnectionState.Open) conn.Close();
					conn.Dispose();
				}
			}
			return ser;
		}
        /// <summary>
        /// Lists the direct children of parent id, meaning rows whose level equals id, for one
        /// company. Results are appended to mil, or to a new list when mil is null, so a caller can
        /// gather several levels into one list. Each added item is stamped with the root and
        /// attached values given by the caller, not values from the database. Archived children are
        /// skipped unless includeArchived is set. The list is returned even on error, possibly
        /// partly filled.
        /// </summary>
        public List<MediaItems> getMediaItemFromLevelSQL(int company_ID, int id, List<MediaItems> mil = null, string root = "",bool attached=false, string alternativeConnexion="",bool includeArchived=false)
        {
            if (mil == null)
            {
                mil = new List<MediaItems>();
            }
            MediaItems ser = null;
            System.Data.SqlClient.SqlConnection conn = null;
			try
			{
                // An empty alternativeConnexion selects the default read connection string.
                if (alternativeConnexion != "")
                {
                    conn = new System.Data.SqlClient.SqlConnection(alternativeConnexion);
                }
                else
                {
                    conn = new System.Data.SqlClient.SqlConnection(myConnectionStringRead);
                }
                if (conn != null)
				{
					conn.Open();
					string sqlQuery = "SELECT * FROM MediaItems WHERE (((MediaItems.company_ID)=@company_ID) AND ((MediaItems.level)=@id) ) ;";
					System.Data.SqlClient.SqlCommand comm = new System.Data.SqlClient.SqlCommand(sqlQuery);
					comm.Connection = conn;
					comm.Parameters.Add("@company_ID", System.Data.SqlDbType.Int).Value = company_ID;
					comm.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
					System.Data.SqlClient.SqlDataReader dataReader = comm.ExecuteReader();
					while (dataReader.Read())
					{
						ser = getMediaItemSQL(ref dataReader);
                        if (!includeArchived && ser.archived)
                        {
                            continue;
                        }
                        ser.root=root;
                        ser.attached = attached;
                        mil.Add(ser);
					}
					dataReader.Close();
					dataReader.Dispose();
					comm.Dispose();
				}
			}
			catch (Exception exc)
			{
				error = "getMediaItemFromIdSQL error=" + exc.Message;
				AjouteDebugSQL(error);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State == System.Data.ConnectionState.Open) conn.Close();
					conn.Dispose();
				}
			}
			return mil;
        }
        /// <summary>
        /// Works like getMediaItemFromLevelSQL but keeps only children whose dirType is Directory,
        /// with that value bound as a parameter. It always fills a new list and does not stamp root
        /// or attached.
        /// </summary>
        public List<MediaItems> getMediaItemDirectoryFromLevelSQL(int company_ID, int id,bool includeArchived=false)
        {
            List<MediaItems> milRes=new List<MediaItems>();
            MediaItems ser = null;
			System.Data.SqlClient.SqlConnection conn = null;
			try
			{
				conn = new System.Data.SqlClient.SqlConnection(myConnectionStringRead);
				if (conn != null)
				{
					conn.Open();
					string sqlQuery = "SELECT * FROM MediaItems WHERE (((MediaItems.company_ID)=@company_ID) AND ((MediaItems.level)=@id) AND ((MediaItems.dirType)=@dirType) ) ;";
					System.Data.SqlClient.SqlCommand comm = new System.Data.SqlClient.SqlCommand(sqlQuery);
					comm.Connection = conn;
					comm.Parameters.Add("@company_ID", System.Data.SqlDbType.Int).Value = company_ID;
					comm.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
					comm.Parameters.Add("@dirType", System.Data.SqlDbType.Int).Value = (int)MediaItemsDirType.Directory;
					System.Data.SqlClient.SqlDataReader dataReader = comm.ExecuteReader();
					while (dataReader.Read())
					{
						ser = getMediaItemSQL(ref dataReader);
                        if (!includeArchived && ser.archived)
                        {
                            continue;
                        }
						milRes.Add(ser);
					}
					dataReader.Close();
					dataReader.Dispose();
					comm.Dispose();
				}
			}
			catch (Exception exc)
			{
				error = "getMediaItemFromIdSQL error=" + exc.Message;
				AjouteDebugSQL(error);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State == System.Data.ConnectionState.Open) conn.Close();
					conn.Dispose();
				}
			}
			return milRes;
        }
        public List<MediaItems> getWebAccessGroupSQL(int company_ID, int id)
        {
            List<MediaItems> webAccessGroupList=new List<MediaItems>();
            MediaItems ser = null;
			System.Data.SqlClient.SqlConnection conn = null;
			try
			{
				conn = new System.Data.SqlClient.SqlConnection(myConnectionStringRead);
				if (conn != null)
				{
					conn.Open();
					string sqlQuery = "SELECT * FROM ScheduleGroups WHERE (((ScheduleGroups.level)=@id)) ORDER BY ScheduleGroups.name;";
					// The query text is sent to the debug log on every call.
					AjouteDebugSQL("getWebAccessGroupSQL query="+sqlQuery);
					System.Data.SqlClient.SqlCommand comm = new System.Data.SqlClient.SqlCommand(sqlQuery);
					comm.Connection = conn;
					comm.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
					System.Data.SqlClient.SqlDataReader dataReader = comm.ExecuteReader();
                    List<ScheduleGroups> migl=new List<ScheduleGroups>();
					while (dataReader.Read())
					{
                        ScheduleGroups sgr=new ScheduleGroups();
						// Columns are read by position because the query is SELECT *, so this
						// mapping depends on ScheduleGroups keeping its column order: 0 is
						// compteur, 1 is level, 2 is name, and so on up to 10 for lastModified. A
						// NULL column leaves its field at its default value.
						if (!dataReader.IsDBNull(0)) sgr.compteur = dataReader.GetInt32(0);
						if (!dataReader.IsDBNull(1)) sgr.level = dataReader.GetInt32(1);
						if (!dataReader.IsDBNull(2)) sgr.name = dataReader.GetString(2);
						if (!dataReader.IsDBNull(3)) sgr.company_ID = dataReader.GetInt32(3);
						if (!dataReader.IsDBNull(4)) sgr.dirType = dataReader.GetInt32(4);
						if (!dataReader.IsDBNull(5)) sgr._duration = dataReader.GetInt32(5);
						if (!dataReader.IsDBNull(6)) sgr.title = dataReader.GetString(6);
						if (!dataReader.IsDBNull(7)) sgr.description = dataReader.GetString(7);
						if (!dataReader.IsDBNull(8)) sgr.paramSEI= dataReader.GetString(8);
						if (!dataReader.IsDBNull(9)) sgr.condSEI= dataReader.GetString(9);
						if (!dataReader.IsDBNull(10)) sgr.lastModified = dataReader.GetDateTime(10);							
                        // Directory groups are always kept; a group that is not a directory passes
                        // only with the exact, case-sensitive name "_webaccess".
                        if (sgr.dirType==(int)GeneralGroupEnum.Directory)
                            migl.Add(sgr);
                        else
                        {
                            if (sgr.name== "_webaccess")
                                migl.Add(sgr);
                        }
                    }
					dataReader.Close();
					dataReader.Dispose();
					comm.Dispose();
                    if (migl!=null && migl.Count>0)
                    {
                        AjouteDebugSQL("migl.Count=" + migl.Count.ToString());
                        for (int i = 0; i < migl.Count; i++)
                        {
							// Only name, level, compteur and dirType are carried over, plus the
							// forced type. The title, description, duration, SEI fields and
							// lastModified read above are not copied.
							ser = new MediaItems();
							ser.name = migl[i].name;
							ser.level = migl[i].level;
							ser.compteur =migl[i].compteur;
							ser.dirType = migl[i].dirType;
							ser.type = (int)MediaItemsType.Design;
							webAccessGroupList.Add(ser);
                        }
                    }
				}
			}
			catch (Exception exc)
			{
				error = "getWebAccessGroupSQL error=" + exc.Message;
				AjouteDebugSQL(error);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State == System.Data.ConnectionState.Open) conn.Close();
					conn.Dispose();
				}
			}
			return webAccessGroupList;
        }

        /// <summary>
        /// Loads a single item by compteur across all companies, with no company_ID filter, unlike
        /// getMediaItemFromIdSQL. Only the first row is read, and null is returned when the id is
        /// absent or on error. The error text is prefixed with the fromWho field.
        /// </summary>
        public MediaItems getMediaItemSQL(int numID)
        {
			MediaItems ser = null;
			System.Data.SqlClient.SqlConnection conn = null;
			try
			{
				conn = new System.Data.SqlClient.SqlConnection(myConnectionStringRead);
				if (conn != null)
				{
					conn.Open();
					string sqlQuery = "SELECT * FROM MediaItems WHERE (((MediaItems.compteur)=@numID));";
					System.Data.SqlClient.SqlCommand comm = new System.Data.SqlClient.SqlCommand(sqlQuery);
					comm.Connection = conn;
					comm.Parameters.Add("@numID", System.Data.SqlDbType.Int).Value = numID;
					System.Data.SqlClient.SqlDataReader dataReader = comm.ExecuteReader();
					if (dataReader.Read())
					{
						ser = getMediaItemSQL(ref dataReader);
					}
					dataReader.Close();
					dataReader.Dispose();
					comm.Dispose();
				}
			}
			catch (Exception exc)
			{
				error = fromWho + " getMediaItemCE:" + exc.Message;
				AjouteDebugSQL(error);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State == System.Data.ConnectionState.Open) conn.Close();
					conn.Dispose();
				}
			}
			return ser;
        }
        /// <summary>
        /// Moves an item under another parent by rewriting its level, using the write connection
        /// string. An id that matches no row updates nothing and raises no error.
        /// </summary>
        public void updateLevelMediaItemsSQL(int compteur, int level)
		{
			System.Data.SqlClient.SqlConnection conn = null;
			try
			{
				conn = new System.Data.SqlClient.SqlConnection(myConnectionString);
				if (conn != null)
				{
					conn.Open();
					// Create Command Object
					string sqlQuery = "UPDATE MediaItems SET MediaItems.[level]=@level WHERE ((MediaItems.[compteur])=@compteur);";
					System.Data.SqlClient.SqlCommand comm = new System.Data.SqlClient.SqlCommand(sqlQuery);
					comm.Connection = conn;
					comm.Parameters.Add("@level", System.Data.SqlDbType.Int).Value = level;
					comm.Parameters.Add("@compteur", System.Data.SqlDbType.Int).Value = compteur;
					comm.ExecuteNonQuery();
					comm.Dispose();
				}
			}
			catch (Exception exc)
			{
				error = exc.Message;
				AjouteDebugSQL("updateLevelMediaItems error: " + error);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State == System.Data.ConnectionState.Open) conn.Close();
					conn.Dispose();
				}
			}
		}
		/// <summary>
		/// Inserts one logs row stamped with the current local time, through logsInsertSQL on this
		/// method's open connection. An idUser of 0 opens and closes the connection without writing
		/// anything.
		/// </summary>
		public void addUserLogSQL(int idUser, int idElt, int type, string Param1, string Param2)
		{
			System.Data.SqlClient.SqlConnection conn = null;
			try
			{
				conn = new System.Data.SqlClient.SqlConnection(myConnectionString);
				if (conn != null)
				{
					conn.Open();
					if (idUser != 0)
					{
						logs log = new logs();
						log.dt = System.DateTime.Now;
						log.idElt = idElt;
						log.idUser = idUser;
						log.type = type;
						log.Param1 = Param1;
						log.Param2 = Param2;
						logsInsertSQL(conn, log);
					}
				}
			}
			catch (Exception exc)
			{
				error = exc.Message;
				AjouteDebugSQL("addUserLog error: " + error);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State == System.Data.ConnectionState.Open) conn.Close();
					conn.Dispose();
				}
			}
		}
		/// <summary>
		/// Writes the editable fields of mi back to its row, matched by compteur, and sets flag to
		/// 'false'. subtype, title, description and realName are first passed through
		/// valideLongueur with a limit of 255, and the results are stored back into mi, so the
		/// caller sees them too. A newMode of 0 writes the base set of columns; any other value
		/// also writes canvaId, lastModifiedBy and Param6. When idUser is non-zero, a logs row is
		/// added on the same connection after the update.
		/// </summary>
		public void updateModifsMediaItemsSQL(MediaItems mi, int idUser,int newMode=0)
		{
			System.Data.SqlClient.SqlConnection conn = null;
			try
			{
				conn = new System.Data.SqlClient.SqlConnection(myConnectionString);
				if (conn != null)
				{
					conn.Open();
					mi.subtype = valideLongueur(mi.subtype, 255);
					mi.title = valideLongueur(mi.title, 255);
					mi.description = valideLongueur(mi.description, 255);
					mi.realName = valideLongueur(mi.realName, 255);
                    string sqlQuery = "";
                    if (newMode == 0)
                    {
                        sqlQuery = "UPDATE MediaItems SET [lastModified]=@maDate," +
                            "name=@name," +
                            "nameForSearch=@nameForSearch," +
                            "subtype=@subtype,title=@title," +
                            "description=@description," +
                            "paramSEI=@paramSEI," +
                            "condSEI=@condSEI," +
                            "descriptionRTF=@descriptionRTF,"
                            + "[flag]='false'," +
                            "[Duration]=@Duration,[sizex]=@sizex,[sizey]=@sizey,[typeIDRens]=@typeIDRens,realName=@realName"
                            + " WHERE ((MediaItems.[compteur])=@compteur);";
                    }
                    else
                    {
						sqlQuery = "UPDATE MediaItems SET [lastModified]=@maDate," +
                        "name=@name," +
                        "nameForSearch=@nameForSearch," +
                        "subtype=@subtype,title=@title," +
                        "description=@description," +
                        "paramSEI=@paramSEI," +
                        "condSEI=@condSEI," +
                        "descriptionRTF=@descriptionRTF,"
                        + "[flag]='false'," +
                        "[Duration]=@Duration,[sizex]=@sizex,[sizey]=@sizey,[typeIDRens]=@typeIDRens,realName=@realName,"
                        + "canvaId=@canvaId,lastModifiedBy=@lastModifiedBy,Param6=@Param6"
                        + " WHERE ((MediaItems.[compteur])=@compteur);";
					}
					System.Data.SqlClient.SqlCommand comm = new System.Data.SqlClient.SqlCommand(sqlQuery);
					comm.Connection = conn;
					// Video directories keep their own lastModified value, while every other item
					// gets the current time, so saving a video folder leaves its recorded date
					// unchanged.
					if ((mi != null) && (mi.type == (int)MediaItemsType.Video) && (mi.dirType == (int)MediaItemsDirType.Directory))
					{
						comm.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = mi.lastModified;
					}
					else
						comm.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = System.DateTime.Now;
					comm.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = (mi.name ?? "");
                    // nameForSearch is recomputed from name and title on every update, which keeps
                    // the column searched by CONTAINS in chercheMediaItemFromTextSQL in step with
                    // the edited values.
                    string nameForSearch=getNameForSearch(mi.name, mi.title);
                    comm.Parameters.Add("@nameForSearch", System.Data.SqlDbType.NVarChar, 255).Value = (nameForSearch!=null?nameForSearch:"");
                    comm.Parameters.Add("@subtype", System.Data.SqlDbType.NVarChar, 255).Value = (mi.subtype ?? "");
					comm.Parameters.Add("@title", System.Data.SqlDbType.NVarChar, 255).Value = (mi.title ?? "");
					comm.Parameters.Add("@description", System.Data.SqlDbType.NVarChar, 255).Value = (mi.description ?? "");
                    comm.Parameters.Add("@paramSEI", System.Data.SqlDbType.NVarChar, -1).Value = (mi.paramSEI ?? "");
                    comm.Parameters.Add("@condSEI", System.Data.SqlDbType.NVarChar, -1).Value = (mi.condSEI ?? "");
                    comm.Parameters.Add("@descriptionRTF", System.Data.SqlDbType.NVarChar, -1).Value = (mi.descriptionRTF ?? "");
					comm.Parameters.Add("@realName", System.Data.SqlDbType.NVarChar, 255).Value = (mi.realName ?? "");
					comm.Parameters.Add("@Duration", System.Data.SqlDbType.Int).Value = mi.duration;
					comm.Parameters.Add("@sizex", System.Data.SqlDbType.Int).Value = mi.sizex;
					comm.Parameters.Add("@sizey", System.Data.SqlDbType.Int).Value = mi.sizey;
					comm.Parameters.Add("@typeIDRens", System.Data.SqlDbType.Int).Value = mi._typeIDRens;
                    comm.Parameters.Add("@compteur", System.Data.SqlDbType.Int).Value = mi.compteur;		
						
					// These three parameters are bound only when newMode is non-zero, matching the
					// longer statement above. Each is sent as Text, and a null field becomes an
					// empty string.
					if (newMode!=0)
					{
						comm.Parameters.Add("@canvaId", System.Data.SqlDbType.Text).Value = (mi != null ? (mi.canvaId ?? "") : "");
						comm.Parameters.Add("@lastModifiedBy", System.Data.SqlDbType.Text).Value = (mi != null ? (mi.lastModifiedBy ?? "") : "");
						comm.Parameters.Add("@Param6", System.Data.SqlDbType.Text).Value = (mi != null ? (mi.Param6 ?? "") : "");
					}
					comm.ExecuteNonQuery();
					comm.Dispose();
					// The log is written after the command is disposed but on the same open
					// connection; if the UPDATE throws, control jumps to the catch and no log row
					// is written.
					if (idUser != 0)
					{
						logs log = new logs();
						log.dt = System.DateTime.Now;
						log.idElt = mi.compteur;
						log.idUser = idUser;
						log.type = (int)LogTypeEnum.IndexationRenditions;
						log.Param1 = "update: " + mi.Name;
						logsInsertSQL(conn, log);
					}
				}
			}
			catch (Exception exc)
			{
				error = exc.Message;
				AjouteDebugSQL("updateModifsMediaItems error: " + error);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State == System.Data.ConnectionState.Open) conn.Close();
					conn.Dispose();
				}
			}
		}
		/// <summary>
		/// Inserts the given log as it is, through logsInsertSQL, on a new write connection.
		/// </summary>
		public void sauveLogsSQL(logs log, int idUser)
		{
			System.Data.SqlClient.SqlConnection conn = null;
			try
			{
				conn = new System.Data.SqlClient.SqlConnection(myConnectionString);
				if (conn != null)
				{
					conn.Open();
					logsInsertSQL(conn, log);
				}
			}
			catch (Exception exc)
			{
				error = exc.Message;
				AjouteDebugSQL("sauveLogsSQL error: " + error);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State == System.Data.ConnectionState.Open) conn.Close();
					conn.Dispose();
				}
			}
		}
		public void deleteLogsSQL(int userID)
		{
			System.Data.SqlClient.SqlConnection conn = null;
			try
			{
				conn = new System.Data.SqlClient.SqlConnection(myConnectionString);
				if (conn != null)
				{
					conn.Open();
					string sqlQuery;
					if (userID == 0)
						sqlQuery = "DELETE FROM logs;";
					else
						sqlQuery = "DELETE FROM logs WHERE (logs.idUser=@userID);";
					System.Data.SqlClient.SqlCommand comm = new System.Data.SqlClient.SqlCommand(sqlQuery);
					comm.Connection = conn;
                    if (userID!=0)
						comm.Parameters.Add("@userID", System.Data.SqlDbType.Int).Value = userID;
					comm.ExecuteNonQuery();
					comm.Dispose();
				}
			}
			catch (Exception exc)
			{
				error = exc.Message;
				AjouteDebugSQL("deleteLogsSQL error: " + error);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State == System.Data.ConnectionState.Open) conn.Close();
					conn.Dispose();
				}
			}
		}
    }
}
