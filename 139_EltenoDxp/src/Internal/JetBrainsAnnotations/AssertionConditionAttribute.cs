using System;

namespace Elteno.Dxp.Internal.JetBrainsAnnotations
{
    /// <summary>
    /// Provides a parameter annotation that can be used to distinguish types.
    /// </summary>
    /// <remarks>
    /// Refer to <see cref="AssertionConditionType"/> for the contract.
    /// </remarks>
    [AttributeUsage(
    AttributeTargets.Parameter,
    AllowMultiple = false, 
    Inherited = true)]
    internal sealed class AssertionConditionAttribute : Attribute
    {
        /// <summary>
        /// Initializes the attribute with the specified parameter value.
        /// </summary>
        /// <param name="conditionType">
        /// Specifies the condition for the annotated method to execute.
        /// Refer to <see cref="AssertionConditionType"/> for the contract.
        /// </param>
        public AssertionConditionAttribute(AssertionConditionType conditionType)
        {
            // Set only here; the private setter keeps the value fixed after construction.
            ConditionType = conditionType;
        }

        /// <summary>
        /// Gets the condition for the annotated method to execute.
        /// </summary>
        public AssertionConditionType ConditionType { get; private set; }
    }
}
