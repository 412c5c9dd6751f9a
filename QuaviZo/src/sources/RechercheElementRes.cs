/*
 * Describes a search result row: an id and an array of columns. Each column holds its query
 * number, a type, and slots for a number, a date and a text. The columns array is null until
 * assigned.
 */
using System;

using System.Reflection;

namespace QuaviZo.sources
{
  [System.Reflection.Obfuscation(Exclude = true)]
  public class RechercheElementResColumn
  {
    public int id;
    public int numQuery;
    public int type;
    public int valNum;
    public DateTime valDate;
    public string valString = "";
  }

  [System.Reflection.Obfuscation(Exclude = true)]
  public class RechercheElementRes
  {
    public int id;
    public RechercheElementResColumn [] columns;
  }

}
