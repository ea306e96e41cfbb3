/*
 * Runs one job through a whole cycle on a fresh in-memory store. It adds a job with one step and
 * two timetables, then lists the first tasks that AddJob created. It picks the earliest due task,
 * marks it started, records its step and marks it done, then asks for the next run. Each call
 * takes an id or DTO from the result of the call before it, so the order is fixed: a task must
 * exist before it is started, and SetNextExecution gets the finished task mapped back to a DTO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VallaLio.Business.Schedule.Domain.ScheduleContext;
using VallaLio.Business.Schedule.Service.ScheduleContext;
using VallaLio.Seed.NLayer.Data;

namespace VallaLio.Business.Schedule.Example
{
    /// <summary>
    /// Adds a job, runs its next due task and schedules the next run, as a caller of ScheduleService does.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // Each DataContext opens its own in-memory database under a new random name, so
            // nothing carries over from one run to the next.
            var service = new ScheduleService(new DataContext(typeof(Job).Assembly));
            var yesterday = DateTimeOffset.Now.AddDays(-1);

            // As the estimate tests show, FrecuencySubDayInterval sets the time of day of a run:
            // 8h30 gives 08:30, so two hours here gives 02:00. The OneTime timetable leaves it at
            // zero, so with a past start its task lands at midnight today.
            var job = service.AddJob(new JobDto
            {
                Name = "Nightly report",
                ValidSince = yesterday,
                ValidTo = yesterday.AddYears(1),
                Steps = new List<IStep>
                {
                    new StepDto { Order = 1, StepType = "Command", Command = "report", Params = new List<IAttributeValue> { new AttributeValueDto { Code = "format", Value = "pdf" } } }
                },
                TimeTables = new List<ITimeTable>
                {
                    new TimeTableDto { Name = "Every day at 02:00", Enabled = true, FrecuencyType = "Daily", FrecuencyInterval = "1", FrecuencySubDayInterval = TimeSpan.FromHours(2), ActiveStartDate = yesterday },
                    new TimeTableDto { Name = "Once today", Enabled = true, FrecuencyType = "OneTime", ActiveStartDate = yesterday }
                }
            });
            // Params of the stored step is text: the adapter tests read it as XML whose Params
            // element holds Item entries with Code and Value attributes.
            Console.WriteLine($"AddJob: job {job.Id} '{job.Name}', step params {job.Steps.First().Params}");
            foreach (var task in job.Tasks)
                Console.WriteLine($"  task {task.Id} of '{task.TimeTable.Name}' on {task.ExecuteOn}");

            var next = service.GetNextExecutableTasks();
            Console.WriteLine($"GetNextExecutableTasks: task {next.Id} of '{next.TimeTable.Name}' on {next.ExecuteOn}");

            // ExecutionStarted is the stamp TaskStarted puts on the task, and StepExecuted then
            // adds a StepEnded event to that same task.
            Console.WriteLine($"TaskStarted: started {service.TaskStarted(next.Id).ExecutionStarted}");
            Console.WriteLine($"StepExecuted: {service.StepExecuted(job.Steps.First().Id, next.Id).TaskEvents.Count} events");
            var done = service.TaskExecuted(next.Id);
            Console.WriteLine($"TaskExecuted: done {done.Done}, failed {done.Failed}");
            foreach (var taskEvent in done.TaskEvents)
                Console.WriteLine($"  event {taskEvent.EventCode} on {taskEvent.EventDate} {taskEvent.Step_Command}");

            // A OneTime task that has ended gives no further estimate, so the null branch covers
            // the task picked above.
            var rerun = service.SetNextExecution(done.MapToDto());
            Console.WriteLine(rerun == null
                ? "SetNextExecution: no next run (a OneTime timetable runs once)"
                : $"SetNextExecution: task {rerun.Id} on {rerun.ExecuteOn}");
        }
    }
}
