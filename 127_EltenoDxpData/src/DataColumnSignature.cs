namespace Elteno.Dxp.Data {
	using GuidConverter = Elteno.Dxp.Services.GuidConverter;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Data;
	using System.Linq;
	using System.Runtime.Serialization;
	using Elteno.Dxp.Data.DataRecommendations;
	using Elteno.Dxp.Data.InformationModel;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Services;
	using Elteno.Dxp.Internal.Utilities.Collections;
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// Represents the essential information contained in a <see cref="DataColumn"/> or <see cref="IDataColumn"/> object, without the overhead of the full data column.
	/// </summary>
	[Serializable] [ApiVersion("2.0")] [ImmutableAttribute] [PersistenceVersion(6, 0)]
	public sealed class DataColumnSignature : IEquatable<DataColumnSignature>, ISerializable {
		private readonly string name;
		private readonly string externalName;
		private readonly string externalIdentifier;
		private readonly string columnProducerName;
		private readonly DataType dataType;
		private readonly string contentType;

		[NonSerialized]
		private int hashCode;

		/// <summary>
		/// Initializes a new instance of the <see cref="DataColumnSignature"/> class with the specified <paramref name="column"/> as a reference.
		/// </summary>
		/// <remarks>
		/// This constructor will call `DataType`, potentially triggering data to be loaded. You should avoid using this in performance critical code paths.
		/// </remarks>
		/// <param name="column">The column to use as a reference.</param>
		/// <exception cref="ArgumentNullException">Thrown when <paramref name="column"/> is null</exception>
		[ApiVersion("2.0")]
		public DataColumnSignature(IDataColumn column) {
			DataColumn dataColumn = column as DataColumn;
			if(dataColumn != null) {
				// An empty producer name is kept as null, so it counts the same as absent in
				// Equals and in the hash.
				string producerName = dataColumn.Source.ColumnProducerColumnName;
				if(!string.IsNullOrEmpty(producerName)) {
					this.columnProducerName = producerName;
				}
				// DataTypeNoEvaluation is tried first, and DataType is used only when it returns
				// null. The remarks above say DataType may trigger a load.
				this.dataType = dataColumn.DataTypeNoEvaluation ?? dataColumn.DataType;
			} else {
				this.dataType = column.Properties.DataType;
			}
			this.name = column.Properties.Name;
			string externalNameString;
			if(column.Properties.TryGetProperty("ExternalName", out externalNameString)) {
				this.externalName = this.FixExternalString(externalNameString);
			}
			string externalIdString;
			if(column.Properties.TryGetProperty("ExternalId", out externalIdString)) {
				this.externalIdentifier = this.FixExternalString(externalIdString);
			}

			this.CalculateHashCode();
		}

		internal DataColumnSignature(DataColumn column, bool useOriginalDataType) {
			string producerName = column.Source.ColumnProducerColumnName;
			if(!string.IsNullOrEmpty(producerName)) {
				this.columnProducerName = producerName;
			}
			// useOriginalDataType takes OriginalDataType. Otherwise it prefers
			// DataTypeNoEvaluation and falls back to DataType only when that is null.
			this.dataType = useOriginalDataType ? column.OriginalDataType : column.DataTypeNoEvaluation ?? column.DataType;
			this.name = column.Properties.Name;
			string externalNameString;
			if(column.Properties.TryGetProperty("ExternalName", out externalNameString)) {
				this.externalName = this.FixExternalString(externalNameString);
			}
			string externalIdString;
			if(column.Properties.TryGetProperty("ExternalId", out externalIdString)) {
				this.externalIdentifier = this.FixExternalString(externalIdString);
			}

			this.CalculateHashCode();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DataColumnSignature"/> class with a <paramref name="dataRowReaderColumn"/> as a reference.
		/// </summary>
		/// <param name="dataRowReaderColumn">The column to use as a reference.</param>
		/// <exception cref="ArgumentNullException">Thrown when <paramref name="dataRowReaderColumn"/> is null</exception>
		[ApiVersion("2.1.0")]
		public DataColumnSignature(DataRowReaderColumn dataRowReaderColumn) {
			var properties = dataRowReaderColumn.Properties;
			this.name = properties.Name;
			this.externalName = this.FixExternalString(properties.ExternalName);
			this.externalIdentifier = this.FixExternalString(properties.ExternalId);
			this.dataType = properties.DataType;

			this.CalculateHashCode();
		}


    /// <summary>
    /// Initializes a new instance of the <see cref="T:Elteno.Dxp.Data.DataColumnSignature" /> class using specified properties.
    /// </summary>
    [ApiVersion("2.2.0")]
    public DataColumnSignature(DataColumnProperties properties) {
      // The name is checked here, before the field is set, because CalculateHashCode needs a
      // non-null name.
      Robustness.ValidateArgumentNotNullOrEmptyString("properties.Name", value: properties.Name);
      name = properties.Name;
      externalName = FixExternalString(external: properties.ExternalName);
      externalIdentifier = FixExternalString(external: properties.ExternalId);
      dataType = properties.DataType;
      contentType = properties.ContentType;
      CalculateHashCode();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="T:Elteno.Dxp.Data.DataColumnSignature" /> class using a name and data type.
    /// </summary>
    /// <exception cref="T:System.ArgumentNullException" />
    /// <exception cref="T:System.ArgumentException">Thrown if the name is <see langword="null" />, empty, or whitespace.</exception>
    [ApiVersion("3.1.0")]
    public DataColumnSignature(string name, DataType dataType)
      : this(properties: BuildDataColumnProperties(name: name, dataType: dataType)) {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="T:Elteno.Dxp.Data.DataColumnSignature" /> class.
    /// </summary>
    /// <remarks>
    /// This constructor does not initialize the underlying data source and therefore cannot return the data type.
    /// </remarks>
    /// <param name="connection">The connection to the data source.</param>
    /// <param name="reader">The opened data reader.</param>
    /// <param name="name">The name of the column in the data source.</param>
    /// <exception cref="T:System.ArgumentNullException">
    /// Thrown when <paramref name="connection" /> or <paramref name="reader" /> is null.
    /// </exception>
    /// <exception cref="T:System.ArgumentException">Thrown when <paramref name="reader" /> is not opened.</exception>
    /// <exception cref="T:System.ArgumentException">
    /// Thrown when <paramref name="reader" /> is not placed on any rows (does not contain any rows).
    /// </exception>
    /// <exception cref="T:System.ArgumentOutOfRangeException">
    /// Thrown when the value in <paramref name="name" /> does not match the name of any column in the <paramref name="reader" />.
    /// </exception>
    [ObsoleteAttribute(message: "Use the DataColumnSignature(DataRowReaderColumn) constructor instead.")]
    [EditorBrowsable(state: EditorBrowsableState.Never)]
    [ApiVersion("2.0")]
    public DataColumnSignature(DataSourceConnection connection, DataReader reader, string name) {
      // A name that is not found must yield an ordinal outside 0 to ColumnCount - 1. That case is
      // reported as ArgumentException, not the ArgumentOutOfRangeException the docs list.
      int o = reader.GetOrdinal(name);
      if(o < 0 || o >= reader.ColumnCount) {
        throw new ArgumentException(message: "The column does not exist in the data source");
      }
      DataColumnProperties dataColumnProperties = reader.GetColumnProperties(
        o
      );
      this.name = reader.GetName(o);
      externalName = FixExternalString(external: dataColumnProperties.ExternalName);
      externalIdentifier = FixExternalString(external: dataColumnProperties.ExternalId);
      dataType = reader.GetDataType(o);
      CalculateHashCode();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="T:Elteno.Dxp.Data.DataColumnSignature" /> class.
    /// </summary>
    /// <remarks>
    /// This constructor does not initialize the underlying data source and therefore cannot return the data type.
    /// </remarks>
    /// <param name="connection">The connection to the data source.</param>
    /// <param name="reader">The opened data reader.</param>
    /// <param name="columnIndex">The index of the column in the data source.</param>
    /// <exception cref="T:System.ArgumentNullException">
    /// Thrown when <paramref name="connection" /> or <paramref name="reader" /> is null.
    /// </exception>
    /// <exception cref="T:System.ArgumentException">Thrown when <paramref name="reader" /> is not opened.</exception>
    /// <exception cref="T:System.ArgumentException">
    /// Thrown when <paramref name="reader" /> is not placed on any rows (does not contain any rows).
    /// </exception>
    /// <exception cref="T:System.ArgumentOutOfRangeException">
    /// Thrown when value of <paramref name="columnIndex" /> is less than zero or greater than or equal to the <see cref="P:Elteno.Dxp.Data.DataReader.ColumnCount" />.
    /// </exception>
    [ObsoleteAttribute(message: "Use the DataColumnSignature(DataRowReaderColumn) constructor instead.")]
    [EditorBrowsable(state: EditorBrowsableState.Never)]
    [ApiVersion("2.0")]
    public DataColumnSignature(DataSourceConnection connection, DataReader reader, int columnIndex) {
      // An out-of-range index throws ArgumentException, not ArgumentOutOfRangeException.
      if(columnIndex < 0 || columnIndex >= reader.ColumnCount) {
        throw new ArgumentException(message: "The column does not exist in the data source");
      }
      DataColumnProperties dataColumnProperties = reader.GetColumnProperties(
        columnIndex
      );
      name = reader.GetName(columnIndex);
      externalName = FixExternalString(external: dataColumnProperties.ExternalName);
      externalIdentifier = FixExternalString(external: dataColumnProperties.ExternalId);
      dataType = reader.GetDataType(columnIndex);
      CalculateHashCode();
    }

		/// <summary>
		/// Content type is included by default. WithoutContentType builds the same signature
		/// without it, so it can equal one built from a source that has no content type.
		/// </summary>
		internal DataColumnSignature(CxxDataColumn column)
			: this(column, true) {
		}

		internal static DataColumnSignature WithoutContentType(CxxDataColumn column) {
			return new DataColumnSignature(column, false);
		}

		private DataColumnSignature(CxxDataColumn column, bool useContentType) {
			this.name = column.Properties.Name;
			
			if(column.Properties.PropertyExists("ExternalName")) {
				this.externalName = FixExternalString(column.Properties.ExternalName);
			}

			if(column.Properties.PropertyExists("ExternalId")) {
				this.externalIdentifier = FixExternalString(column.Properties.ExternalId);
			}

			this.dataType = column.Properties.DataType;

			if(useContentType && column.Properties.PropertyExists("ContentType")) {
				this.contentType = (string) column.Properties.GetProperty("ContentType");
			}
			this.CalculateHashCode();
		}
		
		[DoNotUseOutsideAssemblyAttribute]
		internal DataColumnSignature(ColumnElement column) {
			// Both name and external name come from the element's name, and the id is converted
			// into the external identifier. The name is kept as given, while a blank external
			// name becomes null.
			name = column.Name;
			externalName = FixExternalString(column.Name);
			externalIdentifier = GuidConverter.Convert(column.Id);
			dataType = DataTypes.ToDataType(column.DataType);
			CalculateHashCode();
		}

		internal DataColumnSignature(string name, string externalName, string externalIdentifier, DataType dataType) 
			: this(name, externalName, externalIdentifier, dataType, null) {
		}

		internal DataColumnSignature(string name, string externalName, string externalIdentifier, DataType dataType, string columnProducerColumnName) {
			Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
			this.name = name;
			this.externalName = FixExternalString(externalName);
			this.externalIdentifier = FixExternalString(externalIdentifier);
			this.dataType = dataType;
			if(!string.IsNullOrEmpty(columnProducerColumnName)) {
				this.columnProducerName = columnProducerColumnName;
			}
			this.CalculateHashCode();
		}

		private DataColumnSignature(string name, string externalName, string externalIdentifier, DataType dataType, string columnProducerName, string contentType) {
			Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
			this.name = name;
			this.externalName = FixExternalString(externalName);
			this.externalIdentifier = FixExternalString(externalIdentifier);			
			this.dataType = dataType;
			// The producer name and content type are stored exactly as given, with no
			// blank-to-null step. Callers pass values taken from an existing signature, which are
			// already normalized.
			this.columnProducerName = columnProducerName;
			this.contentType = contentType;
			this.CalculateHashCode();
		}

		#region API overrides	

		[ApiVersion("2.0")]
		public override bool Equals(object obj) {
			DataColumnSignature sig = obj as DataColumnSignature;
			if (sig == null) {
				return false;
			}
			return this.Equals(sig);
		}

		[ApiVersion("2.0")]
		public override int GetHashCode() {
			// The hash is cached in a field that is not serialized. Zero means "not yet computed",
			// which is why the deserializing constructor can skip CalculateHashCode. A hash that
			// really is 0 is simply recomputed on each call, with the same result.
			if(this.hashCode == default(int)) {
				this.CalculateHashCode();
			}
			return this.hashCode;
		}

		[ApiVersion("2.0")]
		public override string ToString() {
			return this.Name;
		}

    /// <summary>
    /// Returns a value indicating whether this instance is equal to <paramref name="other" />.
    /// </summary>
    /// <returns>
    /// A <see cref="T:System.Boolean" /> value that is <see langword="true" /> if this instance is equal to <paramref name="other" />; otherwise, <see langword="false" />.
    /// </returns>
    [ApiVersion("2.0")]
    public bool Equals(DataColumnSignature other) {
			if(other == null) {
				return false;
			}

			// Every stored field takes part in equality. Two columns that differ only in content
			// type or producer name are therefore different keys in the match dictionaries.
			return
				object.Equals(this.name, other.name) &&
				object.Equals(this.dataType, other.dataType) &&
				object.Equals(this.columnProducerName, other.columnProducerName) &&
				object.Equals(this.externalIdentifier, other.externalIdentifier) &&
				object.Equals(this.externalName, other.externalName)
				&& object.Equals(this.contentType, other.contentType);
		}

    #endregion

    #region DataColumnSignature Public Properties

    /// <summary>
    /// Gets the name.
    /// </summary>
    /// <value><see cref="T:System.String" />. The name.</value>
    public string Name {
      [ApiVersion("2.2.0")]
      get {
        return this.name;
      }
    }

    [DoNotUseOutsideAssembly]
    internal string ColumnProducerName {
      get { return this.columnProducerName; }
    }

    /// <summary>
    /// Gets the name of the external column.
    /// </summary>
    /// <value>The name of the external column, or <see langword="null" /> if there is no external name.</value>
    public string ExternalName {
      [ApiVersion("2.2.0")]
      get {
        return this.externalName;
      }
    }

    /// <summary>
    /// Gets the external identifier.
    /// </summary>
    /// <value>The external identifier, or <see langword="null" /> if there is no external identifier.</value>
    public string ExternalIdentifier {
      [ApiVersion("2.2.0")]
      get {
        return this.externalIdentifier;
      }
    }

    /// <summary>
    /// Gets the data type.
    /// </summary>
    /// <value><see cref="P:Elteno.Dxp.Data.DataColumnSignature.DataType" />. The data type.</value>
    public DataType DataType {
      [ApiVersion("2.2.0")]
      get {
        return this.dataType;
      }
    }

    /// <summary>
    /// Gets the content type.
    /// </summary>
    /// <value>The content type.</value>
    public string ContentType {
      [ApiVersion("2.2.0")]
      get {
        return this.contentType;
      }
    }


    #endregion


    internal DataColumnSignature RemoveExternalIdForMatchingColumnProducerNames(HashSet<string> columnProducerNames) {
			return RemoveExternalIdForMatchingNames(columnProducerNames, sig => sig.ColumnProducerName);
		}

		internal DataColumnSignature RemoveExternalIdForMatchingNames(HashSet<string> names) {
			return RemoveExternalIdForMatchingNames(names, sig => sig.Name);
		}

		/// <summary>
		/// Returns a copy with the external identifier cleared when the chosen name is in the set.
		/// Otherwise it returns this same instance, which also happens when there is no id to
		/// remove. A null name is never treated as a match.
		/// </summary>
		internal DataColumnSignature RemoveExternalIdForMatchingNames(HashSet<string> names, Func<DataColumnSignature, string> nameGetter) {
			if (this.ExternalIdentifier == null) return this;
			string currentName = nameGetter(this);
			if (currentName != null && names.Contains(currentName)) {
				return new DataColumnSignature(this.Name, this.ExternalName, null, this.DataType, this.ColumnProducerName, ContentType);
			}
			return this;
		}

    #region Private methods

    /// <summary>
    /// The check runs inside the static helper so that bad arguments fail before the chained
    /// constructor runs.
    /// </summary>
    private static DataColumnProperties BuildDataColumnProperties(string name, DataType dataType) {
      Robustness.ValidateArgumentNotNullOrEmptyString("name", value: name);
      Robustness.ValidateArgumentNotNull(nameof(dataType), value: dataType);
      return new DataColumnProperties {Name = name, DataType = dataType};
    }

    /// <summary>
    /// Treats null, empty and whitespace-only values as absent and stores null. A non-blank value
    /// is kept as given, untrimmed. This keeps " " and null equal in Equals and in the hash, which
    /// tests for empty values.
    /// </summary>
    private string FixExternalString(string external) {
      return !string.IsNullOrEmpty(external?.Trim()) ? external : null;
    }

    #region Hash code

    private static readonly int[] MagicNumbers = new int[6] { 1541, 2059, 517, 301, 254, 689 };

    /// <summary>
    /// The hash starts at 1159 and adds each present field's hash times its own weight. An empty or
    /// null field adds nothing, which matches Equals treating absent fields as null. The sum may
    /// overflow and wrap, which is fine for a hash. The name is read without a null check, so every
    /// path through here needs a non-null name.
    /// </summary>
    private void CalculateHashCode() {
      this.hashCode = 1159;
      this.hashCode += this.name.GetHashCode() * MagicNumbers[0]; // 1541
      if(this.dataType != null) {
        this.hashCode += this.dataType.GetHashCode() * MagicNumbers[1]; // 2059
      }
      if(!string.IsNullOrEmpty(this.externalIdentifier)) {
        this.hashCode += this.externalIdentifier.GetHashCode() * MagicNumbers[2]; // 517
      }
      if(!string.IsNullOrEmpty(this.externalName)) {
        this.hashCode += this.externalName.GetHashCode() * MagicNumbers[3]; // 301
      }
      if(!string.IsNullOrEmpty(this.columnProducerName)) {
        this.hashCode += this.columnProducerName.GetHashCode() * MagicNumbers[4]; // 254
      }
      if(!string.IsNullOrEmpty(this.contentType)) {
        this.hashCode += this.contentType.GetHashCode() * MagicNumbers[5]; // 689
      }
    }


    #endregion

    #endregion Private methods

    #region Internal methods

    internal static void Match(IEnumerable<DataColumnSignature> leftColumns, IEnumerable<DataColumnSignature> rightColumns, MatchBehavior matchBehavior, out Dictionary<DataColumnSignature, DataColumnSignature> matchingColumns) {
      HashSet<DataColumnSignature> nonMatchingLeftColumns;
      HashSet<DataColumnSignature> nonMatchingRightColumns;
      Match(leftColumns, rightColumns, matchBehavior, out matchingColumns, out nonMatchingLeftColumns, out nonMatchingRightColumns);
    }

    /// <summary>
    /// Each pair is rebuilt after its ids are cleared. Two keys that become equal after clearing
    /// make Add throw ArgumentException.
    /// </summary>
    internal static Dictionary<DataColumnSignature, DataColumnSignature> RemoveExternalIdForColumnProducerNamesInMap(IEnumerable<KeyValuePair<DataColumnSignature, DataColumnSignature>> map, HashSet<string> keyColumnProducerNames, HashSet<string> valueColumnProducerNames) {
			Dictionary<DataColumnSignature, DataColumnSignature> dict = new Dictionary<DataColumnSignature, DataColumnSignature>();
			foreach (KeyValuePair<DataColumnSignature, DataColumnSignature> pair in map) {
				var left = pair.Key.RemoveExternalIdForMatchingColumnProducerNames(keyColumnProducerNames);
				var right = pair.Value.RemoveExternalIdForMatchingColumnProducerNames(valueColumnProducerNames);
				dict.Add(left, right);
			}
			return dict;
		}

		/// <summary>
		/// Columns are paired in four passes: external id, then producer name (or name), then name,
		/// then external name. A column matched in one pass is removed from both sets before the
		/// next pass runs. So an earlier key always wins, and no column appears in more than one
		/// pair.
		/// </summary>
		internal static void Match(IEnumerable<DataColumnSignature> leftColumns, IEnumerable<DataColumnSignature> rightColumns, MatchBehavior matchBehavior, out Dictionary<DataColumnSignature, DataColumnSignature> matchingColumns, out HashSet<DataColumnSignature> nonMatchingLeftColumns, out HashSet<DataColumnSignature> nonMatchingRightColumns) {
			bool matchDataType = (matchBehavior & MatchBehavior.DataTypeMustMatch) != 0;
			bool matchContentType = (matchBehavior & MatchBehavior.ContentTypeMustMatchIfBothExist) != 0;
			bool useColumProducerName = (matchBehavior & MatchBehavior.UseColumnProducerNameIfApplicable) != 0;

			matchingColumns = new Dictionary<DataColumnSignature, DataColumnSignature>();
			nonMatchingLeftColumns = new HashSet<DataColumnSignature>();
			nonMatchingLeftColumns.AddRange(leftColumns);
			nonMatchingRightColumns = new HashSet<DataColumnSignature>();
			nonMatchingRightColumns.AddRange(rightColumns);

			// First, do a match on the External identifiers, which should be a guaranteed unique match
			PerformMatch(nonMatchingLeftColumns, nonMatchingRightColumns, matchDataType, matchContentType, matchingColumns,
				dci => string.IsNullOrEmpty(dci.ExternalIdentifier) ? null : dci.ExternalIdentifier.ToUpperInvariant()); // Avoid a cross join issue by returning NULL instead of empty string.

			// Or maybe do it based on the ColumnProducerColumnName, if it is not empty and we are asked to use it 
			PerformMatch(nonMatchingLeftColumns, nonMatchingRightColumns, matchDataType, matchContentType, matchingColumns,
			  dci => !useColumProducerName || string.IsNullOrEmpty(dci.ColumnProducerName) ? dci.Name.ToUpperInvariant() : dci.ColumnProducerName.ToUpperInvariant());

			// Third, do a match on the Name of the column, because that is useful for e.g. comparing DALDATRO expressions against each other and against the execution view
			PerformMatch(nonMatchingLeftColumns, nonMatchingRightColumns, matchDataType, matchContentType, matchingColumns,
				dci => dci.Name.ToUpperInvariant());

			// At last, do a match on the External Name of the column, because that is good for e.g. matching columns between DXPs generated by different data sources.
			PerformMatch(nonMatchingLeftColumns, nonMatchingRightColumns, matchDataType, matchContentType, matchingColumns,
				dci => string.IsNullOrEmpty(dci.ExternalName) ? null : dci.ExternalName.ToUpperInvariant()); // Avoid a cross join issue by returning NULL instead of empty string.
		}

		[DoNotUseOutsideAssemblyAttribute]
		internal static Dictionary<DataColumnSignature, DataColumnSignature> AutomaticMatch(DataTable table, DataSource dataSource, bool onlyIncludeSimpleTypes) {
			List<DataColumnSignature> originalColumns = CreateSignaturesForImportedDataColumns(table, onlyIncludeSimpleTypes);
			List<DataColumnSignature> newColumns = new List<DataColumnSignature> ();
			// DataSourcePromptMode.None asks the connection not to prompt during matching. Only
			// the reader's column metadata is read into signatures.
			using(DataSourceConnection con = dataSource.Connect(table, DataSourcePromptMode.None)) {
				using (DataRowReader reader = con.ExecuteQuery2()) {
					foreach (DataRowReaderColumn newColumn in reader.Columns) {
						// Simple types are filtered on the new columns too, the same way as on the
						// existing ones, so both sides are compared like for like.
						if (!onlyIncludeSimpleTypes || newColumn.DataType.IsSimple) {
							newColumns.Add(new DataColumnSignature(newColumn));
						}
					}
				}
			}
			
			return AutomaticMatch(originalColumns, newColumns);
		}

		private static Dictionary<DataColumnSignature, DataColumnSignature> AutomaticMatch(IList<DataColumnSignature> originalColumns, IList<DataColumnSignature> toMatchColumns) {
			Dictionary<DataColumnSignature, DataColumnSignature> matching;
			// The default automatic match requires equal data types, uses producer names, and
			// ignores content type.
			Match(originalColumns, toMatchColumns, MatchBehavior.DataTypeMustMatch | MatchBehavior.UseColumnProducerNameIfApplicable, out matching);
			return matching;
		}

		internal static Dictionary<DataColumnSignature, DataColumnSignature> AutomaticMatch(IList<DataColumnSignature> originalColumns, IList<DataColumnSignature> toMatchColumns, MatchBehavior matchBehavior) {
			Dictionary<DataColumnSignature, DataColumnSignature> matching;
			Match(originalColumns, toMatchColumns, matchBehavior, out matching);
			return matching;
		}

		internal static List<DataColumnSignature> CreateSignaturesForImportedDataColumns(DataTable dataTable, bool onlyIncludeSimpleTypes) {
			List<DataColumnSignature> originalColumns = new List<DataColumnSignature> ();
			foreach (DataColumn col in dataTable.Columns) {
				// Columns are filtered on OriginalDataType, matching the type stored in the
				// signature below.
				if (!onlyIncludeSimpleTypes || col.OriginalDataType.IsSimple) {
					// NOTE: We also include frozen columns here, because adding them would NOT trigger a refresh, and the user might have good reason not to want a refresh after an "execution"
					if (col.Properties.ColumnType == DataColumnType.Imported || col.Properties.ColumnType == DataColumnType.Frozen) {
						// NOTE: We call OriginalDataType here instead of DataTypeNoEvaluation because imported columns can be relied on to be immediately accessible and OriginalDataType can invoke an expensive Load operation.
						DataColumnSignature sig = new DataColumnSignature(col.Name, col.ExternalName, col.ExternalId, col.OriginalDataType, col.Source.ColumnProducerColumnName);
						originalColumns.Add(sig);
					}
				}
			}
			return originalColumns;
		}

		private static void PerformMatch(HashSet<DataColumnSignature> leftColumns, HashSet<DataColumnSignature> rightColumns, bool matchDataType, bool matchContentType, Dictionary<DataColumnSignature, DataColumnSignature> matchingColumns, Func<DataColumnSignature, string> converter) {
			Dictionary<string, DataColumnSignature> leftMap = CreateMap(leftColumns, converter);
			Dictionary<string, DataColumnSignature> rightMap = CreateMap(rightColumns, converter);

			foreach (KeyValuePair<string, DataColumnSignature> pair in leftMap) {
				DataColumnSignature rightSig;
				if (rightMap.TryGetValue(pair.Key, out rightSig)) {
					// When DataTypeMustMatch is set, two columns with the same key but different
					// data types stay unmatched here. A later pass may still pair them with other
					// columns.
					if (!matchDataType || pair.Value.DataType.Equals(rightSig.DataType)) {
						if (!matchContentType || RowsMatcher.ContentTypeMatch(pair.Value, rightSig)) {
							// Because matched columns are removed from the sets, this check always
							// holds within one pass. It only fails if the same column reaches a
							// pair twice, and it keeps Add from throwing on a repeated key.
							if (leftColumns.Contains(pair.Value) && rightColumns.Contains(rightSig)) { // Note: they may not contain a value, if they were already added in a previous PerformMatch invocation, i.e. they were a second match
								matchingColumns.Add(pair.Value, rightSig);
								leftColumns.Remove(pair.Value);
								rightColumns.Remove(rightSig);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Maps each key to a column, but only when exactly one column in the set yields that key.
		/// A key that two or more columns share is dropped entirely, so it can never cause an
		/// ambiguous pairing. For example, if two left columns both upper-case to "SALES", neither
		/// is matched by name in this pass. A null key never enters the map, and neither does the
		/// column that produced it.
		/// </summary>
		private static Dictionary<string, DataColumnSignature> CreateMap(HashSet<DataColumnSignature> columns, Func<DataColumnSignature, string> converter) {
			Dictionary<string, DataColumnSignature> dict = new Dictionary<string, DataColumnSignature>();
			HashSet<string> doubleUp = new HashSet<string>();

			foreach (DataColumnSignature sig in columns) {
				string map = converter(sig);
				if (map != null) {
					if (dict.ContainsKey(map)) {
						doubleUp.Add(map); // This map is doubled up
					} else {
						dict.Add(map, sig);
					}
				}
			}
			// The duplicate keys are removed after the loop, not on first sight. If a key were
			// dropped on its second hit, a third column with the same key would be added back as
			// if it were unique.
			foreach (string okey in doubleUp) {
				dict.Remove(okey);
			}
			return dict;
		}

		#endregion 

    #region Constructors

    /// <summary>
    /// This constructor does not call CalculateHashCode. GetHashCode computes the hash lazily on
    /// first use. The external identifier passes through the context's redirector before it is
    /// stored.
    /// </summary>
    private DataColumnSignature(SerializationInfo info, StreamingContext context) {
      LibraryEntryRedirector redirector = LibraryEntryRedirector.GetRedirector(context: context);
      this.name = info.GetString(name: "name");
      this.externalName = info.GetString(name: "externalName");
      string toRedirect = info.GetString(name: "externalIdentifier");
      this.externalIdentifier = redirector.Redirect(toRedirect);
      this.columnProducerName = info.GetString(name: "columnProducerName");
      this.dataType = (DataType)info.GetValue(name: "dataType", type: typeof(DataType));
      contentType = info.GetString(name: "contentType");
		}

    #endregion Constructors

    #region as of v12 (5.22)
    /// <summary>
    /// Populates a <see cref="T:System.Runtime.Serialization.SerializationInfo" /> object with the data needed to serialize the target object.
    /// </summary>
    /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo" /> to populate with data. </param>
    /// <param name="context">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext" />) for this serialization. </param>
    [ApiVersion("2.0")]
    public void GetObjectData(SerializationInfo info, StreamingContext context) {
      info.AddValue(name: "name", value: name);
      info.AddValue(name: "externalName", value: externalName);
      info.AddValue(name: "externalIdentifier", value: externalIdentifier);
      // nameof gives "columnProducerName", which is the same key the deserializing constructor
      // reads. Renaming the field would change the stored key and break reading existing data.
      info.AddValue(name: nameof(columnProducerName), value: columnProducerName);
      info.AddValue(name: "dataType", value: dataType, type: typeof(DataType));
      info.AddValue(name: "contentType", value: contentType);
    }

    #endregion as of v12 (5.22)

    /// <summary>
    /// Controls how columns are matched against each other.
    /// </summary>
    [Flags]
    internal enum MatchBehavior {
      /// <summary>
      /// These are flags and can be combined with |. Default turns off all three checks.
      /// </summary>
      Default = 0,
      DataTypeMustMatch = 1,
      UseColumnProducerNameIfApplicable = 2,
      ContentTypeMustMatchIfBothExist = 4,
    }
	}

  /// <summary>
  /// Represents a collection of <see cref="DataColumnSignature"/>.
  /// </summary>
  [Serializable]
  [ApiVersion("2.0")]
  [PersistenceVersion(2, 0)]
  [Obsolete("This class is not used anywhere and does not need to be used.")]
  [EditorBrowsable(EditorBrowsableState.Never)]
  public sealed class DataColumnSignatureCollection {
    private readonly List<DataColumnSignature> columnSignatures;

    /// <summary>
    /// Initializes a new instance of the <see cref="DataColumnSignatureCollection"/> class with the specified <paramref name="columnSignatures"/>.
    /// </summary>
    /// <param name="columnSignatures">List of signatures to use when creating the collection</param>
    /// <exception cref="ArgumentNullException">Thrown when <paramref name="columnSignatures"/> is <c>null</c>.</exception>
    [Obsolete("This class is not used anywhere and does not need to be used.")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [ApiVersion("2.0")]
    public DataColumnSignatureCollection(IEnumerable<DataColumnSignature> columnSignatures) {
      Robustness.ValidateArgumentNotNull("columnSignatures", columnSignatures);

      this.columnSignatures = new List<DataColumnSignature>(columnSignatures);
    }

    /// <summary>
    /// Gets the column information.
    /// </summary>
    /// <value>The column information.</value>
    [Obsolete("This property is not used anywhere and does not need to be used.")]
    public IList<DataColumnSignature> ColumnInformation {
      [ApiVersion("2.0")]
      [EditorBrowsable(EditorBrowsableState.Never)]
      get {
        return this.columnSignatures;
      }
    }
  }

}
