/*
 * Base schema node with no data; ParseThing uses it for untyped objects.
 */
#nullable enable

namespace Dorvatix.CMS.AiAssistant.Schemas
{
    public class Thing : IThing
    {
    }
}
