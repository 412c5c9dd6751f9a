/*
 * Plain data shapes for schedule parameters, schedule entries and error replies; they hold values
 * and contain no logic.
 */
namespace NorraRia.Controllers
{
    public class ScheduleParametersDto
    {
        /// <summary>
        /// Nullable, so an omitted value stays distinct from zero.
        /// </summary>
        public int? CycleMode { get; set; }
        public int? Signal { get; set; }
        public int? StartDay { get; set; }
        public string StartingGroup { get; set; }
        public string EndGroup { get; set; }
        public string Encrypted { get; set; }
    }

    public class ScheduleItemDto
    {
        public int Type { get; set; }
        public int Duration { get; set; }
        public int Start { get; set; }
        public int End { get; set; }
        public int Next { get; set; }
        public int Cycle { get; set; }
        public string Name { get; set; }
    }

    public class ErrorResponse
    {
        public string Error { get; set; }
    }
}
