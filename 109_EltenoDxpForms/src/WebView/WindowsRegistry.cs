using Elteno.Dxp.Shared;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

using Microsoft.Win32;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.WebView
{
	/// <summary>
	/// Exposes functionality for resolving application paths that cannot be done via <see cref="OpenFileDialogSettings.ApplicationPath"/>.
	/// As such, this class is to be considered a workaround hack, and not something that should ever be done.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal static class WindowsRegistry
	{
		/// <summary>
		/// Retrieves installed browsers by looking at registry keys, and retrieving the icon of the browser.
		/// </summary>
		/// <returns>
		/// A sequence of triples representing the application name of the browser,
		/// the path to the executable file and the icon of the browser.
		/// </returns>
		public static IEnumerable<Tuple<string, string, Image>> GetInstalledBrowsers()
		{
			// Only the 32-bit view of the registry key is read; if the key is absent the sequence
			// is empty.
			var browsersKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Clients\StartMenuInternet");
			if (browsersKey == null)
			{
				yield break;
			}

			foreach (var browserName in browsersKey.GetSubKeyNames())
			{
				using (var subKey = browsersKey.OpenSubKey(browserName))
				{
					if (subKey == null)
					{
						continue;
					}

					// A browser key without a default value yields a null application name.
					var appName = (string)subKey.GetValue(null);
					using (var subKey2 = subKey.OpenSubKey(@"shell\open\command"))
					{
						if (subKey2 == null)
						{
							continue;
						}

						// All quotes are removed, so a command line that has arguments after the
						// executable path fails the File.Exists check and the entry is skipped.
						var path = ((string)subKey2.GetValue(null)).ReplaceOrdinal("\"", String.Empty);
						if (!File.Exists(path))
						{
							continue;
						}

						var icon = Icon.ExtractAssociatedIcon(path);
						if (icon == null)
						{
							continue;
						}

						// Each returned image is a new bitmap; the extracted icon itself is not
						// disposed here.
						yield return Tuple.Create(appName, path, (Image)icon.ToBitmap());
					}
				}
			}
		}
	}
}
