using NINA.Mcp.Observatory;

namespace NINA.Mcp.Adapter;

/// <summary>
/// Turns the polled connection state of one device into connect and disconnect events. A
/// requested disconnect is reported as such, not as a drop; a drop an event already marked is
/// reported once, even when the device reconnected before the poll saw it down.
/// </summary>
internal sealed class DeviceConnectionTracker(string device, bool wasConnected) {
    private readonly object gate = new();
    private DateTime? disconnectRequested;
    private DateTime? dropped;

    public bool WasConnected { get; private set; } = wasConnected;

    public void DisconnectRequested(DateTime time) {
        lock (gate) {
            disconnectRequested = time;
        }
    }

    public void ConnectionDropped(DateTime time) {
        lock (gate) {
            dropped = time;
        }
    }

    public IReadOnlyList<Change> Poll(bool connected, DateTime now) {
        lock (gate) {
            var changes = new List<Change>();
            // A drop marked by an event while the device was connected counts even when it is
            // connected again by now; a requested disconnect never counts as a drop.
            var lost = WasConnected && (!connected || dropped is not null);
            if (lost) {
                changes.Add(disconnectRequested is not null && dropped is null
                    ? new Change(EventSeverity.Info, $"The {device} was disconnected.", false)
                    : new Change(EventSeverity.Error, $"The {device} lost its connection (dropped without a disconnect request).", false));
            }
            if (connected && (lost || !WasConnected)) {
                changes.Add(new Change(EventSeverity.Info, $"The {device} connected.", true));
            }
            if (changes.Count > 0 || !connected) {
                disconnectRequested = null;
                dropped = null;
            }
            WasConnected = connected;
            return changes;
        }
    }

    public sealed record Change(EventSeverity Severity, string Message, bool Connected);
}
