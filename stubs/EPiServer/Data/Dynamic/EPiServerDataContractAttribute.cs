// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Data.Dynamic;

[AttributeUsage(AttributeTargets.Class)]
public class EPiServerDataContractAttribute : Attribute
{
}
