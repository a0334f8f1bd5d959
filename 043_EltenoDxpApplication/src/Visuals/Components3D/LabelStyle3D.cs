using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components3D
{
	/// <summary>
	/// How 3D labels are drawn; None draws no label at all.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal enum LabelStyle3D
	{
		/// <summary>
		/// No style is used and no label is rendered.
		/// </summary>
		None,
		/// <summary>
		/// A simple style where the label is rendered within a round rectangle. 
		/// </summary>
		RoundRect
	}
}
