/*
 * Reads and writes a tree of schedule groups in a SQL Server Compact database, plus the schedule
 * element items attached to each group and the list of companies. Each group row points to its
 * parent by storing the parent's compteur in level. Items belong to a group through an SEID equal
 * to the group's compteur negated. Each public method opens its own connection, using
 * myConnectionStringRead for pure queries and myConnectionString for writes, and closes and
 * disposes it in finally. Failures are never thrown to the caller: the message is stored in the
 * shared error field, usually logged, and the method returns its default result. When
 * TVT.traceDuration is set, the elapsed milliseconds are logged.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;

using System.Data.SqlServerCe;

namespace QuaviZo.sources {
    public partial class TVToolsLocalDatabase {

    /********************************         SCHEDULE GROUPS            ****************************/


/// <summary>
/// getScheduleGroup
/// </summary>

public  ScheduleGroups getScheduleGroupsCE(int ID)
    {
       // Stays null when no row has this compteur or the query fails, so callers must test for
       // null.
       ScheduleGroups section = null;

        SqlCeConnection myConnection = null;

        // Masking with Int32.MaxValue clears the sign bit, so the start time is never negative;
        // for example a TickCount of -5 becomes 2147483643.
        int t1 = Environment.TickCount & Int32.MaxValue;

        try
        {
            myConnection = new SqlCeConnection(myConnectionStringRead);

            if (myConnection != null)
            {

                myConnection.Open();

                // Matching on compteur finds at most one row; only the first row read is kept.
                string command1 = @"SELECT * FROM ScheduleGroups WHERE (((ScheduleGroups.compteur)=" +ID.ToString()+ ")) ORDER BY ScheduleGroups.name;";

                SqlCeCommand sqlCommand1 = new SqlCeCommand(command1)
                {
                    Connection = myConnection
                };

                SqlCeDataReader ireader1 = sqlCommand1.ExecuteReader();

                if (ireader1.Read())
                {
                    section = new ScheduleGroups();
                    
                    // The ordinals 0 to 9 rely on the column order returned by SELECT * on
                    // ScheduleGroups. A NULL column leaves the object's default value in place.
                    if (!ireader1.IsDBNull(0)) { section.compteur = ireader1.GetInt32(0); }
                    if (!ireader1.IsDBNull(1)) { section.level = ireader1.GetInt32(1); }
                    if (!ireader1.IsDBNull(2)) { section.name = ireader1.GetString(2); }
                    if (!ireader1.IsDBNull(3)) { section.company_ID = ireader1.GetInt32(3); }
                    if (!ireader1.IsDBNull(4)) { section.dirType = ireader1.GetInt32(4); }
                    if (!ireader1.IsDBNull(5)) { section._duration = ireader1.GetInt32(5); }
                    if (!ireader1.IsDBNull(6)) { section.title = ireader1.GetString(6); }
                    if (!ireader1.IsDBNull(7)) { section.description = ireader1.GetString(7); }
                    if (!ireader1.IsDBNull(8)) { section.paramSEI = ireader1.GetString(8); }
                    if (!ireader1.IsDBNull(9)) { section.condSEI = ireader1.GetString(9); }
                   

                }
                ireader1.Close();
                ireader1.Dispose();
            }
        }
        catch (Exception oe)
        {
            error = oe.Message;
            TVT.AjouteDebug("getScheduleGroupsCE error=" + error);
        }
        finally
        {
            if (myConnection != null && myConnection.State == ConnectionState.Open) { myConnection.Close(); }
            if (myConnection != null) { myConnection.Dispose(); }
        }

        if (TVT.traceDuration)
        {
            // Subtracting the same masked start value gives the elapsed milliseconds for the whole
            // method, connection open included.
            int t3 = (Environment.TickCount & Int32.MaxValue) - t1;
            TVT.AjouteDebug("getScheduleGroupsList: duration of SQL: " + t3.ToString() + "ms");
        }
        return section;
    }




    /// <summary>
    /// Lecture de la liste des ScheduleGroups
    /// </summary>
    public List<ScheduleGroups> getScheduleGroupsListCE(int company_ID)
    {
        // Stays an empty list, never null, when the read fails before any row is added.
        List<ScheduleGroups> returnList = new List<ScheduleGroups>();

        SqlCeConnection myConnection = null;

        int t1 = Environment.TickCount & Int32.MaxValue;

        try
        {
            myConnection = new SqlCeConnection(myConnectionStringRead);

            if (myConnection != null)
            {

                myConnection.Open();

                // Returns every group of one company, roots and sub-levels alike, sorted by name;
                // the tree shape is rebuilt from each row's level.
                string command1 = @"SELECT * FROM ScheduleGroups WHERE (((ScheduleGroups.company_ID)=" +
                                        company_ID.ToString() + ")) ORDER BY ScheduleGroups.name;";

                SqlCeCommand sqlCommand1 = new SqlCeCommand(command1);
                sqlCommand1.Connection = myConnection;

                SqlCeDataReader ireader1 = sqlCommand1.ExecuteReader();


                while (ireader1.Read())
                {
                    ScheduleGroups section = new ScheduleGroups();
                    
                    // Same column-to-field mapping as getScheduleGroupsCE, so both must change
                    // together if the table's columns move.
                    if (!ireader1.IsDBNull(0)) { section.compteur = ireader1.GetInt32(0); }
                    if (!ireader1.IsDBNull(1)) { section.level = ireader1.GetInt32(1); }
                    if (!ireader1.IsDBNull(2)) { section.name = ireader1.GetString(2); }
                    if (!ireader1.IsDBNull(3)) { section.company_ID = ireader1.GetInt32(3); }
                    if (!ireader1.IsDBNull(4)) { section.dirType = ireader1.GetInt32(4); }
                    if (!ireader1.IsDBNull(5)) { section._duration = ireader1.GetInt32(5); }
                    if (!ireader1.IsDBNull(6)) { section.title = ireader1.GetString(6); }
                    if (!ireader1.IsDBNull(7)) { section.description = ireader1.GetString(7); }
                    if (!ireader1.IsDBNull(8)) { section.paramSEI = ireader1.GetString(8); }
                    if (!ireader1.IsDBNull(9)) { section.condSEI = ireader1.GetString(9); }

                    returnList.Add(section);
                }
                ireader1.Close();
                ireader1.Dispose();


                // A company with no groups gets a root group created here, so the returned list is
                // never empty on success. The read connection is closed first and a write
                // connection opened in its place.
                if (returnList.Count == 0)
                {
                    if (myConnection != null && myConnection.State == ConnectionState.Open) { myConnection.Close(); }
                    if (myConnection != null) { myConnection.Dispose(); }
                    myConnection = new SqlCeConnection(myConnectionString);

                    if (myConnection != null)
                    {
                        myConnection.Open();

                        // Inserts the root as name "Groups", level 0 (no parent), the company's
                        // id, dirType 1 and Duration 0; the single ? placeholder is filled by the
                        // one parameter added below.
                        command1 = @"INSERT INTO ScheduleGroups([name],[level],[company_ID],[dirType],[Duration]) VALUES (";
                        command1 += "?,";
                        command1 += "'0',";
                        command1 += "'" + company_ID.ToString() + "',";
                        command1 += "'1',";
                        command1 += "'0');";
                        sqlCommand1 = new System.Data.SqlServerCe.SqlCeCommand(command1);
                        sqlCommand1.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = "Groups";
                        sqlCommand1.Connection = myConnection;
                        sqlCommand1.ExecuteNonQuery();

                        //récupère l'index compteur
                        command1 = @"Select @@Identity";
                        // Reusing the same command, and so the same connection, right after the
                        // insert lets @@Identity return the compteur generated by that insert.
                        sqlCommand1.CommandText = command1;
                        // The returned object copies the inserted values by hand instead of
                        // reading the row back; title, description and the SEI fields stay at
                        // their defaults.
                        ScheduleGroups section1 = new ScheduleGroups();
                        section1.compteur = System.Convert.ToInt32(sqlCommand1.ExecuteScalar());
                        section1.level = 0;
                        section1.name = "Groups";
                        section1.company_ID = company_ID;
                        section1.dirType = 1;
                        section1._duration = 0;
                        returnList.Add(section1);
                        sqlCommand1.Dispose();
                    }
                    
                }
            }
        }
        catch (Exception oe)
        {
            // If the root insert fails, any rows already read are still returned, and for an empty
            // table the list comes back empty.
            error = oe.Message;
            TVT.AjouteDebug("getScheduleGroupsList error=" + error);
        }
        finally
        {
          
            if (myConnection != null && myConnection.State == ConnectionState.Open) { myConnection.Close(); }
            if (myConnection != null) { myConnection.Dispose(); }
        }
        
        
        if (TVT.traceDuration)
        {
            int t3 = (Environment.TickCount & Int32.MaxValue) - t1;
            TVT.AjouteDebug("getScheduleGroupsList: duration of SQL: " + t3.ToString() + "ms");
        }

        return returnList;
    }




