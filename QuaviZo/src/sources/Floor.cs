/*
 * Describes one floor with its plan references and parameter strings, all set to zero or empty by
 * the constructor. Floors sort by order through IComparable, and copie projects a floor into a
 * TELREVEXFloor with its id shifted.
 */
using System;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
  [System.Reflection.Obfuscation(Exclude = true)]
  public partial class Floor : IComparable
  {
    public int id { get; set; }

    public int idBat { get; set; }

    public string name { get; set; }

    public string description { get; set; }

    public int order { get; set; }

    public int planID { get; set; }

    public int planID2 { get; set; }

    public int planID3 { get; set; }

    public string planName { get; set; }

    public string planName2 { get; set; }

    public string planMask { get; set; }


    public string Param1 { get; set; }

    public string Param2 { get; set; }

    public string Param3 { get; set; }

    public string Param4 { get; set; }

    public string Param5 { get; set; }

    public bool modifs { get; set; }

    [XmlIgnore]
    public DateTime lastSaved = new DateTime(1900, 1, 1);



    /// <summary>
    /// Orders by the order property. A non-Floor argument throws InvalidCastException, and null
    /// throws NullReferenceException.
    /// </summary>
    int IComparable.CompareTo(object obj)
    {
      Floor p = (Floor)obj;
      return order.CompareTo(p.order);
    }

    public Floor()
    {
      id = 0;
      idBat = 0;
      name = "";
      description = "";
      order = 0;
      planID = 0;
      planID2 = 0;
      planID3 = 0;
      planName = "";
      planName2 = "";
      planMask = "";
      Param1 = "";
      Param2 = "";
      Param3 = "";
      Param4 = "";
      Param5 = "";
      modifs = false;
    }

    /// <summary>
    /// Adds 100000 to the id, so floor 7 becomes 100007. The planID fields and the Param strings
    /// are not carried over.
    /// </summary>
    public TELREVEXFloor copie()
    {
      return new TELREVEXFloor { id = id + 100000, idBat = idBat, name = name, description = description, order = order, planName = planName, planName2 = planName2, planMask = planMask };
    }
  }
}
