/*
 * Reads and writes rows of the MMessages/MMessageItems, ComputersProblems, MediasDatabases and
 * MediasDatabases2 SQL Server tables for the partial TVToolsLocalDatabase class. Most public
 * methods open their own SqlConnection, run one or more commands, and then close and dispose the
 * connection in a finally block. Queries use myConnectionStringRead, while inserts, updates and
 * deletes use myConnectionString. Exceptions are caught rather than thrown: most catch blocks
 * store the message in the shared error field, and some also pass it to AjouteDebugSQL. The insert
 * methods read the new identity back into the caller's object. The create and updateOrCreate
 * helpers query or check compteur first to choose between an insert and an update, and message
 * deletion walks child rows recursively on one shared open connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        //*******************************************************
        // TVT_Messages
        //*******************************************************
        public void TVTMessageUpdateSQL(TVTMessage user)
        {
            // Declared outside the try so the finally block can still reach whatever connection
            // was created, even when Open or a command throws.
            SqlConnection myConnection = null;
            try
            {
                // Initialiser la connexion
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    // Ouvrir la connexion
                    myConnection.Open();

                    // ajoute les items
                    String sqlData = "UPDATE MMessages SET MMessages.[name]=@name,MMessages.[Bdds]=@Bdds";
                    // level and dirType are written into the statement as quoted literals, while
                    // name, Bdds and the Param fields go through parameters. For example, a level
                    // of 3 produces ,MMessages.[Level]='3' in the text.
                    sqlData += ",MMessages.[Level]='" + user.level + "'";
                    sqlData += ",MMessages.[dirType]='" + user.dirType + "'";
                    sqlData += ",MMessages.[Param1]=@Param1";
                    sqlData += ",MMessages.[Param2]=@Param2";
                    sqlData += ",MMessages.[Param3]=@Param3";
                    sqlData += ",MMessages.[Param4]=@Param4";
                    sqlData += ",MMessages.[Param5]=@Param5";
                    // Only rows whose Compteur equals user.compteur are changed. With a compteur
                    // of 0, or one that matches no row, the UPDATE affects nothing and raises no
                    // error.
                    sqlData += " WHERE ((MMessages.Compteur)=" + user.compteur + ");";

                    // Only the statement text is passed on, so parameter values such as name and
                    // Param1 appear there as their @ placeholders, not as their contents.
                    AjouteDebugSQL("TVTMessageUpdate:" + sqlData);


                    // creer une requete
                    SqlCommand myUpdateCommand = new SqlCommand(sqlData);

                    // valeurs
                    myUpdateCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                    // Sizes here are 255 for name and Bdds and 4000 for Param1 to Param5, while
                    // TVTMessageAddSQL declares all seven as 255. SqlClient cuts longer strings to
                    // the declared size. A null field leaves its parameter without a value, which
                    // SqlClient reports as a missing parameter when the command runs, so the catch
                    // records it.
                    myUpdateCommand.Parameters.Add("@Bdds", SqlDbType.NVarChar, 255).Value = user.Bdds;
                    myUpdateCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                    myUpdateCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                    myUpdateCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                    myUpdateCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                    myUpdateCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;

                    // The connection is attached only after the parameters are built, and it must
                    // be open before ExecuteNonQuery runs.
                    myUpdateCommand.Connection = myConnection;
                    myUpdateCommand.ExecuteNonQuery();
                    myUpdateCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                // Failures are not rethrown. The message goes to the class-level error field and
                // the method returns normally, so a caller can only detect a failed update by
                // checking error.
                error = e.Message;
            }
            finally
            {
                // Close is called only while the connection is still open, since Open itself may
                // have thrown. Dispose runs whenever a connection object was created.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        // Suppression dossiers et fichiers d'un dossier
        public void TVTMessageDelete1SQL(ref SqlConnection myConnection, int id, int dirType)
        {

            // on suppose que le dossier en cours est le mdb et non le dojo
            if (dirType == 1)
            {
                // With dirType 1 the row is treated as a folder: every MMessages row whose level
                // equals id counts as a child. All child ids are collected first so the reader can
                // be closed before any deletion begins.
                List<int> idMessages = new List<int>();

                // On détermine les enfants du dossier
                String sqlData = "SELECT * FROM MMessages WHERE ((MMessages.level)=" + (id).ToString() + ");";
                // creer une requete
                SqlCommand myCommand = new SqlCommand(sqlData)
                {
                    Connection = myConnection
                };
                // Runs on the caller's connection. It must already be open, as TVTMessageDeleteSQL
                // ensures, because this method never opens or closes it and has no catch of its
                // own.
                SqlDataReader reader = myCommand.ExecuteReader();
                while (reader.Read())
                {
                    int iitem_id = 0;
                    // Column 0 is read as the child's id. A null leaves 0, and the following check
                    // skips 0, so no recursion is started for such a row.
                    if (!reader.IsDBNull(0)) iitem_id = reader.GetInt32(0);

                    // parcourir les messages
                    if (iitem_id != 0) idMessages.Add(iitem_id);
                }
                // The reader has to be closed before the recursive calls below, because they run
                // new commands on the same connection. SqlClient refuses that while a reader is
                // still open on it, unless multiple active result sets are enabled.
                reader.Close();
                reader.Dispose();

                // supprime les dossiers
                for (int i = 0; i < idMessages.Count; i++)
                {
                    // Each child is deleted with the same dirType, so it also looks for its own
                    // children and the walk is depth first. Example: for id 10 with children 11
                    // and 12, and 13 under 11, the order is 13, then 11, then 12, and finally 10,
                    // each after its MMessageItems rows.
                    TVTMessageDelete1SQL(ref myConnection, idMessages[i], dirType);
                }
            }



            // on supprime les items
            SqlCommand deleteCmd = new SqlCommand("DELETE FROM MMessageItems WHERE (((MMessageItems.dashboard)=" + (id).ToString() + "));");
            // This runs for every dirType: the MMessageItems rows whose dashboard equals id are
            // removed before the MMessages row itself. With a dirType other than 1, no children
            // are looked up, so only this row and its items go.
            deleteCmd.Connection = myConnection;
            deleteCmd.ExecuteNonQuery();
            deleteCmd.Dispose();

            // dossier ou fichier
            SqlCommand myUpdateCommand = new SqlCommand("DELETE FROM MMessages WHERE (((MMessages.Compteur)=" + (id).ToString() + "));");
            // No transaction wraps these statements. If one fails, rows already deleted, including
            // whole child subtrees, stay deleted, and the exception propagates to
            // TVTMessageDeleteSQL.
            myUpdateCommand.Connection = myConnection;
            myUpdateCommand.ExecuteNonQuery();
            myUpdateCommand.Dispose();
        }

        // Suppression dossiers et fichiers d'un dossier
        public void TVTMessageDeleteSQL(int id, int dirType)
        {
            SqlConnection myConnection = null;
            try
            {
                // Initialiser la connexion
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    // Ouvrir la connexion
                    myConnection.Open();
                    // One connection is opened here and handed by ref to TVTMessageDelete1SQL,
                    // which reuses it for the whole recursive walk. An exception from any level of
                    // that walk ends in this catch and is stored in error.
                    TVTMessageDelete1SQL(ref myConnection, id, dirType);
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
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }



        // Ajout fichier ou dossier
        public void TVTMessageAddSQL(TVTMessage user, int company_ID)
        {
            SqlConnection myConnection = null;
            try
            {
                // Initialiser la connexion
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    // Ouvrir la connexion
                    myConnection.Open();

                    // ajoute les items
                    String sqlData = "INSERT INTO MMessages([company_ID],[name],[Bdds],[Level],[dirType],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                    // company_ID comes from the argument, not from user. It is written as a quoted
                    // literal, like level and dirType, while the text fields go through
                    // parameters.
                    sqlData += "'" + company_ID + "',";
                    sqlData += "@name,";
                    sqlData += "@Bdds,";
                    sqlData += "'" + user.level + "',";
                    sqlData += "'" + user.dirType + "',";
                    sqlData += "@Param1,";
                    sqlData += "@Param2,";
                    sqlData += "@Param3,";
                    sqlData += "@Param4,";
                    sqlData += "@Param5);";

                    // creer une requete
                    SqlCommand myInsertCommand = new SqlCommand(sqlData);


                    // valeurs
                    myInsertCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                    myInsertCommand.Parameters.Add("@Bdds", SqlDbType.NVarChar, 255).Value = user.Bdds;
                    // Every text parameter, Param1 to Param5 included, is declared here with size
                    // 255. Longer values are cut to that size by SqlClient before the insert.
                    myInsertCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 255).Value = user.Param1;
                    myInsertCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 255).Value = user.Param2;
                    myInsertCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 255).Value = user.Param3;
                    myInsertCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 255).Value = user.Param4;
                    myInsertCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, 255).Value = user.Param5;

                    myInsertCommand.Connection = myConnection;
                    // The INSERT runs first. The identity query below must run on this same open
                    // connection, because @@IDENTITY returns the last identity value created in
                    // the current session.
                    myInsertCommand.ExecuteNonQuery();

                    // recupere le id avec @@Identity
                    sqlData = "Select @@Identity";

                    // on met a jour les params
                    myInsertCommand.CommandText = sqlData;
                    // ExecuteScalar returns the identity as a numeric value, which Convert.ToInt32
                    // turns into an int. Storing it in user.compteur gives the caller's object the
                    // new row's id. The parameters still attached to the command are not
                    // referenced by this text.
                    user.compteur = Convert.ToInt32(myInsertCommand.ExecuteScalar());


                    myInsertCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                // If the insert or the identity read fails, user.compteur keeps its previous value
                // and only error shows the failure.
                error = e.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }



        //*******************************************************
        // ComputerProblems
        //*******************************************************
        // ramene la liste
        public List<TVTComputerProblem> getTVTComputerProblemsSQL(int id, String name, int mode)
        {
            // Created before the try so the method always returns a list. It is empty when the
            // query fails before any row is read, and it holds the rows already read if a failure
            // happens inside the loop.
            List<TVTComputerProblem> myComputerProblems = new List<TVTComputerProblem>();
            SqlConnection myConnection = null;
            try
            {
                // Initialiser la connexion
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    // Opened with the read connection string, unlike the insert, update and delete
                    // methods, which use myConnectionString.
                    myConnection.Open();
                    String sqlData = "";

                    // mode 1 returns one row by compteur; mode 2 returns all rows for the EVW id,
                    // newest dt first; mode 3 returns only the newest of those; mode 4 returns
                    // rows for the comma-separated EVW ids in name. Any other mode returns the
                    // whole table, newest first. name is used only in mode 4.
                    switch (mode)
                    {
                        default:
                            // renvoi tout
                            sqlData = "SELECT * FROM ComputersProblems ORDER BY ComputersProblems.dt DESC;";
                            break;
                        case 1:
                            // renvoi l'item du compteur
                            sqlData = "SELECT * FROM ComputersProblems WHERE ComputersProblems.compteur=" + (id).ToString() + ";";
                            break;
                        case 2:
                            // renvoi sur l'Id de l'EVW
                            sqlData = "SELECT * FROM ComputersProblems WHERE ComputersProblems.compteurEVW=" + (id).ToString() + " ORDER BY ComputersProblems.dt DESC;";
                            break;
                        case 3:
                            // renvoi le dernier changement de statut 
                            sqlData = "SELECT TOP 1 * FROM ComputersProblems WHERE ComputersProblems.compteurEVW=" + (id).ToString() + " ORDER BY ComputersProblems.dt DESC;";
                            break;
                        case 4:
                            // renvoi les infos pour une liste d'ID
                            List<String> ids = new List<String>();
                            // A null name is treated as empty. Each part is trimmed, parsed as an
                            // int and re-rendered with ToString, so only whole integers reach the
                            // statement; for example, "12, 7,abc,3" becomes the list 12,7,3.
                            foreach (String part in (name ?? "").Split(','))
                            {
                                int value;
                                if (int.TryParse(part.Trim(), out value)) ids.Add(value.ToString());
                            }
                            // TOP 2000 caps the result whatever the number of ids. If no part
                            // parses, the IN list is empty, the server rejects the statement, and
                            // the method returns an empty list with error set.
                            sqlData = "SELECT TOP 2000 * FROM ComputersProblems WHERE ComputersProblems.compteurEVW IN (" + String.Join(",", ids) + ") ORDER BY ComputersProblems.dt DESC;";
                            break;
                    }


                    // creer une requete
                    SqlCommand myCommand = new SqlCommand(sqlData)
                    {
                        Connection = myConnection
                    };

                    SqlDataReader reader = myCommand.ExecuteReader();

                    while (reader.Read())
                    {
                        // structure de l'item
                        TVTComputerProblem user = new TVTComputerProblem();

                        // Columns are read by position, so this mapping depends on the column
                        // order that SELECT * returns for ComputersProblems. A null column leaves
                        // the matching field at its default.
                        if (!reader.IsDBNull(0)) user.compteur = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) user.compteurEVW = reader.GetInt32(1);
                        if (!reader.IsDBNull(2)) user.dt = reader.GetDateTime(2);
                        if (!reader.IsDBNull(3)) user.type = reader.GetInt32(3);
                        if (!reader.IsDBNull(4)) user.state = reader.GetInt32(4);
                        if (!reader.IsDBNull(5)) user.stateDate = reader.GetDateTime(5);
                        if (!reader.IsDBNull(6)) user.infos = reader.GetString(6);
                        if (!reader.IsDBNull(7)) user.mails = reader.GetString(7);
                        if (!reader.IsDBNull(8)) user.Param1 = reader.GetString(8);
                        if (!reader.IsDBNull(9)) user.Param2 = reader.GetString(9);

                        // ajoute le message
                        myComputerProblems.Add(user);
                    }
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception e)
            {
                // The message is both stored in error and passed to AjouteDebugSQL, and the list
                // built so far is still returned below.
                error = e.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return myComputerProblems;
        }
        // met a jour ou crée
        public void updateOrCreateTVTComputerProblemsSQL(TVTComputerProblem user)
        {
            // A nonzero compteur is taken as an existing row and updated, and zero means a new
            // row. TVTComputerProblemdAddSQL then sets compteur to the new identity, so a second
            // call with the same object updates instead of inserting again.
            if (user.compteur != 0)
            {
                TVTComputerProblemUpdateSQL(user);
                return;
            }
            TVTComputerProblemdAddSQL(user);


        }


        // met a jour
        public void TVTComputerProblemUpdateSQL(TVTComputerProblem user)
        {
            SqlConnection myConnection = null;
            try
            {
                // Initialiser la connexion
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    // Ouvrir la connexion
                    myConnection.Open();

                    // ajoute les items
                    String sqlData = "UPDATE ComputersProblems SET ";

                    // compteurEVW, type and state are quoted literals, while both dates and the
                    // text fields are parameters.
                    sqlData += "ComputersProblems.[compteurEVW]='" + user.compteurEVW + "'";
                    sqlData += ",ComputersProblems.[dt]=@maDate";
                    sqlData += ",ComputersProblems.[type]='" + user.type + "'";
                    sqlData += ",ComputersProblems.[state]='" + user.state + "'";
                    sqlData += ",ComputersProblems.[stateDate]=@maDate1";
                    sqlData += ",ComputersProblems.[infos]=@infos";
                    sqlData += ",ComputersProblems.[mails]=@mails";
                    sqlData += ",ComputersProblems.[Param1]=@Param1";
                    sqlData += ",ComputersProblems.[Param2]=@Param2";

                    // Only rows whose Compteur matches user.compteur are changed, and every listed
                    // column is overwritten, including both dates.
                    sqlData += " WHERE ((ComputersProblems.Compteur)=" + user.compteur + ");";

                    AjouteDebugSQL("TVTComputerProblemUpdateSQL:" + sqlData);

                    // creer une requete
                    SqlCommand myUpdateCommand = new SqlCommand(sqlData);

                    // valeurs
                    myUpdateCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = (DateTime)user.dt;
                    // Both dates are cast to DateTime and bound as SqlDbType.DateTime. SQL Server
                    // datetime starts at 1753-01-01, so a value such as DateTime.MinValue makes
                    // the command fail and the catch records it.
                    myUpdateCommand.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = (DateTime)user.stateDate;
                    myUpdateCommand.Parameters.Add("@infos", SqlDbType.NVarChar, 4000).Value = user.infos;
                    // mails is bound with size 512 and the other text fields with 4000. SqlClient
                    // cuts longer strings to these sizes.
                    myUpdateCommand.Parameters.Add("@mails", SqlDbType.NVarChar, 512).Value = user.mails;
                    myUpdateCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                    myUpdateCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;

                    myUpdateCommand.Connection = myConnection;
                    myUpdateCommand.ExecuteNonQuery();
                    myUpdateCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                // The error is kept in the field and also passed to AjouteDebugSQL with the method
                // name as prefix.
                AjouteDebugSQL("TVTComputerProblemUpdateSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }


        // Suppression 
        // x = 0 => suppression sur l'Id
        // x = 1 => suppression sur l'IdEVW et la date
        public void TVTComputerProblemDeleteSQL(int id, int mode, DateTime maDate)
        {
            SqlConnection myConnection = null;
            try
            {
                // Initialiser la connexion
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    // Ouvrir la connexion
                    myConnection.Open();
                    // Any mode other than 1 deletes the single row with this compteur and ignores
                    // maDate. Mode 1 instead deletes the rows of the EVW id whose dt is on or
                    // before maDate, so rows dated exactly maDate go too.
                    String sqlData = "DELETE FROM ComputersProblems WHERE (((ComputersProblems.compteur)=" + (id).ToString() + "));";

                    // mode 1 => supression sur la date ramené
                    if (mode == 1) sqlData = "DELETE FROM ComputersProblems WHERE ComputersProblems.compteurEVW=" + (id).ToString() + "AND ComputersProblems.dt<=@maDate;";

                    // creer une requete
                    SqlCommand myUpdateCommand = new SqlCommand(sqlData);

                    // on filtre sur la date jusqu'où supprimer
                    if (mode == 1) myUpdateCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = (DateTime)maDate;

                    // The @maDate parameter is present only in mode 1, because only that statement
                    // text references it.
                    myUpdateCommand.Connection = myConnection;
                    myUpdateCommand.ExecuteNonQuery();
                    // Matching no row is not an error: ExecuteNonQuery simply affects zero rows.
                    myUpdateCommand.Dispose();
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
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }



        // Ajout 
        public void TVTComputerProblemdAddSQL(TVTComputerProblem user)
        {
            SqlConnection myConnection = null;
            try
            {
                // Initialiser la connexion
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    // Ouvrir la connexion
                    myConnection.Open();

                    // ajoute les items
                    String sqlData = "INSERT INTO ComputersProblems([compteurEVW],[dt],[type],[state],[stateDate],[infos],[mails],[Param1],[Param2]) VALUES (";

                    // The VALUES order built here must follow the column list above: compteurEVW,
                    // dt, type, state, stateDate, infos, mails, Param1, Param2.
                    sqlData += "'" + user.compteurEVW + "',";
                    sqlData += "@maDate,";
                    sqlData += "'" + user.type + "',";
                    sqlData += "'" + user.state + "',";
                    sqlData += "@maDate1,";
                    sqlData += "@infos,";
                    sqlData += "@mails,";
                    sqlData += "@Param1,";
                    sqlData += "@Param2);";

                    // creer une requete
                    SqlCommand myInsertCommand = new SqlCommand(sqlData);


                    // valeurs
                    myInsertCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = (DateTime)user.dt;
                    myInsertCommand.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = (DateTime)user.stateDate;

                    myInsertCommand.Parameters.Add("@infos", SqlDbType.NVarChar, 4000).Value = user.infos;
                    myInsertCommand.Parameters.Add("@mails", SqlDbType.NVarChar, 512).Value = user.mails;
                    myInsertCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                    myInsertCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;

                    myInsertCommand.Connection = myConnection;
                    myInsertCommand.ExecuteNonQuery();

                    // recupere le id avec @@Identity
                    sqlData = "Select @@Identity";

                    // on met a jour les params
                    myInsertCommand.CommandText = sqlData;
                    // As in TVTMessageAddSQL, the new identity is read on the same connection and
                    // written into user.compteur. That is what lets
                    // updateOrCreateTVTComputerProblemsSQL switch to updates for this object
                    // afterwards.
                    user.compteur = Convert.ToInt32(myInsertCommand.ExecuteScalar());

                    myInsertCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                // On failure, compteur stays 0, so a later updateOrCreate call with the same
                // object tries to insert again.
                AjouteDebugSQL("TVTComputerProblemdAddSQL  exception: " + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }


        //*******************************************************
        // TVT_MedisDatabases
        //*******************************************************
        // ramene la liste
        public List<TVTMediasDatabase> getTVTMediasDatabasesSQL(int mediaId, int databaseId, int mode)
        {
            // Returned even on failure, so an empty list can mean either no matching rows or a
            // failed query. createTVTMediasDatabasesSQL treats both cases as no rows.
            List<TVTMediasDatabase> myComputerProblems = new List<TVTMediasDatabase>();
            SqlConnection myConnection = null;
            try
            {
                // Initialiser la connexion
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String sqlData = "";

                    // mode 1 filters on mediaId, mode 2 on both mediaId and databaseId, and any
                    // other mode returns every row. databaseId is only used in mode 2.
                    switch (mode)
                    {
                        default:
                            // renvoi tout
                            sqlData = "SELECT * FROM MediasDatabases;";
                            break;
                        case 1:
                            // renvoi sur le media
                            sqlData = "SELECT * FROM MediasDatabases WHERE MediasDatabases.mediaId=" + (mediaId).ToString() + ";";
                            break;
                        case 2:
                            // renvoi sur le media et la destination
                            sqlData = "SELECT * FROM MediasDatabases WHERE MediasDatabases.mediaId=" + (mediaId).ToString() + " AND MediasDatabases.databaseId=" + (databaseId).ToString() + ";";
                            break;
                    }

                    // creer une requete
                    SqlCommand myCommand = new SqlCommand(sqlData)
                    {
                        Connection = myConnection
                    };

                    SqlDataReader reader = myCommand.ExecuteReader();

                    while (reader.Read())
                    {
                        // structure de l'item
                        TVTMediasDatabase user = new TVTMediasDatabase();

                        // The four columns are read by position as compteur, mediaId, dataBaseId
                        // and recordId. recordId holds the 0 or 1 flag written by
                        // TVTMediasDatabasedAddSQL and TVTMediasDatabasedSetFlagSQL.
                        if (!reader.IsDBNull(0)) user.compteur = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) user.mediaId = reader.GetInt32(1);
                        if (!reader.IsDBNull(2)) user.dataBaseId = reader.GetInt32(2);
                        if (!reader.IsDBNull(3)) user.recordId = reader.GetInt32(3);

                        // ajoute le message
                        myComputerProblems.Add(user);
                    }
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return myComputerProblems;
        }

        // si setFlag est vrai on marque a 1 les entrées existantes
        public bool createTVTMediasDatabasesSQL(int mediaId, int databaseId, bool setFlag = true)
        {
            // compile la liste avec les mediaID databaseId
            List<TVTMediasDatabase> myItems = getTVTMediasDatabasesSQL(mediaId, databaseId, 2);

            // pas d'item on ajoute
            if (myItems == null || myItems.Count == 0)
            {
                // No row exists yet for this mediaId and databaseId pair, so one is inserted
                // already flagged with recordId 1, and true reports that a row was created. A
                // failed lookup also lands here.
                TVTMediasDatabasedAddSQL(mediaId, databaseId);
                return true;
            }

            // Existing rows are flagged 1 one at a time, each call opening its own connection.
            // With setFlag false nothing is written, and false still reports that the pair already
            // existed.
            if (setFlag)
            {
                // on met a jour chaque record de cette liste a 1
                for (int i = 0; i < myItems.Count; i++)
                {
                    // Together with TVTMediasDatabasedSetFlagSQL in its all-rows mode and
                    // TVTMediasDatabaseDeleteSQL mode 1, this supports a refresh: reset every
                    // recordId to 0, call this method for each wanted pair, then delete the rows
                    // still at 0.
                    TVTMediasDatabasedSetFlagSQL(1, myItems[i].compteur);
                }
            }
            return false;
        }

        // Suppression 
        public void TVTMediasDatabaseDeleteSQL(int id, int mode, int mdbId = 0)
        {
            SqlConnection myConnection = null;
            try
            {
                // Initialiser la connexion
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    // Ouvrir la connexion
                    myConnection.Open();
                    String sqlData = "";

                    // The default mode deletes one row by compteur using id. Mode 1 deletes every
                    // row whose recordId is 0 and ignores both ids. Mode 2 deletes rows matching
                    // mediaId = id and dataBaseId = mdbId. Mode 3 deletes rows with dataBaseId =
                    // mdbId and ignores id.
                    switch (mode)
                    {
                        default:
                            sqlData = "DELETE FROM MediasDatabases WHERE MediasDatabases.compteur=" + (id).ToString() + ";";
                            break;
                        case 1:// suppression ceux qui vont etre remplacé
                            // Removes unflagged rows across every media and database at once, so
                            // only rows set back to 1 since the last reset survive.
                            sqlData = "DELETE FROM MediasDatabases WHERE MediasDatabases.recordId=0;";
                            break;
                        case 2:// suppression en fonction du media et de la destination
                            sqlData = "DELETE FROM MediasDatabases WHERE MediasDatabases.mediaId=" + (id).ToString() + " AND  MediasDatabases.dataBaseId=" + (mdbId).ToString() + ";";
                            break;
                        case 3:// suppression en fonction de la destination
                            // mdbId defaults to 0, so a mode 3 call without it targets rows whose
                            // dataBaseId is 0.
                            sqlData = "DELETE FROM MediasDatabases WHERE MediasDatabases.dataBaseId=" + (mdbId).ToString() + ";";
                            break;
                    }


                    // creer une requete
                    SqlCommand myUpdateCommand = new SqlCommand(sqlData)
                    {
                        Connection = myConnection
                    };
                    myUpdateCommand.ExecuteNonQuery();
                    myUpdateCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("TVTMediasDatabaseDelete error=" + e.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }


        // Ajout 
        public void TVTMediasDatabasedAddSQL(int mediaId, int databaseId)
        {
            SqlConnection myConnection = null;
            try
            {
                // Initialiser la connexion
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    // Ouvrir la connexion
                    myConnection.Open();

                    // ajoute les items
                    String sqlData = "INSERT INTO MediasDatabases([mediaId],[dataBaseId],[recordId]) VALUES (";

                    // Both ids are quoted literals, and recordId is always inserted as 1. A new
                    // pair therefore counts as flagged at once and survives a following mode 1
                    // delete.
                    sqlData += "'" + mediaId + "',";
                    sqlData += "'" + databaseId + "',";
                    sqlData += "'1');";


                    // creer une requete
                    SqlCommand myInsertCommand = new SqlCommand(sqlData)
                    {
                        Connection = myConnection
                    };

                    myInsertCommand.ExecuteNonQuery();
                    myInsertCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                // Here a failure is only passed to AjouteDebugSQL, and the error field is left as
                // it was.
                AjouteDebugSQL("TVTMediasDatabasedAddSQL error=" + e.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        // marque les records
        // mode = 1 => un enregistrement a 1
        // sinon => tout a 0
        public void TVTMediasDatabasedSetFlagSQL(int mode, int id)
        {
            SqlConnection myConnection = null;
            try
            {
                // Initialiser la connexion
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    // Ouvrir la connexion
                    myConnection.Open();
                    String sqlData = "";

                    // 1 enregistrement
                    if (mode == 1)
                    {
                        // mode 1 flags only the row with this compteur. Every other mode ignores
                        // id and resets the flag of every row in the table to 0.
                        sqlData = "UPDATE MediasDatabases SET MediasDatabases.[recordId]='1' WHERE MediasDatabases.compteur=" + id.ToString() + ";";
                    }
                    else
                    {
                        // all
                        sqlData = "UPDATE MediasDatabases SET MediasDatabases.[recordId]='0';";
                    }


                    // creer une requete
                    SqlCommand myUpdateCommand = new SqlCommand(sqlData);

                    myUpdateCommand.Connection = myConnection;
                    myUpdateCommand.ExecuteNonQuery();
                    myUpdateCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                // As in TVTMediasDatabasedAddSQL, the error field is not set here, and the failure
                // is visible only through AjouteDebugSQL.
                AjouteDebugSQL("TVTMediasDatabasedSetFlagSQL error=" + e.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }






        //*******************************************************
        // TVT_MedisDatabases2
        //*******************************************************
        // ramene la liste
        public List<TVTMediasDatabase> getTVTMediasDatabases2SQL(int mediaId, int databaseId, int mode)
        {
            // Returned whether or not the query succeeds, so callers cannot tell an empty table
            // from a failed read without checking error.
            List<TVTMediasDatabase> myComputerProblems = new List<TVTMediasDatabase>();
            SqlConnection myConnection = null;
            try
            {
                // Initialiser la connexion
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String sqlData = "";

                    // Same filters as getTVTMediasDatabasesSQL but on MediasDatabases2, plus mode
                    // 3, which filters on databaseId alone and ignores mediaId.
                    switch (mode)
                    {
                        default:
                            // renvoi tout
                            sqlData = "SELECT * FROM MediasDatabases2;";
                            break;
                        case 1:
                            // renvoi sur le media
                            sqlData = "SELECT * FROM MediasDatabases2 WHERE MediasDatabases2.mediaId=" + (mediaId).ToString() + ";";
                            break;
                        case 2:
                            // renvoi sur le media et la destination
                            sqlData = "SELECT * FROM MediasDatabases2 WHERE MediasDatabases2.mediaId=" + (mediaId).ToString() + " AND MediasDatabases2.databaseId=" + (databaseId).ToString() + ";";
                            break;
                        case 3:
                            // renvoi sur l'Id destination
                            sqlData = "SELECT * FROM MediasDatabases2 WHERE MediasDatabases2.databaseId=" + (databaseId).ToString() + ";";
                            break;
                    }

                    // creer une requete
                    SqlCommand myCommand = new SqlCommand(sqlData)
                    {
                        Connection = myConnection
                    };

                    SqlDataReader reader = myCommand.ExecuteReader();

                    while (reader.Read())
                    {
                        // structure de l'item
                        TVTMediasDatabase user = new TVTMediasDatabase();

                        // Rows are read by position into the same TVTMediasDatabase type used for
                        // MediasDatabases, so both tables must keep compteur, mediaId, dataBaseId
                        // and recordId as their first four columns.
                        if (!reader.IsDBNull(0)) user.compteur = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) user.mediaId = reader.GetInt32(1);
                        if (!reader.IsDBNull(2)) user.dataBaseId = reader.GetInt32(2);
                        if (!reader.IsDBNull(3)) user.recordId = reader.GetInt32(3);

                        // ajoute le message
                        myComputerProblems.Add(user);
                    }
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return myComputerProblems;
        }

        // si setFlag est vrai on marque a 1 les entrées existantes
        public bool createTVTMediasDatabases2SQL(int mediaId, int databaseId, bool setFlag = true)
        {
            // compile la liste avec les mediaID databaseId
            List<TVTMediasDatabase> myItems = getTVTMediasDatabases2SQL(mediaId, databaseId, 2);

            // pas d'item on ajoute
            if (myItems == null || myItems.Count == 0)
            {
                // The same decision as createTVTMediasDatabasesSQL but for MediasDatabases2:
                // TVTMediasDatabase2AddSQL is called when the mode 2 lookup returns nothing, and
                // true is returned.
                TVTMediasDatabase2AddSQL(mediaId, databaseId);
                return true;
            }

            if (setFlag)
            {
                // on met a jour chaque record de cette liste a 1
                for (int i = 0; i < myItems.Count; i++)
                {
                    // Each existing row is passed to TVTMediasDatabase2SetFlagSQL with mode 1 and
                    // its compteur, one call per row.
                    TVTMediasDatabase2SetFlagSQL(1, myItems[i].compteur);
                }
            }
            return false;
        }

        // Suppression 
        public void TVTMediasDatabase2DeleteSQL(int id, int mode, int mdbId = 0)
        {
            SqlConnection myConnection = null;
            try
            {
                // Initialiser la connexion
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    // Ouvrir la connexion
                    myConnection.Open();
                    String sqlData = "";

                    // Mirrors TVTMediasDatabaseDeleteSQL on MediasDatabases2. The default mode
                    // deletes by compteur, mode 1 by recordId 0, mode 2 by mediaId = id with
                    // dataBaseId = mdbId, and mode 3 by dataBaseId = mdbId alone.
                    switch (mode)
                    {
                        default:
                            sqlData = "DELETE FROM MediasDatabases2 WHERE MediasDatabases2.compteur=" + (id).ToString() + ";";
                            break;
                        case 1:// suppression ceux qui vont etre remplacé
                            // Deletes every MediasDatabases2 row whose recordId is 0, whatever
                            // values id and mdbId hold.
                            sqlData = "DELETE FROM MediasDatabases2 WHERE MediasDatabases2.recordId=0;";
                            break;
                        case 2:// suppression en fonction du media et de la destination
                            sqlData = "DELETE FROM MediasDatabases2 WHERE MediasDatabases2.mediaId=" + (id).ToString() + " AND  MediasDatabases2.dataBaseId=" + (mdbId).ToString() + ";";
                            break;
                        case 3:// suppression en fonction de la destination
                            sqlData = "DELETE FROM MediasDatabases2 WHERE MediasDatabases2.dataBaseId=" + (mdbId).ToString() + ";";
                            break;
                    }


                    // creer une requete
                    SqlCommand myUpdateCommand = new SqlCommand(sqlData)
                    {
                        Connection = myConnection
                    };
                    myUpdateCommand.ExecuteNonQuery();
                    myUpdateCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                // The message is stored in error and passed to AjouteDebugSQL, and the method
                // returns without rethrowing.
                error = e.Message;
                AjouteDebugSQL("TVTMediasDatabase2Delete error=" + e.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
    }
}