/// <summary>
/// Rename une ScheduleGroups
/// </summary>
public void ScheduleGroupsRenameCE(int id, string name)
{

    SqlCeConnection myConnection = null;

    int t1 = Environment.TickCount & Int32.MaxValue;

    try
    {
        myConnection = new SqlCeConnection(myConnectionString);

        if (myConnection != null)
        {

           myConnection.Open();
                
                   
            // The new name goes through the ? parameter, while the id is written into the SQL
            // text.
            string command1 = "UPDATE ScheduleGroups SET ScheduleGroups.[name]=?";
            command1 += " WHERE ((ScheduleGroups.compteur)=" + id.ToString() + ");";
           

            // Logs the SQL text, which shows the ? placeholder and not the new name.
            TVT.AjouteDebug("ScheduleGroupsRename:" + command1);

            SqlCeCommand sqlCommand1 = new SqlCeCommand(command1);
            // Declared as NVarChar of size 50, the same size used wherever this file writes the
            // name column.
            sqlCommand1.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = name;
            sqlCommand1.Connection = myConnection;
            sqlCommand1.ExecuteNonQuery();

            sqlCommand1.Dispose();


        }
    }
    catch (Exception oe)
    {
        error = oe.Message;
        TVT.AjouteDebug("ScheduleGroupsRename error=" + error);
    }
    finally
    {
        
        if (myConnection != null && myConnection.State == ConnectionState.Open) { myConnection.Close(); }
        if (myConnection != null) { myConnection.Dispose(); }
    }

    if (TVT.traceDuration)
    {
        int t3 = (Environment.TickCount & Int32.MaxValue) - t1;
        TVT.AjouteDebug("ScheduleGroupsRename: duration of SQL: " + t3.ToString() + "ms");
    }
}



