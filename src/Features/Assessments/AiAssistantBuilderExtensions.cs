/*
 * Registers every SEO assessment service, rule and issue checker into the builder's service
 * collection, all with a scoped lifetime. AddAssessments is the public entry point and calls the
 * private AddSeoAssessments. That method wires the shared page services, the general page assessor
 * with its rules and checkers, then the target keyword assessor with its own rules and checkers,
 * and finally the keyword and audit services. Rules and checkers are registered against shared
 * interfaces, so the container keeps every one of them, and a consumer asking for an IEnumerable
 * of that interface receives them all in registration order. Each helper returns the same builder
 * for chaining.
 */
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Apis;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Assessors;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Additional.ContentFreshness;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Additional.OpenGraphs.Existence;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Additional.StructuredData;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Additional.StructuredData.Existence;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Additional.StructuredData.Validation;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Additional.TextToCodeRatio;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Basic.AltText;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Basic.CanonicalLink;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Basic.H1;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Basic.MetaDescriptions;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Basic.MetaDescriptions.Existence;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Basic.MetaDescriptions.Length;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Basic.Titles;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Basic.Titles.Existence;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Basic.Titles.Length;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Content;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Indexing.HttpStatusCode;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Indexing.Nofollow;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Indexing.Noindex;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Indexing.Redirect;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Indexing.Redirect.Count;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Indexing.Redirect.Protocol;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Indexing.Sitemap;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Links.DeadEndPage;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Links.Internal;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Links.Internal.Broken;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Links.Internal.Count;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Links.LinksToNonCanonical;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Readability.Sentence;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Urls;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Apis.GeneratedKeywords;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Apis.TargetKeywords;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Assessors;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Rules;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Rules.Additional.AltText;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Rules.Additional.Subheadings;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Rules.Basic.Content;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Rules.Basic.H1;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Rules.Basic.Titles;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Rules.Basic.Urls;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Rules.Page.Images.AltText;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Seo.Keywords;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Seo.Keywords.TargetKeywords;
using Microsoft.Extensions.DependencyInjection;
using Dorvatix.CMS.AiAssistant.Pages;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments;

