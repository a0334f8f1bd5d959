/*
 * Add-data target backed by an existing producer. It returns the loading view and metadata it was
 * built with and forwards hard and soft dependency queries to that producer.
 */
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Persistence;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.DataRecommendations
{
	internal class ExistingProducerTarget : AddDataTarget
	{
		private readonly DataColumnProducer producer;
		private readonly LoadingView loadingView;
		private readonly CxxViewResult metaData;

		public ExistingProducerTarget(DataColumnProducer producer, LoadingView loadingView, CxxViewResult metaData)
		{
			this.producer = producer;
			this.loadingView = loadingView;
			this.metaData = metaData;
		}

		public override CxxViewResult Metadata => this.metaData;

		public override LoadingView GetLoadingView()
		{
			return this.loadingView;
		}

		public override ICollection<IDependentComponent> GetHardDependencies()
		{
			// The cast reaches the producer's IDependentComponent implementation, so this target
			// reports exactly the producer's dependencies.
			return ((IDependentComponent)this.producer).GetHardDependencies();
		}

		public override ICollection<IDependentComponent> GetSoftDependencies()
		{
			return ((IDependentComponent)this.producer).GetSoftDependencies();
		}
	}
}
