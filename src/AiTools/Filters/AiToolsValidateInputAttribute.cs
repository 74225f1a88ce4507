/*
 * Stops an action with 400 Bad Request when model binding or validation left the model state
 * invalid. The response body is plain text holding the messages of the first failing entry.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Dorvatix.CMS.AiAssistant.AiTools.Filters
{
    /// <summary>
    /// Action filter attribute that validates input model state and returns a bad request response with a detailed error message if the model state is invalid.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class AiToolsValidateInputAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AiToolsValidateInputAttribute"/> class.
        /// Sets the order of the filter to 1, ensuring it runs after other filters.
        /// </summary>
        public AiToolsValidateInputAttribute()
        {
            Order = 1;
        }

        /// <summary>
        /// Executes the action filter and validates the model state.
        /// If the model state is invalid, returns a bad request response with a detailed error message.
        /// </summary>
        /// <param name="context">The action executing context containing model state and other request information.</param>
        public override void OnActionExecuting(ActionExecutingContext context)
        {
            var modelState = context.ModelState;
            if (modelState.IsValid)
            {
                return;
            }

            // Only the first entry with errors is used, and all of its messages are joined.
            // Example: the errors Required and Too long give "Required. Too long".
            var firstError = modelState
                .Where(x => x.Value?.Errors is { Count: > 0 })
                .Select(x => x.Value.Errors)
                .FirstOrDefault();

            // An invalid state with no error entries still returns 400, with an empty message.
            var errorMessage = firstError == null
                ? string.Empty
                : string.Join(". ", firstError.Select(x => x.ErrorMessage)).Trim();

            context.Result = new BadRequestObjectResult(errorMessage);
        }
    }
}
