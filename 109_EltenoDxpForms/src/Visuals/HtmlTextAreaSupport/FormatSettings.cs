using System;
using System.Windows.Forms;

using Elteno.Dxp.Application.HtmlTextAreaControls;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Forms.Data.Formatter;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Forms.Visuals.HtmlTextAreaSupport
{
    /// <summary>
    /// A control that is used for change numeric format settings on <see cref="HtmlTextAreaControl"/>.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class FormatSettings : SettingsControl
    {
        /// <summary>
        /// Initializes an new instance of the <see cref="FormatSettings" /> class.
        /// </summary>
        public FormatSettings()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Initializes an new instance of the <see cref="FormatSettings "/> class.
        /// </summary>
        /// <param name="propertyControl">The <see cref="PropertyControl "/> that should be edited.</param>
        public FormatSettings(PropertyControl propertyControl) : this()
        {
            // The change handler is not registered here. It is added on Load, or straight away
            // when the PropertyControl setter is used.
            this.propertyControl = propertyControl;
            this.UpdateControl();
            this.Load += this.FormatSettings_Load;
        }

        /// <summary>
        /// Gets or sets the control’s PropertyControl
        /// </summary>
        public PropertyControl PropertyControl
        {
            get
            {
                return this.propertyControl;
            }

            set
            {
                this.propertyControl = value;
                // Registers again so the trigger follows the new property control instead of the
                // old one.
                this.AddPropertyChangedEventHandler();
                this.UpdateControl();
            }
        }

        /// <summary>
        /// Saves the settings directly to the model instead of the page.
        /// </summary>
        public override void Save()
        {
            base.Save();
            var thisHasChanged = this.formattingControl.Formatter as DataFormatterBase;

            // SetFormatter is called only when the formatter differs, so an unchanged dialog
            // leaves the model untouched.
            if (!(this.propertyControl.GetFormatter() as DataFormatterBase).Equals(thisHasChanged))
            {
                this.propertyControl.SetFormatter(thisHasChanged);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The event manager is disposed first so no trigger can call UpdateControl on a
            // control being torn down. Setting it to null makes a second Dispose harmless.
            if (disposing && this.externalEventManager != null)
            {
                this.externalEventManager.Dispose();
                this.externalEventManager = null;
            }
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Handles the <see cref="E:System.Windows.Forms.Control.Load"/> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void FormatSettings_Load(object sender, EventArgs e)
        {
            this.AddPropertyChangedEventHandler();
        }

        /// <summary>
        /// Adds the property changed event handler.
        /// </summary>
        private void AddPropertyChangedEventHandler()
        {
            // Both Load and the PropertyControl setter call this. Disposing the old manager keeps
            // a single subscription instead of stacking handlers that would each call
            // UpdateControl.
            if (this.externalEventManager != null)
            {
                this.externalEventManager.Dispose();
            }

            this.externalEventManager = new ExternalEventManager();
            // Fires when the data property reference of the edited property control changes.
            this.externalEventManager.AddEventHandler(this.DataPropertyChanged, Trigger.CreatePropertyTrigger(this.propertyControl, PropertyControl.PropertyNames.DataPropertyReference));
        }

        /// <summary>
        /// Handles a change of the data property reference.
        /// </summary>
        private void DataPropertyChanged()
        { 
            this.UpdateControl();
        }

        /// <summary>
        /// Updates the control.
        /// </summary>
        private void UpdateControl()
        {
            // With no data property there is no data type, so the formatting control keeps
            // whatever it showed before.
            if (this.propertyControl.DataProperty != null)
            {
                this.formattingControl.UpdateControl(this.propertyControl.GetFormatter(), this.propertyControl.DataProperty.Metadata.DataType);
            }
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormatSettings));
            this.formattingControl = new Elteno.Dxp.Forms.Data.Formatter.FormattingControl();
            this.SuspendLayout();
            // 
            // formattingControl
            // 
            resources.ApplyResources(this.formattingControl, "formattingControl");
            this.formattingControl.Name = "formattingControl";
            this.formattingControl.ShowApplyFormattingFromColumn = false;
            // 
            // FormatSettings
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.formattingControl);
            this.Name = "FormatSettings";
            this.ResumeLayout(false);
        }

        #region Variables

        /// <summary>
        /// The property control being edited.
        /// </summary>
        private PropertyControl propertyControl;

        /// <summary>
        /// Replaced on every registration and disposed in Dispose.
        /// </summary>
        private ExternalEventManager externalEventManager;

        // Required designer variable.
        private System.ComponentModel.IContainer components;

        private FormattingControl formattingControl;

        #endregion
    }
}
