// These classes are used when compiling code using newer
// C# features with Elteno targeting .NET 4.8

namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// The embedded attribute
    /// </summary>
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// The refsafety rules attribute
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed partial class RefSafetyRulesAttribute : System.Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RefSafetyRulesAttribute"/> class.
        /// </summary>
        /// <param name="a">A.</param>
        public RefSafetyRulesAttribute(int a)
        {
            this.Version = a;
        }
    }
}
