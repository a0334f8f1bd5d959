/*
 * Streams artifacts to and from an HTTP file service in chunks of at most upperLimit bytes, and
 * deletes or probes them by GUID. BeginUpload returns an UploadStream that buffers writes and
 * hashes each chunk with MD5. It sends a PUT when the buffer fills or on Flush, and a final PUT on
 * Close that carries the persistence flag and timeout. BeginDownload returns a DownloadStream that
 * sends GET requests only when read, each resuming at the count of bytes already returned. Every
 * request comes from CreateRequest, which turns the GUID, optional folder and extension into an
 * encoded resource name on the normalized service URL.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using log4net;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.SPlus
{
	[DoNotUseOutsideAssembly]
	internal class ArtifactManager
	{
		/// <summary>
		/// Write-only, non-seekable stream that sends nothing until the buffer reaches upperLimit,
		/// Flush is called with bytes buffered, or Close sends the final request.
		/// </summary>
		private class UploadStream : Stream
		{
			private ArtifactManager manager;

			private readonly Guid identifier;

			private readonly bool persistent;

			/// <summary>
			/// False until a PUT succeeds; it is sent as the append header, so the first request
			/// starts the file and later ones add to it, and it picks the debug log wording.
			/// </summary>
			private bool firstChunkSent;

			private TimeSpan timeout;

			/// <summary>
			/// hashStream wraps stream, so every byte written is hashed with MD5 as it enters the
			/// buffer; InitStreams replaces all three together after each non-final chunk.
			/// </summary>
			private HashAlgorithm hashAlgorithm;

			private HashStream hashStream;

			private ChunkedMemoryStream stream = new ChunkedMemoryStream();

			private readonly string path;

			private readonly string extension;

			public override bool CanRead => false;

			public override bool CanSeek => false;

			public override bool CanWrite => true;

			public override long Length => throw new NotSupportedException();

			public override long Position
			{
				get
				{
					throw new NotSupportedException();
				}
				set
				{
					throw new NotSupportedException();
				}
			}

			public UploadStream(ArtifactManager manager, Guid identifier, bool persistent, TimeSpan timeout, string path, string extension)
			{
				this.manager = manager;
				this.identifier = identifier;
				this.persistent = persistent;
				this.timeout = timeout;
				this.path = path;
				this.extension = extension;
				InitStreams();
				if (Logger.IsDebugEnabled)
				{
					Logger.DebugFormat("Uploading data for {0}", identifier);
				}
			}

			/// <summary>
			/// A fresh buffer and hash are needed per chunk because Send disposes the previous
			/// three, and each chunk's hash covers only its own bytes.
			/// </summary>
			private void InitStreams()
			{
				stream = new ChunkedMemoryStream();
				hashAlgorithm = Cryptography.CreateHashAlgorithmProvider(Cryptography.HashAlgorithmType.MD5);
				hashStream = new HashStream(stream, hashAlgorithm);
			}

			/// <summary>
			/// Sends only when bytes are buffered, so an explicit Flush can produce a chunk shorter
			/// than upperLimit; with an empty buffer it does nothing.
			/// </summary>
			public override void Flush()
			{
				if (stream.Length > 0)
				{
					Send(closing: false);
				}
			}

			public override int Read(byte[] buffer, int offset, int count)
			{
				throw new NotSupportedException();
			}

			public override long Seek(long offset, SeekOrigin origin)
			{
				throw new NotSupportedException();
			}


			public override void SetLength(long value)
			{
				throw new NotSupportedException();
			}

			public override void Write(byte[] buffer, int offset, int count)
			{
				while (count > 0)
				{
					// Caps each write so the buffer never passes upperLimit. Example: with 2000000
					// bytes buffered and count 200000, the sum reaches 2097152, so 97152 bytes are
					// written, the chunk is sent, and the next pass writes the remaining 102848
					// bytes into the new buffer.
					int bytesToWrite = ((stream.Length + count >= manager.upperLimit) ? ((int)(manager.upperLimit - stream.Length)) : count);
					hashStream.Write(buffer, offset, bytesToWrite);
					offset += bytesToWrite;
					count -= bytesToWrite;
					// After Flush the buffer is new and empty, so the loop continues with what is
					// left; a count of 0 never enters the loop.
					if (stream.Length >= manager.upperLimit)
					{
						Flush();
					}
				}
			}

			/// <summary>
			/// Always sends a closing request, even with nothing buffered; CreateEmptyArtifact
			/// relies on that zero-length request. Setting manager to null makes later Close calls
			/// skip the send.
			/// </summary>
			public override void Close()
			{
				if (manager != null)
				{
					Send(closing: true);
					hashAlgorithm?.Dispose();
					hashStream?.Dispose();
					stream?.Dispose();
					manager = null;
				}
				base.Close();
			}

			/// <summary>
			/// Hashes and sends the current buffer as one PUT, then the using blocks dispose the
			/// buffer and hash. On success it marks the first chunk sent and, unless closing,
			/// starts a new buffer. On failure it logs and rethrows, leaving firstChunkSent
			/// unchanged.
			/// </summary>
			private void Send(bool closing)
			{
				try
				{
					using (hashAlgorithm)
					{
						using (hashStream)
						{
							using (stream)
							{
								hashStream.Flush();
								stream.Flush();
								// Finalizes the MD5 over the bytes written to this chunk; the
								// base64 form goes in the message-hash header.
								hashAlgorithm.TransformFinalBlock(new byte[0], 0, 0);
								byte[] hash = hashAlgorithm.Hash;
								string encodedHash = Convert.ToBase64String(hash);
								// The request is built inside the delegate, and the using block
								// disposes the returned response without reading it.
								using (FunctionClient.ExecuteRequest(delegate
								{
									HttpWebRequest httpWebRequest = manager.CreateRequest(identifier, "PUT", path, extension);
									httpWebRequest.Headers.Add("x-tibco-file-append", firstChunkSent.ToString(CultureInfo.InvariantCulture));
									httpWebRequest.Headers.Add("x-tibco-message-hash", encodedHash);
									httpWebRequest.Headers.Add("x-tibco-data-charset", "UTF-8");
									httpWebRequest.Headers.Add("x-tibco-file-chunk-size", manager.upperLimit.ToString(CultureInfo.InvariantCulture));
									httpWebRequest.ContentLength = stream.Length;
									// Intermediate chunks always ask to persist; only the closing
									// request passes the caller's persistent flag and the timeout
									// in milliseconds, e.g. 30 seconds becomes 30000.
									if (closing)
									{
										httpWebRequest.Headers.Add("x-tibco-file-persist", persistent.ToString(CultureInfo.InvariantCulture));
										httpWebRequest.Headers.Add("x-tibco-file-timeout-milliseconds", timeout.TotalMilliseconds.ToString(CultureInfo.InvariantCulture));
									}
									else
									{
										httpWebRequest.Headers.Add("x-tibco-file-persist", "true");
									}
									// A zero-length chunk, such as closing with nothing written,
									// gets no request body; otherwise the buffer is rewound, since
									// writing left its position at the end.
									if (httpWebRequest.ContentLength != 0L)
									{
										Stream requestStream = httpWebRequest.GetRequestStream();
										stream.Position = 0L;
										stream.CopyTo(requestStream);
										requestStream.Close();
									}
									return httpWebRequest;
								}))
								{
								}
							}
						}
					}
					if (Logger.IsDebugEnabled && !firstChunkSent)
					{
						if (closing)
						{
							Logger.DebugFormat("Sent only chunk for {0} successfully", identifier);
						}
						else
						{
							Logger.DebugFormat("Sent first chunk for {0} successfully", identifier);
						}
					}
					else if (Logger.IsDebugEnabled && closing)
					{
						Logger.DebugFormat("Sent last chunk for {0} successfully", identifier);
					}
					firstChunkSent = true;
					if (!closing)
					{
						InitStreams();
					}
				}
				catch (Exception ex)
				{
					if (Logger.IsDebugEnabled)
					{
						Logger.DebugFormat("Failed sending chunk for {0} {1}", identifier, ex);
					}
					throw;
				}
			}
		}

		/// <summary>
		/// Read-only, non-seekable stream that opens no connection until the first Read;
		/// streamOffset counts the bytes returned so far and is sent as the offset of each new GET.
		/// </summary>
		private class DownloadStream : Stream
		{
			private ArtifactManager manager;

			private readonly Guid identifier;

			private Stream stream;

			private HttpWebResponse response;

			private bool endOfStream;

			private long streamOffset;

			public override bool CanRead => true;

			public override bool CanSeek => false;

			public override bool CanWrite => false;

			public override long Length => throw new NotSupportedException();

			public override long Position
			{
				get
				{
					throw new NotSupportedException();
				}
				set
				{
					throw new NotSupportedException();
				}
			}

			public DownloadStream(ArtifactManager manager, Guid identifier)
			{
				this.manager = manager;
				this.identifier = identifier;
				if (Logger.IsDebugEnabled)
				{
					Logger.DebugFormat("Downloading data from {0}", identifier);
				}
			}

			public override void Flush()
			{
				throw new NotSupportedException();
			}

			public override int Read(byte[] buffer, int offset, int count)
			{
				int passCount = 0;
				while (true)
				{
					// Ends the stream on the third pass of one call. Example: pass 0 finds the
					// current response exhausted and requests again, pass 1 reads 0 bytes from the
					// new one and requests again, and pass 2 sets endOfStream and returns 0. An
					// empty artifact takes the same three passes on the first Read.
					if (passCount++ == 2)
					{
						endOfStream = true;
						if (Logger.IsDebugEnabled)
						{
							Logger.DebugFormat("Reached end of stream for {0}", identifier);
						}
					}
					// A zero count returns 0 without any request; once endOfStream is set, every
					// later Read returns 0.
					if (endOfStream || count == 0)
					{
						break;
					}
					if (stream != null)
					{
						if (streamOffset == 0L && Logger.IsDebugEnabled)
						{
							Logger.DebugFormat("Reading first data block for {0}", identifier);
						}
						int bytesRead = stream.Read(buffer, offset, count);
						// An exhausted response is released before the next GET, so only one
						// response is open at a time.
						if (bytesRead == 0)
						{
							stream.Close();
							stream = null;
							response?.Dispose();
							response = null;
						}
						else
						{
							streamOffset += bytesRead;
							return bytesRead;
						}
					}
					// Asks for the next chunk from streamOffset, so the download continues where
					// the last response stopped.
					response = FunctionClient.ExecuteRequest(delegate
					{
						HttpWebRequest httpWebRequest = manager.CreateRequest(identifier, "GET");
						httpWebRequest.Headers.Add("x-tibco-file-response-type", "chunkedstream");
						httpWebRequest.Headers.Add("x-tibco-data-charset", "UTF-8");
						httpWebRequest.Headers.Add("x-tibco-file-chunk-size", manager.upperLimit.ToString(CultureInfo.InvariantCulture));
						httpWebRequest.Headers.Add("x-tibco-file-offset", streamOffset.ToString(CultureInfo.InvariantCulture));
						return httpWebRequest;
					});
					stream = response.GetResponseStream();
					if (streamOffset == 0L && Logger.IsDebugEnabled)
					{
						Logger.DebugFormat("Creating first stream from {0}", identifier);
					}
				}
				return 0;
			}

			public override long Seek(long offset, SeekOrigin origin)
			{
				throw new NotSupportedException();
			}

			public override void SetLength(long value)
			{
				throw new NotSupportedException();
			}

			public override void Write(byte[] buffer, int offset, int count)
			{
				throw new NotSupportedException();
			}

			public override void Close()
			{
				if (Logger.IsDebugEnabled)
				{
					Logger.DebugFormat("Closing stream from {0}", identifier);
				}
				// The manager check makes a second Close release nothing again.
				if (manager != null)
				{
					if (stream != null)
					{
						stream.Close();
						stream = null;
					}
					if (response != null)
					{
						response.Dispose();
						response = null;
					}
					manager = null;
				}
				base.Close();
			}
		}

		private readonly string serviceUrl;

		private readonly ICredentials credentials;

		/// <summary>
		/// Chunk size in bytes, 2097152 (2 MiB): the most an upload buffer holds before it is sent,
		/// and the value sent as chunk size on uploads and downloads.
		/// </summary>
		private readonly int upperLimit = 2097152;

		private static readonly ILog Logger = LogManager.GetLogger(typeof(ArtifactManager));

		/// <summary>
		/// Without credentials, the value passed on to FunctionClient for each request is null.
		/// </summary>
		public ArtifactManager(string serviceUrl)
			: this(serviceUrl, null)
		{
		}

		public ArtifactManager(string serviceUrl, ICredentials credentials)
		{
			this.serviceUrl = FunctionClient.NormalizeUrl(serviceUrl);
			this.credentials = credentials;
		}

		/// <summary>
		/// No request is made here; the first PUT happens when the returned stream fills, is
		/// flushed or is closed. A leading dot is trimmed, so ".sbdf" and "sbdf" give the same
		/// name, and extension must not be null. artifactPath is e.g. "elteno/&lt;guid&gt;.sbdf"
		/// for path "elteno", or empty when no path is given.
		/// </summary>
		public Stream BeginUpload(Guid identifier, bool persistent, TimeSpan timeout, string path, string extension, out string artifactPath)
		{
			extension = extension.TrimStart('.');
			Stream result = new UploadStream(this, identifier, persistent, timeout, path, extension);
			artifactPath = ((!string.IsNullOrEmpty(path)) ? (path + "/" + identifier.ToString() + "." + extension) : string.Empty);
			return result;
		}

		/// <summary>
		/// Opening and at once disposing the upload stream sends one closing PUT with no body,
		/// persistent and with the given timeout; the identifier is returned unchanged.
		/// </summary>
		public Guid CreateEmptyArtifact(Guid identifier, TimeSpan timeout, string path, string extension, out string artifactPath)
		{
			using (BeginUpload(identifier, persistent: true, timeout, path, extension, out artifactPath))
			{
			}
			return identifier;
		}

		public Stream BeginDownload(Guid identifier)
		{
			return new DownloadStream(this, identifier);
		}

		public bool DeleteArtifact(Guid identifier)
		{
			try
			{
				using (FunctionClient.ExecuteRequest(() => CreateRequest(identifier, "DELETE")))
				{
				}
				if (Logger.IsDebugEnabled)
				{
					Logger.DebugFormat("Deleted artifact {0} successfully", identifier);
				}
				return true;
			}
			catch (WebException ex)
			{
				if (Logger.IsDebugEnabled)
				{
					Logger.DebugFormat("Deleting artifact {0} failed {1}", identifier, ex);
				}
				return false;
			}
		}

		/// <summary>
		/// A completed HEAD means true; a WebException, such as one raised for an error status,
		/// means false.
		/// </summary>
		public bool ArtifactExists(Guid identifier)
		{
			try
			{
				using (FunctionClient.ExecuteRequest(() => CreateRequest(identifier, "HEAD")))
				{
				}
				if (Logger.IsDebugEnabled)
				{
					Logger.DebugFormat("ArtifactExists for {0} succeeded", identifier);
				}
				return true;
			}
			catch (WebException ex)
			{
				if (Logger.IsDebugEnabled)
				{
					Logger.DebugFormat("ArtifactExists for {0} failed {1}", identifier, ex);
				}
				return false;
			}
		}

		private HttpWebRequest CreateRequest(Guid identifier, string method, string path = null, string extension = null)
		{
			if (!string.IsNullOrEmpty(path))
			{
				path += "/";
			}
			if (!string.IsNullOrEmpty(extension))
			{
				extension = "." + extension;
			}
			string arg = "/fsapi/v8/utils/resources/rn?rn=" + WebLink.EncodeUrl("artifact://" + path + identifier.ToString() + extension);
			// Every method except DELETE, compared case-insensitively, gets force=true appended.
			if (string.Compare(method, "DELETE", StringComparison.InvariantCultureIgnoreCase) != 0)
			{
				arg += "&force=true";
			}
			HttpWebRequest httpWebRequest = FunctionClient.CreateWebRequestOnly(serviceUrl, arg, method, credentials);
			httpWebRequest.Method = method;
			// The GUID also travels as a request-guid header, separate from the resource name.
			httpWebRequest.Headers.Add("x-tibco-request-guid", identifier.ToString());
			return httpWebRequest;
		}
	}
}
