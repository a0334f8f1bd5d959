/*
 * Routes each join kind to a formatter chosen once from the driver's reported capabilities, and
 * refuses kinds the driver lacks. Create reads the OuterJoins and SQL-92 join flags and stores,
 * per join kind, either one of two shared static formatters or null. Each Format overload then
 * checks its slot and either delegates or throws a DataAdapterException naming the operation. The
 * instance holds no state beyond these six slots.
 */
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;
using Elteno.Dxp.Data.Access.Odbc.Info;

namespace Elteno.Dxp.Data.Adapters.Odbc.Formatting
{
    internal class JoinFormatter : IJoinFormatter
    {
        /// <summary>
        /// Shared by every JoinFormatter instance; since only Create builds instances, a slot only
        /// ever holds one of these two or null.
        /// </summary>
        private static readonly IJoinFormatter OdbcFormatter = new OdbcJoinFormatter();
        private static readonly IJoinFormatter Sql92Formatter = new Sql92JoinFormatter();

        /// <summary>
        /// A null slot means the driver reports no support for that join kind.
        /// </summary>
        private readonly IJoinFormatter leftOuterJoinFormatter;
        private readonly IJoinFormatter innerJoinFormatter;
        private readonly IJoinFormatter rightOuterJoinFormatter;
        private readonly IJoinFormatter fullOuterJoinFormatter;
        private readonly IJoinFormatter crossJoinFormatter;
        private readonly IJoinFormatter unionJoinFormatter;

        private JoinFormatter(
            IJoinFormatter leftOuterJoinFormatter,
            IJoinFormatter innerJoinFormatter,
            IJoinFormatter rightOuterJoinFormatter,
            IJoinFormatter fullOuterJoinFormatter,
            IJoinFormatter crossJoinFormatter,
            IJoinFormatter unionJoinFormatter)
        {
            this.leftOuterJoinFormatter = leftOuterJoinFormatter;
            this.innerJoinFormatter = innerJoinFormatter;
            this.rightOuterJoinFormatter = rightOuterJoinFormatter;
            this.fullOuterJoinFormatter = fullOuterJoinFormatter;
            this.crossJoinFormatter = crossJoinFormatter;
            this.unionJoinFormatter = unionJoinFormatter;
        }

        public static IJoinFormatter Create(
            OuterJoins outerJoins, Sql92RelationalJoinOperators sql92Joins)
        {
            // For left, right and full outer joins the OuterJoins flag wins over the SQL-92 flag;
            // inner, cross and union use only the SQL-92 flags. Example: LeftSupport in outerJoins
            // and InnerJoin plus RightOuterJoin in sql92Joins give left = OdbcFormatter, inner =
            // Sql92Formatter, right = Sql92Formatter, and null for full, cross and union, so
            // formatting a cross join then throws.
            return new JoinFormatter(
                outerJoins.HasFlag(OuterJoins.LeftSupport) ? OdbcFormatter : sql92Joins.HasFlag(Sql92RelationalJoinOperators.LeftOuterJoin) ? Sql92Formatter : null,
                sql92Joins.HasFlag(Sql92RelationalJoinOperators.InnerJoin) ? Sql92Formatter : null,
                outerJoins.HasFlag(OuterJoins.RightSupport) ? OdbcFormatter : sql92Joins.HasFlag(Sql92RelationalJoinOperators.RightOuterJoin) ? Sql92Formatter : null,
                outerJoins.HasFlag(OuterJoins.FullSupport) ? OdbcFormatter : sql92Joins.HasFlag(Sql92RelationalJoinOperators.FullOuterJoin) ? Sql92Formatter : null,
                sql92Joins.HasFlag(Sql92RelationalJoinOperators.CrossJoin) ? Sql92Formatter : null,
                sql92Joins.HasFlag(Sql92RelationalJoinOperators.Union) ? Sql92Formatter : null);
        }

        public void Format(SqlLeftOuterJoinOperation value, IQueryFormatAppender appender)
        {
            // Support is checked at format time rather than in Create, so an unsupported kind only
            // fails when a query actually contains it.
            if (this.leftOuterJoinFormatter == null)
            {
                throw new DataAdapterException("Driver does not support join operation: LEFT OUTER JOIN");
            }
            this.leftOuterJoinFormatter.Format(value, appender);
        }

        public void Format(SqlInnerJoinOperation value, IQueryFormatAppender appender)
        {
            if (this.innerJoinFormatter == null)
            {
                throw new DataAdapterException("Driver does not support join operation: INNER JOIN");
            }
            this.innerJoinFormatter.Format(value, appender);
        }

        public void Format(SqlRightOuterJoinOperation value, IQueryFormatAppender appender)
        {
            if (this.rightOuterJoinFormatter == null)
            {
                throw new DataAdapterException("Driver does not support join operation: RIGHT OUTER JOIN");
            }
            this.rightOuterJoinFormatter.Format(value, appender);
        }

        public void Format(SqlFullOuterJoinOperation value, IQueryFormatAppender appender)
        {
            if (this.fullOuterJoinFormatter == null)
            {
                throw new DataAdapterException("Driver does not support join operation: FULL OUTER JOIN");
            }
            this.fullOuterJoinFormatter.Format(value, appender);
        }

        public void Format(SqlCrossJoinOperation value, IQueryFormatAppender appender)
        {
            if (this.crossJoinFormatter == null)
            {
                throw new DataAdapterException("Driver does not support join operation: CROSS JOIN");
            }
            this.crossJoinFormatter.Format(value, appender);
        }

        public void Format(SqlUnionOperation value, IQueryFormatAppender appender)
        {
            // Union goes through the same dispatch and fails the same way when the SQL-92 Union
            // flag is absent.
            if (this.unionJoinFormatter == null)
            {
                throw new DataAdapterException("Driver does not support join operation: UNION");
            }
            this.unionJoinFormatter.Format(value, appender);
        }
    }
}
