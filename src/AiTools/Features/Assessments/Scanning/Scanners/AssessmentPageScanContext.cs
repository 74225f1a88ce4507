/*
 * Carries everything one page scan needs: the site and profile, the content reference and
 * language, the public URL, the HTTP status the page finally answered with, and optional identity
 * and version fields that the HTTP client copies into the scan request.
 */
using System;
using System.Net;
using Dorvatix.CMS.AiAssistant.AiTools.Sites;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Scanning.Scanners;

public sealed class AssessmentPageScanContext
{
    /// <summary>
    /// Optional values stay null, except the page name, which becomes an empty string.
    /// </summary>
    public AssessmentPageScanContext(
        Site site,
        SiteProfile siteProfile,
        ContentReference contentReference,
        string language,
        string publicUrl,
        HttpStatusCode finalStatusCode,
        Guid issuePageId,
        string pageName = null,
        string scanId = null,
        string contentId = null,
        DateTimeOffset? changedDate = null,
        string contentVersion = null,
        string etag = null,
        string uiLanguage = null)
    {
        UiLanguage = uiLanguage;
        ScanId = scanId;
        ContentId = contentId;
        ChangedDate = changedDate;
        ContentVersion = contentVersion;
        Etag = etag;

        Site = site;
        SiteProfile = siteProfile;
        ContentReference = contentReference;
        Language = language;
        PublicUrl = publicUrl;
        FinalStatusCode = finalStatusCode;
        IssuePageId = issuePageId;
        PageName = pageName ?? string.Empty;
    }

    /// <summary>
    /// When this is null, the HTTP client sends the localization service's current UI language
    /// instead.
    /// </summary>
    public string UiLanguage { get; }
    public string ScanId { get; }
    public string ContentId { get; }
    public DateTimeOffset? ChangedDate { get; }
    public string ContentVersion { get; }
    public string Etag { get; }
    public Site Site { get; }
    public SiteProfile SiteProfile { get; }
    public ContentReference ContentReference { get; }
    public string Language { get; }
    public string PublicUrl { get; }
    /// <summary>
    /// Sent to the service as its integer value, for example 404 for NotFound.
    /// </summary>
    public HttpStatusCode FinalStatusCode { get; }
    public Guid IssuePageId { get; }
    public string PageName { get; }
}
