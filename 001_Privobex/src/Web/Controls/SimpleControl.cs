using System.Collections.Specialized;
using Privobex.Web.ClientResources;

namespace Privobex.Web.Controls;

/// <summary>
/// Base of the controls: an optional ID, visibility, and child controls.
/// </summary>
public abstract class SimpleControl : ISimpleControl
{
    private static int lastId;
    private string? id;

    /// <summary>
    /// Gets or sets the ID; a control that is asked for it before one is set gets a unique one.
    /// </summary>
    public string ID
    {
        get => this.id ??= "ctl" + Interlocked.Increment(ref lastId);
        set => this.id = value;
    }
    public bool Visible { get; set; } = true;
    public SimpleControlCollection Controls { get; } = [];

    public void Render(SlimHtmlTextWriter writer)
    {
        ArgumentNullException.ThrowIfNull(writer);
        if (this.Visible)
            this.WriteHtml(writer);
    }

    protected abstract void WriteHtml(SlimHtmlTextWriter writer);
    protected void WriteChildren(SlimHtmlTextWriter writer)
    {
        foreach (var control in this.Controls)
            control.Render(writer);
    }
    /// <summary>
    /// Gets the scripts and styles the control needs on its page.
    /// </summary>
    protected virtual IEnumerable<ClientResource> GetClientResources() => [];

    /// <summary>
    /// Has every control of a posted page read its value, then lets each post processor run,
    /// innermost first.
    /// </summary>
    public static void ProcessPost(ISimpleControl root, NameValueCollection form)
    {
        ArgumentNullException.ThrowIfNull(root);
        ArgumentNullException.ThrowIfNull(form);

        foreach (var control in Descendants(root))
        {
            if (control is ISimplePostControl post)
                post.ReadPostedValue(form);
        }

        foreach (var control in Descendants(root).Reverse())
        {
            if (control is ISimplePostProcessor processor)
                processor.ProcessPost(form);
        }
    }

    /// <summary>
    /// Gets the validation errors of a control and the controls in it.
    /// </summary>
    public static IEnumerable<string> GetValidationErrors(ISimpleControl root)
    {
        ArgumentNullException.ThrowIfNull(root);
        return from c in Descendants(root).OfType<IValidatingControl>()
               where c.ValidationError != null
               select c.ValidationError!;
    }

    private static IEnumerable<ISimpleControl> Descendants(ISimpleControl control)
    {
        yield return control;
        if (control is SimpleControl parent)
        {
            foreach (var child in parent.Controls)
            {
                foreach (var descendant in Descendants(child))
                    yield return descendant;
            }
        }
    }
}

/// <summary>
/// The child controls of a control.
/// </summary>
public sealed class SimpleControlCollection : List<ISimpleControl>
{
    public void Add(IEnumerable<ISimpleControl> controls) => this.AddRange(controls);
}
