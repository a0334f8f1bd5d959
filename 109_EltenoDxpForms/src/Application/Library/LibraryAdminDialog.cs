using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Forms.Application.Administration;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application.Library
{
	/// <summary>
	/// The library administration window: the library administration control over the whole
	/// library, with folders shown in searches. Written from its caller, without a designer file.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class LibraryAdminDialog : Form
	{
		/// <param name="userDirectoryHandler">Looks up the users and groups that permissions name.</param>
		/// <param name="libraryManager">The library to administer.</param>
		/// <param name="mainApplication">The application the window is opened from.</param>
		public LibraryAdminDialog(UserDirectoryHandler userDirectoryHandler, InternalLibraryManager libraryManager, AnalysisApplication mainApplication)
		{
			Text = Properties.Resources.MainFormLibraryAdministration.TrimEnd('.');
			ClientSize = new Size(900, 600);
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			MinimizeBox = false;

			var libraryAdminControl = new LibraryAdminControl { Dock = DockStyle.Fill };
			Controls.Add(libraryAdminControl);
			libraryAdminControl.Init(userDirectoryHandler, libraryManager, mainApplication, false);
		}
	}
}
