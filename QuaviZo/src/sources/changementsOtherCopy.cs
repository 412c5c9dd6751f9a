/*
 * Holds a set of changes as plain data. changementsBase names one changed item by a type code, an
 * id and an IDMachine. changements gathers lists of schedules, levels, groups, media items,
 * fields, categories, list definitions and changementsBase entries.
 */
using System.Collections.Generic;
using System.Reflection;

namespace QuaviZo.sources
{
    [Obfuscation(Exclude = true)]
    public class changementsBase
    {
        public int type = 0;//1=ScheduleGroup 2=ScheduleLevels 3=MediaKind 4=Schedule
        public int id = 0;
        public int IDMachine = 0;
    }

    [Obfuscation(Exclude = true)]
    public class changements
    {
        /// <summary>
        /// Every list starts null, so code reading a changements must check each one before use.
        /// </summary>
        public List<Schedule> sl = null;
        public List<ScheduleLevels> list_sll = null;
        public List<ScheduleGroups> list_sgl = null;
        public List<MediaItems> list_mil = null;
        public List<Champs> m_nomsChamps = null;
        public List<rensCategory> m_rensCategory = null;
        public List<RensListeDef> m_RensListeDef = null;

        public List<changementsBase> m_changementsBase = null;
    }
}
