/*
 * Builds and caches table metadata for database information views (OLAP and CALC views that have a
 * cube mapping) and registers them in an adapter schema description. Instances are pooled per
 * adapter, credentials, client information and query hints through Acquire, so the cube and view
 * dictionaries filled by the first listing are reused by later calls on the same instance.
 * ListInformationViews fills both dictionaries. LoadMetadata then reads them to describe one
 * table, adding its columns from LoadColumns, then its hierarchies and variables. Populate lists
 * and loads lazily when the dictionaries are still empty, then records every known view in the
 * adapter schema info.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Globalization;
using System.Linq;
using System.Threading;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Formats.Sbdf;

namespace Elteno.Dxp.Data.Adapters.Hana
{
	using DataRow = System.Data.DataRow;

	using Elteno.Dxp.Data.Adapters.Internals.Common;
	using log4net;

	/// <summary>
	/// Holds two name-keyed caches shared by all public methods; both being empty is the signal
	/// that the views have not been listed yet on this instance.
	/// </summary>
	internal sealed class InformationViewsMetadataLoader : MetadataLoaderBase
	{
		/// <summary>
		/// Private, so instances are created only by Acquire, which also registers them in the
		/// pool; the hints are kept for the view listing query.
		/// </summary>
		private InformationViewsMetadataLoader(string metadataQueryHints) : base(null)
		{
			this.MetadataQueryHints = metadataQueryHints;
		}

		public string MetadataQueryHints { get; }

		/// <summary>
		/// Namespaces pool keys with the full type name so entries of this loader do not collide
		/// with keys built for other loader types.
		/// </summary>
		private static readonly string CacheKeyPrefix = typeof(InformationViewsMetadataLoader).FullName;

		private static readonly ILog Logger = LogManager.GetLogger(typeof(InformationViewsMetadataLoader));

		/// <summary>
		/// Cube mappings keyed by the invariant schema-qualified view name; LoadCubeMappings fills
		/// it, and only views with an entry here are treated as information views.
		/// </summary>
		private readonly Dictionary<string, CubeInformation> cubes = new Dictionary<string, CubeInformation>();

		/// <summary>
		/// View details keyed by the same schema-qualified name as the cubes dictionary, so one
		/// name looks up both; filled only by ListInformationViews.
		/// </summary>
		private readonly Dictionary<string, ViewInformation> informationViews = new Dictionary<string, ViewInformation>();

		/// <summary>
		/// One row of the view listing, kept so LoadMetadata and Populate can read schema, view
		/// name, view type, column-view flag and comments without querying again.
		/// </summary>
		private class ViewInformation
		{
			internal ViewInformation(string viewName, string schemaName, bool isColumnView, string viewType, string description)
			{
				this.ViewName = viewName;
				this.SchemaName = schemaName;
				this.IsColumnView = isColumnView;
				this.ViewType = viewType;
				this.Description = description;
			}

			internal string ViewName { get; }

			internal string SchemaName { get; }

			internal bool IsColumnView { get; }

			internal string ViewType { get; }

			internal string Description { get; }
		}

		/// <summary>
		/// Returns the pooled loader for this combination of adapter, client information,
		/// credentials and hints, or creates, pools and returns a new one; callers get back the
		/// same cached dictionaries for an identical key.
		/// </summary>
		public static InformationViewsMetadataLoader Acquire(HanaAdapter adapter, string metadataQueryHints, IClientInformationService productInformation, AdapterCredentialsValue credentials)
		{
			var cacheKey = MetadataLoadersPool.CreateKey(CacheKeyPrefix, adapter, productInformation, credentials, metadataQueryHints);
			// A pool hit returns the existing instance, including whatever cubes and views it has
			// already cached.
			if (MetadataLoadersPool.Find(cacheKey) is InformationViewsMetadataLoader result)
			{
				return result;
			}

			// A new loader starts with empty caches, so its first LoadMetadata or Populate call
			// triggers a listing.
			var informationViewsMetadataLoader = new InformationViewsMetadataLoader(metadataQueryHints);

			MetadataLoadersPool.Add(cacheKey, informationViewsMetadataLoader);

			return informationViewsMetadataLoader;
		}

		/// <summary>
		/// Hands this instance back to the pool through MetadataLoadersPool.Idle, keeping it
		/// available for later Acquire calls with the same key.
		/// </summary>
		public void Idle()
		{
			MetadataLoadersPool.Idle(this);
		}

		/// <summary>
		/// Takes this instance out of the pool through MetadataLoadersPool.Remove, so its cached
		/// dictionaries are no longer handed out.
		/// </summary>
		public void Remove()
		{
			MetadataLoadersPool.Remove(this);
		}

		/// <summary>
		/// Lists valid OLAP and CALC views and returns those that also have a cube mapping. As a
		/// side effect it refreshes both caches, and later LoadMetadata and Populate calls depend
		/// on them.
		/// </summary>
		public void ListInformationViews(OdbcConnection connection, CancellationToken cancellationToken,
			out ICollection<TableIdentifier> availableViews)
		{
			var rootMessageId = Guid.NewGuid();
			// Cube mappings must be loaded first, because the loop below uses the cubes dictionary
			// to decide which views qualify.
			LoadCubeMappings(connection, cubes, rootMessageId, Logger, cancellationToken);

			const string viewQuery = "SELECT SCHEMA_NAME, VIEW_NAME, VIEW_TYPE, IS_COLUMN_VIEW, COMMENTS " +
			                         "FROM VIEWS WHERE VIEW_TYPE IN ('OLAP', 'CALC') AND IS_VALID = 'TRUE'";
			// Only this listing query receives the metadata query hints; the other queries in the
			// file are run without them.
			var views = ExecuteQuery(viewQuery, connection, rootMessageId, Logger, cancellationToken, MetadataQueryHints);

			availableViews = new List<TableIdentifier>();
			foreach (DataRow row in views.Rows)
			{
				var viewTypeValue = ToStringValue(row["VIEW_TYPE"]);
				var schemaNameValue = ToStringValue(row["SCHEMA_NAME"]);
				var viewNameValue = ToStringValue(row["VIEW_NAME"]);

				// Builds the same invariant unique name that keys the cubes dictionary, so the
				// lookup below matches a view to its cube.
				var name = CommonMethods.CreateInvariantUniqueName(schemaNameValue, viewNameValue);
				// Views without a cube mapping are skipped entirely: they are neither returned nor
				// cached.
				if (cubes.ContainsKey(name))
				{
					var properties = new Dictionary<string, string>
					{
						{ HanaTableType, viewTypeValue }
					};

					// Hints for UI clients that this table is an information view
					availableViews.Add(new TableIdentifier(name, viewNameValue, schemaNameValue, properties));

					// A null or DBNull flag counts as false; otherwise the value is cast to
					// string, trimmed and compared to TRUE ignoring case, so " true " yields true.
					var informationViewsMetadata = row["IS_COLUMN_VIEW"];
					var isColumnView = informationViewsMetadata != null && !(informationViewsMetadata is DBNull) &&
									   ((string)informationViewsMetadata).Trim().Equals("TRUE",
										   StringComparison.OrdinalIgnoreCase);
					var descriptionValue = ToStringValue(row["COMMENTS"]);

					// The indexer assignment overwrites an earlier entry with the same name
					// instead of throwing.
					informationViews[name] = new ViewInformation(viewNameValue, schemaNameValue, isColumnView, viewTypeValue, descriptionValue);
				}
			}
		}

		/// <summary>
		/// Adds one table to dataSchema with table-level attributes, then columns, hierarchies and
		/// variables. The table must be an information view known to this loader, because the two
		/// dictionary lookups throw KeyNotFoundException for any other name.
		/// </summary>
		public void LoadMetadata(OdbcConnection connection, TableIdentifier table, bool useDisplayNames, bool allowBimcPropertiesUsage, MutableDataSchema dataSchema, CancellationToken cancellationToken)
		{
			var rootMessageId = Guid.NewGuid();

			// Lists the views lazily when this instance has no cached data yet; the listed
			// identifiers are discarded, since only the filled caches are needed.
			if (cubes.Count == 0 && informationViews.Count == 0)
			{
				ListInformationViews(connection, cancellationToken, out _);
			}

			var cubeInformation = cubes[table.Name];
			var viewInformation = informationViews[table.Name];

			var tableSchema = dataSchema.AddTable(table.Name, table.DisplayName);
			tableSchema.Attributes.Add("Group", table.DisplayGroup);
			// These two markers are written as fixed values for every table loaded here,
			// independent of the view.
			tableSchema.Attributes.Add("SCHEMA_VERSION", "2.0");
			tableSchema.Attributes.Add("METADATA_GEN", "SQL");

			// The listing query already restricts views to OLAP and CALC; the check is made on the
			// upper-cased type, so a lower-case value still sets the analytic-view capabilities.
			var viewTypeValue = viewInformation.ViewType.ToUpperInvariant();
			if (viewTypeValue == "CALC" || viewTypeValue == "OLAP")
			{
				// Inform application of capabilities of the table
				tableSchema.Attributes.Add("IsAnalyticView", "TRUE");
				tableSchema.Attributes.Add("SupportsPrimaryKey", "FALSE");
			}

			// The cube description takes precedence; the view comments are used only when the cube
			// description is null or empty.
			var descriptionValue = string.IsNullOrEmpty(cubeInformation.Description)
				? viewInformation.Description
				: cubeInformation.Description;

			// With display names on, a non-blank description replaces the table display name;
			// otherwise the identifier's display name from AddTable stays.
			if (useDisplayNames && !string.IsNullOrWhiteSpace(descriptionValue))
			{
				tableSchema.DisplayName = descriptionValue;
			}

			tableSchema.Attributes.Add("CUBE_NAME", cubeInformation.CubeName);
			tableSchema.Attributes.Add("CATALOG_NAME", cubeInformation.CatalogName);
			tableSchema.Attributes.Add("SCHEMA_NAME", cubeInformation.SchemaName);
			tableSchema.Attributes.Add("VIEW_NAME", cubeInformation.ViewName);
			tableSchema.Attributes.Add("IS_COLUMN_VIEW", viewInformation.IsColumnView ? "TRUE" : "FALSE");
			tableSchema.Attributes.Add(HanaTableType, viewInformation.ViewType);
			tableSchema.Attributes.Add("DESCRIPTION", descriptionValue);
			tableSchema.Attributes.Add("LAST_SCHEMA_UPDATE", cubeInformation.LastSchemaUpdate);
			tableSchema.Attributes.Add("LAST_DATA_UPDATE", cubeInformation.LastDataUpdate);

			// Columns must be loaded before hierarchies, because LoadHierarchies looks level
			// columns up by name in the returned dictionary.
			var columns = LoadColumns(connection, table, cubeInformation, viewInformation, useDisplayNames,
				allowBimcPropertiesUsage,
				tableSchema, rootMessageId, cancellationToken);
			LoadHierarchies(connection, cubeInformation, viewInformation, useDisplayNames, columns, tableSchema, rootMessageId, cancellationToken);
			// Variables are looked up by catalog, schema and cube name taken from the cube
			// mapping, not from the view.
			LoadVariables(connection, table, cubeInformation.CatalogName, cubeInformation.SchemaName, cubeInformation.CubeName, tableSchema, rootMessageId, Logger, cancellationToken);
		}

		/// <summary>
		/// Registers each table of dataSchema that has a cube mapping in metadata, with its schema
		/// and view mapping and its variables. If the caches are empty, it first opens its own
		/// connection and lists and loads all tables so that those caches are filled.
		/// </summary>
		public bool Populate(HanaAdapterSchemaInfo metadata, DataSchema dataSchema, string connectionString, int? connectionTimeout, bool useDisplayNames,
			bool allowBimcPropertiesUsage, CancellationToken cancellationToken)
		{
			// The connection is opened only when nothing is cached, and it is disposed at the end
			// of the using block, before the registration loop runs.
			if (cubes.Count == 0 && informationViews.Count == 0)
			{
				using (var connection = new OdbcConnection(connectionString))
				{
					if (connectionTimeout != null)
					{
						// A null timeout leaves the driver's default connection timeout unchanged.
						connection.ConnectionTimeout = (int)connectionTimeout;
					}
					connection.Open();

					ListInformationViews(connection, cancellationToken, out var availableViews);

					var mutableDataSchema = new MutableDataSchema();
					// ToDictionary throws ArgumentException if two listed views share a name,
					// since the name is used as the key.
					var tableIdentifiers = availableViews.ToDictionary(ti => ti.Name);

					foreach (var t in dataSchema.Tables)
					{
						// Every table in dataSchema must be among the listed views; a table that
						// is not throws KeyNotFoundException here.
						var tableIdentifier = tableIdentifiers[t.Name];
						LoadMetadata(connection, tableIdentifier, useDisplayNames, allowBimcPropertiesUsage, mutableDataSchema, cancellationToken);
					}
				}
			}

			// This loop runs whether or not the block above did, reading only the cached
			// dictionaries.
			foreach (var t in dataSchema.Tables)
			{
				var name = t.Name;
				// Tables without a cube mapping are left out of metadata without any error.
				if (cubes.ContainsKey(name))
				{
					var view = informationViews[name];
					var informationViewMetadata = new HanaInformationViewMetadata(name);
					metadata.Add(informationViewMetadata);
					metadata.AddMapping(name, view.SchemaName, view.ViewName);

					AddVariables(name, informationViewMetadata);
				}
			}

			// Returns true whenever it completes; failures surface as exceptions rather than as
			// false.
			return true;
		}

		/// <summary>
		/// Doubles each single quote so the value can sit inside a quoted SQL literal, for example
		/// ab'c becomes ab''c; null stays null.
		/// </summary>
		private static string EscapeSqlLiteral(string value)
		{
			return value?.ReplaceOrdinal("'", "''");
		}

		/// <summary>
		/// Reads the view's columns and adds each supported one to tableSchema, marking measures
		/// and their default aggregation and setting display names. It can then drop columns that
		/// BIMC_PROPERTIES does not list, and it returns the kept columns keyed by column name.
		/// </summary>
		private static IDictionary<string, MutableDataColumnSchema> LoadColumns(OdbcConnection connection,
			TableIdentifier table,
			CubeInformation cubeInformation, ViewInformation viewInformation,
			bool useDisplayNames, bool useBimcProperties,
			MutableDataTableSchema tableSchema,
			Guid identifier, CancellationToken cancellationToken)
		{
			var result = new Dictionary<string, MutableDataColumnSchema>();

			var viewName = viewInformation.ViewName;
			var schemaName = viewInformation.SchemaName;
			var catalogName = cubeInformation.CatalogName;
			var cubeName = cubeInformation.CubeName;
			// The SQL text is loaded from a resource; its placeholders are filled in this order:
			// {0} schema, {1} view, {2} catalog, {3} cube.
			var sqlQuery = CommonMethods.LoadResource("GetInformationViewColumns.sql", Logger);

			var columnInfo = ExecuteQuery(
				string.Format(CultureInfo.InvariantCulture, sqlQuery, schemaName, viewName, catalogName, cubeName), connection, identifier, Logger, cancellationToken);

			// Materialised once, so the precision-or-length choice below checks against the same
			// list for every column.
			var numericDataTypes = DataValueType.NumericTypes.ToList();
			var columnNames = new SortedSet<string>();
			var columnNamesForSql = new List<string>();
			foreach (DataRow row in columnInfo.Rows)
			{
				var columnName = ToStringValue(row["COLUMN_NAME"]);
				// A name already present in tableSchema is skipped with a warning, so the first
				// occurrence wins.
				if (tableSchema.Columns.Contains(columnName))
				{
					Logger.Warn(string.Format(CultureInfo.InvariantCulture,
						"A column with the name {0} already exists in tableSchema {1}. Discarding this column.",
						columnName, table.Name));
					continue;
				}
				// The name is recorded here, before the type check, so columns later discarded for
				// an unsupported type still appear in the sorted set and in the BIMC IN list.
				columnNames.Add(columnName);
				// Quotes each name as a SQL literal with embedded quotes doubled, for example Q'ty
				// becomes 'Q''ty', ready for the comma-joined IN list.
				var colNameForSql = "'" + columnName.ReplaceOrdinal("'", "''") + "'";
				columnNamesForSql.Add(colNameForSql);

				var measureName = ToStringValue(row["MEASURE_NAME"]);
				var keyFigureName = ToStringValue(row["KEY_FIGURE_NAME"]);
				var dataTypeValue = ToStringValue(row["DATA_TYPE_NAME"]);
				var lengthValue = ToNullableInt32(row["LENGTH"]);
				var scaleValue = ToNullableInt32(row["SCALE"]);

				// Missing length or scale is passed as 0 through GetValueOrDefault, while the
				// nullable originals still decide below whether the external scale and precision
				// attributes are written.
				var columnValueType = CommonMethods.CreateDataValueType(dataTypeValue, lengthValue.GetValueOrDefault(),
					scaleValue.GetValueOrDefault());
				// A null type means the database type is not supported; the column is dropped, and
				// a message is logged only at debug level.
				if (columnValueType == null)
				{
					if (Logger.IsDebugEnabled)
					{
						Logger.DebugFormat(CultureInfo.InvariantCulture,
							"Column [{0}].[{1}] has unsupported Hana type {2}. Discarding column.",
							table.Name, columnName, dataTypeValue);
					}
					continue;
				}

				var mutableDataColumnSchema = tableSchema.AddColumn(columnName, columnValueType);

				// A column is considered to represent a measure if MEASURE_NAME or KEY_FIGURE_NAME is available.
				if (!string.IsNullOrEmpty(measureName) || !string.IsNullOrEmpty(keyFigureName))
				{
					// The column is a Measure not Dimension
					mutableDataColumnSchema.Attributes.Add("EltenoCubeEntityType", "Measure");
					// Measures are marked as not supporting on-demand filtering.
					mutableDataColumnSchema.Attributes.Add("SupportsDataOnDemandFilter", bool.FalseString);

					var expressionValue = ToStringValue(row["EXPRESSION"]);
					mutableDataColumnSchema.Attributes.Add("EXPRESSION", expressionValue);

					mutableDataColumnSchema.Attributes.Add("UNIT_CONVERSION_NAME", ToStringValue(row["UNIT_CONVERSION_NAME"]));
					mutableDataColumnSchema.Attributes.Add("MEASURE_UNITS", ToStringValue(row["MEASURE_UNITS"]));
					mutableDataColumnSchema.Attributes.Add("UNIT_TYPE", ToStringValue(row["UNIT_TYPE"]));

					var isMeasureAggregatableValue = ToNullableInt32(row["MEASURE_AGGREGATABLE"]);
					if (isMeasureAggregatableValue.HasValue)
					{
						// MEASURE_AGGREGATABLE could be:  0=NONE, 1=DIMENSION, 2=HIERARCHY_LEVEL, 3=DIMENSION_AND_HIERARCHY_LEVEL
						mutableDataColumnSchema.Attributes.Add("MEASURE_AGGREGATABLE", isMeasureAggregatableValue.Value.ToString(CultureInfo.InvariantCulture));
					}

					// Both values are stored: MEASURE_AGGREGATOR as a number when present, and
					// DEFAULT_AGGREGATION_TYPE as text even when it is empty.
					var defaultAggregationValue = ToNullableInt32(row["MEASURE_AGGREGATOR"]);
					var defaultAggregationTypeValue = ToStringValue(row["DEFAULT_AGGREGATION_TYPE"]);
					mutableDataColumnSchema.Attributes.Add("DEFAULT_AGGREGATION_TYPE", defaultAggregationTypeValue);
					if (defaultAggregationValue.HasValue)
					{
						// Store the Hana measure aggregation
						mutableDataColumnSchema.Attributes.Add("MEASURE_AGGREGATOR", defaultAggregationValue.Value.ToString(CultureInfo.InvariantCulture));

						string defaultAggregationType;
						// Maps the numeric aggregator to an aggregation name. For formula,
						// no-aggregation, not-defined and unknown codes it falls back to
						// DEFAULT_AGGREGATION_TYPE; when that is blank the result is SUM for
						// formula and an empty string otherwise.
						switch (defaultAggregationValue)
						{
							case (int)AggregationType.SUM:
								defaultAggregationType = "SUM";
								break;
							case (int)AggregationType.COUNT:
								defaultAggregationType = "COUNT";
								break;
							case (int)AggregationType.MIN:
								defaultAggregationType = "MIN";
								break;
							case (int)AggregationType.MAX:
								defaultAggregationType = "MAX";
								break;
							case (int)AggregationType.AVERAGE:
								defaultAggregationType = "AVG";
								break;
							case (int)AggregationType.VARIANCE:
								defaultAggregationType = "VAR";
								break;
							case (int)AggregationType.FORMULA:
								if (string.IsNullOrWhiteSpace(defaultAggregationTypeValue))
								{
									defaultAggregationType = "SUM";
									Logger.Warn("The measure is derived (MeasureAggregator=" + defaultAggregationValue + "). No default aggregation type exists. Assumes SUM");
								}
								else
								{
									defaultAggregationType = defaultAggregationTypeValue;
									Logger.Warn("The measure is derived (MeasureAggregator=" + defaultAggregationValue + "). Using " + defaultAggregationType);
								}
								break;
							case (int)AggregationType.NO_AGGREGATION:
							case (int)AggregationType.NOT_DEFINED:
								if (string.IsNullOrWhiteSpace(defaultAggregationTypeValue))
								{
									defaultAggregationType = string.Empty;
									Logger.Error("The measure is either calculated or unknown (MeasureAggregator=" + defaultAggregationValue + "). No default aggregation type exists");
								}
								else
								{
									defaultAggregationType = defaultAggregationTypeValue;
									Logger.Warn("The measure is either calculated or unknown (MeasureAggregator=" + defaultAggregationValue + "). Using " + defaultAggregationType);
								}
								break;
							default:
								if (string.IsNullOrWhiteSpace(defaultAggregationTypeValue))
								{
									defaultAggregationType = string.Empty;
									Logger.Error("Unknown MeasureAggregator " + defaultAggregationValue + "). No default aggregation type exists");
								}
								else
								{
									defaultAggregationType = defaultAggregationTypeValue;
									Logger.Error("Unknown MeasureAggregator " + defaultAggregationValue + "). Using " + defaultAggregationType);
								}
								break;
						}

						// A COUNT default turns the column into Long with external type BIGINT and
						// clears length and scale. For example, a DECIMAL(15,2) counted measure
						// then gets no ExternalScale or ExternalPrecision attributes.
						if (defaultAggregationType.Equals("COUNT", StringComparison.OrdinalIgnoreCase))
						{
							mutableDataColumnSchema.ValueType = DataValueType.Long;
							dataTypeValue = "BIGINT";
							lengthValue = scaleValue = null;
						}

						// An empty string is still written as the default aggregation function
						// when no aggregation could be derived.
						mutableDataColumnSchema.Attributes.Add("EltenoDefaultAggregationFunction", defaultAggregationType);
					}
					else
					{
						// With no aggregator code, the textual default is used directly when
						// present, including the same COUNT conversion; when both are blank, only
						// an error is logged and no default function attribute is added.
						if (string.IsNullOrWhiteSpace(defaultAggregationTypeValue))
						{
							Logger.Error("Uanble to derive deafult aggregation for column " + mutableDataColumnSchema.Name +": MEASURE_AGGREGATOR and DEFAULT_AGGREGATION_TYPE are undefined");
						}
						else
						{
							Logger.Warn("MEASURE_AGGREGATOR is undefined for " + mutableDataColumnSchema.Name + ": Using DEFAULT_AGGREGATION TYPE which is " + defaultAggregationTypeValue);
							mutableDataColumnSchema.Attributes.Add("EltenoDefaultAggregationFunction", defaultAggregationTypeValue);
							if (defaultAggregationTypeValue.Equals("COUNT", StringComparison.OrdinalIgnoreCase))
							{
								mutableDataColumnSchema.ValueType = DataValueType.Long;
								dataTypeValue = "BIGINT";
								lengthValue = scaleValue = null;
							}
						}
					}
				}

				// BEGIN: To handle both dates and number - the transformation layer need these informations
				mutableDataColumnSchema.Attributes.Add("ExternalDataType", dataTypeValue);

				// Scale is the number of decimal places
				if (scaleValue != null)
				{
					mutableDataColumnSchema.Attributes.Add("ExternalScale", scaleValue.Value.ToString(CultureInfo.InvariantCulture));
				}

				// Length or precision
				if (lengthValue != null)
				{
					// Numeric value types get the length as ExternalPrecision and all others as
					// Length; for example, a length of 40 on a text type is written as Length 40.
					mutableDataColumnSchema.Attributes.Add(numericDataTypes.Contains(columnValueType) ? "ExternalPrecision" : "Length", lengthValue.Value.ToString(CultureInfo.InvariantCulture));
				}
				// END: To handle both date and number

				var commentsValue = ToStringValue(row["COMMENTS"]);
				// The raw comments are stored before the display-name fallback below changes
				// commentsValue.
				mutableDataColumnSchema.Attributes.Add("COMMENTS", commentsValue);

				if (useDisplayNames)
				{
					// The display name falls back from COMMENTS to COL_DESCRIPTION to
					// KF_DESCRIPTION, taking the first non-blank one; if all three are blank, the
					// name set by AddColumn stays.
					if (string.IsNullOrWhiteSpace(commentsValue))
					{
						commentsValue = ToStringValue(row["COL_DESCRIPTION"]);
					}
					if (string.IsNullOrWhiteSpace(commentsValue))
					{
						commentsValue = ToStringValue(row["KF_DESCRIPTION"]);
					}

					if (!string.IsNullOrWhiteSpace(commentsValue))
					{
						mutableDataColumnSchema.DisplayName = commentsValue;
					}
				}

				// Only columns that passed the duplicate and type checks are returned, keyed by
				// their column name.
				result[columnName] = mutableDataColumnSchema;
			}

			if (useBimcProperties)
			{
				//Filter out columns created by composite attributes from BimcProperties filtering as BIMC_PROPERTIES does not provide metadata information about them
				var columnNamesString = string.Join(",", columnNamesForSql);
				// The catalog, schema and cube literals are escaped, and the column list is the
				// pre-quoted list built above.
				var bimcQuery = string.Format(CultureInfo.InvariantCulture,
					"SELECT DISTINCT COLUMN_NAME FROM _SYS_BI.BIMC_PROPERTIES WHERE CATALOG_NAME='{0}' AND SCHEMA_NAME='{1}' AND CUBE_NAME='{2}' AND COLUMN_NAME IN ({3})", EscapeSqlLiteral(catalogName), EscapeSqlLiteral(schemaName), EscapeSqlLiteral(cubeName), columnNamesString);
				var bimcProperties = ExecuteQuery(bimcQuery,
					connection, identifier, Logger, cancellationToken);
				var bimcColumnNames = new SortedSet<string>();
				foreach (DataRow row in bimcProperties.Rows)
				{
					bimcColumnNames.Add(ToStringValue(row["COLUMN_NAME"]));
				}

				// only apply this filtering if bimcColumnNames is not empty as such result indicates a problem with the BIMC_PROPERTIES view that we can't overcome
				if (bimcColumnNames.Count > 0)
				{
					// Removes from both the result and tableSchema every recorded name that
					// BIMC_PROPERTIES did not return. For example, with recorded A, B, C and BIMC
					// returning A and C, column B is dropped.
					var diff = columnNames.Except(bimcColumnNames);
					foreach (var columnName in diff)
					{
						result.Remove(columnName);
						tableSchema.Columns.Remove(columnName);
					}
				}

				// Load column display names from BIMC_PROPERTIES
				if (useDisplayNames)
				{
					// BIMC display names fill only columns whose display name is still blank, so
					// names taken from the comments keep priority.
					var displayNames = LoadBimcPropertiesColumnDisplayNames(connection, catalogName, schemaName, cubeName, identifier, Logger, cancellationToken);

					foreach (var column in result)
					{
						if (displayNames.TryGetValue(column.Key, out var displayName) && string.IsNullOrWhiteSpace(column.Value.DisplayName))
						{
							column.Value.DisplayName = displayName;
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Immutable snapshot of one hierarchy row read in the fallback path, captured before the
		/// level loop reuses the row variables.
		/// </summary>
		private class HierarchyInformation
		{
			internal HierarchyInformation(string catalogName, string schemaName, string hierarchyName, int hierarchyId,
				string caption, string hierarchyUniqueName, string dimensionUniqueName, string defaultMember, long cardinality,
				string description)
			{
				this.CatalogName = catalogName;
				this.SchemaName = schemaName;
				this.HierarchyName = hierarchyName;
				this.HierarchyId = hierarchyId;
				this.Caption = caption;
				this.HierarchyUniqueName = hierarchyUniqueName;
				this.DimensionUniqueName = dimensionUniqueName;
				this.DefaultMember = defaultMember;
				this.Cardinality = cardinality;
				this.Description = description;
			}

			internal string CatalogName { get; }

			internal string SchemaName { get; }

			internal string HierarchyName { get; }

			internal int HierarchyId { get; }

			internal string Caption { get; }

			internal string HierarchyUniqueName { get; }

			internal string DimensionUniqueName { get; }

			internal string DefaultMember { get; }

			internal long Cardinality { get; }

			internal string Description { get; }
		}

		/// <summary>
		/// One level row of a hierarchy; LevelNumber 0 marks the key attribute, and ColumnName
		/// links the level to a loaded column.
		/// </summary>
		private class LevelInformation
		{
			internal LevelInformation(int levelNumber, string columnName, string levelName, string caption, string levelUniqueName,
				string hierarchyUniqueName, long cardinality, string description)
			{
				this.LevelNumber = levelNumber;
				this.ColumnName = columnName;
				this.LevelName = levelName;
				this.Caption = caption;
				this.LevelUniqueName = levelUniqueName;
				this.HierarchyUniqueName = hierarchyUniqueName;
				this.Cardinality = cardinality;
				this.Description = description;
			}

			internal int LevelNumber { get; }

			internal string ColumnName { get; }

			internal string LevelName { get; }

			internal string Caption { get; }

			internal string LevelUniqueName { get; }

			internal string HierarchyUniqueName { get; }

			internal long Cardinality { get; }

			internal string Description { get; }
		}

		/// <summary>
		/// Orders levels by ascending LevelNumber, with null treated as -1. For example, levels 2
		/// and 1 give 2 - 1 = 1, so level 1 sorts first; two levels with equal numbers compare as
		/// 0, and a SortedSet then keeps only the first one.
		/// </summary>
		private class LevelNumberComparer : IComparer<LevelInformation>
		{
			public int Compare(LevelInformation x, LevelInformation y)
			{
				return (x?.LevelNumber ?? -1) - (y?.LevelNumber ?? -1);
			}
		}

		/// <summary>
		/// Tries the base-class hierarchy loading first and switches to the BIMC_PROPERTIES
		/// fallback when that attempt throws an OdbcException.
		/// </summary>
		private static void LoadHierarchies(OdbcConnection connection,
			CubeInformation cubeInformation, ViewInformation viewInformation,
			bool useDisplayNames,
			IDictionary<string, MutableDataColumnSchema> columns,
			MutableDataTableSchema tableSchema,
			Guid identifier, CancellationToken cancellationToken)
		{
			var schemaName = viewInformation.SchemaName;
			var catalogName = cubeInformation.CatalogName;
			var cubeName = cubeInformation.CubeName;

			try
			{
				LoadHierarchies(connection, catalogName, schemaName, cubeName, useDisplayNames, columns, tableSchema, identifier, Logger, cancellationToken);
			}
			catch (OdbcException e)
			{
				// The server version is fetched only when debug logging is enabled, so a normal
				// fallback costs no extra query.
				if (Logger.IsDebugEnabled)
				{
					// Just get the server version for dubug information
					var serverVersion = GetDatabaseVersion(connection, Logger, identifier, cancellationToken);
					var message = string.Format(CultureInfo.InvariantCulture, "There were problems accessing _SYS_BI.BIMC_SOURCES. Trying the fallback solution. Could the system be old? ({0})", serverVersion);
					Logger.Debug(message, e);
				}

				// The _SYS_BI.BIMC_SOURCES is not accessible in the system.
				// Run the fallback sql queries
				LoadHierarchiesFallback(connection, cubeInformation, viewInformation, useDisplayNames, columns, tableSchema, identifier, cancellationToken);
			}
		}

		/// <summary>
		/// Builds hierarchies from BIMC_PROPERTIES rows. A hierarchy with a single usable level is
		/// recorded as attributes on that column; one with several levels becomes a ragged
		/// hierarchy whose columns are its levels; a hierarchy with no levels and no key is
		/// skipped.
		/// </summary>
		private static void LoadHierarchiesFallback(OdbcConnection connection,
			CubeInformation cubeInformation, ViewInformation viewInformation, bool useDisplayNames,
			IDictionary<string, MutableDataColumnSchema> columns,
			MutableDataTableSchema tableSchema,
			Guid identifier, CancellationToken cancellationToken)
		{
			var schemaName = viewInformation.SchemaName;
			var catalogName = cubeInformation.CatalogName;
			var cubeName = cubeInformation.CubeName;

			// Reads one row per named hierarchy view of this cube, with the catalog, schema and
			// cube literals escaped.
			var hierarchyTable = ExecuteQuery(string.Format(CultureInfo.InvariantCulture,
				"SELECT NAME, HIERARCHY_ID, CAPTION, DIMENSION_UNIQUE_NAME, HIERARCHY_UNIQUE_NAME, DEFAULT_MEMBER, CARDINALITY, DESCRIPTION FROM _SYS_BI.BIMC_PROPERTIES WHERE CATALOG_NAME='{0}' AND SCHEMA_NAME='{1}' AND CUBE_NAME='{2}' AND COLUMN_FLAG='Hierarchy View' AND NAME IS NOT NULL"
				, EscapeSqlLiteral(catalogName), EscapeSqlLiteral(schemaName), EscapeSqlLiteral(cubeName)), connection, identifier, Logger, cancellationToken);

			foreach (DataRow row in hierarchyTable.Rows)
			{
				var hierarchyNameValue = ToStringValue(row["NAME"]);
				var hierarchyIdValue = ValueOf<int>(row["HIERARCHY_ID"]);
				var captionValue = ToStringValue(row["CAPTION"]);
				var dimensionUniqueNameValue = ToStringValue(row["DIMENSION_UNIQUE_NAME"]);
				var hierarchyUniqueNameValue = ToStringValue(row["HIERARCHY_UNIQUE_NAME"]);
				var defaultMemberValue = ToStringValue(row["DEFAULT_MEMBER"]);
				var cardinalityValue = ValueOf<long>(row["CARDINALITY"]);
				var descriptionValue = ToStringValue(row["DESCRIPTION"]);

				// The extra caption query runs only when display names are wanted and both caption
				// and description are blank; it takes the first key-attribute caption with the
				// same HIERARCHY_ID.
				if (useDisplayNames && string.IsNullOrWhiteSpace(captionValue) && string.IsNullOrWhiteSpace(descriptionValue))
				{
					var hierarchyTableDetails = ExecuteQuery(string.Format(CultureInfo.InvariantCulture,
						"SELECT CAPTION FROM _SYS_BI.BIMC_PROPERTIES WHERE CATALOG_NAME='{0}' AND SCHEMA_NAME='{1}' AND CUBE_NAME='{2}' AND HIERARCHY_ID={3} AND COLUMN_FLAG='Hierarchy Key Attribute' AND CAPTION IS NOT NULL"
						, EscapeSqlLiteral(catalogName), EscapeSqlLiteral(schemaName), EscapeSqlLiteral(cubeName), hierarchyIdValue), connection, identifier, Logger, cancellationToken);
					if ((hierarchyTableDetails.Rows.Count > 0) && string.IsNullOrEmpty(captionValue))
					{
						captionValue = ToStringValue(hierarchyTableDetails.Rows[0]["CAPTION"]);
					}
				}

				// The hierarchy is built here, before the level loop overwrites captionValue,
				// hierarchyUniqueNameValue, cardinalityValue and descriptionValue with per-level
				// values.
				var hierarchy = new HierarchyInformation(catalogName, schemaName, hierarchyNameValue, hierarchyIdValue,
					captionValue, hierarchyUniqueNameValue, dimensionUniqueNameValue, defaultMemberValue, cardinalityValue,
					descriptionValue);

				// Holds the level-0 key attribute separately, because it is used only when the
				// hierarchy has no other levels.
				LevelInformation key = null;
				var levels =
					new SortedSet<LevelInformation>(new LevelNumberComparer());

				// The level query filters on catalog, schema and cube as well as HIERARCHY_ID,
				// so only levels of this cube's hierarchy are read.
				var levelTable = ExecuteQuery(
					"SELECT LEVEL_NUMBER, COLUMN_NAME, NAME, CAPTION, LEVEL_UNIQUE_NAME, HIERARCHY_UNIQUE_NAME, CARDINALITY, DESCRIPTION FROM _SYS_BI.BIMC_PROPERTIES WHERE CATALOG_NAME=? AND SCHEMA_NAME=? AND CUBE_NAME=? AND HIERARCHY_ID=? AND COLUMN_FLAG='Level Attribute'"
					, connection, identifier, Logger, cancellationToken, null, catalogName, schemaName, cubeName, hierarchy.HierarchyId);

				// Level cardinality is read as int and widened to long, while hierarchy
				// cardinality is read directly as long.
				foreach (DataRow hierarchyRow in levelTable.Rows)
				{
					var levelNumberValue = ValueOf<int>(hierarchyRow["LEVEL_NUMBER"]);
					var levelNameValue = ToStringValue(hierarchyRow["NAME"]);
					var columnNameValue = ToStringValue(hierarchyRow["COLUMN_NAME"]);
					captionValue = ToStringValue(hierarchyRow["CAPTION"]);
					var levelUniqueNameValue = ToStringValue(hierarchyRow["LEVEL_UNIQUE_NAME"]);
					hierarchyUniqueNameValue = ToStringValue(hierarchyRow["HIERARCHY_UNIQUE_NAME"]);
					cardinalityValue = ValueOf<int>(hierarchyRow["CARDINALITY"]);
					descriptionValue = ToStringValue(hierarchyRow["DESCRIPTION"]);

					var levelInformation = new LevelInformation(levelNumberValue, columnNameValue, levelNameValue,
						captionValue,
						levelUniqueNameValue, hierarchyUniqueNameValue, cardinalityValue, descriptionValue);

					if (levelNumberValue == 0)
					{
						key = levelInformation;
					}
					else
					{
						levels.Add(levelInformation);
					}
				}

				// Ignore empty hierarchies
				if (levels.Count == 0)
				{
					if (key != null)
					{
						// If there are no levels, treat the key attribute as the level attribute
						levels.Add(key);
					}
					else
					{
						continue;
					}
				}

				// A single level is described on its column instead of creating a hierarchy; the
				// column must have survived LoadColumns, or the lookup throws
				// KeyNotFoundException.
				if (levels.Count == 1)
				{
					var levelInfo = levels.First();

					var columnSchema = columns[levelInfo.ColumnName];
					if (useDisplayNames && !string.IsNullOrWhiteSpace(levelInfo.Description))
					{
						columnSchema.DisplayName = levelInfo.Description;
					}

					// The default and all members use the indexer, so existing values are
					// overwritten, while the remaining attributes go through Add.
					columnSchema.Attributes["DEFAULTMEMBER"] = hierarchy.DefaultMember;
					columnSchema.Attributes["ALLMEMBER"] = hierarchy.DefaultMember;
					columnSchema.Attributes.Add("LEVEL_NUMBER", levelInfo.LevelNumber.ToString(CultureInfo.InvariantCulture));
					columnSchema.Attributes.Add("NAME", levelInfo.LevelName);
					columnSchema.Attributes.Add("CAPTION", levelInfo.Caption);
					columnSchema.Attributes.Add("LEVEL_UNIQUE_NAME", levelInfo.LevelUniqueName);
					columnSchema.Attributes.Add("HIERARCHY_UNIQUE_NAME", levelInfo.HierarchyUniqueName);
					columnSchema.Attributes.Add("DESCRIPTION", levelInfo.Description);
					// A cardinality of 0 is treated as unknown and not written.
					if (levelInfo.Cardinality != 0)
					{
						columnSchema.Attributes.Add("CARDINALITY", levelInfo.Cardinality.ToString(CultureInfo.InvariantCulture));
					}
					columnSchema.Attributes.Add("CATALOG_NAME", hierarchy.CatalogName);
					columnSchema.Attributes.Add("SCHEMA_NAME", hierarchy.SchemaName);
				}
				else
				{
					// Hierarchy names are unique in the table schema; a second hierarchy with the
					// same name is skipped and logged only at debug level.
					if (!tableSchema.Hierarchies.Contains(hierarchy.HierarchyName))
					{
						var mutableDataHierarchySchema = tableSchema.AddHierarchy(hierarchy.HierarchyName, DataHierarchyType.Ragged);

						// The caption is preferred for the display name, and the description is
						// used only when the caption is blank.
						var displayNameVal = string.IsNullOrWhiteSpace(hierarchy.Caption) ? hierarchy.Description : hierarchy.Caption;
						if (useDisplayNames && !string.IsNullOrWhiteSpace(displayNameVal))
						{
							mutableDataHierarchySchema.DisplayName = displayNameVal;
						}

						mutableDataHierarchySchema.Attributes.Add("CAPTION", hierarchy.Caption);
						mutableDataHierarchySchema.Attributes.Add("DIMENSION_UNIQUE_NAME", hierarchy.DimensionUniqueName);
						mutableDataHierarchySchema.Attributes.Add("HIERARCHY_UNIQUE_NAME", hierarchy.HierarchyUniqueName);
						mutableDataHierarchySchema.Attributes.Add("DESCRIPTION", hierarchy.Description);
						if (hierarchy.Cardinality != 0)
						{
							mutableDataHierarchySchema.Attributes.Add("CARDINALITY", hierarchy.Cardinality.ToString(CultureInfo.InvariantCulture));
						}

						// Same values as attribute variable hierarchies, except DefaultMember is on format [Dim].[Hier].[All <Leveldepth0Name>]
						mutableDataHierarchySchema.Attributes["DEFAULTMEMBER"] = hierarchy.DefaultMember;
						mutableDataHierarchySchema.Attributes["ALLMEMBER"] = hierarchy.DefaultMember;

						mutableDataHierarchySchema.Attributes.Add("CATALOG_NAME", hierarchy.CatalogName);
						mutableDataHierarchySchema.Attributes.Add("SCHEMA_NAME", hierarchy.SchemaName);

						// The hierarchy is a cube hierarchy - can be validated from the query that produced it
						mutableDataHierarchySchema.Attributes.Add("EltenoCubeEntityType", "Hierarchy");

						// Levels are added in ascending LevelNumber order from the sorted set, so
						// the hierarchy's column order follows level depth.
						foreach (var level in levels)
						{
							// Every level column must exist in the loaded columns; a level whose
							// column was discarded earlier throws KeyNotFoundException here.
							var columnSchema = columns[level.ColumnName];
							if (useDisplayNames && !string.IsNullOrWhiteSpace(level.Description))
							{
								columnSchema.DisplayName = level.Description;
							}

							columnSchema.Attributes.Add("LEVEL_NUMBER", level.LevelNumber.ToString(CultureInfo.InvariantCulture));
							columnSchema.Attributes.Add("NAME", level.LevelName);
							columnSchema.Attributes.Add("CAPTION", level.Caption);
							columnSchema.Attributes.Add("LEVEL_UNIQUE_NAME", level.LevelUniqueName);
							columnSchema.Attributes.Add("HIERARCHY_UNIQUE_NAME", level.HierarchyUniqueName);
							columnSchema.Attributes.Add("DESCRIPTION", level.Description);
							if (level.Cardinality != 0)
							{
								columnSchema.Attributes.Add("CARDINALITY", level.Cardinality.ToString(CultureInfo.InvariantCulture));
							}

							mutableDataHierarchySchema.Columns.Add(columnSchema);
						}
					}
					else
					{
						if (Logger.IsDebugEnabled)
						{
							Logger.Debug("A hierarchy with the same name has already been added, Name: " + hierarchy.HierarchyName);
						}
					}
				}
			}
		}
	}
}
