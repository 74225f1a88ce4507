/*
 * Base for sitemap checkers; it fixes their Subject to the sitemaps page subject.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Indexing.Sitemap;

internal abstract class SitemapPageIssueCheckerBase : GeneralPageSeoIssueCheckerBase
{
    public override string Subject => SeoSubjects.SitemapsPage;
}
