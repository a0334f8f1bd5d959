/*
 * Turns one row of a type-info result set into a typed object: the static Load reads fixed column
 * positions from a DataRow through helper readers inherited from ResultSetRow and fills the
 * properties. Two of the short codes are cast straight to enum types. ToString returns only the
 * type name.
 */
using System;
using System.Data;

namespace Elteno.Dxp.Data.Access.Odbc {	
	public class SqlTypeInfo : ResultSetRow {
		/// <summary>
		/// These are DataRow indexes. Indexes 0, 6, 8, 10, 12 and 13 are never read.
		/// </summary>
		const int TypeNameColumn = 1;
		const int DataTypeColumn = 2;
		const int ColumnSizeColumn = 3;
		const int LiteralPrefixColumn = 4;
		const int LiteralSuffixColumn = 5;
		const int NullableColumn = 7;
		const int SearchableColumn = 9;
		const int FixedPrecScaleColumn = 11;
		const int MinimumScaleColumn = 14;
		const int MaximumScaleColumn = 15;

		public string TypeName { get; set; }
		public short DataType { get; set; }
		public int? ColumnSize { get; set; }
		public string LiteralPrefix { get; set; }
		public string LiteralSuffix { get; set; }
		public Nullable Nullable { get; set; }
		public WherePredicate WherePredicate { get; set; }
		public bool FixedPrecision { get; set; }
		public short? MinimumScale { get; set; }
		public short? MaximumScale { get; set; }

		#region Override of ResultSetRow
		public override string ToString() {
			return TypeName;
		}
		#endregion

		#region Loading and decoding code
		/// <summary>
		/// An enum cast from a short never checks membership, so a code with no named member is
		/// stored unchanged rather than rejected.
		/// </summary>
		internal static SqlTypeInfo Load(DataRow row) {
			return new SqlTypeInfo {
			    DataType = ReadAsShort(row[DataTypeColumn]),
			    TypeName = ReadAsString(row[TypeNameColumn]),
			    ColumnSize = ReadAsNullableInteger(row[ColumnSizeColumn]),
			    LiteralSuffix = ReadAsString(row[LiteralSuffixColumn]),
			    LiteralPrefix = ReadAsString(row[LiteralPrefixColumn]),
			    Nullable = (Nullable)ReadAsShort(row[NullableColumn]),
			    WherePredicate = (WherePredicate)ReadAsShort(row[SearchableColumn]),
			    FixedPrecision = ReadAsBool(row[FixedPrecScaleColumn]),
			    MinimumScale = ReadAsNullableShort(row[MinimumScaleColumn]),
			    MaximumScale = ReadAsNullableShort(row[MaximumScaleColumn])
			};
		}
		#endregion
	}
}
