/*
 * Adds no queries. Accept first tries a visitor for Connection380, which through contravariance
 * also matches visitors of its base types, and otherwise falls back to Connection300.Accept.
 */
using Elteno.Dxp.Data.Access.Odbc.Info;

namespace Elteno.Dxp.Data.Access.Odbc
{
	internal class Connection380 : Connection300
	{
		public Connection380(Connection connectionHandle, IInfoProvider infoProvider) : base(connectionHandle, infoProvider)
		{
		}

		internal override void Accept(ConnectionBase.IVisitor visitor)
		{
			var typedVisitor = visitor as IVisitor<Connection380>;
			if (typedVisitor != null)
				typedVisitor.Visit(this);
			else
				base.Accept(visitor);
		}
	}
}
