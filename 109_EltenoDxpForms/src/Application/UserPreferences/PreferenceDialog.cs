/*
 * Builds and runs the modal preferences dialog, then saves or rolls back whatever the pages
 * edited. EditPreferences registers one page per preference area, each keyed by a title path and
 * backed by a callback that builds its control. PreferenceDialog keeps these factories in a
 * dictionary. On first ShowDialog it creates the view from the stored paths, and the view's
 * RequestPage event calls the matching factory to produce a page control. Preference objects are
 * fetched from PreferenceManager only when a page callback needs them, then shared among pages
 * through captured locals and recorded once in a list. On OK that list is saved and applied to
 * rendering; on Cancel it is undone.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Forms.Visuals.Plots;
using System.Windows.Forms;
using System.ComponentModel;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals.Tables;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Data.Rules;

namespace Elteno.Dxp.Forms.Application.UserPreferences
{
	/// <summary>
	/// Class that takes care of opening the preference dialog.
	/// </summary>
	[DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
	internal sealed class PreferenceDialog : Component
	{
		#region Static

		/// <summary>
		/// Edits the user preferences.
		/// </summary>
        public static void EditPreferences(IServiceProvider serviceProvider)
        {
            // Holds every preference object that at least one page callback fetched. Only these
            // objects are saved on OK or undone on Cancel, so areas whose page callback never ran
            // are not touched at the end.
            List<PreferenceBase> preferenceObjectList = new List<PreferenceBase>();
            // The using block disposes this component when editing ends. Its Dispose override also
            // disposes the view if that view still exists.
            using (PreferenceDialog d = new PreferenceDialog())            
            {
                // Every page callback below captures this manager and asks it for the preference
                // objects that page needs, at the moment the page is built.
                PreferenceManager preferenceManager =
                    Elteno.Dxp.Framework.Services.Extensions.GetService<PreferenceManager>(serviceProvider);

                // Each of these locals stays null until the first page callback that needs it
                // fetches it. The anonymous delegates capture the variables themselves, not
                // copies, so a fetch made by one page is seen by every other page. For example,
                // opening the Fonts page sets visualizationPreferences; opening the Visualization
                // page later finds it non-null, skips the fetch and does not add it to the list a
                // second time.
                ApplicationPreferences applicationPreferences = null;
                IntegerFormattingPreferences integerFormattingPreferences = null;
                RealFormattingPreferences realFormattingPreferences = null;
                CurrencyFormattingPreferences currencyFormattingPreferences = null;
                DateTimeFormattingPreferences dateTimeFormattingPreferences = null;
                LongIntegerFormattingPreferences longIntegerFormattingPreferences = null;
                SingleRealFormattingPreferences singleRealFormattingPreferences = null;
                TimeSpanFormattingPreferences timeSpanFormattingPreferences = null;
                BooleanFormattingPreferences booleanFormattingPreferences = null;
                VisualizationPreferences visualizationPreferences = null;
                BarChartPreferences barChartPreferences = null;
                WaterfallChartPreferences waterfallChartPreferences = null;
                CrossTablePreferences crossTablePreferences = null;
                LineChartPreferences lineChartPreferences = null;
                MapChartPreferences mapChartPreferences = null;
                ParallelCoordinatePlotPreferences parallelCoordinatePlotPreferences = null;
                PieChartPreferences pieChartPreferences = null;
                ScatterPlotPreferences scatterPlotPreferences = null;
                ScatterPlot3DPreferences scatterPlot3DPreferences = null;
                TreemapPreferences treemapPreferences = null;
                HeatMapPreferences heatmapPreferences = null;
                CombinationChartPreferences combinationChartPreferences = null;
                GraphicalTablePreferences graphicalTablePreferences = null;
                TablePreferences tablePreferences = null;
                SummaryTablePreferences summaryTablePreferences = null;
                BoxPlotPreferences boxPlotPreferences = null;
                KpiChartPreferences kpiChartPreferences = null;
                ShortFormattingSymbolSchemePreferences symbolListPreferences = null;
                TextAreaPreferences textAreaPreferences = null;
                DataFunctionPreferences dataFunctionsPreferences = null;
                ColorSchemePreferences colorSchemePreferences = null;
                ListBoxFilterSizeSettings listBoxFilterSettings = null;
                ExpressionPreferences expressionPreferences = null;
                DataTablePropertiesPreference dataTablePropertiesPreference = null;
                PdfPreferences pdfPreferences = null;
                LibraryPreferences libraryPreferences = null;
                DataImportSettingsPreferences dataImportSettingsPreferences = null;

                // The Application page needs two objects, application and visualization
                // preferences, and passes both to its control along with the service provider.
                d.AddPage(Resources.ApplicationPreferenceDialogTitle,
                              new CreatePropertyPageCallback(delegate(object argument)
                        {
                            // This null check guards both the fetch and the list entry. Without
                            // it, each time the page is built the object would be fetched again
                            // and added to preferenceObjectList again, and it would then be saved
                            // or undone more than once.
                            if (applicationPreferences == null)
                            {
                                applicationPreferences = preferenceManager.GetPreference<ApplicationPreferences>();
                                preferenceObjectList.Add(applicationPreferences);
                            }

                            // Several other pages also read visualizationPreferences: Fonts,
                            // Document and Visualization. Whichever of them runs first does the
                            // fetch.
                            if (visualizationPreferences == null)
                            {
                                visualizationPreferences = preferenceManager.GetPreference<VisualizationPreferences>();
                                preferenceObjectList.Add(visualizationPreferences);
                            }

                            // The returned control becomes the page content the view asked for
                            // through RequestPage.
                            return new ApplicationPreferenceDialog(serviceProvider, applicationPreferences, visualizationPreferences);
                        }));
                
                // The Fonts page collects font entries from many preference objects into one list.
                // Each entry carries a getter and a setter delegate that read and write a property
                // of a captured preference object. Whatever the font page changes therefore lands
                // directly in the shared instances that are saved or undone at the end.
                d.AddPage(Resources.FontsDialogTitle,
                          new CreatePropertyPageCallback(delegate(object argument)
                        {
                            // A fresh list is built every time this callback runs. The preference
                            // objects behind the entries are the shared ones, so no edits are lost
                            // when the page is rebuilt.
                            List<FontSettings> fontSettingsList = new List<FontSettings>();

                            if (visualizationPreferences == null)
                            {
                                // This fetch must happen before the entries below are built,
                                // because their getter and setter delegates dereference
                                // visualizationPreferences.
                                visualizationPreferences = preferenceManager.GetPreference<VisualizationPreferences>();
                                preferenceObjectList.Add(visualizationPreferences);
                            }
                            // Each entry is built from a display name, a FontCategory, a getter, a
                            // setter, null, and a flag. The flag is true for every entry in this
                            // list except the expression text box entry, which passes false.
                            fontSettingsList.Add(new FontSettings(Resources.VisualizationDescriptionFontSettingsName,
                                FontCategory.DescriptionText,
                                delegate { return visualizationPreferences.DescriptionFontInfo; },
                                delegate(FontInfo f) { visualizationPreferences.DescriptionFontInfo = f; },
                                null, true));

                            fontSettingsList.Add(new FontSettings(Resources.LegendLabelsFontSettingsName,
                                FontCategory.LegendLabel,
                                delegate { return visualizationPreferences.LegendFontInfo; },
                                delegate(FontInfo f) { visualizationPreferences.LegendFontInfo = f; },
                                null, true));

                            fontSettingsList.Add(new FontSettings(Resources.TrellisHeadersFontSettingsName,
                                FontCategory.TrellisHeaders,
                                delegate { return visualizationPreferences.TrellisLabelFontInfo; },
                                delegate(FontInfo f) { visualizationPreferences.TrellisLabelFontInfo = f; },
                                null, true));

                            fontSettingsList.Add(new FontSettings(Resources.ScaleLabelsFontSettingsName,
                                FontCategory.ScaleLabels,
                                delegate { return visualizationPreferences.ScaleLabelFontInfo; },
                                delegate(FontInfo f) { visualizationPreferences.ScaleLabelFontInfo = f; },
                                null, true));

                            fontSettingsList.Add(new FontSettings(Resources.AxisTitleFontSettingsName,
                                FontCategory.AxisTitle,
                                delegate { return visualizationPreferences.AxisTitleFontInfo; },
                                delegate(FontInfo f) { visualizationPreferences.AxisTitleFontInfo = f; },
                                null, true));

                            fontSettingsList.Add(new FontSettings(Resources.AxisTitleScatterPlot3DFontSettingsName,
                                FontCategory.AxisTitle3D,
                                delegate { return visualizationPreferences.AxisTitleScatterPlot3DFontInfo; },
                                delegate(FontInfo f) { visualizationPreferences.AxisTitleScatterPlot3DFontInfo = f; },
                                null, true));

                            fontSettingsList.Add(new FontSettings(Resources.OtherLabelsFontSettingsName,
                                FontCategory.OtherLabels,
                                delegate { return visualizationPreferences.OtherLabelFontInfo; },
                                delegate(FontInfo f) { visualizationPreferences.OtherLabelFontInfo = f; },
                                null, true));

                            fontSettingsList.Add(new FontSettings(Resources.LimitingMarkingsEmptyMessageFontSettingsName,
                                FontCategory.LimitingMarkingsEmptyMessage,
                                delegate { return visualizationPreferences.LimitingMarkingsEmptyMessageFontInfo; },
                                delegate(FontInfo f) { visualizationPreferences.LimitingMarkingsEmptyMessageFontInfo = f; },
                                null, true));

                            // Table preferences fetched here are the same instance the Table page
                            // uses, so font changes and table settings are saved together.
                            if (tablePreferences == null)
                            {
                                tablePreferences = preferenceManager.GetPreference<TablePreferences>();
                                preferenceObjectList.Add(tablePreferences);
                            }
                            fontSettingsList.Add(new FontSettings(Resources.TableLabelsFontSettingsName, FontCategory.TableText,
                                delegate { return tablePreferences.FontInfo; },
                                delegate(FontInfo f) { tablePreferences.FontInfo = f; },
                                null, true));
                            fontSettingsList.Add(new FontSettings(Resources.TableHeadersFontSettingsName, FontCategory.TableHeader,
                                delegate { return tablePreferences.HeaderFontInfo; },
                                delegate(FontInfo f) { tablePreferences.HeaderFontInfo = f; },
                                null, true));

                            // Cross table preferences supply three font entries: text, headers and
                            // totals.
                            if (crossTablePreferences == null)
                            {
                                crossTablePreferences = preferenceManager.GetPreference<CrossTablePreferences>();
                                preferenceObjectList.Add(crossTablePreferences);
                            }
                            fontSettingsList.Add(new FontSettings(Resources.CrossTableTextsFontSettingsName, FontCategory.CrossTableText,
                                delegate { return crossTablePreferences.FontInfo; },
                                delegate(FontInfo f) { crossTablePreferences.FontInfo = f; },
                                null, true));
                            fontSettingsList.Add(new FontSettings(Resources.CrossTableHeadersFontSettingsName, FontCategory.CrossTableHeader,
                                delegate { return crossTablePreferences.HeaderFontInfo; },
                                delegate(FontInfo f) { crossTablePreferences.HeaderFontInfo = f; },
                                null, true));
                            fontSettingsList.Add(new FontSettings(Resources.CrossTableTotalsFontSettingsName, FontCategory.CrossTableTotals,
                                delegate { return crossTablePreferences.TotalsFontInfo; },
                                delegate(FontInfo f) { crossTablePreferences.TotalsFontInfo = f; },
                                null, true));

                            // Treemap preferences supply two font entries here and are reused by
                            // the Treemap page.
                            if (treemapPreferences == null)
                            {
                                treemapPreferences = preferenceManager.GetPreference<TreemapPreferences>();
                                preferenceObjectList.Add(treemapPreferences);
                            }
                            fontSettingsList.Add(new FontSettings(Resources.TreemapHierarchyHeadersFontSettingsName, FontCategory.TreemapHierarchyHeaders,
                                delegate { return treemapPreferences.HierarchyHeaderFontInfo; },
                                delegate(FontInfo f) { treemapPreferences.HierarchyHeaderFontInfo = f; },
                                null, true));
                            fontSettingsList.Add(new FontSettings(Resources.TreemapLabelsFontSettingsName,
                                FontCategory.TreemapLabels,
                                delegate { return treemapPreferences.LabelFontInfo; },
                                delegate(FontInfo f) { treemapPreferences.LabelFontInfo = f; },
                                null, true));

                            // Heat map preferences are fetched and recorded here, but no font
                            // entry below reads them. They still join the saved or undone set
                            // whenever the Fonts page is built.
                            if (heatmapPreferences == null)
                            {
                                heatmapPreferences = preferenceManager.GetPreference<HeatMapPreferences>();
                                preferenceObjectList.Add(heatmapPreferences);
                            }

                            // Box plot preferences give one font entry, for the box plot table
                            // text.
                            if (boxPlotPreferences == null)
                            {
                                boxPlotPreferences = preferenceManager.GetPreference<BoxPlotPreferences>();
                                preferenceObjectList.Add(boxPlotPreferences);
                            }
                            fontSettingsList.Add(new FontSettings(Resources.BoxPlotTableFontSettingsName, FontCategory.BoxPlotTableText,
                                delegate { return boxPlotPreferences.FontInfo; },
                                delegate(FontInfo f) { boxPlotPreferences.FontInfo = f; },
                                null, true));

                            // Summary table preferences give two entries, for texts and headers,
                            // and are shared with the Summary Table page.
                            if (summaryTablePreferences == null)
                            {
                                summaryTablePreferences = preferenceManager.GetPreference<SummaryTablePreferences>();
                                preferenceObjectList.Add(summaryTablePreferences);
                            }
                            fontSettingsList.Add(new FontSettings(Resources.SummaryTableTextsFontSettingsName, FontCategory.SummaryTableText,
                                delegate { return summaryTablePreferences.FontInfo; },
                                delegate(FontInfo f) { summaryTablePreferences.FontInfo = f; },
                                null, true));
                            fontSettingsList.Add(new FontSettings(Resources.SummaryTableHeadersFontSettingsName, FontCategory.SummaryTableHeader,
                                delegate { return summaryTablePreferences.HeaderFontInfo; },
                                delegate(FontInfo f) { summaryTablePreferences.HeaderFontInfo = f; },
                                null, true));                            

                            // This entry reuses visualizationPreferences, which was fetched at the
                            // start of this callback, so no null check is needed here.
                            fontSettingsList.Add(new FontSettings(Resources.CurvesLabelsFontSettingsName,
                                FontCategory.CurveLabels,
                                delegate { return visualizationPreferences.LinesAndCurvesFontInfo; },
                                delegate(FontInfo f) { visualizationPreferences.LinesAndCurvesFontInfo = f; },
                                null, true));

                            // Text area preferences appear only on this page, so this is the only
                            // place they are fetched.
                            if (textAreaPreferences == null)
                            {
                                textAreaPreferences = preferenceManager.GetPreference<TextAreaPreferences>();
                                preferenceObjectList.Add(textAreaPreferences);
                            }
                            fontSettingsList.Add(new FontSettings(Resources.TextAreaFontSettingsName, FontCategory.TextAreaText,
                                delegate { return textAreaPreferences.FontInfo; },
                                delegate(FontInfo f) { textAreaPreferences.FontInfo = f; },
                                null, true));

                            // Expression preferences are likewise fetched only here. Their entry
                            // is the one built with false as its last argument.
                            if (expressionPreferences == null)
                            {
                                expressionPreferences = preferenceManager.GetPreference<ExpressionPreferences>();
                                preferenceObjectList.Add(expressionPreferences);
                            }

                            fontSettingsList.Add(new FontSettings(Resources.ExpressionTextBoxFontSettingsName,
                                FontCategory.ExpressionTextBox,
                                delegate { return expressionPreferences.FontInfo; },
                                delegate(FontInfo f) { expressionPreferences.FontInfo = f; },
                                null, false));

                            // Graphical table preferences supply three entries: texts, headers and
                            // section headers.
                            if (graphicalTablePreferences == null)
                            {
                                graphicalTablePreferences = preferenceManager.GetPreference<GraphicalTablePreferences>();
                                preferenceObjectList.Add(graphicalTablePreferences);
                            }
                            fontSettingsList.Add(new FontSettings(Resources.GraphicalTableTextsFontSettingsName,
                                FontCategory.GraphicalTableText,
                                delegate { return graphicalTablePreferences.FontInfo; },
                                delegate(FontInfo f) { graphicalTablePreferences.FontInfo = f; },
                                null, true));
                            fontSettingsList.Add(new FontSettings(Resources.GraphicalTableHeadersFontSettingsName,
                                FontCategory.GraphicalTableHeader,
                                delegate { return graphicalTablePreferences.HeaderFontInfo; },
                                delegate(FontInfo f) { graphicalTablePreferences.HeaderFontInfo = f; },
                                null, true));
                            fontSettingsList.Add(new FontSettings(Resources.GraphicalTableSectionHeadersFontSettingsName,
                                FontCategory.GraphicalTableSectionHeader,
                                delegate { return graphicalTablePreferences.SectionHeaderFontInfo; },
                                delegate(FontInfo f) { graphicalTablePreferences.SectionHeaderFontInfo = f; },
                                null, true));

                            // Both map chart entries below use FontCategory.OtherLabels, the same
                            // category as the general other-labels entry.
                            if (mapChartPreferences == null)
                            {
                                mapChartPreferences = preferenceManager.GetPreference<MapChartPreferences>();
                                preferenceObjectList.Add(mapChartPreferences);
                            }
                            fontSettingsList.Add(new FontSettings(Resources.MapChartMarkerLayerLabelsFontSettingsName, FontCategory.OtherLabels,
                                delegate { return mapChartPreferences.MarkerLayersLabelFontInfo; },
                                delegate(FontInfo f) { mapChartPreferences.MarkerLayersLabelFontInfo = f; },
                                null, true));
                            fontSettingsList.Add(new FontSettings(Resources.MapChartFeatureLayerLabelsFontSettingsName, FontCategory.OtherLabels,
                                delegate { return mapChartPreferences.FeatureLayersLabelFontInfo; },
                                delegate(FontInfo f) { mapChartPreferences.FeatureLayersLabelFontInfo = f; },
                                null, true));

                            // The delegate passed with the list resets font properties by name on
                            // each object used above. Every one of those locals was assigned
                            // earlier in this same callback, so none is null whenever the delegate
                            // later runs.
                            return new FontPreferenceDialog(serviceProvider, fontSettingsList,
                              delegate
                              {
                                  // Visualization Preferences
                                  visualizationPreferences.Reset("DescriptionFont");
                                  // Nine names are reset on visualizationPreferences, matching the
                                  // nine visualization entries added to fontSettingsList.
                                  visualizationPreferences.Reset("LegendFont");
                                  visualizationPreferences.Reset("TrellisLabelFont");
                                  visualizationPreferences.Reset("ScaleLabelFont");
                                  visualizationPreferences.Reset("AxisTitleFont");
                                  visualizationPreferences.Reset("AxisTitleScatterPlot3DFont");
                                  visualizationPreferences.Reset("OtherLabelFont");
                                  visualizationPreferences.Reset("LinesAndCurvesFont");
                                  visualizationPreferences.Reset("LimitingMarkingsEmptyMessageFont");

                                  // Table Preferences
                                  tablePreferences.Reset("Font");
                                  // The other objects' reset groups follow the same order as their
                                  // font entries above: table, cross table, treemap, box plot,
                                  // summary table, text area, expression, graphical table, then
                                  // map chart.
                                  tablePreferences.Reset("HeaderFont");

                                  // CrossTable Preferences
                                  crossTablePreferences.Reset("Font");
                                  crossTablePreferences.Reset("HeaderFont");
                                  crossTablePreferences.Reset("TotalsFont");

                                  // Treemap Preferences
                                  treemapPreferences.Reset("HierarchyHeaderFont");
                                  treemapPreferences.Reset("LabelFont");                             

                                  // BoxPlot Preferences
                                  boxPlotPreferences.Reset("Font");

                                  // SummaryTable Preferences
                                  summaryTablePreferences.Reset("Font");
                                  summaryTablePreferences.Reset("HeaderFont");

                                  // TextArea Preferences
                                  textAreaPreferences.Reset("Font");

                                  // Expression Preferences
                                  expressionPreferences.Reset("Font");

                                  // GraphicalTable Preferences
                                  graphicalTablePreferences.Reset("Font");
                                  graphicalTablePreferences.Reset("HeaderFont");
                                  graphicalTablePreferences.Reset("SectionHeaderFont");

                                  // Map Chart Preferences
                                  mapChartPreferences.Reset("MarkerLayersLabelFont");
                                  mapChartPreferences.Reset("FeatureLayersLabelFont");
                              }, "309016");
                                              }));
                
		        // The Document page fetches the objects it owns below and passes
		        // applicationPreferences as the captured variable currently holds it.
		        d.AddPage(Resources.DocumentPreferenceDialogTitle,
				      new CreatePropertyPageCallback(delegate(object argument)
				                {
				                    // Visualization preferences are shared with the Application,
				                    // Fonts and Visualization pages; only the first of them to run
				                    // fetches the object.
				                    if (visualizationPreferences == null)
				                    {
				                        visualizationPreferences = preferenceManager.GetPreference<VisualizationPreferences>();
				                        preferenceObjectList.Add(visualizationPreferences);
				                    }
                                    // List box filter size settings are used only by this page.
                                    if (listBoxFilterSettings == null)
                                    {
                                      listBoxFilterSettings = preferenceManager.GetPreference<ListBoxFilterSizeSettings>();
                                      preferenceObjectList.Add(listBoxFilterSettings);
                                    }
                                    // Library preferences and data import settings are also
                                    // fetched only here, in the same guarded way.
                                    if (libraryPreferences == null)
                                    {
                                        libraryPreferences = preferenceManager.GetPreference<LibraryPreferences>();
                                        preferenceObjectList.Add(libraryPreferences);
                                    }
                                    if (dataImportSettingsPreferences == null)
                                    {
                                        dataImportSettingsPreferences = preferenceManager.GetPreference<DataImportSettingsPreferences>();
                                        preferenceObjectList.Add(dataImportSettingsPreferences);
                                    }
                                
				                    // The argument order here is visualization, list box filter,
				                    // application, library, data import, and finally the service
				                    // provider.
				                    return new DocumentPreferenceDialog(visualizationPreferences, listBoxFilterSettings, applicationPreferences, libraryPreferences, dataImportSettingsPreferences, serviceProvider);
				                }));
				// The Visualization page combines the shared visualization preferences with color
				// scheme preferences, which only this page fetches.
				d.AddPage(Resources.VisualizationPreferenceDialogTitle,
                      new CreatePropertyPageCallback(delegate(object argument)
                                {
                                    if (visualizationPreferences == null)
                                    {
                                        visualizationPreferences = preferenceManager.GetPreference<VisualizationPreferences>();
                                        preferenceObjectList.Add(visualizationPreferences);
                                    }
                                    if (colorSchemePreferences == null)
                                    {
                                        colorSchemePreferences = preferenceManager.GetPreference<ColorSchemePreferences>();
                                        preferenceObjectList.Add(colorSchemePreferences);
                                    }
                                    return new VisualizationPreferenceDialog(visualizationPreferences, colorSchemePreferences, serviceProvider);
                                }));
				// The Formatting page fetches all nine formatting objects before building its
				// control: integer, real, currency, date-time, long integer, single real, time
				// span, boolean and the short formatting symbol scheme. Opening this page once
				// therefore adds all nine to the saved or undone set, even if only one is edited.
				d.AddPage(Resources.FormattingPreferenceDialogTitle,
				      new CreatePropertyPageCallback(delegate(object argument)
				                {
				                    // Each guard below follows the pattern used throughout: fetch
				                    // once, record once, then reuse on later builds of the page.
				                    if (integerFormattingPreferences == null)
				                    {
				                        integerFormattingPreferences = preferenceManager.GetPreference<IntegerFormattingPreferences>();
				                        preferenceObjectList.Add(integerFormattingPreferences);
				                    }
				                    if (realFormattingPreferences == null)
				                    {
				                        realFormattingPreferences = preferenceManager.GetPreference<RealFormattingPreferences>();
				                        preferenceObjectList.Add(realFormattingPreferences);
				                    }
				                    if (currencyFormattingPreferences == null)
				                    {
				                        currencyFormattingPreferences = preferenceManager.GetPreference<CurrencyFormattingPreferences>();
				                        preferenceObjectList.Add(currencyFormattingPreferences);
				                    }
				                    if (dateTimeFormattingPreferences == null)
				                    {
				                        dateTimeFormattingPreferences = preferenceManager.GetPreference<DateTimeFormattingPreferences>();
				                        preferenceObjectList.Add(dateTimeFormattingPreferences);
				                    }
				                    if (longIntegerFormattingPreferences == null)
				                    {
				                        longIntegerFormattingPreferences = preferenceManager.GetPreference<LongIntegerFormattingPreferences>();
				                        preferenceObjectList.Add(longIntegerFormattingPreferences);
				                    }
				                    if (singleRealFormattingPreferences == null)
				                    {
				                        singleRealFormattingPreferences = preferenceManager.GetPreference<SingleRealFormattingPreferences>();
				                        preferenceObjectList.Add(singleRealFormattingPreferences);
				                    }
				                    if (timeSpanFormattingPreferences == null)
				                    {
				                        timeSpanFormattingPreferences = preferenceManager.GetPreference<TimeSpanFormattingPreferences>();
				                        preferenceObjectList.Add(timeSpanFormattingPreferences);
				                    }
				                    if (booleanFormattingPreferences == null)
				                    {
				                        booleanFormattingPreferences = preferenceManager.GetPreference<BooleanFormattingPreferences>();
				                        preferenceObjectList.Add(booleanFormattingPreferences);
				                    }
				                    // The local named symbolListPreferences holds the
				                    // ShortFormattingSymbolSchemePreferences object.
				                    if (symbolListPreferences == null)
				                    {
				                        symbolListPreferences = preferenceManager.GetPreference<ShortFormattingSymbolSchemePreferences>();
				                        preferenceObjectList.Add(symbolListPreferences);
				                    }
				                    return new FormattingPreferenceDialog(
				                               integerFormattingPreferences,
				                               realFormattingPreferences,
				                               currencyFormattingPreferences,
				                               dateTimeFormattingPreferences,
				                               longIntegerFormattingPreferences,
				                               singleRealFormattingPreferences,
				                               timeSpanFormattingPreferences,
				                               booleanFormattingPreferences,
				                               symbolListPreferences);
				                }));

				// Plot pages are keyed by PlotFactory.PlotDefaultTitle for their plot type.
				// Because keys go into a Dictionary with Add, two plot types returning the same
				// title would make registration throw. Each plot page fetches only its own object,
				// which may already have been fetched by the Fonts page.
				d.AddPage(PlotFactory.PlotDefaultTitle(PlotType.TablePlot), 
                      new CreatePropertyPageCallback(delegate(object argument)
                                {
                                    // If the Fonts page ran first, this finds tablePreferences
                                    // already set, and both pages edit one instance.
                                    if (tablePreferences == null)
                                    {
                                        tablePreferences = preferenceManager.GetPreference<TablePreferences>();
                                        preferenceObjectList.Add(tablePreferences);
                                    }
                                    return new TablePreferenceDialog(tablePreferences);
                                }));
                
				d.AddPage(PlotFactory.PlotDefaultTitle(PlotType.CrossTablePlot),
				      new CreatePropertyPageCallback(delegate(object argument)
				                {
				                    // Cross table preferences may likewise already be set by the
				                    // Fonts page.
				                    if (crossTablePreferences == null)
				                    {
				                        crossTablePreferences = preferenceManager.GetPreference<CrossTablePreferences>();
				                        preferenceObjectList.Add(crossTablePreferences);
				                    }
				                    return new CrossTablePreferenceDialog(crossTablePreferences);
				                }));
                
                d.AddPage(PlotFactory.PlotDefaultTitle(PlotType.GraphicalTable),
                      new CreatePropertyPageCallback(delegate(object argument)
                                {
                                    // Graphical table preferences are shared with the Fonts page
                                    // in the same way.
                                    if (graphicalTablePreferences == null)
                                    {
                                        graphicalTablePreferences = preferenceManager.GetPreference<GraphicalTablePreferences>();
                                        preferenceObjectList.Add(graphicalTablePreferences);
                                    }
                                    return new GraphicalTablePreferenceDialog(graphicalTablePreferences);
                                }));

				d.AddPage(PlotFactory.PlotDefaultTitle(PlotType.BarChart),
                              new CreatePropertyPageCallback(delegate(object argument)
                                        {
                                            // Bar chart preferences are used only by this page.
                                            if (barChartPreferences == null)
                                            {
                                                barChartPreferences = preferenceManager.GetPreference<BarChartPreferences>();
                                                preferenceObjectList.Add(barChartPreferences);
                                            }
                                            return new BarChartPreferenceDialog(barChartPreferences);
                                        }));

                d.AddPage(PlotFactory.PlotDefaultTitle(PlotType.WaterfallChart),
                              new CreatePropertyPageCallback(delegate(object argument)
                              {
                                  // Waterfall chart preferences are used only by this page.
                                  if (waterfallChartPreferences == null)
                                  {
                                      waterfallChartPreferences = preferenceManager.GetPreference<WaterfallChartPreferences>();
                                      preferenceObjectList.Add(waterfallChartPreferences);
                                  }
                                  return new WaterfallChartPreferenceDialog(waterfallChartPreferences);
                              }));

                d.AddPage(PlotFactory.PlotDefaultTitle(PlotType.LineChart),
                              new CreatePropertyPageCallback(delegate(object argument)
                                        {
                                            // Line chart preferences are used only by this page.
                                            if (lineChartPreferences == null)
                                            {
                                                lineChartPreferences = preferenceManager.GetPreference<LineChartPreferences>();
                                                preferenceObjectList.Add(lineChartPreferences);
                                            }
                                            return new LineChartPreferenceDialog(lineChartPreferences);
                                        }));

                d.AddPage(PlotFactory.PlotDefaultTitle(PlotType.CombinationChart),
                              new CreatePropertyPageCallback(delegate(object argument)
                                        {
                                            // Combination chart preferences are used only by this
                                            // page.
                                            if (combinationChartPreferences == null)
                                            {
                                                combinationChartPreferences = preferenceManager.GetPreference<CombinationChartPreferences>();
                                                preferenceObjectList.Add(combinationChartPreferences);
                                            }
                                            return new CombinationChartPreferenceDialog(combinationChartPreferences);
                                        }));

				d.AddPage(PlotFactory.PlotDefaultTitle(PlotType.PieChart),
                              new CreatePropertyPageCallback(delegate(object argument)
                                        {
                                            // Pie chart preferences are used only by this page.
                                            if (pieChartPreferences == null)
                                            {
                                                pieChartPreferences = preferenceManager.GetPreference<PieChartPreferences>();
                                                preferenceObjectList.Add(pieChartPreferences);
                                            }
                                            return new PieChartPreferenceDialog(pieChartPreferences);
                                        }));
				
                d.AddPage(PlotFactory.PlotDefaultTitle(PlotType.ScatterPlot),
                              new CreatePropertyPageCallback(delegate(object argument)
                                        {
                                            // Scatter plot preferences are used only by this page.
                                            if (scatterPlotPreferences == null)
                                            {
                                                scatterPlotPreferences = preferenceManager.GetPreference<ScatterPlotPreferences>();
                                                preferenceObjectList.Add(scatterPlotPreferences);
                                            }
                                            return new ScatterPlotPreferenceDialog(scatterPlotPreferences);
                                        }));
				
                d.AddPage(PlotFactory.PlotDefaultTitle(PlotType.ScatterPlot3D),
                              new CreatePropertyPageCallback(delegate(object argument)
								{
									// Scatter plot 3D preferences are used only by this page;
									// unlike most plot pages, it also receives the service
									// provider.
									if (scatterPlot3DPreferences == null)
									{
										scatterPlot3DPreferences = preferenceManager.GetPreference<ScatterPlot3DPreferences>();
										preferenceObjectList.Add(scatterPlot3DPreferences);
									}
									return new ScatterPlot3DPreferenceDialog(scatterPlot3DPreferences, serviceProvider);
								}));
                
                d.AddPage(PlotFactory.PlotDefaultTitle(PlotType.MapChart),
                              new CreatePropertyPageCallback(delegate(object argument)
                              {
                                  // Map chart preferences may already be set by the Fonts page,
                                  // which edits their two label fonts.
                                  if (mapChartPreferences == null)
                                  {
                                      mapChartPreferences = preferenceManager.GetPreference<MapChartPreferences>();
                                      preferenceObjectList.Add(mapChartPreferences);
                                  }
                                  // The connectivity service is looked up each time the map chart
                                  // page is built, not once up front.
                                  return new MapChartPreferenceDialog(mapChartPreferences,
                                      Elteno.Dxp.Framework.Services.Extensions.GetService<ConnectivityService>(serviceProvider));
                              }));
                
                d.AddPage(PlotFactory.PlotDefaultTitle(PlotType.Treemap),
                              new CreatePropertyPageCallback(delegate(object argument)
                                        {
                                            // Treemap preferences may already be set by the Fonts
                                            // page.
                                            if (treemapPreferences == null)
                                            {
                                                treemapPreferences = preferenceManager.GetPreference<TreemapPreferences>();
                                                preferenceObjectList.Add(treemapPreferences);
                                            }
                                            return new TreemapPreferenceDialog(treemapPreferences);
                                        }));
                
                d.AddPage(PlotFactory.PlotDefaultTitle(PlotType.HeatMap),
                              new CreatePropertyPageCallback(delegate(object argument)
                                        {
                                            // Heat map preferences may already be set by the Fonts
                                            // page, which fetches them without editing any font.
                                            if (heatmapPreferences == null)
                                            {
                                                heatmapPreferences = preferenceManager.GetPreference<HeatMapPreferences>();
                                                preferenceObjectList.Add(heatmapPreferences);
                                            }
                                            return new HeatMapPreferenceDialog(heatmapPreferences);
                                        }));

                d.AddPage(PlotFactory.PlotDefaultTitle(PlotType.KpiChart),
                      new CreatePropertyPageCallback(delegate(object argument)
                                {
                                    // KPI chart preferences are used only by this page.
                                    if (kpiChartPreferences == null)
                                    {
                                        kpiChartPreferences = preferenceManager.GetPreference<KpiChartPreferences>();
                                        preferenceObjectList.Add(kpiChartPreferences);
                                    }
                                    return new KpiChartPreferenceDialog(kpiChartPreferences);
                                }));

                d.AddPage(PlotFactory.PlotDefaultTitle(PlotType.ParallelCoordinatePlot),
                              new CreatePropertyPageCallback(delegate(object argument)
                                        {
                                            // Parallel coordinate plot preferences are used only
                                            // by this page.
                                            if (parallelCoordinatePlotPreferences == null)
                                            {
                                                parallelCoordinatePlotPreferences = preferenceManager.GetPreference<ParallelCoordinatePlotPreferences>();
                                                preferenceObjectList.Add(parallelCoordinatePlotPreferences);
                                            }
                                            return new ParallelCoordinatePlotPreferenceDialog(parallelCoordinatePlotPreferences);
                                        }));
					
				d.AddPage(PlotFactory.PlotDefaultTitle(PlotType.SummaryTable),
						  new CreatePropertyPageCallback(delegate(object argument)
											{
												// Summary table preferences may already be set by
												// the Fonts page.
												if (summaryTablePreferences == null)
												{
													summaryTablePreferences = preferenceManager.GetPreference<SummaryTablePreferences>();
													preferenceObjectList.Add(summaryTablePreferences);
												}
												return new SummaryTablePreferenceDialog(summaryTablePreferences);
											}));

                d.AddPage(PlotFactory.PlotDefaultTitle(PlotType.BoxPlot),
                              new CreatePropertyPageCallback(delegate(object argument)
                                        {
                                            // Box plot preferences may already be set by the Fonts
                                            // page.
                                            if (boxPlotPreferences == null)
                                            {
                                                boxPlotPreferences = preferenceManager.GetPreference<BoxPlotPreferences>();
                                                preferenceObjectList.Add(boxPlotPreferences);
                                            }
                                            return new BoxPlotPreferenceDialog(boxPlotPreferences);
                                        }));

                d.AddPage(Resources.DataFunctionsPreferencesName,
                        new CreatePropertyPageCallback(delegate(object argument)
                        {
                            // Data function preferences are used only by this page, which also
                            // receives the service provider.
                            if (dataFunctionsPreferences == null)
                            {
                                dataFunctionsPreferences = preferenceManager.GetPreference<DataFunctionPreferences>();
                                preferenceObjectList.Add(dataFunctionsPreferences);
                            }
                            return new DataFunctionsPreferenceDialog(dataFunctionsPreferences, serviceProvider);
                        }));

                // The Compatibility page needs three objects: data table properties, PDF and
                // application preferences.
                d.AddPage(Resources.CompatibilityPreferencesName,
                      new CreatePropertyPageCallback(delegate(object argument)
                                {
                                     // Data table properties preference and PDF preferences are
                                     // fetched only by this page.
                                     if (dataTablePropertiesPreference == null)
                                    {
                                        dataTablePropertiesPreference = preferenceManager.GetPreference<DataTablePropertiesPreference>();
                                        preferenceObjectList.Add(dataTablePropertiesPreference);
                                    }
                                     if (pdfPreferences == null)
                                     {
                                         pdfPreferences = preferenceManager.GetPreference<PdfPreferences>();
                                         preferenceObjectList.Add(pdfPreferences);
                                     }
                                     // Application preferences are fetched here unless the
                                     // Application page already did so. Either way the object is
                                     // in the list just once.
                                     if (applicationPreferences == null)
                                     {
                                         applicationPreferences = preferenceManager.GetPreference<ApplicationPreferences>();
                                         preferenceObjectList.Add(applicationPreferences);
                                     }
                                    return new CompatibilityPreferenceDialog(dataTablePropertiesPreference, pdfPreferences, applicationPreferences);
                                }));

                // The first argument is the path of the page shown first. It equals the key of the
                // Application page, so that page opens initially. MainForm.Current owns the modal
                // window.
                DialogResult result = d.ShowDialog(Resources.ApplicationPreferenceDialogTitle, MainForm.Current);
                // Only OK and Cancel are acted on. Any other result leaves the collected objects
                // neither saved nor undone.
                if (result == DialogResult.OK)
                {
                    foreach (PreferenceBase preferenceObject in preferenceObjectList)
                    {
                        // Save runs in the order the objects were first fetched, which follows the
                        // order in which their pages were first built.
                        preferenceObject.Save();
                    }
                    // The render manager is optional. When the provider has none, the preferences
                    // are saved but not applied to rendering here.
                    RenderManager renderManager = Elteno.Dxp.Framework.Services.Extensions.GetService<RenderManager>(serviceProvider);
                    if (renderManager != null)
                    {
                        // Applying happens after every object has been saved.
                        RenderManager.ApplyPreferences(renderManager, preferenceManager);
                    }
                }
                else if (result == DialogResult.Cancel)
                {
                    foreach (PreferenceBase preferenceObject in preferenceObjectList)
                    {
                        // Undo covers every object any page fetched, including ones fetched only
                        // to show a page, because edits went straight into these shared instances.
                        preferenceObject.UndoChanges();
                    }
                }
            }
        }
		#endregion

		#region Private fields
		//The view that shows the preference pages.
		private PreferenceDialogView propertyDialogView;

		//The dictionary containing the property pages.
		private readonly Dictionary<string, PageFactory> pageFactories = new Dictionary<string, PageFactory>();
		#endregion

		#region Construction
		/// <summary>
		/// Initializes a new instance of the <see cref="PreferenceDialog"/> class.
		/// </summary>
		public PreferenceDialog()
		{
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Adds a new page with the specified path.
		/// </summary>
		/// <param name="path">The path of where the page should be shown.</param>
		/// <param name="type">The type.</param>
		/// <param name="model">The model.</param>
		public void AddPage(string path, Type type, object model)
		{
			// A type-based page is later built with Activator using model as the only constructor
			// argument, then cast to Control with as. A type that is not a Control therefore
			// yields a null page.
			Robustness.ValidateArgumentNotNull("type", type);
			// Both public overloads end in the private AddPage, so every page, by type or by
			// callback, is stored the same way.
			AddPage(path, new PageFactory(type, model));
		}

		/// <summary>
		/// Adds a new page with the specified path.
		/// </summary>
		/// <param name="path">The path of where the page should be shown.</param>
		/// <param name="callback">The callback.</param>
		public void AddPage(string path, CreatePropertyPageCallback callback)
		{
			// This overload gives the callback a null argument. EditPreferences uses this form,
			// and its delegates ignore the argument.
			Robustness.ValidateArgumentNotNull("callback", callback);
			AddPage(path, new PageFactory(callback, null));
		}

		/// <summary>
		/// Adds a new page with the specified path.
		/// </summary>
		/// <param name="path">The path of where the page should be shown.</param>
		/// <param name="callback">The callback.</param>
		/// <param name="model">The model.</param>
		public void AddPage(string path, CreatePropertyPageCallback callback, object model)
		{
			// The model given here is passed to the callback each time the page control is
			// created.
			Robustness.ValidateArgumentNotNull("callback", callback);
			AddPage(path, new PageFactory(callback, model));
		}

		/// <summary>
		/// Shows the dialog.
		/// </summary>
        /// <param name="path">The path to the page to show initially. This may be null.</param>
        /// <param name="owner">Any object that implements System.Windows.Forms.IWin32Window that
        /// represents the top-level window that will own the modal dialog box.</param>
        /// <returns></returns>
        public DialogResult ShowDialog(string path, IWin32Window owner)
        {
            // The view is created once, on the first call, from the paths registered so far. Pages
            // must be added before that call, because CreateView is the only place paths are
            // handed to the view. The view is recreated only after its Disposed handler clears the
            // field.
            if (propertyDialogView == null)
            {
                CreateView();
            }
            // The result is whatever the view returns. EditPreferences branches on it to save or
            // undo.
            return propertyDialogView.ShowDialog(path, owner);
        }

		/// <summary>
		/// Closes the dialog.
		/// </summary>
		public void Close()
		{
			// Closing before the view exists, or after it was disposed, does nothing.
			if (propertyDialogView != null)
			{
				propertyDialogView.Close();
			}
		}
		#endregion

		#region Events
		/// <summary>
		/// The event that is fired when the dialog is closed.
		/// </summary>
		public event EventHandler Closed;
		#endregion

		#region Private methods
		/// <summary>
		/// Adds a new page.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <param name="factory">The factory.</param>
		private void AddPage(string path, PageFactory factory)
		{
			// Dictionary.Add throws ArgumentException for a path already registered, and
			// ArgumentNullException for a null path. Each page title must therefore be unique and
			// non-null.
			pageFactories.Add(path, factory);
		}

		/// <summary>
		/// Creates the view.
		/// </summary>
		private void CreateView()
		{
			// Only the path strings go to the view. Page controls are not built until the view
			// raises RequestPage for a path.
			propertyDialogView = new PreferenceDialogView();
			foreach (KeyValuePair<string, PageFactory> item in pageFactories)
			{
				propertyDialogView.AddPage(item.Key);
			}
			// These three handlers link the view to this component: Closed is forwarded, Disposed
			// clears the view reference, and RequestPage supplies page content.
			propertyDialogView.Closed +=propertyDialogView_Closed;
			propertyDialogView.Disposed +=propertyDialogView_Disposed;
			propertyDialogView.RequestPage +=propertyDialogView_RequestPage;
		}
		#endregion

		#region Event handlers
		/// <summary>
		/// Handles the property dialog RequestPage event.
		/// </summary>
		private void propertyDialogView_RequestPage(object sender, RequestPropertyPageEventArgs e)
		{
			// The path must be one of the registered keys, or the indexer throws
			// KeyNotFoundException; the view only knows paths taken from this dictionary. A new
			// control is built on every request, while the preference objects behind it stay
			// shared.
			e.PropertyPage = pageFactories[e.Path].CreatePropertyPage();
		}

		/// <summary>
		/// Handles the property dialog Closed event.
		/// </summary>
		private void propertyDialogView_Closed(object sender, EventArgs e)
		{
			// Forwards the view's Closed event to this component's subscribers, passing this
			// component as the sender. The null check skips the call when no one has subscribed.
			if (Closed != null)
			{
				Closed(this, e);
			}
		}

		/// <summary>
		/// Handles the property dialog Disposed event.
		/// </summary>
		private void propertyDialogView_Disposed(object sender, EventArgs e)
		{
			// Detaching the handlers and clearing the field means the next ShowDialog builds a new
			// view and registers all stored paths again.
			propertyDialogView.Closed -=propertyDialogView_Closed;
			propertyDialogView.Disposed -=propertyDialogView_Disposed;
			propertyDialogView.RequestPage -=propertyDialogView_RequestPage;
			propertyDialogView = null;
		}
		#endregion

		#region PageFactory
		/// <summary>
		/// PageFactory holds either a callback or a type, always together with the argument used to
		/// build the page.
		/// </summary>
		private class PageFactory
		{
			private CreatePropertyPageCallback callback;
			private object argument;
			private Type type;

			/// <summary>
			/// With this constructor type stays null, so CreatePropertyPage takes the callback
			/// branch.
			/// </summary>
			public PageFactory(CreatePropertyPageCallback callback, object argument)
			{
				this.callback = callback;
				this.argument = argument;
			}

			/// <summary>
			/// With this constructor callback stays null, so CreatePropertyPage falls back to
			/// Activator.
			/// </summary>
			public PageFactory(Type type, object argument)
			{
				this.argument = argument;
				this.type = type;
			}

			/// <summary>
			/// The callback is preferred whenever one is set. For example, every page registered by
			/// EditPreferences takes the first branch, and its delegate receives a null argument.
			/// </summary>
			public Control CreatePropertyPage()
			{
				if (callback != null)
				{
					return callback(argument);
				}
				else
				{
					// CreateInstance looks for a constructor that takes a single argument. The as
					// cast returns null rather than throwing when the created object is not a
					// Control.
					return Activator.CreateInstance(type, new object[] { argument }) as Control;
				}
			}
		}
		#endregion

		/// <summary>
		/// Disposes all managed resources.
		/// </summary>
		/// <param name="disposing"><b>True</b> to release both managed and unmanaged resources; <b>false</b> to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{			
			// The finally block ensures base.Dispose runs even if disposing the view throws.
			try
			{
				// When disposing is false, no managed objects are touched; only base.Dispose runs.
				if (disposing)
				{					
					if (propertyDialogView != null)
					{
						// The IsDisposed check avoids disposing a view that was already disposed.
						// If disposal raises the view's Disposed event, the handler has already
						// cleared the field, and the assignment below is then harmless.
						if (propertyDialogView.IsDisposed == false)
						{
							propertyDialogView.Dispose();
						}

						propertyDialogView = null;
					}
				}
			}

			finally
			{
				base.Dispose(disposing);
			}
		}
	}
}
