using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace Privobex.Extensibility.Git;

/// <summary>
/// Describes a Git branch on a remote server.
/// </summary>
public sealed class GitRemoteBranch
{
    /// <summary>
    /// Initializes a new instance of the <see cref="GitRemoteBranch"/> class.
    /// </summary>
    /// <param name="target">Commit hash of the branch.</param>
    /// <param name="name">Full branch name (e.g. <c>refs/heads/master</c>).</param>
    /// <param name="isProtected">True if the branch is protected, otherwise false.</param>
    public GitRemoteBranch(GitObjectId target, string name, bool isProtected = false)
    {
        this.Target = target;
        this.Name = name ?? throw new ArgumentNullException(nameof(name));
        this.Protected = isProtected;
    }

    /// <summary>
    /// Gets the commit hash of the branch.
    /// </summary>
    public GitObjectId Target { get; }

    /// <summary>
    /// Gets the full branch name (e.g. <c>refs/heads/master</c>).
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Gets whether the branch is protected.
    /// </summary>
    public bool Protected { get; }

    private static ReadOnlySpan<byte> BranchPrefix => "refs/heads/"u8;

    internal static bool TryParseAscii(ReadOnlySpan<byte> line, [NotNullWhen(true)] out GitRemoteBranch? value)
    {
        value = null;

        // The first 40 bytes must be the hex id. A line of exactly 40 bytes leaves an empty ref
        // name, which then fails the prefix check.
        if (line.Length < 40)
            return false;

        // Only space bytes are trimmed, at both ends of the text after the id, and the capability
        // list that follows a NUL byte on the first advertised ref is cut off.
        var refNameBytes = line[40..];
        var nul = refNameBytes.IndexOf((byte)0);
        refNameBytes = (nul >= 0 ? refNameBytes[..nul] : refNameBytes).Trim((byte)' ');

        // Refs outside refs/heads/, such as tags, are rejected before the id is parsed.
        if (!refNameBytes.StartsWith(BranchPrefix))
            return false;

        if (!GitObjectId.TryParseAscii(line[..40], out var target))
            return false;

        // Name keeps only the part after the prefix, so "<id> refs/heads/main" gives "main". A
        // bare "refs/heads/" is rejected.
        var branchName = refNameBytes[BranchPrefix.Length..];
        if (branchName.IsEmpty)
            return false;

        value = new GitRemoteBranch(target, Encoding.UTF8.GetString(branchName));
        return true;
    }

    /// <inheritdoc/>
    public override string ToString() => $"{this.Name} => {this.Target:s}";
}
