/*
 * Drives McpHttpEndpoint directly with in-memory DefaultHttpContext requests, with no HTTP server
 * involved. Endpoint wires options, an observatory proxy that throws on every call, a JobManager
 * and the registered tools into a dispatcher, session store, origin validator and bearer check.
 * SendAsync fills a request, routes it to the handler for its method, and reads back the status,
 * parsed body and headers. InitializeAsync performs the handshake and returns the session id that
 * later requests carry in the session header. The tests cover session lifecycle, transport
 * refusals, batches by protocol version, read-only mode, and bad arguments reported as tool
 * errors.
 */
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using NINA.Mcp;
using NINA.Mcp.Jobs;
using NINA.Mcp.Observatory;
using NINA.Mcp.Protocol;
using NINA.Mcp.Tools;
using NINA.Mcp.Transport;

namespace NINA.Tests;

/// <summary>The transport and protocol rules, through McpHttpEndpoint, with tools that never reach the observatory.</summary>
public class McpEndpointTests
{
    /// <summary>
    /// Each call builds a fresh container and session store, so no session or job outlives one
    /// test. Tests built without a token send no Authorization header and are still served.
    /// </summary>
    private static McpHttpEndpoint Endpoint(string? token = null, bool readOnly = false)
    {
        // One allowed origin: TransportRefusals expects 403 for any other Origin, while requests
        // with no Origin header are accepted.
        var options = new McpServerOptions { ReadOnly = readOnly, AllowedOrigins = ["https://app.example.org"] };
        var services = new ServiceCollection()
            .AddSingleton(options)
            .AddSingleton<IPinsObservatory>(DispatchProxy.Create<IPinsObservatory, UnreachableObservatory>())
            .AddSingleton<IJobManager>(new JobManager())
            .AddPinsMcpTools()
            .BuildServiceProvider();
        // The dispatcher receives every McpTool that AddPinsMcpTools registered; the first test
        // expects 48 of them, with get_status first.
        var dispatcher = new McpDispatcher(services.GetServices<McpTool>(), services.GetRequiredService<IJobManager>(),
            options, services.GetRequiredService<McpServerInstructions>());
        return new McpHttpEndpoint(dispatcher, new McpSessionStore(options, TimeProvider.System),
            new McpOriginValidator(options), new McpBearerToken(token), options);
    }

    /// <summary>
    /// Body is null when the response wrote nothing, as with the 202 reply to a notification.
    /// </summary>
    private static async Task<(int Status, JsonNode? Body, IHeaderDictionary Headers)> SendAsync(
        McpHttpEndpoint endpoint, string method, string? body = null, string? session = null,
        string? origin = null, string? authorization = null)
    {
        var context = new DefaultHttpContext();
        context.Request.Method = method;
        context.Request.ContentType = "application/json";
        context.Request.Body = new MemoryStream(Encoding.UTF8.GetBytes(body ?? string.Empty));
        // The response stream is swapped for a MemoryStream so it can be read back after the
        // handler runs; the cast below depends on this.
        context.Response.Body = new MemoryStream();
        if (session is not null) context.Request.Headers[McpHttpEndpoint.SessionIdHeader] = session;
        if (origin is not null) context.Request.Headers.Origin = origin;
        if (authorization is not null) context.Request.Headers.Authorization = authorization;
        // Any method other than POST or GET goes to the delete handler.
        await (method switch
        {
            "POST" => endpoint.HandlePostAsync(context),
            "GET" => endpoint.HandleGetAsync(context),
            _ => endpoint.HandleDeleteAsync(context),
        });
        var text = Encoding.UTF8.GetString(((MemoryStream)context.Response.Body).ToArray());
        // JsonNode.Parse throws on empty text, hence the length check before parsing.
        return (context.Response.StatusCode, text.Length == 0 ? null : JsonNode.Parse(text), context.Response.Headers);
    }

    private static async Task<string> InitializeAsync(McpHttpEndpoint endpoint, string version = "2025-06-18", string? authorization = null)
    {
        // In the interpolated tail, each "}}" yields one "}", so "}}}}" closes params and the root
        // object; version 2025-06-18 gives ..."protocolVersion":"2025-06-18"}}.
        var (status, body, headers) = await SendAsync(endpoint, "POST",
            """{"jsonrpc":"2.0","id":1,"method":"initialize","params":{"capabilities":{},"protocolVersion":""" + $"\"{version}\"}}}}",
            authorization: authorization);
        Assert.Equal(200, status);
        // The server must echo the requested version, including the older 2025-03-26 used by the
        // batch test.
        Assert.Equal(version, (string?)body!["result"]!["protocolVersion"]);
        return headers[McpHttpEndpoint.SessionIdHeader].ToString();
    }

