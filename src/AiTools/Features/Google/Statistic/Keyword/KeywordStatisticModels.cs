/*
 * Defines the request and response shapes for keyword statistics. The site-wide list input adds a
 * site mapping and period to the paging fields, the per-page input extends it with a page id, and
 * a single-keyword lookup input repeats those fields.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

using Dorvatix.CMS.AiAssistant.Models.Requests;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Keyword
{
	public class ListKeywordStatisticInput : ListInput
	{
		/// <summary>
		/// Nullable so that [Required] can reject a missing query value, while NotNull lets callers
		/// treat it as set once validation has passed.
		/// </summary>
		[Required]
		public Guid? SiteMappingId { [return: NotNull] get; set; }

		/// <summary>
		/// Has no [Required], so an omitted period takes the enum's default value.
		/// </summary>
		public PeriodLength Period { get; set; } 
	}

	public class ListKeywordStatisticResponse : PagedListResponse<KeywordStatisticModel>
	{
	}

	public class ListKeywordStatisticByPageInput : ListKeywordStatisticInput
	{
		[Required]
		public Guid? GscPageId { [return: NotNull] get; set; }		
	}

	public class ListKeywordStatisticByPageResponse : PagedListResponse<KeywordStatisticModel>
	{
	}

	/// <summary>
	/// Does not derive from ListInput, so it has no paging fields.
	/// </summary>
	public class GetKeywordStatisticByPageInput 
	{
		[Required]
		public Guid? SiteMappingId { [return: NotNull] get; set; }
		public PeriodLength Period { get; set; } 
		
		[Required]
		public Guid? GscPageId { [return: NotNull] get; set; }

		[Required]
		public string Keyword { [return: NotNull] get; set; }		
	}

	public class GetKeywordStatisticByPageResponse : ResultDataResponse<KeywordStatisticModel>
	{
	}
}
