namespace Elteno.Dxp.Forms.Data.Formatter
{
	partial class CurrencySettingsControl
	{
		private System.ComponentModel.IContainer components;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CurrencySettingsControl));
			this.labelDecimalPlaces = new System.Windows.Forms.Label();
			this.comboBoxCurrencies = new System.Windows.Forms.ComboBox();
			this.labelCurrency = new System.Windows.Forms.Label();
			this.labelNegativeSamples = new System.Windows.Forms.Label();
			this.checkBoxThousandSeparator = new System.Windows.Forms.CheckBox();
			this.numericDecimalPlacesComboBox = new System.Windows.Forms.ComboBox();
			this.shortNumberCheckBox = new System.Windows.Forms.CheckBox();
			this.shortNumberComboBox = new System.Windows.Forms.ComboBox();
			this.comboBoxNegativeSamples = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// labelDecimalPlaces
			// 
			resources.ApplyResources(this.labelDecimalPlaces, "labelDecimalPlaces");
			this.labelDecimalPlaces.Name = "labelDecimalPlaces";
			// 
			// comboBoxCurrencies
			// 
			resources.ApplyResources(this.comboBoxCurrencies, "comboBoxCurrencies");
			this.comboBoxCurrencies.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
			this.comboBoxCurrencies.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
			this.comboBoxCurrencies.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxCurrencies.FormattingEnabled = true;
			this.comboBoxCurrencies.Name = "comboBoxCurrencies";
			this.comboBoxCurrencies.Sorted = true;
			this.comboBoxCurrencies.SelectedIndexChanged += new System.EventHandler(this.comboBoxCurrencySymbol_SelectedIndexChanged);
			// 
			// labelCurrency
			// 
			resources.ApplyResources(this.labelCurrency, "labelCurrency");
			this.labelCurrency.Name = "labelCurrency";
			// 
			// labelNegativeSamples
			// 
			resources.ApplyResources(this.labelNegativeSamples, "labelNegativeSamples");
			this.labelNegativeSamples.Name = "labelNegativeSamples";
			// 
			// checkBoxThousandSeparator
			// 
			resources.ApplyResources(this.checkBoxThousandSeparator, "checkBoxThousandSeparator");
			this.checkBoxThousandSeparator.Name = "checkBoxThousandSeparator";
			this.checkBoxThousandSeparator.UseVisualStyleBackColor = true;
			this.checkBoxThousandSeparator.CheckedChanged += new System.EventHandler(this.checkBoxThousandSeparator_CheckedChanged);
			// 
			// numericDecimalPlacesComboBox
			// 
			this.numericDecimalPlacesComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.numericDecimalPlacesComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.numericDecimalPlacesComboBox, "numericDecimalPlacesComboBox");
			this.numericDecimalPlacesComboBox.Name = "numericDecimalPlacesComboBox";
			this.numericDecimalPlacesComboBox.SelectedIndexChanged += new System.EventHandler(this.numericDecimalPlacesComboBox_SelectedIndexChanged);
			// 
			// shortNumberCheckBox
			// 
			resources.ApplyResources(this.shortNumberCheckBox, "shortNumberCheckBox");
			this.shortNumberCheckBox.Name = "shortNumberCheckBox";
			this.shortNumberCheckBox.UseVisualStyleBackColor = true;
			this.shortNumberCheckBox.CheckedChanged += new System.EventHandler(this.shortNumberCheckBox_CheckedChanged);
			// 
			// shortNumberComboBox
			// 
			this.shortNumberComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.shortNumberComboBox, "shortNumberComboBox");
			this.shortNumberComboBox.FormattingEnabled = true;
			this.shortNumberComboBox.Name = "shortNumberComboBox";
			this.shortNumberComboBox.SelectedIndexChanged += new System.EventHandler(this.shortNumberComboBox_SelectedIndexChanged);
			// 
			// comboBoxNegativeSamples
			// 
			resources.ApplyResources(this.comboBoxNegativeSamples, "comboBoxNegativeSamples");
			this.comboBoxNegativeSamples.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
			this.comboBoxNegativeSamples.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
			this.comboBoxNegativeSamples.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxNegativeSamples.FormattingEnabled = true;
			this.comboBoxNegativeSamples.Name = "comboBoxNegativeSamples";
			this.comboBoxNegativeSamples.Sorted = false;
			this.comboBoxNegativeSamples.SelectedIndexChanged += new System.EventHandler(this.comboBoxNegativeSamples_SelectedIndexChanged);
			// 
			// CurrencySettingsControl
			// 
			this.Controls.Add(this.comboBoxNegativeSamples);
			this.Controls.Add(this.shortNumberComboBox);
			this.Controls.Add(this.shortNumberCheckBox);
			this.Controls.Add(this.numericDecimalPlacesComboBox);
			this.Controls.Add(this.checkBoxThousandSeparator);
			this.Controls.Add(this.comboBoxCurrencies);
			this.Controls.Add(this.labelDecimalPlaces);
			this.Controls.Add(this.labelNegativeSamples);
			this.Controls.Add(this.labelCurrency);
			this.MinimumSize = new System.Drawing.Size(238, 170);
			this.Name = "CurrencySettingsControl";
			resources.ApplyResources(this, "$this");
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.Label labelDecimalPlaces;
		private System.Windows.Forms.ComboBox comboBoxCurrencies;
		private System.Windows.Forms.Label labelCurrency;
		private System.Windows.Forms.Label labelNegativeSamples;
		private System.Windows.Forms.CheckBox checkBoxThousandSeparator;
		private System.Windows.Forms.ComboBox numericDecimalPlacesComboBox;
		private System.Windows.Forms.CheckBox shortNumberCheckBox;
		private System.Windows.Forms.ComboBox shortNumberComboBox;
		private System.Windows.Forms.ComboBox comboBoxNegativeSamples;
	}
}
