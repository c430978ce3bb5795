using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using NINA.Mcp.Adapter.Sequence;
using NINA.Mcp.Jobs;
using NINA.Mcp.Observatory;
using NINA.Mcp.Protocol;
using NINA.Mcp.Tools;
using NINA.Mcp.Transport;

namespace NINA.Mcp.Adapter;

/// <summary>
/// Builds the MCP web host on the application's services and maps /mcp. The bearer token comes
/// from PINS_MCP_TOKEN (unset: read-only); the listen address is ASP.NET's own --urls setting.
/// </summary>
public static class PinsMcpServer
{
    public const string TokenVariable = "PINS_MCP_TOKEN";

    /// <param name="addHostServices">Registers the application's mediators, view models, profile and solver.</param>
    public static WebApplication Build(string[] args, Action<IServiceCollection> addHostServices)
    {
        var builder = WebApplication.CreateBuilder(args);
        var token = Environment.GetEnvironmentVariable(TokenVariable);
        var services = builder.Services;
        addHostServices(services);
        services.AddSingleton(TimeProvider.System);
        services.AddSingleton(new McpServerOptions { ReadOnly = string.IsNullOrEmpty(token) });
        services.AddSingleton(new McpBearerToken(token));
        services.AddSingleton<NinaSequenceService>();
        services.AddSingleton<IPinsObservatory, NinaObservatory>();
        services.AddSingleton<IJobManager, JobManager>();
        services.AddPinsMcpTools();
        services.AddSingleton<McpDispatcher>();
        services.AddSingleton<McpSessionStore>();
        services.AddSingleton<McpOriginValidator>();
        services.AddSingleton<McpHttpEndpoint>();
        services.AddHostedService<NinaEventBridge>();

        var app = builder.Build();
        var endpoint = app.Services.GetRequiredService<McpHttpEndpoint>();
        app.MapPost("/mcp", endpoint.HandlePostAsync);
        app.MapGet("/mcp", endpoint.HandleGetAsync);
        app.MapDelete("/mcp", endpoint.HandleDeleteAsync);
        // Running jobs are cancelled and given a moment to stop before the host goes down.
        app.Lifetime.ApplicationStopping.Register(() => app.Services.GetRequiredService<IJobManager>().Shutdown(TimeSpan.FromSeconds(10)));
        return app;
    }
}
