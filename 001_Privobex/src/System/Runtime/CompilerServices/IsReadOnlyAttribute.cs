namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Indicates that a type or member is read only.
    /// </summary>
#pragma warning disable CS0436
    [global::System.AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, AllowMultiple = false, Inherited = false)]
    internal sealed class IsReadOnlyAttribute : global::System.Attribute
    {
    }
#pragma warning restore CS0436
}
