/*
 * Attaches an HTML description to a named category on a class, with an optional info box type; a
 * class may carry several of these, and derived classes do not inherit them.
 */
using Privobex.Web.Controls;

namespace Privobex.Extensibility;

[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
public sealed class CategoryDescriptionAttribute : Attribute
{
    public CategoryDescriptionAttribute(string categoryName, string htmlDescription)
    {
        this.CategoryName = categoryName;
        this.HtmlDescription = htmlDescription;
    }

    public string CategoryName { get; }

    public string HtmlDescription { get; }

    /// <summary>
    /// When not set, this keeps the default value of the InfoBoxType enum.
    /// </summary>
    public InfoBoxType InfoBoxType { get; set; }
}
