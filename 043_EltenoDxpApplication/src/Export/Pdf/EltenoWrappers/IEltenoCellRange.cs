using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	/// <summary>
	/// Wrapper for a range of table cells
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IEltenoCellRange
	{
		/// <summary>
		/// When IsEmpty is true the index properties carry no meaningful range.
		/// </summary>
		bool IsEmpty
		{
			get;
		}

		int FirstColumnIndex
		{
			get;
		}

		int LastColumnIndex
		{
			get;
		}

		int FirstRowIndex
		{
			get;
		}

		int LastRowIndex
		{
			get;
		}

		object CellRange
		{
			get;
		}
	}
}
