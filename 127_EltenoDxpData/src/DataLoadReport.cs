/*
 * Collects load messages as message-and-category items, in the order they are added, and later
 * joins them into one notification. Callers fill the report through the Add methods, or through
 * AddTableChanges and AddInvalidColumns, which turn one table's column changes or invalid columns
 * into a Section header followed by its Warning and Notice items. ReportToNotificationService then
 * joins all items into one text, adding a blank line before each later Section, and posts it as an
 * error or a warning. The static ReportColumnsChangedResultToNotificationService builds the same
 * kind of text for one table without storing anything in a report. Each Item is fixed once
 * created.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data {
	/// <summary>
	/// Provides a report summarizing the success, failure or warnings raised during loading
	/// of data from a datasource.
	/// </summary>
	[ApiVersion("2.0")]
	public class DataLoadReport {
		
		/// <summary>
		/// Category indicating a notice item.
		/// </summary>
		[ApiVersion("2.0")]
		public const string Notice = "Notice";
		
		/// <summary>
		/// Category indicating a warning item.
		/// </summary>
		[ApiVersion("2.0")]
		public const string Warning = "Warning";
		
		/// <summary>
		/// Category indicating an error item.
		/// </summary>
		[ApiVersion("2.0")]
		public const string Error = "Error";
		
		/// <summary>
		/// Category indicating a section item.
		/// </summary>
		[ApiVersion("2.0")]
		public const string Section = "Section";
		
		/// <summary>
		/// The only storage for the report; its order is the order of the Add calls, and each
		/// Section item comes just before the items of its group.
		/// </summary>
		private readonly List<Item> items;

		internal DataLoadReport() {
			this.items = new List<Item>();
		}

		/// <summary>
		/// A list of objects of type <see cref="Item"/>.
		/// </summary>
		[ApiVersion("2.0")]
		public IList<Item> Items {
			[ApiVersion("2.0")]
			get {
				// AsReadOnly wraps the live list rather than copying it, so items added later show
				// through an earlier returned view, but callers cannot change it.
				return this.items.AsReadOnly();
			}
		}
		/// <summary>
		/// A list of the messages, excluding category information, contained in this report.
		/// </summary>
		[ApiVersion("2.0")] 
		public IList<string> Messages {
			[ApiVersion("2.0")]
			get {
				// A null category matches every item. Wrapping the lazy sequence in a new List
				// enumerates it at once, so the result is a snapshot that later additions do not
				// change.
				return new List<string>(MessagesByCategory(null));
			}
		}
		/// <summary>
		/// A list of the messages that belong to the category <see cref="Notice"/>.
		/// </summary>
		[ApiVersion("2.0")]
		public IList<string> Notices {
			[ApiVersion("2.0")]
			get {
				return new List<string>(MessagesByCategory(Notice));
			}
		}
		/// <summary>
		/// A list of the messages that belong to the category <see cref="Warning"/>.
		/// </summary>
		[ApiVersion("2.0")]
		public IList<string> Warnings {
			[ApiVersion("2.0")]
			get {
				return new List<string>(MessagesByCategory(Warning));
			}
		}
		/// <summary>
		/// A list of the messages that belong to the category <see cref="Error"/>.
		/// </summary>
		[ApiVersion("2.0")]
		public IList<string> Errors {
			[ApiVersion("2.0")]
			get {
				return new List<string>(MessagesByCategory(Error));
			}
		}
		/// <summary>
		/// A list of the messages that belong to the category <see cref="Section"/>.
		/// </summary>
		[ApiVersion("2.0")]
		public IList<string> Sections {
			[ApiVersion("2.0")]
			get {
				return new List<string>(MessagesByCategory(Section));
			}
		}

		/// <summary>
		/// Works only on its arguments and never touches a report instance. With no
		/// NotificationService it returns at once; with a null result the item list stays empty and
		/// nothing is posted. Added and removed columns are always included here, because
		/// ignoreAddedAndRemoved is passed as false.
		/// </summary>
		internal static void ReportColumnsChangedResultToNotificationService(DataTable dataTable, ColumnsChangedResult result) {
			var notificationService = dataTable.Context.GetService<NotificationService>();
			if (notificationService == null) {
				return;
			}

			List<DataLoadReport.Item> items = new List<Item>();
			if (result != null) {
				items = new List<DataLoadReport.Item>(GetItemsFromTableChanges(result, dataTable, false));
			}
			
			StringBuilder details = new StringBuilder();
			if (items.Count > 0) {
				bool isFirstItem = true;
				foreach (Item item in items) {
					// A blank line goes before every Section except the first item. For example,
					// items [Section A, Warning x, Section B, Notice y] give "A", "x", an empty
					// line, "B", "y", each on its own line.
					if (!isFirstItem && (item.Category == Section)) {
						details.AppendLine();
					}
					details.AppendLine(item.Message);
					isFirstItem = false;
				}
			}

			if (details.Length > 0) {
				string notificationMessage = Localization.Format(Properties.Resources.LoadReportForTable, dataTable.Name);
				notificationService.AddWarningNotification(notificationMessage, null, details.ToString());
			}
		}

		/// <summary>
		/// A null or empty message is rejected before anything is stored, so every stored item has
		/// a message.
		/// </summary>
		internal void AddWarning(string message) {
			Robustness.ValidateArgumentNotNullOrEmptyString("message", message);
			this.items.Add(new Item(message, Warning));
			if (log.IsDebugEnabled) {
				log.Debug("Warning: " + message);
			}
		}

		/// <summary>
		/// Stores the item under the Notice category.
		/// </summary>
		internal void AddNotification(string message) {
			Robustness.ValidateArgumentNotNullOrEmptyString("message", message);
			this.items.Add(new Item(message, Notice));
			if (log.IsDebugEnabled) {
				log.Debug("Warning: " + message);
			}
		}

		[DoNotUseOutsideAssembly]
		internal void AddError(string message) {
			Robustness.ValidateArgumentNotNullOrEmptyString("message", message);
			this.items.Add(new Item(message, Error));
			if (log.IsDebugEnabled) {
				log.Debug("Error: " + message);
			}
		}

		internal void AddSection(string message) {
			Robustness.ValidateArgumentNotNullOrEmptyString("message", message);
			this.items.Add(new Item(message, Section));
			if (log.IsDebugEnabled) {
				log.Debug("Section: " + message);
			}
		}

		[DoNotUseOutsideAssembly]
		internal void AddItems(IList<Item> items) {
			Robustness.ValidateArgumentNotNull("items", items);

			foreach (var item in items) {
				this.items.Add(item);
				if (log.IsDebugEnabled) {
					log.Debug(item.Category + Properties.Resources.ColonWithSpaceStringForDisplay + item.Message);
				}
			}
		}

		[DoNotUseOutsideAssembly]
		internal void AddTableChanges(ColumnsChangedResult result, DataTable dataTable) {
			// For tables whose producer is an ExternalColumnProducer, the column mismatch warning
			// and the added and removed column lists are left out of the report.
			this.AddItems(GetItemsFromTableChanges(result, dataTable, dataTable.Producer is Producers.ExternalColumnProducer));
		}


		internal void AddInvalidColumns(DataTable dataTable) {
			// External tables add nothing. Calculation columns are skipped, and the other invalid
			// columns are split into hierarchy columns and plain columns.
			if (dataTable.IsExternal) {
				return;
			}

			List<string> invalidHierarchies = new List<string>();
			List<string> invalidColumns = new List<string>();
			foreach (DataColumn dataColumn in dataTable.Columns) {
				if (!(dataColumn.Source is CalculationColumnImpl) && !dataColumn.IsValid) {
					if (dataColumn.IsHierarchyColumn) {
						invalidHierarchies.Add(dataColumn.Name);
					}
					else {
						invalidColumns.Add(dataColumn.Name);
					}
				}
			}

			// The section header is added only when at least one invalid column or hierarchy was
			// found, so a table never gets an empty section.
			if (invalidHierarchies.Count == 0 && invalidColumns.Count == 0) {
				return;
			}

			items.Add(new Item(Localization.Format(Properties.Resources.DataLoadReport_SectionHeader, dataTable.Name), Section));
			if (invalidColumns.Count > 0) {
				StringBuilder message = new StringBuilder();
				message.Append(Properties.Resources.DataLoadReport_InvalidColumns);
				bool isFirst = true;
				foreach (string invalidColumn in invalidColumns) {
					// The first name follows the resource text after a space and each later name
					// after ", ", so invalid columns A and B give the text then " A, B".
					message.Append(isFirst ? (" " + invalidColumn) : (", " + invalidColumn));
					isFirst = false;
				}
				items.Add(new Item(message.ToString(), Warning));
			}
			if (invalidHierarchies.Count > 0) {
				StringBuilder message = new StringBuilder();
				message.Append(Properties.Resources.DataLoadReport_InvalidHierarchies);
				bool isFirst = true;
				foreach (string invalidHierarchy in invalidHierarchies) {
					message.Append(isFirst ? (" " + invalidHierarchy) : (", " + invalidHierarchy));
					isFirst = false;
				}
				items.Add(new Item(message.ToString(), Warning));
			}
		}

		internal void ReportToNotificationService(NotificationService notificationService) {
			// Nothing is posted unless at least one Error or Warning item exists; a report that
			// holds only notices and sections stays silent. Once posting, every item is included,
			// notices too.
			if (!this.items.Any(item => item.Category == Error || item.Category == Warning)) {
				return;
			}
			var messageBuilder = new StringBuilder();
			bool first = true;
			bool hasError = false;
			foreach (var item in this.Items) {
				// hasError stays true once any Error item is seen, which makes the whole
				// notification an error rather than a warning.
				hasError |= (item.Category == Error);
				if (!first && (item.Category == Section)) {
					messageBuilder.AppendLine();
				}
				messageBuilder.AppendLine(item.Message);
				first = false;
			}

			if (hasError) {
				notificationService.AddErrorNotification(Properties.Resources.LinkedDataReportTitle, Properties.Resources.LinkedDataReportSummary, messageBuilder.ToString());
			} else {
				notificationService.AddWarningNotification(Properties.Resources.LinkedDataReportTitle, Properties.Resources.LinkedDataReportSummary, messageBuilder.ToString());
			}
		}

		/// <summary>
		/// Returns an empty list when result is null or reports no user-visible changes. Otherwise
		/// the section header is added only if at least one item was produced, and the items follow
		/// in the fixed order of the checks below.
		/// </summary>
		private static IList<Item> GetItemsFromTableChanges(ColumnsChangedResult result, DataTable dataTable, bool ignoreAddedAndRemoved) {
			List<Item> itemsFromTableChanges = new List<Item>();
			if (result == null || result.ContainsNoUserVisibleChanges()) {
				// None of the changes are interesting 
				return itemsFromTableChanges;
			}

			List<Item> reportItems = new List<Item>();
			
			if (result.NoMatchingColumns) {
				reportItems.Add(new Item(Properties.Resources.DataLoadReport_NoMatchingColumns, Warning));
			}

			if (result.PrimaryKeyMismatch) {
				reportItems.Add(new Item(Properties.Resources.DataLoadReport_PrimaryKeyMismatch, Warning));
			}

			// When ignoreAddedAndRemoved is true, the column mismatch warning and the added and
			// removed column lists are all skipped.
			if (!ignoreAddedAndRemoved) {

				if (result.ColumnMismatch) {
					reportItems.Add(new Item(Properties.Resources.DataLoadReport_ColumnMismatch, Warning));
				}

				if (IsNonEmpty(result.AddedColumns)) {
					StringBuilder message = new StringBuilder();
					message.Append(Properties.Resources.DataLoadReport_AddedColumns);
					bool isFirst = true;
					foreach (string columnName in result.AddedColumns) {
						message.Append(isFirst ? (" " + columnName) : (", " + columnName));
						isFirst = false;
					}
					// Added columns are reported as a Notice, while removed columns become a
					// Warning.
					reportItems.Add(new Item(message.ToString(), Notice));
				}

				if (IsNonEmpty(result.RemovedColumns)) {
					StringBuilder message = new StringBuilder();
					message.Append(Properties.Resources.DataLoadReport_RemovedColumns);
					bool isFirst = true;
					foreach (string columnName in result.RemovedColumns) {
						message.Append(isFirst ? (" " + columnName) : (", " + columnName));
						isFirst = false;
					}
					reportItems.Add(new Item(message.ToString(), Warning));
				}
			}

			if (IsNonEmpty(result.InvalidatedColumns)) {
				StringBuilder message = new StringBuilder();
				message.Append(Properties.Resources.DataLoadReport_InvalidColumns);
				bool isFirst = true;
				foreach (string columnName in result.InvalidatedColumns) {
					message.Append(isFirst ? (" " + columnName) : (", " + columnName));
					isFirst = false;
				}
				reportItems.Add(new Item(message.ToString(), Warning));
			}
			
			if (IsNonEmpty(result.InvalidatedHierarchies)) {
				StringBuilder message = new StringBuilder();
				message.Append(Properties.Resources.DataLoadReport_InvalidHierarchies);
				bool isFirst = true;
				foreach (string hierarchyName in result.InvalidatedHierarchies) {
					message.Append(isFirst ? (" " + hierarchyName) : (", " + hierarchyName));
					isFirst = false;
				}
				reportItems.Add(new Item(message.ToString(), Warning));
			}

			// Each name change is an array whose element 0 is shown before " => " and element 1
			// after it, each pair on its own line; ["A","B"] adds a newline, then "A => B".
			if (IsNonEmpty(result.UserVisibleNameChanges)) {
				StringBuilder message = new StringBuilder();
				message.Append(Properties.Resources.DataLoadReport_NameChanges);
				foreach (string[] nameChange in result.UserVisibleNameChanges) {
					message.Append("\n");
					message.Append(nameChange[0]);
					message.Append(" => ");
					message.Append(nameChange[1]);
				}
				reportItems.Add(new Item(message.ToString(), Notice));
			}

			// Each type change shows element 0, the separator resource, then element 1 " => "
			// element 2, on its own line.
			if (IsNonEmpty(result.TypeChanges)) {
				StringBuilder message = new StringBuilder();
				message.Append(Properties.Resources.DataLoadReport_TypeChanges);
				foreach (string[] typeChange in result.TypeChanges) {
					message.Append("\n");
					message.Append(typeChange[0]);
					message.Append(Properties.Resources.ColonWithSpaceStringForDisplay);
					message.Append(typeChange[1]);
					message.Append(" => ");
					message.Append(typeChange[2]);
				}
				reportItems.Add(new Item(message.ToString(), Warning));
			}

			if (reportItems.Count > 0) {
				itemsFromTableChanges.Add(new Item(Localization.Format(Properties.Resources.DataLoadReport_SectionHeader, dataTable.Name), Section));
				foreach (Item item in reportItems) {
					itemsFromTableChanges.Add(item);
				}
			}

			return itemsFromTableChanges;
		}

		/// <summary>
		/// A null list counts as empty, so result properties that are missing add no item.
		/// </summary>
		private static bool IsNonEmpty<T>(IList<T> list) {
			return list != null && list.Count > 0;
		}

		/// <summary>
		/// A lazy iterator over the live list, so the callers above copy it at once to avoid
		/// reading the list while it is being changed.
		/// </summary>
		private IEnumerable<string> MessagesByCategory(string category) {
			foreach (var item in this.items) {
				if (category == null || item.Category == category) {
					yield return item.Message;
				}
			}
		}

		/// <summary>
		/// Shared by all reports; each Add method writes to it only when debug logging is on.
		/// </summary>
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(DataLoadReport));

		/// <summary>
		/// Immutable representation of an item in the <see cref="DataLoadReport"/>.
		/// </summary>
		[ApiVersion("2.0")]
		public class Item {
			/// <summary>
			/// Both fields are set only by the internal constructor and never change afterwards;
			/// the constructor does not check the category value.
			/// </summary>
			private readonly string message;
			private readonly string category;

			[DoNotUseOutsideAssembly]
			internal Item(string message, string category) {
				this.message = message;
				this.category = category;
			}

			/// <summary>
			/// The message content of this item.
			/// </summary>
			[ApiVersion("2.0")]
			public string Message {
				[ApiVersion("2.0")]
				get { return this.message; }
			}

			/// <summary>
			/// The category of this item.
			/// </summary>
			[ApiVersion("2.0")]
			public string Category {
				[ApiVersion("2.0")]
				get { return this.category; }
			}
		}
	}
}
