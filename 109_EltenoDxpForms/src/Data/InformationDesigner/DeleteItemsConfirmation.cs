using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
	/// <summary>
	/// Asks whether an item of the information model is to be deleted, listing the items that
	/// depend on it. With several items to delete it also offers "Yes to all" and "No to all".
	/// The answer is read from <see cref="Result"/>; closing the dialog answers
	/// <see cref="ConfirmationResult.None"/>.
	/// </summary>
	internal sealed class DeleteItemsConfirmation : Form
	{
		/// <summary>
		/// Creates the confirmation for deleting <paramref name="itemName"/>, which <paramref name="dependents"/> use.
		/// </summary>
		public DeleteItemsConfirmation(string itemName, IEnumerable<CachedItem> dependents, bool multipleItems)
		{
			Text = Resources.DataPanel_ContextMenu_Delete;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(420, 240);

			Label nameLabel = new Label { Location = new Point(12, 12), Size = new Size(396, 20), Text = itemName };
			ListBox dependentsListBox = new ListBox { Location = new Point(12, 36), Size = new Size(396, 150) };
			foreach (CachedItem dependent in dependents)
			{
				dependentsListBox.Items.Add(dependent.Name);
			}

			Controls.Add(nameLabel);
			Controls.Add(dependentsListBox);

			FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40 };
			Button cancelButton = AddButton(buttons, "Cancel", ConfirmationResult.None);
			if (multipleItems)
			{
				AddButton(buttons, "No to all", ConfirmationResult.NoToAll);
			}

			AddButton(buttons, "No", ConfirmationResult.No);
			if (multipleItems)
			{
				AddButton(buttons, "Yes to all", ConfirmationResult.YesToAll);
			}

			AcceptButton = AddButton(buttons, "Yes", ConfirmationResult.Yes);
			CancelButton = cancelButton;
			Controls.Add(buttons);
		}

		/// <summary>
		/// Gets the answer given.
		/// </summary>
		public ConfirmationResult Result { get; private set; }

		private Button AddButton(FlowLayoutPanel buttons, string text, ConfirmationResult result)
		{
			Button button = new Button { Text = text, AutoSize = true };
			button.Click += delegate
			{
				Result = result;
				DialogResult = result == ConfirmationResult.None ? DialogResult.Cancel : DialogResult.OK;
			};
			buttons.Controls.Add(button);
			return button;
		}
	}
}
