namespace Elteno.Dxp.Internal
{
	using System;

	/// <summary>
	/// Attribute used to indicate that the target class, interface, delegate, struct, property, event, method, constructor or field SHOULD NOT be used outside the assembly context.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface, Inherited = true)]
	internal class DoNotUseOutsideAssemblyAttribute : Attribute
	{
		///<summary>Creates a new DoNotUseOutsideAssembly attribute.</summary>
		public DoNotUseOutsideAssemblyAttribute()
		{
		}
	}
}
