using System;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;

using log4net;

using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Automation.Extension;
using Elteno.Dxp.Automation.Tasks.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Automation.Tasks.Tasks
{
	/// <summary>
	/// Task class to export datatable from analysis to library.
	/// </summary>
	[EltenoInternal, XmlRoot(Namespace = "urn:tibco:elteno.dxp.automation.tasks")]
	public sealed class ExportDataToLibrary : TaskBase
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(ExportDataToLibrary));

		/// <summary>
		/// Creates an instance of ExportDataToLibrary
		/// </summary>
		/// <param name="dataTableId"> The id of the data table to export. </param>
		/// <param name="dataTableName"> The name of the data table to export. </param>
		/// <param name="keywords"> Keywords to add to the item in the library. </param>
		/// <param name="description"> Text description to add to the item in the library, can contain tags.</param>
		/// <param name="libraryPath"> Path in library where to export item to. </param>
		public ExportDataToLibrary(Guid dataTableId, string dataTableName, string keywords, string description, string libraryPath)
			: base(Resources.ExportDataToLibraryTitle, Resources.ExportDataToLibraryDescription, false)
		{
			this.DataTableId = dataTableId;
			this.DataTableName = dataTableName;
			this.Keywords = keywords;
			this.DescriptionText = description;
			this.LibraryPath = libraryPath;
		}

		/// <summary>
		/// Creates an instance of ExportDataToLibrary
		/// </summary>
		public ExportDataToLibrary()
			: this(Guid.Empty, string.Empty, string.Empty, string.Empty, string.Empty)
		{
		}

		/// <summary>
		/// The data table id to export.
		/// </summary>
		public Guid DataTableId { get; set; }

		/// <summary>
		/// The data table name to export.
		/// </summary>
		public string DataTableName { get; set; }

		/// <summary>
		/// The path in library where to export item to.
		/// </summary>
		public string LibraryPath { get; set; }

		/// <summary>
		/// Keywords to add to the item in the library.
		/// </summary>
		public string Keywords { get; set; }

		/// <summary>
		/// Text description to add to the item in the library, can contain tags.
		/// </summary>
		public string DescriptionText { get; set; }

		/// <summary>
		/// Execute the task.
		/// </summary>
		protected override TaskExecutionStatus ExecuteCore(TaskExecutionContext context)
		{
			var app = context.Application;
			if (app.Document == null)
			{
				Log.ErrorFormat(CultureInfo.InvariantCulture, "Exporting table {0} ({1}) as SBDF to library path {2} failed since no analysis loaded.", this.DataTableName, this.DataTableId, this.LibraryPath);
				return new TaskExecutionStatus(false, Resources.NoAnalysisLoaded);
			}
			
			// Guid.Empty is the parameterless constructor's default, so it means no table was
			// chosen.
			if (this.DataTableId == Guid.Empty)
			{
				Log.ErrorFormat(CultureInfo.InvariantCulture, "Exporting table {0} ({1}) as SBDF to library path {2} failed since no data table selected.", this.DataTableName, this.DataTableId, this.LibraryPath);
				return new TaskExecutionStatus(false, Resources.DataTableNotSelected);
			}

			if (string.IsNullOrWhiteSpace(this.LibraryPath))
			{
				Log.ErrorFormat(CultureInfo.InvariantCulture, "Exporting table {0} ({1}) as SBDF to library path {2} failed since no library path selected.", this.DataTableName, this.DataTableId, this.LibraryPath);
				return new TaskExecutionStatus(false, Resources.LibraryPathNotSelected);
			}

			// The table is found by id only; DataTableName is used just in messages, so a renamed
			// table still exports.
			if (!app.Document.Data.Tables.TryGetValue(this.DataTableId, out DataTable dataTable))
			{
				// The list of tables present is built only for this error log, e.g. "A (id1), B
				// (id2), ".
				Log.ErrorFormat(CultureInfo.InvariantCulture, "Exporting table {0} ({1}) as SBDF to library path {2} failed since data table not found in analysis {3}. Data tables in analysis: {4}.", this.DataTableName, this.DataTableId, this.LibraryPath, app.DocumentMetadata.LoadedFromLibraryPath, app.Document.Data.Tables.Aggregate(string.Empty, (current, dt) => current + (dt.Name + " (" + dt.Id.ToString() + "), ")));
				var errMsg = Localization.FormatInvariant(Resources.DataTableSelectedNotInAnalysisError, this.DataTableName, this.DataTableId, app.DocumentMetadata.LoadedFromLibraryPath);
				return new TaskExecutionStatus(false, errMsg);
			}
			
			// Tags are expanded only after validation, so the whitespace check runs on the raw
			// path text.
			var libPath = context.ExpandTags(this.LibraryPath);
			var desc = context.ExpandTags(this.DescriptionText);
			Log.InfoFormat(CultureInfo.InvariantCulture, "Exporting table '{0}' ({1}) from analysis '{2}' as SBDF to library path '{3}'.", dataTable.Name, this.DataTableId, app.DocumentMetadata.LoadedFromLibraryPath, libPath);
			try
			{
				// "AllRows" exports every row whatever the filtering.
				ExportHandler.ExportDataTableAsSbdfToLibrary(dataTable, "AllRows", libPath, desc, this.Keywords, app);
			}
			catch (LibraryException e)
			{
				Log.ErrorFormat(CultureInfo.InvariantCulture, "Failed to export data table '{0}' ({1}) from analysis '{2}' as SBDF to library path '{3}'. Reason: {4}", dataTable.Name, this.DataTableId, app.DocumentMetadata.LoadedFromLibraryPath, libPath, e);
				return new TaskExecutionStatus(false, e.Message);
			}

			return new TaskExecutionStatus(true);
		}
	}
}
