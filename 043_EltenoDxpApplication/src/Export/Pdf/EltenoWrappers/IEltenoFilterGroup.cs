/*
 * Group that lists filter handles, each of which gives its filter; table groups extend this with
 * subgroups.
 */
using System.Collections.Generic;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	/// <summary>
	/// Wrapper for Elteno.Dxp.Application.Document.FilterGroup
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IEltenoFilterGroup
	{
		IEnumerable<IEltenoFilterHandle> FilterHandles
		{
			get;
		}
	}

}
