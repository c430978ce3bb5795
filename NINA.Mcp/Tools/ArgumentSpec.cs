/*
 * Describes one tool argument in two ways. ToJson emits a JSON Schema fragment for it, and
 * Validate checks a supplied value against the same constraints, throwing ToolArgumentException
 * with a message that names the argument. Constraints come from the constructor and init-only
 * properties. Object arrays recurse through Items, a ToolSchema, both when the schema is built and
 * when each element is validated, using indexed paths such as "targets[2]". Right ascension and
 * declination accept either a number or a short string, and CoordinateParser checks them instead
 * of the local range checks.
 */
using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace NINA.Mcp.Tools;

/// <summary>
/// One declared tool argument: its JSON schema and the validation of a supplied value.
/// </summary>
internal sealed class ArgumentSpec {
    public ArgumentSpec(string name, ArgumentType type, string description, bool required) {
        Name = name;
        Type = type;
        Description = description;
        Required = required;
    }

    /// <summary>
    /// Allowed values, used only by Enum arguments; empty unless set.
    /// </summary>
    public IReadOnlyList<string> Values { get; init; } = Array.Empty<string>();

    public string Name { get; }

    public ArgumentType Type { get; }

    public string Description { get; }

    public bool Required { get; }

    public double? Minimum { get; init; }

    public double? Maximum { get; init; }

    public bool ExclusiveMaximum { get; init; }

    public JsonNode? Default { get; init; }

    /// <summary>
    /// CheckString compares against this for String arguments. At its default of 0, any non-blank
    /// value is too long.
    /// </summary>
    public int MaxLength { get; init; }

    public string? Pattern { get; init; }

    /// <summary>
    /// Element schema for ObjectArray arguments. ToJson and CheckItems dereference it with !, so an
    /// ObjectArray spec needs it set.
    /// </summary>
    public ToolSchema? Items { get; init; }

    /// <summary>
    /// Inclusive bounds on the element count, emitted as minItems/maxItems and enforced by
    /// CheckItems.
    /// </summary>
    public int MinItems { get; init; }

    public int MaxItems { get; init; }

    /// <summary>
    /// Builds the dotted name used in messages. A null path gives the bare name, and ("targets[0]",
    /// "ra") gives "targets[0].ra".
    /// </summary>
    public static string Qualify(string? path, string name) => path != null ? path + "." + name : name;

    /// <summary>
    /// Drops spaces, hyphens and underscores and lowercases invariantly, so "Light-Frame" and
    /// "light_frame" both become "lightframe".
    /// </summary>
    public static string NormalizeEnumValue(string value) =>
        new(value.Where(character => character is not (' ' or '-' or '_')).Select(char.ToLowerInvariant).ToArray());

    private bool IsCoordinate => Type is ArgumentType.RightAscension or ArgumentType.Declination;

    /// <summary>
    /// The range goes only on the number branch of the coordinate anyOf, because the string form is
    /// parsed and checked elsewhere.
    /// </summary>
    private JsonObject CoordinateNumberSchema() {
        var schema = new JsonObject { ["type"] = "number" };
        AddRange(schema);
        return schema;
    }

    private void AddRange(JsonObject json) {
        if (Minimum.HasValue) {
            json["minimum"] = Minimum.Value;
        }
        if (Maximum.HasValue) {
            // The same value is written under either keyword; ExclusiveMaximum only decides which
            // one.
            json[ExclusiveMaximum ? "exclusiveMaximum" : "maximum"] = Maximum.Value;
        }
    }

    public JsonObject ToJson() {
        var json = new JsonObject();
        switch (Type) {
            case ArgumentType.Number:
                json["type"] = "number";
                break;
            case ArgumentType.Integer:
                json["type"] = "integer";
                break;
            case ArgumentType.Boolean:
                json["type"] = "boolean";
                break;
            case ArgumentType.String:
                json["type"] = "string";
                break;
            case ArgumentType.Enum:
                json["type"] = "string";
                json["enum"] = new JsonArray(Values.Select(value => (JsonNode?)JsonValue.Create(value)).ToArray());
                break;
            case ArgumentType.RightAscension:
            case ArgumentType.Declination:
                // A coordinate may be a number or a string of 1 to 40 characters.
                json["anyOf"] = new JsonArray(
                    CoordinateNumberSchema(),
                    new JsonObject { ["type"] = "string", ["minLength"] = 1, ["maxLength"] = 40 });
                break;
            case ArgumentType.ObjectArray:
                json["type"] = "array";
                break;
        }
        json["description"] = Description;
        // Coordinates already carry their range inside the number branch of anyOf.
        if (!IsCoordinate) {
            AddRange(json);
        }
        if (Type == ArgumentType.String) {
            // Mirrors CheckString, which rejects empty and whitespace-only values.
            json["minLength"] = 1;
            json["maxLength"] = MaxLength;
            if (Pattern != null) {
                json["pattern"] = Pattern;
            }
        }
        if (Type == ArgumentType.ObjectArray) {
            json["minItems"] = MinItems;
            json["maxItems"] = MaxItems;
            json["items"] = Items!.ToJson();
        }
        if (Default != null) {
            // A JsonNode can have only one parent, so attaching Default itself would fail once a
            // second schema is built; each call gets its own copy.
            json["default"] = Default.DeepClone();
        }
        return json;
    }

