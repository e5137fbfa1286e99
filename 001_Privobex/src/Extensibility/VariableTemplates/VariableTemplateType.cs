/*
 * Base for variable template kinds, with four built-in shared instances of a private subclass.
 * Subclasses supply a description and may override how an input is created and how a value is
 * rendered. By default these are a basic input and the value's string shown as a literal.
 */
using Privobex.Documentation;
using Privobex.ExecutionEngine;
using Privobex.Web.Controls;
using Privobex.Web.Editors;

namespace Privobex.Extensibility.VariableTemplates;

public abstract class VariableTemplateType
{
    public static readonly VariableTemplateType Checkbox = new BasicType();
    public static readonly VariableTemplateType Text = new BasicType();
    public static readonly VariableTemplateType List = new BasicType();
    public static readonly VariableTemplateType Constant = new BasicType();

    /// <summary>
    /// True only for the four built-in instances, since BasicType is private and the class creates
    /// no others.
    /// </summary>
    public bool IsBasicType => this is BasicType;

    public abstract RichDescription GetDescription();

    public virtual VariableTemplateInput CreateInput(IVariableTemplate variableTemplate, VariableTemplateContext context) => new VariableTemplateInput.BasicInput(variableTemplate, context);
    public virtual ISimpleControl CreateRenderer(RuntimeValue value, VariableTemplateContext context) => new LiteralHtml(value.AsString()!, true);

    private sealed class BasicType : VariableTemplateType
    {
        public override RichDescription GetDescription()
        {
            if (ReferenceEquals(this, Checkbox))
                return new("Checkbox");
            if (ReferenceEquals(this, Text))
                return new("Text");
            if (ReferenceEquals(this, List))
                return new("List");
            if (ReferenceEquals(this, Constant))
                return new("Constant");

            return new("Uninclused");
        }
    }
}
