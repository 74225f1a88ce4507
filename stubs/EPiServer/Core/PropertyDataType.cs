// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
namespace EPiServer.Core;

public enum PropertyDataType
{
    Boolean,
    Number,
    FloatNumber,
    PageType,
    PageReference,
    Date,
    String,
    LongString,
    Category,
    LinkCollection,
    ContentReference,
    Block,
    Json
}
