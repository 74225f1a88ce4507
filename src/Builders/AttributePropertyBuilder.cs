/*
 * Sets values on the configurations that AttributeBuilder.Use created, matching each attribute
 * member by name to a PropertyConfiguration property.
 */
using System.Linq.Expressions;
using System.Reflection;
using Dorvatix.CMS.AiAssistant.PropertyConfigurations;

namespace Dorvatix.CMS.AiAssistant.Builders;

public class AttributePropertyBuilder<TContentType, TProperty, TAttribute>
{
    private readonly IEnumerable<PropertyConfiguration> _propertyConfigurations;

    public AttributePropertyBuilder(IEnumerable<PropertyConfiguration> propertyConfigurations)
    {
        _propertyConfigurations = propertyConfigurations;
    }

    /// <summary>
    /// Only the member name of the selector is used. A name with no writable match on
    /// PropertyConfiguration is silently ignored, and a selector body that is not a member access
    /// makes the cast throw.
    /// </summary>
    public AttributePropertyBuilder<TContentType, TProperty, TAttribute> Configure<TValue>(
        Expression<Func<TAttribute, TValue>> propertySelector, TValue value)
    {
        string propertyName = ((MemberExpression)propertySelector.Body).Member.Name;

        PropertyInfo? property = typeof(PropertyConfiguration).GetProperty(propertyName);

        if (property is null || !property.CanWrite)
        {
            return this;
        }

        foreach (PropertyConfiguration config in _propertyConfigurations)
        {
            property.SetValue(config, value);
        }

        return this;
    }
}
