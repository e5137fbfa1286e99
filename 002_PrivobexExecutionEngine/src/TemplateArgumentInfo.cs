/*
 * Describes one template argument by its name, with either an optional default value or an out
 * flag, and renders it as text in one of three forms.
 */
namespace Privobex.ExecutionEngine;

public sealed class TemplateArgumentInfo
{
    public TemplateArgumentInfo(RuntimeVariableName name, string defaultValue = null)
    {
        this.Name = name ?? throw new ArgumentNullException(nameof(name));
        this.DefaultValue = defaultValue;
    }

    /// <summary>
    /// An argument built through this constructor never has a default value. ToString therefore
    /// shows either "out name" or the bare name.
    /// </summary>
    public TemplateArgumentInfo(RuntimeVariableName name, bool isOut)
    {
        this.Name = name ?? throw new ArgumentNullException(nameof(name));
        this.IsOut = isOut;
    }
    public RuntimeVariableName Name { get; }
    public string DefaultValue { get; }
    public bool IsOut { get; }

    public override string ToString()
    {
        if (this.IsOut)
            return "out " + this.Name;
        else if (this.DefaultValue == null)
            return this.Name.ToString();
        else
            return $"{this.Name} = {this.DefaultValue}";
    }
}
