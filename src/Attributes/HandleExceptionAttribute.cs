/*
 * Turns exceptions thrown by MVC actions into HTTP responses. A request cancelled because the
 * client disconnected ends quietly. Any other exception is logged unless it opts out, then mapped
 * in order. The two Google Analytics limit exceptions become 429 and 503 with error codes. On
 * streaming endpoints, the message is written into the response body. Validation and license
 * errors become 400, and everything else becomes 500 with the prefixed message.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Exceptions;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Dorvatix.Licensing;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;

namespace Dorvatix.CMS.AiAssistant.Attributes;

public class HandleExceptionAttribute : ExceptionFilterAttribute
{
    /// <summary>
    /// When set, the error text is written straight into the response body instead of being
    /// returned as a result.
    /// </summary>
    public bool UseStream { get; set; }

    public override async Task OnExceptionAsync(ExceptionContext context)
    {
        // Both checks are needed: a cancellation counts as a client disconnect only when the
        // request's own abort token has fired. Status 499 is set only if nothing has been sent
        // yet, because a started response can no longer change its status.
        if (context.Exception is OperationCanceledException && context.HttpContext.RequestAborted.IsCancellationRequested)
        {
            if (!context.HttpContext.Response.HasStarted)
            {
                context.Result = new StatusCodeResult(StatusCodes.Status499ClientClosedRequest);
            }

            context.ExceptionHandled = true;
            return;
        }

        ILogger<HandleExceptionAttribute> logger = context.HttpContext.RequestServices.GetRequiredService<ILogger<HandleExceptionAttribute>>();

        if (context.Exception is not IExceptionFilterLoggingControl { SkipExceptionFilterLogging: true })
        {
            logger.LogError("An error occurred while executing the request: {Exception}", context.Exception);
        }

        // Only the 500 branch uses this prefixed message; the other branches use the raw exception
        // message.
        string errorMessage = StringHelpers.AddErrorPrefixIfNotExists(context.Exception.Message);

        if (context.Exception is GoogleAnalyticsPropertyQuotaExceededException ga4QuotaException)
        {
            context.Result = new ObjectResult(new ErrorResponse
            {
                Title = ga4QuotaException.Message,
                Code = "GA4_PROPERTY_QUOTA_EXCEEDED",
                HttpStatusCode = HttpStatusCode.TooManyRequests
            })
            {
                StatusCode = StatusCodes.Status429TooManyRequests
            };
        }
        else if (context.Exception is GoogleAnalyticsConcurrentRequestLimitException ga4ConcurrentRequestLimitException)
        {
            context.Result = new ObjectResult(new ErrorResponse
            {
                Title = ga4ConcurrentRequestLimitException.Message,
                Code = "GA4_CONCURRENT_REQUEST_LIMIT",
                HttpStatusCode = HttpStatusCode.ServiceUnavailable
            })
            {
                StatusCode = StatusCodes.Status503ServiceUnavailable
            };
        }
        else if (UseStream)
        {
            await context.HttpContext.Response.Body.WriteErrorMessageToStreamAsync(context.Exception.Message);
        }
        else if (context.Exception is System.ComponentModel.DataAnnotations.ValidationException or LicenseException)
        {
            context.Result = new ObjectResult(new ErrorResponse
            {
                Title = context.Exception.Message,
                HttpStatusCode = HttpStatusCode.BadRequest
            })
            {
                StatusCode = StatusCodes.Status400BadRequest
            };
        }
        else
        {
            ObjectResult result = new(errorMessage)
            {
                StatusCode = StatusCodes.Status500InternalServerError
            };
            context.Result = result;
        }
    }
}
