using System.Windows.Forms;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Framework.Utilities
{
    /// <summary>
    /// Utility class for messages boxes.
    /// </summary>
    class MessageBoxUtilities
    {
        /// <summary>
        /// Gets <see cref="MessageBoxOptions"/> based on the specified parent's <see cref="Control.RightToLeft"/>
        /// property, adjusting the options specified to the MessageBox.Show method.
        /// </summary>
        /// <param name="parent">The parent control.</param>
        /// <returns>A <see cref="MessageBoxOptions"/> based on the specified parent's <see cref="Control.RightToLeft"/>
        /// property.</returns>
        public static MessageBoxOptions GetMessageBoxOptions(Control parent)
        {
            // A null parent would make the walk up the control tree fail, so it is rejected at the
            // start.
            Robustness.ValidateArgumentNotNull("parent", parent);

            // Zero means no options, which gives left-to-right layout.
            MessageBoxOptions options = 0;
            RightToLeft rtol = parent.RightToLeft;
            // Walks up the parents while the setting is Inherit, so the nearest explicit setting
            // wins. If the top control has no parent, parent becomes null and reading its
            // RightToLeft throws before the null test in the loop condition can stop it.
            for (; RightToLeft.Inherit == rtol && null != parent; parent = parent.Parent, rtol = parent.RightToLeft) { }
            // Right alignment and RTL reading are set together, so the message box text matches a
            // right-to-left parent.
            if (RightToLeft.Yes == rtol) { options = MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading; }
            return options;
        }

        /// <summary>
        /// Shows a message box with the specified text and caption, using a MessageBoxButtons and a MessageBoxIcon.
        /// The text is also localized and formatted using the provided message arguments.
        /// </summary>
        /// <param name="parent">The parent of the message box.</param>
        /// <param name="caption">The caption.</param>
        /// <param name="buttons">The buttons to display.</param>
        /// <param name="defaultButton">The default button.</param>
        /// <param name="icon">The icon to display.</param>
        /// <param name="message">The message box.</param>
        /// <param name="messageArgs">The message arguments.</param>
        /// <returns>A DialogResult.</returns>
        public static DialogResult ShowLocalized(Control parent, string caption, MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton,
            MessageBoxIcon icon, string message, params object[] messageArgs)
        {
            // The parent is needed for ownership, for the caption and for the RTL options.
            Robustness.ValidateArgumentNotNull("parent", parent);

            string text;
            try
            {
                text = Localization.Format(message, messageArgs);
            }
            catch (System.FormatException e)
            {
                log4net.LogManager.GetLogger(typeof(MessageBoxUtilities)).Error("Cannot format string: " + message, e);
                text = message;
                if (messageArgs != null)
                {
                    foreach (object arg in messageArgs)
                    {
                        // A null argument adds an empty line, because string concatenation turns
                        // null into an empty string.
                        text += System.Environment.NewLine + (arg != null ? arg.ToString() : null);
                    }
                }
            }

            return MessageBox.Show(parent, text, caption, buttons, icon, defaultButton, GetMessageBoxOptions(parent));
        }

        /// <summary>
        /// Shows a message box with the specified text and caption, using a MessageBoxButtons and a MessageBoxIcon.
        /// The text is also localized and formatted using the provided message arguments.
        /// </summary>
        /// <param name="parent">The parent of the message box.</param>
        /// <param name="buttons">The buttons to display.</param>
        /// <param name="defaultButton">The default button.</param>
        /// <param name="icon">The icon to display.</param>
        /// <param name="message">The message box.</param>
        /// <param name="messageArgs">The message arguments.</param>
        /// <returns>A DialogResult.</returns>
        public static DialogResult ShowLocalized(Control parent, MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton,
            MessageBoxIcon icon, string message, params object[] messageArgs)
        {
            // The caption is the title of the parent's form, or empty when the control is not on a
            // form.
            return ShowLocalized(parent, GetParentCaption(parent), buttons, defaultButton, icon, message, messageArgs);
        }

        /// <summary>
        /// Shows a message box with the specified text and caption, using an OK button and an MessageBoxIcon.
        /// The text is also localized and formatted using the provided message arguments.
        /// </summary>
        /// <param name="parent">The parent of the message box.</param>
        /// <param name="caption">The caption.</param>
        /// <param name="icon">The icon to dispklay.</param>
        /// <param name="message">The message box.</param>
        /// <param name="messageArgs">The message arguments.</param>
        /// <returns>A DialogResult.</returns>
        public static DialogResult ShowLocalized(Control parent,  string caption, MessageBoxIcon icon, string message, params object[] messageArgs)
        {
            return ShowLocalized(parent, caption, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1, icon, message, messageArgs);
        }

        /// <summary>
        /// Shows a message box with the specified text and caption, using an OK button and an MessageBoxIcon.
        /// The text is also localized and formatted using the provided message arguments.
        /// </summary>
        /// <param name="parent">The parent of the message box.</param>
        /// <param name="icon">The icon to dispklay.</param>
        /// <param name="message">The message box.</param>
        /// <param name="messageArgs">The message arguments.</param>
        /// <returns>A DialogResult.</returns>
        public static DialogResult ShowLocalized(Control parent, MessageBoxIcon icon, string message, params object[] messageArgs)
        {
            return ShowLocalized(parent, GetParentCaption(parent), icon, message, messageArgs);
        }

        /// <summary>
        /// Shows a message box with no icon.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static DialogResult ShowMessage(Control parent, string message)
        {
            // No arguments are passed, yet the message still goes through formatting. Braces in
            // the message can therefore fail to format, and the logged fallback then shows the raw
            // text.
            return ShowLocalized(parent, MessageBoxIcon.None, message);
        }

        /// <summary>
        /// Shows an error message box with the specified message and an OK button.
        /// The message is also localized and formatted using the provided message arguments.
        /// </summary>
        /// <param name="parent">The parent of the message box.</param>
        /// <param name="message">The message box.</param>
        /// <param name="messageArgs">The message arguments.</param>
        /// <returns>A DialogResult.</returns>
        public static DialogResult ShowLocalizedError(Control parent, string message, params object[] messageArgs)
        {
            return ShowLocalized(parent, MessageBoxIcon.Hand, message, messageArgs);
        }

        /// <summary>
        /// Shows an information message box with the specified message and an OK button.
        /// The message is also localized and formatted using the provided message arguments.
        /// </summary>
        /// <param name="parent">The parent of the message box.</param>
        /// <param name="message">The message box.</param>
        /// <param name="messageArgs">The message arguments.</param>
        /// <returns>A DialogResult.</returns>
        public static DialogResult ShowLocalizedInformation(Control parent, string message, params object[] messageArgs)
        {
            return ShowLocalized(parent, MessageBoxIcon.Asterisk, message, messageArgs);
        }

        /// <summary>
        /// Shows a warning message box with the specified message, buttons and default button.
        /// The message is also localized and formatted using the provided message arguments.
        /// </summary>
        /// <param name="parent">The parent of the message box.</param>
        /// <param name="buttons">The set of buttons to display.</param>
        /// <param name="defaultButton">The default button.</param>
        /// <param name="message">The message box.</param>
        /// <param name="messageArgs">The message arguments.</param>
        /// <returns>A DialogResult.</returns>
        public static DialogResult ShowLocalizedQuestion(Control parent, MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton, string message, params object[] messageArgs)
        {
            return ShowLocalized(parent, buttons, defaultButton, MessageBoxIcon.Exclamation, message, messageArgs);
        }

        /// <summary>
        /// Shows a warning message box with the specified message, buttons and default button as Yes/No.
        /// The message is also localized and formatted using the provided message arguments.
        /// </summary>
        /// <param name="parent">The parent of the message box.</param>
        /// <param name="message">The message box.</param>
        /// <param name="messageArgs">The message arguments.</param>
        /// <returns>A DialogResult.</returns>
        public static DialogResult ShowLocalizedQuestionYesNo(Control parent, string message, params object[] messageArgs)
        {
            // The second button (No) is the default, so pressing Enter does not confirm the
            // action.
            return ShowLocalizedQuestion(parent, MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button2, message, messageArgs);
        }

        /// <summary>
        /// Shows a warning message box with the specified message, buttons and default button as Yes/No/Cancel.
        /// The message is also localized and formatted using the provided message arguments.
        /// </summary>
        /// <param name="parent">The parent of the message box.</param>
        /// <param name="message">The message box.</param>
        /// <param name="messageArgs">The message arguments.</param>
        /// <returns>A DialogResult.</returns>
        public static DialogResult ShowLocalizedQuestionYesNoCancel(Control parent, string message, params object[] messageArgs)
        {
            return ShowLocalizedQuestion(parent, MessageBoxButtons.YesNoCancel, MessageBoxDefaultButton.Button2, message, messageArgs);
        }

        /// <summary>
        /// Shows a warning message box with the specified message, buttons and default button as OK/Cancel.
        /// The message is also localized and formatted using the provided message arguments.
        /// </summary>
        /// <param name="parent">The parent of the message box.</param>
        /// <param name="message">The message box.</param>
        /// <param name="messageArgs">The message arguments.</param>
        /// <returns>A DialogResult.</returns>
        public static DialogResult ShowLocalizedQuestionOkCancel(Control parent, string message, params object[] messageArgs)
        {
            return ShowLocalizedQuestion(parent, MessageBoxButtons.OKCancel, MessageBoxDefaultButton.Button1, message, messageArgs);
        }

        /// <summary>
        /// Shows a warning message box with the specified message, buttons and default button.
        /// The message is also localized and formatted using the provided message arguments.
        /// </summary>
        /// <param name="parent">The parent of the message box.</param>
        /// <param name="buttons">The set of buttons to display.</param>
        /// <param name="defaultButton">The default button.</param>
        /// <param name="message">The message box.</param>
        /// <param name="messageArgs">The message arguments.</param>
        /// <returns>A DialogResult.</returns>
        public static DialogResult ShowLocalizedWarning(Control parent, MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton, string message, params object[] messageArgs)
        {
            return ShowLocalized(parent, buttons, defaultButton, MessageBoxIcon.Exclamation, message, messageArgs);
        }

        /// <summary>
        /// Gets the caption of the specified parent control.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <returns>The caption.</returns>
        private static string GetParentCaption(Control parent)
        {
            string caption = string.Empty;
            // FindForm returns null for a control that is not placed on a form, and the caption
            // then stays empty.
            Form parentForm = parent.FindForm();
            if (parentForm != null)
            {
                caption = parentForm.Text;
            }
            return caption;
        }
    }
}
