// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
namespace EPiServer.Framework;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class ModuleDependencyAttribute : Attribute
{
    public ModuleDependencyAttribute(params Type[] dependencies) => Dependencies = dependencies;

    public Type[] Dependencies { get; }
}
