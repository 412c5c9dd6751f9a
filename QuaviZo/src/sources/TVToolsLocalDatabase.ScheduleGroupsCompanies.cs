/*
 * Schedule-group and company maintenance for the OleDb database, where each public method first
 * checks TELREVEX.typeDB and routes to a CE or SQL Server variant, running its own OleDb code only
 * for any other type. Each OleDb path opens a fresh connection and runs its commands. It stores
 * any exception message in the class's error field instead of throwing, closes and disposes the
 * connection in finally, and logs elapsed milliseconds when TELREVEX.traceDuration is set.
 * Schedule groups own ScheduleElementItems rows keyed by the negated group id, so the readers and
 * deleters both negate it. The recursive ...Delete1 helpers take an already open connection by ref
 * and cascade deletes through child companies, schedule levels, groups and items, while the public
 * Delete and Clear methods open that connection and call them.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data;
using System.Net.Mail;
using System.Configuration;            // Pour pouvoir utiliser le Web.Config

using System.Data.SqlServerCe;              // compact
using System.Data.SqlClient;                // SQLServer
using System.Data.OleDb;                    // access - compact ?

// we use now OleDb instead of ODBC

namespace QuaviZo.sources {
    public partial class TVToolsLocalDatabase {

        /// <summary>
        /// Writes name, title, description, paramSEI, condSEI and duration back to the group row
        /// whose compteur matches mi.compteur. idUser is only forwarded to the SQL Server variant.
        /// Failures are reported only through error and the debug log, never thrown.
        /// </summary>
        public void updateModifsScheduleGroups(ScheduleGroups mi, int idUser)
        {
            // CE and SQL Server each have their own method; only other database types reach the
            // OleDb code in the final else.
            if ( TELREVEX.typeDB == TVTACCESS.CE ) {
                updateModifsScheduleGroupsCE(mi);
            }
            else if (TELREVEX.typeDB == TVTACCESS.SQLSERVER) {
                updateModifsScheduleGroupsSQL(mi,idUser);
            }
            else {
                OleDbConnection myConnection = null;
                // Masking with Int32.MaxValue clears the sign bit, so the start tick stays in
                // 0..2147483647 even when TickCount itself is negative.
                int t0 = Environment.TickCount & Int32.MaxValue;
                try {
                    // A new connection is created per call; nothing is kept between calls except
                    // the error field.
                    myConnection = new OleDbConnection(myConnectionString);

                    if (myConnection != null) {

                        // The three text fields are replaced on mi by valideLongueur's result for
                        // the limits 50, 255 and 255, which match the parameter sizes below, so
                        // the caller's object is modified too.
                        mi.name = valideLongueur(mi.name, 50);
                        mi.title = valideLongueur(mi.title, 255);
                        mi.description = valideLongueur(mi.description, 255);

                        myConnection.Open();

                        // OleDb binds ? markers by position, not by name, so the five
                        // Parameters.Add calls below must stay in the order name, title,
                        // description, paramSEI, condSEI; duration and compteur are written into
                        // the SQL text directly, the duration inside quotes.
                        string query = "UPDATE ScheduleGroups SET name=?,title=?,description=?,paramSEI=?,condSEI=?,[Duration]='" + mi.duration.ToString() + "' WHERE ((ScheduleGroups.[compteur])=" + mi.compteur.ToString() + ");";

                        OleDbCommand comm = new OleDbCommand(query);
                        comm.Connection = myConnection;

                        // Null or empty values are bound as an empty string, so every ? receives a
                        // value.
                        if (mi.name == null || mi.name == "") {
                            comm.Parameters.Add("@name", OleDbType.Char, 50).Value = "";
                        }
                        else {
                            comm.Parameters.Add("@name", OleDbType.Char, 50).Value = mi.name;
                        }
                        if (mi.title == null || mi.title == "") {
                            comm.Parameters.Add("@title", OleDbType.Char, 255).Value = "";
                        }
                        else {
                            comm.Parameters.Add("@title", OleDbType.Char, 255).Value = mi.title;
                        }
                        if (mi.description == null || mi.description == "") {
                            comm.Parameters.Add("@description", OleDbType.Char, 255).Value = "";
                        }
                        else {
                            comm.Parameters.Add("@description", OleDbType.Char, 255).Value = mi.description;
                        }

                        if (mi.paramSEI == null || mi.paramSEI == "") {
                            comm.Parameters.Add("@paramSEI", OleDbType.Char, 255).Value = "";
                        }
                        else {
                            // paramSEI has no fixed limit: the parameter size is (length + 1) * 2,
                            // e.g. a 100-character value gives size 202, so the declared size
                            // always exceeds the string length.
                            int ri = mi.paramSEI.Length;
                            ri++;
                            comm.Parameters.Add("@paramSEI", OleDbType.Char, ri * 2).Value = mi.paramSEI;
                        }
                        if (mi.condSEI == null || mi.condSEI == "") {
                            comm.Parameters.Add("@condSEI", OleDbType.Char, 255).Value = "";
                        }
                        else {
                            // condSEI uses the same sizing rule as paramSEI: 10 characters give
                            // (10 + 1) * 2 = 22.
                            int rj = mi.condSEI.Length;
                            rj++;
                            comm.Parameters.Add("@condSEI", OleDbType.Char, rj * 2).Value = mi.condSEI;
                        }

                        // The logged text still contains the ? markers; the bound values are not
                        // part of it.
                        TELREVEX.AjouteDebug("updateModifsScheduleGroups:"+query);

                        comm.ExecuteNonQuery();

                        comm.Dispose();
                        comm = null;
                    }
                } catch (Exception exp) {
                    // The exception is swallowed: the message goes to the shared error field and
                    // the debug log, and the method returns normally.
                    error = exp.Message;
                    TELREVEX.AjouteDebug("updateModifsScheduleGroups error:" + error);
                } finally {
                    // The connection is closed only if it reached the Open state, then always
                    // disposed, whether the update ran or threw.
                    if (myConnection != null) {
                        if (myConnection.State == ConnectionState.Open)
                            myConnection.Close();
                        myConnection.Dispose();
                    }
                }
                // delta is the elapsed milliseconds between the two masked tick readings, e.g. t0
                // = 1000 and t1 = 1350 log 350ms.
                if (TELREVEX.traceDuration) {
                    int t1 = Environment.TickCount & Int32.MaxValue; int delta = t1 - t0;
                    TELREVEX.AjouteDebug("updateModifsScheduleGroups: duration of SQL: " + delta.ToString() + "ms");
                }
            }
        }


        /// <summary>
        /// Deletes group id and its ScheduleElementItems rows. When dirType is 1 it first deletes
        /// every group whose level column equals id, depth first through this same method. It runs
        /// on the caller's open connection and catches nothing, so a failure propagates to the
        /// caller and the deletes already executed stay done.
        /// </summary>
        public void ScheduleGroupsDelete1(ref OleDbConnection myConnection, int id, int dirType)
        {
            List<int> ids;

            string query;
            OleDbCommand comm;

            if (dirType == 1) {
                ids = new List<int>();

                // Child groups are found through the level column, which ScheduleGroupsAddSubLevel
                // fills with the parent group's compteur.
                query = "SELECT * FROM ScheduleGroups WHERE ((ScheduleGroups.level)=" + id.ToString() + ");";

                comm = new OleDbCommand(query);
                comm.Connection = myConnection;

                OleDbDataReader myReader2 = comm.ExecuteReader();
                // Column 0 is read as the child's compteur; null or 0 values are skipped, so no
                // recursive call is made for id 0.
                while (myReader2.Read()) {
                    int c = 0;
                    if (!myReader2.IsDBNull(0)) c = myReader2.GetInt32(0);
                    if (c != 0)
                        ids.Add(c);
                }
                // ids are buffered in the list and the reader is closed first, so the recursive
                // calls run their commands on the shared connection with no reader open.
                myReader2.Close();
                myReader2.Dispose();

                // Recursion passes the same dirType, so a tree is deleted bottom-up: for group 5
                // with child 8 and grandchild 12, the rows of 12 go first, then 8, then 5.
                for (int i = 0; i < ids.Count; i++) {
                    ScheduleGroupsDelete1(ref myConnection, ids[i], dirType);
                }
            }
            // A group's items are stored in ScheduleElementItems with SEID set to the negated
            // group id, e.g. group 5 owns the rows with SEID -5.
            int idb = - id;
            query = "DELETE * FROM ScheduleElementItems WHERE ((SEID)=" + idb.ToString() + ");";
            comm = new OleDbCommand(query);
            comm.Connection = myConnection;
            comm.ExecuteNonQuery();
            comm.Dispose();


            // The group row itself is deleted last, after its items.
            query = "DELETE * FROM ScheduleGroups WHERE (((ScheduleGroups.compteur)=" + id.ToString() + "));";

            comm = new OleDbCommand(query);
            comm.Connection = myConnection;
            comm.ExecuteNonQuery();
            comm.Dispose();
        }



        /// <summary>
        /// Public entry for deleting a group. It opens one connection and hands it to
        /// ScheduleGroupsDelete1, so the whole cascade shares it; a failure part-way leaves the
        /// earlier deletes in place and sets error.
        /// </summary>
        public void ScheduleGroupsDelete(int id, int dirType)
        {
            if (TELREVEX.typeDB == TVTACCESS.CE) {
                ScheduleGroupsDeleteCE(id, dirType);
            }
            else if (TELREVEX.typeDB == TVTACCESS.SQLSERVER) {
                ScheduleGroupsDeleteSQL(id, dirType);
            }
            else {
                OleDbConnection myConnection = null;
                int t0 = Environment.TickCount & Int32.MaxValue;
                try {
                    myConnection = new OleDbConnection(myConnectionString);
                    if (myConnection != null) {

                        myConnection.Open();

                        ScheduleGroupsDelete1(ref myConnection, id, dirType);
                    }
                } catch (Exception exp) {
                    // Here failures are only stored in error, not written to the debug log.
                    error = exp.Message;
                } finally {
                    if (myConnection != null) {
                        if (myConnection.State == ConnectionState.Open)
                            myConnection.Close();
                        myConnection.Dispose();
                    }
                }
                if (TELREVEX.traceDuration) {
                    int t1 = Environment.TickCount & Int32.MaxValue; int delta = t1 - t0;
                    TELREVEX.AjouteDebug("ScheduleGroupsDelete: duration of SQL: " + delta.ToString() + "ms");
                }
            }
        }


        /// <summary>
        /// Inserts a new group under master for company_ID and returns it with compteur set to the
        /// new identity. It returns null when opening or the insert throws, since rUser is only
        /// built after ExecuteNonQuery.
        /// </summary>
        public ScheduleGroups ScheduleGroupsAddSubLevel(int company_ID, int master, int type, string name)
        {
            if (TELREVEX.typeDB == TVTACCESS.CE) {
                return ScheduleGroupsAddSubLevelCE(company_ID,master, type, name);
            }
            else if (TELREVEX.typeDB == TVTACCESS.SQLSERVER) {
                return ScheduleGroupsAddSubLevelSQL(company_ID, master, type, name);
            }
            else {
                ScheduleGroups rUser = null;

                OleDbConnection myConnection = null;
                int t0 = Environment.TickCount & Int32.MaxValue;
                try {
                    myConnection = new OleDbConnection(myConnectionString);
                    if (myConnection != null) {
                        myConnection.Open();

                        // Only the name is bound as a parameter; level, company_ID, dirType and
                        // duration are written as quoted literals, and duration always starts at
                        // '0'.
                        string query = "INSERT INTO ScheduleGroups([name],[level],[company_ID],[dirType],[duration]) VALUES (";
                        query += "?,";
                        query += "'" + master.ToString() + "',";
                        query += "'" + company_ID.ToString() + "',";
                        query += "'" + type.ToString() + "',";
                        query += "'0');";

                        TELREVEX.AjouteDebug("ScheduleGroupsAddSubLevel:" + master.ToString() + " name:" + name);

                        // A null name is bound as an empty string.
                        if (name == null) name = "";

                        OleDbCommand comm = new OleDbCommand(query);
                        comm.Parameters.Add("@name", OleDbType.Char, 50).Value = name;
                        comm.Connection = myConnection;

                        comm.ExecuteNonQuery();

                        // @@Identity is read on the same still-open connection right after the
                        // insert, which is what ties it to the row just inserted; on a new
                        // connection it would not return this row's id.
                        query = "Select @@Identity";
                        comm.CommandText = query;
                        
                        // The result object is filled from the arguments rather than re-read from
                        // the table; if ExecuteScalar throws, this object is still returned, with
                        // compteur not set from the database.
                        rUser = new ScheduleGroups();
                        rUser.company_ID = company_ID;
                        rUser.dirType = type;
                        rUser._name = name;
                        rUser.level = master;

                        // The cast expects ExecuteScalar to return a boxed Int32; a null or other
                        // type throws and is caught below.
                        rUser.compteur = (int)comm.ExecuteScalar();
                        comm.Dispose();
                    }
                } catch (Exception exp) {
                    error = exp.Message;
                } finally {
                    if (myConnection != null) {
                        if (myConnection.State == ConnectionState.Open)
                            myConnection.Close();
                        myConnection.Dispose();
                    }
                }

                if (TELREVEX.traceDuration) {
                    int t1 = Environment.TickCount & Int32.MaxValue; int delta = t1 - t0;
                    TELREVEX.AjouteDebug("ScheduleGroupsAddSubLevel: duration of SQL: " + delta.ToString() + "ms");
                }

                return rUser;
            }
        }

        // same thing, no id (use default ID of an entry)
        public ScheduleGroups creeScheduleGroup(string name, int level, int type, int company_ID) {
            // Same insert as ScheduleGroupsAddSubLevel, but its arguments are ordered name, level,
            // type, company_ID instead of company_ID, master, type, name, so callers switching
            // between the two must reorder them.
            if (TELREVEX.typeDB == TVTACCESS.CE) {
                return creeScheduleGroupCE(name, level, type, company_ID);
            }
            else if (TELREVEX.typeDB == TVTACCESS.SQLSERVER) {
                return creeScheduleGroupSQL(name, level, type, company_ID);
            }
            else {
                ScheduleGroups rUser = null;

                OleDbConnection myConnection = null;
                int t0 = Environment.TickCount & Int32.MaxValue;
                try {
                    myConnection = new OleDbConnection(myConnectionString);
                    if (myConnection != null) {
                        myConnection.Open();

                        string query = "INSERT INTO ScheduleGroups([name],[level],[company_ID],[dirType],[duration]) VALUES (";
                        query += "?,";
                        query += "'" + level.ToString() + "',";
                        query += "'" + company_ID.ToString() + "',";
                        query += "'" + type.ToString() + "',";
                        query += "'0');";

                        TELREVEX.AjouteDebug("ScheduleGroupsAddSubLevel:" + level.ToString() + " name:" + name);

                        if (name == null) name = "";

                        OleDbCommand comm = new OleDbCommand(query);
                        comm.Parameters.Add("@name", OleDbType.Char, 50).Value = name;
                        comm.Connection = myConnection;

                        comm.ExecuteNonQuery();

                        query = "Select @@Identity";
                        comm.CommandText = query;

                        rUser = new ScheduleGroups();
                        rUser.company_ID = company_ID;
                        rUser.dirType = type;
                        rUser._name = name;
                        rUser.level = level;

                        // As above, compteur is the identity read on the same connection right
                        // after the insert.
                        rUser.compteur = (int)comm.ExecuteScalar();
                        comm.Dispose();
                    }
                } catch (Exception exp) {
                    error = exp.Message;
                } finally {
                    if (myConnection != null) {
                        if (myConnection.State == ConnectionState.Open)
                            myConnection.Close();
                        myConnection.Dispose();
                    }
                }

                if (TELREVEX.traceDuration) {
                    int t1 = Environment.TickCount & Int32.MaxValue; int delta = t1 - t0;
                    TELREVEX.AjouteDebug("creeScheduleGroup: duration of SQL: " + delta.ToString() + "ms");
                }

                return rUser;
            }
        }

        // ScheduleGroupsCreateGroup
        public int ScheduleGroupsCreateGroup(ScheduleGroups sg)
        {
            // Inserts a group from sg's name, level and company_ID and returns only the new
            // compteur, not an object. dirType and duration are both written as '0' whatever sg
            // holds, and 0 is returned if anything fails.
            if (TELREVEX.typeDB == TVTACCESS.CE) {
                return ScheduleGroupsCreateGroupCE(sg);
            }
            else if (TELREVEX.typeDB == TVTACCESS.SQLSERVER) {
                return ScheduleGroupsCreateGroupSQL(sg);
            }
            else {
               int res = 0;

                OleDbConnection myConnection = null;
                int t0 = Environment.TickCount & Int32.MaxValue;
                try {

                    // Fields are copied from sg inside the try, so a null sg throws here and the
                    // method ends with error set and 0 returned.
                    Int32 company_ID = sg.company_ID;
                    Int32 level = sg.level;
                    string name = sg.name;

                    myConnection = new OleDbConnection(myConnectionString);
                    if (myConnection != null) {
                        myConnection.Open();

                        string query = "INSERT INTO ScheduleGroups([name],[level],[company_ID],[dirType],[duration]) VALUES (";
                        query += "?,";
                        query += "'" + level.ToString() + "',";
                        query += "'" + company_ID.ToString() + "',";
                        query += "'0',";
                        query += "'0');";

                        TELREVEX.AjouteDebug("ScheduleGroupsAddSubLevel:" + level.ToString() + " name:" + name);

                        if (name == null) name = "";

                        OleDbCommand comm = new OleDbCommand(query);
                        comm.Parameters.Add("@name", OleDbType.Char, 50).Value = name;

                        comm.Connection = myConnection;
                        comm.ExecuteNonQuery();

                        query = "Select @@Identity";
                        comm.CommandText = query;

                        // The identity comes from the same connection right after ExecuteNonQuery,
                        // as in ScheduleGroupsAddSubLevel.
                        res = (int)comm.ExecuteScalar();
                        comm.Dispose();
                    }
                } catch (Exception exp) {
                    error = exp.Message;
                } finally {
                    if (myConnection != null) {
                        if (myConnection.State == ConnectionState.Open)
                            myConnection.Close();
                        myConnection.Dispose();
                    }
                }

                if (TELREVEX.traceDuration) {
                    int t1 = Environment.TickCount & Int32.MaxValue; int delta = t1 - t0;
                    TELREVEX.AjouteDebug("ScheduleGroupsCreateGroup: duration of SQL: " + delta.ToString() + "ms");
                }

                return res;
            }
        }


        /// <summary>
        /// Returns the items of one group in the order of their order column, building each from
        /// the current reader row through readSEItem.
        /// </summary>
        public List<SEItem> readAllSEItemOfScheduleGroup(int compteur)
        {
            if (TELREVEX.typeDB == TVTACCESS.CE) {
                return readAllSEItemOfScheduleGroupCE(compteur);
            }
            else if (TELREVEX.typeDB == TVTACCESS.SQLSERVER) {
                return readAllSEItemOfScheduleGroupSQL(compteur);
            }
            else {
                // compteur 0 returns null here rather than an empty list, so callers must handle
                // both; on a read error the items collected so far are returned.
                if (compteur == 0) return null;

                List<SEItem> medias = new List<SEItem>();

                OleDbConnection myConnection = null;
                int t0 = Environment.TickCount & Int32.MaxValue;
                try {
                    // Reads use myConnectionStringRead, while the writing methods use
                    // myConnectionString.
                    myConnection = new OleDbConnection(myConnectionStringRead);
                    if (myConnection != null) {
                        myConnection.Open();

                        // Items are keyed by the negated group id: compteur 42 selects the rows
                        // with SEID -42.
                        int c = -compteur;

                        string query = "SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE (((ScheduleElementItems.SEID)=" + c.ToString() + ")) ORDER BY ScheduleElementItems.order;";

                        OleDbCommand comm = new OleDbCommand(query);
                        comm.Connection = myConnection;

                        OleDbDataReader myReader2 = comm.ExecuteReader();
                        while (myReader2.Read()) {


                            SEItem m = readSEItem(myReader2);

                            medias.Add(m);
                        }
                        myReader2.Close();
                        myReader2.Dispose();
                    }
                } catch (Exception exp) {
                    error = exp.Message;
                } finally {
                    if (myConnection != null) {
                        if (myConnection.State == ConnectionState.Open)
                            myConnection.Close();
                        myConnection.Dispose();
                    }
                }

                if (TELREVEX.traceDuration) {
                    int t1 = Environment.TickCount & Int32.MaxValue; int delta = t1 - t0;
                    TELREVEX.AjouteDebug("readAllSEItemOfScheduleGroup: duration of SQL: " + delta.ToString() + "ms");
                }

                return medias;
            }
        }

        /// <summary>
        /// Reports whether any ScheduleElementItems row references media item compteur through
        /// MediaItemID.
        /// </summary>
        public bool testeSiMediaItemUtilise(int compteur)
        {
            if (TELREVEX.typeDB == TVTACCESS.CE) {
                return testeSiMediaItemUtiliseCE(compteur);
            }
            else if (TELREVEX.typeDB == TVTACCESS.SQLSERVER) {
                return testeSiMediaItemUtiliseSQL(compteur);
            }
            else {
                // compteur 0 is reported as unused without a query.
                if (compteur == 0) return false;

                bool trouve = false;

                OleDbConnection myConnection = null;
                int t0 = Environment.TickCount & Int32.MaxValue;
                try {
                    myConnection = new OleDbConnection(myConnectionStringRead);
                    if (myConnection != null) {
                        myConnection.Open();

                        int c = compteur;

                        string query = "SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE ((ScheduleElementItems.MediaItemID)=" + c.ToString() + ");";

                        OleDbCommand comm = new OleDbCommand(query);
                        comm.Connection = myConnection;

                        OleDbDataReader myReader2 = comm.ExecuteReader();
                        // A single Read is enough: the first matching row decides the answer.
                        if (myReader2.Read()) {
                            trouve = true;
                        }
                        myReader2.Close();
                        myReader2.Dispose();
                    }
                } catch (Exception exp) {
                    // On any error the item is reported as used, so a failed lookup never reports
                    // a media item as free.
                    trouve = true;
                    error = exp.Message;
                } finally {
                    if (myConnection != null) {
                        if (myConnection.State == ConnectionState.Open)
                            myConnection.Close();
                        myConnection.Dispose();
                    }
                }

                if (TELREVEX.traceDuration) {
                    int t1 = Environment.TickCount & Int32.MaxValue; int delta = t1 - t0;
                    TELREVEX.AjouteDebug("readAllSEItemOfScheduleGroup: duration of SQL: " + delta.ToString() + "ms");
                }

                return trouve;
            }
        }


        public void saveScheduleGroup(ScheduleGroups sg)
        {
            if (TELREVEX.typeDB == TVTACCESS.CE) {
                saveScheduleGroupCE(sg);
            }
            else if (TELREVEX.typeDB == TVTACCESS.SQLSERVER) {
                saveScheduleGroupSQL(sg);
            }
            else {
                // A null sg returns before any connection is opened.
                if (sg == null) return;

                OleDbConnection myConnection = null;
                int t0 = Environment.TickCount & Int32.MaxValue;
                try {
                    myConnection = new OleDbConnection(myConnectionString);
                    if (myConnection != null) {
                        myConnection.Open();
                    }
                } catch (Exception exp) {
                    error = exp.Message;
                } finally {
                    if (myConnection != null) {
                        if (myConnection.State == ConnectionState.Open)
                            myConnection.Close();
                        myConnection.Dispose();
                    }
                }

                if (TELREVEX.traceDuration) {
                    int t1 = Environment.TickCount & Int32.MaxValue; int delta = t1 - t0;
                    TELREVEX.AjouteDebug("saveScheduleGroup: duration of SQL: " + delta.ToString() + "ms");
                }
            }
        }


        // -----------------------------

        public List<CompaniesLevels> getCompaniesLevelsList(int company_ID)
        {
            // Returns every Companies row sorted by Name as CompaniesLevels objects. On failure
            // the list holds the rows read before the error, possibly none, and the message is
            // also logged.
            if (TELREVEX.typeDB == TVTACCESS.CE) {
                return getCompaniesLevelsListCE(company_ID);
            }
            else if (TELREVEX.typeDB == TVTACCESS.SQLSERVER) {
                return getCompaniesLevelsListSQL(company_ID);
            }
            else {
                // The list is created before the try, so callers get an empty list rather than
                // null when nothing can be read.
                List<CompaniesLevels> r = new List<CompaniesLevels>();

                OleDbConnection myConnection = null;
                int t0 = Environment.TickCount & Int32.MaxValue;
                try {
                    myConnection = new OleDbConnection(myConnectionStringRead);

                    if (myConnection != null) {
                        myConnection.Open();

                        string query = "SELECT * FROM Companies ORDER BY Companies.Name;";

                        OleDbCommand comm = new OleDbCommand(query);
                        comm.Connection = myConnection;
                        OleDbDataReader myReader2 = comm.ExecuteReader();
                        while (myReader2.Read()) {


                            CompaniesLevels c = new CompaniesLevels();
                            // Fields are taken by column position 0 to 4 (compteur, name,
                            // password, level, passwordforRegister), so the Companies table's
                            // column order must match; a null column leaves that field at its
                            // default.
                            if (!myReader2.IsDBNull(0)) c.compteur = myReader2.GetInt32(0);
                            if (!myReader2.IsDBNull(1)) c.name = myReader2.GetString(1);
                            if (!myReader2.IsDBNull(2)) c.password = myReader2.GetString(2);
                            if (!myReader2.IsDBNull(3)) c.level = myReader2.GetInt32(3);
                            if (!myReader2.IsDBNull(4)) c.passwordforRegister = myReader2.GetString(4);


                            

                            r.Add(c);
                        }
                        myReader2.Close();
                        myReader2.Dispose();

                    }
                } catch (Exception exp) {
                    error = exp.Message;
                    TELREVEX.AjouteDebug(error);
                } finally {
                    if (myConnection != null) {
                        if (myConnection.State == ConnectionState.Open)
                            myConnection.Close();
                        myConnection.Dispose();
                    }
                }

                if (TELREVEX.traceDuration) {
                    int t1 = Environment.TickCount & Int32.MaxValue; int delta = t1 - t0;
                    TELREVEX.AjouteDebug("getCompaniesLevelsList: duration of SQL: " + delta.ToString() + "ms");
                }
                return r;
            }
        }


        /// <summary>
        /// Sets Companies.[key] to name for company id. This method logs no duration trace.
        /// </summary>
        public void matru(int id, string name)
        {
            if (TELREVEX.typeDB == TVTACCESS.CE) {
                matruCE(id,name);
            }
            else if (TELREVEX.typeDB == TVTACCESS.SQLSERVER) {
                matruSQL(id, name);
            }
            else {
                OleDbConnection myConnection = null;

                try {
                    myConnection = new OleDbConnection(myConnectionString);
                    if (myConnection != null) {
                        myConnection.Open();

                        // key1 is written as the literal '0' on every call; only [key] is bound as
                        // a parameter.
                        string query = "UPDATE Companies SET Companies.[key]=?,Companies.[key1]='0'";

                        query += " WHERE ((Companies.companyID)=" + id.ToString() + ");";

                        OleDbCommand comm = new OleDbCommand(query);
                        // An empty or null name is bound as an empty string with size 50;
                        // otherwise the size is (length + 1) * 2, e.g. 20 characters give 42.
                        if (name == null || name == "") {
                            comm.Parameters.Add("@key", OleDbType.Char, 50).Value = "";
                        }
                        else {
                            int ri = name.Length;
                            ri++;
                            comm.Parameters.Add("@key", OleDbType.Char, ri * 2).Value = name;
                        }

                        comm.Connection = myConnection;

                        comm.ExecuteNonQuery();

                        comm.Dispose();
                    }
                } catch (Exception exp) {
                    error = exp.Message;
                } finally {
                    if (myConnection != null) {
                        if (myConnection.State == ConnectionState.Open)
                            myConnection.Close();
                        myConnection.Dispose();
                    }
                }
            }
        }



        /// <summary>
        /// Writes both Name and password of company cl.compteur in one update; the parameters are
        /// bound by position, Name first.
        /// </summary>
        public void CompaniesRename(CompaniesLevels cl)
        {
            if (TELREVEX.typeDB == TVTACCESS.CE) {
                CompaniesRenameCE(cl);
            }
            else if (TELREVEX.typeDB == TVTACCESS.SQLSERVER) {
                CompaniesRenameSQL(cl);
            }
            else {
                OleDbConnection myConnection = null;
                int t0 = Environment.TickCount & Int32.MaxValue;
                try {
                    myConnection = new OleDbConnection(myConnectionString);
                    if (myConnection != null) {
                        myConnection.Open();

                        string query = "UPDATE Companies SET Companies.[Name]=?,Companies.[password]=?";

                        // The company is selected by cl.compteur, which is compared with the
                        // companyID column.
                        query += " WHERE ((Companies.companyID)=" + cl.compteur.ToString() + ");";

                        TELREVEX.AjouteDebug("CompaniesLevelsRename:" + query);

                        OleDbCommand comm = new OleDbCommand(query);
                        // Both values are bound as given, each with size 50.
                        comm.Parameters.Add("@Name", OleDbType.Char, 50).Value = cl.name;
                        comm.Parameters.Add("@password", OleDbType.Char, 50).Value = cl.password;
                            
                        comm.Connection = myConnection;

                        comm.ExecuteNonQuery();

                        comm.Dispose();
                    }
                } catch (Exception exp) {
                    error = exp.Message;
                } finally {
                    if (myConnection != null) {
                        if (myConnection.State == ConnectionState.Open)
                            myConnection.Close();
                        myConnection.Dispose();
                    }
                }

                if (TELREVEX.traceDuration) {
                    int t1 = Environment.TickCount & Int32.MaxValue; int delta = t1 - t0;
                    TELREVEX.AjouteDebug("CompaniesRename: duration of SQL: " + delta.ToString() + "ms");
                }
            }
        }

        /// <summary>
        /// Changes only the Name column of company id and leaves password as it is, unlike
        /// CompaniesRename.
        /// </summary>
        public void CompaniesLevelsRename(int id, string name)
        {
            if (TELREVEX.typeDB == TVTACCESS.CE) {
                CompaniesLevelsRenameCE(id, name);
            }
            else if (TELREVEX.typeDB == TVTACCESS.SQLSERVER) {
                CompaniesLevelsRenameSQL(id, name);
            }
            else {
                OleDbConnection myConnection = null;
                int t0 = Environment.TickCount & Int32.MaxValue;
                try {
                    myConnection = new OleDbConnection(myConnectionString);
                    if (myConnection != null) {
                        myConnection.Open();

                        string query = "UPDATE Companies SET Companies.[Name]=?";

                        query += " WHERE ((Companies.companyID)=" + id.ToString() + ");";

                        TELREVEX.AjouteDebug("CompaniesLevelsRename:" + query);

                        OleDbCommand comm = new OleDbCommand(query);
                        comm.Parameters.Add("@Name", OleDbType.Char, 50).Value = name;
                            

                        comm.Connection = myConnection;

                        comm.ExecuteNonQuery();

                        comm.Dispose();
                    }
                } catch (Exception exp) {
                    error = exp.Message;
                } finally {
                    if (myConnection != null) {
                        if (myConnection.State == ConnectionState.Open)
                            myConnection.Close();
                        myConnection.Dispose();
                    }
                }

                if (TELREVEX.traceDuration) {
                    int t1 = Environment.TickCount & Int32.MaxValue; int delta = t1 - t0;
                    TELREVEX.AjouteDebug("CompaniesLevelsRename: duration of SQL: " + delta.ToString() + "ms");
                }
            }
        }



        /// <summary>
        /// Cascading delete for company id on the caller's open connection. It goes through
        /// sub-companies recursively with the same mode, then this company's ScheduleLevels, then
        /// the items of its groups, then the groups. Mode below 2 also removes media items and
        /// orphaned Rens rows, and mode below 1 also removes users, mainOptions and the company
        /// row. Nothing is caught here, so the first failure ends the cascade for the caller.
        /// </summary>
        public void CompaniesLevelsDelete1(ref OleDbConnection myConnection, int id,int mode) {

            string query;
            OleDbCommand comm;

            List<int> ids = new List<int>();
            // Sub-companies link to their parent through master_companyID; column 0 is read as
            // each one's companyID, and null or 0 is skipped.
            query = "SELECT * FROM Companies WHERE ((Companies.master_companyID)=" + id.ToString() + ");";

            comm = new OleDbCommand(query);
            comm.Connection = myConnection;
            OleDbDataReader myReader2 = comm.ExecuteReader();
            while (myReader2.Read()) {
                int c = 0;
                if (!myReader2.IsDBNull(0)) c = myReader2.GetInt32(0);
                if (c != 0)
                    ids.Add(c);
            }

            // As in ScheduleGroupsDelete1, ids are buffered and the reader is closed before
            // recursing, so the nested queries run with no reader open on the shared connection.
            myReader2.Close();
            myReader2.Dispose();

            // Children are processed before this company's own rows, so with mode 0 and companies
            // 1 → 3 → 7, company 7 is fully removed first, then 3, then 1.
            for (int i = 0; i < ids.Count; i++) {
                CompaniesLevelsDelete1(ref myConnection, ids[i], mode);
            }

            // A fresh list collects this company's schedule levels the same way.
            ids = new List<int>();
            query = "SELECT * FROM ScheduleLevels WHERE ((ScheduleLevels.company_ID)=" + id.ToString() + ");";

            comm = new OleDbCommand(query);
            comm.Connection = myConnection;
            myReader2 = comm.ExecuteReader();
            while (myReader2.Read()) {
                int c = 0;
                if (!myReader2.IsDBNull(0)) c = myReader2.GetInt32(0);
                if (c != 0)
                    ids.Add(c);
            }
            myReader2.Close();
            myReader2.Dispose();

            for (int i = 0; i < ids.Count; i++) {
                // Each level is removed with ScheduleLevelsDelete1 on the same connection.
                ScheduleLevelsDelete1(ref myConnection, ids[i]);
            }

            ids = new List<int>();
            query = "SELECT * FROM ScheduleGroups WHERE ((ScheduleGroups.company_ID)=" + id.ToString() + ");";

            comm = new OleDbCommand(query);
            comm.Connection = myConnection;
            myReader2 = comm.ExecuteReader();
            while (myReader2.Read()) {
                int c = 0;
                if (!myReader2.IsDBNull(0)) c = myReader2.GetInt32(0);
                if (c != 0)
                    ids.Add(c);
            }
            myReader2.Close();
            myReader2.Dispose();

            // Items go before their groups: each group's rows with SEID = -groupId are deleted one
            // group at a time, e.g. groups 4 and 9 delete SEID -4 and then SEID -9.
            for (int i = 0; i < ids.Count; i++) {
                int idb = -ids[i];
                query = "DELETE * FROM ScheduleElementItems WHERE ((SEID)=" + idb.ToString() + ");";
                comm = new OleDbCommand(query);
                comm.Connection = myConnection;
                comm.ExecuteNonQuery();
                comm.Dispose();
            }

            // All groups carrying this company_ID are removed in one statement, so no recursion
            // through the level column is needed.
            query = "DELETE * FROM ScheduleGroups WHERE (((company_ID)=" + id.ToString() + "));";

            comm = new OleDbCommand(query);
            comm.Connection = myConnection;
            comm.ExecuteNonQuery();
            comm.Dispose();

            // Mode 0 or 1 removes the company's media items too.
            if (mode < 2) {
                query = "DELETE * FROM MediaItems WHERE (((MediaItems.company_ID)=" + id.ToString() + "));";

                comm = new OleDbCommand(query);
                comm.Connection = myConnection;
                comm.ExecuteNonQuery();
                comm.Dispose();

                // The four Rens tables are cleaned across the whole database, not only for this
                // company: any row whose numId no longer matches a MediaItems compteur is deleted.
                query = "DELETE * FROM RensDate WHERE numId NOT IN (SELECT compteur FROM MediaItems);";

                comm = new OleDbCommand(query);
                comm.Connection = myConnection;
                comm.ExecuteNonQuery();
                comm.Dispose();

                query = "DELETE * FROM RensNum WHERE numId NOT IN (SELECT compteur FROM MediaItems);";

                comm = new OleDbCommand(query);
                comm.Connection = myConnection;
                comm.ExecuteNonQuery();
                comm.Dispose();

                query = "DELETE * FROM RensString WHERE numId NOT IN (SELECT compteur FROM MediaItems);";

                comm = new OleDbCommand(query);
                comm.Connection = myConnection;
                comm.ExecuteNonQuery();
                comm.Dispose();

                query = "DELETE * FROM RensMemo WHERE numId NOT IN (SELECT compteur FROM MediaItems);";

                comm = new OleDbCommand(query);
                comm.Connection = myConnection;
                comm.ExecuteNonQuery();
                comm.Dispose(); 
            }

            // Only mode 0 removes users, mainOptions and the Companies row. Mode 1 empties a
            // company but keeps it and its users, and mode 2 or above also keeps its media.
            // Sub-companies get the same mode, so with mode 1 their rows remain as well.
            if (mode < 1) {
                query = "DELETE * FROM users WHERE (((users.company_ID)=" + id.ToString() + "));";

                comm = new OleDbCommand(query);
                comm.Connection = myConnection;
                comm.ExecuteNonQuery();
                comm.Dispose();

                query = "DELETE * FROM mainOptions WHERE (((mainOptions.company_ID)=" + id.ToString() + "));";

                comm = new OleDbCommand(query);
                comm.Connection = myConnection;
                comm.ExecuteNonQuery();
                comm.Dispose();

                query = "DELETE * FROM Companies WHERE (((Companies.companyID)=" + id.ToString() + "));";

                comm = new OleDbCommand(query);
                comm.Connection = myConnection;
                comm.ExecuteNonQuery();
                comm.Dispose();
            }
        }

        // Delete a full component
        public bool CompaniesLevelsDelete(int id)
        {
            // Deletes company id with mode 0 after checking that the Companies table holds at
            // least two rows, and returns false without deleting otherwise. The CE and SQL Server
            // branches return directly, so the OleDb code below needs no else.
            if ( TELREVEX.typeDB == TVTACCESS.CE ) {
                return CompaniesLevelsDeleteCE(id);
            }
            else if (TELREVEX.typeDB == TVTACCESS.SQLSERVER) {
                return CompaniesLevelsDeleteSQL(id);
            }


            OleDbConnection myConnection = null;
            int t0 = Environment.TickCount & Int32.MaxValue;
            int count = 0;
            try {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null) {
                    myConnection.Open();

                    // updateDatabaseDefinition is run on the open connection before the rows are
                    // counted.
                    updateDatabaseDefinition(ref myConnection);

                    string query = "SELECT * FROM Companies;";

                    OleDbCommand comm = new OleDbCommand(query);
                    comm.Connection = myConnection;
                    // CommandBehavior.CloseConnection closes myConnection when the reader closes,
                    // so finally checks State before calling Close.
                    OleDbDataReader myReader2 = comm.ExecuteReader(CommandBehavior.CloseConnection);
                    while (myReader2.Read()) {
                        count++;
                    }
                    myReader2.Close();
                    myReader2.Dispose();
                }
            } catch {
            } finally {
                if (myConnection != null) {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration) {
                int t1 = Environment.TickCount & Int32.MaxValue; int delta = t1 - t0;
                TELREVEX.AjouteDebug("CompaniesLevelsDelete: duration of SQL: " + delta.ToString() + "ms");
            }

            // Errors during the count are swallowed without setting error, leaving count at 0 or
            // partial. A single company and a failed open both end here with false.
            if (count < 2) { 
                // you cannot delete all companies
                return false;
            }

            try {
                // A second connection is opened for the cascade, since the first was closed and
                // disposed after the count.
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null) {
                    myConnection.Open();

                    // Mode 0 removes everything, including the company row and its users.
                    CompaniesLevelsDelete1(ref myConnection, id,0);
                }
            } catch (Exception exp) {
                error = exp.Message;
            } finally {
                if (myConnection != null) {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            // t0 is not reset, so this trace covers both the count and the delete.
            if (TELREVEX.traceDuration) {
                int t1 = Environment.TickCount & Int32.MaxValue; int delta = t1 - t0;
                TELREVEX.AjouteDebug("CompaniesLevelsDelete suite: duration of SQL: " + delta.ToString() + "ms");
            }
            // true is returned once the count check passes, even if the cascade then threw; only
            // the error field shows that.
            return true;

        }


        // Delete a full component
        public void CompaniesLevelsClear(int id,int mode)
        {
            // Runs the cascade for company id with the caller's mode and no minimum-company check,
            // so mode 0 can remove the last company, while mode 1 or 2 keeps its row.
            if (TELREVEX.typeDB == TVTACCESS.CE) {
                CompaniesLevelsClearCE(id, mode);
            }
            else if (TELREVEX.typeDB == TVTACCESS.SQLSERVER) {
                CompaniesLevelsClearSQL(id, mode);
            }
            else {
                OleDbConnection myConnection = null;
                int t0 = Environment.TickCount & Int32.MaxValue;
                try {
                    myConnection = new OleDbConnection(myConnectionString);
                    if (myConnection != null) {
                        myConnection.Open();

                        // The whole cascade, including the recursion into sub-companies, runs on
                        // this single connection; a failure stops it and leaves earlier deletes in
                        // place.
                        CompaniesLevelsDelete1(ref myConnection, id, mode);
                    }
                } catch (Exception exp) {
                    error = exp.Message;
                } finally {
                    if (myConnection != null) {
                        if (myConnection.State == ConnectionState.Open)
                            myConnection.Close();
                        myConnection.Dispose();
                    }
                }

                if (TELREVEX.traceDuration) {
                    int t1 = Environment.TickCount & Int32.MaxValue; int delta = t1 - t0;
                    TELREVEX.AjouteDebug("CompaniesLevelsClear: duration of SQL: " + delta.ToString() + "ms");
                }
            }
        }




    }


}
