/*
 * Builds the JSON formatting menus and applies formatter changes for the measures of cross table
 * plots, parallel coordinate plots and KPI charts in the web client. Each adapter pairs a
 * formatting host, a data type and a category key: a measure display name for cross tables and
 * KPIs, or a column expression for parallel coordinate plots. The item builders emit a "Reset"
 * item followed by options for the data type, with checked flags combined across all adapters. The
 * apply and update paths write one formatter to every adapter's host inside a single transaction
 * on a document node. ShowFormattingDialog captures the matching keys in a callback that reapplies
 * the control's formatter whenever it changes.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Json;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web.Controls;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	[DoNotUseOutsideAssembly]
	internal sealed class FormattingWebAdapter : FormattingAdapter
	{
		/// <summary>
		/// AddDefaultOption emits this as the default item's value, and ApplyFormattingOption
		/// compares against it ordinally to detect a reset.
		/// </summary>
		private const string ResetOptionValue = "Reset";

		public FormattingWebAdapter(IFormattingHost host, DataType dataType, CategoryKey key, string nameOverride = null)
			: base(host, dataType, key, nameOverride)
		{
		}

		internal static void ApplyFormattingOption(Visualization plot, string formatOption, List<string> names, FormattingWebControl control)
		{
			// GetFormattingAdapters also handles KPI charts, but this entry point throws for them
			// and for any other visualization.
			if (!(plot is CrossTablePlot) && !(plot is ParallelCoordinatePlot))
			{
				throw ExceptionHelper.Argument("Visualization must be a CrossTablePlot/ParallelCoordinatePlot.");
			}
			List<FormattingWebAdapter> formattingAdapters = GetFormattingAdapters(plot, names);
			// The first adapter's data type stands for the whole selection; GetFormattingAdapters
			// may return an empty list, and then the overload returns without changes.
			DataType dataType = formattingAdapters.Count > 0 ? formattingAdapters[0].DataType : null;
			ApplyFormattingOption(plot, formatOption, control, formattingAdapters, dataType);
		}

		internal static void ApplyFormattingOption(DocumentNode node, string formatOption, FormattingWebControl control, List<FormattingWebAdapter> adapters,
			DataType dataType)
		{
			// Without adapters there is no first adapter to take a formatter from, so nothing is
			// written.
			if (adapters.Count == 0)
			{
				return;
			}

			DataFormatterBase newFormatter = null;

			// For "Reset", newFormatter stays null and the transaction below passes null to
			// SetFormatter for every adapter.
			if (!formatOption.Equals(ResetOptionValue, System.StringComparison.Ordinal))
			{
				if (dataType.IsNumeric)
				{
					// The value must be the exact name of a NumberFormatCategory member, as
					// emitted by category.ToString() in the item builders; Enum.Parse throws on
					// any other string.
					NumberFormatCategory category = (NumberFormatCategory)System.Enum.Parse(typeof(NumberFormatCategory), formatOption);
					// A new formatter is created only when the first adapter has no number
					// formatter or a different category; choosing the category it already has
					// yields a clone of its current formatter.
					if (adapters[0].NumberFormatter == null || adapters[0].NumberFormatter.Category != category)
					{
						newFormatter = adapters[0].GetNewNumberFormatter(category);
					}
					else
					{
						newFormatter = (DataFormatterBase)adapters[0].NumberFormatter.Clone();
					}
				}
				else
				{
					// For non-numeric types the option value itself is ignored; the starting
					// formatter is the first adapter's, or the host's writeable default, and the
					// control's resulting Formatter is what gets applied.
					newFormatter = adapters[0].Formatter as DataFormatterBase ?? Formatting.GetWriteableDefaultFormatter(adapters[0].FormattingHost, adapters[0].DataType) as DataFormatterBase;

					FormattingTypes? formattingTypes = adapters[0].DataType.GetFormattingType();
					if (formattingTypes != null)
					{
						control.SetFormatter(newFormatter, formattingTypes.Value, adapters[0].DataType);
						newFormatter = control.Formatter;
					}
				}
			}

			// All adapters get the same formatter instance, with keepSpecificValues false, inside
			// one transaction on the node.
			node.Transactions.ExecuteTransaction(() =>
			{
				foreach (var adapter in adapters)
				{
					adapter.FormattingHost.Formatting.SetFormatter(newFormatter, adapter.DataType, adapter.Key, false);
				}
			});
		}

		/// <summary>
		/// For a ParallelCoordinatePlot typed statically as Visualization this overload is chosen,
		/// and GetFormattingAdapters delegates to the PCP helper anyway.
		/// </summary>
		internal static void UpdateFormatter(Visualization plot, List<string> measureList, IDataFormatter newFormatter)
		{
			List<FormattingWebAdapter> formattingAdapters = GetFormattingAdapters(plot, measureList);
			UpdateFormatter(plot, formattingAdapters, newFormatter, false);
		}

		internal static void UpdateFormatter(ParallelCoordinatePlot pcp, List<string> measureList, IDataFormatter newFormatter)
		{
			List<FormattingWebAdapter> formattingAdapters = GetPcpFormattingAdapters(pcp, measureList);
			UpdateFormatter(pcp, formattingAdapters, newFormatter, false);
		}

		/// <summary>
		/// This is the only path that passes keepSpecificValues true, and it uses the host's
		/// Formatting object as the transaction node; it does nothing if the axis type is
		/// unsupported.
		/// </summary>
		internal static void UpdateFormatter(IFormattingAxis formattingAxis, List<CategoryKey> categoryKeys, IDataFormatter newFormatter)
		{
			if (TryGetFormatterAdapters(formattingAxis, categoryKeys, out List<FormattingWebAdapter> adapters, out DataType dataType))
			{
				UpdateFormatter(formattingAxis.GetFormattingHost().Formatting, adapters, newFormatter, true);
			}
		}

		/// <summary>
		/// Returns null when the list is empty or no adapter has a formatter.
		/// </summary>
		private static FormattingWebAdapter GetFirstAdapterWithFormatter(List<FormattingWebAdapter> adapters)
		{
			foreach (var adapter in adapters)
			{
				if (adapter.Formatter != null)
				{
					return adapter;
				}
			}
			return null;
		}

		/// <summary>
		/// For non-numeric types every adapter with any formatter matches; for numeric types only
		/// adapters whose formatter is a NumberFormatter of the same category match. For example,
		/// adapters A (Currency), B (Percent) and C (none) with a Currency formatter give [A]. A
		/// formatter that is not a NumberFormatter gives an empty list.
		/// </summary>
		private static List<CategoryKey> GetCategoryKeyForAdaptersWithMatchingFormatter(DataType dataType, IDataFormatter formatter,
			List<FormattingWebAdapter> adapters)
		{
			List<CategoryKey> keys = new List<CategoryKey>();
			if (!dataType.IsNumeric)
			{
				foreach (var adapter in adapters)
				{
					if (adapter.Formatter != null)
					{
						keys.Add(adapter.Key);
					}
				}
			}
			else
			{
				NumberFormatter numberFormatter = formatter as NumberFormatter;
				if (numberFormatter != null)
				{
					NumberFormatCategory formattingCategory = numberFormatter.Category;
					foreach (var adapter in adapters)
					{
						NumberFormatter adapterFormatter = adapter.Formatter as NumberFormatter;
						if (adapterFormatter != null
							&& adapterFormatter.Category == formattingCategory)
						{
							keys.Add(adapter.Key);
						}
					}
				}
			}
			return keys;
		}

		/// <summary>
		/// The no-formatting dialog is shown when the axis type is unsupported, the type has no
		/// formatting type, or no adapter has a formatter yet.
		/// </summary>
		internal static void ShowFormattingDialog(FormattingWebControl control, IFormattingAxis formattingAxis,
			IEnumerable<CategoryKey> categoryKeys)
		{
			List<CategoryKey> keys;
			if (TryGetFormatterAdapters(formattingAxis, categoryKeys, out List<FormattingWebAdapter> adapters, out DataType dataType))
			{
				FormattingTypes? formattingTypes = dataType.GetFormattingType();
				if (formattingTypes != null)
				{
					FormattingWebAdapter formattingWebAdapter = GetFirstAdapterWithFormatter(adapters);
					if (formattingWebAdapter != null)
					{
						IDataFormatter formatter = formattingWebAdapter.Formatter;
						// The key set is computed once, when the dialog opens, and captured by the
						// callback, so later edits only reach these keys.
						keys = GetCategoryKeyForAdaptersWithMatchingFormatter(dataType, formatter, adapters);
						// Each change rebuilds the adapters from the axis through the axis
						// overload and applies the control's current formatter with
						// keepSpecificValues true.
						System.EventHandler formatterChangedCallback = (that, args2) =>
						{
							UpdateFormatter(formattingAxis, keys, (IDataFormatter)control.Formatter);
						};
						control.InitializeFormattingDialog(formattingAxis.GetFormattingHost().Formatting,
							formatterChangedCallback, (DataFormatterBase)formatter, formattingTypes.Value, dataType);
						return;
					}
				}
			}
			control.InitializeNoFormattingDialog(formattingAxis.GetFormattingHost().Formatting);
		}

		/// <summary>
		/// The menu text and the settings flag come from the first adapter that has a formatter;
		/// with none, the text is the reset label and settings are not shown.
		/// </summary>
		public static void CreateSettings(DataType dataType, List<FormattingWebAdapter> adapters, out JsonBundle formattingOptions,
			out bool canShowFormattingSettings)
		{
			FormattingWebAdapter formattingWebAdapter = GetFirstAdapterWithFormatter(adapters);
			formattingOptions = new JsonBundle();
			if (formattingWebAdapter == null)
			{
				canShowFormattingSettings = false;
				formattingOptions["text"] = WebControlResources.FormattingWebAdapter_ResetOption;
			}
			else
			{
				canShowFormattingSettings = formattingWebAdapter.CanShowFormattingSettings(false);
				formattingOptions["text"] = formattingWebAdapter.GetFormattingText();
			}
			var items = CreateFormattingItems(dataType, adapters);
			formattingOptions["items"] = items.ToArray();
		}

		internal static void UpdateFormatter(DocumentNode node, List<FormattingWebAdapter> adapters, IDataFormatter newFormatter,
			bool keepSpecificValues)
		{
			node.Transactions.ExecuteTransaction(() =>
			{
				foreach (var adapter in adapters)
				{
					adapter.FormattingHost.Formatting.SetFormatter(newFormatter, adapter.DataType, adapter.Key, keepSpecificValues);
				}
			});
		}

		internal static FormattingWebAdapter GetFormatterAdapter(Visualization plot, List<string> measureList)
		{
			List<FormattingWebAdapter> adapters = GetFormattingAdapters(plot, measureList);
			if (adapters.Count > 0)
			{
				return adapters[0];
			}
			return null;
		}

		/// <summary>
		/// adapters is never null, even on false. All adapters share the axis data type and get one
		/// key each, in input order, with no de-duplication.
		/// </summary>
		internal static bool TryGetFormatterAdapters(IFormattingAxis axis, IEnumerable<CategoryKey> categoryKeys, out List<FormattingWebAdapter> adapters, out DataType dataType)
		{
			adapters = new List<FormattingWebAdapter>();
			if (!axis.TryGetFormattingDataType(out dataType))
			{
				return false;
			}
			// Only numeric, String, time, TimeSpan and Boolean types are accepted.
			if (!dataType.IsNumeric && dataType != DataType.String && !dataType.IsTime && dataType != DataType.TimeSpan && dataType != DataType.Boolean)
			{
				// Other formatting is not supported
				return false;
			}

			IFormattingHost formattingHost = axis.GetFormattingHost();
			foreach (CategoryKey key in categoryKeys)
			{
				adapters.Add(new FormattingWebAdapter(formattingHost, dataType, key));
			}
			return true;
		}


		/// <summary>
		/// Every item is checked only if all adapters agree; because All is true on an empty list,
		/// an empty adapter list checks every item. String types get only the default item.
		/// </summary>
		static List<JsonBundle> CreateFormattingItems(DataType dataType, List<FormattingWebAdapter> adapters)
		{
			List<JsonBundle> items = new List<JsonBundle>();
			bool allDefault = adapters.All(adapter => (adapter.Formatter == null));

			AddDefaultOption(items, allDefault, null);

			if (dataType.IsNumeric)
			{
				foreach (NumberFormatCategory category in System.Enum.GetValues(typeof(NumberFormatCategory)))
				{
					bool check = adapters.All(adapter => (adapter.NumberFormatter != null && adapter.NumberFormatter.Category == category));
					AddFormatingOption(items, NumberSettings.GetLocalizedNumberFormatCategory(category),
						category.ToString(), check, null);
				}
			}
			else if (dataType.IsTime)
			{
				// Date, DateTime and Time all share the option value "Date"; only the label
				// differs.
				string label = Resources.FormattingWebAdapter_Date;
				if (dataType == DataType.DateTime)
				{
					label = Resources.FormattingWebAdapter_DateTime;
				}
				else if (dataType == DataType.Time)
				{
					label = Resources.FormattingWebAdapter_Time;
				}
				bool check = adapters.All(adapter => (adapter.Formatter is DateTimeFormatter));
				AddFormatingOption(items, label, "Date", check, null);
			}
			else if (dataType == DataType.Boolean)
			{
				string label = Resources.FormattingWebAdapter_Boolean;
				bool check = adapters.All(adapter => (adapter.Formatter is BooleanFormatter));
				AddFormatingOption(items, label, "boolean", check, null);
			}
			else if (dataType == DataType.TimeSpan)
			{
				string label = Resources.FormattingWebAdapter_TimeSpan;
				bool check = adapters.All(adapter => (adapter.Formatter is TimeSpanFormatter));
				AddFormatingOption(items, label, "timespan", check, null);
			}

			return items;
		}

		public static JsonBundle CreateEmptyFormattingOptions()
		{
			return new JsonBundle
			{
				["items"] = System.Array.Empty<JsonBundle>()
			};
		}

		internal static List<JsonBundle> GetFormattingItems(Visualization plot, List<string> displayNames)
		{
			return GetFormattingItems(GetFormattingAdapters(plot, displayNames), displayNames);
		}

		/// <summary>
		/// The first adapter creates the items; each later adapter ANDs its own state into the
		/// checked flags, walking the items in the same order. For example, two numeric adapters
		/// with Currency and Currency leave Currency checked, while Currency and Percent leave no
		/// category checked. Default stays checked only if neither adapter has a formatter.
		/// </summary>
		internal static List<JsonBundle> GetFormattingItems(List<FormattingWebAdapter> adapters, List<string> displayNames)
		{
			List<JsonBundle> items = new List<JsonBundle>();
			DataType lastDataType = null;
			foreach (FormattingWebAdapter adapter in adapters)
			{
				bool firstAdapter = (lastDataType == null);
				// The index restarts for every adapter because the merge walks the item list from
				// its start each time.
				int itemIndex = 0;
				string[] tags = displayNames.ToArray();
				if (firstAdapter)
				{
					// Every item created here carries the whole displayNames array as its tag.
					AddDefaultOption(items, adapter.Formatter == null, tags);
					lastDataType = adapter.DataType;
				}
				else
				{
					items[itemIndex]["checked"] = (bool)items[itemIndex]["checked"] && (adapter.Formatter == null);
					itemIndex++;
				}

				// The branch follows the first adapter's type even for later adapters; any later
				// adapter of a different type then empties the list below.
				if (lastDataType.IsNumeric)
				{
					foreach (NumberFormatCategory category in System.Enum.GetValues(typeof(NumberFormatCategory)))
					{
						if (firstAdapter)
						{
							AddFormatingOption(items, NumberSettings.GetLocalizedNumberFormatCategory(category),
								category.ToString(), adapter.NumberFormatter != null && adapter.NumberFormatter.Category == category, tags);
						}
						else
						{
							items[itemIndex]["checked"] = (bool)items[itemIndex]["checked"]
								&& adapter.NumberFormatter != null && adapter.NumberFormatter.Category == category;
							itemIndex++;
						}
					}
				}
				else if (lastDataType.IsTime)
				{
					string label = Resources.FormattingWebAdapter_Date;
					if (lastDataType == DataType.DateTime)
					{
						label = Resources.FormattingWebAdapter_DateTime;
					}
					else if (lastDataType == DataType.Time)
					{
						label = Resources.FormattingWebAdapter_Time;
					}
					if (firstAdapter)
					{
						bool check = adapter.Formatter is DateTimeFormatter;
						AddFormatingOption(items, label, "Date", check, tags);
					}
					else
					{
						var dateTimeFormatter = adapter.Formatter as DateTimeFormatter;
						items[itemIndex]["checked"] = (bool)items[itemIndex]["checked"] && (dateTimeFormatter != null);
					}
				}
				else if (lastDataType == DataType.Boolean)
				{
					if (firstAdapter)
					{
						bool check = adapter.Formatter is BooleanFormatter;
						AddFormatingOption(items, Resources.FormattingWebAdapter_Boolean, "boolean", check, tags);
					}
					else
					{
						var booleanFormatter = adapter.Formatter as BooleanFormatter;
						items[itemIndex]["checked"] = (bool)items[itemIndex]["checked"] && (booleanFormatter != null);
					}
				}
				else if (lastDataType == DataType.TimeSpan)
				{
					if (firstAdapter)
					{
						bool check = adapter.Formatter is TimeSpanFormatter;
						AddFormatingOption(items, Resources.FormattingWebAdapter_TimeSpan, "timespan", check, tags);
					}
					else
					{
						var timeSpanFormatter = adapter.Formatter as TimeSpanFormatter;
						items[itemIndex]["checked"] = (bool)items[itemIndex]["checked"] && (timeSpanFormatter != null);
					}
				}

				// This runs after merging, so once any adapter's type differs from the first's,
				// the result is an empty list.
				if (lastDataType != adapter.DataType)
				{
					items.Clear();
					break;
				}
			}
			return items;
		}

		/// <summary>
		/// Returns an empty array when the plot configuration is invalid or a cross table has no
		/// measure expression. Otherwise each measure yields Columns [Name, plus FormatterName if
		/// not blank] and Data [Name, data type text, formatting text].
		/// </summary>
		internal static JsonBundle[] GetFormattingMeasures(Visualization plot)
		{
			List<JsonBundle> bundles = new List<JsonBundle>();
			CrossTablePlot crossPlot = plot as CrossTablePlot;
			if (!plot.IsConfigurationValid() || (crossPlot != null && crossPlot.MeasureAxis.PlotExpression.IsEmpty))
			{
				return bundles.ToArray();
			}
			foreach (FormattingWebAdapter adapter in GetFormattingAdapters(plot, null))
			{
				JsonBundle bundle = new JsonBundle();
				List<string> columns = new List<string>() { adapter.Name };
				if (!string.IsNullOrWhiteSpace(adapter.FormatterName))
				{
					columns.Add(adapter.FormatterName);
				}
				bundle["Columns"] = columns.ToArray();
				bundle["Data"] = new string[] { adapter.Name, ((object)adapter.DataType).ToString(), adapter.GetFormattingText() };
				bundles.Add(bundle);
			}
			return bundles.ToArray();
		}

		/// <summary>
		/// Returns the reset label when the data type has no formatting type or the adapter has no
		/// formatter. The Text case returns before that last check, so it gives the text category
		/// label even without a formatter.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal string GetFormattingText()
		{
			FormattingTypes? formatterType = DataType.GetFormattingType();
			if (!formatterType.HasValue)
			{
				return WebControlResources.FormattingWebAdapter_ResetOption;
			}
			string labelKey;
			switch (formatterType.Value)
			{
				case FormattingTypes.Boolean:
					labelKey = Resources.FormattingWebAdapter_Boolean;
					break;
				case FormattingTypes.Date:
					labelKey = Resources.FormattingWebAdapter_Date;
					break;
				case FormattingTypes.DateTime:
					labelKey = Resources.FormattingWebAdapter_DateTime;
					break;
				case FormattingTypes.Time:
					labelKey = Resources.FormattingWebAdapter_Time;
					break;
				case FormattingTypes.TimeSpan:
					labelKey = Resources.FormattingWebAdapter_TimeSpan;
					break;
				case FormattingTypes.Text:
					return Elteno.Dxp.Application.Properties.Resources.FormatterSettings_TextCategory;
				case FormattingTypes.Number:
					NumberFormatter numberFormatter = NumberFormatter;
					// A number type whose adapter has no number formatter falls back to the reset
					// label.
					labelKey = numberFormatter == null ? WebControlResources.FormattingWebAdapter_ResetOption : NumberSettings.GetLocalizedNumberFormatCategory(numberFormatter.Category);
					break;
				default:
					return WebControlResources.FormattingWebAdapter_ResetOption;
			}
			return Formatter == null ? WebControlResources.FormattingWebAdapter_ResetOption : labelKey;
		}

		/// <summary>
		/// Returns null when no column is active. The adapter keys on the column expression and
		/// formats through the plot's RightScale.
		/// </summary>
		public static FormattingWebAdapter GetPcpFormattingAdapter(ParallelCoordinatePlot pcp)
		{
			var column = pcp.Columns.ActivePlotColumnReference;
			if (column == null)
			{
				return null;
			}

			string expression = column.Expression;
			var key = new CategoryKey(expression);
			DataType dataType = column.DataType;

			return new FormattingWebAdapter(pcp.RightScale, dataType, key, column.Name);
		}

		/// <summary>
		/// Adapters are unique per expression, and measureNames filters on column name, with null
		/// meaning all. A key is only recorded once a column passes the filter, so a later column
		/// with the same expression but a matching name can still be added.
		/// </summary>
		public static List<FormattingWebAdapter> GetPcpFormattingAdapters(ParallelCoordinatePlot pcp, ICollection<string> measureNames)
		{
			var list = new List<FormattingWebAdapter>();
			var columns = pcp.Columns;
			var keys = new HashSet<CategoryKey>();
			for (int i = 0; i < columns.Count; i++)
			{
				string expression = columns[i].Expression;
				var key = new CategoryKey(expression);
				if (!keys.Contains(key))
				{
					var col = columns[i];
					if (measureNames == null || measureNames.Contains(col.Name))
					{
						keys.Add(key);
						var formattingAdapter = new FormattingWebAdapter(pcp.RightScale, col.DataType, key, col.Name);
						list.Add(formattingAdapter);
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Other visualization types, and KPI charts without an active KPI, give an empty list.
		/// </summary>
		internal static List<FormattingWebAdapter> GetFormattingAdapters(Visualization visualization, ICollection<string> measureNames)
		{
			List<FormattingWebAdapter> list = new List<FormattingWebAdapter>();
			CrossTablePlot crossTablePlot = visualization as CrossTablePlot;
			ParallelCoordinatePlot pcp = visualization as ParallelCoordinatePlot;
			KpiChart kpiPlot = visualization as KpiChart;
			if (crossTablePlot != null)
			{
				IList<IDataColumn> measureColumns = crossTablePlot.GetMeasureColumns();
				var keys = new HashSet<CategoryKey>();
				using (new DataViewEvaluationOnApplicationThreadSuppression())
				{
					// Cross table adapters are collected inside this suppression scope, which is
					// disposed right after the call.
					GetFormattingAdapter(crossTablePlot.MeasureAxis, crossTablePlot, measureNames, keys, measureColumns, ref list);
				}
			}
			else if (pcp != null)
			{
				return GetPcpFormattingAdapters(pcp, measureNames);
			}
			else if (kpiPlot != null)
			{
				KpiVisualization kpi = kpiPlot.ActiveKpi;
				if (kpi == null)
				{
					return list;
				}
				if (!kpi.YAxis.PlotExpression.IsEmpty)
				{
					IList<IDataColumn> measureColumns = kpi.GetYAxisColumns();
					var keys = new HashSet<CategoryKey>();
					// The Y axis and the comparative axis each use their own key set, so a measure
					// present on both axes yields two adapters with equal keys and different
					// hosts.
					GetFormattingAdapter(kpi.YAxis, kpi.YAxis, measureNames, keys, measureColumns, ref list);
				}
				if (!kpi.ComparativeAxis.PlotExpression.IsEmpty)
				{
					IList<IDataColumn> measureColumns = kpi.GetComparativeAxisColumns();
					var keys = new HashSet<CategoryKey>();
					GetFormattingAdapter(kpi.ComparativeAxis, kpi.ComparativeAxis, measureNames, keys, measureColumns, ref list);
				}
			}
			return list;
		}

		private static void GetFormattingAdapter(Axis axis, IFormattingHost formattingHost, ICollection<string> measureNames, HashSet<CategoryKey> keys,
			IList<IDataColumn> measureColumns, ref List<FormattingWebAdapter> formattingWebAdapters)
		{
			// Expressions and columns are matched by index, so nothing is added when the counts
			// differ.
			if (axis.PlotExpression.AxisExpressions.Count == measureColumns.Count)
			{
				for (int i = 0; i < axis.PlotExpression.AxisExpressions.Count; i++)
				{
					string measureName = axis.PlotExpression.AxisExpressions[i].GetDisplayName(null);
					if (measureNames == null || measureNames.Contains(measureName))
					{
						// The display name serves as the key, and a repeated display name is added
						// only once.
						CategoryKey key = new CategoryKey(measureName);
						if (!keys.Contains(key))
						{
							keys.Add(key);
							IDataColumn measureColumn = measureColumns[i];
							formattingWebAdapters.Add(new FormattingWebAdapter(formattingHost, measureColumn.Properties.DataType, key));
						}
					}
				}
			}
		}

		/// <summary>
		/// The item is always enabled; a tag is written only when one is given.
		/// </summary>
		private static void AddFormatingOption(List<JsonBundle> items, string text, string value, bool check, object tag)
		{
			JsonBundle item = new JsonBundle();
			item["text"] = text;
			item["value"] = value;
			item["enabled"] = true;
			if (tag != null)
			{
				item["tag"] = tag;
			}
			item["checked"] = check;
			items.Add(item);
		}

		private static void AddDefaultOption(List<JsonBundle> items, bool allDefault, object tag)
		{
			JsonBundle item = new JsonBundle();
			item["text"] = WebControlResources.FormattingWebAdapter_ResetOption;
			item["value"] = ResetOptionValue;
			item["checked"] = allDefault;
			item["enabled"] = true;
			if (tag != null)
			{
				item["tag"] = tag;
			}
			items.Add(item);
		}
	}
}
