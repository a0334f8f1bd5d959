using System;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Insights
{
	/// <summary>
	/// Base class for implementing an insight module that hooks into an existing document node. Is itself
	/// always a restartable node since it needs a valid document node to make any sense.
	/// </summary>
	/// <typeparam name="T">The document node type it hooks into.</typeparam>
	[DoNotUseOutsideAssembly]
	abstract class InsightModule<T> : InsightModuleBase where T : DocumentNode
	{
		/// <summary>
		/// The steps that should be performed to completely create a new insight of this type.
		/// </summary>
		internal delegate InsightModule<T> CreateInsightModule(T model);

		/// <summary>
		/// All reads of the handle go through lock(this), the same lock Clone takes.
		/// </summary>
		private readonly DocumentNodeHandle<T> model;
		private DisposeTracker disposeTracker;

		/// <summary>
		/// Gets the attached document node.
		/// </summary>
		internal T Model
		{
			get
			{
				lock (this)
				{
					return model.Node;
				}
			}
		}

		#region Public members
		/// <summary>
		/// Releases the unmanaged resources and disposes of the managed resources used by this <see cref="InsightModule{T}"/> object.
		/// </summary>
		public override void Dispose()
		{
			// The tracker is disposed and the field cleared before the virtual Dispose(bool) runs,
			// so the finalizer path never sees it.
			DisposeTracker.DisposeAndClear(ref this.disposeTracker);

			// Do not re-create Dispose and clean-up code here.
			GC.SuppressFinalize(this);
			// Subclasses put their cleanup in Dispose(bool); this method is sealed in spirit and
			// should stay as it is.
			Dispose(true);

		}

		/// <summary>
		/// Finalizer for <see cref="InsightModule{T}"/>.
		/// </summary>
		~InsightModule()
		{
			// Runs only when Dispose was never called, because Dispose suppresses finalization.
			Dispose(false);
		}
		#endregion

		/// <summary>
		/// Releases the unmanaged resources and optionally releases the managed resources used by the <see cref="InsightModule{T}"/> object.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected virtual void Dispose(bool disposing)
		{
		}

		/// <summary>
		/// Gets a value indicating whether the insight module's document model is valid, i.e.
		/// whether it is still attached to the document tree.
		/// </summary>
		internal override bool IsValid
		{
			get
			{
				lock (this)
				{
					// A node that has been detached from the document tree yields no live node,
					// which marks the module as invalid.
					return model.AttachedLiveNode != null;
				}
			}
		}

		/// <summary>
		/// Clone refuses to copy a module whose node has left the document tree, so callers must be
		/// ready for null.
		/// </summary>
		internal sealed override InsightModuleBase Clone()
		{
			lock (this)
			{
				// IsValid takes the same lock again, which is allowed because C# monitors are
				// reentrant on the same thread.
				return IsValid ? CloneCore() : null;
			}
		}

		/// <summary>
		/// Constructs the insight module based on a document node.
		/// </summary>
		/// <param name="model">The document node to base the insight module on.</param>
		protected InsightModule(T model)
			: base(model.DocumentNodeId)
		{
			// Throws when model is null, because the base constructor call dereferences
			// model.DocumentNodeId first.
			this.model = new DocumentNodeHandle<T>(model);
			this.disposeTracker = DisposeTrackerLog<InsightModule<T>>.CreateDisposeTracker();
		}


		/// <summary>
		/// Constructs the insight module as a copy of another.
		/// </summary>
		/// <param name="original">The original to copy from.</param>
		protected InsightModule(InsightModule<T> original)
			: base(original)
		{
			// The copy gets its own handle and tracker, so disposing one module does not affect
			// the other.
			this.model = new DocumentNodeHandle<T>(original.Model);
			this.disposeTracker = DisposeTrackerLog<InsightModule<T>>.CreateDisposeTracker();
		}
	}
}
