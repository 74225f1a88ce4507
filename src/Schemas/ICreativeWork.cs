/*
 * A schema-style creative work: DateModified may hold an int, DateTime or DateTimeOffset, and
 * HasPart nests further works.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.Schemas;

public interface ICreativeWork : IThing
{
    Values<int?, DateTime?, DateTimeOffset?> DateModified { get; set; }
    OneOrMany<ICreativeWork> HasPart { get; set; }
    OneOrMany<IThing> MainEntity { get; set; }
}
