/*
 * Filter view with a settable type identifier, a modified flag, a name and a redeclared ToString.
 * As<T> reaches a class or interface type from the filter.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	/// <summary>
	/// Wrapper for Elteno.Dxp.Application.Document.Filter
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IEltenoFilter
	{
		IEltenoTypeIdentifier TypeId
		{
			get;
			set;
		}

		bool Modified
		{
			get;
		}

		string Name
		{
			get;
		}

		T As<T>() where T : class;
		string ToString();

	}
}
