/*
 * Keeps one session's private copies of values that would otherwise live on shared document
 * structures. These cover AVL tree links, node owners and children, node states, event and
 * property triggers, unfold managers, collection deltas, validity spans and runtime property
 * values. Every store is keyed by the shared object, and most keys compare by reference. Callers
 * reach the instance through the thread-static CurrentOverrides and use matching Set, TryGet and
 * Remove methods; generic accessors store values as object and cast them back on read. In
 * UNIT_TEST builds, and only after EnableOverridesForSessionOnSharedDocument,
 * ValidateSnapshotOverridesHaveBeenRemoved checks that snapshot-related entries have been cleared.
 */
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.DocumentModel.Snapshots;
using Elteno.Dxp.Framework.SignatureTrust;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// Holds the state that a session overrides for shared document nodes and related structures.
	/// </summary>
	internal sealed class SessionOverrides
	{
		/// <summary>
		/// Each thread has its own copy of this slot. It has no initializer, so it is null on every
		/// thread until CurrentOverrides is set on that thread, and setting it on one thread leaves
		/// the others unchanged.
		/// </summary>
		[ThreadStatic]
		private static SessionOverrides current;

		/// <summary>
		/// Filled once through AssignCommandHistoryToSession and emptied by ClearCommandHistory.
		/// The CommandHistory property reads it only when no snapshot document is current, while
		/// DocumentViewManager reads it whenever the thread is not in a snapshot read transaction.
		/// </summary>
		private CommandHistory commandHistory;

		/// <summary>The information in the transaction context.</summary>
		private Dictionary<object, Dictionary<string, object>> transactionContextInformation;

		/// <summary>
		/// Starts false and becomes true only through EnableOverridesForSessionOnSharedDocument.
		/// While false, ValidateSnapshotOverridesHaveBeenRemoved returns at once without checking
		/// anything.
		/// </summary>
		private bool isSessionForSharedDocument;

		/// <summary>
		/// Null until SetImmutablePreferences is called; the ImmutablePreferences property returns
		/// it unchanged.
		/// </summary>
		private IImmutablePreferences immutablePreferences;

		/// <summary>
		/// The AVL stores hold a per-session count for each collection node, plus height, key,
		/// value and links for each tree node. The shared nodes themselves are only used as lookup
		/// keys. The reference-equality comparer makes two distinct nodes separate keys even if
		/// their type overrides Equals.
		/// </summary>
		private readonly Dictionary<UndoableCollectionNode, int> avlCountMapping =
			new Dictionary<UndoableCollectionNode, int>(ReferenceEqualityComparer<UndoableCollectionNode>.Default);

		/// <summary>
		/// Height per AVL node, written by SetAvlNodeHeight and read by TryGetAvlNodeHeight; a
		/// missing entry makes the read return false with height 0.
		/// </summary>
		private readonly Dictionary<AvlNode, int> avlNodeHeightMapping =
			new Dictionary<AvlNode, int>(ReferenceEqualityComparer<AvlNode>.Default);

		/// <summary>
		/// Key per AVL node, stored as object so any key type fits without a generic parameter on
		/// this class.
		/// </summary>
		private readonly Dictionary<AvlNode, object> avlNodeKeyMapping =
			new Dictionary<AvlNode, object>(ReferenceEqualityComparer<AvlNode>.Default);

		/// <summary>
		/// The left, otherChild and right link stores are independent, so setting one link never
		/// touches the other two for the same node.
		/// </summary>
		private readonly Dictionary<AvlNode, AvlNode> avlNodeLeftChildMapping =
			new Dictionary<AvlNode, AvlNode>(ReferenceEqualityComparer<AvlNode>.Default);

		private readonly Dictionary<AvlNode, AvlNode> avlNodeOtherChildMapping =
			new Dictionary<AvlNode, AvlNode>(ReferenceEqualityComparer<AvlNode>.Default);

		private readonly Dictionary<AvlNode, AvlNode> avlNodeRightChildMapping =
			new Dictionary<AvlNode, AvlNode>(ReferenceEqualityComparer<AvlNode>.Default);

		/// <summary>
		/// Value per AVL node, stored as object like the key store.
		/// </summary>
		private readonly Dictionary<AvlNode, object> avlNodeValueMapping =
			new Dictionary<AvlNode, object>(ReferenceEqualityComparer<AvlNode>.Default);

		/// <summary>
		/// A second root per collection node, kept apart from avlRootMapping; SetAvlRoot2 and
		/// TryGetAvlRoot2 are its only accessors.
		/// </summary>
		private readonly Dictionary<UndoableCollectionNode, AvlNode> avlRoot2Mapping =
			new Dictionary<UndoableCollectionNode, AvlNode>(ReferenceEqualityComparer<UndoableCollectionNode>.Default);

		private readonly Dictionary<UndoableCollectionNode, AvlNode> avlRootMapping =
			new Dictionary<UndoableCollectionNode, AvlNode>(ReferenceEqualityComparer<UndoableCollectionNode>.Default);

		/// <summary>
		/// Maps an AVL node to another AVL node through SetAvlSecondaryOwner and
		/// TryGetSecondaryOwner.
		/// </summary>
		private readonly Dictionary<AvlNode, AvlNode> secondaryOwner =
			new Dictionary<AvlNode, AvlNode>(ReferenceEqualityComparer<AvlNode>.Default);

		/// <summary>
		/// Holds the list object exactly as passed to SetCrossReferencesThatReferenceMe, so changes
		/// made to that list by its holder are visible through later lookups.
		/// </summary>
		private readonly Dictionary<NodeState, IList<IUndoableNodeBaseCrossReference>> crossReferencesThatReferenceMeMapping =
			new Dictionary<NodeState, IList<IUndoableNodeBaseCrossReference>>(ReferenceEqualityComparer<NodeState>.Default);

		/// <summary>
		/// Concurrent and compared by reference, so the set, get and remove methods for it take no
		/// lock.
		/// </summary>
		private readonly ConcurrentDictionary<object, object> designPatternViolationValueMapping =
			new ConcurrentDictionary<object, object>(ReferenceEqualityComparer<object>.Default);

		/// <summary>
		/// A plain Dictionary with the default comparer, so keys match through their own Equals and
		/// not by identity. Every access goes through dictionaryDeltaMappingLck, because a plain
		/// Dictionary is not safe for concurrent writes.
		/// </summary>
		private readonly Dictionary<object, object> dictionaryDeltaMapping = new Dictionary<object, object>();
		private readonly ReaderWriterLockSlim dictionaryDeltaMappingLck = new ReaderWriterLockSlim();

		/// <summary>
		/// One EventTriggers object per node state; the internal and external trigger stores below
		/// are keyed by that object.
		/// </summary>
		private readonly Dictionary<NodeState, EventTriggers> eventTriggersMapping =
			new Dictionary<NodeState, EventTriggers>(ReferenceEqualityComparer<NodeState>.Default);

		/// <summary>
		/// Uses the default comparer, unlike most node-keyed stores here.
		/// </summary>
		private readonly Dictionary<EventTriggers, Triggers<ExternalEventHandlerConnection>> externalEventTriggersMapping =
			new Dictionary<EventTriggers, Triggers<ExternalEventHandlerConnection>>();

		/// <summary>
		/// Shared by two SetExternalUnfoldManager overloads, one keyed by a
		/// MutablePropertyTriggerManager and one by a ValueManager. RemoveExternalUnfoldManager
		/// clears either kind.
		/// </summary>
		private readonly Dictionary<object, object> externalUnfoldManagerMapping = new Dictionary<object, object>();
		/// <summary>
		/// Flag per ValueManager; a missing entry and a stored false both read as false, but only a
		/// stored entry makes the TryGet return true.
		/// </summary>
		private readonly Dictionary<object, bool> hasValueBeenReadInLiveMapping = new Dictionary<object, bool>();

		private readonly Dictionary<EventTriggers, Triggers<InternalEventHandlerConnection>> internalEventTriggersMapping =
			new Dictionary<EventTriggers, Triggers<InternalEventHandlerConnection>>();

		/// <summary>
		/// Concurrent, so RemoveInternalUnfoldManagerThreadSafe and the matching set and get need
		/// no lock.
		/// </summary>
		private readonly ConcurrentDictionary<object, object> internalUnfoldManagerMapping =
			new ConcurrentDictionary<object, object>();

		/// <summary>
		/// Same scheme as dictionaryDeltaMapping: default comparer, and all access under
		/// listDeltaMappingLck.
		/// </summary>
		private readonly Dictionary<object, object> listDeltaMapping = new Dictionary<object, object>();
		private readonly ReaderWriterLockSlim listDeltaMappingLck = new ReaderWriterLockSlim();

		/// <summary>
		/// ValidateSnapshotOverridesHaveBeenRemoved accepts entries here only while their value is
		/// null.
		/// </summary>
		private readonly ConcurrentDictionary<SnapshotMultiplexor, Node> liveNodeMapping =
			new ConcurrentDictionary<SnapshotMultiplexor, Node>(ReferenceEqualityComparer<SnapshotMultiplexor>.Default);

		/// <summary>
		/// Exposed directly through SnapshotMultiplexorCollectionMapping; the validation requires
		/// every collection in it to be empty.
		/// </summary>
		private readonly ConcurrentDictionary<SnapshotMultiplexor, SnapshotMultiplexorCollection> snapshotMultiplexorCollectionMapping =
			new ConcurrentDictionary<SnapshotMultiplexor, SnapshotMultiplexorCollection>(ReferenceEqualityComparer<
				SnapshotMultiplexor>.Default);

		/// <summary>
		/// Exposed through ThreadSafeInvalidationTriggerCollectionMapping; the validation requires
		/// every collection in it to be empty.
		/// </summary>
		private readonly ConcurrentDictionary<DocumentNodeSnapshotMultiplexor, ThreadSafeInvalidationTriggerCollection>
			threadSafeInvalidationTriggerCollectionMapping = new ConcurrentDictionary<DocumentNodeSnapshotMultiplexor,
				ThreadSafeInvalidationTriggerCollection>(ReferenceEqualityComparer<DocumentNodeSnapshotMultiplexor>.Default);

		/// <summary>
		/// The four view-property multiplexor stores are exposed only through properties of the
		/// same names. Callers add and remove entries on the concurrent dictionaries themselves.
		/// </summary>
		private readonly ConcurrentDictionary<ISharedUndoableCrossReferenceViewPropertyNodeState, object>
			undoableCrossReferenceViewPropertyValueMultiplexorMapping =
				new ConcurrentDictionary<ISharedUndoableCrossReferenceViewPropertyNodeState, object>(ReferenceEqualityComparer<
					ISharedUndoableCrossReferenceViewPropertyNodeState>.Default);

		private readonly ConcurrentDictionary<ISharedUndoableViewPropertyNodeState, object>
			undoableViewPropertyValueMultiplexorMapping =
				new ConcurrentDictionary<ISharedUndoableViewPropertyNodeState, object>(ReferenceEqualityComparer<ISharedUndoableViewPropertyNodeState>.Default);

		private readonly ConcurrentDictionary<ISharedSnapshotUndoableCrossReferenceViewPropertyNodeState, object>
			undoableCrossReferenceViewPropertySnapshotValueMultiplexorMapping =
				new ConcurrentDictionary<ISharedSnapshotUndoableCrossReferenceViewPropertyNodeState, object>(ReferenceEqualityComparer<
					ISharedSnapshotUndoableCrossReferenceViewPropertyNodeState>.Default);

		private readonly ConcurrentDictionary<ISharedSnapshotUndoableViewPropertyNodeState, object>
			undoableViewPropertySnapshotValueMultiplexorMapping =
				new ConcurrentDictionary<ISharedSnapshotUndoableViewPropertyNodeState, object>(ReferenceEqualityComparer<
					ISharedSnapshotUndoableViewPropertyNodeState>.Default);

		/// <summary>
		/// Nested plain dictionaries with no lock, exposed through
		/// ViewEventHandlerConnectionsMultiplexorMapping, so callers manage the inner dictionaries
		/// and lists themselves.
		/// </summary>
		private readonly Dictionary<InternalEventManager, Dictionary<int, List<KeyValuePair<InternalEventHandlerConnection, Trigger[]>>>>
			viewEventHandlerConnectionsMultiplexorMapping =
				new Dictionary<InternalEventManager, Dictionary<int, List<KeyValuePair<InternalEventHandlerConnection, Trigger[]>>>>();

		/// <summary>
		/// The internal and external unfold-manager stores and the trigger-active store below use
		/// default comparers and are exposed directly as plain dictionaries.
		/// </summary>
		private readonly Dictionary<ISharedUndoableCrossReferenceViewPropertyNodeState, object> internalUnfoldManagersMapping =
			new Dictionary<ISharedUndoableCrossReferenceViewPropertyNodeState, object>();

		private readonly Dictionary<ISharedUndoableCrossReferenceViewPropertyNodeState, object> externalUnfoldManagersMapping =
			new Dictionary<ISharedUndoableCrossReferenceViewPropertyNodeState, object>();

		private readonly Dictionary<ISharedUndoableCrossReferenceViewPropertyNodeState, bool>
			areMutablePropertyTriggersActiveMapping =
				new Dictionary<ISharedUndoableCrossReferenceViewPropertyNodeState, bool>();

		private readonly ConcurrentDictionary<IMutableViewPropertySnapshotMultiplexor, object> filteredUnfoldManagersMapping =
			new ConcurrentDictionary<IMutableViewPropertySnapshotMultiplexor, object>();

		private readonly ConcurrentDictionary<InvalidationFilterManager, object> invalidationFiltersMapping =
			new ConcurrentDictionary<InvalidationFilterManager, object>();

		/// <summary>
		/// Each override found here must report IsEmpty when the shared-document validation runs.
		/// </summary>
		private readonly ConcurrentDictionary<IRuntimePropertyMultiplexor, IRuntimePropertyMultiplexorOverride>
			runtimePropertyMultiplexorOverrideMapping =
				new ConcurrentDictionary<IRuntimePropertyMultiplexor, IRuntimePropertyMultiplexorOverride>(ReferenceEqualityComparer<
					IRuntimePropertyMultiplexor>.Default);

		private readonly ConcurrentDictionary<IStreamSubscriptionManagerHolder, IStreamSubscriptionManager>
			streamSubscriptionManagerHolderMapping =
				new ConcurrentDictionary<IStreamSubscriptionManagerHolder, IStreamSubscriptionManager>(ReferenceEqualityComparer<
					IStreamSubscriptionManagerHolder>.Default);

		/// <summary>
		/// The validation requires this store to be empty once the session's snapshots are gone.
		/// </summary>
		private readonly ConcurrentDictionary<SharedSnapshotNodeState, SnapshotOwnerCollection> snapshotOwnerCollectionMapping =
			new ConcurrentDictionary<SharedSnapshotNodeState, SnapshotOwnerCollection>(ReferenceEqualityComparer<
				SharedSnapshotNodeState>.Default);

		/// <summary>
		/// The comparer is declared for SharedSnapshotNodeState while the keys are
		/// SharedSnapshotDocumentNodeState. This works because IEqualityComparer is contravariant
		/// in its type parameter.
		/// </summary>
		private readonly ConcurrentDictionary<SharedSnapshotDocumentNodeState, IDocumentNodeChild[]>
			snapshotDocumentNodeStateChildrenMapping =
				new ConcurrentDictionary<SharedSnapshotDocumentNodeState, IDocumentNodeChild[]>(ReferenceEqualityComparer<
					SharedSnapshotNodeState>.Default);

		/// <summary>
		/// The validation requires this store to be empty.
		/// </summary>
		private readonly ConcurrentDictionary<SnapshotDocument, SnapshotDocumentState> snapshotDocumentStateMapping =
			new ConcurrentDictionary<SnapshotDocument, SnapshotDocumentState>(ReferenceEqualityComparer<SnapshotDocument>.Default);

		/// <summary>
		/// Must be empty for the validation to pass, unlike
		/// runtimePropertyMultiplexorOverrideMapping, where empty values are enough.
		/// </summary>
		private readonly ConcurrentDictionary<IRuntimePropertyValue, RuntimePropertyValueOverride> runtimePropertyValueOverrideMapping =
			new ConcurrentDictionary<IRuntimePropertyValue, RuntimePropertyValueOverride>(ReferenceEqualityComparer<
				IRuntimePropertyValue>.Default);

		/// <summary>
		/// Written and read by the ThreadSafe methods for mutable property triggers, and safe to
		/// use concurrently because it is a concurrent dictionary.
		/// </summary>
		private readonly ConcurrentDictionary<SnapshotMultiplexor, bool> mutablePropertyTriggerActiveMapping =
			new ConcurrentDictionary<SnapshotMultiplexor, bool>(ReferenceEqualityComparer<SnapshotMultiplexor>.Default);

		/// <summary>
		/// Per-session state for each node. During validation every entry must be Disposed, or
		/// Detached with a node that is an IZombieHolder or AvlNode.
		/// </summary>
		private readonly ConcurrentDictionary<Node, NodeState> nodeStateMapping =
			new ConcurrentDictionary<Node, NodeState>(ReferenceEqualityComparer<Node>.Default);

		/// <summary>
		/// Values are stored as object by SetNodeStructureOverride and cast back to the caller's T
		/// by TryGetNodeStructureOverride.
		/// </summary>
		private readonly Dictionary<Node, object> nodeStructureOverrides =
			new Dictionary<Node, object>(ReferenceEqualityComparer<Node>.Default);

		/// <summary>
		/// The children array is stored as given, not copied, so changes to its elements show
		/// through later lookups.
		/// </summary>
		private readonly Dictionary<NodeState, IDocumentNodeChild[]> childrenMapping =
			new Dictionary<NodeState, IDocumentNodeChild[]>(ReferenceEqualityComparer<NodeState>.Default);

		private readonly Dictionary<NodeState, IDocumentNodeOwner> ownerMapping =
			new Dictionary<NodeState, IDocumentNodeOwner>(ReferenceEqualityComparer<NodeState>.Default);

		/// <summary>
		/// Guards only ownerMappingForSharedRuntimeAttachedNodes. Readers share the lock and
		/// writers take it alone.
		/// </summary>
		private readonly ReaderWriterLockSlim ownerMappingForSharedRuntimeAttachedNodesLck = new ReaderWriterLockSlim();

		/// <summary>
		/// Separate from ownerMapping and always accessed under the lock above, while ownerMapping
		/// is read and written without one.
		/// </summary>
		private readonly Dictionary<NodeState, IDocumentNodeOwner> ownerMappingForSharedRuntimeAttachedNodes =
			new Dictionary<NodeState, IDocumentNodeOwner>(ReferenceEqualityComparer<NodeState>.Default);

		/// <summary>
		/// Keyed by a Triggers&lt;T&gt; object and holding its property-name dictionary as object;
		/// TryGetPropertyTriggers casts back with the same T.
		/// </summary>
		private readonly ConcurrentDictionary<object, object> propertyTriggersMapping = new ConcurrentDictionary<object, object>();

		private readonly Dictionary<Node, SnapshotMultiplexor> snapshotMultiplexorMapping =
			new Dictionary<Node, SnapshotMultiplexor>(ReferenceEqualityComparer<Node>.Default);

		/// <summary>
		/// Like propertyTriggersMapping, but the inner dictionary is keyed by a pair of Type and
		/// PropertyName.
		/// </summary>
		private readonly ConcurrentDictionary<object, object> subTreePropertyTriggersMapping = new ConcurrentDictionary<object, object>();

		/// <summary>
		/// Stores any trigger manager type as object; TryGetTriggerManager casts to the caller's T.
		/// </summary>
		private readonly Dictionary<NodeState, object> triggerManagerMapping =
			new Dictionary<NodeState, object>(ReferenceEqualityComparer<NodeState>.Default);

		/// <summary>
		/// Keyed by an UnfoldManager and holding its key-to-entry dictionary as object.
		/// </summary>
		private readonly ConcurrentDictionary<object, object> unfoldDictionaryMapping = new ConcurrentDictionary<object, object>();

		/// <summary>
		/// Plain Dictionary with the default comparer; the set overwrites any earlier count, so
		/// callers must read, change and write it back themselves.
		/// </summary>
		private readonly Dictionary<UnfoldEntry, int> unfoldEntryOccurenceCountMapping = new Dictionary<UnfoldEntry, int>();

		/// <summary>
		/// Exposed through TriggerFilterOccurenceCountMapping; callers update the counts on the
		/// concurrent dictionary directly.
		/// </summary>
		private readonly ConcurrentDictionary<ViewPropertyInvalidationFilter, int> triggerFilterOccurenceCountMapping =
			new ConcurrentDictionary<ViewPropertyInvalidationFilter, int>();

		private readonly Dictionary<UnfoldEntry, Trigger> unfoldEntryTriggerMapping = new Dictionary<UnfoldEntry, Trigger>();
		private readonly ConcurrentDictionary<object, object> unfoldManagerMapping = new ConcurrentDictionary<object, object>();

		/// <summary>
		/// Last generation per validity span. The validation treats a stored int.MaxValue as a span
		/// that has not been closed.
		/// </summary>
		private readonly ConcurrentDictionary<ValiditySpan, int> validitySpanLastGenerationMapping =
			new ConcurrentDictionary<ValiditySpan, int>(ReferenceEqualityComparer<ValiditySpan>.Default);

		private readonly ConcurrentDictionary<ISharedAssignableRuntimePropertyValue, AssignableRuntimePropertyValueOverride>
			assignableRuntimePropertyValueOverrideMapping =
				new ConcurrentDictionary<ISharedAssignableRuntimePropertyValue, AssignableRuntimePropertyValueOverride>(
					ReferenceEqualityComparer<ISharedAssignableRuntimePropertyValue>.Default);

		/// <summary>
		/// One span per node state; RemoveValiditySpanEntry drops it and ignores a missing key.
		/// </summary>
		private readonly Dictionary<NodeState, ValiditySpan> validitySpanMapping =
			new Dictionary<NodeState, ValiditySpan>(ReferenceEqualityComparer<NodeState>.Default);

		/// <summary>
		/// Two independent general-purpose stores compared by reference, so the same key may hold
		/// different values in each. They are reached through the Value and Value2 methods.
		/// </summary>
		private readonly Dictionary<object, object> valueMapping = new Dictionary<object, object>(ReferenceEqualityComparer<object>.Default);

		private readonly Dictionary<object, object> valueMapping2 = new Dictionary<object, object>(ReferenceEqualityComparer<object>.Default);

		/// <summary>
		/// The comparer is for object while the keys are an interface type, which contravariance
		/// allows. Keys therefore match by reference.
		/// </summary>
		private readonly Dictionary<ISharedAssignableRuntimePropertyValueManager, IAssignableRuntimePropertyValue>
			assignableRuntimePropertyValueMapping =
				new Dictionary<ISharedAssignableRuntimePropertyValueManager, IAssignableRuntimePropertyValue>(
					ReferenceEqualityComparer<object>.Default);

		/// <summary>
		/// Filled lazily by GetOrCreateAssignableRuntimePropertyUserModificationManager and never
		/// cleared by any method shown here.
		/// </summary>
		private readonly Dictionary<ISharedAssignableRuntimePropertyValueManager, AssignableRuntimePropertyUserModificationManager>
			assignableRuntimePropertyUserModificationManagerMapping =
				new Dictionary<ISharedAssignableRuntimePropertyValueManager, AssignableRuntimePropertyUserModificationManager>(
					ReferenceEqualityComparer<object>.Default);

		/// <summary>
		/// Concurrent counterpart of valueMapping, used by the ThreadSafe value methods without any
		/// lock.
		/// </summary>
		private readonly ConcurrentDictionary<object, object> valueMappingThreadSafe =
			new ConcurrentDictionary<object, object>(ReferenceEqualityComparer<object>.Default);

		/// <summary>
		/// Holds ZombieHolder objects of any type arguments as object; TryGetZombieHolder must be
		/// called with the same arguments used when storing.
		/// </summary>
		private readonly Dictionary<NodeState, object> zombieHolderMapping =
			new Dictionary<NodeState, object>(ReferenceEqualityComparer<NodeState>.Default);

		public SessionOverrides()
		{
			// A new session starts as an ordinary one, so the shared-document validation stays off
			// until it is enabled.
			isSessionForSharedDocument = false;
		}

		/// <summary>
		/// Gets and sets the session overrides that applies to the current thread.
		/// </summary>
		public static SessionOverrides CurrentOverrides
		{
			// Returns only what was set on the calling thread; another thread's overrides are
			// never seen here.
			get { return current; }
			set { current = value; }
		}

		public CommandHistory CommandHistory
		{
			get
			{
				// This local hides the static field of the same name and refers to the snapshot
				// document current on this thread.
				SnapshotDocument current = SnapshotDocument.Current;

				// A current snapshot document supplies its own history, so the session's history
				// is used only outside snapshot work.
				if (current != null)
					return current.GetCommandHistory();

				// May be null if AssignCommandHistoryToSession has not been called or
				// ClearCommandHistory has run.
				return commandHistory;
			}
		}

		public IDocumentViewManager DocumentViewManager
		{
			get
			{
				// Only a snapshot read transaction on this thread switches the result to the
				// snapshot's view manager; any other kind, or none, falls through to the live one.
				SnapshotReadThreadTransactionInfo snapshotReadThreadTransactionInfo =
					ThreadTransactionInfo.CurrentThreadTransactionInfo as SnapshotReadThreadTransactionInfo;
				if (snapshotReadThreadTransactionInfo != null)
					return snapshotReadThreadTransactionInfo.SnapshotDocumentViewManager;

				// Needs a command history to have been assigned to the session.
				return commandHistory.LiveDocumentViewManager;
			}
		}

		public IImmutablePreferences ImmutablePreferences
		{
			get { return immutablePreferences; }
		}

		public Dictionary<object, Dictionary<string, object>> TransactionContextState
		{
			get { return transactionContextInformation; }
			set { transactionContextInformation = value; }
		}

		/// <summary>
		/// These properties hand out the stores themselves, not copies, so anything a caller adds
		/// or removes changes this session's state directly.
		/// </summary>
		public ConcurrentDictionary<IRuntimePropertyMultiplexor, IRuntimePropertyMultiplexorOverride>
			RuntimePropertyMultiplexorOverrideMapping
		{
			get { return runtimePropertyMultiplexorOverrideMapping; }
		}

		public ConcurrentDictionary<IStreamSubscriptionManagerHolder, IStreamSubscriptionManager> StreamSubscriptionManagerHolderMapping
		{
			get { return streamSubscriptionManagerHolderMapping; }
		}

		public ConcurrentDictionary<SnapshotMultiplexor, SnapshotMultiplexorCollection> SnapshotMultiplexorCollectionMapping
		{
			get { return snapshotMultiplexorCollectionMapping; }
		}

		public ConcurrentDictionary<DocumentNodeSnapshotMultiplexor, ThreadSafeInvalidationTriggerCollection>
			ThreadSafeInvalidationTriggerCollectionMapping
		{
			get { return threadSafeInvalidationTriggerCollectionMapping; }
		}

		public ConcurrentDictionary<ViewPropertyInvalidationFilter, int> TriggerFilterOccurenceCountMapping
		{
			get { return triggerFilterOccurenceCountMapping; }
		}

		public ConcurrentDictionary<ISharedUndoableCrossReferenceViewPropertyNodeState, object>
			UndoableCrossReferenceViewPropertyValueMultiplexorMapping
		{
			get { return undoableCrossReferenceViewPropertyValueMultiplexorMapping; }
		}

		public ConcurrentDictionary<ISharedUndoableViewPropertyNodeState, object> UndoableViewPropertyValueMultiplexorMapping
		{
			get { return undoableViewPropertyValueMultiplexorMapping; }
		}

		public ConcurrentDictionary<ISharedSnapshotUndoableCrossReferenceViewPropertyNodeState, object>
			UndoableCrossReferenceViewPropertySnapshotValueMultiplexorMapping
		{
			get { return undoableCrossReferenceViewPropertySnapshotValueMultiplexorMapping; }
		}

		public ConcurrentDictionary<ISharedSnapshotUndoableViewPropertyNodeState, object> UndoableViewPropertySnapshotValueMultiplexorMapping
		{
			get { return undoableViewPropertySnapshotValueMultiplexorMapping; }
		}

		/// <summary>
		/// Returns the plain, unlocked nested dictionary, so callers need their own coordination if
		/// they use it from more than one thread.
		/// </summary>
		public Dictionary<InternalEventManager, Dictionary<int, List<KeyValuePair<InternalEventHandlerConnection, Trigger[]>>>>
			ViewEventHandlerConnectionsMultiplexorMapping
		{
			get { return viewEventHandlerConnectionsMultiplexorMapping; }
		}

		public Dictionary<ISharedUndoableCrossReferenceViewPropertyNodeState, object> InternalUnfoldManagersMapping
		{
			get { return internalUnfoldManagersMapping; }
		}

		public Dictionary<ISharedUndoableCrossReferenceViewPropertyNodeState, object> ExternalUnfoldManagersMapping
		{
			get { return externalUnfoldManagersMapping; }
		}

		public Dictionary<ISharedUndoableCrossReferenceViewPropertyNodeState, bool> AreMutablePropertyTriggersActiveMapping
		{
			get { return areMutablePropertyTriggersActiveMapping; }
		}

		public ConcurrentDictionary<IMutableViewPropertySnapshotMultiplexor, object> FilteredUnfoldManagersMapping
		{
			get { return filteredUnfoldManagersMapping; }
		}

		public ConcurrentDictionary<InvalidationFilterManager, object> InvalidationFiltersMapping
		{
			get { return invalidationFiltersMapping; }
		}

		public ConcurrentDictionary<SharedSnapshotNodeState, SnapshotOwnerCollection> SnapshotOwnerCollectionMapping
		{
			get { return snapshotOwnerCollectionMapping; }
		}

		public ConcurrentDictionary<SharedSnapshotDocumentNodeState, IDocumentNodeChild[]> SnapshotDocumentNodeStateChildrenMapping
		{
			get { return snapshotDocumentNodeStateChildrenMapping; }
		}

		public ConcurrentDictionary<ValiditySpan, int> ValiditySpanLastGenerationMapping
		{
			get { return validitySpanLastGenerationMapping; }
		}

		public ConcurrentDictionary<ISharedAssignableRuntimePropertyValue, AssignableRuntimePropertyValueOverride>
			AssignableRuntimePropertyValueOverrideMapping
		{
			get { return assignableRuntimePropertyValueOverrideMapping; }
		}

		public ConcurrentDictionary<SnapshotDocument, SnapshotDocumentState> SnapshotDocumentStateMapping
		{
			get { return snapshotDocumentStateMapping; }
		}

		public ConcurrentDictionary<IRuntimePropertyValue, RuntimePropertyValueOverride> RuntimePropertyValueOverrideMapping
		{
			get { return runtimePropertyValueOverrideMapping; }
		}

		/// <summary>
		/// Set only through SetTrustService, because the setter is private.
		/// </summary>
		public SignatureTrustService SignatureTrustService { get; private set; }

		public void AssignCommandHistoryToSession(CommandHistory value)
		{
			// Guards against assigning twice; ClearCommandHistory must run before a different
			// history can be assigned. Assigning null leaves the slot empty, so a later assignment
			// still passes the check.
			if (commandHistory != null)
				throw ExceptionHelper.InvalidOperation("Attempt to assign command history twice to the current session.");

			commandHistory = value;
		}

		public void ClearCommandHistory()
		{
			// Only drops the reference and does not check whether the history is still in use.
			commandHistory = null;
		}

		public void RemoveCrossReferencesThatReferenceMe(NodeState nodeState)
		{
			// Returns nothing, so callers cannot tell whether an entry existed.
			crossReferencesThatReferenceMeMapping.Remove(nodeState);
		}

		/// <summary>
		/// Removes the value for the specified key.
		/// </summary>
		/// <param name="key">the key of the value to remove.</param>
		/// <returns>true if the value could be removed.</returns>
		public bool RemoveDesignPatternViolationValue(object key)
		{
			object value;
			// TryRemove needs an out variable; the removed value is discarded and only the success
			// flag is returned.
			return designPatternViolationValueMapping.TryRemove(key, out value);
		}

		/// <summary>
		/// Removes a dictionary delta.
		/// </summary>
		/// <param name="sharedDictionary"> the shared dictionary for which to remove the delta.</param>
		/// <returns>true if the dictionary delta was removed.</returns>
		public bool RemoveDictionaryDeltaThreadSafe(object sharedDictionary)
		{
			// A write lock because removal changes a plain Dictionary. The finally block releases
			// the lock even if Remove throws, for example on a null key.
			dictionaryDeltaMappingLck.EnterWriteLock();
			try
			{
				return dictionaryDeltaMapping.Remove(sharedDictionary);
			}
			finally
			{
				dictionaryDeltaMappingLck.ExitWriteLock();
			}
		}

		/// <summary>
		/// Same locking as RemoveDictionaryDeltaThreadSafe, applied to the list delta store.
		/// </summary>
		public bool RemoveListDeltaThreadSafe(object sharedList)
		{
			listDeltaMappingLck.EnterWriteLock();
			try
			{
				return listDeltaMapping.Remove(sharedList);
			}
			finally
			{
				listDeltaMappingLck.ExitWriteLock();
			}
		}

		/// <summary>
		/// This and the other plain Remove methods return false when the key is absent, and take no
		/// lock.
		/// </summary>
		public bool RemoveOwner(NodeState nodeState)
		{
			return ownerMapping.Remove(nodeState);
		}

		public bool RemoveChildrenOverrides(NodeState nodeState)
		{
			return childrenMapping.Remove(nodeState);
		}

		/// <summary>
		/// Takes the write lock so removal cannot overlap with TryGetOwnerForSharedRuntimeAttached
		/// on another thread.
		/// </summary>
		public bool RemoveOwnerForSharedRuntimeAttached(SharedRuntimeAttachedNodeState nodeState)
		{
			ownerMappingForSharedRuntimeAttachedNodesLck.EnterWriteLock();
			try
			{
				return ownerMappingForSharedRuntimeAttachedNodes.Remove(nodeState);
			}
			finally
			{
				ownerMappingForSharedRuntimeAttachedNodesLck.ExitWriteLock();
			}
		}

		public bool RemoveUnfoldEntryOccurenceCount(UnfoldEntry sharedUnfoldEntry)
		{
			return unfoldEntryOccurenceCountMapping.Remove(sharedUnfoldEntry);
		}

		public bool RemoveUnfoldEntryTrigger(UnfoldEntry sharedUnfoldEntry)
		{
			return unfoldEntryTriggerMapping.Remove(sharedUnfoldEntry);
		}

		/// <summary>
		/// Remove the value for the specified key.
		/// </summary>
		/// <param name="key">the associated key.</param>
		/// <returns>true if the value could be removed.</returns>
		public bool RemoveValue(object key)
		{
			return valueMapping.Remove(key);
		}

		public bool RemoveValue2(object key)
		{
			return valueMapping2.Remove(key);
		}

		public bool RemoveValueThreadSafe(object key)
		{
			object value;
			return valueMappingThreadSafe.TryRemove(key, out value);
		}

		public bool RemoveZombieHolder(NodeState nodeState)
		{
			return zombieHolderMapping.Remove(nodeState);
		}

		/// <summary>
		/// This Set method, like the others below, assigns through the indexer, so it replaces an
		/// existing entry instead of throwing on a duplicate key.
		/// </summary>
		public void SetAvlCount(UndoableCollectionNode undoableCollectionNode, int count)
		{
			avlCountMapping[undoableCollectionNode] = count;
		}

		public void SetAvlNodeHeight(AvlNode avlNode, int height)
		{
			avlNodeHeightMapping[avlNode] = height;
		}

		public void SetAvlNodeKey(AvlNode avlNode, object key)
		{
			avlNodeKeyMapping[avlNode] = key;
		}

		public void SetAvlNodeLeftChild(AvlNode avlNode, AvlNode leftChild)
		{
			avlNodeLeftChildMapping[avlNode] = leftChild;
		}

		/// <summary>
		/// Writes only the otherChild link; left and right stay as they were.
		/// </summary>
		public void SetAvlNodeOtherChild(AvlNode avlNode, AvlNode otherChild)
		{
			avlNodeOtherChildMapping[avlNode] = otherChild;
		}

		public void SetAvlNodeRightChild(AvlNode avlNode, AvlNode rightChild)
		{
			avlNodeRightChildMapping[avlNode] = rightChild;
		}

		public void SetAvlNodeValue(AvlNode avlNode, object value)
		{
			avlNodeValueMapping[avlNode] = value;
		}

		public void SetAvlRoot(UndoableCollectionNode undoableCollectionNode, AvlNode avlRoot)
		{
			avlRootMapping[undoableCollectionNode] = avlRoot;
		}

		public void SetAvlRoot2(UndoableCollectionNode undoableCollectionNode, AvlNode avlRoot2)
		{
			avlRoot2Mapping[undoableCollectionNode] = avlRoot2;
		}

		public void SetAvlSecondaryOwner(AvlNode avlNode, AvlNode owner)
		{
			secondaryOwner[avlNode] = owner;
		}

		/// <summary>
		/// The list is stored by reference, replacing any earlier list for the same node state.
		/// </summary>
		public void SetCrossReferencesThatReferenceMe(NodeState nodeState, IList<IUndoableNodeBaseCrossReference> crossReferences)
		{
			crossReferencesThatReferenceMeMapping[nodeState] = crossReferences;
		}

		/// <summary>
		/// Adds a value for the specified key.
		/// </summary>
		/// <param name="key">the key to associate the value with.</param>
		/// <param name="value">the value to associate.</param>
		/// <typeparam name="T">the type of the value.</typeparam>
		public void SetDesignPatternViolationValue<T>(object key, T value)
		{
			// The value is stored as object, so value types are boxed. A later
			// TryGetDesignPatternViolationValue must ask for the same T, or its cast fails.
			designPatternViolationValueMapping[key] = value;
		}

		/// <summary>
		/// Sets the delta for a dictionary.
		/// </summary>
		/// <param name="sharedDictionary">the shared dictionary to associate the delta with.</param>
		/// <param name="delta">the delta</param>
		public void SetDictionaryDeltaThreadSafe<T>(object sharedDictionary, T delta) where T : class
		{
			// Exclusive lock for the write. The constraint to reference types lets the try method
			// return null on a miss.
			dictionaryDeltaMappingLck.EnterWriteLock();
			try
			{
				dictionaryDeltaMapping[sharedDictionary] = delta;
			}
			finally
			{
				dictionaryDeltaMappingLck.ExitWriteLock();
			}
		}

		/// <summary>
		/// Same scheme as SetDictionaryDeltaThreadSafe for the list delta store.
		/// </summary>
		public void SetListDeltaThreadSafe<T>(object sharedList, T delta) where T : class
		{
			listDeltaMappingLck.EnterWriteLock();
			try
			{
				listDeltaMapping[sharedList] = delta;
			}
			finally
			{
				listDeltaMappingLck.ExitWriteLock();
			}
		}

		/// <summary>
		/// Setting a null live node keeps the entry but satisfies the validation, which only
		/// rejects non-null values.
		/// </summary>
		public void SetLiveNode(SnapshotMultiplexor multiplexor, Node liveNode)
		{
			liveNodeMapping[multiplexor] = liveNode;
		}

		/// <summary>
		/// Stored as object; reading back with a different T than the one written makes
		/// TryGetNodeStructureOverride's cast throw.
		/// </summary>
		public void SetNodeStructureOverride<T>(Node node, T value)
		{
			nodeStructureOverrides[node] = value;
		}

		public void SetOwner(NodeState nodeState, IDocumentNodeOwner owner)
		{
			ownerMapping[nodeState] = owner;
		}

		public void SetChildren(NodeState nodeState, IDocumentNodeChild[] children)
		{
			childrenMapping[nodeState] = children;
		}

		/// <summary>
		/// Exclusive lock so this write cannot overlap with readers or with other writers of the
		/// same store.
		/// </summary>
		public void SetOwnerForSharedRuntimeAttached(SharedRuntimeAttachedNodeState nodeState, IDocumentNodeOwner owner)
		{
			ownerMappingForSharedRuntimeAttachedNodesLck.EnterWriteLock();
			try
			{
				ownerMappingForSharedRuntimeAttachedNodes[nodeState] = owner;
			}
			finally
			{
				ownerMappingForSharedRuntimeAttachedNodesLck.ExitWriteLock();
			}
		}

		/// <summary>
		/// Replaces any earlier count; no increment happens here.
		/// </summary>
		public void SetUnfoldEntryOccurenceCount(UnfoldEntry sharedUnfoldEntry, int occurenceCount)
		{
			unfoldEntryOccurenceCountMapping[sharedUnfoldEntry] = occurenceCount;
		}

		public void SetUnfoldEntryTrigger(UnfoldEntry sharedUnfoldEntry, Trigger trigger)
		{
			unfoldEntryTriggerMapping[sharedUnfoldEntry] = trigger;
		}

		public void SetValiditySpan(NodeState nodeState, ValiditySpan validitySpan)
		{
			validitySpanMapping[nodeState] = validitySpan;
		}

		/// <summary>
		/// Drops the span entry, if any, and reports nothing back.
		/// </summary>
		public void RemoveValiditySpanEntry(NodeState nodeState)
		{
			validitySpanMapping.Remove(nodeState);
		}

		/// <summary>
		/// Adds a value for the specified key.
		/// </summary>
		/// <param name="key">the key to associate the value with.</param>
		/// <param name="value">the value to associate.</param>
		/// <typeparam name="T">the type of the value.</typeparam>
		public void SetValue<T>(object key, T value)
		{
			// Boxes value types into the reference-keyed store; the key must be the same object
			// instance for TryGetValue to find it.
			valueMapping[key] = value;
		}

		/// <summary>
		/// Writes to the second store only; a value under the same key in valueMapping is
		/// untouched.
		/// </summary>
		public void SetValue2<T>(object key, T value)
		{
			valueMapping2[key] = value;
		}

		public void SetRuntimePropertyValue<T>(SharedAssignableRuntimePropertyValueManager<T> valueManager,
			AssignableRuntimePropertyValue<T> valueWithValiditySpan)
		{
			// The generic key and value are stored under their non-generic interfaces.
			// TryGetRuntimePropertyValue must use the same T to cast back.
			assignableRuntimePropertyValueMapping[valueManager] = valueWithValiditySpan;
		}

		/// <summary>
		/// Adds a value for the specified key.
		/// </summary>
		/// <param name="key">the key to associate the value with.</param>
		/// <param name="value">the value to associate.</param>
		/// <typeparam name="T">the type of the value.</typeparam>
		public void SetValueThreadSafe<T>(object key, T value)
		{
			// Concurrent store, so no lock is taken.
			valueMappingThreadSafe[key] = value;
		}

		public void SetZombieHolder<TNode, TZombie>(NodeState nodeState, ZombieHolder<TNode, TZombie> value)
		{
			// The holder is stored as object, losing its type arguments until TryGetZombieHolder
			// casts it back.
			zombieHolderMapping[nodeState] = value;
		}

		/// <summary>
		/// These TryGet methods return false on a miss and leave the out value at its type's
		/// default, such as 0 for counts and null for nodes.
		/// </summary>
		public bool TryGetAvlCount(UndoableCollectionNode undoableCollectionNode, out int count)
		{
			return avlCountMapping.TryGetValue(undoableCollectionNode, out count);
		}

		public bool TryGetAvlNodeHeight(AvlNode avlNode, out int height)
		{
			return avlNodeHeightMapping.TryGetValue(avlNode, out height);
		}

		public bool TryGetAvlNodeKey(AvlNode avlNode, out object key)
		{
			return avlNodeKeyMapping.TryGetValue(avlNode, out key);
		}

		public bool TryGetAvlNodeLeftChild(AvlNode avlNode, out AvlNode leftChild)
		{
			return avlNodeLeftChildMapping.TryGetValue(avlNode, out leftChild);
		}

		public bool TryGetAvlNodeOtherChild(AvlNode avlNode, out AvlNode otherChild)
		{
			return avlNodeOtherChildMapping.TryGetValue(avlNode, out otherChild);
		}

		public bool TryGetAvlNodeRightChild(AvlNode avlNode, out AvlNode rightChild)
		{
			return avlNodeRightChildMapping.TryGetValue(avlNode, out rightChild);
		}

		public bool TryGetAvlNodeValue(AvlNode avlNode, out object value)
		{
			return avlNodeValueMapping.TryGetValue(avlNode, out value);
		}

		public bool TryGetAvlRoot(UndoableCollectionNode undoableCollectionNode, out AvlNode avlRoot)
		{
			return avlRootMapping.TryGetValue(undoableCollectionNode, out avlRoot);
		}

		public bool TryGetAvlRoot2(UndoableCollectionNode undoableCollectionNode, out AvlNode avlRoot2)
		{
			return avlRoot2Mapping.TryGetValue(undoableCollectionNode, out avlRoot2);
		}

		public bool TryGetSecondaryOwner(AvlNode avlNode, out AvlNode owner)
		{
			return secondaryOwner.TryGetValue(avlNode, out owner);
		}

		public bool TryGetCrossReferencesThatReferenceMe(NodeState nodeState, out IList<IUndoableNodeBaseCrossReference> crossReferences)
		{
			return crossReferencesThatReferenceMeMapping.TryGetValue(nodeState, out crossReferences);
		}

		/// <summary>
		/// Gets the value associated with the specified key.
		/// </summary>
		/// <param name="key">the key of the value to get.</param>
		/// <param name="value">the associated value. If there is no key with the given key the default value is set to GetValue.</param>
		/// <typeparam name="T">the type of the value.</typeparam>
		/// <returns>true if a value was found.</returns>
		public bool TryGetDesignPatternViolationValue<T>(object key, out T value)
		{
			// The cast to T happens only on a hit. If T differs from the stored type, the cast
			// throws instead of returning false.
			object result;
			if (designPatternViolationValueMapping.TryGetValue(key, out result))
			{
				value = (T) result;
				return true;
			}

			// On a miss the out value is default(T): null for reference types, zero or an
			// equivalent for value types.
			value = default(T);
			return false;
		}

		/// <summary>
		/// Gets the value associated with the specified key.
		/// </summary>
		/// <param name="sharedDictionary">the shared dictionary for which to try to get the dictionary delta.</param>
		/// <param name="delta">the associated value. If there is no key with the given key the default value is set to GetValue.</param>
		/// <typeparam name="T">the type of the value.</typeparam>
		/// <returns>true if a value was found.</returns>
		public bool TryGetDictionaryDeltaThreadSafe<T>(object sharedDictionary, out T delta) where T : class
		{
			// Read lock, so several readers may look up at once while writers wait. The cast stays
			// inside the lock because only the lookup needs it.
			dictionaryDeltaMappingLck.EnterReadLock();
			try
			{
				object value;
				if (dictionaryDeltaMapping.TryGetValue(sharedDictionary, out value))
				{
					// Returning inside the try still runs the finally block, so the read lock is
					// released on both hit and miss.
					delta = (T) value;
					return true;
				}
			}
			finally
			{
				dictionaryDeltaMappingLck.ExitReadLock();
			}

			// Reached only on a miss, after the lock has been released.
			delta = null;
			return false;
		}

		/// <summary>
		/// Same scheme as TryGetDictionaryDeltaThreadSafe for the list delta store.
		/// </summary>
		public bool TryGetListDeltaThreadSafe<T>(object sharedList, out T delta) where T : class
		{
			listDeltaMappingLck.EnterReadLock();
			try
			{
				object value;
				if (listDeltaMapping.TryGetValue(sharedList, out value))
				{
					delta = (T) value;
					return true;
				}
			}
			finally
			{
				listDeltaMappingLck.ExitReadLock();
			}

			delta = null;
			return false;
		}

		public bool TryGetLiveNode(SnapshotMultiplexor multiplexor, out Node liveNode)
		{
			return liveNodeMapping.TryGetValue(multiplexor, out liveNode);
		}

		public bool TryGetNodeStructureOverride<T>(Node node, out T value)
		{
			object result;
			if (nodeStructureOverrides.TryGetValue(node, out result))
			{
				// The cast throws if the stored override was written with an incompatible type.
				value = (T) result;
				return true;
			}

			value = default(T);
			return false;
		}

		public bool TryGetOwner(NodeState nodeState, out IDocumentNodeOwner owner)
		{
			return ownerMapping.TryGetValue(nodeState, out owner);
		}

		public bool TryGetChildren(NodeState nodeState, out IDocumentNodeChild[] children)
		{
			return childrenMapping.TryGetValue(nodeState, out children);
		}

		public bool TryGetOwnerForSharedRuntimeAttached(SharedRuntimeAttachedNodeState nodeState, out IDocumentNodeOwner owner)
		{
			// Read lock paired with the write locks in the Set and Remove methods for this store.
			ownerMappingForSharedRuntimeAttachedNodesLck.EnterReadLock();
			try
			{
				return ownerMappingForSharedRuntimeAttachedNodes.TryGetValue(nodeState, out owner);
			}
			finally
			{
				ownerMappingForSharedRuntimeAttachedNodesLck.ExitReadLock();
			}
		}

		public bool TryGetUnfoldEntryOccurenceCount(UnfoldEntry sharedUnfoldEntry, out int occurenceCount)
		{
			return unfoldEntryOccurenceCountMapping.TryGetValue(sharedUnfoldEntry, out occurenceCount);
		}

		public bool TryGetUnfoldEntryTrigger(UnfoldEntry sharedUnfoldEntry, out Trigger trigger)
		{
			return unfoldEntryTriggerMapping.TryGetValue(sharedUnfoldEntry, out trigger);
		}

		public bool TryGetValiditySpan(NodeState nodeState, out ValiditySpan validitySpan)
		{
			return validitySpanMapping.TryGetValue(nodeState, out validitySpan);
		}

		/// <summary>
		/// Gets the value associated with the specified key.
		/// </summary>
		/// <param name="key">the key of the value to get.</param>
		/// <param name="value">the associated value. If there is no key with the given key the default value is set to GetValue.</param>
		/// <typeparam name="T">the type of the value.</typeparam>
		/// <returns>true if a value was found.</returns>
		public bool TryGetValue<T>(object key, out T value)
		{
			// Looks up by reference and casts to T only on a hit. For example, a key stored with
			// SetValue<int>(k, 5) and read with TryGetValue<int>(k, out v) gives v = 5 and true.
			object result;
			if (valueMapping.TryGetValue(key, out result))
			{
				value = (T) result;
				return true;
			}

			value = default(T);
			return false;
		}

		/// <summary>
		/// Same as TryGetValue, but reads valueMapping2.
		/// </summary>
		public bool TryGetValue2<T>(object key, out T value)
		{
			object result;
			if (valueMapping2.TryGetValue(key, out result))
			{
				value = (T) result;
				return true;
			}

			value = default(T);
			return false;
		}

		public bool TryGetRuntimePropertyValue<T>(ISharedAssignableRuntimePropertyValueManager valueManager,
			out AssignableRuntimePropertyValue<T> valueWithValiditySpan)
		{
			IAssignableRuntimePropertyValue result;
			if (assignableRuntimePropertyValueMapping.TryGetValue(valueManager, out result))
			{
				// Throws if T differs from the type used in SetRuntimePropertyValue for this
				// manager.
				valueWithValiditySpan = (AssignableRuntimePropertyValue<T>) result;
				return true;
			}

			// The out value is null on a miss because AssignableRuntimePropertyValue<T> is a
			// class.
			valueWithValiditySpan = null;
			return false;
		}

		public AssignableRuntimePropertyUserModificationManager GetOrCreateAssignableRuntimePropertyUserModificationManager(
			ISharedAssignableRuntimePropertyValueManager valueManager)
		{
			AssignableRuntimePropertyUserModificationManager userModificationManager;
			// Get-or-create on a plain Dictionary with no lock, so the first call per manager
			// creates and keeps the instance, and later calls return that same one.
			if (!assignableRuntimePropertyUserModificationManagerMapping.TryGetValue(valueManager, out userModificationManager))
			{
				userModificationManager = new AssignableRuntimePropertyUserModificationManager();
				// Add is used instead of the indexer; it is reached only when the lookup just
				// missed, so no duplicate key arises from this path.
				assignableRuntimePropertyUserModificationManagerMapping.Add(valueManager, userModificationManager);
			}

			return userModificationManager;
		}

		/// <summary>
		/// Gets the value associated with the specified key.
		/// </summary>
		/// <param name="key">the key of the value to get.</param>
		/// <param name="value">the associated value. If there is no key with the given key the default value is set to GetValue.</param>
		/// <typeparam name="T">the type of the value.</typeparam>
		/// <returns>true if a value was found.</returns>
		public bool TryGetValueThreadSafe<T>(object key, out T value)
		{
			object result;
			// Lock-free read from the concurrent store; the cast follows only on a hit.
			if (valueMappingThreadSafe.TryGetValue(key, out result))
			{
				value = (T) result;
				return true;
			}

			value = default(T);
			return false;
		}

		public bool TryGetZombieHolder<TNode, TZombie>(NodeState nodeState, out ZombieHolder<TNode, TZombie> value)
		{
			object result;
			if (zombieHolderMapping.TryGetValue(nodeState, out result))
			{
				// The cast requires the same TNode and TZombie that were used with
				// SetZombieHolder.
				value = (ZombieHolder<TNode, TZombie>) result;
				return true;
			}

			value = null;
			return false;
		}

		/// <summary>
		/// The internal Remove methods below return false when no entry exists. The concurrent ones
		/// use TryRemove and discard the removed value.
		/// </summary>
		internal bool RemoveEventTriggers(NodeState nodeState)
		{
			return eventTriggersMapping.Remove(nodeState);
		}

		internal bool RemoveExternalEventTriggers(EventTriggers eventTriggers)
		{
			return externalEventTriggersMapping.Remove(eventTriggers);
		}

		internal bool RemoveExternalUnfoldManager(object manager)
		{
			return externalUnfoldManagerMapping.Remove(manager);
		}

		/// <summary>
		/// The key is the ValueManager instance, whatever its T, because the store is keyed by
		/// object.
		/// </summary>
		internal bool RemoveHasValueBeenReadInLive<T>(ValueManager<T> valueManager)
		{
			return hasValueBeenReadInLiveMapping.Remove(valueManager);
		}

		internal bool RemoveInternalEventTriggers(EventTriggers eventTriggers)
		{
			return internalEventTriggersMapping.Remove(eventTriggers);
		}

		internal bool RemoveInternalUnfoldManagerThreadSafe(object manager)
		{
			object value;
			return internalUnfoldManagerMapping.TryRemove(manager, out value);
		}

		/// <summary>
		/// Only the per-session state entry goes away; the Node itself is not changed here.
		/// </summary>
		internal bool RemoveNodeState(Node node)
		{
			NodeState value;
			return nodeStateMapping.TryRemove(node, out value);
		}

		internal bool RemovePropertyTriggers(object triggerHost)
		{
			object value;
			return propertyTriggersMapping.TryRemove(triggerHost, out value);
		}

		internal bool RemoveSnapshotMultiplexor(Node node)
		{
			return snapshotMultiplexorMapping.Remove(node);
		}

		internal bool RemoveSubTreePropertyTriggers(object triggerHost)
		{
			object value;
			return subTreePropertyTriggersMapping.TryRemove(triggerHost, out value);
		}

		internal bool RemoveTriggerManager(NodeState nodeState)
		{
			return triggerManagerMapping.Remove(nodeState);
		}

		internal bool RemoveUnfoldDictionary(object unfoldManager)
		{
			object value;
			return unfoldDictionaryMapping.TryRemove(unfoldManager, out value);
		}

		internal bool RemoveUnfoldManagerThreadSafe(object valueManager)
		{
			object value;
			return unfoldManagerMapping.TryRemove(valueManager, out value);
		}

		/// <summary>
		/// Lock-free write to the concurrent store, as the ThreadSafe suffix suggests.
		/// </summary>
		internal void SetAreMutablePropertyTriggersActiveThreadSafe(SnapshotMultiplexor snapshotMultiplexor, bool value)
		{
			mutablePropertyTriggerActiveMapping[snapshotMultiplexor] = value;
		}

		internal void SetEventTriggers(NodeState nodeState, EventTriggers eventTriggers)
		{
			eventTriggersMapping[nodeState] = eventTriggers;
		}

		internal void SetExternalEventTriggers(EventTriggers eventTriggers, Triggers<ExternalEventHandlerConnection> externalEventTriggers)
		{
			externalEventTriggersMapping[eventTriggers] = externalEventTriggers;
		}

		/// <summary>
		/// Both overloads write to the same store under different key objects, a trigger manager
		/// here and a value manager below.
		/// </summary>
		internal void SetExternalUnfoldManager<T>(MutablePropertyTriggerManager<T> triggerManager,
			UnfoldManager<ExternalEventHandlerConnection, T> value)
		{
			externalUnfoldManagerMapping[triggerManager] = value;
		}

		internal void SetExternalUnfoldManager<T>(ValueManager<T> valueManager, UnfoldManager<ExternalEventHandlerConnection, T> value)
		{
			externalUnfoldManagerMapping[valueManager] = value;
		}

		internal void SetHasValueBeenReadInLive<T>(ValueManager<T> valueManager, bool value)
		{
			hasValueBeenReadInLiveMapping[valueManager] = value;
		}

		internal void SetInternalEventTriggers(EventTriggers eventTriggers, Triggers<InternalEventHandlerConnection> internalEventTriggers)
		{
			internalEventTriggersMapping[eventTriggers] = internalEventTriggers;
		}

		internal void SetInternalUnfoldManagerThreadSafe<T>(object key, UnfoldManager<InternalEventHandlerConnection, T> value)
		{
			internalUnfoldManagerMapping[key] = value;
		}

		internal void SetNodeState(Node node, NodeState value)
		{
			nodeStateMapping[node] = value;
		}

		/// <summary>
		/// The dictionary is stored as object under the Triggers&lt;T&gt; instance;
		/// TryGetPropertyTriggers restores its type.
		/// </summary>
		internal void SetPropertyTriggers<T>(Triggers<T> triggers, IDictionary<PropertyName, IBag<T>> propertyTriggers)
			where T : class, ISharedComponent
		{
			propertyTriggersMapping[triggers] = propertyTriggers;
		}

		internal void SetSnapshotMultiplexor(Node node, SnapshotMultiplexor value)
		{
			snapshotMultiplexorMapping[node] = value;
		}

		internal void SetSubTreePropertyTriggers<T>(Triggers<T> triggers, IDictionary<KeyValuePair<Type, PropertyName>, IBag<T>> subTreePropertyTriggers)
			where T : class, ISharedComponent
		{
			subTreePropertyTriggersMapping[triggers] = subTreePropertyTriggers;
		}

		/// <summary>
		/// Stored as object; TryGetTriggerManager must use a compatible T.
		/// </summary>
		internal void SetTriggerManager<T>(NodeState nodeState, T value)
		{
			triggerManagerMapping[nodeState] = value;
		}

		/// <summary>
		/// The dictionary is stored under the UnfoldManager instance; TryGetUnfoldDictionary
		/// restores the generic type.
		/// </summary>
		internal void SetUnfoldDictionary<TTarget, TNode>(UnfoldManager<TTarget, TNode> unfoldManager,
			IDictionary<UnfoldKey<TTarget, TNode>, UnfoldEntry> value) where TTarget : ITriggerTarget, ISharedComponent
		{
			unfoldDictionaryMapping[unfoldManager] = value;
		}

		/// <summary>
		/// A separate store from the external and internal unfold managers, for thread-safe
		/// invalidation targets.
		/// </summary>
		internal void SetUnfoldManagerThreadSafe<T>(ValueManager<T> valueManager, UnfoldManager<IThreadSafeInvalidationTarget, T> value)
		{
			unfoldManagerMapping[valueManager] = value;
		}

		/// <summary>
		/// Returns false when no value was set for this multiplexor, which callers must tell apart
		/// from a stored false.
		/// </summary>
		internal bool TryGetAreMutablePropertyTriggersActiveThreadSafe(SnapshotMultiplexor snapshotMultiplexor, out bool value)
		{
			return mutablePropertyTriggerActiveMapping.TryGetValue(snapshotMultiplexor, out value);
		}

		internal bool TryGetEventTriggers(NodeState nodeState, out EventTriggers eventTriggers)
		{
			return eventTriggersMapping.TryGetValue(nodeState, out eventTriggers);
		}

		internal bool TryGetExternalEventTriggers(EventTriggers eventTriggers, out Triggers<ExternalEventHandlerConnection> externalEventTriggers)
		{
			return externalEventTriggersMapping.TryGetValue(eventTriggers, out externalEventTriggers);
		}

		internal bool TryGetExternalUnfoldManager<T>(MutablePropertyTriggerManager<T> triggerManager,
			out UnfoldManager<ExternalEventHandlerConnection, T> unfoldManager)
		{
			object result;
			if (externalUnfoldManagerMapping.TryGetValue(triggerManager, out result))
			{
				// The cast requires the manager to have been stored with the same T through the
				// trigger-manager overload.
				unfoldManager = (UnfoldManager<ExternalEventHandlerConnection, T>) result;
				return true;
			}

			unfoldManager = null;
			return false;
		}

		internal bool TryGetExternalUnfoldManager<T>(ValueManager<T> valueManager,
			out UnfoldManager<ExternalEventHandlerConnection, T> overridingValue)
		{
			object result;
			if (externalUnfoldManagerMapping.TryGetValue(valueManager, out result))
			{
				// Same store as the overload above, looked up here by value manager.
				overridingValue = (UnfoldManager<ExternalEventHandlerConnection, T>) result;
				return true;
			}

			overridingValue = null;
			return false;
		}

		internal bool TryGetHasValueBeenReadInLive<T>(ValueManager<T> valueManager, out bool overridingValue)
		{
			return hasValueBeenReadInLiveMapping.TryGetValue(valueManager, out overridingValue);
		}

		internal bool TryGetInternalEventTriggers(EventTriggers eventTriggers, out Triggers<InternalEventHandlerConnection> internalEventTriggers)
		{
			return internalEventTriggersMapping.TryGetValue(eventTriggers, out internalEventTriggers);
		}

		internal bool TryGetInternalUnfoldManagerThreadSafe<T>(object key, out UnfoldManager<InternalEventHandlerConnection, T> unfoldManager)
		{
			object result;
			if (internalUnfoldManagerMapping.TryGetValue(key, out result))
			{
				// The key is any object; the stored manager must have the same T as requested.
				unfoldManager = (UnfoldManager<InternalEventHandlerConnection, T>) result;
				return true;
			}

			unfoldManager = null;
			return false;
		}

		internal bool TryGetNodeState(Node node, out NodeState value)
		{
			return nodeStateMapping.TryGetValue(node, out value);
		}

		internal bool TryGetPropertyTriggers<T>(Triggers<T> triggers, out IDictionary<PropertyName, IBag<T>> propertyTriggers) where T : class, ISharedComponent
		{
			object result;
			if (propertyTriggersMapping.TryGetValue(triggers, out result))
			{
				// The cast restores the dictionary type that SetPropertyTriggers stored under this
				// Triggers<T>.
				propertyTriggers = (IDictionary<PropertyName, IBag<T>>) result;
				return true;
			}

			propertyTriggers = null;
			return false;
		}

		internal bool TryGetSnapshotMultiplexor(Node node, out SnapshotMultiplexor value)
		{
			return snapshotMultiplexorMapping.TryGetValue(node, out value);
		}

		/// <summary>
		/// Performs the same lookup on the same store as TryGetSnapshotMultiplexor.
		/// </summary>
		internal bool TryGetSnapshotMultiplexorUnsafe(Node node, out SnapshotMultiplexor value)
		{
			return snapshotMultiplexorMapping.TryGetValue(node, out value);
		}

		internal bool TryGetSubTreePropertyTriggers<T>(Triggers<T> triggers, out IDictionary<KeyValuePair<Type, PropertyName>, IBag<T>> subTreePropertyTriggers)
			where T : class, ISharedComponent
		{
			object result;
			if (subTreePropertyTriggersMapping.TryGetValue(triggers, out result))
			{
				// The cast restores the pair-keyed dictionary type stored by
				// SetSubTreePropertyTriggers.
				subTreePropertyTriggers = (IDictionary<KeyValuePair<Type, PropertyName>, IBag<T>>) result;
				return true;
			}

			subTreePropertyTriggers = null;
			return false;
		}

		internal bool TryGetTriggerManager<T>(NodeState nodeState, out T triggerManager)
		{
			object result;
			if (triggerManagerMapping.TryGetValue(nodeState, out result))
			{
				// Throws if T does not match the stored manager's type.
				triggerManager = (T) result;
				return true;
			}

			triggerManager = default(T);
			return false;
		}

		internal bool TryGetUnfoldDictionary<TTarget, TNode>(UnfoldManager<TTarget, TNode> unfoldManager,
			out IDictionary<UnfoldKey<TTarget, TNode>, UnfoldEntry> unfoldDictionary) where TTarget : ITriggerTarget, ISharedComponent
		{
			object result;
			if (unfoldDictionaryMapping.TryGetValue(unfoldManager, out result))
			{
				// The cast restores the dictionary type stored by SetUnfoldDictionary for this
				// manager.
				unfoldDictionary = (IDictionary<UnfoldKey<TTarget, TNode>, UnfoldEntry>) result;
				return true;
			}

			unfoldDictionary = null;
			return false;
		}

		internal bool TryGetUnfoldManagerThreadSafe<T>(ValueManager<T> valueManager, out UnfoldManager<IThreadSafeInvalidationTarget, T> overridingValue)
		{
			object result;
			if (unfoldManagerMapping.TryGetValue(valueManager, out result))
			{
				// The cast restores the manager type stored by SetUnfoldManagerThreadSafe.
				overridingValue = (UnfoldManager<IThreadSafeInvalidationTarget, T>) result;
				return true;
			}

			overridingValue = null;
			return false;
		}

		/// <summary>
		/// Calls to this method are compiled only where the UNIT_TEST symbol is defined; elsewhere
		/// they vanish, so the checks cost nothing in other builds.
		/// </summary>
		[Conditional("UNIT_TEST")]
		internal void ValidateSnapshotOverridesHaveBeenRemoved()
		{
			// Ordinary sessions are not checked; only sessions enabled for shared documents are.
			if (!isSessionForSharedDocument)
				return;

			if (!snapshotOwnerCollectionMapping.IsEmpty)
				ThrowOverridesHasNotBeenRemoved(snapshotOwnerCollectionMapping.GetType());

			// Entries may remain in this store, but each collection in it must be empty.
			foreach (KeyValuePair<SnapshotMultiplexor, SnapshotMultiplexorCollection> pair in snapshotMultiplexorCollectionMapping)
			{
				if (!pair.Value.IsEmpty())
					throw new InvalidOperationException(
						"There are snapshot multiplexor collections in the session overrides that are not empty");
			}

			foreach (KeyValuePair<DocumentNodeSnapshotMultiplexor, ThreadSafeInvalidationTriggerCollection> pair in
				threadSafeInvalidationTriggerCollectionMapping)
			{
				if (!pair.Value.IsEmpty())
					throw new InvalidOperationException(
						"There are thread safe invalidation trigger collections in the session overrides that are not empty");
			}

			// An entry passes only when its live node has been set to null.
			foreach (KeyValuePair<SnapshotMultiplexor, Node> pair in liveNodeMapping)
			{
				if (pair.Value != null)
					throw new InvalidOperationException(
						"There are snapshot multiplexor collections in the session overrides that refer to live nodes");
			}

			// Entries may remain in this store if their overrides report empty.
			foreach (KeyValuePair<IRuntimePropertyMultiplexor, IRuntimePropertyMultiplexorOverride> pair in runtimePropertyMultiplexorOverrideMapping)
			{
				if (!pair.Value.IsEmpty())
					throw new InvalidOperationException("There are runtime property collections in the session overrides that are not empty");
			}

			// Unlike the multiplexor store, this one must have no entries at all.
			if (!runtimePropertyValueOverrideMapping.IsEmpty)
				throw new InvalidOperationException("There are runtime property value overrides that has not been removed.");

			if (!snapshotDocumentStateMapping.IsEmpty)
				ThrowOverridesHasNotBeenRemoved(snapshotDocumentStateMapping.GetType());

			// Any span whose last generation is still int.MaxValue counts as open and fails the
			// check.
			foreach (KeyValuePair<ValiditySpan, int> pair in validitySpanLastGenerationMapping)
			{
				if (pair.Value == int.MaxValue)
					throw new InvalidOperationException("There are validity spans that has not been closed.");
			}

			foreach (var pair in nodeStateMapping)
			{
				NodeState nodeState = pair.Value;
				Node node = pair.Key;

				// Disposed always passes. Detached passes only when the node is an IZombieHolder
				// or AvlNode, and any other Detached node breaks out of the switch. Every other
				// state reaches the throw below; for example, a Detached node of another type
				// fails the check.
				switch (nodeState.InternalNodeState)
				{
					case InternalNodeState.Disposed:
						continue;
					case InternalNodeState.Detached:
					{
						if (node is IZombieHolder || node is AvlNode)
							continue;

						break;
					}
				}

				throw new InvalidOperationException("There are nodes which are not in state disposed.");
			}
		}

		internal void EnableOverridesForSessionOnSharedDocument()
		{
			// Turns on the checks in ValidateSnapshotOverridesHaveBeenRemoved; nothing here turns
			// them off again.
			isSessionForSharedDocument = true;
		}

		private static void ThrowOverridesHasNotBeenRemoved(Type typ)
		{
			// Formats the store's runtime type name into the message, using the invariant culture
			// because FormatInvariant is used.
			throw new InvalidOperationException(
				Localization.FormatInvariant("There are session override of the type {0} that has not been removed", typ.ToString()));
		}

		[Conditional("UNIT_TEST")]
		private void ValidateUseOfNonThreadSafeStructure()
		{
			if (ApplicationModel.ApplicationThread.ApplicationThreadOfCurrentThread != null)
				return;

			if (CommandHistory.SnapshotLock.IsHeldByCurrentThread)
				return;

			throw ExceptionHelper.InvalidOperation("Attempt to modify non-thread safe structure on an invalid thread.");
		}

		[Conditional("UNIT_TEST")]
		private void ValidateIsSessionForSharedDocument()
		{
			if (!isSessionForSharedDocument)
				throw ExceptionHelper.InvalidOperation(
					"The session state for shared documents is accessed from an ordinary session.");
		}

		public void SetImmutablePreferences(IImmutablePreferences preferences)
		{
			// Replaces any earlier preferences, and accepts null.
			immutablePreferences = preferences;
		}

		public void SetTrustService(SignatureTrustService service)
		{
			// Goes through the private setter of the auto-property; later calls replace the
			// service.
			this.SignatureTrustService = service;
		}
	}
}
