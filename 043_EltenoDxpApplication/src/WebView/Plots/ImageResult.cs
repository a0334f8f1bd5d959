/*
 * Turns a PNG image and its metadata into the JSON body of a read result. The constructor takes
 * the image's PNG bytes, or empty PNG data when the image is null, along with its width, height
 * and a token. GetContentCore writes these as UTF-8 JSON with the PNG in base64, adding the extra
 * bundle and a nested result (written recursively) when they are present. Disposing releases the
 * image stream and the nested result.
 */
using System.IO;
using System.Text;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.WebView.Plots
{
	internal sealed class ImageResult : ReadResult
	{
		public ImageResult(SfImage image, long token, JsonBundle extra, ImageResult? nestedResult = null)
		{
			imageStream = image?.UnsafeGetPngBytesAsStream() ?? SfImage.GetEmptyPngData();
			// Rewinds the stream so that later reads of the image start at the first byte.
			imageStream.Position = 0;
			width = image?.Width ?? 0;
			height = image?.Height ?? 0;
			this.token = token;
			this.extra = extra;
			this.nestedResult = nestedResult;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				imageStream?.Dispose();
				nestedResult?.Dispose();
			}
			base.Dispose(disposing);
		}

		protected override HttpContent GetContentCore()
		{
			return new HttpContent("application/json;charset=UTF-8", ToJson());
		}

		private ChunkedMemoryStream ToJson()
		{
			var stream = new ChunkedMemoryStream();
			// leaveOpen keeps the stream usable after the writer is disposed, which flushes it, so
			// the stream can be rewound and handed to the caller.
			using (var writer = new StreamWriter(
				stream, 
				new UTF8Encoding(false), 
				ChunkedMemoryStream.DefaultBlockSize, 
				leaveOpen: true))
			{
				ToJson(writer);
			}
			stream.Position = 0;
			return stream;
		}

		private void ToJson(TextWriter sb)
		{
			sb.Write("{");
			sb.Write("\"token\":");
			sb.Write(token.ToString(Localization.InvariantCulture));
			sb.Write(",");
			sb.Write("\"width\":");
			sb.Write(width.ToString(Localization.InvariantCulture));
			sb.Write(",");
			sb.Write("\"height\":");
			sb.Write(height.ToString(Localization.InvariantCulture));

			sb.Write(",");
			// The data key is written only when extra is non-null; base64 follows it, so the
			// commas stay balanced either way.
			if (extra != null)
			{
				sb.Write("\"data\":");
				extra.ToJson(sb);
				sb.Write(",");
			}
			sb.Write("\"base64\":\"");
			// Rewinds before each write so that serializing more than once still emits the whole
			// image.
			imageStream.Position = 0;
			imageStream.WriteAsBase64(sb);
			sb.Write("\"");
			if (nestedResult != null)
			{
				sb.WriteLine(",");
				sb.Write("\"nested\":");
				nestedResult.ToJson(sb);
			}
			sb.Write("}");
		}

		/// <summary>
		/// Placeholders with token -1 and a 0x0 empty image; Pushed also carries "pushed": true in
		/// its data.
		/// </summary>
		public static readonly ImageResult Empty = new ImageResult(null, -1, null, null);
		public static readonly ImageResult Pushed = new ImageResult(null, -1, new JsonBundle().Add("pushed", true));

		private readonly JsonBundle extra;
		private readonly int height;
		private readonly ChunkedMemoryStream imageStream;
		private readonly ImageResult nestedResult;
		private readonly long token;
		private readonly int width;
	}
}
