using System;
using System.Drawing;
using System.Windows.Forms;

using Elteno.Dxp.Forms.SharedComponents;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using static Elteno.Dxp.Forms.Framework.TaskBarList;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Framework
{
	/// <summary>
	/// Show this dialog when the application has an error to show to the user.
	/// Normally, you should only show this dialog for really fatal exceptions that could
	/// indicate a bug in the application, or a missing functionality in the analysis 
	/// component.
	/// 
	/// Other error and wanring messages should use the MessageBox
	/// 
	/// This dialog also supports a stack trace and the ability to copy the error message 
	/// to let the user paste it into a bugreport and so on. If the exception contains an 
	/// inner exception, then it will also show the inner exception.
	/// </summary>
	internal sealed class ErrorDialog : ErrorDialogBase
	{
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Show error dialog with information about this exception
		/// </summary>
		/// <param name="promptModel">Prompt model for the <see cref="ErrorDialog"/>.</param>
		public ErrorDialog(ErrorDialogPromptModel promptModel) : this(promptModel.Title, promptModel.Message, promptModel.Description, 
			promptModel.ErrorLevel, false, promptModel.HelpKeyword, promptModel.HelpNamespace)
		{
		}

		/// <summary>
		/// Show error dialog with information about this exception; the title names the
		/// application, the message and details come from the exception and its inner exceptions.
		/// </summary>
		/// <param name="exception">The exception to show.</param>
		public ErrorDialog(Exception exception) : this(new ErrorDialogPromptModel(System.Windows.Forms.Application.ProductName, exception.Message, exception))
		{
		}

		/// <summary>
		/// Creates a new instance of ErrorDialog using the designer.
		/// </summary>
		ErrorDialog() : base()
		{
			// Used by the designer. The base constructor has already built the base controls.
			InitializeComponent();
		}

		/// <summary>
		/// Show error dialog with information about this exception
		/// </summary>
		/// <param name="title">Title of dialog box</param>
		/// <param name="message">Detailed information about the error</param>
		/// <param name="detailsText">Additional informaion rendered in this dialog box.</param>
		/// <param name="severity">The severity of the error.</param>
		/// <param name="useOkCancel">3 buttons or only OK.</param>
		/// <param name="helpKeyWord">Link used for help</param>
		/// <param name="helpNamespace">Namespace for helpfile</param>
		ErrorDialog(string title, string message, string detailsText, ErrorDialogPromptModel.Severity severity,
			bool useOkCancel, string helpKeyWord, string helpNamespace) : base(message, title, detailsText, severity, useOkCancel, helpKeyWord, helpNamespace)
		{
			// Applying the "$this" resources can set the caption again, so the title is assigned
			// after InitializeComponent.
			InitializeComponent();
			Text = title;
		}

		/// <summary>
		/// Show an error dialog with currently used textfields.
		/// Also shown are all inner exceptions of the exception ex.
		/// </summary>
		/// <param name="parentForm">The parent form for the dialog</param>
		/// <param name="title">Title of dialog box, should indicate in general terms the cause 
		/// of the error</param>
		/// <param name="message">Detailed human readable explanation of the error</param>
		/// <param name="ex">More exact technical details about the error.</param>
		public static void ShowDialog(Form parentForm, string title, string message, Exception ex)
		{
			// GetDescriptionText also returns a second text through an out parameter, which is not
			// used here.
			string unusedText;
			// The message is built from message and ex, and the details area gets the description
			// text. The dialog is disposed once it closes.
			using (ErrorDialog errorBox = new ErrorDialog(title, ErrorDialogPromptModel.GetMessage(message, ex),
				ErrorDialogPromptModel.GetDescriptionText(message, ex, out unusedText),
				ErrorDialogPromptModel.Severity.Error, false, null, null))
			{
				errorBox.ShowDialog(parentForm);
			}
		}

		/// <summary>
		/// Show an error dialog with currently used textfields.
		/// Also shown are all inner exceptions of the exception ex.
		/// </summary>
		/// <param name="title">Title of dialog box, should indicate in general terms the cause 
		/// of the error</param>
		/// <param name="message">Detailed human readable explanation of the error</param>
		/// <param name="ex">More exact technical details about the error.</param>
		public static void ShowDialog(string title, string message, Exception ex)
		{
			// Uses Error severity, no explicit owner and centering on the parent.
			ShowDialog(title, message, ex, ErrorDialogPromptModel.Severity.Error);
		}

		/// <summary>
		/// Show an error dialog with currently used textfields.
		/// Also shown are all inner exceptions of the exception ex.
		/// The dialog will show up in the center of the specified owningForm.
		/// </summary>
		/// <param name="title">Title of dialog box, should indicate in general terms the cause 
		/// of the error</param>
		/// <param name="message">Detailed human readable explanation of the error</param>
		/// <param name="ex">More exact technical details about the error.</param>
		/// <param name="owningForm">The form owning the dialog.</param>
		public static void ShowDialog(string title, string message, Exception ex, Form owningForm)
		{
			// The dialog is centered on owningForm, which becomes its owner.
			ShowDialog(FormStartPosition.CenterParent, title, message, ex, null, null, false, ErrorDialogPromptModel.Severity.Error, owningForm);
		}

		/// <summary>
		/// Show an error dialog with currently used textfields.
		/// Also shown are all inner exceptions of the exception ex.
		/// </summary>
		/// <param name="title">Title of dialog box, should indicate in general terms the cause 
		/// of the error</param>
		/// <param name="message">Detailed human readable explanation of the error</param>
		/// <param name="ex">More exact technical details about the error.</param>
		/// <param name="severity">The severity of the error.</param>
		public static void ShowDialog(string title, string message, Exception ex, ErrorDialogPromptModel.Severity severity)
		{
			// Passing a null owner makes the core overload look up the main form.
			ShowDialog(FormStartPosition.CenterParent, title, message, ex, null, null, false, severity, null);
		}

		/// <summary>
		/// Show an error dialog with currently used textfields.
		/// Also shown are all inner exceptions of the exception ex.
		/// </summary>
		/// <param name="title">Title of dialog box, should indicate in general terms the cause 
		/// of the error</param>
		/// <param name="message">Detailed human readable explanation of the error</param>
		/// <param name="ex">More exact technical details about the error.</param>
		/// <param name="helpNamespace">Namespace for help file.</param>
		/// <param name="helpKeyword">Help about this specific error.</param>
		public static void ShowDialog(string title, string message, Exception ex, string helpNamespace, string helpKeyword)
		{
			ShowDialog(FormStartPosition.CenterParent, title, message, ex, helpNamespace, helpKeyword, false, ErrorDialogPromptModel.Severity.Error, null);
		}

		/// <summary>
		/// Show an error dialog with currently used textfields and the buttons OK and Cancel
		/// Also shown are all inner exceptions of the exception ex.
		/// </summary>
		/// <param name="title">Title of dialog box, should indicate in general terms the cause 
		/// of the error</param>
		/// <param name="message">Detailed human readable explanation of the error</param>
		/// <param name="ex">More exact technical details about the error.</param>
		/// <param name="helpNamespace">Namespace for help file.</param>
		/// <param name="helpKeyword">Help about this specific error.</param>
		/// <param name="severity">The severity of the error.</param>
		public static DialogResult ShowDialogOkCancel(string title, string message, Exception ex, string helpNamespace, string helpKeyword, ErrorDialogPromptModel.Severity severity)
		{
			// This is the only public overload that shows OK and Cancel and returns the user's
			// choice.
			return ShowDialog(FormStartPosition.CenterParent, title, message, ex, helpNamespace, helpKeyword, true, severity, null);
		}

		/// <summary>
		/// Core of all overloads except the one that takes parentForm. The start position is
		/// applied before showing.
		/// </summary>
		static DialogResult ShowDialog(FormStartPosition startPos, string title, string message, Exception ex, string helpNamespace, string helpKeyword, bool okCancel, ErrorDialogPromptModel.Severity severity, Form owningForm)
		{
			string unusedText;
			using (ErrorDialog errorBox = new ErrorDialog(title, ErrorDialogPromptModel.GetMessage(message, ex),
				ErrorDialogPromptModel.GetDescriptionText(message, ex, out unusedText),
				severity, okCancel, helpKeyword, helpNamespace))
			{
				//Set position before showing the dialog, timetable chart sometimes put the dialog outside of the visible area.
				errorBox.StartPosition = startPos;
				if (owningForm != null)
				{
					return errorBox.ShowDialog(owningForm);
				}
				else
				{
					// If reading MainForm.Current throws, the exception is swallowed and the
					// dialog is shown with a null owner.
					MainForm mainForm = null;
					try
					{
						mainForm = MainForm.Current;
					}
					catch (Exception)
					{
					}
					return errorBox.ShowDialog(mainForm);
				}
			}
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ErrorDialog));
			this.SuspendLayout();
			// 
			// ErrorDialog
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "ErrorDialog";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
