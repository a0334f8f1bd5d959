/*
 * Contract for rendering join and union operations as query text, with one Format overload per
 * operation type so the argument's static type selects it. The appender takes both text and
 * SqlTreeNode values, so operands can be passed on as nodes.
 */
using Elteno.Dxp.Data.Access.Query;


namespace Elteno.Dxp.Data.Adapters.Odbc {
    internal interface IJoinFormatter {
        void Format(SqlLeftOuterJoinOperation value, IQueryFormatAppender appender);

        void Format(SqlInnerJoinOperation innerJoinOperation, IQueryFormatAppender appender);

        void Format(SqlRightOuterJoinOperation rightOuterJoinOperation, IQueryFormatAppender appender);

        void Format(SqlFullOuterJoinOperation fullOuterJoinOperation, IQueryFormatAppender appender);

        void Format(SqlCrossJoinOperation crossJoinOperation, IQueryFormatAppender appender);

        void Format(SqlUnionOperation sqlUnionOperation, IQueryFormatAppender appender);
    }
}
