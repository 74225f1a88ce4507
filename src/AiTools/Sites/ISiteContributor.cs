/*
 * Supplies a set of sites asynchronously and exposes an integer Priority alongside them.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Sites;

public interface ISiteContributor
{
    int Priority { get; }

    /// <summary>
    /// Returns sites supplied by this contributor.
    /// </summary>
    Task<IEnumerable<Site>> GetSitesAsync();
}
