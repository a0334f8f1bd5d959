/*
 * Compares two VersionValue operands resolved against the same Context using System.Version
 * ordering, which compares major, minor, build and revision in turn. Instances come from the
 * comparison operators of VersionValue.
 */
using System;

namespace Elteno.Dxp.Data.Adapters.Odbc.ConnectionContext
{
    internal class VersionComp : ContextPredicate {
        internal VersionComp(VersionValue left, VersionValue right, CompOp op) {
            this.Left = left;
            this.Right = right;
            this.Op = op;
        }

        internal enum CompOp {
            Less,
            LessOrEqual,
            Equal,
            Greater,
            GreaterOrEqual,
            NotEqual
        }

        VersionValue Left { get; }

        VersionValue Right { get; }

        CompOp Op { get; }

        protected override bool EvaluateCore(Context context) {
            // Driver and DBMS operands parse their version strings here, so a malformed version
            // surfaces as an exception from this method.
            Version left = Left.Evaluate(context);
            Version right = Right.Evaluate(context);

            // Ordering is numeric per component, so 10.0 is greater than 9.5; an undefined build
            // counts as -1, so 2.0 is less than 2.0.0.
            switch (Op) {
                case CompOp.Less:
                    return left < right;
                case CompOp.LessOrEqual:
                    return left <= right;
                case CompOp.Equal:
                    return left == right;
                case CompOp.Greater:
                    return left > right;
                case CompOp.GreaterOrEqual:
                    return left >= right;
                case CompOp.NotEqual:
                    return left != right;
                default:
                    throw new NotSupportedException(string.Format("Operator {0} is not supported.", Op));
            }
        }
    }
}
