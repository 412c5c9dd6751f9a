/*
 * Holds a query text with its field number, type, sort and and/or values, all starting at zero.
 */
using System.Reflection;

namespace QuaviZo.sources
{
  [System.Reflection.Obfuscation(Exclude = true)]
  public class RechercheElementInfoT
  {
    public string myQuery="";
    public int numeroChamp;
    public int type;
    public int sort;
    public int andOr;
  }
}
