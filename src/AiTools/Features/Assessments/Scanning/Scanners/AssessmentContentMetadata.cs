/*
 * Builds the identity, saved time and version number sent with a page scan. The time and version
 * come from the published version of the content in the given language.
 */
using System;
using System.Globalization;
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Scanning.Scanners;

internal sealed record AssessmentContentMetadata(
    string ContentId,
    DateTimeOffset? ChangedDate,
    string ContentVersion)
{
    public static AssessmentContentMetadata FromContent(
        IContent content,
        string language,
        IContentVersionRepository contentVersionRepository)
    {
        var reference = content.ContentLink;
        // Throws when the language has no published version, so no metadata exists for pages that
        // are unpublished in that language.
        var publishedVersion = contentVersionRepository.LoadPublished(reference.ToReferenceWithoutVersion(), language)
            ?? throw new InvalidOperationException($"No published version found for {reference} in language '{language}'.");
        // Without a GUID, the version-less reference string is used instead.
        var stableContentId = content.ContentGuid == Guid.Empty
            ? reference.ToReferenceWithoutVersion().ToString()
            : content.ContentGuid.ToString("D");

        var workId = publishedVersion.ContentLink.WorkID;
        var contentVersion = workId > 0
            ? workId.ToString(CultureInfo.InvariantCulture)
            : null;

        // A default Saved value yields null rather than a year-one timestamp.
        DateTimeOffset? changedDate = publishedVersion.Saved == default
            ? null
            : new DateTimeOffset(publishedVersion.Saved.ToUniversalTime());

        // The language is lower-cased, so a GUID with language "en-GB" gives "<guid>:en-gb".
        return new AssessmentContentMetadata(
            ContentId: $"{stableContentId}:{language.ToLowerInvariant()}",
            ChangedDate: changedDate,
            ContentVersion: contentVersion);
    }
}
