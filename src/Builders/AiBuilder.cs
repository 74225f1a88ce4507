/*
 * Starts the fluent chain that attaches AI settings to a content type.
 */
namespace Dorvatix.CMS.AiAssistant.Builders;

public static class AiBuilder
{
    public static ContentTypeBuilder<TContentType> ForContentType<TContentType>()
    {
        return new ContentTypeBuilder<TContentType>();
    }
}
