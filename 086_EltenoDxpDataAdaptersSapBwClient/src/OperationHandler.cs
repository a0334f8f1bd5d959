/*
 * Serves one client over a pair of named pipes. A service thread reads a command byte, decodes the
 * request payload that follows, and runs the matching data provider call on a new worker thread.
 * It then goes back to reading at once, so a cancel byte can arrive while an operation runs. An
 * optional watcher thread enforces the operation timeout. A per-operation state object decides
 * whether the worker's result or a timeout error is written, and a cancel request is only passed
 * on while that state is still undecided. Start must be called after construction; Stop closes the
 * streams, disposes the handler and raises Stopped.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using Elteno.Dxp.Data.Adapters.SapBw.Client.Properties;
using Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap;
using static Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Cxx.NativeMethodExecution;
using Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Log;
using Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer;

namespace Elteno.Dxp.Data.Adapters.SapBw.Client
{
	internal class OperationHandler : IDisposable
	{
		private readonly string clientId;
		private readonly long id;
		private readonly DataProvider dataProvider;
		private readonly NamedPipeClientStream requestPipe;
		private readonly NamedPipeClientStream responsePipe;
		private Thread serviceThread;
		private BinaryReader requestReader;
		private BinaryWriter responseWriter;
		private CancellationTokenSource cancellationTokenSource;
		private bool disposed;
		private readonly object thisLock = new object();
		/// <summary>
		/// Replaced for every operation command; Cancel reads this field, so it always targets the
		/// most recent operation.
		/// </summary>
		private OperationState operationState = new OperationState();
		/// <summary>
		/// Shared by all instances: the first handler gets Int64.MinValue and each later one the
		/// next value.
		/// </summary>
		private static long idNumber = Int64.MinValue;

		internal OperationHandler(string clientId, string requestPipeName, string responsePipeName, DataProvider dataProvider)
		{
			this.clientId = clientId;
			this.id = idNumber++;
			this.dataProvider = dataProvider;
			// "." names the local machine; the request pipe is read-only and the response pipe is
			// write-only.
			requestPipe = new NamedPipeClientStream(".", requestPipeName, PipeDirection.In);
			responsePipe = new NamedPipeClientStream(".", responsePipeName, PipeDirection.Out);
		}

		~OperationHandler()
		{
			Dispose(false);
		}

		internal delegate void StoppedEventHandler(OperationHandler sender, EventArgs args);

		internal event StoppedEventHandler Stopped;

		internal long Id
		{
			get
			{
				return id;
			}
		}

		private string Identification
		{
			get
			{
				// For example, client "abc" with the first id gives "abc#-9223372036854775808".
				return clientId + "#" + Id;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		internal void Start(int connectTimeout)
		{
			try
			{
				// Timeouts are in milliseconds. If either connect fails, the failure is only
				// logged, no service thread is started and Stopped is never raised.
				requestPipe.Connect(connectTimeout);
				responsePipe.Connect(connectTimeout);
				requestReader = new BinaryReader(requestPipe);
				responseWriter = new BinaryWriter(responsePipe);
				serviceThread = new Thread(ServiceRequests);
				serviceThread.Start();
			}
			catch(Exception e)
			{
				Logger.Debug("Starting operation handler " + Identification + " failed: " + e);
			}
		}

		internal void ServiceRequests()
		{
			while(true)
			{
				try
				{
					// Blocks until a byte arrives; a closed pipe ends the loop through
					// EndOfStreamException below.
					byte command = requestReader.ReadByte();

					if(Logger.IsDebugEnabled)
					{
						Logger.Debug("Read command byte:" + command);
					}

					switch(command)
					{
						// Cancels the running operation; the service thread writes nothing here,
						// because the worker answers once it sees the cancelled token.
						case 123:
						{
							Cancel();
							break;
						}

						// Shutdown command: acknowledged with a TrueResponse before the handler
						// stops and the loop ends.
						case 127:
						{
							WriteResponse(writer =>
							{
								new TrueResponse().Write(writer);
								writer.Flush();
							}, command);

							Stop();
							return;
						}

						default:
						{
							// Taken under the same lock Cancel uses, so a concurrent cancel sees
							// either the old or the new token source.
							lock(thisLock)
							{
								cancellationTokenSource = new CancellationTokenSource();
								operationState = new OperationState();
							}

							Func<Response> operation = null;
							// Stays 0 unless the request supplies a value, and 0 means no timeout
							// watcher is started.
							int operationTimeout = 0;

							switch(command)
							{
								case 2:
								{
									// Each request constructor reads its own payload from the
									// stream, keeping it aligned for the next command byte. The
									// token is copied into a local so the closure keeps this
									// operation's token after the field is replaced.
									var request = new OpenApplicationServerConnectionRequest(requestReader);
									operationTimeout = request.OperationTimeout;
									CancellationToken token = cancellationTokenSource.Token;
									operation = () => dataProvider.OpenConnection(request, token);
									break;
								}

								case 3:
								{
									var request = new OpenLoadBalancedConnectionRequest(requestReader);
									operationTimeout = request.OperationTimeout;
									CancellationToken token = cancellationTokenSource.Token;
									operation = () => dataProvider.OpenConnection(request, token);
									break;
								}

								case 4:
								{
									var request = new ListCatalogsRequest(requestReader);
									operationTimeout = request.OperationTimeout;
									CancellationToken token = cancellationTokenSource.Token;
									operation = () => dataProvider.ListCatalogs(request, token);
									break;
								}

								case 5:
								{
									var request = new ListCubesRequest(requestReader);
									operationTimeout = request.OperationTimeout;
									CancellationToken token = cancellationTokenSource.Token;
									operation = () => dataProvider.ListCubes(request, token);
									break;
								}

								case 6:
								{
									var request = new LoadMetadataRequest(requestReader);
									operationTimeout = request.OperationTimeout;
									CancellationToken token = cancellationTokenSource.Token;
									operation = () => dataProvider.LoadMetadata(request, token);
									break;
								}

								case 7:
								{
									var request = new ExecuteMdxQueryRequest(requestReader);
									operationTimeout = request.OperationTimeout;
									CancellationToken token = cancellationTokenSource.Token;
									operation = () => dataProvider.ExecuteMdxQuery(request, token);
									break;
								}

								case 8:
								{
									var request = new LoadHierarchyMembersRequest(requestReader);
									operationTimeout = request.OperationTimeout;
									CancellationToken token = cancellationTokenSource.Token;
									operation = () => dataProvider.LoadHierarchyMembers(request, token);
									break;
								}

								case 9:
								{
									var request = new LoadHierarchyMemberChildrenRequest(requestReader);
									operationTimeout = request.OperationTimeout;
									CancellationToken token = cancellationTokenSource.Token;
									operation = () => dataProvider.LoadHierarchyMemberChildren(request, token);
									break;
								}

								case 10:
								{
									var request = new MemberValidationRequest(requestReader);
									operationTimeout = request.OperationTimeout;
									CancellationToken token = cancellationTokenSource.Token;
									operation = () => dataProvider.MemberValidation(request, token);
									break;
								}

								case 11:
								{
									var request = new DetermineHierarchyAllMemberRequest(requestReader);
									operationTimeout = request.OperationTimeout;
									CancellationToken token = cancellationTokenSource.Token;
									operation = () => dataProvider.DetermineHierarchyAllMember(request, token);
									break;
								}

								case 99:
								{
									var request = new ContainsCubeRequest(requestReader);
									operationTimeout = request.OperationTimeout;
									CancellationToken token = cancellationTokenSource.Token;
									operation = () => dataProvider.ContainsCube(request, token);
									break;
								}

								default:
								{
									// Caught by the IOException handler below, which logs the
									// error and stops the handler.
									throw new IOException("Unrecognized header byte " + command + " received");
								}
							}

							// This instance is passed to both the worker and the watcher, so they
							// contend over the same state.
							operationState = new OperationState();

							Thread worker = CreateThread(operationState,
								(state, token) => ExecuteOperation(operation, state, command, token),
								cancellationTokenSource.Token);

							// A negative value falls back to the global default, and zero runs the
							// worker with no timeout.
							if(operationTimeout < 0)
							{
								Logger.Error("OperationTimeout is " + operationTimeout + ". Using a default value.");
								operationTimeout = GlobalSettings.OperationTimeout;
							}

							if(Logger.IsDebugEnabled)
							{
								Logger.Debug("Command byte:" + command + "; OperationTimeout:" + operationTimeout);
							}

							if(operationTimeout == 0)
							{
								worker.Start();
							}
							else
							{
								// The watcher waits up to operationTimeout milliseconds for the
								// worker to finish.
								Thread watcher = CreateThread(operationState,
									state => TimeoutHandler(worker, state, command, operationTimeout));

								worker.Start();
								watcher.Start();
							}

							// The service thread does not wait for the worker, which lets it read
							// a following cancel byte.
							break;
						}
					}
				}
				catch(ObjectDisposedException)
				{
					// The reader was already disposed, as Stop does, so the loop ends without
					// stopping again.
					break;
				}
				catch(InvalidOperationException)
				{
					Stop();
					break;
				}
				catch(EndOfStreamException)
				{
					Stop();
					break;
				}
				catch(IOException e)
				{
					Logger.Error("OperationHandler " + Identification + ": I/O exception when reading a request", e);
					Stop();
					break;
				}
				catch(Exception e)
				{
					Logger.Error("OperationHandler " + Identification + ": Exception in the handler", e);
					Stop();
					break;
				}
			}
		}

		/// <summary>
		/// Both overloads bind the state, and optionally a token, into a parameterless thread
		/// start.
		/// </summary>
		private static Thread CreateThread(OperationState initialState, Action<OperationState, CancellationToken> function, CancellationToken cancellationToken)
		{
			return new Thread(() => function(initialState, cancellationToken));
		}

		private static Thread CreateThread(OperationState initialState, Action<OperationState> function)
		{
			return new Thread(() => function(initialState));
		}

		/// <summary>
		/// Runs on the worker thread and writes exactly one response unless the timeout watcher or
		/// a cancel claimed the state first. A native failure additionally terminates the process.
		/// </summary>
		private void ExecuteOperation(Func<Response> operation, OperationState state, byte command, CancellationToken cancellationToken)
		{
			Response response;
			bool requestExit = false;

			if(Logger.IsDebugEnabled)
			{
				Logger.Debug("OperationHandler " + Identification + ": " + command + " started.");
			}

			try
			{
				response = operation();
				// Turns a cancellation that arrives after the provider returns normally into a
				// CancelResponse.
				cancellationToken.ThrowIfCancellationRequested();

				// Claims the right to write; false means the state has already moved to timed-out
				// or cancelled, so nothing is written.
				if(!state.Write())
				{
					return;
				}
			}
			catch(OperationCanceledException)
			{
				if(Logger.IsDebugEnabled)
				{
					Logger.Debug("OperationHandler " + Identification + ": " + command + " has detected that it is cancelled.");
				}

				// Written without consulting the state, since Cancel already moved it out of
				// Progressing.
				response = new CancelResponse();
			}
			catch(NativeMethodExecutionException e)
			{
				// After this response is written, the process exits with the code below.
				response = new ErrorResponse(e, true);
				Logger.Error("OperationHandler " + Identification + ": An exception was thrown when handling " + command + ". A response will be returned", e);
				requestExit = true;
			}
			catch(Exception e)
			{
				response = new ErrorResponse(e);
				Logger.Error("OperationHandler " + Identification + ": An exception was thrown when handling " + command + ". A response will be returned", e);

				// A generic error is written if this thread claims the state, or if a cancel was
				// requested even though the state is no longer Progressing.
				if(!state.Write() && !cancellationToken.IsCancellationRequested)
				{
					return;
				}
			}

			WriteResponse(writer =>
				{
					response.Write(writer);
					writer.Flush();

					if(Logger.IsDebugEnabled)
					{
						Logger.Debug("OperationHandler " + Identification + ": " + command + " completed.");
					}
				}, command);

			if(requestExit)
			{
				// An optional delay before the process exits.
				if(GlobalSettings.TerminateProcessDelay > 0)
				{
					Thread.Sleep(GlobalSettings.TerminateProcessDelay);
				}

				Environment.Exit(90000);
			}
		}

		private void TimeoutHandler(Thread operationThread, OperationState state, byte command, int operationTimeout)
		{
			// Join returns false if the worker is still running after the timeout. Timeout() then
			// succeeds only if the worker has not yet claimed the write, so only one of them
			// answers.
			if(!operationThread.Join(operationTimeout)&&state.Timeout())
			{
				WriteResponse(writer =>
				{
					ErrorResponse response;

					// Commands 6 and 7 get dedicated messages; any other command number is
					// formatted into a generic timeout message.
					switch(command)
					{
						case 6:
						{
							response = new ErrorResponse(Resources.MetadataLoadingTimedOut);
							break;
						}

						case 7:
						{
							response = new ErrorResponse(Resources.QueryTimedOut);
							break;
						}

						default:
						{
							response = new ErrorResponse(string.Format(CultureInfo.InvariantCulture, Resources.OperationTimedOut, command));
							break;
						}
					}

					response.Write(writer);
					writer.Flush();

					if(Logger.IsDebugEnabled)
					{
						Logger.Debug("OperationHandler " + Identification + ": " + command + " timed out.");
					}
				}, command);
			}
			else
			{
				if(Logger.IsDebugEnabled)
				{
					Logger.Debug("OperationHandler " + Identification + ": Joined worker for " + command);
				}
			}
		}

		/// <summary>
		/// Succeeds only while the current operation is Progressing, so a cancel after a write or
		/// timeout is ignored. Before any operation, the initial state passes this check but the
		/// token source is still null.
		/// </summary>
		private void Cancel()
		{
			if(!operationState.Cancel())
			{
				return;
			}

			lock(thisLock)
			{
				if(cancellationTokenSource == null)
				{
					return;
				}

				cancellationTokenSource.Cancel();
			}
		}

		/// <summary>
		/// May run on the service thread or on a worker or watcher thread through WriteResponse;
		/// failures are logged and swallowed.
		/// </summary>
		private void Stop()
		{
			try
			{
				Logger.Debug("OperationHandler " + Identification + " is stopped");
				Close();
				Dispose();
				RaiseStopped();
			}
			catch(Exception e)
			{
				Logger.Error("OperationHandler " + Identification + ": An exception was thrown during stop", e);
			}
		}

		/// <summary>
		/// Each close ignores ObjectDisposedException, so running Close after disposal does not
		/// throw from here.
		/// </summary>
		private void Close()
		{
			try
			{
				requestReader.Close();
			}
			catch(ObjectDisposedException)
			{
			}

			try
			{
				responseWriter.Close();
			}
			catch(ObjectDisposedException)
			{
			}
		}

		private void RaiseStopped()
		{
			// Subscribers are notified only after the handler has already been disposed.
			if(Stopped != null)
			{
				Stopped(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Runs the write procedure against the shared response writer; the command value is used
		/// only in log text. Disposed or invalid-state writers are logged at debug level, while
		/// other failures stop the handler.
		/// </summary>
		private void WriteResponse(Action<BinaryWriter> procedure, byte? command)
		{
			try
			{
				procedure(responseWriter);
			}
			catch(ObjectDisposedException)
			{
				Logger.Debug("OperationHandler " + Identification + ": Object disposed when writing a response" + (command.HasValue ? " for " + command.Value : string.Empty));
			}
			catch(InvalidOperationException)
			{
				Logger.Debug("OperationHandler " + Identification + ": Inavlid operation when writing a response" + (command.HasValue ? " for " + command.Value : string.Empty));
			}
			catch(IOException e)
			{
				Stop();
				Logger.Error("OperationHandler " + Identification + ": I/O exception when writing a response" + (command.HasValue ? " for " + command.Value : string.Empty), e);
			}
			catch(Exception e)
			{
				Stop();
				Logger.Error("OperationHandler " + Identification + ": Exception when writing a response" + (command.HasValue ? " for " + command.Value : string.Empty), e);
			}
		}

		/// <summary>
		/// Called with false from the finalizer, where managed resources are left alone and only
		/// the flag is set. The service thread is aborted unless it is the caller, in which case
		/// its loop exits on its own.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if(!disposed)
			{
				if(disposing)
				{
					requestPipe.Dispose();
					responsePipe.Dispose();

					if(cancellationTokenSource != null)
					{
						cancellationTokenSource.Dispose();
					}

					if(requestReader != null)
					{
						requestReader.Dispose();
					}

					if(responseWriter != null)
					{
						responseWriter.Dispose();
					}

					if(serviceThread != null && serviceThread.IsAlive && serviceThread != Thread.CurrentThread)
					{
						serviceThread.Abort();
					}
				}

				disposed = true;
			}
		}

		/// <summary>
		/// Ensures only one of Write, Timeout or Cancel succeeds: each moves the state only out of
		/// Progressing, so after the first transition every later call returns false.
		/// </summary>
		private class OperationState
		{
			private State state;

			internal bool Write()
			{
				lock(this)
				{
					if(state == State.Progressing)
					{
						state = State.Writing;
						return true;
					}

					return false;
				}
			}

			internal bool Timeout()
			{
				lock(this)
				{
					if(state == State.Progressing)
					{
						state = State.TimedOut;
						return true;
					}

					return false;
				}
			}

			internal bool Cancel()
			{
				lock(this)
				{
					if(state == State.Progressing)
					{
						state = State.Cancelled;
						return true;
					}

					return false;
				}
			}

			private enum State
			{
				Progressing,
				Writing,
				TimedOut,
				Cancelled
			}
		}
	}
}
