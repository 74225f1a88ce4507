/*
 * Gives keyword services a shared way to find the audit page record for a content item and
 * language, and to create that record when none exists.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Apis;

internal abstract class KeywordServiceBase
{
	private readonly IAuditPageRepository _auditPageRepository;

	protected KeywordServiceBase(IAuditPageRepository auditPageRepository)
	{
		_auditPageRepository = auditPageRepository;
	}

	public async Task<AuditPage> GetOrCreateAuditPageAsync(ContentReference contentReference, string language, CancellationToken cancellationToken = default)
	{
		// The lookup key is content ID, language and provider name, the same three values stored
		// on a newly created record.
		var auditPage = await _auditPageRepository.GetAsync(
			contentReference.ID,
			language,
			contentReference.ProviderName,
			cancellationToken);

		if (auditPage == null)
		{
			auditPage = new AuditPage
			{
				PageId = contentReference.ID,
				Language = language,
				ProviderName = contentReference.ProviderName
			};

			// The ID returned by the insert is copied onto the new object, so callers get an Id
			// whether the record was found or created.
			var id = await _auditPageRepository.InsertAsync(auditPage, true, cancellationToken);
			auditPage.Id = id;
		}

		return auditPage;
	}
}
