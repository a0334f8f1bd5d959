/*
 * Renders a visualization model as a web control. A description, optional properties and
 * group-marked controls, a horizontal legend, a vertical legend, four axis containers and a hidden
 * context-menu script node are docked around a center plot control, which subclasses supply
 * through AddPlotControl with DockStyle.Fill. OnResize measures the axis containers, builds a
 * VisualizationLayout, assigns every bound and sets updateLegendSplitter, so the splitter scripts
 * are queued after changes are collected. Splitter drags return as callbacks to ApplyActionCore,
 * which clamps the drag and writes Legend.Width or HorizontalLegend.RowCount to the model;
 * triggers registered in the constructor then invalidate the layout. Context menu items are
 * produced lazily by GenerateContextMenuItems, both for the header dropdown and for right-click
 * through the nested ContextMenuWebView, which indexes items by identifier so click callbacks can
 * find them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Actions;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Application.WebView.Json;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Actions;
using Elteno.Dxp.Web.Forms.Framework;
using Elteno.Dxp.Web.Forms.Framework.DropDownMenu;
using Elteno.Dxp.Web.Forms.Visuals.LegendView;
using Elteno.Dxp.Web.Properties;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
    /// <summary>
    /// This is the class that renders a visualization in Web context. The behavior of the control is still defined by the model...
    /// i.e. the visualization in the app model.
    /// </summary>
    internal abstract class VisualizationWebControl<T> : WebControlBase, IPanelViewHeaderButtonProvider, IPlotWebControl where T : Visualization
    {
        /// <summary>
        /// Holds plot children added with DockStyle.Bottom through AddPlotControl; OnResize reads
        /// its preferred height and gives it layout.BottomPanelBounds.
        /// </summary>
        private readonly AxisContainer bottomPanel = new AxisContainer();
        /// <summary>
        /// Script node that wraps the ContextMenuWebView. It is created in the constructor and
        /// added with DockStyle.None in AttachChildren.
        /// </summary>
        private readonly ContextMenuWebViewControl contextMenuControl;
        /// <summary>
        /// Pixels kept free for the plot canvas when MaxLegendWidth and MaxHorizontalLegendHeight
        /// limit how far a legend can be dragged; the 3 pixels of the splitter bar are subtracted
        /// as well.
        /// </summary>
        private const int MinimumPlotCanvasSpan = 100;

        private readonly DescriptionWebControl descriptionView;
        private readonly AxisContainer leftPanel = new AxisContainer();
        private readonly LegendWebViewControl legendControl;
        /// <summary>
        /// Not readonly and not built in the constructor: AttachChildren creates it, so it is null
        /// before attach, and every use checks for that.
        /// </summary>
        private HorizontalLegendWebViewControl horizontalLegendControl;
        private readonly AxisContainer rightPanel = new AxisContainer();
        private readonly ActionFloatingButtonsWebControl actionButtons;
        private readonly T visualization;
        private readonly AxisContainer topPanel = new AxisContainer();
        /// <summary>
        /// Set only by AddPlotControl with DockStyle.Fill. While it is null, both legends count as
        /// hidden, no canvas bounds are assigned and right-click binds to this control's own Id.
        /// </summary>
        private WebControlBase centerControl;
        /// <summary>
        /// Last issues passed to UpdateIssues. GetContentInitializationScripts replays them, so a
        /// re-initialized client still receives them.
        /// </summary>
        private VisualizationIssueCollection currentIssues;
        private ButtonWebControl featuresButton;
        private GroupMarkedWebControl groupMarkedWebControl;
        private VisualPropertiesWebControl<T> propertiesControl;
        /// <summary>
        /// Set by OnResize and by the splitter callbacks, and consumed once in
        /// AfterChangesCollected_DONOTUSE, which queues both splitter scripts.
        /// </summary>
        private bool updateLegendSplitter;
        /// <summary>
        /// Records whether the last splitter script created a vertical splitter. A legend that has
        /// just been hidden still triggers one more update, and that update removes the bar.
        /// </summary>
        private bool visibleLegendSplitter;
        private bool visibleHorizontalLegendSplitter;
        /// <summary>
        /// True while a stylesheet override has been sent to the client, so the removal script is
        /// emitted once, only after an override was applied.
        /// </summary>
        private bool hasStyleSheetOverride;

        /// <summary>
        /// The Guid is sent to the client in the right-click binding, in issue bundles and in the
        /// features button.
        /// </summary>
        protected abstract Guid GetPlotWebViewId();

        /// <summary>
        /// When a subclass returns true, the right-click binding is not emitted, and the subclass
        /// can build its menu through OverrideInitContextMenu instead.
        /// </summary>
        protected virtual bool OverrideContextMenu => false;

        /// <summary>
        /// Dispatches by the clicked item's identifier through the dictionary filled by the most
        /// recent enumeration of ContextMenuWebView.InitContextMenu.
        /// </summary>
        protected virtual void DropDownMenuItemSelected(object sender, DropDownMenuEventArgs e)
        {
            contextMenuControl.View.OnClick(e);
        }

        /// <summary>
        /// Lazy iterator: services are resolved and each item is built only as the caller
        /// enumerates, and every call builds fresh items. The order is: marked-rows submenu,
        /// grouping, action triggers, comments, export, share, tools, subclass copy and replace
        /// items, author-only items, maximize, properties, close, then subclass lines and curves.
        /// The point is in this control's coordinates; callers pass Point.Empty when they have no
        /// click location.
        /// </summary>
        protected virtual IEnumerable<DropDownMenuItem> GenerateContextMenuItems(Point point)
        {
            ToolRegistry toolRegistry = this.GetService<ToolRegistry>();
            LicenseManager licensesManager = this.GetService<LicenseManager>();
            IToolHandler toolHandler = this.GetService<IToolHandler>();

            // The marked-rows items below act on this owning document.
            var document = VisualContent.Context.GetAncestor<Elteno.Dxp.Application.Document>();
            IWebAnalysis owner = (IWebAnalysis)this.GetService<IWebAnalysis>();

            var predicates = owner.AnalysisApplication.Predicates();

            //All the static content
            if (owner.IsInAuthorMode)
            {
                // Items in this submenu are always present. Each one is only enabled or disabled
                // by the analysis predicates, so the submenu keeps the same shape.
                List<DropDownMenuItem> subItems = new List<DropDownMenuItem>();

                MarkedRowsUnmarkDropDownMenuItem unmarkMenuItem = new MarkedRowsUnmarkDropDownMenuItem(document);
                unmarkMenuItem.Enabled = predicates.IsMarkedRowsUnmarkEnabled();

                subItems.Add(unmarkMenuItem);

                MarkedRowsInvertDropDownMenuItem invertMenuItem = new MarkedRowsInvertDropDownMenuItem(document);
                invertMenuItem.Enabled = predicates.IsMarkedRowsInvertEnabled();

                subItems.Add(invertMenuItem);

                MarkedRowsDeleteDropDownMenuItem deleteMenuItem = new MarkedRowsDeleteDropDownMenuItem(document);
                deleteMenuItem.Enabled = predicates.IsMarkedRowsDeleteEnabled();

                subItems.Add(deleteMenuItem);

                MarkedRowsFilterToDropDownMenuItem filterToMenuItem = new MarkedRowsFilterToDropDownMenuItem(document);
                filterToMenuItem.Enabled = predicates.IsFilterToMarkedRowsEnabled();
                subItems.Add(filterToMenuItem);

                MarkedRowsFilterOutDropDownMenuItem filterOutMenuItem = new MarkedRowsFilterOutDropDownMenuItem(document);
                filterOutMenuItem.Enabled = predicates.IsFilterToMarkedRowsEnabled();
                subItems.Add(filterOutMenuItem);

                yield return new DropDownMenuItem("MarkedRows", WebControlResources.MarkedRows, subItems);
            }

            // groupMarkedWebControl exists only after AttachChildren, and only when grouping is
            // licensed and the visualization is neither a table plot nor a summary table.
            if (groupMarkedWebControl != null && groupMarkedWebControl.IsVisible)
            {
                yield return new GroupFromMarkedDropDownMenuItem(groupMarkedWebControl);
            }

            yield return new UngroupFromMarkedDropDownMenuItem(VisualContent);

            // May be null when the visual is missing. GetContext hands this captured value to the
            // share and default tools as a delegate instead of a snapshot.
            VisualContent visualContent = VisualContent.Visual?.InternalContent;

            object GetContext()
            {
                return visualContent;
            }

            if (VisualContent.Visual != null)
            {
                // Only triggers whose external action is licensed and meant to be displayed as a
                // context-menu item. Each one becomes an item that sends the action's script to
                // the client under the "InvokeAction" key.
                using (IEnumerator<ActionTrigger> contextMenuEnumerator = VisualContent.Visual.ActionTriggers.GetTriggersWithLicensedExternalAction(ActionTriggerAccessPointDisplay.ContextMenuItem).GetEnumerator())
                {
                    while (contextMenuEnumerator.MoveNext())
                    {
                        ActionTrigger actionTrigger = contextMenuEnumerator.Current;
                        yield return new ActionDropDownMenuItem(actionTrigger, script => EnqueueScript("InvokeAction", sb => sb.Append(script)));
                    }
                }
            }

            var bookmarkManager = this.GetService<BookmarkManager>();
            if (bookmarkManager.IsAddCommentsAvailableForCurrentUserAndAnalysis() && owner.Customization.showCollaboration)
            {
                // Without a DocumentWebControl ancestor, the comment item gets a no-op callback,
                // so clicking it does nothing.
                DocumentWebControl documentWebControl = this.GetAncestor<DocumentWebControl>();
                var controlInVisualPageCoordinates = documentWebControl != null
                    ? new Action<Point, bool>(documentWebControl.AddNewCommentInVisualPageControlCoordinates)
                    : (location, showComment) => { };

                VisualPageWebControl visualPage = this.GetAncestor<VisualPageWebControl>();

                // Converts the click into visual-page coordinates by adding this control's offset
                // from the page. With the control at (200,150) and the page at (20,50), the offset
                // is (180,100), so a click at (10,5) becomes (190,105). Without a page ancestor
                // the point stays empty.
                Point p = Point.Empty;
                if (visualPage != null)
                {
                    int x = AbsoluteBounds.X - visualPage.AbsoluteBounds.X;
                    int y = AbsoluteBounds.Y - visualPage.AbsoluteBounds.Y;
                    p = new Point(point.X + x, point.Y + y);
                }

                yield return new AddNewCommentDropDownMenuItem(bookmarkManager, controlInVisualPageCoordinates, p);
            }

            // Tools are looked up by the runtime type of the inner content. The base VisualContent
            // type is used when there is no inner content.
            Type type = visualContent?.GetType() ?? typeof(VisualContent);
            // Shared by both table-export items: the script each item raises is queued under the
            // "Open" key.
            EventHandler<string> exportDataHandler = (sender, script) => EnqueueScript("Open", sb => sb.Append(script));
            List<DropDownMenuItem> exportMenuItems = new List<DropDownMenuItem>();
            using (IEnumerator<Tool> enumerator = toolRegistry.GetLicensedTools(licensesManager, type, MenuCategory.Export).GetEnumerator())
            {
                while(enumerator.MoveNext())
                {
                    Tool tool = enumerator.Current;
                    // An export tool is listed only if it can operate on this content and reports
                    // itself visible for it.
                    if (tool is IExportTool exportTool && exportTool.CanOperateOn(visualContent) && tool.InternalIsVisible(visualContent))
                    {
                        // Image export is hidden when the analysis customization turns off
                        // visualization export, even if the tool is licensed.
                        if (tool is Web.Export.Tools.ExportPlotImageTool && !owner.Customization.showExportVisualization)
                        {
                            continue;
                        }
                        ExportToolDropDownMenuItem<VisualContent> item;
                        IExportTool exportTool1 = exportTool;
                        IToolHandler toolHandler1 = toolHandler;
                        Func<VisualContent> getToolContext = () => visualContent;
                        item = new ExportToolDropDownMenuItem<VisualContent>(exportTool1, toolHandler1, getToolContext);
                        exportMenuItems.Add(item);
                    }
                }
            }
            // ExportData functionality is on top of license feature.
            if (!IsMobileTouch && licensesManager.IsEnabled(LicensedFeatures.ExportData))
            {
                ExportTableDropDownMenuItem exportVisibleValues = new ExportTableDropDownMenuItem("ExportFormatted", WebControlResources.DropDownMenuExportTable, owner, this as IWebExportable);
                if (exportVisibleValues.IsExportableTabularVisualization)
                {
                    exportVisibleValues.EnqueueScriptChange += exportDataHandler;
                    exportMenuItems.Add(exportVisibleValues);
                }

                ExportTableDropDownMenuItem exportRawValues = new ExportTableDropDownMenuItem("ExportInvariant",
                    WebControlResources.DropDownMenuExportTableNoFormatting, owner, this as IWebExportable);
                if (exportRawValues.IsExportableTabularVisualization)
                {
                    exportRawValues.EnqueueScriptChange += exportDataHandler;
                    exportMenuItems.Add(exportRawValues);
                }
            }
            // Export and share become submenus only when they have at least one entry, so no empty
            // group is shown.
            if (exportMenuItems.Count > 0)
            {
                yield return new DropDownMenuItem("ExportTools", WebControlResources.ExportMenuText, exportMenuItems);
            }

            // Share.
            List<DropDownMenuItem> shareMenuItems = new List<DropDownMenuItem>();
            using (IEnumerator<Tool> enumerator = toolRegistry.GetLicensedTools(licensesManager, type, MenuCategory.Share).GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Tool tool = enumerator.Current;
                    if (tool is IShareTool shareTool && tool.InternalIsVisible(GetContext()))
                    {
                        // Gets the lazy context and a callback that reports whether the analysis
                        // currently has file info.
                        ShareToolDropDownMenuItem item = new ShareToolDropDownMenuItem(shareTool, GetContext, toolHandler, ()=> owner.AnalysisFileInfo != null);
                        shareMenuItems.Add(item);
                    }
                }
            }
            if (shareMenuItems.Count > 0)
            {
                yield return new DropDownMenuItem("ShareTools", WebControlResources.PageNavigationMenu_ShareTools, shareMenuItems);
            }


            // Default and engineering-internal tools appear as top-level items, but only those
            // that support prompting and are visible for the current content.
            using (IEnumerator<Tool> toolEnumerator = toolRegistry.GetLicensedTools(licensesManager, type, MenuCategory.Default, MenuCategory.EngineeringInternal).GetEnumerator())
            {
                while (toolEnumerator.MoveNext())
                {
                    Tool tool = toolEnumerator.Current;
                    if (tool.SupportsPrompting && tool.InternalIsVisible(GetContext()))
                    {
                        yield return new ToolDropDownMenuItem(tool, toolHandler, GetContext);
                    }
                }
            }

            {
                // Subclass hook; null means the subclass adds no copy item for this point.
                DropDownMenuItem copyCellItems = GetCopyCellDropDownMenuItems(point);
                if (copyCellItems != null)
                {
                    yield return copyCellItems;
                }
            }

            // Replace-value, annotations, duplicate, switch and details items are built only in
            // author mode.
            if (owner.IsInAuthorMode)
            {
                DropDownMenuItem replaceValueItems = GetReplaceValueDropDownMenuItems(point);
                if (replaceValueItems != null)
                {
                    yield return replaceValueItems;
                }

                Visual visual = VisualContent.Context.GetAncestor<Visual>();
                // The annotations item is always listed in author mode, but disabled when the
                // visual has no annotations.
                yield return new ShowAnnotationsDropDownMenuItem(visual) { Enabled = visual.Annotations.Count != 0 };

                if (VisualContent.GetFactory().IsLicensed(licensesManager))
                {
                    yield return new DuplicateVisualizationDropDownMenuItem(visual);
                }

                // Maps visual type ids to menu images. A built-in visual type that is not in this
                // map is never offered as a switch or details target.
                var supportedVisuals = SupportedInWebPlayerAuthoring.GetSupportedVisuals();
                var visualRegistry = VisualContent.Context.GetService<VisualRegistry>();
                // Switching is offered only when the visualization has a data table.
                if (Elteno.Dxp.Application.Visuals.VisualContent.GetDataTable(VisualContent) != null)
                {
                    // A mod visualization carries its mod id here; the filter below then drops
                    // that mod, so it is not offered as a switch to itself.
                    string currentModId = (visualContent as ModVisualization)?.ModReference?.Id;
                    Func<AvailableMod, bool> excludePreviousModId = am => !am.Definition.Id.EqualsOrdinal(currentModId);

                    List<DropDownMenuItem> switchVisualizationItems = new List<DropDownMenuItem>();
                    foreach (var visualFactory in visualRegistry.ListConversionTargets(VisualContent, licensesManager))
                    {
                        if (supportedVisuals.TryGetValue(visualFactory.TypeId, out string imageUrl))
                        {
                            var mi = new SwitchVisualizationDropDownMenuItem(visual, visualFactory.TypeId)
                            {
                                ImageUrl = imageUrl
                            };
                            switchVisualizationItems.Add(mi);
                        }
                    }

                    foreach (var mod in AvailableMod.Enumerate(this.RequireService<InstalledMods>(), licensesManager).Where(excludePreviousModId))
                    {
                        var mi = new SwitchVisualizationDropDownMenuItem(visual, mod);
                        switchVisualizationItems.Add(mi);
                    }

                    if (switchVisualizationItems.Count > 0)
                    {
                        // EditOnly lets InitContextMenu drop the submenu for users who are not in
                        // author mode.
                        yield return new DropDownMenuItem("SwitchVisualization", WebControlResources.SwitchVisualizationTo, switchVisualizationItems) { EditOnly = true };
                    }
                }

                // Unlike the switch list, details targets include every enumerated mod, with no
                // exclusion of the current one.
                if (VisualContent.CanCreateDetailsVisualization())
                {
                    List<DropDownMenuItem> createDetailsVisualizationItems = new List<DropDownMenuItem>();
                    foreach (var visualFactory in visualRegistry.ListDetailsTargets(licensesManager))
                    {
                        if (supportedVisuals.TryGetValue(visualFactory.TypeId, out string imageUrl))
                        {
                            var mi = new CreateDetailsVisualizationDropDownMenuItem(VisualContent, visualFactory.TypeId)
                            {
                                ImageUrl = imageUrl,
                            };
                            createDetailsVisualizationItems.Add(mi);
                        }
                    }

                    foreach (var mod in AvailableMod.Enumerate(this.RequireService<InstalledMods>(), licensesManager))
                    {
                        var mi = new CreateDetailsVisualizationDropDownMenuItem(VisualContent, mod);
                        createDetailsVisualizationItems.Add(mi);
                    }

                    if (createDetailsVisualizationItems.Count > 0)
                    {
                        yield return new DropDownMenuItem("CreateDetailsVisualization", WebControlResources.CreateDetailsVisualization, createDetailsVisualizationItems) { EditOnly = true };
                    }
                }
            }

            // Maximize is yielded whatever the mode or license.
            yield return new MaximizeVisualizationDropDownMenuItem(VisualContent);

            // Requires the properties control created in AttachChildren, which exists only in
            // author mode with the advanced-properties license.
            if (IsInAuthorMode && propertiesControl != null && licensesManager.IsEnabled(LicensedFeatures.AdvancedVisualizationProperties))
            {
                yield return new PropertiesDropDownMenuItem<T>(propertiesControl);
            }

            Visual parentVisual = VisualContent.Visual;
            // A close item is added only when the visual's title is hidden.
            if (IsInAuthorMode && !parentVisual.ShowTitle)
            {
                yield return new CloseVisualDropDownMenuItem(parentVisual);
            }

            // Subclass items are appended last, after every base item.
            foreach (DropDownMenuItem item in GetLinesAndCurvesMenuItems())
            {
                yield return item;
            }
        }

        /// <summary>
        /// Returns null by default; GenerateContextMenuItems skips null results.
        /// </summary>
        protected virtual DropDownMenuItem GetCopyCellDropDownMenuItems(Point point)
        {
            return null; //implement in subclass if interested
        }

        protected virtual IEnumerable<DropDownMenuItem> GetLinesAndCurvesMenuItems()
        {
            yield break;
        }

        /// <summary>
        /// Consulted only in author mode; a null result adds no item.
        /// </summary>
        protected virtual DropDownMenuItem GetReplaceValueDropDownMenuItems(Point point)
        {
            return null; //implement in subclass if interested
        }

        /// <summary>
        /// InitContextMenu is lazy: it clears and refills its identifier dictionary only while
        /// being enumerated. ToArray forces that to happen now, so clicks on the returned items can
        /// be dispatched.
        /// </summary>
        protected IEnumerable<DropDownMenuItem> OverrideInitContextMenu(JsonPoint point)
        {
            return contextMenuControl.View.InitContextMenu(new Point(point.x, point.y)).ToArray();
        }

        /// <summary>
        /// Point.Empty is used because only existence matters, and Any stops at the first item.
        /// With the base generator, the ungroup item is always yielded, so enumeration never goes
        /// past it.
        /// </summary>
        private bool ContextMenuAvailable()
        {
            return GenerateContextMenuItems(Point.Empty).Any();
        }

        /// <summary>
        /// Chains to the private parameterless constructor, then builds the children that
        /// AttachChildren docks later. Legend visibility, dock and width changes, and horizontal
        /// legend row count changes invalidate the layout. A horizontal dock change also moves the
        /// control. Data refresh toggles the plot overlay. Stylesheet changes invalidate content;
        /// the override is added or removed in GetContentInitializationScripts.
        /// </summary>
        protected VisualizationWebControl(T plot)
            : this()
        {
            visualization = plot;
            contextMenuControl = new ContextMenuWebViewControl(this);
            Legend legend = VisualContent.Legend;
            HorizontalLegend horizontalLegend = VisualContent.HorizontalLegend;
            legendControl = new LegendWebViewControl(legend);
            descriptionView = new DescriptionWebControl(plot);
            actionButtons = new ActionFloatingButtonsWebControl(plot.GetAncestor<global::Elteno.Dxp.Application.Visual>());

            EventManager.AddEventHandler(InvalidateLayout,
                Trigger.CreateCompositeTrigger(
                    Trigger.CreatePropertyTrigger(legend, Legend.PropertyNames.Visible),
                    Trigger.CreatePropertyTrigger(legend, Legend.PropertyNames.Dock),
                    Trigger.CreatePropertyTrigger(legend, Legend.PropertyNames.Width),
                    Trigger.CreatePropertyTrigger(horizontalLegend, HorizontalLegend.PropertyNames.RowCount)
                ));

            EventManager.AddEventHandler(HandleHorizontalLegendDockChanged,
                Trigger.CreateCompositeTrigger(
                    Trigger.CreatePropertyTrigger(horizontalLegend, HorizontalLegend.PropertyNames.Dock)
                ));

            EventManager.AddEventHandler(Refreshing, VisualContent.GetDataTablesRefreshingTrigger());
            EventManager.AddEventHandler(InvalidateContent,
                Trigger.CreatePropertyTrigger(VisualContent, Elteno.Dxp.Application.Visuals.VisualContent.PropertyNames.StyleSheet));
        }

        /// <summary>
        /// Any dock other than Top is treated as Bottom. Before AttachChildren the control is null,
        /// so only the layout is invalidated.
        /// </summary>
        private void HandleHorizontalLegendDockChanged()
        {
            if (horizontalLegendControl != null)
            {
                var dockStyle = VisualContent.HorizontalLegend.Dock == HorizontalLegendDock.Top ? DockStyle.Top : DockStyle.Bottom;
                horizontalLegendControl.Dock = dockStyle;
            }

            InvalidateLayout();
        }

        public bool IsAttached => VisualContent.IsAttached;

        public bool IsPropertiesButtonEnabled => propertiesControl != null;

        public LegendWebViewControl LegendControl => legendControl;

        protected T VisualContent => visualization;

        /// <summary>
        /// The vertical legend counts as shown only when the model says so and a plot control
        /// exists; the same holds for its splitter.
        /// </summary>
        private bool LegendVisible => LegendControl.Visible && centerControl != null;

        private bool HorizontalLegendVisible => horizontalLegendControl != null && horizontalLegendControl.Visible && centerControl != null;

        /// <summary>
        /// Buttons are built fresh on each call. The legend toggle comes first, when supported. The
        /// properties button appears only when the properties control exists. Professional users
        /// get the features button; otherwise authors, or mobile-touch users with visualization
        /// export enabled, get a dropdown whose items are regenerated each time it opens. Subclass
        /// buttons are appended last.
        /// </summary>
        public IList<ButtonWebControl> GetPanelViewHeaderButtons()
        {
            List<ButtonWebControl> buttons = new List<ButtonWebControl>();
            if (visualization.SupportsVisibleLegend)
            {
                buttons.Add(new LegendButtonWebControl(VisualContent.Legend));
            }
            LicenseManager licenseManager = VisualContent.Context.GetService<LicenseManager>();
            if (IsInAuthorMode && licenseManager.IsEnabled(LicensedFeatures.AdvancedVisualizationProperties) && propertiesControl != null)
            {
                buttons.Add(new VisualPropertiesButtonWebControl<T>(propertiesControl));
            }
            if (IsProfessional)
            {
                buttons.Add(CreateVisualizationFeaturesButton());
            }
            else
                if (IsInAuthorMode || (IsMobileTouch && this.GetService<IWebAnalysis>().Customization.showExportVisualization))
            {
                // The dropdown is added only when the generator yields at least one item.
                if (ContextMenuAvailable())
                {
                    DropDownMenuWebControl dropDownmenu = new DropDownMenuWebControl(
                        WebControlResources.DropDownMenuTooltip,
                        string.Empty,
                        string.Empty,
                        () =>
                        {
                            return GenerateContextMenuItems(Point.Empty);
                        });
                    dropDownmenu.DropDownMenuItemClicked += DropDownMenuItemSelected;
                    buttons.Add(dropDownmenu);
                }
            }
            buttons.AddRange(CreateAdditionalHeaderButtons());
            return buttons;
        }

        protected virtual IEnumerable<ButtonWebControl> CreateAdditionalHeaderButtons()
        {
            yield break;
        }

        /// <summary>
        /// Refresh, edit-calculation and comments notifications always come first, followed by any
        /// the subclass adds.
        /// </summary>
        public IEnumerable<ButtonSpecification> GetPanelViewHeaderNotificationButtons(WebControlBase invalidationTarget)
        {
            yield return new RefreshButtonWebSpecification(VisualContent, invalidationTarget);
            yield return new EditCalculationButtonSpecification(VisualContent, invalidationTarget);
            yield return new CommentsButtonSpecification(VisualContent, invalidationTarget);

            foreach (ButtonSpecification spec in CreateAdditionalPanelViewHeaderNotificationButtons(invalidationTarget))
            {
                yield return spec;
            }
        }

        protected virtual IEnumerable<ButtonSpecification> CreateAdditionalPanelViewHeaderNotificationButtons(WebControlBase invalidationTarget)
        {
            yield break;
        }

        /// <summary>
        /// Does nothing when no properties control was created.
        /// </summary>
        public void ShowPropertiesPopout()
        {
            propertiesControl?.ShowPropertiesPopout();
        }

        /// <summary>
        /// Creates the mode- and license-dependent children here, so they stay null until attach.
        /// The properties control exists only in author mode with the advanced-properties license,
        /// and only if the subclass provides one. The group-marked control needs its license and is
        /// skipped for table plots and summary tables. The horizontal legend is docked at the
        /// model's current top or bottom side.
        /// </summary>
        internal override void AttachChildren()
        {
            base.AttachChildren();
            AddControl(descriptionView, DockStyle.Top);
            LicenseManager licenseManager = VisualContent.Context.GetService<LicenseManager>();

            if (IsInAuthorMode && licenseManager.IsEnabled(LicensedFeatures.AdvancedVisualizationProperties))
            {
                propertiesControl = CreatePropertiesControl();
                if (propertiesControl != null)
                {
                    AddControl(propertiesControl, DockStyle.None);
                }
            }

            if (GroupMarkedModel.IsLicenced(licenseManager) && !(VisualContent is TablePlot || VisualContent is SummaryTable))
            {
                groupMarkedWebControl = new GroupMarkedWebControl(visualization);
                AddControl(groupMarkedWebControl, DockStyle.None);
            }

            horizontalLegendControl = new HorizontalLegendWebViewControl(VisualContent.Legend);
            var dockStyle = VisualContent.HorizontalLegend.Dock == HorizontalLegendDock.Top ? DockStyle.Top : DockStyle.Bottom;
            AddControl(horizontalLegendControl, dockStyle);

            AddControl(legendControl, DockStyle.Right);
            AddControl(topPanel, DockStyle.Top);
            AddControl(leftPanel, DockStyle.Left);
            AddControl(rightPanel, DockStyle.Right);
            AddControl(bottomPanel, DockStyle.Bottom);
            AddControl(contextMenuControl, DockStyle.None);
        }

        /// <summary>
        /// Top, Bottom, Left and Right route the child into the matching axis container. Fill makes
        /// the child the center canvas and also adds the floating action buttons that OnResize
        /// aligns to it. Any other dock style throws.
        /// </summary>
        protected void AddPlotControl(WebControlBase childControl, DockStyle dockStyle)
        {
            switch (dockStyle)
            {
                case DockStyle.Left:
                    leftPanel.AddControl(childControl, DockStyle.Left);
                    break;
                case DockStyle.Top:
                    topPanel.AddControl(childControl, DockStyle.Top);
                    break;
                case DockStyle.Bottom:
                    bottomPanel.AddControl(childControl, DockStyle.Bottom);
                    break;
                case DockStyle.Right:
                    rightPanel.AddControl(childControl, DockStyle.Right);
                    break;
                case DockStyle.Fill:
                    centerControl = childControl;
                    AddControl(childControl, DockStyle.Fill);
                    AddControl(actionButtons, DockStyle.None);
                    break;
                default:
                    throw new EnumNotImplementedException<DockStyle>(dockStyle);
            }
        }

        /// <summary>
        /// The flag is cleared before queuing, so one pending update produces one pair of scripts.
        /// The vertical script runs before the horizontal one.
        /// </summary>
        protected override void AfterChangesCollected_DONOTUSE()
        {
            base.AfterChangesCollected_DONOTUSE();
            if (updateLegendSplitter)
            {
                updateLegendSplitter = false;
                EnqueueScript("updateLegendSplitter", UpdateLegendSplitterScript);
                EnqueueScript("updateHorizontalLegendSplitter", UpdateHorizontalLegendSplitterScript);
            }
        }

        /// <summary>
        /// Handles drags of the two legend splitters; every other callback goes to the base class.
        /// After the model is updated, the property triggers from the constructor invalidate the
        /// layout, and the flag recreates the splitters at their new position.
        /// </summary>
        protected override bool ApplyActionCore(string callbackIdentifier, string arguments)
        {
            if ("SplitterDisplaced".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                T transactVisualization = VisualContent;
                JsonBundle jsonBundle = JsonBundle.Deserialize(arguments);
                if (transactVisualization != null)
                {
                    // The legend width moves opposite to the drag when the legend is docked right.
                    // For a width of 200 and a drag of +30 pixels, a right-docked legend becomes
                    // 170 and a left-docked one 230. The result is clamped to between 0 and
                    // MaxLegendWidth, and a negative maximum yields 0.
                    int maximumWidth = MaxLegendWidth();
                    int value = Math.Max(
                        0,
                        Math.Min(transactVisualization.Legend.Width + (VisualContent.Legend.Dock == LegendDock.Right ? -jsonBundle.GetInt("Displacement", 0) : jsonBundle.GetInt("Displacement", 0)),
                            maximumWidth));
                    transactVisualization.Legend.Width = value;
                    updateLegendSplitter = true;
                }

                return true;
            }

            if ("HorizontalSplitterDisplaced".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                T transactVisualization = VisualContent;
                JsonBundle jsonBundle = JsonBundle.Deserialize(arguments);
                if (transactVisualization != null)
                {
                    // Works in pixels (rows × row height), then converts back to a whole row
                    // count. Growing drags round up and shrinking drags round down, with at least
                    // one row kept.
                    var localRowHeight = horizontalLegendControl.RowHeight;
                    int maximumHeight = MaxHorizontalLegendHeight();
                    int digit = transactVisualization.HorizontalLegend.RowCount * localRowHeight;
                    int displacement = jsonBundle.GetInt("Displacement", 0);

                    if (VisualContent.HorizontalLegend.Dock == HorizontalLegendDock.Top)
                    {
                        // For a top-docked legend, a positive displacement (downward) grows it.
                        // With a row height of 20 and 3 rows (60 px), a drag of +25 gives 85/20 =
                        // 4.25, which rounds up to 5 rows; a drag of −25 gives 35/20 = 1.75, which
                        // rounds down to 1 row.
                        double temporaryRowCount = (double)Math.Max(0, Math.Min(digit + displacement, maximumHeight)) / localRowHeight;
                        int roundedRowCount = displacement > 0 ? (int)Math.Ceiling(temporaryRowCount) : (int)Math.Floor(temporaryRowCount);
                        roundedRowCount = Math.Max(roundedRowCount, 1);
                        transactVisualization.HorizontalLegend.RowCount = roundedRowCount;
                    }
                    else if (VisualContent.HorizontalLegend.Dock == HorizontalLegendDock.Bottom)
                    {
                        // For a bottom-docked legend, the sign is reversed: a negative
                        // displacement (upward) grows it. With 3 rows of 20 px and a drag of −25,
                        // the height becomes 85 px, which rounds up to 5 rows.
                        double temporaryRowCount = (double)Math.Max(0, Math.Min(digit - displacement, maximumHeight)) / localRowHeight;
                        int roundedRowCount = displacement < 0 ? (int)Math.Ceiling(temporaryRowCount) : (int)Math.Floor(temporaryRowCount);
                        roundedRowCount = Math.Max(roundedRowCount, 1);
                        transactVisualization.HorizontalLegend.RowCount = roundedRowCount;
                    }
                    updateLegendSplitter = true;
                }

                return true;
            }

            return base.ApplyActionCore(callbackIdentifier, arguments);
        }

        /// <summary>
        /// A detached visualization gets a box with no classes and no stylesheet; an attached one
        /// carries its CSS classes and its stylesheet.
        /// </summary>
        protected override Box CreateBoxCore(Box parentBox)
        {
            if (!IsAttached)
            {
                return new WebControlBox(ContainmentModel.VisualContent, this, parentBox, null, null, null);
            }

            return new WebControlBox(ContainmentModel.VisualContent, this, parentBox, visualization.EnumerateClasses(), VisualContent.StyleSheet, null);
        }

        protected virtual VisualPropertiesWebControl<T> CreatePropertiesControl()
        {
            return null;
        }

        /// <summary>
        /// The button is kept in a field so that Dispose can release it.
        /// </summary>
        protected virtual ButtonWebControl CreateVisualizationFeaturesButton()
        {
            featuresButton = new VisualizationFeaturesButton(VisualContent.DocumentNodeId, GetPlotWebViewId());
            return featuresButton;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                featuresButton?.Dispose();
                featuresButton = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Emits the stylesheet override for this container, or its one-time removal. Then, except
        /// on mobile touch, emits the right-click binding and replays the current issues.
        /// Right-click targets the center control's element when one exists, and otherwise this
        /// control's element.
        /// </summary>
        protected override void GetContentInitializationScripts(StringBuilder scriptBuilder)
        {
            base.GetContentInitializationScripts(scriptBuilder);

            StyleSheet styleSheet = VisualContent.StyleSheet;
            // The "#Id" selector is passed as a JSON string literal to the style manager calls.
            string controlIdJson = JsonSerializer.Serialize("#" + Id);

            //add or remove style override for the container
            if (styleSheet.IsValid && !styleSheet.IsEmpty)
            {
                var json = styleSheet.GenerateHtmlCssForOverride(ContainmentModel.VisualContent, Id);
                string script = "Elteno.StyleManager.updateOverride({0}, {1});".FormatInvariant(controlIdJson, json.ToJson());
                scriptBuilder.Append(script);
                hasStyleSheetOverride = true;
            }
            else if (hasStyleSheetOverride)
            {
                string script = "Elteno.StyleManager.removeOverride({0});".FormatInvariant(controlIdJson);
                scriptBuilder.Append(script);
                hasStyleSheetOverride = false;
            }

            if (IsMobileTouch)
            {
                return;
            }

            if (!OverrideContextMenu && ContextMenuAvailable())
            {
                scriptBuilder.AppendFormat("Elteno.Visuals.PlotContextMenu.bindVisualizationRightClick('{0}','{1}','{2}');", centerControl != null ? centerControl.Id : Id,
                    GetPlotWebViewId().ToString(), this.contextMenuControl.View.Id);
            }

            if (currentIssues != null)
            {
                RaiseOnPlotIssuesClientEvent(scriptBuilder);
            }
        }

        /// <summary>
        /// Layout works inside the box padding. The axis panels and horizontal legend are measured
        /// against the available area, and the description against the client area. The vertical
        /// legend's size is the model's stored width rather than a measurement. Each visible legend
        /// sets the splitter flag so its bar follows the new bounds.
        /// </summary>
        protected override void OnResize(Rectangle availableArea)
        {
            base.OnResize(availableArea);
            Box controlBox = Box;
            Point clientAreaOffset = Point.Empty;

            if (controlBox != null)
            {
                clientAreaOffset = new Point(controlBox.PaddingLeft, controlBox.PaddingTop);
            }

            // Update the pseudo element classes on the element
            UpdatePseudoClasses();

            Rectangle clientArea = new Rectangle(clientAreaOffset, ClientSize);
            int topSize = topPanel.GetPreferredOuterSize(availableArea.Size).Height;
            int bottomSize = bottomPanel.GetPreferredOuterSize(availableArea.Size).Height;
            int leftSize = leftPanel.GetPreferredOuterSize(availableArea.Size).Width;
            int rightSize = rightPanel.GetPreferredOuterSize(availableArea.Size).Width;
            int legendSize = VisualContent.Legend.Visible ? VisualContent.Legend.Width : 0;
            int descriptionSize = descriptionView.Visible ? descriptionView.GetPreferredOuterSize(clientArea.Size).Height : 0;
            int horizontalLegendSize = horizontalLegendControl != null && HorizontalLegendVisible ? horizontalLegendControl.GetPreferredOuterSize(availableArea.Size).Height : 0;

            VisualizationLayout layout = VisualizationLayout.Create(clientArea, topSize, bottomSize, leftSize, rightSize, descriptionSize, VisualContent.Legend.Visible,
                legendSize, VisualContent.Legend.Dock, horizontalLegendSize, VisualContent.HorizontalLegend.Dock);

            // The description gets bounds only once a plot control exists.
            if (descriptionView.Visible && centerControl != null)
            {
                descriptionView.Bounds = layout.DescriptionBounds;
            }

            leftPanel.Bounds = layout.LeftPanelBounds;
            rightPanel.Bounds = layout.RightPanelBounds;
            topPanel.Bounds = layout.TopPanelBounds;
            bottomPanel.Bounds = layout.BottomPanelBounds;

            if (centerControl != null)
            {
                centerControl.Bounds = layout.CanvasBounds;
                actionButtons.UpdateBounds(layout.CanvasBounds);
            }

            if (LegendVisible)
            {
                LegendControl.Bounds = layout.LegendBounds;
                LegendControl.UpdateSizeDependentLegend();
                updateLegendSplitter = true;
            }
            else if (visibleLegendSplitter)
            {
                updateLegendSplitter = true;
            }

            if (HorizontalLegendVisible)
            {
                horizontalLegendControl.Bounds = layout.HorizontalLegendBounds;
                updateLegendSplitter = true;
            }
            else if (visibleHorizontalLegendSplitter)
            {
                updateLegendSplitter = true;
            }
        }

        /// <summary>
        /// Looks in this control's own children first, then in the left, top, bottom and right
        /// containers, and removes the child from the first place that contains it. An unknown
        /// child is ignored.
        /// </summary>
        protected void RemovePlotControl(WebControlBase childControl)
        {
            if (Controls.Contains(childControl))
            {
                RemoveControl(childControl);
            }
            else
                    if (leftPanel.Controls.Contains(childControl))
            {
                leftPanel.RemoveControl(childControl);
            }
            else
                        if (topPanel.Controls.Contains(childControl))
            {
                topPanel.RemoveControl(childControl);
            }
            else
                            if (bottomPanel.Controls.Contains(childControl))
            {
                bottomPanel.RemoveControl(childControl);
            }
            else
                                if (rightPanel.Controls.Contains(childControl))
            {
                rightPanel.RemoveControl(childControl);
            }
        }

        /// <summary>
        /// A null collection throws. The client update is queued as a script, and the issues are
        /// also kept for later re-initialization.
        /// </summary>
        protected void UpdateIssues(VisualizationIssueCollection issues)
        {
            Robustness.ValidateArgumentNotNull("issues", issues);
            currentIssues = issues;
            EnqueueScript("UpdatePlotIssues", RaiseOnPlotIssuesClientEvent);
        }

        /// <summary>
        /// Uses the panel bounds from the last layout. With a client width of 800, a left panel of
        /// 50 and a right panel of 30, the result is 800 − 100 − 3 − 50 − 30 = 617.
        /// </summary>
        private int MaxLegendWidth()
        {
            return ClientSize.Width - MinimumPlotCanvasSpan - 3 - leftPanel.Bounds.Width - rightPanel.Bounds.Width;
        }
        /// <summary>
        /// Same rule vertically: client height minus the canvas minimum, the 3-pixel bar, and the
        /// top and bottom panel heights from the last layout.
        /// </summary>
        private int MaxHorizontalLegendHeight()
        {
            return ClientSize.Height - MinimumPlotCanvasSpan - 3 - topPanel.Bounds.Height - bottomPanel.Bounds.Height;
        }

        private void UpdateLegendSplitterScript(StringBuilder sb)
        {
            // Existing splitters are removed first, so a hidden legend also drops its splitter.
            // The horizontal script removes every splitter for this Id only when no vertical
            // legend is visible, so the two must run in the queued order.
            sb.AppendFormat(CultureInfo.InvariantCulture, "Splitter.removeSplitters('{0}');", Id);
            // Recorded so OnResize knows whether a bar exists that may need removing later.
            visibleLegendSplitter = LegendVisible;
            if (!visibleLegendSplitter)
            {
                return;
            }
            int maximumWidth = MaxLegendWidth();
            bool isLegendDockRight = VisualContent.Legend.Dock == LegendDock.Right;
            Rectangle bounds = LegendControl.Bounds;
            JsonBundle jsonBundle = new JsonBundle();
            // The 3-pixel bar straddles the legend edge that faces the canvas: one pixel left of
            // the legend's left side when it is docked right, and one pixel left of its right edge
            // when it is docked left.
            jsonBundle["x"] = isLegendDockRight ? bounds.X - 1 : bounds.X + bounds.Width - 1;
            jsonBundle["y"] = bounds.Y;
            jsonBundle["width"] = 3;
            jsonBundle["height"] = bounds.Height;

            // A new Guid names each created splitter. The two numbers are the allowed travel to
            // the left and to the right. For a right-docked legend that is 200 wide with a maximum
            // of 617, the bar may move 417 left (growing) or 200 right (shrinking); for a
            // left-docked one, the two numbers swap. Drags come back as SplitterDisplaced.
            sb.AppendFormat(CultureInfo.InvariantCulture,
                "Splitter.create('{0}','{1}',{2}, true, {3},{4},function(disp){{Ajax.enqueueRequest('{0}', 'SplitterDisplaced', JSON.stringify({{ 'Displacement': disp }}));}});", Id,
                Guid.NewGuid(), JsonSerializer.Serialize(jsonBundle), isLegendDockRight ? maximumWidth - bounds.Width : bounds.Width, isLegendDockRight ? bounds.Width : maximumWidth - bounds.Width);
        }

        private void UpdateHorizontalLegendSplitterScript(StringBuilder sb)
        {
            if (!LegendVisible)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, "Splitter.removeSplitters('{0}');", Id);
            }
            // Recorded so OnResize queues one more update after the horizontal legend is hidden.
            visibleHorizontalLegendSplitter = HorizontalLegendVisible;
            if (!visibleHorizontalLegendSplitter)
            {
                return;
            }
            int maximumHeight = MaxHorizontalLegendHeight();
            bool isLegendDockBottom = VisualContent.HorizontalLegend.Dock == HorizontalLegendDock.Bottom;
            Rectangle bounds = horizontalLegendControl.Bounds;
            JsonBundle jsonBundle = new JsonBundle();
            jsonBundle["x"] = bounds.X;
            // The 3-pixel bar sits one pixel above the legend's top edge when it is docked at the
            // bottom, and one pixel above its bottom edge when it is docked at the top.
            jsonBundle["y"] = isLegendDockBottom ? bounds.Top - 1 : bounds.Y + bounds.Height - 1;
            jsonBundle["width"] = bounds.Width;
            jsonBundle["height"] = 3;

            // The numbers are the allowed upward and downward travel. A bottom-docked legend can
            // move up by the maximum minus its height (growing) and down by its height; for a
            // top-docked legend, the two numbers swap. Drags come back as
            // HorizontalSplitterDisplaced.
            sb.AppendFormat(CultureInfo.InvariantCulture,
                "Splitter.create('{0}','{1}',{2}, false, {3},{4},function(disp){{Ajax.enqueueRequest('{0}', 'HorizontalSplitterDisplaced', JSON.stringify({{ 'Displacement': disp }}));}});", Id,
                Guid.NewGuid(), JsonSerializer.Serialize(jsonBundle), isLegendDockBottom ? maximumHeight - bounds.Height : bounds.Height, isLegendDockBottom ? bounds.Height : maximumHeight - bounds.Height);
        }

        /// <summary>
        /// Adds the plot web view id to the issues bundle so the client can match it to the view.
        /// Nothing is emitted when no issues were set.
        /// </summary>
        private void RaiseOnPlotIssuesClientEvent(StringBuilder sb)
        {
            if (currentIssues != null)
            {
                JsonBundle jsonBundle = currentIssues.ToBundle();
                jsonBundle["viewId"] = GetPlotWebViewId().ToString();
                sb.AppendFormat("Elteno.Visuals.onPlotIssues($('#{0}'),{1});", Id, jsonBundle.ToJson());
            }
        }

        /// <summary>
        /// Triggered when the referenced data tables start or finish refreshing.
        /// </summary>
        private void Refreshing()
        {
            if (VisualContent.Data.DataTableReference == null)
            {
                return;
            }

            if (centerControl == null)
            {
                //if the webcontrol for the plot is null it means that the visualiztion is hidden
                //there is no overlay to hide in that instance
                return;
            }

            if (centerControl is IControlHostWebControl)
            {
                //If the web control is a controlhost its already showing a overlay so we skip it
                return;
            }

            // The key is per center control. The script body checks the tables when the script is
            // built, so it shows the overlay while any referenced table is still refreshing and
            // hides it once none is.
            EnqueueScript("ShowOrHidePlotOverlay_" + centerControl.Id, sb =>
            {
                if (VisualContent.ReferencedDataTables.Any(dataTable => dataTable.Refreshing))
                {
                    sb.AppendFormat("Elteno.Progress.showPlotOverlay('{0}');", centerControl.Id);
                }
                else
                {
                    sb.AppendFormat("Elteno.Progress.hidePlotOverlay('{0}');", centerControl.Id);
                }
            });
        }

        /// <summary>
        /// Only reachable through the public constructor's this() chain.
        /// </summary>
        private VisualizationWebControl()
        {
        }

        private class ContextMenuWebViewControl : WebViewControl<ContextMenuWebView>
        {
            public ContextMenuWebViewControl(VisualizationWebControl<T> webControl)
                : base(new ContextMenuWebView(webControl))
            {
            }

            /// <summary>
            /// Marks the wrapper as a script node for the web control framework.
            /// </summary>
            protected override bool IsScriptNode => true;
        }

        private class ContextMenuWebView : NonDocumentWebView
        {
            private readonly VisualizationWebControl<T> webControl;
            /// <summary>
            /// Keyed by item identifier, holding every top-level item and its descendants. Add
            /// throws if two items in one menu share an identifier.
            /// </summary>
            private readonly Dictionary<string, DropDownMenuItem> contextMenuItemDictionary = new Dictionary<string, DropDownMenuItem>();

            public ContextMenuWebView(VisualizationWebControl<T> webControl) : base(webControl.VisualContent)
            {
                // Construction fails early when application-thread settings are absent; the
                // background read below marshals its work through ApplicationThread.
                Robustness.ValidateNotNull(ApplicationThread.ApplicationThreadSettings);
                this.webControl = webControl;
            }
            /// <summary>
            /// Lazy: the dictionary is cleared and refilled only as the result is enumerated, so
            /// callers must enumerate it fully before clicks arrive. Users who are not authors lose
            /// EditOnly items, but the filter applies only to top-level items; their children are
            /// registered regardless.
            /// </summary>
            public IEnumerable<DropDownMenuItem> InitContextMenu(Point point)
            {
                void AddDropDownMenuItem(DropDownMenuItem dropDownMenuItem)
                {
                    contextMenuItemDictionary.Add(dropDownMenuItem.Identifier, dropDownMenuItem);
                    if (dropDownMenuItem.Children != null)
                    {
                        foreach (DropDownMenuItem child in dropDownMenuItem.Children)
                        {
                            AddDropDownMenuItem(child);
                        }
                    }
                }

                contextMenuItemDictionary.Clear();
                var author = webControl.IsInAuthorMode;
                foreach (DropDownMenuItem dropDownMenuItem in webControl.GenerateContextMenuItems(point).Where(mi => author || !mi.EditOnly))
                {
                    AddDropDownMenuItem(dropDownMenuItem);
                    yield return dropDownMenuItem;
                }
            }

            /// <summary>
            /// An identifier that is not in the dictionary produces an error notification instead
            /// of an exception.
            /// </summary>
            public void OnClick(DropDownMenuEventArgs e)
            {
                if (contextMenuItemDictionary.TryGetValue(e.Arguments, out var menuItem))
                {
                    menuItem.OnClicked();
                }
                else
                {
                    this.RequireService<NotificationService>().AddErrorNotification("Unhandled menu item",
                        "The clicked menu item does not have a registered handler");
                }
            }
           
            protected override void InitializeCore(StringBuilder scriptBuilder)
            {
            }

            /// <summary>
            /// The client's "ItemClicked" modify is routed through the virtual
            /// DropDownMenuItemSelected, so subclasses can intercept it. Any other method throws.
            /// </summary>
            protected override void InvokeModifyCore(string method, string args)
            {
                if ("ItemClicked".EqualsOrdinal(method))
                {
                    webControl.DropDownMenuItemSelected(this, new DropDownMenuEventArgs(args, null));
                    return;
                }
                throw ExceptionHelper.NotImplemented("Unexpected modify");
            }

            /// <summary>
            /// The client's "GetContextMenu" read arrives on a background thread. Menu generation
            /// and JSON serialization run through ApplicationThread.Invoke, and the captured json
            /// is returned after Invoke completes.
            /// </summary>
            protected override IReadResult InvokeReadOnBackgroundThreadCore(string method, string args)
            {
                if ("GetContextMenu".EqualsOrdinal(method))
                {
                    var point = JsonPoint.Deserialize(args);
                    string json = null;

                    ApplicationThread.Invoke(new ApplicationInvocation(() =>
                        {
                            DropDownMenuItem[] items = InitContextMenu(new Point(point.x, point.y)).ToArray();
                            json = DropDownMenuItem.ToJson(items);
                        }
                    ));

                    return new JsonReadResult(json);
                }
                return base.InvokeReadOnBackgroundThreadCore(method, args);
            }
        }

        /// <summary>
        /// Enabled state is computed on each read from the ungroup model for this visualization.
        /// </summary>
        private class UngroupFromMarkedDropDownMenuItem : DropDownMenuItem
        {
            private readonly Visualization visual;

            public UngroupFromMarkedDropDownMenuItem(Visualization visual) : base("UngroupFromMarked", UngroupMarkedModel.MenuTextWeb)
            {
                this.visual = visual;
            }

            public override bool Enabled => UngroupMarkedModel.IsEnabled(visual);

            /// <summary>
            /// Runs the ungroup under a progress display. Cancelling is swallowed, and the click is
            /// reported as handled either way.
            /// </summary>
            public override bool OnClicked()
            {
                try
                {
                    visual.Context.GetService<ProgressService>().ExecuteWithProgress(UngroupMarkedModel.MenuTextWeb,
                        WebControlResources.UngroupFromMarked_UngroupProgressDescription, () =>
                            UngroupMarkedModel.Ungroup(visual));
                }
                catch (ProgressCanceledException)
                {
                }

                return true;
            }
        }

        private class GroupFromMarkedDropDownMenuItem : DropDownMenuItem
        {
            private readonly GroupMarkedWebControl groupMarkedWebControl1;

            public GroupFromMarkedDropDownMenuItem(GroupMarkedWebControl groupMarkedWebControl1) : base("GroupFromMarked", GroupMarkedModel.MenuTextWeb)
            {
                this.groupMarkedWebControl1 = groupMarkedWebControl1;
            }

            /// <summary>
            /// Mirrors the group-marked control's enabled state; clicking opens that control's
            /// dialog.
            /// </summary>
            public override bool Enabled => groupMarkedWebControl1.Enabled;

            public override bool OnClicked()
            {
                groupMarkedWebControl1.ShowDialog();
                return true;
            }
        }

        /// <summary>
        /// Container for axis controls docked on one side of the canvas. It is hidden when it has
        /// no children or a zero-area client rectangle.
        /// </summary>
        private class AxisContainer : WebControlBase
        {
            public override bool Visible
            {
                get
                {
                    if (Controls.Count == 0)
                    {
                        return false;
                    }
                    Size size = ClientSize;
                    return size.Width > 0 && size.Height > 0;
                }
            }

            /// <summary>
            /// Adds up the heights of visible children for Top or Bottom docking, or their widths
            /// for Left or Right. The sum fills both dimensions, and OnResize reads only the
            /// relevant one. Other dock styles throw, but only if a visible child exists; an empty
            /// container returns 0×0.
            /// </summary>
            internal override Size GetPreferredInnerSize(Size proposedInnerSize)
            {
                int totalSize = 0;
                foreach (WebControlBase control in Controls.Where(control => control.Visible))
                {
                    switch (Dock)
                    {
                        case DockStyle.Top:
                        case DockStyle.Bottom:
                            totalSize += control.GetPreferredOuterSize(proposedInnerSize).Height;
                            break;
                        case DockStyle.Left:
                        case DockStyle.Right:
                            totalSize += control.GetPreferredOuterSize(proposedInnerSize).Width;
                            break;
                        default:
                            throw ExceptionHelper.InvalidOperation("An AxisContainer object is supposed to be docked Left, Right, Top or Bottom");
                    }
                }
                return new Size(totalSize, totalSize);
            }
        }
    }
}
