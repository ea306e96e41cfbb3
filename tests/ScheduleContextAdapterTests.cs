/*
 * Checks the mapping between stored schedule entities and the service DTOs in both directions. One
 * test stores a job, reads it back as a DTO and also reads the step's raw params text. The other
 * maps a task to a TaskDto, follows its links to the timetable, the timetable's tasks and the
 * job's steps, then maps a timetable and a job back into new entities.
 */
using System.Linq;
using System.Xml.Linq;
using VallaLio.Business.Schedule.Domain.ScheduleContext;
using VallaLio.Business.Schedule.Service.ScheduleContext;
using Xunit;
using static VallaLio.Business.Schedule.Tests.Schedules;

namespace VallaLio.Business.Schedule.Tests
{
    public class ScheduleContextAdapterTests
    {
        [Fact]
        public void AStoredJob_IsReadBackWithItsTimetablesAndStepParams()
        {
            var service = NewService();
            var id = service.AddJob(Job(TimeTable("Daily", Yesterday))).Id;

            // The DTO rebuilds the step params as a list of code and value pairs from the stored
            // text.
            var dto = service.GetJob(id).MapToDto();

            Assert.Equal(("Backup", "Daily"), (dto.Name, dto.TimeTables.Single().FrecuencyType));
            var step = dto.Steps.Single();
            var param = Assert.Single(step.Params);
            Assert.Equal(("target", "/var/backup"), (param.Code, param.Value));
            // The stored form is XML: the root holds a Params element whose Item children carry
            // Code and Value attributes.
            var item = XDocument.Parse(service.GetStep(step.Id).Params).Root.Element("Params").Element("Item");
            Assert.Equal(("target", "/var/backup"), ((string)item.Attribute("Code"), (string)item.Attribute("Value")));
        }

        [Fact]
        public void TasksAndTimetables_MapToDtos_AndTimetablesAndJobsBackFromThem()
        {
            var job = NewService().AddJob(Job(TimeTable("Daily", Yesterday)));
            var task = job.Tasks.Single();

            // MapToDto gives the concrete TaskDto, and its TimeTable is a TimeTableDto, so both
            // casts succeed.
            var taskDto = (TaskDto)task.MapToDto();
            var tableDto = (TimeTableDto)taskDto.TimeTable;

            // The task DTO reaches the job id both directly and through its linked Job.
            Assert.Equal((task.TimeTableId, job.Id, job.Id), (taskDto.TimeTableId, taskDto.JobId, taskDto.Job.Id));
            Assert.Equal(task.Id, tableDto.Tasks.Single().Id);
            Assert.Equal("backup", tableDto.Job.Steps.Single().Command);

            // MapFromDto fills an existing entity in place, so a new entity is created first.
            var table = new TimeTable();
            table.MapFromDto(tableDto);
            var copy = new Job();
            copy.MapFromDto(job.MapToDto());

            Assert.Equal((tableDto.Id, tableDto.JobId, "Daily", tableDto.ActiveStartDate), (table.Id, table.JobId, table.FrecuencyType, table.ActiveStartDate));
            Assert.Equal((job.Id, job.Name, job.ValidTo), (copy.Id, copy.Name, copy.ValidTo));
        }
    }
}
