/*
 * Adds FAQ converter registrations to the AI assistant builder's service collection and returns
 * the same builder, so calls can be chained.
 */
using Dorvatix.CMS.AiAssistant;
using Microsoft.Extensions.DependencyInjection;

namespace Dorvatix.CMS.AiAssistant.Faqs;

public static class ServiceCollectionExtensions
{
    public static AiAssistantBuilder AddFaqModelConverter<TFaqModelConverter>(this AiAssistantBuilder builder)
        where TFaqModelConverter : class, IFaqModelConverter
    {
        // Each call adds one more IFaqModelConverter singleton, so several converters can be
        // registered together.
        builder.Services.AddSingleton<IFaqModelConverter, TFaqModelConverter>();
        return builder;
    }

    public static AiAssistantBuilder AddDefaultFaqConfiguration(this AiAssistantBuilder builder)
    {
        builder.Services.AddScoped<FaqModelConverterResolver>();
        builder.Services.AddScoped<FaqModelConverterRegistry>();
        // The default FaqModelConverter is added beside any earlier registrations and does not
        // replace them.
        builder.Services.AddSingleton<IFaqModelConverter, FaqModelConverter>();

        return builder;
    }
}
