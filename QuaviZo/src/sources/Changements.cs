/*
 * Plain data holders with no behaviour of their own. changementsBase carries a type, an id and a
 * machine id, all zero until set. changements bundles eight lists, one of them a list of
 * changementsBase, and each list stays null until a caller assigns it, so readers must check for
 * null.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;


namespace QuaviZo.sources
{
  [System.Reflection.Obfuscation(Exclude = true)]
  public class changementsBase
  {
    public int type=0;
    public Int32 id=0;
    public int IDMachine=0;
  }

  [System.Reflection.Obfuscation(Exclude = true)]
  public class changements
  {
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
