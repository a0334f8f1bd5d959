/*
 * Runs a web dialog that exports either a data table, optionally limited by a selection, or the
 * data behind a visualization on the active page to a downloadable file. The constructor takes one
 * snapshot of the page's exportable visuals and of the non-external tables, each with a
 * preselected index. Client read calls return those lists plus markings and file formats.
 * GetDialogData is the only place that loads the ordered writer factories, and SaveData reads them
 * later. SaveData picks a writer, builds a file name, writes through the nested wrapper into an
 * export result part, registers the result and sends a download script.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Export;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Web.Forms;
using Elteno.Dxp.Web.Utilities;
using ColorTranslator = Elteno.Dxp.Web.Utilities.ColorTranslator;

namespace Elteno.Dxp.Web;

/// <summary>
/// Server side of the client control ExportDataToFileControl, identified to the client by the view
/// Id.
/// </summary>
internal class ExportDataWebView : WebView<Document>
{
	private readonly Document document;

	/// <summary>
	/// Callback from the owner, invoked with this view when the client sends CloseDialog.
	/// </summary>
	private readonly Action<ExportDataWebView> removeFromParent;

	/// <summary>
	/// When true, the data canvas's active table is preselected over the active visualization's
	/// table, and the flag is passed on to the client in the dialog data.
	/// </summary>
	private readonly bool isDataCanvasVisible;

	/// <summary>
	/// Built once in the constructor and never rebuilt, so visuals added to the page later do not
	/// appear in this dialog.
	/// </summary>
	private readonly MockComboBox<VisualizationItem> dataVisualizations;

	private readonly MockComboBox<DataTableItem> dataTableItems;

	private readonly LicensedDataWriterRegistry dataWriterRegistry;

	/// <summary>
	/// Null until GetDialogData runs; GetCurrentFactory and GenerateAllFileFormats both enumerate
	/// it.
	/// </summary>
	private IList<DataWriterFactory> dataWriterFactories;

	public ExportDataWebView(Document model, Action<ExportDataWebView> removeFromParent, bool isDataCanvasVisible)
		: base(model)
	{
		this.removeFromParent = removeFromParent;
		this.isDataCanvasVisible = isDataCanvasVisible;
		document = model;
		dataWriterRegistry = model.RequireService<LicensedDataWriterRegistry>();
		// Both lists are taken from the page that is active at construction time, while later
		// reads use whatever snapshot node they are given.
		dataVisualizations = PopulateVisualizationComboBox(model.PageManager.ActivePage);
		dataTableItems = PopulateDataTableComboBox(model.PageManager.ActivePage, model.Data, isDataCanvasVisible);
	}

	protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, Document snapshotNode)
	{
		// Hands the view Id to the client control so that its read and modify calls are routed
		// back to this instance.
		scriptBuilder.AppendFormat("Elteno.Application.ExportDataToFileControl.initialize('{0}');", base.Id);
	}

	/// <summary>
	/// Left empty: document changes push nothing to the client, and the dialog refreshes only
	/// through explicit read calls.
	/// </summary>
	protected override void OnUpdateRequired(bool isStreaming)
	{
	}

	public void Initialize()
	{
		// Sends the initialization script built by GetInitializationScriptCore.
		Update(GetInitializationScripts());
	}

	protected override void InvokeModifyImpl(string method, string args)
	{
		// Arguments are parsed before the switch, so CloseDialog also needs args that parse as
		// JSON. Enum.Parse throws on a method name that is not in ModifyMethods.
		ExportDataToFileControl.Arguments arguments = ExportDataToFileControl.Arguments.FromJson(args);
		switch ((ExportDataToFileControl.ModifyMethods)Enum.Parse(typeof(ExportDataToFileControl.ModifyMethods), method))
		{
		case ExportDataToFileControl.ModifyMethods.CloseDialog:
			removeFromParent(this);
			break;
		case ExportDataToFileControl.ModifyMethods.SaveData:
		{
			// Marks the result as one the framework can and should handle itself.
			ExportResult exportResult = new ExportResult
			{
				CanFrameworkHandleResult = true,
				ShouldFrameworkHandleResult = true
			};
			DataWriterFactory currentFactory = GetCurrentFactory(arguments);
			TypeIdentifier typeIdentifier = currentFactory.TypeId;
			string text = GenerateFileName(arguments);
			// Only the first extension of the writer is appended; a name "Sales" with extensions
			// {"xlsx"} becomes "Sales.xlsx".
			text = text + "." + currentFactory.SupportedFileExtension.GetExtensions()[0];
			ExportResultPart exportResultPart = exportResult.AddPart(text);
			// If AddPart returns null, nothing is written, registered or sent to the client.
			if (exportResultPart != null)
			{
				// The stream is disposed before the result is registered, so the part is complete
				// when the client fetches it.
				using (Stream stream = exportResultPart.GetStream())
				{
					new WebExportableWrapper(document, typeIdentifier).Export(stream, arguments);
				}
				IExportResults service = document.GetService<IWebAnalysis>().GetService<IExportResults>();
				// Registering under the result's Id lets the open script built next refer to it.
				service.AddResult(exportResult.Id, exportResult);
				string script = ScriptBuilder.BuildExportResultOpenScript(exportResult, download: true);
				Update(script);
			}
			break;
		}
		}
		// The base implementation runs after every handled method, including CloseDialog.
		base.InvokeModifyImpl(method, args);
	}

	protected override IReadResult InvokeReadImpl(string method, string args, Document snapshotNode, ReadContext readContext)
	{
		// Enum.Parse throws on a name that is not in ReadMethods, so unknown names never reach the
		// default branch.
		switch ((ExportDataToFileControl.ReadMethods)Enum.Parse(typeof(ExportDataToFileControl.ReadMethods), method))
		{
		case ExportDataToFileControl.ReadMethods.GetDialogData:
		{
			List<ExportDataToFileControl.Visualization> visualizations = GenerateVisualizationsList();
			List<ExportDataToFileControl.GenericElement> dataTables = GenerateDataTableList();
			int dataMarkingInitialIndex = -1;
			ExportDataToFileControl.DataTable currentDataTable = GenerateCurrentDataTable(snapshotNode, out dataMarkingInitialIndex);
			// Fills the field that SaveData later reads through GetCurrentFactory, and must run
			// before GenerateAllFileFormats below.
			dataWriterFactories = dataWriterRegistry.GetOrderDataWriters(false);
			List<ExportDataToFileControl.DropdownItem> allFileFormats = GenerateAllFileFormats();
			string fileFormatAsString = GetFileFormatAsString(dataWriterRegistry.GetDataWriterFactory(DataWriterTypeIdentifiers.SpreadsheetDataWriter));
			// The spreadsheet list always holds exactly one entry, the spreadsheet writer's format
			// string.
			List<ExportDataToFileControl.DropdownItem> spreadsheetFileFormats = new List<ExportDataToFileControl.DropdownItem>
			{
				new ExportDataToFileControl.DropdownItem(fileFormatAsString)
			};
			// Selected indices come from the constructor snapshots, not from this snapshot node.
			return new ExportDataToFileControl.DialogData(visualizations.ToArray(), dataVisualizations.SelectedIndex, dataTables.ToArray(), dataTableItems.SelectedIndex, dataMarkingInitialIndex, currentDataTable, allFileFormats.ToArray(), spreadsheetFileFormats.ToArray(), isDataCanvasVisible).AsReadResult();
		}
		case ExportDataToFileControl.ReadMethods.ChangeActiveTable:
		{
			string selectedTableName = ExportDataToFileControl.Arguments.FromJson(args).SelectedTableName;
			// The table is looked up by the name sent from the client, and every marking is
			// recounted against it.
			DataTable dataTable = snapshotNode.Data.Tables[selectedTableName];
			List<ExportDataToFileControl.Marking> markings = new List<ExportDataToFileControl.Marking>();
			int markingIndex = 0;
			foreach (DataMarkingSelection marking in snapshotNode.Data.Markings)
			{
				int markingRows = marking.GetSelection2(dataTable).CalculateNumberOfIncludedRows(dataTable);
				// The second color is a darker shade: each channel is scaled by 3/4 with integer
				// division, so R=200 gives 150 and G=101 gives 75. The three-argument FromArgb
				// makes it fully opaque.
				ExportDataToFileControl.Marking item = new ExportDataToFileControl.Marking(marking.Name, markingIndex, ColorTranslator.ConvertToJavaScriptColor(marking.Color), ColorTranslator.ConvertToJavaScriptColor(Color.FromArgb(marking.Color.R * 3 / 4, marking.Color.G * 3 / 4, marking.Color.B * 3 / 4)), (double)markingRows);
				markings.Add(item);
				markingIndex++;
			}
			// The table's position is found by Id in the constructor snapshot. The filter label
			// falls back to a localized text formatted with "0" when the node has no active
			// filtering selection.
			return new ExportDataToFileControl.ChangedTableResult(new ExportDataToFileControl.DataTable(dataTable.Name, dataTableItems.Elements.FindIndex((DataTableItem x) => x.Id == dataTable.Id), dataTable.RowCount, ((DataSelection)snapshotNode.ActiveFilteringSelectionReference)?.Name ?? Localization.Format(WebControlResources.ExportData_FilteredRows, "0"), dataTableItems.Elements.First((DataTableItem x) => x.Id == dataTable.Id).FilteredRowsCount, markings.ToArray())).AsReadResult();
		}
		default:
			return base.InvokeReadImpl(method, args, snapshotNode, readContext);
		}
	}

	/// <summary>
	/// Each entry carries its list position as its index, which matches
	/// dataVisualizations.SelectedIndex.
	/// </summary>
	private List<ExportDataToFileControl.Visualization> GenerateVisualizationsList()
	{
		List<ExportDataToFileControl.Visualization> list = new List<ExportDataToFileControl.Visualization>();
		for (int i = 0; i < dataVisualizations.Elements.Count; i++)
		{
			ExportDataToFileControl.Visualization visualization = new ExportDataToFileControl.Visualization(dataVisualizations.Elements[i].Id, dataVisualizations.Elements[i].Title, i, dataVisualizations.Elements[i].HasMarkedRows, dataVisualizations.Elements[i].IsAllItemsRadioButtonAvailable, dataVisualizations.Elements[i].IsAllFileFormatsAvailable);
			list.Add(visualization);
		}
		return list;
	}

	private List<ExportDataToFileControl.GenericElement> GenerateDataTableList()
	{
		List<ExportDataToFileControl.GenericElement> list = new List<ExportDataToFileControl.GenericElement>();
		for (int i = 0; i < dataTableItems.Elements.Count; i++)
		{
			// Position i becomes the index the client uses, which matches
			// dataTableItems.SelectedIndex.
			ExportDataToFileControl.GenericElement item = new ExportDataToFileControl.GenericElement(dataTableItems.Elements[i].Name, i);
			list.Add(item);
		}
		return list;
	}

	/// <summary>
	/// Returns null with an index of -1 when no table was preselected, which happens only when the
	/// document had no non-external tables at construction.
	/// </summary>
	private ExportDataToFileControl.DataTable GenerateCurrentDataTable(Document snapshotNode, out int dataMarkingInitialIndex)
	{
		if (dataTableItems.SelectedIndex > -1)
		{
			DataTable dataTable = snapshotNode.Data.Tables[dataTableItems.Elements[dataTableItems.SelectedIndex].Name];
			Page page = snapshotNode.PageManager.ActivePage;
			DataSelection dataSelection = null;
			// The active visualization's marking decides which marking the client selects first.
			if (page != null && page.ActiveVisualReference != null)
			{
				Visualization visualization = page.ActiveVisualReference.As<Visualization>();
				if (visualization != null)
				{
					dataSelection = visualization.Data.MarkingReference;
				}
			}
			int activeMarkingPosition = -1;
			List<ExportDataToFileControl.Marking> markings = new List<ExportDataToFileControl.Marking>();
			int markingIndex = 0;
			foreach (DataMarkingSelection marking in snapshotNode.Data.Markings)
			{
				int markingRows = marking.GetSelection2(dataTable).CalculateNumberOfIncludedRows(dataTable);
				ExportDataToFileControl.Marking item = new ExportDataToFileControl.Marking(marking.Name, markingIndex, ColorTranslator.ConvertToJavaScriptColor(marking.Color), ColorTranslator.ConvertToJavaScriptColor(Color.FromArgb(marking.Color.R * 3 / 4, marking.Color.G * 3 / 4, marking.Color.B * 3 / 4)), (double)markingRows);
				markings.Add(item);
				markingIndex++;
				if (marking == dataSelection)
				{
					// Stores the 1-based position of the matching marking, so 0 can never mean
					// "not found"; with three markings and a match on the second, the position becomes 2
					// here and 1 after the decrement below.
					activeMarkingPosition = markings.Count;
				}
			}
			// A match leads to the zero-based index. Otherwise the first marking is used, and -1
			// remains only when there are no markings at all.
			if (activeMarkingPosition >= 0)
			{
				activeMarkingPosition--;
			}
			else if (markings.Count > 0)
			{
				activeMarkingPosition = 0;
			}
			dataMarkingInitialIndex = activeMarkingPosition;
			return new ExportDataToFileControl.DataTable(dataTable.Name, dataTableItems.SelectedIndex, dataTable.RowCount, ((DataSelection)snapshotNode.ActiveFilteringSelectionReference)?.Name ?? Localization.Format(WebControlResources.ExportData_FilteredRows, "0"), dataTableItems.Elements[dataTableItems.SelectedIndex].FilteredRowsCount, markings.ToArray());
		}
		dataMarkingInitialIndex = -1;
		return null;
	}

	private List<ExportDataToFileControl.DropdownItem> GenerateAllFileFormats()
	{
		List<ExportDataToFileControl.DropdownItem> list = new List<ExportDataToFileControl.DropdownItem>();
		foreach (DataWriterFactory dataWriterFactory in dataWriterFactories)
		{
			// Writers that are not visible in the UI are left out of the all-formats list.
			if (dataWriterFactory.IsUiVisible())
			{
				list.Add(new ExportDataToFileControl.DropdownItem(GetFileFormatAsString(dataWriterFactory)));
			}
		}
		return list;
	}

	private string GenerateFileName(ExportDataToFileControl.Arguments arguments)
	{
		string text = string.Empty;
		// A missing ExportDataFromTable counts as false here, while WebExportableWrapper.Export
		// treats a missing value as true.
		if (!arguments.ExportDataFromTable.GetValueOrDefault())
		{
			Page activePage = document.PageManager.ActivePage;
			string selectedVisualizationName = arguments.SelectedVisualizationName;
			System.Guid? selectedVisualizationId = arguments.SelectedVisualizationId;
			// A visual is matched on title and Id together, so a matching title alone is not
			// enough.
			Visual visual = activePage.Visuals.FirstOrDefault((Visual v) => ApplicationPredicates.IsVisualExportable(v) && v.Title == selectedVisualizationName && v.Id == selectedVisualizationId);
			// The details-on-demand panel is matched by a case-insensitive title, and only when no
			// visual matched.
			if (visual == null && activePage.DetailsOnDemandPanel.Visible && activePage.DetailsOnDemandPanel.Title.ToLower() == selectedVisualizationName.ToLower())
			{
				// Every branch passes a length argument of 100 to SanitizeFileName and turns a
				// null title into an empty string.
				text = InternalIOUtilities.SanitizeFileName(activePage.DetailsOnDemandPanel.ActiveTablePlot.Title ?? string.Empty, 100);
			}
			else
			{
				text = InternalIOUtilities.SanitizeFileName(visual.Title ?? string.Empty, 100);
			}
		}
		else
		{
			DataTable dataTable = document.Data.Tables[arguments.SelectedTableName];
			// If no table has that name the name stays empty, so SaveData produces just "." plus
			// the extension.
			if (dataTable != null)
			{
				text = InternalIOUtilities.SanitizeFileName(dataTable.Name ?? string.Empty, 100);
			}
		}
		return text;
	}

	private DataWriterFactory GetCurrentFactory(ExportDataToFileControl.Arguments arguments)
	{
		// The spreadsheet writer is the fallback when no format is requested or none matches. The
		// result is null if the list holds no spreadsheet writer and nothing matches.
		DataWriterFactory dataWriterFactory = dataWriterFactories.FirstOrDefault((DataWriterFactory x) => x.TypeId == DataWriterTypeIdentifiers.SpreadsheetDataWriter);
		if (!string.IsNullOrEmpty(arguments.FileFormat))
		{
			// The request matches if it contains a factory's format string from
			// GetFileFormatAsString. The first such factory in registry order wins.
			DataWriterFactory requestedFactory = dataWriterFactories.FirstOrDefault((DataWriterFactory factory) => arguments.FileFormat.Contains(GetFileFormatAsString(factory)));
			if (requestedFactory != null)
			{
				dataWriterFactory = requestedFactory;
			}
		}
		return dataWriterFactory;
	}

	internal static MockComboBox<VisualizationItem> PopulateVisualizationComboBox(Page page)
	{
		MockComboBox<VisualizationItem> mockComboBox = new MockComboBox<VisualizationItem>();
		// Holds the 1-based position of the active visual, so -1 means none was found; the third
		// exportable item gives 3 and then index 2.
		int activeVisualPosition = -1;
		if (page != null)
		{
			foreach (Visual item in page.Visuals.Where((Visual v) => ApplicationPredicates.IsVisualExportable(v)))
			{
				Visualization visualization = item.As<Visualization>();
				if (visualization != null)
				{
					bool isAllItemsRadioButtonAvailable = visualization is IExportableTabularVisualization;
					// Summary tables never report marked rows, whatever their data says.
					bool hasMarkedRows = visualization.Data.HasMarkedRows && !(visualization is SummaryTable);
					bool isAllFileFormatsAvailable = visualization is TablePlotBase;
					VisualizationItem visualizationItem = new VisualizationItem(item.Id, visualization.Title, hasMarkedRows, isAllItemsRadioButtonAvailable, isAllFileFormatsAvailable);
					mockComboBox.Elements.Add(visualizationItem);
					if (page.ActiveVisualReference != null && visualization == page.ActiveVisualReference.As<Visualization>())
					{
						activeVisualPosition = mockComboBox.Elements.Count;
					}
				}
			}
			// The details-on-demand entry is appended last and never sets the active position. It
			// is preselected only when it is the only entry.
			if (page.DetailsOnDemandPanel.Visible)
			{
				DetailsOnDemandTablePlot activeTablePlot = page.DetailsOnDemandPanel.ActiveTablePlot;
				if (activeTablePlot != null)
				{
					// It uses the plot's document node Id, a localized label and fixed flags: no
					// marked rows, all-items option and all formats available.
					VisualizationItem detailsOnDemandItem = new VisualizationItem(((DocumentNode)activeTablePlot).DocumentNodeId, WebControlResources.DetailsOnDemandText, hasMarkedRows: false, isAllItemsRadioButtonAvailable: true, isAllFileFormatsAvailable: true);
					mockComboBox.Elements.Add(detailsOnDemandItem);
				}
			}
		}
		// With no entries, SelectedIndex stays -1.
		if (mockComboBox.Elements.Count > 0)
		{
			if (activeVisualPosition >= 0)
			{
				mockComboBox.SelectedIndex = activeVisualPosition - 1;
			}
			else
			{
				mockComboBox.SelectedIndex = 0;
			}
		}
		return mockComboBox;
	}

	/// <summary>
	/// The table is chosen in order: the canvas's active table when the canvas is visible,
	/// otherwise the active visualization's table, otherwise the default table.
	/// </summary>
	internal static MockComboBox<DataTableItem> PopulateDataTableComboBox(Page page, DataManager dataManager, bool isDataCanvasVisible)
	{
		MockComboBox<DataTableItem> mockComboBox = new MockComboBox<DataTableItem>();
		DataTable dataTable = null;
		DataSelection dataSelection = null;
		if (page != null)
		{
			dataSelection = page.ActiveFilteringSelectionReference;
			if (page.ActiveVisualReference != null)
			{
				Visualization visualization = page.ActiveVisualReference.As<Visualization>();
				if (visualization != null)
				{
					dataTable = visualization.Data.DataTableReference;
				}
			}
		}
		if (isDataCanvasVisible)
		{
			dataTable = dataManager.Canvas.ActiveTable;
		}
		if (dataTable == null)
		{
			dataTable = dataManager.Tables.DefaultTableReference;
		}
		int activeTablePosition = -1;
		foreach (DataTable table in dataManager.Tables)
		{
			// External tables are skipped. With tables A (external), B and C where C is chosen,
			// the entries are B and C, the position is 2 and the index is 1.
			if (!table.IsExternal)
			{
				DataTableItem dataTableItem = new DataTableItem(table.Name, table.Id);
				// Without a page filtering selection, FilteredRowsCount stays 0.
				if (dataSelection != null)
				{
					Selection selection = dataSelection.GetSelection2(table);
					dataTableItem.FilteredRowsCount = selection.CalculateNumberOfIncludedRows(table);
				}
				mockComboBox.Elements.Add(dataTableItem);
				if (table == dataTable)
				{
					activeTablePosition = mockComboBox.Elements.Count;
				}
			}
		}
		if (activeTablePosition >= 0)
		{
			mockComboBox.SelectedIndex = activeTablePosition - 1;
		}
		else if (mockComboBox.Elements.Count > 0)
		{
			mockComboBox.SelectedIndex = 0;
		}
		return mockComboBox;
	}

	/// <summary>
	/// Builds "description (*.ext1;*.ext2)", for example "Text (*.txt;*.csv)". GetCurrentFactory
	/// compares against this same string, so changing the format changes how requests are matched.
	/// </summary>
	public static string GetFileFormatAsString(DataWriterFactory factory)
	{
		SupportedFileExtension supportedFileExtension = factory.SupportedFileExtension;
		StringBuilder stringBuilder = new StringBuilder();
		foreach (string extension in supportedFileExtension.GetExtensions())
		{
			if (stringBuilder.Length > 0)
			{
				stringBuilder.Append(";");
			}
			stringBuilder.AppendFormat("*.{0}", extension);
		}
		return Localization.FormatInvariant("{0} ({1})", factory.SupportedFileExtension.Description, stringBuilder);
	}

	internal sealed class ColorAndTextItem
	{
		public DataMarkingSelection Tag { get; }

		public string Text { get; }

		public Color Color { get; }

		public ColorAndTextItem(Color color, string text, DataMarkingSelection tag)
		{
			Color = color;
			Text = text;
			Tag = tag;
		}
	}

	/// <summary>
	/// Holds a list and a selected position, with -1 meaning nothing is selected.
	/// </summary>
	internal sealed class MockComboBox<T>
	{
		public int SelectedIndex { get; set; }

		public List<T> Elements { get; set; }

		public MockComboBox()
		{
			SelectedIndex = -1;
			Elements = new List<T>();
		}
	}

	internal sealed class Marking
	{
		public Color Color { get; }

		public string Name { get; }

		public int MarkingRows { get; }

		public Marking(Color color, string name, int markingRows)
		{
			Color = color;
			Name = name;
			MarkingRows = markingRows;
		}
	}

	internal sealed class DataTableItem
	{
		public string Name { get; }

		public Guid Id { get; }

		/// <summary>
		/// Settable so that PopulateDataTableComboBox can fill it in after construction.
		/// </summary>
		public int FilteredRowsCount { get; set; }

		public DataTableItem(string name, Guid id)
		{
			Name = name;
			Id = id;
		}
	}

	/// <summary>
	/// Flags per entry tell the client whether the marked-rows option, the all-items option and
	/// every file format are offered.
	/// </summary>
	internal sealed class VisualizationItem
	{
		public Guid Id { get; }

		public string Title { get; }

		public bool HasMarkedRows { get; }

		public bool IsAllItemsRadioButtonAvailable { get; }

		public bool IsAllFileFormatsAvailable { get; }

		public VisualizationItem(Guid id, string title, bool hasMarkedRows, bool isAllItemsRadioButtonAvailable, bool isAllFileFormatsAvailable)
		{
			Id = id;
			Title = title;
			HasMarkedRows = hasMarkedRows;
			IsAllItemsRadioButtonAvailable = isAllItemsRadioButtonAvailable;
			IsAllFileFormatsAvailable = isAllFileFormatsAvailable;
		}
	}

	/// <summary>
	/// Binds a document to one writer type and chooses a table or visualization export from the
	/// client arguments.
	/// </summary>
	private class WebExportableWrapper
	{
		private readonly Document document;

		private readonly TypeIdentifier dataWriterTypeIdentifier;

		public WebExportableWrapper(Document document, TypeIdentifier dataWriterTypeIdentifier)
		{
			this.document = document;
			this.dataWriterTypeIdentifier = dataWriterTypeIdentifier;
		}

		public void Export(Stream exportStream, ExportDataToFileControl.Arguments arguments)
		{
			// A missing ExportDataFromTable counts as a table export here.
			bool valueOrDefault = arguments.ExportDataFromTable.GetValueOrDefault(defaultValue: true);
			PageManager pageManager = document.PageManager;
			if (pageManager == null)
			{
				// Without a page manager nothing is written and the stream stays empty.
				return;
			}
			if (valueOrDefault)
			{
				ExportDataTable(exportStream, pageManager, arguments, dataWriterTypeIdentifier, document.Data);
			}
			else
			{
				ExportTablePlot(exportStream, pageManager, arguments, dataWriterTypeIdentifier);
			}
		}

		private static void ExportTablePlot(Stream exportStream, PageManager pageManager, ExportDataToFileControl.Arguments args, TypeIdentifier dataWriterIdentifier)
		{
			bool valueOrDefault = args.ExportMarkedItemsForVisualization.GetValueOrDefault();
			string selectedVisualizationName = args.SelectedVisualizationName;
			Guid? selectedVisualizationId = args.SelectedVisualizationId;
			// Resolves the target the same way GenerateFileName does, so the file name and the
			// exported content refer to the same item.
			Visual visual = pageManager.ActivePage.Visuals.FirstOrDefault((Visual v) => ApplicationPredicates.IsVisualExportable(v) && v.Title == selectedVisualizationName && v.Id == selectedVisualizationId);
			Visualization visualization = visual?.As<Visualization>();
			DetailsOnDemandTablePlot detailsOnDemandTablePlot = null;
			if (visualization == null && pageManager.ActivePage.DetailsOnDemandPanel.Visible && pageManager.ActivePage.DetailsOnDemandPanel.Title.ToLower() == selectedVisualizationName.ToLower())
			{
				detailsOnDemandTablePlot = pageManager.ActivePage.DetailsOnDemandPanel.ActiveTablePlot;
			}
			// Throws when the resolved visualization or details-on-demand plot has no data table
			// reference.
			if (((visualization != null) ? visualization.Data.DataTableReference : detailsOnDemandTablePlot.Data.DataTableReference) == null)
			{
				throw ExceptionHelper.Argument("The visualization to export has no data table reference.");
			}
			// The visual's content is used when it implements the tabular export interface;
			// otherwise the details-on-demand plot is used.
			IExportableTabularVisualization exportableVisualization = (visual?.InternalContent as IExportableTabularVisualization) ?? detailsOnDemandTablePlot;
			if (!(exportableVisualization is TablePlotBase))
			{
				// For non-table-plot visualizations, exporting only marked items writes the
				// visualization's details instead of using the chosen writer.
				if (valueOrDefault)
				{
					visualization.WriteDetails(exportStream);
				}
				else
				{
					exportableVisualization.ExportDataByTypeIdentifier(dataWriterIdentifier, exportStream, false, onlyMarked: false);
				}
			}
			else
			{
				// Table plots always go through the chosen writer and pass the marked-only flag
				// straight through.
				exportableVisualization.ExportDataByTypeIdentifier(dataWriterIdentifier, exportStream, false, valueOrDefault);
			}
		}

		private static void ExportDataTable(Stream exportStream, PageManager pageManager, ExportDataToFileControl.Arguments args, TypeIdentifier dataWriterIdentifier, DataManager dataManager)
		{
			Document document = pageManager.Document;
			string selectedTableName = args.SelectedTableName;
			DataTable dataTable = document.Data.Tables[selectedTableName];
			// The selection named in the arguments limits which rows are exported.
			DataSelection selection = document.Data.GetSelection(args.DataSelection);
			DataWriter dataWriter = dataManager.CreateDataWriter(dataWriterIdentifier);
			if (dataWriter == null)
			{
				throw ExceptionHelper.NotSupported("The writer with typeidentifier {0} cannot write from reader.", dataWriterIdentifier.DisplayName);
			}
			List<string> columnNames = new List<string>();
			foreach (DataColumn column in dataTable.Columns)
			{
				columnNames.Add(column.Name);
			}
			// Writers that accept a row reader stream rows through a data source connection. All
			// others get the table, the selection resolved for it and the column names.
			if (dataWriter.CanWriteFromReader)
			{
				DataTableDataSource dataTableDataSource = new DataTableDataSource(dataTable, selection);
				using DataSourceConnection dataSourceConnection = dataTableDataSource.Connect(dataTable, DataSourcePromptMode.None);
				using DataRowReader dataRowReader = dataSourceConnection.ExecuteQuery2();
				// A set gives quick lookups, so only reader columns whose names match the table's
				// own columns are written, in reader order.
				Set<string> selectedNames = new Set<string>(columnNames);
				List<DataRowReaderColumn> selectedColumns = new List<DataRowReaderColumn>();
				foreach (DataRowReaderColumn readerColumn in dataRowReader.Columns)
				{
					if (selectedNames.Contains(readerColumn.Name))
					{
						selectedColumns.Add(readerColumn);
					}
				}
				DataRowReaderColumnCollection columns = new DataRowReaderColumnCollection(selectedColumns, null);
				dataWriter.Write(exportStream, dataRowReader, columns);
			}
			else
			{
				dataWriter.Write(exportStream, dataTable, selection.GetSelection2(dataTable), columnNames);
			}
		}
	}
}
