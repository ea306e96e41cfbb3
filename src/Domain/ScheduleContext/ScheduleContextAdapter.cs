/*
 * Extension methods that convert the schedule domain entities Job, Step, TimeTable and Task to and
 * from their service-layer DTO interfaces. The MapToNewDomainEntity methods build fresh entities
 * from DTOs, and the MapToDto methods build DTOs for output. MapFromDto and MapToDomainEntity copy
 * DTO values onto an entity that already exists. Each method returns null, or does nothing, when
 * its input is null. Step parameters are a list of code/value pairs on the DTO side and an XML
 * string on the entity side, converted by the helpers in the other part of this partial class.
 */
using VallaLio.Business.Schedule.Service.ScheduleContext;
using System.Linq;

namespace VallaLio.Business.Schedule.Domain.ScheduleContext
{
    public static partial class ScheduleContextAdapter
    {
        /// <summary>
        /// The Id is set to 0 whatever the DTO holds. TaskEvents and Tasks keep the empty sets from
        /// the constructor.
        /// </summary>
        public static Job MapToNewDomainEntity(this IJob dto)
        {
            if (dto == null)
            {
                return null;
            }

            return new Job
            {
                Id = 0,
                Description = dto.Description,
                Name = dto.Name,
                ValidSince = dto.ValidSince,
                ValidTo = dto.ValidTo,
                Steps = dto.Steps?.Select(s => s.MapToNewDomainEntity()).ToList(),
                TimeTables = dto.TimeTables?.Select(t => t.MapToNewDomainEntity()).ToList()
            };
        }

        /// <summary>
        /// Retorna el job y sus time tables
        /// </summary>
        public static JobDto MapToDto(this Job job)
        {
            if (job == null)
            {
                return null;
            }

            // Requires TimeTables and Steps to be non-null. Each time table's Job and Tasks must
            // also be loaded, because TimeTable.MapToDto reads them.
            return new JobDto
            {
                Id = job.Id,
                TimeTables = job.TimeTables.Select(t => t.MapToDto()).ToList(),
                Description = job.Description,
                Name = job.Name,
                ValidSince = job.ValidSince,
                ValidTo = job.ValidTo,
                Steps = job.Steps.Select(s => s.MapToDto()).ToList()
            };
        }

        /// <summary>
        /// Unlike the job mapping, Id and JobId are copied from the DTO. dto.Params must not be
        /// null, because the XML helper enumerates it.
        /// </summary>
        public static Step MapToNewDomainEntity(this IStep dto)
        {
            if (dto == null)
            {
                return null;
            }

            return new Step
            {
                Id = dto.Id,
                JobId = dto.JobId,
                Command = dto.Command,
                Order = dto.Order,
                StepType = dto.StepType,
                Params = dto.Params.GetDefinitionFromAttributes()
            };
        }

        public static IStep MapToDto(this Step step)
        {
            if (step == null)
            {
                return null;
            }

            // Params is parsed back from the stored XML. A null definition gives an empty list.
            return new StepDto
            {
                Id = step.Id,
                Command = step.Command,
                Order = step.Order,
                StepType = step.StepType,
                JobId = step.JobId,
                Params = GetAttributesFromDefinition(step.Params)
            };
        }

        public static TimeTable MapToNewDomainEntity(this ITimeTable dto)
        {
            if (dto == null)
            {
                return null;
            }
            // Id is not set here, so the new time table keeps the default value from its base
            // type.
            return new TimeTable
            {
                JobId = dto.JobId,
                ActiveEndDate = dto.ActiveEndDate,
                ActiveStartDate = dto.ActiveStartDate,
                Enabled = dto.Enabled,
                FrecuencyInterval = dto.FrecuencyInterval,
                FrecuencySubDayInterval = dto.FrecuencySubDayInterval,
                FrecuencyType = dto.FrecuencyType,
                FrequencyRecurrenceFactor = dto.FrequencyRecurrenceFactor,
                Name = dto.Name
            };
        }

