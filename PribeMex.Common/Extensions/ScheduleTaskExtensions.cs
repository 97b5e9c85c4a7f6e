using System;
using System.Linq;
using PribeMex.Common.Models;

namespace PribeMex.Common.Extensions
{
    public static class ScheduleTaskExtensions
    {
        // If task ran within window (tolerance), then consider it already ran
        private static readonly TimeSpan _alreadyRanTolerance = TimeSpan.FromMinutes(2);

        /// <summary>
        /// Maps each weekday to its flag. A value outside the seven named days throws rather than
        /// returning false.
        /// </summary>
        public static bool IsScheduledOnThisDay(this ScheduledTaskModel task, DayOfWeek dayOfWeek)
        {
            switch (dayOfWeek)
            {
                case DayOfWeek.Monday:
                    return task.ScheduledMonday;
                case DayOfWeek.Tuesday:
                    return task.ScheduledTuesday;
                case DayOfWeek.Wednesday:
                    return task.ScheduledWednesday;
                case DayOfWeek.Thursday:
                    return task.ScheduledThursday;
                case DayOfWeek.Friday:
                    return task.ScheduledFriday;
                case DayOfWeek.Saturday:
                    return task.ScheduledSaturday;
                case DayOfWeek.Sunday:
                    return task.ScheduledSunday;
                default:
                    throw new ArgumentOutOfRangeException(nameof(dayOfWeek), dayOfWeek, null);
            }
        }

        /// <summary>
        /// True only when all seven day flags are off, so such a task never appears in
        /// GetFutureSessions.
        /// </summary>
        public static bool IsNotScheduled(this ScheduledTaskModel task)
        {
            return !task.ScheduledMonday &&
                   !task.ScheduledTuesday &&
                   !task.ScheduledWednesday &&
                   !task.ScheduledThursday &&
                   !task.ScheduledFriday &&
                   !task.ScheduledSaturday &&
                   !task.ScheduledSunday;
        }

        public static bool IsTaskWithinCurrentTimeSpan(this ScheduledTaskModel task, 
            TimeSpan start, TimeSpan end)
        {
            // Both bounds are inclusive. When start is not below end, the window wraps past
            // midnight, e.g. 22:00 to 02:00 matches 23:30 and 01:00. Equal bounds match every time
            // of day.
            if (start < end)
            {
                return start <= task.TimeOfDay && task.TimeOfDay <= end;
            }
            else
            {
                return !(end < task.TimeOfDay)
                   || !(task.TimeOfDay < start);
            }
            
        }

        /// <summary>
        /// Unscheduled runs are ignored. Only the newest finished scheduled run counts, and only if
        /// it finished today.
        /// </summary>
        public static bool HasTaskRunToday(this ScheduledTaskModel task)
        {
            // Has task already been scheduled for later today?
            if (task.IsNewSchedule)
            {
                // A new schedule is treated as not yet run, whatever its history holds.
                return false;
            }

            // Get LATEST task history that has NOT been an unscheduled one ...
            var latestTaskHistory = task.History?.Where(x => x.ExportFinished.HasValue && !x.UnScheduledRun)
                .OrderByDescending(x => x.ExportFinished).FirstOrDefault();

            // Covers a null history, an empty history, and one with only unscheduled or unfinished
            // runs.
            if (!(latestTaskHistory?.ExportFinished).HasValue)
            {
                return false;
            }

            // Is scheduled task at current time (within tolerance)?
            // If yes, then this task has already ran, and the next task run is not today.
            var isScheduledTaskAtDayAndTime = (latestTaskHistory.ScheduledDateTime.TimeOfDay - task.TimeOfDay).Duration() <= _alreadyRanTolerance;
            // Only the time of day is compared, within two minutes. With the task at 09:00, a run
            // scheduled at 09:02 counts and one at 09:03 does not. This stops a run from an older
            // time setting from blocking today's run.
            if (!isScheduledTaskAtDayAndTime)
            {
                return false;
            }

            // Latest History Entry already run today? If yes, then this task has already ran,
            // and the next task run is not today.
            var isFinishedToday = latestTaskHistory.ExportFinished.Value.Date.Equals(DateTime.Now.Date);

            return isFinishedToday;
        }

        /// <summary>
        /// The task's time of day, cut to the minute, on the day daysAhead days from today. With the
        /// task at 14:37 and daysAhead 2, that is 14:37:00 two days later.
        /// </summary>
        public static DateTime GetScheduledDateTime(this ScheduledTaskModel task, int daysAhead = 0)
        {
            var scheduledFirstTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day,
                task.TimeOfDay.Hours, task.TimeOfDay.Minutes, 0);
            scheduledFirstTime = scheduledFirstTime.AddDays(daysAhead);

            return scheduledFirstTime;
        }

        /// <summary>
        /// Checks daysAhead + 1 daily slots at the task's time, from today. It keeps those from now
        /// up to, but not including, now + daysAhead on a scheduled weekday. A negative daysAhead
        /// returns an empty list.
        /// </summary>
        public static System.Collections.Generic.List<ScheduledTaskHistoryModel> GetFutureSessions(this ScheduledTaskModel task, int daysAhead)
        {
            var futureSessions = new System.Collections.Generic.List<ScheduledTaskHistoryModel>();

            // Today's slot, left out when it has passed.
            var scheduledDateTime = task.GetScheduledDateTime(0);
            var now = DateTime.Now;
            var then = DateTime.Now.AddDays(daysAhead);

            // Check each day until given number of days ahead
            for (int i = 0; i <= daysAhead; i++)
            {
                if (now <= scheduledDateTime
                    && scheduledDateTime < then
                    && task.IsScheduledOnThisDay(scheduledDateTime.DayOfWeek))
                {
                    // Add to list
                    futureSessions.Add(new ScheduledTaskHistoryModel
                    {
                        TaskId = task.Id,
                        ScheduledDateTime = scheduledDateTime
                    });
                }

                // Go To next day
                scheduledDateTime = scheduledDateTime.AddDays(1);
            }

            return futureSessions;
        }
    }
}
