using System;
using System.Windows.Forms;

using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.SetupLauncher
{
    /// <summary>
    /// The replacement for MessageBox.Show which many permutations, shows a Windows Forms form
    /// which has a details section, which will show the Exception information from an exception 
    /// and exception chain.
    /// </summary>
    internal class ErrorDialog : ErrorDialogBase
    {
        /// <summary>
        /// Shows a dialog with the given parameters, and translates the form results into a DialogResult.
        /// </summary>
        /// <param name="startPos">Start position of the dialog</param>
        /// <param name="title">Title of dialog</param>
        /// <param name="message">Message of dialog</param>
        /// <param name="ex">Exception to show details for</param>
        /// <param name="helpNamespace">Help namespace</param>
        /// <param name="helpKeyword">Help keyword</param>
        /// <param name="okCancel">Set if the dialog should only show Ok/Cancel</param>
        /// <param name="icon">The system icon to use for the dialog.</param>
        /// <returns>DialogResult for the button pressed in the dialog.</returns>
        private static DialogResult ShowDialog(FormStartPosition startPos, string title, string message, Exception ex, string helpNamespace, string helpKeyword, bool okCancel, MessageBoxIcon icon)
        {
            // The constructor sets the defaults for message, icon and details. The steps below
            // only override them, so they must run after construction and before the dialog is
            // shown.
            var dlg = new ErrorDialog(title, ex);
            dlg.StartPosition = startPos;
            // A null message keeps the default error text set by the constructor. An empty string
            // is not null, so it replaces that text and shows an empty message.
            if (message != null)
            {
                dlg.Message = message;
            }
            dlg.DetailsException = ex;
            if (okCancel)
            {
                // Without this call the dialog shows only the plain close button. The OkCancel
                // overloads depend on it so that the returned DialogResult can tell OK from
                // Cancel.
                dlg.SetOkCancelState();
            }
            // MessageBoxIcon.Hand and MessageBoxIcon.Stop share the value of Error, and
            // Exclamation shares the value of Warning, so those aliases take the same branches.
            // Information, Question and Asterisk fall to the default branch and get the warning
            // image, because only two images are used here.
            switch (icon)
            {
                case MessageBoxIcon.Error: dlg.IconImage = Properties.Resources.Error_32x32; break;
                case MessageBoxIcon.Warning: dlg.IconImage = Properties.Resources.Warning_32x32; break;
                // None does not clear the icon. It leaves the error image set by the constructor,
                // so a caller cannot get an icon-less dialog this way.
                case MessageBoxIcon.None: break;
                default: dlg.IconImage = Properties.Resources.Warning_32x32; break;
            }
            // This runs modally and blocks the caller until the user closes the dialog. The result
            // is whichever button closed the form.
            return dlg.ShowDialog();
        }

        #region ShowDialog faÃ§ades
        /// <summary>
        /// Shows a ErrorDialog dialog.
        /// </summary>
        /// <param name="title">Title of dialog</param>
        /// <param name="message">Message of dialog</param>
        /// <param name="ex">Exception to get some details from.</param>
        public static void ShowDialog(string title, string message, Exception ex)
        {
            // The void overloads discard the DialogResult. Callers that need to know which button
            // was pressed must use ShowDialogOkCancel.
            ShowDialog(title, message, ex, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Shows a ErrorDialog dialog.
        /// </summary>
        /// <param name="title">Title of dialog</param>
        /// <param name="message">Message of dialog</param>
        /// <param name="ex">Exception to get some details from.</param>
        /// <param name="icon">The system icon to use for the dialog.</param>
        public static void ShowDialog(string title, string message, Exception ex, MessageBoxIcon icon)
        {
            // CenterParent is the default start position for every overload that does not take one
            // explicitly.
            ErrorDialog.ShowDialog(FormStartPosition.CenterParent, title, message, ex, null, null, false, icon);
        }

        /// <summary>
        /// Shows a ErrorDialog dialog.
        /// </summary>
        /// <param name="title">Title of dialog</param>
        /// <param name="message">Message of dialog</param>
        /// <param name="ex">Exception to get some details from.</param>
        /// <param name="startPosition">Start position of the dialog</param>
        public static void ShowDialog(string title, string message, Exception ex, FormStartPosition startPosition)
        {
            // This is the only overload that picks the start position while keeping the error
            // icon.
            ErrorDialog.ShowDialog(startPosition, title, message, ex, null, null, false, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Shows a ErrorDialog dialog.
        /// </summary>
        /// <param name="startPos">Start position of dialog</param>
        /// <param name="title">Title of dialog</param>
        /// <param name="message">Message of dialog</param>
        /// <param name="ex">Exception to get some details from.</param>
        /// <param name="icon">The system icon to show in the dialog.</param>
        public static void ShowDialog(FormStartPosition startPos, string title, string message, Exception ex, MessageBoxIcon icon)
        {
            ErrorDialog.ShowDialog(startPos, title, message, ex, null, null, false, icon);
        }

        /// <summary>
        /// Shows a ErrorDialog dialog.
        /// </summary>
        /// <param name="title">Title of dialog</param>
        /// <param name="message">Message of dialog</param>
        /// <param name="ex">Exception to get some details from.</param>
        /// <param name="helpNamespace">Help namespace</param>
        /// <param name="helpKeyword">Help keyword</param>
        public static void ShowDialog(string title, string message, Exception ex, string helpNamespace, string helpKeyword)
        {
            ErrorDialog.ShowDialog(FormStartPosition.CenterParent, title, message, ex, helpNamespace, helpKeyword, false, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Shows a ErrorDialog dialog.
        /// </summary>
        /// <param name="title">Title of dialog</param>
        /// <param name="message">Message of dialog</param>
        /// <param name="ex">Exception to get some details from.</param>
        /// <param name="helpNamespace">Help namespace</param>
        /// <param name="helpKeyword">Help keyword</param>
        /// <param name="icon">The system icon to show in the dialog.</param>
        public static void ShowDialog(string title, string message, Exception ex, string helpNamespace, string helpKeyword, MessageBoxIcon icon)
        {
            ErrorDialog.ShowDialog(FormStartPosition.CenterParent, title, message, ex, helpNamespace, helpKeyword, false, icon);
        }

        /// <summary>
        /// Shows a ErrorDialog dialog.
        /// </summary>
        /// <param name="title">Title of dialog</param>
        /// <param name="message">Message of dialog</param>
        /// <param name="ex">Exception to get some details from.</param>
        public static DialogResult ShowDialogOkCancel(string title, string message, Exception ex)
        {
            // The icon defaults to Error, as it does for the void overloads.
            return ShowDialogOkCancel(title, message, ex, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Shows a ErrorDialog dialog.
        /// </summary>
        /// <param name="title">Title of dialog</param>
        /// <param name="message">Message of dialog</param>
        /// <param name="ex">Exception to get some details from.</param>
        /// <param name="icon">Icon for the dialog</param>
        public static DialogResult ShowDialogOkCancel(string title, string message, Exception ex, MessageBoxIcon icon)
        {
            // Passing true here turns on the OK/Cancel buttons. This is the only difference from
            // the matching void overload.
            return ErrorDialog.ShowDialog(FormStartPosition.CenterParent, title, message, ex, null, null, true, icon);
        }

        /// <summary>
        /// Shows a ErrorDialog dialog.
        /// </summary>
        /// <param name="title">Title of dialog</param>
        /// <param name="message">Message of dialog</param>
        /// <param name="ex">Exception to get some details from.</param>
        /// <param name="helpNamespace">Help namespace</param>
        /// <param name="helpKeyword">Help keyword</param>
        public static DialogResult ShowDialogOkCancel(string title, string message, Exception ex, string helpNamespace, string helpKeyword)
        {
            return ErrorDialog.ShowDialog(FormStartPosition.CenterParent, title, message, ex, helpNamespace, helpKeyword, true, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Shows a ErrorDialog dialog.
        /// </summary>
        /// <param name="title">Title of dialog</param>
        /// <param name="message">Message of dialog</param>
        /// <param name="ex">Exception to get some details from.</param>
        /// <param name="helpNamespace">Help namespace</param>
        /// <param name="helpKeyword">Help keyword</param>
        /// <param name="icon">Which icon the dialog shall have</param>
        public static DialogResult ShowDialogOkCancel(string title, string message, Exception ex, string helpNamespace, string helpKeyword, MessageBoxIcon icon)
        {
            return ErrorDialog.ShowDialog(FormStartPosition.CenterParent, title, message, ex, helpNamespace, helpKeyword, true, icon);
        }
        #endregion

        /// <summary>
        /// Constructs the dialog and fills fields that can be filled for a /exception-less dialog.
        /// </summary>
        /// <param name="caption">Form title.</param>
        /// <param name="ex">Exception to go into the details section of the dialog.</param>
        public ErrorDialog(string caption, Exception ex)
        {
            // The caption becomes the form title and is checked first. A null or empty title
            // passed to any ShowDialog overload is therefore caught here, before any other
            // property is set.
            Robustness.ValidateArgumentNotNullOrEmptyString("caption", caption);
            Text = caption;
            // This default stays in place unless ShowDialog is given a non-null message.
            Message = Properties.Resources.DefaultErrorMessage;
            DetailsException = ex;
            // The error image is the default for every dialog. The icon switch in ShowDialog only
            // replaces it for non-None values.
            IconImage = Properties.Resources.Error_32x32;
        }
    }
}
