/*
 * Rewrites a typechecked expression so that each non-aggregating column reference becomes
 * If(filter condition, column, null), which gives null wherever the condition does not hold.
 * Replace sends the column's data type to FunctionCallCreator. The matching visit method calls
 * Create<T> with the CLR type for that data type. Create<T> builds both the parsed and the
 * typechecked form of the If call. Aggregating column objects are left to the base replacement.
 * Columns inside OVER expressions are not visited.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Computations.CalculationMethods;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Data.Expressions.Visitors.Typechecked
{
	/// <summary>
	/// Adds a filtering to the columns.
	/// </summary>
	[Internal.DoNotUseOutsideAssembly]
	internal class AddFilterToColumns : TypecheckedCreator
	{
		/// <summary>
		/// The same condition is placed as the first argument of every If call this creator builds.
		/// </summary>
		readonly ColumnExpressionTypeChecked filterCondition;

		/// <summary>
		/// Constructs a new instance of the AddFilterToColumns class.
		/// </summary>
		public AddFilterToColumns(ColumnExpressionTypeChecked filterCondition, UsedPreprocessorVariables usedPreprocessorVariables)
			: this(filterCondition, CreatePreprocessorPropertiesColumnOrigin(usedPreprocessorVariables))
		{
		}

		AddFilterToColumns(ColumnExpressionTypeChecked filterCondition, ColumnOrigin.PossiblyUsedPreprocessorPropertiesOrigin preprocessorOrigin)
			: base(preprocessorOrigin)
		{
			this.filterCondition = filterCondition;
		}

		/// <summary>
		/// Gets a new AddFilterToColumn creator object,
		/// based on this one but with a different CxxMetaDataId.
		/// </summary>
		/// <returns>The new creator.</returns>
		public override TypecheckedCreator GetNewCreator()
		{
			// The stored preprocessor origin is reused instead of being recomputed from
			// preprocessor variables.
			return new AddFilterToColumns(this.filterCondition, this.PreprocessorOrigin);
		}

		/// <summary>
		/// Processes over expressions and indicates whether <see cref="TypecheckedSqlAstVisitor{T}.Visit(TypecheckedFunctionCall)"/> should process the child items of the over expressions.
		/// </summary>
		protected override bool ProcessOverExpressions(TypecheckedFunctionCall fc)
		{
			// Returning false leaves the columns inside OVER expressions without the filter
			// wrapper.
			return false;
		}

		/// <summary>
		/// Replaces all column objects.
		/// </summary>
		/// <param name="old"></param>
		protected override TypecheckedSqlAst Replace(TypecheckedColumnObject old)
		{
			// Only row-level columns are wrapped; aggregating column objects are passed to the
			// base handling.
			if (!old.IsAggregating)
			{
				FunctionCallCreator creator = new FunctionCallCreator(old, filterCondition, PreprocessorOrigin);
				// The visitor's result type is TypecheckedFunctionCall, so every supported data
				// type yields an If call of that type.
				return old.ReturnType.DataType.Accept(creator);
			}

			return base.Replace(old);
		}

		#region " -- Private Classes -- "

		class FunctionCallCreator : IDataTypeVisitor<TypecheckedFunctionCall>
		{
			readonly ColumnExpressionTypeChecked filterCondition;
			readonly TypecheckedColumnObject columnObject;
			readonly ColumnOrigin.PossiblyUsedPreprocessorPropertiesOrigin preprocessorOrigin;

			public FunctionCallCreator(TypecheckedColumnObject columnObject, ColumnExpressionTypeChecked filterCondition, ColumnOrigin.PossiblyUsedPreprocessorPropertiesOrigin preprocessorOrigin)
			{
				this.columnObject = columnObject;
				this.filterCondition = filterCondition;
				this.preprocessorOrigin = preprocessorOrigin;
			}

			public TypecheckedFunctionCall VisitUndefined()
			{
				// A column without a defined type cannot get a typed If method, so the visitor
				// throws instead of building one.
				throw Internal.Utilities.ExceptionHelper.NotSupported("Undefined data types are not supported.");
			}

			public TypecheckedFunctionCall VisitString()
			{
				return Create<string>(DataType.String);
			}

			public TypecheckedFunctionCall VisitInteger()
			{
				return Create<int>(DataType.Integer);
			}

			public TypecheckedFunctionCall VisitReal()
			{
				return Create<double>(DataType.Real);
			}

			public TypecheckedFunctionCall VisitDate()
			{
				// Date, DateTime and Time all use DateTime as the generic type and differ only in
				// the DataType passed.
				return Create<DateTime>(DataType.Date);
			}

			public TypecheckedFunctionCall VisitDateTime()
			{
				return Create<DateTime>(DataType.DateTime);
			}

			public TypecheckedFunctionCall VisitTime()
			{
				return Create<DateTime>(DataType.Time);
			}

			public TypecheckedFunctionCall VisitCurrency()
			{
				return Create<decimal>(DataType.Currency);
			}

			public TypecheckedFunctionCall VisitBinary()
			{
				return Create<BinaryLargeObject>(DataType.Binary);
			}

			public TypecheckedFunctionCall VisitBoolean()
			{
				return Create<bool>(DataType.Boolean);
			}

			public TypecheckedFunctionCall VisitLongInteger()
			{
				return Create<long>(DataType.LongInteger);
			}

			public TypecheckedFunctionCall VisitTimeSpan()
			{
				return Create<TimeSpan>(DataType.TimeSpan);
			}

			public TypecheckedFunctionCall VisitSingleReal()
			{
				return Create<float>(DataType.SingleReal);
			}

			/// <summary>
			/// The parsed and typechecked argument lists are built in the same order: condition,
			/// column value, null.
			/// </summary>
			TypecheckedFunctionCall Create<T>(DataType dataType)
			{
				IfMethod<T> ifMethod = new IfMethod<T>(dataType);

				// The parsed condition and column are reused, so the new call reflects the
				// original expression text.
				ParsedSelectItem condition = filterCondition.TypecheckedSyntaxTree.Parsed;
				ParsedSelectItem columnValue = columnObject.Parsed;
				// The same parsed null node is placed in the parsed arguments and wrapped by the
				// typechecked null constant.
				ParsedNullConstant nullValue = new ParsedNullConstant(null, null);
				ImmutableListBuilder<ParsedSelectItem> parsedArguments = new ImmutableListBuilder<ParsedSelectItem>();
				parsedArguments.Add(condition);
				parsedArguments.Add(columnValue);
				parsedArguments.Add(nullValue);
				ParsedFunctionCall parsed = ParsedSelectItem.FunctionCall(ifMethod.Name,
					parsedArguments.Build(),
					null,
					null);

				ImmutableListBuilder<TypecheckedColumnExpression> arguments = new ImmutableListBuilder<TypecheckedColumnExpression>();
				arguments.Add(filterCondition.TypecheckedSyntaxTree);
				arguments.Add((TypecheckedColumnExpression)columnObject);

				// The null constant gets the column's data type, formatter and default comparer,
				// so the else branch has the same type as the value branch.
				DataColumnProperties dataProperties = new DataColumnProperties();
				dataProperties.DataType = dataType;
				dataProperties.Formatter = dataType.Formatter;
				dataProperties.Comparer = dataType.DefaultComparer;
				TypecheckedColumnExpression nullConstant = new TypeCheckedNullConstant(nullValue,
					null,
					dataType.CalculationType,
					new ImmutableDataColumnProperties(dataProperties),
					new CxxMetaDataId(),
					ColumnOrigin.InvalidConstant(dataType));
				arguments.Add(nullConstant);

				DataMethodInformation info = new DataMethodInformation(ifMethod, null);

				// The call gets an empty OVER list, the data type's calculation type and a fresh
				// metadata id, and it carries this creator's preprocessor origin.
				return new TypecheckedFunctionCall(parsed,
					arguments.Build(),
					ImmutableList<TypecheckedColumnExpression>.Empty,
					null,
					info,
					ifMethod,
					dataType.CalculationType,
					false,
					false,
					new CxxMetaDataId(),
					preprocessorOrigin);
			}
		}

		#endregion
	}
}
