using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using Elteno.Dxp.Framework.ModuleHandling;

namespace Elteno.Dxp.Framework.ApplicationModel
{
	/// <summary>
	/// Starts the sub processes that run work for the user of the current session, and is the
	/// handle of one started sub process (<see cref="SubprocessService.StartSubprocess"/>).
	/// </summary>
	internal class Subprocess : IDisposable
	{
		private readonly StringBuilder standardOutput = new StringBuilder();
		private readonly StringBuilder standardError = new StringBuilder();

		/// <summary>
		/// Wraps a started process; with <paramref name="redirectOutput"/> its standard output and
		/// error are collected as they are written.
		/// </summary>
		internal Subprocess(Process process, bool redirectOutput)
		{
			Process = process;
			if (redirectOutput)
			{
				process.OutputDataReceived += (sender, e) => { if (e.Data != null) { lock (standardOutput) { standardOutput.AppendLine(e.Data); } } };
				process.ErrorDataReceived += (sender, e) => { if (e.Data != null) { lock (standardError) { standardError.AppendLine(e.Data); } } };
				process.BeginOutputReadLine();
				process.BeginErrorReadLine();
			}
		}

		/// <summary>
		/// The operating system process.
		/// </summary>
		public Process Process { get; }

		/// <summary>
		/// True when the process has exited.
		/// </summary>
		public bool HasExited => Process.HasExited;

		/// <summary>
		/// The exit code of the exited process.
		/// </summary>
		public int ExitCode => Process.ExitCode;

		/// <summary>
		/// What the process wrote to its standard output so far (when started with redirection).
		/// </summary>
		public string RedirectedStandardOutput
		{
			get { lock (standardOutput) { return standardOutput.ToString(); } }
		}

		/// <summary>
		/// What the process wrote to its standard error so far (when started with redirection).
		/// </summary>
		public string RedirectedStandardError
		{
			get { lock (standardError) { return standardError.ToString(); } }
		}

		/// <summary>
		/// Stops the process at once.
		/// </summary>
		public void Kill()
		{
			Process.Kill();
		}

		/// <summary>
		/// Waits until the process has exited.
		/// </summary>
		public void WaitForExit()
		{
			Process.WaitForExit();
		}

		/// <summary>
		/// Releases the process handle; the process itself keeps running.
		/// </summary>
		public void Dispose()
		{
			Process.Dispose();
		}

		/// <summary>
		/// Starts <paramref name="fileName"/> with <paramref name="arguments"/> as a sub process of the
		/// current user, without a window. A .NET (Core) sub process, given as its .dll, is run through
		/// the dotnet host.
		/// </summary>
		/// <param name="fileName">The program (or .dll) to run.</param>
		/// <param name="arguments">The command line arguments.</param>
		/// <param name="errorText">Why the process could not be started; empty when it was.</param>
		/// <param name="targetFramework">The framework the sub process is built for.</param>
		/// <returns>The started process, which the caller disposes; null when it could not be started.</returns>
		public static Process StartImpersonationSubprocess(string fileName, string arguments, out string errorText, TargetFramework targetFramework)
		{
			errorText = string.Empty;
			if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
			{
				errorText = "The sub process file '" + fileName + "' does not exist.";
				return null;
			}

			var startInfo = new ProcessStartInfo
			{
				UseShellExecute = false,
				CreateNoWindow = true,
				WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(fileName))
			};
			if (targetFramework == TargetFramework.NetCore && fileName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
			{
				startInfo.FileName = "dotnet";
				startInfo.Arguments = "\"" + fileName + "\" " + (arguments ?? string.Empty);
			}
			else
			{
				startInfo.FileName = fileName;
				startInfo.Arguments = arguments ?? string.Empty;
			}

			try
			{
				var process = Process.Start(startInfo);
				if (process == null)
				{
					errorText = "The sub process '" + fileName + "' was not started.";
				}
				return process;
			}
			catch (Win32Exception e)
			{
				errorText = e.Message;
				return null;
			}
			catch (InvalidOperationException e)
			{
				errorText = e.Message;
				return null;
			}
		}
	}
}
