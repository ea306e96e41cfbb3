/*
 * Holds one scheduled run of a job: its due time, start, finish, failure, deactivation and
 * cancellation details, and links to its Job and TimeTable plus its TaskEvent entries.
 */
using VallaLio.Seed.NLayer.Domain;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VallaLio.Business.Schedule.Domain.ScheduleContext
{
    public class Task : EntityAutoInc
    {        
        public Task()
        {
            // The event set starts empty, so events can be added without a null check.
            TaskEvents = new HashSet<TaskEvent>();
        }
  
        public DateTimeOffset ExecuteOn { get; set; }

        /// <summary>
        /// Nullable timestamps stay null until that stage of the run occurs.
        /// </summary>
        public DateTimeOffset? ExecutionStarted { get; set; }

        public DateTimeOffset? Done { get; set; }

        public DateTimeOffset? DeactivatedDate { get; set; }

        public string DeactivateNote { get; set; }

        public bool? Failed { get; set; }

        public virtual ICollection<TaskEvent> TaskEvents { get; set; }

        public int TimeTableId { get; set; }
        public virtual TimeTable TimeTable { get; set; }

        public int JobId { get; set; }
        public virtual Job Job { get; set; }


		public DateTimeOffset? CanceledDate { get; set; }

		public string CanceledNote { get; set; }
	}
}
