/*
 * Reads and writes media items and schedules in a SQL Server Compact database through
 * SqlCeConnection, SqlCeCommand and SqlCeDataReader. Most public methods open their own
 * connection, using myConnectionStringRead for reads and myConnectionString for writes. They run
 * one or two statements, log any exception through TELREVEX.AjouteDebug instead of rethrowing it,
 * and close the connection in finally. trouveScheduleCE and MediaItemsDelete1CE instead work on a
 * connection the caller has already opened. Rows become MediaItems through getMediaItemCE(ref
 * reader), which maps columns by position. The level column holds the compteur of the parent item,
 * which is what the recursive delete follows.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.OleDb;
using System.Data.SqlServerCe;
using System.Data;


namespace QuaviZo.sources
{
  public partial class TVToolsLocalDatabase
  {
    //================================================================
    public Schedule trouveScheduleCE(ref SqlCeConnection myConnection, DateTime curDate, int numeroJour, int levelID)
    {
      // Looks up the schedule for curDate and levelID in up to three stages, each run only while
      // no result is kept: an exact SDay match (possibly redirected to its default schedule), then
      // the latest weekday schedule with SType 2+numeroJour, then the latest SType 1 schedule.
      // STypeTrouve is set to 1, 2 or 3 by the stage that produced the result, except that a
      // direct exact match with no default leaves it untouched. The caller must pass an open
      // connection, which is neither opened nor closed here.
      string theQuery;
      Schedule result = null;
      try
      {

        // SDay is compared as yyyy-MM-dd text, so only the date part of curDate takes part in the
        // SQL filters; the time part still matters in the SDValid checks further down.
        string curDateStr = curDate.ToString("yyyy-MM-dd");

        if (result == null)
        {
          theQuery = "SELECT TOP 1 Schedules.* FROM Schedules " +
               "WHERE (((Schedules.SDay)='" + curDateStr + "') AND ((Schedules.SLevel)=" + levelID.ToString() + ") ) " +
                   "ORDER BY Schedules.SDay DESC;";

          SqlCeCommand myCommand = new SqlCeCommand(theQuery);
          myCommand.Connection = myConnection;
          SqlCeDataReader myReader = myCommand.ExecuteReader();
          if (myReader.Read())
          {
            result = readScheduleCE(myReader);
          }
          myReader.Close();
          myReader.Dispose();

          // A nonzero SDefaultSchedule makes the exact-day row point to another schedule by its
          // CompteurS, and that target replaces the result while TrouveCompteurS keeps the id of
          // the matched day. Example: the day's row has CompteurS 40 and SDefaultSchedule 7, so
          // schedule 7 is returned with STypeTrouve 1 and TrouveCompteurS 40.
          if (result != null && result.SDefaultSchedule != 0)
          {
            int foundCompteurS = result.CompteurS;
            theQuery = "SELECT Schedules.* FROM Schedules WHERE (((Schedules.CompteurS)=" + result.SDefaultSchedule.ToString() + "));";
            myCommand = new SqlCeCommand(theQuery);
            myCommand.Connection = myConnection;
            myReader = myCommand.ExecuteReader();
            if (myReader.Read())
            {
              result = readScheduleCE(myReader);
              result.STypeTrouve = 1;
              result.TrouveCompteurS = foundCompteurS;
            }
            else
            {
              // When the referenced schedule is missing, the message is kept in error and result
              // is cleared, so the weekday and SType 1 stages below still get their chance.
              error = "DB ERROR (trouveScheduleCourant): cannot find schedule id:" + result.SDefaultSchedule.ToString();
              result = null;
            }
            myReader.Close();
            myReader.Dispose();
          }
        }

        // A numeroJour of -2 skips the weekday stage. Otherwise the SType sought is 2 plus
        // numeroJour, e.g. numeroJour 3 selects SType 5, and TOP 1 with ORDER BY SDay DESC takes
        // the most recent such schedule on or before curDate.
        if (result == null && numeroJour != -2)
        {
          int sType = 2 + numeroJour;
          theQuery = "SELECT TOP 1 Schedules.* FROM Schedules " +
               "WHERE (((Schedules.SDay)<='" + curDateStr + "') AND ((Schedules.SType)=" + sType.ToString() + ")  AND ((Schedules.SLevel)=" + levelID.ToString() + "))" +
                   "ORDER BY Schedules.SDay DESC;";

          SqlCeCommand myCommand = new SqlCeCommand(theQuery);
          myCommand.Connection = myConnection;
          SqlCeDataReader myReader = myCommand.ExecuteReader();
          if (myReader.Read())
          {
            result = readScheduleCE(myReader);
            if (result != null)
            {
              result.STypeTrouve = 2;
              // The date built here marks a schedule with no end of validity; any other SDValid
              // earlier than curDate discards the row, and the method then moves on to the SType 1
              // stage rather than trying an older weekday row.
              DateTime dateTest = new DateTime(1901, 1, 1);
              if (result.SDValid != dateTest)
              {
                // The comparison uses the full curDate, time of day included; e.g. an SDValid at
                // midnight of the same day is earlier than a curDate at 08:00 and drops the row.
                if (result.SDValid < curDate)
                {
                  result = null;
                }
              }
            }
          }
          myReader.Close();
          myReader.Dispose();
        }

        // si on a aucun schedule trouve => on essaye de recuperer le dernier jour de semaine connu ou le jour J pour tout le monde
        if (result == null)
        {
          // on recupere le dernier schedule pour jour precedent

          theQuery = "SELECT TOP 1 Schedules.* FROM Schedules " +
               "WHERE (((Schedules.SDay)<='" + curDateStr + "') AND ((Schedules.SType)=1)  AND ((Schedules.SLevel)=" + levelID.ToString() + "))" +
                   "ORDER BY Schedules.SDay DESC;";

          SqlCeCommand myCommand = new SqlCeCommand(theQuery);
          myCommand.Connection = myConnection;
          SqlCeDataReader myReader = myCommand.ExecuteReader();
          if (myReader.Read())
          {
            result = readScheduleCE(myReader);
            if (result != null)
            {
              // Same validity rule as the weekday stage; if it drops this row, the method returns
              // null.
              result.STypeTrouve = 3;
              DateTime dateTest = new DateTime(1901, 1, 1);
              if (result.SDValid != dateTest)
              {
                if (result.SDValid < curDate)
                {
                  result = null;
                }
              }
            }
          }
          myReader.Close();
          myReader.Dispose();
        }
      }

      catch (Exception ex)
      {
        // Any failure, including one raised inside readScheduleCE, is stored in error and logged,
        // and whatever result held at that moment is returned.
        error = ex.Message;
        TELREVEX.AjouteDebug("trouveScheduleCE error=" + error.ToString());
      }
			return result;
    }

    //=========================================================================
    public void updateMediaItemsEncodedCE(int compteur, int level)
    //=========================================================================
    {
      // Stores level in the encoded column of the row whose compteur matches. The value is sent as
      // a quoted literal and left to the database to convert. Failures are only logged, so the
      // caller gets no sign of whether the row changed.
      SqlCeConnection myConnection = null;
      // Masking with Int32.MaxValue clears the sign bit so the tick count is never negative; the
      // other methods use the same start value for their duration traces.
      int startTickCount = Environment.TickCount & Int32.MaxValue;

      try
      {
        myConnection = new SqlCeConnection(myConnectionString);
        if (myConnection != null)
        {
          myConnection.Open();
          string theQuery;

          theQuery = "UPDATE MediaItems SET MediaItems.[encoded]='" +
          level.ToString() +
          "' WHERE ((MediaItems.[compteur])=" + compteur.ToString() + ");";

          SqlCeCommand myCommand;

          myCommand = new SqlCeCommand(theQuery);
          myCommand.Connection = myConnection;
          myCommand.ExecuteNonQuery();
          myCommand.Dispose();
        }
      }
      catch (Exception ex)
      {
        TELREVEX.AjouteDebug("updateMediaItemsEncodedCE error: " + ex.Message);
      }
      finally
      {
        // Close runs only when Open succeeded, and Dispose runs either way; every method that
        // opens its own connection repeats this pattern.
        if (myConnection != null)
        {
          if (myConnection.State == ConnectionState.Open)
            myConnection.Close();
          myConnection.Dispose();
        }
      }
    }
    
    //================================================================
    public MediaItems getMediaItemCE(ref SqlCeDataReader myReader)
    {
      // Maps the current row to a new MediaItems by column ordinal, so it depends on the column
      // order that SELECT * returns for MediaItems; adding or reordering table columns shifts the
      // fields after that point. The caller must already have called Read. A NULL column leaves
      // the field at the new object's default, and ordinal 12 is not read.
      MediaItems res = new MediaItems();

      if (!myReader.IsDBNull(0))
        res.compteur = myReader.GetInt32(0);

      if (!myReader.IsDBNull(1))
        res.type = myReader.GetInt32(1);

      if (!myReader.IsDBNull(2))
        res.level = myReader.GetInt32(2);

      if (!myReader.IsDBNull(3))
        res.name = myReader.GetString(3);

      if (!myReader.IsDBNull(4))
        res.dirType = myReader.GetInt32(4);

      if (!myReader.IsDBNull(5))
        res.title = myReader.GetString(5);

      if (!myReader.IsDBNull(6))
        res.description = myReader.GetString(6);

      if (!myReader.IsDBNull(7))
        res.subtype = myReader.GetString(7);

      if (!myReader.IsDBNull(8))
        res.sizex = myReader.GetInt32(8);

      if (!myReader.IsDBNull(9))
        res.sizey = myReader.GetInt32(9);

      if (!myReader.IsDBNull(10))
        res.lastModified = myReader.GetDateTime(10);

      if (!myReader.IsDBNull(11))
        res.company_ID = myReader.GetInt32(11);

      if (!myReader.IsDBNull(13))
        res.duration = myReader.GetInt32(13);

      if (!myReader.IsDBNull(14))
        res.paramSEI = myReader.GetString(14);

      if (!myReader.IsDBNull(15))
        res.condSEI = myReader.GetString(15);

			if (!myReader.IsDBNull(16))
				res.descriptionRTF = myReader.GetString(16);

      if (!myReader.IsDBNull(17))
        res._typeIDRens = myReader.GetInt32(17);

      if (!myReader.IsDBNull(18))
        res.realName = myReader.GetString(18);

      if (!myReader.IsDBNull(19))
        res.created = myReader.GetDateTime(19);

      if (!myReader.IsDBNull(20))
        res.encoded = myReader.GetInt32(20);

      // change is set to false after all fields are filled, so an item fresh from the database is
      // marked unchanged.
      res.change = false;
      return res;
    }

    //=========================================================================
    public List<MediaItems> getMediaItemsListCE(int company_ID, TELREVEXUser user)
    {
      // Returns all MediaItems rows when company_ID is 0, with no ORDER BY so the order is
      // whatever the database gives. For any other company_ID it returns only that company's rows,
      // ordered by compteur. On error the list holds the rows read before the failure and is still
      // returned.
      List<MediaItems> results = new List<MediaItems>();
      SqlCeConnection myConnection = null;

      int startTickCount = Environment.TickCount & Int32.MaxValue;

      try
      {
        myConnection = new SqlCeConnection(myConnectionStringRead);
        if (myConnection != null)
        {
          myConnection.Open();
          string theQuery;
          if (company_ID != 0)
            theQuery = "SELECT * FROM MediaItems " +
                                     "WHERE (((MediaItems.company_ID)=" + company_ID.ToString() + "))" +
                                     "ORDER BY MediaItems.compteur;";
          else
            theQuery = "SELECT * FROM MediaItems;";

          SqlCeCommand myCommand = new SqlCeCommand(theQuery);
          myCommand.Connection = myConnection;
          SqlCeDataReader myReader = myCommand.ExecuteReader();
          while (myReader.Read())
          {
            // One new object is built for each successful Read, so the list has exactly as many
            // entries as rows read.
            MediaItems theOne = getMediaItemCE(ref myReader);
            results.Add(theOne);
          }
          myReader.Close();
          myReader.Dispose();
        }
      }
      catch (Exception ex)
      {
        error = "getMediaItemsListCE error=" + ex.Message;
        TELREVEX.AjouteDebug(error);
      }
      finally
      {
        if (myConnection != null)
        {
          if (myConnection.State == ConnectionState.Open)
            myConnection.Close();
          myConnection.Dispose();
        }
      } // try CE

      // debug pour savoir quel est le temps passe dans la procedure sql
      if (TELREVEX.traceDuration)
      {
        // Elapsed milliseconds between the two masked tick counts; e.g. a start of 1000 and an end
        // of 1250 log 250ms.
        int durationTickCount = (Environment.TickCount & Int32.MaxValue) - startTickCount;
        TELREVEX.AjouteDebug("getMediaItemsList: duration of SQL: " + durationTickCount.ToString() + "ms");
      }
      return results;
    }

    //=========================================================================
    public MediaItems getMediaItemCE(int numID)
    //=========================================================================
    {
      // Loads the single item whose compteur equals numID. Returns null when no row matches or
      // when the query fails; in the latter case the message, prefixed by fromWho, is left in
      // error.
      MediaItems result = null;
      SqlCeConnection myConnection = null;

      int startTickCount = Environment.TickCount & Int32.MaxValue;

      try
      {
        myConnection = new SqlCeConnection(myConnectionStringRead);
        if (myConnection != null)
        {
          myConnection.Open();
          string theQuery;
          theQuery = "SELECT * FROM MediaItems WHERE (((MediaItems.compteur)=" +
            numID.ToString() + "));";

          SqlCeCommand myCommand = new SqlCeCommand(theQuery);
          myCommand.Connection = myConnection;
          SqlCeDataReader myReader = myCommand.ExecuteReader();
          if (myReader.Read())
          {
            result = getMediaItemCE(ref myReader);
          }
          myReader.Close();
          myReader.Dispose();
        }
      }
      catch (Exception ex)
      {
        error = fromWho +" getMediaItemCE:" + ex.Message;
        TELREVEX.AjouteDebug(error);

      }
      finally
      {
        if (myConnection != null)
        {
          if (myConnection.State == ConnectionState.Open)
            myConnection.Close();
          myConnection.Dispose();
        }

      }// try


      // debug pour savoir quel est le temps passe dans la procedure sql
      if (TELREVEX.traceDuration)
      {
        int durationTickCount = (Environment.TickCount & Int32.MaxValue) - startTickCount;
        TELREVEX.AjouteDebug("getMediaItem: duration of SQL: " + durationTickCount.ToString() + "ms");
      }
      return result;
    }


    //=========================================================================
    public void updateLevelMediaItemsCE(int compteur, int level)
    //=========================================================================
    {
      // Writes level for the row whose compteur matches. MediaItemsDelete1CE finds children by
      // level equal to the parent's compteur, so this attaches the item to the parent given;
      // createRootDirectoryCE gives a root directory level 0.
      SqlCeConnection myConnection = null;

      int startTickCount = Environment.TickCount & Int32.MaxValue;

      try
      {
        myConnection = new SqlCeConnection(myConnectionString);
        if (myConnection != null)
        {
          myConnection.Open();
          string theQuery;

          theQuery = "UPDATE MediaItems SET MediaItems.[level]='" +
          level.ToString() +
          "' WHERE ((MediaItems.[compteur])=" + compteur.ToString() + ");";

          SqlCeCommand myCommand;

          myCommand = new SqlCeCommand(theQuery);
          myCommand.Connection = myConnection;
          myCommand.ExecuteNonQuery();
          myCommand.Dispose();
        }
      }
      catch (Exception ex)
      {
        error = ex.Message;
        TELREVEX.AjouteDebug("updateLevelMediaItems error: " + error);
      }
      finally
      {
        if (myConnection != null)
        {
          if (myConnection.State == ConnectionState.Open)
            myConnection.Close();
          myConnection.Dispose();
        }

      }// try

      // debug pour savoir quel est le temps passe dans la procedure sql
      if (TELREVEX.traceDuration)
      {
        int durationTickCount = (Environment.TickCount & Int32.MaxValue) - startTickCount;
        TELREVEX.AjouteDebug("updateLevelMediaItems: duration of SQL: " + durationTickCount.ToString() + "ms");
      }

    }
    //=========================================================================
    public void updateModifsMediaItemsCE(MediaItems mi)
    //=========================================================================
    {
      // Saves the editable fields of mi back to the row identified by mi.compteur and sets flag to
      // false. Text values and lastModified go through ? parameters, while duration, sizex, sizey
      // and _typeIDRens are spliced into the SQL as quoted literals.
      SqlCeConnection myConnection = null;

      int startTickCount = Environment.TickCount & Int32.MaxValue;

      try
      {
        myConnection = new SqlCeConnection(myConnectionString);
        if (myConnection != null)
        {
          myConnection.Open();

          TELREVEX.AjouteDebug("updateModifsMediaItemsCE for " + mi.name);

          // The values returned by valideLongueur with 255 are stored back into mi itself, so the
          // caller's object changes even when the UPDATE later fails.
          mi.name = valideLongueur(mi.name, 255);
          mi.subtype = valideLongueur(mi.subtype, 255);
          mi.title = valideLongueur(mi.title, 255);
          mi.description = valideLongueur(mi.description, 255);
          mi.realName = valideLongueur(mi.realName, 255);

          string theQuery = "UPDATE MediaItems SET " +
            "lastModified=?,name=?,subtype=?,title=?,description=?,paramSEI=?,condSEI=?,descriptionRTF=?,[flag]='false',[Duration]='"
            + mi.duration.ToString() +
              "',[sizex]='" + mi.sizex.ToString() +
              "',[sizey]='" + mi.sizey.ToString() +
              "',[typeIDRens]='" + mi._typeIDRens.ToString() +
              "',realName=? " +

            "WHERE ((MediaItems.[compteur])=" + mi.compteur.ToString() + ");";

          SqlCeCommand myCommand;

          // The ? markers carry no names, so the parameters are added in the same order as the
          // markers appear: lastModified, name, subtype, title, description, paramSEI, condSEI,
          // descriptionRTF, realName. Reordering either side binds values to the wrong columns.
          myCommand = new SqlCeCommand(theQuery);
          myCommand.Connection = myConnection;

          // For items with type 1 and dirType 1 the lastModified held in mi is written unchanged;
          // every other item gets the current time on each save. createMediaItemsCE starts that
          // first kind at a fixed early date.
          if (mi.type == 1 && mi.dirType == 1)
          {
            myCommand.Parameters.Add("@lastModified", SqlDbType.DateTime).Value = mi.lastModified;
          }
          else
          {
            myCommand.Parameters.Add("@lastModified", SqlDbType.DateTime).Value = DateTime.Now;
          }
          // Null and empty strings are both bound as empty text, so none of the text columns set
          // by this UPDATE receives NULL.
          if (mi.name == null || mi.name == "")
          {
            myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = "";
          }
          else
            myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = mi.name;

          if (mi.subtype == null || mi.subtype == "")
          {
            myCommand.Parameters.Add("@subtype", SqlDbType.NVarChar, 255).Value = "";
          }
          else
            myCommand.Parameters.Add("@subtype", SqlDbType.NVarChar, 255).Value = mi.subtype;


          if (mi.title == null || mi.title == "")
          {
            myCommand.Parameters.Add("@title", SqlDbType.NVarChar, 255).Value = "";
          }
          else
            myCommand.Parameters.Add("@title", SqlDbType.NVarChar, 255).Value =  mi.title;


          if (mi.description == null || mi.description == "")
          {
            myCommand.Parameters.Add("@description", SqlDbType.NVarChar, 255).Value = "";
          }
          else
            myCommand.Parameters.Add("@description", SqlDbType.NVarChar, 255).Value = mi.description;


          if (mi.paramSEI == null || mi.paramSEI == "")
          {
            myCommand.Parameters.Add("@paramSEI", SqlDbType.NVarChar, 255).Value =  "";
          }
          else
          {
            // These three columns are not declared with the 255 limit used for the others; the
            // parameter size is (Length + 1) * 2, e.g. a 100-character paramSEI is declared with
            // size 202.
            int lg = mi.paramSEI.Length; // dans les bd SqlCE les nvarchar sont inits a lg*2+2
            lg++;
            myCommand.Parameters.Add("@paramSEI", SqlDbType.NVarChar, lg*2).Value = mi.paramSEI;
          }

          if (mi.condSEI == null || mi.condSEI == "")
          {
            myCommand.Parameters.Add("@condSEI", SqlDbType.NVarChar, 255).Value =  "";
          }
          else
          {
            int lg = mi.condSEI.Length; // dans les bd SqlCE les nvarchar sont inits a lg*2+2
            lg++;
            myCommand.Parameters.Add("@condSEI", SqlDbType.NVarChar, lg*2).Value = mi.condSEI;
          }

          if (mi.descriptionRTF == null || mi.descriptionRTF == "")
          {
            myCommand.Parameters.Add("@descriptionRTF", SqlDbType.NVarChar, 255).Value = "";
          }
          else
          {
            int lg = mi.descriptionRTF.Length; // dans les bd SqlCE les nvarchar sont inits a lg*2+2
            lg++;
            myCommand.Parameters.Add("@descriptionRTF", SqlDbType.NVarChar, lg*2).Value = mi.descriptionRTF;
          }

          if (mi.realName == null || mi.realName == "")
          {
            myCommand.Parameters.Add("@realName", SqlDbType.NVarChar, 255).Value =  "";
          }
          else
            myCommand.Parameters.Add("@realName", SqlDbType.NVarChar, 255).Value = mi.realName;

          // If no row has that compteur, nothing changes, and no error is raised or logged.
          myCommand.ExecuteNonQuery();

          myCommand.Dispose();

        }
      }
      catch (Exception ex)
      {
        error = ex.Message;
        TELREVEX.AjouteDebug("updateModifsMediaItems error: " + error);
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

      // debug pour savoir quel est le temps passe dans la procedure sql
      if (TELREVEX.traceDuration)
      {
        int durationTickCount = (Environment.TickCount & Int32.MaxValue) - startTickCount;
        TELREVEX.AjouteDebug("updateModifsMediaItems: duration of SQL: " + durationTickCount.ToString() + "ms");
      }
    }


    //================================================================
    public void MediaItemsDelete1CE(ref SqlCeConnection myConnection, int id, int dirType)
    {
      // Deletes item id and everything tied to it on a connection the caller has opened. With no
      // try block and no transaction, the first failing statement throws to the caller, and the
      // deletions already made stay done. With dirType 1, every item whose level equals id is
      // deleted first, depth first.
      string theQuery;
      SqlCeCommand myCommand;

      // Child ids are collected in full and the reader is closed before recursing, so no reader
      // stays open on the shared connection while the nested queries and deletes run. The same
      // dirType is passed down, so each child is searched for its own children. Example: directory
      // 10 holding 11 and 12, with 13 under 11, is removed in the order 13, 11, 12, 10.
      if (dirType == 1)
      {
        List<int> idList = new List<int>();
        theQuery = "SELECT * " +
                       "FROM MediaItems " +
                       "WHERE ((MediaItems.level)=" + id.ToString() + ");";

        myCommand = new SqlCeCommand(theQuery);
        myCommand.Connection = myConnection;
        SqlCeDataReader myReader = myCommand.ExecuteReader();
        while (myReader.Read())
        {
          int childId = 0;
          // Column 0 is read as the child's compteur, as in getMediaItemCE; a NULL or 0 value is
          // not added to the list.
          if (!myReader.IsDBNull(0))
            childId = myReader.GetInt32(0);
          if (childId != 0)
            idList.Add(childId);
        }
        myReader.Close();
        myReader.Dispose();

        for (int i = 0; i < idList.Count; i++)
        {
          MediaItemsDelete1CE(ref myConnection, idList[i], dirType);
        }
      }

      // After the children, the item's own row is deleted, then its rows in RensDate, RensNum,
      // RensString and RensMemo keyed by numId, and finally its ScheduleElementItems entries keyed
      // by MediaItemID.
      theQuery = "DELETE FROM MediaItems WHERE (((MediaItems.compteur)=" + id.ToString() + "));";
      myCommand = new SqlCeCommand(theQuery);
      myCommand.Connection = myConnection;
      myCommand.ExecuteNonQuery();
      myCommand.Dispose();
      // on supprime toutes les informations
      theQuery = "DELETE FROM RensDate WHERE (((RensDate.numId)=" + id.ToString() + "));";
      myCommand = new SqlCeCommand(theQuery);
      myCommand.Connection = myConnection;
      myCommand.ExecuteNonQuery();
      myCommand.Dispose();

      theQuery = "DELETE FROM RensNum WHERE (((RensNum.numId)=" + id.ToString() + "));";
      myCommand = new SqlCeCommand(theQuery);
      myCommand.Connection = myConnection;
      myCommand.ExecuteNonQuery();
      myCommand.Dispose();

      theQuery = "DELETE FROM RensString WHERE (((RensString.numId)=" + id.ToString() + "));";
      myCommand = new SqlCeCommand(theQuery);
      myCommand.Connection = myConnection;
      myCommand.ExecuteNonQuery();
      myCommand.Dispose();

      theQuery = "DELETE FROM RensMemo WHERE (((RensMemo.numId)=" + id.ToString() + "));";
      myCommand = new SqlCeCommand(theQuery);
      myCommand.Connection = myConnection;
      myCommand.ExecuteNonQuery();
      myCommand.Dispose();

      theQuery = "DELETE FROM ScheduleElementItems WHERE ((ScheduleElementItems.MediaItemID)=" + id.ToString() + ");";
      myCommand = new SqlCeCommand(theQuery);
      myCommand.Connection = myConnection;
      myCommand.ExecuteNonQuery();
      myCommand.Dispose();
    }

    //=========================================================================
    public void MediaItemsDeleteCE(int id, int dirType)
    //=========================================================================
    {
      // Opens a write connection for MediaItemsDelete1CE and catches whatever it throws. A failure
      // part way leaves the earlier deletions in place and is only recorded in error and the log.
      SqlCeConnection myConnection = null;

      int startTickCount = Environment.TickCount & Int32.MaxValue;

      try
      {
        myConnection = new SqlCeConnection(myConnectionString);
        if (myConnection != null)
        {
          myConnection.Open();
          MediaItemsDelete1CE(ref myConnection, id, dirType);
        }
      }
      catch (Exception ex)
      {
        error = ex.Message;
        TELREVEX.AjouteDebug("MediaItemsDeleteCE error=" + error.ToString());
      }
      finally
      {
        if (myConnection != null)
        {
          if (myConnection.State == ConnectionState.Open)
            myConnection.Close();
          myConnection.Dispose();
        }
      }// try

      // debug pour savoir quel est le temps passe dans la procedure sql
      if (TELREVEX.traceDuration)
      {
        int durationTickCount = (Environment.TickCount & Int32.MaxValue) - startTickCount;
        TELREVEX.AjouteDebug("MediaItemsDelete: duration of SQL: " + durationTickCount.ToString() + "ms");
      }
    } // MediaItemsDeleteCE


    //=========================================================================
    public MediaItems createRootDirectoryCE(string dirName, string name, int company_ID)
    //=========================================================================
    {
      // Inserts a top-level directory row (level 0, type 1, dirType 2) for company_ID and returns
      // it with compteur taken from @@Identity. dirName is stored as name and name as title. On
      // failure the object is still returned, but compteur was not read from the database.
      MediaItems result = new MediaItems();
      SqlCeConnection myConnection = null;
      int startTickCount = Environment.TickCount & Int32.MaxValue;

      try
      {
        myConnection = new SqlCeConnection(myConnectionString);
        if (myConnection != null)
        {
          myConnection.Open();

          result.level = 0;
          result.type = 1;
          result.dirType = 2;
          result.company_ID = company_ID;
          result.name = dirName;
          result.title = name;
          result.lastModified = DateTime.Now;
          result.duration = 0;

          string theQuery;
          SqlCeCommand myCommand;

          // Minute precision: the seconds of lastModified are lost in the row, though the returned
          // object keeps the full DateTime. created receives the same text.
          string lastMoStr = result.lastModified.ToString("yyyy-MM-dd HH:mm");

          theQuery = "INSERT INTO MediaItems([type],[level],[name],[dirType],[title],[subtype],[sizex],[sizey],[lastModified],[created],[company_ID],[Duration]) VALUES (";

          theQuery += "'" + result.type.ToString() + "',";
          theQuery += "'" + result.level.ToString() + "',";
          theQuery += "?,";
          theQuery += "'" + result.dirType.ToString() + "',";
          theQuery += "?,";
          theQuery += "?,";
          theQuery += "'" + result.sizex.ToString() + "',";
          theQuery += "'" + result.sizey.ToString() + "',";
          theQuery += "'" + lastMoStr + "',";
          theQuery += "'" + lastMoStr + "',";
          theQuery += "'" + result.company_ID.ToString() + "',";
          theQuery += "'" + result.duration.ToString() +
                "');";

          // Parameters are added as name, title, subtype to match the three ? markers, which are
          // paired with them by position.
          myCommand = new SqlCeCommand(theQuery);

          myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = result.name;
          myCommand.Parameters.Add("@title", SqlDbType.NVarChar, 255).Value = result.title;
          myCommand.Parameters.Add("@subtype", SqlDbType.NVarChar, 255).Value = result.subtype;

          myCommand.Connection = myConnection;
          myCommand.ExecuteNonQuery();
          // @@Identity is read with the same command and connection right after the INSERT, so it
          // yields the id generated by that insert.
          theQuery = "Select @@Identity";
          myCommand.CommandText = theQuery;
          result.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
          myCommand.Dispose();
        }
      }
      catch (Exception ex)
      {
        error = ex.Message;
        TELREVEX.AjouteDebug("createRootDirectoryC error=" + error.ToString());
      }
      finally
      {
        if (myConnection != null)
        {
          if (myConnection.State == ConnectionState.Open)
            myConnection.Close();
         myConnection.Dispose();
        }
      }// try

      // debug pour savoir quel est le temps passe dans la procedure sql
      if (TELREVEX.traceDuration)
      {
        int durationTickCount = (Environment.TickCount & Int32.MaxValue) - startTickCount;
        TELREVEX.AjouteDebug("createMediaItems: duration of SQL: " + durationTickCount.ToString() + "ms");
      }
      return result;
    }

    //=========================================================================
    public MediaItems createMediaItemsCE(int level, int type, int dirType, int company_ID, string name, string filename, int duration, int encoded)
    //=========================================================================
    {
      // Inserts a new item whose parent is given by level and returns it with compteur from
      // @@Identity. filename is stored as name and name as title. Type 1 with dirType 1 gets a
      // fixed early lastModified, which updateModifsMediaItemsCE then keeps instead of replacing
      // it with the current time.
      MediaItems result = new MediaItems();
      SqlCeConnection myConnection = null;

      int startTickCount = Environment.TickCount & Int32.MaxValue;

      try
      {
        myConnection = new SqlCeConnection(myConnectionString);
        if (myConnection != null)
        {
          myConnection.Open();

          result.level = level;
          result.type = type;
          result.dirType = dirType;
          result.company_ID = company_ID;
          result.name = filename;
          result.title = name;
          if (result.type == 1 && result.dirType == 1)
          {
            result.lastModified = new DateTime(1900, 1, 1);
          }
          else
          {
            result.lastModified = DateTime.Now;
          }
          result.created = DateTime.Now;
          result.duration = duration;
          result.encoded = encoded;

          string theQuery;
          SqlCeCommand myCommand;

          // Both timestamps are written as yyyy-MM-dd HH:mm text, so seconds are lost in the row
          // while the returned object keeps them.
          string lastMoStr = result.lastModified.ToString("yyyy-MM-dd HH:mm");

          theQuery = "INSERT INTO MediaItems([type],[level],[name],[dirType],[title],[subtype],[sizex],[sizey],[lastModified],[created],[company_ID],[Duration],[encoded]) VALUES (";

          theQuery += "'" + result.type.ToString() + "',";
          theQuery += "'" + result.level.ToString() + "',";
          theQuery += "?,";
          theQuery += "'" + result.dirType.ToString() + "',";
          theQuery += "?,";
          theQuery += "?,";
          theQuery += "'" + result.sizex.ToString() + "',";
          theQuery += "'" + result.sizey.ToString() + "',";
          theQuery += "'" + lastMoStr + "',";
          theQuery += "'" + result.created.ToString("yyyy-MM-dd HH:mm") + "',";
          theQuery += "'" + result.company_ID.ToString() + "',";
          theQuery += "'" + result.duration.ToString() + "',";
          theQuery += "'" + result.encoded.ToString() + "');";

          // A null subtype is replaced by empty text so @subtype binds a value, and the returned
          // object carries the empty string too.
          if (result.subtype == null)
            result.subtype = "";

          myCommand = new SqlCeCommand(theQuery);

          // Added in marker order name, title, subtype, which here binds filename, then name, then
          // subtype.
          myCommand.Parameters.Add("@name",SqlDbType.NVarChar, 255).Value = result.name;
          myCommand.Parameters.Add("@title",SqlDbType.NVarChar, 255).Value = result.title;
          myCommand.Parameters.Add("@subtype",SqlDbType.NVarChar, 255).Value = result.subtype;

          myCommand.Connection = myConnection;
          myCommand.ExecuteNonQuery();
          theQuery = "Select @@Identity";
          myCommand.CommandText = theQuery;
          result.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
          myCommand.Dispose();
        }
      }
      catch (Exception ex)
      {
        error = ex.Message;
        TELREVEX.AjouteDebug("createMediaItemsCE error=" + error.ToString());
      }
      finally
      {
        if (myConnection != null)
        {
          if (myConnection.State == ConnectionState.Open)
            myConnection.Close();
         myConnection.Dispose();
        }
      }// try

      // debug pour savoir quel est le temps passe dans la procedure sql
      if (TELREVEX.traceDuration)
      {
        int durationTickCount = (Environment.TickCount & Int32.MaxValue) - startTickCount;
        TELREVEX.AjouteDebug("createMediaItems: duration of SQL: " + durationTickCount.ToString() + "ms");
      }
      return result;
    }

    //=========================================================================
    public void setMediaItemsDurationCE(int numID, int duration)
    //=========================================================================
    {
      // Writes duration into the Duration column of the row whose compteur is numID. theQuery is
      // declared before the try so the log can include the SQL text that failed. This method keeps
      // no duration trace.
      SqlCeConnection myConnection = null;
      string theQuery = "";

      try
      {
        myConnection = new SqlCeConnection(myConnectionString);
        if (myConnection != null)
        {
          myConnection.Open();
          theQuery = "UPDATE MediaItems SET MediaItems.[Duration]='" +
          duration.ToString() + "' WHERE ((MediaItems.[compteur])=" + numID.ToString() + ");";

          SqlCeCommand myCommand;

          myCommand = new SqlCeCommand(theQuery);
          myCommand.Connection = myConnection;
          myCommand.ExecuteNonQuery();
          myCommand.Dispose();
        }
      }
      catch (Exception ex)
      {
        TELREVEX.AjouteDebug("error for " + theQuery + " error:" + ex.Message);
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

  }// class
}
