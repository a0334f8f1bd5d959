/*
 * Read-only view of an axis that exposes only its title font, for use when drawing exports.
 */
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	/// <summary>
	/// Wrapper for Elteno.Dxp.Application.Visuals.Axis
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IEltenoAxis
	{
		SfFont TitleFont
		{ get; }
	}
}
