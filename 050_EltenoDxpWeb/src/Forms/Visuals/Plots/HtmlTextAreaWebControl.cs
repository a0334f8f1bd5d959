/*
 * Presents an HTML text area in the web client and supplies the buttons for its panel header. When
 * services become available, the view is told whether the analysis is in author mode. The
 * properties, edit-text and edit-HTML header buttons are offered only to professional users in
 * author mode who hold the advanced visualization properties license feature. For the two
 * specialised area models, a title bar extension is created through the view registry. Its
 * Invalidated event is relayed as ButtonsUpdated and its buttons are returned as extra header
 * buttons until disposal detaches it. Each button click enqueues a script that publishes a page
 * bus message carrying the view id.
 */
namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
    using System;
    using System.Collections.Generic;
    using Elteno.Dxp.Application;
    using Elteno.Dxp.Application.Predictives;
    using Elteno.Dxp.Application.Visuals;
    using Elteno.Dxp.Application.Visuals.Styles;
    using Elteno.Dxp.Application.WebView;
    using Elteno.Dxp.Framework.ApplicationModel;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Framework.License;
    using Elteno.Dxp.Framework.Licenses;
    using Elteno.Dxp.Framework.Services;
    using Elteno.Dxp.Framework.Styles;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Utilities;
    using Elteno.Dxp.Json;
    using Elteno.Dxp.Web.Forms.Framework;

    /// <summary>
    /// Represents an HTML FormattedTextArea as a web control.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class HtmlTextAreaWebControl : WebViewControl<HtmlTextArea, HtmlTextAreaWebView>, IExtendedPanelViewHeaderButtonProvider
    {
        /// <summary>
        /// Title bar extension created by the specialised-model constructors; it stays null for
        /// plain HtmlTextArea models, when the registry yields no TitleBarExtension, and after
        /// disposal.
        /// </summary>
        private TitleBarExtension titleBarExtension;

        /// <summary>
        /// Initializes a new instance of the <see cref="HtmlTextAreaWebControl"/> class.
        /// </summary>
        /// <param name="model">The data model</param>
        public HtmlTextAreaWebControl(HtmlTextArea model)
            : base(model)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HtmlTextAreaWebControl"/> class.
        /// </summary>
        /// <param name="model">The data model</param>
        public HtmlTextAreaWebControl(PredictiveModelSummaryArea model)
            : base(model)
        {
            // Besides creating the extension, this subscribes to its Invalidated event, so header
            // buttons are refreshed whenever the extension changes.
            AssignTitleBarExtension(model, out this.titleBarExtension);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HtmlTextAreaWebControl"/> class.
        /// </summary>
        /// <param name="model">The data model</param>
        public HtmlTextAreaWebControl(DiagnosticVisualizationsListArea model)
            : base(model)
        {
            AssignTitleBarExtension(model, out this.titleBarExtension);
        }

        protected override void ServicesAvailable()
        {
            // After the base handling, the author-mode flag from IWebAnalysis is pushed to the
            // view so the client side matches the analysis.
            base.ServicesAvailable();

            var webAnalysis = this.RequireService<IWebAnalysis>();
            this.View.SetAuthorMode(webAnalysis.IsInAuthorMode);
        }

        /// <summary>
        /// Raised whenever the title bar extension invalidates, telling listeners to fetch the
        /// header buttons again.
        /// </summary>
        public event EventHandler ButtonsUpdated;
        
        /// <summary>
        /// False while there is no view; otherwise it follows the model's own attachment state.
        /// </summary>
        public bool IsAttached => this.View != null && this.View.Model.IsAttached;

        protected override bool TriggerClientResize => true;

        public IEnumerable<WebControlBase> GetExtraPanelViewHeaderButtons()
        {
            // Without an extension an empty array is returned, so callers never receive null.
            return this.titleBarExtension != null ? this.titleBarExtension.CreateButtons() : Array.Empty<WebControlBase>();
        }

        public IList<ButtonWebControl> GetPanelViewHeaderButtons()
        {
            var extraButtons = new List<ButtonWebControl>();

            // Non-professional users get an empty list, and the license manager is not queried.
            if (!this.IsProfessional)
            {
                return extraButtons;
            }

            var manager = this.View.Model.Context.GetService<LicenseManager>();
            // Both author mode and the licensed feature are required; if either is missing the
            // list stays empty.
            if (this.IsInAuthorMode && manager.IsEnabled(LicensedFeatures.AdvancedVisualizationProperties))
            {
                // The view id is passed as a getter, so it is read when a click builds its script
                // rather than when the button is created.
                extraButtons.Add(new PropertiesButton(this.View.Model, () => this.View.Id));
                extraButtons.Add(new EditTextAreaButton(this));
                extraButtons.Add(new EditHtmlButton(this));
            }

            return extraButtons;
        }

        public IEnumerable<ButtonSpecification> GetPanelViewHeaderNotificationButtons(WebControlBase invalidationTarget)
        {
            // A single comments notification button is yielded, bound to the model and to the
            // control it should invalidate.
            yield return new CommentsButtonSpecification(View.Model, invalidationTarget);
        }

        protected override Box CreateBoxCore(Box parentBox)
        {
            // The box is built as visual content and carries the classes enumerated by the model.
            return new WebControlBox(ContainmentModel.VisualContent, this, parentBox, View.Model.EnumerateClasses());
        }

        protected override void Dispose(bool disposing)
        {
            // Only the managed path releases the extension. The handler is removed before disposal
            // so no ButtonsUpdated follows it, and the field is cleared so a second call skips
            // this block and GetExtraPanelViewHeaderButtons returns an empty set.
            if (disposing && this.titleBarExtension != null)
            {
                this.titleBarExtension.Invalidated -= this.TitleBarInvalidated;
                this.titleBarExtension.Dispose();
                this.titleBarExtension = null;
            }

            base.Dispose(disposing);
        }

        private void AssignTitleBarExtension(DocumentNode model, out TitleBarExtension extension)
        {
            var registry = model.Context.GetService<ViewRegistry>();
            // The as-cast yields null when the registry returns nothing or another type; in that
            // case no handler is attached and the field stays null.
            extension = registry.CreateView(typeof(TitleBarExtension), model) as TitleBarExtension;
            if (extension != null)
            {
                extension.Invalidated += this.TitleBarInvalidated;
            }
        }

        private void TitleBarInvalidated(object sender, EventArgs e)
        {
            // The handler is copied to a local so a subscriber removed between the null check and
            // the call cannot cause a null invocation.
            var handler = this.ButtonsUpdated;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #region Nested Classes

        #region class EditHtmlButton

        /// <summary>
        /// Publishes the edit-text-area page bus message with EditHtml set to true, plus the
        /// parent's bounds and view id; EditTextAreaButton sends the same message with the flag
        /// false.
        /// </summary>
        private class EditHtmlButton : ButtonWebControl
        {
            public EditHtmlButton(HtmlTextAreaWebControl parent)
                : base("edit-html-button")
            {
                this.Tooltip = WebControlResources.EditHtmlButtonTooltip;
                this.Click += (sender, args) =>
                    {
                        this.EnqueueScript("EditHtml", sb =>
                            {
                                var b = new JsonBundle();
                                b["Bounds"] = parent.Bounds.ToBundle();
                                b["EditHtml"] = true;
                                b["viewId"] = parent.View.Id.ToString();

                                sb.AppendFormat("Elteno.PageBus.publish(\"elteno.visuals.edittextarea\",{0});", b.ToJson());
                            });
                    };
            }

            protected override string GetSvgUrl()
            {
                return "Images/Buttons/EditHtml.svg";
            }
        }

        #endregion

        #region class EditTextAreaButton

        /// <summary>
        /// Differs from EditHtmlButton only in sending EditHtml as false, its tooltip, its CSS-free
        /// identifier and its icon.
        /// </summary>
        private class EditTextAreaButton : ButtonWebControl
        {
            public EditTextAreaButton(HtmlTextAreaWebControl parent)
                : base("edit-button")
            {
                this.Tooltip = WebControlResources.EditTextAreaButtonTooltip;

                this.Click += (sender, args) =>
                    {
                        this.EnqueueScript("EditTextArea", sb =>
                            {
                                var b = new JsonBundle();
                                b["Bounds"] = parent.Bounds.ToBundle();
                                b["EditHtml"] = false;
                                b["viewId"] = parent.View.Id.ToString();

                                sb.AppendFormat("Elteno.PageBus.publish(\"elteno.visuals.edittextarea\",{0});", b.ToJson());
                            });
                    };
            }

            protected override string GetSvgUrl()
            {
                return "Images/Buttons/EditTextArea.svg";
            }
        }

        #endregion

        #region class PropertiesButton

        /// <summary>
        /// Opens the properties popout by publishing the view id obtained from the getter; both
        /// constructor arguments are validated as non-null.
        /// </summary>
        private class PropertiesButton : ButtonWebControl
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="PropertiesButton"/> class.
            /// </summary>
            /// <param name="visualContent">The visual content to represent</param>
            /// <param name="viewIdGetter">The view id getter</param>
            public PropertiesButton(VisualContent visualContent, Func<Guid> viewIdGetter)
                : base("properties-button")
            {
                Robustness.ValidateArgumentNotNull("visualContent", visualContent);
                Robustness.ValidateArgumentNotNull("viewIdGetter", viewIdGetter);

                this.Tooltip = WebControlResources.PropertiesMenuItemTitle;
                this.Click += (sender, args) =>
                    {
                        this.EnqueueScript("ShowProperties", sb =>
                            {
                                var b = new JsonBundle();
                                // The getter is invoked inside the script callback, so whatever id
                                // the view has at that moment is sent.
                                b["viewId"] = viewIdGetter().ToString();

                                sb.AppendFormat("Elteno.PageBus.publish(\"elteno.visuals.showpropertiespopout\",{0});", b.ToJson());
                            });
                    };
            }

            protected override string GetSvgUrl()
            {
                return "Images/Buttons/Properties.svg";
            }
        }

        #endregion

        #endregion
    }
}
