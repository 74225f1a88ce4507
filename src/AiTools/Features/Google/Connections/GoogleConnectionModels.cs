/*
 * Inputs and responses of IGoogleConnectionService. A connection is shown by its id and email; the
 * tokens never leave the server.
 */
using System.ComponentModel.DataAnnotations;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Connections;

public record GoogleConnectionModel
{
    public Guid? Id { get; set; }
    public string Email { get; set; } = string.Empty;
}

public class ListConnectionsResponse : ListResponse<GoogleConnectionModel>;

public class ExchangeCodeInput
{
    [Required]
    public string Code { get; set; } = string.Empty;

    public string? RedirectUri { get; set; }
}

public class ExchangeCodeResponse : ResultDataResponse<GoogleConnectionModel>;

/// <summary>
/// With OAuth a stored connection is tested by its id; with service accounts, a configured account
/// by its email.
/// </summary>
public class TestConnectionInput
{
    public Guid? ConnectionId { get; set; }
    public string? Email { get; set; }
}

public class TestConnectionResponse : ResultDataResponse<string>;

public class DisconnectResponse : ResultDataResponse<GoogleConnectionModel>;
