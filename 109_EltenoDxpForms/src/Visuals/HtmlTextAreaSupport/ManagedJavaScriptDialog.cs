/*
 * Lets the user pick a JavaScript managed script and its arguments for a ManagedJavaScript
 * control, and writes the choice back to the control on OK. The constructor hosts a
 * ScriptSelectorControl bound to the document's script manager and reads once whether script
 * authoring is licensed. It then preloads the selector with the control's current script and
 * arguments. Each selector configuration change re-runs UpdateUserInterface, which decides whether
 * OK is enabled. OkButtonClick then builds a new ManagedScript from the selected definition.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using Elteno.Dxp.Application;
using Elteno.Dxp.Application.HtmlTextAreaControls;
using Elteno.Dxp.Application.Scripting;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Forms.Framework.Scripting;
using Elteno.Dxp.Internal;
using Panel = System.Windows.Forms.Panel;

namespace Elteno.Dxp.Forms.Visuals.HtmlTextAreaSupport
{
    [DoNotUseOutsideAssembly]
    class ManagedJavaScriptDialog : Form
    {
        private readonly ManagedJavaScript control;
        private readonly ScriptSelectorControl scriptSelectorControl;
        /// <summary>
        /// Fixed at construction; when false, the OK button stays disabled for the dialog's
        /// lifetime.
        /// </summary>
        private readonly bool scriptSupportEnabled;
        /// <summary>
        /// When false, an empty selection still enables OK; when true, OK follows the selector's
        /// IsValid even with nothing chosen.
        /// </summary>
        private readonly bool requireSelectedScript;

        private IContainer components;
        private Button helpButton;
        private Button okButton;
        private Button cancelButton;
        private Panel viewPanel;
        private DxpHelpProvider helpProvider1;

        /// <summary>
        /// Represents a dialog for selecting the script of a managed JavaScript control.
        /// </summary>
        /// <param name="control">The control to edit.</param>
        public ManagedJavaScriptDialog(ManagedJavaScript control, bool requireSelectedScript)
            : this()
        {
            this.control = control;
            this.requireSelectedScript = requireSelectedScript;

            this.scriptSelectorControl = new ScriptSelectorControl(this.control.Context.GetService<Elteno.Dxp.Application.Document>().ScriptManager, ScriptLanguage.JavaScript);
            this.scriptSelectorControl.ConfigurationChanged += new EventHandler(this.ScriptSelectorControlConfigurationChanged);

            this.viewPanel.Controls.Add(this.scriptSelectorControl);
            this.scriptSelectorControl.Dock = DockStyle.Fill;

            Elteno.Dxp.Framework.License.LicenseManager licenseManager = this.control.Context.GetService<Elteno.Dxp.Framework.License.LicenseManager>();
            scriptSupportEnabled = licenseManager.IsEnabled(Elteno.Dxp.Application.Extension.CustomLicense.Functions.AuthorScripts);

            // Preloading happens only when the control already has a script with a reference;
            // otherwise the selector starts empty.
            if (this.control.ScriptApplication != null && this.control.ScriptApplication.ManagedScriptReference != null)
            {
                this.scriptSelectorControl.SetActiveManagedScript(this.control.ScriptApplication.ManagedScriptReference, this.control.ScriptApplication.GetArguments());
            }

            // Runs after scriptSupportEnabled is set, so the first OK state already reflects the
            // license.
            UpdateUserInterface();
        }

        /// <summary>
        /// called by the visual designer when opening the dialog in design view.
        /// </summary>
        public ManagedJavaScriptDialog()
        {
            this.InitializeComponent();
        }

        private void ScriptSelectorControlConfigurationChanged(object sender, EventArgs e)
        {
            UpdateUserInterface();
        }

        private void UpdateUserInterface()
        {
            if (!scriptSupportEnabled)
            {
                this.okButton.Enabled = false;
                return;
            }

            if (requireSelectedScript)
            {
                this.okButton.Enabled = this.scriptSelectorControl.IsValid;
            }
            else
            {
                // In the optional case, a chosen script must still be valid, while choosing
                // nothing always enables OK.
                if (this.scriptSelectorControl.ManagedScript != null)
                {
                    this.okButton.Enabled = this.scriptSelectorControl.IsValid;
                }
                else
                {
                    this.okButton.Enabled = true;
                }
            }
        }

        /// <summary>
        /// The button's own DialogResult of OK is applied before this handler runs, so any
        /// assignment here overrides it.
        /// </summary>
        private void OkButtonClick(object sender, EventArgs e)
        {
            // A control that is no longer attached is left untouched, and the dialog closes with
            // Ignore instead of OK.
            if (!this.control.IsAttached)
            {
                this.DialogResult = DialogResult.Ignore;
                return;
            }

            ManagedScriptDefinition selectedDefinition = this.scriptSelectorControl.ManagedScript;
            // With no script chosen, the control's existing ScriptApplication is not changed.
            if (selectedDefinition == null)
            {
                this.DialogResult = DialogResult.OK;
                return;
            }

            ManagedScript script = new ManagedScript();
            // Adds one argument per parameter of the definition, each value produced by the
            // selector from the user's input for that parameter.
            foreach (ScriptParameter p in selectedDefinition.ScriptDefinition.Parameters)
            {
                script.AddArgument(p.Name, this.scriptSelectorControl.CreateManagedScriptArgumentValue(p));
            }

            script.ManagedScriptReference = selectedDefinition;
            // Assigning a new ManagedScript replaces the control's previous script application as
            // a whole.
            this.control.ScriptApplication = script;
        }

        private void HelpButtonClick(object sender, EventArgs e)
        {
            // Opens help with the namespace, navigator and keyword that InitializeComponent loaded
            // from resources for the form itself.
            Help.ShowHelp(this, helpProvider1.HelpNamespace, helpProvider1.GetHelpNavigator(this), helpProvider1.GetHelpKeyword(this));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ManagedJavaScriptDialog));
            this.helpButton = new Button();
            this.okButton = new Button();
            this.cancelButton = new Button();
            this.viewPanel = new Panel();
            this.helpProvider1 = new DxpHelpProvider();
            this.SuspendLayout();
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpProvider1.SetHelpKeyword(this.helpButton, resources.GetString("helpButton.HelpKeyword"));
            this.helpProvider1.SetHelpNavigator(this.helpButton, (HelpNavigator)resources.GetObject("helpButton.HelpNavigator"));
            this.helpButton.Name = "helpButton";
            this.helpProvider1.SetShowHelp(this.helpButton, (bool)resources.GetObject("helpButton.ShowHelp"));
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new EventHandler(this.HelpButtonClick);
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = DialogResult.OK;
            this.helpProvider1.SetHelpKeyword(this.okButton, resources.GetString("okButton.HelpKeyword"));
            this.helpProvider1.SetHelpNavigator(this.okButton, (HelpNavigator)resources.GetObject("okButton.HelpNavigator"));
            this.okButton.Name = "okButton";
            this.helpProvider1.SetShowHelp(this.okButton, (bool)resources.GetObject("okButton.ShowHelp"));
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new EventHandler(this.OkButtonClick);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.helpProvider1.SetHelpKeyword(this.cancelButton, resources.GetString("cancelButton.HelpKeyword"));
            this.helpProvider1.SetHelpNavigator(this.cancelButton, (HelpNavigator)resources.GetObject("cancelButton.HelpNavigator"));
            this.cancelButton.Name = "cancelButton";
            this.helpProvider1.SetShowHelp(this.cancelButton, (bool)resources.GetObject("cancelButton.ShowHelp"));
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // viewPanel
            // 
            resources.ApplyResources(this.viewPanel, "viewPanel");
            this.helpProvider1.SetHelpKeyword(this.viewPanel, resources.GetString("viewPanel.HelpKeyword"));
            this.helpProvider1.SetHelpNavigator(this.viewPanel, (HelpNavigator)resources.GetObject("viewPanel.HelpNavigator"));
            this.viewPanel.Name = "viewPanel";
            this.helpProvider1.SetShowHelp(this.viewPanel, (bool)resources.GetObject("viewPanel.ShowHelp"));
            // 
            // helpProvider1
            // 
            resources.ApplyResources(this.helpProvider1, "helpProvider1");
            // 
            // ManagedJavaScriptDialog
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.viewPanel);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.helpProvider1.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider1.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ManagedJavaScriptDialog";
            this.helpProvider1.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.ResumeLayout(false);
        }
    }
}
