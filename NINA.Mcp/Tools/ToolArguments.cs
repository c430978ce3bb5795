/*
 * Wraps the arguments object of a tool call as a JsonElement and reads values from it by name,
 * converting and checking each one when its getter is called. Null or undefined input becomes an
 * empty object, and any other non-object is refused, so root is always an object. A property
 * holding JSON null counts as missing in Has, every getter and GetRaw alike. Each getter returns
 * null for a missing optional argument and throws ToolArgumentException for a missing required one
 * or a value of the wrong kind. GetInt is built on GetDouble, and GetObjectArray wraps each
 * element in its own instance so nested values are read the same way.
 */
using System.Globalization;
using System.Text.Json;

namespace NINA.Mcp.Tools;

/// <summary>
/// Typed access to the arguments of a tool call. The declared schema is what agents see; this is what the code
/// reads once the call has validated against it, so the two cannot silently disagree about a name or a type.
/// </summary>
public sealed class ToolArguments
{
    /// <summary>
    /// Has no properties, so every getter on it returns null, or throws Required when the argument
    /// is marked required.
    /// </summary>
    public static ToolArguments Empty { get; } = new ToolArguments(null);

    private readonly JsonElement root;

    public ToolArguments(JsonElement? arguments)
    {
        if (arguments is null || arguments.Value.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null)
        {
            // Clone gives an element that does not depend on the lifetime of the parsed
            // JsonDocument, so the empty object stays readable after that document is gone.
            this.root = JsonDocument.Parse("{}").RootElement.Clone();
            return;
        }

        if (arguments.Value.ValueKind != JsonValueKind.Object)
        {
            throw new ToolArgumentException("Tool arguments must be a JSON object.");
        }

        // Stored as given, without cloning, so it stays readable only as long as the caller's
        // JsonDocument does.
        this.root = arguments.Value;
    }

    /// <summary>Names the caller actually supplied.</summary>
    public IReadOnlyList<string> Names => this.root.EnumerateObject().Select(property => property.Name).ToList();

    public bool Has(string name) => this.TryGet(name, out _);

    public string? GetString(string name, bool required = false)
    {
        if (!this.TryGet(name, out JsonElement value))
        {
            return required ? throw ToolArguments.Required(name) : null;
        }

        // Numbers and booleans are returned as their raw JSON text, e.g. 5.0 gives "5.0" and true
        // gives "true", so a string argument sent unquoted is still accepted.
        return value.ValueKind switch
        {
            JsonValueKind.String => value.GetString(),
            JsonValueKind.Number or JsonValueKind.True or JsonValueKind.False => value.GetRawText(),
            _ => throw ToolArguments.WrongType(name, "a string"),
        };
    }

    public double? GetDouble(string name, bool required = false)
    {
        if (!this.TryGet(name, out JsonElement value))
        {
            return ToolArguments.Missing<double>(name, required);
        }

        if (value.ValueKind == JsonValueKind.Number && value.TryGetDouble(out double number))
        {
            return ToolArguments.Finite(name, number);
        }

        // Agents often quote numbers; accept a numeric string but nothing else.
        if (value.ValueKind == JsonValueKind.String &&
            double.TryParse(value.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
        {
            // A quoted "NaN" or "Infinity" parses successfully here, so Finite is the check that
            // turns it into a type error.
            return ToolArguments.Finite(name, number);
        }

        throw ToolArguments.WrongType(name, "a number");
    }

    public int? GetInt(string name, bool required = false)
    {
        double? value = this.GetDouble(name, required);
        if (value is null)
        {
            return null;
        }

        // Rejects fractions: 2.5 floors to 2 and fails, while 3.0 passes and becomes 3. A quoted
        // "7" also gets here through GetDouble. The bounds keep the cast below from overflowing.
        if (value.Value != Math.Floor(value.Value) || value.Value < int.MinValue || value.Value > int.MaxValue)
        {
            throw ToolArguments.WrongType(name, "an integer");
        }

        return (int)value.Value;
    }

    public bool? GetBool(string name, bool required = false)
    {
        if (!this.TryGet(name, out JsonElement value))
        {
            return ToolArguments.Missing<bool>(name, required);
        }

        // A string counts only if bool.TryParse accepts it, which ignores case, so "True" works
        // while "yes" or "1" throws.
        return value.ValueKind switch
        {
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            JsonValueKind.String when bool.TryParse(value.GetString(), out bool parsed) => parsed,
            _ => throw ToolArguments.WrongType(name, "a boolean"),
        };
    }

    /// <summary>An array of objects, for tools that plan several targets at once.</summary>
    public IReadOnlyList<ToolArguments>? GetObjectArray(string name, bool required = false)
    {
        if (!this.TryGet(name, out JsonElement value))
        {
            return required ? throw ToolArguments.Required(name) : null;
        }

        if (value.ValueKind != JsonValueKind.Array)
        {
            throw ToolArguments.WrongType(name, "an array of objects");
        }

        List<ToolArguments> items = new List<ToolArguments>();
        foreach (JsonElement element in value.EnumerateArray())
        {
            // A single non-object element fails the whole array, and the error names the array
            // without the element's index.
            if (element.ValueKind != JsonValueKind.Object)
            {
                throw ToolArguments.WrongType(name, "an array of objects");
            }
            items.Add(new ToolArguments(element));
        }

        return items;
    }

    public JsonElement? GetRaw(string name) => this.TryGet(name, out JsonElement value) ? value : null;

    private bool TryGet(string name, out JsonElement value)
    {
        // A property set explicitly to null is treated as absent, so an agent that sends null for
        // an optional argument gets the default rather than a type error.
        if (this.root.TryGetProperty(name, out value) && value.ValueKind is not JsonValueKind.Null)
        {
            return true;
        }

        value = default;
        return false;
    }

    private static T? Missing<T>(string name, bool required) where T : struct
        => required ? throw ToolArguments.Required(name) : null;

    private static ToolArgumentException Required(string name)
        => new ToolArgumentException($"Argument '{name}' is required.");

    private static double Finite(string name, double number)
        => double.IsFinite(number) ? number : throw ToolArguments.WrongType(name, "a finite number");

    private static ToolArgumentException WrongType(string name, string expected)
        => new ToolArgumentException($"Argument '{name}' must be {expected}.");
}
