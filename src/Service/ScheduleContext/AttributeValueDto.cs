/*
 * A settable code and value pair, the DTO form of one step param.
 */
namespace VallaLio.Business.Schedule.Service.ScheduleContext
{
    public class AttributeValueDto : IAttributeValue
    {
        public string Code { get; set; }
        public string Value { get; set; }
    }
}
