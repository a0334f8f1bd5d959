/*
 * Hosts a web-based coordinate system preference view inside a modal dialog and exposes the chosen
 * projection through ICrsProvider. The constructor builds the view from a document node and wires
 * its Ok, Closing and Help events to the dialog result and help. It then wraps the view in a
 * browser control, which is added to the content panel only when the form is first shown.
 */
namespace Elteno.Dxp.Forms.Application.UserPreferences {
    using System;
    using Elteno.Dxp.Forms.Visuals.Plots;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Web;
    using Elteno.Dxp.Web.CoordinateSystemPreferences;
    using Elteno.Dxp.Forms.WebView;
    using WebView = Elteno.Dxp.Web.CoordinateSystemPreferences.CoordinateSystemPreferencesWebView;
    using Elteno.Dxp.Application.Visuals.Maps;

    [Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
    internal class CoordinateSystemPreferencesWebDialog : System.Windows.Forms.Form, ICrsProvider {
        private readonly BrowserControl browserControl;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel contentPanel;
        private DxpHelpProvider helpProvider;

        public CoordinateSystemPreferencesWebDialog(DocumentNode model) {
            this.InitializeComponent();
            WebView view = new WebView(model);
            // The projection item is stored before DialogResult is set, so it is already available
            // when ShowDialog returns with OK.
            view.Ok += (sender, settings) => { this.SelectedCoordinateSystem = ((CoordinateSystemPreferencesEventArgs)settings).ProjectionItem; this.DialogResult = System.Windows.Forms.DialogResult.OK; };
            view.Closing += (sender, settings) => { this.DialogResult = System.Windows.Forms.DialogResult.Cancel; this.Close(); };
            view.Help += (sender, settings) => System.Windows.Forms.Help.ShowHelp(this, this.helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this), this.helpProvider.GetHelpKeyword(this));
            browserControl = new BrowserControl(view) { Dock = System.Windows.Forms.DockStyle.Fill };
        }

        public ProjectionItem SelectedCoordinateSystem { get; private set; }

        /// <summary>
        /// Explicit implementation that forwards to the form's own DialogResult, so the interface
        /// and the form share one value.
        /// </summary>
        System.Windows.Forms.DialogResult ICrsProvider.DialogResult {
            get { return this.DialogResult; }
            set { this.DialogResult = value; }
        }

        /// <summary>
        /// Hides Form.ShowDialog and returns nothing, so callers read the outcome from DialogResult
        /// afterwards.
        /// </summary>
        public new void ShowDialog() {
            base.ShowDialog();
        }

        protected override void OnShown(System.EventArgs e) {
            base.OnShown(e);
            // The empty-panel check keeps a later OnShown from adding the browser control a second
            // time.
            if (this.contentPanel.Controls.Count == 0) {
                this.browserControl.Size = this.contentPanel.Size;
                this.contentPanel.Controls.Add(this.browserControl);
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing && this.components != null) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CoordinateSystemPreferencesWebDialog));
            this.contentPanel = new System.Windows.Forms.Panel();
            this.helpProvider = new DxpHelpProvider();
            this.SuspendLayout();
            resources.ApplyResources(this.contentPanel, "contentPanel");
            this.contentPanel.Name = "contentPanel";
            resources.ApplyResources(this.helpProvider, "helpProvider");
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.contentPanel);
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, (System.Windows.Forms.HelpNavigator)resources.GetObject("$this.HelpNavigator"));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CoordinateSystemPreferencesWebDialog";
            this.helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
        }

        private class BrowserControl : WebViewControl<WebView> {
            public BrowserControl(Elteno.Dxp.Web.CoordinateSystemPreferences.CoordinateSystemPreferencesWebView view) : base(view) {
            }
        }
    }
}