    public void Validate(ToolArguments values, string? path) {
        string qualified = Qualify(path, Name);
        // An absent optional argument passes without any check, and no default is applied here.
        if (!values.Has(Name)) {
            if (Required) {
                throw new ToolArgumentException("Argument '" + qualified + "' is required.");
            }
            return;
        }
        switch (Type) {
            case ArgumentType.Number:
                // Has returned true, so the getter is expected to yield a value. Read adds the
                // element path to any parse error.
                CheckRange(qualified, Read(path, () => values.GetDouble(Name, required: false))!.Value);
                return;
            case ArgumentType.Integer:
                CheckRange(qualified, Read(path, () => values.GetInt(Name, required: false))!.Value);
                return;
            case ArgumentType.Boolean:
                Read(path, () => values.GetBool(Name, required: false));
                return;
            case ArgumentType.String:
                CheckString(qualified, Read(path, () => values.GetString(Name, required: false))!);
                return;
            case ArgumentType.Enum:
                CheckEnum(qualified, Read(path, () => values.GetString(Name, required: false))!);
                return;
            case ArgumentType.RightAscension:
                // Coordinates bypass Read and receive the already qualified name for their
                // messages.
                CoordinateParser.ReadRightAscension(values, Name, qualified);
                return;
            case ArgumentType.Declination:
                CoordinateParser.ReadDeclination(values, Name, qualified);
                return;
            case ArgumentType.ObjectArray:
                CheckItems(qualified, Read(path, () => values.GetObjectArray(Name, required: false))!);
                return;
            default:
                return;
        }
    }

    /// <summary>
    /// For nested elements, prefixes the getter's error with the path, e.g. "targets[1]: ...".
    /// Top-level errors (null path) pass through unchanged.
    /// </summary>
    private static T Read<T>(string? path, Func<T> getter) {
        try {
            return getter();
        } catch (ToolArgumentException exception) when (path != null) {
            throw new ToolArgumentException(path + ": " + exception.Message);
        }
    }

    /// <summary>
    /// Integers are widened to double here. With Minimum 0, Maximum 360 and ExclusiveMaximum, 360
    /// fails and 359.99 passes.
    /// </summary>
    private void CheckRange(string qualified, double value) {
        bool belowMinimum = Minimum.HasValue && value < Minimum.Value;
        bool aboveMaximum = Maximum.HasValue && (ExclusiveMaximum ? value >= Maximum.Value : value > Maximum.Value);
        if (!belowMinimum && !aboveMaximum) {
            return;
        }
        throw new ToolArgumentException($"Argument '{qualified}' must be {DescribeRange()} (got {Format(value)}).");
    }

    /// <summary>
    /// Only reached after a bound was violated, so when Minimum is unset, Maximum is set.
    /// </summary>
    private string DescribeRange() {
        if (Minimum.HasValue && Maximum.HasValue) {
            string upper = ExclusiveMaximum ? "below" : "at most";
            return $"at least {Format(Minimum.Value)} and {upper} {Format(Maximum.Value)}";
        }
        if (Minimum.HasValue) {
            return "at least " + Format(Minimum.Value);
        }
        return ExclusiveMaximum ? "below " + Format(Maximum!.Value) : "at most " + Format(Maximum!.Value);
    }

    private void CheckString(string qualified, string value) {
        if (string.IsNullOrWhiteSpace(value)) {
            throw new ToolArgumentException("Argument '" + qualified + "' must not be empty.");
        }
        if (value.Length > MaxLength) {
            throw new ToolArgumentException($"Argument '{qualified}' must be at most {MaxLength} characters long.");
        }
        // Regex.IsMatch matches anywhere in the value unless the pattern carries its own ^ and $
        // anchors.
        if (Pattern != null && !Regex.IsMatch(value, Pattern, RegexOptions.CultureInvariant)) {
            throw new ToolArgumentException($"Argument '{qualified}' has invalid characters (allowed pattern: {Pattern}).");
        }
    }

    private void CheckEnum(string qualified, string value) {
        string normalized = NormalizeEnumValue(value);
        // Both sides are normalized for the comparison, but the error message lists the values as
        // declared.
        if (Values.Any(allowed => NormalizeEnumValue(allowed) == normalized)) {
            return;
        }
        throw new ToolArgumentException($"Argument '{qualified}' must be one of: {string.Join(", ", Values)} (got \"{value}\").");
    }

    private void CheckItems(string qualified, IReadOnlyList<ToolArguments> items) {
        // Both bounds are inclusive. Elements are then validated in order, and the first failing
        // element aborts with its indexed path.
        if (items.Count < MinItems || items.Count > MaxItems) {
            throw new ToolArgumentException($"Argument '{qualified}' must contain {MinItems} to {MaxItems} entries (got {items.Count}).");
        }
        for (int index = 0; index < items.Count; index++) {
            Items!.Validate(items[index], $"{qualified}[{index}]");
        }
    }

    /// <summary>
    /// Up to nine decimals with trailing zeros dropped, in invariant culture: 360 prints "360" and
    /// 0.5 prints "0.5".
    /// </summary>
    private static string Format(double value) => value.ToString("0.#########", CultureInfo.InvariantCulture);
}
