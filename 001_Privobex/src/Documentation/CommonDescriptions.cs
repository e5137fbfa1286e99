namespace Privobex.Documentation;

/// <summary>
/// Common description properties that are useful to reference via nameof(),
/// especially RawDescriptions which are difficult to reference otherwise.
/// </summary>
public static class CommonDescriptions
{
    /// <summary>Shared masking syntax help description</summary>
    public const string MaskingHelp = "See <a href=\"http://vendor.example/support/kb/1119\" target=\"_blank\">KB#1119</a> to learn more about masking syntax.";
}
