using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Framework
{
	/// <summary>
	/// Asks for the name of a new filtering scheme, or a new name for an existing one. OK is
	/// refused while the name is empty or taken by another selection.
	/// </summary>
	internal class FilteringDialog : Form
	{
		/// <summary>
		/// Whether the dialog adds a filtering scheme or edits one.
		/// </summary>
		internal enum DialogMode
		{
			/// <summary>A new filtering scheme is named.</summary>
			Add,
			/// <summary>An existing filtering scheme is renamed.</summary>
			Edit
		}

		private readonly string initialName;
		private readonly HashSet<string> takenNames;
		private readonly TextBox nameTextBox;
		private readonly Button okButton;

		/// <summary>
		/// Names a new filtering scheme of the data manager: the suggested name is unique among
		/// the manager's selections, whose names are taken.
		/// </summary>
		public FilteringDialog(DialogMode mode, DataManager dataManager)
			: this(mode, UniqueName(dataManager), dataManager.AllSelections.Select(selection => selection.Name).ToList())
		{
		}

		/// <summary>
		/// Names a filtering scheme, starting from <paramref name="initialName"/>; the
		/// <paramref name="takenNames"/> can not be chosen (the initial name can be kept).
		/// </summary>
		public FilteringDialog(DialogMode mode, string initialName, IEnumerable<string> takenNames)
		{
			this.initialName = initialName;
			this.takenNames = new HashSet<string>(takenNames ?? Enumerable.Empty<string>(), StringComparer.CurrentCultureIgnoreCase);

			Text = mode == DialogMode.Add ? Resources.FilteringDialogTitleAdd : Localization.Format(Resources.FilteringDialogTitleEditFormat, initialName);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(320, 90);

			var nameLabel = new Label { Text = "Name:", Location = new Point(12, 15), AutoSize = true };
			nameTextBox = new TextBox { Text = initialName, Location = new Point(70, 12), Width = 238 };
			okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(152, 55), Width = 75 };
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(233, 55), Width = 75 };
			nameTextBox.TextChanged += delegate { UpdateOkButton(); };
			Controls.AddRange(new Control[] { nameLabel, nameTextBox, okButton, cancelButton });
			AcceptButton = okButton;
			CancelButton = cancelButton;
			UpdateOkButton();
		}

		/// <summary>
		/// Gets the name entered.
		/// </summary>
		public string FilteringName
		{
			get { return nameTextBox.Text.Trim(); }
		}

		private void UpdateOkButton()
		{
			string name = FilteringName;
			okButton.Enabled = name.Length > 0 && (name == initialName || !takenNames.Contains(name));
		}

		private static string UniqueName(DataManager dataManager)
		{
			return NameString.CreateUniqueName(Resources.FilteringTitleBasic, dataManager.AllSelections.Select(selection => selection.Name));
		}
	}
}
