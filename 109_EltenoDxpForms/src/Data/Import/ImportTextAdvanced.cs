/*
 * Lets the user edit the format settings of a text import in a modal dialog and returns them
 * through Tag. A constructor that takes settings clones them into the settings field and fills the
 * controls from that object through SetSettings. When OK is clicked, GetSettings checks the
 * controls in a fixed order and copies them into the same settings object. On the first invalid
 * value it shows a message, focuses that field and keeps the dialog open. The checkbox and radio
 * button handlers turn the dependent text boxes on and off, and Revert refills the controls from
 * defaults.
 */
using System.Globalization;

namespace Elteno.Dxp.Forms.Data.Import
{
	using System;
	using System.Windows.Forms;
	using SDTDR = Elteno.Dxp.Data.Import.TextDataReaderSettings;

	/// <summary>
	/// Dialog box that serves the Advanced function on the TextFile import Preview
	/// page. This function sets information about the format of the text file.
	/// </summary>
	internal class ImportTextAdvanced : Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private System.Windows.Forms.GroupBox QuoteSettings;
		private System.Windows.Forms.CheckBox HasQuoteCharacter;
		private System.Windows.Forms.Label QuoteCharacterLabel;
		private System.Windows.Forms.TextBox QuoteCharacter;
		private System.Windows.Forms.Label QuoteEscapeLabel;
		private System.Windows.Forms.TextBox QuoteEscape;
		private System.Windows.Forms.Button OKButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button helpButton;
		private System.Windows.Forms.Label SetNumberOfColumnsLabel;
		private System.Windows.Forms.TextBox SetNumberOfColumns;
		private System.Windows.Forms.Label MinimumColumnCountLabel;
		private System.Windows.Forms.TextBox MinimumColumnCount;
		private System.Windows.Forms.Label CommentCharactersLabel;
		private System.Windows.Forms.TextBox CommentCharacters;
		private System.Windows.Forms.TextBox ColumnNameConcatenation;
		private System.Windows.Forms.Label ColumnNameConcatenationLabel;
		private System.Windows.Forms.GroupBox NullValueReplacement;
		private System.Windows.Forms.RadioButton NullReplacementNone;
		private System.Windows.Forms.RadioButton NullReplacementFromLeft;
		private System.Windows.Forms.RadioButton NullReplacementString;
		private System.Windows.Forms.TextBox ReplacementString;
		private System.Windows.Forms.Label NullValueLabelLabel;
		private System.Windows.Forms.TextBox NullValueLabel;
		private System.Windows.Forms.Button revertButton;
		private System.Windows.Forms.GroupBox FormatGroup;
		private System.Windows.Forms.TextBox DefaultColumnNaming;
		private System.Windows.Forms.Label DefaultColumnPrefixLabel;
		private System.Windows.Forms.Label ColumnNameNullReplacementLable;
		private System.Windows.Forms.TextBox StartReadingRow;
		private System.Windows.Forms.Label StartReadingRowLabel;
		private System.Windows.Forms.CheckBox AllowNewlinesInQuotedFields;
		private DxpHelpProvider helpProvider;

		/// <summary>
		/// GetSettings writes into this object, and OKButton_Click hands it back through Tag. The
		/// settings constructor replaces this default instance with providedSettings.Clone().
		/// </summary>
		private Elteno.Dxp.Data.Import.TextDataReaderSettings settings = new SDTDR();

		/// <summary>
		/// Default constructor.
		/// </summary>
		public ImportTextAdvanced()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Creates an instance of the ImportTextAdvanced class with the given SdtdrSettings object.
		/// </summary>
		/// <param name="providedSettings"> The given SdtdrSettings object. </param>
		public ImportTextAdvanced(SDTDR providedSettings)
			: this()
		{
			Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("providedSettings", providedSettings);
			settings = providedSettings.Clone();
			// Controls are filled from the same object that GetSettings later writes to.
			SetSettings(settings);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Called with an empty control array after base.OnLoad has raised Load.
			Elteno.Dxp.Forms.Framework.Utilities.AccessKeyHelper.HandleDuplicateAndMissingAccessKeysExceptSpecified(this, new System.Windows.Forms.Control[0]);
		}

