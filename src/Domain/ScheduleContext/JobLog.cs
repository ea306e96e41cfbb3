/*
 * Holds one log entry for a job, made of a planned log type text, a free-form data string and the
 * owning job's id and reference.
 */
namespace VallaLio.Business.Schedule.Domain.ScheduleContext
{
	using VallaLio.Seed.NLayer.Domain;

	public class JobLog : EntityAutoInc
	{
		#region Propiedades
		public string PlannedLogType { get;set; }

		public string Data { get;set; }
		#endregion

		#region Constructors
		public JobLog()
		{
		}
		#endregion

		#region Navigation properties
		public int JobId  { get;set; }
		public virtual Job Job { get;set; }
		#endregion
	}
}
