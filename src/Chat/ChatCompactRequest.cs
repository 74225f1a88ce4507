/*
 * Carries the id of the chat session to compact, marked NotEmpty.
 */
using System;
using Dorvatix.CMS.AiAssistant.Attributes;

namespace Dorvatix.CMS.AiAssistant.Chat;

public sealed record ChatCompactRequest([property: NotEmpty] Guid ChatId);
