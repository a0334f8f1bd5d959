/*
 * Shows a dialog listing a "(None)" entry followed by every managed script definition of the
 * script manager, and preselects the one already registered as the event handler of the data
 * property. Changing the selection refreshes a read-only description box. OK passes the selected
 * definition, or null for the none entry, to SetScriptEventHandler for the property and closes
 * with DialogResult.OK. When the script manager or the property is null, only the none entry is
 * listed and OK writes nothing.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.Scripting;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.DataProperties
{
	/// <summary>
	/// Dialog where the user picks the script of the document that runs when a document property
	/// changes, or none. OK sets the choice on the script manager; the caller holds the
	/// transaction.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ScriptEventHandlerDialog : Form
	{
		private readonly ScriptManager scriptManager;
		private readonly ManagedDataProperty dataProperty;
		private readonly ListBox scriptListBox = new ListBox();
		private readonly TextBox descriptionTextBox = new TextBox();

		/// <summary>
		/// Creates the dialog for the property, listing the scripts of the script manager.
		/// </summary>
		public ScriptEventHandlerDialog(ScriptManager scriptManager, ManagedDataProperty dataProperty)
		{
			this.scriptManager = scriptManager;
			this.dataProperty = dataProperty;

			Text = "Script";
			ShowInTaskbar = false;
			MinimizeBox = false;
			MaximizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(420, 360);

			var label = new Label { Text = "Run this script when the property value changes:", Location = new Point(8, 8), AutoSize = true };
			scriptListBox.Location = new Point(8, 30);
			scriptListBox.Size = new Size(404, 200);
			scriptListBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
			descriptionTextBox.Location = new Point(8, 238);
			descriptionTextBox.Size = new Size(404, 80);
			descriptionTextBox.Multiline = true;
			descriptionTextBox.ReadOnly = true;
			descriptionTextBox.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;

			var okButton = new Button { Text = "OK", Location = new Point(256, 328), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(337, 328), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			okButton.Click += OkButtonClick;
			scriptListBox.SelectedIndexChanged += delegate { UpdateDescription(); };
			Controls.AddRange(new Control[] { label, scriptListBox, descriptionTextBox, okButton, cancelButton });
			AcceptButton = okButton;
			CancelButton = cancelButton;

			// The none entry is added first, so index 0 always means no script. It stays selected
			// when the property has no handler, or when its handler matches no listed definition.
			scriptListBox.Items.Add(new ScriptItem(null));
			ManagedScript current = null;
			if (scriptManager != null && dataProperty != null)
			{
				// The result of the call is not checked; only a non-null current is matched
				// against the definitions below.
				scriptManager.TryGetScriptEventHandler(dataProperty, out current);
			}

			// Selecting index 0 raises SelectedIndexChanged, so UpdateDescription runs. The none
			// item has a null Script, so the description starts empty.
			scriptListBox.SelectedIndex = 0;
			foreach (ManagedScriptDefinition managedScript in scriptManager?.GetManagedScripts() ?? Enumerable.Empty<ManagedScriptDefinition>())
			{
				int index = scriptListBox.Items.Add(new ScriptItem(managedScript));
				// Matching is by reference against the definition the handler points to, so a
				// distinct but equal definition object is not preselected.
				if (current != null && ReferenceEquals(current.ManagedScriptReference, managedScript))
				{
					scriptListBox.SelectedIndex = index;
				}
			}
		}

		/// <summary>
		/// The script chosen in the dialog, null for none.
		/// </summary>
		public ManagedScriptDefinition SelectedScript => (scriptListBox.SelectedItem as ScriptItem)?.Script;

		/// <summary>
		/// Shows the description of the selected script's definition. It is empty when the none
		/// item is selected, when nothing is selected, or when the definition or its description is
		/// null.
		/// </summary>
		private void UpdateDescription()
		{
			descriptionTextBox.Text = SelectedScript?.ScriptDefinition?.Description ?? string.Empty;
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			// Without a manager or property nothing is written, but the dialog still closes with
			// OK.
			if (scriptManager != null && dataProperty != null)
			{
				scriptManager.SetScriptEventHandler(dataProperty, SelectedScript);
			}

			DialogResult = DialogResult.OK;
			Close();
		}

		private sealed class ScriptItem
		{
			public ScriptItem(ManagedScriptDefinition script)
			{
				Script = script;
			}

			public ManagedScriptDefinition Script { get; }

			/// <summary>
			/// The none item reads "(None)", and a script whose definition or name is null shows as
			/// an empty line.
			/// </summary>
			public override string ToString() => Script == null ? "(None)" : (Script.ScriptDefinition?.Name ?? string.Empty);
		}
	}
}
