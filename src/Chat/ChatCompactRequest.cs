/*
 * Carries the id of the chat session to compact, marked NotEmpty on the constructor parameter,
 * where MVC reads validation of a record (it refuses it on the generated property).
 */
using System;
using Dorvatix.CMS.AiAssistant.Attributes;

namespace Dorvatix.CMS.AiAssistant.Chat;

public sealed record ChatCompactRequest([NotEmpty] Guid ChatId);
