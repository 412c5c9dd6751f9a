/*
 * Loads and saves company options, user options and schedule rows in a SQL Server Compact
 * database. Each public method opens its own SqlCeConnection (myConnectionStringRead for lookups,
 * myConnectionString for writes), closes it in a finally block, copies any exception message into
 * the shared error field, logs it through TVT.AjouteDebug, and logs the elapsed milliseconds when
 * TVT.traceDuration is set. Option objects hold parallel bufSX/bufVX arrays whose slot j maps to
 * the columns numbered j+1. Each save method first inserts a bare row for its key if none exists,
 * so its single UPDATE always has a row to change. chercheSemaineCE walks a range of days and
 * calls trouveScheduleCE on one shared open connection; trouveScheduleCE tries an exact-date match
 * first, then a weekday schedule, then a generic one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        // CE version
        public everyWhereDatabase.TVTOptionsEVW chargeOptionsCE(int company_ID)
        {
            // Stays null unless a mainOptions row exists for the company, so callers get null both
            // for a missing row and for a failure before the row was read.
            everyWhereDatabase.TVTOptionsEVW tvto = null;
            // Cleared on entry so that a non-null error after the call refers only to this call.
            error = null;
            SqlCeConnection myConnection = null;

            // Masking with Int32.MaxValue clears the sign bit, so the start tick is non-negative;
            // the end tick is masked the same way before subtracting.
            int t0 = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // company_ID is an int and is written straight into the SQL text.
                    String sp = "SELECT * FROM mainOptions WHERE ((mainOptions.company_ID)=" + company_ID + ");";
                    SqlCeCommand myCmd0 = new SqlCeCommand(sp) { Connection = myConnection };
                    // CommandBehavior.CloseConnection ties the connection to the reader, so
                    // closing the reader below also closes the connection and the finally block
                    // then only has to dispose it.
                    SqlCeDataReader myreader0 = myCmd0.ExecuteReader(CommandBehavior.CloseConnection);
                    // Only the first matching row is used; any further rows for the same company
                    // are ignored.
                    if (myreader0.Read())
                    {
                        tvto = new everyWhereDatabase.TVTOptionsEVW();
                        // A SQL NULL column comes back from the indexer as DBNull.Value, whose
                        // ToString is an empty string, so NULL text columns arrive here as "".
                        if (myreader0["tvtoolsLocalDir"] != null)
                        {
                            tvto.tvtoolsLocalDir = myreader0["tvtoolsLocalDir"].ToString();
                        }
                        else
                        {
                            tvto.tvtoolsLocalDir = null;
                        };
                        int j = 0;
                        // Slot j reads columns bufSX(j+1) and bufVX(j+1); for example j = 0 reads
                        // bufSX1 and bufVX1. A missing column makes the indexer throw, which the
                        // outer catch handles, and the partly filled tvto is still returned.
                        for (j = 0; j < tvto.optionsNumber; j++)
                        {
                            String ttp = "bufSX" + (j + 1);
                            if (myreader0[ttp] != null)
                            {
                                tvto.bufSX[j] = myreader0[ttp].ToString();
                            }
                            else
                            {
                                tvto.bufSX[j] = null;
                            };
                            ttp = "bufVX" + (j + 1);
                            if (myreader0[ttp] != null)
                            {
                                string Value = myreader0[ttp].ToString();
                                // The numeric column is read as text and converted by myIntParse,
                                // so whatever that helper returns for empty or malformed text ends
                                // up in the slot.
                                tvto.bufVX[j] = myIntParse(Value);
                            }
                            else
                            {
                                tvto.bufVX[j] = 0;
                            };
                        }

                        // Default for slot 11 (column bufSX12): when it is empty and slot 10
                        // (bufSX11) is set, it is built from slot 10, e.g. "D:/media" becomes
                        // "D:/media/videos". A non-empty slot 11 is never overwritten.
                        if ((tvto.bufSX[11] == null) || (tvto.bufSX[11] == ""))
                        {
                            if ((tvto.bufSX[10] != null) && (tvto.bufSX[10] != ""))
                            {
                                tvto.bufSX[11] = tvto.bufSX[10] + "/videos";
                            }
                        }

                        // The memo columns get their own try so that an exception while reading
                        // them leaves the memos unset but still returns the options read so far,
                        // with ok set.
                        try
                        {
                            string ttp = "bufMemo1";
                            if (myreader0[ttp] != null)
                            {
                                tvto.bufMemo1 = myreader0[ttp].ToString();
                            }
                            else
                            {
                                tvto.bufMemo1 = null;
                            };

                            ttp = "bufMemo2";
                            if (myreader0[ttp] != null)
                            {
                                tvto.bufMemo2 = myreader0[ttp].ToString();
                            }
                            else
                            {
                                tvto.bufMemo2 = null;
                            };
                        }
                        catch
                        {
                            ;
                        };

                        // ok is set only when a row was read. It is not reset to 0 anywhere in
                        // this method, so on a missing row it keeps whatever value it had before.
                        ok = 1;
                    }
                    // Closing the reader also closes the connection, because of
                    // CommandBehavior.CloseConnection.
                    myreader0.Close();
                    myreader0.Dispose();
                }
            }
            catch (Exception e)
            {
                // After an exception tvto is whatever had been built by then: null if the failure
                // came before the row was read, otherwise a partly filled object.
                error = e.Message;
                TVT.AjouteDebug("chargeOptionsCE error=" + error.ToString());
            }
            finally
            {
                // Runs on success and on failure. The State test keeps Close from being called on
                // a connection the reader has already closed.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                // Elapsed milliseconds, e.g. a masked start of 1000 and a masked end of 1250 give
                // 250.
                int t1 = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("chargeOptions: duration of SQL: " + t1.ToString() + "ms");
            }

            return tvto;

        } // chargeOptionsCE (SQL)

        //------------
        public void sauveOptionsCE(everyWhereDatabase.TVTOptionsEVW tvto, int company_ID)
        {

            // Reset so that the caller can test error after the save.
            error = null;
            int i;
            String sp;
            SqlCeConnection myConnection = null;

            int t0 = Environment.TickCount & Int32.MaxValue;

            try
            {

                // on commence par lire si les options de ce poste existent, sinon on les crée
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    // Opened with the write connection string; the same open connection serves the
                    // existence check, the optional INSERT and the UPDATE.
                    myConnection.Open();
                    sp = "SELECT * FROM mainOptions WHERE ((mainOptions.company_ID)=" + company_ID + ");";
                    SqlCeCommand MyCommand1 = new SqlCeCommand(sp);
                    MyCommand1.Connection = myConnection;
                    // Plain ExecuteReader without CloseConnection, so the connection stays open
                    // for the statements that follow.
                    SqlCeDataReader tmpre1 = MyCommand1.ExecuteReader();
                    // When no row exists for the company, a row holding only company_ID is
                    // inserted so that the UPDATE below has a row to change.
                    if (!tmpre1.Read())
                    {
                        TVT.AjouteDebug("cannot find Options in mainOptions Table. ReCreate Options for this company");
                        sp = "INSERT INTO mainOptions([company_ID]) VALUES (";
                        sp = sp + "'" + company_ID + "');";
                        MyCommand1 = new SqlCeCommand(sp);
                        MyCommand1.Connection = myConnection;
                        MyCommand1.ExecuteNonQuery();
                        MyCommand1.Dispose();
                    };
                    tmpre1.Close();
                    tmpre1.Dispose();

                    // One UPDATE covers every column. The ? markers are positional:
                    // tvtoolsLocalDir, then bufSX1..bufSXn, then bufMemo1 and bufMemo2, and the
                    // parameters below are added in exactly that order, so any change to one list
                    // must be mirrored in the other.
                    sp = "UPDATE mainOptions SET ";

                    // pour tous les cas
                    sp += "tvtoolsLocalDir=?,";

                    // mise à jour des Options sur le programme mixte
                    for (i = 0; i < tvto.optionsNumber; i++)
                    {
                        // The integer options are written as quoted literals, not as parameters;
                        // for example bufVX[0] = 5 adds " mainOptions.[bufVX1]='5',".
                        sp = sp + " mainOptions.[bufVX" + (i + 1) + "]='" + tvto.bufVX[i] + "',";
                    }
                    for (i = 0; i < tvto.optionsNumber; i++)
                    {
                        sp = sp + " mainOptions.[bufSX" + (i + 1) + "]=?,";
                    }
                    // The trailing comma left by the loops is followed by the two memo
                    // assignments, so the SET list ends without a dangling comma. The WHERE clause
                    // limits the update to this company's rows.
                    sp = sp + " mainOptions.[bufMemo1]=?,mainOptions.[bufMemo2]=? WHERE ((mainOptions.company_ID)=" + company_ID + ");";
                    MyCommand1 = new SqlCeCommand(sp);

                    // First positional parameter, matching "tvtoolsLocalDir=?"; its declared size
                    // is 50.
                    MyCommand1.Parameters.Add("@tvtoolsLocalDir", SqlDbType.NVarChar, 50).Value = tvto.tvtoolsLocalDir;
                    for (i = 0; i < tvto.optionsNumber; i++)
                    {
                        string pr = "@bufSX" + (i + 1);
                        // A null slot is saved as an empty string rather than as a database NULL.
                        if (tvto.bufSX[i] == null)
                        {
                            MyCommand1.Parameters.Add(pr, SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            MyCommand1.Parameters.Add(pr, SqlDbType.NVarChar, 255).Value = tvto.bufSX[i];
                        };
                    }
                    // An empty or null memo is sent as "" with size 255. Otherwise the size is
                    // (Length + 1) * 2; for example a 100-character memo gets size 202.
                    if ((tvto.bufMemo1 == null) || (tvto.bufMemo1 == ""))
                    {
                        MyCommand1.Parameters.Add("@bufMemo1", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int lg = tvto.bufMemo1.Length;
                        lg++;
                        MyCommand1.Parameters.Add("@bufMemo1", SqlDbType.NVarChar, lg * 2).Value = tvto.bufMemo1;
                    };

                    if ((tvto.bufMemo2 == null) || (tvto.bufMemo2 == ""))
                    {
                        MyCommand1.Parameters.Add("@bufMemo2", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int lg = tvto.bufMemo2.Length;
                        lg++;
                        MyCommand1.Parameters.Add("@bufMemo2", SqlDbType.NVarChar, lg * 2).Value = tvto.bufMemo2;
                    };
                    // The connection is attached only now; the command had been built without one.
                    MyCommand1.Connection = myConnection;
                    MyCommand1.ExecuteNonQuery();
                    MyCommand1.Dispose();
                }
            }
            catch (Exception e)
            {
                // If the INSERT succeeded and the UPDATE then failed, the new row remains with
                // only its key set.
                error = e.Message;
                TVT.AjouteDebug("sauveOptionsCE error=" + error.ToString());
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int t1 = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("sauveOptions: duration of SQL: " + t1.ToString() + "ms");
            }

        } // sauveOptionsCE (SQL)
        //------------
        public TVTUserOptions chargeUserOptionsCE(int userNum)
        {
            // Stays null unless a usersOptions row exists for userNum. Same reading pattern as
            // chargeOptionsCE, but with no tvtoolsLocalDir and no slot 11 default.
            TVTUserOptions tvto = null;
            error = null;

            int t0 = Environment.TickCount & Int32.MaxValue;

            SqlCeConnection myConnection = null;
            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // userNum is an int and is written straight into the SQL text.
                    String sp = "SELECT * FROM usersOptions WHERE ((usersOptions.userNum)=" + userNum + ");";
                    SqlCeCommand myCmd0 = new SqlCeCommand(sp) { Connection = myConnection };
                    // CloseConnection again ties closing the reader to closing the connection.
                    SqlCeDataReader myreader0 = myCmd0.ExecuteReader(CommandBehavior.CloseConnection);
                    if (myreader0.Read())
                    {
                        tvto = new TVTUserOptions();

                        int j = 0;
                        // Slot j reads bufSX(j+1) and bufVX(j+1), using the same DBNull and
                        // myIntParse behavior as in chargeOptionsCE.
                        for (j = 0; j < tvto.optionsNumber; j++)
                        {
                            String ttp = "bufSX" + (j + 1);
                            if (myreader0[ttp] != null)
                            {
                                tvto.bufSX[j] = myreader0[ttp].ToString();
                            }
                            else
                            {
                                tvto.bufSX[j] = null;
                            };
                            ttp = "bufVX" + (j + 1);
                            if (myreader0[ttp] != null)
                            {
                                string Value = myreader0[ttp].ToString();
                                tvto.bufVX[j] = myIntParse(Value);
                            }
                            else
                            {
                                tvto.bufVX[j] = 0;
                            };
                        }
                        // Exceptions while reading the memo columns are swallowed so that the
                        // numbered options are still returned.
                        try
                        {
                            string ttp = "bufMemo1";
                            if (myreader0[ttp] != null)
                            {
                                tvto.bufMemo1 = myreader0[ttp].ToString();
                            }
                            else
                            {
                                tvto.bufMemo1 = null;
                            };

                            ttp = "bufMemo2";
                            if (myreader0[ttp] != null)
                            {
                                tvto.bufMemo2 = myreader0[ttp].ToString();
                            }
                            else
                            {
                                tvto.bufMemo2 = null;
                            };
                        }
                        catch
                        {
                            ;
                        };

                        // Set only when a row was read; it is not reset on a missing row.
                        ok = 1;
                    }
                    myreader0.Close();
                    myreader0.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("chargeUserOptionsCE error=" + error.ToString());
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int t1 = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("chargeUserOptions: duration of SQL: " + t1.ToString() + "ms");
            }

            // Null when no row matched or the read failed before the row; otherwise a filled or
            // partly filled object.
            return tvto;

        } // chargeUserOptions (SQL)

        //------------
        public void sauveUserOptionsCE(TVTUserOptions tvto, int userNum, int BDDID)
        {

            // Reset so that the caller can detect a failure of this call.
            error = null;
            int i;
            String sp;
            SqlCeConnection myConnection = null;

            int t0 = Environment.TickCount & Int32.MaxValue;

            try
            {

                // on commence par lire si les options de ce poste existent, sinon on les crée
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    // Write connection; it stays open for the check, the optional INSERT, the
                    // options UPDATE and the Journal UPDATE.
                    myConnection.Open();
                    sp = "SELECT * FROM usersOptions WHERE ((usersOptions.userNum)=" + userNum + ");";
                    SqlCeCommand MyCommand1 = new SqlCeCommand(sp);
                    MyCommand1.Connection = myConnection;
                    SqlCeDataReader tmpre1 = MyCommand1.ExecuteReader();
                    // The result is kept in a flag so that the reader can be closed before the
                    // INSERT runs on the same connection.
                    int trouve = 0;
                    if (tmpre1.Read())
                    {
                        trouve = 1;
                    };
                    tmpre1.Close();
                    tmpre1.Dispose();
                    // Creates a row holding only userNum so that the UPDATE below always finds a
                    // row.
                    if (trouve == 0)
                    {
                        sp = "INSERT INTO usersOptions([userNum]) VALUES (";
                        sp = sp + "'" + userNum + "');";
                        MyCommand1 = new SqlCeCommand(sp);
                        MyCommand1.Connection = myConnection;
                        MyCommand1.ExecuteNonQuery();
                        MyCommand1.Dispose();
                    };

                    // The bufSX and bufVX assignments are interleaved here, but only the bufSX
                    // entries and the two memos use ? markers. The positional order is therefore
                    // bufSX1..bufSXn, then bufMemo1 and bufMemo2, which is the order the
                    // parameters are added below.
                    sp = "UPDATE usersOptions SET";

                    // mise à jour des Options
                    for (i = 0; i < tvto.optionsNumber; i++)
                    {
                        sp = sp + " usersOptions.[bufSX" + (i + 1) + "]=?,";
                        // Integer option as a quoted literal; e.g. bufVX[2] = 7 adds "
                        // usersOptions.[bufVX3]='7',".
                        sp = sp + " usersOptions.[bufVX" + (i + 1) + "]='" + tvto.bufVX[i] + "',";
                    }
                    sp = sp + " usersOptions.[bufMemo1]=?,usersOptions.[bufMemo2]=? WHERE ((usersOptions.userNum)=" + userNum + ");";
                    MyCommand1 = new SqlCeCommand(sp);
                    for (i = 0; i < tvto.optionsNumber; i++)
                    {
                        string p = "@bufSX" + (i + 1);
                        // A null slot is saved as an empty string.
                        if (tvto.bufSX[i] == null)
                        {
                            MyCommand1.Parameters.Add(p, SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            MyCommand1.Parameters.Add(p, SqlDbType.NVarChar, 255).Value = tvto.bufSX[i];
                        };
                    }
                    // An empty memo is sent as "" with size 255; a non-empty one gets size (Length
                    // + 1) * 2, e.g. 40 characters gives 82.
                    if ((tvto.bufMemo1 == null) || (tvto.bufMemo1 == ""))
                    {
                        MyCommand1.Parameters.Add("@bufMemo1", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int lg = tvto.bufMemo1.Length;
                        lg++;
                        MyCommand1.Parameters.Add("@bufMemo1", SqlDbType.NVarChar, lg * 2).Value = tvto.bufMemo1;
                    };

                    if ((tvto.bufMemo2 == null) || (tvto.bufMemo2 == ""))
                    {
                        MyCommand1.Parameters.Add("@bufMemo2", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int lg = tvto.bufMemo2.Length;
                        lg++;
                        MyCommand1.Parameters.Add("@bufMemo2", SqlDbType.NVarChar, lg * 2).Value = tvto.bufMemo2;
                    };
                    MyCommand1.Connection = myConnection;
                    MyCommand1.ExecuteNonQuery();
                    MyCommand1.Dispose();

                    // mise à jour du journal
                    DateTime lex = DateTime.Now;
                    // Local time in a sortable year-month-day hour:minute:second form, written
                    // into the Journal as text.
                    string ss = lex.ToString("yyyy-MM-dd HH:mm:ss");
                    sp = "UPDATE Journal SET";
                    sp = sp + " Journal.[exitDate]='" + ss + "'";
                    // Stamps exitDate on every Journal row whose IDMachine equals BDDID. It runs
                    // only if the options UPDATE did not throw, because an exception jumps
                    // straight to the catch.
                    sp = sp + " WHERE ((Journal.IDMachine)=" + BDDID + ");";
                    MyCommand1 = new SqlCeCommand(sp);
                    MyCommand1.Connection = myConnection;
                    MyCommand1.ExecuteNonQuery();
                    MyCommand1.Dispose();
                }
            }
            catch (Exception e)
            {
                // Some of the three statements may already have been applied when this runs.
                error = e.Message;
                TVT.AjouteDebug("sauveUserOptionsCE error= " + error.ToString());
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int t1 = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("sauveUserOptions: duration of SQL: " + t1.ToString() + "ms");
            }

        } // sauveUserOptionsCE (SQL)

        //-------------------
        public List<Schedule> chercheSemaineCE(DateTime debutJournee, int levelID, int dayNumber, int mode)
        {
            SqlCeConnection myConnection = null;

            int t0 = Environment.TickCount & Int32.MaxValue;

            // The result is returned even on failure. In modes 0 and 2 it holds one entry per day,
            // with null for a day that has no schedule; an unknown mode returns it empty.
            List<Schedule> ls = new List<Schedule>();

            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {


                    myConnection.Open();

                    // Mode 0 walks real calendar days starting at debutJournee.
                    if (mode == 0)
                    {
                        for (int i = 0; i < dayNumber; i++)
                        {
                            Int64 ltt = debutJournee.Ticks;
                            // One day is 24*3600*10000000 ticks of 100 ns, i.e. 864,000,000,000,
                            // which does not fit in an int; casting i to Int64 first makes the
                            // whole product 64-bit.
                            ltt = ltt + (Int64)i * 24 * 3600 * 10000000;
                            DateTime curDate = new DateTime(ltt);
                            // DayOfWeek runs Sunday = 0 .. Saturday = 6.
                            int numeroJour = (int)curDate.DayOfWeek;
                            // Remapped so that Monday = 0 .. Sunday = 6; e.g. Wednesday 3 becomes
                            // 2 and Sunday 0 becomes 6.
                            if (numeroJour == 0) numeroJour = 6; else numeroJour = numeroJour - 1;
                            // Shares this method's open connection; trouveScheduleCE neither opens
                            // nor closes it.
                            Schedule s = trouveScheduleCE(ref myConnection, curDate, numeroJour, levelID);
                            if (s != null)
                            {
                                // si le schedule existe déjà dans la liste ,on ne fait qu'y mettre un pointeur
                                int found = 0;
                                // When the same schedule (same CompteurS) already appears earlier
                                // in the list, it is marked with STypeTrouve 4 and TrouveCompteurS
                                // set to that earlier list index. This overwrites the STypeTrouve
                                // value set by trouveScheduleCE.
                                if (ls.Count > 0)
                                {
                                    for (int j = 0; j < ls.Count; j++)
                                    {
                                        // Days without a schedule are null entries and are skipped
                                        // in the comparison.
                                        if (ls[j] == null) continue;
                                        if (s.CompteurS == ls[j].CompteurS)
                                        {
                                            s.STypeTrouve = 4;
                                            s.TrouveCompteurS = j;
                                            found = 1;
                                            break;
                                        }
                                    }
                                }
                                // Elements are loaded only for the first occurrence of a schedule;
                                // later duplicates rely on the index in TrouveCompteurS.
                                if (found == 0) readAllSElementOfScheduleCE(ref myConnection, s);
                                ls.Add(s);
                            }
                            else
                            {
                                // The null placeholder keeps list positions aligned with days,
                                // which the TrouveCompteurS indices depend on.
                                ls.Add(null);
                            };
                        };
                    }
                    else if (mode == 1)
                    {
                        // Mode 1 uses a single schedule stored under the fixed date 1900-01-01 for
                        // every day.
                        DateTime curDate = new DateTime(1900, 1, 1);
                        // numeroJour -2 skips the weekday lookup, but the generic SType 1 fallback
                        // in trouveScheduleCE still applies.
                        Schedule s = trouveScheduleCE(ref myConnection, curDate, -2, levelID);
                        if (s != null)
                        {
                            readAllSElementOfScheduleCE(ref myConnection, s);
                            ls.Add(s);
                            // Days 2..dayNumber get copies marked 4 that point to index 0, so the
                            // list has dayNumber entries. When no schedule is found, the list
                            // holds a single null regardless of dayNumber.
                            if (dayNumber > 1)
                            {
                                for (int i = 1; i < dayNumber; i++)
                                {
                                    Schedule ss = s.copySchedule();
                                    ss.STypeTrouve = 4;
                                    ss.TrouveCompteurS = 0;
                                    ls.Add(ss);
                                };
                            };
                        }
                        else
                        {
                            ls.Add(null);
                        };
                    }
                    else if (mode == 2)
                    {
                        // on commence à la bonne date (on suppose un lundi par défaut)
                        int j0 = 0;
                        // Mode 2 reads a weekly template stored under 1900-02-01 (Monday) through
                        // 1900-02-07 (Sunday); debutJournee picks the starting weekday, and any
                        // other value starts at Monday.
                        if (debutJournee == new DateTime(1900, 2, 1)) j0 = 0;
                        if (debutJournee == new DateTime(1900, 2, 2)) j0 = 1;
                        if (debutJournee == new DateTime(1900, 2, 3)) j0 = 2;
                        if (debutJournee == new DateTime(1900, 2, 4)) j0 = 3;
                        if (debutJournee == new DateTime(1900, 2, 5)) j0 = 4;
                        if (debutJournee == new DateTime(1900, 2, 6)) j0 = 5;
                        if (debutJournee == new DateTime(1900, 2, 7)) j0 = 6;
                        for (int i = 0; i < dayNumber; i++)
                        {
                            // Wraps around the week; e.g. j0 = 5 and dayNumber = 4 give j = 5, 6,
                            // 0, 1, i.e. template dates 1900-02-06, 07, 01 and 02.
                            int j = (j0 + i) % 7;
                            DateTime curDate = new DateTime(1900, 2, j + 1);
                            // Exact template date first; with numeroJour -2 the weekday lookup is
                            // skipped, and only the SType 1 fallback remains.
                            Schedule s = trouveScheduleCE(ref myConnection, curDate, -2, levelID);
                            if (s != null)
                            {
                                // si le schedule existe déjà dans la liste ,on ne fait qu'y mettre un pointeur
                                int found = 0;
                                // Same duplicate handling as mode 0: a repeated CompteurS points
                                // to the earlier list index and its elements are not read again.
                                if (ls.Count > 0)
                                {
                                    for (int k = 0; k < ls.Count; k++)
                                    {
                                        if (ls[k] == null) continue;
                                        if (s.CompteurS == ls[k].CompteurS)
                                        {
                                            s.STypeTrouve = 4;
                                            s.TrouveCompteurS = k;
                                            found = 1;
                                            break;
                                        }
                                    }
                                }
                                if (found == 0) readAllSElementOfScheduleCE(ref myConnection, s);
                                ls.Add(s);
                            }
                            else
                            {
                                ls.Add(null);
                            };
                        };
                    };
                };
            }
            catch (Exception e)
            {
                // Entries added before the exception stay in the returned list.
                error = e.Message;
                TVT.AjouteDebug("dans ChercheSemaine Error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int t1 = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("chercheSemaine: duration of SQL: " + t1.ToString() + "ms");
            }

            return ls;
        } // chercheSemaineCE (SQL)

        //-----------
        public void modifieScheduleDemoCE(int id)
        {

            SqlCeConnection myConnection = null;
            int t0 = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    DateTime d = new DateTime();
                    d = DateTime.Now;
                    // DayOfWeek gives Sunday = 0, which is changed to 7 so that Monday = 1 ..
                    // Sunday = 7.
                    int i = (int)d.DayOfWeek;
                    if (i == 0) i = 7;
                    // Maps today onto the weekly template dates used by mode 2 of
                    // chercheSemaineCE; e.g. Tuesday (2) gives 1900-02-02.
                    d = new DateTime(1900, 2, i);
                    string q = d.ToString("yyyy-MM-dd");
                    // Moves schedule id onto today's template slot by rewriting its SDay.
                    SqlCeCommand myCmd5 = new SqlCeCommand("UPDATE Schedules SET" +
                        " Schedules.[SDay]='" + q + "'" +
                        " WHERE ((Schedules.CompteurS)=" + id + ");");
                    myCmd5.Connection = myConnection;
                    myCmd5.ExecuteNonQuery();
                    myCmd5.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("modifieScheduleDemo:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int t1 = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("modifieScheduleDemo: duration of SQL: " + t1.ToString() + "ms");
            }

            return;

        } // modifieScheduleDemoCE (SQL)

        //------------
        public int trouveSiScheduleExisteCE(DateTime date1, int levelID, bool mustDelete)
        {
            // 0 means no matching schedule, and is also returned when the lookup throws.
            int existingCompteur = 0;
            SqlCeConnection myConnection = null;

            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Looks only for an exact SDay and SLevel match; no weekday or generic
                    // fallback is tried.
                    String sp = "SELECT TOP 1 Schedules.* FROM Schedules WHERE (((Schedules.SDay)='" + date1.ToString("yyyy-MM-dd") + "') AND ((Schedules.SLevel)=" +levelID+ ") );";
                    SqlCeCommand myCmd = new SqlCeCommand(sp) { Connection = myConnection };
                    SqlCeDataReader myreader = myCmd.ExecuteReader();
                    if (myreader.Read())
                    {
                        // When readScheduleCE returns null, existingCompteur stays 0 and nothing
                        // is deleted.
                        Schedule s = readScheduleCE(myreader);
                        if (s != null)
                        {
                            existingCompteur = s.CompteurS;
                        };
                    }
                    myreader.Close();
                    myreader.Dispose();

                    // The deletion runs on a fresh connection opened with myConnectionString
                    // instead of the read connection used for the lookup; the finally block then
                    // closes that new connection.
                    if (mustDelete && existingCompteur != 0)
                    {
                        if (myConnection.State == ConnectionState.Open) myConnection.Close();
                        myConnection.Dispose();
                        myConnection = new SqlCeConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            detruitScheduleCE(ref myConnection, existingCompteur);
                        }

                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("trouveSiScheduleExisteCE error=" + error.ToString());
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            // The id of the found schedule is returned even when it has just been deleted.
            return existingCompteur;

        } // trouveSiScheduleExisteCE (SQL)
        //-------------------
        public Schedule trouveScheduleCE(ref SqlCeConnection myConnection, DateTime curDate, int numeroJour, int levelID)
        {
            // The caller owns myConnection, which must already be open; this method runs several
            // readers on it and never closes it.
            Schedule s = null;

            try
            {
                // SDay is compared as text in yyyy-MM-dd form, so the <= comparisons below order
                // correctly by date.
                string ds0 = curDate.ToString("yyyy-MM-dd");


                // teste si il ya un schedule qui correspond à la date du jour

                if (s == null)
                {
                    // Step 1: a schedule stored for exactly this date and level.
                    String sp = "SELECT TOP 1 Schedules.* FROM Schedules WHERE (((Schedules.SDay)='" + ds0 + "') AND ((Schedules.SLevel)=" + levelID + ") ) ORDER BY Schedules.SDay DESC;";
                    SqlCeCommand myCmd5 = new SqlCeCommand(sp) { Connection = myConnection };
                    SqlCeDataReader myreader5 = myCmd5.ExecuteReader();
                    if (myreader5.Read())
                    {
                        s = readScheduleCE(myreader5);
                    }
                    myreader5.Close();
                    myreader5.Dispose();

                    // si ce schedule contient une référence à un schedule par défault (et dans ce cas que les medias est vide) on remplace
                    if (s != null && s.SDefaultSchedule != 0)
                    {
                        // An exact-date row with SDefaultSchedule set is replaced by the schedule
                        // it refers to. STypeTrouve 1 marks this case, and TrouveCompteurS keeps
                        // the CompteurS of the referring row; chercheSemaineCE instead stores a
                        // list index there for duplicates.
                        int trouveCompteurS = s.CompteurS;
                        myCmd5 = new SqlCeCommand("SELECT Schedules.* FROM Schedules WHERE (((Schedules.CompteurS)=" + s.SDefaultSchedule + "));")
                        {
                            Connection = myConnection
                        };
                        myreader5 = myCmd5.ExecuteReader();
                        if (myreader5.Read())
                        {
                            s = readScheduleCE(myreader5);
                            s.STypeTrouve = 1;
                            s.TrouveCompteurS = trouveCompteurS;
                        }
                        else
                        {
                            // When the referenced schedule is missing, error is set and s becomes
                            // null, so the later steps still get a chance to find one.
                            error = "DB ERROR (trouveScheduleCourant): cannot find schedule id:" + s.SDefaultSchedule;
                            s = null;
                        }
                        myreader5.Close();
                        myreader5.Dispose();
                    }

                }

                // teste si il ya un schedule qui correspond au jour de la semaine concerné mais ne fonctionne que dans le passé par rapport à maintenant
                if ((s == null) && (numeroJour != -2))
                {
                    // Step 2: weekday schedules use SType = 2 + numeroJour, e.g. Monday 0 gives 2
                    // and Sunday 6 gives 8. The latest such row dated on or before curDate wins.
                    int ja = 2 + numeroJour;
                    String sp = "SELECT TOP 1 Schedules.* FROM Schedules WHERE (((Schedules.SDay)<='" + ds0 + "') AND ((Schedules.SType)=" + ja + ")  AND ((Schedules.SLevel)=" + levelID + "))ORDER BY Schedules.SDay DESC;";
                    SqlCeCommand myCmd6 = new SqlCeCommand(sp) { Connection = myConnection };
                    SqlCeDataReader myreader6 = myCmd6.ExecuteReader();
                    if (myreader6.Read())
                    {
                        s = readScheduleCE(myreader6);
                        if (s != null)
                        {
                            s.STypeTrouve = 2;
                            // An SDValid of 1901-01-01 means no expiry. Any other SDValid earlier
                            // than curDate discards the match, and step 3 then runs.
                            DateTime ddValid = new DateTime(1901, 1, 1);

                            // on teste si ce schedule a trop expiré ou pas...
                            if (s.SDValid != ddValid && s.SDValid < curDate) s = null; // on enlève ce schedule qui a été trouvé trop vieux...
                        }
                    }
                    myreader6.Close();
                    myreader6.Dispose();

                }
                // Step 3: the latest generic SType 1 schedule dated on or before curDate. It runs
                // whenever nothing usable was found, including when numeroJour is -2.
                if (s == null)
                {
                    String sp = "SELECT TOP 1 Schedules.* FROM Schedules WHERE (((Schedules.SDay)<='" + ds0 + "') AND ((Schedules.SType)=1)  AND ((Schedules.SLevel)=" + levelID + "))ORDER BY Schedules.SDay DESC;";
                    SqlCeCommand myCmd5 = new SqlCeCommand(sp) { Connection = myConnection };
                    SqlCeDataReader myreader5 = myCmd5.ExecuteReader();
                    if (myreader5.Read())
                    {
                        s = readScheduleCE(myreader5);
                        if (s != null)
                        {
                            // STypeTrouve 3 marks a generic fallback; the same expiry rule as step
                            // 2 applies.
                            s.STypeTrouve = 3;
                            DateTime ddValid = new DateTime(1901, 1, 1);

                            // on teste si ce schedule a trop expiré ou pas...
                            if (s.SDValid != ddValid && s.SDValid < curDate) s = null; // on enlève ce schedule qui a été trouvé trop vieux...
                        }
                    }
                    myreader5.Close();
                    myreader5.Dispose();
                }

            }
            catch (Exception e)
            {
                // Whatever s held when the exception occurred is returned.
                error = e.Message;
                TVT.AjouteDebug("trouveScheduleCE error=" + error.ToString());
            }
            return s;
        } // trouveScheduleCE (SQL)

        //---------------
        public void updateMediaItemsEncodedCE(int compteur, int level)
        {

            // Sets the encoded column of one MediaItems row to level. Failures are only logged;
            // the error field is left untouched.
            SqlCeConnection myConnection = null;
            int t0 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Both values are ints written into the SQL text; only rows whose compteur
                    // equals the given value are changed.
                    SqlCeCommand myCmd5 = new SqlCeCommand("UPDATE MediaItems SET MediaItems.[encoded]='" + level + "' WHERE ((MediaItems.[compteur])=" + compteur + ");");
                    myCmd5.Connection = myConnection;
                    myCmd5.ExecuteNonQuery();
                    myCmd5.Dispose();
                }
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("updateMediaItemsEncodedCE error: " + e.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            return;

        } // updateMediaItemsEncodedCE (SQL)

    }
}
