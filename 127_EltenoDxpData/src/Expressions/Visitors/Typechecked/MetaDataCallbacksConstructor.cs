using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions.Visitors.Typechecked
{
	/// <summary>
	/// Constructs metadata callbacks for a typechecked ast.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class MetaDataCallbacksConstructor : ITypecheckedSqlAstVisitor
	{
		/// <summary>
		/// Receives every cursor metadata entry this pass creates; child passes get the same
		/// builder.
		/// </summary>
		private readonly CxxMetaDataCallbacksBuilder builder;
		/// <summary>
		/// True when the enclosing operator or select alias needs full column properties, so
		/// expressions registered under it get a properties callback instead of the default worker.
		/// </summary>
		private readonly bool parentUsesPropertiesCallback;
		private readonly CxxSession session;

		/// <summary>
		/// Column and alias names referred to by the properties function; shared, never copied,
		/// across all child and sub-query passes.
		/// </summary>
		private readonly HashSet<string> referencesNeedingPropertiesCallbacks;

		/// <summary>
		/// Constructs a new <see cref="MetaDataCallbacksConstructor"/>
		/// </summary>
		/// <param name="builder"></param>
		/// <param name="session"></param>
		/// <param name="references">A collection containing columns referenced in expressions with the properties function</param>
		public MetaDataCallbacksConstructor(CxxMetaDataCallbacksBuilder builder, CxxSession session, HashSet<string> references)
			: this(builder, session, false, references)
		{
		}

		/// <summary>
		/// Child passes are built through this overload so the flag set by the parent reaches only
		/// that child subtree.
		/// </summary>
		private MetaDataCallbacksConstructor(CxxMetaDataCallbacksBuilder builder, CxxSession session, bool parentUsesPropertiesCallback, HashSet<string> references)
		{
			this.builder = builder;
			this.parentUsesPropertiesCallback = parentUsesPropertiesCallback;
			this.session = session;
			this.referencesNeedingPropertiesCallbacks = references;
		}

		/// <summary>
		/// Constructs metadata callbacks for <paramref name="metaDataId"/> and adds them to <paramref name="builder"/>
		/// </summary>
		/// <param name="builder"></param>
		/// <param name="metaDataId"></param>
		/// <param name="properties"></param>
		/// <param name="cxxStorage"></param>
		/// <param name="needsPropertiesCallback"></param>
		public static void Add(
			CxxMetaDataCallbacksBuilder builder,
			CxxMetaDataId metaDataId,
			IDataPropertiesAccessor properties,
			CxxMetadataStorage cxxStorage,
			bool needsPropertiesCallback)
		{
			// Only a MetadataStorage can be used here; any other CxxMetadataStorage makes this
			// cast throw InvalidCastException.
			MetadataStorage storage = (MetadataStorage)cxxStorage;

			CxxCursorMetaDataBuilder mdb = builder.CreateCursorMetaDataBuilder(metaDataId);

			// DataType must be present and non-null, since the cast to the DataType value type
			// fails on null; it picks the typed formatter, comparer and default worker.
			var dataType = (DataType)properties.GetProperty("DataType");

			// Both checks are needed: the property may be missing from the accessor, or present
			// with no value; in either case no formatter is set.
			if (properties.PropertyExists("Formatter") && properties.HasPropertyValue("Formatter"))
			{
				mdb.Set(storage.GetFormatter((IDataFormatter)properties.GetProperty("Formatter"), dataType));
			}

			if (properties.PropertyExists("Comparer") && properties.HasPropertyValue("Comparer"))
			{
				mdb.Set(storage.GetComparer((IComparer)properties.GetProperty("Comparer"), dataType));
			}

			if (needsPropertiesCallback)
			{
				// The lambda keeps the accessor alive and wraps it on each call, so the native
				// engine sees its current property values.
				mdb.SetPropertiesCallback(() => new CxxPropertiesWrapper(properties));
			}
			else
			{
				// Without a properties need, the type's shared default worker is used and the
				// accessor itself is not kept.
				mdb.SetPropertiesCallback(storage.GetDefaultPropertiesWorker(dataType));
			}
		}

		/// <summary>
		/// Visits the select statement
		/// </summary>
		/// <param name="selectStatement"></param>
		public void Visit(TypecheckedSelectStatement selectStatement)
		{
			VisitSelectStatement(selectStatement);
		}

		/// <summary>
		/// Visits the <paramref name="groupByClause"/>
		/// </summary>
		/// <param name="groupByClause"></param>
		public void Visit(TypecheckedGroupByClause groupByClause)
		{
			// Group-by columns never inherit a properties need from the surrounding context.
			VisitChildren(groupByClause.GroupByColumns, false);
		}

		/// <summary>
		/// Visits the <paramref name="constant"/>
		/// </summary>
		/// <param name="constant"></param>
		public void Visit<T>(TypecheckedConstant<T> constant)
		{

		}

		/// <summary>
		/// Visits the <paramref name="fromClause"/>
		/// </summary>
		/// <param name="fromClause"></param>
		public void Visit(TypecheckedFromClause fromClause)
		{
			fromClause.TableDefinition.Accept(this);
			foreach (var unpivotExpression in fromClause.UnpivotExpressions)
			{
				unpivotExpression.Accept(this);
			}
		}

		/// <summary>
		/// Visits the binary operator
		/// </summary>
		/// <param name="binaryOperator"></param>
		public void Visit(TypecheckedBinaryOperator binaryOperator)
		{
			// The operator decides for both operands whether they must expose full properties.
			bool needPropCb = binaryOperator.ImplementationMethod.NeedsPropertiesCallback(session);
			VisitChild(binaryOperator.LeftHandSide, needPropCb);
			VisitChild(binaryOperator.RightHandSide, needPropCb);

			// The operator's own result is registered after its operands, with the flag this pass
			// inherited rather than needPropCb.
			Add(binaryOperator);
		}

		/// <summary>
		/// Visits the unary operator
		/// </summary>
		/// <param name="unaryOperator"></param>
		public void Visit(TypecheckedUnaryOperator unaryOperator)
		{
			bool needPropCb = unaryOperator.ImplementationMethod.NeedsPropertiesCallback(session);
			VisitChild(unaryOperator.Argument, needPropCb);

			Add(unaryOperator);
		}

		/// <summary>
		/// Visits the functionCall
		/// </summary>
		/// <param name="functionCall"></param>
		public void Visit(TypecheckedFunctionCall functionCall)
		{
			// Navigation methods never pass a properties need to their arguments, even when the
			// implementation asks for one.
			bool needPropCb = functionCall.ImplementationMethod.NeedsPropertiesCallback(session) &&
							  functionCall.ImplementationMethod.MethodCategory !=
							  Computations.DataMethodCategory.NavigationMethod;
			VisitChildren(functionCall.Arguments, needPropCb);
			// Over expressions are visited without a properties need regardless of the function.
			VisitChildren(functionCall.OverExpressions, false);

			// Navigation method calls get no metadata entry of their own; only their arguments and
			// over expressions do.
			if (functionCall.ImplementationMethod.MethodCategory != Computations.DataMethodCategory.NavigationMethod)
			{
				Add(functionCall);
			}
		}

		/// <summary>
		/// Visits the selectClause
		/// </summary>
		/// <param name="selectClause"></param>
		public void Visit(TypecheckedSelectClause selectClause)
		{
			// This method should never be called !!
			throw ExceptionHelper.InvalidOperation("The select clause visit method should never be called");
		}

		/// <summary>
		/// Visits the binary operator
		/// </summary>
		/// <param name="searchComparisonOperator"></param>
		public void Visit(TypecheckedSearchComparisonOperator searchComparisonOperator)
		{
			bool needPropsCallback = searchComparisonOperator.ImplementationMethod.NeedsPropertiesCallback(session);
			VisitChild(searchComparisonOperator.First, needPropsCallback);
			VisitChild(searchComparisonOperator.Second, needPropsCallback);

			Add(searchComparisonOperator);
		}

		/// <summary>
		/// Visits the whereClause.
		/// </summary>
		/// <param name="whereClause"></param>
		public void Visit(TypecheckedWhereClause whereClause)
		{
			whereClause.Statement.Accept(this);
		}

		/// <summary>
		/// Visits the nullComparison
		/// </summary>
		/// <param name="nullComparison"></param>
		public void Visit(TypecheckedNullComparison nullComparison)
		{
			bool needPropCb = nullComparison.ImplementationMethod.NeedsPropertiesCallback(session);
			VisitChild(nullComparison.Expression, needPropCb);

			Add(nullComparison);
		}

		/// <summary>
		/// Visits the <paramref name="cast"/>
		/// </summary>
		/// <param name="cast"></param>
		public void Visit(TypecheckedCast cast)
		{
			// The cast passes the current flag straight through to its operand because it uses
			// this pass, not a child pass.
			cast.Expression.Accept(this);
			Add(cast);
		}

		/// <summary>
		/// Visits the column object.
		/// </summary>
		/// <param name="column"></param>
		public void Visit(TypecheckedColumnObject column)
		{
			// A column needs properties when its parent asks for them or its name is among the
			// names used with the properties function.
			Add(builder, column.MetaDataId, column.Properties, session.MetaDataStorage, this.parentUsesPropertiesCallback || referencesNeedingPropertiesCallbacks.Contains(column.Parsed.QualifiedColumnName.Name));
		}

		/// <summary>
		/// Visits the hierarchyObject.
		/// </summary>
		/// <param name="hierarchyObject"></param>
		public void Visit(TypecheckedHierarchyObject hierarchyObject)
		{
			// Each level and index column is registered with this pass's flag, without checking
			// the reference set by name.
			foreach (TypecheckedColumnObject column in hierarchyObject.LevelsAndIndexColumns)
			{
				Add(column);
			}

			Add(hierarchyObject);
		}

		/// <summary>
		/// Visits the view object.
		/// </summary>
		/// <param name="viewObject"></param>
		public void Visit(TypecheckedViewObject viewObject)
		{
			// Views produce no metadata entries.
			return;
		}

		/// <summary>
		/// Visits the hierarchyStatement
		/// </summary>
		/// <param name="hierarchyStatement"></param>
		public void Visit(TypecheckedHierarchyStatement hierarchyStatement)
		{
			foreach (TypecheckedColumnExpression l in hierarchyStatement.Levels)
			{
				l.Accept(this);
			}

			if (hierarchyStatement.BaseHierarchy != null)
			{
				hierarchyStatement.BaseHierarchy.Accept(this);
			}
		}

		/// <summary>
		/// Visits the selectionObject
		/// </summary>
		/// <param name="selectionObject"></param>
		public void Visit(TypecheckedSelectionObject selectionObject)
		{
			Add(selectionObject);
		}

		/// <summary>
		/// Visits the alias
		/// </summary>
		/// <param name="alias"></param>
		public void Visit(TypecheckedAlias alias)
		{
			// Aliases produce no metadata entries; aliased select columns are handled in
			// VisitSelectClause.
			return;
		}

		/// <summary>
		/// Visits the unpivot expression
		/// </summary>
		/// <param name="unpivotExpression"></param>
		public void Visit(TypecheckedUnpivotExpression unpivotExpression)
		{
			foreach (var column in unpivotExpression.Columns)
			{
				column.Accept(this);
			}

			unpivotExpression.PivotColumn.Accept(this);
			unpivotExpression.ValueColumn.Accept(this);
		}

		/// <summary>
		/// Visits the binning expression
		/// </summary>
		/// <param name="continuousPlotExpression"></param>
		public void Visit(TypecheckedContinuousPlotExpression continuousPlotExpression)
		{
			foreach (var expression in continuousPlotExpression.Expressions)
			{
				expression.Accept(this);
			}
		}

		/// <summary>
		/// Visits the categorical binning expression
		/// </summary>
		/// <param name="categoricalPlotExpression"></param>
		public void Visit(TypecheckedCategoricalPlotExpression categoricalPlotExpression)
		{
			foreach (TypecheckedColumnExpression expression in categoricalPlotExpression.HierarchyStatement)
			{
				expression.Accept(this);
			}
		}

		/// <summary>
		/// Visit a typed column name
		/// </summary>
		/// <param name="columnNames">The parse tree element to visit.</param>
		public void Visit(TypeCheckedColumnNames columnNames)
		{
			throw ExceptionHelper.InvalidOperation("Column names should've been replaced by now");
		}

		/// <summary>
		/// Visit a typed name of subsets
		/// </summary>
		/// <param name="subsets">The parse tree element to visit.</param>
		public void Visit(TypeCheckedSubsets subsets)
		{
			throw ExceptionHelper.InvalidOperation("Column names should've been replaced by now");
		}

		/// <summary>
		/// Visit a sort specification
		/// </summary>
		/// <param name="sortSpecification">The sort specification to visit.</param>
		public void Visit(TypeCheckedSortSpecification sortSpecification)
		{
			// Ignore
		}

		/// <summary>
		/// Visit an sql null constant
		/// </summary>
		/// <param name="nullConstant">The null constant to visit.</param>
		public void Visit(TypeCheckedNullConstant nullConstant)
		{
			// ignore
		}

		/// <summary>
		/// Visits a typechecked OrderByClause
		/// </summary>
		/// <param name="orderByClause">The ordeby clause to visit</param>
		public void Visit(TypeCheckedOrderByClause orderByClause)
		{
			foreach (TypeCheckedSortSpecification specification in orderByClause.SortSpecifications)
			{
				specification.Accept(this);
			}
		}

		/// <summary>
		/// Visit a table join definition
		/// </summary>
		/// <param name="joinDefinition">The join definition to visit.</param>
		public void Visit(TypeCheckedJoinDefinition joinDefinition)
		{
			joinDefinition.Left.Accept(this);
			joinDefinition.Right.Accept(this);

			if (joinDefinition.Condition != null)
			{
				joinDefinition.Condition.Accept(this);
			}
		}

		/// <summary>
		/// Visit a union
		/// </summary>
		/// <param name="unionDefinition">The union definition definition to visit.</param>
		public void Visit(TypeCheckedUnionDefinition unionDefinition)
		{
			unionDefinition.Left.Accept(this);
			unionDefinition.Right.Accept(this);

			// LeftMatches and RightMatches are walked by shared index, so RightMatches must hold
			// at least as many entries as LeftMatches.
			for (int i = 0; i < unionDefinition.LeftMatches.Count; i++)
			{
				unionDefinition.LeftMatches[i].Accept(this);
				unionDefinition.RightMatches[i].Accept(this);
			}
		}

		/// <summary>
		/// Visit a inline table definition
		/// </summary>
		/// <param name="inlineTableDefinition">The inline table definition definition to visit.</param>
		public void Visit(TypeCheckedInlineTableDefinition inlineTableDefinition)
		{
		}

		/// <summary>
		/// Visits the <paramref name="subQuery"/>
		/// </summary>
		/// <param name="subQuery"></param>
		public void Visit(TypeCheckedSubQuery subQuery)
		{
			// A sub-query starts from a cleared flag, so an outer properties need never reaches
			// its columns.
			var subPass = new MetaDataCallbacksConstructor(this.builder, this.session, false, referencesNeedingPropertiesCallbacks);

			// VisitSelectStatement is called directly because Visit(TypecheckedSelectClause)
			// always throws.
			subPass.VisitSelectStatement(subQuery.Query);
		}

		/// <summary>
		/// Visits the <paramref name="createViewExpression"/>
		/// </summary>
		/// <param name="createViewExpression"></param>
		public void Visit(TypeCheckedCreateViewExpression createViewExpression)
		{
			createViewExpression.Query.Accept(this);
		}

		/// <summary>
		/// Visits <paramref name="subQuery"/>
		/// </summary>
		/// <param name="subQuery"></param>
		public void Visit(TypecheckedScalarSubQuery subQuery)
		{
			subQuery.Query.Accept(this);
		}

		/// <summary>
		/// Visits <paramref name="inComparison"/>
		/// </summary>
		/// <param name="inComparison"></param>
		public void Visit(TypecheckedInComparison inComparison)
		{
			// Operands of an IN comparison are visited with the current flag, not a child pass.
			inComparison.LeftHandSide.Accept(this);

			foreach (var rhs in inComparison.RightHandSide)
			{
				rhs.Accept(this);
			}

			Add(inComparison);
		}

		/// <summary>
		/// Visits <paramref name="inComparison"/>
		/// </summary>
		/// <param name="inComparison"></param>
		public void Visit(TypeCheckedSelectTupleComparison inComparison)
		{
			foreach (var column in inComparison.Lhs)
			{
				column.Accept(this);
			}

			inComparison.Rhs.Accept(this);

			Add(inComparison);
		}

		/// <summary>
		/// Visits <paramref name="inComparison"/>
		/// </summary>
		/// <param name="inComparison"></param>
		public void Visit(TypeCheckedTuplesComparison inComparison)
		{
			foreach (var column in inComparison.Lhs)
			{
				column.Accept(this);
			}

			foreach (var list in inComparison.Rhs)
			{
				foreach (var column in list)
				{
					column.Accept(this);
				}
			}

			Add(inComparison);
		}

		public void Visit(TypecheckedLowLevelColumnExpression expression)
		{
			// Registered with the inherited flag only; the reference set is not checked for
			// low-level columns.
			Add((TypecheckedColumnExpression)expression);
		}

		public void Visit(TypecheckedPostAggregatingExpression postAggregatingExpression)
		{
			throw new NotSupportedException();
		}

		private void VisitSelectStatement(TypecheckedSelectStatement selectStatement)
		{
			// The select clause goes first and is the only place where the alias reference set
			// decides the flag.
			VisitSelectClause(selectStatement.Select);

			if (selectStatement.GroupBy != null)
			{
				Visit(selectStatement.GroupBy);
			}

			if (selectStatement.Where != null)
			{
				Visit(selectStatement.Where);
			}

			if (selectStatement.OrderBy != null)
			{
				Visit(selectStatement.OrderBy);
			}


			// FROM is visited last; each nonempty clause is visited at most once per statement.
			if (selectStatement.From != null)
			{
				Visit(selectStatement.From);
			}
		}

		private void VisitSelectClause(TypecheckedSelectClause selectClause)
		{
			foreach (TypecheckedColumnExpression expression in selectClause.Columns)
			{
				// Select columns without an alias never need properties on this path; aliased ones
				// need them only when the alias name is in the reference set.
				bool needsProperties = expression.Alias != null &&
									   referencesNeedingPropertiesCallbacks.Contains(expression.Alias.Parsed.Name);

				VisitChild(expression, needsProperties);
			}
		}

		private void Add(TypecheckedColumnExpression exp)
		{
			Add(builder, exp.MetaDataId, exp.Properties, session.MetaDataStorage, parentUsesPropertiesCallback);
		}

		/// <summary>
		/// Null children, such as an absent operand, are skipped so optional parts need no checks
		/// at call sites.
		/// </summary>
		private void VisitChild<T>(T child, bool parentUsesProperties) where T : TypecheckedColumnExpression
		{
			if (child == null)
			{
				return;
			}

			// A fresh pass per child limits the flag to that subtree; sibling and later visits
			// keep this pass's own flag.
			var v = new MetaDataCallbacksConstructor(builder, session, parentUsesProperties, referencesNeedingPropertiesCallbacks);
			child.Accept(v);
		}

		private void VisitChildren<T>(IEnumerable<T> children, bool parentUsesProperties)
			where T : TypecheckedColumnExpression
		{
			foreach (T child in children)
			{
				VisitChild(child, parentUsesProperties);
			}
		}
	}
}
