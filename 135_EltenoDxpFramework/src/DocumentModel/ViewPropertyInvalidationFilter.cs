using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// Forwards invalidations for one document view only, rewriting the changed property's view key
	/// to that view so the target sees the change as its own.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ViewPropertyInvalidationFilter : IThreadSafeInvalidationTarget, ITriggerTarget, ISharedComponent
	{
		#region Private fields

		private readonly int documentViewId;
		/// <summary>
		/// Counts how many registrations share this filter; DecreaseOccurenceCount reports true
		/// when the count reaches zero.
		/// </summary>
		private int occurenceCount;
		private IThreadSafeInvalidationTarget target;

		#endregion

		#region Protected and internal properties

		protected virtual int OccurenceCount { get { return occurenceCount; } set { occurenceCount = value; } }

		#endregion

		#region Constructors

		public ViewPropertyInvalidationFilter(int documentViewId, IThreadSafeInvalidationTarget target)
		{
			this.documentViewId = documentViewId;
			this.target = target;
			occurenceCount = 0;
		}

		public ViewPropertyInvalidationFilter(ViewPropertyInvalidationFilter triggerFilter, SharedComponentFactory sharedComponentFactory)
		{
			// The target is resolved through the factory and may be assigned later by the
			// callback, not necessarily before this constructor returns.
			sharedComponentFactory.Get<IThreadSafeInvalidationTarget>(triggerFilter.target, value => target = value);
			documentViewId = triggerFilter.documentViewId;
			occurenceCount = triggerFilter.occurenceCount;
		}

		#endregion

		#region Public and protected methods

		/// <summary>
		/// Returns true only on the transition to zero, so the caller can drop the filter after the
		/// last registration is removed.
		/// </summary>
		public bool DecreaseOccurenceCount() { --OccurenceCount; return OccurenceCount == 0; }

		public void IncreaseOccurenceCount() { ++OccurenceCount; }

		public void RemoveSessionOverrides()
		{
		}

		public ISharedComponent ToShared(SharedComponentFactory sharedComponentFactory)
		{
			return new SharedViewPropertyInvalidationFilter(this, sharedComponentFactory);
		}

		ISharedComponent ISharedComponent.FromShared(SharedComponentFactory sharedComponentFactory)
		{
			return FromSharedCore(sharedComponentFactory);
		}

		/// <summary>
		/// This method is called by the Trigger state tracker when the trigger is fired.
		/// Note that it may be called from a background thread!
		/// </summary>
		/// <param name="changedProperty">The changed property</param>
		public void OnInvalidationTriggerFired(InvalidationLevel invalidationLevel, InvalidationReason invalidationReason, ChangedProperty changedProperty)
		{
			// The view is looked up by id on every firing, so a view that has been detached is
			// still found here.
			var documentView = SessionOverrides.CurrentOverrides.CommandHistory.LiveDocumentViewManager.GetDocumentViewFromAllOrUnattached(documentViewId);
			var changedDocumentViewKey = changedProperty.DocumentViewKey;
			// If changedDocumentViewKey == null, then the change was direct on the root and the root document view does not have any override.
			// If documentView.IsDescendantOf(changedDocumentViewKey) is false, then the change applies to another tab in a multi view and does not apply to document view.
			// If documentView.IsDescendantOf(changedDocumentViewKey) is true, then the change applies to us.
			if (changedDocumentViewKey == null || documentView.IsDescendantOf(changedDocumentViewKey))
			{
				// The key is replaced with this view's own key, so the target treats a change made
				// on an ancestor view as a change to this view.
				var adjustedChangedProperty = new ChangedProperty(changedProperty.Node, changedProperty.PropertyName, documentView.DocumentViewKey, changedProperty.Trace);
				target.OnInvalidationTriggerFired(invalidationLevel, invalidationReason, adjustedChangedProperty);
			}
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Throws by default; only a shared subclass can produce an unshared component.
		/// </summary>
		protected virtual ISharedComponent FromSharedCore(SharedComponentFactory sharedComponentFactory)
		{
			//This method should never be called unless the subclass does not override it.
			throw ExceptionHelper.InvalidOperation("Attempt to unshare a non-shared {0}", GetType());
		}

		#endregion
	}

}
