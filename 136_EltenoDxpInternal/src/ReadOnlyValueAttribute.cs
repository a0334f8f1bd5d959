using System;

namespace Elteno.Dxp.Internal
{
	/// <summary>
	/// Marker only: the method reads the value given in the parameter and neither changes it nor
	/// keeps it.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class ReadOnlyValueAttribute : Attribute
	{
	}
}
