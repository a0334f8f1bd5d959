namespace Elteno.Dxp.Data.Adapters.Essbase.InstallerBuilder
{
	using System;
	using System.Windows.Forms;

	internal static class Program
	{
		/// <summary>
		/// The main entry point of the Essbase installer builder: shows the wizard window.
		/// </summary>
		[STAThread]
		public static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new InstallerBuilderWindow());
		}
	}
}
