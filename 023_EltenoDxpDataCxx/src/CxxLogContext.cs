/*
 * Captures diagnostic data for one logged query. It always records the start time. It records the
 * creating thread's name, its managed id and a formatted call stack only when the logger's field
 * settings ask for them. The query text is read through a delegate on every access to Query rather
 * than stored. QueryWithoutGuids rewrites bracketed GUIDs into short numbered tokens. End time,
 * total execution time, overhead, dot timing and view id are left for the caller to set.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Cxx
{
	internal class CxxLogContext
	{
		private readonly string callstack;
		private readonly Func<string> queryGetter;
		private readonly DateTime startTime;
		private readonly string threadName;
		private readonly int threadId;
		private readonly CxxQueryLoggerFieldSettings fieldSettings;

		private DateTime endTime;
		private double totalExecutionTime;
		private string dotTiming;

		internal CxxLogContext(Func<string> queryGetter)
			: this(queryGetter, DateTime.Now)
		{
		}

		internal CxxLogContext(Func<string> queryGetter, DateTime startTime)
		{
			this.queryGetter = queryGetter;
			this.startTime = startTime;
			// EndTime starts equal to StartTime, and TotalExecutionTime starts at -1, until a
			// caller sets them.
			this.endTime = this.startTime;
			this.totalExecutionTime = -1;
			// Falls back to default field settings when the logging service has none. The flags
			// checked below are read once here and fixed for the life of this context.
			this.fieldSettings = CxxQueryLoggerService.Instance.FieldSettings ?? new CxxQueryLoggerFieldSettings();

			if (this.fieldSettings.ThreadName)
			{
				this.threadName = Thread.CurrentThread.Name;
			}

			if (this.fieldSettings.ThreadId)
			{
				this.threadId = Thread.CurrentThread.ManagedThreadId;
			}

			if (this.fieldSettings.Callstack)
			{
				this.callstack = GetCallStack();
			}
		}

		public CxxQueryLoggerFieldSettings FieldSettings
		{
			get
			{
				return this.fieldSettings;
			}
		}

		public string Callstack
		{
			get
			{
				return this.callstack;
			}
		}

		public DateTime EndTime {
			get => this.endTime;
			set => this.endTime = value;
		}

		public string Query
		{
			get { return this.queryGetter.Invoke(); }
		}

		public string QueryWithoutGuids
		{
			get { return ReplaceGuids(this.Query); }
		}

		public DateTime StartTime
		{
			get { return this.startTime; }
		}

		public string ThreadName
		{
			get { return this.threadName; }
		}

		public int ThreadId
		{
			get { return this.threadId; }
		}

		public double TotalExecutionTime {
			get => this.totalExecutionTime;
			set => this.totalExecutionTime = value;
		}

		public double OverheadTime { get; set; }

		public string DotTiming {
			get => this.dotTiming;
			set => this.dotTiming = value;
		}

		public string ViewId { get; set; }

		private static string GetCallStack()
		{
			// Passing true asks for file and line information; without symbols GetFileName returns
			// null and GetFileLineNumber returns 0.
			var st = new StackTrace(true);
			StackFrame[] stackFrames = st.GetFrames();

			var sb = new StringBuilder();
			foreach (StackFrame stackFrame in stackFrames)
			{
				System.Reflection.MethodBase method = stackFrame.GetMethod();
				// Frames whose method has no declaring type are skipped, so they never appear in
				// the text.
				if (method.DeclaringType != null)
				{
					string typeName = method.DeclaringType.FullName;
					string methodName = method.Name;
					sb.Append(string.Format(CultureInfo.InvariantCulture, "{0}.{1} ({2} Line {3})", typeName, methodName, stackFrame.GetFileName(), stackFrame.GetFileLineNumber()));
					sb.AppendLine();
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Gives each distinct bracketed GUID a token [G0], [G1] and so on, in order of first
		/// appearance. The dictionary makes sure a GUID string is replaced only at its first match,
		/// and its index is the count of distinct GUIDs seen before it. Matches are taken from the
		/// original expression, so the inserted tokens are never rescanned. GUIDs are compared as
		/// written, so the same value in different letter case gets two tokens.
		/// </summary>
		private static string ReplaceGuids(string expression)
		{
			string tid = expression;
			var uniqueMatches = new System.Collections.Generic.Dictionary<string, int>();
			const string guidPattern = @"(?<guid>\[([0-9a-fA-F]){8}-([0-9a-fA-F]){4}-([0-9a-fA-F]){4}-([0-9a-fA-F]){4}-([0-9a-fA-F]){12}\])";
			foreach (Match m in Regex.Matches(expression, guidPattern))
			{
				string guidMatch = m.Groups["guid"].Value;
				if (!uniqueMatches.ContainsKey(guidMatch))
				{
					int i = uniqueMatches.Count;
					tid = tid.ReplaceOrdinal(guidMatch, @"[G" + i + @"]");
					uniqueMatches.Add(guidMatch, i);
				}
			}
			return tid;
		}
	}
}
