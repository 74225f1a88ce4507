/*
 * Serves a paged list of pages with their target keywords for SEO audits of one site and language.
 * The input is bound from the query string and passed, with the request's cancellation token, to
 * the audit page service. The service's response is converted with ToActionResult. Unlike the
 * settings endpoints, this controller derives from the non-admin base and has no
 * exception-handling attribute.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.AiTools.Filters;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Models.Requests;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Seo.Keywords
{
    public class AuditPageController : AiToolsApiControllerBase
    {
        private readonly IAuditPageService _service;

        public AuditPageController(IAuditPageService service)
        {
            _service = service;
        }

        [HttpGet]
        [AiToolsValidateInput]
        public async Task<ActionResult<AuditPageModels.ListTargetKeywordAuditPagesResponse>> ListTargetKeywordAuditPages([FromQuery] AuditPageModels.ListTargetKeywordAuditPagesInput input, CancellationToken cancellationToken)
        {
            var result = await _service.ListTargetKeywordAuditPagesAsync(input, cancellationToken);

            return result.ToActionResult(this);
        }
    }


    public class AuditPageModels
    {
        /// <summary>
        /// Both fields must be set at construction and are also checked by model validation. Any
        /// further list options come from ListInput.
        /// </summary>
        public class ListTargetKeywordAuditPagesInput : ListInput
        {
            [Required]
            public required string SiteDefinitionId { get; init; }

            [Required]
            public required string Language { get; init; }
        }

        public class ListTargetKeywordAuditPagesResponse : PagedListResponse<AuditPageModel>;

        /// <summary>
        /// Describes one audited page. Language and ProviderName may be null, a page may lack a
        /// primary keyword, and secondary keywords default to an empty list rather than null.
        /// </summary>
        public class AuditPageModel
        {
            public int ContentId { get; set; }
            public string Url { get; set; } = string.Empty;
            public string Title { get; set; } = string.Empty;
            public string? Language { get; set; }
            public string? ProviderName { get; set; }
            public TargetKeywordProjected? PrimaryTargetKeyword { get; set; }
            public List<TargetKeywordProjected> SecondaryTargetKeywords { get; set; } = [];
        }
    }
}
