using log4net;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Automation.Extension;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Automation.Tasks.Properties;
using Elteno.Dxp.Data.Export;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Globalization;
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
