using System;
using Elteno.Dxp.Drawing.Interfaces;

namespace Elteno.Dxp.Drawing
{
	/// <summary>
	/// Colour changes applied while an image is drawn, made by the backend active then.
	/// </summary>
	/// <seealso href="http://msdn.microsoft.com/en-us/library/system.drawing.imaging.imageattributes.aspx">System.Drawing.Imaging.ImageAttributes</seealso>
	internal sealed class SfImageAttributes : IImplOwner<IImageAttributesImpl>, IDisposable
	{
		private readonly IImageAttributesImpl impl;

		public SfImageAttributes()
		{
			impl = GraphicsFactory.Current.CreateImageAttributes();
		}

		IImageAttributesImpl IImplOwner<IImageAttributesImpl>.Impl => impl;

		/// <summary>
		/// Attributes that multiply each pixel's alpha by opacity (1 leaves the image as it is,
		/// 0 makes it invisible) and leave the colours alone.
		/// </summary>
		public static SfImageAttributes CreateTransparencyAdjustment(float opacity)
		{
			var attributes = new SfImageAttributes();
			attributes.SetColorMatrix(new SfColorMatrix(new[]
			{
				new[] { 1f, 0f, 0f, 0f, 0f },
				new[] { 0f, 1f, 0f, 0f, 0f },
				new[] { 0f, 0f, 1f, 0f, 0f },
				new[] { 0f, 0f, 0f, opacity, 0f },
				new[] { 0f, 0f, 0f, 0f, 1f },
			}));
			return attributes;
		}

		public void Dispose() => impl.Dispose();

		public void SetColorMatrix(SfColorMatrix newColorMatrix) => impl.SetColorMatrix(newColorMatrix);
	}
}
