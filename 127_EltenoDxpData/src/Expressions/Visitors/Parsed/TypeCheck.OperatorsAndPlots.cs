/*
 * Typechecks tuple comparisons, post-aggregation chains, hierarchies, plot expressions,
 * cross-table items and operators, storing each typechecked node in the visitor's result field.
 * Operators and null checks are rewritten as parsed function calls named by their symbol,
 * typechecked through VisitChild, and then repackaged with the resolved implementation method,
 * alias, return type and metadata id. Tuple comparisons settle column types in three passes over
 * the left side and the right-hand tuples, inserting casts with AddCast. Each THEN step of a
 * post-aggregating expression is checked by its own nested TypeCheck, which receives the type and
 * origin produced by the previous step. Case and when nodes must be gone before this visitor runs,
 * and reaching them throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Computations;

using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Data.Expressions.SyntaxTree;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
	/// <summary>
	/// A visitor for typechecking parsed expression. 
	/// 
	/// The result from accepting this visitor is a <see cref="TypecheckedSqlAst"/> tree with type information.
	/// </summary>
	internal sealed partial class TypeCheck : IParsedSqlAstVisitor
	{
		#region Public Interface

		/// <summary>
		/// Works in three passes. First, the first right-hand tuple is typed, and a NULL in it is
		/// cast to the type of the same column in the first later tuple that is not NULL. Second,
		/// each left element is compared with that column's type. If the types differ and the right
		/// type has no lossless cast to the left one, the left element is cast up when it can be,
		/// or the comparison is rejected. Third, every right tuple, including the first, is visited
		/// again and cast to the left-side types.
		/// </summary>
		public void Visit(ParsedTuplesComparison comparison)
        {
            // First visit all the children which are used for type checking first
            var lhsExpressions = new ImmutableListBuilder<TypecheckedColumnExpression>(comparison.Lhs.Count);
            var lhsTypes = new List<DataType>(comparison.Lhs.Count);

            var firstRhsExpressions = new ImmutableListBuilder<TypecheckedColumnExpression>(comparison.Rhs[0].Count);
            var firstRhsTypes = new List<DataType>(comparison.Rhs[0].Count);

            // Column position within the first right-hand tuple, used to pick the same column from
            // later tuples.
            int rhsIndex = 0;
            foreach (var rhs in comparison.Rhs[0])
            {
                TypecheckedColumnExpression rhsExpression = VisitChild<TypecheckedColumnExpression>(rhs);
                if (rhsExpression is TypeCheckedNullConstant)
                {
                    // We need to do this to find the most specific we can find from the other tuples on the right hand side
                    for (int lhsIndex = 1; lhsIndex < comparison.Rhs.Count; lhsIndex++)
                    {
                        // Despite its name, lhsIndex walks the later right-hand tuples starting at
                        // the second one, taking the element in the current column.
                        var other = comparison.Rhs[lhsIndex][rhsIndex];
                        if (other is ParsedNullConstant)
                        {
                            continue;
                        }

                        var otherTypechecked = VisitChild<TypecheckedColumnExpression>(other);
                        // Only the first typed element found decides the cast, hence the break. If
                        // every later tuple is NULL in this column, the NULL stays uncast here and
                        // receives the left type in the third pass.
                        rhsExpression = AddCast(rhsExpression, otherTypechecked.ReturnType.DataType);
                        break;
                    }
                }
                firstRhsExpressions.Add(rhsExpression);
                firstRhsTypes.Add(rhsExpression.ReturnType.DataType);
                rhsIndex++;
            }

            var typecheckedRhs = firstRhsExpressions.Build();

            int index = 0;
            foreach (var parsedLhs in comparison.Lhs)
            {
                // Despite its name, this local holds the typechecked left-hand element. The
                // indexing below assumes the first right tuple has at least as many elements as
                // the left side.
                TypecheckedColumnExpression rhs = VisitChild<TypecheckedColumnExpression>(parsedLhs);
                DataType otherType = rhs.ReturnType.DataType;
                DataType firstType = firstRhsTypes[index];
                // No change is needed when both types are the same instance, when the right type
                // casts losslessly to the left type, or when the right element is a NULL that
                // could not be typed.
                if (!Object.ReferenceEquals(otherType, firstType) && !firstType.CastsWithoutPrecisionLossExceptSelf.Contains(otherType) &&
                    !(typecheckedRhs[index] is TypeCheckedNullConstant))
                {
                    // With left type A and right type B, where A lists B among its lossless casts,
                    // the left element is cast to B and B is recorded as the column type.
                    if (otherType.CastsWithoutPrecisionLossExceptSelf.Contains(firstType))
                    {
                        rhs = AddCast(rhs, firstType);
                        otherType = firstType;
                    }
                    else
                    {
                        throw new ExpressionTypeException(Localization.FormatInvariant("Datatypes {0} and {1} in tuple comparison does not match", firstType.Name, otherType.Name));    
                    }
                    
                }
                lhsExpressions.Add(rhs);
                lhsTypes.Add(otherType);
                index++;
            }

            var typecheckedlhs = lhsExpressions.Build();

            // Visit the rest of the rhs using the types from the first rhs
            var restRhsExpressions = new ImmutableListBuilder<ImmutableList<TypecheckedColumnExpression>>(comparison.Rhs.Count);
            // The first tuple is visited a second time here, so the built list holds every right
            // tuple with its final casts.
            foreach (var parsedRhs in comparison.Rhs)
            {
                var rhsExpressions = new ImmutableListBuilder<TypecheckedColumnExpression>(parsedRhs.Count);
                int innerIndex = 0;
                foreach (var expression in parsedRhs)
                {
                    TypecheckedColumnExpression rhsExpression = VisitChild<TypecheckedColumnExpression>(expression);
                    
                    // lhsTypes already reflects any widening from the second pass, so it is the
                    // target type for every right tuple.
                    DataType type = lhsTypes[innerIndex];
                    DataType rhsExpressionType = rhsExpression.ReturnType.DataType;
                    if (rhsExpression is TypeCheckedNullConstant)
                    {
                        // A NULL takes the column's left type regardless of what the first tuple
                        // held.
                        rhsExpression = AddCast(rhsExpression, type);
                    }
                    else
                    {
                        // Later tuples must match the first tuple's type by reference, with no
                        // widening. For a first-tuple NULL that was cast in the first pass,
                        // firstRhsTypes holds the cast type.
                        if (!Object.ReferenceEquals(rhsExpressionType, firstRhsTypes[innerIndex]))
                        {
                            throw
                                new ExpressionTypeException(
                                    Localization.FormatInvariant("First tuple datatype {0} mismatch later tuple datatype {1}. All the tuples on the right hand side in a tuple comparison need to have the same datatype.",
                                                                 firstRhsTypes[innerIndex].Name, 
                                                                 rhsExpressionType.Name));
                        }
                        // After the exact match above, the element is cast only when the left side
                        // has a different type.
                        if (!Object.ReferenceEquals(rhsExpressionType, type))
                        {
                            rhsExpression = AddCast(rhsExpression, type);
                        }
                    }
                    innerIndex++;
                    rhsExpressions.Add(rhsExpression);
                }
                restRhsExpressions.Add(rhsExpressions.Build());
            }

            // Create the typecheck instance
            result = new TypeCheckedTuplesComparison(comparison, typecheckedlhs, restRhsExpressions.Build(),
                VisitChild<TypecheckedAlias>(comparison.Alias), new CxxMetaDataId());
        }

        /// <summary>
        /// No child typechecking takes place. The node is wrapped with its alias, a false flag and
        /// a fresh metadata id.
        /// </summary>
        public void Visit(ParsedLowLevelColumnExpression lowLevelExpression)
        {
            result = new TypecheckedLowLevelColumnExpression(lowLevelExpression,
                                                             VisitChild<TypecheckedAlias>(lowLevelExpression.Alias),
                                                             false, new CxxMetaDataId());
	    }

	    /// <summary>
	    /// The optional inner expression supplies the starting type and origin. Each THEN
	    /// expression is then checked in order, and each one's result type and origin become the
	    /// input for the next. For example, with an Integer input and two THEN steps, the first
	    /// sees Integer and the second sees whatever type the first returned.
	    /// </summary>
	    public void Visit(ParsedPostAggregatingExpression postAggregatingExpression)
	    {
            TypecheckedColumnExpression childExpression = null;
            DataType aggregatedColumType = null;
            ColumnOrigin aggregatedColumOrigin = null;
	        // Without an inner expression, the first THEN step gets a context built from a null
	        // type and a null origin.
	        if (postAggregatingExpression.Expression != null)
	        {
	            childExpression = VisitChild<TypecheckedColumnExpression>(postAggregatingExpression.Expression);
                aggregatedColumType = childExpression.ReturnType.DataType;
                aggregatedColumOrigin = childExpression.ColumnOrigin;
	        }

	        // Up to 30 THEN expressions are accepted, and a 31st is rejected with a user-facing
	        // message.
	        if (postAggregatingExpression.PostAggregationExpressions.Count > 30)
	        {
	            throw ExceptionHelper.SetUserMessage(
	                new ExpressionTypeException("Too many THEN expressions."),
	                Resources.Expression_TooComplex);
	        }

            var builder = new ImmutableListBuilder<TypecheckedColumnExpression>(new TypecheckedColumnExpression[]{});

	        foreach (var postAggregationExpression in postAggregatingExpression.PostAggregationExpressions)
	        {
                // Names in the THEN expression are qualified with this fixed prefix. The same
                // literal is handed to the nested TypeCheck below.
                var qualifyAggregationExpression = new QualifyNamesVisitor("PostAgg{2CA662FF-5314-477B-8FC0-C6C0728C90CF}");
	            postAggregationExpression.Accept(qualifyAggregationExpression);

	            var qualifiedPostAggregationExpression = qualifyAggregationExpression.Result;
                // The context is rebuilt on each iteration, because the aggregated type and origin
                // change after every step.
                var postAggregationTypeCheckContext = typeCheckContext.CreatePostAggregationTypeCheckContext(aggregatedColumType, aggregatedColumOrigin);

	            var postAggregationTableScope = TableScope.FromTypeCheckContext(postAggregationTypeCheckContext, settings.AllowMultipleTablesInColumnExpression);

                // A separate checker is used per step so that names resolve against the
                // post-aggregation scope and not against the outer table scope.
                var postAggregationTypeChecker = new TypeCheck(postAggregationTypeCheckContext, postAggregationTableScope, settings, "PostAgg{2CA662FF-5314-477B-8FC0-C6C0728C90CF}", preprocessorPropertiesColumnOrigin);

	            qualifiedPostAggregationExpression.Accept(postAggregationTypeChecker);

                var visitedPostAggregationExpression = postAggregationTypeChecker.Result;

	            builder.Add( (TypecheckedColumnExpression) visitedPostAggregationExpression );

                // Carries this step's output type and origin forward to the next step.
                aggregatedColumType = ((TypecheckedColumnExpression) visitedPostAggregationExpression).ReturnType.DataType;
                aggregatedColumOrigin = ((TypecheckedColumnExpression)visitedPostAggregationExpression).ColumnOrigin;
	        }

	        result = new TypecheckedPostAggregatingExpression(postAggregatingExpression,
	                                                          childExpression,
	                                                          builder.Build(),
	                                                          VisitChild<TypecheckedAlias>(
	                                                              postAggregatingExpression.Alias));
	    }

	    /// <summary>
	    /// Each level is named by its implicit alias, or by its text when it has none. Duplicate
	    /// names are rejected before that level is typechecked, and each level must typecheck to a
	    /// simple datatype.
	    /// </summary>
	    public void Visit(ParsedHierarchyStatement hierarchy)
		{
			var levels = new ImmutableListBuilder<TypecheckedColumnExpression>(hierarchy.Levels.Count);
			var usedNames = new Set<string>();
			foreach (var statement in hierarchy.Levels)
			{
				var name = !String.IsNullOrEmpty(statement.ImplicitAlias) ? statement.ImplicitAlias : statement.ToString();
				// Names are compared as stored in the set. Two unaliased levels with identical
				// text produce the same name and trigger this error.
				if (usedNames.Contains(name))
				{
					throw new ExpressionException(Localization.FormatInvariant("Expression contains several levels with the '{0}' name.", name));
				}
				usedNames.Add(name);
				var visitedStatement = VisitChild<TypecheckedColumnExpression>(statement);
				if (!visitedStatement.ReturnType.DataType.IsSimple)
				{
					throw
						ExceptionHelper.SetUserMessage(
							new ExpressionTypeException(Localization.FormatInvariant("Datatype {0} is not allowed as a level of hierarchy expression.", visitedStatement.ReturnType.DataType)),
							Localization.Format(Resources.Hierarchy_InvalidDataType, visitedStatement.ReturnType.DataType));
				}
				levels.Add(visitedStatement);
			}

			result = new TypecheckedHierarchyStatement(hierarchy, levels.Build(), VisitChild<TypecheckedHierarchyObject>(hierarchy.BaseHierarchy));
		}

	    public void Visit(ParsedAlias alias)
		{
			result = new TypecheckedAlias(alias);
		}

		#region Continuous Plot Implementation
		/// <summary>
		/// Each inner expression is visited expecting a TypecheckedPostAggregatingExpression, so
		/// any other result kind fails inside VisitChild.
		/// </summary>
		public void Visit(ParsedContinuousPlotExpression continuousPlotExpression)
		{
			var expressions = new ImmutableListBuilder<TypecheckedPostAggregatingExpression>(continuousPlotExpression.Expressions.Count);
			foreach(var expression in continuousPlotExpression.Expressions)
			{
				expressions.Add(VisitChild<TypecheckedPostAggregatingExpression>(expression));
			}

			result = new TypecheckedContinuousPlotExpression(continuousPlotExpression, expressions.Build());
		}
		#endregion

		#region Categorical Plot Implementation
		/// <summary>
		/// A PruneHierarchy call, matched without regard to case, is typechecked here instead of
		/// through the general function path. It needs exactly two arguments: a hierarchy object,
		/// then an int constant or a column that typechecks to Integer, with no OVER expressions.
		/// All other statements are visited normally, and afterwards the whole expression may
		/// reference no table other than the main table.
		/// </summary>
		public void Visit(ParsedCategoricalPlotExpression categoricalPlotExpression)
		{
			var hierarchyStatement = new ImmutableListBuilder<TypecheckedColumnExpression>(categoricalPlotExpression.HierarchyStatement.Count);
			foreach (var statement in categoricalPlotExpression.HierarchyStatement)
			{
				var pruneHierarchyCall = statement.As<ParsedFunctionCall>();
				if (pruneHierarchyCall != null && pruneHierarchyCall.FunctionName.Equals("PruneHierarchy", StringComparison.OrdinalIgnoreCase))
				{
					if (pruneHierarchyCall.Arguments.Count != 2 || 
						!(pruneHierarchyCall.Arguments[0] is ParsedHierarchyObject) || ((!(pruneHierarchyCall.Arguments[1] is ParsedConstant<int>) && !(pruneHierarchyCall.Arguments[1] is ParsedColumnObject)) || pruneHierarchyCall.OverExpressions.Count > 0))
						throw CreateInvalidTypeException(pruneHierarchyCall);

					var parameter1 = VisitChild<TypecheckedHierarchyObject>(pruneHierarchyCall.Arguments[0]);
					var parameter2 = VisitChild<TypecheckedColumnExpression>(pruneHierarchyCall.Arguments[1]);

					// A column argument passes the shape check above, so its type is verified here
					// after typechecking.
					if (Object.ReferenceEquals(parameter2.ReturnType.DataType, DataType.Integer) == false)
						throw CreateInvalidTypeException(pruneHierarchyCall);

					var visitedArguments = new ImmutableListBuilder<TypecheckedColumnExpression>();
					visitedArguments.Add(parameter1);
					visitedArguments.Add(parameter2);

					// This local shadows the visitor's result field. The call is only added to the
					// hierarchy list and typed with the String calculation type.
					var result = new TypecheckedFunctionCall(pruneHierarchyCall,
											  visitedArguments.Build(),
											  ImmutableList<TypecheckedColumnExpression>.Empty,
											  VisitChild<TypecheckedAlias>(pruneHierarchyCall.Alias),
											  DataMethodInformation.PruneHierarchy,
											  null,
											  DataType.String.CalculationType,
											  false,
											  false, new CxxMetaDataId(),
											  preprocessorPropertiesColumnOrigin);

					hierarchyStatement.Add(result);
				}
				else
				{
					hierarchyStatement.Add(VisitChild<TypecheckedColumnExpression>(statement));
				}
			}

            var allTables = new AllTablesFinder(false, true);
            categoricalPlotExpression.Accept(allTables);
            Set<string> tables = allTables.Tables;
            // Zero referenced tables is accepted. One table is accepted only if it is
            // mainTableName, and two or more always fail.
            if (tables.Count > 1 || (tables.Count == 1 && !tables.Contains(mainTableName)))
            {
                throw ExceptionHelper.SetUserMessage(
                    new ExpressionTypeException(
                        Localization.FormatInvariant(
                            "Categorical expressions cannot refer to other tables than the maintable {0}.", mainTableName)),
                    Localization.Format(Resources.CategoricalPlotExpressionCanOnlyUseColumnFromPrimaryTable));
            }


		    result = new TypecheckedCategoricalPlotExpression(categoricalPlotExpression, hierarchyStatement.Build());
		}
		#endregion

		#region Cross Table Implementation
		/// <summary>
		/// Cross-table placeholder nodes carry only their alias into the typechecked tree.
		/// </summary>
		public void Visit(ParsedColumnNames columnNames)
		{
			result = new TypeCheckedColumnNames(columnNames, VisitChild<TypecheckedAlias>(columnNames.Alias));
		}

		public void Visit(ParsedSubsets subsets)
		{
			result = new TypeCheckedSubsets(subsets, VisitChild<TypecheckedAlias>(subsets.Alias));
		}
		#endregion

		/// <summary>
		/// Simple CASE nodes are expected to be rewritten before typechecking, so reaching one here
		/// is an internal error.
		/// </summary>
		public void Visit(ParsedSimpleCase sc)
		{
			throw new InvalidOperationException(
				String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} should have been removed.",
				sc.GetType()));
		}

		/// <summary>
		/// When clauses belong to CASE nodes and are likewise expected to be removed before this
		/// visitor runs.
		/// </summary>
		public void Visit(ParsedWhenClause swc)
		{
			throw new InvalidOperationException(
				String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} should have been removed.",
				swc.GetType()));
		}

		/// <summary>
		/// The operator symbol becomes a function name applied to both operands. Overload
		/// resolution and any argument casts therefore come from function-call typechecking, and
		/// the checked arguments are taken back from that call in the same order.
		/// </summary>
		public void Visit(ParsedBinaryOperator binaryOperator)
		{
			var boCall = ParsedSelectItem.FunctionCall(
					binaryOperator.OperatorSymbol,
					new ImmutableList<ParsedSelectItem>(new ParsedSelectItem[] { binaryOperator.LeftHandSide, binaryOperator.RightHandSide }),
					binaryOperator.Alias);

			var visitedFunctionCall = VisitChild<TypecheckedFunctionCall>(boCall);

			TypecheckedColumnExpression visitedLeftHandSide = visitedFunctionCall.Arguments[0];
			TypecheckedColumnExpression visitedRightHandSide = visitedFunctionCall.Arguments[1];

			result = new TypecheckedBinaryOperator(
				binaryOperator,
				visitedLeftHandSide,
				visitedRightHandSide,
				visitedFunctionCall.ImplementationMethod,
				visitedFunctionCall.Alias,
				visitedFunctionCall.ReturnType,
                visitedFunctionCall.MetaDataId);
		}

		/// <summary>
		/// Searched CASE nodes are expected to be rewritten before typechecking, like simple CASE.
		/// </summary>
		public void Visit(ParsedSearchedCase sc)
		{
			throw new InvalidOperationException(
				String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} should have been removed.",
				sc.GetType()));
		}

		#region Implementation of IParsedSqlAstVisitor

		/// <summary>
		/// Typechecked as a one-argument function call named by the operator, then rewrapped as a
		/// unary operator node.
		/// </summary>
		public void Visit(ParsedUnaryOperator unaryOperator)
		{
			var uoCall = ParsedSelectItem.FunctionCall(unaryOperator.Operator,
				new ImmutableList<ParsedSelectItem>(new ParsedSelectItem[] { unaryOperator.Argument }), unaryOperator.Alias);
			var visitedFunctionCall = VisitChild<TypecheckedFunctionCall>(uoCall);

			TypecheckedColumnExpression visitedArgument = visitedFunctionCall.Arguments[0];

			result = new TypecheckedUnaryOperator(
				unaryOperator,
				visitedArgument,
				visitedFunctionCall.ImplementationMethod,
				visitedFunctionCall.Alias,
				visitedFunctionCall.ReturnType,
                visitedFunctionCall.MetaDataId);
		}

		public void Visit(ParsedSearchComparisonOperator comparisonOperator)
		{
			string opSym = comparisonOperator.Operator;
			// "!=" is mapped to "<>" so that both spellings resolve to the same comparison
			// function.
			if (opSym == "!=") { opSym = "<>"; }

			var scoCall = ParsedSelectItem.FunctionCall(opSym,
				new ImmutableList<ParsedSelectItem>(new ParsedSelectItem[] { comparisonOperator.First, comparisonOperator.Second }), comparisonOperator.Alias);
			var visitedFunctionCall = VisitChild<TypecheckedFunctionCall>(scoCall);

			TypecheckedColumnExpression visitedFirst = visitedFunctionCall.Arguments[0];
			TypecheckedColumnExpression visitedSecond = visitedFunctionCall.Arguments[1];

			result = new TypecheckedSearchComparisonOperator(
				comparisonOperator,
				visitedFirst,
				visitedSecond,
				visitedFunctionCall.ImplementationMethod,
				visitedFunctionCall.Alias,
				visitedFunctionCall.ReturnType,
                visitedFunctionCall.MetaDataId);
		}

		#endregion


		public void Visit(ParsedNullComparison nullComparison)
		{
			// IS NULL and IS NOT NULL become one-argument calls to functions named "Is Null" and
			// "Is Not Null", chosen by CheckForNotNull.
			var ncCall = ParsedSelectItem.FunctionCall(nullComparison.CheckForNotNull ? "Is Not Null" : "Is Null",
				new ImmutableList<ParsedSelectItem>(new ParsedSelectItem[] { nullComparison.Expression }), nullComparison.Alias);

			var visitedFunctionCall = VisitChild<TypecheckedFunctionCall>(ncCall);

			TypecheckedColumnExpression visitedExpression = visitedFunctionCall.Arguments[0];

			result = new TypecheckedNullComparison(
				nullComparison, visitedExpression,
				visitedFunctionCall.ImplementationMethod,
				visitedFunctionCall.Alias,
				visitedFunctionCall.ReturnType,
                visitedFunctionCall.MetaDataId);
		}
		#endregion
	}
}
