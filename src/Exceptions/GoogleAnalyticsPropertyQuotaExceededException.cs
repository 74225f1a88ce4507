/*
 * Exception for an exceeded GA4 property quota, with a fixed error code. It exposes
 * SkipExceptionFilterLogging through IExceptionFilterLoggingControl; the constructor sets it once,
 * and it defaults to false.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.Exceptions;

public sealed class GoogleAnalyticsPropertyQuotaExceededException : Exception, IExceptionFilterLoggingControl
{
    public const string ErrorCode = "GA4_PROPERTY_QUOTA_EXCEEDED";

    public GoogleAnalyticsPropertyQuotaExceededException(
        string message,
        Exception innerException,
        bool skipExceptionFilterLogging = false)
        : base(message, innerException)
    {
        SkipExceptionFilterLogging = skipExceptionFilterLogging;
    }

    public bool SkipExceptionFilterLogging { get; }
}
