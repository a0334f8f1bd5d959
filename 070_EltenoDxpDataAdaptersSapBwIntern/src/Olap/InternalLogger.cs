/*
 * Declares the callback shape for passing named, leveled log messages.
 */
using Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap
{
	internal delegate void LogMethod(string loggerName, LogLevelEnum logLevel, string message);
}
