/*
 * Attribute allowed once per module, holding one integer version that its constructor stores in a
 * readonly field.
 */
using System;

namespace System.Runtime.CompilerServices
{
	[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
	internal sealed partial class RefSafetyRulesAttribute : Attribute
	{
		public readonly int Version;

		public RefSafetyRulesAttribute(Int32 version) => this.Version = version;
	}
}
