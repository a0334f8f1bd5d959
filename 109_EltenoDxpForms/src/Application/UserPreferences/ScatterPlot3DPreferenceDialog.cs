using System;
using System.ComponentModel;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application.UserPreferences
{
	/// <summary>
	/// Preference page for 3D scatter plots. Written from its caller, without a designer file.
	/// </summary>
	[DoNotUseOutsideAssembly]
	[DesignTimeVisible(false)]
	internal sealed class ScatterPlot3DPreferenceDialog : PropertyGridPreferenceDialog
	{
		/// <param name="preferences">The 3D scatter plot preferences to edit.</param>
		/// <param name="serviceProvider">The services of the analysis the page is shown for.</param>
		public ScatterPlot3DPreferenceDialog(ScatterPlot3DPreferences preferences, IServiceProvider serviceProvider)
			: base(preferences, string.Empty)
		{
		}
	}
}
