/*
 * Process-wide singleton that writes one row per finished query executor through StdfTableWriter.
 * StartLogging picks the columns from a CxxQueryLoggerFieldSettings, opens the file and creates
 * the writer. Each executor's Log call then appends a row with the same columns in the same order
 * and flushes it at once. StopLogging closes the writer. logFileLock guards the writer and
 * settings changes. GetLogString separately builds the semicolon-separated line used for trace
 * logging.
 */
using System;
using System.IO;
using System.Text;
using Elteno.Dxp.Data.Formats.Stdf;

namespace Elteno.Dxp.Data.Cxx
{
  internal class CxxQueryLoggerService
  {
    private static readonly CxxQueryLoggerService instance = new CxxQueryLoggerService();

    /// <summary>
    /// Read without locking through IsLogging. It is set true only after the writer exists, and set
    /// false as soon as closing begins.
    /// </summary>
    private bool isLogging;
    private readonly object logFileLock = new object();
    private string currentLogFile;

    private StdfTableWriter stdfTableWriter;

    private CxxQueryLoggerFieldSettings settings;

    private CxxQueryLoggerService()
    {
      this.isLogging = false;
    }

    public static CxxQueryLoggerService Instance
    {
      get { return instance; }
    }

    public bool IsLogging
    {
      get { return isLogging; }
    }

    /// <summary>
    /// Empty until logging first starts; it keeps the last path after StopLogging.
    /// </summary>
    public string CurrentLogFile
    {
      get
      {
        if (currentLogFile == null)
        {
          return string.Empty;
        }

        return currentLogFile;
      }
    }

    /// <summary>
    /// Null until StartLogging is first called.
    /// </summary>
    public CxxQueryLoggerFieldSettings FieldSettings => settings;

    //Generates the string written to the trace log
    public static string GetLogString(CxxLogContext cxxLogContext)
    {
      // Fields are joined by ';'. For example, a null DotTiming gives "text;1.5;0.2;", since
      // appending null adds nothing. Numbers are formatted with the current culture.
      var logStringBuilder = new StringBuilder();
      logStringBuilder.Append(cxxLogContext.QueryWithoutGuids);
      logStringBuilder.Append(';');
      logStringBuilder.Append(cxxLogContext.TotalExecutionTime);
      logStringBuilder.Append(';');
      logStringBuilder.Append(cxxLogContext.OverheadTime);
      logStringBuilder.Append(';');
      logStringBuilder.Append(cxxLogContext.DotTiming);
      return logStringBuilder.ToString();
    }

    public void Log(CxxLogContext cxxLogContext)
    {
      string queryString = null;
      if (settings.Query)
      {
        queryString = cxxLogContext.Query;
      }

      string queryWithoutGuidsString = null;
      if (settings.QueryWithoutGuids)
      {
        queryWithoutGuidsString = cxxLogContext.QueryWithoutGuids;
      }

      lock (logFileLock)
      {
        // Returns without writing when logging was stopped after the caller checked IsLogging.
        if (stdfTableWriter == null) return;
        // Values must be written in exactly the order StartLogging adds columns. Any change to the
        // order in one method needs the same change in the other.
        if (settings.Query)
        {
          stdfTableWriter.WriteValue(queryString);
        }

        if (settings.QueryWithoutGuids)
        {
          stdfTableWriter.WriteValue(queryWithoutGuidsString);
        }

        if (settings.ExecutionTime)
        {
          stdfTableWriter.WriteValue(cxxLogContext.TotalExecutionTime);
        }

        if (settings.OverheadTime)
        {
          stdfTableWriter.WriteValue(cxxLogContext.OverheadTime);
        }

        if (settings.ThreadName)
        {
          stdfTableWriter.WriteValue(cxxLogContext.ThreadName);
        }

        if (settings.ThreadId)
        {
          stdfTableWriter.WriteValue(cxxLogContext.ThreadId);
        }

        if (settings.LoggingStarted)
        {
          stdfTableWriter.WriteValue(cxxLogContext.StartTime);
        }

        if (settings.LoggingEnded)
        {
          stdfTableWriter.WriteValue(cxxLogContext.EndTime);
        }

        if (settings.Callstack)
        {
          stdfTableWriter.WriteValue(cxxLogContext.Callstack);
        }

        if(settings.DotTiming)
        {
          stdfTableWriter.WriteValue(cxxLogContext.DotTiming);
        }

        if (settings.ViewId)
        {
          stdfTableWriter.WriteValue(cxxLogContext.ViewId);
        }

        // Each row is flushed, so the file is complete up to the last finished query.
        stdfTableWriter.WriteLine();
        stdfTableWriter.Flush();
      }
    }

