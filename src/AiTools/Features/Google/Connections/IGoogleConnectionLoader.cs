/*
 * Loads Google connections for a user, either one by email or all by user id. RemoveCache is the
 * only synchronous member.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Connections;

public interface IGoogleConnectionLoader
{
    void RemoveCache();
    Task<GoogleConnection> GetAsync(string userId, string email, CancellationToken cancellationToken = default);
    Task<IEnumerable<GoogleConnection>> GetManyByIdAsync(string userId, CancellationToken cancellationToken = default);
}
