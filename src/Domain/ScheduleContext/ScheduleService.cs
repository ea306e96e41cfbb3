/*
 * Manages scheduled jobs on top of an IDataContext. It validates and stores jobs, turns each
 * enabled timetable into a pending Task with a computed execution time, answers queries for due or
 * running tasks, and records each state change as a TaskEvent snapshot. The public methods that
 * change data load entities through typed views, change them and then call ApplyChanges on the
 * shared context. Execution times come from CalculateNextExecutionDate, which picks a
 * per-frequency helper from the timetable's frequency type string. After a task runs,
 * SetNextExecution or SetForceNextExecution creates the follow-up task and logs a "Rerun" event on
 * the old one.
 */
using VallaLio.Business.Schedule.Service.ScheduleContext;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Seed.NLayer.ExceptionHandling;
using VallaLio.Seed.Serialize;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VallaLio.Business.Schedule.Domain.ScheduleContext
{
    public class ScheduleService
    {
        /// <summary>
        /// Shared context behind every view property; ApplyChanges on it persists whatever was
        /// added to or modified through those views.
        /// </summary>
        private readonly IDataContext context;

        public ScheduleService(IDataContext context)
        {
            this.context = context;
        }

        #region Private methods

        /// <summary>
        /// Typed view over Job entities keyed by int, fetched from the context on each access; the
        /// Step, Task and TimeTable properties below follow the same pattern.
        /// </summary>
        private IDataView<Job, int> JobView
        {
            get { return context.GetView<Job, int>(); }
        }

        private IDataView<Step, int> StepView
        {
            get { return context.GetView<Step, int>(); }
        }

        private IDataView<Task, int> TaskView
        {
            get { return context.GetView<Task, int>(); }
        }

        private IDataView<TimeTable, int> TimeTableView
        {
            get { return context.GetView<TimeTable, int>(); }
        }


        /// <summary>
        /// Validates the input, maps it to a new Job, adds it to the view and schedules the first
        /// task of each enabled timetable. Nothing is saved here, so the caller must call
        /// ApplyChanges, as AddJob does.
        /// </summary>
        private Job NewJob(IJob jobInfo)
        {
            ValidateJob(jobInfo);

            Job newJob = ScheduleContextAdapter.MapToNewDomainEntity(jobInfo);

            JobView.Add(newJob);

            SetExecutionsForJob(newJob);

            return newJob;
        }

        /// <summary>
        /// Creates at most one task per enabled timetable. It skips timetables with no computable
        /// time and those whose next time falls after ActiveEndDate or after the job's ValidTo.
        /// GetNextExecution throws when a timetable already has a pending task, and that exception
        /// stops the loop for the remaining timetables.
        /// </summary>
        private void SetExecutionsForJob(Job newJob)
        {
            foreach (var tt in newJob.TimeTables.Where(t => t.Enabled))
            {
                var nextExecution = GetNextExecution(tt);

                if (!nextExecution.HasValue)
                    continue;

                if (tt.ActiveEndDate.HasValue && nextExecution > tt.ActiveEndDate)
                    continue;

                // Reads the job through tt.Job rather than newJob, so each timetable's Job
                // reference must already be set.
                if (nextExecution <= tt.Job.ValidTo)
                    NewTask(tt, nextExecution.Value);
            }
        }

        /// <summary>
        /// Builds a task for the timetable and its job and logs a "Created" event on it before
        /// adding it to the view. The task is returned unsaved; eventData, when given, becomes that
        /// event's EventData.
        /// </summary>
        private Task NewTask(TimeTable timeTable, DateTimeOffset executeOn, string eventData = null)
        {
            var task = new Task
            {
                ExecuteOn = executeOn,
                TimeTable = timeTable,
                Job = timeTable.Job
            };

            NewTaskEvent(task, null, "Created", eventData);

            TaskView.Add(task);

            return task;
        }

        /// <summary>
        /// Throws BusinessRulesException for a null job, or for one with no timetables or no steps,
        /// before anything is mapped or added.
        /// </summary>
        private void ValidateJob(IJob jobInfo)
        {
            if (jobInfo == null)
                throw new BusinessRulesException("Job cant be null");

            if (jobInfo.TimeTables == null || jobInfo.TimeTables.Count == 0)
                throw new BusinessRulesException("Job must have at least a timetable");

            if (jobInfo.Steps == null || jobInfo.Steps.Count == 0)
                throw new BusinessRulesException("Job must have a least one step");
        }

        /// <summary>
        /// Refuses to schedule while the timetable has a task that is not done, deactivated or
        /// canceled, so this path keeps at most one pending task per timetable. Otherwise it
        /// computes from midnight of ActiveStartDate in that date's own offset. For example, a
        /// start of 14:30 +02:00 becomes 00:00 +02:00 on the same day, and the sub-day interval
        /// then sets the hour.
        /// </summary>
        private DateTimeOffset? GetNextExecution(TimeTable timetable)
        {
            var scheduledTasks = TaskView.Count(t => t.TimeTable.Id == timetable.Id &&
                                                     t.Done == null &&
                                                     t.DeactivatedDate == null &&
                                                     t.CanceledDate == null);
            if (scheduledTasks > 0)
                throw new BusinessRulesException("There is already a task programmed for this TimeTable");

            var baseExecutionDate = new DateTimeOffset(timetable.ActiveStartDate.Date,
                                                       timetable.ActiveStartDate.Offset);
            return CalculateNextExecutionDate(baseExecutionDate, timetable);
        }

        /// <summary>
        /// Compares the FrecuencyType string exactly and case-sensitively. Unknown, AutoStart and
        /// any unlisted value yield null, which callers treat as nothing to schedule.
        /// </summary>
        private DateTimeOffset? CalculateNextExecutionDate(DateTimeOffset baseExecutionDate, TimeTable timetable)
        {
            if (timetable.FrecuencyType == "Unknown")
                return null;

            if (timetable.FrecuencyType == "AutoStart")
                return null;

            if (timetable.FrecuencyType == "OneTime")
                return CalculateOneTimeExecutionDate(timetable);

            if (timetable.FrecuencyType == "Minutes")
                return CalculateNextMinuteExecution(baseExecutionDate, timetable);

            if (timetable.FrecuencyType == "Daily")
                return CalculateNextDailyExecutionDate(baseExecutionDate, timetable);

            if (timetable.FrecuencyType == "Weekly")
                return CalculateNextWeeklyExecutionDate(baseExecutionDate, timetable);

            if (timetable.FrecuencyType == "Monthly")
                return CalculateNextMonthlyExecutionDate(baseExecutionDate, timetable);

            return null;
        }

        /// <summary>
        /// Starts at midnight of the base date plus FrequencyRecurrenceFactor months, then adds the
        /// sub-day interval. While that is still in the past, it recomputes from the base date with
        /// twice, three times and further multiples of the factor. Recomputing from the base stops
        /// short months from carrying over: from Jan 31 with factor 1, the results are Feb 28 or 29
        /// and then Mar 31, not Mar 28. The base month itself is never returned.
        /// </summary>
        private DateTimeOffset? CalculateNextMonthlyExecutionDate(DateTimeOffset baseExecutionDate, TimeTable timetable)
        {
            var nextDate = new DateTimeOffset(baseExecutionDate.Date, baseExecutionDate.Offset);
            nextDate = nextDate.AddMonths(timetable.FrequencyRecurrenceFactor);
            nextDate = nextDate.Add(timetable.FrecuencySubDayInterval);

            for (var months = 2 * timetable.FrequencyRecurrenceFactor; nextDate < DateTimeOffset.Now; months += timetable.FrequencyRecurrenceFactor)
                nextDate = new DateTimeOffset(baseExecutionDate.Date, baseExecutionDate.Offset).AddMonths(months).Add(timetable.FrecuencySubDayInterval);

            return nextDate;
        }

        /// <summary>
        /// Returns null when no weekdays are given. Otherwise it adds the sub-day interval once,
        /// then steps forward one day plus daysToIgnore per pass until it lands on an allowed
        /// weekday later than now. With daysToIgnore 7, each step is 8 days, which still moves the
        /// weekday on by one, so every allowed weekday is eventually reached.
        /// </summary>
        private DateTimeOffset? GetNextDayOfWeek(DateTimeOffset target, DayOfWeek[] validDaysOfWeek, int daysToIgnore,
                                                 TimeSpan frecuencySubDayInterval)
        {
            if (validDaysOfWeek.Length == 0)
                return null;

            target = target.Add(frecuencySubDayInterval);
            do
            {
                target = target.AddDays(1).AddDays(daysToIgnore);
            } while (!validDaysOfWeek.Contains(target.DayOfWeek) || target <= DateTimeOffset.Now);

            return target;
        }

        /// <summary>
        /// Counts finished, non-deactivated tasks and reads the allowed weekdays from
        /// FrecuencyInterval. If the base date's weekday is allowed and the base plus the skip plus
        /// the sub-day interval is still in the future, that time is used. Otherwise
        /// GetNextDayOfWeek searches onward from the base date.
        /// </summary>
        private DateTimeOffset? CalculateNextWeeklyExecutionDate(DateTimeOffset baseExecutionDate, TimeTable timetable)
        {
            var validTasks = timetable.Tasks.Count(t => t.Done.HasValue && !t.DeactivatedDate.HasValue);
            var validDaysOfWeek = EnumSerializer.Deserialize<DayOfWeek>(timetable.FrecuencyInterval).ToList();

            // When the finished-task count is a multiple of the number of allowed weekdays, no
            // week is skipped; otherwise 7 times the recurrence factor is skipped. For example,
            // with Monday and Thursday allowed, factor 2 and 3 finished tasks, 3 % 2 = 1 gives 14
            // days to skip.
            var daysToIgnore = validTasks % validDaysOfWeek.Count == 0
                                   ? 0
                                   : (7 * timetable.FrequencyRecurrenceFactor);

            // Si el día de la tarea es un día válido
            if (validDaysOfWeek.Contains(baseExecutionDate.DayOfWeek))
                if (baseExecutionDate.AddDays(daysToIgnore).Add(timetable.FrecuencySubDayInterval) > DateTimeOffset.Now)

                    // Programa la misma tarea
                    return baseExecutionDate.AddDays(daysToIgnore).Add(timetable.FrecuencySubDayInterval);

            // Programa la siguiente
            return GetNextDayOfWeek(baseExecutionDate, validDaysOfWeek.ToArray(), daysToIgnore, timetable.FrecuencySubDayInterval);
        }

        /// <summary>
        /// Starts at midnight of the base date plus the sub-day interval and adds FrecuencyInterval
        /// minutes until it reaches the current second; a value equal to that second is kept. With
        /// 15-minute steps from 00:05 and a current time of 00:20:30, it walks 00:05, 00:20, 00:35
        /// and returns 00:35. FrecuencyInterval must parse as an integer, or int.Parse throws.
        /// </summary>
        private DateTimeOffset? CalculateNextMinuteExecution(DateTimeOffset baseExecutionDate, TimeTable timetable)
        {
            var nextDate = new DateTimeOffset(baseExecutionDate.Date, baseExecutionDate.Offset);
            nextDate = nextDate.Add(timetable.FrecuencySubDayInterval);

            // Shifts UtcNow by the offset and rebuilds it with that offset, so nowToTheSecond is
            // the current instant in the base date's offset with milliseconds dropped.
            var now = DateTimeOffset.UtcNow.Add(baseExecutionDate.Offset);
            var nowToTheSecond = new DateTimeOffset(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, baseExecutionDate.Offset);

            while (nextDate < nowToTheSecond)
                nextDate = nextDate.AddMinutes(int.Parse(timetable.FrecuencyInterval));

            return nextDate;
        }
        /// <summary>
        /// Same walk as the minute case, but in steps of FrecuencyInterval days and compared with
        /// the untruncated DateTimeOffset.Now. From day 1 at 08:00 with steps of 2 and a current
        /// time of day 3 at 09:00, it walks day 1, then day 3, and returns day 5 at 08:00.
        /// </summary>
        private DateTimeOffset? CalculateNextDailyExecutionDate(DateTimeOffset baseExecutionDate, TimeTable timetable)
        {
            var nextDate = new DateTimeOffset(baseExecutionDate.Date, baseExecutionDate.Offset);
            nextDate = nextDate.Add(timetable.FrecuencySubDayInterval);

            while (nextDate < DateTimeOffset.Now)
                nextDate = nextDate.AddDays(int.Parse(timetable.FrecuencyInterval));

            return nextDate;
        }

        /// <summary>
        /// Returns null once any task of the timetable has an "Ended" event, and it ignores the
        /// base date. Otherwise it takes today's date, or ActiveStartDate if that is later, in
        /// ActiveStartDate's offset and adds the sub-day interval, so the result can lie in the
        /// past. ApplyNextExecution discards a OneTime result that is not later than now.
        /// </summary>
        private DateTimeOffset? CalculateOneTimeExecutionDate(TimeTable timetable)
        {
            // Si la tarea nunca fue ejecutada, programa la ejecucion hoy
            if (!timetable.Tasks.Any(t => t.TaskEvents.Any(l => l.EventCode.Equals("Ended"))))
            {
                var executionDay = DateTimeOffset.Now;
                if (executionDay < timetable.ActiveStartDate)
                    executionDay = timetable.ActiveStartDate;

                var oneTimeExecutionDay = new DateTimeOffset(executionDay.Date, timetable.ActiveStartDate.Offset);
                return oneTimeExecutionDay.Add(timetable.FrecuencySubDayInterval);
            }

            return null;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Creates the job and its first tasks, then persists both in one ApplyChanges call;
        /// validation errors are thrown before anything is saved.
        /// </summary>
        public Job AddJob(IJob jobInfo)
        {
            Job job = NewJob(jobInfo);

            context.ApplyChanges(false);

            return job;
        }

        public Job GetJob(int jobId)
        {
            return JobView.Get(jobId);
        }

        /// <summary>
        /// A task is executable when it is not deactivated, canceled, done or started. Its
        /// ExecuteOn must be absent or already past, its timetable's active window must contain now
        /// (a missing end date counts as open), and its job's validity window must contain now. One
        /// captured instant is used for every comparison.
        /// </summary>
        public ICollection<Task> GetExecutableTasks()
        {
            var now = DateTimeOffset.Now;

            var tasks = TaskView.Query(t => t.DeactivatedDate == null &&
                                            t.CanceledDate == null &&
                                            t.Done == null &&
                                            t.ExecutionStarted == null &&
                                            (t.ExecuteOn == null || t.ExecuteOn < now) &&
                                            t.TimeTable.ActiveStartDate <= now &&
                                                (t.TimeTable.ActiveEndDate ?? now) >= now &&
                                            t.TimeTable.Job.ValidSince <= now &&
                                            t.TimeTable.Job.ValidTo >= now
            );

            if (tasks == null)
                return null;

            return tasks.ToList();
        }

        /// <summary>
        /// Returns started tasks that are not done, deactivated or canceled, whose ExecuteOn has
        /// passed and whose job's ValidTo is still ahead of now.
        /// </summary>
        public ICollection<Task> GetValidTasksStartedNotFinished()
        {
            var now = DateTimeOffset.Now;
            return TaskView.Query(t => t.ExecuteOn < now &&
                                       t.ExecutionStarted != null &&
                                       t.Done == null &&
                                       t.DeactivatedDate == null &&
                                       t.CanceledDate == null &&
                                       now < t.Job.ValidTo).ToList();
        }

        /// <summary>
        /// Same filter with the opposite ValidTo test, so, checked against one instant, the two
        /// queries split such tasks without overlap.
        /// </summary>
        public ICollection<Task> GetInvalidTasksStartedNotFinished()
        {
            var now = DateTimeOffset.Now;
            return TaskView.Query(t => t.ExecuteOn < now &&
                                       t.ExecutionStarted != null &&
                                       t.Done == null &&
                                       t.DeactivatedDate == null &&
                                       t.CanceledDate == null &&
                                       now >= t.Job.ValidTo).ToList();
        }

        /// <summary>
        /// Applies the same filter as GetExecutableTasks but returns only the task with the
        /// earliest ExecuteOn, or null when none match.
        /// </summary>
        public Task GetNextExecutableTasks()
        {
            var now = DateTimeOffset.Now;

            var tasks = TaskView.Query(t => t.DeactivatedDate == null &&
                                            t.CanceledDate == null &&
                                            t.Done == null &&
                                            t.ExecutionStarted == null &&
                                            (t.ExecuteOn == null || t.ExecuteOn < now) &&
                                            t.TimeTable.ActiveStartDate <= now &&
                                                (t.TimeTable.ActiveEndDate ?? now) >= now &&
                                            t.TimeTable.Job.ValidSince <= now &&
                                            t.TimeTable.Job.ValidTo >= now);

            if (tasks == null)
                return null;

            return tasks.OrderBy(t => t.ExecuteOn).FirstOrDefault();
        }

        /// <summary>
        /// Reads only Id and TimeTableId from taskInfo; the stored task is reloaded, and the result
        /// is null when ApplyNextExecution finds no follow-up to create.
        /// </summary>
        public Task SetNextExecution(ITask taskInfo, bool serviceCrashed = false)
        {
            if (taskInfo.TimeTableId == 0)
                throw new BusinessRulesException("Task Timetable reference cant be null.");

            Task task = TaskView.Get(taskInfo.Id);

            return ApplyNextExecution(task, serviceCrashed);
        }

        /// <summary>
        /// Like SetNextExecution, but the follow-up is placed at the caller's time without the
        /// enabled, window or pending-task checks.
        /// </summary>
        public Task SetForceNextExecution(ITask taskInfo, DateTimeOffset nextExecution, bool serviceCrashed = false)
        {
            if (taskInfo.TimeTableId == 0)
                throw new BusinessRulesException("Task Timetable reference cant be null.");

            Task task = TaskView.Get(taskInfo.Id);

            return ForceNextExecution(task, nextExecution, serviceCrashed);
        }

        /// <summary>
        /// Rejects an Id of 0, copies the DTO onto the stored task through the adapter, marks it
        /// modified and saves.
        /// </summary>
        public Task UpdateTask(ITask taskInfo)
        {
            if (taskInfo.Id == 0)
                throw new BusinessRulesException("Task cant be null.");

            Task task = TaskView.Get(taskInfo.Id);

            ScheduleContextAdapter.MapToDomainEntity(taskInfo, task);

            TaskView.Modify(task);
            context.ApplyChanges(false);

            return task;
        }

        /// <summary>
        /// Logs a "StepEnded" event for the step on the task without changing the task's own
        /// fields.
        /// </summary>
        public Task StepExecuted(int stepId, int taskId)
        {
            var step = StepView.Get(stepId);
            var task = TaskView.Get(taskId);

            if (step == null || task == null)
                throw new BusinessRulesException("Step task was not found.");

            NewTaskEvent(task, step, "StepEnded");

            TaskView.Modify(task);
            context.ApplyChanges(false);

            return task;
        }

        /// <summary>
        /// Sets the task to done and not failed, then logs "Ended", so the event snapshot shows the
        /// final state. CalculateOneTimeExecutionDate looks for this event code.
        /// </summary>
        public Task TaskExecuted(int taskId)
        {
            var task = TaskView.Get(taskId);

            if (task == null)
                throw new BusinessRulesException("Task was not found.");

            task.Failed = false;
            task.Done = DateTimeOffset.Now;

            NewTaskEvent(task, null, "Ended");

            TaskView.Modify(task);
            context.ApplyChanges(false);

            return task;
        }

        /// <summary>
        /// A null or non-positive stepId logs the event without a step.
        /// </summary>
        public void AddTaskEvent(int taskId, int? stepId, string eventTypeCode, string data = null)
        {
            var task = TaskView.Get(taskId);

            Step step = null;

            if (stepId.HasValue && stepId.Value > 0)
                step = StepView.Get(stepId.Value);

            NewTaskEvent(task, step, eventTypeCode, data);

            context.ApplyChanges(false);
        }

        /// <summary>
        /// Overload for interface-typed arguments: it reloads the task by Id, maps the step to a
        /// new Step entity, logs the event and saves at once.
        /// </summary>
        public TaskEvent NewTaskEvent(ITask task, IStep step, string eventTypeCode, string data = null)
        {
            var nTask = TaskView.Get(task.Id);

            var nStep = ScheduleContextAdapter.MapToNewDomainEntity(step);

            var tEvent = NewTaskEvent(nTask, nStep, eventTypeCode, data);

            context.ApplyChanges(false);

            return tEvent;
        }

        /// <summary>
        /// Copies the job's and task's current fields, and the step's command and parameters, into
        /// a new event, so the event keeps those values after the task or job changes. It only adds
        /// the event to task.TaskEvents and leaves saving to the caller. Operator is the current
        /// AppDomain's friendly name.
        /// </summary>
        private TaskEvent NewTaskEvent(Task task, Step step, string eventTypeCode, string data = null)
        {
            TaskEvent tEvent = new TaskEvent
            {
                JobId = task.Job.Id,

                EventCode = eventTypeCode,
                EventDate = DateTimeOffset.Now,

                Job_DeactivatedDate = task.Job.DeactivatedDate,
                Job_DeactivateNote = task.Job.DeactivateNote,
                Job_Name = task.Job.Name,
                Job_ValidSince = task.Job.ValidSince,
                Job_ValidTo = task.Job.ValidTo,

                Operator = AppDomain.CurrentDomain.FriendlyName,
                TaskId = task.Id,

                Task_CanceledDate = task.CanceledDate,
                Task_CanceledNote = task.CanceledNote,
                Task_DeactivatedDate = task.DeactivatedDate,
                Task_DeactivatedNote = task.DeactivateNote,
                Task_Done = task.Done,
                Task_ExecuteOn = task.ExecuteOn,
                Task_ExecutionStarted = task.ExecutionStarted,
                Task_Failed = task.Failed,

                EventData = data,

                StepId = step?.Id,
                Step_Command = step?.Command,
                Step_Params = step?.Params
            };

            task.TaskEvents.Add(tEvent);

            return tEvent;
        }

        /// <summary>
        /// Setting ExecutionStarted removes the task from GetExecutableTasks and puts it in the
        /// started-not-finished queries; then "InExecution" is logged.
        /// </summary>
        public Task TaskStarted(int taskId)
        {
            var task = TaskView.Get(taskId);

            if (task == null)
                throw new BusinessRulesException("Task was not found");

            task.ExecutionStarted = DateTimeOffset.Now;

            NewTaskEvent(task, null, "InExecution");

            TaskView.Modify(task);
            context.ApplyChanges(false);

            return task;
        }

        /// <summary>
        /// Ends the whole task as failed: sets Done and Failed, then logs "StepEnded" for the step
        /// and "Ended" for the task, both carrying data.
        /// </summary>
        public Task StepFailed(int stepId, int taskId, string data)
        {
            var step = StepView.Get(stepId);
            var task = TaskView.Get(taskId);

            if (step == null || task == null)
                throw new BusinessRulesException("Step task was not found.");

            task.Done = DateTimeOffset.Now;
            task.Failed = true;

            NewTaskEvent(task, step, "StepEnded", data);
            NewTaskEvent(task, null, "Ended", data);

            TaskView.Modify(task);
            context.ApplyChanges(false);

            return task;
        }

        /// <summary>
        /// Returns null and creates nothing in these cases: the timetable is disabled or past its
        /// ActiveEndDate, the job is past ValidTo, no next time can be computed, the next time
        /// reaches ActiveEndDate or ValidTo, or a OneTime time is not later than now. These bounds
        /// use &gt;=, while SetExecutionsForJob uses &gt; and &lt;=.
        /// </summary>
        private Task ApplyNextExecution(Task taskInfo, bool serviceCrashed = false)
        {
            if (taskInfo.TimeTableId == 0)
                throw new BusinessRulesException("Task Timetable reference cant be null");

            var timetable = TimeTableView.Get(taskInfo.TimeTableId);

            if (timetable == null)
                throw new BusinessRulesException("Task Timetable reference cannot be found");

            // The same instant as UtcNow, only expressed in the timetable's start offset;
            // DateTimeOffset comparisons use the instant, so the offset does not change the
            // checks.
            var now = DateTimeOffset.UtcNow.ToOffset(timetable.ActiveStartDate.Offset);

            if (!timetable.Enabled || (timetable.ActiveEndDate ?? now) < now || timetable.Job.ValidTo <= now)
                return null;

            // Throws if the timetable still has a pending task, so the task being rerun must
            // already be done, deactivated or canceled.
            var nextExecutionDate = GetNextExecution(timetable);

            if (!nextExecutionDate.HasValue)
                return null;

            if ((timetable.ActiveEndDate != null && nextExecutionDate >= timetable.ActiveEndDate) ||
                nextExecutionDate >= timetable.Job.ValidTo)
                return null;

            if (timetable.FrecuencyType == "OneTime" && nextExecutionDate <= now)
                return null;

            string rerunComment = (serviceCrashed ? $"Creada a partir de Rerun: {taskInfo.Id}" : null);

            Task nTask = NewTask(timetable, nextExecutionDate.Value, rerunComment);

            // Saves the new task before building taskData, so the nTask.Id it quotes comes from
            // the saved entity.
            context.ApplyChanges(false);

            var taskData = (serviceCrashed ? $"nueva tarea generada: {nTask.Id}" : null);

            // The "Rerun" event goes on the original task, and its data names the new task only
            // when serviceCrashed is set.
            NewTaskEvent(taskInfo, null, "Rerun", taskData);

            context.ApplyChanges(false);

            return nTask;
        }

        /// <summary>
        /// Same flow as ApplyNextExecution, but it uses the given time and skips the enabled,
        /// window, pending-task and frequency checks.
        /// </summary>
        private Task ForceNextExecution(Task taskInfo, DateTimeOffset nextExecution, bool serviceCrashed = false)
        {
            if (taskInfo.TimeTableId == 0)
                throw new BusinessRulesException("Task Timetable reference cant be null");

            var timetable = TimeTableView.Get(taskInfo.TimeTableId);

            if (timetable == null)
                throw new BusinessRulesException("Task Timetable reference cannot be found");

            string rerunComment = (serviceCrashed ? $"Creada a partir de Rerun: {taskInfo.Id}" : null);

            Task nTask = NewTask(timetable, nextExecution, rerunComment);

            context.ApplyChanges(false);

            var taskData = (serviceCrashed ? $"nueva tarea generada: {nTask.Id}" : null);

            NewTaskEvent(taskInfo, null, "Rerun", taskData);

            context.ApplyChanges(false);

            return nTask;
        }

        /// <summary>
        /// Computes a time from any start without GetNextExecution's pending-task check or midnight
        /// rounding, and creates nothing.
        /// </summary>
        public DateTimeOffset? EstimateNextExecution(DateTimeOffset fromDate, TimeTable prog)
        {
            return CalculateNextExecutionDate(fromDate, prog);
        }

        /// <summary>
        /// Throws if the job is missing or already deactivated. It stamps the job, disables every
        /// timetable and deactivates every task not yet done, including started or canceled ones.
        /// </summary>
        public Job DisableJob(int jobId)
        {
            Job job = JobView.Get(jobId);

            if (job == null)
                throw new BusinessRulesException("Job was not found");

            if (job.DeactivatedDate.HasValue)
                throw new BusinessRulesException("Job is already deactivated");

            job.DeactivatedDate = DateTimeOffset.Now;
            job.DeactivateNote = "Job was deactivated";

            foreach (var timetable in job.TimeTables)
            {
                timetable.Enabled = false;
                foreach (var task in timetable.Tasks.Where(t => !t.Done.HasValue))
                {
                    task.DeactivatedDate = DateTimeOffset.Now;
                    task.DeactivateNote = "Job was deactivated";
                }
            }

            JobView.Modify(job);
            context.ApplyChanges(false);

            return job;
        }

        /// <summary>
        /// Stamps DeactivatedDate and the note, then saves without calling Modify or logging an
        /// event; CancelateTask follows the same pattern for cancellation.
        /// </summary>
        public Task DeactivateTask(int taskId, string note)
        {
            var task = TaskView.Get(taskId);

            task.DeactivatedDate = DateTimeOffset.Now;
            task.DeactivateNote = note;

            context.ApplyChanges(false);

            return task;
        }

        public Task CancelateTask(int taskId, string note)
        {
            var task = TaskView.Get(taskId);

            task.CanceledDate = DateTimeOffset.Now;
            task.CanceledNote = note;

            context.ApplyChanges(false);

            return task;
        }

        /// <summary>
        /// Only a deactivated job can be reactivated. DTO fields are copied onto it, the
        /// deactivation is cleared, DTO timetables with Id 0 are added as new, and tasks are then
        /// scheduled for every enabled timetable.
        /// </summary>
        public Job ReactivateJob(IJob jobDto)
        {
            var job = JobView.Get(jobDto.Id);

            if (job == null)
                throw new BusinessRulesException("Job was not found");

            if (!job.DeactivatedDate.HasValue)
                throw new BusinessRulesException("Job is not deactivated");

            ScheduleContextAdapter.MapFromDto(job, jobDto);

            job.DeactivatedDate = null;
            job.DeactivateNote = null;

            // Add new timetables
            foreach (var timetable in jobDto.TimeTables.Where(t => t.Id == 0).ToList())
                job.TimeTables.Add(ScheduleContextAdapter.MapToNewDomainEntity(timetable));

            // Runs after the new timetables are attached so they get first tasks too; it throws if
            // any enabled timetable still has a pending task.
            SetExecutionsForJob(job);

            JobView.Modify(job);
            context.ApplyChanges(false);

            return job;
        }

        public Step GetStep(int stepId)
        {
            return StepView.Get(stepId);
        }
        #endregion


    }
}
