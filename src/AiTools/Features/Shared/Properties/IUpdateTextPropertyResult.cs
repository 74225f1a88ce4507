/*
 * Reports the outcome of one update: a success flag, the related content issue, the property value
 * and an error message.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties;

public interface IUpdateTextPropertyResult
{
    bool IsSuccess { get; }
    ContentIssue ContentIssue { get; }
    object PropertyValue { get; }
    string ErrorMessage { get; }
}
