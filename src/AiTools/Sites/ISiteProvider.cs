/*
 * Gives the AI chat its sites, either all of them or one accessible site looked up by unified
 * application ID.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Sites;

public interface ISiteProvider
{
    /// <summary>
    /// Gets sites available to the AI chat.
    /// </summary>
    Task<IEnumerable<Site>> GetAllAsync();

    /// <summary>
    /// Gets one accessible site by unified application id.
    /// </summary>
    Task<Site> GetByIdAsync(Guid siteId);
}
