/*
 * Dialog that lets the user pick one of the supplied prompt definitions, choose a prompt type that
 * definition offers, set minimum and maximum selection counts and a description. On OK it builds a
 * mutable copy, which callers read through PromptDefinition. The constructor fills the definition
 * list, applies an optional maximum count limit and, when editing, preloads the stored values.
 * Choosing a definition rebinds the prompt type list, and PromptTypeSelectedValueChanged then
 * resets and enables the count fields. The two count handlers keep the minimum at or below a
 * non-zero maximum.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Data.Access
{
	/// <summary>
	/// This class is not really designed to be reusable as a general editor for prompt definitions.
	/// It is very specific for the situation where it is used. 
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class AddEditPromptDialog : Form
	{
		/// <summary>
		/// True only when the constructor gets a positive limit; it decides whether the info icon
		/// column is shown for InValues.
		/// </summary>
		private readonly bool hasMaxSelectionLimit;
		/// <summary>
		/// Stays null until OK is pressed with a definition selected.
		/// </summary>
		private MutablePromptDefinition promptDefinition;

		private IContainer components;
		private Button okButton;
		private Button cancelButton;
		private Button helpButton;
		private DxpHelpProvider helpProvider;
		private ComboBox promptTypeComboBox;
		private NumericUpDown minSelectionsUpDown;
		private Application.MultilineTextbox descriptionTextBox;
		private VirtualComboBox promptComboBox;
		private ZeroAsEmptyStringNumericUpDown maxSelectionsUpDown;
		private PictureBox maxSelectionsIcon;
		private TableLayoutPanel maxSelectionsTableLayoutPanel;
		private ToolTipWithProvider toolTipWithProvider;

		public AddEditPromptDialog(IReadOnlyList<PromptDefinition> availableDefinitions, int maxSelectionLimit)
			: this(availableDefinitions, maxSelectionLimit, null) {
		}

		public AddEditPromptDialog(IReadOnlyList<PromptDefinition> availableDefinitions, int maxSelectionLimit, MutablePromptDefinition promptDefinition)
			: this() {
			// Runs before the prompt type is set, because choosing a definition rebinds
			// promptTypeComboBox through SelectedPromptChanged.
			SetAvailablePromptDefinitions(availableDefinitions, promptDefinition);
			if (maxSelectionLimit > 0) {
				hasMaxSelectionLimit = true;
				// Caps the up-down, so with a limit of 50 the user cannot enter 51.
				maxSelectionsUpDown.Maximum = maxSelectionLimit;
				var message = Localization.Format(Resources.AddEditPromptDialog_MaxInValuesLimitToolTip, maxSelectionLimit);
				toolTipWithProvider.Control = maxSelectionsIcon;
				// The lambda captures the formatted message, so the tooltip text is fixed for the
				// dialog's lifetime.
				toolTipWithProvider.ProvideToolTip += (sender, args) => { args.Tooltip = message; };
			}

			if (promptDefinition == null) {
				Text = Resources.AddEditPromptDialog_NewTitle;
				// Load the first item
				promptComboBox.SelectedIndex = 0;
			} else {
				Text = Resources.AddEditPromptDialog_EditTitle;
				promptTypeComboBox.SelectedValue = promptDefinition.SelectedPromptType;
				if (promptDefinition.SelectedPromptType == PromptType.InValues) {
					// The up-down's minimum is 1, so a stored count of 0 is shown as 1.
					minSelectionsUpDown.Value = Math.Max(promptDefinition.MinSelectionCount, 1);
					var maxSelectionCount = promptDefinition.MaxSelectionCount.GetValueOrDefault();
					// Clamps an over-limit stored value, e.g. stored 80 with limit 50 becomes 50,
					// since a NumericUpDown rejects a Value above its Maximum with an exception.
					if (maxSelectionLimit > 0 && maxSelectionCount > maxSelectionLimit) maxSelectionCount = maxSelectionLimit;
					maxSelectionsUpDown.Value = maxSelectionCount;
				}
				descriptionTextBox.Text = promptDefinition.Description;
			}
		}

		/// <summary>
		/// Binds SelectedValue to each list item's PromptType property, which every handler casts
		/// to PromptType.
		/// </summary>
		private AddEditPromptDialog() {
			InitializeComponent();
			maxSelectionsIcon.Image = Forms.SharedComponents.Properties.Resources.Information_16x16;
			promptTypeComboBox.ValueMember = "PromptType";
			promptTypeComboBox.DisplayMember = "DisplayName";
		}

		public MutablePromptDefinition PromptDefinition
		{
			get { return promptDefinition; }
		}

		private void SetAvailablePromptDefinitions(IReadOnlyList<PromptDefinition> availableDefinitions, MutablePromptDefinition selectedItem)
		{
			var promptDefinitionItems = availableDefinitions.Select(p => new PromptDefinitionItem(p)); 
			promptComboBox.Items = new VirtualComboBoxItemCollection(promptDefinitionItems);
			if (selectedItem != null) {
				// Give the benefit of a doubt that PromptDefinitions with the same InternalKey and PropertyRelationPath are considered matching PromptDefinitions
				Predicate<PromptDefinition> isMatchingDefinition = p => p.InternalKey == selectedItem.InternalKey && p.RelationPath.SequenceEqual(selectedItem.RelationPath); 
				// Items are found by InternalKey and relation path rather than by reference,
				// because the edited definition is a mutable copy.
				var index = promptComboBox.Items.FindIndex(p => isMatchingDefinition(((PromptDefinitionItem)p).PromptDefinition));
				promptComboBox.SelectedIndex = index;
			}
		}

		/// <summary>
		/// Snapshots the current type and counts before DataSource is reassigned, because rebinding
		/// fires PromptTypeSelectedValueChanged, which resets the counts. If the new definition
		/// still offers the old type, the type and counts are restored; otherwise the first type is
		/// chosen.
		/// </summary>
		private void SelectedPromptChanged(object sender, EventArgs e) {
			// Load up the PromptTypes for the prompt definition
			var promptDefinitionItem  = (PromptDefinitionItem)promptComboBox.SelectedItem;
			if (promptDefinitionItem == null) {
				okButton.Enabled = false;
				return;
			}
			
			// Set before rebinding; PromptTypeSelectedValueChanged sets it again for the new
			// selection.
			okButton.Enabled = promptTypeComboBox.SelectedValue != null;
			var definition = promptDefinitionItem.PromptDefinition;
			var promptTypeList = definition.PromptTypes.Select(p => new PromptTypeListItem(p)).ToList();
			var promptTypeSelectedValue = (PromptType?)promptTypeComboBox.SelectedValue;
			var minSelections = minSelectionsUpDown.Value;
			var maxSelections = maxSelectionsUpDown.Value;
			promptTypeComboBox.DataSource = promptTypeList;
			
			// Try to restore the selected prompt type
			if (promptTypeSelectedValue.HasValue && definition.PromptTypes.Contains(promptTypeSelectedValue.Value)) {
				promptTypeComboBox.SelectedValue = promptTypeSelectedValue.Value;
				minSelectionsUpDown.Value = minSelections;
				maxSelectionsUpDown.Value = maxSelections;
			} else {
				promptTypeComboBox.SelectedIndex = 0;
			}
		}

        /// <summary>
        /// Maps the prompt type to the count fields. Single, Range and InSearchColumn lock both
        /// counts to 1, Multiple locks them to 1 and 0, and InValues resets them to 1 and 0 but
        /// leaves them editable. A null type disables OK, and an unlisted type throws.
        /// </summary>
        private void PromptTypeSelectedValueChanged(object sender, EventArgs e) {
	        var showCounter = false;
            var promptType = (PromptType?)promptTypeComboBox.SelectedValue;
            if (promptType.HasValue)
            {
				switch (promptType.GetValueOrDefault()) {
					default:
						throw new EnumNotImplementedException<PromptType>(promptType.Value); 
					case PromptType.Single:
					case PromptType.Range:
					case PromptType.InSearchColumn:
						minSelectionsUpDown.Value = 1;
						minSelectionsUpDown.Enabled = false;
						maxSelectionsUpDown.Value = 1;
						maxSelectionsUpDown.Enabled = false;
						okButton.Enabled = (promptComboBox.SelectedItem != null);
						break;
					case PromptType.Multiple:
						// 1 is the default minimum number of selections
						minSelectionsUpDown.Value = 1;
						minSelectionsUpDown.Enabled = false;
						// 0 is the default maximum number of selections
						maxSelectionsUpDown.Value = 0;
						maxSelectionsUpDown.Enabled = false;
						okButton.Enabled = (promptComboBox.SelectedItem != null);
						break;
					case PromptType.InValues:
						// 1 is the default minimum number of selections
						minSelectionsUpDown.Value = 1;
						minSelectionsUpDown.Enabled = true;
						// 0 is the default maximum number of selections
						maxSelectionsUpDown.Value = 0;
						maxSelectionsUpDown.Enabled = true;
						okButton.Enabled = (promptComboBox.SelectedItem != null);
						showCounter = hasMaxSelectionLimit;
						break;
				}
			} else {
                okButton.Enabled = false;
            }
            // The second column holds the info icon, so it appears only for InValues when a limit
            // exists.
            maxSelectionsTableLayoutPanel.ColumnCount = showCounter ? 2 : 1;
        }

		/// <summary>
		/// For example, min 5 with max 3 raises max to 5; a max of 0 is left alone, since
		/// OkButtonClick saves 0 as no maximum.
		/// </summary>
		private void MinSelectionsValueChanged(object sender, EventArgs e) {
			// Force the max selection to be >= min selections
			if ((maxSelectionsUpDown.Value > 0) && (minSelectionsUpDown.Value > maxSelectionsUpDown.Value)) {
				maxSelectionsUpDown.Value = minSelectionsUpDown.Value;
			}
		}

		/// <summary>
		/// For example, max 2 with min 4 lowers min to 2.
		/// </summary>
		private void MaxSelectionsValueChanged(object sender, EventArgs e) {
			// Force the min selections to be <= max selections
			if (string.IsNullOrEmpty(maxSelectionsUpDown.Text) && maxSelectionsUpDown.Value == 1) {
				// Per the requested behavior, if the field is empty and has value 1, we switch to editing mode from 1 -> '1', and we make sure both max and min are synced
				maxSelectionsUpDown.Value = minSelectionsUpDown.Value;
			} else if ((maxSelectionsUpDown.Value > 0) && (maxSelectionsUpDown.Value < minSelectionsUpDown.Value)) {
				minSelectionsUpDown.Value = maxSelectionsUpDown.Value;
			}
		}

		private void HelpButtonClick(object sender, EventArgs e)
		{
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}

		/// <summary>
		/// Builds the result from the currently selected definition, not from the one passed in.
		/// With nothing selected, DialogResult is set to None so the OK button's DialogResult does
		/// not close the form.
		/// </summary>
		private void OkButtonClick(object sender, EventArgs e) {
			var promptDefinitionItem = (PromptDefinitionItem)promptComboBox.SelectedItem;
			if (promptDefinitionItem != null) {
				promptDefinition = promptDefinitionItem.PromptDefinition.AsMutable();
				promptDefinition.SelectedPromptType = (PromptType)promptTypeComboBox.SelectedValue;
				promptDefinition.MinSelectionCount = (int)minSelectionsUpDown.Value;
				var maxSelectionCount = (int)maxSelectionsUpDown.Value;
				// The default template uses null for maxSelectionCount if selectionCount is zero.
				promptDefinition.MaxSelectionCount = maxSelectionCount > 0 ? maxSelectionCount : (int?)null;
				promptDefinition.Description = descriptionTextBox.Text;
				// LoadAutomatically can NOT be changed via this dialog, use the defaults from the template instead
				promptDefinition.SetLoadAutomaticallyDefault();
			} else {
				DialogResult = DialogResult.None;
			}
		}

		/// <summary>
		/// components owns toolTipWithProvider, so disposing it releases the tooltip.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(AddEditPromptDialog));
			okButton = new Button();
			cancelButton = new Button();
			helpButton = new Button();
			promptTypeComboBox = new ComboBox();
			minSelectionsUpDown = new NumericUpDown();
			maxSelectionsIcon = new PictureBox();
			maxSelectionsTableLayoutPanel = new TableLayoutPanel();
			maxSelectionsUpDown = new ZeroAsEmptyStringNumericUpDown();
			promptComboBox = new VirtualComboBox();
			descriptionTextBox = new Application.MultilineTextbox();
			helpProvider = new DxpHelpProvider();
			toolTipWithProvider = new ToolTipWithProvider(components);
			Label selectColumnLabel = new Label();
			Label promptTypeLabel = new Label();
			Label minSelectionsLabel = new Label();
			Label maxSelectionsLabel = new Label();
			Label descriptionLabel = new Label();
			((ISupportInitialize)minSelectionsUpDown).BeginInit();
			((ISupportInitialize)maxSelectionsIcon).BeginInit();
			maxSelectionsTableLayoutPanel.SuspendLayout();
			((ISupportInitialize)maxSelectionsUpDown).BeginInit();
			SuspendLayout();
			// 
			// selectColumnLabel
			// 
			resources.ApplyResources(selectColumnLabel, "selectColumnLabel");
			selectColumnLabel.Name = "selectColumnLabel";
			// 
			// promptTypeLabel
			// 
			resources.ApplyResources(promptTypeLabel, "promptTypeLabel");
			promptTypeLabel.Name = "promptTypeLabel";
			// 
			// minSelectionsLabel
			// 
			resources.ApplyResources(minSelectionsLabel, "minSelectionsLabel");
			minSelectionsLabel.Name = "minSelectionsLabel";
			// 
			// maxSelectionsLabel
			// 
			resources.ApplyResources(maxSelectionsLabel, "maxSelectionsLabel");
			maxSelectionsLabel.Name = "maxSelectionsLabel";
			// 
			// descriptionLabel
			// 
			resources.ApplyResources(descriptionLabel, "descriptionLabel");
			descriptionLabel.Name = "descriptionLabel";
			// 
			// okButton
			// 
			resources.ApplyResources(okButton, "okButton");
			okButton.DialogResult = DialogResult.OK;
			okButton.Name = "okButton";
			okButton.UseVisualStyleBackColor = true;
			okButton.Click += OkButtonClick;
			// 
			// cancelButton
			// 
			resources.ApplyResources(cancelButton, "cancelButton");
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Name = "cancelButton";
			cancelButton.UseVisualStyleBackColor = true;
			// 
			// helpButton
			// 
			resources.ApplyResources(helpButton, "helpButton");
			helpButton.Name = "helpButton";
			helpButton.UseVisualStyleBackColor = true;
			helpButton.Click += HelpButtonClick;
			// 
			// promptTypeComboBox
			// 
			resources.ApplyResources(promptTypeComboBox, "promptTypeComboBox");
			promptTypeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			promptTypeComboBox.FormattingEnabled = true;
			promptTypeComboBox.Name = "promptTypeComboBox";
			promptTypeComboBox.SelectedValueChanged += PromptTypeSelectedValueChanged;
			// 
			// minSelectionsUpDown
			// 
			resources.ApplyResources(minSelectionsUpDown, "minSelectionsUpDown");
			minSelectionsUpDown.Maximum = new decimal(new int[] { 999999, 0, 0, 0 });
			minSelectionsUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			minSelectionsUpDown.Name = "minSelectionsUpDown";
			minSelectionsUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
			minSelectionsUpDown.ValueChanged += MinSelectionsValueChanged;
			// 
			// maxSelectionsIcon
			// 
			maxSelectionsIcon.Cursor = Cursors.Help;
			resources.ApplyResources(maxSelectionsIcon, "maxSelectionsIcon");
			maxSelectionsIcon.Name = "maxSelectionsIcon";
			maxSelectionsIcon.TabStop = false;
			// 
			// maxSelectionsTableLayoutPanel
			// 
			resources.ApplyResources(maxSelectionsTableLayoutPanel, "maxSelectionsTableLayoutPanel");
			maxSelectionsTableLayoutPanel.Controls.Add(maxSelectionsUpDown, 0, 0);
			maxSelectionsTableLayoutPanel.Controls.Add(maxSelectionsIcon, 1, 0);
			maxSelectionsTableLayoutPanel.Name = "maxSelectionsTableLayoutPanel";
			// 
			// maxSelectionsUpDown
			// 
			resources.ApplyResources(maxSelectionsUpDown, "maxSelectionsUpDown");
			maxSelectionsUpDown.Maximum = new decimal(new int[] { 999999, 0, 0, 0 });
			maxSelectionsUpDown.Name = "maxSelectionsUpDown";
			maxSelectionsUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
			maxSelectionsUpDown.ValueChanged += MaxSelectionsValueChanged;
			// 
			// promptComboBox
			// 
			resources.ApplyResources(promptComboBox, "promptComboBox");
			promptComboBox.Items = null;
			promptComboBox.Name = "promptComboBox";
			promptComboBox.SelectedIndex = -1;
			promptComboBox.SelectedItem = null;
			promptComboBox.SelectedItemChanged += SelectedPromptChanged;
			// 
			// descriptionTextBox
			// 
			descriptionTextBox.AcceptsReturn = true;
			resources.ApplyResources(descriptionTextBox, "descriptionTextBox");
			descriptionTextBox.Name = "descriptionTextBox";
			// 
			// helpProvider
			// 
			resources.ApplyResources(helpProvider, "helpProvider");
			// 
			// toolTipWithProvider
			// 
			toolTipWithProvider.Control = null;
			// 
			// AddEditPromptDialog
			// 
			AcceptButton = okButton;
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = cancelButton;
			Controls.Add(maxSelectionsTableLayoutPanel);
			Controls.Add(promptComboBox);
			Controls.Add(descriptionTextBox);
			Controls.Add(descriptionLabel);
			Controls.Add(maxSelectionsLabel);
			Controls.Add(minSelectionsUpDown);
			Controls.Add(minSelectionsLabel);
			Controls.Add(promptTypeLabel);
			Controls.Add(promptTypeComboBox);
			Controls.Add(selectColumnLabel);
			Controls.Add(helpButton);
			Controls.Add(cancelButton);
			Controls.Add(okButton);
			helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "AddEditPromptDialog";
			helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
			ShowIcon = false;
			ShowInTaskbar = false;
			SizeGripStyle = SizeGripStyle.Hide;
			((ISupportInitialize)minSelectionsUpDown).EndInit();
			((ISupportInitialize)maxSelectionsIcon).EndInit();
			maxSelectionsTableLayoutPanel.ResumeLayout(false);
			maxSelectionsTableLayoutPanel.PerformLayout();
			((ISupportInitialize)maxSelectionsUpDown).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}

		/// <summary>
		/// Wraps a definition so it can be listed in VirtualComboBox; the dialog casts items back
		/// to reach PromptDefinition.
		/// </summary>
		private class PromptDefinitionItem : VirtualComboBoxItem {
			public PromptDefinitionItem(PromptDefinition promptDefinition) {
				PromptDefinition = promptDefinition;
			}

			public PromptDefinition PromptDefinition { get; private set; }

			public override string DisplayName {
				// Where-parameter types show their plain name; others are wrapped in the localized
				// parameter name format.
				get { return PromptDefinition.IsWhereParameterType ? PromptDefinition.DisplayName : Localization.Format(Resources.AddEditPromptDialog_ParameterName, PromptDefinition.DisplayName); }
			}
		}
	}
}
