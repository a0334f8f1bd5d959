using System;
using System.IO;
using System.Text;
using Elteno.Dxp.Framework.Properties;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Framework.SignatureTrust
{
	/// <summary>
	/// An ASiC-E container: a zip holding the signed content entry and, when signed, the ASiC
	/// manifest and the detached signature over it (see <see cref="ITrustSignature.WriteToAsice"/>).
	/// </summary>
	internal sealed class AsicContainer
	{
		/// <summary>
		/// The name of the first entry of the container, which holds <see cref="MimeType"/>.
		/// </summary>
		public const string MimeTypeEntryName = "mimetype";

		/// <summary>
		/// The mime type of an ASiC-E container.
		/// </summary>
		public const string MimeType = "application/vnd.etsi.asic-e+zip";

		private readonly ChunkedArray<byte> contentBytes;
		private readonly ITrustSignature signature;

		/// <summary>
		/// Creates a container for the content; a null signature gives an unsigned container.
		/// </summary>
		public AsicContainer(ChunkedArray<byte> contentBytes, ITrustSignature signature)
		{
			Robustness.ValidateArgumentNotNull(nameof(contentBytes), contentBytes);
			this.contentBytes = contentBytes;
			this.signature = signature;
		}

		/// <summary>
		/// The bytes of the signed content entry.
		/// </summary>
		public ChunkedArray<byte> ContentBytes => this.contentBytes;

		/// <summary>
		/// The signature of the content, or null when the container is unsigned.
		/// </summary>
		public ITrustSignature Signature => this.signature;

		/// <summary>
		/// Writes the container as a zip to <paramref name="stream"/>, which is left open.
		/// </summary>
		public void WriteAsiceZip(Stream stream, string contentEntryName)
		{
			Robustness.ValidateArgumentNotNull(nameof(stream), stream);
			Robustness.ValidateArgumentNotNullOrEmptyString(nameof(contentEntryName), contentEntryName);

			using (var writer = new ZipWriter(stream, true))
			{
				using (var mimeTypeStream = writer.Stream4Entry(MimeTypeEntryName))
				{
					byte[] bytes = Encoding.ASCII.GetBytes(MimeType);
					mimeTypeStream.Write(bytes, 0, bytes.Length);
				}

				using (var contentStream = writer.Stream4Entry(contentEntryName))
				{
					this.contentBytes.WriteTo(contentStream);
				}

				this.signature?.WriteToAsice(writer);
			}
		}

		/// <summary>
		/// Reads a container from <paramref name="stream"/>, which is left open. A container
		/// without the content entry, or one that is no zip, gives a result with no container and
		/// an issue.
		/// </summary>
		public static ReadResult TryRead(Stream stream, string contentEntryName)
		{
			Robustness.ValidateArgumentNotNull(nameof(stream), stream);
			Robustness.ValidateArgumentNotNullOrEmptyString(nameof(contentEntryName), contentEntryName);

			try
			{
				using (var reader = new ZipReader(stream, true))
				{
					ChunkedArray<byte> content;
					using (var contentStream = reader.Stream4Entry(contentEntryName))
					{
						if (contentStream == null)
						{
							return new ReadResult(null, Resources.SignatureTrust_TryReadFromAsice_InvalidContent);
						}

						content = ChunkedArray<byte>.FromStream(contentStream);
					}

					ITrustSignature signature = SignatureBytesTrustSignature.TryRead(reader, contentEntryName);
					return new ReadResult(new AsicContainer(content, signature));
				}
			}
			catch (InvalidDataException)
			{
				return new ReadResult(null, Resources.SignatureTrust_TryReadFromAsice_InvalidContent);
			}
			catch (FormatException)
			{
				return new ReadResult(null, Resources.SignatureTrust_TryReadFromAsice_InvalidContent);
			}
		}

		/// <summary>
		/// The outcome of <see cref="TryRead"/>: the container, or null and the issues met.
		/// </summary>
		public sealed class ReadResult
		{
			internal ReadResult(AsicContainer asicContainer, params string[] issues)
			{
				AsicContainer = asicContainer;
				Issues = issues ?? new string[0];
			}

			/// <summary>
			/// The container read, or null when it could not be read.
			/// </summary>
			public AsicContainer AsicContainer { get; }

			/// <summary>
			/// The reasons the container could not be read; empty on success.
			/// </summary>
			public string[] Issues { get; }
		}
	}
}
