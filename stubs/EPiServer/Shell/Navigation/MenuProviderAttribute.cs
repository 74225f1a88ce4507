// Part of the CMS stand-in (EPiServer.*): marks an IMenuProvider for the edit UI to find.
namespace EPiServer.Shell.Navigation;

[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class MenuProviderAttribute : Attribute
{
}
