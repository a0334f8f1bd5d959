/*
 * Holds an image, its file name and its content stream while an image layer loads, and publishes
 * the most recently created instance for the current thread through Current. Create builds and
 * publishes the instance, and Dispose clears Current and disposes the stream and image, so calls
 * should stay on one thread.
 */
using System;
using System.Web;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


using Elteno.Dxp.Data;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Drawing;

namespace Elteno.Dxp.Application.Visuals.Maps
{
	#region ImageLayerStream

	sealed class ImageLayerLoadContext : IDisposable
	{
		/// <summary>
		/// Each thread sees only the instance it created, and other threads read null.
		/// </summary>
		[ThreadStatic]
		static ImageLayerLoadContext current;

		#region Fields and properties

		public SfImage Image { get; }

		public string FileName { get; }

		readonly ChunkedMemoryStream contentStream;
		public ChunkedMemoryStream ContentStreamReWinded()
		{
			// Rewinding lets every caller read the content from the start, even after an earlier
			// read left the position at the end.
			contentStream.Position = 0;
			return contentStream;
		}

		#endregion
		#region Constructors

		private ImageLayerLoadContext(SfImage image, string fileName, ChunkedMemoryStream contentStream)
		{
			this.contentStream = contentStream;
			this.Image = image;
			this.FileName = fileName;
		}

		#endregion

		#region Current

		public static ImageLayerLoadContext Current
		{
			get
			{
				return current;
			}
		}

		#endregion

		#region Factory method

		public static ImageLayerLoadContext Create(SfImage image, string fileName, ChunkedMemoryStream contentStream)
		{
			return current = new ImageLayerLoadContext(image, fileName, contentStream);
		}

		#endregion

		#region Dispose

		public void Dispose()
		{
			current = null;
			this.contentStream?.Dispose();
			this.Image?.Dispose();
		}

		#endregion
	}

	#endregion
}
