/*
 * Drives a cross table web view and its plot model. It answers help and property dialog requests
 * by mapping targets to page titles and registering the dialog pages. It also builds the
 * right-click menu: toggles for grand totals, a column subtotals submenu, resize, default
 * coloring, and a formatting submenu for header or value cells. The formatting submenu gathers
 * FormattingFormsAdapter objects for the measure columns behind the clicked cell, and its click
 * handlers write one new formatter to every adapter. Before each write, ResetFormattingIfNeeded
 * may clear all indexed formatting. The adapter list is shared with the short-number handler
 * through the parent item's Tag, which the handler reads back via OwnerItem.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Forms.Visuals.Actions;
using Elteno.Dxp.Forms.Visuals.Coloring;
using Elteno.Dxp.Forms.Visuals.Plots;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Forms.WebView
{
    /// <summary>
    /// Controller that pairs the cross table web view with its CrossTablePlot model; the Model and
    /// View used throughout come from the base class.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class CrossTableWebViewController : TabularPlotWebViewController<global::Elteno.Dxp.Application.WebView.Plots.CrossTableWebView, CrossTablePlot>
    {
        /// <summary>
        /// Hands the view to the base class and keeps no state of its own.
        /// </summary>
        public CrossTableWebViewController(global::Elteno.Dxp.Application.WebView.Plots.CrossTableWebView view)
            : base(view)
        {
        }

        protected override string GetHelpTopicId()
        {
            return "102000";
        }

        #region Property dialog

        /// <summary>
        /// Chooses the page title the property dialog should open on. Any of the column data,
        /// measure or row data axes opens the cross table data page, a ColorByOtherExpression opens
        /// the colors page, and any other target uses the base choice. The axis checks use
        /// reference identity, so only those exact axis objects match.
        /// </summary>
        protected override string GetPropertyPage(PropertyContext context)
        {
            var target = context.Target;
            if (ReferenceEquals(target, Model.ColumnDataAxis) || ReferenceEquals(target, Model.MeasureAxis) || ReferenceEquals(target, Model.RowDataAxis))
            {
                return Properties.Resources.CrossTableDataPropertyPageTitle;
            }

            if (target is ColorByOtherExpression)
            {
                return Properties.Resources.ColorsPropertyDialogTitle;
            }

            return base.GetPropertyPage(context);
        }

        /// <summary>
        /// Registers the dialog pages in the order they appear. Each page is built by its factory
        /// delegate only when invoked, and the delegate ignores its argument and reads Model at
        /// that time. The string given to each page is its help topic id.
        /// </summary>
        protected override void InitPropertyDialog(PropertyDialog propertyDialog)
        {
            propertyDialog.AddPage(Properties.Resources.GeneralPropertyDialogTitle, (object context) => new GeneralPropertyPage(Model, "102002"));
            propertyDialog.AddPage(Properties.Resources.DataPropertyDialogTitle, (object context) => new DataPropertyPage(Model, "102024"));
            propertyDialog.AddPage(Elteno.Dxp.Application.Properties.Resources.AppearancePropertyDialogTitle, (t) => new CrossTableAppearancePropertyPageRenamed(Model, "102003"));
            propertyDialog.AddPage(Properties.Resources.FormattingPropertyPageTitle, (t) => new FormattingPropertyPage(new CrossTablePlotFormattingContext(Model), "102027"));
            // The font page edits nine font settings, each naming its owning object (the plot, its
            // legend, one of its three axes, or its data) and the property name on that object.
            propertyDialog.AddPage(Properties.Resources.FontsDialogTitle, (t) => new FontPropertyPage(new[]{new FontSettings(Properties.Resources.CrossTableTextsFontSettingsName, Model, CrossTablePlot.PropertyNames.TableFont),
                                                                                                            new FontSettings(Properties.Resources.CrossTableHeadersFontSettingsName, Model, CrossTablePlot.PropertyNames.TableHeaderFont),
                                                                                                            new FontSettings(Properties.Resources.CrossTableTotalsFontSettingsName, Model, CrossTablePlot.PropertyNames.TableTotalsFont),
                                                                                                            new FontSettings(Properties.Resources.LegendLabelsFontSettingsName, Model.Legend, Legend.PropertyNames.Font),
                                                                                                            new FontSettings(Properties.Resources.ColumnAxisTitlePrintFontSettingsName, Model.ColumnAxis, Axis.PropertyNames.TitleFont),
                                                                                                            new FontSettings(Properties.Resources.RowAxisTitlePrintFontSettingsName, Model.RowAxis, Axis.PropertyNames.TitleFont),
                                                                                                            new FontSettings(Properties.Resources.MeasureAxisTitlePrintFontSettingsName, Model.MeasureAxis, Axis.PropertyNames.TitleFont),
                                                                                                            new FontSettings(Properties.Resources.DescriptionFontSettingsName, Model, Visualization.PropertyNames.DescriptionFont),
                                                                                                            new FontSettings(Properties.Resources.LimitingMarkingsEmptyMessageFontSettingsName, Model.Data, VisualizationData.PropertyNames.LimitingMarkingsEmptyMessageFont)},
                                                                                                            "102026",
                                                                                                            Model));
            propertyDialog.AddPage(Properties.Resources.CrossTableDataPropertyPageTitle, (object context) => new CrossTableDataPropertyPage(Model, "102008"));
            propertyDialog.AddPage(Properties.Resources.CrossTableTotalsPropertyPageTitle, (object context) => new CrossTableTotalsPropertyPage(Model, "102028"));
            propertyDialog.AddPage(Properties.Resources.ColorsPropertyDialogTitle, c => ColoringPropertyPage.CreateScrollablePage(Model.Colorings, "102012"));
            propertyDialog.AddPage(Properties.Resources.ActionsPropertyDialogTitle, (t) => new ActionsPropertyPage(Model, "102035"));
            propertyDialog.AddPage(Properties.Resources.SortOrderPropertyDialogTitle, (t) => new CrossTableSortOrderPropertyPage(Model, "102011"));
            propertyDialog.AddPage(Properties.Resources.LegendPropertyPageTitle, (t) => new LegendPropertyPage(Model.Legend, "102017"));
            propertyDialog.AddPage(Properties.Resources.SelectionsPropertyDialogTitle, (t) => new SelectionsPropertyPage(Model, "102032"));
            propertyDialog.AddPage(Properties.Resources.RulesPropertyDialogTitle, (t) =>
            {
                // Filter rules are fetched each time the rules page is created, not when the
                // dialog is set up.
                Model.TryGetFilterRules(out FilterRuleCollection rules);
                return new RulesPropertyPage(rules, "102031");
            });
            // Styling page, wrapped in FeatureToggles
            if (FeatureToggles.ShowStylingPropertyPages)
            {
                // Without the feature toggle the dialog has no styling page at all.
                propertyDialog.AddPage(Properties.Resources.StylingPropertyDialogTitle, (t) => new StylingPropertyPage(Model.Visual, "9999999"));
            }
        }

        #endregion

        #region Context menu

        /// <summary>
        /// Show context menu for right-button mouse click on plot.
        /// </summary>
        protected override void HandleRightClick(object sender, TabularWebView<CrossTablePlot>.TableMouseClickEventArgs e)
        {
            // The menu is placed at the current screen cursor position and is given the clicked
            // cell from the event.
            ShowContextMenu(Control.MousePosition, e.Cell);
        }

        protected override void ShowContextMenu(JsonBundle message)
        {
        }

        /// <summary>
        /// Adds an axis selectors item after the base items. Its check mark shows
        /// Model.ShowAxisSelectors as it is when the menu is built.
        /// </summary>
        protected override void InitVisualizationFeaturesMenuCore(PopulateMenuEventArgs e)
        {
            base.InitVisualizationFeaturesMenuCore(e);
            var columnSelectorsItem = new ToolStripMenuItem(Properties.Resources.PlotOptionsMenuColumnSelectors);
            columnSelectorsItem.Click += ColumnSelectorsMenuItemClick;
            columnSelectorsItem.Checked = Model.ShowAxisSelectors;
            e.AddMenuItem(columnSelectorsItem);
        }

        private void ColumnSelectorsMenuItemClick(object sender, EventArgs e)
        {
            // Only the model is flipped here; the next time the menu is built, the check mark
            // reads the new value.
            Model.ShowAxisSelectors = !Model.ShowAxisSelectors;
        }

        /// <summary>
        /// Builds the plot-specific context menu items. Grand totals, column subtotals and default
        /// coloring appear only when CanEditVisualizations is true, while resize is always added.
        /// The formatting submenu is added only when advanced properties are available and the
        /// clicked cell is a header or a value cell. For example, a user without edit rights who
        /// right-clicks a value cell gets resize and possibly formatting.
        /// </summary>
        protected override ToolStripItem[] CreatePlotSpecificMenuItems()
        {
            var menu = new List<ToolStripItem>();
            if (CanEditVisualizations)
            {
                var columnGrandTotalItem = new ToolStripMenuItem(Properties.Resources.CrossTableContextMenuColumnGrandTotal);
                columnGrandTotalItem.Click += (a, b) => OnColumnGrandTotalChanged();
                columnGrandTotalItem.Checked = Model.ShowColumnGrandTotal;
                // CheckOnClick flips the local check mark while the click handler flips the model
                // flag, so the two stay in step during the open menu.
                columnGrandTotalItem.CheckOnClick = true;
                menu.Add(columnGrandTotalItem);
                var rowGrandTotalItem = new ToolStripMenuItem(Properties.Resources.CrossTableContextMenuRowGrandTotal);
                rowGrandTotalItem.Click += (a, b) => OnRowGrandTotalChanged();
                rowGrandTotalItem.Checked = Model.ShowRowGrandTotal;
                rowGrandTotalItem.CheckOnClick = true;
                menu.Add(rowGrandTotalItem);
                // The subtotals submenu reflects the subtotal states at the moment the menu is
                // built.
                var scJuggle = CreateColumnSubtotalsMenuItem();
                menu.Add(scJuggle);
                menu.Add(new ToolStripSeparator());
            }

            var resizeItem = new ToolStripMenuItem(Properties.Resources.CrossTableContextMenuResize);
            // Resizing acts on the view, not the model, so it runs outside any model transaction.
            resizeItem.Click += (a, b) => View.ResizeToFit();
            menu.Add(resizeItem);

            if (CanEditVisualizations)
            {
                var defaultColoringItem = new ToolStripMenuItem(Properties.Resources.CrossTableContextMenuDefaultColorItem);
                // Clearing the colorings and restoring the default run in one transaction, so they
                // form a single model change.
                defaultColoringItem.Click += (a, b) => Model.Transactions.ExecuteTransaction(delegate
                                                                                              {
                                                                                                  Model.Colorings.Clear();
                                                                                                  Model.SetDefaultColoring();
                                                                                              });
                menu.Add(defaultColoringItem);
            }

            // context menu formatting and properties items
            if (IsAdvancedVisualizationPropertiesAvailable())
            {
                // Without a clicked cell reported by the view, no formatting items are added.
                if (View.TryGetClickedCell(out var cell))
                {
                    var cellType = CrossTableCell.Type.None;
                    // The cell type comes from the latest render result. The check below reads
                    // cellType right after this call, so if the callback has not set it, it stays
                    // None and no formatting submenu is added.
                    View.ExecuteOnLatestRenderResult(plot => { cellType = GetCrossTableCellType(plot, cell.RowIndex, cell.ColumnIndex); });
                    if (CrossTableCell.IsHeaderType(cellType) || cellType == CrossTableCell.Type.ValueCell)
                    {
                        // The clicked cell's text becomes the category key when a header is
                        // clicked.
                        var formattingItem = CreateFormattingSubMenu(cellType, cell.Text);
                        if (formattingItem != null)
                        {
                            menu.Add(new ToolStripSeparator());
                            menu.Add(formattingItem);
                        }
                    }
                }
            }
            return menu.ToArray();
        }

        /// <summary>
        /// Classifies a grid position with plot.CellMap. Header positions report their own header
        /// type. Other positions become ValueCell only when the map flags them as data cells;
        /// otherwise they stay None.
        /// </summary>
        private static CrossTableCell.Type GetCrossTableCellType(CrossTablePlot plot, int rowIndex, int columnIndex)
        {
            var cellType = CrossTableCell.Type.None;
            if (plot.CellMap.IsHeader(rowIndex, columnIndex))
            {
                plot.CellMap.GetHeaderCellInfo(rowIndex, columnIndex, out cellType);
            }
            else
            {
                plot.CellMap.GetValueCellInfo(rowIndex, columnIndex, out _, out var isDataCell);
                if (isDataCell)
                {
                    cellType = CrossTableCell.Type.ValueCell;
                }
            }

            return cellType;
        }


        /// <summary>
        /// Builds the column subtotals submenu. Show all and Hide all are each disabled when the
        /// subtotals are already in that state. They are followed by one checkable item per
        /// subtotal level. The loop stops at Count - 1, so the last level gets no item: with Count
        /// 3, items are built for levels 0 and 1. The separator is added only when Count &gt; 1,
        /// which is exactly when at least one level item follows.
        /// </summary>
        private ToolStripMenuItem CreateColumnSubtotalsMenuItem()
        {
            var item = new ToolStripMenuItem(Properties.Resources.CrossTableContextMenuColumnSubtotals);
            var scJuggle = Model.ColumnSubtotals;
            var showAllItem = new ToolStripMenuItem(Properties.Resources.CrossTableContextMenuShowAllSubtotals);
            showAllItem.Click += (a, b) => OnSubtotalsChanged(true);
            showAllItem.Enabled = !scJuggle.IsAllVisible();
            item.DropDownItems.Add(showAllItem);
            var hideAllItem = new ToolStripMenuItem(Properties.Resources.CrossTableContextMenuHideAllSubtotals);
            hideAllItem.Click += (a, b) => OnSubtotalsChanged(false);
            hideAllItem.Enabled = !scJuggle.IsAllHidden();
            item.DropDownItems.Add(hideAllItem);
            if (scJuggle.Count > 1)
            {
                item.DropDownItems.Add(new ToolStripSeparator());
            }

            for (int i = 0; i < scJuggle.Count - 1; i++)
            {
                CrossTableSubtotal subtotal = scJuggle.GetSubtotalForLevel(i);
                ToolStripMenuItem subtotalItem = new ToolStripMenuItem(subtotal.LevelName);
                subtotalItem.Checked = subtotal.Visible;
                // Each lambda captures its own subtotal local, so each item toggles only its level
                // by flipping Visible on that subtotal object.
                subtotalItem.Click += (sender, args) => { subtotal.Visible = !subtotal.Visible; };
                subtotalItem.CheckOnClick = true;
                item.DropDownItems.Add(subtotalItem);
            }

            return item;
        }

        /// <summary>
        /// Builds the formatting submenu for the clicked cell. It first collects adapters that pair
        /// a measure column's data type with a category key. When the first adapter is numeric, it
        /// adds one item per number format category and a short-number submenu, then a properties
        /// item. With no measure expressions, the submenu is returned disabled and empty.
        /// </summary>
        private ToolStripMenuItem CreateFormattingSubMenu(CrossTableCell.Type cellType, string value)
        {
            ToolStripMenuItem formattingSubMenu = new ToolStripMenuItem(Properties.Resources.ScaleContextMenuFormatting);
            var measureValueCount = Model.MeasureAxis.PlotExpression.AxisExpressions.Count;
            List<FormattingFormsAdapter> adapterList = new List<FormattingFormsAdapter>();
            if (measureValueCount < 1)
            {
                formattingSubMenu.Enabled = false;
                return formattingSubMenu;
            }
            var measureValueColumns = Model.GetMeasureColumns();
            CategoryKey categoryKey;
            // For a cell of type None, adapterList stays empty, so only the properties item can be
            // added.
            if (cellType != CrossTableCell.Type.None)
            {
                // With a single measure, a header click keys by the clicked text and a value click
                // keys by the measure expression's display name.
                if (measureValueCount == 1)
                {
                    var dataColumn = measureValueColumns[0];
                    if (CrossTableCell.IsHeaderType(cellType))
                    {
                        categoryKey = new CategoryKey(value);
                    }
                    else
                    {
                        categoryKey = new CategoryKey(Model.MeasureAxis.PlotExpression.AxisExpressions[0].GetDisplayName(null));
                    }

                    adapterList.Add(new FormattingFormsAdapter(Model, dataColumn.Properties.DataType, categoryKey));
                }
                else if (CrossTableCell.IsHeaderType(cellType)) //measureValue header
                {
                    // With several measures and a header click, the text is compared ordinally
                    // with each measure display name, and only the first match gets an adapter. If
                    // no name matches, the list stays empty and no number items appear.
                    categoryKey = new CategoryKey(value);
                    for (int i = 0; i < Model.MeasureAxis.PlotExpression.AxisExpressions.Count; i++)
                    {
                        if (value.EqualsOrdinal(Model.MeasureAxis.PlotExpression.AxisExpressions[i].GetDisplayName(null)))
                        {
                            var dataColumn = measureValueColumns[i];
                            adapterList.Add(new FormattingFormsAdapter(Model, dataColumn.Properties.DataType, categoryKey));
                            break;
                        }
                    }
                }
                else // row value cell containing multiple ValueSets
                {
                    // A value cell with several measures gets one adapter per measure, keyed by
                    // its display name, pairing the i-th expression with the i-th measure column.
                    // If any column's data type differs from the first, the list is cleared. A
                    // numeric measure followed by a string measure therefore yields no number
                    // items.
                    DataType dataType = null;
                    int count = 0;
                    foreach (var parsedExpression in Model.MeasureAxis.PlotExpression.AxisExpressions)
                    {
                        var dataColumn = measureValueColumns[count];
                        if (count == 0)
                        {
                            dataType = dataColumn.Properties.DataType;
                        }

                        // Add consecutively if and only if the consequtive measure columns has the same datatype.
                        if (dataType != dataColumn.Properties.DataType)
                        {
                            //Clear adapterList and break out of loop, when datatype differs among available datacolumns
                            adapterList.Clear();
                            break;
                        }

                        adapterList.Add(new FormattingFormsAdapter(Model, dataColumn.Properties.DataType, new CategoryKey(parsedExpression.GetDisplayName(null))));
                        count++;
                    }
                }
            }

            // Because mixed data types empty the list, every adapter left here shares the first
            // adapter's numeric type.
            if (adapterList.Count > 0 && adapterList[0].DataType.IsNumeric)
            {
                var currentNumberFormatter = adapterList[0].NumberFormatter;
                // One menu item is created for every value of NumberFormatCategory, and each item
                // carries its category in Tag.
                var supportedCategories = (NumberFormatCategory[])Enum.GetValues(typeof(NumberFormatCategory));
                foreach (var category in supportedCategories)
                {
                    var item = new ToolStripMenuItem(NumberSettings.GetLocalizedNumberFormatCategory(category));
                    item.Tag = category;
                    // The click handler builds a fresh writable default formatter for the data
                    // type and sets the chosen category. It carries over short-format settings
                    // from the current formatter, then writes the new formatter to every adapter
                    // inside one transaction.
                    item.Click += (sender, e) =>
                    {
                        var numberFormatCategory = (NumberFormatCategory)((ToolStripMenuItem)sender).Tag;
                        var originalNumberFormatter = adapterList[0].NumberFormatter;
                        var newNumberFormatter = (NumberFormatter)Formatting.GetWriteableDefaultFormatter(Model, adapterList[0].DataType);
                        // When switching to Currency with no currency culture set, the formatter's
                        // own culture becomes the currency culture, and the decimal digits follow
                        // that culture's currency digit count. For example, a culture whose
                        // currency uses 2 decimals gives 2 digits.
                        if (numberFormatCategory == NumberFormatCategory.Currency && !newNumberFormatter.IsCurrencyCultureSet)
                        {
                            newNumberFormatter.CurrencyCultureName = newNumberFormatter.CultureInfo.Name;
                            newNumberFormatter.DecimalDigits = newNumberFormatter.CurrencyCulture.NumberFormat.CurrencyDecimalDigits;
                        }

                        newNumberFormatter.Category = numberFormatCategory;
                        if (originalNumberFormatter != null)
                        {
                            newNumberFormatter.ShortFormattingEnabled = originalNumberFormatter.ShortFormattingEnabled;
                            if (originalNumberFormatter.ShortFormattingSymbolScheme != null)
                            {
                                // The new formatter gets its own scheme instance, built from the
                                // old scheme, instead of holding the old object.
                                ShortFormattingSymbolScheme shortFormatSymbolScheme = new ShortFormattingSymbolScheme(originalNumberFormatter.ShortFormattingSymbolScheme);
                                newNumberFormatter.ShortFormattingSymbolScheme = shortFormatSymbolScheme;
                            }
                        }

                        // The reset check uses the first adapter's key and runs before the new
                        // formatter is stored.
                        ResetFormattingIfNeeded(adapterList[0].Key);
                        Model.Transactions.ExecuteTransaction(delegate
                                                              {
                                                                  foreach (var adapter in adapterList)
                                                                  {
                                                                      // The same formatter instance is set for every
                                                                      // adapter under that adapter's data type and key.
                                                                      adapter.FormattingHost.Formatting.SetFormatter(newNumberFormatter, adapter.DataType, adapter.Key, false);
                                                                  }
                                                              });
                    };
                    // The check mark shows the category of the formatter that was current when the
                    // menu was built.
                    item.Checked = currentNumberFormatter != null && currentNumberFormatter.Category == category;
                    formattingSubMenu.DropDownItems.Add(item);
                }

                formattingSubMenu.DropDownItems.Add(new ToolStripSeparator());
                var shortNumberFormatItem = new ToolStripMenuItem(Properties.Resources.ScaleContextMenuFormattingShortNumber);
                formattingSubMenu.DropDownItems.Add(shortNumberFormatItem);
                // Short number formats are offered only when the current category is Currency or
                // Number; in every other case the item stays disabled.
                if (currentNumberFormatter != null && (currentNumberFormatter.Category == NumberFormatCategory.Currency || currentNumberFormatter.Category == NumberFormatCategory.Number))
                {
                    CreateShortFormattingSubMenu(shortNumberFormatItem, adapterList);
                }
                else
                {
                    shortNumberFormatItem.Enabled = false;
                }

                formattingSubMenu.DropDownItems.Add(new ToolStripSeparator());
            }

            // Opens the property dialog on the formatting page.
            if (IsAdvancedVisualizationPropertiesAvailable())
            {
                var formattingPropertiesItem = new ToolStripMenuItem(Properties.Resources.ScaleContextMenuFormattingProperties);
                formattingPropertiesItem.Click += (a, b) => ShowProperties(Properties.Resources.FormattingPropertyPageTitle, null);
                formattingSubMenu.DropDownItems.Add(formattingPropertiesItem);
            }

            return formattingSubMenu;
        }

        /// <summary>
        /// Stores the adapter list on the parent item's Tag so the shared click handler can reach
        /// it through OwnerItem. It adds a None item with a null Tag, then one item per available
        /// scheme. None is checked when short formatting is off. A scheme is checked when short
        /// formatting is on and the scheme matches the current one by standard id or by Equals.
        /// </summary>
        private void CreateShortFormattingSubMenu(ToolStripMenuItem shortNumberFormatItem, IList<FormattingFormsAdapter> adapters)
        {
            shortNumberFormatItem.Tag = adapters;
            var noneItem = new ToolStripMenuItem(Properties.Resources.ScaleContextMenuFormattingShortNumberNone);
            shortNumberFormatItem.DropDownItems.Add(noneItem);
            noneItem.Tag = null;
            noneItem.Click += OnShortNumberFormatSchemeItemClicked;
            // This runs only after the caller confirmed a current formatter, and
            // adapters[0].NumberFormatter is the same one it checked.
            noneItem.Checked = !adapters[0].NumberFormatter.ShortFormattingEnabled;
            foreach (var symbolScheme in adapters[0].GetAllAvailableSchemes())
            {
                var item = new ToolStripMenuItem(symbolScheme.Name);
                shortNumberFormatItem.DropDownItems.Add(item);
                item.Tag = symbolScheme;
                item.Click += OnShortNumberFormatSchemeItemClicked;
                if (adapters[0].NumberFormatter.ShortFormattingEnabled)
                {
                    var curFormatSymbolScheme = adapters[0].NumberFormatter.ShortFormattingSymbolScheme;
                    item.Checked = symbolScheme.EqualsByStandardId(curFormatSymbolScheme) || symbolScheme.Equals(curFormatSymbolScheme);
                }
                else
                {
                    item.Checked = false;
                }
            }
        }

        /// <summary>
        /// Toggles the column grand total; the item's CheckOnClick keeps its check mark in line.
        /// </summary>
        private void OnColumnGrandTotalChanged()
        {
            Model.ShowColumnGrandTotal = !Model.ShowColumnGrandTotal;
        }

        /// <summary>
        /// Toggles the row grand total in the same way as the column grand total.
        /// </summary>
        private void OnRowGrandTotalChanged()
        {
            Model.ShowRowGrandTotal = !Model.ShowRowGrandTotal;
        }

        /// <summary>
        /// Show all and Hide all apply to every column subtotal level at once.
        /// </summary>
        private void OnSubtotalsChanged(bool showAll)
        {
            if (showAll)
            {
                Model.ColumnSubtotals.ShowAll();
            }
            else
            {
                Model.ColumnSubtotals.HideAll();
            }
        }

        /// <summary>
        /// Shared handler for None and each scheme item. It clones the first adapter's formatter
        /// and enables short formatting only when a scheme was chosen. Because the None item's Tag
        /// is null, choosing None turns short formatting off and sets no scheme. The clone is
        /// applied to every adapter after the reset check. If the first adapter has no formatter,
        /// nothing changes.
        /// </summary>
        private void OnShortNumberFormatSchemeItemClicked(object sender, EventArgs e)
        {
            var item = (ToolStripMenuItem)sender;
            // Clicking the item that is already checked leaves the formatting as it is.
            if (item.Checked)
            {
                return;
            }

            var symbolScheme = (ShortFormattingSymbolScheme)item.Tag;
            // OwnerItem is the short-number item whose Tag was set to the adapter list in
            // CreateShortFormattingSubMenu.
            var adapters = (IList<FormattingFormsAdapter>)item.OwnerItem.Tag;
            var adapterIf = adapters[0];

            var numberFormatter = adapterIf.NumberFormatter;
            if (numberFormatter != null)
            {
                var newNumberFormatter = (NumberFormatter)numberFormatter.Clone();
                newNumberFormatter.ShortFormattingEnabled = symbolScheme != null;
                newNumberFormatter.ShortFormattingSymbolScheme = symbolScheme;

                ResetFormattingIfNeeded(adapters[0].Key);
                foreach (var adapter in adapters)
                {
                    adapter.FormattingHost.Formatting.SetFormatter(newNumberFormatter, adapter.DataType, adapter.Key, false);
                }
            }
        }

        /// <summary>
        /// CrossTablePlot.Key and ToString() comparison for not supported.
        /// Is is possible that two visual entities have the same ToString(). Using
        /// this to compare will therefore yield incorrect result.
        /// </summary>
        private void ResetFormattingIfNeeded(CategoryKey key)
        {
            // Decides whether to clear all indexed formatting before a formatter is written for
            // key. It uses the first measure column's data type and collects an identifier for
            // every key that already has formatting or equals key. Measure display names
            // contribute the ColumnNames resource string, and hierarchy node values contribute
            // their level name. For example, key matching a measure name while a row value under
            // level Region is already formatted gives ColumnNames and Region, so indexed
            // formatting is cleared.
            var dataType = Model.GetMeasureColumns()[0].Properties.DataType;
            CategoryKey otherKey;
            var allSufficientIdentifiers = new List<string>();
            foreach (var axisExpression in Model.MeasureAxis.PlotExpression.AxisExpressions)
            {
                otherKey = new CategoryKey(axisExpression.GetDisplayName(null));
                if (!Model.Formatting.IsEmpty(dataType, otherKey) || otherKey.Equals(key))
                {
                    allSufficientIdentifiers.Add(Properties.Resources.ColumnNames);
                }
            }

            // A column hierarchy of null is skipped. Otherwise every node value of every level is
            // turned into its formatted text and tested as a key.
            var columnHierarchy = Model.ColumnDataAxis.Categorical.RowMapper.Hierarchy;
            if (columnHierarchy != null)
            {
                for (int i = 0; i < columnHierarchy.LevelCount; i++)
                {
                    var levelName = columnHierarchy.GetLevelName(i);
                    var indices = columnHierarchy.GetNodesForLevel(i);
                    foreach (var nodeValue in columnHierarchy.GetFormattedNodeValues(indices))
                    {
                        otherKey = new CategoryKey(nodeValue);
                        if (!Model.Formatting.IsEmpty(dataType, otherKey) || otherKey.Equals(key))
                        {
                            allSufficientIdentifiers.Add(levelName);
                        }
                    }
                }
            }

            // The row hierarchy is checked the same way as the columns, and its level names go
            // into the same list.
            var rowHierarchy = Model.RowDataAxis.Categorical.RowMapper.Hierarchy;
            if (rowHierarchy != null)
            {
                for (int i = 0; i < rowHierarchy.LevelCount; i++)
                {
                    var levelName = rowHierarchy.GetLevelName(i);
                    var indices = rowHierarchy.GetNodesForLevel(i);
                    foreach (var nodeValue in rowHierarchy.GetFormattedNodeValues(indices))
                    {
                        otherKey = new CategoryKey(nodeValue);
                        if (!Model.Formatting.IsEmpty(dataType, otherKey) || otherKey.Equals(key))
                        {
                            allSufficientIdentifiers.Add(levelName);
                        }
                    }
                }
            }

            // Takes the first collected identifier as the reference; if any later identifier
            // differs, all indexed formatting is cleared. The list is only non-empty if some key
            // matches or is already formatted, so an unmatched key with no existing formatting
            // leaves it empty and nothing is cleared.
            if (allSufficientIdentifiers.Count == 0)
            {
                return;
            }

            // The first identifier is the reference, and every identifier is compared with it
            // ordinally.
            var singleIdentifier = allSufficientIdentifiers[0];
            foreach (var identifier in allSufficientIdentifiers)
            {
                if (!singleIdentifier.EqualsOrdinal(identifier))
                {
                    // One mismatch is enough to clear the indexed formatting, so the loop stops
                    // there.
                    Model.Formatting.ClearIndexed();
                    break;
                }
            }
        }

        #endregion
    }
}
