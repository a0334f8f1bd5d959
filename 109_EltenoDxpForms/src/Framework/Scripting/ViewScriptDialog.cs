using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Scintilla;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Forms.Framework.Scripting
{
	/// <summary>
	/// Shows a script read-only, with its name, description and the places in the document that
	/// use it. An untrusted script can be trusted from here: the Trust button closes the dialog
	/// with OK; Close closes it with Cancel.
	/// </summary>
	internal class ViewScriptDialog : Form
	{
		/// <summary>
		/// Creates the dialog for the script <paramref name="scriptText"/>, highlighted as
		/// <paramref name="language"/>; the Trust button is shown only when
		/// <paramref name="isUntrusted"/>.
		/// </summary>
		public ViewScriptDialog(string displayName, string description, IEnumerable<DocumentNode> locations, string scriptText, ScintillaTextBox.Language language, bool isUntrusted)
		{
			Text = displayName;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(640, 480);

			var descriptionLabel = new Label { Text = description ?? string.Empty, Dock = DockStyle.Top, Height = 40, Padding = new Padding(8, 8, 8, 0) };
			var locationsList = new ListBox { Dock = DockStyle.Bottom, Height = 80, IntegralHeight = false };
			foreach (DocumentNode location in locations ?? Enumerable.Empty<DocumentNode>())
			{
				locationsList.Items.Add(location);
			}

			var scriptTextBox = new ScintillaTextBox { Dock = DockStyle.Fill, SyntaxHighlightLanguage = language };
			scriptTextBox.Text = scriptText ?? string.Empty;
			scriptTextBox.IsReadOnly = true;

			var buttonPanel = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(4) };
			var closeButton = new Button { Text = "Close", DialogResult = DialogResult.Cancel, Width = 75 };
			buttonPanel.Controls.Add(closeButton);
			if (isUntrusted)
			{
				var trustButton = new Button { Text = "Trust", DialogResult = DialogResult.OK, Width = 75 };
				buttonPanel.Controls.Add(trustButton);
			}

			Controls.Add(scriptTextBox);
			Controls.Add(descriptionLabel);
			Controls.Add(locationsList);
			Controls.Add(buttonPanel);
			CancelButton = closeButton;
		}
	}
}