    public void StartLogging(string fileLocation, string fileName, CxxQueryLoggerFieldSettings settings)
    {
      // Appends ".txt" to the name; for example, location "logs" and name "q1" give "logs\q1.txt"
      // on Windows.
      var filePath = Path.Combine(fileLocation, fileName + ".txt");
      StartLogging(settings, filePath);
    }

    public void StartLogging(CxxQueryLoggerFieldSettings settings, string filePath)
    {
      lock (logFileLock)
      {
        // Any previous writer is closed first, so restarting switches files instead of leaving two
        // open.
        CloseLogStdfWriter();

        this.settings = settings;

        // The column order here fixes the order in which Log must write values.
        var columnBuilder = new StdfTableMetadataBuilder();
        if (this.settings.Query)
        {
          columnBuilder.AddColumn(new StdfColumnMetadata("Query", StdfValueType.String));
        }

        if (this.settings.QueryWithoutGuids)
        {
          columnBuilder.AddColumn(new StdfColumnMetadata("Query without guids", StdfValueType.String));
        }

        if (this.settings.ExecutionTime)
        {
          columnBuilder.AddColumn(new StdfColumnMetadata("Execution time", StdfValueType.Double));
        }

        if (this.settings.OverheadTime)
        {
          columnBuilder.AddColumn(new StdfColumnMetadata("Overhead time", StdfValueType.Double));
        }

        if (this.settings.ThreadName)
        {
          columnBuilder.AddColumn(new StdfColumnMetadata("Thread name", StdfValueType.String));
        }

        if (this.settings.ThreadId)
        {
          columnBuilder.AddColumn(new StdfColumnMetadata("Thread id", StdfValueType.Int));
        }

        if (this.settings.LoggingStarted)
        {
          columnBuilder.AddColumn(new StdfColumnMetadata("Logging started", StdfValueType.DateTime));
        }

        if (this.settings.LoggingEnded)
        {
          columnBuilder.AddColumn(new StdfColumnMetadata("Logging ended", StdfValueType.DateTime));
        }

        if (this.settings.Callstack)
        {
          columnBuilder.AddColumn(new StdfColumnMetadata("Callstack", StdfValueType.String));
        }

        if (this.settings.DotTiming)
        {
          columnBuilder.AddColumn(new StdfColumnMetadata("DotTiming", StdfValueType.String));
        }

        if (this.settings.ViewId)
        {
          columnBuilder.AddColumn(new StdfColumnMetadata("ViewId", StdfValueType.String));
        }

        var metadata = columnBuilder.Build();

        this.currentLogFile = filePath;
        // FileMode.Create overwrites an existing file at the path. If opening fails, the exception
        // propagates with the previous writer already closed and isLogging false.
        var fileStream = new FileStream(filePath, System.IO.FileMode.Create);

        this.stdfTableWriter = new StdfTableWriter(fileStream, metadata);
      }

      // Set after the writer exists, so executors see IsLogging only once rows can be written.
      isLogging = true;
    }

    public void StopLogging()
    {
      CloseLogStdfWriter();
    }

    private void CloseLogStdfWriter()
    {
      lock (logFileLock)
      {
        // Cleared first so that new executors stop creating log contexts. Log still checks the
        // writer itself.
        isLogging = false;
        if (stdfTableWriter != null)
        {
          stdfTableWriter.Close();
          stdfTableWriter.Dispose();
          stdfTableWriter = null;
        }
      }
    }
  }
}