/// <summary>
/// Modifie les champs de ScheduleGroups
/// </summary>
public void updateModifsScheduleGroupsCE(ScheduleGroups mi)
{
    SqlCeConnection myConnection = null;

    int t1 = Environment.TickCount & Int32.MaxValue;

    try
    {
        myConnection = new SqlCeConnection(myConnectionString);

        if (myConnection != null)
        {
            // raccourcit les chaines si trop longues
            mi.name = valideLongueur(mi.name, 50);
            mi.title = valideLongueur(mi.title, 255);
            mi.description = valideLongueur(mi.description, 255);

            myConnection.Open();

            // The five ? placeholders are bound by position, so the parameters below must be added
            // in the order name, title, description, paramSEI, condSEI. Duration is inlined as a
            // quoted string and the row is chosen by mi.compteur.
            string command1 = "UPDATE ScheduleGroups SET name=?,title=?,description=?,paramSEI=?,condSEI=?,[Duration]='" + mi.duration.ToString();
            command1 += "' WHERE ((ScheduleGroups.[compteur])=" + mi.compteur.ToString() + ");";


            SqlCeCommand sqlCommand1 = new SqlCeCommand(command1);
            sqlCommand1.Connection = myConnection;

            // Null and empty strings are both stored as an empty string, so NULL is never written
            // to these columns by this method.
            if (mi.name == null || mi.name == "")
            {
                sqlCommand1.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = "";
            }
            else
            {
                sqlCommand1.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = mi.name;
            }
            if (mi.title == null || mi.title == "")
            {
                sqlCommand1.Parameters.Add("@title", System.Data.SqlDbType.NVarChar, 255).Value = "";
            }
            else
            {
                sqlCommand1.Parameters.Add("@title", System.Data.SqlDbType.NVarChar, 255).Value = mi.title;
            }
            if (mi.description == null || mi.description == "")
            {
                sqlCommand1.Parameters.Add("@description", System.Data.SqlDbType.NVarChar, 255).Value = "";
            }
            else
            {
                sqlCommand1.Parameters.Add("@description", System.Data.SqlDbType.NVarChar, 255).Value = mi.description;
            }

            if (mi.paramSEI == null || mi.paramSEI == "")
            {
                sqlCommand1.Parameters.Add("@paramSEI", System.Data.SqlDbType.NVarChar, 255).Value = "";
            }
            else
            {
                // paramSEI is not truncated; its parameter size is twice the length plus one, for
                // example 3 characters give a len of 4 and a size of 8.
                int len = mi.paramSEI.Length;
                len++;
                sqlCommand1.Parameters.Add("@paramSEI", System.Data.SqlDbType.NVarChar, (len*2)).Value = mi.paramSEI;
            }

            if (mi.condSEI == null || mi.condSEI == "")
            {
                sqlCommand1.Parameters.Add("@condSEI", System.Data.SqlDbType.NVarChar, 255).Value = "";
            }
            else
            {
                // Same sizing as paramSEI: a condSEI of 10 characters gives a size of 22.
                int len = mi.condSEI.Length;
                len++;
                sqlCommand1.Parameters.Add("@condSEI", System.Data.SqlDbType.NVarChar, (len*2)).Value = mi.condSEI;
            }

            // The logged text shows the placeholders and the inlined duration and compteur, not
            // the bound string values.
            TVT.AjouteDebug("updateModifsScheduleGroups:" + command1);
            sqlCommand1.ExecuteNonQuery();

            sqlCommand1.Dispose();

        }
    }
    catch (Exception oe)
    {
        error = oe.Message;
        TVT.AjouteDebug("updateModifsScheduleGroups error:" + error);

    }
    finally
    {
        
        if (myConnection != null && myConnection.State == ConnectionState.Open) { myConnection.Close(); }
        if (myConnection != null) { myConnection.Dispose(); }
    }

    if (TVT.traceDuration)
    {
        int t3 = (Environment.TickCount & Int32.MaxValue) - t1;
        TVT.AjouteDebug("updateModifsScheduleGroups: duration of SQL: " + t3.ToString() + "ms");
    }
}


