/*
 * Debug-logs the start and end of one operation with elapsed time, prefixing every message with a
 * context tag that defaults to "MDOLAP". The constructor logs the start. Later success, failure or
 * error calls report the time since the last timed message.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using log4net;
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.Mdolap
{
	internal class MdolapDebugLogger
	{
		private readonly string _logContext;
		private readonly string _operationDescription;
		private DateTime _operationStartTime;

		public MdolapDebugLogger(ILog logger, string logContext, string operationDescription)
		{
			_logContext = logContext;
			_operationDescription = operationDescription;
			Log(logger, _operationDescription + " ...");
			// The start time is taken after the opening message, so writing that message is not
			// counted.
			_operationStartTime = DateTime.Now;
		}

		internal MdolapDebugLogger(ILog logger, string operationDescription)
			: this(logger, "MDOLAP", operationDescription)
		{
		}

		public void LogSuccess(ILog logger)
		{
			LogWithDuration(logger, null);
		}

		public void LogFailure(ILog logger, Exception ex)
		{
			string message = string.Format(CultureInfo.InvariantCulture, "... {0} failed with exception: {1}", _operationDescription, ex.Message);
			Log(logger, message, _operationStartTime);
		}

		/// <summary>
		/// A null error counts as success.
		/// </summary>
		public void LogError(ILog logger, DataAdapterError error)
		{
			if (error == null)
			{
				LogSuccess(logger);
			}
			else
			{
				LogWithDuration(logger, "failed with error: " + error.GetShortDisplayMessage());
			}
		}

		public void LogWithDuration(ILog logger, [Localizable(false)] string message)
		{
			string fullMessage = string.Format(CultureInfo.InvariantCulture, "... {0} {1}", _operationDescription, message ?? "succeeded");
			Log(logger, fullMessage, _operationStartTime);
		}

		/// <summary>
		/// Each timed message resets the start time, so durations are incremental: built at t, a
		/// timed log at t+2s shows 2s, and a second one at t+5s shows 3s. Untimed messages leave
		/// the start time unchanged.
		/// </summary>
		public void Log(ILog logger, [Localizable(false)] string message, DateTime? startTime)
		{
			string durationMessage = startTime.HasValue
				? string.Format(CultureInfo.InvariantCulture, " (duration: {0})", DateTime.Now - startTime.Value)
				: string.Empty;
			logger.Debug(string.Format(CultureInfo.InvariantCulture, "{0}: {1}{2}", _logContext, message, durationMessage));
			if (startTime.HasValue)
			{
				_operationStartTime = DateTime.Now;
			}
		}

		public void Log(ILog logger, string message)
		{
			Log(logger, message, null);
		}
	}
}
