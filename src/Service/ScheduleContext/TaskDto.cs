/*
 * A settable copy of one task run. Beyond ITask it carries the TimeTable and Job the task belongs
 * to, plus the job's id, so a caller can go from a task to its timetable and to the job's steps.
 */
using System;

namespace VallaLio.Business.Schedule.Service.ScheduleContext
{
    public class TaskDto : ITask
    {
        public int Id { get; set; }
        public int TimeTableId { get; set; }
        public DateTimeOffset ExecuteOn { get; set; }
        public DateTimeOffset? ExecutionStarted { get; set; }
        public DateTimeOffset? Done { get; set; }
        public DateTimeOffset? DeactivatedDate { get; set; }
        public string DeactivateNote { get; set; }
        public bool? Failed { get; set; }
        public DateTimeOffset? CanceledDate { get; set; }
        public string CanceledNote { get; set; }
        /// <summary>
        /// The service tests expect SetNextExecution and SetForceNextExecution to refuse a TaskDto
        /// built with only an Id and no timetable.
        /// </summary>
        public ITimeTable TimeTable { get; set; }
        public IJob Job { get; set; }
        public int JobId { get; set; }
    }
}
