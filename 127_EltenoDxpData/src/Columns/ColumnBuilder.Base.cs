using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Columns
{
	/// <summary>
	/// The part of a column builder that does not depend on the value type: the column's name and
	/// type, and building the column. <see cref="ColumnBuilder{T}"/> is the one implementation.
	/// </summary>
	[ApiVersion("2.0")]
	public abstract class ColumnBuilder
	{
		internal ColumnBuilder()
		{
		}

		/// <summary>
		/// Gets the name of the column being built.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal abstract string Name { get; }

		/// <summary>
		/// Gets the data type of the column being built.
		/// </summary>
		internal abstract DataType DataType { get; }

		/// <summary>
		/// Builds the column from the added values; a builder builds once.
		/// </summary>
		internal abstract CxxDataColumn Build();
	}
}
