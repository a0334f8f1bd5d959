using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Operations;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Internal;

#pragma warning disable S1699 // "BuildViews" should not be called from constructors

namespace Elteno.Dxp.Application.Visuals {
	/// <summary>
	/// Internal model holding the actual data used to build and draw the plot ("TableCellBag").
	/// The hierarchy tables are run in order, but only the inner build is done on demand. 
	/// There are several intermediary views for example to show all labels on axes, even if they are empty. 
	/// If the configuration is changed the BuildResult property must becomes invalid and cause all the tables to be recalculated.
	/// </summary>
	internal sealed partial class PlotDataModel : DocumentNode {
		internal override void ShareNode(SharedComponentFactory sharedComponentFactory) {
			base.ShareNode(sharedComponentFactory);
			sharedComponentFactory.Get(externalEventManager, value => { externalEventManager = value; });
		}

		internal override void UnshareNode(SharedComponentFactory sharedComponentFactory) {
			base.UnshareNode(sharedComponentFactory);
			sharedComponentFactory.Get(externalEventManager, value => { externalEventManager = value; });
		}

		internal override void WPS_TearDownExternalEventHandlers() {
			ExternalEventManager eventManager;
			// A session override takes priority over the node's own event manager.
			if(!SessionOverrides.CurrentOverrides.TryGetValue(this, out eventManager))
				eventManager = this.externalEventManager;

			eventManager?.Dispose();
		}
		

		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			SerializeProperty(info, context, this.buildResult);
			SerializeProperty(info, context, this.views);
		}

		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager) {
			base.DeclareInternalEventHandlers(eventManager);
			var dataConfigurationProvider = Context.GetService<IPlotDataConfigurationProvider>();
			// The build result is kept valid by PerformBuildViews and is invalidated whenever the
			// data configuration trigger fires.
			eventManager.AddInvariantKeeper(PerformBuildViews, PrivatePropertyNames.BuildResult, dataConfigurationProvider.DataConfigurationTrigger);
		}

		private static Trigger CreateMarkingSelectionReferenceTrigger(DataMarkingSelection dataMarkingSelection) {
			return Trigger.CreatePropertyTrigger(dataMarkingSelection, DataSelection.PropertyNames.Selection);
		}

		private void BuildViews() {
			// Rebuilds the views only when the build result invariant has been broken.
			EnsureInvariantHolds(PrivatePropertyNames.BuildResult);
		}

		private DataView2 GetView(string viewKey) {
			// The views are made current before the lookup. A missing key returns null instead of
			// throwing.
			BuildViews();
			DataView2 view;
			if(!views.TryGetValue(viewKey, out view)) {
				return null;
			}
			return view;
		}
		
		private PlotDataConfiguration GetDataConfiguration() {
			return Context.GetService<IPlotDataConfigurationProvider>().DataConfiguration;
		}

		/// <summary>
		/// Goes through the hierarchy tables and build a query from using the result tables.
		/// Presumes that the hierarchy queries are valid.
		/// </summary>
		/// <param name="measures">Additional measures</param>
		/// <param name="context">The context</param>
		/// <param name="metadataBuilder">The metadata builder</param>
		/// <param name="freeColumnMarkerToTable">The free column table markers</param>
		/// <returns>A <see cref="Query" /> that can be used to build a <see cref="DataView2"/>.</returns>
		public Query GetQuery(List<PlotDataExpressionColumnConfiguration> measures, QualifiedTypeCheckContext context, MetadataBuilder metadataBuilder, out Dictionary<string, DataTable> freeColumnMarkerToTable) {
			var configuration = GetDataConfiguration().CreateWithAdditionalMeasures(measures);
			// OVER expressions are rejected before any view is read or any context is changed.
			if(configuration.GetAllExpressions(false).Any(expression => expression.HasOverMethod)) {
				throw ExceptionHelper.InvalidOperation("OVER expressions are not supported.");
			}

			var innerPostfix = "";

			var hierarchySources = new Dictionary<AxisInformation, QuerySourceFromView>();
			foreach(PlotDataAxisConfiguration axisConfiguration in configuration.CategoricalNonEmptyAxisConfigurationsIncludingContinuousBinning) {
				if(axisConfiguration.IsInner) {
					// Only outer axes can be queried here; hierarchy table names are built with an
					// empty inner postfix.
					throw ExceptionHelper.InvalidOperation("GetQuery does not support inner views.");
				}
				var viewKey = PlotDataModelNames.GetUnfilteredHierarchyTableName(innerPostfix, axisConfiguration.Name);
				// The indexer throws if the hierarchy view has not been built; the caller must
				// build the views before calling this method.
				var source = views[viewKey];

				// The hierarchy table is a hypertemporary table by construction and we wish to preserve the RowId's when going into the next table, therefore we need a context that now includes it. 
				var context2 = new QualifiedTypeCheckContext(context.GlobalMethodRegistry, context.PropertyRegistry, context.Session);
				context2.Add(source);
				context.Add(source);
				metadataBuilder.Add(source);
				// Create an axis information based on the hierarchy expression of the axis that ordered the source.
				var axisInformation = new AxisInformation(new QualifiedName(axisConfiguration.Name, null), axisConfiguration.HierarchyExpression, axisConfiguration.KeyExpressions, axisConfiguration.IsInner, axisConfiguration.CategoryMode, axisConfiguration.LevelCount);
				hierarchySources.Add(axisInformation, new QuerySourceFromView(configuration, source, context2));
			}

			// An empty prefix and an empty inner view map build the query for the outer hierarchy
			// only.
			var viewQuery = BuildViewQuery(string.Empty, configuration, hierarchySources, false, false, new Dictionary<AxisInformation, DataView2>(), null, null, null, null, null, out freeColumnMarkerToTable, out _, out _);
			return viewQuery;
		}

		/// <summary>
		/// Take the tables containing the hierarchy and turn it into a query with post aggregation applied (as a new table).
		/// </summary>
		/// <param name="conf">The plot data configuration</param>
		/// <param name="parentTableInfo">The parent table info</param>
		/// <param name="isInner">Boolean value indicating whether the inner or outer hierarchy is used</param>
		/// <returns>A query source object</returns>
		private static QuerySource CreatePostAggregateQuery(PlotDataConfiguration conf, QuerySource parentTableInfo, bool isInner) {
			// Without post aggregating expressions the parent source is returned unchanged and no
			// extra subqueries are created.
			if(conf.HasNoPostAggregatingExpressions) {
				return parentTableInfo;
			}

			// Maps each hierarchical axis name to its per level column names, so references to an
			// axis can be rewritten level by level.
			var axisReferToMap = new Dictionary<string, List<QualifiedName>>();
			foreach(var axisConfiguration in conf.GetCategoricalNonEmptyAxisConfigurationsIncludingContinuousBinning(isInner).Where(ac => ac.HierarchyExpression != null)) {
				var axisName = axisConfiguration.Name;
				var hierarchyExpressionReplacement = new List<QualifiedName>();
				for(int i = 0; i < axisConfiguration.LevelCount; i++) {
					hierarchyExpressionReplacement.Add(new QualifiedName(PlotDataModelNames.GetAxisLevelColumnName(axisName, i), null));
				}
				axisReferToMap.Add(axisName, hierarchyExpressionReplacement);
			}

			var hierarchyColumnNames = new HashSet<string>();
			foreach(var hierarchyAxisConfiguration in conf.GetCategoricalNonEmptyAxisConfigurationsIncludingContinuousBinning(isInner).Where(ac => ac.HierarchyExpression != null)) {
				hierarchyColumnNames.Add(hierarchyAxisConfiguration.Name);
			}

			var nameToThenLevelForStartMap = CalculateNameToThenLevelForStartMap(conf, isInner);

			var currentIteration = 0;
			var more = true;
			var table = parentTableInfo;
			var unpivotCategories = conf.UnpivotCategories;

			while(more) {
				more = false;
				var queryBuilder = QueryBuilder.CreateNonAggregated("PostAggregate" + currentIteration, table);

				var namesAddedInCurrentIteration = new HashSet<string>();
				//All the THEN axes and measure names are in scope since they are simple measures and we won't do anything to them.
				var nonRewritableName = conf.TypeCheckContext.ThenReferrableAxisNamesAndDataTypes.Keys.Select(axisName => new QualifiedName(axisName, table.TableName)).ToList();
				// Copy measures that are not invalid in this iteration.
				foreach(var measureColumn in conf.ValidExpressionColumns) {
					if(measureColumn.IsInner && !isInner) {
						continue;
					}

					int numberOfPostAggregationAppliedToMeasure;
					if(!nameToThenLevelForStartMap.TryGetValue(measureColumn.ColumnName.Name, out numberOfPostAggregationAppliedToMeasure)) {
						numberOfPostAggregationAppliedToMeasure = 0;
					}
					// The pass index relative to this measure's own start, clamped at 0. Example:
					// start 2 at iteration 3 applies the expression at index 1.
					var numberOfPostAggregationToApply = currentIteration - numberOfPostAggregationAppliedToMeasure < 0 ? 0 : currentIteration - numberOfPostAggregationAppliedToMeasure;
					var expressionParsed = measureColumn.Expression.PostAggregateExpressions.Skip(numberOfPostAggregationToApply).FirstOrDefault();

					// A missing expression means all passes are done; a start above the current
					// iteration means the measure must wait, so it is carried along unchanged.
					if(expressionParsed == null || numberOfPostAggregationAppliedToMeasure > currentIteration) {
						continue;
					}

					//If we have done any replacement, we need to do another view for the rest.
					more = true;
					// One entry per unpivot category, all the same expression, so the rewrite gets
					// a list sized to the categories.
					var axisReferToList = unpivotCategories.Select(c => expressionParsed).ToList();
					//If there are no categories, we need to do at least one replacement.
					if(axisReferToList.Count == 0) {
						axisReferToList.Add(expressionParsed);
					}
					var measureName = measureColumn.ColumnName.Name;
					var expressionColumnNameAqn = new QualifiedName(measureName, table.TableName);
					var postAggregateExpressionColumn = RewritePostAggregateExpression(conf, unpivotCategories, axisReferToList, axisReferToMap, hierarchyColumnNames, expressionColumnNameAqn, nonRewritableName);
					namesAddedInCurrentIteration.Add(expressionColumnNameAqn.Name);
					queryBuilder.AddExpression(postAggregateExpressionColumn.Expression, expressionColumnNameAqn.Name, out _);
				}

				// Copy ContinuousNonEmpty axes that are not invalid in this iteration.
				foreach(var axisConfiguration in conf.ContinuousNonEmptyAxisConfigurations) {
					if(axisConfiguration.IsInner && !isInner) {
						continue;
					}

					int numberOfPostAggregationAppliedToAxis;
					if(!nameToThenLevelForStartMap.TryGetValue(axisConfiguration.Name, out numberOfPostAggregationAppliedToAxis)) {
						numberOfPostAggregationAppliedToAxis = 0;
					}
					var shiftedPostAggregateIndex = currentIteration - numberOfPostAggregationAppliedToAxis < 0 ? 0 : currentIteration - numberOfPostAggregationAppliedToAxis;
					// Expressions without a post aggregate at this index get the identity
					// expression, so every expression of the axis keeps its position in the list.
					var referToList = axisConfiguration.Expressions.Select(e => e.PostAggregateExpressions.Skip(shiftedPostAggregateIndex).FirstOrDefault() ?? PostAggregateIdentityExpression).ToList();
					// An axis is rewritten only if at least one of its expressions has real work
					// in this pass and its start level has been reached.
					if(referToList.All(pae => pae == PostAggregateIdentityExpression) || numberOfPostAggregationAppliedToAxis > currentIteration) {
						continue;
					}

					more = true;
					var continuousAxisNameAqn = new QualifiedName(axisConfiguration.Name, table.TableName);
					var axisColumn = RewritePostAggregateExpression(conf, unpivotCategories, referToList, axisReferToMap, hierarchyColumnNames, continuousAxisNameAqn, nonRewritableName);
					namesAddedInCurrentIteration.Add(axisConfiguration.Name);
					queryBuilder.AddExpression(axisColumn.Expression, axisConfiguration.Name, out _);
				}

				// Fallback if no columns had been selected we need to make sure the source table is still referenced.
				if(!more) {
					namesAddedInCurrentIteration.Add("__Dummy_Constant__");
				}

				// Propagate all rest columns, currently created columns are excluded.
				queryBuilder.PropagateAllSourceColumnsExcept(namesAddedInCurrentIteration);
				table = new QuerySourceFromSubQuery(conf, queryBuilder.Build());
				currentIteration++;
			}
			// The last loop pass adds no rewrites and only passes the columns through; this final
			// step then removes the row id column used while post aggregating.
			var subQueryWithoutRowIdBuilder = QueryBuilder.CreateNonAggregated("PostAggregateWithoutRowId", table);
			//final query removes PostaggregateRowId!
			foreach(var fromTableColumnName in subQueryWithoutRowIdBuilder.SourceTable.ColumnNames.Where(m => m.Name != "__PostAggregateRowId__")) {
				subQueryWithoutRowIdBuilder.PropagateSourceColumn(fromTableColumnName.Name);
			}
			table = new QuerySourceFromSubQuery(conf, subQueryWithoutRowIdBuilder.Build());
			return table;
		}

		/// <summary>
		/// Use the post aggregate expressions and the hierarchy to determine (for each axis)
		/// at which hierarchy level they refer to.
		/// If an axis refers to itself it has not been placed at that level to start with,
		/// the axis should start at 0. Therefore we need to know how deep the axis
		/// goes when referring to itself to adjust for that when building the query.
		/// </summary>
		/// <param name="conf">The plot data configuration</param>
		/// <param name="isInner">Boolean value indicating whether the inner or outer hierarchy is used</param>
		/// <returns>A dictionary mapping axis names to numbers indicating the number of references levels referred to</returns>
		private static Dictionary<string, int> CalculateNameToThenLevelForStartMap(PlotDataConfiguration conf, bool isInner) {
			var nameToPostAggregatingDepthMap = new Dictionary<string, int>();
			foreach(var measure in conf.ValidExpressionColumns) {
				if(measure.IsInner && !isInner) {
					continue;
				}

				var measureName = measure.ColumnName.Name;
				var totalNumberOfIterationsThatNeedsToBePerformed = measure.Expression.PostAggregateExpressions.Count();
				nameToPostAggregatingDepthMap.Add(measureName, totalNumberOfIterationsThatNeedsToBePerformed);
			}
			foreach(var axis in conf.ContinuousNonEmptyAxisConfigurations) {
				if(axis.IsInner && !isInner) {
					continue;
				}

				var maxPostAggregateExpressionOfExpression = axis.Expressions.Max(cep => cep.PostAggregateExpressions.Count());
				var currentCalculatedPostAggregateExpressionCount = maxPostAggregateExpressionOfExpression;
				nameToPostAggregatingDepthMap.Add(axis.Name, currentCalculatedPostAggregateExpressionCount);
			}
			var axesAndTheirReferences = PlotDataConfigurationBuilder.GetThenAxesAndTheirDependencies(conf.ContinuousNonEmptyAxisConfigurations.ToList());
			List<PlotDataAxisConfiguration> topologicallySortedAxes;
			// Axes are visited in dependency order so each referenced axis already has its start
			// level and updated depth before a referrer reads them.
			TopologicalSort.SortTopologically(axesAndTheirReferences.Keys.ToList(), item => {
				List<PlotDataAxisConfiguration> result;
				return axesAndTheirReferences.TryGetValue(item, out result) ? result : new List<PlotDataAxisConfiguration>();
			}, out topologicallySortedAxes);

			var nameToThenLevelForStartMap = new Dictionary<string, int>();
			foreach(var referToAxis in topologicallySortedAxes) {
				if(axesAndTheirReferences[referToAxis].Count == 0) {
					nameToThenLevelForStartMap.Add(referToAxis.Name, 0);
				} else {
					//What is referred to on the axis planned
					var minimumStartingPointForThePostAggregateExpressionSoItStaysWithinCalculatedRange = new Dictionary<string, List<int>>();
					foreach(var expression in referToAxis.Expressions.Where(aep => aep.ThenReferredAxesNames.Any())) {
						var expressionCurrentPostAggregateExpression = 0;
						foreach(var postAggregateExpression in expression.PostAggregateExpressions) {
							++expressionCurrentPostAggregateExpression;
							var thenReferredAxesWithinPostAggregateExpression = ExtractThenReferredAxisNames(postAggregateExpression);
							if(!thenReferredAxesWithinPostAggregateExpression.Any()) {
								continue;
							}
							foreach(var thenReferredAxiss in thenReferredAxesWithinPostAggregateExpression) {
								if(!minimumStartingPointForThePostAggregateExpressionSoItStaysWithinCalculatedRange.ContainsKey(thenReferredAxiss)) {
									minimumStartingPointForThePostAggregateExpressionSoItStaysWithinCalculatedRange.Add(thenReferredAxiss, new List<int>() { expressionCurrentPostAggregateExpression });
								} else {
									minimumStartingPointForThePostAggregateExpressionSoItStaysWithinCalculatedRange[thenReferredAxiss].Add(expressionCurrentPostAggregateExpression);
								}
							}
						}
					}

					// Start at int.MaxValue so the first referenced axis always lowers it; the
					// list lookup assumes every dependency was seen in some post aggregate
					// expression, or the indexer throws.
					var numberOfReferrersToCalculate = int.MaxValue;
					foreach(var axisMinRequirement in axesAndTheirReferences[referToAxis]) {
						numberOfReferrersToCalculate = Math.Min(minimumStartingPointForThePostAggregateExpressionSoItStaysWithinCalculatedRange[axisMinRequirement.Name].Min(), numberOfReferrersToCalculate);
					}
					var numberOfReferrerCalculated = axesAndTheirReferences[referToAxis].Max(a => nameToPostAggregatingDepthMap[a.Name]);
					// If the earliest step that reads a referenced axis comes after that axis has
					// finished all its passes, no shift is needed and the axis starts at 0;
					// otherwise it waits until the deepest dependency is done. Example:
					// dependencies with depths 2 and 3, first use at step 1: 1 is not above 3, so
					// the start is 3.
					nameToThenLevelForStartMap.Add(referToAxis.Name, numberOfReferrersToCalculate > numberOfReferrerCalculated ? 0 : numberOfReferrerCalculated);
					//Locally update the nameToLevelMap to reflect where are we currently are
					nameToPostAggregatingDepthMap[referToAxis.Name] += nameToThenLevelForStartMap[referToAxis.Name];
				}
			}
			foreach(var measureColumn in conf.ValidExpressionColumns) {
				if(measureColumn.IsInner && !isInner) {
					continue;
				}
				var expression = measureColumn.Expression;
				if(!expression.HasPostAggregateExpression) {
					continue;
				}
				if(!expression.PostAggregateExpressions.Any(cep => ExtractThenReferredAxisNames(cep).Count > 0)) {
					continue;
				}

				// Here the index is zero based, unlike the axis loop above, which increments
				// before recording and so stores one based positions.
				var currentPostAggregateExpressionCount = 0;
				var minimumStartingPostAggregateExpressionSoItStaysWithinCalculatedRange = new Dictionary<string, List<int>>();
				foreach(var postAggregateExpression in expression.PostAggregateExpressions) {
					var thenReferredAxesWithinPostAggregateExpression = ExtractThenReferredAxisNames(postAggregateExpression);
					//When we encounter an expression with no THEN we can just skip it
					if(!thenReferredAxesWithinPostAggregateExpression.Any()) {
						++currentPostAggregateExpressionCount;
						continue;
					} else {
						foreach(var thenReferredAxiss in thenReferredAxesWithinPostAggregateExpression) {
							if(!minimumStartingPostAggregateExpressionSoItStaysWithinCalculatedRange.ContainsKey(thenReferredAxiss)) {
								minimumStartingPostAggregateExpressionSoItStaysWithinCalculatedRange.Add(thenReferredAxiss, new List<int>() { currentPostAggregateExpressionCount });
							} else {
								minimumStartingPostAggregateExpressionSoItStaysWithinCalculatedRange[thenReferredAxiss].Add(currentPostAggregateExpressionCount);
							}
						}
						++currentPostAggregateExpressionCount;
					}
				}

				// A measure waits for the deepest referenced axis that is still being calculated
				// when first used; if every reference comes after its axis is finished, it starts
				// at 0. Example: an axis with depth 2 first used at index 0 gives a start of 2.
				// Max throws on an empty set, which the Any check above prevents.
				var numberOfPostAggregateExpressionToApply = minimumStartingPostAggregateExpressionSoItStaysWithinCalculatedRange.Select(kvp => nameToPostAggregatingDepthMap[kvp.Key] > kvp.Value.Min() ? nameToPostAggregatingDepthMap[kvp.Key] : 0).Max();
				nameToThenLevelForStartMap.Add(measureColumn.ColumnName.Name, numberOfPostAggregateExpressionToApply);
			}
			return nameToThenLevelForStartMap;
		}

		/// <summary>
		/// Get all unique THEN referenced names within an expression.
		/// </summary>
		private static HashSet<string> ExtractThenReferredAxisNames(ColumnExpressionParsed postAggregateExpression) {
			var result = new HashSet<string>();
			var finalValueSuffix = ".FinalValue";
			// Names are matched with an ordinal, case sensitive comparison on the suffix.
			var thenReferred = postAggregateExpression.ColumnNamesQualified.Where(qn => qn.Name.EndsWith(finalValueSuffix, StringComparison.Ordinal));
			// ReplaceOrdinal removes every occurrence of the suffix, not only the trailing one.
			result.AddRange(thenReferred.Select(qn => qn.Name.ReplaceOrdinal(finalValueSuffix, string.Empty)));
			return result;
		}
	}
}
