/*
 * Wraps a WorkDispatcher of VirtualValueRequest items for one VirtualColumnProducer. Create sizes
 * the queue from the producer's column count, and BeginGetValue gives each request its cache key
 * and completion handler before queuing it. WaitAll blocks on outstanding work, and Dispose
 * detaches the optional model-changed handler before disposing the dispatcher. The producer is
 * held through a DocumentNodeHandle, so once the producer is gone BeginGetValue throws.
 */
namespace Elteno.Dxp.Data.VirtualColumns {
	using System;
	using Elteno.Dxp.Framework.ApplicationModel;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.Threading;
	using Elteno.Dxp.Internal.Diagnostics;
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// This class delegates final calls back to the producers
	/// </summary>
	sealed class VirtualValueProducer : IDisposable {
		private readonly WorkerModelChangedHandler<VirtualValueRequest> modelChangedHandler;
		private readonly WorkDispatcher<VirtualValueRequest> dispatcher;
		private readonly DocumentNodeHandle<VirtualColumnProducer> producerHandle;

		internal VirtualValueProducer(VirtualColumnProducer model, int maxQueueSize, WorkerModelChangedHandler<VirtualValueRequest> modelChangedHandler) {
			this.modelChangedHandler = modelChangedHandler;
			this.producerHandle = new DocumentNodeHandle<VirtualColumnProducer>(model);
			AnalysisServices.GetService<WorkManager>().CreateDispatcher(model.CreateWorkerFactory(),model,out dispatcher);
			dispatcher.MaxQueueSize = maxQueueSize;
			if (modelChangedHandler != null) {
				dispatcher.AddWorkerModelChangedHandler(modelChangedHandler);	
			}
		}

		public static VirtualValueProducer Create
			(WorkerModelChangedHandler<VirtualValueRequest> modelChangedHandler, VirtualColumnProducer owner, Int32 maxColumnCount, Int32 maxRowCount) {
			// Queue size is columns times rows, counting at least one column and at most
			// maxColumnCount. For example, 3 columns with maxColumnCount 10 and maxRowCount 100
			// gives 300, and 0 columns gives 1 × 100 = 100.
			int maxQueueSize = Math.Min(Math.Max(1, owner.Columns.Count), maxColumnCount)*maxRowCount;
			return new VirtualValueProducer(owner, maxQueueSize, modelChangedHandler);
		}

		internal void BeginGetValue(VirtualValueRequest request) {
			VirtualColumnProducer producer = producerHandle.Node;
			if (producer == null) {
				throw ExceptionHelper.InvalidOperation("The virtual column producer has been removed - this value producer should not be alive.");
			}

			// Sets the request's cache key and pushes its completion handler before the request
			// enters the queue.
			request.PreProcessVirtualValueRequest(producer);

			this.dispatcher.AddFirst(request);
		}

		internal void WaitAll() {
			dispatcher.WaitAll();
		}

		public void Dispose() {
			Dispose(true);
		}

		private void Dispose(bool disposing) {
			if (disposing) {
				if (this.modelChangedHandler != null) {
					dispatcher.RemoveWorkerModelChangedHandler(this.modelChangedHandler);
				}
				//We don't kill the pending since this object is only used by converting producers from the PostDocPersistenceProcessor
				dispatcher.Dispose();
			}
		}

	}
}
