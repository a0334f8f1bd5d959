/*
 * Runs the Data Relationships calculation from the ribbon and builds a new page that shows its
 * results. ExecuteCore wraps the whole run in one aggregated transaction shown under a progress
 * dialog. Inside it, it adds a calculation, sets its filtering, applies the stored preferences and
 * executes it. It then marks the output table as linked data, calls ConfigureAnalysis, formats the
 * p-value column and saves the preferences. An exception or a false result from Execute rolls
 * everything back. ConfigureAnalysis adds a page with a detail plot chosen by comparison method,
 * then a sorted table plot of the output with its first row marked.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Calculations.DataRelationships
{
    /// <summary>
    /// Represents the Data Relationships tool in the Calculations (FX) ribbon tab.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class DataRelationshipsTool : Tool<Document>, IFxVisibleTool
    {
        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        internal DataRelationshipsTool()
            : base(LicensedFeatures.DataRelationships)
        {
        }

        string IFxVisibleTool.SvgIconPath => "Images/Application/Fx/icon_data_relationships.svg";

        /// <summary>
        /// Expects an executed calculation: the page title, the table plot's table lookup and every
        /// axis binding come from its results. The output table's name is used both as the page
        /// title and to find that table again by name further down.
        /// </summary>
        internal static void ConfigureAnalysis(DataRelationshipsCalculation calculation)
        {
            string buildTablePlotTitle = calculation.CalculationResults.OutputTable.Name;
            Document document = calculation.CalculationResults.Context.GetAncestor<Document>();
            Page worksheet = null;

            // The active page is read before AddNew, so AutoConfigure of the new worksheet gets
            // the page that was showing before this call, not the new one.
            document.Transactions.ExecuteTransaction(() =>
            {
                Page previousPage = document.PageManager.ActivePage;
                worksheet = document.Pages.AddNew(buildTablePlotTitle);
                worksheet.AutoConfigure(previousPage);
            });

            Visualization newVisualization = null;
            string plotTitle = buildTablePlotTitle;
            string detailsPlotTitle = Localization.Format(Resources.DataRelationshipsDetailsPlotTitle, buildTablePlotTitle);
            // Both linear-regression methods get a scatter plot with a straight-line fit, and only
            // the WithInterceptAndSlope variant shows slope and intercept labels. Anova and
            // KruskalWallis share the box plot and differ only in the title suffix. A method not
            // listed here leaves newVisualization null and plotTitle as the bare table name.
            switch (calculation.CalculationSettings.ComparisonMethod)
            {
                case ComparisonMethod.LinearRegression:
                case ComparisonMethod.LinearRegressionWithInterceptAndSlope:
                    newVisualization = CreateLinearRegressionScatterPlot(calculation, worksheet, detailsPlotTitle, calculation.CalculationSettings.ComparisonMethod == ComparisonMethod.LinearRegressionWithInterceptAndSlope);
                    plotTitle = Localization.Format("{0} ({1})", buildTablePlotTitle, Resources.LinearRegression);
                    break;
                case ComparisonMethod.Anova:
                    newVisualization = CreateBoxPlot(calculation, worksheet, detailsPlotTitle);
                    plotTitle = Localization.Format("{0} ({1})", buildTablePlotTitle, Resources.Anova);
                    break;
                case ComparisonMethod.KruskalWallis:
                    newVisualization = CreateBoxPlot(calculation, worksheet, detailsPlotTitle);
                    plotTitle = Localization.Format("{0} ({1})", buildTablePlotTitle, Resources.KruskalWallis);
                    break;
                case ComparisonMethod.ChiSquare:
                    newVisualization = CreateChiSquarePlot(calculation, worksheet, detailsPlotTitle);
                    plotTitle = Localization.Format("{0} ({1})", buildTablePlotTitle, Resources.ChiSquare);
                    break;
                case ComparisonMethod.Spearman:
                    newVisualization = CreateSpearmanScatterPlot(calculation, worksheet, detailsPlotTitle);
                    plotTitle = Localization.Format("{0} ({1})", buildTablePlotTitle, Resources.Spearman);
                    break;
            }

            // Runs only when a method produced a plot. The visualization's marking is set to the
            // document default, the same marking that the Create methods put on its axis bindings.
            if (newVisualization != null)
            {
                newVisualization.ApplyUserPreferences();
                newVisualization.Data.MarkingReference = document.Data.Markings.DefaultMarkingReference;
            }

            // Spearman gets a second scatter plot next to the raw-value one from the switch. Both
            // of its axes use a RankReal template with average ties, so it plots the ranks that
            // the Spearman coefficient is computed from.
            if (calculation.CalculationSettings.ComparisonMethod == ComparisonMethod.Spearman)
            {
                detailsPlotTitle = Localization.Format(Resources.SpearmanRankDetailsPlotTitle, buildTablePlotTitle);

                newVisualization = CreateScatterPlot(calculation, worksheet, detailsPlotTitle, @"RankReal({0}, ""ties.method=average"")");
                newVisualization.ApplyUserPreferences();
                newVisualization.Data.MarkingReference = document.Data.Markings.DefaultMarkingReference;
            }

            // The table plot finds the output table by looking up the name read at the start in
            // the document's tables, rather than taking the table object directly.
            TablePlot tablePlot = worksheet.Visuals.AddNew<TablePlot>();
            tablePlot.Data.DataTableReference = document.Data.Tables[buildTablePlotTitle];
            tablePlot.ApplyUserPreferences();
            tablePlot.AutoConfigure();
            tablePlot.Title = plotTitle;
            // Sort keys are added in order: the p-value, ascending, is added first when the
            // results have that column. The switch below then appends one or two descending
            // statistic keys, each only if its column exists.
            if (calculation.CalculationResults.TryGetColumn(Measure.PValue, out DataColumn dataColumn))
            {
                tablePlot.SortInfos.Add(dataColumn, TablePlotColumnSortMode.Ascending);
            }

            // Linear regression and Spearman add R squared. Anova adds the F statistic.
            // Kruskal-Wallis adds H, then degrees of freedom. Chi-square adds the chi-square
            // statistic, then degrees of freedom. Any other method leaves the p-value as the only
            // key.
            switch (calculation.CalculationSettings.ComparisonMethod)
            {
                case ComparisonMethod.LinearRegression:
                case ComparisonMethod.Spearman:
                case ComparisonMethod.LinearRegressionWithInterceptAndSlope:
                    if (calculation.CalculationResults.TryGetColumn(Measure.RSq, out dataColumn))
                    {
                        tablePlot.SortInfos.Add(dataColumn, TablePlotColumnSortMode.Descending);
                    }
                    break;
                case ComparisonMethod.Anova:
                    if (calculation.CalculationResults.TryGetColumn(Measure.FStat, out dataColumn))
                    {
                        tablePlot.SortInfos.Add(dataColumn, TablePlotColumnSortMode.Descending);
                    }
                    break;
                case ComparisonMethod.KruskalWallis:
                    if (calculation.CalculationResults.TryGetColumn(Measure.HStat, out dataColumn))
                    {
                        tablePlot.SortInfos.Add(dataColumn, TablePlotColumnSortMode.Descending);
                    }

                    if (calculation.CalculationResults.TryGetColumn(Measure.Df, out dataColumn))
                    {
                        tablePlot.SortInfos.Add(dataColumn, TablePlotColumnSortMode.Descending);
                    }
                    break;
                case ComparisonMethod.ChiSquare:
                    if (calculation.CalculationResults.TryGetColumn(Measure.Chi2Stat, out dataColumn))
                    {
                        tablePlot.SortInfos.Add(dataColumn, TablePlotColumnSortMode.Descending);
                    }

                    if (calculation.CalculationResults.TryGetColumn(Measure.Df, out dataColumn))
                    {
                        tablePlot.SortInfos.Add(dataColumn, TablePlotColumnSortMode.Descending);
                    }
                    break;
            }

            int rows = tablePlot.DataConfiguration.DataTable.RowCount;

            // Marks one row, and only when the view is a hierarchical view, the table is not empty
            // and the view has a "__RowId__" column. The row id found at view position 0 becomes
            // the index to mark. For example, with rows = 5 and a stored id of 3, the IndexSet
            // holds 5 entries with only index 3 set. That selection replaces the table plot's
            // marking on its data table.
            if (tablePlot.PlotDataModel.View is DataView2WithHierarchies view
                && rows > 0
                && view.TryGetColumn("__RowId__", out IDataColumn rowIdColumn))
            {
                // Reads a single value, so the slow per-value accessor is used once; the value is
                // cast to int for use as an index.
                int firstRId = (int)rowIdColumn.RowValues.GetValue_POOR_PERFORMANCE(0).ValidValue;
                IndexSet rowsToHighlight = new IndexSet(rows, false);
                if (rows > 0)
                {
                    rowsToHighlight[firstRId] = true;

                    tablePlot.DataConfiguration.Marking.SetSelection(new RowSelection(rowsToHighlight), tablePlot.DataConfiguration.DataTable);
                }
            }
        }

        internal override string MenuText => Resources.DataRelationships_MenuItemText;

        internal override ushort MenuPriority => 1;

        /// <inheritdoc/>
        protected override void ExecuteCore(Document document)
        {
            // Calculation creation, save-settings changes, the new page and all of its plots are
            // collected under this handle. The finally block commits them only when successful was
            // set, and otherwise rolls them all back.
            AggregatedTransactionHandle aggrTransaction = document.BeginAggregatedTransaction("Executing Data Relationships Calculation");
            bool successful = false;

            try
            {
                document.Context.GetService<ProgressService>().ExecuteWithProgress(Resources.DataRelationships_ProgressTitle, Resources.DataRelationshipsProgressDescription, () =>
                {
                    DataRelationshipsCalculation execution = document.Calculations.AddNew<DataRelationshipsCalculation>();

                    // Set the filtering for the calculation
                    execution.CalculationSettings.DataFilteringSelectionReference = document.ActiveFilteringSelectionReference ?? document.Data.Filterings.DefaultFilteringReference;
                    // Runs after the filtering reference is assigned, so stored preferences are
                    // applied to a calculation that already has its filtering set.
                    execution.CalculationSettings.ApplyPreferences();

                    // A false result throws ProgressCanceledException. successful then stays false
                    // and the finally block rolls back the calculation added above.
                    if (execution.Execute())
                    {
                        ProgressService.CurrentProgress.ExecuteSubtask(Resources.DataRelationshipsProgressCreatingAnalysis, delegate ()
                        {
                            execution.CalculationResults.Transactions.ExecuteTransaction(() =>
                            {
                                // If the output table is new, make sure it is set to "linked" in the save settings
                                DataTable outputTable = execution.CalculationResults.OutputTable;
                                if (outputTable != null)
                                {
                                    // A table with no save-settings entry gets a new one that uses
                                    // linked data and does not reuse settings without prompting.
                                    // An existing entry only has UseLinkedData switched on, and
                                    // its other settings are kept.
                                    if (!document.Data.SaveSettings.TryGetDataTableSettings(outputTable.Id, out DataTableSaveSettings saveSettings))
                                    {
                                        document.Data.SaveSettings.DataTableSettings.Add(new DataTableSaveSettings(outputTable, useLinkedData: true, reuseSettingsWithoutPrompting: false));
                                    }
                                    else
                                    {
                                        saveSettings.UseLinkedData = true;
                                    }
                                }

                                // The page and plots are built first, then the p-value formatter
                                // is replaced. Both steps run in the same results transaction.
                                ConfigureAnalysis(execution);
                                SetPValueColumnFormatter(execution.CalculationResults);
                            });
                        });

                        // Preferences are saved only after Execute returned true and the analysis
                        // subtask finished without throwing.
                        execution.CalculationSettings.SavePreferences();
                        successful = true;
                    }
                    else
                    {
                        throw new ProgressCanceledException();
                    }
                });
            }
            finally
            {
                if (successful)
                {
                    aggrTransaction.Commit();
                }
                else
                {
                    aggrTransaction.Rollback();
                }
            }
        }

        /// <inheritdoc/>
        protected override bool IsEnabledCore(Document document)
        {
            // Enabled while at least one table is not external; an empty table collection gives
            // false.
            return document.Data.Tables.Any(t => !t.IsExternal);
        }

        /// <inheritdoc/>
        Trigger IFxVisibleTool.GetEnabledTrigger(Document document)
        {
            // Matches the condition in IsEnabledCore: it fires when tables are added or removed,
            // and when any table's IsExternal property changes.
            return Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(document.Data.Tables, DataTableCollection.PropertyNames.Items),
                Trigger.CreateSubTreeTrigger(document.Data.Tables, typeof(DataTable), DataTable.PropertyNames.IsExternal));
        }

        /// <summary>
        /// AutoConfigure runs before the axis bindings are replaced, so the explicit bindings take
        /// over. X holds the results' X column, used for grouping, and Y holds the results' Y
        /// column. A binding is still created and given the default marking when its column is
        /// missing.
        /// </summary>
        private static BoxPlot CreateBoxPlot(DataRelationshipsCalculation calc, Page page, string plotTitle)
        {
            DataMarkingSelection markingReference = calc.Context.GetService<Document>().Data.Markings.DefaultMarkingReference;

            BoxPlot boxPlot = page.Visuals.AddNew<BoxPlot>();
            boxPlot.Title = plotTitle;
            boxPlot.Data.DataTableReference = calc.CalculationSettings.SourceDataTable;
            boxPlot.AutoConfigure();

            AxisBinding xAxisBinding = new AxisBinding();
            boxPlot.XAxis.Binding = xAxisBinding;

            if (calc.CalculationResults.TryGetColumn(Measure.X, out DataColumn column))
            {
                xAxisBinding.ColumnReference = column;
            }

            xAxisBinding.MarkingReference = markingReference;

            AxisBinding yAxisBinding = new AxisBinding();
            boxPlot.YAxis.Binding = yAxisBinding;

            if (calc.CalculationResults.TryGetColumn(Measure.Y, out column))
            {
                yAxisBinding.ColumnReference = column;
            }

            yAxisBinding.MarkingReference = markingReference;

            return boxPlot;
        }

        /// <summary>
        /// The X column goes on the column axis and the Y column on the row axis. Each cell shows a
        /// continuous row count with continuous color, which is the contingency table of counts
        /// behind the chi-square test.
        /// </summary>
        private static CrossTablePlot CreateChiSquarePlot(DataRelationshipsCalculation calculation, Page page, string plotTitle)
        {
            DataMarkingSelection markingReference = calculation.Context.GetService<Document>().Data.Markings.DefaultMarkingReference;

            CrossTablePlot crossTablePlot = page.Visuals.AddNew<CrossTablePlot>();
            crossTablePlot.Title = plotTitle;
            crossTablePlot.Data.DataTableReference = calculation.CalculationSettings.SourceDataTable;
            crossTablePlot.ColumnAxis.Binding = new AxisBinding();

            if (calculation.CalculationResults.TryGetColumn(Measure.X, out DataColumn column))
            {
                crossTablePlot.ColumnAxis.Binding.ColumnReference = column;
            }

            crossTablePlot.ColumnAxis.Binding.MarkingReference = markingReference;
            crossTablePlot.RowAxis.Binding = new AxisBinding();

            if (calculation.CalculationResults.TryGetColumn(Measure.Y, out column))
            {
                crossTablePlot.RowAxis.Binding.ColumnReference = column;
            }

            crossTablePlot.RowAxis.Binding.MarkingReference = markingReference;
            crossTablePlot.MeasureAxis.PlotExpression = PlotExpressionParsed.RowCountContinuous;
            crossTablePlot.ShowContinuousColor = true;

            return crossTablePlot;
        }

        /// <summary>
        /// Builds a plain scatter plot and adds a straight-line fit. When the flag is set, only the
        /// first curve's details whose context is a CurveExpressionWithValuesReferenceItemDetail
        /// are shown in the label.
        /// </summary>
        private static ScatterPlot CreateLinearRegressionScatterPlot(DataRelationshipsCalculation calculation, Page page, string plotTitle, bool showSlopeAndInterceptLabel)
        {
            ScatterPlot scatterPlot = CreateScatterPlot(calculation, page, plotTitle, "");

            var model = scatterPlot.FittingModels.AddNew<Visuals.FittingModels.StraightLineFittingModel>();

            if (showSlopeAndInterceptLabel)
            {
                foreach (var item in model.Curves.First().Details.Where(d => d.Context is Visuals.FittingModels.CurveExpressionWithValuesReferenceItemDetail))
                {
                    item.ShowInLabel = true;
                }
            }

            return scatterPlot;
        }

        /// <summary>
        /// Markers are split by row number, so each row gets its own marker. Both axes are
        /// continuous, allow only one marking and use the given template. An empty template plots
        /// raw values, while the Spearman rank plot passes a RankReal template. Axis columns that
        /// are missing leave that binding without a column.
        /// </summary>
        private static ScatterPlot CreateScatterPlot(DataRelationshipsCalculation calc, Page page, string plotTitle, string bindingExpression)
        {
            DataMarkingSelection markingReference = calc.Context.GetService<Document>().Data.Markings.DefaultMarkingReference;

            ScatterPlot scatterPlot = page.Visuals.AddNew<ScatterPlot>();
            scatterPlot.Title = plotTitle;
            scatterPlot.Data.DataTableReference = calc.CalculationSettings.SourceDataTable;
            scatterPlot.Data.DataTableLegendItem.Visible = true;
            scatterPlot.MarkerByAxis.PlotExpression = PlotExpressionParsed.RowNumberCategorical;

            AxisBinding xAxis = new AxisBinding();
            if (calc.CalculationResults.TryGetColumn(Measure.X, out DataColumn column))
            {
                xAxis.ColumnReference = column;
            }

            xAxis.MarkingReference = markingReference;
            xAxis.MultipleMarkingsAllowed = false;
            xAxis.ExpressionTemplate = bindingExpression;

            AxisBinding yAxis = new AxisBinding();
            if (calc.CalculationResults.TryGetColumn(Measure.Y, out column))
            {
                yAxis.ColumnReference = column;
            }

            yAxis.MarkingReference = markingReference;
            yAxis.MultipleMarkingsAllowed = false;
            yAxis.ExpressionTemplate = bindingExpression;

            scatterPlot.XAxis.AxisMode = AxisMode.Continuous;
            scatterPlot.XAxis.Binding = xAxis;
            scatterPlot.YAxis.AxisMode = AxisMode.Continuous;
            scatterPlot.YAxis.Binding = yAxis;

            return scatterPlot;
        }

        /// <summary>
        /// Identical to the plain raw-value scatter plot; the empty template means no rank
        /// transform.
        /// </summary>
        private static ScatterPlot CreateSpearmanScatterPlot(DataRelationshipsCalculation calculation, Page page, string plotTitle)
        {
            return CreateScatterPlot(calculation, page, plotTitle, "");
        }

        /// <summary>
        /// Acts only when the p-value column exists and its formatter is a RealNumberFormatter;
        /// otherwise the column is left unchanged. A clone is changed rather than the shared
        /// instance. It is set to scientific notation with 2 decimal digits, for example 0.000123
        /// with two decimals, and stored read-only.
        /// </summary>
        private static void SetPValueColumnFormatter(DataRelationshipsCalculationResults results)
        {
            if (results.TryGetColumn(Measure.PValue, out DataColumn column))
            {
                RealNumberFormatter formatter = column.Properties.Formatter as RealNumberFormatter;
                if (formatter != null)
                {
                    formatter = (RealNumberFormatter)formatter.Clone();

                    formatter.Category = NumberFormatCategory.Scientific;
                    formatter.DecimalDigits = 2;

                    column.Properties.Formatter = formatter.AsReadOnly();
                }
            }
        }
    }
}
