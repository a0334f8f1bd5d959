/*
 * Holds either a successfully built expression or the expression exception that prevented it. Each
 * constructor rejects null, so exactly one of the two fields is set.
 */
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Internal.Utilities;
using System;

namespace Elteno.Dxp.Data.Expressions
{
    internal sealed class ExpressionOrException<TExpression, TException>
        where TExpression : AbstractExpression2
        where TException : ExpressionException
    {
        private readonly TExpression expression;
        private readonly TException exception;

        public ExpressionOrException(TExpression expression)
        {
            Robustness.ValidateArgumentNotNull(nameof(expression), expression);
            this.expression = expression;
        }

        public ExpressionOrException(TException exception)
        {
            Robustness.ValidateArgumentNotNull(nameof(exception), exception);
            this.exception = exception;
        }

        public bool IsValid => this.Expression != null;

        public TExpression Expression => this.expression;

        public TException Exception => this.exception;

        /// <summary>
        /// Read these messages only when IsValid is false, because the exception field is set only
        /// by the exception constructor.
        /// </summary>
        public string ErrorMessage => this.exception.Message;

        public string ErrorDisplayMessage => ExceptionHelper.GetUserMessage(this.exception);

        public bool TryGetExpression(out TExpression e)
        {
            e = this.expression;
            // Returns true only for an instance built from an expression; otherwise e is left
            // null.
            return !(e is null);
        }
    }
}
