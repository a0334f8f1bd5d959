/*
 * Base document node for data function outputs. It holds the transformations applied to the output
 * data, execution notifications keyed by transformation id, and the name of an input parameter
 * whose selections may adapt the output. Subclasses supply the reference, the data history, the
 * result update and the dependency wiring. The transformations, the selection reference and the
 * notifications are persisted; the notifications are created empty when reading data saved before
 * version 30.0. The input parameter itself is a runtime property, recomputed from the stored name
 * whenever the ancestor function's definition changes. Transformation type ids are resolved
 * against the global registry after configuration, at each completing transaction and after
 * ReplaceTransformations.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;

using log4net;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

#pragma warning disable CA1001

namespace Elteno.Dxp.Data.DataFunctions
{
    /// <summary>
    /// Defines output from a data function.
    /// </summary>
    [SuppressMessage("DxpRules", "DXP009", Justification = "Approved breaking change")]
    [PersistenceVersion(30, 0)]
    [PersistenceCompatibilityFieldAdded(30, 0, "TransformationNotifications", typeof(UndoableDictionary<Guid, DataExecutionInfo>))]
    [Serializable]
    internal abstract class DataFunctionOutputImpl : DocumentNode
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DataFunctionOutputImpl));

        private readonly UndoableList<DataTransformation> transformations;
        /// <summary>
        /// Keyed by each transformation's Id. UpdateTransformations rebuilds it so there is one
        /// entry per current transformation.
        /// </summary>
        private readonly UndoableDictionary<Guid, DataExecutionInfo> transformationNotifications;
        /// <summary>
        /// Stores only the input parameter's name, which is an empty string when no parameter was
        /// given. The parameter object is looked up through inputToTakeSelectionsFrom.
        /// </summary>
        private readonly UndoableProperty<string> inputSelectionReference;
        /// <summary>
        /// Not serialized, so both constructors rebuild it through InitializeRuntimeProperties.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<InputParameter> inputToTakeSelectionsFrom;

        #region persistence constructors

        protected DataFunctionOutputImpl(IEnumerable<DataTransformation> transformations)
            : this(transformations, null)
        {
        }

        protected DataFunctionOutputImpl(IEnumerable<DataTransformation> transformations, InputParameter inputParameterToAdaptSelectionsFrom)
        {
            // Incoming transformations are cloned, so this node never shares instances with the
            // caller; a null sequence leaves the list empty.
            CreateProperty(PropertyNames.Transformations, out this.transformations);
            if (transformations != null)
            {
                foreach (DataTransformation trans in transformations)
                {
                    this.transformations.Add(trans.Clone());
                }
            }

            string inputSelectionRef = inputParameterToAdaptSelectionsFrom == null ? string.Empty : inputParameterToAdaptSelectionsFrom.Name;
            CreateProperty(PrivatePropertyNames.InputSelectionReference, out inputSelectionReference, inputSelectionRef);

            // Logging only. Each transformation is named by its TypeId name when one is set, and
            // by its CLR type name otherwise.
            if (log.IsDebugEnabled)
            {
                if (!string.IsNullOrEmpty(inputSelectionRef))
                {
                    log.DebugFormat("Adapting output according to input: '{0}'.", inputSelectionRef);

                }

                foreach (DataTransformation t in this.transformations)
                {
                    log.DebugFormat("Using transformation: '{0}'.", t.TypeId != null ? t.TypeId.Name : t.GetType().Name);
                }

            }

            CreateProperty(PrivatePropertyNames.TransformationNotifications, out transformationNotifications);

            InitializeRuntimeProperties(out inputToTakeSelectionsFrom);
        }

        protected DataFunctionOutputImpl(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The persisted version decides whether the notifications field exists in the stream.
            PersistenceVersionAttribute persistedVersion = GetPersistedVersion(info, context, typeof(DataFunctionOutputImpl));
            DeserializeProperty(info, context, PropertyNames.Transformations, out transformations);
            DeserializeProperty(info, context, PrivatePropertyNames.InputSelectionReference, out inputSelectionReference);

            // Data saved before 30.0 has no notifications, so an empty dictionary is created
            // instead of being deserialized.
            if (persistedVersion.IsLessThan(30, 0))
            {
                CreateProperty(PrivatePropertyNames.TransformationNotifications, out transformationNotifications);
            }
            else
            {
                DeserializeProperty(info, context, PrivatePropertyNames.TransformationNotifications, out transformationNotifications);
            }

            InitializeRuntimeProperties(out inputToTakeSelectionsFrom);
        }

        #endregion

        #region properties

        internal abstract MapperReference Reference { get; }

        internal IList<DataTransformation> Transformations { get { return transformations; } }
        
        internal Dictionary<Guid, DataExecutionInfo> TransformationNotifications
        {
            // The getter returns a copy, so editing the returned dictionary does not change the
            // node; the setter replaces all entries.
            get { return new Dictionary<Guid, DataExecutionInfo>(transformationNotifications); }

            set { transformationNotifications.ReplaceAll(value); }
        }

        #endregion

        internal DataFunctionOutputImpl Clone()
        {
            // Copies the whole subtree, including transformations and notifications.
            return DuplicateSubtree<DataFunctionOutputImpl>();
        }

        internal abstract void AddDataHistory(DataHistoryBuilder outputEntry);

        internal abstract DataFunctionOutput CreateOutputMapping();

        internal void UpdateTransformations(IList<DataTransformation> newTransformations, IList<DataExecutionInfo> newTransformationNotifications)
        {
            // Notifications are matched to transformations by position, so the counts must be
            // equal. For example, transformations [A, B] with notifications [n1, n2] store {A.Id:
            // n1, B.Id: n2}.
            Robustness.Validate(newTransformations.Count == newTransformationNotifications.Count, "Expected equal number of transformations and notifications.");

            // Both collections are replaced inside one internal transaction, so observers see them
            // change together.
            InternalTransaction(() =>
            {
                transformations.ReplaceAll(newTransformations);

                var updatedTransformationNotifications = new Dictionary<Guid, DataExecutionInfo>();
                // If two transformations share an Id, the later notification overwrites the
                // earlier one.
                for (int i = 0; i < transformations.Count; i++)
                {
                    updatedTransformationNotifications[transformations[i].Id] = newTransformationNotifications[i];
                }

                transformationNotifications.ReplaceAll(updatedTransformationNotifications);
            });
        }

        /// <summary>
        /// Null when no name is stored or when no input parameter of the function definition has
        /// that name.
        /// </summary>
        internal InputParameter InputToAdaptSelectionFrom { get { return inputToTakeSelectionsFrom.Value; } }

        [DoNotUseOutsideAssembly]
        internal IList<DataTransformation> InternalTransformations
        {
            get
            {
                // A new list is built on each read, so adding to it never alters the stored
                // transformations.
                List<DataTransformation> list = [];

                list.AddRange(transformations);

                DataFunctionInputImpl input;

                // The selection-adapting step is appended last. It is added only when a name is
                // stored, that name is found among the ancestor function's inputs, the input has
                // at least one selection reference, and the input has a table reference.
                if (inputSelectionReference.Value != null && Context.GetAncestor<DataFunctionImpl>().InputsImpl.TryGetValue(inputSelectionReference.Value, out input) && input.SelectionReferences.Count > 0 && input.TableReference != null)
                {
                    list.Add(new AdaptToSelectionTransformation(input.SelectionReferences, input.TableReference));
                }

                return list;
            }
        }

        internal abstract void UpdateResult(CxxViewResult result, DataFunctionImpl function);

        internal bool HasRemovedReference
        {
            get
            {
                // False when there is no reference at all; true only when a reference exists but
                // no longer points at anything.
                return Reference != null && !Reference.HasReference;
            }
        }

        internal abstract Action SetRefreshing();

        /// <summary>
        /// If TableReference or ProducerReference is empty - creates new producer.
        /// Puts new producer to the GlobalWorkflow (global producer dependency graph).
        /// Executes adding and replacing dependencies among producer dependency graph. 
        /// </summary>
        internal abstract void ProvideDependencies(
            HashSet<IDependentComponent> producersToAddDependenciesTo,
            HashSet<IDependentComponent> producersToReplaceDependencies);

        /// <summary> Replaces <see cref="Transformations"/> with <paramref name="transformations"/> after cloning the transformations. </summary>
        /// <param name="transformations"> The new transformations.</param>
        /// <param name="copyNotifications"> If <see langword="true"/>, copy notification from self otherwise set notification to default value.</param>
        public void ReplaceTransformations(IEnumerable<DataTransformation> transformations, bool copyNotifications)
        {
            List<DataTransformation> transformationsClone = transformations
                .Select(t => t.Clone())
                .ToList();

            // Notifications are copied from the old transformations to the clones before the old
            // list is replaced, because the copy reads the old transformations from
            // this.transformations.
            if (copyNotifications)
            {
                ProducerReadyResult.CopyTransformationNotifications(transformationNotifications, this.transformations, transformationsClone);
            }

            this.transformations.ReplaceAll(transformationsClone);
            // Type ids are resolved on the new clones right away, without waiting for a
            // transaction to complete.
            ResolveTypeId();
        }

        internal HashSet<string> RemoveErroneusExternalIdsPre50(
            Action<IList<DataTransformation>> erroneusExternalIdsRemover, 
            Func<IList<DataTransformation>, HashSet<string>> approximateSetOfCalculatedColumnsGetter)
        {
            // The remover runs first and works on the live list, so the getter sees the list after
            // removal.
            erroneusExternalIdsRemover(this.Transformations);
            return approximateSetOfCalculatedColumnsGetter(this.Transformations);
        }

        #region Serialization

        /// <summary>
        /// Adds data history information about the transformations in this output.
        /// </summary>
        /// <param name="entry">The entry to add the data history information to.</param>
        protected void AddDefaultDataHistoryInformation(DataHistoryBuilder entry)
        {
            // This detail is added only when the stored input name resolves to a parameter.
            if (InputToAdaptSelectionFrom != null)
            {
                entry.AddDetail(Properties.Resources.DataTableHistory_OutputAdaptedFromInputParameter, InputToAdaptSelectionFrom.Name);
            }

            if (Transformations.Count > 0)
            {
                DataHistoryBuilder transGroup = entry.AddDetailGroup(Properties.Resources.DataTableHistory_Transformations);

                foreach (DataTransformation trans in transformations)
                {
                    // A transformation with no recorded notification passes the default value of
                    // the notification type.
                    TransformationNotifications.TryGetValue(trans.Id, out var notification);

                    DataHistoryBuilder historyEntry = transGroup.AddUnnamedItem();

                    trans.GenerateDataHistory(historyEntry, notification);
                }
            }
        }

        /// <summary>
        /// Adds data history information about a table output.
        /// </summary>
        /// <param name="entry">The entry to add the data history information to.</param>
        /// <param name="dataTableName">The name of the data table being configured. May be <see langword="null"/> if adding data history information about a parameter-table property output.</param>
        /// <param name="producerReference">The producer being used. May be <see langword="null"/>.</param>
        protected static void AddTableDefiningProducerDataHistory(DataHistoryBuilder entry, string dataTableName, ExternalProducerReference producerReference)
        {
            entry.AddDetail(Properties.Resources.DataTableHistory_OutputType, Properties.Resources.DataTableHistory_DataInDataTable);

            entry.AddDetail(Properties.Resources.DataTableHistory_DataTable, GetTableDefiningProducerDataTableName(dataTableName, producerReference));
        }

        /// <summary>
        /// A null table name gives None, a null producer reference gives the table name, and a
        /// reference whose producer is null gives None. For example, ("Sales", null) gives "Sales",
        /// and ("Sales", a reference without a producer) gives None.
        /// </summary>
        internal static string GetTableDefiningProducerDataTableName(string dataTableName, NameMappers.ExternalProducerReference producerReference)
        {
            if (dataTableName == null)
            {
                return Properties.Resources.None;
            }

            if (producerReference == null)
            {
                return dataTableName;
            }

            return producerReference.Producer != null ? dataTableName : Properties.Resources.None;
        }

        /// <summary>
        /// Performs post-deserialization tasks.
        /// </summary>
        protected override void OnConfigure()
        {
            base.OnConfigure();
            // Type ids are resolved once the deserialized node is configured, because resolving
            // needs the registry service from the context.
            ResolveTypeId();
        }
        #endregion
        
        #region Property Target Names

        /// <summary>
        /// These names are public, so subclasses and property triggers can refer to them.
        /// </summary>
        public abstract class PropertyNames : DocumentNode.PropertyNames
        {
            public static readonly PropertyName Reference = CreatePropertyName(nameof(Reference));       
            public static readonly PropertyName InputToTakeSelectionsFrom = CreatePropertyName(nameof(InputToTakeSelectionsFrom));           
            public static readonly PropertyName Transformations = CreatePropertyName(nameof(Transformations));
        }

        /// <summary>
        /// These names are used only for persisting the stored selection name and the
        /// notifications.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            public static readonly PropertyName InputSelectionReference = CreatePropertyName(nameof(InputSelectionReference));
            public static readonly PropertyName TransformationNotifications = CreatePropertyName(nameof(TransformationNotifications));
        }

        #endregion

        /// <inheritdoc/>
        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            base.DeclareInternalEventHandlers(eventManager);
            // Type ids are resolved again when each transaction completes, which covers
            // transformations added or changed during it.
            AddTransactionCompletingCallback(ResolveTypeId);
        }

        /// <inheritdoc/>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // These three properties are written here and read back by the serialization
            // constructor.
            SerializeProperty(info, context, transformations);
            SerializeProperty(info, context, inputSelectionReference);
            SerializeProperty(info, context, transformationNotifications);
        }

        #region private instance methods

        private void InitializeRuntimeProperties(out RuntimeProperty<InputParameter> inputToTakeSelectionsFrom)
        {
            // The value is computed by InputToTakeSelectionsFromComputer_ and recomputed when the
            // trigger from InputToTakeSelectionsFromTrigger_ fires.
            CreateRuntimeProperty(PropertyNames.InputToTakeSelectionsFrom, out inputToTakeSelectionsFrom, InputToTakeSelectionsFromTrigger_, InputToTakeSelectionsFromComputer_);

        }

        private void ResolveTypeId()
        {
            GlobalDataTransformationRegistry reg = Context.GetService<GlobalDataTransformationRegistry>();
            // Without the registry service, transformation type ids are left unresolved.
            if (reg is not null)
            {
                foreach (DataTransformation trans in transformations)
                {
                    trans.ResolveTypeId(reg);
                }
            }
        }

        #endregion

        #region private static methods

        private static InputParameter InputToTakeSelectionsFromComputer_(DocumentNode documentNode)
        {
            // A null or empty name gives null. Otherwise the ancestor function's input parameters
            // are searched in order, and the first one whose name matches exactly is returned.
            string inputName = ((DataFunctionOutputImpl)documentNode).inputSelectionReference.Value;
            if (string.IsNullOrEmpty(inputName))
            {
                return null;
            }
            else
            {
                DataFunctionImpl function = documentNode.Context.GetAncestor<DataFunctionImpl>();
                foreach (InputParameter param in function.FunctionDefinition.InputParameters)
                {
                    if (param.Name == inputName)
                    {
                        return param;
                    }
                }
                return null;
            }

        }

        private static Trigger InputToTakeSelectionsFromTrigger_(DocumentNode documentNode)
        {
            // The computed input parameter goes stale when the ancestor function's
            // FunctionDefinition changes, so that property drives recomputation.
            return Trigger.CreatePropertyTrigger(documentNode.Context.GetAncestor<DataFunctionImpl>(), DataFunctionImpl.PropertyNames.FunctionDefinition);
        }

        #endregion
    }
}
