using System;
using System.Collections.Generic;
using System.Linq;

using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Export.Excel {
	/// <summary>
	/// This class contains information about the run-time events while performing an export to Excel.
	/// </summary>
	internal sealed class ExcelExportReport {

		/// <summary>
		/// Thread-static, so Log only records into the report of an export on the same thread;
		/// without one, messages go only to the debug log.
		/// </summary>
		[System.ThreadStatic] private static ExcelExportReport current;
		/// <summary>
		/// A set, so the same message logged for many cells appears only once.
		/// </summary>
		private readonly HashSet<string> messages = new HashSet<string>();
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(ExcelExportReport));

		private ExcelExportReport() { }

		public enum Status {
			None = 0,
			Success,
			Aborted,
			Exception,
		}

		public Exception Exception { get; private set; }

		/// <summary>
		/// Returns a copy of the collected messages.
		/// </summary>
		public HashSet<string> Messages {
			get {
				return messages.ToHashSet();
			}
		}

		/// <summary>
		/// The executed result.
		/// </summary>
		public Status Result { get; private set; }

		public static IDisposable Create(out ExcelExportReport report) {
			report = new ExcelExportReport();
			return new Handle(report);
		}

		/// <summary>
		/// Post a formatted message to the current report.
		/// </summary>
		[StringFormatMethod("format")]
		public static void Log(string format, params object[] args) {
			string message = Localization.FormatInvariant(format, args);
			log.Debug(message);
			current?.messages.Add(message);
		}

		/// <summary>
		/// If this instance contains any messages, publish them to the given notification service.
		/// </summary>
		public void Notify(NotificationService notificationService) {
			if (messages.Count == 0) {
				return;
			}

			Robustness.ValidateNotNull(notificationService)
                .AddInformationNotification(Properties.Resources.ExcelExportReport_NotificationTitle,
                Properties.Resources.ExcelExportReport_NotificationSummary, string.Join(Environment.NewLine, messages));
		}

		public ExcelExportReport WithException(Exception exception) {
			Result = Status.Exception;
			Exception = exception;
			return this;
		}

		public ExcelExportReport WithResult(Status result) {
			Result = result;
			return this;
		}

		private class Handle : IDisposable {
			public Handle(ExcelExportReport report) {
				// Reports cannot nest on one thread; the handle must be disposed before another
				// Create.
				if (current != null) {
					throw ExceptionHelper.InvalidOperation("Attempt to ExcelExportReport.Current twice");
				}
				current = report;
			}

			public void Dispose() {
				current = null;
			}
		}
	}
}
