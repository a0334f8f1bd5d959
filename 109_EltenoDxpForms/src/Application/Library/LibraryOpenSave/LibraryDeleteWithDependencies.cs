using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Application.Library.LibraryOpenSave
{
	/// <summary>
	/// Lists the library items that depend on the items about to be deleted and asks whether to
	/// delete anyway: Yes deletes, No keeps them. Written from its caller, without a designer file.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class LibraryDeleteWithDependencies : Form
	{
		/// <param name="dependencies">The items that depend on the items to delete.</param>
		public LibraryDeleteWithDependencies(IList<LibraryEntry> dependencies)
		{
			Robustness.ValidateArgumentNotNull("dependencies", dependencies);
			Text = Properties.Resources.AdminDeleteTitle;
			ClientSize = new Size(420, 300);
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			MinimizeBox = false;
			MaximizeBox = false;

			var dependencyList = new ListBox { Dock = DockStyle.Fill };
			foreach (LibraryEntry dependency in dependencies)
			{
				dependencyList.Items.Add(dependency.Title);
			}
			var buttonPanel = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 32 };
			var noButton = new Button { Text = "No", DialogResult = DialogResult.No };
			var yesButton = new Button { Text = "Yes", DialogResult = DialogResult.Yes };
			buttonPanel.Controls.Add(noButton);
			buttonPanel.Controls.Add(yesButton);
			Controls.Add(dependencyList);
			Controls.Add(buttonPanel);
			// Enter and Escape both keep the items.
			AcceptButton = noButton;
			CancelButton = noButton;
		}
	}
}
