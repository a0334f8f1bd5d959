using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.Exceptions;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Services.Http
{
	/// <summary>
	/// This is an internal API to be used by connectors.
	/// </summary>
	[EltenoInternal(Justification = "Internal API to connectors.")]
	public abstract class EltenoHttpResponse : IDisposable
	{
		private protected static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(EltenoHttpResponse));

		private EltenoHeaderCollection responseHeaders;

		/// <summary>
		/// Get the Response Uri
		/// </summary>
		public abstract Uri ResponseUri { get; }

		/// <summary>
		/// Get the Response Content-Type Header
		/// </summary>
		public abstract string ContentType { get; }

		/// <summary>
		/// Get the Response Content-Type as <see cref="MediaTypeHeaderValue"/>.
		/// </summary>
		public abstract MediaTypeHeaderValue ContentTypeAsMediaType { get; }

		/// <summary>
		/// Get the Response ContentRangeHeader
		/// </summary>
		internal abstract ContentRangeHeaderValue ContentRangeHeader { get; }

		/// <summary>
		/// Get the Response Content-Disposition as <see cref="ContentDispositionHeaderValue"/>.
		/// </summary>
		public abstract System.Net.Http.Headers.ContentDispositionHeaderValue ContentDisposition { get; }

		/// <summary>
		/// Get the Status Code
		/// </summary>
		public abstract HttpStatusCode StatusCode { get; }

		/// <summary>
		/// Get the Status Description
		/// </summary>
		public abstract string StatusDescription { get; }
		/// <summary>
		/// Get the response as a stream.
		/// </summary>
		/// <returns></returns>
		public abstract Stream GetBodyAsStream();

		/// <summary>
		/// Get the header values for <paramref name="headerName"/> in the <see cref="HttpResponseMessage"/>."/> of the <see cref="EltenoHttpResponse"/>.
		/// </summary>
		/// <param name="headerName">Header name</param>
		/// <returns><see cref="IEnumerable{T}"/> of string values or null if response is invalid or header was not found.</returns>
		public abstract IEnumerable<string> GetHeaderValues(string headerName);

		/// <summary>
		/// Get all the HTTP Response headers
		/// </summary>
		/// <returns>A collection of HTTP Response headers</returns>
		private protected abstract EltenoHeaderCollection GetResponseHeaders();

		/// <summary>
		/// The request associated with this response object
		/// </summary>
		internal EltenoHttpRequest Request { get; }

		/// <summary>
		/// Gets the encoding from the Content-Type in the headers of this response if it's valid. Can return null.
		/// </summary>
		/// <seealso cref="http://www.w3.org/International/O-HTTP-charset.en.php"/>
		public Encoding EncodingFromContentType
		{
			get
			{
				// Only the charset parameter of Content-Type is used. A missing or unknown charset
				// yields null rather than an exception.
				string charset = ContentTypeAsMediaType?.CharSet;

				if (!string.IsNullOrEmpty(charset))
				{
					try
					{
						return Encoding.GetEncoding(charset);
					}
					catch (ArgumentException)
					{
						if (EltenoHttpClient.IsHttpTraceEnabled)
						{
							Log.Debug(
								string.Format(
									"Could not get encoding from content type '{0}' ( {1})|{2}",
									charset,
									Request?.Uri,
									Request?.Id));
						}
					}
				}

				return null;
			}
		}

		/// <summary>
		/// Returns a collection of all HTTP Headers for the response
		/// </summary>
		internal EltenoHeaderCollection Headers
		{
			get
			{
				// Headers are built once on first access and cached. A null result is fetched
				// again on the next access.
				return this.responseHeaders ?? (this.responseHeaders = GetResponseHeaders());
			}
		}

		/// <summary>
		/// Creates a new <see cref="EltenoHttpResponse"/> object from a <see cref="HttpResponseMessage"/>.
		/// </summary>
		/// <param name="httpResponse">Valid, not null and not disposed <see cref="HttpResponse"/> object.</param>
		private protected EltenoHttpResponse(EltenoHttpRequest request)
		{
			this.Request = request;
		}

		/// <summary>
		/// Gets response message opened stream or throws appropriate exception on null.
		/// </summary>
		/// <returns>Elteno.Dxp.Services.Exceptions.EltenoHttpClientException on null.</returns>
		public Stream GetBodyAsStreamNotNull()
		{
			// Turns a missing body into an EltenoHttpClientException with ReceiveFailure status,
			// so callers need no null check. This needs Request to be set.
			Stream retval = GetBodyAsStream();
			if (retval == null)
			{
				throw new EltenoHttpClientException(
					"The response contained no data.",
					WebExceptionStatus.ReceiveFailure,
					null,
					null,
					this.Request.Uri,
					this.Request.Id,
					null,
					null,
					this.ResponseUri,
					null);
			}
			return retval;
		}

		/// <summary>
		/// Gets the response as a string or null if the operation failed.
		/// </summary>
		/// <param name="encoding">Optional encoding used when reading the stream from the response. Defaults to UTF8.</param>
		/// <param name="validateResponseNotNull">Default false. If set to true, this method will throw an Exception if the response object is null</param>
		/// <returns>A string or null.</returns>
		public string GetBodyAsString(Encoding encoding = null, bool validateResponseNotNull = false)
		{
			// With validateResponseNotNull false, a missing or unreadable body returns null
			// instead of throwing.
			using (Stream stream = validateResponseNotNull ? GetBodyAsStreamNotNull() : GetBodyAsStream())
			{
				if (stream == null || !stream.CanRead)
				{
					return null;
				}

				using (StreamReader reader = new StreamReader(stream, encoding ?? Encoding.UTF8))
				{
					return reader.ReadToEnd();
				}
			}
		}

		/// <summary>
		/// Gets the response as a <see cref="JsonBundle"/> or null if the operation failed.
		/// </summary>
		/// <param name="encoding">Optional encoding used when reading the stream from the response. Defaults to UTF8.</param>
		/// <param name="validateResponseNotNull">Default false. If set to true, this method will throw an Exception if the response object is null</param>
		/// <returns>A string or null.</returns>
		public JsonBundle GetBodyAsJsonBundle(Encoding encoding = null, bool validateResponseNotNull = false)
		{
			using (Stream stream = validateResponseNotNull ? GetBodyAsStreamNotNull() : GetBodyAsStream())
			{
				if (stream == null || !stream.CanRead)
				{
					return null;
				}

				using (StreamReader reader = new StreamReader(stream, encoding ?? Encoding.UTF8))
				{
					return JsonBundle.Deserialize(reader.ReadToEnd());
				}
			}
		}

		/// <summary>
		/// Disposes the body stream after writing. streamToWrite stays open and belongs to the
		/// caller.
		/// </summary>
		internal void WriteResponseAndValidateCheckSum(
			Stream streamToWrite,
			string filePathForErrorLogging,
			out byte[] checkSum)
		{
			using (Stream stream = GetBodyAsStreamNotNull())
			{
				WriteResponseAndValidateCheckSum(
					stream,
					this.Headers,
					this.Request.Uri,
					this.Request.Id,
					streamToWrite,
					filePathForErrorLogging,
					out checkSum);
			}
		}

		/// <summary>
		/// Writes the body to streamToWrite, decompressing gzip, and checks it against the content
		/// hashes in the headers. It throws HttpChecksumException when no prepared hash matches.
		/// The target stream is already written when the exception is thrown, so callers must
		/// discard it themselves.
		/// </summary>
		internal static void WriteResponseAndValidateCheckSum(
			Stream streamToRead,
			EltenoHeaderCollection headers,
			Uri requestUri,
			string requestId,
			Stream streamToWrite,
			string filePathForErrorLogging,
			out byte[] checkSum)
		{
			Robustness.ValidateArgumentNotNull("streamToWrite", streamToWrite);

			checkSum = null;

			if (Log.IsDebugEnabled)
			{
				// this block just to do the debug log
				string[] loggingHeaders = new string[]
				{
					"Content-Encoding",
					"Content-Length",
					"Content-MD5",
					"Content-Type",
					"transfer-encoding",
					"Server",
					"Date",
					"Digest"
				};
				Log.Debug(
					"Writing '" + filePathForErrorLogging + "', Response Headers: " + headers.ToString(
						", ",
						h => loggingHeaders.Contains(h, StringComparer.OrdinalIgnoreCase)));
			}

			// Only an exact "gzip" Content-Encoding, compared without regard to case, turns on
			// decompression; any other coding is written through as received.
			bool gZipped = "gzip".Equals(
				headers[HttpResponseHeader.ContentEncoding],
				StringComparison.InvariantCultureIgnoreCase);

			// With chunked transfer or a Vary header naming Accept-Encoding, the server's hash may
			// cover the uncompressed body, so a second hash over the decompressed bytes is
			// prepared only in that case.
			bool chunkedGZipped = gZipped && (("chunked".Equals(
				headers[HttpResponseHeader.TransferEncoding],
				StringComparison.InvariantCultureIgnoreCase)) || (headers[HttpResponseHeader.Vary] != null
				&& headers[HttpResponseHeader.Vary].ToUpperInvariant().ContainsOrdinal("ACCEPT-ENCODING")));

			Dictionary<string, byte[]> hashesFromResponse;
			headers.TryGetResponseContentHashes(out hashesFromResponse);

			// get hash algorithm for the compressed data and checksum, if there is one
			string hash1Name;
			byte[] hash1ToCheckWith;
			// The first hash always sees the raw bytes off the wire. It is null when the headers
			// carry no usable hash, and then the stream is not wrapped.
			using (HashAlgorithm hash1Algorithm = Cryptography.CreateHashAlgorithmProvider(
				hashesFromResponse,
				out hash1Name,
				out hash1ToCheckWith))
			{
				// get hash algorithm from the uncompressed data and checksum, if there is one
				string hash2Name;
				byte[] hash2ToCheckWith;
				// Passing null hashes when the body is not chunked gzip yields no second
				// algorithm, so only the raw-byte hash is ever checked.
				using (HashAlgorithm hash2Algorithm = Cryptography.CreateHashAlgorithmProvider(
					chunkedGZipped ? hashesFromResponse : null,
					out hash2Name,
					out hash2ToCheckWith))
				using (Stream stream1 = hash1Algorithm == null ? streamToRead : new HashStream(streamToRead, hash1Algorithm))
				using (Stream stream2 = gZipped ? new GZipStream(stream1, CompressionMode.Decompress) : stream1)
				using (Stream responseStream = hash2Algorithm == null ? stream2 : new HashStream(stream2, hash2Algorithm))
				{
					// The whole body must be copied before either hash is final, because the hash
					// streams only see bytes as they are read.
					responseStream.CopyTo(streamToWrite);
					streamToWrite.Flush();

					byte[] foundChecksum;
					// A passing raw-byte check wins and its expected value becomes the checksum. A
					// null first algorithm also counts as a pass, so with no usable hash the
					// checksum stays null and no error is raised.
					if (VerifyHashOnStream(
						hash1Algorithm,
						hash1Name,
						hash1ToCheckWith,
						out foundChecksum))
					{
						Log.Debug($"Verified compressed content '{filePathForErrorLogging}' using {hash1Name} ({(hash1ToCheckWith == null ? null : Convert.ToBase64String(hash1ToCheckWith))}), bytes processed = {(stream1 as HashStream)?.BytesWritten ?? -1}");
						checkSum = hash1ToCheckWith;
						return;
					}

					// Reached only when the raw-byte hash existed and did not match. The
					// decompressed-byte hash gets a second chance before the download is rejected.
					if (hash2Algorithm != null)
					{
						if (VerifyHashOnStream(
							hash2Algorithm,
							hash2Name,
							hash2ToCheckWith,
							out foundChecksum))
						{
							Log.Debug($"Verified uncompressed content '{filePathForErrorLogging}' using {hash2Name} ({Convert.ToBase64String(hash2ToCheckWith)}), bytes processed = {(responseStream as HashStream)?.BytesWritten ?? -1}");
							checkSum = hash2ToCheckWith;
							return;
						}
					}

					Log.Error("Failed to verify downloaded file '" + filePathForErrorLogging + "'.");

					// The reported expected value prefers the raw-byte hash. The found value is
					// from whichever check ran last.
					throw new HttpChecksumException(
						hash1ToCheckWith ?? hash2ToCheckWith,
						foundChecksum,
						requestUri,
						requestId);
				}
			}
		}

		/// <summary>
		/// Returns true unless a hash was computed and differs from the expected value. hashFound
		/// is null when nothing was computed.
		/// </summary>
		internal static bool VerifyHashOnStream(
			HashAlgorithm hashAlgorithm,
			string hashAlgorithmName,
			byte[] hashToCheckWith,
			out byte[] hashFound)
		{
			hashFound = null;
			if (hashAlgorithm != null)
			{
				// An MD5 hash is only checked when the server information says its MD5 hashes are
				// correct; otherwise the check is skipped and counts as a pass.
				if (!"MD5".Equals(hashAlgorithmName, StringComparison.OrdinalIgnoreCase) || "MD5".Equals(hashAlgorithmName, StringComparison.OrdinalIgnoreCase) && Servers.GetAnyServerInformation(null).SupportsCorrectMd5Hashes)
				{
					// technically don't know if the hash algorithm will already have done this, but do it just in case.
					hashAlgorithm.TransformFinalBlock(new byte[0], 0, 0);
					hashFound = hashAlgorithm.Hash;
					// A null hash counts as a pass, as does a null or missing algorithm.
					if (hashFound != null
						&& !hashFound.SequenceEqual(hashToCheckWith))
					{
						Log.Info(
							"Failed to verify hash using " + hashAlgorithmName + ", expected " + Convert.ToBase64String(hashToCheckWith) + " was " + Convert.ToBase64String(hashFound) + ").");

						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Gets the header values for <paramref name="header"/> in the <see cref="HttpResponse"/> of the <see cref="EltenoHttpResponse"/>.
		/// </summary>
		/// <param name="header">The <see cref="HttpRequestHeader"/> to get values for.</param>
		/// <returns><see cref="IEnumerable{T}"/> of string values or null if response is invalid or header was not found.</returns>
		public IEnumerable<string> GetHeaderValues(HttpRequestHeader header)
		{
			return this.GetHeaderValues(EltenoHeaderCollection.ToHeaderName(header));
		}

		/// <summary>
		/// Gets comma separated header values for <paramref name="headerName"/> in the <see cref="HttpResponse"/> of the <see cref="EltenoHttpResponse"/>.
		/// </summary>
		/// <param name="headerName">Name of the <see cref="HttpResponseHeader"/> to get values for.</param>
		/// <returns>One string with comma separated values or null if response is invalid or header was not found.</returns>
		public string GetHeaderValue(string headerName)
		{
			var retval = this.GetHeaderValues(headerName);
			// Several values of one header are joined with ", ", so values that contain commas
			// cannot be told apart afterwards.
			return retval != null ? string.Join(", ", retval) : null;
		}

		/// <summary>
		/// Gets comma separated header values for<paramref name="header"/> in the <see cref="HttpResponse"/> of the
		/// <see cref="EltenoHttpResponse"/>.
		/// </summary>
		/// <param name="header">The <see cref="HttpResponseHeader"/> to get values for.</param>
		/// <returns>One string with comma separated values or null if response is invalid or header was not found.</returns>
		public string GetHeaderValue(HttpResponseHeader header)
		{
			return this.GetHeaderValue(EltenoHeaderCollection.ToHeaderName(header));
		}

		/// <summary>
		/// Disposes of the object, not needed if the unmanaged code in the object is disposed
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Disposes of resources. Derived classes which need to dispose of additional resources must add code to
		/// dispose of these resources via the disposing flag being true.
		/// </summary>
		/// <param name="disposing">true if called from Dispose, false if called from the Finalizer</param>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Disposing the response also disposes its request, so the request must not be
				// used after this.
				this.Request?.Dispose();
				if (EltenoHttpClient.IsHttpTraceEnabled)
				{
					Log.Debug($"Response.Dispose({Request?.Uri})|{Request?.Id}");
				}
			}
		}
	}
}
