/*
 * Carries out equipment commands for the MCP observatory interface on top of NINA's device
 * mediators: autofocus, filter changes, starting and stopping guiding, and writing a switch value.
 * Each command first checks that its device reports Connected and returns early without touching
 * it otherwise. Device errors are logged and returned as failed results, while
 * OperationCanceledException is rethrown so the caller sees cancellation instead of a result.
 * Autofocus holds the camera capture block for its run and releases it in finally. Switch writes
 * resolve the target, validate range and step, write, then confirm the value through
 * ReadSwitchValue using the same matching.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NINA.Core.Model;
using NINA.Core.Model.Equipment;
using NINA.Core.Utility;
using NINA.Core.Utility.WindowService;
using NINA.Equipment.Equipment.MyCamera;
using NINA.Equipment.Equipment.MyFilterWheel;
using NINA.Equipment.Equipment.MyGuider;
using NINA.Equipment.Equipment.MySwitch;
using NINA.Equipment.Interfaces;
using NINA.Equipment.Interfaces.Mediator;
using NINA.Equipment.Interfaces.ViewModel;
using NINA.Mcp.Observatory;
using NINA.WPF.Base.Interfaces.ViewModel;
using NINA.WPF.Base.Utility.AutoFocus;

namespace NINA.Mcp.Adapter {
    public sealed partial class NinaObservatory : IPinsObservatory {
        /// <summary>
        /// The result comes from NINA's autofocus view model, run in its own tool window; every
        /// problem except cancellation comes back as an AutofocusResult with success false. With
        /// both devices disconnected, the camera message is the one reported.
        /// </summary>
        public async Task<AutofocusResult> RunAutofocusAsync(CancellationToken cancellationToken) {
            if (cameraMediator.GetInfo()?.Connected != true) {
                return new AutofocusResult(false, "Camera is not connected.", null, null, null, null);
            }
            if (focuserMediator.GetInfo()?.Connected != true) {
                return new AutofocusResult(false, "Focuser is not connected.", null, null, null, null);
            }
            var windowService = windowServiceFactory.Create();
            // A running autofocus needs both the camera (it captures its exposures) and the focuser.
            if (!TryTakeCaptureBlock(out var holdsCaptureBlock)) {
                return new AutofocusResult(false, CaptureBlockedMessage, null, null, null, null);
            }
            try {
                FilterInfo filter = null;
                // The run uses the filter currently in the wheel, looked up in the profile by
                // position only; with no wheel info or no selected filter, filter stays null and
                // the run goes ahead without one.
                var selectedFilter = filterWheelMediator.GetInfo()?.SelectedFilter;
                if (selectedFilter != null) {
                    filter = FindFilter(null, selectedFilter.Position);
                }
                var autoFocusVM = autoFocusVMFactory.Create();
                // The window is shown before the run starts and is closed in finally ten seconds
                // after the run ends, whether it succeeded, failed or was cancelled.
                windowService.Show(autoFocusVM, "Autofocus", System.Windows.ResizeMode.CanResize, System.Windows.WindowStyle.ToolWindow);
                // The user cancel button inside NINA's own window stops the run and rethrows the cancellation;
                // cancellation over the interface reaches the same token.
                var report = await autoFocusVM.StartAutoFocus(filter, cancellationToken, CreateProgress());
                // Throws if the token was cancelled even when StartAutoFocus returned normally, so
                // a cancelled run is never recorded or reported as a result.
                cancellationToken.ThrowIfCancellationRequested();
                if (report == null) {
                    return new AutofocusResult(false, "Autofocus did not produce a result (see the pins log).",
                        null, null, filter?.Name, null);
                }
                // Record the curve in the image history, exactly as the runs triggered by a sequence are recorded.
                imageHistory.AppendAutoFocusPoint(report);
                // Math.Round rounds halves to even, so a fitted point at 1234.5 reports position
                // 1234; with no calculated point, position and hfr both stay null while the run
                // still counts as a success.
                int? position = report.CalculatedFocusPoint == null
                    ? null : (int?)Math.Round(report.CalculatedFocusPoint.Position);
                double? hfr = report.CalculatedFocusPoint == null
                    ? null : Positive(report.CalculatedFocusPoint.Value);
                // The filter name prefers the one in the report and falls back to the selected
                // filter's name when the report leaves it empty.
                return new AutofocusResult(true,
                    "Autofocus finished at position " + (position?.ToString() ?? "unknown")
                    + " (" + report.Method + ", " + report.Fitting + ").",
                    position, hfr, string.IsNullOrEmpty(report.Filter) ? filter?.Name : report.Filter,
                    Number(report.Temperature));
            } catch (OperationCanceledException) {
                // Cancellation bypasses the general catch below and reaches the caller as an
                // exception; the finally still releases the block and closes the window.
                throw;
            } catch (Exception ex) {
                Logger.Error("MCP: autofocus failed", ex);
                return new AutofocusResult(false, "Autofocus failed: " + ex.Message, null, null, null, null);
            } finally {
                if (holdsCaptureBlock) {
                    cameraMediator.ReleaseCaptureBlock(this);
                }
                windowService.DelayedClose(TimeSpan.FromSeconds(10));
            }
        }

        public async Task<OperationResult> ChangeFilterAsync(string name, int? position, CancellationToken cancellationToken) {
            if (filterWheelMediator.GetInfo()?.Connected != true) {
                return OperationResult.Fail("Filter wheel is not connected.");
            }
            var filter = FindFilter(name, position);
            if (filter == null) {
                // FindFilter resolves the request against the profile from name or position; the
                // failure message quotes the name when one was given, otherwise it names the
                // position, for example position 3.
                var requested = name != null ? "'" + name + "'" : "position " + position;
                return OperationResult.Fail($"No filter {requested} in the profile. Available: {AvailableFilterNames()}.");
            }
            try {
                var moved = await filterWheelMediator.ChangeFilter(filter, cancellationToken, CreateProgress());
                cancellationToken.ThrowIfCancellationRequested();
                // When ChangeFilter returns null, the wheel's currently selected filter stands in,
                // so success is judged on the reported position either way.
                moved ??= filterWheelMediator.GetInfo()?.SelectedFilter;
                // Success is decided by position alone, and a null result from both sources counts
                // as not reached.
                if (moved == null || moved.Position != filter.Position) {
                    return OperationResult.Fail($"The filter wheel did not reach {filter.Name} (position {filter.Position});" +
                                                $" current filter: {moved?.Name ?? "unknown"}.");
                }
                return OperationResult.Ok($"Filter is now {moved.Name} (position {moved.Position}).");
            } catch (OperationCanceledException) {
                throw;
            } catch (Exception ex) {
                Logger.Error("MCP: filter change failed", ex);
                return OperationResult.Fail("Filter change failed: " + ex.Message);
            }
        }

        public async Task<OperationResult> StartGuidingAsync(bool forceCalibration, CancellationToken cancellationToken) {
            if (guiderMediator.GetInfo()?.Connected != true) {
                return OperationResult.Fail("Guider is not connected.");
            }
            try {
                // StartGuiding reports failure as false rather than an exception; with
                // forceCalibration true, the success message states that calibration ran.
                var started = await guiderMediator.StartGuiding(forceCalibration, CreateProgress(), cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();
                return started
                    ? OperationResult.Ok(forceCalibration ? "Calibrated and guiding." : "Guiding.")
                    : OperationResult.Fail("Guiding could not be started (no guide star, calibration failed or the"
                                          + " guide camera is busy); the pins log has details.");
            } catch (OperationCanceledException) {
                throw;
            } catch (Exception ex) {
                Logger.Error("MCP: start guiding failed", ex);
                return OperationResult.Fail("Starting guiding failed: " + ex.Message);
            }
        }

        public async Task<OperationResult> StopGuidingAsync(CancellationToken cancellationToken) {
            // Stopping a disconnected guider counts as success, since there is nothing to stop.
            if (guiderMediator.GetInfo()?.Connected != true) {
                return OperationResult.Ok("Guider is not connected; nothing to stop.");
            }
            // guidingStops is raised atomically once before the stop and again in finally, so it
            // changes by two for each stop that passes the connection check, whatever its outcome.
            Interlocked.Increment(ref guidingStops);
            try {
                var stopped = await guiderMediator.StopGuiding(cancellationToken);
                // A false from StopGuiding still counts as success, because it means no guiding
                // was running.
                return stopped
                    ? OperationResult.Ok("Guiding stopped.")
                    : OperationResult.Ok("Guiding was not active (the guider reported nothing to stop).");
            } catch (OperationCanceledException) {
                throw;
            } catch (Exception ex) {
                Logger.Error("MCP: stop guiding failed", ex);
                return OperationResult.Fail("Stopping guiding failed: " + ex.Message);
            } finally {
                Interlocked.Increment(ref guidingStops);
            }
        }

        /// <summary>
        /// Everything is validated before any write: the target must resolve, and the value must
        /// lie within Minimum..Maximum and on the step grid; only then is the value written and
        /// read back to confirm it.
        /// </summary>
        public async Task<OperationResult> SetSwitchAsync(SwitchTarget switchTarget, double value, CancellationToken cancellationToken) {
            var info = switchMediator.GetInfo();
            if (info?.Connected != true) {
                return OperationResult.Fail("Switch device is not connected.");
            }

            // A null WritableSwitches is treated as an empty list; this copy also fixes the
            // indexes used by index lookup and by the fallback write.
            var writable = (info.WritableSwitches ?? new System.Collections.ObjectModel.ReadOnlyCollection<IWritableSwitch>(new List<IWritableSwitch>()))
                .ToList();

            IWritableSwitch target;
            if (switchTarget.ByIdentity) {
                // A device's identity resolves to exactly one writable switch (NINA writes a device through its Id),
                // or the target is reported ambiguous/gone; readonly packs expose channels too, but a write to one
                // of those would fail anyway, and the named error beats a silent wrong-channel write.
                var matches = writable.Cast<ISwitch>()
                    .Concat(info.ReadonlySwitches ?? Enumerable.Empty<ISwitch>())
                    .Where(candidate => {
                        var identity = SwitchIdentity(candidate, info);
                        return identity != null && string.Equals(identity.Value.DeviceId, switchTarget.DeviceId, StringComparison.Ordinal)
                            && identity.Value.ChannelId == switchTarget.ChannelId;
                    })
                    .ToList();
                // Fails when no candidate or several share the identity, or when the single match
                // is a readonly switch.
                if (matches.Count != 1 || matches[0] is not IWritableSwitch byIdentity || !writable.Contains(byIdentity)) {
                    return OperationResult.Fail($"No single writable switch {switchTarget}; read get_status again (the switch list may have changed).");
                }
                target = byIdentity;
            } else {
                // Index is taken to be set whenever ByIdentity is false; the switch found there
                // must still carry the name the caller saw, so a list that shifted since
                // get_status is refused instead of written.
                var index = switchTarget.Index!.Value;
                if (index < 0 || index >= writable.Count) {
                    return OperationResult.Fail($"No writable switch with index {index}; there are {writable.Count} (see get_status).");
                }
                target = writable[index];
                if (!string.Equals(target.Name, switchTarget.Name, StringComparison.Ordinal)) {
                    return OperationResult.Fail($"Switch {index} is now \"{target.Name}\", not {switchTarget}: the switch list changed. Read get_status again.");
                }
            }
            // The range check is inclusive at both ends.
            if (value < target.Minimum || value > target.Maximum) {
                return OperationResult.Fail(FormattableString.Invariant($"Value {value} is outside {target.Name}'s range {target.Minimum}..{target.Maximum}."));
            }
            // Example: Minimum 0 and StepSize 0.5 accept 1.5 (3 steps) but reject 1.25 (2.5
            // steps); the 1e-6 tolerance absorbs floating-point error. A StepSize of zero or less
            // skips the check.
            if (target.StepSize > 0) {
                var steps = (value - target.Minimum) / target.StepSize;
                if (Math.Abs(steps - Math.Round(steps)) > 1e-6) {
                    return OperationResult.Fail(FormattableString.Invariant($"Value {value} does not match {target.Name}'s step size {target.StepSize} (from {target.Minimum})."));
                }
            }

            try {
                var identity = SwitchIdentity(target, info);
                if (identity != null) {
                    // Write through the device's stable id frame identity, so a pack
                    // connecting between the discovery read and this write cannot shift the channel.
                    await switchMediator.SetSwitchValueByIdentity(identity.Value.DeviceId, identity.Value.ChannelId,
                        value, CreateProgress(), cancellationToken);
                } else {
                    // Without an identity, the write goes by the switch's position in the list
                    // captured above, cast to short.
                    await switchMediator.SetSwitchValue((short)writable.IndexOf(target), value, CreateProgress(), cancellationToken);
                }
                // Read back from the writable switch the target resolves to now (the list may have shifted meanwhile),
                // not from the list captured before the write.
                var actual = ReadSwitchValue(identity, writable.IndexOf(target), target.Name);
                if (actual == null) {
                    return OperationResult.Fail("Switch " + target.Name + " is no longer listed: the switch list changed, so the write may have gone to another switch. Read get_status again.");
                }
                // The read-back may differ from the request by up to 1e-5 and still count as
                // reached.
                if (Math.Abs(actual.Value - value) > 1e-5) {
                    return OperationResult.Fail(FormattableString.Invariant($"Switch {target.Name} did not reach {value}; it reports {actual}."));
                }
                return OperationResult.Ok(FormattableString.Invariant($"Switch {target.Name} set to {value}."));
            } catch (OperationCanceledException) {
                throw;
            } catch (Exception ex) {
                Logger.Error("MCP: setting a switch failed", ex);
                return OperationResult.Fail("Setting switch " + target.Name + " failed: " + ex.Message);
            }
        }

        // The current value of the switch the write resolved to; null if the switch is gone afterwards.
        // With an identity, the switch is matched by identity exactly as the write matches it;
        // without one, by its index and name.
        double? ReadSwitchValue((string DeviceId, short ChannelId)? identity, int index, string name) {
            // Returns null when the device has disconnected since the write.
            var info = switchMediator.GetInfo();
            if (info?.Connected != true) {
                return null;
            }
            var writable = (info.WritableSwitches ?? new System.Collections.ObjectModel.ReadOnlyCollection<IWritableSwitch>(new List<IWritableSwitch>())).ToList();
            if (identity != null) {
                var matches = writable.Cast<ISwitch>()
                    .Concat(info.ReadonlySwitches ?? Enumerable.Empty<ISwitch>())
                    .Where(candidate => {
                        var id = SwitchIdentity(candidate, info);
                        return id != null && id.Value == identity.Value;
                    })
                    .ToList();
                // Writable and readonly switches are both searched, as in SetSwitchAsync, and a
                // value comes back only for a single match; zero or several matches give null.
                return matches.Count == 1 ? matches[0].Value : null;
            }
            return index >= 0 && index < writable.Count && string.Equals(writable[index].Name, name, StringComparison.Ordinal)
                ? writable[index].Value : null;
        }

        // The identity a switch is written with: a composite pack's own device id and channel, otherwise the
        // device's id and the switch's id; null when the relevant device id is empty.
        internal static (string DeviceId, short ChannelId)? SwitchIdentity(ISwitch candidate, SwitchInfo info) {
            // A composite pack's own device id and channel take precedence over the device-level
            // id in info; a pack with DeviceId "P" and ChannelId 2 yields ("P", 2) whatever
            // info.DeviceId is.
            if (candidate is ICompositeSwitchIdentity identity) {
                return string.IsNullOrEmpty(identity.DeviceId)
                    ? null
                    : (identity.DeviceId, identity.ChannelId);
            }
            // Otherwise the device id comes from info and the channel is the switch's own Id; an
            // empty or null device id at either level gives null, which sends the write down the
            // index path.
            return string.IsNullOrEmpty(info.DeviceId) ? null : (info.DeviceId, candidate.Id);
        }
    }
}
