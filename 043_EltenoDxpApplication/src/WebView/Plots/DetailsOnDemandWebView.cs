/*
 * Shows the details on demand table. The model builds its own layout and is given export options
 * only during an export. The view keeps highlighted rows visible and styles only the column
 * headers and cells.
 */
using System.Drawing;
using System.Text;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.Visuals.Tables;
using Elteno.Dxp.Data;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.WebView.Plots
{
    internal sealed class DetailsOnDemandWebView : TablePlotBaseWebView<DetailsOnDemandTablePlot>
    {
        public DetailsOnDemandWebView(DetailsOnDemandTablePlot model)
            : base(model, true)
        {
        }
        protected override bool EnsureVisibleHighlight
        {
            // Always true, so a highlighted row in this table is kept in view.
            get { return true; }
        }

        public override TableModify<DetailsOnDemandTablePlot> CreateModify(DetailsOnDemandTablePlot model, Snapshot<DetailsOnDemandTablePlot> snapshot)
        {
            return new DetailsTableModify(model, CreateLayout, snapshot);
        }

        public override TablePlotBaseLayoutInternal<DetailsOnDemandTablePlot> CreateLayout(DetailsOnDemandTablePlot model, AsyncRenderingHelper asyncRenderingHelper)
        {
            // Outside an export no options are built and null is passed, which leaves the defaults
            // to the model's layout code.
            TableLayoutOptions tableLayoutOptions =
                ExportSettings != null
                    ? DetailsTableLayoutInternal.CreateDefaultLayoutOptions(model, ExportSettings.RepeatColumnHeaders,
                        ExportSettings.RepeatRowHeaders,
                        ExportSettings.ViewportSize.Width)
                    : null;

            DetailsTableLayoutInternal layout = model.CreateLayoutInternal(asyncRenderingHelper, tableLayoutOptions);

            // A null layout fails the consistency check with "No details layout." before it
            // reaches the next line.
            ConsistencyChecker.Validate(layout != null, "No details layout.");

            // Example: a 500 by 300 view with a 17 pixel scrollbar gives a suggested size of 483
            // by 300, leaving room for the vertical scrollbar.
            layout.SuggestedSize = new Size(Size.Width - ScrollbarWidth, Size.Height);

            return layout;
        }

        protected override string GetTableCss(DetailsOnDemandTablePlot snapshotNode)
        {
            StringBuilder css = new StringBuilder();
            css.AppendLine(GetTableColumnHeaderFontCss(snapshotNode.TableHeaderFontInfo ?? FontInfo.Null));
            css.AppendLine(GetTableCellFontCss(snapshotNode.TableFontInfo ?? FontInfo.Null));
            return css.ToString();
        }
    }
}
