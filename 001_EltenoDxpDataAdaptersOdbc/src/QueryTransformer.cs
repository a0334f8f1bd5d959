/*
 * Wraps a SqlQuery-to-SqlQuery delegate as an IQueryTransformer whose Transform simply invokes it.
 * Description is either passed in or built from the full name of the delegate method's declaring
 * type plus the method name, and it stays null when the method has no declaring type.
 */
using System;
using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.Odbc {
	internal class QueryTransformer : IQueryTransformer {
		private readonly Func<SqlQuery, SqlQuery> transform;

		public QueryTransformer(Func<SqlQuery, SqlQuery> transform) {
			this.transform = transform;
			if (transform.Method.DeclaringType != null) {
				this.Description = transform.Method.DeclaringType.FullName + "." + transform.Method.Name;
			}
		}

		public QueryTransformer(Func<SqlQuery, SqlQuery> transform, string description) {
			this.transform = transform;
			this.Description = description;
		}

		public string Description { get; }

		public SqlQuery Transform(SqlQuery query) {
			return this.transform(query);
		}
	}
}
