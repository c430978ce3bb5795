/*
 * Drives each group of tools through a running server as a client would, with a fresh server per
 * test. Results are checked through the tool replies, the device properties of get_status and the
 * event log. Most tests prepare devices with PrepareRigAsync, run job tools through JobAsync,
 * which asserts there was no tool error and returns the outcome, and then read the state back.
 * Event checks first take a cursor from get_events and page forward with since_id and
 * wait_seconds, so only events after the action count. Saved sequence names are made unique
 * because the data folder is shared across one run.
 */
using System.Text.Json.Nodes;

namespace NINA.Tests;

/// <summary>Every tool through the running server, as a client calls it, on the stand-in host.</summary>
public class ToolJobTests
{
    [Fact]
    public async Task DevicesConnectAndDisconnectAndTheEventsTellIt()
    {
        await using var server = await SimulatedServer.StartAsync();
        // The camera starts disconnected on a fresh server.
        Assert.False((bool)(await server.DeviceAsync("camera"))["connected"]!);

        // Taken before connecting, so the first event read afterwards is the connect.
        var cursor = (long)(await server.CallAsync("get_events")).Json!["nextSinceId"]!;

        // The bridge polls connections each second and reports each change once; a requested
        // disconnect is no drop.
        async Task<JsonNode> NextEventAsync()
        {
            // max 1 reads one event per call and waits up to 10 seconds; index 0 throws if nothing
            // arrived, failing the test.
            var page = (await server.CallAsync("get_events", new { since_id = cursor, wait_seconds = 10, max = 1 })).Json!;
            cursor = (long)page["nextSinceId"]!;
            return page["events"]![0]!;
        }

        await server.JobAsync("connect_device", new { device = "camera" });
        // The job has ended by now, so status already shows the camera connected, even though the
        // event comes from the bridge's later poll.
        Assert.True((bool)(await server.DeviceAsync("camera"))["connected"]!);
        Assert.Equal("The camera connected.", (string)(await NextEventAsync())["message"]!);

        await server.JobAsync("disconnect_device", new { device = "camera" });
        Assert.False((bool)(await server.DeviceAsync("camera"))["connected"]!);
        var disconnected = await NextEventAsync();
        Assert.Equal("The camera was disconnected.", (string)disconnected["message"]!);
        // A requested disconnect is reported at info, whereas StartTests expects an error for a
        // dropped link.
        Assert.Equal("info", (string)disconnected["severity"]!);
    }

    [Fact]
    public async Task TheMountSlewsTracksHomesAndParks()
    {
        await using var server = await SimulatedServer.StartAsync();
        // Guiding runs before the slew so that the pause and restart around it can be checked.
        await server.PrepareRigAsync("mount", "guider");
        await server.JobAsync("start_guiding");

        // Guiding stops for the slew and starts again after it.
        var slew = await server.JobAsync("slew_mount", new { ra = 5.5883, dec = -5.39 });
        Assert.True((bool)slew["success"]!, (string?)slew["message"]);
        Assert.EndsWith("Guiding was stopped for the slew and started again.", (string)slew["message"]!);
        Assert.Equal("Guiding", (string)(await server.DeviceAsync("guider"))["properties"]!["state"]!);
        var mount = (await server.DeviceAsync("mount"))["properties"]!;
        // The slew target, 5.5883 hours and -5.39 degrees, comes back to 4 decimals, and the mount
        // tracks after the slew.
        Assert.Equal(5.5883, (double)mount["raHours"]!, 4);
        Assert.Equal(-5.39, (double)mount["decDegrees"]!, 4);
        Assert.True((bool)mount["tracking"]!);

        // set_tracking is not run through JobAsync; only the absence of a tool error is checked,
        // then the status.
        Assert.False((await server.CallAsync("set_tracking", new { enabled = false })).IsError);
        Assert.False((bool)(await server.DeviceAsync("mount"))["properties"]!["tracking"]!);

        Assert.True((bool)(await server.JobAsync("home_mount"))["success"]!);
        Assert.True((bool)(await server.DeviceAsync("mount"))["properties"]!["atHome"]!);

        Assert.True((bool)(await server.JobAsync("park_mount"))["success"]!);
        Assert.True((bool)(await server.DeviceAsync("mount"))["properties"]!["atPark"]!);
        // A slew while parked is no tool error: the job runs, its outcome fails, and the message
        // names unpark_mount as the way out.
        var parked = await server.JobAsync("slew_mount", new { ra = 1, dec = 2 });
        Assert.False((bool)parked["success"]!);
        Assert.Contains("unpark_mount", (string)parked["message"]!);
    }

