/*
 * Shared shape of parsed works: raw @type names, modification dates, main entities and parts, all
 * filled by SchemaSerializer.
 */
using System;
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.Schemas
{
    public class CreativeWork : Thing, ICreativeWork
    {
        public Values<int?, DateTime?, DateTimeOffset?> DateModified { get; set; }

        public OneOrMany<ICreativeWork> HasPart { get; set; }

        public OneOrMany<IThing> MainEntity { get; set; }

        public IReadOnlyList<string> JsonLdTypes { get; set; } = Array.Empty<string>();
    }
}
