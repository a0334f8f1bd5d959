/*
 * Hosts a document in the web client by building its child controls and services, supplying the
 * root style box and pushing style sheet and tooltip scripts to the browser. The constructor
 * subscribes handlers to document property triggers. Later changes to the style sheet, tooltip
 * style, legacy marking compatibility or the status and navigation bar positions then reach the
 * client as scripts, a content invalidation or a full rebuild. AttachChildren must run before the
 * comment methods are used because it creates the comments control they forward to, and Rebuild
 * repeats it after disposing the old children.
 */
using Elteno.Dxp.Shared;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web.Forms.Application;
using Elteno.Dxp.Web.Forms.Framework;
using Elteno.Dxp.Web.Forms.Visuals;
using Elteno.Dxp.Web.Forms.Visuals.Filters;
using System;
using System.Drawing;
using System.Text;

namespace Elteno.Dxp.Web.Forms
{
    internal sealed class DocumentWebControl : WebControlBase
    {
        /// <summary>
        /// Passed to every child control created in AttachChildren, and returned by GetService for
        /// requests of type Document.
        /// </summary>
        private readonly Document document;
        private CommentsWebViewControl commentsWebControl;
        private int lastStylesheetTextHashCode;
        private StylingEditorWebControl styleEditorWebControl;

        public DocumentWebControl(Document document)
        {
            this.document = document;
            // Each trigger watches one named property of one object, and the paired handler runs
            // when that property changes.
            EventManager.AddEventHandler(new ExternalEventHandler(this.HandleStyleSheetChanged), new[]
                                                                                                    {
                                                                                                        Trigger.CreatePropertyTrigger(document.StyleManager, StyleManager.PropertyNames.StyleSheet)
                                                                                                    });
            var tooltipTrigger = Trigger.CreatePropertyTrigger(document.StyleManager, StyleManager.PropertyNames.TooltipStyle);
            EventManager.AddEventHandler(new ExternalEventHandler(this.UpdateTooltipAppearance), new[] { tooltipTrigger });
            EventManager.AddEventHandler(new ExternalEventHandler(this.InvalidateContent),
                                         new[]
                                                                                                    {
                                                                                                        Trigger.CreatePropertyTrigger(document.Compatibility, DocumentCompatibility.PropertyNames.UseLegacyLimitByMarkingBehavior)
                                                                                                    });
            // Moving either bar changes which info bars ContainerControl creates, so both
            // positions trigger a full Rebuild rather than a content refresh.
            EventManager.AddEventHandler(new ExternalEventHandler(this.Rebuild),
                                         new[]{Trigger.CreatePropertyTrigger(this.document.PageManager, PageManager.PropertyNames.StatusBarOnTop)});
            EventManager.AddEventHandler(new ExternalEventHandler(this.Rebuild),
                                         new[]{Trigger.CreatePropertyTrigger(this.document.PageManager, PageManager.PropertyNames.NavBarOnTop)});
        }

        /// <summary>
        /// Replaced by a new instance on each AttachChildren, so a reference held across a Rebuild
        /// points to the earlier instance.
        /// </summary>
        public PagesWebControl PagesWebControl { get; private set; }

        internal void AddNewCommentInClientCoordinates(Point pointOnClient)
        {
            // Subtracts the active visual page's origin: a point at (150, 80) with page bounds
            // starting at (100, 30) becomes (50, 50). An active page must exist.
            Rectangle absoluteBounds = PagesWebControl.ActivePageWebControl.VisualPageWebControl.AbsoluteBounds;
            var visualControlPoint = new Point(pointOnClient.X - absoluteBounds.X, pointOnClient.Y - absoluteBounds.Y);
            AddNewCommentInVisualPageControlCoordinates(visualControlPoint, true);
        }

        internal void AddNewCommentInVisualPageControlCoordinates(Point pointOnVisualPage, bool pointInViewPortCoordinates)
        {
            // Forwards to the control created in AttachChildren; before that call the field is
            // null.
            commentsWebControl.AddNewCommentInVisualPageControlCoordinates(pointOnVisualPage, pointInViewPortCoordinates);
        }

        internal override void AttachChildren()
        {
            base.AttachChildren();
            // Author mode is read once here, so a change to it only takes effect when the children
            // are attached again.
            var analysis = this.GetService<IWebAnalysis>();
            this.AddControl(new BookmarkService(), DockStyle.None);
            this.commentsWebControl = this.AddControl(new CommentsWebViewControl(document), DockStyle.None);
            this.AddControl(new FilterPanelWebViewControl(this.document, analysis.IsInAuthorMode), DockStyle.None);
            this.AddControl(new WebPagePanelService(this.document), DockStyle.None);
            this.AddControl(new PopoverController(this.document), DockStyle.None);

            // Created before its container so that the same instance is both exposed through
            // PagesWebControl and placed inside ContainerControl.
            this.PagesWebControl = new PagesWebControl(this.document);
            var container = new ContainerControl(this.document, this.PagesWebControl);
            this.AddControl(container, DockStyle.Fill);
            
            styleEditorWebControl = AddControl(new StylingEditorWebControl(document), DockStyle.None);
        }

