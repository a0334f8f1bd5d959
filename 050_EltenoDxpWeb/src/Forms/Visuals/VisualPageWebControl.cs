/*
 * Connects a document page of visual panels to its browser-side layout: it keeps one child web
 * control per panel and queues client scripts that describe panel bounds, splitters, annotations,
 * the empty-page state and the maximized state. The constructor subscribes to document triggers,
 * so changes to panels, splitters, canvas size, data tables and annotations lead to BuildLayout,
 * Update, UpdateAnnotations or InvalidateContent. BuildLayout brings the panelToWebControl map in
 * line with the page's panels. ResizePanels then computes a new VisualizationAreaLayout, publishes
 * it through the layout service and positions each child control, and Update queues a script built
 * from that shared layout. Client callbacks arrive through ApplyActionCore, which reads a JSON
 * argument bundle for each identifier and changes the page inside transactions; the triggers then
 * drive the redraw.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;

using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.PlotHeuristics;
using Elteno.Dxp.Application.Recommendations;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView.Json;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Visuals.Plots;
using Elteno.Dxp.Web.Mods;
using Elteno.Dxp.Internal.Utilities;

using SysPoint = System.Drawing.Point;
using SysPointF = System.Drawing.PointF;
using SysSize = System.Drawing.Size;
using SysRectangle = System.Drawing.Rectangle;

namespace Elteno.Dxp.Web.Forms.Visuals
{
    /// <summary>Defines the client part (WebConnector) for a VisualPage</summary>
    internal sealed class VisualPageWebControl : WebControlBase
    {
        /// <summary>
        /// The page this control renders. Every trigger, callback handler and script builder reads
        /// it, and it is set once in the constructor.
        /// </summary>
        private readonly Page page;
        /// <summary>
        /// Maps each page panel that had a visual when it was added to its child web control.
        /// BuildLayout keeps the key set in step with page.VisualPanels, and
        /// RemoveCorrespondingControls relies on each key having been added exactly once.
        /// </summary>
        private readonly Dictionary<VisualPanel, VisualPanelWebControl> panelToWebControl = new Dictionary<VisualPanel, VisualPanelWebControl>();
        /// <summary>
        /// Document node id of the annotation the client should open for editing. AddAnnotation and
        /// CopyAnnotation set it, GetAnnotationsBundle sends it as "editId", and an
        /// UpdateAnnotationState callback clears it.
        /// </summary>
        private Guid? annotationInEditMode;

        /// <summary>
        /// Area passed to the last OnResize call. The next call compares against it, so panels are
        /// laid out again only when the area actually changes. Resetting it to Empty makes the next
        /// resize count as a change.
        /// </summary>
        private SysRectangle previousAvailableArea;
        /// <summary>
        /// Companion web view for the page. Its Invalidated and Updated events are forwarded into
        /// this control, and its Id is passed to the client layout init script. Dispose sets it to
        /// null.
        /// </summary>
        private VisualPageWebView visualPageWebView;
        /// <summary>
        /// Backing field for the layout mode returned by the most recent PerformLayout in
        /// ResizePanels.
        /// </summary>
        private VisualizationAreaLayoutMode visualizationAreaLayoutMode;

        /// <summary>Create a new WebConnector for a VisualPage</summary>
        /// <param name="page"></param>
        public VisualPageWebControl(Page page)
        {
            this.page = page;

            // if either the ShowActiveVisualMaximized property on the Page changes or when any VisualPanels are added/removed/set...
            Trigger pageTrigger = Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(this.page, Page.PropertyNames.ShowActiveVisualMaximized),
                Trigger.CreatePropertyTrigger(this.page.VisualPanels, DocumentNodeListBase<VisualPanel>.PropertyNames.Items),
                Trigger.CreatePropertyTrigger(this.page.Crosses, DocumentNodeListBase<CrossModel>.PropertyNames.Items),
                Trigger.CreatePropertyTrigger(this.page.Splitters, DocumentNodeListBase<SplitterModel>.PropertyNames.Items));

            // ...OR if any VisualPanels in te page VisualPanels list has been moved...
            Trigger panelMovedTrigger = Trigger.CreateSubTreeTrigger(
                this.page.VisualPanels,
                typeof(SplitterChildNode),
                SplitterChildNode.PropertyNames.RelativeBounds);

            // A change to a splitter's FixedPosition also moves panel bounds, so it feeds the same
            // BuildLayout handler as panel moves and list changes.
            Trigger fixedPositionTrigger = Trigger.CreateSubTreeTrigger(
                this.page.Splitters,
                typeof(SplitterModel),
                SplitterModel.PropertyNames.FixedPosition);

            // ...update the whole layout.
            EventManager.AddEventHandler(BuildLayout, panelMovedTrigger, pageTrigger, fixedPositionTrigger);

            //if the page active visual reference changes...
            EventManager.AddEventHandler(
                OnActiveVisualChanged,
                Trigger.CreatePropertyTrigger(page, Page.PropertyNames.ActiveVisualReference));

            //If Visuals have been replaced
            Trigger visualTrigger = Trigger.CreateSubTreeTrigger(this.page.VisualPanels, typeof(VisualPanel), VisualPanel.PropertyNames.Visual);
            // Replacing a panel's visual leaves the set of panels unchanged, so this handler only
            // queues a script update and does not rebuild child controls.
            EventManager.AddEventHandler(OnVisualsSwapped, visualTrigger);

            // Fires when the visualization canvas size inputs of the page change.
            Trigger visualizationCanvasTrigger = page.GetVisualizationCanvasSizeTrigger();
            EventManager.AddEventHandler(() =>
            {
                // Clearing the stored area makes the next OnResize see a difference even when it
                // receives the same rectangle, so ResizePanels runs again after the content is
                // invalidated.
                this.previousAvailableArea = SysRectangle.Empty;
                this.InvalidateContent();
            },
            visualizationCanvasTrigger);

            // Tables of the owning document. Adding or removing a table, or toggling
            // IncludeInAxisControls on any table, changes what an empty page offers.
            DataTableCollection dataTables = this.page.Context.GetService<Document>().Data.Tables;
            Trigger includeInAxisControlsTrigger =
                Trigger.CreateCompositeTrigger(
                    Trigger.CreatePropertyTrigger(dataTables, DataTableCollection.PropertyNames.Items),
                    Trigger.CreateSubTreeTrigger(
                        dataTables,
                        typeof(DataTable),
                        DataTable.PropertyNames.IncludeInAxisControls));
            // These data-table changes matter only to the empty-page face, so they trigger a
            // reload only while the page has no visuals.
            EventManager.AddEventHandler(
                () =>
                {
                    //Reload face if there are no base visuals on page.
                    if (!page.Visuals.Any())
                    {
                        this.InvalidateContent();
                    }
                },
                includeInAxisControlsTrigger);

            // LastModified on any annotation, item changes in any annotation collection,
            // ShowAnnotations on any visual, and a panel's visual being swapped all queue the
            // annotation-only script from UpdateAnnotations instead of a full Update.
            Trigger annotationTrigger = Trigger.CreateSubTreeTrigger(page.Visuals, typeof(Annotation), Annotation.PropertyNames.LastModified);
            EventManager.AddEventHandler(UpdateAnnotations,
                Trigger.CreateSubTreeTrigger(page.Visuals, typeof(AnnotationCollection), AnnotationCollection.PropertyNames.Items),
                annotationTrigger,
                Trigger.CreateSubTreeTrigger(page.Visuals, typeof(Visual), Visual.PropertyNames.ShowAnnotations),
                Trigger.CreateSubTreeTrigger(page.VisualPanels, typeof(VisualPanel), VisualPanel.PropertyNames.Visual));

            // The handlers are attached before Register is called, so events the web view raises
            // from registration onward reach this control. The view gets this control as its
            // service provider.
            this.visualPageWebView = new VisualPageWebView(page);
            this.visualPageWebView.RegisterServiceProvider(this);
            this.visualPageWebView.Invalidated += this.VisualPageWebViewInvalidated;
            this.visualPageWebView.Updated += this.VisualPageWebViewUpdated;
            visualPageWebView.Register();
        }

        /// <summary>
        /// The current VisualizationAreaLayout of the page
        /// </summary>
        public VisualizationAreaLayout VisualizationAreaLayout
        {
            get
            {
                // The layout is not cached here. Each read asks the VisualizationAreaLayoutService
                // and yields null when that service cannot be found.
                var vizLayoutService = this.GetService<VisualizationAreaLayoutService>();
                return vizLayoutService?.CurrentLayout;
            }
            set
            {
                // When no service is found the assignment is dropped, and later reads of the
                // getter keep returning null.
                var vizLayoutService = this.GetService<VisualizationAreaLayoutService>();
                if (vizLayoutService != null)
                {
                    vizLayoutService.CurrentLayout = value;
                }
            }
        }

        /// <summary>
        /// The current VisualizationAreaLayoutMode of the page
        /// </summary>
        private VisualizationAreaLayoutMode VisualizationAreaLayoutMode
        {
            get
            { return this.visualizationAreaLayoutMode; }
            set
            {
                // Logs only on an actual change of mode. Any value other than Standard is logged
                // as "Mobile"; for example, a switch to SingleColumn logs "Mobile".
                if (this.visualizationAreaLayoutMode != value)
                {
                    AnalysisApplication.LogAction(AnalysisAction.VisualizationAreaLayoutMode,
                        true, value == VisualizationAreaLayoutMode.Standard ? "Standard" : "Mobile");
                }

                this.visualizationAreaLayoutMode = value;
            }
        }

        /// <summary>
        /// Determines whether properties button is enabled for selected visual.
        /// </summary>
        /// <returns></returns>
        public bool IsPropertiesButtonEnabled()
        {
            // Works out the button state by matching the active visual against each mapped panel's
            // visual. Only a plot content control can report that the button is enabled.
            Visual visual = page.ActiveVisualReference;
            if (visual == null)
            {
                return false;
            }

            foreach (var kvp in panelToWebControl)
            {
                // The first mapped panel whose visual equals the active one decides the result. If
                // its content is not a plot control the answer is false, and no other panels are
                // checked.
                if (kvp.Key.Visual.Equals(visual))
                {
                    var plot = kvp.Value.VisualContentControl as IPlotWebControl;
                    return plot != null && plot.IsPropertiesButtonEnabled;
                }
            }

            return false;
        }

        /// <summary>
        /// Shows properties pop-out for selectd visual, if the visual supports it.
        /// </summary>
        /// <returns></returns>
        public void ShowPropertiesPopout()
        {
            // Uses the same lookup as IsPropertiesButtonEnabled. It does nothing when there is no
            // active visual, no mapped panel shows it, or that panel's content is not a plot
            // control.
            Visual visual = page.ActiveVisualReference;
            if (visual == null)
            {
                return;
            }

            foreach (var kvp in panelToWebControl)
            {
                if (kvp.Key.Visual.Equals(visual))
                {
                    var plot = kvp.Value.VisualContentControl as IPlotWebControl;
                    if (plot == null)
                    {
                        return;
                    }

                    plot.ShowPropertiesPopout();
                    return;
                }
            }
        }

        /// <summary>
        /// Attaches the new child controls when page is attached
        /// </summary>
        internal override void AttachChildren()
        {
            base.AttachChildren();

            // After the base attaches the existing children, BuildLayout creates controls for the
            // page's current panels and computes the first layout.
            this.BuildLayout();
        }

        /// <summary>
        /// Dispatches client callbacks by ordinal comparison of the identifier. Each recognized
        /// identifier returns true even when its arguments resolve to nothing, so it never falls
        /// through to attachment handling or to the base. Unrecognized identifiers go first to
        /// attachment drag/drop and then to the base class.
        /// </summary>
        protected override bool ApplyActionCore(string callbackIdentifier, string arguments)
        {
            if ("SplitterDisplaced".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                SplitterDisplaced(arguments);
                return true;
            }

            if ("SwapPanels".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                // Both ids are document node Guids sent as strings. If either fails to parse or
                // resolve to an attached panel, nothing is swapped, but the callback still counts
                // as handled.
                JsonBundle jsonBundle = JsonBundle.Deserialize(arguments);
                string targetIdentifier = jsonBundle.GetString("targetId");
                string sourceIdentifier = jsonBundle.GetString("sourceId");

                var targetVisualPanel = this.GetVisualPanelFromId(targetIdentifier);
                var sourceVisualPanel = this.GetVisualPanelFromId(sourceIdentifier);
                if (targetVisualPanel != null && sourceVisualPanel != null)
                {
                    this.page.SwapPanels(targetVisualPanel, sourceVisualPanel);
                }

                return true;
            }

            if ("CreateModVisual".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                var bundle = JsonBundle.Deserialize(arguments);
                var modId = bundle.GetString("id");
                // When the bundle has no "location", the mod is looked up in the installed
                // Library.
                ModLocation modLocation = bundle.GetEnumValue("location", ModLocation.Library);
                string actionLogOrigin = bundle.GetString("origin");

                var targetVisualPanelIdentifier = bundle.GetString("targetId");
                var dropSide = bundle.GetString("side");

                switch (modLocation)
                {
                    // A mod already held by the document is added after a trust check. The visual
                    // is then created in a document transaction that wraps the internal drop
                    // transaction.
                    case ModLocation.Document:

                        Document document = page.Context.GetAncestor<Document>();

                        ManagedModDefinition managedMod;
                        if (document.ModManager.TryGet(modId, out managedMod))
                        {
                            var modWebView = ModManagementWebView.Find(this.page);
                            modWebView.AddExistingModWithTrustCheck(managedMod, () => document.Transactions.ExecuteTransaction(() =>
                            {
                                this.CreateVisualWithinDropTransaction(
                                () => managedMod.AddModVisualizationToActivePage(actionLogOrigin),
                                targetVisualPanelIdentifier,
                                dropSide);
                            }));
                        }

                        break;

                    // An installed mod is added after a confirmation. The callback receives the
                    // added mod m and creates its visualization through the same drop helper.
                    case ModLocation.Library:
                        var repository = this.page.RequireService<InstalledMods>();
                        InstalledMod repositoryMod;
                        if (repository.TryGet(modId, out repositoryMod))
                        {
                            var modWebView = ModManagementWebView.Find(this.page);
                            modWebView.AddModWithConfirmation(repositoryMod.Definition, repositoryMod.Origin, m =>
                                this.CreateVisualWithinDropTransaction(() => m.AddModVisualizationToActivePage(actionLogOrigin),
                                targetVisualPanelIdentifier,
                                dropSide));
                        }

                        break;
                }

                return true;
            }

            // A "typeId" that matches a factory's TypeId.Name ordinally inserts a new visual of
            // that type. Only when no factory matches is "recommendationId" used instead.
            if ("CreateVisual".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                var bundle = JsonBundle.Deserialize(arguments);
                string visualTypeId = bundle.GetString("typeId");
                string recommendationId = bundle.GetString("recommendationId");
                string targetVisualPanelIdentifier = bundle.GetString("targetId");
                string dropSide = bundle.GetString("side");
                string actionLogOrigin = bundle.GetString("origin");

                VisualRegistry visualRegistry = page.Context.GetService<VisualRegistry>();
                VisualFactory visualFactory =
                    visualRegistry.Factories.FirstOrDefault(f => string.Equals(f.TypeId.Name, visualTypeId, StringComparison.Ordinal));

                var document = page.Context.GetAncestor<Document>();
                if (visualFactory != null)
                {
                    // Captured outside the transaction so that auto-configuration can run after
                    // the insert transaction has finished.
                    Visual createdVisual = null;
                    document.Transactions.ExecuteTransaction(() =>
                    {
                        CreateVisualWithinDropTransaction(
                            () =>
                            {
                                createdVisual = UserActions.InsertNewVisual(document, visualFactory.TypeId, actionLogOrigin);
                                return createdVisual;
                            },
                            targetVisualPanelIdentifier,
                            dropSide);
                    });
                    // Auto-configuration with progress runs after ExecuteTransaction returns, so
                    // its work is not part of the insert transaction.
                    createdVisual.InternalContent.AutoConfigureWithProgress();
                }
                else
                {
                    // The recommendation path is reached only when no factory matched the type id.
                    // An empty or missing recommendation id ends the callback without changes.
                    if (!string.IsNullOrEmpty(recommendationId))
                    {
                        var recommendationsCache = this.GetService<RecommendationsCache>();
                        // Yields null when the cache service is missing or the id is not cached.
                        // Either way nothing is created.
                        Recommendation recommendation = recommendationsCache?.Get(recommendationId);

                        if (recommendation != null)
                        {
                            // A cached recommendation that is no longer valid is dropped without
                            // creating anything.
                            if (!recommendation.IsValid)
                            {
                                return true;
                            }

                            document.Transactions.ExecuteTransaction(() =>
                            {
                                Visual visual = this.CreateVisualWithinDropTransaction(
                                    () => recommendation.CreateVisual(page),
                                    targetVisualPanelIdentifier,
                                    dropSide);

                                // The recommendation may create no visual. In that case no marking
                                // is assigned and nothing is logged.
                                if (visual != null)
                                {
                                    //Set the default marking to the Visualization
                                    Visualization visualization = visual.As<Visualization>();
                                    if (visualization != null)
                                    {
                                        // A new visualization starts on the document's default
                                        // marking.
                                        visualization.Data.MarkingReference = document.Data.Markings.DefaultMarkingReference;
                                    }

                                    // The origin is logged with a suffix. For example, origin
                                    // "library" is logged as "library - dragDrop".
                                    AnalysisApplication.LogAction(AnalysisAction.CreateVisualization, true,
                                        visual.TypeId.Name,
                                        recommendation.Input.GetNameForLogging(),
                                        actionLogOrigin + " - dragDrop");
                                }
                            });
                        }
                    }
                }

                return true;
            }

            // Moves a panel, or a duplicate of it, to the page or next to a target panel on a
            // given side.
            if ("MovePanels".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                var bundle = JsonBundle.Deserialize(arguments);
                string sourceVisualPanelIdentifier = bundle.GetString("sourceId");
                string target = bundle.GetString("targetId");
                string side = bundle.GetString("side");
                // "duplicate" is false when absent, so a plain move is the default.
                bool duplicate = bundle.GetBool("duplicate", false);

                VisualPanel sourcePanel = this.GetVisualPanelFromId(sourceVisualPanelIdentifier);

                // An unknown or unparsable source id ends the callback with no change.
                if (sourcePanel == null)
                {
                    return true;
                }

                // Duplication and move run in one transaction so that they commit together.
                page.Transactions.ExecuteTransaction(() =>
                {
                    // Duplicate the source panel if it has been dragged from macro dock
                    if (duplicate)
                    {
                        // The source may belong to another page, because GetVisualPanelFromId
                        // searches every page. The duplicate is added to the source's own page,
                        // and its panel then replaces sourcePanel for the move.
                        Page p = sourcePanel.Page;
                        Visual duplicateVisual = p.Visuals.AddDuplicate(sourcePanel.Visual);
                        sourcePanel = p.FindPanelWithContent(duplicateVisual);
                    }

                    if (string.IsNullOrEmpty(target))
                    {
                        // Move the panel to the page directly without a target panel
                        page.MovePanel(sourcePanel, null, VisualPanel.PanelSide.None);
                    }
                    else
                    {
                        // Move the panel next to the target panel in the supplied direction
                        VisualPanel targetPanel = this.GetVisualPanelFromId(target);
                        // An unresolved target skips the move. A duplicate requested above has
                        // still been created.
                        if (targetPanel != null)
                        {
                            page.MovePanel(sourcePanel, targetPanel, GetPanelSide(side));
                        }
                    }
                });

                return true;
            }

            // Applies an edited annotation sent back by the client. Each field inside "content" is
            // optional and is applied only when present.
            if ("UpdateAnnotationState".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                var bundle = JsonBundle.Deserialize(arguments);
                var data = bundle.GetBundle("content");
                Guid annotationId;
                Annotation annotation;
                Visual visual;
                // Both the Guid parse and the annotation lookup must succeed for changes to be
                // applied. Either way an annotation refresh is queued afterwards.
                if (bundle.TryGetGuid("id", out annotationId) &&
                    AnnotationCollection.TryGetAnnotation(page, annotationId, out annotation, out visual))
                {
                    page.Transactions.ExecuteTransaction(() =>
                    {
                        string content;
                        if (data.TryGet("content", out content))
                        {
                            annotation.Content = content;
                        }

                        bool minimized;
                        if (data.TryGet("minimized", out minimized))
                        {
                            annotation.Minimized = minimized;
                        }

                        //now the the page is back we dismiss the edit mode regardless
                        this.annotationInEditMode = null;

                        // Style values equal to the default annotation style are stored as null,
                        // so the annotation keeps following the page style. Only values that
                        // differ from it are stored.
                        JsonBundle styleSettingsBundle;
                        if (data.TryGet("styleSettings", out styleSettingsBundle))
                        {
                            //Replicate the style logic from PageStylingLogic in order to compare size & color.
                            PageWebControl pageWebControl = this.GetAncestor<PageWebControl>();
                            if (pageWebControl != null)
                            {
                                // A Box built for annotation containment under the page control's
                                // box supplies the default font size and colors used in the
                                // comparisons below.
                                var defaultStyle = new Box(ContainmentModel.Annotation, pageWebControl.Box, null);
                                // A missing or zero font-size clears the override. For example,
                                // with a default of 12, a new size of 12 stores null and 14 stores
                                // 14.
                                int newFontSize = styleSettingsBundle.GetInt("font-size", 0);
                                if (newFontSize == 0 || defaultStyle.FontSize.CompareTo(newFontSize) == 0)
                                {
                                    annotation.FontSize = null;
                                }
                                else
                                {
                                    annotation.FontSize = newFontSize;
                                }

                                // Color and background color are touched only when sent. The CSS
                                // color text is converted to ColorInfo before it is compared with
                                // the default.
                                string newColor;
                                if (styleSettingsBundle.TryGet("color", out newColor))
                                {
                                    var cf = ColorInfo.FromCssColor(newColor);
                                    if (defaultStyle.Color.Equals(cf))
                                    {
                                        annotation.FontColor = null;
                                    }
                                    else
                                    {
                                        annotation.FontColor = cf;
                                    }
                                }

                                string newBackgroundColor;
                                if (styleSettingsBundle.TryGet("background-color", out newBackgroundColor))
                                {
                                    var cf = ColorInfo.FromCssColor(newBackgroundColor);
                                    if (defaultStyle.BackgroundColor.Equals(cf))
                                    {
                                        annotation.BackgroundColor = null;
                                    }
                                    else
                                    {
                                        annotation.BackgroundColor = cf;
                                    }
                                }
                            }
                        }

                        // A missing width or height becomes 0 in the new size.
                        JsonBundle sizeBundle;
                        if (data.TryGet("size", out sizeBundle))
                        {
                            SysSize newSize = new SysSize(sizeBundle.GetInt("width", 0), sizeBundle.GetInt("height", 0));
                            annotation.SetSize(newSize);
                        }

                        // Position is applied only when a layout exists and the annotation's
                        // visual has a panel on this page. A missing x or y becomes 0, and
                        // UpdateLocation converts the point using the layout.
                        var layout = this.VisualizationAreaLayout;
                        if (layout != null && page.FindPanelWithContent(visual) != null)
                        {
                            JsonBundle positionBundle = data.GetBundle("position");
                            var newPosition = new SysPointF((float)positionBundle.GetDouble("x", 0), (float)positionBundle.GetDouble("y", 0));
                            AnnotationCollection.UpdateLocation(annotationId, newPosition, page, layout);
                        }
                    });
                }

                // Queued whether or not anything was applied, so the client redraws annotations
                // from the server state.
                UpdateAnnotations();

                return true;
            }

            // An id that does not parse as a Guid is ignored.
            if ("DeleteAnnotation".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                var bundle = JsonBundle.Deserialize(arguments);
                Guid annotationId;
                if (bundle.TryGetGuid("id", out annotationId))
                {
                    AnnotationCollection.Remove(page, annotationId);
                }

                return true;
            }

            // Flips the minimized flag of the found annotation. An unknown id does nothing.
            if ("ToggleAnnotationViewState".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                var bundle = JsonBundle.Deserialize(arguments);
                Guid annotationId;
                Annotation annotation;
                Visual visual;
                if (bundle.TryGetGuid("id", out annotationId) &&
                    AnnotationCollection.TryGetAnnotation(page, annotationId, out annotation, out visual))
                {
                    annotation.Minimized = !annotation.Minimized;
                }

                return true;
            }

            // The copy is placed at a unique page position derived from the original's position
            // inside its panel bounds. That position is converted back to a panel-relative
            // location, and the copy is then opened for editing.
            if ("CopyAnnotation".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                var bundle = JsonBundle.Deserialize(arguments);
                Guid annotationId;
                if (bundle.TryGetGuid("id", out annotationId))
                {
                    Visual visual;
                    Annotation annotation;
                    if (AnnotationCollection.TryGetAnnotation(page, annotationId, out annotation, out visual))
                    {
                        AnnotationLocation position = annotation.Location;
                        VisualizationAreaLayout layout = this.VisualizationAreaLayout;
                        if (layout != null)
                        {
                            VisualPanel panel = this.GetVisualPanelFromVisual(visual);
                            if (panel != null)
                            {
                                // Bounds of the visual's panel in the current layout. A copy needs
                                // both a layout and a panel on this page.
                                SysRectangle bounds = layout.GetBounds(panel);
                                SysPoint uniquePosition = AnnotationLocation.GetUniquePosition(position.GetPositionOnPage(bounds, annotation.Size));
                                position = AnnotationLocation.Create(uniquePosition, bounds, annotation.Size);
                                page.Transactions.ExecuteTransaction(() =>
                                {
                                    // The copy takes over the original's content, size, font size
                                    // and colors, and becomes the annotation in edit mode when Add
                                    // returns it.
                                    Annotation dupAnnotation = visual.Annotations.Add(annotation.Content, position, annotation.Size);
                                    if (dupAnnotation != null)
                                    {
                                        dupAnnotation.FontSize = annotation.FontSize;
                                        dupAnnotation.FontColor = annotation.FontColor;
                                        dupAnnotation.BackgroundColor = annotation.BackgroundColor;
                                        this.annotationInEditMode = dupAnnotation.DocumentNodeId;
                                        AnalysisApplication.LogAction(AnalysisAction.CreateAnnotation, true,
                                            page.ActiveVisualReference.Title, page.ActiveVisualReference.TypeId.DisplayName, null);
                                    }
                                });
                            }
                        }
                    }
                }

                return true;
            }

            if ("AddAnnotation".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                // Logged before the add, using the active visual's title and type and the page
                // title.
                AnalysisApplication.LogAction(AnalysisAction.CreateAnnotation, true,
                    page.ActiveVisualReference.Title,
                    page.ActiveVisualReference.TypeId.DisplayName,
                    page.Title);
                Annotation annotation = AnnotationCollection.AddNewAnnotationToActiveVisual(page);
                if (annotation != null)
                {
                    // Edit mode is set only when an annotation was actually added.
                    this.annotationInEditMode = annotation.DocumentNodeId;
                }

                return true;
            }

            // Steps the active visual through the panels in reading order: panels are sorted
            // top-down and then left-right, and "delta" moves through that list with wrap-around.
            if ("ChangeActiveVisual".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                var bundle = JsonBundle.Deserialize(arguments);
                int deltaIndex = bundle.GetInt("delta", 0);

                List<VisualPanel> sortedPanels = page.VisualPanels.ToList();
                sortedPanels.Sort(VisualPanel.TopDownThenLeftRight);
                List<Visual> sortedVisuals = sortedPanels.Select(p => p.Visual).ToList();
                // IndexOf returns -1 when the active visual is not shown in any panel, and then
                // nothing changes.
                int currentIndex = sortedVisuals.IndexOf(page.ActiveVisualReference);

                //If the selected Visual is not in the list of visuals (currentIndex < 0) - do nothing
                if (currentIndex >= 0)
                {
                    //Calculate the index in the sorted list
                    currentIndex = (currentIndex + deltaIndex + sortedVisuals.Count) % sortedVisuals.Count;
                    // Adding Count keeps the dividend non-negative for negative deltas. For
                    // example, with 4 visuals, current 0 and delta -1 gives (0 - 1 + 4) % 4 = 3,
                    // the last visual; current 3 and delta 1 gives 0.
                    page.ActiveVisualReference = sortedVisuals[currentIndex];
                }

                return true;
            }

            if ("MinimizeActiveVisual".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                // The ShowActiveVisualMaximized trigger in the constructor rebuilds the layout.
                this.page.ShowActiveVisualMaximized = false;

                return true;
            }

            if ("MaximizeActiveVisual".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                // "activateVisualAtPoint" is optional. Without it, or without a current layout,
                // the current active visual is maximized unchanged.
                var bundle = JsonBundle.Deserialize(arguments).GetBundle("activateVisualAtPoint");

                var visualizationAreaLayout = page.Context.GetService<VisualizationAreaLayoutService>().CurrentLayout;
                // If someone clicks maximize without an active visual and at least two visuals, or if we are missing data, we simply maximize the active visuals then return
                if (bundle == null || visualizationAreaLayout == null)
                {
                    this.page.ShowActiveVisualMaximized = true;
                    return true;
                }

                // The point is tested against panel bounds in the current layout. The first panel
                // that contains it is activated and maximized in one transaction.
                var point = bundle.ToPoint();
                foreach (var visualPanel in page.VisualPanels)
                {
                    if (visualizationAreaLayout.GetBounds(visualPanel).Contains(point))
                    {
                        visualPanel.Transactions
                            .ExecuteTransaction(() =>
                            {
                                visualPanel.SetActive();
                                this.page.ShowActiveVisualMaximized = true;
                            });

                        return true;
                    }
                }

                // No panel contains the point, so nothing is activated or maximized.
                return true;
            }

            // Other identifiers go to attachment drag/drop, with InsertBookmarkBytes as the
            // handler for dropped bookmark bytes.
            if (AttachmentDragDrop.HandleAttachmentDragDropModify(
                page,
                callbackIdentifier,
                arguments,
                this.InsertBookmarkBytes))
            {
                return true;
            }

            return base.ApplyActionCore(callbackIdentifier, arguments);
        }

        protected override void Dispose(bool disposing)
        {
            // The events are unhooked before the view is disposed, and the field is nulled so a
            // second Dispose skips this block.
            if (this.visualPageWebView != null)
            {
                this.visualPageWebView.Invalidated -= this.VisualPageWebViewInvalidated;
                this.visualPageWebView.Updated -= this.VisualPageWebViewUpdated;
                this.visualPageWebView.Dispose();
                this.visualPageWebView = null;
            }

            base.Dispose(disposing);
        }

        protected override void GetContentInitializationScripts(StringBuilder scriptBuilder)
        {
            // Builds the full client state after a content load, in a fixed order: containers,
            // scroll and size, mode-specific layout, maximized overlay, splitters, annotations,
            // comments, and finally the last-siblings container.
            base.GetContentInitializationScripts(scriptBuilder);

            scriptBuilder.AppendFormat("Elteno.PageLayout.initLastSiblingsContainer('{0}');", this.Id);
            scriptBuilder.AppendFormat("Elteno.PageLayout.initScroll('{0}');", this.Id);

            // Scroll bar needs come from the layout that the last ResizePanels published.
            scriptBuilder.Append(this.GetClientPageSizeScript());

            // Author mode adds drag and drop, the full panel layout and the empty-page face. Other
            // modes hide the layout options dialog and reset the busy indicator when the page has
            // no visuals.
            if (this.IsInAuthorMode)
            { // we need to call drag & drop and layout init in author mode
                scriptBuilder.AppendFormat("Elteno.PageLayout.initDragDrop('{0}');", this.Id);
                scriptBuilder.Append(this.GetClientPageLayoutScript());
                this.AddEmptyPageScript(scriptBuilder);
            }
            else
            {
                // this somehow causes a flicker when the page is refreshed, but is necessary
                scriptBuilder.Append("Elteno.PageLayout.hidePageLayoutOptionsDialog();");

                //No visual
                if (this.page.Visuals.Count == 0)
                {
                    // Printf fills the control id into the jQuery selector.
                    scriptBuilder.Append("Elteno.Busy.reset($('#{0}'));".Printf(this.Id));
                }
            }

            // Splitter scripts remove all existing client splitters before recreating them, so
            // repeating this on every load does not stack them.
            this.AddMaximizedVisualOverlayScript(scriptBuilder);
            this.GetClientSplittersScripts(scriptBuilder);

            JsonBundle annotationsBundle = this.GetAnnotationsBundle();
            // The client annotation set is cleared first, so the following update starts from an
            // empty set.
            scriptBuilder.Append("Elteno.Annotations.clear();");
            if (annotationsBundle != null)
            {
                scriptBuilder.Append(GetAnnotationsUpdateScript(annotationsBundle));
            }

            scriptBuilder.Append(GetCommentsScript());

            // The last-siblings container is updated last, the same order that Update keeps.
            scriptBuilder.AppendFormat("Elteno.PageLayout.updateLastSiblingsContainer('{0}');", this.Id);
        }

        /// <summary>
        /// Callback to insert bookmark bytes into page.
        /// ArgObj is expected to contain "targetId" and "side" data info.
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="objArgs"></param>
        public void InsertBookmarkBytes(byte[] bytes, JsonBundle objArgs)
        {
            // Without "targetId" the bookmark visual is pasted onto the page as is. With a target,
            // the pasted visual's panel is moved next to the target on "side".
            string targetIdentifier = objArgs.GetString("targetId");
            if (string.IsNullOrEmpty(targetIdentifier))
            {
                page.Transactions.ExecuteTransaction(() =>
                {
                    page.Visuals.PasteVisualBookmarkBytes(bytes);
                });
            }
            else
            {
                string side = objArgs.GetString("side");
                // The target is resolved before the transaction. If it does not resolve, the
                // pasted visual stays where the paste put it.
                var targetVisualPanel = this.GetVisualPanelFromId(targetIdentifier);
                page.Transactions.ExecuteTransaction(() =>
                {
                    Visual pastedVisual = page.Visuals.PasteVisualBookmarkBytes(bytes);
                    if (pastedVisual == null)
                    {
                        return;   //No visual has created - nothing to move/swap
                    }

                    // The pasted visual's panel is found by reference equality on this page's
                    // panels.
                    VisualPanel sourcePanel = page.VisualPanels.FirstOrDefault(p => p.Visual == pastedVisual);
                    if (targetVisualPanel != null && sourcePanel != null)
                    {
                        page.MovePanel(sourcePanel, targetVisualPanel, GetPanelSide(side));
                    }
                });
            }
        }

        protected override void OnResize(SysRectangle availableArea)
        {
            // Panels are re-laid out and the client updated only when the area changed since the
            // last call.
            if (this.previousAvailableArea != availableArea)
            {
                this.ResizePanels();
                this.Update();
            }

            this.previousAvailableArea = availableArea;

            var visualizationAreaLayoutService = this.GetService<VisualizationAreaLayoutService>();
            // The layout service, when present, is told the area size on every call, even when the
            // area is unchanged.
            visualizationAreaLayoutService?.UpdateAvailableVisualizationAreSizeWhenLayoutComplete(availableArea.Size);
        }

        private static VisualPanel.PanelSide GetPanelSide(string side)
        {
            // The match is ordinal and case-sensitive, so "Top" maps to None.
            switch (side)
            {
                case "top":
                    return VisualPanel.PanelSide.Top;

                case "left":
                    return VisualPanel.PanelSide.Left;

                case "right":
                    return VisualPanel.PanelSide.Right;

                case "bottom":
                    return VisualPanel.PanelSide.Bottom;

                // Any unrecognized or null side maps to None, which places the panel on the page
                // rather than next to the target.
                default: // handle case where side isn't one of the four above...
                    return VisualPanel.PanelSide.None;
            }
        }

        /// <summary>
        /// Adds the corresponding webcontrols to the visuals added
        /// </summary>
        /// <param name="visualPanels">The visualpanels to create webcontrols from</param>
        private void AddCorrespondingControls(IEnumerable<VisualPanel> visualPanels)
        {
            // Panels without a visual get no control and stay out of the map. Each later
            // BuildLayout therefore considers them again, and they get a control once they have a
            // visual.
            foreach (VisualPanel visualPanel in visualPanels)
            {
                if (visualPanel.Visual != null)
                {
                    var visualPanelWebControl = new VisualPanelWebControl(visualPanel);
                    // Dictionary.Add throws on a key that is already present. BuildLayout passes
                    // only panels not yet mapped.
                    this.panelToWebControl.Add(visualPanel, visualPanelWebControl);

                    this.AddControl(visualPanelWebControl);
                }
            }
        }

        private void AddEmptyPageScript(StringBuilder scriptBuilder)
        {
            // Toggles the client empty-page face based on whether the page has any visuals.
            if (this.page.Visuals.Any())
            {
                scriptBuilder.AppendFormat("Elteno.EmptyPage.hide('{0}');", this.Id);
            }
            else
            {
                scriptBuilder.AppendFormat("Elteno.EmptyPage.show('{0}');", this.Id);
            }
        }

        private void AddMaximizedVisualOverlayScript(StringBuilder scriptBuilder)
        {
            // The overlay is shown only when the page is maximized and has an active visual.
            // Otherwise it is hidden.
            if (this.page.ShowActiveVisualMaximized &&
                this.page.ActiveVisualReference != null)
            {
                scriptBuilder.Append("Elteno.PageLayout.showMaximizedVisualControl();");
            }
            else
            {
                scriptBuilder.Append("Elteno.PageLayout.hideMaximizedVisualControl();");
            }
        }

        private void OnActiveVisualChanged()
        {
            // A new active visual matters to layout only while maximized, since it changes which
            // panel fills the area.
            if (page.ShowActiveVisualMaximized)
            {
                this.BuildLayout();
            }
        }

        private void BuildLayout()
        {
            // Both lists are materialized before the map is changed. Removing from
            // panelToWebControl while still enumerating its Keys would throw.
            var visualPanelsToRemove = this.panelToWebControl.Keys
                .Where(visualPanel => !page.VisualPanels.Contains(visualPanel)).ToList();
            var visualPanelsToAdd = this.page.VisualPanels
                .Where(visualPanel => !this.panelToWebControl.ContainsKey(visualPanel)).ToList();

            // Stale controls are removed first, then controls for new panels are added.
            this.RemoveCorrespondingControls(visualPanelsToRemove);
            this.AddCorrespondingControls(visualPanelsToAdd);

            // The layout is recomputed even when no panel was added or removed, because panel
            // moves and splitter changes also call this method.
            this.ResizePanels();
        }

        /// <summary>
        /// Builds a bundle with an "annotations" list, which may be empty, and an optional
        /// "editId". When no layout exists the list is empty.
        /// </summary>
        private JsonBundle GetAnnotationsBundle()
        {
            var bundle = new JsonBundle();

            var layout = this.VisualizationAreaLayout;
            List<JsonBundle> annotations = new List<JsonBundle>();
            Visual activeVisual = this.page.ActiveVisualReference;
            if (layout != null)
            {
                this.page.ForEachAnnotation((visual, annotation) =>
                {
                    // While maximized, only annotations on the active visual are sent.
                    if (this.page.ShowActiveVisualMaximized && activeVisual != visual)
                    {
                        return;
                    }

                    VisualPanel visualPanel = this.page.FindPanelWithContent(visual);
                    if (visualPanel != null)
                    {
                        // While maximized, annotation bounds cover the whole layout, matching the
                        // maximized panel. Otherwise they use the panel's bounds. Visuals without
                        // a panel on this page are skipped.
                        SysRectangle bounds = this.page.ShowActiveVisualMaximized ? new SysRectangle(SysPoint.Empty, layout.Size) : layout.GetBounds(visualPanel);
                        JsonBundle a = annotation.ToBundle(bounds);
                        // Client-side editing follows author mode.
                        a.Add("editAllowed", this.IsInAuthorMode);
                        annotations.Add(a);
                    }
                });
            }

            bundle.Add("annotations", annotations);

            if (this.annotationInEditMode.HasValue)
            {
                bundle.Add("editId", this.annotationInEditMode);
            }

            return bundle;
        }

        private string GetAnnotationsUpdateScript(JsonBundle annotationsBundle)
        {
            var layout = this.VisualizationAreaLayout;

            // Without a layout no update script is produced. Callers then append an empty string.
            if (layout == null)
            {
                return string.Empty;
            }

            // Adds the containment element id to the bundle passed in, changing the caller's
            // bundle.
            annotationsBundle.Add("containmentElementId", this.Id);

            return Localization.FormatInvariant("Elteno.Annotations.update({0});", annotationsBundle.ToJson());
        }

        private string GetClientPageSizeScript()
        {
            VisualizationAreaLayout layout = this.VisualizationAreaLayout;
            var sizeBundle = new JsonBundle();
            // Tells the client which scroll bars the computed layout needs.
            sizeBundle["horizontalScrollBar"] = layout.NeedsHorizontalScrollBar;
            sizeBundle["verticalScrollBar"] = layout.NeedsVerticalScrollBar;
            return Localization.FormatInvariant("Elteno.PageLayout.initSize('{0}', {1});", this.Id, sizeBundle.ToJson());
        }

        /// <summary>
        /// Panel ids and bounds are sent as two parallel lists: entry i of the id list belongs to
        /// entry i of the bounds list. It throws when no layout exists.
        /// </summary>
        private string GetClientPageLayoutScript()
        {
            List<JsonBundle> boundsList = new List<JsonBundle>();
            List<string> panelList = new List<string>();

            List<VisualPanel> visualPanels = this.page.VisualPanels.ToList();

            Visual activeVisual = this.page.ActiveVisualReference;
            VisualizationAreaLayout layout = this.VisualizationAreaLayout;
            if (layout == null)
            {
                throw ExceptionHelper.InvalidOperation("Attempt to GetClientPageLayoutScript when this.VisualizationAreaLayout is null.");
            }

            if (this.page.ShowActiveVisualMaximized && activeVisual != null)
            {
                // While maximized, only the active panel is sent. It fills the whole layout size
                // with no fixed width or height.
                VisualPanel activePanel = this.page.VisualPanels[activeVisual];
                JsonBundle activePanelBundle = new SysRectangle(SysPoint.Empty, layout.Size).ToBundle();
                activePanelBundle["hasFixedHeight"] = false;
                activePanelBundle["hasFixedWidth"] = false;
                boundsList.Add(activePanelBundle);
                panelList.Add(activePanel.DocumentNodeId.ToString());
            }
            else
            {
                foreach (VisualPanel visualPanel in visualPanels)
                {
                    // Each panel's absolute bounds come from its SplitterChildNode position in the
                    // layout, together with its fixed-size flags.
                    JsonBundle bundle = ((SplitterChildNode) visualPanel).GetAbsoluteBounds(layout).ToBundle();
                    bundle["hasFixedHeight"] = visualPanel.HasFixedHeight;
                    bundle["hasFixedWidth"] = visualPanel.HasFixedWidth;
                    boundsList.Add(bundle);
                    panelList.Add(visualPanel.DocumentNodeId.ToString());
                }
            }

            // The client receives the control id, the id list, the bounds list, the minimum pixel
            // value from Page.GetMinPixels(2) and the web view id.
            return Localization.FormatInvariant(
                "Elteno.PageLayout.init('{0}', {1}, {2}, {3}, '{4}');", this.Id, JsonSerializer.Serialize(panelList),
                JsonSerializer.Serialize(boundsList), Page.GetMinPixels(2), this.visualPageWebView.Id);
        }

        private void GetClientSplittersScripts(StringBuilder scriptBuilder)
        {
            // All client splitters are removed, then recreated in page.Splitters order. Each gets
            // its list index i, which the client later returns to SplitterDisplaced.
            string splitterContainerId = this.Id + "_splitterContainer";
            scriptBuilder.AppendFormat("Splitter.removeSplitters('{0}');", splitterContainerId);
            for (int i = 0; i < this.page.Splitters.Count; i++)
            {
                SplitterModel currentModel = this.page.Splitters[i];
                // Snap stops of this splitter. Their positions in this list are the indexes sent
                // to the client.
                var allSplitterStops = currentModel.GetNonNullSplitterStops();
                var splitterControlIdentifiers = new List<int>();
                var splitterControlIndexes = new List<int>();

                // we only show controls when there is a gap between two snapping points
                // in that case we need to identify the indexes that should be shown
                for (var j = 0; j < allSplitterStops.Count; j++)
                {
                    int displacement;
                    // A vertical splitter's stops are compared by X, a horizontal one's by Y. For
                    // example, a splitter at X 300 and a stop at X 250 give -50, which is kept
                    // when 50 does not exceed the first allowed distance. A stop at X 420 gives
                    // 120, which is kept when it does not exceed the second.
                    if (currentModel.Orientation == Orientation.Vertical)
                    {
                        displacement = allSplitterStops[j].GetAbsoluteBounds(this.VisualizationAreaLayout).X -
                                       currentModel.GetAbsoluteBounds(this.VisualizationAreaLayout).X;
                    }
                    else
                    {
                        displacement = allSplitterStops[j].GetAbsoluteBounds(this.VisualizationAreaLayout).Y -
                                       currentModel.GetAbsoluteBounds(this.VisualizationAreaLayout).Y;
                    }

                    if (displacement >= -currentModel.GetAllowedAbsoluteDistanceForControlsOne(this.VisualizationAreaLayout) &&
                        displacement <= currentModel.GetAllowedAbsoluteDistanceForControlsTwo(this.VisualizationAreaLayout))
                    {
                        // Displacements and stop indexes stay in parallel lists. SplitterDisplaced
                        // later receives the indexes back as snap identifiers into the same stop
                        // list.
                        splitterControlIdentifiers.Add(displacement);
                        splitterControlIndexes.Add(j);
                    }
                }

                // Passes the parent box's accumulated scale to the splitter script builder.
                double scale = Parent.Box.AccumulatedScale;
                string createSplitterScript = SplitterModelWebControl.BuildCreateSplitterScript(this.VisualizationAreaLayout, this.Id,
                    splitterContainerId, currentModel, i, splitterControlIndexes.ToArray(), splitterControlIdentifiers.ToArray(), scale);
                scriptBuilder.Append(createSplitterScript);
            }
        }

        private string GetCommentsScript()
        {
            return Localization.FormatInvariant("Elteno.Comments.updateComments('{0}');", this.Id);
        }

        /// <summary>
        /// Sends each child control's current CSS classes. Controls without a Box are skipped.
        /// </summary>
        private void GetUpdatePseudoClassesScript(StringBuilder stringBuilder)
        {
            foreach (VisualPanelWebControl control in this.panelToWebControl.Values)
            {
                if (control.Box != null)
                {
                    stringBuilder.AppendFormat("Elteno.Visuals.replaceClasses('{0}', '{1}');", control.Id, control.Box.GetHtmlCssClassesString());
                }
            }
        }

        /// <summary>
        /// Returns null for text that is not a Guid, including null or empty. Only attached panels
        /// match, and panels of this page are searched before those of every page in the document.
        /// </summary>
        private VisualPanel GetVisualPanelFromId(string documentNodeId)
        {
            Guid id;
            if (!Guid.TryParse(documentNodeId, out id))
            {
                return null;
            }

            Predicate<VisualPanel> criteria = visualPanel => visualPanel.IsAttached && visualPanel.DocumentNodeId == id;

            VisualPanel panel = this.page.VisualPanels.FirstOrDefault(criteria.Invoke);
            if (panel != null)
            {
                return panel;
            }

            // The drag/drop message may come from another page than the active page. This means we need to find the correct VisualPanel ourselves.
            VisualPanel anyPanel =
                this.page.Context.GetAncestor<Document>()
                    .Pages.SelectMany(p => p.VisualPanels)
                    .FirstOrDefault(criteria.Invoke);
            return anyPanel;
        }

        /// <summary>
        /// Matches by visual reference on this page only, and returns null when no panel shows the
        /// visual.
        /// </summary>
        private VisualPanel GetVisualPanelFromVisual(Visual visual)
        {
            return this.page.VisualPanels.FirstOrDefault(visualPanel => visualPanel.Visual == visual);
        }

        private void OnVisualsSwapped()
        {
            this.Update();
        }

        /// <summary>
        /// Removes the corresponding webcontrols to the visuals removed
        /// </summary>
        private void RemoveCorrespondingControls(IEnumerable<VisualPanel> visualPanels)
        {
            // The indexer throws for an unmapped panel. BuildLayout passes only mapped keys. Each
            // control is detached, disposed and then unmapped.
            foreach (VisualPanel visualPanel in visualPanels)
            {
                VisualPanelWebControl visualPanelWebControl = this.panelToWebControl[visualPanel];
                this.RemoveControl(visualPanelWebControl);
                visualPanelWebControl.Dispose();
                this.panelToWebControl.Remove(visualPanel);
            }
        }

        private void ResizePanels()
        {
            // Boxes in the subtree are built before the pseudo classes below are applied to them.
            this.CreateBoxesInSubTree(false);

            var rootWebControl = GetAncestor<RootWebControl>();
            int horizontalScrollBarHeight = rootWebControl.HorizontalScrollBarHeight;
            int verticalScrollBarWidth = rootWebControl.VerticalScrollBarWidth;

            bool canScrollHorizontally, canScrollVertically;
            // The canvas size is computed from the client size and the root control's scroll bar
            // thickness. The out flags report which directions can scroll.
            var surfaceSize = this.page.ComputeVisualizationCanvasSize(this.ClientSize, horizontalScrollBarHeight, verticalScrollBarWidth, out canScrollHorizontally, out canScrollVertically);

            var currentLayout = new VisualizationAreaLayout(surfaceSize, canScrollHorizontally, canScrollVertically, horizontalScrollBarHeight, verticalScrollBarWidth);
            // PerformLayout returns the layout mode. The property setter logs when the mode
            // changes.
            this.VisualizationAreaLayoutMode = currentLayout.PerformLayout(this.page, true);
            // The final layout size replaces the computed size, and the edge tests below compare
            // against it.
            surfaceSize = currentLayout.Size;
            // Published through the layout service, so the getter, script builders and annotation
            // handlers read this new layout.
            this.VisualizationAreaLayout = currentLayout;

            Visual activeVisual = this.page.ActiveVisualReference;
            if (this.page.ShowActiveVisualMaximized && activeVisual != null)
            {
                // While maximized, the active visual's control fills the layout with only the
                // "maximized" pseudo class. Every other control gets empty bounds.
                foreach (KeyValuePair<VisualPanel, VisualPanelWebControl> kvp in this.panelToWebControl)
                {
                    VisualPanel visualPanel = kvp.Key;
                    VisualPanelWebControl visualPanelWebControl = kvp.Value;
                    if (visualPanel.Visual == activeVisual)
                    {
                        Box box = visualPanelWebControl.Box;
                        if (box != null)
                        {
                            box.ClearPseudoClasses();
                            box.AddPseudoClass("maximized");
                        }

                        var visualPanelBounds = new SysRectangle(SysPoint.Empty, currentLayout.Size);
                        visualPanelWebControl.Bounds = visualPanelBounds;
                    }
                    else
                    {
                        // Empty bounds; the pseudo classes of these controls are left as they
                        // were.
                        visualPanelWebControl.Bounds = SysRectangle.Empty;
                    }
                }
            }
            else
            {
                foreach (KeyValuePair<VisualPanel, VisualPanelWebControl> kvp in this.panelToWebControl)
                {
                    VisualPanel visualPanel = kvp.Key;
                    VisualPanelWebControl visualPanelWebControl = kvp.Value;
                    Box box = visualPanelWebControl.Box;
                    if (box != null)
                    {
                        box.ClearPseudoClasses();
                        // Pseudo classes are recomputed for each panel from its place in the new
                        // layout.
                        box.AddPseudoClasses(PseudoClasses.ForVisualPanel(visualPanel, currentLayout));
                    }

                    // Example for the widening below: on a surface 1000 wide, a panel whose right
                    // edge is 500 grows from width 500 to 503, while one whose right edge is 1000
                    // is unchanged.
                    var visualPanelBounds = visualPanel.GetAbsoluteBounds(currentLayout);

                    // Make gaps exactly one pixel greater between rightmost(or bottommost) visuals in order to mimic WPF behavior
                    if (visualPanelBounds.Right != surfaceSize.Width)
                    {
                        visualPanelBounds.Width += 3; //3 pixels left are for: pixels lost because of scale, border widt, gap difference 
                    }

                    if (visualPanelBounds.Bottom != surfaceSize.Height)
                    {
                        visualPanelBounds.Height += 3; //3 pixels left are for: pixels lost because of scale, border widt, gap difference  
                    }

                    visualPanelWebControl.Bounds = visualPanelBounds;
                }
            }

            // A client update is queued once all bounds are set.
            this.Update();
        }

        private void SplitterDisplaced(string args)
        {
            // The client sends the splitter's index in page.Splitters, a pixel displacement and
            // zero, one or two snap identifiers.
            SplitterDisplacement displacement = JsonSerializer.Deserialize<SplitterDisplacement>(args);
            int index = displacement.SplitterIdentifier;
            int displacementValue = displacement.Displacement;
            int[] snapIdentifiers = displacement.SnapIdentifiers;

            try
            {
                SplitterModel splitter = this.page.Splitters[index];

                SysPoint deltaMove = SysPoint.Empty;

                // A horizontal splitter moves along Y and a vertical one along X.
                if (splitter.Orientation == Orientation.Horizontal)
                {
                    deltaMove.Y = displacementValue;
                }
                else
                {
                    deltaMove.X = displacementValue;
                }

                // Snapping takes precedence over the displacement. For example, [2] snaps to stop
                // 2 alone, and [1, 3] passes stops 1 and 3 to SnapTo.
                if (snapIdentifiers.Length != 0)
                {
                    var stops = splitter.GetNonNullSplitterStops();
                    SplitterModel stop1 = stops[snapIdentifiers[0]];
                    SplitterModel stop2 = snapIdentifiers.Length > 1 ? stops[snapIdentifiers[1]] : null;
                    splitter.SnapTo(stop1, stop2);
                }
                else
                {
                    // Without snap stops, the splitter moves by the raw delta in the current
                    // layout's coordinates.
                    splitter.MoveAbsoluteDelta(this.VisualizationAreaLayout, deltaMove);
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                // splitter was removed...
            }
            finally
            {
                // The update is queued in every case, including a stale index, so the client
                // resynchronizes with the server's splitters.
                this.Update();
            }
        }

        private void Update()
        {
            // The builder is queued as a delegate under the key "Update", so the script text comes
            // from the state at the moment the delegate is invoked. It repeats most of the
            // initialization scripts, but without the init calls for drag and drop and scrolling.
            Action<StringBuilder> update = scriptBuilder =>
            {
                this.GetUpdatePseudoClassesScript(scriptBuilder);
                scriptBuilder.Append(this.GetClientPageSizeScript());

                if (this.IsInAuthorMode)
                {
                    scriptBuilder.Append(this.GetClientPageLayoutScript());
                    // Sent as a JSON boolean that is true only for the SingleColumn layout mode.
                    bool setSingleColumn = this.VisualizationAreaLayoutMode == VisualizationAreaLayoutMode.SingleColumn;
                    scriptBuilder.AppendFormat("Elteno.PageLayout.setSingleColumnLayout({0});",
                        JsonSerializer.Serialize(setSingleColumn));
                    this.AddEmptyPageScript(scriptBuilder);
                }

                this.AddMaximizedVisualOverlayScript(scriptBuilder);
                this.GetClientSplittersScripts(scriptBuilder);
                JsonBundle annotationsBundle = this.GetAnnotationsBundle();

                if (annotationsBundle != null)
                {
                    scriptBuilder.Append(GetAnnotationsUpdateScript(annotationsBundle));
                }
                else
                {
                    scriptBuilder.Append("Elteno.Annotations.clear();");
                }

                scriptBuilder.Append(GetCommentsScript());

                //always update the containment elements very last *_*
                scriptBuilder.AppendFormat("Elteno.PageLayout.updateLastSiblingsContainer('{0}');", this.Id);
            };

            EnqueueScript("Update", update);
        }

        private void UpdateAnnotations()
        {
            // Refreshes only the annotations, under its own queue key, without rebuilding layout
            // or splitter scripts.
            this.EnqueueScript("updateAnnotations", builder =>
            {
                var annotationsBundle = this.GetAnnotationsBundle();

                if (annotationsBundle != null)
                {
                    builder.Append(GetAnnotationsUpdateScript(annotationsBundle));
                }
                else
                {
                    builder.Append(Localization.FormatInvariant("Elteno.Annotations.clear();"));
                }
            });
        }

        /// <summary>
        /// Requests the page face to be redrawn. The script is injected to the available JS queue.
        /// </summary>
        private void VisualPageWebViewInvalidated(object sender, EventArgs e)
        {
            // Any invalidation of the web view reloads this control's whole content.
            this.InvalidateContent();
        }

        /// <summary>
        /// Runs an injected JS script.
        /// </summary>
        private void VisualPageWebViewUpdated(object sender, EventArgs<string> e)
        {
            // Scripts from the web view are dropped while this control's content is invalidated.
            if (this.Invalidated)
            {
                return;
            }

            var scriptCode = e.Value;
            // The script text is also the queue key under which it is enqueued.
            this.EnqueueScript(scriptCode, sb => sb.Append(scriptCode));
        }

        /// <summary>
        /// Runs visual creation inside an internal page transaction. A new panel for the visual is
        /// placed next to the target on dropSide only when both the visual and the target exist.
        /// Otherwise the visual stays where createVisual put it. The transaction is flagged for
        /// commit even when no visual was created.
        /// </summary>
        private Visual CreateVisualWithinDropTransaction(Func<Visual> createVisual, string targetVisualPanelIdentifier, string dropSide)
        {
            // The target is resolved before creation, so a panel created by createVisual cannot be
            // picked as the target.
            VisualPanel targetVisualPanel = GetVisualPanelFromId(targetVisualPanelIdentifier);

            Visual visual;

            using (TransactionHandle transaction = this.page.BeginInternalTransaction())
            {
                visual = createVisual();
                if (visual != null && targetVisualPanel != null)
                {
                    VisualPanel panel = new VisualPanel(visual);
                    this.page.AddPanel(panel, targetVisualPanel, GetPanelSide(dropSide));
                }

                // If createVisual throws, this line is skipped and the handle is disposed by the
                // using block without being flagged for commit.
                transaction.FlagForCommit();
            }

            return visual;
        }
    }
}
