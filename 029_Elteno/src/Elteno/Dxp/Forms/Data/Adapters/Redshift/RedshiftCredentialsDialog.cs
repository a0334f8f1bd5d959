/*
 * Collects credentials for a Redshift connection. It shows the connection name and an adapter
 * summary as read-only text, boxes for username and password, and a grid of the connection
 * settings the adapter prompts for. Each username edit and grid validation result goes through
 * UpdateEnabled, which recomputes which inputs and the Connect button are enabled. On Connect, the
 * grid settings, the username when it maps to a setting name, and the password are serialized and
 * handed to the model. An error from the model keeps the dialog open. The model constructor is
 * needed at runtime, since the handlers read the model.
 */
namespace Elteno.Dxp.Forms.Data.Adapters.Redshift
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using System.Windows.Forms;
	using Elteno.Dxp.Application.Extension;
	using Elteno.Dxp.Data.Access.Adapters;
	using Elteno.Dxp.Data.Adapters.Internals.Common;
	using Elteno.Dxp.Data.Adapters.Redshift;
	using Elteno.Dxp.Data.Adapters.Redshift.Authentication;
	using Elteno.Dxp.Forms.Data.Adapters.Redshift.Controls;
	using Elteno.Dxp.Forms.Data.Adapters.Redshift.Properties;
	using AdapterResources = Elteno.Dxp.Data.Adapters.Redshift.Properties.Resources;

    /// <summary>
    /// Dialog to collect username and password credentials.
    /// </summary>
    internal partial class RedshiftCredentialsDialog : Form
    {
        private readonly RedshiftCredentialsPromptModel model;
        private readonly string? usernameSettingEquivalentName;

	    /// <summary>
	    /// Initializes a new instance of the <see cref="RedshiftCredentialsDialog"/> class.
	    /// </summary>
	    public RedshiftCredentialsDialog()
        {
	        this.InitializeComponent();

			// The grid's validation result is stored in areConnectionSettingsValid and
			// re-evaluated by UpdateEnabled.
			this.connectionSettingsControl.InputValidation += (_, isValid) =>
			{
				this.ConnectionSettingsControlInputValidation(isValid);
			};
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RedshiftCredentialsDialog"/> class.
        /// </summary>
        /// <param name="model">The model managing the interaction with the user.</param>
        public RedshiftCredentialsDialog(RedshiftCredentialsPromptModel model)
			: this()
        {
            this.model = model;
            
            this.connectionTextBox.Text = this.model.Name;
			this.adapterSettingsTextBox.Text = this.GetDisplayInfo();
            this.usernameBox.Text = string.Empty;
            this.passwordBox.Text = string.Empty;
            // UpdateEnabled below replaces this value with the authentication method's
            // SupportsPassword result.
            this.passwordBox.Enabled = model.IsPasswordRequired;
            this.skipButton.Enabled = model.AllowSkip;
            this.skipButton.Text = model.SkipButtonText;

            // Places Connect left of Skip with the same gap as between Skip and Cancel. Example:
            // Skip at 200–275, Cancel at 285, Connect width 75 gives 200 − 10 − 75 = 115.
            this.connectButton.Left = this.skipButton.Left - (this.cancelButton.Left - this.skipButton.Right) - this.connectButton.Width;

			// Must be set before UpdateEnabled, which reads it.
			this.usernameSettingEquivalentName = this.model.Adapter.RedshiftAuthenticationMethod.GetUsernameSettingEquivalentName();

			this.UpdateEnabled();
			this.InitializeConnectionSettingsControl();
		}

        /// <summary>
        /// With no username-equivalent name, the grid settings are returned as they are. Otherwise
        /// a copy gets the username box text added under that name.
        /// </summary>
        private IReadOnlyDictionary<string, string> PasswordConnectionSettings
		{
			get
			{
				var connectionSettings = this.connectionSettingsControl.ConnectionSettings;

				if (this.usernameSettingEquivalentName is null)
				{
					return connectionSettings;
				}

				var result = connectionSettings.ToDictionary();
				result.Add(this.usernameSettingEquivalentName, this.usernameBox.Text);

				return result;
			}
		}

		private void InitializeConnectionSettingsControl()
        {
            this.connectionSettingsControl.AllowUserToAddRows = false;
            this.connectionSettingsControl.AllowUserToDeleteRows = false;

			// With no prompted names the grid is disabled, and its allowed and required lists keep
			// their designer values.
			var promptedConnectionSettings = this.model.Adapter.PromptedConnectionSettingNames.ToList();
			if (promptedConnectionSettings.Count == 0)
			{
				this.connectionSettingsControl.Enabled = false;
				return;
			}

			// The same list is passed as both allowed and required.
			this.connectionSettingsControl.AllowedSettings = promptedConnectionSettings;
			this.connectionSettingsControl.RequiredSettings = promptedConnectionSettings;
        }

        /// <summary>
        /// Username comes either as a separate credential or inside the settings, never both.
        /// </summary>
        private string GetUsernameCredential()
        {
			if (this.usernameSettingEquivalentName is null)
			{
				// if there isn't an equivalent connection setting, the user typed a custom username into the box
				return this.usernameBox.Text;
			}

			// if there is an equivalent connection setting, the username should've been typed into its text box.
			return string.Empty;
        }

        private void OnConnectClicked(object sender, EventArgs e)
        {
            var credentialSettings = new RedshiftCredentialSettings(
	            this.PasswordConnectionSettings,
	            this.model.IsPasswordRequired ? this.passwordBox.Text : null);
	        var error = this.model.TrySetCredentials(this.GetUsernameCredential(), credentialSettings.Serialize());
	        if (error is not null)
	        {
		        MessageBox.Show(
			        error.GetShortDisplayMessage(),
			        this.Text,
			        MessageBoxButtons.OK,
			        MessageBoxIcon.Hand,
			        MessageBoxDefaultButton.Button1,
			        MessageBoxOptions.RightAlign);
		        // Resetting the result stops the OK result of connectButton from closing the
		        // dialog, so the user can correct input.
		        this.DialogResult = DialogResult.None;
	        }
        }

	    private void OnHelpClick(object sender, EventArgs e)
        {
	        Help.ShowHelp(
		        this,
		        this.helpProvider.HelpNamespace,
		        this.helpProvider.GetHelpNavigator(this),
		        this.helpProvider.GetHelpKeyword(this));
        }

        private void UpdateEnabled()
        {
            var method = this.model.Adapter.RedshiftAuthenticationMethod;
            // The box also stays enabled when the username is only stored as a connection setting.
            this.usernameBox.Enabled = method.NeedsUsername() || this.usernameSettingEquivalentName is not null;
			this.passwordBox.Enabled = method.SupportsPassword();
			// Example: valid grid, empty username and a method that needs one gives a disabled
			// button. The same case with a method that doesn't need a username gives an enabled
			// one.
			this.connectButton.Enabled = this.areConnectionSettingsValid &&
			                             (!string.IsNullOrEmpty(this.usernameBox.Text) ||
			                             		!method.NeedsUsername());
        }

        private void UsernameBoxTextChanged(object sender, EventArgs e)
        {
            this.UpdateEnabled();
        }

        private string GetDisplayInfo()
        {
            // Produces lines such as "<type label> <adapter name>" and "<method label> <method>",
            // then one "key: value" line per localized pair.
            var builder = new StringBuilder();
            builder.Append(Resources.DisplayInfoConnectionType);
            builder.Append(' ');
            builder.Append(AdapterResources.RedshiftAdapterName);
            builder.Append(Environment.NewLine);
            builder.Append(Resources.DisplayInfoAuthenticationMethod);
            builder.Append(' ');
            builder.Append(this.model.Adapter.RedshiftAuthenticationMethod.ToPrettyString());
            builder.Append(Environment.NewLine);

            foreach (LocalizedKeyValuePair element in this.model.Adapter.AdapterDisplayInfo.LocalizedKeyValuePairs)
            {
                builder.Append(element.Key);
                builder.Append(Resources.Colon + " ");
                builder.Append(element.Value);
                builder.Append(Environment.NewLine);
            }

            return builder.ToString();
        }

		/// <summary>
		/// Starts true so Connect can be enabled before the grid reports its first validation.
		/// </summary>
		private bool areConnectionSettingsValid = true;
        private void ConnectionSettingsControlInputValidation(bool isValid)
		{
			this.areConnectionSettingsValid = isValid;
			this.UpdateEnabled();
		}
	}
}
