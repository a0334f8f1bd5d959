/*
 * Module-level attribute holding one integer Version. It is allowed at most once per module and is
 * not inherited.
 */
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Module, AllowMultiple=false, Inherited=false)]
    internal sealed class RefSafetyRulesAttribute : Attribute
    {
        public RefSafetyRulesAttribute(int version)
        {
            Version = version;
        }

        public readonly int Version;
    }
}
