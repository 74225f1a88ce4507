/*
 * Turns a follow-up-questions tool response into suggestions for the editor. CanHandle picks this
 * handler when the response reads as a FollowUpQuestionsResult. ProcessOutputItem adds each
 * non-blank question as a trimmed copy item under a lightbulb title. It then joins those questions
 * into the output item's Input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvatix.CMS.AiAssistant.AiTools.Shared;

namespace Dorvatix.CMS.AiAssistant.AiTools.AiProviders.Shared.Handlers
{
    public class AiFollowUpQuestionsOutputItemHandler : OutputHandlerBase
    {
        internal override bool CanHandle<TOutput>(TOutput outputItem)
        {
            return outputItem.ToolResponseAs<FollowUpQuestionsResult>().IsNotNull();
        }

        internal override ProcessedOutputItemResult ProcessOutputItem<TRequest, TOutput>(
            ProcessedOutputItemResult processToolResult,
            IList<OutputCopyItem> outputCopyList,
            TRequest request,
            TOutput outputItem)
        {
            // The type is checked again here instead of relying on CanHandle; a missing result or
            // an empty list returns the incoming result unchanged.
            if(!(outputItem.ToolResponseAs<FollowUpQuestionsResult>() is { } followUpQuestionsResult) || !followUpQuestionsResult.FollowUpQuestions.Any())
            {
                return OutputHandlerResult.FromSingle(processToolResult);
            }

            foreach(string question in followUpQuestionsResult.FollowUpQuestions)
            {
                if(string.IsNullOrWhiteSpace(question))
                {
                    continue;
                }

                outputCopyList.Add(new OutputCopyItem
                {
                    Title = AssistIcons.Lightbulb,
                    Copy = question.Trim(),
                });
            }

            // These questions are not trimmed, so ["  A ", "", "B"] gives copy items "A" and "B"
            // but Input " A " newline "B".
            processToolResult.OutputItem.Input = string.Join(Environment.NewLine, followUpQuestionsResult.FollowUpQuestions.Where(q => !string.IsNullOrWhiteSpace(q)));

            return OutputHandlerResult.FromSingle(processToolResult);
        }
    }
}
