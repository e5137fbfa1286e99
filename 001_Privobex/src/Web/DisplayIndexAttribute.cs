/*
 * Attaches an integer display index to a class or property; subclasses inherit it, and each target
 * carries at most one.
 */
using System;
using Privobex.Extensibility;

namespace Privobex.Web
{
    [AttributeUsage(validOn: AttributeTargets.Class | AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public sealed class DisplayIndexAttribute : Attribute
    {
        public DisplayIndexAttribute(int displayIndex)
        {
            this.DisplayIndex = displayIndex;
        }

        public int DisplayIndex { get; }
    }
}
