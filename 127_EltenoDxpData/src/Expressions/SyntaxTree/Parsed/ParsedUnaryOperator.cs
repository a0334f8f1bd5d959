/*
 * Represents a prefix operator, such as not, applied to a single expression. Equality is by value
 * over the operator text and the argument. The printer adds parentheses around composite
 * arguments.
 */
using System;
using System.Text;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
    [Serializable]
    [DoNotUseOutsideAssembly]
    [NotPersisted]
    sealed class ParsedUnaryOperator : ParsedSelectItem
    {
        private readonly String op;
        private readonly ParsedSelectItem argument;

        /// <summary>
        /// Rejects a null or empty operator and a null argument. The height is one more than the
        /// argument's.
        /// </summary>
        public ParsedUnaryOperator(String op, ParsedSelectItem argument, ParsedAlias alias, ASTLayoutInformation ast)
            : base(alias, ast, 1 + argument.Height)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("op", op);
            Robustness.ValidateArgumentNotNull("argument", argument);

            this.op = op;
            this.argument = argument;
        }

        public String Operator
        {
            get
            {
                return op;
            }
        }

        public ParsedSelectItem Argument
        {
            get
            {
                return argument;
            }
        }

        /// <summary>
        /// Always composite, so an enclosing unary operator wraps this node in parentheses when
        /// printing.
        /// </summary>
        public override bool Composite
        {
            get
            {
                return true;
            }
        }

        public override T Accept<T>(IParsedSelectItemVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <summary>
        /// Operator text is compared ordinally, so case matters, and Alias is ignored.
        /// </summary>
        public override bool Equals(Object obj)
        {
            ParsedUnaryOperator other = obj as ParsedUnaryOperator;
            if (other == null)
            {
                return false;
            }
            return other.op.EqualsOrdinal(op) && other.argument.Equals(argument);
        }

        public override int GetHashCode()
        {
            int hashCode = 23;
            hashCode = hashCode * 37 + op.GetHashCodeOrdinal();
            hashCode = hashCode * 37 + argument.GetHashCode();
            return hashCode;
        }

        protected override void PrettyPrintCore(PrettyPrintContext context, StringBuilder sb)
        {
            AddLineBreaks(context, sb);
            sb.Append(op);
            // Only the word operator not, matched case-insensitively, gets a space after it. Other
            // operators print directly against their operand.
            if (op.Equals("not", StringComparison.OrdinalIgnoreCase))
            {
                sb.Append(' ');
            }
            // Composite arguments are parenthesized. For example, '-' applied to another '-' unary
            // around a non-composite x prints -(-x).
            if (argument.Composite)
            {
                sb.Append('(');
            }
            argument.PrettyPrint(context, sb);
            if (argument.Composite)
            {
                sb.Append(')');
            }
        }

        protected override void AcceptCore(IParsedSqlAstVisitor visitor)
        {
            visitor.Visit(this);
        }

        protected override T AcceptCore<T>(IParsedSqlAstVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }
    }
}