/// <summary>
/// Deletes one group and, when dirType is 1, all of its descendants, using the caller's already
/// open connection. It has no try block: any error propagates to ScheduleGroupsDeleteCE, and rows
/// deleted before the error stay deleted because no transaction is used.
/// </summary>
public void ScheduleGroupsDelete1CE(ref SqlCeConnection myConnection, int id, int dirType)
{
        // With any other dirType value, only this group and its items are removed and child rows
        // are not searched.
        if (dirType == 1) // s'il y a des sous-répertoires
        {
            // recherche des sous-répertoires du répertoire à supprimer et remonte sur eux en recursif

            // d'abord va chercher tous les répertoires de ce niveau

            List<int> listSousDir = new List<int>();

            // Children are the rows whose level equals this group's compteur.
            string command2 = @"SELECT * FROM ScheduleGroups WHERE ((ScheduleGroups.level)=" + id.ToString() + ");";

            SqlCeCommand sqlCommand2 = new SqlCeCommand(command2);
            sqlCommand2.Connection = myConnection;

            SqlCeDataReader ireader2 = sqlCommand2.ExecuteReader();

            while (ireader2.Read())
            {
                int cpt = 0;
                if (!ireader2.IsDBNull(0))
                {
                    cpt = ireader2.GetInt32(0);
                }
                // A compteur of 0 or NULL is skipped, so it is never used as a recursion target.
                if (cpt != 0) { listSousDir.Add(cpt); }
            }
            // All child ids are collected and the reader is closed before any recursive call runs
            // commands on the same connection.
            ireader2.Close();

            ireader2.Dispose();

            // ensuite parcours de la liste en recursif => on descend tout en bas dans l'arbo

            for (int i = 0; i < listSousDir.Count; i++)
            {
                // The same dirType is passed down, so every descendant is searched in turn. Each
                // child is fully emptied before its parent is deleted. For example, group 5 with
                // children 8 and 9, where 8 has child 11, deletes in the order 11, 8, 9, 5.
                ScheduleGroupsDelete1CE(ref myConnection, listSousDir[i], dirType);
            }
        }


    // effacer les éléments dans la table des sous -répertoires 

    int id2 = -id; // rendre négatif pour le SEID de SEItem

    // The items of group 12 are those with SEID -12, the same negation that
    // readAllSEItemOfScheduleGroupCE uses to read them.
    string command1 = @"DELETE  FROM ScheduleElementItems WHERE ((SEID)=" + id2.ToString() + ");";

    SqlCeCommand sqlCommand1 = new SqlCeCommand(command1);
    sqlCommand1.Connection = myConnection;
    sqlCommand1.ExecuteNonQuery();

    sqlCommand1.Dispose();


    // supprimer le répertoire dans la table des répertoires mère

    command1 = @"DELETE  FROM ScheduleGroups WHERE (((ScheduleGroups.compteur)=" + id.ToString() + "));";

    // The group row is removed last, after its items and after all of its descendants.
    sqlCommand1 = new SqlCeCommand(command1);
    sqlCommand1.Connection = myConnection;
    sqlCommand1.ExecuteNonQuery();

    sqlCommand1.Dispose();
}


