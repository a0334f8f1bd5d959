using System;

namespace Elteno.Dxp.Internal
{
	/// <summary>
	/// Defines that an API can be extended. The attribute can be placed on classes.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	internal sealed class ApiExtendableAttribute : Attribute
	{
		///<summary>Creates a new RedAPI can extended attribute instance.</summary>
		public ApiExtendableAttribute()
		{
		}
	}
}
