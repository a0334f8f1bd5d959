/*
 * Filter panel view. It gives the filtering scheme as a list of filter collections, and gives the
 * table groups, each of which pairs a filter collection with filter handles and subgroups.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Export.Pdf.EltenoWrappers;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	/// <summary>
	/// Wrapper for Elteno.Dxp.Application.Visuals.Filtering.FilterPanel
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IEltenoFilterPanel
	{
		IList<IEltenoFilterCollection> FilteringSchemeReference
		{
			get;
		}

		IList<IEltenoTableGroup> TableGroups
		{
			get;
		}
	}
}
