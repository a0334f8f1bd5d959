/*
 * Produces a single calculated data column by evaluating an expression against a source table. The
 * expression text is held in a preprocessor node. A runtime property parses it, qualifies its
 * column names with the source table, aliases it as the owning column, and rejects self-references
 * and unsupported OVER use. A name mapper built from that parse records the referenced columns and
 * properties; they feed the hard dependencies, the producer context and the trigger that
 * recomputes the column's data reference. Computing the column either reuses a matching embedded
 * result, emits a constant null column for invalid expressions or external tables, or runs a
 * create-view query, then applies column heuristics. Setting the expression or forcing
 * recalculation replaces the producer key with a new GUID, which invalidates the computed data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using log4net;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.ColumnHeuristics;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data.Producers
{
    /// <summary>
    /// Represents a calculated data column producer.
    /// </summary>
    [Serializable]
    [PersistenceVersion(12, 0)]
    [DoNotUseOutsideAssembly]
    internal sealed class CalculatedColumnProducer : DataColumnProducer
    {
        /// <summary>
        /// This class holds the public properties.
        /// </summary>
        #region PropertyNames

        public new abstract class PropertyNames : DataColumnProducer.PropertyNames
        {
            protected PropertyNames() { }

            /// <summary>
            /// The producer expression.
            /// </summary>
            public new static readonly PropertyName Expression = DocumentNode.PropertyNames.CreatePropertyName("Expression");
            /// <summary>
            /// Names the cross-referenced source table; ColumnsTrigger_ watches this property,
            /// including the table's row count and column producer, so any of them changing
            /// invalidates the computed column.
            /// </summary>
            internal static readonly PropertyName SourceTable = DocumentNode.PropertyNames.CreatePropertyName("SourceTable");
        }

        /// <summary>
        /// This class holds the private properties.
        /// </summary>
        private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames() { }

            /// <summary>
            /// The name mapper.
            /// </summary>
            public static readonly PropertyName Mapper = CreatePropertyName("Mapper");
            /// <summary>
            /// The assoicated texts.
            /// </summary>
            public static readonly PropertyName  ExpressionTexts = CreatePropertyName("ExpressionTexts");
            /// <summary>
            /// The 'ColumnName' property.
            /// </summary>
            public static readonly PropertyName Name = CreatePropertyName("Name");
            /// <summary>
            /// Used as an invariant key rather than a stored value: DeclareInternalEventHandlers
            /// registers BuildNameMapper_ under it, and EnsureInvariantHolds with this name forces
            /// the mapper to match the current preprocessed expression.
            /// </summary>
            public static readonly new PropertyName PreProcessorChanged = CreatePropertyName("PreProcessorChanged");
            /// <summary>
            /// The GUID string stored under this name is part of ColumnsTrigger_, so every new key
            /// invalidates the data reference.
            /// </summary>
            public static readonly PropertyName ProducerKey = CreatePropertyName("ProducerKey");
            /// <summary>
            /// Names the runtime parse result; ColumnsTrigger_ also listens to it, so a new parse
            /// invalidates the data reference.
            /// </summary>
            public static readonly PropertyName ParsedExpression = CreatePropertyName("ParsedExpression");
            /// <summary>
            /// Persisted fallback type for the null column that is emitted when the expression does
            /// not type check.
            /// </summary>
            public static readonly PropertyName InvalidDataType = CreatePropertyName("InvalidDataType");
        }

        #endregion

        #region Fields

        private static readonly ILog log = LogManager.GetLogger(typeof(CalculatedColumnProducer));

        /// <summary>
        /// Holds a GUID string that is regenerated at construction, on every Expression set and on
        /// ForceRecalculation; each new value invalidates the computed column through
        /// ColumnsTrigger_.
        /// </summary>
        private readonly UndoableProperty<string> producerKey;
        /// <summary>
        /// Maps names in the parsed expression to column and property references. It is cleared and
        /// rebuilt when the preprocessed expression changes, and it is read for dependencies, type
        /// checking, query execution and the producer context.
        /// </summary>
        private readonly NameMapper mapper;
        private readonly UndoableCrossReferenceProperty<DataTable> sourceTable;
        /// <summary>
        /// Keeps both the text as entered (InputExpression) and its preprocessed form
        /// (PreProcessedExpression); the two differ only when preprocessing altered the text.
        /// </summary>
        private readonly PreprocessorNode expressionTexts;
        /// <summary>
        /// Fixed at construction and persisted. TryGetColumn and the null column use it, while the
        /// parse alias and the self-reference checks use the owning DataColumn's current name
        /// instead.
        /// </summary>
        private readonly string name;

        /// <summary>
        /// Not persisted; it is recomputed from the data pool through ColumnsTrigger and
        /// GetDataReference. Its first column is the calculated data, and HasData only reports
        /// whether it has been evaluated.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<DataPoolReference> dataReference;

        private new static readonly StatelessPropertyComputer<DataPoolReference> GetDataReference = GetDataReference_;

        /// <summary>
        /// Not persisted; it is recomputed by ParsedExpressionCompute whenever
        /// ParsedExpressionTrigger fires, so it tracks the raw text and the owning table's name.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<ColumnExpressionParsed> parsedExpression;

        [NonSerialized]
        private new static readonly StatelessDependencyDeclarer PreprocessedExpressionTrigger = PreprocessedExpressionTrigger_;
        [NonSerialized]
        private static readonly StatelessDependencyDeclarer ParsedExpressionTrigger = ParsedExpressionTrigger_;
        [NonSerialized]
        private static readonly StatelessPropertyComputer<ColumnExpressionParsed> ParsedExpressionCompute = ParsedExpressionCompute_;
        [NonSerialized]
        private new static readonly StatelessDependencyDeclarer ColumnsTrigger = ColumnsTrigger_;

        /// <summary>
        /// An externally supplied result that ComputeInitialResult may reuse instead of executing
        /// the query. GetColumnsAndProperties and AssignEmptyData clear it, so it is used for at
        /// most one computation.
        /// </summary>
        [NonSerialized]
        private ProducerResult initialEmbeddedResult;
        /// <summary>
        /// Set by the four-argument constructor, replaced by ReturnType in OnConfigured when the
        /// expression type checks, and by the column's type in ResolveCompatibility;
        /// InvalidDataType falls back to it only when the column has no type.
        /// </summary>
        private DataType invalidDataType;
        #endregion

        #region Constructors

        /// <summary>
        /// Chains to the validating constructor first, then records the type that the null column
        /// should have if the expression later fails to type check.
        /// </summary>
        public CalculatedColumnProducer(string name, string expression, DataTable sourceTable, DataType resultingDataType)
            : this(name, expression, sourceTable)
        {
            invalidDataType = resultingDataType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalculatedColumnProducer"/> class.
        /// </summary>
        /// <param name="name">The name of the column.</param>
        /// <param name="expression">A valid expression.</param>
        /// <param name="sourceTable">The table on which the calculated column producer operates.</param>
        public CalculatedColumnProducer(string name, string expression, DataTable sourceTable)
        {
            // Null or empty name or expression, or a null table, is rejected before any property
            // is created.
            Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
            Robustness.ValidateArgumentNotNullOrEmptyString("expression", expression);
            Robustness.ValidateArgumentNotNull("sourceTable", sourceTable);

            // The mapper starts empty and is filled in OnConfigured. Building it needs the parsed
            // expression, and parsing reads the ancestor column and table.
            CreateReadOnlyProperty(PrivatePropertyNames.Mapper, new NameMapper(), out mapper);
            CreateProperty(PropertyNames.SourceTable, out this.sourceTable, sourceTable);

            // Stores the raw text; the preprocessor node derives the preprocessed form from it.
            CreateReadOnlyProperty(PrivatePropertyNames.ExpressionTexts, new PreprocessorNode(expression), out expressionTexts);

            this.name = name;

            // A new GUID per instance, so no two new producers share a key.
            CreateProperty(PrivatePropertyNames.ProducerKey, out producerKey, Guid.NewGuid().ToString());

            // Both constructors create the runtime properties and event relay because those are
            // not serialized.
            InitRuntimeProperties(out dataReference, out parsedExpression);
        }

        private CalculatedColumnProducer(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // In fragment serialization the mapper is not read but created empty; OnConfigured
            // then rebuilds it, because BuildNameMapper only builds an empty mapper.
            if (context.IsFragmentSerialization())
            {
                CreateReadOnlyProperty(PrivatePropertyNames.Mapper, new NameMapper(), out mapper);
            }
            else
            {
                DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Mapper, out mapper);
            }
            DeserializeProperty(info, context, PropertyNames.SourceTable, out sourceTable);
            // Each value is read back under the same property name that GetObjectData writes.
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Name, out name);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ExpressionTexts, out expressionTexts);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.InvalidDataType, out invalidDataType);
            DeserializeProperty(info, context, PrivatePropertyNames.ProducerKey, out producerKey);

            InitRuntimeProperties(out dataReference, out parsedExpression);
        }

        #endregion

        #region Public properties

        /// <summary>
        /// The expression this producer holds.
        /// </summary>
        public string Expression
        {
            get
            {
                return ExpressionCore;
            }
            set
            {
                // The steps run as one transaction in this order: store the new text, rebuild the
                // mapper at once so it matches the new parse, then issue a new producer key so the
                // column is recomputed.
                InternalTransaction(
                    delegate
                        {
                            expressionTexts.SetExpression(value);
                            EnsureInvariantHolds(PrivatePropertyNames.PreProcessorChanged);
                            UpdateProducerKey();
                        });
            }
        }

        public override bool CanUseLinkedData()
        {
            // Throws for every call, since this producer is not meant to sit in the producer tree.
            throw ExceptionHelper.InvalidOperation("CalculatedColumnProducer should not be in the tree.");
        }

        /// <summary>
        /// The column is derived from other data and is never refreshed from a source, so the
        /// refresh-related members below report false or an empty collection.
        /// </summary>
        public override bool IsRefreshable(bool refreshEmbeddedSources)
        {
            return false;
        }

        public override ICollection<DataColumnProducer> GetRefreshableProducers(bool refreshEmbeddedSources)
        {
            return new DataColumnProducer[0];
        }

        public override bool IsRefreshableByNeed
        {
            get { return false; }
        }

        public override bool NeedsRefresh
        {
            get { return false; }
        }

        public override ResultProperties ResultProperties
        {
            get { return new ResultProperties(); }
        }

        public override bool ReloadDataForEachUser
        {
            get
            {
                return false;
            }
            set
            {
                // The setter throws for any value, including false, which matches the getter.
                throw ExceptionHelper.NotSupported("Reload data for each user is not supported for this producer.");
            }
        }

        public override bool ShouldLoadLinkedData
        {
            get { return false; }
        }

        public override string DisplayString
        {
            get { return String.Empty; }
        }

        public override bool UseStickyData
        {
            get { return false; }
        }

        public override DataPoolReferenceType DataPoolReferenceType
        {
            // GetDataReference_ asks the data pool for the same reference kind.
            get { return DataPoolReferenceType.CalculatedColumn; }
        }

        public ColumnExpressionParsed ParsedExpression
        {
            // Returns the cached parse, which ParsedExpressionCompute_ recomputes when the
            // Expression property or the owning table's name changes.
            get { return parsedExpression.Value; }
        }

        public string InitialExpression
        {
            // The text as the user entered it, before preprocessing.
            get { return expressionTexts.InputExpression; }
        }

        public DataType InvalidDataType
        {
            get
            {
                // The owning column's type, read without evaluation, takes precedence; the stored
                // field is used only when that type is null.
                return Context.GetAncestor<DataColumn>().DataTypeNoEvaluation ?? invalidDataType;
            }
        }

        #endregion

        #region Internal properties

        public override ValidationResult IsValid
        {
            get
            {
                string cycle;
                // Checks run in order and the first failure wins: a cycle through hard
                // dependencies, then the type check.
                if (DataManager.IsCyclicThroughHardDependencies(this, out cycle))
                {
                    return ValidationResult.Create(ExpressionTypeException.CyclicExpression(cycle));
                }

                ExpressionOrException<ColumnExpressionTypeChecked, ExpressionException> typedExpression = TypeCheckedExpression;
                if (!typedExpression.IsValid)
                {
                    // A failed type check that has no error message yields the bare Invalid
                    // result, without an exception.
                    if (string.IsNullOrEmpty(typedExpression.ErrorMessage))
                    {
                        return ValidationResult.Invalid;
                    }

                    ExpressionException ex = new ExpressionTypeException(typedExpression.ErrorMessage);
                    // When there is a display message it becomes the user message; otherwise the
                    // exception carries only the technical text.
                    if (!string.IsNullOrEmpty(typedExpression.ErrorDisplayMessage))
                    {
                        ex.SetUserMessage(typedExpression.ErrorDisplayMessage);
                    }

                    return ValidationResult.Create(ex);
                }

                return ValidationResult.Valid;
            }
        }

        internal DataType ReturnType
        {
            get
            {
                // Null when there is no type-checked expression, for example after a parse error;
                // callers then fall back to InvalidDataType.
                return TypeCheckedExpression.Expression?.ReturnType.DataType;
            }
        }

        internal Trigger ReturnTypeTrigger
        {
            // Returns the same trigger that invalidates the data reference, so anything depending
            // on the return type is notified on a new key, a new parse, a table change or a change
            // in a mapper reference.
            get { return ColumnsTrigger.Invoke(this); }
        }

        internal NameMapper Mapper
        {
            get
            {
                DataManager dataManager = Context.GetService<DataManager>();
                // The invariant is enforced only on an application thread and outside data
                // loading; in other cases the mapper is returned as it stands.
                if (ApplicationThread.ApplicationThreadOfCurrentThread != null && !dataManager.PerformingLoadData)
                {
                    EnsureInvariantHolds(PrivatePropertyNames.PreProcessorChanged);
                }
                return mapper;
            }
        }

        public override bool SavePersistentData
        {
            get { return true; }
        }

        public override bool HasData
        {
            // True only once the data reference has been evaluated; reading this does not compute
            // the data.
            get { return dataReference.IsEvaluated; }
        }

        public override bool IsLeafProducer
        {
            get { return true; }
        }

        public override string ProducerKey
        {
            get { return producerKey.Value; }
        }

        protected override Trigger SettingsTrigger
        {
            // Settings are considered changed whenever the Expression property raises an event.
            get { return Trigger.CreatePropertyTrigger(this, PropertyNames.Expression); }
        }

        /// <summary>
        /// Expressions containing (the) current time needs to be recalculated when the data set is loaded.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal bool RecalculateOnLoad
        {
            // Checks the raw text, not the preprocessed form.
            get { return ExpressionUtilities.ContainsCurrentTime(InitialExpression); }
        }

        private DataTable SourceTable
        {
            get { return sourceTable.Value; }
        }

        private string Name
        {
            get { return name; }
        }

        private string InternalExpression
        {
            get { return expressionTexts.PreProcessedExpression; }
        }

        private CxxDataColumn ColumnCore
        {
            get
            {
                // Only the first column of the data pool reference is used, because this producer
                // yields a single column.
                return dataReference.Value.Columns[0];
            }
        }

        private string ExpressionCore
        {
            get
            {
                // Parses the raw text again, independently of the cached runtime parse. Valid text
                // is pretty-printed with comments through the mapper, and invalid text is returned
                // unchanged.
                var expr = ColumnExpressionParsed.Create(InitialExpression, this);
                if (!expr.IsValid)
                {
                    return InitialExpression;
                }
                return expr.PrettyPrint(Mapper, PrettyPrintContext.DefaultWithComments);
            }
        }

        private ExpressionOrException<ColumnExpressionTypeChecked, ExpressionException> TypeCheckedExpression
        {
            get
            {
                // Recomputed on every read rather than cached. A parse error is returned first,
                // then a self-reference error, then the full type check. Expression exceptions are
                // wrapped and returned, never thrown.
                if (!ParsedExpression.IsValid)
                {
                    return new ExpressionOrException<ColumnExpressionTypeChecked, ExpressionException>(
                        (ExpressionException)ParsedExpression.ParseException);
                }

                string myName = Context.GetAncestor<DataColumn>().Name;
                foreach (QualifiedName referencedColumnName in ParsedExpression.ColumnNamesQualified)
                {
                    // The comparison ignores case: a column named "Total" whose expression
                    // references [total] is treated as circular.
                    if (myName.Equals(referencedColumnName.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        ExpressionTypeException circularReferenceException =
                            new ExpressionTypeException("Cyclic expressions are not allowed").SetUserMessage(
                                Resources.Expression_CircularReferenceFound);
                        return
                            new ExpressionOrException<ColumnExpressionTypeChecked, ExpressionException>(
                                circularReferenceException);
                    }
                }

                try
                {
                    GlobalMethodRegistry methodRegistry = Context.GetService<GlobalMethodRegistry>();
                    DataPropertyRegistry propertyRegistry = Context.GetService<DataManager>().Properties;
                    // The type check resolves names against the source table and the mapper, using
                    // the registered methods, the data properties and the session.
                    QualifiedTypeCheckContext context = new QualifiedTypeCheckContext(methodRegistry, propertyRegistry, Context.GetService<CxxSession>());
                    context.Add(SourceTable);
                    context.Add(Mapper, null);
                    var typeCheckedExpression = ParsedExpression.CreateTypecheckedExpression(context, SourceTable.Name);
                    return new ExpressionOrException<ColumnExpressionTypeChecked, ExpressionException>(typeCheckedExpression);
                }
                catch (ExpressionException ex)
                {
                    return new ExpressionOrException<ColumnExpressionTypeChecked, ExpressionException>(ex);
                }
            }
        }
        #endregion

        #region Internal Methods

        internal override T Accept<T>(IDataColumnProducerVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        internal override void Accept(IDataColumnProducerVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override void AddPersistentData(PersistentDataContainerBuilder container, bool topEmbedded, bool isFrozenChild)
        {
            // Tables that have no saved settings default to caching their calculated columns;
            // otherwise the CacheCalculatedColumns setting decides.
            DataManager dataManager = Context.GetService<DataManager>();
            DataTable dataTable = Context.GetAncestor<DataTable>();
            //do not save calc columns for external sources. Applies to SBDF3 files.
            if (dataTable.IsExternal)
                return;

            // External tables are skipped before the settings lookup.
            DataTableSaveSettings settings;
            if (!dataManager.SaveSettings.TryGetDataTableSettings(dataTable.Id, out settings) || settings.CacheCalculatedColumns)
            {
                container.AddData(this);
            }
        }

        public override HashSet<DataColumnProducer> GetProducersThatAllowsReloadForEachUser()
        {
            return new HashSet<DataColumnProducer>();
        }

        public override HashSet<DataColumnProducer> GetAllFrozenChildren()
        {
            return new HashSet<DataColumnProducer>();
        }

        public override IEnumerator<IDataColumn> GetEnumerator()
        {
            // Yields exactly one column, wrapping the data reference's first column.
            yield return new CachedDataColumn(ColumnCore);
        }

        public override IEnumerable<PromptRequest> RefreshSynchronously(DataLoadSettings loadSettings)
        {
            // Throws on every call, in line with IsRefreshable being false.
            throw ExceptionHelper.InvalidOperation("Cannot be refreshed");
        }

        public override bool TryGetColumn(string name, out IDataColumn column)
        {
            // Compares against the name given at construction, case-sensitively and ordinally:
            // asking for "sales" when the name is "Sales" returns false.
            if (!Name.Equals(name))
            {
                column = null;
                return false;
            }

            column = new CachedDataColumn(ColumnCore);
            return true;
        }

        #endregion

        #region Public Methods

        public string GetEditExpression()
        {
            // When preprocessing changed the text, the raw input is returned so the user edits
            // what they typed; otherwise the pretty-printed form is returned.
            if (!expressionTexts.InputExpression.Equals(expressionTexts.PreProcessedExpression))
            {
                return expressionTexts.InputExpression;
            }
            return ExpressionCore;
        }

        public override bool TryGetAddRowsOriginColumn(out string columnName)
        {
            columnName = null;
            return false;
        }

        #endregion

        #region DataHistory

        internal override DataHistoryBuilder GenerateDataHistory(bool includeChildProducers)
        {
            // Only calculated and binned column types have a menu path here; any other type throws
            // EnumNotImplementedException.
            var column = Context.GetAncestor<CalculatedColumnImpl>();

            UIPath.Entry columnEntry;
            switch (column.Properties.ColumnType)
            {
                case DataColumnType.Calculated:
                    columnEntry = UIPath.Data.AddCalculatedColumn;
                    break;
                case DataColumnType.Binned:
                    columnEntry = UIPath.Data.AddBinnedColumn;
                    break;
                default:
                    throw new EnumNotImplementedException<DataColumnType>(column.Properties.ColumnType);
            }

            var builder = DataHistoryBuilder.CreateMenuPath(columnEntry);

            builder.AddDetail(
                Resources.DataTableHistory_ColumnName, column.Name);
            builder.AddDetail(
                Resources.DataTableHistory_ColumnExpression, InitialExpression);
            // An invalid expression adds its user message, or its plain message, as a preformatted
            // detail.
            if (!IsValid.IsValid)
            {
                builder.AddPreformattedDetail(
                    Resources.DataTableHistory_InvalidCalculatedColumn, IsValid.InvalidReason.GetUserMessageOrMessage());
            }

            return builder;
        }

        #endregion

        #region Hooks to be used by other producers

        internal override HashSet<string> RemoveErroneusExternalIdsPre50()
        {
            return new HashSet<string>();
        }

        internal override void AssignEmptyData()
        {
            // Drops any supplied embedded result, so the next computation does not reuse it.
            this.initialEmbeddedResult = null;
        }

        internal override void HandleColumnRemoval(IEnumerable<DataColumnSignature> removedColumns)
        {
            //Columns are not part of the producer tree, but managed by the DataManager
        }
        #endregion

        #region For Tests

        [DoNotUseOutsideAssembly]
        internal void ForceRecalculation()
        {
            // The new key changes an input of ColumnsTrigger_, which invalidates the data
            // reference.
            UpdateProducerKey();
        }

        #endregion

        #region Protected and private methods

        internal override ColumnProducerContext GetProducerContext()
        {
            // Invalid expressions and external tables get a UniqueProducerContext instead of one
            // built from the expression's references.
            if (!IsValid.IsValid)
            {
                return new UniqueProducerContext();
            }
            if (Context.GetAncestor<DataTable>().IsExternal)
            {
                return new UniqueProducerContext();
            }
            GlobalMethodRegistry methodRegistry = Context.GetService<GlobalMethodRegistry>();
            // Built from the source table, the mapper's column, document-property, table-property
            // and function references, and the parsed expression's column-property mapping,
            // including the preprocessor's.
            return new CalculatedColumnProducerContext(SourceTable,
                                                       Mapper.GetReferences(),
                                                       Mapper.GetDocumentPropertyReferences(),
                                                       Mapper.GetTablePropertyReferences(),
                                                       ParsedExpression.GetColumnPropertyToColumnsMappingIncludingPreProcessor(methodRegistry),
                                                       Mapper.GetExpressionFunctionReferences());
        }

        internal override ProducerResult GetColumnsAndProperties()
        {
            // Computes the temporary result, turns it into added columns, clears the embedded
            // result, and then replaces the columns with a clone that carries the heuristics
            // properties.
            CorePerformanceCounters.Data.IncrementCalculatedColumnExecutionCount();

            if (log.IsDebugEnabled)
            {
                log.DebugFormat("Calculating column for expression '{0}' (initial expression was '{1}')", InternalExpression, InitialExpression);
            }

            using (Timing.BeginBlock("CalculatedColumnProducer.GetColumns"))
            {
                DataPropertyRegistry propertyRegistry = Context.GetService<DataManager>().Properties;
                GlobalMethodRegistry methodRegistry = Context.GetService<GlobalMethodRegistry>();
                CxxSession cxxSession = Context.GetService<CxxSession>();
                var tempResult = ComputeInitialResult(cxxSession, methodRegistry, propertyRegistry, out bool initialResultUsed);

                CxxAddedColumnsResult res = null;
                // A reused embedded result is wrapped directly; otherwise the view behind the
                // temporary result supplies the columns and is removed.
                if (initialResultUsed)
                {
                    res = CxxAddedColumnsResult.Create(SourceTable, tempResult, cxxSession, methodRegistry);
                }
                else
                {
                    res = CxxAddedColumnsResult.CreateAndRemoveView(SourceTable, ((CxxViewResult)tempResult).View, new ResultProperties(), cxxSession, methodRegistry);
                }

                TraceLogger.Trace(log, "Finished calculated column computation.");
                // Cleared so that a supplied embedded result is used for at most one computation.
                initialEmbeddedResult = null;

                try
                {
                    // The first result is disposed on failure before rethrowing, and on success
                    // once the clone exists, so only the returned result stays owned.
                    var analyzedColumns = Context.GetService<ColumnHeuristicsRegistry>().ComputeHeuristics(methodRegistry, cxxSession, res.Columns);
                    var newRes = res.CloneWithNewProperties(analyzedColumns);
                    res.Dispose();
                    res = newRes;
                }
                catch (Exception)
                {
                    res.Dispose();
                    throw;
                }

                return res;
            }
        }

        internal ProducerResult ComputeInitialResult(CxxSession session, GlobalMethodRegistry globalMethodRegistry, DataPropertyRegistry propertyRegistry, out bool usedInitialResult)
        {
            // The work runs inside a progress subtask lambda, so these locals carry the result and
            // flag out to the caller.
            ProducerResult result = null;
            bool initialResultUsed = false;
            ProgressService.CurrentProgress.ExecuteSubtask(Resources.ProgressTitle_CalculatingColumn, () =>
            {
                // Reuse needs an exact type match with the first column: an embedded Integer
                // column is reused only when ReturnType is Integer, and a null ReturnType matches
                // only a null column type.
                if (initialEmbeddedResult != null && ReturnType == initialEmbeddedResult.Columns[0].DataType)
                {
                    TraceLogger.Trace(log, "Using initial embedded result");
                    result = initialEmbeddedResult;
                    initialResultUsed = true;
                    return;
                }

                // Invalid expressions and external tables both get a constant null column with the
                // table's row count. The trace is written only for tables that are not external.
                if (!TypeCheckedExpression.IsValid || SourceTable.IsExternal)
                {
                    if(!SourceTable.IsExternal)
                        TraceLogger.Trace(log, "Invalid expression, creating null column");

                    // The type falls back from ReturnType to InvalidDataType and then to Integer.
                    // The origin is InvalidColumn unless the expression type checks. Each read of
                    // TypeCheckedExpression runs the type check again.
                    result = ColumnFactory.CreateConstantNullColumn(session, globalMethodRegistry, ReturnType ?? InvalidDataType ?? DataType.Integer, SourceTable.RowCount, Name,
                        TypeCheckedExpression.IsValid ? TypeCheckedExpression.Expression.TypecheckedSyntaxTree.ColumnOrigin : ColumnOrigin.InvalidColumn);
                    return;
                }

                var pe = ParsedExpression;
                var usedVariables = pe.UsedPreprocessorVariables;
                QualifiedTypeCheckContext typeCheckContext = new QualifiedTypeCheckContext(globalMethodRegistry, propertyRegistry, session);
                typeCheckContext.Add(SourceTable);
                typeCheckContext.Add(Mapper, null);

                // Selects the already qualified and aliased syntax tree from the source table,
                // without aggregation, and names the view with a new GUID on each run.
                var query = ParsedSelectStatement.SelectCachedNotAggregated(pe.SyntaxTree).From(SourceTable.Name);
                var viewParsed = new CreateViewExpressionParsed(new ParsedCreateViewExpression(Guid.NewGuid().ToString(), query), usedVariables);

                if (TraceLogger.IsTraceEnabled(log))
                {
                    var message = Localization.FormatInvariant("Executing query '{0}'", viewParsed.PrettyPrint());
                    TraceLogger.Trace(log, message);
                }

                // The view is type checked against the table and mapper, and its metadata is built
                // from the source table before execution.
                var createViewTC = viewParsed.CreateTypecheckedExpression(typeCheckContext, SourceTable.Name);
                var metadataBuilder = new MetadataBuilder(propertyRegistry);
                metadataBuilder.Add(SourceTable, true);
                var createViewResult = CxxCreateViewResult.Create(createViewTC, metadataBuilder.Build(), session, true);

                result = new CxxViewResult(createViewResult, new ResultProperties(), session, globalMethodRegistry, false);
            });

            usedInitialResult = initialResultUsed;
            return result;
        }

        #endregion

        #region CompatibilityHandling
        /// <summary>
        /// Registers a configure-time callback that refreshes the preprocessed text if it changed,
        /// then takes the fallback type from the owning column's current type.
        /// </summary>
        internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
        {
            //This should just be resolving the producer properties
            base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);

            compatibilityCallbacks.AddCompatibilityConfigureCallback(this, UpdateExpressionTexts, true);
            invalidDataType = Context.GetAncestor<DataColumn>().DataType;
        }

        private static void UpdateExpressionTexts(CompatibilityItemCollection collection, DocumentNode node)
        {
            CalculatedColumnProducer producer = (CalculatedColumnProducer)node;
            // Skips the refresh if the preprocessor node is absent.
            if (producer.expressionTexts != null)
            {
                producer.expressionTexts.UpdatePreprocessIfChanged();
            }
        }
        #endregion

        #region Not used for calc columns Methods

        /// <inheritdoc />
        public override bool HasEditableSettings(bool topEmbedded)
        {
            // These members report false, throw, or do nothing, because the producer has no
            // settings of its own or connection dependencies.
            return false;
        }

        /// <inheritdoc />
        public override bool EditSettings(bool topEmbedded)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Used by heuristics, external data connections feature deprecated
        /// </summary>
        /// <param name="dataConnection"></param>
        /// <param name="virtualJoinViewsIdsToUpdate"></param>
        /// <param name="affectedLeafProducers"></param>
        internal override void UpdateConnectionDependent(ManagedDataConnection dataConnection, Dictionary<Guid, Guid> virtualJoinViewsIdsToUpdate, HashSet<DataColumnProducer> affectedLeafProducers, List<Action> actionsToPerformBeforeLoadingOnDemand)
        {
        }

        /// <summary>
        /// Not used by calculated columns.
        /// </summary>
        internal override bool DependsOnAnyVirtualJoinViewId(HashSet<Guid> virtualJoinViewsIds)
        {
            return false;
        }

        internal override bool DependsOnDataConnection(ManagedDataConnection dataConnection)
        {
            return false;
        }

        internal bool IsDependentOn(IEnumerable<DataColumn> dataColumns)
        {
            // Uses reference equality, and only the direct column references in the mapper count.
            // Columns reached through other calculated columns are not followed, null references
            // are skipped, and empty input returns false.
            HashSet<DataColumn> dependentDataColumns = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);
            foreach (DataColumnReference reference in Mapper.GetReferences())
            {
                DataColumn column = reference.Reference;
                if (column != null && !dependentDataColumns.Contains(column))
                {
                    dependentDataColumns.Add(column);
                }
            }

            foreach (DataColumn column in dataColumns)
            {
                if (dependentDataColumns.Contains(column))
                {
                    return true;
                }
            }
            return false;
        }

        internal override bool ReplaceChildWith(DataColumnProducer oldChild, DataColumnProducer newChild)
        {
            // Throws for every call, since the producer has no children in the tree.
            throw new InvalidOperationException("This producer should not be part of the tree");
        }

        internal void SetInitialEmbeddedResult(ProducerResult producerResult)
        {
            // The result is reused by ComputeInitialResult only if its first column's type matches
            // ReturnType.
            this.initialEmbeddedResult = producerResult;
        }

        internal override void EnsureUnifiedCxxTables(ProducerResult oldViewResult)
        {
            // Ignores the old result and issues a new producer key, so the column is computed
            // again.
            ForceRecalculation();
        }
        #endregion

        #region DocumentNode overrides

        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            base.DeclareInternalEventHandlers(eventManager);
            // When the preprocessed expression changes, BuildNameMapper_ clears and rebuilds the
            // mapper.
            eventManager.AddInvariantKeeper(BuildNameMapper_, PrivatePropertyNames.PreProcessorChanged, PreprocessedExpressionTrigger_(this));
            // Renaming any mapped reference rewrites the expression text through UpdateExpression,
            // without a view.
            eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteWithoutView, UpdateExpression, Trigger.CreateSubTreeTrigger(mapper, typeof(MapperReference), MapperReference.PropertyNames.Name));

        }

        protected override void OnConfigured()
        {
            base.OnConfigured();
            // Fills the mapper if it is still empty, then keeps the fallback type in step with the
            // type-checked return type; it is left unchanged when the check fails.
            BuildNameMapper();
            //Update the invalid data type when the project loads
            if (TypeCheckedExpression.IsValid)
            {
                invalidDataType = ReturnType;
            }
        }
        #endregion

        #region DataManager overrides

        protected override ICollection<IDependentComponent> GetHardDependenciesCore()
        {
            using (Timing.BeginBlock("DerivedColumnProducer.HardDependencies.Compute"))
            {
                // Reference equality keeps each dependent object once. The source table's producer
                // is always included, along with each referenced column and data property;
                // references that resolve to nothing are only logged.
                HashSet<IDependentComponent> dependencies = new HashSet<IDependentComponent>(ReferenceEqualityComparer<IDependentComponent>.Default);
                if (TraceLogger.IsTraceEnabled(log))
                {
                    TraceLogger.TraceFormat(log, "Dependencies for derived producer with expression '{0}'.", InternalExpression ?? String.Empty);
                }

                dependencies.Add(SourceTable.Producer);

                foreach (DataColumnReference reference in Mapper.GetReferences())
                {
                    if (reference.HasReference)
                    {
                        dependencies.Add(reference.Reference);
                        if (TraceLogger.IsTraceEnabled(log))
                        {
                            TraceLogger.TraceFormat(log, "Dependent on column: {0}.", reference.Reference.Name);
                        }
                    }
                    else
                    {
                        log.Debug("Dependent on null column.");
                    }
                }

                foreach (PropertyReference propertyReference in Mapper.GetAllPropertyReferences())
                {
                    if (propertyReference.HasReference)
                    {
                        dependencies.Add(propertyReference.ManagedDataProperty);
                        if (TraceLogger.IsTraceEnabled(log))
                        {
                            TraceLogger.TraceFormat(log, "Dependent on property: {0}.", propertyReference.ManagedDataProperty.Metadata.Name);
                        }
                    }
                    else
                    {
                        log.Debug("Dependent on removed property.");
                    }
                }
                return dependencies;
            }
        }
        #endregion

        #region ISerializable members

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Runtime properties and the embedded result are not written; the deserialization
            // constructor reads each value back by the same name.
            base.GetObjectData(info, context);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.InvalidDataType, invalidDataType);
            SerializeProperty(info, context, producerKey);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Mapper, mapper);
            SerializeProperty(info, context, sourceTable);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ExpressionTexts, expressionTexts);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Name, name);
        }
        #endregion

        #region Static members

        private static Trigger PreprocessedExpressionTrigger_(DocumentNode node)
        {
            // Fires when the preprocessor node's PreProcessedExpression property changes.
            return Trigger.CreatePropertyTrigger(((CalculatedColumnProducer)node).expressionTexts, PreprocessorNode.PropertyNames.PreProcessedExpression);
        }

        private static Trigger ParsedExpressionTrigger_(DocumentNode node)
        {
            // The owning table's name is included because ParsedExpressionCompute_ qualifies every
            // column with that name.
            return Trigger.CreateCompositeTrigger(Trigger.CreatePropertyTrigger(node, PropertyNames.Expression),
                                                  Trigger.CreatePropertyTrigger(node.Context.GetAncestor<DataTable>(), DataTable.PropertyNames.Name));
        }

        private static ColumnExpressionParsed ParsedExpressionCompute_(DocumentNode node)
        {
            CalculatedColumnProducer producer = (CalculatedColumnProducer)node;
            // An invalid parse is returned as is, without qualification or further checks.
            ColumnExpressionParsed expr = ColumnExpressionParsed.Create(
                producer.InitialExpression,
                producer);
            if (!expr.IsValid)
            {
                return expr;
            }

            var colName = producer.Context.GetAncestor<DataColumn>().Name;
            //Since name resolution is case-insensitive, we can't just replace column names anywhere. Instead, we
            //explicitly qualify all column names and alias as our own name
            //This way, if the name of the column changes we don't have to update the
            //name mapper
            expr = expr.QualifyNames(producer.SourceTable.Name).WithAlias(colName);

            // Repeats the self-reference check on the qualified names, ignoring case, and returns
            // an invalid parse that keeps the raw text and the preprocessor variables.
            foreach (var referencedColumnName in expr.ColumnNamesQualified)
            {
                if (colName.Equals(referencedColumnName.Name, StringComparison.OrdinalIgnoreCase))
                {
                    return new ColumnExpressionParsed(producer.InitialExpression, expr.UsedPreprocessorVariables, new ExpressionParseException("Circular reference found").SetUserMessage(Resources.Expression_CircularReferenceFound));
                }
            }

            DataTable sourceTable = producer.Context.GetAncestor<DataTable>();
            if (expr.HasOverMethod) // Check against table capability
            {
                // Uses the ancestor table's capabilities: an expression containing OVER becomes an
                // invalid parse when that table does not support OVER expressions.
                if (!sourceTable.Capabilites.SupportsOverExpressions)
                {
                    var msgEx = new ExpressionParseException($"OVER expressions are not supported.");
                    msgEx.SetUserMessage(Resources.Expression_OverExpressionsNotSupported);
                    return new ColumnExpressionParsed(producer.InitialExpression, expr.UsedPreprocessorVariables, msgEx);
                }
            }

            return expr;
        }

        private static Trigger ColumnsTrigger_(DocumentNode node)
        {
            CalculatedColumnProducer producer = (CalculatedColumnProducer)node;
            // Combines a new producer key or parse, changes to the source table, its row count or
            // its column producer, and changes to mapped references' values, targets or
            // properties.
            Trigger ourTrigger = Trigger.CreateMutablePropertyTrigger<DataTable>(producer, PropertyNames.SourceTable, DataTable.PropertyNames.RowCount, DataTable.PropertyNames.ColumnProducer);
            Trigger childTrigger = Trigger.CreateSubTreeTrigger(producer.mapper, typeof(MapperReference), MapperReference.PropertyNames.Values, MapperReference.PropertyNames.Reference, MapperReference.PropertyNames.Properties);
            return Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(producer, PrivatePropertyNames.ProducerKey, PrivatePropertyNames.ParsedExpression),
                ourTrigger,
            childTrigger);
        }

        private static DataPoolReference GetDataReference_(DocumentNode node)
        {
            DataColumnProducer producer = (DataColumnProducer)node;
            // Asks the data pool for this producer's calculated-column data.
            return producer.Context.GetService<DataPool>().GetData(producer, DataPoolReferenceType.CalculatedColumn);
        }

        #endregion

        #region Private methods

        private void UpdateProducerKey()
        {
            producerKey.Value = Guid.NewGuid().ToString();
        }

        private void BuildNameMapper_()
        {
            // Clearing first is required because BuildNameMapper does nothing on a populated
            // mapper; the transaction makes the clear and the rebuild one step.
            Transactions.ExecuteTransaction(delegate
            {
                mapper.Clear();
                BuildNameMapper();
            });
        }

        private void BuildNameMapper()
        {
            // Does nothing if the mapper already holds entries.
            if (mapper.IsEmpty)
            {
                mapper.Build(ParsedExpression, SourceTable);
            }
        }

        private void UpdateExpression(DocumentNode node, PropertyName propertyName)
        {
            UpdateExpression();
        }

        private void UpdateExpression()
        {
            // Rewrites the text only when preprocessing left it unchanged. Assigning Expression
            // stores the pretty-printed form and also issues a new producer key.
            if (InitialExpression.Equals(InternalExpression))
            {
                Expression = ExpressionCore;
            }
        }

        private void InitRuntimeProperties(out RuntimeProperty<DataPoolReference> dataReference, out RuntimeProperty<ColumnExpressionParsed> parsedExpression)
        {
            // Order matters: Expression events are relayed from preprocessed-text changes, and
            // ParsedExpressionTrigger_ depends on the Expression property.
            CreateEventRelay(PropertyNames.Expression, PreprocessedExpressionTrigger, EventRelayMode.PropagateEventsInAffectedViews);
            CreateRuntimeProperty(PrivatePropertyNames.ParsedExpression, out parsedExpression, ParsedExpressionTrigger, ParsedExpressionCompute);
            CreateRuntimeProperty(PropertyNames.Columns, out dataReference, ColumnsTrigger, GetDataReference);
        }

        #endregion
    }
}
