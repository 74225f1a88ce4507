/*
 * Stores Google connections: list them by user id, delete one by Guid, and upsert a whole
 * connection. Delete and upsert both return a string.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Connections;

public interface IGoogleConnectionRepository
{
    Task<IEnumerable<GoogleConnection>> ListAsync(string userId, CancellationToken cancellationToken = default);
    Task<string> DeleteAsync(Guid id, CancellationToken cancellationToken = default);
    Task<string> UpsertAsync(GoogleConnection connection, CancellationToken cancellationToken = default);
}
