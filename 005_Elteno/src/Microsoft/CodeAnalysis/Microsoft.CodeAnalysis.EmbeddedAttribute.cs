namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Indicates code is embedded in the compilation, rather than referenced.
    /// </summary>
    /// <remarks>
    /// Effectively internal, since can only be applied by compilers, not users.
    /// </remarks>
    internal sealed class EmbeddedAttribute : System.Attribute
    {
        /// <summary>
        /// Only marks code as embedded; it has no state.
        /// </summary>
        public EmbeddedAttribute() { }
    }
}
