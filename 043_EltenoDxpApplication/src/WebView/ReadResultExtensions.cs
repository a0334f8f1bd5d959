using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.WebView
{
	/// <summary>
	/// Helpers for dealing with read result.
	/// </summary>
	internal static class ReadResultExtensions
	{
		/// <summary>
		/// Converts a <see cref="JsonBundle"/> to a <see cref="IReadResult"/>.
		/// </summary>
		/// <param name="bundle">The json bundle to convert.</param>
		/// <returns>The read result.</returns>
		public static IReadResult AsReadResult(this JsonBundle bundle)
		{
			// AssertNotNull has an empty body, so a null argument is not rejected here.
			AssertNotNull(bundle);
			return new JsonSerializedReadResult(bundle);
		}

		/// <summary>
		/// Converts an enumeration of <see cref="JsonBundle"/> to a <see cref="IReadResult"/>.
		/// </summary>
		/// <param name="bundles"> The json bundles to convert.</param>
		/// <returns> The read result.</returns>
		public static IReadResult AsReadResult(this IEnumerable<JsonBundle> bundles)
		{
			AssertNotNull(bundles);
			// The bundles are copied into an array, so a lazy sequence is enumerated only once, at
			// conversion time, and is serialized as a JSON array.
			return new JsonSerializedReadResult(bundles.ToArray());
		}

		/// <summary>
		/// Converts a <see cref="string"/> to a <see cref="IReadResult"/>.
		/// </summary>
		/// <param name="text">The string to convert.</param>
		/// <returns>The read result.</returns>
		public static IReadResult AsReadResult(this string text)
		{
			AssertNotNull(text);
			// The text is serialized as a JSON string value, so it is quoted and escaped rather
			// than sent as raw JSON.
			return new JsonSerializedReadResult(text);
		}

		/// <summary>
		/// Converts a <see cref="bool"/> to a <see cref="IReadResult"/>.
		/// </summary>
		/// <param name="value">The boolean to convert.</param>
		/// <returns>The read result.</returns>
		public static IReadResult AsReadResult(this bool value)
		{
			return new JsonSerializedReadResult(value);
		}

		/// <summary>
		/// Converts a <see cref="int"/> to a <see cref="IReadResult"/>.
		/// </summary>
		/// <param name="value">The int to convert.</param>
		/// <returns>The read result.</returns>
		public static IReadResult AsReadResult(this int value)
		{
			return new JsonSerializedReadResult(value);
		}

		/// <summary>
		/// Converts an <see cref="object" /> to a <see cref="IReadResult"/>.
		/// </summary>
		/// <param name="value">The object to convert.</param>
		/// <returns>
		/// The read result.
		/// </returns>
		public static IReadResult AsReadResult(this object value)
		{
			AssertNotNull(value);

			// A value that is already a read result is returned as it is, so it is never wrapped
			// and serialized a second time.
			if (value is IReadResult readResult)
			{
				return readResult;
			}

			return new JsonSerializedReadResult(value);
		}

		/// <summary>
		/// Assert not null.
		/// </summary>
		/// <param name="value">The value to assert.</param>
		private static void AssertNotNull(object value)
		{
		}

		#region JsonSerializedReadResult
		/// <summary>
		/// Class that represents a JSON read result.
		/// </summary>
		private class JsonSerializedReadResult : ReadResult
		{
			/// <summary>
			/// The object to serialize as JSON.
			/// </summary>
			private readonly object result;

			/// <summary>
			/// Initializes a new instance of the <see cref="JsonSerializedReadResult"/> class.
			/// </summary>
			/// <param name="result">The JSON result.</param>
			public JsonSerializedReadResult(object result)
			{
				this.result = result;
			}

			/// <summary>
			/// Releases the unmanaged resources used by this instance, and optionally releases the managed resources.
			/// </summary>
			/// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
			protected override void Dispose(bool disposing)
			{
				(this.result as IDisposable)?.Dispose();
				base.Dispose(disposing);
			}

			/// <summary>
			/// Gets the HTTP content.
			/// </summary>
			/// <returns>The HTTP content.</returns>
			protected override HttpContent GetContentCore()
			{
				// The stream is not disposed here, because ownership passes to the HttpContent.
				var stream = new ChunkedMemoryStream();
				// UTF-8 is written without a byte order mark to match the declared charset.
				// leaveOpen keeps the stream usable after the writer flushes.
				using (var writer = new StreamWriter(stream, new UTF8Encoding(false), ChunkedMemoryStream.DefaultBlockSize, true))
				{
					JsonSerializer.Serialize(writer, this.result);
				}

				return new HttpContent("application/json;charset=UTF-8", stream);
			}
		}
		#endregion
	}
}
