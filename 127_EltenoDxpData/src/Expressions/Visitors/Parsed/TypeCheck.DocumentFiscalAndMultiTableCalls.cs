using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.CalculationMethods;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
	/// <summary>
	/// Performs the main type-check logic. See <see cref="M:Elteno.Dxp.Data.Expressions.Visitors.Parsed.TypeCheck.PerformTypeCheck(Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed.IParsedSqlAstVisitor,Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed.ParsedSqlAst)">PerformTypeCheck</see>.
	/// </summary>
	internal sealed partial class TypeCheck : IParsedSqlAstVisitor
	{
		/// <summary>
		/// Performs type checking of a function call to Document.
		/// </summary>
		/// <param name="typeCheck">The type check object.</param>
		/// <param name="functionCall">The function to typecheck.</param>
		private static void TypeCheckDocumentPropertyFunctionCall(TypeCheck typeCheck, ParsedFunctionCall functionCall)
		{
			//There is exactly one argument
			if (functionCall.Arguments.Count != 1)
			{
				throw CreateInvalidTypeException(functionCall);
			}

			if (functionCall.OverExpressions.Count != 0)
			{
				throw CreateInvalidTypeException(functionCall);
			}

			//the argument is parsed constant
			if (!(functionCall.Arguments[0] is ParsedConstant<string>))
			{
				throw CreateInvalidTypeException(functionCall);
			}

			//check the typeCheck constant and the value should not be null or empty
			TypecheckedConstant<string> typecheckedArgument = typeCheck.VisitChild<TypecheckedConstant<string>>(functionCall.Arguments[0]);
			var documentPropertyName = typecheckedArgument.Parsed.Value;
			// The null check here comes after Parsed.Value is read on the same object.
			if (typecheckedArgument == null || string.IsNullOrEmpty(documentPropertyName))
			{
				throw CreateInvalidTypeException(functionCall);
			}

			// verify that the document property exist
			if (typeCheck.typeCheckContext.PropertyRegistry == null)
			{
				// document properties is not possible to use from within analysis, from within picker providers, ie anywhere but in the datamanager
				ExpressionTypeException e = new ExpressionTypeException(Localization.FormatInvariant("Document properties cannot be referenced in the current context."));
				ExceptionHelper.SetUserMessage(e, Resources.Expression_NoDocumentProperties, true);
				throw e;
			}

			// Names are looked up only in the Analysis property class.
			if (!typeCheck.typeCheckContext.PropertyRegistry.ContainsProperty(DataPropertyClass.Analysis, documentPropertyName))
			{
				ExpressionTypeException e = new ExpressionTypeException(string.Format(CultureInfo.InvariantCulture, "The document property '{0}' does not exist.", documentPropertyName));
				ExceptionHelper.SetUserMessage(e, Localization.Format(Resources.Expression_AnalysisPropertyDoesNotExist, documentPropertyName), true);
				throw e;
			}
			IDataProperty dataProperty = typeCheck.typeCheckContext.PropertyRegistry.GetProperty(DataPropertyClass.Analysis, documentPropertyName);
			DataType dataType = dataProperty.DataType;

			// Only allow simple (single value) columns
			if (dataProperty.IsListValued || dataType == null)
			{
				ExpressionTypeException e = new ExpressionTypeException(string.Format(CultureInfo.InvariantCulture, "The type of column property '{0}' is a list or not supported data type.", documentPropertyName));
				ExceptionHelper.SetUserMessage(e, Localization.Format(Resources.Expression_NonSimpleColumnPropertyType, documentPropertyName), true);
				throw e;
			}

			ImmutableList<TypecheckedColumnExpression> arguments = new ImmutableListBuilder<TypecheckedColumnExpression>(1) { typecheckedArgument }.Build();

			var method = new DocumentPropertyMethod(dataType);
			// set result
			typeCheck.result = TypecheckedFunctionCall.CreateWithSpecificOrigin(
				functionCall,
				arguments,
				ImmutableList<TypecheckedColumnExpression>.Empty,
				typeCheck.VisitChild<TypecheckedAlias>(functionCall.Alias),
				new DataMethodInformation(method),
				method,
				dataType.CalculationType,
				false,
				true,
				new CxxMetaDataId(),
				ColumnOrigin.Combine(ColumnOrigin.DocumentProperty(dataProperty), arguments[0].ColumnOrigin));
		}

		/// <summary>
		/// Performs type checking of the alternative all-in(t) functions. 
		/// </summary>
		/// <param name="typeCheck">Instance taking care of the type check.</param>
		/// <param name="functionCall">The all-in function, let's call it "all-in(k)" to be generic. k is called all-in argument.</param>
		/// <remarks>
		/// <para>
		/// An exception is thrown unless the all-in(k) has at least 2 arguments which all have the same data type.
		/// The second argument is either a column, in which case there must be exactly two arguments, or all
		/// arguments after the first must be constant expressions.
		/// </para>
		/// <para>
		/// The used aggregation method is looked up by the name of the all-in function, choosing the one whose first
		/// argument type matches the data type of the first argument.
		/// </para>
		/// </remarks>
		private static void TypeCheckAllInFunctionCall(TypeCheck typeCheck, ParsedFunctionCall functionCall)
		{
			if (functionCall.Arguments.Count < 2)
			{
				throw CreateInvalidTypeException(functionCall);
			}

			if (functionCall.OverExpressions.Count != 0)
			{
				throw CreateInvalidTypeException(functionCall);
			}

			TypecheckedColumnExpression typeCheckedMainArgument = typeCheck.VisitChild<TypecheckedColumnExpression>(functionCall.Arguments[0]);

			var typecheckedParsedArguments = new ImmutableListBuilder<TypecheckedColumnExpression>(new TypecheckedColumnExpression[0]);
			typecheckedParsedArguments.Add(typeCheckedMainArgument);

			DataType resultType = typeCheckedMainArgument.ReturnType.DataType;

			// A column as second argument is the sorting form and must be the only extra argument;
			// otherwise all extras must be constants.
			if (functionCall.Arguments[1] is ParsedColumnObject)
			{
				if (functionCall.Arguments.Count > 2)
				{
					throw CreateInvalidTypeException(functionCall);
				}

				// The sorting column may come from outside the current table scope.
				TypecheckedColumnObject sortingColumn = typeCheck.VisitChildWithUnconstrainedScope<TypecheckedColumnObject>(functionCall.Arguments[1]);

				// Reference comparison of DataType; every extra argument must have exactly the
				// main argument's type.
				if (sortingColumn.ReturnType.DataType != resultType)
				{
					throw CreateInvalidTypeException(functionCall);
				}

				typecheckedParsedArguments.Add((TypecheckedColumnExpression) sortingColumn);
			}
			else
			{
				for (int i = 1; i < functionCall.Arguments.Count; i++)
				{
					if (!functionCall.Arguments[i].IsConstant)
					{
						throw CreateInvalidTypeException(functionCall);
					}

					TypecheckedColumnExpression c = typeCheck.VisitChild<TypecheckedColumnExpression>(functionCall.Arguments[i]);
					if (c.ReturnType.DataType != resultType)
					{
						throw CreateInvalidTypeException(functionCall);
					}

					typecheckedParsedArguments.Add(c);
				}
			}

			/*** Lookup (static) method */
			Set<DataMethodCategory> allowedMethodTypes = new Set<DataMethodCategory>();
			allowedMethodTypes.Add(DataMethodCategory.AggregationMethod);

			ITypeCheckMethodRegistry methodRegistry;

			IList<IDataMethodSignature> allMethods = typeCheck.GetAllMethods(functionCall.FunctionName, allowedMethodTypes, out methodRegistry);
			IDataMethodSignature method = null;
			// The first aggregation whose first argument type equals the main type is used;
			// registry order decides between several matches.
			foreach (IDataMethodSignature dummyAggregationMethod in allMethods)
			{
				if (dummyAggregationMethod.ArgumentTypes.Count > 0 && dummyAggregationMethod.ArgumentTypes[0].DataType == resultType)
				{
					method = dummyAggregationMethod;
					break;
				}
			}

			if (method == null)
			{
				throw CreateInvalidTypeException(functionCall);
			}

			DataType returnType = method.ResultType;

			typeCheck.result = new TypecheckedFunctionCall(
				functionCall, 
				typecheckedParsedArguments.Build(),
				ImmutableList<TypecheckedColumnExpression>.Empty,
				typeCheck.VisitChild<TypecheckedAlias>(functionCall.Alias),
				new DataMethodInformation(method),
				returnType.CalculationType,
				true,
				true,
				returnType.DefaultProperties,
				new CxxMetaDataId(),
				typeCheck.preprocessorPropertiesColumnOrigin);
		}

		private static void TypeCheckFiscalFunctionCall(TypeCheck typeCheck, ParsedFunctionCall functionCall)
		{
			// Fiscal functions are first tried exactly as written, so a call that already matches
			// a registered signature never gets the offset appended.
			bool success = true;
			try
			{
				if (typeCheck.settings.AllowMultipleTablesInColumnExpression)
				{
					typeCheck.TypeCheckFunctionCallAllowingMultipleTables(functionCall);
				}
				else
				{
					typeCheck.TypeCheckFunctionCall(functionCall);
				}
			}
			catch (ExpressionTypeException)
			{
				success = false;
			}
			if (success)
			{
				return;
			}
			// The offset is only appended to single-argument calls; any other argument count that
			// failed the first attempt is rejected here.
			if (functionCall.Arguments.Count != 1)
			{
				throw CreateInvalidTypeException(functionCall);
			}
			IDataProperty fiscalYearOffsetProperty;
			// Without the offset property there is nothing to append, so the failed call is
			// reported as an invalid type.
			if (typeCheck.typeCheckContext.PropertyRegistry == null || !typeCheck.typeCheckContext.PropertyRegistry.TryGetProperty(DataPropertyClass.Analysis, "FiscalYearOffset", out fiscalYearOffsetProperty))
			{
				throw CreateInvalidTypeException(functionCall);
			}
			// Rewrites the call as f(x, offset) using the document property "FiscalYearOffset";
			// with an offset of 3, FiscalYear([Date]) is checked as FiscalYear([Date], 3). The
			// cast to int throws if the property value is not a boxed int.
			ImmutableList<ParsedSelectItem> arguments = new ImmutableList<ParsedSelectItem>(functionCall.Arguments[0], ParsedSelectItem.Constant((int)fiscalYearOffsetProperty.Value, DataType.Integer));
			// The rebuilt call keeps every part of the original except the argument list, so
			// alias, layout, OVER expressions and cache carry over unchanged.
			ParsedFunctionCall transformedFunctionCall = new ParsedFunctionCall(functionCall.Namespace, functionCall.FunctionName, functionCall.LeftParenLayout, functionCall.DistinctLayout, new ParsedExpressionList<ParsedSelectItem>(arguments, ImmutableList<ASTLayoutInformation>.Empty), functionCall.RightParenLayout, functionCall.OverExpressions, functionCall.OverLayout, functionCall.Alias, functionCall.LayoutInformation, functionCall.Cache, functionCall.DisableOverOptimizations);
			// The second attempt uses the same checking path as the first; any type error now
			// propagates instead of being swallowed.
			if (typeCheck.settings.AllowMultipleTablesInColumnExpression)
			{
				typeCheck.TypeCheckFunctionCallAllowingMultipleTables(transformedFunctionCall);
				return;
			}
			typeCheck.TypeCheckFunctionCall(transformedFunctionCall);
		}

		private static void AdditionalFiscalDatePartTypeChecking(ParsedFunctionCall functionCall)
		{
			// Allowed offsets run from -11 to 11 inclusive; both bounds pass and 12 or -12 is
			// rejected.
			const int minFiscalYearOffset = -11;
			const int maxFiscalYearOffset = 11;
			// Requires exactly two arguments with the second an integer literal, so a computed or
			// parenthesised offset fails even if it would evaluate to an int.
			if (functionCall.Arguments.Count != 2 || !(functionCall.Arguments[1] is ParsedConstant<int>))
			{
				throw CreateInvalidTypeException(functionCall);
			}
			ParsedConstant<int> constant = (ParsedConstant<int>)functionCall.Arguments[1];
			if (constant.Value < minFiscalYearOffset || constant.Value > maxFiscalYearOffset)
			{
				throw CreateInvalidTypeException(functionCall);
			}
		}

		private static ParsedColumnObject CreateHierarchyColumn(QualifiedName name)
		{
			var result = ParsedSelectItem.Column(name, name.Name);
			return result;
		}

		/// <summary>
		/// Adds a cast to the specified <paramref name="toDataType"/> on top of the original typechecked column, consequently typechecking the combined expression.
		/// This will result in smaller expressions placed in <see cref="M:Elteno.Dxp.Data.Expressions.SyntaxTree.ParsedSql.TypecheckedSqlAst.ValueRequiredStrippedDownSqlAst"></see>. By doing this,
		/// various optimizations will follow naturally. For instance we will be able to "detach" one side of an addition, when dealing with dates.
		/// </summary>
		/// <param name="original">The original column to wrap with a cast.</param>
		/// <param name="toDataType">The type to cast to.</param>
		/// <returns>A new typed checked column, the result of created a cast to the specified type around the original col.</returns>
		private TypecheckedColumnExpression AddCast(TypecheckedColumnExpression original, DataType toDataType)
		{
			ParsedSelectItem original1 = original.Parsed;
			// A null literal becomes a typed null directly, since there is no expression to wrap
			// in a cast.
			if (original1 is ParsedNullConstant)
			{
				return new TypeCheckedNullConstant(new ParsedNullConstant(original1.Alias, original1.LayoutInformation), original.Alias, toDataType.CalculationType, toDataType.DefaultProperties, new CxxMetaDataId(),
					CombineWithPreprocessorProperties(ColumnOrigin.InvalidConstant(toDataType)));
			}
			// Top-level aliases are stripped from the inner expression and the alias is moved onto
			// the cast, so it is not carried twice.
			TopLevelAliasReplacer deAlias = new TopLevelAliasReplacer(null);
			original1 = original1.Accept<ParsedSelectItem>(deAlias);
			ParsedCast detachedExpression = new ParsedCast(original1, toDataType, original.Parsed.Alias, original1.LayoutInformation, null);
			return (TypecheckedColumnExpression)this.VisitChild<TypecheckedCast>(detachedExpression);
		}

		/// <summary>
		/// Determines whether the named method in the registry of the referenced table is an aggregation method.
		/// </summary>
		/// <param name="methodName">The name of the method.</param>
		/// <param name="referencedTable">The table whose method registry is used.</param>
		/// <returns>Null if no such method exists, otherwise whether any of the methods is an aggregation method.</returns>
		private bool? IsAggregationMethod(string methodName, string referencedTable)
		{
			IList<IDataMethodSignature> methods;
			if (!this.tableScope.GetMethodRegistry(referencedTable).TryGetMethods(methodName, out methods))
			{
				return null;
			}

			return methods.Any(m => m.MethodCategory == DataMethodCategory.AggregationMethod);
		}

		private void TypeCheckFunctionCallAllowingMultipleTables(ParsedFunctionCall functionCall)
		{
			Set<DataMethodCategory> allowedMethodTypes = new Set<DataMethodCategory>();
			allowedMethodTypes.Add(DataMethodCategory.AggregationMethod);
			allowedMethodTypes.Add(DataMethodCategory.ColumnMethod);

			ColumnExpressionParsed columnExpression = new ColumnExpressionParsed(functionCall);
			// Decides both the registry used for lookup and whether children may reach other
			// tables.
			bool isReferencingMultipleTables = columnExpression.IsReferencingMultipleTables(this.mainTableName);

			// The referenced table is fixed once by the outermost qualifying call; nested calls
			// see it already set and keep it.
			if (string.IsNullOrEmpty(this.currentReferencedTable))
			{
				AllTablesFinder tablesFinder = new AllTablesFinder(false, true);
				functionCall.Accept(tablesFinder);
				Set<string> tables = tablesFinder.Tables;
				// A call touching exactly one table uses that table; none or several fall back to
				// the main table.
				string referencedTable = tables.Count == 1 ? tables.First() : this.mainTableName;
				if (this.tableScope.AllowMultipleTablesInColumnExpression && !isReferencingMultipleTables)
				{
					// Inside a multi-table expression the table is pinned only for a known method
					// (or, under the aggregating rule, only for an aggregation method); otherwise
					// it stays unset for the next call down.
					if (this.insideMultipleTablesColumnExpression)
					{
						// Stored on the instance so the registry choice below, and nested calls,
						// can see whether this call is unknown, aggregating or not.
						this.isAggregationMethodOrInside = this.IsAggregationMethod(functionCall.FunctionName, referencedTable);
						bool isKnownMethod = this.isAggregationMethodOrInside.HasValue;
						bool isAggregation = isKnownMethod && this.isAggregationMethodOrInside.Value;
						if (this.settings.AllArgumentsInColumnExpressionReferencingMultipleTablesMustBeAggregating)
						{
							if (isAggregation)
							{
								this.currentReferencedTable = referencedTable;
							}
						}
						else if (isKnownMethod)
						{
							this.currentReferencedTable = referencedTable;
						}
					}
					else
					{
						this.currentReferencedTable = referencedTable;
					}
				}
			}

			List<CalculationType> argumentTypes = new List<CalculationType>(functionCall.Arguments.Count);
			List<TypecheckedColumnExpression> functionArguments = new List<TypecheckedColumnExpression>(functionCall.Arguments.Count);
			foreach (ParsedSelectItem argument in functionCall.Arguments)
			{
				// The second argument widens child scope when this call or an enclosing one spans
				// several tables.
				TypecheckedColumnExpression typecheckedArgument = this.VisitChild<TypecheckedColumnExpression>(argument, isReferencingMultipleTables || this.insideMultipleTablesColumnExpression);
				functionArguments.Add(typecheckedArgument);
				argumentTypes.Add(typecheckedArgument.ReturnType);
			}

			ITypeCheckMethodRegistry methodRegistry;
			if (isReferencingMultipleTables)
			{
				// A call with no arguments never counts as all aggregating, so it fails the rule
				// below.
				bool allAggregatingOrConstant = functionArguments.Count > 0 && functionArguments.All(arg => arg.IsAggregatingOrConstant);
				if (this.settings.AllArgumentsInColumnExpressionReferencingMultipleTablesMustBeAggregating && !allAggregatingOrConstant)
				{
					// An unknown table is reported before the aggregating rule, so a typo in a
					// table name gives the clearer message.
					AllTablesFinder tablesFinder = new AllTablesFinder(false, true);
					functionCall.Accept(tablesFinder);
					foreach (string table in tablesFinder.Tables)
					{
						if (!this.tableScope.Contains(table))
						{
							throw ExceptionHelper.SetUserMessage(
								new ExpressionTypeException(Localization.FormatInvariant("Could not find table '{0}'.", table)),
								Localization.Format(Resources.Expression_CouldNotFindTable, table),
								true);
						}
					}

					throw ExceptionHelper.SetUserMessage(
						new ExpressionTypeException(Localization.FormatInvariant("When referring to multiple tables in function '{0}', all arguments must be aggregating.", functionCall.FunctionName)),
						Localization.Format(Resources.Expression_MultipleTablesAllArgumentsMustBeAggregating, functionCall.FunctionName),
						true);
				}

				// Multi-table calls resolve against the global registry, not any single table's.
				methodRegistry = this.typeCheckContext.GlobalMethodRegistry;
			}
			else if (this.insideMultipleTablesColumnExpression)
			{
				if (!this.isAggregationMethodOrInside.HasValue)
				{
					// An unknown method is still looked up globally when some argument aggregates
					// or all are aggregating or constant; otherwise it is reported as not found
					// here.
					if (functionArguments.Any(arg => arg.IsAggregating) || (functionArguments.Count > 0 && functionArguments.All(arg => arg.IsAggregatingOrConstant)))
					{
						methodRegistry = this.typeCheckContext.GlobalMethodRegistry;
					}
					else
					{
						throw ExceptionHelper.SetUserMessage(
							new ExpressionTypeException(Localization.FormatInvariant("Could not find function: '{0}'", functionCall.FunctionName)),
							Localization.Format(Resources.Expression_CouldNotFindFunction, functionCall.FunctionName),
							true);
					}
				}
				else if (this.settings.AllArgumentsInColumnExpressionReferencingMultipleTablesMustBeAggregating)
				{
					if (this.isAggregationMethodOrInside.Value)
					{
						// Aggregations resolve in the pinned table's registry; non-aggregating
						// known methods resolve globally.
						methodRegistry = this.tableScope.GetMethodRegistry(this.currentReferencedTable);
					}
					else
					{
						methodRegistry = this.typeCheckContext.GlobalMethodRegistry;
					}
				}
				else
				{
					methodRegistry = this.tableScope.GetMethodRegistry(this.currentReferencedTable);
				}
			}
			else
			{
				methodRegistry = this.tableScope.GetMethodRegistry(this.currentReferencedTable);
			}

			List<IDataMethodSignature> allMethods = new List<IDataMethodSignature>();
			IList<IDataMethodSignature> candidateMethods;
			// A name missing from the registry yields an empty candidate list, and the error comes
			// from verification.
			if (methodRegistry.TryGetMethods(functionCall.FunctionName, out candidateMethods))
			{
				foreach (IDataMethodSignature candidateMethod in candidateMethods)
				{
					if (allowedMethodTypes.Contains(candidateMethod.MethodCategory))
					{
						allMethods.Add(candidateMethod);
					}
				}
			}

			this.VerifyCustomOrInternalMethods(methodRegistry, functionCall, allMethods, argumentTypes, functionArguments, isReferencingMultipleTables);
		}

		/// <summary>
		/// Verifies the custom methods first and falls back to the internal methods when none of the custom methods match.
		/// </summary>
		private void VerifyCustomOrInternalMethods(ITypeCheckMethodRegistry methodRegistry, ParsedFunctionCall functionCall, IList<IDataMethodSignature> allMethods, List<CalculationType> argumentTypes, List<TypecheckedColumnExpression> functionArguments, bool isReferencingMultipleTables)
		{
			List<IDataMethodSignature> customMethods = new List<IDataMethodSignature>();
			List<IDataMethodSignature> internalMethods = new List<IDataMethodSignature>(allMethods.Count);
			foreach (IDataMethodSignature method in allMethods)
			{
				// Methods in the "Elteno" namespace count as internal; every other namespace
				// counts as custom and is tried first, so a custom method with the same name
				// shadows the internal one.
				if (method.MethodNamespace.Equals("Elteno"))
				{
					internalMethods.Add(method);
				}
				else
				{
					customMethods.Add(method);
				}
			}

			bool verifyInternalMethods = false;
			try
			{
				// With no custom candidates only the internal list is verified, even when it is
				// empty, so the error comes from VerifyMethods.
				if (customMethods.Count > 0)
				{
					this.VerifyMethods(methodRegistry, functionCall, customMethods, argumentTypes, functionArguments, isReferencingMultipleTables);
				}
				else
				{
					verifyInternalMethods = true;
				}
			}
			catch (ExpressionTypeException)
			{
				// A custom mismatch is rethrown only when there is nothing internal to fall back
				// on; otherwise the custom error is discarded and the internal result or error
				// wins.
				if (internalMethods.Count == 0)
				{
					throw;
				}

				verifyInternalMethods = true;
			}

			if (verifyInternalMethods)
			{
				this.VerifyMethods(methodRegistry, functionCall, internalMethods, argumentTypes, functionArguments, isReferencingMultipleTables);
			}
		}

		private static void ValidateRegistryIsNotStandIn(ITypeCheckMethodRegistry methodRegistry)
		{
			string standInMessage;
			if (!methodRegistry.TryGetStandInMessage(out standInMessage))
			{
				return;
			}

			throw ExceptionHelper.SetUserMessage(new ExpressionTypeException(standInMessage), standInMessage, true);
		}

		private static IList<DataType> GetOrderedCasts()
		{
			// List order matters to callers that try casts in sequence; keep it stable when adding
			// types.
			return new List<DataType>(12)
			{
				DataType.Integer,
				DataType.LongInteger,
				DataType.Real,
				DataType.Currency,
				DataType.String,
				DataType.DateTime,
				DataType.Date,
				DataType.Time,
				DataType.Boolean,
				DataType.Binary,
				DataType.TimeSpan,
				DataType.SingleReal
			};
		}
	}
}
