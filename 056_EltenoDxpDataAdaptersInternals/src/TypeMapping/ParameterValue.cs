namespace Elteno.Dxp.Data.Adapters.Internals.TypeMapping
{
    /// <summary>
    /// Encloses a parameter value and type information.
    /// </summary>
    internal sealed class ParameterValue
    {
        private readonly object? value;

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterValue"/> class.
        /// </summary>
        /// <param name="value">The parameter value.</param>
        /// <param name="typeInfo">Associated type information.</param>
        public ParameterValue(object? value, TypeInfo typeInfo)
        {
            this.value = value;
            TypeInfo = typeInfo;
        }

        /// <summary>
        /// Gets type information about the value.
        /// </summary>
        public TypeInfo TypeInfo { get; }

        /// <summary>
        /// Returns the value of the parameter.
        /// </summary>
        /// <typeparam name="T">Type to convert to.</typeparam>
        /// <returns>The parameter value.</returns>
        public T Value<T>()
        {
            // An unboxing cast, not a conversion: T must match the stored type exactly (a boxed
            // int cannot be read as long), and a null value read as a value type throws.
            return (T)value!;
        }
    }
}
