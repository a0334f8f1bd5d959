/*
 * Records nested timing spans per thread while IsLogging is on and writes them to a
 * semicolon-separated file. Begin creates a Call on the current thread's ThreadLogger stack and
 * queues it right away; disposing the Call stamps its end time and pops it. WriteCsv drains the
 * shared queue, so each call is written at most once. All times are milliseconds from one shared
 * stopwatch.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;

namespace Elteno.Dxp.Cef
{
    internal static class PerformanceLogger
    {
        private static readonly ConcurrentQueue<Call> calls = new ConcurrentQueue<Call>();
        private static readonly Stopwatch stopWatch = new Stopwatch();
        private static readonly ConcurrentDictionary<int, ThreadLogger> threadLoggers =
            new ConcurrentDictionary<int, ThreadLogger>();

        private static bool isLogging;

        public static bool IsLogging
        {
            get
            {
                return isLogging;
            }

            set
            {
                if (value == isLogging)
                    return;

                // Stop only pauses the stopwatch, so when logging is turned on again the times
                // continue from the earlier total instead of restarting at zero.
                if (value)
                    stopWatch.Start();
                else
                    stopWatch.Stop();

                isLogging = value;
            }
        }

        public static IDisposable Begin(string what)
        {
            // Null is returned when logging is off; a using statement accepts null, so callers can
            // wrap their code in using either way.
            if (!IsLogging)
                return null;

            ThreadLogger logger;
            int threadId = Thread.CurrentThread.ManagedThreadId;
            // Each managed thread id gets its own logger, so nesting levels are counted separately
            // for each thread.
            if (!threadLoggers.TryGetValue(threadId, out logger))
            {
                logger = new ThreadLogger();
                threadLoggers[threadId] = logger;
            }

            Call call = logger.Begin(what);
            calls.Enqueue(call);
            return call;
        }

        public static void WriteCsv(string fileName)
        {
            using (StreamWriter writer = File.CreateText(fileName))
            {
                writer.WriteLine("ThreadId;StartTime;EndTime;Duration;Level;What");
                // The second header row lists the type of each column.
                writer.WriteLine("Integer;Real;Real;Real;Integer;String");

                Call call;
                while (calls.TryDequeue(out call))
                {
                    writer.WriteLine("{0};{1};{2};{3};{4};{5}",
                        call.ThreadId,
                        call.StartTime.ToString(CultureInfo.InvariantCulture),
                        call.EndTime.ToString(CultureInfo.InvariantCulture),
                        (call.EndTime - call.StartTime).ToString(CultureInfo.InvariantCulture),
                        call.Level,
                        EscapeCsvString(call.What, ";"));
                }
            }
        }

        private static string EscapeCsvString(string value, string delimiter)
        {
            // A field that contains the delimiter, a quote or a line break is quoted, with inner
            // quotes doubled; for example, a;"b" becomes "a;""b""".
            if (value.Contains(delimiter) || value.Contains("\"") || value.Contains("\r") || value.Contains("\n"))
                return "\"" + value.Replace("\"", "\"\"") + "\"";

            return value;
        }

        private class Call : IDisposable
        {
            private readonly Action<Call> onDispose;

            public Call(int level, string what, Action<Call> onDispose)
            {
                ThreadId = Thread.CurrentThread.ManagedThreadId;
                StartTime = Now;
                Level = level;
                What = what;
                this.onDispose = onDispose;
            }

            public double EndTime { get; private set; }

            public int Level { get; private set; }

            public double StartTime { get; private set; }

            public int ThreadId { get; private set; }

            public string What { get; private set; }

            private static double Now
            {
                // Stopwatch ticks are converted to milliseconds: at a frequency of 10,000,000
                // ticks per second, 25,000 ticks give 2.5.
                get { return stopWatch.ElapsedTicks / (double)Stopwatch.Frequency * 1000; }
            }

            public void Dispose()
            {
                EndTime = Now;
                onDispose(this);
            }
        }

        private class ThreadLogger
        {
            private Stack<Call> callStack = new Stack<Call>();

            public Call Begin(string what)
            {
                // The level is the stack depth before the push, so an outermost span is level 0
                // and a span begun inside it is level 1.
                var call = new Call(callStack.Count, what, EndCall);
                callStack.Push(call);
                return call;
            }

            private void EndCall(Call obj)
            {
                // Popping continues until the disposed call is reached, so spans begun inside it
                // but never disposed are discarded with it and later levels stay correct.
                Call call = callStack.Pop();
                while (call != obj)
                    call = callStack.Pop();
            }
        }
    }
}
