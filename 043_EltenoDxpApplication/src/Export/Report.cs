using log4net;
using Elteno.Dxp.Application.Export.PreparedExportReport;
using Elteno.Dxp.Internal;
using System;
using System.IO;

namespace Elteno.Dxp.Application.Export
{
	/// <summary>
	/// Represents a report for export.
	/// </summary>
	[ApiVersion("7.12.0")]
	public sealed class Report
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(Report));

		/// <summary>
		/// Report is a thin public wrapper around this object. Equality between reports is by
		/// reference to it, as IsSame shows.
		/// </summary>
		private readonly PreparedExportReport.PreparedExportReport preparedExportReport;

		internal Report(PreparedExportReport.PreparedExportReport preparedExportReport)
		{
			this.preparedExportReport = preparedExportReport;
		}

		/// <summary>
		/// Gets a string containing information about or description of the report.
		/// </summary>
		public string Description
		{
			[ApiVersion("7.12.0")]
			get => preparedExportReport.Description;
		}

		/// <summary>
		/// Gets the name of the report.
		/// </summary>
		public string Name
		{
			[ApiVersion("7.12.0")]
			get => preparedExportReport.Title;
		}

		internal PreparedExportReport.PreparedExportReport PreparedExportReport => preparedExportReport;

		/// <summary>
		/// Exports the report to a PDF file.
		/// </summary>
		/// <param name="fileName">The name of the PDF document.</param>
		[ApiVersion("7.12.0")]
		public bool ExportToPdf(string fileName)
		{
			// Only I/O, argument and access errors are logged and turned into false. Any other
			// exception from the exporter reaches the caller.
			try
			{
				// FileMode.Create overwrites an existing file. The stream is closed here, unlike
				// the Stream overload, where the caller closes it.
				using (var fileStream = File.Open(fileName, FileMode.Create, FileAccess.Write))
				{
					return ExportToPdf(fileStream);
				}
			}
			catch (IOException e)
			{
				Logger.Error("Export failed", e);
			}
			catch (ArgumentException e)
			{
				Logger.Error("Export failed", e);
			}
			catch (UnauthorizedAccessException e)
			{
				Logger.Error("Export failed", e);
			}
			return false;
		}

		/// <summary>
		/// Exports the report to PDF.
		/// </summary>
		/// <param name="outputStream">Output stream, where the PDF data will be written to. The caller is responsible for closing the
		/// stream and flushing it.</param>
		/// <returns>True if the operation was successful, False otherwise</returns>
		[ApiVersion("7.12.0")]
		public bool ExportToPdf(Stream outputStream)
		{
			return ExportToPdf(outputStream, out var _);
		}

		/// <summary>
		/// error is always set: it is empty before the export, holds a fixed message when no
		/// exporter is registered, and otherwise holds whatever the exporter reports.
		/// </summary>
		internal bool ExportToPdf(Stream outputStream, out string error)
		{
			error = string.Empty;

			Logger.InfoFormat("Exporting report '{0}' to PDF...", Name);

			// The actual PDF writing is done by whichever IReportExporter service is registered on
			// the report's context.
			var reportExporter = preparedExportReport.Context.GetService<IReportExporter>();

			if (reportExporter == null)
			{
				error = "No IReportExporter registered.";
				Logger.Error(error);
				return false;
			}

			if (reportExporter.Export(this, outputStream, out error))
			{
				Logger.InfoFormat("Exporting report '{0}' to PDF success!", Name);
				return true;
			}

			Logger.ErrorFormat("Export failed with the following message: {0}", error);
			return false;
		}

		/// <summary>
		/// other must not be null, because its field is read directly.
		/// </summary>
		internal bool IsSame(Report other)
		{
			return ReferenceEquals(preparedExportReport, other.preparedExportReport);
		}
	}
}
