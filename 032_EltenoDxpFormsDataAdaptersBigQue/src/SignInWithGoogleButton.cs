using System.Windows.Forms;
using Elteno.Dxp.Forms.Data.Adapters.BigQuery.Properties;

namespace Elteno.Dxp.Forms.Data.Adapters.BigQuery
{
	/// <summary>
	/// The button that opens Google's sign-in page in the browser; its tool tip is set by the
	/// dialog that holds it.
	/// </summary>
	internal sealed class SignInWithGoogleButton : Button
	{
		private readonly System.Windows.Forms.ToolTip toolTip = new System.Windows.Forms.ToolTip();

		public SignInWithGoogleButton()
		{
			Text = Resources.SignInWithGoogle;
			AutoSize = true;
		}

		public string ToolTip
		{
			get { return toolTip.GetToolTip(this); }
			set { toolTip.SetToolTip(this, value); }
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				toolTip.Dispose();
			}

			base.Dispose(disposing);
		}
	}
}
