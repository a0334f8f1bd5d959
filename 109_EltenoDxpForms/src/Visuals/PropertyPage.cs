using System;
using System.ComponentModel;
using System.Windows.Forms;

using Elteno.Dxp.Application;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
    /// <summary>
    /// A user control with extra functionality for property pages to be shown in a property view.
    /// </summary>
    [DoNotUseOutsideAssembly]
    [DesignTimeVisible(false)]
    internal class PropertyPage : UserControl
    {
        /// <summary>
        /// Used by the dialog's help when the page is constructed without a topic id.
        /// </summary>
        private string topicId = "9999999";
        private readonly CommandKeyRegistry commandKeyRegistry;
        private bool updatingControls;
        private ExternalEventManager eventManager;
        private bool accessKeyUpdateRequested;
        private IContainer components;

        public PropertyPage()
        {
            InitializeComponent();
            if (components == null)
            {
                // InitializeComponent never assigns components, and the event manager below is
                // built from it.
                components = new Container();
            }
            eventManager = new ExternalEventManager(components);
            commandKeyRegistry = new CommandKeyRegistry();
            // ProcessCmdKey handles these keys, so Ctrl+Z and Ctrl+Y act on the document command
            // history.
            commandKeyRegistry.RegisterCommandKeyExecutor(Keys.Z, Keys.Control, CtrlZ);
            commandKeyRegistry.RegisterCommandKeyExecutor(Keys.Y, Keys.Control, CtrlY);
        }

        public PropertyPage(string topicId)
            : this()
        {
            this.topicId = topicId;
        }

        /// <summary>
        /// Cleans up the eventManager when the page is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                    components = null;
                }
                // EventManager returns null after disposal, and ResetEventManager would then
                // throw.
                eventManager = null;
            }
            base.Dispose(disposing);
        }

        internal event EventHandler AccessKeyUpdateRequested;

        /// <summary>
        /// True if currently updating the controls on the page.
        /// </summary>
        public bool IsUpdating
        {
            get { return updatingControls; }
        }

        /// <summary>
        /// Updates the controls on the page.
        /// </summary>
        public void UpdateControls()
        {
            // Don't enter recursively
            if (!updatingControls)
            {
                // Flags are reset in finally even if OnUpdateControls throws. Calls made during an
                // update, including from a BeginUpdateControls scope, do nothing.
                try
                {
                    updatingControls = true;
                    OnUpdateControls();
                    if (accessKeyUpdateRequested)
                    {
                        // Access key requests made during an update are batched into one event
                        // after it. Requests made outside UpdateControls wait for the next update.
                        AccessKeyUpdateRequested?.Invoke(this, EventArgs.Empty);
                    }
                }
                finally
                {
                    updatingControls = false;
                    accessKeyUpdateRequested = false;
                }
            }
        }

        /// <summary>
        /// Navigates to the given context within the page.
        /// </summary>
        /// <param name="context">The context that specifies what should be shown.</param>
        public void NavigateTo(PropertyContext context)
        {
            NavigateToCore(context);
        }

        /// <summary>
        /// Store the previous value and add back older value when exiting.
        /// </summary>
        protected IDisposable BeginUpdateControls(PropertyPage page)
        {
            // Inside the returned scope IsUpdating is true and UpdateControls does nothing.
            // Disposing restores the earlier value, so nested scopes keep an outer flag.
            return new UpdatingControlsCtx(page);
        }

        /// <summary>
        /// Gets or sets the help topic id for this page.
        /// </summary>
        public string TopicId
        {
            get { return topicId; }
            set { topicId = value; }
        }

        /// <summary>
        /// Actual, virtual method used to update the controls on the page.
        /// </summary>
        protected virtual void OnUpdateControls()
        {
        }
        
        /// <summary>
        /// Processes the Ctrl-Y and Ctrl-Z handlers to get undo/redo functionality inside property pages
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if(commandKeyRegistry.TryProcessCmdKey(keyData, ModifierKeys))
            {
                return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        private static void ExecuteOnCommandHistory(Func<Elteno.Dxp.Framework.Commands.CommandHistory, bool> canExecuteOnCommandHistory, Action<Elteno.Dxp.Framework.Commands.CommandHistory> executeOnCommandHistory)
        {
            AnalysisApplication application = AnalysisServices.GetService<AnalysisApplication>();
            if (application == null)
            {
                return;
            }

            var document = application.Document;
            // Missing application or document, or nothing to undo or redo, makes the key do
            // nothing.
            if (document == null || !canExecuteOnCommandHistory(document.CommandHistory))
            {
                return;
            }

            executeOnCommandHistory(document.CommandHistory);
        }

        /// <summary>
        /// Called when the user types Ctrl-Y and the commands history can be redone, redoes the previously undone command
        /// </summary>
        private void CtrlY()
        {
            ExecuteOnCommandHistory(commandHistory => commandHistory.CanRedo(), commandHistory => commandHistory.RedoCommand());
        }

        /// <summary>
        /// Called when the user types Ctrl-Z and the commands history can be undone, undoes the latest command
        /// </summary>
        private void CtrlZ()
        {
            ExecuteOnCommandHistory(commandHistory => commandHistory.CanUndo(), commandHistory => commandHistory.UndoCommand());
        }

        /// <summary>
        /// Called when the page navigate to a specific context.
        /// </summary>
        /// <param name="context">The context that specifies where to navigate to in the page, could be empty.</param>
        protected virtual void NavigateToCore(PropertyContext context)
        {
        }

        protected ExternalEventManager EventManager
        {
            get { return eventManager; }
        }

        protected void ResetEventManager()
        {
            // Disposes the old manager and creates a new one on the same container.
            eventManager.Dispose();
            eventManager = new ExternalEventManager(components);
        }

        protected void RequestAccessKeyUpdate()
        {
            accessKeyUpdateRequested = true;
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(PropertyPage));
            this.SuspendLayout();
            // 
            // PropertyPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "PropertyPage";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Helper to hold the state of the updatingControls property.
        /// </summary>
        private class UpdatingControlsCtx : IDisposable
        {
            private readonly PropertyPage page;
            private readonly bool wasUpdatingControls;

            public UpdatingControlsCtx(PropertyPage page)
            {
                this.page = page;
                // For example, outer scope sets true, inner saves true, inner dispose restores
                // true, outer dispose restores false.
                this.wasUpdatingControls = page.updatingControls;

                page.updatingControls = true;
            }

            public void Dispose()
            {
                page.updatingControls = wasUpdatingControls;
            }
        }
    }
}
