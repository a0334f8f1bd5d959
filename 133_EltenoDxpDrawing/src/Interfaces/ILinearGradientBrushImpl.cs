/*
 * Linear gradient brush whose colours come from the LinearColors array or from an SfColorBlend,
 * with a gamma correction switch.
 */
using System.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.Interfaces
{
	[DoNotUseOutsideAssembly]
	internal interface ILinearGradientBrushImpl : IBrushImpl
	{
		bool GammaCorrection { get; set; }

		SfColorBlend InterpolationColors { get; set; }

		Color[] LinearColors { get; set; }
	}
}
