/*
 * Defines an internal attribute, allowed only on modules, that records a ref safety rules version
 * as one integer.
 */
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(
        AttributeTargets.Module,
        AllowMultiple = false, Inherited = false)]
    internal sealed partial class RefSafetyRulesAttribute : Attribute
    {
        /// <summary>
        /// The ref safety rule version.
        /// </summary>
        public readonly int Version;

        /// <summary>
        /// Stores the constructor argument unchanged in Version.
        /// </summary>
        public RefSafetyRulesAttribute(int e) => this.Version = e;
    }
}
