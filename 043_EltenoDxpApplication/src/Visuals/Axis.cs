using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Data.Hierarchies;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.Styles;
using ColumnOrigin = Elteno.Dxp.Data.ColumnOrigin;
using Elteno.Dxp.Internal.Utilities.Collections;
using Cxx = Elteno.Dxp.Data.Cxx;
using NestingMode = Elteno.Dxp.Data.NestingMode;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Application.Visuals.Styles;


namespace Elteno.Dxp.Application.Visuals {

	/// <summary>
	/// Defines an Axis.
	/// </summary>
	[Serializable]
	[PersistenceVersion(18, 0)]
	[ApiVersion("2.0")]
    [StateAwareSerialization]
	public abstract class Axis: DocumentNode, IDataAxis, INodeContext, IAxisConfigureService, IRuleFormatter, IDefinesImplicitDataProperties {

		#region PropertyNames

		/// <summary>
		/// Defines property names corresponding to the values of <see cref="Axis"/>'s persisted properties. 
        /// These names are stable across releases, typically for back-end use and are intended to be used in CData.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames {

			[ApiVersion("2.0")]
			public static readonly PropertyName Expression = CreatePropertyName("Expression");
			[ApiVersion("2.0")]
			public static readonly PropertyName AxisMode = CreatePropertyName("AxisMode");
			[ApiVersion("2.0")]
			public static readonly PropertyName ShowAllCategories = CreatePropertyName("ShowAllCategories");
			[ApiVersion("2.0")]
			public static readonly PropertyName Binding = CreatePropertyName("Binding");
			/// <summary>
			/// Unlike its siblings this name is a FontPropertyName bound to FontCategory.AxisTitle;
			/// TitleFontInfo, the deserialization constructor and GetObjectData all cast it back to
			/// FontPropertyName, so it must keep that type.
			/// </summary>
			[ApiVersion("3.0.0")]
			public static readonly PropertyName TitleFont = new FontPropertyName("TitleFont", FontCategory.AxisTitle);

			[ApiVersion("3.3.0")]
			public static readonly PropertyName CategoryMode = CreatePropertyName("CategoryMode");

			[ApiVersion( "5.5.0" )]
			public static readonly PropertyName EvaluationMode = CreatePropertyName( "EvaluationMode" );

            /// <summary>
            /// Most internal names below key the runtime properties and event relays registered in
            /// InitRuntimeProperties; GroupingEquivalentChanged instead names a stored boolean that
            /// UpdateKeptExpression flips.
            /// </summary>
            internal static readonly PropertyName ExpressionText = CreatePropertyName("ExpressionText");
            internal static readonly PropertyName NestingMode = CreatePropertyName("NestingMode");
            internal static readonly PropertyName DataConfiguration = CreatePropertyName("DataConfiguration");
            internal static readonly PropertyName Column = CreatePropertyName("Column");
            internal static readonly PropertyName FeatureMapDefinition = CreatePropertyName("FeatureMapDefinition");
            internal static readonly PropertyName FeatureMap = CreatePropertyName("FeatureMap");
            internal static readonly PropertyName RawRowMapper = CreatePropertyName("RawRowMapper");
            internal static readonly PropertyName RowMapper = CreatePropertyName("RowMapper");
            internal static readonly PropertyName IsParameterized = CreatePropertyName("IsParameterized");
            internal static readonly PropertyName PlotExpression = CreatePropertyName("PlotExpression");
		    internal static readonly PropertyName PartialTypeCheckedTrigger = CreatePropertyName("PartialTypeCheckedTrigger");
            internal static readonly PropertyName GroupingEquivalentChanged = CreatePropertyName("GroupingEquivalentChanged");

        }

		/// <summary>
		/// Derives from PropertyNames so the public names are reachable here as well, and adds
		/// names for the read-only state, the two invariant keepers (UpdateExpression and
		/// UpdateNameMapper) and NameMapper, which is only read from older streams by the
		/// deserialization constructor and never written.
		/// </summary>
		private abstract class PrivatePropertyNames : PropertyNames {
            public static readonly PropertyName Name = CreatePropertyName("Name");
            public static readonly PropertyName Configuration = CreatePropertyName("Configuration");
            public static readonly PropertyName NameMapper = CreatePropertyName("NameMapper");
            public static readonly PropertyName QualifiedNameMapper = CreatePropertyName("QualifiedNameMapper");
            public static readonly PropertyName ExpressionTexts = CreatePropertyName("ExpressionTexts");
            public static readonly PropertyName ColumnImpl = CreatePropertyName("ColumnImpl");
            public static readonly PropertyName PlotExpressionTypeChecked = CreatePropertyName("PlotExpressionTypeChecked");
            public static readonly PropertyName UpdateExpression = CreatePropertyName("UpdateExpression");
            public static readonly PropertyName UpdateNameMapper = CreatePropertyName("UpdateNameMapper");
            /// <summary>
            /// Names the stored copy of the last plot expression string seen by
            /// UpdateKeptExpression.
            /// </summary>
            internal static readonly PropertyName KeptOldExpression = CreatePropertyName("KeptOldExpression");
		}
		#endregion

		/// <summary>
		/// Key under which PlotDataModel stores this axis's column, hierarchy, error and feature
		/// map, and the middle part of every implicit property name such as
		/// Axis.&lt;Name&gt;.Expression.
		/// </summary>
		private readonly string name;
		private readonly AxisConfiguration configuration;
		/// <summary>
		/// Maps qualified names used in the expression to data table references; cleared and
		/// refilled by UpdateNameMapper and consulted by UpdateExpressions to rewrite renamed
		/// references.
		/// </summary>
		private readonly QualifiedNameMapper qualifiedNameMapper;
		/// <summary>
		/// Holds the raw input expression and its preprocessed form; Expression returns
		/// InputExpression and SetExpression is the only writer in this class.
		/// </summary>
		private readonly PreprocessorNode expressionTexts;

		/// <summary>
		/// Persisted, undoable settings; the runtime properties below are recreated on every
		/// construction and never serialized.
		/// </summary>
		private readonly UndoableProperty<CategoryMode> categoryMode;
		private readonly UndoableProperty<AxisBinding> binding;
		private readonly UndoableProperty<AxisEvaluationMode> evaluationMode;
		[NonSerialized]
		private readonly RuntimeProperty<FeatureMapDefinition> featureMapDefinition;
		[NonSerialized]
		private readonly RuntimeProperty<INumericRowMapper> rawRowMapper;
		[NonSerialized]
		private readonly RuntimeProperty<AxisMode> axisMode;
		[NonSerialized]
		private readonly RuntimeProperty<PlotExpressionNestingMode> nestingMode;
		[NonSerialized]
		private readonly RuntimeProperty<INumericRowMapper> rowMapper;
		[NonSerialized]
		private readonly RuntimeProperty<bool> isParameterized;
		[NonSerialized]
		private readonly RuntimeProperty<IDataColumn> column;
		[NonSerialized]
		private readonly RuntimeProperty<FeatureMap> featureMap;

		[NonSerialized]
		private readonly RuntimeProperty<PlotExpressionParsed> plotExpression;
		/// <summary>
		/// Either the type-checked expression or the exception that type checking produced, so
		/// readers test TryGetExpression or IsValid instead of catching.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<ExpressionOrException<PlotExpressionTypeChecked, ExpressionException>> plotExpressionTypeChecked;

        /// <summary>
        /// Previous expression string, compared with the new one on each Expression change to
        /// decide whether grouping stayed equivalent; null only between deserialization of an older
        /// stream and its post-deserialization callback.
        /// </summary>
        private readonly UndoableProperty<string> keptOldExpression;

		/// <summary>
		/// Only its changes matter: UpdateKeptExpression negates it so that anything watching this
		/// property is notified, whatever the current value.
		/// </summary>
		private readonly UndoableProperty<bool> groupingEquivalentChanged;

		/// <summary>
		/// Subclasses return null for a mode they do not support; AxisMode_Compute, the AxisMode
		/// setter, InitFrom and expression validation all branch on that null.
		/// </summary>
		[Protected]
		internal abstract IContinuousAxis GetContinuousAxis();
		[Protected]
		internal abstract ICategoricalAxis GetCategoricalAxis();

		/// <summary>
		/// Both arguments must be non-null. The default expression text is "&lt;&gt;" when the
		/// configuration prefers categorical mode and "" otherwise, the two values
		/// IsEmptyExpression treats as empty; the kept old expression starts at the same text so
		/// the first change has something to compare with.
		/// </summary>
		internal Axis(string name, AxisConfiguration configuration) {
			Robustness.ValidateArgumentNotNull("name", name);
			Robustness.ValidateArgumentNotNull("configuration", configuration);

			CreateReadOnlyProperty(PrivatePropertyNames.Name, name, out this.name);
			CreateReadOnlyProperty(PrivatePropertyNames.Configuration, configuration, out this.configuration);
			CreateReadOnlyProperty(PrivatePropertyNames.QualifiedNameMapper, new QualifiedNameMapper(), out qualifiedNameMapper);
			var expressionText = configuration.PreferredAxisMode == AxisMode.Categorical ? "<>" : "";
			CreateReadOnlyProperty(PrivatePropertyNames.ExpressionTexts, new PreprocessorNode(expressionText), out expressionTexts);
			
			CreateProperty(PropertyNames.CategoryMode, out categoryMode, configuration.PreferredCategoryMode);
			CreateProperty(PropertyNames.Binding, out binding, null);
			CreateProperty( PropertyNames.EvaluationMode, out evaluationMode, AxisEvaluationMode.AllData );
            CreateProperty(PrivatePropertyNames.KeptOldExpression, out keptOldExpression, expressionText);
			CreateProperty( PropertyNames.GroupingEquivalentChanged, out groupingEquivalentChanged, false );

            // The deserialization constructor makes the same call, so new and loaded axes get
            // identical runtime wiring.
            InitRuntimeProperties(out column, out axisMode, out nestingMode, out featureMapDefinition, out rawRowMapper, out rowMapper, out isParameterized, out plotExpression, out plotExpressionTypeChecked, out featureMap);
		}

        /// <summary>
        /// Pairs each runtime property with the trigger that invalidates it and the function that
        /// recomputes it, forming the chain expression text, then PlotExpression, then AxisMode and
        /// NestingMode, then RawRowMapper, then RowMapper. Event relays hold no value; they make
        /// the given trigger observable under an axis property name, so listeners can watch for
        /// example Axis.Expression or Axis.Column without knowing about the PreprocessorNode or the
        /// data model.
        /// </summary>
        private void InitRuntimeProperties(out RuntimeProperty<IDataColumn> column, out RuntimeProperty<AxisMode> axisMode, out RuntimeProperty<PlotExpressionNestingMode> nestingMode, out RuntimeProperty<FeatureMapDefinition> featureMapDefinition, out RuntimeProperty<INumericRowMapper> rawRowMapper, out RuntimeProperty<INumericRowMapper> rowMapper, out RuntimeProperty<bool> isParameterized, out RuntimeProperty<PlotExpressionParsed> plotExpression, out RuntimeProperty<ExpressionOrException<PlotExpressionTypeChecked, ExpressionException>> plotExpressionTypeChecked, out RuntimeProperty<FeatureMap> featureMap) {
			CreateEventRelay(PropertyNames.PartialTypeCheckedTrigger, PartialTypeCheckedTrigger, EventRelayMode.PropagateEventsInAffectedViews);
			CreateEventRelay(PropertyNames.Expression, PreprocessedExpressionTrigger, EventRelayMode.PropagateEventsInAffectedViews);
			CreateEventRelay(PropertyNames.ExpressionText, ExpressionTextTrigger, EventRelayMode.PropagateEventsInAffectedViews);
			CreateEventRelay(PropertyNames.ShowAllCategories, ShowAllCategoriesTrigger, EventRelayMode.PropagateEventsInAffectedViews);
			CreateEventRelay(PropertyNames.Column, Column_Trigger, EventRelayMode.PropagateEventsInAffectedViews);
			CreateRuntimeProperty(PrivatePropertyNames.ColumnImpl, out column, Column_Trigger, Column_Compute);
			// PlotExpression is recomputed when the input text changes or when a MapperReference
			// inside the expression texts changes its values or validity.
			CreateRuntimeProperty(Axis.PropertyNames.PlotExpression, out plotExpression, PlotExpressionTrigger, PlotExpressionCompute);
			CreateRuntimeProperty(PrivatePropertyNames.PlotExpressionTypeChecked, out plotExpressionTypeChecked, PlotExpressionTypeCheckedTrigger, PlotExpressionTypeCheckedCompute);
			CreateRuntimeProperty(Axis.PropertyNames.AxisMode, out axisMode, AxisModeTrigger, AxisMode_Compute);
			CreateRuntimeProperty(Axis.PropertyNames.NestingMode, out nestingMode, NestingMode_Trigger, NestingMode_Compute);
			CreateEventRelay(Axis.PropertyNames.DataConfiguration, DataConfiguration_Trigger, EventRelayMode.PropagateEventsInAffectedViews);
			// Lambdas are used here because these triggers and computes are virtual instance
			// methods, so the subclass overrides are the ones invoked.
			CreateRuntimeProperty(Axis.PropertyNames.FeatureMapDefinition, out featureMapDefinition, thisNode => FeatureMapDefinition_Trigger(thisNode), node => FeatureMapDefinition_Compute(node));
			CreateRuntimeProperty(Axis.PropertyNames.FeatureMap, out featureMap, FeatureMapTrigger, FeatureMapCompute);
			CreateRuntimeProperty(Axis.PropertyNames.RawRowMapper, out rawRowMapper, RawRowMapper_Trigger, node => RawRowMapper_Compute(node));
			CreateRuntimeProperty(Axis.PropertyNames.RowMapper, out rowMapper, thisNode => RowMapper_Trigger(thisNode), node => RowMapper_Compute(node));
			CreateRuntimeProperty(Axis.PropertyNames.IsParameterized, out isParameterized, IsParameterized_Trigger, IsParameterized_Compute);
        }

		/// <summary>
		/// True whenever a PieMarker is an ancestor; it selects PlotDataModel.InnerView in View and
		/// the "InnerAxis." prefix for implicit property names.
		/// </summary>
		internal bool IsInner {
			get {
				return Context.GetAncestor<PieMarker>() != null;
			}
		}
		bool IDataAxis.IsInner {
			get { return IsInner; }
		}

		/// <summary>
		/// Chooses the data model's inner or outer view by IsInner; callers such as HasColumn,
		/// Formatter and TryGetFormattingDataType handle a null result.
		/// </summary>
		[Protected]
		internal DataView2 View {
			get {
                var dm = Context.GetService<PlotDataModel>();
				if (IsInner) {
					return dm.InnerView;
				} else {
					return dm.View;
				}
			}
		}

        /// <summary>
        /// The error is looked up in PlotDataModel by this axis's Name.
        /// </summary>
        internal virtual string ErrorMessage {
            get {
                return Context.GetService<PlotDataModel>().GetError(Name);
            }
        }
        string IDataAxis.ErrorMessage {
            get { return ErrorMessage; }
        }

