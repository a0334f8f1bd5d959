/*
 * Declares a sealed attribute that applies only to modules, at most once each, and stores the
 * integer passed to its constructor in Version.
 */
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed class RefSafetyRulesAttribute : Attribute
    {
        public readonly int Version;

        public RefSafetyRulesAttribute(int version)
        {
            Version = version;
        }
    }
}
