/*
 * Finds the log file of the current pins process, or of an earlier run, in the application's
 * temporary Logs folder. GetLogSource lists every *.log file with its write time and asks
 * FindOpenLogFile which log this process holds open. It then hands both, with the process id, to
 * PinsLogFiles.Select, whose chosen file and earlier segments become the LogSource.
 * FindOpenLogFile reads the link targets in the OpenFileDescriptors directory and returns null
 * when that directory is absent, leaving the choice to the other inputs.
 */
using System;
using System.IO;
using System.Linq;
using NINA.Core.Utility;
using NINA.Mcp.Logs;
using NINA.Mcp.Observatory;

namespace NINA.Mcp.Adapter;

public sealed partial class NinaObservatory
{
    public LogSource GetLogSource(bool previousRun)
    {
        try
        {
            // GetFullPath normalizes the combined path, so the messages and the returned paths are
            // absolute.
            var directory = Path.GetFullPath(Path.Combine(CoreUtil.APPLICATIONTEMPPATH, "Logs"));
            if (!Directory.Exists(directory))
            {
                return new LogSource(null, $"The pins log folder {directory} does not exist.", null);
            }

            var files = new DirectoryInfo(directory).GetFiles("*.log")
                .Select(file => new PinsLogFile(file.FullName, file.LastWriteTimeUtc))
                .ToList();
            var selection = PinsLogFiles.Select(files, FindOpenLogFile(directory), Environment.ProcessId, previousRun);
            var file = selection.File;
            if (file is null)
            {
                // No selected file is reported as a LogSource with a null path and the explanation
                // in its second argument; the message depends on whether an earlier run was asked
                // for.
                return new LogSource(null,
                    previousRun
                        ? "There is no log file of an earlier pins run."
                        : "The log file of this pins run was not found.", null);
            }

            // Earlier segments are passed on as full paths in the order the selection returns
            // them.
            return new LogSource(file.Path, file.Name, selection.EarlierSegments.Select(file => file.Path).ToList());
        }
        catch (Exception ex)
        {
            Logger.Error("MCP: locating the log file failed", ex);
            return new LogSource(null, $"Locating the log file failed: {ex.Message}", null);
        }
    }

    /// <summary>The most recently written log file in the directory that this process holds open; null where the descriptor list is missing.</summary>
    private static string? FindOpenLogFile(string directory)
    {
        if (!Directory.Exists(OpenFileDescriptors))
        {
            return null;
        }

        string? newest = null;
        var newestWrite = DateTime.MinValue;
        foreach (var link in Directory.EnumerateFileSystemEntries(OpenFileDescriptors))
        {
            string? target;
            try
            {
                // LinkTarget gives the path the descriptor entry points to, or null when the entry
                // is not a link.
                target = new FileInfo(link).LinkTarget;
            }
            catch (Exception)
            {
                // The descriptor may be closed between the sweep and the read.
                continue;
            }

            // Only targets ending in lowercase .log count, because the comparison is ordinal.
            if (target is null || !target.EndsWith(".log", StringComparison.Ordinal))
            {
                continue;
            }

            // Only the target's file name is kept and rejoined with the log directory, so an open
            // .log elsewhere is considered only if a file of that name exists in the log folder.
            var path = Path.Combine(directory, Path.GetFileName(target));
            if (!File.Exists(path))
            {
                continue;
            }

            var modified = File.GetLastWriteTimeUtc(path);
            // Among several open logs, the latest write time wins; on a tie the first one seen is
            // kept, because the comparison is strict.
            if (newest is null || modified > newestWrite)
            {
                newest = path;
                newestWrite = modified;
            }
        }

        return newest;
    }
}
