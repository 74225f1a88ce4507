/*
 * Decides whether a given type is the declared type of a public instance property on the model
 * class of any registered content type. It walks every content type from the repository, reflects
 * over each model class, and stops at the first match.
 */
using System;
using EPiServer.DataAbstraction;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.IssueScanners;

public class LocalBlockDetector
{
    private readonly IContentTypeRepository contentTypeRepository;

    public LocalBlockDetector(IContentTypeRepository contentTypeRepository)
    {
        this.contentTypeRepository = contentTypeRepository;
    }

    public bool IsUsedAsLocalBlock(Type candidateBlockType)
    {
        // A null candidate is reported as unused rather than throwing.
        if (candidateBlockType == null)
        {
            return false;
        }

        foreach (var contentType in contentTypeRepository.List())
        {
            var consumerModelType = contentType.ModelType;
            // Content types that have no model class cannot be inspected and are skipped.
            if (consumerModelType == null)
            {
                continue;
            }

            var properties = consumerModelType.GetProperties(
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);

            foreach (var prop in properties)
            {
                // The match is exact type equality, so a property declared as a base class, an
                // interface or a list of the candidate does not count.
                if (prop.PropertyType == candidateBlockType)
                {
                    return true;
                }
            }
        }

        return false;
    }
}
