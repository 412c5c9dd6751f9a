using System;

namespace DorvoMex
{
    // logs.type (the other types in use: 1-45)
    public enum logTypes
    {
        STYPE_CREATE_OFFDAYS_DATABASE = 46,
        STYPE_DELETE_OFFDAYS_DATABASE = 47,
        STYPE_PUBLISH_SCHEDULE = 48
    }

    // addUserLogSQL type 18: an item moved "from .. to .."
    public enum UserActions { MEDIA_CHANGE_DIRECTORY = 18 }

    // the special argument of creeSchedule2 (creeSElementSpecial case 4: the playlist gp.var1)
    public enum TimeTableTypes { TIMETABLETYPEPLAYLIST = 4 }

    public enum DeviceSchedules { SCHEDULELGP = 4 }

    // ScheduleLevels.Kasa: the relay kind of a level
    public enum kasaType { shelly = 1 }

    // ADGetDistributors var1: 2..9 are the other commands, any other value reads the distributors
    public enum LDAPTypes { distributors = 1 }

    // the typeMessageHTML of mySendMail
    public enum FlagEmail { FLAG_SEND_EMAIL_SENDMESSAGE = 1 }

    // GeneralParams.com of the job files in wsNew\jobs
    public static class Servers
    {
        public enum CommonCommand { CMD_CHECKOUT = 10 }
    }

    // the key the everywhere registry answers (tvtr.s3) at login
    public static class ScheduleSettings
    {
        public static string key = "";
    }
}
