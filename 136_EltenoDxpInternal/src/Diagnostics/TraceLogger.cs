using System;
using System.Globalization;

using log4net;
using log4net.Filter;

namespace Elteno.Dxp.Internal.Diagnostics
{
	/// <summary>
	/// Assists in usage of log4net trace level logging.
	/// </summary>
	internal static class TraceLogger
	{
		/// <summary>
		/// Checks if the trace level logging is enabled for the sending log4net.
		/// </summary>
		/// <param name="log">The logger's log4net logging context.</param>
		internal static bool IsTraceEnabled(ILog log)
		{
			// Callers should test this before building costly trace messages, since Trace and
			// TraceFormat do no check of their own.
			return log.Logger.IsEnabledFor(log4net.Core.Level.Trace);
		}

		/// <summary>
		/// Logs a trace message for the sending log4net without local formatting.
		/// </summary>
		/// <param name="log">The logger's log4net logging context.</param>
		/// <param name="message">The message to log.</param>
		internal static void Trace(ILog log, string message)
		{
			// A null caller type leaves log4net to find the call site itself; the null exception
			// means no stack trace is attached.
			log.Logger.Log(null, log4net.Core.Level.Trace, message, null);
		}

		/// <summary>
		/// Formats a message and then logs it as a trace message for the sending log4net.
		/// </summary>
		/// <param name="log">The logger's log4net logging context.</param>
		/// <param name="nonLocalizedMessage">Non-localized format string.</param>
		/// <param name="args">Format arguments.</param>
		/// <remarks>
		/// This method also sets the IFormatProvider to CultureInfo.InvariantCulture when calling the
		/// log4net logging method.
		/// </remarks>
		internal static void TraceFormat(ILog log, string nonLocalizedMessage, params object[] args)
		{
			// The message is formatted before log4net checks the level, so the cost is paid even
			// when trace is disabled. The invariant culture keeps numbers and dates the same
			// whatever the machine's locale. A format string whose placeholders exceed args throws
			// FormatException.
			log.Logger.Log(null, log4net.Core.Level.Trace, string.Format(CultureInfo.InvariantCulture, nonLocalizedMessage, args), null);
		}
	}
}
