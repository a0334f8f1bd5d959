namespace System.Runtime.CompilerServices
{
    [AttributeUsage(
        AttributeTargets.Module,
        AllowMultiple = false, Inherited = false)]
    internal sealed partial class RefSafetyRulesAttribute : Attribute
    {
        /// <summary>
        /// Keeps the version number passed in by the compiler.
        /// </summary>
        public RefSafetyRulesAttribute(int e) => this.Version = e;
    }
}
