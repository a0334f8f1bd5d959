/*
 * Joins two engine views so that one table's columns are appended to another, matched on pairs of
 * key columns. CalculateResult matches the column signatures of both inputs against the settings'
 * key map and ignored list. It passes the outcome to ValidateJoinSettings, which fills a
 * configuration result and load-report errors. Depending on the mode and on validity, it then
 * stops, returns empty properties or an empty table, or builds CREATE VIEW query text. That query
 * reads the left table through an aliased subquery and joins the right table using AppendJoinType
 * and GetJoinCondition. Property updaters are collected in the same order as the selected columns,
 * so position i must always describe result column i.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using log4net;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Producers;
using static Elteno.Dxp.Data.Producers.ConfigurationResult;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Internal.Utilities;
using SR=Elteno.Dxp.Data.Properties.Resources;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.DataProperties;

namespace Elteno.Dxp.Data.Operations
{
	/// <summary>
	/// Used to implement the add columns operations.
	/// </summary>
	internal static class AddColumnsImplementation
	{
		/// <summary>
		/// Describes the steps this operation performs, each is represented by bit flags so can be combined.
		/// </summary>
		[Flags]
		internal enum CalculationMode
		{
			/// <summary>
			/// None of the steps are performed. This is the default and does not represent any valid use of the operation. 
			/// </summary>
			None = 0x0,

			/// <summary>
			/// The operation calculates its result data.
			/// </summary>
			Data = 0x1,

			/// <summary>
			/// The operation calculates an updated configuration.
			/// </summary>
			ConfigurationResult = 0x2,

			/// <summary>
			/// The operation calculates the properties of the result without calculating any data. <see cref="CalculationMode.Properties"/> cannot be combined with any other modes.
			/// </summary>
			Properties = 0x4
		}

		/// <summary>
		/// Shared logger for the debug messages written at the start and end of a data calculation.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(typeof(AddColumnsImplementation));
		/// <summary>
		/// Output of the Properties mode: the merged result properties plus one property set per
		/// result column, in result column order.
		/// </summary>
		internal class Properties
		{
			/// <summary>
			/// Column properties are stored as given; the empty list is used when validation fails.
			/// </summary>
			public Properties(ResultProperties resultProperties, [NotNull] ImmutableList<ImmutableDataColumnProperties> columnProperties)
			{
				ResultProperties = resultProperties;
				ColumnProperties = columnProperties;
			}

			internal ResultProperties ResultProperties { get; }
			internal ImmutableList<ImmutableDataColumnProperties> ColumnProperties { get; }
		}

		/// <summary>
		/// The configuration result of an add columns operation.
		/// </summary>
		public class AddColumnsConfigurationResult : ConfigurationResult
		{
			/// <summary>
			/// Starts empty; ValidateJoinSettings fills its match and additional-column lists
			/// during every calculation.
			/// </summary>
			public AddColumnsConfigurationResult()
			{
			}
		}

		/// <summary>
		/// Calculates the result table for an add columns operation.
		/// </summary>
		/// <param name="settings">The settings used to do the add columns operation</param>
		/// <param name="originalTable">The current table</param>
		/// <param name="addedTable">The table wishing to be added</param>
		/// <param name="loadReport">A report about any errors occurring during the step</param>
		/// <param name="session">The Cxx session to use</param>
		/// <param name="methodRegistry">The method registery to use if any custom functions are used in the operation</param>
		/// <param name="propertyRegistry">The data property registry to use.</param>
		/// <param name="importMode">If the calculation should run in import mode. This would ignore certain errors in the calculation and will yield the calculation as fast as possible.</param>
		/// <param name="calculationMode">Which of the steps to perform.</param>
		/// <param name="generateRowMappingColumn">Whether to get a row mapping column created.</param>
		/// <param name="configurationResult">Should the operation calculate a new configuration the new one will be stored here, this is an out parameter.</param>
		/// <param name="properties">If the calculation mode is <see cref="AddColumnsImplementation.CalculationMode.Properties"/> the properties of the result will be stored here. This is an out parameter.</param>
		/// <param name="originalTableInputRowsToUse">Indicates how many rows should maximally be used from the left table and if the add columns calculation should only use the first part of the current table</param>
		/// <param name="addedTableInputRowsToUse">Indicates how many rows should maximally be used from the right table and if the add columns calculation should only use the first part of the added table</param>
		/// <returns>The result view if the <paramref name="calculationMode"/> includes <see cref="CalculationMode.Data"/>, otherwise null.</returns>
		public static CxxViewResult CalculateResult(
			AddColumnsSettings settings,
			CxxViewResult originalTable,
			CxxViewResult addedTable,
			PartialDataLoadReport loadReport,
			CxxSession session,
			GlobalMethodRegistry methodRegistry,
			IDataPropertyRegistry propertyRegistry,
			bool importMode,
			CalculationMode calculationMode,
			bool generateRowMappingColumn,
			out AddColumnsConfigurationResult configurationResult,
			out Properties properties,
			int originalTableInputRowsToUse = Int32.MaxValue,
			int addedTableInputRowsToUse = Int32.MaxValue)
		{
			// A call must request at least one step, because None would compute nothing.
			if (calculationMode == CalculationMode.None)
			{
				throw new InvalidOperationException("No calculation mode set.");
			}
			// Properties may only be used alone: for example mode 0x5 (Properties | Data) throws
			// here, while 0x3 (Data | ConfigurationResult) passes.
			if ((calculationMode).HasFlag(CalculationMode.Properties) && calculationMode != CalculationMode.Properties)
			{
				throw new InvalidOperationException("CalculationMode.Properties cannot be combined with other modes.");
			}
			if ((calculationMode).HasFlag(CalculationMode.Data))
			{
				log.Debug("Calculating join for add columns.");
			}
			// Signatures are taken without content type, and the list keeps the table's column
			// order; later code relies on that order when it locates the row mapping column.
			List<DataColumnSignature> originalActualSignatures = new List<DataColumnSignature>();
			Dictionary<DataColumnSignature, CxxDataColumn> originalActualSignatureToCxxDataColumn = new Dictionary<DataColumnSignature, CxxDataColumn>();
			foreach (CxxDataColumn column in originalTable.Columns)
			{
				DataColumnSignature signature = DataColumnSignature.WithoutContentType(column);
				originalActualSignatures.Add(signature);
				// Dictionary.Add throws on a duplicate key, so two columns with equal signatures
				// in the current table make the call fail.
				originalActualSignatureToCxxDataColumn.Add(signature, column);
			}

			List<DataColumnSignature> addedActualSignatures = new List<DataColumnSignature>();
			Dictionary<DataColumnSignature, CxxDataColumn> addedActualSignatureToCxxDataColumn = new Dictionary<DataColumnSignature, CxxDataColumn>();
			foreach (CxxDataColumn column in addedTable.Columns)
			{
				DataColumnSignature signature = DataColumnSignature.WithoutContentType(column);
				addedActualSignatures.Add(signature);
				// As with the current table, equal signatures among the added columns throw here.
				addedActualSignatureToCxxDataColumn.Add(signature, column);
			}

			IDictionary<DataColumnSignature, DataColumnSignature> map = settings.Map;
			// With automatic matching, the stored map is replaced by one computed from the actual
			// columns of both tables, and settings.Map is not consulted.
			if (settings.PerformAutomaticMatch)
			{
				map = DataColumnSignature.AutomaticMatch(originalActualSignatures, addedActualSignatures, DataColumnSignature.MatchBehavior.UseColumnProducerNameIfApplicable);
			}
			// Splits the map's original-side keys into those found among the current columns and
			// those no longer present; the missing ones become errors during validation.
			DataColumnSignature.Match(map.Keys, originalActualSignatures, DataColumnSignature.MatchBehavior.UseColumnProducerNameIfApplicable, out var originalMapToActual, out var originalInMapNoLongerPresent, out var originalActualButNotInMap);
			// Reverse lookup from each actual current column to its map key, used to decide per
			// column whether it is a join key.
			DataColumnSignature.Match(originalActualSignatures, map.Keys, DataColumnSignature.MatchBehavior.Default, out var originalActualToMap);
			// Matches the added columns against the ignored list; the unmatched remainder is what
			// the map's added side is matched against next.
			DataColumnSignature.Match(addedActualSignatures, settings.IgnoredColumns, DataColumnSignature.MatchBehavior.Default, out var addedMapToActualIgnored, out var addedIgnoredButNotOnMap, out var addedNotInMapOrIgnored);
			// Inverts the ignored matches so the dictionary is keyed by the values of
			// addedMapToActualIgnored.
			Dictionary<DataColumnSignature, DataColumnSignature> actualAddedButIgnored =
				addedMapToActualIgnored.ToDictionary(kvp => kvp.Value, kvp=> kvp.Key);
			// Resolves each map value to an actual added column; addedButNotInMap holds the
			// leftovers, which become the appended columns in the query.
			DataColumnSignature.Match(map.Values, addedIgnoredButNotOnMap, DataColumnSignature.MatchBehavior.UseColumnProducerNameIfApplicable, out var addedMapToActual, out var originalMatchAddedButNoLongerPresent, out var addedButNotInMap);
			// The configuration result is filled in every mode, not only when ConfigurationResult
			// is requested.
			configurationResult = new AddColumnsConfigurationResult();
			bool ok = ValidateJoinSettings(loadReport, configurationResult, map, originalInMapNoLongerPresent, addedMapToActualIgnored, addedMapToActual, actualAddedButIgnored, addedActualSignatureToCxxDataColumn, originalActualSignatures, originalActualToMap, originalActualSignatureToCxxDataColumn, addedActualSignatures);
			// Only the exact ConfigurationResult mode stops here; Data combined with
			// ConfigurationResult carries on and also builds the view.
			if (calculationMode == CalculationMode.ConfigurationResult)
			{
				properties = null;
				return null;
			}

			ImmutableListBuilder<ImmutableDataColumnProperties> resultColumnPropertiesBuilder = new ImmutableListBuilder<ImmutableDataColumnProperties>();
			// A failed validation means the map cannot be resolved, and the indexers used to build
			// the join would throw, so the query is not built.
			if (!ok)
			{
				if (calculationMode == CalculationMode.Properties)
				{
					properties = new Properties(new ResultProperties(), ImmutableList<ImmutableDataColumnProperties>.Empty);
					return null;
				}
				log.Debug("Failed to find all columns necessary for an add columns operation");
				properties = null;
				CxxCreateViewResult createEmptyTableResult;
				CxxColumnId mappingColumn = null;
				ColumnOrigin emptyTableMappingOrigin = null;
				// When a row mapping column is asked for, the empty table gets a temporary integer
				// column named JoinIndex. That column is stripped from the view but left in the
				// engine, and its id and origin are passed on as the mapping column.
				if (generateRowMappingColumn)
				{
					createEmptyTableResult = CxxCreateViewResult.CreateEmptyTable(session,
						new ImmutableList<string>(new[] {"JoinIndex"}),
						new ImmutableList<ImmutableDataColumnProperties>(new[]
						{
							DataType.Integer.DefaultProperties
						}),
						new ImmutableList<ColumnOrigin>(new [] {ColumnOrigin.Temporary}));
					mappingColumn = createEmptyTableResult.ColumnIds[0];
					emptyTableMappingOrigin = createEmptyTableResult.ColumnOrigins[0];
					createEmptyTableResult = createEmptyTableResult.StripColumnButDoNotRemoveInEngine(0);
				}
				else
				{
					createEmptyTableResult = CxxCreateViewResult.CreateEmptyTable(session, ImmutableList<string>.Empty, ImmutableList<ImmutableDataColumnProperties>.Empty, ImmutableList<ColumnOrigin>.Empty);
				}
				return new CxxViewResult(createEmptyTableResult, new ResultProperties(), session, methodRegistry, persistFreeColumns: false, mappingColumn, emptyTableMappingOrigin);
			}
			// The table-level properties of both inputs are merged here; column properties are
			// handled separately through the updaters.
			ResultProperties newProperties = ResultProperties.Merge(originalTable.ResultProperties, addedTable.ResultProperties);

			List<PropertiesUpdater> updatePropertiesOnResultColumns = new List<PropertiesUpdater>();

			// A fresh GUID names the new view, so repeated calculations do not collide on a view
			// name.
			string viewName = Guid.NewGuid().ToString();
			string originalViewName = originalTable.View.ViewName;
			var escapedLeftTable = ExpressionUtilities.EscapeIdentifier(originalViewName);
			var rightTableName = addedTable.View.ViewName;
			string escapedRightTable = ExpressionUtilities.EscapeIdentifier(rightTableName);

			// The outer query takes the shape CREATE VIEW v AS SELECT ... FROM ((SELECT ... FROM
			// left [WHERE ...]) AS sub JOIN right ON ...); the left subquery text is built in
			// parallel in subQueryBuilder.
			StringBuilder builder = new StringBuilder("CREATE VIEW ");
			builder.Append(ExpressionUtilities.EscapeIdentifier(viewName));
			builder.Append(" AS SELECT ");

			// Both input views are registered so the generated query's qualified column references
			// can be type-checked.
			var context = new QualifiedTypeCheckContext(methodRegistry, propertyRegistry, session);
			context.Add(originalTable.View);
			context.Add(addedTable.View);
			// The metadata hub is keyed by view name and used when the checked view is created in
			// Data mode.
			Dictionary<string, TableMetadata> dic = new Dictionary<string, TableMetadata> {
					{ originalViewName, new TableMetadata(propertyRegistry, new ResultProperties(), session, methodRegistry, originalTable.View) }
				, { rightTableName, new TableMetadata(propertyRegistry, new ResultProperties(), session, methodRegistry, addedTable.View) }
				};
			Metadata hub = new Metadata(propertyRegistry, dic);
			// Names are reserved here for every left column and for the mapping column, so
			// appended added columns that clash receive different unique names.
			var uniqueNameGenerator = new UniqueNameGenerator();
			StringBuilder subQueryBuilder = new StringBuilder("SELECT ");
			bool first = true;
			// Outer references to left columns go through this random alias rather than the left
			// view name.
			string escapedSubQueryAlias = ExpressionUtilities.EscapeIdentifier(Guid.NewGuid().ToString());
			// Every current column is emitted once in both queries, keeping the current table's
			// order at the start of the result.
			foreach (CxxDataColumn column in originalTable.Columns)
			{
				var originalName = column.Properties.Name;
				// The first column gets no separating comma; the same flag drives both builders,
				// so their column lists stay in step.
				if (first)
				{
					first = false;
				}
				else
				{
					subQueryBuilder.Append(", ");
					builder.Append(", ");
				}
				// The subquery renames each left column to its signature name, and the join
				// condition relies on that when it refers to actualOriginal.Name under the
				// subquery alias.
				Utilities.AppendEscapedIdentifier(subQueryBuilder, ExpressionUtilities.EscapeIdentifier(originalName), escapedLeftTable);

				DataColumnSignature signature = DataColumnSignature.WithoutContentType(column);
				var resultColumnName = ExpressionUtilities.EscapeIdentifier(signature.Name);
				Utilities.AppendEscapedAlias(subQueryBuilder, resultColumnName);
				uniqueNameGenerator.CreateUniqueName(signature.Name);
				// A join-key column becomes SN of the left value and the matched added value. For
				// example, an Integer key Id matched to a String column Key gives roughly
				// SN(sub.Id, Integer(right.Key)) AS Id.
				if (originalActualToMap.TryGetValue(signature, out var originalMapKey))
				{
					// These indexers cannot fail here, because validation has already proved that
					// the key resolves on both sides.
					DataColumnSignature mapKey = map[originalMapKey];
					DataColumnSignature actualAdded = addedMapToActual[mapKey];
					builder.Append("SN(");
					Utilities.AppendEscapedIdentifier(builder, resultColumnName, escapedSubQueryAlias);
					builder.Append(", ");
					// When the types differ, the added value is wrapped in a call named after the
					// original column's type; the closing parenthesis of that call is added after
					// SN's own.
					if (signature.DataType != actualAdded.DataType)
					{
						builder.Append(signature.DataType.Name + "(");
					}
					Utilities.AppendEscapedIdentifier(builder, ExpressionUtilities.EscapeIdentifier(actualAdded.Name), escapedRightTable);
					builder.Append(")");
					if (signature.DataType != actualAdded.DataType)
					{
						builder.Append(")");
					}
				}
				else
				{
					Utilities.AppendEscapedIdentifier(builder, resultColumnName, escapedSubQueryAlias);
				}

				Utilities.AppendEscapedAlias(builder, resultColumnName);
				ImmutableDataColumnProperties columnProperties = column.Properties;
				// The updater, at the same index as this result column, copies every property of
				// the source column that the type-checked result lacks. It returns the same
				// instance when nothing was missing.
				updatePropertiesOnResultColumns.Add(resultColumnProperties =>
				{
					WrappedPropertyContainer wrappedPropertyContainer = new WrappedPropertyContainer(resultColumnProperties);
					bool hasChanges = false;
					foreach(string p in columnProperties.PropertyNames)
					{
						if(!wrappedPropertyContainer.PropertyExists(p))
						{
							hasChanges = true;
							wrappedPropertyContainer.SetProperty(p, columnProperties.GetProperty(p));
						}
					}
					if(!hasChanges)
					{
						return resultColumnProperties;
					}

					return new ImmutableDataColumnProperties(wrappedPropertyContainer);
				});
			}
			// The row index of each left row is carried through the join under a GUID alias, so
			// each result row can be traced back to its left row.
			if (generateRowMappingColumn)
			{
				subQueryBuilder.Append(", _InternalRowIndex()");
				// An identity updater keeps the updater list aligned with the result columns while
				// the mapping column is still present.
				updatePropertiesOnResultColumns.Add(resultColumnProperties => resultColumnProperties);
				string rowMappingName = Guid.NewGuid().ToString();
				string rowMappingEscapedName = ExpressionUtilities.EscapeIdentifier(rowMappingName);
				Utilities.AppendEscapedAlias(subQueryBuilder, rowMappingEscapedName);
				uniqueNameGenerator.CreateUniqueName(rowMappingName);
				builder.Append(", ");
				Utilities.AppendEscapedIdentifier(builder, rowMappingEscapedName, escapedSubQueryAlias);
				Utilities.AppendEscapedAlias(builder, rowMappingEscapedName);
			}
			subQueryBuilder.Append(" FROM ");
			subQueryBuilder.Append(escapedLeftTable);
			// Int32.MaxValue means no limit; a value of 100, for example, adds WHERE
			// _InternalRowIndex() < 100, which keeps the first 100 left rows.
			if(originalTableInputRowsToUse < Int32.MaxValue)
			{
				subQueryBuilder.Append(" WHERE _InternalRowIndex() < ");
				subQueryBuilder.Append(originalTableInputRowsToUse);
			}

			var leftTableQuery = subQueryBuilder.ToString();
			// Only added columns that are neither join keys nor ignored are appended, in the added
			// table's column order and after all left columns.
			foreach (CxxDataColumn column in addedTable.Columns)
			{
				if (addedButNotInMap.Contains(DataColumnSignature.WithoutContentType(column)))
				{
					var originalName = column.Properties.Name;
					builder.Append(", ");
					Utilities.AppendEscapedIdentifier(builder, ExpressionUtilities.EscapeIdentifier(originalName), escapedRightTable);
					// The name is made unique against the left column names already reserved, so
					// an appended column never clashes with one of them.
					var resultColumnName = uniqueNameGenerator.CreateUniqueName(originalName);
					Utilities.AppendAlias(builder, resultColumnName);
					ImmutableDataColumnProperties columnProperties = column.Properties;
					// The added column keeps its own properties under its result name, renamed or not.
					updatePropertiesOnResultColumns.Add(resultColumnProperties => new ImmutableDataColumnPropertiesBuilder(columnProperties) { Name = resultColumnName }.Build());
				}
			}

			// The left subquery is nested in parentheses and aliased, then joined with the keyword
			// chosen from settings.JoinType.
			builder.Append(" FROM ((");
			builder.Append(leftTableQuery);
			builder.Append(")");
			Utilities.AppendEscapedAlias(builder, escapedSubQueryAlias);
			AppendJoinType(builder, settings);
			// With a row limit, the right side becomes a subquery that reselects every added
			// column under its own name, limited by row index in the same way as the left side.
			if (addedTableInputRowsToUse < Int32.MaxValue)
			{
				builder.Append("(SELECT ");
				Utilities.AppendJoin(builder, ", ", addedTable.Columns.Select(c => ExpressionUtilities.EscapeQualifiedName(c.Properties.Name, rightTableName) + " as " + ExpressionUtilities.EscapeIdentifier(c.Properties.Name)));
				builder.Append(" FROM ");
				builder.Append(escapedRightTable);
				builder.Append(" WHERE _InternalRowIndex() < ");
				builder.Append(addedTableInputRowsToUse);
				builder.Append(")");
				Utilities.AppendEscapedAlias(builder, escapedRightTable); // inner query has a column "original"."created[x]", but original query has column "original" so we need to alias the sub-query inside of the inner query to keep the original original
			}
			else
			{
				builder.Append(escapedRightTable);
			}
			builder.Append(" ON ");
			// One equality per map entry, joined with AND; validation rejects an empty map, so the
			// ON clause is never empty.
			Utilities.AppendJoin(builder, " AND ", map.Select(kvp => GetJoinCondition(originalMapToActual[kvp.Key], addedMapToActual[kvp.Value], escapedSubQueryAlias, escapedRightTable, settings)));
			builder.Append(")");
			// Type checking parses the full query text against both registered views and yields
			// the column properties used in both the properties and data paths.
			CreateViewExpressionTypeChecked createViewExpressionTypeChecked = Expressions.CreateViewExpressionParsed.Create(builder.ToString()).CreateTypecheckedExpression(context, originalViewName);

			// In Properties mode the type-checked columns, with the updaters applied, are returned
			// without creating the view in the engine.
			if (calculationMode == CalculationMode.Properties)
			{
				ImmutableList<ImmutableDataColumnProperties> resultColumns = createViewExpressionTypeChecked.ColumnProperties;
				for (int i = 0; i < resultColumns.Count; i++)
				{
					resultColumnPropertiesBuilder.Add(updatePropertiesOnResultColumns[i](resultColumns[i]));
				}
				properties = new Properties(newProperties, resultColumnPropertiesBuilder.Build());
				return null;
			}
			CxxCreateViewResult unstripped = CxxCreateViewResult.Create(createViewExpressionTypeChecked, hub, session, importMode, null);

			CxxColumnId mappingColumnId = null;
			ColumnOrigin mappingColumnOrigin = null;
			if (generateRowMappingColumn)
			{
				// The mapping column comes right after the left columns, so its index equals the
				// count of current columns. For example, with 3 current columns it is at index 3.
				int firstColumnOfSecondTableIndex = originalActualSignatures.Count;
				mappingColumnId = unstripped.ColumnIds[firstColumnOfSecondTableIndex];
				mappingColumnOrigin = unstripped.ColumnOrigins[firstColumnOfSecondTableIndex];
				// The mapping column is removed from the visible view but kept in the engine, and
				// its identity updater is dropped so the remaining updaters still line up by
				// index.
				unstripped = unstripped.StripColumnButDoNotRemoveInEngine(firstColumnOfSecondTableIndex);
				updatePropertiesOnResultColumns.RemoveAt(firstColumnOfSecondTableIndex);
			}
			// The updaters are applied while wrapping the stripped view, giving result columns the
			// properties of their source columns.
			CxxViewResult views = new CxxViewResult(CxxCreateViewResult.Create(unstripped, updatePropertiesOnResultColumns), newProperties, session, methodRegistry, persistFreeColumns: false, mappingColumnId, mappingColumnOrigin);
			log.Debug("Finished calculation join for add columns.");
			properties = null;
			return views;
		}

		/// <summary>
		/// Fills the configuration result and reports every problem to the load report, without
		/// stopping at the first one, and returns whether the join can be built. Match
		/// configurations follow the current table's column order, and additional-column
		/// configurations follow the added table's column order.
		/// </summary>
		private static bool ValidateJoinSettings(PartialDataLoadReport loadReport, AddColumnsConfigurationResult configurationResult, IDictionary<DataColumnSignature, DataColumnSignature> map, HashSet<DataColumnSignature> originalInMapNoLongerPresent, Dictionary<DataColumnSignature, DataColumnSignature> actualAddedButIgnored, Dictionary<DataColumnSignature, DataColumnSignature> addedMapToActual, Dictionary<DataColumnSignature, DataColumnSignature> addedMapToIgnoredActual, Dictionary<DataColumnSignature, CxxDataColumn> addedActualSignatureToCxxDataColumn, List<DataColumnSignature> originalActualSignatures, Dictionary<DataColumnSignature, DataColumnSignature> originalActualToMap, Dictionary<DataColumnSignature, CxxDataColumn> originalActualSignatureToCxxDataColumn, List<DataColumnSignature> addedActualSignatures)
		{
			bool ok = true;
			// Entries whose original column has disappeared are recorded first, before any
			// per-column entries are added.
			configurationResult.AddMatchConfigurationsWhereTheOriginalColumnIsGone(map, originalInMapNoLongerPresent, addedMapToActual, addedMapToIgnoredActual, addedActualSignatureToCxxDataColumn);
			// Each map key with no current column counterpart produces its own error.
			foreach (DataColumnSignature missingMapKey in originalInMapNoLongerPresent)
			{
				loadReport.AddError(Localization.Format(SR.AddColumns_JoinedOriginalColumnDoesNotExist, missingMapKey.Name));
				ok = false;
			}

			// Tracks the added columns used as join keys, so they are not also listed as
			// additional columns.
			HashSet<DataColumnSignature> usedAddedActualSignatures = new HashSet<DataColumnSignature>();
			foreach (DataColumnSignature originalActualSignature in originalActualSignatures)
			{
				// A current column that is a join key gets a match configuration pairing it with
				// its added counterpart.
				if (originalActualToMap.TryGetValue(originalActualSignature, out var mapOriginalKey))
				{
					Column original = new Column(mapOriginalKey, originalActualSignature, originalActualSignatureToCxxDataColumn[originalActualSignature]);
					DataColumnSignature mapAddedKey = map[mapOriginalKey];
					Column added;
					if (addedMapToActual.TryGetValue(mapAddedKey, out DataColumnSignature actualAdded))
					{
						added = new Column(mapAddedKey, actualAdded, addedActualSignatureToCxxDataColumn[actualAdded]);
						usedAddedActualSignatures.Add(actualAdded);
					}
					else
					{
						// The added side of the key was not found, so the match is recorded with a
						// null actual signature and column, and an error is reported.
						ok = false;
						added = new Column(mapAddedKey, null, null);
						loadReport.AddError(Localization.Format(SR.AddColumns_JoinedAddedColumnDoesNotExist, mapAddedKey.Name));
					}
					configurationResult.MatchConfigurations.Add(new MatchConfiguration(original, added));
				}
				else
				{
					// A current column that is not a join key is recorded with itself as both
					// signatures and no added partner.
					Column original = new Column(originalActualSignature, originalActualSignature, originalActualSignatureToCxxDataColumn[originalActualSignature]);
					configurationResult.MatchConfigurations.Add(new MatchConfiguration(original, null));
				}
			}

			// Each added column not used as a key becomes an additional column. The flag is true
			// when the column is found in the dictionary passed as actualAddedButIgnored, and that
			// entry's value is recorded as its configured signature.
			foreach (DataColumnSignature actualAddedSignature in addedActualSignatures)
			{
				if (!usedAddedActualSignatures.Contains(actualAddedSignature))
				{
					if (actualAddedButIgnored.TryGetValue(actualAddedSignature, out var otherSignature))
					{
						Column added = new Column(otherSignature, actualAddedSignature, addedActualSignatureToCxxDataColumn[actualAddedSignature]);
						configurationResult.AdditionalColumnConfigurations.Add(new AdditionalColumnConfiguration(added, true));
					}
					else
					{
						Column added = new Column(actualAddedSignature, actualAddedSignature, addedActualSignatureToCxxDataColumn[actualAddedSignature]);
						configurationResult.AdditionalColumnConfigurations.Add(new AdditionalColumnConfiguration(added, false));	
					}
				}
			}

			// An empty map would give a join with no condition, so it is reported as an error.
			if (map.Count == 0)
			{
				loadReport.AddError(SR.AddColumns_NoJoinSpecified);
				ok = false;
			}
			return ok;
		}

		private static void AppendJoinType(StringBuilder builder, AddColumnsSettings settings)
		{
			// Each keyword is padded with spaces because it is placed directly between the left
			// alias and the right table text.
			switch (settings.JoinType)
			{
				case JoinType.InnerJoin:
					builder.Append(" INNER JOIN ");
					break;
				case JoinType.LeftOuterJoin:
					builder.Append(" LEFT OUTER JOIN ");
					break;
				case JoinType.RightOuterJoin:
					builder.Append(" RIGHT OUTER JOIN ");
					break;
				case JoinType.LeftSingleMatchJoin:
					builder.Append(" LEFT SINGLE MATCH JOIN ");
					break;
				case JoinType.RightSingleMatchJoin:
					builder.Append(" RIGHT SINGLE MATCH JOIN ");
					break;
				case JoinType.FullOuterJoin:
					builder.Append(" FULL OUTER JOIN ");
					break;
				default:
					// Any join type without a case here throws instead of producing a query.
					throw new EnumNotImplementedException<JoinType>(settings.JoinType);
			}
		}

		/// <summary>
		/// Builds one equality between a left key, read through the subquery alias by its signature
		/// name, and the right key. When the types differ, the right side is converted to the left
		/// column's type, as in sub.Id = Integer(right.Key).
		/// </summary>
		private static string GetJoinCondition(DataColumnSignature actualOriginal, DataColumnSignature actualAdded, string escapedSubQueryAlias, string escapedRightTable, AddColumnsSettings settings)
		{
			StringBuilder builder = new StringBuilder();
			Utilities.AppendEscapedIdentifier(builder, ExpressionUtilities.EscapeIdentifier(actualOriginal.Name), escapedSubQueryAlias);
			builder.Append(GetEqualsOperator(settings));
			if (actualOriginal.DataType != actualAdded.DataType)
			{
				builder.Append(actualOriginal.DataType.Name + "(");
				Utilities.AppendEscapedIdentifier(builder, ExpressionUtilities.EscapeIdentifier(actualAdded.Name), escapedRightTable);
				builder.Append(")");
			}
			else
			{
				Utilities.AppendEscapedIdentifier(builder, ExpressionUtilities.EscapeIdentifier(actualAdded.Name), escapedRightTable);
			}
			return builder.ToString();
		}

		/// <summary>
		/// When TreatEmptyValuesAsEqual is set, the &lt;=&gt; operator is used in place of plain =.
		/// </summary>
		private static string GetEqualsOperator(AddColumnsSettings settings)
		{
			if (!settings.TreatEmptyValuesAsEqual)
				return " = ";
			else
				return " <=> ";
		}
	}
}
