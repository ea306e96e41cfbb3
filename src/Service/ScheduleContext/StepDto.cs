/*
 * A plain IStep with one step's order, type, command and a list of code and value params; mapping
 * from a stored step fills that list.
 */
using System.Collections.Generic;

namespace VallaLio.Business.Schedule.Service.ScheduleContext
{
    public class StepDto : IStep
    {
        public int Id { get; set; }
        public int JobId { get; set; }
        public int Order { get; set; }
        public string StepType { get; set; }
        public string Command { get; set; }
        public ICollection<IAttributeValue> Params { get; set; }
    }
}
