namespace Elteno.Dxp.Data.VirtualColumns {
	using Elteno.Dxp.Framework.Threading;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// A worker that executes work requests that has been queued to it.
	/// </summary>
	[ApiVersion("2.2.0")]
	public abstract class VirtualValueWorker<TModel>: Worker<TModel, VirtualValueRequest>
	where TModel: VirtualColumnProducer {
		/// <summary>
		/// Internal constructor: only this assembly can derive workers from this class.
		/// </summary>
		internal VirtualValueWorker() {
		}

	}
}
