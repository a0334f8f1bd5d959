/*
 * Declares two internal attribute types: an empty marker, and a module-only, single-use attribute
 * that records the integer passed to its constructor as Version.
 */
using System;
using System.Runtime.CompilerServices;

namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : Attribute
    {
    }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed partial class RefSafetyRulesAttribute : Attribute
    {
        /// <summary>
        /// The value is stored unchanged, with no range check.
        /// </summary>
        public RefSafetyRulesAttribute(int value) => Version = value;

        /// <summary>The ref safety rules version the module was compiled with.</summary>
        public int Version { get; }
    }
}
