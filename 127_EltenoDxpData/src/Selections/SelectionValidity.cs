using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using System;

namespace Elteno.Dxp.Data.Selections
{
	/// <summary>
	/// Determines if a selection reference is considered active. Active in this case means
	/// that the selection will be used on visualizations.
	/// </summary>
	[Serializable]
	[NotPersisted]
	internal enum SelectionValidity
	{
		/// <summary>
		/// The selection is valid and active.
		/// </summary>
		Valid,

		/// <summary>
		/// The selection is invalid due to a break between visualization and limited table.
		/// </summary>
		BrokenRelation,

		/// <summary>
		/// The selection is invalid due to too complex relation between visualization and the limiting
		/// table in it's related limited scope.
		/// </summary>
		TooComplex,

		/// <summary>
		/// The limiting table for the selection has not yet produced any data to be used by the selection.
		/// </summary>
		NoDataYet
	}
}
