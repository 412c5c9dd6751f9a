/*
 * Plain record of one room statistic, linking a room to an event's time span, title and author.
 */
using System;

namespace QuaviZo.sources
{
  [System.Reflection.Obfuscation(Exclude = true)]
  public class RoomStat
  {
    public int id;

    public int roomID;

    /// <summary>
    /// Both dates default to 1900-01-01 until they are assigned.
    /// </summary>
    public DateTime startDate = new DateTime(1900, 1, 1);

    public DateTime endDate = new DateTime(1900, 1, 1);

    public int hdeb;

    public int hfin;

    public string title = "";

    public string author = "";

    public int jour;

    public int jourM;

    public int authorId;

    public int batId;

    public int solId;

    public string eventId = "";
  }
}
