/*
 * Holds a variable name with its value type, parses it from sigil text and writes it back,
 * choosing the braced form when the name holds other characters. Equality, hashing and ordering
 * all treat the name without regard to case and keep the type apart.
 */
namespace Privobex.ExecutionEngine;

/// <summary>
/// Name of a script variable with its sigil: $name (scalar), @name (vector) or %name (map).
/// Names compare without regard to case; the sigil is part of the identity.
/// </summary>
public sealed class RuntimeVariableName : IEquatable<RuntimeVariableName>, IComparable<RuntimeVariableName>
{
    public RuntimeVariableName(string name, RuntimeValueType type)
    {
        ArgumentException.ThrowIfNullOrEmpty(name);
        this.Name = name;
        this.Type = type;
    }

    public string Name { get; }
    public RuntimeValueType Type { get; }

    /// <summary>
    /// Parses $x, @x, %x and the braced forms ${any text}, @{...}, %{...}.
    /// </summary>
    /// <exception cref="FormatException">The text is not a variable name.</exception>
    public static RuntimeVariableName Parse(string text)
    {
        ArgumentNullException.ThrowIfNull(text);
        return TryParse(text) ?? throw new FormatException($"Invalid variable name: {text}");
    }
    public static RuntimeVariableName? TryParse(string? text)
    {
        // At least a sigil and one character are needed, so $ alone is not a name.
        if (text == null || text.Length < 2)
            return null;

        RuntimeValueType type;
        switch (text[0])
        {
            case '$': type = RuntimeValueType.Scalar; break;
            case '@': type = RuntimeValueType.Vector; break;
            case '%': type = RuntimeValueType.Map; break;
            default: return null;
        }

        var name = text[1..];
        if (name.StartsWith('{'))
            return name.Length > 2 && name.EndsWith('}') && name.IndexOf('}') == name.Length - 1 ? new RuntimeVariableName(name[1..^1], type) : null;

        // An unbraced name takes only letters, digits and underscores, so $a-b is rejected.
        return name.All(IsLegalBasicVariableCharacter) ? new RuntimeVariableName(name, type) : null;
    }

    public static bool IsLegalBasicVariableCharacter(char c) => char.IsLetterOrDigit(c) || c == '_';
    public static char GetSigil(RuntimeValueType type) => type switch
    {
        RuntimeValueType.Vector => '@',
        RuntimeValueType.Map => '%',
        _ => '$'
    };

    public bool Equals(RuntimeVariableName? other) => other is not null && this.Type == other.Type && string.Equals(this.Name, other.Name, StringComparison.OrdinalIgnoreCase);
    public override bool Equals(object? obj) => this.Equals(obj as RuntimeVariableName);
    public override int GetHashCode() => HashCode.Combine(this.Type, StringComparer.OrdinalIgnoreCase.GetHashCode(this.Name));
    public int CompareTo(RuntimeVariableName? other)
    {
        if (other is null)
            return 1;
        var result = StringComparer.OrdinalIgnoreCase.Compare(this.Name, other.Name);
        // Names are compared first, ignoring case, and type breaks ties in enum order, so $x sorts
        // before @x and %x.
        return result != 0 ? result : this.Type.CompareTo(other.Type);
    }

    public override string ToString()
    {
        var sigil = GetSigil(this.Type);
        // The braced form is chosen exactly when parsing needs it, so a name a b round-trips as
        // ${a b}.
        return this.Name.All(IsLegalBasicVariableCharacter) ? sigil + this.Name : sigil + "{" + this.Name + "}";
    }
}
