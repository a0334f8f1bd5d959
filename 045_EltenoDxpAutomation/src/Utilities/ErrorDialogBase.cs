/*
 * Provides a WinForms error dialog that shows a message, an icon and an expandable details panel
 * holding a formatted exception chain. The constructor builds the controls and records the
 * starting width. OnLoad then lines up the details and hide buttons, collapses the panel, fills
 * the details text only when an exception is set, and may replace the message with a user-facing
 * one. GetDescriptionText builds the text that the details box, the copy button and Ctrl+C all
 * use. DetailsException must be set before the form loads, because OnLoad reads it then.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Automation.Utilities {
	/// <summary>
	/// Displays an informational dialog to the end user.
	/// </summary>
	[Obsolete("Class obsolete, use message box or custom dialog instead.")]
	[ApiVersion("1.0")]
	[ApiExtendable]
	public class ErrorDialogBase : Form {

		#region Fields

		/// <summary>
		/// Kept only for HelpKeyword. Setting it calls SetHelpButtonVisibility, which in this class
		/// hides the help button whatever the value is.
		/// </summary>
		string helpKeyword;

		/// <summary>
		/// The exception to use when creating the HRESULT and Stack Trace fields.
		/// </summary>
		[Obsolete("Class obsolete, use message box or custom dialog instead.")]
		[ApiVersion("1.0")]
		protected Exception exception;

		/// <summary>
		/// The initial width of the dialog.
		/// </summary>
		[Obsolete("Class obsolete, use message box or custom dialog instead.")]
		[ApiVersion("1.0")]
		protected int initialWidth;

		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// Owns errorProvider, imageList and toolTip, which are created with it in
		/// InitializeComponent and disposed with it in Dispose.
		/// </summary>
		IContainer components;
		Button cancelButton;
		Button okButton;
		Button hideButton;
		ToolTip toolTip;
		ErrorProvider errorProvider;
		Button copyToClipboardButton;
		Button detailsButton;
		TextBox exceptionText;
		PictureBox errorIcon;
		Button helpButton;
		Label messageLabel;
		Button closeButton;
		ImageList imageList;
		#endregion

		#region Constructor/Destructor

		/// <summary>
		/// Minimal constructor used by the WinForms designer.
		/// </summary>
		[Obsolete("Class obsolete, use message box or custom dialog instead.")]
		[ApiVersion("1.0")]
		protected ErrorDialogBase() {
			// Must run first: every control field stays null until InitializeComponent runs, and
			// Message and IconImage read or write those controls.
			InitializeComponent();

			// Width here already includes the designer resources. ShowDetails reuses this value,
			// so showing or hiding details changes only the height.
			initialWidth = Width;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ErrorDialogBase"/> class.
		/// </summary>
		[Obsolete("Class obsolete, use message box or custom dialog instead.")]
		[ApiVersion("1.0")]
		protected ErrorDialogBase( string message, string title ) : this() {
			Text = title;
			Message = message;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing && components != null ) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#endregion

		/// <summary>
		/// Gets and sets the error message text.
		/// </summary>
		[Obsolete("Class obsolete, use message box or custom dialog instead.")]
		[ApiVersion("1.0")]
		protected string Message {
			get { return messageLabel.Text; }
			set {
				// The tooltip carries the full text, because the label uses AutoEllipsis and may
				// cut long messages short.
				messageLabel.Text = value;
				toolTip.SetToolTip( messageLabel, value );
			}
		}

		/// <summary>
		/// Gets and sets the exception to show in the error dialog when user clicks on the details option.
		/// </summary>
		[Obsolete("Class obsolete, use message box or custom dialog instead.")]
		[ApiVersion("1.0")]
		protected Exception DetailsException {
			get { return exception; }
			set { exception = value; }
		}

		/// <summary>
		/// Gets and sets the image for the error icon.
		/// </summary>
		[Obsolete("Class obsolete, use message box or custom dialog instead.")]
		[ApiVersion("1.0")]
		public System.Drawing.Image IconImage {
			get { return errorIcon.Image; }
			set { errorIcon.Image = value; }
		}

		/// <summary>
		/// Gets and sets the keyword to use when control + f1 is pressed.
		/// </summary>
		[Obsolete("Class obsolete, use message box or custom dialog instead.")]
		[ApiVersion("1.0")]
		public string HelpKeyword {
			get { return helpKeyword; }
			set {
				helpKeyword = value;
				SetHelpButtonVisibility();
			}
		}

		/// <summary>
		/// Sets the visible state of the Help button.
		/// </summary>
		[Obsolete("Class obsolete, use message box or custom dialog instead.")]
		[ApiVersion("1.0")]
		protected virtual void SetHelpButtonVisibility() {
			// Always hides the help button. A subclass has to override this to show the button for
			// a given HelpKeyword.
			helpButton.Visible = false;
		}

		/// <summary>
		/// Sets the OK and Cancel buttons to the visible state.
		/// </summary>
		[Obsolete("Class obsolete, use message box or custom dialog instead.")]
		[ApiVersion("1.0")]
		protected virtual void SetOkCancelState() {
			closeButton.Visible = false;
			// Order matters: Cancel takes OK's current Y before OK is moved to Close's spot. With
			// Close at (300,120) and OK at (220,90), Cancel goes to (300,90) and OK to (300,120).
			cancelButton.Location = new System.Drawing.Point( closeButton.Location.X, okButton.Location.Y );
			okButton.Location = new System.Drawing.Point( closeButton.Location.X, closeButton.Location.Y );

			okButton.Visible = true;
			cancelButton.Visible = true;

			// Enter now triggers OK and Escape triggers Cancel, replacing the designer's mapping
			// of Escape to Close.
			AcceptButton = okButton;
			CancelButton = cancelButton;

			okButton.Focus();
		}

		/// <summary>
		/// Sets the OK button to the visible state.
		/// </summary>
		[Obsolete("Class obsolete, use message box or custom dialog instead.")]
		[ApiVersion("1.0")]
		protected virtual void SetOkState() {
			// OK alone takes Close's place, and with CancelButton null, Escape maps to no button.
			okButton.Location = new System.Drawing.Point( closeButton.Location.X, closeButton.Location.Y );

			okButton.Visible = true;
			cancelButton.Visible = false;
			closeButton.Visible = false;

			AcceptButton = okButton;
			CancelButton = null;

			okButton.Focus();
		}

		/// <summary>
		/// Moves the Detail button and Hide Details button to double-wide.
		/// </summary>
		[Obsolete("Class obsolete, use message box or custom dialog instead.")]
		[ApiVersion("1.0")]
		protected virtual void AlignDetailsAndHideButtons() {
			// Both buttons get the larger width and the higher top, right-aligned with
			// exceptionText. For widths 75 and 90, both become 90 wide at exceptionText.Right -
			// 90. ShowDetails keeps only one of them visible at a time.
			int width = System.Math.Max( detailsButton.Width, hideButton.Width );
			int top = System.Math.Min( detailsButton.Top, hideButton.Top );

			detailsButton.Size = new System.Drawing.Size( width, detailsButton.Height );
			hideButton.Size = new System.Drawing.Size( width, hideButton.Height );

			detailsButton.Location = new System.Drawing.Point( exceptionText.Right - width, top );
			hideButton.Location = new System.Drawing.Point( exceptionText.Right - width, top );
		}

		/// <summary>
		/// Gets the exception string.
		/// </summary>
		[Obsolete("Class obsolete, use message box or custom dialog instead.")]
		[ApiVersion("1.0")]
		protected virtual string GetExceptionString(Exception ex) {
			StringBuilder sb = new StringBuilder();

			// Gives a header such as "TypeName at Source:", then the message followed by the
			// HRESULT in uppercase hex with no prefix.
			sb.Append(ex.GetType().Name);
			sb.Append(" at ");
			sb.Append(ex.Source);
			sb.Append(':');
			sb.AppendLine();
			sb.Append(ex.Message);

			StringBuilder hex = new StringBuilder();
			hex.Append(" (HRESULT: ");
			hex.Append(Marshal.GetHRForException(ex).ToString("X", NumberFormatInfo.InvariantInfo));
			hex.Append(')');
			sb.Append(hex.ToString());
			sb.AppendLine();

			// The help link block appears only when the exception carries one.
			if(!string.IsNullOrEmpty(ex.HelpLink)) {
				sb.AppendLine();
				sb.Append("Help Link: ");
				sb.Append(ex.HelpLink);
				sb.AppendLine();
			}

			sb.AppendLine();
			sb.AppendLine("Stack Trace:");
			sb.AppendLine(ex.StackTrace);

			// Recurses down the InnerException chain. Each inner exception gets its own block,
			// separated by two blank lines, so a chain of three exceptions gives three blocks.
			if(ex.InnerException != null) {
				sb.AppendLine();
				sb.AppendLine();
				sb.Append(GetExceptionString(ex.InnerException));
			}

			return sb.ToString();
		}

		/// <summary>
		/// Shows the details of the exception.
		/// </summary>
		[Obsolete("Class obsolete, use message box or custom dialog instead.")]
		[ApiVersion("1.0")]
		protected virtual void ShowDetails( bool show ) {
			if(show) {
				// The width stays at initialWidth. Only the height switches between the expanded
				// size (357) and the collapsed size (160).
				Size = new System.Drawing.Size( initialWidth, 357 );
			}
			else {
				Size = new System.Drawing.Size( initialWidth, 160 );
			}

			exceptionText.Visible = show;
			detailsButton.Visible = !show;
			hideButton.Visible = show;
			copyToClipboardButton.Visible = show;

			// Focus goes to whichever of Close or OK is showing, so that SetOkCancelState and
			// SetOkState keep their default button focused.
			if(closeButton.Visible) {
				closeButton.Focus();
			}
			else {
				okButton.Focus();
			}
		}

		/// <summary>
		/// Return a string to be displayed in the details text box
		/// </summary>
		[Obsolete("Class obsolete, use message box or custom dialog instead.")]
		[ApiVersion("1.0")]
		protected virtual string GetDescriptionText() {
			StringBuilder sb = new StringBuilder();

			sb.Append("Error message: ");
			sb.AppendLine(messageLabel.Text);

			// With no exception, the text is just the "Error message:" line.
			if(exception != null) {
				sb.AppendLine();
				sb.Append(GetExceptionString(exception));
			}

			return sb.ToString();
		}

		#region Form Overrides

		/// <summary>
		/// Initializes the visibility of certain controls.
		/// </summary>
		protected override void OnLoad( EventArgs e ) {
			base.OnLoad( e );

			// The buttons are aligned before ShowDetails(false) hides the hide button and the text
			// box, so both share one spot.
			AlignDetailsAndHideButtons();
			ShowDetails( false );

			string details = GetDescriptionText();
			// The details text always starts with "Error message: ", so in practice the exception
			// check alone decides whether the Details button stays visible.
			if(!string.IsNullOrEmpty( details ) && exception != null) {
				exceptionText.Text = details;
			}
			else {
				detailsButton.Visible = false;
			}

			// When ExceptionHelper gives a non-empty message, it replaces whatever message the
			// caller set. An empty result leaves the caller's message as it is.
			string msg = exception != null ? ExceptionHelper.GetUserMessage(exception) : string.Empty;
			if(!string.IsNullOrEmpty(msg)) {
				Message = msg;
			}
		}
		#endregion

		#region Event Handlers

		void CloseButtonClick( object sender, EventArgs e ) {
			// Clicking Close reports OK to the ShowDialog caller.
			DialogResult = DialogResult.OK;
			Close();
		}

		void DetailsButtonClick( object sender, EventArgs e ) {
			ShowDetails( true );
		}

		void CopyToClipboardButtonClick( object sender, EventArgs e ) {
			TrySetText( GetDescriptionText(), true );
		}

		void HideButtonClick( object sender, EventArgs e ) {
			ShowDetails( false );
		}

		void HelpButtonClick( object sender, EventArgs e ) {
		}

		void OkButtonClick( object sender, EventArgs e ) {
			DialogResult = DialogResult.OK;
			Close();
		}

		void ErrorDialogBaseKeyDown( object sender, KeyEventArgs e ) {
			// The form sees Ctrl+C before the focused control because KeyPreview is set. Marking
			// the event handled stops it from reaching that control.
			if(e.Control && e.KeyCode == Keys.C) {
				TrySetText( GetDescriptionText(), true );
				e.Handled = true;
			}
		}

		static bool TrySetText( string data, bool copy ) {
			// Empty text clears the clipboard and counts as success. Other text is wrapped in a
			// DataObject, and copy=true keeps it on the clipboard after the application exits.
			if(String.IsNullOrEmpty( data )) {
				Clipboard.Clear();
				return true;
			}

			DataObject formattedData = new DataObject();
			formattedData.SetText( data );

			return TrySetDataObject( formattedData, copy );
		}

		static bool TrySetDataObject( object data, bool copy ) {
			try {
				Clipboard.SetDataObject( data, copy );
				return true;
			}
			catch(ExternalException) {
				// SetDataObject throws ExternalException when the clipboard cannot be opened. That
				// case returns false, and the callers here ignore the result.
				return false;
			}
		}

		#endregion
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent() {
			components = new System.ComponentModel.Container();
			ComponentResourceManager resources = new ComponentResourceManager( typeof( ErrorDialogBase ) );
			cancelButton = new System.Windows.Forms.Button();
			okButton = new System.Windows.Forms.Button();
			hideButton = new System.Windows.Forms.Button();
			errorProvider = new System.Windows.Forms.ErrorProvider( components );
			copyToClipboardButton = new System.Windows.Forms.Button();
			detailsButton = new System.Windows.Forms.Button();
			exceptionText = new System.Windows.Forms.TextBox();
			errorIcon = new System.Windows.Forms.PictureBox();
			imageList = new System.Windows.Forms.ImageList( components );
			helpButton = new System.Windows.Forms.Button();
			messageLabel = new System.Windows.Forms.Label();
			closeButton = new System.Windows.Forms.Button();
			toolTip = new System.Windows.Forms.ToolTip( components );
			((System.ComponentModel.ISupportInitialize)(errorProvider)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(errorIcon)).BeginInit();
			SuspendLayout();
			// 
			// cancelButton
			// 
			resources.ApplyResources( cancelButton, "cancelButton" );
			cancelButton.Name = "cancelButton";
			// 
			// okButton
			// 
			resources.ApplyResources( okButton, "okButton" );
			okButton.Name = "okButton";
			okButton.Click += new System.EventHandler( OkButtonClick );
			// 
			// hideButton
			// 
			resources.ApplyResources( hideButton, "hideButton" );
			hideButton.Name = "hideButton";
			toolTip.SetToolTip( hideButton, resources.GetString( "hideButton.ToolTip" ) );
			hideButton.Click += new System.EventHandler( HideButtonClick );
			// 
			// errorProvider
			// 
			errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			errorProvider.ContainerControl = this;
			// 
			// copyToClipboardButton
			// 
			resources.ApplyResources( copyToClipboardButton, "copyToClipboardButton" );
			copyToClipboardButton.Name = "copyToClipboardButton";
			toolTip.SetToolTip( copyToClipboardButton, resources.GetString( "copyToClipboardButton.ToolTip" ) );
			copyToClipboardButton.Click += new System.EventHandler( CopyToClipboardButtonClick );
			// 
			// detailsButton
			// 
			resources.ApplyResources( detailsButton, "detailsButton" );
			detailsButton.Name = "detailsButton";
			toolTip.SetToolTip( detailsButton, resources.GetString( "detailsButton.ToolTip" ) );
			detailsButton.Click += new System.EventHandler( DetailsButtonClick );
			// 
			// exceptionText
			// 
			resources.ApplyResources( exceptionText, "exceptionText" );
			exceptionText.Name = "exceptionText";
			exceptionText.ReadOnly = true;
			// 
			// errorIcon
			// 
			errorIcon.ErrorImage = null;
			resources.ApplyResources( errorIcon, "errorIcon" );
			errorIcon.Name = "errorIcon";
			errorIcon.TabStop = false;
			// 
			// imageList
			// 
			imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			resources.ApplyResources( imageList, "imageList" );
			imageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// helpButton
			// 
			resources.ApplyResources( helpButton, "helpButton" );
			helpButton.Name = "helpButton";
			helpButton.UseVisualStyleBackColor = true;
			helpButton.Click += new System.EventHandler( HelpButtonClick );
			// 
			// messageLabel
			// 
			resources.ApplyResources( messageLabel, "messageLabel" );
			messageLabel.AutoEllipsis = true;
			messageLabel.Name = "messageLabel";
			// 
			// closeButton
			// 
			resources.ApplyResources( closeButton, "closeButton" );
			closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			closeButton.Name = "closeButton";
			closeButton.Click += new System.EventHandler( CloseButtonClick );
			// 
			// ErrorDialogBase
			// 
			resources.ApplyResources( this, "$this" );
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			CancelButton = closeButton;
			Controls.Add( cancelButton );
			Controls.Add( okButton );
			Controls.Add( hideButton );
			Controls.Add( copyToClipboardButton );
			Controls.Add( detailsButton );
			Controls.Add( exceptionText );
			Controls.Add( errorIcon );
			Controls.Add( helpButton );
			Controls.Add( messageLabel );
			Controls.Add( closeButton );
			KeyPreview = true;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "ErrorDialogBase";
			ShowIcon = false;
			ShowInTaskbar = false;
			KeyDown += new System.Windows.Forms.KeyEventHandler( ErrorDialogBaseKeyDown );
			((System.ComponentModel.ISupportInitialize)(errorProvider)).EndInit();
			((System.ComponentModel.ISupportInitialize)(errorIcon)).EndInit();
			ResumeLayout( false );
			PerformLayout();
		}

		#endregion
	}
}
