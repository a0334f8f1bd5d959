/*
 * Runs assembly analysis in a separate process and talks to it over two anonymous pipes. The same
 * class plays both roles. On the in-process side, the first constructor starts the subprocess and
 * puts the pipe handles and settings on its command line. It then waits for a ready byte and
 * pushes bindings, referenced files and resolve paths. On the out-of-process side, the args
 * constructor and Execute loop on incoming messages until a disconnect or end of stream. Each
 * message is one MessageId byte, optionally followed by a BinaryFormatter-serialized object array,
 * and each request is answered before the next is sent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ModuleHandling;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Deployment
{
	internal sealed class AssemblyReflectorOutOfProcess : AssemblyReflector, ISubProcess
	{
		private readonly string[] args;
		/// <summary>
		/// Decides whether ReceiveAndProcessMessage serves a request (out-of-process) or decodes a
		/// reply (in-process).
		/// </summary>
		private Role role;
		private readonly Subprocess process;
		private PipeStream outputStream;
		private PipeStream inputStream;
		private readonly SubprocessServiceGlobal subprocessServiceGlobal;
		private readonly SubprocessService subprocessService;
		/// <summary>
		/// Set once the subprocess has reported an Exception; the Exception handler has then
		/// already sent Disconnect, so Dispose does not send another.
		/// </summary>
		private bool execeptionOccurredOnOutOfProcessSide;
		/// <summary>
		/// Out-of-process side only: the resolver passed in through Execute's parameters, reached
		/// solely through reflection by member name.
		/// </summary>
		private object subprocessResolver;
		private MethodInfo subprocessResolverEnableMethod;
		private MethodInfo subprocessResolverDisableMethod;

		public AssemblyReflectorOutOfProcess(Tuple<string, bool>[] binPathFolders, bool as32BitProcess, AssemblyBinding[] specifiedAssemblyBindings,
			List<string> referencedFiles,
			List<string> referencedFilesInOtherPackage, 
			string pathToSubprocessBinaries,
			string assemblyResolveCacheFile = null,
			TargetFramework targetFramework = null,
			IntendedPlatform intendedPlatform = null, bool attachDebugger = false, bool attachSubProcessDebugger = false)
		{
			// The binaries path is handed to the service only when a target framework is given;
			// otherwise null is passed.
			subprocessServiceGlobal = new SubprocessServiceGlobal(new[] { Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) },
																		targetFramework,
																		targetFramework != null ? pathToSubprocessBinaries : null );
			subprocessServiceGlobal.SubprocessTestTimeout = TimeSpan.FromSeconds(180);
			subprocessService = new SubprocessService(subprocessServiceGlobal);
			
			role = Role.InProcessSide;
			if (!subprocessService.Available)
			{
				throw new InvalidOperationException("Failed to start subprocess.");
			}

			Type type = typeof(AssemblyReflectorOutOfProcess);

			// Both pipes are server ends with inheritable handles so the child can open the client
			// ends; outputStream writes to the child and inputStream reads from it.
			this.outputStream = new AnonymousPipeServerStream(PipeDirection.Out, HandleInheritability.Inheritable);
			this.inputStream = new AnonymousPipeServerStream(PipeDirection.In, HandleInheritability.Inheritable);

			// Order matters: Execute reads the debugger flag at index 0, its input handle (this
			// side's output) at 1, its output handle at 2, the platform at 3 and bin folders from
			// 4 on.
			var extraArgs = new List<string>();
			extraArgs.Add(attachSubProcessDebugger.ToString());
			extraArgs.Add(((AnonymousPipeServerStream) this.outputStream).GetClientHandleAsString());
			extraArgs.Add(((AnonymousPipeServerStream) this.inputStream).GetClientHandleAsString());
			extraArgs.Add(intendedPlatform == null ? IntendedPlatform.Windows.ToString() : intendedPlatform.ToString());

			foreach(var binPath in binPathFolders)
				extraArgs.Add(binPath.Item1);
			string error;
			process = as32BitProcess ? 
				subprocessService.StartSubprocess32(type, new Tuple<string,bool>(pathToSubprocessBinaries, false), extraArgs, out error) : 
				subprocessService.StartSubprocess(type,  new Tuple<string, bool>(pathToSubprocessBinaries,false), extraArgs, false, out error);

			if (process == null)
				throw new InvalidOperationException("Could not start external subprocess.");
			if (process.HasExited)
				throw new InvalidOperationException("Subprocess started, but exited immediately.");
			
			((AnonymousPipeServerStream) this.outputStream).DisposeLocalCopyOfClientHandle();
			((AnonymousPipeServerStream) this.inputStream).DisposeLocalCopyOfClientHandle();

			// The first reply should be the ready byte; null means the child sent Exception,
			// Disconnect or closed its pipe.
			var result = this.ReceiveAndProcessMessage();
			if (result == null)
				throw new InvalidOperationException("Subprocess started, but exited before communication begun.");

			// AssemblyBindingOrClosestHigherVersion is used while bindings, referenced files and resolve paths are sent; the
			// cache is then cleared so lookups made under it do not persist once ExactMatch takes over.
			SetAssemblyResolveMatchingStrategy(AssemblyResolver.MatchingStrategy.AssemblyBindingOrClosestHigherVersion); 
			SetDefinedAssemblyBindings(specifiedAssemblyBindings);
			SetReferencedFiles(referencedFiles, referencedFilesInOtherPackage);
			SetImplicitResolvePaths(binPathFolders);
			ClearAssemblyResolveCache();
			SetAssemblyResolveMatchingStrategy(AssemblyResolver.MatchingStrategy.ExactMatch);
		}
		//out of process part
		public AssemblyReflectorOutOfProcess(string[] args)
		{
			this.args = args;
			RunningOutOfProcess = true;
			// Fixes the UI culture of this thread to invariant, so culture-specific resource
			// lookups in the subprocess use the invariant resources.
			System.Globalization.CultureInfo.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;
		}
		public void Execute(object[] parameters)
		{
			// The child's input is the parent's output pipe, which is why the handle added second
			// in the parent's extraArgs is read here.
			this.inputStream = new AnonymousPipeClientStream(PipeDirection.In, args[1]);
			this.outputStream = new AnonymousPipeClientStream(PipeDirection.Out, args[2]);
			// parameters[1] is used only by reflection; ExactMatchForEltenoAssemblies is switched
			// on before any message is handled.
			this.subprocessResolver = parameters[1];
			this.subprocessResolverEnableMethod = subprocessResolver.GetType().GetMethod("Enable");
			this.subprocessResolverDisableMethod = subprocessResolver.GetType().GetMethod("Disable");
			this.subprocessResolver.GetType().GetProperty("ExactMatchForEltenoAssemblies").SetValue(this.subprocessResolver, true);

			var intendedPlatform = IntendedPlatform.Parse(args[3]);

			// Everything after the four fixed arguments is a bin folder, e.g. six args give binPix
			// = { args[4], args[5] }.
			var nOfBasicCmdLineArgs = 4;
			var binPix = new string[args.Length - nOfBasicCmdLineArgs];
			for (var i = nOfBasicCmdLineArgs; i < args.Length; i++)
				binPix[i - nOfBasicCmdLineArgs] = args[i];

			role = Role.OutOfProcessSide;
			ErrorLogFile = Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetCallingAssembly().Location), "Subprocess-exception-log.txt");
			RemoteReflector = CreateRemoteAssemblyReflector(binPix, intendedPlatform);
			// Sends the ready byte that the in-process constructor is blocking on.
			this.SendMessage(MessageId.OutOfProcessSideReadyToReceive);

			// Ends only when a message returns null (Disconnect, end of stream, or Exception with
			// a null error); other failures are reported and the loop keeps reading.
			while (true)
			{
				try
				{
					var args = this.ReceiveAndProcessMessage();
					if (args == null)
						break;
				}
				catch (Exception error)
				{
					// A failure to write the log is ignored so the exception is still sent back.
					try
					{
						using (StreamWriter sw = File.AppendText(this.ErrorLogFile))
						{
							sw.WriteLine("Exception in the while-loop:");
							sw.WriteLine(error.Message);
							sw.Flush();
						}
					}
					catch (Exception)
					{
					}
					// A failure to send is ignored so the loop keeps reading.
					try
					{
						this.SendMessage(MessageId.Exception, error);
					}
					catch (Exception)
					{
					}
				}
			}
		}
		public RemoteAssemblyReflector CreateRemoteAssemblyReflector(string[] binPathFolders, IntendedPlatform intendedPlatform)
		{
			var reflector = new RemoteAssemblyReflector(ErrorLogFile, intendedPlatform);
			reflector.SetAdditionalBinFolders(binPathFolders);
			return reflector;
		}
		internal override AssemblyMetadata Analyze(string filePath, Set<AssemblyName> unresolvedReferences,
			out List<string> reflectionIssues, List<string[]> assemblyList = null, bool noValidation = false)
		{
			if (this.role == Role.InProcessSide)
			{
				// A null assemblyList becomes an empty list, so a list is always serialized at
				// args[1].
				this.SendMessage(MessageId.AnalyzeWithoutExplicitReferences, filePath, assemblyList ?? new List<string[]>(), noValidation);
				var res = this.ReceiveAndProcessMessage();

				// Null comes back only when the pipe ended or the Exception payload was null; a
				// non-null reported error throws ApplicationException inside
				// ReceiveAndProcessMessage instead.
				if(res == null)
					throw new BadImageFormatException(filePath);
			
				// The decoded reply is laid out as { metadata, Set<AssemblyName>, issues };
				// unresolved names are merged into the caller's set.
				var unmanagedReferences = (Set<AssemblyName>) res[1];
				unresolvedReferences.AddRange(unmanagedReferences);
				reflectionIssues = (List<string>) res[2];
				return (AssemblyMetadata) res[0];
			}

			// Out-of-process side: the resolver's ErrorLogFile is cleared while base.Analyze runs
			// locally and set back to the saved value afterwards.
			var currentExceptionLoggingPath = (string)this.subprocessResolver.GetType().GetProperty("ErrorLogFile").GetValue(this.subprocessResolver);
			this.subprocessResolver.GetType().GetProperty("ErrorLogFile").SetValue(this.subprocessResolver, null);
			var meta = base.Analyze(filePath, unresolvedReferences, out reflectionIssues, assemblyList, noValidation);
			this.subprocessResolver.GetType().GetProperty("ErrorLogFile").SetValue(this.subprocessResolver, currentExceptionLoggingPath);
			return meta;
		}

		/// <summary>
		/// Each of these setters is a blocking round trip: send the request, then wait for the
		/// child to echo the same code with no payload.
		/// </summary>
		internal void SetAssemblyResolveMatchingStrategy(AssemblyResolver.MatchingStrategy matchingStrategy)
		{
			this.SendMessage(MessageId.SetAssemblyResolveStrategy, matchingStrategy);
			this.ReceiveAndProcessMessage();
		}

		internal void ClearAssemblyResolveCache()
		{
			this.SendMessage(MessageId.ClearAssemblyResolveCache);
			this.ReceiveAndProcessMessage();
		}

		internal void SetDefinedAssemblyBindings(AssemblyBinding[] specifiedAssemblyBindings)
		{
			this.SendMessage(MessageId.SetDefinedAssemblyBindings, specifiedAssemblyBindings);
			this.ReceiveAndProcessMessage();
		}
		internal void SetReferencedFiles(List<string> referencedFiles, List<string> referencedFilesInOtherPackages)
		{
			this.SendMessage(MessageId.SetReferencedFiles, referencedFiles, referencedFilesInOtherPackages);
			this.ReceiveAndProcessMessage();
		}

		internal void SetImplicitResolvePaths(Tuple<string, bool>[] resolvePaths)
		{
			// Only paths whose flag is false are sent, e.g. ("a", false), ("b", true) yields
			// ["a"].
			var paths = new List<string>();
			foreach (var path in resolvePaths)
			{
				if (! path.Item2)
					paths.Add(path.Item1); 
			}
			this.SendMessage(MessageId.SetImplicitResolvePaths, paths);
			this.ReceiveAndProcessMessage();
		}

		private enum MessageId : byte
		{
			OutOfProcessSideReadyToReceive = 0,
			AnalyzeWithoutExplicitReferences,
			SetDefinedAssemblyBindings,
			SetReferencedFiles,
			SetAssemblyResolveStrategy,
			ClearAssemblyResolveCache,
			SetImplicitResolvePaths,
			Disconnect = 10,
			Exception = 11,
			EndOfStream = 255
		};

		/// <summary>
		/// The args array is written only when non-empty, so a receiver must know from the code and
		/// its role whether to deserialize; serialization IOExceptions go through TryExecute.
		/// </summary>
		private void SendMessage(MessageId message, params object[] args)
		{

			var binFmt = new BinaryFormatter();
			this.outputStream.WriteByte((byte) message);
			if (args.Length != 0)
			{
				this.TryExecute(() => binFmt.Serialize(this.outputStream, args));
			}
		}

		/// <summary>
		/// Returns an empty array to carry on, a three-element array for an Analyze reply, or null
		/// once the connection has ended.
		/// </summary>
		private object[] ReceiveAndProcessMessage()
		{
			var binFmt = new BinaryFormatter();
			// When the pipe is closed, ReadByte returns -1, which in the default unchecked context
			// casts to 255, i.e. EndOfStream.
			var code = (MessageId) this.inputStream.ReadByte();
			switch (code)
			{
				case MessageId.AnalyzeWithoutExplicitReferences:
				{
					if (this.role == Role.OutOfProcessSide)
					{
						var args = (object[]) binFmt.Deserialize(this.inputStream);
						var filePath = (string)args[0];
						var assemblyList = (List<string[]>) args[1];
						var noValidation = (bool) args[2];

						var unresolvedReferences = new Set<AssemblyName>();
						// With role OutOfProcessSide this call takes the local branch and runs
						// base.Analyze.
						var meta = this.Analyze(filePath, unresolvedReferences, out var reflectionIssues, 
							                                   assemblyList, noValidation);
						// On null metadata the child logs and sends Exception; the parent then
						// throws and replies Disconnect, which ends this side's loop on its next
						// read.
						if (meta == null)
						{
							try
							{
								using (StreamWriter sw = File.AppendText(this.ErrorLogFile))
								{
									sw.WriteLine("Metadata returned was null in AssemblyReflectorOutOfProcess.Analyze:");
									sw.WriteLine("FilePath: " + filePath);
									sw.Flush();
								}
							}
							catch 
							{
							}

							this.SendMessage(MessageId.Exception, new BadImageFormatException(filePath));
							return Array.Empty<object>();
						}

					
						// Unresolved names travel as FullName strings and are rebuilt with new
						// AssemblyName on the in-process side.
						var unresolvedReferencesStr = new Set<string>();
						foreach (var u in unresolvedReferences)
							unresolvedReferencesStr.Add(u.FullName);

						this.SendMessage(code, meta, unresolvedReferencesStr, reflectionIssues);
						return Array.Empty<object>();

					}
					else
					{
						// In-process side: decodes the child's reply into the layout Analyze
						// expects.
						var reply = (object[]) binFmt.Deserialize(this.inputStream);
						var meta = (AssemblyMetadata) reply[0];
						var unresolvedReferencesStr = (Set<string>) reply[1];
						var issues = (List<string>) reply[2];

						var unresolvedReferences = new Set<AssemblyName>();
						foreach (var u in unresolvedReferencesStr)
							unresolvedReferences.Add(new AssemblyName(u));
						return new object[] {meta, unresolvedReferences, issues};

					}


				}

				case MessageId.SetDefinedAssemblyBindings:
				{
					if (this.role == Role.OutOfProcessSide)
					{
						var atts = (object[]) binFmt.Deserialize(inputStream);
						var assemblyAttributes = (AssemblyBinding[]) atts[0];
						this.RemoteReflector.AddAssemblyBindings(assemblyAttributes);
						// The acknowledgement is the bare code byte, with no payload.
						this.SendMessage(code);
					}
					// On the in-process side this case consumes only the acknowledgement byte,
					// since nothing follows it.
					return Array.Empty<object>();
				}

				case MessageId.SetReferencedFiles:
				{
					if (this.role == Role.OutOfProcessSide)
					{
						var atts = (object[]) binFmt.Deserialize(inputStream);
						var referencedFiles = (List<string>) atts[0];
						var referencedFilesInOtherPackages = (List<string>) atts[1];
						this.RemoteReflector.AddReferencedFiles(referencedFiles, referencedFilesInOtherPackages);
						this.SendMessage(code);
					}
					return Array.Empty<object>();
				}

				case MessageId.SetAssemblyResolveStrategy:
				{
					if (this.role == Role.OutOfProcessSide)
					{
						var atts = (object[]) binFmt.Deserialize(inputStream);
						var matchingStrategy = (AssemblyResolver.MatchingStrategy) atts[0];
						RemoteReflector.AssemblyResolver.AssemblyResolveMatchingStrategy = matchingStrategy;
						this.SendMessage(code);
					}
					return Array.Empty<object>();
				}

				case MessageId.ClearAssemblyResolveCache:
				{
					if (this.role == Role.OutOfProcessSide)
					{
						RemoteReflector.AssemblyResolver.ClearAssemblyResolveCache();
						this.SendMessage(code);
					}
					return Array.Empty<object>();
				}

				case MessageId.SetImplicitResolvePaths:
				{
					if (this.role == Role.OutOfProcessSide)
					{
						var arr = (object[])binFmt.Deserialize(inputStream);
						var resolvePaths = (List<string>) arr[0];
						RemoteReflector.AddImplicitResolvePaths(resolvePaths);
						this.SendMessage(code);
					}
					return Array.Empty<object>();
				}

				case MessageId.Exception:
					// The payload is the one-element array from SendMessage(Exception, error);
					// Disconnect is sent back first so the child's loop stops, and the flag keeps
					// Dispose from sending it again.
					var error = (Exception)((object[])binFmt.Deserialize(inputStream))[0];
					SendMessage(MessageId.Disconnect);
					this.execeptionOccurredOnOutOfProcessSide = true;
					if (error != null)
						throw new ApplicationException("Failed to analyze file " + error.Message);
					return null;
				case MessageId.Disconnect:
					this.inputStream.Close();
					this.outputStream.Close();
					return null;
				case MessageId.EndOfStream:
					this.inputStream.Close();
					this.outputStream.Close();
					return null;
				// The ready byte and any unknown code carry no payload and just continue.
				case MessageId.OutOfProcessSideReadyToReceive:
				default:
					return Array.Empty<object>();
			}
		}

		/// <summary>
		/// IOExceptions from f stop here: on the in-process side an exited child turns them into
		/// InvalidOperationException; otherwise, and on the out-of-process side, they are not
		/// rethrown.
		/// </summary>
		private void TryExecute([InstantHandle] Action f)
		{
			try
			{
				f();
			}
			catch (IOException e)
			{
				if (this.role == Role.InProcessSide)
					CheckProcessExited(e);
			}
		}
		private void CheckProcessExited(IOException e)
		{
			if (this.process.HasExited)
			{
				throw new InvalidOperationException("Unknown error", e);
			}
		}

		/// <summary>
		/// Disconnect is sent only while the pipe is connected and no Exception exchange has
		/// already sent it; process and subprocessServiceGlobal are null on the out-of-process
		/// side, hence the null checks.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (!disposing)
				return;
			if (outputStream.IsConnected && !execeptionOccurredOnOutOfProcessSide)
			{
				SendMessage(MessageId.Disconnect);
			}

			inputStream?.Dispose();
			outputStream?.Dispose();
			process?.Dispose();
			subprocessServiceGlobal?.Dispose();
		}

		public enum Role
		{
			InProcessSide,
			OutOfProcessSide
		}
	}
}
