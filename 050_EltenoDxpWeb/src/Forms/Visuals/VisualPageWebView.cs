/*
 * Two internal web-side classes that serve a page's visuals to the browser. VisualPageWebView
 * answers named read calls by packing page state (available size, dynamic layout settings,
 * splitter data) into JsonBundle results. It applies named modify calls by writing those settings
 * or a splitter's fixed position back to the page model. Any name it does not recognise goes to
 * the base class. VisualPanelWebControl hosts one visual panel: model triggers and the session's
 * signature trust event make it rebuild its content and header child controls, and it emits
 * scripts that set the panel's active flag and style override on the client.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Framework;
using Elteno.Dxp.Web.HtmlControls;

namespace Elteno.Dxp.Web.Forms.Visuals
{
    [DoNotUseOutsideAssembly]
    internal sealed class VisualPageWebView : WebView<Page>
    {
        public VisualPageWebView(Page model) : base(model)
        {
        }

        /// <summary>
        /// Matches the method name ordinally; each recognised name builds and returns its own
        /// bundle, and any other name is passed to the base implementation.
        /// </summary>
        protected override IReadResult? InvokeReadImpl(string method, string args, Page snapshotNode,
            ReadContext readContext)
        {
            if ("GetCurrentPageSize".Equals(method, StringComparison.Ordinal))
            {
                JsonBundle bundle = new JsonBundle();
                // The answer is the page's available visualization area, sent as plain width and
                // height numbers.
                Size size = snapshotNode.GetAvailableVisualizationAreaSize();
                bundle["width"] = size.Width;
                bundle["height"] = size.Height;
                return bundle.AsReadResult();
            }
            else if ("GetDynamicPageLayoutSettings".Equals(method, StringComparison.Ordinal))
            {
                JsonBundle bundle = new JsonBundle();

                // Each setting is a nested bundle of an enabled flag and a value, the same shape
                // that SetDynamicPageLayoutSettings reads back in InvokeModifyImpl.
                bundle["singleColumnWidth"] = new JsonBundle
                {
                    ["enabled"] = snapshotNode.HasDynamicLayout,
                    ["value"] = snapshotNode.DynamicLayoutWidth
                };

                bundle["minimumWidth"] = new JsonBundle
                {
                    ["enabled"] = snapshotNode.HasMinimumWidth,
                    ["value"] = snapshotNode.MinimumWidth
                };

                bundle["minimumHeight"] = new JsonBundle
                {
                    ["enabled"] = snapshotNode.HasMinimumHeight,
                    ["value"] = snapshotNode.MinimumHeight
                };

                return bundle.AsReadResult();
            }
            else if ("GetFixedSplitterEditModeSettings".EqualsOrdinal(method))
            {
                VisualizationAreaLayoutService? service = this.GetService<VisualizationAreaLayoutService>();

                // Without the layout service there is no layout to measure against, so this name
                // returns null instead of falling through to the base class.
                if (service is null)
                {
                    return null;
                }

                VisualizationAreaLayout layout = service.CurrentLayout;

                JsonBundle bundle = new JsonBundle();

                List<JsonBundle> serializedSplitters = new List<JsonBundle>();
                // Only splitters that can take a fixed position are sent; their bounds are
                // absolute coordinates within the current layout.
                foreach (SplitterModel splitter in snapshotNode.Splitters.Where(s => s.CanHaveFixedPosition))
                {
                    JsonBundle serializedSplitter = new JsonBundle();
                    serializedSplitters.Add(serializedSplitter);

                    serializedSplitter["id"] = splitter.DocumentNodeId;
                    serializedSplitter["bounds"] = splitter.GetAbsoluteBounds(layout).ToBundle();
                    serializedSplitter["hasFixedPosition"] = splitter.HasFixedPosition;
                    serializedSplitter["isHorizontal"] = splitter.Horizontal;
                    // A horizontal splitter maps to Top or Bottom and a vertical one to Left or
                    // Right; when neither fixed-position flag is set, the key is left out
                    // altogether.
                    if (splitter.HasFixedPositionRelativeToTopOrLeft)
                    {
                        serializedSplitter["fixedRelativeToSide"] = splitter.Horizontal ? "Top" : "Left";
                    }
                    else if (splitter.HasFixedPositionRelativeToBottomOrRight)
                    {
                        serializedSplitter["fixedRelativeToSide"] = splitter.Horizontal ? "Bottom" : "Right";
                    }

                    serializedSplitter["canHaveFixedPositionRelativeToTop"] = splitter.CanHaveFixedPositionRelativeToTop;
                    serializedSplitter["canHaveFixedPositionRelativeToLeft"] =
                        splitter.CanHaveFixedPositionRelativeToLeft;
                    serializedSplitter["canHaveFixedPositionRelativeToBottom"] =
                        splitter.CanHaveFixedPositionRelativeToBottom;
                    serializedSplitter["canHaveFixedPositionRelativeToRight"] =
                        splitter.CanHaveFixedPositionRelativeToRight;
                }

                bundle["splitters"] = serializedSplitters.ToArray();
                // The layout size goes with the splitter bounds, so the client can relate each
                // splitter to the whole area.
                bundle["size"] = layout.Size.ToBundle();

                return bundle.AsReadResult();
            }

            return base.InvokeReadImpl(method, args, snapshotNode, readContext);
        }

        protected override void InvokeModifyImpl(string method, string args)
        {
            if ("SetDynamicPageLayoutSettings".Equals(method, StringComparison.Ordinal))
            {
                // Missing enabled or value keys fall back to false and 0, so a partial payload
                // switches that setting off.
                JsonBundle bundle = JsonBundle.Deserialize(args);
                JsonBundle staticPageLayoutSettings = bundle.GetBundle("singleColumnWidth");
                Model.HasDynamicLayout = staticPageLayoutSettings.GetBool("enabled", false);
                Model.DynamicLayoutWidth = staticPageLayoutSettings.GetInt("value", 0);
                JsonBundle minHeightSettings = bundle.GetBundle("minimumHeight");
                Model.HasMinimumHeight = minHeightSettings.GetBool("enabled", false);
                Model.MinimumHeight = minHeightSettings.GetInt("value", 0);
                JsonBundle minWidthSettings = bundle.GetBundle("minimumWidth");
                Model.HasMinimumWidth = minWidthSettings.GetBool("enabled", false);
                Model.MinimumWidth = minWidthSettings.GetInt("value", 0);
                // This branch returns without calling the base implementation.
                return;
            }
            else if ("SetSplitterFixedPosition".Equals(method, StringComparison.Ordinal))
            {
                VisualizationAreaLayoutService? service = this.GetService<VisualizationAreaLayoutService>();

                // A missing service or layout makes the call a no-op, because every later position
                // calculation needs the layout.
                VisualizationAreaLayout? layout = service?.CurrentLayout;
                if (layout is null)
                {
                    return;
                }

                JsonBundle bundle = JsonBundle.Deserialize(args);

                // A missing or unreadable splitter id, or an id that no splitter on this page has,
                // ends the call without changes.
                if (!bundle.TryGetGuid("splitterId", out Guid id))
                {
                    return;
                }

                SplitterModel? splitter = Model.Splitters.FirstOrDefault(s => s.DocumentNodeId == id);
                if (splitter is null)
                {
                    return;
                }

                string? fixPositionTo = bundle.GetString("fixPositionTo");

                // In this code a FixedPosition of 0 means the splitter is not fixed, so unfixing
                // an already unfixed splitter does nothing.
                if ("None".EqualsOrdinal(fixPositionTo))
                {
                    if (splitter.FixedPosition == 0)
                    {
                        return;
                    }

                    // Clearing the fixed position and setting the new relative position run in one
                    // transaction, so they are applied together as one change.
                    splitter.Transactions.ExecuteTransaction(() =>
                    {
                        // The absolute top (horizontal) or left (vertical) is read before
                        // FixedPosition is reset, so it reflects where the splitter is drawn now.
                        int relativeTop = splitter.Horizontal
                            ? splitter.GetAbsoluteTop(layout)
                            : splitter.GetAbsoluteLeft(layout);

                        splitter.FixedPosition = 0;

                        Page.ComputeSplitterPositioningParameters(
                            splitter,
                            Model.GetSplittersWithOrientation(splitter.Orientation),
                            out int minAbsoluteTopOrLeft,
                            out int minRelativeTopOrLeft,
                            out int maxAbsoluteBottomOrRight,
                            out int maxRelativeBottomOrRight);
                        // The free space left for this splitter in the real layout, and the
                        // matching space on the page's base size, are used to map the current
                        // position onto the relative scale.
                        int availableDescendantsArea =
                            (splitter.Horizontal ? layout.Size.Height : layout.Size.Width) -
                            maxAbsoluteBottomOrRight;
                        int availableRelativeArea = (splitter.Horizontal
                            ? Page.PageBaseSize.Height
                            : Page.PageBaseSize.Width) - maxRelativeBottomOrRight;

                        // Example: relativeTop 300, minAbsolute 100, layout height 800 and
                        // maxAbsolute 200 give an area of 600; base height 1000 and maxRelative
                        // 250 give 750; with minRelative 125 the value is (200 / 600) * 750 + 125
                        // = 375.
                        float value =
                            ((relativeTop - minAbsoluteTopOrLeft) / (float)availableDescendantsArea) *
                            availableRelativeArea +
                            minRelativeTopOrLeft;

                        // The cast truncates toward zero, so 375.9 becomes 375.
                        splitter.SetRelativeTopOrLeftAndUpdateAdjacentControls((int)value);
                    });
                }
                else if ("TopOrLeft".EqualsOrdinal(fixPositionTo))
                {
                    // The position is fixed only if the splitter allows that side for its
                    // orientation; otherwise the value stays as it was.
                    if (splitter.Horizontal && splitter.CanHaveFixedPositionRelativeToTop)
                    {
                        splitter.FixedPosition = splitter.GetAbsoluteTop(layout);
                    }
                    else if (!splitter.Horizontal && splitter.CanHaveFixedPositionRelativeToLeft)
                    {
                        splitter.FixedPosition = splitter.GetAbsoluteLeft(layout);
                    }
                }
                else if ("BottomOrRight".EqualsOrdinal(fixPositionTo))
                {
                    if (splitter.Horizontal && splitter.CanHaveFixedPositionRelativeToBottom)
                    {
                        // Measured from the far edge, so the stored offset is the absolute top
                        // minus the layout height; for example, top 700 in a layout 800 high gives
                        // -100.
                        splitter.FixedPosition = splitter.GetAbsoluteTop(layout) - layout.Size.Height;
                    }
                    else if (!splitter.Horizontal && splitter.CanHaveFixedPositionRelativeToRight)
                    {
                        splitter.FixedPosition = splitter.GetAbsoluteLeft(layout) - layout.Size.Width;
                    }
                }
            }

            // Reached for unrecognised names, and also after the SetSplitterFixedPosition branch
            // whenever it ends without an early return.
            base.InvokeModifyImpl(method, args);
        }

        /// <summary>
        /// Any required update invalidates the whole view, streaming or not.
        /// </summary>
        protected override void OnUpdateRequired(bool isStreaming)
        {
            Invalidate();
        }
    }

    /// <summary>
    /// Web control for one visual panel that holds the visual's content view (docked to fill) and a
    /// panel header (docked to top).
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class VisualPanelWebControl : WebControlBase
    {
        private readonly VisualPanel panelModel;
        /// <summary>
        /// Holds a header button provider only when the view registry created it, which makes this
        /// control responsible for disposing it.
        /// </summary>
        private IDisposable? buttonProviderToDispose;
        /// <summary>
        /// Records whether an override script was sent, so that a removal script is sent only once
        /// after the style sheet becomes empty or invalid.
        /// </summary>
        private bool hasStyleSheetOverride;
        private PanelViewHeaderWebControl? panelViewHeaderWebControl;
        /// <summary>
        /// Trust state of the visualization at the last rebuild; a trust change causes a rebuild
        /// only when the new state differs from this one.
        /// </summary>
        private bool isTrusted = true;

        public VisualPanelWebControl(VisualPanel panelModel)
        {
            this.panelModel = panelModel;
            // Replacing the visual's content rebuilds the child controls, while title and style
            // changes below only invalidate the rendered content.
            EventManager.AddEventHandler(UpdateControls, Trigger.CreateMutablePropertyTrigger<Visual>(panelModel,
                VisualPanel.PropertyNames.Visual,
                Visual.PropertyNames.InternalContent));
            EventManager.AddEventHandler(InvalidateContent, Trigger.CreateMutablePropertyTrigger<Visual>(panelModel,
                VisualPanel.PropertyNames.Visual,
                Visual.PropertyNames.ShowTitle));
            EventManager.AddEventHandler(InvalidateContent, Trigger.CreateMutablePropertyTrigger<Visual>(panelModel,
                VisualPanel.PropertyNames.Visual, v =>
                    Trigger.CreatePropertyTrigger(v.StyleOverrides,
                        StyleOverrides.PropertyNames.Classes,
                        StyleOverrides.PropertyNames.StyleSheet)));
            // When the page's current visual changes, the panel's active flag is sent to the
            // client again.
            EventManager.AddEventHandler(CurrentVisualChanged, Trigger.CreatePropertyTrigger(this.panelModel.Page.Visuals,
                VisualCollection.PropertyNames.CurrentVisual));

            // subscribe to changes with selected mod and apply trust details.
            Trigger visualizationModInvalidatingTrigger = Trigger.CreateMutablePropertyTrigger(panelModel,
                    VisualPanel.PropertyNames.Visual,
                    (Visual visual) => Trigger.CreateMutablePropertyTrigger(visual,
                        Visual.PropertyNames.InternalContent, (VisualContent visualContent) =>
                        {
                            if (visualContent is ModVisualization modVisualization)
                            {
                                return Trigger.CreateMutablePropertyTrigger<ManagedModDefinition>(modVisualization,
                                    ModVisualization.PropertyNames.ModReference,
                                    ManagedModDefinition.PropertyNames.ModDefinition);
                            }
                            else
                            {
                                return Trigger.NeverTrigger;
                            }
                        }
                    )
                );

            // The handler is attached to a session-wide service event, so Dispose must detach it.
            SessionOverrides.CurrentOverrides.SignatureTrustService.SignatureTrustChanged +=
                HandleSignaturesTrustChanged;
            EventManager.AddEventHandler(this.HandleSignaturesTrustChanged, visualizationModInvalidatingTrigger);
        }

        /// <summary>
        /// A panel with zero width or height counts as not visible.
        /// </summary>
        public override bool Visible
        {
            get
            {
                Size size = ClientSize;
                return size.Width > 0 && size.Height > 0;
            }
        }

        public WebControlBase? VisualContentControl
        {
            get;
            private set;
        }

        /// <summary>
        /// The content and header controls are built only after the base class has attached its
        /// children.
        /// </summary>
        internal override void AttachChildren()
        {
            base.AttachChildren();
            UpdateControls();
        }

        protected override void AddDesktopClientTags(IDictionary<string, string> tags)
        {
            Visual? visual = panelModel.Visual;
            if (visual is not null)
            {
                tags.Add("title", visual.Title);
            }
        }

        protected override bool ApplyActionCore(string callbackIdentifier, string? arguments)
        {
            if ("SetActive".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                panelModel.SetActive();
                return true;
            }

            return base.ApplyActionCore(callbackIdentifier, arguments);
        }

        /// <summary>
        /// The box takes CSS classes from both the content and the visual's style overrides, plus
        /// the override style sheet.
        /// </summary>
        protected override Box CreateBoxCore(Box? parentBox)
        {
            Visual visual = panelModel.Visual;
            IEnumerable<string>? classes =
                visual.InternalContent.EnumerateClasses().Concat(visual.StyleOverrides.EnumerateClasses());
            return new WebControlBox(ContainmentModel.Visual, this, parentBox, classes,
                visual.StyleOverrides.StyleSheet);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                SessionOverrides.CurrentOverrides.SignatureTrustService.SignatureTrustChanged -=
                    HandleSignaturesTrustChanged;
                if (panelViewHeaderWebControl is not null)
                {
                    panelViewHeaderWebControl.Dispose();
                    panelViewHeaderWebControl = null;
                }

                if (buttonProviderToDispose is not null)
                {
                    buttonProviderToDispose.Dispose();
                    buttonProviderToDispose = null;
                }
            }

            base.Dispose(disposing);
        }

        protected override HtmlDiv GetContent()
        {
            HtmlDiv container = base.GetContent();
            container.Style[HtmlTextWriterStyle.Cursor] = string.Empty;
            // The attribute tells the client script which visual this element renders.
            container.Attributes["sf-visual-id"] = panelModel.Visual.Id.ToString();
            return container;
        }

        /// <summary>
        /// Every initialization first sends the active flag, then either applies the style override
        /// or removes one sent earlier.
        /// </summary>
        protected override void GetContentInitializationScripts(StringBuilder scriptBuilder)
        {
            base.GetContentInitializationScripts(scriptBuilder);
            UpdatePanel(scriptBuilder);

            StyleSheet visualStyleSheet = panelModel.Visual.StyleOverrides.StyleSheet;

            // Serializing the selector as JSON makes a quoted JavaScript string literal for the
            // script calls below.
            string quotedElementId = JsonSerializer.Serialize("#" + Id);

            if (visualStyleSheet.IsValid && !visualStyleSheet.IsEmpty)
            {
                JsonBundle stylesListBundle = visualStyleSheet.GenerateHtmlCssForOverride(ContainmentModel.Visual, Id);

                string styleUpdateScript =
                    Internal.Utilities.Localization.FormatInvariant("Elteno.StyleManager.updateOverride({0}, {1});",
                        quotedElementId, stylesListBundle.ToJson());
                scriptBuilder.Append(styleUpdateScript);
                hasStyleSheetOverride = true;
            }
            else if (hasStyleSheetOverride)
            {
                string styleRemovalScript =
                    Internal.Utilities.Localization.FormatInvariant("Elteno.StyleManager.removeOverride({0});",
                        quotedElementId);
                scriptBuilder.Append(styleRemovalScript);
                hasStyleSheetOverride = false;
            }
        }

        /// <summary>
        /// Lets child controls look up this panel and its header control; the header lookup returns
        /// null until UpdateControls has created it.
        /// </summary>
        protected override object? GetService(Type serviceType)
        {
            if (serviceType == typeof(VisualPanelWebControl))
            {
                return this;
            }

            return serviceType == typeof(PanelViewHeaderWebControl) ? panelViewHeaderWebControl :
                base.GetService(serviceType);
        }

        /// <summary>
        /// Tries views in order: a registry view for the content itself; a default view for
        /// anything that is not a CustomVisual; then for custom visuals a control host view (kept
        /// only if visible, otherwise disposed), a CustomVisualView wrapped in a web control, and
        /// finally an image view.
        /// </summary>
        private static WebControlBase CreateViewControl(ViewRegistry viewRegistry, VisualContent visualContent)
        {
            WebControlBase? webControlBase = viewRegistry.CreateView<WebControlBase>(visualContent);
            if (webControlBase is not null)
            {
                return webControlBase;
            }

            if (visualContent is not CustomVisual customVisual)
            {
                return new DefaultVisualWebControl(visualContent);
            }

            if (viewRegistry.CreateView<IControlHostWebControl>(customVisual,
                    typeof(CustomVisual)) is WebControlBase webViewControlBase)
            {
                if (webViewControlBase.Visible)
                {
                    return webViewControlBase;
                }

                webViewControlBase.Dispose();
            }

            CustomVisualView? customVisualView = viewRegistry.CreateView<CustomVisualView>(customVisual);
            if (customVisualView is not null)
            {
                return new CustomViewWebControl<CustomVisual>(customVisualView);
            }

            return new CustomImageWebView(customVisual);
        }

        private void CurrentVisualChanged()
        {
            // The script is queued under this method's name, and UpdatePanel writes the
            // active-state call when the queue is flushed.
            EnqueueScript(nameof(CurrentVisualChanged), UpdatePanel);
        }

        private void HandleSignaturesTrustChanged()
        {
            // Throws unless called on the application thread; the trust service event may be
            // raised elsewhere, so this check guards the rebuild.
            ApplicationThread.ValidateCurrentThreadIsApplicationThread();
            if (!panelModel.IsAttached)
            {
                return;
            }

            // Rebuilding is costly, so it runs only when the trust result has flipped since the
            // last rebuild.
            if (this.isTrusted != this.IsVisualizationTrusted())
            {
                this.UpdateControls();
            }
        }

        /// <summary>
        /// Only mod visualizations can be untrusted; their mod definition is asked with a null
        /// trust service argument.
        /// </summary>
        private bool IsVisualizationTrusted()
        {
            ManagedModDefinition? modReference = panelModel.Visual.As<ModVisualization>()?.ModReference;
            if (modReference is null)
            {
                //if is not a mod visualization it is always trusted
                return true;
            }

            //what trust service to use,  default is not specified just like other places in code here.
            return modReference.ModDefinition.IsTrusted(null);
        }

        /// <summary>
        /// The order matters: trust is recorded first, old children are disposed and content
        /// invalidated, styling is reset, and only then are new content and header controls added.
        /// </summary>
        private void UpdateControls()
        {
            this.isTrusted = this.IsVisualizationTrusted();
            DisposeChildren();
            InvalidateContent();
            InitializeStyling();

            ViewRegistry viewRegistry = panelModel.Visual.Context.GetService<ViewRegistry>();

            VisualContent visualContent = panelModel.Visual.InternalContent;

            VisualContentControl = CreateViewControl(viewRegistry, visualContent);
            AddControl(VisualContentControl, DockStyle.Fill);

            IPanelViewHeaderButtonProvider buttonProvider =
                VisualContentControl as IPanelViewHeaderButtonProvider;
            // The content control itself can provide header buttons; failing that, custom visuals
            // may get a provider from the registry, and only that registry-created one is kept for
            // disposal.
            if (buttonProvider is null && visualContent is CustomVisual)
            {
                buttonProvider =
                    viewRegistry.CreateView<IPanelViewHeaderButtonProvider>(visualContent, typeof(CustomVisual));
                buttonProviderToDispose = buttonProvider as IDisposable;
            }

            panelViewHeaderWebControl = new PanelViewHeaderWebControl(panelModel, buttonProvider);
            AddControl(panelViewHeaderWebControl, DockStyle.Top);
        }

        private void UpdatePanel(StringBuilder sb)
        {
            // The id is placed inside single quotes, and the active flag is written as a bare true
            // or false literal.
            sb.AppendFormat("Elteno.PageLayout.updatePanel('{0}', {1});", Id, panelModel.IsActive ? "true" : "false");
        }
    }
}
