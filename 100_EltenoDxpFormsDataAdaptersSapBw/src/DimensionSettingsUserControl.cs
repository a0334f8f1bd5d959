namespace Elteno.Dxp.Forms.Data.Adapters.SapBw
{
	using Elteno.Dxp.Application.Extension;
	using Elteno.Dxp.Data.Adapters.Mdolap;
	using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;
	using Elteno.Dxp.Data.Adapters.SapBw;
	using Elteno.Dxp.Forms.Data.Adapters.SapBw.Configurations;
	using Elteno.Dxp.Forms.Data.Adapters.SapBw.Properties;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Linq;
	using System.Windows.Forms;

	/// <summary>
	/// This class is responsible for everything related to display format and its UI controls.
	/// </summary>
	/// <remarks>
	/// This class performes no update of the main model, <see cref="DimensionSettings"/>. That responsibility lies with the adapter.
	/// </remarks>
	internal sealed class DimensionSettingsUserControl : UserControl
	{
		private readonly SapBwDimensionSettingsPromptModel model;
		private readonly bool attributesDropDownHasItems;
		private readonly Font defaultCustomValueDisplayFormatTextBoxFont;
		private bool updatingProgrammatically;
		private AttributeValueDisplayFormat latestAttributeFormat;
		private CustomValueDisplayFormat latestCustomFormat;

		private IContainer components;
		private ComboBox StandardValueDisplayFormatComboBox;
		private RadioButton StandardValueDisplayFormatRadioButton;
		private RadioButton AttributeValueDisplayFormatRadioButton;
		private ComboBox AttributeValueDisplayFormatComboBox;
		private RadioButton CustomValueDisplayFormatRadioButton;
		private TextBox CustomValueDisplayFormatTextBox;
		private Button EditCustomValueDisplayFormatButton;
		private ErrorProvider errorProvider;

		/// <summary>
		/// This class represents a standard choice, such as 'Key', 'Text', 'KeyText', etc. and how its presented in the combo box.
		/// </summary>
		private class ValueDisplayFormatDropDownItem
		{
			private readonly string displayString;

			internal ValueDisplayFormatDropDownItem(ValueDisplayOption option)
			{
				this.displayString = DimensionSettingsUserControl.ValueDisplayFormatDropDownItem.ToResourceString(option);

				this.DisplayFormat = new StandardValueDisplayFormat(option);
			}

			internal ValueDisplayFormatDropDownItem(MdolapMemberPropertyMetadata displayAttribute)
			{
				// This logic should probably be handled in the core in case users of that API should also want it but that isn't the case so do it here.
				this.displayString = string.IsNullOrWhiteSpace(displayAttribute.Caption) ? displayAttribute.UniqueIdentifier : displayAttribute.Caption;

				// This represents an attribute
				this.DisplayFormat = new AttributeValueDisplayFormat(displayAttribute);
			}

			internal ValueDisplayFormat DisplayFormat { get; }

			public override string ToString()
			{
				return this.displayString;
			}

			/// <summary>
			/// This method mostly exist since the enums currently don't use resource names
			/// but the values themselves which I think is bad since they're visible outside
			/// the API but can't be localized. Even though we don't have time for a full
			/// UI localization we'd like to at least localize these values.
			/// </summary>
			/// <param name="option">The option to transform.</param>
			/// <returns></returns>
			/// <exception cref="ArgumentOutOfRangeException">Thrown if the input is not represented by a resource.</exception>
			private static string ToResourceString(ValueDisplayOption option)
			{
				switch (option)
				{
					case ValueDisplayOption.Key: return Resources.ValueDisplayOption_Key;
					case ValueDisplayOption.Text: return Resources.ValueDisplayOption_Text;
					case ValueDisplayOption.KeyText: return Resources.ValueDisplayOption_KeyText;
					case ValueDisplayOption.TextKey: return Resources.ValueDisplayOption_TextKey;
					default: throw new ArgumentOutOfRangeException(nameof(option), option, "The option has no localized resource.");
				}
			}
		}

		/// <summary>
		/// This constructor initializes the whole UI, both what's visible and what's behind the scene to match the current model,
		/// <see cref="DimensionSettingsUserControl.model"/>.
		/// </summary>
		/// <param name="model">The model used throughout this UI class.</param>
		public DimensionSettingsUserControl(SapBwDimensionSettingsPromptModel model) : this()
		{
			this.model = model;

			// Raised for the whole constructor so that setting radio buttons and combo box indexes
			// below does not run the change handlers, which would write to the model and toggle
			// controls before the UI is fully built. It is cleared near the end, and
			// EnableOrDisableControls runs once afterwards.
			this.updatingProgrammatically = true;

			// Captured before anything can switch the text box to italics, so the empty-format
			// indication can later be undone by restoring this exact font.
			this.defaultCustomValueDisplayFormatTextBoxFont = this.CustomValueDisplayFormatTextBox.Font;

			// Prepare the list of standard options
			List<ValueDisplayFormatDropDownItem> standards = Enum.GetValues(typeof(ValueDisplayOption)).Cast<ValueDisplayOption>().Select(option => new ValueDisplayFormatDropDownItem(option)).ToList();

			this.StandardValueDisplayFormatComboBox.Items.AddRange(standards.ToArray());

			// Prepare the list of attributes
			var attributes = this.model.MemberProperties.Select(displayAttribute => new ValueDisplayFormatDropDownItem(displayAttribute)).ToList();

			this.AttributeValueDisplayFormatComboBox.Items.AddRange(attributes.ToArray());

			this.attributesDropDownHasItems = attributes.Count > 0;

			// Set up the UI to what the current model state represents
			ValueDisplayFormat selectedDisplayFormat = this.model.ValueDisplayFormat ?? new ValueDisplayFormatDropDownItem(ValueDisplayOption.Text).DisplayFormat;

			if (selectedDisplayFormat is StandardValueDisplayFormat)
			{
				this.StandardValueDisplayFormatRadioButton.Checked = true;
				// FindIndex depends on StandardValueDisplayFormat equality. If no standard item
				// matches, the index is -1 and the combo box shows nothing.
				this.StandardValueDisplayFormatComboBox.SelectedIndex = standards.FindIndex(i => i.DisplayFormat.Equals(selectedDisplayFormat));
				// The attribute combo box is preselected even though another option is active, so
				// switching to the attribute radio button later has an item to apply. With no
				// attributes it is left at -1.
				this.AttributeValueDisplayFormatComboBox.SelectedIndex = this.attributesDropDownHasItems ? 0 : -1;
			}
			else if (selectedDisplayFormat is AttributeValueDisplayFormat attributeFormat)
			{
				this.AttributeValueDisplayFormatRadioButton.Checked = true;
				// Index 0 is preselected so that checking the standard radio button later always
				// finds a SelectedItem. Its checked handler casts SelectedItem without a null
				// check.
				this.StandardValueDisplayFormatComboBox.SelectedIndex = 0;

				if (attributeFormat.Invalid)
				{
					// A stored invalid format is rebuilt against the current metadata. If it is
					// valid now, the rebuilt copy replaces the stored one in the model.
					this.latestAttributeFormat = attributeFormat.Remake(this.model.Metadata, out string errors);

					// this can only happen if you use a saved whitespace string which I have no idea how that'd be possible but sure.
					if (this.latestAttributeFormat.Invalid)
					{
						// With nothing that matches, the combo box is cleared and only the error
						// icon explains why. The model keeps the invalid format.
						this.AttributeValueDisplayFormatComboBox.SelectedIndex = -1;

						// set previus error string in the user control to the current error
						this.errorProvider.SetError(this.AttributeValueDisplayFormatComboBox, errors);
					}
					else
					{
						// Since it can be remade to a valid format we don't need to show the error string
						this.AttributeValueDisplayFormatComboBox.SelectedIndex = attributes.FindIndex(i => i.DisplayFormat.Equals(this.latestAttributeFormat));

						// This writes to the model even though updatingProgrammatically is set.
						// Only the event handlers are suppressed, and the repaired format has to
						// reach the model.
						this.model.ValueDisplayFormat = this.latestAttributeFormat;
					}
				}
				else
				{
					this.latestAttributeFormat = attributeFormat;

					this.AttributeValueDisplayFormatComboBox.SelectedIndex = attributes.FindIndex(i => i.DisplayFormat.Equals(attributeFormat));
				}
			}
			else if (selectedDisplayFormat is CustomValueDisplayFormat customFormat)
			{
				this.CustomValueDisplayFormatRadioButton.Checked = true;
				this.StandardValueDisplayFormatComboBox.SelectedIndex = 0;
				this.AttributeValueDisplayFormatComboBox.SelectedIndex = this.attributesDropDownHasItems ? 0 : -1;

				// The stored text is shown first. It may be replaced below by the empty indication
				// when it is null or empty.
				this.CustomValueDisplayFormatTextBox.Text = customFormat.FormatString;

				if (customFormat.Invalid)
				{
					this.latestCustomFormat = customFormat.Remake(this.model.Metadata, out IList<string> errors);

					// Whitespace is an invalid format, but it would fit in the text box so we need to set it as latest custom
					if (this.latestCustomFormat.Invalid)
					{
						// Handle the empty custom format issue here, which also would be considered invalid.
						if (string.IsNullOrEmpty(customFormat.FormatString))
						{
							// An empty string shows the italic placeholder instead of a blank box.
							// A whitespace-only string is kept as is and only the error is shown.
							this.SetEmptyCustomFormatIndication();
						}

						this.SetCustomFormatError(errors);
					}
					else
					{
						this.model.ValueDisplayFormat = this.latestCustomFormat;
					}
				}
				else
				{
					this.latestCustomFormat = customFormat;
				}
			}
			else
			{
				// Any other ValueDisplayFormat subtype has no radio button to represent it, so
				// construction fails rather than show a misleading state.
				throw new InvalidOperationException(selectedDisplayFormat.GetType().Name + " is not implemented");
			}

			this.updatingProgrammatically = false;
			this.EnableOrDisableControls();
		}

		/// <summary>
		/// Initializes the components and centers the error provider horizontally next to the combo box's arrow button.
		/// </summary>
		private DimensionSettingsUserControl()
		{
			this.InitializeComponent();

			int errorIconWidth = this.errorProvider.Icon.Width;

			// center the error provider horizontally next to combo box's arrow button
			int iconPadding = this.errorProvider.GetIconPadding(this.CustomValueDisplayFormatTextBox);

			// The padding is negative, so the icon is pulled back over the control's right edge.
			// With an icon width of 16 and a padding of 0, the padding becomes -16.
			this.errorProvider.SetIconPadding(this.CustomValueDisplayFormatTextBox, -(iconPadding + errorIconWidth));

			iconPadding = this.errorProvider.GetIconPadding(this.AttributeValueDisplayFormatComboBox);

			// The padding is twice the icon width because the combo box's arrow button also
			// occupies the right edge. An icon width of 16 gives a padding of -32.
			this.errorProvider.SetIconPadding(this.AttributeValueDisplayFormatComboBox, -(iconPadding + (2 * errorIconWidth)));
		}

		private void EnableOrDisableControls()
		{
			// Don't do this if this class is in the middle of a batch update.
			if (this.updatingProgrammatically)
			{
				return;
			}

			this.StandardValueDisplayFormatComboBox.Enabled = this.StandardValueDisplayFormatRadioButton.Checked;
			// With no attributes the attribute radio button can never be chosen, which keeps the
			// -1 index of the empty combo box out of reach.
			this.AttributeValueDisplayFormatRadioButton.Enabled = this.attributesDropDownHasItems;
			this.AttributeValueDisplayFormatComboBox.Enabled = this.attributesDropDownHasItems && this.AttributeValueDisplayFormatRadioButton.Checked;
			this.CustomValueDisplayFormatTextBox.Enabled = this.CustomValueDisplayFormatRadioButton.Checked;
			this.EditCustomValueDisplayFormatButton.Enabled = this.CustomValueDisplayFormatRadioButton.Checked;
		}

		/// <summary>
		/// Checked change event for the display format drop-down for standard options.
		/// </summary>
		/// <param name="sender">The sender of the event. This parameter is not used.</param>
		/// <param name="e">The state of the sender. This parameter is not used.</param>
		private void StandardValueDisplayFormatRadioButtonCheckedChanged(object sender, EventArgs e)
		{
			// Don't do this if this class is in the middle of a batch update OR
			// we're toggling the radio button (like getting uncheckecd) which would be the same as setting the
			// StandardValuePresentationComboBox's index changed if standard drop down item would be selected.
			if (!this.updatingProgrammatically && this.StandardValueDisplayFormatRadioButton.Checked)
			{
				// The cast assumes SelectedItem is set. The constructor always sets a standard
				// index of 0 or higher unless FindIndex found no match.
				ValueDisplayFormat format = ((ValueDisplayFormatDropDownItem)this.StandardValueDisplayFormatComboBox.SelectedItem).DisplayFormat;

				this.model.ValueDisplayFormat = format;

				// Only one option is active at a time, so errors left on the other two controls
				// are cleared.
				this.errorProvider.SetError(this.AttributeValueDisplayFormatComboBox, string.Empty);
				this.errorProvider.SetError(this.CustomValueDisplayFormatTextBox, string.Empty);

				// Remove indication if any
				this.ResetEmptyCustomFormatIndicationIfNeeded();

				this.EnableOrDisableControls();
			}
		}

		/// <summary>
		/// Index changed for the display format drop-down for standard options.
		/// </summary>
		/// <param name="sender">The sender of the event. This parameter is not used.</param>
		/// <param name="e">The state of the sender. This parameter is not used.</param>
		/// <remarks>
		/// The check for <code><see cref="DimensionSettingsUserControl.StandardValueDisplayFormatRadioButton"/>.Checked</code> is not
		/// done since this event will only fire when there's a standard option as the selected item,
		/// if this method would make the <see cref="DimensionSettingsUserControl.StandardValueDisplayFormatRadioButton"/> checked
		/// which implies that the <see cref="DimensionSettingsUserControl.AttributeValueDisplayFormatRadioButton"/> and
		/// <see cref="DimensionSettingsUserControl.CustomValueDisplayFormatRadioButton"/> are unchecked it would only be
		/// overhead since the UI wouldn't change anything. Besides that,
		/// <see cref="DimensionSettingsUserControl.EnableOrDisableControls"/> is connected to the
		/// checked change of <see cref="DimensionSettingsUserControl.StandardValueDisplayFormatRadioButton"/>.
		/// </remarks>
		private void StandardValueDisplayFormatComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			// Don't do this if this class is in the middle of a batch update
			if (this.updatingProgrammatically)
			{
				return;
			}

			ValueDisplayFormat format = ((ValueDisplayFormatDropDownItem)this.StandardValueDisplayFormatComboBox.SelectedItem).DisplayFormat;

			this.model.ValueDisplayFormat = format;

			this.errorProvider.SetError(this.AttributeValueDisplayFormatComboBox, string.Empty);
			this.errorProvider.SetError(this.CustomValueDisplayFormatTextBox, string.Empty);
		}


		/// <summary>
		/// Checked change event for the display format drop-down for attributes.
		/// </summary>
		/// <param name="sender">The sender of the event. This parameter is not used.</param>
		/// <param name="e">The state of the sender. This parameter is not used.</param>
		private void AttributeValueDisplayFormatRadioButtonCheckedChanged(object sender, EventArgs e)
		{
			// Don't do this if this class is in the middle of a batch update OR
			// we're toggling the radio button (like getting unchecked) which would be the same as setting the
			// AttributePresentationComboBox's index changed if attribute drop down item would be selected.
			if (!this.updatingProgrammatically && this.AttributeValueDisplayFormatRadioButton.Checked)
			{
				// The combo box item is preferred. Its format is stored as latest so that
				// returning to this option restores the same choice.
				if (this.AttributeValueDisplayFormatComboBox.SelectedItem is ValueDisplayFormatDropDownItem format)
				{
					this.model.ValueDisplayFormat = this.latestAttributeFormat = (AttributeValueDisplayFormat)format.DisplayFormat;
				}
				else if (this.latestAttributeFormat != null)
				{
					// With no selection, which happens after the constructor cleared an unmatched
					// attribute, the last format is rebuilt against the metadata and its errors
					// are shown only if it is still invalid.
					this.latestAttributeFormat = this.latestAttributeFormat.Remake(this.model.Metadata, out string errors);

					this.errorProvider.SetError(this.AttributeValueDisplayFormatComboBox, this.latestAttributeFormat.Invalid ? errors : string.Empty);

					this.model.ValueDisplayFormat = this.latestAttributeFormat;
				}
				else
				{
					// no latest attribute format to fall back to.
					this.model.ValueDisplayFormat = this.latestAttributeFormat;
				}

				this.errorProvider.SetError(this.CustomValueDisplayFormatTextBox, string.Empty);

				// Remove indication if any
				this.ResetEmptyCustomFormatIndicationIfNeeded();

				this.EnableOrDisableControls();
			}
		}

		/// <summary>
		/// Index changed for the display format drop-down for attributes.
		/// </summary>
		/// <param name="sender">The sender of the event. This parameter is not used.</param>
		/// <param name="e">The state of the sender. This parameter is not used.</param>
		/// <remarks>
		/// The check for <code><see cref="DimensionSettingsUserControl.AttributeValueDisplayFormatRadioButton"/>.Checked</code> is not
		/// done since this event will only fire when there's a standard option as the selected item,
		/// if this method would make the <see cref="DimensionSettingsUserControl.AttributeValueDisplayFormatRadioButton"/> checked
		/// which implies that the <see cref="DimensionSettingsUserControl.StandardValueDisplayFormatRadioButton"/> and
		/// <see cref="DimensionSettingsUserControl.CustomValueDisplayFormatRadioButton"/> are unchecked it would only be
		/// overhead since the UI wouldn't change anything. Besides that,
		/// <see cref="DimensionSettingsUserControl.EnableOrDisableControls"/> is connected to the
		/// checked change of <see cref="DimensionSettingsUserControl.AttributeValueDisplayFormatRadioButton"/>.
		/// </remarks>
		private void AttributeValueDisplayFormatComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			// Don't do this if this class is in the middle of a batch update
			if (this.updatingProgrammatically)
			{
				return;
			}

			if (!(this.AttributeValueDisplayFormatComboBox.SelectedItem is ValueDisplayFormatDropDownItem format))
			{
				// Can happen if there are no attributes and the user clicks the drop down.
				return;
			}

			// Add the selected format with its latest settings to the elteno library item.
			this.model.ValueDisplayFormat = this.latestAttributeFormat = (AttributeValueDisplayFormat)format.DisplayFormat;

			this.errorProvider.SetError(this.AttributeValueDisplayFormatComboBox, string.Empty);
			this.errorProvider.SetError(this.CustomValueDisplayFormatTextBox, string.Empty);
		}

		/// <summary>
		/// Checked changed event for the custom display format value presentation.
		/// </summary>
		/// <param name="sender">The sender of the event. This parameter is not used.</param>
		/// <param name="e">The state of the sender. This parameter is not used.</param>
		private void CustomValueDisplayFormatRadioButtonCheckedChanged(object sender, EventArgs e)
		{
			// Don't do this if this class is in the middle of a batch update OR
			// the radio button is not checked (which it would be when the standard or attribute radio buttons are checked)
			if (this.updatingProgrammatically || !this.CustomValueDisplayFormatRadioButton.Checked)
			{
				return;
			}

			// Blank text is replaced by the placeholder resource string. The next check then tests
			// for that placeholder instead of the raw blank.
			if (string.IsNullOrWhiteSpace(this.CustomValueDisplayFormatTextBox.Text))
			{
				this.SetEmptyCustomFormatIndication();
			}

			if (this.CustomValueDisplayFormatTextBox.Text == Elteno.Dxp.Forms.Data.Adapters.SapBw.Properties.Resources.EmpyCustomValueDisplayFormatIndication)
			{
				// The placeholder stands for an empty format. It is built from string.Empty, and
				// its errors are discarded, so no error icon is shown for it.
				this.model.ValueDisplayFormat = this.latestCustomFormat = CustomValueDisplayFormat.Make(string.Empty, this.model.Metadata, out IList<string> _);
			}
			else
			{
				// The last custom format is rebuilt against the current metadata, so a format that
				// has become valid or invalid since is reflected both in the model and in the
				// error icon.
				this.model.ValueDisplayFormat = this.latestCustomFormat = this.latestCustomFormat.Remake(this.model.Metadata, out IList<string> errors);

				if (this.latestCustomFormat.Invalid)
				{
					this.SetCustomFormatError(errors);
				}
				else
				{
					this.errorProvider.SetError(this.CustomValueDisplayFormatTextBox, string.Empty);
				}
			}

			this.errorProvider.SetError(this.AttributeValueDisplayFormatComboBox, string.Empty);

			this.EnableOrDisableControls();
		}

		/// <summary>
		/// Click event handler for the edit button for the custom display format value presentation.
		/// </summary>
		/// <param name="sender">The sender of the event. This parameter is not used.</param>
		/// <param name="e">The state of the sender. This parameter is not used.</param>
		private void EditCustomValueDisplayFormatButtonClick(object sender, EventArgs e)
		{
			// The dialog edits a copy of the format. Nothing changes unless it returns OK.
			using (var dialog = new CustomDisplayValueFormatDialog(this.latestCustomFormat, this.model.MemberProperties, this.model.Metadata))
			{
				if (dialog.ShowDialog(this.FindForm()) == DialogResult.OK)
				{
					this.model.ValueDisplayFormat = this.latestCustomFormat = dialog.DisplayFormat;

					// Suppresses handlers while the text and font are replaced, so the dialog's
					// result is not reprocessed through change events.
					this.updatingProgrammatically = true;

					this.CustomValueDisplayFormatTextBox.Text = this.latestCustomFormat.FormatString;

					// Make sure we don't have any empty value indication
					this.CustomValueDisplayFormatTextBox.Font = this.defaultCustomValueDisplayFormatTextBoxFont;
					this.errorProvider.SetError(this.CustomValueDisplayFormatTextBox, string.Empty);

					this.updatingProgrammatically = false;
				}
			}
		}

		/// <summary>
		/// Indicate the the custom format value is empty by showing some UI representation.
		/// </summary>
		private void SetEmptyCustomFormatIndication()
		{
			// Only change UI
			this.CustomValueDisplayFormatTextBox.Text = Elteno.Dxp.Forms.Data.Adapters.SapBw.Properties.Resources.EmpyCustomValueDisplayFormatIndication;
			// The italic font is derived from the current font. The original font is restored from
			// defaultCustomValueDisplayFormatTextBoxFont, never from this one.
			this.CustomValueDisplayFormatTextBox.Font = new Font(this.CustomValueDisplayFormatTextBox.Font, FontStyle.Italic);
		}

		/// <summary>
		/// Removes the indication of an empty custom format based on UI, if needed.
		/// </summary>
		private void ResetEmptyCustomFormatIndicationIfNeeded()
		{
			// The placeholder is recognised only by exact text equality with the resource string.
			// Any other text, including a real format, is left untouched.
			if (this.CustomValueDisplayFormatTextBox.Text != Elteno.Dxp.Forms.Data.Adapters.SapBw.Properties.Resources.EmpyCustomValueDisplayFormatIndication)
			{
				return;
			}

			this.CustomValueDisplayFormatTextBox.Text = string.Empty;
			this.CustomValueDisplayFormatTextBox.Font = this.defaultCustomValueDisplayFormatTextBoxFont;
		}

		private void SetCustomFormatError(IList<string> errorMessages)
		{
			// A null error list clears the error icon. Otherwise each message goes on its own line
			// in the tooltip.
			this.errorProvider.SetError(this.CustomValueDisplayFormatTextBox, errorMessages == null ? string.Empty : string.Join(Environment.NewLine, errorMessages));
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(DimensionSettingsUserControl));
			this.StandardValueDisplayFormatComboBox = new ComboBox();
			this.StandardValueDisplayFormatRadioButton = new RadioButton();
			this.AttributeValueDisplayFormatRadioButton = new RadioButton();
			this.AttributeValueDisplayFormatComboBox = new ComboBox();
			this.CustomValueDisplayFormatRadioButton = new RadioButton();
			this.CustomValueDisplayFormatTextBox = new TextBox();
			this.EditCustomValueDisplayFormatButton = new Button();
			this.errorProvider = new ErrorProvider(this.components);
			Label valuePresentationLabel = new Label();
			((ISupportInitialize)this.errorProvider).BeginInit();
			this.SuspendLayout();
			// 
			// valuePresentationLabel
			// 
			resources.ApplyResources(valuePresentationLabel, "valuePresentationLabel");
			valuePresentationLabel.Name = "valuePresentationLabel";
			// 
			// StandardValueDisplayFormatComboBox
			// 
			resources.ApplyResources(this.StandardValueDisplayFormatComboBox, "StandardValueDisplayFormatComboBox");
			this.StandardValueDisplayFormatComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.StandardValueDisplayFormatComboBox.FormattingEnabled = true;
			this.StandardValueDisplayFormatComboBox.Name = "StandardValueDisplayFormatComboBox";
			this.StandardValueDisplayFormatComboBox.SelectedIndexChanged += new EventHandler(this.StandardValueDisplayFormatComboBoxSelectedIndexChanged);
			// 
			// StandardValueDisplayFormatRadioButton
			// 
			resources.ApplyResources(this.StandardValueDisplayFormatRadioButton, "StandardValueDisplayFormatRadioButton");
			this.StandardValueDisplayFormatRadioButton.Name = "StandardValueDisplayFormatRadioButton";
			this.StandardValueDisplayFormatRadioButton.TabStop = true;
			this.StandardValueDisplayFormatRadioButton.UseVisualStyleBackColor = true;
			this.StandardValueDisplayFormatRadioButton.CheckedChanged += new EventHandler(this.StandardValueDisplayFormatRadioButtonCheckedChanged);
			// 
			// AttributeValueDisplayFormatRadioButton
			// 
			resources.ApplyResources(this.AttributeValueDisplayFormatRadioButton, "AttributeValueDisplayFormatRadioButton");
			this.AttributeValueDisplayFormatRadioButton.Name = "AttributeValueDisplayFormatRadioButton";
			this.AttributeValueDisplayFormatRadioButton.TabStop = true;
			this.AttributeValueDisplayFormatRadioButton.UseVisualStyleBackColor = true;
			this.AttributeValueDisplayFormatRadioButton.CheckedChanged += new EventHandler(this.AttributeValueDisplayFormatRadioButtonCheckedChanged);
			// 
			// AttributeValueDisplayFormatComboBox
			// 
			resources.ApplyResources(this.AttributeValueDisplayFormatComboBox, "AttributeValueDisplayFormatComboBox");
			this.AttributeValueDisplayFormatComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.AttributeValueDisplayFormatComboBox.FormattingEnabled = true;
			this.AttributeValueDisplayFormatComboBox.Name = "AttributeValueDisplayFormatComboBox";
			this.AttributeValueDisplayFormatComboBox.SelectedIndexChanged += new EventHandler(this.AttributeValueDisplayFormatComboBoxSelectedIndexChanged);
			// 
			// CustomValueDisplayFormatRadioButton
			// 
			resources.ApplyResources(this.CustomValueDisplayFormatRadioButton, "CustomValueDisplayFormatRadioButton");
			this.CustomValueDisplayFormatRadioButton.Name = "CustomValueDisplayFormatRadioButton";
			this.CustomValueDisplayFormatRadioButton.TabStop = true;
			this.CustomValueDisplayFormatRadioButton.UseVisualStyleBackColor = true;
			this.CustomValueDisplayFormatRadioButton.CheckedChanged += new EventHandler(this.CustomValueDisplayFormatRadioButtonCheckedChanged);
			// 
			// CustomValueDisplayFormatTextBox
			// 
			resources.ApplyResources(this.CustomValueDisplayFormatTextBox, "CustomValueDisplayFormatTextBox");
			this.CustomValueDisplayFormatTextBox.Name = "CustomValueDisplayFormatTextBox";
			this.CustomValueDisplayFormatTextBox.ReadOnly = true;
			// 
			// EditCustomValueDisplayFormatButton
			// 
			resources.ApplyResources(this.EditCustomValueDisplayFormatButton, "EditCustomValueDisplayFormatButton");
			this.EditCustomValueDisplayFormatButton.Name = "EditCustomValueDisplayFormatButton";
			this.EditCustomValueDisplayFormatButton.UseVisualStyleBackColor = true;
			this.EditCustomValueDisplayFormatButton.Click += new EventHandler(this.EditCustomValueDisplayFormatButtonClick);
			// 
			// errorProvider
			// 
			this.errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
			this.errorProvider.ContainerControl = this;
			// 
			// DimensionSettingsUserControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.EditCustomValueDisplayFormatButton);
			this.Controls.Add(this.CustomValueDisplayFormatTextBox);
			this.Controls.Add(this.CustomValueDisplayFormatRadioButton);
			this.Controls.Add(this.AttributeValueDisplayFormatComboBox);
			this.Controls.Add(this.AttributeValueDisplayFormatRadioButton);
			this.Controls.Add(this.StandardValueDisplayFormatRadioButton);
			this.Controls.Add(this.StandardValueDisplayFormatComboBox);
			this.Controls.Add(valuePresentationLabel);
			this.Name = "DimensionSettingsUserControl";
			((ISupportInitialize)this.errorProvider).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}

	/// <summary>
	/// A helper class that represents this add-in.
	/// </summary>
	internal class FormsAddIn : AddIn
	{
		/// <summary>
		/// Registers the models with their respective views. Notice that each model doesn't need its view in order to work but
		/// it needs to be provided in the core for full support.
		/// </summary>
		protected override void RegisterViews(ViewRegistrar registrar)
		{
			base.RegisterViews(registrar);
			// Each model type maps to the view built for it: the connection model to a Form, and
			// the two prompt models to Controls.
			registrar.Register(typeof(Form), typeof(SapBwAdapterViewModel), typeof(SapBwConnectionDialog));
			registrar.Register(typeof(Control), typeof(SapBwVariableSettingsPromptModel), typeof(VariableSettingsUserControl));
			registrar.Register(typeof(Control), typeof(SapBwDimensionSettingsPromptModel), typeof(DimensionSettingsUserControl));
		}

		/// <summary>
		/// Registers this application element with the general preference functionality in the application's preference dialog.
		/// </summary>
		/// <param name="registrar">The registrar.</param>
		protected override void RegisterPreferences(PreferenceRegistrar registrar)
		{
			base.RegisterPreferences(registrar);
			// Makes the list of recently used servers a preference that is saved with the
			// application's preferences.
			registrar.Register<MostRecentSapBwServers>();
		}
	}
}
