/*
 * Drives the schedule editor. It loads every stored task through ScheduleManager and keeps one
 * selected task, whose time of day is edited through 12-hour hour, minute and AM/PM pickers. It
 * also builds one combined list of past history nodes and upcoming sessions across all tasks. When
 * opened for a source file, it selects that file's task, creating and storing a default one from
 * the schedule model if none exists. Save, run and unschedule write the task through the manager
 * and then reload Tasks, which replaces every instance and reselects by source file or id.
 * Selecting a list row switches SelectedTask to that row's task, and each SelectedTask change
 * resyncs the pickers and NextExport.
 */
using Prisalix.UI.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using PribeMex.Common.Extensions;
using PribeMex.Common.Helpers;
using PribeMex.Common.Models;
using MessageBox = System.Windows.MessageBox;

namespace PribeMex.Common.UI.ViewModel
{
    public class SchedulerViewModel : ObservableObject
    {
        /// <summary>
        /// The source file the view was opened for; every reload reselects its task, so after a
        /// save, run or unschedule the selection returns to it.
        /// </summary>
        private readonly Lib.Dto.SourceFileModel _initSourceFile;
        private readonly ScheduleManager _manager;
        private readonly TaskRunner _taskRunner = new TaskRunner();
        private ScheduledTaskModel _selectedTask;
        private ScheduledTaskListViewModel _selectedHistory;
        /// <summary>
        /// Setting a task, or null, rewrites the three picker strings from its TimeOfDay (12:00 AM
        /// for null) and then recomputes NextExport from those pickers.
        /// </summary>
        public ScheduledTaskModel SelectedTask
        {
            get => _selectedTask;
            set
            {
                _selectedTask = value;
                SetTimeFrom24HourFormat(_selectedTask?.TimeOfDay ?? TimeSpan.Zero);
                NextExport = GetNextExport();
                RaisePropertyChangedEvent(nameof(SelectedTaskTimeHour));
                RaisePropertyChangedEvent(nameof(SelectedTaskTimeMinute));
                RaisePropertyChangedEvent(nameof(SelectedTaskTimePeriod));
                RaisePropertyChangedEvent(nameof(NextExport));
                RaisePropertyChangedEvent(nameof(Tasks));
                RaisePropertyChangedEvent(nameof(SelectedHistory));
            }
        }

        public ScheduledTaskListViewModel SelectedHistory
        {
            get => _selectedHistory;
            set
            {
                _selectedHistory = value;

                // A chosen history or future row selects the task it belongs to by TaskId;
                // clearing the row falls back to the current source file's task. Both use First,
                // so the matching task must be in Tasks or an InvalidOperationException is thrown.
                if (_selectedHistory != null)
                {
                    SelectedTask = Tasks.First(x => x.Id.Equals(SelectedHistory.HistoryNode.TaskId));
                }
                else if (CurrentSourceFile != null)
                {
                    SelectedTask = Tasks.First(x => x.SourceFileId.Equals(CurrentSourceFile.Id));
                }

                RaisePropertyChangedEvent(nameof(SelectedHistory));
                RaisePropertyChangedEvent(nameof(ExportTime));
                RaisePropertyChangedEvent(nameof(SelectedTask));
            }
        }

        /// <summary>
        /// Recomputed on every read from the selected row, which is why the SelectedHistory setter
        /// raises it instead of storing a value.
        /// </summary>
        public string ExportTime => GetExportTimeTaken();
        public List<ScheduledTaskListViewModel> CombinedHistory { get; set; }
        public List<ScheduledTaskModel> Tasks { get; set; }
        public Lib.Dto.SourceFileModel CurrentSourceFile { get; set; }

        public string[] TimePeriodOptions { get; } = { "AM", "PM" };
        /// <summary>
        /// Hours run 01 to 12 and minutes 00 to 55 in steps of five, as the same two-digit strings
        /// that the time conversions below produce and parse.
        /// </summary>
        public string[] TimeHourOptions { get; } = Enumerable.Range(1, 12).Select(x => x.ToString("00")).ToArray();

        public string[] TimeMinuteOptions { get; } = Enumerable.Range(0, 60).Where(x => x % 5 == 0).Select(x => x.ToString("00")).ToArray();
        public string SelectedTaskTimeHour { get; set; }
        public string SelectedTaskTimeMinute { get; set; }
        public string SelectedTaskTimePeriod { get; set; }
        public string NextExport { get; set; }

