/*
 * A plain ITimeTable plus links back to its Job and to the Tasks created for it, as filled in when
 * a task or timetable is mapped to a DTO.
 */
using System;
using System.Collections.Generic;

namespace VallaLio.Business.Schedule.Service.ScheduleContext
{
    public class TimeTableDto : ITimeTable
    {
        public int Id { get; set; }
        public int JobId { get; set; }
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public DateTimeOffset ActiveStartDate { get; set; }
        public DateTimeOffset? ActiveEndDate { get; set; }
        public string FrecuencyType { get; set; }
        /// <summary>
        /// This is a text value: a count such as "1" or "15", or for Weekly a comma list of day
        /// names such as "Wednesday,Friday".
        /// </summary>
        public string FrecuencyInterval { get; set; }
        /// <summary>
        /// For Monthly, a factor of 2 on a Monday start gives the run two months later, per the
        /// estimate tests.
        /// </summary>
        public int FrequencyRecurrenceFactor { get; set; }
        /// <summary>
        /// The time of day a run falls at: a start at midnight with 8h30 gives runs at 08:30.
        /// </summary>
        public TimeSpan FrecuencySubDayInterval { get; set; }
        public IJob Job { get; set; }
        public ICollection<ITask> Tasks { get; set; }
    }
}
