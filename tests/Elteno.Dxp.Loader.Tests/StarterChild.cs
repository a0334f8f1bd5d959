using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace Elteno.Dxp.Loader.Tests
{
	/// <summary>
	/// Run in a child process by the starter-version test: creates the loader's Program as a
	/// starter of the given version would, closes the error dialog it shows (printing its
	/// caption) and lets the loader end the process.
	/// </summary>
	internal static class StarterChild
	{
		[STAThread]
		private static int Main(string[] args)
		{
			Timer closer = new Timer { Interval = 500 };
			closer.Tick += delegate
			{
				foreach (Form form in new List<Form>(Application.OpenForms.Cast()))
				{
					Console.WriteLine("dialog: " + form.Text);
					form.Close();
				}
			};
			closer.Start();

			Type program = typeof(LoginResult).Assembly.GetType("Elteno.Dxp.Loader.Program", true);
			object[] arguments = args.Length == 0
				? new object[] { new string[0], null, false, new List<string>(), null, null }
				: new object[] { new string[0], null, new Version(args[0]), false, new List<string>(), null, null };
			Activator.CreateInstance(program, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, arguments, null);
			Console.WriteLine("accepted");
			return 0;
		}

		private static IEnumerable<Form> Cast(this FormCollection forms)
		{
			foreach (Form form in forms)
				yield return form;
		}
	}
}
