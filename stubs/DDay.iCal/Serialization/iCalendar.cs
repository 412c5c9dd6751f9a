// Stand-in for the DDay.iCal library: the namespace DDay.iCal.Serialization.iCalendar that callers name
// in a using directive (no member of it is called).
namespace DDay.iCal.Serialization.iCalendar
{
    internal class Namespace
    {
    }
}
