/*
 * Serves the get_recent_images query. It reads an optional count, asks the observatory for that
 * many entries of its image history, and returns them as JSON along with how many actually came
 * back.
 */
using NINA.Mcp.Observatory;

namespace NINA.Mcp.Tools.Catalog;

/// <summary>
/// Catalog tool <c>get_recent_images</c>: the tail of the session image history kept by pins.
/// </summary>
internal sealed class GetRecentImagesTool : ObservatoryTool
{
    public GetRecentImagesTool(IPinsObservatory observatory) : base(observatory)
    {
    }

    public override string Name => "get_recent_images";

    public override string Title => "Get recent images";

    public override string Description =>
        "The newest entries of the image history (captures by the sequence and by capture_image), newest " +
        "first: time, image type, filter, exposure in seconds, HFR (half flux radius in pixels, lower is " +
        "sharper), detected star count, mean/median/standard deviation in ADU, camera temperature in °C, " +
        "guiding RMS in arcsec, target name and file path, and for saved frames FWHM in pixels, eccentricity " +
        "and the focuser position. get_session_summary aggregates them. Use it to judge focus (rising HFR → " +
        "run_autofocus), clouds (star count drops), and sequence progress.";

    public override ToolAnnotations Annotations => ToolAnnotations.Query;

    protected override void DefineArguments(ToolSchema arguments)
    {
        // The schema limits count to 1 through 50, which matches the range given in the
        // description.
        arguments.Integer("count", "Number of images to return (1-50).", 1, 50, false, 10);
    }

    protected override Task<ToolCallResult> ExecuteAsync(ToolArguments arguments, ToolContext context,
        CancellationToken cancellationToken)
    {
        // An absent count falls back to 10, so the tool also works when called with no arguments.
        var count = arguments.GetInt("count") ?? 10;
        var images = Observatory.GetRecentImages(count);
        // count is the length of the returned list, so it is smaller than the request when the
        // history holds fewer images.
        return Task.FromResult(ToolCallResult.Json(new { count = images.Count, images }));
    }
}
