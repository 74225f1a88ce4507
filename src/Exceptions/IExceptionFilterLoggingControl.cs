/*
 * Exposes a flag that tells the exception filter whether to skip logging.
 */
namespace Dorvatix.CMS.AiAssistant.Exceptions;

public interface IExceptionFilterLoggingControl
{
    bool SkipExceptionFilterLogging { get; }
}
