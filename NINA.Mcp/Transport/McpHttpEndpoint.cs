/*
 * Serves the MCP Streamable HTTP transport over POST, GET and DELETE, and every handler first
 * passes the shared origin and bearer-token check. A POST is gated by content type,
 * protocol-version header and body size, then buffered, parsed and routed. A single initialize
 * request goes to the dispatcher and, when a protocol version is negotiated, opens a session whose
 * id is returned in a header. Any other single message, and any batch, must carry a known session
 * id. Batches are allowed only for sessions on the older protocol version and up to a fixed size,
 * and their messages are dispatched concurrently. Errors go out as JSON-RPC error bodies with an
 * explicit Content-Length, and DELETE removes the session from the shared store.
 */
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using NINA.Mcp.Protocol;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;

namespace NINA.Mcp.Transport;

/// <summary>The MCP Streamable HTTP endpoint, one POST /mcp per bridge process.</summary>
public sealed class McpHttpEndpoint
{
    /// <summary>The header carrying the session identifier.</summary>
    public const string SessionIdHeader = "Mcp-Session-Id";

    /// <summary>The header carrying the negotiated protocol version.</summary>
    public const string ProtocolVersionHeader = "MCP-Protocol-Version";

    /// <summary>
    /// Every JSON response, success or error, is written with this content type by WriteJsonAsync.
    /// </summary>
    private const string JsonContentType = "application/json; charset=utf-8";

    /// <summary>
    /// A session whose negotiated version differs from this exact string gets a 400 for any JSON
    /// array body.
    /// </summary>
    private const string BatchProtocolVersion = "2025-03-26";

    /// <summary>
    /// Checked after the session and version checks and before anything is dispatched, so a
    /// 17-message batch is refused whole and none of its messages run.
    /// </summary>
    private const int MaxBatchSize = 16;

    /// <summary>
    /// Its result carries Response, which is answered with 202 and no body when null, and
    /// InitializedProtocolVersion, which this class reads only after initialize.
    /// </summary>
    private readonly McpDispatcher dispatcher;
    /// <summary>
    /// Sessions are created here only by HandleInitializeAsync and removed only by
    /// HandleDeleteAsync, apart from the store's own expiry and eviction.
    /// </summary>
    private readonly McpSessionStore sessions;
    private readonly McpOriginValidator originValidator;
    private readonly McpBearerToken bearerToken;
    private readonly McpServerOptions options;

    public McpHttpEndpoint(McpDispatcher dispatcher, McpSessionStore sessions, McpOriginValidator originValidator,
                           McpBearerToken bearerToken, McpServerOptions options)
    {
        this.dispatcher = dispatcher;
        this.sessions = sessions;
        this.originValidator = originValidator;
        this.bearerToken = bearerToken;
        this.options = options;
    }

