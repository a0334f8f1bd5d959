using Elteno.Dxp.Framework.Threading;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.VirtualColumns
{
	/// <summary>
	/// A virtual value worker used when no producer is available for the stored virtual column type.
	/// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class VirtualValueWorkerStandIn : VirtualValueWorker<VirtualColumnProducerStandIn>
	{
		/// <summary>
		/// No producer exists for this column type, so every request is answered with an empty
		/// result instead of failing.
		/// </summary>
		protected override void DoWorkCore(VirtualColumnProducerStandIn model, VirtualValueRequest workItem)
		{
			workItem.SetEmptyResult();
		}
	}

	/// <summary>
	/// Factory class for the stand-in virtual column producer.
	/// </summary>
	[DoNotUseOutsideAssembly]
    internal sealed class VirtualValueWorkerStandInFactory : VirtualValueWorkerFactory<VirtualValueWorkerStandIn, VirtualColumnProducerStandIn>
	{
		public VirtualValueWorkerStandInFactory() : base(ThreadingModel.CreateDedicatedThreadingModel(1), string.Empty)
		{
		}

		protected override VirtualValueWorkerStandIn CreateCore()
		{
			return new VirtualValueWorkerStandIn();
		}
	}
}
