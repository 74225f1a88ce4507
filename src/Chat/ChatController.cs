/*
 * The chat API the editor's chat panel calls (Dorvatix.CMS.AiAssistant/api/1/Chat/{action}): the
 * configuration with the anti-forgery token, send, compact, cancel, reset, a page of the
 * conversation, and the live answer as server-sent events (event: <type>, data: <json>). Requests
 * that change a conversation carry the token from Configuration in its header when the host has
 * anti-forgery.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace Dorvatix.CMS.AiAssistant.Chat;

public sealed class ChatController : ChatApiControllerBase
{
    private static readonly JsonSerializerOptions StreamJsonOptions = new(JsonSerializerDefaults.Web);
    private readonly IChatService _chatService;

    public ChatController(IChatService chatService)
    {
        _chatService = chatService;
    }

    [HttpGet]
    public async Task<ActionResult<ChatConfiguration>> Configuration(CancellationToken cancellationToken)
    {
        Response.Headers.CacheControl = ChatConstants.NoStore;
        return await _chatService.GetConfigurationAsync(cancellationToken);
    }

    [HttpPost]
    public async Task<ActionResult<ChatSendResponse>> Send([FromBody] ChatSendRequest request, CancellationToken cancellationToken)
        => await ValidateRequestTokenAsync() ?? (ActionResult<ChatSendResponse>)await _chatService.SendAsync(request, cancellationToken);

    [HttpPost]
    public async Task<ActionResult<ChatSendResponse>> Compact([FromBody] ChatCompactRequest request, CancellationToken cancellationToken)
        => await ValidateRequestTokenAsync() ?? (ActionResult<ChatSendResponse>)await _chatService.CompactAsync(request.ChatId, cancellationToken);

    [HttpPost]
    public async Task<ActionResult<ChatCancelResponse>> Cancel([FromBody] ChatCancelRequest request, CancellationToken cancellationToken)
        => await ValidateRequestTokenAsync() ?? (ActionResult<ChatCancelResponse>)await _chatService.CancelAsync(request, cancellationToken);

    [HttpPost]
    public async Task<ActionResult<ChatCancelResponse>> Reset([FromBody] ChatCompactRequest request, CancellationToken cancellationToken)
        => await ValidateRequestTokenAsync() ?? (ActionResult<ChatCancelResponse>)await _chatService.ResetConversationAsync(request.ChatId, cancellationToken);

    [HttpGet]
    public async Task<ActionResult<ChatConversationResponse>> Conversation([FromQuery] Guid? chatId, [FromQuery] string? beforeMessageId, CancellationToken cancellationToken)
    {
        Response.Headers.CacheControl = ChatConstants.NoStore;
        return await _chatService.GetConversationAsync(chatId, beforeMessageId, cancellationToken);
    }

    [HttpGet]
    public async Task Stream([FromQuery] Guid chatId, CancellationToken cancellationToken)
    {
        using var session = await _chatService.SubscribeToStreamAsync(chatId, cancellationToken);
        if (session.SubscriberLimitReached)
        {
            Response.StatusCode = StatusCodes.Status429TooManyRequests;
            return;
        }

        Response.ContentType = ChatConstants.EventStreamContentType;
        Response.Headers.CacheControl = ChatConstants.NoStore;
        Response.Headers[ChatConstants.StreamBufferingHeader] = ChatConstants.StreamBufferingDisabledValue;
        await Response.Body.FlushAsync(cancellationToken);
        try
        {
            await foreach (var streamEvent in session.Events.WithCancellation(cancellationToken))
            {
                await Response.WriteAsync($"event: {streamEvent.Type}\ndata: {JsonSerializer.Serialize(streamEvent, StreamJsonOptions)}\n\n", cancellationToken);
                await Response.Body.FlushAsync(cancellationToken);
            }
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            // The browser closed the stream.
        }
    }

    /// <summary>
    /// Null when the request may go on; a 400 when the host has anti-forgery and the token is
    /// missing or wrong.
    /// </summary>
    private async Task<ActionResult?> ValidateRequestTokenAsync()
    {
        var antiforgery = HttpContext.RequestServices.GetService<IAntiforgery>();
        if (antiforgery is null || await antiforgery.IsRequestValidAsync(HttpContext))
            return null;

        return BadRequest(new { errorCode = "invalid_request_token" });
    }
}
