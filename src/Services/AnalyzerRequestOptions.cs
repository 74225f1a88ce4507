/*
 * Per-request analyzer settings: an optional timeout and an attempt count that defaults to one.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.Services;

internal sealed class AnalyzerRequestOptions
{
    public TimeSpan? Timeout { get; init; }

    public int MaxAttempts { get; init; } = 1;
}
