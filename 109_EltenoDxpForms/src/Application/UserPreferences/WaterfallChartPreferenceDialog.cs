using System.ComponentModel;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application.UserPreferences
{
	/// <summary>
	/// Preference page for waterfall charts. Written from its caller, without a designer file.
	/// </summary>
	[DoNotUseOutsideAssembly]
	[DesignTimeVisible(false)]
	internal sealed class WaterfallChartPreferenceDialog : PropertyGridPreferenceDialog
	{
		/// <param name="preferences">The waterfall chart preferences to edit.</param>
		public WaterfallChartPreferenceDialog(WaterfallChartPreferences preferences)
			: base(preferences, string.Empty)
		{
		}
	}
}
