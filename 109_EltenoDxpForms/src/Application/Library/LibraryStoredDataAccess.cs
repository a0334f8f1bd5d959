/*
 * Dialog that hosts a library administration control together with close and help buttons. The
 * full constructor initialises the hosted control with the user directory handler, library manager
 * and application through the silent helper and ignores the helper's result. On load it fixes
 * access keys on the tool strips inside the hosted control's panels and sets the help keyword used
 * by the help button.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Forms.Application.Administration;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application.Library
{
    using Panel = System.Windows.Forms.Panel;
    [DoNotUseOutsideAssembly]
    internal partial class LibraryStoredDataAccess : Form
    {
        public LibraryStoredDataAccess()
        {
            InitializeComponent();
        }

        public LibraryStoredDataAccess(UserDirectoryHandler userDirectoryHandler, InternalLibraryManager libraryManager,
            AnalysisApplication mainApplication)
            : this()
        {
            // The final true argument is passed through unchanged, and the helper's boolean result
            // is not checked.
            LibraryUtilities.ExecuteLibraryOperationSilent(
                () => libraryAdminControl.Init(userDirectoryHandler, libraryManager, mainApplication, true));
        }

        protected override void OnLoad(EventArgs e)
        {
            if (libraryAdminControl != null)
            {
                // Only tool strips that sit directly in panels directly inside the admin control
                // are visited; deeper tool strips are skipped.
                foreach (ToolStrip toolStrip in libraryAdminControl.Controls.OfType<Panel>()
                    .SelectMany(panel => panel.Controls.OfType<ToolStrip>()))
                {
                    Framework.Utilities.AccessKeyHelper.HandleDuplicateAndMissingAccessKeys(toolStrip);
                }
            }
            // Replaces the help keyword loaded from resources in InitializeComponent, before the
            // base load runs; HelpButtonClick reads this value.
            helpProvider.SetHelpKeyword(this, 350010.ToString(CultureInfo.InvariantCulture));
            base.OnLoad(e);
        }

        private void HelpButtonClick(object sender, EventArgs e)
        {
            Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this),
                helpProvider.GetHelpKeyword(this));
        }
    }
}
