/*
 * Reads and writes rows of a SQL Server Compact database: media items (MediasI), log and count
 * rows (BesatLogs, Besat), the Computers table and the per-company mainOptions row. Each method
 * except DoesTableExistCE opens its own SqlCeConnection from the shared myConnectionString, runs
 * one or a few commands, and closes it in finally, so no connection is held between calls. Those
 * methods do not throw to the caller: the exception message goes into the ref errorT string and
 * the method returns an empty or partial list, 0, false or null. Most methods do nothing unless
 * the shared ok field is 1, and chargeOptionsCE sets it to 1 after reading an options row, so
 * options must be loaded before the other calls here do any work.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Collections.Generic;

namespace everyWhereDatabase
{
    public partial class TVToolsEveryWhereDatabase
    {
        /// <summary>
        /// Returns every MediasI row sorted by Title, one TVToolsResponseMediasIEVW per row. When
        /// ok is not 1 it returns an empty list without touching errorT. On an exception it returns
        /// the rows read so far and puts the message in errorT, so an empty list alone does not
        /// tell success from failure.
        /// </summary>
        public List<TVToolsResponseMediasIEVW> getMediasIListCE(int status, ref string errorT)
        {
            List<TVToolsResponseMediasIEVW> Datas = new List<TVToolsResponseMediasIEVW>();
            SqlCeConnection myConnection = null;

            if (ok != 1)
            {
                return Datas;
            }

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // SELECT * is read by ordinal below, so the column order of MediasI must match
                    // indexes 0 to 10: compteur, idTVT, Title, filename, startD, endD, maxCount
                    // and param1 to param4.
                    String querry = "SELECT * FROM MediasI ORDER BY MediasI.Title;";
                    SqlCeCommand cmd = new SqlCeCommand(querry);

                    cmd.Connection = myConnection;
                    SqlCeDataReader myReader = cmd.ExecuteReader();

                    while (myReader.Read())
                    {
                        // create TVToolsResponseMediasIEVW and add to list
                        TVToolsResponseMediasIEVW responseLogin = new TVToolsResponseMediasIEVW();
                        // Each column is copied only when it is not NULL; a NULL leaves the field
                        // as the new object starts with it.
                        if (!myReader.IsDBNull(0))
                        {
                            responseLogin.compteur = myReader.GetInt32(0);
                        }
                        if (!myReader.IsDBNull(1))
                        {
                            responseLogin.idTVT = myReader.GetInt32(1);
                        }
                        if (!myReader.IsDBNull(2))
                        {
                            responseLogin.Title = myReader.GetString(2);
                        }
                        if (!myReader.IsDBNull(3))
                        {
                            responseLogin.filename = myReader.GetString(3);
                        }
                        if (!myReader.IsDBNull(4))
                        {
                            responseLogin.startD = myReader.GetDateTime(4);
                        }
                        if (!myReader.IsDBNull(5))
                        {
                            responseLogin.endD = myReader.GetDateTime(5);
                        }
                        if (!myReader.IsDBNull(6))
                        {
                            responseLogin.maxCount = myReader.GetInt32(6);
                        }
                        if (!myReader.IsDBNull(7))
                        {
                            responseLogin.param1 = myReader.GetString(7);
                        }
                        if (!myReader.IsDBNull(8))
                        {
                            responseLogin.param2 = myReader.GetString(8);
                        }
                        if (!myReader.IsDBNull(9))
                        {
                            responseLogin.param3 = myReader.GetString(9);
                        }
                        if (!myReader.IsDBNull(10))
                        {
                            responseLogin.param4 = myReader.GetString(10);
                        }
                        Datas.Add(responseLogin);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                errorT = ex.Message;
            }
            finally
            {
                // Open may have thrown and left the connection closed, so Close is called only on
                // an open connection, while Dispose runs in both cases.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }

            return Datas;
        }

        //--------------------------
        public int insertMediasICE(TVToolsResponseMediasIEVW computer, ref string errorT)
        {
            SqlCeConnection myConnection = null;
            int counterID = 0;


            if (ok != 1)
            {
                return 0;
            }

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // The column list and the VALUES list are built in step: idTVT, Title,
                    // filename, maxCount, param1 to param4, then startD and endD only when they
                    // have a value. A null date leaves that column out of the insert entirely.
                    String querry =
                        "INSERT INTO MediasI([idTVT],[Title],[filename],[maxCount],[param1],[param2],[param3],[param4]";
                    // No compteur as Auto number
                    if (computer.startD != null)
                    {
                        querry += ",[startD]";
                    }
                    if (computer.endD != null)
                    {
                        querry += ",[endD]";
                    }
                    querry += ") VALUES (";
                    // idTVT and maxCount go into the text as quoted literals, while the six string
                    // fields use ? markers filled from the parameters added below.
                    querry += "'" + computer.idTVT.ToString() + "',";
                    querry += "?,";
                    querry += "?,";
                        
                    querry += "'" + computer.maxCount.ToString() + "',";
                    querry += "?,";
                    querry += "?,";
                    querry += "?,";
                    querry += "?";
                    if (computer.startD != null)
                    {
                        DateTime bufD = (DateTime)computer.startD;
                        // The date is written to the minute, so seconds are dropped here, while
                        // saveMediasICE writes them.
                        string bufS = bufD.ToString("yyyy-MM-dd HH:mm");
                        querry += ",'" + bufS + "'";
                    }
                    if (computer.endD != null)
                    {
                        DateTime bufD = (DateTime)computer.endD;
                        string bufS = bufD.ToString("yyyy-MM-dd HH:mm");
                        querry += ",'" + bufS + "'";
                    }
                    querry += ");";

                    SqlCeCommand cmd = new SqlCeCommand(querry);


                    // The ? markers are matched by position, so the Add calls must follow the
                    // marker order: Title, filename, param1, param2, param3, param4. A null or
                    // empty value is sent as an empty string with size 255. Otherwise the size is
                    // twice the length plus one, so a 10-character Title gives 2 × 11 = 22.
                    if (computer.Title == null || computer.Title == "")
                    {
                        cmd.Parameters.Add("@Title", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int inpLen = computer.Title.Length;
                        inpLen++;
                        cmd.Parameters.Add(
                            "@Title", SqlDbType.NVarChar, inpLen * 2).
                            Value = computer.Title;
                    }

                    if (computer.filename == null || computer.filename == "")
                    {
                        cmd.Parameters.Add("@filename", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int inpLen = computer.filename.Length;
                        inpLen++;
                        cmd.Parameters.Add(
                            "@filename", SqlDbType.NVarChar, inpLen * 2).
                            Value = computer.filename;
                    }

                    if (computer.param1 == null || computer.param1 == "")
                    {
                        cmd.Parameters.Add("@param1", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int inpLen = computer.param1.Length;
                        inpLen++;
                        cmd.Parameters.Add(
                            "@param1", SqlDbType.NVarChar, inpLen * 2).
                            Value = computer.param1;
                    }



                    if (computer.param2 == null || computer.param2 == "")
                    {
                        cmd.Parameters.Add("@param2", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int inpLen = computer.param2.Length;
                        inpLen++;
                        cmd.Parameters.Add(
                            "@param2", SqlDbType.NVarChar, inpLen * 2).
                            Value = computer.param2;
                    }

                    if (computer.param3 == null || computer.param3 == "")
                    {
                        cmd.Parameters.Add("@param3", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int inpLen = computer.param3.Length;
                        inpLen++;
                        cmd.Parameters.Add(
                            "@param3", SqlDbType.NVarChar, inpLen * 2).
                            Value = computer.param3;
                    }


                    if (computer.param4 == null || computer.param4 == "")
                    {
                        cmd.Parameters.Add("@param4", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int inpLen = computer.param4.Length;
                        inpLen++;
                        cmd.Parameters.Add(
                            "@param4", SqlDbType.NVarChar, inpLen * 2).
                            Value = computer.param4;
                    }



                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();

                    // @@Identity is read on the same still-open connection right after the insert,
                    // which is what links it to the row just added, so this must run before the
                    // connection is closed.
                    querry = "Select @@Identity";
                    cmd.CommandText = querry;
                    counterID = Convert.ToInt32(cmd.ExecuteScalar());

                    cmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                errorT = ex.Message;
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

            return (counterID); // if errorT -> result will be 0
        }

        /// <summary>
        /// Updates the MediasI row whose compteur equals computer.compteur with the object's other
        /// fields. It returns true once the UPDATE runs without an exception, even when no row has
        /// that compteur and nothing changes.
        /// </summary>
        public bool saveMediasICE(TVToolsResponseMediasIEVW computer, ref string errorT)
        {
            SqlCeConnection myConnection = null;
            bool res = false;

            if (ok != 1)
            {
                return res;
            }

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    String querry = "UPDATE MediasI SET [idTVT]="
                        + computer.idTVT.ToString()
                        + ",[Title]=?,[filename]=?";
                    // A null startD or endD is left out of the SET list, so the stored date keeps
                    // its old value; dates written here include seconds.
                    if (computer.startD != null)
                    {
                        DateTime bufD = (DateTime)computer.startD;
                        string bufS = bufD.ToString("yyyy-MM-dd HH:mm:ss");
                        querry += ",[startD]='" + bufS + "'";
                    }
                    if (computer.endD != null)
                    {
                        DateTime bufD = (DateTime)computer.endD;
                        string bufS = bufD.ToString("yyyy-MM-dd HH:mm:ss");
                        querry += ",[endD]='" + bufS + "'";
                    }
                    // maxCount is quoted like the other literals. The four param markers follow
                    // Title and filename, so the marker order is Title, filename, param1 to
                    // param4, and the Add calls below must keep that order.
                    querry += ",[maxCount]='" + computer.maxCount.ToString() + "',[param1]=?,[param2]=?,[param3]=?,[param4]=?";

                    querry += " WHERE (([compteur])="
                        + computer.compteur.ToString()
                        + ");";

                    SqlCeCommand cmd = new SqlCeCommand(querry);

                    // Same sizing as in insertMediasICE: null or empty goes as an empty string
                    // with size 255, anything else with size 2 × (length + 1).
                    if (computer.Title == null || computer.Title == "")
                    {
                        cmd.Parameters.Add("@Title", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int inpLen = computer.Title.Length;
                        inpLen++;
                        cmd.Parameters.Add(
                            "@Title", SqlDbType.NVarChar, inpLen * 2).
                            Value = computer.Title;
                    }

                    if (computer.filename == null || computer.filename == "")
                    {
                        cmd.Parameters.Add("@filename", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int inpLen = computer.filename.Length;
                        inpLen++;
                        cmd.Parameters.Add(
                            "@filename", SqlDbType.NVarChar, inpLen * 2).
                            Value = computer.filename;
                    }

                    if (computer.param1 == null || computer.param1 == "")
                    {
                        cmd.Parameters.Add("@param1", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int inpLen = computer.param1.Length;
                        inpLen++;
                        cmd.Parameters.Add(
                            "@param1", SqlDbType.NVarChar, inpLen * 2).
                            Value = computer.param1;
                    }



                    if (computer.param2 == null || computer.param2 == "")
                    {
                        cmd.Parameters.Add("@param2", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int inpLen = computer.param2.Length;
                        inpLen++;
                        cmd.Parameters.Add(
                            "@param2", SqlDbType.NVarChar, inpLen * 2).
                            Value = computer.param2;
                    }

                    if (computer.param3 == null || computer.param3 == "")
                    {
                        cmd.Parameters.Add("@param3", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int inpLen = computer.param3.Length;
                        inpLen++;
                        cmd.Parameters.Add(
                            "@param3", SqlDbType.NVarChar, inpLen * 2).
                            Value = computer.param3;
                    }

                    if (computer.param4 == null || computer.param4 == "")
                    {
                        cmd.Parameters.Add("@param4", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int inpLen = computer.param4.Length;
                        inpLen++;
                        cmd.Parameters.Add(
                            "@param4", SqlDbType.NVarChar, inpLen * 2).
                            Value = computer.param4;
                    }


                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();

                    cmd.Dispose();
                    // res becomes true only after ExecuteNonQuery returns, so any exception leaves
                    // it false.
                    res = true;
                }
            }
            catch (Exception ex)
            {
                errorT = ex.Message;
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

            return (res); // if errorT -> result will be false
        }


        /// <summary>
        /// Reads BesatLogs rows filtered by the two ids, with 0 acting as "no filter" only in the
        /// combinations chosen below. It returns null when ok is not 1, but an empty or partial
        /// list with errorT set on failure, so callers must handle both.
        /// </summary>
        public List<TVToolsResponseSubMediasIEVW> chercheBesatLogsCE(int idME, int idSEI,  ref string errorT)
        {
            SqlCeConnection myConnection = null;
            if (ok != 1)
            {
                return null;
            }

            List<TVToolsResponseSubMediasIEVW> listSubMs = new List<TVToolsResponseSubMediasIEVW>();

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    String querry = "";
                    // When both ids are 0 the whole table is read. When only idSEI is 0 the filter
                    // is on idMEI alone. Any non-zero idSEI filters on both, so idME 0 with idSEI
                    // 5 matches only rows whose idMEI is 0.
                    if ((idME == 0) && (idSEI == 0))
                    {
                        querry = "SELECT * FROM BesatLogs;";
                    }
                    else if (idSEI == 0)
                    {
                        querry = "SELECT * FROM BesatLogs WHERE ((BesatLogs.idMEI)=" +
                            idME.ToString() + ");";
                    }
                    else
                    {
                        querry = "SELECT * FROM BesatLogs WHERE (((BesatLogs.idMEI)=" +
                            idME.ToString() + ") AND ((BesatLogs.idSEI)=" + idSEI.ToString() + "));";
                    }

                    SqlCeCommand cmd = new SqlCeCommand(querry);

                    cmd.Connection = myConnection;
                    SqlCeDataReader myReader = cmd.ExecuteReader();

                    while (myReader.Read())
                    {
                        // create TVToolsResponseSubMediasIEVW and add to list
                        TVToolsResponseSubMediasIEVW responseLogin = new TVToolsResponseSubMediasIEVW();
                        // Columns are read by ordinal 0 to 4 into compteur, idMediasI, idComputer,
                        // startD and maxCount, so this depends on the column order of BesatLogs.
                        if (!myReader.IsDBNull(0))
                        {
                            responseLogin.compteur = myReader.GetInt32(0);
                        }
                        if (!myReader.IsDBNull(1))
                        {
                            responseLogin.idMediasI = myReader.GetInt32(1);
                        }
                        if (!myReader.IsDBNull(2))
                        {
                            responseLogin.idComputer = myReader.GetInt32(2);
                        }
                        if (!myReader.IsDBNull(3))
                        {
                            responseLogin.startD = myReader.GetDateTime(3);
                        }
                        if (!myReader.IsDBNull(4))
                        {
                            responseLogin.maxCount = myReader.GetInt32(4);
                        }
                        listSubMs.Add(responseLogin);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                errorT = ex.Message;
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

            return listSubMs;

        }

        /// <summary>
        /// Adds one BesatLogs row holding idMEI, idSEI, the given time and mode. Nothing is
        /// returned, and a failure shows only in errorT.
        /// </summary>
        public void metBesatLogsCE(int idME, int idSEI, DateTime dt, int mode,  ref string errorT)
        {
            SqlCeConnection myConnection = null;

            if (ok != 1)
            {
                return;
            }

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    String querry =
                        "INSERT INTO BesatLogs([idMEI],[idSEI],[dateDiff],[mode]) VALUES (" +
                        "'" + idME.ToString() + "'," +
                        "'" + idSEI.ToString() + "'," ;
                    // The time is written to the minute with seconds dropped, as a quoted literal.
                    string bufS = dt.ToString("yyyy-MM-dd HH:mm");
                    querry +=
                        "'" + bufS + "'," +
                        "'" + mode.ToString() + "');";

                    SqlCeCommand cmd = new SqlCeCommand(querry);
                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();

                    cmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                errorT = ex.Message;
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
        }
        //--------------------------
        public void metBesatInfosCE(int mode, int idME, int nbreP, int idSEI, int nbreR,  ref string errorT)
        {
            SqlCeConnection myConnection = null;

            if (ok != 1)
            {
                return;
            }

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    //  if record exists, then just update; if not add new record

                    String querry = "";
                    // The lookup and the write run on one connection, and the reader from this
                    // query is still open while the UPDATE or INSERT executes.
                    querry = "SELECT * FROM Besat WHERE (((Besat.idMEI)=" +
                        idME.ToString() + ") AND ((Besat.idSEI)=" + idSEI.ToString() + "));";

                    SqlCeCommand cmd = new SqlCeCommand(querry);

                    cmd.Connection = myConnection;
                    SqlCeDataReader myReader = cmd.ExecuteReader();

                    // should return one or zero item only
                    if (myReader.Read())
                    {
                        int IDBesat = 0;
                        if (!myReader.IsDBNull(0))
                        {
                            IDBesat = myReader.GetInt32(0);
                        }

                        // A key of 0 or NULL counts as not found: nothing is written and errorT
                        // gets a message, although no exception occurs.
                        if (IDBesat != 0)
                        {
                            querry = "UPDATE Besat SET Besat.[nbreP]='" + nbreP.ToString() +
                                "', Besat.[nbreR]='" + nbreR.ToString() +
                                  "' WHERE ((Besat.compteur)=" + IDBesat.ToString() + ");";

                            SqlCeCommand cmd2 = new SqlCeCommand(querry);

                            cmd2.Connection = myConnection;
                            cmd2.ExecuteNonQuery();

                            cmd2.Dispose();
                        }
                        else
                        {
                            errorT = "metBesatInfosCE: cannot find compteur!";
                        }
                    }
                    else
                    {
                        // No row exists for the pair, so it is inserted with both counts.
                        querry =
                            "INSERT INTO Besat([idMEI],[idSEI],[nbreP],[nbreR]) VALUES (" +
                            "'" + idME.ToString() + "'," +
                            "'" + idSEI.ToString() + "'," +
                            "'" + nbreP.ToString() + "'," +
                            "'" + nbreR.ToString() + "');";

                        SqlCeCommand cmd2 = new SqlCeCommand(querry);

                        cmd2.Connection = myConnection;
                        cmd2.ExecuteNonQuery();

                        cmd2.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                errorT = ex.Message;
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
        }
        /// <summary>
        /// Looks up the Besat row for (idME, idSEI) and copies its nbreP and nbreR into the ref
        /// arguments, returning true when a row exists. With no row it returns false and leaves
        /// both values as passed. A value that does not parse also leaves the caller's value in
        /// place: a NULL column reads as DBNull, whose ToString is an empty string, Int32.Parse("")
        /// throws, and the empty catch ignores it.
        /// </summary>
        public bool chercheBesatInfosCE(int mode, int idME, ref int nbreP, int idSEI, ref int nbreR, ref string errorT)
        {
            SqlCeConnection myConnection = null;
            if (ok != 1)
            {
                return false;
            }
            bool res = false;

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    String querry = "";
                    querry = "SELECT * FROM Besat WHERE (((Besat.idMEI)=" +
                        idME.ToString() + ") AND ((Besat.idSEI)=" + idSEI.ToString() + "));";

                    SqlCeCommand cmd = new SqlCeCommand(querry);

                    cmd.Connection = myConnection;
                    SqlCeDataReader myReader = cmd.ExecuteReader();

                    // should return one or zero item only
                    if (myReader.Read())
                    {
                        res = true;

                        string bufS = "";
                        bufS = myReader["nbreP"].ToString();
                        try
                        {
                            nbreP = Int32.Parse(bufS);
                        }
                        catch
                        {
                        }
                        bufS = myReader["nbreR"].ToString();
                        try
                        {
                            nbreR = Int32.Parse(bufS);
                        }
                        catch
                        {
                        }
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                errorT = ex.Message;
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

            return res;
        }

        /// <summary>
        /// Builds a list of nbreP, nbreR and idMEI results for the given idSEI. It then adds rows
        /// with idSEI 0 for any idMEI not already found. ids limits the result to those idMEI
        /// values, and a null or empty ids means all. Returns null when ok is not 1, and a partial
        /// list with errorT set on failure.
        /// </summary>
        public List<besatResult> chercheBesatInfosFullCE(int idSEI, List<int> ids, ref string errorT)
        {
            SqlCeConnection myConnection = null;
            if (ok != 1)
            {
                return null;
            }

            List<besatResult> ress = new List<besatResult>();

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    String querry = "";
                    querry = "SELECT * FROM Besat WHERE ((Besat.idSEI)=" + idSEI.ToString() + ");";

                    SqlCeCommand cmd = new SqlCeCommand(querry);

                    cmd.Connection = myConnection;
                    SqlCeDataReader myReader = cmd.ExecuteReader();

                    // we key medias by idMEI
                    while (myReader.Read())
                    {
                        // Each numeric column is parsed from its text form. A NULL or unparsable
                        // value leaves that field as the new besatResult holds it.
                        besatResult bufRes = new besatResult();

                        string bufS = "";
                        bufS = myReader["nbreP"].ToString();
                        try
                        {
                            bufRes.nbreP = Int32.Parse(bufS);
                        }
                        catch
                        {
                        }
                        bufS = myReader["nbreR"].ToString();
                        try
                        {
                            bufRes.nbreR = Int32.Parse(bufS);
                        }
                        catch
                        {
                        }
                        bufS = myReader["idMEI"].ToString();
                        try
                        {
                            bufRes.idME = Int32.Parse(bufS);
                        }
                        catch
                        {
                        }
                        // The row is kept only if its idME appears in ids, found by a linear scan,
                        // or when ids is null or empty.
                        bool found = false;
                        if ((ids != null) && (ids.Count > 0))
                        {
                            for (int i = 0; i < ids.Count; i++)
                            {
                                if (ids[i] == bufRes.idME)
                                {
                                    found = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            found = true; 
                        }
                        if (found)
                        {
                            ress.Add(bufRes);
                        }

                    }
                    // then we add all instances idSEI==0
                    querry = "SELECT * FROM Besat WHERE ((Besat.idSEI)=0);";

                    // Second pass, on the same connection, over the rows with idSEI 0; these serve
                    // any idMEI that had no row for the requested idSEI.
                    cmd = new SqlCeCommand(querry);

                    cmd.Connection = myConnection;
                    myReader = cmd.ExecuteReader();


                    while (myReader.Read())
                    {
                        besatResult bufRes = new besatResult();

                        string bufS = "";
                        bufS = myReader["nbreP"].ToString();
                        try
                        {
                            bufRes.nbreP = Int32.Parse(bufS);
                            // nbreR is copied from nbreP for these rows. If nbreP does not parse,
                            // both keep their starting values.
                            bufRes.nbreR = bufRes.nbreP; // to make it valid
                        }
                        catch
                        {
                        }
                        bufS = myReader["idMEI"].ToString();
                        try
                        {
                            bufRes.idME = Int32.Parse(bufS);
                        }
                        catch
                        {
                        }

                        bool found = false;
                        if ((ids != null) && (ids.Count > 0))
                        {
                            for (int i = 0; i < ids.Count; i++)
                            {
                                if (ids[i] == bufRes.idME)
                                {
                                    found = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            found = true;
                        }
                        if (found)
                        {
                            // but only if we dont have same as selected already
                            if (ress.Count > 0)
                            {
                                for (int i = 0; i < ress.Count; i++)
                                {
                                    if (ress[i].idME == bufRes.idME)
                                    {
                                        found = false;
                                        break;
                                    }
                                }
                            }
                            if (found)
                            {
                                ress.Add(bufRes);
                            }
                        }

                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                errorT = ex.Message;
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

            return ress;
        }

        /// <summary>
        /// Finds Computers rows whose Level equals scheduleLevel. It returns the counterID of the
        /// first row, sets name to that row's PCName, and adds the number of matching rows to nbre.
        /// nbre is incremented rather than reset, so the caller must pass 0 for a plain count: 3
        /// matches with nbre 0 on entry leave nbre at 3. Returns 0 when nothing matches, ok is not
        /// 1 or the query fails.
        /// </summary>
        public int chercheDiffuseurForCurrentScheduleLevelCE(int scheduleLevel, 
                ref string name, ref int nbre,  ref string errorT)
        {
            SqlCeConnection myConnection = null;

            if (ok != 1)
            {
                return 0;
            }

            int computerID = 0;

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    String querry = "SELECT * FROM Computers WHERE ((Computers.Level)='" +
                        scheduleLevel.ToString() + "');";

                    SqlCeCommand cmd = new SqlCeCommand(querry);

                    cmd.Connection = myConnection;
                    SqlCeDataReader myReader = cmd.ExecuteReader();

                    // first makes only the first row supply the id and name, while every row, the
                    // first included, adds one to nbre.
                    bool first = true;
                    while (myReader.Read())
                    {
                        if (first)
                        {
                            first = false;
                            // If myIntParse throws, computerID stays 0 and the message is
                            // recorded, but name is still set and counting goes on.
                            try
                            {
                                computerID = myIntParse(myReader["counterID"].ToString());
                            }
                            catch(Exception ex)
                            {
                                errorT = "chercheDiffuseurForCurrentScheduleLevelCE: error in Parse " + ex.Message;
                            }
                            name = myReader["PCName"].ToString();
                        }
                        nbre++;
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                errorT = "chercheDiffuseurForCurrentScheduleLevelCE " + ex.Message;
            }
            finally
            {
                if ((myConnection != null) && (myConnection.State == ConnectionState.Open))
                {
                    myConnection.Close();
                }
            }

            return computerID;
        }

        /// <summary>
        /// Loads the mainOptions row for company_ID into a new TVTOptionsEVW, and when the row
        /// exists sets ok to 1, which the ok-guarded methods need before they do anything. It does
        /// not check ok itself. errorT is cleared first, so null afterwards means no exception. A
        /// missing row returns the freshly built object and leaves ok unchanged.
        /// </summary>
        public TVTOptionsEVW chargeOptionsCE(int company_ID, ref string errorT)
        {
            TVTOptionsEVW res = new TVTOptionsEVW();

            errorT = null;

            SqlCeConnection myConnection = null;

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    {

                        String querry = "SELECT * FROM mainOptions WHERE ((mainOptions.company_ID)=" + company_ID.ToString() + ");";

                        SqlCeCommand cmd = new SqlCeCommand(querry);
                        cmd.Connection = myConnection;
                        // CloseConnection makes closing the reader also close the connection, so
                        // the finally block then finds it closed and only disposes it.
                        SqlCeDataReader myReader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                        
                        int coo = myReader.FieldCount;

                        // should return one or zero item only
                        if (myReader.Read())
                        {
                            // A NULL column comes back as DBNull rather than null, and
                            // DBNull.ToString() is an empty string, so a NULL tvtoolsLocalDir
                            // gives "".
                            if (myReader["tvtoolsLocalDir"] != null)
                            {
                                res.tvtoolsLocalDir = myReader["tvtoolsLocalDir"].ToString();
                            }
                            else
                            {
                                res.tvtoolsLocalDir = null;
                            }

                            // Columns come in numbered pairs from 1 to optionsNumber. With
                            // optionsNumber 3, the loop reads bufSX1 and bufVX1 through bufSX3 and
                            // bufVX3 into indexes 0 to 2 of bufSX and bufVX. Both arrays must hold
                            // at least optionsNumber items and the table must have every named
                            // column; otherwise an exception ends the load with errorT set.
                            for (int i = 0; i < res.optionsNumber; i++)
                            {
                                string bufS1 = "bufSX" + (i + 1).ToString();

                                if (myReader[bufS1] != null)
                                {
                                    res.bufSX[i] = myReader[bufS1].ToString();
                                }
                                else
                                {
                                    res.bufSX[i] = null;
                                }

                                bufS1 = "bufVX" + (i + 1).ToString();
                                if (myReader[bufS1] != null)
                                {
                                    string bufS2 = myReader[bufS1].ToString();
                                    res.bufVX[i]=myIntParse(bufS2);
                                }
                                else
                                {
                                    res.bufVX[i] = 0;
                                }
                            }
                            // ok is set only after every option is read, so a failure part way
                            // through leaves it unchanged.
                            ok = 1;
                        }
                        myReader.Close();
                        myReader.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                errorT = ex.Message;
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

            return res;
        }


        /// <summary>
        /// Writes every option of tvto back to the mainOptions row for company_ID in one UPDATE. It
        /// does not check ok and clears errorT first. A company with no row matches nothing, and
        /// that raises no error.
        /// </summary>
        public void sauveOptionsCE(TVTOptionsEVW tvto, int company_ID, ref string errorT)
        {
            errorT = null;

            SqlCeConnection myConnection = null;

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    String querry = "UPDATE mainOptions SET ";
                    querry += "tvtoolsLocalDir=?,";
                    // Each option adds a string marker and a quoted int literal, and the last one
                    // ends with the WHERE clause instead of a comma. With optionsNumber 2 the text
                    // is: UPDATE mainOptions SET tvtoolsLocalDir=?, mainOptions.[bufSX1]=?,
                    // mainOptions.[bufVX1]='v1', mainOptions.[bufSX2]=?, mainOptions.[bufVX2]='v2'
                    // WHERE ((mainOptions.company_ID)=id);
                    for (int i = 0; i < tvto.optionsNumber; i++)
                    {
                        querry += " mainOptions.[bufSX" + (i + 1).ToString() + "]=?,";
                        querry += " mainOptions.[bufVX" + (i + 1).ToString() + "]='" + tvto.bufVX[i].ToString();
                        if (i != (tvto.optionsNumber - 1))
                        {
                            querry += "',";
                        }
                        else
                        {
                            querry += "' WHERE ((mainOptions.company_ID)=" + company_ID.ToString() + ");";
                        }
                    }

                    SqlCeCommand cmd = new SqlCeCommand(querry);

                    // Parameters are added in marker order: tvtoolsLocalDir first, then bufSX1 to
                    // bufSXn. The directory is sized 50 and each string option 255, and null
                    // string options are stored as empty strings.
                    cmd.Parameters.Add("@tvtoolsLocalDir", SqlDbType.NVarChar, 50).Value = tvto.tvtoolsLocalDir;

                    for (int i = 0; i < tvto.optionsNumber; i++)
                    {
                        string bufS1 = "@bufSX" + (i + 1).ToString();
                        if (tvto.bufSX[i] == null)
                        {
                            cmd.Parameters.Add(bufS1, SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            cmd.Parameters.Add(bufS1, SqlDbType.NVarChar, 255).Value = tvto.bufSX[i];
                        }
                    }

                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();

                    cmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                errorT = ex.Message;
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
        }
        
        /// <summary>
        /// Reports whether a table named tblName exists by asking the connection's Tables schema,
        /// with the name as the third restriction (table name) and nulls for the others so they
        /// match anything. The connection must already be open and is left open. Unlike the other
        /// methods, any exception reaches the caller.
        /// </summary>
        public bool DoesTableExistCE(ref SqlCeConnection myConnection, string tblName)
        {
            // Load table names into datatable
            bool bOk = false;
            string[] restrictions = new string[] { null, null, tblName };
            DataTable tbls = myConnection.GetSchema("Tables", restrictions);
            if (tbls.Rows.Count == 0)
            {
                bOk = false;
            }
            else
            {
                bOk = true;
            }
            tbls.Dispose();

            return bOk;
        }

    }
}
