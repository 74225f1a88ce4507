/*
 * Collects compensating actions while FAQ changes are applied. If guarded work throws, the actions
 * run newest-first and the original exception is rethrown.
 */
using EPiServer.Logging;
using System;
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.Faqs;

// Record as we apply; replay in reverse when the work fails. An undo step that itself throws is
// logged and skipped so the remaining steps still run.
internal sealed class FaqUndoLog
{
    private static readonly ILogger Logger = LogManager.GetLogger(typeof(FaqUndoLog));
    private readonly List<(string Description, Action Undo)> _steps = [];

    public void Add(string description, Action undo) =>
        _steps.Add((description, undo));

    /// <summary>
    /// Steps may be added before or during work. A successful run keeps them, so a later failing
    /// Guard also undoes earlier successful work.
    /// </summary>
    public TResult Guard<TResult>(Func<TResult> work)
    {
        try
        {
            return work();
        }
        catch
        {
            RollBack();
            // A bare throw keeps the original exception and stack trace after rollback.
            throw;
        }
    }

    /// <summary>
    /// Adapts void work to the generic overload; the bool result is discarded.
    /// </summary>
    public void Guard(Action work) => Guard<bool>(() => { work(); return true; });

    private void RollBack()
    {
        for(int i = _steps.Count - 1; i >= 0; i--)
        {
            (string description, Action undo) = _steps[i];
            try
            {
                undo();
            }
            catch(Exception ex)
            {
                Logger.Log(Level.Error, $"FAQ rollback step {i + 1} of {_steps.Count} failed: {description}. {ex.Message}", ex);
            }
        }
        // Clearing means a second failure never replays steps that were already undone.
        _steps.Clear();
    }
}
