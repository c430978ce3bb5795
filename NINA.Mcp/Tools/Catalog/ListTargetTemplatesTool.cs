using NINA.Mcp.Observatory;

namespace NINA.Mcp.Tools.Catalog;

/// <summary>
/// Lists the target templates saved in NINA's DSO container templates
/// directory. The camelCase property names are the JSON keys the agent reads
/// via structuredContent.
/// </summary>
internal sealed class ListTargetTemplatesTool : ObservatoryTool
{
    public ListTargetTemplatesTool(IPinsObservatory observatory) : base(observatory)
    {
    }

    public override string Name => "list_target_templates";

    public override string Title => "List target templates";

    public override string Description =>
        "Names of the saved target templates (deep sky object containers prepared by the user with their " +
        "preferred instructions: centering, autofocus triggers, exposure blocks, dithering). Pass one as " +
        "'template' to add_target to reuse the user's own imaging recipe instead of building an exposure plan.";

    public override ToolAnnotations Annotations => ToolAnnotations.Query;

    protected override void DefineArguments(ToolSchema arguments)
    {
    }

    protected override Task<ToolCallResult> ExecuteAsync(
        ToolArguments arguments,
        ToolContext context,
        CancellationToken cancellationToken)
    {
        // These names are the values add_target matches its 'template' argument against, first
        // exactly and then ignoring case.
        var templates = Observatory.ListTargetTemplates();
        // The count sits next to the names, so an empty templates directory reads as zero.
        return Task.FromResult(ToolCallResult.Json(new { count = templates.Count, templates }));
    }
}
