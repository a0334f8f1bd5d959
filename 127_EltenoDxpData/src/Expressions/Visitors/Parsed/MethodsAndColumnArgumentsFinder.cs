/*
 * Records, for each function call it visits, the function name paired with the qualified names of
 * those arguments that are plain column references. Constants, nested calls and other arguments
 * are skipped, so a call with none of them still yields an entry with an empty list. Entries keep
 * visit order and are exposed through a read-only view.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
	[DoNotUseOutsideAssembly]
	internal class MethodsAndColumnArgumentsFinder : ParsedSqlAstVisitor
	{
		private readonly List<Pair<string, IList<QualifiedName>>> methodsAndArguments;

		public MethodsAndColumnArgumentsFinder()
		{
			this.methodsAndArguments = new List<Pair<string, IList<QualifiedName>>>();
		}

		public IList<Pair<string, IList<QualifiedName>>> MethodsAndArguments
		{
			get
			{
				return
					this.methodsAndArguments.AsReadOnly();
			}
		}

		public override void Visit(ParsedFunctionCall fc)
		{
			IList<QualifiedName> columnNames = new List<QualifiedName>();
			foreach (ParsedSelectItem item in fc.Arguments)
			{
				ParsedColumnObject col = item as ParsedColumnObject;
				if (col != null)
				{
					columnNames.Add(col.QualifiedColumnName);
				}
			}

			// The entry is added before the base visit, so an outer call is listed ahead of any
			// calls nested inside it.
			this.methodsAndArguments.Add(Pair.Create(fc.FunctionName, columnNames));
			base.Visit(fc);
		}
	}
}
