/*
 * Renders an MDX query syntax tree as indented plain text for debugging. Debug creates a fresh
 * visitor, starts it on the root node through Accept, and returns what has built up in the
 * StringBuilder. Each Visit override hands its node to one of a few helpers (text node, one, two
 * or many operands, container, CASE). Each helper prints the node's runtime type name and then
 * raises indentLevel around the nested output. Write adds the indent only at the start of a line,
 * as tracked by isNewLine, and WriteLine ends a line only if text was written on it. An instance
 * carries mutable state, so each call to Debug uses a new one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx
{
    /// <summary>
    /// Support for debugging.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Verify design")]
    internal class QueryVisitorDebugger : QueryVisitor
    {
        /// <summary>
        /// Text repeated once per indent level; the constructor falls back to ". " when null is
        /// passed.
        /// </summary>
        private readonly string indentText;
        private readonly StringBuilder stringBuilder = new StringBuilder();
        /// <summary>
        /// Count of currently open DebugIndented scopes; each scope restores it in a finally block.
        /// </summary>
        private int indentLevel;
        /// <summary>
        /// Starts true so that the very first Write emits the (level-zero, empty) indent.
        /// </summary>
        private bool isNewLine = true;

        private QueryVisitorDebugger(string indentText)
        {
            this.indentText = indentText ?? ". ";
        }

        private string Indent
        {
            get
            {
                // Builds indentLevel asterisks and replaces them with indentText. For example,
                // level 2 with the default gives ". . ", and level 0 gives an empty string.
                return new string('*', indentLevel).ReplaceOrdinal("*", indentText);
            }
        }

        /// <summary>
        /// Accept dispatches to the Visit override matching the node's runtime type, so node must
        /// not be null.
        /// </summary>
        public static string Debug(AbstractSyntaxTreeNode node, string indentText)
        {
            var debugger = new QueryVisitorDebugger(indentText);
            node.Accept(debugger);
            return debugger.stringBuilder.ToString();
        }

        /// <summary>
        /// Passing null selects the default ". " indent.
        /// </summary>
        public static string Debug(AbstractSyntaxTreeNode node)
        {
            return Debug(node, null);
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Elteno.Dxp.Data.Adapters.Mdolap.Mdx.QueryVisitorDebugger.WriteText(System.String)", Justification = "Ignore")]
        private void WriteText([Localizable(false)]string text)
        {
            // Appends raw text without writing the indent and without clearing isNewLine, unlike
            // Write.
            stringBuilder.Append(text);
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Elteno.Dxp.Data.Adapters.Mdolap.Mdx.QueryVisitorDebugger.WriteText(System.String)", Justification = "Ignore")]
        private QueryVisitorDebugger Write(string format, params object[] args)
        {
            if (isNewLine)
            {
                WriteText(Indent);
                isNewLine = false;
            }

            // With no arguments the format is used verbatim, so braces in names or operator labels
            // are not parsed as placeholders. With arguments it is formatted invariantly; for
            // example "{0} - " with 3 gives "3 - ".
            var text = args.Length == 0
                ? format
                : string.Format(CultureInfo.InvariantCulture, format, args);
            WriteText(text);

            return this;
        }

        private QueryVisitorDebugger WriteLine()
        {
            // Skipping the newline when the line is already empty keeps nested visits, which end
            // their own lines, from leaving blank lines.
            if (!isNewLine)
            {
#pragma warning disable CA1303 // Do not pass literals as localized parameters
                stringBuilder.AppendLine();
#pragma warning restore CA1303 // Do not pass literals as localized parameters
                isNewLine = true;
            }

            return this;
        }

        /// <summary>
        /// When instance is non-null, prints its runtime type name on its own line at the current
        /// level. It then runs the action one level deeper.
        /// </summary>
        private void DebugIndented(object instance, Action action)
        {
            if (instance != null)
            {
                Write("{0}", instance.GetType().Name)
                    .WriteLine();
            }

            indentLevel++;
            try
            {
                action();
            }
            finally
            {
                // Runs in finally so the level is restored even if a nested visit throws.
                indentLevel--;
            }
        }

        private void DebugIndented(Action action)
        {
            DebugIndented(null, action);
        }

        private void DebugTextNode(object instance, [Localizable(false)]string text)
        {
            // The text lands one level below the node's type name.
            DebugIndented(instance, () => Write("{0}", text)
                .WriteLine());
        }

        private void DebugNodes(IEnumerable<AbstractSyntaxTreeNode> nodes)
        {
            // Items are numbered from 1.
            var n = 0;
            foreach (var node in nodes)
            {
                // The nested visit starts on this same line, so an item's type name follows the
                // prefix directly, as in "1 - FunctionCall".
                Write("{0} - ", ++n);

                if (node == null)
                {
                    // A null entry prints NULL instead of calling Accept on it.
                    Write("NULL");
                }
                else
                {
                    node.Accept(this);
                }

                WriteLine();
            }
        }

        /// <summary>
        /// Output order is the type name, then the optional container expression, then the
        /// operation label one level deeper. The contents' collection type follows two levels below
        /// the label, and the numbered items sit three levels below it.
        /// </summary>
        private void DebugContainer(
            object instance,
            Expression container,
            string operation,
            IEnumerable<Expression> contents)
        {
            DebugIndented(instance, () =>
            {
                // Only the IN/NOT IN visit supplies a container; every other caller passes null.
                if (container != null)
                {
                    container.Accept(this);
                    WriteLine();
                }

                Write(operation)
                    .WriteLine();

                DebugIndented(() =>
                {
                    // Passing contents as the instance prints the collection's runtime type name;
                    // contents must be non-null because DebugNodes enumerates it.
                    DebugIndented(contents, () => DebugNodes(contents));
                });
            });
        }

        private void DebugIdentifier(Identifier node)
        {
            DebugTextNode(node, node.UniqueName);
        }

        private void DebugConstantValue(ConstantValue node)
        {
            DebugTextNode(node, node.Image);
        }

        /// <summary>
        /// Prints the operator label one level below the type name and the operand one level
        /// further. A null operand is shown as "(null)".
        /// </summary>
        private void DebugSingleOperandExpression(object instance, string operatorText, AbstractSyntaxTreeNode operandNode)
        {
            DebugIndented(instance, () =>
            {
                Write(operatorText)
                    .WriteLine();

                DebugIndented(() =>
                {
                    if (operandNode == null)
                    {
                        WriteText("(null)");
                    }
                    else
                    {
                        operandNode.Accept(this);
                    }

                    WriteLine();
                });
            });
        }

        private void DebugSingleOperandExpression(string operatorText, AbstractSyntaxTreeNode operandNode)
        {
            DebugSingleOperandExpression(null, operatorText, operandNode);
        }

        /// <summary>
        /// The optional prefix label, used by WHEN clauses, comes first. Left and right are each
        /// printed one level deeper than the operator label between them. Both nodes must be
        /// non-null because Accept is called on them directly.
        /// </summary>
        private void DebugTwoOperandsExpression(object instance,
            string prefixText,
            AbstractSyntaxTreeNode leftNode,
            string operatorText,
            AbstractSyntaxTreeNode rightNode)
        {
            DebugIndented(instance, () =>
            {
                if (prefixText != null)
                {
                    Write(prefixText)
                        .WriteLine();
                }

                DebugIndented(() =>
                {
                    leftNode.Accept(this);
                    WriteLine();
                });

                Write(operatorText)
                    .WriteLine();

                DebugIndented(() =>
                {
                    rightNode.Accept(this);
                    WriteLine();
                });
            });
        }

        private void DebugTwoOperandsExpression(
            object instance,
            AbstractSyntaxTreeNode leftNode,
            string operatorText,
            AbstractSyntaxTreeNode rightNode)
        {
            DebugTwoOperandsExpression(instance, null, leftNode, operatorText, rightNode);
        }

        private void DebugNaryOperandsExpression(
            AbstractSyntaxTreeNode node,
            IEnumerable<Expression> childNodes,
            string operatorText)
        {
            // The operator label goes between operands but not before the first. For example,
            // operands a, b, c with "+" print a, +, b, +, c, all at the same level.
            DebugIndented(node, () =>
            {
                var first = true;
                foreach (var operand in childNodes)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        Write(operatorText)
                            .WriteLine();
                    }

                    operand.Accept(this);
                    WriteLine();
                }
            });
        }

        private void DebugOperatorExpression(OperatorExpression node)
        {
            // Used for addition, whose operands are a list rather than a left/right pair.
            DebugNaryOperandsExpression(node, node.Operands, node.OperatorImage);
        }

        private void DebugBinaryExpression(BinaryExpression node)
        {
            DebugTwoOperandsExpression(node, node.Left, node.OperatorImage, node.Right);
        }

        private void DebugUnaryExpression(UnaryExpression node)
        {
            DebugSingleOperandExpression(node, node.OperatorImage, node.Expression);
        }

        /// <summary>
        /// CASE is printed first, then the optional condition (simple CASE only), then the WHEN
        /// clauses as a numbered list two levels down. ELSE comes last as a single-operand
        /// expression, so a missing else clause shows "(null)".
        /// </summary>
        private void DebugCaseExpression(
            object instance,
            Expression condition,
            IEnumerable<WhenClause> whenClauses,
            Expression elseClause)
        {
            DebugIndented(instance, () =>
            {
                Write("{0}", "CASE")
                    .WriteLine();

                if (condition != null)
                {
                    // Passing condition as the instance prints its type name here. The condition's
                    // own Visit then prints the type name again one level deeper.
                    DebugIndented(condition, () => condition.Accept(this));
                }

                DebugIndented(() =>
                {
                    DebugIndented(whenClauses, () => DebugNodes(whenClauses));
                });

                DebugSingleOperandExpression("ELSE", elseClause);
            });
        }

        public override void Visit(Flag node)
        {
            DebugTextNode(node, node.Value);
        }

        /// <summary>
        /// Prints the alias name one level below the type name and the defining expression one
        /// level further, or "(null)" when there is none.
        /// </summary>
        public override void Visit(SetDefinitionExpression node)
        {
            DebugIndented(node, () =>
            {
                Write("{0}", node.AliasName)
                    .WriteLine();

                DebugIndented(() =>
                {
                    if (node.Expression == null)
                    {
                        WriteText("(null)");
                    }
                    else
                    {
                        node.Expression.Accept(this);
                    }

                    WriteLine();
                });
            });
        }

        public override void Visit(IsExpression node)
        {
            DebugBinaryExpression(node);
        }

        public override void Visit(IsNullExpression node)
        {
            // The Left operand is the only one shown, under the "IS NULL" label.
            DebugSingleOperandExpression(node, "IS NULL", node.Left);
        }

        public override void Visit(IsHierarchyLevelMemberExpression node)
        {
            // Negated picks the label; both labels keep a trailing space.
            DebugTwoOperandsExpression(node, node.Left, node.Negated ? "NOT IS " : "IS ", node.Right);
        }

        public override void Visit(AndExpression node)
        {
            DebugBinaryExpression(node);
        }

        public override void Visit(OrExpression node)
        {
            DebugBinaryExpression(node);
        }

        public override void Visit(XorExpression node)
        {
            DebugBinaryExpression(node);
        }

        public override void Visit(NotExpression node)
        {
            DebugUnaryExpression(node);
        }

        public override void Visit(LessThanExpression node)
        {
            DebugBinaryExpression(node);
        }

        public override void Visit(LessThanOrEqualToExpression node)
        {
            DebugBinaryExpression(node);
        }

        public override void Visit(GreaterThanExpression node)
        {
            DebugBinaryExpression(node);
        }

        public override void Visit(GreaterThanOrEqualToExpression node)
        {
            DebugBinaryExpression(node);
        }

        public override void Visit(EqualsExpression node)
        {
            DebugBinaryExpression(node);
        }

        public override void Visit(NotEqualsExpression node)
        {
            DebugBinaryExpression(node);
        }

        public override void Visit(MemberRangeExpression node)
        {
            DebugBinaryExpression(node);
        }

        public override void Visit(ConcatenationExpression node)
        {
            DebugBinaryExpression(node);
        }

        public override void Visit(AddExpression node)
        {
            // Addition goes through the n-ary helper, while the other arithmetic operators use the
            // left/right form.
            DebugOperatorExpression(node);
        }

        public override void Visit(SubtractExpression node)
        {
            DebugBinaryExpression(node);
        }

        public override void Visit(MultiplyExpression node)
        {
            DebugBinaryExpression(node);
        }

        public override void Visit(DivideExpression node)
        {
            DebugBinaryExpression(node);
        }

        public override void Visit(PowerExpression node)
        {
            DebugBinaryExpression(node);
        }

        public override void Visit(UnaryMinusExpression node)
        {
            DebugUnaryExpression(node);
        }

        public override void Visit(CoalesceExpression node)
        {
            // Coalesce arguments are printed as a numbered list under a fixed "Coalesce" label.
            DebugContainer(node, null, "Coalesce", node.Parameters);
        }

        public override void Visit(SimpleCaseExpression node)
        {
            DebugCaseExpression(node, node.Condition, node.WhenClauses, node.ElseClause);
        }

        public override void Visit(SearchedCaseExpression node)
        {
            // A searched CASE has no condition, so null skips that section.
            DebugCaseExpression(node, null, node.WhenClauses, node.ElseClause);
        }

        public override void Visit(WhenClause node)
        {
            // Prints "When", then the condition, then "Then", then the result.
            DebugTwoOperandsExpression(node, "When", node.Condition, "Then", node.Result);
        }

        public override void Visit(Property node)
        {
            DebugTextNode(node, node.Name);
        }

        public override void Visit(AggregationFunctionCall node)
        {
            // Aggregation and ordinary function calls share one layout, with the function name as
            // the label and the parameters as a numbered list.
            DebugContainer(node, null, node.Name, node.Parameters);
        }

        public override void Visit(FunctionCall node)
        {
            DebugContainer(node, null, node.Name, node.Parameters);
        }

        public override void Visit(Null node)
        {
            // A null literal node is printed as the fixed text "(null)".
            DebugTextNode(node, "(null)");
        }

        public override void Visit(SetLiteral node)
        {
            DebugContainer(node, null, "SET", node.Elements);
        }

        public override void Visit(TruthValue node)
        {
            DebugConstantValue(node);
        }

        public override void Visit(StringValue node)
        {
            DebugConstantValue(node);
        }

        public override void Visit(IntegerValue node)
        {
            DebugConstantValue(node);
        }

        public override void Visit(DecimalValue node)
        {
            DebugConstantValue(node);
        }

        public override void Visit(FloatingPointValue node)
        {
            DebugConstantValue(node);
        }

        public override void Visit(DateTimeValue node)
        {
            DebugConstantValue(node);
        }

        public override void Visit(SetReference node)
        {
            DebugIdentifier(node);
        }

        public override void Visit(MeasureReference node)
        {
            DebugIdentifier(node);
        }

        public override void Visit(HierarchyReference node)
        {
            DebugIdentifier(node);
        }

        public override void Visit(LevelReference node)
        {
            DebugIdentifier(node);
        }

        public override void Visit(HierarchyMemberNameReference node)
        {
            DebugIdentifier(node);
        }

        public override void Visit(HierarchyMemberKeyReference node)
        {
            DebugIdentifier(node);
        }

        public override void Visit(ColumnKeyExpression node)
        {
            DebugSingleOperandExpression(node, "Key of", node.ColumnReference);
        }

        public override void Visit(DotExpression node)
        {
            DebugContainer(node, null, "DOT", node.Components);
        }

        public override void Visit(InHierarchyLevelMembersExpression node)
        {
            // Left is printed as the container ahead of the IN/NOT IN label, and the right-hand
            // members follow as a numbered list.
            DebugContainer(node, node.Left, node.Negated ? "NOT IN" : "IN", node.Right);
        }

        public override void Visit(ConvertExpression node)
        {
            // The target type is concatenated into the label, which Write then uses verbatim
            // because no format arguments are passed.
            DebugSingleOperandExpression(node, "Convert to " + node.TargetSbdfValueType, node.Operand);
        }
    }
}
