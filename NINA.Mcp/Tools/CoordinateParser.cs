using System.Globalization;
using System.Text;
using System.Text.Json;

namespace NINA.Mcp.Tools;

/// <summary>
/// Reads right ascension and declination from either decimal values or sexagesimal
/// strings, and turns them back into sexagesimal text for responses.
///
/// RA is measured in hours (one hour covers fifteen degrees of sky), declination in
/// degrees.
/// </summary>
public static class CoordinateParser
{
    private const string RightAscensionHelp =
        "Use hours as a number (0 <= ra < 24, e.g. 5.5883) or a sexagesimal string " +
        "such as \"05h35m17.3s\", \"5:35:17.3\" or \"5 35 17.3\".";

    private const string DeclinationHelp =
        "Use degrees as a number (-90..90, e.g. -5.391) or a sexagesimal string " +
        "such as \"-05°23'28\\\"\", \"-5:23:28\" or \"-5 23 28\".";

    /// <summary>
    /// Colon is only a separator and carries no unit. The other markers tie a number to a position:
    /// hours or degrees first, then minutes, then seconds.
    /// </summary>
    private enum Marker
    {
        None,
        Colon,
        Hours,
        Degrees,
        Minutes,
        Seconds,
    }

    /// <summary>One number of a sexagesimal value, with the unit marker that followed it.</summary>
    private readonly record struct Component(string Text, double Value, Marker Marker);

    /// <summary>
    /// Reads a right ascension as either decimal hours or a sexagesimal string.
    /// Returns the decimal value in range [0, 24), or a message saying why the
    /// text could not be read.
    /// </summary>
    public static bool TryParseRightAscension(string text, out double hours, out string error)
    {
        hours = 0;

        if (!TryParseSexagesimal(text, isRightAscension: true, out var negative, out var value, out error))
        {
            return false;
        }

        // A leading minus is rejected even when the value is zero, so "-0" fails.
        if (negative)
        {
            error = "Right ascension cannot be negative.";
            return false;
        }

        // 24h itself is out of range, so "24:00:00" is rejected rather than wrapped to 0.
        if (value >= 24)
        {
            error = "Right ascension must be below 24h.";
            return false;
        }

        hours = value;
        return true;
    }

    /// <summary>
    /// Reads a declination as either decimal degrees or a sexagesimal string.
    /// Returns the decimal value signed, in [-90, 90], or a message saying why
    /// the text could not be read.
    /// </summary>
    public static bool TryParseDeclination(string text, out double degrees, out string error)
    {
        degrees = 0;

        if (!TryParseSexagesimal(text, isRightAscension: false, out var negative, out var value, out error))
        {
            return false;
        }

        // The limit is checked on the unsigned magnitude before the sign is applied, so it covers
        // both poles. "-90:00:01" fails.
        if (value > 90)
        {
            error = "Declination must be between -90° and +90°.";
            return false;
        }

        degrees = negative ? -value : value;
        return true;
    }

    /// <summary>
    /// Reads an optional hours argument: a JSON number (decimal hours) or a
    /// sexagesimal string. Returns null when the argument is absent.
    /// </summary>
    public static double? ReadRightAscension(ToolArguments arguments, string name, string? displayName = null)
    {
        displayName ??= name;
        var element = arguments.GetRaw(name);
        if (element is null)
        {
            return null;
        }

        // JSON numbers bypass the sexagesimal parser. They are range-checked here instead, with
        // the same bounds TryParseRightAscension applies.
        if (element.Value.ValueKind == JsonValueKind.Number)
        {
            var hours = arguments.GetDouble(name)!.Value;
            if (hours < 0 || hours >= 24)
            {
                throw new ToolArgumentException(
                    $"Argument '{displayName}' must be at least 0 and below 24 hours (got {Format(hours)}). " +
                    "Right ascension is in hours, not degrees: divide degrees by 15.");
            }

            return hours;
        }

        if (element.Value.ValueKind != JsonValueKind.String)
        {
            throw new ToolArgumentException(
                $"Argument '{displayName}' must be a number or a string. {RightAscensionHelp}");
        }

        var text = element.Value.GetString();
        if (!TryParseRightAscension(text!, out var parsed, out var error))
        {
            throw new ToolArgumentException($"Argument '{displayName}' (\"{text}\") is not a valid right ascension: {error} {RightAscensionHelp}");
        }

        return parsed;
    }

