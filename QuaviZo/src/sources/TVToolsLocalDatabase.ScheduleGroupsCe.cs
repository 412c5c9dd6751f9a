/*
 * Reads and writes schedule groups in a SQL Server Compact database. Groups form a tree in
 * ScheduleGroups, where a row's level column holds the compteur of its parent and 0 marks a root.
 * ScheduleLevels holds sub-levels, and ScheduleElementItems holds a group's items, linked back by
 * a negated SEID. Each public method opens its own SqlCeConnection, using myConnectionStringRead
 * for reads and myConnectionString for writes, and closes and disposes it in finally. Exceptions
 * are not rethrown: the message goes to this.error, and the method returns the value it had built
 * by then. When TVT.traceDuration is set, elapsed milliseconds are logged through TVT.AjouteDebug.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlServerCe;
using System.Data;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {

        // procedures

        // ScheduleLevels procedures


        // ajoute un sous niveau aux éléments groups
        public int ScheduleLevelsAddSubLevelCE(int company_ID, int master, string name, string paramSL, int masterLevel)
        {
            // Stays 0 unless both the insert and the identity read succeed, so callers see 0 for
            // any failure.
            int id = 0;
            SqlCeConnection myConnection = null;
            // Masking with Int32.MaxValue clears the sign bit, so the start tick here and the end
            // tick read later both fall in 0..Int32.MaxValue before they are subtracted.
            int t0 = Environment.TickCount & Int32.MaxValue;
            try
            {
                // Inserts go through the write connection string; the read-only string is used
                // only by the SELECT methods.
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    // Only name and paramSL go in as ? markers, which are filled by position, so
                    // the two parameters below must be added in the same order as their markers.
                    // The integer columns are written into the text as quoted literals.
                    myConnection.Open();

                    // faire enregistrement
                    string SQL = "INSERT INTO ScheduleLevels([name],[level],[masterLevel],[paramSL],[company_ID]) VALUES (";
                    // name
                    SQL += "?,";
                    // level
                    SQL += "'" + master.ToString() + "',";
                    // masterLevel
                    SQL += "'" + masterLevel.ToString() + "',";
                    // paramSL
                    SQL += "?,";
                    // company_ID
                    SQL += "'" + company_ID.ToString() + "');";
                    TVT.AjouteDebug("ScheduleLevelsAddSubLevel:" + master.ToString() + " name:" + name);
                    // A null name is stored as an empty string rather than as a database null.
                    if (name == null) name = "";
                    SqlCeCommand cmd = new SqlCeCommand(SQL);
                    cmd.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = name;
                    // An absent or empty paramSL is bound as an empty string with a fixed size of
                    // 255.
                    if (paramSL == null || paramSL == "")
                    {
                        cmd.Parameters.Add("@paramSL", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else {
                        // The parameter size is (Length + 1) * 2, so a 10-character paramSL gives
                        // size 22; the size follows the text and has no upper limit of 255.
                        int l = paramSL.Length; l++;
                        cmd.Parameters.Add("@paramSL", System.Data.SqlDbType.NVarChar, l * 2).Value = paramSL;
                    }
                    // The command gets its connection only now, after both parameters are in
                    // place; ExecuteNonQuery needs it to be set and open.
                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();

                    // lecture ID créé
                    SQL = "Select @@Identity";
                    // The same command and open connection are reused right after the insert, so
                    // @@Identity returns the identity value that this insert created.
                    cmd.CommandText = SQL;
                    // ExecuteScalar returns the identity as an object, and Convert.ToInt32 turns
                    // it into the new row id that the method returns.
                    id = Convert.ToInt32(cmd.ExecuteScalar());
                    cmd.Dispose();
                }

            }
            catch (Exception ex)
            {
                // Any failure, whether opening, inserting or reading the identity, ends here with
                // id left at its last value, normally 0.
                this.error = ex.Message;
                TVT.AjouteDebug("ScheduleLevelsAddSubLevelCE error=" + this.error);
            }
            finally
            {
                // fermer les choses
                if (myConnection != null)
                {
                    // Close is called only when Open succeeded; Dispose runs in every case once
                    // the connection object exists.
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                // The end tick is masked the same way as t0, so both values use the same range
                // before the subtraction.
                int duration = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("ScheduleLevelsAddSubLevel: duration of SQL: " + duration.ToString() + "ms");
            }
            return id;
        }

        // SQL récupérer les éléments ScheduleGroups
        public ScheduleGroups getScheduleGroupsCE(int ID)
        {
            // Stays null when no row matches the id or when the query fails.
            ScheduleGroups sg = null;
            SqlCeConnection myConnection = null;
            int t0 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // lire les éléments
                    string SQL = "SELECT * FROM ScheduleGroups WHERE (((ScheduleGroups.compteur)=" + ID.ToString() + "))" +
                        " ORDER BY ScheduleGroups.name;";
                    SqlCeCommand cmd = new SqlCeCommand(SQL);
                    cmd.Connection = myConnection;
                    SqlCeDataReader dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        // The fields are read by ordinal, so this depends on the column order that
                        // SELECT * returns: compteur, level, name, company_ID, dirType, duration,
                        // title, description, paramSEI, condSEI. A null column leaves the field at
                        // its ScheduleGroups default.
                        sg = new ScheduleGroups();
                        // compteur
                        if (!dr.IsDBNull(0)) sg.compteur = dr.GetInt32(0);
                        // level
                        if (!dr.IsDBNull(1)) sg.level = dr.GetInt32(1);
                        // name
                        if (!dr.IsDBNull(2)) sg.name = dr.GetString(2);
                        // company_ID
                        if (!dr.IsDBNull(3)) sg.company_ID = dr.GetInt32(3);
                        // dirType
                        if (!dr.IsDBNull(4)) sg.dirType = dr.GetInt32(4);
                        // duration
                        if (!dr.IsDBNull(5)) sg._duration = dr.GetInt32(5);
                        // Title
                        if (!dr.IsDBNull(6)) sg.title = dr.GetString(6);
                        // Description
                        if (!dr.IsDBNull(7)) sg.description = dr.GetString(7);
                        // paramSEI
                        if (!dr.IsDBNull(8)) sg.paramSEI = dr.GetString(8);
                        // condSEI
                        if (!dr.IsDBNull(9)) sg.condSEI = dr.GetString(9);


                    }
                    // The reader is closed before the finally block closes the connection.
                    dr.Close();
                    dr.Dispose();
                }

            }
            catch (Exception ex)
            {
                this.error = ex.Message;
                TVT.AjouteDebug("getScheduleGroupsCE error=" + this.error);
            }
            finally
            {
                // fermer les choses
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int duration = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("getScheduleGroupsList: duration of SQL: " + duration.ToString() + "ms");
            }
            return sg;
        }

        // SQL récupérer les éléments ScheduleGroups
        public List<ScheduleGroups> getScheduleGroupsListCE(int company_ID)
        {
            // Never null: callers get an empty or partly filled list on failure, and the list is
            // sorted by name.
            List<ScheduleGroups> groups = new List<ScheduleGroups>();
            SqlCeConnection myConnection = null;
            int t0 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // lire les éléments
                    string SQL = "SELECT * FROM ScheduleGroups WHERE (((ScheduleGroups.company_ID)=" + company_ID.ToString() + "))" +
                        " ORDER BY ScheduleGroups.name;";
                    SqlCeCommand cmd = new SqlCeCommand(SQL);
                    cmd.Connection = myConnection;
                    SqlCeDataReader dr = cmd.ExecuteReader();
                    while (dr.Read())
                    {
                        // Same ordinal-to-field mapping as in getScheduleGroupsCE; a change to the
                        // table's column order must be made in both places.
                        ScheduleGroups sg = new ScheduleGroups();
                        // compteur
                        if (!dr.IsDBNull(0)) sg.compteur = dr.GetInt32(0);
                        // level
                        if (!dr.IsDBNull(1)) sg.level = dr.GetInt32(1);
                        // name
                        if (!dr.IsDBNull(2)) sg.name = dr.GetString(2);
                        // company_ID
                        if (!dr.IsDBNull(3)) sg.company_ID = dr.GetInt32(3);
                        // dirType
                        if (!dr.IsDBNull(4)) sg.dirType = dr.GetInt32(4);
                        // duration
                        if (!dr.IsDBNull(5)) sg._duration = dr.GetInt32(5);
                        // Title
                        if (!dr.IsDBNull(6)) sg.title = dr.GetString(6);
                        // Description
                        if (!dr.IsDBNull(7)) sg.description = dr.GetString(7);
                        // paramSEI
                        if (!dr.IsDBNull(8)) sg.paramSEI = dr.GetString(8);
                        // condSEI
                        if (!dr.IsDBNull(9)) sg.condSEI = dr.GetString(9);


                        groups.Add(sg);
                    }
                    dr.Close();
                    dr.Dispose();

                    // est ce qu’il n’existe pas d’élément, alors on le crée
                    if (groups.Count == 0)
                    {
                        // fermer d’abord
                        if (myConnection.State == ConnectionState.Open) myConnection.Close();
                        myConnection.Dispose();


                        myConnection = new SqlCeConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();

                            // name is the only ? marker; the fixed values 0, company_ID, 1 and 0
                            // are written into the text.
                            SQL = "INSERT INTO ScheduleGroups([name],[level],[company_ID],[dirType],[Duration]) VALUES (";
                            // name
                            SQL += "?,";
                            // level
                            SQL += "'0',";
                            // company_ID
                            SQL += "'" + company_ID.ToString() + "',";
                            // dirType
                            SQL += "'1',";
                            // duration
                            SQL += "'0');";
                            SqlCeCommand cmd2 = new SqlCeCommand(SQL);
                            cmd2.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = "Groups";
                            cmd2.Connection = myConnection;
                            cmd2.ExecuteNonQuery();

                            // lecture ID créé
                            SQL = "Select @@Identity";
                            cmd2.CommandText = SQL;
                            // The object returned mirrors the inserted columns. title,
                            // description, paramSEI and condSEI keep their defaults, since the
                            // insert did not set them.
                            ScheduleGroups sg = new ScheduleGroups();
                            // compteur comes from @@Identity, read on the same connection right
                            // after the insert.
                            sg.compteur = Convert.ToInt32(cmd2.ExecuteScalar());
                            sg.level = 0;
                            sg.name = "Groups";
                            sg.company_ID = company_ID;
                            sg.dirType = 1;
                            sg._duration = 0;
                            groups.Add(sg);
                            cmd2.Dispose();
                        }


                    }
                }

            }
            catch (Exception ex)
            {
                this.error = ex.Message;
                TVT.AjouteDebug("getScheduleGroupsList error=" + this.error);
            }
            finally
            {
                // fermer les choses
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int duration = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("getScheduleGroupsList: duration of SQL: " + duration.ToString() + "ms");
            }
            return groups;
        }


        // SQL changer un nom pour les ScheduleGroups
        public void ScheduleGroupsRenameCE(int id, string name)
        {
            SqlCeConnection myConnection = null;
            int t0 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // faire enregistrement
                    string SQL = "UPDATE ScheduleGroups SET ScheduleGroups.[name]=?";
                    // où
                    SQL += " WHERE ((ScheduleGroups.compteur)=" + id.ToString() + ");";
                    // The logged SQL still holds the ? marker, not the name value.
                    TVT.AjouteDebug("ScheduleGroupsRename:" + SQL);
                    SqlCeCommand cmd = new SqlCeCommand(SQL);
                    // The value is bound with size 50, the same length used for names in the other
                    // methods.
                    cmd.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = name;
                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();

                    cmd.Dispose();
                }

            }
            catch (Exception ex)
            {
                this.error = ex.Message;
                TVT.AjouteDebug("ScheduleGroupsRename error=" + this.error);
            }
            finally
            {
                // fermer les choses
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int duration = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("ScheduleGroupsRename: duration of SQL: " + duration.ToString() + "ms");
            }
        }

        // SQL mettre à jour les modifications des groups schedule
        public void updateModifsScheduleGroupsCE(ScheduleGroups mi)
        {
            SqlCeConnection myConnection = null;
            int t0 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    // Name, title and description are checked by valideLongueur against 50, 255
                    // and 255 before binding. The results are assigned back to mi, so the caller's
                    // object is changed in place.
                    mi.name = valideLongueur(mi.name, 50);
                    mi.title = valideLongueur(mi.title, 255);
                    mi.description = valideLongueur(mi.description, 255);


                    myConnection.Open();
                    // faire enregistrement
                    string SQL = "UPDATE ScheduleGroups SET name=?,title=?,description=?,paramSEI=?,condSEI=?,[Duration]='" + mi.duration.ToString() + "' WHERE ((ScheduleGroups.[compteur])=" + mi.compteur.ToString() + ");";
                    SqlCeCommand cmd = new SqlCeCommand(SQL);
                    cmd.Connection = myConnection;
                    // paramètres dans l’ordre des colonnes
                    if (mi.name == null || mi.name == "")
                    {
                        cmd.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = "";
                    }
                    else {
                        cmd.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = mi.name;
                    }
                    if (mi.title == null || mi.title == "") {
                        cmd.Parameters.Add("@title", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else {
                        cmd.Parameters.Add("@title", System.Data.SqlDbType.NVarChar, 255).Value = mi.title;
                    }
                    if (mi.description == null || mi.description == "") {
                        cmd.Parameters.Add("@description", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else {
                        cmd.Parameters.Add("@description", System.Data.SqlDbType.NVarChar, 255).Value = mi.description;
                    }
                    if (mi.paramSEI == null || mi.paramSEI == "")
                    {
                        cmd.Parameters.Add("@paramSEI", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else {
                        // As with paramSL, the size is (Length + 1) * 2: a 100-character paramSEI
                        // gives size 202, not the fixed 255 used for empty values.
                        int l = mi.paramSEI.Length; l++;
                        cmd.Parameters.Add("@paramSEI", System.Data.SqlDbType.NVarChar, l * 2).Value = mi.paramSEI;
                    }
                    if (mi.condSEI == null || mi.condSEI == "")
                    {
                        cmd.Parameters.Add("@condSEI", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else {
                        // condSEI uses the same length-based size as paramSEI.
                        int l = mi.condSEI.Length; l++;
                        cmd.Parameters.Add("@condSEI", System.Data.SqlDbType.NVarChar, l * 2).Value = mi.condSEI;
                    }

                    // The log shows the statement with its ? markers, not the bound values.
                    TVT.AjouteDebug("updateModifsScheduleGroups:" + SQL);
                    cmd.ExecuteNonQuery();

                    cmd.Dispose();
                }

            }
            catch (Exception ex)
            {
                this.error = ex.Message;
                TVT.AjouteDebug("updateModifsScheduleGroups error:" + this.error);
            }
            finally
            {
                // fermer les choses
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int duration = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("updateModifsScheduleGroups: duration of SQL: " + duration.ToString() + "ms");
            }
        }

        // supprime un ensemble
        public void ScheduleGroupsDelete1CE(ref SqlCeConnection myConnection, int id, int dirType)
        {
            string SQL;
            SqlCeCommand cmd;
            // Children are looked up only when dirType is 1. Other groups skip straight to
            // deleting their own items and row.
            if (dirType == 1)
            {
                // c’est un direction file, il faut trouver et supprimer les éléments dessous
                List<int> l = new List<int>();
                // Children are the rows whose level equals this group's compteur.
                SQL = "SELECT * FROM ScheduleGroups WHERE ((ScheduleGroups.level)=" + id.ToString() + ");";
                cmd = new SqlCeCommand(SQL);
                cmd.Connection = myConnection;
                SqlCeDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    int i = 0;
                    // id
                    if (!dr.IsDBNull(0)) i = dr.GetInt32(0);
                    // stamper dans la liste
                    if (i != 0) l.Add(i);
                }
                // All child ids are read first and the reader is closed before any recursive
                // delete runs, so no reader is open while rows of the same table are deleted.
                dr.Close();
                dr.Dispose();
                // traiter tous les éléments trouvés
                for (int i = 0; i < l.Count; i++)
                {
                    // Each child is deleted with the dirType passed to this call, not its own. A
                    // tree deleted from a dirType 1 root therefore looks for children at every
                    // depth.
                    ScheduleGroupsDelete1CE(ref myConnection,l[i],dirType);
                }
            }

            // c’est un simple élément à supprimer
            int elId = -id;
            // The deletion is depth first. For group 5 with children 8 and 9, the subtrees of 8
            // and 9 go first, then the items with SEID -5, then row 5.
            SQL = "DELETE  FROM ScheduleElementItems WHERE ((SEID)=" + elId.ToString() + ");";
            cmd = new SqlCeCommand(SQL);
            cmd.Connection = myConnection;
            cmd.ExecuteNonQuery();
            cmd.Dispose();
            SQL = "DELETE  FROM ScheduleGroups WHERE (((ScheduleGroups.compteur)=" + id.ToString() + "));";
            cmd = new SqlCeCommand(SQL);
            cmd.Connection = myConnection;
            cmd.ExecuteNonQuery();
            cmd.Dispose();
        }

        // supprime un ensemble
        public void ScheduleGroupsDeleteCE(int id, int dirType)
        {
            SqlCeConnection myConnection = null;
            int t0 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // The whole tree is deleted over this one connection without a transaction. If
                    // a step fails, the rows deleted before it stay deleted and the error is only
                    // recorded.
                    ScheduleGroupsDelete1CE(ref myConnection, id, dirType);

                }
            }
            catch (Exception ex)
            {
                this.error = ex.Message;
                TVT.AjouteDebug("ScheduleGroupsDelete: error=" + this.error);
            }
            finally
            {
                // fermer les choses
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int duration = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("ScheduleGroupsDelete: duration of SQL: " + duration.ToString() + "ms");
            }
        }

        // ajoute un sous ensemble
        public ScheduleGroups ScheduleGroupsAddSubLevelCE(int company_ID, int master, int type, string name)
        {
            // Stays null if the connection or the insert fails.
            ScheduleGroups sg = null;
            SqlCeConnection myConnection = null;
            int t0 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // faire enregistrement
                    string SQL = "INSERT INTO ScheduleGroups([name],[level],[company_ID],[dirType],[duration]) VALUES (";
                    // name
                    SQL += "?,";
                    // level
                    SQL += "'" + master.ToString() + "',";
                    // company_ID
                    SQL += "'" + company_ID.ToString() + "',";
                    // dirType
                    SQL += "'" + type.ToString() + "',";
                    // duration
                    SQL += "'0');";
                    TVT.AjouteDebug("ScheduleGroupsAddSubLevel:" + master.ToString() + " name:" + name);
                    // A null name is stored as an empty string, and the returned object gets the
                    // same empty string.
                    if (name == null) name = "";
                    SqlCeCommand cmd = new SqlCeCommand(SQL);
                    cmd.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = name;
                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();

                    // lecture ID créé
                    SQL = "Select @@Identity";
                    cmd.CommandText = SQL;
                    // The object is created before the identity read. If ExecuteScalar throws, a
                    // non-null object is still returned, with compteur left at its default.
                    sg = new ScheduleGroups();
                    sg.company_ID = company_ID;
                    sg.dirType = type;
                    sg._name = name;
                    sg.level = master;
                    // compteur is filled from @@Identity on the same connection that ran the
                    // insert.
                    sg.compteur = Convert.ToInt32(cmd.ExecuteScalar());
                    cmd.Dispose();
                }

            }
            catch (Exception ex)
            {
                this.error = ex.Message;
                TVT.AjouteDebug("ScheduleGroupsAddSubLevel: error=" + this.error);
            }
            finally
            {
                // fermer les choses
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int duration = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("ScheduleGroupsAddSubLevel: duration of SQL: " + duration.ToString() + "ms");
            }
            return sg;
        }


        // crée un groupe d’élément
        public ScheduleGroups creeScheduleGroupCE(string name, int level, int type, int company_ID)
        {
            // Same insert as ScheduleGroupsAddSubLevelCE with the parent given as level. Its catch
            // stores the error but writes no debug log.
            ScheduleGroups sg = null;
            SqlCeConnection myConnection = null;
            int t0 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // faire enregistrement
                    string SQL = "INSERT INTO ScheduleGroups([name],[level],[company_ID],[dirType],[duration]) VALUES (";
                    // name
                    SQL += "?,";
                    // level
                    SQL += "'" + level.ToString() + "',";
                    // company_ID
                    SQL += "'" + company_ID.ToString() + "',";
                    // dirType
                    SQL += "'" + type.ToString() + "',";
                    // duration
                    SQL += "'0');";
                    TVT.AjouteDebug("ScheduleGroupsAddSubLevel:" + level.ToString() + " name:" + name);
                    if (name == null) name = "";
                    SqlCeCommand cmd = new SqlCeCommand(SQL);
                    cmd.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = name;
                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();

                    // lecture ID créé
                    SQL = "Select @@Identity";
                    cmd.CommandText = SQL;
                    // The returned object mirrors only company_ID, dirType, name, level and the
                    // new compteur. title, description and the SEI fields keep their defaults.
                    sg = new ScheduleGroups();
                    sg.company_ID = company_ID;
                    sg.dirType = type;
                    sg._name = name;
                    sg.level = level;
                    sg.compteur = Convert.ToInt32(cmd.ExecuteScalar());
                    cmd.Dispose();
                }

            }
            catch (Exception ex)
            {
                this.error = ex.Message;
            }
            finally
            {
                // fermer les choses
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int duration = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("creeScheduleGroup: duration of SQL: " + duration.ToString() + "ms");
            }
            return sg;
        }

        /// <summary>
        /// Inserts a row from sg's company_ID, level and name with dirType and duration fixed at 0,
        /// and returns the new compteur, or 0 on failure. sg itself is not updated with the new id.
        /// A null sg fails inside the try and returns 0.
        /// </summary>
        public int ScheduleGroupsCreateGroupCE(ScheduleGroups sg)
        {
            int id = 0;
            SqlCeConnection myConnection = null;
            int t0 = Environment.TickCount & Int32.MaxValue;
            try
            {
                int company_ID = sg.company_ID;
                int level = sg.level;
                string name = sg.name;

                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // faire enregistrement
                    string SQL = "INSERT INTO ScheduleGroups([name],[level],[company_ID],[dirType],[duration]) VALUES (";
                    // name
                    SQL += "?,";
                    // level
                    SQL += "'" + level.ToString() + "',";
                    // company_ID
                    SQL += "'" + company_ID.ToString() + "',";
                    // dirType
                    SQL += "'0',";
                    // duration
                    SQL += "'0');";
                    TVT.AjouteDebug("ScheduleGroupsAddSubLevel:" + level.ToString() + " name:" + name);
                    // Only the local copy of a null name becomes an empty string; sg.name is left
                    // unchanged.
                    if (name == null) name = "";
                    SqlCeCommand cmd = new SqlCeCommand(SQL);
                    cmd.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = name;
                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();

                    // lecture ID créé
                    SQL = "Select @@Identity";
                    cmd.CommandText = SQL;
                    // The new id is read from @@Identity on the same connection, right after the
                    // insert.
                    id = Convert.ToInt32(cmd.ExecuteScalar());
                    cmd.Dispose();
                }

            }
            catch (Exception ex)
            {
                this.error = ex.Message;
            }
            finally
            {
                // fermer les choses
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int duration = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("ScheduleGroupsCreateGroup: duration of SQL: " + duration.ToString() + "ms");
            }
            return id;
        }


        // lis tous les éléments d'un groupe
        public List<SEItem> readAllSEItemOfScheduleGroupCE(int compteur)
        {
            // A zero id returns null without querying, while a failed query returns the empty or
            // partly filled list, so callers must handle both null and empty.
            if (compteur == 0) return null;
            List<SEItem> SEs = new List<SEItem>();
            SqlCeConnection myConnection = null;
            int t0 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // lire les éléments
                    int SEID = -compteur;
                    // Rows come back in order1 order, and the list keeps that order.
                    string SQL = "SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE (((ScheduleElementItems.SEID)=" + SEID.ToString() + ")) ORDER BY ScheduleElementItems.order1;";
                    SqlCeCommand cmd = new SqlCeCommand(SQL);
                    cmd.Connection = myConnection;
                    SqlCeDataReader dr = cmd.ExecuteReader();
                    while (dr.Read())
                    {
                        // readSEItemCE converts the reader's current row, so it must be called
                        // only after a successful Read.
                        SEItem se = readSEItemCE(dr);
                        SEs.Add(se);
                    }
                    dr.Close();
                    dr.Dispose();
                }

            }
            catch (Exception ex)
            {
                this.error = ex.Message;
                TVT.AjouteDebug("readAllSEItemOfScheduleGroup: error=" + this.error);
            }
            finally
            {
                // fermer les choses
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int duration = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("readAllSEItemOfScheduleGroup: duration of SQL: " + duration.ToString() + "ms");
            }
            return SEs;
        }

        // teste si un élément est utilisé dans les scheduleGroup
        public bool testeSiMediaItemUtiliseCE(int compteur)
        {
            // A zero id is reported as unused without querying.
            if (compteur == 0) return false;
            List<SEItem> SEs = new List<SEItem>();
            SqlCeConnection myConnection = null;
            int t0 = Environment.TickCount & Int32.MaxValue;
            bool reponse = false;
            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // lire les éléments
                    int id = compteur;
                    // Looks for any element item whose MediaItemID equals the given id, in every
                    // group.
                    string SQL = "SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE ((ScheduleElementItems.MediaItemID)=" + id.ToString() + ");";
                    SqlCeCommand cmd = new SqlCeCommand(SQL);
                    cmd.Connection = myConnection;
                    SqlCeDataReader dr = cmd.ExecuteReader();
                    // One matching row is enough for true. The method also returns true when the
                    // query fails, so the item is treated as used.
                    if (dr.Read())
                    {
                        reponse = true;
                    }
                    dr.Close();
                    dr.Dispose();
                }

            }
            catch (Exception ex)
            {
                reponse = true;
                this.error = ex.Message;
                TVT.AjouteDebug("readAllSEItemOfScheduleGroup: error=" + this.error);
            }
            finally
            {
                // fermer les choses
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int duration = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("readAllSEItemOfScheduleGroup: duration of SQL: " + duration.ToString() + "ms");
            }
            return reponse;
        }


        // sauver un scheduleGroup
        public void saveScheduleGroupCE(ScheduleGroups sg)
        {
            if (sg == null) return;
            SqlCeConnection myConnection = null;
            int t0 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                }

            }
            catch (Exception ex)
            {
                this.error = ex.Message;
            }
            finally
            {
                // fermer les choses
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int duration = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("saveScheduleGroup: duration of SQL: " + duration.ToString() + "ms");
            }
        }
    }
}
