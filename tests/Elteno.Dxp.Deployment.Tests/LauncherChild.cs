using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace Elteno.Dxp.Deployment.Tests
{
	/// <summary>
	/// Run in a child process by the setup launcher tests: runs the launcher (its path, then its
	/// switches) as its own program and, as a user would, closes each window it shows that waits
	/// for a user, printing its caption; the progress window closes itself.
	/// </summary>
	internal static class LauncherChild
	{
		[STAThread]
		private static int Main(string[] args)
		{
			var closer = new Thread(() =>
			{
				var seen = new HashSet<Form>();
				while (true)
				{
					Thread.Sleep(300);
					try
					{
						foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
						{
							if (form.Visible && form.IsHandleCreated && form.GetType().Name != "InstallationProgressForm" && seen.Add(form))
							{
								Console.WriteLine("dialog: " + form.Text);
								form.BeginInvoke((Action)form.Close);
							}
						}
					}
					catch (InvalidOperationException)
					{
						// The list of forms changed while it was read: read it again.
					}
				}
			}) { IsBackground = true };
			closer.Start();
			return AppDomain.CurrentDomain.ExecuteAssembly(args[0], args.Skip(1).ToArray());
		}
	}
}
