/*
 * Shows a Windows Forms error dialog with an icon, a message label and a collapsible details pane
 * that holds formatted exception text. The constructor builds the controls and records the
 * designer width. OnLoad then aligns the details and hide buttons, collapses the dialog and fills
 * the pane from GetDescriptionText, which uses the recursive GetExceptionString. It hides the
 * details button when there is no text, and it swaps in a user message taken from the exception.
 * The details, hide, copy and Ctrl+C handlers toggle the pane through ShowDetails or copy the same
 * description to the clipboard, so the exception must be set before the form loads.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.SetupLauncher.Properties;

namespace Elteno.Dxp.SetupLauncher
{
    /// <summary>
    /// The error dialog displays a message and an icon with information about an error.
    /// It also has a details button which displays the general exception string and allows
    /// the copy the contents to the clipboard.
    /// </summary>
    [SuppressMessage("Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "imageList", Justification = "Generated code.")]
    [SuppressMessage("Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "helpProvider", Justification = "Generated code.")]
    [SuppressMessage("Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "toolTip", Justification = "Generated code.")]
    internal class ErrorDialogBase : Form
    {
        #region Fields

        /// <summary>
        /// Source of all details text; when it is null, GetDescriptionText returns null and OnLoad
        /// hides the details button.
        /// </summary>
        protected Exception exception;
        /// <summary>
        /// Width taken from the designer resources; ShowDetails reuses it so that only the height
        /// changes between the collapsed and expanded views.
        /// </summary>
        protected int initialWidth;
        #endregion

        #region Constructors

        /// <summary>
        /// Constructs an instance of the ErrorDialogBase class.
        /// </summary>
        protected ErrorDialogBase()
        {
            InitializeComponent();
            Icon = ApplicationIcon;
            // Must run after InitializeComponent, because the resources applied there set the
            // form's size.
            initialWidth = Width;
        }

        /// <summary>
        /// Constructs an instance of the ErrorDialogBase class.
        /// </summary>
        /// <param name="message">The message to display.</param>
        /// <param name="title">The title text of the dialog.</param>
        protected ErrorDialogBase(string message, string title) : this()
        {
            Text = title;
            // This message is kept only when OnLoad gets an empty user message from the exception;
            // otherwise it is replaced.
            Message = message;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the message displayed in the dialog.
        /// </summary>
        protected string Message
        {
            get { return messageLabel.Text; }
            set
            {
                messageLabel.Text = value;
                // The label uses AutoEllipsis and may cut long text, so the tooltip carries the
                // full message.
                toolTip.SetToolTip(messageLabel, value);
            }
        }

        /// <summary>
        /// Gets the exception that is displayed in the details window of the dialog.
        /// </summary>
        protected Exception DetailsException
        {
            get { return exception; }
            // Read once in OnLoad, so a value set after the form has loaded changes only later
            // clipboard copies, not the details pane.
            set { exception = value; }
        }

        /// <summary>
        /// Gets or sets the icon image of the dialog.
        /// </summary>
        public Image IconImage
        {
            get { return errorIcon.Image; }
            set { errorIcon.Image = value; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Sets the state of how the dialog is displayed after it has been shown.
        /// </summary>
        protected virtual void SetOkCancelState()
        {
            closeButton.Visible = false;
            // The OK button takes the close button's slot and the close button is hidden. Unlike
            // SetOkState, this leaves CancelButton unchanged.
            okButton.Location = new Point(closeButton.Location.X, closeButton.Location.Y);
            okButton.Visible = true;
            AcceptButton = okButton;
            okButton.Focus();
        }

        /// <summary>
        /// Sets the state of how the dialog is displayed after it has been shown.
        /// </summary>
        protected virtual void SetOkState()
        {
            okButton.Location = new Point(closeButton.Location.X, closeButton.Location.Y);
            okButton.Visible = true;
            closeButton.Visible = false;
            AcceptButton = okButton;
            // Clears any cancel binding so that only the OK button remains as the keyboard
            // default.
            CancelButton = null;
            okButton.Focus();
        }

        /// <summary>
        /// Aligns the details and hide buttons to the same size and place.
        /// </summary>
        protected virtual void AlignDetailsAndHideButtons()
        {
            // Both buttons get the wider of the two widths and the higher top edge (smaller Y).
            // For example, widths 80 and 95 give 95 for both, placed at exceptionText.Right - 95.
            // Since the two buttons swap visibility, this keeps the toggle in one spot.
            int width = Math.Max(detailsButton.Width, hideButton.Width);
            int top = Math.Min(detailsButton.Top, hideButton.Top);

            detailsButton.Size = new Size(width, detailsButton.Height);
            hideButton.Size = new Size(width, hideButton.Height);

            detailsButton.Location = new Point(exceptionText.Right - width, top);
            hideButton.Location = new Point(exceptionText.Right - width, top);
        }

        /// <summary>
        /// Gets a nested string representation of an exception object.
        /// </summary>
        /// <param name="ex">The exception to display.</param>
        /// <returns>A string with exception details.</returns>
        protected virtual string GetExceptionString(Exception ex)
        {
            StringBuilder exceptionState = new StringBuilder();

            // The first line reads "TypeName at Source:", followed by the message on the next
            // line.
            exceptionState.Append(ex.GetType().Name);
            exceptionState.Append(" at ");
            exceptionState.Append(ex.Source);
            exceptionState.Append(":");
            exceptionState.AppendLine();
            exceptionState.Append(ex.Message);

            // GetHRForException may throw; the HRESULT suffix is then left out. Negative values
            // print as eight hex digits, for example -1 becomes "FFFFFFFF".
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(" (HRESULT: ");
                sb.Append(System.Runtime.InteropServices.Marshal.GetHRForException(ex).ToString("X"));
                sb.Append(")");
                exceptionState.Append(sb.ToString());
            }
            catch (Exception)
            {
            }

            exceptionState.AppendLine();
            // The help link block, framed by blank lines, appears only when a link is present.
            if (!string.IsNullOrEmpty(ex.HelpLink))
            {
                exceptionState.AppendLine();
                exceptionState.Append("Help Link: ");
                exceptionState.Append(ex.HelpLink);
                exceptionState.AppendLine();
            }
            exceptionState.AppendLine();
            exceptionState.AppendLine("Stack Trace:");
            // StackTrace is null for an exception that was never thrown; AppendLine then adds only
            // a line break.
            exceptionState.AppendLine(ex.StackTrace);

            // Recurses along the inner-exception chain, outermost first, with each inner block
            // separated by two line breaks.
            if (ex.InnerException != null)
            {
                exceptionState.AppendLine();
                exceptionState.AppendLine();
                exceptionState.Append(GetExceptionString(ex.InnerException));
            }

            return exceptionState.ToString();
        }

        /// <summary>
        /// Handles the show details display state.
        /// </summary>
        /// <param name="show">True to show the details view, false to hide it.</param>
        protected virtual void ShowDetails(bool show)
        {
            if (show)
            {
                // The expanded height is 357 pixels and the collapsed height is 144, both fixed
                // here rather than taken from the layout.
                Size = new Size(initialWidth, 357);
            }
            else
            {
                Size = new Size(initialWidth, 144);
            }

            exceptionText.Visible = show;
            detailsButton.Visible = !show;
            hideButton.Visible = show;
            copyToClipboardButton.Visible = show;

            // The clicked details or hide button has just been hidden, so focus moves to whichever
            // dismiss button is showing.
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
        /// Gets a string containing all details for the dialogs exception as well as the dialog message.
        /// </summary>
        /// <returns>A string with information about the exception.</returns>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "System.Windows.Forms.Control.set_Text", Justification = "Error Information string.")]
        protected virtual string GetDescriptionText()
        {
            // A null result is what makes OnLoad hide the details button and leave the pane empty.
            if (exception != null)
            {
                StringBuilder message = new StringBuilder();
                message.Append("Error message: ");
                // Reads the label's current text, so after load this is the user message set in
                // OnLoad, if there was one.
                message.AppendLine(messageLabel.Text);
                message.AppendLine();
                message.Append(GetExceptionString(exception));
                return message.ToString();
            }
            return null;
        }
        #endregion

        #region Event Handling

        private static Icon ApplicationIcon
        {
            get
            {
                return Resources.Application;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Align buttons in details view because they are different sizes in different languages
            AlignDetailsAndHideButtons();

            // Starts collapsed; the hide and copy buttons stay hidden until the details button is
            // used.
            ShowDetails(false);

            string exceptionString = GetDescriptionText();

            if (!string.IsNullOrEmpty(exceptionString))
            {
                exceptionText.Text = exceptionString;
            }
            else
            {
                // With no description, the expanded view, and with it the copy button, cannot be
                // reached.
                detailsButton.Visible = false;
            }

            // The message derived from the exception replaces the constructor message only when it
            // is non-empty.
            string message = (exception != null)
                ? ExceptionHelper.GetUserMessage(exception)
                : "";

            if (!string.IsNullOrEmpty(message))
            {
                Message = message;
            }
        }

        protected virtual void closeButton_Click(object sender, EventArgs e)
        {
            // Button.OnClick applies the designer's Cancel result before this handler runs, so the
            // dialog ends up reporting OK.
            DialogResult = DialogResult.OK;
            Close();
        }

        protected virtual void detailsButton_Click(object sender, EventArgs e)
        {
            ShowDetails(true);
        }

        protected virtual void hideButton_Click(object sender, EventArgs e)
        {
            ShowDetails(false);
        }

        protected virtual void copyToClipboardButton_Click(object sender, EventArgs e)
        {
            // Copies the error message line followed by the full exception chain, not just the
            // pane's text.
            Clipboard.SetText(GetDescriptionText());
        }

        private void ErrorDialogBase_KeyDown(object sender, KeyEventArgs e)
        {
            // CTRL + C to copy to clipboard
            if ((e.Control == true) && e.KeyCode == Keys.C)
            {
                string description = GetDescriptionText();
                if (!string.IsNullOrEmpty(description))
                {
                    Clipboard.SetText(description);
                }
            }
            // With KeyPreview on, the form sees keys first, and Handled is set for every key, not
            // only Ctrl+C.
            e.Handled = true;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            // The tooltip, error provider and image list were created with this container and are
            // disposed with it; the help provider was not added to it.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Generated code.")]
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ErrorDialogBase));
            toolTip = new System.Windows.Forms.ToolTip(components);
            detailsButton = new System.Windows.Forms.Button();
            copyToClipboardButton = new System.Windows.Forms.Button();
            hideButton = new System.Windows.Forms.Button();
            closeButton = new System.Windows.Forms.Button();
            messageLabel = new System.Windows.Forms.Label();
            exceptionText = new System.Windows.Forms.TextBox();
            errorIcon = new System.Windows.Forms.PictureBox();
            okButton = new System.Windows.Forms.Button();
            helpProvider = new System.Windows.Forms.HelpProvider();
            errorProvider = new System.Windows.Forms.ErrorProvider(components);
            imageList = new System.Windows.Forms.ImageList(components);
            ((System.ComponentModel.ISupportInitialize)(errorIcon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(errorProvider)).BeginInit();
            SuspendLayout();
            resources.ApplyResources(detailsButton, "detailsButton");
            detailsButton.Name = "detailsButton";
            toolTip.SetToolTip(detailsButton, resources.GetString("detailsButton.ToolTip"));
            detailsButton.Click += new System.EventHandler(detailsButton_Click);
            resources.ApplyResources(copyToClipboardButton, "copyToClipboardButton");
            copyToClipboardButton.Name = "copyToClipboardButton";
            toolTip.SetToolTip(copyToClipboardButton, resources.GetString("copyToClipboardButton.ToolTip"));
            copyToClipboardButton.Click += new System.EventHandler(copyToClipboardButton_Click);
            resources.ApplyResources(hideButton, "hideButton");
            hideButton.Name = "hideButton";
            toolTip.SetToolTip(hideButton, resources.GetString("hideButton.ToolTip"));
            hideButton.Click += new System.EventHandler(hideButton_Click);
            resources.ApplyResources(closeButton, "closeButton");
            closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            closeButton.Name = "closeButton";
            closeButton.Click += new System.EventHandler(closeButton_Click);
            resources.ApplyResources(messageLabel, "messageLabel");
            messageLabel.AutoEllipsis = true;
            messageLabel.Name = "messageLabel";
            resources.ApplyResources(exceptionText, "exceptionText");
            exceptionText.Name = "exceptionText";
            exceptionText.ReadOnly = true;
            errorIcon.ErrorImage = null;
            resources.ApplyResources(errorIcon, "errorIcon");
            errorIcon.Name = "errorIcon";
            errorIcon.TabStop = false;
            resources.ApplyResources(okButton, "okButton");
            okButton.Name = "okButton";
            okButton.Click += new System.EventHandler(okButton_Click);
            resources.ApplyResources(helpProvider, "helpProvider");
            errorProvider.ContainerControl = this;
            imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            resources.ApplyResources(imageList, "imageList");
            imageList.TransparentColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this, "$this");
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(okButton);
            Controls.Add(hideButton);
            Controls.Add(copyToClipboardButton);
            Controls.Add(detailsButton);
            Controls.Add(exceptionText);
            Controls.Add(messageLabel);
            Controls.Add(errorIcon);
            Controls.Add(closeButton);
            KeyPreview = true;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ErrorDialogBase";
            helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            ShowIcon = false;
            ShowInTaskbar = false;
            KeyDown += new System.Windows.Forms.KeyEventHandler(ErrorDialogBase_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(errorIcon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(errorProvider)).EndInit();
            ResumeLayout(false);
            PerformLayout();

        }

        /// <summary>
        /// Container created first in InitializeComponent and passed to the components that take
        /// one.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.HelpProvider helpProvider;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.Windows.Forms.Button closeButton;
        private System.Windows.Forms.PictureBox errorIcon;
        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.TextBox exceptionText;
        private System.Windows.Forms.Label messageLabel;
        private System.Windows.Forms.Button hideButton;
        private System.Windows.Forms.Button copyToClipboardButton;
        private System.Windows.Forms.Button detailsButton;
        private System.Windows.Forms.Button okButton;
    }
}
