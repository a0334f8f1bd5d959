using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Json;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.WebView.Export;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms;
using Elteno.Dxp.Web.Forms.Visuals;
using Elteno.Dxp.Web.Forms.Visuals.LegendView;
using Elteno.Dxp.Application.WebView;


namespace Elteno.Dxp.Web.Export
{
    /// <summary>
    /// Handles the layout and addition of child web views for visualizations.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal abstract class VisualizationExportView<TVisualization> : NestingWebView<TVisualization>, IVisualContentExportView where TVisualization : Visualization
    {
        private class AxisTrayArea
        {
            public Elteno.Dxp.Framework.DocumentModel.DocumentNodeHandle ModelHandle { get; set; }
            public AxisTrayWebView View { get; set; }
            public Rectangle Bounds { get; set; }
            public DockStyle DockStyle { get; set; }
            public bool Visible { get; set; }

            public FontInfo? GetFontOverride()
            {
                if (View == null)
                {
                    return null;
                }
                return (View.Model as Axis)?.TitleFontInfo;
            }
        }

        private VerticalLegendWebView legendWebView;
        private HorizontalLegendWebView horizontalLegendWebView;
        private Rectangle canvasBounds;
        private Elteno.Dxp.Application.WebView.Export.ICanvasExportView canvasWebView;
        private Rectangle legendBounds;
        private Rectangle horizontalLegendBounds;
        private Rectangle descriptionBounds;

        private readonly List<AxisTrayArea> axisTrayAreas = new List<AxisTrayArea>();

        private bool showLegend;
        private bool showHorizontalLegend;

        /// <summary>
        /// Initializes a new instance of the <see cref="VisualizationExportView{TVisualization}" /> class.
        /// </summary>
        /// <param name="model">The visualization that is base for this view.</param>
        protected VisualizationExportView(TVisualization model)
            : base(model)
        {
            // Legend choice waits until AddChildren supplies the export settings, so legend child
            // views exist only after that call. Layout and GetLayout treat a null legend view as
            // having no legend.
            AddChildrenAction(exportSettings =>
            {
                if (exportSettings.Exported == ExportSettings.WhatToExport.DetailsOnDemand)
                {
                    // In a details-on-demand export, a missing ShowLegend setting counts as false,
                    // and both legends follow the same flag.
                    showLegend = exportSettings.DetailsOnDemandSettings.ShowLegend.GetValueOrDefault();
                    showHorizontalLegend = showLegend;
                }
                else
                {
                    // In an active-visualization export, the settings override the document only
                    // when ShowLegend has a value. Otherwise each legend keeps the model's own
                    // visibility.
                    if (exportSettings.Exported == ExportSettings.WhatToExport.ActiveVisualization && exportSettings.ActiveVisualizationSettings.ShowLegend.HasValue)
                    {
                        showLegend = exportSettings.ActiveVisualizationSettings.ShowLegend.Value;
                        showHorizontalLegend = showLegend;
                    }
                    else
                    {
                        showLegend = model.Legend.Visible;
                        showHorizontalLegend = model.HorizontalLegend.Visible;
                    }
                }

                if (showLegend)
                {
                    legendWebView = AddChild(new VerticalLegendWebView(model.Legend));
                }

                // The horizontal legend also needs the model to show it. An export setting can
                // hide it but never force it on.
                if (showHorizontalLegend && model.HorizontalLegend.Visible)
                {
                    horizontalLegendWebView = AddChild(new HorizontalLegendWebView(model.Legend));
                }
            });
        }

        /// <summary>
        /// Handles read commands for the view.
        /// </summary>
        /// <remarks>
        /// The GetLayout command is handled here; all other commands are passed on to the base class.
        /// </remarks>
        /// <param name="method">The name of the method to invoke.</param>
        /// <param name="args">The method-specific arguments to the method.</param>
        /// <param name="snapshotNode">The snapshot, detached visual content used as basis for the web view.</param>
        /// <param name="readContext">Context captured when reading this object from a snapshot.</param>
        /// <returns>The result of the read command, typically a bundle.</returns>
        protected override IReadResult InvokeReadImpl(string method, string args, TVisualization snapshotNode, ReadContext readContext)
        {
            // This expects AddPlot to have set the canvas view. The bounds fields come from Layout
            // and stay Rectangle.Empty until it has run.
            if ("GetLayout".Equals(method))
            {
                var result = new JsonBundle();
                result["canvasViewId"] = canvasWebView.Id;
                result["canvasDomId"] = canvasWebView.GetDomId();
                result["canvasBounds"] = canvasBounds.ToBundle();

                var axisTrayJsonList = new List<JsonBundle>();
                // Trays whose view has no container box yet are left out of the result.
                foreach (var axisTray in axisTrayAreas.Where(a => a.Visible))
                {
                    var view = axisTray.View;
                    var box = view.ContainerBox;
                    if (box != null)
                    {
                        JsonBundle trayJson = new JsonBundle();
                        trayJson["bounds"] = axisTray.Bounds.ToBundle();
                        trayJson["domId"] = view.GetDomId();
                        trayJson["viewId"] = view.Id;
                        // Settings are rebuilt on every GetLayout call from the axis node reached
                        // through the stored handle.
                        trayJson["settings"] = AxisTrayWebView.CreateSettings(box, out var _, AxisTrayWebView.CreateExpressionAdapter(axisTray.ModelHandle.Node, view.Settings), false, view.Settings);
                        axisTrayJsonList.Add(trayJson);
                    }
                }

                result["axisTrays"] = axisTrayJsonList.ToArray();

                if (showLegend && legendWebView != null)
                {
                    var legendJson = new JsonBundle();
                    legendJson["domId"] = legendWebView.GetDomId();
                    legendJson["viewId"] = legendWebView.Id;
                    legendJson["bounds"] = legendBounds.ToBundle();
                    result["legend"] = legendJson;
                }

                if (showHorizontalLegend && horizontalLegendWebView != null)
                {
                    var legendJson = new JsonBundle();
                    legendJson["domId"] = horizontalLegendWebView.GetDomId();
                    legendJson["viewId"] = horizontalLegendWebView.Id;
                    legendJson["bounds"] = horizontalLegendBounds.ToBundle();
                    result["horizontalLegend"] = legendJson;
                }

                if (snapshotNode.ShowDescription)
                {
                    var descriptionJson = new JsonBundle();
                    descriptionJson["bounds"] = descriptionBounds.ToBundle();
                    descriptionJson["html"] = DescriptionWebControl.GetHtmlDescription(snapshotNode);

                    var fontInfo = snapshotNode.DescriptionFontInfo;
                    if (fontInfo != null)
                    {
                        descriptionJson["fontCss"] = fontInfo.Value.ToCssBundle();
                    }

                    result["description"] = descriptionJson;
                }

                var styleSheet = snapshotNode.StyleSheet;
                // Style sheet CSS is sent only for a valid, non-empty sheet, and it is scoped to
                // this view's DOM id.
                if (styleSheet.IsValid && !styleSheet.IsEmpty)
                {
                    var resultStyleSheetJson = styleSheet.GenerateHtmlCssForOverride(ContainmentModel.VisualContent, this.GetDomId());
                    result["styleSheet"] = resultStyleSheetJson;
                }

                return result.AsReadResult();
            }
            return base.InvokeReadImpl(method, args, snapshotNode, readContext);
        }

        private readonly List<Action<ExportSettings>> addChildrenActions = new List<Action<ExportSettings>>();

        /// <summary>
        /// Execute all children add actions of this export view.
        /// </summary>
        /// <param name="exportSettings"> The export settings. </param>
        public void AddChildren(ExportSettings exportSettings)
        {
            foreach (var addChildrenAction in addChildrenActions)
            {
                addChildrenAction(exportSettings);
            }

            // Each action runs once. The list is cleared after the run, so a second call adds no
            // duplicate children.
            addChildrenActions.Clear();
        }

        /// <summary>
        /// Add an action to the list of actions to execute when <see cref="AddChildren(ExportSettings)"/> is called.
        /// </summary>
        /// <param name="addAction">The action to add.</param>
        public void AddChildrenAction(Action<ExportSettings> addAction)
        {
            addChildrenActions.Add(addAction);
        }

        /// <summary>
        /// Layout child web views within the given bounds.
        /// </summary>
        /// <param name="visualContentBox">The visual content box used to compute bounds for child web views.</param>
        /// <param name="size">The size taken by the plot.</param>
        /// <param name="trellisPageIndex"> The trellis page index. </param>
        public void Layout(Box visualContentBox, Size size, int trellisPageIndex)
        {
            // The container box is set and locked before anything is measured, so children size
            // themselves against this box.
            LiveContainerBox = visualContentBox;
            LockContainerBox();
            Size = size;

            // The canvas rectangle starts at the box's left and top padding and has the plot size.
            // That size also bounds the description height.
            var canvasSize = new Rectangle(visualContentBox.PaddingLeft, visualContentBox.PaddingTop, size.Width, size.Height);

            var analysis = Model.Context.GetAncestor<Visual>();
            var descriptionBox = new FontOverrideBox(ContainmentModel.VisualizationDescription, visualContentBox, analysis.StyleOverrides.StyleSheet, Model.DescriptionFontInfo);

            var descriptionHeight = Model.ShowDescription ? DescriptionWebControl.GetPreferredInnerHeight(Model, canvasSize.Size, descriptionBox) : 0;

            // Layout the horizontal legend
            var horizontalLegendHeight = 0;

            Box? horizontalLegendBox = null;

            if (horizontalLegendWebView != null)
            {
                horizontalLegendBox = new FontOverrideBox(ContainmentModel.Legend, visualContentBox, null, Model.Legend.FontInfo);
                horizontalLegendBox.AddClass("horizontal");
                var visualization = horizontalLegendWebView.Model.GetAncestor<Visualization>();
                horizontalLegendBox.AddPseudoClass(visualization.HorizontalLegend.Dock == HorizontalLegendDock.Top ? "top" : "bottom");
                horizontalLegendWebView.LiveContainerBox = horizontalLegendBox;
                horizontalLegendWebView.LockContainerBox();

                if (Model.HorizontalLegend.Visible)
                {
                    // Height is rows times row height plus the top and bottom padding, border and
                    // margin. For example, 2 rows of 18 with edges of 4 and 4 give 44.
                    horizontalLegendHeight = Model.HorizontalLegend.RowCount * horizontalLegendWebView.RowHeight + horizontalLegendBox.GetPaddingBorderMarginTop() + horizontalLegendBox.GetPaddingBorderMarginBottom();
                }
            }

            //  Layout vertical legend
            var legend = Model.Legend;
            // With no vertical legend view the width is 0, so the layout reserves no column for
            // it.
            var legendWidth = legendWebView != null ? Model.Legend.Width : 0;

            // Layout axis trays
            int bottomRows = 0;
            int topRows = 0;
            int leftColumns = 0;
            int rightColumns = 0;

            // Each dock side keeps only one measured value. A later visible tray on the same side
            // replaces the earlier height rather than adding to it.
            foreach (var axisTray in axisTrayAreas.Where(a => a.Visible))
            {
                var view = axisTray.View;
                var fontOverrideBox = new FontOverrideBox(ContainmentModel.AxisTrayArea, visualContentBox, null, axisTray.GetFontOverride());

                view.LiveContainerBox = fontOverrideBox;
                view.LockContainerBox();

                var measuredHeight = view.GetPreferredOuterHeight();

                switch (axisTray.DockStyle)
                {
                    case DockStyle.Top:
                        bottomRows = measuredHeight;
                        break;
                    case DockStyle.Bottom:
                        topRows = measuredHeight;
                        break;
                    case DockStyle.Left:
                        leftColumns = measuredHeight;
                        break;
                    case DockStyle.Right:
                        rightColumns = measuredHeight;
                        break;
                }
            }

            // All bounds assigned below come from this one layout, which splits canvasSize among
            // description, legends, trays and canvas.
            var visualizationLayout = Elteno.Dxp.Application.Visuals.Components.VisualizationLayout.Create(
                    canvasSize, bottomRows, topRows, leftColumns, rightColumns, descriptionHeight,
                    legendWebView != null,
                    legendWidth,
                    legend.Dock,
                    horizontalLegendHeight,
                    Model.HorizontalLegend.Dock);

            descriptionBounds = visualizationLayout.DescriptionBounds;
            // Legend bounds are reset on every layout, so a legend without a view reports empty
            // bounds.
            legendBounds = Rectangle.Empty;
            horizontalLegendBounds = Rectangle.Empty;

            if (legendWebView != null)
            {
                legendBounds = visualizationLayout.LegendBounds;
                var boxLegend = new FontOverrideBox(ContainmentModel.Legend, visualContentBox, null, Model.Legend.FontInfo);
                boxLegend.AddClass("vertical");
                legendWebView.LiveContainerBox = boxLegend;
                legendWebView.LockContainerBox();
                legendWebView.Size = legendBounds.Size;
            }

            if (horizontalLegendWebView != null && horizontalLegendBox is not null)
            {
                var bounds = visualizationLayout.HorizontalLegendBounds;
                // The stored bounds move up by the top padding, border and margin and shrink by
                // both vertical edges. For example, Y 100 and height 44 with edges of 4 and 4 give
                // Y 96 and height 36.
                var legendBounds = new Rectangle(bounds.X, bounds.Y - horizontalLegendBox.GetPaddingBorderMarginTop(),
                    bounds.Width,
                    bounds.Height - horizontalLegendBox.GetPaddingBorderMarginTop() - horizontalLegendBox.GetPaddingBorderMarginBottom());
                this.horizontalLegendBounds = legendBounds;
                horizontalLegendWebView.Size = legendBounds.Size;
            }

            foreach (var axisTray in axisTrayAreas.Where(a => a.Visible))
            {
                switch (axisTray.DockStyle)
                {
                    case DockStyle.Top:
                        axisTray.Bounds = visualizationLayout.TopPanelBounds;
                        break;
                    case DockStyle.Bottom:
                        axisTray.Bounds = visualizationLayout.BottomPanelBounds;
                        break;
                    case DockStyle.Left:
                        axisTray.Bounds = visualizationLayout.LeftPanelBounds;
                        break;
                    case DockStyle.Right:
                        axisTray.Bounds = visualizationLayout.RightPanelBounds;
                        break;
                }

                // A tray given zero width or height is marked invisible. It is then skipped by
                // later layout passes and left out of GetLayout.
                axisTray.Visible = axisTray.Bounds.Height > 0 && axisTray.Bounds.Width > 0;
                axisTray.View.Size = axisTray.Bounds.Size;
            }

            canvasBounds = visualizationLayout.CanvasBounds;
            // The canvas gets its trellis page and size before its container box is locked.
            canvasWebView.TrellisPageIndex = trellisPageIndex;
            canvasWebView.Size = canvasBounds.Size;
            canvasWebView.LiveContainerBox = visualContentBox;
            canvasWebView.LockContainerBox();
        }

        /// <summary>
        /// Adds an axis tray view.
        /// </summary>
        /// <param name="axis"> The axis to visualize. </param>
        /// <param name="dockStyle"> Where to dock the tray. </param>
        /// <param name="visible">If false, the axis will not be added to the view since it's already added somewhere.</param>
        protected void AddAxis(Axis axis, DockStyle dockStyle, bool visible)
        {
            bool addSubsettingAxisTray = false;
            bool isHorizontal = dockStyle == DockStyle.Bottom || dockStyle == DockStyle.Top;
            // A hidden axis adds no tray at all, so it never appears in axisTrayAreas.
            if (!visible)
            {
                return;
            }

            // Only scale axes can have subsetting expressions. Those axes get a second, inner
            // tray.
            if (axis is ScaleAxisBase scaleAxisBase)
            {
                addSubsettingAxisTray = scaleAxisBase.IsSubsettingExpressions();
            }

            Action<DockStyle, ScaleDock> addAxis = (ds, scaleDock) =>
            {
                var axisTrayArea = new AxisTrayArea
                {
                    Visible = true,
                    DockStyle = ds,
                    View = AddChild(new AxisTrayWebView(axis)),
                    ModelHandle = new Elteno.Dxp.Framework.DocumentModel.DocumentNodeHandle(axis)
                };

                // Horizontal follows the requested side, so the mirrored inner tray keeps the
                // orientation of the outer one.
                axisTrayArea.View.Settings.SuppressSlider = true;
                axisTrayArea.View.Settings.Horizontal = isHorizontal;
                axisTrayArea.View.Settings.ScaleAxisDock = scaleDock;
                axisTrayAreas.Add(axisTrayArea);
            };

            addAxis(dockStyle, ScaleDock.Near);

            // The inner tray docks on the opposite side: top becomes bottom and left becomes
            // right.
            if (addSubsettingAxisTray)
            {
                switch (dockStyle)
                {
                    case DockStyle.Top:
                        dockStyle = DockStyle.Bottom;
                        break;
                    case DockStyle.Bottom:
                        dockStyle = DockStyle.Top;
                        break;
                    case DockStyle.Left:
                        dockStyle = DockStyle.Right;
                        break;
                    case DockStyle.Right:
                        dockStyle = DockStyle.Left;
                        break;
                }

                addAxis(dockStyle, ScaleDock.Far);
            }
        }

        /// <summary>
        /// Adds the plot canvas.
        /// </summary>
        /// <param name="canvasWebView">The web view containing the canvas.</param>
        protected void AddPlot(Elteno.Dxp.Application.WebView.Export.ICanvasExportView canvasWebView)
        {
            // A view holds one canvas, and a second AddPlot throws InvalidOperation.
            if (this.canvasWebView != null)
            {
                throw Elteno.Dxp.Internal.Utilities.ExceptionHelper.InvalidOperation("Attempt to add plot twice.");
            }

            this.canvasWebView = AddChild(canvasWebView);
            // Marker size changes reach the vertical legend only if it exists when the event
            // fires.
            this.canvasWebView.MarkerSizeUpdated += (sender, args) =>
            {
                if (legendWebView != null)
                {
                    legendWebView.MarkerSizeState = args;
                }
            };
        }

        /// <summary>
        /// Gets the content of the web view in HTML form.
        /// </summary>
        /// <param name="snapshotNode">The visualization to show the content of.</param>
        /// <returns>Null for this web view since it doesn't contain any html content. The actual html content is written by the canvas.</returns>
        protected override string? GetContentCore(TVisualization snapshotNode)
        {
            return null;
        }

        /// <summary>
        /// Gets the initialization script with any initialization directives required for this web view.
        /// </summary>
        /// <param name="scriptBuilder">The script builder to which to append the initialization script.</param>
        /// <param name="snapshotNode">The snapshot node for which the initialization script is written.</param>
        protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, TVisualization snapshotNode)
        {
            base.GetInitializationScriptCore(scriptBuilder, snapshotNode);

            scriptBuilder.AppendFormat("Elteno.Export.View.initializeVisualContent('{0}', '{1}');", this.GetDomId(), this.Id);
        }

        /// <summary>This method is invoked when an update is required of the web view.</summary>
        /// <param name="isStreaming">True if the update request was the result of receiving streaming events, false if the methods was called as a result of style changes.</param>
        protected override void OnUpdateRequired(bool isStreaming)
        {
            // Update requests do nothing in this view.
            return;
        }
    }
}
