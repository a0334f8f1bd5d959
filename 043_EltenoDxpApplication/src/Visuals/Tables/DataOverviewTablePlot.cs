/*
 * Table plot variant for the data overview, which takes its styles from the data overview node and
 * has its own cap on rows fetched from external data.
 */
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using System;
using System.Runtime.Serialization;
namespace Elteno.Dxp.Application.Visuals.Tables
{
	[Serializable, PersistenceVersion(21, 0), PersistenceCompatibilityTypeAddedAttribute(21, 0), DoNotUseOutsideAssemblyAttribute]
	internal sealed class DataOverviewTablePlot : TablePlot
	{
		internal override ContainmentModel.INode StyleNodeParent
		{
			get
			{
				return ContainmentModel.DataOverview;
			}
		}
		[DoNotUseOutsideAssemblyAttribute]
		internal DataOverviewTablePlot(SerializationInfo info, StreamingContext context):base(info, context)
		{
		}
		private DataOverviewTablePlot()
		{
		}
		/// <summary>
		/// The default cap is 100 rows for continuous streaming tables and 10000 otherwise, and a
		/// connector limit of 0 means no connector cap. Example: a connector limit of 500 gives
		/// 500, and one of 20000 gives 10000.
		/// </summary>
		internal override int GetMaxNumberOfRowsForExternalData(DataTable dataTable)
		{
			int defaultLimit = dataTable.IsContinuousStreaming ? 100 : 10000;
			DataImportSettings service = base.Context.GetService<DataImportSettings>();
			int connectorLimit = service.ConnectorExternalRowLimit;
			if (connectorLimit == 0)
			{
				return defaultLimit;
			}
			return Math.Min(defaultLimit, connectorLimit);
		}
	}
}
