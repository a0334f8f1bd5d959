using System;

namespace Elteno.Dxp.Forms.Framework
{
    /// <summary>
    /// Button enable event arguments.
    /// </summary>
    internal class ButtonEnableEventArgs : System.EventArgs
    {

        /// <summary>
        /// Both values are set only in the constructor; with no setters, one instance describes
        /// exactly one button change.
        /// </summary>
        private bool enabled;
        private WizardButton button;

        /// <summary>
        /// Initializes a new instance of the <see cref="ButtonEnableEventArgs"/> class.
        /// </summary>
        public ButtonEnableEventArgs(WizardButton button, bool enabled)
        {
            this.enabled = enabled;
            this.button = button;
        }
        
        /// <summary>
        /// Button that you want to enable or disable.
        /// </summary>
        public WizardButton Button
        {
            get
            {
                return button;
            }
        }

        /// <summary>
        /// Set if button is enabled or disabled.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return enabled;
            }
        }
    }
}