public static class AiAssistantBuilderExtensions
{
    /// <summary>
    /// Reached from outside only through AddAssessments. It registers into builder.Services in
    /// place and returns the same builder. Because AddScoped appends, calling it twice adds every
    /// rule and checker twice, and consumers would then see each one twice in their enumerations.
    /// </summary>
    private static AiAssistantBuilder AddSeoAssessments(this AiAssistantBuilder builder)
    {
        IServiceCollection services = builder.Services;

        // Page data, HTML section and link status services; one scoped instance of each is shared
        // by everything resolved within the same scope.
        services.AddScoped<Seo.IPageSeoDataRetriever, Seo.PageSeoDataRetriever>();
        services.AddScoped<IHtmlSectionExtractor, HtmlSectionExtractor>();
        // Registered by its concrete type only, with no interface, so it can be injected only by
        // asking for LinkStatusChecker itself.
        services.AddScoped<Seo.General.Rules.Page.Links.LinkStatusChecker>();
        
        // The general page assessor is bound to its interface, while GeneralSeoAssessmentService
        // below is registered as a concrete class and must be requested by that type.
        services.AddScoped<IGeneralPageSeoAssessor, GeneralPageSeoAssessor>();

        services.AddScoped<GeneralSeoAssessmentService>();
        
        // Each rule is followed by the checkers of its area, but the registration records no
        // pairing between them. Rules all go into the IGeneralPageSeoAssessmentRule collection and
        // checkers into the IGeneralPageSeoIssueChecker collection, each ordered by these calls.
        builder.AddGeneralPageSeoAssessmentRule<TitlePageAssessmentRule>();
        // The title area adds three checkers; moving or removing a line here changes which
        // checkers run and the order in which an enumeration yields them.
        builder.AddGeneralPageSeoIssueChecker<TitleMissingChecker>();
        builder.AddGeneralPageSeoIssueChecker<TitleMultipleExistChecker>();
        builder.AddGeneralPageSeoIssueChecker<TitleLengthChecker>();

        builder.AddGeneralPageSeoAssessmentRule<MetaDescriptionPageAssessmentRule>();
        builder.AddGeneralPageSeoIssueChecker<MetaDescriptionMissingChecker>();
        builder.AddGeneralPageSeoIssueChecker<MetaDescriptionMultipleExistChecker>();
        builder.AddGeneralPageSeoIssueChecker<MetaDescriptionLengthChecker>();

        builder.AddGeneralPageSeoAssessmentRule<H1ExistencePageAssessmentRule>();
        builder.AddGeneralPageSeoIssueChecker<H1MissingOrEmptyChecker>();

        builder.AddGeneralPageSeoAssessmentRule<ContentPageAssessmentRule>();
        builder.AddGeneralPageSeoIssueChecker<ContentLengthChecker>();

        builder.AddGeneralPageSeoAssessmentRule<AltTextPageAssessmentRule>();
        builder.AddGeneralPageSeoIssueChecker<AltTextMissingOrEmptyChecker>();

        builder.AddGeneralPageSeoAssessmentRule<CanonicalLinkPageAssessmentRule>();
        builder.AddGeneralPageSeoIssueChecker<CanonicalLinkChecker>();

        builder.AddGeneralPageSeoAssessmentRule<OpenGraphExistencePageAssessmentRule>();
        builder.AddGeneralPageSeoIssueChecker<OpenGraphMissingOrEmptyChecker>();

        builder.AddGeneralPageSeoAssessmentRule<StructuredDataPageAssessmentRule>();
        builder.AddGeneralPageSeoIssueChecker<StructuredDataExistenceChecker>();
        builder.AddGeneralPageSeoIssueChecker<StructuredDataInvalidChecker>();

        builder.AddGeneralPageSeoAssessmentRule<UrlPageAssessmentRule>();
        builder.AddGeneralPageSeoIssueChecker<UrlChecker>();
        
        builder.AddGeneralPageSeoAssessmentRule<TextToCodeRatioPageAssessmentRule>();
        builder.AddGeneralPageSeoIssueChecker<TextToCodeRatioChecker>();
        
        builder.AddGeneralPageSeoAssessmentRule<SentencePageAssessmentRule>();
        builder.AddGeneralPageSeoIssueChecker<SentencePageLengthChecker>();
        
        builder.AddGeneralPageSeoAssessmentRule<InternalLinkPageAssessmentRule>();
        builder.AddGeneralPageSeoIssueChecker<InternalLinkCountChecker>();
        builder.AddGeneralPageSeoIssueChecker<InternalLinkBrokenChecker>();
        
        builder.AddGeneralPageSeoAssessmentRule<LinksToNonCanonicalPageAssessmentRule>();
        builder.AddGeneralPageSeoIssueChecker<LinksToNonCanonicalChecker>();
        
        builder.AddGeneralPageSeoAssessmentRule<DeadEndPagePageAssessmentRule>();
        builder.AddGeneralPageSeoIssueChecker<DeadEndPageChecker>();
        
        builder.AddGeneralPageSeoAssessmentRule<ContentFreshnessPageAssessmentRule>();
        builder.AddGeneralPageSeoIssueChecker<ContentFreshnessChecker>();

        // Keyword side: a separate assessor and separate interfaces, so these rules and checkers
        // never mix with the general page collections above.
        services.AddScoped<ITargetKeywordSeoAssessor, TargetKeywordSeoAssessor>();
        
        // Qualified through the TargetKeywords API namespace and registered as a concrete class.
        services.AddScoped<Seo.Keywords.Apis.TargetKeywords.KeywordSeoAssessmentService>();

        // Seven keyword rule and checker pairs follow, added to the
        // ITargetKeywordSeoAssessmentRule and ITargetKeywordSeoIssueChecker collections in this
        // order.
        builder.AddTargetKeywordSeoAssessmentRule<TitleKeywordAssessmentRule>();
        builder.AddTargetKeywordSeoIssueChecker<TitleKeywordChecker>();
        
        builder.AddTargetKeywordSeoAssessmentRule<H1KeywordAssessmentRule>();
        builder.AddTargetKeywordSeoIssueChecker<H1KeywordChecker>();
        
        builder.AddTargetKeywordSeoAssessmentRule<UrlKeywordAssessmentRule>();
        builder.AddTargetKeywordSeoIssueChecker<UrlKeywordChecker>();
        
        builder.AddTargetKeywordSeoAssessmentRule<BeginningContentKeywordAssessmentRule>();
        builder.AddTargetKeywordSeoIssueChecker<BeginningContentKeywordChecker>();
    
        builder.AddTargetKeywordSeoAssessmentRule<ContentKeywordAssessmentRule>();
        builder.AddTargetKeywordSeoIssueChecker<ContentKeywordChecker>();
        
        builder.AddTargetKeywordSeoAssessmentRule<SubheadingKeywordAssessmentRule>();
        builder.AddTargetKeywordSeoIssueChecker<SubheadingKeywordChecker>();
        
        builder.AddTargetKeywordSeoAssessmentRule<AltTextKeywordAssessmentRule>();
        builder.AddTargetKeywordSeoIssueChecker<AltTextKeywordChecker>();
        
        // These indexing rules go back into the general page collections even though they appear
        // after the keyword block, so they come last in the general enumerations, after
        // ContentFreshness.
        builder.AddGeneralPageSeoAssessmentRule<NofollowPageAssessmentRule>();
        builder.AddGeneralPageSeoIssueChecker<NofollowChecker>();
        
        builder.AddGeneralPageSeoAssessmentRule<NoindexPageAssessmentRule>();
        builder.AddGeneralPageSeoIssueChecker<NoindexChecker>();
        
        builder.AddGeneralPageSeoAssessmentRule<RedirectPageAssessmentRule>();
        builder.AddGeneralPageSeoIssueChecker<RedirectCountChecker>();
        builder.AddGeneralPageSeoIssueChecker<ProtocolChecker>();
        
        builder.AddGeneralPageSeoAssessmentRule<SitemapPageAssessmentRule>();
        builder.AddGeneralPageSeoIssueChecker<SitemapChecker>();

        builder.AddGeneralPageSeoAssessmentRule<HttpStatusCodePageAssessmentRule>();
        builder.AddGeneralPageSeoIssueChecker<HttpStatusCodeChecker>();
        
        // Keyword data services: generated keywords, target keyword CSV import with its parser,
        // and target keyword access, each bound to its interface.
        services.AddScoped<IGeneratedKeywordService, GeneratedKeywordService>();
        
        services.AddScoped<ITargetKeywordImportService, TargetKeywordImportService>();
        services.AddScoped<ITargetKeywordImportCsvParser, TargetKeywordImportCsvParser>();
        
        services.AddScoped<ITargetKeywordService, TargetKeywordService>();
        
        // IAuditPageService is imported from the Pages namespace but registered here with the rest
        // of the assessments.
        services.AddScoped<IAuditPageService, AuditPageService>();

        return builder;
    }
    
