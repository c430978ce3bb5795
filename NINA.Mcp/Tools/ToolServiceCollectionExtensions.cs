/*
 * Registers the MCP server instructions, one shared ObservatoryEventLog and the whole tool catalog
 * as McpTool singletons. Consumers resolving all McpTool services get them in the order added
 * here. Nothing is built until the container resolves it. Every tool is handed the same
 * IPinsObservatory, which must already be registered, because GetRequiredService throws otherwise.
 * The instruction text depends on whether McpServerOptions marks the server read-only.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using NINA.Mcp.Observatory;
using NINA.Mcp.Tools.Catalog;

namespace NINA.Mcp.Tools;

/// <summary>
/// Registers the server instructions and every tool of the catalog.
/// </summary>
public static class ToolServiceCollectionExtensions {
    public static IServiceCollection AddPinsMcpTools(this IServiceCollection services) {
        // When no McpServerOptions is registered, the instructions are built as if the server were
        // not read-only.
        services.AddSingleton<McpServerInstructions>(provider =>
            new McpServerInstructions(PinsInstructions.Build(provider.GetService<McpServerOptions>()?.ReadOnly ?? false)));
        // TryAdd keeps an ObservatoryEventLog registered earlier; otherwise this single instance
        // is the one GetEventsTool receives below.
        services.TryAddSingleton<ObservatoryEventLog>();

        Add(services, observatory => new GetStatusTool(observatory));
        Add(services, observatory => new GetRecentImagesTool(observatory));
        Add(services, observatory => new GetSequenceTool(observatory));
        Add(services, observatory => new ListSavedSequencesTool(observatory));
        Add(services, observatory => new ListTargetTemplatesTool(observatory));
        Add(services, observatory => new GetJobTool(observatory));
        Add(services, observatory => new ListJobsTool(observatory));
        Add(services, observatory => new GetGuiderReportTool(observatory));
        Add(services, observatory => new GetCoachReportTool(observatory));
        Add(services, observatory => new ListGuideIncidentsTool(observatory));
        Add(services, observatory => new GetGuideIncidentTool(observatory));
        Add(services, observatory => new ReadLogTool(observatory));
        Add(services, observatory => new PlanTargetsTool(observatory));
        Add(services, observatory => new FindTargetsTool(observatory));
        // Registered directly because it also needs a clock: a registered TimeProvider is used,
        // and otherwise the system clock.
        services.AddSingleton<McpTool>(provider => new GetSessionSummaryTool(
            provider.GetRequiredService<IPinsObservatory>(),
            provider.GetService<TimeProvider>() ?? TimeProvider.System));
        Add(services, observatory => new GetSystemHealthTool(observatory));
        // Receives the same ObservatoryEventLog singleton registered above.
        services.AddSingleton<McpTool>(provider => new GetEventsTool(
            provider.GetRequiredService<IPinsObservatory>(),
            provider.GetRequiredService<ObservatoryEventLog>()));

        Add(services, observatory => new StopAllTool(observatory));
        Add(services, observatory => new CancelJobTool(observatory));
        Add(services, observatory => new StopSequenceTool(observatory));
        Add(services, observatory => new StopGuidingTool(observatory));
        Add(services, observatory => new SecureObservatoryTool(observatory));

        Add(services, observatory => new ConnectDeviceTool(observatory));
        Add(services, observatory => new DisconnectDeviceTool(observatory));
        Add(services, observatory => new SlewMountTool(observatory));
        // The three mount-motion tools come from MountMotionTool members passed straight in as the
        // factory.
        Add(services, MountMotionTool.Park);
        Add(services, MountMotionTool.Unpark);
        Add(services, MountMotionTool.Home);
        Add(services, observatory => new SetTrackingTool(observatory));
        Add(services, observatory => new CaptureImageTool(observatory));
        Add(services, observatory => new CoolCameraTool(observatory));
        Add(services, observatory => new WarmCameraTool(observatory));
        Add(services, observatory => new MoveFocuserTool(observatory));
        Add(services, observatory => new RunAutofocusTool(observatory));
        Add(services, observatory => new ChangeFilterTool(observatory));
        Add(services, observatory => new StartGuidingTool(observatory));
        Add(services, observatory => new SetSwitchTool(observatory));
        Add(services, observatory => new PlateSolveTool(observatory));
        Add(services, observatory => new CenterTargetTool(observatory));
        Add(services, observatory => new MoveRotatorTool(observatory));
        Add(services, observatory => new ControlFlatDeviceTool(observatory));
        Add(services, observatory => new ControlDomeTool(observatory));

        Add(services, observatory => new LoadSequenceTool(observatory));
        Add(services, observatory => new AddTargetTool(observatory));
        Add(services, observatory => new ClearTargetsTool(observatory));
        Add(services, observatory => new SaveSequenceTool(observatory));
        Add(services, observatory => new StartSequenceTool(observatory));
        Add(services, observatory => new ResetSequenceTool(observatory));
        return services;
    }

    /// <summary>
    /// Wraps a factory as a singleton McpTool registration, so each tool is created once, on first
    /// resolution, with the registered observatory.
    /// </summary>
    private static void Add(IServiceCollection services, Func<IPinsObservatory, McpTool> create) {
        services.AddSingleton<McpTool>(provider => create(provider.GetRequiredService<IPinsObservatory>()));
    }
}