    /// <summary>
    /// Reads an optional degrees argument: a JSON number (decimal degrees) or a
    /// sexagesimal string. Returns null when the argument is absent.
    /// </summary>
    public static double? ReadDeclination(ToolArguments arguments, string name, string? displayName = null)
    {
        displayName ??= name;
        var element = arguments.GetRaw(name);
        if (element is null)
        {
            return null;
        }

        if (element.Value.ValueKind == JsonValueKind.Number)
        {
            var degrees = arguments.GetDouble(name)!.Value;
            if (degrees < -90 || degrees > 90)
            {
                throw new ToolArgumentException(
                    $"Argument '{displayName}' must be between -90 and 90 degrees (got {Format(degrees)}).");
            }

            return degrees;
        }

        if (element.Value.ValueKind != JsonValueKind.String)
        {
            throw new ToolArgumentException(
                $"Argument '{displayName}' must be a number or a string. {DeclinationHelp}");
        }

        var text = element.Value.GetString();
        if (!TryParseDeclination(text!, out var parsed, out var error))
        {
            throw new ToolArgumentException($"Argument '{displayName}' (\"{text}\") is not a valid declination: {error} {DeclinationHelp}");
        }

        return parsed;
    }

    /// <summary>
    /// Formats a right ascension angle (decimal hours in [0, 24)) as
    /// hhmmss.s, rounding to one tenth of a second; a value that rounds up to
    /// 60 seconds carries into the minutes.
    /// </summary>
    public static string FormatRightAscension(double hours)
    {
        // Works in whole tenths of a second so rounding happens once, before splitting. Example:
        // 5.5883 h is 201178.8 tenths, rounded to 201179, giving 05h35m17.9s. The modulo wraps a
        // value that rounds up to 24h back to 00h00m00.0s. Because of Math.Abs, a negative input
        // prints without a sign.
        var total = (long)Math.Round(Math.Abs(hours) * 3600 * 10, MidpointRounding.AwayFromZero) % (24L * 3600 * 10);
        var h = total / (3600 * 10);
        var m = total / (60 * 10) % 60;
        var s = total % (60 * 10) / 10.0;

        return string.Create(CultureInfo.InvariantCulture, $"{h:00}h{m:00}m{s:00.0}s");
    }

    /// <summary>
    /// Formats a declination (decimal degrees in [-90, 90]) as
    /// ±ddmmss, rounding to whole arcseconds; a value that rounds to zero is
    /// written with a plus sign.
    /// </summary>
    public static string FormatDeclination(double degrees)
    {
        // Works in whole arcseconds with no wraparound, so 90 prints as +90°00'00". Example:
        // -5.391° is 19407.6″, rounded to 19408, giving -05°23'28".
        var total = (long)Math.Round(Math.Abs(degrees) * 3600, MidpointRounding.AwayFromZero);
        var d = total / 3600;
        var m = total / 60 % 60;
        var s = total % 60;
        // Testing total rather than degrees keeps a tiny negative value that rounds to zero from
        // printing as -00°00'00".
        var sign = degrees < 0 && total > 0 ? "-" : "+";

        return string.Create(CultureInfo.InvariantCulture, $"{sign}{d:00}°{m:00}'{s:00}\"");
    }

    private static bool TryParseSexagesimal(
        string text, bool isRightAscension, out bool negative, out double value, out string error)
    {
        negative = false;
        value = 0;

        if (string.IsNullOrWhiteSpace(text))
        {
            error = "The value is empty.";
            return false;
        }

        var normalized = Normalize(text);

        // The sign is taken off first because the tokenizer accepts only digits at the start of a
        // number. TrimStart lets "- 5 23 28" parse.
        if (normalized.Length > 0 && (normalized[0] == '+' || normalized[0] == '-'))
        {
            negative = normalized[0] == '-';
            normalized = normalized[1..].TrimStart();
        }

        if (!TryTokenize(normalized, out var components, out error))
        {
            return false;
        }

        if (!TryCheckMarkers(components, isRightAscension, out error))
        {
            return false;
        }

        for (var i = 0; i < components.Count; i++)
        {
            var (raw, number, _) = components[i];

            // Rejects input like "5.5:30", where a fractional hour or degree would be followed by
            // further minutes.
            if (i < components.Count - 1 && raw.Contains('.'))
            {
                error = "Only the last component may have a decimal fraction.";
                return false;
            }

            // A minutes or seconds field must be genuinely within its sexagesimal range:
            // "05h99m00s" would otherwise silently evaluate to a larger RA.
            if (i > 0 && number >= 60)
            {
                var field = i == 1 ? "Minutes" : "Seconds";
                error = $"{field} must be below 60 (got {raw}).";
                return false;
            }
        }

        // Result = first + minutes/60 + seconds/3600. For example, "5:35:17.3" gives 5 + 35/60 +
        // 17.3/3600 ≈ 5.58814. The first component has no upper bound here; callers check it.
        value = components[0].Value;
        if (components.Count > 1)
        {
            value += components[1].Value / 60;
        }

        if (components.Count > 2)
        {
            value += components[2].Value / 3600;
        }

        error = string.Empty;
        return true;
    }

