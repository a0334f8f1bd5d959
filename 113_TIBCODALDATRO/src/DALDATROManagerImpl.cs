/*
 * Runs script jobs in long-lived DALDATRO.exe server processes and returns their output and stderr
 * sections as a DALDATROScriptResult. There is one process for each distinct semicolon-separated
 * package string. The manager lets one script through ExecuteScriptCore at a time, reuses or
 * starts the engine keyed by that script's packages, and evicts a random engine when the pool is
 * full. Each engine writes framed jobs to the child's stdin, while async reader callbacks split
 * stdout and stderr into two line queues under one monitor, and blocking ReadLine calls drain
 * them. GetResult must follow SubmitScript, because it consumes the begin/end markers of that job.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace TIBCO.DALDATRO
{
	/// <summary>
	/// Wraps one server process started with a fixed package list; the constructor blocks until the
	/// server reports it has started, failed or crashed.
	/// </summary>
	internal class DALDATROEngine
	{
		/// <summary>
		/// Guards both queues and is the monitor that the reader callbacks pulse and that ReadLine
		/// waits on.
		/// </summary>
		private object m_queueLock = new object();
		private Queue<string> m_outputQueue = new Queue<string>();
		private Queue<string> m_errorQueue = new Queue<string>();

		private string m_packages;
		private Process m_process;

		public DALDATROEngine (string daldatroHome, string packages, string libraryPath)
		{
			m_packages = packages;

			var daldatroProcess = Path.Combine (daldatroHome, "bin", "DALDATRO.exe");
			if (!File.Exists (daldatroProcess))
			{
				throw new ArgumentException ("Invalid DALDATRO directory");
			}

			string arguments = "--server --encoding=UTF-8";

			var initCmd = new StringBuilder ();
			if (!string.IsNullOrWhiteSpace (libraryPath))
			{
				// The library path is a semicolon list, escaped as a single-quoted string and
				// split inside the child, then placed after the user library and before the
				// existing paths.
				initCmd.AppendFormat (".libPaths(c(daldatroUtils::UserLibrary(create=TRUE), strsplit({0}, ';')[[1]], .libPaths()));", DALDATROScript.EscapeString (libraryPath, "'"));
			}
			else
			{
				initCmd.Append (".libPaths(c(daldatroUtils::UserLibrary(create=TRUE), .libPaths()));");
			}

			// Blank entries are skipped, so "a;;b;" loads only a and b, and an empty package
			// string loads nothing.
			foreach (string package in packages.Split (';'))
			{
				if (!string.IsNullOrWhiteSpace (package))
				{
					initCmd.AppendFormat ("library({0});", package);
				}
			}

			var startInfo = new ProcessStartInfo (daldatroProcess, arguments);
			startInfo.EnvironmentVariables ["DALDATRO_HOME"] = daldatroHome;
			startInfo.EnvironmentVariables ["DALDATRO_INIT_EXPR"] = initCmd.ToString ();
			startInfo.CreateNoWindow = true;
			startInfo.WindowStyle = ProcessWindowStyle.Hidden;
			startInfo.UseShellExecute = false;
			startInfo.RedirectStandardInput = true;
			startInfo.RedirectStandardOutput = true;
			startInfo.RedirectStandardError = true;
			startInfo.StandardErrorEncoding = Encoding.UTF8;
			startInfo.StandardOutputEncoding = Encoding.UTF8;

			m_process = Process.Start (startInfo);

			// Handlers are attached before BeginOutputReadLine/BeginErrorReadLine, so every line
			// the child writes reaches a queue.
			m_process.OutputDataReceived += new DataReceivedEventHandler(OutputDataReceived);
			m_process.ErrorDataReceived += new DataReceivedEventHandler(ErrorDataReceived);
			m_process.BeginOutputReadLine();
			m_process.BeginErrorReadLine();

			var stdin = new StreamWriter (m_process.StandardInput.BaseStream, Encoding.UTF8);
			stdin.AutoFlush = true;
			m_stdin = stdin;

			// Wait until a DALDATRO server has been started
			string line;
			// Skips startup lines until the started marker. On an error marker it collects every
			// following line up to the shutdown marker and throws them joined as one message. If
			// the process dies first, ReadLine throws its crash exception instead.
			do
			{
				line = ReadLine ();
				if (line.StartsWith ("@:-- server error"))
				{
					var errorMessages = new List<string> ();
					while (true)
					{
						string error = ReadLine ();
						if (error.StartsWith ("@:-- server shutdown"))
						{
							throw new InvalidOperationException (string.Join ("\n", errorMessages));
						}
						errorMessages.Add (error);
					}
				}
			}
			while (!line.StartsWith("@:-- server started"));
		}

		private StreamWriter m_stdin;

		/// <summary>
		/// Asks the server to shut down and closes stdin; it does nothing if the process has
		/// already exited, and it neither waits for nor kills the process.
		/// </summary>
		public void Dispose ()
		{
			if (IsRunning)
			{
				m_stdin.WriteLine ("@shutdown");
				m_stdin.Close ();
			}
		}

		public string Packages
		{
			get { return m_packages; }
		}

		/// <summary>
		/// If the process has exited, the script is dropped without error, and a following
		/// GetResult returns an empty result.
		/// </summary>
		public void SubmitScript (string script)
		{
			if (IsRunning)
			{
				m_stdin.WriteLine ();
				m_stdin.WriteLine ("@job begin ELTENO");
				m_stdin.WriteLine (script);
				m_stdin.WriteLine ("@job end ELTENO");
			}
		}

		/// <summary>
		/// Reads the stdout block to its end marker, then the stderr block. The stderr lines are
		/// then cut in order into three sections by two markers.
		/// </summary>
		public DALDATROScriptResult GetResult ()
		{
			if (!IsRunning)
			{
				return new DALDATROScriptResult ();
			}

			bool hasBreak;
			var outputs = ReadContent (false, "@:-- ", "ELTENO", out hasBreak);
			var errors = ReadContent (true, "@:-- error ", "ELTENO", out hasBreak);

			// A break marker in the stream yields an empty result, and any partial output read so
			// far is discarded.
			if (hasBreak)
			{
				return new DALDATROScriptResult ();
			}
			else
			{
				// Parse warning messages
				int i = 0;
				var warnings = new List<string> ();
				// Lines before the error-message marker are warnings, minus the "Warning
				// message(s):" header lines; the i++ skips the marker itself. With no marker,
				// every line ends up here and the later loops add nothing.
				for (; i < errors.Count; i++)
				{
					string error = errors [i];
					if (error.StartsWith ("@:- error message "))
					{
						i++;
						break;
					}
					else if (!error.StartsWith ("Warning message:") && !error.StartsWith ("Warning messages:"))
					{
						warnings.Add (error);
					}
				}

				// Parse error message and traceback
				var traceback = new List<string> ();
				// Continues from i: lines up to the traceback marker go to the traceback list, and
				// the marker is excluded.
				for (; i < errors.Count; i++)
				{
					string error = errors [i];
					if (error.StartsWith ("@:- error traceback "))
					{
						i++;
						break;
					}
					else
					{
						traceback.Add (error);
					}
				}

				// Create error message
				// There might be additional error messages beyond 'traceback',
				// so collect those while removing the "No traceback available" message.
				var errorMessage = new List<string> ();
				// Takes everything after the traceback marker except lines starting "No traceback
				// available" in any case. Example: stderr [W1, message marker, E1, traceback
				// marker, T1] gives warnings W1, traceback list E1 and errorMessage T1.
				for (; i < errors.Count; i++)
				{
					string error = errors [i];
					if (!error.StartsWith ("No traceback available", StringComparison.InvariantCultureIgnoreCase))
					{
						errorMessage.Add (error);
					}
				}

				// Each section is joined with \n, so an empty section becomes an empty string.
				return new DALDATROScriptResult (string.Join ("\n", outputs), string.Join ("\n", warnings), string.Join ("\n", traceback), string.Join ("\n", errorMessage));
			}
		}

		/// <summary>
		/// Only sends the break command; the outcome of the job is still read through GetResult.
		/// </summary>
		public void Cancel ()
		{
			if (IsRunning)
			{
				m_stdin.WriteLine ("@break");
			}
		}

		public bool IsRunning
		{
			get { return !m_process.HasExited; }
		}

		/// <summary>
		/// Skips lines until cmdPrefix+"begin", then collects lines until cmdPrefix+"end"; a
		/// cmdPrefix+"break" line sets hasBreak and is not kept. One trailing empty line is
		/// removed. Example with "@:-- ": "@:-- begin", "x", "", "@:-- end" yields ["x"].
		/// </summary>
		private List<string> ReadContent (bool error, string cmdPrefix, string cmdId, out bool hasBreak)
		{
			var content = new List<string> ();

			hasBreak = false;

			while (!ReadLine (error).StartsWith (cmdPrefix + "begin"));

			while (true)
			{
				string line = ReadLine (error);
				if (line.StartsWith (cmdPrefix + "end"))
				{
					break;
				}
				else if (line.StartsWith (cmdPrefix + "break"))
				{
					hasBreak = true;
				}
				else
				{
					content.Add (line);
				}
			}

			int lastIndex = content.Count - 1;
			if (lastIndex >= 0 && string.IsNullOrEmpty (content [lastIndex]))
			{
				content.RemoveAt (lastIndex);
			}

			return content;
		}

		/// <summary>
		/// Waits on the shared monitor in 300 ms slices until the chosen queue has a line. If the
		/// queue is still empty and the process has exited, it waits 500 ms more for late callbacks
		/// and then throws InvalidOperationException. ExecuteScriptCore turns that exception into
		/// an error result. A live but silent process keeps this method waiting.
		/// </summary>
		private string ReadLine (bool error = false)
		{
			var queue = error ? m_errorQueue : m_outputQueue;
			lock (m_queueLock)
			{
				while (queue.Count == 0)
				{
					Monitor.Wait (m_queueLock, 300);
					// Check for crash
					if (queue.Count == 0 && !IsRunning)
					{
						// Wait again, since there might be data in the queue but the lock wait timed out
						Monitor.Wait (m_queueLock, 500);
						// No result from queue, so something must have gone wrong
						if (queue.Count == 0)
						{
							throw new InvalidOperationException ("DALDATRO crash detected");
						}
					}
				}
				return queue.Dequeue ();
			}
		}

		/// <summary>
		/// Runs on a reader thread. Null Data marks end of stream, but the pulse still wakes
		/// ReadLine so it can notice the exit. Embedded \n characters become separate queued lines.
		/// </summary>
		private void OutputDataReceived (object sender, DataReceivedEventArgs e)
		{
			lock (m_queueLock)
			{
				if (e.Data != null)
				{
					foreach (string line in e.Data.Split ('\n'))
					{
						m_outputQueue.Enqueue (line);
					}
				}
				Monitor.Pulse (m_queueLock);
			}
		}

		/// <summary>
		/// Same as OutputDataReceived, but feeds the stderr queue.
		/// </summary>
		private void ErrorDataReceived (object sender, DataReceivedEventArgs e)
		{
			lock (m_queueLock)
			{
				if (e.Data != null)
				{
					foreach (string line in e.Data.Split ('\n'))
					{
						m_errorQueue.Enqueue (line);
					}
				}
				Monitor.Pulse (m_queueLock);
			}
		}
	}


	/// <summary>
	/// Manages DALDATRO processes.
	/// </summary>
	public class DALDATROManagerImpl : DALDATROManager
	{
		private string m_daldatroHome;
		/// <summary>
		/// Script currently executing; while it is non-null, other callers wait in
		/// ExecuteScriptCore.
		/// </summary>
		private DALDATROScript m_script;
		/// <summary>
		/// Engine running m_script, set under m_lock only after submission; CancelScriptCore uses
		/// it to forward a break.
		/// </summary>
		private DALDATROEngine m_engine;
		/// <summary>
		/// Guards m_script, m_engine and Canceled flags, while the m_engines dictionary itself is
		/// the lock for the pool.
		/// </summary>
		private object m_lock = new object ();
		private string m_libraryPath = "";

		public DALDATROManagerImpl (string daldatroHome)
		{
			// The home is made absolute and validated before any engine can be created from it.
			m_daldatroHome = System.IO.Path.GetFullPath (daldatroHome);

			if (!File.Exists (Path.Combine (m_daldatroHome, "bin", "DALDATRO.exe")))
			{
				throw new ArgumentException ("Invalid DALDATRO directory");
			}
		}

		private int m_maxEngineCount = 1;
		private int m_concurrentEngineCount = 1;
		/// <summary>
		/// Keyed by the exact package string, so "a;b" and "b;a" get separate processes.
		/// </summary>
		private Dictionary<string, DALDATROEngine> m_engines = new Dictionary<string, DALDATROEngine>();

		protected override void Dispose (bool disposing)
		{
			if (disposing)
			{
				KillAllEngines ();
			}
		}

		protected override string GetLibraryPathCore ()
		{
			lock (m_engines)
			{
				return m_libraryPath;
			}
		}

		protected override void SetLibraryPathCore (string libraryPath)
		{
			// Engines only read the library path at start, so all current engines are disposed to
			// pick up the new one.
			m_libraryPath = libraryPath;

			// Kill all running engines, to start fresh next time
			KillAllEngines ();
		}

		protected override string GetDALDATROHomeCore ()
		{
			return m_daldatroHome;
		}
		
		protected override int GetMaxEngineCountCore ()
		{
			return m_maxEngineCount;
		}

		/// <summary>
		/// With max 4 and concurrent 3, setting max 2 makes concurrent 2; if more than 2 engines
		/// are pooled, every engine is disposed, not just the surplus.
		/// </summary>
		protected override void SetMaxEngineCountCore (int maxEngineCount)
		{
			if (maxEngineCount < 1)
			{
				throw new ArgumentException ("Value must be at least 1", "maxEngineCount");
			}

			m_maxEngineCount = maxEngineCount;
			m_concurrentEngineCount = Math.Min (m_concurrentEngineCount, m_maxEngineCount);
			lock (m_engines)
			{
				if (m_engines.Count > maxEngineCount)
				{
					KillAllEngines ();
				}
			}
		}

		protected override int GetMaxConcurrentEngineCountCore ()
		{
			return m_concurrentEngineCount;
		}

		protected override void SetMaxConcurrentEngineCountCore (int concurrentEngineCount)
		{
			if (concurrentEngineCount < 1 || concurrentEngineCount > MaxEngineCount)
			{
				throw new System.ArgumentOutOfRangeException ("concurrentEngineCount", concurrentEngineCount, "Value must be between 1 and " + MaxEngineCount.ToString ());
			}

			m_concurrentEngineCount = concurrentEngineCount;
		}

		/// <summary>
		/// Works in three phases: wait for the single execution slot under m_lock, find or start an
		/// engine under m_engines, then submit under m_lock again so a cancel arriving in between
		/// is honoured. GetResult runs outside both locks, which lets CancelScriptCore reach
		/// m_engine meanwhile.
		/// </summary>
		protected override DALDATROScriptResult ExecuteScriptCore (DALDATROScript script)
		{
			lock (m_lock)
			{
				// A script cancelled while waiting returns an empty result here, and its flag is
				// reset so the object can be run again.
				while (m_script != null)
				{
					Monitor.Wait (m_lock);
				}

				if (script.Canceled)
				{
					script.Canceled = false;
					return new DALDATROScriptResult ();
				}
				else
				{
					m_script = script;
				}
			}

			try
			{
				DALDATROEngine engine;

				lock (m_engines)
				{
					if (!m_engines.TryGetValue (m_script.Packages, out engine))
					{
						// With a full pool one randomly chosen engine is shut down first; when the
						// maximum is 1, that is always the only engine.
						if (m_engines.Count >= MaxEngineCount)
						{
							// Kill random process
							var keys = new List<string> (m_engines.Keys);
							var packages = keys [new Random().Next(keys.Count)];
							m_engines [packages].Dispose ();
							m_engines.Remove (packages);
						}

						// Blocks until the server starts and may throw InvalidOperationException
						// on a startup error or crash, which the catch below turns into a result.
						engine = new DALDATROEngine (m_daldatroHome, m_script.Packages, m_libraryPath);
						m_engines.Add (m_script.Packages, engine);
					}
					else if (!engine.IsRunning)
					{
						// An exited engine is replaced under the same package key.
						engine.Dispose ();
						engine = new DALDATROEngine (m_daldatroHome, m_script.Packages, m_libraryPath);
						m_engines [engine.Packages] = engine;
					}
				}

				// Submit the script for processing
				lock (m_lock)
				{
					// If the script was cancelled during engine setup, it is never sent, m_engine
					// stays null and an empty result is returned.
					if (!m_script.Canceled)
					{
						m_engine = engine;
						m_engine.SubmitScript (m_script.ScriptText);
					}
				}

				return m_engine != null ? m_engine.GetResult () : new DALDATROScriptResult ();
			}
			catch (InvalidOperationException ex)
			{
				// A dead engine is removed so the next script with these packages starts a fresh
				// process; the exception message goes into the result's third field.
				if (m_engine != null && !m_engine.IsRunning)
				{
					lock (m_engines)
					{
						m_engine.Dispose ();
						m_engines.Remove (m_engine.Packages);
					}
				}

				return new DALDATROScriptResult ("", "", ex.Message, "");
			}
			finally
			{
				// Send signal that we are done
				lock (m_lock)
				{
					// Frees the slot, clears the cancel flag and wakes every waiter; each one
					// rechecks m_script in its loop.
					m_script = null;
					m_engine = null;
					script.Canceled = false;
					Monitor.PulseAll (m_lock);
				}
			}
		}

		/// <summary>
		/// Starts a separate interactive process for the script file, outside the pool and without
		/// stream redirection, and the caller receives the Process. Its init expression passes only
		/// the given library list, without the user library and existing paths that engines add.
		/// </summary>
		protected override Process LaunchDebuggerCore (string scriptFile, string packages)
		{
			var daldatroHome = this.DALDATROHome;
			var libraryPath = this.LibraryPath;

			var daldatroProcess = Path.Combine (daldatroHome, "bin", "DALDATRO.exe");
			if (!File.Exists (daldatroProcess))
			{
				throw new ArgumentException ("Invalid DALDATRO directory");
			}

			string arguments = "--debug --elteno --interactive --vanilla \"--file=" + scriptFile + "\"";

			var initCmd = new StringBuilder ();
			if (!string.IsNullOrWhiteSpace (libraryPath))
			{
				initCmd.AppendFormat (".libPaths(strsplit({0}, ';')[[1]]);", DALDATROScript.EscapeString (libraryPath, "'"));
			}

			foreach (string package in packages.Split (';'))
			{
				if (!string.IsNullOrWhiteSpace (package))
				{
					initCmd.AppendFormat ("library({0});", package);
				}
			}

			var startInfo = new ProcessStartInfo (daldatroProcess, arguments);
			startInfo.EnvironmentVariables ["DALDATRO_HOME"] = daldatroHome;
			startInfo.EnvironmentVariables ["DALDATRO_INIT_EXPR"] = initCmd.ToString ();
			startInfo.UseShellExecute = false;

			return Process.Start (startInfo);
		}

		protected override void CancelScriptCore (DALDATROScript script)
		{
			// A second cancel is a no-op. A waiting script sees the flag when it reaches the slot,
			// and a submitted one gets the break sent to its engine.
			lock (m_lock)
			{
				if (!script.Canceled)
				{
					script.Canceled = true;
					if (m_script == script && m_engine != null)
					{
						m_engine.Cancel ();
					}
				}
			}
		}

		protected override Uri GetHelpUrlCore (string topic)
		{
			// Empty, whitespace or "none" topics give null; any other topic is appended to a
			// search URI.
			if (string.IsNullOrWhiteSpace (topic) || topic == "none")
			{
				return null;
			}
			else
			{
				return new Uri ("http://google.com/search?q=" + topic);
			}
		}

		protected override string EvaluateSimpleExpressionCore (string expression, bool print = true, string packages = "")
		{
			// The use of x<- is to handle things that would otherwise evaluated by the daldatro client as
			// part of the command line - for now, only function definitions.
			string cmd = "x <- {" + expression + "}; if(is.null(oldClass(x)) && is.atomic(x)) cat(x, sep='\n') else print(x)";

			// Goes through ExecuteScript, so it waits behind any running script; an unsuccessful
			// result gives "".
			var result = ExecuteScript (new DALDATROScript (cmd, packages));

			return result.IsSuccessful ?
				result.Output : // print output (the string returned by evaluateSimpleExpressionCore)
				"";
		}

		/// <summary>
		/// Empty text or empty output gives a single empty string rather than an empty array;
		/// otherwise each output line is one completion.
		/// </summary>
		protected override string [] TabCompleteCore (string text, string packages = "")
		{
			if (text.Length > 0)
			{
				// Convert the command to an escaped R expression
				string cmd = "utils:::tabComplete(" + DALDATROScript.EscapeString (text, "'") + ", listAll=TRUE)";

				string result = EvaluateSimpleExpression (cmd, true, packages);
				if (!string.IsNullOrEmpty (result))
				{
					return result.Split ('\n');
				}
			}

			return new string [] { "" };
		}

		/// <summary>
		/// Disposes every pooled engine and empties the pool, so the next script starts a new
		/// process.
		/// </summary>
		private void KillAllEngines ()
		{
			lock (m_engines)
			{
				foreach (DALDATROEngine engine in m_engines.Values)
				{
					engine.Dispose ();
				}
				m_engines.Clear ();
			}
		}
	}
}
