// Stand-in for the Exchange Web Services managed API: the enumerations, with the values the project uses.
namespace Microsoft.Exchange.WebServices.Data
{
    public enum ExchangeVersion
    {
        Exchange2007_SP1,
        Exchange2010_SP2
    }

    public enum WellKnownFolderName
    {
        Calendar,
        MsgFolderRoot,
        PublicFoldersRoot
    }

    public enum BasePropertySet
    {
        IdOnly,
        FirstClassProperties
    }

    public enum BodyType
    {
        HTML,
        Text
    }

    public enum ConflictResolutionMode
    {
        AlwaysOverwrite
    }

    public enum SendInvitationsMode
    {
        SendToNone,
        SendToAllAndSaveCopy
    }

    public enum SendInvitationsOrCancellationsMode
    {
        SendToNone,
        SendToAllAndSaveCopy
    }

    public enum DeleteMode
    {
        HardDelete
    }

    public enum AppointmentType
    {
        Single,
        Occurrence,
        Exception,
        RecurringMaster
    }

    public enum MeetingResponseType
    {
        Unknown,
        Organizer,
        Tentative,
        Accept,
        Decline,
        NoResponseReceived
    }

    public enum Sensitivity
    {
        Normal,
        Personal,
        Private,
        Confidential
    }

    /// <summary>
    /// EWS also has Day, Weekday and WeekendDay. This stub has only the seven days, numbered as
    /// System.DayOfWeek is.
    /// </summary>
    public enum DayOfTheWeek
    {
        Sunday,
        Monday,
        Tuesday,
        Wednesday,
        Thursday,
        Friday,
        Saturday
    }

    public enum DayOfTheWeekIndex
    {
        First,
        Second,
        Third,
        Fourth,
        Last
    }

    public enum Month
    {
        January = 1,
        February,
        March,
        April,
        May,
        June,
        July,
        August,
        September,
        October,
        November,
        December
    }

    public enum ConnectingIdType
    {
        SmtpAddress
    }

    public enum UserConfigurationProperties
    {
        All
    }

    public enum ResolveNameSearchLocation
    {
        DirectoryOnly
    }

    public enum OffsetBasePoint
    {
        Beginning
    }

    public enum MapiPropertyType
    {
        String,
        StringArray
    }

    public enum EventType
    {
        Created,
        Deleted,
        Modified
    }
}