        public static ITimeTable MapToDto(this TimeTable table)
        {
            if (table == null)
            {
                return null;
            }
            // The nested JobDto carries only the Id and the steps, so table.Job and table.Tasks
            // must be loaded. Tasks are reduced to Id and DeactivateNote. Mapping them in full
            // through Task.MapToDto would map each task's TimeTable, which calls this method
            // again.
            return new TimeTableDto
            {
                Id = table.Id,
                ActiveEndDate = table.ActiveEndDate,
                ActiveStartDate = table.ActiveStartDate,
                Enabled = table.Enabled,
                FrecuencyInterval = table.FrecuencyInterval,
                FrecuencySubDayInterval = table.FrecuencySubDayInterval,
                FrecuencyType = table.FrecuencyType,
                FrequencyRecurrenceFactor = table.FrequencyRecurrenceFactor,
                Name = table.Name,
                Job = new JobDto
                {
                    Id = table.JobId,
                    Steps = table.Job.Steps.Select(s=>s.MapToDto()).ToList()
                },
                JobId = table.JobId,
                Tasks =
                    table.Tasks.Select(t => new TaskDto
                    {
                        Id = t.Id,
                        DeactivateNote = t.DeactivateNote
                    }).ToList<ITask>()
            };
        }

        public static ITask MapToDto(this Task task)
        {
            if (task == null)
            {
                return null;
            }
            // Requires task.TimeTable and task.Job to be non-null, since both are mapped in full.
            // That in turn needs the job's steps and time tables and the table's tasks.
            return new TaskDto
            {
                Id = task.Id,
                DeactivatedDate = task.DeactivatedDate,
                DeactivateNote = task.DeactivateNote,
                CanceledDate = task.CanceledDate,
                CanceledNote = task.CanceledNote,
                Done = task.Done,
                ExecuteOn = task.ExecuteOn,
                TimeTable = task.TimeTable.MapToDto(),
                TimeTableId = task.TimeTableId,
                Job = task.Job.MapToDto(),
                JobId = task.JobId,
                ExecutionStarted = task.ExecutionStarted,
                Failed = task.Failed
            };
        }

        /// <summary>
        /// No maps id
        /// </summary>
        internal static void MapToDomainEntity(this ITask taskDto, Task task)
        {
            // Copies only the schedule and status fields. Id, JobId and TimeTableId on the entity
            // are left unchanged.
            if (taskDto == null || task == null)
            {
                return;
            }

            task.ExecuteOn = taskDto.ExecuteOn;
            task.ExecutionStarted = taskDto.ExecutionStarted;
            task.Done = taskDto.Done;
            task.DeactivatedDate = taskDto.DeactivatedDate;
            task.DeactivateNote = taskDto.DeactivateNote;
            task.Failed = taskDto.Failed;
            task.CanceledDate = taskDto.CanceledDate;
            task.CanceledNote = taskDto.CanceledNote;
        }
    }

    public static partial class ScheduleContextAdapter
    {
        /// <summary>
        /// Unlike MapToNewDomainEntity, this overwrites the entity's Id with the DTO's Id. The Job
        /// and Tasks navigations are not touched.
        /// </summary>
        public static void MapFromDto(this TimeTable table, ITimeTable tableDto)
        {
            if (table == null || tableDto == null)
            {
                return;
            }
            table.Enabled = tableDto.Enabled;
            table.JobId = tableDto.JobId;
            table.ActiveEndDate = tableDto.ActiveEndDate;
            table.ActiveStartDate = tableDto.ActiveStartDate;
            table.FrecuencyInterval = tableDto.FrecuencyInterval;
            table.FrecuencySubDayInterval = tableDto.FrecuencySubDayInterval;
            table.Name = tableDto.Name;
            table.FrecuencyType = tableDto.FrecuencyType;
            table.FrequencyRecurrenceFactor = tableDto.FrequencyRecurrenceFactor;
            table.Id = tableDto.Id;
        }
    }

    public static partial class ScheduleContextAdapter
    {
        /// <summary>
        /// Copies the scalar fields, including Id and the deactivation data. Steps, tasks, time
        /// tables and task events on the entity are left as they are.
        /// </summary>
        public static void MapFromDto(this Job job, IJob jobDto)
        {
            if (job == null || jobDto == null)
            {
                return;
            }
            job.DeactivatedDate = jobDto.DeactivatedDate;
            job.DeactivateNote = jobDto.DeactivateNote;
            job.Description = jobDto.Description;
            job.ValidSince = jobDto.ValidSince;
            job.ValidTo = jobDto.ValidTo;
            job.Name = jobDto.Name;
            job.Id = jobDto.Id;
        }
    }
}
