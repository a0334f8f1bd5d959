using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
	/// <summary>
	/// A join formatter that resembles the SQL 92 style of SQL.
	/// </summary>
	internal class Sql92JoinFormatter : IJoinFormatter
	{
		/// <summary>
		/// Appends the string representation for the join.
		/// </summary>
		/// <param name="innerJoinOperation">The node to format.</param>
		/// <param name="appender">An appender to write the output to.</param>
		public void Format(SqlInnerJoinOperation innerJoinOperation, IQueryFormatAppender appender)
		{
			// The keyword string is emitted verbatim, so it must be valid SQL-92 join syntax.
			VisitJoin(innerJoinOperation, "INNER JOIN", appender);
		}

		/// <summary>
		/// Appends the string representation for the join.
		/// </summary>
		/// <param name="leftOuterJoinOperation">The node to format.</param>
		/// <param name="appender">An appender to write the output to.</param>
		public void Format(SqlLeftOuterJoinOperation leftOuterJoinOperation, IQueryFormatAppender appender)
		{
			VisitJoin(leftOuterJoinOperation, "LEFT OUTER JOIN", appender);
		}

		/// <summary>
		/// Appends the string representation for the join.
		/// </summary>
		/// <param name="rightOuterJoinOperation">The node to format.</param>
		/// <param name="appender">An appender to write the output to.</param>
		public void Format(SqlRightOuterJoinOperation rightOuterJoinOperation, IQueryFormatAppender appender)
		{
			VisitJoin(rightOuterJoinOperation, "RIGHT OUTER JOIN", appender);
		}

		/// <summary>
		/// Appends the string representation for the join.
		/// </summary>
		/// <param name="fullOuterJoinOperation">The node to format.</param>
		/// <param name="appender">An appender to write the output to.</param>
		public void Format(SqlFullOuterJoinOperation fullOuterJoinOperation, IQueryFormatAppender appender)
		{
			VisitJoin(fullOuterJoinOperation, "FULL OUTER JOIN", appender);
		}

		/// <summary>
		/// Appends the string representation for the join.
		/// </summary>
		/// <param name="crossJoinOperation">The node to format.</param>
		/// <param name="appender">An appender to write the output to.</param>
		public void Format(SqlCrossJoinOperation crossJoinOperation, IQueryFormatAppender appender)
		{
			VisitJoin(crossJoinOperation, "CROSS JOIN", appender);
		}

		/// <summary>
		/// Union joins are not supported by this formatter.
		/// </summary>
		/// <param name="sqlUnionOperation">The node to format.</param>
		/// <param name="appender">An appender to write the output to.</param>
		public void Format(SqlUnionOperation sqlUnionOperation, IQueryFormatAppender appender)
		{
			// Callers must not route union operations here; this overload always throws.
			throw new System.NotSupportedException("Not implemented yet!");
		}
		
		/// <summary>
		/// Shared by every join kind except union, so the spacing and the order left, keyword,
		/// right, then the optional ON clause are the same for all of them.
		/// </summary>
		private static void VisitJoin(SqlJoinOperation joinOperation, string joinCommand, IQueryFormatAppender appender)
		{
			// Unconditional
			VisitUnconditionedJoin(joinOperation, joinCommand, appender);

			// Conditional
			if (joinOperation.Condition == null)
			{
				// A join without a condition ends after the right operand, which is how a cross
				// join comes out; no ON is written for it.
				return;
			}

			// The leading and trailing spaces keep the condition from running into the right
			// operand's text.
			appender.Append(" ON ");
			appender.Append(joinOperation.Condition);
		}

		private static void VisitUnconditionedJoin(
			SqlJoinOperation joinOperation, string joinCommand, 
			IQueryFormatAppender appender)
		{	
			// Operands are appended as nodes, so a nested join on either side is written inline
			// without added parentheses.
			appender.Append(joinOperation.Left);
			appender.Append(" ");
			appender.Append(joinCommand);
			appender.Append(" ");
			appender.Append(joinOperation.Right);
		}
	}
}
