#nullable disable
namespace Elteno.Dxp.Forms.Visuals
{
	using Elteno.Dxp.Application.Extension;
	using Elteno.Dxp.Framework.ApplicationModel;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Internal;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Provides internal API for custom visual properties.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal static class CustomVisualFormsExtensions
	{
		/// <summary>
		/// Returns true if the custom visual has a properties dialog that can be shown.
		/// </summary>
		/// <param name="visual">The visual to check. Not null.</param>
		/// <returns>true if the custom visual has a properties dialog that can be shown, else false.</returns>
		public static bool HasRegisteredPropertiesDialog(this CustomVisual visual)
		{
			ViewRegistry registry = visual.Context.GetService<ViewRegistry>();
			// The lookup is keyed by the visual's runtime type, asking for a view of type Form.
			return registry.LookupViewType(typeof(Form), visual.GetType()) is not null;
		}

		/// <summary>
		/// Shows the properties dialog for the given custom visual if it has one.
		/// Will only cause the properties dialog if the given visual has a registered
		/// properties dialog.
		/// </summary>
		/// <param name="visual">The visual to show the dialog for. Not null.</param>
		/// <returns>The form that was shown if the custom visual had a registered properties dialog, else null.</returns>
		public static Form ShowPropertiesDialog(this CustomVisual visual)
		{
			ViewRegistry registry = visual.Context.GetService<ViewRegistry>();
			// This returns null when no Form is registered for the visual's type.
			Form form = registry.CreateView<Form>(visual);
			if (form is null)
			{
				return null;
			}

			// Positions the form with respect to MainForm's current size and position.
			Rectangle location = MainForm.Current.Bounds;
			// Manual is needed for Location to be honored. For example, a main form at (100,50)
			// sized 1200×800 with a 400×300 dialog places the dialog at (500,300).
			form.StartPosition = FormStartPosition.Manual;
			form.Location = new Point(
				location.X + (location.Width - form.Width) / 2,
				location.Y + (location.Height - form.Height) / 2);

			// The form is shown modeless with the main form as owner, so this returns immediately.
			form.Show(MainForm.Current);
			return form;
		}
	}
}
