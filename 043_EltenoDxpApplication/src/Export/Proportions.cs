using System;

using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Export
{
	/// <summary>
	/// Specifies how dimensions shall be adjusted when exporting in relation to what is displayed in the Elteno client.
	/// </summary>
	[Serializable]
	[PersistenceVersion(33, 0)]
	[PersistenceCompatibilityTypeAdded(33, 0)]
	internal enum Proportions
	{
		/// <summary>
		/// Dimensions and proportions equal that of what is displayed in the Elteno client. The width/height ratio will be the same, but dimensions may be adjusted.
		/// </summary>
		AsOnScreen,

		/// <summary>
		/// Dimensions and proportions fit to that of paper size selected.
		/// </summary>
		FitToSheet,

		/// <summary>
		/// Width/height ratio user specified, by specifying custom width and/or height.
		/// </summary>
		Custom
	}

}
