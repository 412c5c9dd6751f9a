namespace QuaviZo.sources
{
    using System;

    /// <summary>
    /// Each scope type is its own bit, so several can be OR-ed into one mask. The values double
    /// from 0x1 to 0x200, ten bits in all.
    /// </summary>
    public enum DSOP_SCOPE_TYPE
    {
        TARGET_COMPUTER = 0x00000001, // LDAP server is local computer
        UPLEVEL_JOINED_DOMAIN = 0x00000002, // Domain joined and reachable
        DOWNLEVEL_JOINED_DOMAIN = 0x00000004, // Domain joined and unreachable
        ENTERPRISE_DOMAIN = 0x00000008, // Enterprise domain
        GLOBAL_CATALOG = 0x00000010, // GC for enterprise
        EXTERNAL_UPLEVEL_DOMAIN = 0x00000020, // Trusted uplevel domain
        EXTERNAL_DOWNLEVEL_DOMAIN = 0x00000040, // Trusted downlevel domain
        WORKGROUP = 0x00000080, // Computer is in workgroup
        USER_ENTERED_UPLEVEL_SCOPE = 0x00000100, // Uplevel scope entered by the user
        USER_ENTERED_DOWNLEVEL_SCOPE = 0x00000200 // Downlevel scope entered by the user
    }

    /// <summary>
    /// These are also single bits meant to be OR-ed together. For example, WANT_PROVIDER_LDAP with
    /// DEFAULT_FILTER_USERS gives 0x4 | 0x40 = 0x44.
    /// </summary>
    public enum DSOP_SCOPE_FLAG
    {
        STARTING_SCOPE = 0x00000001,
        WANT_PROVIDER_WINNT = 0x00000002,
        WANT_PROVIDER_LDAP = 0x00000004,
        WANT_PROVIDER_GC = 0x00000008,
        WANT_SID_PATH = 0x00000010,
        WANT_DOWNLEVEL_BUILTIN_PATH = 0x00000020,
        DEFAULT_FILTER_USERS = 0x00000040,
        DEFAULT_FILTER_GROUPS = 0x00000080,
        DEFAULT_FILTER_COMPUTERS = 0x00000100,
        DEFAULT_FILTER_CONTACTS = 0x00000200
    }

    /// <summary>
    /// Object-type bits combine with OR, so users plus computers is 0x2 | 0x800 = 0x802. All twelve
    /// values fit in the low twelve bits.
    /// </summary>
    public enum DSOP_FILTER
    {
        /// <summary>
        /// Include advanced view objects (if not set, objects are filtered out)
        /// </summary>
        INCLUDE_ADVANCED_VIEW = 0x00000001,

        /// <summary>
        /// User objects (e.g., a person)
        /// </summary>
        USERS = 0x00000002,

        /// <summary>
        /// Well-known groups, creator/owner groups
        /// </summary>
        BUILTIN_GROUPS = 0x00000004,

        /// <summary>
        /// NT Authority catchall group (should appear only if the user is in it)
        /// </summary>
        WELL_KNOWN_PRINCIPALS = 0x00000008,

        /// <summary>
        /// Distribution lists that are universal groups
        /// </summary>
        UNIVERSAL_GROUPS_DL = 0x00000010,

        /// <summary>
        /// Security enabled groups that are universal groups
        /// </summary>
        UNIVERSAL_GROUPS_SE = 0x00000020,

        /// <summary>
        /// Distribution lists that are global groups
        /// </summary>
        GLOBAL_GROUPS_DL = 0x00000040,

        /// <summary>
        /// Security enabled groups that are global groups
        /// </summary>
        GLOBAL_GROUPS_SE = 0x00000080,

        /// <summary>
        /// Distribution lists that are domain local groups
        /// </summary>
        DOMAIN_LOCAL_GROUPS_DL = 0x00000100,

        /// <summary>
        /// Security enabled groups that are domain local groups.
        /// </summary>
        DOMAIN_LOCAL_GROUPS_SE = 0x00000200,

        /// <summary>
        /// External contacts stored in a directory
        /// </summary>
        CONTACTS = 0x00000400,

        /// <summary>
        /// Computer objects
        /// </summary>
        COMPUTERS = 0x00000800
    }

    /// <summary>
    /// These are two independent bits; setting both gives 0x3.
    /// </summary>
    public enum DSOP_FLAG
    {
        /// <summary>
        /// Multiple objects can be selected
        /// </summary>
        MULTISELECT = 0x00000001,

        /// <summary>
        /// This flag is not generally used on the client side. Typically, the dialog will check if the target computer (the computer designated in the OBJECTPICKERINFO structure) is a domain controller. If the target computer is a domain controller, the dialog forces all scopes to be downlevel. If this flag is set, the target computer will be assumed to not be a domain controller, regardless of whether it really is or not.
        /// </summary>
        SKIP_TARGET_COMPUTER_DC_CHECK = 0x00000002,
    }
}
