#if NETSTANDARD || NETFRAMEWORK
namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Indicates which version of C# ref safety rules were used when compiling a module
    /// </summary>
    [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed class RefSafetyRulesAttribute : System.Attribute
    {
        /// <summary>
        /// The version of ref safety rules used.
        /// </summary>
        public readonly int Version;

        /// <summary>
        /// Initializes a new instance of the <see cref="RefSafetyRulesAttribute"/> class.
        /// </summary>
        /// <param name="version">an integer indicating the version of ref safety rules used.</param>
        public RefSafetyRulesAttribute(int version)
        {
            this.Version = version;
        }
    }
}
#endif