    private static string Normalize(string text)
    {
        var builder = new StringBuilder(text.Length);
        // Lower-casing makes "5H35M" and "DEG" match the markers, and typographic quotes, dashes
        // and degree signs are folded to ASCII. Folding happens before the "''" replacement, so
        // two primes also read as seconds.
        foreach (var c in text.Trim())
        {
            builder.Append(char.ToLowerInvariant(c switch
            {
                '`' or '´' or '‘' or '’' or '′' => '\'',
                '“' or '”' or '″' => '"',
                '–' or '—' or '−' => '-',
                'º' or '˚' => '°',
                '\t' or '\u00A0' => ' ',
                _ => c,
            }));
        }

        // Two apostrophes in a row are read as an arcseconds sign.
        return builder.ToString().Replace("''", "\"", StringComparison.Ordinal).Trim();
    }

    private static bool TryTokenize(string text, out List<Component> components, out string error)
    {
        components = [];
        var index = 0;

        while (index < text.Length)
        {
            SkipWhitespace(text, ref index);
            if (index >= text.Length)
            {
                break;
            }

            if (!char.IsAsciiDigit(text[index]))
            {
                error = $"Unexpected '{text[index]}'.";
                return false;
            }

            var start = index;
            // This greedily takes digits and dots, so "1.2.3" is caught by TryParse. The EndsWith
            // check is needed because TryParse accepts a trailing dot such as "5.". A leading dot
            // cannot occur, since a digit must come first.
            while (index < text.Length && (char.IsAsciiDigit(text[index]) || text[index] == '.'))
            {
                index++;
            }

            var raw = text[start..index];
            if (!double.TryParse(raw, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var number) ||
                raw.EndsWith('.'))
            {
                error = $"'{raw}' is not a number.";
                return false;
            }

            SkipWhitespace(text, ref index);
            // Whitespace is skipped before the marker, so both "5 h" and "5h" work. A following
            // digit yields Marker.None, which is how "5 35 17" splits.
            var marker = ReadMarker(text, ref index);

            components.Add(new Component(raw, number, marker));

            // The count is checked after adding, so a fourth component is reported even when
            // nothing follows it.
            if (components.Count > 3)
            {
                error = "Too many components (at most hours/degrees, minutes and seconds).";
                return false;
            }
        }

        if (components.Count == 0)
        {
            error = "No number found.";
            return false;
        }

        error = string.Empty;
        return true;
    }

    private static void SkipWhitespace(string text, ref int index)
    {
        while (index < text.Length && char.IsWhiteSpace(text[index]))
        {
            index++;
        }
    }

    private static Marker ReadMarker(string text, ref int index)
    {
        if (index >= text.Length)
        {
            return Marker.None;
        }

        // "deg" is matched before the single 'd'. Otherwise "5deg" would stop at 'd' and then fail
        // on "eg".
        if (string.CompareOrdinal(text, index, "deg", 0, 3) == 0)
        {
            index += 3;
            return Marker.Degrees;
        }

        var marker = text[index] switch
        {
            ':' => Marker.Colon,
            'h' => Marker.Hours,
            'd' or '°' => Marker.Degrees,
            '\'' or 'm' => Marker.Minutes,
            '"' or 's' => Marker.Seconds,
            _ => Marker.None,
        };

        if (marker != Marker.None)
        {
            index++;
        }

        return marker;
    }

    /// <summary>
    /// Checks that every component carries the unit marker its position calls for:
    /// hours (or degrees) first, then minutes, then seconds. Components without a
    /// marker are accepted, and a colon separator anywhere but after the last number.
    /// </summary>
    private static bool TryCheckMarkers(
        List<Component> components, bool isRightAscension, out string error)
    {
        for (var i = 0; i < components.Count; i++)
        {
            var marker = components[i].Marker;
            var last = i == components.Count - 1;

            if (marker is Marker.None)
            {
                continue;
            }

            if (marker == Marker.Colon)
            {
                // A trailing colon, as in "5:35:", has nothing to separate. Colons may mix with
                // unit markers, so "5h35:17" passes.
                if (last)
                {
                    error = "A ':' must be followed by another number.";
                    return false;
                }

                continue;
            }

            // Degrees and hours are checked first so the caller gets a unit-specific hint instead
            // of the generic position message.
            if (i == 0 && isRightAscension && marker == Marker.Degrees)
            {
                error = "Right ascension is in hours, not degrees: divide degrees by 15.";
                return false;
            }

            if (i == 0 && !isRightAscension && marker == Marker.Hours)
            {
                error = "Declination is in degrees, not hours.";
                return false;
            }

            var expected = i switch
            {
                0 => isRightAscension ? Marker.Hours : Marker.Degrees,
                1 => Marker.Minutes,
                _ => Marker.Seconds,
            };

            if (marker != expected)
            {
                error = $"Unit marker of '{components[i].Text}' does not fit its position.";
                return false;
            }
        }

        error = string.Empty;
        return true;
    }

    private static string Format(double value) =>
        value.ToString("0.#########", CultureInfo.InvariantCulture);
}
