// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Core;

public enum PropertyDataType
{
    Number = 0,
    FloatNumber = 1,
    Date = 4,
    String = 5,
    LongString = 6,
    ContentReference = 9,
    Block = 10,
    Json = 11,
    Boolean = 12,
}
