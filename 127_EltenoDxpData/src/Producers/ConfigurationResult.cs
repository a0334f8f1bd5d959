using System.Collections.Generic;

namespace Elteno.Dxp.Data.Producers {
	/// <summary>
	/// Returned by CreateConfigurations*.
	/// Not for user consumption, so it introspects a bit, as the alternative
	/// would be to reconstruct for every operation and that does not scale well.
	/// </summary>
	internal abstract class ConfigurationResult {
		protected ConfigurationResult() {
			this.MatchConfigurations = new List<MatchConfiguration>();
			this.AdditionalColumnConfigurations = new List<AdditionalColumnConfiguration>();
		}

		public List<MatchConfiguration> MatchConfigurations { get; private set; }
		public List<AdditionalColumnConfiguration> AdditionalColumnConfigurations { get; private set; }

		internal void AddMatchConfigurationsWhereTheOriginalColumnIsGone(
			IDictionary<DataColumnSignature, DataColumnSignature> map,
			HashSet<DataColumnSignature> originalInMapNoLongerPresent,
			Dictionary<DataColumnSignature, DataColumnSignature> addedMapToActual,
			Dictionary<DataColumnSignature, DataColumnSignature> addedMapToIgnoredActual,
			Dictionary<DataColumnSignature, CxxDataColumn> actualAddedSignatureToCxxDataColumn) {

			// Each original column that the map records but the source no longer holds becomes one
			// match entry, so an entry here can never have a valid original column.
			foreach (DataColumnSignature missingOriginalColumn in originalInMapNoLongerPresent) {
				// The original column is built with no actual signature and no column, which makes
				// IsValid false and DisplaySignature fall back to the map signature.
				Column originalColumn = new Column(missingOriginalColumn, null, null);
				// The indexer throws if a signature in the missing set has no key in the map, so
				// every entry there must be a key of the map.
				DataColumnSignature addedMapSignature = map[missingOriginalColumn];

				DataColumnSignature addedColumnActual;
				Column addedColumn;
				// A mapped added column counts as found whether it was kept or ignored; the
				// ignored map is only consulted when the kept map has no entry.
				if (addedMapToActual.TryGetValue(addedMapSignature, out addedColumnActual) ||
					addedMapToIgnoredActual.TryGetValue(addedMapSignature, out addedColumnActual)) {
					// The lookup throws unless every found actual signature has its column in the
					// last dictionary.
					addedColumn = new Column(addedMapSignature, addedColumnActual, actualAddedSignatureToCxxDataColumn[addedColumnActual]);
				} else {
					// The added column has gone too, so both sides of this match stay invalid.
					addedColumn = new Column(addedMapSignature, null, null);
				}
				MatchConfigurations.Add(new MatchConfiguration(originalColumn, addedColumn));
			}
		}

		internal class Column {
			private readonly DataColumnSignature mapSignature;
			private readonly DataColumnSignature actualSignature;

			public Column(DataColumnSignature mapSignature, DataColumnSignature actualSignature, CxxDataColumn cxxDataColumn) {
				// Actual signature and column are either both set or both null; IsValid relies on
				// this.
				Elteno.Dxp.Internal.Utilities.Robustness.Validate((actualSignature == null) == (cxxDataColumn == null), "actualSignature and cxxDataColumn should be in sync.");
				this.mapSignature = mapSignature;
				this.actualSignature = actualSignature;
				this.CxxDataColumn = cxxDataColumn;
			}

			public bool HasSimpleDataType {
				get {
					return this.DisplaySignature.DataType.IsSimple;
				}
			}

			/// <summary>
			/// Returns the signature which should be used for any display purposes.
			/// </summary>
			public DataColumnSignature DisplaySignature {
				get {
					return this.actualSignature ?? this.mapSignature;
				}
			}

			/// <summary>
			/// The signature in the data source as it exists now.
			/// Null if the corresponding column was not found.
			/// </summary>
			public DataColumnSignature ActualSignature {
				get {
					return this.actualSignature;
				}
			}

			/// <summary>
			/// The original signature in the map.
			/// </summary>
			public DataColumnSignature MapSignature {
				get {
					Elteno.Dxp.Internal.Utilities.Robustness.Validate((mapSignature != null), "mapSignature should not be null");
					return this.mapSignature;
				}
			}

			public CxxDataColumn CxxDataColumn { get; private set; }

			/// <summary>
			/// True if the column was matched to a valid column now present in the data source.
			/// In the case that the column was found, the actual properties like Name may be queried.
			/// </summary>
			public bool IsValid {
				get { return (this.CxxDataColumn != null); }
			}
		}

		internal class MatchConfiguration {
			public MatchConfiguration(Column original, Column added) {
				this.OriginalColumn = original;
				this.AddedColumn = added;
			}

			public Column OriginalColumn { get; private set; }
			public Column AddedColumn { get; private set; }

			/// <summary>
			/// Returns true if an added column was matched with an original column.
			/// </summary>
			public bool IsMatched {
				// The constructor accepts a null added column; entries from
				// AddMatchConfigurationsWhereTheOriginalColumnIsGone always count as matched.
				get { return (this.AddedColumn != null); }
			}
		}

		internal class AdditionalColumnConfiguration {
			public AdditionalColumnConfiguration(Column column, bool isIgnored) {
				this.Column = column;
				this.IsIgnored = isIgnored;
			}

			public Column Column { get; private set; }

			public bool IsIgnored { get; private set; }
		}
	}
}
