/*
 * Edits a WMS map layer's service address and credential flags, and lists the names of its
 * sublayers. Control handlers write user changes into the layer. Property triggers on the address
 * and both flags call UpdateControls, and OnUpdateControls rebuilds every control from the layer.
 * The IsUpdating guard in each handler keeps that refresh from being written back, and the address
 * is written only once it parses as an absolute URI.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Forms.Visuals.Plots.MapChartPropertyPages
{
	/// <summary>
	/// The map service page of a WMS layer: the service address, whether credentials are used and
	/// stored, and the sublayers the layer shows (read-only list).
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
	[DesignTimeVisible(false)]
	internal class WmsLayerPropertyPage : PropertyPage
	{
		private readonly WmsLayer layer;
		private readonly TextBox serviceUriTextBox;
		private readonly CheckBox useCredentialsCheckBox;
		private readonly CheckBox storeCredentialsCheckBox;
		private readonly ListBox sublayersListBox;
		/// <summary>
		/// Marks the address box with an error icon while its text does not parse.
		/// </summary>
		private readonly ErrorProvider errorProvider;

		/// <summary>
		/// Initializes a new instance of the <see cref="WmsLayerPropertyPage"/> class.
		/// </summary>
		/// <param name="layer">The layer to edit.</param>
		/// <param name="topicId">The help topic id.</param>
		public WmsLayerPropertyPage(WmsLayer layer, string topicId) : base(topicId)
		{
			this.layer = layer;

			var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 6 };
			layout.Controls.Add(new Label { Text = "Service URL:", AutoSize = true });
			this.serviceUriTextBox = new TextBox { Dock = DockStyle.Top };
			layout.Controls.Add(this.serviceUriTextBox);
			this.useCredentialsCheckBox = new CheckBox { Text = "Use credentials", AutoSize = true };
			layout.Controls.Add(this.useCredentialsCheckBox);
			this.storeCredentialsCheckBox = new CheckBox { Text = "Store credentials in the analysis", AutoSize = true };
			layout.Controls.Add(this.storeCredentialsCheckBox);
			layout.Controls.Add(new Label { Text = "Layers:", AutoSize = true });
			// SelectionMode.None makes the sublayer list display-only.
			this.sublayersListBox = new ListBox { Dock = DockStyle.Fill, SelectionMode = SelectionMode.None };
			layout.Controls.Add(this.sublayersListBox);
			this.Controls.Add(layout);
			this.errorProvider = new ErrorProvider();

			this.serviceUriTextBox.Validated += this.ServiceUriTextBoxValidated;
			this.useCredentialsCheckBox.CheckedChanged += this.UseCredentialsCheckBoxCheckedChanged;
			this.storeCredentialsCheckBox.CheckedChanged += this.StoreCredentialsCheckBoxCheckedChanged;

			// Only these three properties trigger a refresh, so the sublayer list is re-read only
			// when one of them changes or UpdateControls is called.
			EventManager.AddEventHandler(this.UpdateControls,
				Trigger.CreatePropertyTrigger(this.layer, WmsLayer.PropertyNames.ServiceBaseUri),
				Trigger.CreatePropertyTrigger(this.layer, WmsLayer.PropertyNames.UseCredentials),
				Trigger.CreatePropertyTrigger(this.layer, WmsLayer.PropertyNames.StoreCredentials));
			this.UpdateControls();
		}

		protected override void OnUpdateControls()
		{
			base.OnUpdateControls();

			this.serviceUriTextBox.Text = this.layer.ServiceBaseUri?.ToString() ?? string.Empty;
			this.useCredentialsCheckBox.Checked = this.layer.UseCredentials;
			// Credentials can only be stored when they are used.
			this.storeCredentialsCheckBox.Checked = this.layer.StoreCredentials;
			this.storeCredentialsCheckBox.Enabled = this.layer.UseCredentials;
			// Cleared first, so each refresh shows exactly the current sublayers instead of
			// appending them again.
			this.sublayersListBox.Items.Clear();
			foreach (WmsSublayer sublayer in this.layer.Sublayers)
			{
				this.sublayersListBox.Items.Add(sublayer.Name);
			}
		}

		/// <summary>
		/// Runs on Validated, after focus leaves the box, not on every keystroke.
		/// </summary>
		private void ServiceUriTextBoxValidated(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}

			// Empty trimmed text means no address: uri stays null, the error is cleared and any
			// set address is removed. A relative text such as "wms" fails the absolute parse and
			// is only flagged.
			string text = this.serviceUriTextBox.Text.Trim();
			Uri uri = null;
			// An address that is no URI is shown as an error and not written to the layer.
			if (text.Length > 0 && !Uri.TryCreate(text, UriKind.Absolute, out uri))
			{
				this.errorProvider.SetError(this.serviceUriTextBox, "Not a valid URL.");
				return;
			}

			this.errorProvider.SetError(this.serviceUriTextBox, string.Empty);
			// object.Equals accepts null on either side and compares URIs by value, so validating
			// the same text again writes nothing.
			if (!Equals(uri, this.layer.ServiceBaseUri))
			{
				this.layer.ServiceBaseUri = uri;
			}
		}

		private void UseCredentialsCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}

			// Writing the flag fires the UseCredentials trigger, and the resulting refresh enables
			// or disables the store checkbox.
			this.layer.UseCredentials = this.useCredentialsCheckBox.Checked;
		}

		private void StoreCredentialsCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}

			this.layer.StoreCredentials = this.storeCredentialsCheckBox.Checked;
		}
	}
}
