namespace Privobex.Web.Controls;

/// <summary>
/// A piece of a page that writes its own HTML.
/// </summary>
public interface ISimpleControl
{
    void Render(SlimHtmlTextWriter writer);
}

/// <summary>
/// A control that reads its value back from a posted form.
/// </summary>
public interface ISimplePostControl : ISimpleControl
{
    void ReadPostedValue(System.Collections.Specialized.NameValueCollection form);
}

/// <summary>
/// A control that processes a posted form once every control in it has read its value.
/// </summary>
public interface ISimplePostProcessor
{
    void ProcessPost(System.Collections.Specialized.NameValueCollection form);
}

/// <summary>
/// A control that may need an ID the page's script can find it by; true requires one, null leaves
/// it to the control.
/// </summary>
public interface IMandatoryClientIdPolicyContainer
{
    bool? IsIdRequired => null;
}

/// <summary>
/// A control that checks the value posted to it.
/// </summary>
public interface IValidatingControl
{
    /// <summary>
    /// Gets why the posted value is not valid, or null when it is.
    /// </summary>
    string? ValidationError { get; }
}
