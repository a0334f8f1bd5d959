/*
 * Declares the property names that a DataTable publishes or keeps privately. It also holds a
 * scoped handle that turns on reusing a table's save settings without prompting, and static
 * delegates that cache the table's trigger and computation methods. Alongside these is an abstract
 * capabilities type that describes what the data source behind a table can do. That type's
 * concrete members combine abstract per-source answers to build Split/Substring expressions, test
 * whether an expression type-checks against the table, pick a measure group for a set of columns
 * and map time hierarchy levels to method names. A nested visitor type-checks where-selections
 * against the table's data manager.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using log4net;

using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Operations;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Services;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Data.Selections;

using Guid = System.Guid;
using Elteno.Dxp.Data.Cxx;
using System.Data.Common;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Internal.Utilities;

using Markable = System.Boolean;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// Represents a table of data that's part of a <see cref="DataManager"/>.
	/// <para>This type is not thread-safe.</para>
	/// </summary>
    public partial class DataTable : DocumentNode, IDataPropertyContainer, IDataPropertiesAccessor, IDataTable, IDataPropertyContainerOwner, IMarkableTable, IPersistentDataProvider, INamable
    {
        #region PropertyNames
        /// <summary>
        /// Defines property names for properties in the <see cref="DataTable"/> class.
        /// </summary>
        [ApiVersion("2.0")]
        public abstract new class PropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// The constructor is protected on an abstract class, so the type only serves as a
            /// holder for its static name fields and as a base for further property-name classes.
            /// </summary>
            protected PropertyNames()
            {
            }

            /// <summary>
            /// The data properties of the data table.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName Properties = CreatePropertyName("Properties");

            /// <summary>
            /// The primary key of the data table.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName PrimaryKey = CreatePropertyName("PrimaryKey");

            /// <summary>
            /// The number of rows in the data table.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName RowCount = CreatePropertyName("RowCount");

            /// <summary>
            /// Indicates whether or not there's a valid primary key defined for the table.
            /// Primary key columns cannot contain null values.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName HasValidPrimaryKey = CreatePropertyName("HasValidPrimaryKey");

            /// <summary>
            /// The name of the data table.
            /// </summary>
            [ApiVersion("2.0")]
            public new static readonly PropertyName Name = CreatePropertyName("Name");
            
            /// <summary>
            /// Whether or not the data table needs a refresh.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName NeedsRefresh = CreatePropertyName("NeedsRefresh");

            /// <summary>
            /// Whether or not the table can be refreshed.
            /// </summary>
            [ApiVersion("2.0")]
            public new static readonly PropertyName IsRefreshable = CreatePropertyName("IsRefreshable");

            /// <summary>
            /// Whether or not the table can be refreshed by need.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName IsRefreshableByNeed = CreatePropertyName("IsRefreshableByNeed");

            /// <summary>
            /// Whether or not the data table is currently refreshing.
            /// </summary>
            [ApiVersion("2.0")]
            public new static readonly PropertyName Refreshing = CreatePropertyName("Refreshing");

            /// <summary>
            /// True if this table represents an external table, otherwise false
            /// </summary>
            /// <remarks>
            /// This property will represent whether this table represents an external table or not.
            /// The external table, if represented by this table, can either be a table, view or stored procedure from a database.
            /// </remarks>
            [ApiVersion("7.0.0")]
            public static readonly PropertyName IsExternal = CreatePropertyName("IsExternal");

            /// <summary>
            /// True if the data manager should automatically display the column match dialog during a table refresh.
            /// </summary>
            [ApiVersion("12.1.0")]
            public static readonly PropertyName ShowColumnMatchPrompt = CreatePropertyName("ShowColumnMatchPrompt");

            /// <summary>
            /// Internal names follow; they are usable inside the assembly but are not part of the
            /// public set listed above.
            /// </summary>
            internal static readonly PropertyName PreferredSorting = CreatePropertyName("PreferredSorting");
            internal static readonly PropertyName HashValue = CreatePropertyName("HashValue");
            internal static readonly PropertyName HashValuePre50 = CreatePropertyName("HashValuePre50");
            internal static readonly PropertyName ColumnProducer = CreatePropertyName("ColumnProducer");
            internal static readonly PropertyName ColumnProducerColumns = CreatePropertyName("ColumnProducerColumns");
            internal static readonly PropertyName RowSelectionNeedsUpdate = CreatePropertyName("RowSelectionNeedsUpdate");

            /// <summary>
            /// Marked with DoNotUseOutsideAssembly in addition to being internal.
            /// </summary>
            [DoNotUseOutsideAssembly]
            internal static readonly PropertyName AutoCreateFilters = CreatePropertyName("AutoCreateFilters");
            internal static readonly PropertyName IncludeInAxisControls = CreatePropertyName("IncludeInAxisControls");

            [DoNotUseOutsideAssembly]
            internal static readonly PropertyName ExternalTableRefresh = CreatePropertyName("ExternalTableRefresh");

            [DoNotUseOutsideAssembly]
            internal static readonly PropertyName ExternalTableRowValues = CreatePropertyName("ExternalTableRowValues");

            [DoNotUseOutsideAssembly]
            internal static readonly PropertyName ExternalPrimaryKey = CreatePropertyName("ExternalPrimaryKey");

            [DoNotUseOutsideAssembly]
            internal static readonly PropertyName ExternalDataSource = CreatePropertyName("ExternalDataSource");
        }

        /// <summary>
        /// Names kept private to DataTable, so they are not reachable through the public or
        /// internal PropertyNames set.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames()
            {
            }

            public static readonly PropertyName Columns = CreatePropertyName("Columns");
            public static readonly PropertyName Id = CreatePropertyName("Id");
            public static readonly PropertyName DataPropertyContainer = CreatePropertyName("DataPropertyContainer");
            public static readonly PropertyName ColumnProducers = CreatePropertyName("ColumnProducers");
            public static readonly PropertyName IsPrimaryKeyDefined = CreatePropertyName("IsPrimaryKeyDefined");
            public static readonly PropertyName PrimaryKeyProducerContext = CreatePropertyName("PrimaryKeyProducerContext");
            public static readonly PropertyName UpdateSchedule = CreatePropertyName("UpdateSchedule");
            public static readonly PropertyName DataTableGroup = CreatePropertyName("DataTableGroup");
            public static readonly PropertyName LowLevelId = CreatePropertyName("LowLevelId");
            public static readonly PropertyName InDbConnection = CreatePropertyName("InDbConnection");
        }
        #endregion

        /// <summary>
        /// Scoped switch: while an instance is alive, the table's save settings have
        /// ReuseSettingsWithoutPrompting set to true, and Dispose puts back the earlier value. Use
        /// it in a using block so the value is restored even if the work inside throws.
        /// </summary>
        internal class EnsureNoForcedPromptingHandle : IDisposable
        {
            DisposeTracker disposeTracker;
            readonly bool oldReuseSettingsWithoutPrompting;
            readonly DataTableSaveSettings dataTableSaveSettings;

            internal EnsureNoForcedPromptingHandle(DataManager dataManager, DataTable table)
            {
                // The tracker is created first so the handle's lifetime is tracked from the moment
                // construction starts.
                disposeTracker = DisposeTrackerLog<EnsureNoForcedPromptingHandle>.CreateDisposeTracker();

                // A new DataSaveSettings is built from the manager and its current settings and
                // installed as the manager's SaveSettings before the lookup, so the per-table
                // settings read next come from that new object.
                dataManager.SaveSettings = new DataSaveSettings(dataManager, dataManager.SaveSettings);
                dataManager.SaveSettings.TryGetDataTableSettings(table.Id, out dataTableSaveSettings);
                // The previous flag is captured before it is overwritten; swapping these two steps
                // would make Dispose restore true instead of the original value.
                oldReuseSettingsWithoutPrompting = dataTableSaveSettings.ReuseSettingsWithoutPrompting;
                dataTableSaveSettings.ReuseSettingsWithoutPrompting = true;
            }

            /// <summary>
            /// Restores only the per-table flag on the settings object fetched in the constructor;
            /// the manager's SaveSettings property is not reassigned here.
            /// </summary>
            public void Dispose()
            {
                // The tracker field is passed by ref so the helper can dispose it and clear the
                // field in one step.
                DisposeTracker.DisposeAndClear(ref disposeTracker);
                dataTableSaveSettings.ReuseSettingsWithoutPrompting = oldReuseSettingsWithoutPrompting;
            }
        }


        /// <summary>
        /// One logger is shared by every DataTable instance.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DataTable));

        /// <summary>
        /// Read once when the type is initialized, so later changes to the setting have no effect
        /// in this process. It is true only for "always" in any letter case; for example "Always"
        /// gives true, while "never" or a null setting give false.
        /// </summary>
        private static readonly bool ForceStringIndexing = string.Equals("always", Elteno.Dxp.Data.Properties.Settings.Default.PrecomputeStringSorting, StringComparison.OrdinalIgnoreCase);

        #region cached triggers / computations of output properties

        #region IsPrimaryKeyDefined

        /// <summary>
        /// Each method group is converted to a delegate once, at type initialization, and kept in a
        /// static field. Every use of the field therefore hands out the same delegate instance
        /// instead of allocating a new one.
        /// </summary>
        private static readonly StatelessDependencyDeclarer IsPrimaryKeyDefinedTrigger = GetIsPrimaryKeyDefinedTrigger;
        /// <summary>
        /// Reference triggers are typed by the kind of referenced node they watch; this one and the
        /// HasValidPrimaryKey one watch PrimaryKeyColumns.
        /// </summary>
        private static readonly ReferenceTriggerDeclarer<PrimaryKeyColumns> IsPrimaryKeyDefinedReferenceTrigger = GetIsPrimaryKeyDefinedReferenceTrigger;

        private static readonly StatelessPropertyComputer<bool> IsPrimaryKeyDefinedCompute = ComputeIsPrimaryKeyDefined;

        #endregion

        #region IsRefreshable

        private static readonly StatelessDependencyDeclarer IsRefreshableTrigger = GetIsRefreshableTrigger;
        private static readonly StatelessDependencyDeclarer IsRefreshableByNeedTrigger = GetIsRefreshableByNeedTrigger;
        private static readonly StatelessPropertyComputer<bool> IsRefreshableByNeedCompute = ComputeIsRefreshableByNeed;

        #endregion

        #region NeedsRefresh

        private static readonly StatelessDependencyDeclarer NeedsRefreshTrigger = GetNeedsRefreshTrigger;

        private static readonly StatelessPropertyComputer<bool> NeedsRefreshCompute = ComputeNeedsRefresh;

        #endregion

        #region IsExternal

        private static readonly StatelessDependencyDeclarer IsExternalTrigger = GetIsExternalTrigger;

        #endregion

        #region ExternalTableRowValues
        
        private static readonly StatelessDependencyDeclarer ExternalTableRowValuesTrigger = GetExternalTableRowValuesTrigger;
        
        #endregion

        #region ExternalPrimaryKey 

        /// <summary>
        /// The computed value is an immutable list of column signatures, so a result can be handed
        /// out without copying.
        /// </summary>
        private static readonly StatelessPropertyComputer<ImmutableList<DataColumnSignature>> ExternalPrimaryKeyCompute = ComputeExternalPrimaryKey;
        private static readonly StatelessDependencyDeclarer ExternalPrimaryKeyTrigger = GetExternalPrimaryKeyTrigger;

        #endregion

        #region ExternalDataSource
        private static readonly StatelessDependencyDeclarer ExternalDataSourceTrigger = GetExternalDataSourceTrigger;
        #endregion

        #region Properties

        private static readonly StatelessDependencyDeclarer PropertiesTrigger = GetPropertiesTrigger;
        /// <summary>
        /// Typed on DataColumnProducer, like the view row selection reference trigger below.
        /// </summary>
        private static readonly ReferenceTriggerDeclarer<DataColumnProducer> PropertiesDataViewReferenceTrigger = GetPropertiesDataViewReferenceTrigger;

        private static readonly StatelessPropertyComputer<DataTableProperties> PropertiesCompute = ComputeProperties;

        #endregion

        #region RowCount

        private static readonly StatelessDependencyDeclarer RowCountTrigger = GetRowCountTrigger;
        private static readonly StatelessDependencyDeclarer ColumnProducerColumnsTrigger = GetColumnProducerColumnsTrigger;

        #endregion

        #region ViewRowSelectionNeedsUpdate
        private static readonly StatelessDependencyDeclarer ViewRowSelectionNeedsUpdateTrigger = GetViewRowSelectionNeedsUpdateTrigger;
        private static readonly ReferenceTriggerDeclarer<DataColumnProducer> ViewRowSelectionNeedsUpdateReferenceTrigger = GetViewRowSelectionNeedsUpdateReferenceTrigger;
        #endregion

        #region HasValidPrimaryKey

        private static readonly StatelessDependencyDeclarer HasValidPrimaryKeyTrigger = GetHasValidPrimaryKeyTrigger;
        private static readonly ReferenceTriggerDeclarer<PrimaryKeyColumns> HasValidPrimaryKeyReferenceTrigger = GetHasValidPrimaryKeyReferenceTrigger;

        private static readonly StatelessPropertyComputer<bool> HasValidPrimaryKeyCompute = ComputeHasValidPrimaryKey;

        #endregion

        #region HashValue

        /// <summary>
        /// Two separate computers produce the current hash value and the pre-5.0 one, and both
        /// share the single HashValueTrigger declared below.
        /// </summary>
        private static readonly StatelessPropertyComputer<HashValue> HashValueCompute = ComputeHashValue;
        private static readonly StatelessPropertyComputer<HashValue> HashValuePre50Compute = ComputeHashValuePre50;
        private static readonly StatelessDependencyDeclarer HashValueTrigger = GetHashValueTrigger;

        #endregion

        #region TableGroup

        private static readonly StatelessDependencyDeclarer TableGroupTrigger = GetTableGroupTrigger;

        /// <summary>
        /// The computed value is a handle to the DataTableGroup node, not the node itself.
        /// </summary>
        private static readonly StatelessPropertyComputer<DocumentNodeHandle<DataTableGroup>> TableGroupCompute = ComputeTableGroup;

        #endregion

        /// <summary>
        /// Forwards to the producer's own GetHardDependencies, giving a static method that can be
        /// passed wherever a function of a producer is expected.
        /// </summary>
        internal static ICollection<IDependentComponent> GetProducerHardDependencies(IDependentComponent producer) => producer.GetHardDependencies();
        #endregion
    }

    /// <summary>
    /// Base for per-source capability answers about a table. Subclasses supply the abstract
    /// members, and the concrete members here combine them. For example, SupportsSplit depends only
    /// on SplitMethodName, and SupportsTimeHierarchyLevel depends on MethodRegistry.
    /// </summary>
    internal abstract class DataTableCapabilites
    {
        /// <summary>
        /// The data table.
        /// </summary>
        protected DataTable DataTable { get; }

        protected DataTableCapabilites(DataTable dataTable)
        {
            // Set once in the constructor; the property is get-only, so a capabilities instance
            // stays bound to one table.
            this.DataTable = dataTable;
        }

        /// <summary>
        /// Non-external tables always give false. External tables whose source cannot run
        /// unaggregated queries always give true. Otherwise the value comes from the connection's
        /// performance settings. Because of this order, GetDataConnection is only called for
        /// external tables that support unaggregated queries.
        /// </summary>
        public bool ManuallyAddTablePlotColumns
        {
            get
            {
                if (!this.DataTable.IsExternal) return false;
                if (!SupportsUnaggregatedQueries) return true;
                return this.DataTable.GetDataConnection().ManagedDataConnectionLink.PerformanceSettings.ManuallyAddTablePlotColumns;
            }
        }

        /// <summary>
        /// Each of the following abstract members is answered by the concrete subclass for its kind
        /// of data source.
        /// </summary>
        public abstract bool ComputeMarkingAsSeparateQuery { get; }
        public abstract int MarkingWhereClauseLimit { get; }
        public abstract bool HasCaseInsensitiveCollation { get; }
        public abstract int MarkingInQueryLimit { get; }
        public abstract IMethodRegistry MethodRegistry { get; }
        public abstract bool PerformsImplicitAggregation { get; }
        public abstract bool SupportsContinuousQueries { get; }
        public abstract bool IncludeNullValuesInHierarchyFilter { get; }
        public abstract bool SupportsKeyMethod { get; }
        public abstract bool SupportsBinning { get; }
        public abstract bool SupportsOverExpressions { get; }
        public abstract bool SupportsUnaggregatedQueries { get; }
        public abstract bool SupportsTopClause { get; }
        public abstract bool SupportsSmearedAggregations { get; }
        public abstract bool SupportsMatchTextFunction(DataColumn dataColumn);
        public abstract bool SupportsTupleIn { get; }
        public abstract bool SupportsCalculatedColumns { get; }
        public abstract bool SupportsSelectDistinct { get; }
        public abstract bool SupportsAggregationsInCalculatedColumns { get; }
        public abstract double PositiveFilteringThreshold { get; }
        public abstract bool FilteredByOthersEnabled { get; }
        public abstract string SplitMethodName { get; }
        public abstract string SubstringMethodName { get; }
        public abstract string WhenBetweenMethodName { get; }
        public abstract RelativeTimeCapabilities RelativeTimeCapabilities { get; }
        public abstract bool SupportsOrderedAggregatedQueries { get; }

        /// <summary>
        /// Returns whether the source can express the given marking, with a message in errorMessage
        /// describing why not.
        /// </summary>
        public abstract bool SupportsMarkingExpression(Selection expression, out string errorMessage);

        /// <summary>
        /// Fills a dictionary supplied by the caller, so the caller owns the collected entries.
        /// </summary>
        public abstract bool TryGetAvailabilityErrors(Dictionary<string, string> errors);
        public abstract bool TryGetCorrespondingMethod(string methodName, out string correspondingMethodName);

        /// <summary>
        /// Only a null name means unsupported; any non-null SplitMethodName, the empty string
        /// included, counts as supported. SupportsSubstring below follows the same rule.
        /// </summary>
        public bool SupportsSplit => SplitMethodName != null;
        public bool SupportsSubstring => SubstringMethodName != null;

        /// <summary>
        /// Builds the expression text by wrapping the column in an optional substring call and then
        /// a split call. With ltrim 1, rtrim 2, index 2, substring method S and split method P, the
        /// result is P(S(col, 2, Len(col) - 3), sep, 2). The sep and number arguments are formatted
        /// by ExpressionUtilities.FormatValue.
        /// </summary>
        public string GenerateSplitExpression(DataColumn column, string sep, int index, int ltrim, int rtrim)
        {
            // The check comes before any text is built, so an unsupported table fails fast with a
            // not-supported exception.
            if (!SupportsSplit)
                throw ExceptionHelper.NotSupported("This table doesn't support Split expressions");

            // The escaped name is used so that column names with special characters still parse
            // inside the expression.
            var columnExpr = column.NameEscapedForExpression;

            // Trimming only happens when a trim count is positive, and Substring support is only
            // required in that case. Zero or negative trims skip this step, so the Split-only path
            // works on tables without Substring.
            if (ltrim > 0 || rtrim > 0)
            {
                if (!SupportsSubstring)
                    throw ExceptionHelper.NotSupported("This table doesn't support Substring expressions");
                // The start argument is ltrim + 1 and the length is Len(col) minus ltrim + rtrim.
                // For ltrim 1 and rtrim 2 these are 2 and Len(col) - 3. FormatInvariant keeps
                // number formatting independent of the current culture.
                columnExpr = Internal.Utilities.Localization.FormatInvariant("{3}({0}, {1}, Len({0}) - {2})",
                    columnExpr,
                    ExpressionUtilities.FormatValue(ltrim + 1),
                    ExpressionUtilities.FormatValue(ltrim + rtrim),
                    SubstringMethodName);
            }

            // The split wraps the possibly trimmed expression, so trimming is applied to the
            // column value before it is split.
            columnExpr = Internal.Utilities.Localization.FormatInvariant("{3}({0}, {1}, {2})",
                columnExpr,
                ExpressionUtilities.FormatValue(sep),
                ExpressionUtilities.FormatValue(index),
                SplitMethodName);

            return columnExpr;
        }

        /// <summary>
        /// Parses the text as a column expression against this table and delegates to the generic
        /// overload.
        /// </summary>
        public bool SupportsExpression(string expression)
        {
            return SupportsExpression(ColumnExpressionParsed.Create(expression, DataTable));
        }

        /// <summary>
        /// Gives false without type-checking when parsing was invalid. It also gives false when
        /// type checking throws ExpressionTypeException; other exception types propagate to the
        /// caller. The type-checked expression is discarded, because only success matters here.
        /// </summary>
        public bool SupportsExpression<T>(T expression) where T : ParsedExpression
        {
            if (!expression.IsValid)
            {
                return false;
            }

            // The context is built from the table itself, whereas SelectionValidator builds its
            // context from the ancestor DataManager.
            var typeCheckContext = new QualifiedTypeCheckContext(DataTable);
            try
            {
                expression.CreateAbstractTypeCheckedExpression(typeCheckContext, DataTable.Name);
                return true;
            }
            catch (ExpressionTypeException)
            {
                return false;
            }
        }

        /// <summary>
        /// Needs both a method name for the level and that method in the source's registry. Levels
        /// with no mapping give null, which yields false without querying the registry.
        /// </summary>
        public bool SupportsTimeHierarchyLevel(TimeHierarchyLevel level)
        {
            string methodName = TimeHierarchyLevelToMethodName(level);
            return !String.IsNullOrEmpty(methodName) && MethodRegistry.HasMethod(methodName);
        }

        /// <summary>
        /// Find a measure group that will be able to compute the given columns.
        /// </summary>
        /// <param name="usedColumns">Columns to find measure group to compute.</param>
        /// <returns>Name of measure group.</returns>
        internal static string GetPreferredMeasureGroup(ICollection<DataColumn> usedColumns)
        {
            // An empty collection gives null and skips both loops. Otherwise the first cube
            // measure column in enumeration order decides the result on its own, and other columns
            // are not checked against its measure group.
            if (usedColumns.Count == 0)
                return null;

            // if we have any measures, we need to produce a query that is based
            // on a measure group compatible with those measures.
            foreach (var column in usedColumns)
                if (column.Values.IsCubeMeasure)
                    return column.Values.MeasureGroupName;

            // if there are no measures, but there are attributes or hierarchies,
            // we need to produce a query that is based on a measure group that
            // can compute all the attributes and hierarchies.
            HashSet<string> measureGroupNames = null;
            // With no measures, the candidate set is the intersection of every column's measure
            // group names. For example, {G1, G2} and {G2, G3} leave {G2}, so the result is "G2".
            // Disjoint sets leave an empty set and give null. The set is never null after this
            // loop because the collection is non-empty. When several groups remain, HashSet order
            // decides which one is returned.
            foreach (var column in usedColumns)
            {
                if (measureGroupNames == null)
                    measureGroupNames = new HashSet<string>(column.Values.MeasureGroupNames);
                else
                    measureGroupNames.IntersectWith(column.Values.MeasureGroupNames);
            }
            return measureGroupNames.FirstOrDefault();
        }

        internal static bool IsFloatingPointColumn(DataColumn column)
        {
            // Currency is treated as floating point here, alongside Real and SingleReal.
            return column.DataType == DataType.Real || column.DataType == DataType.SingleReal || column.DataType == DataType.Currency;
        }

        /// <summary>
        /// Maps each listed level to its method name. Any other level gives null, which
        /// SupportsTimeHierarchyLevel treats as unsupported.
        /// </summary>
        internal static string TimeHierarchyLevelToMethodName(TimeHierarchyLevel level)
        {
            switch (level)
            {
                case TimeHierarchyLevel.Year: return "Year";
                case TimeHierarchyLevel.IsoYear: return "ISOYear";
                case TimeHierarchyLevel.Quarter: return "Quarter";
                case TimeHierarchyLevel.Month: return "Month";
                case TimeHierarchyLevel.Week: return "Week";
                case TimeHierarchyLevel.IsoWeek: return "ISOWeek";
                case TimeHierarchyLevel.DayOfYear: return "DayOfYear";
                case TimeHierarchyLevel.DayOfMonth: return "DayOfMonth";
                case TimeHierarchyLevel.DayOfWeek: return "DayOfWeek";
                case TimeHierarchyLevel.Hour: return "Hour";
                case TimeHierarchyLevel.Minute: return "Minute";
                case TimeHierarchyLevel.Second: return "Second";
                case TimeHierarchyLevel.Millisecond: return "Millisecond";
                case TimeHierarchyLevel.YearAndWeek: return "YearAndWeek";
            }
            return null;
        }

        /// <summary>
        /// Visitor that type-checks where-selections against the table. Only WhereSelection is
        /// overridden, so other selection kinds get the base visitor behaviour.
        /// </summary>
        protected internal class SelectionValidator : SelectionVisitor
        {
            readonly DataTable dataTable;

            public SelectionValidator(DataTable dataTable)
            {
                this.dataTable = dataTable;
            }

            public override void Visit(WhereSelection selection)
            {
                // The returned expression is discarded, so visiting has effect only through what
                // the type check does when it fails.
                TypeCheckSelection(dataTable, selection);
            }

            /// <summary>
            /// Parses the selection's where query and type-checks it in one step. Additional
            /// columns reported through the callback are added to the same context that the type
            /// check then uses. Disposables created while parsing are collected and disposed when
            /// the using block ends, after the type-checked expression has been created.
            /// </summary>
            internal static ColumnExpressionTypeChecked TypeCheckSelection(DataTable dataTable, Selection selection)
            {
                using (var disposeList = new DisposableCollection())
                {
                    // Unlike SupportsExpression, the context comes from the ancestor DataManager
                    // rather than the table.
                    var typeCheckContext = new QualifiedTypeCheckContext(dataTable.Context.GetAncestor<DataManager>());
                    return selection.GetParsedWhereQuery(dataTable, disposeList,
                        delegate (QualifiedName name, DataType dt, Cxx.CxxColumnId id, ColumnOrigin o)
                        {
                            // Each reported column is registered with its data type's default
                            // properties and its origin, so the type check can resolve that
                            // column's name.
                            typeCheckContext.AddAdditionalColumn(name, dt.DefaultProperties, o);
                        }).CreateTypecheckedExpression(typeCheckContext, dataTable.Name);
                }
            }
        }
    }
}
