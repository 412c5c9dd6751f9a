namespace DorvoMex
{
    // Indexes into TVTUser.R.rights: 41 is the super (site) administrator, 480..488 (even) the
    // extra video folder ids.

    public enum RightName { LVISOptions = 41 }

    public enum UserRights { CAN_MANAGE_PROMOCODE = 41 }

    public enum TVTUserRights { ReadOnlyAdminUsers = 41 }

    public enum TELREVEXRights { right_admin = 41 }

    public enum TELREVEXRight { MultizoneCommandSave = 43 }

    public enum userRight { kadDeviceDragDrop = 42 }

    public enum CSTRights { configurationupdate = 44, rootid0 = 480 }

    // used as an index without a cast
    public static class Right
    {
        public const int droitrightApiWebWFMConfigurerPCRights_41 = 41;
    }

    // the value of a right slot
    public enum AccessRight { ENABLED = 1 }

    // TVTUser.webAccessval3
    public static class TVTConst
    {
        public static class logs
        {
            public static class specialUserType
            {
                public const int specialUserTypeReadOnly = 19;
            }
        }
    }
}

namespace DorvoMex.sources
{
    public static class WebCloneClasses
    {
        // bit numbers of TVTUser.webAccessRights: 2 = players (list them, send commands)
        public enum eWebAccessBit { PLAYERS = 2 }
    }
}