    [Fact]
    public async Task ACaptureLandsInTheHistoryAndTheSummary()
    {
        await using var server = await SimulatedServer.StartAsync();
        await server.PrepareRigAsync("camera", "filter_wheel", "focuser", "flat_device");

        // save true writes the frame to disk, so the returned path must exist.
        var capture = await server.JobAsync("capture_image", new { exposure_seconds = 0.5, filter = "Ha", save = true });
        Assert.True((bool)capture["success"]!, (string?)capture["message"]);
        Assert.True(File.Exists((string)capture["data"]!["filePath"]!));

        var images = (await server.CallAsync("get_recent_images")).Json!;
        Assert.Equal(1, (int)images["count"]!);
        Assert.Equal("Ha", (string)images["images"]![0]!["filter"]!);
        // Stars show because PrepareRigAsync opened the flat panel cover.
        Assert.True((int)images["images"]![0]!["stars"]! > 0);

        var summary = (await server.CallAsync("get_session_summary")).Json!;
        // One frame taken so far, grouped under its Ha filter.
        Assert.Equal(1, (int)summary["framesTotal"]!);
        Assert.Equal("Ha", (string)summary["groups"]![0]!["filter"]!);

        // With the dust cover shut, the frame shows no stars.
        await server.JobAsync("control_flat_device", new { action = "close_cover" });
        // No filter and no save: only the star count of the result is checked.
        var dark = await server.JobAsync("capture_image", new { exposure_seconds = 0.5 });
        Assert.Equal(0, (int)dark["data"]!["stars"]!);
    }

    [Fact]
    public async Task TheCameraCoolsAndWarms()
    {
        await using var server = await SimulatedServer.StartAsync();
        await server.PrepareRigAsync("camera");

        Assert.True((bool)(await server.JobAsync("cool_camera", new { target_celsius = -10, duration_minutes = 0 }))["success"]!);
        var camera = (await server.DeviceAsync("camera"))["properties"]!;
        // Target and cooler state are read back through get_status, not from the job outcome.
        Assert.Equal(-10, (double)camera["targetTemperature"]!);
        Assert.True((bool)camera["coolerOn"]!);

        Assert.True((bool)(await server.JobAsync("warm_camera", new { duration_minutes = 0 }))["success"]!);
        Assert.False((bool)(await server.DeviceAsync("camera"))["properties"]!["coolerOn"]!);
    }

    [Fact]
    public async Task FocuserFilterAndAutofocus()
    {
        await using var server = await SimulatedServer.StartAsync();
        await server.PrepareRigAsync("camera", "focuser", "filter_wheel");

        // 23000 is the starting point for the autofocus below.
        await server.JobAsync("move_focuser", new { position = 23000 });
        Assert.Equal(23000, (int)(await server.DeviceAsync("focuser"))["properties"]!["position"]!);

        Assert.True((bool)(await server.JobAsync("change_filter", new { name = "r" }))["success"]!);
        // The requested name r matches the wheel's R regardless of case.
        Assert.Equal("R", (string)(await server.DeviceAsync("filter_wheel"))["properties"]!["filter"]!);
        var missing = await server.JobAsync("change_filter", new { name = "OIII" });
        // An unknown filter fails the outcome, and the message lists each slot as index: name.
        Assert.Contains("Available: 0: L, 1: R", (string)missing["message"]!);

        // The simulated optics focus at 25000, within the autofocus sweep around 23000.
        var focus = await server.JobAsync("run_autofocus", new { wait_seconds = 55 });
        Assert.True((bool)focus["success"]!, (string?)focus["message"]);
        // The best position is both reported in the outcome and left on the focuser; wait_seconds
        // 55 above gives the sweep time to finish.
        Assert.Equal(25000, (int)focus["data"]!["position"]!);
        Assert.Equal(25000, (int)(await server.DeviceAsync("focuser"))["properties"]!["position"]!);
    }

