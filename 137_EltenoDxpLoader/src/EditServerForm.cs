#region Imports

using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using System.Xml;
using Elteno.Dxp.Forms.SharedComponents;
using Elteno.Dxp.Framework.Login;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.WinForms;
using Elteno.Dxp.Services;
using Elteno.Dxp.Loader.Properties;

#endregion

namespace Elteno.Dxp.Loader
{
    /// <summary>
    /// A <see cref="Form"/> for specifying an Elteno Server.
    /// </summary>
    [FriendVisible(false)]
    internal class EditServerForm : Form
    {
        #region Private fields

        /// <summary>
        /// True once the display name is treated as the user's own text. While false, leaving the
        /// address box copies the address into the display name. On OK for a new LoginInfo, the
        /// display name is then left as LoginInfo.CreateAndDownloadManifest set it.
        /// </summary>
        private bool displayNameHasBeenEdited;
        /// <summary>
        /// Display name text captured on Enter, so that Leave can tell a real change from a visit
        /// that changed nothing.
        /// </summary>
        private string displayNameWhenEnteringField = string.Empty;

        #endregion Private fields

        #region Construction

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        private EditServerForm()
        {
            // Builds the controls only, so LoginInfo stays null.
            InitializeComponent();
        }

        /// <summary>
        /// Creates a new instance for the specified <see cref="LoginInfo"/>.
        /// </summary>
        /// <param name="loginInfo">
        /// The <see cref="LoginInfo"/> to use when showing the dialog or null if a new
        /// <see cref="LoginInfo"/> is to be created when the user clicks the Ok-button.
        /// </param>
        /// <param name="showRememberedArea">Whether the remembered deployment area is shown.</param>
        public EditServerForm(LoginInfo loginInfo, bool showRememberedArea)
        {
            // Assigned before the controls are built. A null value makes OkButtonClick create a
            // new LoginInfo.
            this.LoginInfo = loginInfo;

            this.InitializeComponent();

            if (!showRememberedArea)
            {
                this.rememberedAreaLabel.Visible = false;
                this.deleteAreaLinkLabel.Visible = false;
                this.label2.Visible = false;

                // Shrinks the form by the gap between the bottom of the display name box and the
                // top of the help button, keeping 16 pixels. For example, with the help button at
                // Y=200 and the box at Y=120 with height 20, the gap is 60, so the height drops by
                // 44.
                this.Height = this.Height - (this.helpButton.Location.Y - (this.displayNameTextBox.Location.Y + this.displayNameTextBox.Height) - 16);
            }

            if (loginInfo == null)
            {
                this.addressTextBox.Text = @"http://";
            }
            else
            {
                this.addressTextBox.Text = loginInfo.Server.Uri.ToString();
                this.displayNameTextBox.Text = loginInfo.DisplayName;

                // An existing name that differs from the address (case-sensitive) counts as
                // edited, so later address edits won't overwrite it.
                if (string.Compare(this.displayNameTextBox.Text, this.addressTextBox.Text, StringComparison.InvariantCulture) != 0)
                {
                    displayNameHasBeenEdited = true;
                }
            }

            // Puts the caret after the last character, with nothing selected.
            this.addressTextBox.Select(this.addressTextBox.Text.Length, 0);

            // "forget remembered area"
            if (loginInfo != null && loginInfo.Area != null && loginInfo.Area.Length > 0 && loginInfo.UserAllowedRememberDeploymentArea)
            {
                // The link appears only when the row is shown, an area is stored and remembering
                // it is allowed.
                this.deleteAreaLinkLabel.Visible = showRememberedArea;
                this.rememberedAreaLabel.Text = loginInfo.Area;
            }
            else
            {
                this.deleteAreaLinkLabel.Visible = false;
                this.rememberedAreaLabel.Text = Resources.EditServerForm_NoDeploymentAreaRemembered;
            }
        }

        #endregion Construction

        #region Public properties

        /// <summary>
        /// Gets the <see cref="Framework.Login.LoginInfo"/>.
        /// </summary>
        public LoginInfo LoginInfo
        {
            get;
            private set;
        }

