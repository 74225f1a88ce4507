/*
 * Holds the result of one text-suggestion request: the suggested text, its source, error details,
 * HTTP status and rate-limit state.
 */
using System.Net;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextGenerators
{
	public class SuggestTextModel
	{
		/// <summary>
		/// Starts empty, so no suggestion reads as empty text rather than null.
		/// </summary>
		public string SuggestedText { get; set; } = string.Empty;

		public bool IsSuggestedFromService { get; set; }
		public string ErrorMessage { get; set; }
		public string ErrorCode { get; set; }
		public HttpStatusCode HttpStatusCode { get; set; }
		public TextSuggestions.RateLimit RateLimit { get; set; }
		public bool IsRateLimitReached { get; set; }
		public bool? HasPublishPermission { get; set; }
	}
}
