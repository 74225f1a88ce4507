/*
 * Carries a resolved FAQ property: its owner, path, language, converters, gadget target and
 * source, and whether it can be written.
 */
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.Faqs;

internal sealed record ResolvedFaqList(
    ContentReference OwnerLink,
    string PropertyPath,
    string Language,
    PropertyData PropertyData,
    IReadOnlyList<IFaqModelConverter> Converters,
    FaqGadgetTarget Target,
    FaqGadgetSource Source,
    bool IsWritable = true);
