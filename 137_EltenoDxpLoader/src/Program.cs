/*
 * Serves as the entry class a starter constructs. Each constructor first checks the starter's
 * version against a minimum of 2.7. If the version is too old, it shows an error dialog and ends
 * the process. Otherwise the second constructor passes the arguments, splash object, module
 * folders and upgrade path to ProgramLoader.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Elteno.Dxp.Internal.WinForms;

namespace Elteno.Dxp.Loader
{
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	class Program
	{
        /// <summary>
        /// Version 2.2 is below the 2.7 minimum, so this constructor always shows the mismatch
        /// error and exits. None of its arguments are used.
        /// </summary>
        public Program(string[] args, object splash, bool loadLocalAssemblies, IList<string> moduleFolders, string upgradePath, string settingsPath)
        {
            ValidateStarterCompatibility(new Version(2, 2));
        }

        public Program(string[] args, object splash, Version starterVersion, bool loadLocalAssemblies, IList<string> moduleFolderList, string upgradePath, string ignoredSettingsPath)
        {
            ValidateStarterCompatibility(starterVersion);
            // The settings path parameter is not passed on.
            ProgramLoader.InternalExecute(null, args, splash, starterVersion, moduleFolderList, upgradePath, true);
        }

        private static readonly Version MinSupportedStarterVersion = new Version(2,7);

        private static void ValidateStarterCompatibility(Version starterVersion)
        {
            // Version compares component by component, so 2.10 counts as newer than 2.7.
            if (starterVersion < MinSupportedStarterVersion)
            {
                Exception noException = null;
                IWin32Window noOwner = null;
                ErrorDialog.ShowDialog(Elteno.Dxp.Loader.Properties.Resources.ErrorCaption_StarterVersionMismatch, Elteno.Dxp.Loader.Properties.Resources.ErrorMessage_StarterVersionMismatch, noException, MessageBoxIcon.Error, noOwner);
                // The dialog is modal and returns before this line runs, so the user sees the
                // error before the process ends with exit code -1.
                Environment.Exit(-1);
            }
        }
	}
}
