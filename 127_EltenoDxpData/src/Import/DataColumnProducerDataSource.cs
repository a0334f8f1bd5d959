/*
 * Wraps a DataColumnProducer as a DataSource that cannot be linked. Connecting produces a
 * connection whose reader factory asks the producer for its current view result and reads it
 * through a non-owning CxxViewReader. Clone passes the same producer reference to the copy.
 * CreateOrigin always throws, because the column origin comes from the producer.
 */
using System;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Cxx;

namespace Elteno.Dxp.Data.Import
{
	[Serializable]
	[NotPersisted]
	internal class DataColumnProducerDataSource : DataSource
	{
		/// <summary>
		/// A clone made by Clone refers to this same producer instance.
		/// </summary>
		private readonly DataColumnProducer producer;

		public DataColumnProducerDataSource(DataColumnProducer producer)
		{
			this.producer = producer;
		}

		public override bool IsLinkable
		{
			get { return false; }
		}

		internal override string ConnectingProgressMessage
		{
			get
			{
				return Resources.DataFlowBuilderProgressTitleDataColumnProducerConnection;
			}
		}

		internal override DataSource Clone()
		{
			return new DataColumnProducerDataSource(producer);
		}

		internal override DataSourceNode GetDataOverviewDataSourceNode()
		{
			return DataSourceNode.TodoGeneralDataSource(DocumentTitle);
		}

		internal override DataOrigin CreateOrigin()
		{
			// Column producers do not create new column origins - the origin is given by the actual producer, so it does not make sense to talk about a new data origin
			throw Elteno.Dxp.Internal.Utilities.ExceptionHelper.InvalidOperation("Does not create new column origins so no new dataorigin needed or possible");
		}

		protected override DataSourceConnection ConnectCore(IServiceProvider serviceProvider, DataSourcePromptMode promptMode)
		{
			// No reader is built here: CreateReader is handed over as a factory, and each call of
			// it fetches the producer's view result at that moment.
			return DataSourceConnection.CreateConnection2(this, CreateReader, serviceProvider);
		}

		private DataRowReader CreateReader(IServiceProvider serviceProvider)
		{
			CxxViewResult viewResult = producer.GetViewResult();
			// The reader is non-owning, in contrast to a reader that owns its data.
			return CxxViewReader.CreateNonOwningReader(viewResult, null);
		}
	}
}