    [Fact]
    public async Task GuidingReportsAndTheCoach()
    {
        await using var server = await SimulatedServer.StartAsync();
        await server.PrepareRigAsync("guider", "camera", "flat_device");

        Assert.True((bool)(await server.JobAsync("start_guiding"))["success"]!);
        var report = (await server.CallAsync("get_guider_report")).Json!;
        Assert.True((bool)report["advanced"]!);
        Assert.Equal("Guiding", (string)report["status"]!["state"]!);
        // An unknown incident id is a tool error that points to list_guide_incidents.
        var unknown = await server.CallAsync("get_guide_incident", new { id = "nope" });
        Assert.True(unknown.IsError);
        Assert.Contains("list_guide_incidents", unknown.Text);

        // Closing the cover while guiding loses the guide star: one alert and one incident reach the tools and the event log.
        var cursor = (long)(await server.CallAsync("get_events")).Json!["nextSinceId"]!;
        await server.JobAsync("control_flat_device", new { action = "close_cover" });
        var events = new List<JsonNode>();
        // Events of other kinds are dropped. Each read waits up to 10 seconds and must bring
        // something, so a silent server fails the test instead of looping forever.
        while (events.Count < 2)
        {
            var read = (await server.CallAsync("get_events", new { since_id = cursor, wait_seconds = 10 })).Json!;
            Assert.NotEmpty(read["events"]!.AsArray());
            events.AddRange(read["events"]!.AsArray().Select(entry => entry!).Where(entry => (string)entry["kind"]! == "guider"));
            cursor = (long)read["nextSinceId"]!;
        }
        // First comes the alert at warning severity, naming the flat panel cover as the cause,
        // then the saved incident with its frame count.
        Assert.StartsWith("Guide star lost: no star in frame ", (string)events[0]["message"]!);
        Assert.Contains("Simulated flat panel cover", (string)events[0]["message"]!);
        Assert.Equal("warning", (string)events[0]["severity"]!);
        Assert.Matches(@"^Guiding incident saved \(StarLost, \d+ frames\)", (string)events[1]["message"]!);
        Assert.Single((await server.CallAsync("get_guider_report")).Json!["alerts"]!.AsArray());
        var list = (await server.CallAsync("list_guide_incidents")).Json!["data"]!;
        Assert.Equal(1, (int)list["total"]!);
        var id = (string)list["incidents"]![0]!["id"]!;
        // The alert event carries the id of the incident that list_guide_incidents returns.
        Assert.Equal(id, (string)events[0]["data"]!["incidentId"]!);
        // frames 1 asks for one frame: the last, whose number equals framesTotal, and it comes
        // without per-frame star data.
        var incident = (await server.CallAsync("get_guide_incident", new { id, frames = 1 })).Json!["data"]!;
        Assert.Equal((int)incident["summary"]!["frameCount"]!, (int)incident["framesTotal"]!);
        Assert.Equal((int)incident["framesTotal"]!, (int)incident["frames"]![0]!["frame"]!);
        Assert.Null(incident["frames"]![0]!["stars"]);

        // The session's report card tells of its star loss and carries one sample per guide frame only when asked.
        Assert.False((await server.CallAsync("stop_guiding")).IsError);
        // Stopping guiding closes the session. Assert.Single shows only this session is in the
        // history, although up to 5 were allowed.
        var card = Assert.Single((await server.CallAsync("get_guiding_coach_report", new { max_history = 5 })).Json!["data"]!["history"]!.AsArray())!;
        Assert.Equal("1 guide star loss was recorded.", (string)card["verdict"]!);
        Assert.Null(card["samples"]);
        var samples = (await server.CallAsync("get_guiding_coach_report", new { include_samples = true })).Json!["data"]!["history"]![0]!["samples"]!.AsArray();
        // The last sample's frame number equals the sample count, one sample per guide frame, and
        // there are at least as many samples as the incident has frames.
        Assert.Equal(samples.Count, (int)samples[^1]!["frame"]!);
        Assert.True(samples.Count >= (int)incident["framesTotal"]!);

        // A later session counts only its own losses.
        await server.JobAsync("control_flat_device", new { action = "open_cover" });
        await server.JobAsync("start_guiding");
        Assert.False((await server.CallAsync("stop_guiding")).IsError);
        // history[0] is read as the newest session, whose verdict must leave out the earlier star
        // loss.
        var history = (await server.CallAsync("get_guiding_coach_report")).Json!["data"]!["history"]!.AsArray();
        Assert.Equal("No guiding errors were recorded.", (string)history[0]!["verdict"]!);
    }