    /// <summary>
    /// With $$$, only triple braces interpolate and single braces stay literal JSON; arguments is
    /// pasted in raw, so it must already be a JSON object text.
    /// </summary>
    private static string Call(string tool, string arguments = "{}", int id = 2) =>
        $$$"""{"jsonrpc":"2.0","id":{{{id}}},"method":"tools/call","params":{"name":"{{{tool}}}","arguments":{{{arguments}}}}}""";

    [Fact]
    public async Task InitializeListCallAndDeleteASession()
    {
        var endpoint = Endpoint();
        var (_, initialized, headers) = await SendAsync(endpoint, "POST",
            """{"jsonrpc":"2.0","id":"a","method":"initialize","params":{"protocolVersion":"2025-06-18"}}""");
        var session = headers[McpHttpEndpoint.SessionIdHeader].ToString();
        Assert.NotEmpty(session);
        Assert.Equal("a", (string?)initialized!["id"]);
        Assert.Contains("headless Linux build", (string?)initialized["result"]!["instructions"]);

        // The initialized notification gets 202 and no body.
        var (notified, none, _) = await SendAsync(endpoint, "POST", """{"jsonrpc":"2.0","method":"notifications/initialized"}""", session);
        // A notification has no id, so there is nothing to reply with: 202 and an empty body.
        Assert.Equal(202, notified);
        Assert.Null(none);

        // tools/list twice: the cached schemas must attach to every reply.
        for (var round = 0; round < 2; round++)
        {
            var (listed, list, _) = await SendAsync(endpoint, "POST", """{"jsonrpc":"2.0","id":2,"method":"tools/list"}""", session);
            Assert.Equal(200, listed);
            var tools = list!["result"]!["tools"]!.AsArray();
            Assert.Equal(48, tools.Count);
            Assert.Equal("get_status", (string?)tools[0]!["name"]);
            Assert.Equal("object", (string?)tools[0]!["inputSchema"]!["type"]);
        }

        var (called, result, _) = await SendAsync(endpoint, "POST", Call("list_jobs"), session);
        Assert.Equal(200, called);
        Assert.False((bool)result!["result"]!["isError"]!);
        // A freshly built JobManager holds no jobs, so the count is 0.
        Assert.Equal(0, (int)result["result"]!["structuredContent"]!["count"]!);

        Assert.Equal(204, (await SendAsync(endpoint, "DELETE", session: session)).Status);
        // After the 204 delete, the same session id is unknown and gets 404.
        Assert.Equal(404, (await SendAsync(endpoint, "POST", Call("list_jobs"), session)).Status);
    }

    [Fact]
    public async Task TransportRefusals()
    {
        var endpoint = Endpoint(token: "secret");
        var (get, _, allow) = await SendAsync(endpoint, "GET", authorization: "Bearer secret");
        Assert.Equal(405, get);
        // GET is refused with 405 even when the bearer token is valid, and the Allow header names
        // the accepted methods.
        Assert.Equal("POST, DELETE", allow.Allow.ToString());

        Assert.Equal(403, (await SendAsync(endpoint, "POST", "{}", origin: "https://evil.example.com", authorization: "Bearer secret")).Status);
        // A wrong token and a missing Authorization header both give 401.
        Assert.Equal(401, (await SendAsync(endpoint, "POST", "{}", authorization: "Bearer wrong")).Status);
        Assert.Equal(401, (await SendAsync(endpoint, "POST", "{}")).Status);

        var session = await InitializeAsync(endpoint, authorization: "Bearer secret");
        var (status, body, _) = await SendAsync(endpoint, "POST", "{not json", session, origin: "https://app.example.org", authorization: "Bearer secret");
        Assert.Equal(400, status);
        // Malformed JSON fails at HTTP level with 400 and still carries a JSON-RPC parse error
        // body.
        Assert.Equal(JsonRpcErrorCodes.ParseError, (int)body!["error"]!["code"]!);

        var (_, unknown, _) = await SendAsync(endpoint, "POST", """{"jsonrpc":"2.0","id":3,"method":"resources/list"}""", session, authorization: "Bearer secret");
        Assert.Equal(JsonRpcErrorCodes.MethodNotFound, (int)unknown!["error"]!["code"]!);
        var (_, noTool, _) = await SendAsync(endpoint, "POST", Call("no_such_tool"), session, authorization: "Bearer secret");
        // An unknown protocol method is MethodNotFound, but an unknown tool name is InvalidParams
        // rather than a tool result with isError.
        Assert.Equal(JsonRpcErrorCodes.InvalidParams, (int)noTool!["error"]!["code"]!);
        var (notObject, invalid, _) = await SendAsync(endpoint, "POST", "42", session, authorization: "Bearer secret");
        Assert.Equal(400, notObject);
        // "42" is valid JSON but not a request object: 400 with InvalidRequest, and a null id
        // because none could be read.
        Assert.Equal(JsonRpcErrorCodes.InvalidRequest, (int)invalid!["error"]!["code"]!);
        Assert.Null(invalid["id"]);
    }

