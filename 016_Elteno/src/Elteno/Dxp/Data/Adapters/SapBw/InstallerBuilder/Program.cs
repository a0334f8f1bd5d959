namespace Elteno.Dxp.Data.Adapters.SapBw.InstallerBuilder
{
	using System;
	using System.Windows.Forms;

	internal static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		public static void Main()
		{
			// Visual styles must be enabled before any window is created.
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new InstallerBuilderWindow());
		}
	}
}
