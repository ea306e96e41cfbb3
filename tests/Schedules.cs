using System;
using System.Collections.Generic;
using System.Linq;
using VallaLio.Business.Schedule.Domain.ScheduleContext;
using VallaLio.Business.Schedule.Service.ScheduleContext;
using VallaLio.Seed.NLayer.Data;

namespace VallaLio.Business.Schedule.Tests
{
    /// <summary>
    /// A service on a new stand-in data context, and job DTOs as its callers build them.
    /// </summary>
    internal static class Schedules
    {
        /// <summary>
        /// Read once when the class loads, so all tests share the same moment one day back.
        /// </summary>
        public static readonly DateTimeOffset Yesterday = DateTimeOffset.Now.AddDays(-1);

        public static ScheduleService NewService()
        {
            return new ScheduleService(new DataContext(typeof(Job).Assembly));
        }

        /// <summary>
        /// FrecuencySubDayInterval stays zero, so the estimated times fall at midnight.
        /// </summary>
        public static TimeTableDto TimeTable(string frecuencyType, DateTimeOffset activeStartDate, int recurrenceFactor = 1)
        {
            return new TimeTableDto
            {
                Name = frecuencyType,
                Enabled = true,
                FrecuencyType = frecuencyType,
                FrecuencyInterval = "1",
                FrequencyRecurrenceFactor = recurrenceFactor,
                ActiveStartDate = activeStartDate
            };
        }

        /// <summary>
        /// A job valid from a year ago to a year ahead, with one step "backup" that has one param.
        /// </summary>
        public static JobDto Job(params ITimeTable[] timeTables)
        {
            return new JobDto
            {
                Name = "Backup",
                ValidSince = DateTimeOffset.Now.AddYears(-1),
                ValidTo = DateTimeOffset.Now.AddYears(1),
                Steps = new List<IStep>
                {
                    new StepDto
                    {
                        // The single step, so Steps.Single() in the tests finds it.
                        Order = 1,
                        StepType = "Command",
                        Command = "backup",
                        Params = new List<IAttributeValue> { new AttributeValueDto { Code = "target", Value = "/var/backup" } }
                    }
                },
                TimeTables = timeTables.ToList()
            };
        }
    }
}
