/*
 * Reads and updates rows of the MediaItems table in SQL Server, and turns each row into a
 * MediaItems object through the ordinal-based mapper getMediaItemSQL(ref SqlDataReader), which
 * every MediaItems query here shares. Each public method opens its own SqlConnection, runs one
 * command, maps or filters the rows in C#, and closes and disposes the connection in a finally
 * block. Reads use myConnectionStringRead and writes use myConnectionString. On any exception the
 * message is stored in the shared error field and logged through TVT.AjouteDebug, and the method
 * returns its default: 0, null or an empty list. Several methods also log elapsed milliseconds
 * when TVT.traceDuration is set.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Maps the reader's current row to a new MediaItems by column position, so it depends on
        /// the column order that SELECT * returns from MediaItems. The caller must already have
        /// called Read() and must not advance the reader while this runs. A NULL column leaves that
        /// field at the default MediaItems gives it. Calling it twice on the same row gives two
        /// equal, separate objects.
        /// </summary>
        public MediaItems getMediaItemSQL(ref SqlDataReader myReader)
        {
            MediaItems mi = new MediaItems();
            if (!myReader.IsDBNull(0))
                mi.compteur = myReader.GetInt32(0);
            if (!myReader.IsDBNull(1))
                mi.type = myReader.GetInt32(1);
            if (!myReader.IsDBNull(2))
                mi.level = myReader.GetInt32(2);
            if (!myReader.IsDBNull(3))
                mi.name = myReader.GetString(3);
            if (!myReader.IsDBNull(4))
                mi.dirType = myReader.GetInt32(4);
            if (!myReader.IsDBNull(5))
                mi.title = myReader.GetString(5);
            if (!myReader.IsDBNull(6))
                mi.description = myReader.GetString(6);
            if (!myReader.IsDBNull(7))
                mi.subtype = myReader.GetString(7);
            if (!myReader.IsDBNull(8))
                mi.sizex = myReader.GetInt32(8);
            if (!myReader.IsDBNull(9))
                mi.sizey = myReader.GetInt32(9);
            if (!myReader.IsDBNull(10))
                mi.lastModified = myReader.GetDateTime(10);
            if (!myReader.IsDBNull(11))
                mi.company_ID = myReader.GetInt32(11);
            if (!myReader.IsDBNull(13))
                mi.duration = myReader.GetInt32(13);
            if (!myReader.IsDBNull(14))
                mi.paramSEI = myReader.GetString(14);
            if (!myReader.IsDBNull(15))
                mi.condSEI = myReader.GetString(15);
            if (!myReader.IsDBNull(16))
                mi.descriptionRTF = myReader.GetString(16);
            if (!myReader.IsDBNull(17))
                mi._typeIDRens = myReader.GetInt32(17);
            if (!myReader.IsDBNull(18))
                mi.realName = myReader.GetString(18);
            if (!myReader.IsDBNull(19))
                mi.created = myReader.GetDateTime(19);
            if (!myReader.IsDBNull(20))
                mi.encoded = myReader.GetInt32(20);
            if (!myReader.IsDBNull(21))
                mi.masterLevel = myReader.GetInt32(21);
            if (!myReader.IsDBNull(22))
                mi.Param6 = myReader.GetString(22);
            if (!myReader.IsDBNull(23))
                mi.canvaId = myReader.GetString(23);
            if (!myReader.IsDBNull(24))
                mi.createdBy = myReader.GetString(24);
            if (!myReader.IsDBNull(25))
                mi.lastModifiedBy = myReader.GetString(25);
            // Marks the object as unchanged, because it has just been loaded from the database.
            mi.change = false;
            return mi;
        }
        /// <summary>
        /// Returns the compteur of the first item at the given level and type whose name matches,
        /// ignoring case, or 0 if none matches or the query fails. Level and type filter in SQL,
        /// but the name comparison runs in C# over every returned row.
        /// </summary>
        public int chercheMediaItemIDFromNameSQL(string name, int level, int type)
        {
            int ret = 0;
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(myConnectionStringRead);
                if (conn != null)
                {
                    conn.Open();
                    SqlDataReader myReader;
                    string sql = "SELECT * FROM MediaItems WHERE ";
                    sql += "(";
                    sql += "(";
                    sql += "(MediaItems.level)=" + level.ToString();
                    sql += ") AND (";
                    sql += "(MediaItems.type)=" + type.ToString();
                    sql += ")";
                    sql += ")";
                    // Ordering by compteur means that when several rows share a name, the match
                    // with the lowest compteur wins.
                    sql += " ORDER BY MediaItems.compteur;";
                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Connection = conn;
                    myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        MediaItems mi = getMediaItemSQL(ref myReader);
                        // Ordinal ignore-case comparison: "Intro.MP4" matches "intro.mp4". A NULL
                        // name column leaves mi.name at its default, and a null name compared with
                        // a null argument also counts as equal.
                        if (string.Compare(mi.name, name, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            ret = mi.compteur;
                            break;
                        }
                    }
                    // Reached only on success. After a break the remaining rows are left unread,
                    // and closing the reader discards them.
                    myReader.Close();
                    myReader.Dispose();

                }
            }
            catch (Exception ex)
            {
                // The stored error uses the same text as the ID lookup, so the log alone does not
                // tell the two name lookups apart.
                this.error = "chercheMediaItemIDFromNameSQL error=" + ex.Message;
                TVT.AjouteDebug(error);
            }
            finally
            {
                // Runs on success and on failure. The State check avoids closing a connection
                // whose Open() threw.
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
            return ret;
        }
        /// <summary>
        /// Same query and name match as chercheMediaItemIDFromNameSQL, but returns the whole
        /// matching MediaItems, or null when nothing matches or an error occurs.
        /// </summary>
        public MediaItems chercheMediaItemFromNameSQL(string name, int level, int type)
        {
            MediaItems ret = null;
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(myConnectionStringRead);
                if (conn != null)
                {
                    conn.Open();
                    SqlDataReader myReader;
                    string sql = "SELECT * FROM MediaItems WHERE ";
                    sql += "(";
                    sql += "(";
                    sql += "(MediaItems.level)=" + level.ToString();
                    sql += ") AND (";
                    sql += "(MediaItems.type)=" + type.ToString();
                    sql += ")";
                    sql += ")";
                    sql += " ORDER BY MediaItems.compteur;";
                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Connection = conn;
                    myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        MediaItems mi = getMediaItemSQL(ref myReader);
                        if (string.Compare(mi.name, name, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            ret = mi;
                            break;
                        }
                    }
                    myReader.Close();
                    myReader.Dispose();

                }
            }
            catch (Exception ex)
            {
                this.error = "chercheMediaItemIDFromNameSQL error=" + ex.Message;
                TVT.AjouteDebug(error);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
            return ret;
        }
        /// <summary>
        /// Same level and type query, but compares the name argument with each row's title,
        /// ignoring case, and returns the first match in compteur order, or null.
        /// </summary>
        public MediaItems chercheMediaItemFromTitleSQL(string name, int level, int type)
        {
            MediaItems ret = null;
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(myConnectionStringRead);
                if (conn != null)
                {
                    conn.Open();
                    SqlDataReader myReader;
                    string sql = "SELECT * FROM MediaItems WHERE ";
                    sql += "(";
                    sql += "(";
                    sql += "(MediaItems.level)=" + level.ToString();
                    sql += ") AND (";
                    sql += "(MediaItems.type)=" + type.ToString();
                    sql += ")";
                    sql += ")";
                    sql += " ORDER BY MediaItems.compteur;";
                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Connection = conn;
                    myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        if (string.Compare(getMediaItemSQL(ref myReader).title, name, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            ret = getMediaItemSQL(ref myReader);
                            break;
                        }
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                this.error = "chercheMediaItemIDFromTitleSQL error=" + ex.Message;
                TVT.AjouteDebug(error);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
            return ret;
        }
        /// <summary>
        /// Searches items by full-text prefix over name and title, optionally inside several
        /// directories and optionally limited to a creation window. It returns the matches ordered
        /// by name. The result is null, not an empty list, when no rows match or the query fails,
        /// so callers must check for null.
        /// </summary>
        public List<MediaItems> chercheMediaItemFromTextSQL(string name, int type, int level, bool subDir, string listSubDirs, List<int> subDirs, int createDateMode)
        {
            int start = System.Environment.TickCount & Int32.MaxValue;

            List<MediaItems> ret = null;
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(myConnectionStringRead);
                if (conn != null)
                {
                    conn.Open();
                    SqlDataReader myReader;
                    string sql = "";
                    string sqlDate = "";
                    string sqlName = "";
                    if (createDateMode != 0)
                        sqlDate = " AND ((MediaItems.created)>=@maDate) AND ((MediaItems.created)<=@maDate1)";
                    // Null or empty text adds no text filter, so every item at the level and type
                    // is returned. CONTAINS requires a SQL Server full-text index covering name
                    // and title.
                    if (name != null && name != "")
                        sqlName = " AND Contains((name, title),@searchText)";
                    // When subDir is set, the level argument is ignored and the directory ids come
                    // from listSubDirs.
                    if (subDir)
                    {
                        List<string> safeSubDirs = new List<string>();
                        if (listSubDirs != null)
                        {
                            // Each comma-separated part is trimmed and parsed as an int, and only
                            // parsed values are written back into the SQL. For example, "3, 7,abc"
                            // becomes "3,7", giving level IN (3,7).
                            foreach (string part in listSubDirs.Split(','))
                            {
                                int dirId;
                                if (int.TryParse(part.Trim(), out dirId))
                                    safeSubDirs.Add(dirId.ToString());
                            }
                        }
                        sql = "SELECT * FROM MediaItems WHERE " + "(" + "((MediaItems.level) IN (" + string.Join(",", safeSubDirs) + ")) AND ((MediaItems.type)=" + type.ToString() + ") " + sqlName + sqlDate + ") ORDER BY MediaItems.name;";
                    }
                    else
                        sql = "SELECT * FROM MediaItems WHERE " + "(" + "((MediaItems.level)=" + level.ToString() + ") AND ((MediaItems.type)=" + type.ToString() + ") " + sqlName + sqlDate + ") ORDER BY MediaItems.name;";

                    // Logs the full SQL text before execution. The search text and dates appear
                    // only as parameter names.
                    TVT.AjouteDebug(sql);

                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Connection = conn;
                    if (name != null && name != "")
                        myCommand.Parameters.Add("@searchText", SqlDbType.NVarChar).Value = "\"" + name + "*\"";
                    if (createDateMode != 0)
                    {
                        // These are the values used for any createDateMode other than 1, 2 or 3.
                        // They make both bounds the same instant, so only rows created exactly
                        // then pass.
                        DateTime date = new DateTime(1900, 1, 1);
                        DateTime date1 = new DateTime(1900, 1, 1);

                        switch (createDateMode)
                        {
                            //day
                            case 1:
                                DateTime dt = DateTime.Now;
                                // Today: from midnight today to midnight tomorrow. Because the
                                // upper bound uses <=, a row created exactly at the next midnight
                                // is also included.
                                date = new DateTime(dt.Year, dt.Month, dt.Day);
                                date1 = date.AddDays(1);
                                break;
                            //3 days
                            case 2:
                                dt = DateTime.Now;
                                dt = dt.AddDays(-3);
                                // Starts at midnight three days ago and adds four days, so the
                                // window ends at midnight tomorrow. It covers the three previous
                                // days plus today.
                                date = new DateTime(dt.Year, dt.Month, dt.Day);
                                date1 = date.AddDays(4);
                                break;
                            //current week
                            case 3:
                                dt = DateTime.Now;
                                // Converts DayOfWeek, where Sunday is 0, into days since Monday.
                                // Sunday gives 6, Monday 0 and Thursday 3, so subtracting iday
                                // always lands on this week's Monday.
                                int iday = (int)dt.DayOfWeek;
                                if (iday == 0)
                                    iday = 6;
                                else
                                    iday = iday - 1;
                                if (iday != 0)
                                    dt = dt.AddDays(-iday);
                                date = new DateTime(dt.Year, dt.Month, dt.Day);
                                // Eight days from Monday midnight ends at Tuesday midnight of the
                                // following week, so the window is Monday through the next Monday
                                // inclusive.
                                date1 = date.AddDays(8);
                                break;

                        }
                        myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = date;
                        myCommand.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = date1;
                        // Logs only the date parts. The bounds themselves are always midnights
                        // because they are built from year, month and day.
                        TVT.AjouteDebug("date=" + date.ToShortDateString() + " date1=" + date1.ToShortDateString());
                    }
                    myReader = myCommand.ExecuteReader();

                    while (myReader.Read())
                    {
                        MediaItems mi = getMediaItemSQL(ref myReader);
                        // The list is created on the first row, which is what keeps the result
                        // null when the query returns nothing.
                        if (ret == null)
                            ret = new List<MediaItems>();
                        ret.Add(mi);
                    }
                    myReader.Close();
                    myReader.Dispose();
                    TVT.AjouteDebug("count=" + (ret != null ? ret.Count : 0).ToString());
                    int tc = (System.Environment.TickCount & Int32.MaxValue) - start;
                    TVT.AjouteDebug("chercheMediaItemFromTextSQL duration:" + tc.ToString() + "ms");
                }
            }
            catch (Exception ex)
            {
                this.error = "chercheMediaItemFromTextSQL error=" + ex.Message;
                TVT.AjouteDebug(error);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
            return ret;
        }
        /// <summary>
        /// Returns MediaItems rows filtered by company and type. The result is always a list, which
        /// is empty when there are no rows or when an error occurs.
        /// </summary>
        public List<MediaItems> getMediaItemsListSQL(int company_ID, TVTUser user, int type)
        {
            List<MediaItems> ret = new List<MediaItems>();
            SqlConnection conn = null;
            int start = System.Environment.TickCount & Int32.MaxValue;
            bool withH = false;
            if (user != null)
            {
                if (user.headLevelDesigns != 0)
                    withH = true;
                if (user.headLevelVideos != 0)
                    withH = true;
                if (user.headLevelTemplates != 0)
                    withH = true;
                if (user.headLevelDatabase != 0)
                    withH = true;
                if (user.headLevelTemplates1b != 0)
                    withH = true;
            }
            withH = false;
            try
            {
                conn = new SqlConnection(myConnectionStringRead);
                if (conn != null)
                {
                    conn.Open();
                    SqlDataReader myReader;
                    string mySql = "";
                    // type is offset by one: 0 means all types, and any other value n filters
                    // MediaItems.type = n-1. For example, passing 1 selects type 0.
                    if (type != 0)
                    {
                        type--;
                        // company_ID 0 drops the company filter. Only the branches that filter by
                        // company order the rows by compteur, so the other branches return rows in
                        // whatever order the server produces.
                        if (company_ID != 0)
                            mySql = "SELECT * FROM MediaItems WHERE (" + "(" + "(MediaItems.company_ID)=" + company_ID.ToString() + ") AND ((MediaItems.type)=" + type.ToString() + ") " + ") ORDER BY MediaItems.compteur;";
                        else
                            mySql = "SELECT * FROM MediaItems WHERE " + "(" + "(MediaItems.type)=" + type.ToString() + ");";
                    }
                    else
                    {
                        if (company_ID != 0)
                            mySql = "SELECT * FROM MediaItems WHERE " + "(" + "(MediaItems.company_ID)=" + company_ID.ToString() + ")" + " ORDER BY MediaItems.compteur;";
                        else
                            mySql = "SELECT * FROM MediaItems;";
                    }

                    SqlCommand myCommand = new SqlCommand(mySql);
                    myCommand.Connection = conn;
                    myReader = myCommand.ExecuteReader();

                    while (myReader.Read())
                    {
                        MediaItems mi = getMediaItemSQL(ref myReader);
                        bool go = true;
                        //security
                        if (mi.level != 0)
                        {
                            if (withH)
                            {
                                switch (mi.type)
                                {
                                    //Designs
                                    case 0:
                                        if (user.headLevelDesigns != 0 && mi.masterLevel != user.headLevelDesigns)
                                            go = false;
                                        break;
                                    //videos
                                    case 1:
                                        if (user.headLevelVideos != 0 && mi.masterLevel != user.headLevelVideos)
                                            go = false;
                                        break;
                                    //Templates
                                    case 4:
                                        if (user.headLevelTemplates != 0 && mi.masterLevel != user.headLevelTemplates)
                                            go = false;
                                        break;
                                    //Database
                                    case 5:
                                        if (user.headLevelDatabase != 0 && mi.masterLevel != user.headLevelDatabase)
                                            go = false;
                                        break;
                                    //Templates1b
                                    case 6:
                                        if (user.headLevelTemplates1b != 0 && mi.masterLevel != user.headLevelTemplates1b)
                                            go = false;
                                        break;

                                }
                            }

                        }
                        // go starts as true and only the masterLevel checks can clear it.
                        if (go)
                            ret.Add(mi);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                this.error = "getMediaItemsListSQL error=" + ex.Message;
                TVT.AjouteDebug(error);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
            // Timing is logged after the finally block, so it also covers failed runs.
            if (TVT.traceDuration)
            {
                int tc = (System.Environment.TickCount & Int32.MaxValue) - start;
                TVT.AjouteDebug("getMediaItemsList: duration of SQL: " + tc.ToString() + "ms");
            }
            return ret;
        }
        /// <summary>
        /// Looks for an item with exactly this name among the given company's items of one type in
        /// directory dirID. The name comparison is case-sensitive, unlike the name lookups above.
        /// </summary>
        public MediaItems findIfMediasIsAllreadyHereSQL(int company_ID, int dirID, string file, int type)
        {
            MediaItems mi = null;
            SqlConnection conn = null;
            int start = System.Environment.TickCount & Int32.MaxValue;
            try
            {
                conn = new SqlConnection(myConnectionStringRead);
                if (conn != null)
                {
                    conn.Open();
                    SqlDataReader myReader;
                    string mySql = "SELECT * FROM MediaItems WHERE (" + "(" + "(MediaItems.company_ID)=" + company_ID.ToString() + ") AND" + "(" + "(MediaItems.type)= " + type.ToString() + ") AND " + "((MediaItems.level)=" + dirID.ToString() + ") " + ") ;";
                    SqlCommand myCommand = new SqlCommand(mySql);
                    myCommand.Connection = conn;
                    myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        mi = getMediaItemSQL(ref myReader);
                        if (mi.name == file)
                            return mi;
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                this.error = "findIfMediasIsAllreadyHereSQL error=" + ex.Message;
                TVT.AjouteDebug(error);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int tc = (System.Environment.TickCount & Int32.MaxValue) - start;
                TVT.AjouteDebug("findIfMediasIsAllreadyHereSQL: duration of SQL: " + tc.ToString() + "ms");
            }
            // Reached when no row matches or an error occurs. The last row mapped into mi is not
            // returned.
            return null;
        }
        /// <summary>
        /// Returns the compteur of the first level-0 item for the company and type, or 0 when there
        /// is none. If several level-0 rows exist, which one comes first depends on the server,
        /// because the query has no ORDER BY.
        /// </summary>
        public int getRootMediaItemIDSQL(int company_ID, int type)
        {
            int ret = 0;
            SqlConnection conn = null;
            int start = System.Environment.TickCount & Int32.MaxValue;
            try
            {
                conn = new SqlConnection(myConnectionStringRead);
                if (conn != null)
                {
                    conn.Open();
                    SqlDataReader myReader;
                    string mySql = "SELECT * FROM MediaItems WHERE (" + "(" + "(MediaItems.company_ID)=" + company_ID.ToString() + ") AND" + "(" + "(MediaItems.type)= " + type.ToString() + ") AND " + "((MediaItems.level)=" + 0.ToString() + ") " + ") ;";
                    SqlCommand myCommand = new SqlCommand(mySql);
                    myCommand.Connection = conn;
                    myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        // The break stops at the first row.
                        ret = getMediaItemSQL(ref myReader).compteur;
                        break;
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                this.error = "getMediaItemFromIdSQL error=" + ex.Message;
                TVT.AjouteDebug(error);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int tc = (System.Environment.TickCount & Int32.MaxValue) - start;
                TVT.AjouteDebug("getMediaItemFromIdSQL: duration of SQL: " + tc.ToString() + "ms");
            }
            return ret;
        }
        /// <summary>
        /// Looks up one item by compteur, restricted to the company, and returns null when it
        /// belongs to another company or does not exist.
        /// </summary>
        public MediaItems getMediaItemFromIdSQL(int company_ID, int id)
        {
            MediaItems ret = null;
            SqlConnection conn = null;
            int start = System.Environment.TickCount & Int32.MaxValue;
            try
            {
                conn = new SqlConnection(myConnectionStringRead);
                if (conn != null)
                {
                    conn.Open();
                    SqlDataReader myReader;
                    string mySql = "SELECT * FROM MediaItems WHERE (" + "(" + "(MediaItems.company_ID)=" + company_ID.ToString() + ") AND " + "((MediaItems.compteur)=" + id.ToString() + ") " + ") ;";
                    SqlCommand myCommand = new SqlCommand(mySql);
                    myCommand.Connection = conn;
                    myReader = myCommand.ExecuteReader();
                    // If more than one row matched, the last row read would be the one returned.
                    while (myReader.Read())
                    {
                        ret = getMediaItemSQL(ref myReader);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                this.error = "getMediaItemFromIdSQL error=" + ex.Message;
                TVT.AjouteDebug(error);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int tc = (System.Environment.TickCount & Int32.MaxValue) - start;
                TVT.AjouteDebug("getMediaItemFromIdSQL: duration of SQL: " + tc.ToString() + "ms");
            }
            return ret;
        }
        /// <summary>
        /// Lists every item at the given level for the company, whatever its type or dirType, in no
        /// particular order. The result is empty when there are none.
        /// </summary>
        public List<MediaItems> getMediaItemFromLevelSQL(int company_ID, int id)
        {
            List<MediaItems> ret = new List<MediaItems>();
            MediaItems mi = null;
            SqlConnection conn = null;
            int start = System.Environment.TickCount & Int32.MaxValue;
            try
            {
                conn = new SqlConnection(myConnectionStringRead);
                if (conn != null)
                {
                    conn.Open();
                    SqlDataReader myReader;
                    string mySql = "SELECT * FROM MediaItems WHERE (" + "(" + "(MediaItems.company_ID)=" + company_ID.ToString() + ") AND " + "((MediaItems.level)=" + id.ToString() + ") " + ") ;";
                    SqlCommand myCommand = new SqlCommand(mySql);
                    myCommand.Connection = conn;
                    myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        mi = getMediaItemSQL(ref myReader);
                        ret.Add(mi);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                this.error = "getMediaItemFromIdSQL error=" + ex.Message;
                TVT.AjouteDebug(error);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int tc = (System.Environment.TickCount & Int32.MaxValue) - start;
                TVT.AjouteDebug("getMediaItemFromIdSQL: duration of SQL: " + tc.ToString() + "ms");
            }
            return ret;
        }

        /// <summary>
        /// Like getMediaItemFromLevelSQL, but keeps only rows whose dirType is 1.
        /// </summary>
        public List<MediaItems> getMediaItemDirectoryFromLevelSQL(int company_ID, int id)
        {
            List<MediaItems> ret = new List<MediaItems>();
            MediaItems mi = null;
            SqlConnection conn = null;
            int start = System.Environment.TickCount & Int32.MaxValue;
            try
            {
                conn = new SqlConnection(myConnectionStringRead);
                if (conn != null)
                {
                    conn.Open();
                    SqlDataReader myReader;
                    // dirType is compared with the quoted literal '1'. SQL Server converts it
                    // implicitly when the column is numeric.
                    string mySql = "SELECT * FROM MediaItems WHERE (" + "(" + "(MediaItems.company_ID)=" + company_ID.ToString() + ") AND " + "((MediaItems.level)=" + id.ToString() + ") AND " + "((MediaItems.dirType)='" + 1.ToString() + "') " + ") ;";
                    SqlCommand myCommand = new SqlCommand(mySql);
                    myCommand.Connection = conn;
                    myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        mi = getMediaItemSQL(ref myReader);
                        ret.Add(mi);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                this.error = "getMediaItemFromIdSQL error=" + ex.Message;
                TVT.AjouteDebug(error);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int tc = (System.Environment.TickCount & Int32.MaxValue) - start;
                TVT.AjouteDebug("getMediaItemFromIdSQL: duration of SQL: " + tc.ToString() + "ms");
            }
            return ret;
        }

        /// <summary>
        /// Reads ScheduleGroups rows, not MediaItems, at level id, sorted by name. It keeps those
        /// with dirType 1 or the name "_webaccess" and returns them converted into minimal
        /// MediaItems objects.
        /// </summary>
        public List<MediaItems> getWebAccessGroupSQL(int company_ID, int id)
        {
            List<MediaItems> ret = new List<MediaItems>();
            MediaItems mi = null;
            SqlConnection conn = null;
            int start = System.Environment.TickCount & Int32.MaxValue;
            try
            {
                conn = new SqlConnection(myConnectionStringRead);
                if (conn != null)
                {
                    conn.Open();
                    SqlDataReader myReader;
                    // Only the level filters the query. The company_ID argument does not appear in
                    // it.
                    string sql = "SELECT * FROM ScheduleGroups WHERE (((ScheduleGroups.level)=" + id.ToString() + "))";
                    sql += " ORDER BY ScheduleGroups.name;";
                    TVT.AjouteDebug("getWebAccessGroupSQL query=" + sql);
                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Connection = conn;
                    myReader = myCommand.ExecuteReader();
                    List<ScheduleGroups> migl = new List<ScheduleGroups>();
                    while (myReader.Read())
                    {
                        // ScheduleGroups has its own column layout, so it is mapped here by
                        // position rather than through getMediaItemSQL.
                        ScheduleGroups sg = new ScheduleGroups();
                        if (!myReader.IsDBNull(0))
                            sg.compteur = myReader.GetInt32(0);
                        if(!myReader.IsDBNull(1))
                            sg.level = myReader.GetInt32(1);
                        if (!myReader.IsDBNull(2))
                            sg.name = myReader.GetString(2);
                        if (!myReader.IsDBNull(3))
                            sg.company_ID = myReader.GetInt32(3);
                        if (!myReader.IsDBNull(4))
                            sg.dirType = myReader.GetInt32(4);
                        if (!myReader.IsDBNull(5))
                            sg._duration = myReader.GetInt32(5);
                        if (!myReader.IsDBNull(6))
                            sg.title = myReader.GetString(6);
                        if (!myReader.IsDBNull(7))
                            sg.description = myReader.GetString(7);
                        if (!myReader.IsDBNull(8))
                            sg.paramSEI = myReader.GetString(8);
                        if (!myReader.IsDBNull(9))
                            sg.condSEI = myReader.GetString(9);
                        if (!myReader.IsDBNull(10))
                            sg.lastModified = myReader.GetDateTime(10);
                        // A row is kept if it is a directory (dirType 1) or if it is the group
                        // named exactly "_webaccess", compared case-sensitively.
                        if (sg.dirType == 1)
                            migl.Add(sg);
                        else if (sg.name == "_webaccess")
                            migl.Add(sg);
                    }
                    myReader.Close();
                    myReader.Dispose();
                    // The reader is already closed here, so this conversion needs only the
                    // in-memory list.
                    if(migl != null && migl.Count > 0)
                    {
                        TVT.AjouteDebug("migl.Count="+migl.Count.ToString());
                        for(int i = 0;i< migl.Count;i++)
                        {
                            // Only name, level, compteur and dirType are copied. Every converted
                            // item gets type 0, and all other MediaItems fields keep their
                            // defaults.
                            mi = new MediaItems();
                            mi.name = migl[i].name;
                            mi.level = migl[i].level;
                            mi.compteur = migl[i].compteur;
                            mi.dirType = migl[i].dirType;
                            mi.type = 0;
                            ret.Add(mi);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.error = "getWebAccessGroupSQL error=" + ex.Message;
                TVT.AjouteDebug(error);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int tc = (System.Environment.TickCount & Int32.MaxValue) - start;
                TVT.AjouteDebug("getWebAccessGroupSQL: duration of SQL: " + tc.ToString() + "ms");
            }
            return ret;
        }
        /// <summary>
        /// Loads one item by compteur across all companies and returns null when no row exists or
        /// the query fails. This overload differs from the reader-based mapper only by its int
        /// parameter.
        /// </summary>
        public MediaItems getMediaItemSQL(int numID)
        {
            MediaItems mi = null;
            SqlConnection conn = null;
            int start = System.Environment.TickCount & Int32.MaxValue;
            try
            {
                conn = new SqlConnection(myConnectionStringRead);
                if (conn != null)
                {
                    conn.Open();
                    SqlDataReader myReader;
                    string mySql = "SELECT * FROM MediaItems WHERE " + "(" + "((MediaItems.compteur)=" + numID.ToString() + ")" + ");";
                    SqlCommand myCommand = new SqlCommand(mySql);
                    myCommand.Connection = conn;
                    myReader = myCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        mi = getMediaItemSQL(ref myReader);
                    }
                    myReader.Close();
                    myReader.Dispose();

                }
            }
            catch (Exception ex)
            {
                // The error text is prefixed with fromWho, a field shared by this class, so the
                // log shows whatever caller last set it.
                this.error = fromWho + " getMediaItemCE:" + ex.Message;
                TVT.AjouteDebug(error);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int tc = (System.Environment.TickCount & Int32.MaxValue) - start;
                TVT.AjouteDebug("getMediaItem: duration of SQL: " + tc.ToString() + "ms");
            }
            return mi;
        }
        /// <summary>
        /// Moves an item to another level by rewriting its level column. Unlike the lookups here,
        /// it uses the write connection string.
        /// </summary>
        public void updateLevelMediaItemsSQL(int compteur, int level)
        {
            SqlConnection conn = null;
            int start = System.Environment.TickCount & Int32.MaxValue;
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    // The new level is sent as a quoted string and converted by the server. The
                    // WHERE clause matches a single compteur, so at most the rows with that id
                    // change.
                    SqlCommand myCommand2 = new SqlCommand("UPDATE MediaItems SET MediaItems.[level]='" + level.ToString() + "' WHERE ((MediaItems.[compteur])=" + compteur.ToString() + ");");
                    myCommand2.Connection = conn;
                    // The affected-row count is ignored, so an unknown compteur completes
                    // silently.
                    myCommand2.ExecuteNonQuery();
                    myCommand2.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("updateLevelMediaItems error: " + error);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int tc = (System.Environment.TickCount & Int32.MaxValue) - start;
                TVT.AjouteDebug("updateLevelMediaItems: duration of SQL: " + tc.ToString() + "ms");
            }
        }
        /// <summary>
        /// Writes one user log entry through logsInsertSQL, reusing the connection opened here. An
        /// idUser of 0 writes nothing, although the connection is still opened and closed.
        /// </summary>
        public void addUserLogSQL(int idUser, int idElt, int type, string Param1, string Param2)
        {
            SqlConnection conn = null;
            int start = System.Environment.TickCount;
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    if (idUser != 0)
                    {
                        logs l = new logs();
                        // The timestamp is the local time of the machine running this code, not
                        // the database server's clock.
                        l.dt = DateTime.Now;
                        l.idElt = idElt;
                        l.idUser = idUser;
                        l.type = type;
                        l.Param1 = Param1;
                        l.Param2 = Param2;
                        // logsInsertSQL receives an already open connection and runs before the
                        // finally block closes it. An exception it throws is caught below and
                        // logged as an addUserLog error.
                        logsInsertSQL(conn, l);
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("addUserLog error: " + error);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
        }
    }
}
