/*
 * Internal exception type for add-on errors, with the three standard constructors.
 */
namespace Dorvatix.CMS.AiAssistant.Exceptions;

internal class AiAssistantException : System.Exception
{
    public AiAssistantException()
    {
    }

    public AiAssistantException(string message) : base(message)
    {
    }

    public AiAssistantException(string message, System.Exception innerException) : base(message, innerException)
    {
    }
}
