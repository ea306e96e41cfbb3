/*
 * Domain entity that links a job, by JobId and navigation property, to an email and a notification
 * setting.
 */
using VallaLio.Seed.NLayer.Domain;

namespace VallaLio.Business.Schedule.Domain.ScheduleContext
{

public class Notification : EntityAutoInc
    {
        public int JobId { get; set; }

        public virtual Job Job { get; set; }

        public string NotificationOn { get; set; }

        public string Email { get; set; }
    }

}
