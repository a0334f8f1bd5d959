/*
 * Holds one continuous plot expression as text and exposes the data column that the plot data
 * model computes for it, along with that expression's parsed form, type-checked form, data type
 * and row mapper. The text lives in a PreprocessorNode; the parsed form, the type-checked form,
 * the row mapper and the parameterized flag are runtime properties that are recomputed when their
 * triggers fire. Two invariant keepers keep text and names in step. UpdateNameMapper rebuilds the
 * qualified name mapper when the table reference or the preprocessed expression changes, and
 * UpdateExpression rewrites the text when a mapped name is renamed. The serialization constructor
 * stores data from older persisted versions as compatibility items, which ResolveCompatibility
 * later turns back into an expression and a mapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.NameMappers;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Contains information about an expression-driven columns plot description element.
	/// </summary>
	[Serializable]
	[PersistenceVersion(12, 0)]
	[ApiVersion("2.0")]
	[StateAwareSerialization]
	public abstract class ExpressionColumn : DocumentNode, IExpressionColumn, IRowValueProvider, ISupportedDataTypeConstraint
	{
		/// <summary>
		/// Source of the Expression property: keeps both the input text and its preprocessed form,
		/// and is registered as a read-only property so it is serialized with the node.
		/// </summary>
		private readonly PreprocessorNode expressionTexts;
		/// <summary>
		/// Maps the names used in the expression to tables and columns; UpdateNameMapper fills it
		/// and UpdateExpression reads it back to rewrite the text after a rename.
		/// </summary>
		private readonly QualifiedNameMapper qualifiedNameMapper;
		/// <summary>
		/// Key of this column in the plot data view, also used as the error key and as the prefix
		/// of the numeric companion column; it is not carried over by save, clone or fragment
		/// copies.
		/// </summary>
		private readonly string id = Guid.NewGuid().ToString();

		/// <summary>
		/// Runtime properties are not serialized; both constructors recreate them through
		/// InitRuntimeProperties after the read-only properties exist.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<ContinuousRowMapper> rowMapper;
		[NonSerialized]
		private readonly RuntimeProperty<PlotExpressionParsed> plotExpressionParsed;
		[NonSerialized]
		private readonly RuntimeProperty<ExpressionOrException<PlotExpressionTypeChecked, ExpressionException>> plotExpressionTypeChecked;
		[NonSerialized]
		private readonly RuntimeProperty<bool> isParameterized;

		/// <summary>
		/// Creates the preprocessor node and the name mapper before the runtime properties, in the
		/// same order the deserialization constructor uses.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal ExpressionColumn(string expression)
		{
			Robustness.ValidateArgumentNotNull("expression", expression);
			this.CreateReadOnlyProperty<PreprocessorNode>(PrivatePropertyNames.ExpressionTexts, new PreprocessorNode(expression), out expressionTexts);
			this.CreateReadOnlyProperty<QualifiedNameMapper>(PrivatePropertyNames.QualifiedNameMapper, new QualifiedNameMapper(), out qualifiedNameMapper);
			this.InitRuntimeProperties(out rowMapper, out plotExpressionParsed, out plotExpressionTypeChecked, out isParameterized);
		}

		/// <summary>
		/// Only the first axis expression is pretty-printed into the text; the Validate call then
		/// requires that there was exactly one.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal ExpressionColumn(PlotExpressionParsed singleExpression)
			: this(singleExpression.AxisExpressions[0].PrettyPrint())
		{
			Robustness.Validate(singleExpression.AxisExpressions.Count == 1, "Should only be one subexpression in the plotexpression");
		}

		[DoNotUseOutsideAssembly]
		internal ExpressionColumn(AxisExpressionParsed singleExpression)
			: this(singleExpression.PrettyPrint())
		{
		}

		/// <summary>
		/// This is the name of a property in this type.
		/// </summary>
		/// <remarks>Do not use these property names directly, use the ones in PropertyNames.</remarks>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// This is the name of the Expression property in this type.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName Expression = CreatePropertyName("Expression");

			/// <summary>
			/// Name for the plot description property.
			/// </summary>
			internal static readonly PropertyName DataConfiguration = CreatePropertyName("DataConfiguration");

			/// <summary>
			/// This is the name of the Column property in this type.
			/// </summary>
			internal static readonly PropertyName Column = CreatePropertyName("Column");

			/// <summary>
			/// This is the name of the RowMapper property in this type.
			/// </summary>
			internal static readonly PropertyName RowMapper = CreatePropertyName("RowMapper");

			/// <summary>
			/// Relayed from the raw Expression property of expressionTexts, see
			/// ExpressionTextTrigger_.
			/// </summary>
			internal static readonly PropertyName ExpressionText = CreatePropertyName("ExpressionText");
		}

		/// <summary>
		/// Names used only inside this class, for invariant keepers, runtime properties and
		/// serialization keys.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			public static readonly PropertyName Id = CreatePropertyName("Id");
			public static readonly PropertyName NameMapper = CreatePropertyName("NameMapper");
			public static readonly PropertyName QualifiedNameMapper = CreatePropertyName("QualifiedNameMapper");
			public static readonly PropertyName ExpressionTexts = CreatePropertyName("ExpressionTexts");
			public static readonly PropertyName PlotExpressionParsed = CreatePropertyName("PlotExpressionParsed");
			public static readonly PropertyName PlotExpressionTypeChecked = CreatePropertyName("PlotExpressionTypeChecked");
			public static readonly PropertyName IsParametrized = CreatePropertyName("IsParametrized");
			public static readonly PropertyName UpdateExpression = CreatePropertyName("UpdateExpression");
			public static readonly PropertyName UpdateNameMapper = CreatePropertyName("UpdateNameMapper");
		}

		/// <summary>
		/// Fires when the preprocessed text of expressionTexts changes; shared by the Expression
		/// relay, the parse trigger and the name mapper keeper.
		/// </summary>
		private static readonly StatelessDependencyDeclarer PreprocessedExpressionTrigger =
			PreprocessedExpressionTrigger_;
		
		/// <summary>
		/// Given the current table, observes column renames and changes to the column list; it is
		/// passed as a mutable trigger so it follows the table reference when that changes.
		/// </summary>
		private static readonly ReferenceTriggerDeclarer<DataTable> UpdateNameMapperTableReferenceTrigger =
			UpdateNameMapperTableReferenceTrigger_;

		/// <summary>
		/// Registers two invariant keepers and one handler that together keep the expression text,
		/// the name mapper and the table columns consistent.
		/// </summary>
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);

			// A rename of any mapped reference under qualifiedNameMapper marks the expression text
			// stale, and UpdateExpression rewrites it.
			eventManager.AddInvariantKeeper(UpdateExpression, PrivatePropertyNames.UpdateExpression,
				Trigger.CreateSubTreeTrigger(qualifiedNameMapper, typeof(MapperReference), MapperReference.PropertyNames.Name));

			// Node and property name of the table reference; subclasses can point this at another
			// table.
			var dataTableReference = GetDataTableReferenceProperty();
			// The mapper is rebuilt when the table reference changes or when the preprocessed
			// expression changes.
			eventManager.AddInvariantKeeper(UpdateNameMapper, PrivatePropertyNames.UpdateNameMapper,
				Trigger.CreateCompositeTrigger(Trigger.CreatePropertyTrigger(dataTableReference.Item1, dataTableReference.Item2), PreprocessedExpressionTrigger(this)));
			// Runs on column renames or additions and removals in the current table, and on data
			// properties attaching or detaching, but only acts when the mapper reports itself
			// broken.
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView,
				(_, __) =>
					{
						if (qualifiedNameMapper.IsBroken)
						{
							// If one of the referenced columns is deleted, the cached name mapper has to be repaired via an invariant
							UpdateNameMapper();
						}
					},
				Trigger.CreateMutablePropertyTrigger(dataTableReference.Item1, dataTableReference.Item2, UpdateNameMapperTableReferenceTrigger),
				Trigger.CreateSubTreeTrigger(base.Context.GetService<DataManager>().Properties, typeof(DataProperty),
											 DocumentNode.PropertyNames.IsAttached));
		}

		/// <summary>
		/// Default reference is the VisualizationData service's DataTableReference, the same table
		/// that GetDataTable returns by default.
		/// </summary>
		internal virtual (DocumentNode, PropertyName) GetDataTableReferenceProperty()
		{
			return (Context.GetService<VisualizationData>(), VisualizationData.PropertyNames.DataTableReference);
		}

		/// <summary>
		/// Composite of a rename of any DataColumn and a change to the Items of the column
		/// collection.
		/// </summary>
		private static Trigger UpdateNameMapperTableReferenceTrigger_(DataTable table)
		{
			return Trigger.CreateCompositeTrigger(
				Trigger.CreateSubTreeTrigger(table.Columns, typeof(DataColumn), DataColumn.PropertyNames.Name),
				Trigger.CreatePropertyTrigger(table.Columns, DataColumnCollection.PropertyNames.Items));
		}

		protected override void OnConfigure()
		{
			base.OnConfigure();
		}

		/// <summary>
		/// Builds the mapper once after configuration, so it is populated before any trigger has
		/// fired.
		/// </summary>
		protected override void OnConfigured()
		{
			base.OnConfigured();
			UpdateNameMapper();
		}

		/// <summary>
		/// Rewrites the text with names re-mapped through qualifiedNameMapper, using the current
		/// table name for unqualified names, and keeps comments in the printed result.
		/// </summary>
		private void UpdateExpression()
		{
			var dataTable = GetDataTable();
			// Skipped when there is no table, when the parse is invalid or empty, or when
			// preprocessing changed the text, so input that holds preprocessor entities stays as
			// typed.
			if (dataTable != null && IsValid && expressionTexts.InputExpression.Equals(expressionTexts.PreProcessedExpression))
			{
				var tableName = dataTable.Name;
				// Goes through the Expression setter, which returns early when the text is already
				// equal, so a rewrite that changes nothing raises no change.
				Expression = PlotExpressionParsed.ReMapPossiblyUnqualifiedNames(qualifiedNameMapper, tableName)
					.PrettyPrint(PrettyPrintContext.DefaultWithComments);
			}
		}

		/// <summary>
		/// Reading this ensures the UpdateExpression invariant through PlotExpressionParsed; an
		/// empty expression counts as invalid.
		/// </summary>
		internal bool IsValid
		{
			get { return PlotExpressionParsed.IsValid && !PlotExpressionParsed.IsEmpty; }
		}

		/// <summary>
		/// True under a PieMarker ancestor; View then prefers the plot data model's InnerView.
		/// </summary>
		internal virtual bool IsInner
		{
			get { return Context.GetAncestor<PieMarker>() != null; }
		}

		bool IExpressionColumn.IsInner
		{
			get { return IsInner; }
		}

		[Protected]
		internal DataView2 View
		{
			// Inner columns fall back to the main View when no InnerView exists; the result can be
			// null, and Column and NumericColumn check for that.
			get
			{
				var data = Context.GetService<PlotDataModel>();
				if (IsInner && data.InnerView != null)
				{
					return data.InnerView;
				}
				return data.View;
			}
		}

		internal PlotExpressionParsed PlotExpressionParsed
		{
			get
			{
				// Applies any pending rename to the text before returning the cached parse.
				EnsureInvariantHolds(PrivatePropertyNames.UpdateExpression);
				return plotExpressionParsed.Value;
			}
			set
			{
				// Only a valid, single, continuous expression is accepted; its InputString is
				// stored as the text, so the runtime property is recomputed from it rather than
				// assigned.
				if (value.IsValid && value.AxisExpressions.Count == 1 && value.IsContinuous)
				{
					Expression = value.InputString;
					return;
				}
				throw ExceptionHelper.InvalidOperation("Invalid plot expression to put on an expression column");
			}
		}

		internal string DisplayName
		{
			get
			{
				// The map stays null when there is no Visualization ancestor.
				IDictionary<string, string> axisNameMap = null;
				var visualization = Context.GetAncestor<Visualization>();
				if (visualization != null)
				{
					axisNameMap = visualization.GetAxisNameMap();
				}

				// Empty for an invalid column; otherwise the first axis expression's display name,
				// resolved against the table reference and the axis name map.
				return !IsValid ? string.Empty : PlotExpressionParsed.AxisExpressions[0].GetDisplayName(Context.GetService<VisualizationData>().DataTableReference, false, false, axisNameMap);
			}
		}

		bool IExpressionColumn.IsEmpty
		{
			get { return PlotExpressionParsed.IsEmpty; }
		}

		internal ExpressionOrException<PlotExpressionTypeChecked, ExpressionException> PlotExpressionTypeChecked
		{
			get
			{
				// Applies any pending rename first so that the type check matches the current
				// text.
				EnsureInvariantHolds(PrivatePropertyNames.UpdateExpression);
				return plotExpressionTypeChecked.Value;
			}
		}

		private void UpdateNameMapper()
		{
			// Clearing and refilling the mapper happen in one internal transaction, so observers
			// see a single change.
			InternalTransaction(() =>
				{
					qualifiedNameMapper.Clear();
					var dataTable = GetDataTable();
					var dataManager = Context.GetService<DataManager>();
					// The mapper stays empty when there is no table or the parse is invalid or
					// empty.
					if (dataTable != null && IsValid)
					{
						// Names are qualified with the current table name before they are added,
						// so unqualified references resolve against that table.
						var qualifiedExpression = PlotExpressionParsed.QualifyNames(dataTable.Name);
						qualifiedNameMapper.Add(qualifiedExpression, dataManager.Tables, dataTable.Name);
					}
				});
		}

		internal virtual DataTable GetDataTable()
		{
			// Can be null when no table is set; UpdateExpression and UpdateNameMapper check for
			// that.
			return Context.GetService<VisualizationData>().DataTableReference;
		}

		private readonly static StatelessPropertyComputer<PlotExpressionParsed> PlotExpressionParsedCompute =
			node =>
				{
					var column = (ExpressionColumn)node;
					// Parses the current text with the column itself as the preprocessor context.
					var expr = PlotExpressionParsed.Create(column.Expression, column);
					if (expr.IsValid && !expr.IsEmpty)
					{
						// A continuous single expression is kept; a continuous one with several
						// subexpressions becomes a continuous error expression; a categorical one
						// becomes a categorical error expression. Both error forms keep the input
						// string generator and the used preprocessor variables.
						return expr.IsContinuous
									? (expr.IsSingle
										? expr
										: PlotExpressionParsed.CreateContinuousErrorExpression(expr.InputStringGenerator,
																							   expr.UsedPreprocessorVariables,
																							   new ExpressionParseException(
																								   "An expression column can only have a single expression")))
									: PlotExpressionParsed.CreateCategoricalErrorExpression(expr.InputStringGenerator, expr.UsedPreprocessorVariables, new ExpressionParseException("An expression column can only have a continuous expression"));
					}
					// Invalid or empty parses are returned as they are, so IsValid reports them.
					return expr;
				};

		/// <summary>
		/// The parse is recomputed whenever the preprocessed text changes.
		/// </summary>
		private readonly static StatelessDependencyDeclarer PlotExpressionParsedTrigger =
			PreprocessedExpressionTrigger;

		private readonly static StatelessDependencyDeclarer PlotExpressionTypeCheckedTrigger =
			PlotExpressionTypeCheckedTrigger_;

		private readonly static StatelessPropertyComputer<ExpressionOrException<PlotExpressionTypeChecked, ExpressionException>>
			PlotExpressionTypeCheckedCompute = PlotExpressionTypeCheckedCompute_;

		readonly static StatelessDependencyDeclarer RowMapper_Trigger =
			RowMapper_Trigger_;

		/// <summary>
		/// Returns null when there is no data column or the range is invalid; the range comes from
		/// the numeric column when there is one, else from the data column, and is passed in both
		/// range positions.
		/// </summary>
		readonly static StatelessPropertyComputer<ContinuousRowMapper> RowMapper_Compute =
			node =>
				{
					var column=((ExpressionColumn) node);
					var dataColumn=column.Column;
					if (dataColumn != null)
					{
						var numericColumn = column.NumericColumn;
						var range = Visualization.GetNumericRange(numericColumn ?? dataColumn, false);
						if (range.IsValidRange)
						{
							return ContinuousRowMapper.Create(dataColumn, numericColumn, null, range, range, null);
						}
					}
					return null;
				};

		private static readonly StatelessDependencyDeclarer IsParameterizedTrigger = IsParametrizedTrigger_;
		private static readonly StatelessDependencyDeclarer ExpressionTextTrigger = ExpressionTextTrigger_;
		private static readonly StatelessDependencyDeclarer DataConfiguration_Trigger = DataConfiguration_Trigger_;

		/// <summary>
		/// The out parameters shadow the fields, so each constructor passes its own fields for
		/// assignment.
		/// </summary>
		private void InitRuntimeProperties(out RuntimeProperty<ContinuousRowMapper> rowMapper, out RuntimeProperty<PlotExpressionParsed> plotExpressionParsed, out RuntimeProperty<ExpressionOrException<PlotExpressionTypeChecked, ExpressionException>> plotExpressionTypeChecked, out RuntimeProperty<bool> isParametrized)
		{
			CreateEventRelay(PropertyNames.DataConfiguration, DataConfiguration_Trigger);
			// Expression change events are raised from the preprocessed text, not from the raw
			// input text.
			CreateEventRelay(PropertyNames.Expression, PreprocessedExpressionTrigger);
			CreateEventRelay(PropertyNames.ExpressionText, ExpressionTextTrigger);

			CreateRuntimeProperty(PropertyNames.RowMapper, out rowMapper, RowMapper_Trigger, RowMapper_Compute);

			// Column changes follow the plot data model's ValuesTrigger, or never fire when no
			// PlotDataModel service exists.
			CreateEventRelay(PropertyNames.Column, _ => Context.GetService<PlotDataModel>()?.ValuesTrigger ?? Trigger.NeverTrigger);

			CreateRuntimeProperty(PrivatePropertyNames.PlotExpressionParsed, out plotExpressionParsed, PlotExpressionParsedTrigger, PlotExpressionParsedCompute);
			CreateRuntimeProperty(PrivatePropertyNames.PlotExpressionTypeChecked, out plotExpressionTypeChecked, PlotExpressionTypeCheckedTrigger, PlotExpressionTypeCheckedCompute);
			CreateRuntimeProperty(PrivatePropertyNames.IsParametrized, out isParametrized, IsParameterizedTrigger, IsParametrizedCompute);
		}

		/// <summary>
		/// IsParameterized is recomputed when expressionTexts reports whether preprocessor entities
		/// are present.
		/// </summary>
		private static Trigger IsParametrizedTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(((ExpressionColumn)node).expressionTexts, PreprocessorNode.PropertyNames.IsPreprocessorEntitiesPresent);
		}

		private static bool IsParametrizedCompute(DocumentNode node)
		{
			var column = (ExpressionColumn)node;
			return column.expressionTexts.IsPreprocessorEntitiesPresent;
		}

		private static Trigger ExpressionTextTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(((ExpressionColumn) node).expressionTexts, PreprocessorNode.PropertyNames.Expression);
		}

		private static Trigger PreprocessedExpressionTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(((ExpressionColumn)node).expressionTexts, PreprocessorNode.PropertyNames.PreProcessedExpression);
		}

		/// <summary>
		/// Data configuration changes on expression changes and on attach, validity, name or
		/// reference changes of mapped references, and on property changes of data function
		/// references.
		/// </summary>
		private static Trigger DataConfiguration_Trigger_(DocumentNode node)
		{
			var column = (ExpressionColumn) node;
			return Trigger.CreateCompositeTrigger(Trigger.CreatePropertyTrigger(column, ExpressionColumn.PropertyNames.Expression),
				Trigger.CreateSubTreeTrigger(column.qualifiedNameMapper, typeof(MapperReference),
											 DocumentNode.PropertyNames.IsAttached, MapperReference.PropertyNames.IsValid,
											 MapperReference.PropertyNames.Name, MapperReference.PropertyNames.Reference),
				Trigger.CreateSubTreeTrigger(column.qualifiedNameMapper, typeof (DataFunctionExpressionNodeReference),
											MapperReference.PropertyNames.Properties));
		}

		/// <summary>
		/// The type check is recomputed on reparse, on value or validity changes of preprocessor
		/// references, on changes in the qualified mapper, and on the visualization's axes
		/// type-check trigger when a Visualization ancestor exists.
		/// </summary>
		private static Trigger PlotExpressionTypeCheckedTrigger_(DocumentNode node)
		{
			var column = (ExpressionColumn)node;
			var visualization = column.Context.GetAncestor<Visualization>();

			return Trigger.CreateCompositeTrigger(
				PlotExpressionParsedTrigger(column),
				Trigger.CreateSubTreeTrigger(column.expressionTexts, typeof(MapperReference), MapperReference.PropertyNames.Values, MapperReference.PropertyNames.IsValid),
				Trigger.CreateSubTreeTrigger(column.qualifiedNameMapper, typeof(MapperReference), MapperReference.PropertyNames.Reference, MapperReference.PropertyNames.IsValid, MapperReference.PropertyNames.Properties),
				Trigger.CreateSubTreeTrigger(column.qualifiedNameMapper, typeof(DataTableReference), MapperReference.PropertyNames.Name),
				visualization?.GetAxesTypeCheckedTrigger());
		}

		private static ExpressionOrException<PlotExpressionTypeChecked, ExpressionException> PlotExpressionTypeCheckedCompute_(DocumentNode node)
		{
			// The axis holds an identical property in the visualization, so use implementation in Axis class
			return Axis.TypeCheckPlotExpression(((ExpressionColumn) node).PlotExpressionParsed, node);
		}

		/// <summary>
		/// The row mapper follows the Column relay, so it is rebuilt whenever the plot values
		/// change.
		/// </summary>
		private static Trigger RowMapper_Trigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(node, ExpressionColumn.PropertyNames.Column);
		}
		
		public string Expression
		{
			[ApiVersion("2.0")]
			get
			{
				// A pending rename is applied before the text is returned.
				EnsureInvariantHolds(PrivatePropertyNames.UpdateExpression);
				return expressionTexts.InputExpression;
			}
			[ApiVersion("2.0")]
			set
			{
				// Null is rejected; an equal value returns early without touching the preprocessor
				// node, so no change is raised.
				Robustness.ValidateArgumentNotNull("value", value);
				if (Expression == value)
				{
					return;
				}
				expressionTexts.SetExpression(value);
			}
		}

		internal AxisExpressionParsed InternalExpression
		{
			get
			{
				// For a valid column this is the only axis expression, since the parse compute
				// turns multi-expression input into an error expression.
				return PlotExpressionParsed.AxisExpressions[0];
			}
			set
			{
				Robustness.ValidateArgumentNotNull("value", value);
				// Stored as pretty-printed text, so the parse is recomputed from that text.
				Expression = value.PrettyPrint();
			}
		}

		AxisExpressionParsed IExpressionColumn.InternalExpression
		{
			get { return InternalExpression; }
			set { InternalExpression = value; }
		}

		internal AxisExpressionTypeChecked InternalExpressionTypeChecked
		{
			get
			{
				// Callers that cannot be sure of validity use TryGetTypeCheckedInternalExpression,
				// which checks it first.
				return PlotExpressionTypeChecked.Expression.AxisExpressions[0];
			}
		}

		AxisExpressionTypeChecked IExpressionColumn.InternalExpressionTypeChecked
		{
			get { return InternalExpressionTypeChecked; }
		}

		bool IExpressionColumn.IsValid
		{
			get { return IsValid; }
		}

		bool IExpressionColumn.ErrorIfInvalid
		{
			get { return ErrorIfInvalid; }
		}

		/// <summary>
		/// The plot data model keeps errors keyed by this column's Id.
		/// </summary>
		internal virtual string ErrorMessage => Context.GetService<PlotDataModel>().GetError(Id);

		string IExpressionColumn.ErrorKey
		{
			get { return Id; }
		}
		
		internal virtual string Id
		{
			get { return id; }
		}

		internal IExpressionColumn DataConfiguration
		{
			// The column itself acts as its data configuration.
			get { return this; }
		}
		
		internal IRowValueProvider VirtualColumnsRowValueProvider
		{
			get { return this; }
		}

		internal IDataColumn Column
		{
			get
			{
				// Updating the plot data model first makes the view reflect the current
				// configuration before the lookup.
				Context.GetService<PlotDataModel>().Update();
				DataView2 view = View;
				if (view == null)
				{
					return null;
				}

				// Null when there is no view or the view has no column under Id; a hierarchy is
				// wrapped in CachedHierarchyColumn, any other column in CachedDataColumn.
				IDataColumn column;
				if (!view.TryGetColumn(Id, out column))
				{
					return null;
				}
				
				if (view.ContainsHierarchy(Id))
				{
					return new CachedHierarchyColumn(DataColumn.GetImplementationHierarchy(column));
				}
				return new CachedDataColumn(DataColumn.GetImplementationColumn(column));
			}
		}

		internal IDataColumn NumericColumn
		{
			get
			{
				Context.GetService<PlotDataModel>().Update();
				DataView2 view = View;
				if (view == null)
				{
					return null;
				}
				// The numeric companion is only looked up when a subclass enables
				// GenerateNumericColumn, under Id with "_Numeric" appended, for example "abc"
				// becomes "abc_Numeric".
				if (!GenerateNumericColumn)
				{
					return null;
				}
				IDataColumn column;
				if (!view.TryGetColumn(Id + "_Numeric", out column))
				{
					return null;
				}
				return new CachedDataColumn(DataColumn.GetImplementationColumn(column));
			}
		}

		bool IExpressionColumn.GenerateNumericColumn
		{
			get { return GenerateNumericColumn; }
		}

		internal virtual bool GenerateNumericColumn
		{
			get { return false; }
		}

		internal virtual bool ErrorIfInvalid
		{
			get { return true; }
		}

		internal bool HasColumn
		{
			// Only checks that a view exists and the parse is valid, not that the view actually
			// holds the column.
			get { return View != null && IsValid; }
		}

		internal DataType DataType
		{
			get
			{
				// Undefined when either the parse or the type check is invalid.
				if (!IsValid || !PlotExpressionTypeChecked.IsValid)
				{
					return DataType.Undefined;
				}
				return PlotExpressionTypeChecked.Expression.AxisExpressions[0].DataType;
			}
		}

		internal string ContentType
		{
			get
			{
				if (!IsValid || !PlotExpressionTypeChecked.IsValid)
				{
					return string.Empty;
				}
				// Empty string when either the parse or the type check is invalid; otherwise the
				// ContentType property of the first type-checked axis expression.
				return (string) PlotExpressionTypeChecked.Expression.AxisExpressions[0].Properties.GetProperty("ContentType");
			}
		}

		internal ContinuousRowMapper RowMapper
		{
			// Cached value; null when RowMapper_Compute found no column or no valid range.
			get { return rowMapper.Value; }
		}

		protected override object GetService(Type serviceType)
		{
			return base.GetService(serviceType);
		}

		/// <summary>
		/// Deserialization: restores the Id, the text and the mapper according to the persisted
		/// version and the kind of copy, then recreates the runtime properties last.
		/// </summary>
		protected ExpressionColumn(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
			var tempId = Guid.NewGuid();
			id = tempId.ToString();
			// Save, clone and fragment copies get a fresh Id so they do not share a view key with
			// the source; other contexts restore the stored Id.
			if (context.IsPersistenceOrCloneOrFragmentSerialization())
			{
				tempId = Guid.NewGuid();
				id = tempId.ToString();
			}
			else
			{
				DeserializeReadOnlyProperty<string>(info, context, PrivatePropertyNames.Id, out id);
			}
			var persistedVersion = GetPersistedVersion(info, context, typeof(ExpressionColumn));
			// Major version 6 and later store the preprocessor node; older data only has the plain
			// Expression string, which is wrapped in a new node.
			if (persistedVersion.MajorVersion >= 6)
			{
				DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ExpressionTexts, out expressionTexts);
			}
			else
			{
				var expression = info.GetString(PropertyNames.Expression.Internals.Name);
				this.CreateReadOnlyProperty<PreprocessorNode>(PrivatePropertyNames.ExpressionTexts, new PreprocessorNode(expression), out expressionTexts);
			}

			// Marks the load so that ResolveCompatibility rebuilds the mapper and converts the
			// expression.
			if (persistedVersion.MajorVersion < 12) {
				AddCompatibilityItem(context, "LoadingPre5.5", true);
			}

			if (context.IsFragmentSerialization())
			{
				// We can't save a fragment when uneval expressions reference context properties, that doesn't fit in the fragment.
				this.CreateReadOnlyProperty<QualifiedNameMapper>(PrivatePropertyNames.QualifiedNameMapper, new QualifiedNameMapper(), out qualifiedNameMapper);
			}
			else if (persistedVersion.MajorVersion < 12)
			{
				// The old NameMapper is kept as a compatibility item and converted into the empty
				// qualified mapper in ResolveCompatibility.
				this.CreateReadOnlyProperty<QualifiedNameMapper>(PrivatePropertyNames.QualifiedNameMapper, new QualifiedNameMapper(), out qualifiedNameMapper);
				var nameMapper = (NameMapper)info.GetValue(PrivatePropertyNames.NameMapper.Internals.Name, typeof(NameMapper));
				AddCompatibilityItem(context, "NameMapperPre5.5", nameMapper);
			}
			else
			{
				DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.QualifiedNameMapper, out qualifiedNameMapper);
			}
			InitRuntimeProperties(out rowMapper, out plotExpressionParsed, out plotExpressionTypeChecked, out isParameterized);
		}

		/// <summary>
		/// Mirrors the deserialization constructor: text and mapper are always written, and the Id
		/// only outside save, clone and fragment copies.
		/// </summary>
		protected override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ExpressionTexts, expressionTexts);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.QualifiedNameMapper, qualifiedNameMapper);
			if (!context.IsPersistenceOrCloneOrFragmentSerialization())
			{
				SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Id, id);
			}
		}

		internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
		{
			base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);
			// Only loads flagged by the constructor, persisted major version below 12, are
			// converted.
			var loadingPre5 = compatibilityItems.Get(this, "LoadingPre5.5");
			if (loadingPre5!=null)
			{
				var dataTable = Context.GetAncestor<Visualization>().Data.DataTableReference;
				if (dataTable == null)
				{
					//Needed to be able to recreate an embedded column from a new SDF file (cutting/pasting)
					return;
				}
				
				//This is a loading from a file that is 4.0 or earlier
				//This is necessary so that we can load visualizations that has expressions referencing other tables
				var oldNameMapper = compatibilityItems.Get(this, "NameMapperPre5.5") as NameMapper;
				if (oldNameMapper != null)
				{
					qualifiedNameMapper.InitializeFromNameMapper(oldNameMapper, dataTable);
				}
				
				// Reparsed with an empty preprocessor context; invalid text or text that uses
				// preprocessor entities is left unchanged.
				var plotExp = PlotExpressionParsed.Create(expressionTexts.InputExpression, PreprocessorContext.Empty);
				if (!plotExp.IsValid || plotExp.IsPreprocessorEntitiesUsed)
				{
					return;
				}

				var convertedNameExpression = plotExp.ReplaceHierarchyNamespace(dataTable);
				// Setting Expression stores the converted text, and the runtime properties are
				// recomputed from it.
				Expression = convertedNameExpression.InputString;
			}
		}

		string IExpressionColumn.Id
		{
			get { return Id; }
		}

		DataColumnSignature IRowValueProvider.DataColumnSignature
		{
			get
			{
				// Normalized expression to ensure that an expression like Ensure(C, 1) gets the same cache id as Ensure(C,2)
				var normalizedExpression = PlotExpressionParsed.AxisExpressions[0].GetDisplayName(null, false, false, null);
				string externalName = null;
				if (Column.Properties.PropertyExists("ExternalName"))
				{
					externalName = Column.Properties.ExternalName;
				}

				string externalId = null;
				if (Column.Properties.PropertyExists("ExternalId"))
				{
					externalId = Column.Properties.ExternalId;
				}
				
				// External name and id stay null when the column lacks those properties.
				return new DataColumnSignature(normalizedExpression, externalName, externalId, Column.Properties.DataType);
			}
		}

		internal bool IsParameterized
		{
			// Mirrors whether expressionTexts found preprocessor entities in the text.
			get { return isParameterized.Value; }
		}

		Pair<string, string> IExpressionColumn.InvalidWarningMessage => InvalidWarningMessage;

		/// <summary>
		/// Null by default; subclasses supply a message pair.
		/// </summary>
		internal virtual Pair<string, string> InvalidWarningMessage => null;

		DataValue IRowValueProvider.GetValue(int index)
		{
			// Resolves Column again on every call before reading the row at the index.
			return Column.RowValues.GetValue_POOR_PERFORMANCE(index);
		}

		Trigger IRowValueProvider.GetValuesChangedTrigger()
		{
			return Context.GetService<PlotDataModel>().ValuesTrigger;
		}

		bool ISupportedDataTypeConstraint.IsSupportedDataType(DataType dataType)
		{
			return IsSupportedDataTypeCore(dataType);
		}

		[Protected]
		internal virtual bool IsSupportedDataTypeCore(DataType dataType)
		{
			// Accepts every data type unless a subclass narrows it.
			return true;
		}

		bool IExpressionColumn.TryGetTypeCheckedInternalExpression(out AxisExpressionTypeChecked expression)
		{
			// Returns true only when both the parse and the type check are valid; otherwise the
			// output is null.
			if (IsValid && PlotExpressionTypeChecked.IsValid)
			{
				expression = InternalExpressionTypeChecked;
				return true;
			}
			expression = null;
			return false;
		}

		void IExpressionColumn.EnsureInvariants()
		{
			// Only the name mapper invariant is ensured here; the expression invariant is ensured
			// by the property getters.
			EnsureInvariantHolds(PrivatePropertyNames.UpdateNameMapper);
		}
	}
}
