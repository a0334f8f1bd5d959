/*
 * Shows Windows Forms message boxes whose text is localized and formatted, and whose layout
 * follows the right-to-left setting of the owning control. All the overloads end up in the full
 * ShowLocalized, which checks that the parent is not null, builds the text through
 * Localization.Format, works out the right-to-left options and shows the box owned by the parent.
 * Overloads without a caption use the text of the parent's form. The error, information, question
 * and warning helpers only fix the icon, the buttons or the default button.
 */
using System.Windows.Forms;

using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Loader
{
	internal class MessageBoxUtilities
	{
		/// <summary>
		/// Walks up the Parent chain while the setting is Inherit, so the nearest control with an
		/// explicit setting decides. For example, a TextBox set to Inherit on a form set to Yes
		/// yields RightAlign | RtlReading.
		/// </summary>
		public static MessageBoxOptions GetMessageBoxOptions(Control parent)
		{
			Robustness.ValidateArgumentNotNull("parent", parent);

			// Zero is the empty flag set, which gives normal left-to-right layout whenever the
			// resolved setting is No.
			MessageBoxOptions options = 0;
			RightToLeft rightToLeftSetting = parent.RightToLeft;
			while ((rightToLeftSetting == RightToLeft.Inherit) && (parent != null))
			{
				parent = parent.Parent;
				rightToLeftSetting = parent.RightToLeft;
			}

			if (rightToLeftSetting == RightToLeft.Yes)
			{
				options = MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading;
			}

			return options;
		}

		public static DialogResult ShowLocalized(Control parent, string caption, MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton, MessageBoxIcon icon, string message, params object[] messageArgs)
		{
			Robustness.ValidateArgumentNotNull("parent", parent);
			// The options are worked out again on every call, so a later change to RightToLeft
			// affects the next box shown.
			return MessageBox.Show(parent, Localization.Format(message, messageArgs), caption, buttons, icon, defaultButton, GetMessageBoxOptions(parent));
		}
		public static DialogResult ShowLocalized(Control parent, MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton, MessageBoxIcon icon, string message, params object[] messageArgs)
		{
			return ShowLocalized(parent, GetParentCaption(parent), buttons, defaultButton, icon, message, messageArgs);
		}

		public static DialogResult ShowLocalized(Control parent, string caption, MessageBoxIcon icon, string message, params object[] messageArgs)
		{
			return ShowLocalized(parent, caption, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1, icon, message, messageArgs);
		}
		public static DialogResult ShowLocalized(Control parent, MessageBoxIcon icon, string message, params object[] messageArgs)
		{
			return ShowLocalized(parent, GetParentCaption(parent), icon, message, messageArgs);
		}

		public static DialogResult ShowLocalizedError(Control parent, string message, params object[] messageArgs)
		{
			return ShowLocalized(parent, MessageBoxIcon.Error, message, messageArgs);
		}

		public static DialogResult ShowLocalizedInformation(Control parent, string message, params object[] messageArgs)
		{
			return ShowLocalized(parent, MessageBoxIcon.Information, message, messageArgs);
		}

		/// <summary>
		/// Every question shows the Exclamation icon and takes its caption from the parent's form.
		/// </summary>
		public static DialogResult ShowLocalizedQuestion(Control parent, MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton, string message, params object[] messageArgs)
		{
			return ShowLocalized(parent, buttons, defaultButton, MessageBoxIcon.Exclamation, message, messageArgs);
		}
		public static DialogResult ShowLocalizedQuestionYesNo(Control parent, string message, params object[] messageArgs)
		{
			// Button2 is No, so pressing Enter declines rather than confirms.
			return ShowLocalizedQuestion(parent, MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button2, message, messageArgs);
		}
		public static DialogResult ShowLocalizedQuestionOkCancel(Control parent, string message, params object[] messageArgs)
		{
			// Button1 is OK, so pressing Enter accepts.
			return ShowLocalizedQuestion(parent, MessageBoxButtons.OKCancel, MessageBoxDefaultButton.Button1, message, messageArgs);
		}

		public static DialogResult ShowLocalizedWarning(Control parent, MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton, string message, params object[] messageArgs)
		{
			return ShowLocalized(parent, buttons, defaultButton, MessageBoxIcon.Warning, message, messageArgs);
		}

		/// <summary>
		/// FindForm returns null for a control that is not on a form, and the caption then stays
		/// empty.
		/// </summary>
		private static string GetParentCaption(Control parent)
		{
			string caption = string.Empty;

			Form parentForm = parent.FindForm();
			if (parentForm != null)
			{
				caption = parentForm.Text;
			}

			return caption;
		}
	}
}
