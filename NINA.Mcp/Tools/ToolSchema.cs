using System.Text.Json.Nodes;

namespace NINA.Mcp.Tools;

/// <summary>
/// The declared arguments of a tool, and the one source from which both the input schema sent to agents
/// and the validation applied before a tool runs are derived, so they cannot silently disagree. Fluent:
/// <code>
/// new ToolSchema()
///     .String("device", "Device to connect: camera, mount, focuser or filter_wheel.", required: true)
///     .Boolean("force", "Connect even if the device is owned by N.I.N.A..");
/// </code>
/// </summary>
internal sealed class ToolSchema
{
    /// <summary>
    /// Declaration order is kept: it orders the schema properties, the "Allowed:" list and the
    /// order in which arguments are validated.
    /// </summary>
    private readonly List<ArgumentSpec> arguments = new List<ArgumentSpec>();

    public IReadOnlyList<ArgumentSpec> Arguments => this.arguments;

    /// <summary>
    /// Names compare ordinally and case-sensitively, so "Force" is unknown even though force is
    /// declared.
    /// </summary>
    public bool Contains(string name) => this.arguments.Any(argument => argument.Name == name);

    public ArgumentSpec? Find(string name) => this.arguments.FirstOrDefault(argument => argument.Name == name);

    /// <summary>A number argument. <paramref name="finiteOnly"/> is always met: ToolArguments refuses NaN and infinities.</summary>
    public ToolSchema Number(string name, string description, double? minimum = null, double? maximum = null,
        bool required = false, double? defaultValue = null, bool exclusiveMaximum = false, bool finiteOnly = true)
        => this.Add(new ArgumentSpec(name, ArgumentType.Number, description, required)
        {
            Minimum = minimum, Maximum = maximum, ExclusiveMaximum = exclusiveMaximum,
            Default = defaultValue is null ? null : JsonValue.Create(defaultValue.Value),
        });

    /// <summary>An integer argument, e.g. a detector region or a focuser position.</summary>
    public ToolSchema Integer(string name, string description, int? minimum = null, int? maximum = null,
        bool required = false, int? defaultValue = null)
        => this.Add(new ArgumentSpec(name, ArgumentType.Integer, description, required)
        {
            Minimum = minimum, Maximum = maximum, Default = defaultValue is null ? null : JsonValue.Create(defaultValue.Value),
        });

    public ToolSchema Boolean(string name, string description, bool? defaultValue = null, bool required = false)
        => this.Add(new ArgumentSpec(name, ArgumentType.Boolean, description, required)
        {
            Default = defaultValue is null ? null : JsonValue.Create(defaultValue.Value),
        });

    /// <summary>Free text, length-bounded. The schema states the bound; valid names are never truncated.</summary>
    public ToolSchema String(string name, string description, bool required = false, int maxLength = 200,
        string? pattern = null)
        => this.Add(new ArgumentSpec(name, ArgumentType.String, description, required)
        {
            MaxLength = maxLength, Pattern = pattern,
        });

    public ToolSchema Enum(string name, string description, IReadOnlyList<string> values, bool required = false)
        => this.Add(new ArgumentSpec(name, ArgumentType.Enum, description, required) { Values = values });

    /// <summary>Right ascension in hours.</summary>
    public ToolSchema RightAscension(string name, string description, bool required = false)
        => this.Add(new ArgumentSpec(name, ArgumentType.RightAscension, description, required) { Minimum = 0, Maximum = 24, ExclusiveMaximum = true });

    public ToolSchema Declination(string name, string description, bool required = false)
        => this.Add(new ArgumentSpec(name, ArgumentType.Declination, description, required) { Minimum = -90, Maximum = 90 });

    /// <summary>An array of objects, each validated against <paramref name="items"/>, e.g. a plan of several targets.</summary>
    public ToolSchema ObjectArray(string name, string description, ToolSchema items, int minItems, int maxItems, bool required = false)
        => this.Add(new ArgumentSpec(name, ArgumentType.ObjectArray, description, required)
        {
            Items = items, MinItems = minItems, MaxItems = maxItems,
        });

    /// <summary>
    /// The optional <c>wait_seconds</c> argument every job-starting tool shares: how long to wait for the job
    /// before returning its running state instead of the outcome.
    /// </summary>
    public ToolSchema WaitSeconds(double defaultSeconds, string description)
        => this.Number(ObservatoryTool.WaitArgument, description, 0, JobPayload.MaxWaitSeconds,
            defaultValue: defaultSeconds);

    /// <summary>The JSON Schema object sent to clients.</summary>
    public JsonObject ToJson()
    {
        JsonObject properties = new JsonObject();
        JsonArray required = new JsonArray();
        foreach (ArgumentSpec argument in this.arguments)
        {
            properties[argument.Name] = argument.ToJson();
            if (argument.Required)
            {
                required.Add(argument.Name);
            }
        }

        JsonObject schema = new JsonObject
        {
            ["type"] = "object",
            ["properties"] = properties,
        };
        // The required list is left out entirely when nothing is required.
        if (required.Count > 0)
        {
            schema["required"] = required;
        }
        // Unknown arguments are refused, so a typo or a parameter invented by the agent is caught with guidance
        // instead of silently ignored (which hides problems during observatory operation).
        schema["additionalProperties"] = false;

        return schema;
    }

    /// <summary>
    /// Check a call against the schema: unknown arguments first (so a typo is reported as what it is rather than
    /// as a missing argument), then each declared one.
    /// </summary>
    /// <param name="path">Dotted location of these arguments within a larger object, for nested schemas.</param>
    /// <exception cref="ToolArgumentException">The call does not fit the schema.</exception>
    public void Validate(ToolArguments values, string? path = null)
    {
        // Unknown names are checked first. A typo such as "exposur" is then reported as unknown,
        // listing the allowed names, instead of as a missing "exposure".
        foreach (string name in values.Names)
        {
            if (!this.Contains(name))
            {
                // For an empty schema, the message says the tool takes no arguments rather than
                // listing an empty "Allowed:" set.
                string expected = this.arguments.Count == 0
                    ? "This tool takes no arguments."
                    : "Allowed: " + string.Join(", ", this.arguments.Select(argument => argument.Name)) + ".";
                throw new ToolArgumentException($"Unknown argument '{ArgumentSpec.Qualify(path, name)}'. {expected}");
            }
        }

        // Arguments are checked in declaration order, and the first failure throws, so only one
        // problem is reported per call.
        foreach (ArgumentSpec argument in this.arguments)
        {
            argument.Validate(values, path);
        }
    }

    private ToolSchema Add(ArgumentSpec spec)
    {
        // A duplicate throws when the schema is first built. This includes a tool declaring
        // wait_seconds or force that ObservatoryTool also adds.
        if (this.Contains(spec.Name))
        {
            throw new InvalidOperationException($"Argument '{spec.Name}' is declared twice.");
        }

        this.arguments.Add(spec);
        return this;
    }
}
