using System.Collections.Generic;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.CoordinateSystemPreferences {
	/// <summary>
	/// Represents the treeview item of <see cref="CoordinateSystemPreferencesTreeView"/>
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class CoordinateSystemPreferencesTreeViewItem {
		/// <summary>
		/// Nodes starts as an empty list so children can be added without a null check.
		/// </summary>
		public CoordinateSystemPreferencesTreeViewItem() {
			this.Nodes = new List<CoordinateSystemPreferencesTreeViewItem>();
		}

		/// <summary>
		/// Text is a list of strings, so one item can carry several text values.
		/// </summary>
		public CoordinateSystemPreferencesTreeViewItem(List<string> text) {
			this.Text = text;
			this.Nodes = new List<CoordinateSystemPreferencesTreeViewItem>();
		}

		/// <summary>
		/// Gets or sets Text of the <see cref="CoordinateSystemPreferencesTreeViewItem"/>
		/// </summary>
		public List<string> Text { get; set; }

		/// <summary>
		/// Gets or sets the Checked boolean of the <see cref="CoordinateSystemPreferencesTreeViewItem"/>
		/// </summary>
		public bool Checked { get; set; }

		/// <summary>
		/// Gets or sets the Tag of the <see cref="CoordinateSystemPreferencesTreeViewItem"/>
		/// </summary>
		public string Tag { get; set; }

		/// <summary>
		/// Gets or sets the Proj4Paramters of <see cref="CoordinateSystemPreferencesTreeViewItem"/>
		/// </summary>
		public string Proj4Parameters { get; set; }

		/// <summary>
		/// Gets or sets the ToolTipText of <see cref="CoordinateSystemPreferencesTreeViewItem"/>
		/// </summary>
		public string ToolTipText { get; set; }

		/// <summary>
		/// Gets or sets the Scope of <see cref="CoordinateSystemPreferencesTreeViewItem"/>
		/// </summary>
		public string Scope { get; set; }

		/// <summary>
		/// Gets or sets the RevisionDate of <see cref="CoordinateSystemPreferencesTreeViewItem"/>
		/// </summary>
		public string RevisionDate { get; set; }

		/// <summary>
		/// Gets or sets the Area of <see cref="CoordinateSystemPreferencesTreeViewItem"/>
		/// </summary>
		public string Area { get; set; }

		/// <summary>
		/// Gets or sets the Meridian of <see cref="CoordinateSystemPreferencesTreeViewItem"/>
		/// </summary>
		public string PrimeMeridian { get; set; }

		/// <summary>
		/// Gets or sets the Unit of <see cref="CoordinateSystemPreferencesTreeViewItem"/>
		/// </summary>
		public string Unit { get; set; }

		/// <summary>
		/// Gets or sets the Datum of <see cref="CoordinateSystemPreferencesTreeViewItem"/>
		/// </summary>
		public string Datum { get; set; }

		/// <summary>
		/// Gets or sets the Ellipsoid of <see cref="CoordinateSystemPreferencesTreeViewItem"/>
		/// </summary>
		public string Ellipsoid { get; set; }

		/// <summary>
		/// Gets or sets the Nodes of <see cref="CoordinateSystemPreferencesTreeViewItem"/>
		/// </summary>
		public List<CoordinateSystemPreferencesTreeViewItem> Nodes { get; set; }

		/// <summary>
		/// Gets or sets the level of <see cref="CoordinateSystemPreferencesTreeViewItem"/>
		/// </summary>
		public int Level { get; set; }
	}
}