		/// <summary>
		/// Numbers are formatted with the invariant culture, so GetSettings, which parses with the
		/// same culture, reads them back unchanged.
		/// </summary>
		private void SetSettings(SDTDR providedSettings)
		{
			DefaultColumnNaming.Text = providedSettings.DefaultColumnName;
			HasQuoteCharacter.Checked = providedSettings.HasQuoteChar;
			QuoteCharacter.Text = providedSettings.QuoteChar.ToString(CultureInfo.InvariantCulture);
			QuoteEscape.Text = providedSettings.QuoteCharEscape;
			AllowNewlinesInQuotedFields.Checked = providedSettings.AllowNewlinesInQuotedFields;
			MinimumColumnCount.Text = providedSettings.MinimumFieldCount.ToString(CultureInfo.InvariantCulture);
			// A count of zero or less leaves the box empty, and GetSettings stores an empty box as
			// -1, so a stored 0 comes back as -1.
			if (providedSettings.ConstantFieldCount > 0)
			{
				SetNumberOfColumns.Text = providedSettings.ConstantFieldCount.ToString(CultureInfo.InvariantCulture);
			}
			else
			{
				SetNumberOfColumns.Text = "";
			}
			// Values below 2 show as 1, which matches the 1 that GetSettings stores for an empty
			// box.
			if (providedSettings.StartReadingRow > 1)
			{
				StartReadingRow.Text = providedSettings.StartReadingRow.ToString(CultureInfo.InvariantCulture);
			}
			else
			{
				StartReadingRow.Text = "1";
			}
			CommentCharacters.Text = providedSettings.CommentPrefix;
			// The concatenation pattern can be edited only when there is more than one column name
			// row. With 0 or 1 rows the box becomes read-only and its current text is left as it
			// is.
			if (providedSettings.ColumnNameRows.Count > 1)
			{
				ColumnNameConcatenation.TabStop = true;
				ColumnNameConcatenation.ReadOnly = false;
				ColumnNameConcatenation.Text = providedSettings.ColumnNameConcatenation;
			}
			else
			{
				ColumnNameConcatenation.ReadOnly = true;
				ColumnNameConcatenation.TabStop = false;
			}
			NullValueLabel.Text = providedSettings.NullValueDescriptor;
			switch (providedSettings.ColumnNameNullValueReplacement)
			{
				case SDTDR.ColumnNameNullValueReplacementType.FromLeft :
					NullReplacementFromLeft.Checked = true;
					break;
				case SDTDR.ColumnNameNullValueReplacementType.None:
					NullReplacementNone.Checked = true;
					break;
				case SDTDR.ColumnNameNullValueReplacementType.ReplacementString:
					NullReplacementString.Checked = true;
					break;
			}
			ReplacementString.Text = providedSettings.ColumnNameNullValueReplacementString;
		}

