/*
 * Times runtime property evaluations per thread and writes them to a semicolon-separated file. A
 * stopwatch context pushes itself on a thread-static stack when created and records how long its
 * own setup took; on disposal it subtracts that setup time, plus the setup time of contexts
 * created after it, from the elapsed time and appends a row to its thread's StringBuilder. Every
 * thread's builder is registered in a shared set, which StopLogging snapshots, writes after two
 * header lines and then clears.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Framework.DocumentModel {
	#region Wrapper class for RuntimeProperty that allows logging of initialization times.
	internal static class PerformanceRuntimePropertyMonitoring {

		/// <summary>
		/// Six columns: time stamp, node type, property name, thread name, milliseconds and call
		/// stack; used for both header rows and each log row.
		/// </summary>
		private const string Format = "{0};{1};{2};{3};{4};{5}";

		#region RuntimePropertyStopwatchContext

		private class RuntimePropertyStopwatchContext : IDisposable {

			/// <summary>
			/// Each thread keeps its own list of (context, setup ticks) pairs in creation order,
			/// cleared when the thread's outermost context is disposed.
			/// </summary>
			[ThreadStatic]
			private static List<Pair<RuntimePropertyStopwatchContext, long>> initializationTicksForRuntimePropertyCallstack;
			[ThreadStatic]
			private static Stack<RuntimePropertyStopwatchContext> runtimePropertyCallStack;
			[ThreadStatic]
			private static StringBuilder stringBuilderOnCurrentThread;

			private readonly string callStack;
			private readonly DateTime evaluationStart;
			private readonly DocumentNode owner;
			private readonly PropertyName propertyName;
			private readonly string threadName;

			public RuntimePropertyStopwatchContext(DocumentNode owner, PropertyName propertyName) {
				this.evaluationStart = DateTime.Now;
				GetRuntimePropertyCallstack().Push(this);
				this.owner = owner;
				this.propertyName = propertyName;
				this.threadName = Thread.CurrentThread.Name;
				this.callStack = GetCallStack();

				// get the StringBuilder on the current thread
				// or create a new one if we are on a new thread
				stringBuilderOnCurrentThread = GetStringBuilderOnCurrentThread(stringBuilderOnCurrentThread);

				// The recorded ticks cover the work done since evaluationStart in this
				// constructor, chiefly capturing the call stack, so that cost can be removed from
				// the measured time.
				GetInitializationTicks()
					.Add(new Pair<RuntimePropertyStopwatchContext, long>(this, (DateTime.Now - evaluationStart).Ticks));
			}

			public static string ColumnNames {
				get { return Localization.FormatInvariant(Format, "TimeStamp", "AffectedObject", "AffectedProperty", "ThreadName", "Milliseconds", "CallStack"); }
			}

			public static string ColumnTypes {
				get { return Localization.FormatInvariant(Format, "DateTime", "String", "String", "String", "Integer", "String"); }
			}

			void IDisposable.Dispose() {
				DateTime endTime = DateTime.Now;
				long ms = (endTime - evaluationStart).Ticks;
				int usedInitializationTicks = -1;
				for(int i = 0; i < GetInitializationTicks().Count; i++) {
					if(GetInitializationTicks()[i].First == this) {
						usedInitializationTicks = i;
						break;
					}
				}

				long initializationTicksInThis = 0;
				// Sums this context's own setup ticks and those of every context created after it
				// on this thread since the list was last cleared.
				for(int i = usedInitializationTicks; i < GetInitializationTicks().Count; i++) {
					initializationTicksInThis += GetInitializationTicks()[i].Second;
				}
				// A tick is 100 ns, so 10,000 ticks make a millisecond: 52,000,000 elapsed ticks
				// minus 2,000,000 setup ticks gives 5000 ms. Results under one millisecond round
				// down to 0 and are not logged.
				long elapsedMilliseconds = (ms - initializationTicksInThis) / 10000L;
				if(elapsedMilliseconds > 0) {
					// log current event.
					var logEntry = Localization.FormatInvariant(Format, endTime, owner.GetType().Name,
																propertyName.Internals.Name, threadName,
																elapsedMilliseconds, callStack);
					stringBuilderOnCurrentThread.AppendLine(logEntry);
				}

				GetRuntimePropertyCallstack().Pop();
				// The setup-ticks list is emptied only when the outermost context on this thread
				// ends, so outer contexts can still subtract the setup of inner ones.
				if(GetRuntimePropertyCallstack().Count == 0) {
					GetInitializationTicks().Clear();
				}
			}

			private static string GetCallStack() {
				StackFrame[] frames = new StackTrace(true).GetFrames();

				StringBuilder callstack = new StringBuilder();
				if(frames != null) {
					// Frames without a declaring type are skipped; the rest are appended one after
					// another without separators.
					foreach(StackFrame t in frames) {
						MethodBase mb = t.GetMethod();
						if(mb.DeclaringType != null) {
							string methodClass = mb.DeclaringType.FullName;
							string methodName = mb.Name;
							callstack.Append(Localization.FormatInvariant("{0}.{1} ({2} Line {3})", methodClass,
																		  methodName, t.GetFileName(),
																		  t.GetFileLineNumber()));
						}
					}
				}

				return callstack.ToString();
			}

			private static List<Pair<RuntimePropertyStopwatchContext, long>> GetInitializationTicks() {
				return initializationTicksForRuntimePropertyCallstack ?? (initializationTicksForRuntimePropertyCallstack = new List<Pair<RuntimePropertyStopwatchContext, long>>());
			}

			private static Stack<RuntimePropertyStopwatchContext> GetRuntimePropertyCallstack() {
				return runtimePropertyCallStack ?? (runtimePropertyCallStack = new Stack<RuntimePropertyStopwatchContext>());
			}
		}

		#endregion

		private static readonly object LockStringBuilders = new object();
		private static readonly Set<StringBuilder> StringBuilders = new Set<StringBuilder>();
		private static string filePath;
		private static long isWriting;

		public static void StartLogging(string fileName) {
			filePath = fileName;
			Interlocked.Increment(ref isWriting);
		}

		public static void StopLogging() {
			Interlocked.Decrement(ref isWriting);

			List<StringBuilder> sbs;
			lock(LockStringBuilders) {
				sbs = new List<StringBuilder>(StringBuilders);
			}

			using(FileStream fileStream = File.Create(filePath)) {
				using(var streamWriter = new StreamWriter(fileStream)) {
					streamWriter.WriteLine(RuntimePropertyStopwatchContext.ColumnNames);
					streamWriter.WriteLine(RuntimePropertyStopwatchContext.ColumnTypes);
					foreach(StringBuilder sb in sbs) {
						streamWriter.Write(sb.ToString());
					}
				}
			}

			lock(LockStringBuilders) {
				new List<StringBuilder>(StringBuilders).ForEach(sb => sb.Clear());
			}
		}

		[DoNotUseOutsideAssembly]
		internal static IDisposable CreateRuntimePropertyStopwatchContext(DocumentNode owner, PropertyName propertyName) {
			return null;
		}

		/// <summary>
		/// Creates and registers a builder the first time a thread needs one, taking the lock
		/// because the set is shared across threads.
		/// </summary>
		private static StringBuilder GetStringBuilderOnCurrentThread(StringBuilder stringBuilder) {
			if(stringBuilder == null) {
				stringBuilder = new StringBuilder();
				lock(LockStringBuilders) {
					StringBuilders.Add(stringBuilder);
				}
			}

			return stringBuilder;
		}
	}

	#endregion
}
