/*
 * Turns any exception from a filtered action into a JSON ErrorResponse and marks it handled.
 * Requests the client aborted are the exception and get a bare 499 instead. Google Analytics quota
 * and concurrency errors get their own codes with 429 or 503, validation, not-found, add-on and
 * licence errors get 400, and everything else gets 500. Handled errors are logged unless the
 * exception opts out.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Net;
using EPiServer.Logging;
using Dorvatix.CMS.AiAssistant.AiTools.Exceptions;
using Dorvatix.CMS.AiAssistant.Exceptions;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Dorvatix.Licensing;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Dorvatix.CMS.AiAssistant.AiTools.Filters
{
    /// <summary>
    /// Handles exceptions for Episerver CMS Ai Assistant requests.
    /// </summary>
    internal class AiToolsHandleExceptionAttribute : ExceptionFilterAttribute
    {
        /// <inheritdoc />
        public override void OnException(ExceptionContext context)
        {
            // A cancellation counts as a client disconnect only when the request's own abort token
            // fired. Any other OperationCanceledException takes the 500 path.
            if (context.Exception is OperationCanceledException && context.HttpContext.RequestAborted.IsCancellationRequested)
            {
                // Once the response has started, its status can no longer be set, so the exception
                // is only marked handled.
                if (!context.HttpContext.Response.HasStarted)
                {
                    context.Result = new StatusCodeResult(StatusCodes.Status499ClientClosedRequest);
                }

                context.ExceptionHandled = true;
                return;
            }

            var ga4PropertyQuotaException = context.Exception as GoogleAnalyticsPropertyQuotaExceededException;
            var ga4ConcurrentRequestException = context.Exception as GoogleAnalyticsConcurrentRequestLimitException;

            // Code stays null for every exception except the two Google Analytics ones.
            var errorResponse = new ErrorResponse
            {
                Title = context.Exception.Message,
                Code = ga4PropertyQuotaException != null
                    ? "GA4_PROPERTY_QUOTA_EXCEEDED"
                    : ga4ConcurrentRequestException == null ? null : "GA4_CONCURRENT_REQUEST_LIMIT",
                HttpStatusCode = context.Exception switch
                {
                    GoogleAnalyticsPropertyQuotaExceededException => HttpStatusCode.TooManyRequests,
                    GoogleAnalyticsConcurrentRequestLimitException => HttpStatusCode.ServiceUnavailable,
                    ValidationException or EntityNotFoundException or AiAssistantException or LicenseException => HttpStatusCode.BadRequest,
                    _ => HttpStatusCode.InternalServerError
                }
            };

            context.Result = new JsonResult(errorResponse)
            {
                StatusCode = errorResponse.Status
            };
            context.ExceptionHandled = true;

            var logger = LogManager.GetLogger();
            // Logging comes after the result is set, so skipping it never changes the response.
            if (context.Exception is IExceptionFilterLoggingControl { SkipExceptionFilterLogging: true })
            {
                return;
            }

            logger.Error("An error occurred while executing the request: {Exception}", context.Exception);
        }
    }
}
