namespace NINA.Mcp.Schema;

/// <summary>Job resource names shared by several tools.</summary>
public static class ObservatoryResources
{
    /// <summary>The devices secure_observatory's steps use: guider, mount, dome and flat panel cover.</summary>
    public static readonly string[] SecureObservatoryAll = ["guider", "mount", "dome", "flat_device"];
}
