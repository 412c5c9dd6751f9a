/*
 * Reads and writes rows of the Site and bookingElt tables for Batiment and TVTBookingElt objects
 * through SqlClient commands. Methods that take no connection open their own from
 * myConnectionString or myConnectionStringRead, do the work or call a connection-taking overload,
 * then close and dispose the connection in finally. The connection-taking overloads let several
 * steps, such as a Site write followed by room or resource writes, share one open connection.
 * Insert paths read the new key back with Select @@Identity on the same command and store it on
 * the object. Most methods catch exceptions, copy the message to error and usually pass it to
 * AjouteDebugSQL, so callers see a failure only through error or a 0, false or partial return.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using System.Data.SqlTypes;
namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase {


        /// <summary>
        /// Writes only the Param5 column of one Site row, matched on compteur, using a connection
        /// the caller has already opened. The id is placed in the text as integer digits and the
        /// value goes in a parameter. If no row has that compteur, nothing is updated and no error
        /// is raised. Exceptions are stored in error and logged, not rethrown.
        /// </summary>
        public void BatimentUpdateParam5SQL1(SqlConnection myConnection, int id, string Param5)
        {
            try
            {
                string mySQL;
                mySQL = "UPDATE Site SET Site.[Param5]=@Param5";
                mySQL = mySQL + " WHERE ((Site.compteur)=" + id.ToString() + ");";


                // create a new Sqlcommand
                SqlCommand cmd1 = new SqlCommand(mySQL);


                var x = cmd1.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000);
                x.Value = Param5;


                cmd1.Connection = myConnection;
                cmd1.ExecuteNonQuery();
                cmd1.Dispose();
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("BatimentUpdateParam5SQL1" + error);
            }
        }

        /// <summary>
        /// Tests one bit of val by shifting 1 left numByte places and ANDing it with val. Example:
        /// val=5 (binary 101) and numByte=2 give mask 4, and 5&amp;4=4, so the result is true. With
        /// numByte=1 the mask is 2, and 5&amp;2=0, so the result is false. C# uses only the low
        /// five bits of an int shift count, so numByte=32 tests bit 0 again and numByte=31 tests
        /// the sign bit.
        /// </summary>
        public bool getBitFromValue(int val, int numByte)
        {
            int t;
            t = 1 << numByte;
            if ((val & t) != 0) return true; else return false;

        }


        /// <summary>
        /// Opens a connection from myConnectionStringRead and passes it to the overload below, so
        /// the Site update and the resource update share that one connection. A failure to open is
        /// logged here, while failures inside the overload are caught there. The finally closes the
        /// connection only when its state is Open, and disposes it whenever it was created.
        /// </summary>
        public void BatimentUpdateSQL(Batiment user)
        {
            SqlConnection myConnection = null;
            try
            {
                // create connection and open it  
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    BatimentUpdateSQL(myConnection, user);
                }

            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("getBatimentCE: error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }

        }

        /// <summary>
        /// Rewrites one existing Site row, identified by user.id, from the Batiment fields, then
        /// passes the same connection and object to ressourcesUpdateAllSQL. Both steps sit in one
        /// try, so the resource step runs only if the Site UPDATE did not throw.
        /// </summary>
        public void BatimentUpdateSQL(SqlConnection myConnection, Batiment user)
        {
            try
            {
                // metArgument and faitArgument run before any SQL text is built, with lastModified
                // set between them, so the Flags and Param values read below are the ones left
                // after these calls.
                user.metArgument();
                user.lastModified = DateTime.Now;
                user.faitArgument();

                string mySQL;
                // Sets name, Description, Flags1, Flags2, Param1 to Param4 and lastModifiedEvent.
                // Param5 and bookingElt are left as they are; Param5 is written by
                // BatimentUpdateParam5SQL1.
                mySQL = "UPDATE Site SET Site.[name]=@name";
                mySQL = mySQL + ",Site.[Description]=@Description";
                // Flags1 and Flags2 go into the text as their ToString output between quotes, so
                // Flags1=12 becomes Site.[Flags1]='12', and the server converts that literal to
                // the column's type.
                mySQL = mySQL + ",Site.[Flags1]='" + user.Flags1.ToString() + "'";
                mySQL = mySQL + ",Site.[Flags2]='" + user.Flags2.ToString() + "'";
                mySQL = mySQL + ",Site.[Param1]=@Param1";
                mySQL = mySQL + ",Site.[Param2]=@Param2";
                mySQL = mySQL + ",Site.[Param3]=@Param3";
                mySQL = mySQL + ",Site.[Param4]=@Param4";

                mySQL = mySQL + ",Site.[lastModifiedEvent]=@maDate";
                // The WHERE clause matches compteur, so a user.id that matches no row updates
                // nothing and reports no error.
                mySQL = mySQL + " WHERE ((Site.compteur)=" + user.id.ToString() + ");";

                // Logs the SQL text, which holds parameter names rather than their values, and
                // then logs Param1 on its own.
                AjouteDebugSQL("BatimentUpdateSQL:" + mySQL);
                AjouteDebugSQL("BatimentUpdateSQL Param1:" + user.Param1);
                // create a new Sqlcommand
                SqlCommand cmd1 = new SqlCommand(mySQL);


                // If a string property is null, the parameter's Value is null rather than DBNull,
                // which SqlClient treats as a parameter with no value supplied. The command then
                // throws and the catch below logs it.
                var x = cmd1.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255);
                x.Value = user.name;

                var y = cmd1.Parameters.Add("@Description", System.Data.SqlDbType.NVarChar, 4000);
                y.Value = user.description;

                var z = cmd1.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000);
                z.Value = user.Param1;
                var a = cmd1.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000);
                a.Value = user.Param2;

                var b = cmd1.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000);
                b.Value = user.Param3;

                var c = cmd1.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000);
                c.Value = user.Param4;


                // lastModifiedEvent gets its own DateTime.Now, read after user.lastModified was
                // set, so the stored time and the object's time can differ slightly.
                var d = cmd1.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime);
                d.Value = DateTime.Now;
                cmd1.Connection = myConnection;


                cmd1.ExecuteNonQuery();


                cmd1.Dispose();
                ressourcesUpdateAllSQL(myConnection, user);
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("BatimentUpdateSQL error:" + error);
            }

        }

        /// <summary>
        /// Inserts a minimal Site row holding only bookingElt, name and Description, on its own
        /// connection from myConnectionString, and returns the new key. retour stays 0 if opening
        /// the connection, the INSERT or the key read throws.
        /// </summary>
        public int BatimentInsertSQL(Batiment bat)
        {
            int retour = 0;
            SqlConnection myConnection = null;
            try
            {
                // create connection and open it  
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();


                    string mySQL;
                    mySQL = "INSERT INTO Site([bookingElt],[name],[Description]) VALUES (";
                    mySQL = mySQL + "'" + bat.bookingElt.ToString() + "',";
                    mySQL = mySQL + "@name,";
                    mySQL = mySQL + "@Description);";


                    // create a new Sqlcommand
                    SqlCommand cmd1 = new SqlCommand(mySQL);


                    var x = cmd1.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255);
                    x.Value = bat.name;

                    var y = cmd1.Parameters.Add("@Description", System.Data.SqlDbType.NVarChar, 4000);
                    y.Value = bat.description;


                    cmd1.Connection = myConnection;

                    cmd1.ExecuteNonQuery();

                    // Reusing cmd1 on the same open connection keeps the key query in the same
                    // session as the INSERT, so @@Identity reports the identity value that INSERT
                    // produced. Convert.ToInt32 turns the returned numeric value into an int.
                    mySQL = "Select @@Identity";
                    cmd1.CommandText = mySQL;
                    retour = Convert.ToInt32(cmd1.ExecuteScalar());

                    cmd1.Dispose();

                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("BatimentUpdateAllCE error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            return retour;
        }



        /// <summary>
        /// Saves every Batiment in b.Batiments on one connection. An id of 0 means a new row: it is
        /// inserted and its key is read back into user.id. Any other id means an UPDATE of that
        /// row. Returns true only when at least one INSERT ran; a list holding only existing
        /// buildings, an empty or null list, or a failure before the first insert gives false. No
        /// transaction wraps the loop, so an exception part-way keeps the rows already written and
        /// skips the rest.
        /// </summary>
        public bool BatimentUpdateAllSQL(TVTBookingElt b)
        {
            SqlConnection myConnection = null;
            bool retour = false;
            try
            {
                // create connection and open it  
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    if (b.Batiments != null)
                    {
                        if (b.Batiments.Count > 0)
                        {
                            for (int i = 0; i < b.Batiments.Count; i++)
                            {
                                Batiment user = b.Batiments[i];
                                user.metArgument();
                                user.lastModified = DateTime.Now;
                                user.faitArgument();
                                if (user.id == 0)
                                {
                                    // Setting bookingElt on the object keeps it in step with the
                                    // value written into the new row below.
                                    user.bookingElt = b.idBElt;
                                    string mySQL3;
                                    // The insert writes all ten columns, including Param5. The
                                    // update branch below skips Param5 and bookingElt but writes
                                    // lastModifiedEvent, which this insert does not.
                                    mySQL3 = "INSERT INTO Site([bookingElt],[name],[Description],[Flags1],[Flags2],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                                    mySQL3 = mySQL3 + "'" + b.idBElt.ToString() + "',";
                                    mySQL3 = mySQL3 + "@name,";
                                    mySQL3 = mySQL3 + "@Description,";
                                    mySQL3 = mySQL3 + "'" + user.Flags1.ToString() + "',";
                                    mySQL3 = mySQL3 + "'" + user.Flags2.ToString() + "',";
                                    mySQL3 = mySQL3 + "@Param1,";
                                    mySQL3 = mySQL3 + "@Param2,";
                                    mySQL3 = mySQL3 + "@Param3,";
                                    mySQL3 = mySQL3 + "@Param4,";
                                    mySQL3 = mySQL3 + "@Param5);";
                                    var cmd3 = new SqlCommand(mySQL3);

                                    var t = cmd3.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255);
                                    t.Value = user.name;

                                    var u = cmd3.Parameters.Add("@Description", System.Data.SqlDbType.NVarChar, 4000);
                                    u.Value = user.description;

                                    var z = cmd3.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000);
                                    z.Value = user.Param1;
                                    var a = cmd3.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000);
                                    a.Value = user.Param2;

                                    var f = cmd3.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000);
                                    f.Value = user.Param3;

                                    var g = cmd3.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000);
                                    g.Value = user.Param4;
                                    var h = cmd3.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000);
                                    h.Value = user.Param5;
                                    cmd3.Connection = myConnection;
                                    cmd3.ExecuteNonQuery();


                                    mySQL3 = "Select @@Identity";
                                    cmd3.CommandText = mySQL3;
                                    // Storing the new key on user means the next call for the same
                                    // object takes the UPDATE branch instead of inserting a second
                                    // row.
                                    user.id = Convert.ToInt32(cmd3.ExecuteScalar());

                                    cmd3.Dispose();
                                    retour = true;


                                }
                                else
                                {
                                    // Uses the same column set as BatimentUpdateSQL, but no
                                    // ressourcesUpdateAllSQL call follows here.
                                    string mySQL3;
                                    mySQL3 = "UPDATE Site SET Site.[name]=@name";
                                    mySQL3 = mySQL3 + ",Site.[Description]=@Description";
                                    mySQL3 = mySQL3 + ",Site.[Flags1]='" + user.Flags1.ToString() + "'";
                                    mySQL3 = mySQL3 + ",Site.[Flags2]='" + user.Flags2.ToString() + "'";
                                    mySQL3 = mySQL3 + ",Site.[Param1]=@Param1";
                                    mySQL3 = mySQL3 + ",Site.[Param2]=@Param2";
                                    mySQL3 = mySQL3 + ",Site.[Param3]=@Param3";
                                    mySQL3 = mySQL3 + ",Site.[Param4]=@Param4";
                                    mySQL3 = mySQL3 + ",Site.[lastModifiedEvent]=@maDate";
                                    mySQL3 = mySQL3 + " WHERE ((Site.compteur)=" + user.id.ToString() + ");";
                                    AjouteDebugSQL("BatimentUpdateAllCE:" + mySQL3);
                                    var cmd3 = new SqlCommand(mySQL3);

                                    var t = cmd3.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255);
                                    t.Value = user.name;

                                    var u = cmd3.Parameters.Add("@Description", System.Data.SqlDbType.NVarChar, 4000);
                                    u.Value = user.description;

                                    var z = cmd3.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000);
                                    z.Value = user.Param1;
                                    var a = cmd3.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000);
                                    a.Value = user.Param2;

                                    var f = cmd3.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000);
                                    f.Value = user.Param3;

                                    var g = cmd3.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000);
                                    g.Value = user.Param4;

                                    var h = cmd3.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime);
                                    h.Value = DateTime.Now;

                                    cmd3.Connection = myConnection;
                                    cmd3.ExecuteNonQuery();

                                    cmd3.Dispose();
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("BatimentUpdateAllCE error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            return retour;
        }

        /// <summary>
        /// Deletes a building and its dependents on one connection opened from
        /// myConnectionStringRead. The connection overload first removes dependents and then the
        /// Site row; ressourcesDeleteAllSQL is then called with the same id and the value 2. If one
        /// of the overload's dependent deletes throws, the exception lands in the catch here and
        /// ressourcesDeleteAllSQL is skipped.
        /// </summary>
        public void BatimentDeleteSQL(int id)
        {


            SqlConnection myConnection = null;
            try
            {
                // create connection and open it  
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    BatimentDeleteSQL(myConnection, id);


                    ressourcesDeleteAllSQL(myConnection, id, 2);



                }

            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("getBatimentCE: error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }

        }

        /// <summary>
        /// The four DeleteAll calls run before the Site DELETE and outside this method's try, so an
        /// exception in any of them goes to the caller and the Site row stays. Only a failure of
        /// the Site DELETE itself is caught here; it is stored in error but not passed to
        /// AjouteDebugSQL.
        /// </summary>
        public void BatimentDeleteSQL(SqlConnection myConnection, int id)
        {


            RoomDeleteAllSQL(myConnection, id);

            FloorDeleteAllSQL(myConnection, id);
            capteurDeleteAllSQL(myConnection, id);
            IPX800DeleteAllSQL(myConnection, id);
            try
            {
                string mySQL;
                // An id that matches no row deletes nothing and raises no error.
                mySQL = "DELETE FROM Site WHERE (((Site.compteur)=" + id.ToString() + "));";

                // create a new Sqlcommand
                SqlCommand cmd1 = new SqlCommand(mySQL);
                cmd1.Connection = myConnection;
                cmd1.ExecuteNonQuery();
                cmd1.Dispose();
            }
            catch (Exception e)
            {
                error = e.Message;

            }


        }


        /// <summary>
        /// Inserts one Batiment as a new Site row under bookingElt id, stores the returned key in
        /// user.id, then calls RoomAddAllSQL with the same connection and object. RoomAddAllSQL
        /// therefore receives user already carrying its new id. If the INSERT or the key read
        /// throws, RoomAddAllSQL is not reached. Any previous user.id is overwritten, so calling
        /// this twice on one object produces two rows.
        /// </summary>
        public void BatimentAddSQL(SqlConnection myConnection, Batiment user, int id)
        {
            try
            {

                user.metArgument();
                user.lastModified = DateTime.Now;
                user.faitArgument();
                // bookingElt is set on the object before the text is built, so the object and the
                // row carry the same id.
                user.bookingElt = id;
                string mySQL;
                mySQL = "INSERT INTO Site([bookingElt],[name],[Description],[Flags1],[Flags2],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                mySQL = mySQL + "'" + user.bookingElt.ToString() + "',";
                mySQL = mySQL + "@name,";
                mySQL = mySQL + "@Description,";
                mySQL = mySQL + "'" + user.Flags1.ToString() + "',";
                mySQL = mySQL + "'" + user.Flags2.ToString() + "',";
                mySQL = mySQL + "@Param1,";
                mySQL = mySQL + "@Param2,";
                mySQL = mySQL + "@Param3,";
                mySQL = mySQL + "@Param4,";
                mySQL = mySQL + "@Param5);";

                // create a new Sqlcommand
                SqlCommand cmd1 = new SqlCommand(mySQL);


                var x = cmd1.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255);
                x.Value = user.name;

                var y = cmd1.Parameters.Add("@Description", System.Data.SqlDbType.NVarChar, 4000);
                y.Value = user.description;

                var z = cmd1.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000);
                z.Value = user.Param1;
                var a = cmd1.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000);
                a.Value = user.Param2;

                var b = cmd1.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000);
                b.Value = user.Param3;

                var c = cmd1.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000);
                c.Value = user.Param4;

                var d = cmd1.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000);
                d.Value = user.Param5;
                cmd1.Connection = myConnection;
                cmd1.ExecuteNonQuery();


                mySQL = "Select @@Identity";
                cmd1.CommandText = mySQL;
                user.id = Convert.ToInt32(cmd1.ExecuteScalar());

                cmd1.Dispose();

                RoomAddAllSQL(myConnection, user);

            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("BatimentAddSQL: error:" + error);
            }

        }



        /// <summary>
        /// Inserts every building of b as a new row whatever its current id, and adds its rooms
        /// through RoomAddAllSQL right after its own insert. A null b.Batiments throws on Count and
        /// is only logged. The single try sits outside the loop, so the first failure ends it, and
        /// buildings already inserted, with their rooms, stay in the database.
        /// </summary>
        public void BatimentAddAllSQL(SqlConnection myConnection, TVTBookingElt b)
        {
            try
            {
                for (int i = 0; i < b.Batiments.Count; i++)
                {
                    Batiment user = b.Batiments[i];
                    user.metArgument();
                    user.lastModified = DateTime.Now;
                    user.faitArgument();
                    user.bookingElt = b.idBElt;
                    // modifs is cleared before the insert runs, so it is false even if that insert
                    // then fails.
                    user.modifs = false;
                    string mySQL;
                    mySQL = "INSERT INTO Site([bookingElt],[name],[Description],[Flags1],[Flags2],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                    mySQL = mySQL + "'" + user.bookingElt.ToString() + "',";
                    mySQL = mySQL + "@name,";
                    mySQL = mySQL + "@Description,";
                    mySQL = mySQL + "'" + user.Flags1.ToString() + "',";
                    mySQL = mySQL + "'" + user.Flags2.ToString() + "',";
                    mySQL = mySQL + "@Param1,";
                    mySQL = mySQL + "@Param2,";
                    mySQL = mySQL + "@Param3,";
                    mySQL = mySQL + "@Param4,";
                    mySQL = mySQL + "@Param5);";

                    // create a new Sqlcommand
                    SqlCommand cmd1 = new SqlCommand(mySQL);


                    var t = cmd1.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255);
                    t.Value = user.name;

                    var u = cmd1.Parameters.Add("@Description", System.Data.SqlDbType.NVarChar, 4000);
                    u.Value = user.description;

                    var z = cmd1.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000);
                    z.Value = user.Param1;
                    var a = cmd1.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000);
                    a.Value = user.Param2;

                    var f = cmd1.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000);
                    f.Value = user.Param3;

                    var g = cmd1.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000);
                    g.Value = user.Param4;

                    var h = cmd1.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000);
                    h.Value = user.Param5;

                    cmd1.Connection = myConnection;
                    cmd1.ExecuteNonQuery();


                    mySQL = "Select @@Identity";
                    cmd1.CommandText = mySQL;
                    user.id = Convert.ToInt32(cmd1.ExecuteScalar());

                    cmd1.Dispose();

                    // b.Batiments[i] is the same object as user, so RoomAddAllSQL sees the id just
                    // assigned to it.
                    RoomAddAllSQL(myConnection, b.Batiments[i]);




                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("BatimentAddAllSQL: error:" + error);
            }

        }


        /// <summary>
        /// Reads bookingElt rows into TVTBookingElt objects, ordered by filename. An id of 0
        /// selects every row whose company_ID matches; any other id selects the single row with
        /// that compteur and ignores company_ID. For example, (7, 0) returns every booking element
        /// of company 7, while (7, 42) returns only row 42 whatever its company. The list is
        /// returned even on error, holding the rows read before the failure, or nothing.
        /// </summary>
        public List<TVTBookingElt> getTVTRoomBookingEltsSQL(int company_ID, int id)
        {
            List<TVTBookingElt> l;
            l = new List<TVTBookingElt>();
            SqlConnection myConnection = null;
            try
            {

                // create connection and open it  
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();


                    string mySQL;
                    if (id == 0)
                    {
                        mySQL = "SELECT * FROM bookingElt WHERE ((bookingElt.company_ID)=" + company_ID.ToString() + ") ORDER BY bookingElt.filename;";
                    }
                    else
                    {
                        mySQL = "SELECT * FROM bookingElt WHERE ((bookingElt.compteur)=" + id.ToString() + ") ORDER BY bookingElt.filename;";
                    }

                    // create a new Sqlcommand
                    SqlCommand cmd1 = new SqlCommand(mySQL);
                    cmd1.Connection = myConnection;
                    var myReader = cmd1.ExecuteReader();

                    while (myReader.Read())
                    {
                        var item = new TVTBookingElt();
                        // GetInt32 and GetString do not convert between types and throw on a
                        // mismatch, so each column's SQL type must match the property type read at
                        // that position.
                        if (!myReader.IsDBNull(0))
                        {
                            item.idBElt = myReader.GetInt32(0);
                        }
                        if (!myReader.IsDBNull(1))
                        {
                            item.company_ID = myReader.GetInt32(1);
                        }
                        if (!myReader.IsDBNull(2))
                        {
                            item.filename = myReader.GetString(2);
                        }
                        if (!myReader.IsDBNull(3))
                        {
                            item.mode = myReader.GetInt32(3);
                        }
                        if (!myReader.IsDBNull(4))
                        {
                            item.mode1 = myReader.GetInt32(4);
                        }
                        if (!myReader.IsDBNull(5))
                        {
                            item.Description = myReader.GetString(5);
                        }
                        if (!myReader.IsDBNull(6))
                        {
                            item.nbreJours = myReader.GetInt32(6);
                        }
                        if (!myReader.IsDBNull(7))
                        {
                            item.nbreJours1 = myReader.GetInt32(7);
                        }
                        if (!myReader.IsDBNull(8))
                        {
                            item.url = myReader.GetString(8);

                        }
                        if (!myReader.IsDBNull(9))
                        {
                            item.user = myReader.GetString(9);
                        }

                        if (!myReader.IsDBNull(10))
                        {
                            item.password = myReader.GetString(10);
                        }

                        if (!myReader.IsDBNull(11))
                        {
                            item.logoID = myReader.GetInt32(11);
                        }
                        if (!myReader.IsDBNull(12))
                        {
                            item.logo = myReader.GetString(12);
                        }

                        if (!myReader.IsDBNull(13))
                        {
                            item.calendarNum = myReader.GetInt32(13);
                        }



                        if (!myReader.IsDBNull(14))
                        {
                            item.TVTKeyID = myReader.GetString(14);
                        }

                        if (!myReader.IsDBNull(15))
                        {
                            item.TVTKeyRoomListG = myReader.GetString(15);
                        }

                        if (!myReader.IsDBNull(16))
                        {
                            item.Flags1 = myReader.GetInt32(16);
                        }

                        if (!myReader.IsDBNull(17))
                        {
                            item.Flags2 = myReader.GetInt32(17);
                        }

                        if (!myReader.IsDBNull(18))
                        {
                            item.Param1 = myReader.GetString(18);
                        }

                        if (!myReader.IsDBNull(19))
                        {
                            item.Param2 = myReader.GetString(19);
                        }

                        if (!myReader.IsDBNull(20))
                        {
                            item.Param3 = myReader.GetString(20);
                        }

                        if (!myReader.IsDBNull(21))
                        {
                            item.Param4 = myReader.GetString(21);
                        }

                        if (!myReader.IsDBNull(22))
                        {
                            item.Param5 = myReader.GetString(22);
                        }

                        if (!myReader.IsDBNull(23))
                        {
                            item.Param6 = myReader.GetString(23);
                        }


                        l.Add(item);

                    }

                    myReader.Close();
                    myReader.Dispose();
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
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            return l;
        }

        /// <summary>
        /// Deletes a booking element and then every Site row that belongs to it, on one connection
        /// opened from myConnectionString. The bookingElt row goes first. Site ids are then
        /// collected from column 0 of the Site rows whose bookingElt matches, and each is removed
        /// through BatimentDeleteSQL(connection, id), which also removes its dependents. Exceptions
        /// are caught and logged, and a failure in one building's deletes stops the loop there.
        /// </summary>
        public void TVTBookingDeleteSQL(int bookingElt)
        {

            SqlConnection myConnection = null;
            try
            {
                // create connection and open it  
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string mySQL;
                    mySQL = "DELETE FROM bookingElt WHERE (((bookingElt.Compteur)=" + bookingElt.ToString() + "));";

                    // create a new Sqlcommand
                    SqlCommand cmd1 = new SqlCommand(mySQL);
                    cmd1.Connection = myConnection;
                    cmd1.ExecuteNonQuery();
                    cmd1.Dispose();


                    // Ids are gathered into a list and the reader is closed before any delete
                    // runs, because SqlClient does not let another command execute on a connection
                    // while a DataReader is open on it, unless multiple active result sets are
                    // enabled.
                    List<int> mesBatID = new List<int>();

                    mySQL = "SELECT * FROM Site WHERE ((Site.bookingElt)=" + bookingElt.ToString() + ");";

                    SqlCommand cmd = new SqlCommand(mySQL);
                    cmd.Connection = myConnection;
                    var myReader = cmd.ExecuteReader();

                    while (myReader.Read())
                    {
                        int i = 0;
                        // i stays 0 when the first column is NULL, and 0 is dropped, so no
                        // building delete is attempted for it.
                        if (!myReader.IsDBNull(0))
                        {
                            i = myReader.GetInt32(0);
                        }
                        if (i != 0)
                        {
                            mesBatID.Add(i);
                        }
                    }
                    myReader.Close();
                    myReader.Dispose();
                    if (mesBatID.Count > 0)
                    {

                        for (int i = 0; i < mesBatID.Count; i++)
                        {
                            // Unlike BatimentDeleteSQL(int id), this connection overload does not
                            // go on to call ressourcesDeleteAllSQL.
                            BatimentDeleteSQL(myConnection, mesBatID[i]);

                        }
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("TVTBookingUpdateSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }
       
    }
}
