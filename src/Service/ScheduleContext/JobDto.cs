/*
 * A plain IJob that callers fill in to add or reactivate a job, and that mapping from a stored job
 * produces. Steps and TimeTables start null unless assigned, so a caller must set both lists.
 */
using System;
using System.Collections.Generic;

namespace VallaLio.Business.Schedule.Service.ScheduleContext
{
    public class JobDto : IJob
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTimeOffset ValidSince { get; set; }
        public DateTimeOffset ValidTo { get; set; }
        public DateTimeOffset? DeactivatedDate { get; set; }
        public string DeactivateNote { get; set; }
        public ICollection<IStep> Steps { get; set; }
        public ICollection<ITimeTable> TimeTables { get; set; }
    }
}
