/*
 * Provides the general number category as a settings control that keeps a NumberSettings object
 * for NumberFormatCategory.General in its Tag and exposes it through IFormatterSettingsControl. It
 * shows only a descriptive label and has no inputs to edit. GetFormatter and SetFormatter pass
 * straight through to that settings object.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.Formatter
{
    /// <summary>
    /// Settings control for the aggregated table column formatter
    /// </summary>
    internal class GeneralSettingsControl : UserControl, IFormatterSettingsControl
    {
        private IContainer components;
        private Label labelDescription;

        /// <summary>
        /// constructor.
        /// </summary>
        public GeneralSettingsControl()
        {
            InitializeComponent();
            // The settings live in Tag, and the Settings getter casts Tag back to NumberSettings.
            // Anything assigned through the Settings setter must therefore be a NumberSettings (or
            // null), or later reads throw InvalidCastException.
            Tag = new NumberSettings(NumberFormatCategory.General);
        }

        public string DisplayName
        {
            get { return Localization.Format(Properties.Resources.FormatterSettings_GeneralCategory); }
        }

        public FormattingTypes Type
        {
            get { return FormattingTypes.Number; }
        }

        public IFormatterSettings Settings
        {
            // Every member that touches the settings goes through this cast, so Tag is the only
            // place the state is kept.
            get { return (NumberSettings)Tag; }
            set { Tag = value; }
        }

        public event EventHandler SettingsChanged;

        private void OnSettingsChanged(EventArgs e)
        {
            if (SettingsChanged != null)
            {
                SettingsChanged(this, e);
            }
        }

        public DataFormatterBase GetFormatter()
        {
            return Settings.GetFormatter();
        }

        public void SetFormatter(DataFormatterBase formatter)
        {
            // No refresh follows loading the formatter, because the control displays no values
            // taken from the settings.
            Settings.SetFormatter(formatter);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GeneralSettingsControl));
            this.labelDescription = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labelDescription
            // 
            resources.ApplyResources(this.labelDescription, "labelDescription");
            this.labelDescription.Name = "labelDescription";
            // 
            // GeneralSettingsControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.labelDescription);
            this.Name = "GeneralSettingsControl";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
