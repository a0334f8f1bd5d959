using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Application.Library.LibraryOpenSave
{
	/// <summary>
	/// Asks whether a mod stored in the library is overwritten by the mod being saved, showing the
	/// name, id and version of both side by side. OK overwrites. Written from its caller, without
	/// a designer file.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class OverwriteLibraryEntryDialog : TemplateDialog
	{
		/// <param name="context">The application the mod is saved from.</param>
		/// <param name="storedMod">The mod stored in the library.</param>
		/// <param name="newMod">The mod being saved.</param>
		public OverwriteLibraryEntryDialog(AnalysisApplication context, ModDefinition.ReadResult storedMod, ModDefinition newMod)
		{
			Robustness.ValidateArgumentNotNull("storedMod", storedMod);
			Robustness.ValidateArgumentNotNull("newMod", newMod);
			Text = Properties.Resources.LibraryOverwriteExistingFileDialogTitle;
			ClientSize = new Size(480, 150);
			var comparison = new TextBox
			{
				Location = new Point(12, 12),
				Size = new Size(ClientSize.Width - 24, ClientSize.Height - 56),
				Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
				Multiline = true,
				ReadOnly = true,
				Text = Describe(storedMod.ModDefinition) + Environment.NewLine + Describe(newMod)
			};
			Controls.Add(comparison);
		}

		private static string Describe(ModDefinition mod)
		{
			return string.Format("{0} ({1}) {2}", mod.Name, mod.Id, mod.Version);
		}
	}
}
