/*
 * Edits a SetInformationModelCredentials model: a certificate chosen by subject, a library data
 * source picked in a browse dialog, a username and a password. UpdateControlsCore refills the
 * certificate list and certificatesMap from the certificate store, selects the model's saved
 * subject and loads the decrypted password. The change handlers then write edits back through
 * SaveChangesAndNotify. The password is stored encrypted with the certificate held in
 * selectedCertificate, so the certificate and password handlers both rely on that field having
 * been resolved from certificatesMap.
 */
using log4net;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Automation.Tasks.Tasks;
using Elteno.Dxp.Automation.Tasks.Tasks.Implementation;
using Elteno.Dxp.Automation.Tasks.Views.SubControls;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Forms.Dialogs;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace Elteno.Dxp.Automation.Tasks.Views
{
	[DoNotUseOutsideAssembly]
	internal class SetInformationModelCredentialsControl : BaseTasksControl
	{
		private readonly SetInformationModelCredentials model;
		/// <summary>
		/// Maps each listed subject to its certificate; the combo box holds only subject strings,
		/// and this map turns a selection back into a certificate.
		/// </summary>
		private readonly SortedDictionary<string, X509Certificate2> certificatesMap = new SortedDictionary<string, X509Certificate2>();
		private static readonly ILog Log = LogManager.GetLogger(typeof(SetInformationModelCredentialsControl));
		/// <summary>
		/// Certificate used to encrypt the password; it is null when no subject is saved or the
		/// saved one is not installed.
		/// </summary>
		private X509Certificate2 selectedCertificate;
		private IContainer components;
		private Label DataSourceLabel;
		private Label usernameLabel;
		private TextBox usernameTextBox;
		private TextBox passwordTextBox;
		private Label passwordLabel;
		private TextBox datSourceTextBox;
		private Button browseButton;
		private Label certificateLabel;
		private ComboBox certificateComboBox;
		private InformationErrorProvider errorProvider;


		/// <summary>
		/// Builds the controls; the public constructor chains here before storing the model.
		/// </summary>
		private SetInformationModelCredentialsControl()
		{
			this.InitializeComponent();
		}

		public SetInformationModelCredentialsControl(SetInformationModelCredentials model) : this()
		{
			this.model = model;
		}

		protected override void UpdateControlsCore()
		{
			base.UpdateControlsCore();
			certificateComboBox.Items.Clear();
			certificatesMap.Clear();
			
			var personalMyCertificates = X509Utilities.ListCertificates(true, true, Log);
			foreach (var cert in personalMyCertificates)
			{
				// Only the first certificate listed for a subject is kept, so two certificates
				// with subject "CN=A" produce one item, mapped to the first.
				if (!certificatesMap.ContainsKey(cert.Subject))
				{
					certificatesMap[cert.Subject] = cert;
					certificateComboBox.Items.Add(cert.Subject);
				}
			}

			if (!String.IsNullOrEmpty(model.Cert))
			{
				string certificateForSelection = null;
				// Exact, case-sensitive match of the saved subject against the items just added.
				foreach (string valueToCompare in this.certificateComboBox.Items)
				{
					if (valueToCompare == model.Cert)
					{
						certificateForSelection = valueToCompare;
						break;
					}
				}
				
				if (certificateForSelection != null)
				{
					this.selectedCertificate = certificatesMap[certificateForSelection];
					this.errorProvider.SetError(this.certificateLabel, null);
					this.certificateComboBox.SelectedItem = certificateForSelection;
				}
				else
				{
					// The saved subject is not installed: the error names it and nothing is
					// selected, which also keeps the password box disabled below.
					this.selectedCertificate = null;
					this.errorProvider.SetError(this.certificateLabel, Localization.Format(Elteno.Dxp.Automation.Tasks.Properties.Resources.JobFileX509CertificateSubjectNotFound, model.Cert));
					this.certificateComboBox.SelectedIndex = -1;
				}
			}
			else
			{
				
				this.selectedCertificate = null;
				this.errorProvider.SetError(this.certificateLabel, Properties.Resources.NoX509CertificateSelected);
				this.certificateComboBox.SelectedIndex = -1;
			}

			if (model.DataSourceId != Guid.Empty)
			{
				// Shows the title, or the id in braces when there is no title; an empty id leaves
				// the box unchanged.
				datSourceTextBox.Text = string.IsNullOrEmpty(model.DataSourceTitle)
					? $"{{{model.DataSourceId}}}"
					: model.DataSourceTitle;
			}

			usernameTextBox.Text = model.UserName;
			// A password that cannot be decrypted is reported in a warning box and the refresh
			// goes on, leaving the password box with its previous text.
			try
			{
				passwordTextBox.Text = model.GetDecryptedPassword();
			}
			catch (CryptographicException e)
			{
				MessageBoxUtilities.ShowLocalized(this, model.Title, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1, MessageBoxIcon.Warning, Properties.Resources.PasswordDecryptionFailure, e.Message);
			}
			catch (InvalidOperationException e)
			{
				MessageBoxUtilities.ShowLocalized(this, model.Title, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1, MessageBoxIcon.Warning, e.Message);
			}

			// Editing the password requires both a resolved certificate and X509Certificate
			// encryption on the model.
			passwordTextBox.Enabled = this.selectedCertificate != null && model.PasswordEncryption == SetInformationModelCredentials.PasswordEncryptionType.X509Certificate;

			// Disable the Browse button if the application is not online.
			browseButton.Enabled = base.EditingContext.Application.GetService<ConnectivityService>().IsOnline;
		}

		private void CertificateComboBoxSelectedValueChanged(object sender, EventArgs e)
		{
			// During a refresh these checks are skipped and the save below runs at once.
			if (!IsUpdating)
			{
				var selectedCert = this.certificateComboBox.SelectedItem.ToString();
				passwordTextBox.Enabled = !string.IsNullOrEmpty(selectedCert);

				// Selecting the subject that is already saved changes nothing in the model.
				if (selectedCert == model.Cert)
				{
					return;
				}

				if (!String.IsNullOrEmpty(this.errorProvider.GetError(this.certificateLabel)))
				{
					this.errorProvider.SetError(this.certificateLabel, null);
				}
			}

			// Resolves the chosen subject through certificatesMap and encrypts the current
			// password text again for that certificate, so changing certificates keeps the same
			// password.
			this.SaveChangesAndNotify(model, m =>
			{
				model.Cert = this.certificateComboBox.SelectedItem.ToString();
				this.selectedCertificate = this.certificatesMap[model.Cert];
				m.SetEncryptedPassword(passwordTextBox.Text, this.selectedCertificate);
			});
		}

		private void BrowseButtonClick(object sender, EventArgs e)
		{
			// Connectivity is checked again when the button is clicked, not taken from the
			// button's enabled state.
			if (base.EditingContext.Application.GetService<ConnectivityService>().IsOnline)
			{
				var browser = new LibraryBrowserDialog();
				browser.SetItemTypeFilter(LibraryItemType.DataSource);
				if (browser.ShowDialog().Equals(System.Windows.Forms.DialogResult.OK))
				{
					datSourceTextBox.Text = browser.SelectedItem.Title;
					// Both the title and the id are saved; UpdateControlsCore shows the title and
					// falls back to the id.
					this.SaveChangesAndNotify(model, m =>
						{
							m.DataSourceTitle = browser.SelectedItem.Title;
							m.DataSourceId = browser.SelectedItem.Id;
						}
					);
				}
			}
		}

		private void PasswordTextBoxTextChanged(object sender, EventArgs e)
		{
			// Each text change encrypts the whole text again with the current selectedCertificate.
			this.SaveChangesAndNotify(model, m => { m.SetEncryptedPassword(passwordTextBox.Text, selectedCertificate); });
		}

		private void UsernameTextBoxTextChanged(object sender, EventArgs e)
		{
			this.SaveChangesAndNotify(model, m => m.UserName = usernameTextBox.Text);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(SetInformationModelCredentialsControl));
			this.DataSourceLabel = new Label();
			this.usernameLabel = new Label();
			this.usernameTextBox = new TextBox();
			this.passwordTextBox = new TextBox();
			this.passwordLabel = new Label();
			this.datSourceTextBox = new TextBox();
			this.browseButton = new Button();
			this.certificateLabel = new Label();
			this.certificateComboBox = new ComboBox();
			this.errorProvider = new InformationErrorProvider(this.components);
			((ISupportInitialize)this.errorProvider).BeginInit();
			this.SuspendLayout();
			// 
			// DataSourceLabel
			// 
			resources.ApplyResources(this.DataSourceLabel, "DataSourceLabel");
			this.DataSourceLabel.Name = "DataSourceLabel";
			// 
			// usernameLabel
			// 
			resources.ApplyResources(this.usernameLabel, "usernameLabel");
			this.usernameLabel.Name = "usernameLabel";
			// 
			// usernameTextBox
			// 
			resources.ApplyResources(this.usernameTextBox, "usernameTextBox");
			this.usernameTextBox.Name = "usernameTextBox";
			this.usernameTextBox.TextChanged += new EventHandler(this.UsernameTextBoxTextChanged);
			// 
			// passwordTextBox
			// 
			resources.ApplyResources(this.passwordTextBox, "passwordTextBox");
			this.passwordTextBox.Name = "passwordTextBox";
			this.passwordTextBox.TextChanged += new EventHandler(this.PasswordTextBoxTextChanged);
			// 
			// passwordLabel
			// 
			resources.ApplyResources(this.passwordLabel, "passwordLabel");
			this.passwordLabel.Name = "passwordLabel";
			// 
			// datSourceTextBox
			// 
			resources.ApplyResources(this.datSourceTextBox, "datSourceTextBox");
			this.datSourceTextBox.Name = "datSourceTextBox";
			this.datSourceTextBox.ReadOnly = true;
			// 
			// browseButton
			// 
			resources.ApplyResources(this.browseButton, "browseButton");
			this.browseButton.Name = "browseButton";
			this.browseButton.UseVisualStyleBackColor = true;
			this.browseButton.Click += new EventHandler(this.BrowseButtonClick);
			// 
			// certificateLabel
			// 
			resources.ApplyResources(this.certificateLabel, "certificateLabel");
			this.certificateLabel.Name = "certificateLabel";
			// 
			// certificateComboBox
			// 
			resources.ApplyResources(this.certificateComboBox, "certificateComboBox");
			this.certificateComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.certificateComboBox.FormattingEnabled = true;
			this.certificateComboBox.Name = "certificateComboBox";
			this.certificateComboBox.SelectedValueChanged += new EventHandler(this.CertificateComboBoxSelectedValueChanged);
			// 
			// errorProvider
			// 
			this.errorProvider.ContainerControl = this;
			// 
			// SetInformationModelCredentialsControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.certificateComboBox);
			this.Controls.Add(this.certificateLabel);
			this.Controls.Add(this.browseButton);
			this.Controls.Add(this.datSourceTextBox);
			this.Controls.Add(this.passwordTextBox);
			this.Controls.Add(this.passwordLabel);
			this.Controls.Add(this.usernameTextBox);
			this.Controls.Add(this.usernameLabel);
			this.Controls.Add(this.DataSourceLabel);
			this.Name = "SetInformationModelCredentialsControl";
			((ISupportInitialize)this.errorProvider).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
