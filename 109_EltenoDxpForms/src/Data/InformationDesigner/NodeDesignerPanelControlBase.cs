namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Forms;
    using Elteno.Dxp.Data.Exceptions;
    using Elteno.Dxp.Data.InformationModel;
    using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;
    using Elteno.Dxp.Forms.Framework.Utilities;
    using Elteno.Dxp.Forms.Properties;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Utilities;
    using Elteno.Dxp.Internal.Utilities.Collections;

    /// <summary>
    /// Base for panels that edit one cached model element: tracks dirty, incomplete and validation
    /// state to enable buttons, and asks to save, discard or reload when the panel closes or the
    /// node refreshes.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class NodeDesignerPanelControlBase : DesignerPanelControl
    {
        /// <summary>
        /// Holds only controls with a non-empty error text; an empty map is what lets
        /// error-disabled controls be enabled.
        /// </summary>
        private readonly Dictionary<Control, string> currentValidationResults = new Dictionary<Control, string>();

        private CachedItemReference<CachedModelElement> node;

        /// <summary>
        /// Set while this panel saves or rolls back itself, so the node's own refresh does not ask
        /// the user about losing changes.
        /// </summary>
        private bool suppressRefreshQuestion;

        private IContainer components;

        private Timer errorProviderTimer_BUG_39140;

        protected NodeDesignerPanelControlBase(DesignerForm controller, CachedModelElement modelElement) : base(controller)
        {
            InitializeControl();
            // The reference can swap in a new element or become null when the node is deleted; the
            // panel follows it through OnNodeReferenceChanged.
            this.node = new CachedItemReference<CachedModelElement>(modelElement);
            this.node.ItemChanged += OnNodeReferenceChanged;
            InitializeFromNode();
            Controller.SelectedNodesChanged += OnSelectedNodeChanged;
        }

        private void OnSelectedNodeChanged(object sender, EventArgs e)
        {
            OnSelectedNodeChangedCore();
        }

        /// <summary>
        /// A notification which is triggered when the actively displayed node has changed or may have changed.
        /// </summary>
        protected virtual void OnSelectedNodeChangedCore()
        {

        }

        private void OnNodeReferenceChanged(object sender, CachedItemChangedEventArgs e)
        {
            // Handlers are removed from the old element before anything else so it stops driving
            // this panel.
            DeregisterNodeEventHandlers((CachedModelElement)e.OldValue);
            if (TreeNodeChanged != null)
            {
                TreeNodeChanged(this, e);
            }
            // A null node means the element was deleted, so the panel closes instead of rebinding.
            if (this.Node == null)
            {
                Close();
            }
            else
            {
                InitializeFromNode();
            }
        }

        protected NodeDesignerPanelControlBase()
        {
            InitializeComponent();
        }

        private void InitializeControl()
        {
            InitializeComponent();
            InitializeControlCore();
        }

        protected virtual void InitializeControlCore() { }

        /// <summary>
        /// Controls enabled only while the node is complete and has no validation errors; the base
        /// returns an empty list.
        /// </summary>
        protected virtual IList<Control> ErrorDisabledControls
        {
            get { return new List<Control>(); }
        }

        /// <summary>
        /// Controls enabled only while the node has unsaved changes; a control in both lists needs
        /// both conditions.
        /// </summary>
        protected virtual IList<Control> DirtyDisabledControls
        {
            get { return new List<Control>(); }
        }

        /// <summary>
        /// An event triggered after the tree node behind this designer panel has changed. 
        /// May be a tree object that has been refreshed, and which replaces the old object, or be set to
        /// null to indicate that the node has been deleted.
        /// </summary>
        public event EventHandler<CachedItemChangedEventArgs> TreeNodeChanged;

        public CachedModelElement Node
        {
            get { return node.Value; }
        }

        #region Node access and event wrappers

        private void OnNodeRefreshed(object sender, EventArgs e)
        {
            OnNodeRefreshed();
        }

        private void OnNodeRefreshed()
        {
            // Refresh may change the element's state, so handlers are removed and added again with
            // a full reinitialization, which also prevents duplicate subscriptions.
            DeregisterNodeEventHandlers(Node);
            InitializeFromNode();
        }

        private void InitializeFromNode()
        {
            Node.Refreshing += this.OnNodeRefreshing;
            Node.Refreshed += OnNodeRefreshed;
            // Each state handler runs once before subscribing so buttons, modified flag and name
            // match the current node right away.
            OnNodeIsIncompleteChanged();
            Node.IsIncompleteChanged += OnNodeIsIncompleteChanged;
            OnNodeIsDirtyChanged();
            Node.IsDirtyChanged += OnNodeIsDirtyChanged;
            OnNodeNameChanged();
            Node.NameChanged += OnNodeNameChanged;
            InitializeFromNodeCore();
        }

        private void DeregisterNodeEventHandlers(CachedModelElement node)
        {
            node.Refreshing -= this.OnNodeRefreshing;
            node.Refreshed -= OnNodeRefreshed;
            node.IsIncompleteChanged -= OnNodeIsIncompleteChanged;
            node.IsDirtyChanged -= OnNodeIsDirtyChanged;
            node.NameChanged -= OnNodeNameChanged;
            DeregisterNodeEventHandlersCore(node);
        }

        /// <summary>
        /// The node is about to change to another node. All event handlers
        /// established in this override must be deregistered in the override
        /// of this method.
        /// </summary>
        protected virtual void DeregisterNodeEventHandlersCore(CachedModelElement node)
        { }

        protected virtual void InitializeFromNodeCore()
        { }

        private void OnNodeIsIncompleteChanged(object sender, EventArgs e)
        {
            OnNodeIsIncompleteChanged();
        }

        private void OnNodeIsIncompleteChanged()
        {
            EnableButtons();
        }

        private void OnNodeIsDirtyChanged(object sender, EventArgs e)
        {
            OnNodeIsDirtyChanged();
        }

        private void OnNodeIsDirtyChanged()
        {
            // Keeps the panel's modified flag in step with the node after each dirty change.
            this.IsModified = Node.IsDirty;
            EnableButtons();
        }

        private void EnableButtons()
        {
            // The set holds each control once even when it appears in both lists.
            Set<Control> controls = new Set<Control>();
            controls.AddRange(DirtyDisabledControls);
            controls.AddRange(ErrorDisabledControls);
            foreach (Control control in controls)
            {
                if (DirtyDisabledControls.Contains(control) && ErrorDisabledControls.Contains(control))
                {
                    control.Enabled = (Node.IsDirty && !Node.IsIncomplete) && currentValidationResults.Count == 0;
                }
                else if (DirtyDisabledControls.Contains(control))
                {
                    control.Enabled = Node.IsDirty;
                }
                else if (ErrorDisabledControls.Contains(control))
                {
                    control.Enabled = !Node.IsIncomplete && currentValidationResults.Count == 0;
                }
            }
        }

        private void OnNodeNameChanged(object sender, EventArgs e)
        {
            OnNodeNameChanged();
        }

        private void OnNodeNameChanged()
        {
            this.DisplayName = Node.Name;
        }

        #endregion Node access and event wrappers


        public override string IconKey
        {
            get { return Controller.ResourceMapper.GetImageKey(Node); }
        }

        private void OnNodeRefreshing(object sender, CancelEventArgs e)
        {
            // Asks only when there are unsaved edits and the refresh was not started by this
            // panel; answering No cancels the refresh and keeps the edits.
            if (Node.IsDirty && !suppressRefreshQuestion)
            {
                if(DialogResult.No == MessageBoxUtilities.ShowLocalizedQuestionYesNo(this, Resources.RefreshingElement, Node.Path))
                {
                    e.Cancel = true;
                }
            }
        }

        protected override void OnPanelClosing(CancelEventArgs e)
        {
            if (this.Node != null)
            {
                // Save is offered only when the Save button could be enabled: dirty, complete and
                // without validation errors.
                if(this.Node.IsDirty && !this.Node.IsIncomplete && currentValidationResults.Count == 0)
                { //Note that the validation check is here to be consistent between what is enabled and the behavior at closing
                    Controller.ActivateInfoPanel(this);
                    // Yes saves and keeps the panel open if saving fails, No discards, Cancel
                    // keeps the panel open.
                    DialogResult answer = MessageBoxUtilities.ShowLocalizedWarning(this, MessageBoxButtons.YesNoCancel, MessageBoxDefaultButton.Button1, Resources.SaveChangesQuestion, DisplayName);
                    if (answer == DialogResult.Cancel)
                    {
                        e.Cancel = true;
                    }
                    else if (answer == DialogResult.No)
                    {
                        RollBackChanges();
                    }
                    else if (answer == DialogResult.Yes)
                    {
                        e.Cancel = !Save();
                    }
                }
                else if (this.Node.IsDirty)
                {
                    // Changes that cannot be saved can only be discarded; answering Yes keeps the
                    // panel open.
                    DialogResult answer = MessageBoxUtilities.ShowLocalizedWarning(this, MessageBoxButtons.YesNo,
                        MessageBoxDefaultButton.Button1, Resources.DiscardUnsavedChanges);
                    if (answer == DialogResult.Yes)
                    {
                        e.Cancel = true;
                    }
                    else if (answer == DialogResult.No)
                    {
                        RollBackChanges();
                    }
                }
                // When closing is cancelled, every subscription stays in place because the panel
                // stays alive.
                if(e.Cancel)
                {
                    return;
                }
                else
                {
                    DeregisterNodeEventHandlers(this.Node);
                }
            }
            // Unhooked after the node check, so this also runs when the node was already deleted.
            Controller.SelectedNodesChanged -= OnSelectedNodeChanged;
            node.ItemChanged -= OnNodeReferenceChanged;
            node.Dispose();
        }

        private void RollBackChanges()
        {
            // A new node has no stored version to reload from, so discarding does nothing.
            if (!Node.IsNew)
            {
                try
                {
                    // If Refresh throws, the flag is not reset and later refresh questions stay
                    // suppressed.
                    suppressRefreshQuestion = true;
                    Node.Refresh();
                    suppressRefreshQuestion = false;
                }
                catch (InformationModelException exception)
                {
                    // A lost connection gets its own message; every other model fault is reported
                    // as recoverable.
                    if (exception.FaultCode == InformationModelExceptionFaultCode.WcfConnectionFailure)
                    {
                       DesignerForm.ShowConnectionLostMessage(exception); 
                    }
                    else
                    {
                        DesignerForm.ShowRecoverableExceptionMessage(exception, Node, true, Resources.IsExCloseRefresh, ResourceMapperService.GetDisplayName(Node.ElementType), Node.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Displays an error text for a control.
        /// The error text will be visible until SetError has been called again for the control.
        /// To prevent the text from being visible, set error text to an empty string on a
        /// subsequent call to SetError.
        /// </summary>
        /// <param name="control">The control for which to display the error text</param>
        /// <param name="localizedErrorText">The text to display</param>
        internal void SetError(Control control, string localizedErrorText)
        {
            SetError(control, localizedErrorText, ErrorIconAlignment.MiddleRight);
        }

        /// <summary>
        /// Displays an error text for a control.
        /// The error text will be visible until SetError has been called again for the control.
        /// To prevent the text from being visible, set error text to an empty string on a
        /// subsequent call to SetError.
        /// </summary>
        /// <param name="control">The control for which to display the error text</param>
        /// <param name="localizedErrorText">The text to display</param>
        /// <param name="iconAlignment">The placement of the error icon</param>
        internal void SetError(Control control, string localizedErrorText, ErrorIconAlignment iconAlignment)
        {
            Robustness.ValidateArgumentNotNull("control", control);
            Robustness.ValidateArgumentNotNull("localizedErrorText", localizedErrorText);
            generalErrorProvider.SetIconAlignment(control, iconAlignment);
            generalErrorProvider.SetError(control, localizedErrorText);

            // An empty text clears the error and may re-enable buttons; any other text blocks
            // error-disabled controls.
            if (localizedErrorText.Length == 0)
            {
                currentValidationResults.Remove(control);
            }
            else
            {
                currentValidationResults[control] = localizedErrorText;
            }

            EnableButtons();
        }

        protected bool HasError(Control control)
        {
            Robustness.ValidateArgumentNotNull("control", control);
            // Reads the provider, not currentValidationResults, so errors set on
            // generalErrorProvider directly also count.
            return !string.IsNullOrEmpty(generalErrorProvider.GetError(control));
        }

        /// <summary>
        /// Checks if the node is new: if it is - invoke Save As, if not - invoke the standard Save.
        /// </summary>
        /// <returns>true, if the node was saved, false if not</returns>
        protected bool Save()
        {
            // A new node has never been stored and needs a name and place, so it goes through the
            // Save As dialog.
            bool success = false;
            if (Node.IsNew)
            {
                success = SaveAs();
            }
            else
            {
                suppressRefreshQuestion = true;
                success = DesignerForm.SaveSafely(delegate
                {
                    Node.Save(false);
                },
                Node,
                Controller);
                suppressRefreshQuestion = false;
            }
            return success;
        }

        /// <summary>
        /// Must only be called by Save. Shows the SaveAsDialog and replaces the current node by the newly in the dialog created item
        /// </summary>
        /// <returns>true, if the node was saved and the dialog exited properly, false if not</returns>
        protected bool SaveAs()
        {
            bool success = false;
            suppressRefreshQuestion = true;
            bool saveAsDialogSuccess = false;
            // The result counts only if SaveSafely succeeded and the dialog returned OK; Cancel
            // returns false without error.
            success = DesignerForm.SaveSafely(delegate
            {
                using (SaveElementDialog saveAsDialog = new SaveElementDialog(this.Node, Controller))
                {
                    if (saveAsDialog.ShowDialog(this) == DialogResult.OK)
                    {
                        // Replacing the referenced element raises ItemChanged, which rebinds this
                        // panel to the saved element.
                        node.Value = saveAsDialog.ResultingElement;
                        success = true;
                        saveAsDialogSuccess = true;
                    }
                    else if (saveAsDialog.DialogResult == DialogResult.Abort && saveAsDialog.SaveException != null)
                    {
                        // A save failure inside the dialog is thrown again so SaveSafely reports
                        // it like any other save failure.
                        throw saveAsDialog.SaveException;
                    }
                }
            },
            Node,
            Controller);
            suppressRefreshQuestion = false;
            return success && saveAsDialogSuccess;
        }

        /// <summary>
        /// Every 4800 ms each error text is set to a changed value and then back, so the provider
        /// shows it again.
        /// </summary>
        private void errorProviderTimer_BUG_39140_Tick(object sender, EventArgs e)
        {
            foreach(Control control in currentValidationResults.Keys)
            {
                //this is the timeout preventer
                generalErrorProvider.SetError(control, currentValidationResults[control] + " ");
                generalErrorProvider.SetError(control, currentValidationResults[control]);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(NodeDesignerPanelControlBase));
            this.errorProviderTimer_BUG_39140 = new Timer(this.components);
            ((ISupportInitialize)(this.generalErrorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // errorProviderTimer_BUG_39140
            // 
            this.errorProviderTimer_BUG_39140.Enabled = true;
            this.errorProviderTimer_BUG_39140.Interval = 4800;
            this.errorProviderTimer_BUG_39140.Tick += new EventHandler(this.errorProviderTimer_BUG_39140_Tick);
            // 
            // NodeDesignerPanelControlBase
            // 
            resources.ApplyResources(this, "$this");
            this.Name = "NodeDesignerPanelControlBase";
            ((ISupportInitialize)(this.generalErrorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
