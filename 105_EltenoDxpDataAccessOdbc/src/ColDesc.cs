/*
 * Immutable description of one result column (ODBC type, size, decimal digits, nullability and
 * name), built through the mutable Builder struct.
 */
using System.Diagnostics.CodeAnalysis;
namespace Elteno.Dxp.Data.Access.Odbc
{
	internal sealed class ColDesc
	{
		internal struct Builder
		{
			internal OdbcTypeCode OdbcType;
			internal nint ColSize;
			internal short DecimalDigits;
			internal Nullable Nullable;
			internal string Name;
			/// <summary>
			/// Copies the builder's current field values into a new ColDesc, so later changes to
			/// the struct do not affect it.
			/// </summary>
			internal ColDesc Build()
			{
				return new ColDesc(this.OdbcType, this.ColSize, this.DecimalDigits, this.Nullable, this.Name);
			}
		}
		internal OdbcTypeCode OdbcType
		{
			get;
		}
		/// <summary>
		/// BufferBindingResultConsumer sizes its string buffers from ColSize and caps string reads
		/// by it.
		/// </summary>
		internal nint ColSize
		{
			get;
		}
		internal short DecimalDigits
		{
			get;
		}
		internal Nullable Nullable
		{
			get;
		}
		internal string Name
		{
			get;
		}
		private ColDesc(OdbcTypeCode odbcType, nint colSize, short decimalDigits, Nullable nullable, string name)
		{
			this.OdbcType = odbcType;
			this.ColSize = colSize;
			this.DecimalDigits = decimalDigits;
			this.Nullable = nullable;
			this.Name = name;
		}
	}
}