		/// <summary>
		/// Values before a failing field have already been written into settings when false is
		/// returned. The caller must not close the dialog on false.
		/// </summary>
		private bool GetSettings()
		{

			settings.HasQuoteChar = HasQuoteCharacter.Checked;
			if (QuoteCharacter.Text.Length > 0)
			{
				// Only the first character is kept, so "ab" stores 'a'. An empty box stores '\0'.
				settings.QuoteChar = QuoteCharacter.Text[0];
			}
			else
			{
				settings.QuoteChar = '\0';
			}
			settings.QuoteCharEscape = QuoteEscape.Text;
			settings.AllowNewlinesInQuotedFields = AllowNewlinesInQuotedFields.Checked;

			int fieldValue = 0;
			// Accepts 0 and above. For example, "-1" or "abc" shows the error and blocks OK.
			if (Int32.TryParse(MinimumColumnCount.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out fieldValue) && fieldValue > -1)
			{
				settings.MinimumFieldCount = fieldValue;
			}
			else
			{
				ShowMessage(Elteno.Dxp.Internal.Utilities.Localization.Format(Elteno.Dxp.Forms.Properties.Resources.InvalidMinimumColumnNumberValue));
				MinimumColumnCount.Focus();
				return false;
			}

			fieldValue = -1;
			// An empty box means no fixed column count and is stored as -1. Any other value must
			// parse to at least 1.
			if (!String.IsNullOrEmpty(SetNumberOfColumns.Text))
			{
				if (Int32.TryParse(SetNumberOfColumns.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out fieldValue) && fieldValue > 0)
				{
					settings.ConstantFieldCount = fieldValue;
				}
				else
				{
					ShowMessage(Elteno.Dxp.Internal.Utilities.Localization.Format(Elteno.Dxp.Forms.Properties.Resources.InvalidSetColumnNumberValue));
					SetNumberOfColumns.Focus();
					return false;
				}
			}
			else
			{
				settings.ConstantFieldCount = -1;
			}

			// An empty box means reading starts at row 1. Any other value must parse to at least
			// 1.
			if (!String.IsNullOrEmpty(StartReadingRow.Text))
			{
				if (Int32.TryParse(StartReadingRow.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out fieldValue) && fieldValue > 0)
				{
					settings.StartReadingRow = fieldValue;
				}
				else
				{
					ShowMessage(Elteno.Dxp.Internal.Utilities.Localization.Format(Elteno.Dxp.Forms.Properties.Resources.InvalidStartReadingRow));
					StartReadingRow.Focus();
					return false;
				}
			}
			else
			{
				settings.StartReadingRow = 1;
			}

			// This check runs only after both counts are stored. For example, minimum 5 with set 3
			// fails, while an empty set count (-1) skips the check.
			if (settings.ConstantFieldCount > -1 && settings.MinimumFieldCount > settings.ConstantFieldCount)
			{
				ShowMessage(Elteno.Dxp.Internal.Utilities.Localization.Format(Elteno.Dxp.Forms.Properties.Resources.SetNumberOfColumnsLowerThanMinimum));
				SetNumberOfColumns.Focus();
				return false;
			}

			// The default column name must be non-empty and must also pass the one-argument
			// VerifyDefaultColumnName.
			if (String.IsNullOrEmpty(DefaultColumnNaming.Text))
			{
				ShowMessage(Elteno.Dxp.Internal.Utilities.Localization.Format(Elteno.Dxp.Forms.Properties.Resources.EmptyDefaultColumnName));
				DefaultColumnNaming.Focus();
				return false;
			}
			if (!SDTDR.VerifyDefaultColumnName(DefaultColumnNaming.Text))
			{
				ShowMessage(Elteno.Dxp.Internal.Utilities.Localization.Format(Elteno.Dxp.Forms.Properties.Resources.InvalidDefaultColumnName));
				DefaultColumnNaming.Focus();
				return false;
			}
			settings.DefaultColumnName = DefaultColumnNaming.Text;

			settings.CommentPrefix = CommentCharacters.Text;

			// The pattern is checked only when it differs from the stored value, so an unchanged
			// pattern is kept without verification.
			if (!settings.ColumnNameConcatenation.Equals(ColumnNameConcatenation.Text))
			{
				int nrOfColumnNameRows = settings.ColumnNameRows.Count;
				// Two name rows allow the codes "01" and three rows allow "012". With one row or
				// none, the new text is stored without verification.
				if (nrOfColumnNameRows > 1)
				{
					string validCodes = "01";
					if( nrOfColumnNameRows == 3){ // Make sure that 2 works if we have 3 lines
						validCodes+="2";
					}
					if (!Elteno.Dxp.Data.Import.TextDataReaderSettings.VerifyDefaultColumnName(ColumnNameConcatenation.Text, validCodes))
					{
						ShowMessage(Elteno.Dxp.Internal.Utilities.Localization.Format(Elteno.Dxp.Forms.Properties.Resources.InvalidColumnNameConcatenation));
						ColumnNameConcatenation.Focus();
						return false;
					}	
				}
				settings.ColumnNameConcatenation = ColumnNameConcatenation.Text;
			}

			settings.NullValueDescriptor = NullValueLabel.Text;
			// NullReplacementString wins, then FromLeft. Any other state, including no radio
			// button checked, stores None.
			if (NullReplacementString.Checked)
			{
				settings.ColumnNameNullValueReplacement = SDTDR.ColumnNameNullValueReplacementType.ReplacementString;
			}
			else if (NullReplacementFromLeft.Checked)
			{
				settings.ColumnNameNullValueReplacement = SDTDR.ColumnNameNullValueReplacementType.FromLeft;
			}
			else
			{
				settings.ColumnNameNullValueReplacement = SDTDR.ColumnNameNullValueReplacementType.None;
			}
			// The replacement string is stored whichever option is chosen, even when the box is
			// read-only.
			settings.ColumnNameNullValueReplacementString = ReplacementString.Text;

			return true;
		}