    /// <summary>
    /// Public entry point that adds the SEO assessments and returns the same builder.
    /// </summary>
    public static AiAssistantBuilder AddAssessments(this AiAssistantBuilder builder)
    {
        // Content assessments
        builder.AddSeoAssessments();

        return builder;
    }

    /// <summary>
    /// Adds TIssueChecker as a scoped IGeneralPageSeoIssueChecker. Being public, it lets code
    /// outside this file add its own checkers the same way; if called after AddAssessments, they
    /// join the same enumeration after the built-in ones.
    /// </summary>
    public static AiAssistantBuilder AddGeneralPageSeoIssueChecker<TIssueChecker>(this AiAssistantBuilder builder)
        where TIssueChecker : class, IGeneralPageSeoIssueChecker
    {
        // AddScoped appends rather than replaces, so each call adds another checker. The type's
        // constructor dependencies must be registered too, or resolving the collection throws.
        builder.Services.AddScoped<IGeneralPageSeoIssueChecker, TIssueChecker>();
        return builder;
    }
    
    /// <summary>
    /// Same pattern for general page rules, adding to the IGeneralPageSeoAssessmentRule collection.
    /// </summary>
    public static AiAssistantBuilder AddGeneralPageSeoAssessmentRule<TAssessmentRule>(this AiAssistantBuilder builder)
        where TAssessmentRule : class, IGeneralPageSeoAssessmentRule
    {
        builder.Services.AddScoped<IGeneralPageSeoAssessmentRule, TAssessmentRule>();
        return builder;
    }

    /// <summary>
    /// Keyword counterpart of the checker helper, adding to the ITargetKeywordSeoIssueChecker
    /// collection.
    /// </summary>
    public static AiAssistantBuilder AddTargetKeywordSeoIssueChecker<TIssueChecker>(this AiAssistantBuilder builder)
        where TIssueChecker : class, ITargetKeywordSeoIssueChecker
    {
        builder.Services.AddScoped<ITargetKeywordSeoIssueChecker, TIssueChecker>();
        return builder;
    }
    
    /// <summary>
    /// Keyword counterpart of the rule helper, adding to the ITargetKeywordSeoAssessmentRule
    /// collection.
    /// </summary>
    public static AiAssistantBuilder AddTargetKeywordSeoAssessmentRule<TAssessmentRule>(this AiAssistantBuilder builder)
        where TAssessmentRule : class, ITargetKeywordSeoAssessmentRule
    {
        builder.Services.AddScoped<ITargetKeywordSeoAssessmentRule, TAssessmentRule>();
        return builder;
    }
}
