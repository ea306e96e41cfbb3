/*
 * Exercises ScheduleService end to end, with a fresh in-memory context for each test. The tests
 * cover adding jobs and the first task each timetable gets, picking due tasks, recording a run as
 * task events, rescheduling, editing tasks, and disabling or reactivating jobs. Every job comes
 * from the Schedules helpers, so it has one "backup" step, and its timetables start yesterday.
 * Several tests keep the entities that AddJob returns and check them after later calls, so they
 * rely on the service changing those same tracked instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VallaLio.Business.Schedule.Domain.ScheduleContext;
using VallaLio.Business.Schedule.Service.ScheduleContext;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Seed.NLayer.ExceptionHandling;
using Xunit;
using static VallaLio.Business.Schedule.Tests.Schedules;

namespace VallaLio.Business.Schedule.Tests
{
    public class ScheduleServiceTests
    {
        [Fact]
        public void AddJob_StoresStepsAndTimetables_AndGivesEachEnabledTimetableItsFirstTask()
        {
            var service = NewService();

            // Each of the two timetables is expected to get exactly one task, carrying a single
            // Created event.
            var job = service.AddJob(Job(TimeTable("Daily", Yesterday), TimeTable("OneTime", Yesterday)));

            var stored = service.GetJob(job.Id);
            Assert.Single(stored.Steps);
            Assert.Equal(2, stored.TimeTables.Count);
            Assert.All(stored.TimeTables, tt => Assert.Equal("Created", Assert.Single(Assert.Single(tt.Tasks).TaskEvents).EventCode));
        }

        [Fact]
        public void AddJob_GivesTasksToTheTimetablesAfterOneWithNoNextExecution()
        {
            // AutoStart has no next run, so it gets no task, yet AddJob still goes on to give the
            // Daily timetable its task.
            var job = NewService().AddJob(Job(TimeTable("AutoStart", Yesterday), TimeTable("Daily", Yesterday)));

            Assert.Equal("Daily", Assert.Single(job.Tasks).TimeTable.FrecuencyType);
        }

        [Fact]
        public void AddJob_RefusesNullJobAndJobWithoutTimetableOrStep()
        {
            var service = NewService();
            // The Job helper with no arguments gives an empty timetable list, not a null one.
            var noTimeTable = Job();
            var noStep = Job(TimeTable("Daily", Yesterday));
            noStep.Steps.Clear();

            // The messages are compared word for word. The checks run in order, so noStep passes
            // the timetable check and fails only on its missing step.
            Assert.Equal("Job cant be null", Assert.Throws<BusinessRulesException>(() => service.AddJob(null)).Message);
            Assert.Equal("Job must have at least a timetable", Assert.Throws<BusinessRulesException>(() => service.AddJob(noTimeTable)).Message);
            Assert.Equal("Job must have a least one step", Assert.Throws<BusinessRulesException>(() => service.AddJob(noStep)).Message);
        }

        [Fact]
        public void GetExecutableTasks_GivesDueTasks_AndGetNextExecutableTasksTheEarliest()
        {
            var service = NewService();
            // Both OneTime tasks fall at midnight today and are due; the Daily task is not among
            // the executable ones.
            var job = service.AddJob(Job(TimeTable("OneTime", Yesterday), TimeTable("OneTime", Yesterday), TimeTable("Daily", Yesterday)));
            var oneTime = job.Tasks.Where(t => t.TimeTable.FrecuencyType == "OneTime").OrderBy(t => t.Id).ToList();
            var earlier = oneTime[1].MapToDto();
            // Moving the second task to yesterday makes it the earliest, so GetNextExecutableTasks
            // picks it over the one with the lower id.
            earlier.ExecuteOn = Yesterday;
            service.UpdateTask(earlier);

            Assert.Equal(oneTime.Select(t => t.Id), service.GetExecutableTasks().Select(t => t.Id).OrderBy(id => id));
            Assert.Equal(oneTime[1].Id, service.GetNextExecutableTasks().Id);

            // A canceled task drops out of both queries, leaving only the other OneTime task.
            service.CancelateTask(oneTime[1].Id, "dropped");

            Assert.Equal(oneTime[0].Id, Assert.Single(service.GetExecutableTasks()).Id);
            Assert.Equal(oneTime[0].Id, service.GetNextExecutableTasks().Id);
        }

        [Fact]
        public void ARun_IsRecordedAsTaskEventsCopyingJobTaskAndStep()
        {
            var service = NewService();
            var job = service.AddJob(Job(TimeTable("Daily", Yesterday), TimeTable("OneTime", Yesterday)));
            var step = job.Steps.Single();
            var tasks = job.Tasks.OrderBy(t => t.Id).ToList();

            // Each call adds one event to the task: TaskStarted gives InExecution, StepExecuted
            // gives StepEnded, AddTaskEvent gives its own code and TaskExecuted gives Ended.
            service.TaskStarted(tasks[0].Id);
            service.StepExecuted(step.Id, tasks[0].Id);
            service.AddTaskEvent(tasks[0].Id, step.Id, "Note", "checked");
            var done = service.TaskExecuted(tasks[0].Id);
            // NewTaskEvent also attaches its Audit event to the task, since it appears in
            // done.TaskEvents.
            var audit = service.NewTaskEvent(done.MapToDto(), step.MapToDto(), "Audit");
            // StepFailed works on a task that was never started. It marks the task failed and adds
            // a StepEnded event with the step id and an Ended event with no step, both holding the
            // message as EventData.
            var failed = service.StepFailed(step.Id, tasks[1].Id, "disk full");

            // Ordered by id, the events read Created from AddJob, then the run's events, then
            // Audit.
            Assert.Equal(new[] { "Created", "InExecution", "StepEnded", "Note", "Ended", "Audit" }, done.TaskEvents.OrderBy(e => e.Id).Select(e => e.EventCode));
            var stepEnded = done.TaskEvents.Single(e => e.EventCode == "StepEnded");
            // Each event copies the job name, the task's start stamp, and the step's command and
            // params, so it can be read without its job, task or step.
            Assert.Equal((job.Id, "Backup", done.Id, done.ExecutionStarted), (stepEnded.JobId, stepEnded.Job_Name, stepEnded.TaskId, stepEnded.Task_ExecutionStarted));
            Assert.Equal((step.Id, "backup", step.Params), (stepEnded.StepId, stepEnded.Step_Command, stepEnded.Step_Params));
            // After a successful run, Task_Failed is false rather than null.
            Assert.Equal((done.Done, (bool?)false), (audit.Task_Done, audit.Task_Failed));
            Assert.Equal(step.Params, audit.Step_Params);
            Assert.True(failed.Failed);
            Assert.Equal(new[] { ("StepEnded", step.Id), ("Ended", (int?)null) },
                failed.TaskEvents.Where(e => e.EventData == "disk full").OrderBy(e => e.Id).Select(e => (e.EventCode, e.StepId)));
        }

        [Fact]
        public void StartedTasksNotFinished_AreValidOrInvalidByTheirJobsValidTo()
        {
            var service = NewService();
            var valid = service.AddJob(Job(TimeTable("OneTime", Yesterday)));
            var expired = service.AddJob(Job(TimeTable("OneTime", Yesterday)));
            // Only the tracked entity is changed, with no service call, and the queries below
            // already see the past ValidTo.
            expired.ValidTo = DateTimeOffset.Now.AddDays(-10);
            service.TaskStarted(valid.Tasks.Single().Id);
            service.TaskStarted(expired.Tasks.Single().Id);

            // Started tasks with no end are split by whether their job's ValidTo has passed.
            Assert.Equal(valid.Id, Assert.Single(service.GetValidTasksStartedNotFinished()).JobId);
            Assert.Equal(expired.Id, Assert.Single(service.GetInvalidTasksStartedNotFinished()).JobId);
        }

        [Fact]
        public void SetNextExecution_AfterARunOfAnOpenEndedTimetable_GivesANewTask_AndSetForceNextExecutionOneAtTheGivenDate()
        {
            // The context is kept so the test can count the stored Rerun events directly.
            var context = new DataContext(typeof(Job).Assembly);
            var service = new ScheduleService(context);
            var job = service.AddJob(Job(TimeTable("Daily", Yesterday)));
            var first = job.Tasks.Single();
            service.TaskStarted(first.Id);
            service.TaskExecuted(first.Id);

            // After a Daily run, the next task is new, falls after now, and leaves a Rerun event
            // on the finished task.
            var next = service.SetNextExecution(first.MapToDto());

            Assert.NotNull(next);
            Assert.NotEqual(first.Id, next.Id);
            Assert.True(next.ExecuteOn > DateTimeOffset.Now);
            Assert.Contains(first.TaskEvents, e => e.EventCode == "Rerun");
            Assert.Equal(1, context.GetView<TaskEvent, int>().Count(e => e.EventCode == "Rerun"));

            // The start is about three months back, so the next estimate must move past now
            // instead of stepping one month forward. TaskExecuted is accepted here without
            // TaskStarted.
            var monthly = service.AddJob(Job(TimeTable("Monthly", DateTimeOffset.Now.AddDays(-90)))).Tasks.Single();
            service.TaskExecuted(monthly.Id);

            Assert.True(service.SetNextExecution(monthly.MapToDto()).ExecuteOn > DateTimeOffset.Now);

            var forcedOn = new DateTimeOffset(2030, 1, 7, 8, 30, 0, TimeSpan.Zero);
            // The given date is used as it is and the timetable is kept, and the task passed in
            // gets a Rerun event.
            var forced = service.SetForceNextExecution(next.MapToDto(), forcedOn);

            Assert.Equal((forcedOn, next.TimeTableId), (forced.ExecuteOn, forced.TimeTableId));
            Assert.Contains(next.TaskEvents, e => e.EventCode == "Rerun");
            // Three Rerun events in all: one after the Daily run, one after the Monthly run and
            // one for the forced date.
            Assert.Equal(3, context.GetView<TaskEvent, int>().Count(e => e.EventCode == "Rerun"));
        }

        [Fact]
        public void UpdateDeactivateAndCancelateTask_ChangeTheStoredTask()
        {
            var service = NewService();
            var task = service.AddJob(Job(TimeTable("OneTime", Yesterday))).Tasks.Single();
            var dto = task.MapToDto();
            // UpdateTask copies ExecuteOn and the cancel fields onto the stored task.
            dto.ExecuteOn = new DateTimeOffset(2030, 1, 7, 8, 30, 0, TimeSpan.Zero);
            dto.CanceledDate = dto.ExecuteOn;
            dto.CanceledNote = "moved";

            service.UpdateTask(dto);

            Assert.Equal((dto.ExecuteOn, dto.ExecuteOn, "moved"), (task.ExecuteOn, task.CanceledDate, task.CanceledNote));
            // Moved to a later date and canceled, the task is no longer listed as executable.
            Assert.Empty(service.GetExecutableTasks());

            service.DeactivateTask(task.Id, "paused");
            // Each call stamps its own date, and the cancel note replaces the "moved" note set
            // above.
            service.CancelateTask(task.Id, "dropped");

            Assert.Equal(("paused", "dropped"), (task.DeactivateNote, task.CanceledNote));
            Assert.NotNull(task.DeactivatedDate);
            Assert.NotNull(task.CanceledDate);
        }

        [Fact]
        public void DisableJob_TurnsItOff_AndReactivateJobGivesNewTimetablesTheirFirstTask()
        {
            var service = NewService();
            var job = service.AddJob(Job(TimeTable("Daily", Yesterday)));

            // DisableJob stamps the job, turns off each of its timetables and deactivates their
            // tasks.
            service.DisableJob(job.Id);

            Assert.NotNull(job.DeactivatedDate);
            Assert.False(job.TimeTables.Single().Enabled);
            Assert.NotNull(job.Tasks.Single().DeactivatedDate);

            var dto = service.GetJob(job.Id).MapToDto();
            // The added timetable has Id 0, so ReactivateJob treats it as new and gives it a first
            // task with a Created event. The old timetable stays disabled, so exactly one is
            // enabled.
            dto.TimeTables.Add(TimeTable("Daily", Yesterday));
            service.ReactivateJob(dto);

            Assert.Null(job.DeactivatedDate);
            var added = job.TimeTables.Single(t => t.Enabled);
            Assert.Equal("Created", Assert.Single(Assert.Single(added.Tasks).TaskEvents).EventCode);
        }

        [Fact]
        public void DisableAndReactivateJob_RefuseUnknownJobsAndJobsInTheWrongState()
        {
            var service = NewService();
            var job = service.AddJob(Job(TimeTable("Daily", Yesterday)));

            // An unknown id is checked before the job's state, and each state mismatch has its own
            // message.
            Assert.Equal("Job was not found", Assert.Throws<BusinessRulesException>(() => service.DisableJob(999)).Message);
            Assert.Equal("Job was not found", Assert.Throws<BusinessRulesException>(() => service.ReactivateJob(new JobDto { Id = 999 })).Message);
            Assert.Equal("Job is not deactivated", Assert.Throws<BusinessRulesException>(() => service.ReactivateJob(job.MapToDto())).Message);
            service.DisableJob(job.Id);
            Assert.Equal("Job is already deactivated", Assert.Throws<BusinessRulesException>(() => service.DisableJob(job.Id)).Message);
        }

        [Fact]
        public void RunAndTaskCalls_RefuseUnknownStepsAndTasks()
        {
            var service = NewService();
            var job = service.AddJob(Job(TimeTable("Daily", Yesterday)));
            var stepId = job.Steps.Single().Id;
            var taskId = job.Tasks.Single().Id;
            // This DTO has a real task id but no timetable. The bare TaskDto in the last call has
            // Id 0, which matches no stored task.
            var noTimeTable = new TaskDto { Id = taskId };

            var calls = new List<Action>
            {
                () => service.StepExecuted(999, taskId),
                () => service.StepFailed(stepId, 999, null),
                () => service.TaskExecuted(999),
                () => service.TaskStarted(999),
                () => service.SetNextExecution(noTimeTable),
                () => service.SetForceNextExecution(noTimeTable, DateTimeOffset.Now),
                () => service.UpdateTask(new TaskDto())
            };

            // Every call must fail with BusinessRulesException, not with any other exception.
            Assert.All(calls, call => Assert.Throws<BusinessRulesException>(call));
        }
    }
}
