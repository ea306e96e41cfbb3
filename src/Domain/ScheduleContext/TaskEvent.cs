/*
 * Persisted audit entry linking one event to its job, task and optional step. It also holds flat
 * copies of the job's and task's fields and of the step's command and parameters as they were when
 * the event was recorded. ScheduleService fills these copies when it creates the event, so the
 * history can be read from the event alone.
 */
using VallaLio.Seed.NLayer.Domain;

using System;
using System.ComponentModel.DataAnnotations;

namespace VallaLio.Business.Schedule.Domain.ScheduleContext
{
    /// <summary>
    /// Create a relation between tasks and events.
    /// </summary>
    public class TaskEvent : EntityAutoInc
    {
        #region FKs

        public int JobId { get; set; }
        public virtual Job Job { get; set; }

        public int TaskId { get; set; }
        public virtual Task Task { get; set; }

        /// <summary>
        /// Null for events logged without a step, such as the Created, InExecution, Ended and Rerun
        /// events ScheduleService writes.
        /// </summary>
        public int? StepId { get; set; }
        public virtual Step Step { get; set; }

        #endregion FKs

        // Copy Job Values
        [Required]
        public string Job_Name { get; set; }
        /// <summary>
        /// Validity window and deactivation of the job at event time, copied in ScheduleService's
        /// private NewTaskEvent.
        /// </summary>
        public DateTimeOffset Job_ValidSince { get; set; }
        public DateTimeOffset Job_ValidTo { get; set; }
        public DateTimeOffset? Job_DeactivatedDate { get; set; }
        public string Job_DeactivateNote { get; set; }

        // Copy Task Values
        public DateTimeOffset Task_ExecuteOn { get; set; }
        public DateTimeOffset? Task_ExecutionStarted { get; set; }
        public DateTimeOffset? Task_Done { get; set; }
        public DateTimeOffset? Task_DeactivatedDate { get; set; }
        public string Task_DeactivatedNote { get; set; }
        public DateTimeOffset? Task_CanceledDate { get; set; }
        public string Task_CanceledNote { get; set; }
        public bool? Task_Failed { get; set; }

        // Task Step
        public string Step_Command { get; set; }
        public string Step_Params { get; set; }

        // Event
        public string EventData { get; set; }
        /// <summary>
        /// ScheduleService writes codes such as Created, InExecution, StepEnded, Ended and Rerun
        /// here, though AddTaskEvent passes through any string.
        /// </summary>
        [Required]
        public string EventCode { get; set; }
        /// <summary>
        /// Set from DateTimeOffset.Now when ScheduleService creates the event.
        /// </summary>
        public DateTimeOffset EventDate { get; set; }
        /// <summary>
        /// Environment information like: user, machine, process, service, function
        /// </summary>
        [Required]
        public string Operator { get; set; }
    }
}
