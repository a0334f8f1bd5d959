namespace Elteno.Dxp.Data.Adapters.Odbc.Formatting
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using Elteno.Dxp.Data.Access.Query;

	/// <summary>
	/// This formatter can be used for ODBC data sources with limited SQL support for join expressions.
	/// </summary>
	internal class OdbcJoinFormatter : IJoinFormatter
	{
		/// <summary>
		/// Writes a Sql92 INNER JOIN to an SQL query
		/// </summary>
		/// <param name="innerJoinOperation">The inner join expression</param>
		/// <param name="appender">The query formatter for the expression</param>
		/// <exception cref="ArgumentException">This method will always throw an exception.</exception>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Not doing argument validation to speed up the formatting time. Parameters checked by calling method.")]
		public void Format(SqlInnerJoinOperation innerJoinOperation, IQueryFormatAppender appender)
		{
			// Inner joins have no {oj} escape, so this formatter refuses them outright; the caller
			// must route them to a formatter that writes plain SQL-92.
			throw new ArgumentException("ODBC does not have escape clauses for INNER JOIN. If the exernal system supports INNER JOIN, the Sql92JoinFormatter should be used to format INNER JOIN", nameof(innerJoinOperation));
		}

		/// <summary>
		/// Writes a Sql92 LEFT OUTER JOIN to an SQL query
		/// </summary>
		/// <param name="value">The left outer join expression</param>
		/// <param name="appender">The query formatter for the expression</param>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Not doing argument validation to speed up the formatting time. Parameters checked by calling method.")]
		public void Format(SqlLeftOuterJoinOperation value, IQueryFormatAppender appender)
		{
			// All three outer joins share one escape wrapper; the join keyword is chosen from the
			// runtime type of the node.
			VisitOuterJoinEscape(value, appender);
		}

		/// <summary>
		/// Writes a Sql92 RIGHT OUTER JOIN to an SQL query
		/// </summary>
		/// <param name="rightOuterJoinOperation">The right outer join expression</param>
		/// <param name="appender">The query formatter for the expression</param>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Not doing argument validation to speed up the formatting time. Parameters checked by calling method.")]
		public void Format(SqlRightOuterJoinOperation rightOuterJoinOperation, IQueryFormatAppender appender)
		{
			VisitOuterJoinEscape(rightOuterJoinOperation, appender);
		}

		/// <summary>
		/// Writes a Sql92 FULL OUTER JOIN to an SQL query
		/// </summary>
		/// <param name="fullOuterJoinOperation">The full outer join expression</param>
		/// <param name="appender">The query formatter for the expression</param>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Not doing argument validation to speed up the formatting time. Parameters checked by calling method.")]
		public void Format(SqlFullOuterJoinOperation fullOuterJoinOperation, IQueryFormatAppender appender)
		{
			VisitOuterJoinEscape(fullOuterJoinOperation, appender);
		}

		/// <summary>
		/// Writes a Sql92 CROSS JOIN to an SQL query
		/// </summary>
		/// <param name="crossJoinOperation">The cross join expression</param>
		/// <param name="appender">The query formatter for the expression</param>
		/// <exception cref="ArgumentException">This method will always throw an exception</exception>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Not doing argument validation to speed up the formatting time. Parameters checked by calling method.")]
		public void Format(SqlCrossJoinOperation crossJoinOperation, IQueryFormatAppender appender)
		{
			// Cross joins have no ODBC escape either, so this always throws.
			throw new ArgumentException("ODBC does not have escape clauses for CROSS JOIN. If the exernal system supports CROSS JOIN, the Sql92JoinFormatter should be used to format CROSS JOIN", nameof(crossJoinOperation));
		}

		/// <summary>
		/// Writes a Sql92 UNION expression to an SQL QUERY
		/// </summary>
		/// <param name="sqlUnionOperation">The union expression</param>
		/// <param name="appender">The query formatter for the expression</param>
		/// <exception cref="ArgumentException">The UNION expression is always initialized to throw this exception on use.</exception>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Not doing argument validation to speed up the formatting time. Parameters checked by calling method.")]
		public void Format(SqlUnionOperation sqlUnionOperation, IQueryFormatAppender appender)
		{
			// Union is not a join and has no ODBC escape, so this always throws.
			throw new ArgumentException("ODBC does not have escape clauses for UNION. If the exernal system supports UNION, the Sql92JoinFormatter should be used to format UNION", nameof(sqlUnionOperation));
		}

		/// <summary>
		/// Append a join query under outer join escape
		/// </summary>
		/// <param name="joinOperation">The join to be expressed.</param>
		/// <param name="appender">The appender the query string should be appended to.</param>
		private static void VisitOuterJoinEscape(SqlTableReference joinOperation, IQueryFormatAppender appender)
		{
			// The whole join tree, nested joins included, goes inside a single {oj ...} block.
			// Nested joins are written bare rather than given their own escape, because
			// VisitChildren recurses without calling this method again.
			appender.Append("{oj ");
			VisitChildren(joinOperation, appender);
			appender.Append("}");
		}

		/// <summary>
		/// Writes out the join expression
		/// </summary>
		/// <param name="joinOperation">The join expression</param>
		/// <param name="joinCommand">The join operation</param>
		/// <param name="appender">The query formatter where the join is written to</param>
		private static void VisitOuterJoin(SqlJoinOperation joinOperation, string joinCommand, IQueryFormatAppender appender)
		{
			// Written as left, keyword, right, so a nested outer join on either side expands
			// inline inside the same escape.
			VisitChildren(joinOperation.Left, appender);
			appender.Append(" ");
			appender.Append(joinCommand);
			appender.Append(" ");
			VisitChildren(joinOperation.Right, appender);
			// A join without a condition is written with no ON clause instead of an empty one.
			if (joinOperation.Condition != null)
			{
				appender.Append(" ON ");
				appender.Append(joinOperation.Condition);
			}
		}

		/// <summary>
		/// Writes out the child expression of the join
		/// </summary>
		/// <param name="child">The child</param>
		/// <param name="appender">The formatter</param>
		private static void VisitChildren(SqlTreeNode child, IQueryFormatAppender appender)
		{
			// The full outer join check comes first. If the join node types share a hierarchy, a
			// more general test placed earlier would catch these nodes and give them the wrong
			// keyword.
			if (child is SqlFullOuterJoinOperation joinOperation)
			{
				VisitOuterJoin(joinOperation, "FULL OUTER JOIN", appender);
				return;
			}

			if (child is SqlLeftOuterJoinOperation leftOuterJoinOperation)
			{
				VisitOuterJoin(leftOuterJoinOperation, "LEFT OUTER JOIN", appender);
				return;
			}

			if (child is SqlRightOuterJoinOperation rightOuterJoinOperation)
			{
				VisitOuterJoin(rightOuterJoinOperation, "RIGHT OUTER JOIN", appender);
				return;
			}

			// Anything that is not an outer join, tables and inner joins included, goes back to
			// the general appender. So an inner join nested inside an outer join is formatted
			// elsewhere and does not throw here.
			appender.Append(child);
		}
	}
}
