/*
 * A Windows Forms dialog that offers ways to share a saved library entry: a library link, an
 * optional web client link, and a prepared mailto message. The constructor keeps the entry, its
 * path and the library manager, then builds the web client link once. If that link is empty, the
 * web panel is hidden and the form shrinks. The thinLinkPanelHidden flag records this, so the
 * email handler and later checks leave that link out. The handlers build the links again each time
 * they are clicked rather than caching them, and they show any failure to build or open a link
 * through ErrorDialog, using the help provider's namespace and keyword.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Authentication;
using System.Text;
using System.Windows.Forms;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application.Library
{
	[DoNotUseOutsideAssembly]
	internal class PublishingResultsDistributionDialog : Form
	{
		private readonly LibraryEntry savedEntry;
		private readonly string entryPath;
		private readonly InternalLibraryManager libraryManager;
		/// <summary>
		/// Set to true once the web client panel has been hidden; it keeps the 70 pixel shrink from
		/// being applied twice and tells the constructor and emailButton_Click whether to include
		/// the web client link.
		/// </summary>
		private bool thinLinkPanelHidden;

		private PublishingResultsDistributionDialog()
		{
			InitializeComponent();

			// fixup max sizes of LinkLabels once buttons have moved
			Size maxSize = linkLink.MaximumSize;
			// Caps each link label so it ends 4 pixels before its copy button; for example, a
			// label at left 50 and a button at left 400 gives a width of 346. This must follow
			// InitializeComponent, because the resources applied there set the final positions.
			maxSize.Width = copyLinkButton.Left - linkLink.Left - 4;
			linkLink.MaximumSize = maxSize;

			maxSize = linkThinLink.MaximumSize;
			maxSize.Width = copyLinkThinButton.Left - linkThinLink.Left - 4;
			linkThinLink.MaximumSize = maxSize;
		}

		public PublishingResultsDistributionDialog(string caption, InternalLibraryManager libraryManager, LibraryEntry savedEntry)
			: this()
		{
			Text = caption;
			this.libraryManager = libraryManager;
			this.savedEntry = savedEntry;
			entryPath = savedEntry.Path;

			// The flag is still false at construction, so the test comes down to whether
			// CreateWebClientLink returned an empty string, which it does when no link can be made
			// or the URL is rejected.
			if (string.IsNullOrEmpty(CreateWebClientLink()) && !thinLinkPanelHidden == true)
			{
				copyThinLinkPanel.Hide();
				// The form loses a fixed 70 pixels of height along with the hidden panel.
				Height -= 70;
				thinLinkPanelHidden = true;
			}

			images.Images.Add("link", Resources.LibraryLink);
			images.Images.Add("linkThin", Resources.ThinLogoForPublishDialog);
			images.Images.Add("mail", Resources.LibraryMail);

			// These lookups use the keys that were just added to the image list above.
			linkPicture.Image = images.Images["link"];
			linkThinPicture.Image = images.Images["linkThin"];
			mailPicture.Image = images.Images["mail"];

			// do not know if this can be localized. This text must be entered in the
			// email body and it is sent using StandardCulture
			descriptionLabel.Text = string.Format(CultureInfo.InvariantCulture, Resources.LibraryEntryPublished, this.savedEntry.Title);
			// The label shows the raw entry path, while clicking or copying it uses
			// GetMelbeNoLinkOrLibraryLink instead.
			linkLink.Text = entryPath;
			if (!thinLinkPanelHidden == true)
			{
				linkThinLink.Text = CreateWebClientLink();
			}
		}

		private void emailButton_Click(object sender, EventArgs e)
		{
			// An encoded line feed, because the whole mailto string is handed to WebLink.Open as a
			// single URI.
			string newLine = @"%0A";

			string sendMailSubject = string.Format(CultureInfo.InvariantCulture, Resources.LibraryPublishMailSubject, savedEntry.ModifiedByDisplayName);
			string sendMailTitle = string.Format(CultureInfo.InvariantCulture, Resources.LibraryPublishMailTitle, newLine, WebLink.EncodeUrl(savedEntry.Title));

			string sendMailLocation = string.Empty;

			// Try calling the integrated client. This will fail if we are not connected
			// to the library. If this happens, the mail will have no location.
			try
			{
				// If no link can be obtained, the LibraryException leaves the location empty but
				// the mail is still composed.
				sendMailLocation = string.Format(CultureInfo.InvariantCulture, Resources.LibraryPublishMailLocation, newLine, WebLink.EncodeUrl(GetMelbeNoLinkOrLibraryLink()));
			}
			catch (LibraryException)
			{
				sendMailLocation = string.Empty;
			}

			string sendMailThinLocation = string.Empty;
			// If building the link throws a LibraryException, an empty encoded link is still
			// formatted into the location line.
			if (!thinLinkPanelHidden == true)
			{
				string encodedThinLink;
				try
				{
					encodedThinLink = CreateWebClientLink();
				}
				catch (LibraryException)
				{
					encodedThinLink = string.Empty;
				}
				encodedThinLink = WebLink.EncodeUrl(encodedThinLink);
				sendMailThinLocation = string.Format(CultureInfo.InvariantCulture, Resources.LibraryPublishMailThinLocation, newLine, encodedThinLink);
			}

			string sendMailPath = string.Format(CultureInfo.InvariantCulture, Resources.LibraryPublishMailPath, newLine, WebLink.EncodeUrl(entryPath));
			// A neutral UI culture is first turned into a specific one, because date formatting
			// needs a specific culture.
			string sendMailTime = string.Format(GetSpecificCulture(CultureInfo.CurrentUICulture), Resources.LibraryPublishMailTime, newLine, savedEntry.ModifiedDate);
			string sendMailAuthor = string.Format(CultureInfo.InvariantCulture, Resources.LibraryPublishMailAuthor, newLine, WebLink.EncodeUrl(savedEntry.ModifiedByDisplayName));

			// The body order is title, location, optional web client location, path, time and
			// author, with two encoded newlines between parts so that a blank line separates them.
			StringBuilder sb = new StringBuilder();
			sb.Append("mailto:"); // just a mail no recipient specified
			sb.Append("?subject=");
			sb.Append(sendMailSubject);
			sb.Append("&body=");
			sb.Append(sendMailTitle);
			sb.Append(newLine);
			sb.Append(newLine);
			sb.Append(sendMailLocation);
			if (!thinLinkPanelHidden == true)
			{
				sb.Append(newLine);
				sb.Append(newLine);
				sb.Append(sendMailThinLocation);
			}
			sb.Append(newLine);
			sb.Append(newLine);
			sb.Append(sendMailPath);
			sb.Append(newLine);
			sb.Append(newLine);
			sb.Append(sendMailTime);
			sb.Append(newLine);
			sb.Append(newLine);
			sb.Append(sendMailAuthor);
			string processCommand = sb.ToString();
			// The boolean result is ignored, because TryStartProcess already reports failures in a
			// dialog.
			TryStartProcess(processCommand, Resources.CouldNotOpenLink);
		}

		/// <summary>
		/// Returns a TIBCO Elteno link if the library entry supports it or a link to the library entry in the library
		/// </summary>
		/// <returns>A TIBCO Elteno link or a Library link</returns>
		private string GetMelbeNoLinkOrLibraryLink()
		{
			MelbeNoLink melbeNoLink;
			// When TryCreateLink fails, the library manager's web link for the entry id is used
			// instead; callers catch the LibraryException that either path can raise.
			if (MelbeNoLink.TryCreateLink(savedEntry, out melbeNoLink))
			{
				// Both output flags are passed together, so ToString may produce either a client
				// link or a library link.
				return melbeNoLink.ToString(MelbeNoLink.PreferredOutput.ClientLink | MelbeNoLink.PreferredOutput.LibraryLink);
			}
			return libraryManager.GetLibraryWebLink(savedEntry.Id);
		}

		private void copyLinkButton_Click(object sender, EventArgs e)
		{
			try
			{
				ClipboardHelper.TrySetText(GetMelbeNoLinkOrLibraryLink(), true);
			}
			catch (LibraryException ex)
			{
				// The dialog is not connected to the Library so show an error dialog
				ErrorDialog.ShowDialog(Text, Resources.CouldNotOpenLink, ex, helpProvider.HelpNamespace, helpProvider.GetHelpKeyword(this));
			}
		}

		private void copyLinkThinButton_Click(object sender, EventArgs e)
		{
			try
			{
				// If CreateWebClientLink returns an empty string, that empty string is what gets
				// copied.
				ClipboardHelper.TrySetText(CreateWebClientLink(), true);
			}

			// The dialog is not connected to the Library so show an error dialog
			catch (LibraryException ex)
			{
				ErrorDialog.ShowDialog(Text, Resources.CouldNotOpenLink, ex, helpProvider.HelpNamespace, helpProvider.GetHelpKeyword(this));
			}
		}

		private void helpButton_Click(object sender, System.EventArgs e)
		{
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}

		private void linkLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// As with the copy button, a failure to get the link is shown in an error dialog.
			string processCommand;
			try
			{
				processCommand = GetMelbeNoLinkOrLibraryLink();
			}
			catch (LibraryException ex)
			{
				ErrorDialog.ShowDialog(Text, Resources.CouldNotOpenLink, ex, helpProvider.HelpNamespace, helpProvider.GetHelpKeyword(this));
				return;
			}

			TryStartProcess(processCommand, Resources.CouldNotOpenLink);
		}

		private void linkThinLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				string processCommand = CreateWebClientLink();
				TryStartProcess(processCommand, Resources.CouldNotOpenLink);
			}
			catch (WebException ex)
			{
				//The CreateWebClientLink method can throw a WebException if no web server is configured.
				//Catch the exception and open an errormessagebox
				ErrorDialog.ShowDialog(Text, Resources.CouldNotOpenLink, ex, helpProvider.HelpNamespace, helpProvider.GetHelpKeyword(this));
			}
			catch (AuthenticationException ex)
			{
				//The CreateWebClientLink method can throw AuthenticationException if the web client verification
				//returns an unauthroized message. Most likely due to an invalid username.
				ErrorDialog.ShowDialog(Text, Resources.CouldNotOpenLink, ex, helpProvider.HelpNamespace, helpProvider.GetHelpKeyword(this));
			}
			catch (LibraryException ex)
			{
				//The CreateWebClientLink method can throw LibraryException if we are not connected to the library
				//Catch LibraryException and open an errormessagebox
				ErrorDialog.ShowDialog(Text, Resources.CouldNotOpenLink, ex, helpProvider.HelpNamespace, helpProvider.GetHelpKeyword(this));
			}
			catch (InvalidOperationException ex)
			{
				//The CreateWebClientLink method can throw a InvalidOperationException if the web server URL is not valid
				//Catch the exception and open an errormessagebox
				ErrorDialog.ShowDialog(Text, Resources.CouldNotOpenLink, ex, helpProvider.HelpNamespace, helpProvider.GetHelpKeyword(this));
			}
		}

		/// <summary>
		/// Returns true only when WebLink.Open completes. For the four caught exception types it
		/// shows errorMessage and returns false; any other exception reaches the caller.
		/// </summary>
		private bool TryStartProcess(string processCommand, string errorMessage)
		{
			bool parseSuccess = false;
			try
			{
				WebLink.Open(processCommand);
				parseSuccess = true;
			}
			catch (ObjectDisposedException ex)
			{
				ErrorDialog.ShowDialog(Text, errorMessage, ex, helpProvider.HelpNamespace, helpProvider.GetHelpKeyword(this));
				return parseSuccess;
			}
			catch (Win32Exception ex)
			{
				ErrorDialog.ShowDialog(Text, errorMessage, ex, helpProvider.HelpNamespace, helpProvider.GetHelpKeyword(this));
				return parseSuccess;
			}
			catch (FileNotFoundException ex)
			{
				ErrorDialog.ShowDialog(Text, errorMessage, ex, helpProvider.HelpNamespace, helpProvider.GetHelpKeyword(this));
				return parseSuccess;
			}
			catch (ArgumentException ex)
			{
				ErrorDialog.ShowDialog(Text, errorMessage, ex, helpProvider.HelpNamespace, helpProvider.GetHelpKeyword(this));
				return parseSuccess;

			}
			return parseSuccess;
		}

		/// <summary>
		/// Neutral cultures are rebuilt through CultureFactory from their name; specific cultures
		/// are returned unchanged.
		/// </summary>
		private static CultureInfo GetSpecificCulture(CultureInfo ci)
		{
			if (ci.IsNeutralCulture)
			{
				return CultureFactory.CreateCulture(ci.Name);
			}
			return ci;
		}

		/// <summary>
		/// Returns an empty string when no link can be created, when GetWebPlayerUrl returns null,
		/// or when it throws ArgumentException. Other exception types reach the caller, which is
		/// why linkThinLink_LinkClicked catches them.
		/// </summary>
		private string CreateWebClientLink()
		{
			string webClientLink = string.Empty;
			try
			{
				MelbeNoLink eltenoLink;
				if (MelbeNoLink.TryCreateLink(savedEntry, out eltenoLink))
				{
					Uri webClientUri = eltenoLink.GetWebPlayerUrl(MelbeNoLink.PreferredOutput.WebPlayerAnalysisLink);
					if (webClientUri != null)
					{
						webClientLink = webClientUri.AbsoluteUri;
					}
				}
			}
			catch (ArgumentException)
			{
				//The GetWebPlayerUrl might throw an ArgumentException if the generated URL is invalid,
				//but to prevent this to stop the dialog from appearing an empty link is used instead.
			}

			return webClientLink;
		}

		private void HideWebPlayerLink()
		{
			// Uses the same guard as the constructor, so calling it again after the panel is
			// hidden changes nothing.
			if (thinLinkPanelHidden == false)
			{
				copyThinLinkPanel.Hide();
				Height -= 70;
				thinLinkPanelHidden = true;
			}
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Disposing the components container also disposes the ImageList and ToolTip that were
			// created with it.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Most sizes, positions and texts come from the form's resource file through
		/// ApplyResources, so the width fixup in the constructor has to run after this method.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PublishingResultsDistributionDialog));
			this.closeButton = new System.Windows.Forms.Button();
			this.helpButton = new System.Windows.Forms.Button();
			this.descriptionLabel = new System.Windows.Forms.Label();
			this.images = new System.Windows.Forms.ImageList(this.components);
			this.linkPicture = new System.Windows.Forms.PictureBox();
			this.mailPicture = new System.Windows.Forms.PictureBox();
			this.linkText = new System.Windows.Forms.Label();
			this.sendEmailText = new System.Windows.Forms.Label();
			this.copyLinkButton = new System.Windows.Forms.Button();
			this.emailButton = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.copyLinkThinButton = new System.Windows.Forms.Button();
			this.helpProvider = new Elteno.Dxp.Forms.DxpHelpProvider();
			this.linkThinLink = new System.Windows.Forms.LinkLabel();
			this.linkThinText = new System.Windows.Forms.Label();
			this.linkThinPicture = new System.Windows.Forms.PictureBox();
			this.copyThinLinkPanel = new System.Windows.Forms.Panel();
			this.sendEmailPanel = new System.Windows.Forms.Panel();
			this.linkLink = new System.Windows.Forms.LinkLabel();
			this.copyLinkPanel = new System.Windows.Forms.Panel();
			((System.ComponentModel.ISupportInitialize)(this.linkPicture)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.mailPicture)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.linkThinPicture)).BeginInit();
			this.copyThinLinkPanel.SuspendLayout();
			this.sendEmailPanel.SuspendLayout();
			this.copyLinkPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// closeButton
			// 
			resources.ApplyResources(this.closeButton, "closeButton");
			this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.closeButton.Name = "closeButton";
			this.closeButton.UseVisualStyleBackColor = true;
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
			// 
			// descriptionLabel
			// 
			resources.ApplyResources(this.descriptionLabel, "descriptionLabel");
			this.descriptionLabel.Name = "descriptionLabel";
			// 
			// images
			// 
			this.images.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			resources.ApplyResources(this.images, "images");
			this.images.TransparentColor = System.Drawing.Color.Fuchsia;
			// 
			// linkPicture
			// 
			resources.ApplyResources(this.linkPicture, "linkPicture");
			this.linkPicture.Name = "linkPicture";
			this.linkPicture.TabStop = false;
			// 
			// mailPicture
			// 
			resources.ApplyResources(this.mailPicture, "mailPicture");
			this.mailPicture.Name = "mailPicture";
			this.mailPicture.TabStop = false;
			// 
			// linkText
			// 
			resources.ApplyResources(this.linkText, "linkText");
			this.linkText.Name = "linkText";
			// 
			// sendEmailText
			// 
			resources.ApplyResources(this.sendEmailText, "sendEmailText");
			this.sendEmailText.Name = "sendEmailText";
			// 
			// copyLinkButton
			// 
			resources.ApplyResources(this.copyLinkButton, "copyLinkButton");
			this.copyLinkButton.Name = "copyLinkButton";
			this.toolTip.SetToolTip(this.copyLinkButton, resources.GetString("copyLinkButton.ToolTip"));
			this.copyLinkButton.UseVisualStyleBackColor = true;
			this.copyLinkButton.Click += new System.EventHandler(this.copyLinkButton_Click);
			// 
			// emailButton
			// 
			resources.ApplyResources(this.emailButton, "emailButton");
			this.emailButton.Name = "emailButton";
			this.toolTip.SetToolTip(this.emailButton, resources.GetString("emailButton.ToolTip"));
			this.emailButton.UseVisualStyleBackColor = true;
			this.emailButton.Click += new System.EventHandler(this.emailButton_Click);
			// 
			// panel1
			// 
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.BackColor = System.Drawing.SystemColors.ControlDark;
			this.panel1.Name = "panel1";
			this.helpProvider.SetShowHelp(this.panel1, ((bool)(resources.GetObject("panel1.ShowHelp"))));
			// 
			// copyLinkThinButton
			// 
			resources.ApplyResources(this.copyLinkThinButton, "copyLinkThinButton");
			this.copyLinkThinButton.Name = "copyLinkThinButton";
			this.helpProvider.SetShowHelp(this.copyLinkThinButton, ((bool)(resources.GetObject("copyLinkThinButton.ShowHelp"))));
			this.toolTip.SetToolTip(this.copyLinkThinButton, resources.GetString("copyLinkThinButton.ToolTip"));
			this.copyLinkThinButton.UseVisualStyleBackColor = true;
			this.copyLinkThinButton.Click += new System.EventHandler(this.copyLinkThinButton_Click);
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// linkThinLink
			// 
			this.linkThinLink.AutoEllipsis = true;
			resources.ApplyResources(this.linkThinLink, "linkThinLink");
			this.linkThinLink.MaximumSize = new System.Drawing.Size(340, 30);
			this.linkThinLink.Name = "linkThinLink";
			this.helpProvider.SetShowHelp(this.linkThinLink, ((bool)(resources.GetObject("linkThinLink.ShowHelp"))));
			this.linkThinLink.TabStop = true;
			this.linkThinLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkThinLink_LinkClicked);
			// 
			// linkThinText
			// 
			resources.ApplyResources(this.linkThinText, "linkThinText");
			this.linkThinText.Name = "linkThinText";
			this.helpProvider.SetShowHelp(this.linkThinText, ((bool)(resources.GetObject("linkThinText.ShowHelp"))));
			// 
			// linkThinPicture
			// 
			resources.ApplyResources(this.linkThinPicture, "linkThinPicture");
			this.linkThinPicture.Name = "linkThinPicture";
			this.helpProvider.SetShowHelp(this.linkThinPicture, ((bool)(resources.GetObject("linkThinPicture.ShowHelp"))));
			this.linkThinPicture.TabStop = false;
			// 
			// copyThinLinkPanel
			// 
			this.copyThinLinkPanel.Controls.Add(this.linkThinPicture);
			this.copyThinLinkPanel.Controls.Add(this.linkThinText);
			this.copyThinLinkPanel.Controls.Add(this.copyLinkThinButton);
			this.copyThinLinkPanel.Controls.Add(this.linkThinLink);
			resources.ApplyResources(this.copyThinLinkPanel, "copyThinLinkPanel");
			this.copyThinLinkPanel.Name = "copyThinLinkPanel";
			this.helpProvider.SetShowHelp(this.copyThinLinkPanel, ((bool)(resources.GetObject("copyThinLinkPanel.ShowHelp"))));
			// 
			// sendEmailPanel
			// 
			resources.ApplyResources(this.sendEmailPanel, "sendEmailPanel");
			this.sendEmailPanel.Controls.Add(this.mailPicture);
			this.sendEmailPanel.Controls.Add(this.sendEmailText);
			this.sendEmailPanel.Controls.Add(this.emailButton);
			this.sendEmailPanel.Name = "sendEmailPanel";
			this.helpProvider.SetShowHelp(this.sendEmailPanel, ((bool)(resources.GetObject("sendEmailPanel.ShowHelp"))));
			// 
			// linkLink
			// 
			this.linkLink.AutoEllipsis = true;
			resources.ApplyResources(this.linkLink, "linkLink");
			this.linkLink.MaximumSize = new System.Drawing.Size(340, 30);
			this.linkLink.Name = "linkLink";
			this.linkLink.TabStop = true;
			this.linkLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLink_LinkClicked);
			// 
			// copyLinkPanel
			// 
			this.copyLinkPanel.Controls.Add(this.linkPicture);
			this.copyLinkPanel.Controls.Add(this.linkText);
			this.copyLinkPanel.Controls.Add(this.copyLinkButton);
			this.copyLinkPanel.Controls.Add(this.linkLink);
			resources.ApplyResources(this.copyLinkPanel, "copyLinkPanel");
			this.copyLinkPanel.Name = "copyLinkPanel";
			// 
			// PublishingResultsDistributionDialog
			// 
			this.AcceptButton = this.closeButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.closeButton;
			this.Controls.Add(this.sendEmailPanel);
			this.Controls.Add(this.copyThinLinkPanel);
			this.Controls.Add(this.copyLinkPanel);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.descriptionLabel);
			this.Controls.Add(this.closeButton);
			this.Controls.Add(this.helpButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PublishingResultsDistributionDialog";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			((System.ComponentModel.ISupportInitialize)(this.linkPicture)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.mailPicture)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.linkThinPicture)).EndInit();
			this.copyThinLinkPanel.ResumeLayout(false);
			this.copyThinLinkPanel.PerformLayout();
			this.sendEmailPanel.ResumeLayout(false);
			this.sendEmailPanel.PerformLayout();
			this.copyLinkPanel.ResumeLayout(false);
			this.copyLinkPanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private Button closeButton;
		private Button helpButton;
		/// <summary>
		/// Owns the ImageList and ToolTip, and is released in Dispose.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private Label descriptionLabel;
		private ImageList images;
		private PictureBox linkPicture;
		private PictureBox mailPicture;
		private Label linkText;
		private Label sendEmailText;
		private Button copyLinkButton;
		private Button emailButton;
		private Panel panel1;
		private ToolTip toolTip;
		/// <summary>
		/// Declared as HelpProvider but created as DxpHelpProvider; its HelpNamespace and this
		/// form's keyword go to the help button and to every ErrorDialog.
		/// </summary>
		private HelpProvider helpProvider;
		private LinkLabel linkLink;
		private LinkLabel linkThinLink;
		private Button copyLinkThinButton;
		private Label linkThinText;
		private PictureBox linkThinPicture;
		private Panel copyLinkPanel;
		/// <summary>
		/// Holds the web client picture, text, link and copy button, and is hidden as a single unit
		/// when no web client link exists.
		/// </summary>
		private Panel copyThinLinkPanel;
		private Panel sendEmailPanel;
	}
}
