/*
 * Domain entity for a scheduled job: a named, described record with a validity window (ValidSince
 * to ValidTo) and optional deactivation data. It owns collections of task events, tasks, steps and
 * time tables. The constructor starts each collection as an empty HashSet, so new jobs can take
 * items without null checks.
 */
using VallaLio.Seed.NLayer.Domain;
using System;
using System.Collections.Generic;

namespace VallaLio.Business.Schedule.Domain.ScheduleContext
{
public class Job : EntityAutoInc
    {
        public Job()
        {
            TaskEvents = new HashSet<TaskEvent>();
            Tasks = new HashSet<Task>();
            TimeTables = new HashSet<TimeTable>();
            Steps = new HashSet<Step>();
    }

        public string Name { get; set; }
        public string Description { get; set; }
        public DateTimeOffset ValidSince { get; set; }
        public DateTimeOffset ValidTo { get; set; }
        public DateTimeOffset? DeactivatedDate { get; set; }
        public string DeactivateNote { get; set; }

        public virtual ICollection<TaskEvent> TaskEvents { get; set; }
        public virtual ICollection<Task> Tasks { get; set; }
        public virtual ICollection<Step> Steps { get; set; }

        public virtual ICollection<TimeTable> TimeTables { get; set; }
    }
}
