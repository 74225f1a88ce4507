// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.DataAnnotations;

[AttributeUsage(AttributeTargets.Property)]
public class AllowedTypesAttribute : Attribute
{
    public Type[] AllowedTypes { get; set; } = [];

    public Type[] RestrictedTypes { get; set; } = [];
}
