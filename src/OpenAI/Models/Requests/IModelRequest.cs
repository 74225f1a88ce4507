/*
 * Gives any request a settable Model name for the service call.
 */
namespace Dorvatix.CMS.AiAssistant.OpenAI.Models.Requests;

public interface IModelRequest
{
    string Model { get; set; }
}
