/*
 * Pairs a keyword with a database id and sorts instances by keyword text.
 */
using System;

namespace QuaviZo.sources
{
  [System.Reflection.Obfuscation(Exclude = true)]
  public class masterDBKeywords : IComparable
  {
    public int id { get; set; }

    public int databaseID { get; set; }

    public string dbKeyword { get; set; }

    /// <summary>
    /// Uses string.CompareTo, which is culture-sensitive. A null dbKeyword on this instance throws.
    /// </summary>
    int IComparable.CompareTo(object obj)
    {
      masterDBKeywords p = (masterDBKeywords)obj;
      return dbKeyword.CompareTo(p.dbKeyword);
    }

    public masterDBKeywords()
    {
      id = 0;
      databaseID = 0;
      dbKeyword = "";
    }
  }
}
