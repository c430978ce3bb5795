/*
 * Checks how the token shapes the server and that the event bridge it starts turns device changes
 * into events. With the token, tools/list gives 48 tools and without it 19, while get_status
 * answers either way with 11 devices.
 */
using Microsoft.Extensions.DependencyInjection;
using NINA.Rig;

namespace NINA.Tests;

/// <summary>The start class's composition: token and read-only mode, and the event bridge it starts.</summary>
public class StartTests
{
    [Theory]
    [InlineData(SimulatedServer.Token, 48)]
    [InlineData(null, 19)]
    public async Task TheTokenDecidesBetweenFullControlAndReadOnly(string? token, int tools)
    {
        await using var server = await SimulatedServer.StartAsync(token);
        var (_, body) = await server.PostAsync("""{"jsonrpc":"2.0","id":1,"method":"tools/list"}""");
        Assert.Equal(tools, body!["result"]!["tools"]!.AsArray().Count);
        var status = await server.CallAsync("get_status");
        Assert.False(status.IsError);
        Assert.Equal(11, status.Json!["devices"]!.AsArray().Count);
    }

    [Fact]
    public async Task ADroppedDeviceAndAnUnsafeSkyAreReported()
    {
        await using var server = await SimulatedServer.StartAsync();
        // The cursor is read before any device connects, so the connect event lies after it.
        var cursor = (long)(await server.CallAsync("get_events")).Json!["nextSinceId"]!;
        await server.PrepareRigAsync("camera", "safety_monitor");
        var rig = server.Services.GetRequiredService<SimulatedRig>();

        // The bridge polls the connections every few seconds.
        async Task<string> WaitForAsync(string severity, string expected)
        {
            // Up to 10 polls, each waiting up to 5 seconds for events passing min_severity. The
            // cursor moves on with every page, so an event is never matched twice.
            for (var attempt = 0; attempt < 10; attempt++)
            {
                var page = (await server.CallAsync("get_events", new { since_id = cursor, wait_seconds = 5, min_severity = severity })).Json!;
                cursor = (long)page["nextSinceId"]!;
                if (page["events"]!.AsArray().Select(entry => (string)entry!["message"]!).FirstOrDefault(message => message.Contains(expected)) is { } found)
                {
                    return found;
                }
            }

            // Returned as a plain string rather than thrown, so a timeout shows up as a mismatch
            // in the calling assertion.
            return "nothing";
        }

        // Seen connected by the poll first, then lost without a disconnect request.
        Assert.Equal("The camera connected.", await WaitForAsync("info", "camera"));
        // LoseConnection drops the link without a disconnect request, which must come back at
        // error severity, not as the info event of a requested disconnect.
        rig.Camera.LoseConnection();
        Assert.Equal("The camera lost its connection (dropped without a disconnect request).", await WaitForAsync("error", "camera"));

        rig.SafetyMonitor.SetSafe(false);
        Assert.Equal("The safety monitor reports UNSAFE.", await WaitForAsync("critical", "UNSAFE"));
    }
}
