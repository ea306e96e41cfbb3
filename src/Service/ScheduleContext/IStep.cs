using System.Collections.Generic;

namespace VallaLio.Business.Schedule.Service.ScheduleContext
{
    /// <summary>
    /// A step of a job: the command it runs and its params.
    /// </summary>
    public interface IStep
    {
        int Id { get; set; }
        int JobId { get; set; }
        int Order { get; set; }
        string StepType { get; set; }
        string Command { get; set; }
        /// <summary>
        /// Kept on the stored step as XML and given back as this list.
        /// </summary>
        ICollection<IAttributeValue> Params { get; set; }
    }
}
