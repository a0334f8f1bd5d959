#pragma warning disable SP0245 // Use 'Length' or 'Count' instead of 'Any' for more performance

namespace Elteno.Dxp.Application.Visuals.MapComponents
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Xml;

	using log4net;

	using Elteno.Dxp.Application;
	using Elteno.Dxp.Application.PlotHeuristics;
	using Elteno.Dxp.Application.UserPreferences;
	using Elteno.Dxp.Application.Visuals.MapComponents.ColumnClassification;
	using Elteno.Dxp.Application.Visuals.MapComponents.Geocoding;
	using Elteno.Dxp.Application.Visuals.MapComponents.Geometries;
	using Elteno.Dxp.Application.Visuals.MapComponents.Rendering;
	using Elteno.Dxp.Application.Visuals.MapComponents.Util;
	using Elteno.Dxp.Application.Visuals.Maps;
	using MapChart = Elteno.Dxp.Application.Visuals.Maps.MapChart;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Data.Cursors;
	using Elteno.Dxp.Data.Exceptions;
	using Elteno.Dxp.Data.Expressions;
	using Elteno.Dxp.Data.Expressions.SyntaxTree;
	using Elteno.Dxp.Data.Import;
	using Elteno.Dxp.Data.Properties;
	using Elteno.Dxp.Data.Visuals;
	using Elteno.Dxp.Framework.ApplicationModel;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.Library;
	using Elteno.Dxp.Framework.Preferences;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Internal.Utilities.Collections;

	using Resources = Elteno.Dxp.Application.Properties.Resources;
	using StringExtensions = Elteno.Dxp.Internal.StringExtensionMethods;

	/// <summary>
	/// This class adds functionality for performing automatic geocoding lookups. This functionality helps in turning
	/// a streak of geocoding aware columns into connections to one or multiple geocoding tables. It aims to do that as
	/// simple as possible so that users do not need to be aware that they are working with geocoding tables. 
	/// </summary>
	internal static class Geocoder
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(Geocoder));

		/// <summary>
		/// Add geocoding tables
		/// </summary>
		/// <param name="layerVisualization">the layer from which to find data touples</param>
		/// <param name="bestHierarchy">the geocoding hierarchy best matching a dataset</param>
		/// <param name="forceAutoLoad">should the tables be autoloaded even if the user preference does not allow it?</param>
		/// <param name="allowChangeAxisExpression"></param>
		public static void ApplyAutomaticGeocoding(
			LayerVisualization layerVisualization,
			GeocodingHierarchy bestHierarchy,
			bool forceAutoLoad,
			bool allowChangeAxisExpression)
		{
			ApplyAutomaticGeocoding(
				layerVisualization,
				bestHierarchy,
				forceAutoLoad,
				GetGeocodingTableById,
                allowChangeAxisExpression);
		}

		/// <summary>
		/// Add geocoding tables
		/// </summary>
		/// <param name="layerVisualization">the layer from which to find data touples</param>
		/// <param name="bestHierarchy">the geocoding hierarchy best matching a dataset</param>
		/// <param name="forceAutoLoad">should the tables be autoloaded even if the user preference does not allow it?</param>
		/// <param name="dataTableGenerator">method for generating a data table</param>
		/// <param name="allowChangeAxisExpression"></param>
		public static void ApplyAutomaticGeocoding(
			LayerVisualization layerVisualization,
			GeocodingHierarchy bestHierarchy,
			bool forceAutoLoad,
			Func<DataManager, InternalLibraryManager, Guid, bool, Tuple<DataTable, LibraryEntry>> dataTableGenerator,
            bool allowChangeAxisExpression)
		{
			Robustness.ValidateArgumentNotNull("layerVisualization", layerVisualization);
			Robustness.ValidateArgumentNotNull("bestHierarchy", bestHierarchy);
			Robustness.ValidateArgumentNotNull("dataTableGenerator", dataTableGenerator);

			MapChartPreferences preferences = layerVisualization.Context.GetService<PreferenceManager>().GetPreference<MapChartPreferences>();

			List<Tuple<GeocodingTableDescriptor, DataTable, LibraryEntry>> loadedGeocodingTables =
				LoadGeocodingTables(
					layerVisualization,
					bestHierarchy,
					forceAutoLoad,
					preferences.AutoloadGeocodingTables,
					dataTableGenerator);

			ApplyAutomaticGeocoding(layerVisualization, bestHierarchy, loadedGeocodingTables, allowChangeAxisExpression);
		}

		/// <summary>
		/// Add geocoding tables
		/// </summary>
		/// <param name="layerVisualization">the layer of the map to find tables for</param>
		/// <param name="bestHierarchy">the geocoding hierarchy best matching a dataset</param>
		/// <param name="loadedGeocodingTables">Previously found geocoding tables</param>
		/// <param name="allowChangeAxisExpression"></param>
		public static void ApplyAutomaticGeocoding(
			LayerVisualization layerVisualization,
			GeocodingHierarchy bestHierarchy,
			List<Tuple<GeocodingTableDescriptor, DataTable, LibraryEntry>> loadedGeocodingTables,
            bool allowChangeAxisExpression)
		{
			Robustness.ValidateArgumentNotNull("layerVisualization", layerVisualization);
			Robustness.ValidateArgumentNotNull("bestHierarchy", bestHierarchy);

			// A layer without a data table has nothing to relate, so the call returns before the
			// null check on loadedGeocodingTables would matter.
			if (layerVisualization.Data.DataTableReference is null)
			{
				return;
			}

			using (Timing.BeginBlock("Geocoding.ApplyAutomaticGeocoding"))
			{
				// An empty list returns before references or the axis are touched, so an
				// unavailable library leaves the current geocoding set-up unchanged.
				if (loadedGeocodingTables.Count == 0)
				{
					return;
				}

				// References are cleared first so that the layer only points at the tables loaded
				// in this call. The Contains check below still guards against one table being
				// listed twice in the input.
				layerVisualization.GeocodingTableReferences.Clear();

				if (allowChangeAxisExpression)
				{
					// The expression is reset to an empty axis before relations are rebuilt. If no
					// best table is found below, the axis stays empty instead of keeping a stale
					// expression.
					layerVisualization.GeocodingAxis.Expression = "<>";
				}

				var exactMatches = new Dictionary<string, string>();
				using (Timing.BeginBlock("Geocoding.AddGeocodingRelations"))
				{
					// Tables are processed from fewest descriptor columns to most, and all of them
					// share exactMatches. A column that several tables relate to therefore keeps
					// the expression written by the table with the most columns.
					foreach (var kvp in loadedGeocodingTables.OrderBy(kvp => kvp.Item1.Columns.Count()))
					{
						var geocodingTable = kvp.Item2;
						var geocodingTableDescriptor = kvp.Item1;
						var entry = kvp.Item3;
						AddGeocodingRelations(
							geocodingTable,
							geocodingTableDescriptor,
							layerVisualization,
							exactMatches);

						if (!layerVisualization
							.GeocodingTableReferences.Contains(geocodingTable))
						{
							layerVisualization
								.GeocodingTableReferences.Add(geocodingTable, entry);
						}
					}

					if (allowChangeAxisExpression && layerVisualization is FeatureLayerVisualization)
					{
						var fileringList = loadedGeocodingTables.ToList();

						// Only feature layers are filtered to tables whose first valid geometry is
						// a polygon. If no table holds polygons, the unfiltered list is kept, so
						// the filter can narrow the choice but never empty it.
						fileringList.RemoveAll(entry => !DataTableContainsPolygons(entry.Item2));

						if (fileringList.Count > 0)
						{
							loadedGeocodingTables = fileringList;
						}
					}

					// The table with the most descriptor columns wins. Ties keep the input order,
					// because OrderByDescending is a stable sort.
					var bestGeocodingTable = loadedGeocodingTables
						.OrderByDescending(t => t.Item1.Columns.Count())
						.Select(t => t.Item1)
						.FirstOrDefault();

					if (bestGeocodingTable != null)
					{
						if (allowChangeAxisExpression)
						{
							var newAxisExpression = new List<string>();
							var layerColumns = new List<GeocodingColumnDescriptor>(
								GetGeocodingAwareColumns(layerVisualization.Data.DataTableReference));
							foreach (var geocodingColumn in bestGeocodingTable.Columns)
							{
								// First throws if no geocoding-aware layer column matches. This
								// relies on the best table having been chosen from hierarchies
								// matched against these same layer columns.
								var layerColumn = layerColumns.First(c => c.Matches(geocodingColumn));

								// If we had an exact match use the Expression that matched exactly
								// else use the name that we found.
								if (!exactMatches.TryGetValue(layerColumn.Name, out string newExpression))
								{
									newExpression = layerColumn.NameEscapedForExpression;
								}

								newAxisExpression.Add(newExpression);
							}

							// Columns are nested in the order of the best table's descriptor
							// columns. For example, two matched columns give "<[Country] NEST
							// [City]>".
							var axisExpression = "<" + string.Join(" NEST ", newAxisExpression) + ">";

							layerVisualization.GeocodingAxis.Expression = axisExpression;
						}

						if (layerVisualization is MarkerLayerVisualization markerLayerVisualization)
						{
							markerLayerVisualization.PositioningMethod =
								PositioningMethod.Identifier;
						}
					}
				}
			}
		}

		/// <summary>
		/// Find all geocoding tables.
		/// </summary>
		/// <param name="documentNode">A document node</param>
		/// <param name="bestHierarchy">The geocoding hierarchy</param>
		/// <param name="forceAutoLoad">Should the tables be automatically loaded from the library?</param>
		/// <param name="preferenceAutoLoadGeoTables">Should the tables be automatically loaded from the library according to user preferences?</param>
		/// <param name="dataTableGenerator">Method for generating a data table</param>
		/// <returns>List of found tables</returns>
		public static List<Tuple<GeocodingTableDescriptor, DataTable, LibraryEntry>> LoadGeocodingTables(
			DocumentNode documentNode,
			GeocodingHierarchy bestHierarchy,
			bool forceAutoLoad,
			bool preferenceAutoLoadGeoTables,
			Func<DataManager, InternalLibraryManager, Guid, bool, Tuple<DataTable, LibraryEntry>> dataTableGenerator)
		{
			DataManager dataManager = documentNode.Context.GetService<DataManager>();
			InternalLibraryManager libraryManager = documentNode.Context.GetService<InternalLibraryManager>();

			var loadedTables = new List<Tuple<GeocodingTableDescriptor, DataTable, LibraryEntry>>();

			using (Timing.BeginBlock("Geocoding.LoadGeocodingTables"))
			{
				foreach (GeocodingTableDescriptor geocodingTableDescriptor in bestHierarchy.Tables)
				{
					// Load the geocoding table if the library entry is supposed to be automatically loaded, 
					// and the user settings allow automatic loading
					bool canAutoLoad = (preferenceAutoLoadGeoTables && geocodingTableDescriptor.Autoload)
						|| forceAutoLoad;

					Tuple<DataTable, LibraryEntry> geocodingTableAndEntry = null;
					try
					{
						geocodingTableAndEntry =
							dataTableGenerator(dataManager, libraryManager, geocodingTableDescriptor.Id, canAutoLoad);
					}
					catch (LibraryException ex)
					{
						// A library failure for one table is logged and skipped, so the remaining
						// tables in the hierarchy still load.
						Log.Error("Failed to load geocoding table.", ex);
					}

					// The generator returns null when offline or when a table may not be loaded;
					// such tables are left out of the result.
					if (geocodingTableAndEntry != null)
					{
						loadedTables.Add(new Tuple<GeocodingTableDescriptor, DataTable, LibraryEntry>(
												geocodingTableDescriptor,
												geocodingTableAndEntry.Item1,
												geocodingTableAndEntry.Item2));
					}
				}
			}

			return loadedTables;
		}

		/// <summary>
		/// Method that takes a geocoding configuration and performs checks specific for
		/// marker layer.
		/// </summary>
		/// <param name="geocodingConfiguration">The current geocoding configuration</param>
		/// <param name="geocodingAxis">The axis used to set up position on a marker layer</param>
		/// <returns>new geocoding configuration</returns>
		public static GeocodingConfiguration CheckManyToOneRelationship(
			GeocodingConfiguration geocodingConfiguration,
			GroupByAxis geocodingAxis)
		{
			var issues = new List<GeocodingIssue>();

			int curAxisRowCount = geocodingAxis.GetCategoricalAxis().RowMapper.CategoryCount;

			VisualizationData visualizationData = geocodingAxis.Context.GetService<VisualizationData>();

			if (visualizationData.DataTableReference != null)
			{
				int rowCount = visualizationData.DataTableReference.RowCount;

				// Fewer axis categories than data rows means several rows share one location. Only
				// this issue is reported then.
				if (curAxisRowCount < rowCount)
				{
					issues.Add(new ManyToOneGeocodingIssue());

					// Return early to avoid additional / unrelated geocoding issues
					return geocodingConfiguration.WithIssues(issues);
				}
			}

			return geocodingConfiguration;
		}

		/// <summary>
		/// Generate a GeocodingConfiguation from a given DataTable and a GeocodingTable library.
		/// </summary>
		/// <param name="dataManager">the data manager</param>
		/// <param name="dataTable">the data table to analyze for compatible data columns</param>
		/// <param name="geocodingTables">the geo specific tables</param>
		/// <param name="geocodingAxis">current geo axis</param>
		/// <param name="expectedMapColumnTypes">an enumerable list of MapDataSourceColumn</param>
		/// <param name="preferredGeocoding">preferred geocoding table</param>
		/// <returns>geocoding configuration</returns>
		public static GeocodingConfiguration GenerateGeocodingConfiguration(
			DataManager dataManager,
			DataTable dataTable,
			GeocodingTableReferenceCollection geocodingTables,
			GroupByAxis geocodingAxis,
			IEnumerable<MapDataSourceColumn> expectedMapColumnTypes,
			PreferredGeocoding preferredGeocoding)
		{
			Robustness.ValidateArgumentNotNull("dataManager", dataManager);
			Robustness.ValidateArgumentNotNull("geocodingTables", geocodingTables);
			Robustness.ValidateArgumentNotNull("geocodingAxis", geocodingAxis);

			var issues = new List<GeocodingIssue>();

			if (dataTable is null)
			{
				issues.Add(new NoDataTableGeocodingIssue());
				return new GeocodingConfiguration(false, true, null, issues);
			}

			IList<MapDataSourceColumn> mapDataSourceColumns = expectedMapColumnTypes as IList<MapDataSourceColumn> ?? expectedMapColumnTypes.ToList();

			// If the data table itself holds the expected map columns, it positions itself. Only
			// the axis is checked in that case, and the returned table is the data table.
			if (!ValidateGeocodingTable(dataTable, mapDataSourceColumns).Any())
			{
				issues.AddRange(ValidateAxisExpressions(geocodingAxis));

				if (issues.Count != 0)
				{
					return new GeocodingConfiguration(false, true, dataTable, issues);
				}

				return new GeocodingConfiguration(true, true, dataTable, issues);
			}

			// Library tables are validated only when the data table cannot serve on its own.
			issues.AddRange(ValidateGeocodingTables(geocodingTables.GetTables(), mapDataSourceColumns));

			if (issues.Count != 0)
			{
				return new GeocodingConfiguration(false, true, null, issues);
			}

			issues.AddRange(ValidateAxisExpressions(geocodingAxis));

			if (issues.Count != 0)
			{
				return new GeocodingConfiguration(false, true, null, issues);
			}

			int foundRelationsCount = 0;
			IEnumerable<AxisExpressionParsed> missingExpressions = new List<AxisExpressionParsed>();
			DataTable geoTable = null;
			if (preferredGeocoding != null)
			{
				foundRelationsCount = preferredGeocoding.RelationCount;
				geoTable = preferredGeocoding.GeocodingDataTable;
				missingExpressions = preferredGeocoding.GetRelationMissingExpressions(geocodingAxis);
			}

			// A missing preferred table turns every axis expression into a missing-relation issue,
			// not only the ones that lacked a match.
			if (geoTable is null)
			{
				foreach (AxisExpressionParsed expressionParsed in geocodingAxis.PlotExpression.AxisExpressions)
				{
					issues.Add(new MissingAxisExpressionRelationGeocodingIssue(geocodingAxis, expressionParsed));
				}

				return new GeocodingConfiguration(false, true, null, issues);
			}

			// The configuration counts as valid only when every top-level axis expression found a
			// relation.
			if (foundRelationsCount < geocodingAxis.PlotExpression.AxisExpressions.Count)
			{
				foreach (AxisExpressionParsed expressionParsed in missingExpressions)
				{
					issues.Add(new MissingAxisExpressionRelationGeocodingIssue(geocodingAxis, expressionParsed));
				}

				return new GeocodingConfiguration(false, true, geoTable, issues);
			}

			return new GeocodingConfiguration(true, true, geoTable, issues);
		}

		/// <summary>
		/// Find all geocoding tables for a data table
		/// </summary>
		/// <param name="dataManager">the data manager</param>
		/// <param name="dataTable">the data table</param>
		/// <param name="geocodingTables">the geocoding tables</param>
		/// <param name="geocodingAxis">current geocoding axis</param>
		/// <param name="preferredRelations">Preferred relations</param>
		/// <returns>A preferred geocoding table</returns>
		public static PreferredGeocoding FindPreferredGeocodingTable(
			DataManager dataManager,
			DataTable dataTable,
			GeocodingTableReferenceCollection geocodingTables,
			GroupByAxis geocodingAxis,
			ICollection<ColumnRelationNode> preferredRelations)
		{
			// Find a geocoding table relating to the expression
			DataTable geoTable = null;
			int foundRelations = 0;
			var missingExpressions = new List<AxisExpressionParsed>();
			foreach (var table in geocodingTables.GetTables())
			{
				int foundRelationsTmp = 0;
				var missingExpressionsTmp = new List<AxisExpressionParsed>();
				var tableTmp = table;

				ForEachAxisExpression(dataTable, geocodingAxis, expression =>
				{
					// Comparing the names skips the data table itself, which would otherwise
					// relate to its own columns.
					if (!tableTmp.Name.Equals(dataTable.Name, StringComparison.Ordinal))
					{
						// Expressions that contain plot-expression parts never count as related
						// and are always recorded as missing.
						if (!expression.HasPlotExpressionParts
							&& GetColumnRelationMatch(dataManager, dataTable, expression.AsValidatedColumnExpression, tableTmp, preferredRelations) != null)
						{
							foundRelationsTmp++;
						}
						else
						{
							missingExpressionsTmp.Add(expression);
						}
					}
				});

				// The comparison is strict, so on equal counts the earlier table wins. When
				// nothing relates at all, geoTable stays null with a count of 0.
				if (foundRelationsTmp > foundRelations)
				{
					geoTable = table;
					foundRelations = foundRelationsTmp;
					missingExpressions = missingExpressionsTmp;
				}
			}

			return new PreferredGeocoding(geoTable, foundRelations, missingExpressions);
		}

		/// <summary>
		/// Get the best matching geocoding hierarchy for a certain data table.
		/// </summary>
		/// <param name="rankingContext">Context needed for the ranking</param>
		/// <param name="geocodingHierarchies">The geocoding hierarchies</param>
		/// <param name="restrictToGeocodingAxis">If true the ranking only taking the geocoding axis into account</param>
		/// <returns>The best matching hierarchy, or null if none is found</returns>
		public static GeocodingHierarchy GetBestMatchingHierarchy(
			GeocodingHierarchyRankingContext rankingContext,
			GeocodingHierarchiesCollection geocodingHierarchies,
			bool restrictToGeocodingAxis)
		{
			List<GeocodingHierarchyRank> ranks =
				RankMatchingHierarchies(rankingContext, geocodingHierarchies, false, restrictToGeocodingAxis).ToList();

			// Only rank 1 counts. Exact matching is tried first, and partial column-set matching
			// is used only when no hierarchy reaches rank 1.
			List<GeocodingHierarchyRank> bestRanked = ranks.Where(r => r.Rank == 1).ToList();

			if (bestRanked.Count == 0)
			{
				// Try again with some leniency - we might have matched a suffix.
				ranks = RankMatchingHierarchies(rankingContext, geocodingHierarchies, true, restrictToGeocodingAxis).ToList();
				bestRanked = ranks.Where(r => r.Rank == 1).ToList();

				if (bestRanked.Count == 0)
				{
					// If still no match, we give up.
					return null;
				}
				else if (Log.IsDebugEnabled)
				{
					Log.DebugFormat(
						"Data table '{0}' partially matched the following hierarchies ({1})",
						rankingContext.DataTable != null ? rankingContext.DataTable.Name : string.Empty,
						string.Join(", ", ranks.Select(h => h.Hierarchy.Name)));
				}
			}
			else if (Log.IsDebugEnabled)
			{
				Log.DebugFormat(
					"Data table '{0}' matched the following hierarchies ({1}) exactly",
					rankingContext.DataTable != null ? rankingContext.DataTable.Name : string.Empty,
					string.Join(", ", ranks.Select(h => h.Hierarchy.Name)));
			}

			// Several hierarchies may share rank 1; the first one in ranking order is returned.
			return bestRanked[0].Hierarchy;
		}

		/// <summary>
		/// Checks if the data table has required geocoding table columns.
		/// </summary>
		/// <param name="geocodingTable">a datatable</param>
		/// <param name="mapColumnTypes">an enumerable list of MapDataSourceColumn</param>
		/// <returns>an enumerable collection of possible geocoding issues</returns>
		public static IEnumerable<GeocodingIssue> ValidateGeocodingTable(
			DataTable geocodingTable,
			IEnumerable<MapDataSourceColumn> mapColumnTypes)
		{
			if (geocodingTable.IsExternal)
			{
				yield return new ExternalTableGeocodingIssue();
			}

			if (!ContainsMapColumnTypes(geocodingTable, mapColumnTypes))
			{
				yield return new InvalidGeocodingTableGeocodingIssue(geocodingTable);
			}
		}

		/// <summary>
		/// Check if a MapDataSourceColumn set of types are present in the data table.
		/// </summary>
		/// <param name="dataTable">a data table being checked</param>
		/// <param name="mapColumnTypes">a collection of MapDataSourceColumn</param>
		/// <returns>true or false</returns>
		public static bool ContainsMapColumnTypes(
			DataTable dataTable,
			IEnumerable<MapDataSourceColumn> mapColumnTypes)
		{
			if (dataTable is null)
			{
				return false;
			}

			bool result = true;
			foreach (MapDataSourceColumn columnType in mapColumnTypes)
			{
				// The &= keeps the check going after a miss, so every type is tested. An empty set
				// of types yields true.
				result &=
					dataTable.Columns.Any(c => columnType.Matches(c));
			}

			return result;
		}

		/// <summary>
		/// Validates geocoding table in library
		/// </summary>
		/// <param name="geocodingTables">enumerable list of data tables</param>
		/// <param name="mapColumnTypes">all expected MapDataSourceColumn</param>
		/// <returns>an enumerable collection of possible geocoding issues</returns>
		public static IEnumerable<GeocodingIssue> ValidateGeocodingTables(
			IEnumerable<DataTable> geocodingTables,
			IEnumerable<MapDataSourceColumn> mapColumnTypes)
		{
			bool existsAtLeastOneGeocodingTable = false;
			var issues = new List<GeocodingIssue>();
			foreach (DataTable geocodingTable in geocodingTables)
			{
				issues.AddRange(ValidateGeocodingTable(geocodingTable, mapColumnTypes));
				existsAtLeastOneGeocodingTable = true;
			}

			// Per-table issues come first. The no-tables issue is reported only when the sequence
			// was empty.
			if (issues.Count != 0)
			{
				foreach (GeocodingIssue issue in issues)
				{
					yield return issue;
				}
			}

			if (!existsAtLeastOneGeocodingTable)
			{
				yield return new NoGeocodingTablesGeocodingIssue();
			}
		}

		/// <summary>
		/// Convenience method for retrieving a specific property value.
		/// </summary>
		/// <typeparam name="T">Type of property</typeparam>
		/// <param name="tableProperties">The property contains</param>
		/// <param name="propertyName">The name of the property to retrieve</param>
		/// <param name="defaultValue">Default value to return if property not found</param>
		/// <returns>The property value, or default value if none set</returns>
		public static T GetPropertyValueOrDefault<T>(this DataTableProperties tableProperties, string propertyName, T defaultValue)
		{
			Robustness.ValidateArgumentNotNull("tableProperties", tableProperties);

			if (!tableProperties.HasPropertyValue(propertyName))
			{
				return defaultValue;
			}

			var valueObj = tableProperties.GetProperty(propertyName);

			// Returns the default both when the value is of another type and when it is null,
			// since a null never passes an "is T" pattern.
			if (!(valueObj is T value))
			{
				return defaultValue;
			}

			return value;
		}

		/// <summary>
		/// Applies a collection of ColumnValueClassificationRule on columns to determine if any of them
		/// name or values should be set as the Geocoding Type or Geocoding Representation.
		/// </summary>
		/// <param name="columns">an enumerable list of DataColumn</param>
		/// <returns>whether or not sufficient rules were detected on the data columns</returns>
		public static bool TryClassifyColumnsForValues(IEnumerable<DataColumn> columns)
		{
			using (Timing.BeginBlock("Geocoder.TryClassifyColumnsForValues"))
			{
				ColumnClassificationRuleCollection columnValueClassificationRules =
					LayerVisualization.DefaultAutomaticColumnClassificationRules;

				bool columnsClassified = false;
				// Passes false to GetPossibleColumnValueSetMatches, whereas
				// TryApplyAutomaticColumnClassification passes true for the same rules.
				foreach ((DataColumn column, ColumnClassificationRule rule) in
					columnValueClassificationRules.GetPossibleColumnValueSetMatches(columns, false))
				{
					rule.ApplyTo(column);
					columnsClassified = true;
				}

				return columnsClassified;
			}
		}

		/// <summary>
		/// Get geocoding hierachy types and representations.
		/// </summary>
		/// <param name="includeInvalid">Include invalid (empty) geocoding hierarchies.</param>
		/// <param name="libraryEntryCacheService">
		/// The cache to use.
		/// </param>
		/// <returns>
		/// Dictionary in format Type => Representation => Examples
		/// </returns>
		internal static Dictionary<string, Dictionary<string, Dictionary<string, HashSet<string>>>>
			GetGeocodingHierachyTypeAndRepresentations(bool includeInvalid, GeocodingLibraryEntryCacheService libraryEntryCacheService)
		{
			GeocodingHierarchiesCollection geocodingHierarchies =
				GeocodingHierarchiesCollection.FromHierarchies(
					GetLibraryGeocodingHierarchies(libraryEntryCacheService).Select(
						tuple => tuple.Item1), includeInvalid);

			// Initialize the return value.
			var hierachyTypeToRepresentation = new Dictionary<string, Dictionary<string, Dictionary<string, HashSet<string>>>>(StringComparer.OrdinalIgnoreCase);
			foreach (GeocodingHierarchy hierarchy in geocodingHierarchies)
			{
				string hierarchyName = hierarchy.Name;

				if (!hierachyTypeToRepresentation.TryGetValue(
						hierarchyName,
						out var typeToRepresentation))
				{
					typeToRepresentation = new Dictionary<string, Dictionary<string, HashSet<string>>>();
					hierachyTypeToRepresentation.Add(hierarchyName, typeToRepresentation);
				}

				foreach (GeocodingTableDescriptor table in hierarchy.Tables)
				{
					foreach (GeocodingColumnDescriptor column in table.Columns)
					{
						string type = column.Type;
						string representation = column.Representation;

						if (!typeToRepresentation.TryGetValue(
								type,
								out Dictionary<string, HashSet<string>> representationToExamples))
						{
							representationToExamples = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
							typeToRepresentation.Add(type, representationToExamples);
						}

						if (!representationToExamples.TryGetValue(
								representation,
								out HashSet<string> examples))
						{
							examples = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
							representationToExamples.Add(representation, examples);
						}

						if (column.ExampleValues != null)
						{
							examples.AddRange(column.ExampleValues);
						}
					}
				}
			}

			return hierachyTypeToRepresentation;
		}

		/// <summary>
		/// Add a column relation of its geocoding columns to a geocoding table,
		/// if those columns do not already exist in the data table.
		/// </summary>
		/// <param name="geocodingTable">an existing geocoding table in the analysis</param>
		/// <param name="geocodingTableDescriptor">the data table to create relations to</param>
		/// <param name="layerVisualization">the layer visualization for which to add the relation</param>
		/// <param name="layerColumnToExpression">Dictionary to be populated</param>
		[DoNotUseOutsideAssembly]
		internal static void AddGeocodingRelations(
			DataTable geocodingTable,
			GeocodingTableDescriptor geocodingTableDescriptor,
			LayerVisualization layerVisualization,
			Dictionary<string, string> layerColumnToExpression)
		{
			DataTable layerDataTable = layerVisualization.Data.DataTableReference;

			// Relating a table to itself makes no sense, so the layer table is never used as its
			// own geocoding table.
			if (layerDataTable is null || geocodingTable.Equals(layerDataTable))
			{
				return;
			}

			DataManager dataManager = layerVisualization.Context.GetService<DataManager>();

			var layerColumns = new List<GeocodingColumnDescriptor>(
				GetGeocodingAwareColumns(layerDataTable));

			foreach (GeocodingColumnDescriptor geocodingTableColumn in geocodingTableDescriptor.Columns)
			{
				// One geocoding column may match several layer columns, and every match gets its
				// own relation.
				foreach (GeocodingColumnDescriptor layerColumn in layerColumns.Where(c => c.Matches(geocodingTableColumn)))
				{
					// Is there a suitable value type relation between the current
					// data table and the connected geocoding table?
					string layerColumnNameQualified =
						ExpressionUtilities.EscapeQualifiedName(layerColumn.Name, layerDataTable.Name);

					ColumnRelation matchedColumnRelation = null;

					string preferredExpression = layerColumnNameQualified;

					// An existing relation is accepted in either direction. Left and right are
					// swapped so that the layer expression is always read from the layer side.
					foreach (ColumnRelation columnRelation in dataManager.ColumnRelations)
					{
						ColumnExpressionParsed relationExpressionLayerTable;
						ColumnExpressionParsed relationExpressionGeometryTable;
						if (columnRelation.LeftTableName == layerDataTable.Name
							&& columnRelation.RightTableName == geocodingTable.Name)
						{
							relationExpressionLayerTable = columnRelation.GetLeftExpression();
							relationExpressionGeometryTable = columnRelation.GetRightExpression();
						}
						else if (columnRelation.RightTableName == layerDataTable.Name
							&& columnRelation.LeftTableName == geocodingTable.Name)
						{
							relationExpressionLayerTable = columnRelation.GetRightExpression();
							relationExpressionGeometryTable = columnRelation.GetLeftExpression();
						}
						else
						{
							continue;
						}

						// check if both the layer column and the geocoding column are in the relation expressions
						if (relationExpressionLayerTable.ColumnNamesQualified.Any(qualifiedName => qualifiedName.Name == layerColumn.Name)
							&& relationExpressionGeometryTable.ColumnNamesQualified.Any(qualifiedName => qualifiedName.Name == geocodingTableColumn.Name))
						{
							// If the relation uses functions, its layer expression goes on the
							// axis so that altered values still line up. An exact relation breaks
							// the loop with matchedColumnRelation still null, so a new relation is
							// built below; the Contains check then keeps it from being added
							// twice.
							if (relationExpressionLayerTable.MethodNames.Count > 0 ||
								relationExpressionGeometryTable.MethodNames.Count > 0)
							{
								// Since the expressions involves functions some records may be altered
								// and match will NOT be exact. Allow the geocoding to happen but
								// Make sure that all X/Y values will be displayed if possible
								preferredExpression = relationExpressionLayerTable.PrettyPrint();
								matchedColumnRelation = columnRelation;
								break;
							}
							else
							{
								// This is an exact match use it
								break;
							}
						}
					}

					if (matchedColumnRelation is null)
					{
						string firstExpression =
							ExpressionUtilities.EscapeIdentifier(ColumnRelation.ValueColumnName);

						string secondExpression =
							ExpressionUtilities.EscapeIdentifier(ColumnRelation.ValueColumnName);

						if (layerDataTable.Columns.TryGetValue(layerColumn.Name, out DataColumn columnInLayerDataTable))
						{
							if (columnInLayerDataTable.Properties.DataType == DataType.Integer)
							{
								// Integer layer columns are cast to Integer on one side only.
								// String columns are trimmed and upper-cased on both sides, so "
								// oslo" matches "OSLO".
								firstExpression = $"Integer({firstExpression})";
							}
							else if (columnInLayerDataTable.Properties.DataType == DataType.String)
							{
								firstExpression = $"Upper(Trim({firstExpression}))";
								secondExpression = $"Upper(Trim({secondExpression}))";
							}
						}

						string geocodingColumnSecondColumnNameQualified =
							ExpressionUtilities.EscapeQualifiedName(geocodingTableColumn.Name, geocodingTable.Name);

						matchedColumnRelation = new ColumnRelation(
							layerColumnNameQualified,
							secondExpression,
							geocodingColumnSecondColumnNameQualified,
							firstExpression,
							RelationType.Automatic);

						// Turn off Geocoding when joining columns of different types.
						if (!dataManager.ColumnRelations.Contains(matchedColumnRelation))
						{
							try
							{
								dataManager.ColumnRelations.Add(matchedColumnRelation);
							}
							catch (ExpressionTypeException)
							{
								// Invalid relation. just clear it
								matchedColumnRelation = null;
							}
						}
					}

					if (matchedColumnRelation != null)
					{
						layerVisualization.Data.Relations.SetPreferred(matchedColumnRelation);
					}

					// The indexer overwrites any earlier entry, so the last table processed
					// decides the expression for this column.
					layerColumnToExpression[layerColumn.Name] = preferredExpression;
				}
			}
		}

		/// <summary>
		/// Generates the geocoding table related library item properties in a library item.
		/// </summary>
		/// <param name="libraryEntry">the parent library item</param>
		/// <param name="table">a data table</param>
		internal static void GenerateLibraryItemGeocodingProperties(LibraryEntry libraryEntry, DataTable table)
		{
			// Only tables that carry the geocoding-table flag are written to the library entry;
			// other tables leave the entry untouched.
			if (!table.Properties.GetPropertyValueOrDefault("MapChart.IsGeocodingTable", false))
			{
				return;
			}

			libraryEntry.Properties.SetProperty("MapChart.IsGeocodingTable", "True");

			bool isGeocodingEnabled = table.Properties.GetPropertyValueOrDefault("MapChart.IsGeocodingEnabled", true);

			int hierarchyPriority = table.Properties.GetPropertyValueOrDefault("MapChart.GeocodingHierarchyPriority", 0);

			string hierarchyVersion = table.Properties.GetPropertyValueOrDefault("MapChart.GeocodingHierarchyVersion", string.Empty);

			string hierarchyName = table.Properties.GetPropertyValueOrDefault("MapChart.GeocodingHierarchyName", string.Empty);

			// Note that "autoload" is not the opposite of "import on demand".
			bool autoload = table.Properties.GetPropertyValueOrDefault("MapChart.GeocodingAutoload", true);

			// Formatted versions pad it with zeros.
			hierarchyVersion =
				GeocodingHierarchy.FormatVersion(
					GeocodingHierarchy.ParseGeocodingHierarchyVersion(hierarchyVersion));

			// Priorities outside 0..100 fall back to 0, the same value used when no priority is
			// set.
			if (hierarchyPriority < 0 || hierarchyPriority > 100)
			{
				hierarchyPriority = 0;
			}

			libraryEntry.Properties.SetProperty(
				"MapChart.IsGeocodingEnabled",
				isGeocodingEnabled.ToString(CultureInfo.InvariantCulture));

			libraryEntry.Properties.SetProperty(
				"MapChart.GeocodingHierarchyPriority",
				hierarchyPriority.ToString(CultureInfo.InvariantCulture));

			libraryEntry.Properties.SetProperty("MapChart.GeocodingHierarchyVersion", hierarchyVersion);

			libraryEntry.Properties.SetProperty("MapChart.GeocodingHierarchyName", hierarchyName);

			libraryEntry.Properties.SetProperty(
				"MapChart.GeocodingAutoload",
				autoload.ToString(CultureInfo.InvariantCulture));

			GeocodingTableDescriptor descriptorr =
				GeocodingTableDescriptor.FromDataTable(libraryEntry.Id, autoload, table);

			using (var writer = new StringWriter(CultureInfo.InvariantCulture))
			{
				using (var xw = new XmlTextWriter(writer))
				{
					descriptorr.WriteToXml(xw);
				}

				string descriptorrv = writer.ToString();

				libraryEntry.Properties.SetProperty("MapChart.GeocodingColumns", descriptorrv);
			}

			// The keyword is compared case-insensitively, so "geocoding" already present keeps the
			// list unchanged.
			if (!libraryEntry.Properties.Keywords.Any(kw => kw.Equals("Geocoding", StringComparison.OrdinalIgnoreCase)))
			{
				libraryEntry.Properties.Keywords = new List<string>(libraryEntry.Properties.Keywords.Concat(new[] { "Geocoding" }));
			}
		}

		/// <summary>
		/// Convenience method for retrieving a specific attribute value.
		/// </summary>
		/// <typeparam name="T">Type of attribute</typeparam>
		/// <param name="node">The <see cref="XmlNode"/> the attribute belongs to.</param>
		/// <param name="attributeName">The name of the attribute to retrieve</param>
		/// <param name="defaultValue">Default value to return if attribute not found</param>
		/// <returns>The attribute value, or default value if none set</returns>
		internal static T GetAttributeValueOrDefault<T>(this XmlNode node, string attributeName, T defaultValue)
		{
			Robustness.ValidateArgumentNotNull("node", node);

			XmlAttribute attribute = node.Attributes[attributeName];

			if (attribute != null)
			{
				// Guid goes through its own parse because Convert.ChangeType does not convert
				// strings to Guid. A bad Guid falls through to the default.
				if (typeof(T) == typeof(Guid))
				{
					if (Guid.TryParse(
						attribute.Value,
						out Guid id))
					{
						return (T)(object)id;
					}
				}
				else
				{
					// Conversion failures return the default instead of throwing, so malformed
					// attributes are read like missing ones.
					try
					{
						var patternedResult = Convert.ChangeType(attribute.Value, typeof(T), CultureInfo.InvariantCulture);

						if (patternedResult != null)
						{
							return (T)patternedResult;
						}
					}
					catch (InvalidCastException)
					{
					}
					catch (FormatException)
					{
					}
					catch (OverflowException)
					{
					}
					catch (ArgumentNullException)
					{
						// This is caused by ChangeType when the incoming value is a null reference.
					}
				}
			}

			return defaultValue;
		}

		internal static void ForEachAxisExpression(
			DataTable dataTable,
			Axis axis,
			Action<AxisExpressionParsed> action)
		{
			ForEachAxisExpression(dataTable, axis.PlotExpression, action);
		}

		internal static void ForEachAxisExpression(
			DataTable dataTable,
			PlotExpressionParsed plotExpression,
			Action<AxisExpressionParsed> action)
		{
			foreach (AxisExpressionParsed expression in plotExpression.AxisExpressions)
			{
				foreach (AxisExpressionParsed exp in ExtractExpressions(expression, dataTable))
				{
					action(exp);
				}
			}
		}

		/// <summary>
		/// Finds the column classification rules from the geocoding rules file.
		/// </summary>
		/// <returns>
		/// a collection of all ColumnClassificationRule
		/// </returns>
		internal static ColumnClassificationRuleCollection GetColumnClassificationRulesFromFile()
		{
			string fullPath = null;
			var modulesService = AnalysisServices.GetServiceSafe<ModulesService>();
			if (modulesService != null && modulesService.ModuleCount > 0)
			{
				fullPath = modulesService.GetResourcePath("elteno.geocodingrules");
				// An empty fullPath is treated below like a path that does not exist, and both
				// fall back to the built-in rules.
				if (!string.IsNullOrEmpty(fullPath) && !File.Exists(fullPath))
				{
					fullPath = string.Empty;
				}
			}

			if (string.IsNullOrEmpty(fullPath))
			{
				// Nothing found. Continue with default path.
				return ColumnClassificationRuleCollection.FromXmlStream(null);
			}

			using (var zipReader = new ZipReader(fullPath))
			{
				using (Stream xmlStream = zipReader.Stream4Entry("GeocodingRules.xml"))
				{
					return ColumnClassificationRuleCollection.FromXmlStream(xmlStream);
				}
			}
		}

		/// <summary>
		/// Gets the geocoding table data table from an id number (a library item), while not checking if an id is
		/// already loaded in the current datamanager.
		/// </summary>
		/// <param name="dataManager">a DataManager</param>
		/// <param name="libraryManager">the library manager</param>
		/// <param name="id">id number of a library item</param>
		/// <param name="loadNonExistingTables">load or not load library items not existing in the analysis</param>
		/// <returns>a data table in library or null if it is not online or not available</returns>
		internal static Tuple<DataTable, LibraryEntry> GetGeocodingTableById(
			DataManager dataManager,
			InternalLibraryManager libraryManager,
			Guid id,
			bool loadNonExistingTables)
		{
			if (!libraryManager.IsOnline())
			{
				return null;
			}

			LibraryEntry libraryEntry = libraryManager.GetEntry(id, LibraryEntry.Fields.Properties);

			return GetGeocodingTableByLibraryEntry(dataManager, libraryManager, libraryEntry, loadNonExistingTables);
		}

		/// <summary>
		/// Get geocoding table based on library entry.
		/// </summary>
		/// <param name="dataManager">
		/// Current data manager
		/// </param>
		/// <param name="libraryManager">
		/// Current library manager
		/// </param>
		/// <param name="libraryEntry">
		/// LibraryEntry to use for fetching geocoding table
		/// </param>
		/// <param name="loadNonExistingTables">
		/// Load or not load library items not existing in the analysis
		/// </param>
		/// <returns>
		/// Data table or null, if offline
		/// </returns>
		internal static Tuple<DataTable, LibraryEntry> GetGeocodingTableByLibraryEntry(
			DataManager dataManager,
			InternalLibraryManager libraryManager,
			LibraryEntry libraryEntry,
			bool loadNonExistingTables)
		{
			if (!libraryManager.IsOnline())
			{
				return null;
			}

			// A table already in the analysis is reused whatever loadNonExistingTables says; the
			// flag only governs loading new ones.
			if (AlreadyLoaded(dataManager, libraryEntry, out DataTable alreadyLoadedTable))
			{
				return new Tuple<DataTable, LibraryEntry>(alreadyLoadedTable, libraryEntry);
			}

			if (!loadNonExistingTables)
			{
				if (Log.IsDebugEnabled)
				{
					Log.DebugFormat(
						"Geocoding table [id={0}, title={1}] not found in analysis and should not be automatically loaded.",
						libraryEntry.IdAsString,
						libraryEntry.Title);
				}

				return null;
			}

			try
			{
				if (Log.IsDebugEnabled)
				{
					Log.DebugFormat(
						"Loading geocoding table [title={1}, id={0}].",
						libraryEntry.IdAsString,
						libraryEntry.Title);
				}

				DataSource dataSource = new SbdfLibraryDataSource(libraryEntry, false);

				using (DataSourceConnection connection = dataSource.Connect(dataManager, DataSourcePromptMode.None))
				{
					dataSource = connection.DataSource;
				}

				// A unique name keeps the new table from clashing with existing tables that share
				// the library title.
				string name = NameString.CreateUniqueName(
					libraryEntry.Title,
					dataManager.Tables.Select(t => t.Name));

				alreadyLoadedTable =
					dataManager.Tables.Add(
						name,
						dataSource,
						false,
						false,
						dataManager.Context.GetService<DataImportSettings>().ShowColumnMatchPrompts);
				return new Tuple<DataTable, LibraryEntry>(alreadyLoadedTable, libraryEntry);
			}
			catch (ImportException ex)
			{
				Log.Error("Failed to add geocoding table", ex);
			}

			return null;
		}

		internal static IEnumerable<Tuple<GeocodingHierarchy, LibraryEntry>> GetLibraryGeocodingHierarchies(
			GeocodingLibraryEntryCacheService libraryEntryCacheService)
		{
			using (Timing.BeginBlock("Geocoding.GetLibraryHierarchies"))
			{
				var libraryEntries = libraryEntryCacheService.GetGeocodingLibraryEntries();

				if (libraryEntries != null)
				{
					// Sort library entries by path so that we are sure to load the alternative
					// implementations in the same order every time.
					libraryEntries.Sort(
						(x, y) => { return StringComparer.CurrentCulture.Compare(x.Path, y.Path); });

					foreach (LibraryEntry entry in libraryEntries)
					{
						GeocodingHierarchy description = GeocodingHierarchy.FromLibraryEntry(entry);

						if (description != null)
						{
							yield return new Tuple<GeocodingHierarchy, LibraryEntry>(description, entry);
						}
					}
				}
			}
		}

		/// <summary>
		/// Checks if a column has a geocoding type or a geocoding representation.
		/// </summary>
		/// <param name="column">a data column</param>
		/// <returns>true if the column is geocoding aware</returns>
		internal static bool GetColumnGeocodingAwareness(DataColumn column)
		{
			if (column.Properties.TryGetProperty("GeocodingType", out string value)
				&& !string.IsNullOrWhiteSpace(value))
			{
				return true;
			}

			if (column.Properties.TryGetProperty("GeocodingRepresentation", out value)
				&& !string.IsNullOrWhiteSpace(value))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Checks if a table can be used as a geocoding table for a marker layer.
		/// </summary>
		/// <param name="table">a data table</param>
		/// <returns>true if the table has center coordinate columns</returns>
		internal static bool IsValidMarkerLayerGeocodingTable(DataTable table)
		{
			return ContainsMapColumnTypes(
				table,
				new[] { MapDataSourceColumn.XCenter, MapDataSourceColumn.YCenter });
		}

		/// <summary>
		/// Checks if a table can be used as a geocoding table for a feature layer.
		/// </summary>
		/// <param name="table">a data table</param>
		/// <returns>true if the table has a geometry column</returns>
		internal static bool IsValidFeatureLayerGeocodingTable(DataTable table)
		{
			return ContainsMapColumnTypes(
				table,
				new[] { MapDataSourceColumn.Geometry });
		}

		/// <summary>
		/// Clears the geocoding settings of all columns used on an axis.
		/// </summary>
		/// <param name="dataTable">the data table of the columns</param>
		/// <param name="axis">the axis</param>
		internal static void ClearAllGeocodingSettings(DataTable dataTable, Axis axis)
		{
			if (dataTable is null)
			{
				return;
			}

			ForEachAxisExpression(dataTable, axis, expression =>
			{
				foreach (QualifiedName columnName in expression.ColumnNamesQualified)
				{
					if (!columnName.HasTableName || StringExtensions.EqualsOrdinal(columnName.TableName, dataTable.Name))
					{
						if (dataTable.Columns.TryGetValue(columnName.Name, out DataColumn column))
						{
							var settings = new ColumnGeocodingSettings(column);
							settings.Clear();
						}
					}
				}
			});
		}

		/// <summary>
		/// Rank the geocoding hierarchies matching the geocoding aware columns of a data table.
		/// </summary>
		/// <param name="rankingContext">Context needed for the ranking</param>
		/// <param name="geocodingHierarchies">The geocoding hierarchies</param>
		/// <param name="allowPartialColumnSetMatch">Allow partial column set match</param>
		/// <param name="restrictToGeocodingAxis">If true the ranking only taking the geocoding axis into account</param>
		/// <returns>An enumerable collection of ranked hierarchies</returns>
		internal static IEnumerable<GeocodingHierarchyRank> RankMatchingHierarchies(
			GeocodingHierarchyRankingContext rankingContext,
			GeocodingHierarchiesCollection geocodingHierarchies,
			bool allowPartialColumnSetMatch,
			bool restrictToGeocodingAxis)
		{
			DataTable dataTable = rankingContext.DataTable;

			if (dataTable is null || geocodingHierarchies is null)
			{
				yield break;
			}

			using (Timing.BeginBlock("Geocoding.RankMatchingHierarchies"))
			{
				// A data table that already holds the expected map columns needs no hierarchy, so
				// nothing is ranked.
				if (ContainsMapColumnTypes(dataTable, rankingContext.GeocodingTableExpectedMapColumnTypes))
				{
					// The data table can be used for positioning by itself.
					yield break;
				}

				var geocodingAwareColumns = new List<GeocodingColumnDescriptor>(GetGeocodingAwareColumns(dataTable));

				if (restrictToGeocodingAxis)
				{
					var filteredGeocodingAwareColumns = new List<GeocodingColumnDescriptor>();
					List<GeocodingColumnDescriptor> columns = geocodingAwareColumns;

					ForEachAxisExpression(dataTable, rankingContext.GeocodingAxisPlotExpression, expression =>
					{
						foreach (QualifiedName columnName in expression.ColumnNamesQualified)
						{
							if (columnName.HasTableName && !StringExtensions.EqualsOrdinal(columnName.TableName, dataTable.Name))
							{
								continue;
							}

							GeocodingColumnDescriptor column = columns.FirstOrDefault(
								c => c.Name.Equals(columnName.Name, StringComparison.OrdinalIgnoreCase));

							// Each column is added once even when several axis expressions refer
							// to it.
							if (column != null && filteredGeocodingAwareColumns.All(c => c.Name != columnName.Name))
							{
								filteredGeocodingAwareColumns.Add(column);
							}
						}
					});

					geocodingAwareColumns = filteredGeocodingAwareColumns;
				}

				var matchingHierarchies = new List<GeocodingHierarchy>(
					GetMatchingHieriarchies(
						geocodingAwareColumns,
						geocodingHierarchies,
						allowPartialColumnSetMatch,
						restrictToGeocodingAxis));

				if (matchingHierarchies.Count == 0)
				{
					if (Log.IsDebugEnabled)
					{
						Log.DebugFormat("Data table '{0}' did not match any hierarchies", dataTable.Name);
					}

					yield break;
				}

				string hierarchyName = matchingHierarchies.First().Name;

				// On the axis-restricted path, matches under more than one hierarchy name count as
				// ambiguous, and no ranking is returned.
				if (restrictToGeocodingAxis && matchingHierarchies.Any(mh => mh.Name != hierarchyName))
				{
					if (Log.IsDebugEnabled)
					{
						Log.DebugFormat(
							"Expression '{0}' on the geocoding axis matched multiple hierarchies",
							rankingContext.GeocodingAxisPlotExpression.PrettyPrint());
					}

					yield break;
				}

				// matchTypesLast is false, so the type count is compared first, then priority,
				// then version. Hierarchies that tie on all three share one group and one rank.
				var comparer = new GeocodingHierarchyRanker(false);
				var equalityComparer = new GeocodingHierarchyRanker(false);

				var rankedGroups = matchingHierarchies
					.GroupBy(h => h, equalityComparer)
					.OrderByDescending(g => g.Key, comparer);

				int rank = 1;
				foreach (IGrouping<GeocodingHierarchy, GeocodingHierarchy> group in rankedGroups)
				{
					foreach (GeocodingHierarchy hierarchy in group)
					{
						yield return new GeocodingHierarchyRank(rank, hierarchy);
					}

					// The rank goes up once per group, not once per hierarchy. Two tied
					// hierarchies followed by another give ranks 1, 1, 2.
					rank++;
				}
			}
		}

		/// <summary>
		/// Applies the default column classification rules on columns.
		/// </summary>
		/// <param name="columns">an enumerable list of DataColumn</param>
		/// <returns>whether or not any column was classified</returns>
		internal static bool TryApplyAutomaticColumnClassification(IEnumerable<DataColumn> columns)
		{
			ColumnClassificationRuleCollection columnClassificationRules =
				LayerVisualization.DefaultAutomaticColumnClassificationRules;

			bool columnsClassified = false;
			foreach ((DataColumn column, ColumnClassificationRule rule) in
				columnClassificationRules.GetPossibleColumnValueSetMatches(columns, true))
			{
				rule.ApplyTo(column);
				columnsClassified = true;
			}

			return columnsClassified;
		}

		/// <summary>
		/// Classifies columns using the geocoding service, falling back on the default
		/// column classification rules when the service gives no answer.
		/// </summary>
		/// <param name="columns">the columns to classify</param>
		/// <param name="dataTableSample">sample of the column values sent to the service</param>
		/// <param name="mapServiceUrl">address of the map service</param>
		/// <returns>whether or not the columns were classified</returns>
		internal static bool TryApplyOnlineAutomaticColumnClassification(
			List<DataColumn> columns,
			List<ColumnClassificationRequest> dataTableSample,
			string mapServiceUrl)
		{
			// This starts as true, so a service answer counts as classified even if no returned
			// column name matched. Only the fallback can turn it to false.
			bool columnsClassified = true;

			void ApplyFallbackClassification()
			{
				ProgressService.CurrentProgress.ExecuteSubtask(
					Resources.ProgressTitle_GeocodingColumnClassificationFallback,
					() =>
					{
						columnsClassified = TryApplyAutomaticColumnClassification(columns);
					});
			}

			ProgressService.CurrentProgress.ExecuteSubtask(
				Resources.ProgressTitle_GeocodingColumnClassificationService,
				() =>
				{
					try
					{
						ColumnClassificationResult[] results =
							GeocodingServiceJsonRest.ClassifyGeographicAwareColumns(dataTableSample, mapServiceUrl);

						// An empty or missing answer is handled like a failed call, and the local
						// rules are used instead.
						if (results == null || results.Length == 0)
						{
							ApplyFallbackClassification();
							return;
						}

						ProgressService.CurrentProgress.CheckCancel();
						ProgressService.CurrentProgress.TryReportProgress();

						foreach (ColumnClassificationResult geographicAwareColumn in results)
						{
							ProgressService.CurrentProgress.CheckCancel();
							ProgressService.CurrentProgress.TryReportProgress();

							DataColumn column = columns.FirstOrDefault(c => c.Name == geographicAwareColumn.Column);

							if (column != null)
							{
								column.Properties.SetProperty(
									"GeocodingHierarchyName",
									geographicAwareColumn.ColumnClassificationInfo.Hierarchy);
								column.Properties.SetProperty(
									"GeocodingType",
									geographicAwareColumn.ColumnClassificationInfo.Type);
								column.Properties.SetProperty(
									"GeocodingRepresentation",
									geographicAwareColumn.ColumnClassificationInfo.Representation);
							}
						}
					}
					catch (WebException)
					{
						ApplyFallbackClassification();
					}
				});

			return columnsClassified;
		}

		/// <summary>
		/// Finds the columns matched by the default column classification rules.
		/// </summary>
		/// <param name="columns">an enumerable list of DataColumn</param>
		/// <returns>the matching columns and rules</returns>
		[DoNotUseOutsideAssembly]
		internal static List<GeocodingColumnRulePair> ExtractMatchingGeocodingColumnsAndRules(IEnumerable<DataColumn> columns)
		{
			return LayerVisualization.DefaultAutomaticColumnClassificationRules
				.GetPossibleColumnValueSetMatches(columns, true)
				.Select(application => new GeocodingColumnRulePair(application.Item1, application.Item2))
				.ToList();
		}

		/// <summary>
		/// Check if a library entry is already loaded, this is done by checking if the library entry has an external id
		/// and it matches a data table.
		/// </summary>
		/// <param name="dataManager">a Data Manager instance</param>
		/// <param name="libraryEntry">a library entry</param>
		/// <param name="alreadyLoadedTable">a out parameter with the data table related to  library entry</param>
		/// <returns>true if library entry is already loaded (may be an inactive ghost table)</returns>
		private static bool AlreadyLoaded(
			DataManager dataManager,
			LibraryEntry libraryEntry,
			out DataTable alreadyLoadedTable)
		{
			alreadyLoadedTable = null;

			List<DataTable> matchingTables = dataManager
				.Tables
				.Where(table =>
				{
					if (!table.Properties.HasPropertyValue("ExternalId"))
					{
						return false;
					}

					var tablePropertyValue = (string)table.Properties.GetProperty("ExternalId");
					return libraryEntry.IdAsString.Equals(
						tablePropertyValue,
						StringComparison.OrdinalIgnoreCase);
				})
				.ToList();

			// A single table with the entry id is taken. With several, the table whose name equals
			// the title exactly is taken; otherwise a new table is loaded.
			if (matchingTables.Count == 1)
			{
				alreadyLoadedTable = matchingTables[0];
				return true;
			}

			if (matchingTables.Count > 1)
			{
				if (Log.IsDebugEnabled)
				{
					Log.DebugFormat(
						Localization.InvariantCulture,
						"Multiple matching tables on library id: {0}, Table names {1}",
						libraryEntry.IdAsString,
						string.Join(", ", matchingTables.Select(table => table.Name)));
				}

				List<DataTable> matchExactTableName = matchingTables.Where(table =>
						string.Equals(table.Name, libraryEntry.Title, StringComparison.Ordinal))
					.ToList();

				if (matchExactTableName.Count == 1)
				{
					if (Log.IsDebugEnabled)
					{
						Log.DebugFormat(
							Localization.InvariantCulture,
							"Multiple matches, using table matching on name '{0}'",
							matchExactTableName[0].Name);
					}

					alreadyLoadedTable = matchExactTableName[0];
					return true;
				}

                if (Log.IsDebugEnabled)
				{
                    Log.DebugFormat(
                        Localization.InvariantCulture,
                        "No matching table on name '{0}', loading new table.",
                        libraryEntry.Title);
                }
            }

			return false;
		}

		/// <summary>
		/// Validates the axis expressions.
		/// </summary>
		/// <param name="geocodingAxis">the geocoding axis</param>
		/// <returns>enumerable collection of geocoding issues</returns>
		private static IEnumerable<GeocodingIssue> ValidateAxisExpressions(GroupByAxis geocodingAxis)
		{
			if (Axis.IsEmptyExpression(geocodingAxis.Expression))
			{
				yield return new EmptyAxisExpressionGeocodingIssue(geocodingAxis);
			}
			else
			{
				foreach (var parsedExpression in geocodingAxis.PlotExpression.AxisExpressions)
				{
					// An expression counts as invalid only when it is neither a pruned hierarchy
					// level nor a row number and refers to no column.
					if (!parsedExpression.IsSimplePrunedHierarchyLevel
						&& !parsedExpression.IsRowNumber
						&& parsedExpression.ColumnNamesQualified.Count == 0)
					{
						yield return new InvalidAxisExpressionGeocodingIssue(geocodingAxis, parsedExpression);
					}
				}
			}
		}

		/// <summary>
		/// Get a column relation match.
		/// </summary>
		/// <param name="dataManager">Current data manager</param>
		/// <param name="dataTable">The layer data table</param>
		/// <param name="parsedAxisExpression">Axis expression</param>
		/// <param name="featureTable">The geocoding table.</param>
		/// <param name="preferredRelations">Preferred relations</param>
		/// <returns>The ColumnRelation or null if none is found</returns>
		private static ColumnRelation GetColumnRelationMatch(
			DataManager dataManager,
			DataTable dataTable,
			ColumnExpressionParsed parsedAxisExpression,
			DataTable featureTable,
			ICollection<ColumnRelationNode> preferredRelations)
		{
			Pair<MatchedColumnRelation, ColumnRelation> match =
				dataManager.ColumnRelations
					.GetMatches(dataTable, parsedAxisExpression, featureTable, preferredRelations)
					.FirstOrDefault();
			if (match != null)
			{
				return match.Second;
			}

			// No match found. Perform a broader search, and check for reasonable alternatives.
			if (!parsedAxisExpression.IsSimpleColumn)
			{
				// We only support simple column expressions.
				return null;
			}

			var qualifiedColumnName =
				new QualifiedName(parsedAxisExpression.ColumnNamesQualified.First().Name, dataTable.Name);

			foreach (ColumnRelation someRelation in dataManager.ColumnRelations)
			{
				ColumnExpressionParsed valueFromTableExpression = someRelation.RightTableName == featureTable.Name
					? someRelation.GetLeftExpression()
					: someRelation.GetRightExpression();

				ColumnExpressionParsed geometryFromTableExpression = someRelation.RightTableName == featureTable.Name
					? someRelation.GetRightExpression()
					: someRelation.GetLeftExpression();

				// The geometry side must refer only to the geocoding table, so relations that mix
				// in other tables are skipped.
				if (geometryFromTableExpression.TableNames.Count != 1 || geometryFromTableExpression.TableNames.First() != featureTable.Name)
				{
					// We need a relation where the right side expression only refer to the geometry table.
					continue;
				}

				Set<QualifiedName> valueFromTableQualifiedNames = valueFromTableExpression.GetQualifiedColumnNames(true);
				if (valueFromTableQualifiedNames.Count != 1)
				{
					// We only support simple column expressions.
					continue;
				}

				QualifiedName valueFromTableQualifiedName = valueFromTableQualifiedNames.First();
				// An unqualified column name is taken to belong to the layer table before the
				// names are compared.
				if (!valueFromTableQualifiedName.HasTableName)
				{
					valueFromTableQualifiedName = new QualifiedName(valueFromTableQualifiedName.Name, dataTable.Name);
				}

				if (qualifiedColumnName == valueFromTableQualifiedName)
				{
					ColumnRelation orientedRelation = QualifyRelation(someRelation);
					// The relation is turned around so that the layer table is always on the left.
					return orientedRelation.LeftTableName == featureTable.Name
						? orientedRelation.Inverted()
						: orientedRelation;
				}
			}

			return null;
		}

		/// <summary>
		/// Get all geographic aware columns in a data table.
		/// </summary>
		/// <param name="dataTable">The original data table</param>
		/// <returns>An enumerable collection of geocoding columns</returns>
		private static IEnumerable<GeocodingColumnDescriptor> GetGeocodingAwareColumns(DataTable dataTable)
		{
			// A column counts only when it has both a type and a representation.
			// GetColumnGeocodingAwareness accepts either one alone.
			foreach (DataColumn dataColumn in dataTable.Columns.Where(dataColumn =>
				dataColumn.Properties.TryGetProperty("GeocodingType", out string type)
					&& !string.IsNullOrWhiteSpace(type)
					&& dataColumn.Properties.TryGetProperty("GeocodingRepresentation", out string representation)
					&& !string.IsNullOrWhiteSpace(representation)))
			{
				if (!dataColumn.Properties.TryGetProperty(
						"GeocodingHierarchyName",
						out string hierarchyName)
					|| string.IsNullOrWhiteSpace(hierarchyName))
				{
					hierarchyName = string.Empty;
				}

				yield return new GeocodingColumnDescriptor(
					hierarchyName,
					dataColumn.Properties.Name,
					dataColumn.Properties.GetProperty("GeocodingType") as string,
					dataColumn.Properties.GetProperty("GeocodingRepresentation") as string,
					null);
			}
		}

		/// <summary>
		/// Get matching geocoding hierarchies.
		/// </summary>
		/// <param name="geocodingAwareColumns">All geocoding aware columns in the original data table</param>
		/// <param name="geocodingHierarchies">The geocoding hierarchies</param>
		/// <param name="allowPartialColumnSetMatch">Allow partial column set match</param>
		/// <param name="matchAllGeocodingColumns">Make sure all column names are matched in the set.</param>
		/// <returns>An enumerable collection of geocoding hierarchies</returns>
		private static IEnumerable<GeocodingHierarchy> GetMatchingHieriarchies(
			List<GeocodingColumnDescriptor> geocodingAwareColumns,
			GeocodingHierarchiesCollection geocodingHierarchies,
			bool allowPartialColumnSetMatch,
			bool matchAllGeocodingColumns)
		{
			foreach (GeocodingHierarchy geocodingHierarchy in geocodingHierarchies)
			{
				var matchingTables = new List<GeocodingTableDescriptor>(
					geocodingHierarchy.GetMatchingTables(geocodingAwareColumns, allowPartialColumnSetMatch));

				if (matchingTables.Count == 0)
				{
					// Hierarchy does not contain any compatible table.
					continue;
				}

				bool isMatch = true;

				if (matchAllGeocodingColumns)
				{
					// Check that we have all columns by comparing number of compatible columns.
					isMatch = false;
					foreach (GeocodingTableDescriptor table in matchingTables)
					{
						// With matchAllGeocodingColumns set, some single table must match every
						// geocoding-aware column. For example, 3 aware columns need a table
						// matching all 3.
						if (table.GetMatchingColumns(geocodingAwareColumns, allowPartialColumnSetMatch).Count()
							== geocodingAwareColumns.Count)
						{
							// We have a table with all columns.
							isMatch = true;
							break;
						}
					}
				}

				if (isMatch)
				{
					yield return new GeocodingHierarchy(
						geocodingHierarchy.Priority,
						geocodingHierarchy.Name,
						geocodingHierarchy.Version,
						matchingTables);
				}
			}
		}

		/// <summary>
		/// Create a new ColumnRelation with explicitly qualified names.
		/// </summary>
		/// <param name="relation">The original relation</param>
		/// <returns>A fully qualified column relation</returns>
		private static ColumnRelation QualifyRelation(ColumnRelation relation)
		{
			ColumnExpressionParsed left = relation.GetLeftExpression().QualifyNames(relation.LeftTableName);
			ColumnExpressionParsed right = relation.GetRightExpression().QualifyNames(relation.RightTableName);
			return new ColumnRelation(left.ToString(), right.ToString());
		}

		/// <summary>
		/// Will recursively extract expressions.
		/// </summary>
		/// <param name="expression">The starting expression</param>
		/// <param name="dataTable">The data table</param>
		/// <returns>An enumerable collection of axis expressions</returns>
		private static IEnumerable<AxisExpressionParsed> ExtractExpressions(
			AxisExpressionParsed expression,
			DataTable dataTable)
		{
			if (expression.IsSimplePrunedHierarchyLevel)
			{
				if (!TryGetHierarchyExpression(expression.FirstHierarchyName, dataTable, out var hierarchyExpression))
				{
					yield break;
				}

				// The prune level is capped at the deepest level, so a level beyond the hierarchy
				// yields all levels instead of going out of range.
				int pruneLevel = Math.Min(expression.PruneLevel, hierarchyExpression.LevelExpressions.Count - 1);
				for (int i = 0; i <= pruneLevel; ++i)
				{
					yield return hierarchyExpression.LevelExpressions[i].AsAxisExpression();
				}
			}
			else
			{
				yield return expression;
			}
		}

		/// <summary>
		/// Get an hierarchical axis expression.
		/// </summary>
		/// <param name="hierarchyName">The name of the hierarchy</param>
		/// <param name="dataTable">The data table</param>
		/// <param name="expression">An expression</param>
		/// <returns>True if expression found.</returns>
		private static bool TryGetHierarchyExpression(string hierarchyName, DataTable dataTable, out HierarchyExpressionParsed expression)
		{
			expression = null;
			if (!dataTable.Columns.TryGetValue(hierarchyName, out DataColumn hierarchyColumn))
			{
				return false;
			}

			if (hierarchyColumn is null)
			{
				return false;
			}

			if (!hierarchyColumn.IsHierarchyColumn)
			{
				return false;
			}

			HierarchyExpressionParsed hierarchyExpression =
				HierarchyExpressionParsed.Create(
					hierarchyColumn.As<HierarchyColumn>().HierarchyDefinition.GetHierarchyExpression(hierarchyColumn.Name));

			if (hierarchyExpression != null && hierarchyExpression.IsValid)
			{
				expression = hierarchyExpression.QualifyNames(dataTable.Name);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Checks if the first entry in dataTableWithGeometries's blob column contains polygons.
		/// </summary>
		/// <param name="dataTableWithGeometries">a possible geometries data table</param>
		/// <returns>true if first entry is a polygon</returns>
		private static bool DataTableContainsPolygons(DataTable dataTableWithGeometries)
		{
            DataColumn geometryDataColumn = LayerVisualization.GetGeometryColumn(dataTableWithGeometries);

			if (geometryDataColumn is null)
			{
				return false;
			}

			DataRowCursorBuilder cursorBuilder = new DataRowCursorBuilder(dataTableWithGeometries);
			cursorBuilder.WhereValid(geometryDataColumn);
			var geometryCursor =
				cursorBuilder.CreateWkbBlobStreamCursor(geometryDataColumn);

			using (var rowCursor = cursorBuilder.Build())
			{
				// Only the first valid geometry is examined; the loop returns on its first pass.
				while (rowCursor.MoveNext())
				{
					WKBGeometry geometry = geometryCursor.CurrentValue.Read<WKBGeometry>(WKBGeometry.Create);
					return WebRenderableGeometryFactory.GetFeatureType(geometry) == FeatureType.Polygon;
				}
			}

			return false;
		}

		private class GeocodingHierarchyRanker : IComparer<GeocodingHierarchy>, IEqualityComparer<GeocodingHierarchy>
		{
			private readonly bool matchTypesLast;

			public GeocodingHierarchyRanker(bool matchTypesLast)
			{
				this.matchTypesLast = matchTypesLast;
			}

			public int Compare(GeocodingHierarchy x, GeocodingHierarchy y)
			{
				int result = 0;

				if (!matchTypesLast)
				{
					result = CompareTypeMatches(x, y);
				}

				if (result != 0)
				{
					return result;
				}

				result = x.Priority.CompareTo(y.Priority);

				if (result != 0)
				{
					return result;
				}

				result = x.Version.CompareTo(y.Version);

				if (result != 0)
				{
					return result;
				}

				if (matchTypesLast)
				{
					result = CompareTypeMatches(x, y);
				}

				if (result != 0)
				{
					return result;
				}

				// We don't have a definite result for this comparison,
				// so we try to avoid other side effects
				return 0;
			}

			public bool Equals(GeocodingHierarchy x, GeocodingHierarchy y)
			{
				return Compare(x, y) == 0;
			}

			/// <summary>
			/// A constant hash code sends every hierarchy to the same bucket. GroupBy then decides
			/// equality through Compare alone, which is not based on identity.
			/// </summary>
			public int GetHashCode(GeocodingHierarchy obj)
			{
				// All hierarchies share one hash code so that equality is decided by the comparison.
				return 0;
			}

			private static int CompareTypeMatches(GeocodingHierarchy x, GeocodingHierarchy y)
			{
				// Max throws on a hierarchy with no tables. Hierarchies reaching this point were
				// built from a non-empty list of matching tables.
				int left = x.Tables.Max(t => t.TypeCount);
				int right = y.Tables.Max(t => t.TypeCount);
				return left.CompareTo(right);
			}
		}
	}
}
