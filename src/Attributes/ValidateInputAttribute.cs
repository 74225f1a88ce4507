/*
 * Action filter that stops an action with invalid model state and returns a 400 whose Result
 * message holds the first failing entry's errors.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
namespace Dorvatix.CMS.AiAssistant.Attributes;

[AttributeUsage(AttributeTargets.Method)]
public class ValidateInputAttribute : ActionFilterAttribute
{
    public ValidateInputAttribute()
    {
        // A very low Order makes this run before filters with higher Order values, so the action
        // never runs on invalid input.
        Order = -10000;
    }

    public override void OnActionExecuting(ActionExecutingContext context)
    {
        var modelState = context.ModelState;
        if (modelState.IsValid)
        {
            return;
        }

        // Only the first entry with errors counts; its messages "X" and "Y" become "X. Y".
        var validationError = modelState.Where(x => x.Value?.Errors.Count > 0)
            .Select(x => x.Value?.Errors)
            .FirstOrDefault();

        var errorMessage = validationError
            is null
            ? string.Empty
            : string.Join(". ", validationError.Select(x => x.ErrorMessage)).Trim();

        context.Result = new BadRequestObjectResult(new Result { Message = errorMessage });
    }
}
