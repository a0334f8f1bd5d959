using System;
using System.IO;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.ApplicationModel
{
	/// <summary>
	/// A stream that passes reads and writes to an inner stream and reports each byte read or written
	/// as one step of the current progress subtask (see <see cref="ProgressService.CurrentProgress"/>).
	/// </summary>
	internal sealed class ProgressIncrementStream : Stream
	{
		private readonly Stream innerStream;

		/// <summary>
		/// Wraps <paramref name="innerStream"/>, which is closed with this stream.
		/// </summary>
		public ProgressIncrementStream(Stream innerStream)
		{
			Robustness.ValidateArgumentNotNull("innerStream", innerStream);
			this.innerStream = innerStream;
		}

		public override bool CanRead => this.innerStream.CanRead;

		public override bool CanSeek => this.innerStream.CanSeek;

		public override bool CanWrite => this.innerStream.CanWrite;

		public override long Length => this.innerStream.Length;

		public override long Position
		{
			get { return this.innerStream.Position; }
			set { this.innerStream.Position = value; }
		}

		public override void Flush()
		{
			this.innerStream.Flush();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			int read = this.innerStream.Read(buffer, offset, count);
			Report(read);
			return read;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			this.innerStream.Write(buffer, offset, count);
			Report(count);
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			return this.innerStream.Seek(offset, origin);
		}

		public override void SetLength(long value)
		{
			this.innerStream.SetLength(value);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.innerStream.Dispose();
			}
			base.Dispose(disposing);
		}

		private static void Report(long amount)
		{
			if (amount > 0)
			{
				// Also checks for cancellation, so a canceled copy stops at the next block.
				ProgressService.CurrentProgress.CheckCancel();
				ProgressService.CurrentProgress.TryReportProgress(amount);
			}
		}
	}
}
