/*
 * Exposes the state an in-database connector column producer works from: the view and prompt ids,
 * the managed connection, the table schema and the wrapped table, plus a schema trigger.
 */
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using System;

namespace Elteno.Dxp.Data.Producers
{
	internal interface IConnectorInDbColumnProducer
	{
		Guid VirtualJoinViewId { get; }
		Guid PromptCollectionId { get; }

		ManagedDataConnection DataConnectionReference { get; }

		DataTableSchema TableSchema { get; }

		Trigger CreateSchemaTrigger();

		CxxTableWrapper Table { get; }
	}
}
