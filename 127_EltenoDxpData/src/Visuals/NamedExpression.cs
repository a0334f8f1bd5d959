using Elteno.Dxp.Data.Expressions;

namespace Elteno.Dxp.Data.Visuals {
	/// <summary>
	/// Immutable struct for a named expression
	/// </summary>
	internal struct NamedExpression {
		/// <summary>
		/// Fields are readonly so the struct cannot change after construction; a default instance
		/// has null name and expression.
		/// </summary>
		private readonly ColumnExpressionParsed expression;
		private readonly string name;
		private readonly ColumnOrigin origin;

		/// <summary>
		/// Creates a new named expression given a unique name, expression and origin.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="expression"></param>
		/// <param name="origin"></param>
		public NamedExpression(string name, ColumnExpressionParsed expression, ColumnOrigin origin) {
			this.name = name;
			this.expression = expression;
			this.origin = origin;
		}

		/// <summary>
		/// Expression
		/// </summary>
		public ColumnExpressionParsed Expression {
			get { return expression; }
		}

		/// <summary>
		/// Name
		/// </summary>
		public string Name {
			get { return name; }
		}

		/// <summary>
		/// Origin
		/// </summary>
		public ColumnOrigin Origin {
			get { return origin; }
		}
	}
}
