/*
 * Exception filter that logs the failure and turns it into either a 500 response carrying the
 * error message or, when Stream is set, error text written into the response body.
 */
using Dorvatix.CMS.AiAssistant.Helpers;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Dorvatix.CMS.AiAssistant.Attributes;

public class HandleExceptionAttribute : ExceptionFilterAttribute
{
    public bool Stream { get; set; }

    public override void OnException(ExceptionContext context)
    {
        context.HttpContext.RequestServices.GetRequiredService<ILogger<HandleExceptionAttribute>>()
            .LogError("An error occurred while executing the request: {Exception}", context.Exception);

        var message = context.Exception.Message.AddErrorPrefixIfNotExists();
        // Stream mode writes straight into the body and blocks on the async write because
        // OnException is synchronous; no Result is set in this branch.
        if (Stream)
        {
            context.HttpContext.Response.Body.WriteErrorMessageToStreamAsync(context.Exception.Message)
                .GetAwaiter()
                .GetResult();

            return;
        }

        context.Result =
            new ObjectResult(message) { StatusCode = StatusCodes.Status500InternalServerError };
    }
}
