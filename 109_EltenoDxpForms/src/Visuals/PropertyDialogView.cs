using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
    /// <summary>
    /// A view of a document property dialog
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class PropertyDialogView : SnapshotableForm
    {
        private Control currentPage;
        private IContainer components;
        private TreeView selectorTreeView;
        private SplitContainer splitContainer;
        private Button helpButton;
        private Panel panel2;
        private TableLayoutPanel tableLayoutPanel1;
        private Label LabelTitle;
        private Panel propertyPanel;
        private BorderPanel borderPanel1;
        private BorderPanel borderPanel2;
        private Button closeButton;
        private DxpHelpProvider helpProvider;
        private Button cancelButton;
        private Button okButton;

        public PropertyDialogView()
        {
            InitializeComponent();
            // InitializeComponent never assigns components, but LoadPage adds and removes each
            // page through it and Dispose disposes it, so it must exist before any page is loaded.
            if (components == null)
            {
                components = new Container();
            }
            selectorTreeView.AfterSelect += SelectorTree_AfterSelect;
            // The property page view is completed in net fx when shown, not throughout construction. 
            // In order to make sure all automatic updates has been triggered, forcing an update after load when it has settled.
            Shown += (sender, args) =>
            {
                // Access keys are recomputed once the form is fully shown, because the page layout
                // is only complete at that point.
                UpdateAccessKeys();
            };
        }

        /// <summary>
        /// Adds a page to the view
        /// </summary>
        /// <param name="path">The path of the new page</param>
        public void AddPage(string path)
        {
            // Each backslash segment reuses an existing child with the same text or adds one. For
            // example, "Data\Columns" and "Data\Rows" share one "Data" node. Only the last node
            // gets the full path as Tag; intermediate nodes keep a null Tag unless they are added
            // as pages themselves.
            TreeNodeCollection parent = selectorTreeView.Nodes;
            TreeNode current = new TreeNode();

            foreach (string s in path.Split('\\'))
            {
                current = null;
                foreach (TreeNode node in parent)
                {
                    if (node.Text == s)
                    {
                        current = node;
                    }
                }
                if (current == null)
                {
                    current = parent.Add(s);
                }
                parent = current.Nodes;
            }
            // Split always returns at least one segment, so current is set here; an empty path
            // adds a node with empty text.
            if (current != null)
            {
                current.Tag = path;
            }
        }

        /// <summary>
        /// Shows a page non-modally
        /// </summary>
        /// <param name="path">The path to the page</param>
        /// <param name="context">The context holds information about what in the page that should be displayed.</param>
        /// <param name="mainForm">The application main form to set the location of this form.</param>
        public void ShowPage(string path, PropertyContext context, Form mainForm)
        {
            ShowPage(path, context, mainForm, new System.Drawing.Point(0, 0));
        }

        /// <summary>
        /// Shows a page non-modally
        /// </summary>
        /// <param name="path">The path to the page</param>
        /// <param name="context">The context holds information about what in the page that should be displayed.</param>
        /// <param name="mainForm">The application main form to set the location of this form.</param>
        /// <param name="offset">An x, y offset to add after the form positioning has been calculated.</param>
        public void ShowPage(string path, PropertyContext context, Form mainForm, System.Drawing.Point offset)
        {
            // Disable the after select event, since we do it manually here
            selectorTreeView.AfterSelect -= SelectorTree_AfterSelect;

            // Go to the page
            NavigateToPage(path);

            // Center the form on the opening window
            if (!this.Visible)
            {
                // Position is only computed on first show, so an already open dialog keeps where
                // the user moved it.
                CenterForm(mainForm, offset);

                // Show the window manually (not ShowDialog) to keep it non-modal
                Show(mainForm);
            }
            else
            {
                Activate();
            }

            // Navigate within the page, when it has the correct focus etc.
            if (context != null)
            {
                // Done after Show or Activate so the page has its handles and can take focus.
                NavigateWithinPage(context);
            }

            // Re-enable the after select event
            selectorTreeView.AfterSelect += SelectorTree_AfterSelect;
        }

        /// <summary>
        /// Shows a page modally.
        /// </summary>
        /// <param name="path">The path to the page</param>
        /// <param name="context">The context holds information about what in the page that should be displayed.</param>
        /// <param name="mainForm">The application main form to center this dialog over.</param>
        /// <param name="offset">An x, y offset to add after the form positioning has been calculated.</param>
        /// <returns>The result of the modal dialog call.</returns>
        public DialogResult ShowPageModal(string path, PropertyContext context, Form mainForm, System.Drawing.Point offset)
        {
            // Enable buttons for modal usage
            okButton.Visible = true;
            // In modal use, OK and Cancel replace Close, and Enter and Esc map to them.
            cancelButton.Visible = true;
            closeButton.Visible = false;
            AcceptButton = okButton;
            CancelButton = cancelButton;

            // Go to the page
            NavigateToPage(path);

            // Center the form on the opening window
            CenterForm(mainForm, offset);

            // Navigate within the page, when it has the correct focus etc.
            if (context != null)
            {
                // Must happen before ShowDialog, which does not return until the dialog closes.
                NavigateWithinPage(context);
            }

            // Show the window modally
            return ShowDialog(mainForm);
        }

        private void CenterForm(Form mainForm, System.Drawing.Point offset)
        {
            // Centers over the main form but never left of or above its top-left corner. For
            // example, main Left 100, Width 800 and dialog Width 1000 give (800-1000)/2+100 = 0,
            // clamped to 100.
            int left = ((mainForm.Width - this.Width) / 2) + mainForm.Left;
            if (left < mainForm.DesktopLocation.X)
            {
                left = mainForm.DesktopLocation.X;
            }
            int top = ((mainForm.Height - this.Height) / 2) + mainForm.Top;
            if (top < mainForm.DesktopLocation.Y)
            {
                top = mainForm.DesktopLocation.Y;
            }

            // Override this.WindowStartPosition
            this.StartPosition = FormStartPosition.Manual;

            // StartPosition must be Manual or Location is ignored on show. The offset is added
            // after clamping, so it can move the form past the clamp.
            Location = new System.Drawing.Point(left + offset.X, top + offset.Y);
        }

        private void NavigateToPage(string path)
        {
            // An unknown path leaves the current page and selection unchanged.
            TreeNode node = LookupTreeNode(path);
            if (node != null)
            {
                // Setting SelectedNode raises AfterSelect when the selection changes; ShowPage
                // detaches that handler first.
                selectorTreeView.SelectedNode = node;
                LoadPage(path);
            }
        }

        private TreeNode LookupTreeNode(string path)
        {
            TreeNodeCollection parent = selectorTreeView.Nodes;
            // Takes the first sibling with matching text. It returns null if any segment is
            // missing, never a partial prefix: "Data\Missing" gives null even when "Data" exists.
            TreeNode current = new TreeNode();

            IList<string> split = path.Split('\\');
            for (int i = 0; i < split.Count; i++)
            {
                current = null;
                foreach (TreeNode node in parent)
                {
                    if (node.Text == split[i])
                    {
                        current = node;
                        break;
                    }
                }
                if (current == null)
                {
                    break;
                }
                parent = current.Nodes;
            }
            return current;
        }

        private void NavigateWithinPage(PropertyContext context)
        {
            // Pages that are not PropertyPage get no in-page navigation.
            if (currentPage is PropertyPage propertyPage)
            {
                propertyPage.NavigateTo(context);
            }
        }

        #region Load Page

        /// <summary>
        /// Occurs when the view requests a page
        /// </summary>
        internal event EventHandler<RequestPropertyPageEventArgs> RequestPage;

        private void SelectorTree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            LoadPage((string)e.Node.Tag);
        }

        /// <summary>
        /// Loads a page
        /// </summary>
        /// <param name="path">The path to the new page</param>
        public void LoadPage(string path)
        {
            // The old page is unsubscribed, detached and removed from components before Dispose,
            // so it cannot call back and is not disposed again with the form.
            if (currentPage != null)
            {
                if (currentPage is PropertyPage propertyPage)
                {
                    propertyPage.AccessKeyUpdateRequested -= PropertyPageOnAccessKeyUpdateRequested;
                }

                propertyPanel.Controls.Remove(currentPage);
                components.Remove(currentPage);
                currentPage.Dispose();
                currentPage = null;
            }

            EventHandler<RequestPropertyPageEventArgs> handler = RequestPage;
            if (handler != null)
            {
                RequestPropertyPageEventArgs e = new RequestPropertyPageEventArgs(path);
                handler(this, e);
                // Stays null when there is no handler or no handler supplies a page; the panel is
                // then left empty and the title unchanged.
                currentPage = e.PropertyPage;
            }

            if (currentPage != null)
            {
                currentPage.Dock = DockStyle.Fill;
                (currentPage as ContainerControl)?.PerformAutoScale();
                components.Add(currentPage);
                propertyPanel.Controls.Add(currentPage);
                // Requires a selected node. A direct call with nothing selected throws here.
                LabelTitle.Text = selectorTreeView.SelectedNode.FullPath;

                // Runs after the page is added so its controls are included. The subscription
                // comes afterwards, so later requests from the page recompute keys.
                UpdateAccessKeys();

                if (currentPage is PropertyPage page)
                {
                    page.AccessKeyUpdateRequested += PropertyPageOnAccessKeyUpdateRequested;
                }
            }
        }

        #endregion

        #region AccessKeyHandling

        public void UpdateAccessKeys()
        {
            if (currentPage != null)
            {
                // Resolves mnemonic clashes across the page and the button panel together.
                AccessKeyHelper.HandleDuplicateAndMissingAccessKeys(this, panel2, currentPage);
            }
        }

        private void PropertyPageOnAccessKeyUpdateRequested(object sender, EventArgs e)
        {
            UpdateAccessKeys();
        }
        #endregion

        #region View event handlers

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components holds the current page, so the page is disposed with the form.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Makes sure other windows get activated when this dialog is closed.
        /// </summary>
        private void PropertyDialogView_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Sometimes the main form loses focus - e.g. some tools tabs window. Also, when the
            // property view is closed, the main form is brought to the front. This is not desired,
            // e.g. if a third party application is in the front. Re-activating the owner form will
            // preserve the main window and application's focus order.
            Owner.Activate();
        }

        /// <summary>
        /// Handles the Click event of the CloseButton control.
        /// </summary>
        private void closeButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Shows a help dialog for the current property page.
        /// </summary>
        private void helpButton_Click(object sender, EventArgs e)
        {
            ShowHelp();
        }

        /// <summary>
        /// Shows a help dialog for the current property page when the user presses F1.
        /// </summary>
        private void PropertyDialogView_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            ShowHelp();
        }

        private void ShowHelp()
        {
            if (currentPage is PropertyPage propertyPage)
            {
                // Uses the page's TopicId, which falls back to the default set in PropertyPage.
                Help.ShowHelp(this, helpProvider.HelpNamespace, HelpNavigator.TopicId, propertyPage.TopicId);
            }
            else
            {
                //Show overview help if the view hasn't loaded a page yet
                Help.ShowHelp(this, helpProvider.HelpNamespace);
            }
        }

        /// <summary>
        /// Handles the okButton click, used on for the modal case.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            // The designer gives okButton DialogResult.Cancel; the button applies that before
            // raising Click, and this handler then replaces it with OK.
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Handles the cancelButton click, used on for the modal case.
        /// </summary>
        private void cancelButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }
        #endregion

        #region Designer generated code

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(PropertyDialogView));
            this.splitContainer = new SplitContainer();
            this.borderPanel1 = new BorderPanel();
            this.selectorTreeView = new TreeView();
            this.borderPanel2 = new BorderPanel();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.propertyPanel = new Panel();
            this.LabelTitle = new Label();
            this.helpButton = new Button();
            this.panel2 = new Panel();
            this.cancelButton = new Button();
            this.okButton = new Button();
            this.closeButton = new Button();
            this.helpProvider = new DxpHelpProvider();
            ((ISupportInitialize)(this.splitContainer)).BeginInit();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.borderPanel1.SuspendLayout();
            this.borderPanel2.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer
            // 
            resources.ApplyResources(this.splitContainer, "splitContainer");
            this.splitContainer.Name = "splitContainer";
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.Controls.Add(this.borderPanel1);
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.Controls.Add(this.borderPanel2);
            // 
            // borderPanel1
            // 
            this.borderPanel1.BorderColor = System.Drawing.SystemColors.ControlDark;
            this.borderPanel1.Controls.Add(this.selectorTreeView);
            resources.ApplyResources(this.borderPanel1, "borderPanel1");
            this.borderPanel1.Name = "borderPanel1";
            // 
            // selectorTreeView
            // 
            this.selectorTreeView.BorderStyle = BorderStyle.None;
            resources.ApplyResources(this.selectorTreeView, "selectorTreeView");
            this.selectorTreeView.FullRowSelect = true;
            this.selectorTreeView.HideSelection = false;
            this.selectorTreeView.ItemHeight = 21;
            this.selectorTreeView.Name = "selectorTreeView";
            this.selectorTreeView.ShowLines = false;
            this.selectorTreeView.ShowPlusMinus = false;
            this.selectorTreeView.ShowRootLines = false;
            // 
            // borderPanel2
            // 
            this.borderPanel2.BorderColor = System.Drawing.SystemColors.ControlDark;
            this.borderPanel2.Controls.Add(this.tableLayoutPanel1);
            resources.ApplyResources(this.borderPanel2, "borderPanel2");
            this.borderPanel2.Name = "borderPanel2";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.propertyPanel, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.LabelTitle, 0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // propertyPanel
            // 
            resources.ApplyResources(this.propertyPanel, "propertyPanel");
            this.propertyPanel.Name = "propertyPanel";
            // 
            // LabelTitle
            // 
            resources.ApplyResources(this.LabelTitle, "LabelTitle");
            this.LabelTitle.BackColor = System.Drawing.SystemColors.ControlDark;
            this.LabelTitle.ForeColor = System.Drawing.SystemColors.ButtonHighlight;
            this.LabelTitle.Name = "LabelTitle";
            this.LabelTitle.UseMnemonic = false;
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpProvider.SetShowHelp(this.helpButton, ((bool)(resources.GetObject("helpButton.ShowHelp"))));
            this.helpButton.Click += new EventHandler(this.helpButton_Click);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.cancelButton);
            this.panel2.Controls.Add(this.okButton);
            this.panel2.Controls.Add(this.closeButton);
            this.panel2.Controls.Add(this.helpButton);
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.helpProvider.SetShowHelp(this.cancelButton, ((bool)(resources.GetObject("cancelButton.ShowHelp"))));
            this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = DialogResult.Cancel;
            this.okButton.Name = "okButton";
            this.helpProvider.SetShowHelp(this.okButton, ((bool)(resources.GetObject("okButton.ShowHelp"))));
            this.okButton.Click += new EventHandler(this.okButton_Click);
            // 
            // closeButton
            // 
            resources.ApplyResources(this.closeButton, "closeButton");
            this.closeButton.DialogResult = DialogResult.Cancel;
            this.closeButton.Name = "closeButton";
            this.closeButton.Click += new EventHandler(this.closeButton_Click);
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // PropertyDialogView
            // 
            this.AcceptButton = this.closeButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.closeButton;
            this.Controls.Add(this.splitContainer);
            this.Controls.Add(this.panel2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PropertyDialogView";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.FormClosed += new FormClosedEventHandler(this.PropertyDialogView_FormClosed);
            this.HelpRequested += new HelpEventHandler(this.PropertyDialogView_HelpRequested);
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            ((ISupportInitialize)(this.splitContainer)).EndInit();
            this.splitContainer.ResumeLayout(false);
            this.borderPanel1.ResumeLayout(false);
            this.borderPanel2.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
