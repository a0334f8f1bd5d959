using System;
using System.IO;
using System.Xml;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;

namespace Elteno.Dxp.Loader
{
	[DoNotUseOutsideAssembly]
	internal static class SettingsMigrator
	{
		private static readonly Version MinimumSupportedVersion = new Version("3.0");
		private static readonly Version MinimumSupportedCloudVersion = new Version("1.0");
		private static readonly Version CurrentVersion = new Version(ProductConstants.ProductShortVersion);

		private static readonly string[] IgnoredFiles = { "ServerInformation.xml", "ProbedModulesCache.xml" };

		public static bool FirstStart { get; private set; } = false;

		public static void MigrateSettingsIfNecessary()
		{
			// Runs only while the current folder holds no usable settings, so existing files are
			// never overwritten.
			if (SettingsExists())
				return;

			string targetFolderName = ProductConstants.GetLocalApplicationSettingsDirectory();

            // Cloud starts from version 1.0 and uses same directory structure as previous 7.x releases
            bool isCloud = false;
            // Verify that there is no settings in the current version folder
            bool isNew = true;
			// Only major and minor are kept, so the backward walk visits folders named like "8.2",
			// never build or revision numbers.
			Version productVersion = new Version(CurrentVersion.Major, CurrentVersion.Minor);
			do
			{
                // Step back to the previous version.
                if (productVersion.Minor > 0)
                {
                    productVersion = new Version(productVersion.Major, productVersion.Minor - 1);
                }
                else
                {
                    // No 8.x or 9.x folders are probed: the walk jumps from 10.0 straight to 7.14,
                    // and every other x.0 steps to (x-1).10, e.g. 7.0 to 6.10.
                    if (productVersion.Major == 10)
                        productVersion = new Version(7, 14);
                    else
                        productVersion = new Version(productVersion.Major - 1, 10);
                }

                // Cloud might be updated from Server 7.5 to Cloud 2.6
                if (!isCloud && ProductConstants.ProductFolderName.Equals("Elteno Cloud")
                        && productVersion.Major == 7 && productVersion.Minor == 5)
                {
                    // Only the first time 7.5 is reached in the "Elteno Cloud" product; the walk
                    // then continues down the 2.x and 1.x range.
                    productVersion = new Version(2, 6);
                    isCloud = true;
                }

				string sourceFolderName = ProductConstants.GetLocalApplicationSettingsDirectory(productVersion.ToString());

                // When upgrading from cloud newer version to conventional server, settings are copied to "Elteno" instead of "Elteno Cloud" folder.
                if (isCloud && !Directory.Exists(sourceFolderName))
                    sourceFolderName = sourceFolderName.Replace("Elteno Cloud", "Elteno");

                if (Directory.Exists(sourceFolderName))
				{
                    // Any earlier folder counts as an upgrade, even an empty one, so FirstStart
                    // stays false.
                    isNew = false;
                    if (!Directory.Exists(targetFolderName))
						Directory.CreateDirectory(targetFolderName);

					DoMigrateSettings(sourceFolderName, targetFolderName);
					// Only the newest earlier folder found is copied; older ones are never merged
					// in.
					break;
				}
			} while (productVersion >= MinimumSupportedVersion || (isCloud && productVersion >= MinimumSupportedCloudVersion)); // check some of the former versions

            // Set flag FirstStart to control whether we should prompt user to activate notifications
            if (isNew)
            {
                FirstStart = true;
            }
		}

		private static void DoMigrateSettings(string sourceFolderName, string targetFolderName)
		{
			foreach (string filename in Directory.GetFiles(sourceFolderName))
			{
				FileInfo fi = new FileInfo(filename);

                if (Array.Exists(IgnoredFiles, t => String.Compare(fi.Name, t, StringComparison.CurrentCultureIgnoreCase) == 0))
                    continue;

				// Without the overwrite flag this throws if the target file already exists; only a
				// lone ProbedModulesCache.xml is expected there, and that name is skipped.
				File.Copy(filename, Path.Combine(targetFolderName, fi.Name));

				if (String.Compare(fi.Name, Log4NetMethods.GeneratedLog4NetFileName, StringComparison.OrdinalIgnoreCase) == 0)
				{
					// Called on the copy, so the source version's file keeps its old paths.
					UpdateLog4NetPaths(Path.Combine(targetFolderName, fi.Name));
				}
			}
		}

		private static bool SettingsExists()
		{
			if (Directory.Exists(ProductConstants.GetLocalApplicationSettingsDirectory()))
			{
				string[] files = Directory.GetFiles(ProductConstants.GetLocalApplicationSettingsDirectory());
				// If the only file present is a ProbedModulesCache.xml file, we treat this as a first start.
				if (files.Length == 1 && files[0].EndsWith("ProbedModulesCache.xml"))
					return false;

				return files.Length > 0;
			}

			return false;
		}

		private static void UpdateLog4NetPaths(string filePath)
		{
			XmlDocument doc = SafeXmlHelper.LoadXmlDocument(filePath);
			XmlNodeList nodes = doc.SelectNodes("/log4net/appender/file");

			foreach (XmlNode node in nodes)
			{
				// Each file element must carry a value attribute, or this throws.
				string value = node.Attributes["value"].Value;
				// Only the file name is kept, e.g. "C:\Old\Logs\client.log" becomes client.log in
				// the current log folder.
				if (String.Compare(Path.GetDirectoryName(value), ProductConstants.GetLocalApplicationLogDirectory(), StringComparison.OrdinalIgnoreCase) != 0)
				{
					node.Attributes["value"].Value = Path.Combine(ProductConstants.GetLocalApplicationLogDirectory(), Path.GetFileName(value));
				}
			}

			doc.Save(filePath);
		}
	}
}
