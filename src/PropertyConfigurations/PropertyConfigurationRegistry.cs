/*
 * Holds every PropertyConfiguration in one static list. Register appends in call order without
 * checking for duplicates, and PropertyConfigurations returns that same live list.
 */
using System.Collections.Concurrent;

namespace Dorvatix.CMS.AiAssistant.PropertyConfigurations;

public static class PropertyConfigurationRegistry
{
    private static readonly List<PropertyConfiguration> _propertyConfigurations = [];

    public static List<PropertyConfiguration> PropertyConfigurations => _propertyConfigurations;

    public static void Register(PropertyConfiguration propertyConfiguration)
    {
        _propertyConfigurations.Add(propertyConfiguration);
    }
}
