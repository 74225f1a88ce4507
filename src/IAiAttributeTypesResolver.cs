/*
 * Contract for finding attribute types, either all of them, the abstract ones, those grouped by
 * abstract type, or those for one content issue type.
 */
using System.Collections.Concurrent;

namespace Dorvatix.CMS.AiAssistant;

public interface IAiAttributeTypesResolver
{
    IEnumerable<Type> GetAbstractTypes();
    Dictionary<Type, List<Type>> ResolveByAbstractType();

    IEnumerable<Type> Resolve();

    IEnumerable<Type> ResolveByContentIssueType(int contentIssueType);
}
