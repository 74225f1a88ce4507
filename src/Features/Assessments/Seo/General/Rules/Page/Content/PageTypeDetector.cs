/*
 * Works out one page kind from a page's structured-data nodes by walking each node and its main
 * entities and parts. Each node's JSON-LD types map to a kind, and the kind with the highest
 * priority is kept. When a node's types map to nothing, its interface type decides instead. A
 * visited set shared across the whole walk makes each node count once and stops loops in the
 * graph. Example: a WebPage root whose main entity is an FAQPage yields Faq, because Faq ranks 5
 * and Standard ranks 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvatix.CMS.AiAssistant.Schemas;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Content;

/// <summary>
/// Detects <see cref="DetectedPageType"/> from schema creative work nodes.
/// </summary>
internal static class PageTypeDetector
{
    /// <summary>
    /// Maps JSON-LD @type values to detected page types. Case-insensitive.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, DetectedPageType> _pageTypes =
        new Dictionary<string, DetectedPageType>(StringComparer.OrdinalIgnoreCase)
        {
            // Article family
            ["Article"] = DetectedPageType.Article,
            ["NewsArticle"] = DetectedPageType.Article,
            ["BlogPosting"] = DetectedPageType.Article,
            ["TechArticle"] = DetectedPageType.Article,

            // Product family
            ["Product"] = DetectedPageType.Product,
            ["ProductModel"] = DetectedPageType.Product,
            ["IndividualProduct"] = DetectedPageType.Product,
            ["ProductGroup"] = DetectedPageType.Product,

            // Category / listing
            ["CollectionPage"] = DetectedPageType.Category,
            ["ProductCollection"] = DetectedPageType.Category,

            // FAQ
            ["FAQPage"] = DetectedPageType.Faq,
            ["QAPage"] = DetectedPageType.Faq,

            // Standard
            ["WebPage"] = DetectedPageType.Standard,
            ["AboutPage"] = DetectedPageType.Standard,
            ["ProfilePage"] = DetectedPageType.Standard,
            ["Event"] = DetectedPageType.Standard,
            ["Course"] = DetectedPageType.Standard,
            ["Recipe"] = DetectedPageType.Standard,

            // Excluded (non-indexable)
            ["ContactPage"] = DetectedPageType.Excluded,
            ["CheckoutPage"] = DetectedPageType.Excluded,
            ["SearchResultsPage"] = DetectedPageType.Excluded,
            ["MediaGallery"] = DetectedPageType.Excluded,
        };

    /// <summary>
    /// Detects the page type from a collection of schema creative work nodes.
    /// Inspects both the nodes and their children (recursively) since the root
    /// might be just a <see cref="CreativeWork"/> fallback with the actual type in a child.
    /// </summary>
    /// <param name="creativeWorks">The schema creative work nodes from the page.</param>
    /// <returns>The detected page type, or <see cref="DetectedPageType.Unknown"/> if no matching type is found.</returns>
    public static DetectedPageType Detect(IEnumerable<ICreativeWork> creativeWorks)
    {
        // A null sequence throws. An empty one returns Unknown.
        ArgumentNullException.ThrowIfNull(creativeWorks);

        DetectedPageType result = DetectedPageType.Unknown;
        // One set serves all roots, so a node reachable from two roots, or from itself, is scored
        // only on its first visit.
        HashSet<ICreativeWork> visited = [];

        foreach (ICreativeWork creativeWork in creativeWorks)
        {
            DetectedPageType detected = Detect(creativeWork, visited);
            result = GetHigherPriority(result, detected);
        }

        return result;
    }

    private static DetectedPageType Detect(ICreativeWork creativeWork, ISet<ICreativeWork> visited)
    {
        // A revisit returns Unknown, which has priority 0 and so never replaces a result.
        if (!visited.Add(creativeWork))
        {
            return DetectedPageType.Unknown;
        }

        // Only the concrete CreativeWork exposes JsonLdTypes. Other implementations start at
        // Unknown.
        DetectedPageType selfType = creativeWork is CreativeWork node
            ? DetectJsonLdTypes(node.JsonLdTypes)
            : DetectedPageType.Unknown;

        if (selfType is DetectedPageType.Unknown)
        {
            // This fallback is used only when no listed JSON-LD type matched. IArticle is tested
            // before IWebPage, so a node implementing both counts as Article.
            selfType = creativeWork switch
            {
                IArticle => DetectedPageType.Article,
                IWebPage => DetectedPageType.Standard,
                _ => DetectedPageType.Unknown,
            };
        }

        // Main entities that are not creative works are skipped. Each child's kind is merged into
        // this node's kind by the same priority rule.
        foreach (ICreativeWork child in creativeWork.MainEntity.OfType<ICreativeWork>()
            .Concat(creativeWork.HasPart))
        {
            DetectedPageType childType = Detect(child, visited);
            selfType = GetHigherPriority(selfType, childType);
        }

        return selfType;
    }

    private static DetectedPageType DetectJsonLdTypes(IEnumerable<string> jsonLdTypes)
    {
        DetectedPageType result = DetectedPageType.Unknown;

        foreach (string jsonLdType in jsonLdTypes)
        {
            // Trimming and the case-insensitive dictionary make " blogposting" map to Article.
            // Types not in the table are ignored, so a node typed only "Thing" adds nothing
            // through this path.
            if (_pageTypes.TryGetValue(jsonLdType.Trim(), out DetectedPageType matched))
            {
                result = GetHigherPriority(result, matched);
            }
        }

        return result;
    }

    /// <summary>
    /// Returns the higher priority page type between the current and candidate.
    /// Excluded types always take precedence since non-indexable pages must be identified first.
    /// </summary>
    private static DetectedPageType GetHigherPriority(DetectedPageType current, DetectedPageType candidate)
    {
        // Strict greater-than keeps the current kind on a tie. Each kind has its own priority, so
        // a tie only happens between equal kinds.
        if (GetPriority(candidate) > GetPriority(current))
        {
            return candidate;
        }

        return current;
    }

    /// <summary>
    /// Excluded outranks everything, so one non-indexable type anywhere in the graph marks the
    /// whole page Excluded, for example CheckoutPage under a Product. Unknown and any unlisted
    /// value rank 0.
    /// </summary>
    private static int GetPriority(DetectedPageType pageType) =>
        pageType switch
        {
            DetectedPageType.Excluded => 6,
            DetectedPageType.Faq => 5,
            DetectedPageType.Category => 4,
            DetectedPageType.Product => 3,
            DetectedPageType.Article => 2,
            DetectedPageType.Standard => 1,
            _ => 0,
        };
}
