/*
 * Pairs a target CMS property, identified by name, data and owning content, with the source
 * properties its value is built from; each source carries its own owner, raw value and a priority
 * number.
 */
using System.Collections.Generic;
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties;

public class PropertyDataPair
{
    public string TargetPropertyName { get; set; } = string.Empty;
    public PropertyData? TargetPropertyData { get; set; }
    public IContent? OwnerContent { get; set; }

    public ICollection<SourceProperty> SourceProperties { get; set; } = new List<SourceProperty>();

    public class SourceProperty
    {
        public string SourcePropertyName { get; set; } = string.Empty;
        public IContent? OwnerContent { get; set; }
        public object? SourceValue { get; set; }
        public int SourcePriority { get; set; }
    }
}
