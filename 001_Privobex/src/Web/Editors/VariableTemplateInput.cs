/*
 * Builds one labeled form field for a variable template and reports the user's choice as a string.
 * BasicInput picks the control from the template's type: literal text for constants, a checkbox, a
 * single or multiple select whose options are fixed or fetched on demand, or otherwise a password
 * or text box. Each branch stores a closure over its control in valueFactory, so Value reflects
 * the control's state when it is read, not when the field was built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.Extensibility.VariableTemplates;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Editors
{
    public abstract class VariableTemplateInput : SimplePageControl
    {
        public abstract string Value { get; }

        internal sealed class BasicInput : VariableTemplateInput
        {
            /// <summary>
            /// Every constructor branch assigns this, and Value simply invokes it.
            /// </summary>
            private readonly Func<string> valueFactory;

            public BasicInput(IVariableTemplate variableTemplate, VariableTemplateContext context)
            {
                ISimpleControl input;
                LiteralHtml description = null;
                if (variableTemplate.Type == VariableTemplateType.Constant)
                {
                    // Constants are displayed rather than edited, so the value is always the
                    // initial value.
                    this.valueFactory = () => variableTemplate.InitialValue;
                    input = new LiteralHtml(variableTemplate.InitialValue, true);
                }
                else if (variableTemplate.Type == VariableTemplateType.Checkbox)
                {
                    // The comparison is exact and case-sensitive, so only "true" starts the box
                    // checked, while "True" or "1" leave it unchecked.
                    var chk = new AhCheckboxInput(variableTemplate.Description)
                    {
                        Checked = variableTemplate.InitialValue == Boolean.TrueString.ToLowerInvariant()
                    };
                    // Without ValueWhenChecked the result is "true" or "false". With it, checking
                    // yields that text and unchecking yields an empty string, e.g.
                    // ValueWhenChecked "yes" gives "yes" or "".
                    if (String.IsNullOrEmpty(variableTemplate.ValueWhenChecked))
                    {
                        this.valueFactory = () => chk.Checked ? Boolean.TrueString.ToLowerInvariant() : Boolean.FalseString.ToLowerInvariant();
                    }
                    else
                    {
                        this.valueFactory = () => chk.Checked ? variableTemplate.ValueWhenChecked : string.Empty;
                    }

                    input = chk;
                }
                else if (variableTemplate.Type == VariableTemplateType.List || variableTemplate.Type is DynamicListVariableType)
                {
                    string selectedValue = null;
                    string[] selectedValues = null;
                    // A multiple-select initial value is parsed as an array expression. A parse
                    // exception is swallowed and a non-array result is ignored, so in both cases
                    // the raw initial value becomes the single selected value below.
                    if (variableTemplate.ListMultiple && !String.IsNullOrEmpty(variableTemplate.InitialValue))
                    {
                        try
                        {
                            if (Privobex.ExecutionEngine.Variables.ProcessedString.Parse(variableTemplate.InitialValue)?.Value is Privobex.ExecutionEngine.Variables.ArrayTextValue array)
                            {
                                selectedValues = array.Items.Select(i => i.ToString()).ToArray();
                            }
                        }
                        catch
                        {
                        }
                    }

                    if (selectedValues == null)
                    {
                        selectedValue = variableTemplate.InitialValue;
                    }

                    var sel = new Select2()
                    {
                        AllowMultiple = variableTemplate.ListMultiple,
                        AllowOptionCreation = !variableTemplate.ListRestrict,
                        SelectedValue = selectedValue,
                        SelectedValues = selectedValues
                    };

                    // Fixed lists use each entry as both label and value. Dynamic types fetch
                    // options through GetOptionsAsync using the context captured from the
                    // constructor, ignoring the callback's own arguments.
                    if (variableTemplate.Type == VariableTemplateType.List)
                    {
                        sel.Controls.AddRange(variableTemplate.ListValues.Select(v => new Option(v, v)));
                    }
                    else if (variableTemplate.Type is DynamicListVariableType dynamicType)
                    {
                        sel.GetOptionsAsync = (val, ctx) => dynamicType.EnumerateListValuesAsync(context).Select(v => new Option(v, v));
                    }

                    input = sel;
                    description = variableTemplate.Description;
                    // Single select returns the selected value unchanged. Multiple select wraps
                    // each choice as a literal and returns the array's string form, with no
                    // selection treated as an empty array rather than null.
                    this.valueFactory = () =>
                    {
                        if (!variableTemplate.ListMultiple)
                        {
                            return sel.SelectedValue;
                        }
                        else
                        {
                            return new Privobex.ExecutionEngine.Variables.ArrayTextValue(
                                (sel.SelectedValues ?? Array.Empty<string>()).Select(v => new Privobex.ExecutionEngine.Variables.LiteralTextValue(v))
                            ).ToString();
                        }
                    };
                }
                else
                {
                    // Both text inputs carry over Required and the initial value. Sensitive
                    // templates read back through PasswordValue instead of Value.
                    if (variableTemplate.Sensitive)
                    {
                        var txt = new AhPasswordInput() { Required = variableTemplate.Required, PasswordValue = variableTemplate.InitialValue};
                        this.valueFactory = () => txt.PasswordValue;
                        input = txt;
                    }
                    else
                    {
                        var txt = new AhTextInput() { Required = variableTemplate.Required, Value = variableTemplate.InitialValue};
                        this.valueFactory = () => txt.Value;
                        input = txt;
                    }

                    description = variableTemplate.Description;
                }
                
                // The label is the name between "$" and ":", e.g. Port gives "$Port:". Constants
                // and checkboxes get no help text because description stays null.
                this.Controls.Add(
                    new SlimFormField("$" + variableTemplate.Name + ":", input)
                    {
                        HelpText = description
                    }
                );
            }

            public override string Value => this.valueFactory();
        }
    }
}
