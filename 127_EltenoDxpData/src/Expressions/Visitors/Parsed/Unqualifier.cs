using System.Collections.Generic;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
	/// <summary>
	/// Makes certain table names implicit.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class Unqualifier : ParsedCreator
	{
		readonly ImmutableSet<string> tablesToUnqualify;

		/// <summary>
		/// Initializes the visitor with the tables that should be unqualified.
		/// </summary>
		public Unqualifier(IEnumerable<string> tablesToUnqualify)
			: this(new ImmutableSet<string>(tablesToUnqualify))
		{
		}

		/// <summary>
		/// Initializes the visitor with the tables that should be unqualified.
		/// </summary>
		public Unqualifier(ImmutableSet<string> tablesToUnqualify)
		{
			this.tablesToUnqualify = tablesToUnqualify;
		}

		/// <inheritdoc/>
		public override ParsedCreator GetNewCreator()
		{
			// The set is immutable, so sharing it with child creators is fine.
			return new Unqualifier(this.tablesToUnqualify);
		}

		/// <inheritdoc/>
		protected override ParsedSqlAst Replace(ParsedColumnObject old)
		{
			// Names with no table, or a table outside the set, pass through unchanged; only listed
			// tables are stripped.
			if (!old.QualifiedColumnName.HasTableName || !this.tablesToUnqualify.Contains(old.QualifiedColumnName.TableName))
			{
				return old;
			}
			else
			{
				// The table part is dropped while the column name is kept.
				return old.Rename(new QualifiedName(old.QualifiedColumnName.Name, (string)null));
			}
		}
	}

}
