/*
 * Lazily produces a typed value for a document node by calling a computer delegate, routing reads
 * through a value manager that can cache and track dependencies. On shared nodes the manager lives
 * in the current session's overrides rather than in the instance field. Activate installs a
 * multiplexor, using a transient-transaction variant when one is open. The
 * configure-for-runtime-attach path first installs a placeholder manager, which
 * CreateMultiplexorForInvalidRuntimeProperty later replaces with a multiplexor.
 * ReleaseValueManager clears the manager, and Value computes directly whenever no manager is set.
 */
using Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Framework.DocumentModel {
	/// <summary>
	/// A runtime property is a value or a computation that is computed at runtime.
	/// It is calculated once when it is requested and cached. The value is cleared if any if its ancestors is removed from the document tree.
	/// </summary>
	[ApiVersion("2.0")]
	[ActionModsApi("2.0", ActionModsApproval.Default, ActionModCapability.NotActionable, "Extension APIs are not applicable to scripting.")]
	public sealed class RuntimeProperty<T> : IRuntimeProperty<T>, INotPersistedProperty, ISharedComponent {
		/// <summary>
		/// Called with the owner node; Value calls it directly when no manager exists, otherwise
		/// hands it to the manager.
		/// </summary>
		private readonly StatelessPropertyComputer<T> propertyComputer;
		private readonly StatelessDependencyDeclarer dependencyDeclarer;
		private readonly DocumentNode owner;
		private readonly PropertyName propertyName;

		[DoNotUseOutsideAssembly]
		internal RuntimeProperty(DocumentNode owner, PropertyName propertyName, StatelessDependencyDeclarer dependencyDeclarer, StatelessPropertyComputer<T> propertyComputer) {
			this.propertyComputer = propertyComputer;
			this.propertyName = propertyName;
			this.owner = owner;
			this.dependencyDeclarer = dependencyDeclarer;
			// With no manager, every read of Value recomputes, until Activate,
			// ShareMultiplexorFrom or the attach path installs one.
			this.valueManager = null;
		}

		/// <summary>
		/// Backing store for non-shared nodes; ToShared and RemoveSessionOverrides read this field
		/// directly, bypassing session overrides.
		/// </summary>
		private ValueManager<T> valueManager;

		private ValueManager<T> ValueManager {
			get {
				ValueManager<T> valueMgr;
				// A shared node prefers the current session's override and falls back to the field
				// when this session has set none.
				if (owner.NodeInternals.IsSharedNode && SessionOverrides.CurrentOverrides.TryGetValueThreadSafe(this, out valueMgr)) {
					return valueMgr;
				}
				return this.valueManager;
			}
			set {
				// On a shared node the setter writes only to the session override, so the instance
				// field is never changed from here.
				if (owner.NodeInternals.IsSharedNode) {
					SessionOverrides.CurrentOverrides.SetValueThreadSafe(this, value);
				} else {
					this.valueManager = value;
				}
			}
		}

		ValueManager<T> IRuntimeProperty<T>.ValueManager {
			get { return ValueManager; }
		}

		void INotPersistedProperty.Activate(int firstGeneration) {
			// Activation is idempotent: an existing manager, including one taken over through
			// ShareMultiplexorFrom, is kept.
			if (ValueManager != null) {
				return;
			}

			var transientTransactionContext = SessionOverrides.CurrentOverrides.CommandHistory.TransientTransactionContext;
			if (transientTransactionContext == null) {
				// No transient transaction is open, so a plain multiplexor starting at
				// firstGeneration is installed.
				ValueManager = new NonSharedRuntimePropertyMultiplexor<T>(owner.DocumentNodeInternals.DocumentNodeSnapshotMultiplexor, propertyName, dependencyDeclarer, firstGeneration);
				return;
			}

			var threadSafeTransientTransactionContext = transientTransactionContext.ThreadSafeTransientTransactionContext;
			ValueManager = new TransientTransactionNonSharedRuntimePropertyMultiplexor<T>(owner.DocumentNodeInternals.DocumentNodeSnapshotMultiplexor, propertyName, dependencyDeclarer, firstGeneration, threadSafeTransientTransactionContext);
		}


		ISharedComponent ISharedComponent.ToShared(SharedComponentFactory sharedComponentFactory) {
			// The factory receives the current field value and a callback that stores its result
			// back into the field.
			sharedComponentFactory.Get(valueManager, value => {
				valueManager = value;
			});

			return this;
		}

		ISharedComponent ISharedComponent.FromShared(SharedComponentFactory sharedComponentFactory) {
			return ((ISharedComponent)this).ToShared(sharedComponentFactory);
		}

		void ISharedComponent.RemoveSessionOverrides() {
			valueManager.RemoveSessionOverrides();
		}


		void INotPersistedProperty.ActivateForConfigureForRuntimeAttach() {
			ValueManager = new ConfigureForRuntimeAttachValueManager<T>(owner, propertyName);
		}

		void IRuntimeProperty.CreateMultiplexorForInvalidRuntimeProperty(int firstGeneration, int firstGenerationIgnoringStreaming, ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext) {
			// Precondition: ActivateForConfigureForRuntimeAttach must have run first; any other
			// manager, or none, throws.
			var vm = ValueManager as ConfigureForRuntimeAttachValueManager<T>;
			if (vm == null) {
				throw ExceptionHelper.InvalidOperation("Missing value manager for configure for attach");
			}

			// The placeholder is replaced only when it returns true, and its invalidation target
			// is passed on to the new multiplexor.
			if (vm.CreateMultiplexorForInvalidRuntimeProperty(firstGeneration, firstGenerationIgnoringStreaming, threadSafeTransientTransactionContext, out var invalidationTarget)) {
				if (threadSafeTransientTransactionContext == null) {
					ValueManager = new NonSharedRuntimePropertyMultiplexor<T>(owner.DocumentNodeInternals.DocumentNodeSnapshotMultiplexor, propertyName, dependencyDeclarer, firstGeneration, firstGenerationIgnoringStreaming, invalidationTarget);
				} else {
					ValueManager = new TransientTransactionNonSharedRuntimePropertyMultiplexor<T>(owner.DocumentNodeInternals.DocumentNodeSnapshotMultiplexor, propertyName, dependencyDeclarer, firstGeneration, firstGenerationIgnoringStreaming, invalidationTarget, threadSafeTransientTransactionContext);
				}
			}
		}

		void IRuntimeProperty.PropagateDeterminedLastGenerationInSubTreeToBePublished(int lastGeneration) {
			ValueManager.PropagateDeterminedLastGenerationInSubTreeToBePublished(lastGeneration);
		}

		void INotPersistedProperty.ReleaseValueManager() {
			var committedTransientTransactionContext = SessionOverrides.CurrentOverrides.CommandHistory.TransientTransactionContext;
			// Inside a transient transaction, a multiplexor built outside any transient
			// transaction or at a shallower nesting level survives. Example: current level 2,
			// multiplexor level 1 is kept; multiplexor level 2 or 3 is cleared. Managers that are
			// not multiplexors are cleared.
			if (committedTransientTransactionContext != null) {
				if (ValueManager is RuntimePropertyMultiplexor<T> mux) {
					var muxTransientTransactionContext = mux.ThreadSafeTransientTransactionContext;
					if (muxTransientTransactionContext == null
						|| muxTransientTransactionContext.NestingLevel < committedTransientTransactionContext.NestingLevel) {
						return;
					}
				}
			}

			ValueManager = null;
		}

		void INotPersistedProperty.OnAncestorDetachedOrInvalidated(bool isStreaming) {
			ValueManager.OnAncestorDetachedOrInvalidated(isStreaming);
		}

		void INotPersistedProperty.OnAncestorDetachedOrInvalidatedDuringConfigureForRuntimeAttach() {
			ValueManager.OnAncestorDetachedOrInvalidatedDuringConfigureForRuntimeAttach();
		}

		void IRuntimeProperty.ShareMultiplexorFrom(IRuntimeProperty runtimeProperty) {
			// Sharing is only allowed into a property with no manager; the cast requires the
			// source to have the same T.
			if (ValueManager != null) {
				throw ExceptionHelper.InvalidOperation("Attempt to set the mux of a runtime property that already has one.");
			}

			var typed = (RuntimeProperty<T>)runtimeProperty;
			// Both properties now hold the same manager object.
			ValueManager = typed.ValueManager;
		}

		PropertyName INotPersistedProperty.PropertyName {
			get { return propertyName; }
		}

		/// <summary>
		/// False without a manager, because direct computations in Value are not cached.
		/// </summary>
		internal bool IsEvaluated {
			get {
				ValueManager<T> thisValueManager = ValueManager;
				if (thisValueManager == null) {
					return false;
				}
				return thisValueManager.IsEvaluated;
			}
		}

		internal bool IsEvaluatedAndValidInLive {
			get {
				ValueManager<T> thisValueManager = ValueManager;
				if (thisValueManager == null) {
					return false;
				}
				return thisValueManager.IsEvaluatedAndValidInLive;
			}
		}

		/// <summary>
		/// The value of the runtime property. Checks the dependency manager for cached values and evaluates the underlying runtime property if the value is not cached.
		/// </summary>
		[ApiVersion("2.0")]
		public T Value {
			[ApiVersion("2.0")]
			[ActionModsApi("2.0", ActionModsApproval.Default, ActionModCapability.NotActionable, "Extension APIs are not applicable to scripting.")]
			get {
				// The whole read, cached or computed, runs inside the owner's read transaction.
				return owner.ReadTransaction(new Node.ValueReader<T>(() => {
					// Read once into a local so the null check and the later use see the same
					// manager.
					ValueManager<T> thisValueManager = ValueManager;
					if (thisValueManager == null) {
						// No manager: compute on every call without caching, still timed and run
						// in the EvaluatingRuntimeProperty view state.
						T result = default;
						using (var propertyStopwatch = PerformanceRuntimePropertyMonitoring.CreateRuntimePropertyStopwatchContext(owner, propertyName)) {
							DocumentView.Use(DocumentView.UnsafeCurrent, DocumentViewExecutionState.EvaluatingRuntimeProperty, () => {
								result = this.propertyComputer(owner);
							});
						}
						return result;
					} else {
						T value = default;
						using (var propertyStopwatch = PerformanceRuntimePropertyMonitoring.CreateRuntimePropertyStopwatchContext(owner, propertyName)) {
							DocumentView.Use(DocumentView.UnsafeCurrent, DocumentViewExecutionState.EvaluatingRuntimeProperty, () => {
								// The manager decides whether to return its cached value or call
								// propertyComputer, using the dependency declarer and owner.
								value = thisValueManager.GetValue(this.propertyComputer, this.dependencyDeclarer, this.owner);
							});
						}
						return value;
					}
				}));
			}
		}
	}
}
