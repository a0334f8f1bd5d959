/*
 * Connects the lists feature to the open analysis document: it loads and saves the lists file,
 * turns marked rows into grouped element names, and marks rows that match chosen list elements.
 * The controller is created lazily and filled from the newest usable lists file. A write lock is
 * requested on the first controller access and again after each document close. Closing a document
 * queues a save that also releases the lock. Dialogs, progress and license checks go through
 * services from the provider passed to StartService, so every service lookup returns null until
 * StartService has run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application.Portfolio.DocumentModel;
using Elteno.Dxp.Application.Portfolio.Functions;
using Elteno.Dxp.Application.Portfolio.Model;
using Elteno.Dxp.Application.Portfolio.Prompting;
using Elteno.Dxp.Application.Portfolio.Serialization;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Portfolio
{
	internal class PortfolioService : IPortfolioService, IErrorReporter, IDisposable
	{
		/// <summary>
		/// Property name and value stamped on a column created by CreatePortfolioRoleColumn;
		/// GetGroupedMarkedElements checks for this pair to decide whether the group-by values hold
		/// comma-separated list names.
		/// </summary>
		private const string OriginPropertyName = "Origin";
		private const string OriginValue = "Lists";

		/// <summary>
		/// Version folders searched by GetFileWrapperForReadingPortfolio for a lists file that may
		/// be newer than the one in the default location.
		/// </summary>
		private static readonly string[] VersionsThatStoredPortfolioFilesInVersionSubFolder =
			{"7.12", "7.13", "7.14", "10.0", "10.1", "10.2", "10.3", "10.4", "10.5"};

		private bool autoMarkingEnabled;

		/// <summary>
		/// Write time of the lists file as of the last successful load or save. It starts at
		/// DateTime.MinValue, so the first load always reads the file, and later reloads skip files
		/// that have not changed since then.
		/// </summary>
		private DateTime lastModificationTime;

		/// <summary>
		/// Created lazily by GetPortfolioController; stays null until then, which
		/// SavePortfolioSafely checks.
		/// </summary>
		private PortfolioController portfolioController;
		public event EventHandler AutoMarkingEnabledChanged;

		/// <summary>
		/// Raises AutoMarkingEnabledChanged only when the value actually changes, so setting the
		/// same value twice fires no event.
		/// </summary>
		public bool AutoMarkingEnabled
		{
			get { return this.autoMarkingEnabled; }
			set
			{
				if (this.autoMarkingEnabled != value) {
					this.autoMarkingEnabled = value;
					this.InvokeAutoMarkingEnabledChanged(EventArgs.Empty);
				}
			}
		}

		public IErrorReporter ErrorReporter
		{
			get { return this; }
		}

		/// <summary>
		/// Kept in the document's settings rather than in this service, so each document has its
		/// own selected column.
		/// </summary>
		public IDataColumn SelectedColumn
		{
			get { return GetActiveColumn(GetDocument()); }
			set { PortfolioDocumentSettings.SetActiveColumn(GetDocument(), value); }
		}

		private IServiceProvider ServiceProvider { get; set; }

		/// <summary>
		/// Reads the portfolioController field directly rather than through GetPortfolioController.
		/// </summary>
		public PromptResult PromptForListUsingListLogic(ListLogic listLogicModel)
		{
			PromptService promptService = GetService<PromptService>();
			ListLogicPromptContext promptContext = new ListLogicPromptContext(ServiceProvider, listLogicModel, portfolioController.Portfolio);
			return promptService.Prompt(promptContext);
		}

		public T GetService<T>() where T : class
		{
			return (T) GetService(typeof(T));
		}

		/// <summary>
		/// Only the first provider is kept, so the DocumentClosing handler is attached once even if
		/// StartService is called again.
		/// </summary>
		public void StartService(IServiceProvider serviceProvider)
		{
			Robustness.ValidateArgumentNotNull("serviceProvider", serviceProvider);
			if (ServiceProvider == null) {
				ServiceProvider = serviceProvider;
				AnalysisApplication analysisApplication = GetAnalysisApplication();
				analysisApplication.DocumentClosing += AnalysisApplication_DocumentClosing;
			}
		}

		public void Dispose()
		{
		}

		public void ReportError(string title, string message, Exception exception)
		{
			PromptService promptService = GetService<PromptService>();
			promptService.Prompt(new ErrorDialogPromptModel(title, message, exception));
		}

		public void ReportError(string title, string message)
		{
			PromptService promptService = GetService<PromptService>();
			promptService.Prompt(new MessageBoxPromptModel(message, title));
		}

		/// <summary>
		/// Builds the tag-to-rows map before the transaction starts, so the transaction only
		/// creates the column, applies the tags and shows the tag panel, all inside one document
		/// transaction.
		/// </summary>
		public void CreatePortfolioRoleColumn(IEnumerable<PortfolioList> selectedPortfolioLists)
		{
			Dictionary<string, string> map = PortfolioRole.GetElementNameToTagMap(selectedPortfolioLists);
			Document document = GetDocument();
			DataColumn column = GetActiveColumn(document);
			PortfolioRoleColumnProvider provider = new PortfolioRoleColumnProvider(column);
			Dictionary<string, IndexSet> tagMap = PortfolioRole.GetTagToIndexSetMapForIndexedColumn(map, provider);			
			document.Transactions.ExecuteTransaction(() => {
				provider.CreatePortfolioRoleColumn(tagMap);
				provider.EnsureTagPanelIsVisible();
			});
		}

		public IDataTable GetActiveTable()
		{
			return PortfolioDocumentSettings.GetActiveTable(GetDocument());
		}

		/// <summary>
		/// Returns null when there is no active column, because GetActiveTable finds the table
		/// through that column, or when there is no marking at all. The names are captured as
		/// strings so they can be resolved again later by GetGroupedMarkedElements.
		/// </summary>
		public ColumnAndMarking GetColumnAndMarking()
		{
			Document document = GetDocument();
			DataTable table = GetActiveTable(document);
			DataMarkingSelection marking = GetActiveMarking(document);

			if (table == null || marking == null) {
				return null;
			}

			DataColumn column = GetActiveColumn(document);
			string columnName = column != null ? column.Name : string.Empty;

			return new ColumnAndMarking(table.Name, columnName, marking.Name);
		}

		/// <summary>
		/// Groups the formatted values of the marked rows by the formatted value of the group-by
		/// column. Rows whose group-by value is invalid go under the empty-string key, which is
		/// seeded so that it is always present on the in-memory path and the query path. External
		/// tables are queried at the source, and in-memory tables are read with a row cursor.
		/// </summary>
		public IDictionary<string, List<string>> GetGroupedMarkedElements(ListFromMarked listFromMarked)
		{
			DataManager dataManager = GetAnalysisApplication().Document.Data;
			DataMarkingSelection marking = dataManager.Markings[listFromMarked.ColumnAndMarking.MarkingName];
			DataTable table = dataManager.Tables[listFromMarked.ColumnAndMarking.TableName];

			if (table.IsExternal) {
				Selection selection = marking.GetSelection2(table);
				// An invalid selection, or one based on row indexes, returns an empty map without
				// even the empty-string key.
				if ((selection.IsValid == false) || (selection.IsRowIndexBased())) {
					return new Dictionary<string, List<string>>(0);
				}

				// A fresh GUID in the alias gives each call its own query alias.
				string tableAlias =
					ExpressionUtilities.EscapeIdentifier("__PortfolioServiceGroupedElements__" + Guid.NewGuid());
				StringBuilder query = new StringBuilder();
				query.Append("SELECT ");
				// When DISTINCT is not supported, the GROUP BY added below removes duplicate
				// (element, group) pairs instead, so both query shapes return each pair once.
				bool useDistinct = table.Capabilites.SupportsSelectDistinct;
				if (useDistinct) {
					query.Append("DISTINCT ");
				}
				query.AppendIdentifier(listFromMarked.ColumnAndMarking.ColumnName, table.Name);
				query.AppendAlias(listFromMarked.ColumnAndMarking.ColumnName);
				query.Append(", ");
				query.AppendIdentifier(listFromMarked.GroupByColumn, table.Name);
				query.AppendAlias(listFromMarked.GroupByColumn);
				query.Append(" FROM ");
				query.Append(table.NameEscapedForExpression);
				query.Append(" WHERE ");
				// Disposed when this block ends: the query below still needs the where clause's objects.
				using DisposableCollection disposables = new DisposableCollection();
				query.Append(selection.GetWhereQuery(table, disposables));
				if (!useDistinct) {
					query.Append(" GROUP BY ");
					query.AppendIdentifier(listFromMarked.ColumnAndMarking.ColumnName, table.Name);
					query.Append(", ");
					query.AppendIdentifier(listFromMarked.GroupByColumn, table.Name);
				}

				IDataFormatter groupByFormatter = table.Columns[listFromMarked.GroupByColumn].Properties.DataType.Formatter;
				IDataFormatter markingFormatter = table.Columns[listFromMarked.ColumnAndMarking.ColumnName].Properties.DataType.Formatter;
				IDictionary<string, string> queryLogContext = LogHelper.CreateQueryLogContextFromDocument("Calculating marked element groups for lists.", DataManager.GetDocumentPath(dataManager));
				var resultRows = ExternalQueryExecutionUtilities.CreateAndExecuteQueryForExternalTable(tableAlias, query.ToString(), table, dataManager, QualifiedTypeCheckContext.Create(table), queryLogContext);

				Dictionary<string, List<string>> trimmedMapToElementNames = new Dictionary<string, List<string>>
				{
					{ string.Empty, new List<string>() }
				};
				// Columns arrive in SELECT order: element first, group second. Rows with no valid
				// element value are dropped.
				foreach (var row in resultRows) {
					DataValue markingDataValue = row[0];
					DataValue groupByDataValue = row[1];
					if (markingDataValue.HasValidValue == false) {
						continue;
					}
					string group = string.Empty;
					if (groupByDataValue.HasValidValue) {
						group = groupByFormatter.Format(groupByDataValue.ValidValue);
					}

					List<string> elements;
					if (trimmedMapToElementNames.TryGetValue(group, out elements) == false) {
						elements = new List<string>();
						trimmedMapToElementNames.Add(group, elements);
					}
					elements.Add(markingFormatter.Format(markingDataValue.ValidValue));
				}

				return trimmedMapToElementNames;
			}
			else {
				DataColumn markingColumn = table.Columns[listFromMarked.ColumnAndMarking.ColumnName];
				DataColumn groupByColumn = table.Columns[listFromMarked.GroupByColumn];

				using (DisposableCollection disposables = new DisposableCollection()) {
					DataRowCursorBuilder builder = new DataRowCursorBuilder(table);
					ExpressionCursor<string> markingCursor = builder.CreateFormatted(markingColumn);
					ExpressionCursor<string> groupByCursor = builder.CreateFormatted(groupByColumn);
					builder.Where(marking, table, disposables);
					// WhereAllValid keeps only rows with a valid element value, so the builders
					// below never read an invalid element.
					builder.WhereAllValid(markingCursor);

					using (DataRowCursor2 rowCursor = builder.Build()) {
						// A group-by column stamped with the Origin/Lists pair holds
						// comma-separated list names, and each row is added to every list it
						// names. Any other column gives one group per row. Only this in-memory
						// branch makes that distinction.
						if (groupByColumn.Properties.HasPropertyValue(OriginPropertyName) &&
							groupByColumn.Properties.GetProperty(OriginPropertyName).ToString() == OriginValue) {
							return ReconstructPortfolioLists(markingCursor, groupByCursor, rowCursor);
						}

						return BuildPortfolioLists(markingCursor, groupByCursor, rowCursor);
					}
				}
			}
		}

		public IPortfolioElementProvider GetMarkedElementProvider(ColumnAndMarking columnAndMarking)
		{
			DataManager dataManager = GetAnalysisApplication().Document.Data;
			DataColumn dataColumn = dataManager.Tables[columnAndMarking.TableName].Columns[columnAndMarking.ColumnName];
			DataMarkingSelection marking = dataManager.Markings[columnAndMarking.MarkingName];
			return new MarkedElementsProvider(dataColumn, marking);
		}

		/// <summary>
		/// The first call creates the controller and loads the file. The write lock is attempted
		/// whenever the flag is set: on the very first access and on the first access after a
		/// document close. The flag is cleared whether or not the lock was obtained.
		/// </summary>
		public PortfolioController GetPortfolioController()
		{
			if (portfolioController == null) {
				portfolioController = new PortfolioController();
				LoadPortfolioFromFile();
			}

			if (tryToGetWriteLockNextControllerAccess) {
				portfolioController.TryGetWriteLock(this);
				tryToGetWriteLockNextControllerAccess = false;
			}

			return portfolioController;
		}

		/// <summary>
		/// With no license manager available, every feature counts as enabled.
		/// </summary>
		public bool IsLicensedFunctionEnabled(ILicensedFeature licensedFunction)
		{
			bool enabled = true;
			// Note: We check for null on the license manager, since it may
			// be null if there's no initialized license.
			LicenseManager manager = GetService<LicenseManager>();
			if (manager != null) {
				enabled = manager.IsEnabled(licensedFunction);
			}
			return enabled;
		}

		/// <summary>
		/// Does nothing when there is no document, no active column or no marking.
		/// </summary>
		public void MarkItemsInDataset(IEnumerable<PortfolioElement> selectedElements)
		{
			Document document = GetAnalysisApplication().Document;
			if (document == null) {
				return;
			}

			DataColumn column = GetActiveColumn(document);
			DataMarkingSelection marking = GetActiveMarking(document);

			if (column != null && marking != null) {
				CreateSelectionFromElements(marking, selectedElements, column);
			}
		}

		/// <summary>
		/// Editing is allowed only in read-write mode, and it is switched off for lists and
		/// elements when the Lists feature is unlicensed. Other node types get an empty title and
		/// no name validator. For elements, the parent is looked up with originalNode, not with
		/// node.
		/// </summary>
		public PromptResult PromptForItemProperties(PortfolioNode node, PortfolioNode originalNode)
		{
			PromptService promptService = GetService<PromptService>();
			PortfolioController controller = portfolioController;
			bool allowEditing = controller.AccessMode == PortfolioAccessMode.ReadWrite;
			PortfolioList listNode = node as PortfolioList;
			PortfolioElement elementNode = node as PortfolioElement;

			string dialogTitle = string.Empty;
			IPortfolioNodeNameValidator validator = null;

			if (listNode != null) {
				dialogTitle = Resources.ListProperitiesDialogTitle;
				validator = new ListNameValidator();
				if (!IsLicensedFunctionEnabled(LicensedFeatures.Lists)) {
					allowEditing = false;
				}
			}
			else if (elementNode != null) {
				dialogTitle = Resources.ListItemProperitiesDialogTitle;
				PortfolioList parent = controller.GetParent(originalNode as PortfolioElement);
				validator = new ElementNameValidator(elementNode, parent);
				if (!IsLicensedFunctionEnabled(LicensedFeatures.Lists)) {
					allowEditing = false;
				}
			}

			AnnotationAndPropertiesPromptContext promptContext =
				new AnnotationAndPropertiesPromptContext(ServiceProvider, node, allowEditing, dialogTitle, validator);
			return promptService.Prompt(promptContext);
		}

		/// <summary>
		/// Returns Cancel and a null model when there is no column and marking to start from.
		/// Otherwise the model is handed back whatever the user chose, so callers must check the
		/// result before using it.
		/// </summary>
		public PromptResult PromptForListFromMarked(out ListFromMarked listFromMarked)
		{
			listFromMarked = null;
			PromptService promptService = GetService<PromptService>();
			Document activeDocument = GetDocument();
			ColumnAndMarking columnAndMarking = GetColumnAndMarking();
			if (columnAndMarking == null) {
				return PromptResult.Cancel;
			}
			ListFromMarked model = new ListFromMarked(columnAndMarking, string.Empty, Resources.DefaultNewListName);
			MarkingProvider tableProvider = new MarkingProvider(activeDocument.Data);
			ListFromMarkedPromptContext promptContext = new ListFromMarkedPromptContext(ServiceProvider, model, tableProvider);
			PromptResult promptResult = promptService.Prompt(promptContext);
			listFromMarked = model;
			return promptResult;
		}

		public PromptResult PromptUserConfirmationForAddingElementsToRoot()
		{
			PromptService promptService = GetService<PromptService>();

			MessageBoxPromptModel messageBoxPromptModel =
				new MessageBoxPromptModel(Resources.AddElementToRootMessage, Resources.AddElementsToRootCaption,
					MessageBoxPromptModel.MessageBoxButtons.YesNo, MessageBoxPromptModel.MessageBoxIcon.None,
					MessageBoxPromptModel.MessageBoxDefaultButton.Button1);

			return promptService.Prompt(messageBoxPromptModel);
		}

		/// <summary>
		/// Element uses the item texts; any other node type uses the list texts.
		/// </summary>
		public PromptResult PromptUserConfirmationForDeleteElements(PortfolioNodeType nodeType)
		{
			PromptService promptService = GetService<PromptService>();

			string title = nodeType == PortfolioNodeType.Element
				? Resources.DeleteSelectedItemsCaption
				: Resources.DeleteSelectedListsCaption;
			string text = nodeType == PortfolioNodeType.Element
				? Resources.DeleteSelectedItemsMessage
				: Resources.DeleteSelectedListsMessage;

			MessageBoxPromptModel messageBoxPromptModel =
				new MessageBoxPromptModel(text, title, MessageBoxPromptModel.MessageBoxButtons.YesNo,
					MessageBoxPromptModel.MessageBoxIcon.None, MessageBoxPromptModel.MessageBoxDefaultButton.Button1);

			return promptService.Prompt(messageBoxPromptModel);
		}

		public PromptResult PromptUserConfirmationForImportingElementsToRoot()
		{
			PromptService promptService = GetService<PromptService>();

			MessageBoxPromptModel messageBoxPromptModel =
				new MessageBoxPromptModel(Resources.ImportElementToRootMessage, Resources.ImportElementsToRootCaption,
					MessageBoxPromptModel.MessageBoxButtons.YesNo,
					MessageBoxPromptModel.MessageBoxIcon.None, MessageBoxPromptModel.MessageBoxDefaultButton.Button1);

			return promptService.Prompt(messageBoxPromptModel);
		}

		public void ReloadPortfolio()
		{
			LoadPortfolioFromFile();
		}

		/// <summary>
		/// Saves only in read-write mode. A ListsException is rethrown unchanged except that it
		/// gets a default user message if it has none; any other exception is wrapped in a
		/// ListsSaveException with that message. When releaseLock is true the lock is released in
		/// finally, even if the save failed.
		/// </summary>
		public void SavePortfolioSafely(bool releaseLock)
		{
			// This might be called when no portfolio is ever loaded, i.e. portfolioController is null.
			if (portfolioController == null) {
				return;
			}

			if (portfolioController.AccessMode == PortfolioAccessMode.ReadWrite) {
				try {
					SavePortfolio();
				}
				catch (ListsException ex) {
					if (string.IsNullOrEmpty(ExceptionHelper.GetUserMessage(ex))) {
						ExceptionHelper.SetUserMessage(ex, Resources.SpuriousSaveErrorMessage);
					}
					throw;
				}
				catch (Exception ex) {
					throw ExceptionHelper.SetUserMessage(new ListsSaveException("The lists could not be saved.", ex),
						Resources.SpuriousSaveErrorMessage);
				}
				finally {
					if (releaseLock) {
						portfolioController.ReleaseWriteLock();
					}
				}
			}
		}

		/// <summary>
		/// Throws instead of running the operation without progress when the service is missing.
		/// </summary>
		public void ExecuteWithProgress(string title, string description, ProgressOperation operation)
		{
			ProgressService progressService = GetService<ProgressService>();
			if (progressService == null) {
				throw new InvalidOperationException("Cannot execute with progress when ProgressService is unavailable.");
			}
			progressService.ExecuteWithProgress(title, description, operation);
		}

		/// <summary>
		/// Starts from the default path and walks the version folders in array order. A candidate
		/// replaces the current choice only if the current file does not exist or the candidate is
		/// newer, and only if the candidate contains at least one list. For example, a default file
		/// written at T1 and a "10.2" file with lists written at T2 &gt; T1 makes "10.2" the
		/// choice. Later candidates must then be newer than T2.
		/// </summary>
		protected virtual IFileWrapper GetFileWrapperForReadingPortfolio()
		{
			var defaultFile = new FileWrapper(GetPortfolioPath());
			var filesFromOldVersions =
				VersionsThatStoredPortfolioFilesInVersionSubFolder.Select(version => new FileWrapper(GetPortfolioPath(version)))
				.Where(wrapper => wrapper.Exists);
			foreach (FileWrapper candidate in filesFromOldVersions) {
				if (!defaultFile.Exists || candidate.LastWriteTimeUtc > defaultFile.LastWriteTimeUtc) {
					// Lets see which has a bigger timestamp;
					// if the candidate has a bigger time stamp, make sure it has lists in it.
					PortfolioRoot rootOfCandidate = PortfolioSerializer.GetPortfolioFromFile(candidate);
					bool containsLists = rootOfCandidate != null && rootOfCandidate.Lists.Any<PortfolioList>();
					if (containsLists) {
						defaultFile = candidate;
					}
				}
			}
			return defaultFile;
		}


		/// <summary>
		/// Writes through a temporary file so that the real lists file is only swapped in after a
		/// successful write.
		/// </summary>
		protected virtual IFileWrapper GetFileWrapperForWritingPortfolio()
		{
			return new FileWrapperViaTemp(GetPortfolioPath());
		}

		/// <summary>
		/// Chunks hold at most MarkingInQueryLimit - 1 names. With a limit of 1000 and 2500 names,
		/// the chunks are 999, 999 and 502, and they are OR-ed together. For an external table only
		/// a single chunk is accepted. Any invalid chunk, or a second chunk on an external table,
		/// replaces the marking with null and stops.
		/// </summary>
		private static void CreateSelectionFromElements(DataMarkingSelection marking,
			IEnumerable<PortfolioElement> selectedElements, DataColumn column)
		{
			// Always look for exact text matches and remove any doublets:
			List<string> elementNames =
				selectedElements.Select(element => element.Name).Distinct().ToList();

			Selection fullSelection = Selection.CreateEmpty();

			DataTable columnTable = column.Context.GetAncestor<DataTable>();

			bool first = true;
			int offset = 0;
			int chunkSize = columnTable.Capabilites.MarkingInQueryLimit-1;
			while (offset < elementNames.Count) {
				int remainingCount = elementNames.Count - offset;
				int takeCount = (remainingCount > chunkSize) ? chunkSize : remainingCount;
				var range = elementNames.GetRange(offset, takeCount);
				offset += takeCount;
				Selection newSelection = Selection.CreateFromFormattedColumnValues(column,
					range);

				if (!newSelection.IsValid || (first == false && columnTable.IsExternal)) {
					marking.SetSelection((Selection)null, columnTable, DataSelectionOperation.Replace);
					return;
				}
				fullSelection = fullSelection.Or(newSelection);
				first = false;
			}

			// Complex selections are resolved lazily into row indexes.
			if (fullSelection.SelectionComplexity > 1) {
				using (Snapshot<DataTable> snapshot = Snapshot<DataTable>.Create(columnTable)) {
					LazySymbolicToIndexSetComputer computer = new LazySymbolicToIndexSetComputer(snapshot,
						fullSelection);
					marking.SetSelection(computer, columnTable, DataSelectionOperation.Replace);
				}
			}
			else {
				marking.SetSelection(fullSelection, columnTable, DataSelectionOperation.Replace);
			}
		}

		/// <summary>
		/// One list per distinct group value. For example, rows (a, G1), (b, invalid) and (c, G1)
		/// give {"": [b], "G1": [a, c]}. Duplicate element names within a group are kept.
		/// </summary>
		private static IDictionary<string, List<string>> BuildPortfolioLists(ExpressionCursor<string> idCursor,
			ExpressionCursor<string> groupByCursor, DataRowCursor2 rowCursor)
		{
			Dictionary<string, List<string>> listNameToListElementsMap = new Dictionary<string, List<string>>
			{
				{ string.Empty, new List<string>() }
			};

			while (rowCursor.MoveNext()) {
				string group = string.Empty;
				if (groupByCursor.IsCurrentValueValid) {
					group = groupByCursor.CurrentValue;
				}
				List<string> elements;
				if (listNameToListElementsMap.TryGetValue(group, out elements) == false) {
					elements = new List<string>();
					listNameToListElementsMap.Add(group, elements);
				}
				elements.Add(idCursor.CurrentValue);
			}
			return listNameToListElementsMap;
		}

		private static DataColumn GetActiveColumn(Document document)
		{
			return PortfolioDocumentSettings.GetActiveColumn(document);
		}

		/// <summary>
		/// Falls back to the data's default marking when the document has no active marking.
		/// </summary>
		private static DataMarkingSelection GetActiveMarking(Document document)
		{
			return document.ActiveMarkingSelectionReference ?? document.Data.Markings.DefaultMarkingReference;
		}

		private static DataTable GetActiveTable(Document document)
		{
			DataTable table = null;
			DataColumn column = GetActiveColumn(document);
			if (column != null) {
				table = column.Context.GetAncestor<DataTable>();
			}
			return table;
		}

		private static AnalysisApplication GetAnalysisApplication(IServiceProvider serviceProvider)
		{
			return serviceProvider.GetService<AnalysisApplication>();
		}

		/// <summary>
		/// A null version gives the current application's directory; a version string gives that
		/// version's directory, as used by GetFileWrapperForReadingPortfolio.
		/// </summary>
		private static string GetPortfolioPath(string restoreFromVersion = null)
		{
			return Path.Combine(Path.Combine(ProductConstants.GetLocalApplicationDirectoryUsedByLists(restoreFromVersion),
				"Elteno Lists"), "EltenoLists.lists");
		}

		/// <summary>
		/// Spaces are removed and the value is split on commas, so an element is added to every
		/// list it names. For example, "L1, L2" becomes ["L1", "L2"], and an invalid or empty value
		/// becomes [""], the empty-key list. Because all spaces are removed, list names are stored
		/// without their inner spaces.
		/// </summary>
		private static Dictionary<string, List<string>> ReconstructPortfolioLists(ExpressionCursor<string> idCursor,
			ExpressionCursor<string> groupByCursor, DataRowCursor2 rowCursor)
		{
			Dictionary<string, List<string>> listNameToListElementsMap = new Dictionary<string, List<string>>
			{
				{ string.Empty, new List<string>() }
			};
			while (rowCursor.MoveNext()) {
				string groupNames = string.Empty;
				if (groupByCursor.IsCurrentValueValid) {
					groupNames = groupByCursor.CurrentValue;
				}
				string[] groups = groupNames.ReplaceOrdinal(" ", string.Empty).Split(',');

				foreach (string group in groups) {
					List<string> elements;
					if (listNameToListElementsMap.TryGetValue(group, out elements)) {
						//list exists, add element
						elements.Add(idCursor.CurrentValue);
					}
					else {
						//create a list
						elements = new List<string>();
						//add the element to it
						elements.Add(idCursor.CurrentValue);
						//add to dictionary
						listNameToListElementsMap.Add(group, elements);
					}
				}
			}
			return listNameToListElementsMap;
		}

		/// <summary>
		/// The save runs as a close action rather than at once. After the save attempt, the flag is
		/// set again so that the next controller access tries to take the write lock anew.
		/// </summary>
		private void AnalysisApplication_DocumentClosing(object sender, ClosingEventArgs<Document> e)
		{
			// saving the portfolio can fail in all sorts of ways depending on what stage of the process the document is in.
			// We shouldn't prevent closing just because we couldn't save the lists.
			e.AddCloseAction(() => {
				try {
					SavePortfolioSafely(true);
				}
				catch (ListsException) {
				}
				tryToGetWriteLockNextControllerAccess = true;
			});
		}

		private AnalysisApplication GetAnalysisApplication()
		{
			return GetAnalysisApplication(ServiceProvider);
		}

		public Document GetDocument()
		{
			return GetAnalysisApplication().Document;
		}

		/// <summary>
		/// Returns null until StartService has supplied a provider.
		/// </summary>
		private object GetService(Type serviceType)
		{
			if (ServiceProvider == null) {
				return null;
			}
			return ServiceProvider.GetService(serviceType);
		}

		private void InvokeAutoMarkingEnabledChanged(EventArgs e)
		{
			AutoMarkingEnabledChanged?.Invoke(this, e);
		}

		/// <summary>
		/// Skips the load when the file is no older than the last recorded time. If the file is
		/// missing, an empty one is created first. When the file is corrupt or unreadable, the
		/// error is shown and the controller is given a fresh empty portfolio. The recorded time is
		/// left unchanged in that case, so the next reload tries the file again. The controller
		/// gets a new file lock on every load that passes the time check.
		/// </summary>
		private void LoadPortfolioFromFile()
		{
			IFileWrapper file = GetFileWrapperForReadingPortfolio();

			if (file.LastWriteTimeUtc <= lastModificationTime) {
				return;
			}
			PortfolioRoot portfolio = PortfolioController.CreateNewPortfolio();

			try {
				if (!file.Exists) {
					PortfolioController.CreateEmptyPortfolioFile(file);
				}
				PortfolioSerializer serializer = new PortfolioSerializer();
				portfolio = serializer.Load(file);
				lastModificationTime = file.LastWriteTimeUtc;
			}
			catch (CorruptListsFileException ex) {
				ReportError(Resources.CorruptPortfolioTitle,
					Localization.Format(Resources.CorruptPortfolioMessage, file.Description), ex);
			}
			catch (UnreadableListsFileException ex) {
				ReportError(Resources.UnreadablePortfolioTitle,
					Localization.Format(Resources.UnreadablePortfolioMessage, file.Description), ex);
			}
			IFileLock fileLock = new FileLock(file);
			portfolioController.SetPortfolio(portfolio, fileLock);
		}

		/// <summary>
		/// Records the write time after saving so that the next ReloadPortfolio does not reload the
		/// file just written.
		/// </summary>
		private void SavePortfolio()
		{
			IFileWrapper file = GetFileWrapperForWritingPortfolio();
			portfolioController.SavePortfolio(file);
			lastModificationTime = file.LastWriteTimeUtc;
		}

		#region FileWrapperViaTemp

		/// <summary>
		/// When the target already exists, writes go to "&lt;name&gt;.tmp" and WriteSucceeded swaps
		/// that file in with File.Replace, keeping the previous content as "&lt;name&gt;.backup".
		/// When the target does not exist, writes go straight to it and WriteSucceeded has nothing
		/// to do.
		/// </summary>
		private class FileWrapperViaTemp : FileWrapper
		{
			private readonly string backupFileName;

			private readonly string realFileName;

			public FileWrapperViaTemp(string filename) : base(GetTempFilePathFor(filename))
			{
				realFileName = filename;
				backupFileName = Path.ChangeExtension(filename, ".backup");
			}

			/// <summary>
			/// Reports the real file's time, not the temp file's, so lastModificationTime matches
			/// the file that LoadPortfolioFromFile will compare.
			/// </summary>
			public override DateTime LastWriteTimeUtc
			{
				get { return File.GetLastWriteTimeUtc(realFileName); }
			}

			public override void WriteSucceeded()
			{
				// Copy the temporary file to target and clean up.
				string tempFileName = Filename;
				if (tempFileName != realFileName) {
					try {
						// The temp file is deleted in finally whether or not the replace
						// succeeded, so a failed replace leaves no temp file behind.
						File.Replace(tempFileName, realFileName, backupFileName);
					}
					finally {
						InternalIOUtilities.TryDeleteFile(tempFileName);
					}
				}
			}

			private static string GetTempFilePathFor(string filename)
			{
				string tempFileName = filename;
				if (File.Exists(filename)) {
					tempFileName = tempFileName + ".tmp";
					// Any leftover temp file from an earlier attempt is removed before it is
					// reused.
					InternalIOUtilities.TryDeleteFile(tempFileName);
				}
				return tempFileName;
			}
		}

		#endregion

		#region MarkingProvider

		private class MarkingProvider : ITableInformationProvider
		{
			private readonly DataManager dataManager;

			public MarkingProvider(DataManager dataManager)
			{
				this.dataManager = dataManager;
			}

			/// <summary>
			/// Categorical names are the same list as all acceptable column names.
			/// </summary>
			public IEnumerable<string> GetCategoricalColumnNamesFromTable(string tableName)
			{
				return GetColumnNamesFromTable(tableName);
			}

			public IEnumerable<string> GetColumnNamesFromTable(string tableName)
			{
				List<DataColumn> allDataColumns =
					new List<DataColumn>(PortfolioDocumentSettings.GetAcceptableColumnsForTable(dataManager.Tables[tableName]));
				return allDataColumns.ConvertAll<string>(m => m.Name);
			}
		}

		#endregion

		#region PortfolioCoumnValueMatcher

		/// <summary>
		/// Maps a formatted value to the rows that hold it, using the leaf-level nodes of the
		/// column's hierarchy.
		/// </summary>
		private class PortfolioColumnValueMatcher : IColumnValueMatcher
		{
			private readonly DataColumn valueColumn;
			private DataNodeCollection dataNodeCollection;
			private DataTable dataTable;
			private IDataFormatter valueDataFormatter;

			public PortfolioColumnValueMatcher(DataColumn valueColumn)
			{
				this.valueColumn = valueColumn;
				Initialize();
			}

			public int RowCount
			{
				get { return valueColumn.RowValues.Count; }
			}

			protected DataTable DataTable
			{
				get { return dataTable; }
			}

			/// <summary>
			/// The text is parsed with the column's formatter, then found among the leaf nodes, and
			/// that node's row indexes are returned. It returns false when parsing fails, the value
			/// is not a node, or the node has no index set.
			/// </summary>
			public bool TryGetIndexSetFor(string value, out IndexSet indexSet)
			{
				bool foundValue = false;
				indexSet = null;
				object nodeValue;
				if (valueDataFormatter.TryParse(value, out nodeValue)) {
					int index = dataNodeCollection.IndexOf(nodeValue);
					if (index >= 0) {
						indexSet = dataNodeCollection.IndexMap.GetRowIndexes(index);
						foundValue = (indexSet != null);
					}
				}
				return foundValue;
			}

			private void Initialize()
			{
				valueDataFormatter = valueColumn.RowValues.Formatter;
				dataTable = valueColumn.Context.GetAncestor<DataTable>();

				DataHierarchy hierarchy = valueColumn.Hierarchy;
				if (hierarchy != null) {
					// The node collection is set only when the column has a hierarchy.
					hierarchy.Levels.LeafLevel.TryGetNodes(0, out dataNodeCollection);
				}
			}
		}

		#endregion

		#region PortfolioRoleCoumnProvider

		private class PortfolioRoleColumnProvider : PortfolioColumnValueMatcher
		{
			public PortfolioRoleColumnProvider(DataColumn valueColumn) : base(valueColumn)
			{
			}

			/// <summary>
			/// Adds a tags column under a unique name, with one tag per key, and tags each key's
			/// rows. The Origin/Lists property stamped on the column is what later makes
			/// GetGroupedMarkedElements split its values into several lists.
			/// </summary>
			public void CreatePortfolioRoleColumn(Dictionary<string, IndexSet> tags)
			{
				string uniqueColumnName =
					DataTable.Columns.CreateUniqueName(Resources.PortfolioRoleColumnDefaultName);
				List<string> tagNames = new List<string>(tags.Keys);
				DataColumn column = DataTable.Columns.AddTagsColumn(uniqueColumnName, tagNames);

				TagsColumn tagsColumn = column.As<TagsColumn>();
				string description = Resources.RoleTagColumnDescription;
				column.Properties.Description = description;
				column.Properties.SetProperty(OriginPropertyName, OriginValue);
				foreach (KeyValuePair<string, IndexSet> kvp in tags) {
					Selection selection = Selection.CreateFromIndexSet(kvp.Value, DataTable);
					tagsColumn.Tag(kvp.Key, selection);
				}
			}

			/// <summary>
			/// Adds a tag panel to the active page only when the page exists and lacks one, so
			/// repeated calls add no duplicates.
			/// </summary>
			public void EnsureTagPanelIsVisible()
			{
				Document document = DataTable.Context.GetAncestor<Document>();
				Page activePage = document.ActivePageReference;
				if ((activePage != null) && (activePage.Panels.Contains(PanelTypeIdentifiers.TagPanel) == false)) {
					activePage.Panels.AddNew(PanelTypeIdentifiers.TagPanel);
				}
			}
		}

		#endregion

		/// <summary>
		/// Starts as true so that the first controller access already attempts the write lock.
		/// </summary>
		private bool tryToGetWriteLockNextControllerAccess = true;
	}
}
