/*
 * Wraps one native query executor. A constructor builds or receives the native handle and checks
 * it and its error codes. It then may start a log context and opens a CxxReader over the results.
 * Callers run Execute or CreateView and read through Reader. Dispose then writes the log record,
 * disposes owned objects and releases the handle. A sampled share of executors is recorded with
 * its creation stack trace in a static dictionary. That dictionary is guarded by liveQueriesLock
 * and exposed through GetLiveQueries. Cancel and Dispose lock the instance, so a cancel never
 * reaches a released handle.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using log4net;
using Elteno.Dxp.Data.Cxx.Internal;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data.Cxx
{
  internal sealed class CxxQueryExecutorImpl : IDisposable
  {
    /// <summary>
    /// Timing logger. Log writes a trace line to it when trace level is enabled. Its trace level
    /// also decides, at construction, whether a log context is created.
    /// </summary>
    private static readonly ILog dotLogger = LogManager.GetLogger(Assembly.GetCallingAssembly(),
      "Elteno.Dxp.Data.Cxx.CxxQueryExecutor.Timings");

    /// <summary>
    /// Fraction of executors recorded as live queries. For example, a setting of 5 gives 0.05, so
    /// roughly one executor in twenty is sampled.
    /// </summary>
    private static readonly double LogLiveQueriesShare = Settings.Default.LogLiveQueriesPercentage / 100.0;
    private readonly CxxSession session;
    private readonly DateTime createdAt;
    private readonly int queryId;

    /// <summary>
    /// True only when this instance was sampled into liveQueries, so Dispose removes only entries
    /// that were actually added.
    /// </summary>
    private bool wasAdded = false;
    private static readonly bool LogLiveQueries = Settings.Default.LogLiveQueries;

    private readonly CxxReader reader;

    /// <summary>
    /// Objects owned by this executor. They are disposed once, on Dispose or when construction
    /// fails.
    /// </summary>
    private readonly List<IDisposable> toDispose = new List<IDisposable>();

    private readonly Func<string> queryGetter;

    private static readonly Random Random = new Random();
    /// <summary>
    /// Sampled live executors, keyed by instance, with the stack trace at creation. It is null
    /// until the first sampled executor and is read or changed only under liveQueriesLock.
    /// </summary>
    private static Dictionary<CxxQueryExecutorImpl, string> liveQueries = null;
    private static readonly object liveQueriesLock = new object();

    private readonly CxxLogContext cxxLogContext;
    /// <summary>
    /// Incremented under liveQueriesLock, so sampled executors get ids 1, 2, 3 and so on, while
    /// unsampled ones keep 0.
    /// </summary>
    private static int latestQueryId = 0;

    private QueryExecutorHandle handle;
    private bool disposed;

    public CxxQueryExecutorImpl(CxxSession session, CxxSelectStatement expression,
      CxxQueryExecutionContext context, bool takeOwnership = true)
      : this(session, expression, CxxQueryExecutorFlags.None, context, takeOwnership)
    {
    }

    /// <summary>
    /// With takeOwnership, the context and expression are disposed with this executor. The query
    /// text is read lazily through the expression for logging and ToString.
    /// </summary>
    public CxxQueryExecutorImpl(CxxSession session, CxxSelectStatement expression, CxxQueryExecutorFlags flags,
      CxxQueryExecutionContext context, bool takeOwnership = true)
      : this(session, () => expression.Query, CreateQueryExecutor(session, expression, flags, context),
        takeOwnership ? new IDisposable[] { context, expression } : null)
    {
    }

    /// <summary>
    /// Builds an executor for a single row of a column. It owns nothing, and its query text is the
    /// fixed label "RowIndex".
    /// </summary>
    public CxxQueryExecutorImpl(CxxSession session, CxxColumnId columnId, int rowIndex) : this(session,
      () => "RowIndex",
      NativeMethods.Instance.CreateQueryExecutor(session.Handle, columnId, rowIndex))
    {
    }

    internal CxxQueryExecutorImpl(CxxSession session, Func<string> queryGetter, QueryExecutorHandle handle)
      : this(session, queryGetter, handle, null)
    {
    }

    private CxxQueryExecutorImpl(CxxSession session, Func<string> queryGetter, QueryExecutorHandle handle,
      IDisposable[] owned)
    {
      if (owned != null)
      {
        toDispose.AddRange(owned);
      }
      // Each instance draws once against the configured share. createdAt and queryId are set only
      // for sampled instances and otherwise stay at their defaults.
      if (LogLiveQueries && Random.NextDouble() <= LogLiveQueriesShare)
      {
        lock (liveQueriesLock)
        {
          latestQueryId += 1;
          queryId = latestQueryId;
          if (liveQueries == null)
          {
            liveQueries = new Dictionary<CxxQueryExecutorImpl, string>();
          }
        }

        createdAt = DateTime.UtcNow;

        wasAdded = true;
        lock (liveQueriesLock)
        {
          if (!liveQueries.ContainsKey(this))
          {
            liveQueries.Add(this, Environment.StackTrace);
          }
        }
      }

      this.session = session;
      this.handle = handle;
      this.queryGetter = queryGetter;
      // A zero pointer means native creation failed. Owned objects are released here because no
      // Dispose follows a constructor that throws.
      if (handle.Pointer == IntPtr.Zero)
      {
        DisposeOwned();
        throw new QueryExecutionException("Failed to execute query.");
      }

      // ErrorCodes queries the native handle, so it must be read after the handle field is set. On
      // failure the handle is released and cleared before owned objects are disposed.
      var errorCode = ErrorCodes;
      if (errorCode != CxxQueryExecutionErrorCodes.None)
      {
        this.handle.Dispose();
        this.handle = null;
        DisposeOwned();
        throw new QueryExecutionException("Failed to execute query: " + errorCode);
      }

      // The log context is created only if query logging or trace timing is active at
      // construction. Log does nothing for executors built while both were off.
      if (CxxQueryLoggerService.Instance.IsLogging || dotLogger.Logger.IsEnabledFor(log4net.Core.Level.Trace))
      {
        cxxLogContext = new CxxLogContext(this.queryGetter);
      }

      // The reader is created last, and only from a handle that passed both checks.
      reader = new CxxReader(NativeMethods.Instance.QueryExecutorCreateReader(this.handle));
    }

    public CxxReader Reader => reader;

    public DateTime CreatedAt => createdAt;

    public int QueryId => queryId;

    public CxxQueryExecutionInfoCodes InfoCodes =>
      NativeMethods.Instance.QueryExecutorGetInfoCodes(handle);

    public CxxQueryExecutionErrorCodes ErrorCodes =>
      NativeMethods.Instance.QueryExecutorGetErrorCodes(handle);

    /// <summary>
    /// Hands out the shared dictionary itself together with its lock. Callers must hold lockObject
    /// while using it, and the result is null if nothing has been sampled yet.
    /// </summary>
    public static Dictionary<CxxQueryExecutorImpl, string> GetLiveQueries(out object lockObject)
    {
      lockObject = liveQueriesLock;
      return liveQueries;
    }

    private static QueryExecutorHandle CreateQueryExecutor(CxxSession session, CxxSelectStatement expression,
      CxxQueryExecutorFlags flags, CxxQueryExecutionContext context)
    {
      // An AST statement is passed by native handle; otherwise the query text is sent. Constant
      // propagation is on unless DisableConstantPropagation is set.
      if (expression.IsAst)
      {
        return NativeMethods.Instance.CreateQueryExecutor(session.Handle, expression.Handle, CreateDot(flags),
          flags.HasFlag(CxxQueryExecutorFlags.ImportMode), context.Callbacks.Handle,
          !flags.HasFlag(CxxQueryExecutorFlags.DisableConstantPropagation));
      }
      else
      {
        return NativeMethods.Instance.CreateQueryExecutor(session.Handle, expression.Query, CreateDot(flags),
          flags.HasFlag(CxxQueryExecutorFlags.ImportMode), context.Callbacks.Handle,
          !flags.HasFlag(CxxQueryExecutorFlags.DisableConstantPropagation));
      }
    }

    public void Cancel()
    {
      // Shares the instance lock and disposed flag with Dispose, so a cancel after disposal does
      // nothing instead of calling into a released handle.
      lock (this)
      {
        if (disposed)
        {
          return;
        }

        NativeMethods.Instance.QueryExecutorCancel(handle);
      }
    }

    public void SetLocale(string localeName)
    {
      NativeMethods.Instance.QueryExecutorSetLocale(handle, localeName);
    }

    public CxxQueryExecutionStatus Execute()
    {
      return NativeMethods.Instance.QueryExecutorExecute(handle);
    }

    public CxxQueryExecutionStatus CreateView()
    {
      return NativeMethods.Instance.QueryExecutorCreateView(handle);
    }

    public CxxTableId GetMaterializedTable()
    {
      var tableHandle = NativeMethods.Instance.QueryExecutorGetMaterializedTable(handle);
      return tableHandle.Pointer != IntPtr.Zero ? new CxxTableId(tableHandle) : CxxTableId.None;
    }

    public double GetTotalExecutionTime()
    {
      return NativeMethods.Instance.QueryExecutorGetTotalExecutionTime(handle);
    }

    public double GetOverheadTime()
    {
      return NativeMethods.Instance.QueryExecutorGetOverheadTime(handle);
    }

    /// <summary>
    /// Sizes the array from the native planner step count, then lets the native side fill it with
    /// one string per step.
    /// </summary>
    public string[] GetRuleDots()
    {
      var dots = new string[NativeMethods.Instance.QueryExecutorGetPlannerStepsCount(handle)];
      NativeMethods.Instance.QueryExecutorGetPlannerSteps(handle, dots);
      return dots;
    }

    public string GetTimingDot()
    {
      return NativeMethods.Instance.QueryExecutorGetTimingDot(handle);
    }

    [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed",
      MessageId = "System.IDisposable.Dispose", Justification = "False positive")]
    public void Dispose()
    {
      // The disposed flag makes a second call return at once, so disposing twice is harmless.
      lock (this)
      {
        if (disposed)
        {
          return;
        }

        disposed = true;

        if (LogLiveQueries && wasAdded)
        {
          lock (liveQueriesLock)
          {
            if (liveQueries.ContainsKey(this))
            {
              liveQueries.Remove(this);
            }
          }
        }

        // Log runs before the handle is released because it reads timings, the timing graph and
        // the materialized table from the handle.
        Log();

        foreach (var disposable in toDispose)
        {
          disposable.Dispose();
        }

        handle.Dispose();
        handle = null;
      }
    }

    public override string ToString()
    {
      return string.Format(CultureInfo.InvariantCulture,
        "QueryExecutor [ expression = {0} ]", queryGetter());
    }

    private void DisposeOwned()
    {
      foreach (var disposable in toDispose)
      {
        disposable.Dispose();
      }
    }

    private static bool CreateDot(CxxQueryExecutorFlags flags)
    {
      return flags.HasFlag(CxxQueryExecutorFlags.CreateDotGraph);
    }

    private void Log()
    {
      if(cxxLogContext != null)
      {
        // EndTime is local time, taken at disposal rather than when execution finished.
        cxxLogContext.EndTime = DateTime.Now;
        cxxLogContext.TotalExecutionTime = GetTotalExecutionTime();
        cxxLogContext.OverheadTime = GetOverheadTime();
        if (cxxLogContext.FieldSettings.DotTiming)
        {
          cxxLogContext.DotTiming = GetTimingDot();
        }
        if (cxxLogContext.FieldSettings.ViewId)
        {
          var viewId = GetMaterializedTable();
          // ViewId stays null when the executor produced no materialized table.
          cxxLogContext.ViewId = viewId == CxxTableId.None ? null : viewId.LowLevelRepresentation;
        }

        // log query logging
        if(CxxQueryLoggerService.Instance.IsLogging)
        {
          CxxQueryLoggerService.Instance.Log(cxxLogContext);
        }

        // write timings to the trace log
        if (TraceLogger.IsTraceEnabled(dotLogger))
        {
          TraceLogger.Trace(dotLogger, CxxQueryLoggerService.GetLogString(cxxLogContext));
        }
      }
    }
  }
}
