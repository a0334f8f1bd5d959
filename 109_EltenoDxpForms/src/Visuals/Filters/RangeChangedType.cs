using System.Timers;
using System.Windows.Forms;

using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Framework.Layout;
using Elteno.Dxp.Forms.Application;
namespace Elteno.Dxp.Forms.Visuals.Filters
{
	/// <summary>
	/// The phase of a drag in the range selector: one Start, any number of Change, then one Stop.
	/// </summary>
	[DoNotUseOutsideAssembly]
	enum RangeChangedType
	{
		/// <summary>
		/// Start moving in the range selector
		/// </summary>
		Start,
		/// <summary>
		/// Continue in range selector
		/// </summary>
		Change,
		/// <summary>
		/// Finished moving in range selector
		/// </summary>
		Stop
	}

}
