/*
 * Reads and writes categories, field definitions, value lists and per-ID records, choosing a
 * backend on every call from TVT.typeDB. A value of 1 hands off to the CE-suffixed methods, 2 to
 * the SQL-suffixed ones, and any other value runs the OleDb code shown here. Each dispatching
 * method opens its own connection, using myConnectionStringRead for queries and myConnectionString
 * for writes, and closes and disposes it in a finally block. In the OleDb branch, exceptions are
 * caught, their message is stored in error, and the method returns what it had built. Record edits
 * go through effectueModifsID, which routes each line by field type to one of four per-table
 * helpers; the helpers share one open connection and add inserted identities to a common result.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text;
using System.Timers;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace QuaviZo.sources
{
  public partial class TVToolsLocalDatabase
  {
    /// <summary>
    /// Connection string for the write paths, saveModifRensCategory and effectueModifsID; every
    /// query method in the OleDb branch opens myConnectionStringRead instead.
    /// </summary>
    public string myConnectionString;
    public string myConnectionStringRead;
    /// <summary>
    /// Set to the message of the exception caught in an OleDb branch. Nothing shown here resets it,
    /// so it keeps the last message even after later calls succeed.
    /// </summary>
    public string error;
    public string info;
    public int ok;
    /// <summary>
    /// Context read on every call: typeDB selects the backend, traceDuration enables timing logs,
    /// AjouteDebug receives debug text, and getMessage supplies the label of the header category.
    /// </summary>
    private masterTVTClass TVT;
    /// <summary>
    /// Win32 import that writes the 8.3 short form of path into shortPath, whose capacity is
    /// shortPathLength. It returns the number of characters written, the required size when the
    /// buffer is too small, or 0 on failure.
    /// </summary>
    [DllImport("kernel32.dll",
      EntryPoint = "GetShortPathName",
      CharSet = CharSet.Auto)]
    public static extern int GetShortPathName([MarshalAs(UnmanagedType.LPTStr)] string path, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder shortPath, int shortPathLength);

    /// <summary>
    /// Returns the categories: a header entry first, then the rows from RensCategory, sorted by the
    /// position stored in _bufVX[0] and capped at maxC rows. On failure the list still holds at
    /// least the header.
    /// </summary>
    public List<rensCategory> chercheCategory(int maxC)
    {
      switch (TVT.typeDB)
      {
        case 1:
          return this.chercheCategoryCE(maxC);
        case 2:
          return this.chercheCategorySQL(maxC);
        default:
          List<rensCategory> rensCategoryList = new List<rensCategory>();
          OleDbConnection connection = (OleDbConnection) null;
          // Masking off the sign bit keeps the tick count non-negative, so the duration logged at
          // the end is a plain subtraction of two masked values.
          int tickCount = Environment.TickCount & int.MaxValue;
          // Zero means no limit was asked for, and the limit never exceeds 46. For example, maxC
          // 10 stays 10, while 0 or 60 both become 46.
          if (maxC == 0 || maxC >= 46)
            maxC = 46;
          try
          {
            // The synthetic first entry uses counter -1 and catNum 0, so it can be told apart from
            // stored rows. It is added before the connection opens, which is why even a failed
            // call returns it.
            rensCategory rensCategory1 = new rensCategory();
            rensCategory1._compteur = -1;
            rensCategory1._catNum = 0;
            rensCategory1._catName = this.TVT.getMessage(88);
            rensCategoryList.Add(rensCategory1);
            // Rows are read into this second list in catNum order, then moved into the result by
            // position, so the SQL order only decides ties.
            List<rensCategory> rensCategoryList2 = new List<rensCategory>();
            connection = new OleDbConnection(this.myConnectionStringRead);
            if (connection != null)
            {
              connection.Open();
              int num = 0;
              // Columns are read by ordinal, so the table must keep counter, catNum, name, order,
              // color and the ten bufVX values in positions 0 to 14.
              OleDbDataReader oleDbDataReader = new OleDbCommand("SELECT RensCategory.* FROM RensCategory ORDER BY RensCategory.catNum;")
              {
                Connection = connection
              }.ExecuteReader();
              while (oleDbDataReader.Read())
              {
                rensCategory rensCategory2 = new rensCategory();
                if (!oleDbDataReader.IsDBNull(0))
                  rensCategory2._compteur = oleDbDataReader.GetInt32(0);
                if (!oleDbDataReader.IsDBNull(1))
                  rensCategory2._catNum = oleDbDataReader.GetInt32(1);
                if (!oleDbDataReader.IsDBNull(2))
                  rensCategory2._catName = oleDbDataReader.GetString(2);
                if (!oleDbDataReader.IsDBNull(3))
                  rensCategory2._catOrder = oleDbDataReader.GetInt32(3);
                if (!oleDbDataReader.IsDBNull(4))
                  rensCategory2._catColor = oleDbDataReader.GetInt32(4);
                if (!oleDbDataReader.IsDBNull(5))
                  rensCategory2._bufVX[0] = oleDbDataReader.GetInt32(5);
                if (!oleDbDataReader.IsDBNull(6))
                  rensCategory2._bufVX[1] = oleDbDataReader.GetInt32(6);
                if (!oleDbDataReader.IsDBNull(7))
                  rensCategory2._bufVX[2] = oleDbDataReader.GetInt32(7);
                if (!oleDbDataReader.IsDBNull(8))
                  rensCategory2._bufVX[3] = oleDbDataReader.GetInt32(8);
                if (!oleDbDataReader.IsDBNull(9))
                  rensCategory2._bufVX[4] = oleDbDataReader.GetInt32(9);
                if (!oleDbDataReader.IsDBNull(10))
                  rensCategory2._bufVX[5] = oleDbDataReader.GetInt32(10);
                if (!oleDbDataReader.IsDBNull(11))
                  rensCategory2._bufVX[6] = oleDbDataReader.GetInt32(11);
                if (!oleDbDataReader.IsDBNull(12))
                  rensCategory2._bufVX[7] = oleDbDataReader.GetInt32(12);
                if (!oleDbDataReader.IsDBNull(13))
                  rensCategory2._bufVX[8] = oleDbDataReader.GetInt32(13);
                if (!oleDbDataReader.IsDBNull(14))
                  rensCategory2._bufVX[9] = oleDbDataReader.GetInt32(14);
                ++num;
                // num is the 1-based read index. A row with no stored position takes its read
                // index, and positions above 46 are clamped to 46 so they still fall inside the
                // placement loop. For example, the third row with position 0 gets 3, and a row
                // with 90 gets 46.
                if (rensCategory2._bufVX[0] == 0)
                  rensCategory2._bufVX[0] = num;
                else if (rensCategory2._bufVX[0] > 46)
                  rensCategory2._bufVX[0] = 46;
                rensCategoryList2.Add(rensCategory2);
                // Stops reading once maxC rows are loaded. With maxC 46, a table of 50 rows yields
                // 46 categories plus the header.
                if (num >= maxC)
                  break;
              }
              oleDbDataReader.Close();
              oleDbDataReader.Dispose();
            }
            // Positions 0 to 46 are placed here, in ascending order, and only the first
            // category holding each position is taken. Duplicates fall through to the tail in
            // catNum order. For example, positions [3, 1, 1] for A, B, C
            // give [header, B, A, C].
            for (int index1 = 0; index1 <= 46; ++index1)
            {
              // The break right after RemoveAt matters: only one row is moved per position, and
              // the loop never reads past a shifted index.
              for (int index2 = 0; index2 < rensCategoryList2.Count; ++index2)
              {
                if (rensCategoryList2[index2]._bufVX[0] == index1)
                {
                  rensCategoryList.Add(rensCategoryList2[index2]);
                  rensCategoryList2.RemoveAt(index2);
                  break;
                }
              }
            }
            // Rows whose position matched nothing, or duplicated one already taken, keep their
            // catNum order here.
            for (int index = 0; index < rensCategoryList2.Count; ++index)
              rensCategoryList.Add(rensCategoryList2[index]);
          }
          catch (Exception ex)
          {
            // An exception during reading skips the reordering, so the caller gets only the header
            // plus any rows moved before the failure.
            this.error = ex.Message;
          }
          finally
          {
            if (connection != null)
            {
              if (connection.State == ConnectionState.Open)
                connection.Close();
              connection.Dispose();
            }
          }
          if (this.TVT.traceDuration)
          {
            // Elapsed milliseconds since the start of the call, logged only when timing traces are
            // enabled.
            int num = (Environment.TickCount & int.MaxValue) - tickCount;
            this.TVT.AjouteDebug("chercheCategory: duration of SQL: " + num.ToString() + "ms");
          }
          return rensCategoryList;
      }
    }

    /// <summary>
    /// Writes one category back by its counter. The caller must pass an already open connection;
    /// exceptions propagate to the caller.
    /// </summary>
    public void saveModifRensCategory1(
      ref OleDbConnection myConnection,
      rensCategory rc)
    {
      // OleDb parameters are positional, so the single ? is bound to catName by the one parameter
      // added below. Order, color and the ten bufVX values are written as quoted text literals.
      string cmdText = "UPDATE RensCategory SET [catName]=?,[catOrder]='" + rc._catOrder.ToString() + "',[catColor]='" + rc._catColor.ToString() + "'";
      // Appends bufVX0 through bufVX9 from _bufVX[0..9], so rc._bufVX must hold at least ten
      // entries.
      for (int index = 0; index < 10; ++index)
        cmdText = cmdText + ",[bufVX" + index.ToString() + "]='" + rc._bufVX[index].ToString() + "'";
      string str = cmdText + " WHERE (([compteur])=" + rc._compteur.ToString() + ");";
      this.TVT.AjouteDebug("update effectueModifsIDString:" + str);
      OleDbCommand oleDbCommand = new OleDbCommand(str);
      // A null or empty name is stored as an empty string with size 255. Otherwise the size is
      // twice the length plus one, so "News" gets (4+1)*2 = 10.
      if (rc._catName == null || rc._catName == "")
        oleDbCommand.Parameters.Add("@catName", OleDbType.Char, 255).Value = (object) "";
      else
        oleDbCommand.Parameters.Add("@catName", OleDbType.Char, (rc._catName.Length + 1) * 2).Value = (object) rc._catName;
      oleDbCommand.Connection = myConnection;
      oleDbCommand.ExecuteNonQuery();
    }

    /// <summary>
    /// Saves a whole category list in the given order. A null or empty list returns at once,
    /// without opening a connection.
    /// </summary>
    public void saveModifRensCategory(List<rensCategory> rcl)
    {
      switch (TVT.typeDB)
      {
        case 1:
          this.saveModifRensCategoryCE(rcl);
          break;
        case 2:
          this.saveModifRensCategorySQL(rcl);
          break;
        default:
          OleDbConnection myConnection = (OleDbConnection) null;
          if (rcl == null || rcl.Count == 0)
            break;
          try
          {
            myConnection = new OleDbConnection(this.myConnectionString);
            if (myConnection != null)
            {
              myConnection.Open();
              for (int index = 0; index < rcl.Count; ++index)
              {
                // The list index becomes the stored position, overwriting _bufVX[0] on the
                // caller's objects. The first item gets 1, the second 2, and so on, so the next
                // chercheCategory returns them in this order.
                rcl[index]._bufVX[0] = index + 1;
                // Every row goes through the same open connection. If a row fails, the loop ends
                // there and the rows already updated stay written.
                this.saveModifRensCategory1(ref myConnection, rcl[index]);
              }
            }
            break;
          }
          catch (Exception ex)
          {
            // The exception is swallowed after its message is stored, so the caller sees no
            // failure apart from the error field.
            this.error = ex.Message;
            break;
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

    /// <summary>
    /// Returns every field definition from RensFields in ordreChamp order. On failure it returns
    /// the rows read so far and stores the message in error.
    /// </summary>
    public List<Champs> chercheChamps()
    {
      switch (TVT.typeDB)
      {
        case 1:
          return this.chercheChampsCE();
        case 2:
          return this.chercheChampsSQL();
        default:
          List<Champs> champsList = new List<Champs>();
          OleDbConnection connection = (OleDbConnection) null;
          int tickCount = Environment.TickCount & int.MaxValue;
          try
          {
            connection = new OleDbConnection(this.myConnectionStringRead);
            if (connection != null)
            {
              connection.Open();
              // Ten columns are read by ordinal, 0 to 9: counter, type, order, description, name,
              // search flag, duplicate flag, category type ID, format and paramSEI.
              OleDbDataReader oleDbDataReader = new OleDbCommand("SELECT RensFields.* FROM RensFields ORDER BY RensFields.ordreChamp;")
              {
                Connection = connection
              }.ExecuteReader();
              while (oleDbDataReader.Read())
              {
                Champs champs = new Champs();
                if (!oleDbDataReader.IsDBNull(0))
                  champs._CompteurNomsChamps = oleDbDataReader.GetInt32(0);
                if (!oleDbDataReader.IsDBNull(1))
                  champs._typeChamp = oleDbDataReader.GetInt32(1);
                if (!oleDbDataReader.IsDBNull(2))
                  champs._ordreChamp = oleDbDataReader.GetInt32(2);
                if (!oleDbDataReader.IsDBNull(3))
                  champs._descriptionChamp = oleDbDataReader.GetString(3);
                if (!oleDbDataReader.IsDBNull(4))
                  champs._nomChamp = oleDbDataReader.GetString(4);
                if (!oleDbDataReader.IsDBNull(5))
                  champs._recherche = oleDbDataReader.GetInt32(5);
                if (!oleDbDataReader.IsDBNull(6))
                  champs._dupliquer = oleDbDataReader.GetInt32(6);
                if (!oleDbDataReader.IsDBNull(7))
                  champs._typeCategorieID = oleDbDataReader.GetInt32(7);
                if (!oleDbDataReader.IsDBNull(8))
                  champs._format = oleDbDataReader.GetInt32(8);
                if (!oleDbDataReader.IsDBNull(9))
                  champs.paramSEI = oleDbDataReader.GetString(9);
                champsList.Add(champs);
              }
              oleDbDataReader.Close();
              oleDbDataReader.Dispose();
            }
          }
          catch (Exception ex)
          {
            this.error = ex.Message;
          }
          finally
          {
            if (connection != null)
            {
              if (connection.State == ConnectionState.Open)
                connection.Close();
              connection.Dispose();
            }
          }
          if (this.TVT.traceDuration)
          {
            int num = (Environment.TickCount & int.MaxValue) - tickCount;
            this.TVT.AjouteDebug("chercheChamps: duration of SQL: " + num.ToString() + "ms");
          }
          return champsList;
      }
    }

    /// <summary>
    /// Loads every list definition, then fills each one's _m_RensListe with its entries, all over
    /// one read connection.
    /// </summary>
    public List<RensListeDef> chercheListes()
    {
      switch (TVT.typeDB)
      {
        case 1:
          return this.chercheListesCE();
        case 2:
          return this.chercheListesSQL();
        default:
          List<RensListeDef> rensListeDefList = new List<RensListeDef>();
          OleDbConnection connection = (OleDbConnection) null;
          int tickCount = Environment.TickCount & int.MaxValue;
          string cmdText;
          try
          {
            connection = new OleDbConnection(this.myConnectionStringRead);
            if (connection != null)
            {
              connection.Open();
              // Definitions are read without ORDER BY, so they come back in whatever order the
              // provider returns.
              cmdText = "SELECT RensListeDef.* FROM RensListeDef;";
              OleDbDataReader oleDbDataReader = new OleDbCommand(cmdText)
              {
                Connection = connection
              }.ExecuteReader();
              while (oleDbDataReader.Read())
              {
                RensListeDef rensListeDef = new RensListeDef();
                if (!oleDbDataReader.IsDBNull(0))
                  rensListeDef._compteurLRD = oleDbDataReader.GetInt32(0);
                if (!oleDbDataReader.IsDBNull(1))
                  rensListeDef._categorie = oleDbDataReader.GetInt32(1);
                if (!oleDbDataReader.IsDBNull(2))
                  rensListeDef._type = oleDbDataReader.GetInt32(2);
                if (!oleDbDataReader.IsDBNull(3))
                  rensListeDef._classement = oleDbDataReader.GetInt32(3);
                if (!oleDbDataReader.IsDBNull(4))
                  rensListeDef._designation = oleDbDataReader.GetString(4);
                if (!oleDbDataReader.IsDBNull(5))
                  rensListeDef._defaultValue = oleDbDataReader.GetInt32(5);
                rensListeDefList.Add(rensListeDef);
              }
              // The definitions reader is closed before the per-list queries run on the same
              // connection.
              oleDbDataReader.Close();
              oleDbDataReader.Dispose();
            }
            // One query per definition, so the cost grows with the number of lists. If any query
            // fails, later definitions keep empty entry lists.
            for (int index = 0; index < rensListeDefList.Count; ++index)
            {
              RensListeDef rensListeDef = rensListeDefList[index];
              int compteurLrd = rensListeDef._compteurLRD;
              // Only type 2 with a non-zero classement sorts by the stored ordre; every other
              // combination sorts by Nom. For example, type 2 with classement 1 uses ordre, type 2
              // with classement 0 uses Nom, and type 1 uses Nom whatever the classement.
              cmdText = rensListeDef._type != 2 ? "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + compteurLrd.ToString() + ")) ORDER BY RensListeTable.Nom;" : (rensListeDef._classement != 0 ? "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + compteurLrd.ToString() + ")) ORDER BY RensListeTable.ordre;" : "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + compteurLrd.ToString() + ")) ORDER BY RensListeTable.Nom;");
              OleDbDataReader oleDbDataReader = new OleDbCommand(cmdText)
              {
                Connection = connection
              }.ExecuteReader();
              while (oleDbDataReader.Read())
              {
                RensListe rensListe = new RensListe();
                if (!oleDbDataReader.IsDBNull(0))
                  rensListe._compteur = oleDbDataReader.GetInt32(0);
                if (!oleDbDataReader.IsDBNull(1))
                  rensListe._numeroListe = oleDbDataReader.GetInt32(1);
                if (!oleDbDataReader.IsDBNull(2))
                  rensListe._ordre = oleDbDataReader.GetInt32(2);
                if (!oleDbDataReader.IsDBNull(3))
                  rensListe._Nom = oleDbDataReader.GetString(3);
                rensListeDef._m_RensListe.Add(rensListe);
              }
              oleDbDataReader.Close();
              oleDbDataReader.Dispose();
            }
          }
          catch (Exception ex)
          {
            this.error = ex.Message;
          }
          finally
          {
            if (connection != null)
            {
              if (connection.State == ConnectionState.Open)
                connection.Close();
              connection.Dispose();
            }
          }
          if (this.TVT.traceDuration)
          {
            int num = (Environment.TickCount & int.MaxValue) - tickCount;
            this.TVT.AjouteDebug("chercheListes: duration of SQL: " + num.ToString() + "ms");
          }
          return rensListeDefList;
      }
    }

    /// <summary>
    /// Reloads the entries of one list using the same ordering rule as chercheListes. Returns null,
    /// not an empty list, when no row matches or the query fails, so callers must check for null.
    /// </summary>
    public List<RensListe> reloadListe(int compteurLRD, int type, int classement)
    {
      switch (TVT.typeDB)
      {
        case 1:
          return this.reloadListeCE(compteurLRD, type, classement);
        case 2:
          return this.reloadListeSQL(compteurLRD, type, classement);
        default:
          List<RensListe> rensListeList = (List<RensListe>) null;
          OleDbConnection connection = (OleDbConnection) null;
          int tickCount = Environment.TickCount & int.MaxValue;
          int num = compteurLRD;
          try
          {
            connection = new OleDbConnection(this.myConnectionStringRead);
            if (connection != null)
            {
              connection.Open();
              string cmdText = type != 2 ? "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + num.ToString() + ")) ORDER BY RensListeTable.Nom;" : (classement != 0 ? "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + num.ToString() + ")) ORDER BY RensListeTable.ordre;" : "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + num.ToString() + ")) ORDER BY RensListeTable.Nom;");
              OleDbDataReader oleDbDataReader = new OleDbCommand(cmdText)
              {
                Connection = connection
              }.ExecuteReader();
              while (oleDbDataReader.Read())
              {
                RensListe rensListe = new RensListe();
                if (!oleDbDataReader.IsDBNull(0))
                  rensListe._compteur = oleDbDataReader.GetInt32(0);
                if (!oleDbDataReader.IsDBNull(1))
                  rensListe._numeroListe = oleDbDataReader.GetInt32(1);
                if (!oleDbDataReader.IsDBNull(2))
                  rensListe._ordre = oleDbDataReader.GetInt32(2);
                if (!oleDbDataReader.IsDBNull(3))
                  rensListe._Nom = oleDbDataReader.GetString(3);
                // The list is created only when the first row arrives, which is what makes an
                // empty result come back as null.
                if (rensListeList == null)
                  rensListeList = new List<RensListe>();
                rensListeList.Add(rensListe);
              }
              oleDbDataReader.Close();
              oleDbDataReader.Dispose();
            }
          }
          catch (Exception ex)
          {
            this.error = ex.Message;
          }
          finally
          {
            if (connection != null)
            {
              if (connection.State == ConnectionState.Open)
                connection.Close();
              connection.Dispose();
            }
          }
          if (this.TVT.traceDuration)
          {
            int num1 = (Environment.TickCount & int.MaxValue) - tickCount;
            // The trace reuses the chercheListes label, so timings from both methods show up under
            // the same name.
            this.TVT.AjouteDebug("chercheListes: duration of SQL: " + num1.ToString() + "ms");
          }
          return rensListeList;
      }
    }

    /// <summary>
    /// Builds the record for one ID: it merges its rows from RensString, RensMemo, RensNum and
    /// RensDate into _lid in that order, then calls chargeIDInfosFile.
    /// </summary>
    public IDRens chargeID(int numIDRens, string realName)
    {
      switch (TVT.typeDB)
      {
        case 1:
          return this.chargeIDCE(numIDRens, realName);
        case 2:
          return this.chargeIDSQL(numIDRens, realName);
        default:
          // The ID and name are set before the connection opens, so a failed load still returns a
          // record carrying them with an empty or partial _lid.
          IDRens idRens = new IDRens();
          idRens._numIDRens = numIDRens;
          idRens._realName = realName;
          OleDbConnection connection = (OleDbConnection) null;
          int tickCount = Environment.TickCount & int.MaxValue;
          try
          {
            connection = new OleDbConnection(this.myConnectionStringRead);
            if (connection != null)
            {
              connection.Open();
              // Text and memo rows both fill _rensString, numeric rows fill _rensNum and date rows
              // fill _rensDate. Only the table a row came from tells them apart.
              OleDbDataReader oleDbDataReader = new OleDbCommand("SELECT RensString.* FROM RensString WHERE (RensString.numID=" + numIDRens.ToString() + ");")
              {
                Connection = connection
              }.ExecuteReader();
              while (oleDbDataReader.Read())
              {
                IDRensItem idRensItem = new IDRensItem();
                if (!oleDbDataReader.IsDBNull(0))
                  idRensItem._numIDRensItem = oleDbDataReader.GetInt32(0);
                if (!oleDbDataReader.IsDBNull(1))
                  idRensItem._numIDRens = oleDbDataReader.GetInt32(1);
                if (!oleDbDataReader.IsDBNull(2))
                  idRensItem._numeroChamp = oleDbDataReader.GetInt32(2);
                if (!oleDbDataReader.IsDBNull(3))
                  idRensItem._rensString = oleDbDataReader.GetString(3);
                // Every loaded item gets _mode 1, for all four tables.
                idRensItem._mode = 1;
                idRens._lid.Add(idRensItem);
              }
              oleDbDataReader.Close();
              oleDbDataReader = new OleDbCommand("SELECT RensMemo.* FROM RensMemo WHERE (RensMemo.numID=" + numIDRens.ToString() + ");")
              {
                Connection = connection
              }.ExecuteReader();
              while (oleDbDataReader.Read())
              {
                IDRensItem idRensItem = new IDRensItem();
                if (!oleDbDataReader.IsDBNull(0))
                  idRensItem._numIDRensItem = oleDbDataReader.GetInt32(0);
                if (!oleDbDataReader.IsDBNull(1))
                  idRensItem._numIDRens = oleDbDataReader.GetInt32(1);
                if (!oleDbDataReader.IsDBNull(2))
                  idRensItem._numeroChamp = oleDbDataReader.GetInt32(2);
                if (!oleDbDataReader.IsDBNull(3))
                  idRensItem._rensString = oleDbDataReader.GetString(3);
                idRensItem._mode = 1;
                idRens._lid.Add(idRensItem);
              }
              oleDbDataReader.Close();
              oleDbDataReader = new OleDbCommand("SELECT RensNum.* FROM RensNum WHERE (RensNum.numID=" + numIDRens.ToString() + ");")
              {
                Connection = connection
              }.ExecuteReader();
              while (oleDbDataReader.Read())
              {
                IDRensItem idRensItem = new IDRensItem();
                if (!oleDbDataReader.IsDBNull(0))
                  idRensItem._numIDRensItem = oleDbDataReader.GetInt32(0);
                if (!oleDbDataReader.IsDBNull(1))
                  idRensItem._numIDRens = oleDbDataReader.GetInt32(1);
                if (!oleDbDataReader.IsDBNull(2))
                  idRensItem._numeroChamp = oleDbDataReader.GetInt32(2);
                if (!oleDbDataReader.IsDBNull(3))
                  idRensItem._rensNum = oleDbDataReader.GetInt32(3);
                idRensItem._mode = 1;
                idRens._lid.Add(idRensItem);
              }
              oleDbDataReader.Close();
              oleDbDataReader.Dispose();
              oleDbDataReader = new OleDbCommand("SELECT RensDate.* FROM RensDate WHERE (RensDate.numID=" + numIDRens.ToString() + ");")
              {
                Connection = connection
              }.ExecuteReader();
              while (oleDbDataReader.Read())
              {
                IDRensItem idRensItem = new IDRensItem();
                if (!oleDbDataReader.IsDBNull(0))
                  idRensItem._numIDRensItem = oleDbDataReader.GetInt32(0);
                if (!oleDbDataReader.IsDBNull(1))
                  idRensItem._numIDRens = oleDbDataReader.GetInt32(1);
                if (!oleDbDataReader.IsDBNull(2))
                  idRensItem._numeroChamp = oleDbDataReader.GetInt32(2);
                if (!oleDbDataReader.IsDBNull(3))
                  idRensItem._rensDate = oleDbDataReader.GetDateTime(3);
                idRensItem._mode = 1;
                idRens._lid.Add(idRensItem);
              }
              oleDbDataReader.Close();
              oleDbDataReader.Dispose();
              // Runs only after all four tables were read without an exception. It receives the
              // partially built record and the real name.
              this.chargeIDInfosFile(idRens, realName);
            }
          }
          catch (Exception ex)
          {
            // The message is stored, and the record is returned with whatever items were loaded
            // before the failure.
            this.error = ex.Message;
          }
          finally
          {
            if (connection != null)
            {
              if (connection.State == ConnectionState.Open)
                connection.Close();
              connection.Dispose();
            }
          }
          if (this.TVT.traceDuration)
          {
            int num = (Environment.TickCount & int.MaxValue) - tickCount;
            this.TVT.AjouteDebug("chargeID: duration of SQL: " + num.ToString() + "ms");
          }
          return idRens;
      }
    }

    /// <summary>
    /// Applies one text change to RensString on an open connection: commande 1 deletes, 2 updates
    /// and 3 inserts. Any other value does nothing. Exceptions propagate to effectueModifsID.
    /// </summary>
    public void effectueModifsIDString(
      ref OleDbConnection myConnection,
      valiseAModifIDLigne vl,
      ref valiseAModifRes res)
    {
      switch (vl.commande)
      {
        case 1:
          // Deletes by the row counter held in numIDRensItem, not by the record ID.
          new OleDbCommand("DELETE * FROM RensString WHERE ((CompteurRens)=" + vl.numIDRensItem.ToString() + ");")
          {
            Connection = myConnection
          }.ExecuteNonQuery();
          break;
        case 2:
          string str1 = "UPDATE RensString SET [datas]=? WHERE (([CompteurRens])=" + vl.numIDRensItem.ToString() + ");";
          this.TVT.AjouteDebug("update effectueModifsIDString:" + str1);
          OleDbCommand oleDbCommand1 = new OleDbCommand(str1);
          // Empty or null text is stored as "" with size 255. Otherwise the size is (length+1)*2,
          // so "abc" gets 8.
          if (vl.str == null || vl.str == "")
            oleDbCommand1.Parameters.Add("@datas", OleDbType.Char, 255).Value = (object) "";
          else
            oleDbCommand1.Parameters.Add("@datas", OleDbType.Char, (vl.str.Length + 1) * 2).Value = (object) vl.str;
          oleDbCommand1.Connection = myConnection;
          oleDbCommand1.ExecuteNonQuery();
          break;
        case 3:
          // Only the text is a ? parameter. The record ID and field number are written as quoted
          // literals.
          string str2 = "INSERT INTO RensString([datas],[numId],[numeroChamp]) VALUES (?,";
          string str3 = str2 + "'" + vl.numID.ToString() + "',";
          string cmdText1 = str3 + "'" + vl.numeroChamp.ToString() + "');";
          this.TVT.AjouteDebug("ajoute effectueModifsIDString:" + cmdText1);
          OleDbCommand oleDbCommand2 = new OleDbCommand(cmdText1);
          if (vl.str == null || vl.str == "")
            oleDbCommand2.Parameters.Add("@datas", OleDbType.Char, 255).Value = (object) "";
          else
            oleDbCommand2.Parameters.Add("@datas", OleDbType.Char, (vl.str.Length + 1) * 2).Value = (object) vl.str;
          oleDbCommand2.Connection = myConnection;
          oleDbCommand2.ExecuteNonQuery();
          // The identity query runs on the same command and connection right after the insert, so
          // it returns the counter of the row just added.
          oleDbCommand2.CommandText = "Select @@Identity";
          int num3 = (int) oleDbCommand2.ExecuteScalar();
          // Only inserts add a result line. It pairs the new counter with placeDansLID so the
          // caller can match it to the item's place in its list.
          res.ligne.Add(new valiseAModifResLigne()
          {
            placeDansLID = vl.placeDansLID,
            compteur = num3
          });
          break;
      }
    }

    /// <summary>
    /// Same three commands as effectueModifsIDString, applied to RensMemo, with the counter column
    /// compteur and the value column val.
    /// </summary>
    public void effectueModifsIDMemo(
      ref OleDbConnection myConnection,
      valiseAModifIDLigne vl,
      ref valiseAModifRes res)
    {
      switch (vl.commande)
      {
        case 1:
          new OleDbCommand("DELETE * FROM RensMemo WHERE ((compteur)=" + vl.numIDRensItem.ToString() + ");")
          {
            Connection = myConnection
          }.ExecuteNonQuery();
          break;
        case 2:
          string str1 = "UPDATE RensMemo SET [val]=? WHERE (([compteur])=" + vl.numIDRensItem.ToString() + ");";
          this.TVT.AjouteDebug("update effectueModifsIDString:" + str1);
          OleDbCommand oleDbCommand1 = new OleDbCommand(str1);
          if (vl.str == null || vl.str == "")
            oleDbCommand1.Parameters.Add("@val", OleDbType.Char, 255).Value = (object) "";
          else
            oleDbCommand1.Parameters.Add("@val", OleDbType.Char, (vl.str.Length + 1) * 2).Value = (object) vl.str;
          oleDbCommand1.Connection = myConnection;
          oleDbCommand1.ExecuteNonQuery();
          break;
        case 3:
          string str2 = "INSERT INTO RensMemo([val],[numId],[numeroChamp]) VALUES (?,";
          string str3 = str2 + "'" + vl.numID.ToString() + "',";
          string cmdText1 = str3 + "'" + vl.numeroChamp.ToString() + "');";
          this.TVT.AjouteDebug("ajoute effectueModifsIDString:" + cmdText1);
          OleDbCommand oleDbCommand2 = new OleDbCommand(cmdText1);
          if (vl.str == null || vl.str == "")
            oleDbCommand2.Parameters.Add("@val", OleDbType.Char, 255).Value = (object) "";
          else
            oleDbCommand2.Parameters.Add("@val", OleDbType.Char, (vl.str.Length + 1) * 2).Value = (object) vl.str;
          oleDbCommand2.Connection = myConnection;
          oleDbCommand2.ExecuteNonQuery();
          oleDbCommand2.CommandText = "Select @@Identity";
          int num3 = (int) oleDbCommand2.ExecuteScalar();
          res.ligne.Add(new valiseAModifResLigne()
          {
            placeDansLID = vl.placeDansLID,
            compteur = num3
          });
          break;
      }
    }

    /// <summary>
    /// Same three commands for numeric values in RensNum, keyed by CompteurRensNum. Here no
    /// parameter is used: the number goes into the SQL text.
    /// </summary>
    public void effectueModifsIDNum(
      ref OleDbConnection myConnection,
      valiseAModifIDLigne vl,
      ref valiseAModifRes res)
    {
      switch (vl.commande)
      {
        case 1:
          new OleDbCommand("DELETE * FROM RensNum WHERE ((CompteurRensNum)=" + vl.numIDRensItem.ToString() + ");")
          {
            Connection = myConnection
          }.ExecuteNonQuery();
          break;
        case 2:
          // The integer is written as a quoted literal and left to the database to convert to the
          // val column's type.
          string str1 = "UPDATE RensNum SET [val]='" + vl.num.ToString() + "' WHERE (([CompteurRensNum])=" + vl.numIDRensItem.ToString() + ");";
          this.TVT.AjouteDebug("update effectueModifsIDNum:" + str1);
          new OleDbCommand(str1)
          {
            Connection = myConnection
          }.ExecuteNonQuery();
          break;
        case 3:
          // Value, record ID and field number are all inserted as quoted literals, in that order.
          string str2 = "INSERT INTO RensNum([val],[numId],[numeroChamp]) VALUES (";
          string str3 = str2 + "'" + vl.num.ToString() + "',";
          string str4 = str3 + "'" + vl.numID.ToString() + "',";
          string cmdText1 = str4 + "'" + vl.numeroChamp.ToString() + "');";
          this.TVT.AjouteDebug("ajoute effectueModifsIDNum:" + cmdText1);
          OleDbCommand oleDbCommand = new OleDbCommand(cmdText1)
          {
            Connection = myConnection
          };
          oleDbCommand.ExecuteNonQuery();
          // Reads the new counter on the same connection right after the insert, as in the text
          // helper.
          oleDbCommand.CommandText = "Select @@Identity";
          int num2 = (int) oleDbCommand.ExecuteScalar();
          res.ligne.Add(new valiseAModifResLigne()
          {
            placeDansLID = vl.placeDansLID,
            compteur = num2
          });
          break;
      }
    }

    /// <summary>
    /// Same three commands for dates in RensDate, keyed by CompteurRensDate. Date values are
    /// written as #-delimited literals.
    /// </summary>
    public void effectueModifsIDDate(
      ref OleDbConnection myConnection,
      valiseAModifIDLigne vl,
      ref valiseAModifRes res)
    {
      switch (vl.commande)
      {
        case 1:
          new OleDbCommand("DELETE * FROM RensDate WHERE ((CompteurRensDate)=" + vl.numIDRensItem.ToString() + ");")
          {
            Connection = myConnection
          }.ExecuteNonQuery();
          break;
        case 2:
          // The value is written as an Access # date literal with minutes precision, so seconds
          // and fractions are dropped. The invariant culture keeps ':' as the time separator.
          string str1 = vl.date.ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);
          string str2 = "UPDATE RensDate SET [val]=#" + str1 + "# WHERE (([CompteurRensDate])=" + vl.numIDRensItem.ToString() + ");";
          this.TVT.AjouteDebug("update effectueModifsIDDate:" + str2);
          new OleDbCommand(str2)
          {
            Connection = myConnection
          }.ExecuteNonQuery();
          break;
        case 3:
          // Same minute-precision invariant format as the update, so a date of 2 March at 14:05:37
          // is stored as 14:05 that day.
          string str3 = vl.date.ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);
          string str4 = "INSERT INTO RensDate([val],[numId],[numeroChamp]) VALUES (";
          string str5 = str4 + "#" + str3 + "#,";
          string str6 = str5 + "'" + vl.numID.ToString() + "',";
          string cmdText1 = str6 + "'" + vl.numeroChamp.ToString() + "');";
          this.TVT.AjouteDebug("ajoute effectueModifsIDDate:" + cmdText1);
          OleDbCommand oleDbCommand = new OleDbCommand(cmdText1)
          {
            Connection = myConnection
          };
          oleDbCommand.ExecuteNonQuery();
          oleDbCommand.CommandText = "Select @@Identity";
          int num2 = (int) oleDbCommand.ExecuteScalar();
          res.ligne.Add(new valiseAModifResLigne()
          {
            placeDansLID = vl.placeDansLID,
            compteur = num2
          });
          break;
      }
    }

    /// <summary>
    /// Applies a batch of edit lines and returns the new counters of inserted rows. A null or empty
    /// batch returns null, while a failure returns the lines gathered before it.
    /// </summary>
    public valiseAModifRes effectueModifsID(valiseAModifID vAM)
    {
      switch (TVT.typeDB)
      {
        case 1:
          return this.effectueModifsIDCE(vAM);
        case 2:
          return this.effectueModifsIDSQL(vAM);
        default:
          valiseAModifRes res = new valiseAModifRes();
          this.TVT.AjouteDebug("effectueModifsID");
          // A missing or empty batch returns null rather than an empty result, and no connection
          // is opened.
          if (vAM == null || vAM.val == null || vAM.val.Count == 0)
            return (valiseAModifRes) null;
          OleDbConnection myConnection = (OleDbConnection) null;
          int tickCount = Environment.TickCount & int.MaxValue;
          try
          {
            myConnection = new OleDbConnection(this.myConnectionString);
            if (myConnection != null)
            {
              myConnection.Open();
              // Lines run in order over one write connection, without a transaction in this code.
              // A failing line stops the rest, and earlier lines stay applied.
              for (int index = 0; index < vAM.val.Count; ++index)
              {
                valiseAModifIDLigne vl = vAM.val[index];
                // typeChamp 1 is text, 2 numeric, 3 memo and 5 date. Any other value, such as 4,
                // is skipped without error.
                switch (vl.typeChamp)
                {
                  case 1:
                    this.effectueModifsIDString(ref myConnection, vl, ref res);
                    break;
                  case 2:
                    this.effectueModifsIDNum(ref myConnection, vl, ref res);
                    break;
                  case 3:
                    this.effectueModifsIDMemo(ref myConnection, vl, ref res);
                    break;
                  case 5:
                    this.effectueModifsIDDate(ref myConnection, vl, ref res);
                    break;
                }
              }
            }
          }
          catch (Exception ex)
          {
            // The message is also logged, so the failure shows in the debug trace as well as in
            // error.
            this.error = ex.Message;
            this.TVT.AjouteDebug(this.error);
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
          if (this.TVT.traceDuration)
          {
            int num = (Environment.TickCount & int.MaxValue) - tickCount;
            this.TVT.AjouteDebug("effectueModifsID: duration of SQL: " + num.ToString() + "ms");
          }
          this.TVT.AjouteDebug("effectueModifsID fin");
          return res;
      }
    }

    /// <summary>
    /// Builds an item that is not stored in the database: field number and record ID are 0, and a
    /// new Champs holds the given title and type. The type is copied onto the item, and the info
    /// text goes into _rensString whatever the type.
    /// </summary>
    public IDRensItem IDInfosFileElt(string title, string info, int type)
    {
      IDRensItem idRensItem = new IDRensItem();
      Champs chps = new Champs();
      chps._nomChamp = title;
      chps._typeChamp = type;
      idRensItem._numeroChamp = 0;
      idRensItem._numIDRens = 0;
      idRensItem._champs = chps;
      idRensItem._typeChamp = idRensItem._champs._typeChamp;
      idRensItem._rensString = info;
      return idRensItem;
    }
  }
}
