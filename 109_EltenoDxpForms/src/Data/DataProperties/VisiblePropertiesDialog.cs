using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Forms.Data.DataProperties
{
	/// <summary>
	/// Dialog that lets the user choose which properties the data properties list shows: one
	/// check box a property, checked when it is shown.
	/// </summary>
	internal sealed class VisiblePropertiesDialog : Form
	{
		private readonly CheckedListBox propertiesListBox;

		/// <summary>
		/// Creates the dialog for the properties of <paramref name="dataManager"/>, starting from
		/// <paramref name="propertyNameToVisibility"/> (property name to shown).
		/// </summary>
		public VisiblePropertiesDialog(Dictionary<string, bool> propertyNameToVisibility, DataManager dataManager)
		{
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(300, 330);

			propertiesListBox = new CheckedListBox { Location = new Point(12, 12), Size = new Size(276, 270), CheckOnClick = true };
			foreach (KeyValuePair<string, bool> entry in propertyNameToVisibility)
			{
				propertiesListBox.Items.Add(entry.Key, entry.Value);
			}

			Button okButton = new Button { Text = "OK", Location = new Point(132, 295), DialogResult = DialogResult.OK };
			Button cancelButton = new Button { Text = "Cancel", Location = new Point(213, 295), DialogResult = DialogResult.Cancel };
			Controls.Add(propertiesListBox);
			Controls.Add(okButton);
			Controls.Add(cancelButton);
			AcceptButton = okButton;
			CancelButton = cancelButton;
		}

		/// <summary>
		/// Gets, for every property, whether it is to be shown, as the user left the check boxes.
		/// </summary>
		public Dictionary<string, bool> VisibleProperties
		{
			get
			{
				Dictionary<string, bool> visibleProperties = new Dictionary<string, bool>();
				for (int i = 0; i < propertiesListBox.Items.Count; i++)
				{
					visibleProperties[(string)propertiesListBox.Items[i]] = propertiesListBox.GetItemChecked(i);
				}

				return visibleProperties;
			}
		}
	}
}
