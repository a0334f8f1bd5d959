using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Application.UserPreferences
{
	/// <summary>
	/// Edits a default feature layer of the map chart: its title, made unique among the other
	/// layers on OK, and its other settings in a property grid. Written from its caller, without
	/// a designer file.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class FeatureLayerPreferenceDialog : Form
	{
		private readonly FeatureLayerPreference layer;
		private readonly IEnumerable<string> takenTitles;
		private readonly TextBox titleTextBox;
		private readonly Button okButton;

		/// <param name="layer">The layer to edit.</param>
		/// <param name="takenTitles">The titles of the other layers.</param>
		public FeatureLayerPreferenceDialog(FeatureLayerPreference layer, IEnumerable<string> takenTitles)
		{
			Robustness.ValidateArgumentNotNull("layer", layer);
			this.layer = layer;
			this.takenTitles = takenTitles;

			Text = layer.Title;
			ClientSize = new Size(400, 360);
			FormBorderStyle = FormBorderStyle.SizableToolWindow;
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;

			titleTextBox = new TextBox { Dock = DockStyle.Top, Text = layer.Title };
			var propertyGrid = new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false, SelectedObject = layer };
			var buttonPanel = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 32 };
			okButton = new Button { Text = "OK", DialogResult = DialogResult.OK };
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			buttonPanel.Controls.Add(cancelButton);
			buttonPanel.Controls.Add(okButton);
			Controls.Add(propertyGrid);
			Controls.Add(titleTextBox);
			Controls.Add(buttonPanel);
			AcceptButton = okButton;
			CancelButton = cancelButton;

			titleTextBox.TextChanged += (sender, args) => okButton.Enabled = titleTextBox.Text.Trim().Length > 0;
			okButton.Enabled = titleTextBox.Text.Trim().Length > 0;
			okButton.Click += OkButtonClick;
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			layer.Title = Elteno.Dxp.Data.NameString.CreateUniqueName(titleTextBox.Text, takenTitles);
		}
	}
}
