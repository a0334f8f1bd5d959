/*
 * Extension methods that append pieces of expression text to a StringBuilder and return the same
 * builder, so calls chain. They cover aliases after " AS ", table-qualified identifiers, function
 * calls, casts and separated lists, with escaping delegated to ExpressionUtilities. A separate
 * method walks column dependencies to find which columns rely on a given set.
 */
namespace Elteno.Dxp.Data.Computations.Internals
{
	internal static class Utilities
	{
		internal static System.Text.StringBuilder AppendIf(this System.Text.StringBuilder sb, bool condition, string text)
		{
			if (condition)
			{
				sb.Append(text);
			}

			return sb;
		}

		internal static System.Text.StringBuilder AppendAlias(this System.Text.StringBuilder sb, string alias)
		{
			// Escapes the raw alias, then writes " AS " followed by the escaped text.
			return sb.AppendEscapedAlias(Elteno.Dxp.Data.Expressions.ExpressionUtilities.EscapeIdentifier(alias));
		}

		internal static System.Text.StringBuilder AppendEscapedAlias(this System.Text.StringBuilder sb, string escapedAlias)
		{
			sb.Append(" AS ");
			return sb.Append(escapedAlias);
		}

		/// <summary>
		/// Both parts must already be escaped. The table name is written before the identifier
		/// despite the parameter order, giving table.identifier.
		/// </summary>
		internal static System.Text.StringBuilder AppendEscapedIdentifier(this System.Text.StringBuilder sb, string escapedIdentifier, string escapedTableName)
		{
			sb.Append(escapedTableName);
			sb.Append(".");
			return sb.Append(escapedIdentifier);
		}

		internal static System.Text.StringBuilder AppendIdentifier(this System.Text.StringBuilder sb, Elteno.Dxp.Data.Expressions.QualifiedName identifier)
		{
			return sb.Append(Elteno.Dxp.Data.Expressions.ExpressionUtilities.EscapeQualifiedName(identifier));
		}

		internal static System.Text.StringBuilder AppendIdentifier(this System.Text.StringBuilder sb, string identifier, string tableName)
		{
			return sb.Append(Elteno.Dxp.Data.Expressions.ExpressionUtilities.EscapeQualifiedName(new Elteno.Dxp.Data.Expressions.QualifiedName(identifier, tableName)));
		}

		internal static System.Text.StringBuilder AppendIdentifier(this System.Text.StringBuilder sb, string identifier)
		{
			return sb.Append(Elteno.Dxp.Data.Expressions.ExpressionUtilities.EscapeIdentifier(identifier));
		}

		internal static System.Text.StringBuilder AppendFunctionCall(this System.Text.StringBuilder sb, string functionName, System.Collections.Generic.IEnumerable<string> arguments)
		{
			sb.Append(functionName);
			sb.Append("(");
			// The separator is empty before the first argument and ", " afterwards: "Sum" with a
			// and b gives Sum(a, b), and no arguments give Sum().
			var separator = string.Empty;
			foreach (var str in arguments)
			{
				sb.Append(separator);
				sb.Append(str);
				separator = ", ";
			}

			sb.Append(")");
			return sb;
		}

		internal static System.Text.StringBuilder AppendFunctionCall(this System.Text.StringBuilder sb, string functionName, params string[] arguments)
		{
			// The cast makes the call bind to the IEnumerable overload; with a plain string[] it
			// would bind back to this method and recurse.
			return sb.AppendFunctionCall(functionName, (System.Collections.Generic.IEnumerable<string>) arguments);
		}

		internal static System.Text.StringBuilder BeginCast(this System.Text.StringBuilder sb)
		{
			return sb.Append("Cast(");
		}

		/// <summary>
		/// Closes a BeginCast, so the pair around an expression e writes Cast(e as Name) using the
		/// data type's name.
		/// </summary>
		internal static System.Text.StringBuilder EndCast(this System.Text.StringBuilder sb, DataType dataType)
		{
			sb.Append(" as ");
			sb.Append(dataType.Name);
			return sb.Append(")");
		}

		/// <summary>
		/// The separator goes only between items; an empty sequence appends nothing.
		/// </summary>
		internal static System.Text.StringBuilder AppendJoin(this System.Text.StringBuilder sb, string separator, System.Collections.Generic.IEnumerable<string> items)
		{
			var first = true;
			foreach (var str in items)
			{
				if (first)
				{
					first = false;
				}
				else
				{
					sb.Append(separator);
				}

				sb.Append(str);
			}

			return sb;
		}

		/// <summary>
		/// Find a subset of <paramref name="columnsToLookIn"/> that either contains any column in <paramref name="initialColumns"/>
		/// or contains columns which depends on any column in <paramref name="initialColumns"/>.
		/// </summary>
		internal static System.Collections.Generic.HashSet<DataColumn> FindTheseAndDependentsOnThem(System.Collections.Generic.HashSet<DataColumn> initialColumns, System.Collections.Generic.HashSet<DataColumn> columnsToLookIn, bool findAll)
		{
			// Columns are compared by reference, not by Equals.
			var ret = new System.Collections.Generic.HashSet<DataColumn>(Elteno.Dxp.Internal.Utilities.Collections.ReferenceEqualityComparer<DataColumn>.Default);
			if (initialColumns.Count == 0)
			{
				return ret;
			}

			foreach (var col in initialColumns)
			{
				if (columnsToLookIn.Contains(col))
				{
					ret.Add(col);
				}
			}

			// Cleared for each start column, so a component already walked from that start
			// column is not queued again; this keeps the walk finite on cycles.
			var lookedAt = new System.Collections.Generic.HashSet<IDependentComponent>(Elteno.Dxp.Internal.Utilities.Collections.ReferenceEqualityComparer<IDependentComponent>.Default);

			// Breadth-first walk from each candidate column through its hard dependencies. The
			// candidate is added as soon as the walk reaches a column in initialColumns, including
			// the candidate itself.
			foreach (var col in columnsToLookIn)
			{
				lookedAt.Clear();
				var d = new System.Collections.Generic.Queue<IDependentComponent>();
				d.Enqueue(col);
				while (d.Count > 0)
				{
					var o = d.Dequeue();
					if (o is DataColumn c && initialColumns.Contains(c))
					{
						ret.Add(col);
						break;
					}

					foreach (var dependent in o.GetHardDependencies())
					{
						if (!lookedAt.Contains(dependent))
						{
							lookedAt.Add(dependent);
							d.Enqueue(dependent);
						}
					}
				}

				// With findAll false, the method returns after the first candidate once the set is
				// non-empty, and that check also counts columns already added by the loop over
				// initialColumns.
				if (!findAll && ret.Count > 0)
				{
					return ret;
				}
			}

			return ret;
		}
	}
}
