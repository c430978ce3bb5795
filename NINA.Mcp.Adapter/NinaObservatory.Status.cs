/*
 * Reports the observatory's state and its recent images. GetStatus reads one status for each
 * DeviceKind value, then the sequence's running state and running item names. A failure reading
 * the sequence is logged at debug level and reported as not running with no items, so the device
 * list is still returned. GetRecentImages returns images from a snapshot of the image history,
 * newest first by Id.
 */
using NINA.Core.Utility;
using NINA.Equipment.Interfaces;
using NINA.Equipment.Interfaces.Mediator;
using NINA.Equipment.Model;
using NINA.Mcp.Observatory;
using NINA.Mcp.Tools;
using NINA.Profile.Interfaces;
using NINA.WPF.Base.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace NINA.Mcp.Adapter;

public sealed partial class NinaObservatory
{
    public ObservatoryStatus GetStatus()
    {
        var devices = new List<DeviceStatus>();
        // Enum.GetValues lists every DeviceKind member, so a new kind is reported without changes
        // here.
        foreach (var kind in Enum.GetValues<DeviceKind>())
        {
            devices.Add(ReadDevice(kind));
        }

        bool sequenceRunning;
        IReadOnlyList<string> running;
        try
        {
            sequenceRunning = sequence.IsRunningOrStarting();
            running = sequence.GetRunningItemNames();
        }
        catch (Exception ex)
        {
            Logger.Debug($"MCP: reading the sequence state failed: {ex.Message}");
            sequenceRunning = false;
            running = Array.Empty<string>();
        }

        return new ObservatoryStatus(devices, sequenceRunning, running, DateTimeOffset.Now);
    }

    public IReadOnlyList<ImageRecord> GetRecentImages(int count)
    {
        // Zero or negative counts return an empty list without reading the history.
        if (count <= 0)
        {
            return [];
        }

        // Null entries are dropped before sorting, and a higher Id counts as newer.
        return SnapshotImageHistory().Where(p => p != null)
            .OrderByDescending(p => p!.Id)
            .Take(count)
            .Select(ToImageRecord)
            .ToList();
    }
}
