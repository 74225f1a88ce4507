// Part of the CMS stand-in (EPiServer.*): a scheduled job the scheduler knows, with its schedule and last run.
using System.Globalization;
using System.Reflection;

namespace EPiServer.Scheduler;

public class ScheduledJobDescriptor
{
    public ScheduledJobDescriptor(Type jobType)
    {
        JobType = jobType;
        Attribute = jobType.GetCustomAttribute<ScheduledJobAttribute>() ?? new ScheduledJobAttribute();
        Id = string.IsNullOrEmpty(Attribute.GUID) ? jobType.FullName! : Attribute.GUID;
    }

    /// <summary>The job's GUID, or its type's full name when it has none.</summary>
    public string Id { get; }

    public Type JobType { get; }

    public ScheduledJobAttribute Attribute { get; }

    public string Name => string.IsNullOrEmpty(Attribute.DisplayName) ? JobType.Name : Attribute.DisplayName;

    public DateTime? NextExecution { get; set; }

    public DateTime? LastExecution { get; set; }

    public bool? LastSucceeded { get; set; }

    public string LastMessage { get; set; }

    public bool IsRunning { get; set; }

    /// <summary>The length of one interval; null when the job has none (it then runs only on demand).</summary>
    public TimeSpan? Interval
    {
        get
        {
            var length = Attribute.IntervalLength;
            if (length <= 0)
            {
                return null;
            }

            return Attribute.IntervalType.ToString() switch
            {
                "Seconds" => TimeSpan.FromSeconds(length),
                "Minutes" => TimeSpan.FromMinutes(length),
                "Hours" => TimeSpan.FromHours(length),
                "Days" => TimeSpan.FromDays(length),
                "Weeks" => TimeSpan.FromDays(7 * length),
                _ => null,
            };
        }
    }

    /// <summary>
    /// The first run after <paramref name="now"/>: the job's InitialTime (time of day, today), moved
    /// on by whole intervals until it lies in the future; null when the job has no interval.
    /// </summary>
    public DateTime? GetNextExecution(DateTime now)
    {
        var interval = Interval;
        if (interval is null)
        {
            return null;
        }

        var timeOfDay = TimeSpan.TryParse(Attribute.InitialTime, CultureInfo.InvariantCulture, out var parsed) ? parsed : TimeSpan.Zero;
        var next = now.Date + timeOfDay;
        if (next > now)
        {
            return next;
        }

        var intervals = (long)Math.Floor((now - next).Ticks / (double)interval.Value.Ticks) + 1;
        return next + TimeSpan.FromTicks(interval.Value.Ticks * intervals);
    }
}
