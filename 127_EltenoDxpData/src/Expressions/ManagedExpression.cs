/*
 * Keeps a user-entered data expression in step with its preprocessed form, two name mappers and an
 * optional bound data table. One mapper covers the column names found in the preprocessed text.
 * The other covers the preprocessor variables used in the raw text. Setting or configuring the
 * expression runs the preprocessor, stores its output and parts, rebuilds the preprocessor mapper,
 * and rebuilds the column mapper when the output changed. Renames seen by either mapper are
 * printed back into the raw text through SetExpression, and an invariant keeper re-runs the
 * preprocessor when its inputs change. Evaluation runs the preprocessed text as a measure on the
 * bound or default table, and serialization and compatibility handling restore the mappers and
 * repair them where needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.Expressions
{
	/// <summary>
	/// Document node whose state lives in undoable properties; the persistence version is compared
	/// on load so documents saved before 25.0 can have their column mapper repaired in
	/// ResolveCompatibility.
	/// </summary>
	[Serializable]
	[PersistenceVersion(25, 0)]
    internal sealed class ManagedExpression : DocumentNode
    {
        /// <summary>
        /// Raw expression text as entered, possibly with preprocessor entities;
        /// UpdatePreprocessorNameMapperAndExpression turns an empty value into null.
        /// </summary>
        private readonly UndoableProperty<string> expression;
        /// <summary>
        /// Maps column names in the preprocessed text to columns; rebuilt by RebuildNamemapper, and
        /// its name changes are written back into the raw text by
        /// PreprocessedExpressionNamesChanged.
        /// </summary>
        private readonly NameMapper nameMapper;
        /// <summary>
        /// Bound table, may be null; Evaluate then falls back to the default table and
        /// RebuildNamemapper resolves against the whole data manager, which can also overwrite this
        /// with the first known table named in the text.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<DataTable> tableReference;
        /// <summary>
        /// Cached preprocessor output; it holds an empty string, not null, for an empty raw
        /// expression, and is compared with fresh output to decide whether the column mapper needs
        /// a rebuild.
        /// </summary>
        private readonly UndoableProperty<string> preProcessedExpression;
        /// <summary>
        /// Maps the preprocessor variables used by the raw text; rebuilt from the preprocessor's
        /// used variables on each update.
        /// </summary>
        private readonly NameMapper preProcessorNameMapper;
        /// <summary>
        /// Pieces of the raw text as split by the preprocessor; PreprocessorInputNamesChanged
        /// prints them through the preprocessor mapper to regenerate the raw text after a rename.
        /// </summary>
        private readonly UndoableProperty<Framework.ImmutableCollections.ImmutableList<PreprocessedPart>> preprocessorParts;

        /// <summary>
        /// Static declarers shared by all instances; each builds, for a given node, the trigger
        /// that one relay in InitEventRelays listens to.
        /// </summary>
        private static readonly StatelessDependencyDeclarer IsBrokenTrigger = GetIsBrokenTrigger;
        private static readonly StatelessDependencyDeclarer ValueTrigger = GetValueTrigger;
        private static readonly StatelessDependencyDeclarer ParsedExpressionMayHaveChangedTrigger = GetParsedExpressionMayHaveChangedTrigger;
        private static readonly StatelessDependencyDeclarer InputChangedButNotExpressionTrigger = GetInputChangedButNotExpressionTrigger;
        /// <summary>
        /// Declared per referenced table, so the trigger follows whichever table TableReference
        /// currently holds.
        /// </summary>
        private static readonly ReferenceTriggerDeclarer<DataTable> ColumnIsAttachedTrigger = GetColumnIsAttachedTrigger;
        private static readonly StatelessDependencyDeclarer TableRepresentationTrigger = GetTableRepresentationTrigger;

        /// <summary>
        /// Creates an expression with no bound table.
        /// </summary>
        public ManagedExpression(string expression) : this(expression, null)
        {
        }

        /// <summary>
        /// Mappers start empty and the preprocessed text null; OnConfigure or SetExpression fills
        /// them in, not this constructor.
        /// </summary>
        public ManagedExpression(string expression, DataTable table)
        {
            CreateProperty(PropertyNames.Expression, out this.expression, expression);
            CreateProperty(PropertyNames.PreProcessedExpression, out preProcessedExpression, null);
            CreateProperty(PropertyNames.TableReference, out tableReference, table);

            CreateReadOnlyProperty(PrivatePropertyNames.NameMapper, new NameMapper(), out nameMapper);
            CreateReadOnlyProperty(PrivatePropertyNames.PreProcessorNameMapper, new NameMapper(), out preProcessorNameMapper);
            CreateProperty(PrivatePropertyNames.PreprocessorParts, out preprocessorParts, null);

            // Needed in both constructors, since relays are not persisted with the node.
            InitEventRelays();
        }

        /// <summary>
        /// Reads the names GetObjectData writes, in the same property layout.
        /// </summary>
        private ManagedExpression(SerializationInfo info, StreamingContext context)
           : base(info, context)
        {
            DeserializeProperty(info, context, PropertyNames.Expression, out expression);
            DeserializeProperty(info, context, PropertyNames.PreProcessedExpression, out preProcessedExpression);
            DeserializeProperty(info, context, PropertyNames.TableReference, out tableReference);

            // A fragment gets fresh empty mappers instead of the stored ones, while the
            // preprocessed text and parts are still read back; an empty column mapper later forces
            // a rebuild in UpdatePreprocessorNameMapperAndExpression.
            if (context.IsFragmentSerialization())
            {
                CreateReadOnlyProperty(PrivatePropertyNames.NameMapper, new NameMapper(), out nameMapper);
                CreateReadOnlyProperty(PrivatePropertyNames.PreProcessorNameMapper, new NameMapper(), out preProcessorNameMapper);
            }
            else
            {
                DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.NameMapper, out nameMapper);
                DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.PreProcessorNameMapper, out preProcessorNameMapper);
            }
            DeserializeProperty(info, context, PrivatePropertyNames.PreprocessorParts, out preprocessorParts);

            // The flag is checked by ResolveCompatibility, which rebuilds the column mapper of a
            // flagged expression only if it reports itself broken.
            if (context.GetPersistedVersion(info, typeof(ManagedExpression)).IsLessThan(25, 0))
            {
                AddCompatibilityItem(context, "Pre25.0", true);
            }

            InitEventRelays();
        }

        public string InputExpression
        {
            get
            {
                return expression.Value;
            }
        }

        public bool IsBroken
        {
            get
            {
                // Runs any pending preprocessor refresh first, so a changed variable is reflected
                // before the broken state is read; true if either mapper reports itself broken.
                EnsureInvariantHolds(PrivatePropertyNames.PreprocessorInputDataPropertyChangedInvariantKeeper);
                return preProcessorNameMapper.IsBroken || nameMapper.IsBroken;
            }
        }

        public string PreProcessedExpression
        {
            get
            {
                // Reading goes through the invariant keeper so the cached text matches current
                // preprocessor variable values.
                EnsureInvariantHolds(PrivatePropertyNames.PreprocessorInputDataPropertyChangedInvariantKeeper);
                return preProcessedExpression.Value;
            }
        }

        public DataTable TableReference
        {
            get
            {
                return tableReference.Value;
            }
        }

        /// <summary>
        /// As an iterator, the invariant check runs on first enumeration, not when the property is
        /// read; column mapper references come first, then preprocessor mapper references.
        /// </summary>
        internal IEnumerable<Data.Columns.MapperReference> MapperReferences
        {
            get
            {
                EnsureInvariantHolds(PrivatePropertyNames.PreprocessorInputDataPropertyChangedInvariantKeeper);
                foreach (Data.Columns.MapperReference reference in nameMapper)
                {
                    yield return reference;
                }
                foreach(Data.Columns.MapperReference reference in preProcessorNameMapper)
                {
                    yield return reference;
                }
            }
        }

        internal NameMapper NameMapper
        {
            get
            {
                EnsureInvariantHolds(PrivatePropertyNames.PreprocessorInputDataPropertyChangedInvariantKeeper);
                return nameMapper;
            }
        }

        /// <summary>
        /// Runs the preprocessor only to learn whether preprocessor entities are used and discards
        /// its output; a null raw expression gives false.
        /// </summary>
        internal SignableManagedExpression CreateSignable()
        {
            bool isPreprocessorEntitiesUsed = false;
            if (expression.Value != null)
            {
                using (Preprocessing.Preprocessor preproc = new Preprocessing.Preprocessor(expression.Value, PreprocessorContext.From(this)))
                {
                    preproc.Preprocess();
                    isPreprocessorEntitiesUsed = preproc.IsPreprocessorEntitiesUsed();
                }
            }
            return new SignableManagedExpression(InputExpression, isPreprocessorEntitiesUsed, nameMapper.CreateSignable(), tableReference.CreateSignable());
        }

        /// <summary>
        /// Verifies that the PreprocessedExpression string is consistent with the Expression and its references.
        /// </summary>
        /// <param name="field">field</param>
        /// <returns>A verification error if field information flow failed, null otherwise.</returns>
        internal InformationFlowVerificationError VerifyPreprocessedExpression(string field)
        {
            // Verifying PreprocessedExpression is only relevant if Expression is not null.
            if (this.expression.Value == null)
            {
                // With no raw expression the cached text must be null or empty, which matches the
                // empty string the update step stores.
                if (!string.IsNullOrEmpty(this.PreProcessedExpression))
                {
                    return InformationFlowVerificationError.CreateInconsistencyError(new ConsistencyError(InconsistentReason.EqualsDiffer,
                        new List<(string, string)>
                        {
                            new ("PreProcessedExpression", typeof(string).ToString()),
                            new (field, typeof(ManagedExpression).ToString()),
                        },
                        $"{this.PreProcessedExpression} != null"));
                }
                return null;
            }
            // Re-runs the preprocessor from scratch and compares its output ordinally with the
            // cache, so any drift between the raw text, its references and the cache shows up;
            // preprocessor errors are reported before any comparison.
            using (Preprocessing.Preprocessor preproc = new Preprocessing.Preprocessor(this.expression.Value, PreprocessorContext.From(this)))
            {
                string preprocessedExpression = preproc.Preprocess();
                if (preproc.Errors.Any())
                {
                    return InformationFlowVerificationError.CreatePreprocessorError(preproc.Errors);
                }
                if (!preprocessedExpression.Equals(this.PreProcessedExpression, StringComparison.Ordinal))
                {
                    return InformationFlowVerificationError.CreateInconsistencyError(new ConsistencyError(InconsistentReason.EqualsDiffer,
                        new List<(string, string)>
                        {
                            new ("PreProcessedExpression", typeof(string).ToString()),
                            new (field, typeof(ManagedExpression).ToString()),
                        },
                        $"{this.PreProcessedExpression} != {preprocessedExpression}"));
                }
                return null;
            }
        }

        /// <summary>
        /// Parses against the given table and evaluates as a measure over a full selection,
        /// discarding the formatter; external tables and text that doesn't parse give null.
        /// </summary>
        public static DataValue Evaluate(DataTable dataTable, string expression)
        {
            if (dataTable.IsExternal)
            {
                return null;
            }

            ColumnExpressionParsed columnExpressionParsed = ColumnExpressionParsed.Create(expression, dataTable);

            if (!columnExpressionParsed.IsValid)
            {
                return null;
            }

            //Elteno 4.9 will not show the Invalid reference placeholder when we set a null NameMapper even though the expression maps to a valid Column
            //That's why the expression gets qualified and pretty printed so that we dont have to use the NameMapper anymore.
            ColumnExpressionParsed qualifiedColumnExpressionParsed = columnExpressionParsed.QualifyNames(dataTable.Name);
            string qualifiedPrettyPrintedExpression = qualifiedColumnExpressionParsed.PrettyPrint(null);

            return dataTable.CalculateMeasure(qualifiedPrettyPrintedExpression, Selections.Selection.CreateFull(), out Formatters.IDataFormatter _);
        }

        /// <summary>
        /// Evaluates the managed expression.
        /// </summary>
        /// <returns>The result or null on failure</returns>
        public DataValue Evaluate()
        {
            // Uses the bound table, else the data manager's default table; with neither the result
            // is null.
            var tableRefToUse = this.TableReference;
            if (tableRefToUse is null)
            {
                tableRefToUse = base.Context.GetService<DataManager>().Tables.DefaultTableReference;
                if (tableRefToUse is null)
                {
                    return null;
                }
            }

            // Passes the preprocessed text, so preprocessor entities are already expanded and the
            // invariant check inside PreProcessedExpression runs first.
            return Evaluate(tableRefToUse, this.PreProcessedExpression);
        }


        public void SetExpression(string newExpression, DataTable dataTable)
        {
            // Returns early only when the text and the table are both unchanged and the
            // preprocessor mapper is not broken; a broken mapper forces a full refresh even for
            // identical input.
            if (expression.Value == newExpression 
                && this.tableReference.Value == dataTable
                && !this.preProcessorNameMapper.IsBroken)
            {
                return;
            }


            InternalTransaction(new Executor(delegate
            {
                // Captured before the assignments below, after which the two would always compare
                // equal.
                bool tableChanged = this.tableReference.Value != dataTable;
                this.expression.Value = newExpression;
                this.tableReference.Value = dataTable;
                // Cleared so the preprocessor mapper is rebuilt from the new text alone, not from
                // the previous expression's variables.
                preProcessorNameMapper.Clear();
                UpdatePreprocessorNameMapperAndExpression();
                // The update rebuilds the column mapper only when the preprocessed text changed or
                // the mapper is empty. So moving the same text from table A to table B needs this
                // explicit rebuild to resolve names against B. The check runs after the update,
                // which may already have turned an empty expression into null.
                if (tableChanged && !string.IsNullOrEmpty(expression.Value))
                {
                    RebuildNamemapper();
                }
            }));            
        }

        /// <summary>
        /// Keeps the current table binding.
        /// </summary>
        public void SetExpression(string newExpression)
        {
            SetExpression(newExpression, this.tableReference.Value);
        }

        internal UsedPreprocessorVariables CreateUsedPreprocessorVariables()
        {
            // Runs any pending refresh first; a null raw expression gives None without running the
            // preprocessor.
            EnsureInvariantHolds(PrivatePropertyNames.PreprocessorInputDataPropertyChangedInvariantKeeper);
            if (expression.Value == null)
            {
                return UsedPreprocessorVariables.None;
            }

            using (Preprocessing.Preprocessor preproc = new Preprocessing.Preprocessor(expression.Value, PreprocessorContext.From(this)))
            {
                preproc.Preprocess();
                return preproc.UsedPreprocessorVariables;
            }
        }

        internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
        {
            base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);

            // Only documents flagged as older than 25.0 are repaired, and only when a mapper
            // reports itself broken.
            if (compatibilityItems.Get(this, "Pre25.0") != null &&
                this.IsBroken)
            {
                RebuildNamemapper();
            }
        }

        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            base.DeclareInternalEventHandlers(eventManager);

            // Preprocessor input changes when a variable reference's values or target change, or
            // when a column search table reference's values change.
            Trigger preProcessorMapperReferenceTrigger = Trigger.CreateSubTreeTrigger(preProcessorNameMapper, typeof(Data.NameMappers.PropertyReference),
                Data.Columns.MapperReference.PropertyNames.Values, Data.Columns.MapperReference.PropertyNames.Reference);
            Trigger preProcessorTableReferenceTrigger = Trigger.CreateSubTreeTrigger(preProcessorNameMapper, typeof(Data.NameMappers.ColumnSearchTableReference),
                Data.Columns.MapperReference.PropertyNames.Values);
            Trigger preProcessorInputDataTrigger = Trigger.CreateCompositeTrigger(preProcessorMapperReferenceTrigger, preProcessorTableReferenceTrigger);

            // The keeper re-runs the preprocessor refresh when these triggers fire; the getters
            // call EnsureInvariantHolds with its key before reading derived state.
            eventManager.AddInvariantKeeperInitiallyNonDirty(
                delegate
                {
                    PreprocessorInputDataPropertyChanged(null, null);
                },
                PrivatePropertyNames.PreprocessorInputDataPropertyChangedInvariantKeeper, preProcessorInputDataTrigger);

            //Invariant keeper to make sure all properties in this ManagedExpression is in a consistent state 
            eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView,
                delegate
                {
                    // Forces the keeper in the current view as soon as the input triggers fire, so
                    // the refresh does not wait for the next getter call.
                    EnsureInvariantHolds(PrivatePropertyNames.PreprocessorInputDataPropertyChangedInvariantKeeper);
                },
                preProcessorInputDataTrigger);

            //Event handler to make sure Expression Property is in a consistent state if changes where done to the preprocessorNameMapper 
            eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView,
                PreprocessorInputNamesChanged,
                Trigger.CreateSubTreeTrigger(preProcessorNameMapper, typeof(Data.Columns.MapperReference),
                    Data.Columns.MapperReference.PropertyNames.Name));

            DataManager dataManager = base.Context.GetService<DataManager>();
            //Event handler to make sure PreprocessedExpression property is in a consistent state (and checks the validity of the expression) if changes where done to the NameMapper 
            eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView,
                PreprocessedExpressionNamesChanged,
                Trigger.CreateSubTreeTrigger(nameMapper, typeof(Data.Columns.MapperReference),
                    Data.Columns.MapperReference.PropertyNames.Name));

            // When the column items of the currently bound table change, or any data property's
            // IsAttached changes, the column mapper is checked and rebuilt if broken.
            eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView,
                                        RebuildInCaseOfZombies,
                                        Trigger.CreateMutablePropertyTrigger(this, PropertyNames.TableReference, ColumnIsAttachedTrigger),
                                        Trigger.CreateSubTreeTrigger(dataManager.Properties, typeof(DataProperty), DocumentNode.PropertyNames.IsAttached));
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            // Writes names and layout that the deserialization constructor reads back; a fragment
            // load still ignores the two mappers written here.
            SerializeProperty(info, context, expression);
            SerializeProperty(info, context, preProcessedExpression);
            SerializeProperty(info, context, tableReference);

            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.NameMapper, nameMapper);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.PreProcessorNameMapper, preProcessorNameMapper);
            SerializeProperty(info, context, preprocessorParts);
        }

        protected override void OnConfigure()
        {
            base.OnConfigure();

            // Rebuilds all derived state from the raw text; the preprocessor context and the data
            // manager both come from the node's context.
            preProcessorNameMapper.Clear();
            UpdatePreprocessorNameMapperAndExpression();
        }

        private static Trigger GetIsBrokenTrigger(DocumentNode node)
        {
            // Subtree trigger on IsBroken of any NameMapper below the node, so it covers both
            // mappers.
            return Trigger.CreateSubTreeTrigger(node, typeof(NameMapper), NameMapper.PropertyNames.IsBroken);
        }

        private static Trigger GetParsedExpressionMayHaveChangedTrigger(DocumentNode node)
        {
            // Fires when the preprocessed text changes or a column in the column mapper is
            // renamed.
            var expression = (ManagedExpression)node;
            Trigger triggerA = Trigger.CreatePropertyTrigger(expression, PropertyNames.PreProcessedExpression);
            Trigger triggerB = Trigger.CreateSubTreeTrigger(expression.nameMapper, typeof(Data.Columns.MapperReference),
                    Data.Columns.MapperReference.PropertyNames.Name);

            return Trigger.CreateCompositeTrigger(triggerA, triggerB);
        }
        private static Trigger GetInputChangedButNotExpressionTrigger(DocumentNode node)
        {
            // Fires when a mapped column's target or data type changes, cases where the text stays
            // the same.
            var expression = (ManagedExpression)node;
            Trigger triggerA = Trigger.CreateSubTreeTrigger(expression.nameMapper, typeof(Data.Columns.MapperReference),
                  Data.Columns.MapperReference.PropertyNames.Reference);
            Trigger triggerB = Trigger.CreateSubTreeTrigger(expression.nameMapper, typeof(Data.Columns.DataColumnReference),
                    Data.Columns.DataColumnReference.PropertyNames.DataType);
            return Trigger.CreateCompositeTrigger(triggerA, triggerB);
        }

        private static Trigger GetValueTrigger(DocumentNode node)
        {
            // Fires when the preprocessed text changes or a column mapper entry's values or target
            // change.
            ManagedExpression expression = (ManagedExpression)node;
            Trigger triggerA = Trigger.CreatePropertyTrigger(expression, PropertyNames.PreProcessedExpression);
            Trigger triggerB = Trigger.CreateSubTreeTrigger(expression.nameMapper, typeof(Data.Columns.MapperReference),
                Data.Columns.MapperReference.PropertyNames.Values, Data.Columns.MapperReference.PropertyNames.Reference);

            return Trigger.CreateCompositeTrigger(triggerA, triggerB);
        }

        private static Trigger GetTableRepresentationTrigger(DocumentNode node)
        {
            // Follows whichever table TableReference holds and fires on its ColumnProducer
            // changes.
            return Trigger.CreateMutablePropertyTrigger<DataTable>(node, PropertyNames.TableReference, DataTable.PropertyNames.ColumnProducer);
        }

        private static Trigger GetColumnIsAttachedTrigger(DataTable table)
        {
            // Watches the items of the given table's column collection.
            return Trigger.CreatePropertyTrigger(table.Columns, DataColumnCollection.PropertyNames.Items);
        }

        private void InitEventRelays()
        {
            //Event Relays to start static trigger pattern by notifying relevant subscribers.
            CreateEventRelay(PropertyNames.IsBroken, IsBrokenTrigger);
            // Each relay raises the named property's change when its declared trigger fires, so
            // subscribers can listen by name.
            CreateEventRelay(PropertyNames.Value, ValueTrigger);
            CreateEventRelay(PropertyNames.ParsedExpressionMayHaveChanged, ParsedExpressionMayHaveChangedTrigger);
            CreateEventRelay(PropertyNames.InputChangedButNotExpression, InputChangedButNotExpressionTrigger);
            CreateEventRelay(PropertyNames.TableRepresentation, TableRepresentationTrigger);
        }        

        private ColumnExpressionList ParseExpression(string columnExpression)
        {
            // Resolves through the data manager, not through the bound table.
            return ColumnExpressionList.Create(columnExpression, base.Context.GetService<DataManager>());
        }

        private void RebuildInCaseOfZombies(DocumentNode changedNode, PropertyName propertyName)
        {
            // Arguments are ignored; only a broken column mapper leads to a rebuild.
            if (nameMapper.IsBroken)
            {
                RebuildNamemapper();
            }
        }

        private void PreprocessedExpressionNamesChanged(DocumentNode changednode, PropertyName propertyname)
        {
            // Parses the raw text, not the preprocessed text, and rewrites it with the column
            // mapper's current names, so a renamed column appears under its new name.
            ColumnExpressionList columnExpressionList = ParseExpression(expression.Value);
            bool valid = true;
            bool containsPreprocessorEntities = false;
            //verify that the expression is valid
            foreach (ColumnExpressionParsed columnExpression in columnExpressionList)
            {
                // The first invalid part stops the scan and blocks the rewrite.
                if (!columnExpression.IsValid)
                {
                    valid = false;
                    break;
                }
                // Text using preprocessor entities is left for PreprocessorInputNamesChanged,
                // which prints through the preprocessor mapper.
                if (columnExpression.IsPreprocessorEntitiesUsed)
                {
                    // preprocessed expressions containing parts need to use the preprocessorNameMapper
                    containsPreprocessorEntities = true;
                }
            }

            if (valid && !containsPreprocessorEntities)
            {
                // Goes back through SetExpression, which returns early if the printed text is
                // unchanged and otherwise refreshes the derived state.
                SetExpression(columnExpressionList.PrettyPrint(
                        PrettyPrintContext.DefaultWithComments, nameMapper));
            }
        }

        private void PreprocessorInputDataPropertyChanged(DocumentNode changednode, PropertyName propertyname)
        {
            // While the preprocessor mapper is broken, the current preprocessor state is left as
            // it is.
            if (!preProcessorNameMapper.IsBroken)
            {
                UpdatePreprocessorNameMapperAndExpression();
            }
        }

        private void PreprocessorInputNamesChanged(DocumentNode changednode, PropertyName propertyname)
        {
            // Null parts mean an empty expression, so there is nothing to regenerate.
            if (preprocessorParts.Value != null)
            {
                StringBuilder builder = new StringBuilder();
                foreach (PreprocessedPart p in preprocessorParts.Value)
                {
                    // Each part prints itself, using the preprocessor mapper's current names for
                    // variables.
                    p.PrettyPrint(builder, preProcessorNameMapper);
                }
                string strExpression = builder.ToString();
                // A healthy mapper's text is applied directly; with a broken mapper it is applied
                // only if every parsed part is valid.
                if (!preProcessorNameMapper.IsBroken)
                {
                    SetExpression(strExpression);
                }
                else
                {
                    bool valid = true;
                    //verify that the expression is valid
                    foreach (ColumnExpressionParsed columnExpression in ParseExpression(strExpression))
                    {
                        if (!columnExpression.IsValid)
                        {
                            valid = false;
                            break;
                        }
                    }

                    if (valid)
                    {
                        SetExpression(strExpression);
                    }
                }
            }
        }

        /// <summary>
        /// Brings the derived state in line with the raw expression. An empty expression is
        /// normalized to null and every mapper and cache is cleared, so the empty and null cases
        /// end in the same state. Otherwise the preprocessor output, parts and preprocessor name
        /// mapper are refreshed on every call, but the column name mapper is rebuilt only when the
        /// preprocessed text actually differs or the column name mapper is empty.
        /// </summary>
        private void UpdatePreprocessorNameMapperAndExpression()
        {
            if (string.IsNullOrEmpty(expression.Value))
            {
                expression.Value = null;
                preProcessorNameMapper.Clear();
                nameMapper.Clear();
                preProcessedExpression.Value = string.Empty;
                preprocessorParts.Value = null;
                return;
            }

            string parsedExpression;
            using (Preprocessing.Preprocessor preproc = new Preprocessing.Preprocessor(expression.Value, PreprocessorContext.From(this)))
            {
                parsedExpression = preproc.Preprocess();
                // Parts and preprocessor mapper come from the same preprocessor run, so they
                // describe the same text.
                preprocessorParts.Value = preproc.UsedPreprocessorVariables.ExpressionParts;
                preProcessorNameMapper.Build(preproc.UsedPreprocessorVariables);

            }

            // The string comparison is ordinal. An unchanged text with an empty column mapper,
            // such as the fresh mappers a fragment load creates, still leads to a rebuild.
            if (preProcessedExpression.Value != parsedExpression || IsNameMapperEmpty())
            {
                preProcessedExpression.Value = parsedExpression;

                RebuildNamemapper();
            }
        }

        private bool IsNameMapperEmpty()
        {
            // Returns false at the first reference, so enumeration stops early.
            foreach (Data.Columns.MapperReference reference in nameMapper)
            {
                return false;
            }
            return true;
        }

        private void RebuildNamemapper()
        {
            // Works in two passes over the parsed preprocessed text: first it picks the table,
            // then it builds the mapper against it.
            DataManager dataManager = base.Context.GetService<DataManager>();
            // clear the name mapper
            nameMapper.Clear();

            ColumnExpressionList columnExpressionList = ParseExpression(preProcessedExpression.Value);

            // The first valid part naming a table the data manager contains rebinds tableReference
            // to that table; the flag carries the inner break out to the outer loop. If no part
            // names a known table, the binding is left as it is.
            foreach (ColumnExpressionParsed columnResPar in columnExpressionList)
            {
                bool breakLoop = false;
                if (columnResPar.IsValid)
                {
                    foreach (string tableName in columnResPar.TableNames)
                    {
                        if (!string.IsNullOrEmpty(tableName) && dataManager.Tables.Contains(tableName))
                        {
                            tableReference.Value = dataManager.Tables[tableName];
                            breakLoop = true;
                            break;
                        }
                    }
                }
                if (breakLoop)
                {
                    break;
                }
            }

            // Every valid part is added, resolved against the bound table if there is one, else
            // against all tables of the data manager; invalid parts add nothing.
            foreach (ColumnExpressionParsed columnResPar in columnExpressionList)
            {
                if (columnResPar.IsValid)
                {
                    if (TableReference != null)
                    {
                        nameMapper.Build(columnResPar, TableReference);
                    }
                    else
                    {
                        nameMapper.Build(columnResPar, base.Context.GetService<DataManager>());
                    }
                }
            }
        }

        #region Nested type: PrivatePropertyNames

        /// <summary>
        /// Names for internal properties and the invariant keeper key, kept out of the public
        /// PropertyNames.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames() { }

            /// <summary>
            /// Used only as the key of the invariant keeper and its EnsureInvariantHolds calls; no
            /// value is stored under it.
            /// </summary>
            public static readonly PropertyName PreprocessorInputDataPropertyChangedInvariantKeeper = CreatePropertyName("PreprocessorInputDataPropertyChangedInvariantKeeper");
            public static readonly PropertyName NameMapper = CreatePropertyName("NameMapper");
            public static readonly PropertyName PreProcessorNameMapper = CreatePropertyName("PreProcessorNameMapper");
            public static readonly PropertyName PreprocessorParts = CreatePropertyName("PreprocessorParts");
        }

        #endregion

        #region Nested type: PropertyNames

        /// <summary>
        /// Contains all valid property names for this instance.
        /// </summary>
        public abstract class PropertyNames : DocumentNode.PropertyNames
        {
            protected PropertyNames() { }

            /// <summary>
            /// The name of the <see cref="Expression"/> property.
            /// </summary>
            public static readonly PropertyName Expression = CreatePropertyName("Expression");

            /// <summary>
            /// The name of the <see cref="IsBroken"/> property.
            /// </summary>
            public static readonly PropertyName IsBroken = CreatePropertyName("IsBroken");

            /// <summary>
            /// The name of the <see cref="PreProcessedExpression"/> property.
            /// </summary>
            public static readonly PropertyName PreProcessedExpression = CreatePropertyName("PreProcessedExpression");

            /// <summary>
            /// The name of the <see cref="TableReference"/> property.
            /// </summary>
            public static readonly PropertyName TableReference = CreatePropertyName("TableReference");

            /// <summary>
            /// The name of the <see cref="Value"/> property.
            /// </summary>
            public static readonly PropertyName Value = CreatePropertyName("Value");

            /// <summary>
            /// The name of the <see cref="InputChangedButNotExpression"/> property.
            /// </summary>
            public static readonly PropertyName InputChangedButNotExpression = CreatePropertyName("InputChangedButNotExpression");

            /// <summary>
            /// The name of the <see cref="ParsedExpressionMayHaveChanged"/> property.
            /// </summary>
            public static readonly PropertyName ParsedExpressionMayHaveChanged = CreatePropertyName("ParsedExpressionMayHaveChanged");

            /// <summary>
            /// The name of the <see cref="TableRepresentation"/> property.
            /// </summary>
            public static readonly PropertyName TableRepresentation = CreatePropertyName("TableRepresentation");

        }

        #endregion
    }
}
