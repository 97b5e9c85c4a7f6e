using System;
using System.Collections.Generic;

namespace PribeMex.Common.Models
{
    /// <summary>
    /// One scheduled file, kept in Scheduler.db: what to open, when, and its past runs.
    /// </summary>
    public class ScheduledTaskModel
    {
        /// <summary>
        /// Set on creation, so it can be read before the task is first saved.
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();
        public int SourceFileId { get; set; }
        public int ProjectId { get; set; }
        public int WorkspaceId { get; set; }
        public string SourceFileName { get; set; }
        public string ProjectName { get; set; }
        public string Username { get; set; }
        public string FilePath { get; set; }
        public string RevitVersion { get; set; }
        public bool IsCloudModel { get; set; }
        public Guid? CloudProjectGuid { get; set; }
        public Guid? CloudModelGuid { get; set; }
        public bool IsIfcTask { get; set; }
        public bool IsNewSchedule { get; set; }
        public TimeSpan TimeOfDay { get; set; }
        public bool ScheduledMonday { get; set; }
        public bool ScheduledTuesday { get; set; }
        public bool ScheduledWednesday { get; set; }
        public bool ScheduledThursday { get; set; }
        public bool ScheduledFriday { get; set; }
        public bool ScheduledSaturday { get; set; }
        public bool ScheduledSunday { get; set; }
        public List<ScheduledTaskHistoryModel> History { get; set; }
    }
}
