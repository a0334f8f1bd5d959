/*
 * Supplies the table plot's web view: it builds the layout that renders the table, hands the same
 * layout factory to the modify object, sends a client script that resizes the view to its
 * contents, and adds text-decoration CSS overrides for header and value cells. Layout options
 * follow the export settings when they exist and fixed defaults otherwise.
 */
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Text;
using Elteno.Dxp.Application.Visuals.Tables;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Application.WebView.Plots
{
    /// <summary>
    /// WebView for the TablePlot.
    /// </summary>
    internal sealed class TablePlotWebView : TablePlotBaseWebView<Visuals.TablePlot>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="model">The model.</param>
        public TablePlotWebView(Visuals.TablePlot model) : this(model, true) { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="enableHighlight">Whether to enable highlighting.</param>
        public TablePlotWebView(Visuals.TablePlot model, bool enableHighlight) : base(model, enableHighlight) { }

        /// <inheritdoc/>
        public override TablePlotBaseLayoutInternal<Visuals.TablePlot> CreateLayout(Visuals.TablePlot model, AsyncRenderingHelper asyncRenderingHelper)
        {
            // Without export settings, both header-repeat flags are true and 10000 is passed in
            // the width position where the export viewport width would otherwise go.
            var options = ExportSettings != null
             ? TablePlotLayoutInternal.CreateDefaultLayoutOptions(model, ExportSettings.RepeatColumnHeaders, ExportSettings.RepeatRowHeaders, ExportSettings.ViewportSize.Width)
             : TablePlotLayoutInternal.CreateDefaultLayoutOptions(model, true, true, 10000);

            return new TablePlotLayoutInternal(model, asyncRenderingHelper, ContainerBox, options, StyleBoxCache);
        }

        /// <summary>
        /// Resize the view to fit the contents.
        /// </summary>
        public void ResizeToFit()
        {
            // The {0} placeholder is filled with this view's Id, so the script acts on this view's
            // element only.
            Update("Elteno.Visuals.Table.Plot.resizeToFit('{0}');", Id);
        }

        /// <inheritdoc/>
        public override TableModify<Visuals.TablePlot> CreateModify(Visuals.TablePlot model, Framework.DocumentModel.Snapshot<Visuals.TablePlot> snapshot)
        {
            // CreateLayout is passed as a delegate, so modified tables are laid out with the same
            // option choice as the first render.
            return new TablePlotModify(model, CreateLayout, snapshot);
        }

        /// <inheritdoc/>
        protected override string GetTableCss(Visuals.TablePlot snapshotNode)
        {
            var cssBuilder = new StringBuilder();

            // Header cells take decoration from the header font and value cells from the table
            // font. An unset font falls back to FontInfo.Null.
            cssBuilder.AppendLine(GetTextDecorationOverrideCss(".sf-element-table-cell.sfc-column-header", snapshotNode.TableHeaderFontInfo.GetValueOrDefault(FontInfo.Null)));
            cssBuilder.AppendLine(GetTextDecorationOverrideCss(".sf-element-table-cell.sfc-value-cell", snapshotNode.TableFontInfo.GetValueOrDefault(FontInfo.Null)));

            return cssBuilder.ToString();
        }
    }
}
