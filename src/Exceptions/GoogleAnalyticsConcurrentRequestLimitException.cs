/*
 * Exception for the GA4 concurrent request limit, with a fixed error code. It exposes
 * SkipExceptionFilterLogging through IExceptionFilterLoggingControl; the constructor sets it once,
 * and it defaults to false.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.Exceptions;

public sealed class GoogleAnalyticsConcurrentRequestLimitException : Exception, IExceptionFilterLoggingControl
{
    public const string ErrorCode = "GA4_CONCURRENT_REQUEST_LIMIT";

    public GoogleAnalyticsConcurrentRequestLimitException(
        string message,
        Exception innerException,
        bool skipExceptionFilterLogging = false)
        : base(message, innerException)
    {
        SkipExceptionFilterLogging = skipExceptionFilterLogging;
    }

    public bool SkipExceptionFilterLogging { get; }
}
