using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Data.Hub;
using System.Text;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Framework.Persistence;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data.Producers {
	/// <summary>
	/// The producer implementation that is used for hierarchies.
	/// </summary>
	[Serializable]
	[PersistenceVersion(12, 0)]
	[DoNotUseOutsideAssembly]
	internal sealed class HierarchyColumnProducer : DataColumnProducer {

		/// <summary>
		/// Defines region property names.
		/// </summary>
		public abstract class PropertyNames : DataColumnProducer.PropertyNames {
			/// <summary>
			/// Constructs new instance.
			/// </summary>
			protected PropertyNames() { }
		}

		#region Runtime Properties

		[NonSerialized]
		private readonly RuntimeProperty<HierarchyResult> column;

		[NonSerialized]
		private readonly RuntimeProperty<ViewHandleCollection> hierarchyTable;

		[NonSerialized]
		private readonly RuntimeProperty<ViewHandle> mainTable;

		#endregion Runtime Properties

		#region Persistent properties

		private readonly PreprocessorNode expressionTexts;

		private readonly NameMapper mapper;

		private readonly string name;

		private readonly UndoableCrossReferenceProperty<DataTable> sourceTable;

		#endregion Persistent properties

		[NonSerialized]
		private ViewHandleCollection initialHierarchyTable;

		[NonSerialized]
		private ViewHandle initialMainTable;

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="HierarchyColumnProducer"/> class.
		/// </summary>
		/// <param name="name">The name of the produced hierarchy column. Must not be null or empty.</param>
		/// <param name="expression">The expression of the hierarchy. Must not be null or empty.</param>
		/// <param name="sourceTable">The source table of the hierarchy.</param>
		public HierarchyColumnProducer(string name, string expression, DataTable sourceTable) {
			Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
			Robustness.ValidateArgumentNotNullOrEmptyString("expression", expression);
			Robustness.ValidateArgumentNotNull("sourceTable", sourceTable);

			CreateReadOnlyProperty(PrivatePropertyNames.Mapper, new NameMapper(), out mapper);
			CreateProperty(PrivatePropertyNames.SourceTable, out this.sourceTable, sourceTable);
			CreateReadOnlyProperty(PrivatePropertyNames.ExpressionTexts, new PreprocessorNode(expression), out expressionTexts);
			CreateReadOnlyProperty(PrivatePropertyNames.Name, name, out this.name);

			InitRuntimeProperties(out column, out hierarchyTable, out mainTable);
		} // HierarchyColumnProducer

		/// <summary>
		/// Initializes a new instance of the <see cref="HierarchyColumnProducer"/> class.
		/// </summary>
		/// <param name="info">The place from which to retrieve serialized data.</param>
		/// <param name="context">The context of the serialization.</param>
		private HierarchyColumnProducer(SerializationInfo info, StreamingContext context)
			: base(info, context) {

			// Fragment serialization carries no mapper, so a new empty one is created.
			// OnConfigured rebuilds it from the expression.
			if (context.IsFragmentSerialization()) {
				CreateReadOnlyProperty(PrivatePropertyNames.Mapper, new NameMapper(), out mapper);
			} else {
				DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Mapper, out mapper);
			}

			DeserializeProperty(info, context, PrivatePropertyNames.SourceTable, out sourceTable);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Name, out name);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ExpressionTexts, out expressionTexts);
			InitRuntimeProperties(out column, out hierarchyTable, out mainTable);
		} // HierarchyColumnProducer

		#endregion Constructors

		#region Public Properties

		/// <summary>
		/// Gets the expression of the producer, returned in a pretty printed format.
		/// </summary>
		/// <value>The expression.</value>
		public string Expression {
			// If the expression does not parse or is not valid, the unformatted input text is
			// returned so that no text is lost.
			get {
				try {
					HierarchyExpressionParsed h = HierarchyExpressionParsed.Create(InitialExpression);
					if (!h.IsValid) {
						return InitialExpression;
					}
					return h.PrettyPrint(Mapper);
				} catch(ExpressionException) {
					return InitialExpression;
				}
			}
		}

		/// <summary>
		/// Gets the result properties of the underlying column.
		/// </summary>
		/// <value>The result properties.</value>
		public override ResultProperties ResultProperties { get { return new ResultProperties(); } }

		/// <summary>
		/// Gets the name of the produced column.
		/// </summary>
		/// <value>The name of the produced column.</value>
		public string Name {
			get { return name; }
		}

		/// <summary>
		/// Gets the data pool reference type of the producer.
		/// </summary>
		/// <value></value>
		public override DataPoolReferenceType DataPoolReferenceType {
			get { return DataPoolReferenceType.Hierarchy; }
		}

		/// <summary>
		/// Gets the validity of the hierarchy.
		/// </summary>
		/// <value>The validity of the hierarchy.</value>
		public override ValidationResult IsValid {
			get { return column.Value.ValidationResult; }
		}

		/// <summary>
		/// Gets or sets whether data should be reloaded for each user. Always false in this class.
		/// </summary>
		/// <value>Whether data should be reloaded for each user.</value>
		public override bool ReloadDataForEachUser {
			get { return false; }
			set { throw ExceptionHelper.NotSupported("Reload data for each user is not supported for this producer."); }
		}

		/// <summary>
		/// Gets whether this producer should load linked data. True unless the source table is external.
		/// </summary>
		/// <value>Whether this producer should load linked data.</value>
		public override bool ShouldLoadLinkedData {
			// This reads the ancestor table, not the sourceTable property.
			get { return !this.Context.GetAncestor<DataTable>().IsExternal; }
		}

		/// <summary>
		/// Gets a string that describes the current data load. It may be empty if the current load does not proveide any meaningful display string. Always empty for a hierarchy producer.
		/// </summary>
		/// <value>The display string.</value>
		public override string DisplayString {
			get { return string.Empty; }
		}

		/// <summary>
		/// Gets whether the producer has been loaded with linked or stick data. This is overrided for hierarchy producers.
		/// </summary>
		/// <value>Whether the producer supports loading linked data.</value>
		public override bool IsRefreshableByNeed {
			get { return false; }
		}

		/// <summary>
		/// Gets whether the producer should try to load sticky data at each remittence. In this class it is always false.
		/// </summary>
		/// <value>Whether the producer should try to load sticky data at each remittence.</value>
		public override bool UseStickyData {
			get { return false; }
		}

		/// <summary>
		/// Gets whether or not the producer needs refresh. For a hierarchy producer this is always false.
		/// </summary>
		/// <value><c>true</c> if refresh is needed.</value>
		public override bool NeedsRefresh {
			get { return false; }
		}

		/// <summary>
		/// Gets the view result of the hierarchy table.
		/// </summary>
		/// <value>The view result of the hierarchy table.</value>
		public CxxCreateViewResult HierarchyTableViewResult {
			get {
				return HierarchyTable.ViewResult;
			}
		}

		/// <summary>
		/// Gets the producer's key in the data pool. Not supported for a hierarchy producer.
		/// </summary>
		/// <value>The producer's key in the data pool.</value>
		public override string ProducerKey {
			get { throw ExceptionHelper.NotSupported("This producer does not use the data pool."); }
		}

		/// <summary>
		/// Gets whether the producer should save its persistent data. Always false for a hierarchy producer.
		/// </summary>
		/// <value>Whether the producer should save its persistent data.</value>
		public override bool SavePersistentData {
			get { return false; }
		}

		/// <summary>
		/// Gets whether the producer has data. This is overrided for hierarchy producers.
		/// </summary>
		/// <value>Whether the producer has data.</value>
		public override bool HasData {
			get { return false; }
		}

		/// <summary>
		/// Gets whether the producer is a leaf producer or not. This is overrided for hierarchy producers.
		/// </summary>
		/// <value>Whether the producer has data.</value>
		/// <returns>True if the producer is a leaf producer, false if not.</returns>
		public override bool IsLeafProducer {
			get { return true; }
		}

		#endregion Public Properties

		#region Protected Properties

		/// <summary>
		/// Gets the trigger used for detecting expression changes.
		/// </summary>
		/// <value>The trigger used for detecting expression changes.</value>
		protected override Trigger SettingsTrigger {
			get {
				return Trigger.CreatePropertyTrigger(expressionTexts, PreprocessorNode.PropertyNames.Expression);
			}
		}

		#endregion Protected Properties

		#region Private Properties

		/// <summary>
		/// Gets the single column used to create the CxxDataColumn.
		/// </summary>
		/// <value>The single column used to create the CxxDataColumn.</value>
		private IDataColumn ColumnCore {
			get {
				return column.Value.Column;
			}
		}

		/// <summary>
		/// Gets the table with the unique levels of the hierarchy.
		/// </summary>
		/// <value>The table with the unique levels of the hierarchy.</value>
		private Elteno.Dxp.Data.Hub.ViewHandle HierarchyTable {
			get {
				// Index 0 is the hierarchy view; CreateHierarchyTableImpl puts it first.
				return hierarchyTable.Value[0];
			}
		}

		/// <summary>
		/// Gets the expression with references resolved. This
		/// expression will be used if calculated properties
		/// are not present in the expression.
		/// </summary>
		/// <value>The expression with references resolved.</value>
		private string InitialExpression {
			get {
				EnsureInvariantHolds(PrivatePropertyNames.ExpressionNamesChanged);
				return expressionTexts.InputExpression;
			}
		}

		/// <summary>
		/// Gets the expression with transformed preprocessor. This
		/// expression will be used if calculated properties
		/// are present in the expression.
		/// </summary>
		/// <value>The expression with transformed preprocessor</value>
		private string InternalExpression {
			get { return expressionTexts.PreProcessedExpression; }
		}

		/// <summary>
		/// Gets the main table used as the table when the table is treated as a category.
		/// </summary>
		/// <value>The main table.</value>
		private ViewHandle MainTable {
			get {
				return mainTable.Value;
			}
		}

		/// <summary>
		/// Gets the name mapper used when transforming expressions.
		/// </summary>
		/// <value>The name mapper.</value>
		private NameMapper Mapper {
			get {
				EnsureInvariantHolds(PrivatePropertyNames.PreProcessorChanged);
				return mapper;
			}
		}

		/// <summary>
		/// Gets the parsed hierarchy expression.
		/// </summary>
		/// <value>The parsed hierarchy expression.</value>
		private HierarchyExpressionParsed ParsedExpression {
			get {
				EnsureInvariantHolds(PrivatePropertyNames.ExpressionNamesChanged);
				HierarchyExpressionParsed parsedHierarchyExpression = HierarchyExpressionParsed.Create(InitialExpression);
				// An expression that does not parse is replaced by a one-level hierarchy: the
				// all-node literal aliased Level_0. Callers therefore always get a valid parsed
				// expression.
				if (!parsedHierarchyExpression.IsValid) { //this is in case the old IWP uses prettyprinted hierarchies with explicit null-values, so that it can be parsed anyway.
					// We want to generate a hierarchy that resembles what would be generated for:
					// Hierarchy([<customExpr>])
					StringBuilder hierarchyExpression = new StringBuilder();
					hierarchyExpression.Append("Create nested Hierarchy ");
					Elteno.Dxp.Data.Computations.Internals.Utilities.AppendIdentifier(hierarchyExpression, this.Context.GetAncestor<DataColumn>().Name);
					//drop unknown expression and only add AllNode as invalid column
					hierarchyExpression.Append(ExpressionUtilities.EscapeStringLiteral(Resources.Hierarchy_AllNode));
					hierarchyExpression.Append(" AS ");
					Elteno.Dxp.Data.Computations.Internals.Utilities.AppendIdentifier(hierarchyExpression, "Level_0");
					parsedHierarchyExpression = HierarchyExpressionParsed.Create(hierarchyExpression.ToString());
				}

				// Names are qualified with the source table name so later type checks resolve
				// columns against that table.
				parsedHierarchyExpression = parsedHierarchyExpression.QualifyNames(SourceTable.Name);
				return parsedHierarchyExpression;
			}
		}

		/// <summary>
		/// Gets the source table that is used when creating the result table.
		/// </summary>
		/// <value>The source table that is used when creating the result table.</value>
		private DataTable SourceTable {
			get {
				return sourceTable.Value;
			}
		}

		#endregion Private Properties

		#region Methods

		/// <summary>
		/// Not supported; a hierarchy producer is never part of the producer tree.
		/// </summary>
		/// <returns>
		/// Never returns.
		/// </returns>
		public override bool CanUseLinkedData() {
			throw ExceptionHelper.InvalidOperation("HierarchyColumnProducer should not be in the tree.");
		}

		/// <summary>
		/// Determines whether the producer is refreshable. Always false for a hierarchy producer.
		/// </summary>
		/// <returns>True if the producer is refreshable, false otherwise.</returns>
		public override bool IsRefreshable(bool refreshEmbeddedSources) {
			return false;
		}

		/// <summary>
		/// Gets one or more refreshable children matching the settings criteria specified and not in a frozen branch.
		/// </summary>
		/// <returns>the producers</returns>
		public override ICollection<DataColumnProducer> GetRefreshableProducers(bool refreshEmbeddedSources) {
			return Array.Empty<DataColumnProducer>();
		}

		/// <summary>
		/// Adds the producer's persistent data to a <see cref="PersistentDataContainer"/>
		/// </summary>
		/// <param name="container">The container to add data to</param>
		/// <param name="topEmbedded"><c>true</c> if this data being serialized is part of an embedded connection, <c>false</c> otherwise</param>
		/// <param name="isFrozenChild">indicates if the child is frozen or not</param> 
		public override void AddPersistentData(PersistentDataContainerBuilder container, bool topEmbedded, bool isFrozenChild) { }

		/// <summary>
		/// Gets an enumerator for the columns the producer produces. This is overrided for hierarchy producers.
		/// </summary>
		/// <returns>An enumerator for the columns the producer produces</returns>
		public override IEnumerator<IDataColumn> GetEnumerator() {
			yield return ColumnCore;
		}

		/// <summary>
		/// Refreshes the producer synchronously.
		/// </summary>
		/// <param name="loadSettings">Any settings for the refresh.</param>
		/// <returns>A collection of <see cref="PromptRequest"/>.</returns>
		public override IEnumerable<PromptRequest> RefreshSynchronously(DataLoadSettings loadSettings) {
			throw ExceptionHelper.InvalidOperation("Cannot be refreshed");
		}

		/// <summary>
		/// Retrieves the <see cref="Trigger"/> used for detecting expression changes.
		/// </summary>
		/// <returns>A <see cref="Trigger"/> used for detecting expression changes.</returns>
		public Trigger GetExpressionTrigger() {
			return Trigger.CreatePropertyTrigger(expressionTexts, PreprocessorNode.PropertyNames.PreProcessedExpression);
		}

		/// <summary>
		/// Gets whether the producer can be edited through the UI.
		/// </summary>
		/// <param name="topEmbedded">Indicates whether the producer has an embedded ancestor or not</param>
		/// <returns>True if the producer has editable settings, false if not</returns>
		public override bool HasEditableSettings(bool topEmbedded) {
			return false;
		}

		/// <summary>
		/// Not supported; the settings of a hierarchy producer cannot be edited.
		/// </summary>
		/// <param name="topEmbedded">Indicates whether the producer has an embedded ancestor or not</param>
		/// <returns>Never returns.</returns>
		public override bool EditSettings(bool topEmbedded) {
			throw ExceptionHelper.NotSupported("The settings of this producer cannot be edited.");
		}

		/// <summary>
		/// Sets the expression of the producer.
		/// Updates the columns, hierarchy table and main table.
		/// </summary>
		/// <param name="expression">The expression.</param>
		public void SetExpression(string expression) {
			// The expression and the mapper rebuild share one transaction, so the triggers fire
			// once, on a consistent pair.
			InternalTransaction(() => {
				expressionTexts.SetExpression(expression);
				RebuildNameMapper();
			});
		}

		/// <summary>
		/// Gets a hash set contain all frozen children. This is always empty for hierarchies.
		/// </summary>
		/// <returns></returns>
		public override HashSet<DataColumnProducer> GetAllFrozenChildren() {
			return new HashSet<DataColumnProducer>();
		}

		/// <summary>
		/// Gets a hash set contain all producers that allow reload for each user. This is always empty for hierarchies.
		/// </summary>
		/// <returns></returns>
		public override HashSet<DataColumnProducer> GetProducersThatAllowsReloadForEachUser() {
			return new HashSet<DataColumnProducer>();
		}

		/// <summary>
		/// Try to retrieve a column by a given name
		/// </summary>
		/// <param name="name">The name of the column to retrieve</param>
		/// <param name="column">The column matching the name given</param>
		/// <returns>True if the column was found, false otherwise</returns>
		public override bool TryGetColumn(string name, out IDataColumn column) {
			if (!Name.EqualsOrdinal(name)) {
				column = null;
				return false;
			}
			column = ColumnCore;
			return true;
		}

		/// <summary>
		/// Implementation of standard visitor pattern
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="visitor"></param>
		/// <returns></returns>
		internal override T Accept<T>(IDataColumnProducerVisitor<T> visitor) {
			return visitor.Visit(this);
		}

		/// <summary>
		/// Implementation of standard visitor pattern
		/// </summary>
		internal override void Accept(IDataColumnProducerVisitor visitor) {
			visitor.Visit(this);
		}

		/// <summary>
		/// Should not be used for this producer.
		/// </summary>
		/// <returns></returns>
		internal override HashSet<string> RemoveErroneusExternalIdsPre50() {
			return new HashSet<string>();
		}

		/// <summary>
		/// Assigns an empty set of data. This means that the producer will have no data, as opposed to
		/// having "no data loaded" as is the initial state of the producer. This method
		/// is used by ExternalDataTable to avoid scans due to reading data for columns that were not
		/// embedded in the document.
		/// </summary>
		internal override void AssignEmptyData() { }
		/// <summary>
		/// No-op for hierarchy producers.
		/// </summary>
		/// <param name="removedColumns"></param>
		internal override void HandleColumnRemoval(IEnumerable<DataColumnSignature> removedColumns) { }

		/// <summary>
		/// Should only be used internally by the CxxSession for producing results from the data pool.
		/// </summary>
		/// <returns>The producer result.</returns>
		internal override ProducerResult GetColumnsAndProperties() {
			throw ExceptionHelper.InvalidOperation("Hierarchies should not be stored in the pool.");
		}

		/// <summary>
		/// This method is used when updating a connection. It handles updating virtually joined views
		/// and also marks producers that might need updating as a result of the changed virtual join view
		/// in the connection.
		/// </summary>
		/// <param name="dataConnection">The data connection that has changed</param>
		/// <param name="virtualJoinViewsIdsToUpdate">The virtual join view ids that were updated on the connection</param>
		/// <param name="affectedLeafProducers">Collection to add leaf producers that were marked as potentially needing an update
		/// for one of the views in <paramref name="virtualJoinViewsIdsToUpdate"/></param>
		/// <param name="actionsToPerformBeforeLoadingOnDemand">Collection of actions that need to performed (outside the
		/// document model) before a refresh should be made (to add missing on-demand data).</param>
		internal override void UpdateConnectionDependent(ManagedDataConnection dataConnection, Dictionary<Guid, Guid> virtualJoinViewsIdsToUpdate, HashSet<DataColumnProducer> affectedLeafProducers, List<Action> actionsToPerformBeforeLoadingOnDemand) { }

		/// <summary>
		/// Determines whether the producer depends on any of the specified virtual join views.
		/// </summary>
		/// <param name="virtualJoinViewsIds">The virtual join views ids</param>
		/// <returns>True if the producer dependents on any of the specified virtual join views, false if not</returns>
		internal override bool DependsOnAnyVirtualJoinViewId(HashSet<Guid> virtualJoinViewsIds) {
			return false;
		}

		/// <summary>
		/// Determines whether the producer depends on the specified view.
		/// </summary>
		/// <param name="dataConnection">The data view</param>
		/// <returns>True if the producer dependents on the specified view, false if not</returns>
		internal override bool DependsOnDataConnection(ManagedDataConnection dataConnection) {
			return false;
		}

		/// <summary>
		/// Not supported.
		/// </summary>
		/// <param name="oldChild"></param>
		/// <param name="newChild"></param>
		/// <returns></returns>
		internal override bool ReplaceChildWith(DataColumnProducer oldChild, DataColumnProducer newChild) {
			throw new InvalidOperationException("This producer should not be part of the tree");
		}

		/// <summary>
		/// Gets the history for the hierarchy.
		/// </summary>
		/// <param name="includeChildProducers">if set to <c>true</c>, child producer histories are also collected.</param>
		/// <returns></returns>
		internal override DataHistoryBuilder GenerateDataHistory(bool includeChildProducers) {
			DataHistoryBuilder builder = DataHistoryBuilder.CreateMenuPath(UIPath.Data.AddHierarchy);
			builder.AddDetail(Resources.DataTableHistory_ColumnName, Context.GetAncestor<DataColumnImpl>().Name);
			// Is the hierarchy valid?
			if (this.IsValid.IsValid) {
				this.AddValidLevelDetails(builder);
			} else {
				// Unfortunately we don't have a good or structured way of
				// getting the messages to the user, so we'll just say that
				// this is a preformated detail and pass it a user message or normal one...
				builder.AddPreformattedDetail(Resources.DataTableHistory_InvalidHierarchy, ExceptionHelper.GetUserMessageOrMessage(this.IsValid.InvalidReason));
			}
			return builder;
		}

		/// <summary>
		/// Each level is recorded without its alias, unqualified, and printed with the invariant
		/// culture, so the history text does not depend on the user's locale.
		/// </summary>
		internal void AddValidLevelDetails(DataHistoryBuilder builder) {
			ImmutableListBuilder<string> expressionBuilder = new ImmutableListBuilder<string>();
			foreach (var item in this.ParsedExpression.LevelExpressions) {
				expressionBuilder.Add(item.WithoutAlias(false).Unqualify().PrettyPrint(new Elteno.Dxp.Data.Expressions.SyntaxTree.PrettyPrintContext(CultureInfo.InvariantCulture, false, null, false)));
			}
			builder.AddDetail(Resources.DataTableHistory_HierarchyLevels, expressionBuilder.Build());
		}

		/// <summary>
		/// Declares the internal event handlers.
		/// </summary>
		/// <param name="eventManager">The event manager.</param>
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager) {
			base.DeclareInternalEventHandlers(eventManager);
			// Rebuilds the mapper when the preprocessed expression changes, and calls
			// ColumnNamesHasChanged when a referenced name in the mapper changes.
			eventManager.AddInvariantKeeper(RebuildNameMapper, PrivatePropertyNames.PreProcessorChanged, GetExpressionTrigger());
			eventManager.AddInvariantKeeper(ColumnNamesHasChanged, PrivatePropertyNames.ExpressionNamesChanged,
				Trigger.CreateSubTreeTrigger(mapper, typeof(MapperReference), MapperReference.PropertyNames.Name)
			);
		}

		/// <summary>
		/// This method is called to request computation of the <see cref="DataColumnProducer.HardDependencies"/>
		/// property is requested and it is invalid. Subclasses may choose to override this method to supply values of hard dependencies.
		/// </summary>
		protected override ICollection<IDependentComponent> GetHardDependenciesCore() {
			using(Timing.BeginBlock("HierarchyColumnProducer.HardDependencies.Compute")) {
				// Reference equality keeps distinct components that compare equal as separate
				// dependencies.
				HashSet<IDependentComponent> dependencies = new HashSet<IDependentComponent>(ReferenceEqualityComparer<IDependentComponent>.Default);
				if (log.IsDebugEnabled) {
					String internalExpression = this.InternalExpression.RemoveLineBreaks(true, " ");
					log.Debug("Dependencies for derived producer with expression '" + internalExpression + "'.");
				}
				// The source table's producer is always a dependency, in addition to each resolved
				// column and property reference. References with no target are only logged.
				dependencies.Add(SourceTable.Producer);
				foreach (DataColumnReference r in Mapper.GetReferences()) {
					if (r.HasReference) {
						dependencies.Add(r.Reference);
						if (log.IsDebugEnabled) {
							log.DebugFormat("Dependent on column: {0}.", r.Reference.Name);
						}
					} else {
						log.Debug("Dependent on null column.");
					}
				}

				foreach (PropertyReference r in Mapper.GetAllPropertyReferences()) {
					if (r.HasReference) {
						dependencies.Add(r.ManagedDataProperty);
						if (log.IsDebugEnabled) {
							log.DebugFormat("Dependent on property: {0}.", r.ManagedDataProperty.Metadata.Name);
						}
					} else {
						log.Debug("Dependent on removed property.");
					}
				}
				return dependencies;
			}
		}

		/// <summary>
		/// Gets the object data.
		/// </summary>
		/// <param name="info">The info.</param>
		/// <param name="context">The context.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);

			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Mapper, mapper);
			SerializeProperty(info, context, sourceTable);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ExpressionTexts, expressionTexts);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Name, name);
		}

		/// <summary>
		/// Called when the instance is configured.
		/// </summary>
		protected override void OnConfigured() {
			base.OnConfigured();
			// The mapper is rebuilt from the expression once the node is configured; the
			// dependency and type check code reads it.
			RebuildNameMapper();
		}

		#region Runtime Property Computers + Triggers

		private static readonly StatelessPropertyComputer<HierarchyResult> ColumnsCompute = new StatelessPropertyComputer<HierarchyResult>(ColumnsCompute_);

		/// <summary>
		/// Runs with data view evaluation on the application thread suppressed. Each failure path
		/// still returns a hierarchy column, built with valid set to false and an invalid result,
		/// so a column always exists.
		/// </summary>
		static HierarchyResult ColumnsCompute_(DocumentNode node) {
			using (new DataViewEvaluationOnApplicationThreadSuppression()) {
				CorePerformanceCounters.Data.IncrementHierarchyExecutionCount();
				var self = (HierarchyColumnProducer)node;
				var initialExpression = HierarchyExpressionParsed.Create(self.InitialExpression);
				var columnNames = new List<string>();
				var hierarchyTable = self.HierarchyTable;
				var mainTable = self.MainTable;
				var sourceTable = self.Context.GetAncestor<DataTable>();
				var typeCheckContext = QualifiedTypeCheckContext.Create(sourceTable);
				var currentDataColumnName = self.Context.GetAncestor<DataColumn>().Name;
				GlobalMethodRegistry methodRegistry = self.Context.GetService<GlobalMethodRegistry>();

				// When the expression does not parse, the parse exception is reported if there is
				// one, otherwise a bare Invalid result.
				if (!initialExpression.IsValid) {
					var dataHierarchy = new CachedHierarchyColumn(new CxxDataHierarchyImpl(currentDataColumnName, self.Expression, mainTable, hierarchyTable, sourceTable, columnNames, -1, false, methodRegistry, typeCheckContext));
					if (initialExpression.ParseException == null) {
						return new HierarchyResult(dataHierarchy, ValidationResult.Invalid);
					}
					return new HierarchyResult(dataHierarchy, ValidationResult.Create(initialExpression.ParseException));
				}

				var indexer = new UniqueNameGenerator();
				bool hasDuplicateNames = false;
				// A level is named by its alias, or by its trimmed expression text, or by the
				// column name for a simple column. The unique name generator changes a repeated
				// name, so any change marks a duplicate level name.
				foreach (var levelExpression in initialExpression.LevelExpressions) {
					string rawName = (levelExpression.Alias ?? levelExpression.Expression).Trim();
					if (levelExpression.IsSimpleColumn) {
						rawName = levelExpression.FirstColumnName;
					}
					String columnName = indexer.CreateUniqueName(rawName);
					columnNames.Add(columnName);
					if (rawName != columnName) {
						hasDuplicateNames = true;
					}
				}
				if (hasDuplicateNames) {
					ExpressionParseException ex = new ExpressionParseException("Multiple level names.");
					return new HierarchyResult(new CachedHierarchyColumn(new CxxDataHierarchyImpl(currentDataColumnName, self.Expression, mainTable, hierarchyTable, sourceTable, columnNames, -1, false, methodRegistry, typeCheckContext)), ValidationResult.Create(ex));
				}

				//Qualify and typecheck the original expression
				initialExpression = initialExpression.QualifyNames(sourceTable.Name);


				try {
					DataPropertyRegistry registry = self.Context.GetService<DataManager>().Properties;
					// A hierarchy reference whose source producer is this producer would make the
					// hierarchy refer to itself, so it is reported as recursive.
					foreach (var h in self.Mapper.GetHierarchies()) {
						if (h.Value.HasReference && h.Value.Reference.Source.Producer == self) {
							return new HierarchyResult(new CachedHierarchyColumn(new CxxDataHierarchyImpl(currentDataColumnName, self.Expression, mainTable, hierarchyTable, sourceTable, columnNames, -1, false, methodRegistry, typeCheckContext)), ValidationResult.Create(ExpressionTypeException.RecursiveExpressionDueToColumn(currentDataColumnName)));
						}
					}


					var validationcontext = new QualifiedTypeCheckContext(methodRegistry, registry, self.Context.GetService<CxxSession>());
					validationcontext.Add(self.Mapper);
					// The source table is added only when the mapper has not already put a table
					// with that name into the context.
					if (!validationcontext.ContainsTable(sourceTable.Name)) {
						validationcontext.Add(sourceTable);
					}
					initialExpression.CreateTypecheckedExpression(validationcontext, sourceTable.Name);
				} catch (ExpressionException e) {
					return new HierarchyResult(new CachedHierarchyColumn(new CxxDataHierarchyImpl(currentDataColumnName, self.Expression, mainTable, hierarchyTable, sourceTable, columnNames, -1, false, methodRegistry, typeCheckContext)), ValidationResult.Create(e));
				}

				//check recursion
				String columnName2 = self.Context.GetAncestor<DataColumn>().Name;
				// The expression may not refer to the column this producer produces, either as a
				// column or as a hierarchy.
				if (self.Mapper.Contains(TypeCheckCategory.Column, columnName2) || self.Mapper.Contains(TypeCheckCategory.Hierarchy, columnName2)) {
					return new HierarchyResult(new CachedHierarchyColumn(new CxxDataHierarchyImpl(currentDataColumnName, self.Expression, mainTable, hierarchyTable, sourceTable, columnNames, -1, false, methodRegistry, typeCheckContext)), ValidationResult.Create(ExpressionTypeException.RecursiveExpressionDueToColumn(currentDataColumnName)));
				}

				var column = new CachedHierarchyColumn(new CxxDataHierarchyImpl(currentDataColumnName, self.Expression, mainTable, hierarchyTable, sourceTable, columnNames, -1, true, methodRegistry, typeCheckContext));
				return new HierarchyResult(column, ValidationResult.Valid);
			}
		}

		public override bool TryGetAddRowsOriginColumn(out String columnName) {
			// no origin column, since nothing can be hidden
			columnName = null;
			return false;
		}

		private static readonly StatelessDependencyDeclarer ColumnsTrigger = new StatelessDependencyDeclarer(ColumnsTrigger_);

		static Trigger ColumnsTrigger_(DocumentNode node) {
			var self = (HierarchyColumnProducer)node;

			var expressionTrigger = self.GetExpressionTrigger();

			// Column Table
			var sourceTableRowCountTrigger = Trigger.CreateMutablePropertyTrigger<DataTable>(self, PrivatePropertyNames.SourceTable, DataTable.PropertyNames.RowCount);
			var mapperPropertiesTrigger = Trigger.CreatePropertyTrigger(self.Mapper, NameMapper.PropertyNames.Items);
			var mapperReferencesTrigger = Trigger.CreateSubTreeTrigger(self.Mapper, typeof(MapperReference),
				MapperReference.PropertyNames.Reference,
				MapperReference.PropertyNames.Values,
				MapperReference.PropertyNames.Properties);
			//  If row count of source changes, mapping of schemes might change.
			return Trigger.CreateCompositeTrigger(
				expressionTrigger,
				mapperPropertiesTrigger,
				mapperReferencesTrigger,
				sourceTableRowCountTrigger
			);
		}

		private static readonly StatelessPropertyComputer<ViewHandleCollection> HierarchyTableCompute = new StatelessPropertyComputer<ViewHandleCollection>(HierarchyTableCompute_);

		internal static ViewHandleCollection CreateHierarchyTable(HierarchyColumnProducer producer) {
			var session = producer.Context.GetService<CxxSession>();
			var dataManager = producer.Context.GetService<DataManager>();
			var sourceTable = producer.Context.GetAncestor<DataTable>();
			var propertyRegistry = dataManager.Properties;
			var globalMethodRegistry = producer.Context.GetService<GlobalMethodRegistry>();
			var dataColumn = producer.Context.GetAncestor<DataColumn>();
			var expression = producer.ParsedExpression;

			// If building fails on the expression, it is retried once with every level replaced by
			// the all-node literal. A second failure propagates to the caller.
			try {
				return CreateHierarchyTableImpl(session, dataManager, sourceTable, propertyRegistry, globalMethodRegistry, dataColumn, expression);
			} catch (ExpressionException) {
				expression = producer.FixIncorrectTypecheckedExpression(expression);
				return CreateHierarchyTableImpl(session, dataManager, sourceTable, propertyRegistry, globalMethodRegistry, dataColumn, expression);
			}
		}

		private static ViewHandleCollection CreateHierarchyTableImpl(CxxSession session, DataManager dataManager, DataTable sourceTable, DataPropertyRegistry propertyRegistry, GlobalMethodRegistry globalMethodRegistry, DataColumn dataColumn, HierarchyExpressionParsed parsedHierarchyExpression) {

			var validationcontext = new QualifiedTypeCheckContext(globalMethodRegistry, propertyRegistry, session);
			validationcontext.Add(sourceTable);

			QuerySource mainQuerySource = new QuerySourceFromTable(sourceTable, validationcontext);

			String axisName = dataColumn.Name;
			ViewHandle externalHierarchyView = null; // intermediate computation if the source table is external from the server.
			var externalQueryContext = validationcontext;
			var logContext = LogHelper.CreateQueryLogContextFromDocument(Localization.FormatInvariant("Creating Hierarchy Table for {0}", dataColumn.QualifiedName.PrettyPrint()), DataManager.GetDocumentPath(sourceTable));

			//Collect query expressions for each column if possible
			var queryExpressions = new List<ColumnExpressionParsed>();
			// Keeps one entry per level, null where a level cannot be rewritten, so the list stays
			// index-aligned with LevelExpressions.
			foreach (var levelExpression in parsedHierarchyExpression.LevelExpressions) {
				queryExpressions.Add(levelExpression.TryRewriteKeyExpression(
					sourceTable, out var newexpr) ? newexpr : null);
			}

			var result = HierarchyQueryGenerator.CreateHierarchyTable(null, //no analysis context necessary at the moment...
				null,
				mainQuerySource, // the source is the main,
				null, //no subcontexts
				axisName, //unique id not necessary at the moment...
				axisName, //unique id not necessary at the moment...
				parsedHierarchyExpression,
				queryExpressions,
				true,
				null,
				query => {
					// For an external source the inner query is executed separately on the server
					// and the outer query is built on its result; the executed view is captured in
					// externalHierarchyView.
					if (sourceTable.IsExternal) {
						// this table is quite expensive to calculate, so we precalculate it separately and
						// then make the second query based on it.
						return CreateViewFromExternalQuery(axisName + "_External", dataManager, externalQueryContext, query, logContext, sourceTable.Name, out externalHierarchyView);
					} else {
						return new QuerySourceFromSubQuery(query);
					}
				},
				null,
				true);

			Metadata tableMetadata;
			// For an external source with a precomputed view, metadata and the type check context
			// are rebuilt from that view. Otherwise the metadata comes from the source table.
			if (sourceTable.IsExternal && externalHierarchyView != null) {
				//the metadata from the external query preserves the full set of properties from
				//the national columns, which is desirable for keeping things like case sensitivity comparisons.

				validationcontext = new QualifiedTypeCheckContext(globalMethodRegistry, propertyRegistry, session);
				validationcontext.Add(externalHierarchyView.ViewResult);
				var builder = new MetadataBuilder(propertyRegistry);
				builder.Add(session, globalMethodRegistry, externalHierarchyView.ViewResult);
				tableMetadata = builder.Build();
			} else {
				tableMetadata = MetadataBuilder.Create(sourceTable, true).Build();
			}

			//this is used to make sure we can read decode the sub columns (distinct and rename)
			var certainQuery = QueryExpressionParsed.Create(result.Query.GetQuery()).WithCaching();
			var hierarchyViewExpressionTypeChecked = CreateViewExpressionParsed.Create(ExpressionUtilities.EscapeIdentifier(axisName), certainQuery).CreateTypecheckedExpression(validationcontext, sourceTable.Name);

			ViewHandle resultHandle;

			// When the external query failed, its result cannot be transformed, so an empty table
			// with the expected columns is built and carries the error, instead of throwing.
			if (externalHierarchyView != null && externalHierarchyView.Error != null) {
				// create a dummy table since we cant transform the other view handle
				resultHandle = new ViewHandle(
					CxxCreateViewResult.CreateEmptyTable(session, hierarchyViewExpressionTypeChecked.ViewColumnNames, hierarchyViewExpressionTypeChecked.ColumnProperties, hierarchyViewExpressionTypeChecked.ColumnOrigins),
					session,
					globalMethodRegistry,
					externalHierarchyView.Error);
			} else {
				resultHandle = new ViewHandle(
					CxxCreateViewResult.Create(hierarchyViewExpressionTypeChecked, tableMetadata, session, false),
					session,
					globalMethodRegistry);
			}

			// The collection always holds the hierarchy view at index 0; HierarchyTable and
			// CreateMainTable read index 0 and rely on this order. The external precomputed view,
			// when present, follows at index 1.
			if (externalHierarchyView == null) {
				return new ViewHandleCollection(new ViewHandle[] { resultHandle });
			} else {
				// the views array is ordered so that the main table/query is in result[0].
				return new ViewHandleCollection(new ViewHandle[] { resultHandle, externalHierarchyView });
			}
		}

		private static QuerySourceFromSubQuery CreateViewFromExternalQuery(String viewName, DataManager dataManager, QualifiedTypeCheckContext typeCheckContext, Query query, IDictionary<String, String> logContext, String mainTableName, out ViewHandle viewHandle) {
			var internalViewExpression = CreateViewExpressionParsed.Create(
				"CREATE VIEW " +
				Elteno.Dxp.Data.Expressions.ExpressionUtilities.EscapeIdentifier(viewName) +
				" AS " +
				query.GetQuery());
			CreateViewExpressionTypeChecked internalViewExpressionTypechecked =
				internalViewExpression.CreateTypecheckedExpression(typeCheckContext, mainTableName);
			viewHandle =
				ExternalQueryExecutionUtilities.ExecuteQuery(dataManager, internalViewExpressionTypechecked, logContext);
			var mainViewQuerySource = new QuerySourceFromViewHandle(viewHandle.ViewResult, typeCheckContext.GlobalMethodRegistry, typeCheckContext.PropertyRegistry, typeCheckContext.Session);
			var queryBldr = QueryBuilder.CreateNonAggregated(Guid.NewGuid().ToString(), mainViewQuerySource);
			queryBldr.PropagateAllSourceColumns();
			return new QuerySourceFromSubQuery(queryBldr.Build());
		}

		internal static ViewHandle CreateMainTable(HierarchyColumnProducer producer, ViewHandleCollection hierarchyTables) {
			var session = producer.Context.GetService<CxxSession>();
			var dataManager = producer.Context.GetService<DataManager>();
			var sourceTable = producer.Context.GetAncestor<DataTable>();
			var propertyRegistry = dataManager.Properties;
			var globalMethodRegistry = producer.Context.GetService<GlobalMethodRegistry>();
			var dataColumn = producer.Context.GetAncestor<DataColumn>();
			var expression = producer.ParsedExpression;

			// Same single retry as CreateHierarchyTable: on an expression error the levels are
			// replaced by all-node placeholders and the build is attempted once more.
			try {
				return CreateMainTableImpl(session, sourceTable, propertyRegistry, globalMethodRegistry, dataColumn, hierarchyTables[0], expression);
			} catch (ExpressionException) {
				expression = producer.FixIncorrectTypecheckedExpression(expression);
				return CreateMainTableImpl(session, sourceTable, propertyRegistry, globalMethodRegistry, dataColumn, hierarchyTables[0], expression);
			}
		}

		private static ViewHandle CreateMainTableImpl(CxxSession session, DataTable sourceTable, DataPropertyRegistry propertyRegistry, GlobalMethodRegistry globalMethodRegistry, DataColumn dataColumn, ViewHandle hierarchyTable, HierarchyExpressionParsed parsedHierarchyExpression) {

			String axisName = dataColumn.Name;

			// For an external source the main table holds no rows. Only the schema is built: a row
			// id column, then one column per hierarchy view column, named with the axis name plus
			// an underscore as a prefix.
			if (sourceTable.IsExternal) {
				// we need to handle the external case differently, since the main table is empty
				// whole tables has been hoisted for bringing the view to the client, now we need to dissect it again.
				var properties = new ImmutableListBuilder<ImmutableDataColumnProperties>();
				var columnOrigins = new ImmutableListBuilder<ColumnOrigin>();
				var columnNames = new ImmutableListBuilder<string>();

				columnNames.Add("__RowId__");
				properties.Add(DataType.Integer.DefaultProperties);
				columnOrigins.Add(ColumnOrigin.RowIndex);

				for (int i = 0; i < hierarchyTable.ViewResult.ColumnNames.Count; i++) {
					properties.Add(hierarchyTable.ViewResult.Properties[i]);
					columnNames.Add(axisName + "_" + hierarchyTable.ViewResult.ColumnNames[i]);
					columnOrigins.Add(hierarchyTable.ViewResult.ColumnOrigins[i]);
				}
				return new ViewHandle(CxxCreateViewResult.CreateEmptyTable(session, columnNames.Build(), properties.Build(), columnOrigins.Build()), session, globalMethodRegistry);
			} else {
				// Since column mapping is rewritten to deal with name clashes, there can no longer be any name-clash issues between the source, hierarchy and main table.
				// The validation context is now used for verifying that the flattening of the hierarchy table result is correct.
				var validationcontext = new QualifiedTypeCheckContext(globalMethodRegistry, propertyRegistry, session);
				validationcontext.Add(sourceTable);
				validationcontext.Add(hierarchyTable.ViewResult);

				QuerySource mainQuerySource = new QuerySourceFromTable(sourceTable, validationcontext);

				// The row id name is made unique against the source columns so it cannot clash
				// with a real column. The ordering below still sorts by the literal "__RowId__".
				string uniqueRowIdName = sourceTable.Columns.CreateUniqueName("__RowId__");
				var hierarchyWithRowIdQuery = QueryBuilder.CreateNonAggregated("WithRowID", mainQuerySource);
				hierarchyWithRowIdQuery.AddRowIdColumn(uniqueRowIdName);
				hierarchyWithRowIdQuery.AddCategoricalLevel(axisName, parsedHierarchyExpression);
				QuerySourceFromSubQuery hierarchyWithRowIdQuerySource = new QuerySourceFromSubQuery(hierarchyWithRowIdQuery.Build());

				var hierarchyTableQuerySource = new QuerySourceFromViewHandle(hierarchyTable.ViewResult, globalMethodRegistry, propertyRegistry, session);

				// Joins each source row to its node in the hierarchy table. The empty array sized
				// to the level count means no level gets a rewritten key expression here.
				var re_joined = PlotDataQueryGenerator.AddHierarchyIndex(
				hierarchyWithRowIdQuerySource,
				axisName,
				parsedHierarchyExpression,
				new ColumnExpressionParsed[parsedHierarchyExpression.LevelExpressions.Count],
				hierarchyTableQuerySource,
				addLeafNodeIndexes: false,
				addMinMax: false,
				caseInsensitiveCollation: sourceTable.Capabilites.HasCaseInsensitiveCollation);
				var orderedAndReJoinedHierarchyQuery = QueryBuilder.CreateNonAggregated("Sorted", re_joined);
				orderedAndReJoinedHierarchyQuery.PropagateAllSourceColumns();
				// Sorting by row id keeps the main table rows in the same order as the source
				// table rows.
				orderedAndReJoinedHierarchyQuery.AddOrderBySpecification("__RowId__", SortOrder.Ascending);
				var query = orderedAndReJoinedHierarchyQuery.Build();


				StringBuilder qb = new StringBuilder();
				qb.Append("CREATE VIEW ");
				qb.Append(ExpressionUtilities.EscapeIdentifier(axisName));
				qb.Append(" AS ");
				qb.Append(query.GetQuery());
				CreateViewExpressionParsed viewExpression = CreateViewExpressionParsed.Create(qb.ToString());
				CreateViewExpressionTypeChecked viewExpressionTypechecked = viewExpression.CreateTypecheckedExpression(validationcontext, sourceTable.Name);
				MetadataBuilder builder = new MetadataBuilder(propertyRegistry);
				builder.Add(sourceTable, true);
				builder.Add(session, globalMethodRegistry, hierarchyTable.ViewResult);

				return new ViewHandle(CxxCreateViewResult.Create(viewExpressionTypechecked, builder.Build(), session, false), session, globalMethodRegistry);
			}
		}

		/// <summary>
		/// Consumes the result handed in by SetInitialResults exactly once; clearing the field
		/// first means every later recompute builds the hierarchy table from the current expression
		/// instead of reusing stale views.
		/// </summary>
		private static ViewHandleCollection HierarchyTableCompute_(Elteno.Dxp.Framework.DocumentModel.DocumentNode node) {
			var self = (HierarchyColumnProducer)node;

			if (self.initialHierarchyTable != null) {
				ViewHandleCollection initialHierarchyTable = self.initialHierarchyTable;
				self.initialHierarchyTable = null;
				return initialHierarchyTable;
			}

			return CreateHierarchyTable(self);
		}

		/// <summary>
		/// Sets the initial results of the compute methods. This is used mainly while loading the hierarchy producer from a data pool.
		/// </summary>
		/// <param name="hierarchyTable">The result for the hierarchy table.</param>
		/// <param name="mainTable">The result for the main table.</param>
		/// <remarks>Sets the results that will be used by the compute methods the next time they are called. The results will not be used for any
		/// future calls to the methods.</remarks>
		internal void SetInitialResults(ViewHandleCollection hierarchyTable, ViewHandle mainTable) {
			// These fields are read and cleared by the compute methods, so they must be set before
			// the runtime properties are first evaluated for the preset values to be used.
			this.initialHierarchyTable = hierarchyTable;
			this.initialMainTable = mainTable;
		}

		private static readonly StatelessPropertyComputer<ViewHandle> MainTableCompute = new StatelessPropertyComputer<ViewHandle>(MainTableCompute_);

		private static ViewHandle MainTableCompute_(DocumentNode node) {
			var self = (HierarchyColumnProducer)node;

			// Same one-shot rule as the hierarchy table: a main table handed in by
			// SetInitialResults is returned once, then the field is cleared so later triggers
			// rebuild from the hierarchy table.
			if (self.initialMainTable != null) {
				ViewHandle initialMainTable = self.initialMainTable;
				self.initialMainTable = null;
				return initialMainTable;
			}
			// The main table is built from the hierarchy table's views, so reading
			// hierarchyTable.Value here makes the hierarchy table compute first when it is
			// invalid.
			return CreateMainTable(self, self.hierarchyTable.Value);
		}

		private static readonly StatelessDependencyDeclarer TableTrigger = new StatelessDependencyDeclarer(TableTrigger_);

		static Trigger TableTrigger_(DocumentNode node) {
			var self = (HierarchyColumnProducer)node;

			var expressionTrigger = self.GetExpressionTrigger();
			// Column Table
			var sourceTableRowCountTrigger = Trigger.CreateMutablePropertyTrigger<DataTable>(self, PrivatePropertyNames.SourceTable, DataTable.PropertyNames.RowCount);
			var mapperPropertiesTrigger = Trigger.CreatePropertyTrigger(self.Mapper, NameMapper.PropertyNames.Items);
			var mapperReferencesTrigger = Trigger.CreateSubTreeTrigger(self.Mapper, typeof(MapperReference),
				MapperReference.PropertyNames.Reference,
				MapperReference.PropertyNames.Values,
				MapperReference.PropertyNames.Properties);

			//  If row count of source changes, mapping of schemes might change.
			return Trigger.CreateCompositeTrigger(
				expressionTrigger,
				mapperPropertiesTrigger,
				mapperReferencesTrigger,
				sourceTableRowCountTrigger
			);
		}

		private void ColumnNamesHasChanged() {
			// The expression is normalized by setting its pretty printed form only when it has no
			// preprocessor entities. With preprocessor values present, the expression is left as
			// it is.
			if(!expressionTexts.IsPreprocessorEntitiesPresent) { // if there are no preprocessor values then there should be no changes to the result.
				SetExpression(Expression);
			}
		}

		/// <summary>
		/// Builds "Create nested Hierarchy &lt;column&gt;" with one all-node string literal per
		/// original level, aliased Level_0, Level_1 and so on. Three levels, for example, give
		/// three literals separated by ", ". The level count is kept while the level expressions
		/// that failed type checking are dropped.
		/// </summary>
		private HierarchyExpressionParsed FixIncorrectTypecheckedExpression(HierarchyExpressionParsed parsedHierarchyExpression) {
			// We want to generate a hierarchy that resembles what would be generated for:
			// Hierarchy([<customExpr>])
			StringBuilder hierarchyExpression = new StringBuilder();
			hierarchyExpression.Append("Create nested Hierarchy ");
			Elteno.Dxp.Data.Computations.Internals.Utilities.AppendIdentifier(hierarchyExpression, this.Context.GetAncestor<DataColumn>().Name);
			string separator = String.Empty;
			for (int i = 0; i < parsedHierarchyExpression.LevelExpressions.Count; i++) {
				hierarchyExpression.Append(separator);
				separator = ", ";
				//drop unknown expression and only add AllNode as invalid column
				hierarchyExpression.Append(ExpressionUtilities.EscapeStringLiteral(Resources.Hierarchy_AllNode));
				hierarchyExpression.Append(" AS ");
				Elteno.Dxp.Data.Computations.Internals.Utilities.AppendIdentifier(hierarchyExpression, "Level_" + i.ToString());

			}
			parsedHierarchyExpression = HierarchyExpressionParsed.Create(hierarchyExpression.ToString());
			return parsedHierarchyExpression;
		}

		/// <summary>
		/// Clears the mapper and rebuilds it from the parsed expression inside a transaction, so
		/// that observers never see the mapper half rebuilt.
		/// </summary>
		private void RebuildNameMapper() {
			InternalTransaction(() => {
				mapper.Clear();
				mapper.Build(ParsedExpression, SourceTable);
			});
		}

		#endregion Runtime Property Computers + Triggers

		#endregion Methods

		[Immutable]
		private class HierarchyResult {

			private readonly IDataColumn column;
			private readonly ValidationResult validationResult;

			public HierarchyResult(IDataColumn column, ValidationResult validationResult) {
				this.column = column;
				this.validationResult = validationResult;
			}

			public IDataColumn Column {
				get { return column; }
			}

			public ValidationResult ValidationResult {
				get { return validationResult; }
			}
		}

		private void InitRuntimeProperties(out RuntimeProperty<HierarchyResult> column, out RuntimeProperty<ViewHandleCollection> hierarchyTable, out RuntimeProperty<ViewHandle> mainTable) {

			// The hierarchy table and main table share TableTrigger, so both become invalid
			// together.
			CreateRuntimeProperty(DataColumnProducer.PropertyNames.Columns, out column, ColumnsTrigger, ColumnsCompute);
			CreateRuntimeProperty(PrivatePropertyNames.HierarchyTable, out hierarchyTable, TableTrigger, HierarchyTableCompute);
			CreateRuntimeProperty(PrivatePropertyNames.MainTable, out mainTable, TableTrigger, MainTableCompute);
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames {

			protected PrivatePropertyNames() { }

			public static readonly PropertyName ExpressionTexts = CreatePropertyName("ExpressionTexts");
			public static readonly PropertyName HierarchyTable = CreatePropertyName("HierarchyTable");
			public static readonly PropertyName MainTable = CreatePropertyName("MainTable");
			public static readonly PropertyName Mapper = CreatePropertyName("Mapper");
			public static readonly PropertyName Name = CreatePropertyName("Name");
			public static readonly PropertyName PreProcessorChanged = CreatePropertyName("PreProcessorChanged");
			public static readonly PropertyName SourceTable = CreatePropertyName("SourceTable");
			public static readonly PropertyName ExpressionNamesChanged = CreatePropertyName("ExpressionNamesChanged");
		}

		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(HierarchyColumnProducer));
	}
}