		private void ShowMessage(string message)
		{
			// The form's caption is used as the message box title.
			MessageBox.Show(message, Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, Elteno.Dxp.Forms.Framework.Utilities.MessageBoxUtilities.GetMessageBoxOptions(this));
		}

		/// <summary>
		/// Builds default settings but copies the current column name rows, so the concatenation
		/// box keeps the same editable state. Only the controls change, and the settings field is
		/// untouched until OK succeeds.
		/// </summary>
		private void revertButton_Click(object sender, System.EventArgs e)
		{
			SDTDR resetSettings = new SDTDR();
			foreach (int row in settings.ColumnNameRows)
			{
				resetSettings.AddColumnNameRow(row);
			}
			SetSettings(resetSettings);
		}

		/// <summary>
		/// OKButton carries DialogResult.OK from the designer, so a failed GetSettings has to reset
		/// DialogResult to None to keep the dialog open.
		/// </summary>
		private void OKButton_Click(object sender, System.EventArgs e)
		{
			if (!GetSettings())
			{
				this.DialogResult = System.Windows.Forms.DialogResult.None;
			}
			else
			{
				this.DialogResult = System.Windows.Forms.DialogResult.OK;
				// The caller reads the edited settings from Tag after the dialog returns OK.
				this.Tag = settings;
				this.Close();
			}
		}

		/// <summary>
		/// The replacement text box is writable and in the tab order only while this radio button
		/// is checked. Checking it, including from SetSettings, moves focus to the box.
		/// </summary>
		private void NullReplacementString_CheckedChanged(object sender, System.EventArgs e)
		{
			if (NullReplacementString.Checked)
			{
				ReplacementString.TabStop = true;
				ReplacementString.ReadOnly = false;
				ReplacementString.Focus();
			}
			else
			{
				ReplacementString.TabStop = false;
				ReplacementString.ReadOnly = true;
			}
		}

		/// <summary>
		/// The quote character, escape and newline option are usable only while the box is checked.
		/// GetSettings still reads their values when it is unchecked.
		/// </summary>
		private void HasQuoteCharacter_CheckedChanged(object sender, System.EventArgs e)
		{
			if (HasQuoteCharacter.Checked)
			{
				AllowNewlinesInQuotedFields.TabStop = true;
				AllowNewlinesInQuotedFields.Enabled = true;
				QuoteCharacter.TabStop = true;
				QuoteCharacter.ReadOnly = false;
				QuoteEscape.TabStop = true;
				QuoteEscape.ReadOnly = false;
			}
			else
			{
				AllowNewlinesInQuotedFields.TabStop = false;
				AllowNewlinesInQuotedFields.Enabled = false;
				QuoteCharacter.TabStop = false;
				QuoteCharacter.ReadOnly = true;
				QuoteEscape.TabStop = false;
				QuoteEscape.ReadOnly = true;
			}
		}

