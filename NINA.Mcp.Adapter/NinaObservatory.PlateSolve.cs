/*
 * Takes one snapshot with the active profile's plate solve settings and solves it through a
 * capture solver built from the profile's solvers. It can also sync the mount, and a connected
 * rotator, to the solution. PlateSolveAsync checks the camera, the mount when sync is requested,
 * and the capture block before doing any work, and releases the block in finally only when it took
 * it. FillSolveParameter and CreatePlateSolveSequence turn profile settings into the solver
 * parameter and the exposure. ToSolution turns the result into a PlateSolution with offsets from
 * the mount's reported position. SyncDomeIfNotFollowingAsync moves a connected dome to the scope,
 * logging failures instead of throwing. Cancellation is rethrown, and other errors become a failed
 * outcome.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using NINA.Astrometry;
using NINA.Core.Model.Equipment;
using NINA.Core.Utility;
using NINA.Equipment.Interfaces.Mediator;
using NINA.Equipment.Model;
using NINA.Mcp.Observatory;
using NINA.PlateSolving;
using NINA.PlateSolving.Interfaces;

namespace NINA.Mcp.Adapter;

public sealed partial class NinaObservatory
{
    public async Task<PlateSolveOutcome> PlateSolveAsync(bool sync, CancellationToken cancellationToken)
    {
        var camera = cameraMediator.GetInfo();
        if (camera?.Connected != true)
        {
            return new PlateSolveOutcome(false, "Camera is not connected.", null);
        }

        // An exposure in progress is refused instead of waited for.
        if (camera.IsExposing)
        {
            return new PlateSolveOutcome(false, "The camera is already exposing (another capture or the sequence uses it).", null);
        }

        var mountConnected = telescopeMediator.GetInfo()?.Connected == true;
        if (sync && !mountConnected)
        {
            return new PlateSolveOutcome(false, "sync needs a connected mount. Connect it, or solve without sync.", null);
        }

        // holdsCaptureBlock tells the finally block whether this call must release the block; the
        // earlier returns hold nothing to release.
        if (!TryTakeCaptureBlock(out var holdsCaptureBlock))
        {
            return new PlateSolveOutcome(false, CaptureBlockedMessage, null);
        }

        try
        {
            // When a mount is connected, its position is both the solver's starting guess and the
            // reference for the offsets; without a mount both are null.
            var reference = mountConnected ? telescopeMediator.GetCurrentPosition() : null;

            var solveSettings = profileService.ActiveProfile.PlateSolveSettings;
            var centerSolver = plateSolverFactory.GetPlateSolver(solveSettings);
            var blindSolver = plateSolverFactory.GetBlindSolver(solveSettings);
            var captureSolver = plateSolverFactory.GetCaptureSolver(centerSolver, blindSolver, imagingMediator,
                filterWheelMediator);

            var parameter = new CaptureSolverParameter();
            FillSolveParameter(parameter, reference);
            var result = await captureSolver.Solve(
                CreatePlateSolveSequence(),
                parameter,
                null,
                CreateProgress(),
                cancellationToken);
            // Checked again after the solve, so a cancellation that the solver returned from
            // without throwing still ends the call with OperationCanceledException.
            cancellationToken.ThrowIfCancellationRequested();
            if (result is null || !result.Success || result.Coordinates is null)
            {
                return new PlateSolveOutcome(false,
                    "Plate solving failed (no solution). Check focus, exposure and the solver settings of the profile; the pins log has details (read_log).",
                    null);
            }

            bool? synced = null;
            // Dec always carries an explicit sign, as in RA 5.5916 h, Dec -5.3911°, and invariant
            // culture keeps the decimal point fixed.
            var coordinates = FormattableString.Invariant($"RA {result.Coordinates.RA:0.0000} h, Dec {result.Coordinates.Dec:+0.0000;-0.0000}°, position angle {result.PositionAngle:0.0}°");
            if (sync)
            {
                // The rotator is synced to the position angle whether or not the mount accepted
                // its sync.
                synced = await telescopeMediator.Sync(result.Coordinates);
                if (rotatorMediator.GetInfo()?.Connected == true)
                {
                    rotatorMediator.Sync((float) result.PositionAngle);
                }
            }

            var solution = ToSolution(result, reference, synced, null);
            // A rejected sync still returns the solution, but the outcome reports failure.
            if (synced == false)
            {
                return new PlateSolveOutcome(false, $"Solved at {coordinates}, but the mount rejected the sync.",
                    solution);
            }

            return new PlateSolveOutcome(true,
                synced == true ? $"Solved at {coordinates}; mount synced." : $"Solved at {coordinates}.",
                solution);
        }
        catch (OperationCanceledException)
        {
            // Cancellation goes to the caller instead of becoming a failed outcome; the finally
            // block still releases the capture block.
            throw;
        }
        catch (Exception ex)
        {
            Logger.Error("MCP: plate solve failed", ex);
            return new PlateSolveOutcome(false, $"Plate solve failed: {ex.Message}", null);
        }
        finally
        {
            if (holdsCaptureBlock)
            {
                cameraMediator.ReleaseCaptureBlock(this);
            }
        }
    }

    private void FillSolveParameter(CaptureSolverParameter parameter, Coordinates? reference)
    {
        var profile = profileService.ActiveProfile;
        var settings = profile.PlateSolveSettings;
        parameter.Attempts = settings.NumberOfAttempts;
        parameter.Binning = (int) settings.Binning;
        parameter.Coordinates = reference;
        parameter.DownSampleFactor = settings.DownSampleFactor;
        parameter.FocalLength = profile.TelescopeSettings.FocalLength;
        parameter.MaxObjects = settings.MaxObjects;
        parameter.PixelSize = profile.CameraSettings.PixelSize;
        // The profile's reattempt delay is read as minutes.
        parameter.ReattemptDelay = TimeSpan.FromMinutes(settings.ReattemptDelay);
        parameter.Regions = settings.Regions;
        parameter.SearchRadius = settings.SearchRadius;
        parameter.BlindFailoverEnabled = settings.BlindFailoverEnabled;
    }

    private CaptureSequence CreatePlateSolveSequence()
    {
        var settings = profileService.ActiveProfile.PlateSolveSettings;
        // A single snapshot frame with square binning from the profile's one binning value and the
        // profile's gain.
        return new CaptureSequence(settings.ExposureTime, "SNAPSHOT", settings.Filter,
            new BinningMode(settings.Binning, settings.Binning), 1)
        {
            Gain = settings.Gain
        };
    }

    /// <summary>Synchronizes a connected dome that can set its azimuth to the scope when it is not following.</summary>
    private async Task SyncDomeIfNotFollowingAsync()
    {
        try
        {
            var dome = domeMediator.GetInfo();
            // Only a connected dome that can set its azimuth and is not already following is
            // moved.
            if (dome?.Connected == true && dome.CanSetAzimuth && !domeFollower.IsFollowing)
            {
                // A false result is only logged as a warning; the caller is not told.
                if (!await domeFollower.TriggerTelescopeSync())
                {
                    Logger.Warning("MCP: synchronizing the dome to the scope did not complete before centering");
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Error("MCP: synchronizing the dome to the scope failed", ex);
        }
    }

    private static PlateSolution ToSolution(PlateSolveResult result, Coordinates? reference,
        bool? synced, int? attempts)
    {
        var coordinates = result.Coordinates;
        double? offsetArcMinutes = null;
        double? raOffsetArcSeconds = null;
        double? decOffsetArcSeconds = null;
        if (reference is not null)
        {
            // Offsets are taken as the reference position minus the solved position.
            var offset = reference - coordinates;
            // The RA difference is wrapped into -180..180 degrees, so a raw 359.9° becomes -0.1°.
            // It is then scaled by the cosine of the solution's Dec in the reference epoch to give
            // an on-sky distance: 0.01° at Dec 60° gives 36 × 0.5 = 18 arcseconds.
            var raDegrees = AstroUtil.EuclidianModulus(offset.RA.Degree + 180.0, 360.0) - 180.0;
            offsetArcMinutes = Number(offset.Distance.ArcMinutes);
            raOffsetArcSeconds = Number(raDegrees * 3600.0 *
                                        Math.Cos(coordinates.Transform(reference.Epoch).Dec * Math.PI / 180.0));
            decOffsetArcSeconds = Number(offset.Dec.ArcSeconds);
        }

        return new PlateSolution(
            coordinates.RA,
            coordinates.Dec,
            result.PositionAngle,
            result.Pixscale,
            result.Flipped,
            offsetArcMinutes,
            raOffsetArcSeconds,
            decOffsetArcSeconds,
            synced,
            attempts);
    }
}
