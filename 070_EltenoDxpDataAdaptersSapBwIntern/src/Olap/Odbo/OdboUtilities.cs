/*
 * Reads OLAP schema rowsets from an ADODB connection into DataTables and can log each read with
 * its duration when debug logging is on. Most getters build a positional restriction array and
 * hand it to GetSchemaTable. GetSchemaTable drives ProcessSchema with a per-record callback that
 * creates columns from the first record's fields and copies every record into a new row. The three
 * member readers instead open the members rowset themselves and copy a fixed, typed column list.
 * GetFieldValue reads values back out of the resulting rows.
 */
namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Odbo {
	using System;
	using System.Data;
	using System.Globalization;
	using System.Linq;
	using ADODB;
	using Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Log;

	/// <summary>
	/// Holds no instance state, so calls can come in any order; each method takes the connection it
	/// reads from as a parameter.
	/// </summary>
	internal static class OdboUtilities {
		/// <summary>
		/// Passed to every DebugLogger created here as its context, so these entries can be grouped
		/// in the log.
		/// </summary>
		private const string LogContextString = "ODBO";

		/// <summary>
		/// The GUID of the provider-specific schema rowset used to read the variables of a cube.
		/// </summary>
		private static readonly Guid VariablesSchemaGuid = new Guid(0xcaff2c30, 0x030d, 0x11d3, 0x87, 0x01, 0x00, 0x10, 0x5a, 0x18, 0x50, 0x2e);

		/// <summary>
		/// A null or empty array gives " without restrictions". Otherwise each entry is quoted, a
		/// null entry becomes a bare null, and the entries are joined with commas; the doubled
		/// braces in the format are literal braces. For example, {"CAT", null, "CUBE"} yields `
		/// with restrictions {"CAT", null, "CUBE"}`. The invariant culture keeps numeric entries
		/// such as 0 from being formatted by locale.
		/// </summary>
		private static string ComposeRestrictionsDebugText(object[] restrictions) {
			return (restrictions == null || restrictions.Length == 0) ? " without restrictions" : string.Format(CultureInfo.InvariantCulture, " with restrictions {{{0}}}", string.Join(", ", restrictions.Select(r => r == null ? "null" : string.Format(CultureInfo.InvariantCulture, "\"{0}\"", r))));
		}

		/// <summary>
		/// DBNull maps to defaultValue. Any other value is unboxed with a plain cast, so T must be
		/// exactly the column's stored type: reading a uint column with T as int throws
		/// InvalidCastException rather than converting. An unknown fieldName makes the DataRow
		/// indexer throw.
		/// </summary>
		public static T GetFieldValue<T>(DataRow dataRow, string fieldName, T defaultValue) {
			var originalValue = dataRow[fieldName];
			return originalValue.Equals(DBNull.Value) ? defaultValue : (T)originalValue;
		}

		/// <summary>
		/// Restriction slots are catalog, schema and cube; a null slot places no restriction, so
		/// the schema is unrestricted here.
		/// </summary>
		public static DataTable GetCubesSchemaTable(Connection adodbConnection, string catalogName, string naturalCubeName) {
			return GetSchemaTable(adodbConnection, SchemaEnum.adSchemaCubes, new object[] { catalogName, null, naturalCubeName }, null);
		}

		/// <summary>
		/// Uses the same restriction shape as the cubes read but a provider-specific rowset; the
		/// non-null GUID makes ProcessSchema pass its text as the schema ID.
		/// </summary>
		public static DataTable GetVariablesSchemaTable(Connection adodbConnection, string catalogName, string naturalCubeName) {
			return GetSchemaTable(adodbConnection, SchemaEnum.adSchemaProviderSpecific, new object[] { catalogName, null, naturalCubeName }, VariablesSchemaGuid);
		}

		public static DataTable GetMemberPropertiesSchemaTable(Connection adodbConnection, string catalogName, string naturalCubeName) {
			return GetSchemaTable(adodbConnection, SchemaEnum.adSchemaProperties, new object[] { catalogName, null, naturalCubeName }, null);
		}

		/// <summary>
		/// Skips the fourth slot and puts the dimension unique name in the fifth.
		/// </summary>
		public static DataTable GetDimensionsSchemaTable(Connection adodbConnection, string catalogName, string naturalCubeName, string dimensionUniqueName) {
			return GetSchemaTable(adodbConnection, SchemaEnum.adSchemaDimensions, new object[] { catalogName, null, naturalCubeName, null, dimensionUniqueName }, null);
		}

		/// <summary>
		/// Dimension goes in the fourth slot, and the hierarchy unique name in the sixth, after a
		/// null fifth slot.
		/// </summary>
		public static DataTable GetHierarchiesSchemaTable(Connection adodbConnection, string catalogName, string naturalCubeName, string dimensionUniqueName, string hierarchyUniqueName) {
			return GetSchemaTable(adodbConnection, SchemaEnum.adSchemaHierarchies, new object[] { catalogName, null, naturalCubeName, dimensionUniqueName, null, hierarchyUniqueName }, null);
		}

		/// <summary>
		/// Dimension and hierarchy take slots four and five; the level unique name goes in the
		/// seventh, after a null sixth slot.
		/// </summary>
		public static DataTable GetLevelsSchemaTable(Connection adodbConnection, string catalogName, string naturalCubeName, string dimensionUniqueName, string hierarchyUniqueName, string levelUniqueName) {
			return GetSchemaTable(adodbConnection, SchemaEnum.adSchemaLevels, new object[] { catalogName, null, naturalCubeName, dimensionUniqueName, hierarchyUniqueName, null, levelUniqueName }, null);
		}

		public static DataTable GetMembersSchemaTable(Connection adodbConnection, string catalogName, string naturalCubeName, string hierarchyUniqueName, string memberUniqueName, string memberCaption) {
			DebugLogger debugLogger = null;
			// Empty strings become null so that an empty member name or caption leaves that slot
			// unrestricted instead of matching only empty values. The member unique name sits in
			// the ninth slot and the caption in the tenth.
			var restrictions = new object[] { catalogName, null, naturalCubeName, null, hierarchyUniqueName, null, null, null, string.IsNullOrEmpty(memberUniqueName) ? null : memberUniqueName, string.IsNullOrEmpty(memberCaption) ? null : memberCaption, null };
			// The logger exists only when debug logging is enabled; otherwise it stays null and
			// the ?. call at the end does nothing.
			if (Logger.IsDebugEnabled) {
				var debugText = $"Reading schema {SchemaEnum.adSchemaMembers}{ComposeRestrictionsDebugText(restrictions)} into table";
				debugLogger = new DebugLogger(LogContextString, debugText);
			}

			// Opens the rowset directly instead of going through ProcessSchema, so the columns
			// below are fixed and typed rather than derived from the fields. Even an empty result
			// therefore has the full column set that callers read with GetFieldValue.
			var recordset = adodbConnection.OpenSchema(SchemaEnum.adSchemaMembers, restrictions, Type.Missing);
			var dataTable = new DataTable(SchemaEnum.adSchemaMembers.ToString()) {
				Locale = CultureInfo.InvariantCulture
			};

			// Same column list and order as the other two member readers; a change here must be
			// repeated there to keep their tables interchangeable.
			dataTable.Columns.Add("CATALOG_NAME", typeof(string));
			dataTable.Columns.Add("SCHEMA_NAME", typeof(string));
			dataTable.Columns.Add("CUBE_NAME", typeof(string));
			dataTable.Columns.Add("DIMENSION_UNIQUE_NAME", typeof(string));
			dataTable.Columns.Add("HIERARCHY_UNIQUE_NAME", typeof(string));
			dataTable.Columns.Add("LEVEL_UNIQUE_NAME", typeof(string));
			dataTable.Columns.Add("LEVEL_NUMBER", typeof(uint));
			dataTable.Columns.Add("MEMBER_ORDINAL", typeof(uint));
			dataTable.Columns.Add("MEMBER_NAME", typeof(string));
			dataTable.Columns.Add("MEMBER_UNIQUE_NAME", typeof(string));
			dataTable.Columns.Add("MEMBER_TYPE", typeof(int));
			dataTable.Columns.Add("MEMBER_CAPTION", typeof(string));
			dataTable.Columns.Add("CHILDREN_CARDINALITY", typeof(uint));
			dataTable.Columns.Add("PARENT_LEVEL", typeof(uint));
			dataTable.Columns.Add("PARENT_UNIQUE_NAME", typeof(string));
			dataTable.Columns.Add("PARENT_COUNT", typeof(uint));
			dataTable.Columns.Add("DESCRIPTION", typeof(string));

			// Used only for the closing log message.
			var numberOfRecords = 0;
			while (!recordset.EOF) {
				++numberOfRecords;

				var dataRow = dataTable.NewRow();
				dataRow["CATALOG_NAME"] = recordset.Fields["CATALOG_NAME"].Value;
				dataRow["SCHEMA_NAME"] = recordset.Fields["SCHEMA_NAME"].Value;
				dataRow["CUBE_NAME"] = recordset.Fields["CUBE_NAME"].Value;
				dataRow["DIMENSION_UNIQUE_NAME"] = recordset.Fields["DIMENSION_UNIQUE_NAME"].Value;
				dataRow["HIERARCHY_UNIQUE_NAME"] = recordset.Fields["HIERARCHY_UNIQUE_NAME"].Value;
				dataRow["LEVEL_UNIQUE_NAME"] = recordset.Fields["LEVEL_UNIQUE_NAME"].Value;
				dataRow["LEVEL_NUMBER"] = recordset.Fields["LEVEL_NUMBER"].Value;
				dataRow["MEMBER_ORDINAL"] = recordset.Fields["MEMBER_ORDINAL"].Value;
				dataRow["MEMBER_NAME"] = recordset.Fields["MEMBER_NAME"].Value;
				dataRow["MEMBER_UNIQUE_NAME"] = recordset.Fields["MEMBER_UNIQUE_NAME"].Value;
				dataRow["MEMBER_TYPE"] = recordset.Fields["MEMBER_TYPE"].Value;
				dataRow["MEMBER_CAPTION"] = recordset.Fields["MEMBER_CAPTION"].Value;
				dataRow["CHILDREN_CARDINALITY"] = recordset.Fields["CHILDREN_CARDINALITY"].Value;
				dataRow["PARENT_LEVEL"] = recordset.Fields["PARENT_LEVEL"].Value;
				dataRow["PARENT_UNIQUE_NAME"] = recordset.Fields["PARENT_UNIQUE_NAME"].Value;
				dataRow["PARENT_COUNT"] = recordset.Fields["PARENT_COUNT"].Value;
				dataRow["DESCRIPTION"] = recordset.Fields["DESCRIPTION"].Value;

				dataTable.Rows.Add(dataRow);
				// Advancing after the copy is what lets the loop reach EOF; without it the first
				// record would be copied forever.
				recordset.MoveNext();
			}

			// Logs the record count together with the time since the logger was created.
			debugLogger?.LogWithDuration($"succeeded with {numberOfRecords} records.");
			return dataTable;
		}

		public static DataTable GetMemberChildrenSchemaTable(Connection adodbConnection, string catalogName, string naturalCubeName, string hierarchyUniqueName, string memberUniqueName) {
			DebugLogger debugLogger = null;
			// When memberUniqueName is empty, the seventh slot is 0 and the member and twelfth
			// slots are null. When it is set, the seventh slot is null, the ninth holds the name
			// and the twelfth is 1. For "" the array is {cat, null, cube, null, hier, null, 0,
			// null, null, null, null, null}. The (object) casts let each conditional unify an int
			// with null.
			var restrictions = new object[] { catalogName, null, naturalCubeName, null, hierarchyUniqueName, null, string.IsNullOrEmpty(memberUniqueName) ? (object)0 : null, null, string.IsNullOrEmpty(memberUniqueName) ? null : memberUniqueName, null, null, string.IsNullOrEmpty(memberUniqueName) ? null : (object)1 };
			if (Logger.IsDebugEnabled) {
				var debugText = $"Reading schema {SchemaEnum.adSchemaMembers}{ComposeRestrictionsDebugText(restrictions)} into table";
				debugLogger = new DebugLogger(LogContextString, debugText);
			}
			// From here on, the body repeats GetMembersSchemaTable; only the restriction array
			// differs.
			var recordset = adodbConnection.OpenSchema(SchemaEnum.adSchemaMembers, restrictions, Type.Missing);
			var dataTable = new DataTable(SchemaEnum.adSchemaMembers.ToString()) {
				Locale = CultureInfo.InvariantCulture
			};

			dataTable.Columns.Add("CATALOG_NAME", typeof(string));
			dataTable.Columns.Add("SCHEMA_NAME", typeof(string));
			dataTable.Columns.Add("CUBE_NAME", typeof(string));
			dataTable.Columns.Add("DIMENSION_UNIQUE_NAME", typeof(string));
			dataTable.Columns.Add("HIERARCHY_UNIQUE_NAME", typeof(string));
			dataTable.Columns.Add("LEVEL_UNIQUE_NAME", typeof(string));
			dataTable.Columns.Add("LEVEL_NUMBER", typeof(uint));
			dataTable.Columns.Add("MEMBER_ORDINAL", typeof(uint));
			dataTable.Columns.Add("MEMBER_NAME", typeof(string));
			dataTable.Columns.Add("MEMBER_UNIQUE_NAME", typeof(string));
			dataTable.Columns.Add("MEMBER_TYPE", typeof(int));
			dataTable.Columns.Add("MEMBER_CAPTION", typeof(string));
			dataTable.Columns.Add("CHILDREN_CARDINALITY", typeof(uint));
			dataTable.Columns.Add("PARENT_LEVEL", typeof(uint));
			dataTable.Columns.Add("PARENT_UNIQUE_NAME", typeof(string));
			dataTable.Columns.Add("PARENT_COUNT", typeof(uint));
			dataTable.Columns.Add("DESCRIPTION", typeof(string));

			var numberOfRecords = 0;
			while (!recordset.EOF) {
				++numberOfRecords;

				var dataRow = dataTable.NewRow();
				dataRow["CATALOG_NAME"] = recordset.Fields["CATALOG_NAME"].Value;
				dataRow["SCHEMA_NAME"] = recordset.Fields["SCHEMA_NAME"].Value;
				dataRow["CUBE_NAME"] = recordset.Fields["CUBE_NAME"].Value;
				dataRow["DIMENSION_UNIQUE_NAME"] = recordset.Fields["DIMENSION_UNIQUE_NAME"].Value;
				dataRow["HIERARCHY_UNIQUE_NAME"] = recordset.Fields["HIERARCHY_UNIQUE_NAME"].Value;
				dataRow["LEVEL_UNIQUE_NAME"] = recordset.Fields["LEVEL_UNIQUE_NAME"].Value;
				dataRow["LEVEL_NUMBER"] = recordset.Fields["LEVEL_NUMBER"].Value;
				dataRow["MEMBER_ORDINAL"] = recordset.Fields["MEMBER_ORDINAL"].Value;
				dataRow["MEMBER_NAME"] = recordset.Fields["MEMBER_NAME"].Value;
				dataRow["MEMBER_UNIQUE_NAME"] = recordset.Fields["MEMBER_UNIQUE_NAME"].Value;
				dataRow["MEMBER_TYPE"] = recordset.Fields["MEMBER_TYPE"].Value;
				dataRow["MEMBER_CAPTION"] = recordset.Fields["MEMBER_CAPTION"].Value;
				dataRow["CHILDREN_CARDINALITY"] = recordset.Fields["CHILDREN_CARDINALITY"].Value;
				dataRow["PARENT_LEVEL"] = recordset.Fields["PARENT_LEVEL"].Value;
				dataRow["PARENT_UNIQUE_NAME"] = recordset.Fields["PARENT_UNIQUE_NAME"].Value;
				dataRow["PARENT_COUNT"] = recordset.Fields["PARENT_COUNT"].Value;
				dataRow["DESCRIPTION"] = recordset.Fields["DESCRIPTION"].Value;

				dataTable.Rows.Add(dataRow);
				recordset.MoveNext();
			}

			debugLogger?.LogWithDuration($"succeeded with {numberOfRecords} records.");
			return dataTable;
		}

		public static DataTable GetHierarchyAllMemberSchemaTable(Connection adodbConnection, string catalogName, string naturalCubeName, string hierarchyUniqueName) {
			DebugLogger debugLogger = null;
			// Restricts the seventh slot to 0 and leaves every member slot null, so the read is
			// limited to the given hierarchy and that single value.
			var restrictions = new object[] { catalogName, null, naturalCubeName, null, hierarchyUniqueName, null, 0, null, null, null, null };
			if (Logger.IsDebugEnabled) {
				var debugText = $"Reading schema {SchemaEnum.adSchemaMembers}{ComposeRestrictionsDebugText(restrictions)} into table";
				debugLogger = new DebugLogger(LogContextString, debugText);
			}
			var recordset = adodbConnection.OpenSchema(SchemaEnum.adSchemaMembers, restrictions, Type.Missing);
			var dataTable = new DataTable(SchemaEnum.adSchemaMembers.ToString()) {
				Locale = CultureInfo.InvariantCulture
			};

			dataTable.Columns.Add("CATALOG_NAME", typeof(string));
			dataTable.Columns.Add("SCHEMA_NAME", typeof(string));
			dataTable.Columns.Add("CUBE_NAME", typeof(string));
			dataTable.Columns.Add("DIMENSION_UNIQUE_NAME", typeof(string));
			dataTable.Columns.Add("HIERARCHY_UNIQUE_NAME", typeof(string));
			dataTable.Columns.Add("LEVEL_UNIQUE_NAME", typeof(string));
			dataTable.Columns.Add("LEVEL_NUMBER", typeof(uint));
			dataTable.Columns.Add("MEMBER_ORDINAL", typeof(uint));
			dataTable.Columns.Add("MEMBER_NAME", typeof(string));
			dataTable.Columns.Add("MEMBER_UNIQUE_NAME", typeof(string));
			dataTable.Columns.Add("MEMBER_TYPE", typeof(int));
			dataTable.Columns.Add("MEMBER_CAPTION", typeof(string));
			dataTable.Columns.Add("CHILDREN_CARDINALITY", typeof(uint));
			dataTable.Columns.Add("PARENT_LEVEL", typeof(uint));
			dataTable.Columns.Add("PARENT_UNIQUE_NAME", typeof(string));
			dataTable.Columns.Add("PARENT_COUNT", typeof(uint));
			dataTable.Columns.Add("DESCRIPTION", typeof(string));

			var numberOfRecords = 0;
			while (!recordset.EOF) {
				++numberOfRecords;

				var dataRow = dataTable.NewRow();
				dataRow["CATALOG_NAME"] = recordset.Fields["CATALOG_NAME"].Value;
				dataRow["SCHEMA_NAME"] = recordset.Fields["SCHEMA_NAME"].Value;
				dataRow["CUBE_NAME"] = recordset.Fields["CUBE_NAME"].Value;
				dataRow["DIMENSION_UNIQUE_NAME"] = recordset.Fields["DIMENSION_UNIQUE_NAME"].Value;
				dataRow["HIERARCHY_UNIQUE_NAME"] = recordset.Fields["HIERARCHY_UNIQUE_NAME"].Value;
				dataRow["LEVEL_UNIQUE_NAME"] = recordset.Fields["LEVEL_UNIQUE_NAME"].Value;
				dataRow["LEVEL_NUMBER"] = recordset.Fields["LEVEL_NUMBER"].Value;
				dataRow["MEMBER_ORDINAL"] = recordset.Fields["MEMBER_ORDINAL"].Value;
				dataRow["MEMBER_NAME"] = recordset.Fields["MEMBER_NAME"].Value;
				dataRow["MEMBER_UNIQUE_NAME"] = recordset.Fields["MEMBER_UNIQUE_NAME"].Value;
				dataRow["MEMBER_TYPE"] = recordset.Fields["MEMBER_TYPE"].Value;
				dataRow["MEMBER_CAPTION"] = recordset.Fields["MEMBER_CAPTION"].Value;
				dataRow["CHILDREN_CARDINALITY"] = recordset.Fields["CHILDREN_CARDINALITY"].Value;
				dataRow["PARENT_LEVEL"] = recordset.Fields["PARENT_LEVEL"].Value;
				dataRow["PARENT_UNIQUE_NAME"] = recordset.Fields["PARENT_UNIQUE_NAME"].Value;
				dataRow["PARENT_COUNT"] = recordset.Fields["PARENT_COUNT"].Value;
				dataRow["DESCRIPTION"] = recordset.Fields["DESCRIPTION"].Value;

				dataTable.Rows.Add(dataRow);
				recordset.MoveNext();
			}

			debugLogger?.LogWithDuration($"succeeded with {numberOfRecords} records.");
			return dataTable;
		}

		/// <summary>
		/// The measure unique name goes in the fifth slot, after a null fourth slot.
		/// </summary>
		public static DataTable GetMeasuresSchemaTable(Connection adodbConnection, string catalogName, string naturalCubeName, string measureUniqueName) {
			return GetSchemaTable(adodbConnection, SchemaEnum.adSchemaMeasures, new object[] { catalogName, null, naturalCubeName, null, measureUniqueName }, null);
		}

		/// <summary>
		/// The table is named after the schema type and uses the invariant culture. Columns are not
		/// known up front: they come from the first record's fields, so an empty rowset returns a
		/// table with no columns and no rows.
		/// </summary>
		public static DataTable GetSchemaTable(Connection adodbConnection, SchemaEnum schemaType, object[] restrictions, Guid? schemaGuid) {
			DebugLogger debugLogger = null;
			var dataTable = new DataTable(schemaType.ToString()) { Locale = CultureInfo.InvariantCulture };

			if (Logger.IsDebugEnabled) {
				var debugText = $"Reading schema {schemaType}{ComposeRestrictionsDebugText(restrictions)} into table";
				debugLogger = new DebugLogger(LogContextString, debugText);
			}

			ProcessSchema(adodbConnection, schemaType, restrictions, schemaGuid, (recordset) => {
				// An empty Rows collection marks the first record, because every call adds a row.
				// Adding the columns a second time would throw on duplicate names.
				if (dataTable.Rows.Count == 0) {
					foreach (Field field in recordset.Fields)
						dataTable.Columns.Add(field.Name, GetAdodbFieldType(field));
				}

				var dataRow = dataTable.NewRow();

				foreach (Field field in recordset.Fields)
					dataRow[field.Name] = field.Value;

				dataTable.Rows.Add(dataRow);
				// Returning true counts every record as selected in ProcessSchema's log line.
				return true;
			});

			// ProcessSchema has already logged the counts; this adds only a success entry for the
			// table build.
			debugLogger?.LogSuccess();

			return dataTable;
		}

		/// <summary>
		/// Calls processRecord once per record while the recordset is positioned on it. The return
		/// value only feeds the selected count: iteration never stops early. A callback that moved
		/// the cursor itself would make the loop skip records.
		/// </summary>
		public static void ProcessSchema(Connection adodbConnection, SchemaEnum schemaType, object[] restrictions, Guid? schemaGuid, Func<Recordset, bool> processRecord) {
			DebugLogger debugLogger = null;

			if (Logger.IsDebugEnabled) {
				var debugText = $"Reading and processing ADODB.Schema {schemaType}{ComposeRestrictionsDebugText(restrictions)}";
				debugLogger = new DebugLogger(LogContextString, debugText);
			}

			Recordset recordset;
			// The "B" format gives the GUID as hyphenated hex in braces, and that text is passed
			// as the schema ID. Without a GUID, Type.Missing omits the optional argument.
			if (schemaGuid.HasValue) {
				var guidText = schemaGuid.Value.ToString("B", CultureInfo.InvariantCulture);
				recordset = adodbConnection.OpenSchema(schemaType, restrictions, guidText);
			} else
				recordset = adodbConnection.OpenSchema(schemaType, restrictions, Type.Missing);

			// Actual counts every record visited; selected counts those for which the callback
			// returned true.
			var actualRecords = 0;
			var selectedRecords = 0;
			while (!recordset.EOF) {
				++actualRecords;

				if (processRecord(recordset))
					++selectedRecords;

				recordset.MoveNext();
			}

			debugLogger?.LogWithDuration($"succeeded with {actualRecords} actual and {selectedRecords} selected records.");
		}

		/// <summary>
		/// Decides the DataColumn type for each field in GetSchemaTable. Both signed and unsigned
		/// 64-bit map to Int64, and all floating, decimal and numeric kinds map to double. The
		/// smaller signed and unsigned integers, including unsigned 32-bit, map to int. Every other
		/// ADODB type, such as currency or binary, falls to string.
		/// </summary>
		public static Type GetAdodbFieldType(Field field) {
			switch (field.Type) {
			case DataTypeEnum.adBigInt:
			case DataTypeEnum.adUnsignedBigInt:
				return typeof(Int64);
			case DataTypeEnum.adBoolean:
				return typeof(Boolean);
			case DataTypeEnum.adDate:
			case DataTypeEnum.adDBDate:
				return typeof(DateTime);
			case DataTypeEnum.adSingle:
			case DataTypeEnum.adDouble:
			case DataTypeEnum.adDecimal:
			case DataTypeEnum.adNumeric:
			case DataTypeEnum.adVarNumeric:
				return typeof(double);
			case DataTypeEnum.adGUID:
				return typeof(Guid);
			case DataTypeEnum.adSmallInt:
			case DataTypeEnum.adInteger:
			case DataTypeEnum.adTinyInt:
			case DataTypeEnum.adUnsignedTinyInt:
			case DataTypeEnum.adUnsignedSmallInt:
			case DataTypeEnum.adUnsignedInt:
				return typeof(int);
			default:
				return typeof(string);
			}
		}
	}
}
