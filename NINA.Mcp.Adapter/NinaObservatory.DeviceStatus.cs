/*
 * Turns NINA equipment state into plain status snapshots and image records for the MCP adapter.
 * ReadDevice resolves a kind to its mediator's DeviceInfo through GetDeviceInfo and, only when
 * connected, hands a shared dictionary to FillProperties. FillProperties dispatches to a per-kind
 * filler that re-reads its own mediator and writes camelCase keys, most numbers passed through
 * Number. Any exception along that path becomes a disconnected status carrying an "error" entry. A
 * separate path copies the image history with a short retry and maps each point to an ImageRecord,
 * turning empty strings and unmeasured values into null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NINA.Core.Utility;
using NINA.Equipment.Equipment;
using NINA.Equipment.Equipment.MyCamera;
using NINA.Equipment.Equipment.MyDome;
using NINA.Equipment.Equipment.MyFilterWheel;
using NINA.Equipment.Equipment.MyFlatDevice;
using NINA.Equipment.Equipment.MyFocuser;
using NINA.Equipment.Equipment.MyGuider;
using NINA.Equipment.Equipment.MyRotator;
using NINA.Equipment.Equipment.MySafetyMonitor;
using NINA.Equipment.Equipment.MySwitch;
using NINA.Equipment.Equipment.MyTelescope;
using NINA.Equipment.Equipment.MyWeatherData;
using NINA.Equipment.Interfaces;
using NINA.Mcp.Observatory;
using NINA.WPF.Base.Model;

namespace NINA.Mcp.Adapter;

public sealed partial class NinaObservatory
{
    /// <summary>
    /// Catches every exception from lookup and fillers, so a throwing driver yields a status value
    /// instead of propagating to the caller.
    /// </summary>
    private DeviceStatus ReadDevice(DeviceKind kind)
    {
        try
        {
            var info = GetDeviceInfo(kind);
            // A null info (unknown kind) and Connected == false both count as disconnected, and
            // then the properties dictionary stays empty.
            var connected = info?.Connected == true;
            var properties = new Dictionary<string, object?>();
            if (connected && info != null)
            {
                FillProperties(kind, info, properties);
            }

            // The name is reported only for a connected device; DeviceName below returns it
            // regardless of connection.
            return new DeviceStatus(kind, connected, connected ? DisplayName(info) : null, properties);
        }
        catch (Exception ex)
        {
            Logger.Debug($"MCP: reading the {kind} status failed: {ex.Message}");
            // Even a device that reported Connected is returned as disconnected here when a filler
            // throws, with the exception message as the only property.
            return new DeviceStatus(kind, false, null, new Dictionary<string, object?> { ["error"] = ex.Message });
        }
    }

    /// <summary>
    /// Kinds without a mediator fall to null, which ReadDevice and IsConnected treat as not
    /// connected.
    /// </summary>
    private DeviceInfo? GetDeviceInfo(DeviceKind kind) => kind switch
    {
        DeviceKind.Camera => cameraMediator.GetInfo(),
        DeviceKind.Mount => telescopeMediator.GetInfo(),
        DeviceKind.Focuser => focuserMediator.GetInfo(),
        DeviceKind.FilterWheel => filterWheelMediator.GetInfo(),
        DeviceKind.Guider => guiderMediator.GetInfo(),
        DeviceKind.Rotator => rotatorMediator.GetInfo(),
        DeviceKind.FlatDevice => flatDeviceMediator.GetInfo(),
        DeviceKind.Dome => domeMediator.GetInfo(),
        DeviceKind.Switch => switchMediator.GetInfo(),
        DeviceKind.Weather => weatherDataMediator.GetInfo(),
        DeviceKind.SafetyMonitor => safetyMonitorMediator.GetInfo(),
        _ => null,
    };

    private bool IsConnected(DeviceKind kind) => GetDeviceInfo(kind)?.Connected == true;

    private string? DeviceName(DeviceKind kind) => DisplayName(GetDeviceInfo(kind));

    /// <summary>
    /// A blank DisplayName falls back to Name, so DisplayName "  " with Name "Cam A" gives "Cam A".
    /// </summary>
    private static string? DisplayName(DeviceInfo? info)
        => info == null ? null : string.IsNullOrWhiteSpace(info.DisplayName) ? info.Name : info.DisplayName;

    private void FillProperties(DeviceKind kind, DeviceInfo info, Dictionary<string, object?> properties)
    {
        // Each filler calls GetInfo again rather than using the info passed in, so its values come
        // from a fresh read.
        switch (kind)
        {
            case DeviceKind.Camera: FillCamera(properties); break;
            case DeviceKind.Mount: FillMount(properties); break;
            case DeviceKind.Focuser: FillFocuser(properties); break;
            case DeviceKind.FilterWheel: FillFilterWheel(properties); break;
            case DeviceKind.Guider: FillGuider(properties); break;
            case DeviceKind.Rotator: FillRotator(properties); break;
            case DeviceKind.FlatDevice: FillFlatDevice(properties); break;
            case DeviceKind.Dome: FillDome(properties); break;
            case DeviceKind.Switch: FillSwitch(properties); break;
            case DeviceKind.Weather: FillWeather(properties); break;
            case DeviceKind.SafetyMonitor: properties["isSafe"] = safetyMonitorMediator.GetInfo().IsSafe; break;
        }
    }

    private void FillCamera(Dictionary<string, object?> p)
    {
        var cam = cameraMediator.GetInfo();
        p["state"] = cam.CameraState.ToString();
        p["isExposing"] = cam.IsExposing;
        p["temperature"] = Number(cam.Temperature);
        // The key is always present but holds null when the camera cannot set its temperature.
        p["targetTemperature"] = cam.CanSetTemperature ? Number(cam.TemperatureSetPoint) : null;
        p["coolerOn"] = cam.CoolerOn;
        p["coolerPower"] = Number(cam.CoolerPower);
        // The cooling ramp flag comes from the mediator, not from the camera info.
        p["coolingRampRunning"] = cameraMediator.TempChangeRunning;
        p["gain"] = cam.Gain;
        p["defaultGain"] = cam.DefaultGain;
        p["offset"] = cam.Offset;
        p["defaultOffset"] = cam.DefaultOffset;
        p["binX"] = (int)cam.BinX;
        p["binY"] = (int)cam.BinY;
        p["pixelSizeMicrons"] = Number(cam.PixelSize);
        p["sensorWidth"] = cam.XSize;
        p["sensorHeight"] = cam.YSize;
        p["sensorType"] = cam.SensorType.ToString();
        p["exposureMinSeconds"] = Number(cam.ExposureMin);
        p["exposureMaxSeconds"] = Number(cam.ExposureMax);
        // Dew heater, gain range and offset range keys are added only when the camera supports
        // them, so consumers must expect them to be missing.
        if (cam.HasDewHeater)
        {
            p["dewHeaterOn"] = cam.DewHeaterOn;
        }

        if (cam.CanSetGain)
        {
            p["gainMin"] = cam.GainMin;
            p["gainMax"] = cam.GainMax;
        }

        if (cam.CanSetOffset)
        {
            p["offsetMin"] = cam.OffsetMin;
            p["offsetMax"] = cam.OffsetMax;
        }
    }

    private void FillMount(Dictionary<string, object?> p)
    {
        var tel = telescopeMediator.GetInfo();

        // A failed J2000 transform only logs; the mount-native fields below are still filled and
        // just raHours/decDegrees are absent.
        try
        {
            var coords = tel.Coordinates;
            if (coords != null)
            {
                var j2000 = coords.Transform(Astrometry.Epoch.J2000);
                p["raHours"] = Number(j2000.RA);
                p["decDegrees"] = Number(j2000.Dec);
            }
        }
        catch (Exception ex)
        {
            Logger.Debug("MCP: J2000 transform of the mount position failed: " + ex.Message);
        }

        // Coordinates in the mount's own system; mountEpoch says which system that is, unlike the
        // J2000 pair above.
        p["raHoursMount"] = Number(tel.RightAscension);
        p["decDegreesMount"] = Number(tel.Declination);
        p["mountEpoch"] = tel.EquatorialSystem.ToString();
        p["altitude"] = Number(tel.Altitude);
        p["azimuth"] = Number(tel.Azimuth);
        p["sideOfPier"] = tel.SideOfPier.ToString();
        p["tracking"] = tel.TrackingEnabled;
        p["trackingMode"] = tel.TrackingRate.TrackingMode.ToString();
        p["slewing"] = tel.Slewing;
        p["atPark"] = tel.AtPark;
        p["atHome"] = tel.AtHome;
        p["canPark"] = tel.CanPark;
        p["canFindHome"] = tel.CanFindHome;
        p["hoursToMeridianFlip"] = Number(tel.TimeToMeridianFlip);
        p["siderealTimeHours"] = Number(tel.SiderealTime);
    }

    private void FillFocuser(Dictionary<string, object?> p)
    {
        var focuser = focuserMediator.GetInfo();
        p["position"] = focuser.Position;
        p["maxStep"] = focuser.MaxStep;
        p["temperature"] = Number(focuser.Temperature);
        p["isMoving"] = focuser.IsMoving;
        p["isSettling"] = focuser.IsSettling;
        // Null when temperature compensation is unavailable, otherwise the current on/off setting.
        p["temperatureCompensation"] = focuser.TempCompAvailable ? focuser.TempComp : null;
    }

    private void FillFilterWheel(Dictionary<string, object?> p)
    {
        var filterWheel = filterWheelMediator.GetInfo();
        var selected = filterWheel.SelectedFilter;
        p["isMoving"] = filterWheel.IsMoving;

        p["filter"] = selected?.Name;
        // Both filter and position are null when no filter is selected.
        p["position"] = selected == null ? null : (int?)selected.Position;

        // The filter list comes from the active profile, not the device; the key is absent when
        // the profile or its filter settings are null.
        var filters = profileService.ActiveProfile?.FilterWheelSettings?.FilterWheelFilters;
        if (filters != null)
        {
            // ToList copies the profile collection before projecting, so the result does not keep
            // reading the live collection.
            p["filters"] = filters.ToList().Select(f => new Dictionary<string, object?>
            {
                ["position"] = (int)f.Position,
                ["name"] = f.Name,
                ["focusOffset"] = f.FocusOffset,
            }).ToList();
        }
    }

    private void FillGuider(Dictionary<string, object?> p)
    {
        var guider = guiderMediator.GetInfo();
        var rms = guider.RMSError;
        // State is read from the device itself and is null when the device is not an IGuider.
        p["state"] = (guiderMediator.GetDevice() as IGuider)?.State;
        p["pixelScaleArcsecPerPixel"] = Number(guider.PixelScale);
        // Without an RMS object all five RMS and peak keys are left out.
        if (rms != null)
        {
            p["rmsRaArcsec"] = Number(rms.RA.Arcseconds);
            p["rmsDecArcsec"] = Number(rms.Dec.Arcseconds);
            p["rmsTotalArcsec"] = Number(rms.Total.Arcseconds);
            p["peakRaArcsec"] = Number(rms.PeakRA.Arcseconds);
            p["peakDecArcsec"] = Number(rms.PeakDec.Arcseconds);
        }
    }

    private void FillRotator(Dictionary<string, object?> p)
    {
        var rotator = rotatorMediator.GetInfo();
        p["positionDegrees"] = Number(rotator.Position);
        p["mechanicalPositionDegrees"] = Number(rotator.MechanicalPosition);
        p["isMoving"] = rotator.IsMoving;
        p["synced"] = rotator.Synced;
    }

    private void FillFlatDevice(Dictionary<string, object?> p)
    {
        var flatDevice = flatDeviceMediator.GetInfo();
        // Cover state and light state are reported only when the device supports them; brightness
        // values are always written.
        if (flatDevice.SupportsOpenClose)
        {
            p["coverState"] = flatDevice.CoverState.ToString();
        }

        if (flatDevice.SupportsOnOff)
        {
            p["lightOn"] = flatDevice.LightOn;
        }

        p["brightness"] = flatDevice.Brightness;
        p["minBrightness"] = flatDevice.MinBrightness;
        p["maxBrightness"] = flatDevice.MaxBrightness;
    }

    private void FillDome(Dictionary<string, object?> p)
    {
        var dome = domeMediator.GetInfo();
        p["shutter"] = dome.ShutterStatus.ToString();
        p["azimuth"] = Number(dome.Azimuth);
        p["altitude"] = Number(dome.Altitude);
        p["slewing"] = dome.Slewing;
        p["atPark"] = dome.AtPark;
        p["atHome"] = dome.AtHome;
        p["followingScope"] = domeMediator.IsFollowingScope;
    }

    private void FillSwitch(Dictionary<string, object?> p)
    {
        var sw = switchMediator.GetInfo();
        var outputs = new List<Dictionary<string, object?>>();

        // Index counts writable switches only, e.g. two writable and one read-only give indexes 0
        // and 1 and no index on the read-only entry.
        if (sw.WritableSwitches != null)
        {
            var index = 0;
            foreach (var s in sw.WritableSwitches.ToList())
            {
                // A null identity leaves deviceId and channelId null in the entry.
                var identity = SwitchIdentity(s, sw);
                outputs.Add(new Dictionary<string, object?>
                {
                    ["deviceId"] = identity?.DeviceId,
                    ["channelId"] = identity?.ChannelId,
                    ["index"] = index,
                    ["name"] = s.Name,
                    ["description"] = s.Description,
                    ["value"] = Number(s.Value),
                    ["min"] = Number(s.Minimum),
                    ["max"] = Number(s.Maximum),
                    ["step"] = Number(s.StepSize),
                    ["writable"] = true,
                });
                index++;
            }
        }

        if (sw.ReadonlySwitches != null)
        {
            // Read-only entries carry no range or step, only their current value.
            foreach (var s in sw.ReadonlySwitches.ToList())
            {
                var identity = SwitchIdentity(s, sw);
                outputs.Add(new Dictionary<string, object?>
                {
                    ["deviceId"] = identity?.DeviceId,
                    ["channelId"] = identity?.ChannelId,
                    ["name"] = s.Name,
                    ["description"] = s.Description,
                    ["value"] = Number(s.Value),
                    ["writable"] = false,
                });
            }
        }

        // Always set, as an empty list when neither collection exists.
        p["switches"] = outputs;
    }

    private void FillWeather(Dictionary<string, object?> p)
    {
        var weather = weatherDataMediator.GetInfo();
        p["temperature"] = Number(weather.Temperature);
        p["humidity"] = Number(weather.Humidity);
        p["dewPoint"] = Number(weather.DewPoint);
        p["pressure"] = Number(weather.Pressure);
        p["cloudCover"] = Number(weather.CloudCover);
        p["rainRate"] = Number(weather.RainRate);
        p["windSpeed"] = Number(weather.WindSpeed);
        p["windGust"] = Number(weather.WindGust);
        p["windDirection"] = Number(weather.WindDirection);
        p["skyQuality"] = Number(weather.SkyQuality);
        p["skyBrightness"] = Number(weather.SkyBrightness);
        p["skyTemperature"] = Number(weather.SkyTemperature);
        p["starFwhm"] = Number(weather.StarFWHM);
    }

    // --- what happened ------------------------------------------------------------------------

    // The history collection may be null or change while it is copied; a short re-try covers that.
    private List<ImageHistoryPoint> SnapshotImageHistory()
    {
        // After three failed copies the method returns an empty list, which callers cannot tell
        // apart from an empty history.
        for (var attempt = 0; attempt < 3; attempt++)
        {
            try
            {
                var history = imageHistory.ImageHistory;
                // ToList copies the points, so callers can iterate without the live collection
                // changing under them.
                return history == null ? new List<ImageHistoryPoint>() : history.ToList();
            }
            catch (InvalidOperationException)
            {
                System.Threading.Thread.Sleep(5);
            }
            catch (ArgumentException)
            {
                System.Threading.Thread.Sleep(5);
            }
        }

        return new List<ImageHistoryPoint>();
    }

    /// <summary>
    /// Empty filter, target and path strings become null, HFR, RMS and FWHM go through Positive,
    /// and a focuser position of zero or below becomes null, e.g. HFR 0 and position 0 both give
    /// null.
    /// </summary>
    private static ImageRecord ToImageRecord(ImageHistoryPoint point)
        => new(
            point.Id,
            new DateTimeOffset(point.dateTime),
            point.Type,
            string.IsNullOrEmpty(point.Filter) ? null : point.Filter,
            Number(point.Duration),
            Positive(point.HFR),
            Stars: point.Stars,
            Mean: Number(point.Mean),
            Median: Number(point.Median),
            StandardDeviation: Number(point.StDev),
            CameraTemperature: Number(point.Temperature),
            GuidingRmsArcsec: Positive(point.Rms),
            TargetName: string.IsNullOrEmpty(point.Target?.Name) ? null : point.Target!.Name,
            FilePath: string.IsNullOrEmpty(point.LocalPath) ? null : point.LocalPath,
            FwhmPixels: Positive(point.FWHMPixels),
            Eccentricity: Number(point.Eccentricity),
            FocuserPosition: point.FocuserPosition > 0 ? point.FocuserPosition : null);

    // NaN and non-positive values count as "not measured" and are reported as null.
    private static double? Positive(double value) => double.IsFinite(value) && value > 0 ? value : null;
}
