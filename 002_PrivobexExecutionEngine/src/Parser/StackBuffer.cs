/*
 * Gathers characters into a span the caller supplies, such as stackalloc memory, and switches to a
 * heap StringBuilder the first time the span is full. From then on the span is not touched again,
 * and Length, the indexer, Equals and ToString all read the builder. The tokenizer rules gather
 * short symbols and delimiters with it, and RewindableReader can push its contents back.
 */
using System.Text;

namespace Privobex.ExecutionEngine.Parser;

internal ref struct StackBuffer
{
    private readonly Span<char> buffer;
    private int bufferLength;
    private StringBuilder? bigBuffer;
    
    public StackBuffer(Span<char> smallBuffer)
    {
        this.buffer = smallBuffer;
        this.bufferLength = 0;
        this.bigBuffer = null;
    }

    public readonly char this[int index] => this.bigBuffer?[index] ?? this.buffer[index];
    public readonly int Length => this.bigBuffer?.Length ?? this.bufferLength;
    public readonly bool IsEmpty => this.Length == 0;

    public void Append(char c)
    {
        if (this.bigBuffer != null)
        {
            this.bigBuffer.Append(c); 
        }
        else if (this.bufferLength < this.buffer.Length)
        {
            this.buffer[this.bufferLength++] = c;
        }
        else
        {
            // Example: with a 4-character span, the fifth Append copies all four characters into
            // the new builder and then adds the fifth.
            this.bigBuffer = new StringBuilder();
            this.bigBuffer.Append(this.buffer);
            this.bigBuffer.Append(c);
        }
    }
    public readonly bool Equals(ReadOnlySpan<char> other, StringComparison comparison)
    {
        if (this.bigBuffer != null)
        {
            if (this.bigBuffer.Length != other.Length)
                return false;

            var remaining = other;

            foreach (var span in this.bigBuffer.GetChunks())
            {
                // The length test above keeps these slices inside other; each chunk is compared
                // with the same-length piece of what remains.
                if (!span.Span.Equals(remaining[..span.Length], comparison))
                    return false;

                remaining = remaining[span.Length..];
            }

            return true;
        }
        else
        {
            return this.bufferLength == other.Length && other.Equals(this.buffer[..other.Length], comparison);
        }
    }
    /// <summary>
    /// Drops the heap buffer, if one was needed; the span belongs to the caller.
    /// </summary>
    public void Dispose() => this.bigBuffer = null;
    public readonly override string ToString() => this.bigBuffer?.ToString() ?? this.buffer[..this.bufferLength].ToString();
}
