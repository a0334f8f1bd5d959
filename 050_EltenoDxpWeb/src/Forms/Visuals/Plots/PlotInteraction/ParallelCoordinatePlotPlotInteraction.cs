/*
 * Adds parallel-coordinate-plot options to the shared plot interaction. On the right scale these
 * are marker labels and number formatting, and on the bottom scale a column selector. Settings are
 * built from whichever node was picked. Incoming changes are handled by property name before the
 * base class's common handling. Formatting goes through the single adapter that
 * FormattingWebAdapter returns for the plot, and the same adapter is wrapped in one-element lists
 * wherever list-based helpers need it.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots.PlotInteraction
{
    /// <summary>
    /// Represents specific plot interaction with a parallel coordinate plot.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ParallelCoordinatePlotPlotInteraction : PlotInteractionBase<ParallelCoordinatePlot>
    {
        /// <summary>
        /// The column selector view is supplied by the caller. Its settings are embedded only when
        /// the picked area is the plot's bottom scale.
        /// </summary>
        readonly SelectColumnsWebView selectColumnsView;

        internal ParallelCoordinatePlotPlotInteraction(ParallelCoordinatePlot visualization, Dxp.Application.Visuals.Components.Plot2dPickInfo pickInfo, FormattingWebControl formattingWebControl, SelectColumnsWebView selectColumnsView)
            : base(visualization, pickInfo, formattingWebControl)
        {
            this.selectColumnsView = selectColumnsView;
        }

        /// <summary>
        /// Returning true stops the base ApplyChanges from also applying its gridline, label and
        /// reversed handling.
        /// </summary>
        protected override bool ApplyChangesCore(string property, JsonBundle args)
        {
            if ("showMarkerLabels".Equals(property, StringComparison.Ordinal))
            {
                // Both changes run in one transaction. Label visibility is set to Marked whether
                // marker labels are turned on or off.
                LivePlot.Transactions.ExecuteTransaction(() =>
                {
                    LivePlot.ShowMarkerLabels = args.GetBool("value", false);
                    LivePlot.LabelVisibility = LabelVisibility.Marked;
                });

                return true;
            }

            else if ("formatting".Equals(property, StringComparison.Ordinal))
            {
                string type = args.GetString("value", null);
                FormattingWebAdapter adapter = FormattingWebAdapter.GetPcpFormattingAdapter(LivePlot);

                // Without an adapter the request still counts as handled, and nothing changes.
                if (adapter == null)
                {
                    return true;
                }

                Dxp.Data.DataType dataType = adapter.DataType;

                List<FormattingWebAdapter> adapters = new List<FormattingWebAdapter> { adapter };

                FormattingWebAdapter.ApplyFormattingOption(LivePlot, type, FormattingControl, adapters, dataType);

                return true;
            }
            else if ("showFormattingSettings".Equals(property, StringComparison.Ordinal))
            {
                // The plot is captured as the formatting node, so the dialog callback updates this
                // plot later.
                var formattingNode = LivePlot;
                var adapter = FormattingWebAdapter.GetPcpFormattingAdapter(LivePlot);

                if (adapter != null && adapter.Formatter != null)
                {
                    List<string> columnNames = new List<string> { adapter.Name };
                    Dxp.Data.Formatters.DataFormatterBase formatter = adapter.Formatter as Dxp.Data.Formatters.DataFormatterBase;

                    var formattingType = adapter.DataType.GetFormattingType();
                    // The full dialog opens when the data type has a formatting type and either
                    // that type is not Number or the current formatter is a NumberFormatter. A
                    // Number column with any other formatter gets the no-formatting dialog
                    // instead.
                    if (formattingType.HasValue &&
                        (formattingType != Dxp.Data.Formatters.FormattingTypes.Number || formatter is Dxp.Data.Formatters.NumberFormatter))
                    {
                        // When the dialog raises the callback, the formatter now held by the
                        // formatting control is written back for the adapter's single column name.
                        EventHandler callback = (that, args2) =>
                        {
                            FormattingWebAdapter.UpdateFormatter(formattingNode, columnNames, FormattingControl.Formatter);
                        };

                        FormattingControl.InitializeFormattingDialog(formattingNode, callback, formatter, formattingType.Value, adapter.DataType);
                    }
                    else
                    {
                        FormattingControl.InitializeNoFormattingDialog(formattingNode);
                    }
                }

                return true;
            }

            return base.ApplyChangesCore(property, args);
        }

        protected override void CreateSettingsCore(JsonBundle bundle)
        {
            // Both conditions are checked independently. The right scale gets marker-label and
            // formatting settings, and the bottom scale gets the column selector.
            if (LivePlot.RightScale == Scale)
            {
                bundle["showMarkerLabels"] = LivePlot.ShowMarkerLabels;

                AddFormattingSettings(bundle);
            }
            if (LivePlot.BottomScale == PlotArea)
            {
                bundle.Add("showColumnSelector", true);
                bundle.Add("selectColumnsSetting", selectColumnsView.CreateSettings());
            }
        }

        private void AddFormattingSettings(JsonBundle bundle)
        {
            var adapter = FormattingWebAdapter.GetPcpFormattingAdapter(LivePlot);
            if (adapter == null)
            {
                return;
            }

            // The flag sent to the client comes from CanShowFormattingSettings(false) on the
            // adapter.
            bundle["showFormattingSettings"] = adapter.CanShowFormattingSettings(false);

            var formatting = new JsonBundle();
            var columns = new List<string> { adapter.Name };
            var adapters = new List<FormattingWebAdapter> { adapter };

            // The formatting menu lists the options for the adapter's one column, and its text
            // shows the current formatting.
            formatting["items"] = FormattingWebAdapter.GetFormattingItems(adapters, columns);
            formatting["text"] = adapter.GetFormattingText();

            bundle["formatting"] = formatting;
        }

    }
}
