/*
 * Holds the per-column switches for the query log. Each true flag adds one column to the file and
 * one value to every row written. The defaults enable every column except the raw query text.
 */
namespace Elteno.Dxp.Data.Cxx
{
  internal class CxxQueryLoggerFieldSettings
  {
    public CxxQueryLoggerFieldSettings()
    {
      Query = false;
      QueryWithoutGuids = true;
      ExecutionTime = true;
      OverheadTime = true;
      ThreadName = true;
      ThreadId = true;
      LoggingStarted = true;
      LoggingEnded = true;
      Callstack = true;
      DotTiming = true;
      ViewId = true;
    }

    public bool Query { get; set; }

    public bool QueryWithoutGuids{ get; set; }

    public bool ExecutionTime{ get; set; }

    public bool OverheadTime{ get; set; }

    public bool ThreadName{ get; set; }

    public bool ThreadId{ get; set; }

    public bool LoggingStarted{ get; set; }

    public bool LoggingEnded{ get; set; }

    public bool Callstack{ get; set; }

    //Bool for timings dots
    public bool DotTiming{ get; set; }

    public bool ViewId { get; set; }
  }
}
