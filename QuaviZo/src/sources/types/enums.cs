using System;

namespace QuaviZo.sources
{
    // database kinds, the values of masterTVTClass.typeDB
    public partial class TVTACCESS { public const int ACCESS = 0; public const int CE = 1; public const int SQLSERVER = 2; }

    // MediaItems.type: designs 0, videos 1, commands 3, databases 5
    public enum MediaItemsType { Design = 0, Video = 1, TemplateNationBuilder = 2, Commands = 3, TemplateNation1B = 4, DataBase = 5 }

    // MediaItems.dirType: 1 is a folder
    public enum MediaItemsDirType { Item = 0, Directory = 1 }

    // ScheduleGroups.dirType: 1 is a folder
    public enum GeneralGroupEnum { Item = 0, Directory = 1 }

    // MediaItems.type 1 is a folder
    public enum TypeMedia { media = 0, directory = 1 }

    public enum typeDirectory { media = 0, database = 1 }

    // kind of a detail field of a record, in the order of the RensString, RensMemo, RensNum, RensDate tables
    public enum RensTypeChamp { RensString = 0, RensMemo = 1, RensNum = 2, RensDate = 3 }

    public partial class modifIDAction { public const int ADD_ID = 0; public const int MODIF_ID = 1; public const int DELETE_ID = 2; }

    // creation date filter of the media searches
    public enum CreateDateModeEnumere { ModeNormal = 0, JourJ = 1, Depuis3Jours = 2, CetteSemaine = 3 }

    public enum LogTypeEnum { IndexationRenditions = 30 }

    public partial class TVTdefs
    {
        public enum VAL_ID { AJOUT = 0, MODIF = 1, SUPPR = 2 }
        public enum SELECT_RENS_TYPE { STRING = 0, MEMO = 1, DEFNUM = 2, DEFPOS = 3, DEFNEG = 4, DATE = 5 }
        public enum RENSLIST_TYPE { LIST = 0 }
    }
}
