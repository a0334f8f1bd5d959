namespace Elteno.Dxp.Internal.JetBrainsAnnotations
{
    /// <summary>
    /// Indicates the type of execution prohibition, applied by <see cref="AssertionMethodAttribute"/>.
    /// </summary>
    [FriendVisible(true)]
    internal enum AssertionConditionType
    {
        /// <summary>
        /// Indicates that the marked parameter should be evaluated to true.
        /// </summary>
        IS_TRUE = 0,

        /// <summary>
        /// Indicates that the marked parameter should be evaluated to false.
        /// </summary>
        IS_FALSE = 1,

        /// <summary>
        /// Indicates that the marked parameter should be evaluated to null value.
        /// </summary>
        IS_NULL = 2,

        /// <summary>
        /// Indicates that the marked parameter should be evaluated to not null value.
        /// </summary>
        IS_NOT_NULL = 3,
    }
}
