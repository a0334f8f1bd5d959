using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using Elteno.Dxp.Forms.SharedComponents;
using Elteno.Dxp.Framework.ApplicationModel;
using static Elteno.Dxp.Forms.Framework.TaskBarList;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Framework
{
	/// <summary>
	/// This dialog shows an error with message and a details section.
	/// </summary>
	internal class ErrorDialogBase : Form
	{
		/// <summary>
		/// Holds the height of the details box from the last collapse, used to grow the form back
		/// by that amount on expand.
		/// </summary>
		int latestDetailsHeight;
		bool isExpanded;
		TaskBarStatus taskBarStatus;

		#region Designer variables

		private System.ComponentModel.IContainer components;
		private Button helpButton;
		private ToolTip toolTip;
		private ErrorProvider errorProvider;
		private Button closeButton;
		private PictureBox errorIcon;
		private ImageList imageList;
		private Label messageLabel;
		private System.Windows.Forms.Button copyToClipboardButton;
		private System.Windows.Forms.Button detailsButton;
		private Button okButton;
		private Button cancelButton;
		private DxpHelpProvider helpProvider;
		private Elteno.Dxp.Forms.Application.MultilineTextbox exceptionText;
		
		#endregion

		/// <summary>
		/// Showing the ErrorDialogBase
		/// </summary>
		protected ErrorDialogBase()
		{
			InitializeComponent();
			// Starts as true because OnLoad calls SwitchDetails once, which flips it to false, so
			// the dialog always opens collapsed.
			isExpanded = true;
		}

		/// <summary>
		/// Showing the ErrorDialogBase
		/// </summary>
		/// <param name="message">Error message displayed to the user.</param>
		/// <param name="title">Title of the dialog.</param>
		/// <param name="detailsText">Detailed text of what went wrong. This is displayed in a collapsable text area.</param>
		/// <param name="severity">The severity of the exception.</param>
		/// <param name="useOkCancel">If True, the buttons will be OK and Cancel, otherwise Close and Details.</param>
		/// <param name="helpKeyWord">Keyword for help.</param>
		/// <param name="helpNamespace">The namespace of the help.</param>
		protected ErrorDialogBase(string message, string title, string detailsText, ErrorDialogPromptModel.Severity severity, bool useOkCancel, string helpKeyWord, string helpNamespace)
			: this()
		{
			Text = title;
			messageLabel.Text = message;
			// messageLabel uses AutoEllipsis and can cut the text short, so the tooltip carries
			// the full message.
			toolTip.SetToolTip(messageLabel, message);
			//Set custom icon if the caller wants to show something else then an error.
			switch (severity)
			{
				case ErrorDialogPromptModel.Severity.Error:
					errorIcon.Image = Elteno.Dxp.Forms.SharedComponents.Properties.Resources.Error_32x32;
					break;
				case ErrorDialogPromptModel.Severity.Warning:
					errorIcon.Image = Elteno.Dxp.Forms.SharedComponents.Properties.Resources.Warning_32x32;
					break;
				default:
					// Only Error and Warning are supported. Any other severity throws.
					throw new EnumNotImplementedException<ErrorDialogPromptModel.Severity>(severity);
			}
			if (useOkCancel)
			{
				SetOkCancelState();
			}
			// Help needs both a namespace and a keyword. If either is null or empty, the help
			// button is hidden.
			bool helpAvailable = !string.IsNullOrEmpty(helpNamespace) && !string.IsNullOrEmpty(helpKeyWord);
			if (helpAvailable)
			{
				helpProvider.SetHelpKeyword(this, helpKeyWord);
				helpProvider.HelpNamespace = helpNamespace;
			}
			helpButton.Visible = helpAvailable;
			exceptionText.Text = detailsText;
			// With no details text the Details button is hidden, so the collapsed details can
			// never be opened.
			detailsButton.Visible = !String.IsNullOrEmpty(detailsText);
		}

		/// <summary>
		/// Show error dialog with information about this exception
		/// </summary>
		/// <param name="title">Title of dialog box</param>
		/// <param name="message">Detailed information about the error</param>
		/// <param name="details">Industrial details about the error, used when copying to clipboard.
		/// This can be any text that the user might found interesting, but it's not expected that
		/// the user will read this field in full.
		/// If the exception object in the constructor is not null, then it's text will be appended 
		/// to this field.</param>
		public static void ShowErrorDialog(string title, string message, string details)
		{
			ShowErrorDialog(MainForm.Current, title, message, details);
		}

		/// <summary>
		/// Show error dialog with information about this exception
		/// </summary>
		/// <param name="title">Title of dialog box</param>
		/// <param name="message">Detailed information about the error</param>
		/// <param name="details">Industrial details about the error, used when copying to clipboard.
		/// This can be any text that the user might found interesting, but it's not expected that
		/// the user will read this field in full.
		/// If the exception object in the constructor is not null, then it's text will be appended 
		/// to this field.</param>
		/// <param name="severity">The severity of the error.</param>
		public static void ShowErrorDialog(string title, string message, string details, ErrorDialogPromptModel.Severity severity)
		{
			// Empty help strings keep the help button hidden.
			ShowErrorDialog(MainForm.Current, title, message, details, String.Empty, String.Empty, severity);
		}

		/// <summary>
		/// Show error dialog with information about this exception
		/// </summary>
		/// <param name="owner">The owner form.</param>
		/// <param name="title">Title of dialog box</param>
		/// <param name="message">Detailed information about the error</param>
		/// <param name="details">Industrial details about the error, used when copying to clipboard.
		/// This can be any text that the user might found interesting, but it's not expected that
		/// the user will read this field in full.
		/// If the exception object in the constructor is not null, then it's text will be appended 
		/// to this field.</param>
		public static void ShowErrorDialog(IWin32Window owner, string title, string message, string details)
		{
			ShowErrorDialog(owner, title, message, details, String.Empty, String.Empty, ErrorDialogPromptModel.Severity.Error);
		}

		/// <summary>
		/// Show error dialog with information about this exception
		/// </summary>
		/// <param name="owner">The owner form.</param>
		/// <param name="title">Title of dialog box</param>
		/// <param name="message">Detailed information about the error</param>
		/// <param name="details">Industrial details about the error, used when copying to clipboard.
		/// This can be any text that the user might found interesting, but it's not expected that
		/// the user will read this field in full.
		/// If the exception object in the constructor is not null, then it's text will be appended 
		/// to this field.</param>
		/// <param name="helpKeyword">The keyword for help</param>
		/// <param name="helpNamespace">The namespace for help.</param>
		/// <param name="severity">The severity of the error. 0 means error, 1 means warning.</param>
		public static void ShowErrorDialog(IWin32Window owner, string title, string message, string details, string helpKeyword, string helpNamespace, ErrorDialogPromptModel.Severity severity = ErrorDialogPromptModel.Severity.Error)
		{
			// This path always shows Close and Details, never OK and Cancel.
			using (ErrorDialogBase errorBox = new ErrorDialogBase(message, title, details, severity, false, helpKeyword, helpNamespace))
			{
				errorBox.ShowDialog(owner);
			}
		}

		private void SetOkCancelState()
		{
			closeButton.Visible = false;
			// Cancel must be placed before OK moves, because it reads okButton's original Y.
			cancelButton.Location = new Point(closeButton.Location.X, okButton.Location.Y);
			okButton.Location = new Point(closeButton.Location.X, closeButton.Location.Y);
			okButton.Visible = true;
			cancelButton.Visible = true;
			AcceptButton = okButton;
			CancelButton = cancelButton;
			okButton.Focus();
		}

		private void SwitchDetails()
		{
			isExpanded = !isExpanded;
			if (!isExpanded)
			{
				// The height is saved only when collapsing. The first call in OnLoad collapses, so
				// a value is stored before any expand.
				latestDetailsHeight = exceptionText.Height;
			}

			// Each collapse lowers the minimum height by 30, and each expand raises it by 30
			// again.
			MinimumSize = isExpanded
							  ? new Size(MinimumSize.Width, MinimumSize.Height + 30)
							  : new Size(MinimumSize.Width, MinimumSize.Height - 30);
			// While collapsed, the maximum height equals the minimum, so the form cannot be
			// stretched vertically. Size.Empty removes that limit again.
			MaximumSize = isExpanded
							? Size.Empty
							: new Size(Int32.MaxValue, MinimumSize.Height);
			// Collapsing subtracts the details height plus 30, and expanding adds the saved height
			// plus 1. When collapsed, the result is clamped to MaximumSize set above.
			Size = isExpanded
						 ? new Size(Size.Width, Size.Height + latestDetailsHeight + 1)
						 : new Size(Size.Width, Size.Height - latestDetailsHeight - 30);
			exceptionText.Visible = isExpanded;
			detailsButton.Text = isExpanded ? Resources.HideButtonText : Resources.DetailsButtonText;
			copyToClipboardButton.Visible = isExpanded;

			// Focus goes to whichever button set is visible: Close in normal mode, OK in OK/Cancel
			// mode.
			if (closeButton.Visible)
			{
				closeButton.Focus();
			}
			else
			{
				okButton.Focus();
			}
		}

		/// <summary>
		/// Called when the form is load.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Flips the initial expanded state, so the details start hidden.
			SwitchDetails();
			// The main form for the taskbar is looked up in order: the owner itself, then the main
			// form of an owning DelayedForm, then the current main form.
			MainForm mainForm = this.Owner as MainForm;
			if(mainForm == null)
			{
				DelayedForm delayedForm = this.Owner as DelayedForm;
				if (delayedForm != null)
				{
					mainForm = delayedForm.OwnerMainForm;
				}
			}
			if (mainForm == null)
			{
				try
				{
					// MainForm.Current is only read when a DocumentView is current. Any exception
					// leaves mainForm null, and then no taskbar status is set.
					mainForm = DocumentView.Current == null ? null : MainForm.Current;
				}
				catch (Exception)
				{
				}
			}

			if (mainForm != null)
			{
				// The taskbar shows red for as long as the dialog is open. It is disposed in
				// OnFormClosing.
				taskBarStatus = new TaskBarStatus(mainForm.TaskBarList, TaskBarStatusEnum.FullRedError);
			}
		}

		/// <summary>
		/// In case the dialog is cancelled, dispose the task bat helper.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// This runs on every close, not only on cancel, so the red state never outlives the
			// dialog.
			if (taskBarStatus != null)
			{
				taskBarStatus.Dispose();
			}
			taskBarStatus = null;
			base.OnFormClosing(e);
		}

		#region Button clicks and keyboard events

		private void CloseButton_Click(object sender, EventArgs e)
		{
			// The designer gives closeButton DialogResult.Cancel. This handler runs after that is
			// applied and overrides it, so closing through this button reports OK.
			DialogResult = DialogResult.OK;
			Close();
		}

		private void DetailsButton_Click(object sender, EventArgs e)
		{
			SwitchDetails();
		}

		private void CopyToClipboardButton_Click(object sender, EventArgs e)
		{
			CopyToClipboard();
		}

		private void HelpButton_Click(object sender, EventArgs e)
		{
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}

		private void ErrorDialogBase_KeyDown(object sender, KeyEventArgs e)
		{
			// Ctrl+C copies the details text even while the details area is collapsed.
			if (e.Control && (e.KeyCode == Keys.C))
			{
				CopyToClipboard();
			}
			// Every key is marked handled, not only Ctrl+C. KeyPreview is on, so the form sees
			// keys before its controls do.
			e.Handled = true;
		}

		private void OkButton_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.OK;
			Close();
		} 

		#endregion

		private void CopyToClipboard()
		{
			// Copies the details text, not the message shown in the label.
			ClipboardHelper.TrySetText(exceptionText.Text, true);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ErrorDialogBase));
			this.helpButton = new System.Windows.Forms.Button();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.detailsButton = new System.Windows.Forms.Button();
			this.copyToClipboardButton = new System.Windows.Forms.Button();
			this.closeButton = new System.Windows.Forms.Button();
			this.messageLabel = new System.Windows.Forms.Label();
			this.exceptionText = new Elteno.Dxp.Forms.Application.MultilineTextbox();
			this.errorIcon = new System.Windows.Forms.PictureBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.helpProvider = new DxpHelpProvider();
			((System.ComponentModel.ISupportInitialize)(this.errorIcon)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpProvider.SetShowHelp(this.helpButton, ((bool)(resources.GetObject("helpButton.ShowHelp"))));
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.HelpButton_Click);
			// 
			// detailsButton
			// 
			resources.ApplyResources(this.detailsButton, "detailsButton");
			this.detailsButton.Name = "detailsButton";
			this.helpProvider.SetShowHelp(this.detailsButton, ((bool)(resources.GetObject("detailsButton.ShowHelp"))));
			this.toolTip.SetToolTip(this.detailsButton, resources.GetString("detailsButton.ToolTip"));
			this.detailsButton.Click += new System.EventHandler(this.DetailsButton_Click);
			// 
			// copyToClipboardButton
			// 
			resources.ApplyResources(this.copyToClipboardButton, "copyToClipboardButton");
			this.copyToClipboardButton.Name = "copyToClipboardButton";
			this.helpProvider.SetShowHelp(this.copyToClipboardButton, ((bool)(resources.GetObject("copyToClipboardButton.ShowHelp"))));
			this.toolTip.SetToolTip(this.copyToClipboardButton, resources.GetString("copyToClipboardButton.ToolTip"));
			this.copyToClipboardButton.Click += new System.EventHandler(this.CopyToClipboardButton_Click);
			// 
			// closeButton
			// 
			resources.ApplyResources(this.closeButton, "closeButton");
			this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.closeButton.Name = "closeButton";
			this.helpProvider.SetShowHelp(this.closeButton, ((bool)(resources.GetObject("closeButton.ShowHelp"))));
			this.closeButton.Click += new System.EventHandler(this.CloseButton_Click);
			// 
			// messageLabel
			// 
			resources.ApplyResources(this.messageLabel, "messageLabel");
			this.messageLabel.AutoEllipsis = true;
			this.messageLabel.Name = "messageLabel";
			this.helpProvider.SetShowHelp(this.messageLabel, ((bool)(resources.GetObject("messageLabel.ShowHelp"))));
			// 
			// exceptionText
			// 
			this.exceptionText.AcceptsReturn = true;
			resources.ApplyResources(this.exceptionText, "exceptionText");
			this.exceptionText.Name = "exceptionText";
			this.exceptionText.ReadOnly = true;
			this.helpProvider.SetShowHelp(this.exceptionText, ((bool)(resources.GetObject("exceptionText.ShowHelp"))));
			// 
			// errorIcon
			// 
			resources.ApplyResources(this.errorIcon, "errorIcon");
			this.errorIcon.Name = "errorIcon";
			this.helpProvider.SetShowHelp(this.errorIcon, ((bool)(resources.GetObject("errorIcon.ShowHelp"))));
			this.errorIcon.TabStop = false;
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.Name = "okButton";
			this.helpProvider.SetShowHelp(this.okButton, ((bool)(resources.GetObject("okButton.ShowHelp"))));
			this.okButton.Click += new System.EventHandler(this.OkButton_Click);
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.Name = "cancelButton";
			this.helpProvider.SetShowHelp(this.cancelButton, ((bool)(resources.GetObject("cancelButton.ShowHelp"))));
			// 
			// errorProvider
			// 
			this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this.errorProvider.ContainerControl = this;
			// 
			// imageList
			// 
			this.imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			resources.ApplyResources(this.imageList, "imageList");
			this.imageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// ErrorDialogBase
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.closeButton;
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.copyToClipboardButton);
			this.Controls.Add(this.detailsButton);
			this.Controls.Add(this.exceptionText);
			this.Controls.Add(this.messageLabel);
			this.Controls.Add(this.errorIcon);
			this.Controls.Add(this.closeButton);
			this.Controls.Add(this.helpButton);
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ErrorDialogBase";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ErrorDialogBase_KeyDown);
			((System.ComponentModel.ISupportInitialize)(this.errorIcon)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
