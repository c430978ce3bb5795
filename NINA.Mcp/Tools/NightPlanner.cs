/*
 * Turns a NightSky's sampled series into plain anonymous objects for a tool answer. Times, sun and
 * moon altitudes, and each target's altitude, azimuth and moon separation are parallel lists that
 * share one sample index. A dark mask is built once from the sun and reused for moon and target
 * figures. Event times come from linear interpolation between neighbouring samples. Durations come
 * from counting samples with half-step edges, which assumes evenly spaced samples.
 */
using System.Globalization;
using NINA.Mcp.Observatory;
using static System.FormattableString;

namespace NINA.Mcp.Tools;

/// <summary>
/// The summary of a night: sunset, the civil, nautical and astronomical twilights, and sunrise; per
/// target, the peak altitude, when it rises above and sets below the limit, and the dark hours in
/// which it is above it; and the moon's illumination and phase with its rise and set during the night.
/// </summary>
internal static class NightPlanner
{
    /// <summary>
    /// Sun altitude thresholds in degrees. Dusk and dawn times in the scheduling block are where
    /// the sampled sun altitude crosses them.
    /// </summary>
    public const double SunsetAltitude = -0.833;
    public const double CivilTwilight = -6;
    public const double NauticalTwilight = -12;
    public const double AstronomicalTwilight = -18;

    /// <summary>
    /// Any value other than Nautical, Astronomical included, selects the -18° limit.
    /// </summary>
    public static double DarkLimit(Darkness darkness) => darkness == Darkness.Nautical ? NauticalTwilight : AstronomicalTwilight;

    public static object Summarize(NightSky sky, double minAltitude, Darkness darkness, bool hourly)
    {
        IReadOnlyList<DateTimeOffset> times = sky.Times;
        int count = times.Count;
        double darkLimit = DarkLimit(darkness);
        // A sample is dark only when the sun is strictly below the limit.
        bool[] dark = Enumerable.Range(0, count).Select(i => sky.SunAltitude[i] < darkLimit).ToArray();
        // The step comes from the first two samples only. With zero or one sample it is 0, so
        // every duration comes out 0.
        double stepHours = count > 1 ? (times[1] - times[0]).TotalHours : 0;
        double totalDarkHours = Hours(dark, stepHours);
        (int Start, int End)? longestDarkRun = LongestRun(dark);

        // Dusk times are the first setting crossings and dawn times the last rising ones. A window
        // that already starts dark therefore gives null dusks. DarkStart and DarkEnd are the
        // sample times bounding the longest dark run, not interpolated instants.
        object scheduling = new
        {
            SunsetAltitude = Format(FirstCrossing(sky, sky.SunAltitude, SunsetAltitude, rising: false)),
            CivilDusk = Format(FirstCrossing(sky, sky.SunAltitude, CivilTwilight, rising: false)),
            NauticalDusk = Format(FirstCrossing(sky, sky.SunAltitude, NauticalTwilight, rising: false)),
            AstronomicalDusk = Format(FirstCrossing(sky, sky.SunAltitude, AstronomicalTwilight, rising: false)),
            AstronomicalDawn = Format(LastCrossing(sky, sky.SunAltitude, AstronomicalTwilight, rising: true)),
            NauticalDawn = Format(LastCrossing(sky, sky.SunAltitude, NauticalTwilight, rising: true)),
            CivilDawn = Format(LastCrossing(sky, sky.SunAltitude, CivilTwilight, rising: true)),
            SunriseAltitude = Format(LastCrossing(sky, sky.SunAltitude, SunsetAltitude, rising: true)),
            Darkness = darkness == Darkness.Nautical ? "nautical" : "astronomical",
            DarkStart = longestDarkRun is { } darkRun ? Format(times[darkRun.Start]) : null,
            DarkEnd = longestDarkRun is { } darkRunEnd ? Format(times[darkRunEnd.End]) : null,
            TotalDarkHours = Round(totalDarkHours, 2),
        };

        // Moonless needs darkness and a moon at or below 0° in the same sample.
        double moonlessHours = Hours(Enumerable.Range(0, count).Select(i => dark[i] && sky.MoonAltitude[i] <= 0).ToArray(), stepHours);

