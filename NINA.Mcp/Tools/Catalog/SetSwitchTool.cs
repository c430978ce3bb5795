/*
 * Implements set_switch. ReadTarget picks the switch either by device and channel identity or by
 * index and name, throwing ToolArgumentException on any inconsistent mix. ExecuteAsync then wraps
 * SetSwitchAsync in a background job that holds the "switch" resource through RunJobAsync. Because
 * argument errors are thrown first, a bad call never creates a job.
 */
using System.Globalization;
using NINA.Mcp.Jobs;
using NINA.Mcp.Observatory;

namespace NINA.Mcp.Tools.Catalog;

/// <summary>Sets one writable switch of the switch device (outlet, heater).</summary>
internal sealed class SetSwitchTool(IPinsObservatory observatory) : ObservatoryTool(observatory)
{
    public override string Name => "set_switch";
    public override string Title => "Set switch";

    public override string Description =>
        "Sets one writable switch of the connected switch device (power outlets, dew heaters, USB ports). get_status lists the switches with deviceId, channelId, index, name, current value, min, max and writable flag; on/off switches use 0 and 1. Name the switch by device_id and channel_id from get_status (they stay the same when the switch list is rebuilt); only a switch listed without a deviceId is named by index together with its name, and a name that no longer matches the index is refused. Switching power can cut off devices (camera, mount): confirm with the user first. Runs as a background job holding the switch device.";

    public override ToolAnnotations Annotations => ToolAnnotations.Hardware;

    /// <summary>
    /// Execution goes through RunJobAsync below instead of answering directly.
    /// </summary>
    protected override bool StartsJob => true;

    protected override void DefineArguments(ToolSchema arguments)
    {
        arguments.String("device_id", "The switch's deviceId as listed in get_status.");
        arguments.Integer("channel_id", "The switch's channelId as listed in get_status.", minimum: 0, maximum: short.MaxValue);
        arguments.Integer("index", "Only for a switch listed without a deviceId: its zero-based index in get_status.", minimum: 0, maximum: 1000);
        arguments.String("name", "With index: the switch's name as listed in get_status.");
        arguments.Number("value", "New value within the switch's min..max (0/1 for on/off switches).", required: true);
    }

    protected override Task<ToolCallResult> ExecuteAsync(ToolArguments arguments, ToolContext context, CancellationToken cancellationToken)
    {
        var target = ReadTarget(arguments);
        // Only presence is checked here; the value is not compared with the switch's min..max.
        var value = arguments.GetDouble("value", required: true)!.Value;
        // The invariant culture keeps a dot as the decimal separator, and the 0.### format shows
        // up to three decimals: 1.23456 prints as 1.235 and 1 as 1.
        var request = new JobRequest("switch", string.Create(CultureInfo.InvariantCulture, $"Set switch {target} to {value:0.###}"), "switch");

        return RunJobAsync(arguments, context, request,
            async token => JobPayload.ToOutcome(await Observatory.SetSwitchAsync(target, value, token).ConfigureAwait(false)), cancellationToken);
    }

    /// <summary>Identity (device_id+channel_id) or, for a list without identity, index+name.</summary>
    private static SwitchTarget ReadTarget(ToolArguments arguments)
    {
        var deviceId = arguments.GetString("device_id");
        var channelId = arguments.GetInt("channel_id");
        var index = arguments.GetInt("index");
        var name = arguments.GetString("name");

        // Either argument of a pair selects its mode. A lone channel_id therefore enters identity
        // mode and then fails the check that both are required.
        var byIdentity = deviceId is not null || channelId is not null;
        var byPosition = index is not null || name is not null;
        // For example, index 3 together with device_id "x" is refused here before either mode is
        // tried.
        if (byIdentity && byPosition)
        {
            throw new ToolArgumentException("Name the switch either by device_id and channel_id or by index and name, not both.");
        }

        if (byIdentity)
        {
            // A device_id that is only whitespace counts as missing.
            if (string.IsNullOrWhiteSpace(deviceId) || channelId is null)
            {
                throw new ToolArgumentException("Arguments 'device_id' and 'channel_id' are required together (see get_status).");
            }

            return SwitchTarget.ForIdentity(deviceId, channelId.Value);
        }

        // Also reached when no naming argument is given at all, which yields the general guidance
        // message.
        if (index is null || string.IsNullOrWhiteSpace(name))
        {
            throw new ToolArgumentException("Name the switch by 'device_id' and 'channel_id' from get_status, or, for a switch listed without a deviceId, by 'index' and 'name'.");
        }

        return SwitchTarget.ForIndex(index.Value, name);
    }
}