        #endregion Public properties

        #region Private methods

        /// <summary>
        /// Validates the address by fetching its manifest before touching LoginInfo. Each
        /// WebException, NotSupportedException, UriFormatException or XmlException is caught below
        /// and shown without closing.
        /// </summary>
        private void OkButtonClick(object sender, EventArgs e)
        {
            try
            {
                Uri chosenAddress = new Uri(this.addressTextBox.Text.Trim());
                ManifestReader reader = ManifestReader.GetReader(chosenAddress, null);
                // Captured before LoginInfo is assigned below, so the display-name rule can still
                // tell that this is a new entry.
                bool createNewLoginInfo = this.LoginInfo == null;

                // May be a cluster connection...
                // If so, prompt for using the public endpoint for login
                if (reader.ServerInformation.Authentication == AuthenticationScheme.Cluster)
                {
                    Uri baseUri = reader.ServerInformation.BaseUri;
                    Uri publicEndpoint = reader.ServerInformation.PublicEndpoints.FirstOrDefault();
                    if (publicEndpoint != null)
                    {
                        // Check if hosts are significantly different
                        if (publicEndpoint.Scheme != baseUri.Scheme || publicEndpoint.Host != baseUri.Host || publicEndpoint.Port != baseUri.Port)
                        {
                            DialogResult choice = MessageBox.Show(Localization.Format(Properties.Resources.EditServerForm_UsePublicAddress, baseUri, publicEndpoint, Environment.NewLine + Environment.NewLine),
                                Text, MessageBoxButtons.YesNo, MessageBoxIcon.None, MessageBoxDefaultButton.Button1,
                                MessageBoxUtilities.GetMessageBoxOptions(this));
                            // Yes replaces the reader with one for the public endpoint. No keeps
                            // the address the user typed.
                            if (choice == DialogResult.Yes)
                            {
                                // Use the public endpoint
                                reader = ManifestReader.GetReader(publicEndpoint, null);
                            }
                        }
                    }
                }

                if (LoginInfo == null)
                {
                    // The server URI comes from the manifest, which can differ from the typed
                    // address or be the public endpoint.
                    LoginInfo = LoginInfo.CreateAndDownloadManifest(reader.ServerInformation.Uri);
                }
                else
                {
                    LoginInfo.UpdateWithNewServerAndDownloadManifest(reader.ServerInformation.Uri);
                }

                // Clears any stored area once remembering is disallowed, including after the
                // forget link was clicked.
                if (!LoginInfo.UserAllowedRememberDeploymentArea)
                {
                    LoginInfo.Area = string.Empty;
                }
                
                string displayName = string.Empty;
                bool isValidUri = false;

                try
                {
                    displayName = new Uri(this.displayNameTextBox.Text.Trim()).ToString();
                    isValidUri = true;
                }
                catch (UriFormatException)
                {
                }

                string displayNameToStore = this.displayNameTextBox.Text.Trim();

                // The normalised form is stored only when it matches the typed address, ignoring
                // case. Otherwise the trimmed raw text is kept.
                if (isValidUri && string.Compare(displayName, chosenAddress.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                {
                    displayNameToStore = displayName;
                }

                // A new LoginInfo gets the typed name only if the user edited it. An existing one
                // is always overwritten.
                if (createNewLoginInfo)
                {
                    if (displayNameHasBeenEdited)
                    {
                        this.LoginInfo.DisplayName = displayNameToStore;
                    }
                }
                else
                {
                    this.LoginInfo.DisplayName = displayNameToStore;
                }

                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            catch (WebException ex)
            {
                // The dialog stays open so the user can correct the address and retry.
                ErrorDialog.ShowDialog(Resources.ErrorCaption_CommunicationError,
                                       Resources.ErrorMessage_CommunicationError, ex,
                                       MessageBoxIcon.Exclamation);
            }
            catch (NotSupportedException ex)
            {
                // Gets the same invalid-address message as a malformed URI.
                ErrorDialog.ShowDialog(Resources.ErrorCaption_IncorrectAddress,
                                       Resources.ErrorMessage_InvalidUri, ex, MessageBoxIcon.Exclamation);
            }
            catch (UriFormatException ex)
            {
                ErrorDialog.ShowDialog(Resources.ErrorCaption_IncorrectAddress,
                                       Resources.ErrorMessage_InvalidUri, ex,
                                       MessageBoxIcon.Exclamation);
            }
            catch (XmlException ex)
            {
                ErrorDialog.ShowDialog(Resources.ErrorCaption_InvalidManifestXml,
                                       Resources.ErrorMessage_InvalidManifestXml, ex, MessageBoxIcon.Exclamation);
            }
        }

        private void CancelButtonClick(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void HelpButtonClick(object sender, EventArgs e)
        {
            // Uses the help namespace, navigator and keyword that InitializeComponent loads from
            // resources.
            Help.ShowHelp(this, this.helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this),
                          this.helpProvider.GetHelpKeyword(this));
        }

        private void LinkLabelClick(object sender, MouseEventArgs e)
        {
            // Updates the labels at once. An existing LoginInfo loses its area and permission
            // directly on the object, whether or not OK is pressed later.
            this.deleteAreaLinkLabel.Visible = false;
            this.rememberedAreaLabel.Text = Resources.EditServerForm_NoDeploymentAreaRemembered;
            if (this.LoginInfo != null)
            {
                this.LoginInfo.Area = string.Empty;
                this.LoginInfo.UserAllowedRememberDeploymentArea = false;
            }
        }

        private void AddressTextBoxLeave(object sender, EventArgs e)
        {
            if (!displayNameHasBeenEdited)
            {
                // Keeps the display name mirroring the address until the user edits it.
                this.displayNameTextBox.Text = this.addressTextBox.Text;
            }
        }

        private void DisplayNameTextBoxLeave(object sender, EventArgs e)
        {
            // An empty or blank name is replaced by a default and counts as unedited again.
            if (this.displayNameTextBox.Text.Trim().Length == 0)
            {
                if (this.LoginInfo != null)
                {
                    // If the address still matches the stored server (ignoring case), restores the
                    // server's display name, falling back to its URI.
                    if (string.Compare(addressTextBox.Text.Trim(), this.LoginInfo.Server.Uri.ToString(),
                            StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        this.displayNameTextBox.Text =
                            this.LoginInfo.Server.DisplayName ?? LoginInfo.Server.Uri.ToString();
                    }
                    else
                    {
                        this.displayNameTextBox.Text = this.addressTextBox.Text;
                    }
                }
                else
                {
                    this.displayNameTextBox.Text = this.addressTextBox.Text;
                }

                displayNameHasBeenEdited = false;
            }
            else
            {
                // Only a change made during this visit marks the name as edited. Leaving it
                // unchanged keeps the earlier flag.
                if (string.Compare(this.displayNameTextBox.Text, displayNameWhenEnteringField, StringComparison.InvariantCulture) != 0)
                {
                    displayNameHasBeenEdited = true;
                }
            }
        }

        private void DisplayNameTextBoxEnter(object sender, EventArgs e)
        {
            // Snapshot compared in DisplayNameTextBoxLeave.
            this.displayNameWhenEnteringField = this.displayNameTextBox.Text;
        }

        #endregion Private methods

        #region Overrides

        /// <exclude/>
        protected override void Dispose(bool disposing)
        {
            // Releases the designer's components container along with the form.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion Overrides

        #region Windows Form Designer generated code

        /// <summary>
        /// Controls created and laid out by InitializeComponent.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private Label label1;
        private TextBox addressTextBox;
        private Label label2;
        private DxpHelpProvider helpProvider;
        private LinkLabel deleteAreaLinkLabel;
        private Label rememberedAreaLabel;
        private Label label3;
        private TextBox displayNameTextBox;
        private StandardButton cancelButton;
        private StandardButton okButton;
        private StandardButton helpButton;

        /// <summary>
        /// Positions and texts come from the form's resources through ApplyResources, and event
        /// handlers are wired here. AcceptButton and CancelButton bind the Enter and Esc keys to OK
        /// and Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(EditServerForm));
            this.label1 = new System.Windows.Forms.Label();
            this.addressTextBox = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.deleteAreaLinkLabel = new System.Windows.Forms.LinkLabel();
            this.rememberedAreaLabel = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.displayNameTextBox = new System.Windows.Forms.TextBox();
            this.okButton = new Elteno.Dxp.Forms.SharedComponents.StandardButton();
            this.helpButton = new Elteno.Dxp.Forms.SharedComponents.StandardButton();
            this.cancelButton = new Elteno.Dxp.Forms.SharedComponents.StandardButton();
            this.helpProvider = new Elteno.Dxp.Loader.DxpHelpProvider();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            this.helpProvider.SetShowHelp(this.label1, ((bool)(resources.GetObject("label1.ShowHelp"))));
            // 
            // addressTextBox
            // 
            resources.ApplyResources(this.addressTextBox, "addressTextBox");
            this.addressTextBox.ForeColor = System.Drawing.Color.Black;
            this.addressTextBox.Name = "addressTextBox";
            this.helpProvider.SetShowHelp(this.addressTextBox, ((bool)(resources.GetObject("addressTextBox.ShowHelp"))));
            this.addressTextBox.Leave += new System.EventHandler(this.AddressTextBoxLeave);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            this.helpProvider.SetShowHelp(this.label2, ((bool)(resources.GetObject("label2.ShowHelp"))));
            // 
            // deleteAreaLinkLabel
            // 
            resources.ApplyResources(this.deleteAreaLinkLabel, "deleteAreaLinkLabel");
            this.deleteAreaLinkLabel.Name = "deleteAreaLinkLabel";
            this.helpProvider.SetShowHelp(this.deleteAreaLinkLabel, ((bool)(resources.GetObject("deleteAreaLinkLabel.ShowHelp"))));
            this.deleteAreaLinkLabel.TabStop = true;
            this.deleteAreaLinkLabel.MouseClick += new System.Windows.Forms.MouseEventHandler(this.LinkLabelClick);
            // 
            // rememberedAreaLabel
            // 
            resources.ApplyResources(this.rememberedAreaLabel, "rememberedAreaLabel");
            this.rememberedAreaLabel.Name = "rememberedAreaLabel";
            this.helpProvider.SetShowHelp(this.rememberedAreaLabel, ((bool)(resources.GetObject("rememberedAreaLabel.ShowHelp"))));
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            this.helpProvider.SetShowHelp(this.label3, ((bool)(resources.GetObject("label3.ShowHelp"))));
            // 
            // displayNameTextBox
            // 
            resources.ApplyResources(this.displayNameTextBox, "displayNameTextBox");
            this.displayNameTextBox.Name = "displayNameTextBox";
            this.helpProvider.SetShowHelp(this.displayNameTextBox, ((bool)(resources.GetObject("displayNameTextBox.ShowHelp"))));
            this.displayNameTextBox.Enter += new System.EventHandler(this.DisplayNameTextBoxEnter);
            this.displayNameTextBox.Leave += new System.EventHandler(this.DisplayNameTextBoxLeave);
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.BackColor = System.Drawing.Color.White;
            this.okButton.CausesValidation = false;
            this.okButton.CornerRadius = 2;
            this.okButton.Cursor = System.Windows.Forms.Cursors.Default;
            this.okButton.DisabledFillColor = System.Drawing.Color.Transparent;
            this.okButton.DisabledLineColor = System.Drawing.Color.FromArgb(201, 201, 206);
            this.okButton.DisabledTextColor = System.Drawing.Color.FromArgb(201, 201, 206);
            this.okButton.EnabledFillColor = System.Drawing.Color.Transparent;
            this.okButton.EnabledLineColor = System.Drawing.Color.FromArgb(193, 193, 193);
            this.okButton.EnabledTextColor = System.Drawing.Color.Black;
            this.okButton.HoverFillColor = System.Drawing.Color.Transparent;
            this.okButton.HoverLineColor = System.Drawing.Color.FromArgb(193, 193, 193);
            this.okButton.HoverTextColor = System.Drawing.Color.FromArgb(114, 137, 249);
            this.okButton.Name = "okButton";
            this.okButton.PressedFillColor = System.Drawing.Color.Transparent;
            this.okButton.PressedLineColor = System.Drawing.Color.FromArgb(51, 51, 255);
            this.okButton.PressedTextColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.helpProvider.SetShowHelp(this.okButton, ((bool)(resources.GetObject("okButton.ShowHelp"))));
            this.okButton.UseVisualStyleBackColor = false;
            this.okButton.Click += new System.EventHandler(this.OkButtonClick);
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.BackColor = System.Drawing.Color.White;
            this.helpButton.CausesValidation = false;
            this.helpButton.CornerRadius = 2;
            this.helpButton.Cursor = System.Windows.Forms.Cursors.Default;
            this.helpButton.DisabledFillColor = System.Drawing.Color.Transparent;
            this.helpButton.DisabledLineColor = System.Drawing.Color.FromArgb(201, 201, 206);
            this.helpButton.DisabledTextColor = System.Drawing.Color.FromArgb(201, 201, 206);
            this.helpButton.EnabledFillColor = System.Drawing.Color.Transparent;
            this.helpButton.EnabledLineColor = System.Drawing.Color.FromArgb(193, 193, 193);
            this.helpButton.EnabledTextColor = System.Drawing.Color.Black;
            this.helpButton.HoverFillColor = System.Drawing.Color.Transparent;
            this.helpButton.HoverLineColor = System.Drawing.Color.FromArgb(193, 193, 193);
            this.helpButton.HoverTextColor = System.Drawing.Color.FromArgb(114, 137, 249);
            this.helpButton.Name = "helpButton";
            this.helpButton.PressedFillColor = System.Drawing.Color.Transparent;
            this.helpButton.PressedLineColor = System.Drawing.Color.FromArgb(51, 51, 255);
            this.helpButton.PressedTextColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.helpProvider.SetShowHelp(this.helpButton, ((bool)(resources.GetObject("helpButton.ShowHelp"))));
            this.helpButton.UseVisualStyleBackColor = false;
            this.helpButton.Click += new System.EventHandler(this.HelpButtonClick);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.BackColor = System.Drawing.Color.White;
            this.cancelButton.CausesValidation = false;
            this.cancelButton.CornerRadius = 2;
            this.cancelButton.Cursor = System.Windows.Forms.Cursors.Default;
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.DisabledFillColor = System.Drawing.Color.Transparent;
            this.cancelButton.DisabledLineColor = System.Drawing.Color.FromArgb(201, 201, 206);
            this.cancelButton.DisabledTextColor = System.Drawing.Color.FromArgb(201, 201, 206);
            this.cancelButton.EnabledFillColor = System.Drawing.Color.Transparent;
            this.cancelButton.EnabledLineColor = System.Drawing.Color.FromArgb(193, 193, 193);
            this.cancelButton.EnabledTextColor = System.Drawing.Color.Black;
            this.cancelButton.HoverFillColor = System.Drawing.Color.Transparent;
            this.cancelButton.HoverLineColor = System.Drawing.Color.FromArgb(193, 193, 193);
            this.cancelButton.HoverTextColor = System.Drawing.Color.FromArgb(114, 137, 249);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.PressedFillColor = System.Drawing.Color.Transparent;
            this.cancelButton.PressedLineColor = System.Drawing.Color.FromArgb(51, 51, 255);
            this.cancelButton.PressedTextColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.helpProvider.SetShowHelp(this.cancelButton, ((bool)(resources.GetObject("cancelButton.ShowHelp"))));
            this.cancelButton.UseVisualStyleBackColor = false;
            this.cancelButton.Click += new System.EventHandler(this.CancelButtonClick);
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // EditServerForm
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.displayNameTextBox);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.rememberedAreaLabel);
            this.Controls.Add(this.deleteAreaLinkLabel);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.addressTextBox);
            this.Controls.Add(this.label1);
            this.DoubleBuffered = true;
            this.ForeColor = System.Drawing.Color.Black;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EditServerForm";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion Windows Form Designer generated code
    }
}