        public RelayCommand UpdateTaskCommand { get; }
        public RelayCommand TimeChangedCommand { get; }
        public RelayCommand UnscheduleCommand { get; }
        public RelayCommand ExportSchedulerDbCommand { get; }
        public RelayCommand ImportSchedulerDbCommand { get; }
        public RelayCommand RunTaskCommand { get; }

        /// <summary>
        /// Days ahead passed to GetFutureSessions when building the upcoming rows.
        /// </summary>
        private const int NumberOfFutureDaysShown = 7;

        public SchedulerViewModel(bool standalone, Lib.Dto.SourceFileModel initSourceFile = null, BaseScheduleModel baseScheduleModel = null)
        {
            _initSourceFile = initSourceFile;
            _manager = new ScheduleManager();
            // Standalone mode loads all tasks with nothing selected; otherwise the given file
            // becomes CurrentSourceFile and its task is selected or created.
            if (!standalone)
            {
                if (initSourceFile != null)
                {
                    CurrentSourceFile = initSourceFile;
                }

                LoadTasks(initSourceFile, baseScheduleModel);
            }
            else
            {
                LoadTasks();
            }

            UpdateTaskCommand = new RelayCommand(UpdateTask);
            TimeChangedCommand = new RelayCommand(TimeChanged);
            UnscheduleCommand = new RelayCommand(Unschedule);
            ExportSchedulerDbCommand = new RelayCommand(ExportSchedulerDb);
            ImportSchedulerDbCommand = new RelayCommand(ImportSchedulerDb);
            RunTaskCommand = new RelayCommand(RunTask);
        }

        private void LoadTasks(Lib.Dto.SourceFileModel initSourceFile = null, BaseScheduleModel baseScheduleModel = null)
        {
            // Each load replaces Tasks with new instances from the store, so the selection is
            // matched again by source file or by id rather than kept by reference.
            Tasks = _manager.GetAllTasks();

            if (initSourceFile != null)
            {
                // SingleOrDefault throws if more than one stored task has this source file id; no
                // match gives null, which can lead to creating a task below.
                SelectedTask = Tasks.SingleOrDefault(x => x.SourceFileId == initSourceFile.Id);
            }
            else if (SelectedTask != null)
            {
                SelectedTask = Tasks.FirstOrDefault(x => x.Id == SelectedTask.Id);
            }

            // A task is created only when a schedule model is supplied; with no match and no
            // model, the selection stays null.
            if (SelectedTask == null && baseScheduleModel != null)
            {
                SelectedTask = AddTask(initSourceFile, baseScheduleModel);
            }

            LoadTaskUpdate();
        }

        public ScheduledTaskModel AddTask(Lib.Dto.SourceFileModel initSourceFile, BaseScheduleModel baseScheduleModel)
        {
            // At most one task per source file: an existing task is returned unchanged and nothing
            // is stored.
            var task = Tasks.SingleOrDefault(x => x.SourceFileId == initSourceFile.Id);

            if (task != null)
            {
                return task;
            }

            var newTask = InitDefaultTask(baseScheduleModel, initSourceFile);

            Tasks.Add(newTask);

            // The new task starts with one history node that carries only its own id and the
            // TaskId, and it is stored together with the task.
            newTask.History = new List<ScheduledTaskHistoryModel>
            {
                new ScheduledTaskHistoryModel
                {
                    Id = Guid.NewGuid(),
                    TaskId = newTask.Id
                }
            };

            _manager.AddOrUpdateTask(newTask);
            return newTask;
        }

        public void LoadTaskUpdate()
        {
            // Tasks for which IsNotScheduled is true get IsNewSchedule set in memory on every
            // load; the flag is not stored here.
            Tasks.ForEach(x =>
            {
                if (x.IsNotScheduled())
                {
                    x.IsNewSchedule = true;
                }
            });

            SetCombinedHistoryFromTasks();
            RaisePropertyChangedEvent(nameof(CombinedHistory));
            RaisePropertyChangedEvent(nameof(SelectedTask));
            RaisePropertyChangedEvent(nameof(Tasks));
        }

        private void SetCombinedHistoryFromTasks()
        {
            // Rebuilt from scratch: one row per stored history node, tagged with its task's file
            // and project name, followed by the future rows that SetFutureTasks adds.
            CombinedHistory = new List<ScheduledTaskListViewModel>();

            foreach (var task in Tasks)
            {
                if (task.History?.Count > 0)
                {
                    var historyNodes = task.History.Select(x => new ScheduledTaskListViewModel
                    {
                        SourceFileName = task.SourceFileName,
                        ProjectName = task.ProjectName,
                        HistoryNode = x
                    }).ToList();

                    CombinedHistory.AddRange(historyNodes);
                }
            }

            SetFutureTasks();

            // Descending by scheduled time puts the latest first; a null value, as from a row
            // without a HistoryNode, compares lowest and sorts last.
            CombinedHistory =
                CombinedHistory.OrderByDescending(x => x.HistoryNode?.ScheduledDateTime).ToList();
        }

