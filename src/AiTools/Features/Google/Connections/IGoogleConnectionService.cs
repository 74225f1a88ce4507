/*
 * Declares the Google connection operations: list connections, exchange an input code, test a
 * connection, disconnect by Guid and refresh. Only RefreshConnectionAsync takes a connection
 * object instead of an input type, and it returns a string.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Connections;

public interface IGoogleConnectionService
{
    Task<ListConnectionsResponse> ListAsync(CancellationToken cancellationToken = default);
    Task<ExchangeCodeResponse> ExchangeAsync(ExchangeCodeInput input, CancellationToken cancellationToken = default);
    Task<TestConnectionResponse> TestConnectionAsync(TestConnectionInput input, CancellationToken cancellationToken = default);
    Task<DisconnectResponse> DisconnectAsync(Guid connectionId, CancellationToken cancellationToken = default);
    Task<string> RefreshConnectionAsync(GoogleConnection connection, CancellationToken cancellationToken = default);
}
