using System.Collections.Generic;
using System.Linq;

using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx;
/// <summary>
/// Walks an MDX query and carries out simplifications if possible:
/// (like unions, intersections etc...)
/// 
/// WARNING: the output of this class might not always be
/// valid MDX.... 
/// </summary>
internal class MdxSimplificationVisitor : CopyVisitorBase {
    /// <summary>
    /// Visits the several sub-nodes of the AST and simplifies it if possible.
    /// </summary>
    /// <param name="expression">The expression.</param>
    public static Expression Simplify(Expression expression) {
        var simplifier = new MdxSimplificationVisitor();
        expression.Accept(simplifier);

        var simplified = (Expression)simplifier.Result;
        // With no set definitions there is nothing to unwrap, so the second and third walks are
        // skipped.
        if (simplifier.setDefinitions.Count == 0) {
            return simplified;
        }

        // Find the names of all referenced sets
        var referencedSetsCollector = new CollectSetReferenceNames();
        simplified.Accept(referencedSetsCollector);

        // Find out which of the set definitions are not referred from anywhere
        var unreferencedSets = new SortedSet<string>(simplifier.setDefinitions.Except(referencedSetsCollector.ReferencedSets));
        if (unreferencedSets.Count == 0) {
            // All defined sets are referenced - so we can make no simplifications
            return simplified;
        }

        // In the remaining query we unwrap those set definitions that are not referred from anywhere
        var unwrapper = new UnwrapUnreferencedSetDefinitionExpressions(unreferencedSets);
        simplified.Accept(unwrapper);
        return (Expression) unwrapper.Result;
    }

    /// <summary>
    /// A sorted set, so an alias defined more than once is recorded once.
    /// </summary>
    private readonly SortedSet<string> setDefinitions = [];

    /// <summary>
    /// Initializes a new instance of the <see cref="MdxSimplificationVisitor"/> class.
    /// </summary>
    protected MdxSimplificationVisitor() : base(false) { }

    /// <summary>
    /// Processes the <see cref="FunctionCall"/> node.
    /// </summary>
    /// <remarks>
    /// Implements any simplifications which can be done for specific instances of <see cref="FunctionCall"/> nodes.
    /// Currently the only simplifications implemented are for the UNION function.
    /// </remarks>
    /// <param name="node">The <see cref="FunctionCall"/> node to process.</param>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell", "S2178:Short-circuit logic should be used in boolean contexts", Justification = "Result of functions should be independent of each other")]
    public override void Visit(FunctionCall node) {
        // The name match ignores case, so "Union" and "union" are handled too.
        if (node.Name.ToUpperInvariant() != "UNION") {
            base.Visit(node);
            return;
        }

        // Make copies of the union's operands (a side effect of this is that the two operands get removed from the stack, which is just what we want)
        node.Parameters[0].Accept(this);
        // Visiting a parameter pushes its copy; popping here keeps the stack balanced before the
        // result is pushed.
        var leftCopy = (Expression)Stack.Pop();
        node.Parameters[1].Accept(this);
        var rightCopy = (Expression)Stack.Pop();

        // Non-short-circuit '&' is deliberate: both attempts run, even when the first one
        // succeeds.
        if (!TrySimplifyUnion(leftCopy, rightCopy) && !TrySimplifyUnionOfExcepts(leftCopy, rightCopy)) {
            // No simplification could be done, so we return the original UNION function call expression
            if (ReferenceEquals(leftCopy, node.Parameters[0]) && ReferenceEquals(rightCopy, node.Parameters[1])) {
                // If the node hasn't changed we just swap the original node back onto the stack
                Stack.Push(node);
            } else {
                // One or both operands where changed, we need to create a new node as substitute
                Stack.Push(new FunctionCall(node.Name, new List<Expression>(2) { leftCopy, rightCopy }));
            }
        }
    }

    /// <summary>
    /// Registers a defined set and visits the expression contained in the definition.
    /// </summary>
    /// <param name="node">The <see cref="SetDefinitionExpression"/> to process.</param>
    public override void Visit(SetDefinitionExpression node) {
        // Recorded before visiting, so definitions nested inside this expression are collected as
        // well.
        setDefinitions.Add(node.AliasName);
        base.Visit(node);
    }

    /// <summary>
    /// Tries to perform simplification on an expression of the form X UNION Y
    /// Which will be simplified into {set(X), set(Y}
    /// </summary>
    /// <param name="left">X</param>
    /// <param name="right">Y</param>
    /// <returns>true if simplification was successfull, otherwise false</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Performance", "CA1822:Mark members as static", Justification = "Need instance to turn into Method Group; Yields behavior")]
    protected virtual bool TrySimplifyUnion(Expression left, Expression right) {
        var leftSet = left as SetLiteral;
        if (leftSet == null) {
            return false;
        }

        var rightSet = right as SetLiteral;
        if (rightSet == null) {
            return false;
        }

        // Duplicates are removed by structural comparison and the elements end up in comparer
        // order, not in source order; for example {a,b} union {b,c} gives {a,b,c}.
        var elementSet = new SortedSet<Expression>(leftSet.Elements, new ExpressionStructuralComparer());
        elementSet.UnionWith(rightSet.Elements);

        // Success means the merged literal is already on the stack; the caller must not push
        // again.
        Stack.Push(new SetLiteral(elementSet));
        return true;
    }

