/*
 * Declares two internal attribute types; the first can be applied once per module and keeps the
 * version number passed to its constructor.
 */
namespace System.Runtime.CompilerServices
{
	using System;

	[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
	internal sealed partial class RefSafetyRulesAttribute : Attribute
	{
		public RefSafetyRulesAttribute(int version)
		{
			Version = version;
		}

		public readonly int Version;
	}
}

namespace Microsoft.CodeAnalysis
{
	using System;

	internal sealed class EmbeddedAttribute : Attribute
	{
		public EmbeddedAttribute()
		{
		}
	}
}
