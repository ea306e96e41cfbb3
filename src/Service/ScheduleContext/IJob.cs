/*
 * Describes a job as callers hand it to the service and get it back: its identity, the window it
 * is valid in, its deactivation state, and the steps and timetables that make it up.
 */
using System;
using System.Collections.Generic;

namespace VallaLio.Business.Schedule.Service.ScheduleContext
{
    /// <summary>
    /// A job with its steps and timetables.
    /// </summary>
    public interface IJob
    {
        int Id { get; set; }
        string Name { get; set; }
        string Description { get; set; }
        DateTimeOffset ValidSince { get; set; }
        DateTimeOffset ValidTo { get; set; }
        /// <summary>
        /// The service tests show DisableJob stamping this and ReactivateJob clearing it.
        /// </summary>
        DateTimeOffset? DeactivatedDate { get; set; }
        string DeactivateNote { get; set; }
        ICollection<IStep> Steps { get; set; }
        ICollection<ITimeTable> TimeTables { get; set; }
    }
}
