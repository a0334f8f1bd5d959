using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using static Elteno.Dxp.Data.Expressions.Visitors.Parsed.TypeCheck;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// Represents a connection between two data tables based on references to data columns.
	/// </summary>
	/// <remarks>
	/// <para>
	/// A column relation between two data tables is defined in terms of <see cref="DataColumn"/> expressions.
	/// The simplest way to create a column relation is to specify <see cref="DataColumn"/> expressions for
	/// the comparison between the data tables. This comparison is then based on equality.
	/// </para>
	/// 
	/// <para>
	/// In addition to that it is possible to specify transformations on the <see cref="DataColumn"/> expressions that
	/// are to be used for the comparison.</para>
	/// 
	/// <para>
	/// Note that the expressions specified for a column relation need not to be stable across document analyses.
	/// Instead a column relation is checked against the current analysis.
	/// </para>
	/// </remarks>
	[ImmutableAttribute]
	[ApiVersion("5.5.0")]
	[DebuggerDisplay("({leftExpression}, {rightExpression}) THEN {leftTransform} = {rightTransform}")]
	public sealed class ColumnRelation
	{
		private readonly ColumnExpressionParsed leftExpression;
		private readonly ColumnExpressionParsed leftTransform;
		private readonly string leftTable;
		private readonly RelationType relationType;
		private readonly ColumnExpressionParsed rightExpression;
		private readonly ColumnExpressionParsed rightTransform;
		private readonly string rightTable;

		/// <summary>
		/// Constructs a <see cref="ColumnRelation"/> with specified expressions.
		/// </summary>
		/// <param name="leftExpression">
		/// The <see cref="DataColumn"/> expression that is to be used to define
		/// the left side of the comparison.
		/// </param>
		/// <param name="rightExpression">
		/// The <see cref="DataColumn"/> expression that is to be used to define
		/// the right side of the comparison.
		/// </param>
		/// <exception cref="ArgumentException">
		/// At least one of the following cases holds true: <br/>
		/// <list type="number">
		/// <item><paramref name="leftExpression"/> is a null reference
		/// or the empty string;<br/></item>
		/// <item><paramref name="rightExpression"/> is a null reference
		/// or the empty string;<br/></item>
		/// </list>
		/// </exception>
		/// <remarks>
		/// Each of the expressions must reference exactly one table. The referenced tables
		/// must be different.
		/// </remarks>
		/// <example>
		/// The following example illustrates how to create and add a column relation
		/// between tables Table1 and Table2, that matches rows on the basis of the
		/// values in the column Table1.Column1 and Table2.Column2.
		/// <code>
		/// ColumnRelation columnRelation = new ColumnRelation("Table1.Column1", "Table2.Column2");
		/// DocumentAnalysis analysis = this.DocumentSystem.GetActiveAnalysis();
		/// analysis.RelationNetwork.ColumnRelations.Add(columnRelation);
		/// </code>
		/// </example>
		[ApiVersion("5.5.0")]
		public ColumnRelation(string leftExpression, string rightExpression) : this(leftExpression, null, rightExpression, null)
		{
		}

		/// <summary>
		/// Constructs a <see cref="ColumnRelation"/> with specified expressions.
		/// </summary>
		/// <param name="leftExpression">
		/// The <see cref="DataColumn"/> expression that is to be used 
		/// to define the left side of the comparison.
		/// </param>
		/// <param name="leftTransform">
		/// The transformation to be used on data in the left data column,
		/// or null to indicate the value in the column.
		/// </param>
		/// <param name="rightExpression">
		/// The <see cref="DataColumn"/> expression that is to be used
		/// to define the right side of the comparison.
		/// </param>
		/// <param name="rightTransform">
		/// The transformation to be used on data in the right data column,
		/// or null to indicate the value in the column.
		/// </param>
		/// <exception cref="ArgumentException">
		/// At least one of the following cases holds true: <br/>
		/// <list type="number">
		/// <item><paramref name="leftExpression"/> is a null reference
		/// or the empty string.<br/></item>
		/// <item><paramref name="rightExpression"/> is a null reference
		/// or the empty string.<br/></item>
		/// </list>
		/// </exception>
		/// <remarks>
		/// <para>
		/// The transformation expressions must refer to the <see cref="ValueColumnName"/> column.
		/// Transformation must not be specified as a string if passed-in <paramref name="leftExpression"/> or
		/// <paramref name="rightExpression"/> references any expression from the preprocessor as
		/// <paramref name="leftTransform"/> or <paramref name="rightTransform"/> can't access them.
		/// </para>
		/// 
		/// <para>
		/// Each of the expressions <paramref name="leftExpression"/> and <paramref name="rightExpression"/>
		/// must reference exactly one data table. The referenced tables must be different.
		/// </para>
		/// </remarks>
		/// <example>
		/// The following examples illustrate how to create and add a column relation between tables named
		/// "Table1" and "Table2", that matches the rows of Table1 to the rows in Table2, based on a comparison between the values in
		/// the column named "Column1" in the "Table1" table and values in the "Column2" column in the "Table2" table.
		/// The transformations only allow a match when the values in both columns have the same number of decimals.
		/// </example>
		/// <code language="C#">
		/// ColumnRelation columnRelation = new ColumnRelation("Table1.Column1", "DecimalCount([Value])",
		///                                                    "Table2.Column2", "DecimalCount([Value])");
		/// DocumentAnalysis analysis = this.DocumentSystem.GetActiveAnalysis();
		/// analysis.RelationNetwork.ColumnRelations.Add(columnRelation);
		/// </code>
		[ApiVersion("7.0.0")]
		public ColumnRelation(string leftExpression, string leftTransform,
			string rightExpression, string rightTransform) : this(leftExpression, leftTransform, rightExpression, rightTransform, RelationType.Manual)
		{
		}

		internal ColumnRelation(string leftExpression, string leftTransform,
			string rightExpression, string rightTransform, RelationType relationType)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("leftExpression", leftExpression);
			Robustness.ValidateArgumentNotNullOrEmptyString("rightExpression", rightExpression);

			// Both expressions are parsed with an empty preprocessor context, so any preprocessor
			// reference fails validation below.
			this.leftExpression = ColumnExpressionParsed.Create(leftExpression, PreprocessorContext.Empty);
			this.rightExpression = ColumnExpressionParsed.Create(rightExpression, PreprocessorContext.Empty);

			if (leftTransform != null)
			{
				this.leftTransform = ColumnExpressionParsed.Create(leftTransform, PreprocessorContext.Empty);
			}
			else
			{
				// A missing transform becomes a bare reference to the Value column, meaning the
				// column value itself is compared.
				this.leftTransform = ColumnExpressionParsed.Column(new QualifiedName(ValueColumnName, String.Empty));
			}

			if (rightTransform != null)
			{
				this.rightTransform = ColumnExpressionParsed.Create(rightTransform, PreprocessorContext.Empty);
			}
			else
			{
				this.rightTransform = ColumnExpressionParsed.Column(new QualifiedName(ValueColumnName, String.Empty));
			}

			// Validation runs after all four expressions are set and also assigns the two table
			// names; it throws ArgumentException on any rule broken.
			ValidateExpressions(this.leftExpression, this.leftTransform, this.rightExpression, this.rightTransform, out this.leftTable, out this.rightTable);
			this.relationType = relationType;
		}

		internal ColumnRelation(ColumnExpressionParsed leftExpression, ColumnExpressionParsed leftTransform, 
			ColumnExpressionParsed rightExpression, ColumnExpressionParsed rightTransform, RelationType relationType)
		{
			if (leftTransform == null)
			{
				leftTransform = ColumnExpressionParsed.Column(new QualifiedName(ValueColumnName, String.Empty));
			}

			if (rightTransform == null)
			{
				rightTransform = ColumnExpressionParsed.Column(new QualifiedName(ValueColumnName, String.Empty));
			}

			// Validated before assignment, so a failing input never yields a partly filled
			// instance.
			ValidateExpressions(leftExpression, leftTransform, rightExpression, rightTransform, out this.leftTable, out this.rightTable);
			this.leftExpression = leftExpression;
			this.leftTransform = leftTransform;
			this.rightExpression = rightExpression;
			this.rightTransform = rightTransform;
			this.relationType = relationType;
		}

		/// <summary>
		/// Skips validation; only used by Inverted, whose inputs come from an already validated
		/// relation.
		/// </summary>
		private ColumnRelation(ColumnExpressionParsed leftExpression, ColumnExpressionParsed leftTransform, string leftTable,
			ColumnExpressionParsed rightExpression, ColumnExpressionParsed rightTransform, string rightTable,
			RelationType relationType)
		{
			this.leftExpression = leftExpression;
			this.leftTransform = leftTransform;
			this.leftTable = leftTable;
			this.rightExpression = rightExpression;
			this.rightTransform = rightTransform;
			this.rightTable = rightTable;
			this.relationType = relationType;
		}

		internal ColumnRelation(ColumnRelationNode columnRelationNode)
			: this(columnRelationNode.LeftExpression, columnRelationNode.LeftTransform, columnRelationNode.RightExpression, columnRelationNode.RightTransform, RelationType.Manual)
		{
		}

		/// <summary>
		/// Gets the name of the column that column relations refer to.
		/// </summary>
		public static string ValueColumnName
		{
			[ApiVersion("7.0.0")]
			get { return "Value"; }
		}

		/// <summary>
		/// Gets the name of the left expression's table.
		/// </summary>
		public string LeftTableName
		{
			[ApiVersion("5.5.0")]
			get { return this.leftTable; }
		}

		/// <summary>
		/// Gets the name of the right expression's table.
		/// </summary>
		public string RightTableName
		{
			[ApiVersion("5.5.0")]
			get { return this.rightTable; }
		}

		internal RelationType RelationType
		{
			get { return relationType; }
		}

		/// <summary>
		/// Determines whether this relation is equal to the given argument.
		/// </summary>
		[ApiVersion("5.5.0")]
		public override bool Equals(object obj)
		{
			return Equals(obj as ColumnRelation);
		}

		/// <summary>
		/// Determines whether this relation is equal to the given argument.
		/// </summary>
		[ApiVersion("5.5.0")]
		public bool Equals(ColumnRelation other)
		{
			if (other == null)
			{
				return false;
			}

			var leftExpressionParsed = this.GetLeftExpression();
			var rightExpressionParsed = this.GetRightExpression();
			var otherLeftExpressionParsed = other.GetLeftExpression();
			var otherRightExpressionParsed = other.GetRightExpression();

			// Equality ignores orientation: a relation equals its inverse, so the two direct and
			// swapped comparisons are both tried.
			if (leftExpressionParsed.IsEqualTo(otherLeftExpressionParsed, false, true) && rightExpressionParsed.IsEqualTo(otherRightExpressionParsed, false, true))
			{
				// A = B <=> [Expr1, Expr1T, TableA, Expr2, Expr2T, TableB].Equals([Expr1, Expr1T, TableA, Expr2, Expr2T, TableB])
				return true;
			}

			// Swapped match, so A.x = B.y and B.y = A.x compare equal, which is why Inverted
			// results equal the original.
			if (leftExpressionParsed.IsEqualTo(otherRightExpressionParsed, false, true) && rightExpressionParsed.IsEqualTo(otherLeftExpressionParsed, false, true))
			{
				// A = B <=> [Expr1, Expr1T, TableA, Expr2, Expr2T, TableB].Equals([Expr2, Expr2T, TableB, Expr1, Expr1T, TableA])
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		[ApiVersion("5.5.0")]
		public override int GetHashCode()
		{
			// Use only the expressions - table name can be derived from the expressions.
			var hashLeft = ComputeWeakHashCode(this.leftExpression.Expression);
			// XOR is symmetric, so swapping left and right gives the same hash, matching the
			// orientation-free Equals. Equal left and right strings would hash to zero.
			var hashRight = ComputeWeakHashCode(this.rightExpression.Expression);
			return hashLeft ^ hashRight;
		}

		internal static bool TryTypeCheck(ColumnExpressionParsed leftExpression, QualifiedTypeCheckContext leftExpressionTypeCheckContext,
			ColumnExpressionParsed rightExpression, QualifiedTypeCheckContext rightExpressionTypeCheckContext,
			ColumnExpressionParsed leftTransform, ColumnExpressionParsed rightTransform,
			out ExpressionOrException<ColumnExpressionTypeChecked, ExpressionException> leftExpressionTypeChecked,
			out ExpressionOrException<ColumnExpressionTypeChecked, ExpressionException> rightExpressionTypeChecked,
			out ExpressionOrException<ColumnExpressionTypeChecked, ExpressionException> leftTransformTypeChecked,
			out ExpressionOrException<ColumnExpressionTypeChecked, ExpressionException> rightTransformTypeChecked,
			out ExpressionOrException<ColumnExpressionTypeChecked, ExpressionException> combinedTransformTypeChecked)
		{
			TypeCheckExpressionAndTransformation(leftExpression, leftExpressionTypeCheckContext, leftTransform,
				out leftExpressionTypeChecked, out leftTransformTypeChecked);
			TypeCheckExpressionAndTransformation(rightExpression, rightExpressionTypeCheckContext, rightTransform,
				out rightExpressionTypeChecked, out rightTransformTypeChecked);

			// The combined check needs all four parts valid, since the fake tables below are typed
			// from the checked expressions; otherwise it stops with a null combined result.
			if (leftExpressionTypeChecked == null || !leftExpressionTypeChecked.IsValid || rightExpressionTypeChecked == null ||
				!rightExpressionTypeChecked.IsValid || leftTransformTypeChecked == null || !leftTransformTypeChecked.IsValid ||
				rightTransformTypeChecked == null || !rightTransformTypeChecked.IsValid)
			{
				combinedTransformTypeChecked = null;
				return false;
			}

			// Setup type check context
			var globalMethodRegistry = leftExpressionTypeCheckContext.GlobalMethodRegistry;
			var propertyRegistry = leftExpressionTypeCheckContext.PropertyRegistry;
			var session = leftExpressionTypeCheckContext.Session;
        
			// Qualifying each transform with its own fake table name keeps the two Value
			// references apart in the equality test.
			var testLeftExpression = leftTransform.QualifyNames("LHS");
			var testRightExpression = rightTransform.QualifyNames("RHS");
        
			// Builds LHS.Value = RHS.Value from the transforms to check that the transformed
			// values can be compared.
			var testBinaryExpression = new ColumnExpressionParsed(ParsedSelectItem.Equal(testLeftExpression.SyntaxTree, testRightExpression.SyntaxTree));

			var typeCheckContext = new QualifiedTypeCheckContext(globalMethodRegistry, propertyRegistry, session);

			// For validation we set up one fake data table for each of the two data columns
			var columnNames = new ImmutableListBuilder<string> { ValueColumnName };
			// The fake LHS table has a single Value column typed as the left expression's result,
			// so the transform is checked against the real data type.
			var columnProperties = new ImmutableListBuilder<ImmutableDataColumnProperties> { ImmutableDataColumnProperties.Create(leftExpressionTypeChecked.Expression.ReturnType.DataType) };
			var columnOrigins = new ImmutableList<ColumnOrigin>(leftExpressionTypeChecked.Expression.TypecheckedSyntaxTree.ColumnOrigin);
			typeCheckContext.AddFakeTable("LHS", columnNames.Build(), columnProperties.Build(), columnOrigins, globalMethodRegistry);

			columnNames = new ImmutableListBuilder<string> { ValueColumnName };
			columnProperties = new ImmutableListBuilder<ImmutableDataColumnProperties> { ImmutableDataColumnProperties.Create(rightExpressionTypeChecked.Expression.ReturnType.DataType) };
			columnOrigins = new ImmutableList<ColumnOrigin>(rightExpressionTypeChecked.Expression.TypecheckedSyntaxTree.ColumnOrigin);
			typeCheckContext.AddFakeTable("RHS", columnNames.Build(), columnProperties.Build(), columnOrigins, globalMethodRegistry);

			try
			{
				// Checked with LHS as default table; an ExpressionException is captured, not
				// thrown, so callers read the failure from the result.
				var typecheckedEqualTransform = testBinaryExpression.CreateTypecheckedExpression(typeCheckContext, "LHS", new Settings(false, false, false, false));
				combinedTransformTypeChecked = new ExpressionOrException<ColumnExpressionTypeChecked, ExpressionException>(typecheckedEqualTransform);
			}
			catch(ExpressionException e)
			{
				combinedTransformTypeChecked = new ExpressionOrException<ColumnExpressionTypeChecked, ExpressionException>(e);
			}

			return combinedTransformTypeChecked.IsValid;
		}

		internal ColumnRelationNode CreateColumnRelationNode(DataManager dataManager)
		{
			// Throws or fails in the table lookup if either table is absent from the current data
			// manager, since relations are checked against the current analysis.
			var leftTableNode = dataManager.Tables[this.LeftTableName];
			var rightTableNode = dataManager.Tables[this.RightTableName];

			return new ColumnRelationNode(leftTableNode, this.GetLeftExpression(), this.GetLeftTransform(), rightTableNode, this.GetRightExpression(), this.GetRightTransform(), this.RelationType);
		}

		internal ColumnExpressionParsed GetLeftExpression()
		{
			return this.leftExpression;
		}

		internal ColumnExpressionParsed GetLeftTransform()
		{
			return this.leftTransform;
		}

		internal ColumnExpressionParsed GetRightExpression()
		{
			return this.rightExpression;
		}

		internal ColumnExpressionParsed GetRightTransform()
		{
			return this.rightTransform;
		}

		/// <summary>
		/// Returns a copy of this column relation, with the left table and right tables switched.
		/// </summary>
		internal ColumnRelation Inverted()
		{
			return new ColumnRelation(this.rightExpression, this.rightTransform, this.rightTable,
				this.leftExpression, this.leftTransform, this.leftTable, relationType);
		}

		// Computes a hash code from the letters and digits of the expression, ignoring case.
		// Note that formatting of the expression by the backend could change which could change the hash code.
		private static Int32 ComputeWeakHashCode(String expression)
		{
			var hash = 0;
			
			foreach (var c in expression)
			{
				// Skipping punctuation and spaces keeps the hash stable when the expression is
				// reformatted, which Equals with its loose comparison may treat as equal.
				if (!Char.IsLetterOrDigit(c))
				{
					continue;
				}
				
				// Each kept character is folded in upper case, so "t.c" and "T C" hash alike. For
				// "Ab": hash = 37*0 + 'A' = 65, then 37*65 + 'B' = 2405 + 66 = 2471. Long
				// expressions overflow and wrap, which is harmless in an unchecked context.
				hash = (37 * hash) + Char.ToUpper(c, CultureInfo.InvariantCulture);
			}

			return hash;
		}

		// Type check the expressions and their transformations. If they're valid the resulting typechecked expressions are returned
		// in the corresponding out parameter. If they're not the exception explaining the problem will be returned in the corresponding parameter.
		private static void TypeCheckExpressionAndTransformation(ColumnExpressionParsed expression, QualifiedTypeCheckContext expressionTypeCheckContext,
			ColumnExpressionParsed transformation,
			out ExpressionOrException<ColumnExpressionTypeChecked, ExpressionException> expressionTypeChecked,
			out ExpressionOrException<ColumnExpressionTypeChecked, ExpressionException> transformationTypeChecked)
		{
			expressionTypeChecked = null;
			transformationTypeChecked = null;
			if (expression != null)
			{
				bool isValid = true;
				try
				{
					// ValidateExpressions ensured exactly one table, so First picks that table.
					var tableName = expression.TableNames.First();
					var typecheckedExpression = expression.CreateTypecheckedExpression(expressionTypeCheckContext, tableName, new Settings(false, false, false, false));
					expressionTypeChecked = new ExpressionOrException<ColumnExpressionTypeChecked, ExpressionException>(typecheckedExpression);
				}
				catch (ExpressionException e)
				{
					expressionTypeChecked = new ExpressionOrException<ColumnExpressionTypeChecked, ExpressionException>(e);
					isValid = false;
				}

				// The transformation is only checked when the expression checked, because its fake
				// table needs the expression's return type; otherwise the transform result stays
				// null.
				if(isValid && transformation != null)
				{
					try
					{
						// Setup type check context
						var globalMethodRegistry = expressionTypeCheckContext.GlobalMethodRegistry;
						var propertyRegistry = expressionTypeCheckContext.PropertyRegistry;
						var session = expressionTypeCheckContext.Session;
		            
						// The transform must not name a table, so its names are bound to the fake
						// table here.
						var transformExpression = transformation.QualifyNames("TransformTable");

						var typeCheckContext = new QualifiedTypeCheckContext(globalMethodRegistry, propertyRegistry, session);

						// For validation we setup a fake data table with a column whom we base our validation on
						var columnNames = new ImmutableListBuilder<string> { ValueColumnName };
						var columnProperties = new ImmutableListBuilder<ImmutableDataColumnProperties> { ImmutableDataColumnProperties.Create(expressionTypeChecked.Expression.ReturnType.DataType) };
						var columnOrigins = new ImmutableList<ColumnOrigin>(expressionTypeChecked.Expression.TypecheckedSyntaxTree.ColumnOrigin);
						typeCheckContext.AddFakeTable("TransformTable", columnNames.Build(), columnProperties.Build(), columnOrigins, globalMethodRegistry);

						var typecheckedTransformationExpression = transformExpression.CreateTypecheckedExpression(typeCheckContext, "TransformTable", new Settings(false, false, false, false));
						transformationTypeChecked = new ExpressionOrException<ColumnExpressionTypeChecked, ExpressionException>(typecheckedTransformationExpression);
					}
					catch (ExpressionException e)
					{
						transformationTypeChecked = new ExpressionOrException<ColumnExpressionTypeChecked, ExpressionException>(e);
					}
				}
			}
		}

		private static void ValidateExpressions(ColumnExpressionParsed leftExpression, ColumnExpressionParsed leftTransform,
			ColumnExpressionParsed rightExpression, ColumnExpressionParsed rightTransform, out string leftTable, out string rightTable)
		{
			// Preprocessor checks come first so such input is reported as that, not as a generic
			// parse error.
			Robustness.ValidateArgumentSatisfiesCondition(!leftExpression.IsPreprocessorEntitiesUsed, "leftExpression", "The left expression '{0}' is not valid. Preprocessor entities are not allowed.", leftExpression);
			Robustness.ValidateArgumentSatisfiesCondition(!leftTransform.IsPreprocessorEntitiesUsed, "leftTransform", "The left transformation '{0}' is not valid. Preprocessor entities are not allowed.", leftTransform);
			Robustness.ValidateArgumentSatisfiesCondition(!rightExpression.IsPreprocessorEntitiesUsed, "rightExpression", "The right expression '{0}'is not valid. Preprocessor entities are not allowed.", rightExpression);
			Robustness.ValidateArgumentSatisfiesCondition(!rightTransform.IsPreprocessorEntitiesUsed, "rightTransform", "The right transformation '{0}'is not valid. Preprocessor entities are not allowed.", rightTransform);

			Robustness.ValidateArgumentSatisfiesCondition(leftExpression.IsValid, "leftExpression", "The left expression '{0}' is not valid. Error message: " + leftExpression.ErrorDisplayMessage, leftExpression);
			Robustness.ValidateArgumentSatisfiesCondition(leftTransform.IsValid, "leftTransform", "The left transformation '{0}' is not valid. Error message: " + leftTransform.ErrorDisplayMessage, leftTransform);
			Robustness.ValidateArgumentSatisfiesCondition(rightExpression.IsValid, "rightExpression", "The right expression '{0}' is not valid. Error message: " + rightExpression.ErrorDisplayMessage, rightExpression);
			Robustness.ValidateArgumentSatisfiesCondition(rightTransform.IsValid, "rightTransform", "The right transformation '{0}' is not valid. Error message: " + rightTransform.ErrorDisplayMessage, rightTransform);

			bool isReferencingColumn, isReferencingDataTableProperty, isReferencingColumnProperty;
			// Transforms may use column properties but not column or data table properties, since
			// they only see the value, not a real table.
			leftTransform.IsReferencingPropertiesOfType(out isReferencingColumn, out isReferencingDataTableProperty, out isReferencingColumnProperty);
			Robustness.ValidateArgumentSatisfiesCondition(!isReferencingColumn && !isReferencingDataTableProperty, "leftTransform", "The left transformation '{0}' is not valid. Column or data table properties are not allowed.", leftTransform);
			rightTransform.IsReferencingPropertiesOfType(out isReferencingColumn, out isReferencingDataTableProperty, out isReferencingColumnProperty);
			Robustness.ValidateArgumentSatisfiesCondition(!isReferencingColumn && !isReferencingDataTableProperty, "rightTransform", "The right transformation '{0}' is not valid. Column or data table properties are not allowed.", rightTransform);

			var setLeft = leftExpression.TableNames;
			var setRight = rightExpression.TableNames;

			// We cannot support this, since left and right tables need to be referenced.
			Robustness.ValidateArgumentSatisfiesCondition(setLeft.Count == 1, "leftExpression", "The left expression '{0}' should have one data table.", leftExpression);
			// A transform may only refer to the Value column, never a table, so it can apply to
			// either side.
			Robustness.ValidateArgumentSatisfiesCondition(leftTransform.TableNames.Count == 0, "leftTransform", "The left transformation '{0}' should not reference a data table.", leftTransform);
			Robustness.ValidateArgumentSatisfiesCondition(setRight.Count == 1, "rightExpression", "The right expression '{0}' should have one data table.", rightExpression);
			Robustness.ValidateArgumentSatisfiesCondition(rightTransform.TableNames.Count == 0, "rightTransform", "The right transformation '{0}' should not reference a data table.", rightTransform);

			leftTable = setLeft.First();
			rightTable = setRight.First();

			// No table can be talking to itself.
			Robustness.ValidateArgumentSatisfiesCondition(!leftTable.EqualsOrdinal(rightTable), "leftExpression", "The table in the left expression '{0}' should not be equal to the data table in the right expression '{1}'.", leftExpression, rightExpression);

			// No table (and column) alias must be present
			Robustness.ValidateArgumentSatisfiesCondition(String.IsNullOrWhiteSpace(leftExpression.Alias), "leftExpression", "The left expression '{0}' should not contain alias (AS).", leftExpression);
			Robustness.ValidateArgumentSatisfiesCondition(String.IsNullOrWhiteSpace(leftTransform.Alias), "leftTransform", "The left transformation '{0}' should not contain alias (AS).", leftTransform);
			Robustness.ValidateArgumentSatisfiesCondition(String.IsNullOrWhiteSpace(rightExpression.Alias), "rightExpression", "The right expression '{0}' should not contain alias (AS).", rightExpression);
			Robustness.ValidateArgumentSatisfiesCondition(String.IsNullOrWhiteSpace(rightTransform.Alias), "rightTransform", "The right transformation '{0}' should not contain alias (AS).", rightTransform);
		}
	}
}
