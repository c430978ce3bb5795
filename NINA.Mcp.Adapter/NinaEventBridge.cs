/*
 * Records NINA equipment, guiding, imaging and sequence activity as entries in the observatory
 * event log. StartAsync resolves each service from the provider and attaches handlers only for
 * those registered. Each attachment stores a matching detach action that StopAsync runs. Device
 * watches collect in a shared list during StartAsync. A background loop then copies that list,
 * gives each watch a connection tracker, and checks every device every few seconds, publishing
 * state changes and running connect handlers. A shared cancellation source, cancelled by StopAsync
 * or by the host stopping, ends both that loop and the deferred sequence subscription.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using NINA.Core.Utility;
using NINA.Equipment.Interfaces;
using NINA.Equipment.Interfaces.Mediator;
using NINA.Equipment.Interfaces.ViewModel;
using NINA.Image.Interfaces;
using NINA.Mcp.Observatory;
using NINA.Sequencer.Interfaces.Mediator;
using NINA.WPF.Base.Interfaces.Mediator;

namespace NINA.Mcp.Adapter;

/// <summary>
/// Subscribes to NINA's mediator events and writes them, with guiding incidents from
/// <see cref="IAdvancedGuider.AdvancedGuiderEvent" />, to the <see cref="ObservatoryEventLog" />,
/// so clients can ask what happened.
/// </summary>
/// <remarks>
/// Only observations are recorded: nothing here drives, mutates or cancels equipment. Each event
/// type is wired only when its service is registered.
/// </remarks>
public sealed class NinaEventBridge : IHostedService {
    /// <summary>How often device connection state is checked to catch a connection dropped
    /// without an error (cable, network, driver gone). NINA's mediators raise no event for it.</summary>
    private static readonly TimeSpan ConnectionPollInterval = TimeSpan.FromSeconds(3);

    /// <summary>At most one "incident saved" entry a minute: a storm of them would drown the
    /// entries that matter.</summary>
    private static readonly TimeSpan IncidentSavedInterval = TimeSpan.FromMinutes(1);

    /// <summary>
    /// Services are resolved one type at a time in Subscribe, so a missing service skips only its
    /// own events.
    /// </summary>
    private readonly IServiceProvider services;
    private readonly ObservatoryEventLog log;
    /// <summary>
    /// Detach actions, locked on the list itself because the sequence subscription adds its entry
    /// from a background task, not from StartAsync.
    /// </summary>
    private readonly List<Action> unsubscribers = [];
    /// <summary>
    /// Filled by WatchDevice during StartAsync; the poll loop copies it once when it begins and
    /// never reads it again.
    /// </summary>
    private readonly List<DeviceWatch> devices = [];
    /// <summary>
    /// Cancelled by StopAsync or by the host's ApplicationStopping; it ends the poll loop's delay
    /// and the sequence mediator's initialization wait.
    /// </summary>
    private readonly CancellationTokenSource stopping = new();

    /// <summary>
    /// Guards both fields below together, since incident events can arrive on any thread.
    /// </summary>
    private readonly object incidentGate = new();
    /// <summary>
    /// MinValue makes the first "incident saved" always pass the one-minute window.
    /// </summary>
    private DateTime lastIncidentSavedAt = DateTime.MinValue;
    /// <summary>
    /// Count of saved incidents skipped since the last recorded one; it is reported and reset when
    /// the next one passes.
    /// </summary>
    private int suppressedIncidentSaves;

    public NinaEventBridge(IServiceProvider services, ObservatoryEventLog log) {
        this.services = services ?? throw new ArgumentNullException(nameof(services));
        this.log = log ?? throw new ArgumentNullException(nameof(log));
    }

    /// <summary>
    /// Returns at once; the connection polling and the sequence wait continue on background tasks.
    /// </summary>
    public Task StartAsync(CancellationToken cancellationToken) {
        // Cancelling on ApplicationStopping stops the background loops as soon as shutdown begins,
        // before StopAsync is called.
        Subscribe<IHostApplicationLifetime>(lifetime => lifetime.ApplicationStopping.Register(() => stopping.Cancel()));

        // The camera mediator is resolved again further down for download timeouts; each Subscribe
        // call catches its own failure.
        Subscribe<ICameraMediator>(mediator => WatchDevice<ICameraVM, ICameraConsumer, NINA.Equipment.Equipment.MyCamera.CameraInfo>(mediator, "camera"));
        Subscribe<ITelescopeMediator>(mediator => {
            WatchDevice<ITelescopeVM, ITelescopeConsumer, NINA.Equipment.Equipment.MyTelescope.TelescopeInfo>(mediator, "mount");
            WatchMount(mediator);
        });
        Subscribe<IFocuserMediator>(mediator => WatchDevice<IFocuserVM, IFocuserConsumer, NINA.Equipment.Equipment.MyFocuser.FocuserInfo>(mediator, "focuser"));
        Subscribe<IFilterWheelMediator>(mediator => WatchDevice<IFilterWheelVM, IFilterWheelConsumer, NINA.Equipment.Equipment.MyFilterWheel.FilterWheelInfo>(mediator, "filter_wheel"));
        Subscribe<IGuiderMediator>(mediator => {
            // The guider's watch is passed on so the drop consumer reports to the same tracker
            // that the poll loop creates for it.
            WatchGuiderDrops(mediator, WatchDevice<IGuiderVM, IGuiderConsumer, NINA.Equipment.Equipment.MyGuider.GuiderInfo>(mediator, "guider"));
            WatchGuiding(mediator);
        });
        Subscribe<IRotatorMediator>(mediator => WatchDevice<IRotatorVM, IRotatorConsumer, NINA.Equipment.Equipment.MyRotator.RotatorInfo>(mediator, "rotator"));
        Subscribe<IFlatDeviceMediator>(mediator => WatchDevice<IFlatDeviceVM, IFlatDeviceConsumer, NINA.Equipment.Equipment.MyFlatDevice.FlatDeviceInfo>(mediator, "flat_device"));
        Subscribe<IDomeMediator>(mediator => WatchDevice<IDomeVM, IDomeConsumer, NINA.Equipment.Equipment.MyDome.DomeInfo>(mediator, "dome"));
        Subscribe<ISwitchMediator>(mediator => WatchDevice<ISwitchVM, ISwitchConsumer, NINA.Equipment.Equipment.MySwitch.SwitchInfo>(mediator, "switch"));
        Subscribe<IWeatherDataMediator>(mediator => WatchDevice<IWeatherDataVM, IWeatherDataConsumer, NINA.Equipment.Equipment.MyWeatherData.WeatherDataInfo>(mediator, "weather"));
        // WatchSafety sets the watch's OnConnected so that the poll loop seeds an unsafe state on
        // connect.
        Subscribe<ISafetyMonitorMediator>(mediator => WatchSafety(mediator, WatchDevice<ISafetyMonitorVM, ISafetyMonitorConsumer, NINA.Equipment.Equipment.MySafetyMonitor.SafetyMonitorInfo>(mediator, "safety_monitor")));

        Subscribe<ICameraMediator>(WatchCamera);
        Subscribe<IImageSaveMediator>(WatchImageSaving);
        Subscribe<ISequenceMediator>(WatchSequence);

        Subscribe<IAdvancedGuider>(WatchInternalGuider);

        // Started after every WatchDevice call above, so the list it copies already holds every
        // watch; the task is not awaited.
        _ = Task.Run(() => PollConnectionsAsync(stopping.Token));

        return Task.CompletedTask;
    }

    /// <summary>
    /// Cancelling first stops the polling before handlers are detached. Each detach runs in its own
    /// try, so one failure does not stop the rest. Clearing the list makes a second call do
    /// nothing.
    /// </summary>
    public Task StopAsync(CancellationToken cancellationToken) {
        stopping.Cancel();
        lock (unsubscribers) {
            foreach (var unsubscribe in unsubscribers) {
                try { unsubscribe(); } catch (Exception ex) { Logger.Debug("MCP: unsubscribing an event failed: " + ex.Message); }
            }
            unsubscribers.Clear();
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// A missing service is logged at debug level and skipped. An exception thrown while wiring is
    /// logged so StartAsync still wires the remaining services; handlers attached before the throw
    /// stay attached along with their detach actions.
    /// </summary>
    private void Subscribe<T>(Action<T> watch) where T : class {
        try {
            if (services.GetService<T>() is not T mediator) {
                Logger.Debug("MCP: no " + typeof(T).Name + " registered; its events are not recorded");
                return;
            }
            watch(mediator);
        } catch (Exception ex) {
            Logger.Error("MCP: subscribing to the events of " + typeof(T).Name + " failed", ex);
        }
    }

    private void OnUnsubscribe(Action unsubscribe) {
        lock (unsubscribers) {
            unsubscribers.Add(unsubscribe);
        }
    }

    /// <summary>
    /// Tells the device's tracker about requested disconnects and adds the device to the periodic
    /// connection check, so a connection dropped without an error (cable, network, driver gone)
    /// is recorded as a <c>device</c> entry too.
    /// </summary>
    private DeviceWatch WatchDevice<THandler, TConsumer, TInfo>(
        IDeviceMediator<THandler, TConsumer, TInfo> mediator,
        string device)
        where THandler : IDeviceVM<TInfo>
        where TConsumer : IDeviceConsumer<TInfo> {
        // Connected only when the mediator's info is a DeviceInfo with Connected set; any other
        // info counts as disconnected, and exceptions are handled by IsConnected below.
        var watch = new DeviceWatch(device, () => mediator.GetInfo() is NINA.Equipment.Equipment.DeviceInfo info && info.Connected);

        // The tracker is null until the poll loop starts, so a disconnect requested before then is
        // not passed on.
        Func<object?, EventArgs, Task> disconnected = (_, _) => {
            watch.Tracker?.DisconnectRequested(DateTime.UtcNow);
            return Task.CompletedTask;
        };
        mediator.Disconnected += disconnected;
        OnUnsubscribe(() => mediator.Disconnected -= disconnected);

        lock (devices) {
            devices.Add(watch);
        }
        return watch;
    }

    /// <summary>
    /// Records a dropped guider connection: the guider's viewmodel disposes its device when the
    /// connection is lost and raises no event, leaving the info showing connected. A consumer is
    /// notified after the mediator's own notification, so the device here is already disposed.
    /// </summary>
    private void WatchGuiderDrops(IGuiderMediator mediator, DeviceWatch watch) {
        // The tracker is read when the drop happens, not now, so a drop only reaches the tracker
        // once polling has created it.
        var consumer = new GuiderDropConsumer(mediator, () => watch.Tracker?.ConnectionDropped(DateTime.UtcNow));
        mediator.RegisterConsumer(consumer);
        OnUnsubscribe(() => mediator.RemoveConsumer(consumer));
    }

    /// <summary>
    /// Polls every watched device's connection state (on a background thread): records a drop whose
    /// event was missed and runs the connect handling for connects found during a poll.
    /// </summary>
    private async Task PollConnectionsAsync(CancellationToken cancellationToken) {
        // Copied under the lock so the loop can iterate without holding it.
        List<DeviceWatch> watches;
        lock (devices) {
            watches = devices.ToList();
        }
        foreach (var watch in watches) {
            // The initial state comes from a probe whose failure counts as disconnected, so an
            // unreadable device at startup is tracked as not connected.
            watch.Tracker = new DeviceConnectionTracker(watch.Device, IsConnected(watch, fallback: false));
            if (watch.Tracker.WasConnected) {
                RunOnConnected(watch); // already connected when the MCP server started
            }
        }

        try {
            while (!cancellationToken.IsCancellationRequested) {
                // Cancellation makes the delay throw OperationCanceledException, which ends the
                // loop quietly below.
                await Task.Delay(ConnectionPollInterval, cancellationToken);
                foreach (var watch in watches) {
                    // Each device has its own try, so one failing check does not skip the devices
                    // after it.
                    try {
                        await CheckConnectionAsync(watch);
                    } catch (Exception ex) {
                        Logger.Error($"MCP: checking the connection of the {watch.Device} failed", ex);
                    }
                }
            }
        } catch (OperationCanceledException) {
        }
    }

    private async Task CheckConnectionAsync(DeviceWatch watch) {
        var tracker = watch.Tracker;
        // A failing probe falls back to the last known state, so the tracker sees no change and
        // nothing is published for it.
        var changes = tracker.Poll(IsConnected(watch, tracker.WasConnected), DateTime.UtcNow);
        foreach (var change in changes) {
            // Every change the tracker returns becomes a "device" entry carrying the device name.
            await Publish("device", change.Severity, change.Message, Data("device", watch.Device));
        }
        // The connect handler runs once per poll, even if several changes report a connect.
        if (changes.Any(change => change.Connected)) {
            RunOnConnected(watch);
        }
    }

    /// <summary>
    /// Handler exceptions are logged at debug level so they never end the poll loop.
    /// </summary>
    private static void RunOnConnected(DeviceWatch watch) {
        try {
            watch.OnConnected?.Invoke();
        } catch (Exception ex) {
            Logger.Debug($"MCP: handling the connection of the {watch.Device} failed: {ex.Message}");
        }
    }

    private static bool IsConnected(DeviceWatch watch, bool fallback) {
        try {
            return watch.IsConnected();
        } catch (Exception) {
            return fallback;
        }
    }

    /// <summary>The per-device state of one connection watch: its tracker and callbacks.</summary>
    private sealed class DeviceWatch(string device, Func<bool> isConnected) {
        public string Device { get; } = device;
        public Func<bool> IsConnected { get; } = isConnected;

        /// <summary>Tracks the device; set when the polling starts.</summary>
        public DeviceConnectionTracker? Tracker { get; set; }

        /// <summary>Invoked once per connection, on a background thread.</summary>
        public Action? OnConnected { get; set; }
    }

    /// <summary>
    /// Holds an interest in the guider device: notified after the mediator's own notification, so
    /// the mediator no longer holds the device it disposed when the connection was lost.
    /// </summary>
    private sealed class GuiderDropConsumer(IGuiderMediator mediator, Action dropped) : IGuiderConsumer {
        /// <summary>
        /// Starts false, so the first update only records the state; only a
        /// connected-to-disconnected transition can report a drop.
        /// </summary>
        private bool connected;

        public void UpdateDeviceInfo(NINA.Equipment.Equipment.MyGuider.GuiderInfo deviceInfo) {
            var wasConnected = connected;
            connected = deviceInfo?.Connected ?? false;
            // The drop is reported only while the mediator still returns a device; a null device
            // or an exception from GetDevice suppresses it.
            if (wasConnected && !connected && HoldsDevice()) {
                dropped();
            }
        }

        private bool HoldsDevice() {
            try {
                return mediator.GetDevice() is not null;
            } catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Holds nothing to release.
        /// </summary>
        public void Dispose() {
        }
    }

    // Helpers below serve the subscriptions above.

    private void WatchSafety(ISafetyMonitorMediator mediator, DeviceWatch watch) {
        // Guards published, because IsSafeChanged and OnConnected run on different threads.
        var gate = new object();
        // The last state recorded, or null when none has been recorded since the last connect.
        // Repeating the same value is skipped: true, true, false records "safe" once, then
        // "unsafe".
        bool? published = null;

        void Publish(bool isSafe) {
            lock (gate) {
                if (published == isSafe) {
                    return;
                }
                published = isSafe;
            }
            // Called outside the lock; "this." is needed because the local function Publish hides
            // the class method.
            _ = this.Publish(
                "safety",
                isSafe ? EventSeverity.Info : EventSeverity.Critical,
                isSafe ? "The safety monitor reports safe." : "The safety monitor reports UNSAFE.",
                Data("isSafe", isSafe));
        }

        // A state change from a disconnected monitor is ignored, so a link going down records no
        // UNSAFE entry.
        EventHandler<IsSafeEventArgs> changed = (_, args) => {
            // Only a connected monitor's state is recorded.
            if (mediator.GetInfo() is not { Connected: true }) {
                return;
            }
            Publish(args.IsSafe);
        };

        // Connected while already unsafe: the viewmodel raises nothing when the link comes up, so
        // the state NINA already knows is seeded here instead.
        watch.OnConnected = () => {
            // Clearing the last state lets the first state after a reconnect be recorded even if
            // it equals the state before the drop.
            lock (gate) {
                published = null;
            }
            // Only an unsafe state is seeded here; a safe state waits for the next IsSafeChanged.
            if (mediator.GetInfo() is { Connected: true, IsSafe: false }) {
                Publish(false);
            }
        };

        mediator.IsSafeChanged += changed;
        OnUnsubscribe(() => mediator.IsSafeChanged -= changed);
    }

    private void WatchMount(ITelescopeMediator mediator) {
        // A failed flip is recorded as Error, a successful one as Info, with the outcome also in
        // the data.
        Func<object?, NINA.Equipment.Interfaces.Mediator.AfterMeridianFlipEventArgs, Task> flipped = (_, args) => Publish(
            "mount",
            args.Success ? EventSeverity.Info : EventSeverity.Error,
            args.Success ? "Meridian flip done." : "Meridian flip failed.",
            Data("success", args.Success));

        Func<object?, EventArgs, Task> parked = (_, _) => Publish("mount", EventSeverity.Info, "Mount parked.", null);
        Func<object?, EventArgs, Task> unparked = (_, _) => Publish("mount", EventSeverity.Info, "Mount unparked.", null);

        mediator.AfterMeridianFlip += flipped;
        mediator.Parked += parked;
        mediator.Unparked += unparked;
        OnUnsubscribe(() => {
            mediator.AfterMeridianFlip -= flipped;
            mediator.Parked -= parked;
            mediator.Unparked -= unparked;
        });
    }

    private void WatchGuiding(IGuiderMediator mediator) {
        // Both guider handlers record only the transition, with no data.
        Func<object?, EventArgs, Task> started = (_, _) => Publish("guider", EventSeverity.Info, "Guiding started.", null);
        Func<object?, EventArgs, Task> stopped = (_, _) => Publish("guider", EventSeverity.Info, "Guiding stopped.", null);
        mediator.GuidingStarted += started;
        mediator.GuidingStopped += stopped;
        OnUnsubscribe(() => {
            mediator.GuidingStarted -= started;
            mediator.GuidingStopped -= stopped;
        });
    }

    private void WatchCamera(ICameraMediator mediator) {
        // Recorded as Error with no data; the handler completes synchronously, like every Publish.
        Func<object?, EventArgs, Task> timeout = (_, _) => Publish("camera", EventSeverity.Error, "The camera download timed out (USB bandwidth, cable or driver).");
        mediator.DownloadTimeout += timeout;
        OnUnsubscribe(() => mediator.DownloadTimeout -= timeout);
    }

    private void WatchImageSaving(IImageSaveMediator mediator) {
        // The file name is kept only when the path is a file URI. An empty filter, non-finite
        // duration or missing HFR becomes null. Stars are null when there is no analysis, so "not
        // analysed" differs from zero stars.
        EventHandler<ImageSavedEventArgs> saved = (_, args) => {
            IStarDetectionAnalysis? analysis = args.StarDetectionAnalysis;
            string? file = args.PathToImage?.IsFile == true ? Path.GetFileName(args.PathToImage.LocalPath) : null;
            Dictionary<string, object?> data = new() {
                ["file"] = file,
                ["filter"] = string.IsNullOrEmpty(args.Filter) ? null : args.Filter,
                ["exposureSeconds"] = Finite(args.Duration),
                ["hfr"] = Finite(analysis?.HFR ?? double.NaN),
                ["stars"] = analysis is null ? null : analysis.DetectedStars,
            };
            _ = Publish("image", EventSeverity.Info, $"Image saved: {file ?? "(unknown file)"}.", data);
        };

        Func<object?, ImageSaveFailedEventArgs, Task> failed = (_, args) => {
            // Disk full when NINA flags it or when the exception chain shows ENOSPC; the data
            // always carries the path and the failure stage.
            bool diskFull = args.IsDiskFull || IsNoSpaceLeft(args.Exception);
            return Publish(
                "image",
                EventSeverity.Error,
                diskFull
                    ? "Saving an image failed: the disk is full."
                    : "Saving an image failed: " + (args.Exception?.Message ?? "unknown error") + ".",
                new Dictionary<string, object?> {
                    ["path"] = args.FilePath,
                    ["stage"] = args.FailureStage.ToString(),
                    ["diskFull"] = diskFull,
                });
        };

        mediator.ImageSaved += saved;
        mediator.ImageSaveFailed += failed;
        OnUnsubscribe(() => {
            mediator.ImageSaved -= saved;
            mediator.ImageSaveFailed -= failed;
        });
    }

    private void WatchSequence(ISequenceMediator mediator) {
        // The starting entry has no data; the finished entry covers any way a sequence ends.
        Func<object?, EventArgs, Task> starting = (_, _) => Publish("sequence", EventSeverity.Info, "Sequence starting.");

        Func<object?, EventArgs, Task> finished = (_, _) => Publish(
            "sequence",
            EventSeverity.Info,
            "Sequence ended (finished, stopped or failed); get_sequence shows where.");

        // The mediator is initialized after the bridge starts; waits for it, then subscribes.
        _ = Task.Run(async () => {
            try {
                while (!mediator.Initialized) {
                    await Task.Delay(500, stopping.Token);
                }

                mediator.SequenceStarting += starting;
                mediator.SequenceFinished += finished;
                // Registered from this background task, which is why OnUnsubscribe locks the list.
                OnUnsubscribe(() => {
                    mediator.SequenceStarting -= starting;
                    mediator.SequenceFinished -= finished;
                });
            } catch (OperationCanceledException) {
            } catch (Exception ex) {
                Logger.Error("MCP: subscribing to the sequence events failed", ex);
            }
        });
    }

    /// <summary>
    /// Records guiding incidents from the built-in guider's advanced recorder: guiding problems NINA
    /// itself reports, which the coarse guider events above never reveal.
    /// See <see cref="IAdvancedGuider.AdvancedGuiderEvent" />.
    /// </summary>
    private void WatchInternalGuider(IAdvancedGuider guider) {
        // The event type is a string; types other than "alert" and "incident", and payloads of
        // another class, are ignored. Any exception is logged at debug level so it never reaches
        // the guider.
        EventHandler<NINA.Equipment.Equipment.MyGuider.Advanced.AdvancedGuiderEventArgs> handler = (_, args) => {
            try {
                switch (args.Type) {
                    case "alert":
                        if (args.Payload is NINA.Equipment.Equipment.MyGuider.Advanced.AdvancedGuiderAlert alert) {
                            // Only "Critical" and "Warning" keep their level; any other or null
                            // severity is recorded as Info.
                            EventSeverity severity = alert.Severity switch {
                                "Critical" => EventSeverity.Critical,
                                "Warning" => EventSeverity.Warning,
                                _ => EventSeverity.Info,
                            };
                            // The title alone becomes the message when the detail is empty.
                            _ = Publish("guider", severity, string.IsNullOrEmpty(alert.Detail) ? alert.Title : $"{alert.Title}: {alert.Detail}", new Dictionary<string, object?> {
                                ["code"] = alert.CodeName,
                                ["fix"] = alert.Fix,
                                ["incidentId"] = alert.IncidentId,
                            });
                        }
                        break;
                    case "incident":
                        if (args.Payload is not NINA.Equipment.Equipment.MyGuider.Advanced.AdvancedIncidentEvent incident) {
                            break;
                        }
                        // A started incident is always recorded; a saved one only when the
                        // one-minute slot is free; other actions are dropped.
                        if (incident.Action == "started") {
                            _ = Publish("guider", EventSeverity.Warning, $"Guiding incident started ({incident.Summary?.Kind ?? "unknown"}); the flight recorder is recording.", new Dictionary<string, object?> {
                                ["incidentId"] = incident.Id,
                            });
                        } else if (incident.Action == "saved" && TakeIncidentSavedSlot(out int suppressed)) {
                            // Only the first entry after a quiet minute mentions how many saves
                            // were skipped before it.
                            string batch = suppressed > 0
                                ? $" {suppressed} more incident(s) were saved in the minute before; list_guide_incidents has them all."
                                : string.Empty;
                            _ = Publish(
                                "guider",
                                EventSeverity.Info,
                                $"Guiding incident saved ({incident.Summary?.Kind ?? "unknown"}, {incident.Summary?.FrameCount ?? 0} frames); get_guide_incident has the details.{batch}",
                                new Dictionary<string, object?> {
                                    ["incidentId"] = incident.Id,
                                    ["cause"] = incident.Summary?.Cause,
                                    ["endReason"] = incident.Summary?.EndReason,
                                    ["suppressedBefore"] = suppressed > 0 ? suppressed : null,
                                });
                        }
                        break;
                }
            } catch (Exception ex) {
                Logger.Debug("MCP: recording a guider event failed: " + ex.Message);
            }
        };

        guider.AdvancedGuiderEvent += handler;
        OnUnsubscribe(() => guider.AdvancedGuiderEvent -= handler);
    }

    /// <summary>Whether an "incident saved" entry may be recorded now, and how many were skipped before it.</summary>
    private bool TakeIncidentSavedSlot(out int suppressed) {
        // The window counts from the last recorded entry, not the last event. Saves at 0 s, 20 s
        // and 40 s: the first passes, and the next two are counted. A save at 65 s passes with
        // suppressed = 2, and the count resets to 0.
        lock (incidentGate) {
            DateTime now = DateTime.UtcNow;
            if (now - lastIncidentSavedAt < IncidentSavedInterval) {
                suppressedIncidentSaves++;
                suppressed = 0;
                return false;
            }
            suppressed = suppressedIncidentSaves;
            suppressedIncidentSaves = 0;
            lastIncidentSavedAt = now;
            return true;
        }
    }

    /// <summary>
    /// Records synchronously and returns a completed task, so it serves both event handlers that
    /// return a Task and void ones. Log failures are logged at debug level so handlers never throw
    /// into NINA.
    /// </summary>
    private Task Publish(string kind, EventSeverity severity, string message, IReadOnlyDictionary<string, object?>? data = null) {
        try {
            log.Publish(kind, severity, message, data);
        } catch (Exception ex) {
            Logger.Debug("MCP: recording an event failed: " + ex.Message);
        }
        return Task.CompletedTask;
    }

    /// <summary>A disk-full write failure (ENOSPC, outside Windows), also when wrapped in other exceptions.</summary>
    private static bool IsNoSpaceLeft(Exception? exception) {
        // Walks the InnerException chain. On Windows no exception matches, so disk-full there
        // comes only from the event's IsDiskFull flag.
        while (exception is not null) {
            // Only the low 16 bits of HResult are compared with 28.
            if (!OperatingSystem.IsWindows() && exception is System.IO.IOException io && (io.HResult & 0xFFFF) == 0x1C) {
                return true; // ENOSPC (28)
            }
            if (exception is AggregateException aggregate) {
                // An aggregate is decided by checking every inner exception recursively; the loop
                // stops there.
                return aggregate.InnerExceptions.Any(IsNoSpaceLeft);
            }
            exception = exception.InnerException;
        }
        return false;
    }

    /// <summary>
    /// Builds a one-entry data dictionary; the value may be null.
    /// </summary>
    private static Dictionary<string, object?> Data(string key, object? value) => new() { [key] = value };

    /// <summary>NaN and infinities do not serialize to JSON.</summary>
    private static double? Finite(double value) => double.IsFinite(value) ? value : null;
}
