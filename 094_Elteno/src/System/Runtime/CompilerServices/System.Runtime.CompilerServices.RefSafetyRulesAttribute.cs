namespace System.Runtime.CompilerServices
{
    /// <summary>Indicates which C# ref safety rules were applied to a compilation.</summary>
    [System.AttributeUsage(System.AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed class RefSafetyRulesAttribute : System.Attribute
    {
        /// <summary>
        /// The ref-safety rules version for the module this attribute is applied to.
        /// </summary>
        public readonly int Version;

        /// <summary>
        /// Stores the rules version; at most one use per module.
        /// </summary>
        public RefSafetyRulesAttribute(int a)
            => this.Version = a;
    }
}
