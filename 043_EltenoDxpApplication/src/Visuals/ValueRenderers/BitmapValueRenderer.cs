using System;
using System.Drawing;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.MapComponents.Rendering;
using Elteno.Dxp.Data;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using System.Threading;
using System.Runtime.InteropServices;

namespace Elteno.Dxp.Application.Visuals.ValueRenderers
{
	/// <summary>
	/// Renders a binary image value as a picture scaled to fit the cell while keeping its aspect
	/// ratio.
	/// </summary>
	internal class BitmapValueRenderer : ValueRenderer
	{
		protected override void RenderCore(ValueRendererSettings rendererSettings, ValueRendererArgs renderingArgs, ValueRendererResult renderingResult)
		{
			var settings = rendererSettings as BitmapValueRendererSettings;
			// Empty values, other settings types and zero or negative cell sizes produce no output
			// at all.
			if (settings == null || renderingArgs.DataValue == null || renderingArgs.Height <= 0 || renderingArgs.Width <= 0)
			{
				return;
			}

			// we expect BLOB data
			var blob = renderingArgs.DataValue.ValidValue as BinaryLargeObject;
			// Binary values that are not blobs are left unrendered here.
			if (blob == null)
			{
				return;
			}

			// create image from blob
			using (GraphicsFactory.UseCurrentImplementation())
			using (var stream = blob.GetByteStream())
			using (var img = SfImage.FromStreamSafe(stream))
			{
				// FromStreamSafe returns null for data it cannot decode, so undecodable blobs
				// simply render nothing.
				if (img == null)
				{
					return;
				}

				// scale the image with a fixed aspect ratio
				var scaledImage = ScaleImageWithFixedAspectRatio(renderingArgs, img);
				renderingResult.SetImageInternal(scaledImage);
			}
		}

		// Helper for scaling (used by the generic image renderer)
		internal static SfImage ScaleImageWithFixedAspectRatio(ValueRendererArgs renderingArgs, SfImage originalImage)
		{
			// The output is in device pixels: a 100x50 cell at pixel ratio 2 gives a 200x100
			// output before the aspect fit.
			int outputWidth = Convert.ToInt32(renderingArgs.Width * renderingArgs.PixelRatio);
			int outputHeight = Convert.ToInt32(renderingArgs.Height * renderingArgs.PixelRatio);

			// Both ratios are computed in float so that integer division cannot round them to zero
			// or one.
			var originalImageAspectRatio = (float)originalImage.Width / (float)originalImage.Height;
			var imageSlotAspectRatio = (float)renderingArgs.Width / (float)renderingArgs.Height;

			// Decide new size to work with regard to old aspect ratio and the new frame
			if (originalImageAspectRatio < imageSlotAspectRatio)
			{
				float scale = (float)outputHeight / (float)originalImage.Height;
				// The Max(1, ...) keeps a very thin image from collapsing to zero pixels wide,
				// which would make the bitmap invalid.
				outputWidth = Math.Max(1, (int)(originalImage.Width * scale));
			}
			else if (originalImageAspectRatio > imageSlotAspectRatio)
			{
				float scale = (float)outputWidth / (float)originalImage.Width;
				outputHeight = Math.Max(1, (int)(originalImage.Height * scale));
			}

			// When the ratios are equal, neither branch runs and the full output size is used
			// unchanged.
			var destImage = FeatureToggles.GammaCorrectColorInterpolation ?
				ScaleImageGammaCorrect(originalImage, outputWidth, outputHeight) :
				ScaleImageBasic(originalImage, outputWidth, outputHeight);

			RenderManager.RenderDebugGrid(destImage, Color.BlueViolet);

			return destImage;
		}

