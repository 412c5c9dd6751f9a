/*
 * Looks up, lists and updates rows of the MediaItems table, plus one read of ScheduleGroups, in a
 * SQL Server database for this partial database class. Every method opens its own SqlConnection,
 * runs its command, and closes and disposes the connection in a finally block. Most methods turn
 * each result row into a MediaItems object through the reader overload of getMediaItemSQL. Reads
 * use myConnectionStringRead unless a caller passes an alternative connection string, while the
 * two writing methods use myConnectionString. Failures inside the try are caught: the message goes
 * into the shared error field and to AjouteDebugSQL, and the method returns whatever default or
 * partial result it holds.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        // ----------------------------------------------------------------------------------------------------------
        //  Local SQL 
        // ----------------------------------------------------------------------------------------------------------

        public int chercheMediaItemIDFromNameSQL(string name, int level, int type)
        {
            // Stays 0 when no row matches or when the query fails, so 0 doubles as the not-found
            // value.
            int res = 0;

            SqlConnection SQLcnx = null;
            try
            {
                SQLcnx = new SqlConnection(myConnectionStringRead);
                if (SQLcnx != null)
                {
                    SQLcnx.Open();
                    // SQL filters only by level and type, and the name test is done in C# below.
                    // Ordering by compteur makes the first match the row with the smallest
                    // compteur when several rows share a name.
                    SqlDataReader reader = new SqlCommand("SELECT * FROM MediaItems WHERE (((MediaItems.level)=" + level.ToString() + ") AND ((MediaItems.type)=" + type.ToString() + ")) ORDER BY MediaItems.compteur;", SQLcnx).ExecuteReader();
                    while (reader.Read())
                    {
                        MediaItems mi = getMediaItemSQL(ref reader);

                        // Ordinal and case-insensitive, so "Intro.MP4" matches "intro.mp4", but no
                        // culture-specific rules apply.
                        if (string.Compare(mi.name, name, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            res = mi.compteur;
                            break;
                        }
                    }
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception e)
            {
                // The error field is shared by the whole class, so a later failure in any method
                // overwrites this message.
                error = "chercheMediaItemIDFromNameSQL error=" + e.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                // The connection can exist but still be closed if Open threw, hence the state
                // check before Close; Dispose runs either way.
                if (SQLcnx != null)
                {
                    if (SQLcnx.State == System.Data.ConnectionState.Open)
                    {
                        SQLcnx.Close();
                    }
                    SQLcnx.Dispose();
                }
            }

            return res;
        }

        /// <summary>
        /// Runs the same search as chercheMediaItemIDFromNameSQL but returns the whole matching row
        /// instead of its compteur, or null when nothing matches or the read fails.
        /// </summary>
        public MediaItems chercheMediaItemFromNameSQL(string name, int level, int type)
        {
            MediaItems res = null;

            SqlConnection SQLcnx = null;
            try
            {
                SQLcnx = new SqlConnection(myConnectionStringRead);
                if (SQLcnx != null)
                {
                    SQLcnx.Open();
                    SqlDataReader reader = new SqlCommand("SELECT * FROM MediaItems WHERE (((MediaItems.level)=" + level.ToString() + ") AND ((MediaItems.type)=" + type.ToString() + ")) ORDER BY MediaItems.compteur;", SQLcnx).ExecuteReader();
                    while (reader.Read())
                    {
                        MediaItems mi = getMediaItemSQL(ref reader);

                        if (string.Compare(mi.name, name, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            res = mi;
                            break;
                        }
                    }
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception e)
            {
                error = "chercheMediaItemIDFromNameSQL error=" + e.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                if (SQLcnx != null)
                {
                    if (SQLcnx.State == System.Data.ConnectionState.Open)
                    {
                        SQLcnx.Close();
                    }
                    SQLcnx.Dispose();
                }
            }

            return res;
        }

        /// <summary>
        /// Matches on the title column rather than name, and accepts either the full given string
        /// or that string with its last extension removed.
        /// </summary>
        public MediaItems chercheMediaItemFromTitleSQL(string name, int level, int type)
        {
            MediaItems res = null;

            SqlConnection SQLcnx = null;
            try
            {
                // An empty title means no second comparison is made; a name without a dot leaves
                // it empty. A null name throws on LastIndexOf, and the catch turns that into a
                // logged error and a null result.
                string title = "";
                // Only the last dot is cut: "show.part1.mp4" gives "show.part1". ".mp4" gives an
                // empty title, which turns the second test off.
                int pos = name.LastIndexOf('.');
                if (pos != -1)
                {
                    title = name.Substring(0, pos);
                }

                SQLcnx = new SqlConnection(myConnectionStringRead);
                if (SQLcnx != null)
                {
                    SQLcnx.Open();
                    SqlDataReader reader = new SqlCommand("SELECT * FROM MediaItems WHERE (((MediaItems.level)=" + level.ToString() + ") AND ((MediaItems.type)=" + type.ToString() + ")) ORDER BY MediaItems.compteur;", SQLcnx).ExecuteReader();
                    while (reader.Read())
                    {
                        MediaItems mi = getMediaItemSQL(ref reader);

                        // Within one row the full string is tried first, then the stripped one.
                        // Across rows, the first row in compteur order that passes either test
                        // wins.
                        if( mi != null )
                        {
                            if (string.Compare(mi.title, name, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                res = mi;
                                break;
                            }
                            if(title != "")
                            {
                                if (string.Compare(mi.title, title, StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    res = mi;
                                    break;
                                }
                            }
                        }
                    }
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception e)
            {
                error = "chercheMediaItemIDFromTitleSQL error=" + e.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                if (SQLcnx != null)
                {
                    if (SQLcnx.State == System.Data.ConnectionState.Open)
                    {
                        SQLcnx.Close();
                    }
                    SQLcnx.Dispose();
                }
            }

            return res;
        }

        /// <summary>
        /// Builds one query whose scope comes from subDir, can narrow it with a full-text prefix
        /// search and a creation-date window, and appends every returned row to res. When res is
        /// supplied, rows go into the caller's list. When res is null and nothing is found, null is
        /// returned rather than an empty list.
        /// </summary>
        public List<MediaItems> chercheMediaItemFromTextSQL(string name, int type, int level,int subDir,string listSubDirs,List<int> subDirs, int createDateMode, List<MediaItems> res = null)
        {
            // Logged before the query is built, so the trace shows each call's search text, type
            // and date mode even when the query later fails.
            AjouteDebugSQL("chercheMediaItemFromTextSQL name="+name+ " type="+type.ToString()+ " createDateMode="+ createDateMode.ToString());
            SqlConnection SQLcnx = null;
            try
            {
                SQLcnx = new SqlConnection(myConnectionStringRead);
                if (SQLcnx != null)
                {
                    SQLcnx.Open();
                    string myquery = "";

                    string mySUBQUERYDATE = "";
                    string mySUBQUERY = "";
                    // This clause names @maDate and @maDate1, which are bound further down under
                    // the same createDateMode test. The clause and the binding must stay in step,
                    // or the command fails with undeclared parameters.
                    if(createDateMode != 0)
                    {
                        mySUBQUERYDATE = " AND ((MediaItems.created)>=@maDate) AND ((MediaItems.created)<=@maDate1)";
                    }

                    // Contains is SQL Server full-text search, so name, title and nameForSearch
                    // must be covered by a full-text index for this clause to execute.
                    if (name != null && name != "")
                    {
                        mySUBQUERY = " AND Contains((name, title,nameForSearch),@searchText)";
                    }

                    // Case 1 restricts level to the comma-separated ids in listSubDirs, so
                    // "4,9,12" yields level IN (4,9,12). Case 2 ignores level and takes every row
                    // with dirType 1. Any other value uses the single level argument. All three
                    // sort by name.
                    switch (subDir)
                    {
                        case 1:
                            myquery = "SELECT * FROM MediaItems WHERE (((MediaItems.level) IN (" + listSubDirs + ")) AND ((MediaItems.type)=" + type.ToString() + ") " + mySUBQUERY + mySUBQUERYDATE + ") ORDER BY MediaItems.name;";
                            break;
                        case 2:
                            myquery = "SELECT * FROM MediaItems WHERE ((MediaItems.dirType=1) AND ((MediaItems.type)=" + type.ToString() + ") " + mySUBQUERY + mySUBQUERYDATE + ") ORDER BY MediaItems.name;";
                            break;
                        default:
                            myquery = "SELECT * FROM MediaItems WHERE (((MediaItems.level)=" + level.ToString() + ") AND ((MediaItems.type)=" + type.ToString() + ") " + mySUBQUERY + mySUBQUERYDATE + ") ORDER BY MediaItems.name;";
                            break;
                    }
                    // Only the query text is traced here. The search text shows up in the trace at
                    // the top of the method, and the date bounds in the trace after they are
                    // bound.
                    AjouteDebugSQL(myquery);
                    SqlCommand cmd = new SqlCommand(myquery);
                    cmd.Connection = SQLcnx;

                    // The search text is bound as a parameter and wrapped as a quoted prefix term.
                    // Name sun becomes "sun*", which matches words starting with sun in any of the
                    // indexed columns.
                    if (mySUBQUERY != "")
                    {
                        cmd.Parameters.Add("@searchText", System.Data.SqlDbType.NVarChar).Value = "\"" + name + "*\"";
                    }

                    if (createDateMode != 0)
                    {
                        // Both bounds start at 1 January 1900. A createDateMode other than 1, 2 or
                        // 3 leaves them equal, so only rows created at that exact instant would
                        // pass.
                        DateTime today = new DateTime(1900, 01, 01);
                        DateTime today1 = new DateTime(1900, 01, 01);
                        switch (createDateMode)
                        {
                            // Today: from midnight this morning up to midnight tonight, with both
                            // ends inclusive in the query.
                            case 1:
                                today1 = System.DateTime.Now;
                                today = new DateTime(today1.Year, today1.Month, today1.Day);
                                today1 = today.AddDays(1.0);
                                break;
                            // The last four calendar days: at 15:00 on the 10th, the start is the
                            // 7th at 00:00 and the end is the 11th at 00:00.
                            case 2:
                                today1 = System.DateTime.Now;
                                today1 = today1.AddDays(-3.0);
                                today = new DateTime(today1.Year, today1.Month, today1.Day);
                                today1 = today.AddDays(4.0);
                                break;
                            // The current week from Monday. DayOfWeek counts Sunday as 0, so
                            // Sunday maps to 6 and the other days shift down by one, which gives
                            // the number of days since Monday. On a Wednesday numday is 2, the
                            // start is Monday 00:00, and the end is eight days later, the
                            // following Tuesday at 00:00.
                            case 3:
                                today1 = System.DateTime.Now;
                                int numday = (int)today1.DayOfWeek;
                                if( numday == 0)
                                {
                                    numday = 6;
                                }
                                else
                                {
                                    numday--;
                                }
                                if( numday != 0)
                                {
                                    today1 = today1.AddDays(-numday);
                                }
                                today = new DateTime(today1.Year, today1.Month, today1.Day);
                                today1 = today.AddDays(8.0);
                                break;
                        }
                        cmd.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = today;
                        cmd.Parameters.Add("@maDate1", System.Data.SqlDbType.DateTime).Value = today1;

                        AjouteDebugSQL("date=" + today.ToShortDateString() + " date1=" + today1.ToShortDateString());
                    }

                    SqlDataReader reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        MediaItems mi = getMediaItemSQL(ref reader);
                        // Null rows are skipped, and the list is only created when the first row
                        // is kept.
                        if (mi != null)
                        {
                            if (res == null)
                            {
                                res = new List<MediaItems>();
                            }
                            res.Add(mi);
                        }
                    }
                    reader.Close();
                    reader.Dispose();
                    // The count is traced only when at least one row was kept or the caller passed
                    // in a list.
                    if(res != null)
                    {
                        AjouteDebugSQL("count=" + res.Count.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                error = "chercheMediaItemFromTextSQL error=" + e.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                if (SQLcnx != null)
                {
                    if (SQLcnx.State == System.Data.ConnectionState.Open)
                    {
                        SQLcnx.Close();
                    }
                    SQLcnx.Dispose();
                }
            }
            return res;
        }

        /// <summary>
        /// Lists rows by company and type. The type argument is offset by one so that 0 can mean
        /// every type, and company_ID 0 drops the company filter. The list is created up front, so
        /// an empty list, not null, comes back when nothing was read.
        /// </summary>
        public List<MediaItems> getMediaItemsListSQL(int company_ID, TVTUser user, int type, string alternativeConnexion = "")
        {
            List<MediaItems> migl = new List<MediaItems>();
            
            SqlConnection SQLcnx = null;
            try
            {
                // A non-empty alternativeConnexion replaces the default read connection string, so
                // the same listing can run against another database.
                if( alternativeConnexion != "")
                {
                    SQLcnx = new SqlConnection(alternativeConnexion);
                }
                else
                {
                    SQLcnx = new SqlConnection(myConnectionStringRead);
                }
                
                if(SQLcnx != null)
                {
                    bool masterUser = false;
                    if(user != null)
                    {
                        if(user.headLevelDesigns != 0)
                        {
                            masterUser = true;
                        }
                        if (user.headLevelVideos != 0)
                        {
                            masterUser = true;
                        }
                        if (user.headLevelTemplates != 0)
                        {
                            masterUser = true;
                        }
                        if (user.headLevelDatabase != 0)
                        {
                            masterUser = true;
                        }
                        if (user.headLevelTemplates1b != 0)
                        {
                            masterUser = true;
                        }
                    }

                    masterUser = false;

                    SQLcnx.Open();
                    string myquery;
                    if (type != 0)
                    {
                        // Stored types are one less than the argument: passing 3 selects rows with
                        // type 2.
                        type--;
                        if (company_ID != 0)
                        {
                            myquery = "SELECT * FROM MediaItems WHERE (((MediaItems.company_ID)=" + company_ID.ToString() + ") AND ((MediaItems.type)=" + type.ToString() + ") ) ORDER BY MediaItems.compteur;";
                        }
                        else
                        {
                            // The queries without a company filter have no ORDER BY, so their row
                            // order is whatever SQL Server returns; the company-filtered queries
                            // sort by compteur.
                            myquery = "SELECT * FROM MediaItems WHERE ((MediaItems.type)=" + type.ToString() + ");";
                        }
                    }
                    else
                    {
                        if (company_ID != 0)
                        {
                            myquery = "SELECT * FROM MediaItems WHERE (((MediaItems.company_ID)=" + company_ID.ToString() + "))ORDER BY MediaItems.compteur;";
                        }
                        else
                        {
                            myquery = "SELECT * FROM MediaItems;";
                        }
                    }
                    SqlCommand cmd = new SqlCommand(myquery);
                    cmd.Connection = SQLcnx;
                    SqlDataReader reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        MediaItems mi = getMediaItemSQL(ref reader);
                        
                        bool add = true;
                        if( mi.level != 0)
                        {
                            if (masterUser == true)
                            {
                                switch (mi.type)
                                {
                                    case 0:
                                        if (user.headLevelDesigns != 0)
                                        {
                                            if (mi.masterLevel != user.headLevelDesigns)
                                            {
                                                add = false;
                                            }
                                        }
                                        break;
                                    case 1:
                                        if (user.headLevelVideos != 0)
                                        {
                                            if (mi.masterLevel != user.headLevelVideos)
                                            {
                                                add = false;
                                            }
                                        }
                                        break;
                                    case 4:
                                        if (user.headLevelTemplates != 0)
                                        {
                                            if (mi.masterLevel != user.headLevelTemplates)
                                            {
                                                add = false;
                                            }
                                        }
                                        break;
                                    case 5:
                                        if (user.headLevelDatabase != 0)
                                        {
                                            if (mi.masterLevel != user.headLevelDatabase)
                                            {
                                                add = false;
                                            }
                                        }
                                        break;
                                    case 6:
                                        if (user.headLevelTemplates1b != 0)
                                        {
                                            if (mi.masterLevel != user.headLevelTemplates1b)
                                            {
                                                add = false;
                                            }
                                        }
                                        break;
                                }
                            }
                        }

                        if (add == true) 
                        {
                            migl.Add(mi);
                        }
                    }
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception e)
            {
                error = "getMediaItemsListSQL error=" + e.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                if (SQLcnx != null)
                {
                    if (SQLcnx.State == System.Data.ConnectionState.Open)
                    {
                        SQLcnx.Close();
                    }
                    SQLcnx.Dispose();
                }
            }
            return migl;
        }

        /// <summary>
        /// Finds an already-stored item by exact file name among one company's rows of a given type
        /// in directory dirID, and returns null when none matches.
        /// </summary>
        public MediaItems findIfMediasIsAllreadyHereSQL(int company_ID,int dirID,string file,int type)
        {
            MediaItems res = null;
            
            SqlConnection SQLcnx = null;
            try 
            {
                SQLcnx = new SqlConnection(myConnectionStringRead);
                if(SQLcnx != null)
                {
                    SQLcnx.Open();
                    SqlDataReader reader = new SqlCommand("SELECT * FROM MediaItems WHERE (((MediaItems.company_ID)=" + company_ID.ToString() + ") AND((MediaItems.type)= " + type.ToString() + ") AND ((MediaItems.level)=" + dirID.ToString() + ") ) ;", SQLcnx).ExecuteReader();
                    while (reader.Read())
                    {
                        res = getMediaItemSQL(ref reader);
                        // Plain == is ordinal and case-sensitive, unlike the name searches above,
                        // so "Clip.mp4" does not match "clip.mp4".
                        if(res.name == file)
                        {
                            // Returning from inside the try still runs the finally, so the
                            // connection is closed and disposed on this path too.
                            return res;
                        }
                    }
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception e)
            {
                error = "findIfMediasIsAllreadyHereSQL error=" + e.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                if (SQLcnx != null) 
                {
                    if (SQLcnx.State == System.Data.ConnectionState.Open)
                    {
                        SQLcnx.Close();
                    }
                    SQLcnx.Dispose();
                }
            }
            // Reached both when no row matches and when the read fails. res may still hold the
            // last row read, so null is returned explicitly.
            return null;
        }

        /// <summary>
        /// Level 0 marks the root row of a company's tree for a type. The compteur of the first
        /// such row is returned, or 0 when there is none or the read fails.
        /// </summary>
        public int getRootMediaItemIDSQL(int company_ID, int type)
        {
            int res = 0;
            
            SqlConnection SQLcnx = null;
            try 
            {
                SQLcnx = new SqlConnection(myConnectionStringRead);
                if(SQLcnx != null)
                {
                    SQLcnx.Open();
                    // Company, type and level 0 are all filtered in SQL. With no ORDER BY, if
                    // several root rows existed, which one comes first is not fixed.
                    SqlDataReader reader = new SqlCommand("SELECT * FROM MediaItems WHERE (((MediaItems.company_ID)=" + company_ID.ToString() + ") AND((MediaItems.type)= " + type.ToString() + ") AND ((MediaItems.level)=0) ) ;", SQLcnx).ExecuteReader();
                    while (reader.Read())
                    {
                        res = getMediaItemSQL(ref reader).compteur;
                        break;
                    }
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception e)
            {
                error = "getMediaItemFromIdSQL error=" + e.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                if (SQLcnx != null) 
                {
                    if (SQLcnx.State == System.Data.ConnectionState.Open)
                    {
                        SQLcnx.Close();
                    }
                    SQLcnx.Dispose();
                }
            }
            return res;
        }

       /// <summary>
       /// Returns the row with compteur id within company_ID. The loop overwrites res on each read,
       /// so if several rows matched, the last one read would be returned.
       /// </summary>
       public MediaItems getMediaItemFromIdSQL(int company_ID, int id )
        {
            MediaItems res = null;
            
            SqlConnection SQLcnx = null;
            try 
            {
                SQLcnx = new SqlConnection(myConnectionStringRead);
                if(SQLcnx != null)
                {
                    SQLcnx.Open();
                    SqlDataReader reader = new SqlCommand("SELECT * FROM MediaItems WHERE (((MediaItems.company_ID)=" + company_ID.ToString() + ") AND ((MediaItems.compteur)=" + id.ToString() + ") ) ;", SQLcnx).ExecuteReader();
                    while (reader.Read())
                    {
                        res = getMediaItemSQL(ref reader);
                    }
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception e)
            {
                error = "getMediaItemFromIdSQL error=" + e.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                if (SQLcnx != null) 
                {
                    if (SQLcnx.State == System.Data.ConnectionState.Open)
                    {
                        SQLcnx.Close();
                    }
                    SQLcnx.Dispose();
                }
            }
            return res;
        }

        /// <summary>
        /// Appends the rows at level id for a company to mil and tags each with root and attached.
        /// Passing the same list to several calls gathers several levels into one list, each item
        /// marked with the arguments it was read under.
        /// </summary>
        public List<MediaItems> getMediaItemFromLevelSQL(int company_ID, int id, List<MediaItems> mil = null,string root = "",bool attached = false,string alternativeConnexion = "")
        {
            // A null mil gets a fresh list, so the result is never null.
            if( mil == null)
            {
                mil = new List<MediaItems>();
            }
            MediaItems res = null;

            SqlConnection SQLcnx = null;
            try
            {
                if (alternativeConnexion != "")
                {
                    SQLcnx = new SqlConnection(alternativeConnexion);
                }
                else
                {
                    SQLcnx = new SqlConnection(myConnectionStringRead);
                }
                if (SQLcnx != null)
                {
                    SQLcnx.Open();
                    SqlDataReader reader = new SqlCommand("SELECT * FROM MediaItems WHERE (((MediaItems.company_ID)=" + company_ID.ToString() + ") AND ((MediaItems.level)=" + id.ToString() + ") ) ;", SQLcnx).ExecuteReader();
                    while (reader.Read())
                    {
                        res = getMediaItemSQL(ref reader);
                        // root and attached are not read from the table; every row gets the values
                        // passed in.
                        res.root = root;
                        res.attached = attached;
                        mil.Add(res);
                    }
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception e)
            {
                error = "getMediaItemFromIdSQL error=" + e.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                if (SQLcnx != null)
                {
                    if (SQLcnx.State == System.Data.ConnectionState.Open)
                    {
                        SQLcnx.Close();
                    }
                    SQLcnx.Dispose();
                }
            }

            return mil;
        }

        /// <summary>
        /// Runs the same level query as getMediaItemFromLevelSQL, narrowed to rows whose dirType is
        /// 1, and always fills a new list.
        /// </summary>
        public List<MediaItems> getMediaItemDirectoryFromLevelSQL(int company_ID, int id)
        {
            List<MediaItems> migl = new List<MediaItems>();

            MediaItems res = null;
            
            SqlConnection SQLcnx = null;
            try 
            {
                SQLcnx = new SqlConnection(myConnectionStringRead);
                if(SQLcnx != null)
                {
                    SQLcnx.Open();
                    SqlDataReader reader = new SqlCommand("SELECT * FROM MediaItems WHERE (((MediaItems.company_ID)=" + company_ID.ToString() + ") AND ((MediaItems.level)=" + id.ToString() + ") AND ((MediaItems.dirType)='" + (1).ToString() + "') ) ;", SQLcnx).ExecuteReader();
                    while (reader.Read())
                    {
                        res = getMediaItemSQL(ref reader);
                        migl.Add(res);
                    }
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception e)
            {
                error = "getMediaItemFromIdSQL error=" + e.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                if (SQLcnx != null) 
                {
                    if (SQLcnx.State == System.Data.ConnectionState.Open)
                    {
                        SQLcnx.Close();
                    }
                    SQLcnx.Dispose();
                }
            }
            return migl;
        }

        /// <summary>
        /// Reads the groups at level id from ScheduleGroups and returns those with dirType 1 or
        /// named _webaccess. Each is copied into a MediaItems object that carries only name, level,
        /// compteur, dirType and a type of 0.
        /// </summary>
        public List<MediaItems> getWebAccessGroupSQL(int company_ID, int id)
        {
            List<MediaItems> migl = new List<MediaItems>();

            MediaItems res = null;
            
            SqlConnection SQLcnx = null;
            try 
            {
                SQLcnx = new SqlConnection(myConnectionStringRead);
                if(SQLcnx != null)
                {
                    SQLcnx.Open();
                    
                    string myquery = "SELECT * FROM ScheduleGroups WHERE (((ScheduleGroups.level)=" + id.ToString() + ")) ORDER BY ScheduleGroups.name;";
                    AjouteDebugSQL("getWebAccessGroupSQL query=" + myquery);
                    
                    SqlDataReader reader = new SqlCommand(myquery, SQLcnx).ExecuteReader();
                    List<ScheduleGroups> smg = new List<ScheduleGroups>();
                    
                    while (reader.Read())
                    {
                        ScheduleGroups sg = new ScheduleGroups();
                        // Columns are read by position, so this mapping relies on ScheduleGroups
                        // having exactly this column order under SELECT *. A null column leaves
                        // the matching field at its default.
                        if (!reader.IsDBNull(0)) { sg.compteur = reader.GetInt32(0); }
                        if (!reader.IsDBNull(1)) { sg.level = reader.GetInt32(1); }
                        if (!reader.IsDBNull(2)) { sg.name = reader.GetString(2); }
                        if (!reader.IsDBNull(3)) { sg.company_ID = reader.GetInt32(3); }
                        if (!reader.IsDBNull(4)) { sg.dirType = reader.GetInt32(4); }
                        if (!reader.IsDBNull(5)) { sg._duration = reader.GetInt32(5); }
                        if (!reader.IsDBNull(6)) { sg.title = reader.GetString(6); }
                        if (!reader.IsDBNull(7)) { sg.description = reader.GetString(7); }
                        if (!reader.IsDBNull(8)) { sg.paramSEI = reader.GetString(8); }
                        if (!reader.IsDBNull(9)) { sg.condSEI = reader.GetString(9); }
                        if (!reader.IsDBNull(10)) { sg.lastModified = reader.GetDateTime(10); }

                        // A group is kept if its dirType is 1, or otherwise if its name is exactly
                        // _webaccess; all other groups are dropped.
                        if(sg.dirType == 1)
                        {
                            smg.Add(sg);
                        }
                        else if (sg.name == "_webaccess")
                        {
                            smg.Add(sg);
                        }

                    }
                    reader.Close();
                    reader.Dispose();

                    // smg is never null at this point; the Count test only skips the trace and the
                    // copy when no group qualified.
                    if(smg != null && smg.Count > 0)
                    {
                        AjouteDebugSQL("migl.Count=" + smg.Count.ToString());

                        for (int i = 0; i < smg.Count; i++)
                        {
                            // Only five fields are copied, and type is forced to 0, so callers see
                            // these groups as type-0 media items.
                            res = new MediaItems();
                            res.name = smg[i].name;
                            res.level = smg[i].level;
                            res.compteur = smg[i].compteur;
                            res.dirType = smg[i].dirType;
                            res.type = 0;
                            migl.Add(res);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                error = "getWebAccessGroupSQL error=" + e.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                if (SQLcnx != null) 
                {
                    if (SQLcnx.State == System.Data.ConnectionState.Open)
                    {
                        SQLcnx.Close();
                    }
                    SQLcnx.Dispose();
                }
            }
            return migl;
        }

        /// <summary>
        /// Fetches one row by compteur across all companies, and returns null when the id is absent
        /// or the read fails.
        /// </summary>
        public MediaItems getMediaItemSQL(int numID)
        {
            MediaItems res = null;
            
            SqlConnection SQLcnx = null;
            try 
            {
                SQLcnx = new SqlConnection(myConnectionStringRead);
                if(SQLcnx != null)
                {
                    SQLcnx.Open();
                    SqlDataReader reader = new SqlCommand("SELECT * FROM MediaItems WHERE (((MediaItems.compteur)=" + numID.ToString() + "));", SQLcnx).ExecuteReader();
                    // Uses if rather than while, so only the first row is used even if the id
                    // occurred more than once.
                    if (reader.Read())
                    {
                        res = getMediaItemSQL(ref reader);
                    }
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception e)
            {
                // The message is prefixed with the class's fromWho field rather than with this
                // method's name.
                error = fromWho + " getMediaItemCE:" + e.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                if (SQLcnx != null) 
                {
                    if (SQLcnx.State == System.Data.ConnectionState.Open)
                    {
                        SQLcnx.Close();
                    }
                    SQLcnx.Dispose();
                }
            }

            return res;
        }

        /// <summary>
        /// Moves an item under another parent by rewriting its level. The write goes through
        /// myConnectionString, unlike the reads above, which use myConnectionStringRead.
        /// </summary>
        public void updateLevelMediaItemsSQL(int compteur, int level)
        {
            SqlConnection SQLcnx = null;
            try 
            {
                SQLcnx = new SqlConnection(myConnectionString);
                if(SQLcnx != null)
                {
                    SQLcnx.Open();

                    SqlCommand extracmd = new SqlCommand("UPDATE MediaItems SET MediaItems.[level]='" + level.ToString() + "' WHERE ((MediaItems.[compteur])=" + compteur.ToString() + ");", SQLcnx);
                    // The affected-row count is ignored, so an unknown compteur changes nothing
                    // and reports no error.
                    extracmd.ExecuteNonQuery();
                    extracmd.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("updateLevelMediaItems error: "+error);
            }
            finally
            {
                if (SQLcnx != null) 
                {
                    if (SQLcnx.State == System.Data.ConnectionState.Open)
                    {
                        SQLcnx.Close();
                    }
                    SQLcnx.Dispose();
                }
            }
        }

        /// <summary>
        /// Records a user action, stamped with the local time, through logsInsertSQL on the write
        /// connection.
        /// </summary>
        public void addUserLogSQL(int idUser, int idElt, int type, string Param1, string Param2)
        {
            SqlConnection SQLcnx = null;
            try 
            {
                SQLcnx = new SqlConnection(myConnectionString);
                if(SQLcnx != null)
                {
                    SQLcnx.Open();

                    // With idUser 0 no log entry is written, although the connection has already
                    // been opened; the finally block still closes it.
                    if (idUser != 0)
                    {
                        logs lo = new logs();
                        lo.dt = DateTime.Now;
                        lo.idElt = idElt;
                        lo.idUser = idUser;
                        lo.type = type;
                        lo.Param1 = Param1;
                        lo.Param2 = Param2;
                        // logsInsertSQL is handed the already-open connection, so this call has to
                        // happen before the finally block closes it.
                        logsInsertSQL(SQLcnx, lo);
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("addUserLog error: "+error);
            }
            finally
            {
                if (SQLcnx != null) 
                {
                    if (SQLcnx.State == System.Data.ConnectionState.Open)
                    {
                        SQLcnx.Close();
                    }
                    SQLcnx.Dispose();
                }
            }
        }
    }
}