/// <summary>
/// Retire un ScheduleGroups
/// </summary>
public void ScheduleGroupsDeleteCE(int id, int dirType)
{
  SqlCeConnection myConnection = null;

    int t1 = Environment.TickCount & Int32.MaxValue;

    try
    {
        myConnection = new SqlCeConnection(myConnectionString);

        if (myConnection != null)
        {
            myConnection.Open();

            // Opens one write connection for the whole recursive delete; if any step fails, the
            // catch records the error and stops the remaining deletes.
            ScheduleGroupsDelete1CE(ref myConnection, id, dirType);

        }
    }
    catch (Exception oe)
    {
        error = oe.Message;
        TVT.AjouteDebug("ScheduleGroupsDelete: error=" + error);
    }
    finally
    {
        
        if (myConnection != null && myConnection.State == ConnectionState.Open) { myConnection.Close(); }
        if (myConnection != null) { myConnection.Dispose(); }
    }

    if (TVT.traceDuration)
    {
        int t3 = (Environment.TickCount & Int32.MaxValue) - t1;
        TVT.AjouteDebug("ScheduleGroupsDelete: duration of SQL: " + t3.ToString() + "ms");
    }
}

/// <summary>
/// Ajoute un Sous-LEvel
/// </summary>
public ScheduleGroups ScheduleGroupsAddSubLevelCE(int company_ID, int master, int type, string name)
{
// Stays null if the insert or the identity read fails.
ScheduleGroups newsg=null;
     SqlCeConnection myConnection = null;

    int t1 = Environment.TickCount & Int32.MaxValue;

    try
    {
        myConnection = new SqlCeConnection(myConnectionString);

        if (myConnection != null)
        {
            myConnection.Open();

            //ajoute le nouveau " niveau"  à la fin de la liste ScheduleGroups

            string command1 = @"INSERT INTO ScheduleGroups([name],[level],[company_ID],[dirType],[duration]) VALUES (";
            // master becomes the new row's level, so the new group is a child of the group whose
            // compteur is master. Duration starts at 0, and the ? takes the name.
            command1 += "?,";
            command1 += "'" + master.ToString() + "',";
            command1 += "'" + company_ID.ToString() + "',";
            command1 += "'" + type.ToString() + "',";
            command1 += "'0');";

            TVT.AjouteDebug("ScheduleGroupsAddSubLevel:" + master.ToString() + " name:" + name);

            //ajoute le nouveau "directory" à la fin de la liste ScheduleGroupsS


            if (name == null) { name = ""; }
            // A null name is replaced by an empty string before binding, so the insert never
            // receives a null parameter value.
            SqlCeCommand sqlCommand1 = new SqlCeCommand(command1);
            sqlCommand1.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = name;
            sqlCommand1.Connection = myConnection;
            sqlCommand1.ExecuteNonQuery();

            //récupère l'index compteur
            command1 = @"Select @@Identity";
            // The identity query runs on the same connection right after the insert, so it returns
            // that insert's compteur.
            sqlCommand1.CommandText = command1;

            newsg = new ScheduleGroups();
            
            newsg.company_ID = company_ID;
            newsg.dirType = type;
            // The name is stored in _name directly; the caller gets back the empty string when it
            // passed null.
            newsg._name = name;
            newsg.level = master;
            newsg.compteur = System.Convert.ToInt32(sqlCommand1.ExecuteScalar());

            sqlCommand1.Dispose();

        }
    }
    catch (Exception oe)
    {
        error = oe.Message;
        TVT.AjouteDebug("ScheduleGroupsAddSubLevel: error=" + error);
    }
    finally
    {
        
        if (myConnection != null && myConnection.State == ConnectionState.Open) { myConnection.Close(); }
        if (myConnection != null) { myConnection.Dispose(); }
    }

    if (TVT.traceDuration)
    {
        int t3 = (Environment.TickCount & Int32.MaxValue) - t1;
        TVT.AjouteDebug("ScheduleGroupsAddSubLevel: duration of SQL: " + t3.ToString() + "ms");
    }
    return newsg;
}


