using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    /// <summary>
    /// Parameters of a day schedule file (schedule.xml, Monday.xml, ...).
    /// </summary>
    public class TVToolsScheduleParam
    {
        public int cycleMode;
        public int signal;
        public int heureDebutJournee;
        public string startingGroup;
        public string endGroup;
        public string encrypted;
    }

    /// <summary>
    /// One entry of a day schedule.
    /// </summary>
    public class TVToolsScheduleItem
    {
        public int type;
        public int duration;
        public int start;
        public int end;
        public int next;
        public int cycle;
        public string name;
        public DateTime lwt;
        public int inPoint;
        public int outPoint;
        public int totalDuration;
        public string cond;
        public string par1;
        public string par2;
        public int Id;
        public string title;
        public string comment;
        public string Next;
        public int Flag;
    }

    /// <summary>
    /// A day schedule as the players read it from the schedule level's folder.
    /// </summary>
    public class TVToolsSchedule
    {
        public TVToolsScheduleParam myparam;
        public List<TVToolsScheduleItem> Items = new List<TVToolsScheduleItem>();
        public string error;

        public TVToolsSchedule load(string fileName)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(TVToolsSchedule));
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    return (TVToolsSchedule)serializer.Deserialize(fs);
                }
            }
            catch (Exception e)
            {
                // a file that can't be read gives no schedule: the callers test for null
                error = e.Message;
                return null;
            }
        }
    }
}
