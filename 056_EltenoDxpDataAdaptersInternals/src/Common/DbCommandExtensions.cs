using System.Data;
using System;
using System.Globalization;

using log4net;

namespace Elteno.Dxp.Data.Adapters.Internals.Common {
	/// <summary>
	/// Provides extension methods for <see cref="IDbCommand"/>.
	/// </summary>
	internal static class DbCommandExtensions {

		/// <summary>
		/// Tries to cancel the command ignoring any exceptions.
		/// </summary>
		/// <param name="command">The command to cancel.</param>
		/// <param name="logger">The logger to use.</param>
		public static void TryCancel(this IDbCommand command, ILog logger) {
			// Guarded so the command text is only formatted when debug logging is on.
			if (logger.IsDebugEnabled) {
				logger.DebugFormat("Trying to cancel '{0}' command '{1}'", command.CommandType, string.IsNullOrEmpty(command.CommandText) ? "(Empty)" : command.CommandText);
			}
			
			try {
				// Any exception from Cancel is logged and swallowed, so callers can cancel during
				// cleanup without losing their own error.
				command.Cancel();
			} catch (Exception e) {
				logger.Error("Cancel command threw an unexpected exception", e);
			}
		}

		/// <summary>
		/// Tries to cancel the command ignoring any exceptions.
		/// </summary>
		/// <param name="command">The command to cancel.</param>
		/// <param name="identifier">The identifier of the query.</param>
		/// <param name="logger">The logger to use.</param>
		public static void TryCancel(this IDbCommand command, Guid identifier, ILog logger) {
			if (logger.IsDebugEnabled) {
				logger.DebugFormat("Trying to cancel query '{0}'", identifier);
			}

			try {
				command.Cancel();
			} catch (Exception e) {
				// The message is formatted before the call because Error takes the message and
				// exception, not a format string.
				logger.Error(string.Format(CultureInfo.InvariantCulture, "Cancel command for query '{0}' threw an unexpected exception", identifier), e);
			}
		}
	}
}
