/*
 * An InvalidOperationException subtype that callers can catch separately; it carries only a
 * message.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.Faqs;

public sealed class FaqSharedBlockConflictException : InvalidOperationException
{
    public FaqSharedBlockConflictException(string message)
        : base(message) { }
}
