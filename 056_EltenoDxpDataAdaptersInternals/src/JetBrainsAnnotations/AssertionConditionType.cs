namespace Elteno.Dxp.Data.Adapters.Internals.JetBrainsAnnotations
{
    // ReSharper disable once CheckNamespace
    /// <summary>
    /// Specifies the condition type that will be met by the data flow at the point an <see cref="AssertionMethodAttribute"/> attributed method returns.
    /// </summary>
    /// <remarks>
    /// Declared as part of the <see cref="AssertionConditionAttribute"/> part of an assertion method.
    /// </remarks>
    internal enum AssertionConditionType
    {
        /// <summary>
        /// Indicates that the assertion parameter should evaluate to <c>true</c>.
        /// </summary>
        IS_TRUE = 0,

        /// <summary>
        /// Indicates that the assertion parameter should evaluate to <c>false</c>.
        /// </summary>
        IS_FALSE = 1,

        /// <summary>
        /// Indicates that the method parameter should evaluate to <c>null</c>.
        /// </summary>
        IS_NULL = 2,

        /// <summary>
        /// Indicates that the method parameter should evaluate to not <c>null</c>.
        /// </summary>
        IS_NOT_NULL = 3
    }
}