    [Fact]
    public async Task SwitchesPlateSolvingCenteringAndTheRotator()
    {
        await using var server = await SimulatedServer.StartAsync();
        await server.PrepareRigAsync("camera", "mount", "switch", "rotator");

        // Addressed by device and channel id; the value is then found under the channel's name,
        // Dew heater.
        await server.JobAsync("set_switch", new { device_id = "Simulated_power_box", channel_id = 1, value = 40 });
        var switches = (await server.DeviceAsync("switch"))["properties"]!["switches"]!.AsArray();
        Assert.Equal(40, (double)switches.Single(entry => (string)entry!["name"]! == "Dew heater")!["value"]!);
        var renamed = await server.JobAsync("set_switch", new { index = 0, name = "Dew heater", value = 1 });
        // Index 0 together with the name Dew heater is refused through the job outcome, not as a
        // tool error.
        Assert.False((bool)renamed["success"]!);

        await server.JobAsync("slew_mount", new { ra = 10, dec = 20 });
        // The simulated mount points off its own reading until a sync corrects it.
        var solve = await server.JobAsync("plate_solve", new { sync = false });
        Assert.True((bool)solve["success"]!, (string?)solve["message"]);
        // Without a sync, the solved position stays more than 1 arcminute off the mount's reading.
        Assert.True((double)solve["data"]!["errorArcmin"]! > 1);

        var center = await server.JobAsync("center_target", new { ra = 5.5883, dec = -5.39, wait_seconds = 55 });
        Assert.True((bool)center["success"]!, (string?)center["message"]);
        Assert.True((double)center["data"]!["errorArcmin"]! < 1);
        // Exactly two attempts are expected, so any change to the centering loop or the pointing
        // offset shows up here.
        Assert.Equal(2, (int)center["data"]!["attempts"]!);

        var unsynced = await server.JobAsync("move_rotator", new { position = 90 });
        // An unsynced rotator refuses a sky angle; mechanical true moves it by its mechanical
        // position instead.
        Assert.Contains("not synced", (string)unsynced["message"]!);
        await server.JobAsync("move_rotator", new { position = 120, mechanical = true });
        Assert.Equal(120, (double)(await server.DeviceAsync("rotator"))["properties"]!["mechanicalPositionDegrees"]!);

        // A cancelled centering keeps the filter wheel after its job has ended, while the filter is restored.
        var cancelled = (await server.CallAsync("center_target", new { ra = 1, dec = 2, wait_seconds = 0 })).Json!["job"]!;
        // wait_seconds 0 above returned the running job at once, so it is cancelled mid-way.
        await server.CallAsync("cancel_job", new { job_id = (string)cancelled["id"]! });
        // A fixed second lets the cancelled job end before the filter wheel is tried.
        await Task.Delay(1000);
        Assert.Contains("filter_wheel is in use", (await server.CallAsync("change_filter", new { name = "R" })).Text);
    }

