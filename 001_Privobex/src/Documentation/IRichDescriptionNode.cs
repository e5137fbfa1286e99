namespace Privobex.Documentation
{
    /// <summary>
    /// Rich description node within RichDescriptions.
    /// </summary>
    public interface IRichDescriptionNode
    {
        /// <summary>
        /// Renders the node in plain text format.
        /// </summary>
        /// <param name="writer">Writer to output content to.</param>
        void WritePlainText(TextWriter writer);

        /// <summary>
        /// Renders the node as HTML.
        /// </summary>
        /// <param name="writer">Writer to output content to.</param>
        void WriteHtml(TextWriter writer);
    }
}
