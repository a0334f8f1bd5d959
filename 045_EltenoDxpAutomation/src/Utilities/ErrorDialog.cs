using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Automation.Utilities {
	/// <summary>
	/// Displays a form to notify the user of an error condition.
	/// </summary>
	[Obsolete("Class obsolete, use message box or custom dialog instead.")]
	[ApiVersion("1.0")]
	public sealed class ErrorDialog : ErrorDialogBase {
		#region Constructors

		/// <summary>
		/// Sets initial properties.
		/// </summary>
		[Obsolete("Class obsolete, use message box or custom dialog instead.")]
		[ApiVersion("1.0")]
		public ErrorDialog(string caption, Exception ex) {
			// The caller's message replaces this default only when it is non-null; the public
			// overloads always pass one.
			Text = caption;
			Message = Framework.Properties.Resources.DefaultErrorMessage;
			DetailsException = ex;
			// Error image by default; with MessageBoxIcon.None the switch below leaves it in
			// place, so None still shows this image.
			IconImage = global::Elteno.Dxp.Automation.Framework.Properties.Resources.Error_32x32;
		}

		#endregion

		#region Static methods

		/// <summary>
		/// Displays the error dialog box and returns when the user closes the dialog box.
		/// </summary>
		[Obsolete("Class obsolete, use message box or custom dialog instead.")]
		[ApiVersion("1.0")]
		public static void ShowDialog(string title, string message, Exception ex) {
			// Hand is the error icon, the same value as MessageBoxIcon.Error and Stop.
			ShowDialog(title, message, ex, MessageBoxIcon.Hand);
		}

		/// <summary>
		/// Displays the error dialog box with the specified icon and returns when the user closes the dialog box.
		/// </summary>
		[Obsolete("Class obsolete, use message box or custom dialog instead.")]
		[ApiVersion("1.0")]
		public static void ShowDialog(string title, string message, Exception ex, MessageBoxIcon icon) {
			ShowDialog(FormStartPosition.CenterParent, title, message, ex, null, null, false, icon);
		}

		/// <summary>
		/// Displays the error dialog box at specified position and returns when the user closes the dialog box.
		/// </summary>
		[Obsolete("Class obsolete, use message box or custom dialog instead.")]
		[ApiVersion("1.0")]
		public static void ShowDialog(string title, string message, Exception ex, FormStartPosition startPosition) {
			ShowDialog(startPosition, title, message, ex, null, null, false, MessageBoxIcon.Hand);
		}

		/// <summary>
		/// Displays the error dialog box with the specified icon and returns when the user closes the dialog box.
		/// </summary>
		[Obsolete("Class obsolete, use message box or custom dialog instead.")]
		[ApiVersion("1.0")]
		public static void ShowDialog(FormStartPosition startPos, string title, string message, Exception ex, MessageBoxIcon icon) {
			ShowDialog(startPos, title, message, ex, null, null, false, icon);
		}

		/// <summary>
		/// Displays the error dialog box, with Help File integration, and returns when the user closes the dialog box.
		/// </summary>
		[Obsolete("Class obsolete, use message box or custom dialog instead.")]
		[ApiVersion("1.0")]
		public static void ShowDialog(string title, string message, Exception ex, string helpNamespace, string helpKeyword) {
			ShowDialog(FormStartPosition.CenterParent, title, message, ex, helpNamespace, helpKeyword, false, MessageBoxIcon.Hand);
		}

		/// <summary>
		/// Displays the error dialog box, with Help File integration and the specified icon, and returns when the user closes the dialog box.
		/// </summary>
		[Obsolete("Class obsolete, use message box or custom dialog instead.")]
		[ApiVersion("1.0")]
		public static void ShowDialog(string title, string message, Exception ex, string helpNamespace, string helpKeyword, MessageBoxIcon icon) {
			ShowDialog(FormStartPosition.CenterParent, title, message, ex, helpNamespace, helpKeyword, false, icon);
		}

		/// <summary>
		/// Displays the error dialog box with Ok and Cancel buttons and returns when the user closes the dialog box.
		/// </summary>
		[Obsolete("Class obsolete, use message box or custom dialog instead.")]
		[ApiVersion("1.0")]
		public static DialogResult ShowDialogOkCancel(string title, string message, Exception ex) {
			return ShowDialogOkCancel(title, message, ex, MessageBoxIcon.Hand);
		}

		/// <summary>
		/// Displays the error dialog box with Ok and Cancel buttons and the specified icon and returns when the user closes the dialog box.
		/// </summary>
		[Obsolete("Class obsolete, use message box or custom dialog instead.")]
		[ApiVersion("1.0")]
		public static DialogResult ShowDialogOkCancel(string title, string message, Exception ex, MessageBoxIcon icon) {
			// True swaps the Close button for OK and Cancel, so the result can be Cancel.
			return ShowDialog(FormStartPosition.CenterParent, title, message, ex, null, null, true, icon);
		}

		/// <summary>
		/// Displays the error dialog box, with Help File integration and Ok and Cancel buttons, and returns when the user closes the dialog box.
		/// </summary>
		[Obsolete("Class obsolete, use message box or custom dialog instead.")]
		[ApiVersion("1.0")]
		public static DialogResult ShowDialogOkCancel(string title, string message, Exception ex, string helpNamespace, string helpKeyword) {
			return ShowDialog(FormStartPosition.CenterParent, title, message, ex, helpNamespace, helpKeyword, true, MessageBoxIcon.Hand);
		}

		/// <summary>
		/// Displays the error dialog box, with Help File integration, Ok and Cancel buttons, and the specified icon and returns when the user closes the dialog box.
		/// </summary>
		[Obsolete("Class obsolete, use message box or custom dialog instead.")]
		[ApiVersion("1.0")]
		public static DialogResult ShowDialogOkCancel(string title, string message, Exception ex, string helpNamespace, string helpKeyword, MessageBoxIcon icon) {
			return ShowDialog(FormStartPosition.CenterParent, title, message, ex, helpNamespace, helpKeyword, true, icon);
		}

		/// <summary>
		/// Every public overload ends here with explicit defaults: CenterParent, no help keyword,
		/// Close button only, and the Hand icon.
		/// </summary>
		private static DialogResult ShowDialog(FormStartPosition startPos, string title, string message, Exception ex, string helpNamespace, string helpKeyword, bool showOkCancelInsteadOfClose, MessageBoxIcon icon) {
#pragma warning disable 612, 618 // Disable Obsolete warning
			ErrorDialog dlg = new ErrorDialog(title, ex);
#pragma warning restore 612, 618 // Restore Obsolete warning
			dlg.StartPosition = startPos;

			// Null keeps the default resource message; an empty string replaces it with an empty
			// message.
			if (message != null) {
				dlg.Message = message;
			}
			dlg.DetailsException = ex;
			// Setting HelpKeyword always re-runs SetHelpButtonVisibility, which hides the Help
			// button in the base class.
			dlg.HelpKeyword = helpKeyword;
			if (showOkCancelInsteadOfClose) {
				// This must run before ShowDialog so that Enter and Escape are bound to OK and
				// Cancel when the form opens.
				dlg.SetOkCancelState();
			}

			// Exclamation matches Warning, so it gets the warning image. Every other icon except
			// Hand and None also gets the warning image.
			switch (icon) {
				case MessageBoxIcon.Hand:
					dlg.IconImage = global::Elteno.Dxp.Automation.Framework.Properties.Resources.Error_32x32;
					break;
				case MessageBoxIcon.Exclamation:
					dlg.IconImage = global::Elteno.Dxp.Automation.Framework.Properties.Resources.Warning_32x32;
					break;
				case MessageBoxIcon.None:
					break;
				default:
					dlg.IconImage = global::Elteno.Dxp.Automation.Framework.Properties.Resources.Warning_32x32;
					break;
			}

			// This is modal. The Close and OK handlers set OK, so Cancel comes only from the
			// Cancel button or from closing the window.
			return dlg.ShowDialog();
		}

		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing && components != null ) {
				components.Dispose();
			}
			// The base disposes its own designer components and the child controls.
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		IContainer components;

		/// <summary>
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent() {
			ComponentResourceManager resources = new ComponentResourceManager( typeof( ErrorDialog ) );
			SuspendLayout();
			// 
			// ErrorDialog
			// 
			resources.ApplyResources( this, "$this" );
			AutoScaleMode = AutoScaleMode.Font;
			Name = "ErrorDialog";
			ResumeLayout( false );
			PerformLayout();
		}

		#endregion
	}
}
