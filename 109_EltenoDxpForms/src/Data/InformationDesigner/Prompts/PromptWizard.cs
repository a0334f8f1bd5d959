/*
 * Runs a sequential prompt model as a step-by-step wizard, with one page for each prompt device
 * that the view registry can render. The constructor builds a PromptWizardPage for each such
 * device and keeps promptDevices parallel to the pages, so page i shows promptDevices[i]. Devices
 * without a view stay only in the model's own list. Before the base class moves forward,
 * ShowNextPage refreshes each model device between the previous page and the next one through
 * TryRefresh. A failed refresh closes the form and stops the move. The model's Canceled and
 * UseOnDemandButtonClicked flags carry the outcome back to the caller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Data.InformationModel.Prompts;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Prompts {
    /// <summary>
    /// A wizard that is meant for the sequential prompt mode
    /// </summary>
    [DesignTimeVisible(false)]
    internal class PromptWizard : WizardBase {
        #region Vars
        /// <summary>
        /// Shared with the caller, which learns the wizard's outcome from its Canceled and
        /// UseOnDemandButtonClicked flags.
        /// </summary>
        private SequentialPromptModel promptModel;
        /// <summary>
        /// Devices that got a page, in page order, so index i is the device shown on page i;
        /// devices skipped for lack of a view are not in this list.
        /// </summary>
        private List<PromptDeviceBase> promptDevices = new List<PromptDeviceBase>();
        /// <summary>
        /// Number of pages created, kept equal to promptDevices.Count by the constructor.
        /// </summary>
        private int pageCount = 0;
        /// <summary>
        /// Set by TryRefresh when the user gives up or a refresh error is shown. ShowNextPage
        /// checks it after each refresh and returns without advancing, because the form has already
        /// been closed.
        /// </summary>
        private bool refreshFailed;
        private ViewRegistry viewRegistry;
        private IContainer components;
        #endregion

        #region Constructors
        /// <summary>
        /// Default contsructor.  Don't use.
        /// </summary>
        private PromptWizard()
            : base() {
            this.InitializeComponent();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public PromptWizard(SequentialPromptModel promptModel)
            : this() {
            this.promptModel = promptModel;
            // Starts as canceled, so closing the form by any path other than Finish or the
            // use-on-demand button leaves the model marked canceled.
            this.promptModel.Canceled = true;
            this.EnableUseOnDemandButton = promptModel.ShowUseOnDemandButtonInPrompt;
            viewRegistry = promptModel.ServiceProvider.GetService<ViewRegistry>();
            foreach (PromptDeviceBase device in promptModel.PromptDevices) {
                Control promptDeviceControl = null;
                try {
                    // A device with no registered view makes CreateView throw. That device gets no
                    // page but is still refreshed when the wizard moves past its position in the
                    // model.
                    promptDeviceControl = viewRegistry.CreateView<Control>(device);
                }
                catch (InvalidOperationException) {
                    // no view found in registry
                    continue;
                }
                if (promptDeviceControl != null) {
                    pageCount++;
                    // The page gets this wizard so it can read HasNextPage and HasPreviousPage
                    // when it sets its buttons.
                    PromptWizardPage page = new PromptWizardPage(promptDeviceControl, device, this);
                    page.ButtonEnable += new EventHandler<ButtonEnableEventArgs>(this.ButtonEnable);
                    this.PagePanel.Controls.Add(page);
                    this.promptDevices.Add(device);
                }
            }
            // Every page is sized to the panel once all pages exist.
            this.ResizeAllPages(this.PagePanel.Size);
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Show the Next Page
        /// </summary>
        protected override void ShowNextPage() {
            // Shows a wait cursor during the refreshes; the using block also restores the cursor
            // on the early returns below.
            using (Progress progress = new Progress(this)) {
                // CurrentPage is -1 before the first page is shown, so there is no previous device
                // yet; on the last page the next device is null.
                PromptDeviceBase previousPromptDevice = this.CurrentPage == -1 ? null : promptDevices[this.CurrentPage];
                PromptDeviceBase nextPromptDevice = this.CurrentPage + 1 < this.PageCount ? promptDevices[this.CurrentPage + 1] : null;
                this.refreshFailed = false;

                // Refresh the devices between the previous page and the next page, including those without a page
                for (int index = previousPromptDevice == null ? 0 : promptModel.PromptDevices.IndexOf(previousPromptDevice) + 1;
                     index < promptModel.PromptDevices.Count;
                     index++) {
                    // Example: model devices A, B, C where B has no view give pages A and C. Going
                    // from A to C, the loop starts at B, refreshes it, then stops at C. With no
                    // next device, the loop refreshes every remaining device to the end of the
                    // list.
                    if (ReferenceEquals(nextPromptDevice, promptModel.PromptDevices[index])) {
                        break;
                    }
                    TryRefresh(promptModel.PromptDevices[index]);
                    if (this.refreshFailed) {
                        return;
                    }
                }

                // The next page's own device is refreshed last, after the devices that come before
                // it in the model.
                if (nextPromptDevice != null) {
                    TryRefresh(nextPromptDevice);
                    if (this.refreshFailed) {
                        return;
                    }
                }

                // The base class switches pages only after all refreshes succeed. The title then
                // shows the 1-based step, e.g. step 2 of 3 for CurrentPage 1 with three pages.
                base.ShowNextPage();
                this.Text = Localization.Format(Resources.PromptWizard_Title, promptModel.InformationLink.Name, this.CurrentStep + 1, this.PageCount);
            }
        }

        /// <summary>
        /// Show the Previous Page
        /// </summary>
        protected override void ShowPreviousPage() {
            // Going back does no refresh; only the title is updated.
            base.ShowPreviousPage();
            this.Text = Localization.Format(Resources.PromptWizard_Title, promptModel.InformationLink.Name, this.CurrentStep + 1, this.PageCount);
        }

        /// <summary>
        /// The wizard has finished
        /// </summary>
        protected override void Finished() {
            this.promptModel.Canceled = false;
            base.Finished();
        }

        /// <summary>
        /// The wizard was canceled
        /// </summary>
        protected override void Canceled() {
            // Records cancellation on the model and does not call the base method.
            this.promptModel.Canceled = true;
        }

        /// <summary>
        /// The use on demand button was clicked
        /// </summary>
        protected override void UseOnDemandButtonClicked() {
            // Counts as not canceled; the caller tells this exit apart from Finish by the flag set
            // next.
            this.promptModel.Canceled = false;
            this.promptModel.UseOnDemandButtonClicked = true;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Refresh the prompt device, asking the user whether to retry when the connection pool is exhausted.
        /// </summary>
        private void TryRefresh(PromptDeviceBase next) {
            // Loops again only when the connection pool was exhausted and the user chose OK; every
            // other outcome leaves the loop.
            bool refreshed = false;
            while (!refreshed) {
                Exception error = null;
                try {
                    next.Refresh();
                    refreshed = true;
                }
                catch (InformationModelException ex) {
                    // An exhausted pool lets the user retry with OK. Any other answer marks the
                    // refresh failed and closes the wizard.
                    if (ex.FaultCode == InformationModelExceptionFaultCode.ConnectionPoolExhausted) {
                        DialogResult result = ErrorDialog.ShowDialogOkCancel(
                            Localization.Format(this.Text),
                            Localization.Format(Resources.DataSourceConnectionPoolWarning),
                            ex,
                            this.helpProvider.HelpNamespace,
                            this.helpProvider.GetHelpKeyword(this),
                            ErrorDialogPromptModel.Severity.Error);
                        if (result != DialogResult.OK) {
                            this.refreshFailed = true;
                            this.Close();
                            break;
                        }
                    }
                    else {
                        // Other model faults and import errors are not retried and are reported
                        // below. Exceptions of other types are not caught here and reach the
                        // caller.
                        error = ex;
                    }
                }
                catch (ImportException ex) {
                    error = ex;
                }

                if (error != null) {
                    // Reports the error as a failure to execute the model's information link, then
                    // closes the wizard and flags the failure for ShowNextPage.
                    DesignerForm.ShowRecoverableExceptionMessage(
                        this.Text,
                        error,
                        (CachedItem)null,
                        true,
                        Resources.IsExecuteInformationLinkFailure,
                        new object[] {
                            ResourceMapperService.GetDisplayName(ElementType.InformationLink, true),
                            promptModel.InformationLink.Name
                        });
                    this.refreshFailed = true;
                    this.Close();
                    return;
                }
            }
        }

        private void InitializeComponent() {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(PromptWizard));
            this.SuspendLayout();
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // PromptWizard
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
            this.Name = "PromptWizard";
            this.helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
            this.ResumeLayout(false);
        }
        #endregion

        #region Properties
        /// <summary>
        /// The current step of the wizard
        /// </summary>
        public int CurrentStep {
            // Same as the base CurrentPage, so it is -1 before any page is shown.
            get { return this.CurrentPage; }
        }

        /// <summary>
        /// The number of pages in the wizard
        /// </summary>
        public int PageCount {
            get { return this.pageCount; }
        }

        /// <summary>
        /// Is there a page after the current one
        /// </summary>
        public bool HasNextPage {
            // True while the current page is not the last; with three pages, pages 0 and 1 have a
            // next page.
            get { return this.CurrentPage + 1 < this.PageCount; }
        }

        /// <summary>
        /// Is there a page before the current one
        /// </summary>
        public bool HasPreviousPage {
            // False on the first page and before any page is shown.
            get { return this.CurrentPage > 0; }
        }
        #endregion

        #region Class: Progress
        /// <summary>
        /// Shows a wait cursor on the form while alive.
        /// </summary>
        private class Progress : IDisposable {
            /// <summary>
            /// Cursor in effect when the wait started, put back by Dispose.
            /// </summary>
            private Cursor cursor;
            private Form form;

            /// <summary>
            /// Switches the form to the wait cursor at once; use it in a using block so Dispose
            /// restores the cursor.
            /// </summary>
            public Progress(Form form) {
                this.form = form;
                this.cursor = form.Cursor;
                form.Cursor = Cursors.WaitCursor;
            }

            public void Dispose() {
                this.form.Cursor = this.cursor;
            }
        }
        #endregion
    }
}
