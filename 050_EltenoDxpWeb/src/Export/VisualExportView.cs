/*
 * Builds the export view for a single visual. It picks a content export view and nests it under
 * style boxes for the visual, its title and its content, then computes pixel bounds for each
 * relative to the visual panel. Construction goes through Create, which runs the constructor and
 * then BuildViews. The bounds and the content view field are set only once BuildViews has run. The
 * resulting layout is served as JSON through the GetLayout read method.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using log4net;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Export
{
    [DoNotUseOutsideAssembly]
    internal sealed class VisualExportView : NestingWebView<Visual>
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(VisualExportView));
        private readonly int trellisPageIndex;
        private readonly bool showTitle;
        private readonly ViewRegistry viewRegistry;
        /// <summary>
        /// Set by BuildViews and cleared in OnDisposeChildren; GetLayout returns null while it is
        /// null.
        /// </summary>
        private IVisualContentExportView visualContentExportView;

        // Bounds of the visual (relative to the visual panel)
        private Rectangle visualBounds;

        // Bounds of the title (relative to the visual panel)
        private Rectangle titleBounds;

        // Bounds of the visual content (relative to the visual panel)
        private Rectangle visualContentBounds;

        private Box titleBox;
        private Box visualBox;

        private VisualExportView(Visual visual, Size visualPanelSize, Box visualizationAreaBox,
            ExportSettings exportSettings, int trellisPageIndex = -1)
            : base(visual)
        {
            // The view must be given the visualization area box, since that box becomes the locked
            // container below.
            Robustness.Validate(visualizationAreaBox.StyleNode == ContainmentModel.VisualizationArea,
                "Expected a visualization area box.");
            this.trellisPageIndex = trellisPageIndex;
            if (exportSettings.Exported == ExportSettings.WhatToExport.ActiveVisualization)
            {
                // An explicit title setting for the active visualization wins; a null setting
                // falls back to the visual's own ShowTitle.
                showTitle = exportSettings.ActiveVisualizationSettings.ShowTitle ?? visual.ShowTitle;
            }
            else if (exportSettings.Exported == ExportSettings.WhatToExport.DetailsOnDemand)
            {
                // Details-on-demand exports always show the title, whatever the visual says.
                showTitle = true;
            }
            else
            {
                showTitle = visual.ShowTitle;
            }

            LiveContainerBox = visualizationAreaBox;
            LockContainerBox();
            Size = visualPanelSize;
            viewRegistry = ((DocumentNode)visual).Context.GetService<ViewRegistry>();
        }

        public static VisualExportView Create(Visual visual,
                                              Size visualPanelSize,
                                              Box visualizationAreaBox,
                                              List<string> layoutPseudoClasses,
                                              ExportSettings exportSettings,
                                              int trellisPageIndex = -1)
        {
            var visualExportView = new VisualExportView(visual, visualPanelSize, visualizationAreaBox, exportSettings, trellisPageIndex);
            // If BuildViews throws, disposing the Disposables also disposes the half-built view.
            // Clearing the list on success keeps the returned view alive.
            using (var disposables = new Disposables())
            {
                disposables.Add(visualExportView);
                visualExportView.BuildViews(layoutPseudoClasses, exportSettings);

                // If everything went ok, don't clean up the visualExportView.
                disposables.Clear();
            }

            return visualExportView;
        }

        protected override IReadResult InvokeReadImpl(string method, string args, Visual snapshotNode, ReadContext readContext)
        {
            // Method names are matched ordinally and case-sensitively; any other method goes to
            // the base class.
            if ("GetLayout".Equals(method, System.StringComparison.Ordinal))
            {
                var v = visualContentExportView;
                if (v == null)
                {
                    return null;
                }

                var layout = new JsonBundle
                {
                    ["sfClasses"] = string.Join(" ", visualBox.GetHtmlCssClasses()),
                    ["bounds"] = visualBounds.ToBundle()
                };

                var styleSheet = snapshotNode.StyleOverrides.StyleSheet;
                // The style sheet is emitted only when it is valid and not empty, scoped to this
                // view's DOM id.
                if (styleSheet.IsValid && !styleSheet.IsEmpty)
                {
                    var styleSheetBundle = styleSheet.GenerateHtmlCssForOverride(ContainmentModel.Visual, this.GetDomId());
                    layout["styleSheet"] = styleSheetBundle;
                }

                // The title entry is absent when the title is hidden, matching BuildViews, where
                // the content bounds then start at the padding top.
                if (showTitle)
                {
                    var titleBundle = new JsonBundle();
                    layout["title"] = titleBundle;
                    titleBundle["bounds"] = titleBounds.ToBundle();
                    titleBundle["text"] = snapshotNode.Title;
                    titleBundle["sfClasses"] = string.Join(" ", titleBox.GetHtmlCssClasses());
                }

                var visualContentBundle = new JsonBundle();
                layout["visualContent"] = visualContentBundle;
                visualContentBundle["bounds"] = visualContentBounds.ToBundle();
                // The content entry carries the child's view id and DOM id alongside its bounds
                // and CSS classes.
                visualContentBundle["viewId"] = v.Id;
                visualContentBundle["domId"] = v.GetDomId();
                visualContentBundle["sfClasses"] = string.Join(" ", v.ContainerBox.GetHtmlCssClasses());

                return layout.AsReadResult();
            }
            return base.InvokeReadImpl(method, args, snapshotNode, readContext);
        }

        protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, Visual snapshotNode)
        {
            base.GetInitializationScriptCore(scriptBuilder, snapshotNode);
            // Passes both the DOM id and the view id to the client initializer.
            scriptBuilder.AppendFormat("Elteno.Export.View.initializeVisual('{0}', '{1}');", this.GetDomId(), Id);
        }

        protected override void OnDisposeChildren()
        {
            // Clearing the field first makes GetLayout return null once the children are being
            // disposed.
            visualContentExportView = null;
            base.OnDisposeChildren();
        }

        protected override void OnUpdateRequired(bool isStreaming)
        {
        }

        private void BuildViews(List<string> layoutPseudoClasses, ExportSettings exportSettings)
        {
            var model = Model;
            // Content views are tried in order: a registered export view first. For a
            // CustomVisual, a view-based export or a fallback view comes next. Last comes an
            // unsupported placeholder naming the content type.
            var visualContentExportView = viewRegistry.CreateView<IVisualContentExportView>(model.InternalContent);

            if (visualContentExportView == null)
            {
                if (model.InternalContent is CustomVisual visual)
                {
                    // When RenderUsingView is false, or no CustomVisualView is registered, the
                    // fallback export view is used instead.
                    if (visual.RenderUsingView)
                    {
                        var view = viewRegistry.CreateView<CustomVisualView>(visual);
                        if (view != null)
                        {
                            visualContentExportView = new CustomVisualExportView(visual, view);
                        }
                        else
                        {
                            logger.Error("Failed to create view for visual of type: " + model.GetType()?.ToString());
                        }
                    }

                    if (visualContentExportView == null)
                    {
                        visualContentExportView = new CustomVisualFallbackExportView(visual);
                    }
                }
            }

            if (visualContentExportView == null)
            {
                visualContentExportView =
                    new UnsupportedVisualContentWebView<VisualContent>(model.InternalContent,
                        $"Failed to create export view for view of type: {model.InternalContent.GetType()}",
                        string.Empty);
            }

            // The field is assigned before AddChild and AddChildren. AddChildren receives the
            // export settings so the content view can add its own nested views.
            this.visualContentExportView = visualContentExportView;
            AddChild(visualContentExportView);
            visualContentExportView.AddChildren(exportSettings);

            // The visual box takes its classes from both the content and the style overrides, plus
            // the layout pseudo classes passed to Create.
            visualBox = new Box(ContainmentModel.Visual, ContainerBox, model.StyleOverrides.StyleSheet);
            visualBox.AddClasses(model.InternalContent.EnumerateClasses().Concat(model.StyleOverrides.EnumerateClasses()));
            visualBox.AddPseudoClasses(layoutPseudoClasses);

            var visualTitle = model.InternalContent;
            // The content and title boxes are both children of the visual box and both use the
            // content's style sheet.
            var visualContentBox = new Box(ContainmentModel.VisualContent, visualBox, visualTitle.StyleSheet);
            visualContentBox.AddClasses(visualTitle.EnumerateClasses());
            titleBox = new Box(ContainmentModel.VisualTitle, visualBox, visualTitle.StyleSheet);
            titleBox.Lock();

            var boxMargins = visualBox.GetPaddingBorderMargin();
            // Visual bounds are the panel size less the visual box's padding, border and margin.
            // For example, a 400x300 panel with 20x20 of margins gives 380x280.
            visualBounds = new Rectangle(
                Point.Empty,
                Size.SafeSubtract(boxMargins));

            var titleHeight = (int)titleBox.CreateCachedFont().GetHeight();
            Size titleBoxMargins = Size.Empty;
            titleBounds = Rectangle.Empty;
            // With the title hidden, titleBounds and titleBoxMargins stay empty, so the content
            // starts at PaddingTop and keeps the full remaining height.
            if (showTitle)
            {
                titleBoxMargins = titleBox.GetPaddingBorderMargin();
                titleBounds = new Rectangle(
                    visualBox.PaddingLeft,
                    visualBox.PaddingTop,
                    visualBounds.Width - titleBoxMargins.Width,
                    titleHeight);
            }

            var visualContentBoxMargins = visualContentBox.GetPaddingBorderMargin();
            // Continuing the example with a title of height 16, title margins of 8x8 and content
            // margins of 4x4: the content sits at y = 24 + PaddingTop and measures 376x252.
            visualContentBounds = new Rectangle(
                visualBox.PaddingLeft,
                titleBounds.Height + titleBoxMargins.Height + visualBox.PaddingTop,
                visualBounds.Width - visualContentBoxMargins.Width,
                visualBounds.Height - titleBoxMargins.Height - titleBounds.Height - visualContentBoxMargins.Height);

            // The content view lays itself out inside the content box at the computed size. It
            // receives the trellis page index given to Create, which is -1 when none was given.
            visualContentExportView.Layout(visualContentBox, visualContentBounds.Size, trellisPageIndex);
        }
    }
}