/// <summary>
/// creeScheduleGroup 
/// </summary>
public ScheduleGroups creeScheduleGroupCE(string name, int level, int type, int company_ID)
    {
        // Works like ScheduleGroupsAddSubLevelCE with level in place of master, but a failure is
        // only stored in error and not logged.
        ScheduleGroups newsg = null;

        SqlCeConnection myConnection = null;

    int t1 = Environment.TickCount & Int32.MaxValue;

    try
    {
        myConnection = new SqlCeConnection(myConnectionString);


        if (myConnection != null)
        {

            myConnection.Open();

            //ajoute le nouveau " niveau"  à la fin de la liste ScheduleGroups

            string command1 = @"INSERT INTO ScheduleGroups([name],[level],[company_ID],[dirType],[duration]) VALUES (";
            command1 += "?,";
            // level is the parent's compteur, or 0 for a root group, as in the root that
            // getScheduleGroupsListCE creates.
            command1 += "'" + level.ToString() + "',";
            command1 += "'" + company_ID.ToString() + "',";
            command1 += "'" + type.ToString() + "',";
            command1 += "'0');";

            TVT.AjouteDebug("ScheduleGroupsAddSubLevel:" + level.ToString() + " name:" + name);

            //ajoute le nouveau "directory" à la fin de la liste ScheduleGroupsS


            if (name == null) { name = ""; }

            
                SqlCeCommand sqlCommand1 = new SqlCeCommand(command1);
                sqlCommand1.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = name;
                sqlCommand1.Connection = myConnection;
                sqlCommand1.ExecuteNonQuery();

                //récupère l'index compteur
                command1 = @"Select @@Identity";
                sqlCommand1.CommandText = command1;

                newsg = new ScheduleGroups();

                newsg.company_ID = company_ID;
                newsg.dirType = type;
                newsg._name = name;
                newsg.level = level;
                // The compteur comes from @@Identity on the insert's own connection.
                newsg.compteur = System.Convert.ToInt32(sqlCommand1.ExecuteScalar());

                sqlCommand1.Dispose();

            
        }
    }
    catch (Exception oe)
    {
        error = oe.Message;

    }
    finally
    {
        
        if (myConnection != null && myConnection.State == ConnectionState.Open) { myConnection.Close(); }
        if (myConnection != null) { myConnection.Dispose(); }
    }

    if (TVT.traceDuration)
    {
        int t3 = (Environment.TickCount & Int32.MaxValue) - t1;
        TVT.AjouteDebug("creeScheduleGroup: duration of SQL: " + t3.ToString() + "ms");
    }
    return newsg;
}




/// <summary>
/// Création d'un répertoire dans la lsite des ScheduleGroups
/// </summary>
public int ScheduleGroupsCreateGroupCE(ScheduleGroups sg)
{
    // Returned unchanged as 0 when anything fails, which callers can tell apart from a real
    // identity value.
    int compteur=0;

    SqlCeConnection myConnection = null;

    int t1 = Environment.TickCount & Int32.MaxValue;

    try
    {
        // The fields are read inside the try, so a null sg ends in the catch and the method
        // returns 0.
        int company_ID = sg.company_ID;
        int master = sg.level;
        string name = sg.name;


        myConnection = new SqlCeConnection(myConnectionString);


        if (myConnection != null)
        {

            myConnection.Open();

            //ajoute le nouveau " niveau"  à la fin de la liste ScheduleGroups

            string command1 = @"INSERT INTO ScheduleGroups([name],[level],[company_ID],[dirType],[duration]) VALUES (";
            command1 += "?,";
            command1 += "'" + master.ToString() + "',";
            command1 += "'" + company_ID.ToString() + "',";
            // dirType is always 0 here whatever sg holds, and Duration starts at 0.
            command1 += "'0',";
            command1 += "'0');";

            TVT.AjouteDebug("ScheduleGroupsAddSubLevel:" + master.ToString() + " name:" + name);

            //ajoute le nouveau "directory" à la fin de la liste ScheduleGroupss


            if (name == null) { name = ""; }
            SqlCeCommand sqlCommand1 = new SqlCeCommand(command1);
            sqlCommand1.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = name;
            sqlCommand1.Connection = myConnection;
            sqlCommand1.ExecuteNonQuery();

            //récupère l'index compteur
            command1 = @"Select @@Identity";
            sqlCommand1.CommandText = command1;

            // Only the new compteur is returned; sg itself is not updated with it.
            compteur = System.Convert.ToInt32(sqlCommand1.ExecuteScalar());

            sqlCommand1.Dispose();

        }
    }
    catch (Exception oe)
    {
        error = oe.Message;

    }
    finally
    {
        
        if (myConnection != null && myConnection.State == ConnectionState.Open) { myConnection.Close(); }
        if (myConnection != null) { myConnection.Dispose(); }
    }

    if (TVT.traceDuration)
    {
        int t3 = (Environment.TickCount & Int32.MaxValue) - t1;
        TVT.AjouteDebug("ScheduleGroupsCreateGroup: duration of SQL: " + t3.ToString() + "ms");
    }

    return compteur;
}





