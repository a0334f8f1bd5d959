using System;
using log4net;
using System.Collections.Generic;
using System.Linq;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// An internal class that is used to cache all low-level data steered by the <see cref="PlotDataConfiguration"/>.
	/// </summary>
	internal sealed partial class PlotDataModel : DocumentNode
	{
		#region Fields

		private static readonly ReferenceTriggerDeclarer<DataMarkingSelection> markingSelectionReferenceTrigger = new ReferenceTriggerDeclarer<DataMarkingSelection>(CreateMarkingSelectionReferenceTrigger);

		private static readonly ILog Logger = LogManager.GetLogger(typeof(PlotDataModel));
		private static readonly ColumnExpressionParsed PostAggregateIdentityExpression = ColumnExpressionParsed.Column(new QualifiedName("Value"));

		private static readonly StatelessPropertyComputer<ImmutableDictionary<Guid, RuleResult>> RuleResultComputer = new StatelessPropertyComputer<ImmutableDictionary<Guid, RuleResult>>(ComputeRuleResult);
		private static readonly StatelessPropertyComputer<ImmutableDictionary<Guid, bool>> IsRuleUsedComputer = new StatelessPropertyComputer<ImmutableDictionary<Guid, bool>>(ComputeIsRuleUsed);
		private static readonly StatelessPropertyComputer<ImmutableDictionary<Guid, int>> RuleIndexesComputer = new StatelessPropertyComputer<ImmutableDictionary<Guid, int>>(ComputeRuleIndexes);

		private static readonly StatelessDependencyDeclarer RuleResultTrigger = new StatelessDependencyDeclarer(RuleResultTrigger_);

		#endregion

		#region Methods

		private static ImmutableDictionary<Guid, bool> ComputeIsRuleUsed(DocumentNode node)
		{
			PlotDataModel model = (PlotDataModel)node;

			// Return empty value if the view is null (due to field errors etc).
			if (model.View == null)
			{
				// An empty dictionary, unlike ComputeRuleIndexes which returns null, so callers
				// see every rule as absent.
				return new ImmutableDictionary<Guid, bool>();
			}

			// Return empty value if the view is erroneous (is a mm view is build it might be that the
			// rulename column didn't contain any invalid rules; do not change that behavior).
			List<ViewHandleError> errors = new List<ViewHandleError>();
			model.View.GetViewEvaluationErrors(errors);
			// Any evaluation error yields an empty result instead of a partial one.
			if (errors.Count > 0)
			{
				return new ImmutableDictionary<Guid, bool>();
			}

			PlotDataConfiguration conf = model.Context.GetService<IPlotDataConfigurationProvider>().DataConfiguration;
			Dictionary<Guid, RuleDefinitionContext> modelContexts;
			Dictionary<Guid, IList<RuleDefinition>> modelDefinitions;

			GetModelStructureForRules(conf.RuleDefinitionConfiguration.RuleDefinitions, out modelContexts, out modelDefinitions);

			ImmutableDictionaryBuilder<Guid, bool> computedIsRuleUsed = new ImmutableDictionaryBuilder<Guid, bool>();
			//get the indexes from the broadcast
			foreach (RuleDefinitionContext context in modelContexts.Values)
			{
				Dictionary<string, DistinctValues> ruleIndices = new Dictionary<string, DistinctValues>();

				// Nothing to compute if different columns are used
				if (context.IsFiltering)
				{
					continue;
				}

				foreach (string column in context.ColumnStrings)
				{
					if (!ruleIndices.ContainsKey(column))
					{
						// The inner view takes precedence when present; each distinct column is
						// read only once per context.
						var ruleindexCol = DataColumn.GetImplementationColumn((model.InnerView ?? model.View).GetColumn(PlotDataModelNames.GetRuleIndexColumnName(column)));
						ruleIndices[column] = ruleindexCol.DistinctValues;
					}
				}

				Guid contextID = context.Id;
				bool containsContext = false;
				// Every definition starts as unused, so all rule ids of a non-filtering context
				// appear in the result even when no data row refers to them.
				foreach (RuleDefinition definition in modelDefinitions[context.Id])
				{
					var index = model.GetRuleIndex(definition.RuleId);
					// Set it to false for a start and update if we find it in the dictionary below

					computedIsRuleUsed[definition.RuleId] = false;
					containsContext |= definition.RuleId == contextID;
					foreach (DistinctValues distinct in ruleIndices.Values)
					{
						if (distinct.Contains(index))
						{
							computedIsRuleUsed[definition.RuleId] = true;
							break;
						}
					}
				}
				// A context whose id is not also one of its rule ids gets its own entry only when
				// index 0 occurs; otherwise it is absent from the result rather than false.
				if (!containsContext)
				{
					foreach (DistinctValues distinct in ruleIndices.Values)
					{
						// Index 0 in the rule index column marks rows attributed to the context
						// itself rather than to one of its definitions.
						if (distinct.Contains(0))
						{
							computedIsRuleUsed[contextID] = true;
							break;
						}
					}
				}
			}

			return computedIsRuleUsed.Build();
		}

		private static ImmutableDictionary<Guid, int> ComputeRuleIndexes(DocumentNode node)
		{
			PlotDataModel model = (PlotDataModel)node;

			// Return null value if the view is null (due to field errors etc).
			if (model.View == null)
			{
				// Null, not empty, so GetRuleIndex treats every rule as unknown.
				return null;
			}

			return model.ComputeRuleIndexes();
		}

		private ImmutableDictionary<Guid, int> ComputeRuleIndexes()
		{
			IList<RuleDefinition> ruleDefinitions = GetDataConfiguration().RuleDefinitionConfiguration.RuleDefinitions;
			ImmutableDictionaryBuilder<Guid, int> newRuleIndexes = new ImmutableDictionaryBuilder<Guid, int>();
			// sort the multi-calc rules
			var sortedMultiCalcRules = new Dictionary<string, List<Guid>>();
			// find per category rules to sort
			foreach (RuleDefinition def in ruleDefinitions.Where(def => def.Context.EvaluatePerCategory))
			{
				var column = def.ColumnStrings.First();
				if (!sortedMultiCalcRules.ContainsKey(column))
				{
					sortedMultiCalcRules[column] = new List<Guid>();
				}
				sortedMultiCalcRules[column].Add(def.RuleId);
			}
			// we sort them
			foreach (var pair in sortedMultiCalcRules)
			{
				// sort rule indices
				int ruleIndex = 1;
				foreach (Guid ruleId in pair.Value)
				{
					// Indexes start at 1 because 0 is reserved for rows belonging to the context
					// itself.
					newRuleIndexes.Add(ruleId, ruleIndex++);
				}
			}

			// find other rules to sort
			Dictionary<Guid, RuleDefinitionContext> modelContexts;
			Dictionary<Guid, IList<RuleDefinition>> modelDefinitions;
			// The remaining rules are numbered per model group, each group restarting at 1; an id
			// already numbered above would make Add fail.
			GetModelStructureForRules(ruleDefinitions.Where(def => !def.Context.EvaluatePerCategory), out modelContexts, out modelDefinitions);
			// we sort them
			foreach (var defList in modelDefinitions.Values)
			{
				// sort rule indices
				int ruleIndex = 1;
				foreach (RuleDefinition ruleDefinition in defList)
				{
					newRuleIndexes.Add(ruleDefinition.RuleId, ruleIndex++);
				}
			}
			return newRuleIndexes.Build();
		}

		private static ImmutableDictionary<Guid, RuleResult> ComputeRuleResult(DocumentNode node)
		{
			PlotDataModel model = (PlotDataModel)node;

			// Don't compute if no data
			if (model.View == null)
			{
				return null;
			}

			return model.ComputeRuleResult();
		}

		private ImmutableDictionary<Guid, RuleResult> ComputeRuleResult()
		{
			PlotDataConfiguration conf = GetDataConfiguration();
			Dictionary<Guid, RuleDefinitionContext> modelContexts;
			Dictionary<Guid, IList<RuleDefinition>> modelDefinitions;

			GetModelStructureForRules(conf.RuleDefinitionConfiguration.RuleDefinitions, out modelContexts, out modelDefinitions);

			Dictionary<Guid, RuleResultBuilder> ruleResultBuilders = new Dictionary<Guid, RuleResultBuilder>();

			foreach (Guid ruleguid in modelDefinitions.Keys)
			{
				string statsViewName = PlotDataModelNames.GetRuleStatisticsViewName(ruleguid);
				if (modelDefinitions[ruleguid][0].IsInner)
				{
					statsViewName = "Inner" + statsViewName;
				}
				// The statistics view is looked up by rule id, with an "Inner" prefix when the
				// first definition of the group is inner; all definitions in a group are read from
				// this one view.
				DataView2 view = views[statsViewName];

				DataRowCursorBuilder builder = new DataRowCursorBuilder(view);
				Dictionary<Pair<Guid, string>, IList<IDataRowCompatibleCursor>> cursorsPerAdditionalValue = new Dictionary<Pair<Guid, string>, IList<IDataRowCompatibleCursor>>();

				bool foundOneCursor = false;
				foreach (RuleDefinition definition in modelDefinitions[ruleguid])
				{
					foreach (KeyValuePair<string, IList<ColumnExpressionParsed>> kvp in definition.ColumnToAdditionalValueExpressions)
					{
						var cursors = new List<IDataRowCompatibleCursor>();

						for (int i = 0; i < kvp.Value.Count; i++)
						{
							string columnName = PlotDataModelNames.GetRuleStatisticsColumnName(kvp.Key, definition.RuleId, i);

							IDataColumn column = view.GetColumn(columnName);
							cursors.Add(builder.Create(column));
							foundOneCursor = true;
						}
						// Multi-calculation rules share one cursor list under an empty column key,
						// so only the last column's list is kept for them; other rules get one
						// list per column.
						Pair<Guid, string> pair = new Pair<Guid, string>(definition.RuleId, definition.UsesMultiCalculations ? String.Empty : kvp.Key);
						cursorsPerAdditionalValue[pair] = cursors;
					}
				}

				RuleDefinitionContext context = modelContexts[ruleguid];
				IDataRowCompatibleCursor trellisCursor = null;
				if (context.EvaluatePerTrellis)
				{
					if (view.ContainsColumn("Feature_TRELLIS_FEATURE_MAP"))
					{
						trellisCursor = builder.Create(view.GetColumn("Feature_TRELLIS_FEATURE_MAP"));
					}
				}
				IDataRowCompatibleCursor categoryCursor = null;
				if (context.EvaluatePerCategory)
				{
					if (view.ContainsColumn(context.CategoryColumn))
					{
						categoryCursor = builder.Create(view.GetColumn(context.CategoryColumn));
					}
				}

				// Build the actual data
				if (foundOneCursor)
				{
					using (DataRowCursor2 cursor = builder.Build())
					{
						while (cursor.MoveNext())
						{
							// Get the trellis dimension identifier
							int trellisnum = 0;
							if (trellisCursor != null)
							{
								// Without a trellis column every row falls into trellis 0.
								trellisnum = (int)trellisCursor.CurrentDataValueDoNotUse.ValidValue;
							}

							// For every definition
							foreach (RuleDefinition definition in modelDefinitions[ruleguid])
							{
								// Initialize the results for this definition
								if (!ruleResultBuilders.ContainsKey(definition.RuleId))
								{
									// Per Rule we want to know each calculated value per category. But if a category exists in another rule it may
									// affect the calculated median because of a different group sizing. For these situations we want a different
									// strategy. By sending false we instruct the rule results to use a strategy that incorporates the extra values.
									//
									// - Simple example using median: Assume data looks like this
									//   Rule A: (1,1), (1,2), (2,3), (2,4), (3,5), (3,6), (3,7), (3,8)
									//   Rule B: (2,1), (2,2), (2,3), (2,4), (3,5), (3,6), (3,7), (3,8)
									//   Median of (1,1), (1,2) is 1.5, median of (2, *) is 2.5, median of (3, *) is 5.5, thus {1.5, 2.5, 5.5}
									//   Median of (1,1), (1,2), (2,1), (2,2), (2, 3), (2, 4) is 2.5, median (3, *) is 5.5 thus {2.5, 5.5}
									//
									// This needs to be handled if the rule should be evaluated per category, if not the status quo is applicable
									bool useSeparateValueTallies = context.CategoryColumn != null && categoryCursor == null; 
									// The flag passed is the inverse of useSeparateValueTallies:
									// separate tallies are used only when a category column is set
									// but absent from the statistics view.
									ruleResultBuilders.Add(definition.RuleId, new RuleResultBuilder(!useSeparateValueTallies));
								}

								var resultBuilder = ruleResultBuilders[definition.RuleId];

								// Parse all the actual values into the result
								int columnNumber = 0;
								foreach (string columname in definition.ColumnStrings)
								{
									List<DataValue> values = new List<DataValue>();
									var pair = new Pair<Guid, string>(definition.RuleId, definition.UsesMultiCalculations ? String.Empty : columname);
									foreach (var dataRowCursor in cursorsPerAdditionalValue[pair])
									{
										// Values are cloned because the cursor reuses its current
										// value as it advances.
										DataValue value = dataRowCursor.CurrentDataValueDoNotUse.Clone();
										values.Add(value);
									}
									RuleResultKey resultkey;
									if (categoryCursor != null)
									{
										// Keys take one of three forms: the actual category value,
										// a null category when the column is configured but
										// missing from the view, or the column display name when
										// there is no category column.
										resultkey = new RuleResultKey(new CategoryKey(categoryCursor.CurrentDataValueDoNotUse.ValidValue), trellisnum);
									}
									else if (context.CategoryColumn != null)
									{
										resultkey = new RuleResultKey((ICategoryKey)null, trellisnum);
									}
									else
									{
										resultkey = new RuleResultKey(definition.ColumnDisplayNames[columnNumber], trellisnum);
									}

									// Each row overwrites the entry for the same key, so with
									// repeated keys only the last row's values survive.
									resultBuilder.AdditionalValues[resultkey] = values;

									columnNumber++;		
								}
							}
						}
					}
				}
			}
			Dictionary<Guid, RuleResult> ruleResult = new Dictionary<Guid, RuleResult>();
			foreach (KeyValuePair<Guid, RuleResultBuilder> kvp in ruleResultBuilders)
			{
				// Results exist only for rules whose group produced at least one row; rules with
				// no additional-value columns or empty views are missing.
				ruleResult[kvp.Key] = new RuleResult(kvp.Value);
			}
			return new ImmutableDictionary<Guid,RuleResult>(ruleResult);
		}

		internal int GetRuleIndex(Guid ruleIdentifier)
		{
			ImmutableDictionary<Guid, int> indexes = ruleIndexes.Value;
			int ruleIndex;
			if (indexes != null && indexes.TryGetValue(ruleIdentifier, out ruleIndex))
			{
				return ruleIndex;
			}
			// -1 means no index is known, either because indexes could not be computed or because
			// the rule is absent.
			return -1;
		}

		private void InitRuntimeProperties(out RuntimeProperty<ImmutableDictionary<Guid, RuleResult>> ruleResult, out RuntimeProperty<ImmutableDictionary<Guid, bool>> isRuleUsed, out RuntimeProperty<ImmutableDictionary<Guid, int>> ruleIndexes)
		{
			// All three properties share one trigger, so they are recomputed together when rule
			// inputs change.
			CreateRuntimeProperty(PropertyNames.RuleResult, out ruleResult, RuleResultTrigger, RuleResultComputer);
			CreateRuntimeProperty(PropertyNames.IsRuleUsed, out isRuleUsed, RuleResultTrigger, IsRuleUsedComputer);
			CreateRuntimeProperty(PropertyNames.RuleIndexes, out ruleIndexes, RuleResultTrigger, RuleIndexesComputer);
			CreateEventRelay(PropertyNames.BuildViewsEventRelay, CreateBuildViewsEventRelayTrigger, EventRelayMode.PropagateEventsInAffectedViews);
		}

		#endregion
		#region internal types

		public abstract class PropertyNames : DocumentNode.PropertyNames
		{
			#region Protected constructors

			protected PropertyNames() { }

			#endregion

			#region Internal fields

			internal static readonly PropertyName Views = DocumentNode.PropertyNames.CreatePropertyName("Views");
			internal static readonly PropertyName RuleEvaluator = DocumentNode.PropertyNames.CreatePropertyName("RuleEvaluator");
			internal static readonly PropertyName RuleResult = DocumentNode.PropertyNames.CreatePropertyName("RuleResult");
			internal static readonly PropertyName IsRuleUsed = DocumentNode.PropertyNames.CreatePropertyName("IsRuleUsed");
			internal static readonly PropertyName RuleIndexes = DocumentNode.PropertyNames.CreatePropertyName("RuleIndexes");
			internal static readonly PropertyName BuildViewsEventRelay = DocumentNode.PropertyNames.CreatePropertyName("BuildViewsEventRelay");

			#endregion
		}

		abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			#region Protected constructors

			protected PrivatePropertyNames() { }

			#endregion

			#region Public fields

			public static readonly PropertyName BuildResult = DocumentNode.PropertyNames.CreatePropertyName("BuildResult");

			#endregion
		}
		#endregion
	}
}
