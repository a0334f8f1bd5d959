/*
 * Filter group bound to a table. Besides its filter handles, it gives that table's filter
 * collection and its nested filter groups, so groups can form a tree.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Export.Pdf.EltenoWrappers;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	/// <summary>
	/// Wrapper for Elteno.Dxp.Application.Document.TableGroup
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IEltenoTableGroup : IEltenoFilterGroup
	{
		IEltenoFilterCollection FilterCollectionReference
		{
			get;
		}

		IEnumerable<IEltenoFilterGroup> Subgroups
		{
			get;
		}
	}

}