    [Fact]
    public async Task FlatPanelAndDome()
    {
        await using var server = await SimulatedServer.StartAsync();
        await server.PrepareRigAsync("flat_device", "dome");

        await server.JobAsync("control_flat_device", new { action = "set_brightness", brightness = 100 });
        await server.JobAsync("control_flat_device", new { action = "light_on" });
        var panel = (await server.DeviceAsync("flat_device"))["properties"]!;
        // Brightness and light are set by the two jobs above, while the open cover comes from
        // PrepareRigAsync.
        Assert.Equal(100, (int)panel["brightness"]!);
        Assert.True((bool)panel["lightOn"]!);
        Assert.Equal("Open", (string)panel["coverState"]!);

        // The shutter was opened by PrepareRigAsync.
        Assert.Equal("ShutterOpen", (string)(await server.DeviceAsync("dome"))["properties"]!["shutter"]!);
        await server.JobAsync("control_dome", new { action = "slew_to_azimuth", azimuth = 123 });
        await server.JobAsync("control_dome", new { action = "close_shutter" });
        var dome = (await server.DeviceAsync("dome"))["properties"]!;
        Assert.Equal(123, (double)dome["azimuth"]!);
        Assert.Equal("ShutterClosed", (string)dome["shutter"]!);
    }

    [Fact]
    public async Task ASavedTargetComesBackAndTemplatesAreListed()
    {
        await using var server = await SimulatedServer.StartAsync();
        // A fresh name each time, since saved sequences stay in the shared data folder.
        var name = "orion-" + Guid.NewGuid().ToString("N")[..6];
        var added = await server.CallAsync("add_target", new { name = "M 42", ra = 5.5883, dec = -5.39, exposures = new[] { new { exposure_seconds = 60, count = 10, filter = "Ha" } } });
        Assert.False(added.IsError, added.Text);

        Assert.False((await server.CallAsync("save_sequence", new { name })).IsError);
        Assert.Contains(name, (await server.CallAsync("list_saved_sequences")).Text);
        Assert.False((await server.CallAsync("clear_targets")).IsError);
        // After clear_targets the sequence no longer names M 42, so the checks after loading show
        // what came from the file.
        Assert.DoesNotContain("M 42", (await server.CallAsync("get_sequence")).Text);

        var loaded = await server.CallAsync("load_sequence", new { name });
        Assert.False(loaded.IsError, loaded.Text);
        // max_depth 10 reaches the exposure items; the checks match compact JSON text.
        var sequence = (await server.CallAsync("get_sequence", new { max_depth = 10 })).Text;
        Assert.Contains("\"targetName\":\"M 42\"", sequence);
        Assert.Contains("\"iterations\":10", sequence);
        Assert.Contains("\"filter\":\"Ha\"", sequence);

        // A file holding a single target is wrapped into a new sequence, titled from the Locale resources.
        var sequences = Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME")!, "NINA", "Sequences");
        const string Target = """{"$type":"NINA.Sequencer.Container.DeepSkyObjectContainer","Name":"Narrowband","Items":[{"$type":"NINA.Sequencer.SequenceItem.Imaging.SmartExposure"}]}""";
        await File.WriteAllTextAsync(Path.Combine(sequences, name + "-single.json"), Target);
        var wrapped = await server.CallAsync("load_sequence", new { name = name + "-single" });
        Assert.Contains("single DeepSkyObjectContainer (wrapped into a new sequence)", wrapped.Text);
        Assert.Equal("Advanced Sequence", (string)(await server.CallAsync("get_sequence")).Json!["nodes"]![0]!["name"]!);

        // The Templates subfolder must exist too. The template is listed by its Name, Narrowband,
        // and added by its file name, narrowband.
        await File.WriteAllTextAsync(Path.Combine(sequences, "Templates", "narrowband.json"), Target);
        Assert.Contains("Narrowband", (await server.CallAsync("list_target_templates")).Text);
        var fromTemplate = await server.CallAsync("add_target", new { name = "M 1", ra = 5.5756, dec = 22.0145, template = "narrowband" });
        Assert.False(fromTemplate.IsError, fromTemplate.Text);
        Assert.Contains("\"targetName\":\"M 1\"", (await server.CallAsync("get_sequence", new { max_depth = 10 })).Text);
    }

