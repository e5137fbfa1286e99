/*
 * Attaches a FieldEditMode to a property; it is inherited and allowed only once on each property.
 */
using System;

namespace Privobex.Web
{
    [AttributeUsage(validOn: AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public sealed class FieldEditModeAttribute : Attribute
    {
        public FieldEditModeAttribute(FieldEditMode fieldEditMode) => this.EditMode = fieldEditMode;

        public FieldEditMode EditMode { get; }
    }
}
