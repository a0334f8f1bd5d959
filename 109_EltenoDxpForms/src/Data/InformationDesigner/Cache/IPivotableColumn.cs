using Elteno.Dxp.Data;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Internal;
using System;
using System.Drawing;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache
{
	/// <summary>
	/// A column that can be pivoted in the cache. Id names the data set the column belongs to, not
	/// the column; Name names the column.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IPivotableColumn
	{
		/// <summary>
		/// Name of the data set
		/// </summary>
		string Id { get; }
		/// <summary>
		/// Icon representing the data set.
		/// </summary>
		Bitmap Icon { get; } 
		/// <summary>
		/// Type of data in the column.
		/// </summary>
		ColumnElementDataType DataType { get; }
		/// <summary>
		/// Name of the column.
		/// </summary>
		string Name { get; }

	}
}
