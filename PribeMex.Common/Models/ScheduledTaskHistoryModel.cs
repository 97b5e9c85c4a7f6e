using System;

namespace PribeMex.Common.Models
{
    /// <summary>
    /// One run of a task, past or, in the scheduler's list, to come.
    /// </summary>
    public class ScheduledTaskHistoryModel
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public Guid TaskId { get; set; }
        public DateTime ScheduledDateTime { get; set; }
        public DateTime? ExportStarted { get; set; }
        public DateTime? ExportFinished { get; set; }
        public ScheduledTaskResult Result { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// A run outside the schedule; HasTaskRunToday passes over it.
        /// </summary>
        public bool UnScheduledRun { get; set; }
    }
}
