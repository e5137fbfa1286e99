namespace Privobex.Extensibility.VariableFunctions
{
    /// <summary>
    /// Indicates the zero-based index of a parameter, indicating the order in which it is specified. This attribute
    /// cannot be inherited.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class VariableFunctionParameterAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VariableFunctionParameterAttribute"/> class.
        /// </summary>
        /// <param name="index">zero-based index of the parameter, indicating the order in which it is
        /// specified.</param>
        public VariableFunctionParameterAttribute(int index)
        {
            // Indexes need not be contiguous; the mapper sorts by them and assigns arguments by
            // position in that order.
            this.Index = index;
        }

        /// <summary>
        /// Gets the zero-based index of the parameter, indicating the order in which it is specified.
        /// </summary>
        public int Index { get; }

        /// <summary>
        /// Gets or sets a value indicating if the paramater is optional.
        /// </summary>
        public bool Optional { get; set; }
    }
}
