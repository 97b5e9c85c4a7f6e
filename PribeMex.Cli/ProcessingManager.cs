/*
 * Polls the schedule once a minute and runs each task that is due through the task runner. It
 * prints a line when a task starts and when it finishes. If a run throws, it reloads the task and
 * looks for the history entry that run added. Unless the run already recorded a result, it stores
 * a Failure entry. Every exception message is printed and collected in Errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PribeMex.Common.Extensions;
using PribeMex.Common.Helpers;

namespace PribeMex.Cli
{
    public class ProcessingManager
    {
        /// <summary>
        /// Holds each failed run's exception message. It is null until Run is called, and each call
        /// to Run resets it.
        /// </summary>
        public List<string> Errors;

        //stay within 4 hours of the scheduled time
        private readonly TimeSpan _timeTolerance = TimeSpan.FromHours(4);
        private readonly ScheduleManager _scheduleManager = new ScheduleManager();
        private readonly TaskRunner _taskRunner = new TaskRunner();
        private readonly TimeSpan _sleepTime = TimeSpan.FromMinutes(1);

        public void Run()
        {
            Errors = new List<string>();

            while (true)
            {
                // The schedule is queried again on each pass, using today's weekday and the
                // tolerance window.
                foreach (var task in _scheduleManager.GetAllTasksForNow(_timeTolerance, TimeSpan.Zero, DateTime.Now.DayOfWeek, false))
                {
                    // Built before the run so that ExportStarted holds the start time if this
                    // entry ends up saved as the failure record.
                    var taskHistory = new Common.Models.ScheduledTaskHistoryModel
                    {
                        ScheduledDateTime = task.GetScheduledDateTime(),
                        ExportStarted = DateTime.Now,
                        TaskId = task.Id
                    };
                    try
                    {
                        Console.WriteLine("Starting " + task.FilePath);
                        _taskRunner.Run(task);
                        Console.WriteLine("Finished " + task.FilePath);
                    }
                    catch (Exception ex)
                    {
                        var resultTask = _scheduleManager.GetTask(task.Id);
                        // Finds the first entry in the reloaded history whose Id was not in the
                        // task's history before the run. With no earlier history, the first entry
                        // counts.
                        var history = resultTask?.History?.FirstOrDefault(x => !(task.History?.Any(y => y.Id.Equals(x.Id)) ?? false));
                        // An error record is written only if the task still exists and the run
                        // left either no entry or one with a NotRunYet result.
                        if (resultTask != null && (history == null || history.Result == Common.Models.ScheduledTaskResult.NotRunYet))
                        {
                            if (!string.IsNullOrWhiteSpace(history?.ErrorMessage))
                            {
                                // Reuses the run's own entry when it already carries an error
                                // message, so that message is kept.
                                taskHistory = history;
                            }
                            else
                            {
                                taskHistory.ErrorMessage = "Process failed to finish, " + ex.Message;
                            }
                            resultTask.History = resultTask.History ?? new List<Common.Models.ScheduledTaskHistoryModel>();
                            taskHistory.Result = Common.Models.ScheduledTaskResult.Failure;
                            // The failed run counts as today's run, as the programs' own records do.
                            resultTask.IsNewSchedule = false;
                            taskHistory.ExportFinished = DateTime.Now;
                            // The run's own entry is already in the history.
                            if (taskHistory != history)
                            {
                                resultTask.History.Add(taskHistory);
                            }
                            _scheduleManager.AddOrUpdateTask(resultTask);
                        }
                        // Printed whether or not a history entry was saved above.
                        Console.WriteLine("Error processing " + task.FilePath + ": " + ex.Message);
                        Errors.Add(ex.Message);
                    }
                }

                // Waits one minute between passes over the schedule.
                Thread.Sleep(_sleepTime);
            }
        }
    }
}
