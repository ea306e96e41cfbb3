using System;

namespace VallaLio.Business.Schedule.Service.ScheduleContext
{
    /// <summary>
    /// One run of a timetable: when it runs and how it went.
    /// </summary>
    public interface ITask
    {
        int Id { get; set; }
        int TimeTableId { get; set; }
        DateTimeOffset ExecuteOn { get; set; }
        DateTimeOffset? ExecutionStarted { get; set; }
        DateTimeOffset? Done { get; set; }
        DateTimeOffset? DeactivatedDate { get; set; }
        string DeactivateNote { get; set; }
        /// <summary>
        /// Null until the task ends. It is false after TaskExecuted and true after StepFailed.
        /// </summary>
        bool? Failed { get; set; }
        /// <summary>
        /// A canceled task is no longer among the executable tasks.
        /// </summary>
        DateTimeOffset? CanceledDate { get; set; }
        string CanceledNote { get; set; }
    }
}
