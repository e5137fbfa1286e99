/*
 * A mutable holder describing one argument of a script call: its name and text values, flags for
 * output, required and switch-like handling, its type, a validation expression and suggested
 * values.
 */
using System;

namespace Privobex.Web.Editors.Operations
{
    public sealed class CallScriptArgument
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string DefaultValue { get; set; }
        public string Value { get; set; }
        public bool IsBooleanOrSwitch { get; set; }
        public bool IsOutput { get; set; }
        public bool Required { get; set; }
        public bool Category { get; set; }
        public Type Type { get; set; }
        public string ValidationExpression { get; set; }
        public string[] SuggestableValues { get; set; }
    }
}
