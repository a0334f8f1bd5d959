using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application.UserPreferences
{
	/// <summary>
	/// The window of the <see cref="PreferenceDialog"/>: the page tree of a property dialog, shown
	/// modally with OK and Cancel. Written from its callers, without a designer file.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class PreferenceDialogView : PropertyDialogView
	{
		private readonly List<string> pagePaths = new List<string>();

		/// <summary>
		/// Initializes a new instance titled as the Options menu item that opens it.
		/// </summary>
		public PreferenceDialogView()
		{
			Text = Resources.PreferenceDialogTitle;
		}

		/// <summary>
		/// Adds a page to the page tree.
		/// </summary>
		/// <param name="path">The backslash separated path of the page.</param>
		public new void AddPage(string path)
		{
			pagePaths.Add(path);
			base.AddPage(path);
		}

		/// <summary>
		/// Shows the dialog modally on the page <paramref name="path"/>, or on the first page
		/// added when <paramref name="path"/> is null.
		/// </summary>
		public DialogResult ShowDialog(string path, IWin32Window owner)
		{
			Form ownerForm = owner as Form ?? MainForm.Current;
			return ShowPageModal(path ?? pagePaths.FirstOrDefault() ?? string.Empty, null, ownerForm, Point.Empty);
		}
	}
}
