// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Core;

public static class ContentExtensions
{
    /// <summary>The language branch (culture name) of a content item, or "" when it has none.</summary>
    public static string LanguageBranch(this IContent content) => (content as ILocalizable)?.Language?.Name ?? string.Empty;

    /// <summary>The site's own class of an object, looking through the stand-in's shared-block subclasses.</summary>
    public static Type GetOriginalType(this object instance)
    {
        var type = instance.GetType();
        return type.Assembly.IsDynamic && type.BaseType != null ? type.BaseType : type;
    }
}
