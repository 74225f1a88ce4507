/*
 * Bundles the inputs for one scan pass over a site: the run id, site profile, site, the shared
 * progress tracker, the set of content references to scan and the check type being run. The
 * constructor always leaves AssessmentTypes non-null, falling back to a one-item collection when
 * no list is passed.
 */
using System.Collections.Generic;
using EPiServer.Core;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.AiTools.Sites;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Scanning.Scanners;

public class AssessmentScannerContext
{
    public AssessmentScannerContext(
        Guid runId,
        SiteProfile siteProfile,
        Site site,
        AssessmentScanStatus scanSiteStatus,
        HashSet<ContentReference> contentReferences,
        AssessmentType assessmentType,
        IReadOnlyCollection<AssessmentType>? assessmentTypes = null)
    {
        RunId = runId;
        AssessmentType = assessmentType;
        // A null assessmentTypes gives a one-element collection holding assessmentType; a supplied
        // collection is stored as given, so it need not contain assessmentType.
        AssessmentTypes = assessmentTypes ?? [assessmentType];
        SiteProfile = siteProfile;
        Site = site;
        ScanSiteStatus = scanSiteStatus;
        ContentReferences = contentReferences;
    }

    public Guid RunId { get; }
    public AssessmentType AssessmentType { get; }

    /// <summary>
    /// All check types that should run for this run.
    /// </summary>
    public IReadOnlyCollection<AssessmentType> AssessmentTypes { get; }
    public SiteProfile SiteProfile { get; }
    public Site Site { get; }
    /// <summary>
    /// Scanned is the only settable property, so the scanning code can stamp the time after
    /// construction while everything else stays fixed.
    /// </summary>
    public DateTimeOffset Scanned { get; set; }
    public AssessmentScanStatus ScanSiteStatus { get; }
    public HashSet<ContentReference> ContentReferences { get; }
}
