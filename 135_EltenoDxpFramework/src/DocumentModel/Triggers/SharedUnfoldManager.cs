/*
 * An unfold manager whose dictionary comes from the current session overrides when they hold one
 * for this instance, and otherwise from the base. Writes always go to the session overrides, so
 * setting the dictionary never replaces the base one. FromSharedCore builds a plain UnfoldManager
 * from this instance.
 */
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.Triggers {
	[DoNotUseOutsideAssembly]
	internal class SharedUnfoldManager<TTarget, TNode> : UnfoldManager<TTarget, TNode> where TTarget : ITriggerTarget, ISharedComponent {
		public SharedUnfoldManager(UnfoldManager<TTarget, TNode> unfoldManager, SharedComponentFactory sharedComponentFactory) : base(unfoldManager, sharedComponentFactory) {}

	    protected override IDictionary<UnfoldKey<TTarget, TNode>, UnfoldEntry> UnfoldDictionary {
	        get {
	            IDictionary<UnfoldKey<TTarget, TNode>, UnfoldEntry> unfoldDictionary;
                return SessionOverrides.CurrentOverrides.TryGetUnfoldDictionary(this, out unfoldDictionary) ? unfoldDictionary : base.UnfoldDictionary;
	        }
	        set {
	            SessionOverrides.CurrentOverrides.SetUnfoldDictionary(this, value);
	        }
	    }

		protected override ISharedComponent FromSharedCore(SharedComponentFactory sharedComponentFactory) {
			return new UnfoldManager<TTarget, TNode>(this, sharedComponentFactory);
		}
	}
}
