namespace Privobex.Extensibility
{
    /// <summary>
    /// Represents the unit of time a property of <see cref="TimeSpan"/> is measured in. This attribute cannot be
    /// inherited.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class TimeSpanUnitAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSpanUnitAttribute"/> class.
        /// </summary>
        /// <param name="unit">Value corresponding to the unit of time a property of <see cref="TimeSpan"/> is measured
        /// in.</param>
        public TimeSpanUnitAttribute(TimeSpanUnit unit)
        {
            this.Unit = unit;
        }
        /// <summary>
        /// Gets a value corresponding to the unit of time a property of <see cref="TimeSpan"/> is measured in.
        /// </summary>
        public TimeSpanUnit Unit { get; }

        /// <summary>
        /// Only Seconds and Minutes are handled; any other unit throws, naming the value argument.
        /// For example, 90 with Minutes gives 1.5 hours.
        /// </summary>
        public TimeSpan GetTimeSpan(double value) => this.Unit switch
        {
            TimeSpanUnit.Seconds => TimeSpan.FromSeconds(value),
            TimeSpanUnit.Minutes => TimeSpan.FromMinutes(value),
            _ => throw new ArgumentOutOfRangeException(nameof(value))
        };
    }
}
