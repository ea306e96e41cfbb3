/*
 * Checks how EstimateNextExecution picks a timetable's next run from a reference time, for each
 * frequency type. Each timetable starts on a fixed Monday at midnight UTC and has an 8h30 sub-day
 * interval, so every expected run falls at 08:30. The OneTime cases also show that a past start
 * depends on today's clock, and that an ended earlier task ends the schedule.
 */
using System;
using VallaLio.Business.Schedule.Domain.ScheduleContext;
using Xunit;
using static VallaLio.Business.Schedule.Tests.Schedules;

namespace VallaLio.Business.Schedule.Tests
{
    public class EstimateNextExecutionTests
    {
        private static readonly DateTimeOffset Monday = new DateTimeOffset(2030, 1, 7, 0, 0, 0, TimeSpan.Zero);

        /// <summary>
        /// Builds a domain TimeTable rather than a DTO, because EstimateNextExecution is given the
        /// stored entity type.
        /// </summary>
        private static TimeTable TimeTable(string frecuencyType, DateTimeOffset activeStartDate, string frecuencyInterval = "1", int recurrenceFactor = 1)
        {
            return new TimeTable
            {
                FrecuencyType = frecuencyType,
                FrecuencyInterval = frecuencyInterval,
                FrequencyRecurrenceFactor = recurrenceFactor,
                FrecuencySubDayInterval = new TimeSpan(8, 30, 0),
                ActiveStartDate = activeStartDate
            };
        }

        /// <summary>
        /// Worked cases from the Monday start: Minutes and Daily give that Monday at 08:30. Weekly
        /// "Wednesday,Friday" gives the Wednesday two days later. Monthly with factor 2 gives the
        /// same day two months on. Unknown and AutoStart give null.
        /// </summary>
        [Theory]
        [InlineData("Minutes", "15", 1, "2030-01-07T08:30:00+00:00")]
        [InlineData("Daily", "1", 1, "2030-01-07T08:30:00+00:00")]
        [InlineData("Weekly", "Wednesday,Friday", 1, "2030-01-09T08:30:00+00:00")]
        [InlineData("Monthly", null, 2, "2030-03-07T08:30:00+00:00")]
        [InlineData("Unknown", null, 1, null)]
        [InlineData("AutoStart", null, 1, null)]
        public void EstimateNextExecution_FollowsTheFrecuencyType(string frecuencyType, string frecuencyInterval, int recurrenceFactor, string expected)
        {
            var next = NewService().EstimateNextExecution(Monday, TimeTable(frecuencyType, Monday, frecuencyInterval, recurrenceFactor));

            Assert.Equal(expected == null ? null : DateTimeOffset.Parse(expected), next);
        }

        [Fact]
        public void EstimateNextExecution_OfOneTime_IsTodayOrTheStartDay_AndNullOnceATaskEnded()
        {
            var service = NewService();
            var started = TimeTable("OneTime", Yesterday);
            var ended = TimeTable("OneTime", Yesterday);
            var task = new Task();
            task.TaskEvents.Add(new TaskEvent { EventCode = "Ended" });
            ended.Tasks.Add(task);

            // A start at 10:00 still gives 08:30 that same day, so only the start's day counts,
            // not its hour.
            Assert.Equal(Monday.AddHours(8.5), service.EstimateNextExecution(Monday, TimeTable("OneTime", Monday.AddHours(10))));
            // With a start in the past, the run is today's date in the start's offset at 08:30,
            // not the reference Monday.
            Assert.Equal(new DateTimeOffset(DateTimeOffset.Now.Date, Yesterday.Offset).AddHours(8.5), service.EstimateNextExecution(Monday, started));
            // A task holding an Ended event makes a OneTime timetable yield null.
            Assert.Null(service.EstimateNextExecution(Monday, ended));
        }
    }
}
