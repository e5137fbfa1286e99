/*
 * An attribute for a single class, not inherited, that records the control type given to its
 * constructor and exposes it unchanged.
 */
using System;

namespace Privobex.Web
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    [Obsolete]
    public sealed class CustomSetterAttribute : Attribute
    {
        public CustomSetterAttribute(Type controlType)
        {
            this.ControlType = controlType;
        }
        public Type ControlType { get; }
    }
}
