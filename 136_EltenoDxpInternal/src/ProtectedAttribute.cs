namespace Elteno.Dxp.Internal
{
	using System;

	/// <summary>
	/// Attribute used to indicate that the target internal member is meant as protected: it SHOULD only be used by the declaring class and classes derived from it.
	/// </summary>
	[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event, Inherited = true)]
	internal class ProtectedAttribute : Attribute
	{
		///<summary>Creates a new Protected attribute.</summary>
		public ProtectedAttribute()
		{
		}
	}
}
