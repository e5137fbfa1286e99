/*
 * Wraps a raw configuration string and reads it either as one string or as a list of strings. An
 * @(...) array literal is split into its items when it parses as exactly one array value.
 */
using Privobex.ExecutionEngine.Variables;

namespace Privobex.Extensibility;

public readonly struct ComponentConfigurationValue(string rawValue)
{
    private readonly string rawValue = rawValue;

    public static implicit operator string(ComponentConfigurationValue value) => value.ToString();

    public static implicit operator string[](ComponentConfigurationValue value) => value.AsEnumerable().ToArray();

    public IEnumerable<string?> AsEnumerable()
    {
        // Null or empty text gives an empty list, so the string[] conversion yields an empty array
        // while the string conversion yields "".
        if (string.IsNullOrEmpty(this.rawValue))
            return [];

        // Only text starting with @( is tried as an array. A parse failure or any other parsed
        // shape falls through, and the raw text becomes a one-item list, so "abc" yields ["abc"].
        if (this.rawValue.StartsWith("@("))
        {
            try
            {
                var s = ProcessedString.Parse(this.rawValue);
                if (s.Values.Length == 1 && s.Values[0] is ArrayTextValue array)
                    return from i in array.Items select i.ToString()!;
            }
            catch
            {
            }
        }

        return [this.rawValue];
    }

    public override string ToString()
    {
        return this.rawValue ?? string.Empty;
    }
}
