// Part of the CMS stand-in (EPiServer.*): declares a scheduled job and its default schedule.
using EPiServer.DataAbstraction;

namespace EPiServer.Scheduler;

[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public class ScheduledJobAttribute : Attribute
{
    /// <summary>Identity of the job; when empty the job is known by its type name.</summary>
    public string GUID { get; set; }

    public string DisplayName { get; set; }

    public string Description { get; set; }

    public ScheduledIntervalType IntervalType { get; set; }

    public int IntervalLength { get; set; }

    /// <summary>Time of day (hh:mm:ss) of the first run.</summary>
    public string InitialTime { get; set; }

    /// <summary>Whether a run the host stopped is started again on the next start.</summary>
    public bool Restartable { get; set; }
}