/// <summary>
/// Lecture d'un item dans une ScheduleGroups du SCheduleElement (plusieurs items)
/// </summary>
public List<SEItem> readAllSEItemOfScheduleGroupCE(int compteur)
{
       
    // passe le compteur  négatif pour obtenir le numéro de l'item dans la table SEItem
    if (compteur == 0) { return null; }

    // A compteur of 0 returns null before any query, while a failed query returns an empty or
    // partial list.
    List<SEItem> allSeItem = new List<SEItem>();

   SqlCeConnection myConnection = null;

    int t1 = Environment.TickCount & Int32.MaxValue;

    try
    {
        myConnection = new SqlCeConnection(myConnectionStringRead);

        if (myConnection != null)
        {
            myConnection.Open();

            // Negating the group id gives the SEID its items are stored under; group 7 reads items
            // with SEID -7.
            int compteur1 = -compteur;

            string command1 = @"SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE (((ScheduleElementItems.SEID)=" +
                                     compteur1.ToString() + ")) ORDER BY ScheduleElementItems.order1;";

            SqlCeCommand sqlCommand1 = new SqlCeCommand(command1);
            sqlCommand1.Connection = myConnection;

            SqlCeDataReader ireader1 = sqlCommand1.ExecuteReader();

            while (ireader1.Read())
            {
                 // Each row is turned into an SEItem by readSEItemCE, which reads from the current
                 // reader position.
                 SEItem seItem = readSEItemCE(ireader1);
                allSeItem.Add(seItem);
            }
            ireader1.Close();
            ireader1.Dispose();
        }
    }
    catch (Exception oe)
    {
        error = oe.Message;
        TVT.AjouteDebug("readAllSEItemOfScheduleGroup: error=" + error);
    }
    finally
    {
        
        if (myConnection != null && myConnection.State == ConnectionState.Open) { myConnection.Close(); }
        if (myConnection != null) { myConnection.Dispose(); }
    }

    if (TVT.traceDuration)
    {
        int t3 = (Environment.TickCount & Int32.MaxValue) - t1;
        TVT.AjouteDebug("readAllSEItemOfScheduleGroup: duration of SQL: " + t3.ToString() + "ms");
    }
    return allSeItem;
}


/// <summary>
/// Returns true when at least one schedule element item refers to this media item through
/// MediaItemID.
/// </summary>
public bool testeSiMediaItemUtiliseCE(int compteur)
{
            
    // 0 is answered false without a query.
    if (compteur == 0) { return false; }

   SqlCeConnection myConnection = null;

    int t1 = Environment.TickCount & Int32.MaxValue;

    bool trouvee = false;
    try
    {
        myConnection = new SqlCeConnection(myConnectionStringRead);

        if (myConnection != null)
        {
            myConnection.Open();

            int compteur1 = compteur;

            string command1 = @"SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE ((ScheduleElementItems.MediaItemID)=" +
                                     compteur1.ToString() + ");";

            SqlCeCommand sqlCommand1 = new SqlCeCommand(command1);
            sqlCommand1.Connection = myConnection;

            SqlCeDataReader ireader1 = sqlCommand1.ExecuteReader();

            // A single Read is enough: finding one row settles the answer, and the remaining rows
            // are not read.
            if (ireader1.Read())
                {
                trouvee = true;
            }
            ireader1.Close();
            ireader1.Dispose();
        }
    }
    catch (Exception oe)
    {
        // On failure trouvee keeps whatever value it had; if the reader never ran, the method
        // returns false.
        error = oe.Message;
        TVT.AjouteDebug("readAllSEItemOfScheduleGroup: error=" + error);
    }
    finally
    {
        
        if (myConnection != null && myConnection.State == ConnectionState.Open) { myConnection.Close(); }
        if (myConnection != null) { myConnection.Dispose(); }
    }

    if (TVT.traceDuration)
    {
        int t3 = (Environment.TickCount & Int32.MaxValue) - t1;
        TVT.AjouteDebug("readAllSEItemOfScheduleGroup: duration of SQL: " + t3.ToString() + "ms");
    }
    return trouvee;
}





