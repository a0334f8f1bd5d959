using System;

namespace Elteno.Dxp.Internal
{
	/// <summary>
	/// Marker only: the object given in the parameter is written to by the code it is passed to.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class WritableObjectAttribute : Attribute
	{
	}
}
