using System;

namespace Elteno.Dxp.Internal.JetBrainsAnnotations
{
	/// <summary>
	/// Marks a collection, task or lazy value (or a delegate returning one) whose items are never null.
	/// </summary>
	[System.Diagnostics.Conditional("DEBUG")]
	[EltenoInternal]
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Method | AttributeTargets.Property |
		AttributeTargets.Field | AttributeTargets.Delegate, AllowMultiple = false, Inherited = true)]
	public sealed class ItemNotNullAttribute : Attribute { }
}