        /// <summary>
        /// Fires when the preprocessor gains or loses entities or when the parsed plot expression
        /// changes, the two inputs of IsParameterized_Compute.
        /// </summary>
        private static StatelessDependencyDeclarer IsParameterized_Trigger = new StatelessDependencyDeclarer(IsParameterized_Trigger_);
        private static Trigger IsParameterized_Trigger_(DocumentNode node) {
            var that = (Axis) node;
            var preprocessorEntitiesTrigger = Trigger.CreatePropertyTrigger(that.expressionTexts, PreprocessorNode.PropertyNames.IsPreprocessorEntitiesPresent);
            var expressionTrigger =  Trigger.CreatePropertyTrigger(that, PropertyNames.PlotExpression);
            return Trigger.CreateCompositeTrigger(preprocessorEntitiesTrigger, expressionTrigger);
        }

        /// <summary>
        /// An axis counts as parameterized when its text contains preprocessor entities or its
        /// parsed expression carries comments; SetExpression then tolerates parse errors in new
        /// text.
        /// </summary>
        private static StatelessPropertyComputer<bool> IsParameterized_Compute = new StatelessPropertyComputer<bool>(node => {
            var that = (Axis) node;
            return that.expressionTexts.IsPreprocessorEntitiesPresent || that.PlotExpression.Comments.Any();
        });

        /// <summary>
        /// Axis mode depends only on the parsed expression; the sub-axis presence that
        /// AxisMode_Compute also checks is not part of the trigger.
        /// </summary>
        private static StatelessDependencyDeclarer AxisModeTrigger = new StatelessDependencyDeclarer(AxisModeTrigger_);

        private static Trigger AxisModeTrigger_(DocumentNode node) {
			return Trigger.CreatePropertyTrigger((Axis) node, PropertyNames.PlotExpression);
		}

		private static StatelessDependencyDeclarer PlotExpressionTrigger = new StatelessDependencyDeclarer(PlotExpressionTrigger_);
		private static StatelessDependencyDeclarer PreprocessedExpressionTrigger = new StatelessDependencyDeclarer(PreprocessedExpressionTrigger_);
		private static StatelessDependencyDeclarer ExpressionTextTrigger = new StatelessDependencyDeclarer(ExpressionTextTrigger_);

