/*
 * Reads and writes buildings (rows of the Site table) and booking elements (rows of the bookingElt
 * table) in SQL Server through ADO.NET. Methods that take only data open their own connection and
 * close it in a finally block. Overloads that take a SqlConnection expect it to be open already,
 * and the entry points chain them. Each insert reads the new key with Select @@Identity on the
 * same command and stores it back in the object, so child rows written afterwards can point to it.
 * TELREVEXBookingUpdateSQL is the main save path. It walks booking, then buildings, then rooms,
 * floors, capteurs and IPX800s, and chooses per object: an id of 0 means insert, a set modifs flag
 * means update, and the deleted-id lists mean delete. Failures are not thrown. They are caught,
 * the message goes into the shared error field, and most methods also pass it to AjouteDebugSQL.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Collections.Generic;



using Newtonsoft.Json;


namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {

        /// <summary>
        /// Inserts only bookingElt, name and Description into Site, leaving the Flags and Param
        /// columns out of the INSERT, and returns the new key. It does not write that key into
        /// bat.id, so the caller has to store the returned value itself.
        /// </summary>
        public int BatimentInsertSQL(Batiment bat)
        {
            // ret stays 0 when opening the connection, inserting or reading the key fails, so a
            // return of 0 means no usable key; the message is then in error.
            int ret = 0;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string requete = "INSERT INTO Site([bookingElt],[name],[Description]) VALUES (@bookingElt,@name,@Description);";
                    SqlCommand myCommand = new SqlCommand(requete);
                    myCommand.Parameters.Add("@bookingElt", SqlDbType.Int).Value = bat.bookingElt;
                    // A null string is replaced by "", so the column gets an empty string rather
                    // than NULL. Size 255 caps the name, and size -1 maps Description to
                    // nvarchar(max).
                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = bat.name != null ? bat.name : "";
                    myCommand.Parameters.Add("@Description", SqlDbType.NVarChar, -1).Value = bat.description != null ? bat.description : "";


                    // The connection is attached after the parameters but must be set before
                    // ExecuteNonQuery runs.
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    // récupère le compteur
                    requete = "Select @@Identity";
                    // The same command and connection are reused because @@Identity is tied to the
                    // session. Run on another connection, it would not return this insert's key.
                    // The INSERT parameters stay on the command, but the new text does not refer
                    // to them.
                    myCommand.CommandText = requete;
                    // @@Identity comes back as a numeric value, and Convert.ToInt32 turns it into
                    // the int key; for example, a returned 57 becomes ret = 57.
                    ret = Convert.ToInt32(myCommand.ExecuteScalar());


                    // This Dispose is skipped when an earlier line throws; the finally block only
                    // cleans up the connection.
                    myCommand.Dispose();

                }
            }
            catch (Exception e)
            {
                // error is instance state shared by every method here and holds the latest failure
                // from any of them. No method in this file resets it on success, so it may still
                // hold an older message.
                error = e.Message;
                AjouteDebugSQL("BatimentUpdateAllCE error:" + error);
            }
            finally
            {
                // Close runs only when the connection is open, and Dispose always runs, so a
                // connection whose Open failed is still released. Every connection-owning method
                // here uses the same pattern.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();

                    myConnection.Dispose();
                    myConnection = null;
                }
            }

            return ret;
        }

        /// <summary>
        /// Saves every building of b over one connection. A building with id 0 is inserted under
        /// b.idBElt and gets its new key in bat.id; any other building is updated by compteur.
        /// Returns true only when at least one insert completed. For example, ids 0, 5, 0 give two
        /// inserts and one update and return true, while ids 5 and 8 give two updates and return
        /// false.
        /// </summary>
        public bool BatimentUpdateAllSQL(TELREVEXBookingElt b)
        {
            SqlConnection myConnection = null;

            // modifOn is set only after an insert has finished. If a later building throws, the
            // loop stops and the value reflects only the inserts made before it.
            bool modifOn = false;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();


                    // A null or empty list sends no statement, and the method returns false.
                    if (b.Batiments != null && b.Batiments.Count > 0)
                    {
                        for (int i = 0; i < b.Batiments.Count; i++)
                        {
                            Batiment bat = b.Batiments[i];
                            // Each building runs metArgument, then gets the lastModified stamp,
                            // then runs faitArgument, before any parameter is read. BatimentAddSQL
                            // and BatimentAddAllSQL use the same sequence.
                            bat.metArgument();
                            bat.lastModified = DateTime.Now;
                            bat.faitArgument();

                            // si pas de compteur => elt à insérer
                            if (bat.id == 0)
                            {
                                // The owner key is also written into the object, so bat.bookingElt
                                // matches the row just inserted.
                                bat.bookingElt = b.idBElt;
                                // Param5 is inserted here too, as BatimentAddSQL and
                                // BatimentAddAllSQL do.
                                string requete = "INSERT INTO Site([bookingElt],[name],[Description],[Flags1],[Flags2],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (@bookingElt,@name,@Description,@Flags1,@Flags2,@Param1,@Param2,@Param3,@Param4,@Param5);";
                                SqlCommand myCommand = new SqlCommand(requete);
                                myCommand.Parameters.Add("@bookingElt", SqlDbType.Int).Value = b.idBElt;
                                myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = bat.name != null ? bat.name : "";
                                myCommand.Parameters.Add("@Description", SqlDbType.NVarChar, -1).Value = bat.description != null ? bat.description : "";
                                myCommand.Parameters.Add("@Flags1", SqlDbType.Int).Value = bat.Flags1;
                                myCommand.Parameters.Add("@Flags2", SqlDbType.Int).Value = bat.Flags2;
                                myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = bat.Param1 != null ? bat.Param1 : "";
                                myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = bat.Param2 != null ? bat.Param2 : "";
                                myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = bat.Param3 != null ? bat.Param3 : "";
                                myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = bat.Param4 != null ? bat.Param4 : "";
                                myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = bat.Param5 != null ? bat.Param5 : "";


                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();

                                // récupère le compteur
                                requete = "Select @@Identity";
                                myCommand.CommandText = requete;
                                // bat.id is now nonzero, so a later call with the same building
                                // takes the UPDATE branch instead of inserting it again.
                                bat.id = Convert.ToInt32(myCommand.ExecuteScalar());


                                myCommand.Dispose();
                                modifOn = true;
                            }
                            // sinon elt à modifier
                            else
                            {
                                string requete = "UPDATE Site SET Site.[name]=@name,Site.[Description]=@Description,Site.[Flags1]=@Flags1,Site.[Flags2]=@Flags2,Site.[Param1]=@Param1,Site.[Param2]=@Param2,Site.[Param3]=@Param3,Site.[Param4]=@Param4,Site.[lastModifiedEvent]=@maDate WHERE ((Site.compteur)=@compteur);";

                                // Only the SQL text with its placeholders is logged, once per
                                // updated building, not the parameter values.
                                AjouteDebugSQL("BatimentUpdateAllCE:" + requete);
                                SqlCommand myCommand = new SqlCommand(requete);
                                myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = bat.name != null ? bat.name : "";
                                myCommand.Parameters.Add("@Description", SqlDbType.NVarChar, -1).Value = bat.description != null ? bat.description : "";
                                myCommand.Parameters.Add("@Flags1", SqlDbType.Int).Value = bat.Flags1;
                                myCommand.Parameters.Add("@Flags2", SqlDbType.Int).Value = bat.Flags2;
                                myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = bat.Param1 != null ? bat.Param1 : "";
                                myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = bat.Param2 != null ? bat.Param2 : "";
                                myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = bat.Param3 != null ? bat.Param3 : "";
                                myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = bat.Param4 != null ? bat.Param4 : "";
                                myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;
                                myCommand.Parameters.Add("@compteur", SqlDbType.Int).Value = bat.id;

                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();

                                myCommand.Dispose();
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
                        myConnection.Close();

                    myConnection.Dispose();
                    myConnection = null;
                }
            }

            return modifOn;

        }





        /// <summary>
        /// Deletes one building and its dependants over its own connection, which is built from
        /// myConnectionStringRead. The connection-level overload removes the building's children
        /// and its Site row. ressourcesDeleteAllSQL then runs with the same id and the value 2.
        /// </summary>
        public void BatimentDeleteSQL(int id)
        {

            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // The overload catches its own DELETE failure and returns normally, so
                    // ressourcesDeleteAllSQL still runs afterwards. An exception thrown by one of
                    // the overload's child deletes skips it and lands in the catch below.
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
                        myConnection.Close();

                    myConnection.Dispose();
                    myConnection = null;
                }
            }
        }

        // supprimer un batiment dans un TELREVEXBooking
        public void BatimentDeleteSQL(SqlConnection myConnection, int id)
        {

            // Children are removed before the Site row, each call using the building key. These
            // four calls sit outside the try, so any exception they throw goes to the caller and
            // the Site row is then left in place.
            RoomDeleteAllSQL(myConnection, id);
            FloorDeleteAllSQL(myConnection, id);
            capteurDeleteAllSQL(myConnection, id);
            IPX800DeleteAllSQL(myConnection, id);


            try
            {

                // Delete a batiment from the Compteur = id
                String requete = "DELETE FROM Site WHERE (((Site.compteur)=@id));";
                SqlCommand myCommand = new SqlCommand(requete);
                myCommand.Connection = myConnection;
                myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                myCommand.ExecuteNonQuery();

                myCommand.Dispose();
            }
            catch (Exception e)
            {
                // The failure is stored only in error, not written to the debug log, and the
                // method returns normally. Callers such as TELREVEXBookingDeleteSQL then go on to
                // the next building.
                error = e.Message;
            }

        }


        // ajoute un batiment dans une base
        // récupère la valeur du compte dans user
        public void BatimentAddSQL(SqlConnection myConnection, Batiment user, int id)
        {
            // Inserts the building under booking id on an already open connection, writes the new
            // key into user.id, and then runs RoomAddAllSQL with that building so its rooms can
            // use a nonzero parent key. modifs is not touched here; TELREVEXBookingUpdateSQL
            // clears it after the call.
            try
            {
                user.metArgument();
                user.lastModified = DateTime.Now;
                user.faitArgument();

                // Any bookingElt already on the object is overwritten with id before the
                // parameters are read.
                user.bookingElt = id;
                string requete = "INSERT INTO Site([bookingElt],[name],[Description],[Flags1],[Flags2],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (@bookingElt,@name,@Description,@Flags1,@Flags2,@Param1,@Param2,@Param3,@Param4,@Param5);";
                SqlCommand myCommand = new SqlCommand(requete);
                myCommand.Parameters.Add("@bookingElt", SqlDbType.Int).Value = user.bookingElt;
                myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name != null ? user.name : "";
                myCommand.Parameters.Add("@Description", SqlDbType.NVarChar, -1).Value = user.description != null ? user.description : "";
                myCommand.Parameters.Add("@Flags1", SqlDbType.Int).Value = user.Flags1;
                myCommand.Parameters.Add("@Flags2", SqlDbType.Int).Value = user.Flags2;
                myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 != null ? user.Param1 : "";
                myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 != null ? user.Param2 : "";
                myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 != null ? user.Param3 : "";
                myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 != null ? user.Param4 : "";
                myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = user.Param5 != null ? user.Param5 : "";

                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();

                // récupère le compteur
                requete = "Select @@Identity";
                myCommand.CommandText = requete;


                // The key must be stored before RoomAddAllSQL runs. When the INSERT or this read
                // throws, user.id keeps its previous value and no rooms are added.
                user.id = Convert.ToInt32(myCommand.ExecuteScalar());

                myCommand.Dispose();

                // ajoute les rooms du batiment
                RoomAddAllSQL(myConnection, user);




            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("BatimentAddSQL: error:" + error);
            }

        }

        // ajoute tous les batiments d'un booking
        public void BatimentAddAllSQL(SqlConnection myConnection, TELREVEXBookingElt b)
        {
            // Inserts every building of b as a new row whatever its current id, so a key set
            // earlier is replaced with a new one. b.Batiments is read without a null check;
            // TELREVEXBookingUpdateSQL checks it before calling. The first failure ends the loop:
            // earlier buildings keep their rows and keys, and later ones are not written.
            try
            {
                for (int i = 0; i < b.Batiments.Count; i++)
                {
                    Batiment bat = b.Batiments[i];
                    bat.metArgument();
                    bat.lastModified = DateTime.Now;
                    bat.faitArgument();
                    // Every building is tied to b.idBElt, so that key must be set before the call,
                    // otherwise the rows are inserted under booking 0.
                    bat.bookingElt = b.idBElt;
                    // modifs is cleared before the INSERT runs, so a building whose insert then
                    // fails still looks unmodified.
                    bat.modifs = false;



                    string requete = "INSERT INTO Site([bookingElt],[name],[Description],[Flags1],[Flags2],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (@bookingElt,@name,@Description,@Flags1,@Flags2,@Param1,@Param2,@Param3,@Param4,@Param5);";
                    SqlCommand myCommand = new SqlCommand(requete);
                    myCommand.Parameters.Add("@bookingElt", SqlDbType.Int).Value = bat.bookingElt;
                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = bat.name != null ? bat.name : "";
                    myCommand.Parameters.Add("@Description", SqlDbType.NVarChar, -1).Value = bat.description != null ? bat.description : "";
                    myCommand.Parameters.Add("@Flags1", SqlDbType.Int).Value = bat.Flags1;
                    myCommand.Parameters.Add("@Flags2", SqlDbType.Int).Value = bat.Flags2;
                    myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = bat.Param1 != null ? bat.Param1 : "";
                    myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = bat.Param2 != null ? bat.Param2 : "";
                    myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = bat.Param3 != null ? bat.Param3 : "";
                    myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = bat.Param4 != null ? bat.Param4 : "";
                    myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = bat.Param5 != null ? bat.Param5 : "";

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    // récupère le compteur
                    requete = "Select @@Identity";
                    myCommand.CommandText = requete;
                    bat.id = Convert.ToInt32(myCommand.ExecuteScalar());

                    myCommand.Dispose();

                    // ajoute les rooms du batiment
                    RoomAddAllSQL(myConnection, b.Batiments[i]);
                }



            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("BatimentAddAllSQL: error:" + error);
            }

        }



        // retoune les bookingElt définis dans la base. Liste vide si pas d'autre BookingELt
        public List<TELREVEXBookingElt> getTELREVEXRoomBookingEltsSQL(int company_ID, int id)
        {
            // The list is created before the try, so the caller never gets null. On failure it
            // gets the rows read up to that point, possibly none.
            List<TELREVEXBookingElt> ret = new List<TELREVEXBookingElt>();

            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Create the Command and Parameter objects.
                    String requete;
                    // id chooses the filter. With 0, every row of company_ID is returned, ordered
                    // by filename. With any other value, only the row whose compteur equals id is
                    // returned and company_ID is ignored. For example, (7, 0) lists company 7,
                    // while (7, 42) returns row 42 whatever its company.
                    if (id == 0)
                    {
                        requete = "SELECT * FROM bookingElt WHERE ((bookingElt.company_ID)=@company_ID) ORDER BY bookingElt.filename;";
                    }
                    else
                    {
                        requete = "SELECT * FROM bookingElt WHERE ((bookingElt.compteur)=@id) ORDER BY bookingElt.filename;";

                    }

                    SqlCommand myCommand = new SqlCommand(requete);
                    myCommand.Connection = myConnection;
                    // The parameter added here must match the query text chosen above, so the two
                    // id tests have to stay in step.
                    if (id == 0)
                        myCommand.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                    else
                        myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;


                    SqlDataReader myData = myCommand.ExecuteReader();

                    while (myData.Read())
                    {
                        TELREVEXBookingElt item = new TELREVEXBookingElt();

                        // Columns are read by position from SELECT *, so the table must keep this
                        // order, from the key at 0 to Param6 at 23; inserting or reordering a
                        // column shifts every later read. A NULL column leaves the field at its
                        // default. A type that does not match makes GetInt32 or GetString throw,
                        // which ends the read with a partial list.
                        if (!myData.IsDBNull(0)) item.idBElt = myData.GetInt32(0);
                        if (!myData.IsDBNull(1)) item.company_ID = myData.GetInt32(1);
                        if (!myData.IsDBNull(2)) item.filename = myData.GetString(2);
                        if (!myData.IsDBNull(3)) item.mode = myData.GetInt32(3);
                        if (!myData.IsDBNull(4)) item.mode1 = myData.GetInt32(4);
                        if (!myData.IsDBNull(5)) item.Description = myData.GetString(5);
                        if (!myData.IsDBNull(6)) item.nbreJours = myData.GetInt32(6);
                        if (!myData.IsDBNull(7)) item.nbreJours1 = myData.GetInt32(7);

                        if (!myData.IsDBNull(8)) item.url = myData.GetString(8);
                        if (!myData.IsDBNull(9)) item.user = myData.GetString(9);
                        if (!myData.IsDBNull(10)) item.password = myData.GetString(10);
                        if (!myData.IsDBNull(11)) item.logoID = myData.GetInt32(11);
                        if (!myData.IsDBNull(12)) item.logo = myData.GetString(12);
                        if (!myData.IsDBNull(13)) item.calendarNum = myData.GetInt32(13);
                        if (!myData.IsDBNull(14)) item.TELREVEXKeyID = myData.GetString(14);
                        if (!myData.IsDBNull(15)) item.TELREVEXKeyRoomListG = myData.GetString(15);
                        if (!myData.IsDBNull(16)) item.Flags1 = myData.GetInt32(16);
                        if (!myData.IsDBNull(17)) item.Flags2 = myData.GetInt32(17);
                        if (!myData.IsDBNull(18)) item.Param1 = myData.GetString(18);
                        if (!myData.IsDBNull(19)) item.Param2 = myData.GetString(19);
                        if (!myData.IsDBNull(20)) item.Param3 = myData.GetString(20);
                        if (!myData.IsDBNull(21)) item.Param4 = myData.GetString(21);
                        if (!myData.IsDBNull(22)) item.Param5 = myData.GetString(22);
                        if (!myData.IsDBNull(23)) item.Param6 = myData.GetString(23);

                        // Add the item to the list.
                        ret.Add(item);
                    }

                    // The reader is closed before the command is disposed. When an exception
                    // occurs, these three lines are skipped.
                    myData.Close();
                    myData.Dispose();
                    myCommand.Dispose();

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
                        myConnection.Close();

                    myConnection.Dispose();
                    myConnection = null;
                }
            }




            return ret;
        }

        // efface le TELREVEXBookingElt correspondant à idBElt dans la base
        public void TELREVEXBookingDeleteSQL(int bookingElt)
        {
            // Deletes the booking row, collects the keys of the Site rows that point to it, and
            // removes each of those buildings with its dependants through the connection-level
            // BatimentDeleteSQL. Unlike the int overload of BatimentDeleteSQL, it does not call
            // ressourcesDeleteAllSQL.
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Supprime le TELREVEXBookingElt
                    String requete = "DELETE FROM bookingElt WHERE (((bookingElt.Compteur)=@bookingElt));";
                    SqlCommand myCommand = new SqlCommand(requete);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@bookingElt", SqlDbType.Int).Value = bookingElt;
                    myCommand.ExecuteNonQuery();

                    myCommand.Dispose();

                    // cherche l'identifiant des batiments concernés

                    List<int> myArray = new List<int>();

                    requete = "SELECT * FROM Site WHERE ((Site.bookingElt)=@bookingElt);";
                    myCommand = new SqlCommand(requete);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@bookingElt", SqlDbType.Int).Value = bookingElt;


                    SqlDataReader myData = myCommand.ExecuteReader();

                    while (myData.Read())
                    {
                        int ret = 0;

                        // The first column of each Site row is taken as the building key, and NULL
                        // or 0 is skipped. For example, rows holding 12, NULL and 15 give the list
                        // [12, 15], and buildings 12 and 15 are deleted.
                        if (!myData.IsDBNull(0)) ret = myData.GetInt32(0);
                        if (ret != 0)
                            myArray.Add(ret);
                    }

                    myData.Close();
                    myData.Dispose();
                    myCommand.Dispose();

                    // efface les batiments

                    if (myArray.Count > 0)
                    {
                        for (int i = 0; i < myArray.Count; i++)
                        {

                            // An exception from a child delete inside the overload is not caught
                            // there. It ends this loop, and the catch below logs it, leaving later
                            // buildings in place.
                            BatimentDeleteSQL(myConnection, myArray[i]);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("TELREVEXBookingUpdateSQL: error:" + error);
            }

            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();

                    myConnection.Dispose();
                    myConnection = null;
                }
            }
        }


        // met ou rajoute le booking elt dont le nom est user.filename.
        // met à jour le compteur si compteur = 0
        public void TELREVEXBookingUpdateSQL(TELREVEXBookingElt user, int company_ID)
        {
            // Saves a booking and its whole tree over one connection. A booking with idBElt 0 is
            // inserted, and then all its buildings are inserted. Otherwise the booking row is
            // updated when modifs is set, each building is inserted or updated along with its
            // children, and the buildings listed in deleteBatiments are removed. No transaction is
            // opened, so the first exception stops the save and keeps the writes made before it.
            SqlConnection myConnection = null;

            AjouteDebugSQL("TELREVEXBookingUpdateSQL: " + user.filename);
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // ajoute le TELREVEXBookingElt
                    if (user.idBElt == 0)
                    {
                        // TELREVEXBookingEltAddSQL is expected to set user.idBElt, because
                        // BatimentAddAllSQL copies it into every building.
                        TELREVEXBookingEltAddSQL(myConnection, user, company_ID);
                        // The flag is cleared after the insert call whatever its result, because
                        // TELREVEXBookingEltAddSQL does not report failure to this method.
                        user.modifs = false;

                        // ajoute les batiments
                        if (user.idBElt != 0 && user.Batiments != null && user.Batiments.Count > 0)
                        {
                            BatimentAddAllSQL(myConnection, user);
                        }

                    }
                    // met à jour le TELREVEXBookingElt
                    else
                    {
                        if (user.modifs)
                        {
                            // The flag is cleared before the write, and the update sets it again
                            // when it fails, so the next save retries it.
                            user.modifs = false;
                            TELREVEXBookingEltUpdateSQL(myConnection, user);
                        }
                        // Modifie les batiments
                        if (user.Batiments != null && user.Batiments.Count > 0)
                        {
                            for (int i = 0; i < user.Batiments.Count; i++)
                            {
                                Batiment bat = user.Batiments[i];

                                // Every building is logged on every save, including unchanged
                                // ones, with its id, name, modifs and Param1.
                                AjouteDebugSQL("TELREVEXBookingUpdateSQL bat: id=" + bat.id + " name=" + bat.name + " modifs=" + bat.modifs + " param1=" + bat.Param1);
                                // si id=0 => ajoute bat
                                if (bat.id == 0)
                                {
                                    // BatimentAddSQL inserts the building and its rooms. The
                                    // Floors, capteurs and IPX800s lists of a new building are not
                                    // walked by this branch.
                                    BatimentAddSQL(myConnection, bat, user.idBElt);
                                    // modifs is cleared even when BatimentAddSQL failed, because
                                    // it catches its own errors and returns normally.
                                    bat.modifs = false;
                                }
                                // sinon met à jour
                                else
                                {
                                    if (bat.modifs)
                                    {
                                        // For an existing building, modifs is cleared only after
                                        // BatimentUpdateSQL returns, unlike rooms, floors and the
                                        // other children, whose flag is cleared before the write.
                                        BatimentUpdateSQL(myConnection, bat);
                                        bat.modifs = false;
                                    }

                                    // Rooms
                                    if (bat.Rooms != null && bat.Rooms.Count > 0)
                                    {

                                        for (int k = 0; k < bat.Rooms.Count; k++)
                                        {
                                            Room r = bat.Rooms[k];
                                            // A new room gets its flag cleared and r.site set to
                                            // the building key before RoomAddSQL runs. In this
                                            // branch the building row already exists, so bat.id is
                                            // nonzero.
                                            if (r.id == 0)
                                            {
                                                r.modifs = false;
                                                r.site = bat.id;
                                                RoomAddSQL(myConnection, r);
                                            }
                                            else
                                            {
                                                // An existing room is written only when modifs is
                                                // set, and the flag is cleared before the write.
                                                if (r.modifs)
                                                {
                                                    r.modifs = false;
                                                    RoomUpdateSQL(myConnection, r);
                                                }
                                            }

                                        }

                                    }

                                    // supprime les ressources
                                    if (bat.deletedRessources.Count > 0)
                                    {
                                        for (int k = 0; k < bat.deletedRessources.Count; k++)
                                        {

                                            ressourcesDeleteSQL(myConnection, bat.deletedRessources[k]);
                                        }
                                        // The list is replaced only after every delete call has
                                        // returned, so the next save does not send the same
                                        // deletes again. It is replaced even when a delete failed
                                        // inside the called method.
                                        bat.deletedRessources = new List<int>();

                                    }
                                    // supprime les rooms
                                    if (bat.deletedRooms.Count > 0)
                                    {

                                        for (int k = 0; k < bat.deletedRooms.Count; k++)
                                        {


                                            RoomDeleteSQL(myConnection, bat.deletedRooms[k]);

                                        }
                                        bat.deletedRooms = new List<int>();

                                    }

                                    // Floors
                                    if (bat.Floors != null && bat.Floors.Count > 0)
                                    {


                                        for (int k = 0; k < bat.Floors.Count; k++)
                                        {
                                            Floor f = bat.Floors[k];
                                            if (f.id == 0)
                                            {
                                                f.modifs = false;
                                                f.idBat = bat.id;
                                                FloorAddSQL(myConnection, f);
                                            }
                                            else
                                            {
                                                if (f.modifs)
                                                {
                                                    f.modifs = false;
                                                    FloorUpdateSQL(myConnection, f);

                                                }
                                            }



                                        }


                                    }

                                    // supprime les floors
                                    if (bat.deletedFloors.Count > 0)
                                    {

                                        for (int k = 0; k < bat.deletedFloors.Count; k++)
                                        {


                                            FloorDeleteSQL(myConnection, bat.deletedFloors[k]);

                                        }
                                        bat.deletedFloors = new List<int>();

                                    }

                                    // Capteurs
                                    if (bat.capteurs != null && bat.capteurs.Count > 0)
                                    {


                                        for (int k = 0; k < bat.capteurs.Count; k++)
                                        {
                                            capteur c = bat.capteurs[k];
                                            if (c.id == 0)
                                            {
                                                c.modifs = false;
                                                // New capteurs take the building key through batID
                                                // before capteurAddSQL runs; existing ones are
                                                // updated only when flagged.
                                                c.batID = bat.id;
                                                capteurAddSQL(myConnection, c);
                                            }
                                            else
                                            {
                                                if (c.modifs)
                                                {
                                                    c.modifs = false;
                                                    capteurUpdateSQL(myConnection, c);

                                                }
                                            }



                                        }


                                    }

                                    // supprime les capteurs
                                    if (bat.deletedCapteurs.Count > 0)
                                    {

                                        for (int k = 0; k < bat.deletedCapteurs.Count; k++)
                                        {


                                            capteurDeleteSQL(myConnection, bat.deletedCapteurs[k]);

                                        }
                                        bat.deletedCapteurs = new List<int>();

                                    }

                                    // IPX800
                                    if (bat.IPX800s != null && bat.IPX800s.Count > 0)
                                    {


                                        for (int k = 0; k < bat.IPX800s.Count; k++)
                                        {
                                            IPX800 c = bat.IPX800s[k];
                                            if (c.id == 0)
                                            {
                                                c.modifs = false;
                                                // An IPX800 is held in a variable named c like the
                                                // capteurs above. New ones take the building key
                                                // through batimentId before IPX800AddSQL runs.
                                                c.batimentId = bat.id;
                                                IPX800AddSQL(myConnection, c);
                                            }
                                            else
                                            {
                                                if (c.modifs)
                                                {
                                                    c.modifs = false;
                                                    IPX800UpdateSQL(myConnection, c);

                                                }
                                            }



                                        }


                                    }

                                    // supprime les IPX800
                                    if (bat.deletedIPX800s.Count > 0)
                                    {

                                        for (int k = 0; k < bat.deletedIPX800s.Count; k++)
                                        {


                                            IPX800DeleteSQL(myConnection, bat.deletedIPX800s[k]);

                                        }
                                        bat.deletedIPX800s = new List<int>();

                                    }


                                }
                            }
                        }

                        // supprime les batiments
                        if (user.deleteBatiments != null && user.deleteBatiments.Count > 0)
                        {
                            // Buildings are removed after the remaining ones have been saved. Each
                            // goes through the connection-level overload, which deletes the
                            // children before the Site row; ressourcesDeleteAllSQL is not called
                            // on this path.
                            for (int i = 0; i < user.deleteBatiments.Count; i++)
                            {
                                BatimentDeleteSQL(myConnection, user.deleteBatiments[i]);
                            }
                        }

                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("TELREVEXBookingUpdateSQL: error:" + error);
            }

            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();

                    myConnection.Dispose();
                    myConnection = null;
                }
            }
        }




        // modifie le TELREVEXBookingElt dans la base
        public void TELREVEXBookingUpdateSQL(TELREVEXBookingElt user)
        {
            // Opens its own connection and runs TELREVEXBookingEltUpdateSQL for the booking row
            // only, leaving buildings and the modifs flag to the called method.
            SqlConnection myConnection = null;
            // A failure to open the connection is stored in this local only, so error is not
            // updated by it; failures inside the update are recorded by
            // TELREVEXBookingEltUpdateSQL itself.
            string ret = "";

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    TELREVEXBookingEltUpdateSQL(myConnection, user);


                }
            }
            catch (Exception e)
            {
                ret = e.Message;
                AjouteDebugSQL("TELREVEXBookingUpdateSQL: error:" + ret);
            }

            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();

                    myConnection.Dispose();
                    myConnection = null;
                }
            }

        }

        /// <summary>
        /// The connection must already be open. company_ID is not part of the SET, so a setup never
        /// changes company here. A failure is logged and not thrown, so callers go on; it sets
        /// modifs again, so the next save retries the row.
        /// </summary>
        public void TELREVEXBookingEltUpdateSQL(SqlConnection myConnection, TELREVEXBookingElt user)
        {
            try
            {
                // Every column except Compteur and company_ID is rewritten on each call, with null
                // strings stored as "". For example, a null Description writes an empty string
                // over the stored one. When idBElt matches no row, zero rows change and no
                // exception is raised, so modifs is not set again.
                String requete = "UPDATE bookingElt SET bookingElt.[filename]=@filename,bookingElt.[mode]=@mode,bookingElt.[mode1]=@mode1,bookingElt.[Description]=@Description,bookingElt.[nbreJours]=@nbreJours,bookingElt.[nbreJours1]=@nbreJours1,bookingElt.[url]=@url,bookingElt.[user]=@user,bookingElt.[password]=@password,bookingElt.[logoID]=@logoID,bookingElt.[logo]=@logo,bookingElt.[calendarNum]=@calendarNum,bookingElt.[TELREVEXKeyID]=@TELREVEXKeyID,bookingElt.[TELREVEXKeyRoomListG]=@TELREVEXKeyRoomListG,bookingElt.[Flags1]=@Flags1,bookingElt.[Flags2]=@Flags2,bookingElt.[Param1]=@Param1,bookingElt.[Param2]=@Param2,bookingElt.[Param3]=@Param3,bookingElt.[Param4]=@Param4,bookingElt.[Param5]=@Param5,bookingElt.[Param6]=@Param6 WHERE ((bookingElt.Compteur)=@idBElt);";

                // Only the SQL text with its placeholders is logged, so parameter values such as
                // password do not appear in the log.
                AjouteDebugSQL("TELREVEXBookingEltUpdate:" + requete);
                SqlCommand myCommand = new SqlCommand(requete);
                myCommand.Parameters.Add("@filename", SqlDbType.NVarChar, 255).Value = user.filename != null ? user.filename : "";
                myCommand.Parameters.Add("@mode", SqlDbType.Int).Value = user.mode;
                myCommand.Parameters.Add("@mode1", SqlDbType.Int).Value = user.mode1;
                myCommand.Parameters.Add("@Description", SqlDbType.NVarChar, -1).Value = user.Description != null ? user.Description : "";
                myCommand.Parameters.Add("@nbreJours", SqlDbType.Int).Value = user.nbreJours;
                myCommand.Parameters.Add("@nbreJours1", SqlDbType.Int).Value = user.nbreJours1;

                myCommand.Parameters.Add("@url", SqlDbType.NVarChar, 255).Value = user.url != null ? user.url : "";
                myCommand.Parameters.Add("@user", SqlDbType.NVarChar, 255).Value = user.user != null ? user.user : "";
                myCommand.Parameters.Add("@password", SqlDbType.NVarChar, 255).Value = user.password != null ? user.password : "";
                myCommand.Parameters.Add("@logoID", SqlDbType.Int).Value = user.logoID;
                myCommand.Parameters.Add("@logo", SqlDbType.NVarChar, 255).Value = user.logo != null ? user.logo : "";
                myCommand.Parameters.Add("@calendarNum", SqlDbType.Int).Value = user.calendarNum;
                myCommand.Parameters.Add("@TELREVEXKeyID", SqlDbType.NVarChar, 255).Value = user.TELREVEXKeyID != null ? user.TELREVEXKeyID : "";
                myCommand.Parameters.Add("@TELREVEXKeyRoomListG", SqlDbType.NVarChar, 255).Value = user.TELREVEXKeyRoomListG != null ? user.TELREVEXKeyRoomListG : "";
                myCommand.Parameters.Add("@Flags1", SqlDbType.Int).Value = user.Flags1;
                myCommand.Parameters.Add("@Flags2", SqlDbType.Int).Value = user.Flags2;
                myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 != null ? user.Param1 : "";
                myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 != null ? user.Param2 : "";
                myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 != null ? user.Param3 : "";
                myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 != null ? user.Param4 : "";
                myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = user.Param5 != null ? user.Param5 : "";
                // Param6 is sent as SqlDbType.Text, while Param1 to Param5 use nvarchar(max) with
                // size -1.
                myCommand.Parameters.Add("@Param6", SqlDbType.Text).Value = user.Param6 != null ? user.Param6 : "";
                myCommand.Parameters.Add("@idBElt", SqlDbType.Int).Value = user.idBElt;

                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();

                myCommand.Dispose();
            }
            catch (Exception e)
            {
                error = e.Message;
                user.modifs = true;
                AjouteDebugSQL("TELREVEXBookingEltUpdate: error:" + error);
            }
        }

        public void TELREVEXBookingEltDelete1SQL(ref SqlConnection myConnection, int id, int dirType)
        {

        }
    }
}