        // Illumination is a fraction scaled to percent, so 0.456 becomes 46. Rise and set are the
        // first 0° crossing in each direction, and a moon that never crosses gives null.
        object moon = new
        {
            IlluminationPercent = sky.MoonIllumination is { } illumination ? Round(illumination * 100, 0) : null,
            sky.MoonPhase,
            MoonRise = Format(FirstCrossing(sky, sky.MoonAltitude, 0, rising: true)),
            MoonSet = Format(FirstCrossing(sky, sky.MoonAltitude, 0, rising: false)),
            MoonlessHours = Round(moonlessHours, 2),
        };

        List<object> targets = [.. sky.Targets.Select(target => SummarizeTarget(sky, target, minAltitude, dark, stepHours))];
        // A new list, so adding the darkness note leaves sky.Notes unchanged.
        List<string> notes = new(sky.Notes ?? []);
        // Zero hours means no dark sample, or fewer than two samples. A single dark sample still
        // counts half or one step.
        if (totalDarkHours <= 0)
        {
            notes.Add(darkness == Darkness.Astronomical
                ? "The sun does not get below -18° this night (no astronomical darkness); retry with darkness: nautical."
                : "The sun does not get below -12° this night (no nautical darkness).");
        }

        // StepMinutes is the sample step in minutes, e.g. 0.25 h gives 15.
        return new
        {
            Site = sky.Site is { } site ? new { LatitudeDegrees = Round(site.LatitudeDegrees, 4), LongitudeDegrees = Round(site.LongitudeDegrees, 4), ElevationMeters = Round(site.ElevationMeters, 0), CustomHorizon = site.CustomHorizon } : null,
            Window = new { Start = Format(count > 0 ? times[0] : null), End = Format(count > 0 ? times[^1] : null), Now = Format(sky.Now), StepMinutes = Round(stepHours * 60, 1), MinAltitude = minAltitude },
            Scheduling = scheduling,
            Moon = moon,
            Targets = targets,
            Hourly = hourly ? Hourly(sky) : null,
            Notes = notes.Count > 0 ? notes : null,
        };
    }

    private static object SummarizeTarget(NightSky sky, TargetSky target, double minAltitude, bool[] dark, double stepHours)
    {
        IReadOnlyList<DateTimeOffset> times = sky.Times;
        int count = times.Count;
        // The effective limit is the higher of minAltitude and the target's horizon. A missing or
        // null horizon entry is -∞, so minAltitude alone applies.
        double[] limit = Enumerable.Range(0, count).Select(i => Math.Max(minAltitude, HorizonAt(target, i))).ToArray();
        bool[] above = Enumerable.Range(0, count).Select(i => target.Altitude[i] > limit[i]).ToArray();
        bool[] observable = Enumerable.Range(0, count).Select(i => above[i] && dark[i]).ToArray();
        (int Start, int End)? observableRun = LongestRun(observable);
        // Both return 0 on an empty list, which is why Peak and Lowest check count.
        int peak = IndexOfMax(target.Altitude);
        int min = IndexOfMin(target.Altitude);
        (int Start, int End)? aboveRun = observableRun is { } run ? RunAt(above, run.Start) : FirstRun(above);

        // Rise and set surround the above-limit run containing the start of the longest observable
        // run, or else the first above run. A run touching the first or last sample has no
        // crossing inside the window, so that side stays null. Subtracting the limit turns a
        // crossing of the limit into a zero crossing.
        DateTimeOffset? crossesAt = aboveRun is { } rise && rise.Start > 0 ? CrossingBefore(sky, i => target.Altitude[i] - limit[i], rise.Start) : null;
        DateTimeOffset? set = aboveRun is { } up && up.End < count - 1 ? CrossingBefore(sky, i => target.Altitude[i] - limit[i], up.End + 1) : null;
        // The minimum is taken only over the longest observable run.
        double? minMoonSeparation = observableRun is { } span ? Round(Enumerable.Range(span.Start, span.End - span.Start + 1).Min(i => target.MoonSeparation[i]), 1) : null;
        List<string> notes = [];
        if (count > 0 && !above.Any(value => value))
        {
            // If even the peak is at or below minAltitude, the message blames that limit.
            // Otherwise only the custom horizon kept the target down.
            notes.Add(target.Altitude.Max() <= minAltitude
                ? Invariant($"Never above {minAltitude:0.#}° this night (highest {target.Altitude.Max():0.#}°).")
                : Invariant($"Never above the custom horizon this night (highest {target.Altitude.Max():0.#}°)."));
        }
        else if (count > 0 && above.All(value => value))
        {
            notes.Add("Above the limit all night (circumpolar at this limit).");
        }

        // The target clears the limit at times, but never in a dark sample.
        if (count > 0 && observableRun is null && above.Any(value => value))
        {
            notes.Add("Above the limit only outside the dark hours.");
        }

