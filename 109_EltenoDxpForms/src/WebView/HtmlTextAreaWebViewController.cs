/*
 * Controls the HTML text area visual: it routes PageBus topics, builds the context menu and
 * property dialog, and opens either a WYSIWYG editor or an HTML source editor for the visual. The
 * two editor windows live in static fields that every controller instance shares. Before an editor
 * opens, the other kind is closed, along with any editor of the same kind bound to a different
 * visual. The application's document-changed and document-closing events discard both editors.
 * HtmlToImage puts a given HTML string behind a temporary web view and returns an unstarted task
 * that renders that page to a bitmap.
 */
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Forms.WebView.Plots;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Html;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using System;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Forms.WebView;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Dialogs;
using Microsoft.Win32;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Web.Forms;
using Elteno.Dxp.Web.Forms.Visuals.Filters;
using Elteno.Dxp.Web.Forms.Visuals.Plots;
using Elteno.Dxp.Web.Menus;
using DialogResult=System.Windows.Forms.DialogResult;
using MessageBoxButtons=System.Windows.Forms.MessageBoxButtons;
using MessageBoxDefaultButton=System.Windows.Forms.MessageBoxDefaultButton;
using MessageBoxIcon=System.Windows.Forms.MessageBoxIcon;


namespace Elteno.Dxp.Forms.WebView
{
    /// <summary>
    /// Controller
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class HtmlTextAreaWebViewController : PlotWebViewController<Elteno.Dxp.Web.Forms.Visuals.Plots.HtmlTextAreaWebView, Elteno.Dxp.Application.Visuals.HtmlTextArea>
    {
        /// <summary>
        /// Static, so every controller instance reads and replaces the same source editor
        /// reference. ClearOpenEditors resets it to null.
        /// </summary>
        static HtmlTextAreaSourceEditor htmlTextAreaSourceEditor;
        /// <summary>
        /// Shared the same way as the source editor field; at most one WYSIWYG editor reference is
        /// held across all controller instances.
        /// </summary>
        static HtmlTextAreaWysiwygEditor htmlTextAreaWysiwygEditor;

        public HtmlTextAreaWebViewController(Elteno.Dxp.Web.Forms.Visuals.Plots.HtmlTextAreaWebView view)
            : base(view)
        {
            // The application service supplies the document events that ClearOpenEditors listens
            // to.
            var application = view.GetService<AnalysisApplication>();

            // ClearOpenEditors is static, so each new controller's delegate equals the earlier
            // one. Removing before adding leaves a single subscription per event, however many
            // controllers are constructed.
            application.DocumentChanged -= ClearOpenEditors;
            application.DocumentChanged += ClearOpenEditors;
            application.DocumentClosing -= ClearOpenEditors;
            application.DocumentClosing += ClearOpenEditors;
        }

        /// <summary>
        /// Gets the control help topic when marked as context sensitive.
        /// </summary>
        /// <returns></returns>
        protected override string GetHelpTopicId()
        {
            return "306000";
        }

        /// <summary>
        /// Called when a message is published on the PageBus
        /// </summary>
        /// <param name="topic"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        protected override bool HandleTopicPublished(PageBusTopic topic, JsonBundle message)
        {
            // Returning true marks the topic as handled here; subjects not listed go to the base
            // controller.
            switch (topic.Subject)
            {
                // Custom Topics:
                case "elteno.visuals.filters.showcontextmenu":
                    // A context menu request from the text area is forwarded to the first filter
                    // panel view registered for the document that owns this visual.
                    var viewRegistry = Model.RequireService<WebViewRegistry>();
                    var documentNode = Model.GetAncestor<Document>();
                    var filterPanelWebView = viewRegistry.GetViews(documentNode).OfType<FilterPanelWebView>().FirstOrDefault().ValidateNotNull();
                    IWebViewController controller;
                    // The result is true only if that panel's controller exists and accepts the
                    // proxied topic; otherwise the switch breaks and the method returns false.
                    if (viewRegistry.TryGetController(filterPanelWebView.Id, out controller) && controller.ProxyTopicPublished(topic, message))
                    {
                        return true;
                    }
                    break;
                case "elteno.visuals.edittextarea":
                    // The message carries the text area's Bounds and an optional EditHtml flag,
                    // which ShowEditor reads.
                    ShowEditor(message);
                    return true;
                default:
                    return base.HandleTopicPublished(topic, message);
            }

            return false;
        }

        /// <summary>
        /// Initializes the context menu.
        /// </summary>
        /// <param name="contextMenu">The context menu.</param>
        protected override void InitContextMenu(ContextMenuStrip contextMenu)
        {
            // Suspending layout and resuming it at the end means the many item additions cause a
            // single layout pass.
            contextMenu.SuspendLayout();

            // The menu is rebuilt on every initialization, so the previous items are disposed
            // before new ones are added.
            ContextMenuUtilities.DisposeMenuContents(contextMenu);

            MenuItemRegistry registry = Model.Context.GetService<MenuItemRegistry>();
            LicenseManager licenseManager = Model.Context.GetService<LicenseManager>();

            // The two edit items appear only when visualizations may be edited, followed by a
            // separator.
            if (this.CanEditVisualizations)
            {
                AddContextMenuItem(contextMenu, Properties.Resources.HtmlTextAreaViewEdit, null, (sender, args) =>
                {

                    // The WYSIWYG editor is placed from the host's location converted to screen
                    // coordinates. The source editor below opens at the current mouse position
                    // instead.
                    var point = this.Host.Location;
                    ShowWysiwygEditor(this.Host.PointToScreen(point));
                }, true);

                AddContextMenuItem(contextMenu, Properties.Resources.HtmlTextAreaViewEditHtml, null, (sender, args) =>
                {
                    ShowSourceEditor(Control.MousePosition);
                }, true);

                Elteno.Dxp.Forms.Components.ContextMenuUtilities.AddSeparatorIfNeeded(contextMenu.Items);
            }

            var bookmarkManager = AnalysisServices.GetService<BookmarkManager>();
            // The add-comment item is offered only when the bookmark manager allows comments for
            // the current user and analysis.
            if (bookmarkManager.IsAddCommentsAvailableForCurrentUserAndAnalysis())
            {
                ContextMenuUtilities.AddAddNewCommentMenuItem(contextMenu, registry, this.ContextMenuOpeningPoint);

                Elteno.Dxp.Forms.Components.ContextMenuUtilities.AddSeparatorIfNeeded(contextMenu.Items);
            }

            ContextMenuUtilities.AddToolContextMenuItems(contextMenu, Model);
            Elteno.Dxp.Forms.Components.ContextMenuUtilities.AddSeparatorIfNeeded(contextMenu.Items);

            ContextMenuUtilities.AddMaximizeActiveVisualMenuItem(contextMenu, registry, Model);
            ContextMenuUtilities.AddShowAnnotationsMenuItem(contextMenu, Model);

            // Copy is enabled only if the browser has a selection when the menu is built. The
            // handler checks again because the selection can change before the click.
            AddContextMenuItem(contextMenu, Elteno.Dxp.Forms.Properties.Resources.HtmlTextAreaViewCopy, Properties.Resources.Copy, (sender, args) =>
            {
                if (!string.IsNullOrEmpty(MainForm.Current.BrowserSelection))
                {
                    MainForm.Current.SendCopyCommandToBrowser();
                }
            }, string.IsNullOrEmpty(MainForm.Current.BrowserSelection) == false);

            ContextMenuUtilities.AddDuplicateMenuItem(contextMenu, registry, licenseManager, Model);
            ContextMenuUtilities.AddCloseMenuItem(contextMenu, Model);

            ContextMenuUtilities.AddPropertiesMenuItem(contextMenu, registry, licenseManager, true);

            contextMenu.ResumeLayout();
        }

        /// <summary>
        /// Initializes the property dialog.
        /// </summary>
        /// <param name="propertyDialog">The property dialog.</param>
        protected override void InitPropertyDialog(Forms.Visuals.PropertyDialog propertyDialog)
        {
            // Base pages come first, then the General page; the Styling page is added only while
            // its feature toggle is on.
            base.InitPropertyDialog(propertyDialog);

            propertyDialog.AddPage(Properties.Resources.GeneralPropertyDialogTitle, (owner) =>
                new Elteno.Dxp.Forms.Visuals.Plots.GeneralPropertyPage(Model.Visual, "306011"));

            if (Elteno.Dxp.Internal.FeatureToggles.ShowStylingPropertyPages)
            {
                propertyDialog.AddPage(Properties.Resources.StylingPropertyDialogTitle, (owner) =>
                    new Elteno.Dxp.Forms.Visuals.StylingPropertyPage(Model.Visual, "9999999"));
            }
        }

        /// <summary>
        /// Builds an unchecked menu item wired to the given click handler. A null image leaves the
        /// item without an icon.
        /// </summary>
        private static void AddContextMenuItem(ContextMenuStrip contextMenu, string text, Image image, EventHandler handler, bool enabled = true)
        {
            ToolStripMenuItem menuItem = new ToolStripMenuItem
            {
                Text = text,
                Checked = false,
                Enabled = enabled
            };

            menuItem.Click += handler;

            if (image != null)
            {
                menuItem.Image = image;
            }

            contextMenu.Items.Add(menuItem);
        }

        /// <summary>
        /// Runs when the document changes or closes. It closes, disposes and nulls both editors, so
        /// the next Show call creates editors bound to the current model.
        /// </summary>
        private static void ClearOpenEditors(object sender, EventArgs args)
        {
            if (htmlTextAreaSourceEditor != null)
            {
                htmlTextAreaSourceEditor.Close();
                htmlTextAreaSourceEditor.Dispose();
                htmlTextAreaSourceEditor = null;
            }
            if (htmlTextAreaWysiwygEditor != null)
            {
                htmlTextAreaWysiwygEditor.Close();
                htmlTextAreaWysiwygEditor.Dispose();
                htmlTextAreaWysiwygEditor = null;
            }
        }

        /// <summary>
        /// Close can be cancelled by the editor's closing handlers, so success is judged by
        /// IsDisposed afterwards. Callers abandon opening a new editor when this returns false.
        /// </summary>
        private static bool TryCloseEditor(Forms.WebView.Plots.HtmlTextAreaEditor editor)
        {
            editor.Close();
            return editor.IsDisposed;
        }

        private void ShowEditor(JsonBundle message)
        {
            // Bounds are in browser coordinates. Only the top-left corner is used, converted to
            // screen coordinates through the host control.
            var bounds = message.GetBundle("Bounds").ToRectangle();
            var pointInBrowser = bounds.Location;
            var pointInScreen = this.Host.PointToScreen(pointInBrowser);
            // A message without EditHtml defaults to false and opens the WYSIWYG editor.
            if (message.GetBool("EditHtml", false))
            {
                ShowSourceEditor(pointInScreen);
            }
            else
            {
                ShowWysiwygEditor(pointInScreen);
            }
        }

        private void ShowSourceEditor(Point location)
        {
            // The order of steps is: close any WYSIWYG editor, close a source editor that belongs
            // to another visual, then reuse or create. If either close is cancelled, nothing
            // opens.
            var wysiwygEditor = htmlTextAreaWysiwygEditor;
            var sourceEditor = htmlTextAreaSourceEditor;
            if (wysiwygEditor != null)
            {
                if (!TryCloseEditor(wysiwygEditor))
                {
                    return;
                }
            }
            // A source editor already showing this same model is kept. It is brought to front
            // further down instead of being recreated.
            if (sourceEditor != null && !sourceEditor.Model.Equals(this.Model))
            {
                if (!TryCloseEditor(sourceEditor))
                {
                    return;
                }
            }
            // The field can still hold a form that was closed and disposed, so IsDisposed is
            // checked as well as null.
            if (sourceEditor == null || sourceEditor.IsDisposed)
            {
                sourceEditor = new HtmlTextAreaSourceEditor(FindForm(), Model);
                // The new editor is stored in the shared field before it is shown, so other
                // controllers and ClearOpenEditors can close it.
                htmlTextAreaSourceEditor = sourceEditor;
                sourceEditor.FormClosed += (sender, args) =>
                {
                    // Disposal on close is what later makes IsDisposed true for the reference kept
                    // in the static field.
                    sourceEditor.Dispose();
                    sourceEditor = null;
                };
                sourceEditor.ShowAt(location);
            }
            else
            {
                sourceEditor.BringToFront();
            }
        }

        private void ShowWysiwygEditor(Point locationOnScreen)
        {
            // Mirrors ShowSourceEditor with the roles reversed, plus a sanitation check between
            // closing editors and opening one.
            var wysiwygEditor = htmlTextAreaWysiwygEditor;
            var sourceEditor = htmlTextAreaSourceEditor;
            if (sourceEditor != null)
            {
                if (!TryCloseEditor(sourceEditor))
                {
                    return;
                }
            }
            if (wysiwygEditor != null && !wysiwygEditor.Model.Equals(this.Model))
            {
                if (!TryCloseEditor(wysiwygEditor))
                {
                    return;
                }
            }
            // The sanitation prompt depends on the user's text area preference; when it is off, no
            // check is made.
            var htmlSanitizationEnabled = Model.Context.GetService<PreferenceManager>().GetPreference<TextAreaPreferences>().PerformHtmlSanitation;
            if (htmlSanitizationEnabled)
            {
                // Only HasMessages of the result is used here. The model's HtmlContent is not
                // replaced in this method.
                var sanitationResult = HtmlSanitizer.SanitizeHtml(this.Model.HtmlContent);
                if (sanitationResult.HasMessages)
                {
                    // Anything but OK returns before an editor is created or brought to front.
                    // Editors already closed in the earlier steps stay closed.
                    if (MessageBoxUtilities.ShowLocalized(this.FindForm(), Properties.Resources.HtmlTextAreaWebViewControlEditTextAreaSanitationWarningCaption, MessageBoxButtons.OKCancel,
                        MessageBoxDefaultButton.Button1, MessageBoxIcon.Exclamation,
                        Properties.Resources.HtmlTextAreaWebViewControlEditTextAreaSanitationWarningMessage) != DialogResult.OK)
                    {
                        return;
                    }
                }
            }
            // As in ShowSourceEditor, a disposed leftover in the field causes a fresh editor to be
            // created.
            if (wysiwygEditor == null || wysiwygEditor.IsDisposed)
            {
                wysiwygEditor = new HtmlTextAreaWysiwygEditor(FindForm(), Model);
                htmlTextAreaWysiwygEditor = wysiwygEditor;
                wysiwygEditor.FormClosed += (sender, args) =>
                {
                    wysiwygEditor.Dispose();
                    wysiwygEditor = null;
                };
                wysiwygEditor.ShowAt(locationOnScreen);
            }
            else
            {
                wysiwygEditor.BringToFront();
            }
        }
    }

