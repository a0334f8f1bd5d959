using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Data.Expressions.Visitors.Parsed;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
	/// <summary>
	/// Model for reference lines.
	/// </summary>
	[Serializable]
	[ApiVersion("2.1.0")]
    [PersistenceVersion(12,0)]
	public sealed class ReferenceLineFittingModel : FittingModel, ITableReferenceFittingModel
	{
		#region Private members

		#region Constants

		private const string ResultColumnName = "Result";
		private const string TransformedResultColumnName = "Transformed result";
		internal const string YVariableName = "y";
		internal const string XVariableName = "x";

		#endregion

		#region Fields

		private readonly NameMapper nameMapper;
		private readonly PreprocessorNode expressionTexts;
		private readonly PreprocessorNode dataTableDetailItemsExpressionTexts;
		private readonly UndoableProperty<bool> useAxisTransform;
		private readonly UndoableProperty<bool> isHorizontal;
		private readonly UndoableCrossReferenceProperty<DataTable> dataTableReference;
		private readonly bool dataTableEnabled;

		#endregion

		#region Runtime Data

		[NonSerialized]
		private readonly RuntimeProperty<ImmutableList<Range>> activeRanges;
		[NonSerialized]
		private readonly RuntimeProperty<ColumnExpressionParsed> internalExpression;

		#endregion

		#region Compatibility callbacks

		private static readonly StatelessDependencyDeclarer TableUpdateTrigger = TableUpdateTrigger_;

		#endregion

		#region Fit

		protected override void Fit(FittingModelData data, FittingModelOutput output)
		{
			using (Timing.BeginBlock("ReferenceLineFittingModel.Fit"))
			{
				try
				{
					// Expression errors from either path become a user error on the output instead
					// of propagating out of the fit.
					if (DataTableEnabled)
					{
						InternalFitToTable(data, output);
					}
					else
					{
						InternalFit(data, output);
					}
				}
				catch (ExpressionException ex)
				{
					string message = ExceptionHelper.GetUserMessage(ex);
					if (message == null)
					{
						// A fixed message is used when the exception carries no user-facing text.
						message = Resources.ReferenceLineInvalidExpression;
					}
					output.AddError(message);
				}
			}
		}

		#endregion

		#region InternalFitToTable

		private void InternalFitToTable(FittingModelData data, FittingModelOutput output)
		{
			if (DataTableReference == null)
			{
				output.AddError(Resources.ConfigurationErrorFitFromTable_NoDataTable);
				return;
			}

			using (DisposableCollection disposables = new DisposableCollection())
			{
				// The empty string means the expression names no column. This is checked before
				// the lookup, which would otherwise fail with an empty name.
				string columnName = TableColumnFromExpression;
				if (columnName.Length == 0)
				{
					output.AddError(Resources.ConfigurationErrorFitFromTable_NoColumn);
					return;
				}

				if (!DataTableReference.Columns.Contains(columnName))
				{
					output.AddError(Localization.Format(Resources.ConfigurationErrorFitFromTable_ColumnNotFound, columnName));
					return;
				}

				PlotDataModel plotDataModel = Context.GetService<PlotDataModel>();
				if (plotDataModel.HasEmptyView)
				{
					return;
				}

				DataManager dataManager = Context.GetService<DataManager>();
				DataView2 plotView = plotDataModel.View;
				Selection selection = null;
				// A selection is only applied when the table is related to the plot's root table.
				// The category's base-table rows are then translated into rows of this table.
				// Unrelated tables are read in full.
				if (DataTableCollection.AreRelated(plotView, DataTableReference))
				{
					string errorMessage;
					Selection baseTableSelection = TryGetBaseTableSelection(data.Category, out errorMessage);
					// A null selection means the category rows could not be resolved, and
					// errorMessage carries the reason shown to the user.
					if (baseTableSelection == null)
					{
						output.AddError(errorMessage);
						return;
					}

					selection = dataManager.Tables.TranslateRows(plotView.GetRootTable(), DataTableReference, baseTableSelection);
				}

				string resultVariableName = GetResultVariableName();
				DataRowCursorBuilder builder = new DataRowCursorBuilder(DataTableReference);
				List<string> resultVariableNames = new List<string>();
				List<int> cursorIndexes = new List<int>();
				// Reference equality is used so that two result variables resolving to the same
				// column object share one cursor. Example: if the expression column is also listed
				// as a detail item, only one cursor is created for it, and both names read cursor
				// index 0.
				Dictionary<IDataColumn, int> columnCursorIndexes = new Dictionary<IDataColumn, int>(ReferenceEqualityComparer<IDataColumn>.Default);
				int nextCursorIndex = 0;
				foreach (ResultVariable resultVariable in ResultVariables)
				{
					string variableColumnName = resultVariable.Name;
					// The result variable (x or y) has no column of that name in the table. It
					// reads the column named in the expression instead.
					if (variableColumnName == resultVariableName)
					{
						variableColumnName = columnName;
					}

					DataColumn column;
					if (!DataTableReference.Columns.TryGetValue(variableColumnName, out column))
					{
						throw ExceptionHelper.InvalidOperation("Unable to column for result variable '{0}'.", resultVariable.Name);
					}

					int cursorIndex;
					if (!columnCursorIndexes.TryGetValue(column, out cursorIndex))
					{
						builder.Create(column);
						columnCursorIndexes[column] = nextCursorIndex;
						cursorIndex = nextCursorIndex;
						nextCursorIndex++;
					}

					resultVariableNames.Add(resultVariable.Name);
					cursorIndexes.Add(cursorIndex);
				}

				string[] names = resultVariableNames.ToArray();
				if (selection != null)
				{
					builder.Where(selection, DataTableReference, disposables);
				}

				// Distinct rows keep one line per distinct value combination rather than one per
				// table row.
				builder.Distinct = true;
				using (DataRowCursor2 cursor = builder.Build())
				{
					while (cursor.MoveNext())
					{
						// The capacity is the number of distinct cursors. This can be smaller than
						// the number of result variables when columns are shared.
						ResultTuple tuple = new ResultTuple(builder.SelectCursors.Count);
						int nameIndex = 0;
						foreach (int cursorIndex in cursorIndexes)
						{
							IDataRowCompatibleCursor valueCursor = builder.SelectCursors[cursorIndex];
							DistinctDataValue value = valueCursor.IsCurrentValueValid
								? new DistinctDataValue(valueCursor.CurrentValueAsObject)
								: new DistinctDataValue(null);
							tuple.Add(names[nameIndex], value);
							nameIndex++;
						}

						output.AddResult(tuple.CreateResultValueArray());
					}
				}
			}
		}

		#endregion

		#region InternalFit

		[DoNotUseOutsideAssembly]
		internal void InternalFit(FittingModelData data, FittingModelOutput output)
		{
			ColumnExpressionParsed expression = ColumnExpressionParsed.Create(Expression, Context.GetService<DataManager>());
			if (!expression.IsValid)
			{
				return;
			}

			if (expression.IsLiteral)
			{
				object literalValue = expression.GetLiteralValue();
				output.AddResult(new ResultValue[] { new ResultValue(GetResultVariableName(), new DistinctDataValue(literalValue)) });
				return;
			}

			ScaleAxis axis = GetAxis();
			if (axis.Scale.Model == ScaleModel.Percent)
			{
				output.AddError(Resources.ReferenceLineOnPercentScaleError);
				return;
			}

			IDataColumn axisColumn = axis.Column;
			string selectionError;
			Selection selection = TryGetBaseTableSelection(data.Category, out selectionError);
			if (axisColumn == null || (selection != null && selection.IsEmpty()))
			{
				return;
			}

			string rowIndexes = data.Rows3;
			PlotDataModel plotDataModel = Context.GetService<PlotDataModel>();
			int category = data.Category;
			DataManager dataManager = Context.GetService<DataManager>();
			CxxSession cxxSession = dataManager.Context.GetService<CxxSession>();

			if (CalculateOnUnderlyingData)
			{
				if (!CanCalculateOnUnderlyingData)
				{
					output.AddError(Resources.ReferenceLineInvalidExpression);
					return;
				}

				// Only an axis built from exactly one column can be evaluated on underlying data.
				// The feature statistics rows are computed against that single column in
				// ConfigurePlotData.
				if (axis.PlotExpression.AxisExpressions[0].ColumnNamesQualified.Count == 1)
				{
					// Both checks must pass. Either the axis is log10-transformed for this
					// category, or the line's own expression allows transforms. A
					// ColumnProperty-only expression never reads the "Transformed result" column.
					bool useLogTransform = UseLogTransform(axis.PlotExpression.AxisExpressions[0].IsFittingModelDefinitionOfSimpleColumnProperty, axis, category);
					useLogTransform = useLogTransform && UseTransform(expression.IsFittingModelDefinitionOfSimpleColumnProperty, axis);
					DataView2 featureStatisticsView = plotDataModel.GetFeatureStatisticsView(DocumentNodeId.ToString());
					if (featureStatisticsView != null)
					{
						// The value was precomputed per feature by ConfigurePlotData. Only the
						// "Result" or "Transformed result" column is read here.
						object value = GetValueFromFeatureStatisticsView(featureStatisticsView, this, category, useLogTransform);
						if (value != null)
						{
							HandleResult(output, value);
						}
					}
				}
				else
				{
					output.AddError(Resources.ReferenceLineInvalidExpression);
				}
			}
			else if (axis.Name == "Y" && plotDataModel.BarStatisticsView != null)
			{
				// On the Y axis, bar statistics are preferred when present, because bar heights
				// are aggregated values. Evaluating against the raw plot view would not match
				// them.
				DataView2 barStatisticsView = plotDataModel.BarStatisticsView;
				// ColumnProperty calls on the axis must take the properties of the measure for
				// this category. The same expression therefore yields different constants per
				// measure.
				expression = ReplaceColumnPropertiesForMultipleMeasures(expression, data.Category, axis);
				object value = CalculateValueFromBarStatisticsView(dataManager, cxxSession, barStatisticsView, expression, FeatureMapName, category);
				if (value != null)
				{
					HandleResult(output, value);
				}
			}
			else
			{
				// The log transform is applied before property replacement. The replacement
				// visitor then also sees the transformed tree.
				expression = LogTransformIfApplicable(expression, category);
				expression = ReplaceColumnPropertiesForMultipleMeasures(expression, data.Category, axis);
				DataView2WithHierarchies plotView = plotDataModel.View;
				object value = CalculateValueFromPlotView(dataManager, cxxSession, plotView, expression, rowIndexes);
				if (value != null)
				{
					HandleResult(output, value);
				}
			}
		}

		private ColumnExpressionParsed ReplaceColumnPropertiesForMultipleMeasures(ColumnExpressionParsed expression, int categoryIndex, ScaleAxis axis)
		{
			if (axis.Name != "Y" || !IsUsingMultipleYMeasures())
			{
				return expression;
			}

			FeatureMap featureMap = GetFeatureMap();
			if (featureMap == null)
			{
				return expression;
			}

			int columnNamesKeyIndex = featureMap.FindFeatureKeyIndexForColumnNames();
			if (columnNamesKeyIndex == -1)
			{
				return expression;
			}

			// Feature keys are object arrays. The part at columnNamesKeyIndex holds the measure
			// name for this category. Categories index features directly, so categoryIndex must be
			// a valid feature index.
			string measureName = (string)((object[])featureMap.GetFeatures()[categoryIndex].Parts)[columnNamesKeyIndex];
			// The measure name is mapped to the position of its axis expression, and that
			// expression's column properties are used for replacement.
			int measureIndex = Context.GetAncestor<Visualization>().DataConfiguration.UnpivotCategoriesIndexMap[measureName];
			ImmutableDataColumnProperties measureProperties = axis.PlotExpressionTypeChecked.Expression.AxisExpressions[measureIndex].Properties;
			ReplaceColumnPropertyExpressionVisitor visitor = new ReplaceColumnPropertyExpressionVisitor(Context.GetService<DataManager>(), measureProperties, axis.Name);
			expression.SyntaxTree.Accept(visitor);
			// A new parsed expression is built from the rewritten tree. The original preprocessor
			// variables are carried over so that later evaluation still resolves them.
			return new ColumnExpressionParsed(visitor.Result.PrettyPrint, (ParsedSelectItem)visitor.Result, expression.UsedPreprocessorVariables, null);
		}

		private ColumnExpressionParsed LogTransformIfApplicable(ColumnExpressionParsed expression, int featureIndex)
		{
			ScaleAxis axis = GetAxis();
			if (UseLogTransform(expression.IsFittingModelDefinitionOfSimpleColumnProperty, axis, featureIndex))
			{
				expression = LogTransform(expression, axis);
			}

			return expression;
		}

		private static ColumnExpressionParsed LogTransform(ColumnExpressionParsed expression, ScaleAxis axis)
		{
			// The expression is wrapped as 10 raised to it, and the axis-named log10 transform is
			// then applied to that result. The cast keeps the outcome in the type expected for the
			// axis.
			return new ColumnExpressionParsed(ParsedSelectItem.Constant<int>(10, DataType.Integer)).Power(expression).Log10TransformWithExplicitCast(axis.Name);
		}

		private void HandleResult(FittingModelOutput output, object value)
		{
			string resultVariableName = GetResultVariableName();
			// A value that cannot be converted to the result type is dropped silently, with no
			// error. Only non-finite doubles are reported.
			if (ResultVariables[resultVariableName].DataType.TryConvertValue(value, out value))
			{
				// NaN and ±Infinity cannot be placed on an axis and are reported as invalid
				// expressions rather than drawn.
				if (value is double && !IsNumber((double)value))
				{
					output.AddError(Resources.ReferenceLineInvalidExpression);
					return;
				}

				output.AddResult(new ResultValue[] { new ResultValue(resultVariableName, new DistinctDataValue(value)) });
			}
		}

		private static object CalculateValueFromPlotView(DataManager dataManager, CxxSession cxxSession, DataView2 view, ColumnExpressionParsed expression, string rowIndexes)
		{
			view = ((DataView2WithHierarchies)view).MainView;
			expression = expression.QualifyNames(view.GetName());
			// rowIndexes is spliced in verbatim as the WHERE clause. It must already be valid
			// expression text for this view.
			QueryExpressionParsed query = QueryExpressionParsed.Create(Localization.FormatInvariant("SELECT {0} FROM {1} WHERE {2}", expression, ExpressionUtilities.EscapeIdentifier(view.GetName()), rowIndexes));
			GlobalMethodRegistry globalMethodRegistry = dataManager.Context.GetService<GlobalMethodRegistry>();
			IDataPropertyRegistry propertyRegistry = dataManager.Context.GetService<IDataPropertyRegistry>();
			QualifiedTypeCheckContext typeCheckContext = new QualifiedTypeCheckContext(globalMethodRegistry, propertyRegistry, cxxSession);
			typeCheckContext.Add(view);
			return CalculateValueFromParsedExpression(view, cxxSession, typeCheckContext, query);
		}

		private static object GetValueFromFeatureStatisticsView(DataView2 view, FittingModel fittingModel, int feature, bool useTransform)
		{
			view = ((DataView2WithHierarchies)view).MainView;
			string valueColumnName = useTransform ? TransformedResultColumnName : ResultColumnName;
			string featureMapColumnName = PlotDataModelNames.GetFeatureMapColumnName(fittingModel.FeatureMapName);

			DataRowCursorBuilder builder = new DataRowCursorBuilder(view);
			IDataRowCompatibleCursor valueCursor = builder.Create(view.GetColumn(valueColumnName));
			IDataColumn featureMapColumn;
			if (!view.TryGetColumn(featureMapColumnName, out featureMapColumn))
			{
				// Without a feature map column there is a single statistics row, and the first row
				// is taken.
				builder.WhereFirstN(1);
			}
			else
			{
				string filter = Localization.FormatInvariant("{0} = {1}", ExpressionUtilities.EscapeQualifiedName(new QualifiedName(featureMapColumnName, view.GetName())), feature);
				builder.Where(ColumnExpressionParsed.Create(filter));
			}

			using (DataRowCursor2 cursor = builder.Build())
			{
				foreach (CursorRow row in cursor)
				{
					// Only the first matching row is used. An invalid value at that row yields
					// null, and the caller then adds no result.
					return valueCursor.IsCurrentValueValid ? valueCursor.CurrentValueAsObject : null;
				}
			}

			return null;
		}

		private static object CalculateValueFromBarStatisticsView(DataManager dataManager, CxxSession cxxSession, DataView2 view, ColumnExpressionParsed expression, string featureMapName, int feature)
		{
			expression = expression.QualifyNames(view.GetName());
			GlobalMethodRegistry globalMethodRegistry = dataManager.Context.GetService<GlobalMethodRegistry>();
			IDataPropertyRegistry propertyRegistry = dataManager.Context.GetService<IDataPropertyRegistry>();
			QualifiedTypeCheckContext typeCheckContext = new QualifiedTypeCheckContext(globalMethodRegistry, propertyRegistry, cxxSession);
			typeCheckContext.Add(view);

			IDataColumn featureMapColumn;
			view.TryGetColumn(PlotDataModelNames.GetFeatureMapColumnName(featureMapName), out featureMapColumn);

			QueryExpressionParsed query;
			if (featureMapColumn == null)
			{
				// Without a feature map column the bar statistics view holds one group, so no
				// filter is needed.
				query = QueryExpressionParsed.Create(Localization.FormatInvariant("SELECT {0} FROM {1}", expression, ExpressionUtilities.EscapeIdentifier(view.GetName())));
			}
			else
			{
				query = QueryExpressionParsed.Create(Localization.FormatInvariant(
					"SELECT {0} FROM {1} WHERE {2} = {3}",
					expression,
					ExpressionUtilities.EscapeIdentifier(view.GetName()),
					ExpressionUtilities.EscapeQualifiedName(new QualifiedName(featureMapColumn.Properties.Name, view.GetName())),
					feature));
			}

			return CalculateValueFromParsedExpression(view, cxxSession, typeCheckContext, query);
		}

		private static object CalculateValueFromParsedExpression(DataView2 dataView, CxxSession cxxSession, QualifiedTypeCheckContext typecheckContext, QueryExpressionParsed parsedExpression)
		{
			QueryExpressionTypeChecked typeChecked = parsedExpression.CreateTypecheckedExpression(typecheckContext, dataView.Name);
			using (CxxQueryExecutionContext executionContext = new CxxQueryExecutionContext(cxxSession))
			{
				CxxSelectStatement statement = typeChecked.CreateLowLevelQuery(cxxSession, MetadataBuilder.Create(dataView).Build(), executionContext);
				IEnumerable<object> values = CxxQueryExecutorUtilities.CalculateSingleColumnValues(cxxSession, statement, executionContext);
				object result = null;
				// The query is expected to return one value. Only the first is used, and an empty
				// result yields null.
				foreach (object value in values)
				{
					result = value;
					break;
				}

				return result;
			}
		}

		private sealed class ReplaceColumnPropertyExpressionVisitor : ParsedCreator
		{
			private readonly DataManager dataManager;
			private readonly ImmutableDataColumnProperties properties;
			private readonly string axisName;

			public ReplaceColumnPropertyExpressionVisitor(DataManager dataManager, ImmutableDataColumnProperties properties, string axisName)
			{
				this.dataManager = dataManager;
				this.properties = properties;
				this.axisName = axisName;
			}

			public override ParsedCreator GetNewCreator()
			{
				return new ReplaceColumnPropertyExpressionVisitor(dataManager, properties, axisName);
			}

			protected override ParsedSqlAst Replace(ParsedFunctionCall old)
			{
				// Only a two-argument ColumnProperty call whose first argument is the axis column
				// itself is rewritten. Calls on other columns or with other argument counts pass
				// through unchanged.
				if (old.FunctionName == "ColumnProperty" && old.Arguments.Count == 2)
				{
					if ((old.Arguments[0] as ParsedColumnObject)?.QualifiedColumnName.Name == axisName)
					{
						var parsedConstantString = old.Arguments[1] as ParsedConstant<string>;
						if (parsedConstantString != null)
						{
							var prefs = ((DocumentNode)dataManager).Context.GetService<InternalPreferenceManager>().GetPreference<VisualizationPreferences>();
							// With the compatibility preference set, the call is left as written
							// and evaluated later with its old behaviour.
							if (prefs.ReferenceLineColumnPropertyCompatibilityMode == true)
							{
								return old;
							}
							string propertyName = parsedConstantString.Value;
							DataType dataType = dataManager.Properties.GetProperty(DataPropertyClass.Column, propertyName).DataType;
							object value;
							// A property that is missing, or null, becomes a Null literal, so the
							// line yields no value for that measure.
							if (!properties.TryGetPropertyValue(propertyName, out value) || value == null)
							{
								return ParsedSelectItem.Null;
							}

							var builder = new ParsedConstantBuilder(value);
							// The property's registered data type picks the generic T below. The
							// stored value must already be of that CLR type, or the cast throws
							// InvalidCastException.
							dataType.Accept(builder);
							return builder.ParsedConstant;
						}
					}
				}

				return old;
			}
		}

		private sealed class ParsedConstantBuilder : DataTypeVisitorAdapter
		{
			private readonly object value;
			private ParsedSelectItem parsedConstant;

			public ParsedConstantBuilder(object value)
			{
				this.value = value;
			}

			public ParsedSelectItem ParsedConstant
			{
				get
				{
					return parsedConstant;
				}
			}

			protected override void Visit<T>(DataType dataType)
			{
				parsedConstant = new ParsedConstant<T>((T)value, dataType, null, null);
			}
		}

		#endregion

		#endregion

		#region Public members

		/// <summary>
		/// Initialization.
		/// </summary>
		/// <param name="dataTableEnabled">True if data table is used.</param>
		[DoNotUseOutsideAssembly]
		internal ReferenceLineFittingModel(bool dataTableEnabled)
			: base()
		{
			CreateCurve("line", string.Empty, YVariableName);

			CreateReadOnlyProperty(PrivatePropertyNames.ExpressionTexts, new PreprocessorNode(""), out expressionTexts);
			CreateProperty(PropertyNames.UseAxisTransform, out useAxisTransform, true);
			CreateProperty(PropertyNames.IsHorizontal, out isHorizontal, true);
			CreateProperty(PropertyNames.DataTableReference, out dataTableReference);

			CreateReadOnlyProperty(PrivatePropertyNames.DataTableEnabled, dataTableEnabled, out this.dataTableEnabled);
			CreateReadOnlyProperty(PrivatePropertyNames.NameMapper, new NameMapper(), out nameMapper);
			CreateReadOnlyProperty(PrivatePropertyNames.DataTableDetailItemsExpressionTexts, new PreprocessorNode(string.Empty), out dataTableDetailItemsExpressionTexts);

			Line.Details.Clear();
			Line.Details.Add(new CurveNameReferenceItemDetail());
			Line.AffectAxisRanges = true;

			InitRuntimeProperties(out activeRanges, out internalExpression);
		}

		/// <summary>
		/// Gets the line curve.
		/// </summary>
		[ApiVersion("2.1.0")]
		public ReferenceCurve Line
		{
			[ApiVersion("2.1.0")]
			get
			{
				return GetCurve("line");
			}
		}

		/// <summary>
		/// Gets/sets the expression of the reference line.
		/// </summary>
		[ApiVersion("2.1.0")]
		public string Expression
		{
			[ApiVersion("2.1.0")]
			get
			{
				return expressionTexts.InputExpression;
			}
			[ApiVersion("2.1.0")]
			set
			{
				InternalSetExpression(value, true);
			}
		}

		[DoNotUseOutsideAssembly]
		internal void InternalSetExpression(string expression, bool updateDisplayName)
		{
			// Null is rejected. Whitespace-only input is stored as the empty string after Trim,
			// and validation is skipped for it.
			Robustness.ValidateArgumentNotNull("Expression", expression);
			String expr = expression.Trim();
			if (!string.IsNullOrEmpty(expr))
			{
				if (DataTableEnabled)
				{
					// This is never used, but we still want to validate the input.
					ValidateExpression(ColumnExpressionParsed.Create(expr));
				}
				else
				{
					// Outside data table mode the expression may only name the axis the line is
					// drawn on.
					ValidateExpression(ColumnExpressionParsed.Create(expr), GetAxis());
				}
			}

			// The steps run in one transaction in this order. The mapper is rebuilt from the new
			// text before ConfigureModel, because ConfigureModelCore reads the mapper's column
			// references in data table mode.
			Transactions.ExecuteTransaction(delegate
			{
				expressionTexts.SetExpression(expr);

				UpdateNameMapper();
				ConfigureModel();
				if (updateDisplayName)
				{
					UpdateDisplayName();
				}
			});
		}

		[DoNotUseOutsideAssembly]
		internal void UpdateDisplayName()
		{
			Line.SignalAutoDisplayNameChanged();
		}

		[DoNotUseOutsideAssembly]
		internal string GetLineAutoDisplayName()
		{
			if (!InternalExpression.IsValid)
			{
				return string.Empty;
			}

			// Only an unaliased literal is formatted as a number. An aliased literal shows its
			// alias through GetDisplayName.
			if (InternalExpression.IsLiteral && InternalExpression.Alias == null)
			{
				object value = InternalExpression.GetLiteralValue();
				string resultString;
				if (TryFormat(value, out resultString))
				{
					return resultString;
				}
				// This is reached when there is no formatter, or when the formatter rejects the
				// value with a cast or format exception.
				return value.ToString();
			}

			return InternalExpression.GetDisplayName(null, false);
		}

		/// <summary>
		/// Gets/sets the expression that decides what central data items to explain.
		/// </summary>
		public string DataTableDetailItemsExpression
		{
			[ApiVersion("3.3.0")]
			get
			{
				return dataTableDetailItemsExpressionTexts.InputExpression;
			}
			[ApiVersion("3.3.0")]
			set
			{
				Robustness.ValidateArgumentNotNull("DataTableDetailItemsExpression", value);

				if (!DataTableEnabled)
				{
					throw ExceptionHelper.InvalidOperation("This model does not support setting the DataTableDetailItemsExpression. It must be created to use data tables in order to set the DataTableDetailItemsExpression.");
				}

				// An empty list is allowed and clears the detail items. Every non-empty part must
				// be a plain column.
				if (value.Length > 0)
				{
					ColumnExpressionList el = ColumnExpressionList.Create(value, this);
					foreach (ColumnExpressionParsed ep in el)
					{
						if (!ep.IsValid)
						{
							throw ExceptionHelper.Argument("The expression is invalid.");
						}
						if (!ep.IsSimpleColumn)
						{
							throw ExceptionHelper.Argument("The expression must contain plain columns only. The expression part '{0}' is not a plain column.", ep.Expression);
						}
					}
				}

				Transactions.ExecuteTransaction(delegate
				{
					dataTableDetailItemsExpressionTexts.SetExpression(value);
					UpdateNameMapper();
				});
			}
		}

		/// <summary>
		/// Gets/sets whether axis transform should be used.
		/// </summary>
		[ApiVersion("2.1.0")]
		public bool UseAxisTransform
		{
			[ApiVersion("2.1.0")]
			get
			{
				return useAxisTransform.Value;
			}
			[ApiVersion("2.1.0")]
			set
			{
				useAxisTransform.Value = value;
			}
		}

		/// <summary>
		/// Gets/sets whether the line is horizontal.
		/// </summary>
		[ApiVersion("2.1.0")]
		public bool IsHorizontal
		{
			[ApiVersion("2.1.0")]
			get
			{
				return isHorizontal.Value;
			}
			[ApiVersion("2.1.0")]
			set
			{
				if (value == IsHorizontal)
				{
					return;
				}

				// In data table mode, or with no expression, the axis name is not part of the
				// text, so only the flag changes.
				if (DataTableEnabled || Expression.Length == 0)
				{
					isHorizontal.Value = value;
				}
				else
				{
					// Update the expression as well because the expression keeps track of the axis name that will differ depending on orientation
					Transactions.ExecuteTransaction(delegate
					{
						// The old name is read before the flag flips and the new name after.
						// Example: a vertical line "x * 2" becomes "y * 2" when made horizontal.
						string oldVariableName = GetResultVariableName();
						isHorizontal.Value = value;
						string newVariableName = GetResultVariableName();

						// An invalid expression is left untouched, and only the orientation
						// changes.
						if (InternalExpression.IsValid)
						{
							Expression = InternalExpression.RenameColumn(oldVariableName, newVariableName).PrettyPrint();
						}
					});
				}
			}
		}

		/// <summary>
		/// Gets/sets whether the reference line should affect axis ranges.
		/// </summary>
		[ApiVersion("2.1.0")]
		public bool AffectAxisRanges
		{
			[ApiVersion("2.1.0")]
			get
			{
				return Line.AffectAxisRanges;
			}
			[ApiVersion("2.1.0")]
			set
			{
				Line.AffectAxisRanges = value;
			}
		}

		/// <summary>
		/// Gets/sets whether the model has support for data tables.
		/// </summary>
		[ApiVersion("2.1.0")]
		public bool DataTableEnabled
		{
			[ApiVersion("2.1.0")]
			get
			{
				return dataTableEnabled;
			}
		}

		/// <summary>
		/// Gets/sets the data table used for creating the reference line.
		/// </summary>
		[ApiVersion("2.1.0")]
		public DataTable DataTableReference
		{
			[ApiVersion("2.1.0")]
			get
			{
				return dataTableReference.Value;
			}
			[ApiVersion("2.1.0")]
			set
			{
				if (!DataTableEnabled)
				{
					throw ExceptionHelper.InvalidOperation("This model does not support setting the data table. It must be created to use data tables in order to set the data table.");
				}

				// Null clears the reference and is accepted. Only a non-null external table is
				// refused.
				if (value != null && value.IsExternal)
				{
					throw ExceptionHelper.InvalidOperation("External tables not allowed for Line from Data Table.");
				}

				dataTableReference.Value = value;
			}
		}

		[DoNotUseOutsideAssembly]
		internal bool CalculateOnUnderlyingData
		{
			get
			{
				return CalculateOnUnderlyingData_Compute();
			}
		}

		private bool CanCalculateOnUnderlyingData
		{
			get
			{
				// Per-measure evaluation needs the per-category values computed in InternalFit,
				// which the shared underlying-data statistics cannot give.
				if (IsCalculatingOverMultipleYMeasures() || IsCalculatingOverXAxisEvaluatingPerMeasure())
				{
					return false;
				}

				if (IsBaseTableStreaming())
				{
					return false;
				}

				// there are no checks for multiple axis measures or aggregating axes here because those exclude and end up calling
				// the feature statistics calculation methodology.

				return true;
			}
		}

		internal ColumnExpressionParsed InternalExpression
		{
			get
			{
				return internalExpression.Value;
			}
		}

		[DoNotUseOutsideAssembly]
		internal static bool IsNumber(double value)
		{
			// Only finite doubles count as numbers. NaN, +Infinity and -Infinity are rejected.
			return (!(Double.IsInfinity(value) || Double.IsNaN(value)));
		}

		private string GetExpressionColumnName(string variableName)
		{
			// The node id keeps column names unique when several reference lines add columns to
			// the same statistics view. Example: "ReferenceLine_y_" followed by the id.
			return "ReferenceLine_" + variableName + "_" + DocumentNodeId.ToString();
		}

		#endregion

		#region private

		private void InitRuntimeProperties(out RuntimeProperty<ImmutableList<Range>> activeRanges, out RuntimeProperty<ColumnExpressionParsed> internalExpression)
		{
			CreateEventRelay(PropertyNames.Expression, PreprocessedExpressionTrigger, EventRelayMode.PropagateEventsInAffectedViews);

			CreateEventRelay(PropertyNames.AffectAxisRanges, AffectAxisRangesTrigger, EventRelayMode.PropagateEventsInAffectedViews);
			CreateEventRelay(PropertyNames.InputsChanged, InputsChangedTrigger, EventRelayMode.PropagateEventsInAffectedViews);
			CreateRuntimeProperty(PropertyNames.ActiveRanges, out activeRanges, ActiveRanges_Trigger, ActiveRanges_Compute);
			CreateEventRelay(PropertyNames.CalculateOnUnderlyingData, CalculateOnUnderlyingData_Trigger, EventRelayMode.PropagateEventsInAffectedViews);

			CreateRuntimeProperty(PropertyNames.InternalExpression, out internalExpression, InternalExpressionTrigger, InternalExpressionCompute);

			CreateEventRelay(PropertyNames.TableRefreshChanged, TableUpdateTrigger, EventRelayMode.PropagateEventsInAffectedViews);
		}

		private static readonly StatelessDependencyDeclarer InputsChangedTrigger = delegate(DocumentNode node)
		{
			ReferenceLineFittingModel referenceLineFittingModel = (ReferenceLineFittingModel)node;

			// We don't trigger refit on axis changes when using the data table property. Should the reference line be manipulated we need to refit.
			return Trigger.CreateCompositeTrigger(
				Trigger.CreateSubTreeTrigger(referenceLineFittingModel.nameMapper, typeof(MapperReference), MapperReference.PropertyNames.IsValid, MapperReference.PropertyNames.Values, MapperReference.PropertyNames.Reference, MapperReference.PropertyNames.Properties),
				Trigger.CreatePropertyTrigger(referenceLineFittingModel.nameMapper, NameMapper.PropertyNames.Items));
		};

		private static readonly StatelessPropertyComputer<ColumnExpressionParsed> InternalExpressionCompute = node =>
		{
			ReferenceLineFittingModel referenceLineFittingModel = (ReferenceLineFittingModel)node;
			return ColumnExpressionParsed.Create(referenceLineFittingModel.Expression, referenceLineFittingModel.Context.GetService<DataManager>());
		};

		private static readonly StatelessDependencyDeclarer InternalExpressionTrigger = InternalExpressionTrigger_;
		private static Trigger InternalExpressionTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(node, PropertyNames.Expression);
		}

		// this trigger doesn't care about changes to the ColorCategories
		private static readonly StatelessDependencyDeclarer AffectAxisRangesTrigger = AffectAxisRangesTrigger_;
		private static Trigger AffectAxisRangesTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(((ReferenceLineFittingModel)node).Line, ReferenceCurve.PropertyNames.AffectAxisRanges);
		}

		private Trigger ActiveRanges_Trigger(DocumentNode node)
		{
			return Trigger.CreateCompositeTrigger(
				ResultTriggerDeclarer(node),
				Trigger.CreatePropertyTrigger(node, FittingModel.PropertyNames.ManualResults));
		}

		private static readonly StatelessPropertyComputer<ImmutableList<Range>> ActiveRanges_Compute = node =>
		{
			using (Timing.BeginBlock("ReferenceLineFittingModel.ActiveRanges_Compute"))
			{
				ReferenceLineFittingModel referenceLineFittingModel = (ReferenceLineFittingModel)node;
				ScaleAxis axis = referenceLineFittingModel.GetAxis();
				FeatureMap featureMap = axis.FeatureMap;
				// Without a feature map there is a single range slot. With a map there is one slot
				// per feature, indexed by the Y mapper index rather than by category. Several
				// categories can therefore fold into the same slot, and their ranges are unioned.
				int numFeatures = featureMap?.FeatureCount ?? 1;
				Range[] values = new Range[numFeatures];
				bool?[] featureHasPositiveValue = new bool?[numFeatures];

				if (!referenceLineFittingModel.IsCompatibleWithAxis())
				{
					// The read is kept on this early-return path so that InternalResults is still
					// evaluated here, as it is on the normal path. Every slot in the returned list
					// is left at its initial Range value.
					var unused = referenceLineFittingModel.InternalResults;
					// Always return the initial value (initial range values are considered valid)
					return new ImmutableList<Range>(values);
				}

				foreach (ICurveFitResultContainer curveFitResultContainer in referenceLineFittingModel.InternalResults)
				{
					CurveFitResult curveFitResult = curveFitResultContainer.Result;
					int category = curveFitResultContainer.Category;

					int yMapperIndex = 0;
					if (featureMap != null)
					{
						yMapperIndex = referenceLineFittingModel.GetFeatureYMapperIndex(category);

						if (!featureHasPositiveValue[yMapperIndex].HasValue)
						{
							// The transform type is looked up once per Y mapper index and cached
							// in the bool? array. Categories that share an index reuse the first
							// answer.
							CategoryKey baseCatKey = CategoryKey.Create((object[])featureMap.GetKey(yMapperIndex));
							featureHasPositiveValue[yMapperIndex] = (axis.IndexedTransformType[baseCatKey] != AxisTransformType.None);
						}
					}
					else
					{
						if (!featureHasPositiveValue[yMapperIndex].HasValue)
						{
							featureHasPositiveValue[yMapperIndex] = (axis.TransformType != AxisTransformType.None);
						}
					}

					Range range = values[yMapperIndex];

					foreach (ResultValueCollection results in curveFitResult.Results)
					{
						double dataPoint;
						if (ReferenceLineEvaluator.TryEvaluateToNumeric(results, referenceLineFittingModel.GetResultVariableName(), null, out dataPoint))
						{
							// We can't add obtainable ranges, so skip everything that is <= 0 if the axis is logarithmic.
							if (dataPoint > 0 || !featureHasPositiveValue[yMapperIndex].Value)
							{
								if (ReferenceLineFittingModel.IsNumber(dataPoint))
								{
									Range valueRange = new Range(dataPoint, dataPoint);
									// The first valid point seeds the range, and later points
									// widen it. Example: points 3 then 7 then 5 give [3,7].
									range = range.IsValidRange ? Range.Union(range, valueRange) : valueRange;
								}
							}
						}
					}

					values[yMapperIndex] = range;
				}

				return new ImmutableList<Range>(values);
			}
		};

		private static readonly StatelessDependencyDeclarer CalculateOnUnderlyingData_Trigger = CalculateOnUnderlyingData_Trigger_;
		private static Trigger CalculateOnUnderlyingData_Trigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(node, PropertyNames.InternalExpression);
		}

		private bool CalculateOnUnderlyingData_Compute()
		{
			// Data table lines read their own table and never use underlying data.
			if (DataTableEnabled)
			{
				return false;
			}

			// If no expression, or literal expression, not applicable
			if (!InternalExpression.IsValid || InternalExpression.IsLiteral)
			{
				return false;
			}

			// Get plot expression type-checked
			PlotExpressionTypeChecked plotExpressionTypeChecked;

			bool success = GetAxis().PlotExpressionTypeChecked.TryGetExpression(out plotExpressionTypeChecked);
			if (!success)
			{
				return false;
			}
			ImmutableList<AxisExpressionTypeChecked> axisExpressions = plotExpressionTypeChecked.AxisExpressions;

			Visualization visualization = Context.GetAncestor<Visualization>();
			bool aggregationEnabled = visualization.IsAggregationEnabled();
			// A single binned axis also needs the underlying rows, because the plotted values are
			// bins, not data values.
			bool hasSingleBinningAxis = axisExpressions.Count == 1 && axisExpressions[0].IsBinning;
			// "Aggregating" here is true when aggregation is enabled and the first axis expression
			// is itself not an aggregation. That is, the axis shows raw values, so the line must
			// be computed from the underlying rows.
			bool hasSingleAggregatingAxis = aggregationEnabled && (axisExpressions.Count > 0 && !axisExpressions[0].IsAggregating);

			return hasSingleBinningAxis || hasSingleAggregatingAxis;
		}

		[DoNotUseOutsideAssembly]
		internal override void ConfigurePlotData(PlotDataConfigurationBuilder conf)
		{
			base.ConfigurePlotData(conf);

			// Batch fitting takes precedence. In that mode the underlying-data statistics below
			// are never added.
			if (CanBatchFit)
			{
				List<NamedExpression> namedExpressions = new List<NamedExpression>();
				QualifiedTypeCheckContext tableTypeCheckContext = new QualifiedTypeCheckContext(DataTableReference, null);
				string resultVariableName = GetResultVariableName();
				foreach (ResultVariable resultVariable in ResultVariables)
				{
					string columnName = resultVariable.Name;
					if (columnName == resultVariableName)
					{
						columnName = TableColumnFromExpression;
					}

					QualifiedName qualifiedName = new QualifiedName(columnName, DataTableReference.Name);
					try
					{
						ColumnExpressionParsed columnExpression = ColumnExpressionParsed.Create(qualifiedName.PrettyPrint());
						ColumnExpressionTypeChecked columnExpressionTypeChecked = columnExpression.CreateTypecheckedExpression(tableTypeCheckContext, DataTableReference.Name);
						// Each result variable gets a column named with GetExpressionColumnName.
						// BatchFit looks columns up by that same name.
						namedExpressions.Add(new NamedExpression(GetExpressionColumnName(resultVariable.Name), columnExpression, columnExpressionTypeChecked.TypecheckedSyntaxTree.ColumnOrigin));
					}
					catch (ExpressionException ex)
					{
						// One bad column fails the whole configuration, and no statistics are
						// added for this line.
						conf.Error = Resources.ReferenceLineInvalidExpression + Environment.NewLine + ExceptionHelper.GetUserMessageOrMessage(ex);
						return;
					}
				}

				conf.AddFeatureStatistics(FeatureMapName, namedExpressions, IndividualFeatureModes, DocumentNodeId.ToString(), false);
				return;
			}

			if (!Enabled || !CalculateOnUnderlyingData || !CanCalculateOnUnderlyingData)
			{
				return;
			}

			ScaleAxis axis = GetAxis();
			bool canCalculate = true;
			ColumnExpressionParsed expression = ColumnExpressionParsed.Create(Expression, Context.GetService<DataManager>());
			if (!expression.IsValid || expression.IsLiteral)
			{
				canCalculate = false;
			}

			// Color-split lines cannot use underlying data when a color axis has a post-aggregate
			// expression with no initial expression.
			if ((IndividualFittingModes & IndividualFittingModes.Color) != 0 && ColorAxis != null && !IsHorizontal)
			{
				if (ColorAxis.PlotExpression.AxisExpressions.Any(axisExpression => axisExpression.HasPostAggregateExpressionWithoutInitialExpression))
				{
					canCalculate = false;
				}
			}

			if (axis.Scale.Model == ScaleModel.Percent)
			{
				canCalculate = false;
			}

			if (axis.PlotExpression.AxisExpressions[0].ColumnNamesQualified.Count != 1)
			{
				canCalculate = false;
			}

			if (DataType == DataType.Undefined)
			{
				canCalculate = false;
			}

			if (canCalculate)
			{
				List<NamedExpression> namedExpressions = new List<NamedExpression>();
				DataTable baseTable = axis.Context.GetService<PlotDataModel>().BaseTable;
				ColumnExpressionParsed resultExpression = ReplaceAxisNameWithColumnName(axis, expression);
				// The origin is taken from the untransformed expression and reused for the
				// transformed column, so both report the same source.
				ColumnOrigin resultOrigin = resultExpression.QualifyNames(baseTable.Name).CreateTypecheckedExpression(new QualifiedTypeCheckContext(baseTable, null), baseTable.Name).TypecheckedSyntaxTree.ColumnOrigin;
				namedExpressions.Add(new NamedExpression(ResultColumnName, resultExpression, resultOrigin));

				// The transformed column is only added when transforms may apply. InternalFit
				// reads it only if this same check passes.
				if (UseTransform(expression.IsFittingModelDefinitionOfSimpleColumnProperty, axis))
				{
					ColumnExpressionParsed transformedExpression = LogTransform(expression, axis);
					transformedExpression = ReplaceAxisNameWithColumnName(axis, transformedExpression);
					namedExpressions.Add(new NamedExpression(TransformedResultColumnName, transformedExpression, resultOrigin));
				}

				conf.AddFeatureStatistics(FeatureMapName, namedExpressions, IndividualFeatureModes, DocumentNodeId.ToString(), true);
			}
		}

		private static ColumnExpressionParsed ReplaceAxisNameWithColumnName(ScaleAxis axis, ColumnExpressionParsed expressionWithAxisName)
		{
			// The axis name in the expression (for example "X") is replaced with the real column
			// behind the axis, so the statistics can run on the base table.
			string columnName = axis.PlotExpression.AxisExpressions[0].FirstColumnNameQualified.Name;
			return expressionWithAxisName.RenameColumn(axis.Name, columnName);
		}

		/// <summary>
		/// The result variable is named after the axis that carries the line's value. A vertical
		/// line (IsHorizontal false) sits at an X coordinate, so it is named "x". A horizontal line
		/// is named "y". Renaming either constant changes saved result-variable names and the
		/// lookups in HandleResult, ActiveRanges_Compute and ConfigureModelCore.
		/// </summary>
		internal string GetResultVariableName()
		{
			// The variable name is always the name of the axis.
            if (!IsHorizontal)
			{
				return XVariableName;
			}
			else
			{
				return YVariableName;
			}
		}

		private bool UseLogTransform(bool expressionIsSimpleColumnProperty, ScaleAxis axis, int featureIndex)
		{
			return UseTransform(expressionIsSimpleColumnProperty, axis) && GetAxisTransformType(axis, featureIndex) == AxisTransformType.Log10;
		}

		private bool UseTransform(bool expressionIsSimpleColumnProperty, ScaleAxis axis)
		{
			// I realize that Log10 uses results in property trigger loops (if used for more than one axis).
			// But from a UI perspective it we just disable the checkbox if it causes problems.
			return UseAxisTransform && axis.DataType.IsNumeric && !expressionIsSimpleColumnProperty;
		}

		private bool IsCalculatingOverMultipleYMeasures()
		{
			return IsUsingMultipleYMeasures() && GetAxis().Name == "Y";
		}

		private bool IsUsingMultipleYMeasures()
		{
			// using the "true" Y axis here instead of the 'GetAxis()' axis, since that's the only label that the user controls
			// and represents the plot data
			ScaleAxis refLineYAxis = YAxis;
			// Multiple Y measures means a continuous Y axis with more than one expression. A
			// categorical Y axis never counts.
			return refLineYAxis.AxisMode == AxisMode.Continuous && refLineYAxis.PlotExpression.AxisExpressions.Count > 1;
		}

		private bool IsBaseTableStreaming()
		{
			DataTable baseTable = Context.GetService<VisualizationData>().DataTableReference;
			// A missing base table counts as not streaming.
			return baseTable != null && baseTable.IsContinuousStreaming;
		}

		private bool IsTrellisingByColumnNames()
		{
			if (Trellis.TrellisMode == TrellisMode.Panels)
			{
				if (AxisContainsColumnNames(Trellis.PanelAxis))
				{
					return true;
				}
			}

			if (Trellis.TrellisMode == TrellisMode.RowsColumns)
			{
				if (AxisContainsColumnNames(Trellis.RowAxis) ||
				    AxisContainsColumnNames(Trellis.ColumnAxis) ||
				    AxisContainsColumnNames(Trellis.PageAxis))
				{
					return true;
				}
			}

			return false;
		}

		private bool IsCalculatingOverXAxisEvaluatingPerMeasure()
		{
			if (GetAxis().Name != "X")
			{
				return false;
			}

			if (!IsUsingMultipleYMeasures())
			{
				return false;
			}

			if ((IndividualFittingModes & IndividualFittingModes.Color) != 0 && AxisContainsColumnNames(ColorAxis))
			{
				return true;
			}

			if ((IndividualFittingModes & IndividualFittingModes.Shape) != 0 && AxisContainsColumnNames(ShapeAxis))
			{
				return true;
			}

			if ((IndividualFittingModes & IndividualFittingModes.Trellis) != 0 && IsTrellisingByColumnNames())
			{
				return true;
			}

			if ((IndividualFittingModes & IndividualFittingModes.Line) != 0 && LineFeatures != null)
			{
				return true;
			}

			return false;
		}

		private static bool AxisContainsColumnNames(Axis axis)
		{
			if (axis == null)
			{
				return false;
			}
			else
			{
				return axis.PlotExpression.ContainsColumnNamesLevel();
			}
		}

		/// <summary>
		/// Trigger for update of cached data properties in <see cref="NameMapper"/> when the smart reference have possibly changed.
		/// </summary>
		/// <param name="node">Node in the document model.</param>
		/// <returns></returns>
		private static Trigger TableUpdateTrigger_(DocumentNode node)
		{
			ReferenceLineFittingModel model = (ReferenceLineFittingModel)node;

			if (!model.dataTableEnabled)
			{
				// Without data table mode, table refreshes never affect this line.
				return Trigger.NeverTrigger;
			}

			return Trigger.CreateMutablePropertyTrigger<DataTable>
					(
						node,
						PropertyNames.DataTableReference,
						new PropertyName[]
						{
							DataTable.PropertyNames.NeedsRefresh,
							DataTable.PropertyNames.IsRefreshableByNeed,
						}
					);
		}

		/// <summary>
		/// Trigger for property changes affecting the PreProcessedExpression.
		/// </summary>
		/// <param name="node">Node in the document model.</param>
		/// <returns></returns>
		private static readonly StatelessDependencyDeclarer PreprocessedExpressionTrigger = PreprocessedExpressionTrigger_;
		private static Trigger PreprocessedExpressionTrigger_(DocumentNode node)
		{
			ReferenceLineFittingModel model = (ReferenceLineFittingModel)node;
			return Trigger.CreatePropertyTrigger(model.expressionTexts, PreprocessorNode.PropertyNames.PreProcessedExpression);
		}

		/// <summary>
		/// Handle ConfigureModel - update name mapper.
		/// </summary>
		protected override void OnConfigure()
		{
			// The base configuration runs first, so the mapper is rebuilt against the already
			// configured state.
			base.OnConfigure();

			// Try updating the name mapper first because
			// we may want to rebuild it later when ConfigureModelCore is called
			UpdateNameMapper();
		}

		/// <summary>
		/// Declare internal event handlers.
		/// </summary>
		/// <param name="eventManager">Event manager.</param>
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);

			// Update expressions when expressions in name mapper, or expression in the node, changes.

			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteWithoutView, delegate(DocumentNode a, PropertyName b)
				{
					UpdateExpressions();
				},
				Trigger.CreateSubTreeTrigger(nameMapper, typeof(MapperReference), MapperReference.PropertyNames.Name));

			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteWithoutView, delegate(DocumentNode a, PropertyName b)
				{
					UpdateNameMapper();
				},
				Trigger.CreatePropertyTrigger(this, PropertyNames.DataTableReference));

			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteWithoutView, delegate(DocumentNode a, PropertyName b)
				{
					UpdateNameMapper();
				},
				Trigger.CreateCompositeTrigger(
					Trigger.CreateMutablePropertyTrigger(this, PropertyNames.DataTableReference, UpdateNameMapperTableReferenceTrigger),
					Trigger.CreateSubTreeTrigger(Context.GetService<DataManager>().Properties, typeof(DataProperty), DocumentNode.PropertyNames.IsAttached)
				)
			);

			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteWithoutView, delegate(DocumentNode a, PropertyName b)
			{
				// Update the display name of the line whenever the expression changes.
				// The pre-processed expression is now updated, so normal display name computation can be used.
				// Note: we don't want to change the display name when only the pretty printing changes, like 1000+1000 => 2000 expression changes, so filter out those cases
				if (!expressionTexts.InputExpression.Equals(expressionTexts.PreProcessedExpression))
				{
					UpdateDisplayName();
				}
			},
			PreprocessedExpressionTrigger_(this));
		}

		private static readonly ReferenceTriggerDeclarer<DataTable> UpdateNameMapperTableReferenceTrigger = UpdateNameMapperTableReferenceTrigger_;
		private static Trigger UpdateNameMapperTableReferenceTrigger_(DataTable table)
		{
			return Trigger.CreateSubTreeTrigger(table.Columns, typeof(DataColumn), DocumentNode.PropertyNames.IsAttached, DataColumn.PropertyNames.Name);
		}

		private void UpdateNameMapper()
		{
			InternalTransaction(delegate
			{
				// The mapper is cleared first, so every early return below leaves it empty rather
				// than stale.
				nameMapper.Clear();

				if (Expression.Length == 0)
				{
					return;
				}

				ColumnExpressionParsed expr = ColumnExpressionParsed.Create(Expression, Context.GetService<DataManager>());
				if (DataTableEnabled)
				{
					if (DataTableReference != null)
					{
						nameMapper.Build_REFERENCELINE_HACK_FORDATATABLEMODEONLY_DONOTUSE(expr, DataTableReference);

						if (DataTableDetailItemsExpression.Length > 0)
						{
							ColumnExpressionList el = ColumnExpressionList.Create(DataTableDetailItemsExpression, this);
							foreach (ColumnExpressionParsed ep in el)
							{
								nameMapper.Build_REFERENCELINE_HACK_FORDATATABLEMODEONLY_DONOTUSE(ep, DataTableReference);
							}
						}
					}
				}
				else
				{
					// The axis detection logic is slightly complex, but in practice this just says: we cache data properties
					// for the actual base table that unless the user has somehow bypassed the UI validation, is the base table
					// of the visual, and covers the use case when the "calculate on underlying data" is used.
					if (CalculateOnUnderlyingData)
					{
						// Need to check here (again) for unsupported expressions in combination with underlying data,
						// because after configuration CalculateOnUnderlyingData can still be true if an unsupported expression is set
						// while not configured.
						if (GetAxis().PlotExpression.AxisExpressions.Count > 0 && GetAxis().PlotExpression.AxisExpressions[0].ColumnNamesQualified.Count != 1)
						{
							return;
						}

						expr = ReplaceAxisNameWithColumnName(GetAxis(), expr);
					}

					DataTable table = Context.GetService<VisualizationData>().DataTableReference;
					if (table != null)
					{
						nameMapper.AddProperties_REFERENCELINE_HACK_DONOTUSE(expr, table);
					}
				}
			});
		}

		private void UpdateExpressions()
		{
			// Pretty printing through the mapper only applies in data table mode. Other modes keep
			// the text as entered.
			if ((Expression.Length == 0) || !DataTableEnabled)
			{
				// Empty expression or not a data table
				return;
			}
			InternalTransaction(delegate
				{
					// If we have user text that was not changed then update the pretty printed expression text.
					// For instance: In data table mode we are never pretty printed. If name mapper is changes, user text stays but pretty printed expression is updated.
					if (expressionTexts.InputExpression.Equals(expressionTexts.PreProcessedExpression))
					{
						ColumnExpressionParsed prettyPrinted = ColumnExpressionParsed.Create(Expression, Context.GetService<DataManager>());
						expressionTexts.SetExpression(prettyPrinted.PrettyPrint(nameMapper, PrettyPrintContext.DefaultWithComments));
					}
					if (DataTableDetailItemsExpression.Length > 0)
					{
						ColumnExpressionList el = ColumnExpressionList.Create(DataTableDetailItemsExpression, this);
						StringBuilder sb = new StringBuilder();
						foreach (ColumnExpressionParsed ep in el)
						{
							if (sb.Length > 0)
							{
								sb.Append(',');
							}
							sb.Append(ep.PrettyPrint(nameMapper));
						}
						// The detail items are rejoined with "," and no space. This differs from
						// the ", " used in ResolveCompatibility.
						dataTableDetailItemsExpressionTexts.SetExpression(sb.ToString());
					}
				});
		}

		[DoNotUseOutsideAssembly]
		internal DataType DataType
		{
			get
			{
				if (DataTableEnabled)
				{
					// Calculate data type based on the column
					string columnName = TableColumnFromExpression;
					if (DataTableReference == null || !DataTableReference.Columns.Contains(columnName))
					{
						//no table or column found
						return DataType.Undefined;
					}
					return DataTableReference.Columns[columnName].Properties.DataType;
				}
				// Calculate data type based on the expression
				try
				{
					if (InternalExpression.IsValid)
					{
						GlobalMethodRegistry globalMethodRegistry = Context.GetService<GlobalMethodRegistry>();
						IDataPropertyRegistry propRegistry = Context.GetService<IDataPropertyRegistry>();
						CxxSession cxxSession = Context.GetService<CxxSession>();
						// A fresh random table name avoids clashes with real tables. The
						// expression is type checked against a fake table holding only the axis
						// column with the axis type.
						string table = Guid.NewGuid().ToString();
						string column = GetAxis().Name;
						QualifiedTypeCheckContext typeChecker = new QualifiedTypeCheckContext(globalMethodRegistry, propRegistry, cxxSession);
						DataType dataType;
						ColumnOrigin axisOrigin;
						// If the axis type cannot be computed, no fake table is added. An
						// expression naming the axis then fails type checking, and the result is
						// Undefined.
						if (GetAxis().TryComputeDataType(out dataType, out axisOrigin))
						{
							typeChecker.AddFakeTableWithDefaults(table, column, dataType, axisOrigin, globalMethodRegistry);
						}
						ColumnOrigin columnOrigin;

						DataType computedDataType =  InternalExpression.QualifyNames(table).GetExpressionReturnType(typeChecker, table, out columnOrigin);

						// Line from expression with X axis log transformed should have log2 formatter as well right away. But, this requires that the fitting model definition is actual the axis column.
						if (computedDataType == DataType.Integer && AxisMayHaveTransformation && UseAxisTransform && !InternalExpression.IsFittingModelDefinitionOfSimpleColumnProperty)
						{
							computedDataType = DataType.Real;
						}

						return computedDataType;
					}
				}
				catch (ExpressionTypeException)
				{
				}

				return DataType.Undefined;
			}
		}

		private bool AxisMayHaveTransformation
		{
			get
			{
				ScaleAxis axis = GetAxis();
				if (!axis.DataType.IsNumeric)
				{
					return false;
				}

				if (!axis.IndividualScaling)
				{
					return axis.TransformType != AxisTransformType.None;
				}

				// With individual scaling, a per-feature transform counts even when the shared
				// TransformType is None.
				return axis.TransformType != AxisTransformType.None || !axis.IndexedTransformType.ContainsSameValue();
			}
		}

		private bool TryFormat(object value, out string result)
		{
			result = null;
			if (InternalFormatter != null)
			{
				try
				{
					result = InternalFormatter.Format(value);
					return true;
				}
				catch (InvalidCastException)
				{
				}
				catch (FormatException)
				{
				}
			}
			return false;
		}

		internal ScaleAxis GetAxis()
		{
			return IsHorizontal ? YAxis : XAxis;
		}

		private static void ValidateExpression(ColumnExpressionParsed expression, ScaleAxis axis)
		{
			ValidateExpression(expression);
			// With one column we can check that.
			if ((expression.ColumnNamesQualified.Count > 0) && (String.Compare(axis.Name, expression.FirstColumnName, true, System.Threading.Thread.CurrentThread.CurrentCulture) != 0))
			{
				//This error message is hardcoded, since it will be committed to file (in the PropertyControl for instance).
				throw new ExpressionException("Reference Line expressions may only refer to the given axis.");
			}
		}

		[DoNotUseOutsideAssembly]
		internal static void ValidateExpression(ColumnExpressionParsed expression)
		{
			Robustness.ValidateArgumentNotNull("expression", expression);

			//Check that we have a valid expression with at most one column referenced.
			if (!expression.IsValid)
			{
				//This error message is hardcoded, since it will be committed to file (in the PropertyControl for instance).
				throw expression.ParseException;
			}
			// Zero columns means a constant, which is allowed. Two or more columns are refused.
			if ((expression.ColumnNamesQualified.Count > 0) && (expression.ColumnNamesQualified.Count != 1))
			{
				//This error message is hardcoded, since it will be committed to file (in the PropertyControl for instance).
				throw new ExpressionException("Reference Line expressions may only refer to one column.");
			}
		}

		internal string TableColumnFromExpression
		{
			get
			{
				if (Expression.Trim().Length == 0)
				{
					return string.Empty;
				}
				// The first column name in the expression is the table column to read. Later names
				// are ignored.
				foreach (QualifiedName name in ColumnExpressionParsed.Create(Expression, Context.GetService<DataManager>()).ColumnNamesQualified)
				{
					return name.Name;
				}
				return string.Empty;
			}
		}

		internal static bool AreCompatibleTypes(DataType type1, DataType type2)
		{
			// Types are compatible when both are numeric, both are time types, or both are
			// TimeSpan, or both are Boolean. Example: Integer with Real is compatible, and String
			// with String is not.
			if ((!type1.IsNumeric || !type2.IsNumeric) && (!type1.IsTime || !type2.IsTime) && ((type1 != type2) || ((type1 != DataType.TimeSpan) && (type1 != DataType.Boolean))))
			{
				return false;
			}
			return true;
		}

		private bool IsCompatibleWithAxis()
		{
			DataType dataType = DataType;
			ScaleAxis axis = GetAxis();
			// A time-valued line on a single binned-by-date axis is only compatible if that axis
			// is continuous.
			if (axis.PlotExpression.AxisExpressions.Count == 1 && axis.PlotExpression.AxisExpressions[0].IsBinByDateTime && dataType.IsTime)
			{
				return axis.AxisMode == AxisMode.Continuous;
			}

			return (dataType.IsNumeric && axis.DataType.IsNumeric)
				|| (dataType.IsTime && axis.DataType.IsTime)
				|| (dataType == axis.DataType && dataType == DataType.TimeSpan);
		}

		internal override bool SplitByYScaling()
		{
			return IsHorizontal;
		}

		internal override void ConfigureModel()
		{
			//No model is created if the reference line expression is invalid
			//The fitting model will not produce results

			if (DataType != DataType.Undefined)
			{
				base.ConfigureModel();
			}
		}

		[DoNotUseOutsideAssembly]
		internal override bool SupportsVisualConfigurationInternalCore(VisualContent visualContent, out string reasonForNotSupporting)
		{
			ScaleAxis axis = GetAxis();

			ColumnExpressionParsed internalExpression = InternalExpression;

			if (!internalExpression.IsValid)
			{
				reasonForNotSupporting = Resources.ConfigurationError_InvalidExpression;
				return false;
			}

			if (!DataTableEnabled)
			{
				if (!internalExpression.IsLiteral)
				{
					if (axis.Scale.Model == ScaleModel.Percent)
					{
						reasonForNotSupporting = Resources.ReferenceLineOnPercentScaleError;
						return false;
					}

					// Some bars don't move
					BarChart barChart = visualContent as BarChart;
					// Per-color Y lines are refused on potentially stacked bar charts.
					if (barChart != null && barChart.DataConfiguration != null && barChart.IsPotentiallyStacked(barChart.DataConfiguration)
						&& (IndividualFittingModes & IndividualFittingModes.Color) != 0 && GetAxis().Name == "Y")
					{
						reasonForNotSupporting = Resources.VisualConfigNotSupportedLinePerColorStackedBars;
						return false;
					}

					CombinationChart combinationChart = visualContent as CombinationChart;
					if (combinationChart != null && combinationChart.Bars.StackMode != StackMode.None
						&& GetAxis().Name == "Y")
					{
						reasonForNotSupporting = Resources.VisualConfigNotSupportedLinePerColorStackedBars;
						return false;
					}

					// [Reference Line, percent of group total] When value in one bar section is same with group total at the bar about some reference line types, can not configure
					WaterfallChart waterfallChartVisual = visualContent as WaterfallChart;
					if (waterfallChartVisual != null)
					{
						if (!internalExpression.IsLiteral
							&& GetAxis().Name == "Y"
							&& (IndividualFittingModes & IndividualFittingModes.Color) != 0
							&& (waterfallChartVisual.WaterfallOver & WaterfallOver.Color) != 0)
						{
							reasonForNotSupporting = Resources.VisualConfigNotSupportedLinePerColorWaterfallChart;
							return false;
						}
						else if (!internalExpression.IsLiteral
							&& GetAxis().Name == "Y"
							&& waterfallChartVisual.Trellis.IsTrellising
							&& (waterfallChartVisual.WaterfallOver & WaterfallOver.Trellis) != 0)
						{
							reasonForNotSupporting = Resources.VisualConfigNotSupportedLineWaterfallOverTrellis;
							return false;
						}
					}
				}
			}

			if (!IsCompatibleWithAxis())
			{
				reasonForNotSupporting = Resources.ReferenceLineInvalidExpression;
				return false;
			}

			reasonForNotSupporting = string.Empty;
			return true;
		}

		protected override Trigger GetConfigureModelTriggerCore()
		{
			Trigger propertyChangeTrigger = Trigger.CreatePropertyTrigger(this, PropertyNames.IsHorizontal, PropertyNames.Expression, PropertyNames.DataTableDetailItemsExpression);

			Trigger tableReferenceTrigger = Trigger.CreateMutablePropertyTrigger<DataTable>(this, PropertyNames.DataTableReference, ConfigureModelTableReferenceTrigger);

			Trigger dataTypeTrigger = GetAxis().DataTypeTrigger;

			Trigger percentTrigger = Trigger.CreatePropertyTrigger(GetAxis().Scale, ScaleBase.PropertyNames.Model);

			Trigger nameMapperTrigger = Trigger.CreateSubTreeTrigger(nameMapper, typeof(MapperReference),
				DocumentNode.PropertyNames.IsAttached,
				MapperReference.PropertyNames.Values,
				MapperReference.PropertyNames.IsValid);

			return Trigger.CreateCompositeTrigger(propertyChangeTrigger, tableReferenceTrigger, dataTypeTrigger, percentTrigger, nameMapperTrigger);
		}

		private static readonly ReferenceTriggerDeclarer<DataTable> ConfigureModelTableReferenceTrigger = ConfigureModelTableReferenceTrigger_;
		private static Trigger ConfigureModelTableReferenceTrigger_(DataTable table)
		{
			Trigger columnsTrigger = Trigger.CreatePropertyTrigger(table.Columns, DataColumnCollection.PropertyNames.Items);
			Trigger columnNamesTrigger = Trigger.CreateSubTreeTrigger(table.Columns, typeof(DataColumn), DataColumn.PropertyNames.Name);
			return Trigger.CreateCompositeTrigger(columnsTrigger, columnNamesTrigger);
		}

		protected override void ConfigureModelCore(FittingModelConfigurator configurator)
		{
			// Undefined registers no variable. The curve expression below still names the
			// variable, so the line gets no values.
			DataType type = DataType;
			if (type != DataType.Undefined)
			{
				string variableName = GetResultVariableName();
				// Register the result variable as '<value>'
				configurator.RegisterResultVariable(variableName, type, variableName, Resources.ReferenceLineVariableDescription);

				if (DataTableEnabled)
				{
					// Generate unique column names
					SortedList<string, DataColumn> uniqueColumns = new SortedList<string, DataColumn>();
					foreach (DataColumnReference reference in nameMapper.GetColumnReferences())
					{
						DataColumn column = reference.Reference;
						if (column != null)
						{
							// SortedList.Add throws on duplicate names. The mapper is expected to
							// hold each column once. Registration follows name order, not
							// expression order.
							uniqueColumns.Add(column.Name, column);
						}
					}
					foreach (DataColumn column in uniqueColumns.Values)
					{
						configurator.RegisterResultVariable(column.Name, column.Properties.DataType, column.Name, column.Properties.Description);
					}
				}
			}

			configurator.SetCurveExpression(Line, GetResultVariableName());
			configurator.AddDefaultDetails(Line);
		}

		protected override Trigger GetResultTriggerCore()
		{
			PlotDataModel plotDataModel = Context.GetService<PlotDataModel>();

			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(this, PropertyNames.Expression, PropertyNames.UseAxisTransform, PropertyNames.DataTableReference, PropertyNames.DataTableDetailItemsExpression, PropertyNames.AffectAxisRanges),
				plotDataModel.GetViewRowCountTrigger(),
				Trigger.CreateMutablePropertyTrigger(Context.GetService<VisualizationData>(), VisualizationData.PropertyNames.DataTableReference, ResultTablePropertiesReferenceTrigger),
				Trigger.CreateSubTreeTrigger(nameMapper, typeof(MapperReference), DocumentNode.PropertyNames.IsAttached, MapperReference.PropertyNames.Values, MapperReference.PropertyNames.IsValid));
		}

		private static readonly ReferenceTriggerDeclarer<DataTable> ResultTablePropertiesReferenceTrigger = ResultTablePropertiesReferenceTrigger_;
		private static Trigger ResultTablePropertiesReferenceTrigger_(DataTable dataTable)
		{
			return Trigger.CreatePropertyTrigger(dataTable, DataTable.PropertyNames.Properties);
		}

		private static void ExpressionCompatibilityCallback(CompatibilityItemCollection c, DocumentNode node)
		{
			ReferenceLineFittingModel model = (ReferenceLineFittingModel)node;

			bool hasChanged;
			var newExpr = ColumnExpressionParsed.RewritePre50ColumnPropertiesToFunctionCalls(model.Expression, out hasChanged);

			if (hasChanged)
			{
				model.Expression = newExpr;
			}
		}

		/// <summary>
		/// Rewrites the expressions contained in the map with current semantics.
		/// Call when the reference line is in a state where <c>DataType</c> is available so that we can e.g. update binning, which needs to be aware of the column type.
		/// </summary>
		private static void NameMapperCompatibilityCallback(CompatibilityItemCollection c, DocumentNode node)
		{
			ReferenceLineFittingModel model = (ReferenceLineFittingModel)node;
			model.UpdateNameMapper();
		}

		internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
		{
			base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);

			// Legacy: Update tooltip and label to column expressions
			if (compatibilityItems.Get(this, "Pre33TooltipAndLabelColumns") != null)
			{
				// Build a list of the all column names in the expressions, such that we can preserve compatibility.
				List<string> namesFromLabelAndTooltipExpressions = new List<string>();
				if (Line.ParsedExpression.IsValid)
				{
					// Column names used in the old label, begin and end expressions are kept.
					// Details matching them are preserved below.
					namesFromLabelAndTooltipExpressions.AddRange(Line.ParsedExpression.ColumnNamesQualified.Select(column => column.Name));
				}
				if (Line.ParsedBeginExpression.IsValid)
				{
					namesFromLabelAndTooltipExpressions.AddRange(Line.ParsedBeginExpression.ColumnNamesQualified.Select(column => column.Name));
				}
				if (Line.ParsedEndExpression.IsValid)
				{
					namesFromLabelAndTooltipExpressions.AddRange(Line.ParsedEndExpression.ColumnNamesQualified.Select(column => column.Name));
				}

				string resultVariableName = GetResultVariableName();
				if (namesFromLabelAndTooltipExpressions.Contains(resultVariableName))
				{
					//Remove the name of the "result variable".
					namesFromLabelAndTooltipExpressions.Remove(resultVariableName);
				}

				//Loop through the details. Store all col refs that were included in detail items.
				//Delete all detail items that are not col refs. 
				StringBuilder newDataTableDetailItemsExpression = new StringBuilder();
				bool first = true;

				// Removal is deferred until after the loop, because removing from Line.Details
				// while enumerating it would invalidate the enumeration.
				List<ReferenceDetailItem> deletedItems = new List<ReferenceDetailItem>(); //Will be deleted at the end to avoid invalid index problems.
				foreach (ReferenceDetailItem detailItem in Line.Details)
				{
					ResultVariableReferenceItemDetail resultVariableRefItemDetail = detailItem as ResultVariableReferenceItemDetail;
					bool detailIsSetForAnyText = detailItem.ShowInLabel;
					bool detailItemIsColumnRef = resultVariableRefItemDetail != null;
					string detailColumnName = detailItemIsColumnRef ? resultVariableRefItemDetail.ResultVariableName : string.Empty;
					bool detailColumnIsTheResultVariable = detailColumnName == resultVariableName; //If the reference was for the ResultVariable (e.g. "y", it's probably for it being shown in the tooltip/label).

					// A column detail shown in labels is moved into the detail items expression in
					// data table mode and dropped otherwise.
					if (detailItemIsColumnRef && detailIsSetForAnyText && !detailColumnIsTheResultVariable)
					{
						if (dataTableReference.Value != null)
						{
							//Data table mode. We only accept simple columns in the data table detail item expression.
							if (first)
							{
								first = false;
							}
							else
							{
								newDataTableDetailItemsExpression.Append(", ");
							}
							newDataTableDetailItemsExpression.Append(ExpressionUtilities.EscapeQualifiedName(detailColumnName, this.dataTableReference.Value.Name));
						}
						else
						{
							//Not data table mode.
							deletedItems.Add(detailItem);
						}
					}
					else if (detailItemIsColumnRef && !detailIsSetForAnyText && !namesFromLabelAndTooltipExpressions.Contains(detailColumnName))
					{
						//DetailItem is column ref with no chain since the details item is false for both labels and tooltips. The old tooltip or label was the simple column.
						deletedItems.Add(detailItem);
					}

					// all other details are (should be) default every time, since they are read only...
				}
				foreach (ReferenceDetailItem detailItem in deletedItems)
				{
					Line.Details.InternalRemove(detailItem);
				}

				// This always overwrites the detail items text, with an empty string when nothing
				// was collected.
				dataTableDetailItemsExpressionTexts.SetExpression(newDataTableDetailItemsExpression.ToString());
			}

			//Legacy: The column property is supposed to be calculated/fixed when configuring with column properties, but for old RefLinex_y columns saved for some time, the result is not updated
			//since it is computed with the old name mapper.
			if (compatibilityItems.Get(this, "Pre50Expression") != null)
			{
				compatibilityCallbacks.AddCompatibilityConfigureCallback(this, ExpressionCompatibilityCallback, false);
			}

			//Since we need a type-checked expression for ModifyMapper, this compatibility callback will run later.
			if (compatibilityItems.Get(this, "Pre55NameMapper") != null)
			{
				compatibilityCallbacks.AddCompatibilityConfigureCallback(this, NameMapperCompatibilityCallback, false);
			}
		}

		private IList<string> FormatDetail(int category, ResultValueCollection resultValues, bool isLabel)
		{
			CurveNameReferenceItemDetail nameDetail = Line.Details.GetDetail<CurveNameReferenceItemDetail>();
			ResultVariableReferenceItemDetail valueDetail = Line.Details.GetDetail<ResultVariableReferenceItemDetail>();
			// Both detail kinds must exist. A line missing either gets no label or tooltip.
			if (nameDetail == null || valueDetail == null)
			{
				return null;
			}

			bool showName = isLabel ? nameDetail.ShowInLabel : nameDetail.ShowInTooltip;
			bool showValue = isLabel ? valueDetail.ShowInLabel : valueDetail.ShowInTooltip;
			if (!showName && !showValue)
			{
				return null;
			}

			List<string> texts = new List<string>();
			string nameText = string.Empty;
			if (showName)
			{
				if (!InternalExpression.IsValid)
				{
					return null;
				}

				// A literal with no custom name shows the generic axis title, not the number,
				// which would repeat the value text.
				if (InternalExpression.IsLiteral && Line.CustomDisplayName.Length == 0)
				{
					nameText = GetAxis().Name == "X" ? Resources.ReferenceLineXAxisTitle : Resources.ReferenceLineYAxisTitle;
				}
				else
				{
					nameText = isLabel ? nameDetail.GetLabelText(category, resultValues) : nameDetail.GetTooltipText(category, resultValues);
				}
			}

			string valueText = string.Empty;
			if (showValue)
			{
				valueText = valueDetail.GetValue(resultValues);
			}

			if (!string.IsNullOrEmpty(nameText) && !string.IsNullOrEmpty(valueText))
			{
				texts.Add(Localization.Format(Resources.FormatPairWithColonSeparator, TruncateString(nameText), TruncateString(valueText)));
			}
			else if (!string.IsNullOrEmpty(nameText))
			{
				texts.Add(nameText);
			}
			else if (!string.IsNullOrEmpty(valueText))
			{
				texts.Add(valueText);
			}

			return texts;
		}

		private static string TruncateString(string text)
		{
			// Texts shorter than 100 characters pass through. Longer texts keep the first 100 and
			// gain "...". Example: a 150-character name becomes 103 characters.
			if (text.Length < 100)
			{
				return text;
			}

			return text.Substring(0, 100) + "...";
		}

		internal override string GetLocalizedDescriptionFromName(ResultVariable resultVariable)
		{
			if (resultVariable.Name.EqualsOrdinal(XVariableName))
			{
				return Resources.ReferenceLineVariableDescription;
			}
			else if (resultVariable.Name.EqualsOrdinal(YVariableName))
			{
				return Resources.ReferenceLineVariableDescription;
			}
			return base.GetLocalizedDescriptionFromName(resultVariable);
		}

		internal override string GetDisplayNameCore()
		{
			if (!IsDisplayedHorizontally)
			{
				return Resources.ReferenceLineVerticalLine;
			}
			else
			{
				return Resources.ReferenceLineHorizontalLine;
			}
		}

		[DoNotUseOutsideAssembly]
		internal bool IsDisplayedHorizontally
		{
			get
			{
				bool transposed = GetAxis().IsTransposed;
				// The XOR accounts for a transposed axis. Example: a horizontal line on a
				// transposed axis is displayed vertically.
				return IsHorizontal ^ transposed;
			}
		}

		/// <summary>
		/// Returns a list of label texts for the specified curve, category and result values.
		/// </summary>
		/// <param name="referenceCurve">The reference curve.</param>
		/// <param name="category">The category identifier.</param>
		/// <param name="resultValues">The result values.</param>
		/// <returns>A list of label texts for the specified curve, category and result values.</returns>
		internal override IList<string> GenerateLabelText(ReferenceCurve referenceCurve, int category, ResultValueCollection resultValues)
		{
			if (DataTableEnabled)
			{
				// No labels when using data tables
				return null;
			}
			else
			{
				return FormatDetail(category, resultValues, true);
			}
		}

		/// <summary>
		/// Returns a list of tooltip texts for the specified curve, category and result values.
		/// </summary>
		/// <param name="referenceCurve">The reference curve.</param>
		/// <param name="category">The category identifier.</param>
		/// <param name="resultValues">The result values.</param>
		/// <returns>A list of tooltip texts for the specified curve, category and result values.</returns>
		internal override IList<string> GenerateTooltipText(ReferenceCurve referenceCurve, int category, ResultValueCollection resultValues)
		{
			if (DataTableEnabled)
			{
				// No tooltips when using data tables
				return null;
			}
			else
			{
				return FormatDetail(category, resultValues, false);
			}
		}

		internal override IDataFormatter GetResultVariableFormatter(string resultVariableName)
		{
			if (DataTableEnabled)
			{
				// No formatter when using data tables
				return null;
			}
			else
			{
				return GetDefaultFormatter();
			}
		}

		internal IDataFormatter InternalFormatter
		{
			get
			{
				ResultVariableReferenceItemDetail varDetail = VaribleDetail;
				return varDetail == null ? null : varDetail.GetCurrentFormatter();
			}

		}

		private ResultVariableReferenceItemDetail VaribleDetail
		{
			get
			{
				return Line.Details.GetDetail<ResultVariableReferenceItemDetail>();
			}
		}

		[DoNotUseOutsideAssembly]
		internal IDataFormatter GetDefaultFormatter()
		{
			// If there is no metadata there's not any meaningfull thing to do.
			// So, just create any formatter using the current number of the visualization.

			ScaleAxis axis = GetAxis();

			// This is the best quality that we can get at the moment. In 5.5 even this seems to be missing.
			if (axis.Scale.Model == ScaleModel.Percent)
			{
				// A percent scale always gets a percent formatter, whatever the expression type.
				RealNumberFormatter percentFormatter = (RealNumberFormatter)DataType.Real.CreateLocalizedFormatter();
				percentFormatter.Category = NumberFormatCategory.Percentage;
				return percentFormatter;
			}

			DataType dataType = DataType;
			if (dataType == DataType.Undefined)
			{
				return null;
			}

			if (axis.View is DataView2WithHierarchies)
			{
				// In the case of hierarchy tables use the axis formatter unless there is some blatant type mismatch.
				// This catches setups like (Count (Real) treated as integer. That's often more desirable. Refer to context may still yield real but let's not worry about it now.
				ImmutableDataColumnProperties axisProperties = GetPropertiesForContinuousAxis();
				// The axis formatter is used only when the line's type and the axis type are
				// compatible. Otherwise the type's own formatter applies.
				if (axisProperties != null && axisProperties.DataType != null && AreCompatibleTypes(dataType, axisProperties.DataType))
				{
					return GetFormatterFromAxis();
				}
			}
			
			return dataType.Formatter;
		}

		/// <summary>
		/// Gets the formatter used for an axis.
		/// </summary>
		/// <returns>Formatter or null.</returns>
		internal IDataFormatter GetFormatterFromAxis()
		{
			ScaleAxis axis = GetAxis();

			if (!(axis.View is DataView2WithHierarchies))
			{
				return null;
			}

			ImmutableDataColumnProperties properties = GetPropertiesForContinuousAxis();

			IDataFormatter formatter = null;
			if (properties != null && properties.HasPropertyValue("Formatter"))
			{
				formatter = properties.Formatter;
			}

			// (casting the axis type would have fixed this, but the direct type check in Number.cs is ingrained in two places and risky to change now.)
			// A special case exists where a counting ability is always ran with an Integer type which caused the axis formatter to be integer.
			// Now, when the axis transform type is log 2 the axis type becomes real (and the system behavior is correct), but we want the preview to keep the real formatter.
			NumberFormatter numberFormatter = formatter as NumberFormatter;
			// Integer axis formatters are widened to Real so transformed, fractional values are
			// not rounded. If the cast is unavailable, the default Real formatter is used.
			if (numberFormatter != null && (numberFormatter is IntNumberFormatter || numberFormatter is LongIntNumberFormatter))
			{
				IDataFormatter castFormatter = numberFormatter.CastFormatter(DataType.Real);
				if (castFormatter != null)
				{
					return castFormatter;
				}
				else
				{
					return DataType.Real.Formatter;
				}
			}

			return formatter;
		}

		private ImmutableDataColumnProperties GetPropertiesForContinuousAxis()
		{
			ScaleAxis axis = GetAxis();

			DataView2WithHierarchies dataView2WithHierarchies = axis.View as DataView2WithHierarchies;
			if (dataView2WithHierarchies == null)
			{
				return null;
			}

			ImmutableDataColumnProperties properties = null;
			if (axis.HasHierarchy)
			{
				// Hierarchy axes do not produce column properties in the main table.
				if (axis.IsContinuousBinnedAxis)
				{
					// Binned axes create a table which holds the properties in Min.
					DataView2 hierarchyView = dataView2WithHierarchies.GetHierarchyTable(axis.Name);
					// A binned hierarchy without a "Min" column yields null properties.
					if (hierarchyView.ContainsColumn("Min"))
					{
						ColumnOrigin origin;
						properties = hierarchyView.GetColumnProperties("Min", out origin);
					}
				}
			}
			else
			{
				// Regular axes produce a main table with the data.
				ColumnOrigin origin;
				properties = dataView2WithHierarchies.GetColumnProperties(axis.Name, out origin);
			}

			return properties;
		}

		/// <summary>
		/// Returns an edit view which below will be used as a prototype in the edit controls.
		/// </summary>
		internal IDataTable TempView
		{
			get
			{
				return CreateEditView();
			}
		}

		private IDataTable CreateEditView()
		{
			ScaleAxis axis = GetAxis();
			if (axis.HasColumn)
			{
				DataManager dataManager = Context.GetService<DataManager>();
				DataType axisType = axis.DataType;
				return CreateEditView(dataManager, axisType, axis.Name);
			}
			return null;
		}

		private static IDataTable CreateEditView(DataManager dataManager, DataType dataType, string columnName)
		{
			FakeDataTable table = new FakeDataTable(dataManager, "ReferenceLine_EditView");
			DataColumnProperties properties = new DataColumnProperties(dataManager.Properties.GetStandardProperties());
			properties.Formatter = dataType.Formatter;
			properties.Comparer = dataType.DefaultComparer;
			table.AddColumn(columnName, dataType, properties);
			// The view is only returned for numeric, time or TimeSpan axis types. For other types
			// it is built and discarded.
			if (dataType.IsNumeric || dataType.IsTime || dataType == DataType.TimeSpan)
			{
				return table;
			}
			return null;
		}

		internal override void GetActiveRanges(ReferenceCurve curve, DocumentNode target, IList<Range> ranges, int feature, bool forcePositive)
		{
			base.GetActiveRanges(curve, target, ranges, feature, forcePositive);

			// Only the axis that carries the line gets these ranges, and only when
			// AffectAxisRanges is on.
			if (!(Line.AffectAxisRanges && target.Equals(GetAxis())))
			{
				return;
			}

			// When there is no feature map, callers pass -1. ActiveRanges_Compute then builds
			// exactly one entry (numFeatures = 1), so -1 is folded onto index 0. Any other
			// out-of-range feature is treated as a caller error and throws below.
			int correctedFeature = feature == -1 ? 0 : feature;
			ImmutableList<Range> rangeList = activeRanges.Value;
			if (0 <= correctedFeature && correctedFeature < rangeList.Count)
			{
				ranges.Add(rangeList[correctedFeature]);
			}
			else
			{
				throw ExceptionHelper.InvalidOperation("Attempt to GetActiveRanges for an invalid feature.");
			}
		}

		internal override ICurveEvaluator CreateCurveEvaluator(ReferenceCurve curve, int feature, Plot2dPanel panel)
		{
			DeviceMapper featureMapper;
			ContinuousRowMapper rowMapper;
			// Horizontal lines use the per-feature Y mappers. Vertical lines share the panel's
			// single X mappers.
			if (IsHorizontal)
			{
				featureMapper = GetFeatureYMapper(feature, panel);
				rowMapper = GetFeatureYRowMapper(feature, panel) as ContinuousRowMapper;
			}
			else
			{
				featureMapper = panel.XDeviceMapper;
				rowMapper = panel.XRowMapper as ContinuousRowMapper;
			}

			// A mapper that is not continuous leaves the line without an evaluator, so it is not
			// drawn in that panel.
			if (featureMapper != null && rowMapper != null)
			{
				RectangleF bounds = panel.OuterBounds;
				// Bounds are transposed so the evaluator works in untransposed coordinates.
				if (panel.IsTransposed)
				{
					Plot2dPanel.Transpose(ref bounds);
				}

				return new ReferenceLineEvaluator(curve, rowMapper, featureMapper, GetResultVariableName(), bounds, IsHorizontal);
			}
			return null;
		}

		internal override bool UseAntiAlias()
		{
			return false;
		}

		/// <summary>
		/// Gets whether or not the column containing the feature map for this fitting model can be fed to the visualization data model for batched processing.
		/// </summary>
		internal override bool CanBatchFit
		{
			get
			{
				Visualization visualization = Context.GetAncestor<Visualization>();
				// Batching requires data table mode, with the line's table being the
				// visualization's own table and the expression column present in it.
				bool canBatch = Enabled && DataTableEnabled && DataTableReference != null &&
					   object.Equals(DataTableReference, visualization.Data.DataTableReference) &&
					   DataTableReference.Columns.Contains(TableColumnFromExpression);

				if (canBatch)
				{
					// per the description in the call to vis.GetAxes(), unpivot axes may not be predicted accuractely for non-default setups,
					// so this is used to work around this
					IList<IDataAxis> axes = visualization.GetAxes();
					IDataAxis unpivotAxis;
					if (PlotDataConfigurationBuilder.TryFindUnpivotAxis(axes, null, out unpivotAxis))
					{
						// if there's an unpivot axis, see if any of the other axes expression contain column names (not supported)
						// or the unpivot axis contains an "over" clause (also not supported)
						if (axes.Any(axis => !axis.PlotExpressionParsed.IsEmpty && axis.PlotExpressionParsed.ContainsColumnNamesLevel()) &&
							axes.Any(axis => axis == unpivotAxis && !axis.PlotExpressionParsed.IsEmpty && axis.PlotExpressionParsed.ContainsOverMethod(true)))
						{
							// disabled, since if the unpivot axis is the only axis without a column name (which is the kind of expression
							// the reference line uses), either the Unpivot's categories changed, or the plot data configuration changed
							// and the REV still hasn't updated the plot data model, resulting data being dragged onto bar charts, etc.
							canBatch = false;
						}
					}
				}

				return canBatch;
			}
		}

		/// <summary>
		/// Calculates the values of the Result Variables for all specified categories with as few evaluations as possible.
		/// </summary>
		/// <param name="categories">The categories to calculate the values for. This is commonly the features in the feature map of the current visualization.</param>
		/// <param name="validationDictionary">The validation dictionary that passes the list of ResultVariables and their respective indexes back and forth between the start and end points of the batching process.</param>
		/// <returns>A dictionary that maps the categories to their calculated values.</returns>
		/// <remarks>The validationDictionary must already contain the ResultVariables of this REV, mapped to 0.</remarks>
		internal override Dictionary<int, FittingModelOutput> BatchFit(List<int> categories, Dictionary<string, Pair<ResultVariable, int>> validationDictionary)
		{
			PlotDataModel plotDataModel = Context.GetService<PlotDataModel>();
			DataView2 fittingModelView = plotDataModel.GetFeatureStatisticsView(DocumentNodeId.ToString());
			var outputList = new Dictionary<int, FittingModelOutput>();

			// if for any reason the table didn't add a column for this fitting model, return an empty list of results
			if (fittingModelView == null)
			{
				return outputList;
			}
			// if we aren't asking for any features just return an empty list of results.
			else if (categories.Count == 0)
			{
				return outputList;
			}

			IDataColumn indexColumn = null;
			// Special case: No hierarchy, just some transformation of a raw column. Doesn't produce a feature map.
			// Always produces one output
			if (categories.Count != 1 || categories[0] >= 0)
			{
				fittingModelView.TryGetColumn(PlotDataModelNames.GetFeatureMapColumnName(FeatureMapName), out indexColumn);
			}
			DataRowCursorBuilder builder = new DataRowCursorBuilder(fittingModelView);
			ExpressionCursor<int> indexCursor = indexColumn != null ? builder.Create<int>(indexColumn) : null;

			// create a cursor for each Result Variable in the fitting model
			List<IDataRowCompatibleCursor> resultVariableCursors = new List<IDataRowCompatibleCursor>();
			List<string> resultVariableNames = new List<string>();

			ImmutableListBuilder<ColumnOrigin> originsBuilder = new ImmutableListBuilder<ColumnOrigin>();
			foreach (ResultVariable rv in ResultVariables)
			{
				IDataColumn rvColumn;
				// A missing column aborts the whole batch. Because outputs are only created after
				// this loop, the caller receives an empty dictionary, not partial results.
				if (!fittingModelView.TryGetColumn(GetExpressionColumnName(rv.Name), out rvColumn))
				{
					// if the column isn't defined, cancel the entire batch process
					return outputList;
				}

				// There are some quirks with reference lines made from aggregating functions. They are created and restored correctly even when used as a hierarchy (the visualization is part of a scripting sample)
				// which means that there has to be some magic hidden somewhere. This check pops for this specific case, but NOTE that this is not the way to protect against this.
				// This change is for making a specific case (scope down). The legacy behaviour is still the same.
				CxxDataColumn castColumn = DataColumn.GetImplementationColumn(rvColumn);
				if (castColumn == null)
				{
					throw ExceptionHelper.NotSupported("{0} seems to be a hierarchy which is not supported", rvColumn.Properties.Name);
				}
				resultVariableCursors.Add(builder.Create(castColumn));
				originsBuilder.Add(castColumn.ColumnOrigin);
				resultVariableNames.Add(rv.Name);
			}
			// The origins of all result columns are combined so that every output reports where
			// its values came from as a whole.
			ColumnOrigin combinedOrigin = ColumnOrigin.Combine(originsBuilder.Build());
			// create a FittingModelOutput object for each category being calculated
			foreach (int category in categories)
			{
				outputList[category] = new FittingModelOutput(this, category, validationDictionary, combinedOrigin);
			}

			// defaultFeature is -1 without a feature map and 0 with one. outputList must already
			// hold that key, which the categories loop guarantees only if it was among the
			// requested categories.
			int defaultFeature = GetFeatureMap() == null ? -1 : 0;

			// Distinct rows collapse repeated (feature, values) combinations, so each category
			// gets each distinct result tuple once.
			builder.Distinct = true;

			using (DataRowCursor2 cursor = builder.Build())
			{
				while (cursor.MoveNext())
				{
					// if the index cursor cannot be evaluated, don't add the value (if the cursor was added)
					if (indexCursor == null || indexCursor.IsCurrentValueValid)
					{
						int feature = indexCursor != null ? indexCursor.CurrentValue : defaultFeature;
						// The array is sized by ResultVariables. Every variable has exactly one
						// cursor, or the loop above has already returned, so all slots are filled.
						ResultValue[] resultValues = new ResultValue[ResultVariables.Count];
						for (int i = 0; i < resultVariableCursors.Count; i++)
						{
							IDataRowCompatibleCursor resultVariableCursor = resultVariableCursors[i];
							Object cursorValue = resultVariableCursor.IsCurrentValueValid ? resultVariableCursor.CurrentValueAsObject : null;
							resultValues[i] = new ResultValue(resultVariableNames[i], new DistinctDataValue(cursorValue));
						}
						// Every feature value read from the index column must be one of the
						// requested categories. A value that is not throws KeyNotFoundException
						// from the dictionary indexer.
						outputList[feature].AddResult(resultValues);
					}
				}
			}

			return outputList;
		}

		#endregion

		#region Deserializationconstructor

		internal ReferenceLineFittingModel(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			var actualVersion = GetPersistedVersion(info, context, typeof (ReferenceLineFittingModel)) ?? new PersistenceVersionAttribute(0, 0);

			DeserializeProperty(info, context, PropertyNames.UseAxisTransform, out useAxisTransform);
			DeserializeProperty(info, context, PropertyNames.IsHorizontal, out isHorizontal);
			DeserializeProperty(info, context, PropertyNames.DataTableReference, out dataTableReference);

			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.DataTableEnabled, out dataTableEnabled);

			// Fragment serialization, and documents saved without a mapper, start with an empty
			// mapper. It is rebuilt later by UpdateNameMapper.
			if (context.IsFragmentSerialization() || !info.HasProperty(PrivatePropertyNames.NameMapper))
			{
				CreateReadOnlyProperty(PrivatePropertyNames.NameMapper, new NameMapper(), out nameMapper);
			}
			else
			{
				DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.NameMapper, out nameMapper);
			}

			// Before version 6 the expression was stored as plain text under the Expression name.
			// It is wrapped in a new PreprocessorNode here.
			if (actualVersion.MajorVersion >= 6)
			{
				DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ExpressionTexts, out expressionTexts);
			}
			else
			{
				// Legacy controlled expression
				var preProcessedExpression = info.GetString(PropertyNames.Expression.Internals.Name);
				CreateReadOnlyProperty(PrivatePropertyNames.ExpressionTexts, new PreprocessorNode(preProcessedExpression), out expressionTexts);
			}

			// Before version 8 there was no detail items expression. The compatibility item makes
			// ResolveCompatibility build one from the old details.
			if (actualVersion.MajorVersion >= 8)
			{
				DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.DataTableDetailItemsExpressionTexts, out dataTableDetailItemsExpressionTexts);
			}
			else
			{
				CreateReadOnlyProperty(PrivatePropertyNames.DataTableDetailItemsExpressionTexts, new PreprocessorNode(string.Empty), out dataTableDetailItemsExpressionTexts);
				AddCompatibilityItem(context, "Pre33TooltipAndLabelColumns", this);
			}

			// Before version 11, old column property syntax is rewritten by
			// ExpressionCompatibilityCallback once configured.
			if (actualVersion.IsLessThan(11, 0))
			{
				AddCompatibilityItem(context, "Pre50Expression", true);
			}			

			// Before version 12 the mapper is rebuilt once configured, when DataType is available.
			if (actualVersion.IsLessThan(12, 0))
			{
				AddCompatibilityItem(context, "Pre55NameMapper", true);
			}			

			// Runtime properties are not serialized and must be recreated after every field above
			// is set.
			InitRuntimeProperties(out activeRanges, out internalExpression);
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ExpressionTexts, expressionTexts);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.DataTableDetailItemsExpressionTexts, dataTableDetailItemsExpressionTexts);

			SerializeProperty(info, context, useAxisTransform);
			SerializeProperty(info, context, isHorizontal);
			SerializeProperty(info, context, dataTableReference);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.DataTableEnabled, dataTableEnabled);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.NameMapper, nameMapper);
		}

		#endregion

		#region Nested type: PropertyNames

		/// <summary>
		/// Property names for the properties of the <see cref="ReferenceLineFittingModel"/> class.
		/// </summary>
		[ApiVersion("2.1.0")]
		public new abstract class PropertyNames : FittingModel.PropertyNames
		{
			/// <summary>
			/// Protected constructor to disable creation.
			/// </summary>
			protected PropertyNames()
				: base()
			{
			}

			/// <summary>
			/// The <see cref="PropertyName"/> of the Expression property of the ReferenceLineFittingModel class.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName Expression = DocumentNode.PropertyNames.CreatePropertyName("Expression");

			/// <summary>
			/// The <see cref="PropertyName"/> of the UseAxisTransform property of the ReferenceLineFittingModel class.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName UseAxisTransform = DocumentNode.PropertyNames.CreatePropertyName("UseAxisTransform");

			/// <summary>
			/// The <see cref="PropertyName"/> of the IsHorizontal property of the ReferenceLineFittingModel class.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName IsHorizontal = DocumentNode.PropertyNames.CreatePropertyName("IsHorizontal");

			/// <summary>
			/// The <see cref="PropertyName"/> of the AffectAxisRanges property of the ReferenceLineFittingModel class.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName AffectAxisRanges = DocumentNode.PropertyNames.CreatePropertyName("AffectAxisRanges");

			/// <summary>
			/// The <see cref="PropertyName"/> of the DataTableReference property of the ReferenceLineFittingModel class.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName DataTableReference = DocumentNode.PropertyNames.CreatePropertyName("DataTableReference");

			/// <summary>
			/// The <see cref="PropertyName"/> of the DataTableDetailItemsExpression property of the ReferenceLineFittingModel class.
			/// </summary>
			[ApiVersion("3.3.0")]
			public static readonly PropertyName DataTableDetailItemsExpression = DocumentNode.PropertyNames.CreatePropertyName("DataTableDetailItemsExpression");

			/// <summary>
			/// The <see cref="PropertyName"/> of the ActiveRanges property of the ReferenceLineFittingModel class.
			/// </summary>
			[DoNotUseOutsideAssembly]
			internal static readonly PropertyName ActiveRanges = DocumentNode.PropertyNames.CreatePropertyName("ActiveRanges");
			/// <summary>
			/// The <see cref="PropertyName"/> of the CalculateOnUnderlyingData property of the ReferenceLineFittingModel class.
			/// </summary>
			[DoNotUseOutsideAssembly]
			internal static readonly PropertyName CalculateOnUnderlyingData = DocumentNode.PropertyNames.CreatePropertyName("CalculateOnUnderlyingData");
			/// <summary>
			/// The <see cref="PropertyName"/> of the InternalExpression property of the ReferenceLineFittingModel class.
			/// </summary>
			[DoNotUseOutsideAssembly]
			internal static readonly PropertyName InternalExpression = DocumentNode.PropertyNames.CreatePropertyName("InternalExpression");

			internal static readonly PropertyName TableRefreshChanged = DocumentNode.PropertyNames.CreatePropertyName("TableRefreshChanged");
			internal static readonly PropertyName InputsChanged = DocumentNode.PropertyNames.CreatePropertyName("InputsChanged");
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames()
			{
			}

			public static readonly PropertyName DataTableEnabled = DocumentNode.PropertyNames.CreatePropertyName("DataTableEnabled");
			public static readonly PropertyName NameMapper = DocumentNode.PropertyNames.CreatePropertyName("NameMapper");
			public static readonly PropertyName ExpressionTexts = DocumentNode.PropertyNames.CreatePropertyName("ExpressionTexts");
			public static readonly PropertyName DataTableDetailItemsExpressionTexts = DocumentNode.PropertyNames.CreatePropertyName("DataTableDetailItemsExpressionTexts");
		}

		#endregion
	}
}
