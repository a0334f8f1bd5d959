/*
 * Backend image contract covering its size and raw format, cloning, pixel bounds, a
 * counter-clockwise rotation of the image itself, and saving to a stream in a chosen format.
 */
using System;
using System.Drawing;
using System.IO;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.Interfaces
{
	[DoNotUseOutsideAssembly]
	internal interface IImageImpl : IDisposable, IGraphicsBackendAware
	{
		int Height { get; }
		SfImageFormat RawFormat { get; }
		Size Size { get; }
		int Width { get; }
		IImageImpl Clone();
		RectangleF GetPixelBounds();
		void RotateCounterClockwise();
		void Save(Stream stream, SfImageFormat imageFormat);
	}
}
