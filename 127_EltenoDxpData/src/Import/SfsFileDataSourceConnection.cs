/*
 * Reads rows from a temporary file extracted from an SFS archive, opening a new stream on each
 * query, and deletes that file when the connection is disposed.
 */
using System;
using System.IO;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Import
{
	[DoNotUseOutsideAssembly]
	internal sealed class SfsFileDataSourceConnection : DataSourceConnection
	{
		readonly string filePath;

		public SfsFileDataSourceConnection(SfsFileDataSource dataSource, string filePath, IServiceProvider serviceProvider)
			: base(dataSource, serviceProvider)
		{
			this.filePath = filePath;
		}

		protected override DataRowReader ExecuteQueryCore2()
		{
			return new StdfDataRowReader(CreateStream(), DataSource.LoadReport, ((SfsFileDataSource)DataSource).CreateOrigin());
		}

		Stream CreateStream()
		{
			return File.Open(filePath, FileMode.Open);
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					// The file is deleted only on explicit disposal, and base disposal still runs
					// in the finally block even if deletion throws.
					InternalIOUtilities.TryDeleteFile(filePath);
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}
}
