using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Elteno.Dxp.Data.Access {

	using Elteno.Dxp.Internal;

	/// <summary>
	/// Settings for reading text data to be imported into Elteno. Used in conjunction with <see cref="DataAccessTextDataReader"/>.
	/// </summary>
	///
	[DataAccessApi]
	[ImmutableObject(true)]
	public sealed class DataAccessTextDataReaderSettings {
		/// <summary>
		/// Constructor.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal DataAccessTextDataReaderSettings(
			int minimumFieldCount,
			string separator,
			int columnNameRow,
			bool allowNewLinesInQuotedFields,
			string cultureName,
			int codePage,
			bool mapDataOnColumnNames,
			bool importEmptyStringAsNull) {
			// Values are stored as given, with no range or null checks; the builder passes its
			// defaults straight through.
			this.MinimumFieldCount = minimumFieldCount;
			this.Separator = separator;
			this.ColumnNameRow = columnNameRow;
			this.AllowNewLinesInQuotedFields = allowNewLinesInQuotedFields;
			this.CultureName = cultureName;
			this.CodePage = codePage;
			this.MapDataOnColumnNames = mapDataOnColumnNames;
			this.ImportEmptyStringAsNull = importEmptyStringAsNull;
		}

		/// <summary>
		/// Gets the minimum field count required to consider a match on line reader
		/// </summary>
		/// <value>
		/// The minimum field count.
		/// </value>
		public int MinimumFieldCount { get; }

		/// <summary>
		/// Gets the specified separator
		/// </summary>
		/// <value>
		/// The separator.
		/// </value>
		public string Separator { get; }

		/// <summary>
		/// Gets the column name if exists
		/// </summary>
		/// <value>
		/// The column name.
		/// </value>
		public int ColumnNameRow { get; }

		/// <summary>
		/// Gets true if new lines in quoted field is allowed
		/// </summary>
		/// <value>
		/// The allow new lines in quoted fields.
		/// </value>
		public bool AllowNewLinesInQuotedFields { get; }

		/// <summary>
		/// Gets the name of the culture.
		/// </summary>
		/// <value>
		/// The name of the culture.
		/// </value>
		public string CultureName { get; }

		/// <summary>
		/// Gets the code page.
		/// </summary>
		/// <value>
		/// The code page.
		/// </value>
		public int CodePage { get; }

		/// <summary>
		/// Gets a value indicating whether [map data on column names].
		/// </summary>
		/// <value>
		/// <c>true</c> if [map data on column names]; otherwise, <c>false</c>.
		/// </value>
		public bool MapDataOnColumnNames { get; }

		/// <summary>
		/// Gets a value indicating whether to treat empty string as null.
		/// </summary>
		/// <value>
		/// <c>true</c> if [empty strings will be treated as null]; otherwise, <c>false</c>.
		/// </value>
		public bool ImportEmptyStringAsNull { get; }
	}
}
