using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
	/// <summary>
	/// Enables you to detect whether any object in a statement has unqualified names.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class UnqualifiedNamesFinder : ParsedSqlAstVisitor
	{
		bool hasUnqualifiedNames;

		/// <summary>
		/// Gets a value indicating whether the visited statement contains unqualified names.
		/// </summary>
		/// <value>True if there are unqualified names in the visited statement; otherwise false.</value>
		public bool HasUnqualifiedNames
		{
			get { return this.hasUnqualifiedNames; }
		}

		/// <inheritdoc/>
		public override void Visit(ParsedColumnObject columnObject)
		{
			// A single unqualified name is enough; the flag is never reset, so reuse across
			// statements accumulates.
			if (!columnObject.QualifiedColumnName.HasTableName)
			{
				this.hasUnqualifiedNames = true;
			}
		}

		/// <inheritdoc/>
		public override void Visit(ParsedHierarchyObject hierarchyObject)
		{
			if (!hierarchyObject.Name.HasTableName)
			{
				this.hasUnqualifiedNames = true;
			}
		}
	}
}
