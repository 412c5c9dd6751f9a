/*
 * Reads and writes per-record field values, field definitions and list definitions of a local
 * database. The connection strings and the Compact, SQL Server or Jet path are chosen from
 * TVT.typeDB. The constructor builds the strings once. Each public entry point then opens its own
 * connection, runs its statements, stores any exception text in error instead of throwing, and
 * closes the connection in a finally block. Batch methods pass one open connection by ref to
 * per-row helpers, and every insert reads @@Identity right after, so new counters can flow back to
 * callers or on to child rows.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlServerCe;
using System.Data.OleDb;
using System.Data.SqlClient;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Connection string used by every method here that writes. The constructor sets it and
        /// nothing here changes it afterwards.
        /// </summary>
        public string myConnectionString;
        /// <summary>
        /// Connection string used for reading by chargeIDSQL. The constructor always gives it the
        /// same text as myConnectionString.
        /// </summary>
        public string myConnectionStringRead;
        /// <summary>
        /// Holds the message of the last exception caught by a method here. Only the constructor
        /// and the Jet path of Connect reset it to null, so after a call it may still hold text
        /// from an earlier failure.
        /// </summary>
        public string error;
        public int ok;
        /// <summary>
        /// Shared master object that supplies the database type, the extra SQL Server options, the
        /// traceDuration flag and the AjouteDebug log used throughout.
        /// </summary>
        private masterTVTClass TVT;
        public string fromWho = "";


        /// <summary>
        /// Loads every stored value of record numIDRens into a new IDRens. It queries RensString,
        /// RensMemo, RensNum and RensDate in that order on one read connection and appends one
        /// IDRensItem per row, so _lid lists string items first and date items last. If anything
        /// throws, the message goes to error and the partly filled object is still returned, never
        /// null.
        /// </summary>
        public IDRens chargeIDSQL(int numIDRens, string realName)
        {

            // The id and real name are set before any query runs, so even a failed load returns an
            // IDRens that carries them, with an empty or partial item list.
            IDRens rens = new IDRens();
            rens._numIDRens = numIDRens;
            rens._realName = realName;


            int t0;

            SqlConnection myConnection = null;

            // Masking with Int32.MaxValue clears the sign bit, so the start tick is non-negative.
            // The same mask is applied when the elapsed time is computed below.
            t0 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // A SqlConnection without multiple active result sets allows only one open
                    // reader at a time, which is why each reader below is closed before the next
                    // query runs.
                    SqlDataReader myReader = null;

                    // champs commentaire 
                    myReader = new SqlCommand("SELECT RensString.* FROM RensString WHERE (RensString.numID=" + numIDRens.ToString() + ");",
                          myConnection).ExecuteReader();
                    // Columns are read by position from SELECT *, so the table layout must stay: 0
                    // item counter, 1 record id, 2 field number, 3 value. A NULL column leaves the
                    // IDRensItem default for that member in place.
                    while (myReader.Read())
                    {
                        IDRensItem buf = new IDRensItem();
                        if (!myReader.IsDBNull(0))
                        {
                            buf._numIDRensItem = myReader.GetInt32(0);
                        }
                        if (!myReader.IsDBNull(1))
                        {
                            buf._numIDRens = myReader.GetInt32(1);
                        }
                        if (!myReader.IsDBNull(2))
                        {
                            buf._numeroChamp = myReader.GetInt32(2);
                        }
                        if (!myReader.IsDBNull(3))
                        {
                            buf._rensString = myReader.GetString(3);
                        }

                        // Every item read in this method gets _mode 1, whichever table it came
                        // from.
                        buf._mode = 1;

                        rens._lid.Add(buf);
                    }
                    // Closing the reader frees the connection for the next command. The string
                    // rows are already in _lid at this point.
                    myReader.Close();

                    // champs memo 
                    myReader = new SqlCommand("SELECT RensMemo.* FROM RensMemo WHERE (RensMemo.numID=" + numIDRens.ToString() + ");",
                          myConnection).ExecuteReader();
                    // Memo rows use the same layout as string rows, and their text also lands in
                    // _rensString, so the value member alone does not tell a memo item from a
                    // string item.
                    while (myReader.Read())
                    {
                        IDRensItem buf = new IDRensItem();
                        if (!myReader.IsDBNull(0))
                        {
                            buf._numIDRensItem = myReader.GetInt32(0);
                        }
                        if (!myReader.IsDBNull(1))
                        {
                            buf._numIDRens = myReader.GetInt32(1);
                        }
                        if (!myReader.IsDBNull(2))
                        {
                            buf._numeroChamp = myReader.GetInt32(2);
                        }
                        if (!myReader.IsDBNull(3))
                        {
                            buf._rensString = myReader.GetString(3);
                        }

                        buf._mode = 1;

                        rens._lid.Add(buf);
                    }
                    myReader.Close();

                    // champs numeric
                    myReader = new SqlCommand("SELECT RensNum.* FROM RensNum WHERE (RensNum.numID=" + numIDRens.ToString() + ");",
                          myConnection).ExecuteReader();
                    // Numeric values are read with GetInt32 into _rensNum. Column 3 of RensNum
                    // must therefore hold a 32-bit integer, or GetInt32 throws and the catch ends
                    // the load.
                    while (myReader.Read())
                    {
                        IDRensItem buf = new IDRensItem();
                        if (!myReader.IsDBNull(0))
                        {
                            buf._numIDRensItem = myReader.GetInt32(0);
                        }
                        if (!myReader.IsDBNull(1))
                        {
                            buf._numIDRens = myReader.GetInt32(1);
                        }
                        if (!myReader.IsDBNull(2))
                        {
                            buf._numeroChamp = myReader.GetInt32(2);
                        }
                        if (!myReader.IsDBNull(3))
                        {
                            buf._rensNum = myReader.GetInt32(3);
                        }

                        buf._mode = 1;

                        rens._lid.Add(buf);
                    }
                    myReader.Close();
                    myReader.Dispose();

                    // champs date
                    myReader = new SqlCommand("SELECT RensDate.* FROM RensDate WHERE (RensDate.numID=" + numIDRens.ToString() + ");",
                          myConnection).ExecuteReader();
                    // Date values go to _rensDate. A NULL date leaves that member at its default.
                    while (myReader.Read())
                    {
                        IDRensItem buf = new IDRensItem();
                        if (!myReader.IsDBNull(0))
                        {
                            buf._numIDRensItem = myReader.GetInt32(0);
                        }
                        if (!myReader.IsDBNull(1))
                        {
                            buf._numIDRens = myReader.GetInt32(1);
                        }
                        if (!myReader.IsDBNull(2))
                        {
                            buf._numeroChamp = myReader.GetInt32(2);
                        }
                        if (!myReader.IsDBNull(3))
                        {
                            buf._rensDate = myReader.GetDateTime(3);
                        }


                        buf._mode = 1;

                        rens._lid.Add(buf);
                    }

                    myReader.Close();
                    myReader.Dispose();

                    // Called only after all four readers are closed, with the same name passed in.
                    // It runs inside the try, so its exceptions are also reported through error.
                    chargeIDInfosFile(rens, realName);

                }

            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            finally
            {
                // Runs whether or not the queries failed. Close is attempted only when the
                // connection is still open, and Dispose follows in every case.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }


            // Elapsed time is the difference of two masked tick counts in milliseconds. It is
            // logged only when tracing is switched on.
            if (TVT.traceDuration)
            {
                int t1 = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("chargeID: duration of SQL: " + t1.ToString() + "ms");
            }

            return rens;

        }

        /// <summary>
        /// Applies one change to a single-line text value in RensString, chosen by vl.commande.
        /// Code 1 deletes the row whose CompteurRens equals vl.numIDRensItem, 2 rewrites its datas
        /// column, and 3 inserts a new row for record vl.numID and field vl.numeroChamp. The caller
        /// owns and opens the connection. Exceptions are not caught here and reach the caller's
        /// catch.
        /// </summary>
        public void effectueModifsIDStringSQL(ref SqlConnection myConnection, valiseAModifIDLigne vl, ref valiseAModifRes res)
        {
            string sq_itm;
            // Codes other than 1, 2 and 3 fall to the default branch and leave the database
            // untouched.
            switch (vl.commande)
            {
                case 1: // delete
                    {
                        sq_itm = "DELETE FROM RensString WHERE ((CompteurRens)=" + vl.numIDRensItem.ToString() + ");";
                        SqlCommand delCommand = new SqlCommand(sq_itm);

                        delCommand.Connection = myConnection;
                        delCommand.ExecuteNonQuery();
                        break;
                    }
                case 2: // update
                    {
                        // pas d'update sur l'id lui même !!!
                        sq_itm = "UPDATE RensString SET [datas]=@datas WHERE (([CompteurRens])=" + vl.numIDRensItem.ToString() + ");";

                        // The logged text still holds the @datas placeholder, not the value,
                        // because the value travels as a parameter.
                        TVT.AjouteDebug("update effectueModifsIDString:" + sq_itm);
                         
                        SqlCommand updateCommand = new SqlCommand(sq_itm);
                        // Null and empty text are both stored as an empty string with a declared
                        // size of 255. Otherwise the size is (length + 1) * 2: for "abc" that is
                        // (3 + 1) * 2 = 8, which is never smaller than the text's length.
                        if (vl.str == null || vl.str == "")
                        {
                            updateCommand.Parameters.Add("@datas", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int myLen = vl.str.Length;
                            myLen++;
                            updateCommand.Parameters.Add("@datas", SqlDbType.NVarChar, myLen * 2).Value = vl.str;
                        }

                        updateCommand.Connection = myConnection;
                        updateCommand.ExecuteNonQuery();

                        break;
                    }
                case 3: // Insert
                    {
                        // Only the text goes through a parameter. The record id and the field
                        // number are written into the statement as quoted literals.
                        sq_itm = "INSERT INTO RensString([datas],[numId],[numeroChamp]) VALUES (@datas,";
                        sq_itm += "'" + vl.numID.ToString() + "',";
                        sq_itm += "'" + vl.numeroChamp.ToString() + "');";

                        TVT.AjouteDebug("ajoute effectueModifsIDString:" + sq_itm);
                        
                        SqlCommand updateCommand = new SqlCommand(sq_itm);
                        if (vl.str == null || vl.str == "")
                        {
                            updateCommand.Parameters.Add("@datas", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int myLen = vl.str.Length;
                            myLen++;
                            updateCommand.Parameters.Add("@datas", SqlDbType.NVarChar, myLen * 2).Value = vl.str;
                        }
                        updateCommand.Connection = myConnection;
                        updateCommand.ExecuteNonQuery();

                        //record the new internal ID
                        sq_itm = "Select @@Identity";
                        // Reusing the same command on the same connection right after the insert
                        // lets @@Identity return the counter that the insert generated. Another
                        // insert on this connection in between would change that value.
                        updateCommand.CommandText = sq_itm;
                        int compteur = Convert.ToInt32(updateCommand.ExecuteScalar());

                        // Each insert adds one result line that pairs the new counter with
                        // vl.placeDansLID, the item's position in the caller's list, so the caller
                        // can give the new item its database id. Delete and update add nothing to
                        // res.
                        valiseAModifResLigne rl = new valiseAModifResLigne();
                        rl.placeDansLID = vl.placeDansLID;
                        rl.compteur = compteur;

                        res.ligne.Add(rl);

                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Same three commands as the string version, applied to RensMemo, whose key column is
        /// compteur and whose text column is val. The debug lines reuse the string version's
        /// wording.
        /// </summary>
        public void effectueModifsIDMemoSQL(ref SqlConnection myConnection, valiseAModifIDLigne vl, ref valiseAModifRes res)
        {
            string sq_itm;
            switch (vl.commande)
            {
                case 1: // delete
                    {
                        sq_itm = "DELETE FROM RensMemo WHERE ((compteur)=" + vl.numIDRensItem.ToString() + ");";
                        SqlCommand delCommand = new SqlCommand(sq_itm);

                        delCommand.Connection = myConnection;
                        delCommand.ExecuteNonQuery();
                        break;
                    }
                case 2: // update
                    {
                        // pas d'update sur l'id lui même !!!
                        sq_itm = "UPDATE RensMemo SET [val]=@val WHERE (([compteur])=" + vl.numIDRensItem.ToString() + ");";

                        TVT.AjouteDebug("update effectueModifsIDString:" + sq_itm);
                         
                        SqlCommand updateCommand = new SqlCommand(sq_itm);
                        // Same sizing rule as for string values: null or empty becomes "" with
                        // size 255, otherwise the size is (length + 1) * 2.
                        if (vl.str == null || vl.str == "")
                        {
                            updateCommand.Parameters.Add("@val", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int myLen = vl.str.Length;
                            myLen++;
                            updateCommand.Parameters.Add("@val", SqlDbType.NVarChar, myLen * 2).Value = vl.str;
                        }

                        updateCommand.Connection = myConnection;
                        updateCommand.ExecuteNonQuery();

                        break;
                    }
                case 3: // Insert
                    {
                        sq_itm = "INSERT INTO RensMemo([val],[numId],[numeroChamp]) VALUES (@val,";
                        sq_itm += "'" + vl.numID.ToString() + "',";
                        sq_itm += "'" + vl.numeroChamp.ToString() + "');";

                        TVT.AjouteDebug("ajoute effectueModifsIDString:" + sq_itm);
                         
                        SqlCommand updateCommand = new SqlCommand(sq_itm);
                        if (vl.str == null || vl.str == "")
                        {
                            updateCommand.Parameters.Add("@val", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int myLen = vl.str.Length;
                            myLen++;
                            updateCommand.Parameters.Add("@val", SqlDbType.NVarChar, myLen * 2).Value = vl.str;

                        }
                        updateCommand.Connection = myConnection;
                        updateCommand.ExecuteNonQuery();

                        //record the new internal ID
                        sq_itm = "Select @@Identity";
                        updateCommand.CommandText = sq_itm;
                        // The new RensMemo counter is returned through res the same way as for
                        // strings, paired with the item's list position.
                        int compteur = Convert.ToInt32(updateCommand.ExecuteScalar());

                        valiseAModifResLigne rl = new valiseAModifResLigne();
                        rl.placeDansLID = vl.placeDansLID;
                        rl.compteur = compteur;

                        res.ligne.Add(rl);

                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Numeric variant for RensNum, keyed by CompteurRensNum. No parameters are used: vl.num is
        /// turned into text with ToString and placed in quotes inside the statement.
        /// </summary>
        public void effectueModifsIDNumSQL(ref SqlConnection myConnection, valiseAModifIDLigne vl, ref valiseAModifRes res)
        {
            string sq_itm;
            switch (vl.commande)
            {
                case 1: // delete
                    {
                        // Delete and update match on the item counter vl.numIDRensItem, not on the
                        // record id, so each affects a single value row.
                        sq_itm = "DELETE FROM RensNum WHERE ((CompteurRensNum)=" + vl.numIDRensItem.ToString() + ");";
                        SqlCommand delCommand = new SqlCommand(sq_itm);
                        delCommand.Connection = myConnection;
                        delCommand.ExecuteNonQuery();
                        break;
                    }
                case 2: // update
                    {
                        // pas d'update sur l'id lui même !!!
                        sq_itm = "UPDATE RensNum SET [val]='" + vl.num.ToString() + "' WHERE (([CompteurRensNum])=" + vl.numIDRensItem.ToString() + ");";
                        TVT.AjouteDebug("update effectueModifsIDNum:" + sq_itm);
                        SqlCommand updateCommand = new SqlCommand(sq_itm);
                        updateCommand.Connection = myConnection;
                        updateCommand.ExecuteNonQuery();

                        break;
                    }
                case 3: // Insert
                    {
                        // The insert writes the value, the record id and the field number as
                        // quoted literals in that column order, then reads @@Identity as the other
                        // variants do.
                        sq_itm = "INSERT INTO RensNum([val],[numId],[numeroChamp]) VALUES (";
                        sq_itm += "'" + vl.num.ToString() + "',";
                        sq_itm += "'" + vl.numID.ToString() + "',";
                        sq_itm += "'" + vl.numeroChamp.ToString() + "');";

                        TVT.AjouteDebug("ajoute effectueModifsIDNum:" + sq_itm);
                        
                        SqlCommand updateCommand = new SqlCommand(sq_itm);
                        updateCommand.Connection = myConnection;
                        updateCommand.ExecuteNonQuery();

                        //record the new internal ID
                        sq_itm = "Select @@Identity";
                        updateCommand.CommandText = sq_itm;
                        int compteur = Convert.ToInt32(updateCommand.ExecuteScalar());

                        valiseAModifResLigne rl = new valiseAModifResLigne();
                        rl.placeDansLID = vl.placeDansLID;
                        rl.compteur = compteur;

                        res.ligne.Add(rl);

                        break;
                    }
                default:
                    break;
            }
        }


        /// <summary>
        /// Date variant for RensDate, keyed by CompteurRensDate. Update and insert both format
        /// vl.date with the invariant culture as yyyy-MM-ddTHH:mm:00, so seconds are always stored
        /// as zero: a time of 14:05:47 is written as ...T14:05:00.
        /// </summary>
        public void effectueModifsIDDateSQL(ref SqlConnection myConnection, valiseAModifIDLigne vl, ref valiseAModifRes res)
        {
            string sq_itm;

            switch (vl.commande)
            {
                case 1: // delete
                    {
                        sq_itm = "DELETE FROM RensDate WHERE ((CompteurRensDate)=" + vl.numIDRensItem.ToString() + ");";
                        SqlCommand delCommand = new SqlCommand(sq_itm);
                        delCommand.Connection = myConnection;
                        delCommand.ExecuteNonQuery();

                        break;
                    }
                case 2: // update
                    {
                        // pas d'update sur l'id lui même !!!
                        

                        string s = vl.date.ToString("yyyy-MM-ddTHH:mm:00", System.Globalization.CultureInfo.InvariantCulture);
                        // The formatted text is placed in quotes in the statement. The fixed
                        // layout and the invariant culture keep it independent of the machine's
                        // regional settings.
                        sq_itm = "UPDATE RensDate SET [val]='" + s + "' WHERE (([CompteurRensDate])=" + vl.numIDRensItem.ToString() + ");";
                        TVT.AjouteDebug("update effectueModifsIDDate:" + sq_itm);
                        SqlCommand updateCommand = new SqlCommand(sq_itm);
                        updateCommand.Connection = myConnection;
                        updateCommand.ExecuteNonQuery();

                        break;
                    }
                case 3: // Insert
                    {
                        // Formatted the same way as in the update branch, so inserted and updated
                        // dates share minute precision.
                        string s = vl.date.ToString("yyyy-MM-ddTHH:mm:00", System.Globalization.CultureInfo.InvariantCulture);

                        sq_itm = "INSERT INTO RensDate([val],[numId],[numeroChamp]) VALUES (";
                        sq_itm += "'" + s + "',";
                        sq_itm += "'" + vl.numID.ToString() + "',";
                        sq_itm += "'" + vl.numeroChamp.ToString() + "');";

                        TVT.AjouteDebug("ajoute effectueModifsIDDate:" + sq_itm); 

                        SqlCommand updateCommand = new SqlCommand(sq_itm);
                        updateCommand.Connection = myConnection;
                        updateCommand.ExecuteNonQuery();

                        //record the new internal ID
                        sq_itm = "Select @@Identity";
                        updateCommand.CommandText = sq_itm;
                        int compteur = Convert.ToInt32(updateCommand.ExecuteScalar());

                        valiseAModifResLigne rl = new valiseAModifResLigne();
                        rl.placeDansLID = vl.placeDansLID;
                        rl.compteur = compteur;

                        res.ligne.Add(rl);

                        break;
                    }
                default:
                    break;
            }
        }



        /// <summary>
        /// Applies a batch of field-value changes for records over one connection. It returns null
        /// without touching the database when the batch is null or empty. Otherwise it returns a
        /// result whose lines carry the counters created by inserts, in the order the inserts ran.
        /// </summary>
        public valiseAModifRes effectueModifsIDSQL(valiseAModifID vAM)
        {
            valiseAModifRes res = new valiseAModifRes();

            TVT.AjouteDebug("effectueModifsID");

            // This check runs before any connection is created, so an empty batch costs no
            // database round trip, and the caller must handle the null result.
            if (vAM == null || vAM.val == null || vAM.val.Count == 0)
            {
                return null;
            }

            int t0;

            SqlConnection myConnection = null;

            t0 = Environment.TickCount & Int32.MaxValue;
            try
            {
                // Writes use myConnectionString, not the read string used by chargeIDSQL.
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Lines run in list order. Each statement commits on its own because no
                    // transaction is opened. If one line throws, the loop ends there, earlier
                    // changes stay in the database, and res keeps only the insert counters
                    // gathered so far.
                    for (int i = 0; i < vAM.val.Count; i++)
                    {
                        // Each line carries its own field type, command and values, so one batch
                        // may mix all four value tables.
                        valiseAModifIDLigne aM = vAM.val[i];

                        // typeChamp codes here are 1 string, 2 numeric, 3 memo and 5 date; 4 and
                        // any other code are skipped silently. These differ from the codes used by
                        // vireIDRensFieldWindowSQL, where 0 is string and 4 is memo.
                        switch (aM.typeChamp)
                        {
                            case 1:
                                {
                                    effectueModifsIDStringSQL(ref myConnection, aM, ref res);
                                    break;
                                }
                            case 2:
                                {
                                    effectueModifsIDNumSQL(ref myConnection, aM, ref res);
                                    break;
                                }
                            case 3:
                                {
                                    effectueModifsIDMemoSQL(ref myConnection, aM, ref res);
                                    break;
                                }
                            case 5:
                                {
                                    effectueModifsIDDateSQL(ref myConnection, aM, ref res);
                                    break;
                                }
                            default:
                                break;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // The message is kept in error and also written to the debug log. The caller still
                // receives res, not null, so a non-null result does not mean every line was
                // applied.
                error = ex.Message;

                TVT.AjouteDebug(error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int t1 = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("effectueModifsID: duration of SQL: " + t1.ToString() + "ms");
            }

            TVT.AjouteDebug("effectueModifsID fin");

            return res;
        }



        /// <summary>
        /// Applies one change to a row of RensListeTable, keyed by CompteurLR. Action codes differ
        /// from the value methods: 2 deletes, 0 updates Nom and ordre, 1 inserts, and anything else
        /// is ignored.
        /// </summary>
        public void effectueModifsIDListesWindowSQL(ref SqlConnection myConnection, valiseAModifIDListe1 vl)
        {
            string sq_itm;
            switch (vl.Action)
            {
                case 2: // delete
                    {
                        // Delete removes only the single item whose counter matches. Other items
                        // in the same list stay.
                        sq_itm = "DELETE FROM RensListeTable WHERE ((CompteurLR)=" + vl.CompteurLR.ToString() + ");";
                        SqlCommand delCommand = new SqlCommand(sq_itm);

                        delCommand.Connection = myConnection;
                        delCommand.ExecuteNonQuery();
                        break;
                    }
                case 0: // update
                    {
                        // pas d'update sur l'id lui même !!!
                        sq_itm = "UPDATE RensListeTable SET [Nom]=@Nom,[ordre]='" + vl.ordre.ToString() + "' WHERE (([CompteurLR])=" + vl.CompteurLR.ToString() + ");";

                        TVT.AjouteDebug("update effectueModifsIDString:" + sq_itm); 

                        SqlCommand updateCommand = new SqlCommand(sq_itm);
                        // Nom follows the usual sizing: null or empty is stored as "" with size
                        // 255, otherwise the size is (length + 1) * 2.
                        if (vl.Nom == null || vl.Nom == "")
                        {
                            updateCommand.Parameters.Add("@Nom", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int myLen = vl.Nom.Length;
                            myLen++;
                            updateCommand.Parameters.Add("@Nom", SqlDbType.NVarChar, myLen * 2).Value = vl.Nom;
                        }

                        updateCommand.Connection = myConnection;
                        updateCommand.ExecuteNonQuery();

                        break;
                    }
                case 1: // Insert
                    {
                        // The list number and the order are quoted literals. For an item created
                        // under a newly inserted definition, numeroListe has already been set by
                        // effectueModifsIDDefWindowSQL.
                        sq_itm = "INSERT INTO RensListeTable([Nom],[numeroListe],[ordre]) VALUES (@Nom,";
                        sq_itm += "'" + vl.numeroListe.ToString() + "',";
                        sq_itm += "'" + vl.ordre.ToString() + "');";

                        TVT.AjouteDebug("ajoute effectueModifsIDString:" + sq_itm);
                         
                        SqlCommand updateCommand = new SqlCommand(sq_itm);
                        if (vl.Nom == null || vl.Nom == "")
                        {
                            updateCommand.Parameters.Add("@Nom", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int myLen = vl.Nom.Length;
                            myLen++;
                            updateCommand.Parameters.Add("@Nom", SqlDbType.NVarChar, myLen * 2).Value = vl.Nom;
                        }

                        updateCommand.Connection = myConnection;
                        updateCommand.ExecuteNonQuery();

                        //record the new internal ID
                        sq_itm = "Select @@Identity";
                        // The new counter is written into vl.CompteurLR instead of being added to
                        // a result object.
                        updateCommand.CommandText = sq_itm;
                        vl.CompteurLR = Convert.ToInt32(updateCommand.ExecuteScalar());



                        break;
                    }
                default:
                    break;
            }
        }


        /// <summary>
        /// Applies one change to a list definition row in RensListeDef, keyed by CompteurLRD: 2
        /// deletes, 0 updates, 1 inserts. The delete statement touches only RensListeDef.
        /// </summary>
        public void effectueModifsIDDefWindowSQL(ref SqlConnection myConnection, valiseAModifIDListe vl)
        {
            string sq_itm;
            switch (vl.Action)
            {
                case 2: // delete
                    {
                        sq_itm = "DELETE FROM RensListeDef WHERE ((CompteurLRD)=" + vl.CompteurLRD.ToString() + ");";
                        SqlCommand delCommand2 = new SqlCommand(sq_itm);

                        delCommand2.Connection = myConnection;
                        delCommand2.ExecuteNonQuery();
                        break;
                    }
                case 0: // update
                    {
                        // pas d'update sur l'id lui même !!!
                        sq_itm = "UPDATE RensListeDef SET [designation]=@designation,[type]='" + vl.type.ToString() + "',[defaultValue]='" + vl.defaultValue.ToString() +
                                        "',[classement]='" + vl.classement.ToString() + "' WHERE (([CompteurLRD])=" + vl.CompteurLRD.ToString() + ");";
                        // Besides the parameterized designation, the update writes type,
                        // defaultValue and classement as quoted literals.
                        TVT.AjouteDebug("update effectueModifsIDString:" + sq_itm);

                        SqlCommand updateCommand = new SqlCommand(sq_itm);

                        if (vl.designation == null || vl.designation == "")
                        {
                            updateCommand.Parameters.Add("@designation", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int myLen = vl.designation.Length;
                            myLen++;
                            updateCommand.Parameters.Add("@designation", SqlDbType.NVarChar, myLen * 2).Value = vl.designation;
                        }

                        updateCommand.Connection = myConnection;
                        updateCommand.ExecuteNonQuery();
                        break;
                    }
                case 1: // Insert
                    {
                        sq_itm = "INSERT INTO RensListeDef([designation],[numeroListe],[type],[defaultValue],[classement]) VALUES (@designation,";
                        sq_itm += "'" + vl.numeroListe.ToString() + "',";
                        sq_itm += "'" + vl.type.ToString() + "',";
                        sq_itm += "'" + vl.defaultValue.ToString() + "',";
                        sq_itm += "'" + vl.classement.ToString() + "');";

                        TVT.AjouteDebug("ajoute effectueModifsIDString:" + sq_itm);
                         
                        SqlCommand updateCommand = new SqlCommand(sq_itm);
                        if (vl.designation == null || vl.designation == "")
                        {
                            updateCommand.Parameters.Add("@designation", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int myLen = vl.designation.Length;
                            myLen++;
                            updateCommand.Parameters.Add("@designation", SqlDbType.NVarChar, myLen * 2).Value = vl.designation;
                        }

                        updateCommand.Connection = myConnection;
                        updateCommand.ExecuteNonQuery();

                        //record the new internal ID
                        sq_itm = "Select @@Identity";
                        updateCommand.CommandText = sq_itm;
                        // The new definition counter must be read here, before the loop below,
                        // because each child item needs it as its numeroListe.
                        vl.CompteurLRD = Convert.ToInt32(updateCommand.ExecuteScalar());

                        // Child items are handled only for an inserted definition. Each one is
                        // stamped with the new counter and then goes through
                        // effectueModifsIDListesWindowSQL, where its own Action decides what runs.
                        // A null or empty child list is skipped.
                        if (vl.vAL_vAL1 != null && vl.vAL_vAL1.Count > 0)
                        {
                            for (int i = 0; i < vl.vAL_vAL1.Count; i++)
                            {
                                // Assigning numeroListe here changes the child entry itself before
                                // it is passed on.
                                valiseAModifIDListe1 vaml1 = vl.vAL_vAL1[i];
                                vaml1.numeroListe = vl.CompteurLRD;

                                effectueModifsIDListesWindowSQL(ref myConnection, vaml1);
                            }
                        }
                        break;

                    }
                default:
                    break;
            }
        }


        /// <summary>
        /// Deletes every stored value of field compteur from the value table that matches type code
        /// tc. Codes 41 to 79 are treated as numeric and 101 to 139 as string before the switch.
        /// For example, tc = 50 becomes 1 and clears RensNum, and tc = 120 becomes 0 and clears
        /// RensString. Codes 40, 80, 100 and 140 stay unchanged and reach the default branch, which
        /// deletes nothing.
        /// </summary>
        public void vireIDRensFieldWindowSQL(ref SqlConnection myConnection, int tc, int compteur)
        {
            string sq_itm;

            if (tc > 40 && tc < 80)
            {
                tc = 1;
            }
            if (tc > 100 && tc < 140)
            {
                tc = 0;
            }

            switch (tc)
            {
                case 0: // str
                    {
                        // Deleting by numeroChamp removes the field's value for every record at
                        // once, not for a single record.
                        sq_itm = "DELETE FROM RensString WHERE ((numeroChamp)=" + compteur.ToString() + ");";
                        new SqlCommand(sq_itm){Connection=myConnection}.ExecuteNonQuery();
                        break;
                    }
                case 1:// num
                case 2:// sel
                case 3:// radio
                    {
                        sq_itm = "DELETE FROM RensNum WHERE ((numeroChamp)=" + compteur.ToString() + ");";
                        new SqlCommand(sq_itm){Connection=myConnection}.ExecuteNonQuery();
                        break;
                    }
                case 4:// memo
                    {
                        sq_itm = "DELETE FROM RensMemo WHERE ((numeroChamp)=" + compteur.ToString() + ");";
                        new SqlCommand(sq_itm){Connection=myConnection}.ExecuteNonQuery();
                        break;
                    }
                case 5: // date
                    {
                        sq_itm = "DELETE FROM RensDate WHERE ((numeroChamp)=" + compteur.ToString() + ");";
                        new SqlCommand(sq_itm){Connection=myConnection}.ExecuteNonQuery();
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Applies one change to a field definition in RensFields, keyed by CompteurNomsChamps: 2
        /// deletes, 0 updates, 1 inserts. A delete, and an update that changes the type, also call
        /// vireIDRensFieldWindowSQL to clear the value table that matches the removed or old type.
        /// </summary>
        public void effectueModifsIDRensFieldWindowSQL(ref SqlConnection myConnection, valiseAModifIDRens vl)
        {
            string sq_itm;

            switch (vl.Action)
            {
                case 2: // delete
                    {
                        sq_itm = "DELETE FROM RensFields WHERE ((CompteurNomsChamps)=" + vl.CompteurNomsChamps.ToString() + ");";
                        SqlCommand delCommand2 = new SqlCommand(sq_itm);

                        delCommand2.Connection = myConnection;
                        // The definition row is deleted first. Its values are then cleared by
                        // field number, using vl.typeChamp to pick the table.
                        delCommand2.ExecuteNonQuery();

                        // cleanup des autres bases
                        vireIDRensFieldWindowSQL(ref myConnection, vl.typeChamp, vl.CompteurNomsChamps);



                        break;
                    }
                case 0: // update
                    {
                        // pas d'update sur l'id lui même !!!
                        sq_itm = "UPDATE RensFields SET [nomChamp]=@nomChamp,[paramSEI]=@paramSEI,[typeChamp]='" + vl.typeChamp.ToString() + "',[ordreChamp]='" + vl.ordreChamp.ToString() +
                                         "',[typeCategorieID]='" + vl.typeCategorieID.ToString() + "' WHERE (([CompteurNomsChamps])=" + vl.CompteurNomsChamps.ToString() + ");";

                        // nomChamp and paramSEI go through parameters, while typeChamp, ordreChamp
                        // and typeCategorieID are quoted literals.
                        TVT.AjouteDebug("update effectueModifsIDRensField:" + sq_itm);

                        SqlCommand updateCommand = new SqlCommand(sq_itm);
                        if (vl.nomsChamp == null || vl.nomsChamp == "")
                        {
                            updateCommand.Parameters.Add("@nomChamp", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int myLen = vl.nomsChamp.Length;
                            myLen++;
                            updateCommand.Parameters.Add("@nomChamp", SqlDbType.NVarChar, myLen * 2).Value = vl.nomsChamp;
                        }

                        if (vl.paramSEI == null || vl.paramSEI == "")
                        {
                            updateCommand.Parameters.Add("@paramSEI", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int myLen = vl.paramSEI.Length;
                            myLen++;
                            updateCommand.Parameters.Add("@paramSEI", SqlDbType.NVarChar, myLen * 2).Value = vl.paramSEI;
                        }



                        updateCommand.Connection = myConnection;

                        updateCommand.ExecuteNonQuery();


                        // Values are cleared only when the raw type code changed, and only from
                        // the old type's table. The comparison uses the codes as given, so a
                        // change between 1 and 2, which both map to RensNum, still deletes those
                        // numeric values.
                        if (vl.typeChamp != vl.oldTypeChamp)
                        {

                            vireIDRensFieldWindowSQL(ref myConnection, vl.oldTypeChamp, vl.CompteurNomsChamps);
                        }

                        break;
                    }
                case 1: // Insert
                    {
                        // The insert does not write paramSEI, so a new field gets whatever the
                        // table supplies for that column until a later update sets it.
                        sq_itm = "INSERT INTO RensFields([nomChamp],[typeChamp],[ordreChamp],[typeCategorieID]) VALUES (@nomChamp,";
                        sq_itm += "'" + vl.typeChamp.ToString() + "',";
                        sq_itm += "'" + vl.ordreChamp.ToString() + "',";
                        sq_itm += "'" + vl.typeCategorieID.ToString() + "');";

                        TVT.AjouteDebug("ajoute effectueModifsIDString:" + sq_itm);
                         
                        SqlCommand updateCommand = new SqlCommand(sq_itm);
                        if (vl.nomsChamp == null || vl.nomsChamp == "")
                        {
                            updateCommand.Parameters.Add("@nomChamp", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int myLen = vl.nomsChamp.Length;
                            myLen++;
                            updateCommand.Parameters.Add("@nomChamp", SqlDbType.NVarChar, myLen * 2).Value = vl.nomsChamp;
                        }

                        updateCommand.Connection = myConnection;
                        updateCommand.ExecuteNonQuery();

                        //record the new internal ID
                        sq_itm = "Select @@Identity";
                        updateCommand.CommandText = sq_itm;
                        // The generated key is written into vl.CompteurNomsChamps.
                        vl.CompteurNomsChamps = Convert.ToInt32(updateCommand.ExecuteScalar());



                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Saves a batch of field-definition changes in list order over one write connection. A
        /// null or empty batch returns at once. An exception stops the batch at the failing entry,
        /// keeps the earlier changes, and is recorded in error and in the debug log.
        /// </summary>
        public void sauveIDRensFieldWindowSQL(valiseAModifIDRensDef va)
        {

            if (va == null || va.vAL == null || va.vAL.Count == 0)
            {
                return;
            }

            int t0;

            SqlConnection myConnection = null;

            t0 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    int i = 0;


                    // Each entry is handled in turn on the same open connection, so a delete
                    // followed by an insert in the same batch runs in that order.
                    for (i = 0; i < va.vAL.Count; i++)
                    {
                        effectueModifsIDRensFieldWindowSQL(ref myConnection, va.vAL[i]);
                    }

                }

            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug(error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int t1 = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("sauveIDRensFieldWindow: duration of SQL: " + t1.ToString() + "ms");
            }

            // The closing log line reuses the effectueModifsID wording.
            TVT.AjouteDebug("effectueModifsID fin");
        }

        /// <summary>
        /// Saves list definitions and list items over one write connection. Both lists must be
        /// non-null, though either may be empty. All definitions in vAL are processed first,
        /// including the children of newly inserted ones, and then the standalone items in vAL1.
        /// </summary>
        public void sauveIDListesWindowSQL(valiseAModifIDListeDef va)
        {

            if (va == null || va.vAL == null || va.vAL1 == null)
            {
                return;
            }

            int t0;

            SqlConnection myConnection = null;

            t0 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    int i;

                    for (i = 0; i < va.vAL.Count; i++)
                    {
                        effectueModifsIDDefWindowSQL(ref myConnection, va.vAL[i]);
                    }

                    // Items in vAL1 are not stamped with a list number here, so each must already
                    // carry its numeroListe.
                    for (i = 0; i < va.vAL1.Count; i++)
                    {
                        effectueModifsIDListesWindowSQL(ref myConnection, va.vAL1[i]);
                    }



                }

            }
            catch (Exception ex)
            {
                // On failure the remaining definitions and items are skipped, and whatever already
                // ran stays applied.
                error = ex.Message;
                TVT.AjouteDebug(error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int t1 = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("sauveIDListesWindow: duration of SQL: " + t1.ToString() + "ms");
            }

            TVT.AjouteDebug("effectueModifsID fin");
        }




        /// <summary>
        /// Returns 0 for null, empty or unparsable text instead of throwing. int.Parse uses the
        /// current culture and accepts surrounding spaces and a sign, so " -7 " gives -7. Text such
        /// as "4x", or a value beyond the int range such as "3000000000", lands in the catch and
        /// gives 0.
        /// </summary>
        public int myIntParse(string source)
        {
            // recoit une chaine et renvoie le integer 
            if (source == null || source == "")
            {
                return 0;

            }
            try
            {
                return int.Parse(source);
            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// Stores the master object and builds the read and write connection strings for the
        /// database type in TVT.typeDB, then resets error and ok. Nothing is opened here; the first
        /// connection happens in whichever method is called next.
        /// </summary>
        public TVToolsLocalDatabase(masterTVTClass TVT1, string dataSource, string fromWho1)
        {
            TVT = TVT1;


            fromWho = fromWho1;

            string Provider = "";
            // Password placed in the Compact and Jet connection strings. It is not used for SQL
            // Server.
            string mdp = "DATABASE_PASSWORD_PLACEHOLDER";

            switch (TVT.typeDB)
            {
                case 1: // SQL Server Compact
                    {
                        // For Compact, dataSource names the database and the password is placed in
                        // the string. Reads and writes share the same string.
                        myConnectionString = "Data Source=" + dataSource + ";Persist Security Info=false;password=" + mdp + ";";

                        myConnectionStringRead = myConnectionString;
                        break;
                    }

                case 2: // SQL Server
                    {
                        myConnectionString = "Data Source = " + dataSource;
                        // With no extra options, the SQL Server string uses Windows
                        // authentication. Otherwise the options text is inserted as given, between
                        // Data Source and Initial Catalog. The catalog is always TVTools.
                        if (TVT.sqlOptions == "")
                        {
                            myConnectionString = myConnectionString + "; Trusted_Connection = true; Initial Catalog = TVTools";
                        }
                        else
                        {
                            myConnectionString = myConnectionString + ";" + TVT.sqlOptions + "; Initial Catalog = TVTools";
                        }

                        myConnectionStringRead = myConnectionString;
                        break;
                    }
                default:  // JET = historique 
                    {
                        // Any other typeDB, including 0, falls back to Jet through OLE DB. The
                        // read and write strings are built separately but hold identical text.
                        Provider = "Microsoft.Jet.OLEDB.4.0";

                        myConnectionString = "Provider=" + Provider + ";Data Source=" + dataSource + ";Persist Security Info=false;Jet OLEDB:Database Password=" + mdp + ";";
                        myConnectionStringRead = "Provider=" + Provider + ";Data Source=" + dataSource + ";Persist Security Info=false;Jet OLEDB:Database Password=" + mdp + ";";

                        break;
                    }
            }






            // error is cleared so it reflects only failures that happen after construction.
            error = null;
            ok = 0;

        }

        /// <summary>
        /// The finalizer has an empty body. Each method here disposes its own connection in a
        /// finally block, so the object holds no connection between calls.
        /// </summary>
        ~TVToolsLocalDatabase()
        {
        }

        /// <summary>
        /// Sends the repair request to the Compact or SQL Server routine. For Jet and any other
        /// type nothing runs and an empty string is returned.
        /// </summary>
        public string repairDatabase(bool mode)
        {
            switch (TVT.typeDB)
            {

                case 1: // SQL Server Compact
                    {
                        return repairDatabaseCE(mode);
                    }

                case 2: // SQL Server
                    {
                        return repairDatabaseSQL(mode);
                    }
                default:
                    {
                        return "";
                    }
            }

        }



        /// <summary>
        /// Chooses the definition-update routine by database type in the same way, returning an
        /// empty string for Jet and any other type.
        /// </summary>
        public string updateDatabaseDefinition()
        {
            switch (TVT.typeDB)
            {

                case 1: // SQL Server Compact
                    {
                        return updateDatabaseDefinitionCE();
                    }

                case 2: // SQL Server
                    {
                        return updateDatabaseDefinitionSQL();
                    }
                default:
                    {
                        return "";
                    }
            }


        }



        /// <summary>
        /// Signs in a company and returns its company id as text. Compact and SQL Server are handed
        /// to ConnectCE and ConnectSQL, and any other type runs the Jet path below. On that path
        /// the result is "0" when no company matches or when the failure happens before a match.
        /// BDDID is the identity of the journal row written for this connection, or 0 when none was
        /// written.
        /// </summary>
        public string Connect(string myPassword, string myCompany, ref int BDDID, string user, ref string codeServer, ref int prot)
        {
            switch (TVT.typeDB)
            {

                case 1: // SQL Server Compact
                    {
                        return ConnectCE(myPassword, myCompany, ref BDDID, user, ref codeServer, ref prot);


                    }

                case 2: // SQL Server
                    {
                        return ConnectSQL(myPassword, myCompany, ref BDDID, user, ref codeServer, ref prot, false);

                    }
                default:
                    {
                        // Outputs are reset first, so an unmatched or failed sign-in leaves prot
                        // and BDDID at 0. mdp starts as "0", which is the value returned when no
                        // company row is found.
                        prot = 0;
                        error = null;
                        string mdp = "0";
                        BDDID = 0;
                        OleDbConnection myConnection = null;

                        int t0;

                        t0 = Environment.TickCount & Int32.MaxValue;
                        try
                        {
                            myConnection = new OleDbConnection(myConnectionString);
                            if (myConnection != null)
                            {
                                myConnection.Open();

                                // updateDatabaseDefinition runs on the open connection before the
                                // lookup. Any exception it throws ends the sign-in in the catch.
                                updateDatabaseDefinition(ref myConnection);


                                // OLE DB matches the ? placeholders by position, not by name, so
                                // the company name must be added before the password. A null name
                                // or password is sent as an empty string.
                                OleDbCommand gets = new OleDbCommand("SELECT * FROM Companies WHERE (((Companies.Name)=?) AND ((Companies.password)=?));");
                                gets.Parameters.Add("@name", OleDbType.VarWChar, 255).Value = (object)myCompany ?? "";
                                gets.Parameters.Add("@password", OleDbType.VarWChar, 255).Value = (object)myPassword ?? "";

                                gets.Connection = myConnection;


                                OleDbDataReader myReader = gets.ExecuteReader();
                                // Only the first matching row is read. key1 is parsed into prot,
                                // giving 0 for missing or non-numeric text. mdp is then replaced
                                // by companyID, and codeServer by the key column.
                                if (myReader.Read())
                                {
                                    mdp = myReader["key1"].ToString();
                                    try
                                    {
                                        prot = myIntParse(mdp);
                                    }
                                    catch
                                    {
                                    }
                                    mdp = myReader["companyID"].ToString();

                                    codeServer = myReader["key"].ToString();
                                    if (codeServer == null)
                                    {
                                        codeServer = "";
                                    }

                                }
                                // The reader is closed and disposed before any further command
                                // runs on this connection.
                                myReader.Close();
                                myReader.Dispose();

                                // journalisation 
                                if ((mdp != "0") && (user != null) && (user != ""))
                                {
                                    // A journal row is written only when a company matched and a
                                    // user name is given. A company whose id text is "0" counts as
                                    // no match. The local time, in a fixed layout, is wrapped in #
                                    // marks, Jet's date literal syntax.
                                    string mynouvelle_date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                                    gets = new OleDbCommand("INSERT INTO Journal([user],[connexionDate]) VALUES (" +
                                           "?," +
                                           "#" + mynouvelle_date + "#);");

                                    if (user == null)
                                    {
                                        gets.Parameters.Add("@user", OleDbType.Char, 255).Value = "";
                                    }
                                    else
                                    {
                                        gets.Parameters.Add("@user", OleDbType.Char, 255).Value = user;
                                    }
                                    gets.Connection = myConnection;


                                    gets.ExecuteNonQuery();


                                    // @@Identity on the same connection returns the counter of the
                                    // journal row just inserted, and that counter becomes BDDID.
                                    string sq_itm = "Select @@Identity";
                                    gets.CommandText = sq_itm;
                                    BDDID = (int)gets.ExecuteScalar();
                                    gets.Dispose();

                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            // Errors are logged with a Connect prefix and kept in error. If the
                            // failure happens after a company matched, mdp already holds the
                            // company id, and that id is still returned.
                            if (ex.Message != null)
                            {
                                TVT.AjouteDebug("Connect error:" + ex.Message);
                            }

                            error = ex.Message;
                        }
                        finally
                        {
                            if (myConnection != null)
                            {
                                if (myConnection.State == ConnectionState.Open)
                                {
                                    myConnection.Close();
                                }
                                myConnection.Dispose();
                            }
                        }
                        if (TVT.traceDuration)
                        {
                            int t1 = (Environment.TickCount & Int32.MaxValue) - t0;
                            TVT.AjouteDebug("Connect: duration of SQL: " + t1.ToString() + "ms");
                        }

                        return mdp;
                    }
            }
        }
    }
}
