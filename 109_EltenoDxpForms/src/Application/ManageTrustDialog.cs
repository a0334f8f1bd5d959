using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Forms.WebView;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web;

namespace Elteno.Dxp.Forms.Application
{
	/// <summary>
	/// The dialog where the user reviews and changes which scripts, data functions, mods and
	/// authors of the analysis are trusted: it shows the trust management web view, with an item
	/// preselected when one is given, and closes when the view closes. Written from its callers,
	/// without a designer file.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ManageTrustDialog : Form
	{
		private ManageTrustDialog(ManageTrustWebView view)
		{
			Text = Properties.Resources.ReviewScriptToMakeItTrusted;
			ClientSize = new Size(900, 600);
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			MinimizeBox = false;

			Controls.Add(new ManageTrustWebViewControl(view) { Dock = DockStyle.Fill });
			view.OnClose += (sender, args) => Close();
		}

		/// <summary>
		/// Shows the dialog modally over the current main window, with the item of
		/// <paramref name="selectedTrustable"/> selected when it is not null.
		/// </summary>
		public static void Show(AnalysisApplication analysisApplication, ManageTrustWebView.TrustableTypedHash selectedTrustable)
		{
			ShowDialog(analysisApplication, selectedTrustable, MainForm.Current);
		}

		/// <summary>
		/// Shows the dialog modally over the current main window, with the script or data
		/// function <paramref name="selectedIdentity"/> selected when it is not null.
		/// </summary>
		public static void Show(AnalysisApplication analysisApplication, IApprovedScriptTrustIdentity selectedIdentity)
		{
			Show(analysisApplication, selectedIdentity, MainForm.Current);
		}

		/// <summary>
		/// Shows the dialog modally over <paramref name="owner"/> (the current main window when
		/// null), with the script or data function <paramref name="selectedIdentity"/> selected
		/// when it is not null.
		/// </summary>
		public static void Show(AnalysisApplication analysisApplication, IApprovedScriptTrustIdentity selectedIdentity, IWin32Window owner)
		{
			// Scripts and data functions are trusted by their approval stamp, the hash the
			// legacy trust list keeps.
			ManageTrustWebView.TrustableTypedHash selectedTrustable = selectedIdentity == null
				? null
				: ManageTrustWebView.TrustableTypedHash.CreateForLegacyTrust(selectedIdentity.ApprovalStamp);
			ShowDialog(analysisApplication, selectedTrustable, owner ?? MainForm.Current);
		}

		private static void ShowDialog(AnalysisApplication analysisApplication, ManageTrustWebView.TrustableTypedHash selectedTrustable, IWin32Window owner)
		{
			Robustness.ValidateArgumentNotNull("analysisApplication", analysisApplication);
			using (var dialog = new ManageTrustDialog(new ManageTrustWebView(analysisApplication, true, selectedTrustable)))
			{
				dialog.ShowDialog(owner);
			}
		}

		/// <summary>
		/// The browser control that shows the trust management web view.
		/// </summary>
		private sealed class ManageTrustWebViewControl : WebViewControl<ManageTrustWebView>
		{
			public ManageTrustWebViewControl(ManageTrustWebView view)
				: base(view)
			{
			}
		}
	}
}
