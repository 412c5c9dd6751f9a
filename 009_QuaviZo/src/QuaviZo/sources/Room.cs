/*
 * Holds one room's configuration and runtime state. The fields without XmlIgnore are serialized by
 * XmlSerializer, and the XmlIgnore fields stay in memory only. Several extra values are packed
 * into Param1 as numbered "key,value" pairs joined by '¤': metArgument unpacks them into fields
 * through getArgument, and faitArgument packs them back through addArgument. Flags1 carries the
 * equipment booleans as bits, which getBitFromValue reads. copieRI calls metArgument before it
 * builds a TELREVEXRoomInfo, while copie, update and compare copy, merge or compare the persisted
 * fields between two Room instances.
 */
using System.Xml.Serialization;
using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
  [System.Reflection.Obfuscation(Exclude = true)]
  public partial class Room
  {
    public Room()
    {
    }

    public string calendarId = "";
    public string signageName = "";
    public string name = "";
    public string user = "";
    public string password = "";
    public string cryptedPassword = "";
    public int id;
    public int capacity;
    public bool visio;
    public bool projector;
    public bool IWhiteboard;
    public bool Screen;
    public bool Computer;
    public bool parfs;
    public bool parfsNot;
    public int logoID;
    public string nearRooms = "";
    public int flags;
    public bool mustDetect;
    public int site;
    public int type;
    /// <summary>
    /// Bits 0 to 5 set visio, projector, IWhiteboard, Screen, Computer and codeConfirmation in
    /// metArgument and copieRI. For example, 5 (binary 101) turns on visio and IWhiteboard.
    /// </summary>
    public int Flags1;
    public int Flags2;
    public int mid;
    public int order;
    /// <summary>
    /// copie sets this to false, and update sets it to true when any merged field differs; update
    /// never sets it back to false.
    /// </summary>
    public bool modifs;
    public DateTime? lastMoveDt;
    public DateTime? lastNoMoveDt;
    public DateTime? lastVoltage;
    public bool occupied;
    public int idCapteur;
    public int idCapteurLum;
    public bool codeConfirmation;

    public string description = "";

    public string logo = "";

    public string nomCleode = "";

    /// <summary>
    /// Packed argument string such as "1,12¤2,3", with keys in ascending order as faitArgument
    /// writes them; metArgument reads it.
    /// </summary>
    public string Param1 = "";

    public string Param2 = "";

    public string Param3 = "";

    public string Param4 = "";

    public string Param5 = "";

    public string Param6 = "";

    /// <summary>
    /// 1900-01-01 is the "not set" default used by this and the other DateTime fields below.
    /// </summary>
    public DateTime lastStat = new DateTime(1900, 1, 1);

    public string idResa = "";

    public string calendarName = "";

    public List<ressource> ressources = new List<ressource>();

    /// <summary>
    /// XmlSerializer skips every field from here down. floorID, floorOrder, floorPlanMediaId,
    /// floorPlanMediaName, informations, googleWatchEventDate, IPX800 and personInCharge are filled
    /// from Param1 by metArgument and written back by faitArgument.
    /// </summary>
    [XmlIgnore]
    public string nomBat = "";

    [XmlIgnore]
    public string nomBelt = "";

    [XmlIgnore]
    public string IPX800 = "";

    [XmlIgnore]
    public string personInCharge = "";

    [XmlIgnore]
    public string floorPlanMediaName = "";

    [XmlIgnore]
    public DateTime googleWatchEventDate = new DateTime(1900, 1, 1);

    [XmlIgnore]
    public DateTime googleWatchSignalDate = new DateTime(1900, 1, 1);

    [XmlIgnore]
    public DateTime googleWatchSignalDate1 = new DateTime(1900, 1, 1);

    [XmlIgnore]
    public DateTime lastChange = new DateTime(1900, 1, 1);

    [XmlIgnore]
    public DateTime lastChangeNotify = new DateTime(1900, 1, 1);

    [XmlIgnore]
    public DateTime lastConnectionNotify = new DateTime(1900, 1, 1);

    [XmlIgnore]
    public DateTime lastEWSDate = new DateTime(1900, 1, 1);

    [XmlIgnore]
    public DateTime lastSaved = new DateTime(1900, 1, 1);

    [XmlIgnore]
    public DateTime lastError = new DateTime(1900, 1, 1);

    [XmlIgnore]
    public roomStatsDemand d = new roomStatsDemand();

    [XmlIgnore]
    public List<TELREVEXRoomEvent> tvtr = new List<TELREVEXRoomEvent>();

    [XmlIgnore]
    public string url = "";

    [XmlIgnore]
    public int nbreJour = 2;

    [XmlIgnore]
    public int idBElt;

    [XmlIgnore]
    public int floorID;

    [XmlIgnore]
    public int floorOrder;

    [XmlIgnore]
    public int floorPlanMediaId;

    [XmlIgnore]
    public bool occupancy;

    [XmlIgnore]
    public bool batteryTooOldMessage;

    [XmlIgnore]
    public int googleWatchEvent;

    [XmlIgnore]
    public bool googleWatchSignal;

    [XmlIgnore]
    public bool stateNotify = true;

    [XmlIgnore]
    public int change;

    [XmlIgnore]
    public addEventClass addEv;

    [XmlIgnore]
    public addEventClass addEv1;

    [XmlIgnore]
    public bool notifications = false;

    [XmlIgnore]
    public roomStatsResult res;

    [XmlIgnore]
    public List<TELREVEXRoomEvent> old_tvtr;

    [XmlIgnore]
    public DateTime lastModified = new DateTime(1900, 1, 1);

    [XmlIgnore]
    public bool exchange2007Mode;

    [XmlIgnore]
    public int nbreJour2;

    [XmlIgnore]
    public string informations = "";

        [XmlIgnore]
        public bool trouve = false;

        [XmlIgnore]
        public roomBookinPolicy bp = null;

        [XmlIgnore]
        public bool bookinPolicy = false;

        [XmlIgnore]
        public bool hasParfs = false;

        [XmlIgnore]
        public int nbreJour1;

        /// <summary>
        /// Builds a new Room that carries the serialized configuration fields plus idBElt. The
        /// other XmlIgnore runtime fields keep their defaults, and ressources starts as a new empty
        /// list.
        /// </summary>
        public Room copie()
    {
      Room room = new Room();
      try
      {
        // The copy is given id 0 rather than this room's id, so it does not share the source's
        // identity.
        room.id = 0;
        room.idBElt = idBElt;
        room.calendarId = calendarId;
        room.calendarName = calendarName;
        room.signageName = signageName;
        room.name = name;
        room.user = user;
        room.password = password;
        room.cryptedPassword = cryptedPassword;
        room.capacity = capacity;
        room.visio = visio;
        room.projector = projector;
        room.IWhiteboard = IWhiteboard;
        room.Screen = Screen;
        room.Computer = Computer;
        room.codeConfirmation = codeConfirmation;
        room.nearRooms = nearRooms;
        room.parfs = parfs;
        room.parfsNot = parfsNot;
        room.description = description;
        room.logoID = logoID;
        room.logo = logo;
        room.flags = flags;
        room.mustDetect = mustDetect;
        room.nomCleode = nomCleode;
        room.site = site;
        room.type = type;
        room.Flags1 = Flags1;
        room.Flags2 = Flags2;
        room.mid = mid;
        room.order = order;
        room.Param1 = Param1;
        room.Param2 = Param2;
        room.Param3 = Param3;
        room.Param4 = Param4;
        room.Param5 = Param5;
        room.Param6 = Param6;
        room.modifs = false;
      }
      catch
      {
      }
      return room;
    }

    /// <summary>
    /// Merges seven fields from source: calendarId, signageName, capacity, Flags1, description,
    /// logoID and logo. Each is assigned only when it differs, so modifs turns true only on a real
    /// change and stays as it was otherwise.
    /// </summary>
    public void update(Room source)
    {
      if (calendarId != source.calendarId)
      {
        calendarId = source.calendarId;
        modifs = true;
      }
      if (signageName != source.signageName)
      {
        signageName = source.signageName;
        modifs = true;
      }
      if (capacity != source.capacity)
      {
        capacity = source.capacity;
        modifs = true;
      }
      if (Flags1 != source.Flags1)
      {
        Flags1 = source.Flags1;
        modifs = true;
      }
      if (description != source.description)
      {
        description = source.description;
        modifs = true;
      }
      if (logoID != source.logoID)
      {
        logoID = source.logoID;
        modifs = true;
      }
      if (logo != source.logo)
      {
        logo = source.logo;
        modifs = true;
      }
    }

    /// <summary>
    /// Projects this room into a TELREVEXRoomInfo. The mode argument is not read.
    /// </summary>
    public TELREVEXRoomInfo copieRI(int mode)
    {
      // Refreshes floorPlanMediaName, IPX800 and the equipment booleans from Param1 and Flags1
      // before they are copied. This call changes this Room's own fields as well.
      this.metArgument();
      TELREVEXRoomInfo room = new TELREVEXRoomInfo();
      room.calendarId = calendarId;
      room.id = id;
      room.idBElt = idBElt;
      room.name = name;
      room.signage_name = signageName;
      // A room with no signage name falls back to its plain name.
      if (room.signage_name == "")
        room.signage_name = room.name;
      room.capacity = capacity;
      room.nearRooms = nearRooms;
      room.IWhiteboard = IWhiteboard;
      room.projector = projector;
      room.Screen = Screen;
      room.visio = visio;
      room.Computer = Computer;
      room.codeConfirmation = codeConfirmation;
      room.parfs = parfs;
      room.parfsNot = parfsNot;
      room.description = description;
      room.logoID = logoID;
      room.logo = logo;
      room.flags = flags;
      // Bits set in Flags1 can only switch the copied booleans on, never off.
      if (getBitFromValue(Flags1, 0))
        room.visio = true;
      if (getBitFromValue(Flags1, 1))
        room.projector = true;
      if (getBitFromValue(Flags1, 2))
        room.IWhiteboard = true;
      if (getBitFromValue(Flags1, 3))
        room.Screen = true;
      if (getBitFromValue(Flags1, 4))
        room.Computer = true;
      if (getBitFromValue(Flags1, 5))
        room.codeConfirmation = true;
      room.occupancy = occupancy;
      if (floorPlanMediaName != "")
      {
        // A media name "My Plan.mp4" becomes "TELREVEXCloud:/Medias/videos/My%20Plan.mp4"; only
        // spaces are escaped.
        room.floorPlanMask = "TELREVEXCloud:\\Medias\\videos\\" + floorPlanMediaName;
        room.floorPlanMask = room.floorPlanMask.Replace('\\', '/');
        room.floorPlanMask = room.floorPlanMask.Replace(" ", "%20");
      }
      // A "mail:" prefix is stripped, so "mail:abc" gives "abc". Any other calendarName is used
      // unchanged.
      if (calendarName.StartsWith("mail:"))
        room.roomEmail = calendarName.Substring(5);
      else
        room.roomEmail = calendarName;
      room.IPX800 = IPX800;
      // The groups are joined with commas, so ["a","b"] gives "a,b". A null policy, null group
      // list or empty group list leaves the field at the TELREVEXRoomInfo default.
      if (bp != null && bp.groups != null && bp.groups.Count > 0)
        room.bookinPolicyGroupList = string.Join(",", bp.groups.ToArray());
      return room;
    }

    /// <summary>
    /// Tests one bit, where numByte is the bit index. For numByte 3 the mask is 8, and val 10
    /// (binary 1010) returns true.
    /// </summary>
    public bool getBitFromValue(int val, int numByte)
    {
      int v = 1 << numByte;
      if ((val & v) != 0)
        return true;
      return false;
    }

    /// <summary>
    /// Returns null when tvtr is null, which keeps "no list" apart from an empty list. Otherwise it
    /// builds a new list of each element's copie() result.
    /// </summary>
    public List<TELREVEXRoomEvent> copyTvtr()
    {
      List<TELREVEXRoomEvent> t = null;
      if (tvtr == null)
        return null;
      t = new List<TELREVEXRoomEvent>();
      if (tvtr.Count > 0)
      {
        for (int i = 0; i < tvtr.Count; i++)
        {
          t.Add(tvtr[i].copie());
        }
      }
      return t;
    }

    /// <summary>
    /// Unpacks Param1 into the derived fields and rederives the equipment booleans from Flags1.
    /// Keys 1 to 3 are integers, key 6 is a yyyy-MM-dd date, and the others are strings.
    /// </summary>
    public void metArgument()
    {
      // Every derived field is reset first, so a key missing from Param1 leaves its default
      // instead of a value from an earlier call.
      floorID = 0;
      floorOrder = 0;
      IPX800 = "";
      floorPlanMediaId = 0;
      floorPlanMediaName = "";
      informations = "";
      googleWatchEventDate = new DateTime(1900, 1, 1);
      personInCharge = "";
      if (Param1 != null && Param1 != "")
      {
        string tmp = getArgument(Param1, 1);
        if (tmp != "")
        {
          // A non-numeric value is swallowed, and floorID stays 0.
          try
          {
            floorID = int.Parse(tmp);
          }
          catch
          {
          }
        }
        tmp = getArgument(Param1, 2);
        if (tmp != "")
        {
          try
          {
            floorOrder = int.Parse(tmp);
          }
          catch
          {
          }
        }
        tmp = getArgument(Param1, 3);
        if (tmp != "")
        {
          try
          {
            floorPlanMediaId = int.Parse(tmp);
          }
          catch
          {
          }
        }
        floorPlanMediaName = getArgument(Param1, 4);
        informations = getArgument(Param1, 5);
        tmp = getArgument(Param1, 6);
        if (tmp != "")
        {
          System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("fr-FR");
          // This parse is not wrapped in try/catch, so a malformed date throws to the caller.
          googleWatchEventDate = DateTime.ParseExact(tmp, "yyyy-MM-dd", culture);
        }
        IPX800 = getArgument(Param1, 7);
        personInCharge = getArgument(Param1, 8);
      }
      // Unlike copieRI, this assigns both true and false, so each boolean mirrors its bit exactly.
      if (getBitFromValue(Flags1, 0))
        visio = true;
      else
        visio = false;
      if (getBitFromValue(Flags1, 1))
        projector = true;
      else
        projector = false;
      if (getBitFromValue(Flags1, 2))
        IWhiteboard = true;
      else
        IWhiteboard = false;
      if (getBitFromValue(Flags1, 3))
        Screen = true;
      else
        Screen = false;
      if (getBitFromValue(Flags1, 4))
        Computer = true;
      else
        Computer = false;
      if (getBitFromValue(Flags1, 5))
        codeConfirmation = true;
      else
        codeConfirmation = false;
    }

    /// <summary>
    /// Scans "key,value¤key,value…" for key num. The text before the first comma of each entry is
    /// parsed as the key, the value runs to the next '¤' or to the end of the string, and a value
    /// containing '¤' would be cut short. Tracing "1,12¤2,3¤4,Plan A" with num 2: key 1 is below 2,
    /// so the scan jumps to index 4. Key 2 then matches, and the method returns "3".
    /// </summary>
    public string getArgument(string source, int num)
    {
      int debut = -1;
      int mid = -1;
      int fin = -1;
      try
      {
        if (source == null || source == "")
          return "";
        debut = -1;
        do
        {
          mid = source.IndexOf(',', debut + 1);
          if (mid == -1)
            return "";
          fin = int.Parse(source.Substring(debut + 1, mid - debut - 1));
          // Keys are assumed to be ascending, so the first key greater than num ends the search
          // with "".
          if (fin > num)
            return "";
          if (fin == num)
          {
            debut = source.IndexOf('¤', mid + 1);
            if (debut == -1)
              return source.Substring(mid + 1);
            return source.Substring(mid + 1, debut - mid - 1);
          }
          debut = source.IndexOf('¤', mid + 1);
        } while (debut != -1);
        return "";
      }
      catch
      {
      }
      return "";
    }

    /// <summary>
    /// Inverse of metArgument: Param1 is rebuilt from scratch, writing keys 1 to 8 in ascending
    /// order and leaving out zeros, empty strings and the 1900-01-01 date. For example, floorID 12
    /// and floorOrder 3 give "1,12¤2,3".
    /// </summary>
    public void faitArgument()
    {
      Param1 = "";
      if (floorID != 0)
        Param1 = addArgument(Param1, 1, floorID.ToString());
      if (floorOrder != 0)
        Param1 = addArgument(Param1, 2, floorOrder.ToString());
      if (floorPlanMediaId != 0)
        Param1 = addArgument(Param1, 3, floorPlanMediaId.ToString());
      if (floorPlanMediaName != "")
        Param1 = addArgument(Param1, 4, floorPlanMediaName);
      if (informations != "")
        Param1 = addArgument(Param1, 5, informations);
      // The date is written as yyyy-MM-dd, the same format metArgument parses, so it survives a
      // round trip.
      if (googleWatchEventDate != new DateTime(1900, 1, 1))
      {
        System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("fr-FR");
        string tmp = googleWatchEventDate.ToString("yyyy-MM-dd", culture);
        Param1 = addArgument(Param1, 6, tmp);
      }
      if (IPX800 != "")
        Param1 = addArgument(Param1, 7, IPX800);
      if (personInCharge != "")
        Param1 = addArgument(Param1,8 , personInCharge);
    }

    /// <summary>
    /// Appends "num,arg", adding '¤' when source is not empty. An empty or null arg returns source
    /// unchanged, so "" then 1,"12" then 2,"3" gives "1,12¤2,3".
    /// </summary>
    public string addArgument(string source, int num, string arg)
    {
      if (source == null)
        source = "";
      if (arg == null)
        arg = "";
      if (arg == "")
        return source;
      if (source == "")
        return source + num.ToString() + "," + arg;
      else
        return source + "¤" + num.ToString() + "," + arg;
    }

    /// <summary>
    /// Returns false at the first persisted field that differs and true when all the listed fields
    /// match. XmlIgnore runtime fields are not compared.
    /// </summary>
    public bool compare(Room r)
    {
      if (calendarId != r.calendarId) return false;
      if (signageName != r.signageName) return false;
      if (name != r.name) return false;
      if (user != r.user) return false;
      if (password != r.password) return false;
      if (cryptedPassword != r.cryptedPassword) return false;
      if (capacity != r.capacity) return false;
      if (visio != r.visio) return false;
      if (projector != r.projector) return false;
      if (IWhiteboard != r.IWhiteboard) return false;
      if (Screen != r.Screen) return false;
      if (Computer != r.Computer) return false;
      if (codeConfirmation != r.codeConfirmation) return false;
      if (nearRooms != r.nearRooms) return false;
      if (parfs != r.parfs) return false;
      if (parfsNot != r.parfsNot) return false;
      if (description != r.description) return false;
      if (logoID != r.logoID) return false;
      if (logo != r.logo) return false;
      if (flags != r.flags) return false;
      if (mustDetect != r.mustDetect) return false;
      if (nomCleode != r.nomCleode) return false;
      if (site != r.site) return false;
      if (type != r.type) return false;
      if (Flags1 != r.Flags1) return false;
      if (Flags2 != r.Flags2) return false;
      if (mid != r.mid) return false;
      if (order != r.order) return false;
      if (Param1 != r.Param1) return false;
      if (Param2 != r.Param2) return false;
      if (Param3 != r.Param3) return false;
      if (Param4 != r.Param4) return false;
      if (Param5 != r.Param5) return false;
      if (calendarName != r.calendarName) return false;
      return true;
    }
  }
}
