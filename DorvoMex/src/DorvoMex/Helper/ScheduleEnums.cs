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

namespace DorvoMex
{
    // the mode of fentavanPublishPlaylist (0 every salon, 1 the listed salons, 2 delete on every
    // salon, 3 the OP delete), in the order of command 109's var1
    public enum generateMP4
    {
        generateHTML = 0,
        generateExe = 1,
        generateMP4 = 2,
        generateMP4ANDHTML = 3,
        generateExeANDMP4ANDHTML = 4
    }
}
