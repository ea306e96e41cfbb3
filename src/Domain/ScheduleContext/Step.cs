/*
 * Persisted job step that belongs to a Job through JobId, has an order, type, command and
 * parameters, and collects the TaskEvents that refer to it, starting from an empty set.
 */
using VallaLio.Seed.NLayer.Domain;

using System.Collections.Generic;

namespace VallaLio.Business.Schedule.Domain.ScheduleContext
{
    public class Step : EntityAutoInc
    {
        public Step()
        {
            TaskEvents = new HashSet<TaskEvent>();
        }

        public int JobId { get; set; }

        public virtual Job Job { get; set; }

        public int Order { get; set; }

        public string StepType { get; set; }

        public string Command { get; set; }

        public string Params { get; set; }

        public virtual ICollection<TaskEvent> TaskEvents { get; set; }

    }
}
