using log4net;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Automation.Extension;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Automation.Tasks.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Export;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Elteno.Dxp.Automation.Tasks.Tasks
{
	/// <summary>
	/// Task class to export data to file.
	/// </summary>
	[EltenoInternal, XmlRoot(Namespace = "urn:tibco:elteno.dxp.automation.tasks")]
	public sealed class ExportDataToFile : TaskBase
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(ExportDataToFile));

		/// <summary>
		/// Creates a new <see cref="ExportDataToFile"/> instance.
		/// </summary>
		public ExportDataToFile()
			: base(Resources.ExportDataToFileTitle,
					Resources.ExportDataToFileDescription,
					false)
		{
			// Defaults to exporting the table view, so a data table export has to turn this off.
			this.ExportTableVisualization = true;
		}

		/// <summary>
		/// Gets or sets a value indicating whether to export the selected table visualization.
		/// </summary>
		public bool ExportTableVisualization { get; set; }

		/// <summary>
		/// The data table id.
		/// </summary>
		public Guid DataTableId { get; set; }

		/// <summary>
		/// The data table name.
		/// </summary>
		public string DataTableName { get; set; }

		/// <summary>
		/// The visualization id.
		/// </summary>
		public Guid VisualizationId { get; set; }

		/// <summary>
		/// The visualization name.
		/// </summary>
		public string VisualizationName { get; set; }

		/// <summary>
		/// The export format name.
		/// </summary>
		public string ExportFormatName { get; set; }

		/// <summary>
		/// The export format display name.
		/// </summary>
		public string ExportFormatDisplayName { get; set; }

		/// <summary>
		/// The export file path.
		/// </summary>
		public string FilePath { get; set; }

		/// <summary>
		/// Exports the selected table visualization, or the selected data table, to the file path
		/// with the selected export format.
		/// </summary>
		protected override TaskExecutionStatus ExecuteCore(TaskExecutionContext context)
		{
			var app = context.Application;
			if (app.Document == null)
			{
				Log.ErrorFormat(CultureInfo.InvariantCulture, "Exporting {0} failed since no analysis loaded.", this.GetLogString());
				return new TaskExecutionStatus(false, Resources.NoAnalysisLoaded);
			}

			if (string.IsNullOrWhiteSpace(this.FilePath))
			{
				return new TaskExecutionStatus(false, Resources.FilePathNotSelected);
			}

			// Tags are expanded only after validation, so the whitespace check runs on the raw
			// path text. The folder must exist before anything is written.
			var filePath = context.ExpandTags(this.FilePath);
			if (!Common.TrySplitOutputPathIntoDirectoryAndFileWithCheck(filePath, out _, out _, out var errorMessage))
			{
				Log.ErrorFormat(CultureInfo.InvariantCulture, "Exporting {0} failed: {1}", this.GetLogString(), errorMessage);
				return new TaskExecutionStatus(false, errorMessage);
			}

			var factory = GetSelectedFactory(app.GetService<LicensedDataWriterRegistry>(), this.ExportFormatName);
			if (factory == null)
			{
				Log.ErrorFormat(CultureInfo.InvariantCulture, "Exporting {0} failed since the export format is not available.", this.GetLogString());
				return new TaskExecutionStatus(false, Resources.ExportFormatNotSelected);
			}

			Log.InfoFormat(CultureInfo.InvariantCulture, "Exporting {0}", this.GetLogString());
			try
			{
				if (this.ExportTableVisualization)
				{
					if (!Common.TryGetVisualFromDocument(app.Document, this.VisualizationId, out Visual visual))
					{
						return new TaskExecutionStatus(false, Localization.Format(Resources.VisualizationNotLoadedError, this.VisualizationId));
					}

					// Table plots are written with the chosen format; other visualizations can only
					// give their details as a spreadsheet.
					var visualization = visual.As<Visualization>();
					if (visualization is TablePlotBase tablePlot)
					{
						var columns = tablePlot.TableColumns.Select(c => c.Name).ToList();
						ExportHandler.ExportTablePlotToDisk(factory, tablePlot, columns, false, filePath, ExportDataLimitValidator);
					}
					else if (visualization != null && DataWriterTypeIdentifiers.SpreadsheetDataWriter.Equals(factory.TypeId))
					{
						ExportHandler.ExportVisualizationDetailsToDisk(visualization, filePath, false);
					}
					else
					{
						return new TaskExecutionStatus(false, Resources.ExportDataToFileVisualizationNotOfCorrectType);
					}
				}
				else
				{
					if (!app.Document.Data.Tables.TryGetValue(this.DataTableId, out DataTable dataTable))
					{
						return new TaskExecutionStatus(false, Localization.Format(Resources.DataTableNotFoundError, this.DataTableId));
					}

					var columns = dataTable.Columns.Select(c => c.Name).ToList();
					ExportHandler.ExportDataTableToDisk(factory, dataTable, columns, app.Document.Data.AllRows, filePath, ExportDataLimitValidator);
				}
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
			{
				Log.ErrorFormat(CultureInfo.InvariantCulture, "Failed exporting {0} Reason: {1}", this.GetLogString(), e);
				return new TaskExecutionStatus(false, e.Message);
			}

			return new TaskExecutionStatus(true);
		}

		/// <summary>
		/// Gets the selected factory.
		/// </summary>
		internal static DataWriterFactory GetSelectedFactory(LicensedDataWriterRegistry registry, string exportFormatName)
		{
			Robustness.ValidateArgumentNotNull("registry", registry);

			// The first writer whose type name matches, ignoring case, is returned; null when none
			// match or the name is null.
			return registry.DataWriters.FirstOrDefault(f => IsFactoryId(f.TypeId, exportFormatName));
		}

		/// <summary>
		/// Is the given factory of the given name.
		/// </summary>
		internal static bool IsFactoryId(TypeIdentifier writerType, string exportFormatName)
		{
			Robustness.ValidateArgumentNotNull("writerType", writerType);
			return string.Equals(writerType.Name, exportFormatName, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Export data limit validator.
		/// </summary>
		/// <param name="rowsOverLimit">If the row count is over the limit.</param>
		/// <param name="maxRowsCount">The max row count.</param>
		/// <param name="columnsOverLimit">Is the column count over the limit.</param>
		/// <param name="maxColumnCount">The max column count.</param>
		private static void ExportDataLimitValidator(bool rowsOverLimit, int maxRowsCount, bool columnsOverLimit, int maxColumnCount)
		{
			// Only logs warnings and never stops the export; the output is cut to the first rows
			// and columns.
			if (columnsOverLimit && rowsOverLimit)
				Log.WarnFormat(CultureInfo.InvariantCulture, "The selected output has a limitation of {0} rows and {1} columns and only the first {0} rows and {1} columns of the selected data will be exported.", maxRowsCount, maxColumnCount);
			else if (columnsOverLimit)
				Log.WarnFormat(CultureInfo.InvariantCulture, "The selected output has a limitation of {0} columns and only the first {0} columns of the selected data will be exported.", maxColumnCount);
			else if (rowsOverLimit)
				Log.WarnFormat(CultureInfo.InvariantCulture, "The selected output has a limitation of {0} rows and only the first {0} rows of the selected data will be exported.", maxRowsCount);
		}

		/// <summary>
		/// Get a log string for the static state of the task.
		/// </summary>
		private string GetLogString()
		{
			// A view export logs only the view's name and id, a table export only the table's, and
			// both end with path and format.
			return (this.ExportTableVisualization
				? Localization.FormatInvariant("Visualization '{0}' ({1}).", this.VisualizationName, this.VisualizationId)
				: Localization.FormatInvariant("Data Table '{0}' ({1})", this.DataTableName, this.DataTableId))
				+ Localization.FormatInvariant(" to '{0}' using '{1}' ({2}).", this.FilePath, this.ExportFormatName, this.ExportFormatDisplayName);
		}
	}
}
