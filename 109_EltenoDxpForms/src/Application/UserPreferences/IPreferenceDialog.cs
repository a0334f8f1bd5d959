using System.Windows.Forms;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application.UserPreferences
{
	/// <summary>
	/// Creates a property page for a model.
	/// </summary>
	internal delegate Control CreatePropertyPageCallback(object model);

	/// <summary>
	/// A preference dialog.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IPreferenceDialog
	{
		/// <summary>
		/// Puts the dialog's preferences back to their defaults.
		/// </summary>
		void Reset();

		string HelpTopicId { get; }
	}
}
