using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Access.Olap
{
	/// <summary>
	/// This control displays all the prompt settings related to filtering in information designer. (See Prompt/Prompts in Information Designer.)
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed partial class PromptSettingsControl : UserControl
	{
		private readonly VirtualJoinViewBuilder vjv;
		private readonly MutablePromptDefinition promptDefinition;
		private readonly float[] originalRowHeights;

		public event EventHandler PromptAddedOrRemoved;

		public PromptSettingsControl(VirtualJoinViewBuilder vjv, PromptDefinition templatePromptDefinition) : this()
		{
			this.vjv = vjv;
			// An existing definition with the same name means the prompt is already active;
			// otherwise a mutable copy of the template is edited but not added until the box is
			// checked.
			MutablePromptDefinition promptDefinition = vjv.PromptDefinitions.SingleOrDefault(pd => pd.Name == templatePromptDefinition.Name);
			if (promptDefinition != null) 
			{
				// Handlers are still ignored here because promptDefinition is assigned only at the
				// end, so setting controls does not write back or add the definition twice.
				promptCheckBox.Checked = true;
			}
			else
			{
				promptDefinition = templatePromptDefinition.AsMutable();
			}
			promptTypeComboBox.DataSource = promptDefinition.PromptTypes.Select(p => new PromptTypeListItem(p)).ToList();
			promptTypeComboBox.Enabled = promptDefinition.PromptTypes.Count > 1;
			promptTypeComboBox.SelectedValue = promptDefinition.SelectedPromptType;
			minSelectionsUpDown.Value = promptDefinition.MinSelectionCount;
			maxSelectionsUpDown.Value = promptDefinition.MaxSelectionCount ?? 0;
			promptDescriptionTextbox.Text = promptDefinition.Description;
			loadValuesAutomaticallyCheckBox.Checked = promptDefinition.LoadDataAutomatically;
			// Assigned last so the change handlers fired by the lines above return early.
			this.promptDefinition = promptDefinition;
			ShowOrHideControls();
		}

		private PromptSettingsControl()
		{
			InitializeComponent();
			// Heights are captured after designer setup so hidden rows can later be restored to
			// their designed sizes.
			originalRowHeights = tableLayoutPanel.RowStyles.Cast<RowStyle>().Select(rs => rs.Height).ToArray();
		}

		private void OnPromptAddedOrRemoved(EventArgs e)
		{
			if (PromptAddedOrRemoved != null)
			{
				PromptAddedOrRemoved(this, e);
			}
		}

		private void ShowOrHideControls()
		{
			tableLayoutPanel.Enabled = promptCheckBox.Checked;
			bool showMinMax = ShouldShowMinMax();
			minSelectionsPanel.Visible = showMinMax;
			maxSelectionsPanel.Visible = showMinMax;
			// Hiding panels alone leaves the row's space; a height of zero collapses it.
			tableLayoutPanel.RowStyles[1].Height = showMinMax ? originalRowHeights[1] : 0;

			bool showLoadDataAutomatically = promptDefinition.CanLoadData;
			loadValuesAutomaticallyCheckBox.Visible = showLoadDataAutomatically;
			tableLayoutPanel.RowStyles[2].Height = showLoadDataAutomatically ? originalRowHeights[2] : 0;
		}

		private bool ShouldShowMinMax()
		{
			// Assumes the combo box has a selected item.
			var selectedPromptType = ((PromptTypeListItem)promptTypeComboBox.SelectedItem).PromptType;
			return selectedPromptType == PromptType.MultipleValuesAllowedButNotRequired;
		}

		private void PromptCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			if (promptDefinition == null)
			{
				return;
			}
			
			if (promptCheckBox.Checked)
			{
				vjv.PromptDefinitions.Add(promptDefinition);
				ShowOrHideControls();
				OnPromptAddedOrRemoved(EventArgs.Empty);
			}
			else
			{
				vjv.PromptDefinitions.Remove(promptDefinition);
				ShowOrHideControls();
				OnPromptAddedOrRemoved(EventArgs.Empty);
			}
		}

		private void PromptTypeComboBoxChanged(object sender, EventArgs e)
		{
			if (promptDefinition == null)
			{
				return;
			}

			var selected = (PromptTypeListItem)promptTypeComboBox.SelectedItem;
			promptDefinition.SelectedPromptType = selected.PromptType;

			if (selected.PromptType == PromptType.MultipleValuesAllowedButNotRequired)
			{
				// if a user switched prompt type from mandatory exactly 1 selection, the max selections is not set but 1.
				// as we're preselecting exactly 1 iff min==max==1, we don't want this preselection, thus setting max to 0 (since MutablePromptDefinition needs it >= 0).
				// in the only other case with value 1, min==0, this preselects all values since preselection is selected iff min==max; consistent with mandatory all-is specification.
				if (maxSelectionsUpDown.Value == 1)
				{
					maxSelectionsUpDown.Value = 0;
				}
			}
			
			ShowOrHideControls();
		}

		private void MinSelectionsValueChanged(object sender, EventArgs e)
		{
			if (promptDefinition == null)
			{
				return;
			}

			// adjust "max" upwards when the user raises "min", if the constraint would otherwise be violated
			if (maxSelectionsUpDown.Value > 0 && minSelectionsUpDown.Value > maxSelectionsUpDown.Value)
			{
				maxSelectionsUpDown.Value = minSelectionsUpDown.Value;
			}

			promptDefinition.MinSelectionCount = (int)minSelectionsUpDown.Value;
		}

		private void MaxSelectionsValueChanged(object sender, EventArgs e)
		{
			if (promptDefinition == null)
			{
				return;
			}

			// when the value-exactly-1 was entered manually, move it to match the "min" value instead - we don't want the "" to "1 value" evaluation to make the user set to 0 first.
			if (String.IsNullOrEmpty(maxSelectionsUpDown.Text) && maxSelectionsUpDown.Value == 1)
			{
				maxSelectionsUpDown.Value = minSelectionsUpDown.Value;
			}
			// else we can adjust "min" downwards if this user editor is in violation of the constraint
			else if (maxSelectionsUpDown.Value > 0 && maxSelectionsUpDown.Value < minSelectionsUpDown.Value)
			{
				minSelectionsUpDown.Value = maxSelectionsUpDown.Value;
			}

			// 0 is stored as null, meaning unlimited.
			promptDefinition.MaxSelectionCount = maxSelectionsUpDown.Value == 0 ? (int?)null : (int)maxSelectionsUpDown.Value;
		}

		private void PromptDescriptionTextboxChanged(object sender, EventArgs e)
		{
			if (promptDefinition == null)
			{
				return;
			}

			promptDefinition.Description = promptDescriptionTextbox.Text;
		}

		private void OrderOfPromptsButtonClick(object sender, EventArgs e)
		{
			using (ReorderPromptsDialog reorder = new ReorderPromptsDialog(vjv.PromptDefinitions))
			{
				if (reorder.ShowDialog(this) == DialogResult.OK)
				{
					// The list is replaced in the dialog's order only when it is confirmed.
					vjv.PromptDefinitions.Clear();
					vjv.PromptDefinitions.AddRange(reorder.PromptDefinitions);
				}
			}
		}

		private void LoadValuesAutomaticallyChanged(object sender, EventArgs e)
		{
			if (promptDefinition == null)
			{
				return;
			}

			promptDefinition.LoadDataAutomatically = loadValuesAutomaticallyCheckBox.Checked;
		}
	}
}
