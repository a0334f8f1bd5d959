/*
 * Type-checks the special marker function calls in a parsed expression tree, and builds the errors
 * reported when a call cannot be resolved. The hierarchy marker expands a hierarchy reference into
 * the anchor column followed by the Level/Index columns of the hierarchy table. The properties
 * marker type-checks an expression and then stamps it with the properties of a referenced column.
 * The multi-aggregation call type-checks a counted run of value columns and the trailing
 * arguments, then picks a common result type before handing off to FindMultiMethod. Each handler
 * reads the shared typeCheckContext, visits children through VisitChild and leaves its output in
 * the result field.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Data.Expressions.Visitors.Typechecked;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Internal.Utilities;
using Framework = Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
	internal sealed partial class TypeCheck : IParsedSqlAstVisitor
	{
		/// <summary>
		/// Builds one exception with an invariant message and a localized user message. When the
		/// call carries layout information, both messages include its line and column, and the
		/// layout is attached to the exception.
		/// </summary>
		private static ExpressionTypeException CreateMethodNotFoundException(ParsedFunctionCall functionCall)
		{
			if (functionCall.LayoutInformation != null)
			{
				int line = functionCall.LayoutInformation.Line;
				int column = functionCall.LayoutInformation.Column;
				return ExceptionHelper.SetUserMessage(new ExpressionTypeException(
					Localization.FormatInvariant("Could not find method '{0}' on line {1}, column {2}.", functionCall.FunctionName, line, column),
					functionCall.LayoutInformation),
					Localization.Format(Resources.Expression_CouldNotFindFunction_WithLineAndColumn, functionCall.FunctionName, line, column), true);
			}
			return ExceptionHelper.SetUserMessage(new ExpressionTypeException(
				Localization.FormatInvariant("Could not find method '{0}'.", functionCall.FunctionName)),
				Localization.Format(Resources.Expression_CouldNotFindFunction, functionCall.FunctionName), true);
		}

		/// <summary>
		/// Same shape as CreateMethodNotFoundException, with the invalid-type messages.
		/// </summary>
		private static ExpressionTypeException CreateInvalidTypeException(ParsedFunctionCall functionCall)
		{
			if (functionCall.LayoutInformation != null)
			{
				int line = functionCall.LayoutInformation.Line;
				int column = functionCall.LayoutInformation.Column;
				return ExceptionHelper.SetUserMessage(new ExpressionTypeException(Localization.FormatInvariant(
					"Invalid type for method call '{0}' on line {1} character {2}",
					functionCall.FunctionName, line, column), functionCall.LayoutInformation),
					Localization.Format(Resources.Expression_InvalidFunctionCallType_WithLineAndColumn,
					functionCall.FunctionName, line, column), true);
			}
			return ExceptionHelper.SetUserMessage(new ExpressionTypeException(
				Localization.FormatInvariant("Invalid type for method call '{0}'.", functionCall.FunctionName)),
				Localization.Format(Resources.Expression_InvalidFunctionCallType, functionCall.FunctionName), true);
		}

		/// <summary>
		/// Only the first type flagged VariableNumberOfArguments counts as the variable slot.
		/// Without one, the input list itself is returned, not a copy.
		/// </summary>
		private static IList<CalculationType> AdaptToArguments(IList<CalculationType> argumentTypes, int presentNumberOfArguments)
		{
			CalculationType variable = null;
			for (int i = 0; i < argumentTypes.Count; i++)
			{
				CalculationType argumentType = argumentTypes[i];
				if (argumentType.VariableNumberOfArguments)
				{
					variable = argumentType;
					break;
				}
			}
			if (variable == null)
			{
				return argumentTypes;
			}
			List<CalculationType> adaptedTypes = new List<CalculationType>(argumentTypes);
			// With fewer present arguments than signature entries, the variable slot is taken to
			// repeat zero times and is dropped.
			if (presentNumberOfArguments < adaptedTypes.Count)
			{
				adaptedTypes.Remove(variable);
			}
			else if (variable.NestedTypes.Count > 0)
			{
				int indexOfVariable = adaptedTypes.IndexOf(variable);
				// Example: signature [A, V(X), B] with 4 present arguments gives 4 - 3 + 1 = 2. X
				// is inserted twice at index 1, and removing V leaves [A, X, X, B].
				int numRequestedNestedTypes = presentNumberOfArguments - adaptedTypes.Count + 1;
				int i = 0;
				while (i < numRequestedNestedTypes)
				{
					int nestedTypeNumber = 0;
					// Whole groups of nested types are inserted, so i may overshoot the request.
					// Each group is placed at the slot's index, ahead of earlier groups, keeping
					// its own order. Example: nested [X, Y] with a request of 1 yields [A, X, Y,
					// B].
					foreach (CalculationType nestedType in variable.NestedTypes)
					{
						adaptedTypes.Insert(indexOfVariable + nestedTypeNumber, nestedType);
						i++;
						nestedTypeNumber++;
					}
				}
				adaptedTypes.Remove(variable);
			}
			return adaptedTypes;
		}

		private static void TypeCheckHierarchyMarker(TypeCheck typeCheck, ParsedFunctionCall functionCall)
		{
			// The marker must be exactly (anchor column, hierarchy object). Any other shape is
			// rejected before anything is visited.
			if (functionCall.Arguments.Count != 2)
			{
				throw ExceptionHelper.InvalidOperation("Invalid hierarchy reference.");
			}
			if (!(functionCall.Arguments[1] is ParsedHierarchyObject))
			{
				throw ExceptionHelper.InvalidOperation("Invalid hierarchy reference.");
			}
			var typecheckedArguments = new Framework.ImmutableCollections.ImmutableListBuilder<TypecheckedColumnObject>(Array.Empty<TypecheckedColumnObject>());
			// The anchor is added first, so consumers find it at position 0, ahead of the
			// hierarchy columns.
			TypecheckedColumnObject anchor = typeCheck.VisitChild<TypecheckedColumnObject>(functionCall.Arguments[0]);
			typecheckedArguments.Add(anchor);
			TypecheckedHierarchyObject typecheckedHierarchy = typeCheck.VisitChild<TypecheckedHierarchyObject>(functionCall.Arguments[1]);
			string hierarchyTableName;
			QualifiedTypeCheckContext.HierarchyEntry entry;
			if (typecheckedHierarchy.Parsed.IsAxisHierarchy)
			{
				string name = typecheckedHierarchy.Parsed.Name.Name;
				// For the marker named ThenExpressionHierarchy550BC684 (case-insensitive), the
				// axis hierarchy is looked up by its own name. Every other marker looks it up by
				// the derived unfiltered-hierarchy table name, with an empty prefix.
				string axisHierarchyName = functionCall.FunctionName.Equals("ThenExpressionHierarchy550BC684", StringComparison.OrdinalIgnoreCase) ? name : PlotDataModelNames.GetUnfilteredHierarchyTableUsedInOverExpressionsName(string.Empty, name);
				if (!typeCheck.typeCheckContext.TryGetAxisHierarchyEntry(axisHierarchyName, out entry))
				{
					throw ExceptionHelper.InvalidOperation("Invalid hierarchy reference.");
				}
				hierarchyTableName = entry.TableName;
			}
			else
			{
				typeCheck.typeCheckContext.TryGetValidDataTableHierarchyEntry(typecheckedHierarchy.Parsed.Name, out entry);
				hierarchyTableName = entry.TableName;
			}
			// The columns below are resolved against this table's scope, so the table must exist
			// in the context.
			if (typeCheck.typeCheckContext.ContainsTable(hierarchyTableName))
			{
				TableScope hierarchyTableScope = TableScope.FromTableReference(hierarchyTableName, typeCheck.typeCheckContext);
				int i = 0;
				QualifiedName levelName;
				QualifiedName indexName;
				// Adds LevelN and IndexN pairs for as long as IndexN exists in the table.
				while (true)
				{
					levelName = new QualifiedName("Level" + i, hierarchyTableName);
					indexName = new QualifiedName("Index" + i, hierarchyTableName);
					if (!typeCheck.typeCheckContext.ContainsColumn(indexName))
					{
						break;
					}
					typecheckedArguments.Add(
						typeCheck.VisitChild<TypecheckedColumnObject>(CreateHierarchyColumn(levelName), hierarchyTableScope)
						);

					typecheckedArguments.Add(
						typeCheck.VisitChild<TypecheckedColumnObject>(CreateHierarchyColumn(indexName), hierarchyTableScope)
						);
					i++;
				}
				// After the loop, the level at the first missing index is added, plus a column
				// named plain Index. Example: a table with Index0 and Index1 yields Level0,
				// Index0, Level1, Index1, Level2, Index.
				levelName = new QualifiedName("Level" + i, hierarchyTableName);
				indexName = new QualifiedName("Index", hierarchyTableName);
				typecheckedArguments.Add(
					typeCheck.VisitChild<TypecheckedColumnObject>(CreateHierarchyColumn(levelName), hierarchyTableScope)
					);

				typecheckedArguments.Add(
					typeCheck.VisitChild<TypecheckedColumnObject>(CreateHierarchyColumn(indexName), hierarchyTableScope)
					);
			}
			else
			{
				throw ExpressionTypeException.CouldNotFindHierarchy(typecheckedHierarchy.Parsed);
			}
			// The visited hierarchy is rebuilt with the same parsed node, alias, properties and
			// metadata id, now carrying the collected columns as its arguments.
			typeCheck.result = new TypecheckedHierarchyObject(typecheckedHierarchy.Parsed, typecheckedHierarchy.Alias, typecheckedHierarchy.Properties, typecheckedHierarchy.MetaDataId, typecheckedArguments.Build());
		}

		private static void TypeCheckPropertiesMarker(TypeCheck typeCheck, ParsedFunctionCall functionCall)
		{
			// Argument 0 is the expression to check. Its top-level alias is replaced with the
			// call's alias before visiting, so the result carries the marker's alias.
			var expressionArgument = functionCall.Arguments[0];
			var topLevelAliasReplacer = new TopLevelAliasReplacer(functionCall.Alias);
			var typecheckedExpression = typeCheck.VisitChild<TypecheckedColumnExpression>(expressionArgument.Accept(topLevelAliasReplacer));
			var columnArgument = functionCall.Arguments[1].As<ParsedColumnObject>();
			ImmutableDataColumnProperties properties;
			ColumnOrigin columnOrigin;
			// If the column in argument 1 is unknown to the context, the expression is kept with
			// its own properties.
			if (typeCheck.typeCheckContext.TryGetColumnInformation(columnArgument.QualifiedColumnName, out properties, out columnOrigin))
			{
				var changePropertiesInExpressionVisitor = new ChangePropertiesVisitor(properties,typeCheck.preprocessorPropertiesColumnOrigin);
				typecheckedExpression.Accept(changePropertiesInExpressionVisitor);
				typecheckedExpression = changePropertiesInExpressionVisitor.Result;
			}
			typeCheck.result = typecheckedExpression;
		}

		private static void TypeCheckMultiAggregationFunctionCall(TypeCheck typeCheck, ParsedFunctionCall functionCall)
		{
			// Expected layout: aggregation name constant, column count constant, that many value
			// columns, then further arguments.
			if (functionCall.Arguments.Count < 3)
			{
				throw new ExpressionTypeException("Invalid arguments to multi-aggregation call.");
			}
			if (!(functionCall.Arguments[0] is ParsedConstant<string>))
			{
				throw new ExpressionTypeException("Invalid arguments to multi-aggregation call.");
			}
			if (!(functionCall.Arguments[1] is ParsedConstant<int>))
			{
				throw new ExpressionTypeException("Invalid arguments to multi-aggregation call.");
			}

			TypecheckedConstant<string> aggregationName = typeCheck.VisitChild<TypecheckedConstant<string>>(functionCall.Arguments[0]);
			TypecheckedConstant<int> columnCount = typeCheck.VisitChild<TypecheckedConstant<int>>(functionCall.Arguments[1]);

			// The constant's parsed value drives how many arguments after index 1 are treated as
			// value columns.
			List<TypecheckedColumnExpression> typecheckedMultipleArguments = new List<TypecheckedColumnExpression>(columnCount.Parsed.Value);
			List<CalculationType> argumentTypes = new List<CalculationType>(columnCount.Parsed.Value);

			for (int i = 0; i < columnCount.Parsed.Value; i++)
			{
				var argument = typeCheck.VisitChild<TypecheckedColumnExpression>(functionCall.Arguments[2 + i]);
				typecheckedMultipleArguments.Add(argument);
				argumentTypes.Add(argument.ReturnType);
			}

			IList<DataType> commonNumericDataTypes = null;
			List<TypecheckedColumnExpression> typecheckedPartitionArguments = new List<TypecheckedColumnExpression>();

			// Intersects the lossless-cast lists of every trailing argument. Each pass keeps the
			// order of the current argument's list, so the first entry that survives all passes
			// becomes the result type.
			for (int i = 2 + columnCount.Parsed.Value; i < functionCall.Arguments.Count; i++)
			{
				var argument = typeCheck.VisitChild<TypecheckedColumnExpression>(functionCall.Arguments[i]);
				typecheckedPartitionArguments.Add(argument);
				if (commonNumericDataTypes == null)
				{
					commonNumericDataTypes = argument.ReturnType.DataType.CastsWithoutLossOfRange;
				}
				else
				{
					IList<DataType> newCommonNumericDataTypes = new List<DataType>(argument.ReturnType.DataType.CastsWithoutLossOfRange.Count);
					foreach (DataType dataType in argument.ReturnType.DataType.CastsWithoutLossOfRange)
					{
						if (commonNumericDataTypes.Contains(dataType))
						{
							newCommonNumericDataTypes.Add(dataType);
						}
					}
					commonNumericDataTypes = newCommonNumericDataTypes;
				}
			}
			// With no trailing arguments the list stays null, so the call is rejected the same way
			// as when the casts share no type.
			if (commonNumericDataTypes == null || commonNumericDataTypes.Count < 1)
			{
				throw new ExpressionTypeException("No common type found for aggregation across multiple columns.");
			}
			DataType resultDataType = commonNumericDataTypes[0];

			// The overload lookup sees the result type first, followed by each value column's type
			// in order.
			List<CalculationType> resolutionTypes = new List<CalculationType>(argumentTypes.Count + 1);
			resolutionTypes.Add(resultDataType.CalculationType);
			foreach (CalculationType argumentType in argumentTypes)
			{
				resolutionTypes.Add(argumentType);
			}
			typeCheck.FindMultiMethod(functionCall, aggregationName, columnCount, typecheckedMultipleArguments, argumentTypes, typecheckedPartitionArguments, resultDataType, resolutionTypes);
		}
	}
}
