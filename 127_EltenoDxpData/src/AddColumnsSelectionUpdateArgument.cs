using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// Represents a row selection update that has been triggered by a join.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class AddColumnsSelectionUpdateArgument : SelectionUpdateArgument
	{
		private readonly CxxDataColumn<int> joinResult;

		/// <summary>
		/// The join result column is stored as given; null is not rejected here.
		/// </summary>
		public AddColumnsSelectionUpdateArgument(CxxDataColumn<int> joinResult) : base(RowSelectionUpdateReason.ColumnJoin)
		{
			this.joinResult = joinResult;
		}

		public CxxDataColumn<int> JoinResult
		{
			get { return this.joinResult; }
		}
	}
}
