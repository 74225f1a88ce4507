namespace Dorvatix.CMS.AiAssistant.Data.Types;

public enum TextGenerationStatus
{
    NotStarted,
    Waiting,
    Running,
    Completed,
    Cancelled
}
