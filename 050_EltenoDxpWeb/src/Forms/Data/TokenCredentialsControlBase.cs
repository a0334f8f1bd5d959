/*
 * Base for token credentials prompts that fixes the dialog's appearance: a width of 500 with a
 * height chosen by the subclass, automatic height, the modern theme, the title and the help ids.
 * Modify handles ShowErrorDialog by raising an error notice from the client's title, short message
 * and details, and then still passes every call on to the base prompt.
 */
using System.Drawing;
using System.Globalization;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web;

namespace Elteno.Dxp.Web.Forms.Data
{
	/// <summary>
	/// Common functionality for the token credentials prompt dialogs.
	/// </summary>
	internal abstract class TokenCredentialsControlBase : PromptControl2
	{
		private readonly Size initialSize;

		protected TokenCredentialsControlBase(int initialHeight)
		{
			this.initialSize = new Size(500, initialHeight);
		}

		public override string Title
		{
			get
			{
				return WebControlResources.DataConnectionLogin_Title;
			}
		}

		public override Size? InitialSize
		{
			get
			{
				return this.initialSize;
			}
		}

		public override void Modify(string method, string args)
		{
			if (method == "ShowErrorDialog")
			{
				var objArgs = JsonBundle.Deserialize(args);
				NotifyShowError(objArgs.GetString("title", null), objArgs.GetString("shortMessage", null), objArgs.GetString("details", null));
			}

			// Runs for every method, including ShowErrorDialog, so base handling is never skipped.
			base.Modify(method, args);
		}

		internal override bool AutoHeight
		{
			get
			{
				return true;
			}
		}

		internal override PromptDialogTheme PromptDialogTheme
		{
			get { return PromptDialogTheme.Modern; }
		}

		internal override string HelpTopicId
		{
			get
			{
				return "209010";
			}
		}

		internal override string HelpContextId
		{
			get
			{
				return "209010";
			}
		}

		/// <summary>
		/// Formats an interpolated string with the invariant culture, so numbers and dates do not
		/// follow the current locale.
		/// </summary>
		protected static string Invariant(System.FormattableString formatString)
		{
			return formatString.ToString(CultureInfo.InvariantCulture);
		}
	}
}
