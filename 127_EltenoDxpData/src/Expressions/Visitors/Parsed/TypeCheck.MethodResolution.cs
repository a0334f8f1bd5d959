using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Data.Hierarchies;
using Elteno.Dxp.Data.Hierarchies.Navigation;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Security;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
	internal sealed partial class TypeCheck : IParsedSqlAstVisitor
	{
		/// <summary>
		/// Selects the overload among <paramref name="allMethods"/> that matches the argument types. Null constant
		/// arguments are retyped to the parameter type, and when no overload matches exactly, arguments are cast
		/// without precision loss, trying the target types in the order of the ordered casts. The resulting
		/// function call is stored as the result.
		/// </summary>
		/// <param name="registry">All registered custom methods.</param>
		/// <param name="functionCall">The <paramref name="functionCall"/> from which we arrived at the call to this
		/// method.</param>
		/// <param name="allMethods">The list of all methods with the same name in the order that they were added to the
		/// registry.</param>
		/// <param name="argumentTypes">The types of the arguments given to the method. The order of the types is the
		/// same as the order in the columnExpression list. This may have been modified.</param>
		/// <param name="functionArguments">The type checked arguments of the method. They may have been modified.
		/// Has same length as argumentTypes.</param>
		/// <param name="isReferencingMultipleTables">True for columns that are referencing multiple tables, false otherwise</param>
		[SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "3#", Justification = "Internal method.")]
		[SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "2#", Justification = "Internal method.")]
		[SuppressMessage("Microsoft.Design", "MSInternal:DoNotUseOutKeyword", MessageId = "2", Justification = "Internal method.")]
		[SuppressMessage("Microsoft.Usage", "CA2208:InstantiateArgumentExceptionsCorrectly", MessageId = "5#", Justification = "Internal code.")]
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "This function should be split up into many smaller methods in the future.")]
		private void VerifyMethods(ITypeCheckMethodRegistry registry, ParsedFunctionCall functionCall, IList<IDataMethodSignature> allMethods, List<CalculationType> argumentTypes, List<TypecheckedColumnExpression> functionArguments, bool isReferencingMultipleTables)
		{
			// No method with this name exists in the requested categories.
			if (allMethods.Count == 0)
			{
				ValidateRegistryIsNotStandIn(registry);
				throw CreateMethodNotFoundException(functionCall);
			}

			int columnExpressionListCount = functionCall.Arguments.Count;

			//All methods that fit either aggregation, column or navigation calculations.
			List<Pair<IList<CalculationType>, IDataMethodSignature>> methodsWithAdaptedArgumentLists = new List<Pair<IList<CalculationType>, IDataMethodSignature>>();

			//Adapt the argument lists to simplify the subsequent counting (if the argument list had been empty,
			//counting would have been much more complicated - now the method always consider an empty
			//argument list for a method to have the same number of elements as arguments given to the method call).
			foreach (IDataMethodSignature method in allMethods)
			{
				IList<CalculationType> currentMethodArgs = method.ArgumentTypes;
				// After adapting, overloads whose parameter count still differs from the number of
				// call arguments are dropped.
				currentMethodArgs = AdaptToArguments(currentMethodArgs, columnExpressionListCount);
				if (currentMethodArgs.Count == columnExpressionListCount)
				{
					Pair<IList<CalculationType>, IDataMethodSignature> methodWithAdaptedArgumentList = new Pair<IList<CalculationType>, IDataMethodSignature>(currentMethodArgs, method);
					methodsWithAdaptedArgumentLists.Add(methodWithAdaptedArgumentList);
				}
			}

			// The name exists, but no overload takes this number of arguments.
			if (methodsWithAdaptedArgumentLists.Count == 0)
			{
				throw CreateInvalidTypeException(functionCall);
			}

			IDataMethodSignature usedMethod = null;

			List<Pair<IList<CalculationType>, IDataMethodSignature>> matchingMethodsWithoutCasting = new List<Pair<IList<CalculationType>, IDataMethodSignature>>();
			// This list runs parallel to matchingMethodsWithoutCasting. Entry k holds the retyped
			// nulls for candidate k, keyed by argument index.
			List<Dictionary<int, TypeCheckedNullConstant>> modifiedArgumentsInsideOneList = new List<Dictionary<int, TypeCheckedNullConstant>>();

			//Set-up for iteration
			foreach (Pair<IList<CalculationType>, IDataMethodSignature> currentMethodWithAdaptedArgumentList in methodsWithAdaptedArgumentLists)
			{
				IList<CalculationType> argumentTypesList = currentMethodWithAdaptedArgumentList.First;

				bool exactMatch = true;
				// remove marks the overload as a candidate for the casting pass. It stays true
				// unless a mismatch is found that is neither a null constant nor a difference
				// between two column types.
				bool remove = true;

				// Null constants are retyped per overload, because each overload may expect a
				// different parameter type at the same index.
				Dictionary<int, TypeCheckedNullConstant> replacedNullsInCurrentArgumentList = new Dictionary<int, TypeCheckedNullConstant>();

				//Check if we have an exact or almost exact (mismatching nulls, which should be considered never wrong in any case) look-up
				for (int i = 0; i < argumentTypesList.Count; i++)
				{
					CalculationType methodType = argumentTypesList[i];
					CalculationType expressionType = argumentTypes[i];

					bool methodTypeIsIndexingSet = methodType.ObjectType == CalculationObjectType.Column;
					bool expressionTypeIsIndexingSet = expressionType.ObjectType == CalculationObjectType.Column;

					// A column parameter with an undefined data type accepts any column argument.
					// A non-column argument in that slot rejects the overload both as an exact
					// match and as a cast candidate.
					if (methodTypeIsIndexingSet && methodType.DataType == DataType.Undefined)
					{
						if (expressionTypeIsIndexingSet)
						{
							continue;
						}
						else
						{
							exactMatch = false;
							remove = false;
							break;
						}
					}

					if (!methodType.Equals(expressionType))
					{
						TypeCheckedNullConstant nullConstant = functionArguments[i] as TypeCheckedNullConstant;
						if (nullConstant != null)
						{
							//Safe to handle parameter, replace it as soon as possible
							replacedNullsInCurrentArgumentList.Add(i, new TypeCheckedNullConstant(
								nullConstant.Parsed,
								nullConstant.Alias,
								methodType,
								ImmutableDataColumnProperties.Create(methodType.DataType),
								nullConstant.MetaDataId,
								CombineWithPreprocessorProperties(ColumnOrigin.InvalidConstant(methodType.DataType))));
						}
						else
						{
							exactMatch = false;
							// Two column types that differ still leave the overload as a cast
							// candidate. Any other non-null mismatch drops it at once.
							if (!(expressionTypeIsIndexingSet && methodTypeIsIndexingSet))
							{
								remove = false;
								break;
							}
						}
					}
				}

				if (remove)
				{
					matchingMethodsWithoutCasting.Add(currentMethodWithAdaptedArgumentList);
					modifiedArgumentsInsideOneList.Add(replacedNullsInCurrentArgumentList);
				}

				// Retyped nulls are written into the shared argument lists only for the overload
				// chosen as an exact match. For every other candidate they stay in its dictionary
				// so that a cast round can apply them later.
				if (exactMatch)
				{
					foreach (var kvp in replacedNullsInCurrentArgumentList)
					{
						functionArguments[kvp.Key] = kvp.Value;
						argumentTypes[kvp.Key] = kvp.Value.ReturnType;
					}

					usedMethod = currentMethodWithAdaptedArgumentList.Second;
					break;
				}
			}

			// No exact or null-only match was found, so lossless casts are tried.
			if (usedMethod == null)
			{
				Set<DataType> castTypes = new Set<DataType>();

				bool breakOut = false;
				// Target types are admitted one at a time in the order of orderedCasts. An
				// overload that needs only early types therefore wins over one that needs later
				// types, even if the latter was registered first. Within one round, registry order
				// decides.
				foreach (DataType targetCastType in orderedCasts)
				{
					if (breakOut) break;

					castTypes.Add(targetCastType);

					int methodListIndex = -1;
					foreach (Pair<IList<CalculationType>, IDataMethodSignature> currentMethodWithAdaptedArgumentList in matchingMethodsWithoutCasting)
					{
						methodListIndex++;

						IList<CalculationType> argumentTypesList = currentMethodWithAdaptedArgumentList.First;

						bool tryToUseMethodList = true;
						for (int i = 0; i < argumentTypesList.Count; i++)
						{
							CalculationType methodType = argumentTypesList[i];
							CalculationType expressionType = argumentTypes[i];

							// Arguments that already have a retyped null for this overload count
							// as matching here. They are swapped in below rather than cast.
							if (!modifiedArgumentsInsideOneList[methodListIndex].ContainsKey(i) && !methodType.Equals(expressionType))
							{
								DataType targetType = methodType.DataType;

								if (targetType != DataType.Undefined)
								{
									//If mismatching types can't be cast safely, method should be removed
									if (!expressionType.DataType.CastsWithoutPrecisionLossExceptSelf.Contains(targetType))
									{
										tryToUseMethodList = false;
										break;
									}

									// A target type not yet admitted rejects the overload only for
									// this round. It can still be chosen in a later round, once
									// its type is in castTypes.
									if (!castTypes.Contains(targetType))
									{
										tryToUseMethodList = false;
										break;
									}
								}
							}
						}

						if (tryToUseMethodList)
						{
							for (int i = 0; i < argumentTypesList.Count; i++)
							{
								CalculationType methodType = argumentTypesList[i];
								CalculationType expressionType = argumentTypes[i];

								if (!methodType.Equals(expressionType))
								{
									DataType targetType = methodType.DataType;

									// An undefined target leaves the argument unchanged, which
									// matches the column wildcard in the exact pass.
									if (targetType != DataType.Undefined)
									{
										if (modifiedArgumentsInsideOneList[methodListIndex].TryGetValue(i, out var nullConstant))
										{
											functionArguments[i] = nullConstant;
										}
										else
										{
											ParsedCast parsedCast = new ParsedCast(functionArguments[i].Parsed, targetType, null, null, null);
											// The cast is type checked as a child so that it gets
											// its own typed node and return type. The multiple
											// tables flag is carried into the child.
											functionArguments[i] = VisitChild<TypecheckedCast>(parsedCast, isReferencingMultipleTables || insideMultipleTablesColumnExpression);
										}
									}
								}
							}

							usedMethod = currentMethodWithAdaptedArgumentList.Second;
							breakOut = true;
							break;
						}
					}
				}
			}

			if (usedMethod == null)
			{
				throw CreateInvalidTypeException(functionCall);
			}
			else
			{
				// Extra checks from additionalMethodTypeChecking run only for methods in the
				// "Elteno" namespace, and only after the overload is fixed.
				if (usedMethod.MethodNamespace.Equals("Elteno"))
				{
					Action<ParsedFunctionCall> specialTypeChecker;
					if (additionalMethodTypeChecking.TryGetValue(functionCall.FunctionName, out specialTypeChecker))
					{
						specialTypeChecker.Invoke(functionCall);
					}
				}

				//This check can only show valid for custom methods
				if (functionCall.Distinct && !usedMethod.SupportsDistinct)
				{
					var exception = new ExpressionTypeException(Localization.FormatInvariant("The {0} method does not support the DISTINCT keyword.", functionCall.FunctionName));
					exception.SetUserMessage(Localization.Format(Properties.Resources.Expression_MethodDoesNotSupportDistinct, functionCall.FunctionName), true);
					throw exception;
				}

				bool isAggregating = false;
				foreach (TypecheckedColumnExpression arg in functionArguments)
				{
					if (arg.IsAggregating)
					{
						isAggregating = true;
						break;
					}
				}

				// isConstantValue starts out true when any argument aggregates. For aggregation
				// methods it is forced true below.
				bool isConstantValue = isAggregating;
				// All returns true for an empty list, so the count test makes an argumentless call
				// aggregating-or-constant only when the method itself is constant.
				bool isAggregatingOrConstant = usedMethod.IsConstant || (functionArguments.Count > 0 && functionArguments.All(arg => arg.IsAggregatingOrConstant));

				if (usedMethod.MethodCategory == DataMethodCategory.AggregationMethod)
				{
					isAggregatingOrConstant = true;
					isConstantValue = true;

					// An aggregating argument inside an aggregation method is a nested
					// aggregation. It is allowed only when the registry supports nested
					// aggregations.
					if (isAggregating && !registry.SupportsNestedAggregations)
					{
						throw ExpressionTypeException.NestedAggregationMethods();
					}
				}

				var preProcessedOverExpressions = new ImmutableListBuilder<TypecheckedColumnExpression>();

				if (functionCall.OverExpressions.Count > 0)
				{
					if (usedMethod.MethodCategory != DataMethodCategory.AggregationMethod)
					{
						//This check is made at search, so it should never be true
						var invalidExpression = new ExpressionTypeException(
							string.Format(CultureInfo.InvariantCulture,
							"Over expression with no aggregation method: {0}.", functionCall.FunctionName));
						invalidExpression.SetUserMessage(Properties.Resources.Expression_OverExpressionWithNoAggregationMethod, true);
						throw invalidExpression;
					}

					if (settings.TypeCheckOverExpressions)
					{
						// A single function call in OVER goes through the navigation check.
						// Several expressions, or one that is not a call, are type checked as
						// plain column expressions.
						if (functionCall.OverExpressions.Count > 1 || !(functionCall.OverExpressions[0] is ParsedFunctionCall))
						{
							foreach (ParsedSelectItem overExpression in functionCall.OverExpressions)
							{
								preProcessedOverExpressions.Add(VisitChild<TypecheckedColumnExpression>(overExpression));
							}
						}
						else
						{
							preProcessedOverExpressions.Add(
								TypeCheckNavigationFunctionCall((ParsedFunctionCall) functionCall.OverExpressions[0]));
						}
					}
				}

				// The metadata id is left empty here and filled in later.
				result = new TypecheckedFunctionCall(
					functionCall,
					new ImmutableList<TypecheckedColumnExpression>(functionArguments),
					preProcessedOverExpressions.Build(),
					VisitChild<TypecheckedAlias>(functionCall.Alias),
					new DataMethodInformation(usedMethod),
					usedMethod as DataMethod,
					usedMethod.ResultType.CalculationType,
					isConstantValue,
					isAggregatingOrConstant,
					new CxxMetaDataId(), // Initially empty. To be properly filled after managed code verification
					preprocessorPropertiesColumnOrigin);
			}
		}

		/// <summary>
		/// Type checks the arguments of an aggregation or column method call and selects the matching method.
		/// </summary>
		/// <param name="functionCall">The function call to type check</param>
		private void TypeCheckFunctionCall(ParsedFunctionCall functionCall)
		{
			//Search for methods
			Set<DataMethodCategory> methodCategories = new Set<DataMethodCategory>();
			methodCategories.Add(DataMethodCategory.AggregationMethod);
			methodCategories.Add(DataMethodCategory.ColumnMethod);

			List<CalculationType> argumentTypes = new List<CalculationType>(functionCall.Arguments.Count);
			List<TypecheckedColumnExpression> functionArguments = new List<TypecheckedColumnExpression>(functionCall.Arguments.Count);

			//Typecheck the arguments to the method
			foreach (ParsedSelectItem argumentSyntax in functionCall.Arguments)
			{
				TypecheckedColumnExpression argumentContent = VisitChild<TypecheckedColumnExpression>(argumentSyntax);
				functionArguments.Add(argumentContent);
				argumentTypes.Add(argumentContent.ReturnType);
			}

			ITypeCheckMethodRegistry selectedRegistry;
			var allMethods = GetAllMethods(functionCall.FunctionName, methodCategories, out selectedRegistry);
			VerifyCustomOrInternalMethods(selectedRegistry, functionCall, allMethods, argumentTypes, functionArguments, false);
		}

		private IList<IDataMethodSignature> GetAllMethods(string functionName, Set<DataMethodCategory> methodCategories, out ITypeCheckMethodRegistry methodRegistry)
		{
			if (!tableScope.AllowMultipleMethodRegistries)
			{
				methodRegistry = tableScope.GetSingleMethodRegistryOrThrow();
			}
			else
			{
				methodRegistry = tableScope.GetMethodRegistry(mainTableName);
			}

			var allMethods = new List<IDataMethodSignature>();
			IList<IDataMethodSignature> registeredMethods;
			if (methodRegistry.TryGetMethods(functionName, out registeredMethods))
			{
				allMethods.Capacity = registeredMethods.Count;
				foreach (IDataMethodSignature registeredMethod in registeredMethods)
				{
					if (methodCategories.Contains(registeredMethod.MethodCategory))
					{
						allMethods.Add(registeredMethod);
					}
				}
			}

			return allMethods;
		}

		/// <summary>
		/// Typechecks function calls in order to handle expressions like: "Parent([ParentColumn], [ChildColumn])".
		/// In addition to that, we need to handle nested function-calls: "Parent(Ancestor([ParentColumn],[Id],'Year'), [ChildColumn])".
		/// </summary>
		/// <exception cref="ExpressionTypeException">Thrown when the method registry can't provide a matching navigationmethod.</exception>
		[ExcludeFromCodeCoverage]
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "This function should definitely be split up into several smaller functions in the future!")]
		private TypecheckedColumnExpression TypeCheckNavigationFunctionCall(ParsedFunctionCall fc)
		{
			//The special navigation methods has different logic than the general one (they don't use IsConstant). We must start with these
			//or we will end up calling the general method, which will fail.
			Action<TypeCheck, ParsedFunctionCall> specialTypeChecker;
			// Special navigation checkers run before the general lookup. They do not use
			// IsConstant, so the general path would reject these calls.
			if (specialTypeCheckers.TryGetValue(fc.FunctionName, out specialTypeChecker))
			{
				// Of the special checkers, only these two names are accepted inside a navigation
				// expression. Every other name in the table is rejected.
				if(fc.FunctionName != "Hierarchy550BC684" && fc.FunctionName != "ThenExpressionHierarchy550BC684")
				{
					throw CreateInvalidTypeException(fc);
				}

				specialTypeChecker(this, fc);

				// The special checker stores its node in result, and that node is returned as is.
				return (TypecheckedColumnExpression) result;
			}

			List<CalculationType> argumentTypes = new List<CalculationType>(fc.Arguments.Count);
			ImmutableListBuilder<TypecheckedColumnExpression> typeCheckedArguments = new ImmutableListBuilder<TypecheckedColumnExpression>(fc.Arguments.Count);

			foreach (ParsedSelectItem argumentSyntax in fc.Arguments)
			{
				ParsedFunctionCall navigationFunctionCall = argumentSyntax as ParsedFunctionCall;
				// Nested function calls are checked as navigation calls in turn, for example an
				// Ancestor call inside Parent.
				TypecheckedColumnExpression argumentContent = navigationFunctionCall != null ? TypeCheckNavigationFunctionCall(navigationFunctionCall) : VisitChild<TypecheckedColumnExpression>(argumentSyntax);
				typeCheckedArguments.Add(argumentContent);
				argumentTypes.Add(argumentContent.ReturnType);
			}

			//Do some additional verification on some cases that has been specialized and can be checked at parsing time
			if (fc.FunctionName.Equals("LastPeriods", StringComparison.OrdinalIgnoreCase))
			{
				if (fc.Arguments.Count != 2)
				{
					throw CreateInvalidTypeException(fc);
				}
				// LastPeriods takes exactly two arguments, and the first must be an integer
				// literal of zero or more.
				ParsedConstant<int> integerArgument = fc.Arguments[0] as ParsedConstant<int>;
				if (integerArgument == null || integerArgument.Value < 0)
				{
					throw CreateInvalidTypeException(fc);
				}
			}
			else if (fc.FunctionName.Equals("NavigatePeriod", StringComparison.OrdinalIgnoreCase))
			{
				if (fc.Arguments.Count != 4)
				{
					throw CreateInvalidTypeException(fc);
				}
				// NavigatePeriod takes four arguments, and the last three must be integer
				// literals.
				if (!(fc.Arguments[1] is ParsedConstant<int>) || !(fc.Arguments[2] is ParsedConstant<int>) || !(fc.Arguments[3] is ParsedConstant<int>))
				{
					throw CreateInvalidTypeException(fc);
				}
			}
			else if (fc.FunctionName.Equals("Previous", StringComparison.OrdinalIgnoreCase)
				|| fc.FunctionName.Equals("Next", StringComparison.OrdinalIgnoreCase)
				|| fc.FunctionName.Equals("PreviousPeriod", StringComparison.OrdinalIgnoreCase)
				|| fc.FunctionName.Equals("NextPeriod", StringComparison.OrdinalIgnoreCase))
			{
				// The one-argument form has no step count to check. With two arguments, the step
				// count is bounded inclusively by plus or minus OptionalArgMaxSteps.
				if (fc.Arguments.Count == 2)
				{
					ParsedConstant<int> integerArgument = fc.Arguments[1] as ParsedConstant<int>;
					if (integerArgument == null || integerArgument.Value < -NavigationMethodBase.OptionalArgMaxSteps || integerArgument.Value > NavigationMethodBase.OptionalArgMaxSteps)
					{
						throw CreateInvalidTypeException(fc);
					}
				}
			}
			if (!fc.FunctionName.Equals("Intersect", StringComparison.OrdinalIgnoreCase)) //Special rules for Intersect is handled at search
			{
				// Every navigation method except Intersect must have exactly one non-constant
				// argument.
				if (fc.Arguments.Count(a => !a.IsConstant) != 1)
				{
					throw CreateInvalidTypeException(fc);
				}
			}

			Set<DataMethodCategory> methodCategories = new Set<DataMethodCategory>();
			methodCategories.Add(DataMethodCategory.NavigationMethod);
			ITypeCheckMethodRegistry selectedRegistry;
			if (GetAllMethods(fc.FunctionName, methodCategories, out selectedRegistry).Count == 0)
			{
				throw CreateMethodNotFoundException(fc);
			}

			CalculationType returnType = null;
			// returnType is filled in by the registry for the overload found.
			IDataMethodSignature usedMethod = TryToFindMethod(selectedRegistry, fc.FunctionName, argumentTypes, methodCategories, ref returnType);

			if (usedMethod == null)
			{
				throw CreateInvalidTypeException(fc);
			}

			ImmutableListBuilder<TypecheckedColumnExpression> typeCheckedOverExpressions = new ImmutableListBuilder<TypecheckedColumnExpression>(fc.OverExpressions.Count);
			foreach (ParsedSelectItem overExpression in fc.OverExpressions)
			{
				typeCheckedOverExpressions.Add(VisitChild<TypecheckedColumnExpression>(overExpression));
			}

			return new TypecheckedFunctionCall(
				fc,
				typeCheckedArguments.Build(),
				typeCheckedOverExpressions.Build(),
				VisitChild<TypecheckedAlias>(fc.Alias),
				new DataMethodInformation(usedMethod),
				usedMethod as DataMethod,
				returnType,
				false,
				false,
				new CxxMetaDataId(), // Initially empty. To be properly filled after managed code verification
				preprocessorPropertiesColumnOrigin);
		}

		[ExcludeFromCodeCoverage]
		private static IDataMethodSignature TryToFindMethod(ITypeCheckMethodRegistry methodRegistry, string functionName, List<CalculationType> argumentTypes, Set<DataMethodCategory> methodCategories, ref CalculationType returnType)
		{
			IDataMethodSignature result = null;
			// Categories are tried in set order, and the first category that yields a method wins.
			foreach (DataMethodCategory methodCategory in methodCategories)
			{
				result = methodRegistry.FindMethod(functionName, argumentTypes, methodCategory, ref returnType);
				if (result != null)
				{
					break;
				}
			}
			return result;
		}

		[SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", Justification = "Fix later.")]
		T VisitChild<T>(ParsedSqlAst child) where T : TypecheckedSqlAst
		{
			return VisitChild<T>(child, tableScope);
		}

		T VisitChild<T>(ParsedSqlAst child, bool insideMultipleTablesColumnExpression) where T : TypecheckedSqlAst
		{
			// A null child gives a null result instead of an exception.
			if (child == null)
			{
				//In some cases, this is perfectly valid input. This also makes it easier to write a visitor,
				//because it is easy to specify that the visitor should ignore child if it is empty.
				return null;
			}

			// Each child gets a new checker that is linked to this one, so no result state is
			// shared with the parent.
			TypeCheck typeChecker = new TypeCheck(this, tableScope, insideMultipleTablesColumnExpression);

			child.Accept(typeChecker);
			return (T) typeChecker.Result;
		}

		T VisitChild<T>(ParsedSqlAst child, QualifiedTypeCheckContext context) where T : TypecheckedSqlAst
		{
			if (child == null)
			{
				//In some cases, this is perfectly valid input. This also makes it easier to write a visitor,
				//because it is easy to specify that the visitor should ignore child if it is empty.
				return null;
			}

			// The scope is built from typeCheckContext and does not depend on the context
			// argument.
			TableScope scope = TableScope.FromTypeCheckContext(typeCheckContext, settings.AllowMultipleTablesInColumnExpression);
			TypeCheck typeChecker = new TypeCheck(this, context, scope);

			child.Accept(typeChecker);
			return (T) typeChecker.Result;
		}

		T VisitChild<T>(ParsedSqlAst child, TableScope scope) where T : TypecheckedSqlAst
		{
			if (child == null)
			{
				//In some cases, this is perfectly valid input. This also makes it easier to write a visitor,
				//because it is easy to specify that the visitor should ignore child if it is empty.
				return null;
			}

			TypeCheck typeChecker = new TypeCheck(this, scope, insideMultipleTablesColumnExpression);

			child.Accept(typeChecker);
			return (T) typeChecker.Result;
		}

		T VisitChild<T>(ParsedSelectItem child) where T : TypecheckedColumnExpression
		{
			if (child == null)
			{
				//In some cases, this is perfectly valid input. This also makes it easier to write a visitor,
				//because it is easy to specify that the visitor should ignore child if it is empty.
				return null;
			}

			TypeCheck typeChecker = new TypeCheck(this, tableScope, insideMultipleTablesColumnExpression);
			child.Accept(typeChecker);
			T valueToReturn = (T) typeChecker.Result;
			// Every checked column expression must end up with a defined data type. An undefined
			// type here is an error.
			if (valueToReturn.ReturnType.DataType == DataType.Undefined)
			{
				throw new ExpressionTypeException("After type checking all column expressions should have well defined datatypes.");
			}
			return valueToReturn;
		}

		T VisitChildWithUnconstrainedScope<T>(ParsedSqlAst child) where T : TypecheckedSqlAst
		{
			// The scope comes from the full type check context, not from the current table scope.
			TableScope unconstrainedScope = TableScope.FromTypeCheckContext(typeCheckContext, settings.AllowMultipleTablesInColumnExpression);

			return VisitChild<T>(child, unconstrainedScope);
		}

		public void Visit(ParsedCreateViewExpression createViewExpression)
		{
			result = new TypeCheckedCreateViewExpression(createViewExpression, VisitChild<TypecheckedSelectStatement>(createViewExpression.Query));
		}
	}
}
