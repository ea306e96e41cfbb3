using System;

namespace VallaLio.Business.Schedule.Service.ScheduleContext
{
    /// <summary>
    /// When a job runs: its frequency and the dates it is active.
    /// </summary>
    public interface ITimeTable
    {
        int Id { get; set; }
        int JobId { get; set; }
        string Name { get; set; }
        bool Enabled { get; set; }
        DateTimeOffset ActiveStartDate { get; set; }
        DateTimeOffset? ActiveEndDate { get; set; }
        /// <summary>
        /// The tests use Minutes, Daily, Weekly, Monthly, OneTime and AutoStart. Unknown types give
        /// no next execution.
        /// </summary>
        string FrecuencyType { get; set; }
        /// <summary>
        /// For Weekly, a comma-separated list of day names, such as "Wednesday,Friday".
        /// </summary>
        string FrecuencyInterval { get; set; }
        int FrequencyRecurrenceFactor { get; set; }
        TimeSpan FrecuencySubDayInterval { get; set; }
    }
}
