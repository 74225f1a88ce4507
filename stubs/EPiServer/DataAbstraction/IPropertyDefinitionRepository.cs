// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.DataAbstraction;

public interface IPropertyDefinitionRepository
{
    PropertyDefinition? Load(int id);
}
