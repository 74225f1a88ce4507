/*
 * Paces scan work by measuring the busy time since the last pause and sleeping in proportion to
 * it. Pause time above the cap is carried over to the next call. Callers call PauseAsync between
 * batches, and the internal constructor lets the clock and delay be replaced.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.IssueScanners;

/// <summary>
/// Paces CPU-bound work between batches according to a duty cycle: 100% means
/// no pausing, 50% a pause as long as the work itself, and so on. Pause above
/// the cap is carried over to the next call so it is not lost.
/// </summary>
internal sealed class ScanThrottle
{
    /// <summary>
    /// A duty cycle of 0% is impossible to honour, so the setting stops at 5%.
    /// </summary>
    internal const double MinDutyCycle = 0.05;

    /// <summary>
    /// Busy stretches shorter than this are left unpaused when nothing is owed.
    /// </summary>
    internal static readonly TimeSpan BusySlice = TimeSpan.FromMilliseconds(200);

    /// <summary>
    /// The longest single pause. Debt keeps being paid off at this cap so the
    /// scan still stops promptly when asked.
    /// </summary>
    internal static readonly TimeSpan MaxPause = TimeSpan.FromSeconds(10);

    private readonly double _dutyCycle;
    private readonly TimeProvider _timeProvider;
    private readonly Func<TimeSpan, CancellationToken, Task> _delay;

    private long _busySince;

    /// <summary>
    /// Pause above the cap, carried over to the next call.
    /// </summary>
    private TimeSpan _owedPause;

    /// <summary>
    /// A throttle at 100%. Pausing on it returns without touching the clock.
    /// </summary>
    public static ScanThrottle None { get; } = new(dutyCycle: 1);

    public ScanThrottle(double dutyCycle)
        : this(dutyCycle, TimeProvider.System, Task.Delay)
    {
    }

    internal ScanThrottle(double dutyCycle, TimeProvider timeProvider, Func<TimeSpan, CancellationToken, Task> delay)
    {
        // NaN falls back to 0.5; other values are clamped, so 0 becomes 0.05 and 3 becomes 1.
        _dutyCycle = double.IsNaN(dutyCycle) ? 0.5 : Math.Clamp(dutyCycle, MinDutyCycle, 1.0);
        _timeProvider = timeProvider;
        _delay = delay;
        // Busy time counts from construction until the first pause.
        _busySince = timeProvider.GetTimestamp();
    }

    internal double DutyCycle => _dutyCycle;

    public async Task PauseAsync(CancellationToken cancellationToken)
    {
        if (_dutyCycle >= 1)
        {
            return;
        }

        var busy = _timeProvider.GetElapsedTime(_busySince);
        if (busy < BusySlice && _owedPause == TimeSpan.Zero)
        {
            // Briefly and within the budget - no pause, and no sleep.
            return;
        }

        // At a duty cycle of 0.25, a 4 s busy stretch owes 4 × (4 − 1) = 12 s. Ten seconds are
        // slept and 2 s carried over, so a following 100 ms stretch still pauses for 2.3 s.
        var owed = busy * (1 / _dutyCycle - 1);

        var pause = owed + _owedPause;
        var pauseNow = pause < MaxPause ? pause : MaxPause;
        await _delay(pauseNow, cancellationToken);

        // State changes only after the delay completes. If the delay throws on cancellation, the
        // owed time and busy start stay as they were; resetting the busy start afterwards keeps
        // the pause itself from counting as busy time.
        _owedPause = pause - pauseNow;
        _busySince = _timeProvider.GetTimestamp();
    }
}
