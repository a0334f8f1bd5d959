/*
 * Defines an expression column bound to a value parameter. It copies the parameter's name, type
 * and required flag and holds an expression that must aggregate to a single value of that
 * primitive type. GetErrorMessage reports invalid, non-aggregating, over-method or wrongly typed
 * expressions. SetExpressionWithHeuristics builds a default aggregated expression from a column,
 * choosing the method from the current expression, the column's suggested method and the parameter
 * type. Required is written only for version 58 or later, and the omit override is carried only
 * outside persistence serialization. Rewrite flags columns that an older file would omit.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Actions
{
	/// <summary>
	/// Required was added in version 58, so the deserializer and GetObjectData both check the
	/// version before touching it.
	/// </summary>
	[Serializable]
	[PersistenceVersion(58, 0)]
	[PersistenceCompatibilityTypeAdded(56, 0)]
	[PersistenceCompatibilityFieldAdded(58, 0, "Required", typeof(bool))]
	internal sealed class DataViewInputColumn : ExpressionColumn, PersistenceManager.IRewriteForOlderFileVersion
	{
		public DataViewInputColumn(ValueParameter valueParameter) : base(string.Empty)
		{
			name = valueParameter.Name;
			type = valueParameter.ParameterType;
			required = valueParameter.Required;
			// The override starts false, so Omit then depends only on Required and on whether the
			// expression is blank.
			CreateProperty(PropertyNames.OmitOverride, out omitOverride, false);
		}

		private DataViewInputColumn(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeReadOnlyProperty(info, context, PropertyNames.Name, out name);
			DeserializeReadOnlyProperty(info, context, PropertyNames.Type, out type);
			// Files older than 58 have no Required entry; it defaults to true, so such columns are
			// never omitted.
			if (GetPersistedVersion(info, context, typeof(DataViewInputColumn)).IsLessThan(58, 0))
			{
				CreateReadOnlyProperty(PropertyNames.Required, true, out required);
			}
			else
			{
				DeserializeReadOnlyProperty(info, context, PropertyNames.Required, out required);
			}
			// GetObjectData skips the override during persistence serialization, so here it is
			// recreated as false instead of read.
			if (context.IsPersistenceSerialization())
			{
				CreateProperty(PropertyNames.OmitOverride, out omitOverride, false);
			}
			else
			{
				DeserializeProperty(info, context, PropertyNames.OmitOverride, out omitOverride);
			}
		}

		public new abstract class PropertyNames : ExpressionColumn.PropertyNames
		{
			protected PropertyNames()
			{
			}

			public static readonly PropertyName Name = CreatePropertyName(nameof(Name));

			public static readonly PropertyName Type = CreatePropertyName(nameof(Type));

			public static readonly PropertyName Required = CreatePropertyName(nameof(Required));

			public static readonly PropertyName OmitOverride = CreatePropertyName(nameof(OmitOverride));
		}

		private readonly string name;

		private readonly PrimitiveParameterType type;

		private readonly bool required;

		private readonly UndoableProperty<bool> omitOverride;

		public string Name => name;

		public PrimitiveParameterType Type => type;

		public bool Required => required;

		/// <summary>
		/// Example: with Required false, override false and an expression of spaces, Omit is true;
		/// a non-blank expression, Required true or the override set each make it false.
		/// </summary>
		public bool Omit => !omitOverride.Value && !required && string.IsNullOrWhiteSpace(Expression);

		internal override string ErrorMessage => GetErrorMessage();

		/// <summary>
		/// The checks run in order: parse and type check, empty expression (no error), aggregation,
		/// unsupported features, then data type; null means no error.
		/// </summary>
		private string GetErrorMessage()
		{
			var expressionParseAndTypeCheck = PlotExpressionTypeChecked;
			if (!expressionParseAndTypeCheck.IsValid)
			{
				return expressionParseAndTypeCheck.ErrorDisplayMessage ?? Data.Properties.Resources.Expression_ExpressionIsNotValid;
			}

			var expressionTypeChecked = expressionParseAndTypeCheck.Expression;
			if (expressionTypeChecked.IsEmpty)
			{
				return null;
			}

			// Only the first axis expression is checked for aggregation and type.
			var axisExpressionTypeChecked = expressionTypeChecked.AxisExpressions[0];

			if (!axisExpressionTypeChecked.IsAggregatingOrConstant)
			{
				return Data.Properties.Resources.ExpressionMustBeAggregated;
			}

			if (ExpressionUsesUnsupportedFeatures(PlotExpressionParsed, out var error))
			{
				return error;
			}

			var actualType = axisExpressionTypeChecked.DataType;
			if (!IsSupportedDataTypeCore(actualType))
			{
				var actualDataTypeName = actualType.Name;

				switch (Type)
				{
					case PrimitiveParameterType.String:
						return Resources.DataViewInputColumn_ExpressionError_NotString.Printf(actualDataTypeName);
					case PrimitiveParameterType.Number:
						return Resources.DataViewInputColumn_ExpressionError_NotNumeric.Printf(actualDataTypeName);
					case PrimitiveParameterType.Integer:
						return Resources.DataViewInputColumn_ExpressionError_NotInteger.Printf(actualDataTypeName);
					case PrimitiveParameterType.Boolean:
						return Resources.DataViewInputColumn_ExpressionError_NotBoolean.Printf(actualDataTypeName);
					// A parameter type not listed here fails IsSupportedDataTypeCore but gets no
					// message, so the method falls through to null.
					default:
						break;
				}
			}

			return null;
		}

		/// <summary>
		/// An invalid expression returns false with a null error, so callers check validity first;
		/// a plot expression's parse exception becomes a user message.
		/// </summary>
		internal static bool ExpressionUsesUnsupportedFeatures(PlotExpressionParsed expression, out string error)
		{
			error = null;

			if (expression.IsValid)
			{
				try
				{
					expression.ValidateNoPlotExpressions();
				}
				catch (ExpressionParseException e)
				{
					error = ExceptionHelper.GetUserMessage(e);
					return true;
				}

				if (expression.AxisExpressions.Any(e => e.HasOverMethod))
				{
					error = Data.Properties.Resources.OverExpressionsNotAllowedInActions;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Points editors at the ancestor DataViewInput's DataTableReference, while GetDataTable
		/// reads the table through the IHasDataTableReference service.
		/// </summary>
		internal override (DocumentNode, PropertyName) GetDataTableReferenceProperty()
		{
			return (Context.GetAncestor<DataViewInput>(), DataViewInput.PropertyNames.DataTableReference);
		}

		internal override DataTable GetDataTable()
		{
			return Context.GetService<IHasDataTableReference>().DataTableReference;
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeReadOnlyProperty(info, context, PropertyNames.Name, name);
			SerializeReadOnlyProperty(info, context, PropertyNames.Type, type);
			// This matches the deserializer's version 58 check, so older targets get no Required
			// entry.
			if (context.GetPersistingVersion().IsGreaterThanOrEqual(58, 0))
			{
				SerializeReadOnlyProperty(info, context, PropertyNames.Required, required);
			}
			if (!context.IsPersistenceSerialization())
			{
				SerializeProperty(info, context, omitOverride);
			}
		}

		/// <summary>
		/// Number accepts any numeric type, while Integer accepts only integer types.
		/// </summary>
		internal override bool IsSupportedDataTypeCore(DataType dataType)
		{
			if (Type == PrimitiveParameterType.Boolean)
			{
				return dataType == DataType.Boolean;
			}

			if (Type == PrimitiveParameterType.String)
			{
				return dataType == DataType.String;
			}

			if (Type == PrimitiveParameterType.Number)
			{
				return dataType.IsNumeric;
			}

			if (Type == PrimitiveParameterType.Integer)
			{
				return dataType.IsInteger;
			}

			return false;
		}

		public void SetExpressionWithHeuristics(AxisExpressionParsed axisExpressionParsed)
		{
			var dataManager = Context.GetService<DataManager>();
			var table = Context.GetAncestor<DataViewInput>().DataTableReference;
			var context = new QualifiedTypeCheckContext(dataManager, null);

			// The incoming expression is type-checked against the ancestor input's table; only its
			// first axis expression and first column are used, and First throws if it names no
			// column.
			var firstAxisExpr = axisExpressionParsed.AsPlotExpressionWithoutPreprocessor().CreateTypecheckedExpression(context, table.Name).AxisExpressions[0];
			var firstExprQualifiedColumnName = firstAxisExpr.ColumnNamesQualified.First();
			// The table qualifier is dropped when it names this table, so the plain-name column
			// lookup below works.
			if (firstExprQualifiedColumnName.HasTableName && firstExprQualifiedColumnName.TableName == table.Name)
			{
				firstExprQualifiedColumnName = new QualifiedName(firstExprQualifiedColumnName.Name);
			}

			var column = table.Columns[firstExprQualifiedColumnName.Name];
			string methodName = null;
			AxisExpressionParsed newExpression;

			// The current expression's simple method is kept only if the table's registry has an
			// aggregation method of that name for the new column's type.
			if (PlotExpressionTypeChecked.IsValid && !PlotExpressionTypeChecked.Expression.IsEmpty)
			{
				if (InternalExpressionTypeChecked.TryGetSimpleMethod(out methodName))
				{
					CalculationType _ = null;
					var columnCT = CalculationType.CreateColumnTypeInternal(firstAxisExpr.DataType);

					var matchingMethod = table.Capabilites.MethodRegistry.TypeCheckMethodRegistry.FindMethod(methodName, new[] { columnCT }, DataMethodCategory.AggregationMethod, ref _);
					if (matchingMethod == null)
					{
						methodName = null;
					}
				}
			}

			if (methodName == null)
			{
				// For string columns, a suggested count method becomes First for string
				// parameters, or UniqueCount for number and integer parameters when available;
				// otherwise the suggestion stands.
				methodName = ColumnCategories.GetSuggestedAggregationMethod(column, string.Empty, null, false);
				if (firstAxisExpr.DataType == DataType.String)
				{
					if (methodName == "Count" || methodName == "CountBig" || methodName == "UniqueCount")
					{
						if (table.Capabilites.MethodRegistry.HasMethod("First") && Type == PrimitiveParameterType.String)
						{
							methodName = "First";
						}
						else if (table.Capabilites.MethodRegistry.HasMethod("UniqueCount"))
						{
							if (Type == PrimitiveParameterType.Number || Type == PrimitiveParameterType.Integer)
							{
								methodName = "UniqueCount";
							}
						}
					}
				}
			}

			var plotExpressionParsed = PlotExpressionParsed.SingleColumnMethodContinuous(methodName, firstExprQualifiedColumnName);
			newExpression = plotExpressionParsed.AxisExpressions[0];

			// A numeric column feeding a string parameter is wrapped in a String call and set as
			// expression text, not as a parsed expression.
			if (firstAxisExpr.DataType.IsNumeric && Type == PrimitiveParameterType.String && table.Capabilites.MethodRegistry.HasMethod("String"))
			{
				Expression = "{0}({1})".Printf("String", newExpression.PrettyPrint());
			}
			else
			{
				InternalExpression = newExpression;
			}
		}

		/// <summary>
		/// Only files older than 58 are affected; a column that would be omitted gets an issue and
		/// its override set, and then the ancestor input is refreshed.
		/// </summary>
		public void Rewrite(PersistenceVersionAttribute olderVersion, string fileFormatVersion, PersistenceManager.RewriteContext rewriteContext)
		{
			if (olderVersion.IsGreaterThanOrEqual(58, 0))
			{
				return;
			}

			if (Omit)
			{
				// Add issue, must set value source
				rewriteContext.AddIssue(Resources.NoneValueSourceIsNotSerializable);
				omitOverride.Value = true;
				Context.GetAncestor<DataViewInput>()?.UpdateImpl();
			}
		}

		/// <summary>
		/// Only the name, type and Required flag are copied; the expression and the override are
		/// not.
		/// </summary>
		public SignableDataViewInputColumn CreateSignable()
		{
			return new SignableDataViewInputColumn(name, type, required);
		}
	}
}
