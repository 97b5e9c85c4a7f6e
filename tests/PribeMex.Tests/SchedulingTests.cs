/*
 * Tests scheduled export tasks: saving through ScheduleManager, the due-now query, a
 * ProcessingManager run, the time rules of ScheduledTaskModel, and the SchedulerViewModel's
 * 12-hour clock and add flow. Every task is made by NewTask or a view model, and its id goes into
 * _ids before anything is saved. Dispose then deletes those ids from the tasks collection whether
 * the test passed or failed. Tasks that were only built in memory are in the list too. Deleting
 * them finds nothing, which does no harm.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using LiteDB;
using PribeMex.Cli;
using PribeMex.Common.Extensions;
using PribeMex.Common.Helpers;
using PribeMex.Common.Models;
using PribeMex.Common.UI.ViewModel;
using Xunit;

namespace PribeMex.Tests
{
    /// <summary>
    /// Scheduler.db is one file shared by every program and user of the machine, and ScheduleManager
    /// cannot be pointed elsewhere: these tests add only tasks of their own (new ids, negative
    /// source file ids) and delete them again.
    /// </summary>
    public class SchedulingTests : IDisposable
    {
        /// <summary>
        /// One generator for the class, so ids drawn in quick succession come from a single
        /// sequence rather than from time-seeded copies.
        /// </summary>
        private static readonly Random Random = new Random();
        private readonly ScheduleManager _manager = new ScheduleManager();
        private readonly List<Guid> _ids = new List<Guid>();

        public void Dispose()
        {
            // No Scheduler.db yet: this test saved nothing.
            if (!File.Exists(ScheduleManager.DbPath)) return;
            // A shared connection lets other processes on the machine open Scheduler.db while this
            // one does.
            using (var db = new LiteDatabase(new ConnectionString { Filename = ScheduleManager.DbPath, Connection = ConnectionType.Shared }))
            {
                // LiteDB's Delete returns false for an id it does not hold, so in-memory-only
                // tasks pass through harmlessly.
                _ids.ForEach(id => db.GetCollection<ScheduledTaskModel>("tasks").Delete(id));
            }
        }

        /// <summary>
        /// A Revit task of a version not installed here, so its run fails to start.
        /// </summary>
        private ScheduledTaskModel NewTask(TimeSpan timeOfDay, params DayOfWeek[] days)
        {
            // Random.Next(1, int.MaxValue) excludes its upper bound, so the id lies between -1 and
            // -(int.MaxValue - 1) and is never zero.
            var task = new ScheduledTaskModel { SourceFileId = -Random.Next(1, int.MaxValue), SourceFileName = "test.rvt", FilePath = "test.rvt", RevitVersion = "0000", TimeOfDay = timeOfDay };
            foreach (var day in days)
            {
                // Each day turns on the bool property named after it, e.g. DayOfWeek.Friday sets
                // ScheduledFriday.
                typeof(ScheduledTaskModel).GetProperty("Scheduled" + day).SetValue(task, true);
            }

            // The Id exists before the task is saved, so it is recorded here and Dispose can
            // remove it even if the test fails mid-way.
            _ids.Add(task.Id);
            return task;
        }

        /// <summary>
        /// All seven DayOfWeek values, Sunday through Saturday.
        /// </summary>
        private static DayOfWeek[] EveryDay => (DayOfWeek[])Enum.GetValues(typeof(DayOfWeek));

        // The tasks due now, asked for as ProcessingManager asks.
        private List<Guid> Due() => _manager.GetAllTasksForNow(TimeSpan.FromHours(4), TimeSpan.Zero, DateTime.Now.DayOfWeek, false).Select(x => x.Id).ToList();

        [Fact]
        public void RunnerRecordsTheFailedRunOfADueTaskAndDoesNotPickItAgain()
        {
            // Due since five minutes ago: a run's record must not hang on the minute it starts.
            var now = DateTime.Now;
            var task = NewTask(new TimeSpan(now.AddMinutes(-5).Hour, now.AddMinutes(-5).Minute, 0), now.DayOfWeek);
            // A new schedule never counts as run today (see the test below), so this task is due.
            task.IsNewSchedule = true;
            _manager.AddOrUpdateTask(task);
            var due = Due();
            Assert.Contains(task.Id, due);
            // The runner starts every due task: it is started only when no user's task is due.
            if (due.Count > 1)
            {
                // Returning here passes the test with only the due check done.
                return;
            }

            var runner = new ProcessingManager();
            var thread = new Thread(runner.Run) { IsBackground = true };
            thread.Start();
            // Polls for up to about 30 seconds (300 × 100 ms), stopping as soon as the runner
            // reports an error. The ?. covers Errors not yet set.
            for (var i = 0; i < 300 && !(runner.Errors?.Count > 0); i++)
            {
                Thread.Sleep(100);
            }

            // The runner's thread is ended with Thread.Abort, which works on .NET Framework only.
            thread.Abort();

            var run = Assert.Single(_manager.GetTask(task.Id).History);
            Assert.Equal(ScheduledTaskResult.Failure, run.Result);
            // The run is stamped with today's date plus the task's time of day, not the moment the
            // runner started it.
            Assert.Equal(now.Date + task.TimeOfDay, run.ScheduledDateTime);
            Assert.StartsWith("Process failed to finish", run.ErrorMessage);
            // The recorded run now counts as run today, so the task leaves the due list.
            Assert.DoesNotContain(task.Id, Due());
        }

        [Fact]
        public void WindowAcrossMidnightHoldsBothSides()
        {
            // 22:00 to 02:00 wraps past midnight. 23:00 falls after the start and 01:00 before the
            // end, so both count; noon falls in neither part.
            bool In(int hour) => NewTask(TimeSpan.FromHours(hour)).IsTaskWithinCurrentTimeSpan(TimeSpan.FromHours(22), TimeSpan.FromHours(2));
            Assert.True(In(23));
            Assert.True(In(1));
            Assert.False(In(12));
        }

        [Fact]
        public void OnlyAScheduledRunAtTheTaskTimeCountsAsRunToday()
        {
            var task = NewTask(TimeSpan.FromHours(9));
            var run = new ScheduledTaskHistoryModel { ScheduledDateTime = DateTime.Today.AddHours(9), ExportFinished = DateTime.Now };
            task.History = new List<ScheduledTaskHistoryModel> { run };
            // A run counts only if it is scheduled at today's date plus the task's current time of
            // day.
            Assert.True(task.HasTaskRunToday());

            task.IsNewSchedule = true;
            Assert.False(task.HasTaskRunToday());
            task.IsNewSchedule = false;

            run.UnScheduledRun = true;
            Assert.False(task.HasTaskRunToday());
            run.UnScheduledRun = false;

            // The run was of the earlier 09:00 setting.
            task.TimeOfDay = TimeSpan.FromHours(10);
            Assert.False(task.HasTaskRunToday());
        }

        [Fact]
        public void FutureSessionsFallOnTheNextSevenDaysAtTheTaskTime()
        {
            var time = new TimeSpan(9, 15, 0);
            var start = DateTime.Now;
            // With every day set, sessions fall on seven distinct dates at 9:15. If it is now
            // 10:00, today's 9:15 is already past, and the dates run from tomorrow to a week
            // ahead. At 08:00 they run from today to six days ahead, since day seven's 9:15 would
            // be past start plus seven days.
            var sessions = NewTask(time, EveryDay).GetFutureSessions(7);
            Assert.Equal(7, sessions.Select(x => x.ScheduledDateTime.Date).Distinct().Count());
            Assert.All(sessions, x => Assert.Equal(time, x.ScheduledDateTime.TimeOfDay));
            Assert.All(sessions, x => Assert.InRange(x.ScheduledDateTime, start, start.AddDays(7)));
        }

        [Fact]
        public void SchedulerShowsTheTimeOnA12HourClockAndTheNextExport()
        {
            var vm = new SchedulerViewModel(true);
            var yesterday = DateTime.Today.AddDays(-1);
            // 00:05 on a 12-hour clock reads 12:05 AM. The day is yesterday's weekday, so the next
            // export is a week from yesterday.
            vm.SelectedTask = NewTask(new TimeSpan(0, 5, 0), yesterday.DayOfWeek);
            Assert.Equal(new[] { "12", "05", "AM" }, new[] { vm.SelectedTaskTimeHour, vm.SelectedTaskTimeMinute, vm.SelectedTaskTimePeriod });

            vm.SelectedTaskTimePeriod = "PM";
            // Setting the fields alone does not change the task; TimeChangedCommand applies them.
            // 12 PM maps to 12:05.
            vm.TimeChangedCommand.Execute(null);
            Assert.Equal(new TimeSpan(12, 5, 0), vm.SelectedTask.TimeOfDay);
            vm.SelectedTaskTimeHour = "03";
            // 03 PM adds 12 hours: 15:05.
            vm.TimeChangedCommand.Execute(null);
            Assert.Equal(new TimeSpan(15, 5, 0), vm.SelectedTask.TimeOfDay);
            // Yesterday plus seven days at 15:05 is the only upcoming slot on that weekday.
            Assert.Equal(yesterday.AddDays(7).AddHours(15).AddMinutes(5).ToString("d MMM, h:mm tt"), vm.NextExport);
        }

        [Fact]
        public void AddTaskKeepsOneTaskPerSourceFile()
        {
            // A negative random id keeps this source file clear of real users' tasks.
            var file = new Lib.Dto.SourceFileModel { Id = -Random.Next(1, int.MaxValue), Name = "test.ifc" };
            var schedule = new IfcScheduleModel { ProjectName = "Test", ModelLocalPathName = "test.ifc" };
            // Building the view model with a file and schedule creates and selects a task for it.
            // Its id is recorded for cleanup.
            var vm = new SchedulerViewModel(false, file, schedule);
            _ids.Add(vm.SelectedTask.Id);
            // Adding the same file again hands back the task already selected.
            Assert.Same(vm.SelectedTask, vm.AddTask(file, schedule));

            var again = new SchedulerViewModel(false, file, schedule);
            _ids.Add(again.SelectedTask.Id);
            // A second view model finds the stored task instead of making one, and the store keeps
            // one task for the file.
            Assert.Equal(vm.SelectedTask.Id, again.SelectedTask.Id);
            Assert.Single(_manager.GetAllTasks(), x => x.SourceFileId == file.Id);
        }
    }
}
