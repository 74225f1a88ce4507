/*
 * Second step of the fluent chain: picks the content property that the next builder creates
 * configurations for.
 */
using System.Linq.Expressions;

namespace Dorvatix.CMS.AiAssistant.Builders;

public class ContentTypeBuilder<TContent>
{
    public AttributeBuilder<TContent, TProperty> With<TProperty>(
        Expression<Func<TContent, TProperty>> contentPropertyExpression)
    {
        return new AttributeBuilder<TContent, TProperty>(contentPropertyExpression);
    }
}
