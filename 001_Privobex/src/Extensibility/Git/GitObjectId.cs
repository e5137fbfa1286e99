using System.Buffers.Binary;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Privobex.Extensibility.Git;

/// <summary>
/// A Git object ID, which is the unique name for a Git tree, blob, tag, or commit.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 20)]
public readonly partial struct GitObjectId : IEquatable<GitObjectId>, ISpanFormattable
{
    /// <summary>
    /// With explicit layout, f1, f2 and f3 cover bytes 0–7, 8–15 and 16–19. The struct is therefore
    /// exactly the 20 id bytes with no padding, which lets the little-endian paths copy it as one
    /// block.
    /// </summary>
    [FieldOffset(0)]
    private readonly long f1;

    [FieldOffset(8)]
    private readonly long f2;

    [FieldOffset(16)]
    private readonly int f3;

    /// <summary>
    /// Initializes a new instance of the <see cref="GitObjectId"/> structure using the specified bytes.
    /// </summary>
    /// <param name="buffer">The bytes that comprise the object ID.</param>
    /// <exception cref="ArgumentException"><paramref name="buffer"/> has a length other than 20.</exception>
    public GitObjectId(ReadOnlySpan<byte> buffer)
    {
        if (buffer.Length != 20)
            throw new ArgumentException("Buffer must be exactly 20 bytes long.");

        // On little-endian hosts the fields' memory already matches the buffer order, so a raw
        // copy is enough. On big-endian hosts each field is read as little-endian, so the field
        // values, and with them equality and hashing, come out the same on both.
        if (BitConverter.IsLittleEndian)
        {
            this = MemoryMarshal.Read<GitObjectId>(buffer);
        }
        else
        {
            this.f1 = BinaryPrimitives.ReadInt64LittleEndian(buffer);
            this.f2 = BinaryPrimitives.ReadInt64LittleEndian(buffer[8..]);
            this.f3 = BinaryPrimitives.ReadInt32LittleEndian(buffer[16..]);
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="GitObjectId"/> structure using the hexadecimal string.
    /// </summary>
    /// <param name="hash">The hash to parse.</param>
    /// <exception cref="ArgumentNullException"><paramref name="hash"/> is <see langword="null"/>.</exception>
    /// <exception cref="FormatException"><paramref name="hash"/> is not in a valid obejct ID format.</exception>
    public GitObjectId(string hash)
    {
        ArgumentNullException.ThrowIfNull(hash);

        // Length is checked here as well as in TryParse so that a wrong length gets its own
        // message. Any failure after this point is a non-hex character.
        if (hash.Length != 40)
            throw new FormatException("String must be exactly 40 hex characters.");

        // The string is known to be non-null, so this reaches the span overload and writes
        // straight into this instance.
        if (!TryParse(hash, out this))
            throw new FormatException("Invalid character in hash.");
    }

    /// <summary>
    /// Attempts to parse a Git object ID from the specified hexadecimal span.
    /// </summary>
    /// <param name="s">A span that contains Git object ID characters as a sequence of UTF-16 code units to parse.</param>
    /// <param name="value">If the parsing succeeds, an instance of <see cref="GitObjectId"/>.</param>
    /// <returns><see langword="true"/> if the instance was parsed successfully, otherwise <see langword="false"/>.</returns>
    public static bool TryParse(ReadOnlySpan<char> s, out GitObjectId value)
    {
        // Only full 40-character hashes are accepted, so abbreviated hashes return false.
        if (s.Length != 40)
        {
            value = default;
            return false;
        }

        Span<byte> buffer = stackalloc byte[20];

        for (int i = 0; i < s.Length; i += 2)
        {
            // Upper-case and lower-case hex digits are both accepted.
            if (!TryParseNibble(s[i], out var high) || !TryParseNibble(s[i + 1], out var low))
            {
                value = default;
                return false;
            }

            // The first character of each pair is the high nibble, so "a3" gives (10 << 4) | 3 =
            // 0xA3.
            buffer[i / 2] = (byte)((high << 4) | low);
        }

        // The buffer is exactly 20 bytes, so this constructor cannot throw here.
        value = new GitObjectId(buffer);
        return true;
    }

    /// <summary>
    /// Attempts to parse a Git object ID from the specified hexadecimal UTF-8 buffer.
    /// </summary>
    /// <param name="s">A ASCII span that contains Git object ID characters as a sequence of UTF-8 code units to parse.</param>
    /// <param name="value">If the parsing succeeds, an instance of <see cref="GitObjectId"/>.</param>
    /// <returns><see langword="true"/> if the instance was parsed successfully, otherwise <see langword="false"/>.</returns>
    public static bool TryParseAscii(ReadOnlySpan<byte> s, out GitObjectId value)
    {
        if (s.Length != 40)
        {
            value = default;
            return false;
        }

        Span<byte> buffer = stackalloc byte[20];

        for (int i = 0; i < s.Length; i += 2)
        {
            if (!TryParseNibble(s[i], out var high) || !TryParseNibble(s[i + 1], out var low))
            {
                value = default;
                return false;
            }

            buffer[i / 2] = (byte)((high << 4) | low);
        }

        value = new GitObjectId(buffer);
        return true;
    }

    /// <summary>
    /// Attempts to parse a Git object ID from the specified hexadecimal string.
    /// </summary>
    /// <param name="s">An object that contains Git object ID characters to parse.</param>
    /// <param name="value">If the parsing succeeds, an instance of <see cref="GitObjectId"/>.</param>
    /// <returns><see langword="true"/> if the instance was parsed successfully, otherwise <see langword="false"/>.</returns>
    public static bool TryParse([NotNullWhen(true)] string? s, out GitObjectId value)
    {
        // A null string is a failed parse rather than an exception. This is also why
        // Equals(string) and == with a null string return false.
        if (s is null)
        {
            value = default;
            return false;
        }

        return TryParse(s.AsSpan(), out value);
    }

    /// <summary>
    /// Indicates whether two Git object IDs are equal.
    /// </summary>
    /// <param name="left">The first Git object ID to compare.</param>
    /// <param name="right">The second Git object ID to compare.</param>
    /// <returns><see langword="true"/> if the Git object IDs are equal; <see langword="false"/> otherwise.</returns>
    public static bool operator ==(GitObjectId left, GitObjectId right) => left.Equals(right);

    /// <summary>
    /// Indicates whether two Git object IDs are not equal.
    /// </summary>
    /// <param name="left">The first Git object ID to compare.</param>
    /// <param name="right">The second Git object ID to compare.</param>
    /// <returns><see langword="true"/> if the Git object IDs are not equal; <see langword="false"/> otherwise.</returns>
    public static bool operator !=(GitObjectId left, GitObjectId right) => !(left == right);

    /// <summary>
    /// Indicates whether a Git object IDs is equal to a hexadecimal string.
    /// </summary>
    /// <param name="left">The Git object ID to compare.</param>
    /// <param name="right">The string to compare.</param>
    /// <returns><see langword="true"/> if the Git object ID is equal to the string; <see langword="false"/> otherwise.</returns>
    public static bool operator ==(GitObjectId left, string? right) => left.Equals(right);

    /// <summary>
    /// Indicates whether a Git object IDs is not equal to a hexadecimal string.
    /// </summary>
    /// <param name="left">The Git object ID to compare.</param>
    /// <param name="right">The string to compare.</param>
    /// <returns><see langword="true"/> if the Git object ID is not equal to the string; <see langword="false"/> otherwise.</returns>
    public static bool operator !=(GitObjectId left, string? right) => !left.Equals(right);

    /// <summary>
    /// Writes the object ID to the specified span.
    /// </summary>
    /// <param name="buffer">The buffer to write to.</param>
    /// <exception cref="ArgumentException"><paramref name="buffer"/> is not large enough.</exception>
    public void WriteTo(Span<byte> buffer)
    {
        // Only the first 20 bytes are written, and anything past them is left as it was.
        if (buffer.Length < 20)
            throw new ArgumentException("Buffer is not large enough.");

        if (BitConverter.IsLittleEndian)
        {
            // This writes the fields' memory as-is, the inverse of the raw read in the
            // constructor, so the bytes round-trip unchanged.
            MemoryMarshal.Write(buffer, in Unsafe.AsRef(in this));
        }
        else
        {
            BinaryPrimitives.WriteInt64LittleEndian(buffer, this.f1);
            BinaryPrimitives.WriteInt64LittleEndian(buffer[8..], this.f2);
            BinaryPrimitives.WriteInt32LittleEndian(buffer[16..], this.f3);
        }
    }

    /// <summary>
    /// Converts the object ID to an array of 20 bytes.
    /// </summary>
    /// <returns>An array of bytes.</returns>
    public byte[] ToArray()
    {
        byte[] buffer = new byte[20];
        WriteTo(buffer);
        return buffer;
    }

    /// <summary>
    /// Indicates whether the current object is equal to another object of the same type.
    /// </summary>
    /// <param name="hash">Another object to compare to.</param>
    /// <returns><see langword="true"/> if the current object is equal to the <paramref name="hash"/> parameter; <see langword="false"/> otherwise.</returns>
    public bool Equals([NotNullWhen(true)] string? hash)
    {
        // The comparison is by parsed value, so letter case in the string is ignored. Any null,
        // invalid or abbreviated string compares unequal.
        return TryParse(hash, out var id) && this.Equals(id);
    }

    /// <summary>
    /// Indicates whether the current object is equal to another object of the same type.
    /// </summary>
    /// <param name="hash">Another object to compare to.</param>
    /// <returns><see langword="true"/> if the current object is equal to the <paramref name="hash"/> parameter; <see langword="false"/> otherwise.</returns>
    public bool Equals(ReadOnlySpan<char> hash)
    {
        return TryParse(hash, out var id) && this.Equals(id);
    }

    /// <summary>
    /// Indicates whether the current object is equal to another object of the same type.
    /// </summary>
    /// <param name="other">An object to compare with this object.</param>
    /// <returns><see langword="true"/> if the current object is equal to the <paramref name="other"/> parameter; <see langword="false"/> otherwise.</returns>
    public bool Equals(GitObjectId other) => this.f1 == other.f1 && this.f2 == other.f2 && this.f3 == other.f3;

    /// <inheritdoc/>
    public override bool Equals([NotNullWhen(true)] object? obj) => obj is GitObjectId oid && Equals(oid);

    /// <inheritdoc/>
    public override int GetHashCode() => this.f1.GetHashCode();

    /// <inheritdoc/>
    public string ToString(string? format, IFormatProvider? formatProvider = null)
    {
        // 40 characters is the full hex length of 20 bytes. The result is cut to charsWritten.
        Span<char> span = stackalloc char[40];
        this.TryFormat(span, out int charsWritten, format, null);
        return span[..charsWritten].ToString();
    }

    /// <inheritdoc/>
    public override string ToString() => this.ToString(null, null);

    /// <summary>
    /// Writes the ID as lower-case hex: all 40 digits, or the first 7 with the "s" (short) format.
    /// </summary>
    public bool TryFormat(Span<char> destination, out int charsWritten, ReadOnlySpan<char> format, IFormatProvider? provider)
    {
        var length = format.Equals("s", StringComparison.OrdinalIgnoreCase) ? 7 : 40;
        if (destination.Length < length)
        {
            charsWritten = 0;
            return false;
        }

        Span<byte> bytes = stackalloc byte[20];
        this.WriteTo(bytes);
        for (int i = 0; i < length; i++)
            destination[i] = FormatHexDigit(i % 2 == 0 ? bytes[i / 2] >> 4 : bytes[i / 2] & 0xF);

        charsWritten = length;
        return true;
    }

    /// <summary>
    /// d must be in the range 0–15, and the output is lower case; for example, 11 gives 'b'.
    /// </summary>
    private static char FormatHexDigit(int d) => (char)(d < 10 ? '0' + d : 'a' + d - 10);

    private static bool TryParseNibble(char nibble, out int value)
    {
        switch (nibble)
        {
            case >= '0' and <= '9':
                value = nibble - '0';
                break;
            case >= 'a' and <= 'f':
                value = nibble - 'a' + 10;
                break;
            case >= 'A' and <= 'F':
                value = nibble - 'A' + 10;
                break;
            default:
                value = default;
                return false;
        }

        return true;
    }

    /// <summary>
    /// This is the byte variant for UTF-8 input. Any byte outside the ASCII hex ranges, including
    /// non-ASCII bytes, fails.
    /// </summary>
    private static bool TryParseNibble(byte nibble, out int value)
    {
        switch (nibble)
        {
            case >= (byte)'0' and <= (byte)'9':
                value = nibble - (byte)'0';
                break;
            case >= (byte)'a' and <= (byte)'f':
                value = nibble - (byte)'a' + 10;
                break;
            case >= (byte)'A' and <= (byte)'F':
                value = nibble - (byte)'A' + 10;
                break;
            default:
                value = default;
                return false;
        }

        return true;
    }
}
