using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Design;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Forms.WebView;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Components
{
    /// <summary>
    /// Component that enables extending the title bar of custom visuals and visualizations in Elteno.
    /// </summary>
    [ApiVersion("3.0.0")]
    [ComponentToolboxBitmap("TitleBarExtension.bmp")]
    [Description("Component that enables extending the title bar of custom visuals and visualizations in Elteno.")]
    [DefaultEvent("PopulateFeaturesMenu")]
    [ToolboxItem(typeof(ComponentToolboxItem))]
    public sealed class TitleBarExtension : Component
    {
        /// <summary>
        /// Set only by Initialize; every member that reads Owner assumes Initialize has already
        /// been called.
        /// </summary>
        Control owner;
        /// <summary>
        /// Keeps registration with BackgroundControlHost to a single call, however many times
        /// TryRegister runs.
        /// </summary>
        bool registered;

        /// <summary>
        /// Initializes a new instance of the TitleBarExtension class.
        /// </summary>
        [ApiVersion("3.0.0")]
        public TitleBarExtension() { }

        /// <summary>
        /// Initializes a new instance of the TitleBarExtension class with the specified container.
        /// </summary>
        /// <param name="container">An <see cref="T:System.ComponentModel.IContainer">IContainer</see> to add the TitleBarExtension to.</param>
        [ApiVersion("3.0.0")]
        public TitleBarExtension(IContainer container) : this()
        {
            // Validated before Add, so a null container fails with an argument error and nothing
            // is added.
            Robustness.ValidateArgumentNotNull("container", container);
            container.Add(this);
        }

        /// <summary>
        /// Initializes a new instance of the TitleBarExtension and sets the owner for this extension.
        /// The owner is typically the parent for the TitleBarExtension.
        /// </summary>
        /// <param name="owner">The <see cref="T:System.Windows.Forms.Control">Control</see> that owns the TitleBarExtension.</param>
        [ApiVersion("3.0.0")]
        public void Initialize(Control owner)
        {
            Robustness.ValidateArgumentNotNull("owner", owner);
            // Calling Initialize again replaces the owner. A handler attached to the previous
            // owner's HandleCreated stays attached.
            this.owner = owner;
            // Registration needs a created window handle. Without one it is deferred until the
            // owner raises HandleCreated.
            if (!TryRegister())
            {
                Owner.HandleCreated += owner_HandleCreated;
            }
        }

        /// <summary>
        /// Notification to the title bar extension to update the title bar with any global actions from the <see cref="HeaderControl"/>.
        /// </summary>
        /// <remarks>
        /// The visual is responsible for combining the actions from the <see cref="HeaderControl"/> and the <see cref="TitleBarExtension"/>.
        /// </remarks>
        [ApiVersion("3.0.0")]
        public void PerformPopulateTitleBar()
        {
            // Copying the delegate to a local means a handler removed on another thread between
            // the check and the call cannot cause a null invocation.
            var handler = PerformPopulateTitleBarRequested;
            if (!(handler == null))
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when Help is requested.
        /// </summary>
        [Description("Occurs when Help is requested.")]
        [ApiVersion("3.0.0")]
        public event EventHandler<HelpEventArgs> HelpRequested
        {
            [ApiVersion("3.0.0")]
            add { helpRequested += value; }
            [ApiVersion("3.0.0")]
            remove { helpRequested -= value; }
        }

        /// <summary>
        /// Occurs when Properties is requested.
        /// </summary>
        [Description("Occurs when Properties is requested.")]
        [ApiVersion("3.0.0")]
        public event EventHandler EditProperties
        {
            [ApiVersion("3.0.0")]
            add { editProperties += value; }
            [ApiVersion("3.0.0")]
            remove { editProperties -= value; }
        }

        /// <summary>
        /// Occurs when the visualization features menu is requested.  
        /// </summary>
        [Description("Occurs when the visualization features menu is requested.")]
        [ApiVersion("3.0.0")]
        public event EventHandler<PopulateMenuEventArgs> PopulateFeaturesMenu
        {
            [ApiVersion("3.0.0")]
            add { populateFeaturesMenu += value; }
            [ApiVersion("3.0.0")]
            remove { populateFeaturesMenu -= value; }
        }

        /// <summary>
        /// Occurs when the visualization title bar is updated.
        /// </summary>
        [Description("Occurs when the visualization title bar is updated.")]
        [ApiVersion("3.0.0")]
        public event EventHandler<PopulateTitleBarEventArgs> PopulateTitleBar
        {
            [ApiVersion("3.0.0")]
            add { populateTitleBar += value; }
            [ApiVersion("3.0.0")]
            remove { populateTitleBar -= value; }
        }

        [DoNotUseOutsideAssemblyAttribute]
        internal event EventHandler PerformPopulateTitleBarRequested;

        /// <summary>
        /// Handlers add buttons to args.Items. With no handler, the caller gets the Items of a
        /// freshly created PopulateTitleBarEventArgs.
        /// </summary>
        [DoNotUseOutsideAssemblyAttribute]
        internal List<ToolStripButton> InvokePopulateTitleBar()
        {
            var args = new PopulateTitleBarEventArgs();
            if (populateTitleBar != null)
                populateTitleBar(this, args);
            return args.Items;
        }

        /// <summary>
        /// True when at least one handler is attached, so callers can tell whether to offer the
        /// features menu at all.
        /// </summary>
        [DoNotUseOutsideAssemblyAttribute]
        internal bool IsSinkingPopulateFeaturesMenu { get { return populateFeaturesMenu != null; } }

        /// <summary>
        /// Same pattern as InvokePopulateTitleBar. With no handler, the default Items of a new
        /// PopulateMenuEventArgs is returned.
        /// </summary>
        [DoNotUseOutsideAssemblyAttribute]
        internal List<ToolStripMenuItem> InvokePopulateFeaturesMenu()
        {
            var args = new PopulateMenuEventArgs();
            if (populateFeaturesMenu != null)
                populateFeaturesMenu(this, args);
            return args.Items;
        }

        event EventHandler<PopulateMenuEventArgs> populatePropertiesMenu;

        [DoNotUseOutsideAssemblyAttribute]
        internal event EventHandler<PopulateMenuEventArgs> PopulatePropertiesMenu
        {
            add { populatePropertiesMenu += value; }
            remove { populatePropertiesMenu -= value; }
        }

        [DoNotUseOutsideAssemblyAttribute]
        internal List<ToolStripMenuItem> InvokePopulatePropertiesMenu()
        {
            var args = new PopulateMenuEventArgs();
            if (populatePropertiesMenu != null)
                populatePropertiesMenu(this, args);
            return args.Items;
        }

        /// <summary>
        /// Every read raises PopulatePropertiesMenu and builds the menu items, so handlers run each
        /// time this is queried.
        /// </summary>
        [DoNotUseOutsideAssemblyAttribute]
        internal bool SupportsPropertiesMenu
        {
            get
            {
                // With no handler attached, this is decided by the Count of a fresh
                // PopulateMenuEventArgs' Items.
                return InvokePopulatePropertiesMenu().Count > 0;
            }
        }

        [DoNotUseOutsideAssemblyAttribute]
        internal bool IsSinkingEditProperties { get { return editProperties != null; } }

        [DoNotUseOutsideAssemblyAttribute]
        internal Control Owner { get { return owner; } }

        /// <summary>
        /// Handlers get EventArgs.Empty when there is no context and a ShowPropertiesEventArgs
        /// otherwise. A handler that needs the context must check the runtime type.
        /// </summary>
        [DoNotUseOutsideAssemblyAttribute]
        internal void InvokeEditProperties(PropertyContext propertyContext = null)
        {
            // With no subscriber, the request is silently dropped.
            if (editProperties == null)
                return;
            else if (propertyContext == null)
            {
                editProperties(this, EventArgs.Empty);
            }
            else
            {
                editProperties(this, new ShowPropertiesEventArgs(propertyContext));
            }
        }
        
        /// <summary>
        /// The caller's HelpEventArgs is passed through unchanged, so any state a handler sets on
        /// it is visible to the caller afterwards.
        /// </summary>
        [DoNotUseOutsideAssemblyAttribute]
        internal void InvokeHelpRequested(HelpEventArgs e)
        {
            if (helpRequested != null)
                helpRequested(this, e);
        }

        /// <summary>
        /// Handles the deferred case from Initialize. The handler is detached once TryRegister
        /// reports success.
        /// </summary>
        private void owner_HandleCreated(object sender, EventArgs e)
        {
            if (TryRegister())
            {
                Owner.HandleCreated -= owner_HandleCreated;
            }
        }

        private bool TryRegister()
        {
            if (registered) { return true; }
            // Without a created handle, nothing is registered and the flag stays false, so a later
            // call can try again.
            if (Owner.IsHandleCreated)
            {
                BackgroundControlHost.RegisterTitleBarExtension(this);
                registered = true;
            }
            return false;
        }

        event EventHandler<HelpEventArgs> helpRequested;
        event EventHandler editProperties;
        event EventHandler<PopulateMenuEventArgs> populateFeaturesMenu;
        event EventHandler<PopulateTitleBarEventArgs> populateTitleBar;
    }
}
