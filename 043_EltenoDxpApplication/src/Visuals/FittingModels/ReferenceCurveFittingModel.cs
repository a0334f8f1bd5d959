namespace Elteno.Dxp.Application.Visuals.FittingModels
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.Serialization;
	using System.Text;
	using Elteno.Dxp.Application.Properties;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Data.Columns;
	using Elteno.Dxp.Data.Computations;
	using Elteno.Dxp.Data.Cursors;
	using Elteno.Dxp.Data.Cxx;
	using Elteno.Dxp.Data.DataProperties;
	using Elteno.Dxp.Data.Expressions;
	using Elteno.Dxp.Data.Expressions.SyntaxTree;
	using Elteno.Dxp.Data.Selections;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Internal.Utilities.Collections;

	/// <summary>
	/// Creates a recipe that draws a reference curve.
	/// </summary>
	/// <remarks>
	/// <para><b>Please note:</b> This class is only intended to be used together with the <see cref="ReferenceCurveVisualModel">ReferenceCurveVisualModel</see> to produce the reference curve visual.</para>
	/// </remarks>
	[Serializable, PersistenceVersion(57,0), ApiVersion("2.1.0")]
	public sealed class ReferenceCurveFittingModel : FittingModel, ITableReferenceFittingModel
	{
		/// <summary>
		/// By convention, one of the argument of the curve should be x.
		/// </summary>
		private const string CurveVariableName = "x";

		/// <summary>
		/// These declarers hold no per-instance state, so one static instance serves every model.
		/// Each builds its trigger from the node or table it is given at the time.
		/// </summary>
		private static readonly StatelessDependencyDeclarer TableUpdateTrigger = new StatelessDependencyDeclarer(TableUpdateTrigger_);
		private static readonly StatelessDependencyDeclarer PreprocessedExpressionTrigger = new StatelessDependencyDeclarer(PreprocessedExpressionTrigger_);
		private static readonly StatelessDependencyDeclarer PreprocessedBeginExpressionTrigger = new StatelessDependencyDeclarer(PreprocessedBeginExpressionTrigger_);
		private static readonly StatelessDependencyDeclarer PreprocessedEndExpressionTrigger = new StatelessDependencyDeclarer(PreprocessedEndExpressionTrigger_);
		private static readonly StatelessDependencyDeclarer PreprocessedDataTableDetailItemsExpressionTrigger = new StatelessDependencyDeclarer(PreprocessedDataTableDetailItemsExpressionTrigger_);
		private static readonly ReferenceTriggerDeclarer<DataTable> UpdateNameMapperTableReferenceTrigger = new ReferenceTriggerDeclarer<DataTable>(UpdateNameMapperTableReferenceTrigger_);
		private static readonly ReferenceTriggerDeclarer<DataTable> ConfigureModelTableReferenceTrigger = new ReferenceTriggerDeclarer<DataTable>(ConfigureModelTableReferenceTrigger_);
	
		/// <summary>
		/// Specifies property names associated with the <see cref="ReferenceCurveFittingModel"/> type.
		/// </summary>
		[ApiVersion("2.1.0")]
		public new abstract class PropertyNames : FittingModel.PropertyNames
		{
			protected PropertyNames()
			{
			}

			/// <summary>
			/// Represents the <see cref="ReferenceCurveFittingModel.Expression"/> property.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName Expression = CreatePropertyName("Expression");

			/// <summary>
			/// Represents the <see cref="ReferenceCurveFittingModel.BeginExpression"/> property.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName BeginExpression = CreatePropertyName("BeginExpression");

			/// <summary>
			/// Represents the <see cref="ReferenceCurveFittingModel.EndExpression"/> property.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName EndExpression = CreatePropertyName("EndExpression");

			/// <summary>
			/// Represents the <see cref="ReferenceCurveFittingModel.DataTableDetailItemsExpression"/> property.
			/// </summary>
			[ApiVersion("3.3.0")]
			public static readonly PropertyName DataTableDetailItemsExpression = CreatePropertyName("DataTableDetailItemsExpression");

            /// <summary>
            /// Represents the <see cref="ReferenceCurveFittingModel.DataTableReference"/> property.
            /// </summary>
            [ApiVersion("2.1.0")]
            public static readonly PropertyName DataTableReference = CreatePropertyName("DataTableReference");

			internal new static readonly PropertyName TableRefreshChanged = CreatePropertyName("TableRefreshChanged");
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames()
			{
			}

			/// <summary>
			/// Represents the <see cref="DataTableEnabled"/> property.
			/// </summary>
			public static readonly PropertyName DataTableEnabled = CreatePropertyName("DataTableEnabled");

			/// <summary>
			/// Represents the <see cref="NameMapper"/> property.
			/// </summary>
			public static readonly PropertyName NameMapper = CreatePropertyName("NameMapper");

			/// <summary>
			/// Represents the <see cref="ExpressionTexts"/> property.
			/// </summary>
			public static readonly PropertyName ExpressionTexts = CreatePropertyName("ExpressionTexts");

			/// <summary>
			/// Represents the <see cref="BeginExpressionTexts"/> property.
			/// </summary>
			public static readonly PropertyName BeginExpressionTexts = CreatePropertyName("BeginExpressionTexts");

			/// <summary>
			/// Represents the <see cref="EndExpressionTexts"/> property.
			/// </summary>
			public static readonly PropertyName EndExpressionTexts = CreatePropertyName("EndExpressionTexts");

			/// <summary>
			/// Represents the <see cref="DataTableDetailItemsExpressionTexts"/> property.
			/// </summary>
			public static readonly PropertyName DataTableDetailItemsExpressionTexts = CreatePropertyName("DataTableDetailItemsExpressionTexts");
		}

		//persisted properties/fields
		//NOTE: use the ReadOnlyProperty methods for collection properties that are to be serialized as read-only.
		private readonly NameMapper nameMapper;
		private readonly PreprocessorNode expressionTexts;
		private readonly PreprocessorNode beginExpressionTexts;
		private readonly PreprocessorNode endExpressionTexts;
		private readonly PreprocessorNode dataTableDetailItemsTexts;
		private readonly UndoableCrossReferenceProperty<DataTable> dataTableReference;
		private readonly bool dataTableEnabled;

		/// <summary>
		/// Gets the reference curve that is calculated from the model.
		/// </summary>
		[ApiVersion("2.1.0")]
		public ReferenceCurve Curve
		{
			// The key "curve" must match the name passed to CreateCurve in the constructor and
			// used in ConfigureModelCore, or the lookup gets a different curve.
			get { return this.GetCurve("curve"); }
		}

		/// <summary>
		/// Gets or sets a string representing what to calculate.
		/// </summary>
		/// <remarks>
		/// <para>Throws an <see cref="ArgumentException"/> if the value of the property is not empty string and is invalid.</para>
		/// </remarks>
		[ApiVersion("2.1.0")]
		public string Expression
		{
			get { return this.expressionTexts.InputExpression; }
			set
			{
				var cloudManager = this.Context.GetService<CxxSession>();
				var methodRegistry = this.Context.GetService<GlobalMethodRegistry>();
				// In table mode the expression is checked against the table's columns. While no
				// table is set, any expression is accepted here and columns are only checked later
				// in Fit.
				if (this.DataTableEnabled)
				{
					string errorMessage;
					if (this.DataTableReference != null && 
						!CurveExpressionValidator.IsExpressionValid(this.DataTableReference, methodRegistry, value, out errorMessage))
					{
						throw new ArgumentException(Localization.FormatInvariant("The expression is not valid ({0}).", errorMessage), "value");
					}
				}
				else
				{
					// Without a table, validation uses document properties, licensed methods and
					// the session service in place of table columns.
					var licensedMethodRegistry = this.Context.GetService<LicensedMethodRegistry>();
					string errorMessage;
					var propertyRegistry = this.Context.GetService<DataManager>().Properties;
					if (!CurveExpressionValidator.IsExpressionValid(licensedMethodRegistry, methodRegistry, propertyRegistry, value, cloudManager, out errorMessage))
					{
						throw new ArgumentException(Localization.FormatInvariant("The expression is not valid ({0}).", errorMessage), "value");
					}
				}
				// Setting the text and rebuilding the name mapper share one transaction, so
				// observers never see new text with an old mapper.
				this.Transactions.ExecuteTransaction(() =>
				{
					this.expressionTexts.SetExpression(value);
					this.UpdateNameMapper();
				});
			}
		}

		/// <summary>
		/// Gets or sets the value of where the curve should begin.
		/// </summary>
		[ApiVersion("2.1.0")]
		public string BeginExpression
		{
			get { return this.beginExpressionTexts.InputExpression; }
			set
			{
				// Null is rejected, but an empty string is allowed and means no begin value.
				Robustness.ValidateArgumentNotNull("BeginExpression", value);
				this.Transactions.ExecuteTransaction(() =>
				{
					this.beginExpressionTexts.SetExpression(value);
					this.UpdateNameMapper();
				});
			}
		}

		/// <summary>
		/// Gets or sets the value of where the curve should end.
		/// </summary>
		[ApiVersion("2.1.0")]
		public string EndExpression
		{
			get { return this.endExpressionTexts.InputExpression; }
			set
			{
				Robustness.ValidateArgumentNotNull("EndExpression", value);
				this.Transactions.ExecuteTransaction(() =>
				{
					this.endExpressionTexts.SetExpression(value);
					this.UpdateNameMapper();
				});
			}
		}

		/// <summary>
		/// Gets or sets an expression evaluated to a list of column which values will be including in the tooltip and label of the reference curve.
		/// </summary>
		/// <remarks>
		/// <para>The expression needs to be a splitter expression of plain column. In other words: only use | and plain columns.</para>
		/// <para>DataTableDetailItemsExpression setter will throw an <see cref="ArgumentNullException"/> if the value to set is null.</para>
		/// <para>DataTableDetailItemsExpression setter will also throw an <see cref="ArgumentException"/> if the value to set isn't empty and is invalid.</para>
		/// </remarks>
		[ApiVersion("3.3.0")]
		public string DataTableDetailItemsExpression
		{
			get { return this.dataTableDetailItemsTexts.InputExpression; }
			set
			{
				Robustness.ValidateArgumentNotNull("DataTableDetailItemsExpression", value);

				// Detail items name table columns, so they only make sense in table mode.
				if (!this.DataTableEnabled)
				{
					throw ExceptionHelper.InvalidOperation("This model does not support setting the DataTableDetailItemsExpression. It must be created to use data tables in order to set the DataTableDetailItemsExpression.");
				}

				// An empty value skips validation and clears the detail items.
				if (value.Length > 0)
				{
					var expression = ColumnExpressionList.Create(value, this);
					// Every part separated by | must be valid and a plain column. The first part
					// that fails stops the set, so nothing is stored.
					foreach (var expr in expression)
					{
						if (!expr.IsValid)
						{
							throw ExceptionHelper.Argument("The expression is invalid.");
						}
						if (!expr.IsSimpleColumn)
						{
							throw ExceptionHelper.Argument("The expression must contain plain columns only. The expression part '{0}' is not a plain column.", expr.Expression);
						}
					}
				}

				// The text and the mapper update share one transaction for the same reason as in
				// the Expression setter.
				this.Transactions.ExecuteTransaction(() =>
				{
					this.dataTableDetailItemsTexts.SetExpression(value);
					this.UpdateNameMapper();
				});
			}
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="ReferenceCurveFittingModel"/> is using data table.
		/// </summary>
		/// <remarks>
		/// <para>
		/// An external data table connected to this <see cref="ReferenceCurveFittingModel"/> enables the <see cref="ReferenceCurveFittingModel"/> to be data type aware in text properties which means that text argument uses the data table definitions when parsing and validating input of text properties.
		/// </para>
		/// </remarks>
		[ApiVersion("2.1.0")]
		public bool DataTableEnabled
		{
			get { return this.dataTableEnabled; }
		}

		/// <summary>
		/// Gets or sets the <see cref="DataTable"/> that filters the fitting to the curve.
		/// </summary>
		/// <remarks>
		/// <para>Throws an <see cref="InvalidOperationException"/> if the model can't contain a data table.</para>
		/// <para>Throws an <see cref="InvalidOperationException"/> if the data table is external.</para>
		/// </remarks>
		[ApiVersion("2.1.0")]
		public DataTable DataTableReference
		{
			get { return this.dataTableReference.Value; }
			set
			{
				if (!this.DataTableEnabled)
				{
					throw ExceptionHelper.InvalidOperation("This model does not support setting the data table. It must be created to use data tables in order to set the data table.");
				}
				// A null value is allowed and unsets the table.
				if (value != null && value.IsExternal)
				{
					throw ExceptionHelper.InvalidOperation("External tables not allowed for Curve from Data Table.");
				}
				this.dataTableReference.Value = value;
			}
		}

		/// <summary>
		/// Creates an instance of the <see cref="ReferenceCurveFittingModel"/> class.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal ReferenceCurveFittingModel(bool dataTableEnabled)
		{
			// All four text nodes start empty, so the getters never return null on a new model.
			this.CreateReadOnlyProperty(PrivatePropertyNames.ExpressionTexts, new PreprocessorNode(string.Empty), out this.expressionTexts);
			this.CreateReadOnlyProperty(PrivatePropertyNames.BeginExpressionTexts, new PreprocessorNode(string.Empty), out this.beginExpressionTexts);
			this.CreateReadOnlyProperty(PrivatePropertyNames.EndExpressionTexts, new PreprocessorNode(string.Empty), out this.endExpressionTexts);
			this.CreateReadOnlyProperty(PrivatePropertyNames.DataTableDetailItemsExpressionTexts, new PreprocessorNode(string.Empty), out this.dataTableDetailItemsTexts);
			this.CreateProperty(PropertyNames.DataTableReference, out this.dataTableReference, (DataTable)null);
			// The table mode flag is fixed at construction. It is read-only and only the
			// serializer writes it again.
			this.CreateReadOnlyProperty(PrivatePropertyNames.DataTableEnabled, dataTableEnabled, out this.dataTableEnabled);
			this.CreateReadOnlyProperty(PrivatePropertyNames.NameMapper, new NameMapper(), out this.nameMapper);
			ReferenceCurve curve = this.CreateCurve("curve", Resources.CustomCurveDefaultName, CurveVariableName);
			// Without a table there are no column result variables, so the default details become
			// just the name and the expression.
			if (!this.DataTableEnabled)
			{
				curve.Details.Clear();
				curve.Details.Add(new CurveNameReferenceItemDetail());
				curve.Details.Add(new CurveExpressionReferenceItemDetail());
			}
			// Relays are created last, because their triggers read the text nodes assigned above.
			this.InitEventRelays();
		}

		/// <summary>
		/// Declare the internal event handlers supported by the given model.
		/// </summary>
		/// <param name="eventManager">The manager used when declaring the internal event handlers.</param>
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);
			// When a mapped name changes, such as a renamed column, the stored expressions are
			// pretty-printed again so their text follows the new name.
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteWithoutView, (a, b) => this.UpdateExpressions(),
				Trigger.CreateSubTreeTrigger(this.nameMapper, typeof(MapperReference), MapperReference.PropertyNames.Name));
			// Replacing the table or changing its columns invalidates the mapped references, so
			// the mapper is rebuilt.
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteWithoutView, (a, b) => this.UpdateNameMapper(),
				Trigger.CreatePropertyTrigger(this, ReferenceCurveFittingModel.PropertyNames.DataTableReference));
			// The composite trigger also rebuilds the mapper when the plot views change or when
			// document properties are attached or detached.
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteWithoutView, (a, b) => this.UpdateNameMapper(),
				Trigger.CreateCompositeTrigger(
					Trigger.CreateMutablePropertyTrigger(this, ReferenceCurveFittingModel.PropertyNames.DataTableReference, UpdateNameMapperTableReferenceTrigger),
					Trigger.CreatePropertyTrigger(this.Context.GetService<PlotDataModel>(),
						PlotDataModel.PropertyNames.Views),
					Trigger.CreateSubTreeTrigger(this.Context.GetService<DataManager>().Properties,
						typeof(DataProperty),
						DocumentNode.PropertyNames.IsAttached)));
		}

		/// <summary>
		/// This watches columns being added, removed or renamed on whichever table is referenced at
		/// the moment.
		/// </summary>
		private static Trigger UpdateNameMapperTableReferenceTrigger_(DataTable table)
		{
			return Trigger.CreateSubTreeTrigger(table.Columns,
				typeof(DataColumn),
				DocumentNode.PropertyNames.IsAttached,
				DataColumn.PropertyNames.Name);
		}

		#region Implementation of FittingModel
		/// <summary>
		/// Gets the trigger used to decide if the model supports visual configuration.
		/// </summary>
		/// <returns>A trigger for the visual configuration of this model.</returns>
		protected override Trigger GetConfigureModelTriggerCore()
		{
			// Reconfiguration is needed when any expression text changes, when a mapped reference
			// changes value or validity, or when the table's column set or names change.
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(this,
					ReferenceCurveFittingModel.PropertyNames.Expression,
					ReferenceCurveFittingModel.PropertyNames.BeginExpression,
					ReferenceCurveFittingModel.PropertyNames.EndExpression,
					ReferenceCurveFittingModel.PropertyNames.DataTableDetailItemsExpression),
				Trigger.CreateSubTreeTrigger(this.nameMapper,
					typeof(MapperReference),
					DocumentNode.PropertyNames.IsAttached,
					MapperReference.PropertyNames.Values,
					MapperReference.PropertyNames.IsValid),
				Trigger.CreateMutablePropertyTrigger(this, ReferenceCurveFittingModel.PropertyNames.DataTableReference, ConfigureModelTableReferenceTrigger));
		}
		private static Trigger ConfigureModelTableReferenceTrigger_(DataTable table)
		{
			return Trigger.CreateCompositeTrigger(Trigger.CreatePropertyTrigger(table.Columns,
				DataColumnCollection.PropertyNames.Items),
				Trigger.CreateSubTreeTrigger(table.Columns, typeof(DataColumn), DataColumn.PropertyNames.Name));
		}

		/// <summary>
		/// Gets the trigger used to decide when the model result should be refitted.
		/// </summary>
		/// <returns>A trigger for the fitting training of this model.</returns>
		protected override Trigger GetResultTriggerCore()
		{
			// Begin and end are left out here, while the expression, the detail items and the
			// table are included.
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(this,
					ReferenceCurveFittingModel.PropertyNames.DataTableDetailItemsExpression,
					ReferenceCurveFittingModel.PropertyNames.Expression,
					ReferenceCurveFittingModel.PropertyNames.DataTableReference),
				Trigger.CreateSubTreeTrigger(this.nameMapper,
					typeof(MapperReference),
					DocumentNode.PropertyNames.IsAttached,
					MapperReference.PropertyNames.Values,
					MapperReference.PropertyNames.IsValid));
		}
		
		/// <summary>
		/// Does the configuration of the model, i.e. results, error messages and warning messages.
		/// </summary>
		/// <param name="configurator">The visualization model configurator.</param>
		protected override void ConfigureModelCore(FittingModelConfigurator configurator)
		{
			//Add the input columns matching the column names in the text expression as input to the fitting model (if there's a mapping from the column name to an existing column)
			if (this.DataTableEnabled && this.DataTableReference != null)
			{
				// SortedList keeps the columns ordered by name, so result variables are registered
				// alphabetically. The order does not depend on where the columns occur in the
				// expressions.
				SortedList<string, DataColumn> resultColumns = new SortedList<string, DataColumn>();

				foreach (var columnReference in nameMapper.GetColumnReferences())
				{
					DataColumn col = columnReference.Reference;
					// References that no longer resolve to a column are skipped, so they do not
					// become result variables.
					if (col != null)
					{
						resultColumns.Add(col.Name, col);
					}
				}

				foreach (DataColumn col in resultColumns.Values)
				{
					configurator.RegisterResultVariable(col.Name, col.Properties.DataType, col.Name, col.Properties.Description);
				}
			}
			// A missing preprocessed text is passed on as an empty string.
			configurator.SetCurveExpressions(GetCurve("curve"),
				this.expressionTexts.PreProcessedExpression ?? string.Empty,
				this.beginExpressionTexts.PreProcessedExpression ?? string.Empty,
				this.endExpressionTexts.PreProcessedExpression ?? string.Empty);
			configurator.AddDefaultDetails(this.Curve);
		}

		/// <summary>
		/// Performs the fitting.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <param name="output">The output.</param>
		protected override void Fit(FittingModelData data, FittingModelOutput output)
		{
			if (this.DataTableEnabled)
			{
				// Table mode builds one result per distinct row of the referenced table.
				FitToTable(data, output, this.DataTableReference, this.Context);
			}
			else if (ValidateExpressionColumns(this.DataTableReference, ColumnExpressionParsed.Create(this.BeginExpression, this), string.Empty, output)
				&& ValidateExpressionColumns(this.DataTableReference, ColumnExpressionParsed.Create(this.EndExpression, this), string.Empty, output)
				&& ValidateExpressionColumns(this.DataTableReference, ColumnExpressionParsed.Create(this.Expression, this), CurveVariableName, output))
			{
				output.AddResult();
			}

		}
		#endregion

		#region Visual configuration
		internal override bool SupportsVisualConfigurationInternalCore(VisualContent visualContent, out string reasonForNotSupporting)
		{
			// Every visual content is accepted, and no reason is given.
			reasonForNotSupporting = string.Empty;
			return true;
		}
		#endregion

		private static Trigger PreprocessedExpressionTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(((ReferenceCurveFittingModel)node).expressionTexts, PreprocessorNode.PropertyNames.PreProcessedExpression);
		}
		private static Trigger PreprocessedBeginExpressionTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(((ReferenceCurveFittingModel)node).beginExpressionTexts, PreprocessorNode.PropertyNames.PreProcessedExpression);
		}

		private static Trigger PreprocessedEndExpressionTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(((ReferenceCurveFittingModel)node).endExpressionTexts, PreprocessorNode.PropertyNames.PreProcessedExpression);
		}

		private static Trigger PreprocessedDataTableDetailItemsExpressionTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(((ReferenceCurveFittingModel)node).dataTableDetailItemsTexts, PreprocessorNode.PropertyNames.PreProcessedExpression);
		}

		private static Trigger TableUpdateTrigger_(DocumentNode node)
		{
			var modelNode = ((ReferenceCurveFittingModel)node);
			// Without a table mode there is no table to refresh, so this relay never fires.
			if (!modelNode.dataTableEnabled)
			{
				return Trigger.NeverTrigger;
			}

			return Trigger.CreateMutablePropertyTrigger<DataTable>(node,
				ReferenceCurveFittingModel.PropertyNames.DataTableReference,
				DataTable.PropertyNames.NeedsRefresh,
				DataTable.PropertyNames.IsRefreshableByNeed);
		}

		private static bool ValidateExpressionColumns(DataTable dataTable, ColumnExpressionParsed expression, string variableName, FittingModelOutput output)
		{
			// Blank or whitespace-only text counts as valid, which lets begin and end be left
			// empty.
			if (string.IsNullOrEmpty(expression.InputString.Trim()))
			{
				return true;
			}

			if (!expression.IsValid)
			{
				output.AddError(Localization.Format(Resources.ConfigurationError_InvalidExpression));
				return false;
			}

			foreach (var column in expression.ColumnNamesQualified)
			{
				// The curve variable is matched ignoring case, so both x and X are exempt. With an
				// empty variable name every referenced column must exist.
				if (!string.Equals(column.Name, variableName, StringComparison.OrdinalIgnoreCase))
				{
					// A null table fails any expression that references a column.
					if (dataTable == null || !dataTable.Columns.Contains(column.Name))
					{
						output.AddError(Localization.Format(Resources.ConfigurationErrorFitFromTable_ColumnNotFound, column.Name));
						return false;
					}
				}
			}
			return true;
		}

		private void FitToTable(FittingModelData data, FittingModelOutput output, DataTable dataTable, INodeContext context)
		{
			if (this.DataTableReference == null)
			{
				output.AddError(Resources.ConfigurationErrorFitFromTable_NoDataTable);
				return;
			}

			using (DisposableCollection disposables = new DisposableCollection())
			{
				// &= is used in place of && so every expression is checked and all errors are
				// reported in one pass.
				bool validExpressions = true;
				validExpressions &= ValidateExpressionColumns(this.DataTableReference, ColumnExpressionParsed.Create(this.Expression, this), CurveVariableName, output);
				validExpressions &= ValidateExpressionColumns(this.DataTableReference, ColumnExpressionParsed.Create(this.BeginExpression, this), string.Empty, output);
				validExpressions &= ValidateExpressionColumns(this.DataTableReference, ColumnExpressionParsed.Create(this.EndExpression, this), string.Empty, output);

				foreach (var expr in ColumnExpressionList.Create(this.DataTableDetailItemsExpression, dataTable))
				{
					validExpressions &= ValidateExpressionColumns(this.DataTableReference, expr, string.Empty, output);
				}

				if (!validExpressions)
				{
					return;
				}

				PlotDataModel plotDataModel = context.GetService<PlotDataModel>();

				// An empty view yields no results and no error.
				if (plotDataModel.HasEmptyView)
				{
					return;
				}

				DataManager dataManager = context.GetService<DataManager>();

				//Optimization, to avoid AccessDenied in each getter, we create an internal selection which represents the intersection of the current filtering on the view and
				//the filtering on the line table. This lets us do a subsetting based on this selection and avoid exceptions when iterating over the data table. Since what we
				//get back is just the intersection of these, they don't have any extra effect outside of this method, but since it can fail, we need to do it in fit.
				Selection baseTableIntersectFilteringSelection = null;
				// Only a table related to the view is restricted to the rows visible there. An
				// unrelated table contributes all of its rows.
				if (DataTableCollection.AreRelated(plotDataModel.View, dataTable))
				{
					string errorMessage;
					Selection baseSelection = TryGetBaseTableSelection(data.Category, out errorMessage);
					if (baseSelection == null)
					{
						output.AddError(errorMessage);
						return;
					}

					// The selection is translated from the view's root table to the rows of the
					// reference table.
					baseTableIntersectFilteringSelection = dataManager.Tables.TranslateRows(plotDataModel.View.GetRootTable(), dataTable, baseSelection);
				}

				DataRowCursorBuilder dataRowCursorBuilder = new DataRowCursorBuilder(dataTable);
				List<string> columnNames = new List<string>();
				foreach (var resultVariable in this.ResultVariables)
				{
					DataColumn resultColumn;
					if (!dataTable.Columns.TryGetValue(resultVariable.Name, out resultColumn))
					{
						// Every result variable is expected to be a column of the table, because
						// configuration registered them from its columns.
						throw ExceptionHelper.InvalidOperation("Unable to column for result variable '{0}'.", resultVariable.Name);
					}

					// Cursor creation order sets the order of SelectCursors. columnNamesArray
					// relies on that to pair each cursor with its name by index.
					dataRowCursorBuilder.Create(resultColumn);
					columnNames.Add(resultColumn.Name);
				}

				string[] columnNamesArray = columnNames.ToArray();

				Set<ResultTuple> currentResultSet = new Set<ResultTuple>();
				//Check for valid cursor after adding the columns to the cursor because the cursor will be invalid otherwise and the intersect set with the view will be wrong
				if (!dataRowCursorBuilder.IsValid)
				{
					//Add an extra NULL-tuple
					ResultTuple nullTuple = new ResultTuple(0);
					// An invalid cursor still yields exactly one curve, built from an empty tuple.
					currentResultSet.Add(nullTuple);
					output.AddResult(nullTuple.CreateResultValueArray());
					return;
				}

				if (baseTableIntersectFilteringSelection != null)
				{
					// The filter is applied only after all columns are added, because of the note
					// above.
					dataRowCursorBuilder.Where(baseTableIntersectFilteringSelection, dataTable, disposables);
				}

				using (DataRowCursor2 dataRowCursor = dataRowCursorBuilder.Build())
				{
					while (dataRowCursor.MoveNext())
					{
						// Each row gives one tuple keyed by column name. Invalid cells are stored
						// as null values, so they still count toward distinctness.
						ResultTuple currentTuple = new ResultTuple(dataRowCursorBuilder.SelectCursors.Count);
						int processedColumnsCount = 0;
						foreach (IDataRowCompatibleCursor cursor in dataRowCursorBuilder.SelectCursors)
						{
							DistinctDataValue value;
							if (cursor.IsCurrentValueValid)
							{
								value = new DistinctDataValue(cursor.CurrentValueAsObject);
							}
							else
							{
								value = new DistinctDataValue((object)null);
							}
							currentTuple.Add(columnNamesArray[processedColumnsCount], value);
							processedColumnsCount++;
						}

						//We want to check for duplicates for all result variables at the same time
						if (!currentResultSet.Contains(currentTuple))
						{
							currentResultSet.Add(currentTuple);
							ResultValue[] values = currentTuple.CreateResultValueArray();
							output.AddResult(values);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// This method updates the <see cref="nameMapper"/> from the current expressions.
		/// </summary>
		private void UpdateNameMapper()
		{
			this.InternalTransaction(() =>
			{
				// The mapper is cleared first, so references from removed expressions do not
				// remain.
				this.nameMapper.Clear();
				if (this.DataTableEnabled)
				{
					// In table mode with no table set, the mapper stays empty.
					if (this.DataTableReference != null)
					{
						this.AddExpressionToNameMapper(this.Expression);
						this.AddExpressionToNameMapper(this.BeginExpression);
						this.AddExpressionToNameMapper(this.EndExpression);
						if (this.DataTableDetailItemsExpression.Length > 0)
						{
							foreach (var expr in ColumnExpressionList.Create(this.DataTableDetailItemsExpression, this))
							{
								this.AddExpressionToNameMapper(expr);
							}
						}
					}
				}
				else
				{
					this.AddPropertiesToNameMapper(this.Expression);
					this.AddPropertiesToNameMapper(this.BeginExpression);
					this.AddPropertiesToNameMapper(this.EndExpression);
					if (this.DataTableDetailItemsExpression.Length > 0)
					{
						foreach (var expr in ColumnExpressionList.Create(this.DataTableDetailItemsExpression, this))
						{
							this.AddPropertiesToNameMapper(expr);
						}
					}
				}
			});
		}

		/// <summary>
		/// This method updates the <see cref="nameMapper"/> from a expression to properties.
		/// </summary>
		private void AddPropertiesToNameMapper(string expression)
		{
			if (string.IsNullOrEmpty(expression))
			{
				return;
			}
			this.AddPropertiesToNameMapper(ColumnExpressionParsed.Create(expression, this));
		}

		/// <summary>
		/// This method updates the <see cref="nameMapper"/> from a expression to properties.
		/// </summary>
		private void AddPropertiesToNameMapper(ColumnExpressionParsed expression)
		{
			// Properties are only mapped when the visualization has a data table. Otherwise
			// nothing is added.
			if (this.Context.GetService<VisualizationData>().DataTableReference is DataTable table)
				this.nameMapper.AddProperties_REFERENCELINE_HACK_DONOTUSE(expression, table);
		}

		/// <summary>
		/// This method updates the <see cref="nameMapper"/> from the given <paramref name="expression"/>
		/// </summary>
		private void AddExpressionToNameMapper(string expression)
		{
			// Empty text adds nothing to the mapper.
			if (string.IsNullOrEmpty(expression))
			{
				return;
			}
			var columnExpression = ColumnExpressionParsed.Create(expression, this);

			if (columnExpression.IsValid)
			{
				//The variable "x" will never be in this list, but can be in the expression, so we must make sure that we remove it at this stage so that we do not add it to the nameMapper. The variable x is however added during configure so we still have it in the ResultVariables collection.
				columnExpression = columnExpression.ReplaceColumnWithConstant(CurveVariableName, DataValue.Create(1));
				columnExpression = columnExpression.ReplaceColumnWithConstant(CurveVariableName.ToUpperInvariant(), DataValue.Create(1));
			}

			this.AddExpressionToNameMapper(columnExpression);
		}

		/// <summary>
		/// This method updates the <see cref="nameMapper"/> from the given <paramref name="expression"/>
		/// </summary>
		private void AddExpressionToNameMapper(ColumnExpressionParsed expression)
		{
			this.nameMapper.Build_REFERENCELINE_HACK_FORDATATABLEMODEONLY_DONOTUSE(expression, this.DataTableReference);
		}

		/// <summary>
		/// Updates the pre-processed expressions based on the value of the 
		/// <see cref="nameMapper"/> property.
		/// </summary>
		private void UpdateExpressions()
		{
			this.InternalTransaction(() =>
			{
				// An expression is rewritten only when it is non-empty and its input equals its
				// preprocessed text. The rewritten text comes from the current mapper names.
				if (this.expressionTexts.InputExpression.Length > 0 && this.expressionTexts.InputExpression.Equals(this.expressionTexts.PreProcessedExpression))
				{
					var expr = ColumnExpressionParsed.Create(this.Expression, Context.GetService<DataManager>());
					this.expressionTexts.SetExpression(expr.PrettyPrint(this.nameMapper, PrettyPrintContext.DefaultWithComments));
				}
				if (this.beginExpressionTexts.InputExpression.Length > 0 && this.beginExpressionTexts.InputExpression.Equals(this.beginExpressionTexts.PreProcessedExpression))
				{
					var expr = ColumnExpressionParsed.Create(this.BeginExpression, Context.GetService<DataManager>());
					this.beginExpressionTexts.SetExpression(expr.PrettyPrint(this.nameMapper, PrettyPrintContext.DefaultWithComments));
				}
				if (this.endExpressionTexts.InputExpression.Length > 0 && this.endExpressionTexts.InputExpression.Equals(this.endExpressionTexts.PreProcessedExpression))
				{
					var expr = ColumnExpressionParsed.Create(this.EndExpression, Context.GetService<DataManager>());
					this.endExpressionTexts.SetExpression(expr.PrettyPrint(this.nameMapper, PrettyPrintContext.DefaultWithComments));
				}
				// Detail items are pretty-printed whenever they are non-empty, with no comparison
				// against the preprocessed text.
				if (this.DataTableDetailItemsExpression.Length > 0)
				{
					var expr = ColumnExpressionList.Create(this.DataTableDetailItemsExpression, this);
					this.dataTableDetailItemsTexts.SetExpression(expr.PrettyPrint(PrettyPrintContext.DefaultWithComments, this.nameMapper));
				}
			});
		}

		/// <summary>
		/// Each public expression property raises its change event when the matching preprocessed
		/// text changes. TableRefreshChanged follows the refresh state of the table.
		/// </summary>
		private void InitEventRelays()
		{
			this.CreateEventRelay(ReferenceCurveFittingModel.PropertyNames.Expression, PreprocessedExpressionTrigger);
			this.CreateEventRelay(ReferenceCurveFittingModel.PropertyNames.BeginExpression, PreprocessedBeginExpressionTrigger);
			this.CreateEventRelay(ReferenceCurveFittingModel.PropertyNames.EndExpression, PreprocessedEndExpressionTrigger);
			this.CreateEventRelay(ReferenceCurveFittingModel.PropertyNames.DataTableDetailItemsExpression, PreprocessedDataTableDetailItemsExpressionTrigger);
			this.CreateEventRelay(ReferenceCurveFittingModel.PropertyNames.TableRefreshChanged, TableUpdateTrigger);
		}

		#region Serialization code
		private ReferenceCurveFittingModel(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// The saved version decides which fields exist in the stream.
			PersistenceVersionAttribute persistedVersion = this.GetPersistedVersion(info, context, typeof(ReferenceCurveFittingModel));
			this.DeserializeProperty(info, context, PropertyNames.DataTableReference, out this.dataTableReference);
			this.DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.DataTableEnabled, out this.dataTableEnabled);

			// Fragment serialization does not carry the mapper, so an empty one is created. It is
			// rebuilt later by the triggers.
			if (context.IsFragmentSerialization())
			{
				this.CreateReadOnlyProperty(PrivatePropertyNames.NameMapper, new NameMapper(), out this.nameMapper);
			}
			else
			{
				this.DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.NameMapper, out this.nameMapper);
			}

			// Versions before 6 stored plain strings under the public property names. Those
			// strings are wrapped in new text nodes.
			if (persistedVersion.MajorVersion >= 6)
			{
				this.DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ExpressionTexts, out this.expressionTexts);
				this.DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.BeginExpressionTexts, out this.beginExpressionTexts);
				this.DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.EndExpressionTexts, out this.endExpressionTexts);
			}
			else
			{
				string expression = info.GetString(PropertyNames.Expression.Internals.Name);
				this.CreateReadOnlyProperty(PrivatePropertyNames.ExpressionTexts, new PreprocessorNode(expression), out this.expressionTexts);
				string beginExpression = info.GetString(PropertyNames.BeginExpression.Internals.Name);
				string endExpression = info.GetString(PropertyNames.EndExpression.Internals.Name);
				this.CreateReadOnlyProperty(PrivatePropertyNames.BeginExpressionTexts, new PreprocessorNode(beginExpression), out this.beginExpressionTexts);
				this.CreateReadOnlyProperty(PrivatePropertyNames.EndExpressionTexts, new PreprocessorNode(endExpression), out this.endExpressionTexts);
			}

			// Versions before 8 had no detail items text. It starts empty and is filled from the
			// old details when compatibility is resolved.
			if (persistedVersion.MajorVersion >= 8)
			{
				this.DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.DataTableDetailItemsExpressionTexts, out this.dataTableDetailItemsTexts);
			}
			else
			{
				// Adding something just to trigger creating a pre33 restore
				this.CreateReadOnlyProperty(PrivatePropertyNames.DataTableDetailItemsExpressionTexts, new PreprocessorNode(string.Empty), out this.dataTableDetailItemsTexts);
				this.AddCompatibilityItem(context, "Pre33TooltipAndLabelColumns", this);
			}

			// Models saved before version 57 may hold x as a result variable. Removing it is
			// deferred to a configure callback.
			if (persistedVersion.MajorVersion < 57)
			{
				this.AddCompatibilityItem(context, "Pre121ResultVariable", this);
			}

			// Relays are created after every text node exists, as in the other constructor.
			this.InitEventRelays();
		}

		internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
		{
			base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);

			if (compatibilityItems.Get(this, "Pre33TooltipAndLabelColumns") != null)
			{
				var unusedColumns = new List<string>();

				// Only valid parsed expressions contribute column names.
				if (this.Curve.ParsedExpression.IsValid)
				{
					unusedColumns.AddRange(this.Curve.ParsedExpression.ColumnNamesQualified.Select(column => column.Name));
				}

				if (this.Curve.ParsedBeginExpression.IsValid)
				{
					unusedColumns.AddRange(this.Curve.ParsedBeginExpression.ColumnNamesQualified.Select(column => column.Name));
				}

				if (this.Curve.ParsedEndExpression.IsValid)
				{
					unusedColumns.AddRange(this.Curve.ParsedEndExpression.ColumnNamesQualified.Select(column => column.Name));
				}

				// List.Remove drops only one lowercase "x" entry.
				if (unusedColumns.Contains("x"))
				{
					unusedColumns.Remove("x");
				}

				var detailItemConfigString = new StringBuilder();
				bool firstItem = true;
				var itemsToRemove = new List<ReferenceDetailItem>();
				foreach (var detailItem in Curve.Details)
				{
					var resultVariableDetailItem = detailItem as ResultVariableReferenceItemDetail;
					bool showInLabel = detailItem.ShowInLabel;
					bool isResultVariableDetail = resultVariableDetailItem != null;
					var resultVariableName = isResultVariableDetail ? resultVariableDetailItem.ResultVariableName : string.Empty;
					bool isCurveVariableName = resultVariableName == CurveVariableName;
					// Result-variable details shown in the label become a comma-separated list of
					// escaped names. For example, labeled A and B give "A, B", which is then
					// applied as the detail items expression.
					if (isResultVariableDetail && showInLabel && !isCurveVariableName)
					{
						if (firstItem)
						{
							firstItem = false;
						}
						else
						{
							detailItemConfigString.Append(", ");
						}

						detailItemConfigString.Append(ExpressionUtilities.EscapeIdentifier(resultVariableName));
					}
					else if (isResultVariableDetail && !showInLabel && !unusedColumns.Contains(resultVariableName))
					{
						itemsToRemove.Add(detailItem);
					}
					else if (isResultVariableDetail && isCurveVariableName)
					{
						//Removes the column x here, 121-FIT will automatically add it when needed.
						itemsToRemove.Add(detailItem);
					}
				}

				// Removal happens after the loop, because the collection cannot change while it is
				// being enumerated.
				foreach (var itemToRemove in itemsToRemove)
				{
					this.Curve.Details.InternalRemove(itemToRemove);
				}

				this.dataTableDetailItemsTexts.SetExpression(detailItemConfigString.ToString());
			}

			if (compatibilityItems.Get(this, "Pre121ResultVariable") != null)
			{
				compatibilityCallbacks.AddCompatibilityConfigureCallback(this, RemoveReferencesToCurveVariableNames);
			}
		}
		internal NameMapper NameMapper
		{
			get { return this.nameMapper; }
		}

		/// <summary>
		/// Runs once after configure for models saved before version 57. It removes every trace of
		/// the curve variable that configure may have added.
		/// </summary>
		private static void RemoveReferencesToCurveVariableNames(CompatibilityItemCollection collection, DocumentNode node)
		{
			var model = (ReferenceCurveFittingModel)node;

			//Removes the column x here, 121-FIT will automatically add it when needed.
			if (model.ResultVariables.Contains(CurveVariableName))
			{
				model.ResultVariables.InternalRemove(model.ResultVariables[CurveVariableName]);
			}

			string upperCaseVariableName = CurveVariableName.ToUpper();
			if (model.ResultVariables.Contains(upperCaseVariableName))
			{
				model.ResultVariables.InternalRemove(model.ResultVariables[upperCaseVariableName]);
			}

			if (model.DataTableDetailItemsExpression.Length > 0)
			{
				var expression = ColumnExpressionList.Create(model.DataTableDetailItemsExpression, model);
				// Invalid parts are kept. Only parts whose first column is x, matched ignoring
				// case, are removed.
				var updatedExpression = ColumnExpressionList.FromList(expression.Where((e) => !e.IsValid || e.FirstColumnName?.Equals(CurveVariableName, StringComparison.OrdinalIgnoreCase) != true).ToList());
				// The property is only set when something was removed. This avoids a pointless
				// transaction and its validation.
				if (updatedExpression.Count != expression.Count)
				{
					model.DataTableDetailItemsExpression = updatedExpression.PrettyPrint(PrettyPrintContext.DefaultWithComments, model.nameMapper);
				}
			}

			model.Curve.Details.InternalRemoveAll((detail) =>
			{
				var resultVariableDetailItem = detail as ResultVariableReferenceItemDetail;
				return resultVariableDetailItem != null && resultVariableDetailItem.ResultVariableName.Equals(CurveVariableName, StringComparison.OrdinalIgnoreCase);
			});

			// If x is still mapped as a column, the mapper is rebuilt. The rebuild leaves x out.
			if (model.nameMapper.GetColumn(TypeCheckCategory.Column, CurveVariableName) != null)
			{
				model.UpdateNameMapper();
			}
		}

		/// <summary>
		/// Populates a <see cref="SerializationInfo"/> with the data needed to serialize the 
		/// target object.
		/// </summary>
		/// <param name="info">The object to populate with data.</param>
		/// <param name="context">The destination of the serialization.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// All fields are always written at the current version. The deserializer's version
			// checks only apply to older streams.
			base.GetObjectData(info, context);
			this.SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ExpressionTexts, this.expressionTexts);
			this.SerializeReadOnlyProperty(info, context, PrivatePropertyNames.BeginExpressionTexts, this.beginExpressionTexts);
			this.SerializeReadOnlyProperty(info, context, PrivatePropertyNames.EndExpressionTexts, this.endExpressionTexts);
			this.SerializeReadOnlyProperty(info, context, PrivatePropertyNames.DataTableDetailItemsExpressionTexts, this.dataTableDetailItemsTexts);
			this.SerializeProperty(info, context, this.dataTableReference);
			this.SerializeReadOnlyProperty(info, context, PrivatePropertyNames.DataTableEnabled, this.dataTableEnabled);
			this.SerializeReadOnlyProperty(info, context, PrivatePropertyNames.NameMapper, this.nameMapper);
		}
		#endregion
	}
}
