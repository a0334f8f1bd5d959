/*
 * Dialog for adding or editing a short formatting symbol: a symbol text plus an integer exponent.
 * The constructor picks add or edit mode depending on whether it receives a symbol. Each edit of
 * the text box reruns validation to enable or disable OK. Clicking OK validates once more and,
 * only if that passes, builds the ShortFormattingSymbol that the Symbol property returns once the
 * dialog has closed.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application.UserPreferences
{
	/// <exclude/>
	[DoNotUseOutsideAssembly()]
	internal class AddOrEditSymbolDialog : System.Windows.Forms.Form
	{
        /// <summary>
        /// Set only by okButton_Click; it stays null after Cancel, or after OK if validation failed
        /// at that moment.
        /// </summary>
        private Elteno.Dxp.Data.Formatters.ShortFormattingSymbol symbol;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label labelFactor;
        private System.Windows.Forms.Label labelSymbol;
        private System.Windows.Forms.TextBox symbolTextBox;
        private System.Windows.Forms.Button helpButton;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private Elteno.Dxp.Forms.DxpHelpProvider helpProvider;
        private System.Windows.Forms.NumericUpDown factorNumericUpDown;

        public AddOrEditSymbolDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// A null symbol means add mode with the designer's default field values; otherwise the
        /// title changes to the edit title and both controls are filled from the symbol's Exponent
        /// and Symbol.
        /// </summary>
        public AddOrEditSymbolDialog(ShortFormattingSymbol symbol)
            : this()
        {
            if (symbol != null)
            {
                this.Text = Resources.EditSymbolDialogTitle;
                this.factorNumericUpDown.Value = symbol.Exponent;
                this.symbolTextBox.Text = symbol.Symbol;
            }
            else
            {
                this.Text = Resources.AddSymbolDialogTitle;
            }
        }

        public ShortFormattingSymbol Symbol
        {
            get { return this.symbol; }
        }

        /// <summary>
        /// Returns true only when three checks pass: the up-down control validates, the trimmed
        /// text is not empty, and every character of the untrimmed text passes
        /// ShortFormattingSymbol.IsValidCharacter. For example, "   " trims to empty and fails
        /// before the character loop runs.
        /// </summary>
        private bool ValidateTextFields()
        {
            if (!this.factorNumericUpDown.Validate())
            {
                return false;
            }
            if (String.IsNullOrEmpty(this.symbolTextBox.Text.Trim()))
            {
                return false;
            }
            foreach (char character in this.symbolTextBox.Text)
            {
                if (!ShortFormattingSymbol.IsValidCharacter(character))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// okButton's DialogResult is OK, so the dialog closes after this handler whether or not a
        /// symbol was created; callers get the result from Symbol.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            if (this.ValidateTextFields())
            {
                // The decimal up-down value is cast to int, which drops any fractional part toward
                // zero.
                this.symbol = new ShortFormattingSymbol(this.symbolTextBox.Text, (int)this.factorNumericUpDown.Value);
            }
        }

        /// <summary>
        /// Attached only to symbolTextBox.TextChanged in InitializeComponent, so OK's enabled state
        /// follows the text as it is typed.
        /// </summary>
        private void OnTextChanged(object sender, EventArgs e)
        {
            this.okButton.Enabled = this.ValidateTextFields();
        }

        private void helpButton_Click(object sender, EventArgs e)
        {
            // Uses the help namespace, navigator and keyword that InitializeComponent registered
            // for this form on helpProvider.
            System.Windows.Forms.Help.ShowHelp(this, this.helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this), this.helpProvider.GetHelpKeyword(this));
        }

        #region Component Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing && (components != null)) 
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddOrEditSymbolDialog));
			this.labelFactor = new System.Windows.Forms.Label();
			this.labelSymbol = new System.Windows.Forms.Label();
			this.symbolTextBox = new System.Windows.Forms.TextBox();
			this.helpButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.helpProvider = new Elteno.Dxp.Forms.DxpHelpProvider();
			this.factorNumericUpDown = new System.Windows.Forms.NumericUpDown();
			((System.ComponentModel.ISupportInitialize)(this.factorNumericUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// labelFactor
			// 
			resources.ApplyResources(this.labelFactor, "labelFactor");
			this.labelFactor.Name = "labelFactor";
			// 
			// labelSymbol
			// 
			resources.ApplyResources(this.labelSymbol, "labelSymbol");
			this.labelSymbol.Name = "labelSymbol";
			// 
			// symbolTextBox
			// 
			resources.ApplyResources(this.symbolTextBox, "symbolTextBox");
			this.symbolTextBox.Name = "symbolTextBox";
			this.symbolTextBox.TextChanged += new EventHandler(this.OnTextChanged);
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// factorNumericUpDown
			// 
			resources.ApplyResources(this.factorNumericUpDown, "factorNumericUpDown");
			this.factorNumericUpDown.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            -2147483648});
			this.factorNumericUpDown.Name = "factorNumericUpDown";
			// 
			// AddOrEditSymbolDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.factorNumericUpDown);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.symbolTextBox);
			this.Controls.Add(this.labelSymbol);
			this.Controls.Add(this.labelFactor);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddOrEditSymbolDialog";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			((System.ComponentModel.ISupportInitialize)(this.factorNumericUpDown)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
        }
        #endregion
    }
}