        private void UpdateTask(object obj)
        {
            // Saves the selected task, including any time set through TimeChanged, before the
            // reload replaces it.
            _manager.AddOrUpdateTask(SelectedTask);

            RaisePropertyChangedEvent(nameof(SelectedTask));
            RaisePropertyChangedEvent(nameof(Tasks));
            MessageBox.Show("Saved", "Task Saved");

            // Reloading replaces every task with a fresh instance from the store, and reselects
            // the task of _initSourceFile, or else the same task.
            LoadTasks(_initSourceFile);
        }

        private void SetTaskInfo(ScheduledTaskModel task, BaseScheduleModel baseScheduleModel, Lib.Dto.SourceFileModel sourceFileModel)
        {
            // With no source file, the task keeps its defaults and the schedule model is not read;
            // otherwise baseScheduleModel must not be null, since ProjectName is read from it.
            if (sourceFileModel == null)
            {
                return;
            }

            task.SourceFileId = sourceFileModel.Id;
            task.ProjectId = sourceFileModel.ProjectId;
            // The workspace id is taken from the source file's DatabaseId.
            task.WorkspaceId = sourceFileModel.DatabaseId;
            task.SourceFileName = sourceFileModel.Name;
            task.ProjectName = baseScheduleModel.ProjectName;
            task.Username = Credentials.CurrentUser;
            task.IsNewSchedule = true;

            switch (baseScheduleModel)
            {
                case RevitScheduleModel revitSchedule:
                    task.RevitVersion = revitSchedule.RevitVersionNumber;

                    // An IsCloudModel of null is handled like false: the task gets the local file
                    // path and IsCloudModel false.
                    if (revitSchedule.IsCloudModel == true)
                    {
                        task.IsCloudModel = true;
                        task.CloudProjectGuid = revitSchedule.ProjectGuid;
                        task.CloudModelGuid = revitSchedule.ModelGuid;
                    }
                    else
                    {
                        task.FilePath = revitSchedule.ModelLocalPathName;
                        task.IsCloudModel = false;
                    }

                    break;
                // IFC tasks get only the local path and the IFC flag; any other schedule type gets
                // just the common fields above.
                case IfcScheduleModel ifcSchedule:
                    task.FilePath = ifcSchedule.ModelLocalPathName;
                    task.IsIfcTask = true;
                    break;
            }
        }

        private ScheduledTaskModel InitDefaultTask(BaseScheduleModel scheduleModel,
            Lib.Dto.SourceFileModel sourceFileModel)
        {
            var task = new ScheduledTaskModel();
            SetTaskInfo(task, scheduleModel, sourceFileModel);
            return task;
        }

        private TimeSpan Get24HourTimespan()
        {
            // Converts the 12-hour pickers to a time of day: 12 AM becomes 0, 12 PM becomes 12,
            // and 03 PM becomes 15.
            var hour = int.Parse(SelectedTaskTimeHour);
            var minutes = int.Parse(SelectedTaskTimeMinute);
            var isPm = string.Equals(SelectedTaskTimePeriod, TimePeriodOptions.Last());
            if (hour == 12)
            {
                hour = 0;
            }

            if (isPm)
            {
                hour += 12;
            }

            return new TimeSpan(0, hour, minutes, 0);
        }

        private string GetNextExport()
        {
            var today = DateTime.Now.DayOfWeek;
            // Reads the pickers rather than SelectedTask.TimeOfDay; it runs before the null check
            // and still works then, because the setter has filled the pickers with 12:00 AM.
            var selectedTaskTimeOfDay = Get24HourTimespan();

            if (SelectedTask == null)
            {
                return string.Empty;
            }

            // The candidate starts today at the chosen time and moves forward one day per pass, so
            // each pass tests one weekday at that time.
            var possibleExport = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, selectedTaskTimeOfDay.Hours, selectedTaskTimeOfDay.Minutes, 0);
            const string dateFormat = "d MMM, h:mm tt";

