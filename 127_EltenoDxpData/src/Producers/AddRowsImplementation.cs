/*
 * Builds an "add rows" result that appends the rows of an added table below an original table, as
 * a UNION ALL view. PerformMatching pairs columns by signatures without content type, using the
 * ignored-column settings and either the stored map or an automatic match. CreateUnionView then
 * walks the original columns and the added columns. It builds parallel select lists for a _T1_ and
 * a _T2_ subquery and one properties updater per result column. CalculateResult validates the
 * mode, runs both steps and packages the outputs. The CalculationMode flags choose whether it
 * fills a configuration result describing the matches, builds the view, or only type checks the
 * query to obtain column properties, and matching problems go to the load report instead of
 * aborting.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using log4net;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

using static Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed.ParsedSelectItem;

namespace Elteno.Dxp.Data.Producers
{
	/// <summary>
	/// State passes between the three methods only through parameters and out values, so nothing is
	/// kept between calls.
	/// </summary>
	internal static class AddRowsImplementation
	{
		/// <summary>
		/// Used only for debug messages when the Data flag is set.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(typeof(AddRowsImplementation));

		/// <summary>
		/// CalculateResult rejects None and rejects Properties combined with any other flag, so the
		/// accepted values are Data, ConfigurationResult, both of these, or Properties alone. Any
		/// mode other than exactly ConfigurationResult builds query parts.
		/// </summary>
		[System.Flags]
		internal enum CalculationMode
		{
			None = 0x00,
			Data = 0x01,
			ConfigurationResult = 0x02,
			/// <summary>
			/// Only calculate properties and configuration result, can't be combined with other calculation modes.
			/// </summary>
			Properties = 0x04
		}

		/// <summary>
		/// Describes which existing String column of the original table can carry the row origin
		/// value. When constructed with useExistingOriginColumn false, the getters report false and
		/// every setter throws InvalidOperationException, so writers must check the setting first.
		/// </summary>
		public class OriginConfiguration
		{
			/// <summary>
			/// Names of unmatched original String columns offered as origin candidates, in the
			/// order seen; SelectedExistingColumn indexes into this list.
			/// </summary>
			public List<string> AvailableExistingColumns { get; }

			private readonly bool useExistingOriginColumn;

			private bool existingIsMissing;

			private bool existingHasWrongDataType;

			/// <summary>
			/// Index into AvailableExistingColumns, or -1 when nothing is selected.
			/// </summary>
			private int selectedExistingColumn;

			public OriginConfiguration(bool useExistingOriginColumn)
			{
				AvailableExistingColumns = new List<string>();
				selectedExistingColumn = -1;
				this.useExistingOriginColumn = useExistingOriginColumn;
			}

			public int SelectedExistingColumn
			{
				get
				{
					return selectedExistingColumn;
				}

				set
				{
					ThrowIfExistingOriginColumnIsNotUsed();
					selectedExistingColumn = value;
				}
			}

			public bool ExistingIsMissing
			{
				get
				{
					if (!useExistingOriginColumn)
					{
						return false;
					}

					// A selection of -1 counts as missing even if the flag was never set; a fresh
					// instance with the setting on returns true.
					return existingIsMissing || SelectedExistingColumn == -1;
				}

				set
				{
					ThrowIfExistingOriginColumnIsNotUsed();
					existingIsMissing = value;
				}
			}

			public bool ExistingHasWrongDataType
			{
				get
				{
					if (!useExistingOriginColumn)
					{
						return false;
					}

					return existingHasWrongDataType;
				}

				set
				{
					ThrowIfExistingOriginColumnIsNotUsed();
					existingHasWrongDataType = value;
				}
			}

			private void ThrowIfExistingOriginColumnIsNotUsed()
			{
				if (!useExistingOriginColumn)
				{
					throw new InvalidOperationException("Existing origin column is not used");
				}
			}
		}

		/// <summary>
		/// Adds origin-column information, fixed by the settings at construction, to the shared
		/// configuration result.
		/// </summary>
		public class AddRowsConfigurationResult : ConfigurationResult
		{
			public OriginConfiguration OriginConfiguration { get; }

			public AddRowsConfigurationResult(AddRowsSettings settings)
			{
				OriginConfiguration = new OriginConfiguration(settings.UseExistingOriginColumn);
			}
		}

		/// <summary>
		/// Indexes the added columns by signature, matches columns, reports map entries whose
		/// original column is gone, then delegates the union build. finalColumnNameToIncludesData
		/// maps each result column name to (has data from original, has data from added). The row
		/// limits default to int.MaxValue, meaning no limit. Returns null in the
		/// ConfigurationResult-only and Properties modes.
		/// </summary>
		public static CxxViewResult CalculateResult(
			AddRowsSettings settings,
			CxxViewResult originalTable,
			CxxViewResult addedTable,
			PartialDataLoadReport loadReport,
			CxxSession session,
			Computations.GlobalMethodRegistry methodRegistry,
			DataProperties.IDataPropertyRegistry propertyRegistry,
			bool importMode,
			CalculationMode calculationMode,
			out Dictionary<string, Pair<bool, bool>> finalColumnNameToIncludesData,
			out AddRowsConfigurationResult configurationResult,
			out Pair<ResultProperties, ImmutableList<ImmutableDataColumnProperties>> properties,
			int originalTableInputRowsToUse = int.MaxValue,
			int addedTableInputRowsToUse = int.MaxValue)
		{
			if (calculationMode == CalculationMode.None)
			{
				throw new InvalidOperationException("No calculation mode set.");
			}
			// For example Properties | Data fails here, while Data | ConfigurationResult passes.
			if (calculationMode.HasFlag(CalculationMode.Properties) && calculationMode != CalculationMode.Properties)
			{
				throw new InvalidOperationException($"{nameof(CalculationMode)}.{nameof(CalculationMode.Properties)} cannot be combined with other modes.");
			}
			if (calculationMode.HasFlag(CalculationMode.Data))
			{
				log.Debug("Adding rows.");
			}

			finalColumnNameToIncludesData = new Dictionary<string, Pair<bool, bool>>();
			configurationResult = new AddRowsConfigurationResult(settings);

			// Uses the same signature form as PerformMatching so matched signatures can be looked
			// up here; added columns must have distinct signatures because Dictionary.Add throws
			// on a duplicate key.
			var actualAddedSignatureToCxxDataColumn = new Dictionary<DataColumnSignature, CxxDataColumn>();

			foreach (var addedColumn in addedTable.Columns)
			{
				actualAddedSignatureToCxxDataColumn.Add(DataColumnSignature.WithoutContentType(addedColumn), addedColumn);
			}

			// match columns
			PerformMatching(
				settings,
				originalTable, addedTable,
				out var map,
				out var originalInMapNoLongerPresent,
				out var originalActualToMap,
				out var actualAddedButIgnored,
				out var addedMapToActual,
				out var addedMapToIgnoredActual,
				out var actualAddedThatAreNotIgnoredNorJoinColumns);

			// Only configuration mode records map entries whose original column disappeared; the
			// errors below are reported in every mode.
			if (calculationMode.HasFlag(CalculationMode.ConfigurationResult))
			{
				configurationResult.AddMatchConfigurationsWhereTheOriginalColumnIsGone(
					map,
					originalInMapNoLongerPresent,
					addedMapToActual,
					addedMapToIgnoredActual,
					actualAddedSignatureToCxxDataColumn);
			}

			foreach (var column in originalInMapNoLongerPresent)
			{
				loadReport.AddError(Localization.Format(Data.Properties.Resources.AddRows_MatchedOriginalColumnDoesNotExist, column.Name));
			}
			// CreateUnionView fills this only in Properties mode, one entry per result column, so
			// it stays empty in other modes.
			var propertiesBuilder = new ImmutableListBuilder<ImmutableDataColumnProperties>();
			var union = CreateUnionView(
				settings, originalTable, addedTable, loadReport, session, methodRegistry, propertyRegistry, importMode, calculationMode,
				finalColumnNameToIncludesData,
				configurationResult,
				propertiesBuilder,
				map,
				originalActualToMap,
				addedMapToActual,
				actualAddedSignatureToCxxDataColumn,
				actualAddedThatAreNotIgnoredNorJoinColumns,
				actualAddedButIgnored,
				originalTableInputRowsToUse,
				addedTableInputRowsToUse,
				out var resultProperties);

			if (calculationMode.HasFlag(CalculationMode.Data))
			{
				log.Debug("Finished adding rows.");
			}

			var defaultColumnProperties = propertiesBuilder.Build();
			properties = new Pair<ResultProperties, ImmutableList<ImmutableDataColumnProperties>>(resultProperties, defaultColumnProperties);
			return union;
		}

		/// <summary>
		/// The first pass decides what the added side contributes for each original column: the
		/// matched added column, cast to a common type if the types differ, a constant origin
		/// value, or a typed null. The second pass appends added columns not consumed by a match
		/// and not ignored, with nulls on the original side. All query lists and the updaters grow
		/// in step, so index i of each refers to the same result column; the Properties branch
		/// depends on this.
		/// </summary>
		private static CxxViewResult CreateUnionView(
			AddRowsSettings settings,
			CxxViewResult originalTable,
			CxxViewResult addedTable,
			PartialDataLoadReport loadReport,
			CxxSession session,
			Computations.GlobalMethodRegistry methodRegistry,
			DataProperties.IDataPropertyRegistry propertyRegistry,
			bool importMode,
			CalculationMode calculationMode,
			Dictionary<string, Pair<bool, bool>> finalColumnNameToIncludesData,
			AddRowsConfigurationResult configurationResult,
			ImmutableListBuilder<ImmutableDataColumnProperties> propertiesBuilder,
			IDictionary<DataColumnSignature, DataColumnSignature> map,
			Dictionary<DataColumnSignature, DataColumnSignature> originalActualToMap,
			Dictionary<DataColumnSignature, DataColumnSignature> addedMapToActual,
			IDictionary<DataColumnSignature, CxxDataColumn> actualAddedSignatureToCxxDataColumn,
			HashSet<DataColumnSignature> actualAddedThatAreNotIgnoredNorJoinColumns,
			Dictionary<DataColumnSignature, DataColumnSignature> actualAddedButIgnored,
			int originalTableInputRowsToUse,
			int addedTableInputRowsToUse,
			out ResultProperties resultProperties)
		{
			// In Properties mode this is replaced with empty properties when there are no result
			// columns.
			resultProperties = ResultProperties.Merge(originalTable.ResultProperties, addedTable.ResultProperties);

			var typeCheckContext = new QualifiedTypeCheckContext(methodRegistry, propertyRegistry, session);
			// Each input view is registered under its own name plus a suffix, so the two
			// subselects address their source views separately even if both views share a name.
			var viewNameT1 = $"{originalTable.View.ViewName}_T1";
			var viewNameT2 = $"{addedTable.View.ViewName}_T2";

			typeCheckContext.Add(originalTable.View, viewNameT1);
			typeCheckContext.Add(addedTable.View, viewNameT2);

			// One updater per result column in output order; each turns the type-checked column
			// properties into the final ones.
			var updaters = new List<Cxx.PropertiesUpdater>();
			var metadataBuilder = new MetadataBuilder(propertyRegistry);
			metadataBuilder.Add(session, methodRegistry, originalTable.View, viewNameT1);
			metadataBuilder.Add(session, methodRegistry, addedTable.View, viewNameT2);

			// Build select, total select, projection and projection aliases lists from the corresponding columns of the original and added tables.
			var originalTableQuery_Unpatched_Select = new ImmutableListBuilder<ParsedSelectItem>();
			// The unpatched list above is the select list of the original-side subquery over
			// viewNameT1; this one projects the union's first branch from _T1_.
			var originalTableQuery_Select = new ImmutableListBuilder<ParsedSelectItem>();
			// Select list of the added-side subquery over viewNameT2, aliased to the result column
			// names.
			var addedTableQuery_TotalSelect = new ImmutableListBuilder<ParsedSelectItem>();
			// Projects the union's second branch from _T2_; the aliases list below names the
			// union's columns.
			var addedTableQuery_Projection = new ImmutableListBuilder<ParsedSelectItem>();
			// Outer select from _Union_, giving the final columns their names.
			var addedTableQuery_Projection_Free = new ImmutableListBuilder<ParsedSelectItem>();
			var addedTableQuery_ProjectionAliases = new ImmutableListBuilder<ParsedAlias>();

			// Added signatures consumed by a match, so the second pass does not add them again.
			var actualColumnSignaturesAlreadyAdded = new HashSet<DataColumnSignature>();

			var columnNames = new List<string>();

			// Stays true while no unmatched original column with the configured origin name has
			// been seen; checked after both passes.
			bool useExistingOriginColumn = true;

			#region Setup original table part of query.
			foreach (var originalColumn in originalTable.Columns)
			{
				var columnName = originalColumn.Properties.Name;
				columnNames.Add(columnName);

				DataType patchedColumnType = null;

				var originalActualSignature = DataColumnSignature.WithoutContentType(originalColumn);
				if (originalActualToMap.TryGetValue(originalActualSignature, out var originalColumnSignature) == false)
				{
					// The column is unmatched in the original table.
					if (columnName.EqualsOrdinal(settings.RowSourceColumnName) && settings.UseExistingOriginColumn && originalColumn.DataType == DataType.String)
					{
						// The enclosing condition includes settings.UseExistingOriginColumn, so
						// the OriginConfiguration setters cannot throw here.
						if (calculationMode.HasFlag(CalculationMode.ConfigurationResult))
						{
							// The index is taken before the Add, so it points at the name being
							// added; with two names already listed the selection becomes 2.
							configurationResult.OriginConfiguration.SelectedExistingColumn = configurationResult.OriginConfiguration.AvailableExistingColumns.Count;
							configurationResult.OriginConfiguration.AvailableExistingColumns.Add(columnName);
						}
						// Original rows keep their own values, while added rows get
						// NewRowSourceValue, so each row shows its source.
						if (calculationMode != CalculationMode.ConfigurationResult)
						{
							// The unmatched column is an existing column that has the column name specified.
							// Fill with new value in the added table part of query instead.
							addedTableQuery_TotalSelect.Add(
								Constant(settings.NewRowSourceValue, DataType.String, columnName));
						}

						useExistingOriginColumn = false; // We are using the specified existing column. Don't add a new "Source" column.
					}
					else
					{
						// Same name with the setting on but not of type String: reported as the
						// wrong type, then handled like any other unmatched column.
						if (columnName.EqualsOrdinal(settings.RowSourceColumnName) && settings.UseExistingOriginColumn)
						{
							if (calculationMode.HasFlag(CalculationMode.ConfigurationResult))
							{
								configurationResult.OriginConfiguration.ExistingHasWrongDataType = true;
							}
							loadReport.AddError(Localization.Format(Data.Properties.Resources.AddRows_SpecifiedExistingOriginColumnIsOfWrongDataType, settings.RowSourceColumnName, DataType.String.Name));

							// Also suppresses the missing-column error, since a column with that
							// name does exist.
							useExistingOriginColumn = false;
						}
						if (calculationMode.HasFlag(CalculationMode.ConfigurationResult))
						{
							var originColumn = new ConfigurationResult.Column(originalActualSignature, originalActualSignature, originalColumn);
							configurationResult.MatchConfigurations.Add(new ConfigurationResult.MatchConfiguration(originColumn, null));
							if (originalActualSignature.DataType == DataType.String)
							{
								configurationResult.OriginConfiguration.AvailableExistingColumns.Add(columnName);
							}
						}
						// Added rows get nulls of the original column's type.
						if (calculationMode != CalculationMode.ConfigurationResult)
						{
							// The column will be filled with null.
							addedTableQuery_TotalSelect.Add(Cast(Null, originalColumn.Properties.DataType, columnName));
							finalColumnNameToIncludesData[columnName] = new Pair<bool, bool>(true, false);
						}
					}
				}
				else
				{
					// originalColumnSignature is the map key this original column matched; the map
					// gives the added signature it is paired with.
					var mappedAddedSignature = map[originalColumnSignature];
					// A miss means the paired added signature did not match any added column that
					// is not ignored.
					if (addedMapToActual.TryGetValue(mappedAddedSignature, out var addedColumnSignature) == false)
					{
						// The column has not been matched to any column in the added table.
						if (calculationMode.HasFlag(CalculationMode.ConfigurationResult))
						{
							var originColumn = new ConfigurationResult.Column(originalColumnSignature, originalActualSignature, originalColumn);
							var addedColumn = new ConfigurationResult.Column(mappedAddedSignature, null, null);
							configurationResult.MatchConfigurations.Add(
								new ConfigurationResult.MatchConfiguration(
									originColumn,
									addedColumn));
						}
						if (calculationMode != CalculationMode.ConfigurationResult)
						{
							if (calculationMode.HasFlag(CalculationMode.Data))
							{
								log.Debug("Failed to find all columns necessary for an add rows operation");
							}

							addedTableQuery_TotalSelect.Add(
								Cast(Null, originalColumn.Properties.DataType, columnName));
							finalColumnNameToIncludesData[columnName] = new Pair<bool, bool>(true, false);
						}
						loadReport.AddError(Localization.Format(Data.Properties.Resources.AddRows_MatchedAddedColumnDoesNotExist, mappedAddedSignature.Name));
					}
					else
					{
						// The column has been matched to a column in the added table.
						actualColumnSignaturesAlreadyAdded.Add(addedColumnSignature);

						if (calculationMode.HasFlag(CalculationMode.ConfigurationResult))
						{
							var originColumn = new ConfigurationResult.Column(originalColumnSignature, originalActualSignature, originalColumn);
							var addedColumn = new ConfigurationResult.Column(mappedAddedSignature, addedColumnSignature, actualAddedSignatureToCxxDataColumn[addedColumnSignature]);
							configurationResult.MatchConfigurations.Add(new ConfigurationResult.MatchConfiguration(originColumn, addedColumn));
						}
						if (calculationMode != CalculationMode.ConfigurationResult)
						{
							// The original column's row data type is compared with the matched
							// added column's signature type.
							var originalColumnType = originalColumn.RowValues.DataType;
							if (addedColumnSignature.DataType != originalColumnType)
							{
								// UNION ALL needs one type per column, so both branches are cast
								// to a common type without loss of range, or to String when none
								// exists. patchedColumnType is read again below to cast the
								// original side.
								if (!originalColumnType.TryGetCommonDataTypeWithoutLossOfRange(addedColumnSignature.DataType, out patchedColumnType))
								{
									patchedColumnType = DataType.String;
								}
								addedTableQuery_TotalSelect.Add(Cast(Column(new QualifiedName(addedColumnSignature.Name, viewNameT2)), patchedColumnType, columnName));
							}
							else
							{
								// types match, no need to cast
								addedTableQuery_TotalSelect.Add(Column(new QualifiedName(addedColumnSignature.Name, viewNameT2), columnName));
							}
							finalColumnNameToIncludesData[columnName] = new Pair<bool, bool>(true, true);
						}
					}
				}

				// The query and properties work below is skipped only in ConfigurationResult-only
				// mode.
				if (calculationMode != CalculationMode.ConfigurationResult)
				{
					var originalColumnProperties = originalColumn.Properties;
					// Copies onto the result column only the original properties it lacks, so
					// existing values win; when nothing is missing the same instance is returned.
					updaters.Add(
						props =>
						{
							var wrappedPropContainer = new WrappedPropertyContainer(props);
							bool propertiesWereModified = false;
							foreach (var propName in originalColumnProperties.PropertyNames)
							{
								if (wrappedPropContainer.PropertyExists(propName) == false)
								{
									propertiesWereModified = true;
									wrappedPropContainer.SetProperty(propName, originalColumnProperties.GetProperty(propName));
								}
							}

							if (!propertiesWereModified)
							{
								return props;
							}

							return new ImmutableDataColumnProperties(wrappedPropContainer);
						});

					// Mirrors the cast on the added side so both union branches have the patched
					// type.
					if (patchedColumnType != null)
					{
						originalTableQuery_Unpatched_Select.Add(Cast(Column(new QualifiedName(columnName, viewNameT1)), patchedColumnType, columnName));
					}
					else
					{
						originalTableQuery_Unpatched_Select.Add(Column(new QualifiedName(columnName, viewNameT1), columnName));
					}
					// The _T1_, _T2_ and _Union_ qualifiers must equal the aliases given to the
					// subqueries and the union below.
					originalTableQuery_Select.Add(Column(new QualifiedName(columnName, "_T1_")));
					addedTableQuery_Projection.Add(Column(new QualifiedName(columnName, "_T2_")));
					addedTableQuery_ProjectionAliases.Add(new ParsedAlias(columnName));
					addedTableQuery_Projection_Free.Add(Column(new QualifiedName(columnName, "_Union_"), columnName));
				}
			}
			#endregion

			// Seeded with every original column name, so names for added-only columns and the new
			// source column avoid the original names.
			UniqueNameGenerator columnNameGenerator = new UniqueNameGenerator(columnNames);

			#region Setup added table part of query.
			foreach (var addedColumn in addedTable.Columns)
			{
				var addedColumnName = addedColumn.Properties.Name;
				var addedColumnSignature = DataColumnSignature.WithoutContentType(addedColumn);
				// A column becomes a new result column if it is not ignored and no map value
				// matched it, or if no match consumed it and it is not ignored. The remaining
				// columns are skipped.
				if (actualAddedThatAreNotIgnoredNorJoinColumns.Contains(addedColumnSignature)
					|| (actualColumnSignaturesAlreadyAdded.Contains(addedColumnSignature) == false && actualAddedButIgnored.ContainsKey(addedColumnSignature) == false))
				{
					if (calculationMode.HasFlag(CalculationMode.ConfigurationResult))
					{
						var col = new ConfigurationResult.Column(addedColumnSignature, addedColumnSignature, addedColumn);
						configurationResult.AdditionalColumnConfigurations.Add(new ConfigurationResult.AdditionalColumnConfiguration(col, false));
					}
					if (calculationMode != CalculationMode.ConfigurationResult)
					{
						// On a clash with an original name the generator returns another name, and
						// that name is used in every list below.
						var uniqueColumnName = columnNameGenerator.CreateUniqueName(addedColumnName);
						// Column from added table does not exist in original table or has been ignored.
						originalTableQuery_Unpatched_Select.Add(Cast(Null, addedColumn.Properties.DataType, uniqueColumnName));
						addedTableQuery_TotalSelect.Add(Column(new QualifiedName(addedColumnName, viewNameT2), uniqueColumnName));
						originalTableQuery_Select.Add(Column(new QualifiedName(uniqueColumnName, "_T1_")));
						addedTableQuery_Projection.Add(Column(new QualifiedName(uniqueColumnName, "_T2_")));
						addedTableQuery_ProjectionAliases.Add(new ParsedAlias(uniqueColumnName));
						addedTableQuery_Projection_Free.Add(Column(new QualifiedName(uniqueColumnName, "_Union_"), uniqueColumnName));
						// Copy all properties.
						var addedColumnProperties = addedColumn.Properties;
						// Replaces the properties wholesale with the added column's own, unlike
						// the merge used for original columns.
						updaters.Add(
							props =>
							{
								return new ImmutableDataColumnProperties((IDataPropertiesAccessor)addedColumnProperties);
							});
						finalColumnNameToIncludesData[uniqueColumnName] = new Pair<bool, bool>(false, true);
					}
				}
				else if (!actualColumnSignaturesAlreadyAdded.Contains(addedColumnSignature) && calculationMode.HasFlag(CalculationMode.ConfigurationResult))
				{
					// Add ignored with additional matches.
					var addedColumn2 = new ConfigurationResult.Column(actualAddedButIgnored[addedColumnSignature], addedColumnSignature, addedColumn);
					// Reached only for ignored columns, since the first condition failed and no
					// match consumed the column; the lookup yields the ignore entry it matched,
					// and true marks it as ignored.
					configurationResult.AdditionalColumnConfigurations.Add(new ConfigurationResult.AdditionalColumnConfiguration(addedColumn2, true));
				}
			}
			#endregion

			// Still true only if no unmatched original column carried the configured origin name.
			if (useExistingOriginColumn && settings.UseExistingOriginColumn)
			{
				if (calculationMode.HasFlag(CalculationMode.ConfigurationResult))
				{
					configurationResult.OriginConfiguration.ExistingIsMissing = true;
				}
				loadReport.AddError(Localization.Format(Data.Properties.Resources.AddRows_SpecifiedExistingOriginColumnDoesNotExist, settings.RowSourceColumnName));
			}

			// Configuration-only callers need nothing past the configuration result.
			if (calculationMode == CalculationMode.ConfigurationResult)
			{
				return null;
			}

			// No select items means no result columns: empty properties in Properties mode and an
			// empty view otherwise.
			if (originalTableQuery_Unpatched_Select.Count == 0 || addedTableQuery_TotalSelect.Count == 0)
			{
				if (calculationMode == CalculationMode.Properties)
				{
					resultProperties = new ResultProperties();
					return null;
				}
				return CxxViewResult.CreateEmpty(session, methodRegistry);
			}

			// Adds the origin column last, with OriginalRowSourceValue for original rows and
			// NewRowSourceValue for added rows.
			if (settings.CreateNewSourceColumn)
			{
				var uniqueColumnName = columnNameGenerator.CreateUniqueName(settings.RowSourceColumnName);
				originalTableQuery_Unpatched_Select.Add(Constant(settings.OriginalRowSourceValue, DataType.String, uniqueColumnName));
				addedTableQuery_TotalSelect.Add(Constant(settings.NewRowSourceValue, DataType.String, uniqueColumnName));
				originalTableQuery_Select.Add(Column(new QualifiedName(uniqueColumnName, "_T1_")));
				addedTableQuery_Projection.Add(Column(new QualifiedName(uniqueColumnName, "_T2_")));
				addedTableQuery_ProjectionAliases.Add(new ParsedAlias(uniqueColumnName));
				addedTableQuery_Projection_Free.Add(Column(new QualifiedName(uniqueColumnName, "_Union_"), uniqueColumnName));
				// The identity updater keeps the updaters aligned with the result columns.
				updaters.Add(props => props);
			}

			// Create projected subselects of original and added tables respectively.
			ParsedSelectStatement unionT1SubSelect = ParsedSelectStatement.Select(originalTableQuery_Unpatched_Select.Build()).From(viewNameT1);
			ParsedSelectStatement unionT2SubSelect = ParsedSelectStatement.Select(addedTableQuery_TotalSelect.Build()).From(viewNameT2);
			// int.MaxValue means no limit; otherwise only rows whose internal row index is below
			// the limit are read, so 100 keeps the rows with indexes under 100.
			if (originalTableInputRowsToUse < int.MaxValue)
			{
				var whereClauseT1Subselect = LessThan(InternalRowIndex, Constant(originalTableInputRowsToUse, DataType.Integer));
				unionT1SubSelect = unionT1SubSelect.Where(whereClauseT1Subselect);
			}
			if (addedTableInputRowsToUse < int.MaxValue)
			{
				var whereClauseT2Subselect = LessThan(InternalRowIndex, Constant(addedTableInputRowsToUse, DataType.Integer));
				unionT2SubSelect = unionT2SubSelect.Where(whereClauseT2Subselect);
			}

			// These aliases are the qualifiers used in the projection lists built above.
			ParsedSubQuery unionT1 = unionT1SubSelect.AsSubQuery("_T1_");
			ParsedSubQuery unionT2 = unionT2SubSelect.AsSubQuery("_T2_");
			// The union takes the _T1_ columns from the first branch and the _T2_ columns from the
			// second and names them with the aliases; the outer select reads them from _Union_.
			ParsedSelectStatement union = ParsedSelectStatement.Select(addedTableQuery_Projection_Free.Build())
				.From(unionT1.UnionAll(unionT2, originalTableQuery_Select.Build(), addedTableQuery_Projection.Build(), addedTableQuery_ProjectionAliases.Build()).As("_Union_"));

			// A new GUID names the view; the _T1 and _T2 view names resolve through
			// typeCheckContext, with viewNameT1 passed as the last argument.
			var typeCheckedExpression = CreateViewExpressionParsed.Create(Guid.NewGuid().ToString(), new QueryExpressionParsed(union, null)).CreateTypecheckedExpression(typeCheckContext, viewNameT1);

			// Properties mode stops after type checking and applies updaters[i] to result column
			// i, relying on the index alignment.
			if (calculationMode == CalculationMode.Properties)
			{
				// If only asking for properties, return no View result.
				var resultColumns = typeCheckedExpression.ColumnProperties;
				for (int i = 0; i < resultColumns.Count; ++i)
				{
					propertiesBuilder.Add(updaters[i](resultColumns[i]));
				}
				return null;
			}

			// Create union table.
			return new CxxViewResult(CxxCreateViewResult.Create(CxxCreateViewResult.Create(typeCheckedExpression, metadataBuilder.Build(), session, importMode), updaters), resultProperties, session, methodRegistry);
		}

		/// <summary>
		/// Added columns are split by IgnoredColumns into ignored ones (actualAddedButIgnored, read
		/// elsewhere as actual signature to ignore entry) and others. The map is settings.Map, or
		/// an automatic match when PerformAutomaticMatch is set. Original columns are matched
		/// against the map keys and the map values against the added columns that are not ignored.
		/// The unmatched keys are reported by the caller as missing originals, and the unmatched
		/// added columns become new result columns. addedMapToIgnoredActual inverts the ignored
		/// mapping.
		/// </summary>
		private static void PerformMatching(
			AddRowsSettings settings,
			CxxViewResult originalTable,
			CxxViewResult addedTable,
			out IDictionary<DataColumnSignature, DataColumnSignature> map,
			out HashSet<DataColumnSignature> originalInMapNoLongerPresent,
			out Dictionary<DataColumnSignature, DataColumnSignature> originalActualToMap,
			out Dictionary<DataColumnSignature, DataColumnSignature> actualAddedButIgnored,
			out Dictionary<DataColumnSignature, DataColumnSignature> addedMapToActual,
			out Dictionary<DataColumnSignature, DataColumnSignature> addedMapToIgnoredActual,
			out HashSet<DataColumnSignature> actualAddedThatAreNotIgnoredNorJoinColumns)
		{
			// Content type is dropped so that it plays no part in matching.
			var originalColumnSignatures = new List<DataColumnSignature>();
			foreach (var addedColumn in originalTable.Columns)
			{
				originalColumnSignatures.Add(DataColumnSignature.WithoutContentType(addedColumn));
			}

			// Start with tentative ignore actuals, from first ignore.
			var actualAddedWithoutContentType = new List<DataColumnSignature>();
			foreach (var column in addedTable.Columns)
			{
				actualAddedWithoutContentType.Add(DataColumnSignature.WithoutContentType(column));
			}
			// Ignore entries use the Default behaviour, while the map matches that follow use
			// UseColumnProducerNameIfApplicable; the third output is discarded.
			DataColumnSignature.Match(actualAddedWithoutContentType, settings.IgnoredColumns, DataColumnSignature.MatchBehavior.Default,
				out actualAddedButIgnored,
				out var actualAddedButNotIgnored,
				out var _);

			// Update map if settings say to perform automatic match, possibly including ignored columns.
			map = settings.Map;
			// An automatic match replaces settings.Map entirely and only considers added columns
			// that are not ignored.
			if (settings.PerformAutomaticMatch)
			{
				var actualAddedButNotIgnoredList = actualAddedButNotIgnored.ToList();
				map = DataColumnSignature.AutomaticMatch(
					originalColumnSignatures,
					actualAddedButNotIgnoredList,
					DataColumnSignature.MatchBehavior.UseColumnProducerNameIfApplicable);
			}

			// Original side matching from map, only positive name hits.
			DataColumnSignature.Match(originalColumnSignatures, map.Keys, DataColumnSignature.MatchBehavior.UseColumnProducerNameIfApplicable,
				out originalActualToMap,
				out var mapNotMatchingNorIgnoredMappingActuals,
				out originalInMapNoLongerPresent);
			// Added side matching for display purposes, only positive name hits.
			DataColumnSignature.Match(map.Values, actualAddedButNotIgnored, DataColumnSignature.MatchBehavior.UseColumnProducerNameIfApplicable,
				out addedMapToActual,
				out var actualsMappedTo,
				out actualAddedThatAreNotIgnoredNorJoinColumns);
			// Inverted added side matching for display purposes.
			addedMapToIgnoredActual = actualAddedButIgnored.ToDictionary(kvp => kvp.Value, kvp => kvp.Key);
		}
	}
}
