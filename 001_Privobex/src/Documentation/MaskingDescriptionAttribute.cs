/*
 * Description is overridden to return the same fixed HTML text, pointing to help on masking
 * syntax, for every use of this attribute.
 */
using System.ComponentModel;

namespace Privobex.Documentation;

public sealed class MaskingDescriptionAttribute : DescriptionAttribute
{
    public MaskingDescriptionAttribute()
    {
    }

    public override string Description => "See <a href=\"https://support.example/kb/1119\" target=\"_blank\">KB#1119</a> to learn more about masking syntax.";
}
