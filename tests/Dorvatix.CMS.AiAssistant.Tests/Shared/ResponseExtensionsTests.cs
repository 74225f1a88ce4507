/*
 * Checks that ToActionResult wraps a response in an ObjectResult with status 200 when IsSuccess is
 * true and 400 otherwise. The result's value is the same response instance.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.UserProfiles;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.Tests.Shared;

public class ResponseExtensionsTests
{
    /// <summary>
    /// A bare ControllerBase is enough to call the extension.
    /// </summary>
    private sealed class TestController : ControllerBase;

    [Theory]
    [InlineData(true, 200)]
    [InlineData(false, 400)]
    public void ToActionResult_answers_the_response_with_the_status_of_its_outcome(bool isSuccess, int status)
    {
        var response = new GetUserProfileResponse { IsSuccess = isSuccess, Message = "m" };

        var result = (ObjectResult)response.ToActionResult(new TestController());

        Assert.Equal(status, result.StatusCode);
        Assert.Same(response, result.Value);
    }
}
