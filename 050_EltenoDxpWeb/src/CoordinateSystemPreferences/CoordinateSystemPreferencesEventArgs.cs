using System;
using Elteno.Dxp.Application.Visuals.Maps;

namespace Elteno.Dxp.Web.CoordinateSystemPreferences {
	/// <summary>
	/// Represents CoordinateSystem items. used by <see cref="CoordinateSystemPreferencesTreeViewItem"/>
	/// </summary>
	internal class CoordinateSystemPreferencesEventArgs : EventArgs {
		/// <summary>
		/// Represents the <see cref="ProjectionItem"/> that can set within Coordinate system, used in global settings and Local settings
		/// </summary>
		public ProjectionItem ProjectionItem { get; set; }
	}
}
