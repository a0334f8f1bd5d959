using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Threading;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.VirtualColumns
{
	/// <summary>
	/// A handler base class that can work with instances of <see cref="VirtualColumnProducer"/>
	/// </summary>


	[DoNotUseOutsideAssembly]
	internal class VirtualValueWorkerFactory<TVirtualWorker, TModel> : WorkerFactory<TVirtualWorker, TModel>
		where TVirtualWorker : VirtualValueWorker<TModel>, new()
		where TModel : VirtualColumnProducer
	{
		/// <summary>
		/// Set once at construction and returned by GetThreadingModelCore, so every worker built by
		/// this factory shares the same threading model.
		/// </summary>
		private readonly ThreadingModel threadingModel;
		private readonly string groupId;

		internal VirtualValueWorkerFactory(ThreadingModel threadingModel, string groupId)
		{
			this.threadingModel = threadingModel;
			this.groupId = groupId;
		}

		/// <summary>
		/// Workers are built through the parameterless constructor that the new() constraint
		/// guarantees; subclasses may override this to build a concrete type directly.
		/// </summary>
		protected override TVirtualWorker CreateCore()
		{
			return new TVirtualWorker();
		}

		/// <summary>
		/// The worker model is re-run when the producer's row-values trigger fires.
		/// </summary>
		protected override Trigger GetWorkerModelTriggerCore(TModel workerModel)
			=> VirtualColumnProducer.RowValuesTrigger_(workerModel);

		/// <summary>
		/// Returns a unique key for the given model. Two instances of the model with the same key
		/// is considered to be the equal.
		/// </summary>
		/// <param name="model">Workerfactory model</param>
		/// <returns>The model identifier</returns>
		protected sealed override object GetModelKeyCore(TModel model)
		{
			// Keys wrap the model's cache key, so two producer instances with equal ModelCacheKey
			// values share one cache entry.
			return new CacheableObjectWrapper(CacheableObject.AsCachableObject(model.ModelCacheKey));
		}

		/// <summary>
		/// Returns a unique key for the given WorkItem. Two instances of the WorkItem with the same key
		/// is considered to be the equal.
		/// </summary>
		/// <param name="workItem">WorkItem</param>
		/// <returns>The WorkItem identifier</returns>
		protected sealed override object GetItemKeyCore(WorkItem workItem)
		{
			// The cast assumes every work item given to this factory is a VirtualValueRequest; any
			// other item type throws InvalidCastException.
			VirtualValueRequest request = (VirtualValueRequest)workItem;
			return new CacheableObjectWrapper(CacheableObject.AsCachableObject(request.VirtualValueRequestKey));
		}

		/// <summary>
		/// Returns the <see cref="CachingBehavior"/>
		/// </summary>
		/// <returns>See <see cref="CachingBehavior"/></returns>
		protected override CachingBehavior GetCachingBehaviorCore()
		{
			// Results are cached globally rather than per document, which is why keys come from
			// cache keys and not from object identity.
			return CachingBehavior.Global;
		}

		/// <inheritdoc />
		protected override ThreadingModel GetThreadingModelCore()
		{
			return this.threadingModel;
		}

		/// <inheritdoc />
		internal override string GetGroupIdCore() => this.groupId;
	}
}
