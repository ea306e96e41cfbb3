using VallaLio.Seed.NLayer.Domain;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VallaLio.Business.Schedule.Domain.ScheduleContext
{
	/// <summary>
	/// Describe la programación de un trabajo. (Obtinee EntityAutoInc)
	/// </summary>
	public class TimeTable : EntityAutoInc
    {        
        /// <summary>
        /// Task stores JobId alongside TimeTableId, so a task built for this schedule has to be
        /// given the same JobId as the schedule; neither class enforces that match.
        /// </summary>
        public TimeTable()
        {
            // The set starts empty so a new schedule accepts tasks without a null check. Task here
            // is the domain entity, not the threading type. FrecuencyType and FrecuencyInterval
            // are plain strings with no validation in this class.
            Tasks = new HashSet<Task>();
        }

        #region Asignación

        /// <summary>
        /// JobId representa su relación con un trabajo. 
        /// </summary>
        public int JobId { get; set; }
        /// <summary>
        /// Job representa el trabajo al cual pertenece la programación.
        /// </summary>
        public virtual Job Job { get; set; }

        #endregion

        #region Vigencia de la programación

        /// <summary>
        /// Enabled determina si la programación esta habilitada o deshabilitada.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// ActiveStartDate determina la fecha a partir de la cual el trabajo calendarizado realiza las tareas.
		/// Con fecha offset.
        /// </summary>
        public DateTimeOffset ActiveStartDate { get; set; }
        /// <summary>
        /// ActiveEndDate determina la fecha de terminación de los procesos calendarizados en el trabajo.
		/// Con fecha anulable offset.
        /// </summary>
        public DateTimeOffset? ActiveEndDate { get; set; }

		#endregion

		#region Calendarización del trabajo

		/// <summary>
		/// Name contiene el nombre con el que se va a calendarizar el trabajo.
		/// </summary>
		public string Name { get; set; }

        /// <summary>
        /// FrecuencyType determina el tipo de ocurrencia de ejecución de procesos (Minutos, Horas, Días, semanas, Meses).
        /// </summary>
        public string FrecuencyType { get; set; }
        /// <summary>
        /// FrecuencyInterval determina con que periodicidad se ejecutan los procesos.
        /// </summary>
        public string FrecuencyInterval { get; set; }
        /// <summary>
        /// FrequencyRecurrenceFactor determina con que periodicidad de semanas se ejecutan los procesos.
        /// </summary>
        public int FrequencyRecurrenceFactor { get; set; }
        /// <summary>
        /// FrecuencySubDayInterval determina a que hora serán ejecutados los procesos programados.
        /// </summary>
        public TimeSpan FrecuencySubDayInterval { get; set; }
		#endregion
		/// <summary>
		/// Tasks representa el conjunto de tareas derivadas de la calendarización del trabajo.
		/// </summary>
		public virtual ICollection<Task> Tasks { get; set; }



	}
}