    [Fact]
    public async Task TheSequenceRunsStopsAndResets()
    {
        await using var server = await SimulatedServer.StartAsync();
        await server.PrepareRigAsync("camera", "mount", "guider", "filter_wheel");
        // Two 0.2-second L frames make a short run.
        await server.CallAsync("add_target", new { name = "M 31", ra = 0.7123, dec = 41.27, exposures = new[] { new { exposure_seconds = 0.2, count = 2, filter = "L" } } });

        var started = await server.JobAsync("start_sequence");
        Assert.True((bool)started["success"]!, (string?)started["message"]);
        // Up to 100 polls, 100 ms apart, until running is false. There is no assert on timeout;
        // the image count below catches it.
        for (var wait = 0; wait < 100 && (await server.CallAsync("get_sequence")).Json!["running"]!.GetValue<bool>(); wait++)
        {
            await Task.Delay(100);
        }
        var images = (await server.CallAsync("get_recent_images")).Json!["images"]!.AsArray();
        Assert.Equal(2, images.Count);
        Assert.All(images, image => Assert.Equal("M 31", (string)image!["targetName"]!));
        // since_id 0 and max 200 read from the start of the event log.
        Assert.Contains("Sequence starting.", (await server.CallAsync("get_events", new { since_id = 0, max = 200 })).Text);

        // Finished items are skipped on a new start until the sequence is reset.
        var again = await server.JobAsync("start_sequence");
        // The finished target is skipped, so nothing runs and the outcome fails.
        Assert.False((bool)again["success"]!);
        Assert.False((await server.CallAsync("reset_sequence")).IsError);
        await server.CallAsync("clear_targets");
        // 100 frames keep the sequence running while the slew is tried.
        await server.CallAsync("add_target", new { name = "M 31", ra = 0.7123, dec = 41.27, exposures = new[] { new { exposure_seconds = 0.2, count = 100 } } });
        Assert.True((bool)(await server.JobAsync("start_sequence"))["success"]!);

        // A hardware tool is refused while the sequence runs, unless forced.
        var refused = await server.CallAsync("slew_mount", new { ra = 1, dec = 2 });
        Assert.True(refused.IsError);
        Assert.Contains("stop_sequence", refused.Text);

        Assert.False((await server.CallAsync("stop_sequence")).IsError);
        // Up to 50 polls for the stop to take effect; get_status must then agree.
        for (var wait = 0; wait < 50 && (await server.CallAsync("get_sequence")).Json!["running"]!.GetValue<bool>(); wait++)
        {
            await Task.Delay(100);
        }
        Assert.False((await server.CallAsync("get_status")).Json!["sequence"]!["running"]!.GetValue<bool>());
    }

    [Fact]
    public async Task JobsAreListedCancelledAndStopped()
    {
        await using var server = await SimulatedServer.StartAsync();
        await server.PrepareRigAsync("camera");

        // Five minutes of cooling and wait_seconds 0 return the job while it is still running.
        var cooling = (await server.CallAsync("cool_camera", new { target_celsius = -20, duration_minutes = 5, wait_seconds = 0 })).Json!["job"]!;
        var id = (string)cooling["id"]!;
        Assert.Equal("running", (string)cooling["state"]!);
        Assert.Equal("running", (string)(await server.CallAsync("get_job", new { job_id = id })).Json!["job"]!["state"]!);
        // count 1: the cooling job is the only one so far.
        Assert.Equal(1, (int)(await server.CallAsync("list_jobs")).Json!["count"]!);

        // cancel_job returns the job already in the cancelled state.
        var cancelled = (await server.CallAsync("cancel_job", new { job_id = id })).Json!["job"]!;
        Assert.Equal("cancelled", (string)cancelled["state"]!);

        // A 600-second exposure keeps the camera held for the checks below.
        var capture = (await server.CallAsync("capture_image", new { exposure_seconds = 600, wait_seconds = 0 })).Json!["job"]!;
        // A job holds its device: a second capture and a focuser move are refused meanwhile.
        var busy = await server.CallAsync("capture_image", new { exposure_seconds = 1 });
        Assert.True(busy.IsError);
        Assert.Contains($"The camera is busy with job {capture["id"]}", busy.Text);
        Assert.True((await server.CallAsync("move_focuser", new { position = 100 })).IsError);
        // Every step that stop_all reports must be ok.
        var stop = (await server.CallAsync("stop_all")).Json!;
        Assert.All(stop["steps"]!.AsArray(), step => Assert.True((bool)step!["ok"]!));
        // wait_seconds 10 waits for the capture to end, which stop_all leaves cancelled.
        var ended = (await server.CallAsync("get_job", new { job_id = (string)capture["id"]!, wait_seconds = 10 })).Json!["job"]!;
        Assert.Equal("cancelled", (string)ended["state"]!);
    }

