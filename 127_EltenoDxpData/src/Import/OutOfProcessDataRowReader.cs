/*
 * Reads data rows from a stream fed by a separate process by wrapping an SbdfDataRowReader and
 * delegating columns, result properties, row moves and resets to it. Every delegated call runs
 * through TryExecute, which turns an IOException into an ImportException. It first tries to read a
 * serialized exception from the error stream, then reports the process exit code, and otherwise
 * reports an unknown error. Disposal always releases the inner reader. It also releases the
 * streams and process when this object owns them.
 */
using Elteno.Dxp.Data.Formats.Sbdf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Formats.Stdf;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Import
{
	/// <summary>
	/// A data row reader that reads data in elteno binary format from the output stream of a separate process.
	/// </summary>
	[DoNotUseOutsideAssembly]
	class OutOfProcessDataRowReader: DataRowReader
	{
		private readonly Subprocess process;
		private readonly Stream inputStream;
		private readonly Stream errorStream;
		/// <summary>
		/// When false, the caller keeps ownership of the streams and process; the negation is
		/// passed to the inner reader's constructor.
		/// </summary>
		private readonly bool ownsStreamsAndProcess;
		private readonly SbdfDataRowReader sbdfReader;
		private DisposeTracker disposeTracker;

		public OutOfProcessDataRowReader(PartialDataLoadReport loadReport, Subprocess process, Stream inputStream,
			Stream errorStream, bool ownsStreamsAndProcess, DataOrigin dataOrigin)
			: base(null, false)
		{
			this.process = process;
			this.inputStream = inputStream;
			this.errorStream = errorStream;

			this.ownsStreamsAndProcess = ownsStreamsAndProcess;
			// The inner reader is created inside TryExecute, so an IOException during its
			// construction is reported the same way as one during reading.
			sbdfReader = TryExecute(() => new SbdfDataRowReader(inputStream, loadReport, dataOrigin, !this.ownsStreamsAndProcess));
			disposeTracker = DisposeTrackerLog<OutOfProcessDataRowReader>.CreateDisposeTracker(DisposeTrackerLogOverhead.Low);
		}

		internal override void DisableReset()
		{
			sbdfReader.DisableReset();
		}

		protected override IEnumerable<DataRowReaderColumn> GetColumnsCore()
		{
			return TryExecute(() => sbdfReader.Columns);
		}

		protected override ResultProperties GetResultPropertiesCore()
		{
			return TryExecute(() => sbdfReader.ResultProperties);
		}

		protected override bool MoveNextCore()
		{
			return TryExecute(() => sbdfReader.MoveNext());
		}

		protected override void ResetCore()
		{
			// Checked here so that a non-seekable stream gets InvalidOperationException before the
			// inner reader is asked to reset.
			if (!inputStream.CanSeek)
			{
				throw new InvalidOperationException("Stream is not seekable.");
			}
			TryExecute(() => sbdfReader.Reset());
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				// The inner reader is disposed before the streams it reads from, which are closed
				// only when owned.
				sbdfReader.Dispose();

				if (ownsStreamsAndProcess)
				{
					inputStream.Dispose();
					errorStream.Dispose();
					process.Dispose();
				}

				DisposeTracker.DisposeAndClear(ref disposeTracker);
			}
		}

		/// <summary>
		/// Only IOException is handled; any other exception from f propagates unchanged.
		/// </summary>
		private void TryExecute([InstantHandle] Action f)
		{
			try
			{
				f();
			}
			catch (IOException e)
			{
				BinaryFormatter formatter = new BinaryFormatter();
				try
				{
					// The error stream is expected to carry a binary-serialized exception. If it
					// does, its message becomes the ImportException's and the original becomes the
					// inner exception.
					var exc = formatter.Deserialize(errorStream) as Exception;
					if (exc != null)
					{
						throw new ImportException(exc.Message, exc);
					}
				}
				catch (SerializationException)
				{
				}
				// Reached when nothing usable was deserialized. An exit code of 255, for example,
				// appears as "255 (0xFF)" in the developer message.
				if (process.HasExited)
				{
					string devMessage = Localization.FormatInvariant(
						"The process reading data has terminated unexpectedly with exit code {0} (0x{0:X})",
						process.ExitCode);
					string userMessage = Localization.Format(
						Resources.Import_ProcessTerminated,
						process.ExitCode);

					throw ExceptionHelper.SetUserMessage(new ImportException(devMessage, e), userMessage, true);
				}
				else
				{
					// The process is still running, so the IOException has no known cause and is
					// wrapped as is.
					throw new ImportException("Unknown error", e);
				}
			}
		}

		private T TryExecute<T>([InstantHandle] Func<T> f)
		{
			T r = default(T);
			// The lambda stores the result in r. If f throws, TryExecute throws too, so the
			// default value is never returned.
			TryExecute(() => r = f());
			return r;
		}
	}
}
