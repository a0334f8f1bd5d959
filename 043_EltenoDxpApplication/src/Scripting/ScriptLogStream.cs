using System;
using System.IO;
using System.Text;
using log4net;

namespace Elteno.Dxp.Application.Scripting
{
	/// <summary>
	/// A write-only stream that a script engine prints to: the text is read as UTF-8 and each
	/// complete line goes to the log, prefixed with the script's name.
	/// </summary>
	internal sealed class ScriptLogStream : Stream
	{
		private readonly string scriptName;
		private readonly ILog log;
		private readonly Decoder decoder = new UTF8Encoding(false).GetDecoder();
		private readonly StringBuilder pending = new StringBuilder();
		private long written;

		/// <summary>
		/// Creates a stream that logs what the script <paramref name="scriptName"/> prints to <paramref name="log"/>.
		/// </summary>
		public ScriptLogStream(string scriptName, ILog log)
		{
			this.scriptName = scriptName;
			this.log = log;
		}

		public override bool CanRead => false;

		public override bool CanSeek => false;

		public override bool CanWrite => true;

		public override long Length => written;

		public override long Position
		{
			get { return written; }
			set { throw new NotSupportedException(); }
		}

		/// <summary>
		/// Logs every complete line written so far; a partial line waits for its end or for Flush.
		/// </summary>
		public override void Write(byte[] buffer, int offset, int count)
		{
			var chars = new char[decoder.GetCharCount(buffer, offset, count)];
			decoder.GetChars(buffer, offset, count, chars, 0);
			written += count;

			foreach (char c in chars)
			{
				if (c == '\n')
				{
					LogPending();
				}
				else if (c != '\r')
				{
					pending.Append(c);
				}
			}
		}

		/// <summary>
		/// Logs the partial line that is waiting, if any.
		/// </summary>
		public override void Flush()
		{
			if (pending.Length > 0)
			{
				LogPending();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Flush();
			}
			base.Dispose(disposing);
		}

		public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();

		public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

		public override void SetLength(long value) => throw new NotSupportedException();

		private void LogPending()
		{
			log.Info("[" + scriptName + "] " + pending);
			pending.Clear();
		}
	}
}
