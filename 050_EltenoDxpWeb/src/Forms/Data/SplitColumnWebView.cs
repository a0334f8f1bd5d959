/*
 * Drives a dialog that splits one data column into several calculated columns by a separator.
 * Client script calls arrive through InvokeReadImpl and InvokeModifyImpl. A preview is requested
 * as a read: it builds a distinct top-100 query over the split expressions, turns the query's
 * reader into a cell map and stores it under a fresh id. A later GetPreview modify with that id
 * pushes the map into the embedded preview grid. Settings are suggested by column heuristics when
 * the dialog opens and checked by DeserializeSettings on each preview, validate and create call.
 * CreateColumns then adds the calculated columns to the live table in one transaction.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.ColumnHeuristics;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using log4net;
using System.Text;
using System.Globalization;

namespace Elteno.Dxp.Web.Forms.Data
{
	[DoNotUseOutsideAssembly]
	sealed class SplitColumnWebView : NestingWebView<DataColumn>
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(SplitColumnWebView));

		/// <summary>
		/// Embedded grid that shows the preview; it starts empty and is filled whenever a
		/// GetPreview call finds a stored cell map.
		/// </summary>
		private readonly ReaderPreviewGridView previewTable;
		/// <summary>
		/// Holds the cell maps built by UpdatePreview, keyed by the id returned to the client.
		/// GetPreview removes an entry as it applies it, so each map is applied at most once.
		/// </summary>
		private readonly ConcurrentDictionary<string, ReaderPreviewTableCellMap> currentCellMap = new ConcurrentDictionary<string, ReaderPreviewTableCellMap>();

		public SplitColumnWebView(DataColumn column)
			: base(column)
		{
			this.previewTable = AddChild(ReaderPreviewGridView.CreateInitiallyEmpty(column, 100));
		}

		/// <summary>
		/// Sends the view's initialization scripts to the client, which opens the dialog with the
		/// values that GetInitializationScriptCore writes.
		/// </summary>
		public void Show()
		{
			Update(GetInitializationScripts());
		}

		/// <summary>
		/// Holds the split options that DeserializeSettings has already checked; the values cannot
		/// be changed after construction.
		/// </summary>
		class Settings
		{
			public Settings(string separator, int columnCount, int trimLeft, int trimRight, bool splitFromRight)
			{
				this.Separator = separator;
				this.ColumnCount = columnCount;
				this.TrimLeft = trimLeft;
				this.TrimRight = trimRight;
				this.SplitFromRight = splitFromRight;
			}

			public string Separator { get; private set; }
			public int ColumnCount { get; private set; }
			public int TrimLeft { get; private set; }
			public int TrimRight { get; private set; }
			public bool SplitFromRight { get; private set; }
		}

		protected override IReadResult InvokeReadImpl(string method, string args, DataColumn snapshotNode, ReadContext readContext)
		{
			switch (method)
			{
				// The returned id is the client's handle for the GetPreview modify that later
				// applies this cell map to the grid.
				case "UpdatePreview":
					JsonBundle objArgs = JsonBundle.Deserialize(args);
					try
					{
						var settings = DeserializeSettings(objArgs, snapshotNode);

						var updateId = Guid.NewGuid().ToString();
						// The reader is disposed as soon as the cell map has been built from it.
						using (var reader = GetPreviewReader(snapshotNode, settings))
						{
							var cellMap = new ReaderPreviewTableCellMap(reader);
							this.currentCellMap.TryAdd(updateId, cellMap);
						}
						return updateId.AsReadResult();
					}
					catch (ArgumentException ex)
					{
						// Invalid settings give a null result and a debug log entry, and no cell
						// map is stored, so the grid keeps its previous content.
						log.Debug("Settings validation failed", ex);
						return null;
					}
				// A failing rule returns status false with its user-facing message; otherwise the
				// break falls through to the status true result below.
				case "ValidateSettings":
					objArgs = JsonBundle.Deserialize(args);
					try
					{
						Settings settings = DeserializeSettings(objArgs, snapshotNode);
					}
					catch (ArgumentException ex)
					{
						return new JsonBundle
						{
							{ "status", false },
							{ "error", ex.GetUserMessageOrMessage() }
						}.AsReadResult();
					}
					break;
				default:
					return base.InvokeReadImpl(method, args, snapshotNode, readContext);
			}

			return new JsonBundle
			{
				{ "status", true }
			}.AsReadResult();
		}

		protected override void InvokeModifyImpl(string method, string args)
		{
			switch (method)
			{
				case "InitPreview":
					var objArgs = JsonBundle.Deserialize(args);
					var width = objArgs.GetInt("width", 0);
					var height = objArgs.GetInt("height", 0);
					// If numColumns is missing or cannot be read, it stays 0 and the width is
					// divided by 1.
					TryGetInt(objArgs, "numColumns", out var numColumns);
					this.previewTable.Size = new Size(width, height);
					// The width is shared by the source column plus the split columns and clamped
					// to 100..200. For example, width 620 with 2 columns gives 600/3 = 200, and
					// width 300 with 4 columns gives 280/5 = 56, which is raised to 100.
					var columnWidth = Math.Min(Math.Max(100, (width - 20) / (1 + numColumns)), 200);
					this.previewTable.ColumnWidth = columnWidth;
					var tableContent = previewTable.GetContent();
					Update("Elteno.Controls.SplitColumnControl.initPreview('{0}', {1}); {2}", previewTable.Id, JsonSerializer.Serialize(tableContent), previewTable.GetInitializationScripts());
					break;
				case "GetPreview":
					{
						var updateId = args;
						// TryRemove fetches and discards the map in one step, so a repeated or
						// unknown id changes nothing.
						if (this.currentCellMap.TryRemove(updateId, out var cellMap))
						{
							previewTable.UpdateData(cellMap);
						}
					}
					break;
				case "ResizePreview":
					objArgs = JsonBundle.Deserialize(args);
					this.previewTable.Size = new Size(objArgs.GetInt("width", 0), objArgs.GetInt("height", 0));
					this.previewTable.Update();
					break;
				case "CreateColumns":
					objArgs = JsonBundle.Deserialize(args);
					// Here the settings are checked against the live Model rather than a snapshot,
					// and a validation exception is not caught in this method.
					var settings = DeserializeSettings(objArgs, Model);
					CreateColumns(settings);
					break;
				default:
					base.InvokeModifyImpl(method, args);
					break;
			}
		}

		protected override void OnResize()
		{
			base.OnResize();
			var settings = new JsonBundle
			{
				{ "width", Size.Width },
				{ "height", Size.Height },
			};
			// Forwards the new size of the view to the client control.
			Update("Elteno.Controls.SplitColumnControl.handleResize('{0}', {1});", Id, settings.ToJson());
		}

		/// <summary>
		/// Accepts a JSON value delivered as int, long or numeric string (parsed with the invariant
		/// culture). A missing key, any other type or an unparsable string yields false with value
		/// 0. A long is narrowed with a plain cast.
		/// </summary>
		private static bool TryGetInt(JsonBundle bundle, string key, out int value)
		{
			var obj = bundle.GetObject(key);
			if (obj == null)
			{
				value = 0;
				return false;
			}

			if (obj is int i)
			{
				value = i;
				return true;
			}

			if (obj is long l)
			{
				value = (int)l;
				return true;
			}

			if (obj is string s)
			{
				return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
			}

			value = 0;
			return false;
		}

		private static DataRowReader GetPreviewReader(DataColumn snapshotNode, Settings settings)
		{
			var table = snapshotNode.Context.GetAncestor<DataTable>();
			var dataManager = table.Context.GetAncestor<DataManager>();
			var typeChecker = new QualifiedTypeCheckContext(table, null);
			StringBuilder sb = new StringBuilder();
			// Builds the CREATE VIEW Preview text with DISTINCT TOP(100). It selects the source
			// column, then one split expression per part, each followed by an alias, from the
			// table, so the preview lists distinct value combinations.
			sb.Append("CREATE VIEW Preview AS SELECT DISTINCT TOP(100) ");
			Dxp.Data.Computations.Internals.Utilities.AppendIdentifier(sb, snapshotNode.QualifiedName);
			Dxp.Data.Computations.Internals.Utilities.AppendAlias(sb, snapshotNode.Name);
			// Seeded with the table's current column names, so the preview aliases clash neither
			// with existing columns nor with each other.
			var generator = new UniqueNameGenerator(table.Columns.Names);
			for (int i = 0; i < settings.ColumnCount; i++)
			{
				sb.Append(", ");
				// With ColumnCount 3 this passes 1, 2, 3, or -3, -2, -1 when SplitFromRight is
				// set. CreateColumns uses the same mapping.
				int index = settings.SplitFromRight ? (i - settings.ColumnCount) : (i + 1);
				string expression = table.Capabilites.GenerateSplitExpression(snapshotNode, settings.Separator, index, settings.TrimLeft, settings.TrimRight);
				string name = WebControlResources.Split_ColumnNamePattern.Format(snapshotNode.Name, i + 1);

				// The expression may contain references to other columns, so prefix with the corresponding DataTable.
				// Create a ColumnExpression to use the qualification functionality.
				var splitExpression = ColumnExpressionParsed.Create(expression, table)
					.QualifyNames(table.Name);

				sb.Append(splitExpression.Expression);
				Dxp.Data.Computations.Internals.Utilities.AppendAlias(sb, generator.CreateUniqueName(name));
			}
			sb.Append(" FROM ");
			Dxp.Data.Computations.Internals.Utilities.AppendIdentifier(sb, table.Name);

			// The view text is parsed and type-checked against the table before it is run by
			// either path below.
			CreateViewExpressionTypeChecked createView = CreateViewExpressionParsed.Create(sb.ToString()).CreateTypecheckedExpression(typeChecker, table.Name);
			// External tables run the view as an external query. If that reports an error, it is
			// logged and control falls through to the local evaluation below.
			if (table.IsExternal)
			{
				var handle = Elteno.Dxp.Data.Access.QueryExecution.ExternalQueryExecutionUtilities.ExecuteQuery(dataManager, createView, new Dictionary<string, string>(), default(System.Threading.CancellationToken?));
				if (handle.Error == null)
				{
					return handle.CreateReader(null);
				}
				log.DebugFormat("Failed to execute external query: {0}", handle.Error.GetDetailedError());
			}

			// Evaluates the view against metadata built from the table and returns a reader over
			// its rows.
			return Elteno.Dxp.Data.Persistence.CxxViewReader.CreateOwningReader(
				new Elteno.Dxp.Data.Persistence.CxxViewResult(
					Elteno.Dxp.Data.Cxx.CxxCreateViewResult.Create(
						createView,
						Elteno.Dxp.Data.Hub.MetadataBuilder.Create(table, true).Build(),
						typeChecker.Session,
						false,
						default(System.Threading.CancellationToken?)),
					new ResultProperties(),
					typeChecker.Session,
					typeChecker.GlobalMethodRegistry,
					false,
					null,
					null), null);
		}

		/// <summary>
		/// Fills the dialog's initial values from SplitHeuristics, capping the suggested column
		/// count at the table's maximum. supportsTrim reports whether the table supports substring
		/// operations, and maxColumns bounds the client's input.
		/// </summary>
		private static JsonBundle GetSettings(DataColumn column)
		{
			var bundle = new JsonBundle();
			var table = column.Context.GetAncestor<DataTable>();
			var heuristics = new SplitHeuristics(column);

			int maxColumns = GetMaxColumnCount(table);
			bundle["separator"] = heuristics.Separator;
			bundle["numColumns"] = Math.Min(maxColumns, heuristics.NumberOfColumns);
			bundle["ltrim"] = heuristics.LeftTrim;
			bundle["rtrim"] = heuristics.RightTrim;
			bundle["reverseSplit"] = false;
			bundle["supportsTrim"] = table.Capabilites.SupportsSubstring;
			bundle["maxColumns"] = maxColumns;

			return bundle;
		}

		private static int GetMaxColumnCount(DataTable table)
		{
			// External tables allow at most 10 split columns and others 100. The same limit caps
			// the heuristic suggestion and the validation.
			int maxColumns = table.IsExternal ? 10 : 100;
			return maxColumns;
		}

		/// <summary>
		/// Converts client JSON into Settings or throws with a user message. The separator must be
		/// non-empty, numColumns must be between 1 and maxColumns, and ltrim and rtrim must each be
		/// between 0 and 1000. A missing or unparsable number fails like an out-of-range one, and
		/// reverseSplit defaults to false.
		/// </summary>
		private static Settings DeserializeSettings(JsonBundle objArgs, DataColumn column)
		{
			int maxColumns = GetMaxColumnCount(column.Context.GetAncestor<DataTable>());

			string separator = objArgs.GetString("separator", null);
			
			if (string.IsNullOrEmpty(separator)) 
			{
				throw new ArgumentException("The separator must not be empty").SetUserMessage(WebControlResources.SplitColumn_Error_EmptySeparator, true);
			}

			if (!TryGetInt(objArgs, "numColumns", out int numColumns) || numColumns < 1 || numColumns > maxColumns)
			{
				throw ExceptionHelper.Argument("The number of columns must be between 1 and {0}", maxColumns)
					.SetUserMessage(WebControlResources.SplitColumn_Error_ColumnCount, maxColumns);
			}

			// The check short-circuits, so rtrim is only read once ltrim has passed; either
			// failure gives the same message.
			if (!TryGetInt(objArgs, "ltrim", out int ltrim) || ltrim < 0 || ltrim > 1000 || !TryGetInt(objArgs, "rtrim", out int rtrim) || rtrim < 0 || rtrim > 1000)
			{
				throw new ArgumentException("The number of characters to strip must be between 0 and 1000")
					.SetUserMessage(WebControlResources.SplitColumn_Error_NegativeTrim, true);
			}

			bool reverseSplit = objArgs.GetBool("reverseSplit", false);
			return new Settings(separator, numColumns, ltrim, rtrim, reverseSplit);
		}

		/// <summary>
		/// Adds one calculated column per split part inside a single transaction, using the same
		/// index mapping as the preview; the table's own CreateUniqueName makes each name unique.
		/// </summary>
		private void CreateColumns(Settings settings)
		{
			if (settings.ColumnCount > 0)
			{
				Model.Transactions.ExecuteTransaction(() =>
				{
					var table = Model.Context.GetAncestor<DataTable>();
					for (int i = 0; i < settings.ColumnCount; i++)
					{
						int index = settings.SplitFromRight ? (i - settings.ColumnCount) : (i + 1);
						string expression = table.Capabilites.GenerateSplitExpression(Model, settings.Separator, index, settings.TrimLeft, settings.TrimRight);
						string name = WebControlResources.Split_ColumnNamePattern.Format(Model.Name, (i + 1));

						table.Columns.AddCalculatedColumn(table.Columns.CreateUniqueName(name), expression);
					}
				});
			}
		}

		protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, DataColumn snapshotNode)
		{
			var settings = GetSettings(snapshotNode);

			// Opens the client control with the suggested settings from GetSettings.
			scriptBuilder.AppendFormat("Elteno.Controls.SplitColumnControl.show('{0}', {1});", Id, settings.ToJson());
		}

		/// <summary>
		/// Left empty, so model changes push nothing to the client; the dialog refreshes through
		/// its own calls.
		/// </summary>
		protected override void OnUpdateRequired(bool isStreaming) { }
	}
}
