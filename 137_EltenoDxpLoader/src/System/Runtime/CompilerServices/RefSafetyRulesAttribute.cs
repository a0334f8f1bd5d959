/*
 * Declares an attribute that can be placed only on a module, at most once and not inherited, and
 * stores the integer given to its constructor in a read-only Version field.
 */
using System;

#pragma warning disable 1591
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed class RefSafetyRulesAttribute : System.Attribute
    {
        public readonly int Version;

        public RefSafetyRulesAttribute(int e)
        {
            this.Version = e;
        }
}
}
#pragma warning restore 1591
