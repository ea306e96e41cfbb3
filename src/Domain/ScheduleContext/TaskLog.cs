/*
 * Holds one log entry made of a TaskLogCode text and a free-form data string, linked to its owning
 * Job through JobId and Job.
 */
namespace VallaLio.Business.Schedule.Domain.ScheduleContext
{
	using VallaLio.Seed.NLayer.Domain;

	public class TaskLog : EntityAutoInc
	{
		#region Propiedades
		public string TaskLogCode { get;set; }

		public string Data { get;set; }
		#endregion

		#region Constructors
		public TaskLog()
		{
		}
		#endregion

		#region Navigation properties
		public int JobId  { get;set; }
		public virtual Job Job { get;set; }
		#endregion
	}
}
