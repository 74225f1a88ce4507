/*
 * Reads unified applications, listing the loadable ones or getting one by Guid, and the
 * SiteDefinitions import supplies the UnifiedApplication type.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.SiteDefinitions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Sites;

public interface IUnifiedApplicationRepository
{
    /// <summary>
    /// Lists loadable unified applications.
    /// </summary>
    Task<IEnumerable<UnifiedApplication>> ListAsync();

    /// <summary>
    /// Gets one unified application by id.
    /// </summary>
    Task<UnifiedApplication> GetAsync(Guid id);
}
