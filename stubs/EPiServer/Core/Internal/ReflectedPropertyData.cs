// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using System.Reflection;

namespace EPiServer.Core.Internal;

/// <summary>A site property of a content object, read and written through its CLR property.</summary>
public class ReflectedPropertyData(object owner, PropertyInfo property) : PropertyData
{
    public override object Value { get => property.GetValue(owner)!; set => property.SetValue(owner, value); }

    public override Type PropertyValueType => property.PropertyType;

    public override PropertyDataType Type => TypeOf(property.PropertyType, property);

    public static PropertyDataType TypeOf(Type type, PropertyInfo? property = null)
    {
        if (type == typeof(string))
        {
            var hint = property?.GetCustomAttributes().FirstOrDefault(a => a.GetType().Name == "UIHintAttribute");
            return hint?.GetType().GetProperty("UIHint")?.GetValue(hint) is "Textarea" or "textarea" ? PropertyDataType.LongString : PropertyDataType.String;
        }
        if (type == typeof(XhtmlString) || type == typeof(ContentArea)) return PropertyDataType.LongString;
        if (type == typeof(ContentReference) || type == typeof(Url)) return type == typeof(Url) ? PropertyDataType.LongString : PropertyDataType.ContentReference;
        if (typeof(BlockData).IsAssignableFrom(type)) return PropertyDataType.Block;
        if (type == typeof(int)) return PropertyDataType.Number;
        if (type == typeof(double) || type == typeof(decimal) || type == typeof(float)) return PropertyDataType.FloatNumber;
        if (type == typeof(DateTime) || type == typeof(DateTime?)) return PropertyDataType.Date;
        if (type == typeof(bool)) return PropertyDataType.Boolean;
        return PropertyDataType.Json;
    }
}
