namespace DorvoMex
{
    // The names the controller gives to the numbers of the MediaItems table and its neighbours.
    // MediaItems.type: designs 0, videos 1, commands 3, templates 4, databases 5;
    // MediaItems.dirType: 0 file, 1 folder (as the core's MediaItemsType/MediaItemsDirType).

    // bit numbers of TVTUser.webAccessRights / webAccessFlag (helper.getBitFromValue)
    public enum FrmUser2Action
    {
        bitUploadShedule = 0,   // webAccessFlag
        bitDatabaseView = 1,    // databases
        bitEditor = 20          // medias
    }

    // MediaItems.type
    public enum DatabaseNames { Videos = 1, Databases = 5 }

    // MediaItems.type of the misc\Databases tree
    public enum TvtModules { preparation = 5 }

    // MediaItems.type
    public enum CSTmedias { design = 0, videos = 1, templates = 4, database = 5 }

    // MediaItems.dirType; for helper.loadFile/saveFile the mode (0 writes the whole file)
    public enum CSTfolders { file = 0, directory = 1 }

    // MediaItems.type (PRIVE_WEATHER is compared with dirType: 0 a file)
    public enum MediaDirTypes { PRIVE_WEATHER = 0, PRIVE_LECTEUR = 1, PLAYLIST = 5 }

    // MediaItems.dirType (0 file, 1 folder) and, for chercheMediaItemFromTextSQL, the subDir mode 2 (every folder)
    public enum MediaTypes { MOUCHARD_OPENFILE_XML = 0, MOUCHARD_OPENFILE_VIDEO = 1, VIDEO = 2 }

    // the type of verifyIfUserCanAccessMedia: 5 and the other database kinds take the database branch
    public enum mediaType
    {
        database = 5,
        playlist = 5,
        databaseTemplate = 15,
        databaseInternal = 16,
        databaseOneELine = 17,
        databaseThin = 28
    }

    // compared with int dirType without a cast, so constants
    public static class MediaItemType
    {
        public const int Folder = 1;                 // MediaItems.type of the videos tree
        public const int MEDIA_ITEM_DIRECTORY = 1;   // dirType of a folder
    }

    // the type of verifyIfUserCanAccessMedia for database files
    public enum TVTUserCan { toolsCanExploreAllDatabases = 5 }

    // the type of verifyIfUserCanAccessMedia for the brand media folders
    public enum srcTypes { SRC_UPLOAD_WEBSITE = 0 }

    // MediaItems.type of the _social folder under the user's videos
    public enum TYPE_BDD { DIRECTORY = 1 }

    // MediaItems.dirType
    public enum MediaItemTypes { PLAYLIST = 1 }

    public enum DirectoryTypes { Media = 0, Directory = 1 }

    // bits of MediaItems.var1 (0x4000: public folder, locked for non-global admins)
    public enum DirectoryValues { MasterDb = 1, IsPublic = 0x4000 }

    public enum MediaDivers { VAR1_USED_FOR_PLAYER = 2 }

    // columns of a masterDb.xml: ID, Status, Options, Description, tvtSPos, Condition,
    // DateModification, tvtUpdateWeb, tvtPublished, Filename, Titre, Param1
    public enum ColonneIndexes { INT_DATES = 5, INT_DURATION = 9, INT_NAME = 10, INT_DUREE = 11 }

    // JournalModif: done 2 = written; type 5 = a media item
    public enum DBOp { INSERT_DB = 2 }

    public enum tvtFichiersCustom { offDays = 2 }

    public enum DATABASEI { DATATABLE = 5 }

    public enum ModificationTarget { TARGET_MEDIA_ITEM = 5 }

    // SEItem.typeSEI: 0 a video (MediaItems.type 1)
    public enum typeSE { MEDIA_VIDEO = 0, EDESIGN_TEMPLATE = 4 }

    // TELREVEXMediasDatabaseDeleteSQL mode 2: the link between a media and a database
    public enum OperationDataBase { REPLACE = 2 }

    // getScheduleLevelsListSQL mode 2: the sub-levels of id
    public enum scheduleLevelsListVALUE { SCHEDULELevelsLISTVALUEGETSUBLEVELS = 2 }

    public static class Constant
    {
        // argument slot of myXML.specialTypeParameter
        public enum ArgumentGroupSpecialDatasParameterType { ADListOrder = 1 }

        // MediaItems.type
        public enum MediaItemType { Level = 1, Playlist = 5 }
    }

    // myXML.specialType of the ZenbeTec store databases
    public static class TELREVEXEvwBase
    {
        public enum differentTypeOfSpecialDatabase { videoScreenVitrine = 16, videoScreenPied = 18 }
    }

    // myXML.flag2
    public enum MyXMLFlag2Values { IS_ALVOVO = 131072 }

    // TvtAngTable.typeVue: 1 a design, 2 the thumbnails of schedule items
    public enum VueType { WEBVUE_TYPE_DESIGN_THUMB = 2 }
}
