/*
 * Stores and reads schedule groups, their playlist items and company levels in a SQL Server
 * database using ADO.NET. Most public methods open their own SqlConnection, run their commands,
 * put any exception message in the shared error field and close the connection in finally, so
 * callers see a default result (null, 0, false or an empty list) rather than an exception. Reads
 * use myConnectionStringRead and writes use myConnectionString. The three group inserts read the
 * new row id back with @@Identity on the same connection. Deleting or clearing a company passes
 * one open connection into the recursive CompaniesLevelsDelete1SQL, which removes child companies
 * first and then the rows that depend on each one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Microsoft.Win32;
using ICSharpCode.SharpZipLib.Zip;

using TVTScheduler;
using System.Data.Common;
using Chilkat;

namespace QuaviZo.sources
{ 
public partial class TVToolsLocalDatabase
	{
     //--------------------------------------------------------------------
     //--------------------------------------------------------------------
     //--------------------------------------------------------------------
     public ScheduleGroups ScheduleGroupsAddSubLevelSQL(int company_ID,int master, int type,string name)
     {ScheduleGroups sg = null;
      // Inserts one ScheduleGroups row and returns a ScheduleGroups object that mirrors it, or
      // null if the connection or the insert fails. The object is built just before the identity
      // is read, so if only that read fails, the object is still returned with compteur left at
      // its default.
      SqlConnection myConnection = null;
      try
         {myConnection = new SqlConnection(myConnectionString);
          if (myConnection != null)
          {myConnection.Open();
           // The integer arguments are placed in the SQL text as quoted literals, so master 3
           // becomes '3'. Only the name is bound as a parameter.
           String myQuery = "INSERT INTO ScheduleGroups([name],[level],[company_ID],[dirType],[duration]) VALUES (";
           myQuery += "@name,";
           // master is stored in the level column. The new group therefore sits under that level,
           // and this is the only link to its parent.
           myQuery += "'" + master.ToString() + "',"; 
           myQuery += "'" + company_ID.ToString() + "',";
           myQuery += "'" + type.ToString() + "',";
           // duration always starts at 0. Unlike the two inserts below, this one leaves
           // lastModified unset.
           myQuery += "'0');";

           // The log line is written before the null check below, so a null name is logged as it
           // was passed in.
           AjouteDebugSQL("ScheduleGroupsAddSubLevel:" + master.ToString() + " name:" + name);

           if (name == null)
              name = "";
           SqlCommand mySQLCommand = new SqlCommand(myQuery);
           // The name is bound as NVarChar with a declared length of 50, the same length the other
           // inserts in this class use.
           mySQLCommand.Parameters.Add("@name", SqlDbType.NVarChar, 50).Value = name;
           mySQLCommand.Connection = myConnection;
           mySQLCommand.ExecuteNonQuery();

           // @@Identity is read on the same open connection, straight after the insert, so it
           // returns the id of the row just inserted. Running it on another connection or after
           // another insert would give a different value.
           myQuery = "Select @@Identity";
           mySQLCommand.CommandText = myQuery;
           sg = new ScheduleGroups();
           sg.company_ID = company_ID;
           sg.dirType = type;
           sg._name = name;
           sg.level = master;
           // @@Identity comes back as a SQL numeric value, which arrives as a decimal, so
           // Convert.ToInt32 is used instead of a direct cast.
           sg.compteur = Convert.ToInt32(mySQLCommand.ExecuteScalar());

           mySQLCommand.Dispose();
           }
         }
      catch (Exception e)
          {error = e.Message;
           // On failure only the message is kept in error and logged. The caller sees the failure
           // only as a null result.
           AjouteDebugSQL("ScheduleGroupsAddSubLevel: error=" + error);
          }
      finally
          {if (myConnection != null)
                  { if (myConnection.State == System.Data.ConnectionState.Open)
                       myConnection.Close();
                    // The connection is closed only if Open succeeded, and it is disposed in every
                    // case, so no connection outlives the call.
                    myConnection.Dispose();
                  }    //fin si la connection est ouverte
          }   // fin du finally

     return sg;}

     // ----------------------------------------------------------------
     public ScheduleGroups creeScheduleGroupSQL(String name, int level, int type, int company_ID)
     {ScheduleGroups sg = null;
      // Has the same insert pattern as ScheduleGroupsAddSubLevelSQL but takes the name first and
      // also stamps lastModified. Its catch records the error without logging it.
      SqlConnection myConnection = null;
      try
         {myConnection = new SqlConnection(myConnectionString);
          if (myConnection != null)
          {myConnection.Open();
           String myQuery = "INSERT INTO ScheduleGroups([name],[level],[company_ID],[dirType],[lastModified],[duration]) VALUES (";
           myQuery += "@name,";
           myQuery += "'" + level.ToString() + "',";
           myQuery += "'" + company_ID.ToString() + "',";
           myQuery += "'" + type.ToString() + "',";
           myQuery += "@lastModified,";
           myQuery += "'0');";

           AjouteDebugSQL("ScheduleGroupsAddSubLevel:" + level.ToString() + " name:" + name);

           if (name == null) name = "";
           SqlCommand mySQLCommand = new SqlCommand(myQuery);
           mySQLCommand.Parameters.Add("@name", SqlDbType.NVarChar, 50).Value = name;
           // DateTime.Now is the local time of the machine running this code, not a server
           // timestamp.
           mySQLCommand.Parameters.Add("@lastModified", SqlDbType.DateTime).Value = DateTime.Now;
           mySQLCommand.Connection = myConnection;
           mySQLCommand.ExecuteNonQuery();

           myQuery = "Select @@Identity";
           mySQLCommand.CommandText = myQuery;
           sg = new ScheduleGroups();
           sg.company_ID = company_ID;
           sg.dirType = type;
           sg._name = name;
           sg.level = level;
           // compteur receives the identity of the insert above, because both commands share one
           // open connection and nothing runs between them.
           sg.compteur = Convert.ToInt32(mySQLCommand.ExecuteScalar());

           mySQLCommand.Dispose();
           }
         }
      catch (Exception e)
          {error = e.Message;
          }
      finally
          {if (myConnection != null)
                  { if (myConnection.State == System.Data.ConnectionState.Open)
                       myConnection.Close();
                    myConnection.Dispose();
                  }    //fin si la connection est ouverte
          }   // fin du finally

     return sg;}
        // ----------------------------------------------------------------
        public int ScheduleGroupsCreateGroupSQL(ScheduleGroups sg)
        {int r=0;
         // Inserts a group built from an existing ScheduleGroups object and returns only the new
         // id. The passed object is not updated, so the caller must copy the id into it if needed.
         // The result is 0 whenever the insert or the identity read fails.
         SqlConnection myConnection = null;
         // A null sg throws on the first field access inside this try, so it ends in the catch and
         // the method returns 0.
         try
            {int company_ID=sg.company_ID;
             int level=sg.level;
             string name = sg.name;
             myConnection = new SqlConnection(myConnectionString);
             if (myConnection != null)
                 {myConnection.Open();
                  String myQuery = "INSERT INTO ScheduleGroups([name],[level],[company_ID],[dirType],[lastModified],[duration]) VALUES (";
                  myQuery += "@name,";
                  myQuery += "'" + level.ToString() + "',";
                  myQuery += "'" + company_ID.ToString() + "',";
                  // dirType is always written as 0 here, whatever the object carries.
                  myQuery += "'0',";
                  myQuery += "@lastModified,";
                  myQuery += "'0');";

                  AjouteDebugSQL("ScheduleGroupsAddSubLevel:" + level.ToString() + " name:" + name);

                  // A null name is stored as an empty string.
                  if (name == null) name = "";
                  SqlCommand mySQLCommand = new SqlCommand(myQuery);
                  mySQLCommand.Parameters.Add("@name", SqlDbType.NVarChar, 50).Value = name;
                  mySQLCommand.Parameters.Add("@lastModified", SqlDbType.DateTime).Value = DateTime.Now;
                  mySQLCommand.Connection = myConnection;
                  mySQLCommand.ExecuteNonQuery();

                  myQuery = "Select @@Identity";
                  mySQLCommand.CommandText = myQuery;
                  // The id is returned as an int. If ExecuteScalar fails, r keeps its starting
                  // value of 0.
                  r = Convert.ToInt32(mySQLCommand.ExecuteScalar());
                  mySQLCommand.Dispose();
               }
            }
         catch (Exception e)
             {error = e.Message;
             }
         finally
             {if (myConnection != null)
                     { if (myConnection.State == System.Data.ConnectionState.Open)
                          myConnection.Close();
                       myConnection.Dispose();
                     }    //fin si la connection est ouverte
             }   // fin du finally

        return r; }
     // ----------------------------------------------------------------
     public List<int> findScheduleLevelsUsedByPlaylists(string param)
     {List<int> result=null;
      // Maps media item ids to the schedule levels that use them in three lookups on one read
      // connection: media item ids to ScheduleElementItems SEIDs, SEIDs to ScheduleElements
      // schedule ids, and schedule ids to Schedules levels. Each step joins its results into a
      // comma list that feeds the next IN clause.
      SqlConnection myConnection = null;
      // param is logged before any parsing, so the log shows exactly what the caller passed.
      AjouteDebugSQL("findScheduleLevelsUsedByPlaylists: param=" + param);
      try
      {string s="";
       string ids = "";
       // Only parts that parse as integers are kept, which also puts the ids into canonical form.
       // For example, "5, x,7" becomes "5,7". A null or fully invalid param leaves ids empty. The
       // first query then fails on "IN ()", the exception is caught, and the method returns null.
       foreach (string part in (param ?? "").Split(','))
            {int v;
             if (int.TryParse(part, out v))
                 ids += (ids != "" ? "," : "") + v.ToString();
            }
       myConnection = new SqlConnection(myConnectionStringRead);
       if (myConnection != null)
            {myConnection.Open();
             String myQuery="SELECT DISTINCT ScheduleElementItems.SEID FROM ScheduleElementItems WHERE (ScheduleElementItems.MediaItemID IN (" + ids + "));";
             AjouteDebugSQL("findScheduleLevelsUsedByPlaylists: myQuery1=" + myQuery);
             SqlCommand mySQLCommand = new SqlCommand(myQuery);
             mySQLCommand.Connection = myConnection;
             SqlDataReader myReader = mySQLCommand.ExecuteReader();
             // Builds the comma list of SEIDs. For example, rows 4 and 9 give "4,9".
             while (myReader.Read())
                   {int SEID=myReader.GetInt32(0);
                    if (s != "")
                        s += ",";
                    s += SEID.ToString();
                   }
             AjouteDebugSQL("findScheduleLevelsUsedByPlaylists: s=" + s);
             myReader.Close();
             myReader.Dispose();
             // Each later query runs only when the step before it found ids, so an empty IN list
             // is never sent past the first query.
             if (s !="")
                {myQuery ="SELECT DISTINCT ScheduleElements.ScheduleID FROM ScheduleElements WHERE (ScheduleElements.CompteurSE IN (" + s + "));";
                 AjouteDebugSQL("findScheduleLevelsUsedByPlaylists: myQuery2=" + myQuery);
                 // The second lookup matches the SEIDs against ScheduleElements.CompteurSE and
                 // collects the owning ScheduleID values.
                 mySQLCommand = new SqlCommand(myQuery);
                 mySQLCommand.Connection = myConnection;
                 myReader = mySQLCommand.ExecuteReader();
                 // s is cleared so that it holds only this step's ids before it feeds the next IN
                 // clause.
                 s="";
                 while (myReader.Read())
                      {int cs =myReader.GetInt32(0);
                       if (s != "")
                          s += ",";
                        s += cs.ToString();
                      }
                AjouteDebugSQL("findScheduleLevelsUsedByPlaylists: s2=" + s);
                myReader.Close();
                myReader.Dispose();
                if (s != "")
                   {myQuery ="SELECT DISTINCT Schedules.SLevel FROM Schedules WHERE (Schedules.CompteurS IN (" + s + ")) ORDER BY Schedules.SLevel;";
                    AjouteDebugSQL("findScheduleLevelsUsedByPlaylists: myQuery3=" + myQuery);

                    // The third lookup uses DISTINCT with ORDER BY, so the returned list holds
                    // each level once, in ascending order.
                    mySQLCommand = new SqlCommand(myQuery);
                    mySQLCommand.Connection = myConnection;
                    myReader = mySQLCommand.ExecuteReader();
                    s="";
                    while (myReader.Read())
                          {int clevel =myReader.GetInt32(0);
                           // s is rebuilt only for the debug line below. The caller gets result.
                           if (s != "")
                               s += ",";
                           s += clevel.ToString();
                           // The list is created lazily, so callers must expect null whenever no
                           // level matched.
                           if (result == null)
                               result = new List<int>();
                           // GetInt32 would throw on a NULL SLevel. The catch would then return
                           // whatever levels were already added.
                           result.Add(clevel);
                          }
                    myReader.Close();
                    myReader.Dispose();
                    AjouteDebugSQL("findScheduleLevelsUsedByPlaylists: s3=" + s);
                  }

                }
            }
       }
      catch(Exception e)
          {error = e.Message;
           // After any failure the method returns null, or the levels already added if the failure
           // came during the last read.
           AjouteDebugSQL("findScheduleLevelsUsedByPlaylists: error=" + error);
          }
      finally
        {if (myConnection != null)
              {if (myConnection.State == System.Data.ConnectionState.Open)
                    myConnection.Close();
               myConnection.Dispose();
              }   // fin si la connection est ouverte
        }  // fin du finally


      return result;}
     // ----------------------------------------------------------------
     public List<SEItem> readAllSEItemOfScheduleGroupSQL(int compteur)
     {List<SEItem> lsei = new List<SEItem>();

      // The list is created above but not returned here: a 0 id gives null, not an empty list.
      if (compteur == 0)
          return null;

      SqlConnection myConnection = null;
      try
         {myConnection = new SqlConnection(myConnectionStringRead);
          if (myConnection != null)
              {myConnection.Open();
               // Playlist items that belong to a schedule group are stored in ScheduleElementItems
               // under a negative SEID, the group id with its sign flipped. For example, group 12
               // owns the rows with SEID -12. This keeps them apart from items of real schedule
               // elements, which use positive SEIDs.
               int seid2 = -(compteur);
               String myQuery = "SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE (((ScheduleElementItems.SEID)=" + seid2.ToString() + ")) ORDER BY ScheduleElementItems.order1;";
               SqlCommand mySQLCommand = new SqlCommand(myQuery);
               mySQLCommand.Connection = myConnection;
               SqlDataReader myReader = mySQLCommand.ExecuteReader();
               while (myReader.Read())
                  {SEItem sei=readSEItemSQL(myReader);
                   // readSEItemSQL builds each SEItem from the reader's current row, so it must be
                   // called only after Read returned true.
                   lsei.Add(sei);
                  }
              myReader.Close();
              myReader.Dispose();
              }
         }
     catch (Exception e)
         {error = e.Message;
          // Items read before a failure are kept and returned.
          AjouteDebugSQL("readAllSEItemOfScheduleGroup: error=" + error);
         }
     finally
         {if (myConnection != null)
                 { if (myConnection.State == System.Data.ConnectionState.Open)
                      myConnection.Close();
                   myConnection.Dispose();
                 }    //fin si la connection est ouverte
         }   // fin du finally

     return lsei;}
     // ----------------------------------------------------------------
     public bool testeSiMediaItemUtiliseSQL(int compteur)
     {List<SEItem> lsei = new List<SEItem>();
      //Attention compteur est l'id de la médiathèque
      if (compteur == 0)
          return false;

      // Answers whether any ScheduleElementItems row refers to the given media item. It checks
      // both schedule element items and group items, because it filters only on MediaItemID and
      // not on SEID.
      bool result=false;
      SqlConnection myConnection = null;
      try
        {myConnection = new SqlConnection(myConnectionStringRead);
         if (myConnection != null)
            {myConnection.Open();
             int id=compteur;
             // SELECT * is used, but only the presence of a first row matters.
             String myQuery = "SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE ((ScheduleElementItems.MediaItemID)=" + id.ToString() + ");";
             SqlCommand mySQLCommand = new SqlCommand(myQuery);
             mySQLCommand.Connection = myConnection;
             SqlDataReader myReader = mySQLCommand.ExecuteReader();
             // A single Read is enough, and the other rows are never fetched.
             if (myReader.Read())
                {result = true;
                }
             myReader.Close();
             myReader.Dispose();
            }
        }
     catch (Exception e)
         {error = e.Message;
          AjouteDebugSQL("readAllSEItemOfScheduleGroup: error=" + error);
         }
     finally
         {if (myConnection != null)
                 { if (myConnection.State == System.Data.ConnectionState.Open)
                      myConnection.Close();
                   myConnection.Dispose();
                 }    //fin si la connection est ouverte
         }   // fin du finally

     // false is also the result when the query fails, so a read error looks the same as an unused
     // media item.
     return result;}
     // ----------------------------------------------------------------
     public void saveScheduleGroupSQL(ScheduleGroups sg)
     {if (sg == null)
           return;
      SqlConnection myConnection = null;
      try
         {myConnection = new SqlConnection(myConnectionString);
          if (myConnection != null)
              {myConnection.Open();

               }
        }
     catch (Exception e)
         {error = e.Message;
         }
     finally
         {if (myConnection != null)
                 { if (myConnection.State == System.Data.ConnectionState.Open)
                      myConnection.Close();
                   myConnection.Dispose();
                 }    //fin si la connection est ouverte
         }   // fin du finally


     }
     //--------------------------------------------------------------------
     //--------------------------------------------------------------------
     //--------------------------------------------------------------------


     public List<CompaniesLevels> getCompaniesLevelsListSQL(int company_ID)
     {List<CompaniesLevels> result = new List<CompaniesLevels>();
      // Returns every Companies row as a CompaniesLevels object. The query has no WHERE clause.
      SqlConnection myConnection = null;
      try {myConnection = new SqlConnection(myConnectionStringRead);
           if (myConnection != null)
              {myConnection.Open();
               string myQuery;
               myQuery = "SELECT * FROM Companies;";
               SqlCommand mySQLCommand = new SqlCommand(myQuery);
               mySQLCommand.Connection = myConnection;
               // Columns are read by position under SELECT *, so the order is 0 id, 1 name, 2
               // password, 3 level, 4 passwordforRegister. Changing the table's column order would
               // break this mapping.
               SqlDataReader myReader = mySQLCommand.ExecuteReader();
               // An empty table or a failed read returns an empty list, never null.
               while (myReader.Read())
                     {CompaniesLevels cl = new CompaniesLevels();

                      // Each column is checked for NULL first. A NULL column leaves the field at
                      // its default instead of throwing.
                      if (!myReader.IsDBNull(0))
                           cl.compteur = myReader.GetInt32(0);
                      if (!myReader.IsDBNull(1))
                           cl.name = myReader.GetString(1);
                      if (!myReader.IsDBNull(2))
                           cl.password = myReader.GetString(2);
                      if (!myReader.IsDBNull(3))
                           cl.level = myReader.GetInt32(3);
                      if (!myReader.IsDBNull(4))
                           cl.passwordforRegister = myReader.GetString(4);

                      result.Add(cl);
                     }
               myReader.Close();
               myReader.Dispose();
               }
          }
      catch (Exception e)
          {error = e.Message;
           // The message is logged with no method label.
           AjouteDebugSQL(error);
          }
      finally
          {if (myConnection != null)
                  { if (myConnection.State == System.Data.ConnectionState.Open)
                       myConnection.Close();
                    myConnection.Dispose();
                  }    //fin si la connection est ouverte
          }   // fin du finally

 return result;}
     //--------------------------------------------------------------------
     public void matruSQL(int id,string name)
     {SqlConnection myConnection = null;
      // Sets Companies.key to name and key1 to '0' for the company with the given id. A missing id
      // matches no row and changes nothing.
      try {myConnection = new SqlConnection(myConnectionString);
           if (myConnection != null)
              {myConnection.Open();
               string myQuery;
               myQuery = "UPDATE Companies SET Companies.[key]=@key,Companies.[key1]='0'";
               myQuery += " WHERE ((Companies.companyID)=" + id.ToString() + ");";

               SqlCommand mySQLCommand = new SqlCommand(myQuery);
               // A null or empty name stores an empty string with a declared size of 50.
               if (name ==null || name == "")
                    mySQLCommand.Parameters.Add("@key", SqlDbType.NVarChar,50).Value = "";
               else
                  {int l=name.Length;
                   // The declared size is twice the length plus one. For example, "abc" gives l =
                   // 4 and a size of 8, which is more than the 3 characters stored.
                   l++;
                   mySQLCommand.Parameters.Add("@key", SqlDbType.NVarChar,l*2).Value = name;
                  }
               mySQLCommand.Connection= myConnection;
               mySQLCommand.ExecuteNonQuery();
               mySQLCommand.Dispose();
              }
         }
     catch (Exception e)
         {error = e.Message;
         // Failures are logged under the matruCE label.
         AjouteDebugSQL("matruCE: error = " + error);
         }
     finally
         {if (myConnection != null)
                 { if (myConnection.State == System.Data.ConnectionState.Open)
                      myConnection.Close();
                   myConnection.Dispose();
                 }    //fin si la connection est ouverte
         }   // fin du finally


 return;}

     //--------------------------------------------------------------------
     public void CompaniesRenameSQL(CompaniesLevels cl)
     {SqlConnection myConnection = null;
      // Writes both the name and the password of cl to the company whose id is cl.compteur. A null
      // cl throws inside this try and only sets error.
      try {myConnection = new SqlConnection(myConnectionString);
           if (myConnection != null)
              {myConnection.Open();
               String myQuery;
               myQuery = "UPDATE Companies SET Companies.[Name]=@Name,Companies.[password]=@password";
               myQuery += " WHERE ((Companies.companyID)=" + cl.compteur.ToString() + ");";
               // The logged query text holds the id but not the name or password, which travel as
               // parameters.
               AjouteDebugSQL( "CompaniesLevelsRename:" + myQuery);
               SqlCommand mySQLCommand = new SqlCommand(myQuery);
               mySQLCommand.Parameters.Add("@Name", SqlDbType.NVarChar,50).Value = cl.name;
               mySQLCommand.Parameters.Add("@password", SqlDbType.NVarChar, 50).Value = cl.password;
               mySQLCommand.Connection = myConnection;
               mySQLCommand.ExecuteNonQuery();
               mySQLCommand.Dispose();
               }
          }
      catch (Exception e)
          {error = e.Message;
          }
      finally
          {if (myConnection != null)
                  { if (myConnection.State == System.Data.ConnectionState.Open)
                       myConnection.Close();
                    myConnection.Dispose();
                  }    //fin si la connection est ouverte
          }   // fin du finally


      }
    //--------------------------------------------------------------------
    public void CompaniesLevelsRenameSQL(int id, string name)
        {SqlConnection myConnection = null;
         // Updates only the Name column and leaves the password unchanged, unlike
         // CompaniesRenameSQL.
         try {myConnection = new SqlConnection(myConnectionString);
              if (myConnection != null)
                 {myConnection.Open();
                  String myQuery;
                  myQuery = "UPDATE Companies SET Companies.[Name]=@Name";
                  myQuery += " WHERE ((Companies.companyID)=" + id.ToString() + ");";
                  AjouteDebugSQL("CompaniesLevelsRename:" + myQuery);
                  SqlCommand mySQLCommand = new SqlCommand(myQuery);
                  mySQLCommand.Parameters.Add("@Name", SqlDbType.NVarChar,50).Value = name;
                  mySQLCommand.Connection = myConnection;
                  mySQLCommand.ExecuteNonQuery();
                  mySQLCommand.Dispose();
                  }
             }
         catch (Exception e)
             {error = e.Message;
             }
         finally
             {if (myConnection != null)
                 { if (myConnection.State == System.Data.ConnectionState.Open)
                      myConnection.Close();
                   myConnection.Dispose();
                 }    //fin si la connection est ouverte
             }   // fin du finally


         }
     //--------------------------------------------------------------------
     public void CompaniesLevelsDelete1SQL(ref SqlConnection myConnection,int id, int mode)
     {
       //effacement des sous niveaux
       String myQuery;
       // Deletes the company id and its whole subtree on a connection the caller opened. It has no
       // try block, so any exception stops the work and reaches the caller's catch, and rows
       // already deleted stay deleted because no transaction is used. mode 0 removes everything,
       // mode 1 keeps the users, mainOptions and Companies rows, and mode 2 or higher also keeps
       // the media rows.
       List<int> ls = new List<int>();
       // Child companies are the rows whose master_companyID equals id. Column 0 of SELECT * is
       // taken as the child's id.
       myQuery = "SELECT * FROM Companies WHERE ((Companies.master_companyID)=" + id.ToString() + ");";
       SqlCommand mySQLCommand = new SqlCommand(myQuery);
       mySQLCommand.Connection = myConnection;
       SqlDataReader myReader = mySQLCommand.ExecuteReader();
       // Rows with a null or 0 id are skipped. All ids are collected and the reader is closed
       // before recursing, because the same connection cannot carry a second command while a
       // reader is still open on it.
       while (myReader.Read())
             {int cid=0;
              if (!myReader.IsDBNull(0))
                 cid = myReader.GetInt32(0);
              if (cid != 0)
                  ls.Add(cid);
             }
       myReader.Close();
       myReader.Dispose();
       // Each child level is deleted with the same mode as its parent. Its own children are
       // processed before control returns here.
       for (int i = 0; i < ls.Count; i++)
       {CompaniesLevelsDelete1SQL(ref myConnection, ls[i], mode);
       }

       //effacer les niveaux
       ls = new List<int>();
       // The company's schedule levels are found by company_ID and are deleted by
       // ScheduleLevelsDelete1SQL on this same connection.
       myQuery = "SELECT * FROM ScheduleLevels WHERE ((ScheduleLevels.company_ID)=" + id.ToString() + ");";
       mySQLCommand = new SqlCommand(myQuery);
       mySQLCommand.Connection = myConnection;
       myReader = mySQLCommand.ExecuteReader();
       while (myReader.Read())
       {int cid = 0;
        if (!myReader.IsDBNull(0))
            cid = myReader.GetInt32(0);
        if (cid != 0)
            ls.Add(cid);
       }
       myReader.Close();
       myReader.Dispose();
       // The schedule-level ids are likewise collected before the deletion calls for the same
       // reason: one open reader per connection.
       for (int i = 0; i < ls.Count; i++)
       {ScheduleLevelsDelete1SQL(ref myConnection, ls[i]);
       }
       //effacer les ScheduleGroups
       ls=new List<int>();
       // Schedule groups are gathered first so that their items can be removed before the group
       // rows.
       myQuery = "SELECT * FROM ScheduleGroups WHERE ((ScheduleGroups.company_ID)=" + id.ToString() + ");";
       mySQLCommand = new SqlCommand(myQuery);
       mySQLCommand.Connection = myConnection;
       myReader = mySQLCommand.ExecuteReader();
       while (myReader.Read())
           {int cid=0;
            if (!myReader.IsDBNull(0))
                cid = myReader.GetInt32(0);
            if (cid!=0)
                ls.Add(cid);
           }
       myReader.Close();
       myReader.Dispose();
       for (int i = 0; i < ls.Count; i++)
       {   myQuery = "DELETE FROM ScheduleElementItems WHERE ((SEID)=" + (-(ls[i])).ToString() + ");";
           // Group items are stored under the negated group id, so group 12 deletes the items with
           // SEID -12.
           mySQLCommand = new SqlCommand(myQuery);
           mySQLCommand.Connection = myConnection;
           mySQLCommand.ExecuteNonQuery();
           mySQLCommand.Dispose();
       }
       //effacement de la base
       myQuery = "DELETE FROM ScheduleGroups WHERE (((company_ID)=" + id.ToString() + "));";
       // The groups themselves are deleted after their items, and this happens in every mode.
       mySQLCommand = new SqlCommand(myQuery);
       mySQLCommand.Connection = myConnection;
       mySQLCommand.ExecuteNonQuery();
       mySQLCommand.Dispose();

       // Mode 0 or 1 only. After this id's MediaItems, the Rens*, masterDBKeywords and MediasDatabases
       // rows whose media item is gone are removed.
       if (mode < 2)
           {myQuery = "DELETE FROM MediaItems WHERE (((MediaItems.company_ID)=" + id.ToString() + "));";
            // Media items are removed only for this company. The cleanups below then work on the
            // whole table.
            mySQLCommand = new SqlCommand(myQuery);
            mySQLCommand.Connection = myConnection;
            mySQLCommand.ExecuteNonQuery();
            mySQLCommand.Dispose();

            // The Rens* cleanups remove every row whose numId is no longer in MediaItems, not just
            // this company's rows. They run once per company visited, so a company with two child
            // companies runs them three times.
            myQuery = "DELETE FROM RensDate WHERE numId NOT IN (SELECT compteur FROM MediaItems);";
            mySQLCommand = new SqlCommand(myQuery);
            mySQLCommand.Connection = myConnection;
            mySQLCommand.ExecuteNonQuery();
            mySQLCommand.Dispose();

            myQuery = "DELETE FROM RensNum WHERE numId NOT IN (SELECT compteur FROM MediaItems);";
            mySQLCommand = new SqlCommand(myQuery);
            mySQLCommand.Connection = myConnection;
            mySQLCommand.ExecuteNonQuery();
            mySQLCommand.Dispose();

            myQuery = "DELETE FROM RensString WHERE numId NOT IN (SELECT compteur FROM MediaItems);";
            mySQLCommand = new SqlCommand(myQuery);
            mySQLCommand.Connection = myConnection;
            mySQLCommand.ExecuteNonQuery();
            mySQLCommand.Dispose();

            myQuery = "DELETE FROM RensMemo WHERE numId NOT IN (SELECT compteur FROM MediaItems);";
            mySQLCommand = new SqlCommand(myQuery);
            mySQLCommand.Connection = myConnection;
            mySQLCommand.ExecuteNonQuery();
            mySQLCommand.Dispose();

            myQuery = "DELETE FROM masterDBKeywords WHERE databaseID NOT IN (SELECT compteur FROM MediaItems);";
            mySQLCommand = new SqlCommand(myQuery);
            mySQLCommand.Connection = myConnection;
            mySQLCommand.ExecuteNonQuery();
            mySQLCommand.Dispose();

            // A MediasDatabases row goes if either of its two ids no longer names a media item.
            myQuery = "DELETE FROM MediasDatabases WHERE dataBaseId NOT IN (SELECT compteur FROM MediaItems) OR mediaId NOT IN (SELECT compteur FROM MediaItems);";
            mySQLCommand = new SqlCommand(myQuery);
            mySQLCommand.Connection = myConnection;
            mySQLCommand.ExecuteNonQuery();
            mySQLCommand.Dispose();



           }

       // Mode 0 only. The Companies row is removed last, after every row that refers to it through
       // company_ID.
       if (mode < 1)
           {myQuery = "DELETE FROM users WHERE (((users.company_ID)=" + id.ToString() + "));";
            // users and mainOptions rows are deleted before the Companies row itself.
            mySQLCommand = new SqlCommand(myQuery);
            mySQLCommand.Connection = myConnection;
            mySQLCommand.ExecuteNonQuery();
            mySQLCommand.Dispose();

            myQuery = "DELETE FROM mainOptions WHERE (((mainOptions.company_ID)=" + id.ToString() + "));";
            mySQLCommand = new SqlCommand(myQuery);
            mySQLCommand.Connection = myConnection;
            mySQLCommand.ExecuteNonQuery();
            mySQLCommand.Dispose();

            myQuery = "DELETE FROM Companies WHERE (((Companies.companyID)=" + id.ToString() + "));";
            mySQLCommand = new SqlCommand(myQuery);
            mySQLCommand.Connection = myConnection;
            mySQLCommand.ExecuteNonQuery();
            mySQLCommand.Dispose();

           }




     return;}
     //--------------------------------------------------------------------
     public bool CompaniesLevelsDeleteSQL(int id)
     {SqlConnection myConnection = null;
      // Deletes a company and everything under it, but only if the Companies table holds at least
      // two rows. The last remaining company therefore cannot be deleted this way.
      int utilisateurs = 0;
      try
          {myConnection = new SqlConnection(myConnectionString);
           if (myConnection != null)
               {myConnection.Open();
                String myQuery;
                myQuery = "SELECT * FROM Companies;";
                SqlCommand mySQLCommand = new SqlCommand(myQuery);
                mySQLCommand.Connection = myConnection;
                // CloseConnection makes closing the reader also close the connection. The finally
                // block then finds it closed and only disposes it.
                SqlDataReader myReader = mySQLCommand.ExecuteReader(CommandBehavior.CloseConnection);
                // Each row read counts once. The count covers all companies, not just the
                // top-level ones.
                while (myReader.Read())
                      {utilisateurs++;
                      }
                myReader.Close();
                myReader.Dispose();
               }
          }
      catch
          {}
      finally
          {if (myConnection != null)
                  { if (myConnection.State == System.Data.ConnectionState.Open)
                       myConnection.Close();
                    myConnection.Dispose();
                  }    //fin si la connection est ouverte
          }   // fin du finally

      // If the count query fails, utilisateurs stays at 0 or a partial count, so the method
      // returns false without deleting anything.
      if (utilisateurs < 2)
             return false;

      // The first connection was disposed in the finally above, so the deletion opens a new one.
      myConnection = null;
      try
          {myConnection = new SqlConnection(myConnectionString);
           if (myConnection != null)
               {myConnection.Open();
                // Mode 0 removes media, users, mainOptions and the Companies rows for id and every
                // company below it.
                CompaniesLevelsDelete1SQL(ref myConnection,id,0);
               }
          }
      catch (Exception e)
          {error = e.Message;
          }
      finally
          {if (myConnection != null)
                  { if (myConnection.State == System.Data.ConnectionState.Open)
                       myConnection.Close();
                    myConnection.Dispose();
                  }    //fin si la connection est ouverte
          }   // fin du finally

      // true means only that the row-count check passed. An exception during deletion is kept in
      // error and true is still returned.
      return true;}
     //--------------------------------------------------------------------

     public void CompaniesLevelsClearSQL(int id,int mode)
     {
       // on efface les ScheduleGroups
       SqlConnection myConnection = null;
       try
       {
           myConnection = new SqlConnection(myConnectionString);
           if (myConnection != null)
           {
               myConnection.Open();
               // Unlike CompaniesLevelsDeleteSQL, there is no row-count guard, and the caller
               // picks the mode. For example, mode 1 empties the schedule and media data but keeps
               // the company, its users and its options, while mode 2 also keeps the media items.
               CompaniesLevelsDelete1SQL(ref myConnection, id,mode);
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
               if (myConnection.State == System.Data.ConnectionState.Open)
                   myConnection.Close();
               myConnection.Dispose();
           }    //fin si la connection est ouverte
       }   // fin du finally

    return;}
     //--------------------------------------------------------------------
     public void CompaniesLevelsAddSubLevelSQL(int master, string name)
     {
      // Adds a child company under master, filling only Name and master_companyID. Its other
      // columns take whatever the table defines, and the new id is not read back.
      SqlConnection myConnection = null;
      try {myConnection = new SqlConnection(myConnectionString);
           if (myConnection !=null)
              {myConnection.Open();
               String myQuery="INSERT INTO Companies([Name],[master_companyID]) VALUES (";
               myQuery += "@Name," ;
               myQuery += "'" + master.ToString() + "');";

               AjouteDebugSQL("CompaniesLevelsAddSubLevel:" + master.ToString() + " name:" + name);

               // A null name is stored as an empty string, as in the ScheduleGroups inserts.
               if (name == null)
                  name = "";
               SqlCommand mySQLCommand = new SqlCommand(myQuery);
               mySQLCommand.Parameters.Add("@Name", SqlDbType.NVarChar,50).Value = name;
               mySQLCommand.Connection = myConnection;
               mySQLCommand.ExecuteNonQuery();
               mySQLCommand.Dispose();
              }
          }
      catch (Exception e)
          {error = e.Message;
          }
      finally
          {if (myConnection != null)
                  { if (myConnection.State == System.Data.ConnectionState.Open)
                       myConnection.Close();
                    myConnection.Dispose();
                  }    //fin si la connection est ouverte
          }   // fin du finally

     }
     //--------------------------------------------------------------------



     //-----------------------------------------------
    }}
