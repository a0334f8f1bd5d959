using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Framework
{
    /// <summary>
    /// Wizard Page Base
    /// </summary>
    [DesignTimeVisible(false)]
    internal class WizardPageBase : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Cancel and Help start enabled; Back, Next and Finish start disabled until the page sets
        /// them.
        /// </summary>
        private bool backButtonEnabled;
        private bool cancelButtonEnabled = true;// Cancel button is always enabled
        private bool finishButtonEnabled;
        private bool helpButtonEnabled = true;//Help button is always enabled
        private bool nextButtonEnabled;
        private String helpKeyword = null;
        private System.ComponentModel.IContainer components;
        protected System.Windows.Forms.Panel controlsPanel;

        /// <summary>
        /// Initializes a new instance of the <see cref="WizardPageBase"/> class.
        /// </summary>
        public WizardPageBase()
        {
            InitializeComponent();
            // Hidden pages cannot take focus. ShowPage and ShowPageBack turn this on, and HidePage
            // turns it off again.
            SetStyle(ControlStyles.Selectable, false);
        }

        /// <summary>
        /// Override this function and create a dictionary with objects you want sent to the next page. Do not use the key defined in WizardPageDataDictionary.Continue. That is used by the WizardBase class.
        /// </summary>
        /// <returns>Return a dictionary of data that you want tp pass on to the next wizard page.</returns>
        public virtual WizardPageDataDictionary DataForNextPage()
        {
            // The default holds only Continue set to true, so the wizard moves on with no data.
            return new WizardPageDataDictionary();
        }

        /// <summary>
        /// Override this method and store objects sent from the previous page in the wizard.
        /// </summary>
        /// <param name="obj">Dictionary with objects.</param>
        public virtual void DataFromPreviousPage(WizardPageDataDictionary obj)
        {}

        /// <summary>
        /// Backbutton enabling and disabling.
        /// </summary>
        public bool BackButtonEnabled
        {
            get { return backButtonEnabled; }
            set
            {
                backButtonEnabled = value;
                if (ButtonEnable != null)
                {
                    var args = new ButtonEnableEventArgs(WizardButton.Back, backButtonEnabled);
                    ButtonEnable(this, args);
                }
            }
        }

        /// <summary>
        /// Cancel button enabling and disabling.
        /// </summary>
        public bool CancelButtonEnabled
        {
            get { return cancelButtonEnabled; }
            set
            {
                cancelButtonEnabled = value;
                if (ButtonEnable != null)
                {
                    var args = new ButtonEnableEventArgs(WizardButton.Cancel, cancelButtonEnabled);
                    ButtonEnable(this, args);
                }
            }
        }

        /// <summary>
        /// Finish button enabling and disabling.
        /// </summary>
        public bool FinishButtonEnabled
        {
            get { return finishButtonEnabled; }
            set
            {
                finishButtonEnabled = value;
                if (ButtonEnable != null)
                {
                    var args = new ButtonEnableEventArgs(WizardButton.Finish, finishButtonEnabled);
                    ButtonEnable(this, args);
                }
            }
        }

        /// <summary>
        /// Help button enabling and disabling.
        /// </summary>
        public bool HelpButtonEnabled 
        {
            get { return helpButtonEnabled; }
            set
            {
                helpButtonEnabled = value;
                if (ButtonEnable != null)
                {
                    var args = new ButtonEnableEventArgs(WizardButton.Help, helpButtonEnabled);
                    ButtonEnable(this, args);
                }
            }
        }

        /// <summary>
        /// Next button enabling and disabling.
        /// </summary>
        public bool NextButtonEnabled
        {
            get { return nextButtonEnabled; }
            set
            {
                nextButtonEnabled = value;
                if (ButtonEnable != null)
                {
                    var args = new ButtonEnableEventArgs(WizardButton.Next, nextButtonEnabled);
                    ButtonEnable(this, args);
                }
            }
        }

        /// <summary>
        /// HelpKeyword.
        /// </summary>
        [Localizable(true)]
        public String HelpKeyword
        {
            // Read by the wizard each time this page is shown, to set the form's help keyword.
            get { return helpKeyword; }
            set { helpKeyword = value; }
        }

        /// <summary>
        /// Occurs when backbutton or cancel button or finish button or help button or next button is enabled.
        /// </summary>
        public event EventHandler<ButtonEnableEventArgs> ButtonEnable;

        /// <summary>
        /// Show Page
        /// </summary>
        public virtual void ShowPage()
        {
            // Replays the stored states so the wizard's buttons match this page. Finish is sent
            // before Next, so with both enabled and auto mode on, Next becomes the default button.
            BackButtonEnabled = backButtonEnabled;
            CancelButtonEnabled = cancelButtonEnabled;
            FinishButtonEnabled = finishButtonEnabled;
            HelpButtonEnabled = helpButtonEnabled;
            NextButtonEnabled = nextButtonEnabled;
            Visible = true;
            SetStyle(ControlStyles.Selectable, true); 
        }

        /// <summary>
        /// Show Page Back
        /// </summary>
        public virtual void ShowPageBack()
        {
            // Next is sent before Finish here, so returning to a page with both enabled makes
            // Finish the default button.
            BackButtonEnabled = backButtonEnabled;
            CancelButtonEnabled = cancelButtonEnabled;
            NextButtonEnabled = nextButtonEnabled;
            FinishButtonEnabled = finishButtonEnabled;
            HelpButtonEnabled = helpButtonEnabled;
            Visible = true;
            SetStyle(ControlStyles.Selectable, true);
        }

        /// <summary>
        /// Hide Page
        /// </summary>
        public virtual void HidePage()
        {
            Visible = false;
            SetStyle(ControlStyles.Selectable, false);
        }

        /// <summary>
        /// Validate Page on back, next or finish.
        /// </summary>
        /// <remarks>
        /// If you don't need to validate anything just return true.
        /// </remarks>
        public virtual bool ValidatePage(WizardValidationButton button)
        {
            // override this method and validate what you should and return false or true.
            return true;
        }

        /// <summary>
        /// Gather data from all pages and return it as a Dictionary.
        /// </summary>
        /// <remarks>
        /// If you don't need to gather anything just return a new Dictionary.
        /// </remarks>
        public virtual WizardPageDataDictionary Finish()
        {
            // The default has Continue true, so the wizard closes with OK and a Result holding no
            // page data.
            return new WizardPageDataDictionary();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardPageBase));
            this.controlsPanel = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // controlsPanel
            // 
            resources.ApplyResources(this.controlsPanel, "controlsPanel");
            this.controlsPanel.Name = "controlsPanel";
            // 
            // WizardPageBase
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.controlsPanel);
            this.Name = "WizardPageBase";
            this.ResumeLayout(false);
        }
    }
}
