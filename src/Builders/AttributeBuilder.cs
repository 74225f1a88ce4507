/*
 * Turns a property selector plus an attribute type into property configurations for the content
 * types the selector applies to, and registers each one. Use resolves the content types and builds
 * the dotted property path once. It then creates one configuration per type that the content type
 * repository loads. It returns those configurations wrapped in an AttributePropertyBuilder, so
 * later Configure calls set values on these same objects.
 */
using System.Linq;
using System.Linq.Expressions;
using Dorvatix.CMS.AiAssistant.PropertyConfigurations;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Framework.TypeScanner;
using EPiServer.ServiceLocation;

namespace Dorvatix.CMS.AiAssistant.Builders;

public class AttributeBuilder<TContent, TProperty>
{
    private readonly Expression<Func<TContent, TProperty>> _contentPropertySelector;

    public AttributeBuilder(Expression<Func<TContent, TProperty>> contentPropertySelector)
    {
        _contentPropertySelector = contentPropertySelector;
    }

    public AttributePropertyBuilder<TContent, TProperty, TAttribute> Use<TAttribute>()
    {
        Type contentType = typeof(TContent);
        Type aiAssistantAttributeType = typeof(TAttribute);
        Type mediaDataType = typeof(MediaData);

        IEnumerable<Type> relatedContentTypes = GetRelatedContentTypes(contentType);

        // Relies on ServiceLocator.Current, so Use works only once the CMS service container is
        // available.
        IContentTypeRepository contentTypeRepository = ServiceLocator.Current.GetInstance<IContentTypeRepository>();

        List<PropertyConfiguration> propertyConfigs = [];

        string? fullPropertyPath = GetFullPropertyPath(_contentPropertySelector);

        foreach (Type relatedContentType in relatedContentTypes)
        {
            ContentType? contentTypeInfo = contentTypeRepository.Load(relatedContentType);

            // A type for which the repository returns null gets no configuration and is not
            // registered.
            if (contentTypeInfo is null)
            {
                continue;
            }

            PropertyConfiguration config = new()
            {
                ModelType = contentTypeInfo.ModelType,
                TargetPropertyName = fullPropertyPath,
                ContentTypeId = contentTypeInfo.ID,
                ContentTypeGuid = contentTypeInfo.GUID,
                AttributeType = aiAssistantAttributeType,
                IsMediaData = mediaDataType.IsAssignableFrom(relatedContentType)
            };

            propertyConfigs.Add(config);
            // Each configuration is registered as soon as it is built, before any Configure call
            // runs.
            PropertyConfigurationRegistry.Register(config);
        }

        return new AttributePropertyBuilder<TContent, TProperty, TAttribute>(propertyConfigs);
    }

    /// <summary>
    /// For a concrete type, yields just that type. For an abstract type, yields once each scanned
    /// class assignable to it, which already covers types further down the hierarchy.
    /// </summary>
    public static IEnumerable<Type> GetRelatedContentTypes(Type contentType)
    {
        if (contentType.IsAbstract)
        {
            ITypeScannerLookup typeScannerLookup = ServiceLocator.Current.GetInstance<ITypeScannerLookup>();

            foreach (Type typeInRegistry in typeScannerLookup.AllTypes)
            {
                if (!typeInRegistry.IsClass || !contentType.IsAssignableFrom(typeInRegistry) || typeInRegistry == contentType)
                {
                    continue;
                }

                yield return typeInRegistry;
            }
        }
        else
        {
            yield return contentType;
        }
    }

    /// <summary>
    /// Walks member accesses from the outside in. For x =&gt; x.Block.Heading, Heading is inserted
    /// first and Block is then inserted in front of it, giving "Block.Heading". The walk stops at
    /// the parameter. A body that is not a member access gives an empty string.
    /// </summary>
    public static string? GetFullPropertyPath(Expression<Func<TContent, TProperty>> expression)
    {
        List<string> names = [];
        Expression? body = expression.Body;

        while (body is MemberExpression memberExpression)
        {
            names.Insert(0, memberExpression.Member.Name);
            body = memberExpression.Expression;
        }

        return string.Join(".", names);
    }
}
