using System.Globalization;
using System.Text.Json.Nodes;

namespace NINA.Mcp.Tools;

using NINA.Mcp.Jobs;
using NINA.Mcp.Observatory;

/// <summary>
/// A tool backed by an observatory service. Declaring the schema here keeps the schema sent to the agent and
/// the arguments accepted by the tool from ever drifting apart.
/// </summary>
internal abstract class ObservatoryTool : McpTool
{
    /// <summary>Argument telling the sequence guard to let the call through anyway.</summary>
    public const string ForceArgument = "force";

    /// <summary>Argument telling a job-starting tool how long to wait before reporting running.</summary>
    public const string WaitArgument = "wait_seconds";

    /// <summary>
    /// Both are lazy because BuildSchema calls the virtual DefineArguments, StartsJob and Guard.
    /// Building them in the base constructor would run derived overrides before the derived
    /// constructor body has set anything they read.
    /// </summary>
    private readonly Lazy<ToolSchema> schema;
    private readonly Lazy<JsonObject> inputSchema;

    protected ObservatoryTool(IPinsObservatory observatory)
    {
        Observatory = observatory;
        // BuildSchema runs at most once, on the first read of Schema or InputSchema, so every
        // later validation and schema request sees the same declared arguments.
        schema = new Lazy<ToolSchema>(this.BuildSchema);
        inputSchema = new Lazy<JsonObject>(() => schema.Value.ToJson());
    }

    /// <inheritdoc />
    public sealed override JsonObject InputSchema => (JsonObject)this.inputSchema.Value.DeepClone();

    /// <summary>The declared arguments.</summary>
    public ToolSchema Schema => this.schema.Value;

    /// <summary>What this tool needs of the advanced sequence while one is running. Read-only tools need nothing;
    /// all others are forceable, and the agent may pass <see cref="ForceArgument"/> to run them anyway.</summary>
    public virtual SequenceGuard Guard => this.Annotations.ReadOnly ? SequenceGuard.None : SequenceGuard.Forceable;

    /// <summary>True when this tool starts a background job (adds the <see cref="WaitArgument"/> argument).</summary>
    protected virtual bool StartsJob => false;

    /// <summary>Default seconds to wait for a job before reporting it running.</summary>
    protected virtual double DefaultWaitSeconds => JobPayload.DefaultStartWaitSeconds;

    protected IPinsObservatory Observatory { get; }

    /// <inheritdoc />
    public sealed override async Task<ToolCallResult> InvokeAsync(
        ToolArguments arguments, ToolContext context, CancellationToken cancellationToken)
    {
        // Validation runs here, once, for every tool: by the time Execute sees the arguments they are known good.
        this.Schema.Validate(arguments);

        // The guard runs after validation, so a malformed call is reported as malformed even while
        // a sequence runs. A null result means the call may proceed.
        ToolCallResult? refused = this.CheckSequenceGuard(arguments);
        if (refused != null)
        {
            return refused;
        }

        return await this.ExecuteAsync(arguments, context, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>Declare the arguments (use <see cref="ToolSchema"/>'s fluent API).</summary>
    protected abstract void DefineArguments(ToolSchema arguments);

    protected abstract Task<ToolCallResult> ExecuteAsync(
        ToolArguments arguments, ToolContext context, CancellationToken cancellationToken);

    /// <summary>
    /// Run <paramref name="work"/> as a job and report it, waiting up to the caller's <see cref="WaitArgument"/>.
    /// Every job-starting tool ends here, so the wait contract is identical everywhere.
    /// </summary>
    protected async Task<ToolCallResult> RunJobAsync(
        ToolArguments arguments, ToolContext context, JobRequest request,
        Func<CancellationToken, Task<JobOutcome>> work, CancellationToken cancellationToken)
    {
        // This reads wait_seconds, or falls back to DefaultWaitSeconds when the caller left it
        // out. The schema has already held it to 0..55.
        TimeSpan wait = JobPayload.ReadWait(arguments, this.DefaultWaitSeconds);
        JobInfo job = await context.Jobs.StartAndWaitAsync(request.Kind, request.Description, request.Resource,
            work, wait, cancellationToken, request.RequiresIdle).ConfigureAwait(false);
        return JobPayload.Result(job);
    }

    /// <summary>Turn an operation result into a plain success/failure payload.</summary>
    protected static ToolCallResult FromOperation(OperationResult result) => result.Success
        ? ToolCallResult.Json(new { success = true, message = result.Message })
        : ToolCallResult.Error(result.Message);

    /// <summary>Jobs currently running against any of the given resources.</summary>
    protected static IReadOnlyList<JobInfo> RunningJobsHolding(IJobManager jobs, IReadOnlyCollection<string> resources) =>
        jobs.List().Where(job => job.State == JobState.Running && job.Resource != null
                                 && resources.Contains(job.Resource, StringComparer.OrdinalIgnoreCase)).ToList();

    private ToolCallResult? CheckSequenceGuard(ToolArguments arguments)
    {
        if (this.Guard == SequenceGuard.None)
        {
            return null;
        }

        // Force is honoured only for Forceable tools, so a Strict tool is still refused with
        // force. It is checked before the status read, so a forced call never queries the
        // observatory.
        if (this.Guard == SequenceGuard.Forceable && arguments.GetBool(ObservatoryTool.ForceArgument, false) == true)
        {
            return null;
        }

        // The observatory status is read only when the guard could actually refuse, which keeps
        // read-only and forced calls off it.
        if (!this.Observatory.GetStatus().SequenceRunning)
        {
            return null;
        }

        if (this.Guard == SequenceGuard.Strict)
        {
            return ToolCallResult.Error($"Refused: {this.Name} is not possible while the advanced sequence is running. Stop the sequence first with stop_sequence (or stop_all in an emergency), then retry.");
        }

        return ToolCallResult.Error($"Refused: the advanced sequence is running and {this.Name} could interfere with it. " +
            "Check get_status / get_sequence, stop the sequence with stop_sequence, or retry with force: true only if the user explicitly wants this while the sequence runs.");
    }

    private ToolSchema BuildSchema()
    {
        ToolSchema schema = new ToolSchema();
        this.DefineArguments(schema);
        // These shared arguments are appended after DefineArguments. A tool that declares
        // wait_seconds or force itself makes Add throw "declared twice".
        if (this.StartsJob)
        {
            schema.WaitSeconds(this.DefaultWaitSeconds, $"Seconds to wait for the operation to finish before returning (0-55, default {this.DefaultWaitSeconds.ToString("0", CultureInfo.InvariantCulture)}). " +
                "If it is still running, the result holds the job id: poll get_job. The operation continues in the background either way.");
        }
        // Force is declared only for Forceable tools, so passing it to a None or Strict tool fails
        // validation as an unknown argument.
        if (this.Guard == SequenceGuard.Forceable)
        {
            schema.Boolean(ObservatoryTool.ForceArgument, "Run even though the advanced sequence is running. " +
                "Only set this when the user explicitly asked for it; without it the call is refused while a sequence runs.", defaultValue: false);
        }
        return schema;
    }
}
