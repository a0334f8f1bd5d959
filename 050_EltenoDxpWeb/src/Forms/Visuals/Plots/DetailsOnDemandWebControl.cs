using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.Visuals.Tables;
using Elteno.Dxp.Application.WebView.Json;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Data.Export;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Framework.DropDownMenu;
using Elteno.Dxp.Web.HtmlControls;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
    /// <summary>
    /// A panel used to show details on demand in web views.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class DetailsOnDemandWebControl : PanelWebControl, IWebExportable
    {
        private readonly DetailsOnDemandPanel detailsOnDemandPanel;
        private readonly Dictionary<string, DropDownMenuItem> contextMenuItemDictionary = new Dictionary<string, DropDownMenuItem>();
        private DetailsOnDemandWebViewControl detailsOnDemandWebViewControl;
        
        public DetailsOnDemandWebControl(DetailsOnDemandPanel detailsOnDemandPanel) : base(detailsOnDemandPanel)
        {
            this.detailsOnDemandPanel = detailsOnDemandPanel;
            var document = detailsOnDemandPanel.Context.GetService<Document>();

            // A change of active table plot, or of the related data table indicator setting,
            // rebuilds all child controls.
            EventManager.AddEventHandler(() =>
            {
                CreateControls();
                InvalidateContent();
            }, Trigger.CreatePropertyTrigger(this.detailsOnDemandPanel, DetailsOnDemandPanel.PropertyNames.ActivePlotReference), Trigger.CreatePropertyTrigger(document.StyleManager, StyleManager.PropertyNames.ShowRelatedDataTablesIndicators));
        }

        #region IWebExportable Members

        /// <summary>
        /// Gets the active t able plot, used when exporting
        /// </summary>
        /// <returns>the active table plot</returns>
        public IExportableTabularVisualization GetIExportableTabularVisualization()
        {
            return detailsOnDemandPanel.ActiveTablePlot;
        }

        /// <summary>
        /// Exports the details on demand panel
        /// </summary>
        /// <param name="exportStream">the stream to save the data in</param>
        /// <param name="arguments">the arguments from the webpage request</param>
        void IWebExportable.Export(Stream exportStream, string arguments)
        {
            // Exports always use the spreadsheet writer; the third argument is true only for the
            // invariant export.
            IExportableTabularVisualization visualization = detailsOnDemandPanel.ActiveTablePlot;

            if (visualization == null)
            {
                throw ExceptionHelper.InvalidOperation("Nothing to export.");
            }

            switch (arguments)
            {
                case "ExportFormatted":
                    visualization.ExportDataByTypeIdentifier(DataWriterTypeIdentifiers.SpreadsheetDataWriter, exportStream, false, false);
                    break;

                case "ExportInvariant":
                    visualization.ExportDataByTypeIdentifier(DataWriterTypeIdentifiers.SpreadsheetDataWriter, exportStream, true, false);
                    break;

                default:
                    throw ExceptionHelper.Argument("Unknown argument '{0}'.", arguments);
            }
        }

        #endregion

        internal override void AttachChildren()
        {
            base.AttachChildren();
            CreateControls();
        }

        /// <summary>
        /// Applies certain actions on the  details on demand panel, example displaying
        /// the context menu
        /// </summary>
        /// <param name="callbackIdentifier">the id of the callback</param>
        /// <param name="arguments">the arguments for the request</param>
        /// <returns>true if the action was handled</returns>
        protected override bool ApplyActionCore(string callbackIdentifier, string arguments)
        {
            if ("ShowContextMenu".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                var point = JsonBase<JsonPoint>.Deserialize(arguments);
                ShowContextMenu(point);
                return true;
            }

            if ("DropDownMenuItemClicked".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                // An identifier that is not in the dictionary throws here; the dictionary only
                // holds items from the last context menu that was built.
                if (contextMenuItemDictionary[arguments].OnClicked())
                {
                    return true;
                }
            }

            return base.ApplyActionCore(callbackIdentifier, arguments);
        }

        protected override Box CreateBoxCore(Box parentBox)
        {
            return new WebControlBox(ContainmentModel.Panel, this, parentBox, new[] { "details-on-demand" });
        }

        protected override void GetContentInitializationScripts(ScriptChanges scripts)
        {
            base.GetContentInitializationScripts(scripts);
            
            // The right-click menu is bound only outside professional mode and mobile touch.
            if(!IsProfessional && !IsMobileTouch)
            {
                scripts.Add(new ScriptChange("Elteno.Visuals.PlotContextMenu.bindDodRightClick('{0}');", Id));
            }
        }

        /// <summary>
        /// Creates the context menu item in the details on demand panel
        /// </summary>
        /// <param name="point">the point the click occurred</param>
        private void CreateContextMenuItems(Point point)
        {
            // The menu is rebuilt on every right click, so items from an earlier menu are dropped
            // first.
            contextMenuItemDictionary.Clear();
            var visualization = detailsOnDemandPanel.ActiveTablePlot;

            if (visualization == null)
            {
                return;
            }

            var webView = detailsOnDemandWebViewControl.View;
            // The layout is captured once and shared by the applicability check and the click
            // action, so the row and column refer to the same layout.
            var tableLayout = webView.CreateLayout(visualization);

            int row;
            int column;

            if (IsReplaceValueApplicable(point, tableLayout, out row, out column))
            {
                Action clickAction = () =>
                {
                    // The click point is recalculated relative to the view's bounds when the item
                    // is clicked.
                    var adjustedPoint = GetPointAdjustedForMargins(point);
                    var scriptCode = webView.GenerateReplaceValuesScriptForViewportPoint(adjustedPoint, visualization, tableLayout, row, column);
                    EnqueueScript("ReplaceValues", builder => builder.Append(scriptCode));
                };

                var replaceValueMenuItem = new ReplaceValueDropDownMenuItem(clickAction);
                replaceValueMenuItem.Enabled = true;
                contextMenuItemDictionary.Add(replaceValueMenuItem.Identifier, replaceValueMenuItem);
            }

            // Export items need both the export license and an active plot with data export
            // enabled, and never appear on mobile touch.
            if (this.GetService<LicenseManager>().IsEnabled(LicensedFeatures.ExportData))
            {
                IExportableTabularVisualization exportable = detailsOnDemandPanel.ActiveTablePlot;

                if (exportable != null && exportable.EnableDataExport && !IsMobileTouch)
                {
                    var webAnalysis = this.GetService<IWebAnalysis>();

                    // The identifiers "ExportFormatted" and "ExportInvariant" match the arguments
                    // that Export accepts.
                    var exportTableMenuItem = new ExportTableDropDownMenuItem("ExportFormatted", WebControlResources.DropDownMenuExportTable, webAnalysis, this);
                    exportTableMenuItem.EnqueueScriptChange += ExportTableItemEnqueueScriptChange;

                    contextMenuItemDictionary.Add(exportTableMenuItem.Identifier, exportTableMenuItem);

                    var exportTableNoFormattingMenuItem = new ExportTableDropDownMenuItem("ExportInvariant", WebControlResources.DropDownMenuExportTableNoFormatting, webAnalysis, this);
                    exportTableNoFormattingMenuItem.EnqueueScriptChange += ExportTableItemEnqueueScriptChange;

                    contextMenuItemDictionary.Add(exportTableNoFormattingMenuItem.Identifier, exportTableNoFormattingMenuItem);
                }
            }
        }

        /// <summary>
        /// Determines whether a replace action is applicable for a location in the table
        /// </summary>
        /// <param name="point">the mouse point in the data grid</param>
        /// <param name="tableLayout">the layout for the data grid</param>
        /// <param name="row">the row</param>
        /// <param name="column">the column</param>
        /// <returns>true if replace value is applicable to the location</returns>
        bool IsReplaceValueApplicable(Point point, TableLayoutInternal tableLayout, out int row, out int column)
        {
            // Row and column stay at -1 unless every check passes.
            row = -1;
            column = -1;

            // Replacing values needs the layout to allow it and author mode; column headers and
            // non-editable cells are refused below.
            if (!tableLayout.Options.AllowReplaceValues || !IsInAuthorMode)
            {
                return false;
            }

            var cellAtPoint = GetCellAtPoint(point);

            if (cellAtPoint == null || cellAtPoint.CellType == TableCellType.Header)
            {
                return false;
            }

            row = cellAtPoint.RowIndex;
            column = cellAtPoint.ColumnIndex;

            if (!tableLayout.IsCellEditable(row, column))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets a point adjusted for the margins in the details on demand web view control
        /// </summary>
        /// <param name="point">the point to adjust</param>
        /// <returns></returns>
        private Point GetPointAdjustedForMargins(Point point)
        {
            var bounds = detailsOnDemandWebViewControl.Bounds;
            // For example, a click at (120, 80) with view bounds at (10, 30) becomes (110, 50) in
            // view coordinates.
            return new Point(point.X - bounds.X, point.Y - bounds.Y);
        }

        /// <summary>
        /// Gets the cell at a point
        /// </summary>
        /// <param name="point">the point</param>
        /// <returns></returns>
        private TableCell GetCellAtPoint(Point point)
        {
            // An empty point, meaning (0, 0), is treated as no cell.
            if (point.IsEmpty)
            {
                return null;
            }
 
            var adjustedPoint = GetPointAdjustedForMargins(point);

            return detailsOnDemandWebViewControl.View.GetCellAtPoint(new Point(adjustedPoint.X, adjustedPoint.Y));
        }

        /// <summary>
        /// Creates all the controls associated with the details on demand panel
        /// </summary>
        private void CreateControls()
        {
            // Old children are disposed before the rebuild, so the header, stripe and view are
            // never duplicated.
            DisposeChildren();

            AddControl(new DetailsOnDemandPanelHeaderWebControl(detailsOnDemandPanel), DockStyle.Top);

            if (detailsOnDemandPanel.ActiveTablePlot != null)
            {
                var document = detailsOnDemandPanel.Context.GetService<Document>();

                // The color stripe is added only when indicators are on and there is more than one
                // data table.
                if (document.StyleManager.ShowRelatedDataTablesIndicators && document.Data.Tables.Count > 1)
                {
                    var stripeColor = detailsOnDemandPanel.ActiveTablePlot.Data.DataTableReference.Properties.Color;

                    AddControl(new DetailsOnDemandBackgroundStripeWebControl(stripeColor), DockStyle.Left);
                }

                // The view control is created only when there is an active plot, so the context
                // menu code relies on one existing.
                detailsOnDemandWebViewControl = new DetailsOnDemandWebViewControl(detailsOnDemandPanel.ActiveTablePlot);
                
                AddControl(detailsOnDemandWebViewControl, DockStyle.Fill);
            }
        }

        /// <summary>
        /// Gets the export string command
        /// </summary>
        /// <param name="sender">sender of the object</param>
        /// <param name="script">the script</param>
        private void ExportTableItemEnqueueScriptChange(object sender, string script)
        {
            EnqueueScript("Open", sb => sb.Append(script));
        }

        /// <summary>
        /// Shows the context menu in the details on demand panel.
        /// </summary>
        /// <param name="point">the point the user put the mouse at</param>
        void ShowContextMenu(JsonPoint point)
        {
            CreateContextMenuItems((Point)point);
            // Items are created before the script is queued, because the script serializes the
            // current dictionary.
            EnqueueScript(Id, sb => sb.AppendFormat("Elteno.Controls.DropDownMenu.initialize('{0}', {1}, {2});", Id, DropDownMenuItem.ToJson(contextMenuItemDictionary.Values), point));
        }

        /// <summary>
        /// A colored stripe showing the color of the data table of the active table plot
        /// </summary>
        private class DetailsOnDemandBackgroundStripeWebControl : WebControlBase
        {
            private readonly Color stripeColor;
            public DetailsOnDemandBackgroundStripeWebControl(Color stripeColor)
            {
                this.stripeColor = stripeColor;
            }

            internal override Size GetPreferredInnerSize(Size proposedInnerSize)
            {
                // The stripe is a fixed 6 pixels wide and takes the full proposed height.
                return new Size(6, proposedInnerSize.Height);
            }

            protected override HtmlDiv GetContent()
            {
                var div = base.GetContent();
                div.AddClass("DetailsOnDemandTableIndicator");
                div.Style[HtmlTextWriterStyle.BackgroundColor] = ColorTranslator.ToHtml(stripeColor);
                return div;
            }
        }

        /// <summary>
        /// Default details on demand header with a predefined text
        /// </summary>
        private class DetailsOnDemandPanelHeaderWebControl : PanelHeaderWebControl
        {
            public DetailsOnDemandPanelHeaderWebControl(DetailsOnDemandPanel detailsOnDemandPanel) : base(detailsOnDemandPanel, Elteno.Dxp.Application.Properties.Resources.DetailsOnDemandTitle) { }
        }
    }
}
