/*
 * Declares a module-level attribute, allowed once, whose constructor stores an integer in Version.
 */
using System;

namespace System.Runtime.CompilerServices
{
	[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed partial class RefSafetyRulesAttribute : Attribute
    {
		public readonly int Version;

		public RefSafetyRulesAttribute(int b) => this.Version = b;
	}
}
