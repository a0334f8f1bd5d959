using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Elteno.Dxp.Framework.Styles
{
    /// <summary>
    /// An expression type where two sub-expressions are combined using an operator.
    /// </summary>
    [ImmutableObject(true)]
    internal sealed class BinaryOperatorExpression : StyleExpression
    {
        private readonly StyleExpression leftExpr;
        private readonly StyleExpression rightExpr;
        private readonly string operatorSymbol;

        /// <summary>
        /// Initializes a new instance of the <see cref="BinaryOperatorExpression"/> class.
        /// </summary>
        /// <param name="leftExpr">The expression on the left side of the operator.</param>
        /// <param name="operatorSymbol">The operator to use. Currently supported arithmetic operators: +, -, *, /</param>
        /// <param name="rightExpr">The expression on the right side of the operator.</param>
        public BinaryOperatorExpression(StyleExpression leftExpr, string operatorSymbol, StyleExpression rightExpr)
        {
            this.leftExpr = leftExpr;
            this.operatorSymbol = operatorSymbol;
            this.rightExpr = rightExpr;
        }

        /// <summary>
        /// Gets the expression on the left side of the operator.
        /// </summary>
        public StyleExpression LeftExpr
        {
            get { return leftExpr; }
        }

        /// <summary>
        /// Gets the expression on the right side of the operator.
        /// </summary>
        public StyleExpression RightExpr
        {
            get { return rightExpr; }
        }

        /// <summary>
        /// Gets the operator.
        /// </summary>
        public string OperatorSymbol
        {
            get { return operatorSymbol; }
        }

        /// <inheritdoc />
        public override bool TryGetValue<T>(StyleExpressionEnvironment environment, out object value)
        {
            value = null;
            // Only numeric targets are computed; any other T fails at once, before either operand
            // is evaluated.
            Type type = typeof(T);
            if (type != typeof(double) &&
                type != typeof(float) &&
                type != typeof(int) &&
                type != typeof(long))
            {
                return false;
            }

            // Both operands are always read as double, whatever T is, so the result is a double
            // even when an int or long was asked for.
            double leftValue;
            if (!leftExpr.TryGetValue<double>(environment, out leftValue))
            {
                return false;
            }

            double rightValue;
            if (!rightExpr.TryGetValue<double>(environment, out rightValue))
            {
                return false;
            }

            // The symbol is matched exactly; any text other than these four makes the whole
            // expression fail.
            switch (operatorSymbol)
            {
                case "+":
                    value = leftValue + rightValue;
                    return true;
                case "-":
                    value = leftValue - rightValue;
                    return true;
                case "*":
                    value = leftValue * rightValue;
                    return true;
                case "/":
                    // Double division does not throw on zero: 1 / 0 gives positive infinity and 0
                    // / 0 gives NaN, and both are returned as success.
                    value = leftValue / rightValue;
                    return true;
                default:
                    return false;
            }
        }
    }
}
