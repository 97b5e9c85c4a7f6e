/*
 * Names the outcome of a scheduled task run, with zero meaning not run yet.
 */
namespace PribeMex.Common.Models
{
    public enum ScheduledTaskResult
    {
        NotRunYet = 0,
        Success = 1,
        Failure = 2
    }
}
