/*
 * Keeps one unfold manager per document view in a caller-owned dictionary keyed by the view's Id.
 * It routes trigger registration, folding and unfolding to the right manager. AddEvent creates a
 * manager on first use. RemoveEvent requires one to exist and drops it once it reports IsEmpty, so
 * emptied managers do not linger. The fold and unfold overloads either sweep every entry or target
 * one id. Those taking a value collection look up the live view through the current session's
 * command history and run the manager through DocumentView.Use for that view.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel {
	[DoNotUseOutsideAssembly]
	internal static class ViewPropertyUnfoldManagerMultiplexor {
		/// <summary>
		/// Lazily creates the manager for a view on its first registration, and later calls reuse
		/// it. For example, two AddEvent calls for view Id 7 leave a single dictionary entry
		/// holding both registrations.
		/// </summary>
		public static void AddEvent<TTarget, TNode>(IDocumentViewValueCollection<TNode> documentViewValueCollection, DocumentView documentView, Dictionary<int, Triggers.UnfoldManager<TTarget, TNode>> unfoldManagers, bool areMutablePropertyTriggersActive, TTarget dependant, ReferenceTriggerDeclarer<TNode> declarer, TriggerAction<TTarget> triggerAction)
		where TTarget : Triggers.ITriggerTarget, ISharedComponent
		{
			int documentViewId = documentView.Id;
			Triggers.UnfoldManager<TTarget, TNode> unfoldManager;

			if (!unfoldManagers.TryGetValue(documentViewId, out unfoldManager)) {
				unfoldManager = new Triggers.UnfoldManager<TTarget, TNode>();

				unfoldManagers.Add(documentViewId, unfoldManager);
			}

			unfoldManager.AddForDocumentView(documentViewValueCollection, documentView, areMutablePropertyTriggersActive, dependant, declarer, triggerAction);
		}

		public static void RemoveEvent<TTarget, TNode>(IDocumentViewValueCollection<TNode> documentViewValueCollection, DocumentView documentView, Dictionary<int, Triggers.UnfoldManager<TTarget, TNode>> unfoldManagers, bool areMutablePropertyTriggersActive, TTarget dependant, ReferenceTriggerDeclarer<TNode> declarer, TriggerAction<TTarget> triggerAction)
		where TTarget : Triggers.ITriggerTarget, ISharedComponent
		{
			int documentViewId = documentView.Id;
			Triggers.UnfoldManager<TTarget, TNode> unfoldManager;

			// Removing from a view that never had a registration throws rather than doing nothing,
			// so unbalanced add and remove calls surface here.
			if (!unfoldManagers.TryGetValue(documentViewId, out unfoldManager)) {
				throw ExceptionHelper.InvalidOperation("Attempt to remove a mutable property trigger that does not exist.");
			}

			unfoldManager.RemoveForDocumentView(documentViewValueCollection, documentView, areMutablePropertyTriggersActive, dependant, declarer, triggerAction);

			// Clean up unfold managers dictionary if possible
			if( unfoldManager.IsEmpty ) {
				// A later AddEvent for the same view starts a fresh manager.
				unfoldManagers.Remove(documentViewId);
			}
		}

		public static void UnfoldMutablePropertyTriggers<TTarget, TNode>(IDocumentViewValueCollection<TNode> documentViewValueCollection, Dictionary<int, Triggers.UnfoldManager<TTarget, TNode>> unfoldManagers, TriggerAction<TTarget> triggerAction)
		where TTarget : Triggers.ITriggerTarget, ISharedComponent {
			// Enumerates the caller's dictionary directly. Adding or removing managers from inside
			// the per-view unfold would make the enumeration throw.
			foreach (var unfoldManager in unfoldManagers) {
				UnfoldMutablePropertyTriggers(documentViewValueCollection, unfoldManager.Key, unfoldManager.Value, triggerAction);
			}
		}

		public static void UnfoldMutablePropertyTriggers<TTarget, TNode>(IDocumentViewValueCollection<TNode> documentViewValueCollection, int documentViewId, Triggers.UnfoldManager<TTarget, TNode> unfoldManager, TriggerAction<TTarget> triggerAction)
		where TTarget : Triggers.ITriggerTarget, ISharedComponent {
			// Resolves the view from its Id through the current session's live view manager. A
			// view with no value in the collection is skipped and its triggers stay folded.
			DocumentView documentView = SessionOverrides.CurrentOverrides.CommandHistory.LiveDocumentViewManager.GetDocumentView(documentViewId);
			TNode viewNode = documentViewValueCollection.SearchForValue(documentView);
			if( viewNode != null ) {
				// The unfold runs through DocumentView.Use with the resolved view rather than as a
				// direct call.
				DocumentView.Use(documentView, () => unfoldManager.Unfold(viewNode, triggerAction));
			}
		}

		public static void FoldMutablePropertyTriggers<TTarget, TNode>(IDocumentViewValueCollection<TNode> documentViewValueCollection, Dictionary<int, Triggers.UnfoldManager<TTarget, TNode>> unfoldManagers, TriggerAction<TTarget> triggerAction)
		where TTarget : Triggers.ITriggerTarget, ISharedComponent
		{
			// Same enumeration rule as the unfold sweep: the dictionary must not change while the
			// folds run.
			foreach (var unfoldManager in unfoldManagers) {
				FoldMutablePropertyTriggers(documentViewValueCollection, unfoldManager.Key, unfoldManager.Value, triggerAction);
			}
		}

		/// <summary>
		/// Folds all triggers for the <paramref name="documentViewId"/>.
		/// </summary>
		/// <typeparam name="TTarget"></typeparam>
		/// <typeparam name="TNode"></typeparam>
		/// <param name="documentViewValueCollection"></param>
		/// <param name="documentViewId"></param>
		/// <param name="unfoldManager"></param>
		/// <param name="triggerAction"></param>
		public static void FoldMutablePropertyTriggers<TTarget, TNode>(IDocumentViewValueCollection<TNode> documentViewValueCollection, int documentViewId, Triggers.UnfoldManager<TTarget, TNode> unfoldManager, TriggerAction<TTarget> triggerAction)
		where TTarget : Triggers.ITriggerTarget, ISharedComponent {
			DocumentView documentView = SessionOverrides.CurrentOverrides.CommandHistory.LiveDocumentViewManager.GetDocumentView(documentViewId);
			var node = documentViewValueCollection.SearchForValue(documentView);
			// Fold uses no node, but the lookup still gates it. A view whose value is missing from
			// the collection therefore keeps its triggers unfolded.
			if (node != null) {
				DocumentView.Use(documentView, () => unfoldManager.Fold(triggerAction));
			}
		}

		/// <summary>
		/// Folds all triggers for a specific document view id.
		/// </summary>
		public static void FoldMutablePropertyTriggers<TTarget, T>(Dictionary<int, Triggers.UnfoldManager<TTarget, T>> unfoldManagerMultiplexor, int documentViewId, TriggerAction<TTarget> triggerAction)
		where TTarget : Triggers.ITriggerTarget, ISharedComponent {
			Triggers.UnfoldManager<TTarget, T> unfoldManager;
			// Unlike the overloads above, this one neither resolves the view nor goes through
			// DocumentView.Use. An unknown id is silently ignored.
			if (unfoldManagerMultiplexor.TryGetValue(documentViewId, out unfoldManager)) {
				unfoldManager.Fold(triggerAction);
			}
		}

		/// <summary>
		/// Unfolds all triggers for a specific document view id.
		/// </summary>
		public static void UnfoldMutablePropertyTriggers<TTarget, T>(Dictionary<int, Triggers.UnfoldManager<TTarget, T>> unfoldManagerMultiplexor, int documentViewId, T value, TriggerAction<TTarget> triggerAction)
		where TTarget : Triggers.ITriggerTarget, ISharedComponent {
			Triggers.UnfoldManager<TTarget, T> unfoldManager;
			// The caller supplies the value directly. A missing id is ignored, and there is no
			// view lookup or DocumentView.Use wrapping.
			if (unfoldManagerMultiplexor.TryGetValue(documentViewId, out unfoldManager)) {
				unfoldManager.Unfold(value, triggerAction);
			}
		}

		public static Triggers.UnfoldManager<TTarget, TNode> GetSingleInitialViewUnfoldManager<TTarget, TNode>(Dictionary<int, Triggers.UnfoldManager<TTarget, TNode>> unfoldManagerMultiplexor)
		where TTarget : Triggers.ITriggerTarget, ISharedComponent {
			return DocumentView.GetSingleInitialViewEntryOrDefault(unfoldManagerMultiplexor);
		}
	}
}
