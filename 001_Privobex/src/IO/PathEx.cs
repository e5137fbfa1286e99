namespace Privobex.IO;

/// <summary>
/// Path helpers for paths that may belong to another operating system, such as an agent's.
/// </summary>
public static class PathEx
{
    /// <summary>
    /// Joins path parts with the separator the first part uses ('/' unless it uses '\').
    /// A rooted part replaces what comes before it.
    /// </summary>
    public static string Combine(params string[] paths)
    {
        var separator = paths.Length > 0 && paths[0].Contains('\\') && !paths[0].Contains('/') ? '\\' : '/';
        var result = string.Empty;
        foreach (var path in paths)
        {
            if (string.IsNullOrEmpty(path))
                continue;

            if (IsRooted(path) || result.Length == 0)
                result = path;
            else
                result = result.TrimEnd('/', '\\') + separator + path.TrimStart('/', '\\');
        }

        return result;
    }

    /// <summary>
    /// Resolves . and .. segments.
    /// </summary>
    public static string MakeCanonical(string path)
    {
        ArgumentNullException.ThrowIfNull(path);
        var separator = path.Contains('\\') && !path.Contains('/') ? '\\' : '/';
        var segments = new List<string>();
        foreach (var segment in path.Split('/', '\\'))
        {
            if (segment == ".")
                continue;
            if (segment == ".." && segments.Count > 0 && segments[^1].Length > 0 && segments[^1] != "..")
                segments.RemoveAt(segments.Count - 1);
            else
                segments.Add(segment);
        }

        return string.Join(separator, segments);
    }

    private static bool IsRooted(string path) => path.StartsWith('/') || path.StartsWith('\\') || (path.Length >= 2 && path[1] == ':');
}
