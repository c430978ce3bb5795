using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace NINA.Mcp.Logs;

/// <summary>
/// Turns the raw log material into something bounded and safe to hand to a model: one line, short, and
/// with credential-like arguments masked.
/// </summary>
internal static class LogText
{
    public const int MaxArgumentsLength = 500;
    public const int MaxTextLength = 300;

    private const string Redacted = "***";

    /// <summary>
    /// Matched as whole words after splitting, never as substrings, so "keyboard" or "monkey" is
    /// not masked.
    /// </summary>
    private static readonly string[] SecretWords =
    [
        "password",
        "passwd",
        "pass",
        "pwd",
        "passphrase",
        "token",
        "secret",
        "key",
        "apikey",
        "credential",
        "credentials",
    ];

    /// <summary>
    /// Collapses tab, newline and run-on whitespace to single spaces and trims the ends, so a message
    /// cannot push the useful part off the right edge.
    /// </summary>
    /// <remarks>
    /// The bound is on the result: up to <paramref name="maxLength"/> characters plus the ellipsis.
    /// A collapsed gap counts only when something follows it, and a surrogate pair always fits whole
    /// or not at all. Scanning stops at <paramref name="maxLength"/> rather than at the end of the text.
    /// </remarks>
    public static string Compact(string text, int maxLength = MaxTextLength)
    {
        if (string.IsNullOrEmpty(text))
        {
            return string.Empty;
        }

        maxLength = Math.Max(0, maxLength);

        var clean = new StringBuilder(Math.Min(text.Length, maxLength));

        // Whitespace is held back rather than emitted: a space adjoins what follows, so it has to be
        // paid for with that next piece — paying to open a gap before nothing would cost a character a
        // line that fits exactly. Two pending spaces keep only the last.
        var gapPending = false;
        var overflowed = false;
        foreach (var character in text)
        {
            if (char.IsWhiteSpace(character) || char.IsControl(character))
            {
                // Whitespace before the first kept character never opens a gap, and a run of
                // whitespace collapses to one pending space.
                gapPending = clean.Length > 0;
                continue;
            }

            // With maxLength 5, "abc  de" keeps "abc d" at exactly 5 characters, then "e"
            // overflows, giving "abc d…".
            var added = gapPending ? 2 : 1;
            if (clean.Length + added > maxLength)
            {
                overflowed = true;
                break;
            }

            if (gapPending)
            {
                clean.Append(' ');
                gapPending = false;
            }

            clean.Append(character);
        }

        if (!overflowed)
        {
            return clean.ToString();
        }

        // The cut may fall between the halves of a surrogate pair. Leaving its high surrogate would
        // hand back a result that ends in invalid UTF-16.
        if (clean.Length > 0 && char.IsHighSurrogate(clean[^1]))
        {
            clean.Length--;
            // A space is only appended together with the character after it. After that character
            // is removed, the space would trail, so it goes too.
            if (clean.Length > 0 && clean[^1] == ' ')
            {
                clean.Length--;
            }
        }

        // The ellipsis is the one character allowed beyond maxLength.
        return clean.Append('…').ToString();
    }

    /// <summary>One line of compact JSON, with anything whose name suggests a credential replaced by <c>***</c>.</summary>
    /// <remarks>
    /// Recursive, since a secret is often nested below the top level. Keys may be dotted or underscored
    /// strings (<c>"plugin.pushover_api_token"</c>), so the name is split on the separators rather than
    /// compared whole.
    /// </remarks>
    public static string Arguments(JsonElement? arguments)
    {
        try
        {
            if (!arguments.HasValue || arguments.Value.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null)
            {
                return "{}";
            }

            using var stream = new MemoryStream();
            // The inner block disposes the writer, which flushes it before the stream is read.
            using (var writer = new Utf8JsonWriter(stream, WriterOptions))
            {
                Write(writer, arguments.Value);
            }

            // Compact also collapses whitespace inside string values and may cut mid-token, so the
            // result is for reading, not parsing.
            return Compact(Encoding.UTF8.GetString(stream.ToArray()), MaxArgumentsLength);
        }
        catch (Exception exception)
        {
            // A log entry that cannot be summarised should not stop the others from being read.
            return "(arguments not readable: " + exception.GetType().Name + ")";
        }
    }

    private static void Write(Utf8JsonWriter writer, JsonElement element)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.Object:
                writer.WriteStartObject();
                foreach (var property in element.EnumerateObject())
                {
                    writer.WritePropertyName(property.Name);
                    // The name is kept and the whole value is replaced, whatever its kind,
                    // including a nested object or array.
                    if (LooksSecret(property.Name))
                    {
                        writer.WriteStringValue(Redacted);
                        continue;
                    }

                    Write(writer, property.Value);
                }

                writer.WriteEndObject();
                break;
            case JsonValueKind.Array:
                writer.WriteStartArray();
                foreach (var item in element.EnumerateArray())
                {
                    Write(writer, item);
                }

                writer.WriteEndArray();
                break;
            default:
                element.WriteTo(writer);
                break;
        }
    }

    private static bool LooksSecret(string name)
        => SplitWords(name).Any(word => IsSecretWord(word) || IsSecretWord(Singular(word.TrimEnd("0123456789".ToCharArray()))));

    private static bool IsSecretWord(string word) => SecretWords.Contains(word, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// A lone "s" is left as it is rather than emptied.
    /// </summary>
    private static string Singular(string word) => word.Length > 1 && word.EndsWith('s') ? word[..^1] : word;

    /// <summary>
    /// <c>plugin.pushover_api_token</c>, <c>pushUserKey</c> and <c>MonoCoolerSetPoint</c> all have to
    /// split into something <see cref="IsSecretWord"/> can match, for a name to be treated as a secret.
    /// </summary>
    private static List<string> SplitWords(string name)
    {
        var words = new List<string>();
        var current = new StringBuilder();

        void Flush()
        {
            if (current.Length > 0)
            {
                words.Add(current.ToString());
                current.Clear();
            }
        }

        for (var index = 0; index < name.Length; index++)
        {
            var character = name[index];
            if (character is '.' or '_' or '-' or ' ')
            {
                Flush();
                continue;
            }

            // A digit or lowercase letter never starts a new word, so "API2Token" stays a single
            // word.
            if (char.IsUpper(character) && current.Length > 0)
            {
                var previous = current[^1];

                // "pushUserKey" -> "push", "User", "Key".
                var startsWord = !char.IsUpper(previous);

                // "APIToken" -> "API", "Token": a run of capitals ending before a lowercase letter
                // starts a new word at that letter.
                var endsRun = char.IsUpper(previous) && index + 1 < name.Length && char.IsLower(name[index + 1]);

                if (startsWord || endsRun)
                {
                    Flush();
                }
            }

            current.Append(character);
        }

        Flush();
        return words;
    }

    private static readonly JsonWriterOptions WriterOptions = new()
    {
        // A ":" inside an API name should read as a colon, not as a \u003A escape.
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        Indented = false
    };
}