        /// <summary>
        /// Watches the raw input text and any MapperReference values or validity under the
        /// expression texts, the inputs from which PlotExpressionCompute_ parses.
        /// </summary>
        private static Trigger PlotExpressionTrigger_(DocumentNode node) {
			var that = (Axis) node;
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(that.expressionTexts, PreprocessorNode.PropertyNames.Expression),
				Trigger.CreateSubTreeTrigger(that.expressionTexts, typeof(MapperReference), MapperReference.PropertyNames.Values, MapperReference.PropertyNames.IsValid)
				);
		}
        /// <summary>
        /// Relayed as Axis.Expression and also called directly by DeclareInternalEventHandlers to
        /// rebuild the name mapper when the preprocessed text changes.
        /// </summary>
        private static Trigger PreprocessedExpressionTrigger_(DocumentNode node) {
            var that = (Axis)node;
            return Trigger.CreatePropertyTrigger(that.expressionTexts, PreprocessorNode.PropertyNames.PreProcessedExpression);
        }

        private static Trigger ExpressionTextTrigger_(DocumentNode node) {
            var that = (Axis)node;
            return Trigger.CreatePropertyTrigger(that.expressionTexts, PreprocessorNode.PropertyNames.Expression);
        }

        private static StatelessDependencyDeclarer ShowAllCategoriesTrigger = new StatelessDependencyDeclarer(ShowAllCategoriesTrigger_);

        /// <summary>
        /// The obsolete ShowAllCategories value is derived from CategoryMode, so its relay watches
        /// CategoryMode.
        /// </summary>
        private static Trigger ShowAllCategoriesTrigger_(DocumentNode node) {
			return Trigger.CreatePropertyTrigger((Axis) node, PropertyNames.CategoryMode);
		}

		private static StatelessDependencyDeclarer DataConfiguration_Trigger = new StatelessDependencyDeclarer(DataConfiguration_Trigger_);

        /// <summary>
        /// Combines every input that changes what this axis contributes to the plot data
        /// configuration: expression, category and evaluation modes, mapper references attaching,
        /// renaming or retargeting, display value settings of data column references, and data
        /// function references held by the name mapper.
        /// </summary>
        private static Trigger DataConfiguration_Trigger_(DocumentNode node) {
			var that = (Axis) node;
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(that, PropertyNames.Expression, PropertyNames.ShowAllCategories, PropertyNames.EvaluationMode),
				Trigger.CreateSubTreeTrigger(that, typeof(MapperReference), PropertyNames.IsAttached, MapperReference.PropertyNames.IsValid, MapperReference.PropertyNames.Name, MapperReference.PropertyNames.Reference),
				Trigger.CreateSubTreeTrigger(that,typeof(DataColumnReference), DataColumnReference.PropertyNames.DisplayValueSettings, DataColumnReference.PropertyNames.DisplayValueInputColumns),
                Trigger.CreateSubTreeTrigger(that.qualifiedNameMapper, typeof(DataFunctionExpressionNodeReference), MapperReference.PropertyNames.Properties)
			);
		}

        /// <summary>
        /// Registers two invariant keepers and two handlers. UpdateExpressions reruns when a
        /// MapperReference name in the qualified name mapper changes, so renamed columns are
        /// written back into the expression; UpdateNameMapper reruns when the table reference or
        /// the preprocessed expression changes. The getters that call EnsureInvariantHolds rely on
        /// these registrations.
        /// </summary>
        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager) {
			base.DeclareInternalEventHandlers(eventManager);

			eventManager.AddInvariantKeeper(
                UpdateExpressions, 
                PrivatePropertyNames.UpdateExpression,
				Trigger.CreateSubTreeTrigger(qualifiedNameMapper, typeof(MapperReference), MapperReference.PropertyNames.Name)
            );

			// A (node, property) pair locating the data table reference; virtual so a subclass can
			// bind the name mapper to another table source.
			var updateNameMapperTableReference = GetDataTableReferenceProperty();

			eventManager.AddInvariantKeeper(
                UpdateNameMapper, 
                PrivatePropertyNames.UpdateNameMapper,
				Trigger.CreateCompositeTrigger(
					Trigger.CreatePropertyTrigger(updateNameMapperTableReference.Item1, updateNameMapperTableReference.Item2),
                    PreprocessedExpressionTrigger_(this)
				)
			);
			// Rebuilds the name mapper only when it reports itself broken, on column attach,
			// detach or rename in the referenced table, or when any data property attaches or
			// detaches.
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView, 
                (changedNode, propertyName) => { if (qualifiedNameMapper.IsBroken) UpdateNameMapper(); },
				Trigger.CreateMutablePropertyTrigger<DataTable>(updateNameMapperTableReference.Item1, updateNameMapperTableReference.Item2, UpdateNameMapperTableReferenceTrigger), 
				Trigger.CreateSubTreeTrigger(Context.GetService<DataManager>().Properties, typeof(Elteno.Dxp.Data.DataProperty), DocumentNode.PropertyNames.IsAttached)
			);

            // Runs UpdateKeptExpression after each change of the relayed Axis.Expression property.
            eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView,
                UpdateKeptExpression,
                Trigger.CreatePropertyTrigger(this, PropertyNames.Expression)
            );
		}

        internal virtual ValueTuple<DocumentNode, PropertyName> GetDataTableReferenceProperty() {
            return new ValueTuple<DocumentNode, PropertyName>(Context.GetService<VisualizationData>(), VisualizationData.PropertyNames.DataTableReference);
        }

        /// <summary>
        /// Decides whether a new expression keeps the grouping equivalent to the kept old one and
        /// records the new text. When the kept text is non-null and differs, the grouping counts as
        /// unchanged only if the old text is not a preprocessor input equal to the current input, a
        /// data table exists and GroupMarkedModel.GroupedColumnEquivalent accepts the pair.
        /// Example: kept "[A]", new "[B]", table present and the check returning false leads to the
        /// toggle below; equal texts never toggle.
        /// </summary>
        private void UpdateKeptExpression(DocumentNode changedNode, PropertyName propertyName) {
            var newExpression = PlotExpression;
            var updateDataConfiguration = true;
            if (null != keptOldExpression.Value && !keptOldExpression.Value.Equals(newExpression.ToString())) {
				var manager = Context.GetService<DataManager>();
				var table = DataTable;

				// The old text is reparsed with this axis as preprocessing context so both
				// expressions are compared in the same terms.
				var oldExpression = PlotExpressionParsed.Create(keptOldExpression.Value, this);

				// We should not fully update On an Ordered Axis when just it's Preprocessor Expression changes
				// but merely set that compare the old expression to the new when a change is made elsewhere
				// This is because we cannot do expression replacement on the Ordered Axis, and a Replace would
				// "lose" a user defined new expression.
				// This means that the saved keptOldExpression expression will use a variable set earlier
				// to represent the new expression and not the preprocessor expression as it otherwise would.
				updateDataConfiguration = !(oldExpression.IsPreprocessorEntitiesUsed 
										&& keptOldExpression.Value.Equals(expressionTexts.InputExpression)) 
										&& table != null 
									    && GroupMarkedModel.GroupedColumnEquivalent(newExpression, oldExpression, manager, table);
            }
            // Stored on every call, so the next change is compared against this expression.
            keptOldExpression.Value = newExpression.ToString();

			// When the expression is changed and the axis is a group by axis we need to calculate the flood fill,
			// by updating this property we invalidate the flood fill trigger
			if( !updateDataConfiguration ) {
				groupingEquivalentChanged.Value = !groupingEquivalentChanged.Value;
			}
		}

        private static ReferenceTriggerDeclarer<DataTable> UpdateNameMapperTableReferenceTrigger = new ReferenceTriggerDeclarer<DataTable>(UpdateNameMapperTableReferenceTrigger_);

        /// <summary>
        /// Fires when a DataColumn of the referenced table attaches, detaches or is renamed.
        /// </summary>
        private static Trigger UpdateNameMapperTableReferenceTrigger_(DataTable table) {
            return Trigger.CreateSubTreeTrigger(table.Columns, typeof(DataColumn), DocumentNode.PropertyNames.IsAttached, DataColumn.PropertyNames.Name);
        }

        /// <summary>
        /// Composite of the PlotDataModel build trigger and, only under a Visualization, the
        /// referenced table's row count and changes to its columns' implementation column or
        /// hierarchy; without a Visualization the table part is NeverTrigger.
        /// </summary>
        [Protected]
		internal Trigger GetNewViewAddedTrigger() {
		    var tableTrigger = Trigger.NeverTrigger;
		    var viz = Context.GetAncestor<Visualization>();
			if(viz != null) {
				tableTrigger = Trigger.CreateMutablePropertyTrigger<DataTable>(viz.Data, VisualizationData.PropertyNames.DataTableReference,
				                                                         table =>
				                                                         Trigger.CreateCompositeTrigger(Trigger.CreatePropertyTrigger(table, DataTable.PropertyNames.RowCount),
				                                                                                        Trigger.CreateSubTreeTrigger(table, typeof(DataColumn),
				                                                                                                                     DataColumn.PropertyNames.ImplementationColumn,
				                                                               DataColumn.PropertyNames.ImplementationHierarchy)));
			}
			var dataModelTrigger = Context.GetService<PlotDataModel>().BuildTrigger;
			return Trigger.CreateCompositeTrigger(tableTrigger, dataModelTrigger);
		}

        /// <summary>
        /// Acts only when the deserialization constructor recorded the "LoadingPre5.5" item. It
        /// refills the qualified name mapper from the recorded old NameMapper, if any, then
        /// rewrites hierarchy namespaces in the expression against the table. It stops early when
        /// there is no table, or when the input text fails to parse or uses preprocessor entities,
        /// since such text cannot be rewritten.
        /// </summary>
        internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks) {
			base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);

			if (null != compatibilityItems.Get(this, "LoadingPre5.5")) {
				var table = Context.GetAncestor<Visualization>().Data.DataTableReference;
				if(table == null) { return; }

				var compatNameMapper = compatibilityItems.Get(this, "NameMapperPre5.5") as NameMapper;
				if (null != compatNameMapper) {
					qualifiedNameMapper.InitializeFromNameMapper(compatNameMapper, table);
				}

				// Parsed with PreprocessorContext.Empty, so any text depending on preprocessor
				// entities is detected by the check that follows and left untouched.
				var plotExpression = PlotExpressionParsed.Create(expressionTexts.InputExpression, Elteno.Dxp.Data.Expressions.Preprocessing.PreprocessorContext.Empty);
				if (!plotExpression.IsValid || plotExpression.IsPreprocessorEntitiesUsed) {
					return;
				}

				var newExpression = plotExpression.ReplaceHierarchyNamespace(table);
				// Assigning through the Expression setter validates the rewritten text and
				// notifies listeners like any user edit.
				Expression = newExpression.InputString;
			}
		}

		/// <summary>
		/// Read from the IPlotDataConfigurationProvider service rather than computed by this axis.
		/// </summary>
		[Protected]
		internal Trigger DataConfigurationTrigger {
			get {
                return Context.GetService<Elteno.Dxp.Data.Visuals.IPlotDataConfigurationProvider>().DataConfigurationTrigger;
			}
		}

        protected override void OnConfigure() {
			base.OnConfigure();
		}

        /// <summary>
        /// Once configuration completes, the name mapper is rebuilt from the current expression and
        /// table.
        /// </summary>
        protected override void OnConfigured() {
			base.OnConfigured();
			UpdateNameMapper();
		}

        /// <summary>
        /// Invariant keeper for PrivatePropertyNames.UpdateExpression. It only runs the rewrite
        /// when the input and preprocessed texts are identical and the expression parses, so text
        /// containing preprocessor substitutions is never rewritten; names are remapped through the
        /// qualified name mapper under the current table name and written back through the
        /// PlotExpression setter.
        /// </summary>
        private void UpdateExpressions() {
			if (expressionTexts.InputExpression.Equals(expressionTexts.PreProcessedExpression) && PlotExpression.IsValid) {
				var table = DataTable;
				if (table != null) {
					var newName = table.Name;
					PlotExpression = PlotExpression.ReMapPossiblyUnqualifiedNames(qualifiedNameMapper, newName);
				}
			}
		}


		/// <summary>
		/// Invariant keeper for PrivatePropertyNames.UpdateNameMapper, run inside one internal
		/// transaction so clearing and refilling form a single change. The expression is captured
		/// before clearing; the mapper stays empty when there is no data table or the expression
		/// does not parse, otherwise it is filled from the expression qualified with the table
		/// name.
		/// </summary>
		private void UpdateNameMapper() {
			InternalTransaction(() => {
				var notHandled = PlotExpression;
				qualifiedNameMapper.Clear();

				var table = DataTable;
				var manager = Context.GetService<DataManager>();
				if (table != null && notHandled.IsValid) {
					var expr = notHandled.QualifyNames(table.Name);
					qualifiedNameMapper.Add(expr, manager.Tables, table.Name);
				}
			});
		}

		/// <summary>
		/// Gets the name of the axis.
		/// </summary>
		public string Name {
			[ApiVersion("2.0")]
			get {
				return name;
			}
		}

		/// <summary>
		/// Reading first applies any pending name rewrite. Setting rejects null, ignores text equal
		/// to the current input expression, and otherwise validates and stores through
		/// SetExpression, so invalid text throws and leaves the previous expression in place.
		/// </summary>
		public string Expression {
			[ApiVersion("2.0")]
			get {
				EnsureInvariantHolds(PrivatePropertyNames.UpdateExpression);
				return expressionTexts.InputExpression;
			}
			[ApiVersion("2.0")]
			set {
				Robustness.ValidateArgumentNotNull("value", value);
				if (Expression == value) {
					return;
				}

				SetExpression(value);
			}
		}

		/// <summary>
		/// Treats null, "" and "&lt;&gt;" as empty, the default texts used by the constructor and
		/// ClearDataReferences.
		/// </summary>
		internal static bool IsEmptyExpression(string expression) {
			return String.IsNullOrEmpty(expression) || "<>" == expression;
		}

		internal bool IsParameterized {
			get { return isParameterized.Value; }
		}

		internal bool IsBound {
			get { return Binding != null; }
		}

		/// <summary>
		/// Gets or sets the axis mode.
		/// </summary>
		public AxisMode AxisMode {
			[ApiVersion("2.0")]
			get { return axisMode.Value; }
            // Ignores the current mode, throws ArgumentException when the target mode has no
            // sub-axis, and otherwise converts the parsed expression with MakeContinuous or
            // MakeCategorical. The mode itself is never stored: AxisMode_Compute derives it again
            // from the rewritten expression.
            internal set {
				if (AxisMode == value) {
					return;
				}
				
				if ((AxisMode.Categorical == value && null == GetCategoricalAxis()) || (AxisMode.Continuous == value && null == GetContinuousAxis() )) {
					throw new ArgumentException("Invalid axis mode for this axis.", "value");
				}

                PlotExpression = value == AxisMode.Continuous ? PlotExpression.MakeContinuous() : PlotExpression.MakeCategorical();
			}
		}

		/// <summary>
		/// Obsolete, use CategoryMode instead.
		/// </summary>
		[Obsolete("Use CategoryMode instead", false)]
		public bool ShowAllCategories {
			[ApiVersion("2.0")]
			get {
				return CategoryMode == CategoryMode.ShowAll;
			}
			[ApiVersion("2.0")]
			set {
                // Only acts when the requested value differs from the derived one. With
                // CategoryMode at ShowFilteredRange the getter reports false, so setting false
                // changes nothing and the range mode stays.
                if (value != ShowAllCategories) {
					if (value) {
						CategoryMode = CategoryMode.ShowAll;
					}
					else {
						CategoryMode = CategoryMode.ShowFiltered;
					}
				}
			}
		}
		public CategoryMode CategoryMode {
			[ApiVersion( "3.3.0" )]
			get { return categoryMode.Value; }
			[ApiVersion( "3.3.0" )]
			set {
				Robustness.ValidateEnum( "value", typeof( CategoryMode ), value );
				// SupportsCategoryMode is virtual; the base version rejects ShowFilteredRange, so
				// on a plain axis that value fails here.
				Robustness.Validate( SupportsCategoryMode( value ), "Unsupported CategoryMode." );
				categoryMode.Value = value;
			}
		}
		public AxisEvaluationMode EvaluationMode {
			[ApiVersion("5.5.0")]
			get { return evaluationMode.Value; }
			[ApiVersion("5.5.0")]
			set {
				Robustness.ValidateEnum("value", typeof(AxisEvaluationMode), value);
				evaluationMode.Value = value;
			}
		}

		/// <summary>
		/// Gets the axis binding, or null if not found.
		/// </summary>
		public AxisBinding Binding {
			[ApiVersion("2.0")]
			get {
				return binding.Value;
			}
			[ApiVersion("2.0")]
			set {
				binding.Value = value;
			}
		}

		[DoNotUseOutsideAssembly]
		internal ColorRuleType RuleType {
			get { return RuleTypeFromDataType(DataType); }
		}

		/// <summary>
		/// Numeric is tested first, so every numeric type maps to ColorRuleType.Numeric; a non-null
		/// type matching none of the listed ones maps to Multiple and a null type to None.
		/// </summary>
		internal static ColorRuleType RuleTypeFromDataType(DataType type) {
			if (type != null) {
				if (type.IsNumeric) {
                    return ColorRuleType.Numeric;
				} else if (type == DataType.Date) {
                    return ColorRuleType.Date;
				} else if (type == DataType.Time) {
                    return ColorRuleType.Time;
				} else if (type == DataType.DateTime) {
                    return ColorRuleType.DateTime;
				} else if (type == DataType.String) {
                    return ColorRuleType.String;
				} else if (type == DataType.TimeSpan) {
                    return ColorRuleType.TimeSpan;
				} else if (type == DataType.Boolean) {
                    return ColorRuleType.Boolean;
                } else {
                    return ColorRuleType.Multiple;
                }
			} else {
                return ColorRuleType.None;
			}
		}

		internal PlotExpressionNestingMode NestingMode {
			get { return nestingMode.Value; }
		}

		/// <summary>
		/// A one-to-one mapping of the three public modes; any other value throws InvalidOperation.
		/// </summary>
		internal InternalCategoryMode DataCategoryMode {
			get {
                switch (CategoryMode) {
                    case CategoryMode.ShowAll:
                        return InternalCategoryMode.ShowAll;
                    case CategoryMode.ShowFiltered:
                        return InternalCategoryMode.ShowFiltered;
                    case CategoryMode.ShowFilteredRange:
                        return InternalCategoryMode.ShowFilteredRange;
                }
                throw ExceptionHelper.InvalidOperation("Invalid category mode.");
			}
		}

		internal AxisConfiguration Configuration {
			get { return configuration; }
		}

        // Library Internal

		internal IDataAxis DataConfiguration {
			get { return this; }
		}

		/// <summary>
		/// Returns the invalid-expression resource message when the expression texts report
		/// themselves broken, otherwise null.
		/// </summary>
		internal virtual string ConfigurationError {
			get {
                if (expressionTexts.IsBroken) {
                    return Elteno.Dxp.Application.Properties.Resources.ConfigurationError_InvalidExpression;
				} else {
					return null;
				}
			}
		}

        /// <summary>
        /// Brings the plot data model up to date before reading the column; Column_Raw below skips
        /// that update.
        /// </summary>
        internal IDataColumn Column {
			get {
                Context.GetService<PlotDataModel>().Update();
				return column.Value;
			}
		}

		internal IDataColumn Column_Raw {
			get {
				return column.Value;
			}
		}

		/// <summary>
		/// Only checks that a view exists and the parsed expression is non-empty; it does not look
		/// the column up.
		/// </summary>
		internal bool HasColumn {
			get {
				return null != View && !PlotExpression.IsEmpty;
			}
		}

		internal bool HasHierarchy {
			get {
				return null != View && View.ContainsHierarchy(Name);
			}
		}

		internal FeatureMap FeatureMap {
			get {
				return featureMap.Value;
			}
		}

		/// <summary>
		/// Returns null when there is no feature map definition, which is every case unless a
		/// subclass overrides FeatureMapDefinition_Compute.
		/// </summary>
		internal IEnumerable<Feature> GetFeatures() {
			if (FeatureMapDefinition != null) {
				var dm = Context.GetService<PlotDataModel>();
				return dm.GetFeatures(Name);
			} else {
				return null;
			}
		}

		internal INumericRowMapper RawRowMapper {
			get { return rawRowMapper.Value; }
		}

		internal INumericRowMapper RowMapper {
			get { return rowMapper.Value; }
		}

		internal FeatureMapDefinition FeatureMapDefinition {
			get { return featureMapDefinition.Value; }
		}

		internal DataTable DataTable {
			get { return Context.GetService<IHasDataTableReference>().DataTableReference; }
		}

		/// <summary>
		/// Falls back to DataType.Undefined whenever TryComputeDataType fails, for example on an
		/// empty, unparsable or failing-to-type-check continuous expression.
		/// </summary>
		internal DataType DataType {
			get {
                DataType dataType;
				ColumnOrigin origin;
				if (TryComputeDataType(out dataType, out origin)) {
					return dataType;
				}
				return DataType.Undefined;
			}
		}

		internal bool IsNumericAxis {
			get {
				return (AxisMode.Continuous == AxisMode && DataType.IsNumeric);
			}
		}

		/// <summary>
		/// Forces the name-mapper invariant before returning the mapper, so callers see it rebuilt
		/// for the current expression and table.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal QualifiedNameMapper QualifiedNameMapper {
			get {
				EnsureInvariantHolds(PrivatePropertyNames.UpdateNameMapper);
				return qualifiedNameMapper;
			}
		}

		#region TitleFont

		/// <summary>
		/// Gets or sets the axis title font.
		/// </summary>
		[Obsolete("This API will not work on Linux. Please use TitleFontMetadata instead.")]
		public Font TitleFont {
			[ApiVersion("3.0.0")]
			get {
				return TitleFontInternal.ConvertToSystemDrawing();
			}
			[ApiVersion("3.0.0")]
			set {
				TitleFontInternal = value.ConvertToSfFont();
			}
		}

		/// <summary>
		/// Gets or sets the axis title font metadata. The font is platform independent.
		/// </summary>
		public FontMetadata TitleFontMetadata {
			[ApiVersion("12.5.0")]
			get {
				return this.GetFontInfo(PropertyNames.TitleFont, ContainmentModel.AxisTitle).ToMetadata();
			}
			[ApiVersion("12.5.0")]
			set {
				Robustness.ValidateArgumentNotNull("value", value);
				TitleFontInfo = value.ToFontInfo();
			}
		}

		/// <summary>
		/// Round-trips through TitleFontMetadata in both directions, so the metadata property is
		/// the single storage path.
		/// </summary>
		internal SfFont TitleFontInternal {
			get { return TitleFontMetadata.ToFontInfo().ToCachedFont(); }
			set {
				Robustness.ValidateArgumentNotNull("value", value);
				TitleFontMetadata = new FontInfo(value).ToMetadata();
			}
		}

		/// <summary>
		/// The raw nullable stored value; InitFrom copies it from another axis as-is, including
		/// null.
		/// </summary>
		internal FontInfo? TitleFontInfo {
			get {
				return GetNullableProperty<FontInfo>((FontPropertyName)PropertyNames.TitleFont);
			}
			set {
				SetNullableProperty<FontInfo>((FontPropertyName)PropertyNames.TitleFont, value);
			}
		}

		#endregion


		/// <summary>
		/// Composite of the PlotDataModel build trigger and, under a Visualization, changes to any
		/// DataView2 column list in its plot data model.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal Trigger CategoriesTrigger {
			get {
				var viz = Context.GetAncestor<Visualization>();
                
				var buildTrigger = Context.GetService<PlotDataModel>().BuildTrigger;
				var viewTrigger = Trigger.NeverTrigger;

				if (viz != null) {
					viewTrigger = Trigger.CreateSubTreeTrigger(viz.PlotDataModel, typeof(DataView2), DataView2.PropertyNames.Columns);
				}
                return Trigger.CreateCompositeTrigger(viewTrigger, buildTrigger);
			}
		}

		#region IDataAxis Members

		Elteno.Dxp.Data.Expressions.PlotExpressionParsed IDataAxis.PlotExpressionParsed {
			get {
                return PlotExpression;
			}
			set {
                PlotExpression = value;
			}
		}

		Elteno.Dxp.Data.Expressions.ExpressionOrException<Elteno.Dxp.Data.Expressions.PlotExpressionTypeChecked, Elteno.Dxp.Data.Exceptions.ExpressionException> IDataAxis.PlotExpressionTypeChecked {
			get {
                return PlotExpressionTypeChecked;
			}
		}

		/// <summary>
		/// Annotation expressions are not supported here; each call returns a new empty dictionary.
		/// </summary>
		Dictionary<string, AxisExpressionParsed> IDataAxis.AnnotationExpressions {
			get { return new Dictionary<string, AxisExpressionParsed>(); } // Not supported
		}

		AxisMode IDataAxis.AxisMode {
			get { return AxisMode; }
		}

		ICategoricalAxis IDataAxis.Categorical {
			get { return GetCategoricalAxis(); }
		}

		IContinuousAxis IDataAxis.Continuous {
			get { return GetContinuousAxis(); }
		}

		AxisConfiguration IDataAxis.Configuration {
			get { return Configuration; }
		}

		IDataColumn IDataAxis.Column {
			get { return Column; }
		}

		INumericRowMapper IDataAxis.RowMapper {
			get { return RowMapper; }
		}

		string IDataAxis.ConfigurationError {
			get { return ConfigurationError; }
		}

		/// <summary>
		/// Uses the visualization's axis name map when it has an entry for this axis and the raw
		/// name otherwise; it needs a Visualization ancestor, since the result of GetAncestor is
		/// used without a check.
		/// </summary>
		string IDataAxis.DisplayName {
			get {
				var nameMap = Context.GetAncestor<Visualization>().GetAxisNameMap();
				return nameMap.ContainsKey(name) ? nameMap[name] : name;
			}
		}

		/// <summary>
		/// Always null here, so CanReferViaThenExpression and the topological helpers never treat
		/// an Axis as annotating another axis.
		/// </summary>
		string IDataAxis.AnnotatesAxis {
			get { return null; }
		}

		bool IDataAxis.ForceIncludeAsMeasure {
			get { return ForceIncludeAsMeasureCore; }
		}

		AxisEvaluationMode IDataAxis.EvaluationMode {
			get {
				return EvaluationMode;
			}
			set {
				EvaluationMode = value;
			}
		}

		void IDataAxis.EnsureInvariants() {
			EnsureInvariants();
		}

		/// <summary>
		/// Forces the expression keeper before the name-mapper keeper, matching the order in which
		/// renamed references flow from the mapper into the expression.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal void EnsureInvariants() {
			EnsureInvariantHolds(PrivatePropertyNames.UpdateExpression);
			EnsureInvariantHolds(PrivatePropertyNames.UpdateNameMapper);
		}

		/// <summary>
		/// Null when there is no view or the view has no column properties under this axis's name.
		/// </summary>
		internal IDataFormatter Formatter {
			get {
				var view = View;
				if (view == null) {
					return null;
				}
				ColumnOrigin co;
				var p = view.GetColumnProperties(Name, out co);
				if (p == null) {
					return null;
				}
				return p.Formatter;
			}
		}

        /// <summary>
        /// Virtual hooks for subclasses; the base axis is never forced in as a measure and has an
        /// empty forced measure name.
        /// </summary>
        [Protected]
        internal virtual bool ForceIncludeAsMeasureCore {
			get { return false; }
		}

		string IDataAxis.ForcedMeasureName {
			get { return ForcedMeasureNameCore; }
		}

        [Protected]
        internal virtual string ForcedMeasureNameCore {
			get { return string.Empty; }
		}
		#endregion

        /// <summary>
        /// False unless the axis is continuous and its continuous sub-axis's row mapper has a data
        /// column with an implementation column; then the implementation's row values report
        /// whether any rows are invalid. AxisMode_Compute only yields Continuous when
        /// GetContinuousAxis returns non-null, so the call below has a sub-axis to read.
        /// </summary>
        [DoNotUseOutsideAssembly]
		internal bool HasContinuousNullValues {
			get {
				if (AxisMode.Continuous != AxisMode) {
					return false;
				}
				var column = GetContinuousAxis().RowMapper.DataColumn;
				if (null == column) {
					return false;
				}
				var cxxColumn = DataColumn.GetImplementationColumn(column);
				if (null == cxxColumn) {
					return false;
				}
				var rawInternalRowValues = cxxColumn.InternalRowValues;
				return rawInternalRowValues.HasInvalidRows;
			}
		}

		/// <summary>
		/// ORs this axis's own configuration result with that of any IAxisConfigureService found
		/// through the base lookup; calling base.GetService skips this class's override, which
		/// would hand back this axis itself.
		/// </summary>
		bool IAxisConfigureService.ConfigureAxis(Visualization plot, PlotHeuristics heuristics) {
			var result = this.OnConfigureAxis(plot, heuristics);
			var configureService = (IAxisConfigureService) base.GetService(typeof(IAxisConfigureService));
			if (configureService != null) {
				result |= configureService.ConfigureAxis(plot, heuristics);
			}
			return result;
		}

		/// <summary>
		/// Copies expression, mode, category mode, title font and evaluation mode from another
		/// axis. It returns false with no changes when the source text does not parse in this
		/// axis's context or needs a mode this axis lacks. Axes without a categorical sub-axis take
		/// the expression through PlotHeuristics.ChangeAxisExpressions; others set it directly and
		/// fall back to the heuristics on ExpressionParseException.
		/// </summary>
		internal virtual bool InitFrom(Axis sourceAxis) {
			var sourceExpression = PlotExpressionParsed.Create(sourceAxis.Expression, this);
			if (!sourceExpression.IsValid) {
				return false;
			}
			if (sourceExpression.IsContinuous && GetContinuousAxis() == null) {
				return false;
			}
			if (!sourceExpression.IsContinuous && GetCategoricalAxis() == null) {
				return false;
			}
			if (GetCategoricalAxis() == null) {
				if (!sourceAxis.PlotExpression.IsValid) {
					return false;
				}
				PlotHeuristics.ChangeAxisExpressions(this, sourceAxis.PlotExpression, sourceAxis.AxisMode, -1, -1);
			} else {
				try {
					PlotExpression = sourceAxis.PlotExpression;
					AxisMode = sourceAxis.AxisMode;
				} catch (ExpressionParseException) {
					PlotHeuristics.ChangeAxisExpressions(this, sourceAxis.PlotExpression, sourceAxis.AxisMode, -1, -1);
				}
			}
			// Category mode is copied only when this axis supports it, so a ShowFilteredRange
			// source leaves a base axis at its current mode.
			if (SupportsCategoryMode(sourceAxis.CategoryMode)) {
                CategoryMode = sourceAxis.CategoryMode;
            }
			TitleFontInfo = sourceAxis.TitleFontInfo;
			EvaluationMode = sourceAxis.EvaluationMode;
            return true;
        }

        [Protected]
        internal virtual bool OnConfigureAxis(Visualization plot, PlotHeuristics heuristics) {
			return false;
		}

        /// <summary>
        /// Child node for continuous mode; it has no persisted state of its own and reads
        /// everything else from the enclosing Axis.
        /// </summary>
        [Serializable]
        [PersistenceVersion(2,10)]
        [ApiVersion( "2.0" )]
        public class ContinuousAxis: DocumentNode, IContinuousAxis {

			#region PropertyNames

			/// <summary>
			/// Defines property names corresponding to the values of <see cref="ContinuousAxis"/>'s persisted properties.
            /// These names are stable across releases, typically for back-end use and are intended to be used in CData.
			/// </summary>
			[ApiVersion( "2.0" )]
			public new abstract class PropertyNames: DocumentNode.PropertyNames {
				internal static readonly PropertyName ActiveRange = CreatePropertyName("ActiveRange");
			}

			#endregion

			// Transient
			[NonSerialized]
			private readonly RuntimeProperty<ImmutableList<Range>> activeRange;

            /// <summary>
            /// The configuration is checked for null only; the runtime property is wired the same
            /// way by the deserialization constructor.
            /// </summary>
            internal ContinuousAxis(AxisConfiguration configuration) {
				Robustness.ValidateArgumentNotNull("configuration", configuration);
                InitRuntimeProperties(out activeRange);
            }

            private void InitRuntimeProperties(out RuntimeProperty<ImmutableList<Range>> activeRange) {
				CreateRuntimeProperty(PropertyNames.ActiveRange, out activeRange, ActiveRange_Trigger, ActiveRange_Compute);
			}

            /// <summary>
            /// Produces a list whose slot 0 is the overall range and slot i+1 the range of feature
            /// i. With multiple scalings and a feature map, it collects a force-positive flag per
            /// feature, asks the provider for per-feature ranges and fills slot 0 with their union;
            /// with FeatureCount 2 the list has 3 entries. Otherwise the provider's list, requested
            /// with the single flag GetForcePositive(-1), is used as-is.
            /// </summary>
            private static StatelessPropertyComputer<ImmutableList<Range>> ActiveRange_Compute = new StatelessPropertyComputer<ImmutableList<Range>>(node => {
				using (Timing.BeginBlock("Axis.ActiveRange_Compute")) {
					var thisAxis = (ContinuousAxis)node;
					var axis = thisAxis.Context.GetAncestor<Axis>();
					IList<Range> result;

					var dm = thisAxis.Context.GetService<IPlotActiveRangeProvider>();
					var featureMap = axis.FeatureMap;
					if (axis.Configuration.SupportsMultipleScalings && featureMap != null) {
						var forcePositive = new ChunkedList<bool>(featureMap.FeatureCount);
						for (var i = 0; i < featureMap.FeatureCount; i++) {
							var force = thisAxis.GetForcePositive(i);
							forcePositive.Add(force);
						}
						var activeRanges = dm.GetActiveRanges(axis, true, forcePositive);
						result = new List<Range>(activeRanges.Count + 1) { Range.InvalidRange };
						foreach (var t in activeRanges) {
							result.Add(t);
						}
						// Slot 0 still holds Range.InvalidRange from the initializer when
						// Range.Union is applied to the whole list.
						result[0] = Range.Union(result);
					} else {
						result = dm.GetActiveRanges(axis, false, new List<bool>(1) { thisAxis.GetForcePositive(-1) });
					}
					// Every invalid range, including a failed union in slot 0, is replaced by
					// Range.EmptyRange, so readers receive an empty range rather than an invalid
					// one.
					for (var i = 0; i < result.Count; i++) {
						if (!result[i].IsValidRange) {
							result[i] = Range.EmptyRange;
						}
					}
					return new ImmutableList<Range>(result);
				}
			});

			/// <summary>
			/// Slot 0 of the computed list, the overall range that RowMapper_Compute applies.
			/// </summary>
			internal Range ActiveRange {
				get { return activeRange.Value[0]; }
			}

			/// <summary>
			/// Updates the data model first, then offsets by one so featureIndex 0 reads slot 1 and
			/// featureIndex -1 reads the overall slot 0.
			/// </summary>
			internal Range GetActiveRange(int featureIndex) {
				var dm = Context.GetService<PlotDataModel>();
				dm.Update();
				return activeRange.Value[(featureIndex + 1)];
			}

			/// <summary>
			/// Null when the parent's row mapper is not a ContinuousRowMapper, for example while
			/// the axis is categorical.
			/// </summary>
			internal ContinuousRowMapper RowMapper {
				get {
					return Context.GetAncestor<Axis>().RowMapper as ContinuousRowMapper;
				}
			}

            /// <summary>
            /// Virtual hooks; the base never forces positive values and its trigger never fires, so
            /// GetTransformer returns null unless a subclass overrides them.
            /// </summary>
            [DoNotUseOutsideAssembly]
            internal virtual Trigger GetForcePositiveTrigger(DocumentNode node) {
                return Trigger.NeverTrigger;
            }

			/// <summary>
			/// Recomputes the active ranges when the force-positive trigger fires or when the range
			/// provider reports a change for the parent axis.
			/// </summary>
			private Trigger ActiveRange_Trigger(DocumentNode node) { return Trigger.CreateCompositeTrigger(GetForcePositiveTrigger(node), node.Context.GetService<IPlotActiveRangeProvider>().GetActiveRangeTrigger(node.Context.GetAncestor<Axis>())); }

            [DoNotUseOutsideAssembly]
            internal virtual bool GetForcePositive(int featureIndex) {
                return false;
            }

            /// <summary>
            /// Supplies a base-10 logarithm transformer only when the overall force-positive flag
            /// is set, otherwise null.
            /// </summary>
            [DoNotUseOutsideAssembly]
            internal IValueTransformer GetTransformer() {
                return GetForcePositive(-1) ? new ValueLog10Transformer() : null;
            }
		
			#region IContinuousAxis Members

			ContinuousRowMapper IContinuousAxis.RowMapper {
				get {
					return RowMapper;
				}
			}

			#endregion

			#region Serialization Constructors

			/// <summary>
			/// Designated deserialization constructor.
			/// </summary>
			/// <param name="info">The serialization info.</param>
			/// <param name="context">The streaming context.</param>
			protected ContinuousAxis(SerializationInfo info, StreamingContext context) : base(info, context) {
                InitRuntimeProperties(out activeRange);
			}

			/// <summary>
			/// Serializes this object
			/// </summary>
			/// <param name="info">The serialization info</param>
			/// <param name="context">The streaming context</param>
			protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
				base.GetObjectData(info, context);
			}
			#endregion
		}

		/// <summary>
		/// Child node for categorical mode: it relays the parent's Column changes under its own
		/// Column name and exposes the parent's category mapper, nesting mode and category mode.
		/// </summary>
		[Serializable]
        [ApiVersion( "2.0" )]
        [PersistenceVersion(3, 0)]
        [StateAwareSerialization]
        public class CategoricalAxis: DocumentNode, ICategoricalAxis {

			#region PropertyNames

			/// <summary>
			/// Defines property names corresponding to the values of <see cref="CategoricalAxis"/>'s persisted properties.
			/// These names are stable across releases, typically for back-end use and are intended to be used in CData.
			/// </summary>
			[ApiVersion( "2.0" )]
			public new abstract class PropertyNames: DocumentNode.PropertyNames {
                internal static readonly PropertyName Column = CreatePropertyName("Column");
			}

			#endregion

            /// <summary>
            /// The configuration is not used; the relay is created here and by the deserialization
            /// constructor alike.
            /// </summary>
            internal CategoricalAxis(AxisConfiguration configuration) {
                InitRuntimeNodes();
			}

            private void InitRuntimeNodes() {
                CreateEventRelay(PropertyNames.Column,
                    new StatelessDependencyDeclarer(a => Trigger.CreatePropertyTrigger(Context.GetAncestor<Axis>(), Axis.PropertyNames.Column)),
                    EventRelayMode.PropagateEventsInAffectedViews
                );
            }

            protected override void DeclareInternalEventHandlers(InternalEventManager eventManager) {
                base.DeclareInternalEventHandlers(eventManager);
            }

            internal CategoryMapper RowMapper {
                get {
                    return Context.GetAncestor<Axis>().RowMapper as CategoryMapper;
                }
            }
            #region ICategoricalAxis Members

            CategoryMapper ICategoricalAxis.RowMapper {
                get { return RowMapper; }
            }

            #endregion

            #region Serialization Constructors

			/// <summary>
			/// Designated deserialization constructor.
			/// </summary>
			/// <param name="info">The serialization info.</param>
			/// <param name="context">The streaming context.</param>
			protected CategoricalAxis(SerializationInfo info, StreamingContext context) : base(info, context) {
                InitRuntimeNodes();
			}

			/// <summary>
			/// Serializes this object
			/// </summary>
			/// <param name="info">The serialization info</param>
			/// <param name="context">The streaming context</param>
			protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
				base.GetObjectData(info, context);
			}
			#endregion
            #region ICategoricalAxis Members

            PlotExpressionNestingMode ICategoricalAxis.NestingMode {
                get { return Context.GetAncestor<Axis>().NestingMode; }
            }

            CategoryMode ICategoricalAxis.CategoryMode {
                get {
                    return Context.GetAncestor<Axis>().CategoryMode;
                }
                set {
                    Context.GetAncestor<Axis>().CategoryMode = value;
                }

            }

            #endregion
        }

        /// <summary>
        /// Returns null when the view is null or has no column by that name; otherwise wraps the
        /// implementation hierarchy in a CachedHierarchyColumn when the name denotes a hierarchy,
        /// else the implementation column in a CachedDataColumn.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal static IDataColumn GetDataColumn(string columnName, DataView2 dataView) {
			IDataColumn column = null;
			if ((null != dataView) && dataView.TryGetColumn(columnName, out column)) {
                if (dataView.ContainsHierarchy(columnName)) {
                    column = new CachedHierarchyColumn(DataColumn.GetImplementationHierarchy(column));
                } else {
                    column = new CachedDataColumn(DataColumn.GetImplementationColumn(column));
                }
			}
			return column;
		}

		/// <summary>
		/// Shortcut for constructing a QualifiedTypeCheckContext for this axis.
		/// </summary>
		/// <returns>
		/// A QualifiedTypeCheckContext.
		/// </returns>
		internal QualifiedTypeCheckContext CreateTypeCheckContext() {
			string notUsed;
			return CreateTypeCheckContext(this, out notUsed);
		}

		internal QualifiedTypeCheckContext CreateTypeCheckContext(out string mainTableName) {
			return CreateTypeCheckContext(this, out mainTableName);
		}

		/// <summary>
		/// Shortcut for constructing a QualifiedTypeCheckContext for the given axis.
		/// </summary>
		/// <returns>
		/// A QualifiedTypeCheckContext.
		/// </returns>
		static QualifiedTypeCheckContext CreateTypeCheckContext(DocumentNode axis, out string mainDataTableName) {
			var manager = axis.Context.GetService<DataManager>();
			var table = axis.Context.GetService<IHasDataTableReference>().DataTableReference;
			mainDataTableName = null;
			if (table != null) {
				mainDataTableName = table.Name;
			}

			return CreateTypeCheckContext(manager, table, axis.Context.GetService<IDataPropertyRegistry>(), 
				axis.Context.GetAncestor<Visualization>()?.GetAxes() ?? new IDataAxis[0], 
				new Dictionary<string, string>(),
				rewriteSymbolicMethods: false,
                ignoreColumnNames: false,
				rewriteUnpivotIds: false,
                currentAxis: axis as IDataAxis);
		}

		/// <summary>
		/// Builds a type-check context over all tables, then, given a main table, registers every
		/// other axis's expression as a fake hierarchy and the axes this one may refer to through
		/// Then functions. Failures of individual axes are recorded in errors under the axis name
		/// and that axis is skipped; an unusable Then-referrable axis whose data type cannot be
		/// computed throws instead.
		/// </summary>
		internal static QualifiedTypeCheckContext CreateTypeCheckContext(DataManager manager, DataTable mainTable, IDataPropertyRegistry propertyRegistry, IEnumerable<IDataAxis> axises, Dictionary<string, string> errors, bool rewriteSymbolicMethods, bool ignoreColumnNames, bool rewriteUnpivotIds, IDataAxis currentAxis) {
			var mappers = manager.Context.GetService<GlobalMethodRegistry>();
			var cxxSession = manager.Context.GetService<Cxx.CxxSession>();
			var result = new QualifiedTypeCheckContext(mappers, propertyRegistry, cxxSession);
			// Every table is registered before any axis hierarchy, since qualification and type
			// checking below resolve names against them.
			result.AddAllTables(manager);

			// We add continuous axis expressions since they're the only ones that can be referred to via then from remaining axes
			var usableThenReferrableContinuousAxes = new HashSet<string>();
			List<IDataAxis> topologicallyOrderedContinuousAxes;
			if (currentAxis == null || currentAxis.AxisMode == AxisMode.Continuous) { // Only need axis visibility if current one is continuous or unspecified
				// When sorting fails, for example on a cycle, no continuous axis is marked usable
				// and every Then-referrable axis gets the placeholder entry.
				if (TryGetContinuousAxesInTopologicalOrder(axises, out topologicallyOrderedContinuousAxes)) {
					foreach (var continuousAxis in topologicallyOrderedContinuousAxes) {
						// Only continuous axes placed before the current axis in the dependency
						// order, and whose type check succeeded, become usable.
						if (continuousAxis == currentAxis) {
							break;
						}
						if (continuousAxis.PlotExpressionTypeChecked.IsValid) {
							usableThenReferrableContinuousAxes.Add(continuousAxis.Name);
						}
					}
				}
			}

			if (mainTable != null) {
				var mainTableName = mainTable.Name;
				// Hierarchies are collected in a separate context and merged at the end, so axis
				// levels are type-checked against result, which does not yet hold the other axes'
				// fake hierarchies.
				var tempResult = new QualifiedTypeCheckContext(mappers, propertyRegistry, cxxSession);

				foreach (var axis in axises) {
					if (axis == currentAxis) {
						continue;
					}
					var parsed = axis.PlotExpressionParsed;
					if (!parsed.IsValid || parsed.IsEmpty) {
						continue;
					}

					if (CanReferViaThenExpression(currentAxis, axis)) { // The IDataAxis implementation must support ThenBy 
						// ThenReferrable axis names cannot use Then functions
						if (usableThenReferrableContinuousAxes.Contains(axis.Name)) {
							DataType dataType;
							ColumnOrigin columnOrigin;
							// Usable axes already passed type checking, so failing to compute a
							// data type here is treated as an invariant breach and thrown.
							if (!((Axis) axis).TryComputeDataType(out dataType, out columnOrigin)) {
								throw ExceptionHelper.InvalidOperation("Unexpected inability to compute axis datatype");
							}
							result.ThenReferrableAxisNamesAndDataTypes.Add(axis.Name, new Pair<DataType, Elteno.Dxp.Data.ColumnOrigin>(dataType, columnOrigin));
						} else {
							// If the axis is not usable then we still add it as a symbolic identifier to enable
							// a "dangling axis usage" warning
							result.ThenReferrableAxisNamesAndDataTypes.Add(axis.Name, new Pair<DataType, Elteno.Dxp.Data.ColumnOrigin>(DataType.Real, ColumnOrigin.Temporary)); // We use Real since QualifyNames is already called by then referred axes
						}
					}

					// Axes whose expressions cannot carry Over expressions contribute no
					// hierarchy, though they may still have been registered as Then-referrable
					// above.
					if (!PlotDataConfigurationBuilder.SupportsOverExpressions(axis)) {
						continue;
					}
					parsed = parsed.QualifyNames(mainTableName);

					// A failed symbolic-method rewrite records the warning under the axis name and
					// skips the axis.
					if (rewriteSymbolicMethods) {
						PlotExpressionParsed rewritten = null;
						string warning = null;
						if (!parsed.TryRewriteSymbolicMethodArguments(result, out warning, out rewritten)) {
							errors[axis.Name] = warning;
							continue;
						}
						parsed = rewritten;
					}

					// Continuous axes, and categorical axes with nested expressions, use a Nested
					// hierarchy; categorical axes with crossed expressions use a Cross one (the plot
					// data reads the hierarchy back as a plot expression, which takes only these two).
					var nestingMode = axis.AxisMode == AxisMode.Continuous || axis.Categorical.NestingMode == PlotExpressionNestingMode.Nest ? Elteno.Dxp.Data.NestingMode.Nested : Elteno.Dxp.Data.NestingMode.Cross;
					// A single bin-by-date-time expression that asks for a dot hierarchy overrides
					// the choice above with a Dot hierarchy.
					if (parsed.AxisExpressions.Count == 1 && parsed.AxisExpressions[0].IsBinByDateTime && parsed.AxisExpressions[0].BinByDateTimeParameters.ShouldCreateDotHierarchy) {
						nestingMode = Elteno.Dxp.Data.NestingMode.Dot;
					}

					// An axis without a hierarchy expression is skipped.
					var temp = parsed.CreateHierarchyExpression(axis.Name, nestingMode, result, mainTableName);
					if (temp == null) {
						continue;
					}

					// With ignoreColumnNames set, column-names levels are removed, and an axis
					// left with no levels is skipped.
					if (ignoreColumnNames) {
						temp = temp.RemoveLevels(e => e.IsColumnNamesLevel);
						if(temp.LevelExpressions.Count == 0) {
							continue; // The axis configurator removed all the levels, i.e. any axis expression is an expression with names.
						}
					}
					// Collects, level by level, the properties and column origin of each
					// type-checked level, which AddFakeAxisHierarchy receives alongside the
					// hierarchy.
					var properties = new ImmutableListBuilder<ImmutableDataColumnProperties>();
					var origins = new ImmutableListBuilder<ColumnOrigin>();
					try {
						foreach (var level in temp.LevelExpressions) {
							var typeChecked = level.CreateTypecheckedExpression(result, mainTableName);
							properties.Add(typeChecked.TypecheckedSyntaxTree.Properties);
							origins.Add(typeChecked.TypecheckedSyntaxTree.ColumnOrigin);
						}
						// Unpivot markers are replaced only after every level has been
						// type-checked.
						if (rewriteUnpivotIds) {
							temp = temp.ReplaceUnpivotMarkers(mainTableName);
						}
						tempResult.AddFakeAxisHierarchy(axis.Name, temp, properties.Build(), origins.Build());
					}
					catch (ExpressionTypeException e) {
						errors[axis.Name] = ExceptionHelper.GetUserMessage(e);
					}
				}
				// Merges the collected hierarchies into the result.
				result.Combine(tempResult, false);
			}
			return result;
		}

		/*
         * It is NOT enough to simply check for Then-functions that the current axis (the Then-function being used can be 
         * *any* function, including but not limited to categorical vs, continuous logic), but axis expressions may also explicitly 
         * refer to other axes via names)
         * E.g. XAxis.PlotExpression=[Column+OtherAxis], YAxis.PlotExpression=Avg ([Column]) Over Thenby(OtherAxis) ==> this is cyclic
         */

		private static bool CanReferViaThenExpression(IDataAxis currentAxis, IDataAxis otherAxis) {
            // Binned axis expressions should not be able to use ThenBy/ThenOver
			if (!String.IsNullOrEmpty(otherAxis.AnnotatesAxis)) {
				// An axis that annotates another can never be referred to through Then.
				return false;
			}
			if (otherAxis.PlotExpressionParsed.AxisExpressions.Any(aep => aep.IsBinning)) {
                return false;
            }
            // With no current axis, only the other axis is checked, in continuous mode. With a
            // current axis, both must sit in the same inner or outer tree and the current axis
            // must support post-aggregation; a current axis with zero or one expressions is exempt
            // from the continuous-mode requirement, while one with several must itself be
            // continuous.
            var canUseThen = true; // If null we assume full Then usage.
            if (null != currentAxis ) {
                var isInSameIdentifierTree = currentAxis.IsInner == otherAxis.IsInner;
			    var isCurrentAxisCompatible = currentAxis.PlotExpressionParsed.IsEmpty || currentAxis.PlotExpressionParsed.AxisExpressions.Count == 1; // At most one expression
				canUseThen = isInSameIdentifierTree && CanHavePostAggregationExpression(currentAxis, isCurrentAxisCompatible);
            } 
            return canUseThen && CanHavePostAggregationExpression(otherAxis, false);
        }

		/// <summary>
		/// Requires a continuous sub-axis, a concrete Axis (any other IDataAxis yields false),
		/// continuous mode unless the caller waives it, aggregation support in the configuration
		/// and aggregation enabled on the Visualization ancestor, which must exist.
		/// </summary>
		private static bool CanHavePostAggregationExpression(IDataAxis dataAxis, bool ignoreContinuousModeRequirement) {
			if (null == dataAxis.Continuous) {
				return false;
            }
			var axis = dataAxis as Axis;
			if (axis == null) {
				return false;
			}
			return (ignoreContinuousModeRequirement || AxisMode.Continuous == axis.AxisMode) && axis.Configuration.SupportsAggregation && axis.Context.GetAncestor<Visualization>().IsAggregationEnabled();
		}


		/// <summary>
		/// Builds a dependency graph over continuous axes only: each depends on the axes its
		/// expressions refer to through Then and on the axis it annotates, and names of axes that
		/// are not continuous are dropped. Example: a continuous X referring to Y through ThenBy,
		/// with Y continuous, gets Y as its dependency. Returns the topological sort result
		/// together with its order.
		/// </summary>
		private static bool TryGetContinuousAxesInTopologicalOrder(IEnumerable<IDataAxis> axes, out List<IDataAxis> sortedReferredAxes) {
            // Build referred axis graph (so we only refer to axes that actually refer to other axes)
            var referredAxes = new List<IDataAxis>(axes.Where(a => AxisMode.Continuous == a.AxisMode));

            // Names are matched case-insensitively, and with duplicate names the later axis
            // replaces the earlier.
            var axisNameToAxis = new Dictionary<string, IDataAxis>(StringComparer.OrdinalIgnoreCase);
            foreach (var axis in referredAxes) {
				axisNameToAxis[axis.Name] = axis;
            }

            var referredAxesAndTheirDependencies = new Dictionary<IDataAxis, List<IDataAxis>>();
            foreach (var axis in referredAxes) {
                referredAxesAndTheirDependencies[axis] = new List<IDataAxis>();

                var referredAxesNames = axis.PlotExpressionParsed.AxisExpressions.SelectMany(aep => aep.ThenReferredAxesNames).Where(axisName => axisNameToAxis.ContainsKey(axisName)).ToList();
                if (!string.IsNullOrEmpty(axis.AnnotatesAxis) && !referredAxesNames.Contains(axis.AnnotatesAxis) && axisNameToAxis.ContainsKey(axis.AnnotatesAxis)) {
					referredAxesNames.Add(axis.AnnotatesAxis);
				}
				if (referredAxesNames.Count > 0) {
                    referredAxesAndTheirDependencies[axis] = referredAxesNames.Select(name => axisNameToAxis[name]).ToList();
                }
			}

            TopologicalSort.DependencyGetter<IDataAxis> dependencyGetter = item => {
                List<IDataAxis> dependencies;
                return referredAxesAndTheirDependencies.TryGetValue(item, out dependencies) ? dependencies : new List<IDataAxis>();
            };
            return TopologicalSort.SortTopologically(referredAxes, dependencyGetter, out sortedReferredAxes);
		}

		/// <summary>
		/// Unlike the sort above, keeps every Then-referred name even if no continuous axis carries
		/// it. Returns false when no continuous axis refers to anything or when this axis has no
		/// entry, which includes every categorical axis, and otherwise checks for a cycle reachable
		/// from this axis's name.
		/// </summary>
		private static bool IsCyclicDueToReferredContinuousAxes(IEnumerable<IDataAxis> axes, IDataAxis thisAxis) {
            var axesAndTheirDependencies = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (var axis in axes) {
                if (AxisMode.Continuous == axis.AxisMode) {
					var referredAxesNames = axis.PlotExpressionParsed.AxisExpressions.SelectMany(aep => aep.ThenReferredAxesNames).ToList();
					if (!string.IsNullOrEmpty(axis.AnnotatesAxis) && !referredAxesNames.Contains(axis.AnnotatesAxis)) {
						referredAxesNames.Add(axis.AnnotatesAxis);
					}
					if (referredAxesNames.Count > 0) {
						axesAndTheirDependencies[axis.Name] = referredAxesNames;
					}
				}
            }
            if (axesAndTheirDependencies.Count == 0) {
                return false;
            }
            if (!axesAndTheirDependencies.ContainsKey(thisAxis.Name)) {
                return false;
            }

            TopologicalSort.DependencyGetter<string> dependencyGetter = item => {
                List<string> dependencies;
                return axesAndTheirDependencies.TryGetValue(item, out dependencies) ? dependencies : new List<string>();
            };
            return TopologicalSort.CircularReferenceExists(new[] { thisAxis.Name }, dependencyGetter);
        }

        /// <summary>
        /// Virtual hooks; the base axis never has a feature map definition, so FeatureMap and
        /// GetFeatures yield null unless a subclass overrides them.
        /// </summary>
        [Protected]
		internal virtual Trigger FeatureMapDefinition_Trigger(DocumentNode node) { return Trigger.NeverTrigger; }

        [Protected]
        internal virtual FeatureMapDefinition FeatureMapDefinition_Compute(DocumentNode node) { return null; }

		private static StatelessDependencyDeclarer FeatureMapTrigger = new StatelessDependencyDeclarer(FeatureMapTrigger_);
        private static Trigger FeatureMapTrigger_(DocumentNode node) {
			return Trigger.CreatePropertyTrigger(node, Axis.PropertyNames.Column);
		}

		private static StatelessPropertyComputer<FeatureMap> FeatureMapCompute = new StatelessPropertyComputer<FeatureMap>(FeatureMapCompute_);
        /// <summary>
        /// Returns the data model's feature map for this axis only when a definition exists and the
        /// map has axes; otherwise null.
        /// </summary>
        private static FeatureMap FeatureMapCompute_(DocumentNode node)  {
			var that = (Axis) node;
			if (that.FeatureMapDefinition != null) {
				var dm = that.Context.GetService<PlotDataModel>();
				var result = dm.GetFeatureMap(that.Name);
				if (result != null && result.HasAxes) {
					return result;
				} else {
					return null;
				}
			} else {
				return null;
			}
		}

		private static StatelessDependencyDeclarer RawRowMapper_Trigger = new StatelessDependencyDeclarer(RawRowMapper_Trigger_);

        /// <summary>
        /// The raw mapper depends on mode, nesting mode and column; ranges, sorting and gaps are
        /// applied later by RowMapper_Compute.
        /// </summary>
        private static Trigger RawRowMapper_Trigger_(DocumentNode node) {
			return Trigger.CreatePropertyTrigger(node, PropertyNames.AxisMode, PropertyNames.NestingMode, PropertyNames.Column);
		}

		/// <summary>
		/// Builds the unsorted row mapper. A continuous axis gets a ContinuousRowMapper over its
		/// column with an empty range. A categorical axis gets a heat-map mapper over column-name
		/// leaves when a HeatMap ancestor lists more than one column display name for this axis,
		/// and otherwise a CategoricalRowMapper over the column's hierarchy, which may be null.
		/// </summary>
		[Protected]
		internal INumericRowMapper RawRowMapper_Compute(DocumentNode node) {
			INumericRowMapper rowMapper = null;
			using (Timing.BeginBlock("Axis.RawRowMapper_Compute")) {
				if (AxisMode.Continuous == AxisMode) {
					return ContinuousRowMapper.Create(Column, Range.EmptyRange);
				}

				CxxDataHierarchy hierarchy = null;
				IndexSet validHierarchyRows = null;
				int rowCount;

				var view = View;
				// Row count and valid-row set come from the column when present, else from the
				// view.
				if (Column != null) {
					validHierarchyRows = new IndexSet(Column.RowValues.Count, true);
					hierarchy = DataColumn.GetImplementationHierarchy(Column); // Might be null	
					rowCount = Column.RowValues.Count;
				} else {
					if (view != null) {
						validHierarchyRows = new IndexSet(view.GetRowCount(), true);
					}
					// With neither column nor view the row count is 0 and no valid-row set is
					// built.
					rowCount = view != null ? view.GetRowCount() : 0;
				}

				CxxDataColumn categoryIndexMap = null;
				CxxDataColumn leafNodeIndexMap = null;
				IDataColumn column;
				// Companion columns are looked up by suffix: for a column named "X" the view is
				// asked for "X_Category" and "XLeafNodeIndex"; each missing one leaves its map
				// null.
				if (view != null && Column != null && view.TryGetColumn(Column.Properties.Name + "_Category", out column)) {
					categoryIndexMap = DataColumn.GetImplementationColumn(column);
				}
				IDataColumn leafNodeIndexes;
				if (view != null && Column != null && view.TryGetColumn(Column.Properties.Name + "LeafNodeIndex", out leafNodeIndexes)) {
					leafNodeIndexMap = DataColumn.GetImplementationColumn(leafNodeIndexes);
				}

				var heatMap = Context.GetAncestor<HeatMap>();
				if (heatMap != null) {
					var columnNames = heatMap.TablePlotColumnDisplayNames(this);
					if (columnNames != null && columnNames.Count > 1) {
						// With no rows and an empty X-axis expression on the heat map, the
						// valid-row set is dropped before the heat-map mapper is built.
						if (rowCount == 0 && heatMap.XAxis.PlotExpression.IsEmpty) {
							validHierarchyRows = null;
						}
						rowMapper = new HeatmapCategoricalRowMapper(ColumnNamesLeavesHierarchy.CreateColumnNamesLeavesHierarchy(rowCount, hierarchy, categoryIndexMap, leafNodeIndexMap, Elteno.Dxp.Data.Properties.Resources.AxisExpressionColumnNamesDisplayName, columnNames),
							NestingMode, DataCategoryMode, validHierarchyRows);
					}
				}

				if (rowMapper == null) {
					int? extendHierarchy = null;
					var viz = Context.GetAncestor<Visualization>();
					if( viz != null )
					{
						var dataConfiguration = viz.PartialDataConfiguration;
						// The time hierarchy is extended only when the visualization's partial
						// data configuration names this axis in the first element of the pair; the
						// second element is then passed through as the extension.
						if( dataConfiguration.ExtendTimeHierarchyForAxisName != null &&
							dataConfiguration.ExtendTimeHierarchyForAxisName.First.Equals( Name ) )
						{
							extendHierarchy = dataConfiguration.ExtendTimeHierarchyForAxisName.Second;
						}
					}

					rowMapper = new CategoricalRowMapper(hierarchy, categoryIndexMap, leafNodeIndexMap, NestingMode, DataCategoryMode, validHierarchyRows, extendHierarchy);
				}
			}
			return rowMapper;
		}

		private static StatelessDependencyDeclarer NestingMode_Trigger = new StatelessDependencyDeclarer(NestingMode_Trigger_);

        private static Trigger NestingMode_Trigger_(DocumentNode node) {
            return Trigger.CreatePropertyTrigger(node, PropertyNames.PlotExpression);
        }

        /// <summary>
        /// A valid categorical expression reports its own nesting mode.
        /// </summary>
        private static StatelessPropertyComputer<PlotExpressionNestingMode> NestingMode_Compute = new StatelessPropertyComputer<PlotExpressionNestingMode>(node => {
			var expr = ((Axis)node).PlotExpression;
			if(!expr.IsValid || expr.IsContinuous) {
				// Invalid and continuous expressions report Nest, which gives continuous axes a
				// fixed nesting mode to serialize.
				return PlotExpressionNestingMode.Nest; // For serialization of ContinuousAxis
			}
			return expr.NestingMode;
		});

		/// <summary>
		/// Besides mode and the raw mapper, the sorted mapper depends on the child ContinuousAxis's
		/// active range and, when those services exist, on the sort-order and hierarchy-gap
		/// providers' triggers.
		/// </summary>
		[Protected]
        internal virtual Trigger RowMapper_Trigger(DocumentNode node) {
			var psopt = Context.GetService<IPlotSortOrderProvider>();
			var phgp = Context.GetService<IPlotHierarchyGapProvider>();
			return Trigger.CreateCompositeTrigger(Trigger.CreatePropertyTrigger(this, PropertyNames.AxisMode, PropertyNames.RawRowMapper),
			                                      Trigger.CreateSubTreeTrigger(this, typeof (ContinuousAxis), ContinuousAxis.PropertyNames.ActiveRange),
			                                      psopt != null ? psopt.GetSortOrderTrigger(this) : Trigger.NeverTrigger,
			                                      phgp != null ? phgp.GetGapsTrigger(this) : Trigger.NeverTrigger);
		}

		/// <summary>
		/// Returns the raw continuous mapper carrying the continuous sub-axis's overall active
		/// range, or a copy of the raw category mapper with sort order and gaps applied by the
		/// providers when present; returns null when the mode does not match the raw mapper's type.
		/// </summary>
		[Protected]
        internal virtual INumericRowMapper RowMapper_Compute(DocumentNode node) {
			INumericRowMapper rowMapper = null;
			using (Timing.BeginBlock("Axis.RowMapper_Compute")) {
				if( AxisMode.Continuous == AxisMode && RawRowMapper is ContinuousRowMapper ) {
					var range = ((ContinuousAxis)GetContinuousAxis()).ActiveRange;
					return ((ContinuousRowMapper) RawRowMapper).WithNewRanges(null, range, range);
				}

				if (AxisMode.Categorical == AxisMode && RawRowMapper is CategoryMapper) {
					// The providers modify a clone, so the cached raw mapper instance is not the
					// one they work on.
					var catMap = ((CategoryMapper)RawRowMapper).Clone();

					var psopt = Context.GetService<IPlotSortOrderProvider>();
					if (psopt != null) {
						psopt.SetSortOrder(this, catMap);
					}

					var phgp = Context.GetService<IPlotHierarchyGapProvider>();
					if (phgp != null) {
						phgp.SetGaps(this, catMap);
					}

					rowMapper = catMap;
				}
			}
			return rowMapper;
		}

		/// <summary>
		/// Check if this continuous axis supports binning by interval which indicate runcharts support.
		/// </summary>
		internal bool IsContinuousBinnedAxis {
			// Considers only the first axis expression, after requiring a column, continuous mode
			// and a non-empty expression: bin by time span is true, a non-binning expression is
			// false, bin by date-time without a dot hierarchy is false, and any other binning is
			// true.
			get {
			    if (null == Column) {
					return false;
				}
			    if (AxisMode.Continuous != AxisMode) {
					return false;
				}
			    if (PlotExpression.IsEmpty) {
					return false;
				}
			    if (PlotExpression.AxisExpressions[0].IsBinByTimeSpan) {
					return true;
				}
			    if (!PlotExpression.AxisExpressions[0].IsBinning) {
					return false;
				}
			    if (PlotExpression.AxisExpressions[0].IsBinByDateTime && !PlotExpression.AxisExpressions[0].BinByDateTimeParameters.ShouldCreateDotHierarchy) {
					return false;
				}
			    return true;
			}
		}

		/// <summary>
		/// Reading forces the expression invariant first. Setting rejects null, does nothing when
		/// the value equals the current one, and otherwise writes text through the Expression
		/// setter, so validation applies.
		/// </summary>
		internal PlotExpressionParsed PlotExpression {
			get {
				EnsureInvariantHolds(PrivatePropertyNames.UpdateExpression);
				return plotExpression.Value;
			}
			set {
				Robustness.ValidateArgumentNotNull("value", value);
				if (PlotExpression == value) {
					return;
				}
				// Expressions using preprocessor entities are written back as their input string;
				// others are pretty-printed with comments kept.
				if (value.IsPreprocessorEntitiesUsed) {
					Expression = value.InputString;
				} else {
					Expression = value.PrettyPrint(Elteno.Dxp.Data.Expressions.SyntaxTree.PrettyPrintContext.DefaultWithComments);
				}
			}
		}

		/// <summary>
		/// Forces the expression invariant before reading, so the type-checked value corresponds to
		/// the rewritten expression.
		/// </summary>
		internal ExpressionOrException<PlotExpressionTypeChecked, ExpressionException> PlotExpressionTypeChecked {
			get {
				EnsureInvariantHolds(PrivatePropertyNames.UpdateExpression);
				return plotExpressionTypeChecked.Value;
			}
		}

		#region INodeContext Members

		/// <summary>
		/// Gets a service of the given type. If not implemented, null should be returned.
		/// </summary>
		/// <param name="serviceType">The service type.</param>
		/// <returns>A service.</returns>
		protected override object GetService(Type serviceType) {
			if (serviceType == typeof (IDataAxis)) {
				return this;
			}
			if (serviceType == typeof (IAxisConfigureService)) {
				return this;
			}
			if (serviceType == typeof (IRuleFormatter)) {
				return this;
			}
			return base.GetService(serviceType);
		}

		#endregion

		/// <summary>
		/// Covers the properties TryComputeDataType reads: mode, parsed expression and type-checked
		/// expression.
		/// </summary>
		internal Trigger DataTypeTrigger {
			get {
				return Trigger.CreatePropertyTrigger(this, PropertyNames.AxisMode, PropertyNames.PlotExpression, PrivatePropertyNames.PlotExpressionTypeChecked);
			}
		}


        internal static readonly StatelessDependencyDeclarer AxisExpressionDisplayNameToDataTypeTrigger = new StatelessDependencyDeclarer(node => {
            var axis = (Axis)node;
            return Trigger.CreateCompositeTrigger(Trigger.CreatePropertyTrigger(axis, PrivatePropertyNames.PlotExpressionTypeChecked), Trigger.CreatePropertyTrigger(axis, PropertyNames.PlotExpression));
        });
        /// <summary>
        /// Maps each axis expression's display name to its data type. When type checking fails, the
        /// names of a parsable expression map to DataType.Undefined and an unparsable one yields an
        /// empty map. Duplicate display names keep the first entry, so two expressions sharing a
        /// name give one key holding the first one's type.
        /// </summary>
        internal static readonly StatelessPropertyComputer<ImmutableDictionary<string, DataType>> AxisExpressionDisplayNameToDataTypeCompute = new StatelessPropertyComputer<ImmutableDictionary<string, DataType>>(node => {
            var axis = (Axis)node;
            var result = new ImmutableDictionaryBuilder<string, DataType>();
            PlotExpressionTypeChecked typecheckedExpression;
            if (!axis.PlotExpressionTypeChecked.TryGetExpression(out typecheckedExpression)) { // Use untypechecked if typecheck fails, e.g. missing name
                if (axis.PlotExpression.IsValid) {
                    foreach (var exprParsed in axis.PlotExpression.AxisExpressions) {
                        var name = exprParsed.GetDisplayName(null, false, false, null);
                        if (!result.ContainsKey(name)) {
                            result.Add(name, DataType.Undefined);
                        }
                    }
                    return result.Build();
                } else {
                    return result.Build();
                }
            }
            var i = 0;
            foreach (var exprTypechecked in typecheckedExpression.AxisExpressions) {
                // Typed and parsed expressions are paired by position, which relies on both lists
                // sharing the same order.
                var name = axis.PlotExpression.AxisExpressions[i].GetDisplayName(null, false, false, null);
                if (!result.ContainsKey(name)) {
                    result.Add(name, exprTypechecked.DataType);
                }
                i++;
            }
            return result.Build();
        });

        #region Serialization Constructors

		/// <summary>
		/// Designated deserialization constructor.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		/// <param name="context">The streaming context.</param>
		protected Axis(SerializationInfo info, StreamingContext context) : base(info, context) {
			// Each field is read according to the persisted major version of Axis, falling back to
			// defaults or converted legacy values for older streams; the runtime wiring is added
			// at the end just as in the normal constructor.
			var persistedVersion = GetPersistedVersion(info, context, typeof (Axis));

			DeserializeReadOnlyProperty(info, context, Axis.PrivatePropertyNames.Name, out name);
			DeserializeReadOnlyProperty(info, context, Axis.PrivatePropertyNames.Configuration, out configuration);
			// Fragment serialization always starts with an empty name mapper; other streams read
			// it from major version 12 on, while older ones keep the legacy NameMapper as a
			// compatibility item for ResolveCompatibility.
			if (context.IsFragmentSerialization()) {
				CreateReadOnlyProperty(PrivatePropertyNames.QualifiedNameMapper, new QualifiedNameMapper(), out qualifiedNameMapper);
			} else if (persistedVersion.MajorVersion >= 12) {
				DeserializeReadOnlyProperty(info, context, Axis.PrivatePropertyNames.QualifiedNameMapper, out qualifiedNameMapper);
            } else {
                CreateReadOnlyProperty(PrivatePropertyNames.QualifiedNameMapper, new QualifiedNameMapper(), out qualifiedNameMapper);
                var nameMapper = (NameMapper)info.GetValue(PrivatePropertyNames.NameMapper.Internals.Name, typeof(NameMapper));
                AddCompatibilityItem(context, "NameMapperPre5.5", nameMapper);
            }

			DeserializeProperty(info, context, Axis.PropertyNames.Binding, out binding);
			DeserializeProperty<FontInfo>(info, context, (FontPropertyName)Axis.PropertyNames.TitleFont);

            // Before major version 6 the expression was a plain string stored under the Expression
            // name.
            if (persistedVersion.MajorVersion >= 6) {
                DeserializeReadOnlyProperty(info, context, Axis.PrivatePropertyNames.ExpressionTexts, out expressionTexts);
            } else {
                var expr = info.GetString(PropertyNames.Expression.Internals.Name);
				CreateReadOnlyProperty(PrivatePropertyNames.ExpressionTexts, new PreprocessorNode(expr), out expressionTexts);
            }

            // Before major version 8 the mode comes from the ShowAllCategories boolean: true gives
            // ShowAll and false gives ShowFiltered.
            if (persistedVersion.MajorVersion >= 8) {
                DeserializeProperty(info, context, PropertyNames.CategoryMode, out categoryMode);
            } else {
                var mode = info.GetBoolean("ShowAllCategories") ? CategoryMode.ShowAll : CategoryMode.ShowFiltered;
                CreateProperty(Axis.PropertyNames.CategoryMode, out categoryMode, mode);
            }

            // Streams below major version 12 default to AllData and are marked "LoadingPre5.5",
            // which triggers the name mapper and hierarchy rewrite in ResolveCompatibility.
            if (persistedVersion.MajorVersion >= 12) {
				DeserializeProperty(info, context, Axis.PropertyNames.EvaluationMode, out evaluationMode);
			}
			else {
				CreateProperty(Axis.PropertyNames.EvaluationMode, out evaluationMode, AxisEvaluationMode.AllData);
				AddCompatibilityItem(context, "LoadingPre5.5", true);
			}

			// Below major version 18 the kept expression starts null and is set to the input
			// expression once deserialization completes; UpdateKeptExpression skips its comparison
			// while it is null.
			if (persistedVersion.MajorVersion >= 18) {
				DeserializeProperty(info, context, PrivatePropertyNames.KeptOldExpression, out keptOldExpression);
			}
			else {
				CreateProperty(PrivatePropertyNames.KeptOldExpression, out keptOldExpression, null);
				DeserializationContext.AddPostDeserializationCallback(context, () => { keptOldExpression.Value = expressionTexts.InputExpression; });
			}

			// Persistence streams never carry this toggle and reset it to false; other streams
			// read it, mirroring GetObjectData.
			if( context.IsPersistenceSerialization() ) {
				CreateProperty(PropertyNames.GroupingEquivalentChanged, out groupingEquivalentChanged, false);
			}
			else {
				DeserializeProperty( info, context, PropertyNames.GroupingEquivalentChanged, out groupingEquivalentChanged );
			}

            InitRuntimeProperties(out column, out axisMode, out nestingMode, out featureMapDefinition, out rawRowMapper, out rowMapper, out isParameterized, out plotExpression, out plotExpressionTypeChecked, out featureMap);
        }

        #endregion

		#region GetObjectData

		/// <summary>
		/// Serializes this object
		/// </summary>
		/// <param name="info">The serialization info</param>
		/// <param name="context">The streaming context</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			// Always writes the newest layout, so every version branch in the deserialization
			// constructor takes its first arm on reload; the legacy NameMapper and
			// ShowAllCategories entries are never written.
			base.GetObjectData(info, context);

			SerializeReadOnlyProperty(info, context, Axis.PrivatePropertyNames.Name, name);
			SerializeReadOnlyProperty(info, context, Axis.PrivatePropertyNames.Configuration, configuration);
			SerializeReadOnlyProperty( info, context, PrivatePropertyNames.QualifiedNameMapper, qualifiedNameMapper );
			SerializeReadOnlyProperty(info, context, Axis.PrivatePropertyNames.ExpressionTexts, expressionTexts);
			SerializeProperty(info, context, categoryMode);
			SerializeProperty(info, context, binding);
			SerializeProperty<FontInfo>(info, context, (FontPropertyName)Axis.PropertyNames.TitleFont);
			SerializeProperty( info, context, evaluationMode );
            SerializeProperty(info, context, keptOldExpression);
			// Left out of persistence streams, matching the constructor's reset to false.
			if( !context.IsPersistenceSerialization() ) {
				SerializeProperty( info, context, groupingEquivalentChanged );
			}
        }
		#endregion

		#region IDataAxis Members

        /// <summary>
        /// Gets the category keys of the axis.
		/// </summary>
		internal IEnumerable<CategoryKey> GetCategoryKeys() {
            // For a single column-names level the keys come from the data configuration's unpivot
            // categories without touching the view; otherwise they come from the view's hierarchy
            // key set for the axis column, or an empty list when there is no column.
            List<CategoryKey> result;
            if (TryGetCategoryKeysForSingleColumnNamesLevelWithoutForcingDataView(out result)) {
                return result;
            } else {
                var col = Column;
                if (col == null) {
                    return new List<CategoryKey>();
                }
                return from key in View.GetHierarchyKeySet(col.Properties.Name) select new CategoryKey(key);
            }
		}

        /// <summary>
  		/// One caveat is that this method may return null as a CategoryKey for certain conditions were the model is in a state where this may happen.
        /// </summary>
		internal CategoryKey GetCategoryKeyForRowIndex(int rowIndex) {
            // In the unpivot case the index reads the category list directly, so an out-of-range
            // index throws from the list indexer; otherwise the key comes from the column's
            // implementation hierarchy, or null when there is none.
            List<CategoryKey> result;
            if (TryGetCategoryKeysForSingleColumnNamesLevelWithoutForcingDataView(out result)) {
                return result[rowIndex];
            } else {
                var tree = DataColumn.GetImplementationHierarchy(Column);
                if (tree != null) {
                    return CategoryKey.CreateCategoryKeyFromRowIndexInHierarchyTable(tree, rowIndex);
                }
                return null;
            }
		}

		/// <summary>
		/// One caveat is that this method may return -1 for certain conditions were the model is in a state where this may happen.
		/// </summary>
		internal int GetIndexOfCategoryKey(CategoryKey categoryKey) {
            // In the unpivot case the keys are searched linearly with Equals; otherwise the
            // hierarchy lookup is skipped while the view reports an error or awaits streaming
            // data, and -1 marks not found in either path.
            List<CategoryKey> keys;
            if (TryGetCategoryKeysForSingleColumnNamesLevelWithoutForcingDataView(out keys)) {
                var rowIndex = 0;
                foreach (var key in keys) {
                    if (key.Equals(categoryKey)) {
                        return rowIndex;
                    }
                    rowIndex++;
                }
                return -1;
            } else {
                if (!View.HasErrorOrAwaitsStreamingData()) {
                    var tree = DataColumn.GetImplementationHierarchy(Column);
                    if (tree != null) {
                        return ((Cxx.CxxDataHierarchyImpl)tree).GetRowIndexOf(categoryKey.Parts.ToArray());
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Gets the formatted String for the provided CategoryKey.
        /// </summary>
		internal string FormatCategoryKey(CategoryKey key) {
			// The hierarchy is used only when the expression is not a single column-names level
			// and a column exists. Formatting throws only when there is neither a categorical
			// sub-axis nor a hierarchy; with a categorical sub-axis and no hierarchy, SafeFormat
			// receives null.
			Robustness.ValidateArgumentNotNull("key", key);
			var axis = GetCategoricalAxis();
			var hierarchy = !this.PlotExpression.IsSingleColumnNamesLevel && Column != null ? DataColumn.GetImplementationHierarchy(Column) : null;
			if (axis == null && hierarchy == null) {
				throw new InvalidOperationException("Cannot format category keys when axis is not categorical");
			}
			return CategoryKey.SafeFormat(key, hierarchy);
		}

        /// <summary>
		/// Check if the axis contains continuous expression and linked Data column is numeric.
		/// </summary>
		internal static bool SupportsContinuousModeWithCurrentSettings(IDataAxis axis) {
			// Continuous mode needs a continuous sub-axis and a non-empty expression with no
			// column-names or subsets, simple pruned hierarchy level, simple time level or
			// row-number expression. When type checking succeeds, a binning expression sets the
			// result from whether it is a categorical date-time bin, and any other expression must
			// have a data type the configuration accepts as continuous.
			var result = false;
			if (axis.Continuous != null) {
				result = !axis.PlotExpressionParsed.IsEmpty;
				foreach (var exprParsed in axis.PlotExpressionParsed.AxisExpressions) {
					if (exprParsed.IsColumnNamesOrSubsets || exprParsed.IsSimplePrunedHierarchyLevel || exprParsed.IsSimpleTimeLevel || exprParsed.IsRowNumber) {
						result = false;
						break;
					}
				}
				PlotExpressionTypeChecked typecheckedExpression;
				if (result && axis.PlotExpressionTypeChecked.TryGetExpression(out typecheckedExpression)) {
					foreach (var exprTypechecked in typecheckedExpression.AxisExpressions) {
						if (exprTypechecked.IsBinning) {
							result = !exprTypechecked.IsCategoricalBinByDateTime;
						} else if (!axis.Configuration.CanBeContinuousDataType(exprTypechecked.DataType)) {
							result = false;
							break;
						}
					}
				}
			}
			// Multiple expressions on a configuration without multiple-expression support rule out
			// continuous mode whatever the checks above gave.
			if (axis.PlotExpressionParsed.IsMultiple && !axis.Configuration.SupportsMultipleExpressions) {
				result = false;
			}
			return result;
		}
		#endregion

		/// <summary>
		/// The base axis accepts ShowAll and ShowFiltered but not ShowFilteredRange; subclasses may
		/// widen this.
		/// </summary>
		internal virtual bool SupportsCategoryMode(CategoryMode categoryMode) {
			return categoryMode != CategoryMode.ShowFilteredRange;
		}

		/// <summary>
		/// Virtual capabilities that the base grants and subclasses may withdraw.
		/// </summary>
		internal virtual bool SupportsHierarchies {
			get { return true; }
		}

		internal virtual bool SupportsRowNumber {
			get { return true; }
		}

		/// <summary>
		/// Resets to the same default text as the constructor, "&lt;&gt;" for a
		/// categorical-preferring configuration and "" otherwise, and drops the binding.
		/// </summary>
		internal virtual void ClearDataReferences() {
			Expression = Configuration.PreferredAxisMode == AxisMode.Categorical ? "<>" : "";
			Binding = null;
		}

		private static StatelessDependencyDeclarer PlotExpressionTypeCheckedTrigger = new StatelessDependencyDeclarer(PlotExpressionTypeCheckedTrigger_);

        /// <summary>
        /// Inside a Visualization the visualization's combined trigger is used, since type checking
        /// reads the other axes through CreateTypeCheckContext; a detached axis falls back to its
        /// own partial trigger.
        /// </summary>
        private static Trigger PlotExpressionTypeCheckedTrigger_(DocumentNode node) {
            var that = (Axis)node;
            var viz = that.Context.GetAncestor<Visualization>();
            if (null != viz) {
                return viz.GetAxesTypeCheckedTrigger();
            } else {
                return Trigger.CreatePropertyTrigger(that, PropertyNames.PartialTypeCheckedTrigger);
            }
        }


        private static StatelessDependencyDeclarer PartialTypeCheckedTrigger = new StatelessDependencyDeclarer(PartialTypeCheckedTrigger_);

        /// <summary>
        /// Covers the axis-local inputs of type checking: input text, mapper references and table
        /// reference names in the name mapper, the mapper's items and broken state, and mapper
        /// values in the expression texts.
        /// </summary>
        private static Trigger PartialTypeCheckedTrigger_(DocumentNode node) {
            var that = (Axis)node;
            return Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(that.expressionTexts, PreprocessorNode.PropertyNames.Expression),
                Trigger.CreateSubTreeTrigger(that.qualifiedNameMapper, typeof(MapperReference), MapperReference.PropertyNames.Reference, MapperReference.PropertyNames.IsValid, MapperReference.PropertyNames.Properties),
                Trigger.CreateSubTreeTrigger(that.qualifiedNameMapper, typeof(DataTableReference), MapperReference.PropertyNames.Name),
                Trigger.CreatePropertyTrigger(that.qualifiedNameMapper, QualifiedNameMapper.PropertyNames.Items, QualifiedNameMapper.PropertyNames.IsBroken),
                Trigger.CreateSubTreeTrigger(that.expressionTexts, typeof(MapperReference), MapperReference.PropertyNames.Values, MapperReference.PropertyNames.IsValid)
            );
        }

        private static StatelessPropertyComputer<ExpressionOrException<PlotExpressionTypeChecked, ExpressionException>> PlotExpressionTypeCheckedCompute = new StatelessPropertyComputer<ExpressionOrException<PlotExpressionTypeChecked, ExpressionException>>(node => {
             return TypeCheckPlotExpression(((Axis)node).PlotExpression, node);
        });

        /// <summary>
        /// Returns the parse exception for unparsable text. For an IDataAxis it then reports a
        /// circular reference among the visualization's continuous axes as an
        /// ExpressionParseException carrying a user message; otherwise it qualifies names with the
        /// main table and type-checks against a freshly built context.
        /// </summary>
        internal static ExpressionOrException<PlotExpressionTypeChecked, ExpressionException> TypeCheckPlotExpression(PlotExpressionParsed plotExpression, DocumentNode axis) {
            if (!plotExpression.IsValid) {
				return new ExpressionOrException<PlotExpressionTypeChecked, ExpressionException>(plotExpression.ParseException);
            }

			var dataAxis = axis as IDataAxis;
			if (dataAxis != null && IsCyclicDueToReferredContinuousAxes(axis.Context.GetAncestor<Visualization>()?.GetAxes() ?? new IDataAxis[0], dataAxis)) {
				var ex = new ExpressionParseException(Elteno.Dxp.Application.Properties.Resources.ConfigurationError_CircularReferenceBetweenAxesDetected);
				ExceptionHelper.SetUserMessage(ex, Elteno.Dxp.Application.Properties.Resources.ConfigurationError_CircularReferenceBetweenAxesDetected, true);
				return new ExpressionOrException<PlotExpressionTypeChecked, ExpressionException>(ex);
			}

            // Only ExpressionTypeException is captured into the result; any other exception
            // propagates to the caller.
            try {
				string mainDataTableName;
				var context = CreateTypeCheckContext(axis, out mainDataTableName);
                return new ExpressionOrException<PlotExpressionTypeChecked, ExpressionException>(plotExpression.QualifyNames(mainDataTableName).CreateTypecheckedExpression(context, mainDataTableName));
            } catch (ExpressionTypeException e) {
                return new ExpressionOrException<PlotExpressionTypeChecked, ExpressionException>(e);
            }
        }

		private static StatelessDependencyDeclarer Column_Trigger = new StatelessDependencyDeclarer(Column_Trigger_);

        /// <summary>
        /// Follows the plot data model's values trigger, or never fires when the node has no
        /// PlotDataModel service.
        /// </summary>
        private static Trigger Column_Trigger_(DocumentNode node) {
            return ((Axis)node).Context.GetService<PlotDataModel>()?.ValuesTrigger ?? Trigger.NeverTrigger;
        }

		/// <summary>
		/// Looks up the view column named after the axis; null when the view or the column is
		/// missing.
		/// </summary>
		private static StatelessPropertyComputer<IDataColumn> Column_Compute = new StatelessPropertyComputer<IDataColumn>(node => {
			using (Timing.BeginBlock("Axis.Column_Compute")) {
				var that = ((Axis)node);
				var name = that.Name;
				var view = that.View;
				return Axis.GetDataColumn(name, view);
			}
		});

		/// <summary>
		/// A continuous expression gives Continuous when a continuous sub-axis exists, and a
		/// categorical one gives Categorical when a categorical sub-axis exists. Otherwise the mode
		/// falls back to whichever sub-axis exists: an axis with only a categorical sub-axis and a
		/// continuous expression is Categorical, and an axis with neither sub-axis is Categorical
		/// as well.
		/// </summary>
		private static StatelessPropertyComputer<AxisMode> AxisMode_Compute = new StatelessPropertyComputer<AxisMode>(node => {
            var that = (Axis)node;
			var expression = that.PlotExpression;

			if (null != that.GetContinuousAxis() && expression.IsContinuous) {
				return AxisMode.Continuous;
			}
			if (null != that.GetCategoricalAxis() && !expression.IsContinuous) {
				return AxisMode.Categorical;
			}

			if (null == that.GetContinuousAxis()) {
				return AxisMode.Categorical;
			} else {
				return AxisMode.Continuous;
			}
		});

		/// <summary>
		/// A categorical axis always reports String with a Temporary origin. For a continuous axis
		/// it fails with null outputs when the expression is invalid, empty or fails type checking;
		/// otherwise the first axis expression decides, with date-time binning giving DateTime,
		/// then any binning column type, then the typed expression's own type.
		/// </summary>
		internal bool TryComputeDataType(out DataType dataType, out ColumnOrigin columnOrigin) {
			using (Timing.BeginBlock("Axis.DataType_Compute")) {
				if (AxisMode.Categorical == AxisMode) {
					columnOrigin = ColumnOrigin.Temporary;
					dataType = DataType.String;
					return true;
				}

				if (!PlotExpression.IsValid || PlotExpression.IsEmpty) {
					columnOrigin = null;
					dataType = null;
					return false;
				}

				PlotExpressionTypeChecked typecheckedExpression;
				if (!PlotExpressionTypeChecked.TryGetExpression(out typecheckedExpression)) { // If typecheck failed there's no data type
					columnOrigin = null;
					dataType = null;
					return false;
				}
				var expression = typecheckedExpression.AxisExpressions[0];
                columnOrigin = typecheckedExpression.AxisExpressions[0].TypecheckedSyntaxTree.ColumnOrigin;

				if (PlotExpression.AxisExpressions[0].IsBinByDateTime) {
					dataType = DataType.DateTime;
					return true;
				} else {
					DataType dataTypeExprBinning;
					if (expression.TryGetBinningColumnDataType(out dataTypeExprBinning)) {
						dataType = dataTypeExprBinning;
						return true;
					}
					dataType = typecheckedExpression.AxisExpressions[0].DataType;
					return true;
				}
			}
		}

		/// <summary>
		/// Checks whether the axis has a PlotExpression with a single ColumnNamesLevel and returns all column names without
		/// asking for a DataView.
		/// </summary>
		internal bool TryGetCategoryKeysForSingleColumnNamesLevelWithoutForcingDataView(out List<CategoryKey> categoryKeys) {
			// Each unpivot category becomes a single-part key, in the data configuration's order.
			if (PlotExpression.IsSingleColumnNamesLevel) {
				PlotDataConfiguration configuration = Context.GetService<IPlotDataConfigurationProvider>().DataConfiguration;
				categoryKeys = new List<CategoryKey>();
				foreach (var item in configuration.UnpivotCategories) {
					categoryKeys.Add(new CategoryKey(new object[] {item}));
				}
				return true;
			} else {
				categoryKeys = null;
				return false;
			}
		}

		private static StatelessPropertyComputer<PlotExpressionParsed> PlotExpressionCompute = new StatelessPropertyComputer<PlotExpressionParsed>(PlotExpressionCompute_);

        /// <summary>
        /// Parses through the Expression getter, which first applies the pending name rewrite,
        /// using this axis as preprocessing context.
        /// </summary>
        private static PlotExpressionParsed PlotExpressionCompute_(DocumentNode node) {
			var that = (Axis)node;
            return PlotExpressionParsed.Create(that.Expression, that);
		}

        #region IRuleFormatter Members

        IDataFormatter IRuleFormatter.Formatter {
            get { return Formatter; }
        }

		/// <summary>
		/// A hierarchy formats as String; otherwise the type comes from the view's column
		/// properties, and a missing view or column yields Undefined with false.
		/// </summary>
		internal bool TryGetFormattingDataType(out DataType dataType) {
			var dataView = View;
			if (dataView == null) { // Can happen in serialization via CData
				dataType = DataType.Undefined;
				return false;
			}
			if (dataView.ContainsHierarchy(Name)) {
				dataType = DataType.String;
				return true;
			} else {
				ColumnOrigin notUsed;
				var properties = dataView.GetColumnProperties(Name, out notUsed);
				if (properties != null) {
					dataType = properties.DataType;
					return true;
				} else {
					dataType = DataType.Undefined;
					return false;
				}
			}
		}

		#endregion

		#region IDefinesImplicitDataProperties Members

		/// <summary>
		/// For an outer axis named "X" this yields "Axis.X.Expression", and under a Visualization
		/// also "Axis.X.DisplayName" and "Axis.X.ShortDisplayName"; an inner axis uses the
		/// "InnerAxis." prefix. The names must agree with GetProperties and with the pattern in
		/// DetectCircularExpressionsPropertyRegistry.
		/// </summary>
		IEnumerable<string> IDefinesImplicitDataProperties.GetPropertyNames() {
			var baseName = (IsInner ? "InnerAxis." : "Axis.") + Name + ".";
			yield return baseName + "Expression";
			if (Context.GetAncestor<Visualization>() != null) {
				yield return baseName + "DisplayName";
				yield return baseName + "ShortDisplayName";
			}
		}

		/// <summary>
		/// Values are lambdas read on demand, while the data table and axis name map are captured
		/// when the sequence is enumerated.
		/// </summary>
		IEnumerable<ImplicitlyDefinedDataProperty> IDefinesImplicitDataProperties.GetProperties() {
			var baseName = (IsInner ? "InnerAxis." : "Axis.") + Name + ".";
			yield return new ImplicitlyDefinedDataProperty(this, baseName + "Expression", Elteno.Dxp.Application.Properties.Resources.AxisExpressionImplicitPropertyDescription, () => Expression, typeof(string), null, false);

			var viz = Context.GetAncestor<Visualization>();
			if (viz != null) {
				var dataTable = viz.Data.DataTableReference;
				var axisNameMap = viz.GetAxisNameMap();
				yield return new ImplicitlyDefinedDataProperty(this, baseName + "DisplayName", Elteno.Dxp.Application.Properties.Resources.AxisDisplayNameImplicitPropertyDescription, () => JoinDisplayNames(dataTable, false, axisNameMap), typeof(string), null, false);
				yield return new ImplicitlyDefinedDataProperty(this, baseName + "ShortDisplayName", Elteno.Dxp.Application.Properties.Resources.AxisDisplayNameImplicitPropertyDescription, () => JoinDisplayNames(dataTable, true, axisNameMap), typeof(string), null, false);
			}
		}

		/// <summary>
		/// Returns an empty string for an unparsable expression; blank display names are dropped
		/// and the rest are joined by JoinWithoutDuplicates with ", ".
		/// </summary>
		private string JoinDisplayNames(IDataTable dataTable, bool shortNames, IDictionary<string, string> axisNameMap) {
			if (!PlotExpression.IsValid) {
				return string.Empty;
			}
			var displayNames = PlotExpression.AxisExpressions
				.Select(expr => expr.GetDisplayName(dataTable, false, shortNames, axisNameMap))
				.Where(displayName => !string.IsNullOrWhiteSpace(displayName))
				.ToArray();
			return Elteno.Dxp.Internal.StringExtensions.JoinWithoutDuplicates(displayNames, ", ");
		}

		/// <summary>
		/// Looks the name up case-insensitively among GetProperties and returns null when none
		/// matches.
		/// </summary>
		ImplicitlyDefinedDataProperty IDefinesImplicitDataProperties.GetProperty(string propertyName) {
			return ((IDefinesImplicitDataProperties)this).GetProperties().FirstOrDefault(property => property.Name.Equals(propertyName, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Every implicit property shares the Expression trigger, whatever name is asked for.
		/// </summary>
		Trigger IDefinesImplicitDataProperties.GetTrigger(string propertyName) {
			return Trigger.CreatePropertyTrigger(this, PropertyNames.Expression);
		}

		#endregion

		/// <summary>
		/// Only a continuous axis with a column adds a numeric cursor and a WhereAllValid
		/// condition; otherwise the builder is left unchanged.
		/// </summary>
		internal void FilterContinuousNulls(DataRowCursorBuilder cursorBuilder) {
			if (AxisMode.Continuous == AxisMode && Column != null) {
				var cursor = cursorBuilder.CreateNumeric(Column);
				cursorBuilder.WhereAllValid(new[] { cursor });
			}
		}

  		/// <summary>
  		/// Verifies that a the provided expression is valid and is accepted at this time
  		/// </summary>
  		/// <param name="expressionText">The expression</param>
        internal void ValidateExpressionAboutToBeSet(string expressionText) {
			ValidateExpressionAboutToBeSet(expressionText, false);
		}

		/// <summary>
		/// Parses the candidate text with a preprocessor context over all tables and a wrapping
		/// registry in which this axis's Expression property already returns the candidate, so a
		/// reference to itself is seen. Parse errors throw unless tolerated; parsed text must fit a
		/// sub-axis this axis has, else a user-facing ExpressionParseException is thrown.
		/// </summary>
		private void ValidateExpressionAboutToBeSet(string expressionText, bool allowParseErrors) {
			var expressionPrefix = (IsInner ? "InnerAxis." : "Axis.") + Name + ".";

			var expressionPropertyName = expressionPrefix + "Expression";
			var displayNamePropertyName = expressionPrefix + "DisplayName";

			var internalDataManager = Context.GetService<DataManager>();
			var dataTables = new Dictionary<string, IDataTable>();
			if (internalDataManager != null) {
				foreach (var table in internalDataManager.Tables) {
					dataTables.Add(table.Name, table);
				}
			}
			var registry = Context.GetService<IDataPropertyRegistry>();
			// The wrapper makes both the Expression and the DisplayName properties resolve to the
			// new text instead of the stored one.
			var prepData = Elteno.Dxp.Data.Expressions.Preprocessing.PreprocessorContext.From(dataTables, new DetectCircularExpressionsPropertyRegistry(expressionText, expressionPropertyName, registry));
			var ar = PlotExpressionParsed.Create(expressionText, prepData);
			if (!ar.IsValid) {
				// Even when parse errors are tolerated, text mentioning this axis's own
				// properties, such as "${Axis.X.Expression}" or "${Axis.X.DisplayName}" for an
				// outer axis named "X", still throws.
				if (!allowParseErrors || expressionText.ContainsOrdinal(Localization.FormatInvariant("${{{0}}}", expressionPropertyName)) || expressionText.ContainsOrdinal(Localization.FormatInvariant("${{{0}}}", displayNamePropertyName))) {
					throw ar.ParseException;
				}
			} else {
				if (ar.IsContinuous && null == GetContinuousAxis()) {
					throw ExceptionHelper.SetUserMessage(new ExpressionParseException("Continuous expression not allowed."), Elteno.Dxp.Application.Properties.Resources.CustomExpression_ContinuouslNotSupported, true);
				}
				if (!ar.IsContinuous && null == GetCategoricalAxis()) {
					throw ExceptionHelper.SetUserMessage(new ExpressionParseException("Categorical expression not allowed."), Elteno.Dxp.Application.Properties.Resources.CustomExpression_CategoricalNotSupported, true);
				}
			}
		}

		/// <summary>
		/// Parameterized axes tolerate parse errors in new text; validation runs before storing, so
		/// rejected text leaves the current expression untouched.
		/// </summary>
		private void SetExpression(string expressionText) {
			var isParameterized = IsParameterized;
			ValidateExpressionAboutToBeSet(expressionText, isParameterized);

            expressionTexts.SetExpression(expressionText);
        }

		/// <summary>
		/// Registry used only while validating a candidate expression: lookups go to the parent
		/// registry with this axis's expression and any axis display name swapped, while the
		/// enumeration and snapshot members throw NotSupportedException.
		/// </summary>
		private sealed class DetectCircularExpressionsPropertyRegistry : IDataPropertyRegistry {
            private readonly string newExpression;
			private readonly string expressionPropertyName;
			private readonly IDataPropertyRegistry parentRegistry;

			public DetectCircularExpressionsPropertyRegistry(string newExpression, string expressionPropertyName, IDataPropertyRegistry parentRegistry) {
                this.newExpression = newExpression;
				this.expressionPropertyName = expressionPropertyName;
				this.parentRegistry = parentRegistry;
            }

            public bool ContainsProperty(DataPropertyClass propertyClass, string propertyName) {
				return parentRegistry.ContainsProperty(propertyClass, propertyName);
            }

            /// <summary>
            /// Swaps only this axis's Expression in the Document class, matched case-insensitively;
            /// DisplayName lookups are not rewritten on this path.
            /// </summary>
            public IDataProperty GetProperty(DataPropertyClass propertyClass, string propertyName) {
				var original = parentRegistry.GetProperty(propertyClass, propertyName);
                if (propertyClass == DataPropertyClass.Document && propertyName.Equals(expressionPropertyName, StringComparison.OrdinalIgnoreCase)) {
                    return new WrappedExpressionProperty(original, newExpression);
                }
				return original;
            }

            /// <summary>
            /// For the Document class, this axis's Expression returns the candidate text when the
            /// parent knows the property. Any name matching the DisplayName pattern is redirected
            /// to the matching expression placeholder, so "InnerAxis.Y.DisplayName" resolves to
            /// "${InnerAxis.Y.Expression}" and a chain of display names can reach the candidate.
            /// </summary>
            public bool TryGetProperty(DataPropertyClass propertyClass, string propertyName, out IDataProperty property) {
				if (propertyClass == DataPropertyClass.Document) {
					if (propertyName.Equals(expressionPropertyName, StringComparison.OrdinalIgnoreCase)) {
						IDataProperty original;
						if (parentRegistry.TryGetProperty(propertyClass, propertyName, out original)) {
							property = new WrappedExpressionProperty(original, newExpression);
							return true;
						} else {
							property = null;
							return false;
						}
					} else {
						var match = Regex.Match(propertyName, @"(Inner)?Axis.(\w+).DisplayName");
						if (match.Success) {
							var inner = match.Groups[1].Success ? match.Groups[1].Value : string.Empty;
							var name = match.Groups[2].Value;
							IDataProperty original;
							if (parentRegistry.TryGetProperty(propertyClass, propertyName, out original)) {
								property = new WrappedExpressionProperty(original, "${" + inner + "Axis." + name + ".Expression}");
								return true;
							} else {
								property = null;
								return false;
							}
						}
					}
				}
				return parentRegistry.TryGetProperty(propertyClass, propertyName, out property);
			}

            public IDataPropertyContainer GetStandardProperties() {
                throw new NotSupportedException();
            }

            public IEnumerable<IDataProperty> GetProperties(DataPropertyClass propertyClass) {
                throw new NotSupportedException();
            }

            public IDataPropertyRegistry CreateSnapshotSafe() {
                throw new NotSupportedException();
            }

            public IEnumerable<string> FilterProperties(DataPropertyClass propertyClass, IEnumerable<string> propertyNames, Predicate<IDataProperty> predicate) {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Copies every metadata member from the original property and replaces only Value with
            /// the substituted text.
            /// </summary>
            private sealed class WrappedExpressionProperty : IDataProperty {
                private readonly IDataProperty original;
                private readonly string newExpression;

                public WrappedExpressionProperty(IDataProperty original, string newExpression) {
                    this.original = original;
                    this.newExpression = newExpression;
                }

                #region IDataProperty Members

                public DataType DataType {
                    get { return original.DataType; }
                }

                public string Description {
                    get { return original.Description; }
                }

                public bool HasInheritedType {
                    get { return original.HasInheritedType; }
                }

                public bool HasDefaultValue {
                    get { return original.HasDefaultValue; }
                }

                public bool IsCalculated {
                    get { return original.IsCalculated; }
                }

                public bool IsListValued {
                    get { return original.IsListValued; }
                }

                public bool IsPropagated {
                    get { return original.IsPropagated; }
                }

                public bool IsPersistent {
                    get { return original.IsPersistent; }
                }

                public bool IsStandard {
                    get { return original.IsStandard; }
                }

                public bool IsUserEditable {
                    get { return original.IsUserEditable; }
                }

                public bool IsUserVisible {
                    get { return original.IsUserVisible; }
                }

                public bool IsDeletable {
                    get { return original.IsDeletable; }
                }

                public string Name {
                    get { return original.Name; }
                }

                public object Value {
                    get { return newExpression; }
                }

                public Type ValueType {
                    get { return original.ValueType; }
                }

                #endregion
            }
        }
    }
}
