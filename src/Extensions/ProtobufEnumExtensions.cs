/*
 * Reads an enum member's protobuf OriginalName, its name in the .proto definition, or null when
 * the value has no named member or no attribute.
 */
using System;
using System.Linq;
using System.Reflection;
using Google.Protobuf.Reflection;

namespace Dorvatix.CMS.AiAssistant.Extensions;
public static class ProtobufEnumExtensions
{
    public static string? GetOriginalName(this Enum value)
    {
        var memberInfo = value.GetType().GetMember(value.ToString()).FirstOrDefault();
        if (memberInfo == null)
        {
            return null;
        }

        var attribute = memberInfo.GetCustomAttribute<OriginalNameAttribute>();

        return attribute?.Name;
    }
}
