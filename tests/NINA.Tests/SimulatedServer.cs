/*
 * Starts the example host in this process on a loopback port, opens an MCP session over HTTP and
 * lets tests call its tools by name. StartAsync sets process-wide environment variables, builds
 * and starts the host, reads back the address it bound, then sends initialize and keeps the
 * Mcp-Session-Id header. PostAsync adds that header to every later request. CallAsync wraps
 * tools/call in JSON-RPC and unpacks the result, and JobAsync, PrepareRigAsync and DeviceAsync
 * build on it. Test parallelization is turned off for the assembly because every server shares
 * those environment variables.
 */
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using NINA.Mcp.Adapter;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NINA.Tests;

/// <summary>
/// The server as the example composes it (PinsMcpServer on the stand-in host), on a loopback port,
/// with an MCP session. Data goes to one temporary folder per test run.
/// </summary>
public sealed class SimulatedServer : IAsyncDisposable
{
    public const string Token = "test-token";

    /// <summary>
    /// Named by process id, so all servers of one test run share this folder while separate runs
    /// don't collide; anything one test saves is visible to the next.
    /// </summary>
    private static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "pins-tests-" + Environment.ProcessId);

    private readonly WebApplication app;
    private readonly HttpClient http = new();
    /// <summary>
    /// Raised before each tools/call, so calls get ids 1, 2, 3 and so on, and never reuse the 0
    /// that initialize sends.
    /// </summary>
    private int nextId;

    private SimulatedServer(WebApplication app) => this.app = app;

    public string? SessionId { get; private set; }

    public IServiceProvider Services => app.Services;

    /// <summary>
    /// A null token removes the variable and sends no Authorization header; the start tests show
    /// this gives the read-only tool set.
    /// </summary>
    public static async Task<SimulatedServer> StartAsync(string? token = Token)
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
        Environment.SetEnvironmentVariable(PinsMcpServer.TokenVariable, token);
        // Port 0 lets the system choose a free port, so the real address is only known after
        // StartAsync, hence the lookup below.
        var server = new SimulatedServer(NINA.Example.SimulatedHost.Build(["--urls", "http://127.0.0.1:0"]));
        await server.app.StartAsync();
        var address = server.app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        server.http.BaseAddress = new Uri(address);
        if (token is not null)
        {
            server.http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }

        // Single throws unless exactly one session header comes back, so a server that refuses
        // initialize fails here rather than in a later call.
        var (response, _) = await server.PostAsync("""{"jsonrpc":"2.0","id":0,"method":"initialize","params":{"protocolVersion":"2025-06-18"}}""");
        server.SessionId = response.Headers.GetValues("Mcp-Session-Id").Single();
        return server;
    }

    public async Task<(HttpResponseMessage Response, JsonNode? Body)> PostAsync(string body)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, "/mcp") { Content = new StringContent(body, Encoding.UTF8, "application/json") };
        if (SessionId is not null)
        {
            request.Headers.Add("Mcp-Session-Id", SessionId);
        }

        var response = await http.SendAsync(request);
        var text = await response.Content.ReadAsStringAsync();
        // An empty reply body gives a null Body instead of a parse error. The response is handed
        // back undisposed so its headers can still be read.
        return (response, text.Length == 0 ? null : JsonNode.Parse(text));
    }

    /// <summary>A tools/call; the result's text (error message or JSON) and, for JSON, its structured content.</summary>
    public async Task<ToolResult> CallAsync(string tool, object? arguments = null)
    {
        var message = new JsonObject
        {
            ["jsonrpc"] = "2.0",
            ["id"] = ++nextId,
            ["method"] = "tools/call",
            ["params"] = new JsonObject { ["name"] = tool, ["arguments"] = System.Text.Json.JsonSerializer.SerializeToNode(arguments ?? new { }) },
        };
        var (_, body) = await PostAsync(message.ToJsonString());
        var result = body!["result"]!;
        // Only the first content item's text is kept; structuredContent is passed on as given and
        // may be null.
        return new ToolResult((bool)result["isError"]!, (string)result["content"]![0]!["text"]!, result["structuredContent"]);
    }

    /// <summary>Calls a job tool and returns the finished job's outcome.</summary>
    public async Task<JsonNode> JobAsync(string tool, object? arguments = null)
    {
        var result = await CallAsync(tool, arguments);
        Assert.False(result.IsError, result.Text);
        return result.Json!["job"]!["outcome"]!;
    }

    /// <summary>Connects the devices and gets the rig ready for the sky: unparked, dome and cover open.</summary>
    public async Task PrepareRigAsync(params string[] devices)
    {
        foreach (var device in devices)
        {
            Assert.True((bool)(await JobAsync("connect_device", new { device }))["success"]!);
        }

        if (devices.Contains("mount")) await JobAsync("unpark_mount");
        if (devices.Contains("dome")) await JobAsync("control_dome", new { action = "open_shutter" });
        if (devices.Contains("flat_device")) await JobAsync("control_flat_device", new { action = "open_cover" });
    }

    /// <summary>The properties get_status reports for one device.</summary>
    public async Task<JsonNode> DeviceAsync(string kind)
    {
        var status = (await CallAsync("get_status")).Json!;
        // Single throws when no device, or more than one, reports this kind.
        return status["devices"]!.AsArray().Single(device => (string)device!["kind"]! == kind)!;
    }

    public async ValueTask DisposeAsync()
    {
        // The client is disposed first so no request races the shutdown, then the host is stopped
        // before it is disposed.
        http.Dispose();
        await app.StopAsync();
        await app.DisposeAsync();
    }
}

public sealed record ToolResult(bool IsError, string Text, JsonNode? Json);
