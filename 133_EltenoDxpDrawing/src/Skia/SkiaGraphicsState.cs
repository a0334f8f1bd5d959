/*
 * Holds a snapshot of a graphics context's settings as plain properties. Saving copies values in,
 * and restoring reads them back out. Its implementation accessor returns the object itself, so the
 * state is its own implementation.
 */
using System.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.Skia
{
	[DoNotUseOutsideAssembly]
	internal sealed class SkiaGraphicsState : IGraphicsStateImpl, IImplOwner<SkiaGraphicsState>
	{
		public SfRegion Clip { get; set; }

		public SfCompositingMode CompositingMode { get; set; }

		public SfSmoothingMode SmoothingMode { get; set; }

		public SfMatrix Transform { get; set; }

		public SfCompositingQuality CompositingQuality { get; set; }

		public SfInterpolationMode InterpolationMode { get; set; }

		public float PageScale { get; set; }

		public SfGraphicsUnit PageUnit { get; set; }

		public Point RenderingOrigin { get; set; }

		public int TextContrast { get; set; }

		public SfTextRenderingHint TextRenderingHint { get; set; }

		SkiaGraphicsState IImplOwner<SkiaGraphicsState>.Impl => this;
	}
}
