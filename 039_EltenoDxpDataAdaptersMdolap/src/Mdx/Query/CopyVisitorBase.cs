/*
 * Rebuilds an MDX expression tree bottom-up with a visitor. The result is either a full copy or a
 * copy that shares unchanged subtrees with the input. Every Visit override first visits the node's
 * children, popping one result per child from a shared stack, then pushes exactly one node for
 * itself, so after a root's Accept returns the stack holds the rebuilt root, read through Result.
 * With copyAlways set, each node is reconstructed; otherwise the original node is pushed unless
 * some child result differs from the original child under !=, in which case only that node and its
 * ancestors are rebuilt. Derived visitors change the tree by overriding a Visit method and pushing
 * a replacement, which then spreads upward through these difference checks, and the three
 * protected helpers hold the shared child-visiting loops.
 */
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
  /// <summary>
  /// A custom visitor for creating a new copy of a MDX expression tree in the {@link ExpressibilityAnalyzer}.
  /// </summary>
  internal abstract class CopyVisitorBase : QueryVisitor
  {
    /// <summary>
    /// When true every visited node is rebuilt; when false original nodes are reused wherever none
    /// of their children came back different.
    /// </summary>
    private readonly bool copyAlways;
    /// <summary>
    /// Each parent pops a child's result right after visiting that child, so entries do not pile up
    /// with the depth of the tree; after a root's Accept one entry remains for Result.
    /// </summary>
    private readonly Stack<AbstractSyntaxTreeNode> stack = new Stack<AbstractSyntaxTreeNode>();

    /// <summary>
    /// Fixes the mode for the visitor's whole life; nothing in this class changes it afterwards.
    /// </summary>
    protected CopyVisitorBase(bool copyAlways)
    {
      this.copyAlways = copyAlways;
    }

    /// <summary>
    /// Returns the item at the top of the Stack and removes it from the Stack.
    /// </summary>
    public AbstractSyntaxTreeNode Result
    {
      // Reading this pops, so it yields the root only once per Accept; a second read, or a read
      // before any Accept, pops an empty stack and Stack<T>.Pop throws InvalidOperationException.
      // One visitor can handle several roots if Result is read after each.
      get { return stack.Pop(); }
    }

    /// <summary>
    /// Gets the stack of visited nodes.
    /// </summary>
    protected Stack<AbstractSyntaxTreeNode> Stack
    {
      // Lets derived visitors push their own replacement from an override; they must push exactly
      // one node per Visit, or the parent's Pop takes the wrong entry.
      get { return stack; }
    }

    #region QueryVisitor Members

    public override void Visit(Flag node)
    {
      // Leaf with nothing below it, so only the mode decides. In copy mode the new Flag is a
      // separate instance even when the input is a shared one such as Flag.Leaves.
      stack.Push(copyAlways ? new Flag(node.Value) : node);
    }

    public override void Visit(SetDefinitionExpression node)
    {
      Expression leftExpression;
      // A missing child is not visited and stays null in whatever node is pushed.
      if (node.Expression != null)
      {
        node.Expression.Accept(this);
        leftExpression = (Expression) stack.Pop();
      }
      else
        leftExpression = null;

      // The alias name is a plain string and is passed across unchanged; only the child expression
      // can trigger a rebuild outside copy mode.
      stack.Push(copyAlways || node.Expression != leftExpression ? new SetDefinitionExpression(leftExpression, node.AliasName) : node);
    }

    public override void Visit(IsExpression node)
    {
      bool createCopy;
      Expression left;
      Expression right;
      // VisitBinaryExpression already folds copyAlways into createCopy, so no separate mode check
      // is needed; the cast to AbstractSyntaxTreeNode only gives both branches of the conditional
      // a common type.
      VisitBinaryExpression(node, out left, out right, out createCopy);
      stack.Push(createCopy ? new IsExpression(left, right) : (AbstractSyntaxTreeNode) node);
    }

    public override void Visit(IsNullExpression node)
    {
      Expression leftExpression;
      if (node.Left != null)
      {
        node.Left.Accept(this);
        leftExpression = (Expression) stack.Pop();
      }
      else
        leftExpression = null;

      stack.Push(copyAlways || node.Left != leftExpression ? new IsNullExpression(leftExpression) : node);
    }

    public override void Visit(IsHierarchyLevelMemberExpression node)
    {
      LevelReference left;
      if (node.Left != null)
      {
        // The popped result is cast back to LevelReference, so an override that replaces a level
        // with a node of another type makes this cast throw InvalidCastException.
        node.Left.Accept(this);
        left = (LevelReference) stack.Pop();
      }
      else
        left = null;

      LevelReference namingLevel;
      if (node.NamingLevel != null)
      {
        node.NamingLevel.Accept(this);
        namingLevel = (LevelReference) stack.Pop();
      }
      else
        namingLevel = null;

      HierarchyMemberReference right;
      if (node.Right != null)
      {
        node.Right.Accept(this);
        right = (HierarchyMemberReference) stack.Pop();
      }
      else
        right = null;

      // Negated is a plain value copied as is; only the three child references decide whether a
      // new node is needed outside copy mode.
      stack.Push(copyAlways || node.Left != left || node.NamingLevel != namingLevel || node.Right != right ? new IsHierarchyLevelMemberExpression(left, namingLevel, right, node.Negated) : node);
    }

    public override void Visit(AndExpression node)
    {
      bool createCopy;
      Expression left;
      Expression right;
      VisitBinaryExpression(node, out left, out right, out createCopy);
      // Example in reuse mode for And(Eq(a, 1), b) where a subclass replaces 1 with 2: Eq sees its
      // right child changed and pushes a new Eq, so And also gets createCopy true and pushes a new
      // And, while a and b are reused as is.
      stack.Push(createCopy ? new AndExpression(left, right) : (AbstractSyntaxTreeNode) node);
    }

    public override void Visit(OrExpression node)
    {
      bool createCopy;
      Expression left;
      Expression right;
      VisitBinaryExpression(node, out left, out right, out createCopy);
      stack.Push(createCopy ? new OrExpression(left, right) : (AbstractSyntaxTreeNode) node);
    }

    public override void Visit(XorExpression node)
    {
      bool createCopy;
      Expression left;
      Expression right;
      VisitBinaryExpression(node, out left, out right, out createCopy);
      stack.Push(createCopy ? new XorExpression(left, right) : (AbstractSyntaxTreeNode) node);
    }

    public override void Visit(NotExpression node)
    {
      Expression operandExpression;

      if (node.Expression != null)
      {
        node.Expression.Accept(this);
        operandExpression = (Expression) stack.Pop();
      }
      else
        operandExpression = null;

      // Same single-child pattern as NotExpression's siblings: visit, pop, and rebuild only if the
      // operand changed or copy mode is on.
      stack.Push(copyAlways || node.Expression != operandExpression ? new NotExpression(operandExpression) : node);
    }

    public override void Visit(LessThanExpression node)
    {
      bool createCopy;
      Expression left;
      Expression right;
      VisitBinaryExpression(node, out left, out right, out createCopy);
      stack.Push(createCopy ? new LessThanExpression(left, right) : (AbstractSyntaxTreeNode) node);
    }

    public override void Visit(LessThanOrEqualToExpression node)
    {
      bool createCopy;
      Expression left;
      Expression right;
      VisitBinaryExpression(node, out left, out right, out createCopy);
      stack.Push(createCopy ? new LessThanOrEqualToExpression(left, right) : (AbstractSyntaxTreeNode) node);
    }

    public override void Visit(GreaterThanExpression node)
    {
      bool createCopy;
      Expression left;
      Expression right;
      VisitBinaryExpression(node, out left, out right, out createCopy);
      stack.Push(createCopy ? new GreaterThanExpression(left, right) : (AbstractSyntaxTreeNode) node);
    }

    public override void Visit(GreaterThanOrEqualToExpression node)
    {
      bool createCopy;
      Expression left;
      Expression right;
      VisitBinaryExpression(node, out left, out right, out createCopy);
      stack.Push(createCopy ? new GreaterThanOrEqualToExpression(left, right) : (AbstractSyntaxTreeNode) node);
    }

    public override void Visit(EqualsExpression node)
    {
      bool createCopy;
      Expression left;
      Expression right;
      VisitBinaryExpression(node, out left, out right, out createCopy);
      stack.Push(createCopy ? new EqualsExpression(left, right) : (AbstractSyntaxTreeNode) node);
    }

    public override void Visit(NotEqualsExpression node)
    {
      bool createCopy;
      Expression left;
      Expression right;
      VisitBinaryExpression(node, out left, out right, out createCopy);
      stack.Push(createCopy ? new NotEqualsExpression(left, right) : (AbstractSyntaxTreeNode) node);
    }

    public override void Visit(MemberRangeExpression node)
    {
      bool createCopy;
      Expression left;
      Expression right;
      VisitBinaryExpression(node, out left, out right, out createCopy);
      stack.Push(createCopy ? new MemberRangeExpression(left, right) : (AbstractSyntaxTreeNode) node);
    }

    public override void Visit(ConcatenationExpression node)
    {
      bool createCopy;
      Expression left;
      Expression right;
      VisitBinaryExpression(node, out left, out right, out createCopy);
      stack.Push(createCopy ? new ConcatenationExpression(left, right) : (AbstractSyntaxTreeNode) node);
    }

    public override void Visit(AddExpression node)
    {
      bool createCopy;
      IList<Expression> operands;
      // Add is treated as n-ary and all its operands go through VisitOperatorExpression, unlike
      // SubtractExpression below, which has exactly a left and right side.
      VisitOperatorExpression(node, out operands, out createCopy);
      stack.Push(createCopy ? new AddExpression(operands) : (AbstractSyntaxTreeNode) node);
    }

    public override void Visit(SubtractExpression node)
    {
      bool createCopy;
      Expression left;
      Expression right;
      VisitBinaryExpression(node, out left, out right, out createCopy);
      stack.Push(createCopy ? new SubtractExpression(left, right) : (AbstractSyntaxTreeNode) node);
    }

    public override void Visit(MultiplyExpression node)
    {
      bool createCopy;
      Expression left;
      Expression right;
      VisitBinaryExpression(node, out left, out right, out createCopy);
      stack.Push(createCopy ? new MultiplyExpression(left, right) : (AbstractSyntaxTreeNode) node);
    }

    public override void Visit(DivideExpression node)
    {
      bool createCopy;
      Expression left;
      Expression right;
      VisitBinaryExpression(node, out left, out right, out createCopy);
      stack.Push(createCopy ? new DivideExpression(left, right) : (AbstractSyntaxTreeNode) node);
    }

    public override void Visit(PowerExpression node)
    {
      bool createCopy;
      Expression left;
      Expression right;
      VisitBinaryExpression(node, out left, out right, out createCopy);
      stack.Push(createCopy ? new PowerExpression(left, right) : (AbstractSyntaxTreeNode) node);
    }

    public override void Visit(UnaryMinusExpression node)
    {
      Expression operandExpression;

      if (node.Expression != null)
      {
        node.Expression.Accept(this);
        operandExpression = (Expression) stack.Pop();
      }
      else
        operandExpression = null;

      stack.Push(copyAlways || node.Expression != operandExpression ? new UnaryMinusExpression(operandExpression) : node);
    }

    public override void Visit(CoalesceExpression node)
    {
      IList<Expression> parameters;
      bool createCopy;
      VisitList(node.Parameters, out parameters, out createCopy);

      // VisitList reports only element changes, so the mode has to be checked here as well.
      stack.Push(copyAlways || createCopy ? new CoalesceExpression(parameters) : node);
    }

    public override void Visit(SimpleCaseExpression node)
    {
      Expression condition;

      if (node.Condition != null)
      {
        node.Condition.Accept(this);
        condition = (Expression) stack.Pop();
      }
      else
        condition = null;

      IList<WhenClause> whenClauses;
      bool anyWasCopied;
      // When clauses are visited after the condition and before the else clause, so a derived
      // visitor sees the parts in that order.
      VisitList(node.WhenClauses, out whenClauses, out anyWasCopied);

      Expression elseClause;
      if (node.ElseClause != null)
      {
        node.ElseClause.Accept(this);
        elseClause = (Expression) stack.Pop();
      }
      else
        elseClause = null;

      // A new case node is built if the condition, the else clause or any when clause came back
      // different; otherwise the original node, with its original when-clause list, is reused and
      // the freshly built list is dropped.
      stack.Push(copyAlways || anyWasCopied || node.Condition != condition || node.ElseClause != elseClause ? new SimpleCaseExpression(condition, whenClauses, elseClause) : node);
    }

    public override void Visit(SearchedCaseExpression node)
    {
      IList<WhenClause> whenClauses;
      bool anyWasCopied;
      VisitList(node.WhenClauses, out whenClauses, out anyWasCopied);

      Expression elseClause;
      if (node.ElseClause != null)
      {
        node.ElseClause.Accept(this);
        elseClause = (Expression) stack.Pop();
      }
      else
        elseClause = null;

      stack.Push(copyAlways || anyWasCopied || node.ElseClause != elseClause ? new SearchedCaseExpression(whenClauses, elseClause) : node);
    }

    public override void Visit(WhenClause node)
    {
      Expression conditionExpression;

      if (node.Condition != null)
      {
        node.Condition.Accept(this);
        conditionExpression = (Expression) stack.Pop();
      }
      else
        conditionExpression = null;

      Expression resultExpression;
      if (node.Result != null)
      {
        node.Result.Accept(this);
        resultExpression = (Expression) stack.Pop();
      }
      else
        resultExpression = null;

      // Pushes a WhenClause, so VisitList with element type WhenClause can cast the popped entry
      // back without failing.
      stack.Push(copyAlways || node.Condition != conditionExpression || node.Result != resultExpression ? new WhenClause(conditionExpression, resultExpression) : node);
    }

    public override void Visit(Property node)
    {
      // Property, Null and the constant values below are leaves carrying only plain values, so a
      // copy is just reconstruction from those values.
      stack.Push(copyAlways ? new Property(node.Name) : node);
    }

    public override void Visit(AggregationFunctionCall node)
    {
      IList<Expression> parameters;
      bool createCopy;
      VisitList(node.Parameters, out parameters, out createCopy);

      stack.Push(copyAlways || createCopy ? new AggregationFunctionCall(node.Name, parameters) : node);
    }

    public override void Visit(FunctionCall node)
    {
      IList<Expression> parameters;
      bool createCopy;
      VisitList(node.Parameters, out parameters, out createCopy);

      stack.Push(copyAlways || createCopy ? new FunctionCall(node.Name, parameters) : node);
    }

    public override void Visit(Null node)
    {
      stack.Push(copyAlways ? new Null() : node);
    }

    public override void Visit(SetLiteral node)
    {
      IList<Expression> operands;
      bool createCopy;
      VisitList(node.Elements, out operands, out createCopy);

      stack.Push(copyAlways || createCopy ? new SetLiteral(operands) : node);
    }

    public override void Visit(TruthValue node)
    {
      stack.Push(copyAlways ? new TruthValue(node.Value) : node);
    }

    public override void Visit(StringValue node)
    {
      stack.Push(copyAlways ? new StringValue(node.Value) : node);
    }

    public override void Visit(IntegerValue node)
    {
      stack.Push(copyAlways ? new IntegerValue(node.Value) : node);
    }

    public override void Visit(DecimalValue node)
    {
      stack.Push(copyAlways ? new DecimalValue(node.Value) : node);
    }

    public override void Visit(FloatingPointValue node)
    {
      stack.Push(copyAlways ? new FloatingPointValue(node.Value) : node);
    }

    public override void Visit(DateTimeValue node)
    {
      stack.Push(copyAlways ? new DateTimeValue(node.Value) : node);
    }

    public override void Visit(SetReference node)
    {
      stack.Push(copyAlways ? new SetReference(node.UniqueName) : node);
    }

    public override void Visit(MeasureReference node)
    {
      stack.Push(copyAlways ? new MeasureReference(node.Measure) : node);
    }

    public override void Visit(HierarchyReference node)
    {
      stack.Push(copyAlways ? new HierarchyReference(node.Hierarchy) : node);
    }

    public override void Visit(LevelReference node)
    {
      // Level and UnderlyingLevel are handed to the new reference as they are; only the reference
      // node itself is new.
      stack.Push(copyAlways ? new LevelReference(node.Level, node.UnderlyingLevel) : node);
    }

    public override void Visit(HierarchyMemberNameReference node)
    {
      HierarchyReference hierarchy;
      if (node.Hierarchy != null)
      {
        node.Hierarchy.Accept(this);
        hierarchy = (HierarchyReference) stack.Pop();
      }
      else
        hierarchy = null;

      LevelReference ownerLevel;
      if (node.OwnerLevel != null)
      {
        node.OwnerLevel.Accept(this);
        ownerLevel = (LevelReference) stack.Pop();
      }
      else
        ownerLevel = null;

      LevelReference namingLevel;
      if (node.NamingLevel != null)
      {
        node.NamingLevel.Accept(this);
        namingLevel = (LevelReference) stack.Pop();
      }
      else
        namingLevel = null;

      // The member names are copied into a new list so the rebuilt reference does not share its
      // list with the original; a null list stays null.
      if (copyAlways || node.Hierarchy != hierarchy || node.OwnerLevel != ownerLevel || node.NamingLevel != namingLevel)
        stack.Push(new HierarchyMemberNameReference(hierarchy, ownerLevel, namingLevel, node.MemberNames == null ? null : new List<string>(node.MemberNames)));
      else
        stack.Push(node);
    }

    public override void Visit(HierarchyMemberKeyReference node)
    {
      HierarchyReference hierarchy;
      if (node.Hierarchy != null)
      {
        node.Hierarchy.Accept(this);
        hierarchy = (HierarchyReference) stack.Pop();
      }
      else
        hierarchy = null;

      LevelReference ownerLevel;
      if (node.OwnerLevel != null)
      {
        node.OwnerLevel.Accept(this);
        ownerLevel = (LevelReference) stack.Pop();
      }
      else
        ownerLevel = null;

      // The original UniqueName is passed as the member key, so the copy keeps the same key even
      // when its hierarchy or owner level was replaced.
      stack.Push(copyAlways || node.Hierarchy != hierarchy || node.OwnerLevel != ownerLevel ? new HierarchyMemberKeyReference(hierarchy, ownerLevel, node.UniqueName) : node);
    }

    public override void Visit(ColumnKeyExpression node)
    {
      DxpColumnIdentifier columnReference;

      if (node.ColumnReference != null)
      {
        node.ColumnReference.Accept(this);
        columnReference = (DxpColumnIdentifier) stack.Pop();
      }
      else
        columnReference = null;

      stack.Push(copyAlways || node.ColumnReference != columnReference ? new ColumnKeyExpression(columnReference) : node);
    }

    public override void Visit(DotExpression node)
    {
      IList<Expression> components;
      bool createCopy;
      VisitList(node.Components, out components, out createCopy);

      stack.Push(copyAlways || createCopy ? new DotExpression(components) : node);
    }

    public override void Visit(InHierarchyLevelMembersExpression node)
    {
      LevelReference left;
      if (node.Left != null)
      {
        node.Left.Accept(this);
        left = (LevelReference) stack.Pop();
      }
      else
        left = null;

      LevelReference namingLevel;
      if (node.NamingLevel != null)
      {
        node.NamingLevel.Accept(this);
        namingLevel = (LevelReference) stack.Pop();
      }
      else
        namingLevel = null;

      List<HierarchyMemberReference> right;
      // Set when any member comes back different from its original, mirroring the flag that
      // VisitList returns.
      bool createCopy = false;
      if (node.Right != null)
      {
        // The members are walked inline rather than through VisitList, with the same effect: each
        // visited in order, each result collected, one output entry per input entry.
        right = new List<HierarchyMemberReference>(node.Right.Count);
        foreach (HierarchyMemberReference element in node.Right)
        {
          element.Accept(this);
          HierarchyMemberReference rightCopy = (HierarchyMemberReference) stack.Pop();
          right.Add(rightCopy);
          createCopy |= element != rightCopy;
        }
      }
      else
        right = null;

      // Negated is carried over unchanged; the members list, the left level and the naming level
      // decide whether a new node is needed.
      stack.Push(copyAlways || createCopy || node.Left != left || node.NamingLevel != namingLevel ? new InHierarchyLevelMembersExpression(left, namingLevel, right, node.Negated) : node);
    }

    public override void Visit(ConvertExpression node)
    {
      Expression leftExpression;
      if (node.Operand != null)
      {
        node.Operand.Accept(this);
        leftExpression = (Expression) stack.Pop();
      }
      else
        leftExpression = null;

      // The target value type is passed through unchanged; only the operand can trigger a rebuild
      // outside copy mode.
      stack.Push(copyAlways || node.Operand != leftExpression ? new ConvertExpression(leftExpression, node.TargetSbdfValueType) : node);
    }

    #endregion

    /// <summary>
    /// Visit a binary expression.
    /// </summary>
    /// <param name="binaryExpression">The binary expression</param>
    /// <param name="left">The left expression.</param>
    /// <param name="right">The right expression.</param>
    /// <param name="createCopy">Copy flag</param>
    protected void VisitBinaryExpression(BinaryExpression binaryExpression, out Expression left, out Expression right, out bool createCopy)
    {
      // Left is visited before Right, and each result is popped right after its visit so the stack
      // returns to the depth it had before.
      if (binaryExpression.Left != null)
      {
        binaryExpression.Left.Accept(this);
        left = (Expression) stack.Pop();
      }
      else
        left = null;

      if (binaryExpression.Right != null)
      {
        binaryExpression.Right.Accept(this);
        right = (Expression) stack.Pop();
      }
      else
        right = null;

      // Includes the mode, so callers can push a new node whenever this is true without checking
      // copyAlways again.
      createCopy = copyAlways || binaryExpression.Left != left || binaryExpression.Right != right;
    }

    /// <summary>
    /// Visit a list of expression 
    /// </summary>
    /// <param name="expressionsToVisit">The expressions to visit</param>
    /// <param name="visitedExpressions">The visited expressions.</param>
    /// <param name="isAnyElementCopied">true if any element is copied.</param>
    protected void VisitList<T>(IList<T> expressionsToVisit, out IList<T> visitedExpressions, out bool isAnyElementCopied) where T : Expression
    {
      // Starts false so an empty list reports no change and an empty output list comes back.
      isAnyElementCopied = false;

      if (expressionsToVisit != null)
      {
        // The output has one entry per input, in the same order, even when nothing changed; the
        // caller then decides whether to use it or keep the original node.
        visitedExpressions = new List<T>(expressionsToVisit.Count);
        foreach (T element in expressionsToVisit)
        {
          element.Accept(this);
          T elementCopy = (T) stack.Pop();
          visitedExpressions.Add(elementCopy);
          // Example: for [a, b, c] with only b replaced by b2, the output is [a, b2, c] and the
          // flag ends true; with no replacements it ends false.
          isAnyElementCopied |= element != elementCopy;
        }
      }
      else
        visitedExpressions = null;
    }

    /// <summary>
    /// Visit an operator expression.
    /// </summary>
    /// <param name="operatorExpression">The operator expression.</param>
    /// <param name="operands">The operands</param>
    /// <param name="createCopy">Copy flag.</param>
    protected void VisitOperatorExpression(OperatorExpression operatorExpression, out IList<Expression> operands, out bool createCopy)
    {
      bool createOperandCopy = false;
      // The new list mirrors the operands one to one in their original order.
      operands = new List<Expression>(operatorExpression.Operands.Count);
      foreach (Expression operand in operatorExpression.Operands)
      {
        operand.Accept(this);
        Expression operandCopy = (Expression) stack.Pop();
        operands.Add(operandCopy);
        createOperandCopy |= operand != operandCopy;
      }
      
      // The non-short-circuit | gives the same value as || here, since both sides are plain
      // booleans with no side effects.
      createCopy = copyAlways | createOperandCopy;
    }
  }
}
