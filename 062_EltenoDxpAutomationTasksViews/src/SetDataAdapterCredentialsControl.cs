/*
 * Edits a SetDataAdapterCredentials model through a certificate picker, a credentials-profile
 * combo box, a username box and a masked password box. UpdateControlsCore copies the model into
 * the controls. It rebuilds the certificate list from the certificate store and the profile list
 * from the open document's data connections. The change handlers then write each edit back through
 * SaveChangesAndNotify. The password is stored through SetPassword together with the selected
 * X509Certificate2, so password edits are saved only while a real certificate is selected, and a
 * saved certificate that is not installed appears as a text placeholder until another is picked.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Automation.Tasks.Tasks;
using Elteno.Dxp.Automation.Tasks.Tasks.Implementation;
using Elteno.Dxp.Automation.Tasks.Views.SubControls;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Automation.Tasks.Views
{
	[DoNotUseOutsideAssembly]
	internal class SetDataAdapterCredentialsControl : BaseTasksControl
	{
		private readonly SetDataAdapterCredentials model;
		private IContainer components;
		private ComboBox certificateComboBox;
		private Label certificateLabel;
		private TextBox passwordTextBox;
		private Label passwordLabel;
		private TextBox usernameTextBox;
		private Label usernameLabel;
		private Label credentialsProfileLabel;
		private ComboBox credentialsProfileComboBox;
		private InformationErrorProvider errorProvider;
		/// <summary>
		/// Builds the controls without a model, so the model field stays null.
		/// </summary>
		private SetDataAdapterCredentialsControl()
		{
			this.InitializeComponent();
		}
		/// <summary>
		/// Keeps the model that UpdateControlsCore and the handlers read and write; this
		/// constructor does not chain, so it calls InitializeComponent itself.
		/// </summary>
		public SetDataAdapterCredentialsControl(SetDataAdapterCredentials model)
		{
			this.model = model;
			this.InitializeComponent();
		}
		/// <summary>
		/// Certificates read on the last refresh; the combo box items for real certificates are
		/// these same objects, which lets the handlers cast SelectedItem to X509Certificate2.
		/// </summary>
		private System.Collections.Generic.ICollection<X509Certificate2> allCertificates;
		/// <summary>
		/// True while index 0 of the certificate combo box holds the placeholder string for a saved
		/// certificate that was not found; OnCertificateComboBoxChanged removes it once a real
		/// certificate is picked.
		/// </summary>
		private bool certificateIsUnavailable;
		protected override void UpdateControlsCore()
		{
			base.UpdateControlsCore();
			// The certificate list is read again on every refresh; the combo box items are
			// cleared first, so each refresh lists the certificates once.
			this.certificateComboBox.Items.Clear();
			// Reset before the lookup so that a certificate found now undoes the locked password
			// box and the flag left by an earlier refresh.
			this.certificateIsUnavailable = false;
			this.passwordTextBox.Enabled = true;
			this.allCertificates = X509Utilities.ListCertificates(true, true, null);
			this.certificateComboBox.Items.
				AddRange(this.allCertificates.ToArray());
			// The model's certificate is matched by serial number, not by subject.
			var selectedCertificate = this.allCertificates.SingleOrDefault(c =>
				c.SerialNumber == this.model.X509CertificateSerialNumber);
			if (selectedCertificate != null)
			{
				this.certificateComboBox.SelectedItem = selectedCertificate;
			}
			else if (!String.IsNullOrEmpty(this.model.X509CertificateSubject))
			{
				// No installed certificate has the saved serial number, but the model still names
				// a subject: for subject "CN=Svc", the item "CN=Svc " plus the unavailable text
				// goes in at index 0, and the password box is locked because SetPassword needs a
				// real certificate.
				this.certificateIsUnavailable = true;
				this.errorProvider.SetError(this.certificateLabel,
					Localization.FormatInvariant(Elteno.Dxp.Automation.Tasks.Properties.Resources.JobFileX509CertificateSubjectNotFound,
						this.model.X509CertificateSubject));
				this.certificateComboBox.Items.Insert(0,
					this.model.X509CertificateSubject + " " + Properties.Resources.X509CertificateUnavailable);
				this.certificateComboBox.SelectedIndex = 0;
				this.passwordTextBox.Enabled = false;
			}
			else
			{
				// With neither a matching certificate nor a saved subject, nothing is selected and
				// the label shows a hint.
				this.errorProvider.SetError(this.certificateLabel, Properties.Resources.NoX509CertificateSelected);
			}
			this.credentialsProfileComboBox.Text = this.model.CredentialsProfile;
			this.usernameTextBox.Text = this.model.Username;
			if (this.model.HasClearTextPassword)
			{
				this.passwordTextBox.Text = this.model.ClearTextPassword;
			}
			else
			{
				// Without a clear-text password the stored one is not shown; ten spaces stand in
				// so the box looks filled, and OnPasswordTextBoxEnter clears them.
				this.passwordTextBox.Text = new string(' ', 10);
			}

			this.credentialsProfileComboBox.Items.Clear();
			var document = this.EditingContext.Application.Document;
			if (document != null)
			{
				// Collects the profile of each data connection whose source keeps its credentials
				// in a profile, skipping null connections, then drops duplicates and sorts by the
				// profile's text, ignoring case.
				var adapterDataSourceProfiles =
					(from x in document.Data.ManagedDataAccessPlan.DataConnections
						where x != null && x.ManagedDataConnectionLink.ManagedDataSource.DataSourceLink.
							      CredentialSettings.PersistenceOption == CredentialsPersistenceOption.UseProfile
						select x.ManagedDataConnectionLink.ManagedDataSource.DataSourceLink.CredentialSettings.Profile).Distinct().
						OrderBy(x => x.ToString(), StringComparer.OrdinalIgnoreCase).ToArray();
				this.credentialsProfileComboBox.Items.AddRange(adapterDataSourceProfiles);
			}
		}

		private void OnCertificateComboBoxChanged(object sender, EventArgs e)
		{
			// A real certificate was picked: clear the error, drop the placeholder item if it is
			// present, and save the password again for this certificate.
			if (this.certificateComboBox.SelectedItem is X509Certificate2 selectedCertificate)
			{
				this.errorProvider.SetError(this.certificateLabel, null);
				if (this.certificateIsUnavailable)
				{
					this.certificateComboBox.Items.RemoveAt(0);
					this.passwordTextBox.Enabled = true;
					this.certificateIsUnavailable = false;
				}
				if (!this.model.HasClearTextPassword)
				{
					this.passwordTextBox.Clear();
				}

				this.SaveChangesAndNotify(this.model, m =>
				{
					m.SetPassword(this.passwordTextBox.Text, selectedCertificate);
				});
			}
			else if (this.certificateComboBox.SelectedItem is string selectedText)
			{
				// The placeholder item is selected, so removing the appended unavailable text
				// recovers the subject for the error message.
				var subject = selectedText.Replace(" " + Properties.Resources.X509CertificateUnavailable, String.Empty);
				
				this.errorProvider.SetError(this.certificateLabel,
					Localization.FormatInvariant(Elteno.Dxp.Automation.Tasks.Properties.Resources.JobFileX509CertificateSubjectNotFound,
						subject));
			}
			else
			{
				this.errorProvider.SetError(this.certificateLabel, Properties.Resources.NoX509CertificateSelected);
			}
		}

		private void OnDataAdapterComboBoxChanged(object sender, EventArgs e)
		{
			this.SaveChangesAndNotify(this.model, m => m.CredentialsProfile = this.credentialsProfileComboBox.Text);
		}

		private void OnUsernameTextBoxChanged(object sender, EventArgs e)
		{
			this.SaveChangesAndNotify(this.model, m => m.Username = this.usernameTextBox.Text);
		}

		private void OnPasswordTextBoxChanged(object sender, EventArgs e)
		{
			// Edits are not saved while the placeholder or nothing is selected, because
			// SetPassword is only called with a real certificate.
			if (this.certificateComboBox.SelectedItem is X509Certificate2 selectedCertificate)
			{
				this.SaveChangesAndNotify(this.model, m => { m.SetPassword(this.passwordTextBox.Text, selectedCertificate); });
			}
		}

		private void OnPasswordTextBoxEnter(object sender, EventArgs e)
		{
			if (!this.model.HasClearTextPassword)
			{
				this.passwordTextBox.Clear();
			}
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
			ComponentResourceManager resources = new ComponentResourceManager(typeof(SetDataAdapterCredentialsControl));
			this.certificateComboBox = new ComboBox();
			this.certificateLabel = new Label();
			this.passwordTextBox = new TextBox();
			this.passwordLabel = new Label();
			this.usernameTextBox = new TextBox();
			this.usernameLabel = new Label();
			this.credentialsProfileLabel = new Label();
			this.credentialsProfileComboBox = new ComboBox();
			this.errorProvider = new InformationErrorProvider(this.components);
			((ISupportInitialize)this.errorProvider).BeginInit();
			this.SuspendLayout();
			// 
			// certificateComboBox
			// 
			resources.ApplyResources(this.certificateComboBox, "certificateComboBox");
			this.certificateComboBox.DisplayMember = "Subject";
			this.certificateComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.certificateComboBox.Name = "certificateComboBox";
			this.certificateComboBox.SelectedIndexChanged += new EventHandler(this.OnCertificateComboBoxChanged);
			// 
			// certificateLabel
			// 
			resources.ApplyResources(this.certificateLabel, "certificateLabel");
			this.certificateLabel.Name = "certificateLabel";
			// 
			// passwordTextBox
			// 
			resources.ApplyResources(this.passwordTextBox, "passwordTextBox");
			this.passwordTextBox.Name = "passwordTextBox";
			this.passwordTextBox.UseSystemPasswordChar = true;
			this.passwordTextBox.TextChanged += new EventHandler(this.OnPasswordTextBoxChanged);
			this.passwordTextBox.Enter += new EventHandler(this.OnPasswordTextBoxEnter);
			// 
			// passwordLabel
			// 
			resources.ApplyResources(this.passwordLabel, "passwordLabel");
			this.passwordLabel.Name = "passwordLabel";
			// 
			// usernameTextBox
			// 
			resources.ApplyResources(this.usernameTextBox, "usernameTextBox");
			this.usernameTextBox.Name = "usernameTextBox";
			this.usernameTextBox.TextChanged += new EventHandler(this.OnUsernameTextBoxChanged);
			// 
			// usernameLabel
			// 
			resources.ApplyResources(this.usernameLabel, "usernameLabel");
			this.usernameLabel.Name = "usernameLabel";
			// 
			// credentialsProfileLabel
			// 
			resources.ApplyResources(this.credentialsProfileLabel, "credentialsProfileLabel");
			this.credentialsProfileLabel.Name = "credentialsProfileLabel";
			// 
			// credentialsProfileComboBox
			// 
			resources.ApplyResources(this.credentialsProfileComboBox, "credentialsProfileComboBox");
			this.credentialsProfileComboBox.FormattingEnabled = true;
			this.credentialsProfileComboBox.Name = "credentialsProfileComboBox";
			this.credentialsProfileComboBox.TextChanged += new EventHandler(this.OnDataAdapterComboBoxChanged);
			// 
			// errorProvider
			// 
			this.errorProvider.ContainerControl = this;
			// 
			// SetDataAdapterCredentialsControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.credentialsProfileComboBox);
			this.Controls.Add(this.certificateComboBox);
			this.Controls.Add(this.certificateLabel);
			this.Controls.Add(this.passwordTextBox);
			this.Controls.Add(this.passwordLabel);
			this.Controls.Add(this.usernameTextBox);
			this.Controls.Add(this.usernameLabel);
			this.Controls.Add(this.credentialsProfileLabel);
			this.Name = "SetDataAdapterCredentialsControl";
			((ISupportInitialize)this.errorProvider).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
