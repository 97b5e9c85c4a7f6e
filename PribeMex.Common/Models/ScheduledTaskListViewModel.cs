namespace PribeMex.Common.Models
{
    /// <summary>
    /// A row of the scheduler's list: a past run, or a future session when IsFutureTask.
    /// </summary>
    public class ScheduledTaskListViewModel
    {
        public string SourceFileName { get; set; }
        public string ProjectName { get; set; }
        public ScheduledTaskHistoryModel HistoryNode { get; set; }
        public bool IsFutureTask { get; set; }
    }
}
