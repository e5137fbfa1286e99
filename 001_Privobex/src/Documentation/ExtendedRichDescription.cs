/*
 * Pairs a required short description with an optional long one. A null short description becomes
 * an empty one, so only LongDescription can be null.
 */
namespace Privobex.Documentation;

public sealed class ExtendedRichDescription
{
    public ExtendedRichDescription(RichDescription shortDescription)
    {
        this.ShortDescription = shortDescription ?? new RichDescription();
    }

    public ExtendedRichDescription(RichDescription shortDescription, RichDescription longDescription)
    {
        this.ShortDescription = shortDescription ?? new RichDescription();
        this.LongDescription = longDescription;
    }

    public RichDescription ShortDescription { get; }
    public RichDescription LongDescription { get; }

    public override string ToString()
    {
        var chars = new StringWriter();
        this.ShortDescription.WritePlainText(chars);
        // The plain-text form puts the long description on a new line after the short one and
        // omits it when it is null.
        if (this.LongDescription != null)
        {
            chars.WriteLine();
            this.LongDescription.WritePlainText(chars);
        }
        return chars.ToString();
    }
}
