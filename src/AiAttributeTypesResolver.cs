/*
 * Maps content-issue codes and four marker interfaces to the attribute classes that implement
 * them. GetAbstractTypes lists the interfaces, and ResolveByAbstractType turns them into a
 * dictionary from each interface to the AiAssistantAttribute implementations that TypeHelpers
 * finds. That dictionary is built once and reused by Resolve and ResolveByContentIssueType. A
 * content-issue code first passes through a switch to pick its interface, so a code with no entry
 * yields an empty sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dorvatix.CMS.AiAssistant.Helpers;

namespace Dorvatix.CMS.AiAssistant;

public class AiAttributeTypesResolver : IAiAttributeTypesResolver
{
    /// <summary>
    /// Static, so every instance and subclass shares one cache, built by whichever call runs first
    /// and never rebuilt. A subclass's GetAbstractTypes override only counts if its call is the one
    /// that builds it.
    /// </summary>
    private static Dictionary<Type, List<Type>> _allTypesDictionary;

    public virtual IEnumerable<Type> GetAbstractTypes()
    {
        yield return typeof(IAiAltTextGeneratorAttribute);
        yield return typeof(IAiMetaTitleGeneratorAttribute);
        yield return typeof(IAiMetaDescriptionGeneratorAttribute);
        yield return typeof(IAiFaqsGeneratorAttribute);
    }

    public virtual Dictionary<Type, List<Type>> ResolveByAbstractType()
    {
        if (_allTypesDictionary is not null)
        {
            return _allTypesDictionary;
        }

        Dictionary<Type, List<Type>> allTypesDictionary = [];

        foreach (Type abstractType in GetAbstractTypes())
        {
            // If an interface were listed twice, this lookup makes its implementations append to
            // the existing list.
            if (!allTypesDictionary.TryGetValue(abstractType, out List<Type> implementationTypes))
            {
                implementationTypes = [];
                allTypesDictionary.Add(abstractType, implementationTypes);
            }

            // Distinct removes repeats within one lookup only, not across lists.
            implementationTypes.AddRange(
                TypeHelpers.GetImplementationTypes<AiAssistantAttribute>(abstractType).Distinct());
        }

        return Interlocked.CompareExchange(ref _allTypesDictionary, allTypesDictionary, null) ?? allTypesDictionary;
    }

    /// <summary>
    /// Yields every list in dictionary order, with no de-duplication across interfaces.
    /// </summary>
    public virtual IEnumerable<Type> Resolve()
    {
        foreach (KeyValuePair<Type, List<Type>> resolved in ResolveByAbstractType())
        {
            foreach (Type type in resolved.Value)
            {
                yield return type;
            }
        }
    }

    /// <summary>
    /// Yields nothing both for an unmapped code and for an interface missing from the cache.
    /// </summary>
    public virtual IEnumerable<Type> ResolveByContentIssueType(int contentIssueType)
    {
        Type abstractType = ResolveAbstractTypeByContentIssueType(contentIssueType);
        if (abstractType is null)
        {
            yield break;
        }

        if (!ResolveByAbstractType().TryGetValue(abstractType, out List<Type> implementationTypes))
        {
            yield break;
        }

        foreach (Type type in implementationTypes)
        {
            yield return type;
        }
    }

    protected virtual Type ResolveAbstractTypeByContentIssueType(int contentIssueType)
    {
        // Example: 2 gives the meta-description interface, while 3 or 5 give null, so
        // ResolveByContentIssueType(3) yields no types.
        Type abstractType = contentIssueType switch
        {
            0 => typeof(IAiAltTextGeneratorAttribute),
            1 => typeof(IAiMetaTitleGeneratorAttribute),
            2 => typeof(IAiMetaDescriptionGeneratorAttribute),
            4 => typeof(IAiFaqsGeneratorAttribute),
            _ => null
        };
        return abstractType;
    }
}
