/*
 * Writes SQL function calls as text through a fixed series of overridable steps: initiator, name,
 * opening separator, comma-separated arguments and terminator. The base steps give plain calls
 * such as NAME(a,b). The ODBC variant overrides only the initiator and terminator to wrap the same
 * call as { fn NAME(a,b)}. Two shared static instances cover the two styles.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    internal abstract class FunctionCallFormatter : IFunctionCallFormatter
    {
        /// <summary>
        /// Appends every part and then reports success whatever the input.
        /// </summary>
        public virtual bool TryFormat(SqlFunctionCall value, IQueryFormatAppender appender)
        {
            FormatInitiator(value, appender);
            FormatName(value, appender);
            FormatSeparator(value, appender);
            FormatArguments(value.Parameters, appender);
            FormatTerminator(value, appender);
            return true;
        }

        protected virtual void FormatTerminator(SqlFunctionCall value, IQueryFormatAppender appender)
        {
            appender.Append(")");
        }

        protected virtual void FormatSeparator(SqlFunctionCall value, IQueryFormatAppender appender)
        {
            appender.Append("(");
        }

        protected virtual void FormatInitiator(SqlFunctionCall value, IQueryFormatAppender appender)
        {
        }

        protected virtual void FormatName(SqlFunctionCall value, IQueryFormatAppender appender)
        {
            appender.Append(value.Name);
        }

        protected virtual void FormatArguments(IList<SqlExpression> valueParameters, IQueryFormatAppender appender)
        {
            // With no parameters nothing is written between the parentheses, e.g. NOW() or { fn
            // NOW()}.
            if (valueParameters == null || !valueParameters.Any())
            {
                return;
            }

            // Arguments are appended as expressions and separated by commas without spaces, so
            // three arguments give a,b,c.
            appender.Append(valueParameters[0]);
            for (int i = 1; i < valueParameters.Count; i++)
            {
                appender.Append(",");
                appender.Append(valueParameters[i]);
            }
        }

        internal static FunctionCallFormatter Sql92 { get; } = new Sql92FunctionCallFormatter();

        internal static FunctionCallFormatter Odbc { get; } = new OdbcFunctionCallFormatter();

        /// <summary>
        /// Keeps every default step, giving the plain NAME(args) form.
        /// </summary>
        internal class Sql92FunctionCallFormatter : FunctionCallFormatter
        {
        }

        internal class OdbcFunctionCallFormatter : FunctionCallFormatter
        {
            protected override void FormatInitiator(SqlFunctionCall value, IQueryFormatAppender appender)
            {
                appender.Append("{ fn ");
            }

            protected override void FormatTerminator(SqlFunctionCall value, IQueryFormatAppender appender)
            {
                // Closes both the argument list and the escape brace that the initiator opened.
                appender.Append(")}");
            }
        }
    }
}
