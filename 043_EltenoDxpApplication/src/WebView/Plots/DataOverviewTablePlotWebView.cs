/*
 * Shows a table plot in data overview mode. The layout is built inside a DataOverview containment
 * box sized to the whole view. Marking requests are dropped, the right click prerequisite step
 * does nothing, and replace value bundles always report that closing cannot be prevented.
 */
using System.Text;
using Newtonsoft.Json.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.Visuals.Tables;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.WebView.Plots
{
    internal sealed class DataOverviewTablePlotWebView : TablePlotBaseWebView<TablePlot>
    {
        /// <summary>
        /// Passes false as the base's highlight flag, unlike the other table views shown here,
        /// which pass true.
        /// </summary>
        public DataOverviewTablePlotWebView(TablePlot model)
            : base(model, false)
        {
        }

        public override TablePlotBaseLayoutInternal<TablePlot> CreateLayout(TablePlot model, AsyncRenderingHelper asyncRenderingHelper)
        {
            var dataOverviewBox = Box.CreatePath(Framework.Styles.ContainmentModel.DataOverview, model);
            dataOverviewBox.OuterSize = Size;
            // The box's outer size is set to the view size before the layout uses it; the base's
            // scrollbar width and style box cache are passed along.
            return new DataOverviewColumnPlotLayout(model, asyncRenderingHelper, dataOverviewBox, ScrollbarWidth, StyleBoxCache);
        }

        public override TableModify<TablePlot> CreateModify(TablePlot model, Snapshot<TablePlot> snapshot)
        {
            return new DataOverviewColumnPlotModify(model, CreateLayout, snapshot);
        }

        protected override void InvokeModifyImpl(string method, string args)
        {
            //We currently do not support individual marking of items in overview-mode.
            if (method == "Mark")
            {
                // A "Mark" call returns here without reaching the base; every other method is
                // forwarded.
                return;
            }
            base.InvokeModifyImpl(method, args);
        }

        protected override string GetTableCss(TablePlot snapshotNode)
        {
            StringBuilder css = new StringBuilder();
            // Column and row headers share the header font and cells use the table font; a missing
            // font falls back to FontInfo.Null.
            css.AppendLine(GetTableColumnHeaderFontCss(snapshotNode.TableHeaderFontInfo ?? FontInfo.Null));
            css.AppendLine(GetTableRowHeaderFontCss(snapshotNode.TableHeaderFontInfo ?? FontInfo.Null));
            css.AppendLine(GetTableCellFontCss(snapshotNode.TableFontInfo ?? FontInfo.Null));

            return css.ToString();
        }

        protected override void RightClickPrerequisites()
        {
            // Do nothing
        }

        protected override JsonBundle GetReplaceValuesBundleCore(TablePlot snapshotNode, TableLayoutInternal tableLayout, JsonBundle objArgs, int row, int col)
        {
            JsonBundle bundle = base.GetReplaceValuesBundleCore(snapshotNode, tableLayout, objArgs, row, col);
            // Replaces whatever value the base put in the bundle for this flag.
            bundle["canPreventClose"] = false;
            return bundle;
        }
    }
}
