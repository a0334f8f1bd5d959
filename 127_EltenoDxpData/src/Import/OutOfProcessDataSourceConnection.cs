/*
 * Runs a data source's prompting and loading in a separate subprocess and talks to it over three
 * anonymous pipes. Each message is one id byte followed by BinaryFormatter payloads. On the host
 * side, Init starts the subprocess lazily and sends the data source and prompt capabilities.
 * GetPromptModelsCore relays prompt models one at a time and answers preview-read and invocation
 * callbacks, and ExecuteQueryCore2 requests the data and hands the pipes and process to a row
 * reader. SubprocessImpl is the other end and reads the same messages in the same order. Host pipe
 * calls go through TryExecute, which turns IO failures into ImportException using an exception
 * from the error pipe or the exit code.
 */
using Settings = Elteno.Dxp.Data.Properties.Settings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Import
{
	using System.Runtime.Serialization;

	using log4net;

	using Elteno.Dxp.Framework.Services;

	[DoNotUseOutsideAssembly]
	internal class OutOfProcessDataSourceConnection : DataSourceConnection
	{
		/// <summary>
		/// Both ends cast raw bytes to this enum, so the members take the values 0, 1, 2 and so on
		/// in listed order. The order must match on both sides. ReadByte returns -1 at end of pipe,
		/// and cast to byte that becomes 255, so a closed pipe reads as EndOfStream.
		/// </summary>
		internal enum MessageId : byte
		{
			None, DataSource, SbdfData, PromptModel, PromptCanceled, Connect, ReadDataDuringPrompting, Invoke, InvocationResult, ExecuteQuery,
			EndOfStream = 255
		}

		/// <summary>
		/// Read once for the whole process. GetMessage turns it into milliseconds, so 30 minutes
		/// becomes 30 * 60 * 1000 = 1,800,000 ms.
		/// </summary>
		private static readonly int messageTimeoutMinutes = Settings.Default.DataImport_LoadOutOfProcessTimeoutMinutes;

		private static readonly ILog log = LogManager.GetLogger(typeof(OutOfProcessDataSourceConnection));

		private readonly DataSourceOutOfProcessExecutionInfo executionInfo;

		private readonly DataSourcePromptMode promptMode;

		/// <summary>
		/// Holds the seekable streams made for preview reads during prompting, which live until
		/// this connection is disposed.
		/// </summary>
		private readonly DisposableCollection toDispose = new DisposableCollection();

		/// <summary>
		/// Null until Init starts the subprocess. ExecuteQueryCore2 sets it back to null once the
		/// row reader takes it over.
		/// </summary>
		private Subprocess process;

		private AnonymousPipeServerStream inputStream;

		private AnonymousPipeServerStream outputStream;

		private AnonymousPipeServerStream errorStream;

		/// <summary>
		/// The last id read by GetMessage. GetPromptModelsCore resets it to None after consuming
		/// the DataSource message, which tells ExecuteQueryCore2 that nothing is pending.
		/// </summary>
		private MessageId lastMessage;

		public OutOfProcessDataSourceConnection(DataSource dataSource, IServiceProvider serviceProvider, DataSourceOutOfProcessExecutionInfo executionInfo, DataSourcePromptMode promptMode)
			: base(dataSource, serviceProvider)
		{
			this.executionInfo = executionInfo;
			this.promptMode = promptMode;
			if (log.IsDebugEnabled)
			{
				log.DebugFormat(
					CultureInfo.InvariantCulture,
					"Creating OutOfProcessDataSourceConnection in mode {0} for data source {1} ({2}). Message timeout: {3} minutes.",
					this.executionInfo.Mode,
					this.DataSource.Name,
					this.DataSource.GetType().FullName,
					messageTimeoutMinutes);
			}
		}

		internal override bool NeedsSingleThreadedAccess()
		{
			return false;
		}

		protected override DataRowReader ExecuteQueryCore2()
		{
			if (log.IsDebugEnabled)
			{
				log.DebugFormat("Executing query for data source {0} ({1})", this.DataSource.Name, this.DataSource.GetType().FullName);
			}

			// Init returns early when the subprocess is already running, so this works both after
			// prompting and on its own.
			this.Init();
			this.SendMessage(MessageId.ExecuteQuery);

			// Nothing has been read yet, so read the next id now. The subprocess sends the
			// DataSource message before it waits for ExecuteQuery.
			if (this.lastMessage == MessageId.None)
			{
				this.GetMessage();
			}

			if (this.lastMessage == MessageId.DataSource)
			{
				// The subprocess's copy of the data source may have changed during prompting, so
				// its settings are copied onto the local instance.
				BinaryFormatter binFmt = new BinaryFormatter();
				DataSource ds = this.TryExecute(() => binFmt.Deserialize(this.inputStream) as DataSource);
				this.DataSource.CopySettings(ds);
				this.GetMessage();
			}

			// Anything but SbdfData here, including DataSource arriving twice, is a protocol
			// error.
			if (this.lastMessage != MessageId.SbdfData)
			{
				throw new InvalidOperationException(Localization.FormatInvariant("Expected data message but got <{0}>", this.lastMessage));
			}

			OutOfProcessDataRowReader result;
			Stream seekableInputStream = null;
			try
			{
				// If wrapping or building the reader fails, only the wrapper made here is
				// disposed; the pipes stay with this connection for Dispose.
				seekableInputStream = SeekableStream.MakeSeekable(this.inputStream, "st3");
				result = new OutOfProcessDataRowReader(this.DataSource.LoadReport, this.process, seekableInputStream, this.errorStream, true, this.DataSource.CreateOrigin());
			}
			catch
			{
				seekableInputStream?.Dispose();
				throw;
			}

			// The process, input pipe and error pipe now belong to the reader. Clearing the fields
			// stops Dispose from closing them under it. The output pipe is closed because no
			// further messages are sent.
			this.process = null;
			this.inputStream = null;
			this.errorStream = null;
			this.outputStream.Dispose();
			this.outputStream = null;

			return result;
		}

		/// <summary>
		/// This is an iterator, so nothing runs until the caller enumerates. Each model is yielded,
		/// and when the caller resumes, the possibly edited model is sent back as PromptModel. The
		/// subprocess stores it and yields its next model. The loop ends at the first id that is
		/// not PromptModel, which is expected to be DataSource.
		/// </summary>
		protected override IEnumerable<object> GetPromptModelsCore()
		{
			if (log.IsDebugEnabled)
			{
				log.DebugFormat("Getting prompt models for data source {0} ({1})", this.DataSource.Name, this.DataSource.GetType().FullName);
			}

			this.Init();
			BinaryFormatter binFmt = new BinaryFormatter();

			while (this.GetMessage() == MessageId.PromptModel)
			{
				object model = this.TryExecute(() => binFmt.Deserialize(this.inputStream));

				// Each callback is a synchronous round trip. The subprocess waits in its inner
				// loop for ReadDataDuringPrompting or Invoke until the model comes back.
				if (model is ICallbackEnabledPromptModel callbackEnabledPromptModel)
				{
					callbackEnabledPromptModel.SetCallbacks(
						new PromptModelCallbacks
						{
							DataReader = maxRows =>
								{
									// Sends maxRows and then the model. The subprocess
									// deserializes them in that order, runs a clone of the data
									// source with this model applied, and reads at most maxRows
									// rows.
									this.SendMessage(MessageId.ReadDataDuringPrompting, maxRows, model);
									if (this.GetMessage() != MessageId.SbdfData)
									{
										throw new InvalidOperationException(Localization.FormatInvariant("Expected data message but got <{0}>", this.lastMessage));
									}

									Stream seekableInputStream = SeekableStream.MakeSeekable(this.inputStream, "st4");
									// The process is still needed for later messages, so the
									// stream is tracked here instead of being handed off.
									this.toDispose.Add(seekableInputStream);
									return new OutOfProcessDataRowReader(this.DataSource.LoadReport, this.process, seekableInputStream, this.errorStream, false, this.DataSource.CreateOrigin());
								},
							Invoker = arg =>
								{
									this.SendMessage(MessageId.Invoke, arg);
									if (this.GetMessage() != MessageId.InvocationResult)
									{
										throw new InvalidOperationException(Localization.FormatInvariant("Expected invocation result message but got <{0}>", this.lastMessage));
									}

									// The subprocess sends SerializableNull in place of a null
									// result, and this maps it back to null.
									object result = this.TryExecute(() => binFmt.Deserialize(this.inputStream));

									// Handle serializable nulls.
									return result is SerializableNull ? null : result;
								}
						});
				}

				yield return model;
				this.SendMessage(MessageId.PromptModel, model);
			}

			// The subprocess sends the updated data source once every prompt request is done.
			if (this.lastMessage == MessageId.DataSource)
			{
				DataSource ds = binFmt.Deserialize(this.inputStream) as DataSource;
				this.DataSource.CopySettings(ds);
				// Reset so that ExecuteQueryCore2 reads the next id itself and does not
				// deserialize a second data source.
				this.lastMessage = MessageId.None;
			}
		}

		/// <summary>
		/// Fields already handed to a row reader are null by now, so they are skipped.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				this.inputStream?.Dispose();
				this.outputStream?.Dispose();
				this.errorStream?.Dispose();
				this.process?.Dispose();
				this.toDispose.Dispose();
			}
		}

		/// <summary>
		/// Called only on timeout or cancellation in GetMessage. It kills the subprocess, waits for
		/// it to exit, and wraps failures from either step as ImportException.
		/// </summary>
		private void ForceStopSubprocess()
		{
			if (this.process == null)
			{
				log.Debug("There is no subprocess to stop.");
				return;
			}

			try
			{
				log.Debug("Forcibly stopping the subprocess.");

				this.process.Kill();
				this.process.WaitForExit();

				log.DebugFormat("Process exited with code {0}.", this.process.ExitCode);
			}
			catch (InvalidOperationException ex)
			{
				throw new ImportException(@"Failed to forcibly stop the subprocess.", ex);
			}
			catch (Win32Exception ex)
			{
				throw new ImportException(@"Failed to forcibly stop the subprocess.", ex);
			}
		}

		/// <summary>
		/// Reads one id byte asynchronously and waits at most the configured timeout. If the wait
		/// times out, Wait returns false. If the user cancels, Wait throws
		/// OperationCanceledException. Both cases kill the subprocess. A zero-byte read or id 255
		/// throws EndOfStreamException, which is an IOException, so TryExecute then looks for a
		/// remote exception or exit code.
		/// </summary>
		private MessageId GetMessage()
		{
			return this.TryExecute(() =>
				{
					using (ProgressService.CreateCurrentProgressCancellationToken(out CancellationToken cancellationToken))
					{
						int timeoutMilliseconds = messageTimeoutMinutes * 60 * 1000;
						byte[] buffer = new byte[1];
						var readingTask = this.inputStream.ReadAsync(buffer, 0, 1, cancellationToken);
						{
							try
							{
								if (readingTask.Wait(timeoutMilliseconds, cancellationToken))
								{
									if (readingTask.Result == 0)
									{
										throw new EndOfStreamException();
									}

									this.lastMessage = (MessageId)buffer[0];

									if (this.lastMessage == MessageId.EndOfStream)
									{
										throw new EndOfStreamException();
									}

									return this.lastMessage;
								}

								log.DebugFormat("Get message from subprocess timed out after {0} minutes. The subprocess will be stopped.", messageTimeoutMinutes);
								this.ForceStopSubprocess();
								throw new ImportException("Get message from subprocess timed out.");
							}
							catch (OperationCanceledException)
							{
								log.Debug("Get message from subprocess was canceled. The subprocess will be stopped.");
								this.ForceStopSubprocess();
								throw new ProgressCanceledException(@"Get message from subprocess was canceled.");
							}
						}
					}
				});
		}

		/// <summary>
		/// Writes the id byte, then serializes each argument in order and flushes. The receiver
		/// must deserialize the same number of objects in the same order; Connect, for example,
		/// carries the prompt mode and then the capability list.
		/// </summary>
		private void SendMessage(MessageId message, params object[] args)
		{
			BinaryFormatter binFmt = new BinaryFormatter();
			this.TryExecute(() =>
				{
					this.outputStream.WriteByte((byte)message);
					foreach (object arg in args)
					{
						binFmt.Serialize(this.outputStream, arg);
					}

					this.outputStream.Flush();
				});
		}

		/// <summary>
		/// Subprocess availability is checked on every call, even when a subprocess is already
		/// running.
		/// </summary>
		private void Init()
		{
			SubprocessService subprocessService = this.ServiceProvider.GetService<SubprocessService>();
			if (!subprocessService.Available)
			{
				throw new InvalidOperationException();
			}

			if (this.process != null)
			{
				return;
			}

			if (log.IsDebugEnabled)
			{
				log.DebugFormat("Initializing connection for data source {0} ({1})", this.DataSource.Name, this.DataSource.GetType().FullName);
			}

			// The subprocess gets the client handles in the order output, input, error and opens
			// them as its input, output and error, so the order must stay as it is.
			this.outputStream = new AnonymousPipeServerStream(PipeDirection.Out, HandleInheritability.Inheritable);
			this.inputStream = new AnonymousPipeServerStream(PipeDirection.In, HandleInheritability.Inheritable);
			this.errorStream = new AnonymousPipeServerStream(PipeDirection.In, HandleInheritability.Inheritable);
			List<string> commandLineArgs = new List<string>
			{
				this.outputStream.GetClientHandleAsString(),
				this.inputStream.GetClientHandleAsString(),
				this.errorStream.GetClientHandleAsString()
			};

			if (Settings.Default.DataImport_DebugLoadOutOfProcess)
			{
				commandLineArgs.Add(@"-debug");
			}

			string err;
			switch (this.executionInfo.Mode)
			{
				case DataSourceOutOfProcessExecutionMode.Only32Bit:
					this.process = subprocessService.StartSubprocess32(typeof(SubprocessImpl), commandLineArgs, out err);
					break;
				case DataSourceOutOfProcessExecutionMode.SameBitnessAsHostProcess:
					this.process = subprocessService.StartSubprocess(typeof(SubprocessImpl), commandLineArgs, false, out err);
					break;
				default:
					throw new InvalidOperationException();
			}

			if (this.process == null)
			{
				if (log.IsDebugEnabled)
				{
					log.DebugFormat("Starting subprocess failed for data source {0} ({1}): {2}", this.DataSource.Name, this.DataSource.GetType().FullName, err);
				}

				throw new ImportException(err);
			}

			log.Debug("Subprocess connected");

			// Releases the host's copies of the client handles. The subprocess then holds the only
			// ones, so host reads see end of stream once it exits.
			this.outputStream.DisposeLocalCopyOfClientHandle();
			this.inputStream.DisposeLocalCopyOfClientHandle();
			this.errorStream.DisposeLocalCopyOfClientHandle();
			this.SendMessage(MessageId.DataSource, this.DataSource);
			IPromptUserService pus = this.ServiceProvider.GetService<IPromptUserService>();
			// Pairs each prompt model type's full name with whether the local prompt service can
			// show it, or false when there is no such service. The subprocess answers CanPrompt
			// only from this list.
			List<Tuple<string, bool>> canPrompt = this.executionInfo.PromptModelTypes.Select(typ =>
				new Tuple<string, bool>(typ.FullName, pus != null && pus.CanPrompt(typ))).ToList();
			this.SendMessage(MessageId.Connect, this.promptMode, canPrompt);

			if (log.IsDebugEnabled)
			{
				log.DebugFormat("Done initializing connection for data source {0} ({1})", this.DataSource.Name, this.DataSource.GetType().FullName);
			}
		}

		/// <summary>
		/// Only IOException is handled, and other exceptions pass through unchanged. It first tries
		/// to read an exception the subprocess serialized on the error pipe and rethrows it as
		/// ImportException. A SerializationException from that read is ignored, and so is any
		/// object that is not an Exception. After that it reports an exited process with its exit
		/// code and a user message, and otherwise throws "Unknown error".
		/// </summary>
		private void TryExecute([InstantHandle] Action action)
		{
			try
			{
				action();
			}
			catch (IOException ex)
			{
				if (log.IsDebugEnabled)
				{
					string msg = Localization.FormatInvariant("IO exception for data source {0} ({1})", this.DataSource.Name, this.DataSource.GetType().FullName);
					log.Debug(msg, ex);
				}

				BinaryFormatter binFmt = new BinaryFormatter();
				try
				{
					if (binFmt.Deserialize(this.errorStream) is Exception remoteException)
					{
						if (log.IsDebugEnabled)
						{
							string msg = Localization.FormatInvariant("Exception from background process for data source {0} ({1})", this.DataSource.Name, this.DataSource.GetType().FullName);
							log.Debug(msg, remoteException);
						}

						throw new ImportException(remoteException.Message, remoteException);
					}
				}
				catch (SerializationException)
				{
				}

				if (this.process.HasExited)
				{
					ImportException terminatedException = new ImportException(Localization.FormatInvariant("The process reading data has terminated unexpectedly with exit code {0}", this.process.ExitCode));
					if (log.IsDebugEnabled)
					{
						string msg = Localization.FormatInvariant(
							"The process reading data for data source {0} ({1}) has terminated unexpectedly with exit code {2}",
							this.DataSource.Name,
							this.DataSource.GetType().FullName,
							this.process.ExitCode);
						log.Debug(msg, terminatedException);
					}

					string userMessage = Localization.Format(Resources.Import_ProcessTerminated, this.process.ExitCode);
					throw ExceptionHelper.SetUserMessage(terminatedException, userMessage, true);
				}

				throw new ImportException("Unknown error", ex);
			}
		}

		/// <summary>
		/// The action either assigns result or throws, so the default value is never returned from
		/// a successful call.
		/// </summary>
		private T TryExecute<T>([InstantHandle] Func<T> func)
		{
			T result = default(T);
			this.TryExecute(() =>
				{
					result = func();
				});
			return result;
		}

		/// <summary>
		/// The subprocess entry point, whose constructor runs the whole session. It expects three
		/// pipe handles and an optional "-debug" fourth argument.
		/// </summary>
		[DoNotUseOutsideAssembly]
		[UsedImplicitly]
		internal class SubprocessImpl
		{
			[UsedImplicitly]
			public SubprocessImpl(string[] args)
			{
				if (args.Length < 3)
				{
					throw new InvalidOperationException(@"Bad argument list");
				}

				if (args.Length > 3 && @"-debug".Equals(args[3], StringComparison.OrdinalIgnoreCase))
				{
					Debugger.Launch();
				}

				BinaryFormatter binFmt = new BinaryFormatter();

				// Handle order matches Init: the host's output pipe is this side's input.
				using (AnonymousPipeClientStream inputStream = new AnonymousPipeClientStream(PipeDirection.In, args[0]))
				using (AnonymousPipeClientStream outputStream = new AnonymousPipeClientStream(PipeDirection.Out, args[1]))
				using (AnonymousPipeClientStream errorStream = new AnonymousPipeClientStream(PipeDirection.Out, args[2]))
				using (BinaryWriter writer = new BinaryWriter(outputStream))
				{
					try
					{
						MessageId msg = (MessageId)(byte)inputStream.ReadByte();
						if (msg != MessageId.DataSource)
						{
							throw new InvalidOperationException(Localization.FormatInvariant("Unexpected message <{0}>, expected <{1}>", msg, MessageId.DataSource));
						}

						DataSource ds = binFmt.Deserialize(inputStream) as DataSource;
						if (ds == null)
						{
							throw new InvalidOperationException(@"Not a data source");
						}

						msg = (MessageId)(byte)inputStream.ReadByte();
						if (msg != MessageId.Connect)
						{
							throw new InvalidOperationException(Localization.FormatInvariant("Unexpected message <{0}>, expected <{1}>", msg, MessageId.Connect));
						}

						if (!(binFmt.Deserialize(inputStream) is DataSourcePromptMode promptMode))
						{
							throw new InvalidOperationException(@"Not a prompt mode");
						}

						if (!(binFmt.Deserialize(inputStream) is List<Tuple<string, bool>> canPromptList))
						{
							throw new InvalidOperationException(@"Not a prompt model type list");
						}

						OutOfProcessDataSourceServiceProvider sp =
							new OutOfProcessDataSourceServiceProvider(new OutOfProcessDataSourcePromptUserService(canPromptList.ToDictionary(t => t.Item1, t => t.Item2)));

						// The connection sees only the prompt service, through a provider that
						// knows no other service.
						using (var conn = ds.ConnectOutOfProcess(sp, promptMode))
						{
							// For each prompt request, the model is sent, and then requests are
							// served until the host returns the model or cancels.
							foreach (SerializablePromptRequest promptRequest in conn.GetPromptModels())
							{
								outputStream.WriteByte((byte)MessageId.PromptModel);
								binFmt.Serialize(outputStream, promptRequest.PromptModel);
								outputStream.Flush();

								for (;;)
								{
									msg = (MessageId)(byte)inputStream.ReadByte();

									if (msg == MessageId.PromptCanceled)
									{
										// Returning disposes the pipes, and the host's next read
										// then fails as end of stream.
										return;
									}

									if (msg == MessageId.ReadDataDuringPrompting)
									{
										int maxRows = (int)binFmt.Deserialize(inputStream);
										object model = binFmt.Deserialize(inputStream);
										// Previews run on a clone, so the edited model is not
										// applied to the data source that is sent back later.
										var clone = ds.Clone();
										clone.ApplyPromptModel((ICallbackEnabledPromptModel)model);

										using (var innerConn = clone.ConnectOutOfProcess(sp, DataSourcePromptMode.None))
										{
											outputStream.WriteByte((byte)MessageId.SbdfData);
											innerConn.ExecuteQuery(new QueryResultWriter(writer), maxRows);
										}
									}
									else if (msg == MessageId.Invoke)
									{
										object arg = binFmt.Deserialize(inputStream);

										// Can return null.
										object result = promptRequest.Invoke(arg);

										outputStream.WriteByte((byte)MessageId.InvocationResult);

										// Need to support serializing null results.
										binFmt.Serialize(outputStream, result ?? new SerializableNull());
										outputStream.Flush();
									}
									else
									{
										// The returned model replaces the request's model, and the
										// break lets enumeration move on to the next request.
										if (msg == MessageId.PromptModel)
										{
											promptRequest.PromptModel = binFmt.Deserialize(inputStream);
										}
										else
										{
											string errMsg = Localization.FormatInvariant(
												"Unexpected message <{0}>, expected one of <{1}>, <{2}>, <{3}>, <{4}>",
												msg,
												MessageId.PromptModel,
												MessageId.PromptCanceled,
												MessageId.ReadDataDuringPrompting,
												MessageId.Invoke);

											// Protocol errors go to the error pipe, where the
											// host's TryExecute reads them after its pipe read
											// fails.
											binFmt.Serialize(errorStream, new InvalidOperationException(errMsg));
											return;
										}

										break;
									}
								}
							}

							outputStream.WriteByte((byte)MessageId.DataSource);
							binFmt.Serialize(outputStream, ds);

							msg = (MessageId)(byte)inputStream.ReadByte();
							// EndOfStream also covers the host closing its output pipe without
							// asking for data, because ReadByte's -1 becomes 255.
							if (msg == MessageId.ExecuteQuery)
							{
								outputStream.WriteByte((byte)MessageId.SbdfData);
								conn.ExecuteQuery(new QueryResultWriter(writer), int.MaxValue);
							}
							else if (msg != MessageId.EndOfStream)
							{
								string errMsg = Localization.FormatInvariant("Unexpected message <{0}>, expected <{1}>", msg, MessageId.ExecuteQuery);
								binFmt.Serialize(errorStream, new InvalidOperationException(errMsg));
								return;
							}
						}
					}
					catch (Exception ex)
					{
						// The data pipes are closed first so that a host read fails with an IO
						// error and then picks up the exception from the error pipe. Failures
						// while reporting are swallowed.
						try
						{
							inputStream.Close();
							outputStream.Close();
							binFmt.Serialize(errorStream, ex);
						}
						catch (Exception)
						{
						}
					}
				}
			}
		}

		/// <summary>
		/// Marker sent in place of a null invocation result.
		/// </summary>
		[Serializable]
		private sealed class SerializableNull
		{
		}

		/// <summary>
		/// The subprocess cannot prompt directly. It only answers CanPrompt from the host's list,
		/// and prompts must go back as yielded models.
		/// </summary>
		private sealed class OutOfProcessDataSourcePromptUserService : IPromptUserService
		{
			private readonly Dictionary<string, bool> promptModelTypes;

			public OutOfProcessDataSourcePromptUserService(Dictionary<string, bool> promptModelTypes)
			{
				this.promptModelTypes = promptModelTypes;
			}

			public PromptResult Prompt(object promptModel, Type modelType)
			{
				throw new NotSupportedException(@"Prompting in out of process data sources must use the pattern to yield prompt models.");
			}

			public bool IsPromptSupported()
			{
				return false;
			}

			public bool CanPrompt(Type modelType)
			{
				if (this.promptModelTypes.TryGetValue(modelType.FullName, out bool res))
				{
					return res;
				}

				// A type missing from the host's list is treated as an error, not as "cannot
				// prompt".
				throw new InvalidOperationException(@"Prompt model type not listed.");
			}

			/// <summary>
			/// Like direct prompting, running custom prompt scripts is rejected in the subprocess.
			/// </summary>
			public void ExecuteCustomScript(Action action)
			{
				throw new NotSupportedException(@"Custom scripts cannot prompt in out of process data sources.");
			}
		}

		/// <summary>
		/// Serves only IPromptUserService and returns null for every other service type.
		/// </summary>
		private sealed class OutOfProcessDataSourceServiceProvider : IServiceProvider
		{
			private readonly OutOfProcessDataSourcePromptUserService promptUserService;

			public OutOfProcessDataSourceServiceProvider(OutOfProcessDataSourcePromptUserService promptUserService)
			{
				this.promptUserService = promptUserService;
			}

			public object GetService(Type serviceType)
			{
				if (serviceType.Equals(typeof(IPromptUserService)))
				{
					return this.promptUserService;
				}

				return null;
			}
		}
	}

	/// <summary>
	/// Adds no members to its base. It is marked serializable and not persisted.
	/// </summary>
	[Serializable]
	[NotPersisted]
	internal sealed class RichExcel2PromptModelWrapper : Excel2PromptModelWrapper
	{
		public RichExcel2PromptModelWrapper(Excel2PromptModel excel2PromptModel)
			: base(excel2PromptModel)
		{
		}
	}
}
