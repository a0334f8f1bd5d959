/*
 * Compares two StringValue operands, each resolved against the same Context, with the
 * case-sensitive ordinal string equality of C#; instances are built by the == and != operators of
 * StringValue rather than constructed directly.
 */
using System;

namespace Elteno.Dxp.Data.Adapters.Odbc.ConnectionContext
{
    internal class StringComp : ContextPredicate {
        internal StringComp(StringValue left, StringValue right, CompOp op) {
            this.Left = left;
            this.Right = right;
            this.Op = op;
        }

        internal enum CompOp {
            Equal,
            NotEqual
        }

        StringValue Left { get; }

        StringValue Right { get; }

        CompOp Op { get; }

        protected override bool EvaluateCore(Context context) {
            string left = Left.Evaluate(context);
            string right = Right.Evaluate(context);

            // Two null strings compare equal, and a null against any non-null string compares
            // unequal.
            switch (Op) {
                case CompOp.Equal:
                    return left == right;
                case CompOp.NotEqual:
                    return left != right;
                default:
                    // Reached only for a CompOp outside the two declared members, such as one
                    // produced by a cast.
                    throw new NotSupportedException(string.Format("Operator {0} is not supported.", Op));
            }
        }
    }
}
