// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
namespace EPiServer.Core;

internal static class ContentCloner
{
    /// <summary>Member-wise copy with its own property collection, so edits to the clone stay off the original.</summary>
    public static T Clone<T>(T source) where T : ContentData
    {
        var clone = (T)typeof(object).GetMethod("MemberwiseClone", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!.Invoke(source, null)!;
        var field = typeof(ContentData).GetField("<Property>k__BackingField", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!;
        var copy = new PropertyDataCollection();
        foreach (var p in source.Property) copy.Add(p.CreateWritableClone());
        field.SetValue(clone, copy);
        return clone;
    }
}
