/*
 * Keeps an optional color matrix for image drawing and turns it into a Skia color filter on
 * request.
 */
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Drawing.Internal;
using Elteno.Dxp.Internal;
using SkiaSharp;

namespace Elteno.Dxp.Drawing.Skia
{
	[DoNotUseOutsideAssembly]
	internal class SkiaImageAttributes : IImageAttributesImpl, IImplOwner<SkiaImageAttributes>
	{
		private SfColorMatrix colorMatrix;

		public SfColorMatrix ColorMatrix => colorMatrix;

		SkiaImageAttributes IImplOwner<SkiaImageAttributes>.Impl => this;

		public SKColorFilter CreateColorFilter()
		{
			// Returns null when no matrix was set, which means drawing is done without a color
			// filter.
			var matrix = colorMatrix?.CastToSkia();
			if (matrix != null)
				return SKColorFilter.CreateColorMatrix(matrix);

			return null;
		}

		public void Dispose()
		{
		}

		public void SetColorMatrix(SfColorMatrix newColorMatrix)
		{
			colorMatrix = newColorMatrix;
		}
	}
}
