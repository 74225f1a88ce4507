// Part of the CMS stand-in (EPiServer.*): base of scheduled jobs the scheduler runs.
namespace EPiServer.Scheduler;

public abstract class ScheduledJobBase
{
    protected ScheduledJobBase()
    {
    }

    /// <summary>Whether <see cref="Stop"/> can end a run early.</summary>
    public bool IsStoppable { get; protected set; }

    /// <summary>Raised with the job's progress messages.</summary>
    public event Action<string> StatusChanged;

    /// <summary>Runs the job; the text returned is the run's result message.</summary>
    public abstract string Execute();

    public virtual void Stop()
    {
    }

    protected void OnStatusChanged(string statusMessage)
    {
        StatusChanged?.Invoke(statusMessage);
    }
}
