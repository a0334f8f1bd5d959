using System;
using System.ComponentModel;
using System.Windows.Forms;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
    /// <summary>
    /// Base of the panels shown on the tabs of the information designer. A panel has a display
    /// name and a modified flag that its tab shows, an icon key, an error provider for its
    /// controls, and can be closed: <see cref="OnPanelClosing"/> may cancel the close, otherwise
    /// <see cref="PanelClosed"/> is raised.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class DesignerPanelControl : UserControl
    {
        private readonly DesignerForm controller;

        private string displayName = string.Empty;

        private bool isModified;

        /// <summary>
        /// The error provider the panel's controls show their validation errors with.
        /// </summary>
        protected ErrorProvider generalErrorProvider;

        /// <summary>
        /// Creates a panel without a designer form; used only by the Windows Forms designer.
        /// </summary>
        protected DesignerPanelControl()
            : this(null)
        {
        }

        /// <summary>
        /// Creates a panel owned by the given designer form.
        /// </summary>
        protected DesignerPanelControl(DesignerForm controller)
        {
            this.controller = controller;
            this.generalErrorProvider = new ErrorProvider();
            this.generalErrorProvider.ContainerControl = this;
        }

        /// <summary>
        /// Raised after the panel has been closed.
        /// </summary>
        public event EventHandler PanelClosed;

        /// <summary>
        /// Raised when <see cref="DisplayName"/> or <see cref="IsModified"/> changes.
        /// </summary>
        public event EventHandler DisplayNameChanged;

        /// <summary>
        /// The designer form that owns the panel.
        /// </summary>
        protected internal DesignerForm Controller
        {
            get { return this.controller; }
        }

        /// <summary>
        /// The name shown on the panel's tab.
        /// </summary>
        public string DisplayName
        {
            get { return this.displayName; }
            set
            {
                value = value ?? string.Empty;
                if (value != this.displayName)
                {
                    this.displayName = value;
                    this.OnDisplayNameChanged();
                }
            }
        }

        /// <summary>
        /// Whether the panel holds unsaved changes; the tab marks it with an asterisk.
        /// </summary>
        public bool IsModified
        {
            get { return this.isModified; }
            set
            {
                if (value != this.isModified)
                {
                    this.isModified = value;
                    this.OnDisplayNameChanged();
                }
            }
        }

        /// <summary>
        /// The key of the image shown on the panel's tab, or null for none.
        /// </summary>
        public virtual string IconKey
        {
            get { return null; }
        }

        /// <summary>
        /// Closes the panel unless <see cref="OnPanelClosing"/> cancels it, then raises
        /// <see cref="PanelClosed"/>.
        /// </summary>
        public void Close()
        {
            CancelEventArgs e = new CancelEventArgs();
            this.OnPanelClosing(e);
            if (e.Cancel)
            {
                return;
            }

            EventHandler handler = this.PanelClosed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Called before the panel closes; set <see cref="CancelEventArgs.Cancel"/> to keep it open.
        /// </summary>
        protected virtual void OnPanelClosing(CancelEventArgs e)
        {
        }

        /// <summary/>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.generalErrorProvider != null)
            {
                this.generalErrorProvider.Dispose();
            }

            base.Dispose(disposing);
        }

        private void OnDisplayNameChanged()
        {
            EventHandler handler = this.DisplayNameChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
