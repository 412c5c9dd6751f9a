/*
 * Holds two file names, a data name and a log name, both empty by default.
 */
using System;










namespace QuaviZo.sources
{
  public partial class TVToolsLocalDatabase
  {
    public class DatabaseFileList
    {
      public String DataName = "";
      public String LogName = "";
    }
  }
}
