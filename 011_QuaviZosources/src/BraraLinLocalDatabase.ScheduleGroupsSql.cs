/*
 * Reads and writes schedule groups and schedule levels in SQL Server tables for one partial class.
 * Each public method opens its own SqlConnection, using myConnectionString for writes and
 * myConnectionStringRead for reads, then closes and disposes it in a finally block. Failures never
 * reach the caller: the message is stored in the shared error field, passed to AjouteDebugSQL, and
 * the method returns 0, null or whatever list it had built so far. Readers map ScheduleGroups
 * columns by position 0 to 10, and the recursive group delete and the level purge each reuse one
 * open connection across several commands.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO.Compression;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Text;

using Chilkat;
using TELREVEXCrypt;




namespace QuaviZo.sources
{
    /// <summary>
    /// interface avec la base de donnée locale (ecriture)
    /// </summary>
    public partial class BraraLinLocalDatabase
    {
        /// <summary>
        /// efface tous les schedules d'un level
        /// </summary>
        /// <param name="id"></param>
        /// <param name="except"></param>
        public void deleteAllSchedulesForLevel2SQL(int id,int except)
        {
            // Deletes every schedule whose SLevel equals id, except the one whose ID equals
            // except; IDs that are NULL or 0 are skipped. Example: level 5 holds schedules 12, 13
            // and 14 and except is 13, so only 12 and 14 are deleted. With except = 0, every
            // nonzero schedule of the level is deleted.
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    List<int> tabScheduleID = new List<int>();

                    // The IDs are collected into a list first, and the reader is closed before any
                    // deletion starts. A connection with an open SqlDataReader cannot run other
                    // commands unless MARS is enabled, and detruitScheduleSQL reuses this same
                    // connection.
                    SqlDataReader myOldReader = new SqlCommand("SELECT * FROM Schedules WHERE ((Schedules.SLevel)=" + id.ToString() + ");")
                    { Connection = myConnection }.ExecuteReader();
                    while (myOldReader.Read())
                    {
                        int ScheduleID = 0;

                        if (!myOldReader.IsDBNull(0))
                            ScheduleID = myOldReader.GetInt32(0);
                        // A schedule is kept in the list only when it has a real ID that differs
                        // from except.
                        if (ScheduleID != 0 && (ScheduleID != except))
                            tabScheduleID.Add(ScheduleID);
                        
                    }
                    myOldReader.Close();
                    myOldReader.Dispose();
                    for (int i = 0; i < tabScheduleID.Count; i++)
                    {
                        // Each deletion runs on the shared connection passed by ref. If one
                        // deletion throws, the loop stops and control goes to catch. The deletions
                        // already made stay in place, because no transaction wraps them.
                        detruitScheduleSQL(ref myConnection, tabScheduleID[i], 0,0);
                    }


                }

            }
            catch (Exception ex)
            {
                // The caller gets no exception and learns of the failure only through the error
                // field.
                error = ex.Message;
                AjouteDebugSQL("deleteAllSchedulesForLevelSQL error=" + error);
            }
            finally
            {
                // Close the connection if it is open
                if (myConnection != null)
                {
                    // Runs on success and on failure alike, including when Open itself threw. The
                    // connection is closed only if it actually reached the Open state, and it is
                    // disposed in every case.
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }

                    myConnection.Dispose();
                    myConnection = null;

                }

            }
        }
        

        /// <summary>
        /// Inserts a ScheduleLevels row and returns its new identity, or 0 if anything fails. The
        /// master argument goes into the level column, masterLevel into masterLevel, and company_ID
        /// into company_ID.
        /// </summary>
        public int ScheduleLevelsAddSubLevelSQL(int company_ID,int master, string name, string paramSL,int masterLevel)
        {
            int res = 0;
            SqlConnection myConnection = null;
            try 
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The numeric values are concatenated into the text as quoted literals, while
                    // name and paramSL are sent as parameters.
                    String sql = "INSERT INTO ScheduleLevels([name],[level],[masterLevel],[paramSL],[company_ID]) VALUES (";
                    sql += "@name,";
                    sql += "'" + master.ToString() + "',";
                    sql += "'" + masterLevel.ToString() + "',";
                    sql += "@paramSL,";
                    sql += "'" + company_ID.ToString() + "');";
                    // A null name becomes an empty string. A parameter whose Value is null, rather
                    // than DBNull, is treated by SqlClient as not supplied.
                    if (name == null)
                        name = "";
                    SqlCommand command = new SqlCommand(sql);
                    command.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = name;
                    // A null or empty paramSL is stored as an empty string with a fixed size of
                    // 255.
                    if ((paramSL == null) || (paramSL == ""))
                        command.Parameters.Add("@paramSL", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        // The parameter size is computed from the text as (Length + 1) * 2. For
                        // example, "abc" has length 3, so the size is (3 + 1) * 2 = 8.
                        int length = paramSL.Length;
                        length++;
                        command.Parameters.Add("@paramSL", System.Data.SqlDbType.NVarChar, length * 2).Value = paramSL;
                    }
                    command.Connection = myConnection;
                    command.ExecuteNonQuery();
                    // The same command and connection are reused for this query because @@Identity
                    // reports the last identity value produced in the current session. A query on
                    // a different connection would not see the row just inserted.
                    sql = "Select @@Identity";
                    command.CommandText = sql;
                    // The scalar comes back as a numeric value and is converted to int. This value
                    // is the new row's ID that the caller receives.
                    res = Convert.ToInt32(command.ExecuteScalar());
                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("ScheduleLevelsAddSubLevelCE error=" + error);
            }
            finally
            {
                // Close the connection if it is open
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }

                    myConnection.Dispose();
                    myConnection = null;

                }

            }
            return res;
        }



        /// <summary>
        /// Loads one ScheduleGroups row by its compteur through the read-only connection string. It
        /// returns null when no row matches or when the query fails.
        /// </summary>
        public ScheduleGroups getScheduleGroupsSQL(int ID)
        {

            ScheduleGroups mgi = null;

            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Only the first row returned is read, so the ORDER BY affects nothing when
                    // compteur matches a single row.
                    String sql = "SELECT * FROM ScheduleGroups WHERE (((ScheduleGroups.compteur)=" + ID.ToString() + ")) ORDER BY ScheduleGroups.name;";
                    SqlCommand command = new SqlCommand(sql);
                    command.Connection = myConnection;
                    SqlDataReader myReader = command.ExecuteReader();
                    // The columns are read by position: 0 compteur, 1 level, 2 name, 3 company_ID,
                    // 4 dirType, 5 duration into _duration, 6 title, 7 description, 8 paramSEI, 9
                    // condSEI, 10 lastModified. This mapping depends on the table's column order,
                    // because the query uses SELECT *. A NULL column leaves the field at the
                    // default set by the constructor.
                    if (myReader.Read())
                    {
                        mgi = new ScheduleGroups();
                        if (!myReader.IsDBNull(0))
                            mgi.compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1))
                            mgi.level = myReader.GetInt32(1);
                        if (!myReader.IsDBNull(2))
                            mgi.name = myReader.GetString(2);
                        if (!myReader.IsDBNull(3))
                            mgi.company_ID = myReader.GetInt32(3);
                        if (!myReader.IsDBNull(4))
                            mgi.dirType = myReader.GetInt32(4);
                        if (!myReader.IsDBNull(5))
                            mgi._duration = myReader.GetInt32(5);

                        if (!myReader.IsDBNull(6))
                            mgi.title = myReader.GetString(6);
                        if (!myReader.IsDBNull(7))
                            mgi.description = myReader.GetString(7);

                        if (!myReader.IsDBNull(8))
                            mgi.paramSEI = myReader.GetString(8);
                        if (!myReader.IsDBNull(9))
                            mgi.condSEI = myReader.GetString(9);
                        if (!myReader.IsDBNull(10))
                            mgi.lastModified = myReader.GetDateTime(10);
                    }
                    // The reader is closed here only on the success path. If an exception is
                    // thrown, the finally block disposes the connection instead.
                    myReader.Close();
                    myReader.Dispose();

                }

            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("getScheduleGroupsCE error=" + error);
            }
            finally
            {
                // Close the connection if it is open
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }

                    myConnection.Dispose();
                    myConnection = null;

                }

            }
            return (mgi);
        }

        /// <summary>
        /// Returns the compteur of a group at level 0 for the company, which is the root group that
        /// getScheduleGroupsListSQL creates. It returns 0 when there is no such group, when the ID
        /// is NULL, or on error.
        /// </summary>
        public int getRootGroupIDSQL(int company_ID)
        {

            int res = 0;

            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    String sql = "SELECT * FROM ScheduleGroups WHERE (((ScheduleGroups.company_ID)=" 
                        + company_ID.ToString() + ") AND ((ScheduleGroups.level)=0) );";
                    SqlCommand command = new SqlCommand(sql);
                    command.Connection = myConnection;
                    SqlDataReader myReader = command.ExecuteReader();
                    // The loop body always breaks, so at most one row is read. With no ORDER BY,
                    // SQL Server decides which level-0 row comes first when several exist.
                    while (myReader.Read())
                    {
                        if (myReader.IsDBNull(0))
                            break;
                         res = myReader.GetInt32(0);
                        break;
                    }
                    myReader.Close();
                    myReader.Dispose();

                }

            }
            catch (Exception ex)
            {
                // Unlike the other methods, this one stores the error text with the method-name
                // prefix already included.
                error = "getRootGroupIDSQL error=" + ex.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                // Close the connection if it is open
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }

                    myConnection.Dispose();
                    myConnection = null;

                }

            }
            return (res);
        }
        /// <summary>
        /// Behaves like getScheduleGroupsSQL but also requires the company_ID to match. A group
        /// that belongs to another company therefore yields null.
        /// </summary>
        public ScheduleGroups getScheduleGroupsFromIdSQL(int company_ID,int id)
        {
            SqlConnection myConnection = null;
            ScheduleGroups mgi = null;

            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    String sql = "SELECT * FROM ScheduleGroups WHERE (((ScheduleGroups.company_ID)=" + company_ID.ToString() + ") AND ((ScheduleGroups.compteur)=" + id.ToString() + ") );";
                    SqlCommand command = new SqlCommand(sql);
                    command.Connection = myConnection;
                    SqlDataReader myReader =  command.ExecuteReader();
                    while (myReader.Read())
                    {
                        // The object is created only when a row exists, so the method returns null
                        // when there is no match.
                        mgi = new ScheduleGroups();
                        if (!myReader.IsDBNull(0))
                            mgi.compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1))
                            mgi.level = myReader.GetInt32(1);
                        if (!myReader.IsDBNull(2))
                            mgi.name = myReader.GetString(2);
                        if (!myReader.IsDBNull(3))
                            mgi.company_ID = myReader.GetInt32(3);
                        if (!myReader.IsDBNull(4))
                            mgi.dirType = myReader.GetInt32(4);
                        if (!myReader.IsDBNull(5))
                            mgi._duration = myReader.GetInt32(5);

                        if (!myReader.IsDBNull(6))
                            mgi.title = myReader.GetString(6);
                        if (!myReader.IsDBNull(7))
                            mgi.description = myReader.GetString(7);

                        if (!myReader.IsDBNull(8))
                            mgi.paramSEI = myReader.GetString(8);
                        if (!myReader.IsDBNull(9))
                            mgi.condSEI = myReader.GetString(9);
                        // The loop ends after the first row either way. A NULL lastModified only
                        // skips that last assignment, and the fields already filled are kept.
                        if (myReader.IsDBNull(10))
                            break;
                        mgi.lastModified = myReader.GetDateTime(10);
                        break;
                    }
                    myReader.Close();
                    myReader.Dispose();

                }

            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("getScheduleGroupsFromIdSQL error=" + error);
            }
            finally
            {
                // Close the connection if it is open
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }

                    myConnection.Dispose();
                    myConnection = null;

                }

            }
            return (mgi);
        }


        /// <summary>
        /// Returns the direct children of group id within the company, meaning the rows whose level
        /// column equals id, sorted by name. The list is empty when there are none.
        /// </summary>
        public List<ScheduleGroups> getScheduleGroupsFromLevelSQL(int company_ID,int id)
        {
            List<ScheduleGroups> tabScheduleGroups = new List<ScheduleGroups>();


            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    String sql = "SELECT * FROM ScheduleGroups WHERE (((ScheduleGroups.company_ID)=" + company_ID.ToString() + ") AND ((ScheduleGroups.level)=" + id.ToString() + ") ) ORDER BY ScheduleGroups.name;";
                    SqlCommand command = new SqlCommand(sql);
                    command.Connection = myConnection;
                    SqlDataReader myReader = command.ExecuteReader();
                    // If reading fails partway through, the catch block swallows the exception and
                    // the rows already added are still returned.
                    while (myReader.Read())
                    {
                        ScheduleGroups mgi = new ScheduleGroups();
                        if (!myReader.IsDBNull(0))
                            mgi.compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1))
                            mgi.level = myReader.GetInt32(1);
                        if (!myReader.IsDBNull(2))
                            mgi.name = myReader.GetString(2);
                        if (!myReader.IsDBNull(3))
                            mgi.company_ID = myReader.GetInt32(3);
                        if (!myReader.IsDBNull(4))
                            mgi.dirType = myReader.GetInt32(4);
                        if (!myReader.IsDBNull(5))
                            mgi._duration = myReader.GetInt32(5);

                        if (!myReader.IsDBNull(6))
                            mgi.title = myReader.GetString(6);
                        if (!myReader.IsDBNull(7))
                            mgi.description = myReader.GetString(7);

                        if (!myReader.IsDBNull(8))
                            mgi.paramSEI = myReader.GetString(8);
                        if (!myReader.IsDBNull(9))
                            mgi.condSEI = myReader.GetString(9);
                        if (!myReader.IsDBNull(10))
                            mgi.lastModified = myReader.GetDateTime(10);

                        // Each row gets its own new object before it is added, so no list entries
                        // share an instance.
                        tabScheduleGroups.Add(mgi);
                    }
                    myReader.Close();
                    myReader.Dispose();

                }

            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("getScheduleGroupsFromLevelSQL error=" + error);
            }
            finally
            {
                // Close the connection if it is open
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }

                    myConnection.Dispose();
                    myConnection = null;

                }

            }
            return (tabScheduleGroups);
        }
        /// <summary>
        /// Returns every group of the company sorted by name. When the company has none, it creates
        /// and returns the root group.
        /// </summary>
        public List<ScheduleGroups> getScheduleGroupsListSQL(int company_ID)
        {
            List<ScheduleGroups> tabScheduleGroups = new List<ScheduleGroups>();


            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    String sql = "SELECT * FROM ScheduleGroups WHERE (((ScheduleGroups.company_ID)=" + company_ID.ToString() + ")) ORDER BY ScheduleGroups.name;";
                    SqlCommand command = new SqlCommand(sql);
                    command.Connection = myConnection;
                    SqlDataReader myReader =  command.ExecuteReader();
                    // The column mapping is the same as in the other readers: positions 0 to 10 go
                    // into the matching ScheduleGroups fields, and NULL leaves the default.
                    while (myReader.Read())
                    {
                        ScheduleGroups mgi = new ScheduleGroups();
                        if (!myReader.IsDBNull(0))
                            mgi.compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1))
                            mgi.level = myReader.GetInt32(1);
                        if (!myReader.IsDBNull(2))
                            mgi.name = myReader.GetString(2);
                        if (!myReader.IsDBNull(3))
                            mgi.company_ID = myReader.GetInt32(3);
                        if (!myReader.IsDBNull(4))
                            mgi.dirType = myReader.GetInt32(4);
                        if (!myReader.IsDBNull(5))
                            mgi._duration = myReader.GetInt32(5);

                        if (!myReader.IsDBNull(6))
                            mgi.title = myReader.GetString(6);
                        if (!myReader.IsDBNull(7))
                            mgi.description = myReader.GetString(7);

                        if (!myReader.IsDBNull(8))
                            mgi.paramSEI = myReader.GetString(8);
                        if (!myReader.IsDBNull(9))
                            mgi.condSEI = myReader.GetString(9);
                        if (!myReader.IsDBNull(10))
                            mgi.lastModified = myReader.GetDateTime(10);

                        tabScheduleGroups.Add(mgi);
                    }
                    myReader.Close();
                    myReader.Dispose();
                    // Creating the root needs a write, so the read connection is closed and
                    // disposed and a new one is opened with myConnectionString.
                    if (tabScheduleGroups.Count == 0)//nothing?-> first use ->create the root group
                    {
                        AjouteDebugSQL("!!!!!! plus aucun group BraraLin !!!!!!!");// tout a disparu
                        if (myConnection.State == System.Data.ConnectionState.Open)
                        {
                            myConnection.Close();
                        }

                        myConnection.Dispose();

                        // The variable is reassigned so that the finally block closes and disposes
                        // this write connection, not the one already disposed.
                        myConnection = new SqlConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            // The root row has level 0, which getRootGroupIDSQL looks for. It has
                            // dirType 1, which makes ScheduleGroupsDelete1SQL descend into
                            // children, a Duration of 0, and the name "Groups".
                            sql = "INSERT INTO ScheduleGroups([name],[level],[company_ID],[dirType],[Duration]) VALUES (";
                            sql += "@name,";
                            sql += "'0',";
                            sql += "'" + company_ID.ToString() + "',";
                            sql += "'1',";
                            sql += "'0');";
                            command = new SqlCommand(sql);
                            command.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = "Groups";
                            command.Connection = myConnection;
                            command.ExecuteNonQuery();
                            sql = "Select @@Identity";
                            command.CommandText = sql;
                            // The returned object is built from the inserted values rather than
                            // read back. Title, description, paramSEI, condSEI and lastModified
                            // keep their defaults.
                            ScheduleGroups mgi = new ScheduleGroups();

                            // The @@Identity query runs on the same command and connection as the
                            // INSERT, so it returns the new root's compteur.
                            mgi.compteur = Convert.ToInt32(command.ExecuteScalar());
                            mgi.level = 0;
                            mgi.name = "Groups";
                            mgi.company_ID = company_ID;
                            mgi.dirType = 1;
                            mgi._duration = 0;
                            tabScheduleGroups.Add(mgi);
                            command.Dispose();
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("getScheduleGroupsList error=" + error);
            }
            finally
            {
                // Close the connection if it is open
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }

                    myConnection.Dispose();
                    myConnection = null;

                }

            }
            return (tabScheduleGroups);
        }

        /// <summary>
        /// Overwrites only the name of the group with this compteur, using the write connection.
        /// The name is passed as a parameter, and the ID is concatenated into the text.
        /// </summary>
        public void ScheduleGroupsRenameSQL(int id, string name)
        {
            SqlConnection myConnection = null;
            try 
            {
                myConnection = new SqlConnection(myConnectionString);
                String sql;
                
                if (myConnection != null)
                {
                    myConnection.Open();
                    sql = "UPDATE ScheduleGroups SET ScheduleGroups.[name]=@name";

                    sql = sql + " WHERE ((ScheduleGroups.compteur)=" + id.ToString() + ");";
                    // The logged text contains the @name placeholder, not the actual new name.
                    AjouteDebugSQL("ScheduleGroupsRename:"+sql);
                    SqlCommand command = new SqlCommand(sql);
                    command.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = name;
                    command.Connection = myConnection;
                    command.ExecuteNonQuery();
                    
                    command.Dispose();
                }

            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("ScheduleGroupsRename error=" + error);
            }
            finally
            {
                // Close the connection if it is open
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }

                    myConnection.Dispose();
                    myConnection = null;

                }

            }
        }
        /// <summary>
        /// Writes the editable fields of mi to its row and stamps lastModified with the current
        /// local time. A nonzero idUser also records a log entry on the same connection.
        /// </summary>
        public void updateModifsScheduleGroupsSQL(ScheduleGroups mi, int idUser)
        {

            SqlConnection myConnection = null;
            try
            {

                // Update ayant comme paramètre "Duration" attention avec le champ sql "duration"
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    // The fitted text values are assigned back to mi's fields. The limits match
                    // the parameter sizes used below: 50 for name and 255 for title and
                    // description.
                    mi.name = valideLongueur(mi.name, 50);
                    mi.title = valideLongueur(mi.title, 255);
                    mi.description = valideLongueur(mi.description, 255);


                    myConnection.Open();

                    String sql;
                    // Duration is taken from mi.duration and concatenated as a quoted literal,
                    // while the readers fill _duration. The row to update is selected by
                    // mi.compteur.
                    sql = "UPDATE ScheduleGroups SET name=@name,title=@title,description=@description,paramSEI=@paramSEI,condSEI=@condSEI,lastModified=@lastModified,[Duration]='" + mi.duration.ToString() + "'";
                    sql += " WHERE ((ScheduleGroups.[compteur])=" + mi.compteur.ToString() + ");";
                    SqlCommand command = new SqlCommand(sql);
                    command.Connection = myConnection;

                    // Empty or null text fields are stored as empty strings, never as NULL.
                    if ((mi.name == null) || (mi.name == ""))
                        command.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = "";
                    else
                        command.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = mi.name;

                    if ((mi.title == null) || (mi.title == ""))
                        command.Parameters.Add("@title", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    else
                        command.Parameters.Add("@title", System.Data.SqlDbType.NVarChar, 255).Value = mi.title;

                    if ((mi.description == null) || (mi.description == ""))
                        command.Parameters.Add("@description", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    else
                        command.Parameters.Add("@description", System.Data.SqlDbType.NVarChar, 255).Value = mi.description;

                    if ((mi.paramSEI == null) || (mi.paramSEI == ""))
                        command.Parameters.Add("@paramSEI", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        // The size is computed from the text, as in ScheduleLevelsAddSubLevelSQL.
                        // A 100-character paramSEI gets a size of (100 + 1) * 2 = 202, and condSEI
                        // is sized the same way.
                        int length = mi.paramSEI.Length;
                        length++;
                        command.Parameters.Add("@paramSEI", System.Data.SqlDbType.NVarChar, length * 2).Value = mi.paramSEI;
                    }
                    if ((mi.condSEI == null) || (mi.condSEI == ""))
                        command.Parameters.Add("@condSEI", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int length = mi.condSEI.Length;
                        length++;
                        command.Parameters.Add("@condSEI", System.Data.SqlDbType.NVarChar, length * 2).Value = mi.condSEI;
                    }
                    // DateTime.Now is local time, so lastModified holds the server process's local
                    // clock.
                    command.Parameters.Add("@lastModified", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                    AjouteDebugSQL("updateModifsScheduleGroups:" + sql);
                    command.ExecuteNonQuery();
                    
                    command.Dispose();
                    // The log insert runs after the update has already executed. If logsInsertSQL
                    // throws, the update stays applied and the failure goes to catch.
                    if (idUser != 0)
                    {
                        logs log = new logs();
                        log.dt = DateTime.Now;
                        log.idElt = mi.compteur;
                        log.idUser = idUser;
                        log.type = 8;//EVT_SCHEDULE_GROUPS_UPDATE
                        // Param1 records the name after valideLongueur has fitted it.
                        log.Param1 = "update SG:" + mi.name;

                        logsInsertSQL(myConnection, log);
                    }
                }

            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("updateModifsScheduleGroups error:" + error);
            }
            finally
            {
                // Close the connection if it is open
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }

                    myConnection.Dispose();
                    myConnection = null;

                }

            }
        }

        /// <summary>
        /// Touches only lastModified for the group with this compteur. It logs the same event type
        /// as a full update but sets no Param1.
        /// </summary>
        public void updateLastModifScheduleGroupsSQL(int id, int idUser)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    String sql;
                    sql = "UPDATE ScheduleGroups SET lastModified=@lastModified WHERE ((ScheduleGroups.[compteur])=" + id.ToString() + ");";
                    SqlCommand command = new SqlCommand(sql) { Connection = myConnection };
                    command.Parameters.Add("@lastModified", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                    AjouteDebugSQL($"updateLastModifScheduleGroupsSQL:{sql}");
                    command.ExecuteNonQuery();
                    
                    command.Dispose();

                    // When idUser is 0, the timestamp is still updated but no log entry is
                    // written.
                    if(idUser != 0)
                    {
                        logs log = new logs();
                        log.dt = DateTime.Now;
                        log.idElt = id;
                        log.idUser = idUser;
                        log.type = 8;//EVT_SCHEDULE_GROUPS_UPDATE
                        logsInsertSQL(myConnection, log);
                    }
                }

            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL($"updateLastModifScheduleGroupsSQL error:{error}");
            }
            finally
            {
                // Close the connection if it is open
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }

                    myConnection.Dispose();
                    myConnection = null;

                }

            }
        }
        /// <summary>
        /// Recursively deletes group id on a connection the caller has already opened. It catches
        /// nothing, so any exception propagates to ScheduleGroupsDeleteSQL. An id of 0 is ignored.
        /// </summary>
        public void ScheduleGroupsDelete1SQL(ref SqlConnection myConnection, int id, int dirType)
        {
            if (id == 0)
                return;
            // Only when dirType is 1 does the method descend to the rows whose level equals id.
            // Their IDs are gathered and the reader is closed before recursing, because the same
            // connection runs the nested commands.
            if (dirType == 1)
            {
                // descend au niveau inferieur
                List<int> tabID = new List<int>();
                SqlCommand selectCommand = new SqlCommand("SELECT * FROM ScheduleGroups WHERE ((ScheduleGroups.level)=" + id.ToString() + ");");
                selectCommand.Connection = myConnection;
                SqlDataReader myReader = selectCommand.ExecuteReader();
                while (myReader.Read())
                {
                    int ScheduleGroupsID = 0;
                    int masterID;
                    if (!myReader.IsDBNull(0))
                        ScheduleGroupsID = myReader.GetInt32(0);
                    if (ScheduleGroupsID != 0) tabID.Add(ScheduleGroupsID);
                    masterID = 0;

                    if (!myReader.IsDBNull(1))
                        masterID = myReader.GetInt32(1);
                    // If any child row reads a level of 0, the method logs and returns at once.
                    // Nothing at this node is deleted in that case, including the child IDs
                    // already gathered.
                    if (masterID == 0)
                    {
                        AjouteDebugSQL("!!!!!! ScheduleGroupsDelete: somebody wants to delete root level!!!");
                        myReader.Close();
                        myReader.Dispose();
                        return;
                    }
                }
                myReader.Close();
                myReader.Dispose();
                // The recursion is depth-first, and children are always passed dirType 1 whatever
                // their own dirType column holds. Example: group 10 with children 11 and 12, where
                // 11 has child 20, is deleted in the order 20, 11, 12, then 10.
                for (int i = 0; i < tabID.Count; i++)
                {
                    ScheduleGroupsDelete1SQL(ref myConnection, tabID[i], dirType);
                }
            }
            // delete childlen
            int forSEI = -id;
            // Before a group row is deleted, the ScheduleElementItems rows whose SEID equals the
            // negated group ID are removed. For example, group 42 clears the rows with SEID -42.
            SqlCommand command = new SqlCommand("DELETE  FROM ScheduleElementItems WHERE ((SEID)=" + forSEI.ToString() + ");") 
            { Connection = myConnection };
            command.ExecuteNonQuery();
            command.Dispose();
            // id group
            command = new SqlCommand("DELETE  FROM ScheduleGroups WHERE (((ScheduleGroups.compteur)=" + id.ToString() + "));")
            { Connection = myConnection };
            // The group row itself is removed last, after its items and all of its descendants.
            command.ExecuteNonQuery();
            command.Dispose();


        }
        /// <summary>
        /// Opens a write connection and runs the recursive delete for one group. Any exception is
        /// logged and kept in error. Rows deleted before a failure stay deleted, because no
        /// transaction wraps the calls.
        /// </summary>
        public void ScheduleGroupsDeleteSQL(int id, int dirType)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    ScheduleGroupsDelete1SQL(ref myConnection, id, dirType);
                    


                }

            }
            catch (Exception ex)
            {
                
                error = ex.Message;
                AjouteDebugSQL("ScheduleGroupsDelete: error=" + error);
            }
            finally
            {
                // Close the connection if it is open
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }

                    myConnection.Dispose();
                    myConnection = null;

                }
            }
        }



      
    }
}
