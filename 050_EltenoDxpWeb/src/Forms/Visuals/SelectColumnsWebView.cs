/*
 * Bridges a client-side column-selection dialog to the document model. Each read or modify call
 * from the client is decoded from JSON and forwarded to an ISelectColumns adapter obtained for the
 * node. The result goes back as JSON or as a refreshed update script. Every adapter is created on
 * demand from the current searchPattern and dataTableName, so those two fields are the state that
 * carries across calls. GetColumns sets the search pattern, SetDataTable sets the table name, and
 * later adapter calls see both.
 */
namespace Elteno.Dxp.Web.Forms.Visuals
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Elteno.Dxp.Application.Visuals.SelectColumns;
	using Elteno.Dxp.Application.WebView;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Json;
	using static Elteno.Dxp.Application.Visuals.SelectColumns.SelectColumnsAdapter;

	/// <summary>
	/// A WebView responsible for updatating the WebViewControl with web content or javascript.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class SelectColumnsWebView : WebView<DocumentNode>
	{
		/// <summary>
		/// Set only by the SetDataTable modify call; passed to every adapter created afterwards.
		/// </summary>
		private string dataTableName;
		internal event EventHandler Closed;
		/// <summary>
		/// Replaced on each GetColumns read with the client's search expression, which may be null;
		/// adapters created later use it.
		/// </summary>
		private string searchPattern = string.Empty;

		/// <summary>
		/// Initializes a new instance of the <see cref="SelectColumnsWebView"/> class.
		/// </summary>
		/// <param name="node">The updated node.</param>
		public SelectColumnsWebView(DocumentNode node)
			: base(node)
		{
			// The adapter's update trigger decides which document changes fire the handler below.
			var updateTrigger = this.GetAdapter(node).GetUpdateTrigger();
			this.EventManager.AddThreadSafeStreamingEventHandler(isStreaming =>
		   {
			   // Skips the refresh once the node is no longer attached; while streaming the client
			   // is not updated, and a refresh is pushed when the handler is called with
			   // isStreaming false.
			   if (!this.Model.IsAttached) return;
			   if (!isStreaming)
			   {
				   this.Update(this.GetUpdateScript());
			   }
		   }, updateTrigger);
		}

		/// <summary>
		/// Gets the adapter exposing the adapted functionality.
		/// </summary>
		/// <returns>The adapter.</returns>
		public ISelectColumns GetAdapter(object plot)
		{
			// Builds a fresh adapter on every call, so a changed search pattern or table name
			// takes effect on the next call without any other reset.
			return SelectColumnsAdapter.GetAdapter(plot, this.searchPattern, this.dataTableName);
		}

		/// <summary>
		/// Gets the initial Json settings for the client-side UX.
		/// </summary>
		/// <returns>The settings.</returns>
		public JsonBundle CreateSettings()
		{
			// Shared by the update and show scripts, which differ only in the client function they
			// call; the payload holds the view id, the names of the available tables and whether
			// additional settings are enabled.
			var adapter = this.GetAdapter(this.Model);
			var tables = adapter.GetAvailableDataTables().Select(table => table.Name).ToArray();

			return new JsonBundle()
			{
				["viewId"] = this.Id.ToString(),
				["dataTables"] = tables,
				["isAdditionalSettingsEnabled"] = adapter.IsAdditionalSettingsEnabled
			};
		}

		/// <summary>
		/// Gets the update script.
		/// </summary>
		/// <returns>The update script.</returns>
		public string GetUpdateScript()
		{
			return Localization.FormatInvariant("Elteno.Visuals.SelectColumnsDialog.update({0});", JsonSerializer.Serialize(this.CreateSettings()));
		}

		/// <summary>
		/// Gets the initialization script.
		/// </summary>
		/// <returns>The initialization script.</returns>
		public string GetInitializationScript()
		{
			return Localization.FormatInvariant("Elteno.Visuals.SelectColumnsDialog.show({0});", JsonSerializer.Serialize(this.CreateSettings()));
		}

		/// <summary>
		/// <see cref="WebView{T}.InvokeReadImpl"/>
		/// </summary>
		protected override IReadResult InvokeReadImpl(string method, string args, DocumentNode snapshotNode, ReadContext readContext)
		{
			switch (method)
			{
				case "GetColumns":
					var columnsParameters = JsonBundle.Deserialize(args);
					var low = columnsParameters.GetInt("low", 0);
					var high = columnsParameters.GetInt("high", 0);
					// Stored before the adapter is fetched on the next line, so the returned
					// columns already reflect this request's search expression.
					this.searchPattern = columnsParameters.GetString("searchExpression", null);
					var availableColumns = new List<DataTableItem>(this.GetAdapter(snapshotNode).GetAvailableColumns());

					// TopIndex echoes low so the client can place the page of items; ColumnCount
					// is the length of the whole list, not of the page.
					return new JsonBundle() { ["TopIndex"] = low, ["Items"] = GetJsonColumns(availableColumns, low, high).ToArray(), ["ColumnCount"] = availableColumns.Count }.AsReadResult();

				case "GetAdditionalSettings":
					var arguments = JsonBundle.Deserialize(args);
					// Echoed back unchanged in the reply under "generation".
					var generation = arguments.GetInt("generation", 0);
					var selected = arguments.GetIntegerArray("selectedIndices");
					var availableMethods = new JsonBundle();
					var aggregationMethods = new List<JsonBundle>();
					var adapter = this.GetAdapter(snapshotNode);
					// The client's selected indices are first trimmed to the range of the selected
					// columns before the adapter reads their settings.
					var additionalSettings = adapter.GetAdditionalSettings(GetAvailableIndeces(adapter, selected), out var selectedName, out _, out var autoBinning);
					foreach (var aggregationMethod in additionalSettings)
					{
						var current = new JsonBundle();
						current["id"] = aggregationMethod.Name;
						current["display"] = aggregationMethod.Display;
						aggregationMethods.Add(current);
					}

					// selectedMethod is left out of the reply when the adapter reports no name.
					if (!String.IsNullOrEmpty(selectedName))
					{
						availableMethods["selectedMethod"] = selectedName;
					}

					// The checkbox is offered only when auto binning is enabled and the selection
					// is uniform: 2 columns with binning and 0 without gives enabled and checked,
					// 0 with and 3 without gives enabled and unchecked, while 1 with and 1 without
					// gives disabled and unchecked.
					var autoBinningCheckboxEnabled = autoBinning.Enabled && ((autoBinning.NumberOfColumnsWithBinning == 0 && autoBinning.NumberOfColumnsWithoutBinning > 0) || (autoBinning.NumberOfColumnsWithBinning > 0 && autoBinning.NumberOfColumnsWithoutBinning == 0));
					var autoBinningBundle = new JsonBundle();
					availableMethods["autoBinning"] = autoBinningBundle;
					autoBinningBundle["enabled"] = autoBinning.Enabled;
					autoBinningBundle["checkBoxEnabled"] = autoBinningCheckboxEnabled;
					autoBinningBundle["checked"] = autoBinningCheckboxEnabled && autoBinning.NumberOfColumnsWithBinning > 0;
					autoBinningBundle["numberOfBinsEnabled"] = autoBinning.NumberOfBinsEnabled;
					autoBinningBundle["numberOfBins"] = autoBinning.NumberOfBins;
					availableMethods["methods"] = aggregationMethods;
					availableMethods["generation"] = generation;

					return availableMethods.AsReadResult();

				case "GetSelectedColumns":
					var selectedParameters = JsonBundle.Deserialize(args);
					var selectedLow = selectedParameters.GetInt("low", 0);
					var selectedHigh = selectedParameters.GetInt("high", 0);
					var selectedColumns = new List<DataTableItem>(this.GetAdapter(snapshotNode).GetSelectedColumns());

					return new JsonBundle() { ["TopIndex"] = selectedLow, ["Items"] = GetJsonColumns(selectedColumns, selectedLow, selectedHigh).ToArray(), ["ColumnCount"] = selectedColumns.Count }.AsReadResult();
			}
			// Unknown read methods fall through to the base implementation.
			return base.InvokeReadImpl(method, args, snapshotNode, readContext);
		}

		/// <summary>
		/// <see cref="WebViewBase.OnUpdateRequired"/>
		/// </summary>
		/// <param name="isStreaming">An indication wether or not we are in a streaming-state.</param>
		protected override void OnUpdateRequired(bool isStreaming)
		{ }

		/// <summary>
		/// <see cref="WebView{T}.InvokeModifyImpl"/>.
		/// </summary>
		protected override void InvokeModifyImpl(string method, string arguments)
		{
			// Cases ending in return skip the base call at the end; SetAutoBinning, SetDataTable
			// and unknown methods break out and also reach base.InvokeModifyImpl.
			switch (method)
			{
				case "Add":
					var selected = JsonSerializer.Deserialize<int[]>(arguments);
					var adapter = this.GetAdapter(this.Model);
					// Indices from the client refer to positions in the available-column list in
					// enumeration order; duplicates collapse in the set, and indices with no
					// matching position select nothing.
					var allowedIndices = new HashSet<int>(selected);
					var columns = new List<DataTableItem>();
					var currentIndex = 0;
					foreach (var column in adapter.GetAvailableColumns())
					{
						if (allowedIndices.Contains(currentIndex))
						{
							columns.Add(column);
						}

						currentIndex++;
					}

					adapter.Add(columns);
					return;
				case "Remove":
					var availableColumns = this.GetAdapter(this.Model);
					var toDelete = JsonSerializer.Deserialize<int[]>(arguments);
					// Unlike Add, these indices are trimmed by GetAvailableIndeces before the
					// adapter removes them.
					availableColumns.Remove(GetAvailableIndeces(availableColumns, toDelete));
					return;
				case "RemoveAll":
					this.GetAdapter(this.Model).RemoveAll();
					return;
				case "MoveUp":
					var toMoveUp = JsonSerializer.Deserialize<int[]>(arguments);
					var moveUpAdapter = this.GetAdapter(this.Model);
					moveUpAdapter.MoveUp(GetAvailableIndeces(moveUpAdapter, toMoveUp));
					// Reorders, then pushes a refreshed update script to the client straight away.
					this.Update(this.GetUpdateScript());
					return;
				case "MoveDown":
					var toMoveDown = JsonSerializer.Deserialize<int[]>(arguments);
					var moveDownAdapter = this.GetAdapter(this.Model);
					moveDownAdapter.MoveDown(GetAvailableIndeces(moveDownAdapter, toMoveDown));
					this.Update(this.GetUpdateScript());
					return;
				case "SetAggregationMethod":
					var jsonArguments = JsonBundle.Deserialize(arguments);
					var methodId = jsonArguments.GetString("methodId", null);
					var selectedIndices = jsonArguments.GetIntegerArray("selectedIndices");
					var methodAdapter = this.GetAdapter(this.Model);
					methodAdapter.SetAggregationMethod(GetAvailableIndeces(methodAdapter, selectedIndices), methodId);

					return;
				case "OnClose":
					// Raises Closed with empty arguments for any subscriber.
					this.Closed?.Invoke(this, EventArgs.Empty);
					return;
				case "SetAutoBinning":
					var autoBinningArguments = JsonBundle.Deserialize(arguments);
					var enable = autoBinningArguments.GetBool("enable", false);
					var numberOfBins = autoBinningArguments.GetInt("numberOfBins", 0);
					var autoBinningSelectedIndices = autoBinningArguments.GetIntegerArray("selectedIndices");
					var autoBinningAdapter = this.GetAdapter(this.Model);
					autoBinningAdapter.SetAutoBinning(enable, numberOfBins, GetAvailableIndeces(autoBinningAdapter, autoBinningSelectedIndices));
					break;
				case "SetDataTable":
					var dataTable = JsonBundle.Deserialize(arguments).GetString("dataTableName", null);
					this.Model.Context.GetService<DataManager>().Tables.TryGetValue(dataTable, out var table);
					// Remembered so adapters created from now on target this table; the refreshed
					// script then reports that adapter's state.
					this.dataTableName = dataTable;
					this.Update(this.GetUpdateScript());
					break;
			}

			base.InvokeModifyImpl(method, arguments);
		}

		/// <summary>
		/// Builds one JSON entry per item starting at topIndex and stops when the list runs out, so
		/// a range past the end yields fewer entries or none. Each entry carries its display text
		/// and Selected set to false; when ShowDataTableName is set and the item has a table, the
		/// table name is appended after a space, so "Sales" from table "Orders" becomes "Sales
		/// Orders".
		/// </summary>
		private static List<JsonBundle> GetJsonColumns(List<DataTableItem> dataTableItems, int topIndex, int bottomIndex)
		{
			var result = new List<JsonBundle>();
			var index = topIndex;
			var remainingItemCount = bottomIndex - topIndex + 1;

			while (remainingItemCount >= 0)
			{
				if (index >= dataTableItems.Count)
				{
					break;
				}

				var dataTableItem = dataTableItems[index];

				var jsonColumn = new JsonBundle();
				jsonColumn["Text"] = dataTableItem.ToString();

				if (dataTableItem.ShowDataTableName && dataTableItem.DataTable != null)
				{
					jsonColumn["Text"] = jsonColumn["Text"]?.ToString() + " " + dataTableItem.DataTable.Name;
				}

				jsonColumn["Selected"] = false;
				result.Add(jsonColumn);

				remainingItemCount -= 1;
				index += 1;
			}

			return result;
		}

		/// <summary>
		/// Keeps only indices from 0 up to one less than the count of the adapter's selected
		/// columns, in their original order; with 3 selected columns, [-1, 0, 2, 5] becomes [0, 2].
		/// </summary>
		private static int[] GetAvailableIndeces(ISelectColumns adapter, IEnumerable<int> indeces)
		{
			var columnCount = adapter.GetSelectedColumns().Count();
			return new List<int>(indeces).Where(index => index >= 0 && index < columnCount).ToArray();
		}
	}
}
