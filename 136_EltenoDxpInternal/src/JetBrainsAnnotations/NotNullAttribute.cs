using System;

namespace Elteno.Dxp.Internal.JetBrainsAnnotations
{
	/// <summary>
	/// Marks an element whose value is never null.
	/// </summary>
	[System.Diagnostics.Conditional("DEBUG")]
	[EltenoInternal]
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Method | AttributeTargets.Property |
		AttributeTargets.Field | AttributeTargets.Delegate, AllowMultiple = false, Inherited = true)]
	public sealed class NotNullAttribute : Attribute { }
}