        protected override Box CreateBoxCore(Box parentBox)
        {
            // The root box captures the document's current style sheet, which is why
            // HandleStyleSheetChanged recreates the boxes when the sheet changes.
            Box root = new WebControlBox(ContainmentModel.Document, document.StyleManager.StyleSheet);
            root.AddClass("highlight-root");
            return root;
        }
        protected override void GetContentInitializationScripts(StringBuilder scriptBuilder)
        {
            // After the base scripts, the styling dialog is closed first, then the tooltip
            // appearance and style sheet update scripts follow.
            base.GetContentInitializationScripts(scriptBuilder);
            scriptBuilder.Append("Elteno.Visuals.CustomStylingDialog.close();");
            scriptBuilder.Append(this.document.StyleManager.GetTooltipAppearanceScript());
            scriptBuilder.Append(this.GetStyleSheetUpdateScript());
        }

        protected override object GetService(Type serviceType)
        {
            // Makes this control and its document reachable through GetService, while other types
            // fall through to the base lookup.
            if (serviceType == typeof(DocumentWebControl))
            {
                return this;
            }
            if (serviceType == typeof(Document))
            {
                return this.document;
            }
            return base.GetService(serviceType);
        }

        /// <summary>
        /// Returns defaultValue when the variable is absent or when its expression cannot produce a
        /// T in env.
        /// </summary>
        private static T GetStylesheetVariableValue<T>(StyleSheet styleSheet, StyleExpressionEnvironment env, string name, T defaultValue)
        {
            StyleExpression expr;
            T ret;
            if (styleSheet.Variables.TryGetValue(name, out expr) && expr.TryGetValue(env, out ret))
                return ret;
            return defaultValue;
        }

        private string GetStyleSheetUpdateScript()
        {
            string ss = document.StyleSheetHtmlCssJSon;
            // Inserts the document's style sheet JSON directly as the argument of the client
            // StyleManager call.
            return Localization.FormatInvariant("Elteno.StyleManager.update({0});", new object[] { ss });
        }

        private void HandleStyleSheetChanged()
        {
            string stylesheetText = this.GetStyleSheetUpdateScript();
            // Compares ordinal hash codes of the whole script, so an identical script skips both
            // the box recreation and the client update.
            if (stylesheetText.GetHashCodeOrdinal().Equals(this.lastStylesheetTextHashCode))
            {
                return;
            }
            this.lastStylesheetTextHashCode = stylesheetText.GetHashCodeOrdinal();
            // The subtree's boxes are recreated because CreateBoxCore gave the root box the
            // previous sheet.
            CreateBoxesInSubTree(true);
            // The captured text is the same script whose hash was just stored.
            EnqueueScript("StyleSheet", sb => sb.Append(stylesheetText));
        }

        private void Rebuild()
        {
            // The old children are disposed first because AttachChildren adds a fresh set instead
            // of reusing them, and InvalidateContent follows once the new set is in place.
            this.DisposeChildren();
            this.AttachChildren();
            this.InvalidateContent();
        }

        private void UpdateTooltipAppearance()
        {
            string script = this.document.StyleManager.GetTooltipAppearanceScript();
            this.EnqueueScript("TooltipAppearance", sb => sb.Append(script));
        }

        /// <summary>
        /// Places the info bars and the pages control inside the document, reusing the
        /// PagesWebControl it is given instead of creating its own.
        /// </summary>
        private class ContainerControl : WebControlBase
        {
            private readonly Document document;
            private readonly PagesWebControl pagesWebControl;

            public ContainerControl(Document document, PagesWebControl pagesWebControl)
            {
                this.document = document;
                this.pagesWebControl = pagesWebControl;
            }

            internal override void AttachChildren()
            {
                base.AttachChildren();

                var customization = this.GetService<IWebAnalysis>().Customization;
                // Bars are added only if page navigation or the status bar is shown. Neither bar
                // on top gives only a bottom bar and both on top give only a top bar. One on top
                // gives both bars, and the boolean tells each InfoBarWebControl which one it is.
                if (customization.showPageNavigation || customization.showStatusBar)
                {
                    if (!(this.document.PageManager.NavBarOnTop && this.document.PageManager.StatusBarOnTop))
                        AddControl(new InfoBarWebControl(document, false), DockStyle.Bottom);
                    if (this.document.PageManager.NavBarOnTop || this.document.PageManager.StatusBarOnTop)
                        AddControl(new InfoBarWebControl(document, true), DockStyle.Top);
                }
                AddControl(this.pagesWebControl, DockStyle.Fill);
            }
        }
    }
}
