/*
 * Builds the formatting context menu for a scale axis. The ScaleAxis overload works out which
 * CategoryKey the formatting belongs to, from individual scaling by color or dual scales, or by
 * trellis. It then passes a one-key list to the Scale overload. That overload creates one adapter
 * per key and adds a checkable item per number format category, a short-number submenu and a
 * Properties item. Each choice is written to every adapter's host. Short-formatting items carry
 * their scheme in Tag and reach the adapter list through their owner item's Tag.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Elteno.Dxp.Application.FormatterSettings;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Forms.Visuals
{
	/// <summary>
	/// Provides methods for creating parts of the formatting user interface.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class FormattingFormsAdapter : FormattingAdapter
	{
		public FormattingFormsAdapter(IFormattingHost host, DataType dataType, CategoryKey key)
			: base(host, dataType, key, null) {}


		#region Static methods

		public static void CreateFormattingSubMenu(ToolStripItemCollection items, ScaleAxis scaleAxis, ExpressionPatternMatch match, Action<string, PropertyContext> showProperties)
		{
			// The empty key is kept when scaling is not individual, or when none of the cases
			// below match, so the formatting applies to the whole scale.
			CategoryKey key = CategoryKey.Empty;
			if (scaleAxis.IndividualScaling)
			{
				if (scaleAxis.IsDualScalesOrColor)
				{
					ColorAxis colorAxis = scaleAxis.Context.GetService<ColorAxis>();
					if (colorAxis != null && colorAxis.PlotExpression.IsSingleColumnNamesLevel)
					{
						// When colors are split by column names, the key is the display name of
						// the matched expression.
						key = new CategoryKey(match.CreateExpression().GetDisplayName(null, false));
						if (scaleAxis.IndividualScalingMode == IndividualScalingMode.Color)
						{
							// In Color individual scaling mode, the name key is replaced by a key
							// built from the scale dock indexed by that name.
							ScaleDock dock = scaleAxis.Scale.IndexedDock[key];
							key = new CategoryKey(dock);
						}
					}
				}
				else if (scaleAxis.IndividualScalingMode == IndividualScalingMode.Trellis)
				{
					TrellisVisualization trellis = scaleAxis.Context.GetAncestor<TrellisVisualization>();
					if (trellis != null)
					{
						Trellis guts = trellis.Trellis;
						TrellisMode mode = guts.TrellisMode;
						// In Panels mode, the key is set only when the panel axis splits by column
						// names.
						if (mode == TrellisMode.Panels && guts.PanelAxis.PlotExpression.IsSingleColumnNamesLevel)
						{
							key = new CategoryKey(match.CreateExpression().GetDisplayName(null, false));
						}
						else if (mode == TrellisMode.RowsColumns)
						{
							string columnName = match.CreateExpression().GetDisplayName(null, false);
							List<Axis> axes = new List<Axis>();
							axes.Add(guts.RowAxis);
							axes.Add(guts.ColumnAxis);
							axes.Add(guts.PageAxis);

							List<object> categories = new List<object>();

							// Each of the row, column and page axes that splits by column names
							// adds the column name, and empty axes add nothing. Any other
							// non-empty axis leaves the key Empty. For example, a row axis by
							// column names with empty column and page axes gives a one-element key
							// holding the column name.
							bool validCategoryKey = true;

							foreach (Axis axis in axes)
							{
								PlotExpressionParsed expression = axis.PlotExpression;
								if (expression.IsSingleColumnNamesLevel)
								{
									categories.Add(columnName);
								}
								else if (expression.IsEmpty == false)
								{
									validCategoryKey = false;
									break;
								}
							}

							if (validCategoryKey)
							{
								key = new CategoryKey(categories.ToArray());
							}
						}
					}
				}
			}

			List<CategoryKey> keys = new List<CategoryKey>();
			keys.Add(key);
			CreateFormattingSubMenu(items, scaleAxis.Scale, keys, showProperties);
		}


		public static void CreateFormattingSubMenu(ToolStripItemCollection items, Scale scale, List<CategoryKey> categoryKeys, Action<string, PropertyContext> showProperties)
		{
			DataType dataType = GetDataType(scale);
			if (dataType == null) return;
			// Only numeric, string, time and TimeSpan data get a menu. Any other type, or a null
			// type, returns without adding items.
			if (((dataType.IsNumeric == false) && dataType != DataType.String) && dataType.IsTime == false && dataType != DataType.TimeSpan) return;

			var axis = scale.Context.GetAncestor<ParallelCoordinatePlot>();
			if (axis != null && axis.Columns != null && axis.Columns.ActivePlotColumnReference != null)
			{
				// In a parallel coordinate plot, the given keys are replaced by a single key for
				// the active column's expression.
				categoryKeys = new List<CategoryKey>() { new CategoryKey(axis.Columns.ActivePlotColumnReference.Expression) };
			}

			if (dataType.IsNumeric)
			{

				List<FormattingFormsAdapter> adapters = new List<FormattingFormsAdapter>();
				foreach (CategoryKey runtimeKey in categoryKeys)
				{
					adapters.Add(new FormattingFormsAdapter(scale, dataType, runtimeKey));
				}

				// There is one item per NumberFormatCategory value, and its Tag holds the category
				// so the shared click handler can read it.
				foreach (NumberFormatCategory category in Enum.GetValues(typeof (NumberFormatCategory)))
				{
					ToolStripMenuItem item = new ToolStripMenuItem(NumberSettings.GetLocalizedNumberFormatCategory(category));
					item.Tag = category;
					item.Click += delegate(object sender, EventArgs e)
					              {
					              	NumberFormatCategory selectedCategory = (NumberFormatCategory)((ToolStripMenuItem)sender).Tag;
					              	// The current formatter comes from the first adapter only. The
					              	// new formatter starts from the writeable default for the
					              	// scale, not from a copy of the current one.
					              	NumberFormatter current = adapters[0].NumberFormatter;
					              	NumberFormatter newFormatter = (NumberFormatter)Formatting.GetWriteableDefaultFormatter(scale, adapters[0].DataType);

					              	// A currency choice with no currency culture takes the
					              	// formatter's own culture name and that culture's currency
					              	// decimal digits.
					              	if (selectedCategory == NumberFormatCategory.Currency && !newFormatter.IsCurrencyCultureSet)
					              	{
					              		newFormatter.CurrencyCultureName = newFormatter.CultureInfo.Name;
					              		newFormatter.DecimalDigits = newFormatter.CurrencyCulture.NumberFormat.CurrencyDecimalDigits;
					              	}
					              	newFormatter.Category = selectedCategory;

					              	// Short formatting on/off and a copy of the symbol scheme are
					              	// carried over, so changing the category keeps them.
					              	if (current != null)
					              	{
					              		newFormatter.ShortFormattingEnabled = current.ShortFormattingEnabled;
					              		if (current.ShortFormattingSymbolScheme != null)
					              		{
					              			ShortFormattingSymbolScheme scheme = new ShortFormattingSymbolScheme(current.ShortFormattingSymbolScheme);
					              			newFormatter.ShortFormattingSymbolScheme = scheme;
					              		}
					              	}

					              	// A single transaction sets the same newFormatter on every
					              	// adapter's key.
					              	scale.Transactions.ExecuteTransaction(new Executor(
					              	                                      	delegate
					              	                                      	{
					              	                                      		foreach (FormattingFormsAdapter adapter in adapters)
					              	                                      		{
					              	                                      			adapter.FormattingHost.Formatting.SetFormatter(newFormatter, adapter.DataType, adapter.Key, false);
					              	                                      		}
					              	                                      	}));
					              };

					// A category is checked only when every adapter has a number formatter of
					// exactly that category.
					item.Checked = true;
					foreach (FormattingFormsAdapter adapter in adapters)
					{
						if (adapter.NumberFormatter == null || adapter.NumberFormatter.Category != category)
						{
							item.Checked = false;
							break;
						}
					}
					items.Add(item);
				}

				items.Add("-");

				ToolStripMenuItem shortNumberFormatItem = new ToolStripMenuItem(Resources.ScaleContextMenuFormattingShortNumber);
				items.Add(shortNumberFormatItem);

				// The short-number submenu is filled only when every adapter's formatter is a
				// NumberFormatter in the Currency or Number category; otherwise the item stays
				// disabled.
				bool available = true;
				foreach (FormattingFormsAdapter adapter in adapters)
				{
					NumberFormatter numberFormatter = adapter.Formatter as NumberFormatter;
					if (numberFormatter == null ||
					    (numberFormatter.Category != NumberFormatCategory.Currency && numberFormatter.Category != NumberFormatCategory.Number))
					{
						available = false;
						break;
					}
				}
				if (available)
				{
					CreateShortFormattingSubMenu(shortNumberFormatItem, adapters);
				}
				else
				{
					shortNumberFormatItem.Enabled = false;
				}

				items.Add("-");
			}

			ToolStripMenuItem propertiesItem = new ToolStripMenuItem(Resources.ScaleContextMenuFormattingProperties);
			items.Add(propertiesItem);
			// Properties opens with the scale and the key list, which may have been replaced for a
			// parallel coordinate plot.
			propertiesItem.Click +=
				delegate { showProperties(Resources.FormattingPropertyPageTitle, new PropertyContext(scale, null, categoryKeys)); };
		}


		public List<ShortFormattingSymbolScheme> GetAllAvailableSchemes()
		{
			// Order of the list: the Standard scheme, then the preference schemes, then the
			// current scheme if short formatting is on and it matches none of them by standard id
			// or by value.
			List<ShortFormattingSymbolScheme> schemes = new List<ShortFormattingSymbolScheme>();
			// Add the standard scheme first
			ShortFormattingSymbolScheme standardScheme = ShortFormattingSymbolScheme.Standard;
			schemes.Add(standardScheme);
			// Add schemes from the Library
			schemes.AddRange(FormattingPreferenceHelper.GetPreferenceSchemes());
			// Check if the existing scheme is available already
			NumberFormatter existingFormattingScheme = NumberFormatter;
			if (existingFormattingScheme != null && existingFormattingScheme.ShortFormattingEnabled)
			{
				bool available = false;
				ShortFormattingSymbolScheme existingScheme = existingFormattingScheme.ShortFormattingSymbolScheme;
				// Check if there is a scheme available already equal to the existing
				foreach (ShortFormattingSymbolScheme scheme in schemes)
				{
					if (existingScheme.EqualsByStandardId(scheme) || existingScheme.Equals(scheme))
					{
						available = true;
						break;
					}
				}
				// If the existing scheme is not available, add it
				if (!available)
				{
					schemes.Add(existingScheme);
				}
			}
			return schemes;
		}


		/// <summary>
		/// Creates a submenu with options for short format.
		/// </summary>
		private static void CreateShortFormattingSubMenu(ToolStripMenuItem shortNumberFormatItem, List<FormattingFormsAdapter> adapters)
		{
			// The click handler reaches the adapter list through OwnerItem.Tag, so it must be
			// stored on this parent item.
			shortNumberFormatItem.Tag = adapters;
			// Add the option to turn it off
			ToolStripMenuItem noShortFormattingItem = new ToolStripMenuItem(
				Resources.ScaleContextMenuFormattingShortNumberNone);
			shortNumberFormatItem.DropDownItems.Add(noShortFormattingItem);
			// A null Tag is what tells the click handler to turn short formatting off.
			noShortFormattingItem.Tag = null;
			noShortFormattingItem.Click += OnShortNumberFormatSchemeItemClicked;

			// "None" is checked only when no adapter has short formatting enabled.
			noShortFormattingItem.Checked = true;
			foreach (FormattingFormsAdapter adapter in adapters)
			{
				if (adapter.NumberFormatter.ShortFormattingEnabled)
				{
					noShortFormattingItem.Checked = false;
					break;
				}
			}

			// Then the available schemes
			List<ShortFormattingSymbolScheme> schemes = adapters[0].GetAllAvailableSchemes();
			foreach (ShortFormattingSymbolScheme scheme in schemes)
			{
				ToolStripMenuItem item = new ToolStripMenuItem(scheme.Name);
				shortNumberFormatItem.DropDownItems.Add(item);
				item.Tag = scheme;
				item.Click += OnShortNumberFormatSchemeItemClicked;

				// A scheme is checked only when every adapter has short formatting on with a
				// scheme equal to it by standard id or by value.
				item.Checked = true;
				foreach (FormattingFormsAdapter adapter in adapters)
				{
					ShortFormattingSymbolScheme adapterScheme = adapter.NumberFormatter.ShortFormattingSymbolScheme;
					if (!adapter.NumberFormatter.ShortFormattingEnabled || (!scheme.EqualsByStandardId(adapterScheme) && !scheme.Equals(adapterScheme)))
					{
						item.Checked = false;
						break;
					}
				}
			}
		}


		private static void OnShortNumberFormatSchemeItemClicked(object sender, EventArgs e)
		{
			// Only do this if the scheme has changed
			ToolStripMenuItem item = (ToolStripMenuItem)sender;
			// Clicking the item that is already checked does nothing.
			if (item.Checked) return;

			ShortFormattingSymbolScheme scheme = (ShortFormattingSymbolScheme)item.Tag;

			foreach (FormattingFormsAdapter adapter in (List<FormattingFormsAdapter>)item.OwnerItem.Tag)
			{
				NumberFormatter currentFormatter = adapter.NumberFormatter;
				if (currentFormatter != null)
				{
					// Each adapter with a number formatter gets a clone. Short formatting is
					// enabled only for a non-null scheme, and every other setting is kept.
					NumberFormatter newFormatter = (NumberFormatter)currentFormatter.Clone();
					newFormatter.ShortFormattingEnabled = (scheme != null);
					newFormatter.ShortFormattingSymbolScheme = scheme;
					adapter.FormattingHost.Formatting.SetFormatter(newFormatter, adapter.DataType, adapter.Key, false);
				}
			}
		}
		#endregion
	}
}