    [DoNotUseOutsideAssembly]
    static class HtmlToImage
    {
        /// <summary>
        /// Returns a task built with the Task constructor, so it is not started; the caller must
        /// start it. The out disposables own the temporary view and the renderer, and the caller
        /// disposes them once the image is no longer being produced. If the token is cancelled
        /// before the task runs, the render never starts.
        /// </summary>
        public static Task<Image> CreateRenderTask(IServiceProvider serviceProvider,
            Rectangle layoutRectangle, out Disposables disposables,
            string html, System.Threading.CancellationToken cancellationToken)
        {
            var webViewRegistry = serviceProvider.RequireService<WebViewRegistry>();
            var viewRegistry = serviceProvider.RequireService<ViewRegistry>();
            var webServer = serviceProvider.RequireService<WebServer>();

            disposables = new Disposables();

            var view = new HtmlView(serviceProvider, html).DisposeUsing(disposables);
            // The view is registered, and its renderer attached, before the URL is requested from
            // the web server, so the served page comes from HtmlRenderer.GenerateIndex.
            webViewRegistry.Register(view);

            webViewRegistry.RegisterRenderer(view, new HtmlRenderer(view));
            var url = webServer.GetUrl(view);

            // The renderer view is created synchronously on the calling thread; navigation and
            // capture happen only when the task runs.
            var renderer = viewRegistry.CreateView<IHtmlRenderer>(url).DisposeUsing(disposables);
            return new Task<Image>(() =>
                {
                    // Only the size of layoutRectangle is used; its location plays no part in
                    // rendering.
                    renderer.NavigateTo(url, layoutRectangle.Size, 1);
                    using (var tempStream = new ChunkedMemoryStream())
                    {
                        var result = renderer.WriteImageDataTo(tempStream);
                        // A failed render produces a null image rather than an exception, so
                        // callers must check the result for null.
                        if (result == HtmlRenderResult.Failed)
                        {
                            return null;
                        }
                        else
                        {
                            // The stream is disposed when the using block ends, so it is rewound,
                            // read, and the image is copied into one that does not need the stream.
                            tempStream.Position = 0;
                            using (var streamImage = Image.FromStream(tempStream))
                            {
                                return new Bitmap(streamImage);
                            }
                        }
                    }
                },
                cancellationToken);
        }

