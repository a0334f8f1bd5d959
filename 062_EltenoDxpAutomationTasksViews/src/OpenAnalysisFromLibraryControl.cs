/*
 * Provides the editing panel for an automation task that opens an analysis from the library. The
 * control copies the task model's analysis path and configuration block into two text boxes and
 * writes user edits back through SaveChangesAndNotify. Button states depend on connectivity and on
 * the library path of the currently open document, and they are recomputed on every path edit and
 * every DocumentChanged event. The base class add and remove hooks attach and detach that event.
 * Open asks for confirmation when the current document is dirty, builds DocumentOpenSettings from
 * the configuration text, and then resolves and opens the library item inside a lengthy-task
 * wrapper.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using Elteno.Dxp.Automation.Tasks.Properties;
using Elteno.Dxp.Automation.Tasks.Tasks;
using Elteno.Dxp.Automation.Tasks.Views.Properties;
using Elteno.Dxp.Automation.Tasks.Views.SubControls;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Application;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Automation.Tasks.Views
{
    /// <summary>
    /// This control belongs together with the OpenAnalysisFromLibrary 
    /// and is used as its UI.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class OpenAnalysisFromLibraryControl : BaseTasksControl
    {
        /// <summary>
        /// The task this panel edits, set by the public constructor; every handler reads it or
        /// writes to it.
        /// </summary>
        private OpenAnalysisFromLibrary model;

        private IContainer components;
        private Label label1;
        private TextBox AnalysisPathTextBox;
        private Label label2;
        private TextBox ConfigurationBlocktextBox;
        private Button btnGet;
        private Button btnOpen;
        private Button btnBrowse;
        private InformationErrorProvider errorProvider;

        internal OpenAnalysisFromLibraryControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Constructor for the OpenAnalysisFromLibraryControl
        /// </summary>
        /// <param name="model">The associated model for the UI.</param>
        public OpenAnalysisFromLibraryControl(OpenAnalysisFromLibrary model) : this()
        {
            this.model = model;
            // Both buttons start disabled until UpdateControlsCore or UpdateGuiForDocument works
            // out the real state.
            btnOpen.Enabled = false;
            btnGet.Enabled = false;
        }

        /// <summary>
        /// See <see cref="BaseTasksControl.AddEventsCore"/>
        /// </summary>
        protected override void AddEventsCore()
        {
            base.AddEventsCore();

            // Subscribing here lets the Get button follow whichever document is open, so it is not
            // stuck with the state from construction time.
            EditingContext.Application.DocumentChanged += OnDocumentChanged;
        }

        /// <summary>
        /// See <see cref="BaseTasksControl.RemoveEventsCore"/>
        /// </summary>
        protected override void RemoveEventsCore()
        {
            // The guard skips the unsubscribe when no editing context is attached, so teardown
            // does not dereference null.
            if (EditingContext != null)
            {
                EditingContext.Application.DocumentChanged -= OnDocumentChanged;
            }

            base.RemoveEventsCore();
        }

        /// <summary>
        /// See <see cref="BaseTasksControl.UpdateControlsCore"/>
        /// </summary>
        protected override void UpdateControlsCore()
        {
            base.UpdateControlsCore();

            AnalysisPathTextBox.Text = model.AnalysisPath;
            ConfigurationBlocktextBox.Text = model.ConfigurationBlock;

            // Open needs both an online library and a non-empty path, while Browse needs only the
            // online library.
            bool library = CommonView.IsOnline(EditingContext.Application);
            btnOpen.Enabled = library && !string.IsNullOrEmpty(AnalysisPathTextBox.Text);
            btnBrowse.Enabled = library;

            // UpdateGuiForDocument recomputes Open and Browse from ConnectivityService, replacing
            // the values just set, and it is the only place Get is enabled.
            UpdateGuiForDocument();
        }

        private void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            UpdateGuiForDocument();
        }

        private void UpdateGuiForDocument()
        {
            string path = CommonView.GetOpenDocumentLibraryPath(EditingContext.Application);
            // Get is useful only when the open document has a library path that differs from the
            // one already entered. For example, an open "/A/Sales" against a box holding
            // "/a/sales" compares equal when case is ignored, so Get stays disabled.
            btnGet.Enabled = !String.IsNullOrEmpty(path)
                             &&
                             String.Compare(path, AnalysisPathTextBox.Text, StringComparison.CurrentCultureIgnoreCase) != 0;
            btnOpen.Enabled = EditingContext.Application.GetService<ConnectivityService>().IsOnline && !String.IsNullOrEmpty(AnalysisPathTextBox.Text);
            btnBrowse.Enabled = EditingContext.Application.GetService<ConnectivityService>().IsOnline;

            // This shows the not-selected marker on label1 when the path is empty or whitespace;
            // passing null clears it.
            errorProvider.SetError(label1, String.IsNullOrWhiteSpace(AnalysisPathTextBox.Text) ? Elteno.Dxp.Automation.Tasks.Properties.Resources.LibraryPathNotSelected : null);
        }

        /// <summary>
        /// The method only asks the question. OK returns true and Cancel returns false, and any
        /// other result keeps the initial true, so BtnOpenClick proceeds.
        /// </summary>
        private bool AskAndSaveChangesIfNeeded()
        {
            bool shouldContinue = true;
            DialogResult changesRes = MessageBoxUtilities.ShowLocalized(this, Properties.Resources.LoadFromLibraryQuestionTitle, MessageBoxButtons.OKCancel, MessageBoxDefaultButton.Button1, MessageBoxIcon.Question, Properties.Resources.DocumentChanged);
            switch (changesRes)
            {
                case DialogResult.OK:
                    shouldContinue = true;
                    break;
                case DialogResult.Cancel:
                    shouldContinue = false;
                    break;
            }
            return shouldContinue;
        }

        private void AnalysisPathTextBoxTextChanged(object sender, EventArgs e)
        {
            // Edits are pushed into the model only when the change came from the user and not from
            // a programmatic refresh.
            if (!IsUpdating)
            {
                this.SaveChangesAndNotify(model, delegate(OpenAnalysisFromLibrary m) { m.AnalysisPath = AnalysisPathTextBox.Text; });
            }
            // This runs even during a refresh, so that Get, Open and the error marker match the
            // text now in the box.
            UpdateGuiForDocument();
        }

        private void BtnBrowseClick(object sender, EventArgs e)
        {
            if (!CommonView.IsOnline(EditingContext.Application))
            {
                // When offline, the handler reports the problem with the grandparent control's
                // text as the dialog title and stops before any library call.
                ErrorDialogBase.ShowErrorDialog(Parent, Parent.Parent.Text, Properties.Resources.OfflineInfoText, string.Empty);
                return;
            }

            string path = model.AnalysisPath;
            // The browser starts from the item matching the current model path.
            LibraryItem initialItem = Common.GetLibraryItemFromPath(EditingContext.Application, path, LibraryItemType.Analysis);

            LibraryItem selectedItem = CommonView.BrowseForLibraryItem(this, LibraryItemType.Analysis, initialItem, EditingContext.Application);
            if (selectedItem != null)
            {
                this.SaveChangesAndNotify(model, delegate(OpenAnalysisFromLibrary m) { m.AnalysisPath = selectedItem.Path; });
                // The chosen path goes into the model first, and then UpdateControls refreshes the
                // boxes and buttons from the model.
                UpdateControls();
            }
        }

        private void BtnGetClick(object sender, EventArgs e)
        {
            string path = CommonView.GetOpenDocumentLibraryPath(EditingContext.Application);
            // The open document's path is re-read at click time because it may have changed since
            // the button was enabled.
            if (!IsUpdating && !string.IsNullOrEmpty(path))
            {
                this.SaveChangesAndNotify(model, delegate(OpenAnalysisFromLibrary m) { m.AnalysisPath = path; });
                UpdateControls();
            }

            UpdateGuiForDocument();
        }

        private void BtnOpenClick(object sender, EventArgs e)
        {
            string fullPath = model.AnalysisPath;
            if (!String.IsNullOrEmpty(fullPath))
            {
                // Confirmation is asked only when document metadata exists and reports unsaved
                // changes.
                if (EditingContext.Application.DocumentMetadata != null &&
                    EditingContext.Application.DocumentMetadata.IsDirty)
                {
                    if (!AskAndSaveChangesIfNeeded())
                    {
                        return; // aborted by user
                    }
                }

                DocumentOpenSettings settings;

                // Setting ConfigurationBlockText may throw ArgumentException for a malformed
                // block. In that case an error showing the path and the raw text is displayed, and
                // nothing is opened.
                try
                {
                    // The configuration block is read from the text box here, not from
                    // model.ConfigurationBlock.
                    string infoBlock = ConfigurationBlocktextBox.Text;

                    settings = new DocumentOpenSettings();
                    settings.ConfigurationBlockText = infoBlock;
                }
                catch (ArgumentException ex)
                {
                    ErrorDialog.ShowDialog(model.Title, Localization.Format(Elteno.Dxp.Automation.Tasks.Properties.Resources.InformationBlockInvalid, fullPath, Environment.NewLine, ConfigurationBlocktextBox.Text), ex);
                    return;
                }

                // The path is resolved to a library item inside the lengthy task. A path with no
                // matching item raises FileNotFoundException carrying that path, so Open is never
                // called with null.
                CommonView.PerformLengthyTask(delegate
                    {
                        LibraryItem item = Common.GetLibraryItemFromPath(EditingContext.Application, fullPath, LibraryItemType.Analysis);
                        if (item == null)
                        {
                            throw new FileNotFoundException(Localization.Format(Elteno.Dxp.Automation.Tasks.Properties.Resources.FileNotFoundInLibrary, fullPath), fullPath);
                        }

                        EditingContext.Application.Open(item, settings);
                    });
            }
        }

        private void ConfigurationBlocktextBoxTextChanged(object sender, EventArgs e)
        {
            if (!IsUpdating)
            {
                // Only the model is updated here; no button depends on the configuration text, so
                // there is no GUI refresh.
                this.SaveChangesAndNotify(model, delegate(OpenAnalysisFromLibrary m) { m.ConfigurationBlock = ConfigurationBlocktextBox.Text; });
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                // components owns errorProvider, so disposing the container also releases it.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// This builds the layout from resources and wires each TextChanged and Click handler. The
        /// errorProvider is wrapped in BeginInit/EndInit so its ContainerControl is applied as one
        /// initialization.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(OpenAnalysisFromLibraryControl));
            this.label1 = new Label();
            this.AnalysisPathTextBox = new TextBox();
            this.label2 = new Label();
            this.ConfigurationBlocktextBox = new TextBox();
            this.btnGet = new Button();
            this.btnOpen = new Button();
            this.btnBrowse = new Button();
            this.errorProvider = new InformationErrorProvider(this.components);
            ((ISupportInitialize)this.errorProvider).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // AnalysisPathTextBox
            // 
            resources.ApplyResources(this.AnalysisPathTextBox, "AnalysisPathTextBox");
            this.AnalysisPathTextBox.Name = "AnalysisPathTextBox";
            this.TooltipControl.SetToolTip(this.AnalysisPathTextBox, resources.GetString("AnalysisPathTextBox.ToolTip"));
            this.AnalysisPathTextBox.TextChanged += new EventHandler(this.AnalysisPathTextBoxTextChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // ConfigurationBlocktextBox
            // 
            resources.ApplyResources(this.ConfigurationBlocktextBox, "ConfigurationBlocktextBox");
            this.ConfigurationBlocktextBox.Name = "ConfigurationBlocktextBox";
            this.ConfigurationBlocktextBox.TextChanged += new EventHandler(this.ConfigurationBlocktextBoxTextChanged);
            // 
            // btnGet
            // 
            resources.ApplyResources(this.btnGet, "btnGet");
            this.btnGet.Name = "btnGet";
            this.TooltipControl.SetToolTip(this.btnGet, resources.GetString("btnGet.ToolTip"));
            this.btnGet.UseVisualStyleBackColor = true;
            this.btnGet.Click += new EventHandler(this.BtnGetClick);
            // 
            // btnOpen
            // 
            resources.ApplyResources(this.btnOpen, "btnOpen");
            this.btnOpen.Name = "btnOpen";
            this.TooltipControl.SetToolTip(this.btnOpen, resources.GetString("btnOpen.ToolTip"));
            this.btnOpen.UseVisualStyleBackColor = true;
            this.btnOpen.Click += new EventHandler(this.BtnOpenClick);
            // 
            // btnBrowse
            // 
            resources.ApplyResources(this.btnBrowse, "btnBrowse");
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new EventHandler(this.BtnBrowseClick);
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // OpenAnalysisFromLibraryControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.btnOpen);
            this.Controls.Add(this.btnGet);
            this.Controls.Add(this.ConfigurationBlocktextBox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.AnalysisPathTextBox);
            this.Controls.Add(this.label1);
            this.Name = "OpenAnalysisFromLibraryControl";
            ((ISupportInitialize)this.errorProvider).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