/// <summary>
/// Sauvegarde des informations du ScheduleGroup
/// </summary>
public void saveScheduleGroupCE(ScheduleGroups sg)
{
    // A null group returns at once without opening a connection.
    if (sg == null) { return; }

    SqlCeConnection myConnection = null;

    int t1 = Environment.TickCount & Int32.MaxValue;

    try
    {
        myConnection = new SqlCeConnection(myConnectionString);

        if (myConnection != null)
        {
            myConnection.Open();

        }
    }
    catch (Exception oe)
    {
        error = oe.Message;

    }
    finally
    {
        
        if (myConnection != null && myConnection.State == ConnectionState.Open) { myConnection.Close(); }
        if (myConnection != null) { myConnection.Dispose(); }
    }

    if (TVT.traceDuration)
    {
        int t3 = (Environment.TickCount & Int32.MaxValue) - t1;
        TVT.AjouteDebug("saveScheduleGroup: duration of SQL: " + t3.ToString() + "ms");
    }
}



/********************************         COMPANIES LEVELS            ****************************/


/// <summary>
/// Lecture de la liste des CompaniesLevels
/// </summary>
public List<CompaniesLevels> getCompaniesLevelsListCE(int company_ID)
{
    // Maps every row of the Companies table, sorted by name, into CompaniesLevels objects; the
    // query text does not include company_ID.
    List<CompaniesLevels> returnList = new List<CompaniesLevels>();

    SqlCeConnection myConnection = null;

    int t1 = Environment.TickCount & Int32.MaxValue;

    try
    {
        myConnection = new SqlCeConnection(myConnectionStringRead);

        if (myConnection != null)
        {

            myConnection.Open();

            // The ordinals below rely on the Companies columns coming back as id, name, password,
            // level and passwordforRegister.
            string command1 = @"SELECT * FROM Companies ORDER BY Companies.Name;";
                    

            SqlCeCommand sqlCommand1 = new SqlCeCommand(command1);
            sqlCommand1.Connection = myConnection;

            SqlCeDataReader ireader1 = sqlCommand1.ExecuteReader();


            while (ireader1.Read())
            {
                CompaniesLevels s = new CompaniesLevels();
                
                if (!ireader1.IsDBNull(0)) { s.compteur = ireader1.GetInt32(0); }
                if (!ireader1.IsDBNull(1)) { s.name = ireader1.GetString(1); }
                if (!ireader1.IsDBNull(2)) { s.password = ireader1.GetString(2); }
                if (!ireader1.IsDBNull(3)) { s.level = ireader1.GetInt32(3); }
                if (!ireader1.IsDBNull(4)) { s.passwordforRegister = ireader1.GetString(4); }

                returnList.Add(s);

            }
            ireader1.Close();
            ireader1.Dispose();
        }
    }
    catch (Exception oe)
    {
        error = oe.Message;
        // Only the bare message is logged here, with no method name in front of it.
        TVT.AjouteDebug(error);
    }
    finally
    {
        
        if (myConnection != null && myConnection.State == ConnectionState.Open) { myConnection.Close(); }
        if (myConnection != null) { myConnection.Dispose(); }
    }

    if (TVT.traceDuration)
    {
        int t3 = (Environment.TickCount & Int32.MaxValue) - t1;
        TVT.AjouteDebug("getCompaniesLevelsList: duration of SQL: " + t3.ToString() + "ms");
    }

    return returnList;
}

    }
}
