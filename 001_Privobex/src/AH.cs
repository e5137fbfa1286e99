using System.Globalization;
using System.Runtime.InteropServices;
using System.Security;

namespace Privobex;

/// <summary>
/// Small helpers used throughout the SDK and the installer.
/// </summary>
public static class AH
{
    /// <summary>
    /// Returns the text of the first value that is neither null nor empty, or null.
    /// </summary>
    public static string? CoalesceString(params object?[] values)
    {
        foreach (var value in values)
        {
            var text = value?.ToString();
            if (!string.IsNullOrEmpty(text))
                return text;
        }

        return null;
    }
    /// <summary>
    /// Returns null when the value equals the specified one, otherwise the value.
    /// </summary>
    public static T? NullIf<T>(T? value, T compareTo) where T : class => EqualityComparer<T>.Default.Equals(value, compareTo) ? null : value;
    public static int? ParseInt(string? s) => int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : null;
    /// <summary>
    /// Returns a read-only secure string holding the text, or null for null text.
    /// </summary>
    public static SecureString? CreateSecureString(string? s)
    {
        if (s == null)
            return null;

        var secure = new SecureString();
        foreach (var c in s)
            secure.AppendChar(c);
        secure.MakeReadOnly();
        return secure;
    }
    /// <summary>
    /// Returns the text of a secure string, or null for null.
    /// </summary>
    public static string? Unprotect(SecureString? s)
    {
        if (s == null)
            return null;

        var ptr = Marshal.SecureStringToGlobalAllocUnicode(s);
        try
        {
            return Marshal.PtrToStringUni(ptr);
        }
        finally
        {
            Marshal.ZeroFreeGlobalAllocUnicode(ptr);
        }
    }
}