            // Eight passes cover today and the same weekday next week. For example, on a Wednesday
            // at 15:00 with only Wednesday 09:00 scheduled, today's 09:00 has passed, so the
            // eighth pass returns next Wednesday.
            for (var day = today; day < today + 8; day++)
            {
                // day runs past Saturday's value of 6, so taking it modulo 7 wraps it back into
                // Sunday to Saturday.
                var dayOfWeek = (DayOfWeek)((int)day % 7);
                // A candidate equal to the current time still counts as upcoming.
                var isUpcoming = possibleExport.CompareTo(DateTime.Now) >= 0;
                switch (dayOfWeek)
                {
                    case DayOfWeek.Monday:
                        if (SelectedTask.ScheduledMonday && isUpcoming)
                        {
                            return possibleExport.ToString(dateFormat);
                        }

                        break;
                    case DayOfWeek.Tuesday:
                        if (SelectedTask.ScheduledTuesday && isUpcoming)
                        {
                            return possibleExport.ToString(dateFormat);
                        }

                        break;
                    case DayOfWeek.Wednesday:
                        if (SelectedTask.ScheduledWednesday && isUpcoming)
                        {
                            return possibleExport.ToString(dateFormat);
                        }

                        break;
                    case DayOfWeek.Thursday:
                        if (SelectedTask.ScheduledThursday && isUpcoming)
                        {
                            return possibleExport.ToString(dateFormat);
                        }

                        break;
                    case DayOfWeek.Friday:
                        if (SelectedTask.ScheduledFriday && isUpcoming)
                        {
                            return possibleExport.ToString(dateFormat);
                        }

                        break;
                    case DayOfWeek.Saturday:
                        if (SelectedTask.ScheduledSaturday && isUpcoming)
                        {
                            return possibleExport.ToString(dateFormat);
                        }

                        break;
                    case DayOfWeek.Sunday:
                        if (SelectedTask.ScheduledSunday && isUpcoming)
                        {
                            return possibleExport.ToString(dateFormat);
                        }

                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }

                possibleExport = possibleExport.AddDays(1);
            }

            // An empty string means no scheduled day falls in the window, as for a task with no
            // days set.
            return string.Empty;
        }

        private void SetTimeFrom24HourFormat(TimeSpan time)
        {
            // Maps 24-hour to 12-hour time: 0 becomes 12, 13 becomes 1 and 12 stays 12; the period
            // is PM from hour 12 on.
            var hour = SelectedTask?.TimeOfDay.Hours ?? 0;

            hour = hour % 12 != 0 ? hour % 12 : 12;

            SelectedTaskTimeHour = hour.ToString("00");
            SelectedTaskTimeMinute = time.Minutes.ToString("00");
            SelectedTaskTimePeriod = time.Hours >= 12 ? TimePeriodOptions.Last() : TimePeriodOptions.First();
        }

        private void TimeChanged(object obj)
        {
            // Needs a selected task. It changes only the in-memory task, which is stored when
            // saved or run; future rows and NextExport are rebuilt from the new time.
            SelectedTask.TimeOfDay = Get24HourTimespan();
            SetFutureTasks();
            NextExport = GetNextExport();
            RaisePropertyChangedEvent(nameof(NextExport));
        }

        private void RunTask(object obj)
        {
            // Stored before the run, so the stored copy matches the in-memory task handed to the
            // runner.
            _manager.AddOrUpdateTask(SelectedTask);

            // Prepared before the run; it is used only if the run throws and leaves no reusable
            // node of its own.
            var newHistoryNode = new ScheduledTaskHistoryModel
            {
                ScheduledDateTime = SelectedTask.GetScheduledDateTime(),
                ExportStarted = DateTime.Now,
                TaskId = SelectedTask.Id
            };

            try
            {
                _taskRunner.Run(SelectedTask);
                MessageBox.Show("Complete", "Task Complete");
            }
            catch (Exception e)
            {
                // Read back from the store; if the task is no longer there, nothing is recorded
                // and only the error message is shown.
                var foundFailedTask = _manager.GetTask(SelectedTask.Id);

                // A node in the stored history that the in-memory task lacks was written during
                // this run; with no history in memory, every stored node was.
                var failedNode = foundFailedTask?.History?.FirstOrDefault(x =>
                    !(SelectedTask.History?.Any(y => y.Id.Equals(x.Id)) ?? false));

                if (foundFailedTask != null)
                {
                    // A failure is recorded only when the run left no node or left one with a
                    // NotRunYet result. Any other recorded result is kept as it is.
                    if (failedNode == null || failedNode.Result == ScheduledTaskResult.NotRunYet)
                    {
                        // A NotRunYet node written by the run that already has an error message is
                        // reused with that message; otherwise the prepared node gets a message
                        // built from the exception.
                        if (string.IsNullOrWhiteSpace(failedNode?.ErrorMessage))
                        {
                            newHistoryNode.ErrorMessage = "Process failed to finish, " + e.Message;
                        }
                        else
                        {
                            newHistoryNode = failedNode;
                        }
                        
                        foundFailedTask.History = foundFailedTask.History ?? new List<ScheduledTaskHistoryModel>();

                        newHistoryNode.Result = ScheduledTaskResult.Failure;
                        newHistoryNode.ExportFinished = DateTime.Now;
                        // The run's own node is already in the stored history.
                        if (newHistoryNode != failedNode)
                        {
                            foundFailedTask.History.Add(newHistoryNode);
                        }
                        _manager.AddOrUpdateTask(foundFailedTask);
                    }

                }

                MessageBox.Show("Unable to process file with "+e.Message, "Error");
            }

            // Reloads after both success and failure, so the list shows whatever history the run
            // or the failure handling stored.
            LoadTasks(_initSourceFile);
        }

