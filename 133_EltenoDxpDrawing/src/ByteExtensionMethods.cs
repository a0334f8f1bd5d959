/*
 * Turns encoded image bytes into an SfImage for the current backend. It can also produce a
 * System.Drawing image, by decoding under the System.Drawing backend and converting with ownership
 * passed on.
 */
using System.Drawing;

using Elteno.Dxp.Drawing.SystemDrawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing
{
	internal static class ByteExtensionMethods
	{
		/// <summary>
		/// Null bytes give null. With disposeOnShutdown, a decoded image is registered with
		/// ShutdownService before it is returned.
		/// </summary>
		public static SfImage ToImage(this byte[] bytes, bool disposeOnShutdown = false)
		{
			if (bytes == null)
			{
				return null;
			}

			using (var stream = GraphicsFactory.CreateMemoryStream(bytes))
			{
				var image = SfImage.FromStreamSafe(stream);

				if (image == null || !disposeOnShutdown)
				{
					return image;
				}

				return ShutdownService.RegisterForDisposal(image);
			}
		}

		public static System.Drawing.Image ToSystemDrawingImage(this byte[] bytes)
		{
			GraphicsFactory.ValidateSystemDrawingSupported();
			using (var ms = GraphicsFactory.CreateMemoryStream(bytes))
			{
				return GraphicsFactory.ExecuteWith(GraphicsBackend.SystemDrawing,
					() => SfImage.FromStreamSafe(ms).ConvertToSystemDrawing(true));
			}
		}
	}
}
