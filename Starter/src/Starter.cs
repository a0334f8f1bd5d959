// The starter of the client (Elteno.Dxp.exe), missing from the shipped parts and written from what
// the loader (137) expects of it: it creates Elteno.Dxp.Loader.Program with the arguments, its
// splash and its own version.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Starter
{
	/// <summary>
	/// Starts the client: loads the loader beside this program and hands it the start.
	/// </summary>
	internal static class Starter
	{
		/// <summary>
		/// This starter's version, which the loader checks (it refuses starters below 2.7).
		/// </summary>
		internal static readonly Version StarterVersion = new Version(2, 7, 0, 0);

		private const string LoaderAssemblyFile = "Elteno.Dxp.Loader.dll";
		private const string LoaderProgramTypeName = "Elteno.Dxp.Loader.Program";

		[STAThread]
		private static void Main(string[] args)
		{
			string folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			Type program = Assembly.LoadFrom(Path.Combine(folder, LoaderAssemblyFile)).GetType(LoaderProgramTypeName, true);
			IList<string> moduleFolders = new List<string> { folder };

			// (args, splash, starterVersion, loadLocalAssemblies, moduleFolderList, upgradePath, settingsPath)
			Activator.CreateInstance(program, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
				new object[] { args, new WindowsSplash(), StarterVersion, true, moduleFolders, Path.Combine(Path.GetTempPath(), "Elteno.Dxp.Upgrade"), null }, null);
		}

		/// <summary>
		/// The starter's splash as the loader calls it by name. It opens no window of its own (the
		/// loader shows its splash form); it keeps the last progress message.
		/// </summary>
		public sealed class WindowsSplash
		{
			private string progressMessage = string.Empty;

			public IntPtr GetSplashWindowPtr()
			{
				return IntPtr.Zero;
			}

			public void SetProgressMessage(string message)
			{
				progressMessage = message ?? string.Empty;
			}

			public string GetProgressMessage()
			{
				return progressMessage;
			}

			public void CloseFirstSplash()
			{
			}
		}
	}
}