		private void helpButton_Click(object sender, EventArgs e)
		{
			// Uses the help namespace, navigator and keyword that InitializeComponent registers
			// for this form.
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The designer container is released only on an explicit Dispose, not when disposing
			// is false.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImportTextAdvanced));
			this.QuoteSettings = new System.Windows.Forms.GroupBox();
			this.AllowNewlinesInQuotedFields = new System.Windows.Forms.CheckBox();
			this.QuoteEscape = new System.Windows.Forms.TextBox();
			this.QuoteCharacter = new System.Windows.Forms.TextBox();
			this.QuoteEscapeLabel = new System.Windows.Forms.Label();
			this.QuoteCharacterLabel = new System.Windows.Forms.Label();
			this.HasQuoteCharacter = new System.Windows.Forms.CheckBox();
			this.OKButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.helpButton = new System.Windows.Forms.Button();
			this.SetNumberOfColumnsLabel = new System.Windows.Forms.Label();
			this.SetNumberOfColumns = new System.Windows.Forms.TextBox();
			this.MinimumColumnCountLabel = new System.Windows.Forms.Label();
			this.MinimumColumnCount = new System.Windows.Forms.TextBox();
			this.CommentCharactersLabel = new System.Windows.Forms.Label();
			this.CommentCharacters = new System.Windows.Forms.TextBox();
			this.ColumnNameConcatenation = new System.Windows.Forms.TextBox();
			this.ColumnNameConcatenationLabel = new System.Windows.Forms.Label();
			this.NullValueReplacement = new System.Windows.Forms.GroupBox();
			this.DefaultColumnNaming = new System.Windows.Forms.TextBox();
			this.ColumnNameNullReplacementLable = new System.Windows.Forms.Label();
			this.DefaultColumnPrefixLabel = new System.Windows.Forms.Label();
			this.ReplacementString = new System.Windows.Forms.TextBox();
			this.NullReplacementString = new System.Windows.Forms.RadioButton();
			this.NullReplacementFromLeft = new System.Windows.Forms.RadioButton();
			this.NullReplacementNone = new System.Windows.Forms.RadioButton();
			this.NullValueLabelLabel = new System.Windows.Forms.Label();
			this.NullValueLabel = new System.Windows.Forms.TextBox();
			this.revertButton = new System.Windows.Forms.Button();
			this.FormatGroup = new System.Windows.Forms.GroupBox();
			this.StartReadingRow = new System.Windows.Forms.TextBox();
			this.StartReadingRowLabel = new System.Windows.Forms.Label();
			this.helpProvider = new DxpHelpProvider();
			this.QuoteSettings.SuspendLayout();
			this.NullValueReplacement.SuspendLayout();
			this.FormatGroup.SuspendLayout();
			this.SuspendLayout();
			// 
			// QuoteSettings
			// 
			resources.ApplyResources(this.QuoteSettings, "QuoteSettings");
			this.QuoteSettings.Controls.Add(this.AllowNewlinesInQuotedFields);
			this.QuoteSettings.Controls.Add(this.QuoteEscape);
			this.QuoteSettings.Controls.Add(this.QuoteCharacter);
			this.QuoteSettings.Controls.Add(this.QuoteEscapeLabel);
			this.QuoteSettings.Controls.Add(this.QuoteCharacterLabel);
			this.QuoteSettings.Controls.Add(this.HasQuoteCharacter);
			this.QuoteSettings.Name = "QuoteSettings";
			this.QuoteSettings.TabStop = false;
			// 
			// AllowNewlinesInQuotedFields
			// 
			resources.ApplyResources(this.AllowNewlinesInQuotedFields, "AllowNewlinesInQuotedFields");
			this.AllowNewlinesInQuotedFields.Checked = true;
			this.AllowNewlinesInQuotedFields.CheckState = System.Windows.Forms.CheckState.Checked;
			this.AllowNewlinesInQuotedFields.Name = "AllowNewlinesInQuotedFields";
			this.AllowNewlinesInQuotedFields.UseVisualStyleBackColor = true;
			// 
			// QuoteEscape
			// 
			resources.ApplyResources(this.QuoteEscape, "QuoteEscape");
			this.QuoteEscape.Name = "QuoteEscape";
			// 
			// QuoteCharacter
			// 
			resources.ApplyResources(this.QuoteCharacter, "QuoteCharacter");
			this.QuoteCharacter.Name = "QuoteCharacter";
			// 
			// QuoteEscapeLabel
			// 
			resources.ApplyResources(this.QuoteEscapeLabel, "QuoteEscapeLabel");
			this.QuoteEscapeLabel.Name = "QuoteEscapeLabel";
			// 
			// QuoteCharacterLabel
			// 
			resources.ApplyResources(this.QuoteCharacterLabel, "QuoteCharacterLabel");
			this.QuoteCharacterLabel.Name = "QuoteCharacterLabel";
			// 
			// HasQuoteCharacter
			// 
			resources.ApplyResources(this.HasQuoteCharacter, "HasQuoteCharacter");
			this.HasQuoteCharacter.Checked = true;
			this.HasQuoteCharacter.CheckState = System.Windows.Forms.CheckState.Checked;
			this.HasQuoteCharacter.Name = "HasQuoteCharacter";
			this.HasQuoteCharacter.CheckedChanged += new System.EventHandler(this.HasQuoteCharacter_CheckedChanged);
			// 
			// OKButton
			// 
			resources.ApplyResources(this.OKButton, "OKButton");
			this.OKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OKButton.Name = "OKButton";
			this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
			// 
			// SetNumberOfColumnsLabel
			// 
			resources.ApplyResources(this.SetNumberOfColumnsLabel, "SetNumberOfColumnsLabel");
			this.SetNumberOfColumnsLabel.Name = "SetNumberOfColumnsLabel";
			// 
			// SetNumberOfColumns
			// 
			resources.ApplyResources(this.SetNumberOfColumns, "SetNumberOfColumns");
			this.SetNumberOfColumns.Name = "SetNumberOfColumns";
			// 
			// MinimumColumnCountLabel
			// 
			resources.ApplyResources(this.MinimumColumnCountLabel, "MinimumColumnCountLabel");
			this.MinimumColumnCountLabel.Name = "MinimumColumnCountLabel";
			// 
			// MinimumColumnCount
			// 
			resources.ApplyResources(this.MinimumColumnCount, "MinimumColumnCount");
			this.MinimumColumnCount.Name = "MinimumColumnCount";
			// 
			// CommentCharactersLabel
			// 
			resources.ApplyResources(this.CommentCharactersLabel, "CommentCharactersLabel");
			this.CommentCharactersLabel.Name = "CommentCharactersLabel";
			// 
			// CommentCharacters
			// 
			resources.ApplyResources(this.CommentCharacters, "CommentCharacters");
			this.CommentCharacters.Name = "CommentCharacters";
			// 
			// ColumnNameConcatenation
			// 
			resources.ApplyResources(this.ColumnNameConcatenation, "ColumnNameConcatenation");
			this.ColumnNameConcatenation.Name = "ColumnNameConcatenation";
			// 
			// ColumnNameConcatenationLabel
			// 
			resources.ApplyResources(this.ColumnNameConcatenationLabel, "ColumnNameConcatenationLabel");
			this.ColumnNameConcatenationLabel.Name = "ColumnNameConcatenationLabel";
			// 
			// NullValueReplacement
			// 
			this.NullValueReplacement.Controls.Add(this.DefaultColumnNaming);
			this.NullValueReplacement.Controls.Add(this.ColumnNameConcatenation);
			this.NullValueReplacement.Controls.Add(this.ColumnNameNullReplacementLable);
			this.NullValueReplacement.Controls.Add(this.DefaultColumnPrefixLabel);
			this.NullValueReplacement.Controls.Add(this.ReplacementString);
			this.NullValueReplacement.Controls.Add(this.NullReplacementString);
			this.NullValueReplacement.Controls.Add(this.NullReplacementFromLeft);
			this.NullValueReplacement.Controls.Add(this.ColumnNameConcatenationLabel);
			this.NullValueReplacement.Controls.Add(this.NullReplacementNone);
			resources.ApplyResources(this.NullValueReplacement, "NullValueReplacement");
			this.NullValueReplacement.Name = "NullValueReplacement";
			this.NullValueReplacement.TabStop = false;
			// 
			// DefaultColumnNaming
			// 
			resources.ApplyResources(this.DefaultColumnNaming, "DefaultColumnNaming");
			this.DefaultColumnNaming.Name = "DefaultColumnNaming";
			// 
			// ColumnNameNullReplacementLable
			// 
			resources.ApplyResources(this.ColumnNameNullReplacementLable, "ColumnNameNullReplacementLable");
			this.ColumnNameNullReplacementLable.Name = "ColumnNameNullReplacementLable";
			// 
			// DefaultColumnPrefixLabel
			// 
			resources.ApplyResources(this.DefaultColumnPrefixLabel, "DefaultColumnPrefixLabel");
			this.DefaultColumnPrefixLabel.Name = "DefaultColumnPrefixLabel";
			// 
			// ReplacementString
			// 
			resources.ApplyResources(this.ReplacementString, "ReplacementString");
			this.ReplacementString.Name = "ReplacementString";
			this.ReplacementString.ReadOnly = true;
			this.ReplacementString.TabStop = false;
			// 
			// NullReplacementString
			// 
			resources.ApplyResources(this.NullReplacementString, "NullReplacementString");
			this.NullReplacementString.Name = "NullReplacementString";
			this.NullReplacementString.CheckedChanged += new System.EventHandler(this.NullReplacementString_CheckedChanged);
			// 
			// NullReplacementFromLeft
			// 
			resources.ApplyResources(this.NullReplacementFromLeft, "NullReplacementFromLeft");
			this.NullReplacementFromLeft.Name = "NullReplacementFromLeft";
			// 
			// NullReplacementNone
			// 
			resources.ApplyResources(this.NullReplacementNone, "NullReplacementNone");
			this.NullReplacementNone.Name = "NullReplacementNone";
			// 
			// NullValueLabelLabel
			// 
			resources.ApplyResources(this.NullValueLabelLabel, "NullValueLabelLabel");
			this.NullValueLabelLabel.Name = "NullValueLabelLabel";
			// 
			// NullValueLabel
			// 
			resources.ApplyResources(this.NullValueLabel, "NullValueLabel");
			this.NullValueLabel.Name = "NullValueLabel";
			// 
			// revertButton
			// 
			resources.ApplyResources(this.revertButton, "revertButton");
			this.revertButton.Name = "revertButton";
			this.revertButton.Click += new System.EventHandler(this.revertButton_Click);
			// 
			// FormatGroup
			// 
			this.FormatGroup.Controls.Add(this.CommentCharacters);
			this.FormatGroup.Controls.Add(this.SetNumberOfColumns);
			this.FormatGroup.Controls.Add(this.MinimumColumnCount);
			this.FormatGroup.Controls.Add(this.StartReadingRow);
			this.FormatGroup.Controls.Add(this.NullValueLabel);
			this.FormatGroup.Controls.Add(this.StartReadingRowLabel);
			this.FormatGroup.Controls.Add(this.CommentCharactersLabel);
			this.FormatGroup.Controls.Add(this.NullValueLabelLabel);
			this.FormatGroup.Controls.Add(this.SetNumberOfColumnsLabel);
			this.FormatGroup.Controls.Add(this.MinimumColumnCountLabel);
			resources.ApplyResources(this.FormatGroup, "FormatGroup");
			this.FormatGroup.Name = "FormatGroup";
			this.FormatGroup.TabStop = false;
			// 
			// StartReadingRow
			// 
			resources.ApplyResources(this.StartReadingRow, "StartReadingRow");
			this.StartReadingRow.Name = "StartReadingRow";
			// 
			// StartReadingRowLabel
			// 
			resources.ApplyResources(this.StartReadingRowLabel, "StartReadingRowLabel");
			this.StartReadingRowLabel.Name = "StartReadingRowLabel";
			// 
			// ImportTextAdvanced
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			this.AcceptButton = this.OKButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.FormatGroup);
			this.Controls.Add(this.revertButton);
			this.Controls.Add(this.NullValueReplacement);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.OKButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.QuoteSettings);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ImportTextAdvanced";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.QuoteSettings.ResumeLayout(false);
			this.QuoteSettings.PerformLayout();
			this.NullValueReplacement.ResumeLayout(false);
			this.NullValueReplacement.PerformLayout();
			this.FormatGroup.ResumeLayout(false);
			this.FormatGroup.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
