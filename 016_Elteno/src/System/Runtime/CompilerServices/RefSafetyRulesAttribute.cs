/*
 * Defines a module-level attribute holding one integer version, fixed at construction. It can be
 * applied once per module and is not inherited.
 */
namespace System.Runtime.CompilerServices
{
    [global::System.AttributeUsage(global::System.AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    [global::Microsoft.CodeAnalysis.EmbeddedAttribute]
    internal sealed class RefSafetyRulesAttribute : global::System.Attribute
    {
        public readonly int Version;

        public RefSafetyRulesAttribute(int version)
        {
            this.Version = version;
        }
    }
}
