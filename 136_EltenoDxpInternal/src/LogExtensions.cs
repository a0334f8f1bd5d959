using System;
using log4net;

namespace Elteno.Dxp.Internal
{
	/// <summary>
	/// Logging helpers that build the message only when its level is enabled.
	/// </summary>
	internal static class LogExtensions
	{
		/// <summary>
		/// Logs the message that <paramref name="message"/> gives at debug level, calling it only
		/// when debug logging is enabled.
		/// </summary>
		internal static void DebugIfEnabled(this ILog log, Func<string> message)
		{
			if (log.IsDebugEnabled)
			{
				log.Debug(message());
			}
		}
	}
}
