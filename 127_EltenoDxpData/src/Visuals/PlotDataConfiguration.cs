/*
 * Bundles everything needed to build plot data views: axes, expression columns, selections and
 * markings, totals, feature statistics, sorting, rules and validation results, all held in
 * read-only fields. The main constructor copies the incoming collections, while the three
 * derivation constructors share the source's collections by reference and replace only a view
 * name, a rule configuration, or the axes plus merged errors and warnings. Derived configurations
 * for grand totals and feature statistics are produced lazily by iterators that call the main
 * constructor again with trimmed axes and columns. GetWhereQuery builds filter expression strings
 * through two appender helpers, and GetIndexedPropertyExpressions turns category-to-value maps
 * into nested if or CASE expression strings.
 */
using System.Collections.ObjectModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Elteno.Dxp.Data.Visuals
{
	internal sealed class PlotDataConfiguration
	{
		#region Private fields

		/// <summary>
		/// Indexed directly by the selectionIndex argument of GetWhereQuery, so its order is
		/// significant.
		/// </summary>
		private readonly List<PlotDataSelectionConfiguration> selectionConfigurations;
		/// <summary>
		/// Left null when the main constructor receives a null marking; Marking then returns null
		/// instead of dereferencing a handle.
		/// </summary>
		private readonly DocumentNodeHandle<DataMarkingSelection> marking;

		private readonly List<FeatureMapDefinition> featureMapDefinitions;
		private readonly string viewName;

		private readonly DocumentNodeHandle<DataTable> dataTableHandle;
		private readonly DocumentNodeHandle<DataRelation> mapRelationHandle;
		private readonly List<PlotDataIndexedPropertyConfiguration> indexedProperties;
		private readonly bool generateRowIdColumnForNonMasterTables;
		private readonly bool aggregateOuter;
		private readonly bool aggregateInner;
		private readonly bool includeMarkingColumn;
		private readonly bool generateShadowView;
		/// <summary>
		/// Kept as the caller's array reference in every constructor, so changes to the array show
		/// through all instances built from it.
		/// </summary>
		private readonly string[] aggregatingColumnsForBarStatisticsView;
		private readonly bool ignoreColumnNames;
		private readonly bool hasInnerView;
		private readonly bool addHierarchyIndexColumns;

		private readonly PlotDataStackingConfiguration stacking;
		private readonly TotalsDefinition totalsDefinition;

		private readonly List<PlotDataFeatureStatisticsDefinition> featureStatisticsDefinitions;

		/// <summary>
		/// The main constructor copies this dictionary, but the derivation constructors share it.
		/// MergeErrorsAndWarnings adds to it in place.
		/// </summary>
		private readonly Dictionary<string, string> errors;
		/// <summary>
		/// Each value list is copied per key by the main constructor. CombineWarnings rebuilds only
		/// the lists whose key appears in both inputs.
		/// </summary>
		private readonly Dictionary<string, IList<string>> warnings;
		/// <summary>
		/// In the merging constructor this is ANDed with the absence of new errors and with the
		/// validity of every additional configuration.
		/// </summary>
		private readonly bool isValid;

		private readonly List<PlotDataAxisConfiguration> axisConfigurations;
		private readonly List<PlotDataExpressionColumnConfiguration> expressionColumns;
		private readonly ColumnNameMap columnNameMap;
		/// <summary>
		/// Keys are unpivot category names. unpivotCategories below is built from these keys at
		/// construction time.
		/// </summary>
		private readonly Dictionary<string, AxisExpressionParsed> unpivotCategoriesMap;
		private readonly Dictionary<string, int> unpivotCategoriesIndexMap;
		private readonly List<SortingAxisSpecification> sortingAxes;
		private readonly List<SortingExpression> sortingExpressions;
		private readonly bool ignoreDefaultSubsetSortOrder;

		private readonly bool hasColumnNames;
		private readonly PlotDataAxisConfiguration unpivotAxisConfiguration;
		private readonly GapFillerDefinition gapFillerDefinition;
		private readonly RuleDefinitionConfiguration ruleDefinitionConfiguration;
		private readonly ReadOnlyCollection<PlotDataConfiguration> additionalDataConfigurations;

		/// <summary>
		/// Filled from the keys of the constructor's unpivotCategoriesMap argument, so its order
		/// follows that dictionary's enumeration.
		/// </summary>
		private readonly IList<string> unpivotCategories;
		private readonly bool isBoxPlotOuterView;
		private readonly bool forceIndexSetMarking;
		private readonly bool allowIgnoreMarkingSelections;
		private readonly int? maxNumberOfRows;


		private readonly QualifiedTypeCheckContext typeCheckContext;
		/// <summary>
		/// Names of the tables referenced by continuous expressions. These are joined with the
		/// inner names and categorical label tables in AllReferencedTableNames.
		/// </summary>
		private readonly HashSet<string> continuousReferencedTableNames;
		private readonly HashSet<string> innerContinuousReferencedTableNames;

		private readonly bool supportsFilterRules;
		private readonly bool containsMultipleNonAggregatingExpressions;
		
		private readonly ImmutablePair<string, int> extendTimeHierarchyForAxisName;
		private readonly ImmutableList<QualifiedName> distinctColumns;
		private readonly bool supportsStreaming;

		#endregion

		#region Constructors

		/// <summary>
		/// Every enumerable argument is materialised into a new List, Dictionary or HashSet, so
		/// later changes to the caller's sequences do not affect this instance. Objects such as
		/// columnNameMap, stacking, the totals definition and the rule configuration are stored by
		/// reference. Null collection arguments other than sortingAxes are passed straight to
		/// collection constructors. DataTable, DataRelation and marking are wrapped in document
		/// node handles and resolved again on each property access.
		/// </summary>
		public PlotDataConfiguration(
			IEnumerable<PlotDataSelectionConfiguration> selectionConfigurations,
			IEnumerable<FeatureMapDefinition> featureMapDefinitions,
			string viewName,
			DataMarkingSelection marking,
			DataTable dataTableHandle,
			DataRelation mapRelation,
			IEnumerable<PlotDataIndexedPropertyConfiguration> indexedProperties,
			bool generateRowIdColumnForNonMasterTables,
			bool aggregateOuter,
			bool aggregateInner,
			bool includeMarkingColumn,
			bool generateShadowView,
			string[] aggregatingColumnsForBarStatisticsView,
			IEnumerable<PlotDataConfiguration> additionalConfigurations,
			bool ignoreColumnNames,
			bool hasInnerView,
			bool addHierarchyIndexColumns,
			PlotDataStackingConfiguration stacking,
			TotalsDefinition totalsDefinition,
			IEnumerable<PlotDataFeatureStatisticsDefinition> featureStatisticsDefinitions,
			Dictionary<string, string> errors,
			Dictionary<string, IList<string>> warnings,
			bool isValid,
			IEnumerable<PlotDataAxisConfiguration> axisConfigurations,
			IEnumerable<PlotDataExpressionColumnConfiguration> expressionColumns,
			ColumnNameMap columnNameMap,
			IDictionary<string, AxisExpressionParsed> unpivotCategoriesMap,
			IDictionary<string, int> unpivotCategoriesIndexMap,
			IEnumerable<SortingExpression> sortingExpressions,
			bool hasColumnNames,
			PlotDataAxisConfiguration unpivotAxisConfiguration,
			GapFillerDefinition gapFillerDefinition,
			RuleDefinitionConfiguration ruleDefinitionConfiguration,
			bool isBoxPlotOuterView,
			bool forceIndexSetMarking,
			IEnumerable<string> continuousReferencedTables,
			IEnumerable<string> innerContinuousReferencedTables,
			bool allowIgnoreMarkingSelections,
			int? maxNumberOfRows,
			QualifiedTypeCheckContext typeCheckContext,
			bool supportsFilterRules,
			bool containsMultipleNonAggregatingExpressions,
			ImmutablePair<string, int> extendTimeHierarchyForAxisName,
			IEnumerable<QualifiedName> distinctColumns,
			IEnumerable<SortingAxisSpecification> sortingAxes,
			bool ignoreDefaultSubsetSortOrder,
			bool supportsStreaming)
		{
			this.distinctColumns = new ImmutableList<QualifiedName>(distinctColumns);
			this.selectionConfigurations = new List<PlotDataSelectionConfiguration>(selectionConfigurations);
			this.gapFillerDefinition = gapFillerDefinition;
			this.hasInnerView = hasInnerView;
			this.unpivotAxisConfiguration = unpivotAxisConfiguration;
			this.hasColumnNames = hasColumnNames;
			this.sortingExpressions = new List<SortingExpression>(sortingExpressions);
			this.unpivotCategoriesMap = new Dictionary<string, AxisExpressionParsed>(unpivotCategoriesMap);
			this.unpivotCategoriesIndexMap = new Dictionary<string, int>(unpivotCategoriesIndexMap);
			// Reads the keys of the parameter map rather than the copy just made; both have the
			// same keys, so the result is identical.
			this.unpivotCategories = new List<string>(unpivotCategoriesMap.Keys);
			this.columnNameMap = columnNameMap;
			this.expressionColumns = new List<PlotDataExpressionColumnConfiguration>(expressionColumns);
			this.axisConfigurations = new List<PlotDataAxisConfiguration>(axisConfigurations);
			this.isValid = isValid;
			this.errors = new Dictionary<string, string>(errors);
			// Warnings are copied one level deep: a new dictionary plus a new list per key, so
			// adding to a list here never changes the caller's list.
			this.warnings = new Dictionary<string, IList<string>>();
			foreach (var warning in warnings)
				this.warnings.Add(warning.Key, new List<string>(warning.Value));
			this.totalsDefinition = totalsDefinition;
			this.featureStatisticsDefinitions = new List<PlotDataFeatureStatisticsDefinition>(featureStatisticsDefinitions);
			this.stacking = stacking;
			this.addHierarchyIndexColumns = addHierarchyIndexColumns;
			this.generateShadowView = generateShadowView;
			this.aggregatingColumnsForBarStatisticsView = aggregatingColumnsForBarStatisticsView;
			// additionalConfigurations is snapshotted into a new list before being wrapped
			// read-only, so the caller cannot add entries afterwards.
			this.additionalDataConfigurations = new List<PlotDataConfiguration>(additionalConfigurations).AsReadOnly();
			this.ignoreColumnNames = ignoreColumnNames;
			this.includeMarkingColumn = includeMarkingColumn;
			this.generateRowIdColumnForNonMasterTables = generateRowIdColumnForNonMasterTables;
			this.aggregateOuter = aggregateOuter;
			this.aggregateInner = aggregateInner;
			this.indexedProperties = new List<PlotDataIndexedPropertyConfiguration>(indexedProperties);
			this.dataTableHandle = new DocumentNodeHandle<DataTable>(dataTableHandle);
			this.mapRelationHandle = new DocumentNodeHandle<DataRelation>(mapRelation);
			this.viewName = viewName;
				
			this.ruleDefinitionConfiguration = ruleDefinitionConfiguration;
			this.featureMapDefinitions = new List<FeatureMapDefinition>(featureMapDefinitions);
			this.isBoxPlotOuterView = isBoxPlotOuterView;
			this.forceIndexSetMarking = forceIndexSetMarking;
			this.allowIgnoreMarkingSelections = allowIgnoreMarkingSelections;
			this.maxNumberOfRows = maxNumberOfRows;
			this.typeCheckContext = typeCheckContext;
			// The handle is created only for a non-null marking; otherwise the field stays null
			// and Marking returns null.
			if (marking != null) this.marking = new DocumentNodeHandle<DataMarkingSelection>(marking);
			this.continuousReferencedTableNames = new HashSet<string>(continuousReferencedTables);
			this.innerContinuousReferencedTableNames = new HashSet<string>(innerContinuousReferencedTables);
			this.supportsFilterRules = supportsFilterRules;
			this.containsMultipleNonAggregatingExpressions = containsMultipleNonAggregatingExpressions;
			this.extendTimeHierarchyForAxisName = extendTimeHierarchyForAxisName;
			// A null sortingAxes argument becomes an empty list, which makes GetSortingAxes fall
			// back to GetDefaultSortingAxes.
			this.sortingAxes = new List<SortingAxisSpecification>(sortingAxes ?? new List<SortingAxisSpecification>());
			this.ignoreDefaultSubsetSortOrder = ignoreDefaultSubsetSortOrder;
			this.supportsStreaming = supportsStreaming;
		}

		public PlotDataConfiguration(PlotDataConfiguration that, string viewName)
		{
			// Only the selection list is rebuilt here. Each assignment below is a plain reference
			// copy, so mutating a collection through either instance, for example adding to
			// Warnings, is seen by both.
			this.selectionConfigurations = new List<PlotDataSelectionConfiguration>();
			foreach (var selection in that.selectionConfigurations)
			{
				// The new selection takes only the source selection's Name and Interactive values;
				// every other argument is an empty array, Intersection, false or null.
				selectionConfigurations.Add(
					new PlotDataSelectionConfiguration(new DataSelection[0], new DataMarkingSelection[0], DataSelectionCombinationMethod.Intersection, false, selection.Name, null, null, selection.Interactive, false));
			}
			this.distinctColumns = that.distinctColumns;
			this.marking = that.marking;
			this.featureStatisticsDefinitions = that.featureStatisticsDefinitions;
			this.additionalDataConfigurations = that.additionalDataConfigurations;
			this.sortingExpressions = that.sortingExpressions;
			this.columnNameMap = that.columnNameMap;
			this.featureMapDefinitions = that.featureMapDefinitions;
			// The view name is the only field taken from the parameter instead of from that.
			this.viewName = viewName;
			this.ruleDefinitionConfiguration = that.ruleDefinitionConfiguration;
			this.dataTableHandle = that.dataTableHandle;
			this.mapRelationHandle = that.mapRelationHandle;
			this.indexedProperties = that.indexedProperties;
			this.generateRowIdColumnForNonMasterTables = that.generateRowIdColumnForNonMasterTables;
			this.aggregateOuter = that.aggregateOuter;
			this.aggregateInner = that.aggregateInner;
			this.includeMarkingColumn = that.includeMarkingColumn;
			this.generateShadowView = that.generateShadowView;
			this.aggregatingColumnsForBarStatisticsView = that.aggregatingColumnsForBarStatisticsView;
			this.ignoreColumnNames = that.ignoreColumnNames;
			this.totalsDefinition = that.totalsDefinition;
			this.hasInnerView = that.hasInnerView;
			this.addHierarchyIndexColumns = that.addHierarchyIndexColumns;
			this.stacking = that.stacking;
			this.errors = that.errors;
			this.warnings = that.warnings;
			this.isValid = that.isValid;
			this.axisConfigurations = that.axisConfigurations;
			this.expressionColumns = that.expressionColumns;
			this.hasColumnNames = that.hasColumnNames;
			this.unpivotAxisConfiguration = that.unpivotAxisConfiguration;
			this.unpivotCategoriesMap = that.unpivotCategoriesMap;
			this.unpivotCategoriesIndexMap = that.unpivotCategoriesIndexMap;
			this.unpivotCategories = that.unpivotCategories;
			this.gapFillerDefinition = that.gapFillerDefinition;
			this.isBoxPlotOuterView = that.isBoxPlotOuterView;
			this.forceIndexSetMarking = that.forceIndexSetMarking;
			this.continuousReferencedTableNames = that.continuousReferencedTableNames;
			this.innerContinuousReferencedTableNames = that.innerContinuousReferencedTableNames;
			this.allowIgnoreMarkingSelections = that.allowIgnoreMarkingSelections;
			this.maxNumberOfRows = that.maxNumberOfRows;
			this.typeCheckContext = that.typeCheckContext;
			this.supportsFilterRules = that.supportsFilterRules;
			this.containsMultipleNonAggregatingExpressions = that.containsMultipleNonAggregatingExpressions;
			this.extendTimeHierarchyForAxisName = that.extendTimeHierarchyForAxisName;
			this.sortingAxes = that.sortingAxes;
			this.ignoreDefaultSubsetSortOrder = that.ignoreDefaultSubsetSortOrder;
			this.supportsStreaming = that.supportsStreaming;
		}

		public PlotDataConfiguration(PlotDataConfiguration that, RuleDefinitionConfiguration ruleDefinitionConfiguration)
		{
			// Produces an instance identical to that except for ruleDefinitionConfiguration.
			// Passing null makes AddRuleColumns return false for every view. All collections are
			// shared with the source.
			this.distinctColumns = that.distinctColumns;
			this.gapFillerDefinition = that.gapFillerDefinition;
			this.hasInnerView = that.hasInnerView;
			this.unpivotAxisConfiguration = that.unpivotAxisConfiguration;
			this.hasColumnNames = that.hasColumnNames;
			this.sortingExpressions = that.sortingExpressions;
			this.unpivotCategoriesMap = that.unpivotCategoriesMap;
			this.unpivotCategoriesIndexMap = that.unpivotCategoriesIndexMap;
			this.unpivotCategories = that.unpivotCategories;
			this.columnNameMap = that.columnNameMap;
			this.selectionConfigurations = that.selectionConfigurations;
			this.expressionColumns = that.expressionColumns;
			this.axisConfigurations = that.axisConfigurations;
			this.isValid = that.isValid;
			this.errors = that.errors;
			this.warnings = that.warnings;
			this.totalsDefinition = that.totalsDefinition;
			this.featureStatisticsDefinitions = that.featureStatisticsDefinitions;
			this.stacking = that.stacking;
			this.addHierarchyIndexColumns = that.addHierarchyIndexColumns;
			this.generateShadowView = that.generateShadowView;
			this.aggregatingColumnsForBarStatisticsView = that.aggregatingColumnsForBarStatisticsView;
			this.additionalDataConfigurations = that.additionalDataConfigurations;
			this.ignoreColumnNames = that.ignoreColumnNames;
			this.includeMarkingColumn = that.includeMarkingColumn;
			this.generateRowIdColumnForNonMasterTables = that.generateRowIdColumnForNonMasterTables;
			this.aggregateOuter = that.aggregateOuter;
			this.aggregateInner = that.aggregateInner;
			this.indexedProperties = that.indexedProperties;
			this.dataTableHandle = that.dataTableHandle;
			this.mapRelationHandle = that.mapRelationHandle;
			this.viewName = that.viewName;
			this.featureMapDefinitions = that.featureMapDefinitions;
			this.marking = that.marking;
			this.ruleDefinitionConfiguration = ruleDefinitionConfiguration;
			this.isBoxPlotOuterView = that.isBoxPlotOuterView;
			this.forceIndexSetMarking = that.forceIndexSetMarking;
			this.continuousReferencedTableNames = that.continuousReferencedTableNames;
			this.innerContinuousReferencedTableNames = that.innerContinuousReferencedTableNames;
			this.allowIgnoreMarkingSelections = that.allowIgnoreMarkingSelections;
			this.maxNumberOfRows = that.maxNumberOfRows;
			this.typeCheckContext = that.typeCheckContext;
			this.supportsFilterRules = that.supportsFilterRules;
			this.containsMultipleNonAggregatingExpressions = that.containsMultipleNonAggregatingExpressions;
			this.extendTimeHierarchyForAxisName = that.extendTimeHierarchyForAxisName;
			this.sortingAxes = that.sortingAxes;
			this.ignoreDefaultSubsetSortOrder = that.ignoreDefaultSubsetSortOrder;
			this.supportsStreaming = that.supportsStreaming;
		}

		public PlotDataConfiguration(
			PlotDataConfiguration that,
			List<PlotDataConfiguration> additionalDataConfigurations,
			List<PlotDataAxisConfiguration> axisConfigurations,
			Dictionary<string, IList<string>> warnings,
			Dictionary<string, string> errors)
		{
			// errors and additionalDataConfigurations are not checked here; errors is dereferenced
			// immediately for its Count, and additionalDataConfigurations is enumerated by
			// MergeErrorsAndWarnings.
			Robustness.ValidateArgumentNotNull("that", that);
			Robustness.ValidateArgumentNotNull("axisConfigurations", axisConfigurations);
			Robustness.ValidateArgumentNotNull("warnings", warnings);

			this.distinctColumns = that.distinctColumns;
			this.gapFillerDefinition = that.gapFillerDefinition;
			this.hasInnerView = that.hasInnerView;
			this.unpivotAxisConfiguration = that.unpivotAxisConfiguration;
			this.hasColumnNames = that.hasColumnNames;
			this.sortingExpressions = that.sortingExpressions;
			this.unpivotCategoriesMap = that.unpivotCategoriesMap;
			this.unpivotCategoriesIndexMap = that.unpivotCategoriesIndexMap;
			this.unpivotCategories = that.unpivotCategories;
			this.columnNameMap = that.columnNameMap;
			this.selectionConfigurations = that.selectionConfigurations;
			this.expressionColumns = that.expressionColumns;
			// The caller's axis list is stored without copying, so later changes to that list
			// change this configuration.
			this.axisConfigurations = axisConfigurations;
			// Validity starts as the source's validity and is cleared when any new error was
			// supplied. For example, a valid source with errors {"x": "m"} gives false before
			// merging.
			this.isValid = that.isValid && errors.Count == 0;
			// The caller's errors dictionary becomes this instance's dictionary, and the merge
			// below adds the additional configurations' errors to it in place.
			this.errors = errors;
			// CombineWarnings returns a new dictionary, so merging additional warnings into it
			// cannot alter that.warnings.
			this.warnings = CombineWarnings(warnings, that.warnings);
			// Must run after errors, warnings and isValid are assigned, because it takes all three
			// and updates them. isValid is passed by ref so each additional configuration's
			// IsValid is ANDed into it.
			MergeErrorsAndWarnings(this.warnings, this.errors, ref this.isValid, additionalDataConfigurations);
			this.totalsDefinition = that.totalsDefinition;
			this.featureStatisticsDefinitions = that.featureStatisticsDefinitions;
			this.stacking = that.stacking;
			this.addHierarchyIndexColumns = that.addHierarchyIndexColumns;
			this.generateShadowView = that.generateShadowView;
			this.aggregatingColumnsForBarStatisticsView = that.aggregatingColumnsForBarStatisticsView;
			// Wraps the caller's list without copying, so entries later added to that list appear
			// through AdditionalDataConfigurations.
			this.additionalDataConfigurations = additionalDataConfigurations.AsReadOnly();
			this.ignoreColumnNames = that.ignoreColumnNames;
			this.includeMarkingColumn = that.includeMarkingColumn;
			this.generateRowIdColumnForNonMasterTables = that.generateRowIdColumnForNonMasterTables;
			this.aggregateOuter = that.aggregateOuter;
			this.aggregateInner = that.aggregateInner;
			this.indexedProperties = that.indexedProperties;
			this.dataTableHandle = that.dataTableHandle;
			this.mapRelationHandle = that.mapRelationHandle;
			this.viewName = that.viewName;
			this.featureMapDefinitions = that.featureMapDefinitions;
			this.marking = that.marking;
			this.ruleDefinitionConfiguration = that.ruleDefinitionConfiguration;
			this.isBoxPlotOuterView = that.isBoxPlotOuterView;
			this.forceIndexSetMarking = that.forceIndexSetMarking;
			this.continuousReferencedTableNames = that.continuousReferencedTableNames;
			this.innerContinuousReferencedTableNames = that.innerContinuousReferencedTableNames;
			this.allowIgnoreMarkingSelections = that.allowIgnoreMarkingSelections;
			this.maxNumberOfRows = that.maxNumberOfRows;
			this.typeCheckContext = that.typeCheckContext;
			this.supportsFilterRules = that.supportsFilterRules;
			this.containsMultipleNonAggregatingExpressions = that.containsMultipleNonAggregatingExpressions;
			this.extendTimeHierarchyForAxisName = that.extendTimeHierarchyForAxisName;
			this.sortingAxes = that.sortingAxes;
			this.ignoreDefaultSubsetSortOrder = that.ignoreDefaultSubsetSortOrder;
			this.supportsStreaming = that.supportsStreaming;
		}

		public static void MergeErrorsAndWarnings(Dictionary<string, IList<string>> warnings, Dictionary<string, string> errors, ref bool isValid, IEnumerable<PlotDataConfiguration> additionalDataConfigurations)
		{
			// For each additional configuration, only keys not already present are added. The
			// first configuration that reports a key wins, and existing entries are never
			// overwritten or appended to. For example, target {"a": [w1]} with an extra config
			// holding {"a": [w2], "b": [w3]} ends as {"a": [w1], "b": [w3]}. An empty sequence
			// leaves all three arguments unchanged.
			foreach (var dataConfiguration in additionalDataConfigurations)
			{
				isValid &= dataConfiguration.IsValid;

				foreach (var pair in dataConfiguration.Errors)
				{
					if (!errors.ContainsKey(pair.Key))
					{
						errors.Add(pair.Key, pair.Value);
					}
				}
				foreach (var pair in dataConfiguration.Warnings)
				{
					if (!warnings.ContainsKey(pair.Key))
					{
						// Each warning list is copied, so later edits to the target do not reach
						// the additional configuration's own list.
						warnings.Add(pair.Key, new List<string>(pair.Value));
					}
				}
			}
		}

		#endregion Constructors

		public ImmutablePair<string, int> ExtendTimeHierarchyForAxisName
		{
			get
			{
				return this.extendTimeHierarchyForAxisName;
			}
		}

		public ImmutableList<QualifiedName> DistinctColumns
		{
			get
			{
				return this.distinctColumns;
			}
		}

		public bool ContainsMultipleNonAggregatingExpressions
		{
			get
			{
				return this.containsMultipleNonAggregatingExpressions;
			}
		}

		public ReadOnlyCollection<PlotDataConfiguration> AdditionalDataConfigurations
		{
			get { return this.additionalDataConfigurations; }
		}

		public GapFillerDefinition GapFillerDefinition
		{
			get
			{
				return this.gapFillerDefinition;
			}
		}

		public bool HasMultipleTables
		{
			get
			{
				// Without a main table there is nothing to compare against, so the answer is
				// false, even if additional configurations have tables.
				if (this.DataTable == null)
				{
					return false;
				}
				string mainTableName = this.DataTable.Name;
				// Any referenced name that differs from the main table name, using ordinal string
				// comparison, counts. The check recurses into additional configurations. Example:
				// main table "Sales" with continuous tables {"Sales", "Regions"} gives true.
				return this.AllReferencedTableNames.Any(name => name != mainTableName) || this.AdditionalDataConfigurations.Any(conf => conf.HasMultipleTables);
			}
		}

		public bool HasIndexedProperties
		{
			get { return this.indexedProperties.Count > 0; }
		}

		public IList<PlotDataSelectionConfiguration> SelectionConfigurations
		{
			get { return this.selectionConfigurations; }
		}

		public bool HasNoPostAggregatingExpressions
		{
			get
			{
				// Only continuous non-empty axes and non-empty expression columns are inspected;
				// categorical axes are not. With no such axes or columns, All is vacuously true.
				if (this.ContinuousNonEmptyAxisConfigurations.All(a => a.Expressions.All(e => !e.HasPostAggregateExpression))
				    && this.ValidExpressionColumns.All(c => !c.Expression.HasPostAggregateExpression))
				{
					return true;
				}
				return false;
			}
		}

		public bool HasColumnNames
		{
			get { return this.hasColumnNames; }
		}

		public IList<string> UnpivotCategories
		{
			get { return this.unpivotCategories; }
		}

		public IDictionary<string, AxisExpressionParsed> UnpivotCategoriesMap
		{
			// This is the dictionary copied at construction, or the source's dictionary in the
			// derivation constructors, returned without a read-only wrapper.
			get{ return this.unpivotCategoriesMap; }
		}

		public Dictionary<string, int> UnpivotCategoriesIndexMap
		{
			get { return this.unpivotCategoriesIndexMap; }
		}

		public List<SortingAxisSpecification> SortingAxes
		{
			get { return this.sortingAxes; }
		}

		public List<SortingExpression> SortingExpressions
		{
			get { return this.sortingExpressions; }
		}

		public int? MaxNumberOfRows
		{
			get { return this.maxNumberOfRows; }
		}

		public Dictionary<string, string> Errors
		{
			get { return this.errors; }
		}

		public Dictionary<string, IList<string>> Warnings
		{
			get { return this.warnings; }
		}

		public PlotDataAxisConfiguration UnpivotAxisConfiguration
		{
			get { return this.unpivotAxisConfiguration; }
		}

		public bool IsValid
		{
			get { return this.isValid; }
		}

		public TotalsDefinition TotalsDefinition
		{
			get { return this.totalsDefinition; }
		}

		public IList<PlotDataFeatureStatisticsDefinition> FeatureStatisticsDefinitions
		{
			get { return this.featureStatisticsDefinitions; }
		}

		public string ViewName
		{
			get { return this.viewName; }
		}

		public DataTable DataTable
		{
			get
			{
				// The field is assigned in every constructor; this null check guards the handle
				// itself, not the node it points to.
				if (this.dataTableHandle == null)
				{
					return null;
				}
				else
				{
					return this.dataTableHandle.Node;
				}
			}
		}

		public DataRelation MapRelation
		{
			get
			{
				if (this.mapRelationHandle == null)
				{
					return null;
				}
				else
				{
					return this.mapRelationHandle.Node;
				}
			}
		}

		public PlotDataStackingConfiguration Stacking
		{
			get
			{
				return this.stacking;
			}
		}

		public IEnumerable<string> AllReferencedTableNames
		{
			get
			{
				// Built as a deferred concatenation, so duplicate names are not removed.
				// AllReferencedTables can therefore yield the same table more than once.
				var enumerable = ContinuousReferencedTableNames.Concat(InnerContinuousReferencedTableNames);

				// The categorical axes, including the IgnoreColumnNames hiding, are walked when
				// the getter runs. Only label expressions whose first tuple item is non-null
				// contribute table names.
				foreach (var category in this.CategoricalNonEmptyAxisConfigurations)
				{
					foreach (var expresssion in category.LabelExpressions.Select(tpl => tpl.Item1).Where(e => e != null))
					{
						enumerable = enumerable.Concat(expresssion.TableNames);
					}

				}

				return enumerable;
			}
		}

		public HashSet<string> ContinuousReferencedTableNames
		{
			get { return this.continuousReferencedTableNames; }
		}

		public HashSet<string> InnerContinuousReferencedTableNames
		{
			get { return this.innerContinuousReferencedTableNames; }
		}

		public IEnumerable<DataTable> AllReferencedTables
		{
			get
			{
				// The table names are resolved through the DataManager of the main table's
				// context. See GetTables for missing names and a missing main table.
				return GetTables(AllReferencedTableNames);
			}
		}

		public IEnumerable<DataTable> ContinuousReferencedTables
		{
			get
			{
				return GetTables(ContinuousReferencedTableNames);
			}
		}

		public IEnumerable<DataTable> InnerContinuousReferencedTables
		{
			get
			{
				return GetTables(InnerContinuousReferencedTableNames);
			}
		}

		public DataMarkingSelection Marking
		{
			get
			{
				// Null when the configuration was built without a marking, as in every grand total
				// and feature statistics configuration.
				if (this.marking == null)
				{
					return null;
				}
				else
				{
					return this.marking.Node;
				}
			}
		}

		public IList<PlotDataAxisConfiguration> AxisConfigurations
		{
			get { return this.axisConfigurations; }
		}

		public IEnumerable<PlotDataAxisConfiguration> CategoricalNonEmptyAxisConfigurations
		{
			get
			{
				foreach (var axisConfiguration in this.axisConfigurations)
				{
					// Only categorical axes that are not empty are candidates here; continuous
					// binning axes are handled by the property below.
					if (axisConfiguration.AxisMode == InternalAxisMode.Categorical && !axisConfiguration.IsEmpty)
					{
						// The Expressions.IsEmpty guard matters because All on an empty sequence
						// is true. Without it, axes with no expressions would be hidden whenever
						// IgnoreColumnNames is set.
						if (IgnoreColumnNames && !axisConfiguration.Expressions.IsEmpty)
						{
							// When column names are ignored, an axis made only of column-names
							// levels is hidden. Example: an axis whose only expression is a
							// column-names level is skipped, but an axis that mixes one with a
							// real column is kept.
							if (axisConfiguration.Expressions.All(expression => expression.IsColumnNamesLevel))
							{
								continue;
							}
						}
						yield return axisConfiguration;
					}
				}
			}
		}

		public IEnumerable<PlotDataAxisConfiguration> CategoricalNonEmptyAxisConfigurationsIncludingContinuousBinning
		{
			get
			{
				foreach (var axisConfiguration in this.axisConfigurations)
				{
					// Same filter as CategoricalNonEmptyAxisConfigurations, with continuous
					// binning axes added. A binning axis passes even though its mode is not
					// categorical.
					if (axisConfiguration.AxisMode == InternalAxisMode.Categorical || axisConfiguration.IsContinuousBinning)
					{
						if (!axisConfiguration.IsEmpty)
						{
							if (IgnoreColumnNames && !axisConfiguration.Expressions.IsEmpty)
							{
								if (axisConfiguration.Expressions.All(expression => expression.IsColumnNamesLevel))
								{
									continue;
								}
							}
							yield return axisConfiguration;
						}
					}
				}
			}
		}

		public IEnumerable<PlotDataAxisConfiguration> ContinuousNonEmptyAxisConfigurations
		{
			get
			{
				foreach (var axisConfiguration in this.axisConfigurations)
				{
					// No IgnoreColumnNames filtering applies to continuous axes.
					if (axisConfiguration.AxisMode == InternalAxisMode.Continuous && !axisConfiguration.IsEmpty)
					{
						yield return axisConfiguration;
					}
				}
			}
		}

		public ColumnNameMap ColumnNameMap
		{
			get
			{
				return this.columnNameMap;
			}
		}

		public IList<PlotDataExpressionColumnConfiguration> ValidExpressionColumns
		{
			get
			{
				// A new list is built on every access, so callers may modify it freely, but
				// repeated calls repeat the scan.
				List<PlotDataExpressionColumnConfiguration> columns = new List<PlotDataExpressionColumnConfiguration>();
				foreach (var column in this.expressionColumns)
				{
					if (!column.IsEmpty)
					{
						columns.Add(column);
					}
				}
				return columns;
			}
		}

		/// <summary>
		/// The individual DataProducers will only produce the axes requested for each FeatureStat, and in addition the axes
		/// represented by the Trellis. We need to have the matching FeatureMaps. This props should be used from
		/// the DataProducer objects.
		/// </summary>
		public IList<FeatureMapDefinition> PrunedFeatureMapDefinitions
		{
			get
			{
				// Recomputed on every access from the unpruned definitions and the current outer
				// axes; nothing is cached.
				return PruneFeatureMapDefinitions(this.featureMapDefinitions);
			}
		}

		public Dictionary<string, FeatureMapDefinition> PrunedFeatureMapDefinitionsMap
		{
			get
			{
				Dictionary<string, FeatureMapDefinition> map = new Dictionary<string, FeatureMapDefinition>();
				foreach (var featureMap in this.PruneFeatureMapDefinitions(this.featureMapDefinitions))
				{
					// The indexer overwrites entries, so when two definitions share a name, the
					// later one is kept.
					map[featureMap.Name] = featureMap;
				}
				return map;
			}
		}

		/// <summary>
		/// Null if no rules are to be evaluated.
		/// </summary>
		public RuleDefinitionConfiguration RuleDefinitionConfiguration
		{
			// Passing null through the rule-replacing constructor is how rules are switched off
			// for a derived configuration.
			get { return this.ruleDefinitionConfiguration; }
		}

		/// <summary>
		/// Tells if this configuration contains Inner for one or more axes.
		/// </summary>
		public bool HasInner
		{
			// Read by AddRuleColumns and GetGrandTotalConfigurations to decide rule placement and
			// inner column collection.
			get { return this.hasInnerView; }
		}

		public bool GenerateRowIdColumnForNonMasterTables
		{
			get { return this.generateRowIdColumnForNonMasterTables; }
		}

		public bool AggregateOuter
		{
			get { return this.aggregateOuter; }
		}

		public bool IncludeMarkingColumn
		{
			get { return includeMarkingColumn; }
		}

		public bool AggregateInner
		{
			get { return this.aggregateInner; }
		}

		public bool GenerateShadowView
		{
			get { return this.generateShadowView; }
		}

		public string[] AggregatingColumnsForBarStatisticsView
		{
			get { return this.aggregatingColumnsForBarStatisticsView; }
		}
		
		/// <summary>
		/// Simulate remove of names from data.
		/// Should be checked by generation and visual creation.
		/// </summary>
		public bool IgnoreColumnNames
		{
			// Consulted by the categorical axis properties, which hide axes consisting only of
			// column-names levels when this is set.
			get { return this.ignoreColumnNames; }
		}

		public bool IgnoreDefaultSubsetSortOrder
		{
			get { return this.ignoreDefaultSubsetSortOrder; }
		}

		/// <summary>
		/// Should a hierarchy index column be added to row data views?
		/// </summary>
		public bool IncludeHierarchyIndexColumns
		{
			get { return this.addHierarchyIndexColumns; }
		}

		#region helper methods

		public IEnumerable<AxisExpressionParsed> AllExpressions
		{
			get
			{
				// Unlike GetAllExpressions, inner axes and columns are always included, and an
				// expression column is included whenever its Expression is non-null, even if the
				// column counts as empty.
				foreach (var axisConfiguration in this.AxisConfigurations)
				{
					foreach (var expression in axisConfiguration.Expressions)
					{
						yield return expression;
					}
				}
				foreach (var expressionColumn in this.expressionColumns)
				{
					if (expressionColumn.Expression != null)
					{
						yield return expressionColumn.Expression;
					}
				}
			}
		}

		public bool AllowIgnoreMarkingSelections
		{
			get { return this.allowIgnoreMarkingSelections; }
		}

		public bool ForceIndexSetMarking
		{
			get { return this.forceIndexSetMarking; }
		}

		public QualifiedTypeCheckContext TypeCheckContext
		{
			get { return this.typeCheckContext; }
		}

		public bool SupportsFilterRules
		{
			get { return this.supportsFilterRules; }
		}

		public bool SupportsStreaming
		{
			get { return this.supportsStreaming; }
		}

		/// <summary>
		/// Can we add rule columns to views with the specified inner setting
		/// given the rule definition configuration?
		/// </summary>
		public bool AddRuleColumns(bool inner)
		{
			// No rules, either because the configuration is null or because it holds no
			// definitions, means no rule columns in any view.
			if (ruleDefinitionConfiguration == null || ruleDefinitionConfiguration.RuleDefinitions.Count == 0)
			{
				return false;
			}
			// With an inner view, rule columns go only to the inner view. Example: hasInnerView
			// true and inner false gives false, while without an inner view both calls return
			// true.
			if (hasInnerView && !inner)
			{
				return false;
			}
			return true;
		}

		#region axis configurations

		public bool IsContinuousBinning(string axisName)
		{
			// The first axis whose name matches decides; an unknown name gives false.
			foreach (var axisConfiguration in AxisConfigurations)
			{
				if (axisConfiguration.Name == axisName)
				{
					return axisConfiguration.IsContinuousBinning;
				}
			}
			return false;
		}

		public IEnumerable<PlotDataAxisConfiguration> GetCategoricalNonEmptyAxisConfigurationsIncludingContinuousBinning(bool isInner)
		{
			foreach (var axis in this.CategoricalNonEmptyAxisConfigurationsIncludingContinuousBinning)
			{
				// An inner view sees every axis; an outer view (isInner false) sees only axes that
				// are not inner.
				if (!axis.IsInner || isInner)
				{
					yield return axis;
				}
			}
		}

		public bool IsTrulyAggregating(DataViewType viewType)
		{
			// Inner and ExternalInnerView are the view types that use the inner aggregation flag;
			// every other type uses the outer flag.
			var inner = viewType == DataViewType.Inner || viewType == DataViewType.ExternalInnerView;
			// For outer views, a box plot outer view counts as aggregating even when
			// AggregateOuter is false.
			var aggregating = inner ? this.AggregateInner : this.isBoxPlotOuterView || this.AggregateOuter;
			if (!aggregating)
			{
				return false;
			}

			// Even an aggregating view is not truly aggregating when any grouping axis visible to
			// it has a row-id query expression. Example: AggregateOuter true with a categorical
			// axis holding a row-id expression gives false here, while IsUnaggregated also returns
			// false.
			foreach (var axisConfiguration in this.GetCategoricalNonEmptyAxisConfigurationsIncludingContinuousBinning(inner))
			{
				foreach (var axisExpression in axisConfiguration.Expressions)
				{
					if (axisExpression.IsRowIdQuery)
					{
						return false;
					}
				}
			}

			return true;
		}

		public bool IsUnaggregated(DataViewType viewType)
		{
			// Only the aggregation flags are considered; row-id axes do not matter, so this is not
			// simply the negation of IsTrulyAggregating.
			if (viewType == DataViewType.Inner || viewType == DataViewType.ExternalInnerView)
			{
				return !AggregateInner;
			}

			return !AggregateOuter && !isBoxPlotOuterView;
		}

		/// <summary>
		/// Gets all expressions from axis configurations and expression columns.
		/// </summary>
		public IEnumerable<AxisExpressionParsed> GetAllExpressions(bool isInner)
		{
			foreach (var axisConfiguration in this.AxisConfigurations)
			{
				// Same visibility rule as the axis filters: outer-only callers skip inner axes and
				// inner expression columns.
				if (!axisConfiguration.IsInner || isInner)
				{
					foreach (var expression in axisConfiguration.Expressions)
					{
						yield return expression;
					}
				}
			}
			foreach (var expressionColumn in this.expressionColumns)
			{
				if (!expressionColumn.IsInner || isInner)
				{
					if (expressionColumn.Expression != null)
					{
						yield return expressionColumn.Expression;
					}
				}
			}
		}
		#endregion

		public IEnumerable<PlotDataConfiguration> GetGrandTotalConfigurations()
		{
			// Computed once for all totals definitions. It is true when any axis or column
			// expression, or any of its post-aggregate expressions, uses an OVER method, and it
			// decides whether columns are stripped below.
			var hasOver = AllExpressions.Any(expression => expression.HasOverMethod || expression.PostAggregateExpressions.Any(e => e.HasOverMethod));
			// One derived configuration is yielded per grand total definition, lazily, so nothing
			// is built until the sequence is enumerated.
			foreach (var def in this.totalsDefinition.GrandTotalDefinitions)
			{
				// Axes named in AxesToIgnore are dropped entirely from this total's view.
				var axisConfigurations = this.axisConfigurations.Where(axisConfiguration => !def.AxesToIgnore.Contains(axisConfiguration.Name)).ToList();

				var expressionColumns = new List<PlotDataExpressionColumnConfiguration>();
				var referencedTableNames = new HashSet<string>();
				string mainTableName = this.DataTable.Name;
				foreach (var column in this.expressionColumns)
				{
					// Columns calculated from plot values are excluded. The rest keep their
					// expressions, and the tables they reference, qualified against the main
					// table, become the derived configuration's continuous tables.
					if (!this.totalsDefinition.CalculateUsingPlotValues.ContainsKey(column.Id))
					{
						expressionColumns.Add(column);
						var qualifiedExpression = column.Expression.QualifyNames(mainTableName);
						referencedTableNames.AddRange(qualifiedExpression.GetReferencedTables(mainTableName));

					}
				}
				// Add returns false when the main table is already in the set, so the helper
				// column is added only when kept columns reference tables but none of them is the
				// main table. Add also inserts the main table name as a side effect. Example:
				// columns referencing only "Regions" give the set {"Regions", main} plus a helper
				// column.
				if (referencedTableNames.Count > 0 && referencedTableNames.Add(mainTableName))
				{
					// The set can only be non-empty if at least one column was kept, so the source
					// list has a first element here. The helper column is placed in that first
					// column's table.
					string totalsHelperColumnTableName = this.expressionColumns.First().ColumnName.TableName;
					// The helper is a continuous Max aggregate of the constant False, typed
					// Boolean. Its id and column name are fresh GUIDs, so it cannot collide with
					// an existing column.
					var totalsHelperExpression = AxisExpressionParsed.Continuous(new ColumnExpressionParsed(ParsedSelectItem.MaxAgg(ParsedSelectItem.False)));
					var totalsHelperColumn = new PlotDataExpressionColumnConfiguration(
						totalsHelperExpression,
						false,
						Guid.NewGuid().ToString(),
						new QualifiedName(Guid.NewGuid().ToString(), totalsHelperColumnTableName),
						DataType.Boolean,
						false,
						ColumnOrigin.ValidConstant<bool>(DataType.Boolean, false));
					expressionColumns.Add(totalsHelperColumn);
				}

				var axisConfigurations2 = new List<PlotDataAxisConfiguration>();
				// ToDictionary throws if two subtotal definitions name the same axis.
				var subTotalLevelsMap = def.SubTotalDefinitions.ToDictionary(subtotal => subtotal.AxisName, subtotal => subtotal.LevelsToInclude);
				foreach (var axisConfiguration in axisConfigurations)
				{
					// An axis with a subtotal entry is replaced by a copy pruned to the listed
					// levels; other axes pass through unchanged.
					if (subTotalLevelsMap.TryGetValue(axisConfiguration.Name, out var levelsToInclude))
					{
						axisConfigurations2.Add(axisConfiguration.PruneHierarchy(levelsToInclude));
					}
					else
					{
						axisConfigurations2.Add(axisConfiguration);
					}
				}

				// These sets collect the simple-column names used as grouping columns. When the
				// configuration has an inner view, every axis contributes to inner; only axes that
				// are not inner contribute to outer.
				var inner = new HashSet<string>();
				var outer = new HashSet<string>();
				foreach (var axisConfiguration in axisConfigurations2)
				{
					foreach (var expression in axisConfiguration.Expressions.Where(e => e.IsSimpleColumn))
					{
						var columnName = expression.FirstColumnNameQualified.Name;
						if (this.HasInner)
						{
							inner.Add(columnName);
						}
						if (!axisConfiguration.IsInner)
						{
							outer.Add(columnName);
						}
					}
				}

				var expressionColumns2 = expressionColumns;
				// Without any OVER usage the kept columns are used as they are. With it, each
				// column's OVER hierarchies are stripped against the ignored axes, using the inner
				// or outer column set that matches the column.
				if (hasOver)
				{
					expressionColumns2 = new List<PlotDataExpressionColumnConfiguration>();
					foreach (var expressionColumn in expressionColumns)
					{
						var stripped = expressionColumn.StripOverHierarchies(def.AxesToIgnore, "__PostAggregateRowId__", expressionColumn.IsInner ? inner : outer);
						expressionColumns2.Add(stripped);
					}
				}

				// The derived configuration has no marking, no marking column, no additional
				// configurations, empty totals and feature statistics (so it cannot produce nested
				// totals), and null rules. Its view name is the totals definition's name. Errors
				// and warnings are passed along and copied by the main constructor.
				yield return new PlotDataConfiguration(
					this.selectionConfigurations,
					this.featureMapDefinitions,
					def.Name,
					null,
					this.dataTableHandle.Node,
					this.mapRelationHandle.Node,
					this.indexedProperties,
					this.generateRowIdColumnForNonMasterTables,
					this.aggregateOuter,
					this.aggregateInner,
					false,
					this.generateShadowView,
					this.aggregatingColumnsForBarStatisticsView,
					Array.Empty<PlotDataConfiguration>(),
					this.ignoreColumnNames,
					this.hasInnerView,
					this.addHierarchyIndexColumns,
					this.stacking,
					new TotalsDefinition(),
					new List<PlotDataFeatureStatisticsDefinition>(),
					this.errors,
					this.warnings,
					this.isValid,
					axisConfigurations2,
					expressionColumns2,
					this.columnNameMap,
					unpivotCategoriesMap,
					unpivotCategoriesIndexMap,
					this.sortingExpressions,
					this.hasColumnNames,
					this.unpivotAxisConfiguration,
					this.gapFillerDefinition,
					null,
					this.isBoxPlotOuterView,
					this.forceIndexSetMarking,
					referencedTableNames,
					new HashSet<string>(),
					this.allowIgnoreMarkingSelections,
					this.maxNumberOfRows,
					this.typeCheckContext,
					this.supportsFilterRules,
					this.containsMultipleNonAggregatingExpressions,
					this.extendTimeHierarchyForAxisName,
					this.distinctColumns,
					this.sortingAxes,
					this.ignoreDefaultSubsetSortOrder,
					this.supportsStreaming);
			}
		}

		public IEnumerable<Pair<PlotDataConfiguration, IList<FeatureMapDefinition>>> GetFeatureStatisticsConfigurations()
		{
			foreach (var definition in FeatureStatisticsDefinitions)
			{
				// Keeps the non-empty axes named by the definition, in this configuration's axis
				// order.
				var axisConfigurations = this.axisConfigurations.Where(axisConfiguration => !axisConfiguration.IsEmpty && definition.AxisNames.Contains(axisConfiguration.Name)).ToList();
				// When a kept axis has a column-names level, the non-empty unpivot axes are
				// appended after the kept axes. For a definition that does not aggregate, they are
				// copied without ShouldAggregate.
				if (axisConfigurations.Any(x => x.ContainsColumnNamesLevel))
				{
					foreach (var axisConfiguration in this.axisConfigurations.Where(axisConfiguration => !axisConfiguration.IsEmpty && axisConfiguration.IsUnpivotAxis))
					{
						//Add the unpivoted axis from 'axisConfigurations' to keep the order among axis configurations.
						axisConfigurations.Add(definition.Aggregate ? axisConfiguration : axisConfiguration.WithoutShouldAggregate());
					}
				}

				// Each named expression becomes a column in the definition's view table, with a
				// fresh GUID id and its own name as display name. A repeated name within one
				// definition is handed to AddNameToDisplayName again.
				var columnNameMap = new ColumnNameMap();
				var expressionColumns = new List<PlotDataExpressionColumnConfiguration>();
				foreach(var namedExpression in definition.Expressions)
				{
					var name = namedExpression.Name;

					var expressionColumn = new PlotDataExpressionColumnConfiguration(
						namedExpression.Expression.AsAxisExpression(),
						false,
						Guid.NewGuid().ToString(),
						new QualifiedName(name, definition.ViewIdentifier),
						definition.DataType,
						false,
						namedExpression.Origin);
					columnNameMap.AddNameToDisplayName(name, name);
					expressionColumns.Add(expressionColumn);
				}

				// Feature maps are matched by exact ordinal name. The match is pruned against this
				// configuration's outer axes, not the derived configuration's axes, and returned
				// as the pair's second item.
				var featureMapDefinitions = this.featureMapDefinitions.Where(featureMap => string.Equals(featureMap.Name, definition.FeatureMapName, StringComparison.Ordinal)).ToArray();

				// The derived configuration gets no feature maps of its own. Its outer aggregation
				// follows definition.Aggregate, there is no shadow view and no bar statistics
				// columns, and the main table is its only continuous table.
				yield return new Pair<PlotDataConfiguration, IList<FeatureMapDefinition>>(
					new PlotDataConfiguration(
					this.selectionConfigurations,
					Array.Empty<FeatureMapDefinition>(),
					definition.ViewIdentifier,
					null,
					this.dataTableHandle.Node,
					this.mapRelationHandle.Node,
					this.indexedProperties,
					this.generateRowIdColumnForNonMasterTables,
					definition.Aggregate,
					this.aggregateInner,
					false,
					false,
					null,
					Array.Empty<PlotDataConfiguration>(),
					this.ignoreColumnNames,
					this.hasInnerView,
					this.addHierarchyIndexColumns,
					this.stacking,
					new TotalsDefinition(),
					new List<PlotDataFeatureStatisticsDefinition>(),
					this.errors,
					this.warnings,
					this.isValid,
					axisConfigurations,
					expressionColumns,
					columnNameMap,
					unpivotCategoriesMap,
					unpivotCategoriesIndexMap,
					this.sortingExpressions,
					this.hasColumnNames,
					this.unpivotAxisConfiguration,
					this.gapFillerDefinition,
					null,
					this.isBoxPlotOuterView,
					this.forceIndexSetMarking,
					new[] {this.dataTableHandle.Node.Name},
					Array.Empty<string>(),
					this.allowIgnoreMarkingSelections,
					this.maxNumberOfRows,
					this.typeCheckContext,
					this.supportsFilterRules,
					this.containsMultipleNonAggregatingExpressions,
					this.extendTimeHierarchyForAxisName,
					this.distinctColumns,
					this.sortingAxes,
					this.ignoreDefaultSubsetSortOrder,
					this.supportsStreaming), PruneFeatureMapDefinitions(featureMapDefinitions));
			}
		}
		#endregion helper methods

		#region Where query handling

		/// <summary>
		/// Enumerate WHERE query expressions as originally specified.
		/// No edits like measure markings or hierarchy subsets grouping are added.
		/// </summary>
		public IEnumerable<ColumnExpressionParsed> GetAllOriginalWhereQueriesParsed()
		{
			// Copies a configuration under another view name. Each selection keeps only its name
			// and interactivity; filterings, markings and where clauses are cleared. All other
			// state is shared with the source, not copied, including featureStatisticsDefinitions
			// and additionalDataConfigurations.
			foreach (var selection in selectionConfigurations)
			{
				// Each selection yields zero, one or two parsed expressions, the where clause
				// before the ambient clause, both parsed against the main table.
				if (!String.IsNullOrEmpty(selection.WhereClauseExpression))
				{
					yield return ColumnExpressionParsed.Create(selection.WhereClauseExpression, this.DataTable);
				}
				if (!String.IsNullOrEmpty(selection.AmbientWhereClauseExpression))
				{
					yield return ColumnExpressionParsed.Create(selection.AmbientWhereClauseExpression, this.DataTable);
				}
			}
		}
	
		/// <summary>
		/// Gets the default sorting axes for the outer or inner view.
		/// </summary>
		public IEnumerable<SortingAxis> GetDefaultSortingAxes(bool isInner)
		{
			// A new list is returned on every call. A view that is not aggregating gets no default
			// sorting. Unlike IsUnaggregated, isBoxPlotOuterView is not considered here.
			List<SortingAxis> sortingAxes = new List<SortingAxis>();
			if (isInner ? !this.AggregateInner : !this.AggregateOuter)
			{
				return sortingAxes;
			}

			foreach (var axisConfiguration in GetCategoricalNonEmptyAxisConfigurationsIncludingContinuousBinning(isInner))
			{
				// Categorical and binning axes visible to the view sort ascending in axis order.
				// Axes with a subsets-name expression are moved to the front unless
				// ignoreDefaultSubsetSortOrder is set.
				SortingAxis axis = new SortingAxis(axisConfiguration, SortOrder.Ascending);
				if (!ignoreDefaultSubsetSortOrder)
				{
					if (axisConfiguration.Expressions.Any(expression => expression.IsSubsetsName))
					{
						//Add to top of the list to get precedence
						sortingAxes.Insert(0, axis);
						continue;
					}
				}
				sortingAxes.Add(axis);
			}

			// Add additional sorting for non-aggregated top level unpivot axes
			foreach (var axisConfiguration in this.AxisConfigurations)
			{
				if (!axisConfiguration.IsEmpty)
				{
					if (!axisConfiguration.IsInner || isInner)
					{
						// Continuous axes that are not binning, annotate no other axis, are not
						// unpivot axes, should aggregate and whose first level is not aggregating
						// are sorted after the categorical ones. IsAggregating[0] requires the
						// axis to have at least one level entry.
						if (axisConfiguration.AxisMode != InternalAxisMode.Categorical
							&& !axisConfiguration.IsContinuousBinning
							&& string.IsNullOrEmpty(axisConfiguration.AnnotatesAxis)
							&& !axisConfiguration.IsUnpivotAxis
							&& axisConfiguration.ShouldAggregate
							&& !axisConfiguration.IsAggregating[0]
							)
						{
							sortingAxes.Add(new SortingAxis(axisConfiguration, SortOrder.Ascending));
						}
					}
				}
			}

			return sortingAxes;
		}

		/// <summary>
		/// Gets the explicitly specified sorting axes for the outer or inner view.
		/// </summary>
		public IEnumerable<SortingAxis> GetExplicitSortingAxes(bool isInner)
		{
			// ToDictionary throws if two axes share a name.
			var axisNameToAxis = this.AxisConfigurations.ToDictionary(axis => axis.Name);
			foreach (var sortingAxisSpecification in this.sortingAxes)
			{
				// Specifications naming unknown or empty axes are skipped, and outer-only callers
				// skip inner axes. The output follows the specification order and carries each
				// specification's row method.
				if (axisNameToAxis.TryGetValue(sortingAxisSpecification.Name, out var axis))
				{
					if (!axis.IsEmpty)
					{
						if (!axis.IsInner || isInner)
						{
							yield return new SortingAxis(axis, sortingAxisSpecification.SortOrder, sortingAxisSpecification.RowMethod);
						}
					}
				}
			}
		}

		public IEnumerable<SortingAxis> GetSortingAxes(bool isInner)
		{
			// Any explicit specification replaces the default order entirely, even if none of its
			// names match an axis, in which case the result is empty.
			return this.sortingAxes.Count > 0 ? GetExplicitSortingAxes(isInner) : GetDefaultSortingAxes(isInner);
		}

		/// <summary>
		/// Gets the WHERE query for the specified table constructed from the WHERE clause and
		/// the marking selection for that table.
		/// </summary>
		/// <param name="tableName">the name of the table.</param>
		/// <param name="selectionIndex">The index of the selection to get.</param>
		/// <returns>the query or <code>null</code> if the table has no marking selection and the visual does not have a where clause.</returns>
		public string GetWhereQuery(string tableName, int selectionIndex)
		{
			// An out-of-range selectionIndex throws from the list indexer. The main DataTable must
			// exist, because its Name is read below. Example with complement, one filtering F and
			// a where clause W on the main table: "NOT (SN(" + "(" + selection expression of F +
			// ")" + " AND (W)" + ", false))".
			Robustness.ValidateArgumentNotNull("tableName", tableName);

			var stringBuilder = new StringBuilder();
			var selection = this.selectionConfigurations[selectionIndex];
			bool hasParts = false;
			// The complement wraps only the filterings and the where clause. The ambient clause
			// and detail markings are appended after it closes, so they are never negated.
			bool hasComplement = selection.ShowComplement;

			// OPEN COMPLEMENT
			if (hasComplement)
			{
				stringBuilder.Append("NOT (SN(");
			}

			// FILTERINGS
			if (selection.Filterings.Count > 0)
			{
				// Null filterings are skipped; each remaining one becomes a selection expression
				// built from its name and the requested table.
				List<string> filteringExpressions = new List<string>();
				foreach (var filtering in selection.Filterings)
				{
					if (filtering != null)
					{
						var expression = ExpressionUtilities.CreateSelectionExpression(filtering.Name, tableName);
						filteringExpressions.Add(expression);
					}
				}
				// isFirstPart is true because at most the complement opener precedes this, and
				// that needs no leading AND.
				hasParts |= AppendWhereClausePart(stringBuilder, true, DataSelectionCombinationMethod.Intersection, filteringExpressions);
			}

			// Ordinal comparison with the main table's name. Only the main table gets the where
			// clause, the ambient clause and detail markings; other tables receive filterings
			// only.
			bool isDataTableWhereClause = tableName == this.DataTable.Name;

			// WHERE CLAUSE
			if (isDataTableWhereClause)
			{
				// A null or empty where clause is skipped by the appender, which then returns
				// false and leaves hasParts unchanged.
				hasParts |= AppendWhereClausePart(stringBuilder, !hasParts, DataSelectionCombinationMethod.Intersection, new[] { selection.WhereClauseExpression });
			}

			// CLOSE COMPLEMENT
			if (hasComplement)
			{
				// With no inner parts, "true" is inserted so the wrapper stays well formed,
				// yielding "NOT (SN(true, false))". hasParts is then set, so a complemented
				// selection never returns null.
				if (!hasParts)
				{
					stringBuilder.Append("true");
					hasParts = true;
				}
				stringBuilder.Append(", false))");
			}

			// AMBIENT WHERE CLAUSE
			if (isDataTableWhereClause)
			{
				hasParts |= AppendWhereClausePart(stringBuilder, !hasParts, DataSelectionCombinationMethod.Intersection, new[] { selection.AmbientWhereClauseExpression });
			}

			// DETAIL MARKINGS
			if (selection.DetailMarkings.Count > 0 & isDataTableWhereClause)
			{
				List<string> selectionExpressions = new List<string>();
				foreach (var marking in selection.DetailMarkings)
				{
					if (marking != null)
					{
						var expression = ExpressionUtilities.CreateSelectionExpression(marking.Name, tableName);
						selectionExpressions.Add(expression);
					}
				}

				// The marking-ignoring form is used only when allowed and the main table is not
				// external; otherwise the markings are combined as plain conditions.
				if (this.AllowIgnoreMarkingSelections && this.DataTable != null && !this.DataTable.IsExternal)
				{
					hasParts |= AppendDetailWhereClausePart(stringBuilder, !hasParts, selection.MarkingCombinationMethod, selectionExpressions);
				}
				else
				{
					hasParts |= AppendWhereClausePart(stringBuilder, !hasParts, selection.MarkingCombinationMethod, selectionExpressions);
				}

			}

			// CLOSE
			if (!hasParts)
			{
				// Null means no filtering, where clause, ambient clause, marking or complement
				// contributed anything.
				return null;
			}

			return stringBuilder.ToString();
		}

		private static bool AppendDetailWhereClausePart(StringBuilder query, bool isFirstPart, DataSelectionCombinationMethod combinationMethod, IEnumerable<string> selectionExpressions)
		{
			// sbOuter collects the bare marking expressions joined by the combination separator.
			// sbInner collects per-marking tests joined by AND. Unlike AppendWhereClausePart,
			// empty expressions are not skipped.
			var sbOuter = new StringBuilder();
			var sbInner = new StringBuilder();
			string combinationMethodSeparator = combinationMethod.Equals(DataSelectionCombinationMethod.Intersection) ? " AND " : " OR ";

			bool first = true;
			foreach (var selectionExpression in selectionExpressions)
			{
				if (first)
				{
					if (!isFirstPart)
					{
						query.Append(" AND ");
					}
					query.Append('(');
					first = false;
				}
				else
				{
					sbOuter.Append(combinationMethodSeparator);
					sbInner.Append(" AND ");
				}

				// Not(Max(S)) is the test under which a marking's condition is let through. For
				// Intersection each marking contributes "(if ( Not(Max(S)), True, S))" on its own.
				var markingTest = " Not(Max(" + selectionExpression + "))";
				sbOuter.Append(selectionExpression);

				if (combinationMethod.Equals(DataSelectionCombinationMethod.Intersection))
				{
					sbInner.Append("(if (");
					sbInner.Append(markingTest);
					sbInner.Append(", True, ");
					sbInner.Append(selectionExpression);
					sbInner.Append("))");
				}
				else
				{
					sbInner.Append(markingTest);
				}
			}

			if (first == false)
			{

				// For Union the tests are combined first. Example with S1, S2: "((if (
				// Not(Max(S1)) AND  Not(Max(S2)), True, S1 OR S2)))", where the outer parenthesis
				// pair comes from the opening and closing appends.
				if (combinationMethod.Equals(DataSelectionCombinationMethod.Union))
				{
					query.Append("(if (");
					query.Append(sbInner.ToString());
					query.Append("");
					query.Append(", True, ");
					query.Append(sbOuter.ToString());
					query.Append("))");
				}
				else
				{
					query.Append(sbInner.ToString());
				}

				query.Append(')');
				return true;
			}

			// With no expressions nothing is written, not even the leading AND, and false tells
			// the caller hasParts is unchanged.
			return false;

		}

		private static bool AppendWhereClausePart(StringBuilder query, bool isFirstPart, DataSelectionCombinationMethod combinationMethod, IEnumerable<string> selectionExpressions)
		{
			bool first = true;
			// Any combination method other than Intersection joins with OR.
			string combinationMethodSeparator = combinationMethod.Equals(DataSelectionCombinationMethod.Intersection) ? " AND " : " OR ";
			foreach (var selectionExpression in selectionExpressions)
			{
				// Null or empty expressions are skipped, so a part made only of empty strings
				// writes nothing. Example: ["a", "", "b"] with Union and isFirstPart false appends
				// " AND (a OR b)" and returns true.
				if (!String.IsNullOrEmpty(selectionExpression))
				{
					if (first)
					{
						if (!isFirstPart)
						{
							query.Append(" AND ");
						}
						query.Append('(');
						first = false;
					}
					else
					{
						query.Append(combinationMethodSeparator);
					}
					query.Append(selectionExpression);
				}
			}
			if (first == false)
			{
				query.Append(')');
				return true;
			}

			return false;
		}

		#endregion Where query handling

		public PlotDataConfiguration CreateWithAdditionalMeasures(List<PlotDataExpressionColumnConfiguration> measures)
		{
			// The new measures are appended after the existing columns, and the list is copied, so
			// this instance's columns are not changed.
			var expressionColumns = new List<PlotDataExpressionColumnConfiguration>(this.expressionColumns);
			expressionColumns.AddRange(measures);

			// Goes through the main constructor, which copies the collections again, so the result
			// shares no lists with this instance. Marking, table and relation are resolved from
			// their handles and wrapped anew.
			return new PlotDataConfiguration(
				selectionConfigurations,
				featureMapDefinitions,
				viewName,
				this.Marking,
				this.DataTable,
				this.MapRelation,
				indexedProperties,
				generateRowIdColumnForNonMasterTables,
				aggregateOuter,
				aggregateInner,
				includeMarkingColumn,
				generateShadowView,
				aggregatingColumnsForBarStatisticsView,
				additionalDataConfigurations,
				ignoreColumnNames,
				hasInnerView,
				addHierarchyIndexColumns,
				stacking,
				totalsDefinition,
				featureStatisticsDefinitions,
				errors,
				warnings,
				isValid,
				axisConfigurations,
				expressionColumns,
				columnNameMap,
				unpivotCategoriesMap,
				unpivotCategoriesIndexMap,
				sortingExpressions,
				hasColumnNames,
				unpivotAxisConfiguration,
				gapFillerDefinition,
				ruleDefinitionConfiguration,
				isBoxPlotOuterView,
				forceIndexSetMarking,
				this.continuousReferencedTableNames,
				this.innerContinuousReferencedTableNames,
				allowIgnoreMarkingSelections,
				maxNumberOfRows,
				typeCheckContext,
				supportsFilterRules,
				containsMultipleNonAggregatingExpressions,
				extendTimeHierarchyForAxisName,
				distinctColumns,
				sortingAxes,
				ignoreDefaultSubsetSortOrder,
				supportsStreaming);
		}

		public bool HasForceIncludeAsMeasureColumn(bool inner)
		{
			// Only categorical, non-empty, not-hidden axes whose IsInner equals the argument
			// count. Outer axes are not included for inner = true here, unlike in the inner-view
			// filters above.
			foreach (var axis in this.CategoricalNonEmptyAxisConfigurations)
			{
				if (axis.IsInner == inner && axis.AxisMode == InternalAxisMode.Categorical && axis.ForceIncludeAsMeasure)
				{
					return true;
				}
			}
			return false;
		}

		public bool HasCategoricalAxis(string name)
		{
			// Uses the same IgnoreColumnNames hiding, so an axis made only of column-names levels
			// is reported as absent when names are ignored.
			foreach (var axis in this.CategoricalNonEmptyAxisConfigurations)
			{
				if (name == axis.Name)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Checks to see if the specified indexed property trivially has only one value, either constant
		/// or constant with nulls.
		/// </summary>
		public bool HasConstantProperty(string indexedPropertyName, out int constantValue)
		{
			// A matching configuration whose property has multiple values does not end the search;
			// a later configuration with the same name can still answer true.
			foreach (var indexedPropertyConfiguration in this.indexedProperties)
			{
				string name = indexedPropertyConfiguration.Name;
				if (indexedPropertyName == name)
				{
					IIndexedProperty indexedProperty = indexedPropertyConfiguration.IndexedProperty;
					if (!indexedProperty.HasMultipleValues)
					{
						constantValue = indexedProperty.GetCategoryDefaultValue();
						return true;
					}
				}
			}
			// -1 is the out value whenever no constant property was found.
			constantValue = -1;
			return false;
		}

		/// <summary>
		/// Yields one (name, expression, origin) tuple per indexed property, in order. The
		/// expression maps axis level values to category values and falls back to the property's
		/// default. When no usable axes or keys exist, the expression is just the default value.
		/// </summary>
		public IEnumerable<Tuple<string, string, ColumnOrigin>> GetIndexedPropertyExpressions(bool needsAggregate, string baseTableName)
		{

			// create the list indexed property configuration, each with an expression.

			foreach (var indexedPropertyConfiguration in this.indexedProperties)
			{

				string name = indexedPropertyConfiguration.Name;
				IIndexedProperty indexedProperty = indexedPropertyConfiguration.IndexedProperty;

				// Collect all level expressions
				List<PlotDataAxisConfiguration> axesUsed = new List<PlotDataAxisConfiguration>();
				int axesTotalLevelCount = 0;
				var originBuilder = new ImmutableListBuilder<ColumnOrigin>();
				foreach (var axisName in indexedPropertyConfiguration.AxisNames)
				{

					// Find the axis.
					PlotDataAxisConfiguration axisConfiguration = null;
					// The first axis with a matching name is used.
					foreach (var checkAxisConfiguration in this.axisConfigurations)
					{
						if (checkAxisConfiguration.Name == axisName)
						{
							axisConfiguration = checkAxisConfiguration;
							break;
						}
					}

					// this skips axes that has missing parts.
					if (axisConfiguration != null && axisConfiguration.LevelTypes.Count > 0)
					{
						axesUsed.Add(axisConfiguration);
						originBuilder.AddRange(axisConfiguration.LevelColumnOrigins);
						axesTotalLevelCount += axisConfiguration.LevelTypes.Count;
					}
				}

				int defaultValue = indexedProperty.GetCategoryDefaultValue();
				string defaultValueString = defaultValue.ToString(Localization.InvariantCulture);

				// Single-level case: non-default category values are grouped into IN lists and
				// folded into nested if() calls. Example with default 0 and keys a→1, b→1, c→2,
				// null→2 on level expression L: "if((L) IN (c) OR L IS NULL , 2, if((L) IN (a, b),
				// 1, 0))", with values formatted by FormatObjectValue.
				if (axesTotalLevelCount == 1)
				{
					Dictionary<int, string> categoryToCondition = new Dictionary<int, string>();

					HashSet<int> nullTests = new HashSet<int>();
					var levelConfiguration = axesUsed[0];
					string levelExpression = ExpressionUtilities.EscapeQualifiedName(
						new QualifiedName(levelConfiguration.KeyExpressions != null && levelConfiguration.KeyExpressions[0] != null ? PlotDataModelNames.GetAxisKeyColumnName(levelConfiguration.Name, 0) : PlotDataModelNames.GetAxisLevelColumnName(levelConfiguration.Name, 0), baseTableName));
					if (needsAggregate)
					{
						// For aggregated views the level is read through First() so the expression
						// is valid in an aggregate context.
						levelExpression = "First(" + levelExpression + ")";
					}
					Type wantedRepresentationType = levelConfiguration.LevelTypes[0].RepresentationType;
					DataType wantedDataType = levelConfiguration.LevelTypes[0];
					foreach (KeyValuePair<ICategoryKey, int> pair in indexedProperty.GetCategoryValues())
					{
						ICategoryKey key = pair.Key;
						int categoryValue = pair.Value;
						// Entries equal to the default are left to the fallback, and keys with the
						// wrong number of parts are ignored.
						if (categoryValue != defaultValue && key.Length == axesTotalLevelCount)
						{
							object value = key.Parts[0];
							if (value == null)
							{
								nullTests.Add(categoryValue);
							}
							else if (value.GetType() == wantedRepresentationType)
							{
								string conditions;
								string separator = ", ";
								if (!categoryToCondition.TryGetValue(categoryValue, out conditions))
								{
									// The IN list is opened here and left without its closing
									// parenthesis; the ')' appended after pair.Value in the if()
									// closes it.
									conditions = "(" + levelExpression + ") IN (";
									separator = String.Empty;
									categoryToCondition[categoryValue] = conditions;
								}
								conditions += separator;
								conditions += ExpressionUtilities.FormatObjectValue(value, wantedDataType);
								categoryToCondition[categoryValue] = conditions;
							}
						}
					}


					if (categoryToCondition.Count > 0 || nullTests.Count > 0)
					{
						foreach (KeyValuePair<int, string> pair in categoryToCondition)
						{
							var sb = new StringBuilder();
							sb.Append("if(");
							sb.Append(pair.Value);
							sb.Append(')');
							// A category that also owns a null key gets an IS NULL alternative in
							// the same if(), and is removed so the null loop below does not emit
							// it twice.
							if (nullTests.Contains(pair.Key))
							{
								nullTests.Remove(pair.Key);
								sb.Append(" OR ");
								sb.Append(levelExpression);
								sb.Append(" IS NULL ");
							}
							sb.Append(", ");
							sb.Append(pair.Key.ToString(Localization.InvariantCulture));
							sb.Append(", ");
							sb.Append(defaultValueString);
							sb.Append(')');
							// Each if() takes the previous expression as its else branch, so
							// entries processed later end up outermost and are tested first.
							defaultValueString = sb.ToString();
						}

						// Categories whose only key was null each get a separate IS NULL test,
						// wrapped around everything built so far.
						foreach (var categoryValue in nullTests)
						{
							var sb = new StringBuilder();
							sb.Append("if(");
							sb.Append(levelExpression);
							sb.Append(" IS NULL ");
							sb.Append(", ");
							sb.Append(categoryValue.ToString(Localization.InvariantCulture));
							sb.Append(", ");
							sb.Append(defaultValueString);
							sb.Append(')');
							defaultValueString = sb.ToString();
						}
					}
				}
				else if (axesTotalLevelCount > 1)
				{
					// Multi-level case: each usable key becomes one WHEN clause that tests every
					// level across all used axes in order. Example with X and Y one level each,
					// key (a, null)→3 and default 0: "CASE WHEN (X0 is not null AND X0 = a) AND Y0
					// is null THEN 3 ELSE 0 END", where X0 and Y0 stand for the escaped level
					// column names.
					var sb = new StringBuilder();
					sb.Append("CASE");
					int whenThenCount = 0;
					foreach (KeyValuePair<ICategoryKey, int> pair in indexedProperty.GetCategoryValues())
					{
						ICategoryKey key = pair.Key;
						int categoryValue = pair.Value;
						if (categoryValue != defaultValue && key.Length == axesTotalLevelCount)
						{
							bool allTypesMatch = true;
							int wantedTypeIndex = 0;
							IList<object> parts = key.Parts;
							foreach (PlotDataAxisConfiguration levelConfiguration in axesUsed)
							{
								foreach (DataType wantedType in levelConfiguration.LevelTypes)
								{
									// Null parts match any level type; one non-null part of the
									// wrong type excludes the whole key.
									if (parts[wantedTypeIndex] != null && parts[wantedTypeIndex].GetType() != wantedType.RepresentationType)
									{
										allTypesMatch = false;
										break;
									}
									wantedTypeIndex++;
								}
								if (!allTypesMatch)
								{
									break;
								}
							}
							if (allTypesMatch)
							{
								sb.Append(" WHEN ");
								string separator = String.Empty;
								int key_part = 0;

								// Levels
								foreach (var levelConfiguration in axesUsed)
								{
									for (int len = levelConfiguration.LevelTypes.Count, i = 0; i < len; i++)
									{
										sb.Append(separator);
										separator = " AND ";

										// Same rule as the single-level case: a key column when
										// the axis has a key expression for level i, otherwise the
										// level column, qualified with baseTableName.
										string qualifiedLevelName = ExpressionUtilities.EscapeQualifiedName(new QualifiedName(levelConfiguration.KeyExpressions != null && levelConfiguration.KeyExpressions[i] != null ? PlotDataModelNames.GetAxisKeyColumnName(levelConfiguration.Name, i) : PlotDataModelNames.GetAxisLevelColumnName(levelConfiguration.Name, i), baseTableName));

										if (needsAggregate)
										{
											qualifiedLevelName = "First(" + qualifiedLevelName + ")";
										}

										// key_part runs across all axes' levels in order, so key
										// parts must be laid out in the same axis and level order
										// as axesUsed.
										object value = key.Parts[key_part++];
										if (value == null)
										{
											sb.Append(qualifiedLevelName);
											sb.Append(" is null");
										}
										else
										{
											sb.Append('(');
											sb.Append(qualifiedLevelName);
											sb.Append(" is not null AND ");
											sb.Append(qualifiedLevelName);
											sb.Append(" = ");
											sb.Append(ExpressionUtilities.FormatObjectValue(value, levelConfiguration.LevelTypes[i]));
											sb.Append(')');
										}
									}
								}

								sb.Append(" THEN ");
								sb.Append(categoryValue.ToString(Localization.InvariantCulture));
								whenThenCount++;
							}
						}
					}
					sb.Append(" ELSE ");
					sb.Append(defaultValueString);
					sb.Append(" END");
					// If no WHEN clause was written, the built CASE is discarded and the plain
					// default value is used.
					if (whenThenCount > 0)
					{
						defaultValueString = sb.ToString();
					}
				}

				// The origins of all used axes' levels are combined into one origin for the
				// generated column.
				yield return new Tuple<string, string, ColumnOrigin>(name, defaultValueString, ColumnOrigin.Combine(originBuilder.Build()));
			}
		}

		public int GetAxisLevelCount(string name)
		{
			// The first axis with that name decides; 0 is returned for an unknown name as well as
			// for an axis with no levels.
			foreach (var axisConfiguration in this.axisConfigurations)
			{
				if (axisConfiguration.Name == name)
				{
					return axisConfiguration.LevelTypes.Count;
				}
			}
			return 0;
		}

		/// <summary>
		/// The individual DataProducers will only produce the axes requested for each FeatureStat, and in addition the axes
		/// represented by the Trellis. We need to have the matching FeatureMaps.
		/// </summary>
		public IList<FeatureMapDefinition> PruneFeatureMapDefinitions(IList<FeatureMapDefinition> featureMapDefinitions)
		{
			// A null input gives null rather than an empty list. Every input definition yields
			// exactly one output definition, possibly with no axis names.
			if (featureMapDefinitions == null)
			{
				return null;
			}

			List<FeatureMapDefinition> prunedFeatureMapDefinitions = new List<FeatureMapDefinition>(featureMapDefinitions.Count);

			// Only outer axes are considered. Dictionary.Add throws if two outer axes share a
			// name.
			var outerAxes = new Dictionary<string, PlotDataAxisConfiguration>(this.axisConfigurations.Count);
			foreach (var axis in this.axisConfigurations)
			{
				if (!axis.IsInner)
				{
					outerAxes.Add(axis.Name, axis);
				}
			}

			foreach (var featureMapDefinition in featureMapDefinitions)
			{
				FeatureMapDefinition prunedFeatureMapDefinition = featureMapDefinition;

				/*
				 * If there is no panels axis, we drop the panels axis name
				 * and replace it with Rows, Columns and Pages.
				 */
				if ((prunedFeatureMapDefinition.AxisNames).Contains("Panels") && !outerAxes.ContainsKey("Panels"))
				{
					List<string> newAxisNames = new List<string>(prunedFeatureMapDefinition.AxisNames.Count + 2);
					foreach (var axisName in prunedFeatureMapDefinition.AxisNames)
					{
						if (axisName == "Panels")
						{
							newAxisNames.Add("Rows");
							newAxisNames.Add("Columns");
							newAxisNames.Add("Pages");
						}
						else
						{
							newAxisNames.Add(axisName);
						}
					}
					prunedFeatureMapDefinition = new FeatureMapDefinition(prunedFeatureMapDefinition.Name, newAxisNames);
				}

				List<string> axisNames = new List<string>(prunedFeatureMapDefinition.AxisNames.Count);
				var namesCheck = new HashSet<string>();
				foreach (var axisName in prunedFeatureMapDefinition.AxisNames)
				{
					// Only add this axis if we find a categorical axis.
					PlotDataAxisConfiguration axisConfiguration;
					// Kept names must be unique, name an outer categorical axis, and that axis
					// must have expressions. Example: ["Panels", "Color", "Rows"] with no Panels
					// axis, categorical Rows, continuous Columns, no Pages and Color without
					// expressions expands to Rows, Columns, Pages, Color, Rows and keeps only
					// ["Rows"].
					if (!namesCheck.Contains(axisName) && outerAxes.TryGetValue(axisName, out axisConfiguration) && !axisConfiguration.Expressions.IsEmpty && axisConfiguration.AxisMode == InternalAxisMode.Categorical)
					{
						axisNames.Add(axisName);
						namesCheck.Add(axisName);
					}
				}

				prunedFeatureMapDefinitions.Add(new FeatureMapDefinition(prunedFeatureMapDefinition.Name, axisNames));
			}

			return prunedFeatureMapDefinitions;
		}

		public PlotDataAxisConfiguration GetAxisConfiguration(string axisName)
		{
			// Linear search that returns the first match, or null when no axis has that name.
			foreach (var axisConfiguration in this.AxisConfigurations)
			{
				if (axisConfiguration.Name == axisName)
				{
					return axisConfiguration;
				}
			}
			return null;
		}

		public IEnumerable<DataColumn> FindUsedReferences(bool includeTrellisPanelAxis = true)
		{
			// Names are gathered case-insensitively and resolved only at the end, so the same
			// column is yielded once even when several expressions mention it.
			var usedColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

			//Value columns.
			foreach (var validExpressionColumn in ValidExpressionColumns)
			{
				// Hierarchy names used by value columns are collected as plain names, without
				// expanding them into their level columns.
				usedColumns.AddRange(validExpressionColumn.Expression.ColumnNamesQualified.Select(c => c.Name));
				usedColumns.AddRange(validExpressionColumn.Expression.DataTableAndAxisHierarchyNames.Select(h => h.Name));
			}

			//Where query columns.
			foreach (var selectionConfiguration in this.selectionConfigurations)
			{
				if (!string.IsNullOrWhiteSpace(selectionConfiguration.WhereClauseExpression))
				{
					// Where and ambient clauses are parsed without a table; clauses that fail to
					// parse contribute nothing instead of throwing.
					var outerExpression = ColumnExpressionParsed.Create(selectionConfiguration.WhereClauseExpression);
					if (outerExpression.IsValid)
					{
						usedColumns.AddRange(outerExpression.ColumnNamesQualified.Select(c => c.Name));
					}
				}

				if (!string.IsNullOrWhiteSpace(selectionConfiguration.AmbientWhereClauseExpression))
				{
					var outerExpression = ColumnExpressionParsed.Create(selectionConfiguration.AmbientWhereClauseExpression);
					if (outerExpression.IsValid)
					{
						usedColumns.AddRange(outerExpression.ColumnNamesQualified.Select(c => c.Name));
					}
				}
			}

			//Axis expression columns.
			foreach (var axis in this.AxisConfigurations)
			{
				// Passing false excludes the axis named "Panels".
				if (!includeTrellisPanelAxis && axis.Name == "Panels")
				{
					continue;
				}
				foreach (var expression in axis.Expressions)
				{
					// Column-names and subsets expressions refer to no data columns, so they are
					// skipped.
					if (expression.IsColumnNamesOrSubsets)
					{
						continue;
					}
					usedColumns.AddRange(expression.ColumnNamesQualified.Select(column => column.Name));

					// Unpivot axes contribute their direct columns but not hierarchies.
					if (axis.IsUnpivotAxis)
					{
						continue;
					}

					foreach (var hierarchyName in expression.DataTableAndAxisHierarchyNames)
					{
						usedColumns.Add(hierarchyName.Name);

						HierarchyExpressionParsed hierExpression;
						// On categorical axes a hierarchy also contributes the columns its level
						// expressions reference; on other axes only the hierarchy name is
						// collected.
						if (axis.AxisMode == InternalAxisMode.Categorical && TryGetHierarchyExpression(hierarchyName.Name, out hierExpression))
						{
							usedColumns.AddRange(hierExpression.ColumnNamesQualified.Select(column => column.Name));
						}
					}
				}
			}

			// The method is a lazy iterator, so the collection above runs on first enumeration.
			// Without a main table nothing is yielded; names that match no column of the main
			// table are dropped.
			if (this.DataTable == null)
			{
				yield break;
			}

			foreach (var name in usedColumns)
			{
				if (this.DataTable.Columns.TryGetValue(name, out var column))
				{
					yield return column;
				}
			}
		}

		#region expression extraction

		/// <summary>
		/// Extract the level type and level name expressions from a hierarchy expression
		/// </summary>
		/// <param name="expression">the hierarchy level expression.</param>
		/// <returns>The list of level types and level names.</returns>
		public IEnumerable<AxisExpressionParsed> ExtractExpressions(AxisExpressionParsed expression)
		{
			// A pruned hierarchy level expands into the hierarchy's first levels up to the prune
			// level. Any other expression is returned unchanged.
			if (expression.IsSimplePrunedHierarchyLevel)
			{
				HierarchyExpressionParsed hierarchyExpression;
				if (!TryGetHierarchyExpression(expression.FirstHierarchyName, out hierarchyExpression))
				{
					yield break;
				}
				// The prune level is capped at the last existing level. Example: PruneLevel 5 on a
				// 3-level hierarchy yields levels 0, 1, 2; a negative prune level yields nothing.
				int pruneLevel = Math.Min(expression.PruneLevel, hierarchyExpression.LevelExpressions.Count - 1);
				for (int index = 0; index <= pruneLevel; index++)
				{
					yield return hierarchyExpression.LevelExpressions[index].AsAxisExpression();
				}
			}
			else
			{
				yield return expression;
			}
		}
		#endregion

		private bool TryGetHierarchyExpression(string hierarchyName, out HierarchyExpressionParsed expression)
		{
			expression = null;
			// Looks the name up in the main table's columns; it needs DataTable to be non-null.
			if (!this.DataTable.Columns.TryGetValue(hierarchyName, out var col))
			{
				return false;
			}

			// A column that exists but is not a hierarchy column gives false.
			if (col == null || !col.IsHierarchyColumn)
			{
				return false;
			}

			// The hierarchy expression text comes from the column's hierarchy definition and is
			// parsed. A result that is null or invalid gives false, with expression left null.
			var hier = HierarchyExpressionParsed.Create(col.As<HierarchyColumn>().HierarchyDefinition.GetHierarchyExpression(col.Name));
			if (hier == null || !hier.IsValid)
			{
				return false;
			}
			expression = hier;
			return true;
		}

		#region private helpers
		private static Dictionary<string, IList<string>> CombineWarnings(Dictionary<string, IList<string>> first, Dictionary<string, IList<string>> second)
		{
			// Starts as a shallow copy of first, so lists under keys found only in first are
			// shared with the input.
			var retVal = new Dictionary<string, IList<string>>(first);
			foreach (var key in second.Keys)
			{
				// Keys present in both get a new list holding first's items followed by second's.
				// Keys only in second get a copied list. Example: {"a": [x]} and {"a": [y], "b":
				// [z]} give {"a": [x, y], "b": [z]}.
				if (retVal.ContainsKey(key))
				{
					var newList = new List<string>(retVal[key]);
					newList.AddRange(second[key]);
					retVal[key] = newList;
				}
				else
				{
					retVal.Add(key, new List<string>(second[key]));
				}
			}
			return retVal;
		}

		private IEnumerable<DataTable> GetTables(IEnumerable<string> tableNames)
		{
			// With no main table no DataManager can be reached, so the sequence is empty.
			if (this.DataTable == null)
			{
				yield break;
			}
			DataManager dataManager = this.DataTable.Context.GetService<DataManager>();
			foreach (var name in tableNames)
			{
				// Names unknown to the DataManager are skipped silently, and duplicate names yield
				// the same table again.
				if (dataManager.Tables.TryGetValue(name, out var dataTable))
				{
					yield return dataTable;
				}
			}
		}

		#endregion private helper methods

		#region Nested type: SortingAxis

		public class SortingAxis
		{
			private readonly PlotDataAxisConfiguration axis;
			private readonly SortOrder sortOrder;
			private readonly string rowMethod;

			/// <summary>
			/// rowMethod is null for this overload, which RowMethod reports as an empty string.
			/// </summary>
			public SortingAxis(PlotDataAxisConfiguration axis, SortOrder sortOrder)
				: this(axis, sortOrder, null)
			{
				this.axis = axis;
				this.sortOrder = sortOrder;
			}

			public SortingAxis(PlotDataAxisConfiguration axis, SortOrder sortOrder, string rowMethod)
			{
				this.axis = axis;
				this.sortOrder = sortOrder;
				this.rowMethod = rowMethod;
			}

			public PlotDataAxisConfiguration Axis
			{
				get { return this.axis; }
			}

			public string RowMethod
			{
				// Never returns null: a missing row method reads as an empty string.
				get { return rowMethod ?? string.Empty; }
			}

			public SortOrder SortOrder
			{
				get { return this.sortOrder; }
			}
		}
		#endregion
		
		#region Nested type: SortingExpression

		public struct SortingExpression
		{
			private readonly string columnName;
			private readonly SortOrder sortOrder;

			/// <summary>
			/// A default-constructed SortingExpression has a null Name and the default SortOrder.
			/// </summary>
			public SortingExpression(string columnName, SortOrder sortOrder)
			{
				this.columnName = columnName;
				this.sortOrder = sortOrder;
			}

			public string Name
			{
				get { return this.columnName; }
			}

			public SortOrder SortOrder
			{
				get { return this.sortOrder; }
			}
		}
		#endregion

		#region SortingAxisSpecification

		public class SortingAxisSpecification
		{
			private readonly string axisName;
			private readonly SortOrder sortOrder;
			private readonly string rowMethod;

			/// <summary>
			/// The axis name is matched exactly against axis configuration names in
			/// GetExplicitSortingAxes; a specification naming no axis is ignored there.
			/// </summary>
			public SortingAxisSpecification(string axisName, SortOrder sortOrder, string rowMethod)
			{
				this.axisName = axisName;
				this.sortOrder = sortOrder;
				this.rowMethod = rowMethod;
			}

			public string Name
			{
				get { return this.axisName; }
			}

			public string RowMethod
			{
				// A null row method reads as an empty string, matching SortingAxis.RowMethod.
				get { return rowMethod ?? string.Empty; }
			}

			public SortOrder SortOrder
			{
				get { return this.sortOrder; }
			}
		}
		#endregion
	}
}