		/// <summary>
		/// Averages source pixels in linear light, weighted by area and premultiplied by alpha.
		/// Large inputs or outputs, and non-bitmaps, fall back to the basic scaler because this
		/// loop calls GetPixel once per covered source pixel.
		/// </summary>
		private static SfBitmap ScaleImageGammaCorrect(SfImage originalImage, int width, int height)
		{
			int origWidth = originalImage.Width, origHeight = originalImage.Height;
			var bitmap = originalImage as SfBitmap;
			if (bitmap == null || width >= 640 || height >= 480 || origWidth >= 1600 || origHeight >= 1200)
			{
				return ScaleImageBasic(originalImage, width, height);
			}

			// first write correctly to a managed byte array, using gamma correction
			var managedData = new byte[width * height * 4]; // ARGB 32 bpp
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					// the area of the original image covered by this output pixel
					double left = (double)x / width * origWidth;
					double right = (double)(x + 1) / width * origWidth;
					double top = (double)y / height * origHeight;
					double bottom = (double)(y + 1) / height * origHeight;

					double red = 0.0;
					double green = 0.0;
					double blue = 0.0;
					double alpha = 0.0;
					double totalWeight = 0.0;

					int firstColumn = (int)Math.Floor(left);
					// When right lies exactly on a pixel edge, lastColumn points one past the
					// area. That pixel gets zero weight or is skipped by the bounds check below.
					int lastColumn = (int)Math.Floor(right);
					int firstRow = (int)Math.Floor(top);
					int lastRow = (int)Math.Floor(bottom);

					for (int row = firstRow; row <= lastRow; row++)
					{
						for (int column = firstColumn; column <= lastColumn; column++)
						{
							// This skips the column or row index that equals origWidth or
							// origHeight at the far edge.
							if (column < origWidth && row < origHeight)
							{
								var pixel = bitmap.GetPixel(column, row);
								double linearRed = ColorInfo.SrgBtoLinear(pixel.R / 255.0);
								double linearGreen = ColorInfo.SrgBtoLinear(pixel.G / 255.0);
								double linearBlue = ColorInfo.SrgBtoLinear(pixel.B / 255.0);
								double pixelAlpha = pixel.A / 255.0;

								// the part of the original pixel that is covered
								double coveredLeft = left > column ? left - column : 0.0;
								double coveredTop = top > row ? top - row : 0.0;
								double coveredRight = right >= column + 1 ? 1.0 : right - column;
								double coveredBottom = bottom >= row + 1 ? 1.0 : bottom - row;
								double weight = (coveredRight - coveredLeft) * (coveredBottom - coveredTop);

								// Colour is premultiplied by alpha so that transparent pixels do
								// not pull the average toward their hidden colour.
								red += weight * linearRed * pixelAlpha;
								green += weight * linearGreen * pixelAlpha;
								blue += weight * linearBlue * pixelAlpha;
								alpha += weight * pixelAlpha;
								totalWeight += weight;
							}
						}
					}

					// Dividing the colour sums by the alpha sum undoes the premultiplication, and
					// dividing alpha by totalWeight normalises it. With the output no larger than
					// the source, each output pixel covers at least one source pixel of nonzero
					// weight.
					red = alpha > 0.0 ? red / alpha : 0.0;
					green = alpha > 0.0 ? green / alpha : 0.0;
					blue = alpha > 0.0 ? blue / alpha : 0.0;
					alpha /= totalWeight;

					int offset = (x + y * width) * 4;
					// The byte order is B, G, R, A, the in-memory layout of 32bpp ARGB on
					// little-endian hardware. Adding 0.49999 rounds to the nearest value.
					managedData[offset] = (byte)(ColorInfo.LinearToSrgb(blue) * 255.0 + 0.49999);
					managedData[offset + 1] = (byte)(ColorInfo.LinearToSrgb(green) * 255.0 + 0.49999);
					managedData[offset + 2] = (byte)(ColorInfo.LinearToSrgb(red) * 255.0 + 0.49999);
					managedData[offset + 3] = (byte)(alpha * 255.0 + 0.49999);
				}
			}

			// now, create a bitmap that points to the gamma-corrected data
			Thread.MemoryBarrier(); // Make sure all threads see valid data
			// The array is pinned so its address stays fixed while a bitmap wraps it; that bitmap
			// is copied, so the returned one no longer points at the array once it is unpinned.
			var ptr = GCHandle.Alloc(managedData, GCHandleType.Pinned);
			try
			{
				// The stride is width*4 because each pixel takes four bytes with no row padding.
				using (var pinnedBitmap = new SfBitmap(width, height, width * 4, SfPixelFormat.Format32bppArgb, ptr.AddrOfPinnedObject()))
				{
					return new SfBitmap(pinnedBitmap);
				}
			}
			finally
			{
				ptr.Free();
			}
		}

		private static SfBitmap ScaleImageBasic(SfImage originalImage, int width, int height)
		{
			// This is GDI-based high-quality bilinear resizing of the whole source pixel area into
			// the full destination.
			var destImage = new SfBitmap(width, height);
			var srcRect = originalImage.GetPixelBounds();
			var destRect = new Rectangle(0, 0, width, height);

			using (var g = SfGraphics.FromImage(destImage))
			{
				g.DrawHighQualityResizedImage(originalImage, destRect, srcRect, null,
					SfInterpolationMode.HighQualityBilinear);
				return destImage;
			}
		}
	}
}
