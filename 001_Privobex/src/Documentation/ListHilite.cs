/*
 * Renders a sequence of values as one comma-separated list. Values that are description nodes draw
 * themselves, and everything else is turned into text with ToString.
 */
using System.Net;

namespace Privobex.Documentation;

public sealed class ListHilite : IRichDescriptionNode
{
    private readonly IEnumerable<object?> values;

    public ListHilite(IEnumerable<object?>? values)
    {
        // A null sequence is stored as empty, so both writers print nothing.
        this.values = values ?? [];
    }
    /// <summary>
    /// The cast selects the IEnumerable constructor instead of this one, so the array is stored as
    /// the sequence.
    /// </summary>
    public ListHilite(params object?[] values)
        : this((IEnumerable<object?>)values)
    {
    }

    public void WriteHtml(TextWriter writer)
    {
        ArgumentNullException.ThrowIfNull(writer, nameof(writer));

        bool first = true;

        // The stored sequence is enumerated afresh on each write. The separator goes before every
        // item except the first, so a null item still takes a slot and yields an empty entry
        // between commas.
        foreach (var value in this.values)
        {
            if (!first)
            {
                writer.Write(", ");
            }
            else
            {
                first = false;
            }

            // Only non-node values are HTML-encoded here; nodes handle their own encoding in
            // WriteHtml.
            if (value is IRichDescriptionNode desc)
                desc.WriteHtml(writer);
            else
                WebUtility.HtmlEncode(value?.ToString() ?? string.Empty, writer);
        }
    }

    public void WritePlainText(TextWriter writer)
    {
        ArgumentNullException.ThrowIfNull(writer, nameof(writer));

        bool first = true;

        foreach (var value in this.values)
        {
            if (!first)
            {
                writer.Write(", ");
            }
            else
            {
                first = false;
            }

            if (value is IRichDescriptionNode desc)
                desc.WritePlainText(writer);
            else
                writer.Write(value?.ToString() ?? string.Empty);
        }
    }
}