    /// <summary>
    /// Tries to perform simplification on an expression of the form ((X \ Y) UNION (X \ Z))
    /// Which will optionally be simplified into    (X - (Y Intersection Z))
    /// only perform simplification if:
    ///     - exceptLeft's Left operand == exceptRight's Left operand
    ///     - exceptLeft's Left operand == {SetDef.Expr} and exceptRight's Left == {SetRef}.Name
    ///     - exceptRight's Left operand == {SetDef.Expr} and exceptLeft's Left == {SetRef}.Name
    /// </summary>
    /// <param name="left">((X \ Y)</param>
    /// <param name="right">(X \ Z))</param>
    /// <returns>true if simplification was successfull, otherwise false</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Performance", "CA1822:Mark members as static", Justification = "Need instance to turn into Method Group; Yields behavior")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell", "S2178:Short-circuit logic should be used in boolean contexts", Justification = "Result of functions should be independent of each other")]
    protected virtual bool TrySimplifyUnionOfExcepts(Expression left, Expression right) {
        var exceptLeft = left as FunctionCall;
        if (exceptLeft == null || !exceptLeft.Name.ToUpperInvariant().Equals("EXCEPT")) {
            return false;
        }

        var exceptRight = right as FunctionCall;
        if (exceptRight == null || !exceptRight.Name.ToUpperInvariant().Equals("EXCEPT")) {
            return false;
        }

        var leftExceptedSet = exceptLeft.Parameters[0];
        // Operands that are structurally equal can be combined directly; otherwise one side may be
        // a definition and the other a reference to it.
        if (leftExceptedSet.StructuralCompareTo(exceptRight.Parameters[0]) != 0) {
            // See if exceptLeft's left operand is a subselect
            var leftSubSelect = leftExceptedSet as SetDefinitionExpression;
            var rightSubSelect = exceptRight.Parameters[0] as SetReference;
            // The first pairing failed, so the roles are swapped to try the definition on the
            // right and the reference on the left.
            if (rightSubSelect == null) {
                // Or if exceptRight's left operand it a subselect
                leftSubSelect = exceptRight.Parameters[0] as SetDefinitionExpression;
                rightSubSelect = leftExceptedSet as SetReference;
            }

            // The alias of the definition must match the name of the reference exactly, with
            // case-sensitive ordinal comparison.
            if (rightSubSelect == null || leftSubSelect == null || !leftSubSelect.AliasName.Equals(rightSubSelect.UniqueName)) {
                // Not a subselect/reference either
                return false;
            }

            // The definition is kept, so the alias stays defined in the new EXCEPT and the
            // reference that is dropped is not needed.
            leftExceptedSet = leftSubSelect;
        }

        // Make an intersection between the right-hand parameters of the two Except's
        var intersection = new FunctionCall("INTERSECT", new List<Expression>(2) { exceptLeft.Parameters[1], exceptRight.Parameters[1] });

        // Make an new except with the intersection
        var newExcept = new FunctionCall("EXCEPT", new List<Expression>(2) { leftExceptedSet, intersection });
        Stack.Push(newExcept);
        return true;
    }

    /// <summary>
    /// Visits an expression tree and collects the name of all <see cref="SetReference"/> nodes encountered.
    /// </summary>
    private sealed class CollectSetReferenceNames : QueryWalker {
        private readonly SortedSet<string> setReferences = [];

        internal IEnumerable<string> ReferencedSets {
            get {
                return setReferences;
            }
        }

        public override void Visit(SetReference node) {
            setReferences.Add(node.UniqueName);
            // Base walk continues so that references nested deeper are collected too.
            base.Visit(node);
        }
    }

    /// <summary>
    /// Unwraps all defined sets that are not referenced anywhere.
    /// </summary>
    /// <remarks>
    /// Example:
    ///   SELECT SUB(Foo, SUB(Bar, Baz)) FROM (SELECT (A + B, C) FROM (SELECT Quux))
    ///
    /// First, a list of the defined sets is compiled:
    ///   Foo = SELECT (A + B, C) FROM (SELECT Quux)
    ///   Bar = SELECT Quux
    ///
    /// Then all referenced sets are found, and the unreferenced sets are deduced
    /// Referenced sets: Bar
    /// Unreferenced sets: Foo
    /// 
    /// Finally, the unreferenced sets are unwrapped and replaced by their contained expressions
    /// SELECT SUB(SELECT (A + B, C) FROM (SELECT Quux), SUB(Bar, Baz)) FROM (SELECT Quux)
    /// </remarks>
    private class UnwrapUnreferencedSetDefinitionExpressions : CopyVisitorBase {
        private readonly SortedSet<string> unreferencedSetDefinitions;

        internal UnwrapUnreferencedSetDefinitionExpressions(SortedSet<string> unreferencedSetDefinitions)
            : base(false) {
            this.unreferencedSetDefinitions = unreferencedSetDefinitions;
        }

        public override void Visit(SetDefinitionExpression node) {
            // Children are handled first, so nested unreferenced definitions are already unwrapped
            // inside the copy.
            base.Visit(node);
            
            // After base.visit, the top expression on the stack will be a copy of the set expression expression
            if (unreferencedSetDefinitions.Contains(node.AliasName)) {
                // Only the alias wrapper is dropped; its copied expression takes its place on the
                // stack.
                var setExpression = (SetDefinitionExpression)Stack.Pop();
                Stack.Push(setExpression.Expression);
            }
        }
    }
}
