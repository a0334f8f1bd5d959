namespace Elteno.Dxp.Data.Access {

	using Elteno.Dxp.Internal;

	/// <summary>
	/// Creates a DataAccessTextDataReaderSettings.
	/// </summary>
	///
	[DataAccessApi]
	public sealed class DataAccessTextDataReaderSettingsBuilder {
		/// <summary>
		/// Gets and sets the minimum field count required to consider a match on line reader.
		/// </summary>
		public int MinimumFieldCount { get; set; }

		/// <summary>
		/// Gets and sets the specified separator.
		/// </summary>
		public string Separator { get; set; }

		/// <summary>
		/// Gets and sets the column name row number if exists.
		/// </summary>
		public int ColumnNameRow { get; set; }

		/// <summary>
		/// Gets and sets true if new lines is allowed in quoted field.
		/// </summary>
		public bool AllowNewLinesInQuotedFields { get; set; }

		/// <summary>
		/// Gets and sets the name of the culture.
		/// </summary>
		public string CultureName { get; set; }

		/// <summary>
		/// Gets and sets the code page.
		/// </summary>
		public int CodePage { get; set; }

		/// <summary>
		/// Gets and sets a value indicating whether [map data on column names].
		/// </summary>
		public bool MapDataOnColumnNames { get; set; }

		/// <summary>
		/// Gets and sets a value indicating whether [empty strings will be treated as null].
		/// </summary>
		public bool ImportEmptyStringAsNull { get; set; } = true;

		/// <summary>
		/// Build settings from current values.
		/// </summary>
		public DataAccessTextDataReaderSettings Build() {
			// Each call creates a new immutable snapshot; changing the builder later does not
			// affect settings already built.
			return new DataAccessTextDataReaderSettings(this.MinimumFieldCount, this.Separator, this.ColumnNameRow, this.AllowNewLinesInQuotedFields, this.CultureName, this.CodePage, this.MapDataOnColumnNames, this.ImportEmptyStringAsNull);
		}
	}
}