        private void Unschedule(object obj)
        {
            // Clears all seven days but keeps TimeOfDay, so scheduling again starts from the last
            // chosen time.
            SelectedTask.ScheduledMonday = false;
            SelectedTask.ScheduledTuesday = false;
            SelectedTask.ScheduledWednesday = false;
            SelectedTask.ScheduledThursday = false;
            SelectedTask.ScheduledFriday = false;
            SelectedTask.ScheduledSaturday = false;
            SelectedTask.ScheduledSunday = false;
            SelectedTask.IsNewSchedule = true;
            _manager.AddOrUpdateTask(SelectedTask);

            LoadTasks(_initSourceFile);
            RaisePropertyChangedEvent(nameof(SelectedTask));
        }

        private void ImportSchedulerDb(object obj)
        {
            // The scheduler process is stopped during the import and started again, if needed,
            // whether or not the import succeeded; Tasks are not reloaded afterwards.
            SchedulerProcessHelper.KillProcess();
            var importResult = _manager.ImportDb();
            SchedulerProcessHelper.StartProcessIfNeeded();

            if (importResult)
            {
                MessageBox.Show("Scheduler.db imported.", "Import Complete",
                    System.Windows.MessageBoxButton.OK);
                return;
            }

            MessageBox.Show("Scheduler.db import was not successful.", "Import Incomplete",
                System.Windows.MessageBoxButton.OK);
        }

        private void ExportSchedulerDb(object obj)
        {
            // Unlike the import, the export leaves the scheduler process running.
            var exportResult = _manager.ExportDb();

            if (exportResult)
            {
                MessageBox.Show("Scheduler.db exported.", "Export Complete",
                    System.Windows.MessageBoxButton.OK);
                return;
            }

            MessageBox.Show("Scheduler.db export was not successful.", "Export Incomplete",
                System.Windows.MessageBoxButton.OK);
        }

        private void SetFutureTasks()
        {
            // Earlier future rows are dropped first, so repeated calls from TimeChanged do not
            // pile up duplicates; stored history rows stay.
            CombinedHistory.RemoveAll(x => x.IsFutureTask);

            foreach (var task in Tasks)
            {
                CombinedHistory.AddRange(task.GetFutureSessions(NumberOfFutureDaysShown).Select(x => new ScheduledTaskListViewModel
                {
                    ProjectName = task.ProjectName,
                    SourceFileName = task.SourceFileName,
                    HistoryNode = x,
                    IsFutureTask = true
                }));
            }

            CombinedHistory =
                CombinedHistory.OrderByDescending(x => x.HistoryNode?.ScheduledDateTime).ToList();
            RaisePropertyChangedEvent(nameof(CombinedHistory));
        }

        private string GetExportTimeTaken()
        {
            if (SelectedHistory?.HistoryNode?.ExportFinished != null &&
                SelectedHistory?.HistoryNode?.ExportStarted != null)
            {
                var timeTaken = SelectedHistory.HistoryNode.ExportFinished.Value
                    .Subtract(SelectedHistory.HistoryNode.ExportStarted.Value);

                // Uses total hours, so runs longer than a day keep counting: 10:00:00 to 11:02:05
                // gives 01:02:05, and a 26-hour run gives 26:00:00. A row missing either time
                // returns null.
                return $"{(int)timeTaken.TotalHours:00}:{timeTaken.Minutes:00}:{timeTaken.Seconds:00}";
            }

            return null;
        }
    }
}
