using System.Collections.Generic;
using System.Linq;


namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
	/// <summary>Represents a TypeScript module, i.e. a TypeScript file.</summary>
	internal sealed class TypeScriptDocument : TypeScriptNode
	{
		/// <summary>Creates a new instance of the <see cref="TypeScriptDocument"/> class.</summary>
		/// <param name="statements">The statements in the module.</param>
		public TypeScriptDocument(IEnumerable<TypeScriptStatement> statements)
		{
			// The statements are copied, so later changes to the source sequence are not seen; a
			// null sequence throws.
			Statements = statements.ToList();
		}

		/// <summary>Creates a new instance of the <see cref="TypeScriptDocument"/> class with no statements.</summary>
		public TypeScriptDocument()
			: this(Enumerable.Empty<TypeScriptStatement>())
		{
		}

		/// <summary>Gets a list of TypeScript statements in the module.</summary>
		public IReadOnlyList<TypeScriptStatement> Statements { get; }

		/// <summary>
		/// Visitors start walking a tree from here.
		/// </summary>
		public override void Accept(ITypeScriptVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
