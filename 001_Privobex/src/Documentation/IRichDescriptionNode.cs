namespace Privobex.Documentation;

/// <summary>
/// A piece of description that can be written as plain text or as HTML.
/// </summary>
public interface IRichDescriptionNode
{
    void WritePlainText(TextWriter writer);
    void WriteHtml(TextWriter writer);
}
