/*
 * Holds the text, caption, buttons, icon and default button of a message box prompt, plus the
 * result recorded once it is answered. Values fixed at construction are read-only; Result and
 * ForcePromptResultNone can be changed afterwards. Options left out of a constructor keep their
 * zero values: OK buttons, no icon, first button as default.
 */
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.ApplicationModel
{
    internal sealed class MessageBoxPromptModel
	{
		public enum MessageBoxButtons
		{
			OK = 0,
			OKCancel,
			AbortRetryIgnore,
			YesNoCancel,
			YesNo,
			RetryCancel,
		}

		public enum MessageBoxIcon
		{
			Error = 16,
			Warning = 48,
			Information = 64,
			None = 0,
			Question = 32
		}

		public enum MessageBoxDefaultButton
		{
			Button1 = 0,
			Button2 = 256,
			Button3 = 512
		}

		public enum DialogResult
		{
			None = 0,
			OK = 1,
			Cancel = 2,
			Abort = 3,
			Retry = 4,
			Ignore = 5,
			Yes = 6,
			No = 7
		}

		/// <summary>
		/// The empty default only applies when no constructor argument is given; a null passed in
		/// replaces it.
		/// </summary>
		private readonly string text = string.Empty;
		private readonly string caption = string.Empty;
		private readonly MessageBoxButtons buttons;
		private readonly MessageBoxIcon icon;
		private readonly MessageBoxDefaultButton defaultButton;
		/// <summary>
		/// Starts as None until something assigns the outcome.
		/// </summary>
		private DialogResult result;
		/// <summary>
		/// Only stored here; this class does not read it.
		/// </summary>
		public bool ForcePromptResultNone { get; set; }

		public MessageBoxPromptModel(string text)
		{
			this.text = text;
		}

		public MessageBoxPromptModel(string text, string caption)
		{
			this.text = text;
			this.caption = caption;
		}

		public MessageBoxPromptModel(string text, string caption, MessageBoxButtons buttons)
		{
			this.text = text;
			this.caption = caption;
			this.buttons = buttons;
		}

		public MessageBoxPromptModel(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			this.text = text;
			this.caption = caption;
			this.buttons = buttons;
			this.icon = icon;
		}

		public MessageBoxPromptModel(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
		{
			this.text = text;
			this.caption = caption;
			this.buttons = buttons;
			this.icon = icon;
			this.defaultButton = defaultButton;
		}

		internal string Text
		{
			get { return text; }
		}

		internal string Caption
		{
			get { return caption; }
		}

		internal MessageBoxButtons Buttons
		{
			get { return buttons; }
		}

		internal MessageBoxIcon Icon
		{
			get { return icon; }
		}

		internal MessageBoxDefaultButton DefaultButton
		{
			get { return defaultButton; }
		}

		internal DialogResult Result
		{
			get { return result; }
			set { result = value; }
		}
	}
}
