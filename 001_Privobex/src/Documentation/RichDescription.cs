/*
 * Holds an ordered list of content of any type and renders it as plain text or HTML. On each write
 * the list is flattened into description nodes. ToString and ToHtml collect the respective output
 * into a string.
 */
namespace Privobex.Documentation;

/// <summary>
/// Represents a string that has highlighted keywords.
/// </summary>
public sealed class RichDescription
{
    private readonly List<object?> content = [];

    public RichDescription()
    {
    }
    public RichDescription(object? content)
    {
        if (content != null)
            this.content.Add(content);
    }
    /// <summary>
    /// Null entries inside the array are kept in the list but produce no output, because Unwrap
    /// yields nothing for them.
    /// </summary>
    public RichDescription(params object?[] content)
    {
        this.content.AddRange(content ?? []);
    }

    public void AppendContent(object? content)
    {
        if (content != null)
            this.content.Add(content);
    }
    public void AppendContent(params object?[] content)
    {
        this.content.AddRange(content ?? []);
    }

    public void WritePlainText(TextWriter writer)
    {
        ArgumentNullException.ThrowIfNull(writer, nameof(writer));

        foreach (var node in Unwrap(this.content))
            node.WritePlainText(writer);
    }
    public void WriteHtml(TextWriter writer)
    {
        ArgumentNullException.ThrowIfNull(writer, nameof(writer));

        foreach (var node in Unwrap(this.content))
            node.WriteHtml(writer);
    }

    public override string ToString()
    {
        var chars = new StringWriter();
        this.WritePlainText(chars);
        return chars.ToString();
    }
    public string ToHtml()
    {
        var chars = new StringWriter();
        this.WriteHtml(chars);
        return chars.ToString();
    }
    /// <summary>
    /// The order of checks matters. Nodes pass through, and strings become StandardText before the
    /// IEnumerable test so they are not split into characters. Other sequences, including the
    /// content list itself, are flattened recursively. For example, "Run ", a Hilite and an array
    /// of 1 and 2 yield StandardText "Run ", the Hilite, then StandardText "1" and "2".
    /// </summary>
    private static IEnumerable<IRichDescriptionNode> Unwrap(object? content)
    {
        if (content == null)
        {
            yield break;
        }
        else if (content is IRichDescriptionNode node)
        {
            yield return node;
        }
        else if (content is string s)
        {
            yield return new StandardText(s);
        }
        else if (content is System.Collections.IEnumerable children)
        {
            foreach (var child in children)
            {
                foreach (var node2 in Unwrap(child))
                    yield return node2;
            }
        }
        else
        {
            yield return new StandardText(content.ToString() ?? string.Empty);
        }
    }
}
