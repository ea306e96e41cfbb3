namespace VallaLio.Business.Schedule.Service.ScheduleContext
{
    /// <summary>
    /// A param of a step: a code and its value.
    /// </summary>
    public interface IAttributeValue
    {
        /// <summary>
        /// Stored as the Code attribute of an Item element in the step's Params XML.
        /// </summary>
        string Code { get; set; }
        string Value { get; set; }
    }
}
