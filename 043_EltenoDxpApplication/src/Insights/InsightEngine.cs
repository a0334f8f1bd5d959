using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Insights
{
    /// <summary>
    /// Represents an instance of the insight engine process
    /// </summary>
    /// <remarks>A new instance of the insight engine is created when this class is constructed.</remarks>
    internal class InsightEngine : IDisposable
    {
        /// <summary>
        /// Null when Process.Start returned no process; IsRunning then stays false and every public
        /// call becomes a no-op.
        /// </summary>
        private Process process;

        private readonly StreamWriter stdin;
        private readonly object queueLock = new object();
        private readonly Queue<string> outputQueue = new Queue<string>();
        private readonly Queue<string> errorQueue = new Queue<string>();

        private DisposeTracker disposeTracker;

        public InsightEngine(string insightEnginePath)
        {
            disposeTracker = DisposeTrackerLog<InsightEngine>.CreateDisposeTracker();

            if (!File.Exists(insightEnginePath))
            {
                throw new ArgumentException("Invalid Insight Engine directory");
            }

            ProcessStartInfo startInfo = new ProcessStartInfo(insightEnginePath)
                                             {
                                                 CreateNoWindow = true,
                                                 WindowStyle = ProcessWindowStyle.Hidden,
                                                 UseShellExecute = false,
                                                 RedirectStandardInput = true,
                                                 RedirectStandardOutput = true,
                                                 RedirectStandardError = true,
                                                 StandardErrorEncoding = Encoding.UTF8,
                                                 StandardOutputEncoding = Encoding.UTF8
                                             };

            this.process = Process.Start(startInfo);
            if (this.process == null)
            {
                return;
            }
#pragma warning disable CS0618 // Type or member is obsolete
            this.process.PriorityClass = ProcessPriorityClass.BelowNormal;
            this.process.OutputDataReceived += OutputDataReceived;
            this.process.ErrorDataReceived += ErrorDataReceived;
            this.process.BeginOutputReadLine();
            this.process.BeginErrorReadLine();
#pragma warning restore CS0618

            // Written as raw UTF-8 with AutoFlush so each protocol line reaches the engine at
            // once; without flushing, ReadLine would wait forever for a reply.
            this.stdin = new StreamWriter(this.process.StandardInput.BaseStream, Encoding.UTF8) { AutoFlush = true };

            // Blocks until the engine reports it has started. A server error block is collected up
            // to its shutdown line and thrown; if the process dies first, ReadLine throws instead.
            string line;
            do
            {
                line = ReadLine();
                if (line.StartsWith("@:-- server error", StringComparison.InvariantCulture))
                {
                    List<string> lines = new List<string>();
                    while (true)
                    {
                        var errorLine = ReadLine();
                        if (errorLine.StartsWith("@:-- server shutdown", StringComparison.InvariantCulture))
                        {
                            throw new InsightEngineTerminatedException("Insight Engine failed to start" + Environment.NewLine + string.Join(Environment.NewLine, lines));
                        }

                        lines.Add(errorLine);
                    }
                }
            } while (!line.ContainsOrdinal("@:-- server started"));
        }

        public void Dispose()
        {
            DisposeTracker.DisposeAndClear(ref disposeTracker);
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (IsRunning)
            {
                if (disposing)
                {
                    // The wait and kill run on a worker so Dispose does not block; the engine gets
                    // 5000 ms to act on @shutdown before it is killed.
                    Task.Run(() => {
                        if (!this.process.WaitForExit(5000))
                        {
                            this.process.Kill();
                            this.process = null;
                        }
                    });
                    stdin.WriteLine("@shutdown");
                    stdin.Close();
                }
                else
                {
                    // The finalizer path swallows every failure, since the process may already be
                    // gone.
                    try
                    {
                        process.Kill();
                        process = null;
                    }
                    catch
                    {
                    }
                }
            }
        }

        ~InsightEngine()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }

        #region public methods

        public void SubmitScript(string script)
        {
            if (IsRunning)
            {
                // The blank line separates this job from anything the engine read before; begin
                // and end markers frame the script text.
                this.stdin.WriteLine(string.Empty);
                this.stdin.WriteLine("@job begin ELTENO");
                this.stdin.WriteLine(script);
                this.stdin.WriteLine("@job end ELTENO");
            }
        }

	    public InsightScriptResult GetResult()
	    {
		    if (!IsRunning)
		    {
			    return new InsightScriptResult();
		    }

		    bool hasBreak;
			// Standard output is drained before standard error, and each read blocks until its end
			// marker arrives.
			List<string> output = this.ReadContent(false, "@:-- ", out hasBreak);

            bool hasErrorBreak;
			List<string> errorOutput = this.ReadContent(true, "@:-- error ", out hasErrorBreak);

            // If we've got an interrupt (usually from a CTRL-C), then don't
            // include the results of this block of code.
            if (hasBreak || hasErrorBreak)
            {
                return new InsightScriptResult();
            }

			// if there is an error message, show only that error message without traceback
			int i = 0;
			List<string> newErrorOutput = new List<string>();
			for (; i < errorOutput.Count; i++)
			{
				string line = errorOutput[i];
				if (line.StartsWith("@:- error message ", StringComparison.InvariantCulture))
				{
					i++;
					break;
				}
				if (!line.StartsWith("Warning message:", StringComparison.InvariantCulture) && !line.StartsWith("Warning messages:", StringComparison.InvariantCulture))
				{
					newErrorOutput.Add(line);
				}
			}

			List<string> tracebackOutput = new List<string>();
			for (; i < errorOutput.Count; i++)
			{
				string line = errorOutput[i];
				if (line.StartsWith("@:- error traceback ", StringComparison.InvariantCulture))
				{
					i++;
					break;
				}
				tracebackOutput.Add(line);
			}

			List<string> messagesOutput = new List<string>();
			for (; i < errorOutput.Count; i++)
			{
				string line = errorOutput[i];
				if (!line.StartsWith("No traceback available", StringComparison.InvariantCultureIgnoreCase))
				{
					messagesOutput.Add(line);
				}
			}

		    return new InsightScriptResult(string.Join("\n", output),
				string.Join("\n", newErrorOutput), string.Join("\n", tracebackOutput), string.Join("\n", messagesOutput));
	    }

        /// <summary>
        /// Cancels the execution of a previously submited script
        /// </summary>
        public void Cancel()
        {
            if (IsRunning)
            {
				this.stdin.WriteLine("@break");
			}
        }

        #endregion

        #region public properties

        /// <summary>
        /// Gets an indication whether this <see cref="InsightEngine"/> instance
        /// is running.
        /// </summary>
        public bool IsRunning => this.process != null && !this.process.HasExited;

	    /// <summary>
	    /// Decimal units, so the limit is 500,000,000 bytes, about 477 MiB.
	    /// </summary>
	    private const long MaxAllowedWorkingSet64 = 500000000; // 0.5 gigabyte
	    /// <summary>
	    /// Gets an indication whether this <see cref="InsightEngine"/> instance
	    /// has taken too much memory.
	    /// </summary>
	    public bool HasHighMemoryUsage()
	    {
		    // HasExited and WorkingSet64 can throw if the process ends between checks; that case
		    // counts as not high.
		    try
		    {
			    this.process?.Refresh();
			    return this.process != null && !this.process.HasExited && this.process.WorkingSet64 > MaxAllowedWorkingSet64;
		    }
		    catch
		    {
			    return false;
		    }
	    }
	    #endregion

        #region Private methods

        /// <summary>
        /// Reads the lines returned by the script
        /// </summary>
        /// <param name="error">
        /// if set to <c>true</c> the script error buffer is read.
        /// Otherwise, the normal buffer is read.
        /// </param>
		/// <param name="cmdPrefix">Script command output prefix (either "@:-- " or "@:-- error ")</param>
		/// <param name="hasBreak">If we've got an interrupt (usually from a CTRL-C), then don't include the results of this block of code</param>
		/// <returns>
        /// The lines read.
        /// </returns>
        private List<string> ReadContent(bool error, string cmdPrefix, out bool hasBreak)
        {
	        // The first loop drops any stale lines before the begin marker, including leftovers
	        // from an earlier job.
	        List<string> output = new List<string>();
	        hasBreak = false;

			while (true)
            {
                string line = this.ReadLine(error);
				if (line.StartsWith(cmdPrefix + "begin", StringComparison.InvariantCulture))
					break;
            }
			while (true)
			{
				string line = this.ReadLine(error);

				if (line.StartsWith(cmdPrefix + "end", StringComparison.InvariantCulture))
					break;

				// A break marker only sets the flag; reading goes on to the end marker so the
				// stream stays aligned for the next job.
				if (line.StartsWith(cmdPrefix + "break", StringComparison.InvariantCulture))
				{
					hasBreak = true;
					continue;
				}

				output.Add(line);
			}

	        // Drop '\n' at the end
	        int lastLineIndex = output.Count - 1;
	        if (lastLineIndex >= 0 && string.IsNullOrEmpty(output[lastLineIndex]))
	        {
		        output.RemoveAt(lastLineIndex);
	        }

	        return output;
        }

        /// <summary>
        /// Reads a line from the stdout or stderr buffer, blocking until the insight engine
        /// returns a value.
        /// </summary>
        /// <param name="error">if set to <c>true</c> the script error buffer is read.
        /// Otherwise, the normal buffer is read.</param>
        /// <returns>A single line of output</returns>
        /// <exception cref="InsightEngineTerminatedException">Thrown if the insight engine process stopped unexpectedly.</exception>
        private string ReadLine(bool error = false)
        {
            Queue<string> buffer = error ? this.errorQueue : this.outputQueue;

            lock (this.queueLock)
            {
                // Waits in 300 ms slices because the process can exit without a pulse. After exit
                // it waits one more 500 ms slice for late buffered lines before throwing.
                while (buffer.Count == 0)
                {
                    System.Threading.Monitor.Wait(this.queueLock, 300);

                    if (buffer.Count == 0 && !IsRunning)
                    {
                        //The process is no longer running, but just possibly the queue hasn't been
                        //updated yet. Let's just wait a little more before giving up.
                        System.Threading.Monitor.Wait(this.queueLock, 500);

                        //If there was no data then we give up
                        if(buffer.Count == 0)
                            throw new InsightEngineTerminatedException("Insight Engine terminated unexpectedly.");
                    }
                }

                return buffer.Dequeue();
            }
        }

        /// <summary>
        /// Fills the queues with async data
        /// </summary>
        private void OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            lock (this.queueLock)
            {
                if (e.Data != null)
                {
                    // Each received line may hold embedded line feeds, so it is split to keep one
                    // protocol line per queue entry.
                    var data = e.Data.Split('\n');
                    foreach (var s in data)
                        this.outputQueue.Enqueue(s);
                }
                // Pulses even when Data is null, which marks end of stream, so a waiting reader
                // wakes up and checks IsRunning.
                System.Threading.Monitor.Pulse(this.queueLock);
            }
        }

        /// <summary>
        /// Fills the queues with async error data
        /// </summary>
        private void ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            lock (this.queueLock)
            {
                if (e.Data != null)
                {
                    var data = e.Data.Split('\n');
                    foreach (var s in data)
                        this.errorQueue.Enqueue(s);
                }
                System.Threading.Monitor.Pulse(this.queueLock);
            }
        }

        #endregion
    }
}
