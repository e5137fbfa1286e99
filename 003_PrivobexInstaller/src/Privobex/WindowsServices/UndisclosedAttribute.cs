using System;

namespace Privobex.WindowsServices
{
    /// <summary>
    /// Marker attribute with no members; any meaning comes only from code that looks for it.
    /// </summary>
    internal sealed class UndisclosedAttribute : Attribute
    {
    }
}
