using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Globalization;
using System.Net;
using System.Text;

using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Application
{
	/// <summary>
	/// The actual content that a HTTP handler produces.
	/// </summary>
	[ApiVersion("7.5.0")]
	public sealed class HttpContent : IDisposable
	{
		internal const string ReadMethod = "sf-http-get";
		private readonly string contentType;
		private readonly ChunkedMemoryStream dataStream;
		/// <summary>
		/// The stream is not disposed once it has been handed out through GetStream, because the
		/// caller may still be using it.
		/// </summary>
		private bool getStreamCalled; //The ChunkedMemoryStream may NOT be Disposed if we have ever called GetStream()
		private DisposeTracker disposeTracker;

		/// <summary>
		/// Initializes a new instance of the <see cref="HttpContent" /> class. Uses given string with default encoding (UTF-8 without BOM).
		/// </summary>
		/// <param name="contentType">Type of the content.</param>
		/// <param name="data">Data for the content.</param>
		[ApiVersion("7.5.0")]
		public HttpContent(string contentType, string data)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("contentType", contentType);
			Robustness.ValidateArgumentNotNull("data", data);

			disposeTracker = DisposeTrackerLog<HttpContent>.CreateDisposeTracker();

			this.contentType = contentType;
			this.dataStream = new ChunkedMemoryStream();
			this.dataStream.AddUtf8String(data);
			// Writing moves the position to the end, so it is rewound to 0 for readers.
			this.dataStream.Position = 0;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="HttpContent" /> class. Use this constructor to make browser shows image in its own png viewer.
		/// The image is produced as it would be for the legacy windows built-in <see cref="System.Drawing.Imaging.ImageFormat.Png" />.
		/// </summary>
		/// <param name="data">Data of image content.</param>
		/// <exception cref="System.ArgumentException"><paramref name="data"/> is <see langword="null"/>.</exception>
		[ApiVersion("7.5.0")]
		[Obsolete("This API will not work on Linux. Please use ctor with string and byte[] instead.")]
		public HttpContent(Image data) : this(data.ConvertToSfImage())
		{}

		/// <summary>
		/// Initializes a new instance of the <see cref="HttpContent" /> class.
		/// </summary>
		/// <param name="contentType">Type of the content.</param>
		/// <param name="data">Data for the content.</param>
		[ApiVersion("7.5.0")]
		public HttpContent(string contentType, byte[] data)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("contentType", contentType);
			Robustness.ValidateArgumentNotNull("data", data);

			disposeTracker = DisposeTrackerLog<HttpContent>.CreateDisposeTracker();

			this.contentType = contentType;
			// Unlike the other constructors, this one does not reset Position.
			this.dataStream = new ChunkedMemoryStream(data);
		}

		/// <summary>
		/// A null image passes a null stream, so the null check in the chained constructor throws.
		/// </summary>
		internal HttpContent(SfImage data) : this("image/png", data?.UnsafeGetPngBytesAsStream())
		{
		}

		internal HttpContent(string contentType, ChunkedMemoryStream data)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("contentType", contentType);
			Robustness.ValidateArgumentNotNull("data", data);

			disposeTracker = DisposeTrackerLog<HttpContent>.CreateDisposeTracker();

			this.contentType = contentType;
			this.dataStream = data;
			this.dataStream.Position = 0; // Since the stream is created from various sources it is not always at the right pos
		}

		/// <summary>
		/// Gets the content type (i.e. the mime type).
		/// </summary>
		public string ContentType
		{
			[ApiVersion("7.5.0")]
			get { return this.contentType; }
		}

		/// <summary>
		/// Every access creates a new instance with zero bytes.
		/// </summary>
		internal static HttpContent Empty => new HttpContent("application/octet-stream", new byte[0]);

		internal bool IsJson => this.contentType.StartsWith("application/json", StringComparison.OrdinalIgnoreCase);

		/// <summary>
		/// Gets internal buffer with data.
		/// Warning: Do not modify the buffer - it is NOT a copy.
		/// </summary>
		/// <returns>Buffer with all data in the stream.</returns>
		[ApiVersion("7.5.0")]
		public byte[] GetBuffer()
		{
			// Rewinding the stream first leaves it at the start for later reads.
			this.dataStream.Position = 0;
			return this.dataStream.GetBuffer();
		}

		internal static IReadResult CreateNotFoundReadResult()
		{
			return new ErrorReadResult(ReadResultStatus.Error, HttpStatusCode.NotFound);
		}

		internal static IReadResult Get(IWebView view, string relativePath, NameValueCollection queryString)
		{
			var sb = new StringBuilder();
			sb.Append(relativePath);
			if (queryString.HasKeys() == true)
			{
				sb.Append('?');
				foreach (var key in queryString.Keys)
				{
					// Keys and values are appended without URL encoding, in the order of the
					// collection.
					sb.AppendFormat(CultureInfo.InvariantCulture, "{0}={1}", key, queryString[(string)key]);
					sb.Append('&');
				}
				// This removes the trailing '&' after the last pair; it only runs when there is at
				// least one key, so something is always there to remove.
				sb.Remove(sb.Length - 1, 1);
			}
			return view.InvokeReadOnBackgroundThread(ReadMethod, sb.ToString());
		}

		internal void CopyTo(System.IO.Stream stream)
		{
			dataStream.Position = 0;
			dataStream.CopyTo(stream, ChunkedMemoryStream.DefaultBlockSize);
		}

		internal ChunkedMemoryStream GetStream()
		{
			this.getStreamCalled = true;
			return this.dataStream;
		}

		void IDisposable.Dispose()
		{
			// The tracker is cleared first so a second Dispose finds nothing left to dispose.
			DisposeTracker.DisposeAndClear(ref this.disposeTracker);

			if (!this.getStreamCalled)
				this.dataStream?.Dispose();
		}
	}
}
