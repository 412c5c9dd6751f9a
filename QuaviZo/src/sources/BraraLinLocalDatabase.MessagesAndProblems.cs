/*
 * Stores and reads three groups of SQL Server data for the partial TVToolsLocalDatabase: a tree of
 * MMessages nodes with their MMessageItems, the ComputersProblems records, and the MediasDatabases
 * links. Most public methods open their own SqlConnection, using myConnectionStringRead for
 * queries and myConnectionString for writes, and release it in a finally block. Most failures are
 * caught rather than thrown: the message usually goes into the shared error field and often to
 * AjouteDebugSQL. Insert methods read @@Identity on the same connection and write it back into the
 * object's compteur, which updateOrCreateTELREVEXComputerProblemsSQL then uses to choose between
 * update and insert. MMessages nodes form a tree through level, which holds the parent's Compteur,
 * and in MediasDatabases recordId is a mark that the set-flag, create and delete methods read and
 * write together.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {

        /**
        * add or update, create or save TELREVEXBooking TELREVEXMessage list of messages in database 
        */
        public void TELREVEXMessageItemAddAllSQL(TELREVEXMessage dashboard)
        {
            // Inserts every item of dashboard.ldi into MMessageItems over one connection and
            // writes each new row's identity back into that item's compteur. Failures are not
            // thrown: the message lands in error and the loop stops at the failing item. Items
            // inserted before that item stay in the table, since no transaction wraps the loop. An
            // empty ldi opens and closes the connection without writing anything.
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String strSQL;
                    int i = 0;
                    SqlCommand myCommand;
                    // Items are inserted in list order, so with an identity step of 1 and no other
                    // inserts in between, two items on a table whose last identity is 40 get
                    // compteur 41 and 42.
                    for (i = 0; i < dashboard.ldi.Count; i++)
                    {
                        TELREVEXMessageItem user = dashboard.ldi[i];
                        // The dashboard column takes the item's own dashboard value, which
                        // TELREVEXMessageDelete1SQL later matches against an MMessages Compteur;
                        // nothing here checks that such a node exists.
                        strSQL = "INSERT INTO MMessageItems([dashboard],[type1],[mid],[order1],[name],[Param1],[Param2],[Param3],[Param4],[Param5],[dt])" +
                            " VALUES (@dashboard,@type,@mid,@order,@name,@Param1,@Param2,@Param3,@Param4,@Param5,@maDate);";
                        myCommand = new SqlCommand(strSQL);
                        myCommand.Parameters.Add("@dashboard", System.Data.SqlDbType.Int).Value = user.dashboard;
                        myCommand.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = user.type;
                        myCommand.Parameters.Add("@mid", System.Data.SqlDbType.Int).Value = user.mid;
                        myCommand.Parameters.Add("@order", System.Data.SqlDbType.Int).Value = user.order;
                        // Null strings are stored as empty strings, so reading them back gives ""
                        // rather than null. With Size 255, SqlClient cuts a longer name to 255
                        // characters; the Params are sent whole, as on the update path.
                        myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = (user.name == null ? "" : user.name);
                        myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, -1).Value = (user.Param1 == null ? "" : user.Param1);
                        myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, -1).Value = (user.Param2 == null ? "" : user.Param2);
                        myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, -1).Value = (user.Param3 == null ? "" : user.Param3);
                        myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, -1).Value = (user.Param4 == null ? "" : user.Param4);
                        myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, -1).Value = (user.Param5 == null ? "" : user.Param5);
                        myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = user.dt;
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        // recuperer la valeur auto du compteur new record 
                        strSQL = "Select @@Identity";
                        // Reusing the same command keeps the query on the same open connection.
                        // @@Identity reports the last identity made on that connection, so it must
                        // follow the insert before anything else runs there. The parameters added
                        // above stay attached, but this query does not use them.
                        myCommand.CommandText = strSQL;
                        // @@Identity comes back as a decimal, and Convert.ToInt32 turns it into
                        // the int id stored on the item.
                        user.compteur = System.Convert.ToInt32(myCommand.ExecuteScalar());
                        // A new command is built for every item, so each one is disposed inside
                        // the loop.
                        myCommand.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // Callers learn of a failure only by reading error. Nothing here resets it on
                // success, so a message from an earlier call can still be present.
                error = ex.Message;
            }
            finally
            {
                // enfin close the database
                if (myConnection != null)
                {
                    // Runs on success and on error alike, so the connection is released even when
                    // Open or a command threw.
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }



        /**
        * get or create TELREVEXBooking TELREVEXMessage list of messages in database 
        */
        public List<TELREVEXMessage> getTELREVEXMessageListSQL(int company_ID)
        {
            // Returns the MMessages rows of one company, ordered by name, read through the read
            // connection string. When the company has none, it switches to the write connection,
            // creates a root named "Master Level" and returns a list holding only that root. A
            // caller therefore receives at least one node unless an error occurs. On error, the
            // list holds whatever rows were read before the failure.
            List<TELREVEXMessage> ldi = new List<TELREVEXMessage>();
            SqlConnection myConnection = null;
            try
            {
                // open the connection 
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Columns are taken by position from SELECT *, so the table's column order
                    // must match the ordinals below, from 0 for Compteur through 10 for dirType.
                    // Adding or moving a column in MMessages shifts every ordinal after it.
                    String strSQL = "SELECT * FROM MMessages WHERE ((MMessages.company_ID)=@company_ID) ORDER BY MMessages.name;";
                    SqlCommand myCommand = new SqlCommand(strSQL);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@company_ID", System.Data.SqlDbType.Int).Value = company_ID;
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        TELREVEXMessage user = new TELREVEXMessage();
                        // 0) Compteur , 
                        if (!myReader.IsDBNull(0)) user.compteur = myReader.GetInt32(0);
                        // 1) company_ID , - integer(4, 0)
                        if (!myReader.IsDBNull(1)) user.company_ID = myReader.GetInt32(1);
                        // 2) name , - nvarchar(499)
                        if (!myReader.IsDBNull(2)) user.name = myReader.GetString(2);
                        // 3) Bdds , - nvarchar(512)
                        if (!myReader.IsDBNull(3)) user.Bdds = myReader.GetString(3);
                        // 4) level , - int(4, 0)
                        if (!myReader.IsDBNull(4)) user.level = myReader.GetInt32(4);
                        // 5) Param1 , - nvarchar(512)
                        if (!myReader.IsDBNull(5)) user.Param1 = myReader.GetString(5);
                        // 6) Param2 , - nvarchar(512)
                        if (!myReader.IsDBNull(6)) user.Param2 = myReader.GetString(6);
                        // 7) Param3 , - nvarchar(512)
                        if (!myReader.IsDBNull(7)) user.Param3 = myReader.GetString(7);
                        // 8) Param4 , - nvarchar(512)
                        if (!myReader.IsDBNull(8)) user.Param4 = myReader.GetString(8);
                        // 9) Param5 , - nvarchar(512)
                        if (!myReader.IsDBNull(9)) user.Param5 = myReader.GetString(9);
                        // 10) dirType , - integer(4, 0)
                        if (!myReader.IsDBNull(10)) user.dirType = myReader.GetInt32(10);
                        // A NULL column leaves that field as the new object has it, rather than
                        // setting anything.
                        ldi.Add(user);
                    }
                    // Call Close when done reading.
                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();
                    // on ajoute si necessaire la bd de base
                    if (ldi.Count == 0)
                    {
                        // fermer la bdd
                        if (myConnection != null)
                        {
                            // The read connection is closed before a new one is opened for the
                            // insert. myConnection is then reassigned, so the finally block
                            // releases the write connection instead of the read one.
                            if (myConnection.State == ConnectionState.Open) myConnection.Close();
                            myConnection.Dispose();
                        }

                        // relancer la bdd en write
                        myConnection = new SqlConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();

                            // Only name, level, dirType and company_ID are given a value by this
                            // insert; the other columns get whatever the table supplies.
                            strSQL = "INSERT INTO MMessages([name],[level],[dirType],[company_ID]) VALUES (@name,@level,@dirType,@company_ID);";
                            myCommand = new SqlCommand(strSQL);
                            // Level 0 marks the root, since children are found by level equal to
                            // the parent id. dirType 1 lets TELREVEXMessageDelete1SQL descend into
                            // it. Size -1 means nvarchar(max).
                            myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, -1).Value = "Master Level";
                            myCommand.Parameters.Add("@level", System.Data.SqlDbType.Int).Value = 0;
                            myCommand.Parameters.Add("@dirType", System.Data.SqlDbType.Int).Value = 1;
                            myCommand.Parameters.Add("@company_ID", System.Data.SqlDbType.Int).Value = company_ID;
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            strSQL = "Select @@Identity";
                            myCommand.CommandText = strSQL;
                            // The returned root mirrors the inserted values, so the caller sees
                            // the same node a later read would return for those fields.
                            TELREVEXMessage lddd = new TELREVEXMessage();
                            // For example, company 7 with no rows: the insert yields identity N,
                            // and the list returned is a single node with compteur N, level 0,
                            // dirType 1, name "Master Level" and company_ID 7.
                            lddd.compteur = System.Convert.ToInt32(myCommand.ExecuteScalar());
                            lddd.level = 0;
                            lddd.dirType = 1;
                            lddd.name = "Master Level";
                            lddd.company_ID = company_ID;
                            ldi.Add(lddd);
                            myCommand.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                // The prefix in the logged text differs from the method name, so searches in the
                // debug log must use this exact prefix.
                AjouteDebugSQL("getTELREVEXMessageListCE: error:" + error);
            }
            finally
            {
                // enfin close the database
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return ldi;
        }




        /**
         * update TELREVEXBooking TELREVEXMessage of messages in database 
        */
        public void TELREVEXMessageUpdateSQL(TELREVEXMessage user)
        {
            // Overwrites every editable column of the MMessages row whose Compteur equals
            // user.compteur. company_ID is not part of the update, so a node cannot move between
            // companies here. If no row has that id, the statement changes nothing and no error is
            // recorded.
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    String strSQL = "UPDATE MMessages SET MMessages.[name]=@name,MMessages.[Bdds]=@Bdds,MMessages.[Level]=@level,MMessages.[dirType]=@dirType,MMessages.[Param1]=@Param1,MMessages.[Param2]=@Param2,MMessages.[Param3]=@Param3,MMessages.[Param4]=@Param4,MMessages.[Param5]=@Param5 WHERE ((MMessages.Compteur)=@compteur);";
                    // The logged text shows the parameter names only, not the values sent with
                    // them.
                    AjouteDebugSQL("TELREVEXMessageUpdate:" + strSQL);
                    SqlCommand myCommand = new SqlCommand(strSQL);
                    myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = (user.name == null ? "" : user.name);
                    // Here Bdds, like name, is sent as nvarchar(255), so SqlClient cuts a longer
                    // value to 255 characters.
                    myCommand.Parameters.Add("@Bdds", System.Data.SqlDbType.NVarChar, 255).Value = (user.Bdds == null ? "" : user.Bdds);
                    // level holds the parent node's Compteur, or 0 for a root. Changing it moves
                    // the node, and everything found below it by level, under another parent.
                    myCommand.Parameters.Add("@level", System.Data.SqlDbType.Int).Value = user.level;
                    myCommand.Parameters.Add("@dirType", System.Data.SqlDbType.Int).Value = user.dirType;
                    myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, -1).Value = (user.Param1 == null ? "" : user.Param1);
                    myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, -1).Value = (user.Param2 == null ? "" : user.Param2);
                    myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, -1).Value = (user.Param3 == null ? "" : user.Param3);
                    myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, -1).Value = (user.Param4 == null ? "" : user.Param4);
                    myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, -1).Value = (user.Param5 == null ? "" : user.Param5);
                    myCommand.Parameters.Add("@compteur", System.Data.SqlDbType.Int).Value = user.compteur;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            finally
            {
                // enfin close the database
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }



        // delete in ONE IMPORTANT item TELREVEXMessage 
        // get back list of sub items concerned !! and delete one by one 
        public void TELREVEXMessageDelete1SQL(ref SqlConnection myConnection, int id, int dirType)
        {
            // Deletes one MMessages node and its MMessageItems. When dirType is 1, it first
            // deletes every node below it, depth first. It works on the caller's open connection
            // and has no try block, so any SQL error propagates to the caller and rows already
            // deleted stay deleted. Children go before their parent: for root 5 with children 8
            // and 9, where 8 has child 12, nodes are removed in the order 12, 8, 9, 5, each just
            // after its items.
            String strSQL;
            SqlCommand myCommand;
            // CODE TRES SENSITIF 
            if (dirType == 1)
            {
                // Child ids are collected into a list first because the reader must be closed
                // before the recursion issues new commands on the same connection. Unless the
                // connection string enables MARS, a connection allows only one open reader at a
                // time.
                List<int> lid = new List<int>();
                // A child is any row whose level equals this id, whatever its company_ID.
                strSQL = "SELECT * FROM MMessages WHERE ((MMessages.level)=@id);";
                myCommand = new SqlCommand(strSQL);
                myCommand.Connection = myConnection;
                myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                SqlDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    int id1 = 0;
                    if (!myReader.IsDBNull(0)) id1 = myReader.GetInt32(0);
                    // A NULL or 0 id is skipped, so the recursion never targets 0. That matters
                    // because 0 is the level of roots, and following it would select every root as
                    // a child.
                    if (id1 != 0) lid.Add(id1);
                }
                // Call Close when done reading.
                myReader.Close();
                myReader.Dispose();
                myCommand.Dispose();
                // on supprime les items concernant les MMIs
                for (int i = 0; i < lid.Count; i++)
                {
                    // The caller's dirType is passed down unchanged, so every child is searched
                    // for children in turn; a child's own stored dirType is never consulted.
                    TELREVEXMessageDelete1SQL(ref myConnection, lid[i], dirType);
                }
            }
            // supprission des items 
            strSQL = "DELETE FROM MMessageItems WHERE (((MMessageItems.dashboard)=@id));";
            // Items go first, then the node itself. With a dirType other than 1, only these two
            // deletes run, and any children keep a level that points at the removed id.
            myCommand = new SqlCommand(strSQL);
            myCommand.Connection = myConnection;
            myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
            // supprission des dashboard
            strSQL = "DELETE FROM MMessages WHERE (((MMessages.Compteur)=@id));";
            myCommand = new SqlCommand(strSQL);
            myCommand.Connection = myConnection;
            myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }

        /// <summary>
        /// Opens a write connection, runs the recursive delete on it, and records any error in
        /// error instead of throwing. The statements run one by one without a transaction, so an
        /// error partway through keeps the rows removed before it.
        /// </summary>
        public void TELREVEXMessageDeleteSQL(int id, int dirType)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // TELREVEXMessageDelete1SQL never reassigns the connection passed by ref, so
                    // the finally block below still closes this same connection.
                    TELREVEXMessageDelete1SQL(ref myConnection, id, dirType);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            finally
            {
                // enfin close the database
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /**
        * add or update TELREVEXBooking TELREVEXMessage list of messages in database 
        */
        public void TELREVEXMessageAddSQL(TELREVEXMessage user, int company_ID)
        {
            // Inserts user as a new MMessages row for company_ID, taken from the argument rather
            // than from user.company_ID, and stores the new identity in user.compteur. Unlike the
            // update path, all Param columns are sent as nvarchar(255) here. A value longer than
            // 255 characters is therefore cut when it is added, but not when it is later updated.
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String strSQL = "INSERT INTO MMessages([company_ID],[name],[Bdds],[Level],[dirType],[Param1],[Param2],[Param3],[Param4],[Param5])" +
                        " VALUES (@company_ID,@name,@Bdds,@level,@dirType,@Param1,@Param2,@Param3,@Param4,@Param5);";
                    SqlCommand myCommand = new SqlCommand(strSQL);
                    myCommand.Parameters.Add("@company_ID", System.Data.SqlDbType.Int).Value = company_ID;
                    myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = (user.name == null ? "" : user.name);
                    myCommand.Parameters.Add("@Bdds", System.Data.SqlDbType.NVarChar, 255).Value = (user.Bdds == null ? "" : user.Bdds);
                    // level and dirType are stored as given. Level 0 makes the node a root, a
                    // parent's Compteur places it under that parent, and dirType 1 lets the
                    // recursive delete descend into it.
                    myCommand.Parameters.Add("@level", System.Data.SqlDbType.Int).Value = user.level;
                    myCommand.Parameters.Add("@dirType", System.Data.SqlDbType.Int).Value = user.dirType;
                    myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 255).Value = (user.Param1 == null ? "" : user.Param1);
                    myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 255).Value = (user.Param2 == null ? "" : user.Param2);
                    myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 255).Value = (user.Param3 == null ? "" : user.Param3);
                    myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 255).Value = (user.Param4 == null ? "" : user.Param4);
                    myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 255).Value = (user.Param5 == null ? "" : user.Param5);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    // recuperer la valeur auto du compteur new record 
                    strSQL = "Select @@Identity";
                    myCommand.CommandText = strSQL;
                    // This runs on the same connection right after the insert, so @@Identity gives
                    // this new row's id. Callers can then update or delete it by that compteur.
                    user.compteur = System.Convert.ToInt32(myCommand.ExecuteScalar());
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            finally
            {
                // enfin close the database
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }





        // utiliser un code de mode , plutot que de 50 def 
        // correspond a la table des erreurs/incidents
        public List<TELREVEXComputerProblem> getTELREVEXComputerProblemsSQL(int id, String name, int mode)
        {
            // Reads ComputersProblems rows chosen by mode. Mode 1 returns one row by compteur;
            // mode 2 returns all rows of one compteurEVW, newest first; mode 3 returns only the
            // newest of those. Mode 4 returns up to 2000 rows for a comma-separated list of
            // compteurEVW values given in name, and any other mode returns the whole table, newest
            // first. id is used only by modes 1 to 3 and name only by mode 4. Errors are logged
            // and leave a list with whatever was read before them.
            List<TELREVEXComputerProblem> ldc = new List<TELREVEXComputerProblem>();
            SqlConnection myConnection = null;
            try
            {
                // open the connection 
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String strSQL = "";
                    switch (mode)
                    {
                        case 1:
                            // une entree specifique - 1 element 
                            strSQL = "SELECT * FROM ComputersProblems WHERE ComputersProblems.compteur=@id;";
                            break;
                        case 2:
                            // toutes les ekoentrees d'un EVW (souvent 1 seul element) 
                            strSQL = "SELECT * FROM ComputersProblems WHERE ComputersProblems.compteurEVW=@id ORDER BY ComputersProblems.dt DESC;";
                            break;
                        case 3:
                            // 1 seules entree les plus recente d'un EVW (souvent 1 seul element) 
                            // avec limitation a 1 !!! 
                            strSQL = "SELECT TOP 1 * FROM ComputersProblems WHERE ComputersProblems.compteurEVW=@id ORDER BY ComputersProblems.dt DESC;";
                            break;
                        case 4:
                            // STRING_SPLIT breaks name at each comma and every piece is cast to
                            // INT. So "12,15" selects rows of compteurEVW 12 or 15, newest first,
                            // capped at 2000. A piece that is not a number makes SQL Server raise
                            // a conversion error, which is caught below.
                            strSQL = "SELECT TOP 2000 * FROM ComputersProblems WHERE ComputersProblems.compteurEVW IN (SELECT CAST(value AS INT) FROM STRING_SPLIT(@name, ',')) ORDER BY ComputersProblems.dt DESC;";
                            break;
                        default:
                            // toutes les entrees 
                            strSQL = "SELECT * FROM ComputersProblems ORDER BY ComputersProblems.dt DESC;";
                            break;
                    }
                    SqlCommand myCommand = new SqlCommand(strSQL);
                    myCommand.Connection = myConnection;
                    // Parameters are bound only for the modes whose SQL names them: @id for 1 to 3
                    // and @name for 4. The default query takes none.
                    if (mode >= 1 && mode <= 3)
                    {
                        myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    }
                    if (mode == 4)
                    {
                        myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, -1).Value = (name == null ? "" : name);
                    }
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        // Columns are read by position 0 to 9 from SELECT *, so the table must
                        // keep that column order.
                        TELREVEXComputerProblem user = new TELREVEXComputerProblem();
                        // 0) Compteur , 
                        if (!myReader.IsDBNull(0)) user.compteur = myReader.GetInt32(0);
                        // 1) compteurEVW , - integer(4, 0)
                        if (!myReader.IsDBNull(1)) user.compteurEVW = myReader.GetInt32(1);
                        // 2) dt , - datetime(8, 3)
						if (!myReader.IsDBNull(2)) user.dt = myReader.GetDateTime(2);
                        // 3) type , - integer(4, 0)
                        if (!myReader.IsDBNull(3)) user.type = myReader.GetInt32(3);
                        // 4) state , - integer(4, 0)
                        if (!myReader.IsDBNull(4)) user.state = myReader.GetInt32(4);
                        // 5) stateDate , - datetime(8, 3)
						if (!myReader.IsDBNull(5)) user.stateDate = myReader.GetDateTime(5);
                        // 6) infos , - nvarchar(-1)
                        if (!myReader.IsDBNull(6)) user.infos = myReader.GetString(6);
                        // 7) mails , - nvarchar(512)
                        if (!myReader.IsDBNull(7)) user.mails = myReader.GetString(7);
                        // 8) Param1 , - nvarchar(-1)
                        if (!myReader.IsDBNull(8)) user.Param1 = myReader.GetString(8);
                        // 9) Param2 , - nvarchar(-1)
                        if (!myReader.IsDBNull(9)) user.Param2 = myReader.GetString(9);
                        // A NULL dt or stateDate leaves that field as the new object has it.
                        ldc.Add(user);
                    }
                    // Call Close when done reading.
                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                // enfin close the database
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return ldc;
        }

        // permet de faire la creation / update en un coup 
        public void updateOrCreateTELREVEXComputerProblemsSQL(TELREVEXComputerProblem user)
        {
            // A compteur of 0 means the object was never stored. TELREVEXComputerProblemdAddSQL
            // writes the new identity into compteur, so a second call with the same object updates
            // that row. A nonzero compteur with no matching row updates nothing and is not
            // inserted.
            if (user.compteur != 0)
            {
                // l'element existe deja , on fait un update 
                TELREVEXComputerProblemUpdateSQL(user);
            }
            else
            {
                // creation de l'element 
                TELREVEXComputerProblemdAddSQL(user);
            }
        }

        public void TELREVEXComputerProblemUpdateSQL(TELREVEXComputerProblem user)
        {
            // Rewrites all columns of the ComputersProblems row whose Compteur equals
            // user.compteur, with @maDate carrying dt and @maDate1 carrying stateDate. An unset
            // DateTime (DateTime.MinValue) lies below the range of SQL DateTime, so SqlClient
            // rejects the command and the message ends up in error and the debug log.
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    String strSQL = "UPDATE ComputersProblems SET ComputersProblems.[compteurEVW]=@compteurEVW,ComputersProblems.[dt]=@maDate,ComputersProblems.[type]=@type,ComputersProblems.[state]=@state,ComputersProblems.[stateDate]=@maDate1,ComputersProblems.[infos]=@infos,ComputersProblems.[mails]=@mails,ComputersProblems.[Param1]=@Param1,ComputersProblems.[Param2]=@Param2 WHERE ((ComputersProblems.Compteur)=@compteur);";
                    AjouteDebugSQL("TELREVEXComputerProblemUpdateSQL:" + strSQL);
                    SqlCommand myCommand = new SqlCommand(strSQL);
                    myCommand.Parameters.Add("@compteurEVW", System.Data.SqlDbType.Int).Value = user.compteurEVW;
					myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = user.dt;
                    myCommand.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = user.type;
                    myCommand.Parameters.Add("@state", System.Data.SqlDbType.Int).Value = user.state;
					myCommand.Parameters.Add("@maDate1", System.Data.SqlDbType.DateTime).Value = user.stateDate;
                    myCommand.Parameters.Add("@infos", System.Data.SqlDbType.NVarChar, -1).Value = (user.infos == null ? "" : user.infos);
                    // mails is capped at 512 characters, while infos, Param1 and Param2 are sent
                    // as nvarchar(max) and kept whole.
                    myCommand.Parameters.Add("@mails", System.Data.SqlDbType.NVarChar, 512).Value = (user.mails == null ? "" : user.mails);
                    myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, -1).Value = (user.Param1 == null ? "" : user.Param1);
                    myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, -1).Value = (user.Param2 == null ? "" : user.Param2);
                    myCommand.Parameters.Add("@compteur", System.Data.SqlDbType.Int).Value = user.compteur;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("TELREVEXComputerProblemUpdateSQL: error:" + error);
            }
            finally
            {
                // enfin close the database
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

		// delete entries in bd - mode 0 normal delete - mode 1 delete from a date 
        public void TELREVEXComputerProblemDeleteSQL(int id, int mode, DateTime maDate)
        {
            // Mode 1 removes every row of compteurEVW id whose dt is at or before maDate,
            // inclusive. Any other mode removes the single row whose compteur is id and ignores
            // maDate. For example, mode 1 with id 12 and maDate at noon removes the rows of 12
            // stamped at noon or earlier and keeps later ones.
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // suppression de l'entree 
                    String strSQL = "DELETE FROM ComputersProblems WHERE (((ComputersProblems.compteur)=@id));";
					// C# matches switch cases by value, so listing default first has no effect;
					// mode 0 and any value other than 1 keep the single-row delete.
					switch (mode)
					{
						default: break;
						case 1:
							// supprimer tous les elements d'un compteurEVW jusqu'a maDate 
							strSQL = "DELETE FROM ComputersProblems WHERE ComputersProblems.compteurEVW=@id AND ComputersProblems.dt<=@maDate;";
							break;
					}
					SqlCommand myCommand = new SqlCommand(strSQL);
					// @id is bound in both modes because both queries use it: as compteur in one
					// and as compteurEVW in the other.
					myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
					if (mode == 1)
					{
	                    myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = maDate;
					}
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            finally
            {
                // enfin close the database
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }



        public void TELREVEXComputerProblemdAddSQL(TELREVEXComputerProblem user)
        {
            // Inserts user into ComputersProblems and writes the new identity into user.compteur,
            // which turns later updateOrCreateTELREVEXComputerProblemsSQL calls for the same
            // object into updates. The same DateTime range rule as the update applies to dt and
            // stateDate.
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String strSQL = "INSERT INTO ComputersProblems([compteurEVW],[dt],[type],[state],[stateDate],[infos],[mails],[Param1],[Param2]) VALUES (@compteurEVW,@maDate,@type,@state,@maDate1,@infos,@mails,@Param1,@Param2);";
                    SqlCommand myCommand = new SqlCommand(strSQL);
                    myCommand.Parameters.Add("@compteurEVW", System.Data.SqlDbType.Int).Value = user.compteurEVW;
					myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = user.dt;
                    myCommand.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = user.type;
                    myCommand.Parameters.Add("@state", System.Data.SqlDbType.Int).Value = user.state;
					myCommand.Parameters.Add("@maDate1", System.Data.SqlDbType.DateTime).Value = user.stateDate;
                    myCommand.Parameters.Add("@infos", System.Data.SqlDbType.NVarChar, -1).Value = (user.infos == null ? "" : user.infos);
                    myCommand.Parameters.Add("@mails", System.Data.SqlDbType.NVarChar, 512).Value = (user.mails == null ? "" : user.mails);
                    myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, -1).Value = (user.Param1 == null ? "" : user.Param1);
                    myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, -1).Value = (user.Param2 == null ? "" : user.Param2);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    // recuperer la valeur auto du compteur new record 
                    strSQL = "Select @@Identity";
                    myCommand.CommandText = strSQL;
                    // Read on the same connection directly after the insert, so the identity
                    // belongs to this new row.
                    user.compteur = System.Convert.ToInt32(myCommand.ExecuteScalar());
					myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("TELREVEXComputerProblemdAddSQL  exception: " + error);
            }
            finally
            {
                // enfin close the database
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }





        // utiliser un code de mode , plutot que de 50 def 
        // correspond a la table des liens medias / bases de donnees
        public List<TELREVEXMediasDatabase> getTELREVEXMediasDatabasesSQL(int mediaId, int databaseId = 0, int mode = 1)
        {
            // Reads MediasDatabases link rows. Mode 1, the default, returns all rows for mediaId;
            // mode 2 returns the rows for one mediaId and databaseId pair; any other mode returns
            // the whole table. Mode 2 can still return several rows, since nothing here keeps
            // pairs unique. Errors are logged and leave a list with whatever was read before them.
            List<TELREVEXMediasDatabase> ldc = new List<TELREVEXMediasDatabase>();
            SqlConnection myConnection = null;
            try
            {
                // open the connection 
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String strSQL ="";
                    switch (mode)
                    {
                        case 1:
                            // une entree specifique - 1 element 
                            strSQL = "SELECT * FROM MediasDatabases WHERE MediasDatabases.mediaId=@mediaId;";
                            break;
                        case 2:
                            // une entree specifique - 2 elements 
                            strSQL = "SELECT * FROM MediasDatabases WHERE MediasDatabases.mediaId=@mediaId AND MediasDatabases.databaseId=@databaseId;";
                            break;
                        default:
                            // toutes les entrees 
                            strSQL = "SELECT * FROM MediasDatabases;";
                            break;
                    }
                    SqlCommand myCommand = new SqlCommand(strSQL);
                    myCommand.Connection = myConnection;
                    // @mediaId is bound in every mode, including the whole-table query that does
                    // not reference it.
                    myCommand.Parameters.Add("@mediaId", System.Data.SqlDbType.Int).Value = mediaId;
                    if (mode == 2)
                    {
                        myCommand.Parameters.Add("@databaseId", System.Data.SqlDbType.Int).Value = databaseId;
                    }
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        // Columns are read by position 0 to 3, so SELECT * depends on the table
                        // keeping that order.
                        TELREVEXMediasDatabase user = new TELREVEXMediasDatabase();
                        // 0) compteur , - integer(4, 0)
                        if (!myReader.IsDBNull(0)) user.compteur = myReader.GetInt32(0);
                        // 1) mediaId , - integer(4, 0)
                        if (!myReader.IsDBNull(1)) user.mediaId = myReader.GetInt32(1);
                        // 2) dataBaseId , - integer(4, 0)
                        if (!myReader.IsDBNull(2)) user.dataBaseId = myReader.GetInt32(2);
                        // 3) recordId , - integer(4, 0)
                        if (!myReader.IsDBNull(3)) user.recordId = myReader.GetInt32(3);
                        ldc.Add(user);
                    }
                    // Call Close when done reading.
                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                // enfin close the database
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return ldc;
        }

        /// <summary>
        /// Makes sure a link row exists for the pair. It returns true after inserting one with
        /// recordId 1 when none was found. It returns false when one or more rows already existed,
        /// and then sets recordId 1 on each of them unless setFlag is false. A read error also
        /// gives an empty list, so that case falls through to an insert.
        /// </summary>
        public bool createTELREVEXMediasDatabasesSQL(int mediaId, int databaseId, bool setFlag = true)
        {
            // on verifie si l'element exists deja
            List<TELREVEXMediasDatabase> ldc = getTELREVEXMediasDatabasesSQL(mediaId, databaseId, 2);
            if (ldc == null || ldc.Count == 0)
            {
                // on cree l'element 
                TELREVEXMediasDatabasedAddSQL(mediaId, databaseId);
                return true;
            }
            else
            {
                // on resette le flag pour tous les elements doublons detectes 
                if (setFlag)
                {
                    // Every duplicate row for the pair is marked, each through its own connection.
                    for (int i = 0; i < ldc.Count; i++)
                    {
                        // Mode 1 sets recordId to 1 on the single row with this compteur, so a
                        // later mode 1 delete keeps it.
                        TELREVEXMediasDatabasedSetFlagSQL(1,ldc[i].compteur);
                    }
                }
                return false;
            }
        }

		// delete entries in bd - mode 0 individual (read correct compteur) - mode 1 (empty dirty elements) 
        public void TELREVEXMediasDatabaseDeleteSQL(int id, int mode, int mdbId=0)
        {
            // Mode 1 removes all rows whose recordId is 0 and ignores id and mdbId. Mode 2 removes
            // the rows linking media id to database mdbId, and mode 3 removes every row for
            // database mdbId. Mode 0 removes one row by compteur id. With the set-flag and create
            // methods, recordId acts as a mark: resetting all rows to 0, then calling
            // createTELREVEXMediasDatabasesSQL for each pair still in use, then running mode 1
            // here leaves only the pairs marked since the reset.
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // suppression 
                    String strSQL;
					switch (mode)
					{
						default:
							strSQL = "DELETE FROM MediasDatabases WHERE MediasDatabases.compteur=@id;";
							break;
						case 1:
							strSQL = "DELETE FROM MediasDatabases WHERE MediasDatabases.recordId=0;";
							break;
						case 2:
							strSQL = "DELETE FROM MediasDatabases WHERE MediasDatabases.mediaId=@id AND MediasDatabases.dataBaseId=@mdbId;";
							break;
						case 3:
							strSQL = "DELETE FROM MediasDatabases WHERE MediasDatabases.dataBaseId=@mdbId;";
							break;
					}
                    SqlCommand myCommand = new SqlCommand(strSQL);
					myCommand.Connection = myConnection;
					// Parameters are bound only where the chosen SQL names them: @id for modes 0
					// and 2, @mdbId for modes 2 and 3.
					if (mode == 0 || mode == 2) myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
					if (mode == 2 || mode == 3) myCommand.Parameters.Add("@mdbId", System.Data.SqlDbType.Int).Value = mdbId;
                    myCommand.ExecuteNonQuery();
					myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("TELREVEXMediasDatabaseDelete error="+ex.Message);
            }
            finally
            {
                // enfin close the database
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }



        public void TELREVEXMediasDatabasedAddSQL(int mediaId, int databaseId)
        {
            // Inserts one link with recordId 1, so the new row already counts as marked and
            // survives a mode 1 delete. Unlike most methods here, a failure is only logged and
            // error is left as it was. The new identity is not read back, so callers must query
            // the table to learn the row's compteur.
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String strSQL = "INSERT INTO MediasDatabases([mediaId],[dataBaseId],[recordId]) VALUES (@mediaId,@databaseId,@recordId);";
                    SqlCommand myCommand = new SqlCommand(strSQL);
                    myCommand.Parameters.Add("@mediaId", System.Data.SqlDbType.Int).Value = mediaId;
                    myCommand.Parameters.Add("@databaseId", System.Data.SqlDbType.Int).Value = databaseId;
                    // The mark value 1 is what createTELREVEXMediasDatabasesSQL and the mode 1
                    // flag update also write.
                    myCommand.Parameters.Add("@recordId", System.Data.SqlDbType.Int).Value = 1;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("TELREVEXMediasDatabasedAddSQL error="+ex.Message);
            }
            finally
            {
                // enfin close the database
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        public void TELREVEXMediasDatabasedSetFlagSQL(int mode, int id)
        {
            // Mode 1 sets recordId to 1 on the row whose compteur is id. Any other mode sets
            // recordId to 0 on every row of the table and ignores id. As in the add method, errors
            // are only logged and error is not set.
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
					String strSQL = "";
					if (mode == 1)
					{
						// The quoted '1' and '0' are converted by SQL Server to the integer column
						// that the read method takes with GetInt32.
						strSQL = "UPDATE MediasDatabases SET MediasDatabases.[recordId]='1' WHERE MediasDatabases.compteur=@id;";
					}
					else
					{
						strSQL = "UPDATE MediasDatabases SET MediasDatabases.[recordId]='0';";
					}
                    SqlCommand myCommand = new SqlCommand(strSQL);
					// Only the single-row update names @id, so the table-wide reset runs without
					// parameters.
					if (mode == 1) myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("TELREVEXMediasDatabasedSetFlagSQL error="+ex.Message);
            }
            finally
            {
                // enfin close the database
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
    }
}
