/*
 * An immutable-reference record of an unpivot: its expressions and the names of its identifier and
 * value columns. The list is kept by reference, so later changes to the caller's list show through
 * Expressions.
 */
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Visuals {
	internal class Unpivot {
		private readonly List<string> expressions;
		private readonly string identifierColumnName;
		private readonly string valueColumnName;

		public Unpivot(List<string> expressions, string identifierColumnName, string valueColumnName) {
			this.expressions = expressions;
			this.identifierColumnName = identifierColumnName;
			this.valueColumnName = valueColumnName;
		}

		public string IdentifierColumnName {
			get { return identifierColumnName; }
		}

		public string ValueColumnName {
			get { return valueColumnName; }
		}

		public List<string> Expressions {
			get { return expressions; }
		}
	}
}
