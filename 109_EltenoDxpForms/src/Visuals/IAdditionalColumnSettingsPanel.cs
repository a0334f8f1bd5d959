using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.SelectColumns;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
	/// <summary>
	/// A panel of additional column settings, told of each change to the selected columns.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IAdditionalColumnSettingsPanel
	{
		///<summary>
		/// Returns the UserControl that will be used as additional column setting.
		///</summary>
		UserControl GetUserControl();

		///<summary>
		/// Selected columns have changed.
		///</summary>
		void SelectedColumnsChanged(IList<DataTableItem> selectedItems);
	}
}
