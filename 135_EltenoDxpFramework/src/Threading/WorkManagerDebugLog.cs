/*
 * A process-wide singleton that appends semicolon-separated measurement rows to debug.txt in a
 * Measurements folder under the temp path. It starts disabled; Enable opens the file, and Log and
 * WriteLine write and flush only while it is enabled. Every method locks on the instance, and the
 * finalizer disables it.
 */
using System;
using System.IO;
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Framework.Threading {
	internal class WorkManagerDebugLog {
		private static readonly WorkManagerDebugLog instance = new WorkManagerDebugLog();

		private bool enabled;
		private FileStream logFile;
		private StreamWriter logWriter;
		private readonly string baseDirectory, fileName;

		private WorkManagerDebugLog() {
			enabled = false;
			baseDirectory = Path.Combine(PathUtilities.GetTempPath(), "Measurements");
			fileName = Path.Combine(baseDirectory, "debug.txt");
		}

		~WorkManagerDebugLog() {

			CorePerformanceCounters.DocumentModelFramework.FinalizerCalledFramework();

			Disable();
		}

		internal static WorkManagerDebugLog Instance {
			get { return instance; }
		}

		internal void Enable() {
			lock (this) {
				if (!enabled) {
					if (!Directory.Exists(this.baseDirectory))
						Directory.CreateDirectory(this.baseDirectory);

					// Append keeps earlier sessions in the file, and FileShare.Read lets other
					// readers open it during logging.
					this.logFile = new FileStream(this.fileName, FileMode.Append, FileAccess.Write, FileShare.Read);
					this.logWriter = new StreamWriter(logFile);

					// Headers are written only to a new or empty file, so appended sessions do not
					// repeat them.
					if (logFile.Length == 0) {
						this.logWriter.WriteLine("TimeStamp(sec);ID;Operation;Extra Info;Measured Value");
						this.logWriter.WriteLine("Real;String;String;String;Real");
					}
					enabled = true;
				}
			}
		}

		internal void Disable() {
			lock (this) {
				if (enabled) {
					try {
						this.logWriter.Flush();
						this.logFile.Close();
						enabled = false;
					}
					catch {
						// Fails when process exits
					}
				}
			}
		}

		internal void Log(string id, string operation, string extraInfo, string measuredValue) {
			lock (this) {
				if (enabled) {
					TimeSpan timeOfDay = DateTime.Now.TimeOfDay;
					// The first column is seconds since midnight, e.g. 13:00:01.5 gives 46801.5.
					logWriter.WriteLine(timeOfDay.TotalSeconds + ";" + id + ";" + operation + ";" + extraInfo + ";" + measuredValue);
					logWriter.Flush();
				}
			}
		}

		internal void WriteLine() {
			lock (this) {
				if (enabled) {
					this.logWriter.WriteLine();
					this.logWriter.Flush();
				}
			}
		}
	}
}