        /// <summary>
        /// A non-document web view whose content is the fixed HTML string given at construction.
        /// </summary>
        class HtmlView : NonDocumentWebView
        {
            readonly string html;
            public HtmlView(IServiceProvider serviceProvider, string html)
                : base(serviceProvider)
            {
                this.html = html;
            }

            protected override string GetContentCore()
            {
                return this.html;
            }

            /// <summary>
            /// The initialize and modify hooks are empty, so no script is added to the page and
            /// modify calls have no effect.
            /// </summary>
            protected override void InitializeCore(System.Text.StringBuilder scriptBuilder)
            {
            }

            protected override void InvokeModifyCore(string method, string args)
            {
            }
        }

        /// <summary>
        /// Supplies the index page for HtmlView by wrapping the view's content in a minimal page.
        /// </summary>
        class HtmlRenderer : IWebViewRenderer
        {
            private readonly HtmlView view;

            public HtmlRenderer(HtmlView view)
            {
                this.view = view;
            }

            /// <summary>
            /// The content is inserted as-is, without escaping, so it is rendered as markup inside
            /// a UTF-8 HTML5 body.
            /// </summary>
            public void GenerateIndex(System.Text.StringBuilder builder)
            {
                builder.AppendLine("<!DOCTYPE html>");
                builder.AppendLine("<html lang=\"en\" xmlns=\"http://www.w3.org/1999/xhtml\">");
                builder.AppendLine("<head>");
                builder.AppendLine("<meta charset=\"utf-8\"/>");
                builder.AppendLine("<title></title>");
                builder.AppendLine("</head>");
                builder.AppendLine("<body>");
                builder.AppendLine(this.view.GetContent());
                builder.AppendLine("</body>");
                builder.AppendLine("</html>");
            }
        }
    }
}