    [Fact]
    public async Task BatchesOnlyUnderTheOlderVersion()
    {
        var endpoint = Endpoint();
        // Two calls with ids 1 and 2 around a notification; get_job asks for a job id the new
        // JobManager does not hold.
        var batch = "[" + Call("list_jobs", id: 1) + ",{\"jsonrpc\":\"2.0\",\"method\":\"notifications/initialized\"}," + Call("get_job", "{\"job_id\":\"job-000000\"}", id: 2) + "]";

        var newer = await InitializeAsync(endpoint);
        // A session negotiated at 2025-06-18 refuses batches with 400.
        Assert.Equal(400, (await SendAsync(endpoint, "POST", batch, newer)).Status);

        var older = await InitializeAsync(endpoint, "2025-03-26");
        var (status, body, _) = await SendAsync(endpoint, "POST", batch, older);
        Assert.Equal(200, status);
        var replies = body!.AsArray();
        // Only the two requests get replies, in order; the notification produces none.
        Assert.Equal([1, 2], replies.Select(reply => (int)reply!["id"]!));
        // The unknown job is reported as a tool error inside a normal result, not as a JSON-RPC
        // error.
        Assert.True((bool)replies[1]!["result"]!["isError"]!);

        Assert.Equal(400, (await SendAsync(endpoint, "POST", "[]", older)).Status);
        var (_, initialize, _) = await SendAsync(endpoint, "POST", """[{"jsonrpc":"2.0","id":9,"method":"initialize","params":{}}]""", older);
        // An empty batch is a 400, and initialize inside a batch is answered with InvalidRequest
        // in its element.
        Assert.Equal(JsonRpcErrorCodes.InvalidRequest, (int)initialize![0]!["error"]!["code"]!);
    }

    [Fact]
    public async Task ReadOnlyModeListsAndRunsOnlyReadOnlyTools()
    {
        var endpoint = Endpoint(readOnly: true);
        var session = await InitializeAsync(endpoint);
        var (_, list, _) = await SendAsync(endpoint, "POST", """{"jsonrpc":"2.0","id":2,"method":"tools/list"}""", session);
        var names = list!["result"]!["tools"]!.AsArray().Select(tool => (string)tool!["name"]!).ToList();
        // Read-only mode still lists stop_all and cancel_job but hides slew_mount.
        Assert.Contains("stop_all", names);
        Assert.Contains("cancel_job", names);
        Assert.DoesNotContain("slew_mount", names);

        var (_, refused, _) = await SendAsync(endpoint, "POST", Call("slew_mount", """{"ra":1,"dec":2}"""), session);
        Assert.True((bool)refused!["result"]!["isError"]!);
        // Calling a hidden tool anyway yields a tool error naming read-only mode, not the
        // InvalidParams of an unknown tool.
        Assert.Contains("read-only", (string?)refused["result"]!["content"]![0]!["text"]);
    }

    [Theory]
    [InlineData("center_target", """{"dec":10}""", "Argument 'ra' is required.")]
    [InlineData("plan_targets", "{}", "Argument 'targets' is required.")]
    [InlineData("plan_targets", """{"targets":[{"name":"M 42","ra":5.5}]}""", "Argument 'targets[0].dec' is required.")]
    [InlineData("slew_mount", """{"ra":"25h","dec":0}""", "ra")]
    public async Task AMissingOrBadArgumentIsAToolError(string tool, string arguments, string message)
    {
        var endpoint = Endpoint();
        var session = await InitializeAsync(endpoint);
        var (status, body, _) = await SendAsync(endpoint, "POST", Call(tool, arguments), session);
        Assert.Equal(200, status);
        Assert.True((bool)body!["result"]!["isError"]!);
        // Argument failures arrive as HTTP 200 results with isError true; messages name the path,
        // such as targets[0].dec for the first entry's missing dec.
        Assert.Contains(message, (string?)body["result"]!["content"]![0]!["text"]);
    }

    /// <summary>An observatory that no test here may reach.</summary>
    public class UnreachableObservatory : DispatchProxy
    {
        /// <summary>
        /// The exception message is the called member's name, so a failing test shows which
        /// observatory member a tool reached.
        /// </summary>
        protected override object? Invoke(MethodInfo? targetMethod, object?[]? args) =>
            throw new NotSupportedException(targetMethod?.Name);
    }
}