    /// <summary>POST /mcp: one client message, one application/json response.</summary>
    public async Task HandlePostAsync(HttpContext context)
    {
        // The origin and token check precedes every other check, so a request failing it gets 403
        // or 401 even when its content type, body or headers are also wrong.
        if (!await CheckSecurityAsync(context).ConfigureAwait(false))
        {
            return;
        }

        var request = context.Request;
        // A missing or non-JSON Content-Type ends the request with 415 before the body is read.
        if (!request.HasJsonContentType())
        {
            await WriteTransportErrorAsync(context, StatusCodes.Status415UnsupportedMediaType,
                "Content-Type must be application/json.").ConfigureAwait(false);
            return;
        }

        // A version header that is present must name a supported version.
        if (!await CheckProtocolVersionHeaderAsync(context).ConfigureAwait(false))
        {
            return;
        }

        // Reject by the declared length before buffering anything we never wanted to read.
        if (request.ContentLength is { } declared && declared > options.MaxRequestBodyBytes)
        {
            // A declared Content-Length above the limit gets 413 without any body being read,
            // while a length equal to the limit passes.
            await WriteBodyTooLargeAsync(context).ConfigureAwait(false);
            return;
        }

        // RequestAborted fires when the client disconnects, cancelling the body read and the
        // dispatch; the filtered catch below turns that cancellation into a silent return.
        var cancellationToken = context.RequestAborted;
        byte[]? body;
        try
        {
            // ReadBodyAsync enforces the same limit again while reading, which covers bodies that
            // declare no length or understate it.
            body = await ReadBodyAsync(request, options.MaxRequestBodyBytes, cancellationToken).ConfigureAwait(false);
            if (body is null)
            {
                await WriteBodyTooLargeAsync(context).ConfigureAwait(false);
                return;
            }

            JsonDocument document;
            try
            {
                // A body nested deeper than DocumentOptions allows makes Parse throw JsonException
                // and is answered like any other malformed JSON.
                document = JsonDocument.Parse(body, DocumentOptions);
            }
            catch (JsonException)
            {
                // Malformed JSON has no readable id, so the error carries a null id and a 400
                // status.
                await WriteJsonAsync(context, StatusCodes.Status400BadRequest,
                    JsonRpc.Error(null, JsonRpc.ParseError, "Parse error: the body is not valid JSON.")).ConfigureAwait(false);
                return;
            }

            // root is a view into document and must not be used after disposal, so everything that
            // reads it is awaited inside this block.
            using (document)
            {
                await HandleMessageAsync(context, document.RootElement, cancellationToken).ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            return;                                       // the caller went away
        }
        catch (BadHttpRequestException ex) when (ex.StatusCode == StatusCodes.Status413PayloadTooLarge)
        {
            // Chunked uploads carry no Content-Length, so the limit can also trip while buffering.
            await WriteBodyTooLargeAsync(context).ConfigureAwait(false);
            return;
        }
    }

    /// <summary>GET /mcp delivers server-initiated messages. Absent.</summary>
    public async Task HandleGetAsync(HttpContext context)
    {
        if (!await CheckSecurityAsync(context).ConfigureAwait(false))
        {
            return;
        }

        // Allow lists the methods this endpoint does answer, as a 405 response should.
        context.Response.Headers.Allow = "POST, DELETE";
        await WriteTransportErrorAsync(context, StatusCodes.Status405MethodNotAllowed,
            "This server does not offer a server-initiated event stream. Use POST.").ConfigureAwait(false);
    }

    /// <summary>DELETE /mcp ends the session.</summary>
    public async Task HandleDeleteAsync(HttpContext context)
    {
        if (!await CheckSecurityAsync(context).ConfigureAwait(false))
        {
            return;
        }

        // DELETE also rejects an unsupported version header, and this happens before the session
        // header is looked at.
        if (!await CheckProtocolVersionHeaderAsync(context).ConfigureAwait(false))
        {
            return;
        }

        var sessionId = GetSessionId(context.Request);
        if (sessionId is null)
        {
            await WriteTransportErrorAsync(context, StatusCodes.Status400BadRequest,
                $"Missing {SessionIdHeader} header.").ConfigureAwait(false);
            return;
        }

        // Remove returns false both for an unknown id and for one that had already expired, so
        // either gives 404; the expired entry is still removed.
        if (!sessions.Remove(sessionId))
        {
            await WriteSessionNotFoundAsync(context).ConfigureAwait(false);
            return;
        }

        // A 204 leaves the body empty, so no JSON is written.
        context.Response.StatusCode = StatusCodes.Status204NoContent;
    }

    private async Task HandleMessageAsync(HttpContext context, JsonElement root, CancellationToken cancellationToken)
    {
        // An array body goes to batch handling whatever it contains; an initialize inside an array
        // is refused per message in DispatchBatchMessageAsync.
        if (root.ValueKind == JsonValueKind.Array)
        {
            await HandleBatchAsync(context, root, cancellationToken).ConfigureAwait(false);
            return;
        }

        // Only a single object with method initialize and a string or numeric id skips the session
        // check; an initialize without such an id falls through and needs a session.
        if (IsInitializeRequest(root))
        {
            await HandleInitializeAsync(context, root, cancellationToken).ConfigureAwait(false);
            return;
        }

        // Every other message, including the client's notifications/initialized directly after
        // initialize, requires a known session. Evicted sessions yield 404, never a new session.
        if (await CheckSessionAsync(context).ConfigureAwait(false) is null)
        {
            return;
        }

        var result = await dispatcher.DispatchAsync(root, cancellationToken).ConfigureAwait(false);
        // A null response, as for a notification, is acknowledged with 202 and no body.
        if (result.Response is null)
        {
            context.Response.StatusCode = StatusCodes.Status202Accepted;
            return;
        }

        // An error response with no usable id gets 400, while any response that echoes an id,
        // error or not, gets 200.
        var status = IsErrorWithoutId(result.Response) ? StatusCodes.Status400BadRequest
                                                      : StatusCodes.Status200OK;
        await WriteJsonAsync(context, status, result.Response).ConfigureAwait(false);
    }

    private async Task HandleInitializeAsync(HttpContext context, JsonElement root, CancellationToken cancellationToken)
    {
        // No session lookup happens here, so a session header sent with initialize is ignored and
        // each successful initialize creates a new session.
        var result = await dispatcher.DispatchAsync(root, cancellationToken).ConfigureAwait(false);

        // A session is opened only when the dispatcher reports a negotiated version; otherwise the
        // response still goes out with 200 but without a session header.
        if (result.InitializedProtocolVersion is not null)
        {
            var session = sessions.Create(result.InitializedProtocolVersion);
            context.Response.Headers[SessionIdHeader] = session.Id;
        }

        await WriteJsonAsync(context, StatusCodes.Status200OK, result.Response!).ConfigureAwait(false);
    }

    private async Task HandleBatchAsync(HttpContext context, JsonElement root, CancellationToken cancellationToken)
    {
        // The empty-array check comes before the session check, so [] gets 400 "Empty batch" even
        // without a session header.
        if (root.GetArrayLength() == 0)
        {
            await WriteJsonAsync(context, StatusCodes.Status400BadRequest,
                JsonRpc.Error(null, JsonRpc.InvalidRequest, "Empty batch.")).ConfigureAwait(false);
            return;
        }

        // When CheckSessionAsync returns null it has already written the 400 or 404.
        var session = await CheckSessionAsync(context).ConfigureAwait(false);
        if (session is null)
        {
            return;
        }

        // Batches were removed in 2025-06-18, so they are accepted only for a session that
        // negotiated 2025-03-26.
        if (session.ProtocolVersion != BatchProtocolVersion)
        {
            await WriteJsonAsync(context, StatusCodes.Status400BadRequest,
                JsonRpc.Error(null, JsonRpc.InvalidRequest,
                    "Batches are only supported with protocol version " + BatchProtocolVersion + ".")).ConfigureAwait(false);
            return;
        }

        if (root.GetArrayLength() > MaxBatchSize)
        {
            await WriteJsonAsync(context, StatusCodes.Status400BadRequest,
                JsonRpc.Error(null, JsonRpc.InvalidRequest, $"Batches are limited to {MaxBatchSize} messages.")).ConfigureAwait(false);
            return;
        }

        // Task.WhenAll starts every message's dispatch together and returns the results in array
        // order, so responses follow the request order even when they finish out of order.
        var responses = await Task.WhenAll(
            root.EnumerateArray().Select(message => DispatchBatchMessageAsync(message, cancellationToken))).ConfigureAwait(false);
        var array = new JsonArray();
        foreach (var response in responses)
        {
            // Messages that yield no response are left out; for example, two requests plus one
            // notification produce a two-element array.
            if (response is not null)
            {
                array.Add(response);
            }
        }

        // A batch with no responses at all is answered like a single notification: 202 and no
        // body.
        if (array.Count == 0)
        {
            context.Response.StatusCode = StatusCodes.Status202Accepted;
            return;
        }

        await WriteJsonAsync(context, StatusCodes.Status200OK, array).ConfigureAwait(false);
    }

    private async Task<JsonNode?> DispatchBatchMessageAsync(JsonElement message, CancellationToken cancellationToken)
    {
        // IsInitializeRequest has already confirmed that id exists, so GetProperty cannot throw
        // here; the rest of the batch is still dispatched.
        if (IsInitializeRequest(message))
        {
            return JsonRpc.Error(JsonRpc.CopyId(message.GetProperty("id")), JsonRpc.InvalidRequest,
                "initialize must not be part of a batch.");
        }

        return (await dispatcher.DispatchAsync(message, cancellationToken).ConfigureAwait(false)).Response;
    }

    /// <summary>Origin, bearer token, and the exposed session header, shared by every method.</summary>
    private async Task<bool> CheckSecurityAsync(HttpContext context)
    {
        var request = context.Request;

        // An absent Origin header becomes an empty string, which the validator accepts.
        var origin = request.Headers.Origin.ToString();
        if (!originValidator.IsAllowed(origin))
        {
            await WriteTransportErrorAsync(context, StatusCodes.Status403Forbidden, "Origin not allowed.").ConfigureAwait(false);
            return false;
        }

        // Origin is checked before the token, so a request failing both gets 403 rather than 401.
        if (!bearerToken.IsAuthorized(request.Headers.Authorization.ToString()))
        {
            // WWW-Authenticate set to Bearer names the scheme the 401 expects.
            context.Response.Headers.WWWAuthenticate = "Bearer";
            await WriteTransportErrorAsync(context, StatusCodes.Status401Unauthorized,
                "Missing or invalid bearer token.").ConfigureAwait(false);
            return false;
        }

        // Browser clients read response headers through the CORS safelist, so a cross-origin
        // client must be told it may see the session id.
        if (origin.Length != 0)
        {
            context.Response.Headers.AccessControlExposeHeaders = SessionIdHeader;
        }

        return true;
    }

    private static async Task<bool> CheckProtocolVersionHeaderAsync(HttpContext context)
    {
        if (!context.Request.Headers.TryGetValue(ProtocolVersionHeader, out StringValues header))
        {
            return true;                                   // an absent header is accepted
        }

        // The value is trimmed before lookup, so surrounding spaces do not make a supported
        // version fail.
        var value = header.ToString().Trim();
        if (McpProtocolVersions.IsSupported(value))
        {
            return true;
        }

        // The 400 message lists every supported version so the client can pick one.
        await WriteTransportErrorAsync(context, StatusCodes.Status400BadRequest,
            $"Unsupported {ProtocolVersionHeader} '{value}'. Supported: {string.Join(", ", McpProtocolVersions.Supported)}.")
            .ConfigureAwait(false);
        return false;
    }

    /// <summary>Reads the session header and looks it up, writing a complete error if it is bad.</summary>
    private async Task<McpSession?> CheckSessionAsync(HttpContext context)
    {
        var sessionId = GetSessionId(context.Request);
        if (sessionId is null)
        {
            await WriteTransportErrorAsync(context, StatusCodes.Status400BadRequest,
                $"Missing {SessionIdHeader} header. Send initialize first.").ConfigureAwait(false);
            return null;
        }

        // Get refreshes the session's idle clock, so each request that passes this check keeps its
        // session alive.
        var session = sessions.Get(sessionId);
        if (session is null)
        {
            // An unknown id and an expired id both end in 404, and the message points the client
            // to a new initialize.
            await WriteSessionNotFoundAsync(context).ConfigureAwait(false);
        }

        return session;
    }

    private static string? GetSessionId(HttpRequest request)
    {
        // An absent header and one holding only whitespace both give null, so callers treat them
        // alike as missing.
        var value = request.Headers[SessionIdHeader].ToString().Trim();
        return value.Length == 0 ? null : value;
    }

    /// <summary>
    /// An id that is null, an object or any other non-string, non-number kind does not count, and
    /// such a message is routed as an ordinary session-bound message.
    /// </summary>
    private static bool IsInitializeRequest(JsonElement message) =>
        message.ValueKind == JsonValueKind.Object &&
        message.TryGetProperty("method", out var method) && method.ValueKind == JsonValueKind.String &&
        method.ValueEquals("initialize") &&
        message.TryGetProperty("id", out var id) &&
        id.ValueKind is JsonValueKind.String or JsonValueKind.Number;

    /// <summary>
    /// The JsonObject indexer yields null both when id is missing and when it is JSON null, so both
    /// cases count as having no id.
    /// </summary>
    private static bool IsErrorWithoutId(JsonObject response) =>
        response.ContainsKey("error") && response["id"] is null;

    /// <summary>Buffers the body up to the limit, or returns null when it is exceeded.</summary>
    private static async Task<byte[]?> ReadBodyAsync(HttpRequest request, long limit, CancellationToken cancellationToken)
    {
        using var buffer = new MemoryStream();
        var chunk = new byte[16384];
        while (true)
        {
            var read = await request.Body.ReadAsync(chunk, cancellationToken).ConfigureAwait(false);
            if (read == 0)
            {
                break;
            }

            // The check runs before the chunk is copied, so a body of exactly limit bytes is
            // accepted; with a limit of 100, 90 bytes buffered and 20 more read, 110 exceeds it
            // and null is returned.
            if (buffer.Length + read > limit)
            {
                return null;
            }

            buffer.Write(chunk, 0, read);
        }

        return buffer.ToArray();
    }

    /// <summary>
    /// The size quoted in the message is the same value both size checks use.
    /// </summary>
    private Task WriteBodyTooLargeAsync(HttpContext context) =>
        WriteTransportErrorAsync(context, StatusCodes.Status413PayloadTooLarge,
            $"The request body exceeds {options.MaxRequestBodyBytes} bytes.");

    private static Task WriteSessionNotFoundAsync(HttpContext context) =>
        WriteTransportErrorAsync(context, StatusCodes.Status404NotFound,
            "Unknown or expired session. Start a new session with initialize.");

    /// <summary>
    /// Transport failures all use the InvalidRequest code with a null id, so the HTTP status is
    /// what tells them apart.
    /// </summary>
    private static Task WriteTransportErrorAsync(HttpContext context, int status, string message) =>
        WriteJsonAsync(context, status, JsonRpc.Error(null, JsonRpc.InvalidRequest, message));

    /// <summary>
    /// Serialises with the response encoder and sets Content-Length explicitly.
    /// ASP.NET would otherwise switch to chunked transfer encoding for a streamed body.
    /// </summary>
    private static async Task WriteJsonAsync(HttpContext context, int status, JsonNode body)
    {
        // Serialising to a byte array first makes the exact length known before any body byte is
        // sent.
        var bytes = Serialize(body);
        var response = context.Response;
        response.StatusCode = status;
        response.ContentType = JsonContentType;
        response.ContentLength = bytes.Length;
        await response.Body.WriteAsync(bytes, context.RequestAborted).ConfigureAwait(false);
    }

    internal static byte[] Serialize(JsonNode body)
    {
        using var stream = new MemoryStream();
        // Disposing the writer before ToArray flushes its buffered output into the stream; reading
        // the stream inside this block could miss the tail.
        using (var writer = new Utf8JsonWriter(stream, WriterOptions))
        {
            body.WriteTo(writer, McpJson.Options);
        }

        return stream.ToArray();
    }

    private static readonly JsonDocumentOptions DocumentOptions = new()
    {
        // Deep enough for every real message and for any plausible batch, shallow enough that a
        // crafted payload cannot drive the parser into deep recursion.
        MaxDepth = 64,
    };

    /// <summary>
    /// A Utf8JsonWriter escapes text with the encoder in its own options, so the encoder from
    /// McpJson.Options is copied here to match.
    /// </summary>
    private static readonly JsonWriterOptions WriterOptions = new()
    {
        Encoder = McpJson.Options.Encoder,
    };
}
