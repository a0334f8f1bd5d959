/*
 * Holds one query result for writing: either a snapshot of tuple rows with the query and table
 * metadata, or a prepared error. Both write methods return a stored error unchanged without
 * writing anything. Otherwise they pass the rows to the adapter connection's writers and report
 * any write error to onDataError before returning it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters.DraraNorLdm
{
	[DoNotUseOutsideAssembly]
	internal sealed class LdmStreamingQueryResult : StreamingQueryResult
	{
		private readonly LdmSqlQuery query;
		private readonly StdfTableMetadata tableMetadata;
		private readonly Action<DataAdapterMethodError>  onDataError;
		private readonly DataAdapterMethodError error;
		private readonly IEnumerable<IList<object>> data;

		public LdmStreamingQueryResult(LdmSqlQuery query, StdfTableMetadata tableMetadata, LdmTuples tuples, Action<DataAdapterMethodError> onDataError)
		{
			this.query = query;
			this.tableMetadata = tableMetadata;
			this.onDataError = onDataError;
			// The snapshot is taken at construction from the immutable store, so later changes to
			// the tuples do not appear in this result.
			data = tuples.GetSnapshot();
		}

		public LdmStreamingQueryResult(DataAdapterMethodError error)
		{
			this.error = error;
		}

		public override DataAdapterMethodError WriteResult(QueryResultWriter resultWriter, CancellationToken cancellationToken)
		{
			if (this.error != null)
			{
				return this.error;
			}

			var error = DraraNorLdmAdapterConnection.WriteResult(query, resultWriter, tableMetadata, data, cancellationToken);
			if (error != null)
			{
				onDataError(error);
			}

			return error;
		}

		public override bool TryWriteResultDirect(QueryResultWriter2 resultWriter, CancellationToken cancellationToken, out DataAdapterMethodError error)
		{
			if (this.error != null)
			{
				error = this.error;
				return true;
			}

			error = DraraNorLdmAdapterConnection.WriteResult2(query, resultWriter, tableMetadata, data, cancellationToken);
			if (error != null)
			{
				onDataError(error);
			}

			// True is returned on every path, including after a write error.
			return true;
		}
	}
}