        // Now.AboveMinAltitude ignores the horizon. The top-level ObservableHours sums every
        // observable sample, possibly over several runs, while Observable.ObservableHours covers
        // only the longest run.
        return new
        {
            target.Name,
            RaHours = Round(target.RaHours, 4),
            DecDegrees = Round(target.DecDegrees, 4),
            Now = new { Altitude = Round(target.AltitudeNow, 1), Azimuth = Round(target.AzimuthNow, 1), AboveMinAltitude = target.AltitudeNow > minAltitude },
            Peak = count == 0 ? null : new { Time = Format(times[peak]), Altitude = Round(target.Altitude[peak], 1), Azimuth = Round(target.Azimuth[peak], 1), Dark = dark[peak], MoonSeparation = Round(target.MoonSeparation[peak], 1) },
            Lowest = count == 0 ? null : Round(target.Altitude[min], 1),
            AboveMinAltitude = Format(crossesAt),
            SetsBelowMinAltitude = Format(set),
            ObservableHours = Round(Hours(observable, stepHours), 2),
            Observable = observableRun is null ? null : new
            {
                Start = Format(times[observableRun.Value.Start]),
                End = Format(times[observableRun.Value.End]),
                ObservableHours = Round(RunHours(observableRun.Value, count, stepHours), 2),
                MinMoonSeparation = minMoonSeparation,
            },
            Notes = notes.Count > 0 ? notes : null,
        };
    }

    /// <summary>
    /// Rows are kept only for samples exactly on the hour with the sun below civil twilight.
    /// </summary>
    private static List<object> Hourly(NightSky sky)
    {
        List<object> rows = [];
        for (int i = 0; i < sky.Times.Count; i++)
        {
            DateTimeOffset time = sky.Times[i];
            if (time.Minute != 0 || sky.SunAltitude[i] >= CivilTwilight)
            {
                continue;
            }

            rows.Add(new
            {
                Time = Format(time),
                Sun = Round(sky.SunAltitude[i], 1),
                Moon = Round(sky.MoonAltitude[i], 1),
                Targets = sky.Targets.Select(target => Round(target.Altitude[i], 1)).ToList(),
            });
        }

        return rows;
    }

    /// <summary>
    /// When no crossing matches, FirstOrDefault gives (null, false), which Format turns into null.
    /// LastOrDefault below behaves the same.
    /// </summary>
    private static (DateTimeOffset? Time, bool Rising) FirstCrossing(NightSky sky, IReadOnlyList<double> series, double threshold, bool rising) =>
        Crossings(sky, i => series[i] - threshold).FirstOrDefault(crossing => crossing.Rising == rising);

    private static (DateTimeOffset? Time, bool Rising) LastCrossing(NightSky sky, IReadOnlyList<double> series, double threshold, bool rising) =>
        Crossings(sky, i => series[i] - threshold).LastOrDefault(crossing => crossing.Rising == rising);

    /// <summary>
    /// Finds every sign change of value between adjacent samples. Samples where either value is NaN
    /// or infinite are skipped.
    /// </summary>
    private static List<(DateTimeOffset? Time, bool Rising)> Crossings(NightSky sky, Func<int, double> value)
    {
        List<(DateTimeOffset? Time, bool Rising)> crossings = [];
        for (int i = 1; i < sky.Times.Count; i++)
        {
            double before = value(i - 1);
            double after = value(i);
            if (!double.IsFinite(before) || !double.IsFinite(after))
            {
                continue;
            }

            // Zero counts as non-negative. Going from -1 to 0 is one rising crossing, and staying
            // at 0 adds no more.
            bool rises = before < 0 && after >= 0;
            bool sets = before >= 0 && after < 0;
            if (rises || sets)
            {
                // Linear interpolation: before -2 and after 1 give 2/3, so the crossing lies two
                // thirds of the way through the step.
                double fraction = before == after ? 0 : before / (before - after);
                DateTimeOffset time = sky.Times[i - 1] + ((sky.Times[i] - sky.Times[i - 1]) * fraction);
                crossings.Add((time, rises));
            }
        }

        return crossings;
    }

    /// <summary>
    /// Trapezoid count: each adjacent pair adds one half-step per true end. For [F,T,T,F] at 0.5 h,
    /// the pairs give 1+2+1=4, and 4·0.5/2 = 1.0 h.
    /// </summary>
    private static double Hours(bool[] values, double stepHours)
    {
        int steps = 0;
        for (int i = 1; i < values.Length; i++)
        {
            steps += (values[i - 1] ? 1 : 0) + (values[i] ? 1 : 0);
        }

        return steps * stepHours / 2;
    }

