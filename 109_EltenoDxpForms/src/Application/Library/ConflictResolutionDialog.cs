using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Services.ZalviniaSoapServices;

namespace Elteno.Dxp.Forms.Application.Library
{
	/// <summary>
	/// Asks how items that have the same name as items in the destination folder are handled:
	/// keep both (the new ones get unique names), replace the existing ones, or keep the existing
	/// ones. Written from its callers, without a designer file.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal abstract class ConflictResolutionDialog : TemplateDialog
	{
		private readonly RadioButton keepBothRadioButton;
		private readonly RadioButton replaceRadioButton;

		protected ConflictResolutionDialog(string title)
		{
			Text = title;
			keepBothRadioButton = new RadioButton { Text = "Keep both", Location = new Point(12, 12), AutoSize = true, Checked = true };
			replaceRadioButton = new RadioButton { Text = "Replace existing items", Location = new Point(12, 36), AutoSize = true };
			var keepOldRadioButton = new RadioButton { Text = "Keep existing items", Location = new Point(12, 60), AutoSize = true };
			Controls.Add(keepBothRadioButton);
			Controls.Add(replaceRadioButton);
			Controls.Add(keepOldRadioButton);
			ClientSize = new Size(ClientSize.Width, ClientSize.Height + 60);
		}

		/// <summary>
		/// The way of handling name conflicts the user picked.
		/// </summary>
		public ConflictResolution ConflictResolvingMethod
		{
			get
			{
				if (keepBothRadioButton.Checked)
				{
					return ConflictResolution.KeepBoth;
				}
				return replaceRadioButton.Checked ? ConflictResolution.KeepNew : ConflictResolution.KeepOld;
			}
		}
	}
}
