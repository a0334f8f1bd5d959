using System;
using System.IO;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Services.CommunicationUtilities
{
	sealed class Attachment : IDisposable
	{
		Action<Stream> streamWriter = null;
		FileStream fileStream = null;

		string id = string.Empty;
		string contentType = string.Empty;
		
		public Attachment(string filename)
		{
			// The file stays open from construction until Dispose, which closes and deletes it.
			this.fileStream = File.OpenRead(filename);
			this.streamWriter = delegate(Stream destination) {
				fileStream.CopyTo(destination);
			};
		}

		public Attachment(MemoryStream stream)
		{
			Robustness.ValidateArgumentNotNull("stream", stream);
			// CopyTo starts at the current position, so the rewind makes the whole buffer get
			// written on the first WriteData call.
			stream.Position = 0;
			this.streamWriter = stream.CopyTo;
		}

		public Attachment(Action<Stream> streamWriter)
		{
			Robustness.ValidateArgumentNotNull("streamWriter", streamWriter);
			this.streamWriter = streamWriter;
		}
		
		/// <summary>
		/// Gets or sets the id of the content.
		/// </summary>
		public string Id {
			get {
				return id;
			}
			set {
				if (value == null)
					throw new ArgumentNullException("value", "Id cannot be null.");
				id = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the content type of the content.
		/// </summary>
		public string ContentType {
			get {
				return contentType;
			}
			set {
				if (value == null)
					throw new ArgumentNullException("value", "ContentType cannot be null.");
				contentType = value;
			}
		}
		
		/// <summary>
		/// Saves the content to the specified output stream.
		/// </summary>
		/// <param name="stream">The stream to write the content data to.</param>
		public void WriteData(Stream stream)
		{
			if (this.streamWriter == null) {
				throw new ObjectDisposedException("Attachment");
			}
			streamWriter(stream);
		}

		#region IDisposable

		/// <summary>
		/// Calls Dispose(true).
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Disposes the underlying data stream of the content.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (disposing) {
				// Clearing the writer makes any later WriteData call throw
				// ObjectDisposedException.
				this.streamWriter = null;
				if (this.fileStream != null) {
					// The name is read first because the file is deleted only after the handle is
					// closed.
					var tempFile = this.fileStream.Name;
					this.fileStream.Dispose();
					this.fileStream = null;
					InternalIOUtilities.TryDeleteFile(tempFile);
				}
			}
		}

		#endregion
	}
}
