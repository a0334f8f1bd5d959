using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components
{
	/// <summary>
	/// Defines different jittering directions
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal enum JitterDirection
	{
		/// <summary>
		/// X direction
		/// </summary>
		X,
		/// <summary>
		/// Y direction
		/// </summary>
		Y,
		/// <summary>
		/// Z direction
		/// </summary>
		Z
	}
}