    [Fact]
    public async Task SecuringParksAndClosesDomeAndCover()
    {
        await using var server = await SimulatedServer.StartAsync();
        await server.PrepareRigAsync("mount", "dome", "flat_device", "guider");
        // Guiding is running, so securing must also stop it.
        await server.JobAsync("start_guiding");

        // Called without JobAsync so that a failed outcome prints the whole job JSON.
        var secured = (await server.CallAsync("secure_observatory", new { wait_seconds = 55 })).Json!["job"]!;
        Assert.True((bool)secured["outcome"]!["success"]!, secured.ToJsonString());
        Assert.True((bool)(await server.DeviceAsync("mount"))["properties"]!["atPark"]!);
        Assert.Equal("ShutterClosed", (string)(await server.DeviceAsync("dome"))["properties"]!["shutter"]!);
        Assert.Equal("Closed", (string)(await server.DeviceAsync("flat_device"))["properties"]!["coverState"]!);
        Assert.Equal("Stopped", (string)(await server.DeviceAsync("guider"))["properties"]!["state"]!);
    }

    [Fact]
    public async Task CatalogPlanningLogAndHealth()
    {
        await using var server = await SimulatedServer.StartAsync();

        // M42 without a space still finds the object whose aliases include M 42.
        var found = (await server.CallAsync("find_targets", new { name = "M42" })).Json!;
        Assert.Equal("Orion Nebula", (string)found["objects"]![0]!["name"]!);
        Assert.Contains("M 42", found["objects"]![0]!["aliases"]!.AsArray().Select(alias => (string)alias!));
        Assert.Equal(0, (int)(await server.CallAsync("find_targets", new { name = "No such thing" })).Json!["count"]!);
        // Galaxies only, brightest first by magnitude, cut to two.
        var galaxies = (await server.CallAsync("find_targets", new { types = "GALXY", order = "magnitude", limit = 2 })).Json!["objects"]!.AsArray();
        Assert.Equal(["Andromeda Galaxy", "Triangulum Galaxy"], galaxies.Select(item => (string)item!["name"]!));

        var plan = (await server.CallAsync("plan_targets", new
        {
            targets = new[] { new { name = "M 42", ra = 5.5883, dec = -5.39 }, new { name = "M 31", ra = 0.7123, dec = 41.27 } },
            date = "2026-12-12",
        })).Json!;
        var targets = plan["targets"]!.AsArray();
        // Precision 0 on the next check rounds both sides: the expected 37.2 and the computed 90 -
        // 47.37 - 5.39 = 37.24 both become 37.
        Assert.Equal(2, targets.Count);
        // Seen from latitude 47.37, M 42 culminates at 90 - 47.37 - 5.39 degrees.
        Assert.Equal(37.2, (double)targets[0]!["peak"]!["altitude"]!, 0);
        // M 31 at declination 41.27 peaks near 90 - 47.37 + 41.27 = 83.9 degrees.
        Assert.True((double)targets[1]!["peak"]!["altitude"]! > 80);
        // The moon sets about an hour after dark begins, so most of the dark hours are moonless.
        Assert.True((double)plan["moon"]!["moonlessHours"]! > 10);

        // Filtered by min_level info and the rig's start text; at least one line must match.
        var log = (await server.CallAsync("read_log", new { min_level = "info", contains = "Simulated rig started" })).Json!;
        Assert.True((int)log["matched"]! >= 1);

        var health = (await server.CallAsync("get_system_health")).Json!;
        // Only the existence of the app's disk entry is checked.
        Assert.True((bool)health["appDisk"]!["exists"]!);
    }
}
