/*
 * Marker attribute for properties with no data; only its presence matters.
 */
using System;

namespace Privobex.Web
{
    [AttributeUsage(validOn: AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public sealed class TriggerPostBackOnChangeAttribute : Attribute
    {
    }
}
