/*
 * Displays a directory path as highlighted documentation text. Each constructor combines the parts
 * into one path and shortens it to about 80 characters by replacing middle segments with "...".
 * The result is passed to StandardText, so rendering goes through its parsing, with HTML output
 * wrapped in a hilite span and plain text left bare.
 */
using Privobex.IO;

namespace Privobex.Documentation;

public sealed class DirectoryHilite : StandardText
{
    public DirectoryHilite(string directory)
        : base(BuildShortPath(BuildFullPath(directory, null)))
    {
    }

    public DirectoryHilite(string rootDirectory, string relativeDirectory)
        : base(BuildShortPath(BuildFullPath(rootDirectory, relativeDirectory)))
    {
    }

    public override void WriteHtml(TextWriter writer)
    {
        ArgumentNullException.ThrowIfNull(writer, nameof(writer));

        writer.Write("<span class=\"hilite\">");
        this.WriteInnerHtml(writer);
        writer.Write("</span>");
    }

    public override void WritePlainText(TextWriter writer)
    {
        ArgumentNullException.ThrowIfNull(writer, nameof(writer));

        this.WriteInnerPlainText(writer);
    }

    /// <summary>
    /// Drops the middle segment repeatedly until the estimate fits, subtracting the segment's
    /// length less three for the "..." marker. For example, C:\a\b\c\d loses b, leaving head C:\a
    /// and tail c\d, which gives C:\a\...\c\d. An empty first or last segment, from a leading or
    /// trailing separator, puts the marker at that end.
    /// </summary>
    private static string BuildShortPath(string fullPath, int maxLength = 80)
    {
        if (string.IsNullOrEmpty(fullPath) || fullPath.Length <= maxLength)
            return fullPath;

        try
        {
            var files = fullPath.Split('/', '\\').ToList();
            int pathLength = fullPath.Length;
            string sep = "\\";

            // Forward slash is used only when the path has no backslash at all; mixed or backslash
            // paths are rejoined with backslashes.
            if (fullPath.Contains('/') && fullPath.IndexOf('\\') < 0)
                sep = "/";

            while (files.Count > 0 && pathLength > maxLength)
            {
                int index = files.Count / 2;
                int removeLength = files[index].Length;
                files.RemoveAt(index);
                pathLength -= removeLength - 3;
            }

            if (files.Count > 0)
            {
                // The last removal left the gap just before index (Count + 1) / 2.
                int indx = (files.Count - 1) / 2;
                string head = string.Join(sep, files.Take(indx + 1));
                string tail = string.Join(sep, files.Skip(indx + 1));

                if (string.IsNullOrEmpty(head))
                    return "..." + sep + tail;
                else if (string.IsNullOrEmpty(tail))
                    return head + sep + "...";
                else
                    return head + sep + "..." + sep + tail;
            }
        }
        catch
        {
        }

        // Reached when every segment was removed or splitting threw; the unshortened path is
        // returned.
        return fullPath;
    }

    private static string BuildFullPath(string? rootDirectory, string? path)
    {
        var realRootDirectory = rootDirectory?.StartsWith("~\\") == true || rootDirectory?.StartsWith("~/") == true || rootDirectory?.StartsWith("$") == true
            ? rootDirectory
            : rootDirectory ?? string.Empty;
        var result = PathEx.Combine(realRootDirectory, path ?? string.Empty);
        // An empty combined path is shown as the literal text $WorkingDirectory.
        return string.IsNullOrEmpty(result) ? "$WorkingDirectory" : result;
    }
}
