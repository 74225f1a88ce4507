/*
 * Registers the assessment site, page, rule-result and scanning services, all with scoped
 * lifetime, so each scope gets its own instances.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Pages;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.RuleResults;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Scanning;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Scanning.Scanners;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Sites;
using Microsoft.Extensions.DependencyInjection;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments;

public static class AiToolsAssessmentBuilderExtensions
{
    /// <summary>
    /// Internal, so it can only be called on the builder from within this assembly.
    /// </summary>
    internal static void AddAiToolsAssessments(this AiAssistantBuilder builder)
    {
        builder.Services.AddScoped<AssessmentScanner>();
        // The HTTP client is registered as itself, and both client interfaces forward to that
        // registration. Within one scope, IAnalyzerAssessmentClient and
        // IPagedAnalyzerAssessmentClient therefore resolve to the same instance.
        builder.Services.AddScoped<HttpAnalyzerAssessmentClient>();
        builder.Services.AddScoped<IAnalyzerAssessmentClient>(serviceProvider =>
            serviceProvider.GetRequiredService<HttpAnalyzerAssessmentClient>());
        builder.Services.AddScoped<IPagedAnalyzerAssessmentClient>(serviceProvider =>
            serviceProvider.GetRequiredService<HttpAnalyzerAssessmentClient>());
        builder.Services.AddScoped<IAnalyzerScanRunClient, HttpAnalyzerScanRunClient>();
        builder.Services.AddScoped<IAssessmentPageScannerRegistry, AssessmentPageScannerRegistry>();
        builder.Services.AddScoped<IAssessmentPageScannerClient, HttpAssessmentPageScannerClient>();
        // Four implementations share IAssessmentPageScanner. Resolving an IEnumerable of it yields
        // all four in this order, while resolving a single IAssessmentPageScanner gives the last
        // one registered, SecurityPageScanner.
        builder.Services.AddScoped<IAssessmentPageScanner, SeoPageScanner>();
        builder.Services.AddScoped<IAssessmentPageScanner, AccessibilityPageScanner>();
        builder.Services.AddScoped<IAssessmentPageScanner, PerformancePageScanner>();
        builder.Services.AddScoped<IAssessmentPageScanner, SecurityPageScanner>();
        builder.Services.AddScoped<IAssessmentScannerService, AssessmentScannerService>();
        builder.Services.AddScoped<IAssessmentSiteService, AssessmentSiteService>();
        builder.Services.AddScoped<IAssessmentPageService, AssessmentPageService>();
        builder.Services.AddScoped<IAssessmentRuleResultService, AssessmentRuleResultService>();
    }
}
