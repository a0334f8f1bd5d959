/*
 * Modal dialog for editing a column width in a NumericUpDown. The box is revalidated on every key
 * release and every value change. Unparseable text, or a value outside 30 to 10000, shows an error
 * beside the box and disables OK. Clicking OK copies the control's Value into ColumnWidth, which
 * callers read after the dialog closes. Setting ColumnWidth before showing the dialog fills the
 * box, and the Load handler selects that text so typing replaces it.
 */
#nullable disable
namespace Elteno.Dxp.Forms.Visuals
{
    using Internal;
    using Internal.Utilities;
	using System;
	using System.ComponentModel;
	using System.Globalization;
	using System.Windows.Forms;
	using Properties;

	/// <summary>
	/// Represents the form that is shown when the user indicates that they
	/// would like to set the width of a column.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ColumnWidthDialog : Form
	{
        /// <summary>
        /// These bounds are checked by IsColumnWidthValid and shown in the error text. The designer
        /// sets Maximum to 10000, but the control keeps the NumericUpDown default Minimum of 0, so
        /// values below 30 are caught only by the validation here.
        /// </summary>
        private const int MinWidth = 30;
        private const int MaxWidth = 10000;

	    /// <summary>
	    /// Changes only through the ColumnWidth setter or an OK click. Cancel leaves the last set
	    /// value in place.
	    /// </summary>
	    private int columnWidth;

        private IContainer components;
        private Button okButton;
        private Button cancelButton;
        private Label label1;
        private NumericUpDown textBoxColumnWidth;
        private ErrorProvider errorProvider;
        private HelpProvider helpProvider;
        private Button helpButton;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ColumnWidthDialog"/> class.
        /// </summary>
        public ColumnWidthDialog()
		{
			InitializeComponent();
			textBoxColumnWidth.Select();

			// Selection is deferred to Load, after any ColumnWidth the caller set before showing
			// has reached the box.
			Load += ColumnWidthDialogLoad;
		}

        private void ColumnWidthDialogLoad(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(textBoxColumnWidth.Text))
            {
                textBoxColumnWidth.Select(0, textBoxColumnWidth.Text.Length);
            }
        }
        #endregion

		#region Properties
		/// <summary>
		/// Gets or sets the width of the column that this form controls.
		/// </summary>
		/// <value>The current column width.</value>
		public int ColumnWidth
		{
			get
			{
				return columnWidth;
			}
			set
			{
				columnWidth = value;
				// Formatted with the current culture, the same culture int.TryParse uses when
				// IsColumnWidthValid reads Text back.
				textBoxColumnWidth.Text = value.ToString(CultureInfo.CurrentCulture);
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Shows the help file for those who are viewing this form.
		/// </summary>
		/// <param name="sender">The sender of this event.</param>
		/// <param name="e">The event data.</param>
		private void HelpButtonClick(object sender, EventArgs e)
		{
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}

		/// <summary>
		/// Performs the actual work of updating the column's width.
		/// </summary>
		/// <param name="sender">The sender of this event.</param>
		/// <param name="e">The event data.</param>
		private void OkButtonClick(object sender, EventArgs e)
		{
			columnWidth = (int)textBoxColumnWidth.Value;

		    // Resetting to None keeps the form open, overriding the OK result the designer assigns
		    // to the button, whenever validation has disabled OK.
		    if (!okButton.Enabled)
		    {
		        DialogResult = DialogResult.None;
		    }		    
		}

		/// <summary>
        /// Indicates that a key has been pressed up and processes the text.
		/// </summary>
		/// <param name="sender">The sender of this event.</param>
		/// <param name="e">The event data.</param>
		private void TextBoxColumnWidthKeyUp(object sender, KeyEventArgs e)
		{
            // Key release catches typed text that NumericUpDown has not yet committed to Value.
            ValidateColumnWidth((NumericUpDown)sender);
		}

        private void TextBoxColumnWidthValueChanged(object sender, EventArgs e)
        {
            ValidateColumnWidth((NumericUpDown)sender);
        }

		/// <summary>
		/// Validates that this is a valid column width and updates the error indication and the OK button.
		/// </summary>
		/// <param name="numericUpDown">The control holding the column width.</param>
		private void ValidateColumnWidth(NumericUpDown numericUpDown)
		{
            if (IsColumnWidthValid(numericUpDown))
            {
                errorProvider.Clear();
                okButton.Enabled = true;
            }
            else
            {
                errorProvider.SetError(this.textBoxColumnWidth, Localization.Format(Resources.ColumnWidthOutOfBounds, MinWidth, MaxWidth));
                okButton.Enabled = false;
            }
		}

        private static bool IsColumnWidthValid(NumericUpDown numericUpDown)
        {
            bool isValidWidth = true;

            int widthInt = 0;
            // Text must parse as an int, and Value must then fall within the bounds. Example:
            // "abc" fails to parse; a Value of 25 is below 30 and fails; a Value of 100 passes.
            if (int.TryParse(numericUpDown.Text, out widthInt))
            {
                if (numericUpDown.Value < MinWidth || numericUpDown.Value > MaxWidth)
                {
                    isValidWidth = false;
                }
            }
            else
            {
                isValidWidth = false;
            }

            return isValidWidth;
        }

		protected override void Dispose( bool disposing )
		{
			// components holds the ErrorProvider, so disposing it releases that provider too.
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ColumnWidthDialog));
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxColumnWidth = new System.Windows.Forms.NumericUpDown();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.helpProvider = new DxpHelpProvider();
            this.helpButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxColumnWidth)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.OkButtonClick);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.CausesValidation = false;
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // textBoxColumnWidth
            // 
            resources.ApplyResources(this.textBoxColumnWidth, "textBoxColumnWidth");
            this.textBoxColumnWidth.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.textBoxColumnWidth.Name = "textBoxColumnWidth";
            this.textBoxColumnWidth.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.textBoxColumnWidth.ValueChanged += new System.EventHandler(this.TextBoxColumnWidthValueChanged);
            this.textBoxColumnWidth.KeyUp += new System.Windows.Forms.KeyEventHandler(this.TextBoxColumnWidthKeyUp);
            // 
            // errorProvider
            // 
            this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProvider.ContainerControl = this;
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpButton.Click += new System.EventHandler(this.HelpButtonClick);
            // 
            // ColumnWidthDialog
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoValidate = System.Windows.Forms.AutoValidate.EnableAllowFocusChange;
            this.CancelButton = this.cancelButton;
            this.CausesValidation = false;
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.textBoxColumnWidth);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ColumnWidthDialog";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this.textBoxColumnWidth)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
	}
}