    /// <summary>
    /// The run length in steps, plus half a step on each side that has a false neighbour inside the
    /// window. This matches Hours for an isolated run: (2,5) with count 10 and step 0.25 gives
    /// (3+0.5+0.5)·0.25 = 1.0 h.
    /// </summary>
    private static double RunHours((int Start, int End) run, int count, double stepHours) =>
        (run.End - run.Start + (run.Start > 0 ? 0.5 : 0) + (run.End < count - 1 ? 0.5 : 0)) * stepHours;

    /// <summary>
    /// The caller must pass 1 ≤ index &lt; count, and callers ensure this through their Start&gt;0
    /// and End&lt;count-1 checks. Returns null if either value is not finite.
    /// </summary>
    private static DateTimeOffset? CrossingBefore(NightSky sky, Func<int, double> value, int index)
    {
        double before = value(index - 1);
        double after = value(index);
        if (!double.IsFinite(before) || !double.IsFinite(after))
        {
            return null;
        }

        // Clamped so the result stays between the two sample times.
        double fraction = before == after ? 0 : Math.Clamp(before / (before - after), 0, 1);
        return sky.Times[index - 1] + ((sky.Times[index] - sky.Times[index - 1]) * fraction);
    }

    /// <summary>
    /// Grows outward from index while neighbours are true. Returns null for an index out of range
    /// or on a false sample.
    /// </summary>
    private static (int Start, int End)? RunAt(bool[] values, int index)
    {
        if (index < 0 || index >= values.Length || !values[index])
        {
            return null;
        }

        int start = index;
        int end = index;
        while (start > 0 && values[start - 1])
        {
            start--;
        }

        while (end < values.Length - 1 && values[end + 1])
        {
            end++;
        }

        return (start, end);
    }

    private static (int Start, int End)? FirstRun(bool[] values)
    {
        int first = Array.IndexOf(values, true);
        return first < 0 ? null : RunAt(values, first);
    }

    private static (int Start, int End)? LongestRun(bool[] values)
    {
        (int Start, int End)? best = null;
        int start = -1;
        // The loop runs one past the end so that a run reaching the last sample is closed. The
        // strict > keeps the earlier run on ties, so [T,T,F,T,T] gives (0,1).
        for (int i = 0; i <= values.Length; i++)
        {
            bool value = i < values.Length && values[i];
            if (value && start < 0)
            {
                start = i;
            }
            else if (!value && start >= 0)
            {
                if (best is null || i - 1 - start > best.Value.End - best.Value.Start)
                {
                    best = (start, i - 1);
                }

                start = -1;
            }
        }

        return best;
    }

    /// <summary>
    /// Ties keep the earliest index.
    /// </summary>
    private static int IndexOfMax(IReadOnlyList<double> values)
    {
        int best = 0;
        for (int i = 1; i < values.Count; i++)
        {
            if (values[i] > values[best])
            {
                best = i;
            }
        }

        return best;
    }

    private static int IndexOfMin(IReadOnlyList<double> values)
    {
        int best = 0;
        for (int i = 1; i < values.Count; i++)
        {
            if (values[i] < values[best])
            {
                best = i;
            }
        }

        return best;
    }

    /// <summary>ISO-8601 to the minute, kept in the sky's own time zone: the convention that tool answers keep.</summary>
    public static string? Format(DateTimeOffset? time) => time is { } value ? value.ToString("yyyy-MM-dd'T'HH:mmzzz", CultureInfo.InvariantCulture) : null;

    /// <summary>
    /// Drops the crossing direction and formats only the time.
    /// </summary>
    private static string? Format((DateTimeOffset? Time, bool Rising) crossing) => Format(crossing.Time);

    /// <summary>
    /// A non-finite value becomes null. Midpoints round away from zero, so 0.5 at 0 digits gives 1.
    /// </summary>
    private static double? Round(double value, int digits) => double.IsFinite(value) ? Math.Round(value, digits, MidpointRounding.AwayFromZero) : null;

    /// <summary>
    /// Indices past the end of the horizon list count as no horizon.
    /// </summary>
    private static double HorizonAt(TargetSky target, int index) =>
        target.HorizonAltitude.Count > index ? target.HorizonAltitude[index] ?? double.NegativeInfinity : double.NegativeInfinity;
}
