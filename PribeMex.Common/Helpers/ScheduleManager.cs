using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LiteDB;
using Microsoft.Win32;
using PribeMex.Common.Extensions;
using PribeMex.Common.Models;

namespace PribeMex.Common.Helpers
{
    /// <summary>
    /// The scheduled tasks, kept in Scheduler.db in a folder that every program and user on the
    /// machine shares. The file is opened for each call only, so several programs can use it.
    /// </summary>
    public class ScheduleManager
    {
        public static readonly string DbPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PribeMex", "Scheduler.db");

        private const string DbFilter = "Scheduler database|*.db";

        public List<ScheduledTaskModel> GetAllTasks()
        {
            return Use(tasks => tasks.FindAll().ToList());
        }

        public ScheduledTaskModel GetTask(Guid id)
        {
            return Use(tasks => tasks.FindById(id));
        }

        public void AddOrUpdateTask(ScheduledTaskModel task)
        {
            Use(tasks => tasks.Upsert(task));
        }

        /// <summary>
        /// The tasks scheduled on the given day whose time of day lies from before ago to after
        /// ahead of now, within today: a window that would reach back before midnight starts at
        /// midnight. Those that already ran today only when includeRunToday.
        /// </summary>
        public List<ScheduledTaskModel> GetAllTasksForNow(TimeSpan before, TimeSpan after, DayOfWeek day, bool includeRunToday)
        {
            var now = DateTime.Now;
            var start = now.Subtract(before) < now.Date ? TimeSpan.Zero : now.Subtract(before).TimeOfDay;
            return GetAllTasks().Where(x => x.IsScheduledOnThisDay(day)
                                            && x.IsTaskWithinCurrentTimeSpan(start, now.Add(after).TimeOfDay)
                                            && (includeRunToday || !x.HasTaskRunToday())).ToList();
        }

        /// <summary>
        /// Copies Scheduler.db to a file the user picks; false when none is picked.
        /// </summary>
        public bool ExportDb()
        {
            var dialog = new SaveFileDialog { FileName = Path.GetFileName(DbPath), Filter = DbFilter };
            return dialog.ShowDialog() == true && Copy(DbPath, dialog.FileName);
        }

        /// <summary>
        /// Replaces Scheduler.db with a file the user picks; false when none is picked.
        /// </summary>
        public bool ImportDb()
        {
            var dialog = new OpenFileDialog { Filter = DbFilter };
            return dialog.ShowDialog() == true && Copy(dialog.FileName, DbPath);
        }

        /// <summary>
        /// LiteDB keeps the latest writes in Scheduler-log.db until a checkpoint writes them into
        /// Scheduler.db and deletes the log: done first, an exported copy holds every saved task,
        /// and an imported file is not overlaid with the old log.
        /// </summary>
        private static bool Copy(string from, string to)
        {
            try
            {
                Open(db => { db.Checkpoint(); return true; });
                File.Copy(from, to, true);
                return true;
            }
            catch (Exception e)
            {
                EventErrorLogger.LogError(e);
                return false;
            }
        }

        private static T Use<T>(Func<ILiteCollection<ScheduledTaskModel>, T> action)
        {
            return Open(db => action(db.GetCollection<ScheduledTaskModel>("tasks")));
        }

        private static T Open<T>(Func<LiteDatabase, T> action)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(DbPath));
            using (var db = new LiteDatabase(new ConnectionString { Filename = DbPath, Connection = ConnectionType.Shared }))
            {
                return action(db);
            }
        }
    }
}
