using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
	/// <summary>
	/// The tool "Alerts for streaming data", licensed by the LaunchAlertUi function. The alert
	/// user interface belongs to the streaming data server, which is not part of this client;
	/// the tool tells the user so instead of opening it.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class LaunchAlertUiTool : Tool<Document>
	{
		private readonly SfImage menuImage;

		/// <summary>
		/// Initializes a new instance of the <see cref="LaunchAlertUiTool"/> class.
		/// </summary>
		public LaunchAlertUiTool(SfImage menuImage)
			: base(Elteno.Dxp.Framework.Licenses.LicensedFeatures.LaunchAlertUi)
		{
			this.menuImage = menuImage;
		}

		internal override SfImage MenuImage
		{
			get { return this.menuImage; }
		}

		internal override string MenuText
		{
			get { return Elteno.Dxp.Application.Properties.Resources.LaunchAlertUiTool_MenuText_Alerts_for_streaming_data; }
		}

		protected override void ExecuteCore(Document document)
		{
			MessageBox.Show(MainForm.Current, "No streaming data server with an alert user interface is connected.", MenuText, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
	}
}
