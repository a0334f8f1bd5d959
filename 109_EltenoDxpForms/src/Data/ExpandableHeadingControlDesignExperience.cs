using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Forms.Data.Formatter;
using Elteno.Dxp.Forms.Data.Import;
using Elteno.Dxp.Forms.Data.InformationDesigner;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data
{
	/// <summary>
	/// Experience setting for how to handle controls with dependent values.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal enum ExpandableHeadingControlDesignExperience
	{
		/// <summary>
		/// Show dependent values. The dependent values are displayed "collapsed" as a link.
		/// </summary>
		ShowCollapsedControls,

		/// <summary>
		/// Hide dependent values. The dependent values are hidden and another control may appear if necessary.
		/// </summary>
		HideCollapsedControls
	}
}
