/*
 * Builds the JSON for the data table selector in a legend: the selectable tables, the current
 * table's label, author-mode flags and a laid-out box for the selector. GetTableItems is static so
 * the same table list can be produced without a part instance.
 */
namespace Elteno.Dxp.Web.Forms.Visuals.LegendView
{
	using System.Linq;

	using Elteno.Dxp.Application;
	using Elteno.Dxp.Application.Layout;
	using Elteno.Dxp.Application.Visuals;
	using Elteno.Dxp.Application.Visuals.Styles;
	using Elteno.Dxp.Data.DataFunctions;
	using Elteno.Dxp.Framework.Styles;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Json;

	[DoNotUseOutsideAssembly]
	class LegendDataTableItemPart : LegendItemPart<LegendDataTableItem>
	{
		public LegendDataTableItemPart(LegendDataTableItem item, SequenceContainerBox box, Orientation legendOrientation)
			: base(item, box, legendOrientation, false, true)
		{
		}

		protected override void PopulateCore(JsonBundle bundle)
		{
			var dataTableChangeHandler = new DataTableChangeHandler(this.Item.Context.GetAncestor<Visualization>());
			var dataTableBundle = new JsonBundle();
			string currentTableName = dataTableChangeHandler.CurrentTableName;
			dataTableBundle["items"] = GetTableItems(dataTableChangeHandler, currentTableName, IsInAuthorMode());
			// Changing tables and tuning data functions are offered only in author mode, even when
			// the handler allows a change.
			dataTableBundle["canChange"] = dataTableChangeHandler.IsChangeSelectorAvailable && IsInAuthorMode();
			// A null or empty current table name shows the resource text for no table instead of a
			// blank label.
			dataTableBundle["text"] = string.IsNullOrEmpty(currentTableName) ? WebControlResources.DataTableTray_None : currentTableName;
			dataTableBundle["fxEnabled"] = FeatureToggles.InteractiveDataFunctionTuning && IsInAuthorMode();
			bundle["DataTable"] = dataTableBundle;
			bundle["itemId"] = Item.DocumentNodeId.ToString();

			// A horizontal section holding one text button is built and serialized with the
			// bundle; it is not laid out here.
			var sectionBox = new HorizontalSequenceContainerBox(ContainmentModel.Selector, this.Box);
			var itemBox = new TextButtonBox(ContainmentModel.SelectorTrayItem, sectionBox, b => new TextValueBox(ContainmentModel.TextBox, b, dataTableBundle.GetString("text")), b => new ColorBox(ContainmentModel.Button, b, ColorInfo.Transparent));
			sectionBox.AddChild(itemBox);
			dataTableBundle["box"] = sectionBox.ToBundle(true);
		}

		internal static JsonBundle[] GetTableItems(DataTableChangeHandler dataTableChangeHandler, string currentTableName, bool isInAuthorMode)
		{
			// Only tables flagged for axis controls are listed, in the handler's order.
			return dataTableChangeHandler.Tables.Where(t => t.IncludeInAxisControls).Select(t =>
			{
				var tableItem = new JsonBundle();
				tableItem["text"] = t.Name;
				tableItem["enabled"] = true;
				// Plain string equality is ordinal and case-sensitive, so at most the table whose
				// name exactly matches the current one is checked; none is checked when the
				// current name is null.
				tableItem["checked"] = t.Name == currentTableName;
				// Data function names are attached only in author mode, and only when the lookup
				// finds functions for that table.
				if (isInAuthorMode && DataFunctionInputWebView.TryGetDataFunctions(t, out var dataFunctions))
				{
					tableItem["dataFunctions"] = dataFunctions.Select(df => df.Name).ToArray();
				}
				return tableItem;
			}).ToArray();
		}
	}
}
